// Stand-in for SQL Server: turns the T-SQL that the back end sends into SQLite's dialect.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class SqlText
    {
        private const RegexOptions I = RegexOptions.IgnoreCase;

        public static bool ToBool(object x) => x switch
        {
            string s => s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase),
            bool b => b,
            _ => Convert.ToInt64(x) != 0,
        };

        /// <summary>[db].[dbo].[name] or db.dbo.name to name.</summary>
        public static string ProcName(string name) => Regex.Replace(name, @"[\[\]]", string.Empty).Split('.').Last();

        /// <summary>The text split into code and 'literal' pieces (a literal keeps its quotes).</summary>
        public static List<string> Split(string sql)
        {
            var parts = new List<string>();
            var sb = new StringBuilder();
            bool inLiteral = false;
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'' && inLiteral && i + 1 < sql.Length && sql[i + 1] == '\'')
                {
                    sb.Append("''");
                    i++;
                    continue;
                }
                if (c == '\'')
                {
                    if (!inLiteral)
                    {
                        parts.Add(sb.ToString());
                        sb.Clear();
                        sb.Append(c);
                    }
                    else
                    {
                        sb.Append(c);
                        parts.Add(sb.ToString());
                        sb.Clear();
                    }
                    inLiteral = !inLiteral;
                    continue;
                }
                sb.Append(c);
            }
            parts.Add(sb.ToString());
            return parts;
        }

        /// <summary>The text with each literal's content blanked, so that keywords are found only in code.</summary>
        public static string Mask(string sql) => string.Concat(Split(sql).Select(p => p.StartsWith('\'') ? "'" + new string('x', p.Length - 2) + "'" : p));

        /// <summary>Names of result columns made by convert(bit, ...): they are read back as bool.</summary>
        public static HashSet<string> BitAliases(string sql) => Regex.Matches(Mask(sql), @"convert\s*\(\s*bit\s*,[^)]*\)\s*(?:end\s+)?as\s+\[?(\w+)\]?", I)
            .Select(m => m.Groups[1].Value).ToHashSet(StringComparer.OrdinalIgnoreCase);

        public static string Translate(string sql)
        {
            List<string> parts = Split(sql);
            string top = null;
            for (int i = 0; i < parts.Count; i++)
            {
                string p = parts[i];
                if (p.StartsWith('\''))
                {
                    // Any literal spelled 'true' or 'false' becomes 1 or 0 here, even where SQL
                    // Server would keep it as a string.
                    if (p.Equals("'true'", StringComparison.OrdinalIgnoreCase)) parts[i] = "1";
                    else if (p.Equals("'false'", StringComparison.OrdinalIgnoreCase)) parts[i] = "0";
                    continue;
                }
                if (Regex.IsMatch(p, @"\bin\s*\(\s*\)", I))
                {
                    // SQL Server takes no empty list after IN (SQLite would).
                    throw new InvalidOperationException("Incorrect syntax near ')'.");
                }
                p = Regex.Replace(p, @"(?:\[?\w+\]?\.)?\[?dbo\]?\.", string.Empty, I);
                p = Regex.Replace(p, @"\bconvert\s*\(\s*(bit|int|bigint)\s*,", "convert_$1(", I);
                p = Regex.Replace(p, @"\bselect\s+(distinct\s+)?top\s+(\d+)\s", m =>
                {
                    top ??= m.Groups[2].Value;
                    return "select " + m.Groups[1].Value;
                }, I);
                if (i == 0)
                {
                    p = Regex.Replace(p, @"^\s*delete\s+(?!from\b)", "delete from ", I);
                }
                bool literalBefore = i > 0 && parts[i - 1].StartsWith('\'');
                bool literalAfter = i + 1 < parts.Count && parts[i + 1].StartsWith('\'');
                if (literalBefore) p = Regex.Replace(p, @"^\s*\+", "||");
                if (literalAfter) p = Regex.Replace(p, @"\+\s*$", "||");
                parts[i] = p;
            }
            string text = string.Concat(parts).TrimEnd().TrimEnd(';');
            // SQL Server applies TOP to the select it follows; this stub keeps only the first TOP
            // found in the whole text and adds it as one limit at the end.
            return top == null ? text : text + " limit " + top;
        }
    }
}
