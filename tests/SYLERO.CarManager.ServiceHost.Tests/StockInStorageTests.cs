/*
 * Exercises the in-storage order API, plus the stock and stock-position endpoints, through
 * StockApi helpers and TestServer. Answers are checked in JSON and in the database, and one test
 * also checks the operation log file. Orders are created with StockApi.AddInOrder or
 * StockApi.InRow, then read, modified, moved through statuses, queried and deleted. Many tests
 * edit the JObject that the add returned and post it straight back to the modify or status
 * endpoints. Filters use names from StockApi.Unique, and assertions such as Single expect those
 * names to match only the current test's rows. Order numbers are a letter prefix, today's date
 * from Today, then a three-digit sequence.
 */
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
        /// <summary>
        /// Today is recomputed on every read as year, month and day in eight digits. Two reads on
        /// either side of midnight can therefore differ.
        /// </summary>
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

            // A new order's number begins with RK and today's date.
            Assert.StartsWith("RK" + Today, (string)added["No"]);
            var byId = StockApi.Get("GetInStorageOrderById?id=" + (int)added["Id"])["Data"];
            Assert.Equal(factory, (string)byId["FactoryName"]);
            Assert.Equal("询价", (string)byId["PurchaseWay"]);
            Assert.Equal(device.No, (string)byId["Materials"][0]["DeviceNo"]);
            Assert.Equal(10, (int)byId["Materials"][0]["Num"]);
            Assert.Equal(2.5m, (decimal)byId["Materials"][0]["Price"]);
            // GetInStorageByNo returns the same order as the lookup by id.
            Assert.Equal((int)added["Id"], (int)StockApi.Get("GetInStorageByNo?No=" + (string)added["No"])["Data"]["Id"]);

            // the material is counted into its DeviceInStock with a log line
            int id = (int)added["Id"];
            using (var db = TestServer.Db())
            {
                // Single expects one detail stock row for the order. That row links the order to
                // the DeviceInStock whose count, and whose info row, must both be 10.
                int inStockId = db.DeviceInDetailStocks.Single(d => d.DeviceInStorageId == id).DeviceInStockId;
                Assert.Equal(10, db.DeviceInStocks.Single(s => s.Id == inStockId).Num);
                Assert.Equal(10, db.DeviceInStockInfoes.Single(i => i.DeviceInStockId == inStockId).Num);
            }

            // A missing id answers with IsSuccess false.
            Assert.False((bool)StockApi.Get("GetInStorageOrderById?id=999999")["IsSuccess"]);
        }

        [Fact]
        public void AReturnOrderTakesTheHlPrefixAndATakenNumberIsNotGivenAgain()
        {
            // an order of another day holds the number that today's count would give next
            string next = "RK" + Today + "001";
            using (var db = TestServer.Db())
            {
                // Substring(10) skips the two-letter prefix and eight-digit date, leaving the
                // sequence; a highest number ending 004 gives a next number ending 005. String Max
                // matches numeric order only while every sequence has three digits.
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

            // type 1 makes a return order, whose number starts with HL.
            var back = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0], type: 1);
            Assert.StartsWith("HL" + Today, (string)back["No"]);

            // today's highest sequence is found past a DB before the letters, whatever the letters
            TestServer.Add(new DeviceInStorage { No = "DBHL" + Today + "700", CreatDate = DateTime.Now, Statue = 0 });
            // With sequences 700 and 650 stored, the next RK number ends 701. The highest sequence
            // wins whatever prefix holds it.
            TestServer.Add(new DeviceInStorage { No = "RK" + Today + "650", CreatDate = DateTime.Now, Statue = 0 });
            Assert.Equal("RK" + Today + "701", (string)StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0])["No"]);
        }

        [Fact]
        public void ModifyStoresTheOrderAndRefusesANumberOfAnotherOrder()
        {
            var device = StockApi.Device();
            var other = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            var order = StockApi.AddInOrder(StockApi.Unique("厂家"), new[] { StockApi.Material(device, 3) });

            // The copy takes the edits, so order keeps the original values.
            var changed = (JObject)order.DeepClone();
            changed["OrderNo"] = "DD-修改";
            changed["Materials"][0]["Num"] = 7;
            // Each position line under 入库明细 is tied to its material through InMaterialInfoId,
            // copied from the stored material's Id.
            changed["Materials"][0]["入库明细"] = new JArray(new JObject { ["DeviceId"] = device.Id, ["Position"] = "A-01", ["Num"] = 7, ["InMaterialInfoId"] = changed["Materials"][0]["Id"] });
            StockApi.Ok(StockApi.Post("ModifyInStorageOrder", changed));

            var read = StockApi.Get("GetInStorageOrderById?id=" + (int)order["Id"])["Data"];
            Assert.Equal("DD-修改", (string)read["OrderNo"]);
            Assert.Equal(7, (int)read["Materials"][0]["Num"]);
            Assert.Equal("A-01", (string)read["Materials"][0]["入库明细"][0]["Position"]);

            // Reusing other's number is refused with code 100000003 and a message quoting that
            // number.
            changed["No"] = other["No"];
            var refused = StockApi.Post("ModifyInStorageOrder", changed);
            Assert.Equal(100000003, (int)refused["Code"]);
            Assert.Contains((string)other["No"], (string)refused["Message"]);
        }

        [Fact]
        public void ModifyStoresThePositionsOfAnAddedMaterial()
        {
            var device = StockApi.Device();
            var order = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            // The new material has no Id, and its position line has no InMaterialInfoId. Modify
            // still stores both, and the position comes back under the material.
            var material = JObject.FromObject(StockApi.Material(device, 4));
            material["入库明细"] = new JArray(new JObject { ["DeviceId"] = device.Id, ["Position"] = "A-03", ["Num"] = 4 });
            order["Materials"] = new JArray(material);
            StockApi.Ok(StockApi.Post("ModifyInStorageOrder", order));

            var read = StockApi.Get("GetInStorageOrderById?id=" + (int)order["Id"])["Data"];
            Assert.Equal("A-03", (string)read["Materials"].Single()["入库明细"].Single()["Position"]);
        }

        [Fact]
        public void ModifyStoresAFreeNumber()
        {
            var order = (JObject)StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            // The "A" prefix makes a number no other order holds. The read-back shows modify
            // stores it unchanged.
            order["No"] = "A" + order["No"];
            StockApi.Ok(StockApi.Post("ModifyInStorageOrder", order));
            Assert.Equal((string)order["No"], (string)StockApi.Get("GetInStorageOrderById?id=" + (int)order["Id"])["Data"]["No"]);
        }

        [Fact]
        public void DeleteRemovesTheOrdersWithTheirFilesAndRefusesAMissingOne()
        {
            var order = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            // The file row is inserted directly against the order, so the delete must remove it as
            // well.
            TestServer.Add(new InStorageFile { InStorageId = (int)order["Id"], FileName = "a.pdf" });

            // A batch holding a missing id is refused with code 100000003.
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

            // Status 1 submits the order.
            order["Statue"] = 1;
            StockApi.Ok(StockApi.Post("ChangeInStorageStaue", order));

            // Status 2 records quality: 8 of the 10 qualify and 2 are sent back.
            order["Statue"] = 2;
            order["QualityInspectorName"] = "质检员";
            // After storing, the stock holds the 8 qualified units, and the 2 sent back show up in
            // DeviceOfUnqualifieds.
            order["Materials"][0]["QualifiedNum"] = 8;
            order["Materials"][0]["BackNum"] = 2;
            StockApi.Ok(StockApi.Post("ChangeInStorageStaue", order));

            // Status 4 stores the order; its single position line of 8 matches the qualified
            // count.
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

            // The log names the applicant, passed at add time, for the submit, and the storeman,
            // set as StockPersonId, for the final step.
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
            // Setting ProductionId through modify is what lets the lookup by production find this
            // order.
            StockApi.Ok(StockApi.Post("ModifyInStorageOrder", order));

            order["IsInput"] = true;
            // ChangeIsInput answers with Data true.
            Assert.True((bool)StockApi.Post("ChangeIsInput", order)["Data"]);
            order["Statue"] = 7;
            // ChangedInStoragStatus accepts status 7 straight from a fresh order, unlike the
            // status flow above. An unknown id is refused with code 100000003.
            StockApi.Ok(StockApi.Post("ChangedInStoragStatus", order));
            Assert.Equal(100000003, (int)StockApi.Post("ChangedInStoragStatus", new { Id = 999999, Statue = 1 })["Code"]);

            var byProduction = StockApi.Get("GetInStorageInfoByProductionId?productionId=" + production.Id)["Data"];
            var read = byProduction.Single();
            Assert.Equal((string)order["No"], (string)read["No"]);
            Assert.True((bool)read["IsInput"]);
            Assert.Equal(7, (int)read["Statue"]);
            // The row also carries ProductionNo taken from the production row.
            Assert.Equal(production.No, (string)read["ProductionNo"]);
        }
    
        [Fact]
        public void TheDateQueriesSelectByTheirOwnDateAndApplicant()
        {
            // Next(99999) gives an applicant id from 900000 to 999998, and the applicant filter on
            // that id narrows each query to this order.
            int applicant = 900000 + new Random().Next(99999);
            var order = StockApi.InRow(StockApi.Unique("厂家"), 1, applicatUserId: applicant);
            using (var db = TestServer.Db())
            {
                var row = db.DeviceInStorages.Single(s => s.Id == order.Id);
                // Each date field gets its own year, so each query can be tied to exactly one
                // field.
                row.CreatDate = new DateTime(2001, 5, 1);
                row.ApplicatDate = new DateTime(2002, 5, 1);
                row.OrderDate = new DateTime(2003, 5, 1);
                row.DateTime = new DateTime(2004, 5, 1);
                db.SaveChanges();
            }
            // actions[i] filters on the field set to year 2001 + i.
            var actions = new[] { "GetInStorageOrdersOfCreatDateByPage", "GetInStorageOrdersOfApplicationDateByPage", "GetInStorageOrdersOfOrderDateByPage", "GetInStorageOrdersOfInStorDateByPage" };
            for (int i = 0; i < actions.Length; i++)
            {
                foreach (int year in new[] { 2001, 2002, 2003, 2004 })
                {
                    var answer = StockApi.Get(string.Format("{0}?pageIndex=1&pageSize=10&startTime={1}-01-01&endTime={1}-12-31&applicatId={2}", actions[i], year, applicant));
                    // Exactly one row comes back only when the year matches the action's own
                    // field. For example, i = 2 expects 1 for 2003 and 0 for the other years.
                    Assert.Equal(year == 2001 + i ? 1 : 0, (int)StockApi.Ok(answer).Count());
                }
            }
        }

        [Fact]
        public void TheFilteredQueriesSelectByFactoryStatusAndKeyword()
        {
            string factory = StockApi.Unique("厂家");
            var device = StockApi.Device();
            var submitted = StockApi.InRow(factory, 1);
            var stored = StockApi.InRow(factory, 4, materials: new InMaterialInfo { DeviceId = device.Id, DeviceNo = device.No, DeviceName = device.Name });
            var draft = StockApi.InRow(factory, 0);
            StockApi.InRow(factory, 4, type: 1);

            // Statue -1 applies no status filter.
            var all = StockApi.Ok(StockApi.Query("QueryInStorageOrdersByPage", new { FactoryName = factory, Statue = -1 }));
            Assert.Equal(new[] { submitted.Id, stored.Id, draft.Id }.OrderBy(i => i), all.Select(o => (int)o["Id"]).OrderBy(i => i));
            Assert.Equal(stored.Id, (int)StockApi.Ok(StockApi.Query("QueryInStorageOrdersByPage", new { FactoryName = factory, Statue = 4 })).Single()["Id"]);
            // with one order a page, the submitted one comes first and the newest other order next
            Assert.Equal(draft.Id, (int)StockApi.Ok(StockApi.Query("QueryInStorageOrdersByPage", new { FactoryName = factory, Statue = -1 }, pageIndex: 2, pageSize: 1)).Single()["Id"]);

            // the storeman's list leaves out drafts and the statuses asked to be left out
            var store = StockApi.Ok(StockApi.Query("StorageQueryInStorages", new { FactoryName = factory, Statue = -1 }, excluded: new[] { 4 }));
            // With drafts left out and status 4 excluded, only the submitted order remains.
            Assert.Equal(submitted.Id, (int)store.Single()["Id"]);

            // The search finds the order through the device number on its material.
            var byKey = StockApi.Get("GetInstorageInfosByKeys?pageIndex=1&pageSize=10&keywords=" + device.No);
            Assert.Equal(1, (int)byKey["TotalCount"]);
            Assert.Equal(stored.Id, (int)byKey["Data"].Single()["Id"]);
        }

        [Fact]
        public void ReturnOrdersAreListedByRightsBorrowOrderDeviceAndFilter()
        {
            string key = StockApi.Unique("HL");
            string factory = StockApi.Unique("厂家");
            var device = StockApi.Device();
            var clerk = StockApi.Staff(StockApi.Unique("员工"));
            var keeper = StockApi.Staff(StockApi.Unique("库管"), position: 7);
            var other = StockApi.Staff(StockApi.Unique("他人"));
            var clerkDraft = StockApi.InRow(factory, 0, type: 1, applicatUserId: clerk.Id, no: key + "-1");
            var clerkStored = StockApi.InRow(factory, 4, type: 1, applicatUserId: clerk.Id, no: key + "-2", materials: new InMaterialInfo { DeviceId = device.Id, DeviceNo = device.No });
            var otherSubmitted = StockApi.InRow(factory, 1, type: 1, applicatUserId: other.Id, no: key + "-3", outStorageId: 777777);
            // This order has type 0 and the same key, so it is not a return order and appears in
            // no list here.
            StockApi.InRow(factory, 1, type: 0, applicatUserId: clerk.Id, no: key + "-4");

            Func<JToken, int[]> ids = data => data.Select(o => (int)o["Id"]).OrderBy(i => i).ToArray();
            // a clerk sees his own return orders, a storeman every submitted one
            Assert.Equal(new[] { clerkDraft.Id, clerkStored.Id }, ids(StockApi.Ok(StockApi.Get("GetReturnOrderInfos?pageIndex=1&pageSize=10&borrowId=0&key=" + key + "&staffId=" + clerk.Id))));
            // keeper sees the non-draft return orders of all staff, which are the stored and the
            // submitted one, but not the clerk's draft.
            Assert.Equal(new[] { clerkStored.Id, otherSubmitted.Id }, ids(StockApi.Ok(StockApi.Get("GetReturnOrderInfos?pageIndex=1&pageSize=10&borrowId=0&key=" + key + "&staffId=" + keeper.Id))));
            // borrowId 777777 narrows the list to the order created with that outStorageId.
            Assert.Equal(new[] { otherSubmitted.Id }, ids(StockApi.Ok(StockApi.Get("GetReturnOrderInfos?pageIndex=1&pageSize=10&borrowId=777777&key=" + key + "&staffId=" + keeper.Id))));

            // Only clerkStored carries the device, so the lookup by device finds it alone.
            Assert.Equal(new[] { clerkStored.Id }, ids(StockApi.Ok(StockApi.Get("GetReturnOrderInfosByDeviceId?pageIndex=1&pageSize=10&deviceId=" + device.Id + "&staffId=" + clerk.Id))));

            var query = StockApi.Ok(StockApi.Query("QueryReturnOrdersByPage", new { FactoryName = factory, Statue = -1 }));
            // This query lists all three return orders of the factory, draft included, with no
            // rights filter.
            Assert.Equal(new[] { clerkDraft.Id, clerkStored.Id, otherSubmitted.Id }, ids(query));
        }

        [Fact]
        public void InStorageFilesAreAddedListedAndDeleted()
        {
            var order = StockApi.AddInOrder(StockApi.Unique("厂家"), new object[0]);
            // AddInStorageFile answers with the new file's Id in Data.
            int id = (int)StockApi.Ok(StockApi.Post("AddInStorageFile", new { InStorageId = (int)order["Id"], FileName = "合同.pdf", FilePath = "/files/合同.pdf", FileSize = "12KB" }));

            var files = StockApi.Ok(StockApi.Get("GetInStorageFilesByInstorageId?instorageId=" + (int)order["Id"]));
            Assert.Equal("合同.pdf", (string)files.Single()["FileName"]);
            Assert.Equal(id, (int)files.Single()["Id"]);

            StockApi.Ok(StockApi.Post("DeleteInStorageFile", new { Id = id }));
            Assert.Empty(StockApi.Ok(StockApi.Get("GetInStorageFilesByInstorageId?instorageId=" + (int)order["Id"])));
            // Deleting the same file again is refused with code 100000003.
            Assert.Equal(100000003, (int)StockApi.Post("DeleteInStorageFile", new { Id = id })["Code"]);
        }

        [Fact]
        public void StockIsReadByIdDeviceTypeKeyAndFilter()
        {
            var device = StockApi.Device();
            var stock = StockApi.StockRow(device, 6);
            TestServer.Add(new PositionOfDeviceStore { DeviceStockId = stock.Id, DeviceId = device.Id, Position = "C-03", Num = 6 });

            var byId = StockApi.Ok(StockApi.Get("GetStorageOrderById?id=" + stock.Id));
            Assert.Equal("厂家" + device.No, (string)byId["FactoryName"]);
            Assert.Equal(6, (int)byId["Num"]);
            Assert.Equal(stock.Id, (int)StockApi.Ok(StockApi.Get("GetStorageOrderByDeviceId?deviceId=" + device.Id))["Id"]);

            var byType = StockApi.Ok(StockApi.Get("GetStorageOrdersByPage?pageIndex=1&pageSize=10&keyWord=&deviceTypeId=" + device.TypeId)).Single();
            // Loaction lists positions, each followed by a comma, so the single position gives
            // "C-03,".
            Assert.Equal("C-03,", (string)byType["Loaction"]);
            Assert.Equal(stock.Id, (int)StockApi.Ok(StockApi.Get("GetStorageOrdersByPage?pageIndex=1&pageSize=10&deviceTypeId=0&keyWord=" + device.No)).Single()["Id"]);

            // -1 leaves InNum, InventoryNum and OutNum unfiltered. Num 6 finds the row, but Num 5
            // below finds none, so Num must match exactly.
            var filtered = StockApi.Post("QueryStorageOrdersByPage", new { DeviceName = device.Name, InNum = -1, InventoryNum = -1, Num = 6, OutNum = -1 });
            Assert.Equal(stock.Id, (int)StockApi.Ok(filtered).Single()["Id"]);
            Assert.Equal(1, (int)filtered["TotalCount"]);
            Assert.Empty(StockApi.Ok(StockApi.Post("QueryStorageOrdersByPage", new { DeviceName = device.Name, InNum = -1, InventoryNum = -1, Num = 5, OutNum = -1 })));

            var all = StockApi.Ok(StockApi.Get("GetAllStockHaveNums"));
            // The list holds other tests' stock too, so the row is picked out by Id.
            Assert.Equal(6, (int)all.Single(s => (int)s["Id"] == stock.Id)["Num"]);
        }

        [Fact]
        public void StockPositionsAreAddedChangedListedAndDeleted()
        {
            var device = StockApi.Device();
            var stock = StockApi.StockRow(device, 4);
            var added = StockApi.Ok(StockApi.Post("AddPostionOfStockInfo", new { DeviceId = device.Id, DeviceStockId = stock.Id, DeviceCode = device.No, Position = "D-04", Num = 4 }));
            Assert.Equal("D-04", (string)added["Position"]);
            // The answer fills DeviceName from the device, which the request did not send.
            Assert.Equal(device.Name, (string)added["DeviceName"]);

            added["Position"] = "D-05";
            // The answer is posted back with its Id, so only Position changes.
            StockApi.Ok(StockApi.Post("ModifyPostionOfStockInfo", added));
            var listed = StockApi.Ok(StockApi.Get("GetPositionOfDeviceStoreInfosByDeviceId?deviceId=" + device.Id));
            Assert.Equal("D-05", (string)listed.Single()["Position"]);

            StockApi.Ok(StockApi.Post("DeletePostionOfStockInfo", added));
            Assert.Empty(StockApi.Ok(StockApi.Get("GetPositionOfDeviceStoreInfosByDeviceId?deviceId=" + device.Id)));
            // After the delete, modify and delete of the same position are both refused with code
            // 100000003.
            Assert.Equal(100000003, (int)StockApi.Post("ModifyPostionOfStockInfo", added)["Code"]);
            Assert.Equal(100000003, (int)StockApi.Post("DeletePostionOfStockInfo", added)["Code"]);
        }
}
}
