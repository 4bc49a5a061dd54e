/*
 * Exercises the SoftWare API through TestServer and checks both the JSON answers and the rows that
 * TestServer.Db() reads back. Post serializes each payload into a JSON string under Data and sends
 * it next to the shared TestServer.Token. Get builds a relative URL that appends the token as a
 * further query parameter. Software builds a complete payload with fixed field values. AddSoftware
 * posts that payload, asserts success and loads the stored row by name and version, so most tests
 * set up their rows through it. Each test uses its own names, which lets name-based lookups find
 * only its own rows.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class SoftWareTests
    {
        /// <summary>
        /// Data goes out as a string field holding serialized JSON, not as a nested object. The
        /// token rides beside it in the same body.
        /// </summary>
        private static JObject Post(string action, object data)
        {
            return TestServer.Post("api/SoftWare/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data) });
        }

        /// <summary>
        /// The token is joined with "&amp;", so actionAndQuery must already contain "?" and a first
        /// parameter, as every caller's string does.
        /// </summary>
        private static string Get(string actionAndQuery)
        {
            return "api/SoftWare/" + actionAndQuery + "&token=" + TestServer.Token;
        }

        /// <summary>
        /// An id of 0 makes the payload an add, and passing a stored id turns the same payload into
        /// a modify request. FTPPath is derived from the name, so "新增软件" gives "/sw/新增软件.zip",
        /// which is the value asserted after the lookup by id.
        /// </summary>
        private static object Software(string name, string version, int typeId = 0, int id = 0)
        {
            return new { Id = id, Name = name, Version = version, TypeId = typeId, Describe = "描述", Maintenancer = "维护人", Phone = "010", MobilePhone = "139", FTPPath = "/sw/" + name + ".zip", FileSize = 30, IsOverdue = 0 };
        }

        /// <summary>
        /// Single on name and version throws if that pair was already stored twice, so callers pass
        /// a pair not yet used in the database.
        /// </summary>
        private static SoftWareInfo AddSoftware(string name, string version, int typeId = 0)
        {
            var answer = Post("AddSoftWare", Software(name, version, typeId));
            // The server's Message becomes the assertion text, so a failed add shows the server's
            // reason.
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            using (var db = TestServer.Db())
            {
                return db.SoftWareInfoes.Single(s => s.Name == name && s.Version == version);
            }
        }

        [Fact]
        public void AddSoftWareStoresTheSoftwareWithItsHistoryAndRefusesTheSameNameAndVersion()
        {
            var type = TestServer.Add(new SoftWareType { TypeName = "工具软件" });
            SoftWareInfo software = null;
            // software is assigned inside the lambda so the add runs within the Notices.Expect
            // scope keyed "FF0E01". It is declared as null first because the lambda cannot return
            // it.
            Notices.Expect("FF0E01", () => software = AddSoftware("新增软件", "1.0", type.Id));

            // The answer carries TypeName, so it holds the type row's name, not only the TypeId.
            var info = TestServer.Get(Get("GetSoftWareById?id=" + software.Id))["Data"];
            Assert.Equal("1.0", (string)info["Version"]);
            Assert.Equal("工具软件", (string)info["TypeName"]);
            Assert.Equal("/sw/新增软件.zip", (string)info["FTPPath"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal("新增软件信息", db.HistorySoftWares.Single(h => h.SoftWareId == software.Id).OperaString);
            }

            var refused = Post("AddSoftWare", Software("新增软件", "1.0"));
            Assert.Equal(100000003, (int)refused["Code"]);
            Assert.Contains("新增软件", (string)refused["Message"]);
            Assert.True((bool)Post("AddSoftWare", Software("新增软件", "2.0"))["IsSuccess"]);

            // For a missing id, the message must contain that id.
            Assert.Contains("99999", (string)TestServer.Get(Get("GetSoftWareById?id=99999"))["Message"]);
        }

        [Fact]
        public void ModyfySoftWareWritesTheChangeAndItsHistoryThatGetHistorySoftWareInfosBysoftIdPages()
        {
            var software = AddSoftware("修改软件", "1.0");
            // Only the version changes, from 1.0 to 1.1, and the stored id is passed so the row is
            // changed in place.
            Notices.Expect("FF0E02", () => Assert.True((bool)Post("ModyfySoftWare", Software("修改软件", "1.1", 0, software.Id))["IsSuccess"]));
            using (var db = TestServer.Db())
            {
                Assert.Equal("1.1", db.SoftWareInfoes.Single(s => s.Id == software.Id).Version);
            }

            // With pageSize=1 the TotalCount of 2 counts the add and the modify history rows. The
            // single row returned is the modify, so history pages newest first.
            var page = TestServer.Get(Get("GetHistorySoftWareInfosBysoftId?pageIndex=1&pageSize=1&id=" + software.Id));
            Assert.Equal(2, (int)page["TotalCount"]);
            var newest = page["Data"].Single();
            Assert.Equal("修改软件信息", (string)newest["OperaString"]);
            Assert.Equal("1.1", (string)newest["Version"]);
            Assert.True((bool)newest["IsHistory"]);

            // An unknown id is refused with the same code as a duplicate pair.
            Assert.Equal(100000003, (int)Post("ModyfySoftWare", Software("没有的软件", "1.0", 0, 99999))["Code"]);
        }

        [Fact]
        public void ModyfySoftWareRefusesTheNameAndVersionOfAnotherSoftware()
        {
            AddSoftware("占用软件", "1.0");
            var software = AddSoftware("改名软件", "1.0");
            // Taking another row's name and version is refused. The earlier modify kept its own
            // name, so the check skips the row being changed.
            Assert.Contains("已经存在", (string)Post("ModyfySoftWare", Software("占用软件", "1.0", 0, software.Id))["Message"]);
        }

        [Fact]
        public void DeleteSoftWareVoidsAUsedSoftwareRemovesAnotherAndRefusesAMissingOne()
        {
            var used = AddSoftware("在用软件", "1.0");
            var plain = AddSoftware("闲置软件", "1.0");
            // Linking a ProductionSoftWare row to used is what puts it in use for the delete
            // below.
            TestServer.Add(new ProductionSoftWare { SoftWareId = used.Id });

            // A batch holding any missing id is refused with that id in the message. Since the
            // next batch deletes plain successfully, this refusal removed nothing.
            var refused = Post("DeleteSoftWare", new[] { new { plain.Id }, new { Id = 99999 } });
            Assert.Equal(100000003, (int)refused["Code"]);
            Assert.Contains("99999", (string)refused["Message"]);

            // In one batch the linked row is voided, with IsDelete set to 1, while the unlinked
            // row leaves the table. Each gets its own history text.
            Notices.Expect("FF0E03", () => Assert.True((bool)Post("DeleteSoftWare", new[] { new { used.Id }, new { plain.Id } })["IsSuccess"]));
            using (var db = TestServer.Db())
            {
                Assert.Equal(1, db.SoftWareInfoes.Single(s => s.Id == used.Id).IsDelete);
                Assert.False(db.SoftWareInfoes.Any(s => s.Id == plain.Id));
                // Each software also has its add history, so ordering by Id descending picks the
                // latest entry.
                Assert.Equal("作废软件信息", db.HistorySoftWares.Where(h => h.SoftWareId == used.Id).OrderByDescending(h => h.Id).First().OperaString);
                Assert.Equal("删除软件信息", db.HistorySoftWares.Where(h => h.SoftWareId == plain.Id).OrderByDescending(h => h.Id).First().OperaString);
            }
            // A voided software is gone for the lookup, and its name and version may be added again.
            Assert.Equal(100000003, (int)TestServer.Get(Get("GetSoftWareById?id=" + used.Id))["Code"]);
            Assert.True((bool)Post("AddSoftWare", Software("在用软件", "1.0"))["IsSuccess"]);
        }

        [Fact]
        public void GetSoftWaresByPageSelectsByTypeOrByKeyWordNewestFirst()
        {
            var type = TestServer.Add(new SoftWareType { TypeName = "分页类型" });
            var older = AddSoftware("分页软件甲", "1.0", type.Id);
            var newer = AddSoftware("分页软件乙", "1.0", type.Id);
            // Inserted straight into the database with IsDelete 1, so it is the newest row of the
            // type but voided.
            var voided = TestServer.Add(new SoftWareInfo { Name = "分页软件丙", TypeId = type.Id, IsDelete = 1 });

            // With an empty keyword and a typeId, TotalCount is 2, so the voided row is left out.
            // With pageSize 1 the only row returned is newer, so the list is newest first.
            var page = TestServer.Get(Get("GetSoftWaresByPage?pageIndex=1&pageSize=1&keyWord=&typeId=" + type.Id));
            Assert.Equal(2, (int)page["TotalCount"]);
            Assert.Equal(newer.Id, (int)page["Data"].Single()["Id"]);

            // The keyword alone does not leave out voided rows.
            page = TestServer.Get(Get("GetSoftWaresByPage?pageIndex=2&pageSize=2&keyWord=分页软件&typeId=0"));
            // All three rows count here. Newest first puts the voided row and newer on page 1,
            // leaving older alone on page 2.
            Assert.Equal(3, (int)page["TotalCount"]);
            Assert.Equal(older.Id, (int)page["Data"].Single()["Id"]);
        }

        [Fact]
        public void GetAllSoftwareInfosByPageListsSystemAndGeneralSoftwareByProjectTypeNameAndDate()
        {
            // The project, production, system, inner type and ProductionSoftWare rows form the
            // chain that ties the software to this project.
            var project = TestServer.Add(new ProjectManagement { ProjectName = "软件项目", ProjectNo = "P-02" });
            var production = TestServer.Add(new ProductionInfo { ProjectId = project.Id });
            var system = TestServer.Add(new ProductionSystem { ProductionId = production.Id, SystemName = "系统乙", SystemNo = "S-02" });
            var inerType = TestServer.Add(new ProductSystemInerType { ProductionSystemId = system.Id });
            var software = AddSoftware("系统软件", "1.0");
            TestServer.Add(new ProductionSoftWare { ProductionSystemInerTypeId = inerType.Id, SoftWareId = software.Id });
            // A software stored without a name does not break the filter by name.
            Assert.True((bool)Post("AddSoftWare", new { Version = "1.0", FTPPath = "/sw/无名软件.zip" })["IsSuccess"]);

            // This endpoint takes paging and dates at the top level of the body beside Data, so it
            // is posted directly instead of through the Post helper. The result shows names
            // combined as "Name(No)" and Type 1 for the linked software.
            var page = TestServer.Post("api/SoftWare/GetAllSoftwareInfosByPage", new { Token = TestServer.Token, pageIndex = 1, pageSize = 10, Data = JsonConvert.SerializeObject(new { ProjectId = project.Id }) });
            Assert.True((bool)page["IsSuccess"], (string)page["Message"]);
            var row = page["Data"].Single();
            Assert.Equal("系统软件", (string)row["SoftwareName"]);
            Assert.Equal("软件项目(P-02)", (string)row["ProjectName"]);
            Assert.Equal("系统乙(S-02)", (string)row["SystemName"]);
            Assert.Equal(1, (int)row["Type"]);

            // With Type 3 and a name filter, the same software comes back with empty strings for
            // project and system. Today's date range covers the software just added.
            page = TestServer.Post("api/SoftWare/GetAllSoftwareInfosByPage", new { Token = TestServer.Token, pageIndex = 1, pageSize = 10, StartDate = DateTime.Today, EndDate = DateTime.Today, Data = JsonConvert.SerializeObject(new { Type = 3, SoftwareName = "系统软件" }) });
            row = page["Data"].Single();
            Assert.Equal(software.Id, (int)row["SoftwareId"]);
            Assert.Equal("", (string)row["ProjectName"]);
            Assert.Equal("", (string)row["SystemName"]);

            // A range starting tomorrow returns nothing, so the dates do filter the rows.
            page = TestServer.Post("api/SoftWare/GetAllSoftwareInfosByPage", new { Token = TestServer.Token, pageIndex = 1, pageSize = 10, StartDate = DateTime.Today.AddDays(1), EndDate = DateTime.Today.AddDays(2), Data = JsonConvert.SerializeObject(new { SoftwareName = "系统软件" }) });
            Assert.Empty(page["Data"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // An unknown token gets code 100000005 whether it arrives as a query parameter or in a
            // POST body.
            Assert.Equal(100000005, (int)TestServer.Get("api/SoftWare/GetSoftWareById?id=1&token=unknown")["Code"]);
            Assert.Equal(100000005, (int)TestServer.Post("api/SoftWare/AddSoftWare", new { Token = "unknown", Data = "{}" })["Code"]);
        }
    }
}
