/*
 * Checks the system-type endpoints. Types are added, renamed and deleted over the API while a
 * NoticeClient stays open across the steps, and client.Expect is called with a different code
 * after each successful add, rename and delete. Reads go through GetSystemTypes. The other tests
 * seed types and systems straight into the database, then check that a used type survives deletion
 * and that the per-type lists keep only enabled systems with status 2 or 3.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class SystemTypeTests
    {
        /// <summary>
        /// Unlike the System helper, this envelope carries only the token and the payload
        /// serialized into a string.
        /// </summary>
        private static JObject Post(string action, object data)
        {
            return TestServer.Post("api/SystemType/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data) });
        }

        private static JToken Types()
        {
            return TestServer.Get("api/SystemType/GetSystemTypes?token=" + TestServer.Token)["Data"];
        }

        [Fact]
        public void TypesAreAddedModifiedAndDeletedWithTheirNoticesAndANameIsUsedOnce()
        {
            using (var client = new NoticeClient())
            {
                var added = Post("AddSystemType", new { TypeName = "类型-甲", ExtendEx = "备注" });
                Assert.True((bool)added["IsSuccess"], (string)added["Message"]);
                int id = (int)added["Data"];
                // Each successful add is followed by an Expect call with FF1301, each rename by
                // FF1302 and the delete by FF1303. Refused calls are followed by no Expect call.
                client.Expect("FF1301");
                Assert.Equal("备注", (string)Types().Single(t => (int)t["Id"] == id)["ExtendEx"]);
                // A type name may be used only once, both on add and on rename, as the refused
                // rename to 类型-乙 also shows.
                Assert.False((bool)Post("AddSystemType", new { TypeName = "类型-甲" })["IsSuccess"]);

                Post("AddSystemType", new { TypeName = "类型-乙" });
                client.Expect("FF1301");
                Assert.True((bool)Post("ModifySystemType", new { Id = id, TypeName = "类型-丙" })["IsSuccess"]);
                client.Expect("FF1302");
                Assert.Equal("类型-丙", (string)Types().Single(t => (int)t["Id"] == id)["TypeName"]);
                Assert.False((bool)Post("ModifySystemType", new { Id = id, TypeName = "类型-乙" })["IsSuccess"]);
                Assert.False((bool)Post("ModifySystemType", new { Id = 999999, TypeName = "类型-丁" })["IsSuccess"]);

                // Deleting the parent must also remove the child that refers to it through
                // ParentId. A repeated delete of the removed id then fails.
                var child = TestServer.Add(new SystemType { TypeName = "类型-丙子", ParentId = id });
                Assert.True((bool)Post("DeleteSystemType", new[] { new { Id = id } })["IsSuccess"]);
                client.Expect("FF1303");
                Assert.DoesNotContain(Types(), t => (int)t["Id"] == id || (int)t["Id"] == child.Id);
                Assert.False((bool)Post("DeleteSystemType", new[] { new { Id = id } })["IsSuccess"]);
            }
        }

        [Fact]
        public void ATypeInUseByASystemIsNotDeleted()
        {
            var type = TestServer.Add(new SystemType { TypeName = "类型-在用" });
            // A single SystemInfo with this TypeId is enough to refuse the delete, and the type is
            // still listed afterwards.
            TestServer.Add(new SystemInfo { TypeId = type.Id, Name = "在用系统" });
            Assert.False((bool)Post("DeleteSystemType", new[] { new { Id = type.Id } })["IsSuccess"]);
            Assert.Contains(Types(), t => (int)t["Id"] == type.Id);
        }

        [Fact]
        public void SystemsOfATypeListOnlyEnabledApprovedOnes()
        {
            var type = TestServer.Add(new SystemType { TypeName = "类型-列" });
            // The four systems cover the cases: IsEnable 1 with status 2 or 3 is listed, while
            // status 0, or IsEnable 0 even with status 2, is left out. The test sorts the ids
            // because no order is asserted.
            var approved = TestServer.Add(new SystemInfo { TypeId = type.Id, Name = "已批", No = "ST-1", IsEnable = 1, Status = 2, DefinePersonId = 0 });
            var modified = TestServer.Add(new SystemInfo { TypeId = type.Id, Name = "已改", No = "ST-2", IsEnable = 1, Status = 3, DefinePersonId = 0 });
            TestServer.Add(new SystemInfo { TypeId = type.Id, Name = "未批", No = "ST-3", IsEnable = 1, Status = 0, DefinePersonId = 0 });
            TestServer.Add(new SystemInfo { TypeId = type.Id, Name = "停用", No = "ST-4", IsEnable = 0, Status = 2, DefinePersonId = 0 });

            var software = TestServer.Get($"api/SystemType/GetSoftWareInfosByTypeId?typeId={type.Id}&token={TestServer.Token}")["Data"];
            Assert.Equal(new[] { approved.Id, modified.Id }, software.Select(s => (int)s["Id"]).OrderBy(i => i));
            // Each system in the software list also carries the name of its type.
            Assert.Equal("类型-列", (string)software[0]["TypeName"]);
            var simple = TestServer.Get($"api/SystemType/GetSystemSemplInfosByTypeId?typeId={type.Id}&token={TestServer.Token}")["Data"];
            Assert.Equal(new[] { "ST-1", "ST-2" }, simple.Select(s => (string)s["No"]).OrderBy(n => n));
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // An unknown token is answered with Code 100000005.
            Assert.Equal(100000005, (int)TestServer.Get("api/SystemType/GetSystemTypes?token=unknown")["Code"]);
        }
    }
}
