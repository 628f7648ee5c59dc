/*
 * Serves the unit, department and staff screens: each public method reads a JSON body from
 * _p.bodyinfo, finds the unit through bDmdwdm for the operator in Czy, and fills code, message and
 * result on _p before returning Tools.HttpBackObj(_p). Any exception raised inside a method is
 * caught and its text becomes _p.msg. Writes go through the bDmdwbmdm and bDmdwrydm helpers or raw
 * SQL on tables under ConfigSetting._US. Deletion sets the flag zt=1, and most listing queries
 * hide those rows with zt=0. Tree results come from recursive helpers that issue one query per
 * node.
 */
using CoreDLL;
using CoreModels;
using DBCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace dmglAction
{
    public partial class userAction
    { 
        #region 界面列表

        /// <summary>
        /// 企业信息查询
        /// </summary>
        public string dwdmSearch()
        {
            try
            {
                // Requires browse permission on dm_dwdm before anything is read.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_dwdm", "browse");
                JObject jcs = JObject.Parse(_p.bodyinfo);
                // Missing keys fall back to page 1 of 15 rows. A non-numeric value makes
                // Convert.ToInt32 throw, and the request ends in the catch.
                _current = jcs["current"] == null ? 1 : Convert.ToInt32(jcs["current"].ToString());
                _pageSize = jcs["pageSize"] == null ? 15 : Convert.ToInt32(jcs["pageSize"].ToString());
                StringBuilder sql_Pager = new StringBuilder();
                // Every filter fragment starts with " and ", so the fragments can be appended
                // after the fixed zt = 0 condition in any combination.
                sql_Pager.Append(" and zt = 0 ");
                if (jcs["yhid"] != null && !string.IsNullOrEmpty(jcs["yhid"].ToString()))
                {
                    // Unlike the other queries in this file, this fragment uses doubled quote
                    // marks and escapes the value twice: an input a'b becomes a''''b. That fits a
                    // filter string that is placed inside a quoted literal once more.
                    sql_Pager.Append(" and yhid = ''" + SqlValue(SqlValue(jcs["yhid"].ToString())) + "''");
                }
                if (jcs["dwmc"] != null && !string.IsNullOrEmpty(jcs["dwmc"].ToString()))
                {
                    // Substring match on the unit name, using the same doubled quoting; % and _
                    // typed by the user act as LIKE wildcards.
                    sql_Pager.Append(" and dwmc like ''%" + SqlValue(SqlValue(jcs["dwmc"].ToString())) + "%''");
                }
                if (jcs["dwxz"] != null && !string.IsNullOrEmpty(jcs["dwxz"].ToString()))
                {
                    sql_Pager.Append(" and dwxz =''" + SqlValue(SqlValue(jcs["dwxz"].ToString())) + "''");
                }
                string _orderfield = "dwid";
                string _fields = "yhid,dwid,dwmc,dwxz,dwlb,zzjhdm,txdz,lxr,lxr_dh,lng,lat,dqid";
                string _upmarking = ConfigSetting._US + ".dbo.dm_dwdm";
                string order = " order by dwjb asc,dqid asc";
                // Paging, field list, filter and sort are passed separately: _orderfield names the
                // key column, while order sorts by dwjb and then dqid.
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, _orderfield, _fields, _upmarking, sql_Pager.ToString(), order);
                _p.code = StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ObjResult;
            }
            catch (Exception ex)
            {
                // On failure only the message is set; _p.code keeps whatever value it held before.
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        #endregion

        #region 界面接口

        /// <summary>
        /// 部门类别界面加载
        /// </summary>
        public string bmlistLoad()
        {
            try
            {
                JObject jcs = JObject.Parse(_p.bodyinfo);
                // dwid falls back to the operator's own unit when absent, and the unit is looked
                // up with the operator's yhid.
                string _dwid = jcs["dwid"] == null ? Czy.dwid : jcs["dwid"].ToString();
                dm_dwdm _dwdm = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (_dwdm != null)
                {
                    // -1 is the bmid_f value of top-level departments, so the tree starts at the
                    // roots.
                    ArrResult = arrbmlist(_dwdm.yhid, _dwid, "-1");
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ArrResult;
                }
                else
                {
                    _p.msg = "未找到单位信息";
                }

            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Builds the department tree for one unit: it queries the departments whose parent is bmid
        /// and recurses into each one. Each node carries key (bmid), title and all columns, and
        /// [停用] is appended to the title when ty=1. With A under -1 and B under A, the result is
        /// [A{isLeaf:false, children:[B{isLeaf:true}]}]. The bmid_f links must form a tree, since
        /// the recursion has no visited set or depth limit.
        /// </summary>
        public static JArray arrbmlist(string yhid, string dwid, string bmid)
        {
            JArray arr = DbHelper.QueryArr("select bmid as [key],case when ty=1 then bmmc+'[停用]' else bmmc end as title,* from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where zt=0 and yhid='" + SqlValue(yhid) + "' and dwid='" + SqlValue(dwid) + "' and bmid_f='" + SqlValue(bmid) + "'");
            foreach (JObject jo in arr)
            {
                JArray arrchild = arrbmlist(yhid, dwid, jo["bmid"].ToString());
                // isLeaf is set on every node, while children appears only when there is at least
                // one child.
                jo.Add("isLeaf", arrchild.Count <= 0);
                if (arrchild.Count > 0)
                {
                    jo.Add("children", arrchild);
                }
            }
            return arr;
        }

        /// <summary>
        /// 部门信息保存
        /// </summary>
        public string bminfoSave()
        {
            try
            {
                JObject jcs = JObject.Parse(_p.bodyinfo);
                // An empty bmid selects the add permission below, and any other value selects
                // edit.
                string _bmid = jcs["bmid"] == null ? string.Empty : jcs["bmid"].ToString();
                string _dwid = jcs["dwid"] == null ? Czy.dwid : jcs["dwid"].ToString();

                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_dw_bmdm", string.IsNullOrEmpty(_bmid) ? "add" : "edit");
                dm_dwdm _dwdm = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (_dwdm != null)
                {
                    // A bmid that matches nothing in this unit is treated as a new department and
                    // gets a fresh id from Tools.GetTableid, so the submitted bmid is not kept.
                    dm_dw_bmdm model = bDmdwbmdm.GetModel(Czy.yhid, _bmid, _dwdm.dwid);
                    bool isnew = false;
                    if (model == null)
                    {
                        model = new dm_dw_bmdm();
                        model.bmid = Tools.GetTableid(string.Empty);
                        model.yhid = Czy.yhid;
                        model.ty = 0;
                        model.dwid = _dwdm.dwid;
                        model.zt = 0;
                        model.cjrq = DateTime.Now;
                        model.cjr = Czy.xm;
                        model.cjrid = Czy.ryid;
                        isnew = true;
                    }
                    // Every editable field is overwritten from the body. A missing key resets it
                    // to empty, or to -1 for the parent, so an edit must resend all fields.
                    model.bmid_f = jcs["bmid_f"] == null ? "-1" : Convert.ToString(jcs["bmid_f"]);
                    model.bmmc = jcs["bmmc"] == null ? string.Empty : Convert.ToString(jcs["bmmc"]);
                    model.bmxx = jcs["bmxx"] == null ? string.Empty : Convert.ToString(jcs["bmxx"]);
                    model.bz = jcs["bz"] == null ? string.Empty : Convert.ToString(jcs["bz"]);
                    model.last_modified = DateTime.Now;

                    // Checks run in order, and only the first failure sets _p.msg. Names must be
                    // unique in the unit among other departments. For a new record, model.bmid is
                    // the fresh id, so no existing row is excluded from the comparison.
                    if (bDmdwbmdm.GetModelFilter(Czy.yhid, " and dwid='" + SqlValue(_dwid) + "' and bmmc='" + SqlValue(model.bmmc) + "' and bmid<>'" + SqlValue(model.bmid) + "'").Count > 0)
                    {
                        _p.msg = "已有相同名称的部门存在";
                    }
                    else if (!_dwdm.syzt)
                    {
                        _p.msg = "企业已停用,不能维护";
                    }
                    else if (model.dwid != Czy.dwid && _dwdm.dwid_f != Czy.dwid)
                    {
                        // The operator must belong to the unit itself or to its parent unit
                        // dwid_f.
                        _p.msg = "非本企业或上级管理企业不能操作";
                    }
                    // The write depends on _p.msg still being empty from the start of the request;
                    // any message set above skips it.
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (isnew)
                        {
                            bDmdwbmdm.Add(model);
                        }
                        else
                        {
                            bDmdwbmdm.Update(model);
                        }
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        // The saved model is turned into a JObject by serializing it and parsing
                        // the text.
                        _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                    }

                }
                else
                {
                    _p.msg = "无效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 单位部门状态變更
        /// </summary>
        public string bmState()
        {
            try
            {
                JObject jcs = JObject.Parse(_p.bodyinfo);
                string _bmid = jcs["bmid"] == null ? string.Empty : jcs["bmid"].ToString();
                string _dwid = jcs["dwid"] == null ? Czy.dwid : jcs["dwid"].ToString();
                // type picks delete, ty, download or copy. Any other value passes the checks but
                // changes nothing and reports no success.
                string _type = jcs["type"] == null ? string.Empty : jcs["type"].ToString();

                // Only delete needs the delete permission; toggling, downloading and copying all
                // use edit.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_dw_bmdm", _type == "delete" ? "delete" : "edit");

                dm_dwdm _dwdm = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (_dwdm != null)
                {
                    // Ownership is checked before the active state: the operator must belong to
                    // this unit or to its parent unit.
                    if (_dwdm.dwid != Czy.dwid && _dwdm.dwid_f != Czy.dwid)
                    {
                        _p.msg = "非本企业或上级管理企业不能操作";
                    }
                    else if (!_dwdm.syzt)
                    {
                        _p.msg = "企业已停用,不能维护";
                    }
                    else
                    {
                        dm_dw_bmdm model = bDmdwbmdm.GetModel(Czy.yhid, _bmid, _dwdm.dwid);
                        dm_yhz _yhz;
                        // Only delete and ty need an existing department. download and copy act on
                        // the whole unit and run even when bmid is empty.
                        if (model == null && (_type == "delete" || _type == "ty"))
                        {
                            _p.msg = "无效的部门信息";
                            return Tools.HttpBackObj(_p);
                        }
                        switch (_type)
                        {
                            case "delete":
                                // The row stays, and zt=1 hides it from listings. Child
                                // departments keep their bmid_f, so they are no longer reached by
                                // the tree built from -1.
                                model.zt = 1;
                                model.last_modified = DateTime.Now;
                                bDmdwbmdm.Update(model);
                                _p.code = StatusCode._ok;
                                _p.msg = "部门删除完成";
                                break;
                            case "ty":
                                // ty flips between 0 and 1; any value other than 0 becomes 0.
                                model.ty = model.ty == 0 ? Convert.ToByte(1) : Convert.ToByte(0);
                                model.last_modified = DateTime.Now;
                                bDmdwbmdm.Update(model);
                                _p.code = StatusCode._ok;
                                _p.msg = "状态变更完成";
                                _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                                break;
                            case "download":
                                // Template rows are chosen by the user group's yhzfl, so download
                                // needs a group for the operator's yhid.
                                _yhz = bDmyhz.GetModel(Czy.yhid);
                                if (_yhz != null)
                                {
                                    // Copies active, enabled template departments from bz_dwbm
                                    // whose hyfl equals the group's yhzfl into this unit, keeping
                                    // bmid and bmid_f so the hierarchy survives. @p0 and @p1 are
                                    // the unit's yhid and dwid, @p2 and @p3 the operator's name
                                    // and id, @p4 the group category and @p5 the operator's yhid.
                                    // A bmid that already exists in the unit is skipped, so a
                                    // second run adds only new templates.
                                    DbHelper.ExecuteSql("insert into " + ConfigSetting._US + ".dbo.dm_dw_bmdm select @p0 as yhid,bmid,bmid_f,bmmc,bmxx,ty,bz,@p1 as dwid,0 as zt,GETDATE() as cjrq,@p2 as cjr,@p3 as cjrid,GETDATE() as last_modified from " + ConfigSetting._US + ".dbo.bz_dwbm where hyfl=@p4 and zt=0 and ty=0 and bmid not in (select bmid from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where yhid=@p5 and dwid=@p1)", _dwdm.yhid, _dwdm.dwid, Czy.xm, Czy.ryid, _yhz.yhzfl, Czy.yhid);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "数据下载完毕";
                                }
                                else
                                {
                                    _p.msg = "无效的用户组信息";
                                }
                                break;
                            case "copy":
                                // Here the unit from dwid is the source and ndwid names the
                                // target. The ownership and state checks above were made on the
                                // source unit.
                                string _ndwid = jcs["ndwid"] != null ? jcs["ndwid"].ToString() : string.Empty;
                                dm_dwdm _dwdm1 = bDmdwdm.GetModel(Czy.yhid, _ndwid);
                                if (_dwdm1 == null)
                                {
                                    _p.msg = "无效的企业信息";
                                    break;
                                }
                                // Inserts the source unit's active, enabled departments into the
                                // target unit @p1, stamping the source's yhid @p0 and the operator
                                // as creator. bmid and bmid_f are kept, and any bmid already
                                // present under the target's yhid @p5 and dwid is skipped.
                                // Disabled departments are left out, so their children keep a
                                // bmid_f with no matching row in the target.
                                DbHelper.ExecuteSql("insert into " + ConfigSetting._US + ".dbo.dm_dw_bmdm select @p0 as yhid,bmid,bmid_f,bmmc,bmxx,ty,bz,@p1 as dwid,0 as zt,GETDATE() as cjrq,@p2 as cjr,@p3 as cjrid,GETDATE() as last_modified from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where dwid=@p4 and yhid=@p0 and zt=0 and ty=0 and bmid not in (select bmid from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where yhid=@p5 and dwid=@p1)", _dwdm.yhid, _dwdm1.dwid, Czy.xm, Czy.ryid, _dwdm.dwid, _dwdm1.yhid);
                                _p.code = StatusCode._ok;
                                _p.msg = "数据复制完毕";
                                break;
                        }

                    }
                }
                else
                {
                    _p.msg = "无效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        #endregion

        #region 部门人员管理

        /// <summary>
        /// 部门人员管理列表
        /// </summary>
        public string bmrylist()
        {
            try
            {
                JObject jcs = JObject.Parse(_p.bodyinfo);
                string _dwid = jcs["dwid"] == null ? Czy.dwid : jcs["dwid"].ToString();
                dm_dwdm _dwdm = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (_dwdm != null)
                {
                    // Starts from the root marker -1 for the requested unit.
                    ArrResult = arrrylist(_dwid, "-1");
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ArrResult;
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
        /// Returns a flat list rather than a nested tree. Each department at this level is added
        /// with its staff as children, and then the list for its sub-departments is merged after
        /// it. JArray.Merge concatenates by default, so for A with sub-department B the result is
        /// [A{children: staff of A}, B{children: staff of B}]. Department nodes carry isLeaf false
        /// and staff nodes isLeaf true.
        /// </summary>
        private JArray arrrylist(string dwid, string bmid)
        {
            JArray arr = new JArray();
            JArray arrbm = DbHelper.QueryArr("select bmid as [key],case when ty=1 then bmmc+'[停用]' else bmmc end as title,convert(bit,0) as isLeaf from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where zt=0 and dwid='" + SqlValue(dwid) + "' and bmid_f='" + SqlValue(bmid) + "'");
            foreach (JObject jobm in arrbm)
            {
                // Active staff of the department keyed by jobm[key], matched on the operator's
                // yhid as well as the unit, ordered by gh.
                JArray arry = DbHelper.QueryArr("select ryid as [key],case when ty=1 then xm+'[停用]' else xm end as title,convert(bit,1) as isLeaf,* from " + ConfigSetting._US + ".dbo.dm_dw_rydm where yhid='" + Czy.yhid + "' and dwid='" + SqlValue(dwid) + "' and bmid='" + SqlValue(jobm["key"].ToString()) + "' and zt=0 order by gh asc");
                jobm.Add("children", arry);
                arr.Add(jobm);
                JArray arrbmcj = arrrylist(dwid, jobm["key"].ToString());
                if (arrbmcj.Count > 0)
                {
                    arr.Merge(arrbmcj);
                }
            }
            return arr;
        }
        /// <summary>
        /// Builds the reporting tree under one person inside a department. It takes rows whose
        /// ryid_f is ryid, leaves out the department head (bmgl=0) and the person themselves, then
        /// recurses for each row. Nodes without subordinates get isLeaf true and no children.
        /// </summary>
        private JArray arrbmryList(string dwid, string bmid, string ryid)
        {
            JArray arr = DbHelper.QueryArr("select ryid as [key],case when ty=1 then xm+'[停用]' else xm end as title,* from " + ConfigSetting._US + ".dbo.dm_dw_rydm where yhid='" + Czy.yhid + "' and dwid='" + SqlValue(dwid) + "' and bmid='" + SqlValue(bmid) + "' and bmgl=0 and ryid_f='" + SqlValue(ryid) + "' and ryid<>'" + SqlValue(ryid) + "' and zt=0 order by gh asc");
            foreach (JObject jo in arr)
            {
                string _ryid = jo["key"].ToString();
                JArray arrchilds = arrbmryList(dwid, bmid, _ryid);
                if (arrchilds.Count > 0)
                {
                    jo.Add("isLeaf", false);
                    jo.Add("children", arrchilds);
                }
                else
                {
                    jo.Add("isLeaf", true);
                }
            }
            return arr;
        }

        /// <summary>
        /// 部门人员管理保存
        /// </summary>
        public string bmrySave()
        {
            try
            {
                JObject jcs = JObject.Parse(_p.bodyinfo);
                string _dwid = jcs["dwid"] == null ? Czy.dwid : jcs["dwid"].ToString();
                string _ryid = jcs["ryid"] == null ? string.Empty : jcs["ryid"].ToString();
                // An empty ryid selects the add permission, and any other value selects edit.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_dw_rydm", string.IsNullOrEmpty(_ryid) ? "add" : "edit");
                dm_dwdm _dwdm = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (_dwdm != null)
                {
                    // The person is looked up by yhid and ryid only; the unit match is enforced
                    // later by the model.dwid check.
                    dm_dw_rydm model = bDmdwrydm.GetModel(Czy.yhid, _ryid);
                    bool isnew = false;
                    if (model == null)
                    {
                        model = new dm_dw_rydm();
                        model.yhid = _dwdm.yhid;
                        model.ryid = Tools.GetTableid();
                        // New staff numbers continue the unit's highest gh: with a maximum of 7
                        // the new gh is 8. gh values must convert to int, or the query fails and
                        // the catch reports it.
                        object _gh = DbHelper.GetSingle("select max(convert(int,gh)) from " + ConfigSetting._US + ".dbo.dm_dw_rydm where yhid='" + _dwdm.yhid + "' and dwid='" + _dwdm.dwid + "'");
                        // A null result means the unit has no staff yet, so numbering starts at 1.
                        if (_gh == null)
                        {
                            model.gh = "1";
                        }
                        else
                        {
                            model.gh = (Convert.ToInt32(_gh) + 1).ToString();
                        }
                       
                        model.ty =false;
                        model.dwid = _dwdm.dwid;
                        model.zt = 0;
                        model.cjrq = DateTime.Now;
                        model.cjr = Czy.xm;
                        model.cjrid = Czy.ryid;
                        model.last_modified = DateTime.Now;
                        isnew = true;
                    }
                    // A new person defaults to the top level -1 when ryid_f is absent, while an
                    // existing person keeps the stored superior. An empty value is normalised to
                    // -1 in both cases.
                    if (isnew)
                    {
                        model.ryid_f = jcs["ryid_f"] == null ? "-1" : Convert.ToString(jcs["ryid_f"]);
                    }
                    else
                    {
                        model.ryid_f = jcs["ryid_f"] == null ? model.ryid_f : Convert.ToString(jcs["ryid_f"]);
                    }
                    if (string.IsNullOrEmpty(model.ryid_f))
                    {
                        model.ryid_f = "-1";
                    }
                   
                    // The remaining fields are overwritten from the body and reset to empty when
                    // absent, so an edit must resend them or fail the required-field checks below.
                    model.xm = jcs["xm"] == null ? string.Empty : Convert.ToString(jcs["xm"]);
                    model.xb = jcs["xb"] == null ? string.Empty : Convert.ToString(jcs["xb"]);
                    // Missing or empty dates map to DefaultValue.DefaultValueForNullDate. Other
                    // text goes through Convert.ToDateTime, which throws on an unparsable date.
                    model.csrq = jcs["csrq"] == null ? DefaultValue.DefaultValueForNullDate : string.IsNullOrEmpty(jcs["csrq"].ToString()) ? DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(jcs["csrq"].ToString());
                    model.lxdh = jcs["lxdh"] == null ? string.Empty : Convert.ToString(jcs["lxdh"]);
                    model.sfz_hm = jcs["sfz_hm"] == null ? string.Empty : Convert.ToString(jcs["sfz_hm"]);
                    model.dzyx = jcs["dzyx"] == null ? string.Empty : Convert.ToString(jcs["dzyx"]);
                    // bmmc is not taken from the body. It is copied from the department that bmid
                    // names in this unit, so an unknown bmid leaves it empty and fails the
                    // department check below.
                    model.bmid = jcs["bmid"] == null ? string.Empty : Convert.ToString(jcs["bmid"]);
                    dm_dw_bmdm modelbm = bDmdwbmdm.GetModel(model.yhid, model.bmid, _dwdm.dwid);
                    if (modelbm != null)
                    {
                        model.bmmc = modelbm.bmmc;
                    }
                    else
                    {
                        model.bmmc = string.Empty;
                    }
                    model.zw = jcs["zw"] == null ? string.Empty : Convert.ToString(jcs["zw"]);
                    model.fjhm = jcs["fjhm"] == null ? string.Empty : Convert.ToString(jcs["fjhm"]);
                    model.txdz = jcs["txdz"] == null ? string.Empty : Convert.ToString(jcs["txdz"]);
                    model.rzsj = jcs["rzsj"] == null ? DefaultValue.DefaultValueForNullDate : string.IsNullOrEmpty(jcs["rzsj"].ToString()) ? DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(jcs["rzsj"].ToString());
                    model.bz = jcs["bz"] == null ? string.Empty : Convert.ToString(jcs["bz"]);

                    // Checks run in order and only the first failure is reported. rzsj counts as
                    // missing when it equals the null-date default.
                    if (string.IsNullOrEmpty(model.xm))
                    {
                        _p.msg = "姓名不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.lxdh))
                    {
                        _p.msg = "联系电话不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.dzyx))
                    {
                        _p.msg = "邮箱不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.bmmc))
                    {
                        _p.msg = "所属部门不能为空";
                    }
                    else if (string.IsNullOrEmpty(model.zw))
                    {
                        _p.msg = "职务不能为空";
                    }
                    else if(model.rzsj==DefaultValue.DefaultValueForNullDate)
                    {
                        _p.msg = "入职时间不能为空";
                    }
                    else if (!_dwdm.syzt)
                    {
                        _p.msg = "已停用的企业不能维护";
                    }
                    else if (model.dwid != _dwdm.dwid || (_dwdm.dwid != Czy.dwid && _dwdm.dwid_f != Czy.dwid))
                    {
                        _p.msg = "非本单位管理员或上级管理员不能维护";
                    }

                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        if (isnew)
                        {
                            // The first person saved into a department with no staff rows becomes
                            // its head (bmgl true); later additions keep the default.
                            if (bDmdwrydm.GetModelFilter(model.yhid, " and dwid='" + SqlValue(model.dwid) + "' and bmid='" + SqlValue(model.bmid) + "'").Count == 0)
                            {
                                model.bmgl=true;
                            }
                            bDmdwrydm.Add(model);
                        }
                        else
                        {
                            bDmdwrydm.Update(model);
                        }
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交完成";
                        _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                    }

                }
                else
                {
                    _p.msg = "无效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Changes one person's state according to type: ty toggles the disabled flag and records
        /// ty_sm, delete sets zt=1, and top makes the person the department head. Unknown types
        /// change nothing and report no success.
        /// </summary>
        public string bmryState()
        {
            try
            {
                JObject jcs = JObject.Parse(_p.bodyinfo);
                string _dwid = jcs["dwid"] == null ? Czy.dwid : jcs["dwid"].ToString();
                string _type = jcs["type"] == null ? string.Empty : jcs["type"].ToString();
                string _ryid = jcs["ryid"] == null ? string.Empty : jcs["ryid"].ToString();

                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_dw_rydm", _type == "delete" ? "delete" : "edit");

                dm_dwdm _dwdm = bDmdwdm.GetModel(Czy.yhid, _dwid);

                if (_dwdm != null)
                {
                    if (_dwdm.dwid != Czy.dwid && _dwdm.dwid_f != Czy.dwid)
                    {
                        _p.msg = "非本单位管理员或上级管理员不能操作";
                    }
                    else
                    {
                        dm_dw_rydm model = bDmdwrydm.GetModel(_dwdm.yhid, _ryid);
                        // The person must belong to the requested unit; a ryid from another unit
                        // gets the invalid-person message.
                        if (model != null && model.dwid == _dwdm.dwid)
                        {
                            switch (_type)
                            {
                                case "ty":
                                    model.ty = !model.ty;
                                   
                                    // The reason is overwritten on every toggle, including
                                    // re-enabling, and becomes empty when ty_sm is absent.
                                    model.ty_sm = jcs["ty_sm"] != null ? jcs["ty_sm"].ToString() : string.Empty;
                                    model.last_modified = DateTime.Now;
                                    bDmdwrydm.Update(model);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "数据提交完成";
                                    _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                                    break;
                                case "delete":
                                    // The row stays and subordinates keep their ryid_f pointing at
                                    // this person.
                                    model.zt = 1;
                                    model.last_modified = DateTime.Now;
                                    bDmdwrydm.Update(model);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "数据删除完成";                                    
                                    break;
                                case "top":
                                    if(model.bmgl)
                                    {
                                        _p.msg = "当前人员已是部门最高级管理人员";
                                    }
                                    else
                                    {
                                        // Both statements go to ExecuteSqlTran together, and their
                                        // order matters. First bmgl is cleared for everyone in the
                                        // department, then this person's row is updated with bmgl
                                        // true. The clearing update also covers this person, so
                                        // reversing the order would undo the new flag.
                                        ArrayList arr = new ArrayList();
                                        arr.Add(new SqlValues("update " + ConfigSetting._US + ".dbo.dm_dw_rydm set bmgl=0 where yhid=@p0 and dwid=@p1 and bmid=@p2", model.yhid, model.dwid, model.bmid));
                                        model.bmgl = true;
                                        model.last_modified = DateTime.Now;
                                        arr.Add(bDmdwrydm.UpdateSql(model));
                                        DbHelper.ExecuteSqlTran(arr);
                                        _p.code = StatusCode._ok;
                                        _p.msg = "数据提交完成";
                                        _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                                    }
                                    break;
                            }

                        }
                        else
                        {
                            _p.msg = "无效的人员信息";
                        }

                    }
                }
                else
                {
                    _p.msg = "无效的企业信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 组织结构关系
        /// </summary>
        public string zzjgList()
        {
            try
            {
                JObject jcs = JObject.Parse(_p.bodyinfo);
                string type = jcs["type"] == null ? string.Empty : jcs["type"].ToString();//读内容类型：dw/bm/ry
                string _dwid = jcs["dwid"] == null ? Czy.dwid : jcs["dwid"].ToString();
                // bmid defaults to the operator's own department and is used only by the ry view.
                string _bmid = jcs["bmid"] == null ? Czy.bmid : jcs["bmid"].ToString();

                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_zzjg", "browse");
                dm_dwdm _dwdm = bDmdwdm.GetModel(Czy.yhid, _dwid);
                if (_dwdm == null)
                {
                    _p.msg = "无效的企业信息";
                    return Tools.HttpBackObj(_p);
                }
                // An unknown type leaves result, code and message unset.
                switch (type)
                {
                    case "dw":
                        // dw passes the parent unit id dwid_f to arrDwList.
                        _p.result = arrDwList(_dwdm.dwid_f);
                        _p.code = StatusCode._ok;
                        _p.msg = "企业组织结构关系读取完成";
                        break;
                    case "bm":
                        _p.result = arrbmlist(_dwdm.yhid, _dwdm.dwid, "-1");
                        _p.code = StatusCode._ok;
                        _p.msg = "部门组织结构关系读取完成";
                        break;
                    case "ry":
                        // Top-level staff of the department (ryid_f -1) other than the head, all
                        // returned as leaves without their own subordinates.
                        JArray arrry = DbHelper.QueryArr("select ryid as [key],case when ty=1 then xm+'[停用]' else xm end as title,convert(bit,1) as isLeaf,* from " + ConfigSetting._US + ".dbo.dm_dw_rydm where yhid='" + Czy.yhid + "' and dwid='" + SqlValue(_dwid) + "' and bmid='" + SqlValue(_bmid) + "' and ryid_f='-1' and bmgl=0 and zt=0 order by gh asc");
                        List<dm_dw_rydm> arrry_bmgl = bDmdwrydm.GetModelFilter(Czy.yhid, " and dwid='" + SqlValue(_dwid) + "' and bmid='" + SqlValue(_bmid) + "' and bmgl=1");
                        // Only the first row with bmgl=1 is used. Its subtree comes from
                        // arrbmryList, so the people reporting to the head are nested under it,
                        // and the head node is appended after the top-level staff.
                        if (arrry_bmgl.Count > 0)
                        {
                            JObject jbmgl = JObject.Parse(JsonConvert.SerializeObject(arrry_bmgl[0]));
                            jbmgl.Add("key", arrry_bmgl[0].ryid);
                            jbmgl.Add("title", !arrry_bmgl[0].ty ? arrry_bmgl[0].xm : arrry_bmgl[0].xm + "[停用]");
                            JArray arrryin = arrbmryList(_dwid, _bmid, arrry_bmgl[0].ryid);
                            jbmgl.Add("isLeaf", arrryin.Count <= 0);
                            if (arrryin.Count > 0)
                            {
                                jbmgl.Add("children", arrryin);
                            }
                            arrry.Add(jbmgl);
                        }
                        _p.result = arrry;
                        _p.code = StatusCode._ok;
                        _p.msg = "人员组织结构关系读取完成";
                        break;
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so a value can sit inside a SQL string literal: a'b becomes
        /// a''b. Null is returned unchanged.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }

}
