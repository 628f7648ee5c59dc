using DBCore;
using Newtonsoft.Json.Linq;
using StackExchange.Redis;

namespace db
{
    /// <summary>The Redis cache (address from the setting Redis): sign-in tokens and cached dictionaries.</summary>
    public class RedisHelper
    {
        private static readonly Lazy<ConnectionMultiplexer> Connection = new Lazy<ConnectionMultiplexer>(() => ConnectionMultiplexer.Connect(ConfigSetting.Redis));

        /// <param name="connect">Connect now rather than at the first use.</param>
        public RedisHelper(bool connect)
        {
            if (connect)
            {
                _ = Connection.Value;
            }
        }

        private static IDatabase Db => Connection.Value.GetDatabase();

        public static string StringRead(string key)
        {
            return Db.StringGet(key);
        }

        /// <summary>The array stored under key, or null.</summary>
        public static JArray redisArrInfoRead(string key)
        {
            string value = Db.StringGet(key);
            return string.IsNullOrEmpty(value) ? null : JArray.Parse(value);
        }

        public static void redisArrInfoSave(string key, JArray value)
        {
            Db.StringSet(key, value.ToString(Newtonsoft.Json.Formatting.None), TimeSpan.FromMinutes(30));
        }
    }
}
