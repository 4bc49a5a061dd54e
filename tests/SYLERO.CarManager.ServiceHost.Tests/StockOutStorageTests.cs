/*
 * xUnit tests that drive the stock-out order endpoints through StockApi's Get, Post and Query
 * calls, and check the answers against rows read or seeded through TestServer.Db and
 * TestServer.Add. Most tests build their own rows under StockApi.Unique names, unique number
 * prefixes or random ids, so the assertions see only what that test made. Several tests edit rows
 * directly in the database between calls, moving creation or approval dates or setting links, to
 * reach states the endpoints alone would not produce. Order numbers are checked as letters plus
 * the Today date stamp, and result sets are compared as sorted id arrays through Ids unless the
 * order itself is under test.
 */
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class StockOutStorageTests
    {
        private static string Today
        {
            // Local date in yyyyMMdd form, the stamp that generated order numbers carry right
            // after their letter prefix.
            get { return DateTime.Now.ToString("yyyyMMdd"); }
        }

        private static int[] Ids(JToken data)
        {
            // Sorts ascending so a test can compare ids without depending on the order the
            // endpoint returns; the expected arrays are written in the order the rows were
            // created.
            return data.Select(o => (int)o["Id"]).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void AnAddedOrderIsStoredAndReadByIdAndNumberWithItsPrefix()
        {
            // Round trip: the number comes back with the plain out prefix, and reading by id and
            // by number reaches the same row with its material line intact.
            var device = StockApi.Device();
            string factory = StockApi.Unique("厂家");
            var added = StockApi.AddOutOrder(factory, new[] { StockApi.OutMaterial(device, 5) });

            Assert.StartsWith("CK" + Today, (string)added["No"]);
            var byId = StockApi.Ok(StockApi.Get("GetOutStorageOrderById?id=" + (int)added["Id"]));
            Assert.Equal(factory, (string)byId["FactoryName"]);
            Assert.Equal("XM-" + factory, (string)byId["ProjectNo"]);
            Assert.Equal(5, (int)byId["OutMaterials"][0]["Num"]);
            Assert.Equal(device.No, (string)byId["OutMaterials"][0]["DeviceNo"]);
            // Reading by the generated number must resolve to the same id, so the number is stored
            // as returned.
            Assert.Equal((int)added["Id"], (int)StockApi.Ok(StockApi.Get("GetOutStorageOrderByNo?no=" + (string)added["No"]))["Id"]);

            // An order of type 1 is numbered with the JL prefix instead of CK; no materials are
            // needed for numbering.
            Assert.StartsWith("JL" + Today, (string)StockApi.AddOutOrder(factory, new object[0], type: 1)["No"]);
            // Id 999999 and a fresh unique number are taken as absent, and both lookups must
            // answer with code 100000003 instead of data.
            Assert.Equal(100000003, (int)StockApi.Get("GetOutStorageOrderById?id=999999")["Code"]);
            Assert.Equal(100000003, (int)StockApi.Get("GetOutStorageOrderByNo?no=" + StockApi.Unique("无"))["Code"]);
        }

        [Fact]
        public void ANumberTakenByAnOrderOfAnotherDayIsNotGivenAgain()
        {
            // Works out the number the next plain order would get today, starting from sequence
            // 001 when no CK number exists yet.
            string next = "CK" + Today + "001";
            using (var db = TestServer.Db())
            {
                var numbers = db.DeviceOutStorages.Where(s => s.No.StartsWith("CK" + Today)).Select(s => s.No).ToList();
                if (numbers.Count > 0)
                {
                    // CK plus the eight-digit date takes ten characters, so Substring(10) is the
                    // three-digit sequence; for example a highest number ending in 005 gives 6,
                    // formatted as 006.
                    next = "CK" + Today + (int.Parse(numbers.Max().Substring(10)) + 1).ToString("000");
                }
            }
            // Takes that number with a hand-made row, then moves its creation date three days
            // back, so the generator can only avoid it by looking at numbers and not at dates.
            var taken = StockApi.OutRow("厂家", 0, no: next);
            using (var db = TestServer.Db())
            {
                db.DeviceOutStorages.Single(s => s.Id == taken.Id).CreatDate = DateTime.Now.AddDays(-3);
                db.SaveChanges();
            }

            var added = StockApi.AddOutOrder(StockApi.Unique("厂家"), new object[0]);
            // The taken number must not be handed out again, yet the new number still carries
            // today's CK prefix.
            Assert.NotEqual(next, (string)added["No"]);
            Assert.StartsWith("CK" + Today, (string)added["No"]);

            // today's highest sequence is found past a DB before the letters, whatever the letters
            TestServer.Add(new DeviceOutStorage { No = "DBCK" + Today + "700", CreatDate = DateTime.Now, Statue = 0 });
            // JL 650 is lower than DBCK 700, so 700 is the highest sequence today and the next CK
            // number must end in 701.
            TestServer.Add(new DeviceOutStorage { No = "JL" + Today + "650", CreatDate = DateTime.Now, Statue = 0 });
            Assert.Equal("CK" + Today + "701", (string)StockApi.AddOutOrder(StockApi.Unique("厂家"), new object[0])["No"]);
        }

        [Fact]
        public void ModifyAndDeleteStoreTheOrderAndAMissingOrderIsRefused()
        {
            // Adds an order, edits its remark and the quantity of its one material line, and
            // checks that both edits are read back.
            var device = StockApi.Device();
            var order = StockApi.AddOutOrder(StockApi.Unique("厂家"), new[] { StockApi.OutMaterial(device, 2) });
            order["Remark"] = "改过";
            order["OutMaterials"][0]["Num"] = 9;
            StockApi.Ok(StockApi.Post("ModifyOutStorageOrder", order));

            var read = StockApi.Ok(StockApi.Get("GetOutStorageOrderById?id=" + (int)order["Id"]));
            Assert.Equal("改过", (string)read["Remark"]);
            Assert.Equal(9, (int)read["OutMaterials"][0]["Num"]);

            // A modify or delete naming a missing id must answer with code 100000003 rather than
            // succeed.
            order["Id"] = 999999;
            Assert.Equal(100000003, (int)StockApi.Post("ModifyOutStorageOrder", order)["Code"]);
            Assert.Equal(100000003, (int)StockApi.Post("DeleteOutStorageOrder", new[] { new { Id = 999999 } })["Code"]);

            // Deletes the order just read back; the direct database query then confirms the row is
            // gone.
            StockApi.Ok(StockApi.Post("DeleteOutStorageOrder", new[] { read }));
            int id = (int)read["Id"];
            using (var db = TestServer.Db())
            {
                Assert.False(db.DeviceOutStorages.Any(s => s.Id == id));
            }
        }

        [Fact]
        public void AnOrderIsSubmittedApprovedAndTakenOutOfStockWithItsLogLines()
        {
            // Ten units are in stock, all at one position, and three staff members act as
            // applicant, approver and storeman, so each step's log line can be told apart.
            var device = StockApi.Device();
            var stock = StockApi.StockRow(device, 10);
            var position = TestServer.Add(new PositionOfDeviceStore { DeviceStockId = stock.Id, DeviceId = device.Id, Position = "E-01", Num = 10 });
            var applicant = StockApi.Staff(StockApi.Unique("申请人"));
            var approver = StockApi.Staff(StockApi.Unique("审批人"));
            var storeman = StockApi.Staff(StockApi.Unique("库管"));
            var order = StockApi.AddOutOrder(StockApi.Unique("厂家"), new[] { StockApi.OutMaterial(device, 4) }, applicatUserId: applicant.Id);

            // taking out before the approval is refused
            order["Statue"] = 4;
            // Jumping from a fresh order straight to status 4 is refused with the message the test
            // expects, because the stored status is not the one the step starts from.
            Assert.Equal("操作失败，该出库单状态已经被他人修改", (string)StockApi.Post("ChangeOutStorageStaue", order)["Message"]);

            order["Statue"] = 1;
            // Status 1 submits the order, and status 2 with an approver id approves it; each step
            // must answer success before the next.
            StockApi.Ok(StockApi.Post("ChangeOutStorageStaue", order));
            order["Statue"] = 2;
            order["ApprovalPersonId"] = approver.Id;
            StockApi.Ok(StockApi.Post("ChangeOutStorageStaue", order));

            // more than the stock holds is refused
            order["Statue"] = 4;
            order["StockPersonId"] = storeman.Id;
            order["OutMaterials"][0]["Num"] = 11;
            // Asking for 11 units while stock holds 10 is refused with the stock-shortage message.
            Assert.Equal("操作失败，存在出库数量大于库存的物料", (string)StockApi.Post("ChangeOutStorageStaue", order)["Message"]);

            order["OutMaterials"][0]["Num"] = 4;
            // The detail entry names the storage position and the amount to take from it, so both
            // the stock total and the position count drop by 4.
            order["OutMaterials"][0]["出库明细"] = new JArray(new JObject { ["DeviceId"] = device.Id, ["PositionOfDeviceStoreId"] = position.Id, ["Num"] = 4, ["OutNum"] = 4 });
            StockApi.Ok(StockApi.Post("ChangeOutStorageStaue", order));

            var read = StockApi.Ok(StockApi.Get("GetOutStorageOrderById?id=" + (int)order["Id"]));
            Assert.Equal(4, (int)read["Statue"]);
            Assert.Equal(storeman.Name, (string)read["StockPersonName"]);
            // 10 in stock minus 4 taken out leaves 6, both for the device's stock and for its one
            // position.
            Assert.Equal(6, (int)StockApi.Ok(StockApi.Get("GetStorageOrderByDeviceId?deviceId=" + device.Id))["Num"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(6, db.PositionOfDeviceStores.Single(p => p.Id == position.Id).Num);
            }

            // The operation log in the data directory must hold one line each for submit, approval
            // and take-out, naming the acting staff member and the order number.
            string log = File.ReadAllText(Path.Combine(CommonHelper.DataDirectory, "Logs", "Operation.log"));
            Assert.Contains(applicant.Name + "提交了一个出库单号为" + (string)order["No"] + "的出库申请", log);
            Assert.Contains(approver.Name + "审批通过了出库单号为" + (string)order["No"] + "的出库单", log);
            Assert.Contains(storeman.Name + "审核出库了一个出库单号为" + (string)order["No"] + "的出库单", log);
        }

        [Fact]
        public void ALoanTakenOutIsRecordedAsBorrowedByItsOutPerson()
        {
            var device = StockApi.Device();
            StockApi.StockRow(device, 10);
            var borrower = StockApi.Staff(StockApi.Unique("借用人"));
            // Type 1 is a loan; walking it through statuses 1, 2 and 4 in that order must record
            // the 3 units as borrowed by the out person.
            var order = StockApi.AddOutOrder(StockApi.Unique("厂家"), new[] { StockApi.OutMaterial(device, 3) }, type: 1, outPersonId: borrower.Id);
            foreach (int statue in new[] { 1, 2, 4 })
            {
                order["Statue"] = statue;
                StockApi.Ok(StockApi.Post("ChangeOutStorageStaue", order));
            }
            using (var db = TestServer.Db())
            {
                Assert.Equal(3, db.BorrowDevices.Single(b => b.DeviceId == device.Id && b.BorrowPersonId == borrower.Id).Num);
            }
        }

        [Fact]
        public void InputFlagStatusAndLinksStoreAndReadTheirValues()
        {
            // Checks the input flag and a free status write, then whether return orders and later
            // orders count as links to this order.
            var order = StockApi.AddOutOrder(StockApi.Unique("厂家"), new object[0]);
            order["IsInput"] = true;
            // The input flag endpoint answers true on success, and the stored flag reads back
            // true.
            Assert.True((bool)StockApi.Ok(StockApi.Post("ChangeoutIsInput", order)));
            StockApi.Ok(StockApi.Post("ChangedOutStoragStatus", new { Id = (int)order["Id"], Statue = 7 }));
            // A status write for a missing id answers with code 100000003.
            Assert.Equal(100000003, (int)StockApi.Post("ChangedOutStoragStatus", new { Id = 999999, Statue = 7 })["Code"]);
            var read = StockApi.Ok(StockApi.Get("GetOutStorageOrderById?id=" + (int)order["Id"]));
            Assert.True((bool)read["IsInput"]);
            Assert.Equal(7, (int)read["Statue"]);

            // a return in progress is a relation, a stored one is not
            Assert.False((bool)StockApi.Ok(StockApi.Get("HaveRelationInStorage?outStorageId=" + (int)order["Id"])));
            StockApi.InRow("厂家", 4, type: 1, outStorageId: (int)order["Id"]);
            // After a return row with status 4 the answer is still false; only the status 2 row
            // added next makes it true.
            Assert.False((bool)StockApi.Ok(StockApi.Get("HaveRelationInStorage?outStorageId=" + (int)order["Id"])));
            StockApi.InRow("厂家", 2, type: 1, outStorageId: (int)order["Id"]);
            Assert.True((bool)StockApi.Ok(StockApi.Get("HaveRelationInStorage?outStorageId=" + (int)order["Id"])));

            // an order is taken by a contract change when another order points to it
            Assert.False((bool)StockApi.Ok(StockApi.Get("IsHaveOutStorageOfContract?no=" + (string)order["No"])));
            // A later order is linked by setting its OutStorageId to this order's id straight in
            // the database.
            var later = StockApi.OutRow("厂家", 0);
            using (var db = TestServer.Db())
            {
                db.DeviceOutStorages.Single(s => s.Id == later.Id).OutStorageId = (int)order["Id"];
                db.SaveChanges();
            }
            Assert.True((bool)StockApi.Ok(StockApi.Get("IsHaveOutStorageOfContract?no=" + (string)order["No"])));
        }
    
        [Fact]
        public void TheOutQueriesSelectByDateTypeFilterAndStatus()
        {
            // A random applicant id between 900000 and 998998 keeps other tests' rows out of the
            // applicant-filtered date queries.
            int applicant = 900000 + new Random().Next(99999);
            string factory = StockApi.Unique("厂家");
            // Four orders in statuses 1, 2, 4 and 0, the second a loan; the renewal row with
            // status 1 on the loan matters to the loan query below.
            var plain = StockApi.OutRow(factory, 1, applicatUserId: applicant);
            var loan = StockApi.OutRow(factory, 2, type: 1, applicatUserId: applicant);
            var taken = StockApi.OutRow(factory, 4, applicatUserId: applicant);
            var draft = StockApi.OutRow(factory, 0, applicatUserId: applicant);
            TestServer.Add(new DeviceOutStorageRenew { Id = Guid.NewGuid().ToString(), OutStorageId = loan.Id, Status = 1 });
            using (var db = TestServer.Db())
            {
                foreach (var row in db.DeviceOutStorages.Where(s => s.FctoryName == factory))
                {
                    // All four orders get one fixed creation date inside the range queried below,
                    // so only the date range and applicant decide the result.
                    row.CreatDate = new DateTime(2005, 5, 1);
                }
                db.SaveChanges();
            }

            var byDate = StockApi.Get("GetOutStorageOrdersOfCreatDateByPage?pageIndex=1&pageSize=10&startTime=2005-01-01&endTime=2005-12-31&applicatId=" + applicant);
            Assert.Equal(new[] { plain.Id, loan.Id, taken.Id, draft.Id }, Ids(StockApi.Ok(byDate)));
            // the second page holds the two oldest orders
            Assert.Equal(new[] { plain.Id, loan.Id }, Ids(StockApi.Ok(StockApi.Get("GetOutStorageOrdersOfCreatDateByPage?pageIndex=2&pageSize=2&startTime=2005-01-01&endTime=2005-12-31&applicatId=" + applicant))));
            // A range of a later year holds none of these rows and returns an empty list.
            Assert.Empty(StockApi.Ok(StockApi.Get("GetOutStorageOrdersOfCreatDateByPage?pageIndex=1&pageSize=10&startTime=2006-01-01&endTime=2006-12-31&applicatId=" + applicant)));

            // Status -1 lists every status but leaves out the loan, so this query returns only
            // plain orders; status 4 narrows it to the taken order.
            Assert.Equal(new[] { plain.Id, taken.Id, draft.Id }, Ids(StockApi.Ok(StockApi.Query("QueryOutStorageOrdersByPage", new { FactoryName = factory, Statue = -1 }))));
            Assert.Equal(new[] { taken.Id }, Ids(StockApi.Ok(StockApi.Query("QueryOutStorageOrdersByPage", new { FactoryName = factory, Statue = 4 }))));
            // the renewed loan comes before a draft loan
            var draftLoan = StockApi.OutRow(factory, 0, type: 1);
            // No sorting here because the order is under test: the renewed loan's id must come
            // before the draft loan's.
            Assert.Equal(new[] { loan.Id, draftLoan.Id }, StockApi.Ok(StockApi.Query("QueryBorrowNum", new { FactoryName = factory, Statue = -1 })).Select(o => (int)o["Id"]));

            // the approver's and the storeman's lists start at the submitted orders
            Assert.Equal(new[] { plain.Id, loan.Id, taken.Id }, Ids(StockApi.Ok(StockApi.Query("QueryAllOutStarageByStatus", new { FactoryName = factory, Statue = -1 }))));
            Assert.Equal(new[] { loan.Id, taken.Id }, Ids(StockApi.Ok(StockApi.Query("QueryOutStorageByStatusOfStore", new { FactoryName = factory, Statue = -1 }, excluded: new[] { 1 }))));

            // Only checks that an empty keyword still answers success.
            StockApi.Ok(StockApi.Get("GetOutStorageOrdersByPage?pageIndex=1&pageSize=10&keyWord="));
        }

        [Fact]
        public void OutPagesRunOnFromTheSubmittedOrdersIntoTheOthers()
        {
            string factory = StockApi.Unique("厂家");
            // Newest first: three submitted orders, then four drafts.
            var drafts = Enumerable.Range(0, 4).Select(i => StockApi.OutRow(factory, 0).Id).Reverse().ToArray();
            var submitted = Enumerable.Range(0, 3).Select(i => StockApi.OutRow(factory, 1).Id).Reverse().ToArray();
            // Four pages of two hold eight slots for seven orders; page 2 mixes the last submitted
            // order with the newest draft, showing the paging runs across the status boundary.
            var listed = Enumerable.Range(1, 4).SelectMany(page => StockApi.Ok(StockApi.Query("QueryOutStorageOrdersByPage", new { FactoryName = factory, Statue = -1 }, page, 2)).Select(o => (int)o["Id"])).ToArray();
            Assert.Equal(submitted.Concat(drafts), listed);
        }

        [Fact]
        public void LoansAreListedByReturnStateAndRightsAndOverdueOnesAreFlagged()
        {
            // The notify setting is written and read back as the string "2", and the overdue loan
            // below later reports Notify 2.
            Assert.True((bool)StockApi.Ok(StockApi.Get("SetNotifyDays?days=2")));
            Assert.Equal("2", (string)StockApi.Ok(StockApi.Get("GetNotifyDays")));

            string key = StockApi.Unique("JL");
            var clerk = StockApi.Staff(StockApi.Unique("员工"));
            // The keeper, created with position 7, sees every matching loan, while the clerk sees
            // only the loans he applied for.
            var keeper = StockApi.Staff(StockApi.Unique("库管"), position: 7);
            // Four rows share the unique key prefix: an approved loan, a returned loan, a draft
            // loan and an approved plain order that no loan query may return.
            var open = StockApi.OutRow("厂家", 2, type: 1, no: key + "-1");
            var returned = StockApi.OutRow("厂家", 4, type: 1, no: key + "-2");
            var draft = StockApi.OutRow("厂家", 0, type: 1, applicatUserId: clerk.Id, no: key + "-3");
            StockApi.OutRow("厂家", 2, type: 0, no: key + "-4");
            using (var db = TestServer.Db())
            {
                // The open loan's approval is moved 30 days back so it counts as overdue, and the
                // returned loan gets return status 2.
                db.DeviceOutStorages.Single(s => s.Id == open.Id).ApprovalDate = DateTime.Now.AddDays(-30);
                db.DeviceOutStorages.Single(s => s.Id == returned.Id).RetrunStatus = 2;
                db.SaveChanges();
            }

            // Key and keyword both carry the unique prefix so the loan queries see only this
            // test's rows; the staff id goes last.
            string query = "?pageIndex=1&pageSize=10&key=" + key + "&keyWord=" + key + "&staffId=";
            var unreturned = StockApi.Ok(StockApi.Get("GetBorrowOrderInfos" + query + keeper.Id));
            // The unreturned list holds only the open loan: the returned one has return status 2,
            // the draft is not yet approved and the plain order is not a loan.
            Assert.Equal(new[] { open.Id }, Ids(unreturned));
            Assert.Equal(2, (int)unreturned.Single()["Notify"]);
            // The full list holds both approved loans, the overdue list only the open one, and the
            // history list only the returned one.
            Assert.Equal(new[] { open.Id, returned.Id }, Ids(StockApi.Ok(StockApi.Get("GetAllBorrowOrderInfos" + query + keeper.Id))));
            Assert.Equal(new[] { open.Id }, Ids(StockApi.Ok(StockApi.Get("GetOldeBorrowOrderInfos" + query + keeper.Id))));
            Assert.Equal(new[] { returned.Id }, Ids(StockApi.Ok(StockApi.Get("GetHistoryBorrowOrderInfos" + query + keeper.Id))));
            // a clerk sees only his own loans
            Assert.Equal(new[] { draft.Id }, Ids(StockApi.Ok(StockApi.Get("GetBorrowOrderInfos" + query + clerk.Id))));
        }

        [Fact]
        public void ProjectTaskNumbersComeFromOrdersTakenOut()
        {
            string no = StockApi.Unique("SC");
            // Statuses 4 and 7 both get the suffix -4, while 1 and 5 get -1 and -5, so the single
            // -4 result shows that only statuses 4 and 7 count and duplicate numbers appear once.
            foreach (var statue in new[] { 4, 7, 1, 5 })
            {
                var row = StockApi.OutRow("厂家", statue);
                using (var db = TestServer.Db())
                {
                    db.DeviceOutStorages.Single(s => s.Id == row.Id).ProductionNo = no + "-" + (statue == 7 ? 4 : statue);
                    db.SaveChanges();
                }
            }
            var numbers = StockApi.Ok(StockApi.Get("GetProjectTaskNos")).Select(t => (string)t).Where(t => t.StartsWith(no)).ToList();
            Assert.Equal(new[] { no + "-4" }, numbers);
        }

        [Fact]
        public void StockExtendsAreAddedChangedAndListedByMaterial()
        {
            var device = StockApi.Device();
            var storeman = StockApi.Staff(StockApi.Unique("库管"));
            // An in order in status 4 with one material line; its storeman and purchaser are set
            // directly so the extend listing can show them.
            var order = StockApi.InRow("厂家", 4, materials: new InMaterialInfo { DeviceId = device.Id, DeviceNo = device.No });
            using (var db = TestServer.Db())
            {
                var row = db.DeviceInStorages.Single(s => s.Id == order.Id);
                row.StockPersonId = storeman.Id;
                row.PurchaseName = "采购员";
                db.SaveChanges();
            }
            int materialId = order.InMaterialInfoes[0].Id;
            var extend = new JObject { ["DeviceId"] = device.Id, ["InStorageId"] = order.Id, ["InMaterialInfoId"] = materialId, ["DeviceCode"] = "SN-1", ["Price"] = 9.5m, ["IsScrap"] = false };
            // Adding an extend answers a positive id.
            Assert.True((int)StockApi.Ok(StockApi.Post("AddDeviceStockExtend", extend)) > 0);

            var listed = StockApi.Ok(StockApi.Get("GetResDeviceStockExtendByInMaterialInfoId?inMaterialInfoId=" + materialId)).Single();
            Assert.Equal("SN-1", (string)listed["DeviceCode"]);
            // The listed extend carries the storeman's name as KuguanName and the purchaser from
            // its in order.
            Assert.Equal(storeman.Name, (string)listed["KuguanName"]);
            Assert.Equal("采购员", (string)listed["PurchaseName"]);

            listed["IsScrap"] = true;
            listed["Price"] = 7m;
            // Modifying the listed extend stores the scrap flag and the new price.
            StockApi.Ok(StockApi.Post("ModifyDeviceStockExtend", listed));
            var changed = StockApi.Ok(StockApi.Get("GetResDeviceStockExtendByInMaterialInfoId?inMaterialInfoId=" + materialId)).Single();
            Assert.True((bool)changed["IsScrap"]);
            Assert.Equal(7m, (decimal)changed["Price"]);

            listed["Id"] = 999999;
            // An extend with a missing id is refused with code 100000003.
            Assert.Equal(100000003, (int)StockApi.Post("ModifyDeviceStockExtend", listed)["Code"]);
        }

        [Fact]
        public void AddAndModifyOfAStockExtendAnswerItsId()
        {
            // The material line has no device set, so the extend is stored without a DeviceId.
            var order = StockApi.InRow("厂家", 4, materials: new InMaterialInfo());
            StockApi.InRow("厂家", 4);
            var extend = new JObject { ["InStorageId"] = order.Id, ["InMaterialInfoId"] = order.InMaterialInfoes[0].Id, ["DeviceCode"] = "SN-2" };
            int id = (int)StockApi.Ok(StockApi.Post("AddDeviceStockExtend", extend));
            var listed = StockApi.Ok(StockApi.Get("GetResDeviceStockExtendByInMaterialInfoId?inMaterialInfoId=" + order.InMaterialInfoes[0].Id)).Single();
            Assert.Equal(id, (int)listed["Id"]);
            listed["DeviceCode"] = "SN-3";
            // Modify answers the same id that add returned and the listing showed.
            Assert.Equal(id, (int)StockApi.Ok(StockApi.Post("ModifyDeviceStockExtend", listed)));
        }

        [Fact]
        public void ALoanRenewalIsSubmittedAndThenRefusedOrConfirmed()
        {
            var loan = StockApi.OutRow("厂家", 4, type: 1);
            var applicant = StockApi.Staff(StockApi.Unique("借用人"));
            var approver = StockApi.Staff(StockApi.Unique("审批人"));
            var newDate = DateTime.Today.AddDays(20);
            // Submitting a renewal answers its string id, and the pending renewal starts in the
            // Checking status with the applicant's name.
            string first = (string)StockApi.Ok(StockApi.Post("SubmitOutStorageRenewInfo", new { OutStorageId = loan.Id, AplicatStaffId = applicant.Id, Reason = "项目延期", NewReturnDate = newDate }));

            var pending = StockApi.Ok(StockApi.Get("GetApproveOutStorageRenewInfoByOutStorageId?outStorageId=" + loan.Id));
            Assert.Equal(first, (string)pending["Id"]);
            Assert.Equal((int)StatueType.Checking, (int)pending["Status"]);
            Assert.Equal(applicant.Name, (string)pending["AplicatStaffName"]);

            pending["Status"] = (int)StatueType.ApproveNotPass;
            pending["RebackReason"] = "不同意";
            pending["ApproveStaffId"] = approver.Id;
            // Refusing with ApproveNotPass and a reason leaves nothing pending, so the pending
            // query then answers with code 100000003.
            StockApi.Ok(StockApi.Post("ApproveOutStorageRenewInfo", pending));
            Assert.Equal(100000003, (int)StockApi.Get("GetApproveOutStorageRenewInfoByOutStorageId?outStorageId=" + loan.Id)["Code"]);

            string second = (string)StockApi.Ok(StockApi.Post("SubmitOutStorageRenewInfo", new { OutStorageId = loan.Id, AplicatStaffId = applicant.Id, Reason = "再申请", NewReturnDate = newDate }));
            // A second request confirmed with SureSuccess moves the loan's return date to the
            // requested new date.
            StockApi.Ok(StockApi.Post("ApproveOutStorageRenewInfo", new { Id = second, OutStorageId = loan.Id, Status = (int)StatueType.SureSuccess, SuerRemark = "已确认", NewReturnDate = newDate }));
            Assert.Equal(newDate, (DateTime)StockApi.Ok(StockApi.Get("GetOutStorageOrderById?id=" + loan.Id))["RebackDate"]);

            var history = StockApi.Ok(StockApi.Get("GetOutStorageRenewInfoByOutStorageId?outStorageId=" + loan.Id));
            // The history keeps both requests: the refused one with its reason, the confirmed one
            // with SureSuccess.
            Assert.Equal("不同意", (string)history.Single(r => (string)r["Id"] == first)["RebackReason"]);
            Assert.Equal((int)StatueType.SureSuccess, (int)history.Single(r => (string)r["Id"] == second)["Status"]);
            // Approving a renewal id that does not exist answers with code 100000003.
            Assert.Equal(100000003, (int)StockApi.Post("ApproveOutStorageRenewInfo", new { Id = "无此记录", Status = (int)StatueType.SureSuccess })["Code"]);
        }

        [Fact]
        public void AConfirmedRenewalKeepsItsReturnDates()
        {
            var loan = StockApi.OutRow("厂家", 4, type: 1);
            var oldDate = DateTime.Today.AddDays(5);
            var newDate = DateTime.Today.AddDays(20);
            // The old return date is given on submit, and confirming with only the new date must
            // leave the stored old date unchanged.
            string id = (string)StockApi.Ok(StockApi.Post("SubmitOutStorageRenewInfo", new { OutStorageId = loan.Id, Reason = "项目延期", OldReturnDate = oldDate, NewReturnDate = newDate }));
            StockApi.Ok(StockApi.Post("ApproveOutStorageRenewInfo", new { Id = id, OutStorageId = loan.Id, Status = (int)StatueType.SureSuccess, NewReturnDate = newDate }));

            var renewal = StockApi.Ok(StockApi.Get("GetOutStorageRenewInfoByOutStorageId?outStorageId=" + loan.Id)).Single();
            Assert.Equal(oldDate, (DateTime)renewal["OldReturnDate"]);
            Assert.Equal(newDate, (DateTime)renewal["NewReturnDate"]);
        }
}
}
