/*
 * Tests the api/RebackDeviceInfo endpoints: adding and modifying returned devices for a task given
 * by type and F_KId, paging them, the repair statistics, and token checks. Post wraps the data in
 * the Token and Data envelope, and Page reads one task's devices. ExpectNotice opens a
 * NoticeClient before the action runs, so the socket is registered when the server sends its
 * notice, then checks that the answer succeeded and waits for the notice.
 */
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class RebackDeviceInfoTests
    {
        private static JObject Post(string action, object data)
        {
            return TestServer.Post("api/RebackDeviceInfo/" + action, new { Token = TestServer.Token, Data = data });
        }

        /// <summary>
        /// type and fkId pick the devices of one task; the paging values are passed through
        /// unchanged.
        /// </summary>
        private static JToken Page(int type, int fkId, int pageIndex = 1, int pageSize = 10)
        {
            return TestServer.Get(string.Format("api/RebackDeviceInfo/GetRebackDeviceInfosByPage?pageIndex={0}&pageSize={1}&type={2}&fkId={3}&token={4}",
                pageIndex, pageSize, type, fkId, TestServer.Token));
        }

        /// <summary>
        /// Runs the action with a connected socket client and checks that the client gets the notice.
        /// </summary>
        private static void ExpectNotice(string notice, Func<JObject> action)
        {
            using (var client = new NoticeClient())
            {
                var answer = action();
                Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
                client.Expect(notice);
            }
        }

        [Fact]
        public void ReturnedDevicesAreAddedAndPagedWithANotice()
        {
            var factory = TestServer.Add(new FactoryInfo { FactoryName = "返厂厂家" });
            // Adds two devices to task 7/70 in one call, one with a factory and one with
            // FactoryInfoId 0.
            ExpectNotice("FF1001", () => Post("AddRebackDeviceInfo", new[]
            {
                new { Type = 7, F_KId = 70, DeviceName = "电机", DeviceModel = "DJ-1", Num = 2, FactoryInfoId = factory.Id, IsBackToPurchase = true },
                new { Type = 7, F_KId = 70, DeviceName = "轴承", DeviceModel = "ZC-1", Num = 1, FactoryInfoId = 0, IsBackToPurchase = false }
            }));
            // A device of the same type but another F_KId must not be counted, so the total stays
            // 2.
            TestServer.Add(new RebackDevice { Type = 7, F_KId = 71, DeviceName = "别的任务" });

            // With one row per page, page 1 holds the device added second and page 2 the first, so
            // the later entry comes first.
            var page = Page(7, 70, 1, 1);
            Assert.Equal(2, (int)page["TotalCount"]);
            Assert.Equal("轴承", (string)page["Data"].Single()["DeviceName"]);
            var second = Page(7, 70, 2, 1)["Data"].Single();
            Assert.Equal("DJ-1", (string)second["DeviceModel"]);
            // The factory name is looked up from FactoryInfoId, and IsBackToPurchase comes back as
            // a bool.
            Assert.Equal("返厂厂家", (string)second["FactoryInfoName"]);
            Assert.True((bool)second["IsBackToPurchase"]);
        }

        [Fact]
        public void ModifyUpdatesAddsAndRemovesTheTasksDevicesWithANotice()
        {
            // Two devices belong to task 8/80 and one to 8/81, so the test can check which of them
            // the modify touches.
            var kept = TestServer.Add(new RebackDevice { Type = 8, F_KId = 80, DeviceName = "保留", Num = 1 });
            var dropped = TestServer.Add(new RebackDevice { Type = 8, F_KId = 80, DeviceName = "移除", Num = 1 });
            var other = TestServer.Add(new RebackDevice { Type = 8, F_KId = 81, DeviceName = "别的任务", Num = 1 });

            // The list replaces task 80's devices: the entry with kept's Id updates it, the entry
            // with Id 0 is added, and dropped, which is not listed, is removed.
            ExpectNotice("FF1001", () => Post("ModifyRebackDeviceInfo", new[]
            {
                new { Id = kept.Id, Type = 8, F_KId = 80, DeviceName = "已改", XulieNo = "XL-1", IsBackToPurchase = true },
                new { Id = 0, Type = 8, F_KId = 80, DeviceName = "新增", XulieNo = "XL-2", IsBackToPurchase = false }
            }));

            var names = Page(8, 80)["Data"].Select(d => (string)d["DeviceName"]).OrderBy(n => n).ToList();
            Assert.Equal(new[] { "已改", "新增" }.OrderBy(n => n), names);
            using (var db = TestServer.Db())
            {
                // The flag is stored as 1 in the database while the API shows it as true; the
                // device of task 81 must still exist.
                Assert.Equal(1, db.RebackDevices.Single(r => r.Id == kept.Id).IsBackToPurchase);
                Assert.False(db.RebackDevices.Any(r => r.Id == dropped.Id));
                Assert.True(db.RebackDevices.Any(r => r.Id == other.Id));
            }

            // An empty list gives no task to act on and is refused with Code 100000003.
            Assert.Equal(100000003, (int)Post("ModifyRebackDeviceInfo", new object[0])["Code"]);
        }

        [Fact]
        public void ModifyStoresANewCount()
        {
            var dev = TestServer.Add(new RebackDevice { Type = 9, F_KId = 90, Num = 1 });
            // A modify that changes only the count, from 1 to 5, also stores the PlatformConfigId
            // of 3.
            Assert.True((bool)Post("ModifyRebackDeviceInfo", new[] { new { Id = dev.Id, Type = 9, F_KId = 90, Num = 5, PlatformConfigId = 3 } })["IsSuccess"]);
            Assert.Equal(5, (int)Page(9, 90)["Data"].Single()["Num"]);
            Assert.Equal(3, (int)Page(9, 90)["Data"].Single()["PlatformConfigId"]);
        }

        [Fact]
        public void RepairFiguresAddUpByCustomerCarAndDevice()
        {
            var customer = TestServer.Add(new CustomerInfo { Name = "统计客户" });
            // The customer also goes into the in-memory Session list as well as the database; the
            // rows are expected to carry its name.
            Session.Instance.AllCustomerInfos.Add(customer);
            var device = TestServer.Add(new DeviceInfo { Name = "统计设备", Model = "TJ-1", No = "TJ-1" });
            var system = TestServer.Add(new PlatformProductionSystemInfo { Name = "制动系统" });
            var car = TestServer.Add(new PlatformCarInfoConfig { CarNo = "车-1", CustomerInfoId = customer.Id, RepairsystemId = system.Id, CreateDate = DateTime.Now });
            // Two returns of the same device on the same car, 2 and 3, must be added up to 5 under
            // each statistic key 0, 1 and 2.
            TestServer.Add(new RebackDevice { PlatformConfigId = car.Id, DeviceId = device.Id, Num = 2 });
            TestServer.Add(new RebackDevice { PlatformConfigId = car.Id, DeviceId = device.Id, Num = 3 });

            foreach (int key in new[] { 0, 1, 2 })
            {
                // The time range from 2000 to 2100 covers the car's CreateDate of now.
                var answer = TestServer.Get(string.Format("api/RebackDeviceInfo/GetRepairStaticInfos?pageIndex=1&pageSize=10&statickey={0}&startTime=2000-01-01&endtime=2100-01-01&token={1}", key, TestServer.Token));
                Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
                // Rows are picked by car number, because rows from other tests can show up in the
                // same figures.
                var row = answer["Data"].Single(r => (string)r["CarNo"] == "车-1");
                Assert.Equal(5, (int)row["Num"]);
                Assert.Equal("统计客户", (string)row["CustomerName"]);
                Assert.Equal("TJ-1", (string)row["DeviceModel"]);
                Assert.Equal("制动系统", (string)row["PlatformSystemTypeName"]);
            }
        }

        [Fact]
        public void RepairFiguresByDeviceKeepEachDeviceApart()
        {
            var customer = TestServer.Add(new CustomerInfo { Name = "分设备客户" });
            var system = TestServer.Add(new PlatformProductionSystemInfo { Name = "转向系统" });
            var car = TestServer.Add(new PlatformCarInfoConfig { CarNo = "车-2", CustomerInfoId = customer.Id, RepairsystemId = system.Id, CreateDate = DateTime.Now });
            var first = TestServer.Add(new DeviceInfo { Name = "设备甲", Model = "JA-1", No = "JA-1" });
            var second = TestServer.Add(new DeviceInfo { Name = "设备乙", Model = "YI-1", No = "YI-1" });
            // Under key 2 each device gets its own row, so the car shows 2 for the first device
            // and 3 for the second rather than one total of 5.
            TestServer.Add(new RebackDevice { PlatformConfigId = car.Id, DeviceId = first.Id, Num = 2 });
            TestServer.Add(new RebackDevice { PlatformConfigId = car.Id, DeviceId = second.Id, Num = 3 });

            var answer = TestServer.Get("api/RebackDeviceInfo/GetRepairStaticInfos?pageIndex=1&pageSize=10&statickey=2&startTime=2000-01-01&endtime=2100-01-01&token=" + TestServer.Token);
            var rows = answer["Data"].Where(r => (string)r["CarNo"] == "车-2").ToList();
            Assert.Equal(2, (int)rows.Single(r => (string)r["DeviceModel"] == "JA-1")["Num"]);
            Assert.Equal(3, (int)rows.Single(r => (string)r["DeviceModel"] == "YI-1")["Num"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // A token the server does not know is refused with Code 100000005 before the data is
            // used.
            var answer = TestServer.Post("api/RebackDeviceInfo/AddRebackDeviceInfo", new { Token = "unknown", Data = new object[0] });
            Assert.Equal(100000005, (int)answer["Code"]);
        }
    }
}
