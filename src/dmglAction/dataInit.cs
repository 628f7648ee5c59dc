/*
 * Serves dictionary, code-list and knowledge-base requests, plus calls to a remote safety-platform
 * service, and returns each result through Tools.HttpBackObj as a serialized defaultParame.
 * Instance methods need the constructor to authenticate the request first; they then read the body
 * from _p.bodyinfo and the caller from _p.author and Czy, and write code, msg and result back into
 * _p. Static methods read the body with Tools.BodyInfoLoad and build their own defaultParame, so
 * they run without that login check. Dictionary lists are cached in one of two ways: some are JSON
 * files in the "STORE" folder and one is a Redis entry per operator, and once written, the cached
 * copy is returned on every later call.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using AuthHelper;
using CoreDLL;
using CoreModels;
using DBCore;
using HttpHelper;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OtherHelper;
using db;
using dbll;
namespace dmglAction
{
	/// <summary>
	/// One instance handles one request: the constructor fixes the caller, and every instance
	/// method answers from that state.
	/// </summary>
	public class dataInit
	{
		/// <summary>
		/// Response envelope for the request. It also carries bodyinfo, author and _hr for the
		/// instance methods.
		/// </summary>
		private defaultParame _p;

		private JObject ObjResult;

		private JArray ArrResult;

		/// <summary>
		/// Operator record loaded from the author's yhid and userid. It supplies the ids that
		/// pubDicLoad and priDicLoad use.
		/// </summary>
		private loginCzy Czy;

		/// <summary>
		/// Created with each instance, but only the static RedisHelper methods are called in this
		/// class.
		/// </summary>
		private RedisHelper _redis = new RedisHelper(true);

		/// <summary>
		/// Shared HTTP client for the remote calls in GQAQDWLIST, ObjGQAQLOGIN and GQAQREQUEST.
		/// </summary>
		private CoreHepler _httphelper = new CoreHepler("", "", "");

		public dataInit(HttpRequest hr)
		{
			try
			{
				// If the login check or the operator load throws, construction fails and no
				// instance method can run. The rethrow passes the exception on to the caller of
				// the constructor.
				_p = AuthCheck.loginAuthorCheck(hr);
				Czy = bDmqxglczy.LoadCzy(_p.author.yhid, _p.author.userid);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The body must be a JSON array of dictionary requests. Czy.czyid is passed along, but
		/// pubDicInit does not use it.
		/// </summary>
		public string pubDicLoad()
		{
			try
			{
				ObjResult = pubDicInit(Czy.yhid, Czy.czyid, JArray.Parse(_p.bodyinfo));
				_p.code = StatusCode._ok;
				_p.msg = "公共字典下载完成";
				_p.result = ObjResult;
			}
			catch (Exception ex)
			{
				// Only msg is replaced when an exception is caught, so code keeps the value it had
				// before the try. This pattern repeats in every instance method below.
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public static string commPubDicInit(HttpRequest hr)
		{
			// Nothing here checks login. yhid and postData come straight from the posted JSON.
			JObject objInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
			string yhid = ((objInfo["yhid"] == null) ? string.Empty : objInfo["yhid"].ToString());
			string ryid = ((objInfo["ryid"] == null) ? string.Empty : objInfo["ryid"].ToString());
			// The token is turned back into text and parsed again. A real JSON array works, and so
			// does a string value that holds array text. A missing key gives an empty array, which
			// yields an empty "data" list.
			JArray postData = ((objInfo["postData"] == null) ? new JArray() : JArray.Parse(objInfo["postData"].ToString()));
			JObject data = pubDicInit(yhid, ryid, postData);
			return Tools.HttpBackObj(new defaultParame
			{
				code = StatusCode._ok,
				msg = "公共字典下载完成",
				result = data
			});
		}

		public static string commPriDicInit(HttpRequest hr)
		{
			JObject objInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
			string yhid = ((objInfo["yhid"] == null) ? string.Empty : objInfo["yhid"].ToString());
			string ryid = ((objInfo["ryid"] == null) ? string.Empty : objInfo["ryid"].ToString());
			// The staff record is looked up only to find its yhid and dwid. The reply lists all
			// active staff of that same unit.
			dm_dw_rydm model = bDmdwrydm.GetModel(yhid, ryid);
			JObject data = new JObject();
			// If no record matches, the reply is still a success, with an empty result object and
			// no "rylist".
			if (model != null)
			{
				JArray content = arrRydm(model.yhid, model.dwid);
				data.Add("rylist", content);
			}
			return Tools.HttpBackObj(new defaultParame
			{
				code = StatusCode._ok,
				msg = "业务字典下载完成",
				result = data
			});
		}

		/// <summary>
		/// Forwards to pubDicInitAction. The czyid argument is not used.
		/// </summary>
		public static JObject pubDicInit(string yhid, string czyid, JArray postData)
		{
			return pubDicInitAction(yhid, postData);
		}

		public string xzdqListLoad()
		{
			try
			{
				JObject objInfo = JObject.Parse(_p.bodyinfo);
				// A missing or empty dqid becomes "0" before the lookup.
				string dqid = ((objInfo["dqid"] == null) ? "0" : (string.IsNullOrEmpty(objInfo["dqid"].ToString()) ? "0" : objInfo["dqid"].ToString()));
				ArrResult = dbll.bBzxzdq.xzdqListLoad(dqid);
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

		public string priDicLoad()
		{
			try
			{
				// Czy.dwjb is turned into a string because priDicInit takes every argument as a
				// string.
				ArrResult = priDicInit(Czy.yhid, Czy.dwid, Czy.czyid, Czy.dwjb.ToString(), Czy.bmid, Czy.dwmc);
				_p.code = StatusCode._ok;
				_p.msg = "业务字典下载完成";
				_p.result = ArrResult;
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public static JArray priDicInit(string yhid, string dwid, string czyid, string dwjb, string bmid, string dwmc)
		{
			// The Redis key is the operator id plus "_pridic". On a hit, the stored array is
			// returned as it is, so lists built earlier keep being served until that key changes.
			JArray dicList = RedisHelper.redisArrInfoRead(czyid + "_pridic");
			if (dicList == null)
			{
				// On a miss, seven named lists are built in a fixed order and saved under the same
				// key. The "name" values are what the client matches on.
				dicList = new JArray();
				JObject dic = new JObject();
				dic.Add("name", "dwdmList");
				dic.Add("list", arrDwdm(yhid));
				dicList.Add(dic);
				dic = new JObject();
				dic.Add("name", "sjzdList");
				dic.Add("list", arrSjzd(yhid));
				dicList.Add(dic);
				dic = new JObject();
				dic.Add("name", "xtszList");
				dic.Add("list", arrXtsz(yhid, dwid));
				dicList.Add(dic);
				dic = new JObject();
				dic.Add("name", "xjdwList");
				dic.Add("list", arrXqdw(yhid, dwid, dwjb, dwmc));
				dicList.Add(dic);
				dic = new JObject();
				dic.Add("name", "rydmList");
				dic.Add("list", arrRydm(yhid, dwid));
				dicList.Add(dic);
				dic = new JObject();
				dic.Add("name", "bmdmList");
				dic.Add("list", arrBmdm(yhid, dwid));
				dicList.Add(dic);
				dic = new JObject();
				dic.Add("name", "bmryList");
				dic.Add("list", arrKsry(yhid, dwid, bmid));
				dicList.Add(dic);
				RedisHelper.redisArrInfoSave(czyid + "_pridic", dicList);
			}
			return dicList;
		}

		/// <summary>
		/// Fills each request item with a "list" picked by its dic_name. An item with any other
		/// dic_name is passed through unchanged.
		/// </summary>
		public static JObject pubDicInitAction(string yhid, JArray arrDic)
		{
			bool dicUpdate = false;
			JObject result = new JObject();
			JArray data = new JArray();
			foreach (JObject item in arrDic)
			{
				// An item without dic_name gives a null here and throws, which fails the whole
				// call.
				switch (item["dic_name"].ToString())
				{
				case "dm_sjzd":
					// JObject.Add throws if the item already has a "list" property.
					item.Add("list", arrSjzd(yhid));
					break;
				case "dm_dwdm":
					item.Add("list", arrDwdm(yhid));
					break;
				case "dm_xzdq":
					item.Add("list", arrXzdq(yhid));
					break;
				}
				data.Add(item);
			}
			// dicUpdate is always false in this method.
			result.Add("dicUpdate", dicUpdate);
			result.Add("data", data);
			return result;
		}

		private static JArray arrXzdq(string yhid)
		{
			JArray list = new JArray();
			try
			{
				// The file name does not include yhid. Whichever caller first creates the file
				// fixes its contents for every later yhid.
				if (!LogWrite.FileExist("STORE", "XZDQ_CODE", ".json"))
				{
					list = dbll.bBzxzdq.xzdqDataLoad("0", 1, yhid);
					// The list is assigned before the file is written. If the write fails, the
					// loaded data is still returned and only the error is logged.
					LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(list), "XZDQ_CODE", ".json");
				}
				else
				{
					list = JArray.Parse(LogWrite.FileRead("STORE", "XZDQ_CODE", ".json"));
				}
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrXzdq");
			}
			return list;
		}

		private static JArray arrSjzd(string yhid)
		{
			JArray list = new JArray();
			try
			{
				// The cache file is named per tenant, for example "SJZD_CODE_" + yhid, so each
				// yhid gets its own file.
				if (!LogWrite.FileExist("STORE", "SJZD_CODE_" + yhid, ".json"))
				{
					list = bDmsjzdlb.sjzdDataLoad(yhid);
					LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(list), "SJZD_CODE_" + yhid, ".json");
				}
				else
				{
					list = JArray.Parse(LogWrite.FileRead("STORE", "SJZD_CODE_" + yhid, ".json"));
				}
			}
			catch (Exception ex)
			{
				// The log tag here differs from the method name. Search the logs for "sjzdXzdq".
				LogWrite.LogCreate(ex.Message.ToString(), "sjzdXzdq");
			}
			return list;
		}

		private static JArray arrDwdm(string yhid)
		{
			JArray list = new JArray();
			try
			{
				if (!LogWrite.FileExist("STORE", "DWDM_CODE_" + yhid, ".json"))
				{
					// value and text duplicate dwid and dwmc so the rows can feed select controls
					// directly. Only rows with zt=0 and syzt=1 are kept, sorted by dqid.
					list = DbHelper.QueryArr("select dwid as value,dwmc as text,dwid,dqid,dwmc,pybm,dwlb,dwxz,lxr,lxr_dh,lng,lat from " + ConfigSetting._US + ".dbo.dm_dwdm where zt=0 and syzt=1 and yhid='" + yhid?.Replace("'", "''") + "' order by dqid asc");
					LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(list), "DWDM_CODE_" + yhid, ".json");
				}
				else
				{
					list = JArray.Parse(LogWrite.FileRead("STORE", "DWDM_CODE_" + yhid, ".json"));
				}
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrDwdm");
			}
			return list;
		}

		/// <summary>
		/// Unlike the file-cached lists, this wrapper and the next ones query every time. On
		/// failure they log and return an empty array.
		/// </summary>
		private static JArray arrXtsz(string yhid, string dwid)
		{
			JArray list = new JArray();
			try
			{
				list = bDmxtszlocal.XtszLoad(yhid, dwid);
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrXtsz");
			}
			return list;
		}

		private static JArray arrXqdw(string yhid, string dwid, string dwjb, string dwmc)
		{
			JArray list = new JArray();
			try
			{
				list = userAction.gxdwList(yhid, dwid, dwjb, dwmc);
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrXqdw");
			}
			return list;
		}

		private static JArray arrRydm(string yhid, string dwid)
		{
			JArray list = new JArray();
			try
			{
				// Active staff of one unit, oldest first by cjrq, with value/text aliases for
				// select controls.
				list = DbHelper.QueryArr("select ryid as value,xm as text,ryid,xm,xb,lxdh,zw from " + ConfigSetting._US + ".dbo.dm_dw_rydm where zt=0 and yhid='" + yhid + "' and dwid='" + dwid + "' order by cjrq asc");
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrRydm");
			}
			return list;
		}

		private static JArray arrBmdm(string yhid, string dwid)
		{
			JArray list = new JArray();
			try
			{
				// The "-1" is passed to userAction.arrbmlist as it stands.
				list = userAction.arrbmlist(yhid, dwid, "-1");
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrBmdm");
			}
			return list;
		}

		private static JArray arrKsry(string yhid, string dwid, string bmid)
		{
			JArray list = new JArray();
			try
			{
				// Same columns as arrRydm, further narrowed to one bmid.
				list = DbHelper.QueryArr("select ryid as value,xm as text,ryid,xm,xb,lxdh,zw from " + ConfigSetting._US + ".dbo.dm_dw_rydm where zt=0 and yhid='" + yhid + "' and dwid='" + dwid + "' and bmid ='" + bmid + "' order by cjrq asc");
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrKsry");
			}
			return list;
		}

		public string mindlist()
		{
			try
			{
				// Each row gives key/title/value/label, where the title is the name followed by
				// the IP in brackets. Only rows for the author's dwid and yhid with zt=0 and ty=0
				// are read.
				JArray list = DbHelper.QueryArr("select mid as [key],mmc+'['+mip+']' as title,mid as value,mmc+'['+mip+']' as label from " + ConfigSetting._EDU + ".dbo.dm_mindinfo where zt=0 and dwid='" + _p.author.dwid + "' and yhid='" + _p.author.yhid + "' and ty=0 order by mid asc");
				_p.code = StatusCode._ok;
				_p.msg = "数据读取成功";
				_p.result = list;
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public string eventlist()
		{
			try
			{
				// Filtered by yhid only, not dwid.
				JArray list = DbHelper.QueryArr("select eventcode as [key],eventtext as title,eventcode as value,eventtext as label from " + ConfigSetting._EDU + ".dbo.dm_event where zt=0 and  yhid='" + _p.author.yhid + "' and ty=0 order by eventcode asc");
				_p.code = StatusCode._ok;
				_p.msg = "数据读取成功";
				_p.result = list;
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public string locationlist()
		{
			try
			{
				// Ordered by locationtype, so rows of one type come out together.
				JArray list = DbHelper.QueryArr("select locationid,locationid as [key],locationid as value,locationname as title,locationname as label,locationname,locationtype,locationinfo from " + ConfigSetting._EDU + ".dbo.dm_location where zt=0 and  yhid='" + _p.author.yhid + "' and  dwid='" + _p.author.dwid + "' and ty=0 order by locationtype asc");
				_p.code = StatusCode._ok;
				_p.msg = "数据读取成功";
				_p.result = list;
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public string sjzdLoad()
		{
			try
			{
				// The author's yhid is used when no operator record was loaded.
				string yhid = ((Czy == null) ? _p.author.yhid : Czy.yhid);
				ArrResult = arrSjzd(yhid);
				_p.code = StatusCode._ok;
				_p.msg = "数据字典下载完成";
				_p.result = ArrResult;
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public string GQAQDWLIST()
		{
			try
			{
				JObject objInfo = JObject.Parse(_p.bodyinfo);
				// The request's uuid is sent as "mac" and its clientid as "mbid". Keys missing
				// from the body are sent as null.
				JObject content = new JObject
				{
					{
						"mac",
						objInfo["uuid"]
					},
					{
						"mbid",
						objInfo["clientid"]
					}
				};
				JObject answer = JObject.Parse(CoreHepler.GetResponseString(_httphelper.HttpSend("http://safety-platform.example/pjsapi/ajom/apiGetuserlist", "POST", null, content.ToString(), null)));
				// statusCode is compared as text. If the key is absent, the call throws and the
				// exception message becomes msg.
				if (answer["statusCode"].ToString() == "200")
				{
					// "data" holds JSON text that is parsed again. Its "oYhdm" array becomes the
					// result.
					JArray list = JArray.Parse(JObject.Parse(answer["data"].ToString())["oYhdm"].ToString());
					_p.result = list;
					_p.code = StatusCode._ok;
					_p.msg = "数据读取成功";
				}
				else
				{
					_p.msg = answer["message"].ToString();
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		/// <summary>
		/// Sends the login to the remote service and reshapes the first employee it returns. A
		/// non-200 reply throws with the remote message, so every caller's catch reports it.
		/// </summary>
		private JObject ObjGQAQLOGIN(string gq_yhid, string gq_mbid, string gq_gh, string gq_lxdh, string guid)
		{
			JObject content = new JObject
			{
				{ "yhid", gq_yhid },
				{ "mbid", gq_mbid },
				{ "gh", gq_gh },
				{ "lxdh", gq_lxdh },
				{ "yguid", guid }
			};
			JObject answer = JObject.Parse(CoreHepler.GetResponseString(_httphelper.HttpSend("http://safety-platform.example/pjsapi/ajom/apiClientlogin", "POST", null, content.ToString(), null)));
			if (answer["statusCode"].ToString() == "200")
			{
				// Only element 0 of "oYgdm" is used. An empty array throws here.
				JObject employee = JObject.Parse(JArray.Parse(JObject.Parse(answer["data"].ToString())["oYgdm"].ToString())[0].ToString());
				string po = employee["po"].ToString();
				// The base64 photo in "po" is saved under the EmployeeGuid. The returned name is
				// then turned into an absolute URL on this request's scheme and host.
				string fileName = ImageHelper.Base64toHttpUrl(_p._hr, po, employee["EmployeeGuid"].ToString(), "GQAQ");
				JObject result = new JObject();
				result.Add("yhid", gq_yhid);
				result.Add("EmployeeGuid", employee["EmployeeGuid"].ToString());
				result.Add("EmployeeSn", employee["EmployeeSn"].ToString());
				result.Add("EmployeeName", employee["EmployeeName"].ToString());
				result.Add("CompanyName", employee["CompanyName"].ToString());
				result.Add("EmployeeMobilePhone", employee["EmployeeMobilePhone"].ToString());
				result.Add("po", _p._hr.Scheme + "://" + _p._hr.Host.ToString() + "/telveria/app/dmglAPI/" + fileName);
				return result;
			}
			throw new Exception(answer["message"].ToString());
		}

		public string GQAQLOGIN()
		{
			try
			{
				JObject objInfo = JObject.Parse(_p.bodyinfo);
				string userid = _p.author.userid;
				string yhid = _p.author.yhid;
				string gq_yhid = ((objInfo["gq_yhid"] == null) ? string.Empty : objInfo["gq_yhid"].ToString());
				string gq_mbid = ((objInfo["gq_mbid"] == null) ? string.Empty : objInfo["gq_mbid"].ToString());
				string gq_gh = ((objInfo["gq_gh"] == null) ? string.Empty : objInfo["gq_gh"].ToString());
				string gq_lxdh = ((objInfo["gq_lxdh"] == null) ? string.Empty : objInfo["gq_lxdh"].ToString());
				// A remote login is attempted only if the author has an active registration row.
				// Without one, the reply is an error and nothing is sent out.
				DataTable registers = DbHelper.Query($"select * from {ConfigSetting._AU}.dbo.sj_registerinfo where yhid='{yhid}' and userid='{userid}' and ty=0 and zt=0").Tables[0];
				registers.Dispose();
				if (registers.Rows.Count > 0)
				{
					JObject result = ObjGQAQLOGIN(gq_yhid, gq_mbid, gq_gh, gq_lxdh, "");
					// The remote EmployeeGuid becomes the bound account, with quotes doubled for
					// the SQL below.
					string gq_account = result["EmployeeGuid"].ToString().Replace("'", "''");
					DataTable binds = DbHelper.Query($"select * from {ConfigSetting._AU}.dbo.sj_registerinfo_bind where yhid='{yhid}' and userid='{userid}' and bind_userid='{gq_account}' and userid_dyb='GQAQ' and zt=0").Tables[0];
					binds.Dispose();
					// A bind row is inserted only the first time. Later logins with the same
					// account reuse the existing row.
					if (binds.Rows.Count == 0)
					{
						// The values are positional. gq_yhid goes into the seventh column, which
						// GQAQAUTOLOGIN reads back as "bz", so this order must match the table's
						// column order.
						DbHelper.ExecuteSql($"insert into {ConfigSetting._AU}.dbo.sj_registerinfo_bind values ('{yhid}',REPLACE(NEWID(),'-',''),'{userid}','{gq_account}','gqaq',GETDATE(),'{gq_yhid.Replace("'", "''")}',0,GETDATE())");
					}
					_p.code = StatusCode._ok;
					_p.msg = "身份验证成功";
					_p.result = result;
				}
				else
				{
					_p.msg = "无效的注册身份信息";
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public string GQAQAUTOLOGIN()
		{
			try
			{
				// Only the first active bind row is used, even when several match.
				DataTable binds = DbHelper.Query($"select * from {ConfigSetting._AU}.dbo.sj_registerinfo_bind where yhid='{_p.author.yhid}' and userid='{_p.author.userid}' and userid_dyb='gqaq' and zt=0").Tables[0];
				binds.Dispose();
				if (binds.Rows.Count > 0)
				{
					string gq_account = binds.Rows[0]["bind_userid"].ToString();
					string gq_yhid = binds.Rows[0]["bz"].ToString();
					// The stored account is sent as yguid, with mbid, gh and lxdh left empty.
					JObject result = ObjGQAQLOGIN(gq_yhid, "", "", "", gq_account);
					_p.code = StatusCode._ok;
					_p.msg = "身份验证成功";
					_p.result = result;
				}
				else
				{
					_p.msg = "未绑定有效的身份信息";
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public string GQAQREQUEST()
		{
			try
			{
				JObject objInfo = JObject.Parse(_p.bodyinfo);
				string action = ((objInfo["action"] == null) ? string.Empty : objInfo["action"].ToString());
				string postData = ((objInfo["postdata"] == null) ? string.Empty : objInfo["postdata"].ToString());
				if (!string.IsNullOrEmpty(action))
				{
					// action is added to the base address, and postdata is forwarded as the raw
					// request body. The reply must parse as a JSON object, or the catch reports
					// the parse error.
					string responseString = CoreHepler.GetResponseString(_httphelper.HttpSend("http://safety-platform.example/" + action, "POST", null, postData, null));
					ObjResult = JObject.Parse(responseString);
					_p.code = StatusCode._ok;
					_p.msg = "数据请求完成";
					_p.result = ObjResult;
				}
				else
				{
					_p.msg = "无效的请求参数【action】";
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		/// <summary>
		/// Creates or updates a knowledge-base article under the fixed "000000" yhid and dwid.
		/// Fields missing from the body keep their stored values. The checks run in order, and the
		/// first failing one sets msg and stops the save.
		/// </summary>
		public static string zskSave(HttpRequest hr)
		{
			defaultParame _p = new defaultParame();
			_p.code = StatusCode._error;
			_p.msg = string.Empty;
			try
			{
				JObject objInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
				string zsid = ((objInfo["zsid"] == null) ? string.Empty : objInfo["zsid"].ToString());
				dm_zsk model = bDmzsk.GetModel("000000", zsid);
				bool addstate = false;
				// A new article keeps the supplied zsid, or gets a 32-character GUID in "N" format
				// when zsid is empty.
				if (model == null)
				{
					model = new dm_zsk();
					model.yhid = "000000";
					model.zsid = (string.IsNullOrEmpty(zsid) ? Guid.NewGuid().ToString("N") : zsid);
					model.ty = false;
					model.dwid = "000000";
					model.zt = 0;
					model.cjrq = DateTime.Now;
					model.cjr = ((objInfo["cjr"] == null) ? string.Empty : objInfo["cjr"].ToString());
					model.cjrid = ((objInfo["cjrid"] == null) ? string.Empty : objInfo["cjrid"].ToString());
					object maxxh = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk where yhid='{model.yhid}' and dwid='{model.dwid}'");
					// xh continues from the current maximum. For example, a maximum of 7 gives 8,
					// and a null result gives 1.
					if (maxxh == null)
					{
						model.xh = 1;
					}
					else
					{
						model.xh = Convert.ToInt32(maxxh) + 1;
					}
					addstate = true;
				}
				model.title = ((objInfo["title"] == null) ? model.title : Convert.ToString(objInfo["title"]));
				model.description = ((objInfo["description"] == null) ? model.description : Convert.ToString(objInfo["description"]));
				model.groupid = ((objInfo["groupid"] == null) ? model.groupid : Convert.ToString(objInfo["groupid"]));
				// groupname is taken from the group record. An unknown groupid leaves it empty,
				// which the "series" check below rejects.
				if (!string.IsNullOrEmpty(model.groupid))
				{
					dm_zsk_group group = bDmzskgroup.GetModel(model.yhid, model.groupid);
					if (group != null)
					{
						model.groupname = group.groupname;
					}
				}
				// code is rebuilt from the title on every save, so a renamed title always
				// refreshes it.
				model.code = Tools.GetChineseSpell(model.title);
				model.badge = ((objInfo["badge"] == null) ? model.badge : Convert.ToString(objInfo["badge"]));
				model.liststyle = ((objInfo["liststyle"] == null) ? model.liststyle : Convert.ToString(objInfo["liststyle"]));
				// Full-width and ASCII commas and full-width semicolons are all turned into ";".
				// For example, "a，b,c；d" becomes "a;b;c;d".
				model.keywords = ((objInfo["keywords"] == null) ? model.keywords : Convert.ToString(objInfo["keywords"]).Replace("；", ";").Replace(",", ";")
					.Replace("，", ";"));
				model.author = ((objInfo["author"] == null) ? model.author : Convert.ToString(objInfo["author"]));
				model.tags = ((objInfo["tags"] == null) ? model.tags : Convert.ToString(objInfo["tags"]));
				model.tags_id = ((objInfo["tags_id"] == null) ? model.tags_id : Convert.ToString(objInfo["tags_id"]));
				// A matching tag type overrides any tags text from the body and sets tags_pid.
				if (!string.IsNullOrEmpty(model.tags_id))
				{
					dm_zsk_tagtype tagtype = bDmzsktagtype.GetModel("000000", model.tags_id);
					if (tagtype != null)
					{
						model.tags = tagtype.mc;
						model.tags_pid = tagtype.pid;
					}
				}
				model.xqph = ((objInfo["xqph"] == null) ? model.xqph : Convert.ToString(objInfo["xqph"]).Replace("；", ";").Replace(",", ";")
					.Replace("，", ";"));
				// publistime is reset to the current time whenever the body omits it or leaves it
				// empty, even on updates.
				model.publistime = ((objInfo["publistime"] == null || string.IsNullOrEmpty(objInfo["publistime"].ToString())) ? DateTime.Now : Convert.ToDateTime(objInfo["publistime"].ToString()));
				model.sfyc = ((objInfo["sfyc"] == null || string.IsNullOrEmpty(objInfo["sfyc"].ToString())) ? model.sfyc : Convert.ToBoolean(objInfo["sfyc"]));
				// yc_author is read only when sfyc is false, which is also the only case where the
				// check below requires it.
				if (!model.sfyc)
				{
					model.yc_author = ((objInfo["yc_author"] == null) ? model.yc_author : Convert.ToString(objInfo["yc_author"]));
				}
				model.bz = ((objInfo["bz"] == null) ? model.bz : Convert.ToString(objInfo["bz"]));
				model.last_modified = DateTime.Now;
				if (string.IsNullOrEmpty(model.title))
				{
					_p.msg = "标题不能为空";
				}
				else if (string.IsNullOrEmpty(model.description))
				{
					_p.msg = "简介不能为空";
				}
				else if (string.IsNullOrEmpty(model.liststyle))
				{
					_p.msg = "列表样式不能为空";
				}
				else if (string.IsNullOrEmpty(model.keywords))
				{
					_p.msg = "关键字不能为空";
				}
				else if (string.IsNullOrEmpty(model.author))
				{
					_p.msg = "作者不能为空";
				}
				else if (string.IsNullOrEmpty(model.tags))
				{
					_p.msg = "知识库分类不能为空";
				}
				else if (!model.sfyc && string.IsNullOrEmpty(model.yc_author))
				{
					_p.msg = "原创作者不能为空";
				}
				else if (model.ty)
				{
					_p.msg = "已停用数据不能变更";
				}
				else if (!string.IsNullOrEmpty(model.groupid) && string.IsNullOrEmpty(model.groupname))
				{
					_p.msg = "无效的文章系列信息";
				}
				else if (bDmzsk.GetModelFilter(model.yhid, $" and title='{model.title.Replace("'", "''")}' and dwid='{model.dwid}' and zsid<>'{model.zsid?.Replace("'", "''")}'").Count > 0)
				{
					_p.msg = "已有相同名称的标题存在";
				}
				// An empty msg means every check passed. Only then is the record written.
				if (string.IsNullOrEmpty(_p.msg))
				{
					if (addstate)
					{
						bDmzsk.Add(model);
					}
					else
					{
						bDmzsk.Update(model);
					}
					_p.code = StatusCode._ok;
					_p.msg = "数据提交完成";
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public static string zskState(HttpRequest hr)
		{
			defaultParame _p = new defaultParame();
			_p.code = StatusCode._error;
			_p.msg = string.Empty;
			try
			{
				// _p._hr is set because ImageHelper.Base64toHttpUrl takes it.
				_p._hr = hr;
				JObject objInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
				string zsid = ((objInfo["zsid"] == null) ? string.Empty : objInfo["zsid"].ToString());
				dm_zsk model = bDmzsk.GetModel("000000", zsid);
				if (model != null)
				{
					// Whatever imgBase holds, even empty, goes to ImageHelper, and the returned
					// URL replaces viewimgurl.
					string imgBase = ((objInfo["imgBase"] == null) ? string.Empty : objInfo["imgBase"].ToString());
					string viewimgurl = ImageHelper.Base64toHttpUrl(_p._hr, imgBase, model.zsid, "ZSK");
					model.viewimgurl = viewimgurl;
					model.last_modified = DateTime.Now;
					bDmzsk.Update(model);
					_p.code = StatusCode._ok;
					_p.msg = "图片上传完成";
				}
				else
				{
					_p.msg = "无效的知识库信息";
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public static string zskInfoState(HttpRequest hr)
		{
			defaultParame _p = new defaultParame();
			_p.code = StatusCode._error;
			_p.msg = string.Empty;
			try
			{
				JObject objInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
				string zsid = ((objInfo["zsid"] == null) ? string.Empty : objInfo["zsid"].ToString());
				string sjid = ((objInfo["sjid"] == null) ? string.Empty : objInfo["sjid"].ToString());
				dm_zsk model = bDmzsk.GetModel("000000", zsid);
				if (model != null)
				{
					dm_zsk_info info = bDmzskinfo.GetModel(model.yhid, sjid);
					bool addstate = false;
					// Unlike zskSave, a new entry always gets a fresh sjid, even when one was
					// sent.
					if (info == null)
					{
						info = new dm_zsk_info();
						info.yhid = model.yhid;
						info.sjid = Guid.NewGuid().ToString("N");
						info.zsid = model.zsid;
						info.zt = 0;
						// An xh in the body is used as given. Otherwise it is the maximum plus
						// one, and it stays at the model default if the maximum is null.
						if (objInfo["xh"] != null)
						{
							info.xh = Convert.ToInt32(objInfo["xh"]);
						}
						else
						{
							object maxxh = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk_info where yhid='{model.yhid}' and zsid='{model.zsid}'");
							if (maxxh != null)
							{
								info.xh = Convert.ToInt32(maxxh) + 1;
							}
						}
						addstate = true;
					}
					info.infotype = ((objInfo["infotype"] == null) ? info.infotype : Convert.ToString(objInfo["infotype"]));
					info.pinfo = ((objInfo["pinfo"] == null) ? info.pinfo : Convert.ToString(objInfo["pinfo"]));
					info.info = ((objInfo["info"] == null) ? info.info : Convert.ToString(objInfo["info"]));
					info.bz = ((objInfo["bz"] == null) ? info.bz : Convert.ToString(objInfo["bz"]));
					info.last_modified = DateTime.Now;
					// The duplicate check runs only when adding. It rejects an entry with the same
					// zsid, xh and infotype.
					if (addstate && bDmzskinfo.GetModelFilter(info.yhid, $" and zsid='{info.zsid}' and xh='{info.xh}'  and infotype='{info.infotype?.Replace("'", "''")}' ").Count > 0)
					{
						_p.msg = "已有相同名称的内容存在";
					}
					if (string.IsNullOrEmpty(_p.msg))
					{
						if (addstate)
						{
							bDmzskinfo.Add(info);
						}
						else
						{
							bDmzskinfo.Update(info);
						}
						_p.code = StatusCode._ok;
						_p.msg = "内容提交完成";
					}
				}
				else
				{
					_p.msg = "无效的知识库内容";
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public static async Task<string> zskFileUpload(IFormFile file, HttpRequest Request)
		{
			defaultParame _p = new defaultParame();
			_p.code = StatusCode._error;
			_p.msg = string.Empty;
			try
			{
				// The early returns inside the try still go through Tools.HttpBackObj, just as the
				// normal path does.
				if (file == null || file.Length == 0L)
				{
					_p.msg = "没有接收到文件";
					return Tools.HttpBackObj(_p);
				}
				string folder = "files";
				string zsid = Request.Form["zsid"];
				string sjid = Request.Form["sjid"];
				string yhid = Request.Form["yhid"];
				string dwid = Request.Form["dwid"];
				string key = "ZSK";
				dm_zsk model = bDmzsk.GetModel(yhid, zsid);
				if (model == null)
				{
					_p.msg = "无效的知识库内容";
					return Tools.HttpBackObj(_p);
				}
				// The article's dwid must equal the form's dwid, so one unit cannot attach files
				// to another unit's article.
				if (model.dwid != dwid)
				{
					_p.msg = "非本单位数据不能操作";
					return Tools.HttpBackObj(_p);
				}
				dm_zsk_info info = bDmzskinfo.GetModel(model.yhid, sjid);
				bool addstate = false;
				if (info == null)
				{
					info = new dm_zsk_info();
					info.yhid = model.yhid;
					info.sjid = Guid.NewGuid().ToString("N");
					info.zsid = model.zsid;
					info.zt = 0;
					object maxxh = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk_info where yhid='{model.yhid}' and zsid='{model.zsid}'");
					if (maxxh == null)
					{
						info.xh = 1;
					}
					else
					{
						info.xh = Convert.ToInt32(maxxh) + 1;
					}
					addstate = true;
				}
				info.infotype = (string.IsNullOrEmpty(Request.Form["infotype"]) ? info.infotype : Convert.ToString(Request.Form["infotype"]));
				// The file name is the current date plus the entry's sjid. The entry is written
				// only after the upload returns, so a failed upload leaves no record.
				JObject upload = await ywAction.FileUploadSave(Request, file, folder, DateTime.Now.ToString("yyyyMMdd") + "_" + info.sjid, key, "");
				// The stored content is the uploaded file's URL, and bz is set to the size the
				// upload reports.
				info.info = ((upload["url"] == null) ? string.Empty : upload["url"].ToString());
				info.bz = ((upload["size"] == null) ? string.Empty : upload["size"].ToString());
				info.last_modified = DateTime.Now;
				if (addstate)
				{
					bDmzskinfo.Add(info);
				}
				else
				{
					bDmzskinfo.Update(info);
				}
				_p.code = StatusCode._ok;
				_p.msg = "内容提交完成";
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public static string zskGroupList()
		{
			defaultParame _p = new defaultParame();
			_p.code = StatusCode._error;
			_p.msg = string.Empty;
			try
			{
				// Lists every active group under the fixed yhid and dwid, with no paging.
				JArray content = DbHelper.QueryArr("select groupid,groupname,totalnum,groupinfo,bz from " + ConfigSetting._HT + ".dbo.dm_zsk_group where zt=0 and yhid='000000' and dwid='000000'");
				_p.code = StatusCode._ok;
				_p.msg = "数据读取成功";
				_p.result = content;
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public static string zskGroupState(HttpRequest hr)
		{
			defaultParame _p = new defaultParame();
			_p.code = StatusCode._error;
			_p.msg = string.Empty;
			try
			{
				JObject objInfo = JObject.Parse(Tools.BodyInfoLoad(hr));
				string groupid = ((objInfo["groupid"] == null) ? string.Empty : objInfo["groupid"].ToString());
				dm_zsk_group group = bDmzskgroup.GetModel("000000", groupid);
				bool addstate = false;
				if (group == null)
				{
					group = new dm_zsk_group();
					group.yhid = "000000";
					group.groupid = Guid.NewGuid().ToString("N");
					group.dwid = "000000";
					group.zt = 0;
					group.cjrq = DateTime.Now;
					// When cjr or cjrid is absent, it falls back to groupname, which has not yet
					// been set from the body at this point.
					group.cjr = ((objInfo["cjr"] == null) ? group.groupname : Convert.ToString(objInfo["cjr"]));
					group.cjrid = ((objInfo["cjrid"] == null) ? group.groupname : Convert.ToString(objInfo["cjrid"]));
					group.last_modified = DateTime.Now;
					addstate = true;
				}
				group.groupname = ((objInfo["groupname"] == null) ? group.groupname : Convert.ToString(objInfo["groupname"]));
				// A totalnum that is present but not numeric throws, and its message becomes msg.
				group.totalnum = ((objInfo["totalnum"] == null || string.IsNullOrEmpty(objInfo["totalnum"].ToString())) ? group.totalnum : Convert.ToInt32(objInfo["totalnum"]));
				group.groupinfo = ((objInfo["groupinfo"] == null) ? group.groupinfo : Convert.ToString(objInfo["groupinfo"]));
				group.bz = ((objInfo["bz"] == null) ? group.bz : Convert.ToString(objInfo["bz"]));
				if (string.IsNullOrEmpty(group.groupname))
				{
					_p.msg = "文章系列名称不能为空";
				}
				else if (string.IsNullOrEmpty(group.groupinfo))
				{
					_p.msg = "文章系列介绍信息不能为空";
				}
				else if (bDmzskgroup.GetModelFilter("000000", $" and yhid='000000' and dwid='000000' and groupname='{group.groupname.Replace("'", "''")}' and groupid<>'{group.groupid?.Replace("'", "''")}'").Count > 0)
				{
					_p.msg = "已有相同的名称存在";
				}
				if (string.IsNullOrEmpty(_p.msg))
				{
					if (addstate)
					{
						bDmzskgroup.Add(group);
					}
					else
					{
						bDmzskgroup.Update(group);
					}
					_p.code = StatusCode._ok;
					_p.msg = "数据提交完成";
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}
	}
}
