/*
 * Converts production-system entities into ProductionSystemInfo view models, filling in charger
 * staff, the linked system record, production records and the inner-type groups with their
 * devices, software, documents and tasks. The detailed converter works only on lists the caller
 * has already loaded, filtering each by the model's Id in memory. The other two converters open
 * their own SYLEROCarManagerEntities contexts: one builds a flat summary without records or inner
 * types, the other reads the history tables. Both the detailed converter and the history converter
 * fill ProductionSystemInerTypeInfos by passing each ordered inner type to a
 * ConverToProductionSystemInerTypeInfo overload.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        #region 系统生产相关业务
        /// <summary>
        /// Needs model.ProductionId and model.SystemId to have values, since .Value throws
        /// InvalidOperationException on a null nullable. Every list argument must be non-null,
        /// because each is enumerated or filtered without a check.
        /// </summary>
        ProductionSystemInfo ConverToProductionSystemInfoDetaile(ProductionSystem model, List<ProjectTeam> projectTeams, List<StaffInfo> staffInfos, List<ProductionSystemRecode> records, List<ProductionDevice> proDevices, List<ProductionSoftWare> prosoftwares, List<ProductionDocment> proDocments, List<ProductionTask> proTasks, List<SoftWareInfo> softwareInfos, List<ProductSystemInerType> proSystemInerTypes, List<DocmentInfo> docments, List<DeviceInfo> devices)
        {
            // These start as empty StaffInfo objects, so a system with no matching team reports
            // that object's default Id and Name rather than 0 and "".
            StaffInfo productCharger = new StaffInfo();
            StaffInfo assembleCharger = new StaffInfo();
            ReSystemInfo systemInfo = new ReSystemInfo();
            List<ResProductionSystemRecode> records1 = new List<ResProductionSystemRecode>();
            // Takes only the first team of each type for this system; any further teams of the
            // same type are ignored.
            ProjectTeam assTeam = projectTeams.FirstOrDefault(p => p.SystemId == model.Id && p.Type == (int)TeamTypeTypeEnum.总装班组);
            ProjectTeam proTeam = projectTeams.FirstOrDefault(p => p.SystemId == model.Id && p.Type == (int)TeamTypeTypeEnum.生产班组);

            if (assTeam != null)
            {
                // Every member flagged as charger overwrites the previous match, so the last one
                // wins. For example, members 5 (charger) and 9 (charger) leave the staff with Id 9
                // as assembleCharger.
                foreach (TeamMenber menber in assTeam.TeamMenbers)
                {
                    if (menber.IsCharger == (int)IsChargerEnum.是)
                    {
                        // FirstOrDefault returns null when the charger is not in staffInfos, and
                        // the initializer below maps that null to Id 0 and Name "".
                        assembleCharger = staffInfos.FirstOrDefault(s => s.Id == menber.MenberId);
                    }
                }
            }
            if (proTeam != null)
            {
                foreach (TeamMenber menber in proTeam.TeamMenbers)
                {
                    if (menber.IsCharger == (int)IsChargerEnum.是)
                    {
                        productCharger = staffInfos.FirstOrDefault(s => s.Id == menber.MenberId);
                    }
                }
            }

            SystemService systemService = new SystemService();
            // The system details come from SystemService by id, not from the lists passed in.
            systemInfo = systemService.GetSystemInfoById(model.SystemId.Value);

            // Keeps only records whose ProductionSystemId matches this production system; each is
            // mapped through ConverToResProductionSystemRecode.
            foreach (ProductionSystemRecode record in records.Where(r => r.ProductionSystemId == model.Id).ToList())
            {
                records1.Add(ConverToResProductionSystemRecode(record));
            }

            ProductionSystemInfo productionSystemInfo = new ProductionSystemInfo()
            {
                Id = model.Id,
                ProductionId = model.ProductionId.Value,
                SystemId = model.SystemId.Value,
                #region 设置执行人员信息
                AssembleChargerId = assembleCharger == null ? 0 : assembleCharger.Id,
                AssembleChargerName = assembleCharger == null ? "" : assembleCharger.Name,
                ProductChargerId = productCharger == null ? 0 : productCharger.Id,
                ProductChargerName = productCharger == null ? "" : productCharger.Name,
                ProductStatus = model.ProductStatus == null ? 0 : (ProductStatusEnum)model.ProductStatus.Value,
                DefinePersonId = model.DefinePersonId == null ? 0 : model.DefinePersonId.Value,
                DefinePersonName = model.DefinePersonName == null ? "" : model.DefinePersonName,
                FactoryId = model.FactoryId == null ? 0 : model.FactoryId.Value,
                FactoryName = model.FactoryName == null ? "" : model.FactoryName,
                #endregion
                #region 设置系统属性
                No = model.No == null ? "" : model.No,
                SystemName = model.SystemName == null ? "" : model.SystemName,
                SystemNo = model.SystemNo == null ? "" : model.SystemNo,
                TypeId = model.TypeId == null ? 0 : model.TypeId.Value,
                TypeName = model.TypeName == null ? "" : model.TypeName,
                SystemInfo = systemInfo,
                Number = model.Number == null ? 0 : model.Number.Value,
                #endregion
                #region 设置扩展信息
                ProductionSystemRecodes = records1
                #endregion
            };
            List<ProductSystemInerType> types = new List<ProductSystemInerType>();
            // Inner types are added in Type order and then by TypeName, and every inner type
            // receives the same full lists, which the callee filters again by inner-type Id.
            foreach (ProductSystemInerType type in proSystemInerTypes.Where(t => t.ProductSystemId == model.Id).OrderBy(t => t.Type).ThenBy(t => t.TypeName).ToList())
            {
                productionSystemInfo.ProductionSystemInerTypeInfos.Add(ConverToProductionSystemInerTypeInfo(type, proDevices, prosoftwares, proDocments, proTasks, softwareInfos, docments, devices,staffInfos));
            }

            return productionSystemInfo;
        }

        /// <summary>
        /// Builds a summary with no charger lookup, no production records and no inner types. The
        /// only query is for the linked SystemInfo row.
        /// </summary>
        ProductionSystemInfo ConverToOnlyProductionSystemInfo(ProductionSystem model)
        {
            // Nothing assigns these, so the charger fields always come from a fresh StaffInfo's
            // defaults.
            StaffInfo productCharger = new StaffInfo();

            StaffInfo assembleCharger = new StaffInfo();

            ReSystemInfo systemInfo = new ReSystemInfo();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                // When no SystemInfo row matches, systemInfo stays an empty ReSystemInfo instead
                // of null.
                SystemInfo sys = db.SystemInfoes.FirstOrDefault(s=>s.Id==model.SystemId);
                if(sys != null)
                {
                    systemInfo = new ReSystemInfo() { Id = sys.Id, Name = sys.Name, No = sys.No, Model = sys.Model };
                }
            }
            ProductionSystemInfo productionSystemInfo = new ProductionSystemInfo()
            {
                Id = model.Id,
                ProductionId = model.ProductionId.Value,
                SystemId = model.SystemId.Value,
                #region 设置执行人员信息
                AssembleChargerId = assembleCharger == null ? 0 : assembleCharger.Id,
                AssembleChargerName = assembleCharger == null ? "" : assembleCharger.Name,
                ProductChargerId = productCharger == null ? 0 : productCharger.Id,
                ProductChargerName = productCharger == null ? "" : productCharger.Name,
                ProductStatus = model.ProductStatus == null ? 0 : (ProductStatusEnum)model.ProductStatus.Value,
                DefinePersonId = model.DefinePersonId == null ? 0 : model.DefinePersonId.Value,
                DefinePersonName = model.DefinePersonName == null ? "" : model.DefinePersonName,
                FactoryId = model.FactoryId == null ? 0 : model.FactoryId.Value,
                FactoryName = model.FactoryName == null ? "" : model.FactoryName,
                #endregion
                #region 设置系统信息
                No = model.No == null ? "" : model.No,
                SystemName = model.SystemName == null ? "" : model.SystemName,
                SystemNo = model.SystemNo == null ? "" : model.SystemNo,
                TypeId = model.TypeId == null ? 0 : model.TypeId.Value,
                TypeName = model.TypeName == null ? "" : model.TypeName,
                SystemInfo = systemInfo,
                Number = model.Number == null ? 1 : model.Number.Value,
                #endregion
            };
            return productionSystemInfo;
        }
        /// <summary>
        /// Reads a history snapshot. Its records and inner types come from the History* tables
        /// through the two contexts opened below, and Extend carries the model's
        /// ProductionSystemId, or 0 when that is null.
        /// </summary>
        ProductionSystemInfo ConverToProductionSystemInfo(HistoryProductionSystem model)
        {
            StaffInfo productCharger = new StaffInfo();

            StaffInfo assembleCharger = new StaffInfo();
            
            ReSystemInfo systemInfo = new ReSystemInfo();
            List<ResProductionSystemRecode> records = new List<ResProductionSystemRecode>();

            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                SystemService systemService = new SystemService();
                systemInfo = systemService.GetSystemInfoById(model.SystemId.Value);

                // ToList runs the query while the context is still open. IsScrap,
                // ProductionSystemId and ProductionSystemRecodeId must be non-null on every row,
                // or .Value throws.
                foreach(HistoryProductionSystemRecode record in db.HistoryProductionSystemRecodes.Where(r=>r.ProductionSystemId==model.Id).ToList())
                {
                    records.Add(new ResProductionSystemRecode()
                    {
                        Id = record.Id,
                        IsScrap = record.IsScrap.Value,
                        No = record.No,
                        ProductionSystemId = record.ProductionSystemId.Value,
                        ProductionSystemRecodeId = record.ProductionSystemRecodeId.Value,
                    });
                }
            }    
            ProductionSystemInfo productionSystemInfo = new ProductionSystemInfo()
            {
                Id = model.Id,
                ProductionId = model.ProductionId.Value,
                SystemId = model.SystemId.Value,
                #region 设置执行人员信息
                AssembleChargerId = assembleCharger == null ? 0 : assembleCharger.Id,
                AssembleChargerName = assembleCharger == null ? "" : assembleCharger.Name,
                ProductChargerId = productCharger == null ? 0 : productCharger.Id,
                ProductChargerName = productCharger == null ? "" : productCharger.Name,
                DefinePersonId = model.DefinePersonId == null ? 0 : model.DefinePersonId.Value,
                DefinePersonName = model.DefinePersonName == null ? "" : model.DefinePersonName,
                FactoryId = model.FactoryId == null ? 0 : model.FactoryId.Value,
                FactoryName = model.FactoryName == null ? "" : model.FactoryName,
                #endregion
                #region 设置系统信息
                No = model.No == null ? "" : model.No,
                SystemName = model.SystemName == null ? "" : model.SystemName,
                SystemNo = model.SystemNo == null ? "" : model.SystemNo,
                TypeId = model.TypeId == null ? 0 : model.TypeId.Value,
                TypeName = model.TypeName == null ? "" : model.TypeName,
                ProductStatus = model.ProductStatus == null ? 0 : (ProductStatusEnum)model.ProductStatus.Value,
                SystemInfo = systemInfo,
                Extend = model.ProductionSystemId == null ? 0 : model.ProductionSystemId.Value,
                #endregion
                #region 设置扩展信息
                ProductionSystemRecodes = records
                #endregion
            };
            List<HistoryProductSystemInerType> types = new List<HistoryProductSystemInerType>();
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                // The types are loaded into a list before the context is disposed, so the sort on
                // the next line runs in memory.
                types = db.HistoryProductSystemInerTypes.Where(t => t.ProductSystemId == model.Id).ToList();
            }
            types = types.OrderBy(t => t.Type).ThenBy(t => t.TypeName).ToList();
            foreach (HistoryProductSystemInerType type in types)
            {
                productionSystemInfo.ProductionSystemInerTypeInfos.Add(ConverToProductionSystemInerTypeInfo(type));
            }

            return productionSystemInfo;
        }
        /// <summary>
        /// Builds one inner-type group from the shared lists by matching each item's inner-type id
        /// to model.Id. Extend and ProductionId must be non-null, or .Value throws.
        /// </summary>
        ProductionSystemInerTypeInfo ConverToProductionSystemInerTypeInfo(ProductSystemInerType model, List<ProductionDevice> proDevices, List<ProductionSoftWare> proSoftWares, List<ProductionDocment> proDocments, List<ProductionTask> proTasks, List<SoftWareInfo> softwareInfos, List<DocmentInfo> docments, List<DeviceInfo> devices, List<StaffInfo> staffInfos)
        {
            ProductionSystemInerTypeInfo result = new ProductionSystemInerTypeInfo()
            {
                Extend = model.Extend.Value,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                ProductionId = model.ProductionId.Value,
                ProductionSystemId = model.ProductSystemId,
                TypeName = model.TypeName,
                IsMixed = model.IsMixed == null || model.IsMixed.Value==0 ? false : true,
                Type = model.Type == null ? 0 : (InrgroupType)model.Type.Value,
            };
            List<ProductionDevice> devices1 = new List<ProductionDevice>();
            List<ProductionSoftWare> softwares1 = new List<ProductionSoftWare>();
            List<ProductionDocmentInfo> docments1 = new List<ProductionDocmentInfo>();
            List<ProductionTask> tasks1 = new List<ProductionTask>();

            // Devices match on InnerTypeId while software, documents and tasks match on
            // InerTypeId.
            devices1 = proDevices.Where(d => d.InnerTypeId == model.Id).ToList();
            softwares1 = proSoftWares.Where(s => s.InerTypeId == model.Id).ToList();
            // Each document is converted against the full docments list, so the callee can look up
            // its matching DocmentInfo.
            foreach (ProductionDocment docment in proDocments.Where(d=>d.InerTypeId==model.Id))
            {
                docments1.Add(ConverToProductionDocmentInfo(docment, docments));
            }
            foreach(ProductionTask task in proTasks.Where(t=>t.InerTypeId==model.Id))
            {
                // Changes the caller's ProductionTask objects in place, so the defaults of 0.0 and
                // DateTime.MinValue also show up in the proTasks list the caller holds.
                if(!task.FileSize.HasValue)
                {
                    task.FileSize = 0.0;
                }
                if (!task.AssignTime.HasValue)
                {
                    task.AssignTime = DateTime.MinValue;
                }
                tasks1.Add(task);
            }
            // Only devices with a null or 0 ParentId become top-level entries. Each one collects
            // its direct children from the same inner type into 子件集.
            foreach (ProductionDevice item in devices1)
            {
                if (item.ParentId == null || item.ParentId == 0)
                {
                    ProductionDeviceInfo productionDeviceInfo = ConverToProductionDeviceInfo(item, devices, staffInfos);
                    //封装子件
                    foreach (ProductionDevice childDevice in devices1.Where(d => d.ParentId == item.Id))
                    {
                        productionDeviceInfo.子件集.Add(ConverToProductionDeviceInfo(childDevice, devices, staffInfos));
                    }

                    result.ProductionDeviceInfos.Add(productionDeviceInfo);
                }
            }
            // Each software item is converted against the full softwareInfos list, keeping the
            // filtered order.
            softwares1.ForEach(item => result.ProductionSoftWareInfos.Add(ConverToProductionSoftWareInfo(item, softwareInfos)));
            result.ProductionDocments = docments1;
            // Tasks are returned as the entity objects themselves and are not converted into a
            // separate model.
            result.ProductionTasks = tasks1;
            return result;

        }
        #endregion
    }
}
