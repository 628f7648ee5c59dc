using System.Data;
using AuthHelper;
using CoreModels;
using DBCore;
using Newtonsoft.Json.Linq;

namespace CoreDLL
{
    public partial class bDmqxglczy
    {
        /// <summary>The signed-in user's operator with its person and enterprise; null where the user has no operator yet.</summary>
        public static loginCzy LoadCzy(string yhid, string userid)
        {
            dm_qxgl_czy czy = GetModelFilter(yhid, " and userid=" + Literal(userid)).FirstOrDefault();
            if (czy == null)
            {
                return null;
            }
            dm_dw_rydm ry = bDmdwrydm.GetModel(yhid, czy.ryid);
            dm_dwdm dw = bDmdwdm.GetModel(yhid, czy.dwid);
            return new loginCzy
            {
                yhid = czy.yhid,
                czyid = czy.czyid,
                ryid = czy.ryid,
                userid = czy.userid,
                xm = ry?.xm,
                bmid = ry?.bmid,
                dwid = czy.dwid,
                dwmc = dw?.dwmc,
                dwjb = dw?.dwjb ?? 0,
                dqid = dw?.dqid,
                czyjb = czy.czyjb,
                cjgly = bDmqxglczyjs.GetModel(yhid, czy.czyid, "000000") is dm_qxgl_czyjs js && js.zt == 0,
            };
        }
    }

    public partial class bDmdwdm
    {
        /// <summary>Every live enterprise below dwid, all levels down in one flat array, as tree nodes; the filter is appended to the where.</summary>
        public static JArray arrcomdwList(string dwid, string yhid, string filter)
        {
            JArray nodes = new JArray();
            JArray subs = DbHelper.QueryArr("select dwid as value,dwmc as label,dwid as [key],dwmc as title,dwjb,'dw' as sjlx from " + Table
                + " where yhid=" + Literal(yhid) + " and dwid_f=" + Literal(dwid) + " and zt=0 " + filter);
            foreach (JObject sub in subs)
            {
                nodes.Add(sub);
                nodes.Merge(arrcomdwList(sub["value"].ToString(), yhid, filter));
            }
            return nodes;
        }
    }

    public partial class bDmsjzdlb
    {
        /// <summary>The tenant's dictionaries for download: each category with its items under "list".</summary>
        public static JArray sjzdDataLoad(string yhid)
        {
            JArray lbs = DbHelper.QueryArr("select zdlbid,zdlbid_f,yyid,lb,fzlb,dm,mc from " + Table + " where yhid=" + Literal(yhid) + " and zt=0 and ty=0 order by zdlbid");
            foreach (JObject lb in lbs)
            {
                lb.Add("list", DbHelper.QueryArr("select zdxmid,dm,mc,fzdm,xh from " + bDmsjzdxm.Table + " where yhid=" + Literal(yhid)
                    + " and zdlbid=" + Literal(lb["zdlbid"].ToString()) + " and zt=0 and ty=0 order by xh,dm"));
            }
            return lbs;
        }
    }

    public partial class bDmxtszlocal
    {
        /// <summary>An enterprise's settings: its own value where it has one, else the tenant's.</summary>
        public static JArray XtszLoad(string yhid, string dwid)
        {
            return DbHelper.QueryArr("select x.sjid,x.yyid,x.dm,x.mc,x.lx,case when l.sjid is null then x.dqz else l.dqz end as dqz,"
                + "case when l.sjid is null then x.ty else l.ty end as ty from " + bDmxtsz.Table + " x left join " + Table
                + " l on l.yhid=x.yhid and l.sjid=x.sjid and l.zt=0 and l.dwid=" + Literal(dwid)
                + " where x.yhid=" + Literal(yhid) + " and x.zt=0 order by x.yyid,x.sjid");
        }

        /// <summary>Updates the row where it exists, else inserts it.</summary>
        public static string InsertUpdateSqlForValue(dm_xtsz_local model)
        {
            return UpdateSql(model) + ";" + InsertInto + " select " + Values(model)
                + " where not exists (select 1 from " + Table + " where " + KeyWhere(model) + ")";
        }
    }

    public static class bBzmenus
    {
        /// <summary>The menus under cdid_f (a tree) of the user's apps: the licence's for the super administrator, its live roles' for an operator; with yyid, that app's only.</summary>
        public static JArray menuLoad(string yhid, string userid, string yyid, string cdid_f)
        {
            loginCzy czy = bDmqxglczy.LoadCzy(yhid, userid);
            if (czy == null)
            {
                return new JArray();
            }
            DataTable apps = czy.cjgly ? AuthCheck.xlhYylist(czy.yhid) : AuthCheck.czyYylist(czy.userid, czy.yhid);
            string[] yyids = apps.Rows.Cast<DataRow>().Select(r => r["yyid"].ToString()).Where(y => string.IsNullOrEmpty(yyid) || y == yyid).ToArray();
            if (yyids.Length == 0)
            {
                return new JArray();
            }
            return Children(string.IsNullOrEmpty(cdid_f) ? "-1" : cdid_f, " and yyid in (" + string.Join(",", yyids.Select(DalBase.Literal)) + ")");
        }

        private static JArray Children(string cdid_f, string reach)
        {
            JArray menus = DbHelper.QueryArr("select cdid,cdid_f,yyid,cdmc,cdlj,icon,xh from " + ConfigSetting._US + ".dbo.bz_menus where zt=0 and cdid_f="
                + DalBase.Literal(cdid_f) + reach + " order by xh asc");
            foreach (JObject menu in menus)
            {
                JArray children = Children(menu["cdid"].ToString(), reach);
                if (children.Count > 0)
                {
                    menu.Add("children", children);
                }
            }
            return menus;
        }
    }
}
