/*
 * Maps repair orders, their files, equipment changes, deal records and delivery records between
 * database entities and model objects, and runs their create, update, delete and paged query
 * operations. Each public method opens its own SYLEROCarManagerEntities context. Write paths that
 * touch several tables wrap that context in a TransactionScope, so their saves commit together
 * only when Complete is reached. Read paths load whole lookup tables into lists once and pass them
 * to ConverToRepairOrderInfo, which joins them in memory for each order. Stored dates use 1
 * January 1900 for "no date", which the converters translate to and from DateTime.MinValue, and
 * status changes cascade into dispatch, platform config, unqualified-device and production system
 * records.
 */
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Common;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Service for repair orders whose only state is the platform car config service field below.
    /// Each call works against a fresh data context, so results depend only on the database, the
    /// arguments and the shared project list in Session.Instance.
    /// </summary>
    public class RepairOrderService : IRepairOrderService
    {
        #region 私有类
        /// <summary>
        /// Helper service used by ChangeStatus to look up and advance the platform car config
        /// record tied to an order once it reaches RepairComplete. It is created once per
        /// RepairOrderService instance.
        /// </summary>
        private RepairPlatformCarInfoConfigService repairPlatformCarInfoConfigService = new RepairPlatformCarInfoConfigService();
        /// <summary>
        /// 类型转换：维修单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private RepairOrder ConverToRepairOrder(RepairOrderInfo model)
        {
            // Builds a new entity from the model. Every date equal to DateTime.MinValue is stored
            // as 1 January 1900, so an unset PlanDealEndDate is written as 1900-01-01, which
            // ConverToRepairOrderInfo maps back to MinValue. Status is stored as its int value and
            // CanRepetition as 1 or 0. AddRepairOrderInfo overrides the Status afterwards.
            return new RepairOrder
            {
                ActualEndDate = model.ActualEndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ActualEndDate,
                ActualStartDate = model.ActualStartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ActualStartDate,
                AssignorDate = model.AssignorDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.AssignorDate,
                AssignorId = model.AssignorId,
                DispatchInfoId = model.DispatchInfoId,
                Contacts = model.Contacts,
                ContactWayOne = model.ContactWayOne,
                ContactWayTwo = model.ContactWayTwo,
                CustomerInfoId = model.CustomerInfoId,
                DealStaffId = model.DealStaffId,
                Description = model.Description,
                PauseStaute = model.PauseStaute,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                DealRemrk = model.Remake,
                PlanDealEndDate = model.PlanDealEndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanDealEndDate,
                PlanDealStartDate = model.PlanDealStartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanDealStartDate,
                PlatCarConfigId = model.PlatCarConfigId,
                PlatformSystemId = model.PlatformSystemId,
                Remake = model.Remake,
                Status = (int)model.Status,
                SubmitDate = model.SubmitDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SubmitDate,
                SubmitStaffId = model.SubmitStaffId,
                CanRepetition = model.CanRepetition ? 1 : 0,
                CourierNo = model.CourierNo,
                DealWay = model.DealWay,
                DeliveryDate = model.DeliveryDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DeliveryDate,
                LogisticsCompany = model.LogisticsCompany,
                ProductionId = model.ProductionId,
                RepetitionWay = model.RepetitionWay,
                ReworkDate = model.ReworkDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ReworkDate,
                ReworkStatus = model.ReworkStatus,

                PlatformSystemName = model.PlatformSystemName,
                PlatformSystemModel = model.SysteamModel,
                SerialNo = model.SerialNo,
                NewNo = model.NewNo,
                
                ProjectId = model.ProjectId,
                SolutionRemark=model.SolutionRemark,
                Type=model.Type,
                Pay=model.Pay
            };
        }
        /// <summary>
        /// Turns a stored order into a model by joining it with lookup lists the caller has already
        /// loaded, so no database queries run here. Each lookup is a FirstOrDefault on Id, and an
        /// unmatched id yields an empty name rather than an error. Callers must pass non-null
        /// lists, though empty ones are fine.
        /// </summary>
        private RepairOrderInfo ConverToRepairOrderInfo(RepairOrder model,
            List<StaffInfo> staffInfos,
            List<CustomerInfo> customers,
            List<PlatformCarInfoConfig> platCarconfigs,
            List<PlatformProductionSystemInfo> platSystems,
            List<SystemInfo> systems, List<RepairOrderFile> repaieFiles, List<RepairEquipment> repairEquipments, List<ProductionInfo> productions)
        {
            // The assignor, handler and submitter names all come from the same staff list. A null
            // id on the order never matches, which leaves the name empty.
            var assignorStaff = staffInfos.FirstOrDefault(s => s.Id == model.AssignorId);
            var customer = customers.FirstOrDefault(c => c.Id == model.CustomerInfoId);
            var dealStaff = staffInfos.FirstOrDefault(s => s.Id == model.DealStaffId);
            var submitStaff = staffInfos.FirstOrDefault(s => s.Id == model.SubmitStaffId);
            var platCarconfig = platCarconfigs.FirstOrDefault(c => c.Id == model.PlatCarConfigId);
            // The platform production system is looked up first because the SystemInfo is reached
            // through its SystemId. With no platform system, system stays null and the model falls
            // back to the name and model stored on the order.
            PlatformProductionSystemInfo platsystem = platSystems.FirstOrDefault(s => s.Id == model.PlatformSystemId);
            SystemInfo system = null;
            if (platsystem != null)
                system = systems.FirstOrDefault(s => s.Id == platsystem.SystemId);
            // Keeps only files whose RepairOrderId equals this order's Id out of the full file
            // list. A null icon becomes an empty byte array, a null size becomes 0, and a null
            // Type becomes RepairStatus.None.
            List<RepairOrderFileInfo> repairFileInfos = new List<RepairOrderFileInfo>();
            foreach (var item in repaieFiles.Where(f => f.RepairOrderId == model.Id))
            {
                repairFileInfos.Add(new RepairOrderFileInfo()
                {
                    FileIcon = item.FileIcon == null ? new byte[] { } : item.FileIcon,
                    FileName = item.FileName,
                    FilePath = item.FilePath,
                    FileSize = item.FileSize.HasValue ? item.FileSize.Value : 0,
                    RepairOrderId = item.RepairOrderId.HasValue ? item.RepairOrderId : 0,
                    Type = item.Type.HasValue ? (RepairStatus)item.Type.Value : RepairStatus.None
                });
            }

            // Equipment rows for this order are filtered from the full list and converted through
            // the entity-to-info overload of ConverToRepairEquipment.
            List<RepairEquipmentInfo> RepairEquipmentInfos = new List<RepairEquipmentInfo>();
            foreach (var item in repairEquipments.Where(e => e.RepairOrderId == model.Id))
            {
                RepairEquipmentInfos.Add(ConverToRepairEquipment(item));
            }
            // The project is resolved in two steps: first through the production's ProjectId,
            // then, only if that finds nothing and the order's ProjectId is above 0, through the
            // order's own ProjectId. For example, a production pointing at project 5 and an order
            // carrying ProjectId 7 gives project 5, as long as 5 is in the list.
            var production = productions.FirstOrDefault(p => p.Id == model.ProductionId);
            ProjectManagement project = null;
            if (production != null)
            {
                // Projects come from the list held by Session.Instance, not from this context. An
                // order's project name therefore reflects whatever that shared list holds at the
                // time of the call.
                project = Session.Instance.AllProjectInfos.FirstOrDefault(p => p.Id == production.ProjectId);
            }
            if (project == null && model.ProjectId > 0)
            {
                project = Session.Instance.AllProjectInfos.FirstOrDefault(p => p.Id == model.ProjectId);
            }
            // Nullable ids become 0 when absent, and dates equal to 1900-01-01 become
            // DateTime.MinValue. ActualEndDate, ActualStartDate, AssignorDate, PlanDealEndDate,
            // PlanDealStartDate, SubmitDate and Status read .Value directly, so the stored row
            // must have them set; DeliveryDate and ReworkDate also check HasValue. A null Pay
            // becomes -1, the same value that means "no pay filter" in the paged query.
            var repo = new RepairOrderInfo()
            {
                ActualEndDate = model.ActualEndDate.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.ActualEndDate.Value,
                ActualStartDate = model.ActualStartDate.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.ActualStartDate.Value,
                AssignorDate = model.AssignorDate.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.AssignorDate.Value,
                AssignorId = model.AssignorId.HasValue ? model.AssignorId.Value : 0,
                Contacts = model.Contacts,
                ContactWayOne = model.ContactWayOne,
                ContactWayTwo = model.ContactWayTwo,
                CustomerInfoId = model.CustomerInfoId.HasValue ? model.CustomerInfoId.Value : 0,
                DealStaffId = model.DealStaffId.HasValue ? model.DealStaffId.Value : 0,
                Description = model.Description,
                PauseStaute = model.PauseStaute.HasValue ? model.PauseStaute.Value : 0,
                Id = model.Id,
                Name = model.Name,
                No = model.No,

                DispatchInfoId = model.DispatchInfoId.HasValue ? model.DispatchInfoId.Value : 0,
                PlanDealEndDate = model.PlanDealEndDate.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.PlanDealEndDate.Value,
                PlanDealStartDate = model.PlanDealStartDate.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.PlanDealStartDate.Value,
                PlatCarConfigId = model.PlatCarConfigId.HasValue ? model.PlatCarConfigId.Value : 0,
                PlatformSystemId = model.PlatformSystemId.HasValue ? model.PlatformSystemId.Value : 0,
                Remake = model.Remake,
                Status = (RepairStatus)model.Status.Value,
                SubmitDate = model.SubmitDate.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.SubmitDate.Value,
                SubmitStaffName = submitStaff == null ? "" : submitStaff.Name,
                SubmitStaffId = model.SubmitStaffId.HasValue ? model.SubmitStaffId.Value : 0,
                AssignorName = assignorStaff == null ? "" : assignorStaff.Name,
                CarNo = platCarconfig == null ? "" : platCarconfig.CarNo,
                CustomerName = customer == null ? "" : customer.Name,
                DealStaffName = dealStaff == null ? "" : dealStaff.Name,
                PlatformSystemName = platsystem == null ? model.PlatformSystemName : platsystem.Name,
                platformSystemNo = platsystem == null ? "" : platsystem.No,
                DealRemrk = model.DealRemrk,
                FileInfos = repairFileInfos,
                SerialNo = model.SerialNo,
                RepairEquipmentInfos = RepairEquipmentInfos,
                CanRepetition = model.CanRepetition == 1,
                CourierNo = model.CourierNo,
                DealWay = model.DealWay,
                DeliveryDate = model.DeliveryDate.HasValue && model.DeliveryDate != new DateTime(1900, 1, 1) ? model.DeliveryDate.Value : DateTime.MinValue,
                LogisticsCompany = model.LogisticsCompany,
                ProductionId = model.ProductionId.HasValue ? model.ProductionId.Value : 0,
                ProductionName = production == null ? "" : production.Name,
                RepetitionWay = model.RepetitionWay,
                ReworkDate = model.ReworkDate.HasValue && model.ReworkDate != new DateTime(1900, 1, 1) ? model.ReworkDate.Value : DateTime.MinValue,
                ReworkStatus = model.ReworkStatus,
                ProjectId = project == null ? 0 : project.Id,
                ProjectName = project == null ? "" : project.ProjectName,
                SysteamModel = system == null ? model.PlatformSystemModel : system.Model,
                NewNo = model.NewNo,
                Type = model.Type.HasValue ? model.Type.Value : 0,
                SolutionRemark=model.SolutionRemark,
                Pay=model.Pay.HasValue?model.Pay.Value:-1
            };
            return repo;
        }

        /// <summary>
        /// 类型转换：维修文件
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private RepairOrderFile ConverToRepairOrderFile(RepairOrderFileInfo model)
        {
            // Copies a file model into a new entity and stores the RepairStatus Type as its int
            // value. RepairOrderId is taken as given, so AddRepairOrderInfo and
            // ModifyRepairOrderInfo set it on the file themselves.
            return new RepairOrderFile()
            {
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize,
                Id = model.Id,
                RepairOrderId = model.RepairOrderId,
                Type = (int)model.Type
            };
        }
        /// <summary>
        /// 类型转换：处理记录
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private RepairOrderDealRecode ConverToRepairOrderDealRecode(RepairOrderInfo model)
        {
            // Builds the history row that ChangeStatus writes. It is stamped with the current
            // local time, names the handler (DealStaffId) as the person, uses DealRemrk as the
            // reason and records the status being set.
            return new RepairOrderDealRecode()
            {
                DealDate = DateTime.Now,
                DealPersonId = model.DealStaffId,
                Reason = model.DealRemrk,
                Remake = model.Remake,
                RepairOrderId = model.Id,
                Status = (int)model.Status
            };
        }
        /// <summary>
        /// 设备转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private RepairEquipment ConverToRepairEquipment(RepairEquipmentInfo model)
        {
            // The stored InerTypeId column holds one of two model fields depending on the type:
            // InerTypeId for EquipemtType.Config and GroupId for every other type. StaffId and
            // Type values at or below 0 are stored as 0. ObjId goes to PlatDeviceId and FK_Id goes
            // to DeviceId.
            return new RepairEquipment()
            {
                DeviceId = model.FK_Id,
                NewDeviceId = model.NewObjId,
                PlatformSystemId = model.PlatSystemId,
                Id = model.Id,
                InerTypeId = model.Type == EquipemtType.Config ? model.InerTypeId : model.GroupId,
                NewSerialNumber = model.NewSerialNumber,
                NewModel = model.NewModel,
                NewName = model.NewName,
                NewNo = model.NewNo,
                OldModel = model.OldModel,
                OldName = model.OldeName,
                OldNo = model.OldeNo,
                MainParameter = model.MainParameter,
                StaffId = model.StaffId <= 0 ? 0 : model.StaffId,
                Type = (int)model.Type <= 0 ? 0 : (int)model.Type,
                OldSerialNumber = model.OldSerialNumber,
                Operation = (int)model.Operation,
                RepairOrderId = model.RepairOrderId,
                NewBran=model.NewBrand,
                OldBran=model.OldBrand,
                PlatDeviceId=model.ObjId
            };
        }
        /// <summary>
        /// 设备转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private RepairEquipmentInfo ConverToRepairEquipment(RepairEquipment model)
        {
            // Reverses the mapping above by numeric Type. For Type 2, InerTypeId is 0 and the
            // stored column goes to GroupId; for Type 1, GroupId is 0 and the column goes to
            // InerTypeId; any other type, including null, fills both. Operation reads .Value, so
            // it must be stored. PlanTaskId is filled with the repair order id.
            return new RepairEquipmentInfo()
            {
                ObjId = model.PlatDeviceId.HasValue?model.PlatDeviceId.Value:0,
                NewObjId = model.NewDeviceId.HasValue?model.NewDeviceId.Value:0,
                Id = model.Id,
                InerTypeId = model.Type == 2 ? 0 : model.InerTypeId.HasValue ? model.InerTypeId.Value : 0,
                GroupId = model.Type == 1 ? 0 : model.InerTypeId.HasValue ? model.InerTypeId.Value : 0,
                NewSerialNumber = model.NewSerialNumber,
                NewModel = model.NewModel,
                NewName = model.NewName,
                NewNo = model.NewNo,
                OldSerialNumber = model.OldSerialNumber,
                OldeName = model.OldName,
                OldeNo = model.OldNo,
                OldModel = model.OldModel,
                StaffId = model.StaffId.HasValue ? model.StaffId.Value : 0,
                Operation = (OperationType)model.Operation.Value,
                RepairOrderId = model.RepairOrderId.HasValue ? model.RepairOrderId.Value : 0,
                Type = model.Type.HasValue ? (EquipemtType)model.Type.Value : 0,
                PlatSystemId = model.PlatformSystemId.HasValue ? model.PlatformSystemId.Value : 0,
                FK_Id = model.DeviceId.HasValue ? model.DeviceId.Value : 0,
                MainParameter = model.MainParameter,
                NewBrand=model.NewBran,
                OldBrand=model.OldBran,
                PlanTaskId=model.RepairOrderId.HasValue?model.RepairOrderId.Value:0
            };
        }
        /// <summary>
        /// 处理记录转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private RepairOrderDealRecodeInfo ConverToRepairOrderDealRecodeInfo(RepairOrderDealRecode model, List<StaffInfo> staffInfos)
        {
            // Resolves the handler name from the preloaded staff list, and a missing person leaves
            // the name empty. A null or 1900-01-01 DealDate becomes DateTime.MinValue, and Status
            // reads .Value.
            var dealStaff = staffInfos.FirstOrDefault(s => s.Id == model.DealPersonId);
            return new RepairOrderDealRecodeInfo()
            {
                DealDate = model.DealDate.HasValue && model.DealDate != new DateTime(1900, 1, 1) ? model.DealDate.Value : DateTime.MinValue,
                DealPersonId = model.DealPersonId.HasValue ? model.DealPersonId.Value : 0,
                DealPersonName = dealStaff == null ? "" : dealStaff.Name,
                Id = model.Id,
                Reason = model.Reason,
                Remake = model.Remake,
                RepairOrderId = model.RepairOrderId.HasValue ? model.RepairOrderId.Value : 0,
                Status = (RepairStatus)model.Status.Value
            };
        }
        /// <summary>
        /// 返修转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ResRepairDeliveryInfo ConverToResRepairDeliveryInfo(RepairDeliveryInfo model, List<StaffInfo> staffInfos)
        {
            // Resolves the delivery person's name from the preloaded staff list. A null or
            // 1900-01-01 DeliveryDateTime becomes DateTime.MinValue. The stored double FileSize is
            // truncated to int, so 2048.7 becomes 2048.
            var staff = staffInfos.FirstOrDefault(s => s.Id == model.DeliveryPersonId);
            return new ResRepairDeliveryInfo()
            {
                CourierNo = model.CourierNo,
                DeliveryDateTime = model.DeliveryDateTime.HasValue ? model.DeliveryDateTime.Value == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.DeliveryDateTime.Value : DateTime.MinValue,
                DeliveryPersonId = model.DeliveryPersonId,
                DeliveryPersonName = staff == null ? "" : staff.Name,
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize.HasValue ? (int)model.FileSize.Value : 0,
                Id = model.Id,
                LogisticsCompany = model.LogisticsCompany,
                RepairOrderId = model.RepairOrderId,
                RepairOrderNo = model.RepairOrderNo,
                Address = model.Address,
                Receiver = model.Receiver,
                ReceiverConnecte = model.ReceiverConnecte
            };
        }

        /// <summary>
        /// 返修转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private RepairDeliveryInfo ConverToRepairDeliveryInfo(ResRepairDeliveryInfo model)
        {
            // Inverse of the conversion above: a DateTime.MinValue delivery time is stored as
            // 1900-01-01, and the int file size is widened to double. Id is not copied;
            // AddRepairDeliveryInfo reads it from the entity after saving.
            return new RepairDeliveryInfo()
            {
                CourierNo = model.CourierNo,
                DeliveryDateTime = model.DeliveryDateTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DeliveryDateTime,
                DeliveryPersonId = model.DeliveryPersonId,
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = (double)model.FileSize,
                LogisticsCompany = model.LogisticsCompany,
                RepairOrderId = model.RepairOrderId,
                RepairOrderNo = model.RepairOrderNo,
                Address = model.Address,
                Receiver = model.Receiver,
                ReceiverConnecte = model.ReceiverConnecte
            };
        }
        #endregion
        /// <summary>
        /// 新增维修单
        /// </summary>
        /// <param name="model">新增信息</param>
        /// <returns>是否成功</returns>
        public int AddRepairOrderInfo(RepairOrderInfo model)
        {
            try
            {
                // Both SaveChanges calls below run inside one TransactionScope. If anything throws
                // before Complete, disposing the scope rolls back the order row as well as the
                // files.
                using (TransactionScope trans = new TransactionScope())
                {
                    using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                    {
                        var newRepairOrder = ConverToRepairOrder(model);
                        // Whatever status the caller sent, a new order always starts as Submited.
                        newRepairOrder.Status = (int)RepairStatus.Submited;
                        dataContext.RepairOrders.Add(newRepairOrder);
                        // This first save fills newRepairOrder.Id with the stored key, which the
                        // file rows below are given as their RepairOrderId.
                        dataContext.SaveChanges();
                        int repairId = newRepairOrder.Id;
                        //添加
                        model.FileInfos.ForEach(f =>
                        {
                            // model.FileInfos must be a non-null list. Each file is converted, and
                            // its RepairOrderId is overwritten with the new order's Id whatever
                            // the caller put there.
                            RepairOrderFile newFile = ConverToRepairOrderFile(f);
                            newFile.RepairOrderId=repairId;
                            dataContext.RepairOrderFiles.Add(newFile);
                        });
                        dataContext.SaveChanges();
                        trans.Complete();
                        // Returns the new order's Id. Failures surface as exceptions, because the
                        // catch block only rethrows.
                        return repairId;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改状态
        /// </summary>
        /// <param name="model">维修单实体</param>
        /// <returns>是否修改成功</returns>
        public bool ChangeStatus(RepairOrderInfo model)
        {
            try
            {
                // This method uses no TransactionScope, so each SaveChanges below commits as soon
                // as it runs. A failure in a later step leaves the earlier saved changes in place.
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    var repair = dataContext.RepairOrders.FirstOrDefault(f => f.Id == model.Id);

                    // Returns false when the order id is unknown, and nothing else is changed in
                    // that case.
                    if (repair == null)
                        return false;
                    // The new status is written as its int value before the checks below, which
                    // compare that numeric value.
                    repair.Status = (int)model.Status;

                    // Status values 2 and 9 both stamp ConfirmDate with the current time; any
                    // other value leaves ConfirmDate unchanged.
                    if (repair.Status == 2)
                    {
                        repair.ConfirmDate=DateTime.Now;
                    }
                    if (repair.Status == 9)
                    {
                        repair.ConfirmDate=DateTime.Now;
                    }
                    // Only statuses numerically above 2 add a deal-record history row. Statuses 0,
                    // 1 and 2 change the order without one.
                    if ((int)model.Status > 2)
                    {
                        dataContext.RepairOrderDealRecodes.Add(ConverToRepairOrderDealRecode(model));
                    }

                    // Saved before the RepairComplete checks so that the dispatch query below
                    // already sees this order's new status.
                    dataContext.SaveChanges();
                    if (model.Status == RepairStatus.RepairComplete)
                    {
                        // The dispatch is marked RepairComplete only when no order with the same
                        // DispatchInfoId still has a status below 6. For example, if another order
                        // on that dispatch is still at status 3, it is found here and the dispatch
                        // is left unchanged.
                        var other = dataContext.RepairOrders.Where(r => r.DispatchInfoId == model.DispatchInfoId).Where(r => r.Status < 6).FirstOrDefault();
                        if (other == null)
                        {
                            var dispatch = dataContext.DispatchInfoes.FirstOrDefault(d => d.Id == model.DispatchInfoId);
                            if (dispatch != null)
                            {
                                dispatch.Status = (int)ProjectStatusEnum.RepairComplete;
                            }
                        }
                        // The linked platform car config record is advanced through the separate
                        // config service, which records the logged-in staff member as approver and
                        // sets the status to RepairEnd. When no such record exists, this step is
                        // skipped.
                        var plat = repairPlatformCarInfoConfigService.GetRepairPlatformCarInfoConfigInfo(repair.Id, RepairPlatformCarInfoConfigType.RepairOrder);
                        if (plat != null)
                        {
                            plat.RepairApproveStaffId = model.LoginStaffId;
                            plat.Status = ProjectStatusEnum.RepairEnd;
                            repairPlatformCarInfoConfigService.ChangeStatus(plat);
                        }

                        // Each returned device tied to this order (Type 0, F_KId equal to the
                        // order id) that is flagged to go back to purchasing is reflected in an
                        // unqualified-device record, looked up by RepairOrderId. If none exists, a
                        // new one is added with source 1, status 1 and 1900-01-01 placeholder
                        // dates; otherwise its factory and quantity are overwritten with this
                        // device's values.
                        foreach (var reback in dataContext.RebackDevices.Where(r => r.Type == 0 && r.F_KId == model.Id && r.IsBackToPurchase == 1))
                        {
                            var unqualied = dataContext.DeviceOfUnqualifieds.FirstOrDefault(q => q.RepairOrderId == model.Id);
                            if (unqualied == null)
                            {
                                dataContext.DeviceOfUnqualifieds.Add(new DeviceOfUnqualified()
                                {
                                    CreateDateTime = DateTime.Now,
                                    DealDateTime = new DateTime(1900, 1, 1),
                                    DelContent = "",
                                    DeviceId = reback.DeviceId,
                                    FactoryId = reback.FactoryInfoId,
                                    PlantaskId = 0,
                                    RepairOrderId = model.Id,
                                    Source = 1,
                                    Status = 1,
                                    Num=reback.Num,
                                    QualityDateTime=new DateTime(1900,1,1),
                                    QulityContent=""
                                });
                            } else
                            {
                                unqualied.FactoryId = reback.FactoryInfoId;
                                unqualied.Num = reback.Num;
                            }

                            // When the repair swapped in a system with a different serial number,
                            // the production record for the old number is marked scrapped and the
                            // one for the new number is moved to the order's project. The save
                            // here commits those changes on each pass of the loop.
                            if (!string.IsNullOrEmpty(model.NewNo)&&model.NewNo!=model.SerialNo)
                            {
                                var oldpro = dataContext.ProductionSystemRecodes.FirstOrDefault(p => p.No == model.SerialNo);
                                var newpro = dataContext.ProductionSystemRecodes.FirstOrDefault(p => p.No == model.NewNo);
                                if (oldpro != null)
                                    oldpro.IsScrap = 1;
                                    
                                if (newpro != null)
                                    newpro.ProjectId = model.ProjectId;
                                dataContext.SaveChanges();
                            }

                        }


                        #region 处理维修合格
                        // The production record's state follows ReworkStatus, matched on exact
                        // Chinese strings. "换新" (replaced with new) sets the record for NewNo to
                        // state 3 with CheckDate taken from DeliveryDate; "报废" (scrapped) sets the
                        // SerialNo record to 5; "维修完成" (repair finished) sets it to 3. Any other
                        // text, or no record for SerialNo, leaves the states unchanged.
                        var production = dataContext.ProductionSystemRecodes.FirstOrDefault(p => p.No == model.SerialNo);
                        if (production != null)
                        {
                            switch (model.ReworkStatus)
                            {
                                case "换新":
                                    var newpro = dataContext.ProductionSystemRecodes.FirstOrDefault(p => p.No == model.NewNo);
                                    if (newpro != null)
                                    {
                                        newpro.State = 3;
                                        newpro.CheckDate = model.DeliveryDate;
                                    }
                                    break;
                                case "报废":
                                    production.State = 5;
                                    break;
                                case "维修完成":
                                    production.State = 3;
                                    break;
                            }

                        }
                        #endregion
                    }
                    // For any status at or after PlatformConfirm in the enum's order, with a
                    // serial number given, a production system record for SerialNo is made to
                    // exist. A missing one is created with state 1 from the order's project,
                    // system name, model and number, and saved at once; an existing one gets its
                    // SystemNo set to the serial number.
                    if(model.Status>=RepairStatus.PlatformConfirm&&!string.IsNullOrEmpty(model.SerialNo))
                    {
                        var pro=dataContext.ProductionSystemRecodes.FirstOrDefault(s=>s.No==model.SerialNo);
                        if(pro==null)
                        {
                            pro=dataContext.ProductionSystemRecodes.Add(new ProductionSystemRecode() {No=model.SerialNo,ProjectId=model.ProjectId,SystemModel=model.SysteamModel,
                                                                                            SystemName=model.PlatformSystemName,SystemNo=model.platformSystemNo,State=1,Type=model.Type});
                            dataContext.SaveChanges();
                        }else
                        {
                            pro.SystemNo=model.SerialNo;
                        }
                        // PlatformConfirm also sets the record's state to 4. ConfirmDate here and
                        // SolutionDate below are written to the passed-in model, not to the stored
                        // order row, so only the caller sees them.
                        if(model.Status==RepairStatus.PlatformConfirm)
                        {
                            pro.State=4;
                            model.ConfirmDate=DateTime.Now;
                        }
                        if(model.Status==RepairStatus.OnSolution)
                        {
                            model.SolutionDate=DateTime.Now;
                        }
                    }

                    // SaveChanges returns a count that is never negative, so this returns true
                    // whenever no exception is thrown.
                    return dataContext.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改挂起状态
        /// </summary>
        /// <param name="model">实体</param>
        /// <returns>是否成功</returns>
        public bool ChangePauseStatus(RepairOrderInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Only PauseStaute is copied from the model. The method returns false for an
                    // unknown order id and true otherwise, because a saved count of 0 still passes
                    // the check.
                    var repair = dataContext.RepairOrders.FirstOrDefault(f => f.Id == model.Id);

                    if (repair == null)
                        return false;

                    repair.PauseStaute = model.PauseStaute;

                    return dataContext.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 维修完成修改平台挂接状态
        /// </summary>
        /// <param name="model">维修单实体</param>
        /// <returns>是否成功</returns>
        public bool ModifyPlatformConfigByRepairOrderInfo(RepairOrderInfo model)
        {
            try
            {
                using (TransactionScope trans = new TransactionScope())
                {
                    using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                    {
                        // Replays the repair's equipment changes onto the platform's live
                        // configuration inside one transaction. When PlatCarConfigId matches no
                        // config, it returns false and nothing is saved.
                        var paltconfig = dataContext.PlatformCarInfoConfigs.FirstOrDefault(c => c.Id == model.PlatCarConfigId);

                        if (paltconfig == null)
                            return false;

                        // The config is marked with status 1, and the logged-in staff member and
                        // the current time are recorded as applicant and application date.
                        paltconfig.Status = 1;
                        paltconfig.AplicationId = model.LoginStaffId;
                        paltconfig.ApplicationDate = DateTime.Now;

                        #region （局部，整体） 维修镜像
                        // Each equipment change is applied by its Type and Operation. Delete
                        // removes the platform row whose Id equals ObjId, Insert adds a new row,
                        // and Modify (plus Check for every type except Device) rewrites the row
                        // found by ObjId. Operations with no case for a type, such as Check on a
                        // Device, do nothing, and all changes are only tracked until the single
                        // save after the loop.
                        model.RepairEquipmentInfos.ForEach(e =>
                        {
                            switch (e.Type)
                            {
                                case EquipemtType.Device:
                                    switch (e.Operation)
                                    {
                                        case OperationType.Delete:
                                            // Delete and Modify expect ObjId to name an existing
                                            // row, because the lookup result is used without a
                                            // null check.
                                            PlatformEquipment platFormEquiment = dataContext.PlatformEquipments.FirstOrDefault(d => d.Id == e.ObjId);
                                            dataContext.PlatformEquipments.Remove(platFormEquiment);
                                            break;
                                        case OperationType.Insert:
                                            // A new device row takes its device from FK_Id, its
                                            // name, number, model and serial number from the New
                                            // fields, and InerTypeId as its config group.
                                            dataContext.PlatformEquipments.Add(new PlatformEquipment()
                                            {
                                                DeviceId = e.FK_Id,
                                                MainParameter = e.MainParameter,
                                                Model = e.NewModel,
                                                Name = e.NewName,
                                                No = e.NewNo,
                                                SerialNumber = e.NewSerialNumber,
                                                PlatformConfigGorupId = e.InerTypeId
                                            });
                                            break;
                                        case OperationType.Modify:
                                            var old = dataContext.PlatformEquipments.FirstOrDefault(d => d.Id == e.ObjId);
                                            old.MainParameter = e.MainParameter;
                                            old.Model = e.NewModel;
                                            old.Name = e.NewName;
                                            old.No = e.NewNo;
                                            old.PlatformConfigGorupId = e.InerTypeId;
                                            old.SerialNumber = e.NewSerialNumber;
                                            old.DeviceId = e.FK_Id;
                                            break;
                                    }
                                    break;
                                // Document rows link a document to a config group. Modify and
                                // Check both repoint the row at FK_Id and the given group.
                                case EquipemtType.Document:
                                    switch (e.Operation)
                                    {
                                        case OperationType.Delete:
                                            PlatformDocment doc = dataContext.PlatformDocments.FirstOrDefault(d => d.Id == e.ObjId);
                                            dataContext.PlatformDocments.Remove(doc);
                                            break;
                                        case OperationType.Insert:
                                            dataContext.PlatformDocments.Add(new PlatformDocment()
                                            {
                                                DocmentId = e.ObjId,
                                                PlatformConfigGorupId = e.InerTypeId
                                            });
                                            break;
                                        case OperationType.Modify:
                                        case OperationType.Check:
                                            var docnew = dataContext.PlatformDocments.FirstOrDefault(d => d.Id == e.ObjId);
                                            docnew.PlatformConfigGorupId = e.InerTypeId;
                                            docnew.DocmentId = e.FK_Id;
                                            break;
                                    }
                                    break;
                                case EquipemtType.SoftWare:
                                    switch (e.Operation)
                                    {
                                        case OperationType.Delete:
                                            PlatformSoftWare soft = dataContext.PlatformSoftWares.FirstOrDefault(d => d.Id == e.ObjId);
                                            dataContext.PlatformSoftWares.Remove(soft);
                                            break;
                                        case OperationType.Insert:
                                            dataContext.PlatformSoftWares.Add(new PlatformSoftWare()
                                            {
                                                SoftWareId = e.ObjId,
                                                PlatformConfigGorupId = e.InerTypeId
                                            });
                                            break;
                                        case OperationType.Modify:
                                        case OperationType.Check:
                                            var softnew = dataContext.PlatformSoftWares.FirstOrDefault(d => d.Id == e.ObjId);
                                            softnew.PlatformConfigGorupId = e.InerTypeId;
                                            softnew.SoftWareId = e.FK_Id;
                                            break;
                                    }
                                    break;
                                // System software rows take FK_Id as the software and carry
                                // InerTypeId and NewNo as their inner type and number, set the
                                // same way on insert and on update.
                                case EquipemtType.System:
                                    switch (e.Operation)
                                    {
                                        case OperationType.Delete:
                                            PlatformSystemSoftWare systemSoftwre = dataContext.PlatformSystemSoftWares.FirstOrDefault(d => d.Id == e.ObjId);
                                            dataContext.PlatformSystemSoftWares.Remove(systemSoftwre);
                                            break;
                                        case OperationType.Insert:
                                            dataContext.PlatformSystemSoftWares.Add(new PlatformSystemSoftWare()
                                            {
                                                SoftWareId = e.FK_Id,
                                                InerTypeId = e.InerTypeId,
                                                No = e.NewNo
                                            });
                                            break;
                                        case OperationType.Modify:
                                        case OperationType.Check:
                                            var newsoft = dataContext.PlatformSystemSoftWares.FirstOrDefault(d => d.Id == e.ObjId);
                                            newsoft.InerTypeId = e.InerTypeId;
                                            newsoft.SoftWareId = e.FK_Id;
                                            newsoft.No = e.NewNo;
                                            break;
                                    }
                                    break;
                                // Config rows link a device (FK_Id) to a platform system
                                // (PlatSystemId) with inner type InerTypeId and number NewNo, set
                                // the same way on insert and on update.
                                case EquipemtType.Config:
                                    switch (e.Operation)
                                    {
                                        case OperationType.Delete:
                                            PlatformSystemDevice device = dataContext.PlatformSystemDevices.FirstOrDefault(d => d.Id == e.ObjId);
                                            dataContext.PlatformSystemDevices.Remove(device);
                                            break;
                                        case OperationType.Insert:
                                            dataContext.PlatformSystemDevices.Add(new PlatformSystemDevice()
                                            {
                                                DeviceId = e.FK_Id,
                                                InnerTypeId = e.InerTypeId,
                                                No = e.NewNo,
                                                PlatformSystemId = e.PlatSystemId
                                            });
                                            break;
                                        case OperationType.Modify:
                                        case OperationType.Check:
                                            var olddevice = dataContext.PlatformSystemDevices.FirstOrDefault(d => d.Id == e.ObjId);
                                            olddevice.InnerTypeId = e.InerTypeId;
                                            olddevice.DeviceId = e.FK_Id;
                                            olddevice.No = e.NewNo;
                                            olddevice.PlatformSystemId = e.PlatSystemId;
                                            break;
                                    }
                                    break;
                                // System document rows follow the system software case, with a
                                // document id in place of the software id.
                                case EquipemtType.SystemDoc:
                                    switch (e.Operation)
                                    {
                                        case OperationType.Delete:
                                            PlatformSystemDocment docment = dataContext.PlatformSystemDocments.FirstOrDefault(d => d.Id == e.ObjId);
                                            dataContext.PlatformSystemDocments.Remove(docment);
                                            break;
                                        case OperationType.Insert:
                                            dataContext.PlatformSystemDocments.Add(new PlatformSystemDocment()
                                            {
                                                DocmentId = e.FK_Id,
                                                InerTypeId = e.InerTypeId,
                                                No = e.NewNo
                                            });
                                            break;
                                        case OperationType.Modify:
                                        case OperationType.Check:
                                            var docmentremove = dataContext.PlatformSystemDocments.FirstOrDefault(d => d.Id == e.ObjId);
                                            docmentremove.InerTypeId = e.InerTypeId;
                                            docmentremove.DocmentId = e.FK_Id;
                                            docmentremove.No = e.NewNo;
                                            break;
                                    }
                                    break;
                                // Parameter rows reuse the equipment fields: NewName is the item
                                // name, NewNo the item value and NewSerialNumber the remark. A
                                // change with NewName "Voltage" and NewNo "24" therefore yields
                                // the item Voltage = 24.
                                case EquipemtType.SystemCnfig:
                                    switch (e.Operation)
                                    {
                                        case OperationType.Delete:
                                            PlatformParameter parameter = dataContext.PlatformParameters.FirstOrDefault(d => d.Id == e.ObjId);
                                            dataContext.PlatformParameters.Remove(parameter);
                                            break;
                                        case OperationType.Insert:
                                            dataContext.PlatformParameters.Add(new PlatformParameter()
                                            {
                                                ItemName = e.NewName,
                                                ItemValue = e.NewNo,
                                                PlatformConfigGorupId = e.InerTypeId,
                                                Remark = e.NewSerialNumber
                                            });
                                            break;
                                        case OperationType.Modify:
                                        case OperationType.Check:
                                            var pearemterold = dataContext.PlatformParameters.FirstOrDefault(d => d.Id == e.ObjId);
                                            pearemterold.PlatformConfigGorupId = e.InerTypeId;
                                            pearemterold.ItemName = e.NewName;
                                            pearemterold.ItemValue = e.NewNo;
                                            pearemterold.Remark = e.NewSerialNumber;
                                            break;
                                    }
                                    break;
                            }
                        });

                        #endregion

                        // One save writes the config stamp and every replayed change, and Complete
                        // then commits them. True is returned whenever no exception occurs.
                        int count = dataContext.SaveChanges();
                        trans.Complete();

                        return count >= 0;

                    }
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 根据id批量删除维修单
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeleteRepairOrder(List<RepairOrderInfo> models)
        {
            try
            {
                // Each requested id is resolved to a tracked order. Ids that match no order are
                // skipped without error, so passing an unknown id still returns true.
                List<RepairOrder> repairs = new List<RepairOrder>();
                using (TransactionScope trans = new TransactionScope())
                {
                    using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                    {
                        foreach (var model in models)
                        {
                            if (dataContext.RepairOrders.FirstOrDefault(r => r.Id == model.Id) != null)
                            {
                                var order = dataContext.RepairOrders.FirstOrDefault(r => r.Id == model.Id);
                                if (order != null)
                                    repairs.Add(order);
                            }
                        }
                        // Child rows are removed before their order: files, deal records and
                        // equipment are queued for deletion for each order, then the orders
                        // themselves. Everything is written by one save inside the transaction.
                        foreach (var order in repairs)
                        {
                            //删除所属文件
                            var files = dataContext.RepairOrderFiles.Where(f => f.RepairOrderId == order.Id);
                            dataContext.RepairOrderFiles.RemoveRange(files);
                            //删除处理记录
                            var dealrecodes = dataContext.RepairOrderDealRecodes.Where(f => f.RepairOrderId == order.Id);
                            dataContext.RepairOrderDealRecodes.RemoveRange(dealrecodes);
                            //删除设备
                            var repiairEquipments = dataContext.RepairEquipments.Where(f => f.RepairOrderId == order.Id);
                            dataContext.RepairEquipments.RemoveRange(repiairEquipments);

                        }
                        dataContext.RepairOrders.RemoveRange(repairs);
                        int count = dataContext.SaveChanges();
                        trans.Complete();
                        // True whenever no exception is thrown, including when none of the ids
                        // existed.
                        return count >= 0;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifyRepairOrderInfo(RepairOrderInfo model)
        {
            try
            {
                using (TransactionScope trans = new TransactionScope())
                {
                    using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                    {
                        // Returns false for an unknown id; the transaction is then never
                        // completed, so nothing is committed.
                        var repair = dataContext.RepairOrders.FirstOrDefault(r => r.Id == model.Id);
                        if (repair == null)
                            return false;
                        // Every scalar field is overwritten from the model, including Status, Pay
                        // and ApprovalSuggestion. Dates equal to DateTime.MinValue are stored as
                        // 1900-01-01, the same rule ConverToRepairOrder uses.
                        repair.ActualEndDate = model.ActualEndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ActualEndDate;
                        repair.ActualStartDate = model.ActualStartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ActualStartDate;
                        repair.AssignorDate = model.AssignorDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.AssignorDate;
                        repair.AssignorId = model.AssignorId;
                        repair.Contacts = model.Contacts;
                        repair.ContactWayOne = model.ContactWayOne;
                        repair.ContactWayTwo = model.ContactWayTwo;
                        repair.CustomerInfoId = model.CustomerInfoId;
                        repair.DealStaffId = model.DealStaffId;
                        repair.Description = model.Description;
                        repair.Name = model.Name;
                        repair.No = model.No;
                        repair.PlanDealEndDate = model.PlanDealEndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanDealEndDate;
                        repair.PlanDealStartDate = model.PlanDealStartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanDealStartDate;
                        repair.PlatCarConfigId = model.PlatCarConfigId;
                        repair.PlatformSystemId = model.PlatformSystemId;
                        repair.PlatformSystemName = model.PlatformSystemName;
                        repair.Remake = model.Remake;
                        repair.DealRemrk = model.DealRemrk;
                        repair.Status = (int)model.Status;
                        repair.SubmitDate = model.SubmitDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SubmitDate;
                        repair.SubmitStaffId = model.SubmitStaffId;
                        repair.CanRepetition = model.CanRepetition ? 1 : 0;
                        repair.CourierNo = model.CourierNo;
                        repair.DealWay = model.DealWay;
                        repair.Pay = model.Pay;
                        repair.DeliveryDate = model.DeliveryDate == DateTime.MinValue
                            ? new DateTime(1900, 1, 1) : model.DeliveryDate;
                        repair.LogisticsCompany = model.LogisticsCompany;
                        repair.ProductionId = model.ProductionId;
                        repair.RepetitionWay = model.RepetitionWay;
                        repair.ReworkDate = model.ReworkDate == DateTime.MinValue
                            ? new DateTime(1900, 1, 1) :
                            model.ReworkDate;
                        repair.ReworkStatus = model.ReworkStatus;
                        repair.SerialNo = model.SerialNo;
                        repair.PlatformSystemModel = model.SysteamModel;
                        repair.ProjectId = model.ProjectId;
                        repair.NewNo = model.NewNo;
                        repair.SolutionRemark = model.SolutionRemark;
                        repair.Type = model.Type;
                        repair.ApprovalSuggestion = model.ApprovalSuggestion;
                        // This save writes the scalar changes, but because it is part of the
                        // transaction it only commits with trans.Complete below.
                        dataContext.SaveChanges();
                        #region 文件
                        //更新此单要维修的设备
                        var oldfileinfos = dataContext.RepairOrderFiles.Where(f => f.RepairOrderId == repair.Id).ToList();
                        // Snapshots of the order's stored files and equipment are taken before the
                        // upserts below. At the end they are used to find rows that the incoming
                        // lists no longer contain.
                        var oldeqinfos = dataContext.RepairEquipments.Where(eq => eq.RepairOrderId == model.Id).ToList();
                        // Equipment is matched by Id. An Id with no stored row, such as 0 for a
                        // new item, is converted and added under this order. A match is updated in
                        // place with the same InerTypeId/GroupId and at-or-below-zero rules as
                        // ConverToRepairEquipment, but takes its RepairOrderId from the item
                        // rather than from model.Id.
                        model.RepairEquipmentInfos.ForEach(e =>
                        {
                            var eq = dataContext.RepairEquipments.FirstOrDefault(r => r.Id == e.Id);
                            if (eq == null)
                            {
                                //添加
                                var equip = ConverToRepairEquipment(e);
                                equip.RepairOrderId = model.Id;
                                dataContext.RepairEquipments.Add(equip);
                            }
                            else
                            {
                                eq.DeviceId = e.FK_Id;
                                eq.Id = e.Id;
                                eq.InerTypeId = e.Type == EquipemtType.Config ? e.InerTypeId : e.GroupId;
                                eq.NewSerialNumber = e.NewSerialNumber;
                                eq.NewModel = e.NewModel;
                                eq.NewName = e.NewName;
                                eq.NewNo = e.NewNo;
                                eq.OldModel = e.OldModel;
                                eq.OldName = e.OldeName;
                                eq.OldNo = e.OldeNo;
                                eq.StaffId = e.StaffId <= 0 ? 0 : e.StaffId;
                                eq.Type = (int)e.Type <= 0 ? 0 : (int)e.Type;
                                eq.OldSerialNumber = e.OldSerialNumber;
                                eq.Operation = (int)e.Operation;
                                eq.RepairOrderId = e.RepairOrderId;
                                eq.NewBran = e.NewBrand;
                                eq.OldBran = e.OldBrand;
                            }
                        });
                        //更新此单要维修的文件
                        model.FileInfos.ForEach(f =>
                        {
                            // Files follow the same upsert-by-Id rule. A new file is tied to this
                            // order before conversion, and an existing one is overwritten field by
                            // field, keeping the file's own RepairOrderId.
                            var files = dataContext.RepairOrderFiles.FirstOrDefault(df => df.Id == f.Id);
                            if (files == null)
                            {
                                f.RepairOrderId = model.Id;
                                dataContext.RepairOrderFiles.Add(ConverToRepairOrderFile(f));
                            }
                            else
                            {
                                files.FileIcon = f.FileIcon;
                                files.FileName = f.FileName;
                                files.FilePath = f.FilePath;
                                files.FileSize = f.FileSize;
                                files.RepairOrderId = f.RepairOrderId;
                                files.Type = (int)f.Type;
                            }
                        });
                        //删除此单过期的文件
                        foreach (var file in oldfileinfos)
                        {
                            // A stored file whose Id is missing from model.FileInfos is deleted,
                            // so sending an empty list removes all of the order's files.
                            if (model.FileInfos.FirstOrDefault(f => f.Id == file.Id) == null)
                            {
                                var f = dataContext.RepairOrderFiles.FirstOrDefault(df => df.Id == file.Id);
                                dataContext.RepairOrderFiles.Remove(f);
                            }
                        }

                        //删除此单过期的设备
                        foreach (var equip in oldeqinfos)
                        {
                            // The same rule applies to equipment: an empty RepairEquipmentInfos
                            // list removes every stored equipment row of this order.
                            if (model.RepairEquipmentInfos.FirstOrDefault(f => f.Id == equip.Id) == null)
                            {
                                var eq = dataContext.RepairEquipments.FirstOrDefault(e => e.Id == equip.Id);
                                dataContext.RepairEquipments.Remove(eq);
                            }
                        }
                        #endregion

                        // Writes the child-row changes, and Complete then commits both saves
                        // together.
                        int total = dataContext.SaveChanges();

                        trans.Complete();

                        return total >= 0;
                    }
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 确定编号是否存在
        /// </summary>
        /// <param name="no">编号</param>
        /// <returns>是否存在</returns>
        public bool IsHaveRepairOrderInfo(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Existence check on the order number, which must match No exactly.
                    return dataContext.RepairOrders.FirstOrDefault(r => r.No == no) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 带筛选查询分页查询
        /// </summary>
        /// <param name="pageIndex">当前页</param>
        /// <param name="pageSize">每页显示几条</param>
        /// <param name="key">查询关键字</param>
        /// <param name="status">状态</param>
        /// <returns>结果集</returns>
        public IEnumerable<RepairOrderInfo> GetRepairOrderInfoByPage(int pageIndex, int pageSize, int staffId, string key, RepairStatus status, int pay, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    List<RepairOrderInfo> infos = new List<RepairOrderInfo>();
                    // Starts from every order with a positive Id and narrows the query step by
                    // step. Nothing runs against the database until Count or ToList.
                    var orders = dataContext.RepairOrders.Where(r => r.Id > 0);
                    if (staffId > 0)
                    {
                        // Visibility depends on the caller's RepairRight string, found by joining
                        // users to staff on staff number and matched by substring, so a right of
                        // "12" counts as containing 1. Without 0, 1 or 2, the caller sees orders
                        // they submitted, handle or assigned, plus those with status 8 to 10,
                        // since && binds tighter than ||. With one of them, they see their own
                        // submissions, anything past status 1 and orders they handle or assigned.
                        // A staffId with no matching user leaves staff null and makes the next
                        // line throw.
                        var staff = dataContext.UserInfoes.Join(dataContext.StaffInfoes, u => u.StaffNo, s => s.No, (u, s) => new { RepairRight = u.RepairRight, Id = s.Id }).FirstOrDefault(s => s.Id == staffId);

                        //管理员，主管 单据全部可见                       
                        if (!staff.RepairRight.Contains(0.ToString()) 
                            && !staff.RepairRight.Contains(1.ToString()) 
                            && !staff.RepairRight.Contains(2.ToString()))                        
                            orders = orders.Where(p => p.SubmitStaffId == staffId || p.Status>7 && p.Status<=10||p.DealStaffId==staffId||p.AssignorId==staffId);
                        else
                            orders = orders.Where(p => p.SubmitStaffId == staffId || p.Status > 1||p.DealStaffId==staffId ||p.AssignorId==staffId);
                    }
                    // RepairStatus.None means no status filter; any other value must match
                    // exactly.
                    if (status != RepairStatus.None)
                    {
                        orders = orders.Where(r => r.Status == (int)status);
                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        // The key is matched as a substring of the name, number, platform system
                        // name, platform system model, serial number or remark.
                        orders = orders.Where(r => r.Name.Contains(key) || r.No.Contains(key)
                                                                || r.PlatformSystemName.Contains(key)
                                                                || r.PlatformSystemModel.Contains(key)
                                                                || r.SerialNo.Contains(key)||r.Remake.Contains(key));
                    }
                    // A negative pay skips this filter. A pay of 0 matches only orders with Pay
                    // exactly 0, and a positive value matches Pay at or above it, so pay 2 keeps
                    // orders with Pay 2 or 3.
                    if(pay>=0)
                    {
                        if(pay==0)
                        {
                            orders=orders.Where(r=>r.Pay==pay);
                        }else
                        {
                            orders=orders.Where(r=>r.Pay>=pay);
                        }
                    }
                    // The total counts every filtered order, including completed ones (status 6),
                    // even though the page below is filled with unfinished orders first.
                    totle = orders.Count();
                    // Page numbers start at 1: page 3 with a size of 10 skips 20 unfinished
                    // orders, newest SubmitDate first.
                    var treatedorders = orders.Where(s => s.Status != 6).OrderByDescending(s => s.SubmitDate).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    // Whole lookup tables are loaded once and shared by every conversion on the
                    // page.
                    var stafInfos = dataContext.StaffInfoes.ToList();
                    var customers = dataContext.CustomerInfoes.ToList();
                    var platCarconfigs = dataContext.PlatformCarInfoConfigs.ToList();
                    var platSystems = dataContext.PlatformProductionSystemInfoes.ToList();
                    var systems = dataContext.SystemInfoes.ToList();
                    var repaieFiles = dataContext.RepairOrderFiles.ToList();
                    var repairEquipments = dataContext.RepairEquipments.ToList();
                    var productions = dataContext.ProductionInfoes.ToList();
                    foreach (var order in treatedorders)
                    {
                        var repairOrderInfo = ConverToRepairOrderInfo(order, stafInfos, customers, platCarconfigs, platSystems, systems, repaieFiles, repairEquipments, productions);
                        TimeSpan span = DateTime.Now.Subtract(repairOrderInfo.SubmitDate);
                        double totlemonth = span.TotalDays;
                        // Orders still at PlatformConfirm with pause state 0 more than 30 days
                        // after submission are shown with pause state 1; those at pause state 3
                        // after more than 180 days are shown with state 4. The change is made only
                        // on the returned object, and the stored order keeps its value.
                        if (repairOrderInfo.Status == RepairStatus.PlatformConfirm && repairOrderInfo.PauseStaute == 0 && totlemonth > 30)
                        {
                            repairOrderInfo.PauseStaute = 1;
                        }
                        if (repairOrderInfo.Status == RepairStatus.PlatformConfirm && repairOrderInfo.PauseStaute == 3 && totlemonth > 180)
                        {
                            repairOrderInfo.PauseStaute = 4;
                        }
                        infos.Add(repairOrderInfo);
                    }


                    //数据量小时将已完成的也查出来
                    int needCount = pageSize - infos.Count();

                    // Completed orders fill whatever room the unfinished ones leave. With 25
                    // unfinished orders and pages of 10, page 3 holds 5 unfinished orders and the
                    // first 5 completed ones (atIndex 0). Page 4 finds no unfinished orders, so
                    // atIndex is 30 - 25 = 5 and it takes completed orders 6 to 15.
                    int atIndex = 0;

                    if (infos.Count() <= 0)
                    {
                        atIndex = pageSize * (pageIndex - 1) - orders.Count(s => s.Status != 6);
                    }

                    // needCount is 0 on a full page, so Take(0) returns nothing and no completed
                    // order is added.
                    var complete = orders.Where(s => s.Status == 6).OrderByDescending(s => s.SubmitDate).Skip(atIndex).Take(needCount).ToList();
                    foreach (var order in complete)
                    {
                        // Completed orders go through the same conversion and pause-state display
                        // adjustment as the unfinished ones above.
                        var repairOrderInfo = ConverToRepairOrderInfo(order, stafInfos, customers, platCarconfigs, platSystems, systems, repaieFiles, repairEquipments, productions);
                        TimeSpan span = DateTime.Now.Subtract(repairOrderInfo.SubmitDate);
                        double totlemonth = span.TotalDays;
                        if (repairOrderInfo.Status == RepairStatus.PlatformConfirm && repairOrderInfo.PauseStaute == 0 && totlemonth > 30)
                        {
                            repairOrderInfo.PauseStaute = 1;
                        }
                        if (repairOrderInfo.Status == RepairStatus.PlatformConfirm && repairOrderInfo.PauseStaute == 3 && totlemonth > 180)
                        {
                            repairOrderInfo.PauseStaute = 4;
                        }
                        infos.Add(repairOrderInfo);
                    }
                    return infos;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 根据调拨单查找
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="dispatchId"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public IEnumerable<RepairOrderInfo> GetRepairOrderInfoByDispatchId(int pageIndex, int pageSize, int dispatchId, out int total)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    List<RepairOrderInfo> infos = new List<RepairOrderInfo>();
                    // Returns a page of the orders on one dispatch, ordered by ascending status,
                    // with total holding the count before paging. Pages start at 1, so page 2 with
                    // a size of 10 skips the first 10.
                    var repair = dataContext.RepairOrders
                                            .Where(r => r.DispatchInfoId == dispatchId);
                    total = repair.Count();
                    repair = repair.OrderBy(r => r.Status)
                                   .Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // The lookup lists are loaded before the paged query runs in the foreach, so
                    // every order on the page converts against the same lists.
                    var stafInfos = dataContext.StaffInfoes.ToList();
                    var customers = dataContext.CustomerInfoes.ToList();
                    var platCarconfigs = dataContext.PlatformCarInfoConfigs.ToList();
                    var platSystems = dataContext.PlatformProductionSystemInfoes.ToList();
                    var systems = dataContext.SystemInfoes.ToList();
                    var repaieFiles = dataContext.RepairOrderFiles.ToList();
                    var repairEquipments = dataContext.RepairEquipments.ToList();
                    var productions = dataContext.ProductionInfoes.ToList();
                    foreach (var order in repair)
                    {
                        infos.Add(ConverToRepairOrderInfo(order, stafInfos, customers, platCarconfigs, platSystems, systems, repaieFiles, repairEquipments, productions));
                    }
                    return infos;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 返工最大id
        /// </summary>
        /// <returns></returns>
        public int OrderMaxId()
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Returns the largest stored order Id, computed by the database with Max.
                    return dataContext.RepairOrders.Max(r => r.Id);
                }

            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        ///根据条件带分页查询
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<RepairOrderInfo> GetRepairOrderInfoByPage(int pageIndex, int pageSize, RepairOrderInfo model, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    List<RepairOrderInfo> infos = new List<RepairOrderInfo>();
                    // The lookup lists are loaded before filtering because the customer-name
                    // filter below searches the in-memory customer list.
                    var stafInfos = dataContext.StaffInfoes.ToList();
                    var customers = dataContext.CustomerInfoes.ToList();
                    var platCarconfigs = dataContext.PlatformCarInfoConfigs.ToList();
                    var platSystems = dataContext.PlatformProductionSystemInfoes.ToList();
                    var systems = dataContext.SystemInfoes.ToList();
                    var repaieFiles = dataContext.RepairOrderFiles.ToList();
                    var repairEquipments = dataContext.RepairEquipments.ToList();
                    var productions = dataContext.ProductionInfoes.ToList();
                    var repair = dataContext.RepairOrders.Where(r => r.Id > 0);
                    if (model.LoginStaffId > 0)
                    {
                        // Same visibility check as the other paged query, with narrower sets.
                        // Without right 0, 1 or 2, the caller sees only orders they submitted,
                        // assigned or handle. With one of them, they see their own submissions
                        // plus anything past status 1. LoginStaffId must belong to an existing
                        // user, or staff is null.
                        var staff = dataContext.UserInfoes.Join(dataContext.StaffInfoes, u => u.StaffNo, s => s.No, (u, s) => new { RepairRight = u.RepairRight, Id = s.Id }).FirstOrDefault(s => s.Id == model.LoginStaffId);

                        //管理员，主管 单据全部可见
                        if (!staff.RepairRight.Contains(0.ToString()) && !staff.RepairRight.Contains(1.ToString()) && !staff.RepairRight.Contains(2.ToString()))
                            repair = repair.Where(p => p.SubmitStaffId == model.LoginStaffId||p.AssignorId==model.LoginStaffId||p.DealStaffId==model.LoginStaffId);
                        else
                            repair = repair.Where(p => p.SubmitStaffId == model.LoginStaffId|| p.Status > 1);
                    }                    
                    // Each id filter applies only when its value is above 0, so a model left at
                    // defaults returns every visible order.
                    if (model.AssignorId > 0)
                    {
                        repair = repair.Where(r => r.AssignorId == model.AssignorId);
                    }
                    if (model.DealStaffId > 0)
                    {
                        repair = repair.Where(r => r.DealStaffId == model.DealStaffId);
                    }
                    if (model.PlatCarConfigId > 0)
                    {
                        repair = repair.Where(r => r.PlatCarConfigId == model.PlatCarConfigId);
                    }
                    if (model.PlatformSystemId > 0)
                    {
                        repair = repair.Where(r => r.PlatformSystemId == model.PlatformSystemId);
                    }
                    if (model.SubmitStaffId > 0)
                    {
                        repair = repair.Where(r => r.SubmitStaffId == model.SubmitStaffId);
                    }
                    if (model.CustomerInfoId > 0)
                    {
                        repair = repair.Where(r => r.CustomerInfoId == model.CustomerInfoId);
                    }
                    // Any status above None filters by exact match.
                    if (model.Status > RepairStatus.None)
                    {
                        repair = repair.Where(r => r.Status == (int)model.Status);
                    }
                    if (!string.IsNullOrEmpty(model.CustomerName))
                    {
                        // Customer names are matched in memory by substring, and the matching ids
                        // are cast to int? so that Contains compares against the nullable
                        // CustomerInfoId and becomes a set test in the database query. If no
                        // customer matches, the list is empty and so is the result.
                        var customerIds = customers.Where(c => c.Name != null && c.Name.Contains(model.CustomerName)).Select(c => (int?)c.Id).ToList();
                        repair = repair.Where(r => customerIds.Contains(r.CustomerInfoId));
                    }
                    if (model.SubmitDate != DateTime.MinValue)
                    {
                        // A set SubmitDate keeps orders submitted between the two bounds that
                        // ToStartDateTime and ToEndDateTime derive from that date.
                        var start = model.SubmitDate.ToStartDateTime();
                        var endtime = model.SubmitDate.ToEndDateTime();
                        repair=repair.Where(r=>r.SubmitDate>=start&&r.SubmitDate<=endtime);
                    }
                    totle = repair.Count();
                    // Counted before paging. The page is ordered by descending Id and starts at
                    // page 1.
                    repair = repair.OrderByDescending(r => r.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (var order in repair)
                    {
                        infos.Add(ConverToRepairOrderInfo(order, stafInfos, customers, platCarconfigs, platSystems, systems,repaieFiles,repairEquipments,productions));
                    }
                    return infos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据id获取单据详情
        /// </summary>
        /// <param name="id">单据id</param>
        /// <returns>名单据实体</returns>
        public RepairOrderInfo GetRepairOrderInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Returns null for an unknown id; otherwise it loads the lookup lists and
                    // converts the single order.
                    var model = dataContext.RepairOrders.FirstOrDefault(r => r.Id == id);
                    if (model == null)
                        return null;
                    var stafInfos = dataContext.StaffInfoes.ToList();
                    var customers = dataContext.CustomerInfoes.ToList();
                    var platCarconfigs = dataContext.PlatformCarInfoConfigs.ToList();
                    var platSystems = dataContext.PlatformProductionSystemInfoes.ToList();
                    var systems = dataContext.SystemInfoes.ToList();
                    var repaieFiles = dataContext.RepairOrderFiles.ToList();
                    var repairEquipments = dataContext.RepairEquipments.ToList();
                    var productions = dataContext.ProductionInfoes.ToList();
                    return ConverToRepairOrderInfo(model, stafInfos, customers, platCarconfigs, platSystems, systems, repaieFiles, repairEquipments,productions);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据维修单查询所有处理记录
        /// </summary>
        /// <param name="repairOrderId">维修单id</param>
        /// <returns>所有处理记录</returns>
        public IEnumerable<RepairOrderDealRecodeInfo> GetRepairOrderDealRecodeInfos(int repairOrderId)
        {
            try
            {
                List<RepairOrderDealRecodeInfo> infos = new List<RepairOrderDealRecodeInfo>();
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Returns the deal history of one order, with each handler's name resolved
                    // from the staff list. An order with no history yields an empty list.
                    var records = dataContext.RepairOrderDealRecodes.Where(r => r.RepairOrderId == repairOrderId);
                    if (records == null)
                        return null;
                    var stafInfos = dataContext.StaffInfoes.ToList();
                    foreach (var record in records)
                    {
                        infos.Add(ConverToRepairOrderDealRecodeInfo(record, stafInfos));
                    }
                    return infos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 新增返修填写
        /// </summary>
        /// <param name="model">新增信息实体</param>
        /// <returns>返回id</returns>
        public int AddRepairDeliveryInfo(ResRepairDeliveryInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Adds the converted record and returns its Id after a successful save, or -1
                    // if the save wrote no row.
                    var info = dataContext.RepairDeliveryInfoes.Add(ConverToRepairDeliveryInfo(model));
                    if (dataContext.SaveChanges() > 0)
                    {
                        return info.Id;
                    }
                    return -1;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 修改返修填写
        /// </summary>
        /// <param name="model">实体</param>
        /// <returns>是否修改成功</returns>
        public bool ModifyRepairDeliveryInfo(ResRepairDeliveryInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Overwrites every field of the stored delivery record from the model, storing
                    // a DateTime.MinValue time as 1900-01-01. Returns false when the id is
                    // unknown.
                    var removemodel = dataContext.RepairDeliveryInfoes.FirstOrDefault(r => r.Id == model.Id);
                    if (removemodel == null)
                        return false;
                    removemodel.CourierNo = model.CourierNo;
                    removemodel.DeliveryPersonId = model.DeliveryPersonId;
                    removemodel.FileIcon = model.FileIcon;
                    removemodel.FileName = model.FileName;
                    removemodel.FilePath = model.FilePath;
                    removemodel.FileSize = (double)model.FileSize;
                    removemodel.LogisticsCompany = model.LogisticsCompany;
                    removemodel.RepairOrderId = model.RepairOrderId;
                    removemodel.RepairOrderNo = model.RepairOrderNo;
                    removemodel.Receiver = model.Receiver;
                    removemodel.Address = model.Address;
                    removemodel.ReceiverConnecte = model.ReceiverConnecte;
                    removemodel.DeliveryDateTime = model.DeliveryDateTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DeliveryDateTime;
                    return dataContext.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 删除返修填写
        /// </summary>
        /// <param name="model">实体</param>
        /// <returns>是否删除成功</returns>
        public bool DeleteRepairDeliveryInfo(ResRepairDeliveryInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Unlike the other write methods, this returns true only if the save actually
                    // removed a row.
                    var find = dataContext.RepairDeliveryInfoes.FirstOrDefault(r => r.Id == model.Id);
                    if (find == null)
                        return false;
                    dataContext.RepairDeliveryInfoes.Remove(find);
                    return dataContext.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 根据维修单获取返修填写信息
        /// </summary>
        /// <param name="repairId">维修单编号</param>
        /// <returns>返修填写信息集合</returns>
        public IEnumerable<ResRepairDeliveryInfo> GetRepairDeliveryInfoByRepairId(int repairId)
        {
            try
            {
                List<ResRepairDeliveryInfo> infos = new List<ResRepairDeliveryInfo>();
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Rows are converted while the context is still open. An order without
                    // delivery records yields an empty list.
                    var rerepairs = dataContext.RepairDeliveryInfoes.Where(d => d.RepairOrderId == repairId);
                    var staffInfos = dataContext.StaffInfoes.ToList();
                    foreach (var repair in rerepairs)
                    {
                        infos.Add(ConverToResRepairDeliveryInfo(repair, staffInfos));
                    }
                }
                return infos;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据生产系统记录单号查询生产系统记录dto
        /// </summary>
        /// <param name="recordNo"></param>
        /// <returns></returns>
        public ResProductionSystemRecode GetResProductionSystemRecodeByProductionSystemRecordNo(string recordNo)
        {
            try
            {
                ResProductionSystemRecode result = null;
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Returns null when no production system record has this number.
                    var recoed = dataContext.ProductionSystemRecodes.FirstOrDefault(r => r.No == recordNo);
                    if (recoed == null)
                        return null;
                    // A record not linked to a production system, such as one created by
                    // ChangeStatus, is returned from its own fields plus its project. ChargerId
                    // holds a single 0, CheckDate is today and the production fields are empty.
                    if (recoed.ProductionSystemId==null)
                    {
                        var project=dataContext.ProjectManagements.FirstOrDefault(p=>p.Id==recoed.ProjectId);
                        return new ResProductionSystemRecode() {ChargerId=new List<int>(){0},CheckDate=DateTime.Today,IsScrap=recoed.IsScrap.HasValue?recoed.IsScrap.Value:0,
                                                                No=recoed.No,ProductionId=0,ProductionName=string.Empty,ProductionSystemId=recoed.ProductionSystemId.HasValue?recoed.ProductionSystemId.Value:0,
                                                                ProductionsystemName=string.Empty,ProductionSystemNo=string.Empty,Id=recoed.Id,ProjectId=project==null?0:project.Id,ProjectName=project==null?string.Empty:project.ProjectName,ProjectNo=project==null?string.Empty:project.ProjectNo,
                                                                 SystemModel=recoed.SystemModel,SystemName=recoed.SystemName,SystemNo=recoed.SystemNo,IsDelete=recoed.IsDelete.HasValue?recoed.IsDelete.Value:0,IsUsed=recoed.IsUsed.HasValue?recoed.IsUsed.Value:0};
                    }
                    // A linked record is resolved through a chain: the production system, its
                    // production, that production's project and team, the team's chargers
                    // (IsCharger 1) and the system definition. Each lookup is used without a null
                    // check, so every link must exist, and LastCheckDate and IsScrap must be set.
                    var productionSystem = dataContext.ProductionSystems.FirstOrDefault(s => s.Id == recoed.ProductionSystemId);
                    var production = dataContext.ProductionInfoes.FirstOrDefault(p => p.Id == productionSystem.ProductionId);
                    var project1 = dataContext.ProjectManagements.FirstOrDefault(p => p.Id == production.ProjectId);
                    var team = dataContext.ProjectTeams.FirstOrDefault(t => t.ProductionId == production.Id);
                    var charge = dataContext.TeamMenbers.Where(m => m.ProjectTeamId == team.Id && m.IsCharger == 1);
                    var system = dataContext.SystemInfoes.FirstOrDefault(s => s.Id == productionSystem.SystemId);
                    // ChargerId lists the Ids of the charger team-member rows. System name, model
                    // and number come from the system definition, not from the record.
                    result=new ResProductionSystemRecode() { ChargerId = charge.Select(t => t.Id).ToList(), 
                                                             CheckDate = production.LastCheckDate.Value, 
                                                             No = recoed.No,
                                                             IsScrap=recoed.IsScrap.Value,
                                                             ProductionId = production.Id,
                                                             ProductionName = production.Name,
                                                             ProductionSystemId = productionSystem.Id, 
                                                             ProductionsystemName = productionSystem.SystemName,
                                                             ProductionSystemNo = productionSystem.No,
                                                             ProjectId = project1.Id, 
                                                             ProjectName = project1.ProjectName, 
                                                             ProjectNo = project1.ProjectNo,
                                                             SystemModel = system.Model, 
                                                             SystemName = system.Name, 
                                                             SystemNo = system.No, 
                                                             SystemId = system.Id,
                                                             Id = recoed.Id };
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        public bool CheckedproductionRecordNo(string seraNo)
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // True when a production system record with exactly this number exists.
                    return dataContext.ProductionSystemRecodes.FirstOrDefault(r => r.No == seraNo) != null;
                }
            }
            catch
            {
                throw;
            }
        }


        public void ModifyPlatFormSystemName()
        {
            try
            {
                using (SYLEROCarManagerEntities dataContext = new SYLEROCarManagerEntities())
                {
                    // Walks every order and, where the stored platform system name equals its
                    // model, replaces the name with the SystemName of the production record whose
                    // number equals the order's SerialNo. Orders without such a record keep their
                    // name. PlatformSystemName must be non-null, because Equals is called on it.
                    var repairs = dataContext.RepairOrders.Where(r => r.Id > 0);
                    foreach (var repair in repairs)
                    {
                        if (repair.PlatformSystemName.Equals(repair.PlatformSystemModel))
                        {
                            //编辑生产记录后,要保证 生产记录中设备编号的联系
                            var pro = dataContext.ProductionSystemRecodes.FirstOrDefault(r => r.No == repair.SerialNo);
                            if (pro != null)
                            {
                                repair.PlatformSystemName = pro.SystemName;
                            }
                        }
                    }
                    // All renamed orders are written by this one save.
                    dataContext.SaveChanges();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
