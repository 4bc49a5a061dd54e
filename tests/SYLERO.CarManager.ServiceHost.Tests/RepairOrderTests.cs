/*
 * Drives the repair order web API end to end through TestServer: tests seed rows with
 * TestServer.Add, call api/RepairOrder actions through Post and Get, and check the JSON answers.
 * Where an answer cannot show a side effect, such as a dispatch or configuration status, the test
 * reads the rows through TestServer.Db. Numbers and names carry a random tag from Tag, so keyword
 * searches, number lookups and the taken-number check only match this test's rows. The tests
 * expect code 100000003 when an action refuses a taken number or a missing id, and 100000005 for
 * an unknown token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    /// <summary>
    /// Repair orders, their deliveries and system records (api/RepairOrder).
    /// </summary>
    public class RepairOrderTests
    {
        /// <summary>
        /// Data travels as a JSON string inside the body: a JToken is sent as its own text, and any
        /// other object is serialized by Newtonsoft. The token and the paging values, by default
        /// the first page of 10, go in the same body.
        /// </summary>
        internal static JObject Post(string action, object data, int pageIndex = 1, int pageSize = 10)
        {
            return TestServer.Post("api/RepairOrder/" + action, new { Token = TestServer.Token, Data = data is JToken ? data.ToString() : JsonConvert.SerializeObject(data), pageIndex, pageSize });
        }

        /// <summary>
        /// The query is appended after the token and an '&amp;', so it must not start with '&amp;'
        /// itself; an empty query, as OrderMaxId uses, just leaves a trailing '&amp;'.
        /// </summary>
        internal static JObject Get(string action, string query)
        {
            return TestServer.Get("api/RepairOrder/" + action + "?token=" + TestServer.Token + "&" + query);
        }

        /// <summary>
        /// Takes the first eight hex digits of a new Guid in "N" form, for example "3f9a0c12",
        /// which is enough to keep each test's numbers and names apart.
        /// </summary>
        private static string Tag()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Fails the test with the server's own Message when IsSuccess is false, so a refused add
        /// surfaces its reason; otherwise Data holds the new order's id.
        /// </summary>
        private static int Add(object order)
        {
            var answer = Post("AddRepairOrderInfo", order);
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            return (int)answer["Data"];
        }

        [Fact]
        public void AnOrderIsAddedWithItsFilesReadBackAndATakenNumberIsRefused()
        {
            string tag = Tag();
            var staff = TestServer.Add(new StaffInfo { Name = "提交人" + tag });
            int id = Add(new { No = "R" + tag, Name = "维修" + tag, SubmitStaffId = staff.Id, SerialNo = "SN" + tag, FileInfos = new[] { new { FileName = "故障.jpg", FilePath = "/f/1", FileSize = 3 } } });

            var read = Get("GetRepairOrderInfoById", "id=" + id)["Data"];
            Assert.Equal("维修" + tag, (string)read["Name"]);
            // No Status is sent, so the order starts as Submited.
            Assert.Equal((int)RepairStatus.Submited, (int)read["Status"]);
            Assert.Equal("提交人" + tag, (string)read["SubmitStaffName"]);
            Assert.Equal("故障.jpg", (string)read["FileInfos"].Single()["FileName"]);
            // OrderMaxId is expected to answer the id just returned, that is, the largest order
            // id.
            Assert.Equal(id, (int)Get("OrderMaxId", "")["Data"]);

            // The second add reuses the first order's No and must be refused with a message that
            // names that number.
            var taken = Post("AddRepairOrderInfo", new { No = "R" + tag, Name = "又一个" });
            Assert.Equal(100000003, (int)taken["Code"]);
            Assert.Equal("已经存在编号为R" + tag + "的维修单", (string)taken["Message"]);
        }

        [Fact]
        public void AnOrderIsModifiedWithItsEquipmentAndDeleted()
        {
            string tag = Tag();
            int id = Add(new { No = "R" + tag, Name = "改前" });
            // The order is read back as a JObject so it can be edited and posted whole; Post sends
            // a JToken as it stands.
            var order = (JObject)Get("GetRepairOrderInfoById", "id=" + id)["Data"];
            order["Name"] = "改后";
            order["RepairEquipmentInfos"] = JArray.FromObject(new[] { new { Type = EquipemtType.Device, Operation = OperationType.Insert, NewName = "新轮对", GroupId = 5 } });
            order["FileInfos"] = JArray.FromObject(new[] { new { FileName = "补充.jpg", FilePath = "/f/2", FileSize = 4 } });
            Assert.True((bool)Post("ModifyRepairOrderInfo", order)["Data"]);

            order = (JObject)Get("GetRepairOrderInfoById", "id=" + id)["Data"];
            Assert.Equal("改后", (string)order["Name"]);
            Assert.Equal("补充.jpg", (string)order["FileInfos"].Single()["FileName"]);
            var equipment = order["RepairEquipmentInfos"].Single();
            Assert.Equal("新轮对", (string)equipment["NewName"]);
            Assert.Equal(5, (int)equipment["GroupId"]);

            // An empty equipment list on modify removes the line added above.
            order["RepairEquipmentInfos"] = new JArray();
            Assert.True((bool)Post("ModifyRepairOrderInfo", order)["Data"]);
            Assert.Empty(Get("GetRepairOrderInfoById", "id=" + id)["Data"]["RepairEquipmentInfos"]);
            // An unknown id is refused rather than ignored.
            Assert.Equal(100000003, (int)Post("ModifyRepairOrderInfo", new { Id = -1 })["Code"]);

            // DeleteRepairOrders takes an array of objects with Id; after it, reading the order by
            // id is refused.
            Assert.True((bool)Post("DeleteRepairOrders", new[] { new { Id = id } })["Data"]);
            Assert.Equal(100000003, (int)Get("GetRepairOrderInfoById", "id=" + id)["Code"]);
        }

        [Fact]
        public void AnEquipmentLineSentBackAsReadKeepsItsDeviceId()
        {
            int id = Add(new { No = "R" + Tag(), Name = "设备" });
            var order = (JObject)Get("GetRepairOrderInfoById", "id=" + id)["Data"];
            // FK_Id and ObjId are set once; the next modify sends back the order exactly as read,
            // and FK_Id must survive that round trip.
            order["RepairEquipmentInfos"] = JArray.FromObject(new[] { new { Type = EquipemtType.Device, FK_Id = 11, ObjId = 22 } });
            Post("ModifyRepairOrderInfo", order);
            Post("ModifyRepairOrderInfo", Get("GetRepairOrderInfoById", "id=" + id)["Data"]);
            Assert.Equal(11, (int)Get("GetRepairOrderInfoById", "id=" + id)["Data"]["RepairEquipmentInfos"].Single()["FK_Id"]);
        }

        [Fact]
        public void StatusChangesRecordTheirDealingAndCompletionClosesTheDispatchAndTheRepairConfiguration()
        {
            string tag = Tag();
            var staff = TestServer.Add(new StaffInfo { Name = "处理人" + tag });
            var dispatch = TestServer.Add(new DispatchInfo { Title = "派工" + tag, Status = 0 });
            var project = TestServer.Add(new ProjectManagement { ProjectName = "项目" + tag, ProjectNo = "P" + tag });
            var car = TestServer.Add(new PlatformCarInfo { Name = "车" + tag });
            // The order is tied to the dispatch, and the car configuration saved next is tied to
            // the order (Type 0), so completion has both to close.
            int id = Add(new { No = "R" + tag, Name = "维修", DispatchInfoId = dispatch.Id });
            RepairPlatformCarInfoConfigTests.Post("SaveRepairPlatformCarInfoConfigInfo", new { RepairOrderOrTaskId = id, Type = 0, PlatformCarInfoId = car.Id });

            // Confirmed by the platform: a record of the repaired system's serial number is made.
            Assert.True((bool)Post("ChangeStatus", new { Id = id, Status = RepairStatus.PlatformConfirm, DealStaffId = staff.Id, DealRemrk = "平台确认", SerialNo = "SN" + tag, ProjectId = project.Id, PlatformSystemName = "制动", SysteamModel = "ZD-1" })["Data"]);
            // Exactly one deal record exists: DealStaffId resolves to the staff name and DealRemrk
            // is stored as Reason.
            var deal = Get("GetRepairOrderDealRecodeInfos", "repairOrderId=" + id)["Data"].Single();
            Assert.Equal("处理人" + tag, (string)deal["DealPersonName"]);
            Assert.Equal("平台确认", (string)deal["Reason"]);
            // The confirm step made a production system record under the SerialNo, so that number
            // is found and an unused one is not.
            Assert.True((bool)Get("CheckedproductionRecordNo", "recordNo=SN" + tag)["Data"]);
            Assert.False((bool)Get("CheckedproductionRecordNo", "recordNo=none" + tag)["Data"]);
            // The record read by number resolves ProjectId to the project name, and the posted
            // SysteamModel comes back as SystemModel.
            var record = Get("GetResProductionSystemRecodeByProductionSystemRecordNo", "recordNo=SN" + tag)["Data"];
            Assert.Equal("项目" + tag, (string)record["ProjectName"]);
            Assert.Equal("ZD-1", (string)record["SystemModel"]);

            Assert.True((bool)Post("ChangeStatus", new { Id = id, Status = RepairStatus.RepairComplete, DispatchInfoId = dispatch.Id, SerialNo = "SN" + tag, ReworkStatus = "维修完成" })["Data"]);
            // The dispatch and configuration statuses are not in the answer, so the rows are read
            // directly.
            using (var db = TestServer.Db())
            {
                Assert.Equal((int)RepairStatus.RepairComplete, db.RepairOrders.Single(o => o.Id == id).Status);
                Assert.Equal((int)ProjectStatusEnum.RepairComplete, db.DispatchInfoes.Single(d => d.Id == dispatch.Id).Status);
                Assert.Equal((int)ProjectStatusEnum.RepairEnd, db.RepairPlatformCarInfoConfigs.Single(c => c.RepairOrderOrTaskId == id).Status);
                // After completion, the production record made at confirm holds State 3.
                Assert.Equal(3, db.ProductionSystemRecodes.Single(r => r.No == "SN" + tag).State);
            }
            Assert.Equal(100000003, (int)Post("ChangeStatus", new { Id = -1, Status = RepairStatus.RepairComplete })["Code"]);
        }

        [Fact]
        public void ARecordMadeByAConfirmWithoutAProjectIsReadBack()
        {
            string tag = Tag();
            int id = Add(new { No = "R" + tag, Name = "无项目" });
            // No ProjectId is sent; the record is still made and reads back with ProjectId 0.
            Assert.True((bool)Post("ChangeStatus", new { Id = id, Status = RepairStatus.PlatformConfirm, SerialNo = "SN" + tag, SysteamModel = "ZD-2" })["Data"]);
            var record = Get("GetResProductionSystemRecodeByProductionSystemRecordNo", "recordNo=SN" + tag)["Data"];
            Assert.Equal("ZD-2", (string)record["SystemModel"]);
            Assert.Equal(0, (int)record["ProjectId"]);
        }

        [Fact]
        public void CompletionWithANewNumberThatHasNoRecordScrapsTheOldOne()
        {
            string tag = Tag();
            var old = TestServer.Add(new ProductionSystemRecode { No = "SN" + tag });
            int id = Add(new { No = "R" + tag, Name = "换新" });
            // A returned device of Type 0 is linked to the order through F_KId with Num 1.
            TestServer.Add(new RebackDevice { Type = 0, F_KId = id, IsBackToPurchase = 1, Num = 1 });

            // NewNo has no production record, while SerialNo names the existing one.
            Assert.True((bool)Post("ChangeStatus", new { Id = id, Status = RepairStatus.RepairComplete, SerialNo = "SN" + tag, NewNo = "NEW" + tag, ReworkStatus = "换新" })["Data"]);
            using (var db = TestServer.Db())
            {
                // The old record is marked IsScrap 1, and an unqualified-device row for the order
                // carries the returned device's Num of 1.
                Assert.Equal(1, db.ProductionSystemRecodes.Single(r => r.Id == old.Id).IsScrap);
                Assert.Equal(1, db.DeviceOfUnqualifieds.Single(q => q.RepairOrderId == id).Num);
            }
        }

        [Fact]
        public void ARepairsEquipmentIsAppliedToThePlatformConfiguration()
        {
            var car = TestServer.Add(new PlatformCarInfo { Name = "车" });
            // The live configuration starts at Status 0 with one group holding two pieces of
            // equipment, one to be renamed and one to be deleted.
            var live = TestServer.Add(new PlatformCarInfoConfig { CarNo = "在用", PlatformCarInfoId = car.Id, Status = 0 });
            var group = TestServer.Add(new PlatformConfigGroup { PlatformCarConfigId = live.Id, Type = 0, TypeName = "装备" });
            var changed = TestServer.Add(new PlatformEquipment { PlatformConfigGorupId = group.Id, Name = "旧件" });
            var removed = TestServer.Add(new PlatformEquipment { PlatformConfigGorupId = group.Id, Name = "坏件" });
            // One line of each operation: Modify renames changed through ObjId, Insert adds to the
            // group named by InerTypeId, and Delete removes removed.
            Assert.True((bool)Post("ModifyPlatformConfigByRepairOrderInfo", new
            {
                PlatCarConfigId = live.Id, LoginStaffId = 7, RepairEquipmentInfos = new object[]
                {
                    new { Type = EquipemtType.Device, Operation = OperationType.Modify, ObjId = changed.Id, NewName = "换件", NewNo = "N1", InerTypeId = group.Id },
                    new { Type = EquipemtType.Device, Operation = OperationType.Insert, NewName = "加件", NewNo = "N2", InerTypeId = group.Id },
                    new { Type = EquipemtType.Device, Operation = OperationType.Delete, ObjId = removed.Id }
                }
            })["Data"]);
            using (var db = TestServer.Db())
            {
                // Names are sorted so ids do not decide the order; 旧件 is gone after its rename and
                // 坏件 after its delete.
                Assert.Equal(new[] { "加件", "换件" }, db.PlatformEquipments.Where(e => e.PlatformConfigGorupId == group.Id).Select(e => e.Name).OrderBy(n => n).ToArray());
                var config = db.PlatformCarInfoConfigs.Single(c => c.Id == live.Id);
                // The configuration moves to Status 1, and LoginStaffId 7 is stored as
                // AplicationId.
                Assert.Equal(1, config.Status);
                Assert.Equal(7, config.AplicationId);
            }
            Assert.Equal(100000003, (int)Post("ModifyPlatformConfigByRepairOrderInfo", new { PlatCarConfigId = -1 })["Code"]);
        }

        [Fact]
        public void PageQueriesSelectByKeywordStaffFilterAndDispatch()
        {
            string tag = Tag();
            var worker = TestServer.Add(new StaffInfo { Name = "维修工", No = "W" + tag });
            // The user links to the worker through StaffNo and is given RepairRight "3".
            TestServer.Add(new UserInfo { UserName = "w" + tag, StaffNo = "W" + tag, RepairRight = "3" });
            var dispatch = TestServer.Add(new DispatchInfo { Title = "派工" });
            int mine = Add(new { No = "A" + tag, Name = "关键" + tag, SubmitStaffId = worker.Id, DispatchInfoId = dispatch.Id });
            // Submitted by worker.Id + 1000, an id no staff row of this test has, so only the
            // staff filter separates the two orders.
            int other = Add(new { No = "B" + tag, Name = "关键" + tag, SubmitStaffId = worker.Id + 1000 });

            // With staffId=0, both orders match the keyword (TotalCount 2); with the worker's id,
            // only the order he submitted is left.
            var byKey = Get("GetRepairOrderInfoByPage", "pageIndex=1&pageSize=10&staffId=0&keyWord=关键" + tag);
            Assert.Equal(2, (int)byKey["TotalCount"]);
            var byStaff = Get("GetRepairOrderInfoByPage", "pageIndex=1&pageSize=10&staffId=" + worker.Id + "&keyWord=关键" + tag);
            Assert.Equal(mine, (int)byStaff["Data"].Single()["Id"]);

            // The submitter plus status Submited narrows the query to the other order, with a
            // TotalCount of 1.
            var query = Post("QueryRepairOrderInfoByPage", new { SubmitStaffId = worker.Id + 1000, Status = RepairStatus.Submited });
            Assert.Equal(other, (int)query["Data"].Single()["Id"]);
            Assert.Equal(1, (int)query["TotalCount"]);
            var customer = TestServer.Add(new CustomerInfo { Name = "客户" + tag });
            int theirs = Add(new { No = "C" + tag, Name = "客户单", CustomerInfoId = customer.Id });
            // The customer filter works by name, through the order's CustomerInfoId.
            Assert.Equal(theirs, (int)Post("QueryRepairOrderInfoByPage", new { CustomerName = "客户" + tag })["Data"].Single()["Id"]);

            var byDispatch = Get("GetRepairOrderInfoByDispatchId", "pageIndex=1&pageSize=10&dispatchId=" + dispatch.Id);
            Assert.Equal(mine, (int)byDispatch["Data"].Single()["Id"]);
        }

        [Fact]
        public void PagesRunOnFromTheOpenOrdersIntoTheCompletedOnes()
        {
            string tag = Tag();
            // Newest first: three open orders, then four completed ones.
            var ids = Enumerable.Range(0, 7).Select(i => Add(new { No = "P" + i + tag, Name = "翻页" + tag, SubmitDate = new DateTime(2020, 1, 10 - i) })).ToArray();
            using (var db = TestServer.Db())
            {
                // Completion is written straight to the rows; only the status has to change.
                var done = ids.Skip(3).ToArray();
                foreach (var order in db.RepairOrders.Where(o => done.Contains(o.Id)))
                    order.Status = (int)RepairStatus.RepairComplete;
                db.SaveChanges();
            }
            // Four pages of two give eight slots for seven orders. Page 1 is ids[0..1], page 2 is
            // ids[2] (the last open order) then ids[3] (the newest completed one), and page 4
            // holds only ids[6]. The flat list must equal ids.
            var listed = Enumerable.Range(1, 4).SelectMany(page => Get("GetRepairOrderInfoByPage", "pageIndex=" + page + "&pageSize=2&staffId=0&keyWord=翻页" + tag)["Data"].Select(o => (int)o["Id"])).ToArray();
            Assert.Equal(ids, listed);
        }

        [Fact]
        public void DeliveriesAreAddedModifiedReadAndDeleted()
        {
            var staff = TestServer.Add(new StaffInfo { Name = "发货人" });
            int order = Add(new { No = "D" + Tag(), Name = "返修" });
            int id = (int)Post("AddRepairDeliveryInfo", new { RepairOrderId = order, CourierNo = "K1", DeliveryPersonId = staff.Id, Receiver = "收货人" })["Data"];
            // The modify replaces CourierNo with K2 and adds LogisticsCompany, sending no
            // DeliveryDateTime.
            Assert.True((bool)Post("ModifyRepairDeliveryInfo", new { Id = id, RepairOrderId = order, CourierNo = "K2", DeliveryPersonId = staff.Id, LogisticsCompany = "顺丰" })["Data"]);

            // Single also proves the modify did not add a second delivery.
            var read = Get("GetResRepairDeliveryInfoByRepairId", "repairId=" + order)["Data"].Single();
            Assert.Equal("K2", (string)read["CourierNo"]);
            Assert.Equal("顺丰", (string)read["LogisticsCompany"]);
            Assert.Equal("发货人", (string)read["DeliveryPersonName"]);
            // The modify sent no date: it is stored as 1900-01-01, as an add stores it.
            using (var db = TestServer.Db())
            {
                Assert.Equal(new DateTime(1900, 1, 1), db.RepairDeliveryInfoes.Single(d => d.Id == id).DeliveryDateTime);
            }

            // After deletion, reading by repair id is refused, and a second delete of the same id
            // is refused too.
            Assert.True((bool)Post("DeleteRepairDeliveryInfo", new { Id = id })["Data"]);
            Assert.Equal(100000003, (int)Get("GetResRepairDeliveryInfoByRepairId", "repairId=" + order)["Code"]);
            Assert.Equal(100000003, (int)Post("DeleteRepairDeliveryInfo", new { Id = id })["Code"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // The token sits in the query string.
            Assert.Equal(100000005, (int)TestServer.Get("api/RepairOrder/GetRepairOrderInfoByPage?pageIndex=1&pageSize=10&staffId=0&keyWord=&token=unknown")["Code"]);
        }
    }
}
