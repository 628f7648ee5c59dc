// Stand-in for SQL Server: a reader that gives bit columns as bool and datetime columns as DateTime,
// as SQL Server's own reader does (SQLite keeps them as integers and text).
using System.Collections;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerDataReader : DbDataReader
    {
        private readonly SqliteDataReader _inner;
        private readonly HashSet<string> _bitAliases;

        internal SqlServerDataReader(SqliteDataReader inner, HashSet<string> bitAliases)
        {
            _inner = inner;
            _bitAliases = bitAliases;
        }

        public override Type GetFieldType(int ordinal)
        {
            string declared = _inner.GetDataTypeName(ordinal).ToLowerInvariant();
            // A computed column counts as bit only when it comes from convert(bit, ...) with an
            // alias, and as a date only by its declared type, so expressions such as getdate() or
            // cast(... as bit) stay as SQLite's text or integer, where SqlDataReader gives
            // DateTime or bool.
            if (declared == "bit" || _bitAliases.Contains(_inner.GetName(ordinal)))
            {
                return typeof(bool);
            }
            if (declared.Contains("date"))
            {
                return typeof(DateTime);
            }
            Type type = _inner.GetFieldType(ordinal);
            // Blob columns report object here, whereas SqlDataReader reports byte[] for binary
            // columns.
            return type == typeof(byte[]) ? typeof(object) : type;
        }

        public override object GetValue(int ordinal)
        {
            object value = _inner.GetValue(ordinal);
            if (value is DBNull)
            {
                return value;
            }
            Type type = GetFieldType(ordinal);
            if (type == typeof(bool))
            {
                return SqlText.ToBool(value);
            }
            if (type == typeof(DateTime) && value is string text)
            {
                return DateTime.Parse(text);
            }
            return value;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
            {
                values[i] = GetValue(i);
            }
            return n;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => _inner.Depth;
        public override int FieldCount => _inner.FieldCount;
        public override bool HasRows => _inner.HasRows;
        public override bool IsClosed => _inner.IsClosed;
        public override int RecordsAffected => _inner.RecordsAffected;
        public override bool GetBoolean(int ordinal) => (bool)GetValue(ordinal);
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => _inner.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => _inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetName(int ordinal) => _inner.GetName(ordinal);
        public override int GetOrdinal(string name) => _inner.GetOrdinal(name);
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal));
        public override bool IsDBNull(int ordinal) => _inner.IsDBNull(ordinal);
        public override bool NextResult() => _inner.NextResult();
        public override bool Read() => _inner.Read();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
