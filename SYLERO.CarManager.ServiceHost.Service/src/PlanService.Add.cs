/*
 * Converts stored plan, task, inspection item and task file rows to and from their service models,
 * and adds a new inspection plan with all its child rows in one transaction. The read converters
 * turn null columns into defaults and map the 1900-01-01 date back to DateTime.MinValue. They take
 * person, plan, car config and project names from lists the caller has already loaded. The write
 * converters map MinValue dates to 1900-01-01 and bools to 1 or 0. AddPlanInfo inserts each parent
 * before its children and saves after each parent, so the id the database assigns can be set on
 * the children.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IPlanService
    {
        /// <summary>
        /// Builds a read model for an archived plan row. Each name comes from the first list entry
        /// whose id matches, or "" when none matches. A list passed as null makes FirstOrDefault
        /// throw ArgumentNullException. The result's Id is the row's PlanId, while the row's own
        /// key goes to HistoryPlanId, and IsHistory is set to true.
        /// </summary>
        private ResPlanInfo ConverToResPlanInfo(HistoryPlanInfo model, List<StaffInfo> staffInfos, List<PlatformCarInfoConfig> platcarConfigs,
            List<ProjectManagement> projects)
        {
            var applicationMan = staffInfos.FirstOrDefault(s => s.Id == model.AplicationId);
            var approvelMan = staffInfos.FirstOrDefault(s => s.Id == model.ApproveId);
            var platcarConfig = platcarConfigs.FirstOrDefault(c => c.Id == model.PlatformCarConfigId);
            var project = projects.FirstOrDefault(p => p.Id == model.ProjectId);

            // A date that is null or equal to 1900-01-01 becomes DateTime.MinValue, and any other
            // date is copied. For example, a stored 1900-01-01 00:00 reads back as MinValue.
            // Status and Type default to 0 when null, and the enum casts do not check the number,
            // so a value with no matching member passes through.
            return new ResPlanInfo()
            {
                AplicationId = model.AplicationId ?? 0,
                AplicationName =applicationMan==null?"":applicationMan.Name,
                ApplicationDate = model.ApplicationDate == null || model.ApplicationDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.ApplicationDate,
                ApproveDate = model.ApproveDate == null || model.ApproveDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.ApproveDate,
                ApproveId = model.ApproveId??0,
                ApproveName =approvelMan==null?"":approvelMan.Name,
                CarNo =platcarConfig==null?"":platcarConfig.CarNo,
                EstimateWorkload = model.EstimateWorkload ?? 0,
                Id = model.PlanId ?? 0,
                Name = model.Name,
                No = model.No,
                PlatformCarConfigId = model.PlatformCarConfigId??0,
                ProjectId = model.ProjectId??0,
                ProjectName =project==null?"":project.ProjectName,
                Status = (PlanStatus)(model.Status ?? 0),
                Type = (PlanType)(model.Type ?? 0),
                IsHistory = true,
                HistoryPlanId = model.Id,
                ApplyKnotRemark = model.ApplyKnotRemark,
                Extend = model.Extend ?? 0,
                ExtendEx = model.ExtendEx,
                KnotRebackReason = model.KnotRebackReason,
                RebackReason = model.RebackReason,
                CreatDate = model.CreatDate == null || model.CreatDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.CreatDate,
                EndTime = model.EndTime == null || model.EndTime == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.EndTime,
                KnotTime = model.KnotTime == null || model.KnotTime == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.KnotTime,
                PlanEndTime = model.PlanEndTime == null || model.PlanEndTime == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.PlanEndTime,
                PlanStartTime = model.PlanStartTime == null || model.PlanStartTime == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.PlanStartTime
            };
        }
        /// <summary>
        /// Write converter for a task, the reverse of ConvertToPlanTaskInfo. GroupId is left unset
        /// here, and AddPlanInfo sets it after conversion and replaces PlanId with the new plan's
        /// id.
        /// </summary>
        private PlanTask ConvertToPlantask(PlanTaskInfo model)
        {
            // A DateTime.MinValue date is stored as 1900-01-01, and ConvertToPlanTaskInfo maps
            // that value back to MinValue, so an unset date survives the round trip. True becomes
            // 1 and false becomes 0.
            PlanTask task = new PlanTask()
            {
                AssignDate = model.AssignDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.AssignDate,
                AssignPersonId = model.AssignPersonId,
                ChargerId = model.ChargerId,
                ChargerName = model.ChargerName,
                Describe = model.Describe,
                EndDate = model.EndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndDate,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize,
                IsChangeTask = model.IsChangeTask ? 1 : 0,
                IsDelete = model.IsDelete ? 1 : 0,
                Name = model.Name,
                PlanEndDate = model.PlanEndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanEndDate,
                PlanStartDate = model.PlanStartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanStartDate,
                PlanId = model.PlanId,
                RejectReason = model.RejectReason,
                Status = (int)model.Status,
                StartData = model.StartData == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.StartData,
                Id = model.Id,
                Address=model.Address
            };
            return task;
        }
        /// <summary>
        /// Copies the item's fields, with ItemName going to Name. AddPlanInfo later replaces
        /// GroupId with the new group's id.
        /// </summary>
        private PlanYearlyInspectionItem ConverToPlanYearlyInspectionItem(YearlySpectionItemInfo model)
        {
            return new PlanYearlyInspectionItem()
            {
                Content = model.Content,
                GroupId = model.GroupId,
                Id = model.Id,
                Name = model.ItemName,
                Remark = model.Remark
            };
        }
        /// <summary>
        /// Read converter for a task. Null ids default to 0, a null FileName becomes "" and a null
        /// FileSize becomes 0.0. The flag columns are compared with 1, so a stored 2 reads as
        /// false.
        /// </summary>
        private PlanTaskInfo ConvertToPlanTaskInfo(PlanTask model, List<StaffInfo> staffInfos, List<PlanInfo> planInfos)
        {
            // The assignee's name is looked up by AssignPersonId, while ChargerName is copied from
            // the row.
            var staff = staffInfos.FirstOrDefault(s => s.Id == model.AssignPersonId);
            var plan = planInfos.FirstOrDefault(p => p.Id == model.PlanId);
            // Dates follow the same rule as in ConverToResPlanInfo: null or 1900-01-01 becomes
            // DateTime.MinValue.
            return new PlanTaskInfo()
            {
                AssignDate = model.AssignDate == null || model.AssignDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.AssignDate,
                AssignPersonId = model.AssignPersonId??0,
                ChargerId = model.ChargerId??0,
                ChargerName = model.ChargerName,
                Describe=model.Describe,
                EndDate = model.EndDate == null || model.EndDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.EndDate,
                Extend = model.Extend ?? 0,
                ExtendEx = model.ExtendEx,
                FileIcon = model.FileIcon,
                FileName = model.FileName == null ? "" : model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize == null ? 0.0 : (double)model.FileSize,
                IsChangeTask = model.IsChangeTask == 1,
                IsDelete = model.IsDelete == 1,
                Name = model.Name,
                PlanEndDate = model.PlanEndDate == null || model.PlanEndDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.PlanEndDate,
                PlanStartDate = model.PlanStartDate == null || model.PlanStartDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.PlanStartDate,
                PlanId = model.PlanId??0,
                RejectReason = model.RejectReason,
                Status = (ProductStatusEnum)model.Status,
                StartData = model.StartData == null || model.StartData == new DateTime(1900, 1, 1) ? DateTime.MinValue : (DateTime)model.StartData,
                Id=model.Id,
                AssignPersonName =staff==null?"":staff.Name,
                PlanName=plan==null?"":plan.Name,
                Address=model.Address
            };
        }
        /// <summary>
        /// Copies a live task file field by field. AddPlanInfo then sets PlanTaskId to the id of
        /// the task it just saved.
        /// </summary>
        private PlanTaskFile ConverToPlanTaskFile(PlanTaskFileInfo model)
        {
            return new PlanTaskFile()
            {
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize,
                Id = model.Id,
                IsDelete = model.IsDelete,
                PlanTaskId = model.PlanTaskId,
                Type = model.Type,
                UpPersonId = model.UpPersonId
            };
        }
        /// <summary>
        /// Makes an archive copy: the live file's Id goes to PlanTaskFileId, and the archive row's
        /// own Id is left unset. The HistoryPlanTaskFile overload of ConverToPlanTaskFileInfo
        /// reverses this pairing.
        /// </summary>
        private HistoryPlanTaskFile ConverToHistoryPlanTaskFile(PlanTaskFileInfo model)
        {
            return new HistoryPlanTaskFile()
            {
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize,
                PlanTaskFileId = model.Id,
                IsDelete = model.IsDelete,
                PlanTaskId = model.PlanTaskId,
                Type = model.Type,
                UpPersonId = model.UpPersonId
            };
        }
        /// <summary>
        /// Null numbers default to 0 and a null FileSize to 0.0. UpPersonName comes from the first
        /// staff entry whose id matches, or "" when none does.
        /// </summary>
        private PlanTaskFileInfo ConverToPlanTaskFileInfo(PlanTaskFile model, List<StaffInfo> staffInfos)
        {
            var upMan = staffInfos.FirstOrDefault(s => s.Id == model.UpPersonId);
            return new PlanTaskFileInfo()
            {
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize==null?0.0:(double)model.FileSize,
                Id = model.Id,
                IsDelete = model.IsDelete??0,
                PlanTaskId = model.PlanTaskId??0,
                Type = model.Type??0,
                UpPersonId = model.UpPersonId??0,
                UpPersonName = upMan == null ? ""  : upMan.Name
            };
        }
        /// <summary>
        /// The result takes its Id from PlanTaskFileId, or 0 when that is null, so it matches the
        /// live file's id. The archive row's key is kept in HistoryId.
        /// </summary>
        private PlanTaskFileInfo ConverToPlanTaskFileInfo(HistoryPlanTaskFile model, List<StaffInfo> staffInfos)
        {
            var upMan = staffInfos.FirstOrDefault(s => s.Id == model.UpPersonId);
            return new PlanTaskFileInfo()
            {
                FileIcon = model.FileIcon,
                FileName = model.FileName,
                FilePath = model.FilePath,
                FileSize = model.FileSize == null ? 0.0 : (double)model.FileSize,
                Id = model.PlanTaskFileId??0,
                IsDelete = model.IsDelete ?? 0,
                PlanTaskId = model.PlanTaskId??0,
                Type = model.Type??0,
                UpPersonId = model.UpPersonId??0,
                UpPersonName =upMan==null?"":upMan.Name,
                HistoryId=model.Id
            };
        }
        /// <summary>
        /// 添加检验计划
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ResPlanInfo AddPlanInfo(ResPlanInfo model)
        {
            // The model and every nested list walked below must be non-null, because List.ForEach
            // on a null list throws and the insert is aborted.
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Each SaveChanges call below runs inside this scope, so all the inserts share
                    // one ambient transaction. If the method leaves before Complete, disposing the
                    // scope rolls every insert back.
                    using (TransactionScope scope = new TransactionScope())
                    {
                        bool result = false;
                        // CreatDate is set on the model before conversion, and the returned model
                        // keeps this same value.
                        model.CreatDate = DateTime.Now;
                        PlanInfo plan = db.PlanInfoes.Add(ConverToPlan(model));
                        // SaveChanges returns the number of rows written, so zero means the plan
                        // row was not inserted.
                        result = db.SaveChanges() > 0;
                        if (!result)
                        {
                            // Leaves without calling Complete, so the transaction is not
                            // committed.
                            return null;
                        }
                        // The new plan's id is read back from the added entity, which the save
                        // fills in with the id the database assigned.
                        // Later rows for subsystems and groups need this id, so it must be set
                        // before the loops below.
                        model.Id = plan.Id;//获取新生成的计划id
                        // Each subsystem is saved on its own, so that system.Id is known before
                        // its inner types are added.
                        model.PlatformSystemInfos.ForEach(c =>
                        {
                            //添加子系统
                            var system = ConverToPlanProductionSystem(c);
                            system.PlanId = plan.Id;
                            db.PlanProductionSystems.Add(system);
                            // This save also writes any leaf rows that the previous iteration
                            // queued.
                            db.SaveChanges();
                            c.PlatformSystemInerTypeInfos.ForEach(s =>
                            {
                                var inetrType = CoverToPlanSystemInerType(s);
                                inetrType.PlanId = plan.Id;
                                inetrType.PlanSystemId = system.Id;
                                db.PlanSystemInerTypes.Add(inetrType);
                                // Saving the inner type gives it its id. The documents, devices
                                // and software added next are only queued, and they reach the
                                // database at the next SaveChanges, wherever that comes.
                                db.SaveChanges();
                                s.PlatformSystemDocmentInfos.ForEach(d => { var e = ConverToPlanSystemDocment(d); e.InerTypeId = inetrType.Id; db.PlanSystemDocments.Add(e); });
                                // Device rows have two parents, so both the subsystem id and the
                                // inner type id are set on them.
                                s.PlatformSystemDeviceInfos.ForEach(d => { var e = CoverToPlanSystemDevice(d); e.PlanSystemId = system.Id; e.InnerTypeId = inetrType.Id; db.PlanSystemDevices.Add(e); });
                                s.PlatformSystemSoftWareInfos.ForEach(d => { var e = CoverToPlanSystemSoftWare(d); e.InerTypeId = inetrType.Id; db.PlanSystemSoftWares.Add(e); });
                            });
                        });
                        // Groups follow the same pattern: the group is saved for its id, and then
                        // its equipment, documents, parameters, software, change equipment and
                        // inspection items are queued under group.Id.
                        model.PlanGroupInfos.ForEach(c =>
                        {
                            //添加项目
                            var group = ConverToPlanGroup(c);
                            group.PlanId = plan.Id;
                            db.PlanGroups.Add(group);
                            db.SaveChanges();
                            c.PlatformEquipmentInfos.ForEach(e => { var pdoc = ConverToPlanEquipMent(e); pdoc.PlanGroupId = group.Id; db.PlanEquipMents.Add(pdoc); });
                            c.DocmentInfos.ForEach(e => { var pdoc = ConverToPlanDocment(e); pdoc.PlanGroupId = group.Id; db.PlanDocments.Add(pdoc); });
                            c.PlatformParameterInfos.ForEach(e => { var pdoc = ConverToPlanParameter(e); pdoc.PlanGorupId = group.Id; db.PlanParameters.Add(pdoc); });
                            c.SoftWareInfos.ForEach(e => { var psoft = ConverToPlanSoftWare(e); psoft.PlanGorupId = group.Id; db.PlanSoftWares.Add(psoft); });
                            c.RepairEquipmentInfos.ForEach(e => { var sc = ConverToPlanChangeEquipment(e); sc.GroupId = group.Id; db.PlanChangeEquipments.Add(sc); });
                            c.YearlySpectionItemInfos.ForEach(e => { var ta = ConverToPlanYearlyInspectionItem(e); ta.GroupId = group.Id; db.PlanYearlyInspectionItems.Add(ta); });
                            // Each task needs both the group id and the plan id, and it is saved
                            // alone so its id is ready for its file rows.
                            c.PlanTaskInfos.ForEach(e =>
                            {
                                var ta = ConvertToPlantask(e);
                                ta.GroupId = group.Id;
                                ta.PlanId = plan.Id;
                                db.PlanTasks.Add(ta);
                                db.SaveChanges();
                                // The file rows are only queued here. They are written by the next
                                // task's save, the next group's save or the final save.
                                e.PlanTaskFileInfos.ForEach(f => { var file = ConverToPlanTaskFile(f); file.PlanTaskId = ta.Id; db.PlanTaskFiles.Add(file); });
                            });
                        });
                        // The result of this last save is not checked. The scope completes even
                        // when it saved nothing.
                        result = db.SaveChanges() > 0;
                        // Complete marks the transaction to commit, and the commit happens when
                        // the scope is disposed at the end of the using block.
                        scope.Complete();
                        // Of the model's fields, this method writes back only Id and CreatDate,
                        // and the nested items keep the ids they arrived with.
                        return model;
                    }
                }
            }
            catch
            {
                // Rethrows the exception with its original stack. The scope has already been
                // disposed without Complete, so nothing from this call is committed.
                throw;
            }
        }
    }
}
