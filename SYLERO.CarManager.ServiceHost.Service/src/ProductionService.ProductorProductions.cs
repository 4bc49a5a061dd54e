/*
 * Gathers the productions behind each production system that has a task charged to the given staff
 * member, and attaches those systems to each production. Distinct system ids come from
 * ProductionTasks, and each system is looked up in turn. A system's production is fetched only if
 * it is not marked deleted. Productions are collected in a list, so a production reached through
 * several systems appears once. Lookup tables are loaded in full up front and passed to
 * ConverToProduction.
 */
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using System.Transactions;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IService.IProductionService
    {


        #region 根据化验ID获取化验生产系统及设备

        public IEnumerable<Production> GetProductionDevicesOfProductor(int staffId)
        {
            try
            {
                List<Production> lstProductions = new List<Production>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Distinct makes a system with several tasks for this charger get processed
                    // once. The query runs only when the loop enumerates it, while the context is
                    // still open.
                    var systems = db.ProductionTasks.Where(d => d.ChargerId == staffId).Select(d => d.ProductionSystemId).Distinct();
                    // Whole tables are loaded once, so ConverToProduction resolves related data in
                    // memory instead of querying per production.
                    var dbstall = db.StaffInfoes.ToList();
                    var dbcus = db.CustomerInfoes.ToList();
                    var dbpom = db.ProjectManagements.ToList();
                    var dbdoc = db.DocmentInfoes.ToList();
                    var dbdocPro = db.ProductionDocments.ToList();
                    var dbhispro = db.HistoryProductions.ToList();


                    foreach (var systemid in systems)
                    {
                        var dbsysttem = db.ProductionSystems.FirstOrDefault(s => s.Id == systemid);
                        if (dbsysttem != null)
                        {
                            // The left join keeps a production whose project is missing. An
                            // IsDelete value of 1 excludes the production, and the system is
                            // skipped.
                            var dbproduction = (from p in db.ProductionInfoes
                                                join pro in db.ProjectManagements on p.ProjectId equals pro.Id
                                                into tmp
                                                from t in tmp.DefaultIfEmpty()
                                                select new { p, t.Concludingdate }).FirstOrDefault(p => p.p.Id == dbsysttem.ProductionId && p.p.IsDelete != 1);
                            if (dbproduction != null && dbproduction.p != null)
                            {
                                var systemInof = ConverToOnlyProductionSystemInfo(dbsysttem);
                                // Reuses an entry already added through another system. For
                                // example, if systems 5 and 7 both point to production 3, the
                                // result is one Production holding two system infos.
                                var production = lstProductions.Find(p => p.Id == dbproduction.p.Id);
                                if (production == null)
                                {
                                    production = ConverToProduction(dbproduction.p, dbstall, dbcus, dbpom, dbdoc, dbdocPro, dbhispro);
                                    production.ProductionSystemInfos.Add(systemInof);
                                    lstProductions.Add(production);
                                }
                                else
                                {
                                    production.ProductionSystemInfos.Add(systemInof);
                                }
                            }
                        }
                    }

                    return lstProductions;
                }
            }
            catch
            {
                throw;
            }
        } 
        #endregion
    }
}
