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
    }
}
