// Stand-in for a Hikvision face terminal: a device cannot be had here. It keeps face libraries and
// faces for real (in memory) and answers the ISAPI calls that HKISAPI.ISAPI makes, in JSON.
// Start: dotnet run --project stubs/FaceTerminal --urls http://127.0.0.1:8091
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace FaceTerminal
{
    public class Library
    {
        public string FDID { get; set; }
        public string Name { get; set; }
        public string CustomInfo { get; set; }
        /// <summary>Faces by FPID: the picture's size in bytes.</summary>
        public ConcurrentDictionary<string, long> Faces { get; } = new();
    }

    public static class Terminal
    {
        public static readonly ConcurrentDictionary<string, Library> Libraries = new();
        private static int _next;

        private static IResult Answer(bool ok, JsonObject extra = null)
        {
            JsonObject answer = extra ?? new JsonObject();
            answer["statusCode"] = ok ? 1 : 4;
            answer["statusString"] = ok ? "OK" : "Invalid Operation";
            return Results.Text(answer.ToJsonString(), "application/json");
        }

        public static WebApplication Build(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();

            app.MapPost("/ISAPI/Intelligent/FDLib", async (HttpRequest request) =>
            {
                JsonNode body = await JsonNode.ParseAsync(request.Body);
                var library = new Library
                {
                    FDID = Interlocked.Increment(ref _next).ToString(),
                    Name = body?["name"]?.ToString(),
                    CustomInfo = body?["customInfo"]?.ToString(),
                };
                Libraries[library.FDID] = library;
                return Answer(true, new JsonObject { ["FDID"] = library.FDID });
            });

            app.MapDelete("/ISAPI/Intelligent/FDLib", (string FDID) => Answer(FDID != null && Libraries.TryRemove(FDID, out _)));

            app.MapPost("/ISAPI/Intelligent/FDLib/FaceDataRecord", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                JsonNode record = JsonNode.Parse(form["FaceDataRecord"].ToString());
                IFormFile img = form.Files["img"];
                if (img == null || img.Length == 0 || !Libraries.TryGetValue(record?["FDID"]?.ToString() ?? string.Empty, out Library library))
                {
                    return Answer(false);
                }
                string fpid = string.IsNullOrEmpty(record["FPID"]?.ToString()) ? Guid.NewGuid().ToString("N") : record["FPID"].ToString();
                library.Faces[fpid] = img.Length;
                return Answer(true, new JsonObject { ["FPID"] = fpid });
            });

            app.MapPut("/ISAPI/Intelligent/FDLib/FDModeling", async (HttpRequest request) =>
            {
                JsonNode body = await JsonNode.ParseAsync(request.Body);
                bool modelled = Libraries.TryGetValue(body?["FDID"]?.ToString() ?? string.Empty, out Library library)
                    && library.Faces.ContainsKey(body?["FPID"]?.ToString() ?? string.Empty);
                // Modelling succeeds here for any stored face, whatever picture it came with,
                // because only the picture's size is kept; a real terminal models from the picture
                // itself.
                return Answer(true, new JsonObject { ["modelStatus"] = modelled ? "success" : "failed" });
            });

            return app;
        }

        public static void Main(string[] args) => Build(args).Run();
    }
}
