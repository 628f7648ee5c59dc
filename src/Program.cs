/*
 * Starts the web app. It loads settings into ConfigSetting, serves the files folder at /files
 * under a fixed path base, and buffers every request body. Each POST to cls/method is mapped by
 * reflection to a public method of a dmglAction class that answers a string or Task<string> of
 * JSON. A synchronous exception inside that method becomes an answer built by Tools.HttpBackObj.
 */
using System.Reflection;
using System.Text;
using AuthHelper;
using DBCore;
using Microsoft.Extensions.FileProviders;
using OtherHelper;

// Code pages must be registered so that Encoding.GetEncoding("GB2312") in Tools.GetChineseSpell
// works.
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
ConfigSetting.Load(app.Configuration);

string files = Path.Combine(Directory.GetCurrentDirectory(), "files");
// Creating files/XSXX also creates files, which PhysicalFileProvider requires to exist.
Directory.CreateDirectory(Path.Combine(files, "XSXX"));
app.UsePathBase("/telveria/app/dmglAPI");
app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(files), RequestPath = "/files" });

// The handlers read the body synchronously: keep it in memory, and read the form first.
app.Use(async (context, next) =>
{
    // The body is held whole in memory so that Tools.BodyInfoLoad can reset Position and read it
    // again.
    var body = new MemoryStream();
    await context.Request.Body.CopyToAsync(body);
    body.Position = 0;
    context.Request.Body = body;
    if (context.Request.HasFormContentType)
    {
        await context.Request.ReadFormAsync();
        // ReadFormAsync leaves the stream at its end, so it is rewound again.
        body.Position = 0;
    }
    await next();
});

// POST {cls}/{method}: an instance method on new cls(Request), or a static one given the request and its first file.
app.MapPost("{cls}/{method}", async (HttpContext context, string cls, string method) =>
{
    // Only these two class names resolve; any other name answers 404.
    Type type = cls is "userAction" or "dataInit" ? typeof(dmglAction.dataInit).Assembly.GetType("dmglAction." + cls) : null;
    MethodInfo action = type?.GetMethod(method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
    if (action == null || (action.ReturnType != typeof(string) && action.ReturnType != typeof(Task<string>))
        || action.GetParameters().Any(p => p.ParameterType != typeof(HttpRequest) && p.ParameterType != typeof(IFormFile)))
    {
        return Results.NotFound();
    }
    string answer;
    try
    {
        // An instance method gets a fresh object per request, built through a constructor that
        // takes the HttpRequest.
        object target = action.IsStatic ? null : Activator.CreateInstance(type, context.Request);
        object[] arguments = action.GetParameters()
            .Select(p => p.ParameterType == typeof(HttpRequest) ? (object)context.Request : context.Request.HasFormContentType ? context.Request.Form.Files.FirstOrDefault() : null)
            .ToArray();
        object result = action.Invoke(target, arguments);
        answer = result is Task<string> task ? await task : (string)result;
    }
    catch (TargetInvocationException ex)
    {
        // A synchronous throw arrives wrapped, and its inner message becomes msg. An exception
        // from an awaited task is not wrapped, so this catch does not see it.
        answer = Tools.HttpBackObj(new defaultParame { msg = ex.InnerException?.Message ?? ex.Message });
    }
    return Results.Content(answer, "application/json; charset=utf-8");
});

app.Run();

public partial class Program
{
}
