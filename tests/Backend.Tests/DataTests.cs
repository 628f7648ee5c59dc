/*
 * Exercises the back end's data endpoints end to end: each test builds a new tenant from the
 * shared fixture, calls endpoints through that tenant's Api, and chains Ok or Refused (with the
 * exact message expected) onto each reply. Results are checked both in the returned JSON and
 * directly in tables through Api.Rows, while Api.Exec seeds rows the endpoints only read. Seeded
 * ids and names embed the tenant's Yhid or Dwid, so rows from different tests do not collide. The
 * xUnit collection attribute keeps these tests from running in parallel with other classes in the
 * "app" collection.
 */
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Jobs 10-13 and 22-25: regions, settings, dictionaries, attachments, downloads, lists, safety platform, knowledge base.</summary>
    [Collection("app")]
    public class DataTests
    {
        /// <summary>
        /// Supplied by xUnit through the constructor; every test calls NewTenant on it, and the
        /// attachment test also takes its Factory to fetch a served file.
        /// </summary>
        private readonly AppFixture _fx;

        public DataTests(AppFixture fx) => _fx = fx;

        [Fact]
        public void RegionsAreSearchedByCodeAndName()
        {
            Api t = _fx.NewTenant();
            // Loading by a province code returns that code followed by its descendants: 330000,
            // then 330100, then 330102, in that order.
            JToken page = t.Call("userAction/xzdqLoad", new { dqid = "330000" }).Ok();
            Assert.Equal(new[] { "330000", "330100", "330102" }, page["list"].Select(r => r["dqid"].ToString()));
            Assert.Equal(new[] { "110100", "330100" }, t.Call("userAction/xzdqAutoCompare", new { xzjb = "2" }).Ok().Select(r => r["value"].ToString()));
            // With no level given, the reply is a JSON null rather than an empty list.
            Assert.Equal(JTokenType.Null, t.Call("userAction/xzdqAutoCompare", new { }).Ok().Type);
            Assert.Equal(new[] { "东城区", "西城区" }, t.Call("dataInit/xzdqListLoad", new { dqid = "110100" }).Ok().Select(r => r["label"].ToString()));
        }

        [Fact]
        public void SettingsAreDownloadedAndKeptForTheTenantAndAnEnterprise()
        {
            Api t = _fx.NewTenant();
            // Settings are downloaded first; the tree checked next shows the two items 101 and 102
            // only after this call.
            t.Call("userAction/xtszState", new { type = "download", ptyw = true }).Ok();
            Assert.Equal(new[] { "101", "102" }, t.Call("userAction/xtszTree", new { }).Ok()[0]["children"].Select(r => r["key"].ToString()));
            t.Call("userAction/xtszSave", new { sjid = "101001", pzlx = "pub", dqz = "60", bz = "" }).Refused("备注说明不能为空");
            t.Call("userAction/xtszSave", new { sjid = "101001", pzlx = "pub", dqz = "60", bz = "到期天数" }).Ok();
            // A private setting for the tenant's own enterprise lands in dm_xtsz_local under both
            // yhid and dwid, as the next query checks.
            t.Call("userAction/xtszSave", new { sjid = "101002", pzlx = "pri", dwid = t.Dwid, dqz = "42" }).Ok();
            Assert.Equal("42", Api.Rows($"select dqz from dm_xtsz_local where yhid='{t.Yhid}' and dwid='{t.Dwid}'").Single()["dqz"].ToString());
            // Seeds a second enterprise of the same tenant (dwid Yhid+"D5"); saving a private
            // setting for it is refused and writes no row.
            Api.Exec($"insert into dmgl_us.dbo.dm_dwdm (yhid,dwid,dwid_f,dwmc,dwjb,syzt,zt) values ('{t.Yhid}','{t.Yhid}D5','{t.Yhid}X','他校',1,1,0)");
            t.Call("userAction/xtszSave", new { sjid = "101002", pzlx = "pri", dwid = t.Yhid + "D5", dqz = "1" }).Refused("没有需要处理的数据");
            Assert.Empty(Api.Rows($"select dqz from dm_xtsz_local where dwid='{t.Yhid}D5'"));
            JToken pub = t.Call("userAction/xtszGrid", new { yyid = "101" }).Ok();
            // The public grid for app 101 holds two settings, and the first one carries the 60
            // saved above.
            Assert.Equal(2, (int)pub["total"]);
            Assert.Equal("60", pub["list"][0]["dqz"].ToString());
            JToken pri = t.Call("userAction/xtszGrid", new { yyid = "101", pzlx = "pri", dwid = t.Dwid }).Ok();
            Assert.Equal("101002", pri["list"].Single()["sjid"].ToString());
            // The tree's second node has key "-2" once a private setting exists.
            Assert.Equal("-2", t.Call("userAction/xtszTree", new { }).Ok()[1]["key"].ToString());
            t.Call("userAction/xtszState", new { sjid = "101002", pzlx = "pri", dwid = t.Dwid, type = "delete" }).Ok();
            Assert.Empty(t.Call("userAction/xtszGrid", new { yyid = "101", pzlx = "pri", dwid = t.Dwid }).Ok()["list"]);
        }

        [Fact]
        public void DictionaryCategoriesAndItemsAreMaintained()
        {
            Api t = _fx.NewTenant();
            string[] apps = { "101:用户中心", "102:智慧校园" };
            // The two apps are sorted before comparing, so their order in the reply does not
            // matter.
            Assert.Equal(apps, t.Call("userAction/sjzdTree", new { }).Ok().Select(a => a["key"] + ":" + a["title"]).OrderBy(a => a));
            t.Call("userAction/sjzdLbSave", new { yyid = "101", mc = "" }).Refused("项目名称不能为空");
            t.Call("userAction/sjzdLbSave", new { yyid = "101", mc = "民族" }).Ok();
            // A name holding a single quote must save, and the tree afterwards still lists only
            // the same two apps.
            t.Call("userAction/sjzdLbSave", new { yyid = "101", mc = "O'Brien" }).Ok();
            JToken tree = t.Call("userAction/sjzdTree", new { }).Ok();
            Assert.Equal(apps, tree.Select(a => a["key"] + ":" + a["title"]).OrderBy(a => a));
            JToken app = tree.First(a => a["key"].ToString() == "101");
            Assert.Contains(app["children"], c => c["title"].ToString() == "民族");
            t.Call("userAction/sjzdSave", new { zdxmid = "", zdlbid = "101002", mc = "校长" }).Ok();
            // Saving the same name again in the same category is refused.
            t.Call("userAction/sjzdSave", new { zdxmid = "", zdlbid = "101002", mc = "校长" }).Refused("已有相同名称的字典值存在");
            JToken items = t.Call("userAction/sjzdGrid", new { zdlbid = "101002", pageSize = 10 }).Ok()["list"];
            JToken added = items.Single(i => i["mc"].ToString() == "校长");
            // The new item gets code "03", and after it is deleted the grid total is 2, so the
            // category held two items before it.
            Assert.Equal("03", added["dm"].ToString());
            t.Call("userAction/sjzdStatus", new { type = "ty", zdxmid = added["zdxmid"] }).Ok();
            // Setting status "ty" turns the ty column on, read back here as a bool.
            Assert.True(Api.Rows($"select ty from dm_sjzd_xm where zdxmid='{added["zdxmid"]}'")[0]["ty"].Value<bool>());
            t.Call("userAction/sjzdStatus", new { type = "delete", zdxmid = added["zdxmid"] }).Ok();
            Assert.Equal(2, (int)t.Call("userAction/sjzdGrid", new { zdlbid = "101002" }).Ok()["total"]);
        }

        [Fact]
        public void AttachmentsAreStoredServedAndDeleted()
        {
            Api t = _fx.NewTenant();
            // An empty body with no file part is refused, as is an .exe name.
            t.Send($"userAction/FileUpload?yhid={t.Yhid}&dwid={t.Dwid}", new StringContent("")).Refused("没有接收到文件");
            t.Upload($"userAction/FileUpload?yhid={t.Yhid}&dwid={t.Dwid}", "tool.exe", new byte[] { 1 }).Refused("非法文件");
            JToken file = t.Upload($"userAction/FileUpload?yhid={t.Yhid}&dwid={t.Dwid}&dyb=dm_wtjd&dybid=W1", "note.txt", Encoding.UTF8.GetBytes("附件内容")).Ok();
            // The reported file type keeps the dot and the upper-case extension as uploaded.
            Assert.Equal(".PDF", t.Upload($"userAction/FileUpload?yhid={t.Yhid}&dwid={t.Dwid}", "scan.PDF", new byte[] { 1 }).Ok()["filetype"].ToString());
            string url = Api.Rows($"select fileurl from sj_files_url where fileid='{file["fileid"]}'")[0]["fileurl"].ToString();
            using (HttpClient client = _fx.Factory.CreateClient())
            {
                // The stored fileurl is fetched from the running app relative to Api.Base and must
                // return the uploaded text.
                Assert.Equal("附件内容", client.GetStringAsync(Api.Base + url).Result);
            }
            t.Call("userAction/FileDelete", new { fileid = file["fileid"] }).Ok();
            // Deleting keeps the row with zt set to 1, and no file remains at the url path
            // relative to the working directory.
            Assert.Equal(1, Api.Rows($"select zt from sj_files_url where fileid='{file["fileid"]}'")[0]["zt"].Value<int>());
            Assert.False(File.Exists(url));
        }

        [Fact]
        public void DictionariesAreDownloadedFromStoreAndCache()
        {
            Api t = _fx.NewTenant();
            // Three dictionaries are requested in one array; data entries follow request order, so
            // index 0 is regions and index 2 enterprises, the latter holding only this tenant's
            // enterprise.
            JToken pub = t.Call("dataInit/pubDicLoad", new object[] { new { dic_name = "dm_xzdq" }, new { dic_name = "dm_sjzd" }, new { dic_name = "dm_dwdm" } }).Ok();
            Assert.Equal("北京市", pub["data"][0]["list"][0]["label"].ToString());
            Assert.Equal(t.Dwid, pub["data"][2]["list"].Single()["value"].ToString());
            // Loading the dictionaries leaves a per-tenant JSON file under STORE.
            Assert.True(File.Exists($"STORE/SJZD_CODE_{t.Yhid}.json"));
            Assert.Contains(t.Call("dataInit/sjzdLoad", new { }).Ok(), c => c["mc"].ToString() == "性别");
            Assert.Contains(t.Call("dataInit/commPubDicInit", new { yhid = t.Yhid, postData = new[] { new { dic_name = "dm_sjzd" } } }).Ok()["data"][0]["list"], c => c["mc"].ToString() == "职务");
            Assert.Equal(t.Userid, t.Call("dataInit/commPriDicInit", new { yhid = t.Yhid, ryid = t.Userid }).Ok()["rylist"][0]["ryid"].ToString());
            JToken first = t.Call("dataInit/priDicLoad", new { }).Ok();
            Assert.Equal(t.Dwid, first.First(d => d["name"].ToString() == "dwdmList")["list"].Single()["dwid"].ToString());
            Assert.Equal(3, first.First(d => d["name"].ToString() == "bmdmList")["list"].Count());
            t.Call("userAction/bminfoSave", new { bmmc = "后勤处" }).Ok();
            JToken second = t.Call("dataInit/priDicLoad", new { }).Ok();
            // After a fourth department is saved, a second load still lists three, so this load
            // does not reflect the department just added.
            Assert.Equal(3, second.First(d => d["name"].ToString() == "bmdmList")["list"].Count());
        }

        [Fact]
        public void TerminalEventAndLocationListsAreReadForTheSignedInEnterprise()
        {
            Api t = _fx.NewTenant();
            // M2 is inserted with ty 1; only M1 comes back, labelled as name followed by its IP in
            // brackets.
            Api.Exec($"insert into dmgl_edu.dbo.dm_mindinfo (yhid,mid,mmc,mip,dwid,ty,zt) values ('{t.Yhid}','M1','大门','10.0.0.1','{t.Dwid}',0,0),('{t.Yhid}','M2','停用','10.0.0.2','{t.Dwid}',1,0)");
            Api.Exec($"insert into dmgl_edu.dbo.dm_event values ('{t.Yhid}','E1','闯入',0,0)");
            Api.Exec($"insert into dmgl_edu.dbo.dm_location values ('{t.Yhid}','L1','{t.Dwid}','操场','室外','',0,0)");
            // These list calls go through t.As(t.Userid) rather than t itself.
            Api me = t.As(t.Userid);
            Assert.Equal("大门[10.0.0.1]", me.Call("dataInit/mindlist", new { }).Ok().Single()["label"].ToString());
            Assert.Equal("闯入", me.Call("dataInit/eventlist", new { }).Ok().Single()["title"].ToString());
            Assert.Equal("操场", me.Call("dataInit/locationlist", new { }).Ok().Single()["title"].ToString());
        }

        [Fact]
        public void SafetyPlatformBindsAnOperatorToItsEmployee()
        {
            Api t = _fx.NewTenant();
            Api.Exec($"insert into dmgl_au.dbo.sj_registerinfo (yhid,userid,userphone,username,ty,zt) values ('{t.Yhid}','{t.Userid}','13800000000','张三',0,0)");
            // Two entries come back for this device uuid and client id.
            Assert.Equal(2, t.Call("dataInit/GQAQDWLIST", new { uuid = "00-1A-2B-3C-4D-5E", clientid = "MB1001" }).Ok().Count());
            // An unknown employee number is refused; number 1001 resolves to 王五, whose photo URL
            // ends with the GQAQ path built from EmployeeGuid.
            t.Call("dataInit/GQAQLOGIN", new { gq_yhid = "GQ01", gq_mbid = "MB1001", gq_gh = "9999", gq_lxdh = "13700000001" }).Refused("员工信息不存在");
            JToken employee = t.Call("dataInit/GQAQLOGIN", new { gq_yhid = "GQ01", gq_mbid = "MB1001", gq_gh = "1001", gq_lxdh = "13700000001" }).Ok();
            Assert.Equal("王五", employee["EmployeeName"].ToString());
            Assert.EndsWith("/telveria/app/dmglAPI/files/GQAQ/" + employee["EmployeeGuid"] + ".jpg", employee["po"].ToString());
            Assert.Single(Api.Rows($"select bindid from sj_registerinfo_bind where yhid='{t.Yhid}' and bind_userid='{employee["EmployeeGuid"]}'"));
            t.Call("dataInit/GQAQLOGIN", new { gq_yhid = "GQ01", gq_mbid = "MB1001", gq_gh = "1001", gq_lxdh = "13700000001" }).Ok();
            // Logging in a second time with the same employee leaves a single bind row for the
            // tenant.
            Assert.Single(Api.Rows($"select bindid from sj_registerinfo_bind where yhid='{t.Yhid}'"));
            // Auto login, with no arguments, returns the employee bound above.
            Assert.Equal("1001", t.Call("dataInit/GQAQAUTOLOGIN", new { }).Ok()["EmployeeSn"].ToString());
            // The action path and a JSON string of post data are passed through, and the second
            // user code in the reply is GQ02.
            JToken forwarded = t.Call("dataInit/GQAQREQUEST", new { action = "pjsapi/ajom/apiGetuserlist", postdata = "{\"mac\":\"00-1A-2B-3C-4D-5E\",\"mbid\":\"MB1001\"}" }).Ok();
            Assert.Equal("GQ02", forwarded["data"]["oYhdm"][1]["yhdm"].ToString());
            t.Call("dataInit/GQAQREQUEST", new { action = "" }).Refused("无效的请求参数【action】");
        }

        [Fact]
        public void KnowledgeBaseArticlesAreWrittenWithTheirContent()
        {
            Api t = _fx.NewTenant();
            // The group name embeds Yhid so the lookup by name below finds this test's group only.
            t.Call("dataInit/zskGroupState", new { groupname = "安全教育" + t.Yhid, groupinfo = "" }).Refused("文章系列介绍信息不能为空");
            t.Call("dataInit/zskGroupState", new { groupname = "安全教育" + t.Yhid, groupinfo = "系列" }).Ok();
            string groupid = t.Call("dataInit/zskGroupList", new { }).Ok().First(g => g["groupname"].ToString() == "安全教育" + t.Yhid)["groupid"].ToString();
            // This tag row lets tags_id t.Yhid resolve to the tag name 安全 in the saved article.
            Api.Exec($"insert into dmgl_ht.dbo.dm_zsk_tagtype values ('000000','{t.Yhid}','安全','T0',0)");
            string zsid = "K" + t.Yhid;
            // Keywords use a full-width comma; the stored row holds them joined by a semicolon, as
            // checked below.
            var article = new { zsid, title = "防溺水" + t.Yhid, description = "简介", liststyle = "card", keywords = "水，安全", author = "张", tags_id = t.Yhid, sfyc = true, groupid };
            t.Call("dataInit/zskSave", new { zsid, title = "" }).Refused("标题不能为空");
            t.Call("dataInit/zskSave", article).Ok();
            t.Call("dataInit/zskState", new { zsid, imgBase = Convert.ToBase64String(Encoding.UTF8.GetBytes("img")) }).Ok();
            // A save carrying only zsid and bz must leave the other fields, since the row checked
            // below still has group, tags, keywords and image URL.
            t.Call("dataInit/zskSave", new { zsid, bz = "改" }).Ok();
            t.Call("dataInit/zskInfoState", new { zsid, infotype = "text", info = "正文", pinfo = "摘要", xh = 1 }).Ok();
            // Updating by sjid with only info keeps the pinfo written before it, as checked below.
            t.Call("dataInit/zskInfoState", new { zsid, sjid = Api.Rows($"select sjid from dm_zsk_info where zsid='{zsid}'")[0]["sjid"], info = "正文" }).Ok();
            // Uploaded with no tenant; yhid, dwid, zsid and infotype travel as form fields
            // instead.
            new Api(_fx, null).Upload("dataInit/zskFileUpload", "a.txt", Encoding.UTF8.GetBytes("file"), ("zsid", zsid), ("yhid", "000000"), ("dwid", "000000"), ("infotype", "file")).Ok();
            JObject row = (JObject)Api.Rows($"select * from dm_zsk where zsid='{zsid}'")[0];
            // Saving the base64 image sets viewimgurl to files/ZSK/{zsid}.jpg.
            Assert.Equal(("安全教育" + t.Yhid, "安全", t.Yhid, "水;安全", $"files/ZSK/{zsid}.jpg"), (row["groupname"].ToString(), row["tags"].ToString(), row["tags_id"].ToString(), row["keywords"].ToString(), row["viewimgurl"].ToString()));
            Assert.Equal("摘要", Api.Rows($"select pinfo from dm_zsk_info where zsid='{zsid}' and infotype='text'")[0]["pinfo"].ToString());
            JArray infos = Api.Rows($"select infotype,info,xh from dm_zsk_info where zsid='{zsid}' order by xh");
            // Ordered by xh, the text entry comes before the file entry; for a file, info is a
            // path, and its content "file" is read from disk.
            Assert.Equal(new[] { "text:正文", "file:file" }, infos.Select(i => i["infotype"] + ":" + (i["infotype"].ToString() == "file" ? File.ReadAllText(i["info"].ToString()) : i["info"].ToString())));
        }
    }
}
