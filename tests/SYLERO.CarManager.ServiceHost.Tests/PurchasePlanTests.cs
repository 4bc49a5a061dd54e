/*
 * Integration tests for the api/PurchasePlan routes, run through TestServer. They cover plan
 * numbering, device edits, status changes, deletion rights, paged and filtered queries, the
 * purchased-device scope setting, and device states. Post sends Data as a nested object rather
 * than as a serialized string, together with a UserId and paging fields. Get appends the token
 * after the caller's query. Plans inserted through AddPlan are dated the day before and use their
 * name as their number. Plans added through the route get a number of "CG", the date digits, then
 * a three-digit sequence.
 */
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class PurchasePlanTests
    {
        /// <summary>
        /// The userId travels in the body. The deletion test passes -1 to delete a plan that was
        /// already handed in.
        /// </summary>
        private static JObject Post(string action, object data, int userId = 0, int pageIndex = 1, int pageSize = 10)
        {
            return TestServer.Post("api/PurchasePlan/" + action,
                new { Token = TestServer.Token, UserId = userId, pageIndex = pageIndex, pageSize = pageSize, Data = data });
        }

        /// <summary>
        /// The token is appended with '&amp;', so actionAndQuery must already contain '?'. That is
        /// why the scope test reads "GetPurchaseDeviceScope?x=1".
        /// </summary>
        private static JObject Get(string actionAndQuery)
        {
            return TestServer.Get("api/PurchasePlan/" + actionAndQuery + "&token=" + TestServer.Token);
        }

        /// <summary>
        /// A new plan body with status 0 and the given device lines as its PurchasePlanDeviceInfos.
        /// </summary>
        private static object Plan(string name, params object[] devices)
        {
            return new { Name = name, Department = "采购部", CreatDate = DateTime.Now, Status = 0, PurchasePlanDeviceInfos = devices };
        }

        /// <summary>
        /// Inserts the plan straight into the database, with No equal to the name and CreatDate set
        /// to the day before.
        /// </summary>
        private static PurchasePlan AddPlan(string name, int status, int applicationId = 0)
        {
            return TestServer.Add(new PurchasePlan { Name = name, No = name, Status = status, ApplicationId = applicationId, CreatDate = DateTime.Now.AddDays(-1) });
        }

        [Fact]
        public void APlanIsAddedWithTheNextNumberOfTheDayAndItsDevicesAndATakenNumberIsRefused()
        {
            // The device row must exist so the plan's DeviceNo can resolve to it.
            TestServer.Add(new DeviceInfo { No = "CG-WL-1", Name = "传感器" });
            var first = Post("AddPurchasePlanInfo", Plan("采购-增", new { DeviceNo = "CG-WL-1", DeviceName = "传感器", Brand = "品牌甲", TechnicalConditions = "0-10V", Num = 2, Price = 1.5m }));
            Assert.True((bool)first["IsSuccess"], (string)first["Message"]);
            string no = (string)first["Data"]["No"];
            // The number is "CG" plus the eight date digits, ten characters in all, followed by
            // the sequence.
            Assert.StartsWith("CG" + DateTime.Now.ToString("yyyyMMdd"), no);

            var read = Get("GetPurchasePlanInfosbyPlanId?id=" + (int)first["Data"]["Id"])["Data"];
            Assert.Equal("采购-增", (string)read["Name"]);
            var device = read["PurchasePlanDeviceInfos"].Single();
            Assert.Equal(2, (int)device["Num"]);
            Assert.Equal(1.5m, (decimal)device["Price"]);
            using (var db = TestServer.Db())
            {
                // Adding the plan wrote the line's Brand and TechnicalConditions onto the device
                // row, as Brand and MainParameter.
                var stored = db.DeviceInfoes.Single(d => d.No == "CG-WL-1");
                Assert.Equal("品牌甲", stored.Brand);
                Assert.Equal("0-10V", stored.MainParameter);
            }

            // A device number that names no device fails inside the scope, and the plan row is rolled back.
            Assert.Equal(100000003, (int)Post("AddPurchasePlanInfo", Plan("采购-回滚", new { DeviceNo = "无此物料" }))["Code"]);
            using (var db = TestServer.Db())
            {
                Assert.False(db.PurchasePlans.Any(p => p.Name == "采购-回滚"));
            }

            // Keeps the ten-character prefix and adds one to the sequence, so a suffix of "005"
            // gives "006".
            string next = no.Substring(0, 10) + (int.Parse(no.Substring(10)) + 1).ToString("000");
            // Occupying the next number in advance makes the following add refused, and the
            // message names that number.
            TestServer.Add(new PurchasePlan { No = next, CreatDate = DateTime.Now.AddDays(-1) });
            var refused = Post("AddPurchasePlanInfo", Plan("采购-重"));
            Assert.Equal(100000003, (int)refused["Code"]);
            Assert.Equal(string.Format("已经存在编号为{0}的采购单了", next), (string)refused["Message"]);

            // A number of the day that carries the BD prefix counts without it.
            TestServer.Add(new PurchasePlan { No = "BD" + no.Substring(0, 10) + "700", CreatDate = DateTime.Now });
            // The "BD" plan ends in 700, so the next number of the day ends in 701.
            Assert.Equal(no.Substring(0, 10) + "701", (string)Post("AddPurchasePlanInfo", Plan("采购-续"))["Data"]["No"]);
        }

        [Fact]
        public void APlanIsModifiedWithItsDevicesKeptChangedAddedAndRemoved()
        {
            var plan = AddPlan("采购-改前", 0);
            // Two existing lines. The modify lists only the first, by its Id, and adds a new one
            // with Id 0.
            var kept = TestServer.Add(new PurchasePlanDevice { PurchasePlanId = plan.Id, DeviceName = "保留" });
            var dropped = TestServer.Add(new PurchasePlanDevice { PurchasePlanId = plan.Id, DeviceName = "移除" });

            var answer = Post("ModifyPurchasePlanInfo", new
            {
                Id = plan.Id, No = "采购-改后", Name = "采购-改后", Department = "技术部", CreatDate = DateTime.Now.AddDays(-1),
                PurchasePlanDeviceInfos = new object[]
                {
                    new { Id = kept.Id, PurchasePlanId = plan.Id, DeviceName = "已改", Num = 5 },
                    new { Id = 0, DeviceName = "新增", Num = 1 }
                }
            });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);

            var read = Get("GetPurchasePlanInfosbyPlanId?id=" + plan.Id)["Data"];
            Assert.Equal("技术部", (string)read["Department"]);
            // Names are sorted before comparing, because the order of the lines is not fixed. The
            // line that was not listed is gone.
            Assert.Equal(new[] { "已改", "新增" }, read["PurchasePlanDeviceInfos"].Select(d => (string)d["DeviceName"]).OrderBy(n => n).ToArray());
            Assert.Equal(5, (int)read["PurchasePlanDeviceInfos"].Single(d => (int)d["Id"] == kept.Id)["Num"]);
        }

        [Fact]
        public void DeletingAPlanTakesItsDevicesAndASubmittedPlanOnlyForTheAdmin()
        {
            var draft = AddPlan("采购-草稿", 0);
            TestServer.Add(new PurchasePlanDevice { PurchasePlanId = draft.Id, DeviceName = "草稿物资" });
            // A status-0 plan is deleted together with its device lines.
            Assert.True((bool)Post("DeletePurchasePlanInfos", new[] { new { Id = draft.Id } })["IsSuccess"]);

            var submitted = AddPlan("采购-已提交", (int)StatueType.HanderIn);
            // A plan with status HanderIn is refused for userId 0 and deleted for userId -1.
            Assert.Equal(100000003, (int)Post("DeletePurchasePlanInfos", new[] { new { Id = submitted.Id } })["Code"]);
            Assert.True((bool)Post("DeletePurchasePlanInfos", new[] { new { Id = submitted.Id } }, -1)["IsSuccess"]);

            using (var db = TestServer.Db())
            {
                Assert.False(db.PurchasePlans.Any(p => p.Id == draft.Id || p.Id == submitted.Id));
                Assert.False(db.PurchasePlanDevices.Any(d => d.PurchasePlanId == draft.Id));
            }
        }

        [Fact]
        public void APlanIsHandedInApprovedAndOnlyAHandedInPlanIsWithdrawn()
        {
            var plan = AddPlan("采购-状态", 0);
            var staff = TestServer.Add(new StaffInfo { Name = "申请人" });

            // Handing in with an ApplicationId records the applicant and today's date as the
            // application date.
            Assert.True((bool)Post("ChangePurchasePlanInfoStatus", new { Id = plan.Id, Status = StatueType.HanderIn, ApplicationId = staff.Id })["IsSuccess"]);
            var read = Get("GetPurchasePlanInfosbyPlanId?id=" + plan.Id)["Data"];
            Assert.Equal((int)StatueType.HanderIn, (int)read["Status"]);
            Assert.Equal("申请人", (string)read["ApplicationName"]);
            Assert.Equal(DateTime.Today, ((DateTime)read["ApplicationDate"]).Date);

            // Going from HanderIn back to NotHandle is accepted. The Reback then stores the
            // approver and the reason.
            Assert.True((bool)Post("ChangePurchasePlanInfoStatus", new { Id = plan.Id, Status = StatueType.NotHandle })["IsSuccess"]);
            Assert.True((bool)Post("ChangePurchasePlanInfoStatus", new { Id = plan.Id, Status = StatueType.Reback, ApproveId = staff.Id, RebackeResion = "预算不足" })["IsSuccess"]);
            read = Get("GetPurchasePlanInfosbyPlanId?id=" + plan.Id)["Data"];
            Assert.Equal("预算不足", (string)read["RebackeResion"]);
            Assert.Equal("申请人", (string)read["ApproveName"]);

            // After a Reback, the same NotHandle change is refused.
            Assert.Equal(100000003, (int)Post("ChangePurchasePlanInfoStatus", new { Id = plan.Id, Status = StatueType.NotHandle })["Code"]);
        }

        [Fact]
        public void APlanDeviceTakesAStateAndItsContractOrderAndArrival()
        {
            var plan = AddPlan("采购-物资", 0);
            // Status -1 on the line. The change then sends a nested Status object that carries
            // only the state's Id.
            var device = TestServer.Add(new PurchasePlanDevice { PurchasePlanId = plan.Id, DeviceName = "物资", Status = -1 });
            var state = TestServer.Add(new PurchasePlanDeviceStatu { StatusName = "已到货", Level = 90 });

            Assert.True((bool)Post("ChangePurchasePlanDeviceStatus", new { Id = device.Id, Status = new { Id = state.Id } })["IsSuccess"]);
            var arrival = new DateTime(2024, 5, 6);
            Assert.True((bool)Post("ModifyPurchasePlanDeviceInfo", new { Id = device.Id, ContractNo = "HT-1", OrderNo = "DD-1", RealArrivalDate = arrival })["IsSuccess"]);

            var read = Get("GetPurchasePlanInfosbyPlanId?id=" + plan.Id)["Data"]["PurchasePlanDeviceInfos"].Single();
            Assert.Equal("已到货", (string)read["Status"]["StatusName"]);
            Assert.Equal("HT-1", (string)read["ContractNo"]);
            Assert.Equal("DD-1", (string)read["OrderNo"]);
            Assert.Equal(arrival, (DateTime)read["RealArrivalDate"]);
        }

        [Fact]
        public void PlansAndTheirDevicesArePagedAndFiltered()
        {
            var staff = TestServer.Add(new StaffInfo { Name = "查询员", No = "CX-1", Position = 1 });
            // The staff gets a login with the Manager right. The plan with ApplicationId set to
            // this staff is the only one it owns.
            TestServer.Add(new UserInfo { UserName = "cx", StaffId = staff.Id, StaffNo = "CX-1", Right = (int)SystemRight.Manager });
            var mine = AddPlan("采购-查询甲", 0, staff.Id);
            var other = AddPlan("采购-查询乙", (int)StatueType.Approve, 0);
            TestServer.Add(new PurchasePlanDevice { PurchasePlanId = mine.Id, DeviceName = "查询物资甲", DeviceNo = "CX-WL-1", ApplictionId = staff.Id });
            TestServer.Add(new PurchasePlanDevice { PurchasePlanId = other.Id, DeviceName = "查询物资乙", DeviceNo = "CX-WL-2", DateOfArrival = new DateTime(2024, 3, 1) });

            // loginId -1 lists both plans. The staff's own loginId lists only the plan it applied
            // for.
            var all = Get("GetPurchasePlanInfosByPage?pageIndex=1&pageSize=10&keyWord=采购-查询&loginId=-1");
            Assert.Equal(2, (int)all["TotalCount"]);
            var own = Get("GetPurchasePlanInfosByPage?pageIndex=1&pageSize=10&keyWord=采购-查询&loginId=" + staff.Id);
            Assert.Equal("采购-查询甲", (string)own["Data"].Single()["Name"]);
            Assert.Equal("查询物资甲", (string)own["Data"].Single()["PurchasePlanDeviceInfos"].Single()["DeviceName"]);

            // The same route also accepts a POSTed filter model, here a name and Status -1.
            var byModel = Post("GetPurchasePlanInfosByPage", new { Name = "采购-查询乙", Status = -1 }, 0, 1, 10);
            Assert.Equal(other.Id, (int)byModel["Data"].Single()["Id"]);

            // With a page size of 1, TotalCount still counts both lines while Data holds one.
            var devices = Get("GetPurchasePlanDeviceInfos?pageIndex=1&pageSize=1&keyWord=查询物资&loginId=-1");
            Assert.Equal(2, (int)devices["TotalCount"]);
            Assert.Single(devices["Data"]);
            var ownDevices = Get("GetPurchasePlanDeviceInfos?pageIndex=1&pageSize=10&keyWord=查询物资&loginId=" + staff.Id);
            Assert.Equal("查询物资甲", (string)ownDevices["Data"].Single()["DeviceName"]);
            // The device filter model is posted with userId -1 and matches on DeviceNo.
            var deviceByModel = Post("GetPurchasePlanDeviceInfos", new { DeviceNo = "CX-WL-2" }, -1, 1, 10);
            Assert.Equal("查询物资乙", (string)deviceByModel["Data"].Single()["DeviceName"]);

            // Only the second line has a DateOfArrival, and it falls inside the given range, so it
            // is the single match.
            var multi = Get("MultiQuery?keyword=查询物资&staffId=0&minDt=2024-01-01&maxDt=2024-12-31");
            Assert.Equal("查询物资乙", (string)multi["Data"].Single()["DeviceName"]);

            // A plan id with no row is refused.
            Assert.Equal(100000003, (int)Get("GetPurchasePlanInfosbyPlanId?id=999999")["Code"]);
        }

        [Fact]
        public void ThePurchasedDeviceScopeIsSetAndRead()
        {
            // The start date is stored in the service config under PurchasedDeviceStartDate, which
            // is then compared directly with what the read returns.
            Assert.True((bool)Get("SetPurchaseDeviceScope?StartDate=2023-04-05")["IsSuccess"]);
            var read = Get("GetPurchaseDeviceScope?x=1");
            Assert.Equal(new DateTime(2023, 4, 5), DateTime.Parse((string)read["Data"]));
            Assert.Equal((string)read["Data"], CommonHelper.Instance.GetServiceConfig("PurchasedDeviceStartDate"));
        }

        [Fact]
        public void DeviceStatesAreAddedModifiedQueriedAndDeletedAndADuplicateIsRefused()
        {
            // Level 101 is taken by the first state.
            var added = Post("AddPurchasePlanDeviceStatu", new { StatusName = "状态-询价", Level = 101 });
            Assert.True((bool)added["IsSuccess"], (string)added["Message"]);
            int id = (int)added["Data"];
            // A second state with the same Level is refused with Code -1, not the 100000003 the
            // other routes use.
            Assert.Equal(-1, (int)Post("AddPurchasePlanDeviceStatu", new { StatusName = "状态-别名", Level = 101 })["Code"]);

            Assert.True((bool)Post("AddPurchasePlanDeviceStatu", new { StatusName = "状态-比价", Level = 102 })["IsSuccess"]);
            // Renaming a state to a name another state already holds is refused with -1.
            Assert.Equal(-1, (int)Post("ModifyPurchasePlanDeviceStatu", new { Id = id, StatusName = "状态-比价", Level = 103 })["Code"]);
            Assert.True((bool)Post("ModifyPurchasePlanDeviceStatu", new { Id = id, StatusName = "状态-议价", Level = 103 })["IsSuccess"]);

            // The key matches part of the name, so "状态-议" finds the renamed state.
            var found = Get("QueryPurchasePlanDeviceStatu?key=状态-议")["Data"].Single();
            Assert.Equal(103, (int)found["Level"]);

            Assert.True((bool)Post("DeletePurchasePlanDeviceStatu", new { Id = id })["IsSuccess"]);
            Assert.Empty(Get("QueryPurchasePlanDeviceStatu?key=状态-议")["Data"]);
            // Deleting a state id that has no row is refused.
            Assert.Equal(100000003, (int)Post("DeletePurchasePlanDeviceStatu", new { Id = 999999 })["Code"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // An unknown token is refused with 100000005 even when the body carries a valid Data
            // object.
            var answer = TestServer.Post("api/PurchasePlan/AddPurchasePlanInfo", new { Token = "unknown", Data = new { Name = "x" } });
            Assert.Equal(100000005, (int)answer["Code"]);
        }
    }
}
