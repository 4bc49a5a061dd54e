/*
 * Tests the api/Statistics routes against rows each test inserts itself. Device adds a device with
 * its own type, In and Out each add one slip with one material line, and Rows asserts success and
 * returns the Data array. Each test puts its own tag (H7A, H7B and so on) into numbers and
 * keywords, so filters in the shared database match only that test's rows. Together the tests pin
 * down which slips count (state, type and date window) and how lines are summed per contract,
 * project, production number or description. They also cover how repairs split by warranty.
 */
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// Suffix appended to every route call so that it carries the signed-in token.
        /// </summary>
        private static string T
        {
            get { return "&token=" + TestServer.Token; }
        }

        /// <summary>
        /// Fails the test with the answer's Message when IsSuccess is false, so a refused call
        /// shows its reason.
        /// </summary>
        private static JArray Rows(JObject answer)
        {
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            return (JArray)answer["Data"];
        }

        private static DeviceInfo Device(string tag)
        {
            var type = TestServer.Add(new DeviceType { TypeName = "类型" + tag });
            // Reloads Session.Instance.AllDeviceTypes from the database so the session list
            // includes the type just added.
            Session.Instance.AllDeviceTypes = TestServer.Db().DeviceTypes.ToList();
            return TestServer.Add(new DeviceInfo { Model = "M-" + tag, Name = "物料" + tag, No = "NO-" + tag, TypeId = type.Id });
        }

        /// <summary>
        /// The slip is applied one day before its operation time and gets the contract number HT-
        /// plus the slip number, so RK-H7A-1 reports OrderNo HT-RK-H7A-1.
        /// </summary>
        private static DeviceInStorage In(string no, int deviceId, int statue, int type, DateTime time, int num, int? qualified, int? applicant = null)
        {
            var slip = TestServer.Add(new DeviceInStorage { No = no, Statue = statue, Type = type, DateTime = time, ApplicatDate = time.AddDays(-1), ApplicatUserId = applicant, ContractNo = "HT-" + no });
            TestServer.Add(new InMaterialInfo { InStorageId = slip.Id, DeviceId = deviceId, Num = num, QualifiedNum = qualified });
            return slip;
        }

        /// <summary>
        /// Builds one out-slip with one line; ProjectName and CustomerName are a fixed prefix plus
        /// the project or customer id when given, and null otherwise.
        /// </summary>
        private static DeviceOutStorage Out(string no, int deviceId, int statue, int type, DateTime time, int num, string contract = null, string project = null, string production = null, int? customerId = null, string describe = null, int? applicant = null, int? approver = null)
        {
            var slip = TestServer.Add(new DeviceOutStorage
            {
                No = no, Statue = statue, Type = type, DateTime = time, ApplicatDate = time.AddDays(-1), ApplicatUserId = applicant, ApprovalPersonId = approver,
                ContractNo = contract, ProjectNo = project, ProjectName = project == null ? null : "项目" + project, ProductionNo = production
            });
            TestServer.Add(new OutMaterial { OutStorageId = slip.Id, DeviceId = deviceId, Num = num, CustomerId = customerId, CustomerName = customerId == null ? null : "客户" + customerId, Describe = describe });
            return slip;
        }

        [Fact]
        public void DeviceMovementsCountFormalSlipsInsideTheWindow()
        {
            var dev = Device("H7A");
            // This stock of 7 is the StorNum expected in the device row.
            TestServer.Add(new DeviceStock { DeviceId = dev.Id, Num = 7 });
            var staff = TestServer.Add(new StaffInfo { Name = "申请人H7A", No = "H7A" });
            // Of these seven slips, only the first two in-slips and the first out-slip are
            // expected to count. The excluded slips carry large numbers, so any leak into the
            // totals would show.
            In("RK-H7A-1", dev.Id, 4, 0, new DateTime(2021, 5, 10), 10, 8, staff.Id);
            In("RK-H7A-2", dev.Id, 7, 0, new DateTime(2021, 5, 11), 2, null);
            In("RK-H7A-3", dev.Id, 5, 0, new DateTime(2021, 5, 11), 100, null);   // 状态5不算
            In("RK-H7A-4", dev.Id, 4, 1, new DateTime(2021, 5, 11), 100, null);   // 类型1不算
            In("RK-H7A-5", dev.Id, 4, 0, new DateTime(2021, 6, 2), 100, null);    // 区间外
            // OutNum 3 comes from this state-6 slip alone, because the state-3 slip below is left
            // out.
            Out("CK-H7A-1", dev.Id, 6, 0, new DateTime(2021, 5, 12), 3, "HT-H7A", "P-H7A", applicant: staff.Id);
            Out("CK-H7A-2", dev.Id, 3, 0, new DateTime(2021, 5, 12), 50);         // 未出库不算
            // The window ends on 2021-06-01, so the slip dated 2021-06-02 falls outside it.
            const string window = "&startTime=2021-05-01&endTime=2021-06-01";

            // The keyword M-H7A matches the device model, so exactly one row comes back.
            var byTime = TestServer.Get("api/Statistics/GetDeviceStatisticByTime?pageIndex=1&pageSize=10&keyword=M-H7A" + window + T);
            var row = Rows(byTime).Single();
            Assert.Equal(1, (int)byTime["TotalCount"]);
            // Comparing object arrays checks DeviceId, type name, stock, in and out numbers in one
            // assert.
            Assert.Equal(new object[] { dev.Id, "类型H7A", 7, 10, 3 }, new object[] { (int)row["DeviceId"], (string)row["DeviceType"], (int)row["StorNum"], (int)row["InNum"], (int)row["OutNum"] });

            // A pageSize of 1 splits the two counted in-slips over two pages, while TotalCount
            // still reports 2.
            var ins = TestServer.Get("api/Statistics/DeviceInStorageHistory?pageIndex=1&pageSize=1&deviceId=" + dev.Id + window + T);
            Assert.Equal(2, (int)ins["TotalCount"]);
            row = Rows(ins).Single();   // 按操作时间倒序，第一页是最新的一单
            Assert.Equal("RK-H7A-2", (string)row["StoragerNo"]);
            row = Rows(TestServer.Get("api/Statistics/DeviceInStorageHistory?pageIndex=2&pageSize=1&deviceId=" + dev.Id + window + T)).Single();
            // Num is 8, the QualifiedNum rather than the line's Num of 10, and PersonName is the
            // applicant's staff name.
            Assert.Equal(new object[] { "RK-H7A-1", 8, "申请人H7A", "HT-RK-H7A-1" }, new object[] { (string)row["StoragerNo"], (int)row["Num"], (string)row["PersonName"], (string)row["OrderNo"] });

            var outs = TestServer.Get("api/Statistics/DeviceOutStorageHistory?pageIndex=1&pageSize=10&deviceId=" + dev.Id + window + T);
            row = Rows(outs).Single();
            // ProjectName is the slip's own ProjectName, which Out built from the prefix and
            // P-H7A.
            Assert.Equal(new object[] { "CK-H7A-1", 3, "申请人H7A", "HT-H7A", "项目P-H7A" }, new object[] { (string)row["StoragerNo"], (int)row["Num"], (string)row["PersonName"], (string)row["OrderNo"], (string)row["ProjectName"] });
        }

        [Fact]
        public void AnInStorageLineWithoutDeviceIdMatchesByNumber()
        {
            var dev = Device("H7B");
            var slip = TestServer.Add(new DeviceInStorage { No = "RK-H7B", Statue = 4, Type = 0, DateTime = new DateTime(2021, 5, 10), ApplicatDate = new DateTime(2021, 5, 9) });
            // The line has DeviceId 0 and only DeviceNo set, yet the history for dev.Id finds it,
            // so lines are expected to match by device number as well.
            TestServer.Add(new InMaterialInfo { InStorageId = slip.Id, DeviceId = 0, DeviceNo = dev.No, Num = 4 });

            var row = Rows(TestServer.Get("api/Statistics/DeviceInStorageHistory?pageIndex=1&pageSize=10&startTime=2021-05-01&endTime=2021-06-01&deviceId=" + dev.Id + T)).Single();
            Assert.Equal(4, (int)row["Num"]);
        }

        [Fact]
        public void AllOrdersGiveOneNotConcludedDate()
        {
            // A 1900-01-01 concluding date is expected back as DateTime.MinValue, while a real
            // date is returned unchanged.
            TestServer.Add(new ContractInfo { No = "HT-H7C-1", Name = "合同H7C", Concludingdate = new DateTime(1900, 1, 1) });
            TestServer.Add(new ContractInfo { No = "HT-H7C-2", Name = "合同H7C", Concludingdate = new DateTime(2021, 3, 4) });

            // x=1 only gives the query a first parameter so that T's & can follow; rows are then
            // narrowed to this test's contract name.
            var rows = Rows(TestServer.Get("api/Statistics/GetAllOrders?x=1" + T)).Where(r => (string)r["Name"] == "合同H7C").ToList();
            Assert.Equal(DateTime.MinValue, (DateTime)rows.Single(r => (string)r["No"] == "HT-H7C-1")["Concludingdate"]);
            Assert.Equal(new DateTime(2021, 3, 4), (DateTime)rows.Single(r => (string)r["No"] == "HT-H7C-2")["Concludingdate"]);
        }

        [Fact]
        public void DevicesSentOutAddUpPerContractProjectAndProduction()
        {
            var dev = Device("H7D");
            var day = new DateTime(2021, 5, 12);
            // Counted slips are states 4, 7 and 6. HT-H7D/P-H7D/SC-H7D gets 3 + 2 = 5 from the
            // first two slips, and the second contract gets 5 from the third slip.
            Out("CK-H7D-1", dev.Id, 4, 0, day, 3, "HT-H7D", "P-H7D", "SC-H7D", 1, "D1");
            Out("CK-H7D-2", dev.Id, 7, 0, day, 2, "HT-H7D", "P-H7D", "SC-H7D", 2, "D1");
            Out("CK-H7D-3", dev.Id, 6, 0, day, 5, "HT-H7D2", "P-H7D2", "SC-H7D2", 1, "D2");
            Out("CK-H7D-4", dev.Id, 5, 0, day, 90, "HT-H7D", "P-H7D", "SC-H7D", 1, "D1");   // 状态5不算
            Out("CK-H7D-5", dev.Id, 4, 1, day, 90, "HT-H7D", "P-H7D", "SC-H7D", 1, "D1");   // 类型1不算

            var both = TestServer.Get("api/Statistics/GetOrderAndProjectOfDeviceStatistic?pageIndex=1&pageSize=10&deviceId=" + dev.Id + T);
            Assert.Equal(2, (int)both["TotalCount"]);
            // Rows are expected in order-number order, each one summing its slips' Num.
            Assert.Equal(new[] { "HT-H7D:5", "HT-H7D2:5" }, Rows(both).Select(r => r["OrderNo"] + ":" + r["Num"]));

            // The keyword P-H7D also matches P-H7D2, so both projects come back.
            var project = TestServer.Get("api/Statistics/GetOutDeviceStatisticByProject?pageIndex=1&pageSize=10&keyword=P-H7D" + T);
            Assert.Equal(new[] { "P-H7D:5", "P-H7D2:5" }, Rows(project).Select(r => r["ProjectNo"] + ":" + r["Num"]));
            Assert.Equal(dev.Id, (int)Rows(project)[0]["DeviceId"]);

            // With customerId=0 both customers appear, one row each: customer 1 has 3 and customer
            // 2 has 2 on HT-H7D.
            var contract = TestServer.Get("api/Statistics/GetOutDeviceStatisticByOrderNo?pageIndex=1&pageSize=10&contractNo=HT-H7D&customerId=0" + T);
            Assert.Equal(new[] { "1:3", "2:2" }, Rows(contract).Select(r => r["CustomerId"] + ":" + r["Num"]).OrderBy(s => s));
            contract = TestServer.Get("api/Statistics/GetOutDeviceStatisticByOrderNo?pageIndex=1&pageSize=10&contractNo=HT-H7D&customerId=2" + T);
            Assert.Equal("客户2", (string)Rows(contract).Single()["CustomerName"]);

            // Only one row with 5 comes back, so the slip on SC-H7D2 is not included for SC-H7D.
            var production = TestServer.Get("api/Statistics/GetOutDebicesStatisticByProductionNo?pageIndex=1&pageSize=10&productionNo=SC-H7D" + T);
            var row = Rows(production).Single();
            Assert.Equal(new object[] { 5, "项目P-H7D", "M-H7D" }, new object[] { (int)row["Num"], (string)row["ProjectName"], (string)row["Model"] });
        }

        [Fact]
        public void DevicesSentOutPerProductionAnswerTheirPage()
        {
            var day = new DateTime(2021, 5, 12);
            Out("CK-H7G-1", Device("H7G1").Id, 4, 0, day, 1, production: "SC-H7G");
            Out("CK-H7G-2", Device("H7G2").Id, 4, 0, day, 1, production: "SC-H7G");

            // Two devices on one production number give two rows, and page 2 of size 1 should echo
            // PageIndex 2 and PageSize 1 with TotalCount 2.
            var page = TestServer.Get("api/Statistics/GetOutDebicesStatisticByProductionNo?pageIndex=2&pageSize=1&productionNo=SC-H7G" + T);
            Assert.Equal(new[] { 2, 1, 2 }, new[] { (int)page["PageIndex"], (int)page["PageSize"], (int)page["TotalCount"] });
        }

        [Fact]
        public void OneDeviceSentOutListsItsSlipsPerProjectContractAndProduction()
        {
            var dev = Device("H7E");
            var applicant = TestServer.Add(new StaffInfo { Name = "申请人H7E", No = "H7E1" });
            var approver = TestServer.Add(new StaffInfo { Name = "审批人H7E", No = "H7E2" });
            var day = new DateTime(2021, 5, 12);
            var first = Out("CK-H7E-1", dev.Id, 4, 0, day, 3, "HT-H7E", "P-H7E", "SC-H7E", 1, "D1", applicant.Id, approver.Id);
            // A second line on the first slip, with description D2 and 4 units, so that slip holds
            // 3 + 4 = 7.
            TestServer.Add(new OutMaterial { OutStorageId = first.Id, DeviceId = dev.Id, Num = 4, CustomerId = 1, Describe = "D2" });
            Out("CK-H7E-2", dev.Id, 6, 0, day.AddDays(1), 2, "HT-H7E", "P-H7E", "SC-H7E", 2, "D1");
            // This slip points back to the first through OutStorageId and is expected as
            // OutStorageNo and OutStorageId on CK-H7E-1's row.
            var back = TestServer.Add(new DeviceOutStorage { No = "GH-H7E", OutStorageId = first.Id });

            // 按项目：出库物料描述相同的合计
            var byType = Rows(TestServer.Get("api/Statistics/GetOutDeviceStatisticsGoupByType?deviceId=" + dev.Id + "&projectNo=P-H7E" + T));
            // D1 sums 3 from CK-H7E-1 and 2 from CK-H7E-2, and D2 has only the added 4.
            Assert.Equal(new[] { "D1:5", "D2:4" }, byType.Select(r => r["OrderNo"] + ":" + r["Num"]).OrderBy(s => s));
            var d2 = byType.Single(r => (string)r["OrderNo"] == "D2");
            // Person names are expected from the staff rows found by applicant and approver id.
            Assert.Equal(new object[] { "申请人H7E", "审批人H7E", "CK-H7E-1" }, new object[] { (string)d2["PersonName"], (string)d2["ApprovalPersonName"], (string)d2["StoragerNo"] });

            // 按合同：出库单相同的合计，带出关联单
            var byContract = Rows(TestServer.Get("api/Statistics/GetHistoryOutDeviceStatisticsGoupByType?deviceId=" + dev.Id + "&contractNo=HT-H7E&customerId=0" + T));
            // CK-H7E-1 adds up both of its lines, 3 + 4 = 7.
            Assert.Equal(new[] { "CK-H7E-1:7", "CK-H7E-2:2" }, byContract.Select(r => r["StoragerNo"] + ":" + r["Num"]).OrderBy(s => s));
            Assert.Equal("GH-H7E", (string)byContract.Single(r => (string)r["StoragerNo"] == "CK-H7E-1")["OutStorageNo"]);
            Assert.Equal(back.Id, (int)byContract.Single(r => (string)r["StoragerNo"] == "CK-H7E-1")["OutStorageId"]);
            // customerId=2 leaves only CK-H7E-2, whose line belongs to customer 2.
            byContract = Rows(TestServer.Get("api/Statistics/GetHistoryOutDeviceStatisticsGoupByType?deviceId=" + dev.Id + "&contractNo=HT-H7E&customerId=2" + T));
            Assert.Equal("CK-H7E-2", (string)byContract.Single()["StoragerNo"]);

            // 按生产单：同一出库单的合计
            var byProduction = Rows(TestServer.Get("api/Statistics/GetOutDeviceStatisticsGoupByProductionNo?deviceId=" + dev.Id + "&productionNo=SC-H7E" + T));
            Assert.Equal(new[] { "CK-H7E-1:7", "CK-H7E-2:2" }, byProduction.Select(r => r["StoragerNo"] + ":" + r["Num"]).OrderBy(s => s));
        }

        [Fact]
        public void RepairsSplitIntoWarrantyAndNot()
        {
            // Warranty runs from CheckDate. For SN-H7F-1, checked 2020-01-01, a repair on
            // 2021-12-30 is 729 days later and counts as warranty, while 2022-03-01 is 790 days
            // later and does not. Warranty repairs therefore number 2 and the rest number 3.
            var project = TestServer.Add(new ProjectManagement { ProjectName = "项目H7F", ProjectNo = "P-H7F" });
            var system = TestServer.Add(new SystemInfo { Name = "产品H7F", No = "CP-H7F", Model = "XH-H7F" });
            TestServer.Add(new ProductionSystemRecode { No = "SN-H7F-1", CheckDate = new DateTime(2020, 1, 1) });
            TestServer.Add(new ProductionSystemRecode { No = "SN-H7F-2", CheckDate = new DateTime(2015, 1, 1) });
            Action<string, DateTime> repair = (serial, date) => TestServer.Add(new RepairOrder { ProjectId = project.Id, PlatformSystemId = system.Id, SerialNo = serial, SubmitDate = date, Description = "故障" + serial });
            repair("SN-H7F-1", new DateTime(2021, 3, 1));   // 质保期内
            repair("SN-H7F-1", new DateTime(2021, 12, 30)); // 质保期内（731天以内）
            repair("SN-H7F-1", new DateTime(2022, 3, 1));   // 超过两年
            repair("SN-H7F-2", new DateTime(2021, 4, 1));   // 超过两年
            repair("SN-H7F-3", new DateTime(2022, 4, 1));   // 无出厂记录：出厂前问题
            string ids = "projectId=" + project.Id + "&systemId=" + system.Id;
            string all = "&startDateTime=2021-01-01&enDateTime=2022-12-31";

            // get joins action, isWarranty and the token, so each action string passed in ends
            // with ? or &.
            Func<string, bool, JArray> get = (action, warranty) => Rows(TestServer.Get("api/Statistics/" + action + "isWarranty=" + warranty + T));
            Assert.Equal(2, (int)get("GetRepairOrderStaticByProjectId?projectId=" + project.Id + all + "&", true).Single()["num"]);
            Assert.Equal(3, (int)get("GetRepairOrderStaticByProjectId?projectId=" + project.Id + all + "&", false).Single()["num"]);
            Assert.Equal("P-H7F", (string)get("GetRepairOrderStaticByProjectId?projectId=" + project.Id + all + "&", false).Single()["ProjectNo"]);

            var bySystem = get("GetRepairOrderStaticBySystemId?" + ids + all + "&", true).Single();
            Assert.Equal(new object[] { 2, "CP-H7F", "XH-H7F" }, new object[] { (int)bySystem["num"], (string)bySystem["SystemNo"], (string)bySystem["SystemModel"] });
            Assert.Equal(3, (int)get("GetRepairOrderStaticBySystemId?" + ids + all + "&", false).Single()["num"]);
            // 日期区间两端都包含
            Assert.Equal(1, (int)get("GetRepairOrderStaticBySystemId?" + ids + "&startDateTime=2021-03-01&enDateTime=2021-03-01&", true).Single()["num"]);

            var bySerial = get("GetRepairOrderStaticBySystemRecode?" + ids + all + "&keyword=SN-H7F&", false);
            Assert.Equal(new[] { "SN-H7F-1:1", "SN-H7F-2:1", "SN-H7F-3:1" }, bySerial.Select(r => r["SerialNo"] + ":" + r["num"]).OrderBy(s => s));
            // The keyword F-2 matches inside the serial, so only SN-H7F-2 is found.
            Assert.Equal("SN-H7F-2", (string)get("GetRepairOrderStaticBySystemRecode?" + ids + all + "&keyword=F-2&", false).Single()["SerialNo"]);

            // No date range is given here; non-warranty repairs group by submit year, with 2021
            // holding SN-H7F-2's repair and 2022 holding those of SN-H7F-1 and SN-H7F-3.
            var byYear = get("GetRepairOrderStaticBySystemRecodeOfYears?" + ids + "&", false);
            Assert.Equal(new[] { "2021:1", "2022:2" }, byYear.Select(r => ((DateTime)r["SubDateTime"]).Year + ":" + r["num"]));
            Assert.Equal("2021:2", get("GetRepairOrderStaticBySystemRecodeOfYears?" + ids + "&", true).Select(r => ((DateTime)r["SubDateTime"]).Year + ":" + r["num"]).Single());
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // Statistics routes refuse an unknown token with the same code as the device route.
            Assert.Equal(100000005, (int)TestServer.Get("api/Statistics/GetAllOrders?token=unknown")["Code"]);
        }
    }
}
