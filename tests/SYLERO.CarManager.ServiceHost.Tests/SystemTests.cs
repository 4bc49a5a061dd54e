/*
 * Drives the system endpoints through TestServer's in-memory host. AddSystem builds a system whose
 * one sub-type holds a device with a sub-part, a software, a document and a task, posts it, and
 * returns its new id. Each test then reads, modifies, approves, rejects, lists, deletes or
 * reassigns such systems over the API. All tests share one database for the run, so each test uses
 * its own system numbers, and some tests check the database directly through TestServer.Db.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using System.IO;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class SystemTests
    {
        /// <summary>
        /// Wraps the payload in the envelope these actions read: the token, a UserId, a pageIndex,
        /// and the data serialized a second time into a JSON string under Data, so the body's Data
        /// field is text rather than a nested object. userId is nonzero only in the reassignment
        /// test, where it carries the new owner.
        /// </summary>
        private static JObject Post(string action, object data, int userId = 0, int pageIndex = 0)
        {
            return TestServer.Post("api/System/" + action, new { Token = TestServer.Token, UserId = userId, pageIndex, Data = JsonConvert.SerializeObject(data) });
        }

        /// <summary>
        /// A system of one sub-type holding a device with a part, a software, a document and a task.
        /// </summary>
        private static int AddSystem(string no, int typeId, int staffId = 0)
        {
            // The device, software and document go straight into the database. The system tree
            // refers to them only by id, through DeviceId, DocmentId and a nested SoftWareInfo.Id.
            var device = TestServer.Add(new DeviceInfo { Name = "设备" + no, No = "D" + no });
            var soft = TestServer.Add(new SoftWareInfo { Name = "软件" + no });
            var doc = TestServer.Add(new DocmentInfo { Name = "文档" + no });
            var system = new
            {
                No = no, Name = "系统" + no, Model = "M" + no, TypeId = typeId, FactoryId = 0, DefinePersonId = staffId, IsEnable = true,
                SystemInerTypes = new[]
                {
                    new
                    {
                        // The device entry (Num 2, No SD1) carries one nested 子件集 entry for the
                        // same device (Num 1, No SD2). The live read expects that entry nested
                        // under the device, while the approval history lists the two as separate
                        // devices.
                        Name = "类" + no, Type = 0,
                        SystemDevices = new[] { new { DeviceId = device.Id, Num = 2, No = "SD1", 子件集 = new[] { new { DeviceId = device.Id, Num = 1, No = "SD2" } } } },
                        ProductionSoftWareInfos = new[] { new { SoftWareNo = "SW1", SoftWareInfo = new { Id = soft.Id } } },
                        SystemDocments = new[] { new { DocmentId = doc.Id, No = "DOC1", Extend = 0 } },
                        SystemTasks = new[] { new { Name = "任务" + no, No = "T1" } }
                    }
                }
            };
            // A successful add returns the new system id in Data; on failure, the assert shows the
            // server's Message.
            var added = Post("AddSystemInfo", system);
            Assert.True((bool)added["IsSuccess"], (string)added["Message"]);
            return (int)added["Data"];
        }

        [Fact]
        public void AddedSystemReadsBackWithItsSubTypeTree()
        {
            var type = TestServer.Add(new SystemType { TypeName = "系统类型-增" });
            int id = AddSystem("SYS-ADD", type.Id);

            // The read by id is expected to join in the type name and rebuild every child list:
            // one sub-type, one device with Num 2 whose nested entry is SD2, the software number,
            // the document's own name through DocmentInfo, and the task.
            var read = TestServer.Get($"api/System/GetSystemInfoById?id={id}&token={TestServer.Token}");
            Assert.True((bool)read["IsSuccess"], (string)read["Message"]);
            var data = read["Data"];
            Assert.Equal("系统SYS-ADD", (string)data["Name"]);
            Assert.Equal("系统类型-增", (string)data["TypeName"]);
            var iner = data["SystemInerTypes"].Single();
            var device = iner["SystemDevices"].Single();
            Assert.Equal(2, (int)device["Num"]);
            Assert.Equal("SD2", (string)device["子件集"].Single()["No"]);
            Assert.Equal("SW1", (string)iner["ProductionSoftWareInfos"].Single()["SoftWareNo"]);
            Assert.Equal("文档SYS-ADD", (string)iner["SystemDocments"].Single()["DocmentInfo"]["Name"]);
            Assert.Equal("任务SYS-ADD", (string)iner["SystemTasks"].Single()["Name"]);

            // A second add reusing the number SYS-ADD must fail, even with no type or sub-types in
            // the payload. The id 999999 is expected to be absent from the fresh database.
            var duplicate = Post("AddSystemInfo", new { No = "SYS-ADD", Name = "重复" });
            Assert.False((bool)duplicate["IsSuccess"]);
            Assert.Equal(100000003, (int)duplicate["Code"]);
            Assert.False((bool)TestServer.Get($"api/System/GetSystemInfoById?id=999999&token={TestServer.Token}")["IsSuccess"]);
        }

        [Fact]
        public void ModifiedSystemStoresItsFieldsAndDropsChildrenLeftOut()
        {
            // SYS-MOD2 exists so that the last step of this test has another system's number to
            // collide with.
            int id = AddSystem("SYS-MOD", 0);
            AddSystem("SYS-MOD2", 0);
            // The whole read-back object is edited and posted as it is, so ModifySystemInfo
            // receives the stored system with only the name, the sub-type name and the task list
            // changed.
            var system = TestServer.Get($"api/System/GetSystemInfoById?id={id}&token={TestServer.Token}")["Data"];
            system["Name"] = "改名";
            var iner = system["SystemInerTypes"][0];
            // The emptied task list reads back empty, which shows that children left out of a
            // modify are removed. The untouched device list still reads back as one device, not as
            // the device plus its sub-part.
            iner["SystemTasks"] = new JArray();
            iner["Name"] = "新类名";

            var modified = Post("ModifySystemInfo", system);
            Assert.True((bool)modified["IsSuccess"], (string)modified["Message"]);
            var read = TestServer.Get($"api/System/GetSystemInfoById?id={id}&token={TestServer.Token}")["Data"];
            Assert.Equal("改名", (string)read["Name"]);
            Assert.Equal("新类名", (string)read["SystemInerTypes"][0]["Name"]);
            Assert.Empty(read["SystemInerTypes"][0]["SystemTasks"]);
            Assert.Single(read["SystemInerTypes"][0]["SystemDevices"]);

            // Taking the number of SYS-MOD2 is refused on modify, just as a reused number is
            // refused on add.
            system["No"] = "SYS-MOD2";
            Assert.False((bool)Post("ModifySystemInfo", system)["IsSuccess"]);
        }

        [Fact]
        public void ApprovalTakesAHistorySnapshotAndRejectionRestoresIt()
        {
            int id = AddSystem("SYS-HIS", 0);
            var system = TestServer.Get($"api/System/GetSystemInfoById?id={id}&token={TestServer.Token}")["Data"];
            system["Status"] = 2; // CheckSuccess
            // Approval with status 2 is expected to write exactly one history row, and both the
            // paged history list and GetNearHistorySystemInfo return that row.
            Assert.True((bool)Post("ChangSystemStatus", system)["IsSuccess"]);

            var page = TestServer.Get($"api/System/GetHistorySystemInfosBySystemId?pageIndex=1&pageSize=10&key=&systemId={id}&token={TestServer.Token}");
            Assert.Equal(1, (int)page["TotalCount"]);
            int historyId = (int)page["Data"].Single()["Id"];
            var near = TestServer.Get($"api/System/GetNearHistorySystemInfo?systemId={id}&token={TestServer.Token}")["Data"];
            Assert.Equal(historyId, (int)near["Id"]);
            // The snapshot holds the whole tree, but flattened: the device and its nested SD2
            // entry appear as two SystemDevices, where the live read shows one.
            var history = TestServer.Get($"api/System/GetHistorySystemInfoById?id={historyId}&token={TestServer.Token}")["Data"];
            Assert.Equal("系统SYS-HIS", (string)history["Name"]);
            var iner = history["SystemInerTypes"].Single();
            Assert.Equal(2, iner["SystemDevices"].Count());
            Assert.Equal("SW1", (string)iner["ProductionSoftWareInfos"].Single()["SoftWareNo"]);
            Assert.Equal("任务SYS-HIS", (string)iner["SystemTasks"].Single()["Name"]);

            // The system is renamed and set to status 3 through a plain modify, then rejected with
            // status 1 and a reason. The rejection brings back the snapshot's name but keeps the
            // new status and the reason, so a rejection after an edit undoes the edit.
            system["Name"] = "改过的";
            system["Status"] = 3;
            Assert.True((bool)Post("ModifySystemInfo", system)["IsSuccess"]);
            system["Status"] = 1; // Back
            system["RebackeReson"] = "不行";
            Assert.True((bool)Post("ChangSystemStatus", system)["IsSuccess"]);
            var back = TestServer.Get($"api/System/GetSystemInfoById?id={id}&token={TestServer.Token}")["Data"];
            Assert.Equal("系统SYS-HIS", (string)back["Name"]);
            Assert.Equal(1, (int)back["Status"]);
            Assert.Equal("不行", (string)back["RebackeReson"]);

            // Both history reads fail for an unknown id.
            Assert.False((bool)TestServer.Get($"api/System/GetNearHistorySystemInfo?systemId=999999&token={TestServer.Token}")["IsSuccess"]);
            Assert.False((bool)TestServer.Get($"api/System/GetHistorySystemInfoById?id=999999&token={TestServer.Token}")["IsSuccess"]);
        }

        [Fact]
        public void ListsSelectByTypeKeyOwnerAndStatus()
        {
            var type = TestServer.Add(new SystemType { TypeName = "系统类型-查" });
            var staff = TestServer.Add(new StaffInfo { Name = "系统负责人" });
            // pending keeps the status a new add gives it and has staff as its define person.
            // approved is moved to status 2 and has no owner, so each filter below singles out one
            // of the two.
            int pending = AddSystem("SYS-Q1", type.Id, staff.Id);
            int approved = AddSystem("SYS-Q2", type.Id);
            var system = TestServer.Get($"api/System/GetSystemInfoById?id={approved}&token={TestServer.Token}")["Data"];
            system["Status"] = 2;
            Assert.True((bool)Post("ChangSystemStatus", system)["IsSuccess"]);

            // GetAllSystemInfos is expected to list the approved system and leave the unapproved
            // one out.
            var all = TestServer.Get($"api/System/GetAllSystemInfos?token={TestServer.Token}")["Data"];
            Assert.Contains(all, s => (int)s["Id"] == approved);
            Assert.DoesNotContain(all, s => (int)s["Id"] == pending);

            // Filtering by type alone finds both systems, with pending first. Adding the owner and
            // the key SYS-Q narrows the result to pending.
            var byType = TestServer.Get($"api/System/GetSystemInfosByPage?pageIndex=1&pageSize=10&keyWord=&typeId={type.Id}&staffId=0&token={TestServer.Token}");
            Assert.Equal(2, (int)byType["TotalCount"]);
            Assert.Equal(pending, (int)byType["Data"][0]["Id"]);
            var byOwner = TestServer.Get($"api/System/GetSystemInfosByPage?pageIndex=1&pageSize=10&keyWord=SYS-Q&typeId=0&staffId={staff.Id}&token={TestServer.Token}");
            Assert.Equal(pending, (int)byOwner["Data"].Single()["Id"]);
            // The manager list with key SYS-Q2 finds approved. With the owner added, it finds
            // pending, so this list also filters by staffId.
            var ofManager = TestServer.Get($"api/System/GetSystemInfosByPageOfManager?pageIndex=1&pageSize=10&keyWord=SYS-Q2&typeId={type.Id}&staffId=0&token={TestServer.Token}");
            Assert.Equal(approved, (int)ofManager["Data"].Single()["Id"]);
            var ofManagerByOwner = TestServer.Get($"api/System/GetSystemInfosByPageOfManager?pageIndex=1&pageSize=10&keyWord=SYS-Q&typeId={type.Id}&staffId={staff.Id}&token={TestServer.Token}");
            Assert.Equal(pending, (int)ofManagerByOwner["Data"].Single()["Id"]);
        }

        [Fact]
        public void DeleteRemovesAFreeSystemKeepsAUsedOneFlaggedAndRefusesAnUnknownId()
        {
            // A ProductionSystem row pointing at used is what makes that system count as in use.
            int free = AddSystem("SYS-DEL1", 0);
            int used = AddSystem("SYS-DEL2", 0);
            TestServer.Add(new ProductionSystem { SystemId = used });

            // A list holding only an unknown id must fail.
            Assert.False((bool)Post("DeleteSystemInfo", new[] { new { Id = 999999 } })["IsSuccess"]);
            // Both ids go in one call. free is removed together with its sub-types, while used
            // stays in the table with IsDelete set to 1; both results are checked straight through
            // the database context.
            var deleted = Post("DeleteSystemInfo", new[] { new { Id = free }, new { Id = used } });
            Assert.True((bool)deleted["IsSuccess"], (string)deleted["Message"]);
            using (var db = TestServer.Db())
            {
                Assert.Null(db.SystemInfoes.FirstOrDefault(s => s.Id == free));
                Assert.Empty(db.SystemInerTypes.Where(t => t.SystemId == free));
                Assert.Equal(1, db.SystemInfoes.Single(s => s.Id == used).IsDelete);
            }
        }

        [Fact]
        public void ChangeDefinePersonMovesTheSystemsToTheUser()
        {
            // The new owner goes in the envelope's UserId, not in Data, which only names the
            // systems by Id and No.
            var staff = TestServer.Add(new StaffInfo { Name = "新负责人" });
            TestServer.Register();
            int id = AddSystem("SYS-DEF", 0);

            var changed = Post("ChangeDefinePerson", new[] { new { Id = id, No = "SYS-DEF" } }, staff.Id);
            Assert.True((bool)changed["IsSuccess"], (string)changed["Message"]);
            Assert.Equal(staff.Id, (int)TestServer.Get($"api/System/GetSystemInfoById?id={id}&token={TestServer.Token}")["Data"]["DefinePersonId"]);
            // The reassignment is expected to append text naming the system number SYS-DEF to
            // Operation.log, in the Logs folder of the program's data directory.
            string log = File.ReadAllText(Path.Combine(CommonHelper.DataDirectory, "Logs", "Operation.log"));
            Assert.Contains("将产品编号为SYS-DEF的产品的产品经理由", log);
            // A list with an unknown id makes the whole call fail.
            Assert.False((bool)Post("ChangeDefinePerson", new[] { new { Id = 999999 } }, staff.Id)["IsSuccess"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // An unknown token is answered with Code 100000005 instead of data.
            Assert.Equal(100000005, (int)TestServer.Get("api/System/GetAllSystemInfos?token=unknown")["Code"]);
        }
    }
}
