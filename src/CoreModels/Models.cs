/*
 * Plain models, one class per table, with no logic: DalBase maps each public property to the
 * column of the same name. Reading converts with Convert.ChangeType and the invariant culture, and
 * leaves a property at its default when the column is NULL or absent from the result; writing
 * lists every property, so an insert needs a column for each. Literal writes bools as 1 or 0,
 * numbers as invariant text and DateTime.MinValue as NULL, so a NULL date reads as MinValue and
 * writes back as NULL.
 */
namespace CoreModels
{
    /// <summary>
    /// Keys yhid and yyid; czyYylist left-joins the row with yhid 000000 for yymc.
    /// </summary>
    public class bz_yydm
    {
        public string yhid { get; set; }
        public string yyid { get; set; }
        public string yymc { get; set; }
        public string yycx { get; set; }
        /// <summary>
        /// A bool, written as 1 or 0.
        /// </summary>
        public bool ptyw { get; set; }
        public int xh { get; set; }
        /// <summary>
        /// The zt=0 filters elsewhere decide which rows queries read; GetModel returns a row
        /// whatever its zt.
        /// </summary>
        public byte zt { get; set; }
    }

    /// <summary>
    /// Keyed by yhid alone, so UpdateSql sets every other property, dwid and zt included, from the
    /// model.
    /// </summary>
    public class dm_yhz
    {
        public string yhid { get; set; }
        public string yhzmc { get; set; }
        public string yhzfl { get; set; }
        public string yhzlx { get; set; }
        public string fzr { get; set; }
        public string fzr_dh { get; set; }
        public string fzr_yx { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        /// <summary>
        /// Nothing in the code shown sets it; left at MinValue it is written as NULL.
        /// </summary>
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// LoadCzy copies dwmc, dwjb and dqid from this row, found by yhid and dwid.
    /// </summary>
    public class dm_dwdm
    {
        public string yhid { get; set; }
        public string dwid { get; set; }
        public string dwid_f { get; set; }
        public string dwmc { get; set; }
        public string pybm { get; set; }
        public string dwxz { get; set; }
        /// <summary>
        /// A byte, so Load fails on a stored value above 255; with no enterprise row LoadCzy
        /// reports 0.
        /// </summary>
        public byte dwjb { get; set; }
        public string dwlb { get; set; }
        public string zzjhdm { get; set; }
        public string txdz { get; set; }
        /// <summary>
        /// Held as strings, so Literal quotes them and no number format applies.
        /// </summary>
        public string lng { get; set; }
        public string lat { get; set; }
        public string lxr { get; set; }
        public string lxr_dh { get; set; }
        public string dqid { get; set; }
        public bool syzt { get; set; }
        public string syzt_sm { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid, bmid, dwid; its ty is a byte, not a bool as in most models, so Literal writes the
    /// number and any value from 0 to 255 round-trips.
    /// </summary>
    public class dm_dw_bmdm
    {
        public string yhid { get; set; }
        public string bmid { get; set; }
        public string bmid_f { get; set; }
        public string bmmc { get; set; }
        public string bmxx { get; set; }
        public byte ty { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// LoadCzy reads xm and bmid from this row, found by yhid and ryid.
    /// </summary>
    public class dm_dw_rydm
    {
        public string yhid { get; set; }
        public string ryid { get; set; }
        public string ryid_f { get; set; }
        public string gh { get; set; }
        public string xm { get; set; }
        public string xb { get; set; }
        /// <summary>
        /// A NULL column leaves MinValue, which Literal writes back as NULL, so an unset date
        /// survives a read followed by an update.
        /// </summary>
        public DateTime csrq { get; set; }
        public string lxdh { get; set; }
        public string sfz_hm { get; set; }
        public string dzyx { get; set; }
        /// <summary>
        /// LoadCzy takes the operator's bmid from here, not from the operator row.
        /// </summary>
        public string bmid { get; set; }
        public string bmmc { get; set; }
        public string zw { get; set; }
        public string fjhm { get; set; }
        public string txdz { get; set; }
        public DateTime rzsj { get; set; }
        public bool ty { get; set; }
        public string ty_sm { get; set; }
        public bool bmgl { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// The permission and menu joins count a role only with zt 0 and ty 0, and AppCheckOperator
    /// lets jsid 000000 pass every action.
    /// </summary>
    public class dm_qxgl_js
    {
        public string yhid { get; set; }
        public string jsid { get; set; }
        public string jsdm { get; set; }
        public string jsmc { get; set; }
        public string sm { get; set; }
        public byte jsjb { get; set; }
        public string jsjbmc { get; set; }
        /// <summary>
        /// False is written as 0, the value the js.ty=0 joins test.
        /// </summary>
        public bool ty { get; set; }
        public bool gd { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjrid { get; set; }
        public string cjr { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// LoadCzy looks rows up by yhid and userid with zt 0; yhid and czyid address them for GetModel
    /// and UpdateSql.
    /// </summary>
    public class dm_qxgl_czy
    {
        public string yhid { get; set; }
        public string czyid { get; set; }
        public string ryid { get; set; }
        public string userid { get; set; }
        public string bjdm { get; set; }
        public string dm { get; set; }
        public string mm { get; set; }
        public string czyjbmc { get; set; }
        /// <summary>
        /// Copied unchanged into loginCzy.czyjb.
        /// </summary>
        public byte czyjb { get; set; }
        public bool mb { get; set; }
        public bool ty { get; set; }
        public DateTime pas_lastmodified { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        /// <summary>
        /// Copied into loginCzy.dwid and used as the key for the enterprise row.
        /// </summary>
        public string dwid { get; set; }
        public DateTime cjrq { get; set; }
        public string cjryid { get; set; }
        public string cjr { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// One operator-role link; the joins need zt 0 both here and on the role.
    /// </summary>
    public class dm_qxgl_czyjs
    {
        public string yhid { get; set; }
        public string czyid { get; set; }
        /// <summary>
        /// 000000 marks the super-administrator role for LoadCzy's cjgly and for AppCheckOperator.
        /// </summary>
        public string jsid { get; set; }
        public DateTime cjrq { get; set; }
        public string cjrid { get; set; }
        public string cjr { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// yyid feeds czyYylist and the menu reach filter; yycx goes only into czyYylist's table.
    /// </summary>
    public class dm_qxgl_js_glmk
    {
        public string yhid { get; set; }
        public string jsid { get; set; }
        public string yyid { get; set; }
        public string yycx { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// AppCheckOperator matches dxlbdm against its dxdm argument and czdm against czdm, with zt 0.
    /// </summary>
    public class dm_qxgl_js_qx
    {
        public string yhid { get; set; }
        public string jsid { get; set; }
        public string dxlbdm { get; set; }
        public string czdm { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// XtszLoad returns this row's dqz and ty unless the enterprise has a local row for the same
    /// sjid.
    /// </summary>
    public class dm_xtsz
    {
        public string yhid { get; set; }
        public string sjid { get; set; }
        public string yyid { get; set; }
        public string yycx { get; set; }
        public string dm { get; set; }
        public string mc { get; set; }
        public bool ty { get; set; }
        public bool xs { get; set; }
        public bool gd { get; set; }
        public string lx { get; set; }
        public string dqz { get; set; }
        public string mrz { get; set; }
        public string qzfw { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// The properties of dm_xtsz plus dwid; InsertUpdateSqlForValue writes every non-key property,
    /// so a partly filled model overwrites the rest with NULL, 0 or false.
    /// </summary>
    public class dm_xtsz_local
    {
        public string yhid { get; set; }
        public string sjid { get; set; }
        public string dwid { get; set; }
        public string yyid { get; set; }
        public string yycx { get; set; }
        public string dm { get; set; }
        public string mc { get; set; }
        public bool ty { get; set; }
        public bool xs { get; set; }
        public bool gd { get; set; }
        public string lx { get; set; }
        /// <summary>
        /// XtszLoad takes this whenever the local row exists, even when it is NULL.
        /// </summary>
        public string dqz { get; set; }
        public string mrz { get; set; }
        public string qzfw { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// sjzdDataLoad reads rows with zt 0 and ty 0 for the tenant, ordered by zdlbid.
    /// </summary>
    public class dm_sjzd_lb
    {
        public string yhid { get; set; }
        public string zdlbid { get; set; }
        public string yyid { get; set; }
        public string yymc { get; set; }
        /// <summary>
        /// Returned as stored by sjzdDataLoad; no tree is built from it there.
        /// </summary>
        public string zdlbid_f { get; set; }
        public string lb { get; set; }
        public string fzlb { get; set; }
        public string dm { get; set; }
        public string mc { get; set; }
        public bool sd { get; set; }
        public bool ty { get; set; }
        public bool yz { get; set; }
        public string bzjb { get; set; }
        public string sm { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// sjzdDataLoad attaches these rows to a category by matching zdlbid.
    /// </summary>
    public class dm_sjzd_xm
    {
        public string yhid { get; set; }
        public string zdxmid { get; set; }
        public string zdlbid { get; set; }
        public string zdlb { get; set; }
        public string fzlb { get; set; }
        public string dm { get; set; }
        public string mc { get; set; }
        public string fzdm { get; set; }
        public bool sd { get; set; }
        public bool ty { get; set; }
        public string bzjb { get; set; }
        /// <summary>
        /// A byte, so Load fails above 255; sjzdDataLoad reads it through QueryArr and sorts by xh,
        /// then dm.
        /// </summary>
        public byte xh { get; set; }
        public string sm { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and njid.
    /// </summary>
    public class dm_xx_njxx
    {
        public string yhid { get; set; }
        public string njid { get; set; }
        /// <summary>
        /// An int, written by Literal as invariant digits with no quotes.
        /// </summary>
        public int nj { get; set; }
        public string njmc { get; set; }
        public string njlx { get; set; }
        public string njzz { get; set; }
        public string njzzid { get; set; }
        public string njsm { get; set; }
        public string mid { get; set; }
        public string fdid { get; set; }
        public bool ty { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and bjid; njid is a plain column here.
    /// </summary>
    public class dm_xx_bjxx
    {
        public string yhid { get; set; }
        public string bjid { get; set; }
        public string njid { get; set; }
        public int bj { get; set; }
        public string bjmc { get; set; }
        public string bjlx { get; set; }
        public string bzr { get; set; }
        public string bzrid { get; set; }
        public string fbzr { get; set; }
        public string fbzrid { get; set; }
        public string bjsm { get; set; }
        public bool ty { get; set; }
        public string ty_sm { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and lbid.
    /// </summary>
    public class dm_lb
    {
        public string yhid { get; set; }
        public string lbid { get; set; }
        public string lbfl { get; set; }
        public string lbmc { get; set; }
        public string lbdm { get; set; }
        public string jfsm { get; set; }
        public string pfsm { get; set; }
        public string zysx { get; set; }
        /// <summary>
        /// An int, written as invariant digits.
        /// </summary>
        public int zf { get; set; }
        public bool ty { get; set; }
        public string ty_sm { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and xmid; lbid is a plain column here.
    /// </summary>
    public class dm_lb_xm
    {
        public string yhid { get; set; }
        public string xmid { get; set; }
        public string lbid { get; set; }
        public int xh { get; set; }
        public string xmmc { get; set; }
        public string xmlx { get; set; }
        public bool zdxm { get; set; }
        public int xmfz { get; set; }
        public bool ty { get; set; }
        public string ty_sm { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and pfxid; lbid and xmid are plain columns.
    /// </summary>
    public class dm_lb_xmmx
    {
        public string yhid { get; set; }
        public string pfxid { get; set; }
        public string lbid { get; set; }
        public string xmid { get; set; }
        public int xh { get; set; }
        /// <summary>
        /// A string, so Literal quotes it even when it holds digits.
        /// </summary>
        public string qz { get; set; }
        public string pfsm { get; set; }
        public int fz { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and pgid.
    /// </summary>
    public class dm_lb_xmfz
    {
        public string yhid { get; set; }
        public string pgid { get; set; }
        public string lbid { get; set; }
        public int fz1 { get; set; }
        public int fz2 { get; set; }
        public string fzsm { get; set; }
        public string jkjy { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and wtid.
    /// </summary>
    public class dm_wtjd
    {
        public string yhid { get; set; }
        public string wtid { get; set; }
        public string wtfl { get; set; }
        public int xh { get; set; }
        public string wtlr { get; set; }
        public string wtda { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and mid.
    /// </summary>
    public class dm_mindinfo
    {
        public string yhid { get; set; }
        public string mid { get; set; }
        public string mmc { get; set; }
        public string mip { get; set; }
        public string dwid { get; set; }
        public bool ty { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and fileid.
    /// </summary>
    public class sj_files_url
    {
        public string yhid { get; set; }
        public string fileid { get; set; }
        public string dwid { get; set; }
        public string dyb { get; set; }
        public string dybid { get; set; }
        public string filetype { get; set; }
        public string filename { get; set; }
        /// <summary>
        /// A string, so Literal quotes it and no numeric conversion happens on read or write.
        /// </summary>
        public string filesize { get; set; }
        public string fileurl { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and xsid; its xh is a string, unlike the int or byte xh of other models.
    /// </summary>
    public class sj_xx_xsxx
    {
        public string yhid { get; set; }
        public string xsid { get; set; }
        public string xh { get; set; }
        public string xm { get; set; }
        public string xb { get; set; }
        public string dwid { get; set; }
        public string njid { get; set; }
        public string njmc { get; set; }
        public string bjid { get; set; }
        public string bjmc { get; set; }
        public string fdid { get; set; }
        public string pid { get; set; }
        public bool model { get; set; }
        public bool rlcj { get; set; }
        public bool ty { get; set; }
        /// <summary>
        /// Left unset it stays MinValue and is written as NULL.
        /// </summary>
        public DateTime ty_sj { get; set; }
        public string ty_yy { get; set; }
        public string ty_sm { get; set; }
        public string ty_djr { get; set; }
        public string ty_djrid { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// xlhYylist reads this row only when zt is 0, decrypts xlh and parses the result as JSON
    /// carrying yxq and list.
    /// </summary>
    public class sj_xlh
    {
        public string yhid { get; set; }
        /// <summary>
        /// Stored encrypted; if the decrypted text is not a JSON object, JObject.Parse makes
        /// xlhYylist throw.
        /// </summary>
        public string xlh { get; set; }
        public string stoken { get; set; }
        public bool sy { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and gdid.
    /// </summary>
    public class sj_yw_gdjl
    {
        public string yhid { get; set; }
        public string gdid { get; set; }
        public string dh { get; set; }
        public string gdlx { get; set; }
        /// <summary>
        /// Like every DateTime here, written with millisecond precision in the invariant culture.
        /// </summary>
        public DateTime gdrq { get; set; }
        public string gdtitle { get; set; }
        public string gdlr { get; set; }
        public string tjyhid { get; set; }
        public string tjyhmc { get; set; }
        public string tjdwid { get; set; }
        public string tjdwmc { get; set; }
        public string tjr { get; set; }
        public string tjrid { get; set; }
        public bool gdsl { get; set; }
        public DateTime gdsl_sj { get; set; }
        public string gdsl_slr { get; set; }
        public string gdsl_slrid { get; set; }
        public string gdsl_sljg { get; set; }
        public string gdsl_sljgsm { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and zsid.
    /// </summary>
    public class dm_zsk
    {
        public string yhid { get; set; }
        public string zsid { get; set; }
        public int xh { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string groupid { get; set; }
        public string groupname { get; set; }
        public string code { get; set; }
        public string badge { get; set; }
        public string liststyle { get; set; }
        public string keywords { get; set; }
        public string author { get; set; }
        public string tags { get; set; }
        public string tags_id { get; set; }
        public string tags_pid { get; set; }
        public string xqph { get; set; }
        /// <summary>
        /// Left unset it stays MinValue and is written as NULL.
        /// </summary>
        public DateTime publistime { get; set; }
        public bool sfyc { get; set; }
        public string yc_author { get; set; }
        public string viewimgurl { get; set; }
        public bool ty { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and groupid.
    /// </summary>
    public class dm_zsk_group
    {
        public string yhid { get; set; }
        public string groupid { get; set; }
        public string groupname { get; set; }
        /// <summary>
        /// An int, written as invariant digits.
        /// </summary>
        public int totalnum { get; set; }
        public string groupinfo { get; set; }
        public string bz { get; set; }
        public string dwid { get; set; }
        public byte zt { get; set; }
        public DateTime cjrq { get; set; }
        public string cjr { get; set; }
        public string cjrid { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and sjid.
    /// </summary>
    public class dm_zsk_info
    {
        public string yhid { get; set; }
        public string sjid { get; set; }
        public string zsid { get; set; }
        public int xh { get; set; }
        public string infotype { get; set; }
        public string pinfo { get; set; }
        public string info { get; set; }
        public string bz { get; set; }
        public byte zt { get; set; }
        public DateTime last_modified { get; set; }
    }

    /// <summary>
    /// Keys yhid and tagid; it has five properties and no last_modified, so inserts and updates
    /// touch only these columns.
    /// </summary>
    public class dm_zsk_tagtype
    {
        public string yhid { get; set; }
        public string tagid { get; set; }
        public string mc { get; set; }
        public string pid { get; set; }
        public byte zt { get; set; }
    }
}
