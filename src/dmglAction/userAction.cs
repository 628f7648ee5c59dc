/*
 * Handles requests about a user group's account, its company tree and its company records. Each
 * action reads JSON fields from the authenticated request body and answers through
 * Tools.HttpBackObj. The constructor authenticates the HTTP request into _p and loads the caller's
 * operator record into Czy. The methods then read these two and write code, msg and result back
 * into _p before returning it. Saving the group for the first time queues inserts for a starter
 * setup (a top company, an administrator, a role and copied template data) and runs them in one
 * ExecuteSqlTran call. Company rows form a tree through dwid_f links, which the recursive helpers
 * walk to build nested or flat lists.
 */
using AuthHelper;
using CoreDLL;
using CoreModels;
using dbll;
using DBCore;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using System.Collections;
using System.Data;
using System.Text;

namespace dmglAction
{
    public partial class userAction
    {
        /// <summary>
        /// Request envelope from AuthCheck: bodyinfo holds the JSON body and author the caller's
        /// yhid, userid and dwid. Each action fills code, msg and result before Tools.HttpBackObj
        /// turns it into the reply string.
        /// </summary>
        private defaultParame _p;
        /// <summary>
        /// Scratch holders for the object or array placed into _p.result; a method that does not
        /// assign one passes on whatever the instance already held.
        /// </summary>
        private JObject ObjResult;
        private JArray ArrResult;

        /// <summary>
        /// Caller's operator record; it can be null when the user has no operator entry yet, which
        /// yhzSave treats as a first visit.
        /// </summary>
        private loginCzy Czy;

        /// <summary>
        /// Paging defaults used by yhzSearch when the body omits current or pageSize.
        /// </summary>
        private int _current = 1;
        private int _pageSize = 15;

        /// <summary>
        /// Both steps must succeed before any action runs, since the actions read _p and most of
        /// them read Czy.
        /// </summary>
        public userAction(HttpRequest hr)
        {
            try
            {
                _p = AuthCheck.loginAuthorCheck(hr);
                Czy = bDmqxglczy.LoadCzy(_p.author.yhid, _p.author.userid);
            }
            catch (Exception ex)
            {
                // Any failure in authentication or in loading the operator propagates out, so no
                // instance exists with _p unset.
                throw ex;
            }
        }

