/*
 * Holds process-wide settings that are read once from configuration: the database names, the
 * provider type name, the connection string and a Redis value. Load must run before DbHelper opens
 * a connection, because Open reads Provider and ConnectionString from these fields.
 */
using Microsoft.Extensions.Configuration;

namespace DBCore
{
    /// <summary>Settings from appsettings.json: database names, the ADO.NET provider and its connection.</summary>
    public static class ConfigSetting
    {
        /// <summary>User centre.</summary>
        public static string _US = "dmgl_us";
        /// <summary>Sign-in accounts.</summary>
        public static string _AU = "dmgl_au";
        /// <summary>School.</summary>
        public static string _EDU = "dmgl_edu";
        /// <summary>Knowledge base.</summary>
        public static string _HT = "dmgl_ht";

        public static string Provider;
        public static string ConnectionString;
        public static string Redis;
        public static IConfiguration Configuration;

        public static void Load(IConfiguration configuration)
        {
            Configuration = configuration;
            // Each database name keeps its built-in default when its key is absent, so with no
            // Database:US key _US stays dmgl_us.
            _US = configuration["Database:US"] ?? _US;
            _AU = configuration["Database:AU"] ?? _AU;
            _EDU = configuration["Database:EDU"] ?? _EDU;
            _HT = configuration["Database:HT"] ?? _HT;
            // Unlike the names, these three have no default: a missing key leaves null. A null
            // Provider then makes Type.GetType in DbHelper.Open throw.
            Provider = configuration["Database:Provider"];
            ConnectionString = configuration["Database:ConnectionString"];
            Redis = configuration["Redis"];
        }
    }
}
