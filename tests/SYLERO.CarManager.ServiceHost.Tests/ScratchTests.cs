using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class ScratchTests
    {
        static int n;
        private static JObject Post(string action, object data, int pageIndex = 1, int pageSize = 10)
        {
            var r = TestServer.Post("api/Production/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data), pageIndex, pageSize });
            File.WriteAllText("/tmp/h5/" + (++n).ToString("00") + "_" + action + ".json", r.ToString());
            return r;
        }

        private static JObject Get(string action, string query)
        {
            var r = TestServer.Get("api/Production/" + action + "?token=" + TestServer.Token + "&" + query);
            File.WriteAllText("/tmp/h5/" + (++n).ToString("00") + "_" + action + ".json", r.ToString());
            return r;
        }

        [Fact]
        public void Explore()
        {
            var staff = TestServer.Add(new StaffInfo { Name = "张三" });
            var project = TestServer.Add(new ProjectManagement { ProjectName = "项目乙", ProjectNo = "P02" });
            var system = TestServer.Add(new SystemInfo { Name = "系统甲", No = "S01", Model = "M1", TypeId = 3, DefinePersonId = 0 });
            var ticket = TestServer.Add(new ProductTicket { TicketNo = "T02" });
            var add = Post("AddProductionInfo", new
            {
                Name = "Bom乙", No = "B02", ProductTicketId = ticket.Id, ProjectId = project.Id, ChargerId = staff.Id, ApplicatId = staff.Id, Status = 19, ApprovalDate = "2026-01-01",
                PlatformCarInfo = new { Name = "平台车", No = "C01", FactoryId = 1 },
                ProductionSystemInfos = new[] { new { SystemId = system.Id, SystemName = "系统甲", No = "PS01", Number = 2, ProductStatus = 3 } }
            });
            int id = (int)add["Data"]["Id"];
            int psId = (int)add["Data"]["ProductionSystemInfos"][0]["Id"];
            var iner = TestServer.Add(new ProductSystemInerType { ProductSystemId = psId, ProductionId = id, TypeName = "设备", Type = 1, Extend = 0 });
            TestServer.Add(new ProductionSoftWare { InerTypeId = iner.Id, SoftWareId = 1, No = "SW1" });
            TestServer.Add(new ProductionSystemRecode { ProductionSystemId = psId, No = "R001", IsScrap = 0, State = 0, Status = 1 });
            Get("GetProductionById", "id=" + id);
            Get("GetProductionNo", "");
            Post("ModifyProductionInfo", new { Id = id, Name = "Bom乙改", No = "B02", ProjectId = project.Id, ChargerId = staff.Id, ProductionSystemInfos = new object[0] });
            Get("GetProductionsByPage", "pageIndex=1&pageSize=10&keyWord=&staffId=" + staff.Id);
            Get("GetProductionsOfManagerByPage", "pageIndex=1&pageSize=10&keyWord=&staffId=" + staff.Id);
            Get("GetProductionsOfAgreedAndSelfsByPage", "pageIndex=1&pageSize=10&keyWord=&staffId=" + staff.Id);
            Post("QueryProductionsByPage", new { Status = -1, Extend = staff.Id });
            Post("QueryProductionsOfManagerByPage", new { Status = -1, Extend = staff.Id });
            Post("QueryProductionsOfAgreedAndSelfsByPage", new { Status = -1, Extend = staff.Id });
            Get("GetProductionsByProjectId", "projectId=" + project.Id);
            Get("GetproductionsByManager", "pageIndex=1&pageSize=10&keyWord=&staffId=" + staff.Id);
            Get("GetproductionsOfApproved", "pageIndex=1&pageSize=10&keyWord=");
            Get("GetProductionSoftWareInfosByProductionId", "productionId=" + iner.Id);
            Get("GetProductionPlatformInfosByProductionId", "productionId=" + id);
            Get("GetProductionSystemInfosByProductionId", "productionId=" + id);
            Get("GetProductSystemInerTypeBySystemId", "systemId=" + psId);
            Post("ChangeProductionInfo", new { Id = id, Status = 6, ApprovalPersonId = staff.Id });
            Post("QueryHistoryProductionsByPage", new { Id = id });
            var near = Get("GetNearestHistoryProduction", "productionId=" + id);
            Get("GetHistoryProductionById", "id=" + (int?)near["Data"]?["Id"]);
            Post("DeleteHistoryProduction", new[] { near["Data"] });
            Post("DeleteProductionInfo", new[] { new { Id = id } });
        }

        [Fact]
        public void Explore16()
        {
            var staff = TestServer.Add(new StaffInfo { Name = "李四" });
            var project = TestServer.Add(new ProjectManagement { ProjectName = "项目丙", ProjectNo = "P03", Concludingdate = new DateTime(2026, 5, 1) });
            var system = TestServer.Add(new SystemInfo { Name = "系统乙", No = "S02", Model = "M2", TypeId = 4, DefinePersonId = 0 });
            var ticket = TestServer.Add(new ProductTicket { TicketNo = "T03" });
            var add = Post("AddProductionInfo", new
            {
                Name = "Bom丙", No = "B03", ProductTicketId = ticket.Id, ProjectId = project.Id, ChargerId = staff.Id, ApplicatId = staff.Id, Status = 19,
                ProductionSystemInfos = new[] { new { SystemId = system.Id, SystemName = "系统乙", No = "PS02", Number = 1, ProductStatus = 3 } }
            });
            int id = (int)add["Data"]["Id"];
            int psId = (int)add["Data"]["ProductionSystemInfos"][0]["Id"];
            var team = TestServer.Add(new ProjectTeam { ProductionId = id, SystemId = 0, Type = 0, Name = "整车" });
            TestServer.Add(new TeamMenber { ProjectTeamId = team.Id, StaffId = staff.Id, IsCharger = 1 });
            var team2 = TestServer.Add(new ProjectTeam { ProductionId = id, SystemId = psId, Type = 0, Name = "系统" });
            TestServer.Add(new TeamMenber { ProjectTeamId = team2.Id, StaffId = staff.Id, IsCharger = 1 });
            var iner = TestServer.Add(new ProductSystemInerType { ProductSystemId = psId, ProductionId = id, TypeName = "设备", Type = 1, Extend = 0 });
            var type = TestServer.Add(new DeviceType { TypeName = "电缆" });
            var dev = TestServer.Add(new DeviceInfo { Name = "电缆甲", No = "D01", TypeId = type.Id });
            TestServer.Add(new ProductionDevice { ProductSystemId = psId, DeviceId = dev.Id, InnerTypeId = iner.Id, Num = 2, StaffId = staff.Id, Status = 0 });
            var task = TestServer.Add(new ProductionTask { ProductionSystemId = psId, ChargerId = staff.Id, InerTypeId = iner.Id, Name = "装配", ProductStatus = 5 });
            var rec = TestServer.Add(new ProductionSystemRecode { ProductionSystemId = psId, No = "R100", IsScrap = 0, State = 0, Status = 1, ChargerId = staff.Id, SystemName = "系统乙" });

            Get("GetProductionsOfManufactureByCharger", "staffId=" + staff.Id);
            Get("GetHistoryProductionsOfManufactureByCharger", "pageIndex=1&pageSize=10&staffId=" + staff.Id);
            Get("GetProductionDevicesOfProductor", "staffId=" + staff.Id);
            Get("GetProductionDevicesOfProductor", "pageIndex=1&pageSize=10&keyword=&staffId=" + staff.Id);
            Get("GetHistoryProductionDevicesOfProductor", "pageIndex=1&pageSize=10&staffId=" + staff.Id);
            Get("GetProductionSystemsByCharger", "pageIndex=1&pageSize=10&keyword=&staffId=" + staff.Id);
            Post("SingeProductor", new[] { new { Id = rec.Id, ProductorId = staff.Id, DebugerId = staff.Id, CheckerId = staff.Id } });
            Get("GetProductionSystemInfosOfCompleted", "pageIndex=1&pageSize=10&keyWord=");
            Get("GetProductionSystemInfosOfBeingInstall", "pageIndex=1&pageSize=10&keyWord=");
            Post("GetProductionSystemInfosOfCompleted", new { SystemName = "系统乙" });
            Post("GetProductionSystemInfosOfBeingInstall", new { No = "R100" });
            Get("IsproductionSystemComplete", "systemId=" + psId);
            Get("GetDevicesBySystemId", "systemId=" + psId);
            Get("GetProductionSystemInfoById", "systemId=" + psId);
            Post("ModifyProductionSystemInfo", new { Id = psId, SystemId = system.Id, SystemName = "系统乙改", SystemNo = "S02A" });
            Post("ChangProductionSystemInfoStatus", new { Id = psId, ProductStatus = 2 });
            var added = Post("AddProductionSystemRecode", new { No = "R200", ChargerId = new[] { staff.Id }, SystemName = "系统乙", ProjectId = project.Id });
            int rid = (int)added["Data"];
            Post("ModifyProductionSystemRecode", new { Id = rid, No = "R201", ChargerId = new[] { staff.Id }, SystemName = "系统乙", Status = 1, Remark = "改" });
            Post("DeleteProductionSystemRecode", new { Id = rid });
            Post("ReCorverProductionSystemRecode", new { Id = rid });
            Post("ScrapProductionSystemRecode", new { Id = rid, IsScrap = 1 });
            Post("UseProductionSystemRecode", new { Id = rid });
            Post("ChangeProductionSystemRecodeStatus", new { Id = rid, Status = 2, Remark = "状态", SelftState = 1 });
            Get("ChangeProductionsystemRecodeUsed", "no=R100&isUsed=true");
            Post("GetAllProductionSystemRecodes", new { No = "", SystemId = 0, SystemTypeId = 0 });
            Post("GetAllStockSystemRecodes", new { No = "", SystemId = 0, SystemTypeId = 0 });
            Get("SimpleQueryRecode", "pageIdx=1&pageSz=10&keyword=R&status=-1&showHide=0");
            Post("GetAlldeleteProductionSystemRecodes", new { SystemId = 0, SystemTypeId = 0 });
            Get("QuerySelfByHistoryID", "ID=" + rid);
            Get("QuerySelfByID", "ID=" + rid);
            Get("GetSelfByID", "Id=" + id);
            Post("RealDelete", new { Id = rid });
            Post("RebakToProducingByMaster", new { Id = id });
        }
    }
}
