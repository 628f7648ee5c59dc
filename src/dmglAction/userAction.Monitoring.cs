/*
 * Serves two monitoring reports for the operator by calling the stored procedure proc_xsxx_xljk
 * with the body's dwid, njid, bjid and xm filters, two extra slots and a mode string as the last
 * argument. xsxljkTotal runs the modes xltotal, xldjtotal (once per xltotal row), qxtotal and
 * fxdjtotal, and adds a percentage share to each xltotal row. xsxljkSearch runs one call whose
 * mode is the caller's type. Both first check the operator's "browse" right on "sj_report", write
 * code, msg and result into the shared _p, and return Tools.HttpBackObj(_p).
 */
using AuthHelper;
using DBCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using System;
using System.Data;


namespace dmglAction
{
    public partial class userAction
    {
        /// <summary>
        /// 学生学历监控统计
        /// </summary>
        /// <returns></returns>
        public string xsxljkTotal()
        {
            // If parsing, the check or a query throws, only _p.msg is set to the exception
            // message, and _p.code and _p.result keep whatever they held before.
            try
            {
                ObjResult = new JObject();
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_report", "browse");
                JObject obj = JObject.Parse(_p.bodyinfo);
                // A missing key becomes an empty string, and single quotes are doubled because
                // each value is placed inside a quoted literal of the exec text.
                string dwid = obj["dwid"] == null ? string.Empty : obj["dwid"].ToString().Replace("'", "''");
                string njid = obj["njid"] == null ? string.Empty : obj["njid"].ToString().Replace("'", "''");
                string bjid = obj["bjid"] == null ? string.Empty : obj["bjid"].ToString().Replace("'", "''");
                string xm = obj["xm"] == null ? string.Empty : obj["xm"].ToString().Replace("'", "''");
                // The arguments are yhid, the four filters, two empty slots that later carry fxfl
                // and fxdj, and the mode. The xltotal rows must have num and fxfl fields.
                JArray xldata = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','','','xltotal'");

                // The first pass only sums num so the second pass can give each row its share. For
                // example, rows with num 3 and 1 give a total of 4.
                int total = 0;
                foreach (JObject xl in xldata)
                {
                    int num = Convert.ToInt32(xl["num"].ToString());
                    total += num;
                }
                foreach (JObject xl in xldata)
                {
                    int num = Convert.ToInt32(xl["num"].ToString());
                    string fxfl = xl["fxfl"].ToString().Replace("'", "''");
                    // A zero count is written as "0%" directly, so GetPercent never gets a zero
                    // total.
                    if (num == 0 || total == 0)
                    {
                        xl.Add("zb", "0%");
                    }
                    else {
                        // For num 3 and total 4, GetPercent receives the strings "3" and "4".
                        xl.Add("zb", Tools.GetPercent(num.ToString(),total.ToString()));
                    }
                    // Runs one extra query per xltotal row, with that row's fxfl in the sixth
                    // slot, and nests the rows it returns under "children".
                    JArray djdata = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','" + fxfl + "','','xldjtotal'");
                    xl.Add("children", djdata);
                }
                // qxtotal and fxdjtotal use only the four filters, with both extra slots left
                // empty.
                JArray qxList = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','','','qxtotal'");
                JArray fxdjdata = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','','','fxdjtotal'");
                ObjResult.Add("djdata", fxdjdata);
                ObjResult.Add("xldata", xldata);
                ObjResult.Add("qxdata", qxList);
                // The ok code is set only after every query has returned.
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
        /// 学生学历监控统计详情
        /// </summary>
        /// <returns></returns>
        public string xsxljkSearch()
        {
            try
            {
                ObjResult = new JObject();
                CheckOperator.AppCheckOperator(Czy.czyid, "sj_report", "browse");
                JObject obj = JObject.Parse(_p.bodyinfo);
                string dwid = obj["dwid"] == null ? string.Empty : obj["dwid"].ToString().Replace("'", "''");
                string njid = obj["njid"] == null ? string.Empty : obj["njid"].ToString().Replace("'", "''");
                string bjid = obj["bjid"] == null ? string.Empty : obj["bjid"].ToString().Replace("'", "''");
                string xm = obj["xm"] == null ? string.Empty : obj["xm"].ToString().Replace("'", "''");
                string type = obj["type"] == null ? string.Empty : obj["type"].ToString().Replace("'", "''");
                string fxfl = obj["fxfl"] == null ? string.Empty : obj["fxfl"].ToString().Replace("'", "''");//风险分类
                string fxdj = obj["fxdj"] == null ? string.Empty : obj["fxdj"].ToString().Replace("'", "''");//风险等级
                // The xlmx mode is read as a DataSet so that both of its tables can be used: the
                // first becomes xllist and the second becomes qxlist.
                if (type == "xlmx")
                {
                    DataSet ds = DbHelper.Query("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','','','" + type + "'");
                    ds.Dispose();
                    JArray xlList = JArray.Parse(JsonConvert.SerializeObject(ds.Tables[0]));
                    JArray qxList = JArray.Parse(JsonConvert.SerializeObject(ds.Tables[1]));
                    ObjResult.Add("xllist", xlList);
                    ObjResult.Add("qxlist", qxList);
                    _p.result = ObjResult;
                }
                else
                {
                    // Any other type, even an empty one, is sent as the mode together with fxfl
                    // and fxdj, and the result is the bare array instead of an object.
                    JArray fxList = DbHelper.QueryArr("exec " + ConfigSetting._EDU + ".dbo.proc_xsxx_xljk '" + Czy.yhid + "','" + dwid + "','" + njid + "','" + bjid + "','" + xm + "','" + fxfl + "','" + fxdj + "','" + type + "'");
                    _p.result = fxList;
                }
                _p.code = StatusCode._ok;
                _p.msg = "数据读取完成";
            }
            catch (Exception ex)
            {
                _p.msg = ex.Message.ToString();
            }
            return Tools.HttpBackObj(_p);
        }


    }
}
