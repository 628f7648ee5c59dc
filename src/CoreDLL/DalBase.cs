using System.Data;
using System.Globalization;
using System.Reflection;
using DBCore;

namespace CoreDLL
{
    /// <summary>What a data-access class names: its table (db.dbo.name) and the key columns, in the order its callers pass them.</summary>
    public interface ITableInfo
    {
        static abstract string Table { get; }
        static abstract string[] Keys { get; }
    }

    public abstract class DalBase
    {
        /// <summary>A value written as a SQL literal.</summary>
        public static string Literal(object value)
        {
            return value switch
            {
                null => "NULL",
                string s => "'" + s.Replace("'", "''") + "'",
                bool b => b ? "1" : "0",
                DateTime d => d == DateTime.MinValue ? "NULL" : "'" + d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'",
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => "'" + value.ToString().Replace("'", "''") + "'",
            };
        }
    }

    /// <summary>Reads and writes one model class's table; the model's properties are the table's columns.</summary>
    public abstract class DalBase<T, TInfo> : DalBase where T : new() where TInfo : ITableInfo
    {
        private static readonly PropertyInfo[] Columns = typeof(T).GetProperties();

        /// <summary>The row with these keys, or null.</summary>
        public static T GetModel(params string[] keys)
        {
            List<T> list = Load("select * from " + TInfo.Table + " where " + KeyWhere(keys));
            return list.Count > 0 ? list[0] : default;
        }

        /// <summary>The tenant's live rows; the filter is appended last and may end with ORDER BY; values fill its parameters @p0, @p1, ...</summary>
        public static List<T> GetModelFilter(string yhid, string filter, params object[] values)
        {
            return Load("select * from " + TInfo.Table + " where yhid=" + Literal(yhid) + " and zt=0 " + filter, values);
        }

        public static string AddSql(T model)
        {
            return InsertInto + " values (" + Values(model) + ")";
        }

        public static string UpdateSql(T model)
        {
            return "update " + TInfo.Table + " set "
                + string.Join(",", Columns.Where(c => !TInfo.Keys.Contains(c.Name)).Select(c => c.Name + "=" + Literal(c.GetValue(model))))
                + " where " + KeyWhere(model);
        }

        /// <summary>"insert into table (every column)".</summary>
        protected static string InsertInto => "insert into " + TInfo.Table + " (" + string.Join(",", Columns.Select(c => c.Name)) + ")";

        /// <summary>The model's values as literals, in column order.</summary>
        protected static string Values(T model) => string.Join(",", Columns.Select(c => Literal(c.GetValue(model))));

        /// <summary>The condition that finds the model's own row.</summary>
        protected static string KeyWhere(T model) => KeyWhere(TInfo.Keys.Select(k => Convert.ToString(typeof(T).GetProperty(k).GetValue(model))).ToArray());

        public static void Add(T model)
        {
            DbHelper.ExecuteSql(AddSql(model));
        }

        public static void Update(T model)
        {
            DbHelper.ExecuteSql(UpdateSql(model));
        }

        protected static List<T> Load(string sql, params object[] values)
        {
            var list = new List<T>();
            foreach (DataRow row in DbHelper.Query(sql, values).Tables[0].Rows)
            {
                T model = new T();
                foreach (PropertyInfo p in Columns)
                {
                    if (row.Table.Columns.Contains(p.Name) && row[p.Name] is not DBNull)
                    {
                        p.SetValue(model, Convert.ChangeType(row[p.Name], p.PropertyType, CultureInfo.InvariantCulture));
                    }
                }
                list.Add(model);
            }
            return list;
        }

        protected static string KeyWhere(string[] keys)
        {
            return string.Join(" and ", TInfo.Keys.Select((k, i) => k + "=" + Literal(i < keys.Length ? keys[i] ?? string.Empty : string.Empty)));
        }
    }
}
