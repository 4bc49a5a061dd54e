/*
 * Reads plan-related records and applies a plan's recorded equipment changes to the platform
 * configuration tables. Each method opens its own SYLEROCarManagerEntities context and disposes it
 * before returning, so no entity state is shared between calls. The read methods filter by plan or
 * group id and pass each entity to converter methods of the partial class to build model objects.
 * The write method joins change rows to plan groups, replays each Add, Delete or Edit against
 * platform equipment or platform system device rows, and commits them all with one SaveChanges
 * inside a TransactionScope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Common;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Model.Enum;


namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService :IService.IPlanService
    {

        /// <summary>
        /// Finds the most recent history snapshot of a plan, taken as the history row with the
        /// highest Id, and returns it as a full ResPlanInfo; returns null when the plan has no
        /// history rows.
        /// </summary>
        public Model.ResPlanInfo GetNearrestHistoryPlanInfoById(int planId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The query is deferred, so Count, Max and FirstOrDefault below each run
                    // against the database.
                    var querys = db.HistoryPlanInfoes.Where(cp => cp.PlanId == planId);
                    if (querys != null && querys.Count() > 0)
                    {
                        // Picks the row whose Id equals the largest Id for this plan; for history
                        // rows with Ids 4, 7 and 12 this selects 12.
                        var result = querys.FirstOrDefault(q => q.Id == querys.Max(p => p.Id));
                        if (result == null) return null;
                        // Only the Id is taken from the row here, and GetHistoryPlanInfoById
                        // builds the returned model from it.
                        return GetHistoryPlanInfoById(result.Id);
                    }
                    return null;
                  
                }
            }
            catch
            {
                // Rethrows unchanged, so callers see the original exception and stack trace.
                throw;
            }
        }

        /// <summary>
        /// Builds the task models of one plan group, each with its attached file models, and
        /// returns an empty list when the group has no tasks.
        /// </summary>
        public IEnumerable<Model.PlanTaskInfo> GetPlanTaskInfosByGroupId(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<Model.PlanTaskInfo> result = new List<Model.PlanTaskInfo>();
                    var querys = db.PlanTasks.Where(t => t.GroupId == groupId);
                    if (querys == null)
                        return null;
                    // Staff and plan tables are loaded into memory once and shared by every
                    // converter call in the loop, instead of being looked up per task.
                    var _staffs = db.StaffInfoes.ToList();
                    var _PlanInfoes = db.PlanInfoes.ToList();
                    foreach (var item in querys)
                    {
                        Model.PlanTaskInfo taskResult = ConvertToPlanTaskInfo(item, _staffs, _PlanInfoes);
                        // Files are fetched with a separate query for each task, keyed by the
                        // task's Id.
                        var querysPlanTaskFile = db.PlanTaskFiles.Where(t => t.PlanTaskId == item.Id);
                        foreach (var taskFile in querysPlanTaskFile)
                        {
                            var p = ConverToPlanTaskFileInfo(taskFile, _staffs);
                            // Each file model carries its owning task's name, copied from the
                            // already converted task.
                            p.PlanTaskName = taskResult.Name;
                            taskResult.PlanTaskFileInfos.Add(p);
                        }
                        result.Add(taskResult);
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<Model.YearlySpectionItemInfo> GetYearlySpectionItemInfosByGroupId(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Returns an empty list, not null, when the group has no yearly inspection
                    // items.
                    List<Model.YearlySpectionItemInfo> result = new List<Model.YearlySpectionItemInfo>();
                    var querys = db.PlanYearlyInspectionItems.Where(t => t.GroupId == groupId);
                    if (querys == null)
                        return null;
                    foreach (var item in querys)
                    {
                        Model.YearlySpectionItemInfo yearlySpectionResult = ConverToYearlySpectionItemInfo(item);
                        result.Add(yearlySpectionResult);
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Applies the equipment changes recorded for a plan to the platform equipment and platform
        /// system device tables, but only when the plan status equals 9; for any other status
        /// nothing is changed and true is still returned.
        /// </summary>
        public bool ChangePlatformconfigByPlanChangeEquipment(Model.ResPlanInfo plan)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                   
                    // Every add, remove and edit below is only tracked in the context until
                    // SaveChanges; if anything throws before Complete, disposing the scope rolls
                    // the transaction back, so the changes apply all together or not at all.
                    using (TransactionScope scope=new TransactionScope())
                    {
                        if (plan.Status == (Model.Enum.PlanStatus)9)
                        {
                            // Change rows are linked to a plan only through their group, so they
                            // are joined to PlanGroups to get the owning PlanId.
                            var querys = from pc in db.PlanChangeEquipments
                                         join g in db.PlanGroups
                                           on pc.GroupId equals g.Id
                                         select new { pc, g.PlanId };
                            var result = querys.Where(g => g.PlanId == plan.Id);
                            foreach (var item in result)
                            {
                                // Type is nullable and read through Value, so a change row with no
                                // Type throws and aborts the whole batch.
                                var type = (EquipemtType)item.pc.Type.Value;
                                switch(type)
                                {                                
                                    case EquipemtType.PlatformEquipment:
                                        {
                                            // Operation is read the same way, so a missing
                                            // Operation also throws.
                                            var operation =(OperationType) item.pc.Operation.Value;
                                            switch(operation)
                                            {
                                                case OperationType.Add:
                                                    {
                                                        // The new row takes the change row's New fields, and
                                                        // its configuration group is the change row's own
                                                        // GroupId.
                                                        PlatformEquipment platformEquipment = new PlatformEquipment()
                                                        {
                                                            DeviceId = item.pc.DeviceId,
                                                            MainParameter = item.pc.MainParameter,
                                                            Model = item.pc.NewModel,
                                                            Name = item.pc.NewName,
                                                            No = item.pc.NewNo,
                                                            SerialNumber = item.pc.NewSerialNumber,
                                                            PlatformConfigGorupId = item.pc.GroupId
                                                        };
                                                        db.PlatformEquipments.Add(platformEquipment);
                                                    }
                                                    break;
                                                case OperationType.Delete:
                                                    {
                                                        // Platform equipment rows, like the system device
                                                        // rows below, are found by PlatDeviceId.
                                                        var delete = db.PlatformEquipments.FirstOrDefault(w => w.Id == item.pc.PlatDeviceId);
                                                        // A missing target row skips straight to the next
                                                        // change item, because continue inside the switch
                                                        // applies to the foreach.
                                                        if (delete == null)
                                                            continue;
                                                        db.PlatformEquipments.Remove(delete);
                                                    }
                                                    break;                                
                                                case OperationType.Edit:
                                                    {
                                                        var update = db.PlatformEquipments.FirstOrDefault(w => w.Id == item.pc.PlatDeviceId);
                                                        if (update == null)
                                                            continue;
                                                        // An edit overwrites every listed field, including
                                                        // the group, with the change row's values.
                                                        update.DeviceId = item.pc.DeviceId;
                                                        update.MainParameter = item.pc.MainParameter;
                                                        update.Model = item.pc.NewModel;
                                                        update.Name = item.pc.NewName;
                                                        update.No = item.pc.NewNo;
                                                        update.SerialNumber = item.pc.NewSerialNumber;
                                                        update.PlatformConfigGorupId = item.pc.GroupId;
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        break;
                                    case EquipemtType.PlatformSystemDevice:
                                        {
                                            var operation = (OperationType)item.pc.Operation.Value;
                                            switch(operation)
                                            {
                                                case OperationType.Add:
                                                    {
                                                        // Every added system device starts with a count of 1
                                                        // and is tied to the change row's PlatformSystemId.
                                                        PlatformSystemDevice platformSystemDevice = new PlatformSystemDevice()
                                                        {
                                                            DeviceId = item.pc.DeviceId,
                                                            InnerTypeId = item.pc.InerTypeId,
                                                            No = item.pc.NewNo,
                                                            Num = 1,
                                                            PlatformSystemId = item.pc.PlatformSystemId
                                                        };
                                                        db.PlatformSystemDevices.Add(platformSystemDevice);
                                                    }
                                                    break;
                                                case OperationType.Delete:
                                                    {
                                                        var delete = db.PlatformSystemDevices.FirstOrDefault(w => w.Id == item.pc.PlatDeviceId);
                                                        // A missing target row is ignored here, with the
                                                        // same effect as the continue used for platform
                                                        // equipment.
                                                        if (delete != null)
                                                            db.PlatformSystemDevices.Remove(delete);
                                                    }
                                                    break;
                                                case OperationType.Edit:
                                                    {
                                                        // An edit resets Num to 1 and leaves
                                                        // PlatformSystemId as it was, so an edit cannot move
                                                        // a device to another system.
                                                        var update = db.PlatformSystemDevices.FirstOrDefault(w => w.Id ==item.pc.PlatDeviceId);
                                                        if (update != null)
                                                        {
                                                            update.DeviceId = item.pc.DeviceId;
                                                            update.InnerTypeId = item.pc.InerTypeId;
                                                            update.No = item.pc.NewNo;
                                                            update.Num = 1;
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                         }
                                    break;
                                    // Change rows of any other equipment type, and operations
                                    // outside Add, Delete and Edit, are skipped without error.
                                    default:
                                        break;
                                }
                            }                          
                        }
                        // Writes all tracked changes in one call; when the status check failed
                        // nothing is pending and the count is 0.
                        int count=db.SaveChanges();
                        // Marks the transaction as committed; without this call disposal of the
                        // scope would roll back the saved changes.
                        scope.Complete();
                        // SaveChanges returns a non-negative count of written entries, so the
                        // method returns true whenever it gets this far, and failures reach the
                        // caller as exceptions.
                        return count >= 0;
                    }
                 
                }
            }
            catch
            {
                // Exceptions from the database or from missing Type or Operation values are
                // rethrown unchanged after the transaction scope has been disposed.
                throw;
            }
        }

    }
}
