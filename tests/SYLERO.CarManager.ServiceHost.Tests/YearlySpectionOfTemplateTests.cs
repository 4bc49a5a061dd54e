/*
 * Exercises the yearly inspection template endpoints. Save posts a template through
 * SaveYearlySpectionOfTemplateInfo, which adds it when the payload has no Id and modifies the
 * template whose Id it carries. The tests read templates, their item lists and their history back
 * through GET actions. Systems and staff are seeded straight into the database. The Get helper
 * asserts success, so calls that must fail go to TestServer.Get directly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class YearlySpectionOfTemplateTests
    {
        /// <summary>
        /// pageIndex and pageSize travel in the envelope next to the serialized Data. They matter
        /// only for the POST list queries, where Data holds the filter.
        /// </summary>
        private static JObject Post(string action, object data, int pageIndex = 0, int pageSize = 0)
        {
            return TestServer.Post("api/YearlySpectionOfTemplate/" + action, new { Token = TestServer.Token, pageIndex, pageSize, Data = JsonConvert.SerializeObject(data) });
        }

        private static JToken Get(string actionAndQuery)
        {
            // actionAndQuery must already contain its question mark, since the token is appended
            // with an ampersand. The whole answer is returned, so callers pick Data or TotalCount
            // themselves.
            var answer = TestServer.Get("api/YearlySpectionOfTemplate/" + actionAndQuery + "&token=" + TestServer.Token);
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            return answer;
        }

        private static int Save(object template)
        {
            var saved = Post("SaveYearlySpectionOfTemplateInfo", template);
            Assert.True((bool)saved["IsSuccess"], (string)saved["Message"]);
            // Data holds the template id: the new one on add, and the same one on modify.
            return (int)saved["Data"];
        }

        [Fact]
        public void ASavedTemplateReadsBackAndASecondSaveModifiesIt()
        {
            var system = TestServer.Add(new SystemInfo { Name = "年检系统", No = "YS-1", DefinePersonId = 0 });
            var staff = TestServer.Add(new StaffInfo { Name = "年检人" });
            int id = Save(new
            {
                Name = "模板-存", SystemId = system.Id, StaffId = staff.Id, Remark = "备注",
                YearlySpectionItemInfos = new[] { new { ItemName = "制动", Content = "查制动" }, new { ItemName = "车灯", Content = "查车灯" } }
            });

            // The read joins in the names of the system and the staff member, and returns the
            // items in the order they were saved.
            var template = Get($"GetYearlySpectionOfTemplateInfoById?id={id}")["Data"];
            Assert.Equal("模板-存", (string)template["Name"]);
            Assert.Equal("年检系统", (string)template["SystemName"]);
            Assert.Equal("年检人", (string)template["StaffName"]);
            Assert.Equal(new[] { "制动", "车灯" }, template["YearlySpectionItemInfos"].Select(i => (string)i["ItemName"]));

            // The read-back template is edited: the first item's content changes, the second item
            // is dropped, and a new item without an Id is added. After the save, exactly the
            // posted items must remain: 再查制动, then 查轮对.
            template["Name"] = "模板-改";
            template["YearlySpectionItemInfos"][0]["Content"] = "再查制动";
            ((JArray)template["YearlySpectionItemInfos"]).RemoveAt(1);
            ((JArray)template["YearlySpectionItemInfos"]).Add(JObject.FromObject(new { ItemName = "轮对", Content = "查轮对" }));
            Assert.Equal(id, Save(template));
            var modified = Get($"GetYearlySpectionOfTemplateInfoById?id={id}")["Data"];
            Assert.Equal("模板-改", (string)modified["Name"]);
            Assert.Equal(new[] { "再查制动", "查轮对" }, modified["YearlySpectionItemInfos"].Select(i => (string)i["Content"]));

            // An Id that matches no template is refused rather than added. The unknown-id read
            // uses TestServer.Get because the local Get helper would fail the test.
            Assert.False((bool)Post("SaveYearlySpectionOfTemplateInfo", new { Id = 999999, Name = "无" })["IsSuccess"]);
            Assert.False((bool)TestServer.Get("api/YearlySpectionOfTemplate/GetYearlySpectionOfTemplateInfoById?id=999999&token=" + TestServer.Token)["IsSuccess"]);
        }

        [Fact]
        public void AModificationKeepsThePreviousTemplateAsHistory()
        {
            int id = Save(new { Name = "模板-史", SystemId = 0, YearlySpectionItemInfos = new[] { new { ItemName = "一", Content = "旧" } } });
            // Until the first modification there is no history, so the nearest-history read fails.
            Assert.False((bool)TestServer.Get($"api/YearlySpectionOfTemplate/GetNearestHistoyYearlySpectionOfTemplateInfo?yearlySpectionOfTemplateId={id}&token={TestServer.Token}")["IsSuccess"]);
            var template = Get($"GetYearlySpectionOfTemplateInfoById?id={id}")["Data"];
            template["YearlySpectionItemInfos"][0]["Content"] = "新";
            // Trace: the add stores the content 旧. The first save changes it to 新 and keeps a
            // history copy holding 旧. The second save renames the template to 模板-史2 and keeps a
            // copy holding 新. The page lists the newer copy first, and that copy is also the
            // nearest one.
            Save(template);
            template["Name"] = "模板-史2";
            Save(template);

            var page = Get($"GetHistoryYearlySpectionOfTemplateInfosByPage?pageIndex=1&pageSize=10&yearlySpectionOfTemplateId={id}&key=");
            Assert.Equal(2, (int)page["TotalCount"]);
            var nearest = Get($"GetNearestHistoyYearlySpectionOfTemplateInfo?yearlySpectionOfTemplateId={id}")["Data"];
            Assert.Equal((int)page["Data"][0]["Id"], (int)nearest["Id"]);
            Assert.Equal("新", (string)nearest["YearlySpectionItemInfos"].Single()["Content"]);
            var first = Get($"getHistoyYearlySpectionOfTemplateInfo?id={(int)page["Data"][1]["Id"]}")["Data"];
            Assert.Equal(id, (int)first["YearlySpectionOfTemplateId"]);
            Assert.Equal("旧", (string)first["YearlySpectionItemInfos"].Single()["Content"]);

            // Both history copies still carry the old name 模板-史, because only the live template
            // was renamed, so the Name filter of the POST form counts 2.
            var byName = Post("GetHistoryYearlySpectionOfTemplateInfosByPage", new { YearlySpectionOfTemplateId = id, Name = "模板-史" }, 1, 10);
            Assert.Equal(2, (int)byName["TotalCount"]);
            Assert.False((bool)TestServer.Get("api/YearlySpectionOfTemplate/getHistoyYearlySpectionOfTemplateInfo?id=999999&token=" + TestServer.Token)["IsSuccess"]);
        }

        [Fact]
        public void ListsSelectBySystemStaffAndName()
        {
            var system = TestServer.Add(new SystemInfo { Name = "年检系统-列", DefinePersonId = 0 });
            var staff = TestServer.Add(new StaffInfo { Name = "年检人-列" });
            // mine has a staff member and other has none. other was saved later and is expected
            // first in the system's list.
            int mine = Save(new { Name = "模板-列1", SystemId = system.Id, StaffId = staff.Id });
            int other = Save(new { Name = "模板-列2", SystemId = system.Id });

            var bySystem = Get($"GetYearlySpectionOfTemplateInfosByPage?pageIndex=1&pageSize=10&systemId={system.Id}&staffId=0&key=");
            Assert.Equal(2, (int)bySystem["TotalCount"]);
            Assert.Equal(other, (int)bySystem["Data"][0]["Id"]);
            // Filtering by staffId with the key 模板-列 finds only mine. The POST form with a Name
            // filter in Data finds only other.
            Assert.Equal(mine, (int)Get($"GetYearlySpectionOfTemplateInfosByPage?pageIndex=1&pageSize=10&systemId=0&staffId={staff.Id}&key=模板-列")["Data"].Single()["Id"]);
            Assert.Equal(other, (int)Post("GetYearlySpectionOfTemplateInfosByPage", new { Name = "模板-列2" }, 1, 10)["Data"].Single()["Id"]);
        }

        [Fact]
        public void StatusChangesForAProductionSystemThatHasATemplateAndDeleteRemovesIt()
        {
            var system = TestServer.Add(new SystemInfo { Name = "年检系统-状", DefinePersonId = 0 });
            int id = Save(new { Name = "模板-状", SystemId = system.Id, YearlySpectionItemInfos = new[] { new { ItemName = "一" } } });

            // The status change sends the template's SystemId. The same change with SystemId
            // 999999 is refused with Code 100000003.
            Assert.True((bool)Post("ChangeStausYearlySpectionOfTemplateInfo", new { Id = id, SystemId = system.Id, Status = 1 })["IsSuccess"]);
            Assert.Equal(1, (int)Get($"GetYearlySpectionOfTemplateInfoById?id={id}")["Data"]["Status"]);
            var refused = Post("ChangeStausYearlySpectionOfTemplateInfo", new { Id = id, SystemId = 999999, Status = 2 });
            Assert.False((bool)refused["IsSuccess"]);
            Assert.Equal(100000003, (int)refused["Code"]);

            // Unlike system deletion, the payload is one object, not a list. The template row and
            // its items, linked by TemplateId, are checked as gone in the database. Afterwards,
            // both delete and status change on that id fail.
            Assert.True((bool)Post("DeleteYearlySpectionOfTemplateInfo", new { Id = id })["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                Assert.Null(db.YearlySpectionOfTemplates.FirstOrDefault(t => t.Id == id));
                Assert.Empty(db.YearlySpectionOfTemplateItems.Where(i => i.TemplateId == id));
            }
            Assert.False((bool)Post("DeleteYearlySpectionOfTemplateInfo", new { Id = id })["IsSuccess"]);
            Assert.False((bool)Post("ChangeStausYearlySpectionOfTemplateInfo", new { Id = id, SystemId = system.Id, Status = 1 })["IsSuccess"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // An unknown token is answered with Code 100000005.
            Assert.Equal(100000005, (int)TestServer.Get("api/YearlySpectionOfTemplate/GetYearlySpectionOfTemplateInfoById?id=1&token=unknown")["Code"]);
        }
    }
}
