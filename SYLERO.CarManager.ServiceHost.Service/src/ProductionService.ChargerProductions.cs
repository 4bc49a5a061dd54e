/*
 * Builds the list of productions a staff member leads for one team type. It finds the teams where
 * that staff member is marked as charger, loads the lookup tables once, then for each team fetches
 * its production and converts it with ConverToProduction. Each converted production gets either
 * all of its systems or only the team's own system. The list is filled completely before the
 * database context is disposed.
 */
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 生产排期管理服务
    /// </summary>
    public partial class ProductionService: IProductionService
    {


        /// <summary>
        /// 获取负责人的生产计划
        /// </summary>
        public IEnumerable<Production> GetProductionsOfManufactureByCharger(int staffId, int type)
        {
            try
            {
                var result = new List<Production>();
                using (var db = new SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities())
                {
                    var TeamQuery = from m in db.TeamMenbers
                                    join t in db.ProjectTeams on m.ProjectTeamId equals t.Id
                                    select new { m.StaffId, t.Type, m.IsCharger, t.ProductionId, t.SystemId };

                    // Only rows with IsCharger == 1 count. A staff member who leads several
                    // matching teams gets one entry per team, so the same production can appear
                    // more than once.
                    var TeamList = TeamQuery.Where(p => p.StaffId == staffId && p.Type == type && p.IsCharger == 1).ToList();
                    // Whole tables are read into memory once and handed to ConverToProduction, so
                    // converting each production needs no further lookups.
                    var staffEntity = db.StaffInfoes.ToList();
                    var cusEntity = db.CustomerInfoes.ToList();
                    var proEntity = db.ProjectManagements.ToList();
                    var docEntity = db.DocmentInfoes.ToList();
                    var productDoc = db.ProductionDocments.ToList();

                    var historyProductQuery = db.HistoryProductions.ToList();

                    foreach (var team in TeamList)
                    {
                        var query = from p in db.ProductionInfoes
                                    join pro in db.ProjectManagements on p.ProjectId equals pro.Id
                                    select new { p, pro.Concludingdate };

                        // Deleted productions and those with Status below 2 are skipped; for
                        // example, a production with status 1 produces no entry.
                        var prod = query.FirstOrDefault(p => p.p.Id == team.ProductionId && p.p.IsDelete != 1 && p.p.Status >= 2);
                        if (prod == null) continue;
                        Production producModel = ConverToProduction(prod.p, staffEntity, cusEntity, proEntity, docEntity, productDoc, historyProductQuery);

                        // SystemId 0 marks a whole-vehicle team, which gets every system. Other
                        // teams get only their matching system, or no system if none matches.
                        if (team.SystemId == 0)//整车
                        {
                            foreach (var system in prod.p.ProductionSystems)
                            {
                                producModel.ProductionSystemInfos.Add(ConverToProductionSystemInfo(system));
                            }
                        }
                        else
                        {
                            var system = prod.p.ProductionSystems.FirstOrDefault(chn => chn.SystemId == team.SystemId);
                            if (system != null)
                                producModel.ProductionSystemInfos.Add(ConverToOnlyProductionSystemInfo(system));
                        }
                        result.Add(producModel);
                    }

                    return result;
                }

            }
            catch
            {
                // Rethrowing with a bare throw keeps the original stack trace; nothing is handled
                // here.
                throw;
            }
        }

    }
}
