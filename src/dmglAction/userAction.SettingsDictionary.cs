/*
 * Serves the system-configuration and data-dictionary screens. Each public method reads its JSON
 * input from _p.bodyinfo, calls CheckOperator.AppCheckOperator where it checks rights, reads or
 * writes tables under the _US database, and returns Tools.HttpBackObj(_p). Configuration items
 * live in dm_xtsz per yhid, with per-dwid copies in dm_xtsz_local keyed by yhid, sjid and dwid.
 * Download actions copy rows from bz_xtsz, bz_sjzd_lb and bz_sjzd_xm into the yhid's own tables
 * and skip ids already present. A public method sets _p.code to StatusCode._ok only on success;
 * otherwise it leaves a message in _p.msg, including the text of any exception it catches.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;

using DBCore;
using AuthHelper;

using static OtherHelper.Tools;
using static DBCore.ConfigSetting;

using CoreModels;
using CoreDLL;

namespace dmglAction
{
    public partial class userAction
    {
        #region 系统配置
        /// <summary>
        /// 系统配置项树形结构
        /// </summary>
        /// <returns></returns>
        public string xtszTree()
        {
            // Builds a tree with at most two roots. Key -1 holds one leaf per distinct yycx/yyid
            // pair of active dm_xtsz rows for this yhid, tagged pzlx pub. Key -2 is added only
            // when at least one dwid has active rows in dm_xtsz_local.
            try
            {
                ArrResult = new JArray();
                // The browse right on dm_xtsz is checked before either table is read.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_xtsz", "browse");

                // Each leaf's pid is -1 so it hangs under the root built below, and distinct gives
                // one leaf per yyid even when that yyid owns many items.
                string _sql = "select distinct yycx as title,yyid as [key],convert(bit,1) as isLeaf,'-1' as pid,'pub' as pzlx from " + _US + ".dbo.dm_xtsz where zt=0 and yhid='" + Czy.yhid + "'";
                JArray PubArr = DbHelper.QueryArr(_sql);

                JObject PubObj = new JObject();
                PubObj.Add("key", "-1");
                PubObj.Add("title", "平台配置项目");
                PubObj.Add("pid", "0");
                PubObj.Add("isLeaf", false);
                PubObj.Add("children", PubArr);
                ArrResult.Add(PubObj);

                //单位本地配置
                JArray PriDirArr = new JArray();
                // The dwid list starts with Czy's own dwid, dwmc and dwjb.
                JArray PriDwArr = new JArray();
                JObject PriDwObj = new JObject();
                PriDwObj.Add("value", Czy.dwid);
                PriDwObj.Add("label", Czy.dwmc);
                PriDwObj.Add("dwjb", Czy.dwjb);
                PriDwArr.Add(PriDwObj);

                JArray PriDwSubArr = arrcomdwList(Czy.dwid, Czy.yhid, string.Empty);
                if (PriDwSubArr.Count > 0)
                {
                    // JArray.Merge with default settings concatenates, so the entries from
                    // arrcomdwList follow Czy's own entry.
                    PriDwArr.Merge(PriDwSubArr);
                }

                if (PriDwArr.Count > 0)
                {
                    //添加业务
                    foreach (JObject Item in PriDwArr)
                    {
                        // One query runs per dwid. A dwid gets a folder node (key = dwid, pid -2)
                        // only when it has active local rows, so a dwid without local rows does
                        // not appear. Its leaves carry pzlx pri and dwid, the same values xtszGrid
                        // filters by.
                        _sql = "select distinct yycx as title,yyid as [key],convert(bit,1) as isLeaf,'-1' as pid,'pri' as pzlx,dwid from " + _US + ".dbo.dm_xtsz_local where zt=0 " +
                        " and yhid='" + Czy.yhid + "' and dwid='" + Item["value"].ToString() + "'";
                        JArray pArr = DbHelper.QueryArr(_sql);
                        if (pArr.Count > 0)
                        {
                            JObject priObj = new JObject();
                            priObj.Add("key", Item["value"].ToString());
                            priObj.Add("title", Item["label"].ToString());
                            priObj.Add("pid", "-2");
                            priObj.Add("isLeaf", false);
                            priObj.Add("children", pArr);
                            PriDirArr.Add(priObj);
                        }
                    }
                }

                // With no folder node, the result holds only the -1 root.
                if (PriDirArr.Count > 0)
                {
                    PubObj = new JObject();
                    PubObj.Add("key", "-2");
                    PubObj.Add("title", "企业私有配置");
                    PubObj.Add("pid", "0");
                    PubObj.Add("isLeaf", false);
                    PubObj.Add("children", PriDirArr);
                    ArrResult.Add(PubObj);
                }

                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception Err) { _p.msg = Err.Message.ToString(); }
            // On an exception only _p.msg is set, and _p.code is not set to _ok.
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 系统配置项列表
        /// </summary>
        /// <returns></returns>
        public string xtszGrid()
        {
            // Pages the items of one yyid. pzlx pri reads dm_xtsz_local and also filters by dwid;
            // any other value, empty included, reads dm_xtsz. current and pageSize default to 1
            // and 15, and a non-numeric value makes Convert.ToInt32 throw, so the catch returns
            // its message.
            try
            {
                JObject ParaObj = JObject.Parse(_p.bodyinfo);
                _current = ParaObj["current"] == null ? 1 : Convert.ToInt32(ParaObj["current"].ToString());
                _pageSize = ParaObj["pageSize"] == null ? 15 : Convert.ToInt32(ParaObj["pageSize"].ToString());

                string cPzlx = ParaObj["pzlx"] == null ? string.Empty : ParaObj["pzlx"].ToString();
                string _dwid = ParaObj["dwid"] == null ? string.Empty : ParaObj["dwid"].ToString();
                // The filter built next doubles every quote, which is the T-SQL escape for a quote
                // inside a string literal, and passes yyid and dwid through SqlText twice. This
                // text therefore parses only inside one more level of quoting. pzlx is also
                // returned as a constant column, so each row tells which table it came from.
                string _yyid = ParaObj["yyid"] == null ? string.Empty : ParaObj["yyid"].ToString();

                //过滤
                string _Swhere = cPzlx == "pri" ? " and xtsz.zt=0 and xtsz.yhid=''" + Czy.yhid + "'' and xtsz.yyid=''" + SqlText(SqlText(_yyid)) + "'' and xtsz.dwid=''" + SqlText(SqlText(_dwid)) + "''"
                    : " and xtsz.zt=0 and xtsz.yhid=''" + Czy.yhid + "'' and xtsz.yyid=''" + SqlText(SqlText(_yyid)) + "''";
                //主键
                string _column_name = "sjid";
                //column
                string _column_data = "*,''" + SqlText(SqlText(cPzlx)) + "'' as pzlx";
                //表名
                string _table = cPzlx == "pri" ? _US + ".dbo.dm_xtsz_local xtsz" : _US + ".dbo.dm_xtsz xtsz";
                //排序
                string _column_order = " order by sjid asc";

                //分页数据获取
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, _column_name, _column_data, _table, _Swhere.ToString(), _column_order);

                // PagerSearch receives the key column sjid, the select list, table, filter and
                // ascending sjid order, and its result becomes _p.result unchanged.
                _p.code = StatusCode._ok;
                _p.msg = "数据获取成功";
                _p.result = ObjResult;
            }
            catch (Exception Err) { _p.msg = Err.Message.ToString(); }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 保存配置项 - 修改数据
        /// </summary>
        /// <returns></returns>
        public string xtszSave()
        {
            // Saves one item identified by sjid. Statements are queued in aSql and run together by
            // ExecuteSqlTran only after every check has left _p.msg empty, so a failing check
            // writes nothing.
            ArrayList aSql = new ArrayList();

            try
            {
                JObject ParaObj = JObject.Parse(_p.bodyinfo);
                //配置项属主
                string _dwid = ParaObj["dwid"] == null ? Czy.dwid : ParaObj["dwid"].ToString();
                string _sjid = ParaObj["sjid"] == null ? "" : ParaObj["sjid"].ToString();
                string _type = ParaObj["pzlx"] == null ? "" : ParaObj["pzlx"].ToString();

                CheckOperator.AppCheckOperator(Czy.czyid, "dm_xtsz", "edit");
                // This reads ParaObj["sjid"] directly rather than _sjid, so an absent sjid throws
                // here and the catch returns the exception text. The edit right is checked first.
                dm_xtsz xtsz = bDmxtsz.GetModel(ParaObj["sjid"].ToString(), Czy.yhid);
                if (xtsz != null)
                {
                    // Items with gd set can be changed only when Czy.cjgly is true.
                    if (xtsz.gd && Czy.cjgly == false)
                    {
                        _p.msg = "固定配置项目只能由超级管理员维护";
                    }
                    else
                    {
                        // The two flags are complements. pzlx pri selects the dm_xtsz_local path,
                        // and any other value selects the dm_xtsz path.
                        bool _PdPT = _type == "pri" ? false : true;
                        bool _PdSY = _type == "pri" ? true : false;

                        if (_PdPT == false && _PdSY == false)
                        {
                            _p.msg = "请确定该配置项是平台配置还是本地配置";
                        }

                        // On the dm_xtsz path, dqz and mrz keep their stored values when absent,
                        // while qzfw and bz become empty when absent. zt is reset to 0.
                        if (_PdPT)
                        {
                            xtsz.dqz = ParaObj["dqz"] == null ? xtsz.dqz : Convert.ToString(ParaObj["dqz"]);
                            xtsz.mrz = ParaObj["mrz"] == null ? xtsz.mrz : Convert.ToString(ParaObj["mrz"]);
                            xtsz.qzfw = ParaObj["qzfw"] == null ? string.Empty : Convert.ToString(ParaObj["qzfw"]);
                            xtsz.bz = ParaObj["bz"] == null ? string.Empty : Convert.ToString(ParaObj["bz"]);

                            xtsz.zt = 0;
                            xtsz.last_modified = DateTime.Now;

                            aSql.Add(bDmxtsz.UpdateSql(xtsz));
                        }

                        if (_PdSY == true)
                        {
                            // On the local path, dwid must exist for this yhid and be either
                            // Czy.dwid or a dwid whose dwid_f equals Czy.dwid. Otherwise nothing
                            // is queued and a message is set.
                            dm_dwdm dw = bDmdwdm.GetModel(Czy.yhid, _dwid);
                            if (dw != null && (dw.dwid == Czy.dwid || dw.dwid_f == Czy.dwid))
                            {
                                dm_xtsz_local xtszsy = bDmxtszlocal.GetModel(dw.yhid, xtsz.sjid, dw.dwid);
                                // With no local row yet, one is seeded from the dm_xtsz item, so
                                // its mrz, qzfw, bz, lx and gd start as the item's.
                                if (xtszsy == null)
                                {
                                    xtszsy = new dm_xtsz_local();
                                    xtszsy.yhid = xtsz.yhid;
                                    xtszsy.sjid = xtsz.sjid;
                                    xtszsy.dwid = dw.dwid;
                                    xtszsy.yyid = xtsz.yyid;
                                    xtszsy.yycx = xtsz.yycx;
                                    xtszsy.xs = xtsz.xs;
                                    xtszsy.gd = xtsz.gd;
                                    xtszsy.lx = xtsz.lx;
                                    xtszsy.mrz = xtsz.mrz;
                                    xtszsy.qzfw = xtsz.qzfw;
                                    xtszsy.bz = xtsz.bz;
                                    xtszsy.zt = 0;
                                }

                                // dm, mc and ty are refreshed from the dm_xtsz item on every save.
                                // dqz comes from the request or else from the dm_xtsz item's dqz,
                                // never from the existing local value.
                                xtszsy.dm = xtsz.dm;
                                xtszsy.mc = xtsz.mc;
                                xtszsy.ty = xtsz.ty;
                                xtszsy.dqz = ParaObj["dqz"] == null ? xtsz.dqz : Convert.ToString(ParaObj["dqz"]);
                                xtszsy.last_modified = DateTime.Now;

                                // The one statement from InsertUpdateSqlForValue is queued whether
                                // the local row is new or existing.
                                aSql.Add(bDmxtszlocal.InsertUpdateSqlForValue(xtszsy));
                            }
                            else { _p.msg = "无效的配置信息"; }
                        }

                        if (aSql.Count > 0)
                        {
                            // These checks read the dm_xtsz item, on the local path too. Only the
                            // first failing check of this chain sets _p.msg, but each duplicate
                            // check below can overwrite it. For example, an empty mc together with
                            // a duplicate dm returns the duplicate-code message.
                            if (xtsz.lx == "combobox" && string.IsNullOrEmpty(xtsz.qzfw))
                            {
                                _p.msg = "取值范围不能为空";
                            }
                            else if (string.IsNullOrEmpty(xtsz.mc))
                            {
                                _p.msg = "配置名称不能为空";
                            }
                            else if (string.IsNullOrEmpty(xtsz.bz))
                            {
                                _p.msg = "备注说明不能为空";
                            }
                            else if (string.IsNullOrEmpty(xtsz.mrz))
                            {
                                _p.msg = "默认值不能为空";
                            }

                            //查询名称
                            if (bDmxtsz.GetModelFilter(Czy.yhid, " and yyid='" + xtsz.yyid + "' and mc='" + xtsz.mc + "' and sjid<>'" + xtsz.sjid + "'").Count > 0)
                            {
                                // mc must be unique among dm_xtsz items with the same yhid and
                                // yyid, excluding the item's own sjid; the dm check below uses the
                                // same rule.
                                _p.msg = "当前业务分类下已有相同名称的配置项存在";
                            }

                            //查询代码是否存在
                            if (bDmxtsz.GetModelFilter(Czy.yhid, " and yyid='" + xtsz.yyid + "' and dm='" + xtsz.dm + "' and sjid<>'" + xtsz.sjid + "'").Count > 0)
                            {
                                _p.msg = "当前业务分类下已有相同代码的配置项存在";
                            }

                            // The queued statements run in one transaction only if no check set a
                            // message.
                            if (string.IsNullOrEmpty(_p.msg))
                            {
                                DbHelper.ExecuteSqlTran(aSql);

                                _p.code = StatusCode._ok;
                                _p.msg = "数据提交成功";
                            }
                        }
                        else { _p.msg = "没有需要处理的数据"; }
                    }
                }
                else { _p.msg = "未找到有效的企业信息"; }
            }
            catch (Exception ex) { _p.msg = ex.Message.ToString(); }

            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 公共配置项-状态变更
        /// </summary>
        /// <returns></returns>
        public string xtszState()
        {
            // Toggles, deletes or copies items depending on pzlx and type. With pzlx pri it acts
            // on one dm_xtsz_local row of dwid; otherwise it acts on dm_xtsz and needs Czy.cjgly.
            // A type with no matching case changes nothing and leaves _p.msg as it was.
            try
            {
                JObject ParaObj = JObject.Parse(_p.bodyinfo);
                //配置项属主
                string _dwid = ParaObj["dwid"] == null ? Czy.dwid : ParaObj["dwid"].ToString();
                string _sjid = ParaObj["sjid"] == null ? "" : ParaObj["sjid"].ToString();
                string _type = ParaObj["type"] == null ? "" : ParaObj["type"].ToString();

                string cPzlx = ParaObj["pzlx"] == null ? "" : ParaObj["pzlx"].ToString();
                if (cPzlx == "pri")
                {
                    CheckOperator.AppCheckOperator(Czy.czyid, "dm_xtsz_local", "edit");

                    // Both the local row and the dwid record are read before rights are decided.
                    // loc may be null, and each case handles that.
                    dm_xtsz_local loc = bDmxtszlocal.GetModel(Czy.yhid, _sjid, _dwid);
                    dm_dwdm dw = bDmdwdm.GetModel(Czy.yhid, _dwid);

                    if (dw != null)
                    {
                        // The action is allowed when dwid equals Czy.dwid, when its dwid_f equals
                        // Czy.dwid, or when Czy.cjgly is true.
                        if (dw.dwid != Czy.dwid && dw.dwid_f != Czy.dwid && Czy.cjgly == false)
                        {
                            _p.msg = "本单位配置只有本单位管理或上级管理员才能设置";
                        }
                        else
                        {
                            switch (_type)
                            {
                                case "ty":
                                    //停用状态
                                    if (loc != null)
                                    {
                                        // Only the local row's ty is toggled; the dm_xtsz item
                                        // stays unchanged.
                                        loc.ty = !loc.ty;
                                        loc.last_modified = DateTime.Now;

                                        bDmxtszlocal.Update(loc);

                                        _p.code = StatusCode._ok;
                                        _p.msg = "本地配置项" + loc.mc + "停用属性变更完成";
                                    }
                                    else { _p.msg = "未找到本地配置信息"; }
                                    break;
                                case "delete":
                                    if (loc != null)
                                    {
                                        // delete removes the row outright, matched on yhid, sjid
                                        // and dwid, rather than setting zt.
                                        DbHelper.ExecuteSql("delete " + _US + ".dbo.dm_xtsz_local where yhid='" + loc.yhid + "' and sjid='" + loc.sjid + "' and dwid='" + loc.dwid + "'");
                                        _p.code = StatusCode._ok;
                                        _p.msg = "本地配置" + loc.mc + "项删除完成";
                                    }
                                    else { _p.msg = "未找到本地配置信息"; }
                                    break;
                                case "download":
                                    //已存在
                                    if (loc != null) { _p.msg = "配置信息本地已存在"; }
                                    else
                                    {
                                        // download copies the current dm_xtsz item into
                                        // dm_xtsz_local for this dwid. Because of the not in
                                        // subquery, a repeat call inserts nothing. An sjid
                                        // matching no dm_xtsz row also inserts nothing, and the
                                        // success message is still set.
                                        DbHelper.ExecuteSql("insert into " + _US + ".dbo.dm_xtsz_local select '" + Czy.yhid + "' as yhid,sjid,'" + dw.dwid + "' as dwid,yyid,yycx,dm,mc,ty,xs,gd,lx,dqz,mrz,qzfw,bz,zt,last_modified from "
                                            + _US + ".dbo.dm_xtsz where yhid='" + Czy.yhid + "' and sjid='" + SqlText(_sjid) + "' and sjid not in (select sjid from " + _US + ".dbo.dm_xtsz_local where dwid='" + dw.dwid + "' and yhid='" + dw.yhid + "')");
                                        _p.code = StatusCode._ok;
                                        _p.msg = "配置项下载完成";
                                    }
                                    break;
                            }
                        }
                    }
                    else { _p.msg = "无效的单位信息"; }
                }
                else
                {
                    // The edit right is checked before cjgly. xtsz is read up front, though
                    // download does not use it.
                    CheckOperator.AppCheckOperator(Czy.czyid, "dm_xtsz", "edit");

                    dm_xtsz xtsz = bDmxtsz.GetModel(_sjid, Czy.yhid);

                    if (Czy.cjgly == false)
                    {
                        _p.msg = "只有超级管理员才能变更配置项属性";
                    }
                    else
                    {
                        ArrayList aSql = new ArrayList();
                        switch (_type)
                        {
                            case "ty":
                                {
                                    //停用状态
                                    if (xtsz != null)
                                    {
                                        // The new ty is written to dm_xtsz and to every local copy
                                        // of the same sjid in one transaction, as 1 or 0. For
                                        // example, turning ty on sets ty='1' on all copies.
                                        xtsz.ty = !xtsz.ty;
                                        xtsz.last_modified = DateTime.Now;
                                        aSql.Add(bDmxtsz.UpdateSql(xtsz));

                                        string txt = xtsz.ty == true ? "1" : "0";
                                        aSql.Add("update " + _US + ".dbo.dm_xtsz_local set ty='" + txt + "' where yhid='" + xtsz.yhid + "' and sjid='" + xtsz.sjid + "'");

                                        DbHelper.ExecuteSqlTran(aSql);

                                        _p.code = StatusCode._ok;
                                        _p.msg = "配置项目" + xtsz.mc + "停用属性变更完成";
                                    }
                                    else { _p.msg = "未找到有效的系统配置信息"; }
                                }
                                break;
                            case "gd":
                                {
                                    //固定状态
                                    if (xtsz != null)
                                    {
                                        // When gd becomes set, every local copy of the item is
                                        // deleted in the same transaction, leaving only the
                                        // dm_xtsz row. Clearing gd deletes nothing.
                                        xtsz.gd = !xtsz.gd;
                                        xtsz.last_modified = DateTime.Now;
                                        aSql.Add(bDmxtsz.UpdateSql(xtsz));

                                        if (xtsz.gd == true)
                                        {
                                            aSql.Add("delete " + _US + ".dbo.dm_xtsz_local where yhid='" + xtsz.yhid + "' and sjid='" + xtsz.sjid + "'");
                                        }

                                        DbHelper.ExecuteSqlTran(aSql);

                                        _p.code = StatusCode._ok;
                                        _p.msg = "配置项" + xtsz.mc + "固定属性变更完成";
                                    }
                                    else { _p.msg = "未找到有效的系统配置信息"; }
                                }
                                break;
                            case "download":
                                {
                                    // ptyw defaults to false. Convert.ToBoolean accepts only text
                                    // such as true or false and throws on anything else.
                                    bool blnPtyw = ParaObj["ptyw"] == null ? false : Convert.ToBoolean(ParaObj["ptyw"].ToString());
                                    JArray yyArr = dbSetting.yylist.yylistLoad(blnPtyw, Czy.yhid);
                                    string _where = string.Empty;
                                    // This builds a quoted in-list: yyid values A and B give
                                    // 'A','B', after TrimEnd drops the trailing comma.
                                    foreach (JObject obj in yyArr)
                                    {
                                        _where = _where + "'" + obj["yyid"].ToString() + "',";
                                    }

                                    // Copies the bz_xtsz rows of those yyid values whose sjid this
                                    // yhid lacks, with last_modified set by GETDATE(). Existing
                                    // dm_xtsz items are never overwritten.
                                    DbHelper.ExecuteSql("insert into " + _US + ".dbo.dm_xtsz select '" + Czy.yhid + "' as yhid,sjid,yyid,yycx,dm,mc,ty,xs,gd,lx,dqz,mrz,qzfw,bz,zt,GETDATE() from " + _US + ".dbo.bz_xtsz where yyid in ("
                                        + _where.TrimEnd(',') + ") and sjid not in (select sjid from " + _US + ".dbo.dm_xtsz where yhid='" + Czy.yhid + "')");
                                    _p.code = StatusCode._ok;
                                    _p.msg = "配置项下载完成";
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception Err) { _p.msg = Err.Message.ToString(); }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 数据字典
        /// <summary>
        /// 数据字典左侧树
        /// </summary>
        /// <returns></returns>
        public string sjzdTree()
        {
            // Roots are the distinct yyid values of active dm_sjzd_lb rows for this yhid, titled
            // by yymc. Each root gets the categories whose zdlbid_f is -1 and, through
            // sjzdTreeLeaf, all their descendants.
            try
            {
                ArrResult = new JArray();
                string _sql = "select distinct lb.yyid as [key],lb.yyid,yymc as title,'-1' as pid from " + _US + ".dbo.dm_sjzd_lb lb where lb.zt=0 and lb.yhid='" + Czy.yhid + "'";
                // The query result replaces the JArray created just above.
                ArrResult = DbHelper.QueryArr(_sql);

                foreach (JObject childItem in ArrResult)
                {
                    childItem.Add("children", sjzdTreeLeaf("-1", childItem["yyid"].ToString()));
                }

                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception Err) { _p.msg = Err.Message.ToString(); }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Returns the active categories of yyid whose zdlbid_f equals dm, recursing into each one
        /// whose yz (returned as isLeaf) is false. The result is therefore as deep as the zdlbid_f
        /// chain, and leaves get no children key. One query runs per category that is not a leaf.
        /// </summary>
        private JArray sjzdTreeLeaf(string dm, string yyid)
        {
            string _sql = "select zdlbid as [key],mc as title,yz as isLeaf,zdlbid_f as pid,zdlbid,zdlbid_f from " + _US + ".dbo.dm_sjzd_lb where zt=0 and zdlbid_f='" + dm + "' and yyid='" + yyid + "' and yhid='" + Czy.yhid + "'";
            JArray tArr = DbHelper.QueryArr(_sql);
            foreach (JObject childItem in tArr)
            {
                // isLeaf is parsed from its text form, so the value must read as true or false.
                if (Convert.ToBoolean(childItem["isLeaf"].ToString()) == false)
                {
                    childItem.Add("children", this.sjzdTreeLeaf(childItem["zdlbid"].ToString(), yyid));
                }
            }
            return tArr;
        }

        /// <summary>
        ///数据字典设置列表
        /// </summary>
        /// <returns></returns>
        public string sjzdGrid()
        {
            // Pages the active dm_sjzd_xm values of one zdlbid, ordered by xh. zdlbid is required:
            // a missing key makes ToString throw, and the catch returns the message. The filter
            // uses the same doubled quoting and double SqlText as xtszGrid.
            try
            {
                ObjResult = new JObject();
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_sjzd", "browse");

                JObject ParaObj = JObject.Parse(_p.bodyinfo);
                _current = ParaObj["current"] == null ? 1 : Convert.ToInt32(ParaObj["current"].ToString());
                _pageSize = ParaObj["pageSize"] == null ? 15 : Convert.ToInt32(ParaObj["pageSize"].ToString());

                StringBuilder _where = new StringBuilder();
                string _zdlbid = ParaObj["zdlbid"].ToString();
                _where.Append(" and zt = 0 and yhid = ''" + Czy.yhid + "''  and zdlbid=''" + SqlText(SqlText(_zdlbid)) + "''");

                //主键
                string _column_name = "zdxmid";
                //column
                string _column_data = "*";
                //表名
                string _table = _US + ".dbo.dm_sjzd_xm";
                //排序
                string _column_order = " order by xh asc";

                //分页数据获取
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, _column_name, _column_data, _table, _where.ToString(), _column_order);

                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ObjResult;
            }
            catch (Exception Err) { _p.msg = Err.Message.ToString(); }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 数据字典值状态变更
        /// </summary>
        /// <returns></returns>
        public string sjzdStatus()
        {
            // Czy.cjgly is required before the edit right is checked. type download copies
            // dictionary categories and values; any other type acts on the one value named by
            // zdxmid.
            try
            {
                if (Czy.cjgly == false) { _p.msg = "字典代码只有超级管理员才能维护"; }
                else
                {
                    CheckOperator.AppCheckOperator(Czy.czyid, "dm_sjzd", "edit");

                    JObject ParaObj = JObject.Parse(_p.bodyinfo);
                    string _type = ParaObj["type"].ToString();
                    if (_type == "download")
                    {
                        bool blnPtyw = ParaObj["ptyw"] == null ? false : Convert.ToBoolean(ParaObj["ptyw"].ToString());
                        JArray yyArr = dbSetting.yylist.yylistLoad(blnPtyw, Czy.yhid);
                        string _where = string.Empty;
                        foreach (JObject obj in yyArr)
                        {
                            _where = _where + "'" + obj["yyid"].ToString() + "',";
                        }

                        ArrayList List = new ArrayList();
                        // Two inserts run in one transaction. The first adds bz_sjzd_lb categories
                        // of the listed yyid values that this yhid lacks by zdlbid. The second
                        // adds bz_sjzd_xm values belonging to those categories that it lacks by
                        // zdxmid. Categories get GETDATE() as last_modified, while values keep the
                        // source's last_modified.
                        List.Add("insert into " + _US + ".dbo.dm_sjzd_lb select '" + Czy.yhid + "' as yhid,zdlbid,yyid,yymc,zdlbid_f,lb,fzlb,dm,mc,sd,ty,yz,bzjb,sm,zt,GETDATE() from "
                            + _US + ".dbo.bz_sjzd_lb where yyid in (" + _where.TrimEnd(',') + ") and zdlbid not in (select zdlbid from " + _US + ".dbo.dm_sjzd_lb where yhid='" + Czy.yhid + "')");
                        List.Add("insert into " + _US + ".dbo.dm_sjzd_xm select '" + Czy.yhid + "' as yhid,zdxmid,zdlbid,zdlb,fzlb,dm,mc,fzdm,sd,ty,bzjb,xh,sm,zt,last_modified from "
                            + _US + ".dbo.bz_sjzd_xm where zdlbid in (select zdlbid from " + _US + ".dbo.bz_sjzd_lb where yyid in (" + _where.TrimEnd(',') + ")) and zdxmid not in (select zdxmid from " + _US + ".dbo.dm_sjzd_xm where yhid='" + Czy.yhid + "')");

                        DbHelper.ExecuteSqlTran(List);

                        _p.code = StatusCode._ok;
                        _p.msg = "字典下载完毕";

                        // DicFileWrite for SJZD_CODE is called only after the transaction commits.
                        DicFileWrite(Czy.yhid, "SJZD_CODE");
                    }
                    else
                    {
                        string _zdxmid = ParaObj["zdxmid"].ToString();
                        string bz = ParaObj["bz"] == null ? string.Empty : ParaObj["bz"].ToString();
                        dm_sjzd_xm zdxmModel = bDmsjzdxm.GetModel(_zdxmid, Czy.yhid);
                        var type = bDmsjzdxm.GetModel(_zdxmid, Czy.yhid);
                        if (zdxmModel != null)
                        {
                            bool _sd = false;
                            // A value whose category is not found counts as not locked, since _sd
                            // stays false. A category with sd set blocks every change to its
                            // values.
                            dm_sjzd_lb zdlbModel = bDmsjzdlb.GetModel(Czy.yhid, zdxmModel.zdlbid);
                            if (zdlbModel != null)
                            {
                                _sd = zdlbModel.sd;
                            }

                            if (_sd == false)
                            {
                                switch (_type)
                                {
                                    case "delete":
                                        // delete sets zt to 1 instead of removing the row, so the
                                        // value drops out of readers filtering zt=0, such as
                                        // sjzdGrid.
                                        zdxmModel.zt = 1;
                                        zdxmModel.last_modified = DateTime.Now;
                                        bDmsjzdxm.Update(zdxmModel);

                                        _p.code = StatusCode._ok;
                                        _p.msg = "字典删除成功";
                                        break;
                                    case "ty":
                                        zdxmModel.ty = !zdxmModel.ty;
                                        zdxmModel.last_modified = DateTime.Now;
                                        bDmsjzdxm.Update(zdxmModel);

                                        _p.code = StatusCode._ok;
                                        _p.msg = "停用状态更新成功";
                                        break;
                                    case "sd":
                                        // This toggles sd on the value itself, while the guard
                                        // above reads sd of its category.
                                        zdxmModel.sd = !zdxmModel.sd;
                                        zdxmModel.last_modified = DateTime.Now;
                                        bDmsjzdxm.Update(zdxmModel);

                                        _p.code = StatusCode._ok;
                                        _p.msg = "锁定状态更新成功";
                                        break;
                                }

                                // This runs for every type that reaches the switch, including one
                                // with no case.
                                DicFileWrite(Czy.yhid, "SJZD_CODE");
                            }
                            else { _p.msg = "固定字典只能有开发人员维护"; }
                        }
                        else { _p.msg = "没有找到对应的字典"; }
                    }
                }
            }
            catch (Exception Err) { _p.msg = Err.Message.ToString(); }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 字典值修改保存
        /// </summary>
        /// <returns></returns>
        public string sjzdSave()
        {
            // Adds or updates one dictionary value. When zdxmid finds no row, a new value gets an
            // id from Tools.GetTableid, and zt, sd and ty are cleared; blnClass marks this case.
            try
            {
                if (Czy.cjgly == false)
                    _p.msg = "字典代码只有超级管理员才能维护";
                else
                {
                    // This method checks the permit right, while sjzdStatus checks edit.
                    CheckOperator.AppCheckOperator(Czy.czyid, "dm_sjzd", "permit");

                    JObject ParaObj = JObject.Parse(_p.bodyinfo);
                    bool blnClass = false;
                    dm_sjzd_xm xm = bDmsjzdxm.GetModel(ParaObj["zdxmid"].ToString(), Czy.yhid);
                    if (xm == null)
                    {
                        xm = new dm_sjzd_xm();
                        xm.yhid = Czy.yhid;
                        xm.zdxmid = Tools.GetTableid("");
                        xm.zt = 0;
                        xm.sd = false;
                        xm.ty = false;

                        blnClass = true;
                    }

                    xm.mc = ParaObj["mc"].ToString();
                    // fzdm is recomputed from mc by Tools.GetChineseSpell on every save.
                    xm.fzdm = Tools.GetChineseSpell(xm.mc, false);
                    dm_sjzd_lb lb = bDmsjzdlb.GetModel(Czy.yhid, ParaObj["zdlbid"].ToString());
                    // Category fields are copied from the zdlbid record. If it is not found they
                    // stay as they were, and the check below rejects the save.
                    if (lb != null)
                    {
                        xm.zdlbid = lb.zdlbid;
                        xm.zdlb = lb.lb;
                        xm.fzlb = lb.fzlb;
                        xm.bzjb = lb.bzjb;
                    }
                    // xh defaults to 1. Convert.ToByte limits it to 0 to 255, and a larger value
                    // throws.
                    xm.xh = ParaObj["xh"] == null ? Convert.ToByte(1) : Convert.ToByte(ParaObj["xh"]);
                    xm.sm = ParaObj["sm"] == null ? string.Empty : ParaObj["sm"].ToString();

                    //新增时设定默认代码
                    if (blnClass == true)
                    {
                        //获取最大代码
                        string _sql = "select top 1 dm from " + _US + ".dbo.dm_sjzd_xm where zdlbid='" + xm.zdlbid + "' and yhid='" + Czy.yhid + "' and zt=0 order by convert(int,dm) desc";
                        // The next dm for a new value is the highest numeric dm of active values
                        // in the category plus one, zero-padded to two digits. A maximum of 09
                        // gives 10, a maximum of 7 gives 08, 100 gives 101, and no value gives 01.
                        object obj = DbHelper.GetSingle(_sql);
                        if (obj != null)
                        {
                            int _code = Convert.ToInt32(obj);
                            _code++;

                            if (_code.ToString().Length == 1)
                            {
                                xm.dm = "0" + _code.ToString();
                            }
                            else
                            {
                                xm.dm = _code.ToString();
                            }
                        }
                        else { xm.dm = "01"; }
                    }

                    xm.last_modified = DateTime.Now;
                    // Only the first failing check of this chain sets _p.msg. Existing values in a
                    // category with sd set are refused, while new values are allowed.
                    if (string.IsNullOrEmpty(xm.mc)) { _p.msg = "项目名称不能为空"; }
                    else if (string.IsNullOrEmpty(xm.zdlbid) || lb == null) { _p.msg = "项目类别不明确"; }
                    else if (lb.sd == true && blnClass == false) { _p.msg = "固定只能有开发人员进行维护"; }

                    //查询名称
                    if (DbHelper.GetSingle("select zdxmid from " + _US + ".dbo.dm_sjzd_xm where zdlbid='" + xm.zdlbid + "' and mc='" + SqlText(xm.mc) + "' and zt=0 and yhid='" + Czy.yhid + "' and zdxmid<>'" + xm.zdxmid + "'") != null)
                    {
                        // mc must be unique among active values of the category for this yhid,
                        // excluding the value itself. This check runs last and overwrites any
                        // earlier message.
                        _p.msg = "已有相同名称的字典值存在";
                    }

                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        // blnClass picks Add for a new value and Update for an existing one, and
                        // DicFileWrite follows either.
                        if (blnClass == true)
                        {
                            bDmsjzdxm.Add(xm);
                        }
                        else { bDmsjzdxm.Update(xm); }

                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";

                        DicFileWrite(Czy.yhid, "SJZD_CODE");
                    }
                }
            }
            catch (Exception Err) { _p.msg = Err.Message.ToString(); }
            return Tools.HttpBackObj(_p);
        }
        #endregion

    }
}
