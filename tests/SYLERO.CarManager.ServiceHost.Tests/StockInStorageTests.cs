using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class StockInStorageTests
    {
        private static string Today
        {
            get { return DateTime.Now.ToString("yyyyMMdd"); }
        }

        [Fact]
        public void AnAddedOrderIsStoredWithItsMaterialsAndReadByIdAndNumber()
        {
            var device = StockApi.Device();
            string factory = StockApi.Unique("厂家");
            var added = StockApi.AddInOrder(factory, new[] { StockApi.Material(device, 10) });

            Assert.StartsWith("RK" + Today, (string)added["No"]);
            var byId = StockApi.Get("GetInStorageOrderById?id=" + (int)added["Id"])["Data"];
            Assert.Equal(factory, (string)byId["FactoryName"]);
            Assert.Equal("询价", (string)byId["PurchaseWay"]);
            Assert.Equal(device.No, (string)byId["Materials"][0]["DeviceNo"]);
            Assert.Equal(10, (int)byId["Materials"][0]["Num"]);
            Assert.Equal(2.5m, (decimal)byId["Materials"][0]["Price"]);
            Assert.Equal((int)added["Id"], (int)StockApi.Get("GetInStorageByNo?No=" + (string)added["No"])["Data"]["Id"]);

            // the material is counted into its DeviceInStock with a log line
            int id = (int)added["Id"];
            using (var db = TestServer.Db())
            {
                int inStockId = db.DeviceInDetailStocks.Single(d => d.DeviceInStorageId == id).DeviceInStockId;
                Assert.Equal(10, db.DeviceInStocks.Single(s => s.Id == inStockId).Num);
                Assert.Equal(10, db.DeviceInStockInfoes.Single(i => i.DeviceInStockId == inStockId).Num);
            }

            Assert.False((bool)StockApi.Get("GetInStorageOrderById?id=999999")["IsSuccess"]);
        }

        [Fact]
        public void AReturnOrderTakesTheHlPrefixAndATakenNumberIsNotGivenAgain()
        {
            // an order of another day holds the number that today's count would give next
            string next = "RK" + Today + "001";
            using (var db = TestServer.Db())
            {
                var numbers = db.DeviceInStorages.Where(s => s.No.StartsWith("RK" + Today)).Select(s => s.No).ToList();
                if (numbers.Count > 0)
                {
                    next = "RK" + Today + (int.Parse(numbers.Max().Substring(10)) + 1).ToString("000");
                }
            }
            TestServer.Add(new DeviceInStorage { No = next, CreatDate = DateTime.Now.AddDays(-3), Statue = 0 });

            var added = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            Assert.NotEqual(next, (string)added["No"]);
            Assert.StartsWith("RK" + Today, (string)added["No"]);

            var back = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0], type: 1);
            Assert.StartsWith("HL" + Today, (string)back["No"]);
        }

        [Fact]
        public void ModifyStoresTheOrderAndRefusesANumberOfAnotherOrder()
        {
            var device = StockApi.Device();
            var other = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            var order = StockApi.AddInOrder(StockApi.Unique("厂家"), new[] { StockApi.Material(device, 3) });

            var changed = (JObject)order.DeepClone();
            changed["OrderNo"] = "DD-修改";
            changed["Materials"][0]["Num"] = 7;
            changed["Materials"][0]["入库明细"] = new JArray(new JObject { ["DeviceId"] = device.Id, ["Position"] = "A-01", ["Num"] = 7, ["InMaterialInfoId"] = changed["Materials"][0]["Id"] });
            StockApi.Ok(StockApi.Post("ModifyInStorageOrder", changed));

            var read = StockApi.Get("GetInStorageOrderById?id=" + (int)order["Id"])["Data"];
            Assert.Equal("DD-修改", (string)read["OrderNo"]);
            Assert.Equal(7, (int)read["Materials"][0]["Num"]);
            Assert.Equal("A-01", (string)read["Materials"][0]["入库明细"][0]["Position"]);

            changed["No"] = other["No"];
            var refused = StockApi.Post("ModifyInStorageOrder", changed);
            Assert.Equal(100000003, (int)refused["Code"]);
            Assert.Contains((string)other["No"], (string)refused["Message"]);
        }

        [Fact]
        public void DeleteRemovesTheOrdersWithTheirFilesAndRefusesAMissingOne()
        {
            var order = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            TestServer.Add(new InStorageFile { InStorageId = (int)order["Id"], FileName = "a.pdf" });

            var missing = StockApi.Post("DeleteInStorageOrder", new[] { new { Id = 999999 } });
            Assert.Equal(100000003, (int)missing["Code"]);

            StockApi.Ok(StockApi.Post("DeleteInStorageOrder", new[] { order }));
            int id = (int)order["Id"];
            using (var db = TestServer.Db())
            {
                Assert.False(db.DeviceInStorages.Any(s => s.Id == id));
                Assert.False(db.InStorageFiles.Any(f => f.InStorageId == id));
            }
        }

        [Fact]
        public void AnOrderGoesFromSubmitThroughQualityIntoStockWithItsLogLines()
        {
            var device = StockApi.Device();
            var applicant = StockApi.Staff(StockApi.Unique("申请人"));
            var storeman = StockApi.Staff(StockApi.Unique("库管"));
            var order = (JObject)StockApi.AddInOrder(StockApi.Unique("厂家"), new[] { StockApi.Material(device, 10) }, applicatUserId: applicant.Id);

            // storing before the quality check is refused
            order["Statue"] = 4;
            var early = StockApi.Post("ChangeInStorageStaue", order);
            Assert.Equal("操作失败，该入库单状态已经被他人修改", (string)early["Message"]);

            order["Statue"] = 1;
            StockApi.Ok(StockApi.Post("ChangeInStorageStaue", order));

            order["Statue"] = 2;
            order["QualityInspectorName"] = "质检员";
            order["Materials"][0]["QualifiedNum"] = 8;
            order["Materials"][0]["BackNum"] = 2;
            StockApi.Ok(StockApi.Post("ChangeInStorageStaue", order));

            order["Statue"] = 4;
            order["StockPersonId"] = storeman.Id;
            order["Materials"][0]["入库明细"] = new JArray(new JObject { ["DeviceId"] = device.Id, ["Position"] = "B-02", ["Num"] = 8 });
            StockApi.Ok(StockApi.Post("ChangeInStorageStaue", order));

            var read = StockApi.Get("GetInStorageOrderById?id=" + (int)order["Id"])["Data"];
            Assert.Equal(4, (int)read["Statue"]);
            Assert.Equal(8, (int)read["Materials"][0]["QualifiedNum"]);
            var stock = StockApi.Get("GetStorageOrderByDeviceId?deviceId=" + device.Id)["Data"];
            Assert.Equal(8, (int)stock["Num"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(2, db.DeviceOfUnqualifieds.Single(u => u.DeviceId == device.Id).Num);
                Assert.Equal("B-02", db.PositionOfDeviceStores.Single(p => p.DeviceId == device.Id).Position);
            }

            string log = File.ReadAllText(Path.Combine(CommonHelper.DataDirectory, "Logs", "Operation.log"));
            Assert.Contains(applicant.Name + "提交了一个入库单号为" + (string)order["No"] + "的入库申请", log);
            Assert.Contains(storeman.Name + "确认了一个入库单号为" + (string)order["No"] + "的入库申请", log);
        }

        [Fact]
        public void InputFlagStatusAndProductionLookupsStoreAndReadTheirValues()
        {
            var production = TestServer.Add(new ProductionInfo { No = StockApi.Unique("SC"), Name = "生产" });
            var order = (JObject)StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            order["ProductionId"] = production.Id;
            StockApi.Ok(StockApi.Post("ModifyInStorageOrder", order));

            order["IsInput"] = true;
            Assert.True((bool)StockApi.Post("ChangeIsInput", order)["Data"]);
            order["Statue"] = 7;
            StockApi.Ok(StockApi.Post("ChangedInStoragStatus", order));
            Assert.Equal(100000003, (int)StockApi.Post("ChangedInStoragStatus", new { Id = 999999, Statue = 1 })["Code"]);

            var byProduction = StockApi.Get("GetInStorageInfoByProductionId?productionId=" + production.Id)["Data"];
            var read = byProduction.Single();
            Assert.Equal((string)order["No"], (string)read["No"]);
            Assert.True((bool)read["IsInput"]);
            Assert.Equal(7, (int)read["Statue"]);
            Assert.Equal(production.No, (string)read["ProductionNo"]);
        }
    }
}
