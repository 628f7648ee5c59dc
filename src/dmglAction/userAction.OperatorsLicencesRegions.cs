/*
 * Holds account, licence and region endpoints on userAction. Each public method parses the JSON in
 * _p.bodyinfo, fills _p.code, _p.msg and _p.result, and returns Tools.HttpBackObj(_p); any
 * exception lands in _p.msg. Most start with CheckOperator.AppCheckOperator for a table key and
 * action, then read through the b* helpers and DbHelper using the current Czy. The dm_qxgl_czy
 * endpoints keep a row in sj_registerinfo and links in dm_qxgl_czyjs in step with each record. The
 * sj_xlh endpoints read the encrypted licence and file registration work orders in sj_yw_gdjl
 * under yhid "000000", which xlhListLoad and xlhState then list and change. The bz_xzdq endpoints
 * page and search the region table.
 */
using AuthHelper;
using CoreDLL;
using CoreModels;
using dbll;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using DBCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using SMHelper;
using db;
using static System.Net.Mime.MediaTypeNames;
using System.Linq;

namespace dmglAction
{
    /// <summary>
    /// 操作员管理接口/账户设置接口
    /// </summary>
    public partial class userAction
    {
        /// <summary>
        /// Creates or edits a dm_qxgl_czy record for a dm_dw_rydm person under a dm_dwdm unit.
        /// Every insert, update and delete is first queued in sqllist, and ExecuteSqlTran runs them
        /// only after all checks leave _p.msg empty, so a failed check writes nothing. The response
        /// is built by ObjCzyInfo, the same shape czyInfoLoad returns.
        /// </summary>
        public string czySave()
        {
            try
            {
                //企业ID 操作员ID 人员ID
                JObject obj = JObject.Parse(_p.bodyinfo);
                string dwid = obj["dwid"] == null ? string.Empty : obj["dwid"].ToString();
                string czyid = obj["czyid"] == null ? string.Empty : obj["czyid"].ToString();
                string ryid = obj["ryid"] == null ? string.Empty : obj["ryid"].ToString();
                // The permission action depends only on whether czyid was sent: empty needs add
                // rights, anything else needs edit rights, even when that id matches no record and
                // a new one is created below.
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_czy", string.IsNullOrEmpty(czyid) ? "add" : "edit");
                // The unit is looked up under Czy.yhid, but the person, the record and the role
                // links below are looked up under danwei.yhid.
                dm_dwdm danwei = bDmdwdm.GetModel(Czy.yhid, dwid);
                if (danwei != null)
                {
                    // These three early returns happen before anything is queued, so no partial
                    // state exists yet.
                    if (!danwei.syzt)
                    {
                        _p.msg = "该" + danwei.dwlb + "已停用";
                        return Tools.HttpBackObj(_p);
                    }
                    dm_dw_rydm rydm = bDmdwrydm.GetModel(danwei.yhid, ryid);
                    if (rydm == null)
                    {
                        _p.msg = "无效的人员信息";
                        return Tools.HttpBackObj(_p);
                    }
                    if (rydm.ty) {
                        _p.msg = "当前人员是停用状态,请先启用";
                        return Tools.HttpBackObj(_p);
                    }
                    ArrayList sqllist = new ArrayList();
                    // A null result means the add path, whether or not a czyid was sent; the
                    // append flag then picks both the dm_qxgl_czy statement and the
                    // sj_registerinfo statement.
                    dm_qxgl_czy czy = bDmqxglczy.GetModel(danwei.yhid, czyid);
                    bool append = false;
                    if (czy == null)
                    {
                        czy = new dm_qxgl_czy();
                        //初始化默认值
                        czy.yhid = danwei.yhid;
                        czy.czyid = Tools.GetTableid(string.Empty);
                        czy.ryid = rydm.ryid;
                        // userid is set equal to czyid because the sj_registerinfo insert uses
                        // czyid as the user key and the later updates, here and in czyState, match
                        // on czy.userid.
                        czy.userid = czy.czyid;
                        //排序编码
                        object _paixu = DbHelper.GetSingle("select max(convert(int,bjdm)) from " + ConfigSetting._US + ".dbo.dm_qxgl_czy where dwid='" + danwei.dwid + "' and yhid='" + danwei.yhid + "'");
                        if (_paixu == null)
                        {
                            czy.bjdm = "001";
                        }
                        else
                        {
                            int numXh = Convert.ToInt32(_paixu) + 1;
                            // Pads to at least three digits: a maximum of 7 gives 8 and "008", 42
                            // gives "043", and 999 gives "1000" with no padding.
                            czy.bjdm = numXh.ToString().Length == 1 ? "00" + numXh.ToString() : numXh.ToString().Length == 2 ? "0" + numXh.ToString() : numXh.ToString();
                        }
                        czy.ty = false;
                        czy.zt = 0;
                        czy.dwid = danwei.dwid;
                        czy.cjrq = DateTime.Now;
                        // cjryid takes the person the record is for, while cjr takes the name of
                        // the Czy doing the save.
                        czy.cjryid = czy.ryid;
                        czy.cjr = Czy.xm;
                        czy.last_modified = DateTime.Now;
                        append = true;
                    }
                    // Without a "dm" value the login code defaults to the person's lxdh, which
                    // then must still pass the length and duplicate checks below.
                    czy.dm = obj["dm"] == null ? rydm.lxdh : Convert.ToString(obj["dm"]);
                    string mm = obj["mm"] == null ? string.Empty : obj["mm"].ToString();
                    // A blank mm leaves the stored encrypted password in place on edit; a given
                    // one is encrypted with SMCore._t2, and that same encrypted text is what goes
                    // to sj_registerinfo. The length and mix checks further down test the plain
                    // mm, not czy.mm.
                    if (!string.IsNullOrEmpty(mm))
                    {
                        czy.mm = obj["mm"] == null ? string.Empty : SMCore.Encrypt(SMCore._t2, Convert.ToString(obj["mm"]));
                    }
                    czy.czyjbmc = obj["czyjbmc"] == null ? string.Empty : Convert.ToString(obj["czyjbmc"]);
                    // The level is the text before the first dot: "3.name" gives 3. A non-numeric
                    // prefix or a value above 255 makes Convert.ToByte throw; the catch only sets
                    // the message, so czyjb keeps its previous value and the save is blocked
                    // later.
                    string jbmc = czy.czyjbmc.ToLower().Split('.')[0];
                    try
                    {
                        czy.czyjb = Convert.ToByte(jbmc);
                    }
                    catch (Exception)
                    {
                        _p.msg = "操作员级别名称必须为数字+.+名称格式";
                    }
                    czy.mb = obj["mb"] != null && Convert.ToBoolean(obj["mb"]);
                    // A missing or blank pas_lastmodified becomes
                    // DefaultValue.DefaultValueForNullDate; unparseable text makes
                    // Convert.ToDateTime throw into the outer catch.
                    czy.pas_lastmodified = obj["pas_lastmodified"] == null ? DefaultValue.DefaultValueForNullDate : string.IsNullOrEmpty(obj["pas_lastmodified"].ToString()) ? DefaultValue.DefaultValueForNullDate : Convert.ToDateTime(obj["pas_lastmodified"]);
                    czy.bz = obj["bz"] == null ? string.Empty : Convert.ToString(obj["bz"]);
                    // The dm_qxgl_czy statement is queued first, then the sj_registerinfo one: new
                    // records get a full sj_registerinfo row keyed by czyid, edits refresh only
                    // name, password, phone and email there.
                    if (append)
                    {
                        sqllist.Add(bDmqxglczy.AddSql(czy));
                    }
                    else
                    {
                        sqllist.Add(bDmqxglczy.UpdateSql(czy));
                    }
                    //处理APPUSER
                    if (append)
                    {
                        //新增
                        sqllist.Add(new SqlValues("insert into " + ConfigSetting._AU + ".dbo.sj_registerinfo values (@p0,@p1,@p2,@p3,'员工',@p4,@p5,@p6,NULL,@p7,'操作员建立自动生成',@p8,getdate(),getdate())",
                            rydm.yhid, czy.czyid, rydm.lxdh, rydm.dzyx, rydm.xm, czy.mm, czy.ty, czy.dwid, czy.zt));
                    }
                    else
                    {
                        //只更新基本信息
                        sqllist.Add(new SqlValues("update " + ConfigSetting._AU + ".dbo.sj_registerinfo  set username=@p0,userpassword=@p1,userphone=@p2,useremail=@p3 where userid=@p4", rydm.xm, czy.mm, rydm.lxdh, rydm.dzyx, czy.userid));
                    }
                    // A missing jslist or an empty string blocks the save with a message. A JSON
                    // array such as "[]" passes, leaves _jsid empty and skips the delete, so the
                    // existing role links are kept.
                    if (obj["jslist"] != null)
                    {
                        if (!string.IsNullOrEmpty(obj["jslist"].ToString()))
                        {
                            string[] jslist = JsonConvert.DeserializeObject<string[]>(obj["jslist"].ToString());
                            string _jsid = string.Empty;
                            foreach (string jsid in jslist)
                            {
                                //追加
                                dm_qxgl_czyjs czyjs = bDmqxglczyjs.GetModel(czy.yhid, czy.czyid, jsid);
                                // Only roles without an existing link get an insert, so resending
                                // the same list queues no duplicates.
                                if (czyjs == null)
                                {
                                    czyjs = new dm_qxgl_czyjs
                                    {
                                        yhid = czy.yhid,
                                        czyid = czy.czyid,
                                        jsid = jsid,
                                        cjrq = DateTime.Now,
                                        cjrid = Czy.ryid,
                                        cjr = Czy.xm,
                                        dwid = danwei.dwid,
                                        zt = 0,
                                        last_modified = DateTime.Now
                                    };
                                    sqllist.Add(bDmqxglczyjs.AddSql(czyjs));
                                }
                                // Builds a quoted list for the IN clause, doubling any quote in an
                                // id: ["a","b"] becomes 'a','b', after TrimEnd removes the
                                // trailing comma.
                                _jsid += "'" + jsid?.Replace("'", "''") + "',";
                            }
                            if (!string.IsNullOrEmpty(_jsid))
                            {
                                // Removes this record's links to roles not in the list, except
                                // jsid '000000', which is never removed here; it runs after the
                                // inserts in the same transaction.
                                sqllist.Add("delete " + ConfigSetting._US + ".dbo.dm_qxgl_czyjs where jsid<>'000000' and czyid='" + czy.czyid + "' and jsid not in (" + _jsid.TrimEnd(',') + ")");
                            }
                        }
                        else
                        {
                            _p.msg = "请分配对应的角色";
                        }
                    }
                    else
                    {
                        _p.msg = "请分配对应的角色";
                    }
                    //检测[必须为数字字母组合]
                    Regex regAbc = new Regex("^[A-Za-z]+$");//验证是否全为字母型
                    Regex regI = new Regex("^[0-9]+$");//验证是否全为数字型
                    Regex regO = new Regex("^[^A-Za-z0-9]+$");//验证是否全为符号型

                    // Only the first failing check in this chain sets a message, and the level
                    // check is reached only when all of them pass.
                    if (string.IsNullOrEmpty(czy.dm))
                    {
                        _p.msg = "登录代码不能为空,一般为手机号或邮箱号";
                    }
                    else if (czy.dm.Length < 6)
                    {
                        _p.msg = "登录代码长度不能小于6位";
                    }
                    else if (append && string.IsNullOrEmpty(mm))
                    {
                        _p.msg = "密码不能为空";
                    }
                    else if (mm.Length > 0 && (mm.Length < 6 || mm.Length > 10))
                    {
                        _p.msg = "密码长度只能在6-10位之间";
                    }
                    else
                    {
                        //检测是否同时含有数字字母(修改时可不填密码)
                        if (mm.Length > 0 && (regAbc.IsMatch(mm) || regI.IsMatch(mm) || regO.IsMatch(mm)))
                        {
                            _p.msg = "密码必须为数字字母组合";
                        }
                        else
                        {
                            // A Czy with czyjb 2 saving a record with czyjb 1 is refused unless
                            // Czy.cjgly is true; equal or greater target values pass.
                            if (Czy.czyjb > czy.czyjb)
                            {
                                if (!Czy.cjgly)
                                {
                                    _p.msg = "不能建立级别大于本级的操作员";
                                }
                            }
                        }
                    }
                    //检测是否重复使用
                    if (bDmqxglczy.GetModelFilter(czy.yhid, " and dm='" + czy.dm?.Replace("'", "''") + "' and czyid<>'" + czy.czyid + "'").Count > 0)
                    {
                        _p.msg = czy.dm + ",该登录号码已被占用";
                    }
                    // Any message set earlier, including the role and level ones, blocks the
                    // transaction; the caller sees only the last message assigned.
                    if (string.IsNullOrEmpty(_p.msg))
                    {
                        DbHelper.ExecuteSqlTran(sqllist);
                        _p.code = StatusCode._ok;
                        _p.msg = "数据提交成功";
                        // Clearing mm before ObjCzyInfo keeps the encrypted password out of the
                        // serialized result.
                        czy.mm = string.Empty;//不回显密码
                        _p.result = ObjCzyInfo(rydm, czy);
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
        /// Serializes the record to JSON and adds a jslist of assignable roles, each flagged
        /// checked when an active dm_qxgl_czyjs link for this czyid exists. When czy is null, a
        /// blank record is built so a new form can be shown.
        /// </summary>
        private JObject ObjCzyInfo(dm_dw_rydm rydm, dm_qxgl_czy czy)
        {
            //初始化对象
            if (czy == null)
            {
                czy = new dm_qxgl_czy();
                // The placeholder login code prefers the person's lxdh and falls back to dzyx when
                // lxdh is empty.
                czy.dm = string.IsNullOrEmpty(rydm.lxdh) ? rydm.dzyx : rydm.lxdh;
                czy.mm = string.Empty;
            }
            JObject OBJ = JObject.Parse(JsonConvert.SerializeObject(czy));
            // The roles listed are those with zt=0 and ty=0 in the person's yhid whose jsjb is at
            // least the record's czyjb, excluding '000000', in ascending jsjb; the left join keeps
            // unlinked roles with checked set to 0.
            JArray _jslist = DbHelper.QueryArr("select js.jsid,js.jsmc,js.sm,jsjbmc,case when czyjs.jsid is not null then convert(bit,1) else convert(bit,0) end as checked from " + ConfigSetting._US + ".dbo.dm_qxgl_js js left join " + ConfigSetting._US + ".dbo.dm_qxgl_czyjs czyjs on js.yhid=czyjs.yhid and js.jsid=czyjs.jsid  and czyjs.zt=0 and czyjs.czyid='" + czy.czyid + "' where js.zt=0 and js.ty=0 and js.yhid='" + rydm.yhid + "' and jsjb>='" + czy.czyjb.ToString() + "' and js.jsid<>'000000' order by jsjb asc");
            OBJ.Add("jslist", _jslist);
            return OBJ;
        }

        /// <summary>
        /// 账户详情
        /// </summary>
        /// <returns></returns>
        public string czyInfoLoad()
        {
            // Loads one record for editing and needs edit rights. Only the person must exist: a
            // missing or unmatched czyid still returns success, with the blank record that
            // ObjCzyInfo builds. Both lookups use Czy.yhid.
            try
            {
                //企业ID 操作员ID
                JObject obj = JObject.Parse(_p.bodyinfo);
                string czyid = obj["czyid"] == null ? string.Empty : obj["czyid"].ToString();
                string ryid = obj["ryid"] == null ? string.Empty : obj["ryid"].ToString();
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_czy", "edit");
                dm_qxgl_czy czy = bDmqxglczy.GetModel(Czy.yhid, czyid);
                dm_dw_rydm rydm = bDmdwrydm.GetModel(Czy.yhid, ryid);
                if (rydm != null)
                {
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取完成";
                    //初始化对象
                    _p.result = ObjCzyInfo(rydm, czy);
                }
                else
                {
                    _p.msg = "无效的人员信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// Applies one action chosen by type to an existing record: "ty" toggles the stopped flag,
        /// "delete" marks it deleted, and "mm" sets a new password. Each change is written to
        /// dm_qxgl_czy and sj_registerinfo in one transaction.
        /// </summary>
        public string czyState()
        {
            try
            {
                //企业ID 操作员ID
                JObject obj = JObject.Parse(_p.bodyinfo);
                string czyid = obj["czyid"] == null ? string.Empty : obj["czyid"].ToString();
                string type = obj["type"] == null ? string.Empty : obj["type"].ToString();
                CheckOperator.AppCheckOperator(Czy.czyid, "dm_qxgl_czy", "edit");
                dm_qxgl_czy czy = bDmqxglczy.GetModel(Czy.yhid, czyid);
                if (czy != null)
                {
                    dm_dwdm danwei = bDmdwdm.GetModel(czy.yhid, czy.dwid);
                    if (danwei != null)
                    {
                        //检测企业是否为本企业，或是管理企业【也可以更新管理企业的数据】
                        if (danwei.dwid != Czy.dwid && danwei.dwid_f != Czy.dwid)
                        {
                            if (!Czy.cjgly)
                            {
                                _p.msg = "非本企业或上级管理企业不能处理";
                                return Tools.HttpBackObj(_p);
                            }
                        }
                        ArrayList sqllist = new ArrayList();
                        // An unknown or empty type matches no case, so nothing is written and
                        // _p.code is not set to ok.
                        switch (type)
                        {
                            case "ty":
                                //切换停用状态
                                czy.ty = !czy.ty;
                                czy.last_modified = DateTime.Now;
                                sqllist.Add(bDmqxglczy.UpdateSql(czy));
                                sqllist.Add("update " + ConfigSetting._AU + ".dbo.sj_registerinfo set ty='" + czy.ty.ToString() + "' where userid='" + czy.userid + "' and yhid='" + czy.yhid + "'");
                                DbHelper.ExecuteSqlTran(sqllist);
                                _p.code = StatusCode._ok;
                                _p.msg = "停用状态变更完成";
                                break;
                            case "delete":
                                //删除
                                czy.zt = 1;
                                czy.last_modified = DateTime.Now;
                                sqllist.Add(bDmqxglczy.UpdateSql(czy));
                                sqllist.Add("update " + ConfigSetting._AU + ".dbo.sj_registerinfo set zt='" + czy.zt.ToString() + "' where userid='" + czy.userid + "' and yhid='" + czy.yhid + "'");
                                DbHelper.ExecuteSqlTran(sqllist);
                                _p.code = StatusCode._ok;
                                _p.msg = "删除状态变更完成";
                                break;
                            case "mm":
                                //检测[必须为数字字母组合]
                                Regex regAbc = new Regex("^[A-Za-z]+$");//验证是否全为字母型
                                Regex regI = new Regex("^[0-9]+$");//验证是否全为数字型
                                Regex regO = new Regex("^[^A-Za-z0-9]+$");//验证是否全为符号型
                                // The password rules match czySave, but here mm is required,
                                // because this action exists only to change it.
                                string mm = obj["mm"] == null ? string.Empty : obj["mm"].ToString();
                                if (string.IsNullOrEmpty(mm))
                                {
                                    _p.msg = "密码不能为空";
                                }
                                else if (mm.Length < 6 || mm.Length > 10)
                                {
                                    _p.msg = "密码长度只能在6-10位之间";
                                }
                                else
                                {
                                    //检测是否同时含有数字字母
                                    if (!regAbc.IsMatch(mm) && !regI.IsMatch(mm) && !regO.IsMatch(mm))
                                    {
                                        // The new password is encrypted and compared with the
                                        // stored text, so this test relies on SMCore.Encrypt
                                        // giving the same output for the same input.
                                        if (czy.mm == SMCore.Encrypt(SMCore._t2, mm))
                                        {
                                            _p.msg = "新旧密码不能相同";
                                        }
                                        else
                                        {
                                            //密码
                                            if (!string.IsNullOrEmpty(mm))
                                            {
                                                czy.mm = SMCore.Encrypt(SMCore._t2, mm);
                                                czy.last_modified = DateTime.Now;
                                                sqllist.Add(bDmqxglczy.UpdateSql(czy));
                                                // sj_registerinfo receives the same encrypted text
                                                // as dm_qxgl_czy, matched on userid and yhid.
                                                sqllist.Add("update " + ConfigSetting._AU + ".dbo.sj_registerinfo set userpassword='" + czy.mm + "' where userid='" + czy.userid + "' and yhid='" + czy.yhid + "'");
                                                DbHelper.ExecuteSqlTran(sqllist);
                                                _p.code = StatusCode._ok;
                                                _p.msg = "密码变更完成";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        _p.msg = "密码必须为数字字母组合";
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        _p.msg = "无效的单位信息";
                    }
                }
                else
                {
                    _p.msg = "无效的操作员信息";
                }

            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 序列号
        /// </summary>
        /// <returns></returns>
        public string xlhInfo()
        {
            // Returns the yhz name, category and type, and when an sj_xlh row exists also the
            // licence fields decrypted from xlh.xlh and the registered app list. This needs the
            // permit right on sj_xlh.
            try
            {
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");
                dm_yhz yh = bDmyhz.GetModel(Czy.yhid);
                //企业ID 操作员ID
                if (yh != null)
                {
                    ObjResult = new JObject();
                    ObjResult.Add("yhmc", yh.yhzmc);
                    ObjResult.Add("yhfl", yh.yhzfl);
                    ObjResult.Add("yhlx", yh.yhzlx);
                    sj_xlh xlh = bSjxlh.GetModel(Czy.yhid);
                    if (xlh != null)
                    {
                        // The decrypted text must be a JSON object with zds, xksj, yxq and list; a
                        // missing property makes ToString fail on null, and the outer catch
                        // returns that error.
                        JObject pk = JObject.Parse(SMCore.Decrypt(SMCore._t4, xlh.xlh));
                        ObjResult.Add("zds", pk["zds"].ToString());
                        ObjResult.Add("xksj", pk["xksj"].ToString());
                        ObjResult.Add("yxq", pk["yxq"].ToString());
                        ObjResult.Add("xlh", xlh.stoken);
                        // The sy flag picks the label: true gives the trial text and false the
                        // full-version text.
                        ObjResult.Add("sy", xlh.sy ? "试用版" : "正式版");
                        ObjResult.Add("bz", "未注册");
                        ObjResult.Add("list", JArray.Parse(pk["list"].ToString()));
                    }
                    else
                    {
                        // Without an sj_xlh row, only the three yhz fields and bz are returned.
                        ObjResult.Add("bz", "尚未注册");
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取完成";
                    _p.result = ObjResult;
                }
                else
                {
                    _p.msg = "无效的用户信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        /// <summary>
        /// 注册时加载应用信息
        /// </summary>
        /// <returns></returns>
        public string xlhinit()
        {
            // Lists the apps returned by yylistLoad and adds a checked flag to each one that
            // appears in the decrypted licence list, so the registration form can show the current
            // selection.
            try
            {
                JObject obj = JObject.Parse(_p.bodyinfo);
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");
                dm_yhz yh = bDmyhz.GetModel(Czy.yhid);
                //企业ID 操作员ID
                if (yh != null)
                {
                    sj_xlh xlh = bSjxlh.GetModel(Czy.yhid);
                    //加载应用列表
                    JArray list = dbSetting.yylist.yylistLoad(obj["ptyw"] != null && Convert.ToBoolean(obj["ptyw"].ToString()), yh.yhid);
                    JArray yyzlist = new JArray();
                    if (xlh != null)
                    {
                        // Without an sj_xlh row the licence list stays empty and every app comes
                        // back unchecked.
                        yyzlist = JArray.Parse(JObject.Parse(SMCore.Decrypt(SMCore._t4, xlh.xlh))["list"].ToString());
                    }
                    //对比当前应用选中状态
                    foreach (JObject item in list)
                    {
                        bool _checked = false;
                        string yyid = item["yyid"].ToString();
                        foreach (JObject li in yyzlist)
                        {
                            if (li["yyid"].ToString() == yyid)
                            {
                                _checked = true;
                                break;
                            }
                        }
                        item.Add("checked", _checked);
                    }
                    _p.code = StatusCode._ok;
                    _p.msg = "数据读取完成";
                    _p.result = list;
                }
                else
                {
                    _p.msg = "无效的用户信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }


        /// <summary>
        /// Builds a licence request from the chosen app ids, passes it to
        /// licenseAgreement.permitCreate, and files the result as a new registration work order
        /// under yhid "000000". Nothing in sj_xlh is changed here.
        /// </summary>
        public string xlhSave()
        {
            try
            {
                JObject obj = JObject.Parse(_p.bodyinfo);
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");
                dm_yhz yh = bDmyhz.GetModel(Czy.yhid);
                //企业ID 操作员ID
                if (yh != null)
                {
                    int zds = 0;
                    sj_xlh xlh = bSjxlh.GetModel(Czy.yhid);
                    if (xlh != null)
                    {
                        // zds starts from the stored licence, a request value replaces it, and
                        // with neither it stays 0.
                        zds = Convert.ToInt32(JObject.Parse(SMCore.Decrypt(SMCore._t4, xlh.xlh))["zds"].ToString());
                    }
                    if (obj["zds"] != null)
                    {
                        zds = Convert.ToInt32(obj["zds"].ToString());
                    }
                    //当前选中应用
                    string yyids = obj["yylist"] == null ? string.Empty : obj["yylist"].ToString();
                    if (!string.IsNullOrEmpty(yyids))
                    {
                        string[] yylist = JsonConvert.DeserializeObject<string[]>(yyids);
                        if (yylist != null && yyids.IndexOf("100") < 0)
                        {
                            yylist = yylist.Append("100").ToArray();//固定追加在线升级模块
                        }
                        JArray list = dbSetting.yylist.yylistLoad(true, yh.yhid);
                        DateTime expirestime = DateTime.Now.AddYears(1);
                        JArray items = new JArray();
                        // The items follow the order of yylist; ids not found in the app list are
                        // dropped, and every match gets the same expirestime one year ahead. A
                        // repeated id reaches yy.Add a second time on the same object, and
                        // JObject.Add throws for an existing property name, so the catch returns
                        // that error.
                        foreach (string item in yylist)
                        {
                            foreach (JObject yy in list)
                            {
                                if (item == yy["yyid"].ToString())
                                {
                                    yy.Add("expirestime", expirestime);
                                    items.Add(yy);
                                    break;
                                }
                            }
                        }
                        // When no chosen id matches an app, nothing is created and only the
                        // message is returned.
                        if (items.Count > 0)
                        {
                            JObject pk = new JObject();
                            pk.Add("yhid", Czy.yhid);
                            pk.Add("type", "pt");
                            pk.Add("zds", zds);
                            pk.Add("yxq", expirestime);
                            pk.Add("xksj", DateTime.Now);
                            pk.Add("xkr", "root");
                            pk.Add("list", items);
                            // permitCreate is called before the pending-order check, and its
                            // output is stored as text in gdlr.
                            JObject wsqxs = licenseAgreement.permitCreate(pk);
                            //检测时候存在未受理的注册信息
                            if (bSjywgdjl.GetModelFilter("000000", " and gdlx='注册' and tjyhid='" + Czy.yhid + "' and gdsl_sljg is null").Count > 0)
                            {
                                _p.msg = "当前存在未受理的注册工单信息,请先撤销后再提交";
                            }
                            else
                            {
                                //提交工单到平台
                                sj_yw_gdjl gdjl = new sj_yw_gdjl();
                                gdjl.yhid = "000000";
                                gdjl.gdid = Tools.GetTableid();
                                //dh 当天提交数量
                                object gdno = DbHelper.GetSingle("select MAX(CONVERT(bigint,dh)) from " + ConfigSetting._US + ".dbo.sj_yw_gdjl where zt=0 and dh like '" + DateTime.Now.ToString("yyyyMMdd") + "%'");
                                if (gdno != null)
                                {
                                    long _dh = Convert.ToInt64(gdno);
                                    _dh++;
                                    gdjl.dh = _dh.ToString();
                                }
                                else
                                {
                                    gdjl.dh = DateTime.Now.ToString("yyyyMMdd") + "000001";
                                }
                                gdjl.gdlx = "注册";
                                gdjl.gdrq = DateTime.Now;
                                gdjl.gdtitle = yh.yhzmc + "注册申请工单";
                                gdjl.gdlr = wsqxs.ToString();
                                gdjl.tjyhid = yh.yhid;
                                gdjl.tjyhmc = yh.yhzmc;
                                gdjl.tjdwid = Czy.dwid;
                                gdjl.tjdwmc = Czy.dwmc;
                                gdjl.tjr = Czy.xm;
                                gdjl.tjrid = Czy.ryid;
                                gdjl.gdsl = false;
                                gdjl.zt = 0;
                                gdjl.cjrq = DateTime.Now;
                                gdjl.last_modified = DateTime.Now;
                                // The order is saved with a single Add rather than a transaction,
                                // since it is the only write here.
                                bSjywgdjl.Add(gdjl);
                                _p.code = StatusCode._ok;
                                _p.msg = "注册申请已提交,受理周期(1个工作日内),平台受理完成后会自动激活";
                            }
                        }
                        else
                        {
                            _p.msg = "未找到有效的注册应用";
                        }
                    }
                    else
                    {
                        _p.msg = "请选中需要注册的应用";
                    }
                }
                else
                {
                    _p.msg = "无效的用户信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }

        #region 注册工单管理

        /// <summary>
        /// Lists the current yhz's registration work orders with their handling fields, newest
        /// first, for the same permit right.
        /// </summary>
        public string xlhListLoad()
        {
            try
            {
                JObject obj = JObject.Parse(_p.bodyinfo);
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");
                dm_yhz yh = bDmyhz.GetModel(Czy.yhid);
                if (yh != null)
                {
                    // Only zt=0 rows are listed, so orders deleted through xlhState disappear,
                    // while cancelled ones stay with their result text.
                    ArrResult = DbHelper.QueryArr("select gdid,gdlx,gdrq,gdtitle,tjyhmc,tjdwmc,tjr,gdsl,gdsl_sj,gdsl_slr,gdsl_slrid,gdsl_sljg,gdsl_sljgsm,bz from " + ConfigSetting._US + ".dbo.sj_yw_gdjl where gdlx='注册' and tjyhid='" + yh.yhid + "' and zt=0 order by gdrq desc");
                }
                // The code is set to ok even when yh is null; the result is then ArrResult as it
                // stands.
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
        /// Cancels or soft-deletes one registration work order selected by gdid and type, but only
        /// while it is unhandled.
        /// </summary>
        public string xlhState()
        {
            try
            {
                JObject obj = JObject.Parse(_p.bodyinfo);
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_xlh", "permit");
                string gdid = obj["gdid"] == null ? string.Empty : obj["gdid"].ToString();
                string type = obj["type"] == null ? string.Empty : obj["type"].ToString();
                // The order is looked up under "000000", the yhid xlhSave files them under.
                sj_yw_gdjl gdjl = bSjywgdjl.GetModel("000000", gdid);
                if (gdjl != null)
                {
                    // Cancelling sets gdsl, so an order cancelled here is refused by this check on
                    // any later call, including a delete.
                    if (gdjl.gdsl)
                    {
                        _p.msg = "工单已受理,不能操作";
                        return Tools.HttpBackObj(_p);
                    }
                    switch (type)
                    {
                        case "cancel":
                            // Cancelling records the time and a result text with its explanation;
                            // the handler fields stay empty.
                            gdjl.gdsl = true;
                            gdjl.gdsl_sj = DateTime.Now;
                            gdjl.gdsl_sljg = "取消";
                            gdjl.gdsl_sljgsm = "申请人取消工单";
                            gdjl.last_modified = DateTime.Now;
                            bSjywgdjl.Update(gdjl);
                            _p.code = StatusCode._ok;
                            _p.msg = "工单取消成功";
                            break;
                        case "delete":
                            // Deleting only sets zt to 1, which hides the order from xlhListLoad.
                            gdjl.zt = 1;
                            gdjl.last_modified = DateTime.Now;
                            bSjywgdjl.Update(gdjl);
                            _p.code = StatusCode._ok;
                            _p.msg = "工单删除成功";
                            break;
                        // An unknown type changes nothing and leaves _p.code unset.
                        default:
                            break;
                    }
                }
                else
                {
                    _p.msg = "无效的申请信息";
                }
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }


        #endregion


        #region 行政地区

        /// <summary>
        /// 行政地区加载
        /// </summary>
        /// <returns></returns>
        public string xzdqLoad()
        {
            // Pages bz_xzdq rows with zt 0 and yhid '000000', narrowed by the optional filters in
            // xzdqFilter, and needs browse rights on bz_xzdq.
            try
            {
                //检测权限
                CheckOperator.AppCheckOperator(Czy.czyid, "bz_xzdq", "browse");
                JObject obj = JObject.Parse(_p.bodyinfo);
                // Missing paging values default to page 1 with 15 rows; non-numeric values throw
                // into the catch.
                _current = obj["current"] == null ? 1 : Convert.ToInt32(obj["current"].ToString());
                _pageSize = obj["pageSize"] == null ? 15 : Convert.ToInt32(obj["pageSize"].ToString());
                StringBuilder filter = new StringBuilder();
                // The literals in this filter are written with doubled quotes, and every clause
                // xzdqFilter appends follows the same form; a clause with single quotes would not
                // match it.
                filter.Append(" and zt = 0 and yhid = ''000000''");
                xzdqFilter(obj, filter);
                string conlumns = "dqid";
                string viewName = "dqid,dqid_f,pybm,dqmc,dqfhmc,xzjbmc,ty,lng,lat";
                string tableName = ConfigSetting._US+ ".dbo.bz_xzdq";
                string orderBy = " order by xzjb asc,dqid asc";
                // dqid is passed as the key column and viewName as the selected columns; rows are
                // ordered by xzjb and then dqid.
                ObjResult = DbHelper.PagerSearch(_current, _pageSize, conlumns, viewName, tableName, filter.ToString(), orderBy);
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
        /// Appends a clause for each of dqid, dqmc and xzjb present in the body. Presence alone
        /// counts, so an empty dqmc adds a like '%%' clause that excludes nothing. The dqid clause
        /// uses the output of Tools.ShorDqid as a prefix. Each quote in the input becomes four,
        /// matching the doubled-quote literals around it.
        /// </summary>
        private void xzdqFilter(JObject ObjBody, StringBuilder _filter)
        {
            if (ObjBody["dqid"] != null)
            {
                _filter.Append(" and dqid like ''" + Tools.ShorDqid(ObjBody["dqid"].ToString())?.Replace("'", "''''") + "%''");
            }
            if (ObjBody["dqmc"] != null)
            {
                _filter.Append(" and dqmc like ''%" + ObjBody["dqmc"].ToString().Replace("'", "''''") + "%''");
            }
            if (ObjBody["xzjb"] != null)
            {
                _filter.Append(" and xzjb= ''" + ObjBody["xzjb"].ToString().Replace("'", "''''") + "''");
            }
        }

        /// <summary>
        /// 行政地区搜索对比
        /// </summary>
        /// <returns></returns>
        public string xzdqAutoCompare()
        {
            // Returns up to 30 regions as value/text pairs for autocomplete, and does not call
            // AppCheckOperator.
            try
            {
                JObject obj = JObject.Parse(_p.bodyinfo);
                string name = obj["dqmc"] == null ? string.Empty : obj["dqmc"].ToString();
                string level = obj["xzjb"] == null ? string.Empty : obj["xzjb"].ToString();
                string dqid = obj["dqid"] == null ? string.Empty : obj["dqid"].ToString();
                string _filter = string.Empty;
                // Empty fields are skipped here, unlike xzdqFilter, where a present but empty
                // field still adds a clause.
                if (!string.IsNullOrEmpty(name))
                {
                    // The name is matched anywhere inside dqfhmc, not dqmc; dqid is matched as a
                    // prefix and xzjb exactly.
                    _filter += " and dqfhmc like '%" + name.Replace("'", "''") + "%'";
                }
                if (!string.IsNullOrEmpty(dqid))
                {
                    _filter += " and dqid like '" + dqid.Replace("'", "''") + "%'";
                }
                if (!string.IsNullOrEmpty(level))
                {
                    _filter += " and xzjb='" + level.Replace("'", "''") + "'";
                }
                // With no filter there is no query, and the result is ArrResult as it stands.
                if (!string.IsNullOrEmpty(_filter))
                {
                    // top 30 is taken after ordering by dqid and then xzjb, so a broad prefix
                    // returns the 30 lowest dqid values.
                    ArrResult = DbHelper.QueryArr("select top 30 dqid as value,dqmc as text,xzjbmc,dqfhmc from " + ConfigSetting._US + ".dbo.bz_xzdq where 1=1" + _filter + " order by dqid,xzjb asc");
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取完成";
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
