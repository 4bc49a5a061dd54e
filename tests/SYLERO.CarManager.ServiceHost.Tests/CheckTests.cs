/*
 * Drives the Check API through TestServer, posting anonymous objects serialized as JSON and
 * checking the stored rows through TestServer.Db(). A check carries its file list, which Add
 * stores with it, Modify reconciles and Delete removes. The tests also cover paging, linking
 * production records to a check, and SureChecked. Depending on the check type, SureChecked moves a
 * production system, its records, its deliveries and its production order on to later statuses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class CheckTests
    {
        private static JObject Post(string action, object data)
        {
            return TestServer.Post("api/Check/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data) });
        }

        /// <summary>
        /// Adds one check of type 1 dated 2020-05-06, with one file per name. If the server refuses
        /// it, the test fails with the server's message; otherwise the new check's Id is returned
        /// from Data.
        /// </summary>
        private static int AddCheck(int systemId, string customer, params string[] files)
        {
            var answer = Post("AddCheckInfo", new
            {
                ProductionSystemId = systemId,
                CheckType = 1,
                CheckDate = new DateTime(2020, 5, 6),
                Customer = customer,
                CheckFileInfos = files.Select(f => new { Name = f, FilePath = "/c/" + f, FileSize = 1.5 })
            });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            return (int)answer["Data"];
        }

        [Fact]
        public void AddCheckInfoStoresTheCheckAndItsFilesAndQueryByIdReadsIt()
        {
            var staff = TestServer.Add(new StaffInfo { Name = "验收人" });
            // No production system row with Id 901 is created, yet the check is still stored and
            // found by that number.
            var answer = Post("AddCheckInfo", new { ProductionSystemId = 901, CheckType = 1, CheckDate = DateTime.MinValue, StaffId = staff.Id, Customer = "客户A", Remark = "备注", CheckFileInfos = new[] { new { Name = "a.pdf", FilePath = "/c/a.pdf" } } });
            int id = (int)answer["Data"];

            var check = TestServer.Get("api/Check/QueryById?Id=" + id + "&token=" + TestServer.Token)["Data"];
            Assert.Equal("客户A", (string)check["Customer"]);
            Assert.Equal(901, (int)check["ProductionSystemId"]);
            // DateTime.MinValue (no date) is stored as 1900-01-01.
            Assert.Equal(new DateTime(1900, 1, 1), (DateTime)check["CheckDate"]);

            var page = TestServer.Get("api/Check/GetCheckInfosByPage?pageIndex=1&pageSize=10&systemId=901&token=" + TestServer.Token);
            var res = page["Data"].Single();
            // The page result fills StaffName from the staff row named by StaffId.
            Assert.Equal("验收人", (string)res["StaffName"]);
            Assert.Equal("a.pdf", (string)res["CheckFileInfos"].Single()["Name"]);
            // No FileSize was sent for a.pdf, so it reads back as 0.
            Assert.Equal(0.0, (double)res["CheckFileInfos"].Single()["FileSize"]);
        }

        [Fact]
        public void ModifyCheckInfoWritesTheFieldsAndKeepsOnlyTheSentFiles()
        {
            int id = AddCheck(902, "旧客户", "a.pdf", "b.pdf");
            JToken files;
            using (var db = TestServer.Db())
            {
                // The stored files are read back as JSON in Id order, so a.pdf is files[0] and
                // carries its Id into the modify request.
                files = JToken.FromObject(db.CheckFileInfoes.Where(f => f.CheckInfoId == id).OrderBy(f => f.Id).ToList());
            }
            var keep = files[0];
            keep["Name"] = "a2.pdf";
            // The sent list keeps a.pdf by its Id under a new name, adds c.pdf with no Id, and
            // leaves out b.pdf.
            var answer = Post("ModifyCheckInfo", new { Id = id, ProductionSystemId = 902, CheckType = 2, Customer = "新客户", CheckFileInfos = new object[] { keep, new { Name = "c.pdf" } } });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);

            using (var db = TestServer.Db())
            {
                var check = db.CheckInfoes.Single(c => c.Id == id);
                Assert.Equal("新客户", check.Customer);
                Assert.Equal(2, check.CheckType);
                // In Id order, a2.pdf keeps a.pdf's row, c.pdf is a new row with a higher Id, and
                // b.pdf has been removed.
                Assert.Equal(new[] { "a2.pdf", "c.pdf" }, db.CheckFileInfoes.Where(f => f.CheckInfoId == id).OrderBy(f => f.Id).Select(f => f.Name).ToArray());
            }
            // Modifying an id with no row reports failure.
            Assert.False((bool)Post("ModifyCheckInfo", new { Id = 99999, CheckFileInfos = new object[0] })["IsSuccess"]);
        }

        [Fact]
        public void DeleteCheckInfoRemovesChecksWithTheirFilesAndRefusesAnUnknownId()
        {
            int one = AddCheck(903, "甲", "a.pdf");
            int two = AddCheck(903, "乙");

            var refused = Post("DeleteCheckInfo", new[] { new { Id = one }, new { Id = 99999 } });
            // One unknown id refuses the whole batch, and the message names that id.
            Assert.Equal(100000003, (int)refused["Code"]);
            Assert.Contains("99999", (string)refused["Message"]);

            Assert.True((bool)Post("DeleteCheckInfo", new[] { new { Id = one }, new { Id = two } })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.False(db.CheckInfoes.Any(c => c.Id == one || c.Id == two));
                // The checks' file rows are removed along with them.
                Assert.False(db.CheckFileInfoes.Any(f => f.CheckInfoId == one));
            }
        }

        [Fact]
        public void GetCheckInfosByPageSelectsTheSystemsChecksNewestFirst()
        {
            int first = AddCheck(904, "一");
            int second = AddCheck(904, "二");
            int third = AddCheck(904, "三");
            AddCheck(905, "别的系统");

            // Newest first, three checks on pages of 2: page 1 holds third and second, and page 2
            // holds only first. The check for system 905 is not counted.
            var page = TestServer.Get("api/Check/GetCheckInfosByPage?pageIndex=2&pageSize=2&systemId=904&token=" + TestServer.Token);
            Assert.Equal(first, (int)page["Data"].Single()["Id"]);
            // PageSize in the answer reports the rows actually on this page (1), not the 2
            // requested.
            Assert.Equal(1, (int)page["PageSize"]);
            Assert.Equal(3, (int)page["TotalCount"]);
        }

        [Fact]
        public void AddRecordAndCheckInfoLinksRecordsThatGetResCheckInfosThenReads()
        {
            var system = TestServer.Add(new ProductionSystem { ProductStatus = 0 });
            var record = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = system.Id, State = 1 });
            int linked = AddCheck(906, "关联");
            int ofSystem = AddCheck(system.Id, "系统的");

            // The check's id goes in pageIndex.
            var answer = TestServer.Post("api/Check/AddRecordAndCheckInfo", new { Token = TestServer.Token, pageIndex = linked, Data = JsonConvert.SerializeObject(new[] { new { Id = record.Id, CheckDate = new DateTime(2021, 3, 4) } }) });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            using (var db = TestServer.Db())
            {
                var stored = db.ProductionSystemRecodes.Single(r => r.Id == record.Id);
                // Linking sets the record's State to 3 and copies the CheckDate sent with it.
                Assert.Equal(3, stored.State);
                Assert.Equal(new DateTime(2021, 3, 4), stored.CheckDate);
                // The link row names the check through CheckId.
                Assert.Equal(linked, db.SystemRecodeDeliverOrCheckInfoes.Single(s => s.ProductionSystemRecordId == record.Id).CheckId);
            }

            var checks = TestServer.Get("api/Check/GetResCheckInfos?reordId=" + record.Id + "&token=" + TestServer.Token)["Data"];
            // The linked check comes first, then the checks of the record's own system. The linked
            // check was made for system 906 but is reported with the record's system Id.
            Assert.Equal(new[] { linked, ofSystem }, checks.Select(c => (int)c["Id"]).ToArray());
            Assert.Equal(system.Id, (int)checks[0]["ProductionSystemId"]);
        }

        [Fact]
        public void SureCheckedEndsTheFinalCheckAndMovesTheOrderWhenAllItsSystemsAreDone()
        {
            var production = TestServer.Add(new ProductionInfo { Status = 9, CurentStatus = 9 });
            var waiting = TestServer.Add(new ProductionSystem { ProductionId = production.Id, ProductStatus = (int)Productstatus.等待终验 });
            // The order's second system has already finished its final check, so ending this one
            // leaves none pending.
            var other = TestServer.Add(new ProductionSystem { ProductionId = production.Id, ProductStatus = (int)Productstatus.终验完成 });
            var record = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = waiting.Id });
            // An internal check (内部验收) on the waiting system supplies the date that SureChecked
            // copies to its records.
            TestServer.Add(new CheckInfo { ProductionSystemId = waiting.Id, CheckType = (int)CheckInfoType.内部验收, CheckDate = new DateTime(2022, 2, 2) });

            Assert.True((bool)Post("SureChecked", waiting.Id)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                // The waiting system ends at status 5, and its record takes the check's date as
                // InerCheckDate. Since every system of the order is now done, the order moves to
                // 等待发运.
                Assert.Equal(5, db.ProductionSystems.Single(s => s.Id == waiting.Id).ProductStatus);
                Assert.Equal(new DateTime(2022, 2, 2), db.ProductionSystemRecodes.Single(r => r.Id == record.Id).InerCheckDate);
                Assert.Equal((int)Status.等待发运, db.ProductionInfoes.Single(p => p.Id == production.Id).Status);
            }
        }

        [Fact]
        public void SureCheckedEndsTheRecheckAndSetsTheRecordsByTheirShipment()
        {
            var production = TestServer.Add(new ProductionInfo { Status = 9, CurentStatus = 9 });
            var system = TestServer.Add(new ProductionSystem { ProductionId = production.Id, ProductStatus = (int)Productstatus.等待重验 });
            // Two shipments: normal is of type 0 and is the one the final check names, while
            // second is of type 1.
            var normal = TestServer.Add(new DeliverManager { DeliverType = 0, Statue = 1 });
            var second = TestServer.Add(new DeliverManager { DeliverType = 1 });
            // Three records: one shipped under normal, one under second, and one with no shipment.
            var dated = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = system.Id, DeliverManagerId = normal.Id, State = 1 });
            var other = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = system.Id, DeliverManagerId = second.Id, State = 1 });
            var none = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = system.Id, State = 1 });
            TestServer.Add(new CheckInfo { ProductionSystemId = system.Id, CheckType = (int)CheckInfoType.最终验收, CheckDate = new DateTime(2023, 3, 3), DeliverManagerId = normal.Id });

            Assert.True((bool)Post("SureChecked", system.Id)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                // The rechecked system ends at status 7.
                Assert.Equal(7, db.ProductionSystems.Single(s => s.Id == system.Id).ProductStatus);
                var stored = db.ProductionSystemRecodes.Single(r => r.Id == dated.Id);
                // The record shipped under the checked shipment gets State 3 and the check's date.
                Assert.Equal(3, stored.State);
                Assert.Equal(new DateTime(2023, 3, 3), stored.CheckDate);
                // The record under the type 1 shipment gets State 8, and the unshipped one keeps
                // State 1.
                Assert.Equal(8, db.ProductionSystemRecodes.Single(r => r.Id == other.Id).State);
                Assert.Equal(1, db.ProductionSystemRecodes.Single(r => r.Id == none.Id).State);
                // The checked shipment moves to Statue 6 and the order to 完成.
                Assert.Equal(6, db.DeliverManagers.Single(m => m.Id == normal.Id).Statue);
                Assert.Equal((int)Status.完成, db.ProductionInfoes.Single(p => p.Id == production.Id).Status);
            }
            // A system that is gone fails.
            Assert.Equal(100000003, (int)Post("SureChecked", 99999)["Code"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            Assert.Equal(100000005, (int)TestServer.Get("api/Check/QueryById?Id=1&token=unknown")["Code"]);
            // Even with an empty payload, the answer reports the unknown token.
            Assert.Equal(100000005, (int)TestServer.Post("api/Check/AddCheckInfo", new { Token = "unknown", Data = "{}" })["Code"]);
        }
    }
}
