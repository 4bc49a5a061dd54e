/*
 * Drives the Borrow API through TestServer after seeding staff, devices and stock orders straight
 * into the database. Each request appends the shared token to its query. Staff have to be
 * registered again after they are added, because borrower names and the staff lookup come from
 * Session. The tests cover paging of borrowed devices, splitting a borrower's orders of a device
 * into open and returned ones, in and out movement history, and refusal of an unknown token.
 */
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class BorrowTests
    {
        private const int Borrow = (int)DeviceStorageType.Borrow;

        private static JObject Get(string action, string query)
        {
            return TestServer.Get("api/Borrow/" + action + "?" + query + "&token=" + TestServer.Token);
        }

        private static StaffInfo Staff(string no, string name)
        {
            var staff = TestServer.Add(new StaffInfo { No = no, Name = name });
            // The program's start loads the staff list into Session.
            TestServer.Register();
            return staff;
        }

        /// <summary>
        /// Builds a complete out-storage order for one device: the order itself, one material line
        /// and one position line with the same quantity. A null retrunStatus marks an order that
        /// has not been returned.
        /// </summary>
        private static DeviceOutStorage OutStorage(string no, StaffInfo applicant, int statue, int? retrunStatus, DeviceInfo device, int num)
        {
            var date = new DateTime(2023, 3, 1);
            var order = TestServer.Add(new DeviceOutStorage
            {
                No = no, Type = Borrow, Statue = statue, RetrunStatus = retrunStatus, ApplicatUserNo = applicant.No, ApplicatUserId = applicant.Id,
                OutPersonId = applicant.Id, ProjectName = "项目" + no, ContractNo = "HT-" + no, ApplicatDate = date, ApprovalDate = date, CreatDate = date,
                DateTime = date, Conclusion = true, TotalAmount = 100, IsToTovoid = 0
            });
            // The material is linked by OutStorageId, and its position line by the material's Id,
            // so the rows must be added in this order to get the generated ids.
            var material = TestServer.Add(new OutMaterial { OutStorageId = order.Id, DeviceId = device.Id, DeviceName = device.Name, Num = num, Amount = 10, Price = 5m, TypeId = 0 });
            TestServer.Add(new PositionOfOutMateria { OutMaterialId = material.Id, DeviceId = device.Id, Num = num });
            return order;
        }

        [Fact]
        public void BorrowedDevicesArePagedWithOrWithoutTheReturnedOnes()
        {
            var staff = Staff("JY-A", "借用人甲");
            var type = TestServer.Add(new DeviceType { TypeName = "仪器" });
            var scope = TestServer.Add(new DeviceInfo { Name = "借用示波器", Model = "DS1000", No = "SB-1", TypeId = type.Id });
            var meter = TestServer.Add(new DeviceInfo { Name = "借用万用表", Model = "F17", No = "SB-2" });
            TestServer.Add(new BorrowDevice { BorrowPersonId = staff.Id, DeviceId = scope.Id, Num = 2, Unit = "台" });
            // A borrow row with Num 0 counts as given back. It is hidden without history and shown
            // with it.
            TestServer.Add(new BorrowDevice { BorrowPersonId = staff.Id, DeviceId = meter.Id, Num = 0, Unit = "台" });

            // keyWord 借用 matches both device names, so the single result comes from the Num filter
            // alone.
            var current = Get("GetBorrowDevicesByPage", "pageIndex=1&pageSize=10&keyWord=借用&borrowPersonId=" + staff.Id + "&isShowHistory=false");
            Assert.Equal(1, (int)current["TotalCount"]);
            var row = current["Data"].Single();
            Assert.Equal("借用示波器", (string)row["DeviceName"]);
            Assert.Equal("借用人甲", (string)row["BorrowPersonName"]);
            Assert.Equal("仪器", (string)row["DeviceType"]);
            Assert.Equal(2, (int)row["Num"]);

            var all = Get("GetBorrowDevicesByPage", "pageIndex=1&pageSize=10&keyWord=借用&borrowPersonId=" + staff.Id + "&isShowHistory=true");
            // With history, both rows appear, and the later-added meter (SB-2) comes first.
            Assert.Equal(new[] { "SB-2", "SB-1" }, all["Data"].Select(d => (string)d["DeviceNo"]));
            // The keyword matches the meter's model F17, and borrowPersonId 0 leaves the borrower
            // unfiltered. One match with pageSize 1 fills page 1 only, so page 2 is empty while
            // TotalCount still reports 1.
            var secondPage = Get("GetBorrowDevicesByPage", "pageIndex=2&pageSize=1&keyWord=F17&borrowPersonId=0&isShowHistory=true");
            Assert.Equal(1, (int)secondPage["TotalCount"]);
            Assert.Empty(secondPage["Data"]);
        }

        [Fact]
        public void ABorrowersOrdersOfADeviceAreSplitIntoOpenAndReturned()
        {
            var staff = Staff("JY-B", "借用人乙");
            var device = TestServer.Add(new DeviceInfo { Name = "借用电源", No = "SB-3" });
            // JC-1 has no return status and counts as open. JC-2 has ReturnStatus.END and counts
            // as returned. The discarded JC-3 shows in neither list.
            var open = OutStorage("JC-1", staff, (int)StorageStatus.RETURNALL, null, device, 4);
            var returned = OutStorage("JC-2", staff, (int)StorageStatus.RETURNALL, (int)ReturnStatus.END, device, 1);
            OutStorage("JC-3", staff, (int)StorageStatus.DISCARD, null, device, 1);
            // A pending renewal on the open order surfaces as that order's RenewInfoStatue.
            TestServer.Add(new DeviceOutStorageRenew { Id = "R-JC-1", OutStorageId = open.Id, Status = (int)RenewStatus.UNAPPROVAL });

            var query = "pageIndex=1&pageSize=10&staffId=" + staff.Id + "&deviceId=" + device.Id;
            var orders = Get("GetBorrowOrderInfosByDeviceId", query + "&keyWord=")["Data"];
            var order = orders.Single();
            Assert.Equal("JC-1", (string)order["No"]);
            Assert.Equal("借用人乙", (string)order["ApplicatUserName"]);
            Assert.Equal((int)RenewStatus.UNAPPROVAL, (int)order["RenewInfoStatue"]);
            var material = order["OutMaterials"].Single();
            Assert.Equal(4, (int)material["Num"]);
            // Each material carries its position lines under the key 出库明细, with the device name
            // filled in.
            Assert.Equal("借用电源", (string)material["出库明细"].Single()["DeviceName"]);

            // The history action reads its keyword from key, not keyWord.
            var history = Get("GetHistoryBorrowOrderInfosByDeviceId", query + "&key=");
            Assert.Equal(1, (int)history["TotalCount"]);
            Assert.Equal("JC-2", (string)history["Data"].Single()["No"]);

            // A staff id that Session does not hold gives no list.
            Assert.Equal(JTokenType.Null, Get("GetBorrowOrderInfosByDeviceId", "pageIndex=1&pageSize=10&staffId=999999&deviceId=" + device.Id + "&keyWord=")["Data"].Type);
        }

        [Fact]
        public void ADevicesBorrowMovementsAreListedForItsBorrower()
        {
            var staff = Staff("JY-C", "借用人丙");
            var other = Staff("JY-D", "借用人丁");
            var device = TestServer.Add(new DeviceInfo { Name = "借用探头", No = "SB-4" });
            foreach (var item in new[] { Tuple.Create("RK-1", staff, (int)StorageStatus.RETURNALL), Tuple.Create("RK-2", other, (int)StorageStatus.RETURNALL), Tuple.Create("RK-3", staff, (int)StorageStatus.DISCARD) })
            {
                // Three in-storage orders, each with 3 qualified units of the device: RK-1 for the
                // borrower, RK-2 for the other person, and RK-3 discarded.
                var inStorage = TestServer.Add(new DeviceInStorage { No = item.Item1, Type = Borrow, Statue = item.Item3, InPersonId = item.Item2.Id, ApplicatUserId = item.Item2.Id, ApplicatDate = new DateTime(2023, 4, 1), DateTime = new DateTime(2023, 4, 2), ContractNo = "HT-" + item.Item1 });
                TestServer.Add(new InMaterialInfo { InStorageId = inStorage.Id, DeviceId = device.Id, QualifiedNum = 3 });
            }
            OutStorage("CK-1", staff, 3, null, device, 5);
            OutStorage("CK-2", other, 3, null, device, 6);

            var back = Get("DeviceInStorageHistory", "pageIndex=1&pageSize=10&deviceId=" + device.Id + "&borrowPersonId=" + staff.Id);
            // Only RK-1 matches, because RK-2 belongs to someone else and RK-3 is discarded.
            Assert.Equal(1, (int)back["TotalCount"]);
            var entry = back["Data"].Single();
            Assert.Equal("RK-1", (string)entry["StoragerNo"]);
            Assert.Equal("借用人丙", (string)entry["PersonName"]);
            // Num comes from the in-material's QualifiedNum.
            Assert.Equal(3, (int)entry["Num"]);
            // borrowPersonId 0 drops the person filter, which gives RK-1 and RK-2 but still leaves
            // out the discarded RK-3.
            Assert.Equal(2, (int)Get("DeviceInStorageHistory", "pageIndex=1&pageSize=10&deviceId=" + device.Id + "&borrowPersonId=0")["TotalCount"]);

            var lent = Get("DeviceOutStorageHistory", "pageIndex=1&pageSize=10&deviceId=" + device.Id + "&borrowPersonId=" + staff.Id);
            entry = lent["Data"].Single();
            Assert.Equal("CK-1", (string)entry["StoragerNo"]);
            Assert.Equal("项目CK-1", (string)entry["ProjectName"]);
            // Num comes from the out-material line, which is 5 for CK-1.
            Assert.Equal(5, (int)entry["Num"]);
            var both = Get("DeviceOutStorageHistory", "pageIndex=1&pageSize=10&deviceId=" + device.Id + "&borrowPersonId=0");
            // Both borrowers' orders appear, the later CK-2 first.
            Assert.Equal(new[] { "CK-2", "CK-1" }, both["Data"].Select(h => (string)h["StoragerNo"]));
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            Assert.Equal(100000005, (int)TestServer.Get("api/Borrow/DeviceInStorageHistory?pageIndex=1&pageSize=10&deviceId=1&borrowPersonId=0&token=unknown")["Code"]);
        }
    }
}
