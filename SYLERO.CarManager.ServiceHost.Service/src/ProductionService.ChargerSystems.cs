/*
 * Returns one page of production systems for which a staff member is marked as charger on a
 * project team of a given type, together with the total match count. A query joins production
 * systems to their system info, production and project, keeps only systems matching the
 * team-derived ids, and drops deleted or low-status productions. An optional keyword narrows it
 * further. It is then counted, ordered and paged, and each row's production is converted through
 * ConverToProduction using lookup lists loaded in full from the database.
 */
namespace SYLERO.CarManager.ServiceHost.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Transactions;

    using SYLERO.CarManager.ServiceHost.Entity;
    using SYLERO.CarManager.ServiceHost.IService;
    using SYLERO.CarManager.ServiceHost.Model;
    using SYLERO.CarManager.ServiceHost.Model.Enum;

    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// pageIndex is 1-based: pageIndex 3 with pageSize 10 skips 30 rows and takes up to 10,
        /// while totle receives the count of all matches before paging.
        /// </summary>
        public IEnumerable<ProductionBuffer> GetProductionSystemsByCharger(
            int pageIndex,
            int pageSize,
            int staffId,
            string keyword,
            int type,
            out int totle)
        {
            // Assigning the out parameter first satisfies the compiler on every path, so a failure
            // before counting leaves it at 0.
            totle = 0;
            try
            {
                // The context is disposed when this block ends, so every query built below must be
                // enumerated inside it; only the materialized result list leaves.
                using (var entity = new SYLEROCarManagerEntities())
                {
                    var result = new List<ProductionBuffer>();
                    // This stays a deferred query: the distinct SystemId values of teams of the
                    // requested type where the staff member has IsCharger equal to 1. It is
                    // composed into the later join instead of being run on its own.
                    var psIds = entity.ProjectTeams.Join(
                        entity.TeamMenbers,
                        pt => pt.Id,
                        t => t.ProjectTeamId,
                        (pt, t) => new { pt, t }).Where(
                            p => p.t.StaffId == staffId && p.t.IsCharger == 1 && p.pt.Type == type).Select(
                                p => p.pt.SystemId).Distinct();
                    // The chain carries the full production entity along for conversion and
                    // matches ProductionSystemId against the team ids. The final filter keeps rows
                    // whose IsDelete is not 1 and whose Status is at least 2.
                    var systems =
                        entity.ProductionSystems.Join(
                            entity.SystemInfoes,
                            ps => ps.SystemId,
                            s => s.Id,
                            (ps, s) => new { SystemName = s.Name, SystemNo = s.No, ProductionSystemId = ps.Id, ps.ProductionId }).Join(
                                entity.ProductionInfoes,
                                s => s.ProductionId,
                                p => p.Id,
                                (s, p) =>
                                new
                                    {
                                        s.SystemName,
                                        s.SystemNo,
                                        s.ProductionSystemId,
                                        p.ProjectId,
                                        IsDelete = p.IsDelete,
                                        ProductionName = p.Name,
                                        ProductionNo = p.No,
                                        productionId = p.Id,
                                        Production = p,
                                        Status = p.Status
                                    }).Join(
                                        entity.ProjectManagements,
                                        ps => ps.ProjectId,
                                        pro => pro.Id,
                                        (ps, pro) => new
                                                         {
                                                             ps.SystemName,
                                                             ps.SystemNo,
                                                             ps.productionId,
                                                             ps.ProductionSystemId,
                                                             ps.ProjectId,
                                                             ps.ProductionName,
                                                             ps.ProductionNo,
                                                             pro.ProjectName,
                                                             pro.ProjectNo,
                                                             ps.Production,
                                                             ps.Status,
                                                             ps.IsDelete
                                                         }).Join(
                                                             psIds,
                                                             p => p.ProductionSystemId,
                                                             t => t,
                                                             (p, t) => new
                                                                           {
                                                                               p.SystemName,
                                                                               p.SystemNo,
                                                                               p.productionId,
                                                                               p.ProductionSystemId,
                                                                               p.ProjectId,
                                                                               p.ProductionName,
                                                                               p.ProductionNo,
                                                                               p.ProjectName,
                                                                               p.ProjectNo,
                                                                               p.Production,
                                                                               p.Status,
                                                                               p.IsDelete
                                                                           }).Where(p => p.IsDelete != 1 && p.Status >= 2);

                    // These six tables are read completely on each call and handed to
                    // ConverToProduction, so related data for every row is resolved in memory
                    // rather than by further queries.
                    var staffs = entity.StaffInfoes.ToList();
                    var customers = entity.CustomerInfoes.ToList();
                    var projects = entity.ProjectManagements.ToList();
                    var docments = entity.DocmentInfoes.ToList();
                    var productionDocments = entity.ProductionDocments.ToList();
                    var prohistory = entity.HistoryProductions.ToList();

                    // With a null or empty keyword no filter is added. Otherwise a row matches if
                    // the keyword is a substring of any of the six name or number fields. The
                    // filter is added before counting, so totle reflects it.
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        systems = systems.Where(
                            s =>
                            s.ProductionName.Contains(keyword) || s.SystemName.Contains(keyword)
                            || s.ProductionNo.Contains(keyword) || s.SystemNo.Contains(keyword)
                            || s.ProjectName.Contains(keyword) || s.ProjectNo.Contains(keyword));
                    }

                    // Runs one count query over the filtered but unpaged set.
                    totle = systems.Count();

                    // Skip in LINQ to Entities needs an ordered query, so ordering by production
                    // id descending comes first and puts the highest ids on page one.
                    systems =
                        systems.OrderByDescending(s => s.productionId).Skip((pageIndex - 1) * pageSize).Take(pageSize);

                    // Enumerating here executes the paged query while the context is still open.
                    foreach (var product in systems)
                    {
                        // Receives the tracked production entity plus the preloaded lists; the
                        // related data is taken from those lists.
                        var production = this.ConverToProduction(
                            product.Production,
                            staffs,
                            customers,
                            projects,
                            docments,
                            productionDocments,
                            prohistory);
                        // A null ProjectId becomes 0 and a null Status becomes -1 before the enum
                        // cast. A Status of 3, for example, becomes (ProjectStatusEnum)3 whether
                        // or not that value is a named member.
                        result.Add(
                            new ProductionBuffer
                                {
                                    ProjectID = product.ProjectId ?? 0,
                                    ProjectName = product.ProjectName,
                                    ProductID = product.productionId,
                                    ProductName = product.ProductionName,
                                    ProductNo = product.ProductionNo,
                                    SystemID = product.ProductionSystemId,
                                    SystemName = product.SystemName,
                                    Production = production,
                                    SystemNo = product.SystemNo,
                                    Status = (ProjectStatusEnum)(product.Status ?? -1)
                                });
                    }

                    // The list is already filled, so the caller can use it after the context is
                    // disposed.
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and then rethrown with its original
                // stack trace, so callers still see the failure.
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
