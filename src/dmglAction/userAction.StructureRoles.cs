/*
 * Handles tenant organisation and role requests. Each public method reads its JSON input from
 * _p.bodyinfo, checks the operator's right through CheckOperator.AppCheckOperator, reads or writes
 * through the CoreDLL models or raw SQL via DbHelper, fills _p.msg, _p.code and _p.result, and
 * returns Tools.HttpBackObj(_p). zzjgSave re-parents an enterprise, department or person after a
 * drag, and uses inChain with dwParent or a person lookup to refuse moves that would make a loop.
 * The role methods list, load, save, change the state of and configure roles, and jsInfoLoad and
 * jsqxSave both build their response with objQxinfoData. czyList returns departments and people
 * through the recursive arrczylist. Several methods write only while _p.msg is still empty, so
 * _p.msg must be empty when they start.
 */
using AuthHelper;
using CoreDLL;
using CoreModels;
using DBCore;
using dbll;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using System;
using System.Collections;
using System.Data;
using System.Linq;

namespace dmglAction
{
    public partial class userAction
    {
        #region 租户架构

        /// <summary>
        /// 组织机构条目拖拽后确认
        /// </summary>
        /// <returns></returns>
        public string zzjgSave()
        {
            try
            {
                // Input fields: type picks dw, bm or ry, pid is the new superior and cid the item
                // being moved. dwid names the enterprise for bm and ry moves, and bmid the
                // department for ry moves. A missing field becomes an empty string.
                JObject obj = JObject.Parse(_p.bodyinfo);
                string type = obj["type"] == null ? string.Empty : obj["type"].ToString();
                string upperReid = obj["pid"] == null ? string.Empty : obj["pid"].ToString();
                string relativeId = obj["cid"] == null ? string.Empty : obj["cid"].ToString();
                string dwid = obj["dwid"] == null ? string.Empty : obj["dwid"].ToString();
                string bmid = obj["bmid"] == null ? string.Empty : obj["bmid"].ToString();
                // Execution continues past this call only when it does not throw; any exception it
                // raises is reported through the catch at the end.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_zzjg", "edit");
                // Both ids are required for every type. An unknown type passes this test, matches
                // no case, and returns with code and message untouched.
                if (!string.IsNullOrEmpty(upperReid) && !string.IsNullOrEmpty(relativeId))
                {
                    switch (type)
                    {
                        case "dw":
                            // In the dw case, pid and cid are enterprise ids looked up within the
                            // operator's tenant yhid, and dwid and bmid are ignored.
                            dm_dwdm ydwInfo = CoreDLL.bDmdwdm.GetModel(Czy.yhid, upperReid);
                            dm_dwdm wdwInfo = CoreDLL.bDmdwdm.GetModel(Czy.yhid, relativeId);
                            if (ydwInfo != null && wdwInfo != null)
                            {
                                // Rejects the move when the moved enterprise is the new parent
                                // itself or any ancestor of it. Example: with C under B under A,
                                // dropping A onto C walks C, B, A, finds A and refuses, which
                                // keeps dwid_f free of loops.
                                if (inChain(wdwInfo.dwid, ydwInfo.dwid, dwParent))
                                {
                                    _p.msg = "上级企业不能是本企业或其下级企业";
                                }
                                else if (ydwInfo.syzt && wdwInfo.syzt)
                                {
                                    // Only the moved record changes. Its descendants follow it
                                    // because they still point at it through their own dwid_f.
                                    wdwInfo.dwid_f = ydwInfo.dwid;
                                    wdwInfo.last_modified = DateTime.Now;
                                    CoreDLL.bDmdwdm.Update(wdwInfo);
                                    // The enterprise list is rebuilt from the operator's own dwid
                                    // so the caller receives the new structure; the bm and ry
                                    // branches set no result.
                                    _p.result = arrDwList(Czy.dwid);
                                    _p.code = StatusCode._ok;
                                    _p.msg = ydwInfo.dwmc + "与" + wdwInfo.dwmc + "组织结构关系变更完成";
                                }
                                else
                                {
                                    _p.msg = "请确认上级或下级企业是否都是正常使用状态";
                                }
                            }
                            else
                            {
                                _p.msg = "请确认上级或下级企业是否存在";
                            }
                            break;
                        case "bm":
                            // Both departments are looked up within the enterprise given by dwid,
                            // so pid and cid must belong to that enterprise.
                            dm_dwdm bmWdwInfo = CoreDLL.bDmdwdm.GetModel(Czy.yhid, dwid);
                            if (bmWdwInfo != null)
                            {
                                if (bmWdwInfo.syzt)
                                {
                                    dm_dw_bmdm ydwbmdmInfo = CoreDLL.bDmdwbmdm.GetModel(Czy.yhid, upperReid, bmWdwInfo.dwid);
                                    dm_dw_bmdm wdwbmdmInfo = CoreDLL.bDmdwbmdm.GetModel(Czy.yhid, relativeId, bmWdwInfo.dwid);
                                    if (ydwbmdmInfo != null && wdwbmdmInfo != null)
                                    {
                                        if (ydwbmdmInfo.ty == 0 && wdwbmdmInfo.ty == 0)
                                        {
                                            wdwbmdmInfo.bmid_f = ydwbmdmInfo.bmid;
                                            wdwbmdmInfo.last_modified = DateTime.Now;
                                            CoreDLL.bDmdwbmdm.Update(wdwbmdmInfo);
                                            _p.code = StatusCode._ok;
                                            _p.msg = ydwbmdmInfo.bmmc + "与" + wdwbmdmInfo.bmmc + "组织结构关系变更完成";
                                        }
                                        else
                                        {
                                            _p.msg = "请确定上级和下级部门是否正常使用";
                                        }
                                    }
                                    else
                                    {
                                        _p.msg = "请确定上级和下级部门是否存在";
                                    }
                                }
                                else
                                {
                                    _p.msg = "请确认企业是否都是正常使用状态";
                                }
                            }
                            else
                            {
                                _p.msg = "请确认企业是否存在";
                            }
                            break;
                        case "ry":
                            dm_dwdm ryWdwInfo = CoreDLL.bDmdwdm.GetModel(Czy.yhid, dwid);
                            if (ryWdwInfo != null)
                            {
                                if (ryWdwInfo.syzt)
                                {
                                    // The department bmid is only checked for existence and ty
                                    // within the enterprise. The two people are then fetched by
                                    // ryid alone, without matching them to that department.
                                    dm_dw_bmdm ydwbmdmInfo = CoreDLL.bDmdwbmdm.GetModel(Czy.yhid, bmid, ryWdwInfo.dwid);
                                    if (ydwbmdmInfo != null)
                                    {
                                        if (ydwbmdmInfo.ty == 0)
                                        {
                                            dm_dw_rydm ydwrydminfo = CoreDLL.bDmdwrydm.GetModel(Czy.yhid, upperReid);
                                            dm_dw_rydm wdwrydminfo = CoreDLL.bDmdwrydm.GetModel(Czy.yhid, relativeId);
                                            if (ydwrydminfo != null && wdwrydminfo != null)
                                            {
                                                // Uses the same loop guard as for enterprises,
                                                // walking ryid_f upward from the new superior with a
                                                // lambda that loads each person; a lookup that
                                                // returns null ends the walk.
                                                if (inChain(wdwrydminfo.ryid, ydwrydminfo.ryid, id => CoreDLL.bDmdwrydm.GetModel(Czy.yhid, id)?.ryid_f))
                                                {
                                                    _p.msg = "上级人员不能是本人或其下级人员";
                                                }
                                                else if (ydwrydminfo.ty == false && wdwrydminfo.ty == false)
                                                {
                                                    wdwrydminfo.ryid_f = ydwrydminfo.ryid;
                                                    wdwrydminfo.last_modified = DateTime.Now;
                                                    CoreDLL.bDmdwrydm.Update(wdwrydminfo);
                                                    _p.code = StatusCode._ok;
                                                    _p.msg = ydwrydminfo.xm + "与" + wdwrydminfo.xm + "组织结构关系变更完成";
                                                }
                                                else
                                                {
                                                    _p.msg = "请确定上级和下级人员是否正常使用";
                                                }
                                            }
                                            else
                                            {
                                                _p.msg = "请确定上级和下级人员是否存在";
                                            }
                                        }
                                        else
                                        {
                                            _p.msg = "请确定部门是否正常使用";
                                        }
                                    }
                                    else
                                    {
                                        _p.msg = "请确定部门是否存在";
                                    }
                                }
                                else
                                {
                                    _p.msg = "请确认企业是否都是正常使用状态";
                                }
                            }
                            else
                            {
                                _p.msg = "请确认企业是否存在";
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    _p.msg = "上下级ID不能为空";
                }
            }
            catch (Exception er)
            {
                // Any exception, including a body that is not valid JSON, ends here with its
                // message, and code keeps whatever value it had.
                _p.msg = er.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        

        /// <summary>
        /// 从上级部门获取再下级组织结构列表
        /// </summary>
        /// <returns></returns>
        public string zzjgRyList()
        {
            try
            {
                // arrbmlist is given the operator's own tenant, enterprise and department, so
                // nothing is read from the request body.
                _p.result = arrbmlist(Czy.yhid,Czy.dwid,Czy.bmid);
                _p.code = StatusCode._ok;
            }
            catch (Exception er)
            {
                _p.msg = er.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>Whether id is start itself or one of the superiors that parentOf walks up to from start.</summary>
        private static bool inChain(string id, string start, Func<string, string> parentOf)
        {
            // The start itself counts as part of the chain. The walk stops at a null or empty id
            // or at "-1". Example: with parentOf(B)=A and parentOf(A)="-1", id A returns true on
            // the second step and id C returns false.
            for (string cur = start; !string.IsNullOrEmpty(cur) && cur != "-1"; cur = parentOf(cur))
            {
                if (cur == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The enterprise above dwid in the tenant, or null where there is none.</summary>
        private string dwParent(string dwid) => CoreDLL.bDmdwdm.GetModel(Czy.yhid, dwid)?.dwid_f;

        #endregion

        #region 用户管理
        /// <summary>
        /// 角色列表
        /// </summary>
        /// <returns></returns>
        public string jsList()
        {
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", "browse");
                // Only roles of the operator's tenant with zt 0 and jsjb not below Czy.czyjb are
                // listed.
                ArrResult = DbHelper.QueryArr("select jsid,jsdm,jsmc,sm,jsjb,jsjbmc,ty,gd from " + ConfigSetting._US + ".dbo.dm_qxgl_js where jsjb>='" + Czy.czyjb + "' and zt=0 and yhid='" + Czy.yhid + "'");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception er)
            {
                _p.msg = er.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 获取角色信息
        /// </summary>
        /// <returns></returns>
        public string jsInfoLoad()
        {
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", "browse");
                JObject obj = JObject.Parse(_p.bodyinfo);
                // A missing jsid is passed as an empty string; a null model leads to the
                // invalid-role message.
                dm_qxgl_js js = CoreDLL.bDmqxgljs.GetModel(obj["jsid"] == null ? string.Empty : obj["jsid"].ToString(), Czy.yhid);
                if (js != null)
                {
                    _p.result = objQxinfoData(js);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取成功";
                }
                else
                {
                    _p.msg = "无效的角色信息";
                }
            }
            catch (Exception er)
            {
                _p.msg = er.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Builds the role editor payload from three parts. The first is the role's header fields.
        /// The second is the apps the operator may see, each flagged checked when linked to the
        /// role in dm_qxgl_js_glmk. The third is qxlist, the categories of those apps, each with
        /// children whose checked flag shows whether dm_qxgl_js_qx holds a matching entry.
        /// </summary>
        JObject objQxinfoData(dm_qxgl_js js)
        {
            JObject qxinfo = new JObject();
            qxinfo.Add("jsid", js.jsid);
            qxinfo.Add("jsmc", js.jsmc);
            qxinfo.Add("jsjb", js.jsjb);
            qxinfo.Add("jsjbmc", js.jsjbmc);

            // When Czy.cjgly is true the list comes from xlhYylist for the tenant, otherwise from
            // czyYylist for the operator's userid. jsqxSave picks its list the same way, so both
            // see the same apps.
            DataTable appjgTb = Czy.cjgly ? AuthCheck.xlhYylist(Czy.yhid) : AuthCheck.czyYylist(Czy.userid, Czy.yhid);
            appjgTb.Dispose();

            DataTable gltbl = DbHelper.Query("select * from " + ConfigSetting._US + ".dbo.[dm_qxgl_js_glmk] where yhid='" + js.yhid + "' and jsid='" + js.jsid + "'").Tables[0];
            gltbl.Dispose();
            string inStr = string.Empty;
            // Serialising the DataTable gives one JSON object per row, so each app can take an
            // extra checked property.
            JArray yyarr = JArray.Parse(JsonConvert.SerializeObject(appjgTb));
            foreach (JObject item in yyarr)
            {
                // checked is true when any linked row carries this yyid. With no linked rows,
                // every app is false.
                item.Add("checked", gltbl.Rows.Count > 0 ? gltbl.Select(" yyid='" + item["yyid"].ToString() + "'").Length > 0 : false);
                // Builds a quoted, comma-separated list for the IN clause. Example: apps A and B
                // give 'A','B', once the trailing comma is trimmed.
                inStr = inStr+"'"+ item["yyid"].ToString()+"',";
            }
            qxinfo.Add("yylist", yyarr);

            // With no apps the list becomes '' so the IN clause stays valid SQL. Categories are
            // ordered by yyid, then by dxlbid.
            JArray dxlb = DbHelper.QueryArr("select * from " + ConfigSetting._US + ".dbo.bz_qxgl_dxlb where zt=0 and syzt=1 and yyid in ("+ (inStr.Length > 0 ? inStr.TrimEnd(',') : "''") + ") order by yyid,dxlbid asc");

            foreach (JObject dx in dxlb)
            {
                // Runs one query per category. Every czdx operation with syzt 1 and zt 0 is
                // listed, and each child also carries its category's dxlbdm. The left join to
                // dm_qxgl_js_qx for this role and tenant turns a found czdm into checked 1 and a
                // missing one into 0.
                JArray dxs = DbHelper.QueryArr("select '"+ dx["dxlbdm"] + "' as dxlbdm,czdx.dxdm as czdm,czdx.dxmc as czmc,case when qx.czdm is null then CONVERT(bit,0) else CONVERT(bit,1) end as checked from " + ConfigSetting._US + ".dbo.bz_qxgl_dxlb dxlb inner join  " + ConfigSetting._US + ".dbo.bz_qxgl_czdx czdx on dxlb.dxlbid=czdx.dxlbid left join " + ConfigSetting._US + ".dbo.dm_qxgl_js_qx qx on czdx.dxdm=qx.czdm and qx.dxlbdm=dxlb.dxlbdm and qx.jsid='" + js.jsid + "' and qx.yhid='" + js.yhid + "' and qx.zt=0 where dxlb.syzt=1 and czdx.syzt=1 and czdx.zt=0 and dxlb.dxlbid='"+ dx["dxlbid"].ToString() + "' order by dxlb.dxlbid asc");
                dx.Add("children",dxs);
            }
            qxinfo.Add("qxlist", dxlb);
            return qxinfo;
        }
        /// <summary>
        /// 保存角色
        /// </summary>
        /// <returns></returns>
        public string jsSave()
        {
            try
            {

                JObject obj = JObject.Parse(_p.bodyinfo);
                // Whether the role exists decides both the right checked (add or edit) and whether
                // a new record is built.
                dm_qxgl_js js = CoreDLL.bDmqxgljs.GetModel(obj["jsid"] == null ? string.Empty : obj["jsid"].ToString(), Czy.yhid);
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", js == null ? "add" : "edit");
                bool isnew = false;
                // oldjb keeps the stored level for the level rule below. A new role uses 255, so
                // only an existing role's old level can fail that rule, as long as Czy.czyjb is at
                // most 255.
                byte oldjb = js == null ? byte.MaxValue : js.jsjb;
                if (js == null)
                {
                    js = new dm_qxgl_js();
                    js.yhid = Czy.yhid;
                    // The tenant, the creator and the creation time are set only here, so editing
                    // a role never changes them.
                    js.jsid = Tools.GetTableid();
                    js.ty = (obj["ty"] != null) && Convert.ToBoolean(obj["ty"]);
                    js.gd = (obj["gd"] != null) && Convert.ToBoolean(obj["gd"]);
                    js.zt = 0;
                    js.cjrq = DateTime.Now;
                    js.cjrid = Czy.ryid;
                    js.cjr = Czy.xm;
                    js.last_modified = DateTime.Now;
                    isnew = true;
                }
                js.jsmc = obj["jsmc"] == null ? string.Empty : Convert.ToString(obj["jsmc"]);
                // jsdm is regenerated from the name on every save.
                js.jsdm = Tools.GetChineseSpell(js.jsmc, false);
                js.jsjbmc = obj["jsjbmc"] == null ? string.Empty : System.Convert.ToString(obj["jsjbmc"]);
                // The level number is the text before the first dot in jsjbmc. Example:
                // "3.manager" gives jsjb 3. "x.manager", an empty value or a number above 255
                // makes Convert.ToByte throw; the catch sets the message and jsjb keeps its
                // earlier value.
                string[] jsjbs = js.jsjbmc.ToLower().Split('.');
                try
                {
                    js.jsjb = Convert.ToByte(jsjbs[0]);
                }
                catch (Exception)
                {
                    _p.msg = "角色级别名称必须为数字+.+名称格式";
                }
                js.sm = obj["sm"] == null ? string.Empty : Convert.ToString(obj["sm"]);

                // The checks form one chain, so only the first failing rule sets its message. That
                // message can replace one from the level parse above.
                if (string.IsNullOrEmpty(js.jsmc))
                {
                    _p.msg = "角色名称不能为空";
                }
                else if (string.IsNullOrEmpty(js.jsjbmc))
                {
                    _p.msg = "角色级别名称不能为空";
                }
                else if ((js.jsjb < Czy.czyjb || oldjb < Czy.czyjb) && !Czy.cjgly)
                {
                    // Reached when either the new or the stored level is below Czy.czyjb and
                    // Czy.cjgly is false. So a role cannot be moved into or out of that range.
                    _p.msg = "不能维护高于本级的角色";
                }
                else if (js.gd && !Czy.cjgly)
                {
                    _p.msg = "固定角色不能变更";
                }
                
                // The name clash check runs after the chain and overwrites any earlier message. It
                // excludes the role's own jsid, so saving a role under its current name passes.
                // Single quotes in the name are doubled for the filter.
                if (CoreDLL.bDmqxgljs.GetModelFilter(js.yhid, " and jsid<>'" + js.jsid + "' and jsmc='" + js.jsmc.Replace("'", "''") + "'").Count > 0)
                {
                    _p.msg = "已有相同名称的角色存在";
                }
                // Nothing is written unless every check left _p.msg empty.
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (isnew)
                    {
                        CoreDLL.bDmqxgljs.Add(js);
                    }
                    else
                    {
                        CoreDLL.bDmqxgljs.Update(js);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    // The saved model is returned as JSON, including the generated jsid of a new
                    // role.
                    _p.result = JObject.Parse(JsonConvert.SerializeObject(js));
                }
            }
            catch (Exception er)
            {
                _p.msg = er.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 变更角色状态
        /// </summary>
        /// <returns></returns>
        public string jsState()
        {
            try
            {
                JObject obj = JObject.Parse(_p.bodyinfo);
                string jsid = obj["jsid"] == null ? string.Empty : obj["jsid"].ToString();
                string type = obj["type"] == null ? string.Empty : obj["type"].ToString();
                // Deleting needs the delete right and the toggles need edit. The lookup comes
                // after this check, so a missing role is reported only to operators who pass it.
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", type == "delete" ? type : "edit");
                dm_qxgl_js js = CoreDLL.bDmqxgljs.GetModel(jsid, Czy.yhid);
                if (js != null)
                {
                    // Guards run in order. The role with jsid "000000" is never changed, the
                    // role's jsjb may not be below Czy.czyjb, and only its creator or a Czy.cjgly
                    // operator may go on.
                    if (js.jsid == "000000")
                    {
                        _p.msg = "超级管理员角色不能变更状态";
                    }
                    else if (js.jsjb < Czy.czyjb)
                    {
                        _p.msg = "级别不够,不能进行操作";
                    }
                    else if (js.cjrid != Czy.ryid && !Czy.cjgly)
                    {
                        _p.msg = "非创建人或超级管理员不能变更角色的属性";
                    }
                    else
                    {
                        // ty and gd flip on each call, so sending the same request twice restores
                        // the value. delete only sets zt to 1, which hides the role from jsList's
                        // zt=0 filter. Any other type matches no case and returns without code or
                        // message.
                        switch (type)
                        {
                            case "ty":
                                js.ty = !js.ty;
                                js.last_modified = DateTime.Now;
                                CoreDLL.bDmqxgljs.Update(js);
                                _p.code = StatusCode._ok;
                                _p.msg = "停用属性变更完成";
                                _p.result = JObject.Parse(JsonConvert.SerializeObject(js));
                                break;
                            case "delete":
                                js.zt = 1;
                                js.last_modified = DateTime.Now;
                                CoreDLL.bDmqxgljs.Update(js);
                                _p.code = StatusCode._ok;
                                _p.msg = "角色删除完成";
                                break;
                            case "gd":
                                js.gd = !js.gd;
                                js.last_modified = DateTime.Now;
                                CoreDLL.bDmqxgljs.Update(js);
                                _p.code = StatusCode._ok;
                                _p.msg = "固定属性变更完成";
                                _p.result = JObject.Parse(JsonConvert.SerializeObject(js));
                                break;
                        }
                    }

                }
                else
                {
                    _p.msg = "无效的角色信息";
                }
            }
            catch (Exception er)
            {
                _p.msg = er.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 保存角色权限配置
        /// </summary>
        /// <returns></returns>
        public string jsqxSave()
        {
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_js", "edit");
                JObject obj = JObject.Parse(_p.bodyinfo);
                dm_qxgl_js js = CoreDLL.bDmqxgljs.GetModel(obj["jsid"] == null ? string.Empty : obj["jsid"].ToString(), Czy.yhid);
                if (js != null)
                {
                    // A role with ty set is refused first. A gd role may still be configured by a
                    // Czy.cjgly operator or by its creator.
                    if (js.ty)
                    {
                        _p.msg = "角色已停用,请先启用";
                    }
                    else if (js.gd && !Czy.cjgly&&js.cjrid!=Czy.ryid)
                    {
                        _p.msg = "固定角色不能操作";
                    }
                    else
                    {
                        // All changes are gathered as SQL text and executed in one call at the
                        // end, in the order added. So every read below sees the state before any
                        // of them runs.
                        ArrayList sqls = new ArrayList();
                        if (obj["yylist"] != null)
                        {
                            if (!string.IsNullOrEmpty(obj["yylist"].ToString()))
                            {
                                // The apps are chosen exactly as in objQxinfoData; a checked app
                                // that is not in this table is skipped without a message.
                                DataTable appjgTb = Czy.cjgly ? AuthCheck.xlhYylist(Czy.yhid) : AuthCheck.czyYylist(Czy.userid, Czy.yhid);
                                appjgTb.Dispose();
                                JArray gls = JArray.Parse(obj["yylist"].ToString());
                                string wgls = string.Empty;
                                foreach (JObject gl in gls)
                                {
                                    string yyid = gl["yyid"].ToString();
                                    // checked is converted from its string form, so true and
                                    // "True" both count, and a missing flag means unchecked.
                                    if (gl["checked"] == null ? false : Convert.ToBoolean(gl["checked"].ToString()))
                                    {

                                        DataRow[] yy = appjgTb.Select(" yyid='" + yyid + "'");
                                        if (yy.Length > 0)
                                        {
                                            dm_qxgl_js_glmk qxglmk = CoreDLL.bDmqxgljsglmk.GetModel(js.jsid, yyid, js.yhid);
                                            // An insert is queued only when no link exists yet, so
                                            // re-checking an app that is already linked adds
                                            // nothing.
                                            if (qxglmk == null)
                                            {
                                                qxglmk = new dm_qxgl_js_glmk();
                                                qxglmk.yhid = js.yhid;
                                                qxglmk.jsid = js.jsid;
                                                qxglmk.yyid = yy[0]["yyid"].ToString();
                                                qxglmk.yycx = yy[0]["yycx"].ToString();
                                                qxglmk.zt = 0;
                                                qxglmk.last_modified = DateTime.Now;
                                                sqls.Add(CoreDLL.bDmqxgljsglmk.AddSql(qxglmk));
                                            }
                                        }

                                    }
                                    else
                                    {
                                        //移除应用关联的菜单
                                        wgls = wgls + "'" + yyid.Replace("'", "''") + "',";
                                    }
                                }
                                // Every unchecked app in the request is unlinked with one delete;
                                // apps left out of the request keep their links.
                                if (!string.IsNullOrEmpty(wgls))
                                {
                                    sqls.Add("delete " + ConfigSetting._US + ".dbo.dm_qxgl_js_glmk where yhid='" + js.yhid + "' and jsid='" + js.jsid + "' and yyid in (" + wgls.TrimEnd(',').ToString() + ")");
                                }
                            }
                            else
                            {
                                _p.msg = "未勾选需要使用的应用";
                            }
                        }
                        // qxlist is required. When it is missing or empty a message is set, and
                        // because the batch runs only with an empty message, any app changes
                        // queued above are dropped too.
                        if (obj["qxlist"] != null)
                        {
                            //先清除角色下的权限设置
                            if (!string.IsNullOrEmpty(obj["qxlist"].ToString()))
                            {
                                // Unlike apps, permissions are replaced wholesale: this delete is
                                // queued before any of the inserts below, so each checked
                                // operation must be added again.
                                sqls.Add("delete " + ConfigSetting._US + ".dbo.dm_qxgl_js_qx where jsid='" + js.jsid + "' and yhid='" + js.yhid + "'");
                                JArray qxs = JArray.Parse(obj["qxlist"].ToString());
                                foreach (JObject qx in qxs)
                                {
                                    if (qx["children"] != null && !string.IsNullOrEmpty(qx["children"].ToString()))
                                    {
                                        JArray czs = JArray.Parse(qx["children"].ToString());
                                        foreach (JObject cz in czs)
                                        {
                                            if (cz["checked"] == null ? false : Convert.ToBoolean(cz["checked"]))
                                            {
                                                dm_qxgl_js_qx qxgl = CoreDLL.bDmqxgljsqx.GetModel(js.jsid, js.yhid, qx["dxlbdm"].ToString(), cz["czdm"].ToString());
                                                if (qxgl == null)
                                                {
                                                    qxgl = new dm_qxgl_js_qx();
                                                    qxgl.yhid = js.yhid;
                                                    qxgl.jsid = js.jsid;
                                                    qxgl.dxlbdm = qx["dxlbdm"] == null ? string.Empty : Convert.ToString(qx["dxlbdm"]);
                                                    qxgl.czdm = cz["czdm"] == null ? string.Empty : Convert.ToString(cz["czdm"]);
                                                    qxgl.zt = 0;
                                                    qxgl.last_modified = DateTime.Now;
                                                    sqls.Add(CoreDLL.bDmqxgljsqx.AddSql(qxgl));
                                                }
                                                else
                                                {
                                                    // An existing row is queued for insert as well,
                                                    // because the delete above removes it before the
                                                    // inserts run. Without this branch, operations
                                                    // already granted would be lost.
                                                    sqls.Add(CoreDLL.bDmqxgljsqx.AddSql(qxgl));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                _p.msg = "请勾选需要使用的权限";
                            }
                        }
                        else
                        {
                            _p.msg = "请勾选需要使用的权限";
                        }
                        // Runs only with no message and at least one statement. The refreshed
                        // payload from objQxinfoData is read after the batch, so it shows the new
                        // state.
                        if (string.IsNullOrEmpty(_p.msg) && sqls.Count > 0)
                        {
                            DbHelper.ExecuteSqlTran(sqls);
                            _p.code = StatusCode._ok;
                            _p.msg = "数据提交完成";
                            _p.result = objQxinfoData(js);
                        }
                    }

                }
                else
                {
                    _p.msg = "未找到有效的角色信息";
                }
            }
            catch (Exception er)
            {
                _p.msg = er.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 获取当前单位操作员列表
        /// </summary>
        /// <returns></returns>
        public string czyList()
        {
            try
            {
                AuthHelper.CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_czy", "browse");
                JObject obj = JObject.Parse(_p.bodyinfo);
                string dwid = obj["dwid"] == null ? string.Empty : obj["dwid"].ToString();
                // The tree starts at bmid_f "-1", the top level for arrczylist; the request's dwid
                // has its quotes doubled.
                ArrResult = arrczylist(dwid.Replace("'", "''"),"-1");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception er)
            {
                _p.msg = er.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Returns a flat array, not a nested tree. Each department of dwid whose bmid_f equals
        /// bmid is added with its people as children, followed by all its sub-departments from the
        /// recursive call. Example: D1 at the top with sub-department D2 gives [D1, D2]. The
        /// recursion ends where a department has no sub-departments.
        /// </summary>
        private JArray arrczylist(string dwid,string bmid)
        {
            JArray jArray = new JArray();
            JArray bmlist = DbHelper.QueryArr("select bmid as [key],case when ty=1 then bmmc+'[停用]' else bmmc end as title,convert(bit,0) as isLeaf from " + ConfigSetting._US + ".dbo.dm_dw_bmdm where zt=0 and dwid='" + dwid + "' and bmid_f='" + bmid + "'");
            foreach (JObject bm in bmlist)
            {
                // People are matched on tenant, enterprise and department and ordered by gh. The
                // left join keeps people with no operator record and gives them a null czyid.
                JArray rylist = DbHelper.QueryArr("select rydm.ryid as [key],czyid,case when czy.ty=1 then xm+'[停用]' else xm end as title,convert(bit,1) as isLeaf from " + ConfigSetting._US + ".dbo.dm_dw_rydm rydm left join " + ConfigSetting._US + ".dbo.dm_qxgl_czy czy on rydm.ryid=czy.ryid and rydm.dwid=czy.dwid and czy.zt=0  where rydm.yhid='" + Czy.yhid + "' and rydm.dwid='" + dwid + "' and bmid='" + bm["key"].ToString() + "' and rydm.zt=0 order by gh asc");
                bm.Add("children", rylist);
                jArray.Add(bm);
                JArray bmrylist = arrczylist(dwid,bm["key"].ToString());
                if (bmrylist.Count>0)
                {
                    // Merge appends the sub-department items after the current one, which yields
                    // the depth-first order.
                    jArray.Merge(bmrylist);
                }
            }
            return jArray;
        }
        #endregion
    }
}
