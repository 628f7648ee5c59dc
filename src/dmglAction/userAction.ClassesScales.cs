/*
 * Request handlers for classes under a grade (班级) and for rating scales (量表), with their items and
 * per-item scoring entries. Each handler parses _p.bodyinfo as JSON and usually runs
 * CheckOperator.AppCheckOperator for the object code dm_xx_bjxx or dm_lb. It then reads or writes
 * rows through the CoreDLL data classes, fills _p.code, _p.msg and _p.result, and returns
 * Tools.HttpBackObj(_p). The save handlers share one pattern: GetModel by id, a new model with a
 * fresh id when none is found, body fields copied over, validation, then Add or Update. Deletes
 * set zt=1 instead of removing the row, and any exception, a refused permission included, ends in
 * the catch with its message as _p.msg.
 */
using System;
using AuthHelper;
using CoreModels;
namespace dmglAction
{
    public partial class userAction
    {
        /// <summary>
        /// 自定义班级添加
        /// </summary>
        /// <returns></returns>
        public string bjxxSave()
        {
            // A failure inside the try, the permission check included, reaches the caller only as
            // _p.msg, because the catch sets no _p.code.
            try
            {
                // The body must be a JSON object; if it is not, JObject.Parse throws and the parse
                // error becomes the reply message.
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                string njid = objInfo["njid"] == null ? string.Empty : objInfo["njid"].ToString();
                // An empty or missing bjid marks a new class, so the operator check below asks for
                // the add action, and any other bjid asks for edit. A non-empty bjid that matches
                // no row is still checked as edit and then takes the new-class path.
                string bjid = objInfo["bjid"] == null ? string.Empty : objInfo["bjid"].ToString();
                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_xx_bjxx", string.IsNullOrEmpty(bjid) ? "add" : "edit");
                // The grade must exist before anything else. GetModel matches the given values to
                // the table's key columns in order, compares any further key with the empty
                // string, and does not filter on zt.
                dm_xx_njxx njModel = CoreDLL.bDmxxnjxx.GetModel(Czy.yhid, njid);
                if (njModel != null)
                {
                    bool addbool = false;
                    // GetModel returns null where no row matches, and that null alone decides
                    // between insert and update through addbool.
                    dm_xx_bjxx Model = CoreDLL.bDmxxbjxx.GetModel(Czy.yhid, bjid);
                    if (Model == null)
                    {
                        // These fields are set only on creation: the tenant, a new id from
                        // Tools.GetTableid for the operator's enterprise, enabled (ty=false) and
                        // live (zt=0), and the enterprise and creator. An update keeps the stored
                        // values.
                        Model = new dm_xx_bjxx();
                        Model.yhid = Czy.yhid;
                        Model.bjid = OtherHelper.Tools.GetTableid(Czy.dwid);
                        Model.njid = njModel.njid;//所属年级
                        Model.ty = false;
                        Model.zt = 0;
                        Model.dwid = Czy.dwid;
                        Model.cjrq = DateTime.Now;//创建日期
                        Model.cjr = Czy.xm;//创建人
                        Model.cjrid = Czy.ryid;//创建人
                        addbool = true;
                    }
                    // A missing bj becomes the DefaultValueForInt sentinel, which the chain below
                    // rejects; the string fields fall back to the empty string so that the empty
                    // checks catch them.
                    Model.bj = objInfo["bj"] == null ? OtherHelper.DefaultValue.DefaultValueForInt : Convert.ToInt32(objInfo["bj"]);
                    Model.bjmc = objInfo["bjmc"] == null ? string.Empty : Convert.ToString(objInfo["bjmc"]);
                    Model.bjlx = objInfo["bjlx"] == null ? string.Empty : Convert.ToString(objInfo["bjlx"]);
                    Model.bzrid = objInfo["bzrid"] == null ? string.Empty : Convert.ToString(objInfo["bzrid"]);
                    // The head teacher's name comes from the person row for bzrid. When no person
                    // matches, bzr keeps its earlier value: the stored name on an update, unset on
                    // a new class.
                    CoreModels.dm_dw_rydm zzModel = CoreDLL.bDmdwrydm.GetModel(Czy.yhid, Model.bzrid);
                    if (zzModel != null)
                    {
                        Model.bzr = zzModel.xm;//班主任
                    }
                    // The deputy is looked up the same way, but fbzrid is optional because the
                    // checks below never test it.
                    Model.fbzrid = objInfo["fbzrid"] == null ? string.Empty : Convert.ToString(objInfo["fbzrid"]);
                    zzModel = CoreDLL.bDmdwrydm.GetModel(Czy.yhid, Model.fbzrid);
                    if (zzModel != null)
                    {
                        Model.fbzr = zzModel.xm;//副班主任
                    }
                    Model.bjsm = objInfo["bjsm"] == null ? string.Empty : Convert.ToString(objInfo["bjsm"]);
                    Model.bz = objInfo["bz"] == null ? string.Empty : Convert.ToString(objInfo["bz"]);
                    Model.last_modified = DateTime.Now;
                    // The checks form an else-if chain, so only the first failure is reported, in
                    // this order: name, bj, bjlx, head teacher id, then duplicates.
                    if (string.IsNullOrEmpty(Model.bjmc))
                    {
                        _p.msg = "年级名称不能为空";

                    }
                    else if (Model.bj == OtherHelper.DefaultValue.DefaultValueForInt)
                    {
                        _p.msg = "年级不能为空";

                    }
                    else if (string.IsNullOrEmpty(Model.bjlx))
                    {
                        _p.msg = "年级类型不能为空";
                    }
                    else if (string.IsNullOrEmpty(Model.bzrid))
                    {
                        _p.msg = "年级组长不能为空";
                    }
                    else if (CoreDLL.bDmxxbjxx.GetModelFilter(Model.yhid, " and bjlx='" + SqlText(Model.bjlx) + "' and bj='" + Model.bj + "' and bjid<>'" + SqlText(Model.bjid) + "' and njid='" + SqlText(Model.njid) + "'").Count > 0)
                    {
                        // A duplicate is another live class of the tenant with the same bjlx, bj
                        // and njid, and excluding the class's own bjid lets an update keep its
                        // values. For example, saving bj=2, bjlx='A' in a grade that already holds
                        // another class with bj=2, bjlx='A' stops here.
                        _p.msg = "当前班级已存在";

                    }
                    else
                    {
                        // Add inserts every model property as a column. Update rewrites every
                        // non-key column from the model, so a field the body omits is written as
                        // the empty string chosen above.
                        if (addbool)
                        {
                            CoreDLL.bDmxxbjxx.Add(Model);
                        }
                        else
                        {
                            CoreDLL.bDmxxbjxx.Update(Model);
                        }
                        _p.code = OtherHelper.StatusCode._ok;
                        _p.msg = "数据提交完成";
                        // The reply is the saved model plus key/title/value/label, the same node
                        // shape that the aliases in bjxxlist produce.
                        ObjResult = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Model));
                        ObjResult.Add("key", Model.bjid);
                        ObjResult.Add("title", Model.bjmc);
                        ObjResult.Add("value", Model.bjid);
                        ObjResult.Add("label", Model.bjmc);
                        _p.result = ObjResult;
                    }

                }
                else
                {
                    // This branch is reached when njid is missing or names no grade of the tenant,
                    // and nothing is written.
                    _p.msg = "无效的年级信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            // The reply is built from _p on every path, including after the catch.
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 自定义班级状态变更
        /// </summary>
        /// <returns></returns>
        public string bjxxState()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                string njid = objInfo["njid"] == null ? string.Empty : objInfo["njid"].ToString();
                string bjid = objInfo["bjid"] == null ? string.Empty : objInfo["bjid"].ToString();
                // type picks the action: ty toggles enabled, delete marks the class zt=1, and hb
                // merges other classes into this one. Any other value does nothing and leaves _p
                // as it was. The check below asks for delete only for delete, and for edit in
                // every other case, merges included.
                string type = objInfo["type"] == null ? string.Empty : objInfo["type"].ToString();
                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_xx_bjxx", type == "delete" ? type : "edit");
                // The grade is required for every action, although only the merge uses it, for its
                // name in ty_sm.
                dm_xx_njxx njModel = CoreDLL.bDmxxnjxx.GetModel(Czy.yhid, njid);
                if (njModel != null)
                {
                    dm_xx_bjxx Model = CoreDLL.bDmxxbjxx.GetModel(Czy.yhid, bjid);
                    if (Model != null)
                    {
                        switch (type)
                        {
                            case "ty":
                                // The same call enables a disabled class and disables an enabled
                                // one, and the reply carries the model with its new ty.
                                Model.ty = !Model.ty;
                                Model.last_modified = DateTime.Now;
                                CoreDLL.bDmxxbjxx.Update(Model);
                                _p.code = OtherHelper.StatusCode._ok;
                                _p.msg = "数据状态变更完成";
                                _p.result = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Model));
                                break;
                            case "delete":
                                // The row stays with zt=1, so it drops out of bjxxlist and out of
                                // the duplicate check in bjxxSave; the reply has no result.
                                Model.zt = 1;
                                Model.last_modified = DateTime.Now;
                                CoreDLL.bDmxxbjxx.Update(Model);
                                _p.code = OtherHelper.StatusCode._ok;
                                _p.msg = "数据删除变更完成";
                                break;
                            case "hb":
                                // Statements are collected first and passed to ExecuteSqlTran,
                                // which runs them in one transaction. The merged classes and their
                                // students change together or not at all.
                                System.Collections.ArrayList al = new System.Collections.ArrayList();
                                // otherbjid holds a JSON array of class ids. Its token is turned
                                // back into JSON text and deserialized as string[], and ids that
                                // match no class are skipped.
                                foreach (string item in Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(objInfo["otherbjid"] != null ? objInfo["otherbjid"].ToString() : string.Empty))
                                {
                                    dm_xx_bjxx bModel = CoreDLL.bDmxxbjxx.GetModel(Czy.yhid, item);
                                    if (bModel != null)
                                    {
                                        // Each merged class is disabled rather than deleted, and
                                        // ty_sm records the grade name and the target class name
                                        // it went into. For example, grade 初一 and target class 一班
                                        // give 班级合并到初一一班.
                                        bModel.ty = true;
                                        bModel.ty_sm = "班级合并到" + njModel.njmc + Model.bjmc;
                                        al.Add(CoreDLL.bDmxxbjxx.UpdateSql(bModel));
                                        // Students move to the target. The live sj_xx_xsxx rows
                                        // whose tenant and enterprise match the target class, and
                                        // whose grade and class match the merged one, get the
                                        // target's bjid; their njid is left as it was.
                                        al.Add(@"update "+DBCore.ConfigSetting._EDU+ ".dbo.sj_xx_xsxx set bjid='" + SqlText(Model.bjid) + @"' where zt=0 and yhid='" + SqlText(Model.yhid) + "' and dwid='" + SqlText(Model.dwid)
                                            + "' and njid='" + SqlText(bModel.njid) + "' and bjid='" + SqlText(bModel.bjid) + "'");
                                    }
                                }
                                // When no id matched a class there is nothing to run, and the
                                // reply says so without a code.
                                if (al.Count > 0)
                                {
                                    DBCore.DbHelper.ExecuteSqlTran(al);
                                    _p.code = OtherHelper.StatusCode._ok;
                                    _p.msg = "班级合并完成";
                                }
                                else
                                {
                                    _p.msg = "没有需要执行的数据";
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        _p.msg = "无效的班级信息";
                    }

                }
                else
                {
                    _p.msg = "无效的年级信息";
                }

            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 自定义班级列表
        /// </summary>
        /// <returns></returns>
        public string bjxxlist()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                // The operator's own enterprise is the default; a non-empty dwid in the body
                // replaces it, and an empty one is ignored.
                string dwid = Czy.dwid;//单位
                if (objInfo["dwid"] != null && !string.IsNullOrEmpty(objInfo["dwid"].ToString()))
                {
                    dwid = objInfo["dwid"].ToString();
                }
                string njid = objInfo["njid"] == null ? string.Empty : objInfo["njid"].ToString();
                // The aliases give each class the key/value/label/title fields of a tree or select
                // node, with rows ordered by bj. A missing njid queries for the empty grade id.
                ArrResult = DBCore.DbHelper.QueryArr("select bjid as [key],bjid as value,bjmc as label,bjmc as title,bjlx from "+DBCore.ConfigSetting._EDU+ ".dbo.dm_xx_bjxx where zt=0 and dwid='" + SqlText(dwid) + "' and njid='" + SqlText(njid) + "' and yhid='" + SqlText(Czy.yhid) + "' order by bj asc");
                _p.code = OtherHelper.StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 量表树状结构获取
        /// </summary>
        /// <returns></returns>
        public string lbTree()
        {
            try
            {
                // The body is parsed although none of its fields are used here, so a body that is
                // not a JSON object still fails the request.
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", "browse");
                // The tree is built with one query per node. Distinct categories (lbfl) are the
                // non-leaf nodes, their scales are leaves under children, each scale's items sit
                // under xmlist and each item's scoring entries under pflist. A tenant with 2
                // categories, 5 scales and 20 items runs 1+2+5+20 = 28 queries.
                ArrResult = DBCore.DbHelper.QueryArr("select distinct lbfl as title,lbfl as [key],convert(bit,0) as isLeaf from " + DBCore.ConfigSetting._EDU + ".dbo.dm_lb where yhid='" + SqlText(Czy.yhid) + "' and zt=0");
                foreach (Newtonsoft.Json.Linq.JObject item in ArrResult)
                {
                    // A category node's key is the lbfl text itself, so it doubles as the filter
                    // for that category's scales.
                    string lbfl = item["key"].ToString();
                    Newtonsoft.Json.Linq.JArray lbs = DBCore.DbHelper.QueryArr("select lbid as [key],lbmc as title,convert(bit,1) as isLeaf,lbfl,lbmc,lbdm,jfsm,pfsm,zysx,zf,ty,ty_sm from " + DBCore.ConfigSetting._EDU + ".dbo.dm_lb where yhid='" + SqlText(Czy.yhid) + "' and lbfl='" + SqlText(lbfl) + "' and zt=0");
                    foreach (Newtonsoft.Json.Linq.JObject lb in lbs)
                    {
                        // xmid is also exposed as key, and the other columns come through
                        // unchanged from *.
                        Newtonsoft.Json.Linq.JArray xms = DBCore.DbHelper.QueryArr("select xmid as [key],* from " + DBCore.ConfigSetting._EDU + ".dbo.dm_lb_xm where yhid='" + SqlText(Czy.yhid) + "' and lbid='" + SqlText(lb["key"].ToString()) + "' and zt=0 order by xh asc");
                        foreach (Newtonsoft.Json.Linq.JObject xm in xms)
                        {
                            Newtonsoft.Json.Linq.JArray pfs = DBCore.DbHelper.QueryArr("select pfxid as [key],* from " + DBCore.ConfigSetting._EDU + ".dbo.dm_lb_xmmx where yhid='" + SqlText(Czy.yhid) + "' and lbid='" + SqlText(lb["key"].ToString()) + "' and xmid='" + SqlText(xm["key"].ToString()) + "' and zt=0 order by xh asc");
                            xm.Add("pflist", pfs);
                        }
                        lb.Add("xmlist", xms);
                    }
                    item.Add("children", lbs);
                }
                _p.code = OtherHelper.StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 获取量表基本信息
        /// </summary>
        /// <returns></returns>
        public string lbInfo()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", "browse");
                string lbid = objInfo["lbid"] == null ? string.Empty : objInfo["lbid"].ToString();
                // The scale is found by its key alone, so a scale with zt=1 still loads. Its items
                // and groups come through GetModelFilter, which adds the tenant and zt=0 and
                // accepts a filter that ends with ORDER BY.
                dm_lb Model = CoreDLL.bDmlb.GetModel(Czy.yhid, lbid);
                if (Model != null)
                {
                    ObjResult = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Model));
                    var xm = CoreDLL.bDmlbxm.GetModelFilter(Model.yhid, " and lbid='" + SqlText(Model.lbid) + "' order by xh asc");
                    Newtonsoft.Json.Linq.JArray xmArr = new Newtonsoft.Json.Linq.JArray();
                    foreach (var item in xm)
                    {
                        Newtonsoft.Json.Linq.JObject xmModel = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(item));
                        // Each item's scoring entries are nested under pflr, ordered by xh, at one
                        // extra query per item.
                        Newtonsoft.Json.Linq.JArray pfArr = Newtonsoft.Json.Linq.JArray.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(CoreDLL.bDmlbxmmx.GetModelFilter(Model.yhid, " and lbid='" + SqlText(Model.lbid) + "' and xmid='" + SqlText(item.xmid) + "' order by xh asc")));
                        xmModel.Add("pflr", pfArr);
                        xmArr.Add(xmModel);
                    }
                    ObjResult.Add("pfxm", xmArr);

