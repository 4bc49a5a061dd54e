/*
 * Exercises the document endpoints under api/Docment end to end through TestServer: adding,
 * modifying, voiding or deleting documents, paging lists and history, and managing a tree of
 * document types. Requests go through small helpers that put the shared token on every call, and
 * the answers are checked as JSON and, where stored state matters, against the database opened
 * with TestServer.Db. Calls that must push a notice code run inside Notices.Expect, so a
 * NoticeClient is open while they run. Lookups by name use Single, so each test gives its
 * documents names that no other test uses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    /// <summary>
    /// Ties a notice check to a call. The client is created before the action runs, so it already
    /// exists when the action triggers the notice, and Expect is checked only afterwards. The using
    /// block disposes the client even when the action or the check throws.
    /// </summary>
    internal static class Notices
    {
        /// <summary>
        /// Runs the action with a desktop client on the socket server, which must be sent the notice.
        /// </summary>
        public static void Expect(string notice, Action action)
        {
            using (var client = new NoticeClient())
            {
                action();
                client.Expect(notice);
            }
        }
    }

    public class DocmentTests
    {
        /// <summary>
        /// Sends the token and the paging values beside Data, which carries the payload as a JSON
        /// string rather than as a nested object. pageIndex and pageSize default to 0 for calls
        /// that don't page.
        /// </summary>
        private static JObject Post(string action, object data, int pageIndex = 0, int pageSize = 0)
        {
            return TestServer.Post("api/Docment/" + action, new { Token = TestServer.Token, pageIndex, pageSize, Data = JsonConvert.SerializeObject(data) });
        }

        /// <summary>
        /// Builds a URL only and sends nothing. actionAndQuery must already hold a query with '?'
        /// because the token is appended with '&amp;'; for example
        /// "GetHistoryDocmentsByDocId?pageIndex=1&amp;pageSize=1&amp;id=5" ends up with
        /// "&amp;token=" and the token after it.
        /// </summary>
        private static string Get(string actionAndQuery)
        {
            return "api/Docment/" + actionAndQuery + "&token=" + TestServer.Token;
        }

        /// <summary>
        /// Adds a document with a fixed remark and staff name, type 9001, an FTP path built from
        /// the name and a size of 12, and asserts success, showing the server's message on failure.
        /// It then returns the stored row; Single throws if another document already has the name.
        /// </summary>
        private static DocmentInfo AddDocment(string name)
        {
            var answer = Post("AddDocmentInfo", new { Name = name, Remark = "备注", StaffName = "张三", TypeName = "手册", TypeId = 9001, FTPPath = "/doc/" + name + ".pdf", FileSize = 12 });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            using (var db = TestServer.Db())
            {
                return db.DocmentInfoes.Single(d => d.Name == name);
            }
        }

        /// <summary>
        /// Adding must push FF1001 and store the path and size as sent, with IsDelete 0. It must
        /// also write exactly one history row for the new id, and that row's ProductionDocId is the
        /// document id as well.
        /// </summary>
        [Fact]
        public void AddDocmentInfoStoresTheDocumentWithItsHistoryAndNotifies()
        {
            Notices.Expect("FF1001", () => AddDocment("新增文档甲"));

            // GetAllDocmentInfos is read through a hand-built URL, not the Get helper.
            var all = TestServer.Get("api/Docment/GetAllDocmentInfos?token=" + TestServer.Token)["Data"];
            var doc = all.Single(d => (string)d["Name"] == "新增文档甲");
            Assert.Equal("/doc/新增文档甲.pdf", (string)doc["FTPPath"]);
            Assert.Equal(12, (int)doc["FileSize"]);
            Assert.Equal(0, (int)doc["IsDelete"]);
            using (var db = TestServer.Db())
            {
                int id = (int)doc["Id"];
                var history = db.HistoryDocments.Single(h => h.DocmentId == id);
                Assert.Equal("新增文档", history.OperaString);
                Assert.Equal(id, history.ProductionDocId);
            }
        }

        /// <summary>
        /// Walks ModifyDocmentInfo through four cases: a full change, a change of IsOverdue only, a
        /// document stored without its optional fields, and an unknown id. It checks the history
        /// paging along the way.
        /// </summary>
        [Fact]
        public void ModifyDocmentInfoWritesTheChangeAndItsHistoryThatGetHistoryDocmentsByDocIdPages()
        {
            var doc = AddDocment("修改前");
            var staff = TestServer.Add(new StaffInfo { Name = "李四" });
            Notices.Expect("FF1002", () => Assert.True((bool)Post("ModifyDocmentInfo", new { doc.Id, Name = "修改后", Remark = "新备注", StaffId = staff.Id, StaffName = "李四", TypeName = "手册", TypeId = 9001, doc.FTPPath, IsOverdue = 1 })["IsSuccess"]));
            using (var db = TestServer.Db())
            {
                var stored = db.DocmentInfoes.Single(d => d.Id == doc.Id);
                Assert.Equal("修改后", stored.Name);
                Assert.Equal(1, stored.IsOverdue);
            }

            // With pageSize 1, the first page holds one of the two history rows, the add and the
            // modify. It must be the modify row, so the newest history comes first, and TotalCount
            // still counts both.
            var page = TestServer.Get(Get("GetHistoryDocmentsByDocId?pageIndex=1&pageSize=1&id=" + doc.Id));
            Assert.Equal(2, (int)page["TotalCount"]);
            var newest = page["Data"].Single();
            Assert.Equal("修改文档", (string)newest["OperaString"]);
            Assert.Equal("李四", (string)newest["StaffName"]);
            Assert.True((bool)newest["IsHistory"]);

            // Only IsOverdue changed: saved without a new history row.
            Assert.True((bool)Post("ModifyDocmentInfo", new { doc.Id, Name = "修改后", Remark = "新备注", StaffId = staff.Id, StaffName = "李四", TypeName = "手册", TypeId = 9001, doc.FTPPath, IsOverdue = 0 })["IsSuccess"]);
            // Still two rows: the add and the first modify.
            Assert.Equal(2, (int)TestServer.Get(Get("GetHistoryDocmentsByDocId?pageIndex=1&pageSize=5&id=" + doc.Id))["TotalCount"]);

            // A document stored without a remark, staff name or type name is modified too.
            Assert.True((bool)Post("AddDocmentInfo", new { Name = "无备注文档", TypeId = 9001, FTPPath = "/doc/无备注文档.pdf" })["IsSuccess"]);
            // The id is read from the database because AddDocmentInfo's answer is not used for it
            // here.
            int bareId;
            using (var db = TestServer.Db())
            {
                bareId = db.DocmentInfoes.Single(d => d.Name == "无备注文档").Id;
            }
            var answer = Post("ModifyDocmentInfo", new { Id = bareId, Name = "无备注文档", Remark = "补上备注", TypeId = 9001, FTPPath = "/doc/无备注文档.pdf", IsOverdue = 0 });
            Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
            using (var db = TestServer.Db())
            {
                Assert.Equal("补上备注", db.DocmentInfoes.Single(d => d.Id == bareId).Remark);
            }
            // A missing document is a plain failure, not an exception.
            answer = Post("ModifyDocmentInfo", new { Id = 99999, Name = "不存在", TypeId = 9001, IsOverdue = 0 });
            // Id 99999 is taken to be unused. The answer carries Code 100000003 and no message.
            Assert.Equal(100000003, (int)answer["Code"]);
            Assert.Null((string)answer["Message"]);
        }

        /// <summary>
        /// What deletion does depends on the document. One added through AddDocmentInfo, which has
        /// a history row, is voided with IsDelete 1. One inserted straight into the table is
        /// removed. A batch that names an unknown id is refused.
        /// </summary>
        [Fact]
        public void DeleteDocmentInfosVoidsAReferredDocumentRemovesAnotherAndRefusesAMissingOne()
        {
            var referred = AddDocment("有历史的文档");
            // Inserted directly, so no history row refers to it.
            var plain = TestServer.Add(new DocmentInfo { Name = "无引用文档", TypeId = 9001 });

            // The refusal names the unknown id 99999 in its message.
            var refused = Post("DeleteDocmentInfos", new[] { new { plain.Id }, new { Id = 99999 } });
            Assert.Equal(100000003, (int)refused["Code"]);
            Assert.Contains("99999", (string)refused["Message"]);

            // Each item sends Name as well as Id.
            Notices.Expect("FF1003", () => Assert.True((bool)Post("DeleteDocmentInfos", new[] { new { referred.Id, referred.Name }, new { plain.Id, plain.Name } })["IsSuccess"]));
            using (var db = TestServer.Db())
            {
                Assert.Equal(1, db.DocmentInfoes.Single(d => d.Id == referred.Id).IsDelete);
                Assert.False(db.DocmentInfoes.Any(d => d.Id == plain.Id));
                // The history rows for both names, ordered by id, start with the add row of
                // referred, which Skip(1) drops. The rest show the void and then the delete, in
                // the order the items were sent.
                Assert.Equal(new[] { "作废文档", "删除文档" }, db.HistoryDocments.Where(h => h.Name == referred.Name || h.Name == plain.Name).OrderBy(h => h.Id).Select(h => h.OperaString).ToList().Skip(1).ToArray());
            }
            // A voided document is gone for the lookup too.
            Assert.Contains(referred.Id.ToString(), (string)Post("DeleteDocmentInfos", new[] { new { referred.Id } })["Message"]);
        }

        /// <summary>
        /// Keyword paging over GET and condition paging over POST must each find the expected
        /// documents.
        /// </summary>
        [Fact]
        public void GetDocmentInfosByPageFindsByKeyWordAndByCondition()
        {
            var one = AddDocment("分页关键字一");
            var two = AddDocment("分页关键字二");
            AddDocment("分页另一个");

            // The keyword matches only the first two names, so TotalCount is 2. With pageSize 1,
            // page 2 holds the later-added match.
            var page = TestServer.Get(Get("GetDocmentInfosByPage?pageIndex=2&pageSize=1&keyWord=分页关键字"));
            Assert.Equal(2, (int)page["TotalCount"]);
            Assert.Equal(two.Id, (int)page["Data"].Single()["Id"]);

            // The conditions go in Data, while the paging values 1 and 10 travel beside it.
            page = Post("GetDocmentInfosByPage", new { Name = "分页关键字一", StaffName = "张三" }, 1, 10);
            Assert.Equal(1, (int)page["TotalCount"]);
            Assert.Equal(one.Id, (int)page["Data"].Single()["Id"]);
        }

        /// <summary>
        /// Builds a project, a production, a system, an inner type and a link row. It then queries
        /// GetAllDocmentsByPage three ways: by project, by Type 8 with today's dates, and by an old
        /// date range.
        /// </summary>
        [Fact]
        public void GetAllDocmentsByPageListsSystemAndGeneralDocumentsByProjectTypeNameAndDate()
        {
            var project = TestServer.Add(new ProjectManagement { ProjectName = "文档项目", ProjectNo = "P-01" });
            var production = TestServer.Add(new ProductionInfo { ProjectId = project.Id });
            var system = TestServer.Add(new ProductionSystem { ProductionId = production.Id, SystemName = "系统甲", SystemNo = "S-01" });
            var inerType = TestServer.Add(new ProductSystemInerType { ProductionSystemId = system.Id });
            var doc = AddDocment("系统文档");
            // The link joins the document to the production and the inner type. The row read back
            // names the project and the system as "name(no)".
            TestServer.Add(new ProductionDocment { ProductionId = production.Id, ProductionSystemInerTypeId = inerType.Id, DocmentId = doc.Id });
            // The same file twice on one system counts once.
            TestServer.Add(new ProductionDocment { ProductionId = production.Id, ProductionSystemInerTypeId = inerType.Id, DocmentId = doc.Id });
            // A document stored without a name does not break the filter by name.
            Assert.True((bool)Post("AddDocmentInfo", new { TypeId = 9001, FTPPath = "/doc/无名文档.pdf" })["IsSuccess"]);

            // Posted without the helper because StartDate and EndDate, used below, sit beside Data
            // rather than inside it. The project's row must be single even with the duplicate link
            // and the nameless document.
            var page = TestServer.Post("api/Docment/GetAllDocmentsByPage", new { Token = TestServer.Token, pageIndex = 1, pageSize = 10, Data = JsonConvert.SerializeObject(new { ProjectId = project.Id }) });
            Assert.True((bool)page["IsSuccess"], (string)page["Message"]);
            var row = page["Data"].Single();
            Assert.Equal("系统文档", (string)row["DocmentName"]);
            Assert.Equal("文档项目(P-01)", (string)row["ProjectName"]);
            Assert.Equal("系统甲(S-01)", (string)row["SystemName"]);
            Assert.Equal(1, (int)row["Type"]);

            // With Type 8, the row for the same document comes back with empty project and system
            // names, and a date range of today includes a document added today.
            page = TestServer.Post("api/Docment/GetAllDocmentsByPage", new { Token = TestServer.Token, pageIndex = 1, pageSize = 10, StartDate = DateTime.Today, EndDate = DateTime.Today, Data = JsonConvert.SerializeObject(new { Type = 8, DocmentName = "系统文档" }) });
            row = page["Data"].Single();
            Assert.Equal(doc.Id, (int)row["DocmentId"]);
            Assert.Equal("", (string)row["ProjectName"]);
            Assert.Equal("", (string)row["SystemName"]);

            // A range that ends two days ago excludes the document, so nothing is returned.
            page = TestServer.Post("api/Docment/GetAllDocmentsByPage", new { Token = TestServer.Token, pageIndex = 1, pageSize = 10, StartDate = DateTime.Today.AddDays(-3), EndDate = DateTime.Today.AddDays(-2), Data = JsonConvert.SerializeObject(new { DocmentName = "系统文档" }) });
            Assert.Empty(page["Data"]);
        }

        /// <summary>
        /// Types form a tree through ParentId, and adding a type returns its new id in Data.
        /// Deleting a parent also removes its child and grandchild once no document sits under any
        /// of them.
        /// </summary>
        [Fact]
        public void DocmentTypesAreAddedModifiedListedAndDeletedWithTheirChildren()
        {
            int parent = 0;
            // parent starts at 0 so it is definitely assigned for the compiler. The lambda sets it
            // when Notices.Expect runs the action.
            Notices.Expect("FF0F01", () => parent = (int)Post("AddDocmentType", new { TypeName = "父类型" })["Data"]);
            int child = (int)Post("AddDocmentType", new { TypeName = "子类型", ParentId = parent })["Data"];
            int grandchild = (int)Post("AddDocmentType", new { TypeName = "孙类型", ParentId = child })["Data"];

            Notices.Expect("FF0F02", () => Assert.True((bool)Post("ModifyDocmentType", new { Id = child, TypeName = "子类型改", ParentId = parent })["IsSuccess"]));
            var types = TestServer.Get("api/Docment/GetAllDocmentTypes?token=" + TestServer.Token)["Data"];
            Assert.Equal("子类型改", (string)types.Single(t => (int)t["Id"] == child)["TypeName"]);
            // Extend reads 0 for the renamed child.
            Assert.Equal(0, (int)types.Single(t => (int)t["Id"] == child)["Extend"]);

            // A document under a descendant forbids the delete.
            var doc = TestServer.Add(new DocmentInfo { Name = "类型下文档", TypeId = grandchild });
            // Refused with Code 100000003 because a document sits under the grandchild, two levels
            // below the type named.
            Assert.Equal(100000003, (int)Post("DeleteDocmentTypes", new[] { new { Id = parent } })["Code"]);
            using (var db = TestServer.Db())
            {
                // The blocking document is removed directly so that the later delete can pass.
                db.DocmentInfoes.Remove(db.DocmentInfoes.Single(d => d.Id == doc.Id));
                db.SaveChanges();
            }
            // An unknown type id gets the same refusal code.
            Assert.Equal(100000003, (int)Post("DeleteDocmentTypes", new[] { new { Id = 99999 } })["Code"]);

            Notices.Expect("FF0F03", () => Assert.True((bool)Post("DeleteDocmentTypes", new[] { new { Id = parent } })["IsSuccess"]));
            using (var db = TestServer.Db())
            {
                Assert.False(db.DocmentTypes.Any(t => t.Id == parent || t.Id == child || t.Id == grandchild));
            }
        }

        /// <summary>
        /// Both GET, with the token in the query, and POST, with the token in the body, answer an
        /// unknown token with Code 100000005.
        /// </summary>
        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            Assert.Equal(100000005, (int)TestServer.Get("api/Docment/GetAllDocmentTypes?token=unknown")["Code"]);
            Assert.Equal(100000005, (int)TestServer.Post("api/Docment/AddDocmentInfo", new { Token = "unknown", Data = "{}" })["Code"]);
        }
    }
}
