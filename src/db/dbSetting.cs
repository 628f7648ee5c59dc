using DBCore;
using Newtonsoft.Json.Linq;

namespace db
{
    public static class dbSetting
    {
        public static class yylist
        {
            /// <summary>The apps that can be registered (bz_yydm); ptyw adds the platform's own apps.</summary>
            public static JArray yylistLoad(bool ptyw, string yhid)
            {
                return DbHelper.QueryArr("select yyid,yymc,yycx,ptyw from " + ConfigSetting._US + ".dbo.bz_yydm where yhid='000000' and zt=0"
                    + (ptyw ? string.Empty : " and ptyw=0") + " order by xh,yyid");
            }
        }
    }
}
