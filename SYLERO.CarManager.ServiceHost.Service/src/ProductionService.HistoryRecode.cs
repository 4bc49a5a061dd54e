using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Data.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {

        public ProductionService()
        {
        }

#if false // another version: ProductionService.cs holds AddProduction(Production), the copy that is built
        /// <summary>
        /// Saves a production and its whole bill of materials, calling SaveChanges after each
        /// insert so that each child row can take the database key of the parent saved just before
        /// it.
        /// </summary>
        public int AddProduction(Production model)
        {

            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            using (DbContextTransaction tran = db.Database.BeginTransaction())
            {
                int result = 0;

                ProductionInfo production = db.Productions.Add(new ProductionInfo()
                {
                    Code = model.Code,
                    CreateDate = model.CreateDate,
                    HairCheckDate = model.HairCheckDate,
                    Price = model.Price,
                    ProjectId = model.ProjectId,
                    Remark = model.Remark,
                });

                result = db.SaveChanges();

                model.BOM.ForEach(s =>
                {
                    // The parent key is set on the model before conversion so the converted entity
                    // carries it.
                    s.ProductionId = production.Id;
                    ProductionSystem system = db.ProductionSystems.Add(ConverToProductionSystem(s));

                    result = db.SaveChanges();

                    // The system just saved gets its key from SaveChanges, and its key
                    // is given to the serial records and internal types below.

                    s.ProductionSystemRecodes.ForEach(r =>
                    {
                        r.ProductionSystemId = system.Id;
                        db.ProductionSystemRecodes.Add(new ProductionSystemRecode()
                        {
                            Id = r.Id,
                            IsScrap = r.IsScrap,
                            No = r.No,
                            ProductionSystemId = system.Id,
                        });

                        result = db.SaveChanges();
                    });

                    s.ProductionSystemInerTypeInfos.ForEach(t =>
                    {
                        t.ProductionId = production.Id;
                        t.ProductionSystemId = system.Id;
                        ProductSystemInerType inertype = db.ProductSystemInerTypes.Add(ConverToProductionSystemInerType(t));

                        result = db.SaveChanges();

                        // The internal type just saved gets its key from SaveChanges,
                        // and its key is given to the devices, software, documents and tasks
                        // below.

                        t.ProductionDeviceInfos.ForEach(d =>
                        {
                            d.InnerTypeId = inertype.Id;
                            d.ProductSystemId = system.Id;
                            ProductionDevice device = db.ProductionDevices.Add(ConverToProductionDevice(d));
                            // Sub-parts are added only when saving the parent device wrote at
                            // least one row, so they are never saved without a parent key.
                            if (db.SaveChanges() > 0)
                            {
                                // The key of the parent device just inserted is taken,
                                // and each sub-part points at it through ParentId.
                                int id = device.Id;
                                d.子件集.ForEach(cd =>
                                {
                                    cd.ParentId = id;
                                    // Sub-parts take the parent's internal type, staff and system,
                                    // so a whole device tree sits under one system.
                                    cd.InnerTypeId = d.InnerTypeId;
                                    cd.StaffId = d.StaffId;
                                    cd.ProductSystemId = d.ProductSystemId;
                                    ProductionDevice pdr = ConverToProductionDevice(cd);
                                    // The key is reset so the database assigns a new one to each
                                    // sub-part instead of keeping the id from the incoming model.
                                    pdr.Id = 0;
                                    db.ProductionDevices.Add(pdr);
                                });
                                result = db.SaveChanges();
                            }
                        });

                        t.ProductionSoftWareInfos.ForEach(p =>
                        {
                            p.InerTypeId = inertype.Id;
                            db.ProductionSoftWares.Add(ConverToProductionSoftWare(p));

                            result = db.SaveChanges();
                        });

                        t.ProductionDocments.ForEach(doc =>
                        {
                            doc.InerTypeId = inertype.Id;
                            doc.ProductionId = production.Id;
                            db.ProductionDocments.Add(ConverToProductionDocment(doc));

                            result = db.SaveChanges();
                        });

                        t.ProductionTasks.ForEach(task =>
                        {
                            task.InerTypeId = inertype.Id;
                            task.ProductionSystemId = system.Id;
                            //解决datetime最小值不能传回web服务器的问题
                            task.AssignTime = (task.AssignTime == DateTime.MinValue) ? new DateTime(1900, 1, 1) : task.AssignTime;
                            task.StartTime = (task.StartTime == DateTime.MinValue) ? new DateTime(1900, 1, 1) : task.StartTime;
                            task.EndTime = (task.EndTime == DateTime.MinValue) ? new DateTime(1900, 1, 1) : task.EndTime;
                            task.PlanStartTime = (task.PlanStartTime == DateTime.MinValue) ? new DateTime(1900, 1, 1) : task.PlanStartTime;
                            task.PlanEndTime = (task.PlanEndTime == DateTime.MinValue) ? new DateTime(1900, 1, 1) : task.PlanEndTime;
                            // The task model is added as it is, without conversion, so the date
                            // defaults above are what gets stored.
                            db.ProductionTasks.Add(task);

                            result = db.SaveChanges();
                        });

                        // A system whose internal type has no tasks is marked 完成 on the incoming
                        // model only after its row has been added.
                        if (!t.ProductionTasks.Any())
                        {
                            s.ProductStatus = ProductStatusEnum.完成;
                        }
                    });
                });

                // This is the row count of the last SaveChanges only, not a total. With an empty
                // BOM it is the count from the production insert.
                tran.Commit();
                return result;
            }
        }

#endif
        /// <summary>
        /// Turns an archived serial record into a response and adds the project name and number and
        /// the person in charge from their own tables.
        /// </summary>
        private ResProductionSystemRecode ConverToResProductionSystemRecode(HistoryProductionSystemRecode model)
        {
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                ProjectManagement projmanagement = db.ProjectManagements.FirstOrDefault(p => p.Id == model.ProjectId);

                // A null ChargerId is looked up as 0, and when no staff row matches, the name
                // becomes an empty string.
                StaffInfo charge = db.StaffInfoes.FirstOrDefault(s => s.Id ==(model.ChargerId ?? 0));

                // Null numbers become 0 and null dates become DateTime.MinValue, except Status,
                // which becomes -1 before the cast to StatueType.
                return new ResProductionSystemRecode()
                {
                    Id=model.Id,
                    ProductionSystemId = model.ProductionSystemId ?? 0,
                    ProductionName = model.SystemName,
                    ProductionSystemNo = model.SystemNo,
                    No = model.No,
                    IsScrap = model.IsScrap ?? 0,
                    IsDelete = model.IsDelete ?? 0,
                    IsUsed = model.IsUsed ?? 0,
                    ProductionSystemRecodeId = model.ProductionSystemRecodeId ?? 0,
                    SystemName = model.SystemName,
                    SystemNo = model.SystemNo,
                    SystemModel = model.SystemModel,
                    ProjectId = model.ProjectId ?? 0,
                    ProjectName = projmanagement == null ? "" : projmanagement.ProjectName,
                    ProjectNo = projmanagement == null ? "" : projmanagement.ProjectNo,
                    CheckDate = model.CheckDate ?? DateTime.MinValue,
                    ChargerId = new List<int>() { model.ChargerId ?? 0 },
                    ChargerName = new List<string>() { charge == null ? "" : charge.Name },
                    InerCheckDate = model.InerCheckDate ?? DateTime.MinValue,
                    Status = (StatueType)(model.Status ?? -1),
                    Remark = model.Remark,
                    SelftState=(int?) model.State??0,
                    DeliverDate = model.DeliverDate ?? DateTime.MinValue,
                };
            }
        }
    }
}
