/*
 * Binds each model class to its table and key columns: DalBase<T,TInfo> reads Table and Keys
 * through the ITableInfo static members to build every select, insert, update and key condition,
 * and the classes are partial so table-specific queries can sit beside them. The database part of
 * each name comes from ConfigSetting on every access. Keys also fixes the order in which GetModel
 * takes its arguments, and a missing argument becomes an empty string, so callers must pass keys
 * in exactly this order.
 */
using CoreModels;
using DBCore;

namespace CoreDLL
{
    public partial class bBzyydm : DalBase<bz_yydm, bBzyydm>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.bz_yydm";
        /// <summary>
        /// czyYylist takes app names from rows whose yhid is 000000, not from the tenant's own
        /// rows.
        /// </summary>
        public static string[] Keys => new[] { "yhid", "yyid" };
    }

    public partial class bDmyhz : DalBase<dm_yhz, bDmyhz>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_yhz";
        /// <summary>
        /// A single key, so GetModel(yhid) and UpdateSql address rows by tenant alone.
        /// </summary>
        public static string[] Keys => new[] { "yhid" };
    }

    public partial class bDmdwdm : DalBase<dm_dwdm, bDmdwdm>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_dwdm";
        public static string[] Keys => new[] { "yhid", "dwid" };
    }

    public partial class bDmdwbmdm : DalBase<dm_dw_bmdm, bDmdwbmdm>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_dw_bmdm";
        /// <summary>
        /// Department before enterprise: GetModel takes (yhid, bmid, dwid).
        /// </summary>
        public static string[] Keys => new[] { "yhid", "bmid", "dwid" };
    }

    public partial class bDmdwrydm : DalBase<dm_dw_rydm, bDmdwrydm>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_dw_rydm";
        /// <summary>
        /// LoadCzy calls GetModel(yhid, ryid) in this order.
        /// </summary>
        public static string[] Keys => new[] { "yhid", "ryid" };
    }

    public partial class bDmqxgljs : DalBase<dm_qxgl_js, bDmqxgljs>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_qxgl_js";
        /// <summary>
        /// jsid comes first: GetModel("r1", "t1") yields jsid='r1' and yhid='t1', the reverse of
        /// most tables here.
        /// </summary>
        public static string[] Keys => new[] { "jsid", "yhid" };
    }

    public partial class bDmqxglczy : DalBase<dm_qxgl_czy, bDmqxglczy>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_qxgl_czy";
        /// <summary>
        /// LoadCzy finds operators by userid through GetModelFilter; these keys address a row for
        /// GetModel and UpdateSql.
        /// </summary>
        public static string[] Keys => new[] { "yhid", "czyid" };
    }

    public partial class bDmqxglczyjs : DalBase<dm_qxgl_czyjs, bDmqxglczyjs>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_qxgl_czyjs";
        /// <summary>
        /// LoadCzy passes (yhid, czyid, "000000") here to test for the super-administrator link.
        /// </summary>
        public static string[] Keys => new[] { "yhid", "czyid", "jsid" };
    }

    public partial class bDmqxgljsglmk : DalBase<dm_qxgl_js_glmk, bDmqxgljsglmk>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_qxgl_js_glmk";
        /// <summary>
        /// Order jsid, yyid, yhid; GetModel with two values sets yhid='' in the condition.
        /// </summary>
        public static string[] Keys => new[] { "jsid", "yyid", "yhid" };
    }

    public partial class bDmqxgljsqx : DalBase<dm_qxgl_js_qx, bDmqxgljsqx>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_qxgl_js_qx";
        /// <summary>
        /// With four keys, UpdateSql sets only zt and last_modified.
        /// </summary>
        public static string[] Keys => new[] { "jsid", "yhid", "dxlbdm", "czdm" };
    }

    public partial class bDmxtsz : DalBase<dm_xtsz, bDmxtsz>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_xtsz";
        /// <summary>
        /// sjid first, then yhid.
        /// </summary>
        public static string[] Keys => new[] { "sjid", "yhid" };
    }

    public partial class bDmxtszlocal : DalBase<dm_xtsz_local, bDmxtszlocal>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_xtsz_local";
        /// <summary>
        /// These three keys are what InsertUpdateSqlForValue uses to decide between updating and
        /// inserting.
        /// </summary>
        public static string[] Keys => new[] { "yhid", "sjid", "dwid" };
    }

    public partial class bDmsjzdlb : DalBase<dm_sjzd_lb, bDmsjzdlb>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_sjzd_lb";
        public static string[] Keys => new[] { "yhid", "zdlbid" };
    }

    public partial class bDmsjzdxm : DalBase<dm_sjzd_xm, bDmsjzdxm>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.dm_sjzd_xm";
        /// <summary>
        /// zdxmid first, then yhid.
        /// </summary>
        public static string[] Keys => new[] { "zdxmid", "yhid" };
    }

    public partial class bSjxlh : DalBase<sj_xlh, bSjxlh>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.sj_xlh";
        /// <summary>
        /// xlhYylist calls GetModel(yhid) and uses the first row that matches.
        /// </summary>
        public static string[] Keys => new[] { "yhid" };
    }

    public partial class bSjywgdjl : DalBase<sj_yw_gdjl, bSjywgdjl>, ITableInfo
    {
        public static string Table => ConfigSetting._US + ".dbo.sj_yw_gdjl";
        public static string[] Keys => new[] { "yhid", "gdid" };
    }

    public partial class bDmxxnjxx : DalBase<dm_xx_njxx, bDmxxnjxx>, ITableInfo
    {
        /// <summary>
        /// From here the tables sit in the _EDU database.
        /// </summary>
        public static string Table => ConfigSetting._EDU + ".dbo.dm_xx_njxx";
        public static string[] Keys => new[] { "yhid", "njid" };
    }

    public partial class bDmxxbjxx : DalBase<dm_xx_bjxx, bDmxxbjxx>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.dm_xx_bjxx";
        public static string[] Keys => new[] { "yhid", "bjid" };
    }

    public partial class bDmlb : DalBase<dm_lb, bDmlb>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.dm_lb";
        public static string[] Keys => new[] { "yhid", "lbid" };
    }

    public partial class bDmlbxm : DalBase<dm_lb_xm, bDmlbxm>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.dm_lb_xm";
        public static string[] Keys => new[] { "yhid", "xmid" };
    }

    public partial class bDmlbxmmx : DalBase<dm_lb_xmmx, bDmlbxmmx>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.dm_lb_xmmx";
        public static string[] Keys => new[] { "yhid", "pfxid" };
    }

    public partial class bDmlbxmfz : DalBase<dm_lb_xmfz, bDmlbxmfz>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.dm_lb_xmfz";
        public static string[] Keys => new[] { "yhid", "pgid" };
    }

    public partial class bDmwtjd : DalBase<dm_wtjd, bDmwtjd>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.dm_wtjd";
        public static string[] Keys => new[] { "yhid", "wtid" };
    }

    public partial class bDmmindinfo : DalBase<dm_mindinfo, bDmmindinfo>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.dm_mindinfo";
        public static string[] Keys => new[] { "yhid", "mid" };
    }

    public partial class bSjfilesurl : DalBase<sj_files_url, bSjfilesurl>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.sj_files_url";
        public static string[] Keys => new[] { "yhid", "fileid" };
    }

    public partial class bSjxxxsxx : DalBase<sj_xx_xsxx, bSjxxxsxx>, ITableInfo
    {
        public static string Table => ConfigSetting._EDU + ".dbo.sj_xx_xsxx";
        public static string[] Keys => new[] { "yhid", "xsid" };
    }

    public partial class bDmzsk : DalBase<dm_zsk, bDmzsk>, ITableInfo
    {
        /// <summary>
        /// From here the tables sit in the _HT database.
        /// </summary>
        public static string Table => ConfigSetting._HT + ".dbo.dm_zsk";
        public static string[] Keys => new[] { "yhid", "zsid" };
    }

    public partial class bDmzskgroup : DalBase<dm_zsk_group, bDmzskgroup>, ITableInfo
    {
        public static string Table => ConfigSetting._HT + ".dbo.dm_zsk_group";
        public static string[] Keys => new[] { "yhid", "groupid" };
    }

    public partial class bDmzskinfo : DalBase<dm_zsk_info, bDmzskinfo>, ITableInfo
    {
        public static string Table => ConfigSetting._HT + ".dbo.dm_zsk_info";
        public static string[] Keys => new[] { "yhid", "sjid" };
    }

    public partial class bDmzsktagtype : DalBase<dm_zsk_tagtype, bDmzsktagtype>, ITableInfo
    {
        public static string Table => ConfigSetting._HT + ".dbo.dm_zsk_tagtype";
        public static string[] Keys => new[] { "yhid", "tagid" };
    }
}