        /// <summary>
        /// Returns the menus for the caller's group and user; yyid and cdid_f are optional and
        /// become empty strings when missing.
        /// </summary>
        public string menusLoad()
        {
            try
            {
                JObject objInfo = JObject.Parse(_p.bodyinfo);
                string yyid = objInfo["yyid"] == null ? string.Empty : objInfo["yyid"].ToString();
                string cdid_f = objInfo["cdid_f"] == null ? string.Empty : objInfo["cdid_f"].ToString();
                JArray Arr = bBzmenus.menuLoad(_p.author.yhid, _p.author.userid, yyid, cdid_f);
                _p.code = StatusCode._ok;
                _p.msg = "菜单读取完成";
                _p.result = Arr;
            }
            catch (Exception ex)
            {
                // On failure only msg changes, so code keeps the value AuthCheck gave it and
                // result is not set here.
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 用户账号信息
        /// </summary>
        /// <returns></returns>
        public string yhzInfo()
        {
            try
            {
                JObject objInfo = JObject.Parse(_p.bodyinfo);

                dm_yhz Model = bDmyhz.GetModel(_p.author.yhid);
                // When the group has no record, ObjResult is not assigned, so the reply carries
                // whatever ObjResult already held (null on a new instance) while code is still ok.
                if (Model != null)
                {
                    ObjResult = JObject.Parse(JsonConvert.SerializeObject(Model));
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取完成";
                _p.result = ObjResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 用户账号信息保存
        /// </summary>
        /// <returns></returns>
        public string yhzSave()
        {
            try
            {
                // Allowed when the caller has no operator record yet or the operator's cjgly flag
                // is set; any other caller gets the refusal message in the outer else.
                if (Czy == null || Czy.cjgly)
                {
                    JObject objInfo = JObject.Parse(_p.bodyinfo);

                    dm_yhz Model = bDmyhz.GetModel(_p.author.yhid);
                    ArrayList arrSql = new ArrayList();
                    bool addstate = false;
                    // Combined with the check above: a missing group record means first-time setup
                    // whether or not Czy exists. An existing record with a null Czy is refused, so
                    // an existing group is only edited by an operator with cjgly set.
                    if (Model == null)
                    {
                        Model = new dm_yhz();
                        Model.yhid = _p.author.yhid;
                        Model.dwid = "000000";
                        Model.zt = 0;
                        addstate = true;
                    }
                    else if (Czy == null)
                    {
                        _p.msg = "用户组信息只有首次进入或超级管理员才能维护";
                        return Tools.HttpBackObj(_p);
                    }
                    Model.yhzmc = objInfo["yhzmc"] == null ? string.Empty : Convert.ToString(objInfo["yhzmc"]);
                    Model.yhzfl = objInfo["yhzfl"] == null ? string.Empty : Convert.ToString(objInfo["yhzfl"]);
                    Model.yhzlx = objInfo["yhzlx"] == null ? string.Empty : Convert.ToString(objInfo["yhzlx"]);
                    Model.fzr = objInfo["fzr"] == null ? string.Empty : Convert.ToString(objInfo["fzr"]);
                    Model.fzr_dh = objInfo["fzr_dh"] == null ? string.Empty : Convert.ToString(objInfo["fzr_dh"]);
                    Model.fzr_yx = objInfo["fzr_yx"] == null ? string.Empty : Convert.ToString(objInfo["fzr_yx"]);
                    Model.last_modified = DateTime.Now;

                    // Statements are only collected into arrSql up to ExecuteSqlTran; nothing is
                    // written before that call, so an exception while building leaves the database
                    // untouched.
                    if (addstate)
                    {
                        arrSql.Add(bDmyhz.AddSql(Model));
                    }
                    else
                    {
                        arrSql.Add(bDmyhz.UpdateSql(Model));
                    }
                    // Company id returned to the client: the new top company's id on first setup,
                    // otherwise the operator's own company.
                    string dwid_all = _p.author.dwid;
                    if (addstate)
                    {
                        // The first company is the root of the tree: dwid_f "-1" marks no parent
                        // and dwjb 0 is the highest level. dwinfoState refuses to delete a level 0
                        // company, and dwinfoSave compares other levels against this one.
                        dm_dwdm DwModel = new dm_dwdm();
                        DwModel.yhid = Model.yhid;
                        DwModel.dwid = Tools.GetTableid(Tools.ConvertDateTimeLong(DateTime.Now).ToString());
                        DwModel.dwid_f = "-1";
                        DwModel.dwmc = Model.yhzmc;
                        DwModel.pybm = Tools.GetChineseSpell(DwModel.dwmc, false);
                        DwModel.dwxz = Model.yhzlx;
                        DwModel.dwjb = 0;
                        DwModel.dwlb = "总公司";
                        DwModel.zzjhdm = "-";
                        DwModel.lxr = Model.fzr;
                        DwModel.lxr_dh = Model.fzr_dh;
                        DwModel.dqid = "000000";
                        DwModel.syzt = true;
                        DwModel.bz = objInfo["bz"] == null ? string.Empty : Convert.ToString(objInfo["bz"]);
                        DwModel.zt = 0;
                        DwModel.cjrq = DateTime.Now;
                        DwModel.cjr = Model.fzr;
                        DwModel.cjrid = _p.author.userid;
                        DwModel.last_modified = DateTime.Now;
                        arrSql.Add(bDmdwdm.AddSql(DwModel));
                        dwid_all = DwModel.dwid;

                        // Copies the template departments whose hyfl equals the group's category
                        // yhzfl and that have zt=0 and ty=0, stamping each with the new yhid and
                        // company id. fzr and yhzfl come from the body, so their quotes are
                        // doubled.
                        arrSql.Add("insert into " + ConfigSetting._US + ".dbo.dm_dw_bmdm " +
                            " select '" + Model.yhid + "' as yhid,bmid,bmid_f,bmmc,bmxx,ty,bz,'" + DwModel.dwid + "' as dwid,0 as zt," +
                            " GETDATE() as cjrq,'" + (Model.fzr ?? string.Empty).Replace("'", "''") + "' as cjr,'" + _p.author.userid + "' as cjrid,GETDATE() as last_modified " +
                            " from " + ConfigSetting._US + ".dbo.bz_dwbm where hyfl='" + (Model.yhzfl ?? string.Empty).Replace("'", "''") + "' and zt=0 and ty=0");

                        // The calling user becomes the first staff member of the new company with
                        // ryid equal to userid, so the operator, role link and creator fields
                        // below all reuse RyModel.ryid.
                        dm_dw_rydm RyModel = new dm_dw_rydm();
                        RyModel.yhid = Model.yhid;
                        RyModel.ryid = _p.author.userid;
                        RyModel.ryid_f = "-1";
                        RyModel.gh = "1";
                        RyModel.xm = "管理员";
                        RyModel.xb = "男";
                        RyModel.lxdh = "-";
                        RyModel.bmid = "-";
                        RyModel.bmmc = "-";
                        RyModel.zw = "无";
                        RyModel.rzsj = DateTime.Now;
                        RyModel.ty = false;
                        RyModel.bz = "初始化自动建立";
                        RyModel.dwid = DwModel.dwid;
                        RyModel.zt = 0;
                        RyModel.cjrq = DateTime.Now;
                        RyModel.cjr = "管理员";
                        RyModel.cjrid = RyModel.ryid;
                        RyModel.last_modified = DateTime.Now;
                        arrSql.Add(bDmdwrydm.AddSql(RyModel));

                        // Role jsid "000000" at level 0 is created for the group and linked to the
                        // new operator by CzyJs below.
                        dm_qxgl_js Js = new dm_qxgl_js();
                        Js.yhid = Model.yhid;
                        Js.jsid = "000000";
                        Js.jsdm = "CJGLY";
                        Js.jsmc = "超级管理员";
                        Js.sm = "初始角色";
                        Js.jsjb = 0;
                        Js.jsjbmc = "0.超级管理员";
                        Js.ty = false;
                        Js.gd = true;
                        Js.zt = 0;
                        Js.cjrq = DateTime.Now;
                        Js.cjrid = RyModel.ryid;
                        Js.cjr = RyModel.xm;
                        Js.last_modified = DateTime.Now;
                        arrSql.Add(bDmqxgljs.AddSql(Js));

                        // Reads the caller's registration row to take a login code (phone, else
                        // email) and a password for the operator record; with no row, dm and mm
                        // stay empty strings.
                        DataTable SjTable = DbHelper.Query("select * from " + ConfigSetting._AU + ".dbo.sj_registerinfo where zt=0 and yhid='" + Model.yhid + "' and userid='" + RyModel.ryid + "'").Tables[0];
                        SjTable.Dispose();
                        string dm = string.Empty;
                        string mm = string.Empty;

                        if (SjTable.Rows.Count > 0)
                        {
                            dm = string.IsNullOrEmpty(SjTable.Rows[0]["userphone"].ToString()) ? SjTable.Rows[0]["useremail"].ToString() : SjTable.Rows[0]["userphone"].ToString();
                            // An empty stored password is replaced by a fixed default encrypted
                            // with SMCore._t2; a stored one is copied as is.
                            mm = string.IsNullOrEmpty(SjTable.Rows[0]["userpassword"].ToString()) ? SMHelper.SMCore.Encrypt(SMHelper.SMCore._t2, "<default-password>") : SjTable.Rows[0]["userpassword"].ToString();
                        }

                        dm_qxgl_czy CzyInfo = new dm_qxgl_czy();
                        CzyInfo.yhid = Model.yhid;
                        CzyInfo.czyid = RyModel.ryid;
                        CzyInfo.ryid = RyModel.ryid;
                        CzyInfo.userid = RyModel.ryid;
                        CzyInfo.bjdm = "001";
                        CzyInfo.dm = dm;
                        CzyInfo.mm = mm;
                        CzyInfo.czyjbmc = Js.jsjbmc;
                        CzyInfo.czyjb = Js.jsjb;
                        CzyInfo.mb = false;
                        CzyInfo.ty = false;
                        CzyInfo.bz = "初始化自动创建";
                        CzyInfo.zt = 0;
                        CzyInfo.dwid = DwModel.dwid;
                        CzyInfo.cjrq = DateTime.Now;
                        CzyInfo.cjryid = RyModel.ryid;
                        CzyInfo.cjr = RyModel.xm;
                        CzyInfo.last_modified = DateTime.Now;
                        arrSql.Add(bDmqxglczy.AddSql(CzyInfo));

                        dm_qxgl_czyjs CzyJs = new dm_qxgl_czyjs();
                        CzyJs.yhid = CzyInfo.yhid;
                        CzyJs.czyid = CzyInfo.czyid;
                        CzyJs.jsid = Js.jsid;
                        CzyJs.cjrq = DateTime.Now;
                        CzyJs.cjrid = RyModel.ryid;
                        CzyJs.cjr = RyModel.xm;
                        CzyJs.dwid = DwModel.dwid;
                        CzyJs.zt = 0;
                        CzyJs.last_modified = DateTime.Now;
                        arrSql.Add(bDmqxglczyjs.AddSql(CzyJs));

                        // The group's licensed application ids come from AuthCheck.xlhYylist and
                        // select which template settings are copied.
                        DataTable yylist = AuthCheck.xlhYylist(Model.yhid);
                        string yyids = string.Empty;
                        foreach (DataRow dr in yylist.Rows)
                        {
                            // Builds a quoted list, e.g. rows A and B give 'A','B', once the final
                            // comma is trimmed. With no rows the list becomes '' so the IN clause
                            // stays valid.
                            yyids = yyids + "'" + dr["yyid"].ToString() + "',";
                        }
                        // select * copies every column of the matching bz_xtsz rows, so the two
                        // tables must keep the same columns in the same order.
                        arrSql.Add("insert into " + DBCore.ConfigSetting._US + ".dbo.dm_xtsz " +
                            " select * from " + DBCore.ConfigSetting._US + ".dbo.bz_xtsz where yyid in (" + (yyids.Length > 0 ? yyids.TrimEnd(',') : "''") + ") and zt=0");

                        // Copies dictionary categories here, and their items in the next
                        // statement, from the templates with ptzd=0, zt=0 and ty=0, giving each
                        // row the new yhid.
                        arrSql.Add("insert into " + DBCore.ConfigSetting._US + ".dbo.dm_sjzd_lb (yhid,zdlbid,yyid,yymc,zdlbid_f,lb,fzlb,dm,mc,sd,ty,yz,bzjb,sm,zt,last_modified) " +
                            " select '" + Model.yhid + "' as yhid,zdlbid,yyid,yymc,zdlbid_f,lb,fzlb,dm,mc,sd,ty,yz,bzjb,sm,zt,GETDATE() as last_modified from " +
                            "  " + ConfigSetting._US + ".dbo.bz_sjzd_lb where ptzd=0 and zt=0 and ty=0");

                        arrSql.Add("insert into " + DBCore.ConfigSetting._US + ".dbo.dm_sjzd_xm " +
                            " select '" + Model.yhid + "' as yhid,zdxmid,zdlbid,zdlb,fzlb,dm,mc,fzdm,sd,ty,bzjb,xh,sm,zt,GETDATE() as last_modified from " +
                            "  " + ConfigSetting._US + ".dbo.bz_sjzd_xm where ptzd=0 and zt=0 and ty=0");
                    }
                    else
                    {
                        // Czy is known to be non-null here, because an existing group with a null
                        // Czy has already returned.
                        dwid_all = Czy.dwid;
                    }
                    // On first setup the statements run in the order added: group, company,
                    // departments, staff, role, operator, role link, settings, dictionary
                    // categories, dictionary items; an update sends only the group statement.
                    DbHelper.ExecuteSqlTran(arrSql);
                    _p.code = StatusCode._ok;
                    if (addstate)
                    {
                        _p.msg = "数据提交完成,请尽快完善企业和个人信息";
                    }
                    else
                    {
                        _p.msg = "数据提交完成";
                    }
                    // The reply gives the group id and the company id chosen above, so the client
                    // knows which company it is working in.
                    this.ObjResult = new JObject()
                    {
                        { "yhid", Model.yhid },
                        { "dwid", dwid_all }
                    };
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = "用户组信息只有首次进入或超级管理员才能维护";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 用户账号信息查询
        /// </summary>
        /// <returns></returns>
        public string yhzSearch()
        {
            try
            {
                // Requires the browse right on dm_yhz for the current operator; any exception from
                // this check ends in the catch and becomes the message.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_yhz", "browse");

                JObject objInfo = JObject.Parse(_p.bodyinfo);
                // For example {"current":2,"pageSize":10} asks for the second page of ten; a value
                // that is not an integer makes Convert.ToInt32 throw.
                _current = objInfo["current"] == null ? 1 : Convert.ToInt32(objInfo["current"].ToString());
                _pageSize = objInfo["pageSize"] == null ? 15 : Convert.ToInt32(objInfo["pageSize"].ToString());
                StringBuilder sbWhere = new StringBuilder();
                // Only records with zt=0 are listed; each optional filter is added only when its
                // field is present and non-empty.
                sbWhere.Append(" and zt = 0 ");
                if (objInfo["yhzmc"] != null && !string.IsNullOrEmpty(objInfo["yhzmc"].ToString()))
                {
                    // Unlike the other queries in this file, this filter puts two quote marks
                    // around each value and turns each quote inside a value into four. That is one
                    // more level of escaping than SqlText applies. yhzmc matches anywhere in the
                    // name.
                    sbWhere.Append(" and yhzmc like ''%" + objInfo["yhzmc"].ToString().Replace("'", "''''") + "%''");
                }
                if (objInfo["yhzfl"] != null && !string.IsNullOrEmpty(objInfo["yhzfl"].ToString()))
                {
                    sbWhere.Append(" and yhzfl =''" + objInfo["yhzfl"].ToString().Replace("'", "''''") + "''");
                }
                if (objInfo["yhzlx"] != null && !string.IsNullOrEmpty(objInfo["yhzlx"].ToString()))
                {
                    sbWhere.Append(" and yhzlx =''" + objInfo["yhzlx"].ToString().Replace("'", "''''") + "''");
                }
                string index_name = "yhid";
                string strGetFields = "yhid,yhzmc,yhzfl,yhzlx,fzr,fzr_dh,fzr_yx";
                string tableName = DBCore.ConfigSetting._US + ".dbo.dm_yhz";
                string order_name = " order by last_modified asc";
                // PagerSearch returns the page as a JObject, keyed on yhid and ordered
                // oldest-modified first.
                this.ObjResult = DbHelper.PagerSearch(_current, _pageSize, index_name, strGetFields, tableName, sbWhere.ToString(), order_name);

                _p.code = StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ObjResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 企业树状列表
        /// </summary>
        /// <returns></returns>
        public string dwlistLoad()
        {
            try
            {
                // The tree is only built when the operator's group has a record; its root is the
                // operator's own company, not necessarily the group's top company.
                dm_yhz Yhz = bDmyhz.GetModel(Czy.yhid);
                if (Yhz != null)
                {
                    ArrResult = new JArray();
                    dm_dwdm dw = bDmdwdm.GetModel(Czy.yhid, Czy.dwid);
                    if (dw != null)
                    {
                        // Nodes use key and title, and isLeaf is true when there are no children.
                        // children is added only when at least one exists, e.g. a root with two
                        // subsidiaries gets isLeaf false and a two-item children array.
                        JArray dwArr = arrDwList(dw.dwid);
                        JObject objdw = new JObject()
                        {
                            { "key", dw.dwid },
                            { "title", dw.dwmc },
                            { "isLeaf",dwArr.Count<=0}
                        };
                        if (dwArr.Count > 0)
                        {
                            objdw.Add("children", dwArr);
                        }
                        ArrResult.Add(objdw);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ArrResult;
                }
                else
                {
                    _p.msg = "未找到用户信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 子级企业
        /// </summary>
        /// <param name="dwid">上级企业编号</param>
        /// <returns></returns>
        private JArray arrDwList(string dwid)
        {
            // Each call runs one query for the direct children of dwid within the operator's
            // group, ordered by dwjb ascending, and shows a company whose syzt is not 1 as its
            // name plus [停用]. A tree of n companies below the root therefore costs 1 + n queries.
            JArray dwArr = DbHelper.QueryArr("select dwid as [key],case when syzt=1 then dwmc else dwmc+'[停用]' end as title,dwjb from " + DBCore.ConfigSetting._US + ".dbo.dm_dwdm where yhid='" + SqlText(Czy.yhid) + "' and dwid_f='" + SqlText(dwid) + "' and zt=0 order by dwjb asc");
            foreach (JObject obj in dwArr)
            {
                // Depth-first: a child's whole subtree is built before the child is given isLeaf
                // and children.
                JArray childarr = arrDwList(obj["key"].ToString());
                obj.Add("isLeaf", childarr.Count <= 0);
                if (childarr.Count > 0)
                {
                    obj.Add("children", childarr);
                }
            }
            return dwArr;
        }

        /// <summary>
        /// 某个单位的信息
        /// </summary>
        /// <returns></returns>
        public string dwinfoLoad()
        {
            try
            {
                JObject objInfo = JObject.Parse(_p.bodyinfo);
                string dwid = objInfo["dwid"] == null ? string.Empty : objInfo["dwid"].ToString();

                if (string.IsNullOrEmpty(dwid))
                {
                    _p.msg = "请选择需要查看的企业";
                }
                else
                {
                    // Viewing the operator's own company needs no right; any other company needs a
                    // right on dm_dwdm, and since dwid is non-empty here the action checked is
                    // edit.
                    if (dwid != Czy.dwid)
                    {
                        AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_dwdm", string.IsNullOrEmpty(dwid) ? "add" : "edit");
                    }

                    // The lookup is scoped to the operator's yhid, so a dwid from another group
                    // finds nothing and gives the not-found message.
                    dm_dwdm Model = bDmdwdm.GetModel(Czy.yhid, dwid);
                    if (Model != null)
                    {
                        ObjResult = JObject.Parse(JsonConvert.SerializeObject(Model));
                        _p.code = StatusCode._ok;
                        _p.msg = "数据读取成功";
                        _p.result = ObjResult;
                    }
                    else
                    {
                        _p.msg = "未找到有效的企业信息";
                    }
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 企业信息保存
        /// </summary>
        /// <returns></returns>
        public string dwinfoSave()
        {
            try
            {
                JObject objInfo = JObject.Parse(_p.bodyinfo);
                string dwid = objInfo["dwid"] == null ? string.Empty : objInfo["dwid"].ToString();
                // An empty or absent dwid needs the add right and otherwise edit. A dwid that is
                // given but not found is still saved as a new company, under the edit right.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_dwdm", string.IsNullOrEmpty(dwid) ? "add" : "edit");

                dm_dwdm Model = bDmdwdm.GetModel(Czy.yhid, dwid);

                bool addstate = false;
                if (Model == null)
                {
                    Model = new dm_dwdm();
                    Model.yhid = Czy.yhid;
                    // New ids come from Tools.GetTableid applied to the current time as a long, as
                    // on first group setup.
                    Model.dwid = Tools.GetTableid(Tools.ConvertDateTimeLong(DateTime.Now).ToString());
                    Model.zt = 0;
                    Model.cjrq = DateTime.Now;
                    Model.cjr = Czy.xm;
                    Model.cjrid = Czy.ryid;
                    Model.last_modified = DateTime.Now;
                    addstate = true;
                }

                // The operator's own company keeps its existing parent; any other company takes
                // dwid_f from the body, defaulting to the operator's company. A new company always
                // has a fresh id, so it always takes this branch.
                if (Model.dwid != Czy.dwid)
                {
                    Model.dwid_f = objInfo["dwid_f"] == null ? Czy.dwid : Convert.ToString(objInfo["dwid_f"]);
                }
                Model.dwmc = objInfo["dwmc"] == null ? string.Empty : Convert.ToString(objInfo["dwmc"]);
                Model.pybm = Tools.GetChineseSpell(Model.dwmc, false);
                Model.dwxz = objInfo["dwxz"] == null ? string.Empty : Convert.ToString(objInfo["dwxz"]);
                // A missing or empty dwjb becomes 99; a value outside 0 to 255 makes
                // Convert.ToByte throw, which ends in the catch.
                Model.dwjb = objInfo["dwjb"] == null ? Convert.ToByte(99) : (string.IsNullOrEmpty(objInfo["dwjb"].ToString()) ? Convert.ToByte(99) : Convert.ToByte(objInfo["dwjb"]));
                Model.dwlb = objInfo["dwlb"] == null ? string.Empty : Convert.ToString(objInfo["dwlb"]);
                Model.zzjhdm = objInfo["zzjhdm"] == null ? string.Empty : Convert.ToString(objInfo["zzjhdm"]);
                Model.txdz = objInfo["txdz"] == null ? string.Empty : Convert.ToString(objInfo["txdz"]);
                Model.lng = objInfo["lng"] == null ? string.Empty : Convert.ToString(objInfo["lng"]);
                Model.lat = objInfo["lat"] == null ? string.Empty : Convert.ToString(objInfo["lat"]);
                Model.lxr = objInfo["lxr"] == null ? string.Empty : Convert.ToString(objInfo["lxr"]);
                Model.lxr_dh = objInfo["lxr_dh"] == null ? string.Empty : Convert.ToString(objInfo["lxr_dh"]);
                Model.dqid = objInfo["dqid"] == null ? string.Empty : Convert.ToString(objInfo["dqid"]);
                Model.bz = objInfo["bz"] == null ? string.Empty : Convert.ToString(objInfo["bz"]);

                // Only new companies pass through the serial check; a non-empty message both
                // leaves syzt false and stops the save at the next test.
                if (addstate)
                {
                    string xlhmsg = xlhCheck(Model.yhid);
                    _p.msg = xlhmsg;
                    Model.syzt = string.IsNullOrEmpty(xlhmsg) ? true : false;
                }

                if (string.IsNullOrEmpty(_p.msg))
                {
                    // Lower dwjb numbers are higher levels, with the root at 0. If the operator's
                    // company is at level 1, a level 0 value is refused unless the record is the
                    // operator's own company.
                    if (Model.dwjb < Czy.dwjb && Model.dwid != Czy.dwid)
                    {
                        _p.msg = "维护的单位级别不能高于本单位的级别";
                    }
                    else if (string.IsNullOrEmpty(Model.dwlb))
                    {
                        _p.msg = "单位类别不能为空";
                    }
                    else if (string.IsNullOrEmpty(Model.zzjhdm))
                    {
                        _p.msg = "一社会信用代码不能为空";
                    }
                    else if (!Tools.ValidateUnifiedSocialCreditIdentifier(Model.zzjhdm))
                    {
                        _p.msg = "统一社会信用代码无效";
                    }
                    else if (string.IsNullOrEmpty(Model.dqid))
                    {
                        _p.msg = "企业所在地不能为空";
                    }

                    // These checks assign _p.msg again, so when several fail, the last failing
                    // message is the one returned; any message prevents the save. A dwid_f of "-1"
                    // means no parent and skips the parent checks.
                    if (Model.dwid_f != "-1")
                    {
                        dm_dwdm f_dw = bDmdwdm.GetModel(Czy.yhid, Model.dwid_f);
                        if (f_dw == null)
                        {
                            _p.msg = "上级管理企业不能为空";
                        }
                        else if (f_dw.dwjb > Model.dwjb)
                        {
                            _p.msg = "当前企业的级别不能高于管理企业的级别";
                        }
                        else if (inChain(Model.dwid, f_dw.dwid, dwParent))
                        {
                            _p.msg = "上级管理企业不能是本企业或其下级企业";
                        }
                    }
                    // Credit codes must be unique among the group's companies other than this one;
                    // the record's own id is excluded so re-saving it passes.
                    if (bDmdwdm.GetModelFilter(Model.yhid, " and dwid<>'" + SqlText(Model.dwid) + "' and zzjhdm='" + (Model.zzjhdm ?? string.Empty).Replace("'", "''") + "'").Count > 0)
                    {
                        _p.msg = "当前统一社会信用代码已被使用";
                    }
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (addstate)
                        {
                            // Add and Update write at once rather than through a queued
                            // transaction; the saved model is then echoed back as the result.
                            bDmdwdm.Add(Model);
                        }
                        else
                        {
                            bDmdwdm.Update(Model);
                        }

                        ObjResult = JObject.Parse(JsonConvert.SerializeObject(Model));
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        _p.result = ObjResult;
                    }
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Returns an empty string when the group may add a company, otherwise the reason it may
        /// not. The serial record is decrypted with SMCore._t4 into JSON, where zds is the site
        /// limit and yxq the expiry date. A missing zds counts as 0 and a missing yxq as yesterday.
        /// </summary>
        private string xlhCheck(string yhid)
        {
            string msg = string.Empty;
            CoreModels.sj_xlh _sjxlh = bSjxlh.GetModel(yhid);
            if (_sjxlh != null)
            {
                List<dm_dwdm> Dws = bDmdwdm.GetModelFilter(yhid, " and syzt=1");
                JObject xlhObj = JObject.Parse(SMHelper.SMCore.Decrypt(SMHelper.SMCore._t4, _sjxlh.xlh));
                int zds = xlhObj["zds"] == null ? 0 : Convert.ToInt32(xlhObj["zds"].ToString());
                DateTime yxq = xlhObj["yxq"] == null ? DateTime.Now.AddDays(-1) : Convert.ToDateTime(xlhObj["yxq"].ToString());

                // Expiry is tested first, so an expired serial reports expiry even when the site
                // limit is also exceeded.
                if (DateTime.Compare(DateTime.Now, yxq) > 0)
                {
                    msg = "序列号已过期,请及时进行激活";
                }
                else if (Dws.Count > zds)
                {
                    msg = "激活站点数已达到注册最大数,请停用部分站点或变更最大站点数后重新激活";
                }
            }
            else
            {
                msg = "未注册的用户信息，请及时进行注册";
            }
            return msg;
        }

        /// <summary>
        /// 企业信息状态处理
        /// </summary>
        /// <returns></returns>
        public string dwinfoState()
        {
            try
            {
                JObject objInfo = JObject.Parse(_p.bodyinfo);
                string dwid = objInfo["dwid"] == null ? string.Empty : objInfo["dwid"].ToString();
                string type = objInfo["type"] == null ? string.Empty : objInfo["type"].ToString();
                // Deleting needs the delete right; any other type, including an unknown one, is
                // checked against edit.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_dwdm", type == "delete" ? type : "edit");
                dm_dwdm Model = bDmdwdm.GetModel(Czy.yhid, dwid);
                if (Model != null)
                {
                    switch (type)
                    {
                        case "delete":
                            // Delete rules in order: a level 0 company is never deleted, a
                            // disabled company is not deleted, and the operator's company must be
                            // the target itself or its direct parent.
                            if (Model.dwjb == 0)
                            {
                                _p.msg = "最高级企业不能删除,只能停用";
                            }
                            else if (!Model.syzt)
                            {
                                _p.msg = "企业已停用,不能删除";
                            }
                            else if (Model.dwid != Czy.dwid && Model.dwid_f != Czy.dwid)
                            {
                                _p.msg = "非本单位管理员或上级管理员不能删除";
                            }
                            else
                            {
                                ArrayList arrSql = new ArrayList();
                                // Deletion is logical: zt becomes 1 and the row stays in the
                                // table.
                                Model.zt = 1;   //单位删除,转级到下级单位
                                Model.last_modified = DateTime.Now;
                                arrSql.Add(bDmdwdm.UpdateSql(Model));
                                // 更新下级单位为新级别
                                arrSql.Add("update " + DBCore.ConfigSetting._US + ".dbo.dm_dwdm set dwid_f='" + SqlText(Model.dwid_f) + "' where dwid_f='" + SqlText(Model.dwid) + "'");
                                // Staff, departments and operators of the company are also marked
                                // zt=1, and all five statements go to ExecuteSqlTran together.
                                arrSql.Add("update " + DBCore.ConfigSetting._US + ".dbo.dm_dw_rydm set zt=1 where dwid='" + SqlText(Model.dwid) + "'");
                                arrSql.Add("update " + DBCore.ConfigSetting._US + ".dbo.dm_dw_bmdm set zt=1 where dwid='" + SqlText(Model.dwid) + "'");
                                arrSql.Add("update " + DBCore.ConfigSetting._US + ".dbo.dm_qxgl_czy set zt=1 where dwid='" + SqlText(Model.dwid) + "'");
                                DbHelper.ExecuteSqlTran(arrSql);
                                _p.code = StatusCode._ok;
                                _p.msg = "数据删除完成";
                            }
                            break;

                        case "ty":
                            // An active company becomes disabled and a disabled one active, with
                            // syzt_sm recorded as the reason (empty when absent).
                            Model.syzt = !Model.syzt;
                            Model.syzt_sm = objInfo["syzt_sm"] == null ? string.Empty : objInfo["syzt_sm"].ToString();
                            Model.last_modified = DateTime.Now;
                            bDmdwdm.Update(Model);
                            _p.code = StatusCode._ok;
                            _p.msg = "数据处理完成";
                            ObjResult = JObject.Parse(JsonConvert.SerializeObject(Model));
                            _p.result = ObjResult;
                            break;

                        // An unrecognised type leaves code and msg as they were and sets no
                        // result.
                        default:
                            break;
                    }
                }
                else
                {
                    _p.msg = "未找到有效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 取公用的企业列表
        /// </summary>
        /// <returns></returns>
        public string commdwlist()
        {
            try
            {
                // Builds a flat list for selection: the operator's own company first, then every
                // company reached below it.
                JObject objInfo = JObject.Parse(_p.bodyinfo);
                string dqid = objInfo["dqid"] == null ? string.Empty : objInfo["dqid"].ToString();
                string dwid = objInfo["dwid"] == null ? Czy.dwid : objInfo["dwid"].ToString();
                string filter = string.Empty;
                // The dqid filter is a prefix match, e.g. 3201 matches 320102. It is applied at
                // every level, so a company appears only when all companies between it and the
                // operator's company also match. The operator's own company is always listed
                // first.
                if (!string.IsNullOrEmpty(dqid))
                {
                    filter = filter + " and dqid like '" + dqid.Replace("'", "''") + "%'";
                }

                ArrResult = new JArray();
                JObject objdw = new JObject()
                {
                    { "value", Czy.dwid },
                    { "label", Czy.dwmc },
                    { "dwjb", Czy.dwjb }
                };
                ArrResult.Add(objdw);

                // JArray.Merge with default settings concatenates, so the descendants are appended
                // after the first entry.
                ArrResult.Merge(arrcomdwList(Czy.dwid, Czy.yhid, filter));

                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 子级企业
        /// </summary>
        /// <param name="dwid">上级企业编号</param>
        /// <returns></returns>
        private static JArray arrcomdwList(string dwid, string yhid, string filter)
        {
            // Returns the descendants of dwid in depth-first pre-order, each parent followed
            // directly by its own subtree. For example, A with children B (which has child C) and
            // D gives B, C, D. No order by is given, so siblings come in database order. Items
            // carry value, label and dwjb.
            JArray dwArr = new JArray();
            JArray comdwArr = DbHelper.QueryArr("select dwid as value,case when syzt=1 then dwmc else dwmc+'[停用]' end as label,dwjb from " + DBCore.ConfigSetting._US + ".dbo.dm_dwdm where yhid='" + SqlText(yhid) + "' and dwid_f='" + SqlText(dwid) + "' " + filter + " and zt=0");
            foreach (JObject obj in comdwArr)
            {
                JArray childarr = arrcomdwList(obj["value"].ToString(), yhid, filter);

                dwArr.Add(obj);
                if (childarr.Count > 0)
                {
                    dwArr.Merge(childarr);
                }
            }
            return dwArr;
        }

        /// <summary>
        /// Null becomes empty and each single quote is doubled, e.g. O'Neil becomes O''Neil, for
        /// values placed inside quoted SQL literals in this file.
        /// </summary>
        private static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// 关系企业列表
        /// </summary>
        public static JArray gxdwList(string yhid, string dwid, string dwjb, string dwmc)
        {
            // Same flat shape as commdwlist but for any root: the entry built from the arguments
            // comes first, then all its descendants with no region filter. dwjb stays the string
            // it was passed as.
            JArray dwArr = new JArray();

            JObject objdw = new JObject()
            {
                { "value", dwid },
                { "label", dwmc },
                { "dwjb", dwjb }
            };
            dwArr.Add(objdw);

            JArray dwid_arr = arrcomdwList(dwid, yhid, string.Empty);

            dwArr.Merge(dwid_arr);

            return dwArr;
        }
    }
}
