/*
 * Checks whether a BOM production record exists, and updates one together with its platform car
 * and production systems, using one context per call. ModifyProduction copies the header fields
 * onto the stored row, then adds or updates the platform car and each production system by Id,
 * adding those whose Id has no row, and commits everything with a single SaveChanges at the end.
 * PlatformCarInfo may be null, but ProductionSystemInfos must not be, since ForEach is called on
 * it. Children missing from the model stay in the database, because nothing here deletes.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// 是否存在该编号且该名称的Bom表
        /// </summary>
        public bool IsHaveProductionByNoAndName(string no, string name)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Both No and Name must match exactly; a row with the same No but a different
                    // Name does not count.
                    return db.ProductionInfoes.FirstOrDefault(p => p.No == no && p.Name == name) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 是否存在该Id的Bom表
        /// </summary>
        public bool IsHaveProductionById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.ProductionInfoes.FirstOrDefault(p => p.Id == id) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改Bom表信息：表头、平台车和生产系统，没有的平台车和系统添加
        /// </summary>
        public bool ModifyProduction(Production model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var production = db.ProductionInfoes.FirstOrDefault(p => p.Id == model.Id);
                    if (production == null)
                    {
                        return false;
                    }
                    // The model is converted first and the header values are read from the
                    // converted entity, so any mapping done by ConverToProductionInfo applies to
                    // them; the stored Id is not changed.
                    var info = ConverToProductionInfo(model);
                    production.Name = info.Name;
                    production.No = info.No;
                    production.ProjectId = info.ProjectId;
                    production.CustomerId = info.CustomerId;
                    production.ChargerId = info.ChargerId;
                    production.DelayLastCheckDate = info.DelayLastCheckDate;
                    production.DelayLastProdutDate = info.DelayLastProdutDate;
                    production.LastCheckDate = info.LastCheckDate;
                    production.LastProductDate = info.LastProductDate;
                    production.PlanManufactureDate = info.PlanManufactureDate;
                    production.RealManuFactureDate = info.RealManuFactureDate;
                    production.ProductionKnotTime = info.ProductionKnotTime;
                    production.Extend = info.Extend;
                    production.ExtendEx = info.ExtendEx;
                    production.ModifyContent = info.ModifyContent;
                    production.VersionDate = info.VersionDate;
                    production.IsSoftware = info.IsSoftware;
                    production.OrderFilePath = info.OrderFilePath;
                    production.OrderNo = info.OrderNo;

                    //平台车信息
                    if (model.PlatformCarInfo != null)
                    {
                        // ProductionId is set on the model before conversion so that a newly added
                        // platform is linked to this production.
                        model.PlatformCarInfo.ProductionId = production.Id;
                        var platform = ConverToProductionPlatform(model.PlatformCarInfo);
                        // The platform is found by its own Id alone. When a row is found it is
                        // edited in place, but ProductionId is not among the copied fields, so the
                        // row keeps its existing link.
                        var modifyPlatform = db.ProductionPlatforms.FirstOrDefault(p => p.Id == model.PlatformCarInfo.Id);
                        if (modifyPlatform == null)
                        {
                            db.ProductionPlatforms.Add(platform);
                        }
                        else
                        {
                            modifyPlatform.Abbreviation = platform.Abbreviation;
                            modifyPlatform.Contacts = platform.Contacts;
                            modifyPlatform.FactoryId = platform.FactoryId;
                            modifyPlatform.FactoryName = platform.FactoryName;
                            modifyPlatform.MobilePhone = platform.MobilePhone;
                            modifyPlatform.Model = platform.Model;
                            modifyPlatform.Name = platform.Name;
                            modifyPlatform.No = platform.No;
                            modifyPlatform.Phone = platform.Phone;
                            modifyPlatform.PurchaseDate = platform.PurchaseDate;
                            modifyPlatform.RepairDay = platform.RepairDay;
                            modifyPlatform.PlatformCarInfoId = platform.PlatformCarInfoId;
                        }
                    }

                    //生产系统信息
                    model.ProductionSystemInfos.ForEach(s =>
                    {
                        // Setting ProductionId before conversion links a newly added system to
                        // this production. An existing system is matched by its own Id, and its
                        // ProductionId is not copied.
                        s.ProductionId = production.Id;
                        // One lookup query per system, all before the final save.
                        var modifySystem = db.ProductionSystems.FirstOrDefault(p => p.Id == s.Id);
                        if (modifySystem == null)
                        {
                            db.ProductionSystems.Add(ConverToProductionSystem(s));
                        }
                        else
                        {
                            modifySystem.DefinePersonId = s.DefinePersonId;
                            modifySystem.DefinePersonName = s.DefinePersonName;
                            modifySystem.FactoryId = s.FactoryId;
                            modifySystem.FactoryName = s.FactoryName;
                            modifySystem.No = s.No;
                            modifySystem.SystemId = s.SystemId;
                            modifySystem.SystemName = s.SystemName;
                            modifySystem.SystemNo = s.SystemNo;
                            modifySystem.TypeId = s.TypeId;
                            modifySystem.TypeName = s.TypeName;
                            modifySystem.Number = s.Number;
                        }
                    });
                    // A single commit covers the header, platform and systems. The result is false
                    // whenever SaveChanges reports zero written entries, unlike
                    // ModyfyCustomerInfo, which accepts zero or more.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
