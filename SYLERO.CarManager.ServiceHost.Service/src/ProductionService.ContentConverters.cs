/*
 * Converts production records between entity rows (live and history tables) and the service's info
 * and response models. Most converters are pure field mappings that turn nulls into 0, "",
 * DateTime.MinValue or a fixed date. Others open their own SYLEROCarManagerEntities context to
 * fetch related device, staff or document rows. The inner-type converter chains into the device,
 * software, document and task converters to build one nested object. The response converter for
 * system records takes staff names from the shared Session.Instance.AllStaffOInfos list rather
 * than the database.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
     public partial class ProductionService:IProductionService
    {
        #region 私有方法
        /// <summary>
        /// Builds an inner-type info from a history row and fills it with every history device,
        /// software, document and task row whose inner-type id equals model.Id. Extend carries
        /// ProductInerTypId, with null becoming 0. A null Type becomes InrgroupType value 0 and
        /// IsMixed is always false. ProductionId is read with .Value, so a history row with a null
        /// ProductionId throws InvalidOperationException.
        /// </summary>
        private ProductionSystemInerTypeInfo ConverToProductionSystemInerTypeInfo(HistoryProductSystemInerType model)
        {
            ProductionSystemInerTypeInfo entity = new ProductionSystemInerTypeInfo()
                                                                        { 
                                                                              Extend = model.ProductInerTypId == null ? 0 : model.ProductInerTypId.Value,
                                                                              ExtendEx = model.ExtendEx == null?"":model.ExtendEx,
                                                                              Id = model.Id,                                                                      
                                                                              ProductionId = model.ProductionId.Value,
                                                                              ProductionSystemId = model.ProductSystemId,
                                                                              TypeName = model.TypeName,
                                                                              Type = model.Type==null?(InrgroupType)0:(InrgroupType)(int)model.Type,
                                                                              IsMixed=false
                                                                        };
            
            // The lists start empty, so an inner type with no related rows comes back with empty
            // collections rather than null ones.
            List<Entity.HistoryProductionDevice> productionDevice = new List<HistoryProductionDevice>();
            List<ProductionSoftWareInfo> productionSoftWare = new List<ProductionSoftWareInfo>();
            List<ProductionDocmentInfo> productionDocment = new List<ProductionDocmentInfo>();
            List<Entity.ProductionTask> productionTaskCol = new List<ProductionTask>();
            using (SYLEROCarManagerEntities instance = new SYLEROCarManagerEntities())
            {
                // Devices are copied into a list with ToList and converted only after this context
                // is disposed, because each device conversion opens its own context. The other
                // three queries are enumerated inside the using block, while the context is still
                // open. Each document conversion also opens a second context per document.
                productionDevice = instance.HistoryProductionDevices.Where(t => t.InnerTypeId == model.Id).ToList();
                foreach (var item in instance.HistoryProductionSoftWares.Where(s => s.InerTypeId==model.Id))
                {
                    productionSoftWare.Add(ConverToProductionSoftWareInfo(item));
                }
                foreach (var item in instance.HistoryProductionDocments.Where(d => d.InerTypeId == model.Id))
                {
                    productionDocment.Add(ConverToProductionDocment(item));
                }
                foreach (var item in instance.HistoryProductionTasks.Where(t => t.InerTypeId == model.Id))
                {
                    productionTaskCol.Add(ConverToProductionTask(item));
                }
            }
            foreach (var item in productionDevice)
            {
                // Devices are appended to the list the new entity already holds, while documents,
                // software and tasks replace their lists by assignment below.
                entity.ProductionDeviceInfos.Add( ConverToProductionDeviceInfo(item));
            }
            entity.ProductionDocments = productionDocment;
            entity.ProductionSoftWareInfos = productionSoftWare;
            entity.ProductionTasks=productionTaskCol;
            return entity;
        }
        /// <summary>
        /// Converts a live device row using device and staff lists the caller supplies, so
        /// converting many devices needs no database call per device. A missing device or staff
        /// match leaves the name, model, number, brand and unit fields as empty strings. DeviceId,
        /// InnerTypeId, Num, ProductSystemId, StaffId and Status are read with .Value and throw
        /// when null. Null start and end times become DateTime.MinValue, and a null Extend or
        /// ParentId becomes 0.
        /// </summary>
        private ProductionDeviceInfo ConverToProductionDeviceInfo(Entity.ProductionDevice model, List<DeviceInfo> devices, List<StaffInfo> staffInfos)
        {
            // These new instances are replaced at once by FirstOrDefault, so the null checks in
            // the initializer are what handle a missing match.
            var deviceInfo = new DeviceInfo();
            var staffInfo = new StaffInfo();
            deviceInfo = devices.FirstOrDefault(d => d.Id == model.DeviceId);
            staffInfo = staffInfos.FirstOrDefault(s => s.Id == model.StaffId);
            return new ProductionDeviceInfo()
            {
                DeviceId = model.DeviceId.Value,
                DeviceModel = deviceInfo == null ? "" : deviceInfo.Model,
                DeviceNo = deviceInfo == null ? "" : deviceInfo.No,
                DeviceName = deviceInfo == null ? "" : deviceInfo.Name,
                Brand = deviceInfo == null ? "" : deviceInfo.Brand,
                Id = model.Id,
                InnerTypeId = model.InnerTypeId.Value,
                No = model.No,
                Num = model.Num.Value,
                ProductSystemId = model.ProductSystemId.Value,
                StaffId = model.StaffId.Value,
                StaffName = staffInfo == null ? "" : staffInfo.Name,
                Status = (ProductStatusEnum)model.Status.Value,
                Unit = deviceInfo == null ? "" : deviceInfo.Unit,
                StartTime = model.StartTime == null ? DateTime.MinValue : model.StartTime.Value,
                EndTime = model.EndTime == null ? DateTime.MinValue : model.EndTime.Value,
                Extend = model.Extend==null?0:model.Extend.Value,
                ParentId=model.ParentId==null?0:model.ParentId.Value,
            };
        }
        /// <summary>
        /// History counterpart of the overload above: it looks up the device and staff by id in a
        /// fresh context for each call. Extend takes ProductionDeviceId, the id of the live device
        /// the history row refers to. StartTime, EndTime and ParentId are not assigned here.
        /// </summary>
        private ProductionDeviceInfo ConverToProductionDeviceInfo(HistoryProductionDevice model)
        {
            var deviceInfo = new DeviceInfo();
            var staffInfo = new StaffInfo();
            using (SYLEROCarManagerEntities instance = new SYLEROCarManagerEntities())
            {
                deviceInfo = instance.DeviceInfoes.FirstOrDefault(d => d.Id == model.DeviceId);
                staffInfo = instance.StaffInfoes.FirstOrDefault(s => s.Id == model.StaffId);
            }
            return new ProductionDeviceInfo()
            {
                DeviceId = model.DeviceId.Value,
                DeviceNo = deviceInfo == null ? "" : deviceInfo.No,
                DeviceModel = deviceInfo == null ? "" : deviceInfo.Model,
                DeviceName = deviceInfo == null ? "" : deviceInfo.Name,
                Brand = deviceInfo == null ? "" : deviceInfo.Brand,
                Id = model.Id,
                InnerTypeId = model.InnerTypeId.Value,
                No = model.No,
                Num = model.Num.Value,
                ProductSystemId = model.ProductSystemId.Value,
                StaffId = model.StaffId.Value,
                StaffName = staffInfo == null ? "" : staffInfo.Name,
                Status = (ProductStatusEnum)model.Status.Value,
                Unit = deviceInfo == null ? "" : deviceInfo.Unit,
                Extend = model.ProductionDeviceId == null ? 0 : model.ProductionDeviceId.Value,
            };
        }
        /// <summary>
        /// Straight field copy from the info model to the document entity, with no lookup and no
        /// null handling.
        /// </summary>
        private ProductionDocment ConverToProductionDocment(ProductionDocmentInfo model)
        {
            return new ProductionDocment() { 
                                                                              DocmentId = model.DocmentId,
                                                                              Extend = model.Extend,
                                                                              ExtendEx = model.ExtendEx,
                                                                              Id = model.Id,
                                                                              InerTypeId = model.InerTypeId,
                                                                              No = model.No,
                                                                              ProductionId = model.ProductionId
                                                                        };
        }
        /// <summary>
        /// Takes the matching DocmentInfo object from the caller's list and changes that same
        /// object: null IsDelete and StaffId become 0, and Extend is set to the document's own Id.
        /// Anyone else holding that list sees these changes. DocmentId, Extend and InerTypeId are
        /// read with .Value and throw when null. ProductionId is not copied, and DocmentInfo stays
        /// null when no document matches.
        /// </summary>
        private ProductionDocmentInfo ConverToProductionDocmentInfo(ProductionDocment model,List<DocmentInfo> docments)
        {
            DocmentInfo doc = docments.FirstOrDefault(s => s.Id == model.DocmentId);
            if (doc != null)
            {
                doc.IsDelete = doc.IsDelete==null?0:doc.IsDelete;
                doc.StaffId =  doc.StaffId==null?0:doc.StaffId;
                doc.Extend = doc.Id;
            }
            return new ProductionDocmentInfo()
            {
                DocmentId = model.DocmentId.Value,
                Extend = model.Extend.Value,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                InerTypeId =model.InerTypeId.Value,
                No = model.No,
                DocmentInfo=doc
            };
        }
        /// <summary>
        /// Snapshots a live document row as a history row. ProductionDocId keeps the live Id so the
        /// history row points back to its source. Id and InerTypeId are not set here.
        /// </summary>
        private HistoryProductionDocment ConverToHistoryProductionDocment(ProductionDocment model)
        {
            return new HistoryProductionDocment()
            {
                DocmentId = model.DocmentId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                No = model.No,
                ProductionDocId = model.Id
            };
        }
        /// <summary>
        /// Snapshots a live task as a history row, with ProductionTaskId holding the live task Id.
        /// A null ChangeStaffId or FileSize becomes 0. InerTypeId is not set.
        /// </summary>
        private HistoryProductionTask ConverToHistoryProductionTask(Entity.ProductionTask model)
        {
            return new HistoryProductionTask()
            {
                ChangeStaffId =model.ChangeStaffId==null?0:model.ChangeStaffId,
                ChangeStaffName = model.ChangeStaffName,
                ChargerId = model.ChargerId,
                chargerName = model.chargerName,
                Describle = model.Describle,
                EndTime = model.EndTime,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Name = model.Name,
                No = model.No,
                PlanEndTime = model.PlanEndTime,
                PlanStartTime = model.PlanStartTime,
                ProductStatus = model.ProductStatus,
                StartTime = model.StartTime,
                pdfPath = model.pdfPath,
                ProductionTaskId=model.Id,
                RejectReason=model.RejectReason,
                FilePath=model.FilePath,
                FileIcon=model.FileIcon,
                FileSize=model.FileSize==null?0:model.FileSize,
            };
        }
        /// <summary>
        /// Turns a history document row into an info model and loads its DocmentInfo in a new
        /// context. The result's Extend is the live document id (ProductionDocId), while the
        /// DocmentInfo's Extend gets the DocmentId, with null becoming 0. Null DocmentId,
        /// ProductionDocId and InerTypeId become 0.
        /// </summary>
        private ProductionDocmentInfo ConverToProductionDocment(HistoryProductionDocment model)
        {
            var deviceInfo = new DocmentInfo();
            using (SYLEROCarManagerEntities instance = new SYLEROCarManagerEntities())
            {
                // Extend is changed on the loaded entity only in memory. Nothing here calls
                // SaveChanges before the context is disposed.
                deviceInfo = instance.DocmentInfoes.FirstOrDefault(s => s.Id ==model.DocmentId);
                // If no DocmentInfo matches, deviceInfo is null and Extend is not set.
                if (deviceInfo != null)
                    deviceInfo.Extend = model.DocmentId == null ? 0 : model.DocmentId;
            }
            return new ProductionDocmentInfo()
            {
                DocmentId = model.DocmentId==null?0:model.DocmentId.Value,
                Extend = model.ProductionDocId==null?0:model.ProductionDocId.Value,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                InerTypeId = model.InerTypeId==null?0:model.InerTypeId.Value,
                No = model.No,
                DocmentInfo = deviceInfo
            };
        }
        /// <summary>
        /// Rebuilds a live task model from a history task. Both ChangeStaffId and ChangeStaffName
        /// are filled from the charger fields, not from any change-staff field. Extend holds the
        /// live task id (ProductionTaskId), with null becoming 0, and a null ExtendEx becomes "".
        /// ProductionSystemId is always 0 and AssignTime is always DateTime.MinValue.
        /// </summary>
        private ProductionTask ConverToProductionTask(HistoryProductionTask model)
        {
            return new ProductionTask()
            {
                ChangeStaffId = model.ChargerId,
                ChangeStaffName = model.chargerName,
                ChargerId = model.ChargerId,
                chargerName = model.chargerName,
                Describle = model.Describle,
                EndTime = model.EndTime,
                Extend = model.ProductionTaskId==null?0:model.ProductionTaskId,
                ExtendEx = model.ExtendEx == null ? "" : model.ExtendEx,
                Id = model.Id,
                InerTypeId = model.InerTypeId,
                Name = model.Name,
                No = model.No,
                PlanEndTime = model.PlanEndTime,
                PlanStartTime = model.PlanStartTime,
                ProductStatus = model.ProductStatus,
                StartTime = model.StartTime,
                pdfPath = model.pdfPath,
                ProductionSystemId=0,
                RejectReason=model.RejectReason,
                FileIcon=model.FileIcon,
                FilePath=model.FilePath,
                FileSize=model.FileSize==null?0: model.FileSize,
                AssignTime=DateTime.MinValue
            };
        }
        /// <summary>
        /// 与系统类型的转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProductionSystemRecode ConverToProductionSystemRecode(ResProductionSystemRecode model)
        {
            // Status is cast to int, and SelftState is stored as State. An unset date
            // (DateTime.MinValue) is stored as 1900-01-01 instead, so year-1 values never reach
            // the date columns. ChargerId, Type and the productor, debugger and checker ids are
            // not copied back.
            return new ProductionSystemRecode()
            {
                Id=model.Id,
                IsScrap=model.IsScrap,
                No=model.No,                
                ProductionSystemId=model.ProductionSystemId,
                Status=(int)model.Status,
                ProjectId=model.ProjectId,
                SystemName=model.SystemName,
                SystemModel=model.SystemModel,
                InerCheckDate=model.InerCheckDate==DateTime.MinValue?new DateTime(1900,1,1):model.InerCheckDate,
                DeliverDate=model.DeliverDate==DateTime.MinValue? new DateTime(1900, 1, 1):model.DeliverDate,
                CheckDate=model.CheckDate==DateTime.MinValue?new DateTime(1900,1,1):model.CheckDate,
                Remark=model.Remark,
                State=model.SelftState
            };
        }
        /// <summary>
        /// 与历史系统类型的转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private HistoryProductionSystemRecode ConverToHistoryProductionSystemRecode(ProductionSystemRecode model)
        {
            // Snapshots a live system record as history, with ProductionSystemRecodeId holding the
            // live Id. Unlike the response conversion, it also carries IsDelete, IsUsed, SystemNo
            // and ChargerId.
            return new HistoryProductionSystemRecode()
            {
                IsScrap = model.IsScrap,
                No = model.No,
                ProductionSystemId = model.ProductionSystemId,
                ProductionSystemRecodeId = model.Id,
                Status = model.Status,
                IsDelete = model.IsDelete,
                IsUsed = model.IsUsed,
                ProjectId = model.ProjectId,
                SystemName = model.SystemName,
                SystemNo = model.SystemNo,
                SystemModel = model.SystemModel,
                ChargerId = model.ChargerId,
                InerCheckDate = model.InerCheckDate,
                DeliverDate = model.DeliverDate,
                CheckDate = model.CheckDate,
                Remark = model.Remark,
                State=model.State
            };
        }
        /// <summary>
        /// 转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ResProductionSystemRecode ConverToResProductionSystemRecode(ProductionSystemRecode model)
        {
            // A null or unmatched id finds no staff entry, since s.Id == null is false for every
            // item, and the matching name below becomes "". The lookup reads the session's
            // in-memory staff list, not the database.
            StaffInfo productorInfo = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == model.ProductorId);
            StaffInfo debugInfo = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == model.DebugerId);
            StaffInfo checkInfo = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == model.CheckerId);

            // IsScrap and ProductionSystemId are read with .Value and throw when null. Null dates
            // become 1970-01-01, not the 1900-01-01 used in the reverse direction. So a null
            // CheckDate goes out as 1970-01-01, and since that is not DateTime.MinValue,
            // ConverToProductionSystemRecode stores it back as 1970-01-01. The single ChargerId is
            // wrapped in a one-element list, so a null becomes [0]. A null Status becomes
            // StatueType value 0.
            return new ResProductionSystemRecode()
            {
                Id = model.Id,
                IsScrap = model.IsScrap.Value,
                No = model.No,
                ProductionSystemId = model.ProductionSystemId.Value,
                ProductionsystemName = model.SystemName,
                ProductionSystemNo = model.SystemNo,
                ProductionSystemRecodeId = model.Id,
                SystemName = model.SystemName,
                SystemModel = model.SystemModel,
                ProjectId = model.ProjectId == null ? 0 : model.ProjectId.Value,
                CheckDate = model.CheckDate == null ? new DateTime(1970, 1,1) : model.CheckDate.Value,
                ChargerId = new List<int>()
                {
                    model.ChargerId == null ? 0 : model.ChargerId.Value
                },
                InerCheckDate = model.InerCheckDate == null ? new DateTime(1970, 1, 1) : model.InerCheckDate.Value,
                DeliverDate = model.DeliverDate == null ? new DateTime(1970, 1, 1) : model.DeliverDate.Value,
                Status = (StatueType)(model.Status == null ? 0 : model.Status.Value),
                Remark = model.Remark,
                SelftState = model.State == null ? 0 : (int)model.State.Value,
                Type = model.Type == null ? (int)0 : model.Type.Value,
                ProductorId = model.ProductorId == null ? 0 : model.ProductorId.Value,
                ProductorName = productorInfo == null ? "" : productorInfo.Name,
                DebugerId = model.DebugerId == null ? 0 : model.DebugerId.Value,
                DebugerName = debugInfo == null ? "" : debugInfo.Name,
                CheckerId = model.CheckerId == null ? 0 : model.CheckerId.Value,
                CheckerName = checkInfo == null ? "" : checkInfo.Name

            };
        }

        #endregion 
    }
}
