/*
 * A single shared instance stores key-value service settings in a JSON file under the
 * application's App_Data folder and writes operation log lines through LogHelper. Every read
 * parses the file again, so edits to it take effect on the next call without a restart, and a
 * missing file reads as having no settings. A lock makes reads and read-modify-write updates
 * within this process run one at a time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace SYLERO.CarManager.ServiceHost.Common.Helpers
{
    /// <summary>
    /// 服务配置（App_Data/ServiceConfig.json，不放在 Web.config 中：修改 Web.config 会重启站点）与操作日志
    /// </summary>
    public class CommonHelper
    {
        private static readonly CommonHelper instance = new CommonHelper();
        private readonly object locker = new object();

        public static CommonHelper Instance
        {
            get { return instance; }
        }

        public static string DataDirectory
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"); }
        }

        private static string ConfigPath
        {
            get { return Path.Combine(DataDirectory, "ServiceConfig.json"); }
        }

        private Dictionary<string, string> ReadConfig()
        {
            if (!File.Exists(ConfigPath))
            {
                return new Dictionary<string, string>();
            }
            // An empty file, or one holding a literal null, deserializes to null and becomes an
            // empty dictionary; malformed JSON throws.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(ConfigPath)) ?? new Dictionary<string, string>();
        }

        public string GetServiceConfig(string key)
        {
            lock (locker)
            {
                string value;
                return ReadConfig().TryGetValue(key, out value) ? value : null;
            }
        }

        public bool SetServiceConfig(string key, string value)
        {
            lock (locker)
            {
                var config = ReadConfig();
                config[key] = value;
                // Creates App_Data if it is absent, then rewrites the whole file. The method
                // either returns true or throws.
                Directory.CreateDirectory(DataDirectory);
                File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(config, Formatting.Indented));
                return true;
            }
        }

        /// <summary>
        /// 写操作日志
        /// </summary>
        public void WritLogs(string content)
        {
            LogHelper.Append("Operation.log", string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}", DateTime.Now, content));
        }
    }
}
