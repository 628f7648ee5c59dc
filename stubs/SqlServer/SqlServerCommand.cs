// Stand-in for SQL Server: a command that translates T-SQL for SQLite and runs the procedures
// (exec name 'a','b',...) that the schema script created, with IF / ELSE and BEGIN / END.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerCommand : DbCommand
    {
        private readonly SqliteCommand _inner;
        private SqlServerConnection _connection;

        internal SqlServerCommand(SqlServerConnection connection, SqliteCommand inner)
        {
            _connection = connection;
            _inner = inner;
        }

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get => _inner.CommandTimeout; set => _inner.CommandTimeout = value; }
        /// <summary>
        /// CommandType is stored but never read, so StoredProcedure is not honoured, unlike
        /// SqlCommand, which then calls the procedure named by CommandText; here only text starting
        /// with exec runs a procedure.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = (SqlServerConnection)value;
                _inner.Connection = _connection?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get => _inner.Transaction;
            set => _inner.Transaction = (SqliteTransaction)value;
        }

        public override void Cancel() => _inner.Cancel();
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();

        public override int ExecuteNonQuery()
        {
            Prepared();
            return _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            Prepared();
            return _inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Prepared();
            return new SqlServerDataReader(_inner.ExecuteReader(behavior), SqlText.BitAliases(CommandText));
        }

        /// <summary>Puts the SQLite text into the inner command: a translated statement, or a procedure's chosen statements.</summary>
        private void Prepared()
        {
            var exec = Regex.Match(CommandText, @"^\s*exec(?:ute)?\s+([\w.\[\]]+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!exec.Success)
            {
                _inner.CommandText = SqlText.Translate(CommandText);
                return;
            }
            string name = SqlText.ProcName(exec.Groups[1].Value);
            using var find = _connection.Inner.CreateCommand();
            find.Transaction = _inner.Transaction;
            find.CommandText = "select params, body from __procedures where name = @n";
            find.Parameters.AddWithValue("@n", name);
            using var proc = find.ExecuteReader();
            if (!proc.Read())
            {
                throw new InvalidOperationException("Could not find stored procedure '" + name + "'.");
            }
            string[] names = proc.GetString(0).Split(',', StringSplitOptions.RemoveEmptyEntries);
            string body = proc.GetString(1);
            List<object> values = Arguments(exec.Groups[2].Value);
            _inner.Parameters.Clear();
            for (int i = 0; i < names.Length; i++)
            {
                // An argument left out becomes NULL, and declared defaults are ignored, while SQL
                // Server uses the default or raises an error for a parameter without one.
                _inner.Parameters.AddWithValue(names[i], i < values.Count ? values[i] : DBNull.Value);
            }
            var statements = new List<string>();
            // Every IF condition is evaluated while the text is built, before any statement of the
            // procedure runs, so a condition never sees a change made earlier in the same call,
            // unlike SQL Server, which runs the statements in order.
            var flow = new ProcedureFlow(body, Condition);
            flow.Block(0, body.Length, true, statements);
            _inner.CommandText = string.Join(";\n", statements.Select(SqlText.Translate));
        }

        private bool Condition(string condition)
        {
            using var cmd = _connection.Inner.CreateCommand();
            cmd.Transaction = _inner.Transaction;
            cmd.CommandText = "select case when " + SqlText.Translate(condition) + " then 1 else 0 end";
            foreach (SqliteParameter p in _inner.Parameters)
            {
                cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
            }
            return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
        }

        /// <summary>'text' (with '' inside), numbers and NULL, separated by commas.</summary>
        private static List<object> Arguments(string text)
        {
            var values = new List<object>();
            foreach (string part in SqlText.Split(text).SelectMany(p => p.StartsWith('\'') ? new[] { p } : p.Split(',')))
            {
                string arg = part.Trim();
                if (arg.Length == 0)
                {
                    continue;
                }
                if (arg.StartsWith('\''))
                {
                    values.Add(arg.Substring(1, arg.Length - 2).Replace("''", "'"));
                }
                else
                {
                    // N'...' text, @name = value pairs and variables make decimal.Parse throw
                    // here, though SQL Server accepts all of them.
                    values.Add(arg.Equals("null", StringComparison.OrdinalIgnoreCase) ? DBNull.Value : decimal.Parse(arg));
                }
            }
            return values;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Walks a procedure body: IF cond BEGIN ... END [ELSE ...], BEGIN ... END, and statements ended by ';'.</summary>
    internal sealed class ProcedureFlow
    {
        private readonly string _body;
        private readonly string _masked;
        private readonly Func<string, bool> _condition;

        public ProcedureFlow(string body, Func<string, bool> condition)
        {
            _body = body;
            _masked = SqlText.Mask(body);
            _condition = condition;
        }

        public void Block(int from, int to, bool run, List<string> statements)
        {
            int pos = from;
            while ((pos = Skip(pos)) < to)
            {
                pos = Statement(pos, to, run, statements);
            }
        }

        private int Statement(int pos, int to, bool run, List<string> statements)
        {
            string word = Word(pos);
            if (word == "if")
            {
                int begin = Find(@"\bbegin\b", pos);
                int end = MatchingEnd(begin);
                bool yes = run && _condition(_body.Substring(pos + 2, begin - pos - 2));
                Block(begin + 5, end, yes, statements);
                int next = Skip(end + 3);
                return Word(next) == "else" ? Statement(Skip(next + 4), to, run && !yes, statements) : next;
            }
            if (word == "begin")
            {
                int end = MatchingEnd(pos);
                Block(pos + 5, end, run, statements);
                return end + 3;
            }
            int stop = _masked.IndexOf(';', pos);
            stop = stop < 0 || stop > to ? to : stop;
            if (run)
            {
                statements.Add(_body.Substring(pos, stop - pos).Trim());
            }
            return stop + 1;
        }

        private int Skip(int pos)
        {
            while (pos < _body.Length && (char.IsWhiteSpace(_body[pos]) || _body[pos] == ';'))
            {
                pos++;
            }
            return pos;
        }

        private string Word(int pos)
        {
            var m = Regex.Match(_masked.Substring(pos), @"^\w+");
            return m.Value.ToLowerInvariant();
        }

        private int Find(string pattern, int from) => Regex.Match(_masked.Substring(from), pattern, RegexOptions.IgnoreCase).Index + from;

        /// <summary>Index of the END that closes the BEGIN at pos (CASE ... END counted too).</summary>
        private int MatchingEnd(int pos)
        {
            int depth = 0;
            foreach (Match m in Regex.Matches(_masked.Substring(pos), @"\b(begin|case|end)\b", RegexOptions.IgnoreCase))
            {
                depth += m.Value.Equals("end", StringComparison.OrdinalIgnoreCase) ? -1 : 1;
                if (depth == 0)
                {
                    return pos + m.Index;
                }
            }
            throw new InvalidOperationException("BEGIN without END in procedure.");
        }
    }
}
