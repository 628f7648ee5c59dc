/*
 * Starts one shared environment for the xUnit tests and gives them a client for each signed-in
 * user. AppFixture brings up the safety platform and the face terminal on loopback ports picked by
 * the OS. It then points process-wide proxy and database settings at them and boots the app
 * through WebApplicationFactory, so these environment variables are in place before the app
 * starts. Tests get an Api from NewTenant, and more users from As or Operator. Each call posts
 * JSON or multipart content with the token header and returns the parsed envelope, which Answer
 * checks for code 200 or for an exact refusal.
 */
using System.Net.Http.Headers;
using System.Text;
using DBCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The real app in-process on a fresh stand-in database, the face terminal and safety platform
    /// stand-ins on loopback (the platform reached through HTTP_PROXY), sign-in as stubs/signin.sh does it.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        /// <summary>
        /// Never called by URL in these tests; its address only becomes HTTP_PROXY.
        /// </summary>
        private readonly WebApplication _platform;
        private readonly WebApplication _terminal;
        public readonly WebApplicationFactory<Program> Factory;
        public readonly string TerminalAddress;
        /// <summary>
        /// Connects once, when the fixture is built, to a Redis server that must already listen on
        /// the default local port. If it does not, Connect throws, the fixture fails, and so does
        /// every test in the collection.
        /// </summary>
        private readonly ConnectionMultiplexer _redis = ConnectionMultiplexer.Connect("127.0.0.1:6379");

        public AppFixture()
        {
            // Port 0 lets the OS pick a free port, so the real address can only be read back from
            // Urls after StartAsync has completed.
            _platform = SafetyPlatform.Platform.Build(new[] { "--urls", "http://127.0.0.1:0" });
            _platform.StartAsync().Wait();
            // Set before the app is created, so that HTTP clients in the process that honour these
            // variables, as .NET's default proxy does, send outgoing requests through the
            // platform. NO_PROXY keeps loopback traffic, including calls to the terminal, off the
            // proxy.
            Environment.SetEnvironmentVariable("HTTP_PROXY", _platform.Urls.First());
            Environment.SetEnvironmentVariable("NO_PROXY", "127.0.0.1,localhost");
            _terminal = FaceTerminal.Terminal.Build(new[] { "--urls", "http://127.0.0.1:0" });
            _terminal.StartAsync().Wait();
            // Kept as host:port without the scheme, the form SchoolTests writes into the mip
            // column of a device row.
            TerminalAddress = _terminal.Urls.First().Replace("http://", string.Empty);
            // A new directory name for each fixture gives each run an empty database. The double
            // underscore in the variable name maps to the Database:ConnectionString configuration
            // key.
            string dir = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("Database__ConnectionString", "Data Source=" + dir + "/test.db;Schema=DBCore/schema.sql");
            Factory = new WebApplicationFactory<Program>();
            // Creating and dropping one client forces the host to build and start now, so app
            // startup runs here rather than inside the first test.
            Factory.CreateClient().Dispose();
        }

        /// <summary>A token for (yhid, userid, dwid), stored as the sign-in program stores it.</summary>
        public string SignIn(string yhid, string userid, string dwid)
        {
            // A GUID in N format (32 hex digits, no dashes) makes each token unique. The key
            // token:<token> holds the JSON {yhid, userid, dwid} and expires after one hour.
            string token = Guid.NewGuid().ToString("N");
            _redis.GetDatabase().StringSet("token:" + token, JsonConvert.SerializeObject(new { yhid, userid, dwid }), TimeSpan.FromHours(1));
            return token;
        }

        /// <summary>A new tenant whose first user has run yhzSave: its super administrator.</summary>
        public Api NewTenant(string yhzfl = "学校")
        {
            // T plus ten hex digits keeps the tenants of different tests apart in the shared
            // database; the first user's id is U plus that yhid.
            string yhid = "T" + Guid.NewGuid().ToString("N").Substring(0, 10);
            // The token is issued with an empty dwid because the tenant has no enterprise yet.
            // Dwid is filled from the yhzSave answer afterwards, so users derived later with As
            // carry it in their tokens.
            var api = new Api(this, SignIn(yhid, "U" + yhid, string.Empty)) { Yhid = yhid, Userid = "U" + yhid };
            JObject answer = api.Call("userAction/yhzSave", new { yhzmc = "第一中学", yhzfl, yhzlx = "公立", fzr = "张三", fzr_dh = "13800000000" });
            Assert.Equal(200, (int)answer["code"]);
            api.Dwid = answer["result"]["dwid"].ToString();
            return api;
        }

        public void Dispose()
        {
            // Stops the app before the terminal and the platform it calls.
            Factory.Dispose();
            _terminal.StopAsync().Wait();
            _platform.StopAsync().Wait();
        }
    }

    /// <summary>
    /// Every test class marked [Collection("app")] shares one AppFixture, and xUnit runs those
    /// classes one after another, which the process-wide environment variables set by the fixture
    /// rely on.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>Calls as one signed-in user.</summary>
    public sealed class Api
    {
        /// <summary>
        /// Prefix of every route; Send appends the route, query string included.
        /// </summary>
        public const string Base = "/telveria/app/dmglAPI/";
        private readonly AppFixture _fx;
        public readonly string Token;
        /// <summary>
        /// Set through object initialisers by NewTenant, As and Operator; changing them does not
        /// change what the token carries.
        /// </summary>
        public string Yhid, Userid, Dwid;

        public Api(AppFixture fx, string token)
        {
            _fx = fx;
            Token = token;
        }

        /// <summary>
        /// Signs another userid into the same tenant and enterprise, reusing this user's Yhid and
        /// Dwid; the new token is independent of this one.
        /// </summary>
        public Api As(string userid) => new Api(_fx, _fx.SignIn(Yhid, userid, Dwid)) { Yhid = Yhid, Userid = userid, Dwid = Dwid };

        /// <summary>A new operator of the root enterprise, named xm, at level czyjbmc, holding one role with these rights ("object:action").</summary>
        public Api Operator(string xm, string czyjbmc, params string[] rights)
        {
            // Eight hex digits make the role name, phone, e-mail and login code unique for each
            // operator.
            string n = Guid.NewGuid().ToString("N").Substring(0, 8);
            string js = Call("userAction/jsSave", new { jsmc = "角色" + n, jsjbmc = "1.角色" }).Ok()["jsid"].ToString();
            // Rights are grouped by the part before the colon. For example, dm_xx_njxx:add and
            // dm_xx_njxx:edit become one entry with dxlbdm dm_xx_njxx and two checked children,
            // add and edit. A right without a colon makes Split(':')[1] throw.
            var qx = rights.GroupBy(r => r.Split(':')[0]).Select(g => new { dxlbdm = g.Key, children = g.Select(r => new { czdm = r.Split(':')[1], @checked = true }) });
            Call("userAction/jsqxSave", new { jsid = js, qxlist = qx }).Ok();
            // An operator needs a staff record first; it is placed in department 02 of the root
            // enterprise.
            string ry = Call("userAction/bmrySave", new { xm, lxdh = "139" + n, dzyx = n + "@x.cn", bmid = "02", zw = "教师", rzsj = "2024-09-01" }).Ok()["ryid"].ToString();
            // jslist is sent as a string holding a JSON array, not as an array. The returned czyid
            // becomes the userid of the new token, so calls on the result act as that operator.
            return As(Call("userAction/czySave", new { dwid = Dwid, ryid = ry, dm = "op" + n, mm = "abc123", czyjbmc, jslist = "[\"" + js + "\"]" }).Ok()["czyid"].ToString());
        }

        /// <summary>
        /// A string body is sent unchanged as JSON text; anything else is serialised with
        /// Newtonsoft.
        /// </summary>
        public JObject Call(string route, object body) => Send(route, new StringContent(body is string s ? s : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

        /// <summary>
        /// Text fields are added first, then the file as part "file" with the given file name and
        /// an octet-stream content type.
        /// </summary>
        public JObject Upload(string route, string name, byte[] data, params (string, string)[] fields)
        {
            var form = new MultipartFormDataContent();
            foreach (var (k, v) in fields) form.Add(new StringContent(v), k);
            var file = new ByteArrayContent(data);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "file", name);
            return Send(route, form);
        }

        /// <summary>
        /// Each call uses a fresh in-memory client from the factory and blocks until the answer
        /// arrives. Without a token the header is left out, which the facePlCreate uploads rely on.
        /// The HTTP status is not checked, only the JSON envelope, and a body that is not a JSON
        /// object makes JObject.Parse throw.
        /// </summary>
        public JObject Send(string route, HttpContent content)
        {
            using HttpClient client = _fx.Factory.CreateClient();
            var request = new HttpRequestMessage(HttpMethod.Post, Base + route) { Content = content };
            if (Token != null) request.Headers.Add("token", Token);
            HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult();
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>Rows of the stand-in database.</summary>
        public static JArray Rows(string sql) => DbHelper.QueryArr(sql);

        public static void Exec(string sql) => DbHelper.ExecuteSql(sql);

        /// <summary>Waits for work the handlers leave to a background task.</summary>
        public static void Until(Func<bool> done)
        {
            // Polls at most 100 times with 100 ms pauses, about ten seconds in all. It then checks
            // once more, so a condition met after the last pause still passes. done may run up to
            // 102 times, so it should have no side effects.
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }
    }

    public static class Answer
    {
        /// <summary>
        /// When code is not 200, the test fails with the whole answer as its message, so the output
        /// shows the server's msg. Returns result, which may be null.
        /// </summary>
        public static JToken Ok(this JObject answer)
        {
            Assert.True((int)answer["code"] == 200, answer.ToString());
            return answer["result"];
        }

        /// <summary>
        /// Needs code 500 and exactly this msg text; any other code or wording fails.
        /// </summary>
        public static void Refused(this JObject answer, string msg)
        {
            Assert.Equal(500, (int)answer["code"]);
            Assert.Equal(msg, answer["msg"].ToString());
        }
    }
}
