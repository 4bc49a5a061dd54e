/*
 * Exercises the plan endpoints under api/Plan. It covers adding and modifying plans as whole trees
 * of platform systems and groups, reading them back, plan numbers, list filters, status changes
 * with their history snapshots, deletion, and pushing a closed plan's equipment changes into the
 * platform configuration. Plans are built through AddPlan, FilledPlan or AddedPlan, usually read
 * with GetPlanInfoById, edited as JSON and posted back to ModifyPlanInfo, so each round trip sends
 * the server what it returned. Rows the endpoints don't create are inserted with TestServer.Add,
 * and stored state is checked through TestServer.Db.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class PlanTests
    {
        /// <summary>
        /// Sends the token and the paging values beside Data, with the payload serialized into Data
        /// as a JSON string.
        /// </summary>
        private static JObject Post(string action, object data, int pageIndex = 0, int pageSize = 0)
        {
            return TestServer.Post("api/Plan/" + action, new { Token = TestServer.Token, pageIndex, pageSize, Data = JsonConvert.SerializeObject(data) });
        }

        /// <summary>
        /// Sends the GET and asserts IsSuccess before returning the whole answer, so a failed read
        /// stops the test with the server's message. Reads that must fail call TestServer.Get
        /// directly instead. actionAndQuery must already contain '?', since the token is appended
        /// with '&amp;'.
        /// </summary>
        private static JToken Get(string actionAndQuery)
        {
            var answer = TestServer.Get("api/Plan/" + actionAndQuery + "&token=" + TestServer.Token);
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            return answer;
        }

        /// <summary>
        /// Adds a bare plan named "计划" followed by its number and returns the new id from Data.Id.
        /// Type and status default to 1 and 0.
        /// </summary>
        private static int AddPlan(string no, int type = 1, int status = 0)
        {
            var added = Post("AddPlanInfo", new { No = no, Name = "计划" + no, Type = type, Status = status });
            Assert.True((bool)added["IsSuccess"], (string)added["Message"]);
            return (int)added["Data"]["Id"];
        }

        /// <summary>
        /// A plan of one platform system (a document inner type with one document) and three groups:
        /// equipment, an inspection task and yearly inspection items.
        /// </summary>
        private static JToken FilledPlan(string no, int type = 1)
        {
            // The plan is created bare, and its tree is then set on the read-back JSON and saved
            // with ModifyPlanInfo.
            int id = AddPlan(no, type);
            var systemType = TestServer.Add(new SystemType { TypeName = "计划系统类型" + no });
            var system = TestServer.Add(new SystemInfo { Name = "计划系统" + no, No = "PS" + no, TypeId = systemType.Id, DefinePersonId = 0 });
            var platSystem = TestServer.Add(new PlatformProductionSystemInfo { SystemId = system.Id, No = "PP" + no });
            var device = TestServer.Add(new DeviceInfo { Name = "计划设备" + no });
            var plan = Get($"GetPlanInfoById?id={id}")["Data"];
            // The arrays replace whatever the read returned. The saved plan therefore has only
            // this system, with one inner type of Type 0, and three groups of Types 0, 5 and 6,
            // each holding one item.
            plan["PlatformSystemInfos"] = JArray.FromObject(new[] { new { ProductionSystemId = platSystem.Id, No = "S1", PlatformSystemInerTypeInfos = new[] { new { Type = 0, TypeName = "文档组" } } } });
            plan["PlanGroupInfos"] = JArray.FromObject(new object[]
            {
                new { Type = 0, Name = "装备", PlatformEquipmentInfos = new[] { new { DeviceId = device.Id, Name = "装备一", No = "E1" } } },
                new { Type = 5, Name = "任务", PlanTaskInfos = new[] { new { Name = "任务一" } } },
                new { Type = 6, Name = "年检", YearlySpectionItemInfos = new[] { new { ItemName = "制动", Content = "检查制动" } } }
            });
            var modified = Post("ModifyPlanInfo", plan);
            Assert.True((bool)modified["IsSuccess"], (string)modified["Message"]);
            // The document is linked in the database after the save, because the inner type it
            // hangs on exists only once ModifyPlanInfo has created it. The Single calls rely on
            // the plan having exactly one system, and that system exactly one inner type.
            var doc = TestServer.Add(new DocmentInfo { Name = "系统文档" + no });
            using (var db = TestServer.Db())
            {
                var planSystem = db.PlanProductionSystems.Single(s => s.PlanId == id);
                var inerType = db.PlanSystemInerTypes.Single(t => t.PlanSystemId == planSystem.Id);
                db.PlanSystemDocments.Add(new PlanSystemDocment { DocmentId = doc.Id, InerTypeId = inerType.Id });
                db.SaveChanges();
            }
            // Read again so that the returned tree includes the linked document and the ids the
            // server assigned.
            return Get($"GetPlanInfoById?id={id}")["Data"];
        }

        /// <summary>
        /// A plan added with one platform system (a device inner type with one device) and two groups:
        /// two equipment lines and a yearly inspection item.
        /// </summary>
        private static JToken AddedPlan(string no)
        {
            // A system type is added inline only to supply SystemInfo's TypeId. Unlike FilledPlan,
            // the whole tree goes into AddPlanInfo in one call, so no modify follows.
            var system = TestServer.Add(new SystemInfo { Name = "计划系统" + no, TypeId = TestServer.Add(new SystemType { TypeName = "类型" + no }).Id, DefinePersonId = 0 });
            var platSystem = TestServer.Add(new PlatformProductionSystemInfo { SystemId = system.Id });
            var device = TestServer.Add(new DeviceInfo { Name = "计划设备" + no });
            var added = Post("AddPlanInfo", new
            {
                No = no, Name = "计划" + no, Type = 1,
                PlatformSystemInfos = new[] { new { ProductionSystemId = platSystem.Id, PlatformSystemInerTypeInfos = new[] { new { Type = 1, PlatformSystemDeviceInfos = new[] { new { DeviceId = device.Id } } } } } },
                PlanGroupInfos = new object[] { new { Type = 0, PlatformEquipmentInfos = new[] { new { Name = "装备一" }, new { Name = "装备二" } } }, new { Type = 6, YearlySpectionItemInfos = new[] { new { ItemName = "制动" } } } }
            });
            Assert.True((bool)added["IsSuccess"], (string)added["Message"]);
            // The returned tree is the server's read, carrying the ids it assigned.
            return Get($"GetPlanInfoById?id={(int)added["Data"]["Id"]}")["Data"];
        }

        /// <summary>
        /// The tree from FilledPlan must read back whole. That includes the SystemInfo name joined
        /// from the system row and the document that was linked straight in the database.
        /// </summary>
        [Fact]
        public void AModifiedPlanReadsBackAsAWholeTree()
        {
            var plan = FilledPlan("PL-TREE");
            Assert.Equal("计划PL-TREE", (string)plan["Name"]);
            var system = plan["PlatformSystemInfos"].Single();
            Assert.Equal("计划系统PL-TREE", (string)system["SystemInfo"]["Name"]);
            Assert.Equal("系统文档PL-TREE", (string)system["PlatformSystemInerTypeInfos"].Single()["PlatformSystemDocmentInfos"].Single()["Name"]);
            var groups = plan["PlanGroupInfos"];
            Assert.Equal("装备一", (string)groups.Single(g => (int)g["Type"] == 0)["PlatformEquipmentInfos"].Single()["Name"]);
            var task = groups.Single(g => (int)g["Type"] == 5)["PlanTaskInfos"].Single();
            Assert.Equal("任务一", (string)task["Name"]);
            // TaskType is filled in by the server; FilledPlan sent only the task's name.
            Assert.Equal("年检任务", (string)task["TaskType"]);
            Assert.Equal("检查制动", (string)groups.Single(g => (int)g["Type"] == 6)["YearlySpectionItemInfos"].Single()["Content"]);

            // The inner type keeps its id (and its document) through a second save.
            Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            var again = Get($"GetPlanInfoById?id={(int)plan["Id"]}")["Data"];
            // The document link refers to the inner type by id, so the document is listed again
            // only if that id survived the second save.
            Assert.Single(again["PlatformSystemInfos"].Single()["PlatformSystemInerTypeInfos"].Single()["PlatformSystemDocmentInfos"]);
        }

        /// <summary>
        /// An added plan's device line reads back with DeviceName taken from the DeviceInfo row,
        /// and the equipment lines keep the order they were sent in.
        /// </summary>
        [Fact]
        public void AnAddedPlanReadsBackWithItsSystemAndGroups()
        {
            var plan = AddedPlan("PL-ADD");
            Assert.Equal("计划设备PL-ADD", (string)plan["PlatformSystemInfos"].Single()["PlatformSystemInerTypeInfos"].Single()["PlatformSystemDeviceInfos"].Single()["DeviceName"]);
            var groups = plan["PlanGroupInfos"];
            Assert.Equal(new[] { "装备一", "装备二" }, groups.Single(g => (int)g["Type"] == 0)["PlatformEquipmentInfos"].Select(e => (string)e["Name"]));
            Assert.Equal("制动", (string)groups.Single(g => (int)g["Type"] == 6)["YearlySpectionItemInfos"].Single()["ItemName"]);
        }

        /// <summary>
        /// Two save-and-read rounds must neither duplicate nor drop items, and must not change the
        /// ids of the groups or the system. After that, leaving one equipment line out of a save
        /// deletes its row outright, where the next test sees rows flagged instead.
        /// </summary>
        [Fact]
        public void APlanModifiedTwiceAsReadBackKeepsItsGroupItems()
        {
            var plan = AddedPlan("PL-TWICE");
            // ids collects the group ids in read order and then the system id. The comparison
            // below uses the same order, so the order in which groups are read must also stay
            // stable.
            var ids = plan["PlanGroupInfos"].Select(g => (int)g["Id"]).Append((int)plan["PlatformSystemInfos"].Single()["Id"]).ToList();
            for (int i = 0; i < 2; i++)
            {
                Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
                plan = Get($"GetPlanInfoById?id={(int)plan["Id"]}")["Data"];
            }
            Assert.Equal(2, plan["PlanGroupInfos"].Single(g => (int)g["Type"] == 0)["PlatformEquipmentInfos"].Count());
            Assert.Single(plan["PlanGroupInfos"].Single(g => (int)g["Type"] == 6)["YearlySpectionItemInfos"]);
            // The groups and the system keep their ids, and an equipment line left out is removed.
            Assert.Equal(ids, plan["PlanGroupInfos"].Select(g => (int)g["Id"]).Append((int)plan["PlatformSystemInfos"].Single()["Id"]));
            var lines = (JArray)plan["PlanGroupInfos"].Single(g => (int)g["Type"] == 0)["PlatformEquipmentInfos"];
            // lines[1] is the second equipment line; its id is kept to look up the row after the
            // line is left out.
            int dropped = (int)lines[1]["Id"];
            lines.RemoveAt(1);
            Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                // Null: the row is gone, not just flagged.
                Assert.Null(db.PlanEquipMents.FirstOrDefault(e => e.Id == dropped));
            }
        }

        /// <summary>
        /// With Status set to 4 before saving, the left-out system and group are kept but flagged.
        /// The system, its inner type, the equipment group and both its lines get IsDelete 1, while
        /// the yearly group, still sent, keeps 0.
        /// </summary>
        [Fact]
        public void ALaterPlansLeftOutSystemAndGroupAreFlaggedDeleted()
        {
            var plan = AddedPlan("PL-FLAG");
            int systemId = (int)plan["PlatformSystemInfos"].Single()["Id"];
            var equipmentGroup = plan["PlanGroupInfos"].Single(g => (int)g["Type"] == 0);
            int groupId = (int)equipmentGroup["Id"];
            int keptId = (int)plan["PlanGroupInfos"].Single(g => (int)g["Type"] == 6)["Id"];
            plan["Status"] = 4;
            // An empty array leaves out the only system, and equipmentGroup.Remove() takes that
            // group out of the PlanGroupInfos array it came from.
            plan["PlatformSystemInfos"] = new JArray();
            equipmentGroup.Remove();
            Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal(1, db.PlanProductionSystems.Single(s => s.Id == systemId).IsDelete);
                Assert.Equal(1, db.PlanSystemInerTypes.Single(t => t.PlanSystemId == systemId).IsDelete);
                Assert.Equal(1, db.PlanGroups.Single(g => g.Id == groupId).IsDelete);
                // Both lines of the left-out group are flagged, though only the group itself was
                // removed from the JSON.
                Assert.Equal(new[] { 1, 1 }, db.PlanEquipMents.Where(e => e.PlanGroupId == groupId).Select(e => e.IsDelete).ToList());
                Assert.Equal(0, db.PlanGroups.Single(g => g.Id == keptId).IsDelete);
            }
        }

        /// <summary>
        /// Plan numbers must be unique on add and on modify, while saving a plan under its own
        /// number passes.
        /// </summary>
        [Fact]
        public void ANumberIsUsedByOnePlanOnly()
        {
            int id = AddPlan("PL-NO1");
            AddPlan("PL-NO2");
            // Refused with IsSuccess false and Code 100000003.
            var duplicate = Post("AddPlanInfo", new { No = "PL-NO1", Name = "重复" });
            Assert.False((bool)duplicate["IsSuccess"]);
            Assert.Equal(100000003, (int)duplicate["Code"]);

            var plan = Get($"GetPlanInfoById?id={id}")["Data"];
            plan["No"] = "PL-NO2";
            // Taking another plan's number is refused as well.
            Assert.False((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            plan["No"] = "PL-NO1";
            plan["Name"] = "改名";
            Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            Assert.Equal("改名", (string)Get($"GetPlanInfoById?id={id}")["Data"]["Name"]);
            // An unknown id fails. This is checked without the Get helper, since that helper would
            // assert success.
            Assert.False((bool)TestServer.Get("api/Plan/GetPlanInfoById?id=999999&token=" + TestServer.Token)["IsSuccess"]);
        }

        /// <summary>
        /// Sets up two plans whose numbers share the prefix "PL-LIST": one with Type 2 and Status
        /// 1, the other with Type 3 and Status 5. The second gets a team whose charger member is
        /// the staff, and a Type 5 group with a task charged to the same staff. Each list endpoint
        /// must then pick the right plan.
        /// </summary>
        [Fact]
        public void ListsSelectByKeyFieldsStatusTeamAndTaskCharger()
        {
            var charger = TestServer.Add(new StaffInfo { Name = "计划负责人" });
            int draft = AddPlan("PL-LIST1", 2, 1);
            int approved = AddPlan("PL-LIST2", 3, 5);
            var team = TestServer.Add(new PlanTeam { PlanId = approved, Name = "队" });
            TestServer.Add(new PlanTeamMenber { PlanTeamId = team.Id, StaffId = charger.Id, IsCharger = 1 });
            TestServer.Add(new PlanTask { PlanId = approved, GroupId = TestServer.Add(new PlanGroup { PlanId = approved, Type = 5 }).Id, ChargerId = charger.Id, Name = "带队" });

            // With staffId 0 both plans are listed, and the plan added first comes first in Data.
            var byKey = Get("GetPlanInfosByPage?pageIndex=1&pageSize=10&keyWord=PL-LIST&staffId=0");
            Assert.Equal(2, (int)byKey["TotalCount"]);
            Assert.Equal(draft, (int)byKey["Data"][0]["Id"]);
            var byFields = Post("GetPlanInfosByPage", new { No = "PL-LIST2", Type = 3 }, 1, 10);
            Assert.Equal(approved, (int)byFields["Data"].Single()["Id"]);
            // Status 1 doesn't match the Status 5 plan, so a matching No alone is not enough.
            Assert.Empty(Post("GetPlanInfosByPage", new { No = "PL-LIST2", Status = 1 }, 1, 10)["Data"]);
            Assert.Equal(approved, (int)Get($"GetPlanInfosOfChagerByPage?pageIndex=1&pageSize=10&keyWord=PL-LIST&staffId={charger.Id}")["Data"].Single()["Id"]);
            // This endpoint takes its keyword as "keyword" in lower case and no staffId, and lists
            // only the Status 5 plan.
            Assert.Equal(approved, (int)Get("GetPlanInfosByPageOfApproved?pageIndex=1&pageSize=10&keyword=PL-LIST")["Data"].Single()["Id"]);
            // An empty keyWord still finds the plan through the task's charger.
            Assert.Equal(approved, (int)Get($"GetPlanInfosOfTaskChagerByPage?pageIndex=1&pageSize=10&keyWord=&staffId={charger.Id}")["Data"].Single()["Id"]);
        }

        /// <summary>
        /// Rights come from the UserInfo row whose StaffNo matches the staff's No. With RepairRight
        /// "" the list holds only the plan that names that staff as AplicationId. With RepairRight
        /// "0" it holds the other plan and not that one.
        /// </summary>
        [Fact]
        public void AStaffWithoutPlanningRightsSeesOnlyTheirOwnPlans()
        {
            var plain = TestServer.Add(new StaffInfo { Name = "普通员工", No = "PL-S1" });
            var planner = TestServer.Add(new StaffInfo { Name = "计划员", No = "PL-S2" });
            TestServer.Add(new UserInfo { UserName = "pl-plain", StaffNo = "PL-S1", RepairRight = "" });
            TestServer.Add(new UserInfo { UserName = "pl-planner", StaffNo = "PL-S2", RepairRight = "0" });
            // The id is read with Value<int>() from the answer's Data.
            int own = Post("AddPlanInfo", new { No = "PL-RIGHT1", Name = "自己的", AplicationId = plain.Id })["Data"]["Id"].Value<int>();
            // Added without an AplicationId, with Status 2.
            int others = AddPlan("PL-RIGHT2", 1, 2);

            Assert.Equal(own, (int)Get($"GetPlanInfosByPage?pageIndex=1&pageSize=10&keyWord=PL-RIGHT&staffId={plain.Id}")["Data"].Single()["Id"]);
            Assert.Equal(others, (int)Get($"GetPlanInfosByPage?pageIndex=1&pageSize=10&keyWord=PL-RIGHT&staffId={planner.Id}")["Data"].Single()["Id"]);
        }

        /// <summary>
        /// Changing the status to 2 must write a history snapshot of the whole tree. The history
        /// lists by keyword and by condition must agree on its HistoryPlanId.
        /// </summary>
        [Fact]
        public void ApprovalTakesASnapshotThatTheHistoryReadsReturn()
        {
            AddPlan("PL-HIS0"); // so that the plan's id and its history's id differ
            var plan = FilledPlan("PL-HIS");
            int id = (int)plan["Id"];
            plan["Status"] = 2; // ApproveOutside
            // The full read-back tree is posted with the new status.
            var approved = Post("ChangePlanInfoStatus", plan);
            Assert.True((bool)approved["IsSuccess"], (string)approved["Message"]);

            var page = Get("GetHistoryPlanInfosByPage?pageIndex=1&pageSize=10&keyWord=PL-HIS");
            Assert.Equal(1, (int)page["TotalCount"]);
            int historyId = (int)page["Data"].Single()["HistoryPlanId"];
            Assert.Equal(historyId, (int)Post("GetHistoryPlanInfosByPage", new { No = "PL-HIS" }, 1, 10)["Data"].Single()["HistoryPlanId"]);

            var history = Get($"GetHistoryPlanInfoById?historyPlanId={historyId}")["Data"];
            // The snapshot's Id is the plan's id, and its groups carry that id as PlanId.
            Assert.Equal(id, (int)history["Id"]);
            var system = history["PlatformSystemInfos"].Single();
            Assert.Equal("计划系统PL-HIS", (string)system["SystemInfo"]["Name"]);
            Assert.Equal("系统文档PL-HIS", (string)system["PlatformSystemInerTypeInfos"].Single()["PlatformSystemDocmentInfos"].Single()["Name"]);
            var groups = history["PlanGroupInfos"];
            Assert.All(groups, g => Assert.Equal(id, (int)g["PlanId"]));
            Assert.Equal("装备一", (string)groups.Single(g => (int)g["Type"] == 0)["PlatformEquipmentInfos"].Single()["Name"]);
            Assert.Equal("年检任务", (string)groups.Single(g => (int)g["Type"] == 5)["PlanTaskInfos"].Single()["TaskType"]);
            Assert.Equal("制动", (string)groups.Single(g => (int)g["Type"] == 6)["YearlySpectionItemInfos"].Single()["ItemName"]);
            // GetNearrestHistoryPlanInfoById, looked up by plan id, returns this same snapshot.
            Assert.Equal(historyId, (int)Get($"GetNearrestHistoryPlanInfoById?planId={id}")["Data"]["HistoryPlanId"]);

            // A new plan without history fails with the message "没有历史记录". It is read without the
            // Get helper because the failure is expected.
            var none = TestServer.Get($"api/Plan/GetNearrestHistoryPlanInfoById?planId={AddPlan("PL-HIS2")}&token={TestServer.Token}");
            Assert.False((bool)none["IsSuccess"]);
            Assert.Equal("没有历史记录", (string)none["Message"]);
        }

        /// <summary>
        /// A status change stores the text field sent with it: RebackReason with Status 0, and
        /// ApplyKnotRemark with Status 3, which also becomes the plan's status.
        /// </summary>
        [Fact]
        public void RejectionAndKnotStoreTheirReasons()
        {
            int id = AddPlan("PL-ST");
            var plan = Get($"GetPlanInfoById?id={id}")["Data"];
            plan["Status"] = 0; // ApproveReback, no history yet
            plan["RebackReason"] = "退回原因";
            Assert.True((bool)Post("ChangePlanInfoStatus", plan)["IsSuccess"]);
            Assert.Equal("退回原因", (string)Get($"GetPlanInfoById?id={id}")["Data"]["RebackReason"]);

            // The same JSON is reused, so RebackReason is sent again with this change.
            plan["Status"] = 3; // ApplyKnot
            plan["ApplyKnotRemark"] = "结题说明";
            Assert.True((bool)Post("ChangePlanInfoStatus", plan)["IsSuccess"]);
            var knot = Get($"GetPlanInfoById?id={id}")["Data"];
            Assert.Equal(3, (int)knot["Status"]);
            Assert.Equal("结题说明", (string)knot["ApplyKnotRemark"]);
        }

        /// <summary>
        /// A batch delete succeeds as a whole while removing only the plan added at Status 0. The
        /// FilledPlan plan goes together with its groups and systems, while the one at Status 3
        /// stays.
        /// </summary>
        [Fact]
        public void DeleteRemovesEarlyPlansWithTheirGroupsAndSkipsLaterOnes()
        {
            var early = FilledPlan("PL-DEL1");
            int later = AddPlan("PL-DEL2", 2, 3);
            var deleted = Post("DeletePlanInfos", new object[] { new { Id = (int)early["Id"] }, new { Id = later } });
            Assert.True((bool)deleted["IsSuccess"], (string)deleted["Message"]);
            using (var db = TestServer.Db())
            {
                int earlyId = (int)early["Id"];
                Assert.Null(db.PlanInfoes.FirstOrDefault(p => p.Id == earlyId));
                Assert.Empty(db.PlanGroups.Where(g => g.PlanId == earlyId));
                Assert.Empty(db.PlanProductionSystems.Where(s => s.PlanId == earlyId));
                Assert.NotNull(db.PlanInfoes.FirstOrDefault(p => p.Id == later));
            }
        }

        /// <summary>
        /// A plan at Status 9 gets a Type 4 group holding a change line with Operation 4 for new
        /// platform equipment. The Status sent in the request decides the outcome: 8 creates
        /// nothing, while 9 creates the equipment under the group's id.
        /// </summary>
        [Fact]
        public void AClosedPlansEquipmentChangesReachThePlatformConfiguration()
        {
            int id = AddPlan("PL-EQ", 2, 9);
            var group = TestServer.Add(new PlanGroup { PlanId = id, Type = 4 });
            TestServer.Add(new PlanChangeEquipment { GroupId = group.Id, Type = (int)Model.Enum.EquipemtType.PlatformEquipment, Operation = 4, NewName = "新装备PL-EQ", NewNo = "N1" });

            // The stored plan is at Status 9 in both calls; only the posted Status differs.
            Assert.True((bool)Post("ChangePlatformconfigByPlanChangeEquipment", new { Id = id, Status = 8 })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Empty(db.PlatformEquipments.Where(e => e.Name == "新装备PL-EQ"));
            }
            Assert.True((bool)Post("ChangePlatformconfigByPlanChangeEquipment", new { Id = id, Status = 9 })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                // PlatformConfigGorupId is set to the plan group's id.
                Assert.Equal(group.Id, db.PlatformEquipments.Single(e => e.Name == "新装备PL-EQ").PlatformConfigGorupId);
            }
        }

        /// <summary>
        /// Two platform system rows share one device, and the delete line names one of them through
        /// PlatDeviceId. Only that row may go; the other, with the same DeviceId, must stay.
        /// </summary>
        [Fact]
        public void AClosedPlansSystemDeviceRemovalTakesTheNamedRow()
        {
            int id = AddPlan("PL-SD", 2, 9);
            var group = TestServer.Add(new PlanGroup { PlanId = id, Type = 4 });
            var device = TestServer.Add(new DeviceInfo { Name = "系统设备PL-SD" });
            var kept = TestServer.Add(new PlatformSystemDevice { DeviceId = device.Id, No = "SD1" });
            var removed = TestServer.Add(new PlatformSystemDevice { DeviceId = device.Id, No = "SD2" });
            TestServer.Add(new PlanChangeEquipment { GroupId = group.Id, Type = (int)Model.Enum.EquipemtType.PlatformSystemDevice, Operation = (int)Model.Enum.OperationType.Delete, DeviceId = device.Id, PlatDeviceId = removed.Id });

            Assert.True((bool)Post("ChangePlatformconfigByPlanChangeEquipment", new { Id = id, Status = 9 })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.NotNull(db.PlatformSystemDevices.FirstOrDefault(d => d.Id == kept.Id));
                Assert.Null(db.PlatformSystemDevices.FirstOrDefault(d => d.Id == removed.Id));
            }
        }

        /// <summary>
        /// A repair line in a Type 4 group keeps its FK_Id on read back and takes a new FK_Id on
        /// the next save. A repair line left out of a save is deleted.
        /// </summary>
        [Fact]
        public void ARepairEquipmentLineKeepsItsLinkWhenReadBack()
        {
            int id = AddPlan("PL-FK");
            var device = TestServer.Add(new DeviceInfo { Name = "维修设备PL-FK" });
            var linked = TestServer.Add(new DeviceInfo { Name = "关联设备PL-FK" });
            var plan = Get($"GetPlanInfoById?id={id}")["Data"];
            // One group of Type 4 replaces the plan's groups; its single line points at the device
            // and links to the other device through FK_Id.
            plan["PlanGroupInfos"] = JArray.FromObject(new[] { new { Type = 4, Name = "维修", RepairEquipmentInfos = new[] { new { ObjId = device.Id, FK_Id = linked.Id, Operation = 5, Type = 9 } } } });
            Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            var line = Get($"GetPlanInfoById?id={id}")["Data"]["PlanGroupInfos"].Single()["RepairEquipmentInfos"].Single();
            Assert.Equal(linked.Id, (int)line["FK_Id"]);

            var relinked = TestServer.Add(new DeviceInfo { Name = "改关联设备PL-FK" });
            plan = Get($"GetPlanInfoById?id={id}")["Data"];
            // Only FK_Id changes in the read-back JSON before saving.
            plan["PlanGroupInfos"].Single()["RepairEquipmentInfos"].Single()["FK_Id"] = relinked.Id;
            Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            line = Get($"GetPlanInfoById?id={id}")["Data"]["PlanGroupInfos"].Single()["RepairEquipmentInfos"].Single();
            Assert.Equal(relinked.Id, (int)line["FK_Id"]);

            // A line added and left out on the next save is removed.
            plan = Get($"GetPlanInfoById?id={id}")["Data"];
            ((JArray)plan["PlanGroupInfos"].Single()["RepairEquipmentInfos"]).Add(JObject.FromObject(new { ObjId = device.Id, Operation = 5, Type = 9 }));
            // The new line has no Id, so the save adds it.
            Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            plan = Get($"GetPlanInfoById?id={id}")["Data"];
            var lines = (JArray)plan["PlanGroupInfos"].Single()["RepairEquipmentInfos"];
            // line still holds the first line read earlier, so the id that differs from it belongs
            // to the new line.
            int added = lines.Select(l => (int)l["Id"]).Single(i => i != (int)line["Id"]);
            lines.Single(l => (int)l["Id"] == added).Remove();
            Assert.True((bool)Post("ModifyPlanInfo", plan)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                // Null: the left-out line is deleted, not flagged.
                Assert.Null(db.PlanChangeEquipments.FirstOrDefault(e => e.Id == added));
            }
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // An unknown token in the query gets Code 100000005.
            Assert.Equal(100000005, (int)TestServer.Get("api/Plan/GetPlanInfoById?id=1&token=unknown")["Code"]);
        }
    }
}
