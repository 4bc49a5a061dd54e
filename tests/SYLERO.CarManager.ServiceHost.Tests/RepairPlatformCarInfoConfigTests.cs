/*
 * Tests the repair copy of a platform car configuration, saved for a repair order or task id
 * together with its systems and groups. Setup seeds a car, its live configuration, a staff member,
 * a system and a fresh order id. Save merges a test's fields over defaults; without an Id it
 * creates a configuration, and with an Id it modifies one. Tests read the copy with Get, edit the
 * JObject, post it back, and then use ChangeRepairPlatformCarInfoStatus. At 审核通过, that call writes
 * the copy's contents onto the live configuration and adds a history, which the tests check in the
 * database.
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
    /// Platform configurations of a repair order or task (api/RepairPlatformCarInfoConfig).
    /// </summary>
    public class RepairPlatformCarInfoConfigTests
    {
        /// <summary>
        /// Shared by every Setup: each one takes next++, so no two setups in a run share an order
        /// id, and a random start between 100000 and 899999 keeps them apart from earlier runs'
        /// rows.
        /// </summary>
        private static int next = new Random().Next(100000, 900000);

        internal static JObject Post(string action, object data)
        {
            // Only a JObject is sent as its own text; any other value, including a JArray, goes
            // through JsonConvert.
            return TestServer.Post("api/RepairPlatformCarInfoConfig/" + action, new { Token = TestServer.Token, Data = data is JObject ? data.ToString() : JsonConvert.SerializeObject(data) });
        }

        internal static JObject Get(int repairOrderOrTaskId, RepairPlatformCarInfoConfigType type = RepairPlatformCarInfoConfigType.RepairOrder)
        {
            // The type is sent as its number and defaults to RepairOrder, the Type 0 that Save
            // posts.
            return TestServer.Get("api/RepairPlatformCarInfoConfig/GetRepairPlatformCarInfoConfigInfo?token=" + TestServer.Token + "&repairOrderOrTaskId=" + repairOrderOrTaskId + "&type=" + (int)type);
        }

        /// <summary>
        /// A platform car, its live configuration and a repair order id of its own.
        /// </summary>
        internal class Setup
        {
            public PlatformCarInfo Car = TestServer.Add(new PlatformCarInfo { Name = "维修平台车", Model = "PM" });
            /// <summary>
            /// Set in the constructor because an instance field initializer cannot read Car.Id; the
            /// other fields are initialized first, in declaration order.
            /// </summary>
            public PlatformCarInfoConfig Live;
            public StaffInfo Staff = TestServer.Add(new StaffInfo { Name = "维修员" });
            public SystemInfo System = TestServer.Add(new SystemInfo { Name = "制动系统", No = "ZD", TypeId = 1, DefinePersonId = 0 });
            public int OrderId = next++;

            public Setup()
            {
                Live = TestServer.Add(new PlatformCarInfoConfig { CarNo = "在用", PlatformCarInfoId = Car.Id, Status = 0 });
            }

            public JObject Save(object fields)
            {
                // The defaults hold no arrays, so arrays in fields pass through unchanged.
                var data = JObject.FromObject(new { RepairOrderOrTaskId = OrderId, Type = 0, PlatformCarInfoId = Car.Id, PlatformCarInfoConfigId = Live.Id, RepairStaffId = Staff.Id, MaximumSpeed = 80, TectonicSpeed = 90 });
                // Merge overwrites the defaults with the values in fields and adds its other
                // properties, but a null value in fields leaves the default in place. A JObject
                // read back from Get keeps its own Id, Type and status this way.
                data.Merge(JObject.FromObject(fields));
                var answer = Post("SaveRepairPlatformCarInfoConfigInfo", data);
                Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
                return answer;
            }

            /// <summary>
            /// A modify that gives the configuration a system with an inner type and a group with each kind of item.
            /// </summary>
            public JObject SaveContents(int id)
            {
                // Passing the Id turns this into a modify. It gives one system with one inner type
                // and one EquipmentConfig group with exactly one item of each kind, which the
                // counts in later tests rely on.
                return Save(new
                {
                    Id = id, CarNo = "修后", Bogie = "转向架",
                    PlatformSystemInfos = new[] { new { SystemId = System.Id, No = "S-1", SystemInfo = new { System.Name }, PlatformSystemInerTypeInfos = new[] { new { Type = 0, TypeName = "文档类" } } } },
                    PlatformConfigGorupInfos = new[]
                    {
                        new
                        {
                            Name = "装备组", Type = PlatGroupType.EquipmentConfig,
                            PlatformEquipmentInfos = new[] { new { Name = "轮对", No = "E-1" } },
                            PlatformParameterInfos = new[] { new { ItemName = "压力", ItemValue = "5" } },
                            DocmentInfos = new[] { new { Name = "说明书", FTPPath = "/doc/1" } },
                            SoftWareInfos = new[] { new { Name = "监控软件", FTPPath = "/soft/1" } }
                        }
                    }
                });
            }
        }

        [Fact]
        public void SaveAddsAConfigurationThatTheQueryAndThePageReturn()
        {
            var s = new Setup();
            // With no Id, the save creates a configuration and returns its id; the system's Name
            // is stored as PlatformSystemInfoName.
            int id = (int)s.Save(new { CarNo = "C-1", Bogie = "B-1", PlatformSystemInfos = new[] { new { Id = 3, Name = "系统一" } } })["Data"];

            var read = Get(s.OrderId)["Data"];
            Assert.Equal(id, (int)read["Id"]);
            Assert.Equal("C-1", (string)read["CarNo"]);
            // Name comes from the car, RepairStaffName from RepairStaffId, and a new configuration
            // starts at 新增.
            Assert.Equal("维修平台车", (string)read["Name"]);
            Assert.Equal("维修员", (string)read["RepairStaffName"]);
            Assert.Equal(80, (double)read["MaximumSpeed"]);
            Assert.Equal((int)ProjectStatusEnum.新增, (int)read["Status"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal("系统一", db.RepairPlatformSystemInfoConfigs.Single(c => c.RepairPlatformCarInfoConfigId == id).PlatformSystemInfoName);
            }

            // Each Setup has its own live configuration, so paging by that id finds exactly this
            // one.
            var page = TestServer.Get("api/RepairPlatformCarInfoConfig/GetRepairPlatformCarInfoConfigInfosOfRepairBypage?token=" + TestServer.Token + "&pageIndex=1&pageSize=10&platformConfigId=" + s.Live.Id);
            Assert.Equal(1, (int)page["TotalCount"]);
            Assert.Equal(id, (int)page["Data"][0]["Id"]);
        }

        [Fact]
        public void SaveOfAnExistingPairStoresItsContentsAndKeepsThemWhenSentBack()
        {
            var s = new Setup();
            int id = (int)s.Save(new { CarNo = "C-1" })["Data"];
            // Saving with the same Id returns the same id instead of adding a new configuration.
            Assert.Equal(id, (int)s.SaveContents(id)["Data"]);

            var read = (JObject)Get(s.OrderId)["Data"];
            Assert.Equal("修后", (string)read["CarNo"]);
            Assert.Equal("S-1", (string)read["PlatformSystemInfos"][0]["No"]);
            Assert.Equal("文档类", (string)read["PlatformSystemInfos"][0]["PlatformSystemInerTypeInfos"][0]["TypeName"]);
            var group = read["PlatformConfigGorupInfos"].Single();
            Assert.Equal("装备组", (string)group["Name"]);
            Assert.Equal("轮对", (string)group["PlatformEquipmentInfos"][0]["Name"]);
            Assert.Equal("压力", (string)group["PlatformParameterInfos"][0]["ItemName"]);
            Assert.Equal("说明书", (string)group["DocmentInfos"][0]["Name"]);
            Assert.Equal("监控软件", (string)group["SoftWareInfos"][0]["Name"]);

            // Sent back as read, nothing is added or lost; a document left out is removed.
            read["CarNo"] = "再修";
            ((JArray)group["DocmentInfos"]).Clear();
            // Save merges the read object over the defaults, so every id read back is sent again
            // and matched instead of being added.
            s.Save(read);
            var again = Get(s.OrderId)["Data"];
            Assert.Equal("再修", (string)again["CarNo"]);
            Assert.Single(again["PlatformSystemInfos"][0]["PlatformSystemInerTypeInfos"]);
            var kept = again["PlatformConfigGorupInfos"].Single();
            Assert.Single(kept["PlatformEquipmentInfos"]);
            Assert.Single(kept["PlatformParameterInfos"]);
            Assert.Single(kept["SoftWareInfos"]);
            Assert.Empty(kept["DocmentInfos"]);
        }

        [Fact]
        public void ASubsystemLeftOutIsRemoved()
        {
            var s = new Setup();
            int id = (int)s.Save(new { CarNo = "C-1" })["Data"];
            s.SaveContents(id);
            var read = (JObject)Get(s.OrderId)["Data"];
            ((JArray)read["PlatformSystemInfos"]).Clear();
            s.Save(read);
            Assert.Empty(Get(s.OrderId)["Data"]["PlatformSystemInfos"]);
        }

        [Fact]
        public void ApprovalAppliesTheRepairToThePlatformConfigurationAndAddsItsHistory()
        {
            var s = new Setup();
            int id = (int)s.Save(new { CarNo = "C-1" })["Data"];
            s.SaveContents(id);
            var read = (JObject)Get(s.OrderId)["Data"];

            // Approving only changes the status; nothing is applied yet.
            read["Status"] = (int)ProjectStatusEnum.Approving;
            Assert.True((bool)Post("ChangeRepairPlatformCarInfoStatus", read)["Data"]);
            Assert.Equal((int)ProjectStatusEnum.Approving, (int)Get(s.OrderId)["Data"]["Status"]);

            // History rows are counted before approval so the check is relative: exactly one more
            // must appear.
            int histories = TestServer.Db().HistoryPlatformCarInfoConfigs.Count();
            read["Status"] = (int)ProjectStatusEnum.审核通过;
            Assert.True((bool)Post("ChangeRepairPlatformCarInfoStatus", read)["Data"]);
            using (var db = TestServer.Db())
            {
                var live = db.PlatformCarInfoConfigs.Single(c => c.Id == s.Live.Id);
                // The live configuration now carries the copy's CarNo, Bogie and system No, and
                // the copy's group Name becomes the live group's TypeName.
                Assert.Equal("修后", live.CarNo);
                Assert.Equal("转向架", live.Bogie);
                Assert.Equal("S-1", db.PlatformProductionSystemInfoes.Single(p => p.PlatformConfigInfoId == s.Live.Id).No);
                Assert.Equal("装备组", db.PlatformConfigGroups.Single(g => g.PlatformCarConfigId == s.Live.Id).TypeName);
                Assert.Equal(histories + 1, db.HistoryPlatformCarInfoConfigs.Count());
                Assert.Equal((int)ProjectStatusEnum.审核通过, db.RepairPlatformCarInfoConfigs.Single(c => c.Id == id).Status);
            }
        }

        [Fact]
        public void ApprovalKeepsTheItemsOfALiveSystemSentBack()
        {
            var s = new Setup();
            var system = TestServer.Add(new PlatformProductionSystemInfo { PlatformConfigInfoId = s.Live.Id, SystemId = s.System.Id, No = "S-1" });
            var device = TestServer.Add(new PlatformSystemDevice { ProductiveSystemId = system.Id, Name = "阀" });
            var docment = TestServer.Add(new PlatformSystemDocment { ProductiveSystemId = system.Id, DocmentId = 4 });
            var software = TestServer.Add(new PlatformSystemSoftWare { ProductiveSystemId = system.Id, SoftWareId = 6 });
            int id = (int)s.Save(new { CarNo = "C-1" })["Data"];
            var read = (JObject)Get(s.OrderId)["Data"];
            // The live system and its device, document and software are sent back with their ids
            // (property names as the API spells them); approval must keep each of them, not
            // recreate or mark it IsDelete 1.
            read["PlatformSystemInfos"] = JArray.FromObject(new[] { new { system.Id, SystemId = s.System.Id, system.No, SystemInfo = new { s.System.Name }, PlatformSystemDviceInfos = new[] { new { device.Id, device.Name } }, PlatformDocmentInfos = new[] { new { docment.Id, DocmmentId = 4 } }, PlatformSoftWareInfos = new[] { new { software.Id, SoftWareId = 6 } } } });
            read["Status"] = (int)ProjectStatusEnum.审核通过;
            var answer = Post("ChangeRepairPlatformCarInfoStatus", read);
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal("阀", db.PlatformSystemDevices.Single(d => d.Id == device.Id && d.IsDelete != 1).Name);
                Assert.Equal(4, db.PlatformSystemDocments.Single(d => d.Id == docment.Id && d.IsDelete != 1).DocmentId);
                Assert.Equal(6, db.PlatformSystemSoftWares.Single(w => w.Id == software.Id && w.IsDelete != 1).SoftWareId);
            }
        }

        [Fact]
        public void ApprovalAddsNewSystemItems()
        {
            var s = new Setup();
            var system = TestServer.Add(new PlatformProductionSystemInfo { PlatformConfigInfoId = s.Live.Id, SystemId = s.System.Id, No = "S-1" });
            s.Save(new { CarNo = "C-1" });
            var read = (JObject)Get(s.OrderId)["Data"];
            // The live system gets a new inner type, plus a new device with its own inner type.
            read["PlatformSystemInfos"] = JArray.FromObject(new[] { new { system.Id, SystemId = s.System.Id, system.No, SystemInfo = new { s.System.Name },
                PlatformSystemInerTypeInfos = new[] { new { Type = 0, TypeName = "系统类" } },
                PlatformSystemDviceInfos = new[] { new { Name = "新阀", PlatformSystemInerTypeInfos = new[] { new { Type = 1, TypeName = "设备类" } } } } } });
            read["Status"] = (int)ProjectStatusEnum.审核通过;
            var answer = Post("ChangeRepairPlatformCarInfoStatus", read);
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            int type;
            using (var db = TestServer.Db())
            {
                var device = db.PlatformSystemDevices.Single(d => d.ProductiveSystemId == system.Id);
                // The device's inner type must point at the id of the device created in the same
                // approval.
                Assert.Equal(device.Id, db.PlatformSystemInerTypes.Single(t => t.TypeName == "设备类").PlatformSystemDeviceId);
                type = db.PlatformSystemInerTypes.Single(t => t.TypeName == "系统类").Id;
            }

            // The system's new inner type, sent back with its Id, is matched and not added again.
            read["PlatformSystemInfos"][0]["PlatformSystemInerTypeInfos"][0]["Id"] = type;
            Assert.True((bool)Post("ChangeRepairPlatformCarInfoStatus", read)["IsSuccess"]);
            // After the second approval, Single still finds one 系统类 row with the same id.
            Assert.Equal(type, TestServer.Db().PlatformSystemInerTypes.Single(t => t.TypeName == "系统类").Id);
        }

        [Fact]
        public void ApprovalLinksTheHistoryItemsToTheirHistoryGroup()
        {
            // Without this row, history and repair group ids could coincide, and items linked to
            // the wrong group would still be counted.
            TestServer.Add(new HistoryPlatformConfigGroup());   // 历史组的Id不同于维修组的Id
            var s = new Setup();
            int id = (int)s.Save(new { CarNo = "C-1" })["Data"];
            s.SaveContents(id);
            var read = (JObject)Get(s.OrderId)["Data"];
            read["Status"] = (int)ProjectStatusEnum.审核通过;
            Post("ChangeRepairPlatformCarInfoStatus", read);
            using (var db = TestServer.Db())
            {
                // The newest history is the one this approval made, and it holds a single group.
                int history = db.HistoryPlatformCarInfoConfigs.Max(h => h.Id);
                int? group = db.HistoryPlatformConfigGroups.Single(g => g.HistoryPlatformCarConfigId == history).Id;
                // SaveContents gave one item of each kind, so each history table must hold exactly
                // one row under that group.
                Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { db.HistoryPlatformEquipments.Count(e => e.HistoryPlatformConfigGorupId == group), db.HistoryPlatformParameters.Count(p => p.HistoryPlatformConfigGorupId == group),
                    db.HistoryPlatformDocments.Count(d => d.HistoryPlatformConfigGorupId == group), db.HistoryPlatformSoftWares.Count(w => w.HistoryPlatformConfigGorupId == group) });
            }
        }

        [Fact]
        public void AMissingConfigurationAndAnUnknownTokenAreRefused()
        {
            var s = new Setup();
            // This Setup never saved a configuration for its order id, so reading it is refused
            // with a message, and so is a status change.
            var missing = Get(s.OrderId);
            Assert.Equal(100000003, (int)missing["Code"]);
            Assert.Equal("该维修单没有维修车辆配置信息", (string)missing["Message"]);
            Assert.Equal(100000003, (int)Post("ChangeRepairPlatformCarInfoStatus", new { RepairOrderOrTaskId = s.OrderId, Type = 0, Status = ProjectStatusEnum.Approving })["Code"]);

            var token = TestServer.Get("api/RepairPlatformCarInfoConfig/GetRepairPlatformCarInfoConfigInfo?token=unknown&repairOrderOrTaskId=1&type=0");
            Assert.Equal(100000005, (int)token["Code"]);
        }
    }
}
