// Stand-in for the safety platform at http://safety-platform.example/ (another company's server,
// not to be had here). The back end reaches it through HTTP_PROXY pointed at this app. It answers
// the two actions the back end calls from its own data file (data.json); other paths get 404.
// Start: dotnet run --project stubs/SafetyPlatform --urls http://127.0.0.1:8092
using System.Text.Json.Nodes;

namespace SafetyPlatform
{
    public static class Platform
    {
        private static IResult Answer(JsonObject data, string message)
        {
            JsonObject answer = data == null
                ? new JsonObject { ["statusCode"] = "500", ["message"] = message }
                : new JsonObject { ["statusCode"] = "200", ["message"] = "success", ["data"] = data };
            return Results.Text(answer.ToJsonString(), "application/json");
        }

        private static string Text(JsonNode node, string name) => node?[name]?.ToString() ?? string.Empty;

        public static WebApplication Build(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));

            // The platform's users on a device: by its mac and mbid.
            app.MapPost("/pjsapi/ajom/apiGetuserlist", async (HttpRequest request) =>
            {
                JsonNode body = await JsonNode.ParseAsync(request.Body);
                JsonNode device = data["devices"].AsArray().FirstOrDefault(d => Text(d, "mac") == Text(body, "mac") && Text(d, "mbid") == Text(body, "mbid"));
                return device == null ? Answer(null, "设备未注册") : Answer(new JsonObject { ["oYhdm"] = device["users"].DeepClone() }, null);
            });

            // An employee: by yguid, else by yhid, mbid, gh and lxdh.
            app.MapPost("/pjsapi/ajom/apiClientlogin", async (HttpRequest request) =>
            {
                JsonNode body = await JsonNode.ParseAsync(request.Body);
                JsonNode employee = data["employees"].AsArray().FirstOrDefault(e => Text(body, "yguid") != string.Empty
                    ? Text(e, "EmployeeGuid") == Text(body, "yguid")
                    : Text(e, "yhid") == Text(body, "yhid") && Text(e, "mbid") == Text(body, "mbid") && Text(e, "gh") == Text(body, "gh") && Text(e, "lxdh") == Text(body, "lxdh"));
                return employee == null ? Answer(null, "员工信息不存在") : Answer(new JsonObject { ["oYgdm"] = new JsonArray(employee.DeepClone()) }, null);
            });

            return app;
        }

        public static void Main(string[] args) => Build(args).Run();
    }
}
