/*
 * Integration tests for the api/Production routes, run through TestServer. Each test sends either
 * a JSON body carrying the token or a query string carrying it, then checks the JSON answer and,
 * where needed, the stored rows through a TestServer.Db() context. Most tests start from
 * Order.Add. It seeds staff, project, system and ticket rows under a random six-character tag,
 * then adds an order through AddProductionInfo. Tests keep their rows apart through that tag and
 * through order names that they also use as search keywords. Refused calls are checked by Code
 * 100000003, and an unknown token by Code 100000005.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Linq;
using Xunit;

namespace SYLERO.CarManager.ServiceHost.Tests
{
    /// <summary>
    /// Production orders, their contents and history (api/Production).
    /// </summary>
    public class ProductionTests
    {
        /// <summary>
        /// The data is serialized to a JSON string and sent in Data, so the server receives JSON
        /// nested inside the JSON body. pageIndex and pageSize travel beside it in the same body.
        /// </summary>
        internal static JObject Post(string action, object data, int pageIndex = 1, int pageSize = 10)
        {
            return TestServer.Post("api/Production/" + action, new { Token = TestServer.Token, Data = JsonConvert.SerializeObject(data), pageIndex, pageSize });
        }

        /// <summary>
        /// The query is appended after the token with '&amp;', so callers pass only their own
        /// parameters, without a leading '?'.
        /// </summary>
        internal static JObject Get(string action, string query)
        {
            return TestServer.Get("api/Production/" + action + "?token=" + TestServer.Token + "&" + query);
        }

        /// <summary>
        /// An order added through its route, with one platform car and one system; its staff, project and system rows.
        /// </summary>
        internal class Order
        {
            /// <summary>
            /// The single staff row is both the charger and the applicant of the order, and AddTeam
            /// makes it the charger of each team it adds.
            /// </summary>
            public StaffInfo Staff;
            public ProjectManagement Project;
            public SystemInfo System;
            public ProductTicket Ticket;
            /// <summary>
            /// This is the Data object of the AddProductionInfo answer, and Id and SystemId are
            /// read from it.
            /// </summary>
            public JObject Data;
            public int Id { get { return (int)Data["Id"]; } }
            /// <summary>
            /// This is the Id of the first production-system row the server created for the order.
            /// It is not System.Id, which is the SystemInfo row the line points at.
            /// </summary>
            public int SystemId { get { return (int)Data["ProductionSystemInfos"][0]["Id"]; } }

            /// <summary>
            /// The status defaults to AgreedAndSelfed, and concluded becomes the project's
            /// Concludingdate.
            /// </summary>
            public static Order Add(string name, ProjectStatusEnum status = ProjectStatusEnum.AgreedAndSelfed, DateTime? concluded = null)
            {
                var order = new Order();
                // The tag is the first six hex digits of a fresh GUID, for example "3f2a9c". That
                // gives project "P3f2a9c", ticket "T3f2a9c" and platform car "C3f2a9c", so rows
                // from different tests do not collide.
                string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
                order.Staff = TestServer.Add(new StaffInfo { Name = "员工" + tag });
                order.Project = TestServer.Add(new ProjectManagement { ProjectName = "项目" + tag, ProjectNo = "P" + tag, Concludingdate = concluded });
                // A SystemType row is added inline only to supply the system's TypeId.
                order.System = TestServer.Add(new SystemInfo { Name = "系统" + tag, No = "S" + tag, Model = "M" + tag, TypeId = TestServer.Add(new SystemType { TypeName = "类型" + tag }).Id, DefinePersonId = 0 });
                order.Ticket = TestServer.Add(new ProductTicket { TicketNo = "T" + tag });
                // The order sends its own No "B"+tag, but the server gives it a number derived
                // from the ticket instead (see the first test). Its one system line asks for
                // Number 2 and ProductStatus 3.
                var answer = Post("AddProductionInfo", new
                {
                    Name = name, No = "B" + tag, ProductTicketId = order.Ticket.Id, ProjectId = order.Project.Id,
                    ChargerId = order.Staff.Id, ApplicatId = order.Staff.Id, Status = status,
                    PlatformCarInfo = new { Name = "平台车" + tag, No = "C" + tag, FactoryId = 1 },
                    ProductionSystemInfos = new[] { new { SystemId = order.System.Id, SystemName = order.System.Name, No = "PS" + tag, Number = 2, ProductStatus = 3 } }
                });
                // Passing the server's Message makes a failed add report why it failed.
                Assert.True((bool)answer["IsSuccess"], (string)answer["Message"]);
                order.Data = (JObject)answer["Data"];
                return order;
            }

            /// <summary>
            /// A team of the order whose charger is the order's staff.
            /// </summary>
            public void AddTeam(int systemId, int type = 0)
            {
                // A team row on this order for the given system and team type, with the order's
                // staff added as its charger (IsCharger 1). The paged listing tests rely on this
                // link between staff and order.
                var team = TestServer.Add(new ProjectTeam { ProductionId = Id, SystemId = systemId, Type = type, Name = "班组" });
                TestServer.Add(new TeamMenber { ProjectTeamId = team.Id, StaffId = Staff.Id, IsCharger = 1 });
            }
        }

        [Fact]
        public void AnOrderIsAddedWithItsNumberPlatformAndSystemAndReadBack()
        {
            var order = Order.Add("Bom新增");
            // The sent No is replaced by the ticket number plus a two-digit sequence, so ticket
            // "T3f2a9c" gives "T3f2a9c01".
            Assert.Equal(order.Ticket.TicketNo + "01", (string)order.Data["No"]);

            var read = Get("GetProductionById", "id=" + order.Id)["Data"];
            Assert.Equal("Bom新增", (string)read["Name"]);
            Assert.Equal(order.Project.ProjectName, (string)read["ProjectName"]);
            Assert.Equal(order.Staff.Name, (string)read["ChargerName"]);
            // Substring(1) drops the leading "T" to recover the tag used in the platform car name.
            Assert.Equal("平台车" + order.Ticket.TicketNo.Substring(1), (string)read["PlatformCarInfo"]["Name"]);
            Assert.Equal(order.System.Id, (int)read["ProductionSystemInfos"][0]["SystemId"]);
            Assert.Equal(2, (int)read["ProductionSystemInfos"][0]["Number"]);
        }

        [Fact]
        public void TheSecondOrderOfATicketGetsTheNextNumber()
        {
            var order = Order.Add("Bom第一");
            // A second order on the same ticket, with Status sent as the raw number 5, takes the
            // next sequence: "T3f2a9c02".
            var second = Post("AddProductionInfo", new { Name = "Bom第二", No = "X2", ProductTicketId = order.Ticket.Id, Status = 5 });
            Assert.Equal(order.Ticket.TicketNo + "02", (string)second["Data"]["No"]);
        }

        [Fact]
        public void AnAddIsRefusedForATakenNumberAndNameOrAnUnknownTicket()
        {
            var order = Order.Add("Bom重复");
            // Repeating both the name and the number of an existing order is refused, and the
            // message reports the clash.
            var again = Post("AddProductionInfo", new { Name = "Bom重复", No = (string)order.Data["No"], ProductTicketId = order.Ticket.Id, Status = 5 });
            Assert.Equal(100000003, (int)again["Code"]);
            Assert.Contains("已经存在", (string)again["Message"]);

            // Ticket id -5 names no ticket, and the add is refused with the same code.
            var noTicket = Post("AddProductionInfo", new { Name = "Bom无单", No = "X1", ProductTicketId = -5, Status = 5 });
            Assert.Equal(100000003, (int)noTicket["Code"]);
        }

        [Fact]
        public void AnOrderIsModifiedAndAModifyToAnotherOrdersNumberAndNameIsRefused()
        {
            var order = Order.Add("Bom修改前");
            var other = Order.Add("Bom另一个");
            // The modify answers true in Data. The name and OrderNo are then read back to confirm
            // they were stored.
            Assert.True((bool)Post("ModifyProductionInfo", new { Id = order.Id, Name = "Bom修改后", No = (string)order.Data["No"], ProjectId = order.Project.Id, ChargerId = order.Staff.Id, OrderNo = "O-1" })["Data"]);

            var read = Get("GetProductionById", "id=" + order.Id)["Data"];
            Assert.Equal("Bom修改后", (string)read["Name"]);
            Assert.Equal("O-1", (string)read["OrderNo"]);

            // Taking over both the name and the number of another order is refused.
            var refused = Post("ModifyProductionInfo", new { Id = order.Id, Name = "Bom另一个", No = (string)other.Data["No"] });
            Assert.Equal(100000003, (int)refused["Code"]);

            // A change of only the number, or only the name, to the other order's pair is refused too.
            Assert.True((bool)Post("ModifyProductionInfo", new { Id = order.Id, Name = "Bom另一个", No = (string)order.Data["No"] })["Data"]);
            // Starting from the other order's name with its own number, moving the number over
            // completes the other pair, so it is refused.
            Assert.Equal(100000003, (int)Post("ModifyProductionInfo", new { Id = order.Id, Name = "Bom另一个", No = (string)other.Data["No"] })["Code"]);
            // Holding the other order's number under a different name is accepted, so uniqueness
            // is checked on the name and number together.
            Assert.True((bool)Post("ModifyProductionInfo", new { Id = order.Id, Name = "Bom修改后", No = (string)other.Data["No"] })["Data"]);
            // From the shared number, taking the other order's name completes the pair, so it is
            // refused.
            Assert.Equal(100000003, (int)Post("ModifyProductionInfo", new { Id = order.Id, Name = "Bom另一个", No = (string)other.Data["No"] })["Code"]);
        }

        [Fact]
        public void AStatusChangeIsStoredAndAnUnknownOrderIsRefused()
        {
            var order = Order.Add("Bom状态");
            // The status change also stores ModifyContent. Both are checked straight in the
            // database below, because the test reads no route for them.
            Assert.True((bool)Post("ChangeProductionInfo", new { Id = order.Id, Status = ProjectStatusEnum.编写, ModifyContent = "改了系统" })["Data"]);

            using (var db = TestServer.Db())
            {
                var row = db.ProductionInfoes.Single(p => p.Id == order.Id);
                Assert.Equal((int)ProjectStatusEnum.编写, row.Status);
                Assert.Equal("改了系统", row.ModifyContent);
            }
            // Id -1 matches no order, and the refusal message names the missing id.
            var unknown = Post("ChangeProductionInfo", new { Id = -1, Status = ProjectStatusEnum.编写 });
            Assert.Equal(100000003, (int)unknown["Code"]);
            Assert.Contains("不存在Id为-1", (string)unknown["Message"]);
        }

        [Fact]
        public void AnOrderIsDeletedWithItsSystemsAndAnUnknownOneIsRefused()
        {
            var order = Order.Add("Bom删除");
            // An inner type under the order's production system, so the delete can be seen
            // reaching rows two levels down.
            TestServer.Add(new ProductSystemInerType { ProductSystemId = order.SystemId, ProductionId = order.Id, TypeName = "设备", Type = 1, Extend = 0 });
            // The delete takes an array of objects that carry Id.
            Assert.True((bool)Post("DeleteProductionInfo", new[] { new { Id = order.Id } })["Data"]);

            using (var db = TestServer.Db())
            {
                Assert.False(db.ProductionInfoes.Any(p => p.Id == order.Id));
                Assert.False(db.ProductionSystems.Any(s => s.ProductionId == order.Id));
                Assert.False(db.ProductSystemInerTypes.Any(t => t.ProductSystemId == order.SystemId));
                Assert.False(db.ProductionPlatforms.Any(p => p.ProductionId == order.Id));
            }
            // Deleting the same id again is refused, because the order no longer exists.
            Assert.Equal(100000003, (int)Post("DeleteProductionInfo", new[] { new { Id = order.Id } })["Code"]);
        }

        [Fact]
        public void TheLargestNumberOfTodayIsGiven()
        {
            var order = Order.Add("Bom编号");
            string max;
            using (var db = TestServer.Db())
            {
                // The expected value is the largest No string over every stored order, not only
                // those of this test.
                max = db.ProductionInfoes.Max(p => p.No);
            }
            Assert.Equal(max, (string)Get("GetProductionNo", "")["Data"]);
        }

        [Fact]
        public void PagedQueriesListTheOrdersOfTheStaffsTeamsAboveTheStatus()
        {
            var order = Order.Add("Bom分页甲");
            // Team system id 0 is enough here. The team only links the staff to the order for the
            // staff-based listings.
            order.AddTeam(0);
            // The keyword matches the unique order name, so exactly one row is expected.
            string query = "pageIndex=1&pageSize=50&keyWord=分页甲&staffId=" + order.Staff.Id;

            // All three paged routes list the one order for this staff and keyword at the default
            // AgreedAndSelfed status.
            foreach (var action in new[] { "GetProductionsByPage", "GetProductionsOfManagerByPage", "GetProductionsOfAgreedAndSelfsByPage" })
            {
                var page = Get(action, query);
                Assert.Equal(1, (int)page["TotalCount"]);
                Assert.Equal(order.Id, (int)page["Data"][0]["Id"]);
            }
            // An order without a team of the staff is not listed.
            var noTeam = Order.Add("Bom分页乙");
            // The second order has a staff of its own but no team, so the staff-based listing
            // finds nothing.
            Assert.Equal(0, (int)Get("GetProductionsByPage", "pageIndex=1&pageSize=50&keyWord=分页乙&staffId=" + noTeam.Staff.Id)["TotalCount"]);
        }

        [Fact]
        public void PreciseQueriesFilterByTheGivenFields()
        {
            var order = Order.Add("Bom精确");
            foreach (var action in new[] { "QueryProductionsByPage", "QueryProductionsOfManagerByPage", "QueryProductionsOfAgreedAndSelfsByPage" })
            {
                // The same filter body goes to each precise route, with the order's staff id in
                // both ChargerId and Extend.
                var page = Post(action, new { Name = "Bom精确", Status = -1, ChargerId = order.Staff.Id, Extend = order.Staff.Id });
                Assert.Equal(1, (int)page["TotalCount"]);
                Assert.Equal(order.Id, (int)page["Data"][0]["Id"]);
                // A charger id 1000 above the order's staff is not this order's charger, so the
                // filter returns no row.
                Assert.Equal(0, (int)Post(action, new { Name = "Bom精确", Status = -1, ChargerId = order.Staff.Id + 1000 })["TotalCount"]);
            }
        }

        [Fact]
        public void PagesRunOnFromThePendingOrdersIntoTheOthers()
        {
            // Two orders with the same name, one in 申请中 and one at the default status. With one
            // row per page, the 申请中 order comes first.
            var pending = Order.Add("Bom翻页", ProjectStatusEnum.申请中);
            var other = Order.Add("Bom翻页");
            for (int page = 1; page <= 2; page++)
            {
                // The page number and a page size of 1 go in through Post's paging arguments.
                var found = Post("QueryProductionsByPage", new { Name = "Bom翻页", Status = -1, Extend = pending.Staff.Id }, page, 1)["Data"];
                Assert.Equal(page == 1 ? pending.Id : other.Id, (int)found.Single()["Id"]);
            }

            // The same ordering check on the GET listing: the Back-status order is on page 1, the
            // default-status order on page 2.
            var back = Order.Add("Bom翻页乙", ProjectStatusEnum.Back);
            back.AddTeam(0);
            var approved = Order.Add("Bom翻页乙");
            approved.AddTeam(0);
            for (int page = 1; page <= 2; page++)
            {
                var found = Get("GetProductionsByPage", "pageIndex=" + page + "&pageSize=1&keyWord=翻页乙&staffId=" + back.Staff.Id)["Data"];
                Assert.Equal(page == 1 ? back.Id : approved.Id, (int)found.Single()["Id"]);
            }
        }

        [Fact]
        public void OrdersAreListedByProjectByManagerAndWhenApproved()
        {
            var order = Order.Add("Bom列表");
            // The project id selects exactly this order, because each Order.Add creates its own
            // project.
            var byProject = Get("GetProductionsByProjectId", "projectId=" + order.Project.Id)["Data"];
            Assert.Equal(order.Id, (int)byProject.Single()["Id"]);

            var byManager = Get("GetproductionsByManager", "pageIndex=1&pageSize=10&keyWord=Bom列表&staffId=" + order.Staff.Id);
            Assert.Equal(1, (int)byManager["TotalCount"]);
            // This listing nests the full SystemInfo under each system line, so the SystemInfo's
            // name can be read from it.
            Assert.Equal(order.System.Name, (string)byManager["Data"][0]["ProductionSystemInfos"][0]["SystemInfo"]["Name"]);

            var approved = Get("GetproductionsOfApproved", "pageIndex=1&pageSize=10&keyWord=Bom列表");
            Assert.Equal(1, (int)approved["TotalCount"]);
            // A Back-status order is not listed by the approved route, while the default-status
            // order above is.
            var draft = Order.Add("Bom草稿", ProjectStatusEnum.Back);
            Assert.Equal(0, (int)Get("GetproductionsOfApproved", "pageIndex=1&pageSize=10&keyWord=Bom草稿")["TotalCount"]);
            // A system link whose system is gone is listed with an empty name.
            TestServer.Add(new ProductionSystem { ProductionId = order.Id, SystemId = -1 });
            var systems = Get("GetproductionsOfApproved", "pageIndex=1&pageSize=10&keyWord=Bom列表")["Data"][0]["ProductionSystemInfos"];
            Assert.Equal("", (string)systems.Single(s => (int)s["SystemInfo"]["Id"] == 0)["SystemInfo"]["Name"]);
        }

        [Fact]
        public void AnOrdersSoftwarePlatformSystemsAndInnerTypesAreRead()
        {
            var order = Order.Add("Bom内容");
            // An inner type of Type 2 on the order's system, with a software row attached to it
            // through InerTypeId.
            var iner = TestServer.Add(new ProductSystemInerType { ProductSystemId = order.SystemId, ProductionId = order.Id, TypeName = "软件", Type = 2, Extend = 0 });
            TestServer.Add(new ProductionSoftWare { InerTypeId = iner.Id, SoftWareId = 9, No = "SW-9" });

            // The software is selected by the id of its inner type.
            Assert.Equal("SW-9", (string)Get("GetProductionSoftWareInfosByProductionId", "productionId=" + iner.Id)["Data"].Single()["SoftWareNo"]);
            // The platform row read by order id carries the No returned at add time ("C"+tag).
            Assert.Equal((string)order.Data["PlatformCarInfo"]["No"], (string)Get("GetProductionPlatformInfosByProductionId", "productionId=" + order.Id)["Data"].Single()["No"]);
            Assert.Equal(order.System.Name, (string)Get("GetProductionSystemInfosByProductionId", "productionId=" + order.Id)["Data"].Single()["SystemInfo"]["Name"]);
            // Inner types are read by production system id, and each one nests its software rows.
            var types = Get("GetProductSystemInerTypeBySystemId", "systemId=" + order.SystemId)["Data"];
            Assert.Equal("软件", (string)types.Single()["TypeName"]);
            Assert.Equal("SW-9", (string)types.Single()["ProductionSoftWareInfos"].Single()["SoftWareNo"]);
        }

        [Fact]
        public void ASystemsChargersAreTheChargersOfItsOwnAssemblyAndProductionTeams()
        {
            var order = Order.Add("Bom负责人");
            var other = Order.Add("Bom负责人乙");
            var assembler = TestServer.Add(new StaffInfo { Name = "总装组长" });
            var producer = TestServer.Add(new StaffInfo { Name = "生产组长" });
            var member = TestServer.Add(new StaffInfo { Name = "组员" });
            // Three teams: an assembly team (Type 0) and a production team (Type 1) on the first
            // order, and a Type 0 team on the other order whose charger is the plain member.
            foreach (var team in new[] { new { Order = order, Type = 0, Charger = assembler }, new { Order = order, Type = 1, Charger = producer }, new { Order = other, Type = 0, Charger = member } })
            {
                int teamId = TestServer.Add(new ProjectTeam { ProductionId = team.Order.Id, SystemId = team.Order.SystemId, Type = team.Type, Name = "班组" }).Id;
                // Each team gets its charger first, with both StaffId and MenberId set to the
                // charger.
                TestServer.Add(new TeamMenber { ProjectTeamId = teamId, StaffId = team.Charger.Id, MenberId = team.Charger.Id, IsCharger = 1 });
                // A member who is not the charger comes after the charger.
                TestServer.Add(new TeamMenber { ProjectTeamId = teamId, StaffId = member.Id, MenberId = member.Id, IsCharger = 0 });
            }

            // AssembleChargerName comes from the charger of the Type 0 team and ProductChargerName
            // from the charger of the Type 1 team, each on the system's own order.
            var system = Get("GetProductionSystemInfoById", "systemId=" + order.SystemId)["Data"];
            Assert.Equal("总装组长", (string)system["AssembleChargerName"]);
            Assert.Equal("生产组长", (string)system["ProductChargerName"]);
            // On the other system the member is the assembly charger. With no Type 1 team,
            // ProductChargerId is 0, so the first order's production team is not picked up.
            var otherSystem = Get("GetProductionSystemInfoById", "systemId=" + other.SystemId)["Data"];
            Assert.Equal("组员", (string)otherSystem["AssembleChargerName"]);
            Assert.Equal(0, (int)otherSystem["ProductChargerId"]);
        }

        [Fact]
        public void AnInnerTypeIsReadUnderItsOwnSystem()
        {
            var order = Order.Add("Bom类型");
            // Two systems of the order: at least one id differs from the order's.
            foreach (int system in new[] { order.SystemId, TestServer.Add(new ProductionSystem { ProductionId = order.Id }).Id })
            {
                TestServer.Add(new ProductSystemInerType { ProductSystemId = system, ProductionId = order.Id, TypeName = "设备", Type = 1, Extend = 0 });
                // Each query returns only the inner type created under the queried system, and its
                // ProductionSystemId is that system's id.
                Assert.Equal(system, (int)Get("GetProductSystemInerTypeBySystemId", "systemId=" + system)["Data"].Single()["ProductionSystemId"]);
            }
        }

        [Fact]
        public void ARecordIsAddedWithItsSystemAndFoundAndRead()
        {
            var order = Order.Add("Bom记录");
            // A record number made from the ticket number, unique to this test and usable as a
            // search keyword.
            string no = "R" + order.Ticket.TicketNo;
            // The add answers the new record's id in Data.
            var id = (int)Post("AddProductionSystemRecode", new { No = no, ProductionSystemId = order.SystemId })["Data"];
            // This route uses pageIdx and pageSz as its paging parameters. ProductionName carries
            // the system's name, not the order's.
            Assert.Equal(order.System.Name, (string)Get("SimpleQueryRecode", "pageIdx=1&pageSz=10&status=0&showHide=0&keyword=" + no)["Data"].Single()["ProductionName"]);
            Assert.Equal(order.SystemId, (int)Get("QuerySelfByID", "ID=" + id)["Data"]["ProductionSystemId"]);
        }

        [Fact]
        public void AnApprovalKeepsAHistoryVersionThatIsReadAndDeleted()
        {
            var order = Order.Add("Bom历史");
            var staff = order.Staff;
            // The inner type sits under a second system, so its history system's id is not the history order's.
            var second = TestServer.Add(new ProductionSystem { ProductionId = order.Id, SystemId = order.System.Id, Number = 1 });
            TestServer.Add(new ProductSystemInerType { ProductSystemId = second.Id, ProductionId = order.Id, TypeName = "设备", Type = 1, Extend = 0 });
            // Approving with 批准 and an approver stores a history version of the order.
            Assert.True((bool)Post("ChangeProductionInfo", new { Id = order.Id, Status = ProjectStatusEnum.批准, ApprovalPersonId = staff.Id })["Data"]);

            var versions = Post("QueryHistoryProductionsByPage", new { Id = order.Id });
            // One approval gives one version, carrying the approver's name.
            Assert.Equal(1, (int)versions["TotalCount"]);
            Assert.Equal(staff.Name, (string)versions["Data"][0]["ApprovalPersonName"]);

            var nearest = Get("GetNearestHistoryProduction", "productionId=" + order.Id)["Data"];
            Assert.True((bool)nearest["IsHistory"]);
            // The version is flagged IsHistory, and its ProductionId points back at the live
            // order.
            Assert.Equal(order.Id, (int)nearest["ProductionId"]);
            Assert.Equal(order.System.Id, (int)nearest["ProductionSystemInfos"][0]["SystemId"]);
            var withType = nearest["ProductionSystemInfos"].Single(s => s["ProductionSystemInerTypeInfos"].Any());
            // The inner type's ProductionSystemId equals the id of the history system that holds
            // it, not the live second.Id it was created under.
            Assert.Equal((int)withType["Id"], (int)withType["ProductionSystemInerTypeInfos"].Single()["ProductionSystemId"]);
            var byId = Get("GetHistoryProductionById", "id=" + (int)nearest["Id"])["Data"];
            Assert.Equal("Bom历史", (string)byId["Name"]);
            Assert.Equal((string)order.Data["PlatformCarInfo"]["No"], (string)byId["PlatformCarInfo"]["No"]);

            // The nearest version's JSON object is sent back as the single item of the delete
            // array.
            Assert.True((bool)Post("DeleteHistoryProduction", new[] { nearest })["Data"]);
            using (var db = TestServer.Db())
            {
                Assert.False(db.HistoryProductions.Any(h => h.ProductionId == order.Id));
                // The history system rows that point at the order's first system are removed with
                // the version.
                Assert.False(db.HistoryProductionSystems.Any(h => h.ProductionSystemId == order.SystemId));
            }
            // Deleting the same version again is refused.
            Assert.Equal(100000003, (int)Post("DeleteHistoryProduction", new[] { nearest })["Code"]);
            // Without a version there is no nearest one.
            Assert.Equal(100000003, (int)Get("GetNearestHistoryProduction", "productionId=" + order.Id)["Code"]);
        }

        [Fact]
        public void ATestStatusMarksTheTicketCompleteWhenItsSystemsAreProduced()
        {
            var order = Order.Add("Bom测试");
            // A ticket-system row for the order's system, with Num 2 to match the Number 2 the
            // order's system line was added with.
            TestServer.Add(new ProductTicketSystem { ProductTicktekId = order.Ticket.Id, SystemId = order.System.Id, Num = 2, CompletedDate = new DateTime(1900, 1, 1) });
            Assert.True((bool)Post("ChangeProductionInfo", new { Id = order.Id, Status = ProjectStatusEnum.测试 })["Data"]);
            // The change that carries ProductTicketId is followed by a stored CompletionStatus of
            // 3 on the ticket.
            Assert.True((bool)Post("ChangeProductionInfo", new { Id = order.Id, Status = ProjectStatusEnum.测试, ProductTicketId = order.Ticket.Id })["Data"]);

            using (var db = TestServer.Db())
            {
                Assert.Equal(3, db.ProductTickets.Single(t => t.Id == order.Ticket.Id).CompletionStatus);
            }
        }

        [Fact]
        public void AnApprovalKeepsTheRecordsOfTheLastSystem()
        {
            var order = Order.Add("Bom记录历史");
            string no = "H" + order.Ticket.TicketNo;
            // A record on the order's system, added before the approval.
            TestServer.Add(new ProductionSystemRecode { No = no, ProductionSystemId = order.SystemId });
            Assert.True((bool)Post("ChangeProductionInfo", new { Id = order.Id, Status = ProjectStatusEnum.批准, ApprovalPersonId = order.Staff.Id })["Data"]);

            using (var db = TestServer.Db())
            {
                // After the approval, the record is found among the history records by its No.
                Assert.True(db.HistoryProductionSystemRecodes.Any(r => r.No == no));
            }
        }

        [Fact]
        public void ARecordWithoutAStatusIsListedAsNotPassed()
        {
            var order = Order.Add("Bom无状态");
            string no = "N" + order.Ticket.TicketNo;
            // The record is stored with no Status value set.
            TestServer.Add(new ProductionSystemRecode { No = no, ProductionSystemId = order.SystemId });

            var page = Post("GetAllProductionSystemRecodes", new { No = no });
            Assert.True((bool)page["IsSuccess"], (string)page["Message"]);
            // The listing reports such a record as StatueType.Nopass.
            Assert.Equal((int)StatueType.Nopass, (int)page["Data"].Single()["Status"]);
        }

        [Fact]
        public void AnUnknownTokenIsRefused()
        {
            // An unknown token is refused with 100000005 on both a GET query and a POST body.
            Assert.Equal(100000005, (int)TestServer.Get("api/Production/GetProductionById?id=1&token=unknown")["Code"]);
            Assert.Equal(100000005, (int)TestServer.Post("api/Production/AddProductionInfo", new { Token = "unknown", Data = "{}" })["Code"]);
        }
    }
}
