/*
 * Tests the organisation routes of the app end to end through the shared fixture. Each test
 * creates its own tenant, so its queries filtered by yhid do not meet rows left by other tests. It
 * drives userAction routes as the super administrator, or as operators holding chosen rights, and
 * checks both the JSON answers and the stored rows. Where the API offers no way to build a case,
 * such as a nested enterprise or another tenant's role, rows are inserted directly with Exec.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Jobs 1-9: menus, tenant, enterprises, departments, staff, structure, roles, operators, licence requests.</summary>
    [Collection("app")]
    public class OrganisationTests
    {
        private readonly AppFixture _fx;

        public OrganisationTests(AppFixture fx) => _fx = fx;

        [Fact]
        public void MenusFollowTheLicenceAndTheRolesOfAnOperator()
        {
            // The new super administrator starts with an empty menu list.
            Api t = _fx.NewTenant();
            Assert.Empty(t.Call("userAction/menusLoad", new { }).Ok());
            string js = t.Call("userAction/jsSave", new { jsmc = "管理员", jsjbmc = "1.管理员" }).Ok()["jsid"].ToString();
            // Links the new role to application 101 directly in the table; after this, operators
            // holding the role get menus.
            Api.Exec($"insert into dmgl_us.dbo.dm_qxgl_js_glmk (yhid,jsid,yyid,yycx,zt) values ('{t.Yhid}','{js}','101','usercenter',0)");
            string ry = t.Call("userAction/bmrySave", new { xm = "李老师", lxdh = "13900000001", dzyx = "l@x.cn", bmid = "02", zw = "教师", rzsj = "2024-09-01" }).Ok()["ryid"].ToString();
            // czySave without dm is accepted, and As turns the returned czyid into the token user.
            Api op = t.As(t.Call("userAction/czySave", new { dwid = t.Dwid, ryid = ry, mm = "abc123", czyjbmc = "1.教师", jslist = "[\"" + js + "\"]" }).Ok()["czyid"].ToString());
            var menus = (JArray)op.Call("userAction/menusLoad", new { }).Ok();
            // Three top-level menus come back, the first with two children.
            Assert.Equal(new[] { "组织架构", "权限管理", "系统设置" }, menus.Select(m => m["cdmc"].ToString()));
            Assert.Equal(2, menus[0]["children"].Count());
            // Passing yyid and cdid_f narrows the answer to the children of that menu, two here.
            Assert.Equal(2, op.Call("userAction/menusLoad", new { yyid = "101", cdid_f = "101001" }).Ok().Count());
            // Sets up, in another tenant, the same userid as an operator whose role is linked to
            // application 102. menusLoad for 102 stays empty, so menus are read only within the
            // token's own tenant.
            string other = "X" + t.Yhid;
            Api.Exec($"insert into dmgl_us.dbo.dm_qxgl_czy (yhid,czyid,userid,czyjb,ty,zt) values ('{other}','C1','{op.Userid}',1,0,0)");
            Api.Exec($"insert into dmgl_us.dbo.dm_qxgl_czyjs (yhid,czyid,jsid,zt) values ('{other}','C1','J1',0)");
            Api.Exec($"insert into dmgl_us.dbo.dm_qxgl_js (yhid,jsid,jsjb,ty,gd,zt) values ('{other}','J1',1,0,0,0)");
            Api.Exec($"insert into dmgl_us.dbo.dm_qxgl_js_glmk (yhid,jsid,yyid,yycx,zt) values ('{other}','J1','102','campus',0)");
            Assert.Empty(op.Call("userAction/menusLoad", new { yyid = "102" }).Ok());
            // Stopping the operator's only role removes all its menus.
            t.Call("userAction/jsState", new { jsid = js, type = "ty" }).Ok();
            Assert.Empty(op.Call("userAction/menusLoad", new { }).Ok());
        }

        [Fact]
        public void FirstEntrySetsTheTenantUpAndTheAccountIsKept()
        {
            Api t = _fx.NewTenant();
            // yhzSave has already created a root enterprise, marked by dwid_f '-1' and named from
            // yhzmc. It has also created three departments, role 000000 for the first user, and a
            // set of dictionary rows.
            Assert.Equal("第一中学", Api.Rows($"select dwmc from dm_dwdm where yhid='{t.Yhid}' and dwid_f='-1'")[0]["dwmc"].ToString());
            Assert.Equal(3, Api.Rows($"select bmid from dm_dw_bmdm where yhid='{t.Yhid}'").Count);
            Assert.Single(Api.Rows($"select czyid from dm_qxgl_czyjs where yhid='{t.Yhid}' and jsid='000000' and czyid='{t.Userid}'"));
            Assert.True(Api.Rows($"select count(1) as n from dm_sjzd_lb where yhid='{t.Yhid}'")[0]["n"].Value<int>() > 0);

            // A second yhzSave by the same user changes the name that yhzInfo returns; fzr_dh may
            // be left out.
            t.Call("userAction/yhzSave", new { yhzmc = "第二中学", yhzfl = "学校", yhzlx = "公立", fzr = "李四" }).Ok();
            Assert.Equal("第二中学", t.Call("userAction/yhzInfo", new { }).Ok()["yhzmc"].ToString());
            // yhzSearch matches part of the name.
            JToken page = t.Call("userAction/yhzSearch", new { yhzmc = "第二", current = 1, pageSize = 50 }).Ok();
            Assert.Contains(page["list"], r => r["yhid"].ToString() == t.Yhid);
            // A name with no match gives an empty list, not a refusal.
            Assert.Empty(t.Call("userAction/yhzSearch", new { yhzmc = "不存在的名字" }).Ok()["list"]);
        }

        [Fact]
        public void EnterprisesAreListedEditedAndStopped()
        {
            Api t = _fx.NewTenant();
            JToken tree = t.Call("userAction/dwlistLoad", new { }).Ok();
            // The enterprise tree starts at the root enterprise made by yhzSave.
            Assert.Equal(t.Dwid, tree[0]["key"].ToString());
            t.Call("userAction/dwinfoSave", new { dwid = t.Dwid, dwmc = "北京分校", dwlb = "学校", zzjhdm = "91350100M000100Y43", dqid = "110101", dwjb = 0 }).Ok();
            Assert.Equal("110101", t.Call("userAction/dwinfoLoad", new { dwid = t.Dwid }).Ok()["dqid"].ToString());
            // An empty dwlb is refused even though every other field is valid.
            t.Call("userAction/dwinfoSave", new { dwid = t.Dwid, dwmc = "北京分校", dwlb = "", zzjhdm = "91350100M000100Y43", dqid = "110101", dwjb = 0 }).Refused("单位类别不能为空");
            Assert.Equal("北京分校", t.Call("userAction/commdwlist", new { }).Ok()[0]["label"].ToString());
            Assert.Contains(t.Call("userAction/dwdmSearch", new { dwmc = "北京" }).Ok()["list"], r => r["dwid"].ToString() == t.Dwid);
            // Stopping (type ty) returns syzt false and writes it to the row.
            Assert.False(t.Call("userAction/dwinfoState", new { dwid = t.Dwid, type = "ty", syzt_sm = "整顿" }).Ok()["syzt"].Value<bool>());
            Assert.False(Api.Rows($"select syzt from dm_dwdm where dwid='{t.Dwid}'")[0]["syzt"].Value<bool>());
            // The root enterprise can only be stopped, not deleted.
            t.Call("userAction/dwinfoState", new { dwid = t.Dwid, type = "delete" }).Refused("最高级企业不能删除,只能停用");
            // Adds two levels below the root: D2 under the root, and D3 under D2, both active.
            Api.Exec($"insert into dmgl_us.dbo.dm_dwdm (yhid,dwid,dwid_f,dwmc,dwjb,syzt,zt) values ('{t.Yhid}','{t.Yhid}D2','{t.Dwid}','分校',1,1,0),('{t.Yhid}','{t.Yhid}D3','{t.Yhid}D2','分校教学点',2,1,0)");
            // Moving D2 under D3, its own child, would form a loop and is refused.
            t.Call("userAction/dwinfoSave", new { dwid = t.Yhid + "D2", dwid_f = t.Yhid + "D3", dwmc = "分校", dwlb = "学校", zzjhdm = "91350100M000200Y4T", dqid = "110101", dwjb = 2 }).Refused("上级管理企业不能是本企业或其下级企业");
            // Only the msg of this delete is checked. Afterwards D3 is found under the root, the
            // parent D2 had.
            Assert.Equal("数据删除完成", t.Call("userAction/dwinfoState", new { dwid = t.Yhid + "D2", type = "delete" })["msg"].ToString());
            Assert.Equal(t.Dwid, Api.Rows($"select dwid_f from dm_dwdm where dwid='{t.Yhid}D3'")[0]["dwid_f"].ToString());
        }

        [Fact]
        public void DepartmentsStandUnderTheirParentAndGoWhenDeleted()
        {
            Api t = _fx.NewTenant();
            // Without bmid_f a department goes to the top level; the second one is nested by
            // passing the first one's id.
            string parent = t.Call("userAction/bminfoSave", new { bmmc = "教研组" }).Ok()["bmid"].ToString();
            string child = t.Call("userAction/bminfoSave", new { bmmc = "语文组", bmid_f = parent }).Ok()["bmid"].ToString();
            // The same name is refused a second time.
            t.Call("userAction/bminfoSave", new { bmmc = "教研组" }).Refused("已有相同名称的部门存在");
            JToken list = t.Call("userAction/bmlistLoad", new { }).Ok();
            JToken node = list.First(b => b["key"].ToString() == parent);
            Assert.Equal(child, node["children"][0]["key"].ToString());
            // Stopping returns ty 1, and the list then shows the department with a suffix on its
            // title.
            Assert.Equal(1, t.Call("userAction/bmState", new { bmid = child, type = "ty" }).Ok()["ty"].Value<int>());
            Assert.Equal("语文组[停用]", t.Call("userAction/bmlistLoad", new { }).Ok().First(b => b["key"].ToString() == parent)["children"][0]["title"].ToString());
            t.Call("userAction/bmState", new { bmid = child, type = "delete" }).Ok();
            // After deletion the parent node has no children key at all, so the indexer returns
            // null.
            Assert.Null(t.Call("userAction/bmlistLoad", new { }).Ok().First(b => b["key"].ToString() == parent)["children"]);
            // An operator holding only dm_dw_bmdm:edit may both download and copy. The operator's
            // name contains an apostrophe, so the copied row's cjr shows the quote survives being
            // stored.
            Api op = t.Operator("O'Neil", "1.教师", "dm_dw_bmdm:edit");
            op.Call("userAction/bmState", new { bmid = parent, type = "download" }).Ok();
            Api.Exec($"insert into dmgl_us.dbo.dm_dwdm (yhid,dwid,dwid_f,dwmc,dwjb,syzt,zt) values ('{t.Yhid}','{t.Yhid}D2','{t.Dwid}','分校',1,1,0)");
            // copy with ndwid puts the department into enterprise D2, recording the operator's
            // name as cjr.
            op.Call("userAction/bmState", new { bmid = parent, type = "copy", ndwid = t.Yhid + "D2" }).Ok();
            Assert.Contains(Api.Rows($"select bmmc,cjr from dm_dw_bmdm where dwid='{t.Yhid}D2'"), b => b["bmmc"].ToString() == "教研组" && b["cjr"].ToString() == "O'Neil");
        }

        [Fact]
        public void StaffAreFiledUnderTheirDepartment()
        {
            Api t = _fx.NewTenant();
            // The first person filed in a department comes back with bmgl true.
            var first = t.Call("userAction/bmrySave", new { xm = "李老师", lxdh = "13900000001", dzyx = "l@x.cn", bmid = "02", zw = "教师", rzsj = "2024-09-01" }).Ok();
            Assert.True(first["bmgl"].Value<bool>());
            string second = t.Call("userAction/bmrySave", new { xm = "王老师", lxdh = "13900000002", dzyx = "w@x.cn", bmid = "02", zw = "教师", rzsj = "2024-09-01" }).Ok()["ryid"].ToString();
            t.Call("userAction/bmrySave", new { xm = "", lxdh = "1", dzyx = "a", bmid = "02", zw = "x", rzsj = "2024-09-01" }).Refused("姓名不能为空");
            JToken dept = t.Call("userAction/bmrylist", new { }).Ok().First(b => b["key"].ToString() == "02");
            // People are listed under their department in the order they were saved.
            Assert.Equal(new[] { "李老师", "王老师" }, dept["children"].Select(r => r["title"].ToString()));
            // top gives the second person bmgl=1 in the stored rows.
            t.Call("userAction/bmryState", new { ryid = second, type = "top" }).Ok();
            Assert.Equal("王老师", Api.Rows($"select xm from dm_dw_rydm where yhid='{t.Yhid}' and bmgl=1")[0]["xm"].ToString());
            t.Call("userAction/bmryState", new { ryid = second, type = "delete" }).Ok();
            Assert.Single(t.Call("userAction/bmrylist", new { }).Ok().First(b => b["key"].ToString() == "02")["children"]);
            // Seeds D2 under the root and D3 under D2, a department 02 owned by D2, and a person
            // owned by D3.
            Api.Exec($"insert into dmgl_us.dbo.dm_dwdm (yhid,dwid,dwid_f,dwmc,dwjb,syzt,zt) values ('{t.Yhid}','{t.Yhid}D2','{t.Dwid}','分校',1,1,0),('{t.Yhid}','{t.Yhid}D3','{t.Yhid}D2','教学点',2,1,0)");
            Api.Exec($"insert into dmgl_us.dbo.dm_dw_bmdm (yhid,bmid,bmid_f,bmmc,ty,dwid,zt) values ('{t.Yhid}','02','-1','教务处',0,'{t.Yhid}D2',0)");
            Api.Exec($"insert into dmgl_us.dbo.dm_dw_rydm (yhid,ryid,ryid_f,xm,lxdh,dzyx,bmid,bmmc,zw,ty,bmgl,dwid,zt) values ('{t.Yhid}','{t.Yhid}R3','-1','赵老师','1','a','02','教务处','教师',0,0,'{t.Yhid}D3',0)");
            // Editing that person with dwid D2 and deleting it are both refused, with different
            // messages. The row keeps its name and zt 0.
            t.Call("userAction/bmrySave", new { dwid = t.Yhid + "D2", ryid = t.Yhid + "R3", xm = "改名", lxdh = "1", dzyx = "a", bmid = "02", zw = "教师", rzsj = "2024-09-01" }).Refused("非本单位管理员或上级管理员不能维护");
            t.Call("userAction/bmryState", new { ryid = t.Yhid + "R3", type = "delete" }).Refused("无效的人员信息");
            Assert.Equal("赵老师:0", Api.Rows($"select xm,zt from dm_dw_rydm where ryid='{t.Yhid}R3'").Select(r => r["xm"] + ":" + r["zt"]).Single());
        }

        [Fact]
        public void OrganisationStructureIsReadAndRearranged()
        {
            Api t = _fx.NewTenant();
            // A second tenant checks that the dw list holds only this tenant's enterprise.
            _fx.NewTenant();
            Assert.Equal(t.Dwid, t.Call("userAction/zzjgList", new { type = "dw" }).Ok().Single()["key"].ToString());
            // All three default departments are at the top level before rearranging.
            Assert.Equal(3, t.Call("userAction/zzjgList", new { type = "bm" }).Ok().Count());
            // pid and cid name the parent and the child; department 02 moves under 01.
            t.Call("userAction/zzjgSave", new { type = "bm", pid = "01", cid = "02", dwid = t.Dwid }).Ok();
            JToken bm = t.Call("userAction/zzjgList", new { type = "bm" }).Ok();
            Assert.Equal("02", bm.First(b => b["key"].ToString() == "01")["children"][0]["key"].ToString());
            string boss = t.Call("userAction/bmrySave", new { xm = "甲", lxdh = "1", dzyx = "a", bmid = "01", zw = "主任", rzsj = "2024-01-01" }).Ok()["ryid"].ToString();
            string aide = t.Call("userAction/bmrySave", new { xm = "乙", lxdh = "2", dzyx = "b", bmid = "01", zw = "干事", rzsj = "2024-01-01" }).Ok()["ryid"].ToString();
            // For people, bmid scopes the change. Afterwards department 01 lists one top person,
            // with cid beneath it.
            t.Call("userAction/zzjgSave", new { type = "ry", pid = boss, cid = aide, dwid = t.Dwid, bmid = "01" }).Ok();
            JToken ry = t.Call("userAction/zzjgList", new { type = "ry", bmid = "01" }).Ok();
            Assert.Equal(aide, ry.Single()["children"][0]["key"].ToString());
            // An empty pid is refused.
            t.Call("userAction/zzjgSave", new { type = "bm", pid = "", cid = "02" }).Refused("上下级ID不能为空");
            // Only the code of zzjgRyList is checked, not its contents.
            Assert.Equal(200, (int)t.Call("userAction/zzjgRyList", new { })["code"]);
        }

        [Fact]
        public void RolesAreKeptWithTheirPermissions()
        {
            Api t = _fx.NewTenant();
            string js = t.Call("userAction/jsSave", new { jsmc = "班主任", jsjbmc = "2.班主任" }).Ok()["jsid"].ToString();
            t.Call("userAction/jsSave", new { jsmc = "心理老师", jsjbmc = "2.教师" }).Ok();
            t.Call("userAction/jsSave", new { jsmc = "", jsjbmc = "2.教师" }).Refused("角色名称不能为空");
            // Two roles saved here plus one the tenant already had make three; the save with an
            // empty name added nothing.
            Assert.Equal(3, t.Call("userAction/jsList", new { }).Ok().Count());
            Assert.Equal("班主任", t.Call("userAction/jsInfoLoad", new { jsid = js }).Ok()["jsmc"].ToString());
            // One checked and one unchecked right are sent; only the checked one is stored.
            var qx = new[] { new { dxlbdm = "dm_dwdm", children = new[] { new { czdm = "browse", @checked = true }, new { czdm = "edit", @checked = false } } } };
            t.Call("userAction/jsqxSave", new { jsid = js, qxlist = qx }).Ok();
            Assert.Equal("browse", Api.Rows($"select czdm from dm_qxgl_js_qx where yhid='{t.Yhid}' and jsid='{js}'").Single()["czdm"].ToString());
            Assert.True(t.Call("userAction/jsState", new { jsid = js, type = "ty" }).Ok()["ty"].Value<bool>());
            // A stopped role refuses permission changes, and role 000000 refuses any state change.
            t.Call("userAction/jsqxSave", new { jsid = js, qxlist = qx }).Refused("角色已停用,请先启用");
            t.Call("userAction/jsState", new { jsid = "000000", type = "delete" }).Refused("超级管理员角色不能变更状态");
            // With only browse, add and edit are refused, and the message names the missing right
            // as object:action.
            Api reader = t.Operator("读者", "1.教师", "dm_qxgl_js:browse");
            reader.Call("userAction/jsSave", new { jsmc = "越权", jsjbmc = "1.越权" }).Refused("没有操作权限[dm_qxgl_js:add]");
            reader.Call("userAction/jsState", new { jsid = js, type = "ty" }).Refused("没有操作权限[dm_qxgl_js:edit]");
            // jsjbmc starts with the level number. A level-2 editor is refused on the level-1
            // role, and the role saved with gd true refuses any change.
            string high = t.Call("userAction/jsSave", new { jsmc = "校级", jsjbmc = "1.校级" }).Ok()["jsid"].ToString();
            string fixedRole = t.Call("userAction/jsSave", new { jsmc = "固定", jsjbmc = "2.固定", gd = true }).Ok()["jsid"].ToString();
            Api editor = t.Operator("组长", "2.组长", "dm_qxgl_js:edit");
            editor.Call("userAction/jsSave", new { jsid = high, jsmc = "校级", jsjbmc = "2.校级" }).Refused("不能维护高于本级的角色");
            editor.Call("userAction/jsSave", new { jsid = fixedRole, jsmc = "改名", jsjbmc = "2.固定" }).Refused("固定角色不能变更");
            // Both refused edits left the rows as they were.
            Assert.Equal("1.校级,固定", string.Join(",", Api.Rows($"select jsjbmc from dm_qxgl_js where jsid='{high}'")[0]["jsjbmc"], Api.Rows($"select jsmc from dm_qxgl_js where jsid='{fixedRole}'")[0]["jsmc"]));
        }

        [Fact]
        public void OperatorsAreCreatedWithTheirRolesAndChanged()
        {
            Api t = _fx.NewTenant();
            // Another tenant's role exists so the check below can show that this operator's role
            // list holds only this tenant's role.
            _fx.NewTenant().Call("userAction/jsSave", new { jsmc = "他校教师", jsjbmc = "1.教师" }).Ok();
            string js = t.Call("userAction/jsSave", new { jsmc = "教师", jsjbmc = "1.教师" }).Ok()["jsid"].ToString();
            string ry = t.Call("userAction/bmrySave", new { xm = "李老师", lxdh = "13900000001", dzyx = "l@x.cn", bmid = "02", zw = "教师", rzsj = "2024-09-01" }).Ok()["ryid"].ToString();
            var body = new { dwid = t.Dwid, ryid = ry, mm = "abc123", czyjbmc = "1.教师", jslist = "[\"" + js + "\"]" };
            // A three-character password fails on length, and six letters with no digit fail on
            // content; the letter-digit mix in body passes.
            t.Call("userAction/czySave", new { dwid = t.Dwid, ryid = ry, mm = "abc", czyjbmc = "1.教师", jslist = "[\"" + js + "\"]" }).Refused("密码长度只能在6-10位之间");
            t.Call("userAction/czySave", new { dwid = t.Dwid, ryid = ry, mm = "abcdef", czyjbmc = "1.教师", jslist = "[\"" + js + "\"]" }).Refused("密码必须为数字字母组合");
            JToken czy = t.Call("userAction/czySave", body).Ok();
            string czyid = czy["czyid"].ToString();
            // Without dm, the login code is the person's phone, and mm comes back empty.
            Assert.Equal(("13900000001", ""), (czy["dm"].ToString(), czy["mm"].ToString()));
            // An edit that sends no mm is accepted.
            t.Call("userAction/czySave", new { dwid = t.Dwid, ryid = ry, czyid, czyjbmc = "1.教师", bz = "改", jslist = "[\"" + js + "\"]" }).Ok();
            // A name with an apostrophe checks that it reaches username in sj_registerinfo intact.
            string quoted = t.Call("userAction/bmrySave", new { xm = "O'Neil", lxdh = "13900000002", dzyx = "o@x.cn", bmid = "02", zw = "教师", rzsj = "2024-09-01" }).Ok()["ryid"].ToString();
            string other = t.Call("userAction/czySave", new { dwid = t.Dwid, ryid = quoted, mm = "abc123", czyjbmc = "1.教师", jslist = "[\"" + js + "\"]" }).Ok()["czyid"].ToString();
            Assert.Equal("O'Neil", Api.Rows($"select username from sj_registerinfo where userid='{other}'")[0]["username"].ToString());
            // The operator also has an sj_registerinfo row in the tenant, keyed by its czyid.
            Assert.Single(Api.Rows($"select userid from sj_registerinfo where yhid='{t.Yhid}' and userid='{czyid}'"));
            Assert.True(t.Call("userAction/czyInfoLoad", new { czyid, ryid = ry }).Ok()["jslist"].Single()["checked"].Value<bool>());
            Assert.Contains(t.Call("userAction/czyList", new { dwid = t.Dwid }).Ok().First(b => b["key"].ToString() == "02")["children"], r => r["czyid"].ToString() == czyid);
            // Setting the same new password twice is refused the second time.
            t.Call("userAction/czyState", new { czyid, type = "mm", mm = "xyz789" }).Ok();
            t.Call("userAction/czyState", new { czyid, type = "mm", mm = "xyz789" }).Refused("新旧密码不能相同");
            // Stopping is mirrored to sj_registerinfo.ty; after deletion no czy row with zt 0 is
            // left.
            t.Call("userAction/czyState", new { czyid, type = "ty" }).Ok();
            Assert.True(Api.Rows($"select ty from sj_registerinfo where userid='{czyid}'")[0]["ty"].Value<bool>());
            t.Call("userAction/czyState", new { czyid, type = "delete" }).Ok();
            Assert.Empty(Api.Rows($"select czyid from dm_qxgl_czy where czyid='{czyid}' and zt=0"));
        }

        [Fact]
        public void LicenceRequestsAreFiledListedAndCancelled()
        {
            Api t = _fx.NewTenant();
            // A tenant with no licence reports its state in bz, and xlhinit returns three entries.
            Assert.Equal("尚未注册", t.Call("userAction/xlhInfo", new { }).Ok()["bz"].ToString());
            Assert.Equal(3, t.Call("userAction/xlhinit", new { ptyw = true }).Ok().Count());
            // yylist is required, and is sent as a JSON array inside a string.
            t.Call("userAction/xlhSave", new { zds = 2 }).Refused("请选中需要注册的应用");
            t.Call("userAction/xlhSave", new { zds = 2, yylist = "[\"101\",\"102\"]" }).Ok();
            // While one request is pending, another is refused until the first is cancelled.
            t.Call("userAction/xlhSave", new { zds = 2, yylist = "[\"101\"]" }).Refused("当前存在未受理的注册工单信息,请先撤销后再提交");
            JToken order = t.Call("userAction/xlhListLoad", new { }).Ok().Single();
            // The stored request lists the chosen applications in order, with 100 added after
            // them.
            JObject request = JObject.Parse(Api.Rows($"select gdlr from sj_yw_gdjl where gdid='{order["gdid"]}'")[0]["gdlr"].ToString());
            Assert.Equal(new[] { "101", "102", "100" }, request["request"]["list"].Select(y => y["yyid"].ToString()));
            // Cancelling marks the order rather than removing it, and no sj_xlh row exists for the
            // tenant.
            t.Call("userAction/xlhState", new { gdid = order["gdid"], type = "cancel" }).Ok();
            Assert.Equal("取消", t.Call("userAction/xlhListLoad", new { }).Ok().Single()["gdsl_sljg"].ToString());
            Assert.Empty(Api.Rows($"select yhid from sj_xlh where yhid='{t.Yhid}'"));
        }
    }
}
