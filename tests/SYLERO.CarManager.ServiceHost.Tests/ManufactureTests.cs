/*
 * Tests the api/Production endpoints for assembly orders, production systems and system records
 * against the running test server, sending requests through the ProductionTests helpers. Each test
 * seeds its own rows with Order.Add, Record or TestServer.Add, calls one or more endpoints, then
 * checks either the JSON answer or the rows read back through a fresh TestServer.Db context. Every
 * test uses its own order name and record numbers, because all tests share one database and
 * listings can return rows that other tests stored. Lookups by an id of -1 are expected to answer
 * with Code 100000003 rather than with Data.
 */
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Linq;
using Xunit;
using Order = SYLERO.CarManager.ServiceHost.Tests.ProductionTests.Order;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    /// <summary>
    /// Manufacture, production systems and system records (api/Production).
    /// </summary>
    public class ManufactureTests
    {
        /// <summary>
        /// Forwards to ProductionTests.Post; when a test leaves out paging, page 1 with 10 rows is
        /// sent along with the data.
        /// </summary>
        private static JObject Post(string action, object data, int pageIndex = 1, int pageSize = 10)
        {
            return ProductionTests.Post(action, data, pageIndex, pageSize);
        }

        /// <summary>
        /// Forwards the action name and its raw query string to ProductionTests.Get, which is
        /// expected to add the token.
        /// </summary>
        private static JObject Get(string action, string query)
        {
            return ProductionTests.Get(action, query);
        }

        /// <summary>
        /// Stores a record straight into the database with IsScrap 0, Status 1 and IsUsed 0, so
        /// endpoints see a known starting row; tests pass state 1 or 2 where the endpoint under
        /// test reads it.
        /// </summary>
        private static ProductionSystemRecode Record(int productionSystemId, string no, int state = 0)
        {
            return TestServer.Add(new ProductionSystemRecode { ProductionSystemId = productionSystemId, No = no, IsScrap = 0, State = state, Status = 1, IsUsed = 0 });
        }

        /// <summary>
        /// Writes ProductStatus directly so a system can be put into the status a listing filters
        /// on; Single throws if no system has that id.
        /// </summary>
        private static void SetSystemStatus(int productionSystemId, int status)
        {
            using (var db = TestServer.Db())
            {
                db.ProductionSystems.Single(s => s.Id == productionSystemId).ProductStatus = status;
                db.SaveChanges();
            }
        }

        [Fact]
        public void AChargersOrdersAreListedWithTheirSystemsAndConcludedOnesAsHistory()
        {
            // Only an order with a concluded date should show in the charger's history; the open
            // order below checks the other side.
            var order = Order.Add("Bom负责", concluded: new DateTime(2026, 3, 1));
            // Links the order's staff through AddTeam before the charger listing is read.
            order.AddTeam(0);
            var current = Get("GetProductionsOfManufactureByCharger", "staffId=" + order.Staff.Id)["Data"];
            Assert.Equal(order.Id, (int)current.Single()["Id"]);
            Assert.Equal(order.System.Id, (int)current.Single()["ProductionSystemInfos"].Single()["SystemId"]);

            // The history form is paged and reports TotalCount, unlike the plain current listing.
            var history = Get("GetHistoryProductionsOfManufactureByCharger", "pageIndex=1&pageSize=10&staffId=" + order.Staff.Id);
            Assert.Equal(1, (int)history["TotalCount"]);
            // Same charger query for an order with no concluded date: the history total must be 0.
            var open = Order.Add("Bom未结");
            open.AddTeam(0);
            Assert.Equal(0, (int)Get("GetHistoryProductionsOfManufactureByCharger", "pageIndex=1&pageSize=10&staffId=" + open.Staff.Id)["TotalCount"]);
        }

        [Fact]
        public void AProductorsOrdersAreListedByTheirTasksInBothFormsAndAsHistory()
        {
            var order = Order.Add("Bom生产人", concluded: new DateTime(2026, 3, 1));
            // The productor is tied to the order only through this task's ChargerId and system id;
            // all three listings below find the order that way.
            TestServer.Add(new ProductionTask { ProductionSystemId = order.SystemId, ChargerId = order.Staff.Id, Name = "装配" });

            // The plain form nests systems under ProductionSystemInfos, while the paged form below
            // returns flat rows with SystemName and ProjectName.
            var list = Get("GetProductionDevicesOfProductor", "staffId=" + order.Staff.Id)["Data"];
            Assert.Equal(order.SystemId, (int)list.Single()["ProductionSystemInfos"].Single()["Id"]);
            var page = Get("GetProductionDevicesOfProductor", "pageIndex=1&pageSize=10&keyword=&staffId=" + order.Staff.Id);
            Assert.Equal(1, (int)page["TotalCount"]);
            Assert.Equal(order.System.Name, (string)page["Data"][0]["SystemName"]);
            Assert.Equal(order.Project.ProjectName, (string)page["Data"][0]["ProjectName"]);
            var history = Get("GetHistoryProductionDevicesOfProductor", "pageIndex=1&pageSize=10&staffId=" + order.Staff.Id);
            Assert.Equal(order.Id, (int)history["Data"].Single()["Id"]);
        }

        [Fact]
        public void AChargersSystemsArePagedByKeyword()
        {
            var order = Order.Add("Bom系统负责");
            order.AddTeam(order.SystemId);
            // The keyword is matched against the system number; a keyword that matches nothing
            // must give a total of 0.
            var page = Get("GetProductionSystemsByCharger", "pageIndex=1&pageSize=10&keyword=" + order.System.No + "&staffId=" + order.Staff.Id);
            Assert.Equal(1, (int)page["TotalCount"]);
            // This listing names the field SystemID; JObject lookups are case-sensitive, so
            // SystemId would not find it.
            Assert.Equal(order.SystemId, (int)page["Data"][0]["SystemID"]);
            Assert.Equal(0, (int)Get("GetProductionSystemsByCharger", "pageIndex=1&pageSize=10&keyword=无此系统&staffId=" + order.Staff.Id)["TotalCount"]);
        }

        [Fact]
        public void ProductorsAreAssignedToRecords()
        {
            var order = Order.Add("Bom分配");
            var record = Record(order.SystemId, "R-分配");
            // SingeProductor takes an array of assignments, each naming a record and its
            // productor, debugger and checker; Data is true when the assignment is stored.
            Assert.True((bool)Post("SingeProductor", new[] { new { Id = record.Id, ProductorId = order.Staff.Id, DebugerId = order.Staff.Id, CheckerId = order.Staff.Id } })["Data"]);

            // Reading the record back confirms that the staff ids were written to it.
            var read = Get("QuerySelfByID", "ID=" + record.Id)["Data"];
            Assert.Equal(order.Staff.Id, (int)read["ProductorId"]);
            Assert.Equal(order.Staff.Id, (int)read["CheckerId"]);
        }

        [Fact]
        public void AMasterSendsAnOrderItsSystemsRecordsAndTasksBackToProducing()
        {
            var order = Order.Add("Bom返回");
            // The record starts at state 2 and the task at End; after RebakToProducingByMaster the
            // record must be at state 1 and the task at Producting.
            var record = Record(order.SystemId, "R-返回", 2);
            var task = TestServer.Add(new ProductionTask { ProductionSystemId = order.SystemId, Name = "调试", ProductStatus = (int)ProductStatusEnum.End });
            Assert.True((bool)Post("RebakToProducingByMaster", new { Id = order.Id })["Data"]);

            using (var db = TestServer.Db())
            {
                Assert.Equal(1, db.ProductionSystemRecodes.Single(r => r.Id == record.Id).State);
                Assert.Equal((int)ProductStatusEnum.Producting, db.ProductionTasks.Single(t => t.Id == task.Id).ProductStatus);
            }
        }

        [Fact]
        public void CompletedAndBeingInstalledSystemsAreListedInBothForms()
        {
            var order = Order.Add("Bom完工");
            Record(order.SystemId, "R-在装");
            // The completed listing is expected to include the system once its ProductStatus is 4.
            SetSystemStatus(order.SystemId, 4);
            // These lists convert every stored system and match the keyword on every record number: systems that
            // other tests stored without order and system keys get 0, records without a number an empty one.
            using (var db = TestServer.Db())
            {
                db.Database.ExecuteSqlCommand("UPDATE ProductionSystems SET ProductionId = IFNULL(ProductionId, 0), SystemId = IFNULL(SystemId, 0)");
                db.Database.ExecuteSqlCommand("UPDATE ProductionSystemRecodes SET No = IFNULL(No, '')");
            }

            // The GET form is filtered by keyWord on the system name, and the POST form by
            // SystemName; the POST form uses 500 rows and Contains because other systems may match
            // too.
            var completed = Get("GetProductionSystemInfosOfCompleted", "pageIndex=1&pageSize=10&keyWord=" + order.System.Name)["Data"];
            Assert.Equal(order.SystemId, (int)completed.Single()["Id"]);
            Assert.Contains(Post("GetProductionSystemInfosOfCompleted", new { SystemName = order.System.Name }, 1, 500)["Data"], s => (int)s["Id"] == order.SystemId);

            // The being-installed listing matches the keyword on record numbers and returns the
            // system that owns the record.
            var installing = Get("GetProductionSystemInfosOfBeingInstall", "pageIndex=1&pageSize=10&keyWord=R-在装")["Data"];
            Assert.Equal(order.SystemId, (int)installing.Single()["Id"]);
            // The POST form is checked after ProductStatus is set back to 1, and it must still
            // return exactly one row whose No is the record number.
            SetSystemStatus(order.SystemId, 1);
            Assert.Equal("R-在装", (string)Post("GetProductionSystemInfosOfBeingInstall", new { No = "R-在装" })["Data"].Single()["No"]);
        }

        [Fact]
        public void ASystemIsReadWithItsDevicesModifiedAndGivenAStatus()
        {
            var order = Order.Add("Bom系统");
            // Builds the chain that a system's device listing follows: Iner type of the system,
            // device type, device, and a ProductionDevice row that links them with a count of 3.
            var iner = TestServer.Add(new ProductSystemInerType { ProductSystemId = order.SystemId, ProductionId = order.Id, TypeName = "设备", Type = 1, Extend = 0 });
            var type = TestServer.Add(new DeviceType { TypeName = "电缆" });
            var device = TestServer.Add(new DeviceInfo { Name = "电缆甲", No = "D-1", TypeId = type.Id });
            TestServer.Add(new ProductionDevice { ProductSystemId = order.SystemId, DeviceId = device.Id, InnerTypeId = iner.Id, Num = 3, StaffId = order.Staff.Id, Status = 0 });

            Assert.Equal(3, (int)Get("GetDevicesBySystemId", "systemId=" + order.SystemId)["Data"].Single()["Num"]);
            var system = Get("GetProductionSystemInfoById", "systemId=" + order.SystemId)["Data"];
            // The full system read nests devices under their Iner types and takes DeviceNo from
            // the device's No.
            Assert.Equal("D-1", (string)system["ProductionSystemInerTypeInfos"].Single()["ProductionDeviceInfos"].Single()["DeviceNo"]);

            // Renames the system, then sets status 0, after which IsproductionSystemComplete must
            // answer true; the rename is checked in the database.
            Assert.True((bool)Post("ModifyProductionSystemInfo", new { Id = order.SystemId, SystemId = order.System.Id, SystemName = "系统改名", SystemNo = "SN-2" })["Data"]);
            Assert.True((bool)Post("ChangProductionSystemInfoStatus", new { Id = order.SystemId, ProductStatus = 0 })["Data"]);
            Assert.True((bool)Get("IsproductionSystemComplete", "systemId=" + order.SystemId)["Data"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal("系统改名", db.ProductionSystems.Single(s => s.Id == order.SystemId).SystemName);
            }
            // An id that matches no system is answered with Code 100000003 by both the modify and
            // the status call.
            Assert.Equal(100000003, (int)Post("ModifyProductionSystemInfo", new { Id = -1, SystemName = "无" })["Code"]);
            Assert.Equal(100000003, (int)Post("ChangProductionSystemInfoStatus", new { Id = -1, ProductStatus = 0 })["Code"]);
        }

        [Fact]
        public void ARecordIsAddedModifiedWithAHistoryAndItsFlagsAreSet()
        {
            // The new record's id comes back in Data; ChargerId is sent as an array.
            var added = Post("AddProductionSystemRecode", new { No = "R-新", ChargerId = new[] { 5 }, SystemName = "系统新", ProjectId = 3, IsScrap = 0 });
            int id = (int)added["Data"];
            Assert.True((bool)Post("ModifyProductionSystemRecode", new { Id = id, No = "R-新改", ChargerId = new[] { 6 }, SystemName = "系统新", Status = 1, Remark = "改过" })["Data"]);
            // The history read returns the values from before the modify (the first number and
            // charger 5), so a modify keeps the earlier state as history.
            var history = Get("QuerySelfByHistoryID", "ID=" + id)["Data"];
            Assert.Equal("R-新", (string)history["No"]);
            Assert.Equal(5, (int)history["ChargerId"][0]);

            // Delete only sets IsDelete to 1 and ReCorver sets it back to 0; the row itself stays.
            Assert.True((bool)Post("DeleteProductionSystemRecode", new { Id = id })["Data"]);
            Assert.Equal(1, Stored(id).IsDelete);
            Assert.True((bool)Post("ReCorverProductionSystemRecode", new { Id = id })["Data"]);
            Assert.Equal(0, Stored(id).IsDelete);
            Assert.True((bool)Post("ScrapProductionSystemRecode", new { Id = id, IsScrap = 1 })["Data"]);
            Assert.True((bool)Post("UseProductionSystemRecode", new { Id = id })["Data"]);
            // The final read shows that the modified No and Remark survived the delete, recover,
            // scrap and use calls, each of which set only its own flag.
            var stored = Stored(id);
            Assert.Equal("R-新改", stored.No);
            Assert.Equal("改过", stored.Remark);
            Assert.Equal(1, stored.IsScrap);
            Assert.Equal(1, stored.IsUsed);

            Assert.Equal(100000003, (int)Post("ModifyProductionSystemRecode", new { Id = -1, ChargerId = new[] { 1 } })["Code"]);
            Assert.Equal(100000003, (int)Post("DeleteProductionSystemRecode", new { Id = -1 })["Code"]);
        }

        /// <summary>
        /// Opens a new context on each call, so the value returned is what the endpoints committed
        /// and not an entity that was cached earlier.
        /// </summary>
        private static ProductionSystemRecode Stored(int id)
        {
            using (var db = TestServer.Db())
            {
                return db.ProductionSystemRecodes.Single(r => r.Id == id);
            }
        }

        [Fact]
        public void ADestroyedStatusRestoresTheLastHistoryAndARecordIsDeletedForGood()
        {
            var order = Order.Add("Bom销毁");
            // The record starts at state 1; the modify with SelftState 2 leaves a history entry,
            // and the destroy status then restores the record from it, so State is back at 1.
            var record = Record(order.SystemId, "R-销毁", 1);
            Assert.True((bool)Post("ModifyProductionSystemRecode", new { Id = record.Id, No = "R-销毁", ChargerId = new[] { 1 }, Status = 1, SelftState = 2 })["Data"]);
            Assert.True((bool)Post("ChangeProductionSystemRecodeStatus", new { Id = record.Id, Status = StatueType.已銷毀, Remark = "销毁", SelftState = 2 })["Data"]);
            var stored = Stored(record.Id);
            Assert.Equal((int)StatueType.已銷毀, stored.Status);
            Assert.Equal(1, stored.State);
            // Destroying again finds no history left.
            Assert.Equal(100000003, (int)Post("ChangeProductionSystemRecodeStatus", new { Id = record.Id, Status = StatueType.已銷毀 })["Code"]);
            // An unknown id is refused with the same code even for the Create status.
            Assert.Equal(100000003, (int)Post("ChangeProductionSystemRecodeStatus", new { Id = -1, Status = StatueType.Create })["Code"]);

            // RealDelete removes the row: the first call gives Data true, and the second finds
            // nothing and gives Data false rather than an error code.
            Assert.True((bool)Post("RealDelete", new { Id = record.Id })["Data"]);
            Assert.False((bool)Post("RealDelete", new { Id = record.Id })["Data"]);
        }

        [Fact]
        public void ARecordInstalledInASystemIsMarkedUsed()
        {
            var order = Order.Add("Bom安装");
            var record = Record(order.SystemId, "R-安装");
            // With the system at ProductStatus 5, the call looks the record up by number, returns
            // the system with that No and its Id, and marks the record IsUsed 1.
            SetSystemStatus(order.SystemId, 5);
            var system = Get("ChangeProductionsystemRecodeUsed", "no=R-安装&isUsed=true")["Data"];
            Assert.Equal("R-安装", (string)system["No"]);
            Assert.Equal(order.SystemId, (int)system["Id"]);
            Assert.Equal(1, Stored(record.Id).IsUsed);
        }

        [Fact]
        public void RecordsAreQueriedByStatusSystemTypeAndDeletion()
        {
            var order = Order.Add("Bom记录");
            var kept = Record(order.SystemId, "RQ-1");
            // Three records share the RQ- prefix: a plain one, one with status 已銷毀, and one with
            // IsDelete set.
            var destroyed = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = order.SystemId, No = "RQ-2", IsScrap = 0, State = 0, Status = (int)StatueType.已銷毀 });
            var deleted = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = order.SystemId, No = "RQ-3", IsScrap = 0, State = 0, Status = 1, IsDelete = 1 });
            var query = new { No = "RQ-", QueryStatuses = new[] { StatueType.已銷毀 }, SystemId = order.System.Id, SystemTypeId = order.System.TypeId };

            // With this query, only the plain record may come back, from both the production and
            // the stock listing, and ProjectName is read through the order.
            var all = Post("GetAllProductionSystemRecodes", query);
            Assert.Equal(1, (int)all["TotalCount"]);
            Assert.Equal("RQ-1", (string)all["Data"][0]["No"]);
            Assert.Equal(order.Project.ProjectName, (string)all["Data"][0]["ProjectName"]);
            Assert.Equal("RQ-1", (string)Post("GetAllStockSystemRecodes", query)["Data"].Single()["No"]);
            // The deleted listing returns only the record that has IsDelete set.
            Assert.Equal("RQ-3", (string)Post("GetAlldeleteProductionSystemRecodes", new { SystemId = order.System.Id })["Data"].Single()["No"]);

            // This endpoint names its paging pageIdx and pageSz; with status 1 and showHide 0 it
            // must return only the plain record, with ProductionName taken from the system.
            var simple = Get("SimpleQueryRecode", "pageIdx=1&pageSz=10&keyword=RQ-&status=1&showHide=0");
            Assert.Equal("RQ-1", (string)simple["Data"].Single()["No"]);
            Assert.Equal(order.System.Name, (string)simple["Data"][0]["ProductionName"]);
        }

        [Fact]
        public void ARecordAndAnAssemblyOrderAreReadByIdAndAMissingOneIsRefused()
        {
            var order = Order.Add("Bom按Id");
            var record = Record(order.SystemId, "R-按Id");
            // Records are read with the parameter ID, orders with Id; the order read returns its
            // Name.
            Assert.Equal("R-按Id", (string)Get("QuerySelfByID", "ID=" + record.Id)["Data"]["No"]);
            Assert.Equal("Bom按Id", (string)Get("GetSelfByID", "Id=" + order.Id)["Data"]["Name"]);

            Assert.Equal(100000003, (int)Get("QuerySelfByID", "ID=-1")["Code"]);
            // A record that was never modified has no history, so the history read is refused.
            Assert.Equal(100000003, (int)Get("QuerySelfByHistoryID", "ID=" + record.Id)["Code"]);
        }
    }
}
