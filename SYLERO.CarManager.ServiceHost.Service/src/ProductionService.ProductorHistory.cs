/*
 * Builds one page of productions whose production systems have tasks charged to the given staff
 * member, trimming each system to the inner types and devices tied to that person. It reads the
 * staff member's tasks, loads the lookup tables once and checks each distinct system's production
 * against its project's concluding date. It then converts and filters the system and groups the
 * systems into one production per ProjectId. Paging runs only after every production is built, so
 * the out count covers all of them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// pageIndex is 1-based, and totle receives the number of grouped productions before
        /// paging.
        /// </summary>
        public IEnumerable<Model.Production> GetHistoryProductionDevicesOfProductor(int pageIndex, int pageSize,int staffId, out int totle)
        {
            try
            {
                var productions = new List<Model.Production>();
                using (var dbmodel=new Entity.SYLEROCarManagerEntities())
                {
                    // Tasks are matched by ChargerId, and their system ids and inner-type ids are
                    // reduced to distinct values used as filters below.
                    var products = dbmodel.ProductionTasks.Where(d => d.ChargerId == staffId);
                    var productsys = products.Select(d => d.ProductionSystemId).Distinct();
                    var productinners = products.Select(d=>d.InerTypeId).Distinct();
                    // Whole tables are read into memory once and handed to ConverToProduction, so
                    // building each production does not query them again.
                    var allstaff = dbmodel.StaffInfoes.ToList();
                    var allcustomer = dbmodel.CustomerInfoes.ToList();
                    var allproject = dbmodel.ProjectManagements.ToList();
                    var allDocmentInfo = dbmodel.DocmentInfoes.ToList();
                    var allProductDocment = dbmodel.ProductionDocments.ToList();
                    var allHistorys = dbmodel.HistoryProductions.ToList();

                    foreach (var systemid in productsys)
                    {
                        var dbsysttem = dbmodel.ProductionSystems.FirstOrDefault(s => s.Id == systemid);
                        if (dbsysttem != null)
                        {
                            // Joins the system's production to its project and keeps it only when
                            // the concluding date is not 1900-01-01 or is null; otherwise the
                            // system is skipped.
                            var dbproduction =
                                dbmodel.ProductionInfoes.Join(dbmodel.ProjectManagements, p => p.ProjectId,
                                        pro => pro.Id,
                                        (p, pro) => new {p, pro.Concludingdate})
                                    .FirstOrDefault(p => p.p.Id == dbsysttem.ProductionId
                                        && (p.Concludingdate != new DateTime(1900,1,1) || p.Concludingdate == null));
                            if (dbproduction != null && dbproduction.p != null)
                            {
                                var productionsystem = ConverToProductionSystemInfo(dbsysttem);
                                var pimodels = new List<ProductionSystemInerTypeInfo>();
                                foreach (var pInerTypeInfo in productionsystem.ProductionSystemInerTypeInfos)
                                {
                                    // An inner type is kept only if one of the staff member's
                                    // tasks names it; a kept type with no matching devices stays
                                    // in the list with an empty device list.
                                    if (productinners.Contains(pInerTypeInfo.Id))
                                    {
                                        var plsit = new List<ProductionDeviceInfo>();
                                        foreach (var productionDeviceInfo in pInerTypeInfo.ProductionDeviceInfos)
                                        {
                                            if (productionDeviceInfo.StaffId == staffId)
                                            {
                                                plsit.Add(productionDeviceInfo);
                                            }
                                        }

                                        // Replaces the converted device list in place, so the
                                        // system keeps only this staff member's devices.
                                        pInerTypeInfo.ProductionDeviceInfos = plsit;
                                        pimodels.Add(pInerTypeInfo);
                                    }
                                }

                                productionsystem.ProductionSystemInerTypeInfos = pimodels;

                                // Systems sharing a ProjectId are merged: the first creates the
                                // production and later ones are appended to its system list.
                                var production = productions.Find(p =>p.ProjectId== dbproduction.p.ProjectId);
                                if (production == null)
                                {
                                    production = ConverToProduction(dbproduction.p,allstaff, allcustomer, allproject, allDocmentInfo, allProductDocment, allHistorys);
                                    production.ProductionSystemInfos.Add(productionsystem);
                                    productions.Add(production);
                                }
                                else
                                {
                                    production.ProductionSystemInfos.Add(productionsystem);
                                }
                            }
                        }
                    }

                    totle = productions.Count();
                    // Ordering by ProjectId keeps pages consistent; for example, pageIndex 3 with
                    // pageSize 5 skips 10 productions and returns up to the next 5.
                    return
                        productions.OrderBy(p => p.ProjectId)
                            .Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                }
            }
            catch
            {
                // A bare throw rethrows the exception with its stack trace unchanged.
                throw;
            }
        }
    }
}
