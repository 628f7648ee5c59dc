/*
 * Drives the backend through the fixture's Api helper to check rules that apply across features:
 * requests with no valid token, operators limited to what their roles grant, the licence gate on
 * new enterprises, paging, rollback of a failed save, and credit-code and pinyin handling. Most
 * tests start from a fresh tenant from NewTenant so their rows stay apart. The rollback test
 * instead inserts its own person row with raw SQL and signs in as that person.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    /// <summary>The rules the jobs rest on: sign-in, rights, the licence, paging, transactions, pinyin and credit codes.</summary>
    [Collection("app")]
    public class RuleTests
    {
        private readonly AppFixture _fx;

        public RuleTests(AppFixture fx) => _fx = fx;

        [Fact]
        public void AMissingOrUnknownTokenGetsAnErrorAnswer()
        {
            // A null token and an unknown token are told apart, each with its own refusal message,
            // and each is checked on a different endpoint.
            new Api(_fx, null).Call("userAction/menusLoad", new { }).Refused("未登录,请先登录");
            new Api(_fx, "no-such-token").Call("dataInit/priDicLoad", new { }).Refused("登录已失效,请重新登录");
        }

        [Fact]
        public void AnOperatorIsRefusedWhatItsRolesDoNotGrant()
        {
            Api t = _fx.NewTenant();
            string js = t.Call("userAction/jsSave", new { jsmc = "只读", jsjbmc = "1.只读" }).Ok()["jsid"].ToString();
            // The rights list grants a single action, browse, on a single object; the @checked
            // member is serialised as the JSON field checked.
            var qx = new[] { new { dxlbdm = "dm_dw_bmdm", children = new[] { new { czdm = "browse", @checked = true } } } };
            t.Call("userAction/jsqxSave", new { jsid = js, qxlist = qx }).Ok();
            string ry = t.Call("userAction/bmrySave", new { xm = "李老师", lxdh = "13900000001", dzyx = "l@x.cn", bmid = "02", zw = "教师", rzsj = "2024-09-01" }).Ok()["ryid"].ToString();
            // jslist is sent as a JSON array written inside a string, not as a JSON array, and
            // holds the one role id.
            string czyid = t.Call("userAction/czySave", new { dwid = t.Dwid, ryid = ry, mm = "abc123", czyjbmc = "1.教师", jslist = "[\"" + js + "\"]" }).Ok()["czyid"].ToString();
            Api teacher = t.As(czyid);
            // Adding a department needs the add action on that object, which the role lacks; the
            // refusal text names object and action as object:action.
            teacher.Call("userAction/bminfoSave", new { bmmc = "新部门" }).Refused("没有操作权限[dm_dw_bmdm:add]");
            teacher.Call("userAction/yhzSave", new { yhzmc = "改名" }).Refused("用户组信息只有首次进入或超级管理员才能维护");
            // An operator whose only right is that one browse gets an empty menu list for
            // application 101.
            Assert.Empty(teacher.Call("userAction/menusLoad", new { yyid = "101" }).Ok());
            // Once the tenant disables the role with type ty, the operator's user-group search is
            // refused for want of browse on dm_yhz.
            t.Call("userAction/jsState", new { jsid = js, type = "ty" }).Ok();
            teacher.Call("userAction/yhzSearch", new { }).Refused("没有操作权限[dm_yhz:browse]");
        }

        [Fact]
        public void ANewEnterpriseNeedsALicence()
        {
            Api t = _fx.NewTenant();
            // Saving with no dwid creates a further enterprise, which the tenant's licence
            // refuses; the row count then shows that the tenant still has exactly one enterprise
            // row.
            t.Call("userAction/dwinfoSave", new { dwmc = "分校", dwlb = "学校", zzjhdm = "91350100M000100Y43", dqid = "110101" }).Refused("未注册的用户信息，请及时进行注册");
            Assert.Single(Api.Rows($"select dwid from dm_dwdm where yhid='{t.Yhid}'"));
        }

        [Fact]
        public void PagesHoldTheirShareOfTheTotal()
        {
            Api t = _fx.NewTenant();
            // Worked example: the three saves in category 101002 make the total 5, so the fresh
            // tenant already holds two entries there. With pageSize 2, page 2 holds codes 03 and
            // 04, and page 3 holds the one remaining entry (2 + 2 + 1 = 5).
            foreach (var (mc, xh) in new[] { ("校长", 3), ("主任", 4), ("干事", 5) })
            {
                t.Call("userAction/sjzdSave", new { zdxmid = "", zdlbid = "101002", mc, xh }).Ok();
            }
            JToken page = t.Call("userAction/sjzdGrid", new { zdlbid = "101002", current = 2, pageSize = 2 }).Ok();
            Assert.Equal((5, 2, 2), ((int)page["total"], (int)page["current"], page["list"].Count()));
            Assert.Equal(new[] { "03", "04" }, page["list"].Select(i => i["dm"].ToString()));
            Assert.Single(t.Call("userAction/sjzdGrid", new { zdlbid = "101002", current = 3, pageSize = 2 }).Ok()["list"]);
        }

        [Fact]
        public void AFailingStatementLeavesNothingOfItsTransaction()
        {
            // A random yhid keeps this test's rows apart from those of other tests; only a person
            // row is created, and the group save below has to build the rest.
            string yhid = "R" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Api.Exec($"insert into dmgl_us.dbo.dm_dw_rydm (yhid,ryid,xm,zt) values ('{yhid}','U{yhid}','已有',0)");
            var api = new Api(_fx, _fx.SignIn(yhid, "U" + yhid, string.Empty));
            // The save must fail with code 500. The three queries then find no row for this yhid
            // in the three tables, so nothing written before the failure remained.
            Assert.Equal(500, (int)api.Call("userAction/yhzSave", new { yhzmc = "第三中学", yhzfl = "学校" })["code"]);
            Assert.Empty(Api.Rows($"select yhid from dm_yhz where yhid='{yhid}'"));
            Assert.Empty(Api.Rows($"select dwid from dm_dwdm where yhid='{yhid}'"));
            Assert.Empty(Api.Rows($"select bmid from dm_dw_bmdm where yhid='{yhid}'"));
        }

        [Fact]
        public void EnterpriseNamesGetPinyinInitialsAndCreditCodesAreChecked()
        {
            Api t = _fx.NewTenant();
            var body = new JObject { ["dwid"] = t.Dwid, ["dwmc"] = "北京第一中学A1", ["dwlb"] = "学校", ["dqid"] = "110101", ["dwjb"] = 0 };
            // This code differs from the accepted one further down only in its last character, so
            // the check covers that character; the seven-character code after it is refused too.
            body["zzjhdm"] = "91350100M000100Y44";
            t.Call("userAction/dwinfoSave", body.ToString()).Refused("统一社会信用代码无效");
            body["zzjhdm"] = "9135010";
            t.Call("userAction/dwinfoSave", body.ToString()).Refused("统一社会信用代码无效");
            body["zzjhdm"] = "91350100M000100Y43";
            // Worked example: the name 北京第一中学A1 yields pybm BJDYZXA1, one initial per Chinese
            // character, with the letter and digit kept as they are.
            Assert.Equal("BJDYZXA1", t.Call("userAction/dwinfoSave", body.ToString()).Ok()["pybm"].ToString());
        }
    }
}
