/*
 * Tests the school routes through the shared fixture, with grades bound to the in-process face
 * terminal. The Grade helper registers a device row pointing at the terminal's address, and tests
 * then read Terminal.Libraries directly to see what the app created or removed there. Each test
 * owns a fresh tenant, seeds rows in dmgl_us and dmgl_edu with Exec where no route exists, and
 * checks answers, refusals and stored rows. The photo test uploads without a token and uses Until
 * to wait for background work.
 */
using System.IO.Compression;
using System.Text;
using FaceTerminal;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Jobs 14-21: grades and classes with the face terminal, scales, question records, face photos, monitoring.</summary>
    [Collection("app")]
    public class SchoolTests
    {
        private readonly AppFixture _fx;

        public SchoolTests(AppFixture fx) => _fx = fx;

        /// <summary>
        /// Inserts device row M1 once per tenant, with mip set to the terminal's host:port, so
        /// every grade saved here is bound to the running terminal.
        /// </summary>
        private JToken Grade(Api t, string njmc, int nj)
        {
            if (Api.Rows($"select mid from dm_mindinfo where yhid='{t.Yhid}'").Count == 0)
            {
                Api.Exec($"insert into dmgl_edu.dbo.dm_mindinfo (yhid,mid,mmc,mip,dwid,ty,zt) values ('{t.Yhid}','M1','门岗','{_fx.TerminalAddress}','{t.Dwid}',0,0)");
            }
            return t.Call("userAction/njxxSave", new { njmc, nj, njlx = "小学", njzzid = t.Userid, mid = "M1" }).Ok();
        }

        [Fact]
        public void GradesGetAFaceLibraryOnTheirTerminal()
        {
            Api t = _fx.NewTenant();
            // Before any device row exists, a grade naming M1 is refused.
            t.Call("userAction/njxxSave", new { njmc = "", nj = 1, njlx = "小学", njzzid = t.Userid, mid = "M1" }).Refused("年级对应的AI设备不能存在");
            JToken one = Grade(t, "一年级", 1);
            Grade(t, "二年级", 2);
            // Saving a grade creates a face library on the terminal, named from njmc; fdid is its
            // key in Terminal.Libraries.
            Assert.Equal("管理员", one["njzz"].ToString());
            Assert.Equal("一年级人脸库", Terminal.Libraries[one["fdid"].ToString()].Name);
            Assert.Equal(new[] { "一年级", "二年级" }, t.Call("userAction/njxxlist", new { }).Ok().Select(n => n["label"].ToString()));
            Assert.Equal("门岗", t.Call("userAction/njxxSearch", new { }).Ok()[0]["mmc"].ToString());
            // Seeds D2 under the root with a grade of its own, so the tree shows grades grouped by
            // enterprise.
            Api.Exec($"insert into dmgl_us.dbo.dm_dwdm (yhid,dwid,dwid_f,dwmc,dwjb,syzt,zt) values ('{t.Yhid}','{t.Yhid}D2','{t.Dwid}','分校',2,1,0)");
            Api.Exec($"insert into dmgl_edu.dbo.dm_xx_njxx (yhid,njid,nj,njmc,njlx,dwid,ty,zt) values ('{t.Yhid}','{t.Yhid}N9',1,'分校一年级','小学','{t.Yhid}D2',0,0)");
            JToken tree = t.Call("userAction/njxxTree", new { }).Ok();
            // Titles are the grade type in brackets followed by the name; the root enterprise
            // comes first, then D2.
            Assert.Equal("[小学]一年级", tree[0]["children"][0]["title"].ToString());
            Assert.Equal(($"{t.Yhid}D2", "分校", "[小学]分校一年级"), (tree[1]["key"].ToString(), tree[1]["title"].ToString(), tree[1]["children"].Single()["title"].ToString()));
            Assert.True(t.Call("userAction/njxxState", new { njid = one["njid"], type = "ty" }).Ok()["ty"].Value<bool>());
            // Deleting a grade also removes its library from the terminal.
            t.Call("userAction/njxxState", new { njid = one["njid"], type = "delete" }).Ok();
            Assert.False(Terminal.Libraries.ContainsKey(one["fdid"].ToString()));
            Assert.Equal("二年级", t.Call("userAction/njxxlist", new { }).Ok().Single()["label"].ToString());
            Assert.Equal("分校一年级", t.Call("userAction/njxxlist", new { dwid = t.Yhid + "D2" }).Ok().Single()["label"].ToString());
            // D5 hangs under a parent that is not in this tenant's tree, so both list and search
            // for it are refused.
            Api.Exec($"insert into dmgl_us.dbo.dm_dwdm (yhid,dwid,dwid_f,dwmc,dwjb,syzt,zt) values ('{t.Yhid}','{t.Yhid}D5','{t.Yhid}X','他校',1,1,0)");
            t.Call("userAction/njxxlist", new { dwid = t.Yhid + "D5" }).Refused("非本单位或下级单位数据不能查看");
            t.Call("userAction/njxxSearch", new { dwid = t.Yhid + "D5" }).Refused("非本单位或下级单位数据不能查看");
            // A type with an apostrophe is accepted, and nj 1 is allowed again under another njlx.
            // A second grade with the same nj and njlx is refused even though its name differs.
            t.Call("userAction/njxxSave", new { njmc = "学前班", nj = 1, njlx = "Kids' Class", njzzid = t.Userid, mid = "M1" }).Ok();
            t.Call("userAction/njxxSave", new { njmc = "学前一班", nj = 1, njlx = "Kids' Class", njzzid = t.Userid, mid = "M1" }).Refused("当前年级已存在");
        }

        [Fact]
        public void ClassesAreKeptUnderTheirGrade()
        {
            Api t = _fx.NewTenant();
            string njid = Grade(t, "一年级", 1)["njid"].ToString();
            string bj1 = t.Call("userAction/bjxxSave", new { njid, bjmc = "一班", bj = 1, bjlx = "普通", bzrid = t.Userid }).Ok()["bjid"].ToString();
            t.Call("userAction/bjxxSave", new { njid, bjmc = "二班", bj = 2, bjlx = "普通", bzrid = t.Userid }).Ok();
            // An empty bjmc is refused, and a new name with an existing bj number is refused as a
            // duplicate.
            t.Call("userAction/bjxxSave", new { njid, bjmc = "", bj = 3, bjlx = "普通", bzrid = t.Userid }).Refused("年级名称不能为空");
            t.Call("userAction/bjxxSave", new { njid, bjmc = "重复", bj = 2, bjlx = "普通", bzrid = t.Userid }).Refused("当前班级已存在");
            Assert.Equal(new[] { "一班", "二班" }, t.Call("userAction/bjxxlist", new { njid }).Ok().Select(b => b["label"].ToString()));
            Assert.True(t.Call("userAction/bjxxState", new { njid, bjid = bj1, type = "ty" }).Ok()["ty"].Value<bool>());
            t.Call("userAction/bjxxState", new { njid, bjid = bj1, type = "delete" }).Ok();
            Assert.Equal("二班", t.Call("userAction/bjxxlist", new { njid }).Ok().Single()["label"].ToString());
            // Grade rights do not cover classes, so the refusal names dm_xx_bjxx:add.
            Api op = t.Operator("年级组长", "1.教师", "dm_xx_njxx:add", "dm_xx_njxx:edit");
            op.Call("userAction/bjxxSave", new { njid, bjmc = "三班", bj = 3, bjlx = "普通", bzrid = t.Userid }).Refused("没有操作权限[dm_xx_bjxx:add]");
        }

        [Fact]
        public void ScalesAreKeptByCategory()
        {
            Api t = _fx.NewTenant();
            // zf is required.
            t.Call("userAction/lbSave", new { lbfl = "心理", lbmc = "焦虑量表" }).Refused("量表总分不能为空!");
            JToken lb = t.Call("userAction/lbSave", new { lbfl = "心理", lbmc = "焦虑量表", zf = 100 }).Ok();
            Assert.Equal("JLLB", lb["lbdm"].ToString());
            t.Call("userAction/lbSave", new { lbfl = "学业", lbmc = "学习习惯", zf = 50 }).Ok();
            // lbTree has one node per category, keyed by its name; the test sorts the keys, so
            // their order does not matter.
            Assert.Equal(new[] { "学业", "心理" }, t.Call("userAction/lbTree", new { }).Ok().Select(n => n["key"].ToString()).OrderBy(k => k));
            Assert.Equal("焦虑量表", t.Call("userAction/lblist", new { lbfl = "心理" }).Ok().Single()["lbmc"].ToString());
            Assert.Equal(100, t.Call("userAction/lbInfo", new { lbid = lb["lbid"] }).Ok()["zf"].Value<int>());
            Assert.True(t.Call("userAction/lbState", new { lbid = lb["lbid"], type = "ty" }).Ok()["ty"].Value<bool>());
            // edit does not include delete.
            t.Operator("量表编辑", "1.教师", "dm_lb:edit").Call("userAction/lbState", new { lbid = lb["lbid"], type = "delete" }).Refused("没有操作权限[dm_lb:delete]");
            t.Call("userAction/lbState", new { lbid = lb["lbid"], type = "delete" }).Ok();
            // After deletion only the other scale is listed.
            Assert.Single(t.Call("userAction/lblist", new { }).Ok());
        }

        [Fact]
        public void ScaleItemsAndDetailsStayWithinTheirScores()
        {
            Api t = _fx.NewTenant();
            string lbid = t.Call("userAction/lbSave", new { lbfl = "心理", lbmc = "焦虑量表", zf = 100 }).Ok()["lbid"].ToString();
            string xmid = t.Call("userAction/lbxmSave", new { lbid, xmmc = "睡眠", xmlx = "单选", xmfz = 60, xh = 1 }).Ok()["xmid"].ToString();
            // Item scores add up against zf: 60 + 50 = 110 exceeds 100 and is refused, while 60 +
            // 40 = 100 is accepted.
            t.Call("userAction/lbxmSave", new { lbid, xmmc = "饮食", xmlx = "单选", xmfz = 50, xh = 2 }).Refused("项目合计分值已超过总分!");
            t.Call("userAction/lbxmSave", new { lbid, xmmc = "饮食", xmlx = "单选", xmfz = 40, xh = 2 }).Ok();
            Assert.Equal(new[] { "睡眠", "饮食" }, t.Call("userAction/lbxmlist", new { lbid }).Ok().Select(x => x["xmmc"].ToString()));
            string pfxid = t.Call("userAction/lbxmmxSave", new { lbid, xmid, pfsm = "从不", fz = 0, xh = 1 }).Ok()["pfxid"].ToString();
            // A detail's fz is checked against its item's xmfz: 70 exceeds 60.
            t.Call("userAction/lbxmmxSave", new { lbid, xmid, pfsm = "总是", fz = 70, xh = 9 }).Refused("分值不能超过该项的总分值!");
            // lbxmmxPlSave takes a JSON array; details are listed in xh order 1, 2, 3.
            t.Call("userAction/lbxmmxPlSave", new[] { new { lbid, xmid, pfsm = "偶尔", fz = 20, xh = 2 }, new { lbid, xmid, pfsm = "经常", fz = 40, xh = 3 } }).Ok();
            Assert.Equal(new[] { "从不", "偶尔", "经常" }, t.Call("userAction/lbxmmxlist", new { lbid, xmid }).Ok().Select(x => x["pfsm"].ToString()));
            // One bad entry refuses the whole batch. The valid first entry is not saved either, so
            // the count stays 3.
            t.Call("userAction/lbxmmxPlSave", new[] { new { lbid, xmid, pfsm = "有时", fz = 10, xh = 4 }, new { lbid, xmid, pfsm = "", fz = 10, xh = 5 } }).Refused("评分项不能为空!");
            Assert.Equal(3, t.Call("userAction/lbxmmxlist", new { lbid, xmid }).Ok().Count());
            t.Operator("量表编辑", "1.教师", "dm_lb:edit").Call("userAction/lbxmState", new { lbid, xmid, type = "delete" }).Refused("没有操作权限[dm_lb:delete]");
            t.Call("userAction/lbxmmxState", new { lbid, xmid, pfxid, type = "delete" }).Ok();
            Assert.Equal(2, t.Call("userAction/lbxmmxlist", new { lbid, xmid }).Ok().Count());
            // lbInfo nests details under pfxm[i].pflr and already reflects the deletion.
            Assert.Equal(2, t.Call("userAction/lbInfo", new { lbid }).Ok()["pfxm"][0]["pflr"].Count());
            // Stopping echoes ty_sm back.
            Assert.Equal("停用", t.Call("userAction/lbxmState", new { lbid, xmid, type = "ty", ty_sm = "停用" }).Ok()["ty_sm"].ToString());
            t.Call("userAction/lbxmState", new { lbid, xmid, type = "delete" }).Ok();
            Assert.Single(t.Call("userAction/lbxmlist", new { lbid }).Ok());
        }

        [Fact]
        public void ScoringBandsAreListedInOrder()
        {
            Api t = _fx.NewTenant();
            string lbid = t.Call("userAction/lbSave", new { lbfl = "心理", lbmc = "焦虑量表", zf = 100 }).Ok()["lbid"].ToString();
            t.Call("userAction/lbpfSave", new { lbid, fz1 = 51, fz2 = 100, fzsm = "焦虑", jkjy = "咨询" }).Ok();
            string pgid = t.Call("userAction/lbpfSave", new { lbid, fz1 = 0, fz2 = 50, fzsm = "正常" }).Ok()["pgid"].ToString();
            // An fz2 of 120 exceeds zf 100.
            t.Call("userAction/lbpfSave", new { lbid, fz1 = 0, fz2 = 120, fzsm = "超出" }).Refused("分值不能大于量表总分!");
            // Bands are listed by score range, 0-50 before 51-100, not in save order.
            Assert.Equal(new[] { "正常", "焦虑" }, t.Call("userAction/lbpflist", new { lbid }).Ok().Select(p => p["fzsm"].ToString()));
            t.Call("userAction/lbpfState", new { lbid, pgid, type = "delete" }).Ok();
            Assert.Equal("焦虑", t.Call("userAction/lbpflist", new { lbid }).Ok().Single()["fzsm"].ToString());
        }

        [Fact]
        public void QuestionRecordsAreGroupedByCategory()
        {
            Api t = _fx.NewTenant();
            string wtid = t.Call("userAction/wtjdSave", new { wtfl = "学生安全", xh = 1, wtlr = "如何防溺水", wtda = "不去野外游泳" }).Ok()["wtid"].ToString();
            t.Call("userAction/wtjdSave", new { wtfl = "学生安全", xh = 2, wtlr = "如何防火", wtda = "不玩火" }).Ok();
            t.Call("userAction/wtjdSave", new { wtfl = "学校教育", xh = 1, wtlr = "空", wtda = "" }).Refused("问题答案不能为空!");
            // Seeds D2 with one question, so the tree shows the grouping: enterprise, then
            // category, then question.
            Api.Exec($"insert into dmgl_us.dbo.dm_dwdm (yhid,dwid,dwid_f,dwmc,dwjb,syzt,zt) values ('{t.Yhid}','{t.Yhid}D2','{t.Dwid}','分校',2,1,0)");
            Api.Exec($"insert into dmgl_edu.dbo.dm_wtjd (yhid,wtid,wtfl,xh,wtlr,wtda,dwid,zt) values ('{t.Yhid}','{t.Yhid}W9','学校教育',1,'如何排队','靠右','{t.Yhid}D2',0)");
            JToken tree = t.Call("userAction/wtjdTree", new { }).Ok();
            Assert.Equal(($"{t.Yhid}D2", "分校", "如何排队"), (tree[1]["key"].ToString(), tree[1]["title"].ToString(), tree[1]["children"].Single()["children"].Single()["title"].ToString()));
            JToken safety = tree[0]["children"].Single();
            // Within a category, questions keep xh order.
            Assert.Equal(new[] { "如何防溺水", "如何防火" }, safety["children"].Select(q => q["title"].ToString()));
            t.Operator("只读", "1.教师", "dm_wtjd:browse").Call("userAction/wtjdSave", new { wtfl = "学生安全", xh = 3, wtlr = "越权", wtda = "越权" }).Refused("没有操作权限[dm_wtjd:add]");
            // Even the root's super administrator cannot edit D2's question.
            t.Call("userAction/wtjdSave", new { wtid = t.Yhid + "W9", wtfl = "学校教育", xh = 1, wtlr = "改", wtda = "改" }).Refused("非本单位数据不能操作!");
            // Deletion leaves one question in the first category.
            t.Call("userAction/wtjdState", new { wtid, type = "delete" }).Ok();
            Assert.Single(t.Call("userAction/wtjdTree", new { }).Ok()[0]["children"][0]["children"]);
        }

        [Fact]
        public void FacePhotosOfAClassReachTheTerminal()
        {
            Api t = _fx.NewTenant();
            JToken grade = Grade(t, "一年级", 1);
            string bjid = t.Call("userAction/bjxxSave", new { njid = grade["njid"], bjmc = "一班", bj = 1, bjlx = "普通", bzrid = t.Userid }).Ok()["bjid"].ToString();
            // Two students of the class share the grade's library fdid, with rlcj and model both
            // 0.
            Api.Exec($"insert into dmgl_edu.dbo.sj_xx_xsxx (yhid,xsid,xh,xm,dwid,njid,bjid,fdid,rlcj,model,ty,zt) values ('{t.Yhid}','{t.Yhid}S1','01','小明','{t.Dwid}','{grade["njid"]}','{bjid}','{grade["fdid"]}',0,0,0,0),('{t.Yhid}','{t.Yhid}S2','02','小红','{t.Dwid}','{grade["njid"]}','{bjid}','{grade["fdid"]}',0,0,0,0)");
            // Builds a zip in memory in which each entry holds text followed by the entry name.
            // leaveOpen true keeps the stream usable after the archive is disposed; disposal must
            // come first so the archive is complete before ToArray.
            byte[] Zip(string text, params string[] names)
            {
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    foreach (string name in names)
                    {
                        using Stream entry = archive.CreateEntry(name).Open();
                        entry.Write(Encoding.UTF8.GetBytes(text + name));
                    }
                }
                return zip.ToArray();
            }
            // Uploads carry no token; tenant, enterprise and class come in the query string. Two
            // bytes that are not a zip get code 500.
            Assert.Equal(500, (int)new Api(_fx, null).Upload($"userAction/facePlCreate?yhid={t.Yhid}&dwid={t.Dwid}&bjid={bjid}", t.Yhid + ".zip", new byte[] { 1, 2 })["code"]);
            // Entries named name_number.jpg match students of the class; an unmatched photo and a
            // text file are included too. The temporary extraction folder is empty once the call
            // returns.
            new Api(_fx, null).Upload($"userAction/facePlCreate?yhid={t.Yhid}&dwid={t.Dwid}&bjid={bjid}", t.Yhid + ".zip", Zip("photo of ", "小明_01.jpg", "小红_02.jpg", "无名_99.jpg", "说明.txt")).Ok();
            Assert.Empty(Directory.GetFiles("files/zip/Temp", "*", SearchOption.AllDirectories));
            // Face registration finishes in the background, so the test waits until both students
            // have a pid and rlcj 1.
            Api.Until(() => Api.Rows($"select xsid from sj_xx_xsxx where yhid='{t.Yhid}' and pid is not null and rlcj=1").Count == 2);
            Assert.Equal(2, Terminal.Libraries[grade["fdid"].ToString()].Faces.Count);
            Assert.Equal(2, Api.Rows($"select fileurl from sj_files_url where yhid='{t.Yhid}' and dyb='sj_xx_xsxx'").Count);
            // modelUpdate reports two successes and sets model=1 on both; modelCreate then finds
            // nothing to process.
            Assert.Equal("处理完成,成功2条,失败0条", t.Call("userAction/facePlState", new { type = "modelUpdate", bjid })["msg"].ToString());
            Assert.Equal(2, Api.Rows($"select xsid from sj_xx_xsxx where yhid='{t.Yhid}' and model=1").Count);
            Assert.Equal("处理完成,成功0条,失败0条", t.Call("userAction/facePlState", new { type = "modelCreate", bjid })["msg"].ToString());
            // A second class holds a student with the same name and number. Uploading a photo for
            // that class leaves the first class's stored file with its original contents, so
            // matching is bound to bjid.
            string bj2 = t.Call("userAction/bjxxSave", new { njid = grade["njid"], bjmc = "二班", bj = 2, bjlx = "普通", bzrid = t.Userid }).Ok()["bjid"].ToString();
            Api.Exec($"insert into dmgl_edu.dbo.sj_xx_xsxx (yhid,xsid,xh,xm,dwid,njid,bjid,rlcj,model,ty,zt) values ('{t.Yhid}','{t.Yhid}S3','01','小明','{t.Dwid}','{grade["njid"]}','{bj2}',0,0,0,0)");
            new Api(_fx, null).Upload($"userAction/facePlCreate?yhid={t.Yhid}&dwid={t.Dwid}&bjid={bj2}", t.Yhid + "b.zip", Zip("二班的 ", "小明_01.jpg")).Ok();
            string first = Api.Rows($"select fileurl from sj_files_url where yhid='{t.Yhid}' and dybid='{t.Yhid}S1' and zt=0")[0]["fileurl"].ToString();
            Assert.Equal("photo of 小明_01.jpg", File.ReadAllText(first));
        }

        [Fact]
        public void MonitoringReportCountsTheResults()
        {
            Api t = _fx.NewTenant();
            // Four rows are seeded, the last with zt 1. Only the first three are counted below,
            // and the third has no qx.
            Api.Exec($"insert into dmgl_edu.dbo.sj_xx_xljk (yhid,jkid,dwid,njid,bjid,xsid,xm,fxfl,fxdj,qx,jcsj,zt) values "
                + $"('{t.Yhid}','J1','{t.Dwid}','N1','B1','S1','小明','焦虑','高','低落','2026-12-01',0),"
                + $"('{t.Yhid}','J2','{t.Dwid}','N1','B1','S2','小红','焦虑','低','平静','2026-12-01',0),"
                + $"('{t.Yhid}','J3','{t.Dwid}','N1','B2','S3','小刚','抑郁','中',null,'2026-12-01',0),"
                + $"('{t.Yhid}','J4','{t.Dwid}','N1','B2','S4','小强','抑郁','中','低落','2026-12-01',1)");
            JToken total = t.Call("userAction/xsxljkTotal", new { }).Ok();
            JToken anxiety = total["xldata"].Single(x => x["fxfl"].ToString() == "焦虑");
            // This category holds 2 of the 3 counted rows, 2 / 3 = 66.67% with two decimals, and
            // lists its two students.
            Assert.Equal(("66.67%", 2), (anxiety["zb"].ToString(), anxiety["children"].Count()));
            // Each level counts once, because J4 is left out.
            Assert.Equal(new[] { "中:1", "低:1", "高:1" }, total["djdata"].Select(d => d["fxdj"] + ":" + d["num"]).OrderBy(s => s));
            // The qx counts add up to 3, so the row with null qx is counted too.
            Assert.Equal(3, total["qxdata"].Sum(q => q["num"].Value<int>()));
            // Filtering to class B1 leaves a single category at 100.00%.
            Assert.Equal("100.00%", t.Call("userAction/xsxljkTotal", new { bjid = "B1" }).Ok()["xldata"].Single()["zb"].ToString());
            JToken detail = t.Call("userAction/xsxljkSearch", new { type = "xlmx" }).Ok();
            // xlmx returns three detail rows and two qx entries.
            Assert.Equal((3, 2), (detail["xllist"].Count(), detail["qxlist"].Count()));
            // list filters by category and level together; one row matches.
            Assert.Equal("小明", t.Call("userAction/xsxljkSearch", new { type = "list", fxfl = "焦虑", fxdj = "高" }).Ok().Single()["xm"].ToString());
        }
    }
}
