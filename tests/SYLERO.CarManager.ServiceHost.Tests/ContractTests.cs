/*
 * Drives the Contract API through TestServer. It checks the stored rows, the in-memory contract
 * list in Session, and the notices received by a NoticeClient opened around the calls. The tests
 * cover add, modify and delete, refusal of duplicate numbers and missing ids, skipping temporary
 * contracts on delete, concluding and cancelling, paged and single lookups, and an unknown token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class ContractTests
    {
        private static JObject Post(string action, object data)
        {
            return TestServer.Post("api/Contract/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data) });
        }

        private static ContractInfo Contract(string no, string name)
        {
            return new ContractInfo { No = no, Name = name, PersonInCharge = "张三", PartmentInCharge = "市场部", Type = "销售", StartTime = new DateTime(2023, 1, 1), Endtime = new DateTime(2023, 12, 31) };
        }

        /// <summary>
        /// Looks a contract up by number straight in the database, giving null when no contract has
        /// that number.
        /// </summary>
        private static ContractInfo Stored(string no)
        {
            using (var db = TestServer.Db())
            {
                return db.ContractInfoes.FirstOrDefault(c => c.No == no);
            }
        }

        [Fact]
        public void AddModifyAndDeleteStoreTheContractAndNotifyTheClients()
        {
            // The client is opened before the first change, so every notice the changes produce
            // can be expected below.
            using (var notices = new NoticeClient())
            {
                Assert.True((bool)Post("AddContractInfo", Contract("HT-001", "合同甲"))["IsSuccess"]);
                notices.Expect("FF0801");
                var added = Stored("HT-001");
                Assert.Equal("合同甲", added.Name);
                // Adding also puts the contract into Session's in-memory list.
                Assert.Contains(Session.Instance.AllContractInfoes, c => c.Id == added.Id);
                // An out-storage order refers to the contract by number, which shows whether a
                // number change reaches it.
                TestServer.Add(new DeviceOutStorage { No = "CK-HT-001", ContractNo = "HT-001" });

                var changed = Contract("HT-002", "合同乙");
                changed.Id = added.Id;
                Assert.True((bool)Post("ModifyContractInfo", changed)["IsSuccess"]);
                notices.Expect("FF0802");
                Assert.Equal("合同乙", Stored("HT-002").Name);
                // Modify changed the number in place, so nothing is left under HT-001.
                Assert.Null(Stored("HT-001"));
                using (var db = TestServer.Db())
                {
                    // The dependent order now carries the new number HT-002.
                    Assert.Equal("HT-002", db.DeviceOutStorages.Single(d => d.No == "CK-HT-001").ContractNo);
                }

                Assert.True((bool)Post("DeleteContractInfos", new[] { new ContractInfo { Id = added.Id } })["IsSuccess"]);
                notices.Expect("FF0803");
                Assert.Null(Stored("HT-002"));
                // Deleting removes the contract from Session's list as well.
                Assert.DoesNotContain(Session.Instance.AllContractInfoes, c => c.Id == added.Id);
            }
        }

        [Fact]
        public void ADuplicateNumberOrAMissingContractIsRefused()
        {
            Post("AddContractInfo", Contract("HT-101", "合同一"));
            Post("AddContractInfo", Contract("HT-102", "合同二"));
            var second = Stored("HT-102");

            var duplicate = Post("AddContractInfo", Contract("HT-101", "重复"));
            Assert.Equal(100000003, (int)duplicate["Code"]);
            // The duplicate was not stored, so HT-101 is still held once.
            Assert.Equal(1, TestServer.Db().ContractInfoes.Count(c => c.No == "HT-101"));

            var renamed = Contract("HT-101", "改成已有编号");
            renamed.Id = second.Id;
            // Modify is refused when the new number belongs to another contract.
            Assert.Equal(100000003, (int)Post("ModifyContractInfo", renamed)["Code"]);
            var sameNumber = Contract("HT-102", "编号不变");
            sameNumber.Id = second.Id;
            // Keeping the contract's own number does not count as a duplicate.
            Assert.True((bool)Post("ModifyContractInfo", sameNumber)["IsSuccess"]);

            var missing = Post("DeleteContractInfos", new[] { new ContractInfo { Id = second.Id }, new ContractInfo { Id = 999999 } });
            Assert.Equal(100000003, (int)missing["Code"]);
            // One unknown id refuses the whole batch, so HT-102 survives.
            Assert.NotNull(Stored("HT-102"));
        }

        [Fact]
        public void ATemporaryContractIsLeftOutOfADeleteThatStillSucceeds()
        {
            Post("AddContractInfo", Contract("HT-301", "正式合同"));
            var temporary = Contract("HT-302", "临时合同");
            temporary.IsTemp = 1;
            Post("AddContractInfo", temporary);

            // The second entry is marked IsTemp 1 in the request itself.
            var both = new[] { new ContractInfo { Id = Stored("HT-301").Id }, new ContractInfo { Id = Stored("HT-302").Id, IsTemp = 1 } };
            // The temporary contract is skipped, yet the call still reports success and the other
            // contract is deleted.
            Assert.True((bool)Post("DeleteContractInfos", both)["IsSuccess"]);
            Assert.Null(Stored("HT-301"));
            Assert.NotNull(Stored("HT-302"));
        }

        [Fact]
        public void ConcludingAndCancellingSetTheDateAndNotifyWithTheId()
        {
            Post("AddContractInfo", Contract("HT-201", "结题合同"));
            int id = Stored("HT-201").Id;
            using (var notices = new NoticeClient())
            {
                Assert.True((bool)Post("ConcludingContractInfo", new ContractInfo { Id = id })["IsSuccess"]);
                // The concluding notice carries the contract's Id after its code.
                notices.Expect("FF2901" + id);
                // Concluding stamps Concludingdate with the current time, which drops the contract
                // from the not-concluded list.
                Assert.True(Stored("HT-201").Concludingdate > DateTime.Now.AddMinutes(-1));
                var open = TestServer.Get("api/Contract/GetAllContractInfosOfNoConcluded?token=" + TestServer.Token);
                Assert.DoesNotContain(open["Data"], c => (int)c["Id"] == id);

                Assert.True((bool)Post("CancelConcludingContractInfo", new ContractInfo { Id = id })["IsSuccess"]);
                notices.Expect("FF2900" + id);
                // Cancelling stores 1900-01-01, yet the list reports that date as
                // DateTime.MinValue.
                Assert.Equal(new DateTime(1900, 1, 1), Stored("HT-201").Concludingdate);
                open = TestServer.Get("api/Contract/GetAllContractInfosOfNoConcluded?token=" + TestServer.Token);
                Assert.Equal(DateTime.MinValue, (DateTime)open["Data"].Single(c => (int)c["Id"] == id)["Concludingdate"]);
            }
            // Concluding an id with no row is refused.
            Assert.Equal(100000003, (int)Post("ConcludingContractInfo", new ContractInfo { Id = 999999 })["Code"]);
        }

        [Fact]
        public void QueriesPageFilterAndFindByNumberOrId()
        {
            foreach (var no in new[] { "QY-1", "QY-2", "QY-3" })
            {
                Post("AddContractInfo", Contract(no, "查询合同" + no));
            }
            string token = TestServer.Token;

            var page = TestServer.Get("api/Contract/GetContractInfosByPage?pageIndex=1&pageSize=2&keyWord=QY-&token=" + token);
            Assert.Equal(3, (int)page["TotalCount"]);
            // Newest first: pageSize 2 gives QY-3 and QY-2 on page 1 and QY-1 on page 2.
            // TotalCount counts all three keyword matches.
            Assert.Equal(new[] { "QY-3", "QY-2" }, page["Data"].Select(c => (string)c["No"]));
            page = TestServer.Get("api/Contract/GetContractInfosByPage?pageIndex=2&pageSize=2&keyWord=QY-&token=" + token);
            Assert.Equal(new[] { "QY-1" }, page["Data"].Select(c => (string)c["No"]));

            var byNo = TestServer.Get("api/Contract/GetContractInfoByNo?no=QY-2&token=" + token);
            Assert.Equal("查询合同QY-2", (string)byNo["Data"]["Name"]);
            // A contract that was never concluded reports DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, (DateTime)byNo["Data"]["Concludingdate"]);
            int id = (int)byNo["Data"]["Id"];
            Assert.Equal("QY-2", (string)TestServer.Get("api/Contract/GetContractInfoById?id=" + id + "&token=" + token)["Data"]["No"]);
            var all = TestServer.Get("api/Contract/GetAllContractInfos?token=" + token);
            // Other tests add contracts too, so only the QY- ones are counted.
            Assert.Equal(3, all["Data"].Count(c => ((string)c["No"]).StartsWith("QY-")));

            // An unknown number or id is refused with the same code.
            Assert.Equal(100000003, (int)TestServer.Get("api/Contract/GetContractInfoByNo?no=QY-9&token=" + token)["Code"]);
            Assert.Equal(100000003, (int)TestServer.Get("api/Contract/GetContractInfoById?id=999999&token=" + token)["Code"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            Assert.Equal(100000005, (int)TestServer.Get("api/Contract/GetAllContractInfos?token=unknown")["Code"]);
            var answer = TestServer.Post("api/Contract/AddContractInfo", new { Token = "unknown", Data = JsonConvert.SerializeObject(Contract("HT-999", "无权")) });
            Assert.Equal(100000005, (int)answer["Code"]);
            // The refused add must not have stored HT-999.
            Assert.Null(Stored("HT-999"));
        }
    }
}
