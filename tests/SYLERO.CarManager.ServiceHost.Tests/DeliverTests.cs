/*
 * Exercises the api/Deliver endpoints end to end against the test server. Each test seeds rows
 * with TestServer.Add, calls an action through the Post or Get helpers, and then checks either the
 * JSON answer or rows read back through a fresh TestServer.Db context. Post wraps the payload in
 * an envelope with the shared token, a pageIndex and Data serialized to a JSON string. Get appends
 * the token to a query that already holds a parameter. Each test filters by system ids, task
 * numbers or keywords that only it uses, such as 1101, 1111, 1121 and 1131, so counts like
 * TotalCount see just its own rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class DeliverTests
    {
        /// <summary>
        /// Data goes out as a JSON string, not as an object, so the action reads and deserializes
        /// that string itself. The pageIndex slot is normally a page number, but
        /// AddDeviceAndDeliverInfo below uses it to carry a delivery id.
        /// </summary>
        private static JObject Post(string action, object data, int pageIndex = 0)
        {
            return TestServer.Post("api/Deliver/" + action, new { Token = TestServer.Token, pageIndex = pageIndex, Data = JsonConvert.SerializeObject(data) });
        }

        /// <summary>
        /// The query must already hold at least one parameter, because the token is joined with
        /// '&amp;'. For example, "Id=5" yields "api/Deliver/QueryById?Id=5&amp;token=" followed by
        /// the token.
        /// </summary>
        private static JObject Get(string action, string query)
        {
            return TestServer.Get("api/Deliver/" + action + "?" + query + "&token=" + TestServer.Token);
        }

        /// <summary>
        /// Adds a delivery with no staff, the fixed date 2021-03-04 and one file entry per given
        /// name, each with path "/d/" plus the name. It returns the new id from Data. The assertion
        /// message carries the server's Message, so a failed add shows the reason in the test
        /// output.
        /// </summary>
        private static int AddDeliver(int systemId, string orderNo, params string[] files)
        {
            var answer = Post("AddDeliverInfo", new
            {
                ProductionSystemId = systemId,
                OrderNo = orderNo,
                StaffIds = "",
                DeliverDate = new DateTime(2021, 3, 4),
                DeliverFileInfoes = files.Select(f => new { Name = f, FilePath = "/d/" + f })
            });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            return (int)answer["Data"];
        }

        [Fact]
        public void AddDeliverInfoStoresTheDeliveryAndItsFilesAndTheQueriesReadIt()
        {
            // The two staff rows supply the names that StaffIds resolves to. The ",x," between
            // their ids is a non-numeric entry, and the StaffNames check below expects only the
            // two real names, comma-joined in the order sent.
            var one = TestServer.Add(new StaffInfo { Name = "发货甲" });
            var two = TestServer.Add(new StaffInfo { Name = "发货乙" });
            var answer = Post("AddDeliverInfo", new
            {
                ProductionSystemId = 1101,
                DeliverDate = new DateTime(2021, 3, 4),
                DeliverWay = "物流",
                DeliveryAddress = "北京",
                DeliveryName = "收货人",
                DeliveryPhone = "123",
                OrderNo = "WL001",
                StaffIds = one.Id + ",x," + two.Id,
                DeliverFileInfoes = new[] { new { Name = "a.jpg", FilePath = "/d/a.jpg" } }
            });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            int id = (int)answer["Data"];

            // QueryById reads the delivery back with its file list and the staff names already
            // resolved from StaffIds.
            var deliver = Get("QueryById", "Id=" + id)["Data"];
            Assert.Equal("WL001", (string)deliver["OrderNo"]);
            Assert.Equal("物流", (string)deliver["DeliverWay"]);
            Assert.Equal(new DateTime(2021, 3, 4), (DateTime)deliver["DeliverDate"]);
            Assert.Equal("发货甲,发货乙", (string)deliver["StaffNames"]);
            Assert.Equal("a.jpg", (string)deliver["DeliverFileInfoes"].Single()["Name"]);

            // One more delivery on system 1101 and one on 1102 set up paging. With systemId=1101
            // only WL001 and WL002 count, so TotalCount is 2 and not 3.
            AddDeliver(1101, "WL002");
            AddDeliver(1102, "WL003");
            // With pageSize 1, page 1 holds WL002, the delivery added later, and page 2 holds
            // WL001. The later-added delivery therefore comes first.
            var page = Get("GetDeliverInfosByPage", "pageIndex=1&pageSize=1&systemId=1101");
            Assert.Equal(2, (int)page["TotalCount"]);
            Assert.Equal("WL002", (string)page["Data"].Single()["OrderNo"]);
            Assert.Equal("WL001", (string)Get("GetDeliverInfosByPage", "pageIndex=2&pageSize=1&systemId=1101")["Data"].Single()["OrderNo"]);

            // An id with no row answers IsSuccess false.
            Assert.False((bool)Get("QueryById", "Id=99999")["IsSuccess"]);
        }

        [Fact]
        public void ModifyDeliverInfoWritesTheFieldsAndKeepsOnlyTheSentFiles()
        {
            // The delivery starts with two files, a.jpg and b.jpg.
            int id = AddDeliver(1111, "旧单号", "a.jpg", "b.jpg");
            var deliver = Get("QueryById", "Id=" + id)["Data"];
            // This is the file object exactly as QueryById returned it, with only its name
            // changed. It is sent together with a new entry, c.jpg, and without b.jpg. The result
            // must be exactly a2.jpg and c.jpg, so b.jpg is dropped and the edited entry is kept.
            var keep = deliver["DeliverFileInfoes"].First(f => (string)f["Name"] == "a.jpg");
            keep["Name"] = "a2.jpg";
            var answer = Post("ModifyDeliverInfo", new { Id = id, ProductionSystemId = 1111, OrderNo = "新单号", DeliverWay = "自提", StaffIds = "", DeliverFileInfoes = new object[] { keep, new { Name = "c.jpg" } } });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);

            deliver = Get("QueryById", "Id=" + id)["Data"];
            Assert.Equal("新单号", (string)deliver["OrderNo"]);
            Assert.Equal("自提", (string)deliver["DeliverWay"]);
            // Names are sorted before comparing, so the check does not depend on the order in
            // which the files come back.
            Assert.Equal(new[] { "a2.jpg", "c.jpg" }, deliver["DeliverFileInfoes"].Select(f => (string)f["Name"]).OrderBy(n => n).ToArray());
            // The same fields with other files still store the files; an empty date is stored as 1900-01-01, as an add stores it.
            Assert.True((bool)Post("ModifyDeliverInfo", new { Id = id, ProductionSystemId = 1111, OrderNo = "新单号", DeliverWay = "自提", StaffIds = "", DeliverDate = DateTime.MinValue, DeliverFileInfoes = new[] { new { Name = "d.jpg" } } })["IsSuccess"]);
            deliver = Get("QueryById", "Id=" + id)["Data"];
            Assert.Equal("d.jpg", (string)deliver["DeliverFileInfoes"].Single()["Name"]);
            Assert.Equal(new DateTime(1900, 1, 1), (DateTime)deliver["DeliverDate"]);
            // An unknown id fails the modify. StaffIds is still sent as an empty string, as in the
            // other add and modify calls here.
            Assert.False((bool)Post("ModifyDeliverInfo", new { Id = 99999, StaffIds = "" })["IsSuccess"]);
        }

        [Fact]
        public void DeleteDeliverInfosRemovesDeliveriesWithTheirFilesAndRefusesAnUnknownId()
        {
            // The batch mixes a real id with 99999. The call fails and its message names the
            // unknown id.
            int one = AddDeliver(1121, "一", "a.jpg");
            int two = AddDeliver(1121, "二");
            var answer = Post("DeleteDeliverInfos", new[] { new { Id = one }, new { Id = 99999 } });
            Assert.False((bool)answer["IsSuccess"]);
            Assert.Contains("99999", (string)answer["Message"]);

            // This batch repeats id one and succeeds, so the failed batch above must have left
            // that delivery in place.
            Assert.True((bool)Post("DeleteDeliverInfos", new[] { new { Id = one }, new { Id = two } })["IsSuccess"]);
            // Checked in the database directly: no delivery remains on system 1121 and no file row
            // still points at the first delivery.
            using (var db = TestServer.Db())
            {
                Assert.False(db.DeliverInfoes.Any(d => d.ProductionSystemId == 1121));
                Assert.False(db.DeliverFileInfoes.Any(f => f.DeliverId == one));
            }
        }

        [Fact]
        public void SureDeliverInfoShipsTheSystemItsTaskAndTheOrderOnceEverySystemIsShipped()
        {
            // The order starts at Status 7 and both of its systems at ProductStatus 5. Only the
            // first system's delivery is tied to a task, and that task's Statue is 3.
            var production = TestServer.Add(new ProductionInfo { Name = "发货订单", Status = 7, CurentStatus = 7 });
            var first = TestServer.Add(new ProductionSystem { ProductionId = production.Id, ProductStatus = 5 });
            var second = TestServer.Add(new ProductionSystem { ProductionId = production.Id, ProductStatus = 5 });
            var manager = TestServer.Add(new DeliverManager { Name = "任务", Statue = 3, CreatDate = DateTime.Now });
            TestServer.Add(new DeliverInfo { ProductionSystemId = first.Id, DeliverManagerId = manager.Id, StaffIds = "" });
            TestServer.Add(new DeliverInfo { ProductionSystemId = second.Id, StaffIds = "" });

            // Confirming the first system moves it from 5 to 6 and its task from 3 to 5. The order
            // stays at 7 while the second system is still at 5.
            Assert.True((bool)Post("SureDeliverInfo", first.Id)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(6, db.ProductionSystems.Single(s => s.Id == first.Id).ProductStatus);
                Assert.Equal(5, db.DeliverManagers.Single(m => m.Id == manager.Id).Statue);
                Assert.Equal(7, db.ProductionInfoes.Single(p => p.Id == production.Id).Status);
            }
            // Once the second system is confirmed as well, both Status and CurentStatus of the
            // order become 8.
            Assert.True((bool)Post("SureDeliverInfo", second.Id)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                var order = db.ProductionInfoes.Single(p => p.Id == production.Id);
                Assert.Equal(8, order.Status);
                Assert.Equal(8, order.CurentStatus);
            }
            // A system that is gone answers a failure.
            Assert.False((bool)Post("SureDeliverInfo", 99999)["IsSuccess"]);
        }

        [Fact]
        public void SureDeliverInfoWithoutATaskAnswersSuccessWhileAnotherSystemWaits()
        {
            // The order has the same two systems, but the only delivery has no task and the second
            // system has no delivery row at all.
            var production = TestServer.Add(new ProductionInfo { Status = 7, CurentStatus = 7 });
            var first = TestServer.Add(new ProductionSystem { ProductionId = production.Id, ProductStatus = 5 });
            var second = TestServer.Add(new ProductionSystem { ProductionId = production.Id, ProductStatus = 5 });
            TestServer.Add(new DeliverInfo { ProductionSystemId = first.Id, StaffIds = "" });
            // A delivery without a task does not make the confirmation fail.
            Assert.True((bool)Post("SureDeliverInfo", first.Id)["IsSuccess"]);
            // The waiting system has no delivery record; it is shipped all the same, and the order with it.
            Assert.True((bool)Post("SureDeliverInfo", second.Id)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(8, db.ProductionInfoes.Single(p => p.Id == production.Id).Status);
            }
        }

        [Fact]
        public void AddDeviceAndDeliverInfoLinksRecordsAndGetResDeliverInfosReadsTheirDeliveries()
        {
            var system = TestServer.Add(new ProductionSystem { ProductionId = 0 });
            var record = TestServer.Add(new ProductionSystemRecode { No = "CP-1", ProductionSystemId = system.Id });
            // The two deliveries on system 1131 are link targets. The third sits on the record's
            // own system, so GetResDeliverInfos is expected to return it without any link.
            int linked = AddDeliver(1131, "关联");
            int other = AddDeliver(1131, "改关联");
            int own = AddDeliver(system.Id, "本系统");

            // The record ids and their DeliverDate go in Data, and the delivery id goes in the
            // envelope's pageIndex slot.
            var answer = Post("AddDeviceAndDeliverInfo", new[] { new { Id = record.Id, DeliverDate = new DateTime(2021, 5, 6) } }, linked);
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            // Linking the record again moves its one link row.
            Assert.True((bool)Post("AddDeviceAndDeliverInfo", new[] { new { Id = record.Id, DeliverDate = DateTime.MinValue } }, other)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                // Single requires exactly one link row for the record, and it now points at the
                // second delivery. DateTime.MinValue sent as the date is stored as 1900-01-01.
                Assert.Equal(other, db.SystemRecodeDeliverOrCheckInfoes.Single(l => l.ProductionSystemRecordId == record.Id).DeliverId);
                Assert.Equal(new DateTime(1900, 1, 1), db.ProductionSystemRecodes.Single(r => r.Id == record.Id).DeliverDate);
            }

            // The result is the linked delivery followed by the one on the record's own system, in
            // that order. The first link target, linked, no longer appears.
            var delivers = Get("GetResDeliverInfos", "reordId=" + record.Id)["Data"];
            Assert.Equal(new[] { other, own }, delivers.Select(d => (int)d["Id"]).ToArray());
        }

        [Fact]
        public void AddResaveDeliverFilesStoresVoucherPhotosThatGetRecveDeliverFileInfoByReadsByOrder()
        {
            var production = TestServer.Add(new ProductionInfo { Name = "凭证订单" });
            var system = TestServer.Add(new ProductionSystem { ProductionId = production.Id });
            int id = AddDeliver(system.Id, "凭证", "普通.jpg");

            // The voucher photo is posted as a bare array of file rows, each tied to its delivery
            // by DeliverId.
            var answer = Post("AddResaveDeliverFiles", new[] { new { DeliverId = id, Name = "凭证.jpg", FilePath = "/d/p.jpg" } });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);

            // Reading by order id returns only the file posted here, with Type 1. The file added
            // together with the delivery is not listed.
            var files = Get("GetRecveDeliverFileInfoBy", "productionId=" + production.Id)["Data"];
            Assert.Equal("凭证.jpg", (string)files.Single()["Name"]);
            Assert.Equal(1, (int)files.Single()["Type"]);
        }

        /// <summary>
        /// Adds a delivery task from any anonymous object and returns its id. The test fails with
        /// the server's message if the add fails.
        /// </summary>
        private static int AddManager(object manager)
        {
            var answer = Post("AddDeliverManagerInfo", manager);
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            return (int)answer["Data"];
        }

        [Fact]
        public void AddDeliverManagerInfoNumbersTheTaskWithItsOutStoragesAndRecordsAndGetDeliverManagerInfoByIdReadsIt()
        {
            var applicant = TestServer.Add(new StaffInfo { Name = "申请人" });
            var customer = TestServer.Add(new CustomerInfo { Name = "任务客户" });
            var contract = TestServer.Add(new ContractInfo { No = "HT-1101" });
            var project = TestServer.Add(new ProjectManagement { ProjectName = "任务项目", ProjectNo = "XM-1" });
            var factory = TestServer.Add(new FactoryInfo { FactoryName = "发货厂" });
            var system = TestServer.Add(new ProductionSystem { ProductionId = 0 });
            var record = TestServer.Add(new ProductionSystemRecode { No = "CP-2", ProductionSystemId = system.Id, Status = 0 });
            // Task numbers must start with FH followed by today's date as eight digits, ten
            // characters in all. The digits after those ten are a running counter.
            string today = "FH" + DateTime.Now.ToString("yyyyMMdd");

            int id = AddManager(new
            {
                Name = "发货任务",
                Statue = 0,
                ApplicatUserId = applicant.Id,
                CustomerId = customer.Id,
                ContractInfoId = contract.Id,
                ProjectId = project.Id,
                DeliverFactoryId = factory.Id,
                ReceivingPersonName = "收货人",
                OutStorageInfos = new[] { new { Type = 1, Remark = "随货出库" } },
                ProductionSystemRecodes = new[] { new { Id = record.Id } }
            });
            // A delivery and a check are added directly against the new task, so that
            // GetDeliverManagerInfoById has rows to join in.
            TestServer.Add(new DeliverInfo { ProductionSystemId = system.Id, DeliverManagerId = id, DeliverDate = new DateTime(2021, 7, 8), StaffIds = "" });
            TestServer.Add(new CheckInfo { ProductionSystemId = system.Id, DeliverManagerId = id, CheckType = 3, CheckDate = new DateTime(2021, 8, 9) });

            var manager = Get("GetDeliverManagerInfoById", "id=" + id)["Data"];
            string no = (string)manager["No"];
            Assert.StartsWith(today, no);
            Assert.Equal("发货任务", (string)manager["Name"]);
            Assert.Equal("申请人", (string)manager["ApplicatUserName"]);
            Assert.Equal("任务客户", (string)manager["CustomerName"]);
            Assert.Equal("HT-1101", (string)manager["ContractInfoNo"]);
            Assert.Equal("XM-1", (string)manager["ProjectNo"]);
            Assert.Equal("发货厂", (string)manager["DeliverFactory"]);
            // The DeliverDate in the answer is a string taken from the delivery added above. It is
            // compared as a short date string, so the check follows the culture of the machine.
            Assert.Equal(new DateTime(2021, 7, 8).ToShortDateString(), (string)manager["DeliverDate"]);
            Assert.Equal("CP-2", (string)manager["ProductionSystemRecodes"].Single()["No"]);
            Assert.Equal(id, (int)manager["DeliverInfos"].Single()["DeliverManagerId"]);
            Assert.Equal(3, (int)manager["CheckInfos"].Single()["CheckType"]);
            var outStorage = manager["OutStorageInfos"].Single();
            // The out-storage order created with the task gets a number that starts with JL and
            // today's date. Its SystemRemark is the task number followed by the task name and a
            // fixed suffix.
            Assert.StartsWith("JL" + DateTime.Now.ToString("yyyyMMdd"), (string)outStorage["No"]);
            Assert.Equal("随货出库", (string)outStorage["Remark"]);
            Assert.Equal(no + "发货任务出库单", (string)outStorage["SystemRemark"]);

            // The next task of the day takes the next number.
            int next = AddManager(new { Name = "第二个任务" });
            string nextNo = (string)Get("GetDeliverManagerInfoById", "id=" + next)["Data"]["No"];
            // Substring(10) drops FH and the eight date digits. The counter of the second task of
            // the day must be one more than the first's.
            Assert.Equal(int.Parse(no.Substring(10)) + 1, int.Parse(nextNo.Substring(10)));

            // A number of the day that carries the DB prefix counts without it.
            TestServer.Add(new DeliverManager { No = "DB" + today + "700", CreatDate = DateTime.Now });
            int third = AddManager(new { Name = "第三个任务" });
            // The seeded DB-prefixed number sets the day's counter to 700, so the next task gets
            // 701, written without the DB prefix.
            Assert.Equal(today + "701", (string)Get("GetDeliverManagerInfoById", "id=" + third)["Data"]["No"]);
        }

        /// <summary>
        /// Seeds an out-storage order on a task with the given Statue. Its number
        /// CK-{task}-{statue} differs per task and status, so several orders can sit on one task.
        /// </summary>
        private static DeviceOutStorage OutStorage(int managerId, int statue)
        {
            return TestServer.Add(new DeviceOutStorage { No = "CK-" + managerId + "-" + statue, DeliverManagerId = managerId, Statue = statue, Conclusion = false, TotalAmount = 0, IsToTovoid = 0 });
        }

        [Fact]
        public void ModifyDeliverManagerInfoWritesTheTaskItsOutStoragesAndItsRecords()
        {
            var first = TestServer.Add(new ProductionSystemRecode { No = "CP-3", Status = 0 });
            var second = TestServer.Add(new ProductionSystemRecode { No = "CP-4", Status = 0 });
            int id = AddManager(new { Name = "待修改", ProductionSystemRecodes = new[] { new { Id = first.Id } } });
            // The orders have Statue 1, 0 and 2. The edit below keeps only the first, yet only the
            // one at 0 is expected to be deleted.
            var kept = OutStorage(id, 1);
            var dropped = OutStorage(id, 0);
            var notDeletable = OutStorage(id, 2);

            var manager = Get("GetDeliverManagerInfoById", "id=" + id)["Data"];
            manager["Name"] = "已修改";
            // Statue is sent as the name Aduit and is expected to be stored as 1.
            manager["Statue"] = "Aduit";
            // The kept order is sent with its Id and a new remark. The entry without an Id must
            // become a new order.
            manager["OutStorageInfos"] = new JArray(new JObject { ["Id"] = kept.Id, ["Remark"] = "改过" }, new JObject { ["Type"] = 2, ["Remark"] = "新出库单" });
            manager["ProductionSystemRecodes"] = new JArray(new JObject { ["Id"] = second.Id });
            var answer = Post("ModifyDeliverManagerInfo", manager);
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);

            using (var db = TestServer.Db())
            {
                var task = db.DeliverManagers.Single(m => m.Id == id);
                Assert.Equal("已修改", task.Name);
                Assert.Equal(1, task.Statue);
                // Only a removed order in status 0 or 5 is deleted.
                var orders = db.DeviceOutStorages.Where(o => o.DeliverManagerId == id).OrderBy(o => o.Id).ToList();
                // Ordered by id, the first two rows are the kept order and the Statue 2 order,
                // which was left out but not deleted. The new order, created last, comes third
                // with a CK number.
                Assert.Equal(new[] { kept.Id, notDeletable.Id }, orders.Take(2).Select(o => o.Id).ToArray());
                Assert.Equal("改过", orders[0].Remark);
                Assert.Equal("新出库单", orders[2].Remark);
                Assert.StartsWith("CK", orders[2].No);
                // The record left out of the edit is released to DeliverManagerId 0, and the newly
                // listed record is tied to the task.
                Assert.Equal(0, db.ProductionSystemRecodes.Single(r => r.Id == first.Id).DeliverManagerId);
                Assert.Equal(id, db.ProductionSystemRecodes.Single(r => r.Id == second.Id).DeliverManagerId);
            }
        }

        [Fact]
        public void DeleteDeliverManagerInfoRemovesTheTaskAndItsOutStoragesAndFreesItsRecords()
        {
            var record = TestServer.Add(new ProductionSystemRecode { No = "CP-5", Status = 0 });
            int id = AddManager(new { Name = "待删除", ProductionSystemRecodes = new[] { new { Id = record.Id } } });
            OutStorage(id, 0);

            // Deletion takes a batch of id objects, as the other delete actions do.
            Assert.True((bool)Post("DeleteDeliverManagerInfo", new[] { new { Id = id } })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.False(db.DeliverManagers.Any(m => m.Id == id));
                Assert.False(db.DeviceOutStorages.Any(o => o.DeliverManagerId == id));
                // The task's record is freed back to DeliverManagerId 0 rather than deleted.
                Assert.Equal(0, db.ProductionSystemRecodes.Single(r => r.Id == record.Id).DeliverManagerId);
            }
            // A task that is gone answers a failure.
            Assert.False((bool)Post("DeleteDeliverManagerInfo", new[] { new { Id = id } })["IsSuccess"]);

            // A task whose out-storage order is already written out is kept with its order.
            int shipped = AddManager(new { Name = "已出库" });
            var written = OutStorage(shipped, 4);
            // An order at Statue 4 makes the delete fail. The checks below require that neither
            // the task nor the order was removed.
            Assert.False((bool)Post("DeleteDeliverManagerInfo", new[] { new { Id = shipped } })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.True(db.DeliverManagers.Any(m => m.Id == shipped));
                Assert.True(db.DeviceOutStorages.Any(o => o.Id == written.Id));
            }
        }

        [Fact]
        public void ChangeStatueDeliverManagerInfoCarriesTheStatusToTheTaskAndItsOutStorages()
        {
            var contract = TestServer.Add(new ContractInfo { No = "HT-替换" });
            int id = AddManager(new { Name = "状态任务" });
            var order = OutStorage(id, 0);

            // Aduit stores the ApplicatUserId sent with it and moves the task's orders from 0 to
            // 1.
            Assert.True((bool)Post("ChangeStatueDeliverManagerInfo", new { Id = id, Statue = "Aduit", ApplicatUserId = 7 })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(7, db.DeliverManagers.Single(m => m.Id == id).ApplicatUserId);
                Assert.Equal(1, db.DeviceOutStorages.Single(o => o.Id == order.Id).Statue);
            }
            // A rejection returns the orders (5), and an approval confirms them (2), the status that the stock write-out takes.
            Assert.True((bool)Post("ChangeStatueDeliverManagerInfo", new { Id = id, Statue = "UnPass", ApprovalPersonId = 8 })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(5, db.DeviceOutStorages.Single(o => o.Id == order.Id).Statue);
            }
            // This order is seeded at Statue 4 just before the approval, so the test can show that
            // Pass leaves such an order untouched.
            var stored = OutStorage(id, 4);
            Assert.True((bool)Post("ChangeStatueDeliverManagerInfo", new { Id = id, Statue = "Pass", ApprovalPersonId = 8 })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(2, db.DeviceOutStorages.Single(o => o.Id == order.Id).Statue);
                // The approval also stamps the ApprovalPersonId sent with it on the order.
                Assert.Equal(8, db.DeviceOutStorages.Single(o => o.Id == order.Id).ApprovalPersonId);
                // An order already in status 4 keeps it.
                Assert.Equal(4, db.DeviceOutStorages.Single(o => o.Id == stored.Id).Statue);
            }
            // Convelesce writes the conclusion text and ChangeContract swaps the task's contract.
            // After both calls the task's Statue reads 8, and the order's ContractNo takes the new
            // contract's number.
            Assert.True((bool)Post("ChangeStatueDeliverManagerInfo", new { Id = id, Statue = "Convelesce", ConclusionMark = "结论" })["IsSuccess"]);
            Assert.True((bool)Post("ChangeStatueDeliverManagerInfo", new { Id = id, Statue = "ChangeContract", ChangeContractId = contract.Id })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                var task = db.DeliverManagers.Single(m => m.Id == id);
                Assert.Equal("结论", task.ConclusionMark);
                Assert.Equal(contract.Id, task.ContractInfoId);
                Assert.Equal(8, task.Statue);
                Assert.Equal("HT-替换", db.DeviceOutStorages.Single(o => o.Id == order.Id).ContractNo);
            }
            // An unknown task id fails whatever status is sent.
            Assert.False((bool)Post("ChangeStatueDeliverManagerInfo", new { Id = 99999, Statue = "Aduit" })["IsSuccess"]);
        }

        [Fact]
        public void GetDeliverManagerInfosByPageListsOpenTasksFirstAndHidesOthersSavedOrPassedTasks()
        {
            var me = TestServer.Add(new StaffInfo { Name = "查看人" });
            // A user row ties the viewing staff to Right 1. Tasks are filtered by loginStaffId, so
            // this row must exist.
            TestServer.Add(new UserInfo { UserName = "查看人", StaffId = me.Id, Right = 1 });
            Func<string, int, int, DeliverManager> task = (no, statue, applicant) =>
                TestServer.Add(new DeliverManager { No = no, Name = "分页任务", Statue = statue, ApplicatUserId = applicant });
            // There are six tasks. FY-1 is at 0 and belongs to the viewer, FY-2 is at 0 and FY-3
            // at 3, both belonging to someone else, and FY-4, FY-5 and FY-6 are at 2, 1 and 7 with
            // no applicant.
            task("FY-1", 0, me.Id);
            task("FY-2", 0, me.Id + 1000);
            task("FY-3", 3, me.Id + 1000);
            task("FY-4", 2, 0);
            task("FY-5", 1, 0);
            task("FY-6", 7, 0);

            Func<int, string[]> page = index =>
            {
                var answer = Get("GetDeliverManagerInfosByPage", "pageIndex=" + index + "&pageSize=3&loginStaffId=" + me.Id + "&keyword=分页任务");
                // TotalCount 4 leaves out FY-2 and FY-3, the other person's tasks at 0 and 3.
                // Every page repeats the same total.
                Assert.Equal(4, (int)answer["TotalCount"]);
                return answer["Data"].Select(m => (string)m["No"]).ToArray();
            };
            // Page 1 holds FY-5, FY-1 and FY-6, and page 2 holds FY-4, so the Statue 2 task sorts
            // behind the others.
            Assert.Equal(new[] { "FY-5", "FY-1", "FY-6" }, page(1));
            Assert.Equal(new[] { "FY-4" }, page(2));
            // A staff id that no user has answers a failure.
            Assert.False((bool)Get("GetDeliverManagerInfosByPage", "pageIndex=1&pageSize=3&loginStaffId=99999&keyword=")["IsSuccess"]);
        }

        [Fact]
        public void GetDeliverManagerInfosByPageRunsOnFromTheOpenTasksIntoTheOthers()
        {
            // Two tasks are at Statue 2 and three at Statue 1, with pageSize 2. The Statue 1 tasks
            // fill page 1 and the first slot of page 2, and paging then continues straight into
            // the Statue 2 group. Within each group the later-added task comes first, giving FP-3,
            // FP-2 and then FP-1.
            foreach (var no in new[] { "FP-1", "FP-2" }) TestServer.Add(new DeliverManager { No = no, Name = "翻页任务", Statue = 2 });
            foreach (var no in new[] { "FP-3", "FP-4", "FP-5" }) TestServer.Add(new DeliverManager { No = no, Name = "翻页任务", Statue = 1 });
            Func<int, string[]> page = index => Get("GetDeliverManagerInfosByPage", "pageIndex=" + index + "&pageSize=2&loginStaffId=0&keyword=翻页任务")["Data"].Select(m => (string)m["No"]).ToArray();
            Assert.Equal(new[] { "FP-3", "FP-2" }, page(2));
            Assert.Equal(new[] { "FP-1" }, page(3));
        }

        [Fact]
        public void GetDeliverManagerInfosByPagePostFiltersByTheGivenKeysAndShowsAPlainUserOnlyHisOwnTasks()
        {
            var customer = TestServer.Add(new CustomerInfo { Name = "筛选客户" });
            var admin = TestServer.Add(new StaffInfo { Name = "管理员" });
            var plain = TestServer.Add(new StaffInfo { Name = "普通用户" });
            TestServer.Add(new UserInfo { UserName = "管理员", StaffId = admin.Id, Right = 1 });
            TestServer.Add(new UserInfo { UserName = "普通用户", StaffId = plain.Id, Right = 2 });
            TestServer.Add(new DeliverManager { No = "SX-1", CustomerId = customer.Id, Statue = 2, ApplicatUserId = plain.Id, ApplicatDate = new DateTime(2021, 1, 1) });
            TestServer.Add(new DeliverManager { No = "SX-2", CustomerId = customer.Id, Statue = 1, ApplicatUserId = admin.Id, ApplicatDate = new DateTime(2021, 1, 1) });
            TestServer.Add(new DeliverManager { No = "SX-3", CustomerId = customer.Id, Statue = 2, ApplicatUserId = admin.Id, ApplicatDate = new DateTime(2021, 2, 1) });
            TestServer.Add(new DeliverManager { No = "SX-4", Statue = 2, ApplicatUserId = admin.Id });

            // This POST form takes the viewer as UserId and a CustomerId filter in Data, unlike
            // the GET form above with loginStaffId and keyword.
            Func<int, JToken> query = staffId => TestServer.Post("api/Deliver/GetDeliverManagerInfosByPage",
                new { Token = TestServer.Token, UserId = staffId, pageIndex = 1, pageSize = 10, Data = JsonConvert.SerializeObject(new { CustomerId = customer.Id }) });
            // The Right 1 user sees the three tasks of that customer: SX-2 at Statue 1 first, then
            // SX-3 and SX-1 at Statue 2, later ApplicatDate first. SX-4 has no customer and is
            // filtered out.
            Assert.Equal(new[] { "SX-2", "SX-3", "SX-1" }, query(admin.Id)["Data"].Select(m => (string)m["No"]).ToArray());
            Assert.Equal("筛选客户", (string)query(admin.Id)["Data"][0]["CustomerName"]);
            // The Right 2 user sees only SX-1, the one task in which he is the applicant.
            Assert.Equal(new[] { "SX-1" }, query(plain.Id)["Data"].Select(m => (string)m["No"]).ToArray());
            // A staff id with no user row fails.
            Assert.False((bool)query(99999)["IsSuccess"]);
        }

        [Fact]
        public void AnUnknownTokenAnswers100000005()
        {
            // Both a GET and a POST with an unknown token answer Code 100000005.
            var answer = TestServer.Get("api/Deliver/GetDeliverManagerInfoById?id=1&token=unknown");
            Assert.Equal(100000005, (int)answer["Code"]);
            answer = TestServer.Post("api/Deliver/AddDeliverInfo", new { Token = "unknown", Data = "{}" });
            Assert.Equal(100000005, (int)answer["Code"]);
        }
    }
}
