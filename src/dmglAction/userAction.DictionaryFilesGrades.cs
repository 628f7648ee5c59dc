/*
 * Serves request handlers for three areas: data-dictionary items, attachment files, and grade and
 * class records. Most instance methods parse _p.bodyinfo as JSON and record a validation failure
 * by writing text to _p.msg. Several methods write to the database only while _p.msg is still
 * empty, then set StatusCode._ok and return Tools.HttpBackObj(_p); caught exceptions put their
 * message into _p.msg. FileUpload is static and reads its inputs from the request query string,
 * and FileUploadSave writes the file to disk and then calls back to persist the record. Grade
 * saving and deletion also call ISAPI library operations and batch their SQL through
 * DbHelper.ExecuteSqlTran.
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
using System.IO;
using System.Threading.Tasks;

namespace dmglAction
{
    public partial class userAction
    {
        #region 数据字典
        /// <summary>
        /// 字典子项增加
        /// </summary>
        /// <returns></returns>
        public string sjzdLbSave()
        {
            // Creates a new dictionary item when zdlbid matches no record, and otherwise edits the
            // existing one. In the edit case only mc and last_modified change, because every other
            // field is set only in the creation branch.
            try
            {
                // The permission check runs before the body is parsed and before any lookup.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_sjzd", "permit");
                JObject RequestObj = JObject.Parse(_p.bodyinfo);
                bool isadd = false;
                // Missing keys become empty strings, so GetModel is then called with an empty id
                // rather than null.
                string zdlbid = RequestObj["zdlbid"] != null ? RequestObj["zdlbid"].ToString() : "";
                string zdlbidf = RequestObj["zdlbid_f"] != null ? RequestObj["zdlbid_f"].ToString() : "";
                string yyid = RequestObj["yyid"] != null ? RequestObj["yyid"].ToString() : "";
                CoreModels.dm_sjzd_lb model = bDmsjzdlb.GetModel(Czy.yhid, zdlbid);
                CoreModels.dm_sjzd_lb fmodel = bDmsjzdlb.GetModel(Czy.yhid, zdlbidf);
                // A null model means the item is new. Its id is derived from its siblings under
                // the same parent, not taken from the request.
                if (model == null)
                {
                    isadd = true;
                    //查询同模块下同父级下的字典id
                    string fzdlbid = fmodel == null ? "-1" : fmodel.zdlbid;
                    model = new CoreModels.dm_sjzd_lb();
                    model.yhid = Czy.yhid;
                    // Finds the highest active (zt=0) sibling id under the same parent and yhid.
                    // The bigint conversion sorts numerically, so "1001010" ranks above "1001009",
                    // which a text sort would not guarantee.
                    object maxid = DbHelper.GetSingle("select top 1 zdlbid from " + ConfigSetting._US + ".dbo.dm_sjzd_lb where zdlbid_f='" + fzdlbid + "' and yhid='" + Czy.yhid + "' and zt=0 order by convert(bigint,zdlbid) desc");
                    if (maxid != null)
                    {
                        // The next id is the highest sibling plus one; for example, a highest
                        // sibling of 1001009 gives 1001010. Convert.ToInt64 requires sibling ids
                        // to be numeric.
                        long newid = Convert.ToInt64(maxid);
                        newid++;
                        model.zdlbid = newid.ToString();
                    }
                    else
                    {
                        // The first child takes the parent id plus "001"; for example, parent 1001
                        // gives 1001001. A first top-level item uses the request yyid plus "001",
                        // so yyid 05 gives 05001.
                        model.zdlbid = fmodel == null ? yyid + "001" : fmodel.zdlbid + "001";
                    }
                    // A child inherits yyid from its parent, and the request yyid is then ignored.
                    model.yyid = fmodel == null ? yyid : fmodel.yyid;
                    // The yyid is looked up under the fixed key "000000". If nothing is found,
                    // yymc falls back to the parent's yymc, or to an empty string at the top
                    // level.
                    CoreModels.bz_yydm yydm = bBzyydm.GetModel("000000", model.yyid);
                    if (yydm != null)
                    {
                        model.yymc = yydm.yymc;
                    }
                    else
                    {
                        model.yymc = fmodel == null ? string.Empty : fmodel.yymc;
                    }
                    model.zdlbid_f = fzdlbid;
                    model.zt = 0;
                    model.sd = false;
                    model.ty = false;
                    // New child items get yz true and new top-level items get false; after the
                    // save, the parent's own yz is cleared further down.
                    model.yz = fmodel != null;
                    model.lb = model.zdlbid;
                    model.fzlb = model.zdlbid;
                    // dm is the id with the parent id text removed; for example, 1001003 under
                    // parent 1001 gives 003. Under the "-1" parent the id usually contains no
                    // "-1", so dm keeps the whole id.
                    model.dm = model.zdlbid.Replace(model.zdlbid_f, "");
                    model.bzjb = "zdy";
                }
                // A missing mc becomes an empty string, which the check below rejects.
                model.mc = RequestObj["mc"] == null ? "" : RequestObj["mc"].ToString();
                model.last_modified = DateTime.Now;
                // The else-if chain reports only the first missing field.
                if (string.IsNullOrEmpty(model.mc))
                {
                    _p.msg = "项目名称不能为空";
                }
                else if (string.IsNullOrEmpty(model.yyid))
                {
                    _p.msg = "模块分类不能为空";
                }
                // The duplicate-name check runs even after a failed check above, and its message
                // replaces the earlier one. Excluding the item's own zdlbid lets an item be saved
                // again under its unchanged name.
                if (DbHelper.GetSingle("select zdlbid from " + ConfigSetting._US + ".dbo.dm_sjzd_lb where yyid=@p0 and mc=@p1 and zt=0 and yhid=@p2 and zdlbid<>@p3", model.yyid, model.mc, Czy.yhid, model.zdlbid) != null)
                {
                    _p.msg = "已有相同名称的字典值存在";
                }
                // Nothing is written if any check above left a message.
                if (string.IsNullOrEmpty(_p.msg))
                {
                    if (isadd)
                    {
                        CoreDLL.bDmsjzdlb.Add(model);
                    }
                    else
                    {
                        CoreDLL.bDmsjzdlb.Update(model);
                    }
                    //将父类第默认值改为非默认字段
                    if (fmodel != null && fmodel.yz)
                    {
                        // The parent is updated in a separate call after the child has been added
                        // or updated.
                        fmodel.yz = false;
                        CoreDLL.bDmsjzdlb.Update(fmodel);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交成功";
                    // The dictionary file is regenerated only after a successful save;
                    // DicFileWrite returns before the file is written.
                    DicFileWrite(Czy.yhid, "SJZD_CODE");//重新生成字典文件
                }
            }
            catch (Exception ex)
            {
                // On an exception the ok code is not set by this method, and only the message is
                // returned.
                _p.msg = ex.Message.ToString();
            }

            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Starts a background task that loads the named dictionary and writes it as JSON through
        /// LogWrite.FileCreate under "STORE". The caller does not wait for the task, and exceptions
        /// inside it are not seen by the caller. The XZDQ_CODE file name has no yhid suffix, so it
        /// is one file for every yhid, while SJZD_CODE files are written per yhid as SJZD_CODE_
        /// followed by the yhid. Any other dicName does nothing.
        /// </summary>
        public static void DicFileWrite(string yhid, string dicName)
        {
            Task dicTask = new Task(() =>
            {
                switch (dicName)
                {
                    case "XZDQ_CODE":
                        JArray dqdata = dbll.bBzxzdq.xzdqDataLoad("0", 1, yhid);
                        LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(dqdata), "XZDQ_CODE", ".json");
                        break;
                    case "SJZD_CODE":
                        JArray sjzddata = bDmsjzdlb.sjzdDataLoad(yhid);
                        LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(sjzddata), "SJZD_CODE_" + yhid, ".json");
                        break;
                    default:
                        break;
                }
            });
            dicTask.Start();
        }
        #endregion 数据字典

        #region 附件管理
        /// <summary>
        /// 附件上传
        /// </summary>
        /// <param name="file"></param>
        /// <param name="_hr"></param>
        /// <returns></returns>
        public static string FileUpload(Microsoft.AspNetCore.Http.IFormFile file, Microsoft.AspNetCore.Http.HttpRequest _hr)
        {
            // Being static, this method builds its own defaultParame from the HTTP request. Every
            // input except the file comes from the query string.
            defaultParame _p = new defaultParame();
            _p._hr = _hr;
            try
            {
                // A null or zero-length file is reported without touching the disk or the
                // database.
                if (file == null || file.Length == 0)
                {
                    _p.msg = "没有接收到文件";
                }
                else
                {
                    // When root or folder is absent or empty, they default to "files" and "other".
                    string root = string.IsNullOrEmpty(_p._hr.Query["root"]) ? "files" : (string)_p._hr.Query["root"];
                    string folder = string.IsNullOrEmpty(_p._hr.Query["folder"]) ? "other" : (string)_p._hr.Query["folder"];
                    // The extension includes the dot; for example, "report.pdf" gives ".pdf", and
                    // a name without a dot gives an empty string.
                    string fileType = Path.GetExtension(file.FileName);
                    string fileId = _p._hr.Query["fileid"];
                    string dyb = _p._hr.Query["dyb"];
                    string dybid = _p._hr.Query["dybid"];
                    // For example, "report.pdf" becomes "report"; with no extension the full name
                    // is kept.
                    string fileName = fileType.Length > 0 ? file.FileName.Replace(fileType, "") : file.FileName;
                    string yhid = _p._hr.Query["yhid"];
                    string dwid = _p._hr.Query["dwid"];
                    // If the query fileid matches an existing record, that record is updated in
                    // place. Otherwise a new id comes from Tools.GetTableid(dwid).
                    CoreModels.sj_files_url model = bSjfilesurl.GetModel(yhid, fileId);
                    bool add = false;
                    if (model == null)
                    {
                        model = new CoreModels.sj_files_url();
                        model.yhid = yhid;
                        model.fileid = Tools.GetTableid(dwid);
                        model.dwid = dwid;
                        model.zt = 0;
                        model.last_modified = DateTime.Now;
                        add = true;
                    }
                    model.dyb = dyb;
                    model.dybid = dybid;
                    model.filetype = fileType;
                    model.filename = fileName;
                    // The key is a yyyyMMdd date, an underscore and the name without its
                    // extension. FileUploadSave appends the full original name to this key, so
                    // "a.pdf" is stored as the date, "_a" and then "a.pdf".
                    // GetAwaiter().GetResult() blocks until the save and its callback finish, and
                    // rejections thrown there reach the catch below.
                    FileUploadSave(file, root, DateTime.Now.ToString("yyyyMMdd") + "_" + fileName, folder, fileType, (objdata) =>
                    {
                        // The callback runs only after the file has been written and its stream
                        // closed. It receives a JSON string with "size" and "url".
                        JObject ans = JObject.Parse(objdata);
                        string size = ans["size"].ToString();
                        string url = ans["url"].ToString();
                        model.filesize = size;
                        model.fileurl = url;
                        model.last_modified = DateTime.Now;

                        // Whether to add or update was decided before the file was written, from
                        // the fileid lookup above.
                        if (add)
                        {
                            bSjfilesurl.Add(model);
                        }
                        else
                        {
                            bSjfilesurl.Update(model);
                        }
                        // This extra handling applies only when dyb is sj_xx_xsxx and the
                        // referenced dybid record exists.
                        if (model.dyb == "sj_xx_xsxx")
                        {
                            CoreModels.sj_xx_xsxx xsxx = bSjxxxsxx.GetModel(model.yhid, model.dybid);
                            if (xsxx != null)
                            {
                                // Hard-deletes every other sj_files_url row for the same dybid, so
                                // only this upload remains linked. Files belonging to the removed
                                // rows stay on disk.
                                DbHelper.ExecuteSql("delete " + ConfigSetting._EDU + ".dbo.sj_files_url where yhid='" + model.yhid + "' and dyb='sj_xx_xsxx' and dybid='" + model.dybid + "' and fileid<>'" + model.fileid + "'");
                                if (!xsxx.rlcj)
                                {
                                    xsxx.rlcj = true;
                                }
                                // The record is updated even when rlcj was already true.
                                bSjxxxsxx.Update(xsxx);
                                // The ISAPI call runs in a background task that the response does
                                // not wait for. Its exceptions are swallowed, and pid is stored
                                // only when the grade record has both mid and fdid.
                                Task faceTask = new Task(() =>
                                {
                                    try
                                    {
                                        CoreModels.dm_xx_njxx njmodel = bDmxxnjxx.GetModel(xsxx.yhid, xsxx.njid);
                                        if (njmodel != null && !string.IsNullOrEmpty(njmodel.mid) && !string.IsNullOrEmpty(njmodel.fdid))
                                        {
                                            string pid = ISAPI.xsFaceAdd(xsxx.yhid, njmodel.mid, njmodel.fdid, model.fileurl, xsxx.xsid);
                                            xsxx.pid = pid;
                                            bSjxxxsxx.Update(xsxx);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                });
                                faceTask.Start();
                            }
                        }
                    }).GetAwaiter().GetResult();
                    _p.code = StatusCode._ok;
                    _p.msg = "文件上传成功";
                    // The result is the saved record serialized to JSON, including the generated
                    // fileid and the relative fileurl.
                    _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 附件删除
        /// </summary>
        /// <returns></returns>
        public string FileDelete()
        {
            // Marks the attachment deleted with zt=1 and then removes its file from disk, but only
            // for the unit that uploaded it.
            try
            {
                // A body without fileid makes the ToString call throw; the outer catch then
                // returns the exception message.
                string fileId = JObject.Parse(_p.bodyinfo)["fileid"].ToString();
                CoreModels.sj_files_url model = bSjfilesurl.GetModel(Czy.yhid, fileId);
                if (model != null)
                {
                    // Only the dwid that uploaded the file may delete it.
                    if (model.dwid != Czy.dwid)
                    {
                        _p.msg = "非上传单位不能删除";
                    }
                    else
                    {
                        model.zt = 1;
                        // The row is marked deleted before the file is removed. If the file
                        // deletion throws, the row stays at zt=1 but no ok code is set.
                        bSjfilesurl.Update(model);
                        //删除物理文件
                        try
                        {
                            string fileurl = model.fileurl.Replace(_p._hr.Scheme + "://" + _p._hr.Host.ToString() + "/", "").Replace('/', Path.DirectorySeparatorChar);

                            string FilePath = Path.Combine(fileurl);
                            // A file that is already missing is not treated as an error.
                            if (System.IO.File.Exists(FilePath))
                            {
                                System.IO.File.Delete(FilePath);
                            }
                            _p.code = StatusCode._ok;
                            _p.msg = "数据删除完成";
                        }
                        catch (Exception ex)
                        {
                            _p.msg = ex.Message.ToString();
                        }
                    }
                }
                else
                {
                    _p.msg = "未找到有效的信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Accepts only fifteen listed extensions, compared in lower case. The resolved target path
        /// must fall inside the "files" directory under the current directory. The method then
        /// creates the folder, writes the upload, builds a size string and a relative URL, and
        /// passes both to ac as JSON. Every rejection is thrown as an exception.
        /// </summary>
        private static async Task FileUploadSave(Microsoft.AspNetCore.Http.IFormFile file, string root, string key, string FolderName, string fileNameEx, Action<string> ac)
        {
            string _url = string.Empty;
            string FileSize = "0";
            try
            {
                #region 文件验证
                //后缀验证(不分大小写)
                fileNameEx = fileNameEx?.ToLowerInvariant();
                // A null extension fails this check and is rejected as an illegal file.
                if (fileNameEx == ".png" ||
                    fileNameEx == ".jpg" ||
                    fileNameEx == ".jpeg" ||
                    fileNameEx == ".gif" ||
                    fileNameEx == ".txt" ||
                    fileNameEx == ".pdf" ||
                    fileNameEx == ".docx" ||
                    fileNameEx == ".xlsx" ||
                    fileNameEx == ".mp4" ||
                    fileNameEx == ".mp3" ||
                    fileNameEx == ".wav" ||
                    fileNameEx == ".wma" ||
                    fileNameEx == ".amr" ||
                    fileNameEx == ".zip" ||
                    fileNameEx == ".rar")
                {
                    //文件只能存放在files目录下
                    if (!Path.GetFullPath(Path.Combine(root, FolderName ?? string.Empty, key + file.FileName)).StartsWith(Path.GetFullPath("files") + Path.DirectorySeparatorChar))
                    {
                        throw new Exception("非法文件路径");
                    }
                    // The URL is joined with '/' on every platform, while the disk path below uses
                    // Path.Combine.
                    _url = root + "/";
                    if (!string.IsNullOrEmpty(FolderName))
                    {
                        if (!Directory.Exists(Path.Combine(root, FolderName)))
                        {
                            System.IO.Directory.CreateDirectory(Path.Combine(root, FolderName));
                        }

                        _url = _url + FolderName + "/";
                    }
                    string fileName = key + file.FileName;
                    string FilePath = Path.Combine(Path.Combine(root, FolderName), fileName);
                    // File.Create overwrites any existing file with the same name.
                    using (FileStream stream = System.IO.File.Create(FilePath))
                    {
                        await file.CopyToAsync(stream);
                        // Sizes of at least 1048576 bytes are shown in Mb and sizes of at least
                        // 1024 in Kb; anything smaller is shown in bytes. For example, 1536 bytes
                        // gives "1.50Kb" and 500 bytes gives "500.00B".
                        decimal SizeNum = file.Length >= 1048576 ? (file.Length / 1048576m) : file.Length >= 1024 ? (file.Length / 1024m) : file.Length;
                        string SizeUnit = file.Length >= 1048576 ? "Mb" : file.Length >= 1024 ? "Kb" : "B";
                        FileSize = SizeNum.ToString("0.00") + SizeUnit;
                        _url += fileName;
                    }
                    // ac runs after the using block has closed the stream, so the callback's
                    // database write follows a completed file.
                    if (ac != null)
                    {
                        JObject ans = new JObject();
                        ans.Add("size", FileSize);
                        ans.Add("url", _url);
                        ac(ans.ToString());
                    }
                }
                else
                {
                    throw new Exception("非法文件");
                }
                #endregion 文件验证
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns the type, name and url of attachments linked to a dyb and dybid, limited to the
        /// operator's yhid and dwid.
        /// </summary>
        private JArray fileList(string dyb, string dybid)
        {
            return DbHelper.QueryArr("select filetype,filename,fileurl from " + ConfigSetting._EDU + ".dbo.sj_files_url where yhid='" + Czy.yhid + "' and dwid='" + Czy.dwid + "' and dyb='" + dyb + "' and dybid='" + dybid + "'");
        }
        #endregion 附件管理

        #region 年级班级管理
        /// <summary>
        /// 年级
        /// </summary>
        /// <returns></returns>
        public string njxxTree()
        {
            // Builds a tree with the operator's unit as the first root node, followed by the units
            // from arrcomdwList. Each unit gets its active grades as children, and each grade gets
            // its active classes.
            try
            {
                string sqlwhere = " and syzt=1 ";
                // An empty result from GetDqid_xq leaves the unit list without a region filter.
                // Otherwise units are matched by dqid prefix.
                string dqid = Tools.GetDqid_xq(Czy.czyjb, Czy.dqid);
                if (!string.IsNullOrEmpty(dqid))
                {
                    sqlwhere += " and dqid like '" + dqid + "%'";
                }
                ArrResult=new JArray();
                JObject pobj = new JObject();
                pobj.Add("value", Czy.dwid);
                pobj.Add("label", Czy.dwmc);
                pobj.Add("key", Czy.dwid);
                pobj.Add("title", Czy.dwmc);
                pobj.Add("dwjb", Czy.dwjb);
                pobj.Add("sjlx", "dw");
                ArrResult.Add(pobj);
                // Merge appends the returned units after the operator's own node.
                ArrResult.Merge(bDmdwdm.arrcomdwList(Czy.dwid, Czy.yhid, sqlwhere));

                foreach (JObject node in ArrResult)
                {
                    // One grade query runs per unit, with key and title computed in SQL. The title
                    // is the njlx in brackets followed by njmc.
                    JArray childrens = DbHelper.QueryArr("select *,njid as [key],'['+njlx+']'+njmc as title,'nj' as sjlx from " + ConfigSetting._EDU + ".dbo.dm_xx_njxx where zt=0 and yhid='" + Czy.yhid + "' and dwid='" + node["key"].ToString() + "' order by njlx asc,nj asc");
                    foreach (JObject item in childrens)
                    {
                        // One class query runs per grade. The grade's dwid is available because
                        // the grade query selects every column.
                        JArray bjs = DbHelper.QueryArr("select *,bjid as [key],bjmc as title,'bj' as sjlx from " + ConfigSetting._EDU + ".dbo.dm_xx_bjxx where zt=0 and njid='" + item["key"].ToString() + "' and yhid='" + Czy.yhid + "' and dwid='" + item["dwid"]?.ToString() + "' order by bj asc");
                        item.Add("children", bjs);
                    }
                    node.Add("children", childrens);
                }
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
        /// 年级保存
        /// </summary>
        /// <returns></returns>
        public string njxxSave()
        {
            try
            {
                JObject RequestObj = JObject.Parse(_p.bodyinfo);
                string njid = RequestObj["njid"] == null ? string.Empty : RequestObj["njid"].ToString();
                // The permission action is "add" when no njid is sent and "edit" otherwise. An
                // njid that matches no record still creates a new grade under the "edit" check.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_xx_njxx", string.IsNullOrEmpty(njid) ? "add" : "edit");
                CoreModels.dm_xx_njxx model = bDmxxnjxx.GetModel(Czy.yhid, njid);
                bool add = false;
                if (model == null)
                {
                    model = new CoreModels.dm_xx_njxx();
                    model.yhid = Czy.yhid;
                    model.njid = Tools.GetTableid(Czy.dwid);
                    model.ty = false;
                    model.zt = 0;
                    model.dwid = Czy.dwid;
                    model.cjrq = DateTime.Now;
                    model.cjr = Czy.xm;
                    model.cjrid = Czy.ryid;
                    add = true;
                }
                // A missing nj becomes DefaultValue.DefaultValueForInt, which the validation below
                // treats as empty.
                model.nj = RequestObj["nj"] == null ? DefaultValue.DefaultValueForInt : Convert.ToInt32(RequestObj["nj"]);
                model.njmc = RequestObj["njmc"] == null ? string.Empty : Convert.ToString(RequestObj["njmc"]);
                model.njlx = RequestObj["njlx"] == null ? string.Empty : Convert.ToString(RequestObj["njlx"]);
                model.njzzid = RequestObj["njzzid"] == null ? string.Empty : Convert.ToString(RequestObj["njzzid"]);
                // njzz is refreshed only when the njzzid person is found; otherwise the previous
                // name is kept.
                CoreModels.dm_dw_rydm zzmodel = bDmdwrydm.GetModel(Czy.yhid, model.njzzid);
                if (zzmodel != null)
                {
                    model.njzz = zzmodel.xm;
                }
                model.njsm = RequestObj["njsm"] == null ? string.Empty : Convert.ToString(RequestObj["njsm"]);
                model.bz = RequestObj["bz"] == null ? string.Empty : Convert.ToString(RequestObj["bz"]);
                model.mid = RequestObj["mid"] == null ? string.Empty : Convert.ToString(RequestObj["mid"]);
                model.last_modified = DateTime.Now;
                // The else-if chain reports only the first missing required field.
                if (string.IsNullOrEmpty(model.njmc))
                {
                    _p.msg = "年级名称不能为空";
                }
                else if (model.nj == DefaultValue.DefaultValueForInt)
                {
                    _p.msg = "年级不能为空";
                }
                else if (string.IsNullOrEmpty(model.njlx))
                {
                    _p.msg = "年级类型不能为空";
                }
                else if (string.IsNullOrEmpty(model.njzzid))
                {
                    _p.msg = "年级组长不能为空";
                }
                else if (string.IsNullOrEmpty(model.mid))
                {
                    _p.msg = "年级对应的AI设备不能为空";
                }
                // The device lookup and the duplicate check run even after a failed check above,
                // and each can replace the earlier message.
                CoreModels.dm_mindinfo mindinfo = bDmmindinfo.GetModel(model.yhid, model.mid);
                if (mindinfo == null)
                {
                    _p.msg = "年级对应的AI设备不能存在";
                }
                // A grade is a duplicate when another grade under the same yhid has the same njlx
                // and nj.
                if (bDmxxnjxx.GetModelFilter(model.yhid, " and njlx=@p0 and nj=@p1 and njid<>@p2", model.njlx, model.nj, model.njid).Count > 0)
                {
                    _p.msg = "当前年级已存在";
                }
                if (string.IsNullOrEmpty(_p.msg))
                {
                    //如果入库数据没有fdid，需要把当前所有年级下学生拉入人脸库
                    if (add || string.IsNullOrEmpty(model.fdid))
                    {
                        // mindinfo is non-null here, because a null lookup sets _p.msg above.
                        // FDLibAdd runs before the transaction, and a response without FDID leaves
                        // fdid empty.
                        ArrayList sqlarray = new ArrayList();
                        JObject fdres = ISAPI.FDLibAdd(model.yhid, mindinfo.mid, model.njmc + "人脸库", 1, Czy.dwmc + model.njlx + model.njmc, model.njid, 0, 0);
                        model.fdid = fdres["FDID"] == null ? string.Empty : fdres["FDID"].ToString();
                        if (add)
                        {
                            sqlarray.Add(bDmxxnjxx.AddSql(model));
                        }
                        else
                        {
                            sqlarray.Add(bDmxxnjxx.UpdateSql(model));
                        }
                        // Within the same transaction as the grade write, every active record in
                        // this grade and unit receives the new fdid.
                        sqlarray.Add("update " + ConfigSetting._EDU + ".dbo.sj_xx_xsxx set fdid='" + model.fdid + "' where yhid='" + model.yhid + "' and dwid='" + model.dwid + "' and zt=0 and njid='" + model.njid + "'");
                        DbHelper.ExecuteSqlTran(sqlarray);
                    }
                    else
                    {
                        // A grade that already has an fdid is updated directly, without creating a
                        // library.
                        bDmxxnjxx.Update(model);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据提交完成";
                    // key, title, value and label are added so the saved grade has the node shape
                    // used by njxxTree and njxxlist.
                    ObjResult = JObject.Parse(JsonConvert.SerializeObject(model));
                    ObjResult.Add("key", model.njid);
                    ObjResult.Add("title", model.njmc);
                    ObjResult.Add("value", model.njid);
                    ObjResult.Add("label", model.njmc);
                    _p.result = ObjResult;
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 状态变更（停用，删除，升班）
        /// </summary>
        /// <returns></returns>
        public string njxxState()
        {
            // Handles three values of type: "ty" toggles the ty flag, "delete" soft-deletes the
            // grade, and "sb" advances all grades of the unit. Any other type returns with no
            // message and no ok code.
            try
            {
                JObject RequestObj = JObject.Parse(_p.bodyinfo);
                string njid = RequestObj["njid"] == null ? string.Empty : RequestObj["njid"].ToString();
                string type = RequestObj["type"] == null ? string.Empty : RequestObj["type"].ToString();
                // "delete" is checked against the delete permission, and every other type against
                // "edit".
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_xx_njxx", type == "delete" ? type : "edit");
                CoreModels.dm_xx_njxx model = bDmxxnjxx.GetModel(Czy.yhid, njid);
                ArrayList sqlarray = new ArrayList();
                if (model != null)
                {
                    // Only grades belonging to the operator's own dwid may be changed.
                    if (model.dwid != Czy.dwid)
                    {
                        _p.msg = "非本单位数据不能操作";
                    }
                    else
                    {
                        switch (type)
                        {
                            case "ty":
                                // Toggling also sets the same ty on every class of the grade, in
                                // one transaction; for example, a grade turned to true writes
                                // ty='1' to its classes.
                                model.ty = !model.ty;
                                model.last_modified = DateTime.Now;
                                sqlarray.Add(bDmxxnjxx.UpdateSql(model));
                                string sqlty = model.ty == true ? "1" : "0";
                                sqlarray.Add("update " + ConfigSetting._EDU + ".dbo.dm_xx_bjxx set ty='" + sqlty + "' where  njid='" + model.njid + "' and dwid='" + model.dwid + "' and yhid='" + model.yhid + "'");
                                DbHelper.ExecuteSqlTran(sqlarray);
                                _p.code = StatusCode._ok;
                                _p.msg = "状态变更完成";
                                _p.result = JObject.Parse(JsonConvert.SerializeObject(model));
                                break;
                            case "delete":
                                // The grade and all its classes get zt=1. If the ISAPI library
                                // deletion succeeds, the grade's fdid and the related records'
                                // fdid, pid and model are also cleared. If it fails or is skipped,
                                // the grade is still deleted but keeps its fdid.
                                model.zt = 1;
                                model.last_modified = DateTime.Now;
                                sqlarray.Add("update " + ConfigSetting._EDU + ".dbo.dm_xx_bjxx set zt='1' where njid='" + model.njid + "' and dwid='" + model.dwid + "' and yhid='" + model.yhid + "'");
                                if (!string.IsNullOrEmpty(model.mid) && !string.IsNullOrEmpty(model.fdid) && ISAPI.FDLibDelete(model.yhid, model.mid, model.fdid))
                                {
                                    model.fdid = string.Empty;
                                    sqlarray.Add("update  " + ConfigSetting._EDU + ".dbo.sj_xx_xsxx set fdid=null,pid=null,model=0 where njid='" + model.njid + "'");
                                }
                                sqlarray.Add(bDmxxnjxx.UpdateSql(model));
                                DbHelper.ExecuteSqlTran(sqlarray);
                                _p.code = StatusCode._ok;
                                _p.msg = "删除完成";
                                break;
                            case "sb":
                                // Only the sent grade's existence and dwid are checked; every
                                // grade of the operator's unit is then processed, highest nj
                                // first. This order queues the top grade's updates before lower
                                // grades move into it. With grades 3, 2 and 1, grade 3 is cleared
                                // first, then grade 2 moves to grade 3's ids and grade 1 to grade
                                // 2's, so moved records are not cleared again.
                                foreach (CoreModels.dm_xx_njxx njmodel in bDmxxnjxx.GetModelFilter(Czy.yhid, " and dwid='" + Czy.dwid + "' order by nj desc"))
                                {
                                    List<CoreModels.dm_xx_njxx> nextnjs = bDmxxnjxx.GetModelFilter(Czy.yhid, " and dwid=@p0 and nj=@p1 and njlx=@p2 order by nj asc", Czy.dwid, njmodel.nj + 1, njmodel.njlx);
                                    // A grade with no nj+1 grade of the same njlx is treated as
                                    // the highest. Records in its active classes get '-'
                                    // placeholders, ty=1 and the stop details.
                                    if (nextnjs.Count == 0)
                                    {
                                        List<CoreModels.dm_xx_bjxx> bjs = bDmxxbjxx.GetModelFilter(model.yhid, " and njid='" + njmodel.njid + "' and dwid='" + njmodel.dwid + "' and ty=0 order by bj asc");
                                        for (int i = 0; i < bjs.Count; i++)
                                        {
                                            sqlarray.Add(new SqlValues("update " + ConfigSetting._EDU + ".dbo.sj_xx_xsxx set njid='-',njmc='-',bjid='-',bjmc='-',ty=1,ty_sj=getdate(),ty_yy='毕业',ty_sm='升班最高年级自动作毕业处理',ty_djr=@p0,ty_djrid=@p1 where dwid=@p2 and njid=@p3 and bjid=@p4", Czy.xm, Czy.ryid, model.dwid, bjs[i].njid, bjs[i].bjid));
                                        }
                                    }
                                    else
                                    {
                                        CoreModels.dm_xx_njxx nextnjmodel = nextnjs[0];
                                        if (nextnjmodel == null)
                                        {
                                            _p.msg = "新的年级不存在";
                                            // This break and the one below leave the foreach loop.
                                            // The message they set then prevents the transaction
                                            // from running.
                                            break;
                                        }
                                        List<CoreModels.dm_xx_bjxx> oldbjs = bDmxxbjxx.GetModelFilter(model.yhid, " and njid='" + njmodel.njid + "' and dwid='" + njmodel.dwid + "' and ty=0 order by bj asc");
                                        List<CoreModels.dm_xx_bjxx> newbjs = bDmxxbjxx.GetModelFilter(model.yhid, " and njid='" + nextnjmodel.njid + "' and dwid='" + model.dwid + "' and ty=0 order by bj asc");
                                        // Both grades must have the same non-zero number of active
                                        // classes. Classes are paired by position after sorting on
                                        // bj, so old classes with bj 1, 2 and 3 map to the new
                                        // classes with bj 1, 2 and 3.
                                        if (!(oldbjs.Count == newbjs.Count && oldbjs.Count > 0 && newbjs.Count > 0))
                                        {
                                            _p.msg = nextnjmodel.njmc + "的班级数量与" + njmodel.njmc + "的班级数量不一致";
                                            break;
                                        }
                                        for (int i = 0; i < oldbjs.Count; i++)
                                        {
                                            // Each new class takes over its paired old class's bzr
                                            // and fbzr fields, and the records in the old class
                                            // move to the new class's ids.
                                            newbjs[i].bzr = oldbjs[i].bzr;
                                            newbjs[i].bzrid = oldbjs[i].bzrid;
                                            newbjs[i].fbzr = oldbjs[i].fbzr;
                                            newbjs[i].fbzrid = oldbjs[i].fbzrid;
                                            newbjs[i].last_modified = DateTime.Now;
                                            sqlarray.Add(bDmxxbjxx.UpdateSql(newbjs[i]));
                                            sqlarray.Add(new SqlValues("update " + ConfigSetting._EDU + ".dbo.sj_xx_xsxx set njid=@p0,njmc=@p1,bjid=@p2,bjmc=@p3 where dwid=@p4 and njid=@p5 and bjid=@p6", nextnjmodel.njid, nextnjmodel.njmc, newbjs[i].bjid, newbjs[i].bjmc, model.dwid, oldbjs[i].njid, oldbjs[i].bjid));
                                        }
                                        // The next grade also takes over this grade's njzz and
                                        // njzzid.
                                        nextnjmodel.njzz = njmodel.njzz;
                                        nextnjmodel.njzzid = njmodel.njzzid;
                                        nextnjmodel.last_modified = DateTime.Now;
                                        sqlarray.Add(bDmxxnjxx.UpdateSql(nextnjmodel));
                                    }
                                }
                                // The queued statements run in one transaction only when no grade
                                // failed. A failure therefore changes nothing.
                                if (string.IsNullOrEmpty(_p.msg))
                                {
                                    DbHelper.ExecuteSqlTran(sqlarray);
                                    _p.code = StatusCode._ok;
                                    _p.msg = "升班完成";
                                }
                                break;
                            default:
                                break;
                        }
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
            return Tools.HttpBackObj(_p);
        }
        /// <summary>
        /// 年级列表
        /// </summary>
        /// <returns></returns>
        public string njxxlist()
        {
            try
            {
                // The dwid defaults to the operator's unit and may be overridden from the body.
                // inChain must accept it against dwParent, or the method returns early with a
                // message.
                JObject RequestObj = JObject.Parse(_p.bodyinfo);
                string dwid = Czy.dwid;
                if (RequestObj["dwid"] != null && !string.IsNullOrEmpty(RequestObj["dwid"].ToString()))
                {
                    dwid = RequestObj["dwid"].ToString();
                }
                if (!inChain(Czy.dwid, dwid, dwParent))
                {
                    _p.msg = "非本单位或下级单位数据不能查看";
                    return Tools.HttpBackObj(_p);
                }
                // Returns only the key, value, label, title and njlx fields, the same shape
                // njxxTree uses for its nodes.
                ArrResult = DbHelper.QueryArr("select njid as [key],njid as value,njmc as label,njmc as title,njlx from " + ConfigSetting._EDU + ".dbo.vw_xx_njxx where zt=0 and dwid=@p0 and yhid=@p1 order by njlx asc,nj asc", dwid, Czy.yhid);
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
        /// 年级列表查询
        /// </summary>
        /// <returns></returns>
        public string njxxSearch()
        {
            try
            {
                // Uses the same dwid choice and inChain check as njxxlist.
                JObject RequestObj = JObject.Parse(_p.bodyinfo);
                string dwid = Czy.dwid;
                if (RequestObj["dwid"] != null && !string.IsNullOrEmpty(RequestObj["dwid"].ToString()))
                {
                    dwid = RequestObj["dwid"].ToString();
                }
                if (!inChain(Czy.dwid, dwid, dwParent))
                {
                    _p.msg = "非本单位或下级单位数据不能查看";
                    return Tools.HttpBackObj(_p);
                }
                // Unlike njxxlist, this returns every column of the view for the unit's active
                // grades.
                ArrResult = DbHelper.QueryArr("select *from " + ConfigSetting._EDU + ".dbo.vw_xx_njxx where zt=0 and dwid=@p0 and yhid=@p1 order by njlx asc,nj asc", dwid, Czy.yhid);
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
        #endregion
    }
}