                    // The bDmlbxmfz rows for the scale are attached as fzmx, ordered by fz1.
                    Newtonsoft.Json.Linq.JArray fzArr = Newtonsoft.Json.Linq.JArray.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(CoreDLL.bDmlbxmfz.GetModelFilter(Model.yhid, " and lbid='" + SqlText(Model.lbid) + "' order by fz1 asc")));
                    ObjResult.Add("fzmx", fzArr);
                    _p.code = OtherHelper.StatusCode._ok;
                    _p.msg = "数据读取成功";
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = "无效的量表信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 量表基本信息保存
        /// </summary>
        /// <returns></returns>
        public string lbSave()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                // As in bjxxSave, an empty lbid asks the check for add, and a lbid that matches no
                // row leads to an insert.
                string lbid = objInfo["lbid"] == null ? string.Empty : objInfo["lbid"].ToString();
                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", string.IsNullOrEmpty(lbid) ? "add" : "edit");
                dm_lb Model = CoreDLL.bDmlb.GetModel(Czy.yhid, lbid);
                bool addbool = false;
                if (Model == null)
                {
                    Model = new dm_lb();
                    Model.yhid = Czy.yhid;
                    // A new scale takes a fresh id from Tools.GetTableid for the operator's
                    // enterprise, and its enterprise and creator fields are set only here.
                    Model.lbid = OtherHelper.Tools.GetTableid(Czy.dwid);
                    Model.ty = false;
                    Model.dwid = Czy.dwid;
                    Model.zt = 0;
                    Model.cjrq = DateTime.Now;//创建日期
                    Model.cjr = Czy.xm;//创建人
                    Model.cjrid = Czy.ryid;//创建人
                    addbool = true;
                }
                Model.lbfl = objInfo["lbfl"] == null ? string.Empty : Convert.ToString(objInfo["lbfl"]);
                Model.lbmc = objInfo["lbmc"] == null ? string.Empty : Convert.ToString(objInfo["lbmc"]);
                // A missing lbdm is derived from lbmc by Tools.GetChineseSpell. A lbdm sent as an
                // empty string is kept and then rejected below.
                Model.lbdm = objInfo["lbdm"] == null ? OtherHelper.Tools.GetChineseSpell(Model.lbmc, false) : Convert.ToString(objInfo["lbdm"]);
                Model.jfsm = objInfo["jfsm"] == null ? string.Empty : Convert.ToString(objInfo["jfsm"]);
                Model.pfsm = objInfo["pfsm"] == null ? string.Empty : Convert.ToString(objInfo["pfsm"]);
                Model.zysx = objInfo["zysx"] == null ? string.Empty : Convert.ToString(objInfo["zysx"]);
                // zf, the scale's total, falls back to the sentinel so that a missing value can be
                // told from a given one. lbxmSave caps the sum of the item scores at this value.
                Model.zf = objInfo["zf"] == null ? OtherHelper.DefaultValue.DefaultValueForInt : Convert.ToInt32(objInfo["zf"]);
                Model.bz = objInfo["bz"] == null ? string.Empty : Convert.ToString(objInfo["bz"]);
                Model.last_modified = DateTime.Now;
                // Unlike bjxxSave, every failed check appends its message, so one reply lists
                // every problem; an empty builder means the model is valid.
                System.Text.StringBuilder jystr = new System.Text.StringBuilder();
                if (string.IsNullOrEmpty(Model.lbdm))
                {
                    jystr.Append("量表代码不能为空!");
                }
                if (string.IsNullOrEmpty(Model.lbfl))
                {
                    jystr.Append("量表分类不能为空!");
                }
                if (string.IsNullOrEmpty(Model.lbmc))
                {
                    jystr.Append("量表名称不能为空!");
                }
                if (Model.zf == OtherHelper.DefaultValue.DefaultValueForInt)
                {
                    jystr.Append("量表总分不能为空!");
                }
                if (string.IsNullOrEmpty(jystr.ToString()))
                {
                    if (addbool)
                    {
                        CoreDLL.bDmlb.Add(Model);
                    }
                    else
                    {
                        CoreDLL.bDmlb.Update(Model);
                    }
                    ObjResult = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Model));
                    _p.code = OtherHelper.StatusCode._ok;
                    _p.msg = "数据提交成功";
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = jystr.ToString();
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 量表状态变更
        /// </summary>
        /// <returns></returns>
        public string lbState()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                string lbid = objInfo["lbid"] == null ? string.Empty : objInfo["lbid"].ToString();
                // delete asks for the delete right and any other type for edit; only ty and delete
                // act, and any other type leaves _p as it was.
                string type = objInfo["type"] == null ? string.Empty : objInfo["type"].ToString();

                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", type == "delete" ? type : "edit");
                dm_lb Model = CoreDLL.bDmlb.GetModel(Czy.yhid, lbid);
                if (Model != null)
                {
                    switch (type)
                    {
                        case "ty":
                            // This toggles the enabled state; unlike lbxmState, no ty_sm is
                            // recorded.
                            Model.ty = !Model.ty;
                            Model.last_modified = DateTime.Now;
                            CoreDLL.bDmlb.Update(Model);
                            _p.code = OtherHelper.StatusCode._ok;
                            _p.msg = "状态变更完成";
                            _p.result = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Model));
                            break;
                        case "delete":
                            // After this soft delete lbTree and lblist skip the row, but GetModel
                            // by lbid still finds it.
                            Model.zt = 1;
                            Model.last_modified = DateTime.Now;
                            CoreDLL.bDmlb.Update(Model);
                            _p.code = OtherHelper.StatusCode._ok;
                            _p.msg = "量表删除完成";
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    _p.msg = "无效的量表信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 量表列表
        /// </summary>
        /// <returns></returns>
        public string lblist()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                System.Text.StringBuilder jystr = new System.Text.StringBuilder();
                // The category filter is added only for a non-empty lbfl. An empty or missing one
                // lists every live scale of the tenant, ordered by category and then by name.
                if (objInfo["lbfl"] != null && !string.IsNullOrEmpty(objInfo["lbfl"].ToString()))
                {
                    jystr.Append(" and lbfl='" + SqlText(objInfo["lbfl"].ToString()) + "'");
                }
                
                ArrResult = DBCore.DbHelper.QueryArr("select * from "+DBCore.ConfigSetting._EDU+ ".dbo.dm_lb where yhid='" + SqlText(Czy.yhid) + "' " + jystr.ToString() + " and zt=0 order by lbfl,lbmc asc");
                _p.code = OtherHelper.StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 量表评分项保存
        /// </summary>
        /// <returns></returns>
        public string lbxmSave()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                string lbid = objInfo["lbid"] == null ? string.Empty : objInfo["lbid"].ToString();
                // lbid names the parent scale and xmid the item; an empty xmid means a new item
                // and asks the check for add.
                string xmid = objInfo["xmid"] == null ? string.Empty : objInfo["xmid"].ToString();
                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", string.IsNullOrEmpty(xmid) ? "add" : "edit");
                dm_lb lbModel = CoreDLL.bDmlb.GetModel(Czy.yhid, lbid);
                if (lbModel != null)
                {
                    // The item is found by its key alone, and on an update its stored lbid is kept
                    // even when the body names another scale.
                    dm_lb_xm Model = CoreDLL.bDmlbxm.GetModel(Czy.yhid, xmid);
                    bool addbool = false;
                    if (Model == null)
                    {
                        Model = new dm_lb_xm();
                        Model.yhid = Czy.yhid;
                        Model.lbid = lbModel.lbid;
                        Model.xmid = OtherHelper.Tools.GetTableid(Czy.dwid);
                        Model.ty = false;
                        Model.zt = 0;
                        addbool = true;
                    }
                    // xh defaults to 1 when absent, so the sequence check below fails only when
                    // the body sends the sentinel value itself.
                    Model.xh = objInfo["xh"] == null ? 1 : Convert.ToInt32(objInfo["xh"]);
                    Model.xmmc = objInfo["xmmc"] == null ? string.Empty : Convert.ToString(objInfo["xmmc"]);
                    Model.xmlx = objInfo["xmlx"] == null ? string.Empty : Convert.ToString(objInfo["xmlx"]);
                    Model.zdxm = objInfo["zdxm"] == null ? false : Convert.ToBoolean(objInfo["zdxm"]);
                    Model.xmfz = objInfo["xmfz"] == null ? OtherHelper.DefaultValue.DefaultValueForInt : Convert.ToInt32(objInfo["xmfz"]);
                    Model.bz = objInfo["bz"] == null ? string.Empty : Convert.ToString(objInfo["bz"]);
                    Model.last_modified = DateTime.Now;
                    System.Text.StringBuilder jystr = new System.Text.StringBuilder();
                    if (Model.xh == OtherHelper.DefaultValue.DefaultValueForInt)
                    {
                        jystr.Append("序号不能为空!");
                    }
                    if (string.IsNullOrEmpty(Model.xmlx))
                    {
                        jystr.Append("项目类型不能为空!");
                    }
                    if (string.IsNullOrEmpty(Model.xmmc))
                    {
                        jystr.Append("项目名称不能为空!");
                    }
                    if (Model.xmfz == OtherHelper.DefaultValue.DefaultValueForInt)
                    {
                        jystr.Append("项目分值不能为空!");
                    }
                    // sum(xmfz) covers the scale's other live items; excluding this item by xmid
                    // keeps an edit from counting its old score. Items with ty set still count,
                    // since only zt=0 is filtered. With no other items the sum is NULL, GetSingle
                    // returns null, and the next line treats it as 0.
                    var obj= DBCore.DbHelper.GetSingle("select sum(xmfz) from "+DBCore.ConfigSetting._EDU+ ".dbo.dm_lb_xm where yhid='" + SqlText(Model.yhid) + "' and lbid='" + SqlText(Model.lbid) + "' and zt=0 and xmid<>'" + SqlText(Model.xmid) + "'");
                    // The cap allows equality. With zf=100 and other items at 30 and 50, xmfz=20
                    // passes (total 100) and xmfz=25 fails (total 105).
                    if ((obj!=null? Convert.ToInt32(obj):0) + Model.xmfz > lbModel.zf)
                    {
                        jystr.Append("项目合计分值已超过总分!");
                    }
                    if (string.IsNullOrEmpty(jystr.ToString()))
                    {
                        if (addbool)
                        {
                            CoreDLL.bDmlbxm.Add(Model);
                        }
                        else
                        {
                            CoreDLL.bDmlbxm.Update(Model);
                        }
                        ObjResult = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Model));
                        _p.code = OtherHelper.StatusCode._ok;
                        _p.msg = "数据提交成功";
                        _p.result = ObjResult;
                    }
                    else
                    {
                        _p.msg = jystr.ToString();
                    }
                }
                else
                {
                    _p.msg = "无效的量表信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 量表评分项状态变更/删除
        /// </summary>
        /// <returns></returns>
        public string lbxmState()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                string lbid = objInfo["lbid"] == null ? string.Empty : objInfo["lbid"].ToString();
                string xmid = objInfo["xmid"] == null ? string.Empty : objInfo["xmid"].ToString();
                
                // type decides the action as in lbState: delete needs the delete right, and the
                // other types need edit.
                string type = objInfo["type"] == null ? string.Empty : objInfo["type"].ToString();

                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", type == "delete" ? type : "edit");
                dm_lb lbModel = CoreDLL.bDmlb.GetModel(Czy.yhid, lbid);
                if (lbModel != null)
                {
                    // Both the scale and the item must exist before either action runs.
                    dm_lb_xm Model = CoreDLL.bDmlbxm.GetModel(Czy.yhid, xmid);
                    if (Model != null)
                    {
                        switch (type)
                        {
                            case "ty":
                                Model.ty = !Model.ty;
                                // ty_sm is written on every toggle, whether the item is being
                                // disabled or enabled; without one in the body it becomes 手动停用.
                                Model.ty_sm = objInfo["ty_sm"] == null ? "手动停用" : objInfo["ty_sm"].ToString();
                                Model.last_modified = DateTime.Now;
                                CoreDLL.bDmlbxm.Update(Model);
                                _p.code = OtherHelper.StatusCode._ok;
                                _p.msg = "状态变更完成";
                                _p.result = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Model));
                                break;
                            case "delete":
                                // After this soft delete the item drops out of lbxmlist and
                                // lbTree, and out of the sum in lbxmSave.
                                Model.zt = 1;
                                Model.last_modified = DateTime.Now;
                                CoreDLL.bDmlbxm.Update(Model);
                                _p.code = OtherHelper.StatusCode._ok;
                                _p.msg = "量表项目删除完成";
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        _p.msg = "无效的量表信息";
                    }
                }
                else
                {
                    _p.msg = "无效的量表信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 量表评分项列表
        /// </summary>
        /// <returns></returns>
        public string lbxmlist()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                string lbid = objInfo["lbid"] == null ? string.Empty : objInfo["lbid"].ToString();
                
                // This lists every live item of the scale by xh, disabled ones included; an
                // unknown or missing lbid gives an empty list.
                ArrResult = DBCore.DbHelper.QueryArr("select * from "+DBCore.ConfigSetting._EDU+ ".dbo.dm_lb_xm where yhid='" + SqlText(Czy.yhid) + "' and lbid='" + SqlText(lbid) + "' and zt=0 order by xh asc");
                _p.code = OtherHelper.StatusCode._ok;
                _p.msg = "数据读取成功";
                _p.result = ArrResult;
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
        
        /// <summary>
        /// 量表评分项目详细项保存
        /// </summary>
        /// <returns></returns>
        public string lbxmmxSave()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject objInfo = Newtonsoft.Json.Linq.JObject.Parse(_p.bodyinfo);
                string lbid = objInfo["lbid"] == null ? string.Empty : objInfo["lbid"].ToString();
                string xmid = objInfo["xmid"] == null ? string.Empty : objInfo["xmid"].ToString();
                // pfxid identifies the scoring entry; an empty one means a new entry and asks the
                // check for add.
                string pfxid = objInfo["pfxid"] == null ? string.Empty : objInfo["pfxid"].ToString();
                //验证权限
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_lb", string.IsNullOrEmpty(pfxid) ? "add" : "edit");
                dm_lb lbModel = CoreDLL.bDmlb.GetModel(Czy.yhid, lbid);
                dm_lb_xm lbxmModel = CoreDLL.bDmlbxm.GetModel(Czy.yhid, xmid);
                // The entry needs both its scale and its item. A new entry takes lbid and xmid
                // from them, while an existing one keeps its stored ids.
                if (lbModel != null && lbxmModel != null)
                {
                    dm_lb_xmmx Model = CoreDLL.bDmlbxmmx.GetModel(Czy.yhid, pfxid);
                    bool addbool = false;
                    if (Model == null)
                    {
                        Model = new dm_lb_xmmx();
                        Model.yhid = Czy.yhid;
                        Model.lbid = lbModel.lbid;
                        Model.xmid = lbxmModel.xmid;
                        Model.pfxid = OtherHelper.Tools.GetTableid(Czy.dwid);

                        Model.zt = 0;
                        addbool = true;
                    }
                    // xh defaults to 1 as in lbxmSave; qz and bz are optional and never validated.
                    Model.xh = objInfo["xh"] == null ? 1 : Convert.ToInt32(objInfo["xh"]);
                    Model.qz = objInfo["qz"] == null ? string.Empty : Convert.ToString(objInfo["qz"]);
                    Model.pfsm = objInfo["pfsm"] == null ? string.Empty : Convert.ToString(objInfo["pfsm"]);
                    Model.fz = objInfo["fz"] == null ? OtherHelper.DefaultValue.DefaultValueForInt : Convert.ToInt32(objInfo["fz"]);
                    Model.bz = objInfo["bz"] == null ? string.Empty : Convert.ToString(objInfo["bz"]);
                    Model.last_modified = DateTime.Now;
                    System.Text.StringBuilder jystr = new System.Text.StringBuilder();
                    if (Model.xh == OtherHelper.DefaultValue.DefaultValueForInt)
                    {
                        jystr.Append("序号不能为空!");
                    }
                    if (Model.fz == OtherHelper.DefaultValue.DefaultValueForInt)
                    {
                        jystr.Append("分值不能为空!");
                    }
                    if (string.IsNullOrEmpty(Model.pfsm))
                    {
                        jystr.Append("评分项不能为空!");
                    }
                    // Each entry is checked alone against its item's score, not summed with the
                    // other entries. With xmfz=10, fz=10 passes and fz=12 fails.
                    if (Model.fz > lbxmModel.xmfz)
                    {
                        jystr.Append("分值不能超过该项的总分值!");
                    }
                    if (string.IsNullOrEmpty(jystr.ToString()))
                    {
                        if (addbool)
                        {
                            CoreDLL.bDmlbxmmx.Add(Model);
                        }
                        else
                        {
                            CoreDLL.bDmlbxmmx.Update(Model);
                        }
                        ObjResult = Newtonsoft.Json.Linq.JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Model));
                        _p.code = OtherHelper.StatusCode._ok;
                        _p.msg = "数据提交成功";
                        _p.result = ObjResult;
                    }
                    else
                    {
                        _p.msg = jystr.ToString();
                    }
                }
                else
                {
                    _p.msg = "无效的量表或项目信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return OtherHelper.Tools.HttpBackObj(_p);
        }
    }
}
