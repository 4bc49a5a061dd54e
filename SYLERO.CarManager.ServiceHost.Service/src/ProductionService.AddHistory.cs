/*
 * Copies a production and its whole subtree into parallel history tables, and converts between the
 * service's Info models and the database entities. AddHistoryProduction walks the production
 * top-down inside one TransactionScope. It writes the history production row first, then its
 * platforms. Then, for each system, it writes the system's record rows and inner types, and for
 * each inner type its devices, documents, tasks and software. Each level is saved before its
 * children so its generated history Id can be written into their foreign keys. The ConverTo
 * helpers build new objects from their input's fields and normalise default dates, nulls and
 * enums; the caller sets the history keys afterwards. SingeProductor separately updates the three
 * staff ids on one system record row.
 */
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// Looks up the record row by model.Id in a fresh context and overwrites only ProductorId,
        /// DebugerId and CheckerId; other fields of model are ignored. Returns false when no row
        /// has that Id, and also when SaveChanges reports that no rows were written.
        /// </summary>
        public bool SingeProductor(ResProductionSystemRecode model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // FirstOrDefault yields null instead of throwing when nothing matches, and the
                    // next line turns that case into false.
                    ProductionSystemRecode m = db.ProductionSystemRecodes.FirstOrDefault(ps => ps.Id == model.Id);
                    if (m == null) return false;
                    m.ProductorId = model.ProductorId;
                    m.DebugerId = model.DebugerId;
                    m.CheckerId = model.CheckerId;
                   return db.SaveChanges() > 0;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the history snapshot of one production. The ProductionPlatforms and
        /// ProductionSystems collections of model, each system's ProductSystemInerTypes and each
        /// inner type's ProductionDevices are iterated directly, so they must be reachable. Record
        /// rows, documents, tasks and software are instead queried from the database by the live
        /// system or inner-type Id. The result reflects only the last SaveChanges, because every
        /// save overwrites ret.
        /// </summary>
        private bool AddHistoryProduction(ProductionInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // All saves below run inside this scope. Complete is reached only after the
                    // last save, so an exception anywhere leaves the scope uncompleted, and
                    // disposing it rolls the work back instead of leaving a partial history.
                    using (TransactionScope transaction = new TransactionScope())

                    {
                        //历史产品信息表
                        HistoryProduction hP = db.HistoryProductions.Add(ConverToHistoryProduction(model));
                        
                        // Saved at once so hP.Id holds the stored key before any child row is
                        // built; the children below copy it as their ProductionId.
                        int ret = db.SaveChanges();

                         //历史产品平台
                         foreach (ProductionPlatform modelPlatform in model.ProductionPlatforms)
                         {
                              var plats = ConverToHistoryProductionPlatform(modelPlatform);
                              // The converter copied the live ProductionId; it is replaced here so
                              // the history platform belongs to the history production and not the
                              // live one.
                              plats.ProductionId = hP.Id;
                              db.HistoryProductionPlatforms.Add(plats);
                              ret = db.SaveChanges();
                         }

                            //历史产品系统
                            foreach (ProductionSystem productionSystem in model.ProductionSystems)
                            {
                                //历史系统Model
                                var phs = ConverToHistoryProductionSystem(productionSystem);
                                phs.ProductionId = hP.Id;
                                // Keeps the back-link to the live system, whose Id the record-row
                                // query below also uses; the converter already sets the same
                                // value.
                                phs.ProductionSystemId = productionSystem.Id;
                                db.HistoryProductionSystems.Add(phs);
                                // Saved before the nested loops because phs.Id becomes the parent
                                // key of the record rows, inner types and devices.
                                ret = db.SaveChanges();

                            //历史系统记录单
                            foreach (ProductionSystemRecode r in db.ProductionSystemRecodes.Where(r => r.ProductionSystemId == productionSystem.Id))
                                 {
                                      // Each record row is saved as soon as it is added.
                                      var rs = ConverToHistoryProductionSystemRecode(r);
                                      // Re-parented to the history system: ProductionSystemId here
                                      // holds phs.Id, not the live productionSystem.Id used in the
                                      // query above.
                                      rs.ProductionSystemId = phs.Id;
                                      db.HistoryProductionSystemRecodes.Add(rs);
                                      ret = db.SaveChanges();
                                 }


                            //历史产品系统-设备
                            foreach (ProductSystemInerType productioninerType in productionSystem.ProductSystemInerTypes)
                            {
                                //历史部件Model
                                var ph = ConverToHistoryProductSystemInerType(productioninerType);
                                // ph carries both parents, the history production and the history
                                // system, whose ids were generated by the earlier saves.
                                ph.ProductionId = hP.Id;
                                ph.ProductSystemId = phs.Id;
                                db.HistoryProductSystemInerTypes.Add(ph);
                                // Saved so that ph.Id can key the devices, documents, tasks and
                                // software of this inner type.
                                ret = db.SaveChanges();


                                // Devices come from the live inner type's navigation collection,
                                // while the three loops after this one query their tables by
                                // productioninerType.Id. In both cases the copies are keyed to the
                                // history rows ph and phs.
                                foreach (ProductionDevice pd in productioninerType.ProductionDevices)
                                {
                                    var pds = ConverToHistoryProductionDevice(pd);
                                    pds.InnerTypeId = ph.Id;
                                    pds.ProductSystemId = phs.Id;
                                    db.HistoryProductionDevices.Add(pds);
                                    ret = db.SaveChanges();
                                }
                                //历史产品文档
                                foreach (ProductionDocment pdt in db.ProductionDocments.Where(d => d.InerTypeId == productioninerType.Id))
                                {
                                    // The live document was found by the original inner-type Id;
                                    // its copy is pointed at the history inner type ph.Id instead.
                                    var pdts = ConverToHistoryProductionDocment(pdt);
                                    pdts.InerTypeId = ph.Id;
                                    db.HistoryProductionDocments.Add(pdts);
                                    ret = db.SaveChanges();
                                }

                                //历史任务作业书
                                foreach (ProductionTask rwjob in db.ProductionTasks.Where(d => d.InerTypeId == productioninerType.Id))
                                {
                                    // Same pattern as documents: the task is looked up by the live
                                    // inner-type Id and its copy is attached to ph.Id.
                                    var pdts = ConverToHistoryProductionTask(rwjob);
                                    pdts.InerTypeId = ph.Id;
                                    db.HistoryProductionTasks.Add(pdts);
                                    ret = db.SaveChanges();
                                }


                                //历史软件信息
                                foreach (ProductionSoftWare pm in db.ProductionSoftWares.Where(s => s.InerTypeId == productioninerType.Id))
                                {
                                    // Software rows follow the same pattern; InerTypeId from the
                                    // converter is the live value and is replaced with ph.Id.
                                    var phpm = ConverToHistoryProductionSoftWare(pm);
                                    phpm.InerTypeId = ph.Id;
                                    db.HistoryProductionSoftWares.Add(phpm);
                                    ret = db.SaveChanges();
                                }
                            }
                            }
                            // Reached only when every save above returned without throwing.
                            // Example: with one platform and no systems, ret is 1 from the
                            // platform save, so the method returns true.
                            transaction.Complete();
                                return ret > 0;
                        }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Maps a Production entity to a ProductionInfo. Date fields equal to DateTime.MinValue
        /// become new DateTime(1900, 1, 1), so an unset LastCheckDate comes out as 1900 while a set
        /// one passes through unchanged. ProductionKnotTime is instead replaced when it equals
        /// DateTime.MaxValue. Status is cast to int, IsSoftware becomes 1 or 0, and a null
        /// ModifyContent becomes "". VersionDate is stamped with the current local time at the
        /// moment the conversion runs.
        /// </summary>
        private ProductionInfo ConverToProductionInfo(Production model)
        {
            return new ProductionInfo
            {
                ApplicatDate = model.ApplicatDate,
                ApplicatId = model.ApplicatId,
                ApprovalDate = model.ApprovalDate,
                ApprovalPersonId = model.ApprovalPersonId,
                ChargerId = model.ChargerId,
                CreateTime = model.CreateTime,
                CustomerId = model.CustomerId,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                ProjectId = model.ProjectId,
                Status = (int)model.Status,
                DelayLastCheckDate = model.DelayLastCheckDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DelayLastCheckDate,
                DelayLastProdutDate = model.DelayLastProdutDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DelayLastProdutDate,
                LastCheckDate = model.LastCheckDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastCheckDate,
                LastProductDate = model.LastProductDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastProductDate,
                PlanManufactureDate = model.PlanManufactureDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanManufactureDate,
                RealManuFactureDate = model.RealManuFactureDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.RealManuFactureDate,
                ProductionKnotTime = model.ProductionKnotTime == DateTime.MaxValue ? new DateTime(1900, 1, 1) : model.ProductionKnotTime,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                RebackReason = model.RebackReason,
                ModifyContent = model.ModifyContent == null ? "" : model.ModifyContent,
                VersionDate = DateTime.Now,
                IsSoftware = model.IsSoftware ? 1 : 0,
                OrderFilePath = model.OrderFilePath,
                OrderNo = model.OrderNo,
                ProductTicketId = model.ProductTicketId //检测单
            };

        }
        /// <summary>
        /// Copies a ProductionInfo into a history row; model.Id goes into both ProductionId, the
        /// link back to the live production, and Id. Status is already an int and is copied as is.
        /// Here all seven date fields, ProductionKnotTime included, map DateTime.MinValue to the
        /// 1900 date.
        /// </summary>
        private HistoryProduction ConverToHistoryProduction(ProductionInfo model)
        {
            return new HistoryProduction
            {
                ProductionId = model.Id,
                ApplicatDate = model.ApplicatDate,
                ApplicatId = model.ApplicatId,
                ApprovalDate = model.ApprovalDate,
                ApprovalPersonId = model.ApprovalPersonId,
                ChargerId = model.ChargerId,
                CreateTime = model.CreateTime,
                CustomerId = model.CustomerId,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                Status = model.Status,
                ProjectId = model.ProjectId,
                DelayLastCheckDate = model.DelayLastCheckDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DelayLastCheckDate,
                DelayLastProdutDate = model.DelayLastProdutDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DelayLastProdutDate,
                LastCheckDate = model.LastCheckDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastCheckDate,
                LastProductDate = model.LastProductDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastProductDate,
                PlanManufactureDate = model.PlanManufactureDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanManufactureDate,
                RealManuFactureDate = model.RealManuFactureDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.RealManuFactureDate,
                ProductionKnotTime = model.ProductionKnotTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ProductionKnotTime,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                RebackReason = model.RebackReason,
                ModifyContent = model.ModifyContent == null ? "" : model.ModifyContent,
            };
        }
        /// <summary>
        /// Builds a platform entity from its Info model. Id is not set, so the new entity keeps its
        /// default key, and the car-info link is taken from PlatformCarInfId. An unset PurchaseDate
        /// or RepairDay becomes the 1900 date.
        /// </summary>
        private ProductionPlatform ConverToProductionPlatform(ProductionPlatformInfo model)
        {
            return new ProductionPlatform
            {
                Abbreviation = model.Abbreviation,
                Contacts = model.Contacts,
                FactoryId = model.FactoryId,
                FactoryName = model.FactoryName,
                MobilePhone = model.MobilePhone,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                Phone = model.Phone,
                ProductionId = model.ProductionId,
                PurchaseDate = model.PurchaseDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PurchaseDate,
                RepairDay = model.RepairDay == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.RepairDay,
                PlatformCarInfoId = model.PlatformCarInfId
            };

        }
        /// <summary>
        /// The ProductionId copied here is the live production's; AddHistoryProduction overwrites
        /// it with the history production's Id.
        /// </summary>
        private HistoryProductionPlatform ConverToHistoryProductionPlatform(ProductionPlatform model)
        {
            return new HistoryProductionPlatform()
            {
                Abbreviation = model.Abbreviation,
                Contacts = model.Contacts,
                FactoryId = model.FactoryId,
                FactoryName = model.FactoryName,
                MobilePhone = model.MobilePhone,
                Model = model.Model,
                Name = model.Name,
                No = model.No,
                Phone = model.Phone,
                ProductionId = model.ProductionId,
                PurchaseDate = model.PurchaseDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PurchaseDate,
                RepairDay = model.RepairDay == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.RepairDay,
            };
        }
        /// <summary>
        /// Reads model.SoftWareInfo.Id, so SoftWareInfo must not be null or the conversion throws
        /// NullReferenceException; the software number comes from SoftWareNo.
        /// </summary>
        private ProductionSoftWare ConverToProductionSoftWare(ProductionSoftWareInfo model)
        {
            return new ProductionSoftWare
            {
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                SoftWareId = model.SoftWareInfo.Id,
                No = model.SoftWareNo
            };
        }
        /// <summary>
        /// model.Id is kept twice, as Id and as ProductionSoftWareId, the back-link to the live
        /// row. InerTypeId is the live inner type's and is replaced by the caller.
        /// </summary>
        private HistoryProductionSoftWare ConverToHistoryProductionSoftWare(ProductionSoftWare model)
        {
            return new HistoryProductionSoftWare
            {
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                SoftWareId = model.SoftWareId,
                No = model.No,
                ProductionSoftWareId = model.Id
            };
        }
        /// <summary>
        /// Extend and ExtendEx are reset to 0 and "" rather than taken from model, and
        /// ProductStatus is cast to int.
        /// </summary>
        private ProductionSystem ConverToProductionSystem(ProductionSystemInfo model)
        {
            return new ProductionSystem()
            {
                Id = model.Id,
                ProductionId = model.ProductionId,
                SystemId = model.SystemId,
                No = model.No,
                ProductStatus = (int)model.ProductStatus,
                DefinePersonId = model.DefinePersonId,
                DefinePersonName = model.DefinePersonName,
                FactoryId = model.FactoryId,
                FactoryName = model.FactoryName,
                SystemName = model.SystemName,
                SystemNo = model.SystemNo,
                TypeId = model.TypeId,
                TypeName = model.TypeName,
                Extend = 0,
                ExtendEx = "",
                Number= model.Number  //系统数量
            };
        }
        /// <summary>
        /// ProductionSystemId keeps the live system's Id. ProductionId holds the live production's
        /// Id until the caller replaces it with the history one.
        /// </summary>
        private HistoryProductionSystem ConverToHistoryProductionSystem(ProductionSystem model)
        {
            return new HistoryProductionSystem
            {
                ProductionId = model.ProductionId,
                ProductionSystemId = model.Id,
                SystemId = model.SystemId,
                DefinePersonId = model.DefinePersonId,
                DefinePersonName = model.DefinePersonName,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                FactoryId = model.FactoryId,
                FactoryName = model.FactoryName,
                No = model.No,
                ProductStatus = model.ProductStatus,
                SystemName = model.SystemName,
                SystemNo = model.SystemNo,
                TypeId = model.TypeId,
                TypeName = model.TypeName,
                Number = model.Number  //系统数量
            };
        }
        /// <summary>
        /// Status is cast to int, an unset StartTime or EndTime becomes the 1900 date, and ParentId
        /// is carried over.
        /// </summary>
        private ProductionDevice ConverToProductionDevice(ProductionDeviceInfo model)
        {
            return new ProductionDevice()
            {
                DeviceId = model.DeviceId,
                Id = model.Id,
                InnerTypeId = model.InnerTypeId,
                No = model.No,
                Num = model.Num,
                ProductSystemId = model.ProductSystemId,
                StaffId = model.StaffId,
                Status = (int)model.Status,
                StartTime = model.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.StartTime,
                EndTime = model.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndTime,
                ParentId = model.ParentId
            };
        }
        /// <summary>
        /// Only the listed fields are copied; StartTime, EndTime and ParentId are not.
        /// ProductionDeviceId keeps the live device's Id, and the caller overwrites InnerTypeId and
        /// ProductSystemId with history keys.
        /// </summary>
        private HistoryProductionDevice ConverToHistoryProductionDevice(ProductionDevice model)
        {
            return new HistoryProductionDevice
            {
                DeviceId = model.DeviceId,
                InnerTypeId = model.InnerTypeId,
                No = model.No,
                Num = model.Num,
                ProductSystemId = model.ProductSystemId,
                StaffId = model.StaffId,
                Status = model.Status,
                ProductionDeviceId = model.Id
            };
        }

        /// <summary>
        /// The Info model's ProductionSystemId becomes ProductSystemId on the entity. IsMixed maps
        /// true to 1 and false to 0, and the Type enum is cast to int.
        /// </summary>
        private ProductSystemInerType ConverToProductionSystemInerType(ProductionSystemInerTypeInfo model)
        {
            return new ProductSystemInerType()
            {
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                ProductionId = model.ProductionId,
                ProductSystemId = model.ProductionSystemId,
                TypeName = model.TypeName,
                IsMixed = model.IsMixed ? 1 : 0,
                Type = (int)model.Type
            };
        }
    }
}
