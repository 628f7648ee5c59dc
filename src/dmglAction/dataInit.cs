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
	public class dataInit
	{
		private defaultParame _p;

		private JObject ObjResult;

		private JArray ArrResult;

		private loginCzy Czy;

		private RedisHelper _redis = new RedisHelper(true);

		private CoreHepler _httphelper = new CoreHepler("", "", "");

		public dataInit(HttpRequest hr)
		{
			try
			{
				_p = AuthCheck.loginAuthorCheck(hr);
				Czy = bDmqxglczy.LoadCzy(_p.author.yhid, _p.author.userid);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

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
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		public static string commPubDicInit(HttpRequest hr)
		{
			JObject jObject = JObject.Parse(Tools.BodyInfoLoad(hr));
			string yhid = ((jObject["yhid"] == null) ? string.Empty : jObject["yhid"].ToString());
			string text = ((jObject["ryid"] == null) ? string.Empty : jObject["ryid"].ToString());
			JArray postData = ((jObject["postData"] == null) ? new JArray() : JArray.Parse(jObject["postData"].ToString()));
			JObject data = pubDicInit(yhid, text, postData);
			return Tools.HttpBackObj(new defaultParame
			{
				code = StatusCode._ok,
				msg = "公共字典下载完成",
				result = data
			});
		}

		public static string commPriDicInit(HttpRequest hr)
		{
			JObject jObject = JObject.Parse(Tools.BodyInfoLoad(hr));
			string yhid = ((jObject["yhid"] == null) ? string.Empty : jObject["yhid"].ToString());
			string ryid = ((jObject["ryid"] == null) ? string.Empty : jObject["ryid"].ToString());
			dm_dw_rydm model = bDmdwrydm.GetModel(yhid, ryid);
			JObject jObject2 = new JObject();
			if (model != null)
			{
				JArray content = arrRydm(model.yhid, model.dwid);
				jObject2.Add("rylist", content);
			}
			return Tools.HttpBackObj(new defaultParame
			{
				code = StatusCode._ok,
				msg = "业务字典下载完成",
				result = jObject2
			});
		}

		public static JObject pubDicInit(string yhid, string czyid, JArray postData)
		{
			return pubDicInitAction(yhid, postData);
		}

		public string xzdqListLoad()
		{
			try
			{
				JObject jObject = JObject.Parse(_p.bodyinfo);
				string dqid = ((jObject["dqid"] == null) ? "0" : (string.IsNullOrEmpty(jObject["dqid"].ToString()) ? "0" : jObject["dqid"].ToString()));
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
			JArray jArray = RedisHelper.redisArrInfoRead(czyid + "_pridic");
			if (jArray == null)
			{
				jArray = new JArray();
				JObject jObject = new JObject();
				jObject = new JObject();
				jObject.Add("name", "dwdmList");
				jObject.Add("list", arrDwdm(yhid));
				jArray.Add(jObject);
				jObject = new JObject();
				jObject.Add("name", "sjzdList");
				jObject.Add("list", arrSjzd(yhid));
				jArray.Add(jObject);
				jObject = new JObject();
				jObject.Add("name", "xtszList");
				jObject.Add("list", arrXtsz(yhid, dwid));
				jArray.Add(jObject);
				jObject = new JObject();
				jObject.Add("name", "xjdwList");
				jObject.Add("list", arrXqdw(yhid, dwid, dwjb, dwmc));
				jArray.Add(jObject);
				jObject = new JObject();
				jObject.Add("name", "rydmList");
				jObject.Add("list", arrRydm(yhid, dwid));
				jArray.Add(jObject);
				jObject = new JObject();
				jObject.Add("name", "bmdmList");
				jObject.Add("list", arrBmdm(yhid, dwid));
				jArray.Add(jObject);
				jObject = new JObject();
				jObject.Add("name", "bmryList");
				jObject.Add("list", arrKsry(yhid, dwid, bmid));
				jArray.Add(jObject);
				RedisHelper.redisArrInfoSave(czyid + "_pridic", jArray);
			}
			return jArray;
		}

		public static JObject pubDicInitAction(string yhid, JArray arrDic)
		{
			bool dicUpdate = false;
			JObject jObject = new JObject();
			JArray jArray = new JArray();
			foreach (JObject item in arrDic)
			{
				switch (item["dic_name"].ToString())
				{
				case "dm_sjzd":
					item.Add("list", arrSjzd(yhid));
					break;
				case "dm_dwdm":
					item.Add("list", arrDwdm(yhid));
					break;
				case "dm_xzdq":
					item.Add("list", arrXzdq(yhid));
					break;
				}
				jArray.Add(item);
			}
			jObject.Add("dicUpdate", dicUpdate);
			jObject.Add("data", jArray);
			return jObject;
		}

		private static JArray arrXzdq(string yhid)
		{
			JArray jArray = new JArray();
			try
			{
				if (!LogWrite.FileExist("STORE", "XZDQ_CODE", ".json"))
				{
					jArray = dbll.bBzxzdq.xzdqDataLoad("0", 1, yhid);
					LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(jArray), "XZDQ_CODE", ".json");
				}
				else
				{
					jArray = JArray.Parse(LogWrite.FileRead("STORE", "XZDQ_CODE", ".json"));
				}
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrXzdq");
			}
			return jArray;
		}

		private static JArray arrSjzd(string yhid)
		{
			JArray jArray = new JArray();
			try
			{
				if (!LogWrite.FileExist("STORE", "SJZD_CODE_" + yhid, ".json"))
				{
					jArray = bDmsjzdlb.sjzdDataLoad(yhid);
					LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(jArray), "SJZD_CODE_" + yhid, ".json");
				}
				else
				{
					jArray = JArray.Parse(LogWrite.FileRead("STORE", "SJZD_CODE_" + yhid, ".json"));
				}
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "sjzdXzdq");
			}
			return jArray;
		}

		private static JArray arrDwdm(string yhid)
		{
			JArray jArray = new JArray();
			try
			{
				if (!LogWrite.FileExist("STORE", "DWDM_CODE_" + yhid, ".json"))
				{
					jArray = DbHelper.QueryArr("select dwid as value,dwmc as text,dwid,dqid,dwmc,pybm,dwlb,dwxz,lxr,lxr_dh,lng,lat from " + ConfigSetting._US + ".dbo.dm_dwdm where zt=0 and syzt=1 and yhid='" + yhid?.Replace("'", "''") + "' order by dqid asc");
					LogWrite.FileCreate("STORE", JsonConvert.SerializeObject(jArray), "DWDM_CODE_" + yhid, ".json");
				}
				else
				{
					jArray = JArray.Parse(LogWrite.FileRead("STORE", "DWDM_CODE_" + yhid, ".json"));
				}
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrDwdm");
			}
			return jArray;
		}

		private static JArray arrXtsz(string yhid, string dwid)
		{
			JArray jArray = new JArray();
			try
			{
				jArray = bDmxtszlocal.XtszLoad(yhid, dwid);
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrXtsz");
			}
			return jArray;
		}

		private static JArray arrXqdw(string yhid, string dwid, string dwjb, string dwmc)
		{
			JArray jArray = new JArray();
			try
			{
				jArray = userAction.gxdwList(yhid, dwid, dwjb, dwmc);
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrXqdw");
			}
			return jArray;
		}

		private static JArray arrRydm(string yhid, string dwid)
		{
			JArray jArray = new JArray();
			try
			{
				jArray = DbHelper.QueryArr("select ryid as value,xm as text,ryid,xm,xb,lxdh,zw from " + ConfigSetting._US + ".dbo.dm_dw_rydm where zt=0 and yhid='" + yhid + "' and dwid='" + dwid + "' order by cjrq asc");
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrRydm");
			}
			return jArray;
		}

		private static JArray arrBmdm(string yhid, string dwid)
		{
			JArray jArray = new JArray();
			try
			{
				jArray = userAction.arrbmlist(yhid, dwid, "-1");
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrBmdm");
			}
			return jArray;
		}

		private static JArray arrKsry(string yhid, string dwid, string bmid)
		{
			JArray jArray = new JArray();
			try
			{
				jArray = DbHelper.QueryArr("select ryid as value,xm as text,ryid,xm,xb,lxdh,zw from " + ConfigSetting._US + ".dbo.dm_dw_rydm where zt=0 and yhid='" + yhid + "' and dwid='" + dwid + "' and bmid ='" + bmid + "' order by cjrq asc");
			}
			catch (Exception ex)
			{
				LogWrite.LogCreate(ex.Message.ToString(), "arrKsry");
			}
			return jArray;
		}

		public string mindlist()
		{
			try
			{
				JArray jArray = DbHelper.QueryArr("select mid as [key],mmc+'['+mip+']' as title,mid as value,mmc+'['+mip+']' as label from " + ConfigSetting._EDU + ".dbo.dm_mindinfo where zt=0 and dwid='" + _p.author.dwid + "' and yhid='" + _p.author.yhid + "' and ty=0 order by mid asc");
				_p.code = StatusCode._ok;
				_p.msg = "数据读取成功";
				_p.result = jArray;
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
				JArray jArray = DbHelper.QueryArr("select eventcode as [key],eventtext as title,eventcode as value,eventtext as label from " + ConfigSetting._EDU + ".dbo.dm_event where zt=0 and  yhid='" + _p.author.yhid + "' and ty=0 order by eventcode asc");
				_p.code = StatusCode._ok;
				_p.msg = "数据读取成功";
				_p.result = jArray;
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
				JArray jArray = DbHelper.QueryArr("select locationid,locationid as [key],locationid as value,locationname as title,locationname as label,locationname,locationtype,locationinfo from " + ConfigSetting._EDU + ".dbo.dm_location where zt=0 and  yhid='" + _p.author.yhid + "' and  dwid='" + _p.author.dwid + "' and ty=0 order by locationtype asc");
				_p.code = StatusCode._ok;
				_p.msg = "数据读取成功";
				_p.result = jArray;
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
				JObject jObject = JObject.Parse(_p.bodyinfo);
				JObject content = new JObject
				{
					{
						"mac",
						jObject["uuid"]
					},
					{
						"mbid",
						jObject["clientid"]
					}
				};
				JObject jObject2 = JObject.Parse(CoreHepler.GetResponseString(_httphelper.HttpSend("http://safety-platform.example/pjsapi/ajom/apiGetuserlist", "POST", null, content.ToString(), null)));
				if (jObject2["statusCode"].ToString() == "200")
				{
					JArray jArray = JArray.Parse(JObject.Parse(jObject2["data"].ToString())["oYhdm"].ToString());
					_p.result = jArray;
					_p.code = StatusCode._ok;
					_p.msg = "数据读取成功";
				}
				else
				{
					_p.msg = jObject2["message"].ToString();
				}
			}
			catch (Exception ex)
			{
				_p.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(_p);
		}

		private JObject ObjGQAQLOGIN(string gq_yhid, string gq_mbid, string gq_gh, string gq_lxdh, string guid)
		{
			JObject jObject = new JObject
			{
				{ "yhid", gq_yhid },
				{ "mbid", gq_mbid },
				{ "gh", gq_gh },
				{ "lxdh", gq_lxdh },
				{ "yguid", guid }
			};
			JObject jObject2 = JObject.Parse(CoreHepler.GetResponseString(_httphelper.HttpSend("http://safety-platform.example/pjsapi/ajom/apiClientlogin", "POST", null, jObject.ToString(), null)));
			if (jObject2["statusCode"].ToString() == "200")
			{
				JObject jObject3 = JObject.Parse(JArray.Parse(JObject.Parse(jObject2["data"].ToString())["oYgdm"].ToString())[0].ToString());
				string text = jObject3["po"].ToString();
				string fileName = ImageHelper.Base64toHttpUrl(_p._hr, text, jObject3["EmployeeGuid"].ToString(), "GQAQ");
				JObject jObject4 = new JObject();
				jObject4.Add("yhid", gq_yhid);
				jObject4.Add("EmployeeGuid", jObject3["EmployeeGuid"].ToString());
				jObject4.Add("EmployeeSn", jObject3["EmployeeSn"].ToString());
				jObject4.Add("EmployeeName", jObject3["EmployeeName"].ToString());
				jObject4.Add("CompanyName", jObject3["CompanyName"].ToString());
				jObject4.Add("EmployeeMobilePhone", jObject3["EmployeeMobilePhone"].ToString());
				jObject4.Add("po", _p._hr.Scheme + "://" + _p._hr.Host.ToString() + "/telveria/app/dmglAPI/" + fileName);
				return jObject4;
			}
			throw new Exception(jObject2["message"].ToString());
		}

		public string GQAQLOGIN()
		{
			try
			{
				JObject jObject = JObject.Parse(_p.bodyinfo);
				string userid = _p.author.userid;
				string yhid = _p.author.yhid;
				string gq_yhid = ((jObject["gq_yhid"] == null) ? string.Empty : jObject["gq_yhid"].ToString());
				string gq_mbid = ((jObject["gq_mbid"] == null) ? string.Empty : jObject["gq_mbid"].ToString());
				string gq_gh = ((jObject["gq_gh"] == null) ? string.Empty : jObject["gq_gh"].ToString());
				string gq_lxdh = ((jObject["gq_lxdh"] == null) ? string.Empty : jObject["gq_lxdh"].ToString());
				DataTable dataTable = DbHelper.Query($"select * from {ConfigSetting._AU}.dbo.sj_registerinfo where yhid='{yhid}' and userid='{userid}' and ty=0 and zt=0").Tables[0];
				dataTable.Dispose();
				if (dataTable.Rows.Count > 0)
				{
					JObject jObject2 = ObjGQAQLOGIN(gq_yhid, gq_mbid, gq_gh, gq_lxdh, "");
					string gq_account = jObject2["EmployeeGuid"].ToString().Replace("'", "''");
					DataTable dataTable2 = DbHelper.Query($"select * from {ConfigSetting._AU}.dbo.sj_registerinfo_bind where yhid='{yhid}' and userid='{userid}' and bind_userid='{gq_account}' and userid_dyb='GQAQ' and zt=0").Tables[0];
					dataTable2.Dispose();
					if (dataTable2.Rows.Count == 0)
					{
						DbHelper.ExecuteSql($"insert into {ConfigSetting._AU}.dbo.sj_registerinfo_bind values ('{yhid}',REPLACE(NEWID(),'-',''),'{userid}','{gq_account}','gqaq',GETDATE(),'{gq_yhid.Replace("'", "''")}',0,GETDATE())");
					}
					_p.code = StatusCode._ok;
					_p.msg = "身份验证成功";
					_p.result = jObject2;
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
				DataTable dataTable = DbHelper.Query($"select * from {ConfigSetting._AU}.dbo.sj_registerinfo_bind where yhid='{_p.author.yhid}' and userid='{_p.author.userid}' and userid_dyb='gqaq' and zt=0").Tables[0];
				dataTable.Dispose();
				if (dataTable.Rows.Count > 0)
				{
					string gq_account = dataTable.Rows[0]["bind_userid"].ToString();
					string gq_yhid = dataTable.Rows[0]["bz"].ToString();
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
				JObject jObject = JObject.Parse(_p.bodyinfo);
				string text = ((jObject["action"] == null) ? string.Empty : jObject["action"].ToString());
				string postData = ((jObject["postdata"] == null) ? string.Empty : jObject["postdata"].ToString());
				if (!string.IsNullOrEmpty(text))
				{
					string responseString = CoreHepler.GetResponseString(_httphelper.HttpSend("http://safety-platform.example/" + text, "POST", null, postData, null));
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

		public static string zskSave(HttpRequest hr)
		{
			defaultParame defaultParame = new defaultParame();
			defaultParame.code = StatusCode._error;
			defaultParame.msg = string.Empty;
			try
			{
				JObject jObject = JObject.Parse(Tools.BodyInfoLoad(hr));
				string zsid = ((jObject["zsid"] == null) ? string.Empty : jObject["zsid"].ToString());
				dm_zsk model = bDmzsk.GetModel("000000", zsid);
				int num = 0;
				if (model == null)
				{
					model = new dm_zsk();
					model.yhid = "000000";
					model.zsid = (string.IsNullOrEmpty(zsid) ? Guid.NewGuid().ToString("N") : zsid);
					model.ty = false;
					model.dwid = "000000";
					model.zt = 0;
					model.cjrq = DateTime.Now;
					model.cjr = ((jObject["cjr"] == null) ? string.Empty : jObject["cjr"].ToString());
					model.cjrid = ((jObject["cjrid"] == null) ? string.Empty : jObject["cjrid"].ToString());
					object single = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk where yhid='{model.yhid}' and dwid='{model.dwid}'");
					if (single == null)
					{
						model.xh = 1;
					}
					else
					{
						int value = Convert.ToInt32(single);
						model.xh = ++value;
					}
					num = 1;
				}
				model.title = ((jObject["title"] == null) ? model.title : Convert.ToString(jObject["title"]));
				model.description = ((jObject["description"] == null) ? model.description : Convert.ToString(jObject["description"]));
				model.groupid = ((jObject["groupid"] == null) ? model.groupid : Convert.ToString(jObject["groupid"]));
				if (!string.IsNullOrEmpty(model.groupid))
				{
					dm_zsk_group model2 = bDmzskgroup.GetModel(model.yhid, model.groupid);
					if (model2 != null)
					{
						model.groupname = model2.groupname;
					}
				}
				model.code = Tools.GetChineseSpell(model.title);
				model.badge = ((jObject["badge"] == null) ? model.badge : Convert.ToString(jObject["badge"]));
				model.liststyle = ((jObject["liststyle"] == null) ? model.liststyle : Convert.ToString(jObject["liststyle"]));
				model.keywords = ((jObject["keywords"] == null) ? model.keywords : Convert.ToString(jObject["keywords"]).Replace("；", ";").Replace(",", ";")
					.Replace("，", ";"));
				model.author = ((jObject["author"] == null) ? model.author : Convert.ToString(jObject["author"]));
				model.tags = ((jObject["tags"] == null) ? model.tags : Convert.ToString(jObject["tags"]));
				model.tags_id = ((jObject["tags_id"] == null) ? model.tags_id : Convert.ToString(jObject["tags_id"]));
				if (!string.IsNullOrEmpty(model.tags_id))
				{
					dm_zsk_tagtype model3 = bDmzsktagtype.GetModel("000000", model.tags_id);
					if (model3 != null)
					{
						model.tags = model3.mc;
						model.tags_pid = model3.pid;
					}
				}
				model.xqph = ((jObject["xqph"] == null) ? model.xqph : Convert.ToString(jObject["xqph"]).Replace("；", ";").Replace(",", ";")
					.Replace("，", ";"));
				model.publistime = ((jObject["publistime"] == null || string.IsNullOrEmpty(jObject["publistime"].ToString())) ? DateTime.Now : Convert.ToDateTime(jObject["publistime"].ToString()));
				model.sfyc = ((jObject["sfyc"] == null || string.IsNullOrEmpty(jObject["sfyc"].ToString())) ? model.sfyc : Convert.ToBoolean(jObject["sfyc"]));
				if (!model.sfyc)
				{
					model.yc_author = ((jObject["yc_author"] == null) ? model.yc_author : Convert.ToString(jObject["yc_author"]));
				}
				model.bz = ((jObject["bz"] == null) ? model.bz : Convert.ToString(jObject["bz"]));
				model.last_modified = DateTime.Now;
				if (string.IsNullOrEmpty(model.title))
				{
					defaultParame.msg = "标题不能为空";
				}
				else if (string.IsNullOrEmpty(model.description))
				{
					defaultParame.msg = "简介不能为空";
				}
				else if (string.IsNullOrEmpty(model.liststyle))
				{
					defaultParame.msg = "列表样式不能为空";
				}
				else if (string.IsNullOrEmpty(model.keywords))
				{
					defaultParame.msg = "关键字不能为空";
				}
				else if (string.IsNullOrEmpty(model.author))
				{
					defaultParame.msg = "作者不能为空";
				}
				else if (string.IsNullOrEmpty(model.tags))
				{
					defaultParame.msg = "知识库分类不能为空";
				}
				else if (!model.sfyc && string.IsNullOrEmpty(model.yc_author))
				{
					defaultParame.msg = "原创作者不能为空";
				}
				else if (model.ty)
				{
					defaultParame.msg = "已停用数据不能变更";
				}
				else if (!string.IsNullOrEmpty(model.groupid) && string.IsNullOrEmpty(model.groupname))
				{
					defaultParame.msg = "无效的文章系列信息";
				}
				else if (bDmzsk.GetModelFilter(model.yhid, $" and title='{model.title.Replace("'", "''")}' and dwid='{model.dwid}' and zsid<>'{model.zsid?.Replace("'", "''")}'").Count > 0)
				{
					defaultParame.msg = "已有相同名称的标题存在";
				}
				if (string.IsNullOrEmpty(defaultParame.msg))
				{
					if (num == 1)
					{
						bDmzsk.Add(model);
					}
					else
					{
						bDmzsk.Update(model);
					}
					defaultParame.code = StatusCode._ok;
					defaultParame.msg = "数据提交完成";
				}
			}
			catch (Exception ex)
			{
				defaultParame.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(defaultParame);
		}

		public static string zskState(HttpRequest hr)
		{
			defaultParame defaultParame = new defaultParame();
			defaultParame.code = StatusCode._error;
			defaultParame.msg = string.Empty;
			try
			{
				defaultParame._hr = hr;
				JObject jObject = JObject.Parse(Tools.BodyInfoLoad(hr));
				string zsid = ((jObject["zsid"] == null) ? string.Empty : jObject["zsid"].ToString());
				dm_zsk model = bDmzsk.GetModel("000000", zsid);
				if (model != null)
				{
					string text = ((jObject["imgBase"] == null) ? string.Empty : jObject["imgBase"].ToString());
					string viewimgurl = ImageHelper.Base64toHttpUrl(defaultParame._hr, text, model.zsid, "ZSK");
					model.viewimgurl = viewimgurl;
					model.last_modified = DateTime.Now;
					bDmzsk.Update(model);
					defaultParame.code = StatusCode._ok;
					defaultParame.msg = "图片上传完成";
				}
				else
				{
					defaultParame.msg = "无效的知识库信息";
				}
			}
			catch (Exception ex)
			{
				defaultParame.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(defaultParame);
		}

		public static string zskInfoState(HttpRequest hr)
		{
			defaultParame defaultParame = new defaultParame();
			defaultParame.code = StatusCode._error;
			defaultParame.msg = string.Empty;
			try
			{
				JObject jObject = JObject.Parse(Tools.BodyInfoLoad(hr));
				string zsid = ((jObject["zsid"] == null) ? string.Empty : jObject["zsid"].ToString());
				string text = ((jObject["sjid"] == null) ? string.Empty : jObject["sjid"].ToString());
				dm_zsk model = bDmzsk.GetModel("000000", zsid);
				if (model != null)
				{
					dm_zsk_info dm_zsk_info = bDmzskinfo.GetModel(model.yhid, text);
					int num = 0;
					if (dm_zsk_info == null)
					{
						dm_zsk_info = new dm_zsk_info();
						dm_zsk_info.yhid = model.yhid;
						dm_zsk_info.sjid = Guid.NewGuid().ToString("N");
						dm_zsk_info.zsid = model.zsid;
						dm_zsk_info.zt = 0;
						if (jObject["xh"] != null)
						{
							dm_zsk_info.xh = Convert.ToInt32(jObject["xh"]);
						}
						else
						{
							object single = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk_info where yhid='{model.yhid}' and zsid='{model.zsid}'");
							if (single != null)
							{
								int num2 = Convert.ToInt32(single);
								dm_zsk_info.xh = num2 + 1;
							}
						}
						num = 1;
					}
					dm_zsk_info.infotype = ((jObject["infotype"] == null) ? dm_zsk_info.infotype : Convert.ToString(jObject["infotype"]));
					dm_zsk_info.pinfo = ((jObject["pinfo"] == null) ? dm_zsk_info.pinfo : Convert.ToString(jObject["pinfo"]));
					dm_zsk_info.info = ((jObject["info"] == null) ? dm_zsk_info.info : Convert.ToString(jObject["info"]));
					dm_zsk_info.bz = ((jObject["bz"] == null) ? dm_zsk_info.bz : Convert.ToString(jObject["bz"]));
					dm_zsk_info.last_modified = DateTime.Now;
					if (num == 1 && bDmzskinfo.GetModelFilter(dm_zsk_info.yhid, $" and zsid='{dm_zsk_info.zsid}' and xh='{dm_zsk_info.xh}'  and infotype='{dm_zsk_info.infotype?.Replace("'", "''")}' ").Count > 0)
					{
						defaultParame.msg = "已有相同名称的内容存在";
					}
					if (string.IsNullOrEmpty(defaultParame.msg))
					{
						if (num == 1)
						{
							bDmzskinfo.Add(dm_zsk_info);
						}
						else
						{
							bDmzskinfo.Update(dm_zsk_info);
						}
						defaultParame.code = StatusCode._ok;
						defaultParame.msg = "内容提交完成";
					}
				}
				else
				{
					defaultParame.msg = "无效的知识库内容";
				}
			}
			catch (Exception ex)
			{
				defaultParame.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(defaultParame);
		}

		public static async Task<string> zskFileUpload(IFormFile file, HttpRequest Request)
		{
			defaultParame _p = new defaultParame();
			_p.code = StatusCode._error;
			_p.msg = string.Empty;
			try
			{
				if (file == null || file.Length == 0L)
				{
					_p.msg = "没有接收到文件";
					return Tools.HttpBackObj(_p);
				}
				string folder = "files";
				string text = Request.Form["zsid"];
				string text2 = Request.Form["sjid"];
				string yhid = Request.Form["yhid"];
				string dwid = Request.Form["dwid"];
				string key = "ZSK";
				dm_zsk model = bDmzsk.GetModel(yhid, text);
				if (model == null)
				{
					_p.msg = "无效的知识库内容";
					return Tools.HttpBackObj(_p);
				}
				if (model.dwid != dwid)
				{
					_p.msg = "非本单位数据不能操作";
					return Tools.HttpBackObj(_p);
				}
				dm_zsk_info info = bDmzskinfo.GetModel(model.yhid, text2);
				int num = 0;
				if (info == null)
				{
					info = new dm_zsk_info();
					info.yhid = model.yhid;
					info.sjid = Guid.NewGuid().ToString("N");
					info.zsid = model.zsid;
					info.zt = 0;
					object single = DbHelper.GetSingle($"select max(xh) as num from {ConfigSetting._HT}.dbo.dm_zsk_info where yhid='{model.yhid}' and zsid='{model.zsid}'");
					if (single == null)
					{
						info.xh = 1;
					}
					else
					{
						int value2 = Convert.ToInt32(single);
						info.xh = value2 + 1;
					}
					num = 1;
				}
				info.infotype = (string.IsNullOrEmpty(Request.Form["infotype"]) ? info.infotype : Convert.ToString(Request.Form["infotype"]));
				JObject jObject = await ywAction.FileUploadSave(Request, file, folder, DateTime.Now.ToString("yyyyMMdd") + "_" + info.sjid, key, "");
				info.info = ((jObject["url"] == null) ? string.Empty : jObject["url"].ToString());
				info.bz = ((jObject["size"] == null) ? string.Empty : jObject["size"].ToString());
				info.last_modified = DateTime.Now;
				if (num == 1)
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
			defaultParame defaultParame = new defaultParame();
			defaultParame.code = StatusCode._error;
			defaultParame.msg = string.Empty;
			try
			{
				JArray content = DbHelper.QueryArr("select groupid,groupname,totalnum,groupinfo,bz from " + ConfigSetting._HT + ".dbo.dm_zsk_group where zt=0 and yhid='000000' and dwid='000000'");
				defaultParame.code = StatusCode._ok;
				defaultParame.msg = "数据读取成功";
				defaultParame.result = content;
			}
			catch (Exception ex)
			{
				defaultParame.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(defaultParame);
		}

		public static string zskGroupState(HttpRequest hr)
		{
			defaultParame defaultParame = new defaultParame();
			defaultParame.code = StatusCode._error;
			defaultParame.msg = string.Empty;
			try
			{
				JObject jObject2 = JObject.Parse(Tools.BodyInfoLoad(hr));
				string groupid = ((jObject2["groupid"] == null) ? string.Empty : jObject2["groupid"].ToString());
				dm_zsk_group dm_zsk_group = bDmzskgroup.GetModel("000000", groupid);
				int num = 0;
				if (dm_zsk_group == null)
				{
					dm_zsk_group = new dm_zsk_group();
					dm_zsk_group.yhid = "000000";
					dm_zsk_group.groupid = Guid.NewGuid().ToString("N");
					dm_zsk_group.dwid = "000000";
					dm_zsk_group.zt = 0;
					dm_zsk_group.cjrq = DateTime.Now;
					dm_zsk_group.cjr = ((jObject2["cjr"] == null) ? dm_zsk_group.groupname : Convert.ToString(jObject2["cjr"]));
					dm_zsk_group.cjrid = ((jObject2["cjrid"] == null) ? dm_zsk_group.groupname : Convert.ToString(jObject2["cjrid"]));
					dm_zsk_group.last_modified = DateTime.Now;
					num = 1;
				}
				dm_zsk_group.groupname = ((jObject2["groupname"] == null) ? dm_zsk_group.groupname : Convert.ToString(jObject2["groupname"]));
				dm_zsk_group.totalnum = ((jObject2["totalnum"] == null || string.IsNullOrEmpty(jObject2["totalnum"].ToString())) ? dm_zsk_group.totalnum : Convert.ToInt32(jObject2["totalnum"]));
				dm_zsk_group.groupinfo = ((jObject2["groupinfo"] == null) ? dm_zsk_group.groupinfo : Convert.ToString(jObject2["groupinfo"]));
				dm_zsk_group.bz = ((jObject2["bz"] == null) ? dm_zsk_group.bz : Convert.ToString(jObject2["bz"]));
				if (string.IsNullOrEmpty(dm_zsk_group.groupname))
				{
					defaultParame.msg = "文章系列名称不能为空";
				}
				else if (string.IsNullOrEmpty(dm_zsk_group.groupinfo))
				{
					defaultParame.msg = "文章系列介绍信息不能为空";
				}
				else if (bDmzskgroup.GetModelFilter("000000", $" and yhid='000000' and dwid='000000' and groupname='{dm_zsk_group.groupname.Replace("'", "''")}' and groupid<>'{dm_zsk_group.groupid?.Replace("'", "''")}'").Count > 0)
				{
					defaultParame.msg = "已有相同的名称存在";
				}
				if (string.IsNullOrEmpty(defaultParame.msg))
				{
					if (num == 1)
					{
						bDmzskgroup.Add(dm_zsk_group);
					}
					else
					{
						bDmzskgroup.Update(dm_zsk_group);
					}
					defaultParame.code = StatusCode._ok;
					defaultParame.msg = "数据提交完成";
				}
			}
			catch (Exception ex)
			{
				defaultParame.msg = ex.Message.ToString();
			}
			return Tools.HttpBackObj(defaultParame);
		}
	}
}
