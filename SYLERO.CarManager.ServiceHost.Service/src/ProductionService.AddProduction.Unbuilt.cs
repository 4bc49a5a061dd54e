/*
 * Saves a production's systems with their record entries, then its software, devices, documents
 * and tasks, all through one database context. Each system is matched by Id and either added or
 * updated in place. It is then saved at once, so a new system's generated Id can be written back
 * onto the incoming object and onto its new record entries. Those new entries are queued after
 * that save, so the next save writes them; for the last system that is the counted save near the
 * end. The other collections are only inserted, each in its own save, in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Common;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// Returns the row count of the save that follows the systems loop. It also writes stored
        /// Ids back into query.ProductionSystems, so the caller's object is changed as well.
        /// </summary>
        public int AddProduction(ProductionInfo query)
        {
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                List<ProductionSystemRecode> allproductionSystemRecodes = new List<ProductionSystemRecode>();
                IQueryable<ProductionSystem> productSystems = db.ProductionSystems;
                List<ProductSystemInerType> allsystemInerTypes = new List<ProductSystemInerType>();
                List<ProductionDevice> alldbproductionDevices = new List<ProductionDevice>();
                List<ProductionDevice> allproductionDevices = new List<ProductionDevice>();
                int result = 0;
                List<ProductionSoftWare> alldbproductionsoftWares = new List<ProductionSoftWare>();
                List<ProductionSoftWare> allproductionsoftWares = new List<ProductionSoftWare>();
                List<ProductionDocment> alldbproductiondocs = new List<ProductionDocment>();
                List<ProductionDocment> allproductiondocs = new List<ProductionDocment>();
                List<ProductionTask> alldbproductiontasks = new List<ProductionTask>();
                List<ProductionTask> allproductiontasks = new List<ProductionTask>();
                List<ProductSystemInerType> allmodelTypes = new List<ProductSystemInerType>();
                query.ProductionSystems.ForEach(p => {
                    p.ProductionSystemRecodes.ForEach(pr => {
                        pr.ProductionSystemId = p.Id;
                        allproductionSystemRecodes.Add(ConverToProductionSystemRecode(pr));
                    });
                    List<ProductionSystemRecode> systemRecodes = new List<ProductionSystemRecode>();
                    // Each record is looked up by Id with its own query. A match is a tracked
                    // entity, so its new values go out with the save below. No match gives a new
                    // entity, which is held back until the system has a stored Id.
                    p.ProductionSystemRecodes.ForEach(pr => {
                        var presult = db.ProductionSystemRecodes.FirstOrDefault(r => r.Id == pr.Id);
                        if (presult == null)
                        {
                            // For a new system, p.Id here is not yet the stored Id; it is
                            // overwritten after the save.
                            pr.ProductionSystemId = p.Id;
                            systemRecodes.Add(ConverToProductionSystemRecode(pr));
                        }
                        else
                        {
                            presult.IsScrap = pr.IsScrap;
                            presult.No = pr.No;
                            presult.ProductionSystemId = p.Id;
                        }

                    });
                    // productSystems is the DbSet used as a query, so this lookup goes to the
                    // database and also finds systems saved in earlier passes.
                    ProductionSystem modifySystem = productSystems.FirstOrDefault(s => s.Id == p.Id);
                    ProductionSystem newSystem = null;
                    // This is set before the branch so that a new system is converted from p with
                    // the production's Id. The update branch does not copy ProductionId.
                    p.ProductionId = query.Id;

                    if (modifySystem == null)
                    {
                        newSystem = ConverToProductionSystem(p);
                        db.ProductionSystems.Add(newSystem);
                    }
                    else
                    {
                        modifySystem.DefinePersonId = p.DefinePersonId;
                        modifySystem.DefinePersonName = p.DefinePersonName;
                        modifySystem.FactoryId = p.FactoryId;
                        modifySystem.FactoryName = p.FactoryName;
                        modifySystem.No = p.No;
                        modifySystem.SystemId = p.SystemId;
                        modifySystem.SystemName = p.SystemName;
                        modifySystem.SystemNo = p.SystemNo;
                        modifySystem.TypeId = p.TypeId;
                        modifySystem.TypeName = p.TypeName;
                        modifySystem.Number = p.Number;
                    }
                    // Saving inside the loop is what makes a generated Id exist before the lookup
                    // below. Changes to existing record entries for this system go out in the same
                    // save; new ones are added below once the system's Id is known.
                    db.SaveChanges();
                    // Each system is saved just above so the store can assign its Id. A new system
                    // reads that Id from the entity that was added for it; an existing system keeps
                    // the Id it was matched on.
                    p.Id = modifySystem == null ? newSystem.Id : modifySystem.Id;
                    systemRecodes.ForEach(r => r.ProductionSystemId = p.Id);
                    // These are only queued here. The next pass's save writes them, or the counted
                    // save does after the last system. With systems A then B, A's new records go
                    // out with B's save, and only B's are counted in the result.
                    db.ProductionSystemRecodes.AddRange(systemRecodes);
                    p.ProductionSystemInerTypeInfos.ForEach(t => allmodelTypes.Add(ConverToProductionSystemInerType(t)));
                });
                query.ProductionSystems.ForEach(s => s.ProductionSystemInerTypeInfos.ForEach(t => allmodelTypes.Add(ConverToProductionSystemInerType(t))));
                // Software, documents, tasks and devices are converted here but added only after
                // the counted save, so they never change the result.
                query.ProductionSoftwares.ForEach(s => allproductionsoftWares.Add(ConverToProductionSoftWare(s)));
                query.ProductionDocments.ForEach(d => allproductiondocs.Add(ConverToProductionDocment(d)));
                query.ProductionTasks.ForEach(t => allproductiontasks.Add(ConverToProductionTask(t)));
                query.ProductionDevices.ForEach(d => allproductionDevices.Add(ConverToProductionDevice(d)));
                try
                {
                    // The result is only the row count of this save; the saves for software,
                    // devices, documents and tasks below are not counted. If any save throws, the
                    // exception is passed on to the caller.
                    result = db.SaveChanges();

                    // Each set is saved on its own, in the order software, devices, documents,
                    // tasks. If one save throws, nothing here undoes the saves before it.
                    db.ProductionSoftWares.AddRange(allproductionsoftWares);
                    db.SaveChanges();

                    db.ProductionDevices.AddRange(allproductionDevices);
                    db.SaveChanges();

                    db.ProductionDocments.AddRange(allproductiondocs);
                    db.SaveChanges();

                    db.ProductionTasks.AddRange(allproductiontasks);
                    db.SaveChanges();

                }
                catch (Exception ex)
                {
                    throw;


                }


                return result;
            }
        }
    }
}
