using System.Collections;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DBCore
{
    /// <summary>A statement for ExecuteSqlTran with the values of its parameters @p0, @p1, ...</summary>
    public sealed record SqlValues(string Text, params object[] Values)
    {
        public override string ToString() => Text;
    }

    /// <summary>Runs SQL through the ADO.NET provider named in the settings.</summary>
    public static class DbHelper
    {
        private static DbProviderFactory _factory;

        private static DbConnection Open()
        {
            if (_factory == null)
            {
                Type type = Type.GetType(ConfigSetting.Provider, true);
                _factory = (DbProviderFactory)type.GetField("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            }
            DbConnection con = _factory.CreateConnection();
            con.ConnectionString = ConfigSetting.ConnectionString;
            con.Open();
            return con;
        }

        /// <summary>Binds the values to the parameters @p0, @p1, ... of the SQL, in their order.</summary>
        private static void Bind(DbCommand cmd, object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                cmd.Parameters.Add(parameter);
            }
        }

        /// <summary>Every result set of the SQL; values fill its parameters @p0, @p1, ...</summary>
        public static DataSet Query(string SQLString, params object[] values)
        {
            using DbConnection con = Open();
            using DbCommand cmd = con.CreateCommand();
            cmd.CommandText = SQLString;
            Bind(cmd, values);
            using DbDataReader reader = cmd.ExecuteReader();
            DataSet ds = new DataSet();
            do
            {
                DataTable table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    table.Columns.Add(table.Columns.Contains(name) ? name + i : name, reader.GetFieldType(i));
                }
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    table.Rows.Add(row);
                }
                ds.Tables.Add(table);
            }
            while (reader.NextResult());
            return ds;
        }

        /// <summary>The first result set as a JSON array.</summary>
        public static JArray QueryArr(string SQLString, params object[] values)
        {
            return JArray.Parse(JsonConvert.SerializeObject(Query(SQLString, values).Tables[0]));
        }

        /// <summary>The first cell, or null where there is none or it is NULL.</summary>
        public static object GetSingle(string SQLString, params object[] values)
        {
            using DbConnection con = Open();
            using DbCommand cmd = con.CreateCommand();
            cmd.CommandText = SQLString;
            Bind(cmd, values);
            object obj = cmd.ExecuteScalar();
            return obj == null || obj is DBNull ? null : obj;
        }

        public static int ExecuteSql(string SQLString, params object[] values)
        {
            using DbConnection con = Open();
            using DbCommand cmd = con.CreateCommand();
            cmd.CommandText = SQLString;
            Bind(cmd, values);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>Runs the statements (SQL text, or a SqlValues with its parameters) in one transaction: all of them, or none.</summary>
        public static void ExecuteSqlTran(ArrayList SQLStringList)
        {
            using DbConnection con = Open();
            using DbTransaction tran = con.BeginTransaction();
            try
            {
                foreach (object sql in SQLStringList)
                {
                    using DbCommand cmd = con.CreateCommand();
                    cmd.Transaction = tran;
                    cmd.CommandText = sql.ToString();
                    if (sql is SqlValues statement)
                    {
                        Bind(cmd, statement.Values);
                    }
                    cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
            catch
            {
                tran.Rollback();
                throw;
            }
        }

        /// <summary>
        /// One page of a table: fields and where come with every quote doubled (as for a paging
        /// procedure's string literal). Answers { list, total, current, pageSize }.
        /// </summary>
        public static JObject PagerSearch(int current, int pageSize, string key, string fields, string table, string where, string order)
        {
            string _fields = (fields ?? "*").Replace("''", "'");
            string _where = " where 1=1 " + (where ?? string.Empty).Replace("''", "'");
            string _order = string.IsNullOrWhiteSpace(order) ? " order by " + key : order;
            int total = Convert.ToInt32(GetSingle("select count(1) from " + table + _where));
            int first = (current - 1) * pageSize + 1;
            JArray list = QueryArr("select * from (select " + _fields + ",ROW_NUMBER() over (" + _order + ") as row_num from " + table + _where
                + ") pager where row_num between " + first + " and " + (first + pageSize - 1) + " order by row_num");
            foreach (JObject row in list)
            {
                row.Remove("row_num");
            }
            return new JObject
            {
                { "list", list },
                { "total", total },
                { "current", current },
                { "pageSize", pageSize }
            };
        }
    }
}
