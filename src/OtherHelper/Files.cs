/*
 * Stores and reads files under folders of the working directory: text files, a daily log, base64
 * pictures and form uploads. Every path joins the current directory with a folder and a name, so
 * the files land wherever the process runs. The urls returned are relative and use forward
 * slashes; those under files/ match the /files static mapping in Program.
 */
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace OtherHelper
{
    /// <summary>Files kept under a folder of the working directory (STORE/ for the dictionaries) and the log.</summary>
    public static class LogWrite
    {
        /// <summary>
        /// name and ext are joined by plain concatenation, so ext needs its own dot, as in ".log".
        /// </summary>
        private static string FilePath(string folder, string name, string ext) => Path.Combine(Directory.GetCurrentDirectory(), folder, name + ext);

        public static bool FileExist(string folder, string name, string ext)
        {
            return File.Exists(FilePath(folder, name, ext));
        }

        public static void FileCreate(string folder, string content, string name, string ext)
        {
            // The folder is created first; an existing file of the same name is overwritten.
            Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), folder));
            File.WriteAllText(FilePath(folder, name, ext), content, Encoding.UTF8);
        }

        public static string FileRead(string folder, string name, string ext)
        {
            return File.ReadAllText(FilePath(folder, name, ext), Encoding.UTF8);
        }

        public static void LogCreate(string message, string source)
        {
            // One log file per local day, named yyyyMMdd.log under logs. Each message is appended
            // with the local time and its source.
            FileInfo log = new FileInfo(FilePath("logs", DateTime.Now.ToString("yyyyMMdd"), ".log"));
            log.Directory.Create();
            File.AppendAllText(log.FullName, DateTime.Now.ToString("HH:mm:ss") + " [" + source + "] " + message + Environment.NewLine);
        }
    }

    public static class ImageHelper
    {
        /// <summary>Writes a base64 picture as files/&lt;folder&gt;/&lt;name&gt;.jpg; answers that path, relative to the app's base.</summary>
        public static string Base64toHttpUrl(HttpRequest hr, string base64, string name, string folder)
        {
            string data = base64 ?? string.Empty;
            int comma = data.IndexOf("base64,", StringComparison.Ordinal);
            // Keeps only what follows the 7-character "base64," marker of a data URL; without the
            // marker the whole string is decoded.
            if (comma >= 0) data = data.Substring(comma + 7);
            // The extension is always .jpg whatever the picture's format, and an existing file of
            // that name is replaced.
            string url = "files/" + folder + "/" + name + ".jpg";
            Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "files", folder));
            // Invalid base64 throws FormatException here, after the folder has been created.
            File.WriteAllBytes(Path.Combine(Directory.GetCurrentDirectory(), url), Convert.FromBase64String(data));
            return url;
        }
    }

    public static class ywAction
    {
        /// <summary>Saves an upload as &lt;folder&gt;/&lt;key&gt;[/&lt;subfolder&gt;]/&lt;name&gt;&lt;extension&gt;; answers { url, size }.</summary>
        public static async Task<JObject> FileUploadSave(HttpRequest hr, IFormFile file, string folder, string name, string key, string subfolder)
        {
            string dir = string.IsNullOrEmpty(subfolder) ? Path.Combine(folder, key) : Path.Combine(folder, key, subfolder);
            Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), dir));
            // The caller's name is used with the upload's own extension.
            string fileName = name + Path.GetExtension(file.FileName);
            using (FileStream stream = File.Create(Path.Combine(Directory.GetCurrentDirectory(), dir, fileName)))
            {
                await file.CopyToAsync(stream);
            }
            // The thresholds are 1024 and 1048576 bytes: 1536 bytes gives 1.50Kb and 512 bytes
            // gives 512.00B.
            decimal size = file.Length >= 1048576 ? file.Length / 1048576m : file.Length >= 1024 ? file.Length / 1024m : file.Length;
            string unit = file.Length >= 1048576 ? "Mb" : file.Length >= 1024 ? "Kb" : "B";
            return new JObject
            {
                { "url", dir.Replace(Path.DirectorySeparatorChar, '/') + "/" + fileName },
                { "size", size.ToString("0.00") + unit }
            };
        }
    }
}
