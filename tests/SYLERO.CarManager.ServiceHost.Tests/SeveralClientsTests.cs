/*
 * Checks that the service answers six clients at once: six long-running tasks each run three
 * rounds of writes and reads across the device, document, template, purchase-plan and stock
 * endpoints. Each failed answer is collected in a shared ConcurrentBag instead of stopping its
 * task. After all tasks end within two minutes, the test checks that no answer failed, counts the
 * rows the rounds wrote, and logs in once more to show the server still answers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class SeveralClientsTests
    {
        [Fact]
        public void SixClientsAtOnceGetEveryAnswerAndTheDatabaseIsFreeAfterwards()
        {
            string token = TestServer.Token;
            var failures = new ConcurrentBag<string>();
            // Notes a failure with its action name and still returns Data, so every failure is
            // reported together at the end.
            Func<string, JObject, JToken> ok = (action, answer) =>
            {
                if (!(bool)answer["IsSuccess"])
                {
                    failures.Add(action + ": " + answer["Message"]);
                }
                return answer["Data"];
            };
            // each client works on its own purchase plan (of another day: today's numbers are counted) and in-storage orders
            var yesterday = DateTime.Now.AddDays(-1);
            // One plan per client, so the six ModifyPurchasePlanInfo calls never edit the same
            // row.
            var plans = Enumerable.Range(0, 6).Select(c => TestServer.Add(new PurchasePlan { Name = "并发", No = "并发" + c, Status = 0, CreatDate = yesterday })).ToList();
            // 18 in-storage orders, 6 clients × 3 rounds; index client * 3 + round gives each
            // round its own order, for example client 2 in round 1 uses order 7.
            var orders = Enumerable.Range(0, 18).Select(o => StockApi.InRow("并发厂家", 0).Id).ToList();

            // LongRunning hints the scheduler to give each task its own thread, so all six clients
            // run together.
            var clients = Enumerable.Range(0, 6).Select(client => Task.Factory.StartNew(() =>
            {
                for (int round = 0; round < 3; round++)
                {
                    string name = "并发" + client + "-" + round;
                    ok("AddDeviceType", TestServer.Post("api/Device/AddDeviceType", new { Token = token, Data = new { TypeName = name } }));
                    // The document and template endpoints take Data as a JSON string, not as an
                    // object.
                    ok("AddDocmentInfo", TestServer.Post("api/Docment/AddDocmentInfo", new { Token = token, Data = JsonConvert.SerializeObject(new { Name = name, TypeId = 9001, FTPPath = "/" + name }) }));
                    ok("SaveYearlySpectionOfTemplateInfo", TestServer.Post("api/YearlySpectionOfTemplate/SaveYearlySpectionOfTemplateInfo", new { Token = token, Data = JsonConvert.SerializeObject(new { Name = name }) }));
                    ok("ModifyPurchasePlanInfo", TestServer.Post("api/PurchasePlan/ModifyPurchasePlanInfo", new { Token = token, Data = new { plans[client].Id, Name = name, plans[client].No, CreatDate = yesterday } }));
                    ok("GetPurchasePlanInfosbyPlanId", TestServer.Get("api/PurchasePlan/GetPurchasePlanInfosbyPlanId?id=" + plans[client].Id + "&token=" + token));
                    ok("GetPurchasePlanInfosByPage", TestServer.Post("api/PurchasePlan/GetPurchasePlanInfosByPage", new { Token = token, pageIndex = 1, pageSize = 10, Data = new { Status = 0 } }));
                    // The cast gives null when Data is missing or not an object, and the status
                    // change is then skipped; a failed read is already noted by ok.
                    var order = ok("GetInStorageOrderById", StockApi.Get("GetInStorageOrderById?id=" + orders[client * 3 + round])) as JObject;
                    if (order != null)
                    {
                        // Sets Statue to 1 and posts the whole order back, which the count of 18
                        // rows with Statue 1 checks at the end.
                        order["Statue"] = 1;
                        ok("ChangeInStorageStaue", StockApi.Post("ChangeInStorageStaue", order));
                    }
                    ok("GetDevicesByPage", TestServer.Get("api/Device/GetDevicesByPage?pageIndex=1&pageSize=10&keyWord=并发&typeId=0&token=" + token));
                    ok("GetAllDocmentInfos", TestServer.Get("api/Docment/GetAllDocmentInfos?token=" + token));
                }
            }, TaskCreationOptions.LongRunning)).ToArray();

            // WaitAll with a timeout returns false instead of blocking forever when a client
            // hangs.
            Assert.True(Task.WaitAll(clients, TimeSpan.FromMinutes(2)), "the clients were not answered within two minutes");
            Assert.True(failures.IsEmpty, string.Join("\n", failures));
            using (var db = TestServer.Db())
            {
                // 6 clients × 3 rounds = 18 documents with the shared prefix, and 18 in-storage
                // rows of the test factory with Statue 1.
                Assert.Equal(18, db.DocmentInfoes.Count(d => d.Name.StartsWith("并发")));
                Assert.Equal(18, db.DeviceInStorages.Count(s => s.FactoryName == "并发厂家" && s.Statue == 1));
            }
            Assert.True((bool)TestServer.Get("api/UserInfo/Login?userName=tester&passWord=secret")["IsSuccess"]);
        }
    }
}
