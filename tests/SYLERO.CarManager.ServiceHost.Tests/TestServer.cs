/*
 * Hosts the program's Web API in memory for the tests. The static constructor applies TEST_PORT,
 * removes any database file left from an earlier run, and wraps the configuration from Register in
 * an HttpServer used as the HttpClient's handler, so requests never leave the process. Get and
 * Post block on the call and parse the body; Add and Db reach the database directly; Token signs
 * in once and is then reused. Test parallelization is turned off for the assembly because every
 * test shares this client, token and database.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.WebApi;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SYLERO.CarManager.ServiceHost.Tests
{
    /// <summary>
    /// The program as WebApiConfig.Register joins it, on a new database in the test output's App_Data.
    /// </summary>
    public static class TestServer
    {
        private static readonly HttpClient client;
        private static string token;

        static TestServer()
        {
            // TEST_PORT lets test runs side by side on one machine use their own socket server port.
            string port = Environment.GetEnvironmentVariable("TEST_PORT");
            if (!string.IsNullOrEmpty(port))
            {
                CommonHelper.Instance.SetServiceConfig("Port", port);
            }
            // Deleting the file before the host is built gives each run an empty database. The
            // tests' fixed numbers and unknown ids such as 999999 rely on that.
            if (File.Exists(SYLEROCarManagerEntities.DatabasePath))
            {
                File.Delete(SYLEROCarManagerEntities.DatabasePath);
            }
            client = new HttpClient(new HttpServer(Register())) { BaseAddress = new Uri("http://localhost/") };
        }

        public static HttpConfiguration Register()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return config;
        }

        public static SYLEROCarManagerEntities Db()
        {
            return new SYLEROCarManagerEntities();
        }

        public static T Add<T>(T entity) where T : class
        {
            using (var db = Db())
            {
                // Each call uses and disposes its own context. After SaveChanges the entity
                // carries its generated Id, which callers read.
                db.Set<T>().Add(entity);
                db.SaveChanges();
                return entity;
            }
        }

        public static JObject Get(string pathAndQuery)
        {
            return Read(client.GetAsync(pathAndQuery).Result);
        }

        public static JObject Post(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return Read(client.PostAsync(path, content).Result);
        }

        private static JObject Read(HttpResponseMessage response)
        {
            // The body is parsed whatever the HTTP status, so every answer, failed or not, has to
            // be a JSON object, or JObject.Parse throws.
            return JObject.Parse(response.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// A token from the program's own sign-in, for a user created in the database.
        /// </summary>
        public static string Token
        {
            get
            {
                // The first access creates the user and signs in through UserInfo/Login. Later
                // accesses return the stored token.
                if (token == null)
                {
                    Add(new UserInfo { UserName = "tester", PassWord = "secret", PersonName = "测试员", Right = 1 });
                    token = (string)Get("api/UserInfo/Login?userName=tester&passWord=secret")["Data"]["Token"];
                }
                return token;
            }
        }
    }
}
