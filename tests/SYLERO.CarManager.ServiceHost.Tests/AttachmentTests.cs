/*
 * Drives the Attachment API end to end through TestServer. Writes are POSTed with the token and
 * with the payload serialized to a JSON string in Data, while reads are GETs that carry the token
 * in the query string. The tests add files, find them by master table or by key, modify and delete
 * them, and check how a missing id and an unknown token are handled.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class AttachmentTests
    {
        /// <summary>
        /// Data holds the entity already serialized to a JSON string, not a nested object.
        /// </summary>
        private static JObject Post(string action, object data)
        {
            return TestServer.Post("api/Attachment/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data) });
        }

        /// <summary>
        /// Id stays at its default, so the stored Id has to be read back from a query before a file
        /// can be modified or deleted.
        /// </summary>
        private static AttachmentInfo File(string table, int key, string fkeyId, string name)
        {
            return new AttachmentInfo { MasterTable = table, MasterTableKey = key, FkeyId = fkeyId, FileName = name, FilePath = "/files/" + name, FileType = ".pdf", FileSize = 12.5f, CreatedBy = "张三", CreatedByStaffId = 3, CreatedDate = new DateTime(2023, 5, 6, 7, 8, 9) };
        }

        private static JToken ByTable(string table, string fkeyId)
        {
            return TestServer.Get("api/Attachment/GetFilesByMasterTable?MasterTable=" + table + "&FkeyId=" + fkeyId + "&token=" + TestServer.Token)["Data"];
        }

        [Fact]
        public void AddedFilesAreFoundByTableOrKeyModifiedAndDeletedTogether()
        {
            Assert.Equal(1, (int)Post("Add", File("ContractInfo", 7, "A-1", "合同扫描件"))["Data"]);
            Post("Add", File("ContractInfo", 7, "A-1", "附件二"));
            Post("Add", File("ContractInfo", 7, "A-2", "别的记录"));

            var files = ByTable("ContractInfo", "A-1");
            Assert.Equal(new[] { "合同扫描件", "附件二" }, files.Select(f => (string)f["FileName"]).OrderBy(n => n));
            var first = files.Single(f => (string)f["FileName"] == "合同扫描件");
            Assert.Equal(12.5, (double)first["FileSize"]);
            Assert.Equal(new DateTime(2023, 5, 6, 7, 8, 9), (DateTime)first["CreatedDate"]);
            // File never sets RevisedDate, and the stored row is expected to report it as
            // 1970-01-01.
            Assert.Equal(new DateTime(1970, 1, 1), (DateTime)first["RevisedDate"]);
            var byKey = TestServer.Get("api/Attachment/GetFilesByMasterTableKey?MasterTableKey=7&FkeyId=A-2&token=" + TestServer.Token)["Data"];
            Assert.Equal("别的记录", (string)byKey.Single()["FileName"]);

            // The returned row is turned back into an AttachmentInfo, so Modify receives the
            // stored Id along with every other field.
            var changed = first.ToObject<AttachmentInfo>();
            changed.FileName = "合同扫描件v2";
            changed.RevisedBy = "李四";
            changed.RevisedDate = new DateTime(2023, 6, 1);
            Assert.Equal(1, (int)Post("Modify", changed)["Data"]);
            var modified = ByTable("ContractInfo", "A-1").Single(f => (int)f["Id"] == changed.Id);
            Assert.Equal("合同扫描件v2", (string)modified["FileName"]);
            Assert.Equal("李四", (string)modified["RevisedBy"]);

            var ids = ByTable("ContractInfo", "A-1").Select(f => new AttachmentInfo { Id = (int)f["Id"] }).ToList();
            // Delete needs only the Id in each item. Both A-1 rows go, while the A-2 row under the
            // same table and key stays.
            Assert.Equal(2, (int)Post("Delete", ids)["Data"]);
            Assert.Empty(ByTable("ContractInfo", "A-1"));
            Assert.Single(ByTable("ContractInfo", "A-2"));
        }

        [Fact]
        public void AMissingFileIsNeitherModifiedNorDeleted()
        {
            Post("Add", File("CheckInfo", 8, "B-1", "检验报告"));
            var kept = ByTable("CheckInfo", "B-1").Single().ToObject<AttachmentInfo>();

            var modify = File("CheckInfo", 8, "B-1", "不存在");
            modify.Id = 999999;
            // An Id that matches no row makes Modify fail with code 100000003 rather than report
            // zero changes.
            Assert.Equal(100000003, (int)Post("Modify", modify)["Code"]);

            var delete = Post("Delete", new[] { new AttachmentInfo { Id = kept.Id }, new AttachmentInfo { Id = 999999 } });
            // Unlike Modify, Delete does not refuse the batch: the unknown 999999 is passed over
            // and Data counts only the one removed row.
            Assert.Equal(1, (int)delete["Data"]);
            Assert.Empty(ByTable("CheckInfo", "B-1"));
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            Assert.Equal(100000005, (int)TestServer.Get("api/Attachment/GetFilesByMasterTable?MasterTable=x&FkeyId=y&token=unknown")["Code"]);
            var answer = TestServer.Post("api/Attachment/Add", new { Token = "unknown", Data = JsonConvert.SerializeObject(File("X", 1, "Z-1", "无权")) });
            Assert.Equal(100000005, (int)answer["Code"]);
            // The refused Add must not have stored anything under table X.
            Assert.Empty(ByTable("X", "Z-1"));
        }
    }
}
