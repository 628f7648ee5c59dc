using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using AuthHelper;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace OtherHelper
{
    public static class StatusCode
    {
        public const int _ok = 200;
        public const int _error = 500;
    }

    public static class DefaultValue
    {
        /// <summary>A number no input takes: 'not given'.</summary>
        public const int DefaultValueForInt = int.MinValue;
        /// <summary>A date no input takes: 'not given'.</summary>
        public static readonly DateTime DefaultValueForNullDate = new DateTime(1900, 1, 1);
    }

    public static class Tools
    {
        /// <summary>The answer: { code, msg, result }.</summary>
        public static string HttpBackObj(defaultParame p)
        {
            return JsonConvert.SerializeObject(new { p.code, p.msg, p.result });
        }

        /// <summary>The raw request body.</summary>
        public static string BodyInfoLoad(HttpRequest hr)
        {
            hr.Body.Position = 0;
            using StreamReader reader = new StreamReader(hr.Body, Encoding.UTF8, false, 1024, true);
            string body = reader.ReadToEnd();
            hr.Body.Position = 0;
            return body;
        }

        /// <summary>A new unique id (32 hex digits), mixed with the seed.</summary>
        public static string GetTableid(string seed = "")
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(seed + Guid.NewGuid().ToString("N") + DateTime.Now.Ticks));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
        public static long ConvertDateTimeLong(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }

        /// <summary>First letters, in GB2312 order, where each level-1 Chinese character's pinyin begins.</summary>
        private static readonly int[] SpellStart = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string SpellLetter = "ABCDEFGHJKLMNOPQRSTWXYZ";

        /// <summary>The pinyin initials of Chinese text (北京 → BJ); letters and digits stay, the rest is left out.</summary>
        public static string GetChineseSpell(string text, bool lower = false)
        {
            Encoding gb2312 = Encoding.GetEncoding("GB2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c)) sb.Append(char.ToUpperInvariant(c));
                    continue;
                }
                byte[] b = gb2312.GetBytes(c.ToString());
                if (b.Length < 2) continue;
                int code = b[0] * 256 + b[1];
                for (int i = 0; i < SpellLetter.Length; i++)
                {
                    if (code >= SpellStart[i] && code < SpellStart[i + 1])
                    {
                        sb.Append(SpellLetter[i]);
                        break;
                    }
                }
            }
            return lower ? sb.ToString().ToLowerInvariant() : sb.ToString();
        }

        /// <summary>The check character of a unified social credit code (GB 32100-2015).</summary>
        public static bool ValidateUnifiedSocialCreditIdentifier(string code)
        {
            const string chars = "0123456789ABCDEFGHJKLMNPQRTUWXY";
            int[] weights = { 1, 3, 9, 27, 19, 26, 16, 17, 20, 29, 25, 13, 8, 24, 10, 30, 28 };
            if (code == null || code.Length != 18) return false;
            code = code.ToUpperInvariant();
            int sum = 0;
            for (int i = 0; i < 17; i++)
            {
                int v = chars.IndexOf(code[i]);
                if (v < 0) return false;
                sum += v * weights[i];
            }
            return chars[(31 - sum % 31) % 31] == code[17];
        }

        /// <summary>The region prefix an operator's level covers: all for level 0, then province, city, county.</summary>
        public static string GetDqid_xq(byte czyjb, string dqid)
        {
            if (czyjb == 0 || string.IsNullOrEmpty(dqid)) return string.Empty;
            int length = Math.Min(czyjb * 2, dqid.Length);
            return ShorDqid(dqid.Substring(0, length));
        }

        /// <summary>A region code without its trailing "00" pairs (330100 → 3301).</summary>
        public static string ShorDqid(string dqid)
        {
            string code = dqid ?? string.Empty;
            while (code.Length >= 2 && code.EndsWith("00")) code = code.Substring(0, code.Length - 2);
            return code;
        }

        /// <summary>part of total as "xx.xx%".</summary>
        public static string GetPercent(string part, string total)
        {
            decimal t = Convert.ToDecimal(total, CultureInfo.InvariantCulture);
            decimal p = Convert.ToDecimal(part, CultureInfo.InvariantCulture);
            return (t == 0 ? 0 : p * 100 / t).ToString("0.00", CultureInfo.InvariantCulture) + "%";
        }

        /// <summary>Every file below dir.</summary>
        public static List<FileInfo> GetFilesByDir(string dir)
        {
            return new DirectoryInfo(dir).GetFiles("*", SearchOption.AllDirectories).ToList();
        }
    }
}
