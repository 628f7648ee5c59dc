using System.Data;
using CoreDLL;
using CoreModels;
using DBCore;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using SMHelper;

namespace AuthHelper
{
    public static class AuthCheck
    {
        /// <summary>The header token looked up in Redis (token:&lt;token&gt;), the raw body and the request.</summary>
        public static defaultParame loginAuthorCheck(HttpRequest hr)
        {
            string token = hr.Headers["token"];
            if (string.IsNullOrEmpty(token))
            {
                throw new Exception("未登录,请先登录");
            }
            string info = RedisHelper.StringRead("token:" + token);
            if (string.IsNullOrEmpty(info))
            {
                throw new Exception("登录已失效,请重新登录");
            }
            return new defaultParame
            {
                author = JsonConvert.DeserializeObject<loginAuthor>(info),
                bodyinfo = Tools.BodyInfoLoad(hr),
                _hr = hr
            };
        }

        /// <summary>The apps in the tenant's licence (yyid, yymc, yycx); empty without a licence or past its date.</summary>
        public static DataTable xlhYylist(string yhid)
        {
            DataTable table = AppTable();
            sj_xlh xlh = bSjxlh.GetModel(yhid);
            if (xlh != null && xlh.zt == 0)
            {
                JObject pk = JObject.Parse(SMCore.Decrypt(SMCore._t4, xlh.xlh));
                if (pk["yxq"] != null && Convert.ToDateTime(pk["yxq"].ToString()) > DateTime.Now)
                {
                    foreach (JObject yy in (JArray)pk["list"])
                    {
                        table.Rows.Add(yy["yyid"]?.ToString(), yy["yymc"]?.ToString(), yy["yycx"]?.ToString());
                    }
                }
            }
            return table;
        }

        /// <summary>The apps that the operator's live roles in the tenant manage (dm_qxgl_js_glmk).</summary>
        public static DataTable czyYylist(string userid, string yhid)
        {
            DataTable table = AppTable();
            JArray apps = DbHelper.QueryArr("select distinct glmk.yyid,yy.yymc,glmk.yycx from " + bDmqxglczy.Table + " czy inner join " + bDmqxglczyjs.Table
                + " cj on cj.yhid=czy.yhid and cj.czyid=czy.czyid and cj.zt=0 inner join " + bDmqxgljs.Table
                + " js on js.yhid=cj.yhid and js.jsid=cj.jsid and js.zt=0 and js.ty=0 inner join " + bDmqxgljsglmk.Table
                + " glmk on glmk.yhid=js.yhid and glmk.jsid=js.jsid and glmk.zt=0 left join " + bBzyydm.Table
                + " yy on yy.yyid=glmk.yyid and yy.yhid='000000' where czy.zt=0 and czy.userid=" + DalBase.Literal(userid) + " and czy.yhid=" + DalBase.Literal(yhid));
            foreach (JObject yy in apps)
            {
                table.Rows.Add(yy["yyid"]?.ToString(), yy["yymc"]?.ToString(), yy["yycx"]?.ToString());
            }
            return table;
        }

        private static DataTable AppTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("yyid");
            table.Columns.Add("yymc");
            table.Columns.Add("yycx");
            return table;
        }
    }

    public static class CheckOperator
    {
        /// <summary>Throws unless one of the operator's live roles grants the action on the object; the super administrator passes.</summary>
        public static void AppCheckOperator(string czyid, string dxdm, string czdm)
        {
            object granted = DbHelper.GetSingle("select count(1) from " + bDmqxglczyjs.Table + " cj inner join " + bDmqxgljs.Table
                + " js on js.yhid=cj.yhid and js.jsid=cj.jsid and js.zt=0 and js.ty=0 where cj.czyid=" + DalBase.Literal(czyid)
                + " and cj.zt=0 and (js.jsid='000000' or exists (select 1 from " + bDmqxgljsqx.Table
                + " qx where qx.yhid=js.yhid and qx.jsid=js.jsid and qx.zt=0 and qx.dxlbdm=" + DalBase.Literal(dxdm)
                + " and qx.czdm=" + DalBase.Literal(czdm) + "))");
            if (Convert.ToInt32(granted) == 0)
            {
                throw new Exception("没有操作权限[" + dxdm + ":" + czdm + "]");
            }
        }
    }

    public static class licenseAgreement
    {
        /// <summary>
        /// A registration request for the vendor's platform: the requested licence terms and their SM3 digest.
        /// It is not a licence: only the platform issues one, SM4-encrypted with its own key.
        /// </summary>
        public static JObject permitCreate(JObject pk)
        {
            return new JObject
            {
                { "type", "permit-request" },
                { "request", pk },
                { "digest", SMCore.Digest(pk.ToString(Formatting.None)) }
            };
        }
    }
}
