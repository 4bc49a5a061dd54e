/*
 * Builds paged lists for production screens, reading through a SYLEROCarManagerEntities context
 * that each method opens and disposes itself. The first method finds the project teams a staff
 * member leads, keeps the productions whose project has a conclusion date, converts each to a
 * Production and attaches either all of its systems or just the one the team covers. The other two
 * convert production systems to ProductionSystemInfo, filter them in memory by a keyword across
 * several name fields, count the matches and return one page.
 */
#pragma warning disable 1591

namespace SYLERO.CarManager.ServiceHost.Service
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using SYLERO.CarManager.ServiceHost.IService;
    using SYLERO.CarManager.ServiceHost.Model;
    using SYLERO.CarManager.ServiceHost.Entity;
    using System.Transactions;

    /// <summary>
    /// 生产服务
    /// </summary>
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// Returns one page of concluded productions led by the given staff member in teams of the
        /// given type; totle receives the count before paging.
        /// </summary>
        public IEnumerable<Production> GetHistoryProductionsOfManufactureByCharger(int pageIndex, int pageSize, int staffId, int type, out int totle)
        {
            try
            {
                List<Production> listProduction = new List<Production>();
                using (SYLEROCarManagerEntities ent = new SYLEROCarManagerEntities())
                {
                    // One row per team membership where the staff member is charger, so a
                    // production led through two teams of this type yields two entries in the
                    // result.
                    var lab = from m in ent.TeamMenbers
                              join t in ent.ProjectTeams on m.ProjectTeamId equals t.Id
                              where m.StaffId == staffId && m.IsCharger == 1 && t.Type == type
                              select new { m.StaffId, t.Type, m.IsCharger, t.ProductionId, t.SystemId };
                    // These tables are loaded whole into memory once, before the loop, and handed
                    // to ConverToProduction as lookup lists, so the loop does not query them again
                    // for each team.
                    List<StaffInfo> staffinfos = ent.StaffInfoes.ToList();
                    List<CustomerInfo> customerinfos = ent.CustomerInfoes.ToList();
                    List<ProjectManagement> pros = ent.ProjectManagements.ToList();
                    List<DocmentInfo> Documents = ent.DocmentInfoes.ToList();
                    List<ProductionDocment> Pds = ent.ProductionDocments.ToList();
                    List<HistoryProduction> listhp = ent.HistoryProductions.ToList();
                    foreach (var t in lab)
                    {
                        // Runs one database query per team row. It joins the production to its
                        // project and drops projects whose Concludingdate is null or equals
                        // 1900-01-01.
                        var pro = (from p in ent.ProductionInfoes
                                   join pro1 in ent.ProjectManagements on p.ProjectId equals pro1.Id
                                   select new { p, pro1.Concludingdate })
                                     .FirstOrDefault(p => p.p.Id == t.ProductionId && (p.Concludingdate != new DateTime(1900, 1, 1) && p.Concludingdate != null));
                        if (pro != null)
                        {
                            Production p = ConverToProduction(pro.p, staffinfos, customerinfos, pros, Documents, Pds, listhp);
                            // A SystemId of 0 attaches every system of the production; any other
                            // value attaches only the system with that Id.
                            if (t.SystemId == 0)
                            {
                                foreach (ProductionSystem PSI in pro.p.ProductionSystems)
                                {
                                    p.ProductionSystemInfos.Add(ConverToProductionSystemInfo(PSI));
                                }
                            }
                            else
                            {
                                var psi1 = pro.p.ProductionSystems.FirstOrDefault(m => m.Id == t.SystemId);
                                p.ProductionSystemInfos.Add(ConverToProductionSystemInfo(psi1));
                            }
                            listProduction.Add(p);
                        }
                    }
                    // Counted before paging, so totle is the total number of matches, not the size
                    // of the page.
                    totle = listProduction.Count();
                }
                // Pages are 1-based. For example, pageIndex 3 and pageSize 10 skip 20 items and
                // take items 21 to 30. A pageIndex of 0 gives a negative skip, which LINQ treats
                // as skipping nothing.
                return listProduction.OrderBy(p => p.ProjectId).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 完工列表页
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyword"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<ProductionSystemInfo> GetProductionSystemInfosOfCompleted(int pageIndex, int pageSize, string keyword, out int totle)
        {
            try
            {
                List<ProductionSystemInfo> listProduction = new List<ProductionSystemInfo>();
                using (SYLEROCarManagerEntities ent = new SYLEROCarManagerEntities())
                {
                    // Systems with ProductStatus of 2 or more. The query runs when the foreach
                    // enumerates it, while the context is still open.
                    var systems = ent.ProductionSystems.Where(p => p.ProductStatus >= 2);

                    List<StaffInfo> staffinfos = ent.StaffInfoes.ToList();
                    List<ProductionDocment> Pds = ent.ProductionDocments.ToList();
                    foreach (var system in systems)
                    {
                        listProduction.Add(ConverToProductionSystemInfo(system));
                    }
                    // Filtering happens after conversion, so it matches the converted display
                    // names rather than database columns. An empty keyword passes any row whose
                    // first tested name is non-null, because Contains with an empty string is
                    // always true.
                    listProduction = listProduction.Where(p =>
                                    p.AssembleChargerName.Contains(keyword) ||
                                    p.No.Contains(keyword) ||
                                    p.ProductChargerName.Contains(keyword) ||
                                    p.SystemName.Contains(keyword) ||
                                    p.DefinePersonName.Contains(keyword) ||
                                    p.FactoryName.Contains(keyword) ||
                                    p.No.Contains(keyword) ||
                                    p.TypeName.Contains(keyword)
                                    ).ToList();
                    totle = listProduction.Count();
                   
                }
                // Newest Id first, with the same 1-based paging as above. The list is already in
                // memory, so enumerating the result after the context is disposed does not touch
                // the database.
                return
                 listProduction
                 .OrderByDescending(p => p.Id)
                 .Skip(pageSize * (pageIndex - 1)).Take(pageSize);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 在装列表页
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyword"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<ProductionSystemInfo> GetProductionSystemInfosOfBeingInstall(int pageIndex, int pageSize, string keyword, out int totle)
        {
            try
            {
                List<ProductionSystemInfo> listProduction = new List<ProductionSystemInfo>();
                using (SYLEROCarManagerEntities ent = new SYLEROCarManagerEntities())
                {
                    List<StaffInfo> staffinfos = ent.StaffInfoes.ToList();
                    List<ProductionDocment> Pds = ent.ProductionDocments.ToList();

                    //记录未关联至生产任务的系统信息
                    var psRecodes = from r in ent.ProductionSystemRecodes
                                    join s in ent.ProductionSystems on r.ProductionSystemId equals s.Id
                                    where s.ProductStatus >= 4 && r.IsUsed != 1
                                    select new { r, s };
                    // Yields one entry per unused record, so a system with several unused records
                    // appears several times, each sharing the system's Id.
                    foreach (var psRecode in psRecodes)
                    {
                        var productionSystemInfo = ConverToProductionSystemInfo(psRecode.s);
                        // Replaces the converted No with the record's own number, so the keyword
                        // filter and the caller both see the record number.
                        productionSystemInfo.No = psRecode.r.No;
                        listProduction.Add(productionSystemInfo);
                    }

                    listProduction = listProduction.Where(p =>
                                    p.AssembleChargerName.Contains(keyword) ||
                                    p.No.Contains(keyword) ||
                                    p.ProductChargerName.Contains(keyword) ||
                                    p.SystemName.Contains(keyword) ||
                                    p.DefinePersonName.Contains(keyword) ||
                                    p.FactoryName.Contains(keyword) ||
                                    p.No.Contains(keyword) ||
                                    p.TypeName.Contains(keyword)
                                    ).ToList();
                    // Counts the filtered records before paging and hands the total back through
                    // totle.
                    totle = listProduction.Count();

                }
                // Ordered by the system Id, so entries from the same system stay next to each
                // other. Paging is the same 1-based scheme as in the other two methods.
                return
                 listProduction
                 .OrderByDescending(p => p.Id)
                 .Skip(pageSize * (pageIndex - 1)).Take(pageSize);
            }
            catch
            {
                throw;
            }
        }
    }
}
