/*
 * Drives the api/Device endpoints for device types, device models and devices through the test
 * server. It checks the JSON answers, rows read back through TestServer.Db,
 * Session.Instance.AllDeviceTypes and the text of the operation log file. Unlike the Deliver
 * helpers, Post sends Data as an object instead of a serialized string and adds a UserId, and Get
 * takes the action and query in one string. Further cases cover the PurchasedDeviceStartDate
 * service setting, refusal of duplicates, refusal of deletes that stock or child types still
 * depend on, and unknown tokens.
 */
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class DeviceTests
    {
        private static JObject Post(string action, object data, int userId = 0)
        {
            return TestServer.Post("api/Device/" + action, new { Token = TestServer.Token, UserId = userId, Data = data });
        }

        /// <summary>
        /// The argument must hold '?' and at least one parameter, because the token is joined with
        /// '&amp;'. Actions without parameters are therefore called as, for example,
        /// GetAllDeviceTypes?x=1.
        /// </summary>
        private static JObject Get(string actionAndQuery)
        {
            return TestServer.Get("api/Device/" + actionAndQuery + "&token=" + TestServer.Token);
        }

        /// <summary>
        /// Reads the whole Logs/Operation.log under the data directory, or an empty string if no
        /// log exists yet. A missing log then makes Assert.Contains fail instead of throwing.
        /// </summary>
        private static string OperationLog()
        {
            string path = Path.Combine(CommonHelper.DataDirectory, "Logs", "Operation.log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void DeviceTypesAreAddedModifiedReadAndDeletedAndTheSessionListFollows()
        {
            var added = Post("AddDeviceType", new { TypeName = "类型-增", ParentId = 0 });
            Assert.True((bool)added["IsSuccess"], (string)added["Message"]);
            int id = (int)added["Data"];
            // The session's type list is checked after the add, the modify and the delete, so it
            // must follow each change.
            Assert.Contains(Session.Instance.AllDeviceTypes, t => t.Id == id && t.TypeName == "类型-增");

            Assert.Equal("类型-增", (string)Get("GetDeviceTypeById?id=" + id)["Data"]["TypeName"]);
            Assert.Contains(Get("GetAllDeviceTypes?x=1")["Data"], t => (int)t["Id"] == id);

            // The modify also stores ExtendEx, which the read-back checks.
            var modified = Post("ModyfyDeviceType", new { Id = id, TypeName = "类型-改", ParentId = 0, ExtendEx = "说明" });
            Assert.True((bool)modified["IsSuccess"], (string)modified["Message"]);
            var read = Get("GetDeviceTypeById?id=" + id)["Data"];
            Assert.Equal("类型-改", (string)read["TypeName"]);
            Assert.Equal("说明", (string)read["ExtendEx"]);
            Assert.Contains(Session.Instance.AllDeviceTypes, t => t.Id == id && t.TypeName == "类型-改");

            var deleted = Post("DeleteDeviceType", new[] { new { Id = id } });
            Assert.True((bool)deleted["IsSuccess"], (string)deleted["Message"]);
            Assert.False((bool)Get("GetDeviceTypeById?id=" + id)["IsSuccess"]);
            Assert.DoesNotContain(Session.Instance.AllDeviceTypes, t => t.Id == id);
        }

        [Fact]
        public void DeviceModelsAreAddedPagedModifiedAndDeleted()
        {
            Assert.True((bool)Post("AddDeviceModel", new { ModelName = "型号-A1", FactoryNo = "F1" })["IsSuccess"]);
            Assert.True((bool)Post("AddDeviceModel", new { ModelName = "型号-A2", FactoryNo = "F2" })["IsSuccess"]);

            // Both models match the keyword. With pageSize 1, page 1 holds A2, the later-added
            // model, and that model's id is used for the rest of the test.
            var page = Get("GetDeviceModelsByPage?pageIndex=1&pageSize=1&keyWord=型号-A");
            Assert.Equal(2, (int)page["TotalCount"]);
            Assert.Equal("型号-A2", (string)page["Data"][0]["ModelName"]);
            int id = (int)page["Data"][0]["Id"];

            Assert.True((bool)Post("ModyfyDeviceModel", new { Id = id, ModelName = "型号-A3", FactoryNo = "F3" })["IsSuccess"]);
            var read = Get("GetDeviceModelById?id=" + id)["Data"];
            Assert.Equal("型号-A3", (string)read["ModelName"]);
            Assert.Equal("F3", (string)read["FactoryNo"]);

            Assert.True((bool)Post("DeleteDeviceModel", new[] { new { Id = id } })["IsSuccess"]);
            Assert.False((bool)Get("GetDeviceModelById?id=" + id)["IsSuccess"]);
        }

        [Fact]
        public void DevicesAreAddedWithStockAndPricesModifiedReadAndDeletedAndLogged()
        {
            var type = TestServer.Add(new DeviceType { TypeName = "设备类型-增" });
            var factory = TestServer.Add(new FactoryInfo { FactoryName = "供应商甲", FactoryNo = "GYS1" });
            // The add answers with the whole device: the resolved type and manufacturer names, the
            // assembly fields, and each price row with its Id and factory number.
            var added = Post("AddDeviceInfo", new
            {
                No = "WL-001", Name = "螺栓", Model = "M8", Unit = "个", TypeId = type.Id, ManufacturerId = factory.Id, IsAssembly = true, AssemblyId = 7,
                DeviceFactoryInfos = new[] { new { FactoryId = factory.Id, Price = 12 } }
            });
            Assert.True((bool)added["IsSuccess"], (string)added["Message"]);
            int id = (int)added["Data"]["Id"];
            Assert.Equal("设备类型-增", (string)added["Data"]["TypeName"]);
            Assert.Equal("供应商甲", (string)added["Data"]["ManufacturerName"]);
            Assert.True((bool)added["Data"]["IsAssembly"]);
            Assert.Equal(7, (int)added["Data"]["AssemblyId"]);
            Assert.Equal("GYS1", (string)added["Data"]["DeviceFactoryInfos"][0]["FactoryNo"]);
            Assert.Equal(12, (int)added["Data"]["DeviceFactoryInfos"][0]["Price"]);
            // Adding a device also creates its stock row, keyed by DeviceId, with the device
            // number as DeviceCode and Num 0.
            using (var db = TestServer.Db())
            {
                var stock = db.DeviceStocks.Single(s => s.DeviceId == id);
                Assert.Equal("WL-001", stock.DeviceCode);
                Assert.Equal(0, stock.Num);
            }
            // The operation log must hold a line naming the device and its model in full-width
            // brackets.
            Assert.Contains("新增了螺栓（M8）的物料", OperationLog());

            Assert.Equal(id, (int)Get("GetDeviceInfoByNo?no=WL-001")["Data"]["Id"]);
            Assert.Equal(id, (int)Get("GetDeviceInfoByModelAndName?model=M8&name=螺栓")["Data"]["Id"]);
            Assert.Equal(id, (int)Get("GetDeviceInfoByTypeId?typeId=" + type.Id)["Data"].Single()["Id"]);
            var page = Get("GetDevicesByPage?pageIndex=1&pageSize=10&keyWord=WL-0&typeId=0");
            Assert.Equal(1, (int)page["TotalCount"]);

            var priceId = (int)added["Data"]["DeviceFactoryInfos"][0]["Id"];
            // The existing price row is sent back with its Id and price 15, and the second row
            // without an Id is new. The read-back must show both prices, 15 and 20.
            var modified = Post("ModifyDeviceInfo", new
            {
                Id = id, No = "WL-002", Name = "螺母", Model = "M10", Unit = "只", TypeId = type.Id,
                DeviceFactoryInfos = new object[] { new { Id = priceId, DeviceId = id, FactoryId = factory.Id, Price = 15 }, new { FactoryId = factory.Id, Price = 20 } }
            });
            Assert.True((bool)modified["IsSuccess"], (string)modified["Message"]);
            var read = Get("GetDeviceInfoById?id=" + id)["Data"];
            Assert.Equal("WL-002", (string)read["No"]);
            Assert.Equal("只", (string)read["Unit"]);
            // A price row added in the edit, as in the add, belongs to the device.
            Assert.Equal(new[] { 15, 20 }, read["DeviceFactoryInfos"].Select(f => (int)f["Price"]).OrderBy(p => p).ToArray());
            // The rename carries the new name into the device's stock row.
            using (var db = TestServer.Db())
            {
                Assert.Equal("螺母", db.DeviceStocks.Single(s => s.DeviceId == id).DeviceName);
            }
            Assert.Contains("将物料:螺栓（M8）修改为:螺母(M10)的物料", OperationLog());

            var deleted = Post("DeleteDeviceInfo", new[] { new { Id = id, Name = "螺母", Model = "M10" } });
            Assert.True((bool)deleted["IsSuccess"], (string)deleted["Message"]);
            Assert.False((bool)Get("GetDeviceInfoById?id=" + id)["IsSuccess"]);
            using (var db = TestServer.Db())
            {
                // The delete is soft: the device row stays with IsDelete 1, GetDeviceInfoById no
                // longer finds it, and the stock row is removed.
                Assert.Equal(1, db.DeviceInfoes.Single(d => d.Id == id).IsDelete);
                Assert.False(db.DeviceStocks.Any(s => s.DeviceId == id));
            }
            Assert.Contains("删除了物料:螺母（M10）", OperationLog());
        }

        [Fact]
        public void DevicesByYearsFollowTheStartDateSettingAndTheCountIncludesAll()
        {
            var type = TestServer.Add(new DeviceType { TypeName = "设备类型-年" });
            var recent = TestServer.Add(new DeviceInfo { No = "Y-1", Name = "新购", TypeId = type.Id });
            var old = TestServer.Add(new DeviceInfo { No = "Y-2", Name = "旧购", TypeId = type.Id });
            var inNew = TestServer.Add(new DeviceInStorage { ApplicatDate = DateTime.Now });
            var inOld = TestServer.Add(new DeviceInStorage { ApplicatDate = DateTime.Now.AddYears(-2) });
            // Each device is tied through an InMaterialInfo row to an in-storage dated now or two
            // years back.
            TestServer.Add(new InMaterialInfo { DeviceId = recent.Id, InStorageId = inNew.Id });
            TestServer.Add(new InMaterialInfo { DeviceId = old.Id, InStorageId = inOld.Id });

            // With the start-date setting empty, only the device brought in now is listed, and the
            // call writes a non-empty value back into the setting.
            CommonHelper.Instance.SetServiceConfig("PurchasedDeviceStartDate", "");
            var found = Get("GetDeviceInfosByYears?typeId=" + type.Id)["Data"];
            Assert.Equal("新购", (string)found.Single()["Name"]);
            Assert.False(string.IsNullOrEmpty(CommonHelper.Instance.GetServiceConfig("PurchasedDeviceStartDate")));

            // A start date three years back takes in both devices.
            CommonHelper.Instance.SetServiceConfig("PurchasedDeviceStartDate", DateTime.Now.AddYears(-3).ToShortDateString());
            Assert.Equal(2, Get("GetDeviceInfosByYears?typeId=" + type.Id)["Data"].Count());

            int count;
            using (var db = TestServer.Db())
            {
                count = db.DeviceInfoes.Count();
            }
            // The answer must equal the count of all DeviceInfoes rows, with no filter applied,
            // soft-deleted rows included.
            Assert.Equal(count, (int)Get("GetDeviceCount?x=1")["Data"]);
        }

        [Fact]
        public void DuplicateNamesAndNumbersAreRefused()
        {
            Assert.True((bool)Post("AddDeviceType", new { TypeName = "类型-重" })["IsSuccess"]);
            var type = Post("AddDeviceType", new { TypeName = "类型-重" });
            // A duplicate type name answers Code 100000003, and the message repeats the name.
            Assert.Equal(100000003, (int)type["Code"]);
            Assert.Contains("类型-重", (string)type["Message"]);

            Assert.True((bool)Post("AddDeviceModel", new { ModelName = "型号-重" })["IsSuccess"]);
            Assert.Equal(100000003, (int)Post("AddDeviceModel", new { ModelName = "型号-重" })["Code"]);

            // A number held only by a soft-deleted device still counts as taken for a new device.
            TestServer.Add(new DeviceInfo { No = "WL-重", Name = "已删", IsDelete = 1 });
            var device = Post("AddDeviceInfo", new { No = "WL-重", Name = "新", DeviceFactoryInfos = new object[0] });
            Assert.Equal(100000003, (int)device["Code"]);
            Assert.Contains("WL-重", (string)device["Message"]);
        }

        [Fact]
        public void DeletesAreRefusedWhileStockOrDevicesRemainAndForMissingRows()
        {
            var type = TestServer.Add(new DeviceType { TypeName = "类型-有物料" });
            var child = TestServer.Add(new DeviceType { TypeName = "类型-子", ParentId = type.Id });
            // The stock sits on a device in the child type. Deleting the parent type is therefore
            // refused even though no device belongs to the parent directly, and the child type
            // remains.
            var device = TestServer.Add(new DeviceInfo { No = "WL-库存", Name = "有库存", TypeId = child.Id });
            TestServer.Add(new DeviceStock { DeviceId = device.Id, TypeId = child.Id, Num = 3 });

            var typeRefused = Post("DeleteDeviceType", new[] { new { Id = type.Id } });
            Assert.Equal(100000003, (int)typeRefused["Code"]);
            Assert.True((bool)Get("GetDeviceTypeById?id=" + child.Id)["IsSuccess"]);

            var deviceRefused = Post("DeleteDeviceInfo", new[] { new { Id = device.Id } });
            Assert.Equal(100000003, (int)deviceRefused["Code"]);
            // A device that still has stock is refused with this exact message.
            Assert.Equal("库存中存在该物料的数据，不能删除", (string)deviceRefused["Message"]);

            // Each of the three deletes fails on an unknown id with a message that names it. The
            // two read actions answer with their own fixed wording.
            Assert.Contains("没找到id为999999的设备类型", (string)Post("DeleteDeviceType", new[] { new { Id = 999999 } })["Message"]);
            Assert.Contains("没找到id为999999的设备", (string)Post("DeleteDeviceInfo", new[] { new { Id = 999999 } })["Message"]);
            Assert.Contains("没找到id为999999的设备型号", (string)Post("DeleteDeviceModel", new[] { new { Id = 999999 } })["Message"]);
            Assert.Equal("没有找到Id为999999的设备", (string)Get("GetDeviceInfoById?id=999999")["Message"]);
            Assert.Equal("没有找到编码为无此号的设备", (string)Get("GetDeviceInfoByNo?no=无此号")["Message"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // An unknown token answers Code 100000005 here as well.
            var answer = TestServer.Post("api/Device/AddDeviceType", new { Token = "unknown", Data = new { TypeName = "x" } });
            Assert.Equal(100000005, (int)answer["Code"]);
        }
    }
}
