/*
 * Serves request handlers for several record types. Most instance methods parse a JSON body from
 * _p.bodyinfo, check the operator's rights with CheckOperator.AppCheckOperator, load or create a
 * record scoped to Czy.yhid, validate it, write it, and return Tools.HttpBackObj(_p); any
 * exception only sets _p.msg. Scoring items (dm_lb_xmmx) and score ranges (dm_lb_xmfz) hang off a
 * dm_lb record. Questions (dm_wtjd) can be listed as a unit → category → question tree. Deletes
 * only set zt to 1, and lists read rows with zt=0. Face handling unpacks an uploaded zip of
 * student photos and matches them to students by file name, and both it and facePlState register
 * faces through ISAPI.
 */
using AuthHelper;
using CoreDLL;
using CoreModels;
using DBCore;
using HKISAPI;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace dmglAction
{
    public partial class userAction
    {
        #region 量表评分项
        /// <summary>
        /// 量表评分项批量保存
        /// </summary>
        /// <returns></returns>
        public string lbxmmxPlSave()
        {
            // Any exception in the block, such as a parse error or an element that is not an
            // object, ends up as _p.msg. _p.code is then left as it was.
            try
            {
                // The body must be a JSON array of item objects. A single object fails
                // JArray.Parse and is reported through the catch.
                JArray ArrModel = JArray.Parse(_p.bodyinfo);
                // Statements are only collected here. The database is written once after the loop,
                // so an invalid item stops the whole batch rather than leaving part of it saved.
                ArrayList sqlList = new ArrayList();
                // One "edit" check covers the whole batch, including items that will be inserted.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", "edit");
                foreach (JObject strModel in ArrModel)
                {
                    // A missing key becomes an empty string. A pfxid that is absent or not found
                    // leads to a new row further down.
                    string _lbid = strModel["lbid"] == null ? string.Empty : strModel["lbid"].ToString();
                    string _xmid = strModel["xmid"] == null ? string.Empty : strModel["xmid"].ToString();
                    string _pfxid = strModel["pfxid"] == null ? string.Empty : strModel["pfxid"].ToString();
                    dm_lb lb = bDmlb.GetModel(Czy.yhid, _lbid);
                    dm_lb_xm xm = bDmlbxm.GetModel(Czy.yhid, _xmid);
                    // An item whose lb or xm does not resolve under Czy.yhid is not saved, and it
                    // blocks the commit through _p.msg.
                    if (lb != null && xm != null)
                    {
                        // A record that already exists is updated in place; otherwise a fresh one
                        // is built and marked with IfNew.
                        dm_lb_xmmx model = bDmlbxmmx.GetModel(Czy.yhid, _pfxid);
                        bool IfNew = false;
                        if (model == null)
                        {
                            model = new dm_lb_xmmx();
                            model.yhid = Czy.yhid;
                            model.lbid = lb.lbid;
                            model.xmid = xm.xmid;
                            // New rows always get a generated pfxid from
                            // Tools.GetTableid(Czy.dwid). A pfxid sent by the client is only used
                            // to find an existing row.
                            model.pfxid = Tools.GetTableid(Czy.dwid);
                            model.zt = 0;
                            IfNew = true;
                        }
                        // An absent xh becomes 1. The empty-xh check below therefore only rejects
                        // an xh that equals DefaultValue.DefaultValueForInt.
                        model.xh = strModel["xh"] == null ? 1 : Convert.ToInt32(strModel["xh"]);
                        model.qz = strModel["qz"] == null ? string.Empty : Convert.ToString(strModel["qz"]);
                        model.pfsm = strModel["pfsm"] == null ? string.Empty : Convert.ToString(strModel["pfsm"]);
                        // An absent fz becomes the DefaultValue.DefaultValueForInt sentinel, which
                        // the check below rejects as empty.
                        model.fz = strModel["fz"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(strModel["fz"]);
                        model.bz = strModel["bz"] == null ? string.Empty : Convert.ToString(strModel["bz"]);
                        model.last_modified = DateTime.Now;

                        // Messages are appended without a separator, so one item can report
                        // several problems in a single string.
                        StringBuilder message = new StringBuilder();
                        if (model.xh == DefaultValue.DefaultValueForInt) { message.Append("序号不能为空!"); }
                        if (model.fz == DefaultValue.DefaultValueForInt) { message.Append("分值不能为空!"); }
                        if (string.IsNullOrEmpty(model.pfsm)) { message.Append("评分项不能为空!"); }
                        // The score may not exceed the item's total. For example, with xmfz 10, an
                        // fz of 10 passes and an fz of 12 is rejected.
                        if (model.fz > xm.xmfz) { message.Append("分值不能超过该项的总分值!"); }

                        if (string.IsNullOrEmpty(message.ToString()))
                        {
                            if (IfNew == true)
                            {
                                sqlList.Add(bDmlbxmmx.AddSql(model));
                            }
                            else
                            {
                                sqlList.Add(bDmlbxmmx.UpdateSql(model));
                            }
                        }
                        else
                        {
                            // Each failing item overwrites _p.msg, so the response shows only the
                            // last failing item's text.
                            _p.msg = message.ToString();
                        }
                    }
                    else
                    {
                        _p.msg = "无效的量表或项目信息";
                    }
                }
                // The batch is written only if at least one statement was built and _p.msg is
                // still empty. For example, with three items and one invalid, nothing is written.
                // An empty array writes nothing and leaves _p.code unset.
                if (sqlList.Count > 0 && string.IsNullOrEmpty(_p.msg))
                {
                    // All collected insert and update statements go to DbHelper.ExecuteSqlTran in
                    // a single call.
                    DbHelper.ExecuteSqlTran(sqlList);
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                }
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 量表评分项删除
        /// </summary>
        /// <returns></returns>
        public string lbxmmxState()
        {
            try
            {
                // The body is a single JSON object naming lbid, xmid, pfxid and type.
                JObject objbody = JObject.Parse(_p.bodyinfo);
                string _lbid = objbody["lbid"] == null ? string.Empty : objbody["lbid"].ToString();
                string _xmid = objbody["xmid"] == null ? string.Empty : objbody["xmid"].ToString();
                string _pfxid = objbody["pfxid"] == null ? string.Empty : objbody["pfxid"].ToString();
                string type = objbody["type"] == null ? string.Empty : objbody["type"].ToString();
                // The right checked is "delete" when type is delete, and "edit" for any other
                // value.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", type == "delete" ? type : "edit");
                dm_lb lb = bDmlb.GetModel(Czy.yhid, _lbid);
                dm_lb_xm xm = bDmlbxm.GetModel(Czy.yhid, _xmid);
                // Both the lb and the xm must resolve under Czy.yhid before the item is looked at.
                if (lb != null && xm != null)
                {
                    dm_lb_xmmx model = bDmlbxmmx.GetModel(Czy.yhid, _pfxid);
                    if (model != null)
                    {
                        // Only type "delete" acts. Any other type with a valid record returns
                        // without setting _p.code or _p.msg.
                        if (type == "delete")
                        {
                            // A soft delete: zt=1 hides the row from lbxmmxlist, which reads rows
                            // with zt=0.
                            model.zt = 1;
                            model.last_modified = DateTime.Now;
                            bDmlbxmmx.Update(model);
                            _p.code = StatusCode._ok;
                            _p.msg = "量表评分项删除完成";
                        }
                    }
                    else
                    {
                        _p.msg = "无效的量表评分项信息";
                    }

                }
                else
                {
                    _p.msg = "无效的量表或项目信息";
                }
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 获取量表评分项列表
        /// </summary>
        /// <returns></returns>
        public string lbxmmxlist()
        {
            try
            {
                JObject objbody = JObject.Parse(_p.bodyinfo);
                string _lbid = objbody["lbid"] == null ? string.Empty : objbody["lbid"].ToString();
                string _xmid = objbody["xmid"] == null ? string.Empty : objbody["xmid"].ToString();
                // Single quotes in lbid and xmid are doubled so the values stay inside their SQL
                // literals. Rows come back ordered by xh, ascending. Missing keys give empty ids,
                // which match no rows.
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._EDU + ".dbo.dm_lb_xmmx where yhid='" + Czy.yhid + "' and lbid='" + _lbid.Replace("'", "''") + "' and xmid='" + _xmid.Replace("'", "''") + "' and zt=0 order by xh asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                // ArrResult holds the query rows as a JSON array, used directly as the result.
                _p.result = ArrResult;
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 克式评分
        /// <summary>
        /// 量表评分保存
        /// </summary>
        /// <returns></returns>
        public string lbpfSave()
        {
            try
            {
                // The body names the lb and, for an edit, the pgid of an existing range.
                JObject objbody = JObject.Parse(_p.bodyinfo);
                string _lbid = objbody["lbid"] == null ? string.Empty : objbody["lbid"].ToString();
                string _pgid = objbody["pgid"] == null ? string.Empty : objbody["pgid"].ToString();
                // An empty pgid is checked as "add", any other as "edit". A pgid that is not found
                // still creates a new row, under the "edit" right.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", string.IsNullOrEmpty(_pgid) ? "add" : "edit");
                dm_lb lb = bDmlb.GetModel(Czy.yhid, _lbid);
                if (lb != null)
                {
                    // A record is looked up by pgid. If none is found, a new one is created with a
                    // generated pgid and zt 0.
                    dm_lb_xmfz model = bDmlbxmfz.GetModel(Czy.yhid, _pgid);
                    bool IfNew = false;
                    if (model == null)
                    {
                        model = new dm_lb_xmfz();
                        model.yhid = Czy.yhid;
                        model.lbid = lb.lbid;
                        model.pgid = Tools.GetTableid(Czy.dwid);
                        model.zt = 0;
                        IfNew = true;
                    }
                    // fz1 and fz2 are the lower and upper bounds of the range, as the messages
                    // below name them. An absent value becomes the sentinel and is rejected.
                    model.fz1 = objbody["fz1"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(objbody["fz1"]);
                    model.fz2 = objbody["fz2"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(objbody["fz2"]);
                    model.fzsm = objbody["fzsm"] == null ? string.Empty : Convert.ToString(objbody["fzsm"]);
                    model.jkjy = objbody["jkjy"] == null ? string.Empty : Convert.ToString(objbody["jkjy"]);
                    model.bz = objbody["bz"] == null ? string.Empty : Convert.ToString(objbody["bz"]);
                    model.last_modified = DateTime.Now;

                    StringBuilder message = new StringBuilder();
                    if (model.fz1 == DefaultValue.DefaultValueForInt) { message.Append("最小分值不能为空!"); }
                    if (model.fz2 == DefaultValue.DefaultValueForInt) { message.Append("最大分值不能为空!"); }
                    if (string.IsNullOrEmpty(model.fzsm)) { message.Append("分值说明不能为空!"); }
                    // Both bounds must be zero or more.
                    if (model.fz1 < 0 || model.fz2 < 0) { message.Append("分值不能小于0!"); }
                    // Only the upper bound is compared with the lb total. For example, with zf
                    // 100, a range of 80 to 100 passes and 80 to 105 is rejected.
                    if (model.fz2 > lb.zf) { message.Append("分值不能大于量表总分!"); }

                    if (string.IsNullOrEmpty(message.ToString()))
                    {
                        if (IfNew == true)
                        {
                            // Unlike the batch save above, this writes at once through Add or
                            // Update, not through a statement list.
                            bDmlbxmfz.Add(model);
                        }
                        else
                        {
                            bDmlbxmfz.Update(model);
                        }
                        // The saved model, including a newly generated pgid, is sent back so the
                        // client can use that id in later edits or deletes.
                        ObjResult = JObject.Parse(JsonConvert.SerializeObject(model));
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        _p.result = ObjResult;
                    }
                    else
                    {
                        _p.msg = message.ToString();
                    }
                }
                else
                {
                    _p.msg = "无效的量表信息";
                }
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 量表评分删除
        /// </summary>
        /// <returns></returns>
        public string lbpfState()
        {
            try
            {
                JObject objbody = JObject.Parse(_p.bodyinfo);
                string _lbid = objbody["lbid"] == null ? string.Empty : objbody["lbid"].ToString();
                string _pgid = objbody["pgid"] == null ? string.Empty : objbody["pgid"].ToString();
                string type = objbody["type"] == null ? string.Empty : objbody["type"].ToString();
                // The right is chosen from type in the same way as in lbxmmxState.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", type == "delete" ? type : "edit");
                dm_lb lb = bDmlb.GetModel(Czy.yhid, _lbid);
                if (lb != null)
                {
                    dm_lb_xmfz model = bDmlbxmfz.GetModel(Czy.yhid, _pgid);
                    if (model != null)
                    {
                        // Any type other than "delete" leaves the record and _p untouched.
                        if (type == "delete")
                        {
                            // A soft delete; lbpflist returns rows with zt=0 only.
                            model.zt = 1;
                            model.last_modified = DateTime.Now;
                            bDmlbxmfz.Update(model);
                            _p.code = StatusCode._ok;
                            _p.msg = "量表评分删除完成";
                        }
                    }
                    else
                    {
                        _p.msg = "无效的量表评分项信息";
                    }

                }
                else
                {
                    _p.msg = "无效的量表信息";
                }
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 获取量表评分列表
        /// </summary>
        /// <returns></returns>
        public string lbpflist()
        {
            try
            {
                JObject objbody = JObject.Parse(_p.bodyinfo);
                string _lbid = objbody["lbid"] == null ? string.Empty : objbody["lbid"].ToString();
                // Ranges are ordered by fz1, ascending, so they list from the lowest score band
                // up.
                ArrResult = DbHelper.QueryArr("select * from " + ConfigSetting._EDU + ".dbo.dm_lb_xmfz where yhid='" + Czy.yhid + "' and lbid='" + _lbid.Replace("'", "''") + "'  and zt=0 order by fz1 asc");
                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 问题建档
        /// <summary>
        /// 获取问题清单
        /// </summary>
        /// <returns></returns>
        public string wtjdTree()
        {
            try
            {
                JObject objbody = JObject.Parse(_p.bodyinfo);
                // Reading the tree needs only the "browse" right on dm_wtjd.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_wtjd", "browse");
                // strjsfw limits the unit list to Czy.yhid. When Tools.GetDqid_xq returns a dqid
                // for this operator's level, it also limits units to dqid values starting with
                // that prefix.
                string strjsfw = " and yhid='" + Czy.yhid + "' ";
                string dqid = Tools.GetDqid_xq(Czy.czyjb, Czy.dqid);
                if (!string.IsNullOrEmpty(dqid))
                {
                    strjsfw = strjsfw + " and dqid like '" + dqid + "%'";
                }

                ArrResult = new JArray();
                // The operator's own unit is the first root node. It carries both value/label and
                // key/title pairs, and sjlx "dw" marks it as a unit node.
                var obj = new JObject
                {
                    { "value", Czy.dwid },
                    { "label", Czy.dwmc },
                    { "key", Czy.dwid },
                    { "title", Czy.dwmc },
                    { "dwjb", Czy.dwjb },
                    { "sjlx", "dw" },
                };
                // The units returned by bDmdwdm.arrcomdwList are appended after this root node,
                // since Merge on a JArray concatenates by default.
                ArrResult.Add(obj);
                //数据单位级别
                ArrResult.Merge(bDmdwdm.arrcomdwList(Czy.dwid, Czy.yhid, strjsfw));
                //问题分类条件
                StringBuilder stlb = new StringBuilder();
                // The optional wtfl filter is added to both the category and the question queries,
                // so the tree then holds that one category.
                if (objbody["wtfl"] != null && !string.IsNullOrEmpty(objbody["wtfl"].ToString()))
                {
                    stlb.Append(" and wtfl='" + objbody["wtfl"].ToString().Replace("'", "''") + "'");
                }
                // Each unit node's "key" is used as its dwid. A node without "key" throws and
                // fails the whole request.
                foreach (JObject node in ArrResult)
                {
                    // Each distinct wtfl in the unit becomes a branch node whose key and title are
                    // the category text and whose isLeaf is false.
                    JArray arrLb = DbHelper.QueryArr("select distinct wtfl as title,wtfl as [key],convert(bit,0) as isLeaf from " + ConfigSetting._EDU + ".dbo.dm_wtjd where yhid='" + Czy.yhid + "' and dwid='" + node["key"].ToString() + "' and zt=0" + stlb.ToString());
                    foreach (JObject item in arrLb)
                    {
                        string wtfl = item["key"].ToString();
                        // The questions in one category become leaf nodes: key is wtid, title is
                        // wtlr, and wtda and xh come along, ordered by xh. This costs one query
                        // per unit plus one per category.
                        JArray arrXm = DbHelper.QueryArr("select wtid as [key],wtlr as title,wtda,xh,convert(bit,1) as isLeaf from " + ConfigSetting._EDU + ".dbo.dm_wtjd where yhid='" + Czy.yhid + "' and wtfl='" + wtfl.Replace("'", "''") + "' and dwid='" + node["key"].ToString() + "' and zt=0" + stlb.ToString() + " order by xh asc");
                        item.Add("children", arrXm);
                    }
                    // Units without questions still get an empty children array, giving a uniform
                    // unit → category → question shape.
                    node.Add("children", arrLb);
                }

                _p.code = StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 问题建档保存
        /// </summary>
        /// <returns></returns>
        public string wtjdSave()
        {
            try
            {
                JObject objbody = JObject.Parse(_p.bodyinfo);
                string _wtid = objbody["wtid"] == null ? string.Empty : objbody["wtid"].ToString();
                // An empty wtid is checked as "add", any other value as "edit".
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_wtjd", string.IsNullOrEmpty(_wtid) ? "add" : "edit");
                dm_wtjd model = bDmwtjd.GetModel(Czy.yhid, _wtid);
                bool ifNew = false;
                // Creator fields and dwid are set only when a record is created, so edits keep the
                // original creator and unit.
                if (model == null)
                {
                    model = new dm_wtjd();
                    model.yhid = Czy.yhid;
                    model.wtid = Tools.GetTableid(Czy.dwid);
                    model.dwid = Czy.dwid;
                    model.zt = 0;
                    model.cjrq = DateTime.Now;
                    model.cjr = Czy.xm;
                    model.cjrid = Czy.ryid;
                    ifNew = true;
                }
                model.wtfl = objbody["wtfl"] == null ? string.Empty : Convert.ToString(objbody["wtfl"]);
                // An absent xh becomes the sentinel and is rejected below.
                model.xh = objbody["xh"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(objbody["xh"]);
                model.wtlr = objbody["wtlr"] == null ? string.Empty : Convert.ToString(objbody["wtlr"]);
                model.wtda = objbody["wtda"] == null ? string.Empty : Convert.ToString(objbody["wtda"]);
                model.bz = objbody["bz"] == null ? string.Empty : Convert.ToString(objbody["bz"]);
                model.last_modified = DateTime.Now;

                StringBuilder message = new StringBuilder();
                if (string.IsNullOrEmpty(model.wtda)) { message.Append("问题答案不能为空!"); }
                if (string.IsNullOrEmpty(model.wtfl)) { message.Append("问题分类，学生安全/学校教育不能为空!"); }
                if (string.IsNullOrEmpty(model.wtid)) { message.Append("wtid不能为空!"); }
                // New records always pass this check because dwid was just set from Czy.dwid.
                // Existing records from another unit are refused.
                if (model.dwid != Czy.dwid) { message.Append("非本单位数据不能操作!"); }
                if (string.IsNullOrEmpty(model.wtlr)) { message.Append("问题内容不能为空!"); }
                if (model.xh == DefaultValue.DefaultValueForInt) { message.Append("序号不能为空!"); }

                if (string.IsNullOrEmpty(message.ToString()))
                {
                    if (ifNew == true)
                    {
                        bDmwtjd.Add(model);
                    }
                    else
                    {
                        bDmwtjd.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    // key and title are added to the serialized model to match the leaf node shape
                    // in wtjdTree, so the client can place the saved question in its tree.
                    ObjResult = JObject.Parse(JsonConvert.SerializeObject(model));
                    ObjResult.Add("key", model.wtid);
                    ObjResult.Add("title", model.wtlr);
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = message.ToString();
                }
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 问题建档状态
        /// </summary>
        /// <returns></returns>
        public string wtjdState()
        {
            try
            {
                JObject objbody = JObject.Parse(_p.bodyinfo);
                string _wtid = objbody["wtid"] == null ? string.Empty : objbody["wtid"].ToString();
                // The record is looked up before the rights check. An unknown wtid reaches the
                // "not found" branch only after the check.
                dm_wtjd model = bDmwtjd.GetModel(Czy.yhid, _wtid);
                string type = objbody["type"] == null ? string.Empty : objbody["type"].ToString();
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_wtjd", type == "delete" ? type : "edit");
                if (model != null)
                {
                    // Only the unit that owns a question may change it.
                    if (model.dwid != Czy.dwid)
                    {
                        _p.msg = "非本单位数据不能操作";
                    }
                    else
                    {
                        // Any type other than "delete" leaves the record as it is and _p.code
                        // unset.
                        if (type == "delete")
                        {
                            model.zt = 1;
                            model.last_modified = DateTime.Now;
                            bDmwtjd.Update(model);
                            _p.code = StatusCode._ok;
                            _p.msg = "数据删除完成";
                        }
                    }
                }
                else
                {
                    _p.msg = "无效的文件信息";
                }
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion

        #region 人脸识别图片
        /// <summary>
        /// 人脸模型批量处理
        /// </summary>
        /// <returns></returns>
        public string facePlState()
        {
            try
            {
                // Both batch modes need the "edit" right on dm_face.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_face", "edit");
                JObject objInfo = JObject.Parse(_p.bodyinfo);
                string _yhid = Czy.yhid;
                string _bjid = objInfo["bjid"] == null ? string.Empty : objInfo["bjid"].ToString();
                string _njid = objInfo["njid"] == null ? string.Empty : objInfo["njid"].ToString();
                string _pdtype = objInfo["type"] == null ? string.Empty : objInfo["type"].ToString();

                // Rows are always limited to the operator's dwid. njid and bjid narrow the set
                // further when given, with their quotes doubled.
                StringBuilder stsql = new StringBuilder();
                stsql.Append(" and dwid='" + Czy.dwid + "'");
                if (!string.IsNullOrEmpty(_njid))
                {
                    stsql.Append(" and njid='" + _njid.Replace("'", "''") + "'");
                }
                if (!string.IsNullOrEmpty(_bjid))
                {
                    stsql.Append(" and bjid='" + _bjid.Replace("'", "''") + "'");
                }

                // fileurl values are stored as relative paths with forward slashes, so they are
                // resolved against the current working directory.
                string FacePicDir = System.IO.Directory.GetCurrentDirectory();
                // Initialised so that Dispose at the end works when type matches neither case.
                DataTable dt = new DataTable();
                // suc counts rows that were updated and err counts rows that threw. Rows skipped
                // by a condition count as neither.
                int suc = 0;
                int err = 0;
                // An unrecognised type runs no query and leaves _p.code and _p.msg unset.
                switch (_pdtype)
                {
                    case "modelUpdate"://将已制作成功的，标注为已成功
                        // modelUpdate takes rows that already have a pid, fdid and fileurl and
                        // confirms them as modelled.
                        dt = DbHelper.Query("select * from " + ConfigSetting._EDU + ".dbo.vw_xx_xsxx where 1=1 " + stsql.ToString() + " and pid is not null and fdid is not null and fileurl is not null order by njid,bjid,xh asc").Tables[0];
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                // The view row only supplies xsid; the full student record is
                                // loaded so it can be updated.
                                sj_xx_xsxx xsmodel = bSjxxxsxx.GetModel(_yhid, dr["xsid"].ToString());
                                if (xsmodel != null && !string.IsNullOrEmpty(xsmodel.pid) && !string.IsNullOrEmpty(dr["fileurl"].ToString()))
                                {
                                    dm_xx_njxx nj = bDmxxnjxx.GetModel(_yhid, xsmodel.njid);
                                    // The photo must exist on disk and ISAPI.faceModel must return
                                    // true. A missing grade record makes nj null, throws, and is
                                    // counted in err.
                                    if (File.Exists(Path.Combine(FacePicDir, dr["fileurl"].ToString().Replace('/', Path.DirectorySeparatorChar))) && ISAPI.faceModel(xsmodel.yhid, nj.mid, xsmodel.fdid, xsmodel.pid))
                                    {
                                        xsmodel.model = true;
                                        bSjxxxsxx.Update(xsmodel);
                                        // For example, with 10 rows, 6 updated, 1 throwing and 3
                                        // skipped, the message reports 6 successes and 1 failure.
                                        suc++;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                err++;
                            }
                        }
                        _p.msg = "处理完成,成功" + suc.ToString() + "条,失败" + err.ToString() + "条";
                        _p.code = StatusCode._ok;
                        break;
                    case "modelCreate"://将未制作成功的，重新制作
                        // modelCreate takes rows without a pid that have fdid and fileurl, and
                        // registers their faces again.
                        dt = DbHelper.Query("select * from " + ConfigSetting._EDU + ".dbo.vw_xx_xsxx where 1=1 " + stsql.ToString() + " and pid is null and fdid is not null and fileurl is not null order by njid,bjid,xh asc").Tables[0];
                        foreach (DataRow dr in dt.Rows)
                        {
                            try
                            {
                                sj_xx_xsxx xsmodel = bSjxxxsxx.GetModel(_yhid, dr["xsid"].ToString());
                                if (xsmodel != null && string.IsNullOrEmpty(xsmodel.pid) && !string.IsNullOrEmpty(dr["fileurl"].ToString()))
                                {
                                    dm_xx_njxx nj = bDmxxnjxx.GetModel(_yhid, xsmodel.njid);
                                    if (File.Exists(Path.Combine(FacePicDir, dr["fileurl"].ToString().Replace('/', Path.DirectorySeparatorChar))))
                                    {
                                        // ISAPI.xsFaceAdd returns the new picture id. An empty
                                        // return leaves the student unchanged and uncounted.
                                        string picid = ISAPI.xsFaceAdd(xsmodel.yhid, nj.mid, xsmodel.fdid, dr["fileurl"].ToString(), xsmodel.xsid);
                                        if (!string.IsNullOrEmpty(picid))
                                        {
                                            // Storing pid moves the student into the set that
                                            // modelUpdate selects.
                                            xsmodel.pid = picid;
                                            bSjxxxsxx.Update(xsmodel);
                                            suc++;
                                        }
                                    }

                                }
                            }
                            catch (Exception)
                            {
                                err++;
                            }
                        }
                        _p.msg = "处理完成,成功" + suc.ToString() + "条,失败" + err.ToString() + "条";
                        _p.code = StatusCode._ok;
                        break;
                }
                // DataTable.Dispose is called here for both batch modes and for an unrecognised
                // type.
                dt.Dispose();
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 人脸压缩包上传
        /// </summary>
        /// <param name="file"></param>
        /// <param name="_hr"></param>
        /// <returns></returns>
        public static string facePlCreate(IFormFile file, HttpRequest _hr)
        {
            // A static method has no instance state, so it builds its own parameter object. The
            // business objects it uses, such as bSjxxxsxx, are therefore static members.
            defaultParame _p = new defaultParame();
            try
            {
                _p._hr = _hr;
                try
                {
                    // A null or zero-length upload is reported and nothing is written.
                    if (file == null || file.Length == 0)
                    {
                        _p.msg = "没有接收到文件";
                    }
                    else //接收上传文件
                    {
                        string currentDir = Directory.GetCurrentDirectory();
                        //基础参数
                        string root = string.IsNullOrEmpty(_p._hr.Query["root"]) ? "files" : _p._hr.Query["root"].ToString();//存储文件夹名称 files
                        string folder = string.IsNullOrEmpty(_p._hr.Query["folder"]) ? "zip" : _p._hr.Query["folder"].ToString();//存储文件夹名称  zip
                        string extension = Path.GetExtension(file.FileName);//文件后缀
                        // bjid, yhid and dwid come from the query string, not from Czy. They
                        // decide which students match and who owns the new file rows.
                        string bjid = _p._hr.Query["bjid"];//班级标识
                        string yhid = _p._hr.Query["yhid"];//用户标识
                        string dwid = _p._hr.Query["dwid"];//单位标识
                        string Filepath = "";
                        // The callback receives JSON whose "url" is the saved zip's relative path.
                        // The returned task is waited on synchronously, so the success message is
                        // set only after it completes.
                        FileUploadSave(file, root, Filepath, folder, extension, (info) =>
                        {
                            // Registering the code-pages provider makes
                            // Encoding.GetEncoding("GBK") available on .NET Core. Without it the
                            // lookup below throws.
                            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                            string url = JObject.Parse(info)["url"].ToString();//上传文件路径
                            string HomeZipPath = Path.Combine(currentDir, url.Replace('/', Path.DirectorySeparatorChar));
                            // A GUID in "N" format gives each upload its own extraction folder, so
                            // parallel uploads do not mix files.
                            string HomeZipTempDir = Path.Combine(currentDir, "files", "zip", "Temp", Guid.NewGuid().ToString("N"));
                            //解压缩ZIP文件到指定目录
                            if (!Directory.Exists(HomeZipTempDir))
                            {
                                Directory.CreateDirectory(HomeZipTempDir);
                            }
                            // Entry names are decoded as GBK so that non-ASCII file names come out
                            // readable. Existing files are overwritten.
                            ZipFile.ExtractToDirectory(HomeZipPath, HomeZipTempDir, Encoding.GetEncoding("GBK"), true);
                            List<FileInfo> filelist = Tools.GetFilesByDir(HomeZipTempDir);
                            string FaceDir = Path.Combine(currentDir, "files", "XSXX");
                            // Each file is handled on its own. A failure is swallowed and only
                            // that photo is skipped.
                            foreach (FileInfo item in filelist)
                            {
                                try
                                {
                                    string picext = Path.GetExtension(item.Name);
                                    string picfullname = item.Name;
                                    string picfullpath = item.FullName;
                                    // Names take the form name_number or name-number, with hyphens
                                    // read as underscores. For example, "abc-12.jpg" gives xm
                                    // "abc" and xh "12". A name with no separator throws at [1]
                                    // and is skipped.
                                    string xsxm = picfullname.Replace("-", "_").Split('_')[0];
                                    string xsxh = picfullname.Replace("-", "_").Split('_')[1].Replace(picext, "");
                                    //判断学生信息是否存在
                                    ArrayList sqlList = new ArrayList();
                                    // The student must match bjid, xm and xh under the query's
                                    // yhid. With no match the photo stays in the temp folder and
                                    // is deleted with it.
                                    List<sj_xx_xsxx> xsxxModel = bSjxxxsxx.GetModelFilter(yhid, " and bjid='" + bjid?.Replace("'", "''") + "' and xm='" + xsxm.Replace("'", "''") + "' and xh='" + xsxh.Replace("'", "''") + "'");
                                    if (xsxxModel.Count > 0)
                                    {
                                        // When several students match, the first one returned is
                                        // used.
                                        sj_xx_xsxx xsmx = xsxxModel[0];
                                        //移动到特征人脸目录下(以用户和学生标识命名)，已存在则覆盖
                                        File.Move(picfullpath, Path.Combine(FaceDir, xsmx.yhid + "_" + xsmx.xsid + picext), true);
                                        sj_files_url model = new sj_files_url();
                                        model.yhid = yhid;
                                        // The new file row gets its id from
                                        // Tools.GetTableid(dwid). That id is excluded from the
                                        // cleanup delete below.
                                        model.fileid = Tools.GetTableid(dwid);
                                        model.dwid = dwid;
                                        model.zt = 0;
                                        model.last_modified = DateTime.Now;
                                        model.dyb = "sj_xx_xsxx";
                                        model.dybid = xsmx.xsid;
                                        model.filetype = picext;
                                        model.filename = picfullname;

                                        // Sizes of 1 MiB or more use Mb, of 1 KiB or more Kb, and
                                        // smaller ones B. For example, 1,572,864 bytes gives
                                        // "1.50Mb", 2048 gives "2.00Kb" and 500 gives "500.00B".
                                        decimal filesize = item.Length >= 1024 * 1024 ? (decimal)item.Length / (1024 * 1024) : (item.Length >= 1024 ? (decimal)item.Length / (1024) : item.Length);
                                        string filedw = item.Length >= 1024 * 1024 ? "Mb" : (item.Length >= 1024 ? "Kb" : "B");
                                        string fsize = filesize.ToString("0.00") + filedw;
                                        model.filesize = fsize;
                                        // This path matches the name used by File.Move above, with
                                        // forward slashes, which the face batch and background
                                        // task resolve later.
                                        model.fileurl = "files/XSXX/" + xsmx.yhid + "_" + xsmx.xsid + picext;
                                        model.last_modified = DateTime.Now;

                                        sqlList.Add(bSjfilesurl.AddSql(model));
                                        // The rlcj flag is set once. Students already flagged get
                                        // no update statement.
                                        if (!xsmx.rlcj)
                                        {
                                            xsmx.rlcj = true;
                                            xsmx.last_modified = DateTime.Now;
                                            sqlList.Add(bSjxxxsxx.UpdateSql(xsmx));
                                        }
                                        //删除多余图片
                                        sqlList.Add("delete " + ConfigSetting._EDU + ".dbo.sj_files_url where yhid='" + model.yhid?.Replace("'", "''") + "' and dyb='sj_xx_xsxx' and dybid='" + model.dybid + "' and fileid<>'" + model.fileid + "'");
                                        // The insert, the optional student update and the removal
                                        // of the student's older sj_files_url rows run together,
                                        // leaving one file row per student.
                                        DbHelper.ExecuteSqlTran(sqlList);
                                    }
                                }
                                catch (Exception)
                                {
                                    //忽略错误，直接跳过不响应
                                }
                            }
                            //删除ZIP包及本次解压目录
                            if (File.Exists(HomeZipPath)) File.Delete(HomeZipPath);
                            // The extraction folder is removed with everything left in it,
                            // including unmatched photos.
                            Directory.Delete(HomeZipTempDir, true);
                            #region 后台开始制作模型
                            // Faces are registered in a task that is started but not awaited. The
                            // response returns at once, and the work continues after it.
                            Task task = new Task(() =>
                            {
                                // This repeats facePlState's modelCreate for the uploaded bjid
                                // only, picking up students whose photos were just recorded and
                                // who have no pid yet.
                                DataTable dt = DbHelper.Query("select * from " + ConfigSetting._EDU + ".dbo.vw_xx_xsxx where 1=1 and bjid='" + bjid?.Replace("'", "''") + "' and pid is null and fdid is not null and fileurl is not null order by njid,bjid,xh asc").Tables[0];
                                foreach (DataRow dr in dt.Rows)
                                {
                                    try
                                    {
                                        sj_xx_xsxx xsmodel = bSjxxxsxx.GetModel(yhid, dr["xsid"].ToString());
                                        if (xsmodel != null && string.IsNullOrEmpty(xsmodel.pid) && !string.IsNullOrEmpty(dr["fileurl"].ToString()))
                                        {
                                            dm_xx_njxx nj = bDmxxnjxx.GetModel(yhid, xsmodel.njid);
                                            // Paths resolve against the directory captured before
                                            // the task started.
                                            if (File.Exists(Path.Combine(currentDir, dr["fileurl"].ToString().Replace('/', Path.DirectorySeparatorChar))))
                                            {
                                                // A non-empty id from ISAPI.xsFaceAdd is stored as
                                                // pid. Failures of any kind are swallowed per
                                                // student.
                                                string picid = ISAPI.xsFaceAdd(xsmodel.yhid, nj.mid, xsmodel.fdid, dr["fileurl"].ToString(), xsmodel.xsid);
                                                if (!string.IsNullOrEmpty(picid))
                                                {
                                                    xsmodel.pid = picid;
                                                    bSjxxxsxx.Update(xsmodel);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            });
                            task.Start();
                            #endregion

                        }).GetAwaiter().GetResult();
                        _p.code = StatusCode._ok;
                        // Success here means the upload was received and unpacked. Face
                        // registration may still be running or may fail without being reported.
                        _p.msg = "上传完成，已转入后台处理";
                    }
                }
                catch (Exception err)
                {
                    // Errors from the upload callback, extraction or file handling arrive here.
                    // Per-photo errors never do, since they are swallowed inside the loop.
                    _p.msg = err.Message.ToString();
                }
            }
            catch (Exception err)
            {
                _p.msg = err.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        #endregion
    }
}
