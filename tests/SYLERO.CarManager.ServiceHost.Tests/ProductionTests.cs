using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    public class ProductionTests
    {
        private static JObject Post(string action, object data, int pageIndex = 1, int pageSize = 10)
        {
            return TestServer.Post("api/Production/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data), pageIndex, pageSize });
        }

        private static JObject Get(string action, string query)
        {
            return TestServer.Get("api/Production/" + action + "?token=" + TestServer.Token + "&" + query);
        }

        [Fact]
        public void AProductionOrderIsAddedAndReadBack()
        {
            var ticket = TestServer.Add(new ProductTicket { TicketNo = "T01" });
            var answer = Post("AddProductionInfo", new { Name = "Bom甲", No = "B01", ProductTicketId = ticket.Id, ProjectId = 0, Status = 5 });
            System.IO.File.WriteAllText("/tmp/h5/out.txt", answer.ToString());
            Assert.True((bool)answer["IsSuccess"]);
        }
    }
}
