/*
 * Tests api/Stock, with StockApi building the requests and seed rows. Post sends data as JSON text
 * in Data, Query sends it as an object with status and date filters, and Get adds the signed-in
 * token to a GET query. InRow and OutRow write orders straight to the database with the amount
 * fields filled in. AddInOrder and AddOutOrder go through the routes and return the stored order.
 * Unique gives each test its own numbers, so keyword filters in the shared database see only that
 * test's rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    /// <summary>
    /// Calls of api/Stock and the rows the stock tests start from.
    /// </summary>
    internal static class StockApi
    {
        /// <summary>
        /// Shared by all tests and incremented with Interlocked, since xUnit can run test classes
        /// in parallel.
        /// </summary>
        private static int counter;

        /// <summary>A value no other test uses.</summary>
        public static string Unique(string prefix)
        {
            // The counter keeps values distinct within a run and the six GUID hex digits keep them
            // apart across runs, so Unique("WL") gives WL1- followed by six hex digits.
            return prefix + Interlocked.Increment(ref counter) + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        /// <summary>The data of a successful answer.</summary>
        public static JToken Ok(JObject answer)
        {
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            return answer["Data"];
        }

        /// <summary>POST with a QueryParam whose Data is the JSON of data.</summary>
        public static JObject Post(string action, object data, int pageIndex = 1, int pageSize = 10)
        {
            // Data is serialized first, so the route receives JSON text rather than a nested
            // object.
            return TestServer.Post("api/Stock/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data), pageIndex, pageSize });
        }

        /// <summary>POST with a StorageQueryParam.</summary>
        public static JObject Query(string action, object data, int pageIndex = 1, int pageSize = 10, int[] excluded = null, DateTime? start = null, DateTime? end = null, int dateType = 0)
        {
            // Filters left out default to an empty status list, DateTime.MinValue dates and date
            // type 0.
            return TestServer.Post("api/Stock/" + action, new
            {
                Token = TestServer.Token,
                Data = JObject.FromObject(data),
                pageIndex,
                pageSize,
                QuerStatyps = excluded ?? new int[0],
                StartDate = start ?? DateTime.MinValue,
                EndDate = end ?? DateTime.MinValue,
                StorDateQuerType = dateType
            });
        }

        /// <summary>GET api/Stock/action with the query and a signed-in token.</summary>
        public static JObject Get(string actionAndQuery)
        {
            // The token is joined with & when the path already has a query, and with ? otherwise.
            return TestServer.Get("api/Stock/" + actionAndQuery + (actionAndQuery.Contains("?") ? "&" : "?") + "token=" + TestServer.Token);
        }

        public static DeviceInfo Device(string no = null)
        {
            // Each device gets a unique number and its own type.
            no = no ?? Unique("WL");
            var type = TestServer.Add(new DeviceType { TypeName = "类型" + no });
            return TestServer.Add(new DeviceInfo { No = no, Name = "物料" + no, Model = "型号" + no, Unit = "个", Brand = "牌子", TypeId = type.Id });
        }

        /// <summary>A staff member with a user account, known to the session as Register loads it.</summary>
        public static StaffInfo Staff(string name, int position = 0, int right = 0)
        {
            var staff = TestServer.Add(new StaffInfo { Name = name, No = Unique("GH"), Position = position });
            TestServer.Add(new UserInfo { UserName = staff.No, PassWord = "x", PersonName = name, StaffId = staff.Id, StaffNo = staff.No, Right = right });
            // Appended to Session.Instance.AllStaffOInfos directly, so the session knows the staff
            // member without Register being run again.
            Common.Session.Instance.AllStaffOInfos.Add(staff);
            return staff;
        }

        /// <summary>An in-storage material line of one device, counted into a new DeviceInStock.</summary>
        public static object Material(DeviceInfo device, int num, int id = 0)
        {
            // Each line gets a fresh DeviceInStock row with Num 0 and carries that row's id.
            var inStock = TestServer.Add(new DeviceInStock { Num = 0 });
            return new { Id = id, DeviceId = device.Id, DeviceNo = device.No, DeviceName = device.Name, ModelName = device.Model, Unit = device.Unit, TypeId = device.TypeId, Num = num, Price = 2.5m, DeviceInStockId = inStock.Id };
        }

        /// <summary>A stock row of the device, from a factory known by its number.</summary>
        public static DeviceStock StockRow(DeviceInfo device, int num)
        {
            var factory = TestServer.Add(new FactoryInfo { FactoryName = "厂家" + device.No, FactoryNo = "CJ" + device.No });
            // FactoryName holds the factory number, and reading the record back is expected to
            // give the factory name.
            return TestServer.Add(new DeviceStock { DeviceId = device.Id, DeviceCode = device.No, DeviceName = device.Name, ModelName = device.Model, TypeId = device.TypeId, Unit = "个", FactoryName = factory.FactoryNo, Num = num, InNum = num, OutNum = num, InventoryNum = 0 });
        }

        /// <summary>An in-storage order row, with the values the converter reads set.</summary>
        public static DeviceInStorage InRow(string factory, int statue, int type = 0, int applicatUserId = 0, string no = null, int outStorageId = 0, params InMaterialInfo[] materials)
        {
            var row = new DeviceInStorage
            {
                No = no ?? Unique("RK"), FactoryName = factory, Statue = statue, Type = type, ApplicatUserId = applicatUserId,
                DeviceOutStorageId = outStorageId, Amount = 0, TaxAmount = 0, IsToTovoid = 0
            };
            foreach (var m in materials)
            {
                // Num and TypeId are set to 1 and 0 only when unset, while amounts and price are
                // set to 0.
                m.Amount = 0; m.TaxAmount = 0; m.Price = 0; m.TypeId = m.TypeId ?? 0; m.Num = m.Num ?? 1;
                row.InMaterialInfoes.Add(m);
            }
            return TestServer.Add(row);
        }

        /// <summary>An out-storage order row, with the values the converter reads set.</summary>
        public static DeviceOutStorage OutRow(string factory, int statue, int type = 0, int applicatUserId = 0, string no = null, params OutMaterial[] materials)
        {
            var row = new DeviceOutStorage
            {
                No = no ?? Unique("CK"), FctoryName = factory, Statue = statue, Type = type, ApplicatUserId = applicatUserId,
                Conclusion = false, TotalAmount = 0, IsToTovoid = 0, RetrunStatus = 0
            };
            foreach (var m in materials)
            {
                // Same defaults as InRow, except there is no TaxAmount on out lines.
                m.Amount = 0; m.Price = 0; m.TypeId = m.TypeId ?? 0; m.Num = m.Num ?? 1;
                row.OutMaterials.Add(m);
            }
            return TestServer.Add(row);
        }

        /// <summary>An out-storage material line of one device.</summary>
        public static object OutMaterial(DeviceInfo device, int num, params object[] positions)
        {
            // positions are sent under the 出库明细 member of the line.
            return new { DeviceId = device.Id, DeviceNo = device.No, DeviceName = device.Name, ModelName = device.Model, TypeId = device.TypeId, Unit = device.Unit, Num = num, Price = 3m, 出库明细 = positions };
        }

        /// <summary>Adds an out-storage order through the route and answers the stored order.</summary>
        public static JObject AddOutOrder(string factory, object[] materials, int type = 0, int applicatUserId = 0, int outPersonId = 0)
        {
            // ProjectNo is XM- plus the factory, and state and return status start at 0.
            return (JObject)Ok(Post("AddOutStorageOrder", new { Type = type, FactoryName = factory, ProjectNo = "XM-" + factory, ApplicatUserId = applicatUserId, OutPersonId = outPersonId, Statue = 0, RetrunStatus = 0, OutMaterials = materials }));
        }

        /// <summary>Adds an in-storage order through the route and answers the stored order.</summary>
        public static JToken AddInOrder(string factory, object[] materials, int type = 0, int applicatUserId = 0)
        {
            return Ok(Post("AddInStorageOrder", new { Type = type, FactoryName = factory, OrderNo = "DD-" + factory, PurchaseWay = "询价", ApplicatUserId = applicatUserId, Materials = materials }));
        }
    }

    public class StockTests
    {
        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // Both GET routes and the POST route refuse an empty or unknown token with 100000005.
            Assert.Equal(100000005, (int)TestServer.Get("api/Stock/GetStockById?id=1&token=unknown")["Code"]);
            Assert.Equal(100000005, (int)TestServer.Get("api/Stock/GetInStorageOrderById?id=1&token=")["Code"]);
            Assert.Equal(100000005, (int)TestServer.Post("api/Stock/AddOutStorageOrder", new { Token = "unknown", Data = "{}" })["Code"]);
        }

        [Fact]
        public void AStockRecordIsAddedChangedReadListedAndDeleted()
        {
            var device = StockApi.Device();
            var factory = TestServer.Add(new FactoryInfo { FactoryName = "厂家" + device.No, FactoryNo = "CJ" + device.No });
            var record = new JObject { ["DeviceId"] = device.Id, ["DeviceCode"] = device.No, ["DeviceName"] = device.Name, ["ModelName"] = device.Model, ["FactoryName"] = factory.FactoryNo, ["TypeId"] = device.TypeId, ["Unit"] = "个", ["Num"] = 5, ["InNum"] = 5 };
            // Posting without an Id creates the record and answers its new id; posting with the Id
            // updates it and answers the same id.
            int id = (int)StockApi.Ok(StockApi.Post("EditStockInfo", record));
            Assert.True(id > 0);

            var read = StockApi.Ok(StockApi.Get("GetStockById?id=" + id));
            // The record is stored with the factory number but read back with the factory name.
            Assert.Equal(factory.FactoryName, (string)read["FactoryName"]);
            Assert.Equal(5, (int)read["Num"]);

            record["Id"] = id;
            record["Num"] = 8;
            Assert.Equal(id, (int)StockApi.Ok(StockApi.Post("EditStockInfo", record)));
            Assert.Equal(8, (int)StockApi.Ok(StockApi.Get("GetStockById?id=" + id))["Num"]);

            // keyWord is the unique device number, so exactly this record is found.
            var page = StockApi.Get("GetStockInfosByPage?pageIndex=1&pageSize=10&loginId=0&keyWord=" + device.No);
            Assert.Equal(1, (int)page["TotalCount"]);
            Assert.Equal(id, (int)page["Data"].Single()["Id"]);

            Assert.True((bool)StockApi.Ok(StockApi.Get("DeleteStockById?id=" + id)));
            // Deleting the same id a second time fails with 100000003, and so does editing it
            // afterwards.
            Assert.Equal(100000003, (int)StockApi.Get("DeleteStockById?id=" + id)["Code"]);
            Assert.Equal(0, (int)StockApi.Get("GetStockInfosByPage?pageIndex=1&pageSize=10&loginId=0&keyWord=" + device.No)["TotalCount"]);
            record["Id"] = id;
            Assert.Equal(100000003, (int)StockApi.Post("EditStockInfo", record)["Code"]);
        }

        [Fact]
        public void MaterialsAreAcceptedAtTheQualityCheckWithTheirPositions()
        {
            var bolt = StockApi.Device();
            var nut = StockApi.Device();
            var order = (JObject)StockApi.AddInOrder(StockApi.Unique("厂家"), new[] { StockApi.Material(bolt, 4), StockApi.Material(nut, 6) });
            var boltLine = order["Materials"].Single(m => (int)m["DeviceId"] == bolt.Id);
            // Positions are attached only to the bolt line, under 入库明细, with the line's own id.
            boltLine["入库明细"] = new JArray(new JObject { ["DeviceId"] = bolt.Id, ["Position"] = "F-01", ["Num"] = 4, ["InMaterialInfoId"] = boltLine["Id"] });
            StockApi.Ok(StockApi.Post("ModifyInStorageOrder", order));
            // Before the state changes, the acceptance lookup for the bolt line fails with
            // 100000003.
            Assert.Equal(100000003, (int)StockApi.Get("GetAcceptancEntityById?acceptanceDeviceId=" + (int)boltLine["Id"])["Code"]);

            // The order moves to state 1 and then to state 2, the second time with every line
            // fully qualified; only after that is the bolt's acceptance expected to be found.
            order["Statue"] = 1;
            StockApi.Ok(StockApi.Post("ChangeInStorageStaue", order));
            order["Statue"] = 2;
            foreach (var line in order["Materials"])
            {
                line["QualifiedNum"] = (int)line["Num"];
            }
            StockApi.Ok(StockApi.Post("ChangeInStorageStaue", order));

            // A search by the bolt's number finds only its line, while a search by the order
            // number matches both lines.
            var byDevice = StockApi.Post("GetAcceptancePlanDeviceInfosPages", new[] { bolt.No });
            Assert.Equal(1, (int)byDevice["TotalCount"]);
            Assert.Equal((int)boltLine["Id"], (int)StockApi.Ok(byDevice).Single()["Id"]);
            Assert.Equal(2, (int)StockApi.Post("GetAcceptancePlanDeviceInfosPages", new[] { (string)order["No"] })["TotalCount"]);

            var accepted = StockApi.Ok(StockApi.Get("GetAcceptancEntityById?acceptanceDeviceId=" + (int)boltLine["Id"]));
            Assert.Equal(4, (int)accepted["QualifiedNum"]);
            Assert.Equal("F-01", (string)accepted["入库明细"].Single()["Position"]);
        }

        [Fact]
        public void AMaterialsLogListsItsCountedInAndOutOrdersByPage()
        {
            var device = StockApi.Device();
            var stored = StockApi.InRow("厂家", 4, materials: new InMaterialInfo { DeviceId = device.Id, DeviceNo = device.No, Num = 10, QualifiedNum = 9 });
            // This state-1 in-order is expected to stay out of the log, which gives TotalCount 2.
            StockApi.InRow("厂家", 1, materials: new InMaterialInfo { DeviceId = device.Id, DeviceNo = device.No, Num = 3 });
            var taken = StockApi.OutRow("厂家", 4, materials: new OutMaterial { DeviceId = device.Id, DeviceNo = device.No, Num = 2 });
            // Dates are set directly in the database to fix the log order: the out-order of
            // 2020-02-01 is expected before the in-order of 2020-01-01.
            using (var db = TestServer.Db())
            {
                db.DeviceInStorages.Single(s => s.Id == stored.Id).DateTime = new DateTime(2020, 1, 1);
                db.DeviceOutStorages.Single(s => s.Id == taken.Id).DateTime = new DateTime(2020, 2, 1);
                db.SaveChanges();
            }

            var all = StockApi.Get("GetStockMaterielOpLogByPage?pageIndex=1&pageSize=10&loginId=0&materielNo=" + device.No);
            Assert.Equal(2, (int)all["TotalCount"]);
            var logs = StockApi.Ok(all);
            Assert.Equal(taken.Id, (int)logs[0]["OutStorageId"]);
            Assert.Equal(2, (int)logs[0]["Num"]);
            Assert.Equal(stored.Id, (int)logs[1]["InStorageId"]);
            // The in-order shows 9, its QualifiedNum, rather than its Num of 10.
            Assert.Equal(9, (int)logs[1]["Num"]);

            // Page 2 of size 1 holds the older in-order.
            var second = StockApi.Ok(StockApi.Get("GetStockMaterielOpLogByPage?pageIndex=2&pageSize=1&loginId=0&materielNo=" + device.No));
            Assert.Equal(stored.Id, (int)second.Single()["InStorageId"]);
        }
    }
}
