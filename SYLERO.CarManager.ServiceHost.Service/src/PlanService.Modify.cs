/*
 * Updates one stored plan and its whole tree of child rows from a sent ResPlanInfo, inside a
 * single transaction. The plan's own columns are copied and saved first. The plan's existing
 * production systems, groups and their child rows are then read into lists as a snapshot. Next the
 * sent systems and groups are walked: each item is looked up by Id, updated when found and added
 * when not, and new systems and groups are saved at once, before their children are linked to
 * their Id. Last, each snapshot list is compared with what was sent, stored rows not sent again
 * are removed or flagged, and one final save and Complete commit everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 计划服务
    /// </summary>
    public partial class PlanService : IPlanService
    {
        /// <summary>
        /// 修改计划信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifyPlanInfo(ResPlanInfo model)
        {
            try
            {
                // One context and one TransactionScope cover the whole update. The SaveChanges
                // calls made part way through, for the plan columns and for new systems and
                // groups, belong to the same transaction. They are committed only when Complete is
                // reached, and are rolled back on an early return or an exception.
                using (var db = new CarManager.ServiceHost.Entity.SYLEROCarManagerEntities())
                using (var tran = new TransactionScope())
                {
                    // Reassigned by the saves below; the value actually returned comes from the
                    // final save.
                    bool result = false;
                    // The plan is found by Id alone. When none matches, false is returned before
                    // anything is written, and the scope is disposed without Complete.
                    var plan = db.PlanInfoes.FirstOrDefault(p => p.Id == model.Id);
                    if (plan == null)
                        return false;
                    // The plan's columns are overwritten from the model as sent, empty or zero
                    // values included; nothing here keeps a stored value when the model leaves a
                    // field unset.
                    plan.AplicationId = model.AplicationId;
                    // A date equal to DateTime.MinValue, the value of a DateTime never assigned,
                    // is stored as the fixed 1900 date built here; any other date is copied as is.
                    // For example, a model whose ApplicationDate was never set stores the 1900
                    // value. Every date assigned in this method follows the same rule.
                    plan.ApplicationDate = model.ApplicationDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApplicationDate;
                    plan.ApproveDate = model.ApproveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApproveDate;
                    plan.ApproveId = model.ApproveId;
                    plan.ApplyKnotRemark = model.ApplyKnotRemark;
                    plan.CreatDate = model.CreatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CreatDate;
                    plan.EndTime = model.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndTime;
                    plan.EstimateWorkload = model.EstimateWorkload;
                    plan.Name = model.Name;
                    plan.No = model.No;
                    plan.PlatformCarConfigId = model.PlatformCarConfigId;
                    plan.ProjectId = model.ProjectId;
                    // Status and Type are stored as the integer values of the model's enums. The
                    // removal passes below read plan.Status after this assignment, so they follow
                    // the status being sent, not the one stored before.
                    plan.Status = (int)model.Status;
                    plan.Type = (int)model.Type;

                    plan.KnotRebackReason = model.KnotRebackReason;
                    plan.KnotTime = model.KnotTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.KnotTime;
                    plan.PlanEndTime = model.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanEndTime;
                    plan.PlanStartTime = model.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanStartTime;
                    plan.RebackReason = model.RebackReason;
                    //计划组本体

                    var groupinfos = new List<PlanGroupInfo>();
                    // Lists such as this one gather the sent items as the loops below walk the
                    // model. Each removal pass matches stored rows against one of them by Id, so a
                    // stored row is kept only when some sent item carries the same Id.
                    var systemInfos = new List<PlatformSystemInfo>();
                    var softwareInfos = new List<PlatformSoftWareInfo>();
                    var docmentInfos = new List<PlatformDocmentInfo>();
                    var equipmentInfos = new List<PlatformEquipmentInfo>();
                    var parameInfos = new List<PlatformParameterInfo>();
                    var systemTypeInfos = new List<PlatformSystemInerTypeInfo>();
                    var allPlatformSystemDeviceInfos = new List<PlatformSystemDeviceInfo>();
                    var allPlatformSystemDocmentInfos = new List<PlatformSystemDocmentInfo>();
                    var allPlatformSystemSoftWareInfos = new List<PlatformSystemSoftWareInfo>();
                    var eqinfos = new List<RepairEquipmentInfo>();
                    var taskInfos = new List<PlanTaskInfo>();
                    var yearlyInfos = new List<YearlySpectionItemInfo>();

                    var oldGroups = new List<PlanGroup>();
                    var oldSystem = new List<PlanProductionSystem>();
                    var allPlanSoftWares = new List<PlanSoftWare>();
                    var allPlanDocments = new List<PlanDocment>();
                    var allPlanEquipMents = new List<PlanEquipMent>();
                    var allPlanParameters = new List<PlanParameter>();
                    var allPlanSystemInerTypes = new List<PlanSystemInerType>();
                    var allPlanSystemDevices = new List<PlanSystemDevice>();
                    var allPlanSystemDocments = new List<PlanSystemDocment>();
                    var allPlanSystemSoftWares = new List<PlanSystemSoftWare>();
                    var oldChanges = new List<PlanChangeEquipment>();
                    var allPlanTasks = new List<PlanTask>();
                    var allPlanYearlyInspectionItems = new List<PlanYearlyInspectionItem>();

                    // This plan's production systems and groups, with their internal types and
                    // group items, are read first. They stay in place: a sent one is found by its
                    // Id and updated, and the removal passes near the end delete or flag the rest.
                    oldSystem = db.PlanProductionSystems.Where(s => s.PlanId == plan.Id).ToList();
                    // ForEach runs one query per stored system, and AddRange reads each result at
                    // once. The list therefore holds the stored internal types of all this plan's
                    // systems before any sent ones are saved.
                    oldSystem.ForEach(s => allPlanSystemInerTypes.AddRange(db.PlanSystemInerTypes.Where(t => t.PlanSystemId == s.Id)));

                    // Groups are read the same way, with one set of queries per group for its
                    // child rows. These give the stored lists that the removal passes check.
                    oldGroups = db.PlanGroups.Where(g => g.PlanId == plan.Id).ToList();
                    oldGroups.ForEach(g =>
                    {
                        allPlanEquipMents.AddRange(db.PlanEquipMents.Where(e => e.PlanGroupId == g.Id));
                        allPlanDocments.AddRange(db.PlanDocments.Where(d => d.PlanGroupId == g.Id));
                        allPlanParameters.AddRange(db.PlanParameters.Where(p => p.PlanGorupId == g.Id));
                        allPlanSoftWares.AddRange(db.PlanSoftWares.Where(s => s.PlanGorupId == g.Id));
                        allPlanTasks.AddRange(db.PlanTasks.Where(t => t.GroupId == g.Id));
                        allPlanYearlyInspectionItems.AddRange(db.PlanYearlyInspectionItems.Where(y => y.GroupId == g.Id));
                        // Only change records whose PlanId differs from this plan are taken here.
                        // Records carrying this plan's id are added by the query after this loop,
                        // so a record that matches both ways is listed only once.
                        oldChanges.AddRange(db.PlanChangeEquipments.Where(c => c.GroupId == g.Id && c.PlanId != plan.Id));
                    });
                    // Change records are captured before the groups are processed, those of this
                    // plan's groups above and those that carry this plan's id here. The comparison
                    // near the end uses this list to find records that were not sent again.
                    oldChanges.AddRange(db.PlanChangeEquipments.Where(p => p.PlanId == plan.Id));
                    // This first save writes the plan's own column changes. It is true only when
                    // some row was written, and the final save replaces it, so it does not decide
                    // the returned result.
                    result = db.SaveChanges() > 0;
                    // The sent collections walked here and below are enumerated directly. Each
                    // must be non-null, or the exception rolls the whole update back.
                    foreach (var systemInfo in model.PlatformSystemInfos)
                    {
                        systemInfos.Add(systemInfo);
                        // The lookup is by Id over the whole table, not only this plan's rows. A
                        // sent Id that belongs to another plan's system finds that row, and the
                        // assignments below move it to this plan.
                        var system = db.PlanProductionSystems.FirstOrDefault(s => s.Id == systemInfo.Id);
                        // A system id that is not found is inserted as a new row.
                        if (system == null)
                        {
                            system = ConverToPlanProductionSystem(systemInfo);
                            system.PlanId = plan.Id;
                            db.PlanProductionSystems.Add(system);
                            // The new system is saved at once, before its internal types below are
                            // linked to system.Id.
                            result = db.SaveChanges() > 0;
                        }
                        // These two assignments run for new and existing systems alike. They set
                        // the plan and the platform system that the row points to.
                        system.PlanId = plan.Id;
                        system.PlatformSystemId = systemInfo.ProductionSystemId;
                        // The sent internal types are kept so the internal-type removal pass can
                        // tell which stored ones were sent again.
                        systemTypeInfos.AddRange(systemInfo.PlatformSystemInerTypeInfos);
                        systemInfo.PlatformSystemInerTypeInfos.ForEach(s =>
                        {
                            // Each sent internal type is converted to a fresh entity rather than
                            // loaded from the context. Its stored state therefore comes from the
                            // conversion plus the two ids set here.
                            PlanSystemInerType inetrType = CoverToPlanSystemInerType(s);
                            inetrType.PlanId = plan.Id;
                            inetrType.PlanSystemId = system.Id;
                            // Each internal type is saved (added, or updated when its Id exists),
                            // carrying this plan's id and the id of the system row.
                            SavePlanSystemInerType(db, inetrType);
                        });
                    }
                    // Each sent group is handled in full before the next one: first the group row,
                    // then its seven kinds of child item.
                    foreach (var groupinfo in model.PlanGroupInfos)
                    {
                        groupinfos.Add(groupinfo);
                        // As with systems, a group is looked up by Id over the groups of all
                        // plans.
                        var group = db.PlanGroups.FirstOrDefault(g => g.Id == groupinfo.Id);
                        if (group == null)
                        {
                            // A new group gets this plan's id and is saved at once, before any
                            // child below takes group.Id as its group key.
                            group = ConverToPlanGroup(groupinfo);
                            group.PlanId = plan.Id;
                            db.PlanGroups.Add(group);
                            //需要重新保存一次改装组
                            db.SaveChanges();
                        }
                        else
                        {
                            group.Extend = groupinfo.Extend;
                            group.ExtendEx = groupinfo.ExtendEx;
                            // An existing group takes its PlanId from the sent group info, whereas
                            // a new group takes plan.Id. TypeName is filled from the sent Name.
                            group.PlanId = groupinfo.PlanId;
                            group.TypeName = groupinfo.Name;
                            group.Type = (int)groupinfo.Type;
                        }
                        // Equipment items: a new one is added unsaved and linked to the group. A
                        // found one has its columns overwritten and is moved to this group,
                        // whatever group held it before.
                        foreach (var equipmentInfo in groupinfo.PlatformEquipmentInfos)
                        {
                            equipmentInfos.Add(equipmentInfo);
                            var doc = db.PlanEquipMents.FirstOrDefault(e => e.Id == equipmentInfo.Id);
                            if (doc == null)
                            {
                                var pdoc = ConverToPlanEquipMent(equipmentInfo);
                                // A new child is linked to the current group's Id.
                                pdoc.PlanGroupId = group.Id;
                                db.PlanEquipMents.Add(pdoc);
                            }
                            else
                            {
                                doc.DeviceId = equipmentInfo.DeviceId;
                                doc.Extend = equipmentInfo.Extend;
                                doc.ExtendEx = equipmentInfo.ExtendEx;
                                doc.MainParameter = equipmentInfo.MainParameter;
                                doc.Model = equipmentInfo.Model;
                                doc.Name = equipmentInfo.Name;
                                doc.No = equipmentInfo.No;
                                doc.PlanGroupId = group.Id;
                                doc.SerialNumber = equipmentInfo.SerialNumber;
                                doc.ServiceTime = equipmentInfo.ServiceTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : equipmentInfo.ServiceTime;
                            }
                        }
                        // A found document row is updated in two columns only: the DocmentId it
                        // refers to and its group.
                        foreach (var docmentInfo in groupinfo.DocmentInfos)
                        {
                            docmentInfos.Add(docmentInfo);
                            var doc = db.PlanDocments.FirstOrDefault(e => e.Id == docmentInfo.Id);
                            if (doc == null)
                            {
                                var pdoc = ConverToPlanDocment(docmentInfo);
                                pdoc.PlanGroupId = group.Id;
                                db.PlanDocments.Add(pdoc);
                            }
                            else
                            {
                                doc.DocmentId = docmentInfo.DocmentId;
                                doc.PlanGroupId = group.Id;
                            }
                        }
                        // Parameter rows link to their group through PlanGorupId. A found one has
                        // each listed column overwritten, with SetDate mapped as for the plan
                        // dates.
                        foreach (var parameInfo in groupinfo.PlatformParameterInfos)
                        {
                            parameInfos.Add(parameInfo);
                            var parameter = db.PlanParameters.FirstOrDefault(e => e.Id == parameInfo.Id);
                            if (parameter == null)
                            {
                                var pdoc = ConverToPlanParameter(parameInfo);
                                pdoc.PlanGorupId = group.Id;
                                db.PlanParameters.Add(pdoc);
                            }
                            else
                            {
                                parameter.DefineStaffId = parameInfo.DefineStaffId;
                                parameter.EquipmentName = parameInfo.EquipmentName;
                                parameter.EquipmentNo = parameInfo.EquipmentNo;
                                parameter.ItemName = parameInfo.ItemName;
                                parameter.ItemValue = parameInfo.ItemValue;
                                parameter.PlanGorupId = group.Id;
                                parameter.ProductionSystemName = parameInfo.ProductionSystemName;
                                parameter.ProductionSystemNo = parameInfo.ProductionSystemNo;
                                parameter.Remark = parameInfo.Remark;
                                parameter.SetDate = parameInfo.SetDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : parameInfo.SetDate;
                            }

                        }
                        // Software rows are handled like documents: on a found row, only the group
                        // and the SoftWareId it refers to are updated.
                        foreach (var softwareInfo in groupinfo.SoftWareInfos)
                        {
                            softwareInfos.Add(softwareInfo);
                            var soft = db.PlanSoftWares.FirstOrDefault(s => s.Id == softwareInfo.Id);
                            if (soft == null)
                            {
                                var psoft = ConverToPlanSoftWare(softwareInfo);
                                psoft.PlanGorupId = group.Id;
                                db.PlanSoftWares.Add(psoft);
                            }
                            else
                            {
                                soft.PlanGorupId = group.Id;
                                soft.SoftWareId = softwareInfo.SoftWareId;
                            }
                        }
                        // Sent repair equipment becomes PlanChangeEquipment rows. Every item, new
                        // or found, is added to eqinfos, which the change-record removal pass
                        // compares with the records read at the start.
                        foreach (var eq in groupinfo.RepairEquipmentInfos)
                        {
                            eqinfos.Add(eq);
                            var s = db.PlanChangeEquipments.FirstOrDefault(e => e.Id == eq.Id);
                            if (s == null)
                            {
                                // A new change record gets only its group id set here. A found one
                                // also takes this plan's id below.
                                var sc = ConverToPlanChangeEquipment(eq);
                                sc.GroupId = group.Id;
                                db.PlanChangeEquipments.Add(sc);
                            }
                            else
                            {
                                s.PlanId = plan.Id;
                                // ObjId becomes DeviceId, and FK_Id becomes PlatDeviceId.
                                s.DeviceId = eq.ObjId;
                                s.InerTypeId = eq.InerTypeId;
                                s.MainParameter = eq.MainParameter;
                                s.NewSerialNumber = eq.NewSerialNumber;
                                s.OldSerialNumber = eq.OldSerialNumber;
                                // Operation and Type are stored as the integer values of the sent
                                // enums.
                                s.Operation = (int)eq.Operation;
                                s.PlanId = plan.Id;
                                s.PlatDeviceId = eq.FK_Id;
                                s.Type = (int)eq.Type;
                                s.GroupId = group.Id;
                                s.planTaskId = eq.PlanTaskId;
                            }
                        }
                        // Tasks are matched by Id. A new task gets both this group and this plan
                        // as its keys.
                        foreach (var task in groupinfo.PlanTaskInfos)
                        {
                            taskInfos.Add(task);
                            var t = db.PlanTasks.FirstOrDefault(e => e.Id == task.Id);
                            if (t == null)
                            {
                                var ta = ConvertToPlantask(task);
                                ta.GroupId = group.Id;
                                ta.PlanId = plan.Id;
                                db.PlanTasks.Add(ta);
                            }
                            else
                            {
                                // The name check must come before Name is overwritten below. A
                                // task whose stored name differs from the sent one gets
                                // IsChangeTask = 1. For example, stored name A sent back as B sets
                                // the flag, while A sent back as A leaves the flag as it was,
                                // since nothing here sets it back to 0.
                                if (t.Name != task.Name)
                                    t.IsChangeTask = 1;
                                t.AssignDate = task.AssignDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : task.AssignDate;
                                t.AssignPersonId = task.AssignPersonId;
                                t.ChargerId = task.ChargerId;
                                t.ChargerName = task.ChargerName;
                                t.Describe = task.Describe;
                                t.EndDate = task.EndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : task.EndDate;
                                t.Extend = task.Extend;
                                t.ExtendEx = task.ExtendEx;
                                t.FileIcon = task.FileIcon;
                                t.FileName = task.FileName;
                                t.FilePath = task.FilePath;
                                t.FileSize = task.FileSize;
                                t.GroupId = group.Id;
                                t.Name = task.Name;
                                t.PlanEndDate = task.PlanEndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : task.PlanEndDate;
                                t.PlanId = plan.Id;
                                t.PlanStartDate = task.PlanStartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : task.PlanStartDate;
                                t.RejectReason = task.RejectReason;
                                t.StartData = task.StartData == DateTime.MinValue ? new DateTime(1900, 1, 1) : task.StartData;
                                t.Address = task.Address;
                            }
                        }
                        // Yearly inspection items: the sent ItemName goes into the Name column,
                        // and a found item is moved to this group.
                        foreach (var item in groupinfo.YearlySpectionItemInfos)
                        {
                            yearlyInfos.Add(item);
                            var t = db.PlanYearlyInspectionItems.FirstOrDefault(e => e.Id == item.Id);
                            if (t == null)
                            {
                                var ta = ConverToPlanYearlyInspectionItem(item);
                                ta.GroupId = group.Id;
                                db.PlanYearlyInspectionItems.Add(ta);
                            }
                            else
                            {
                                t.Content = item.Content;
                                t.GroupId = group.Id;
                                t.Name = item.ItemName;
                                t.Remark = item.Remark;
                            }
                        }
                    }
                    //逻辑删除多余的
                    foreach (var s in allPlanSystemDevices.ToList())
                    {
                        if (allPlatformSystemDeviceInfos.FirstOrDefault(d => d.Id == s.Id) == null)
                        {
                            var dev = db.PlanSystemDevices.FirstOrDefault(d => d.Id == s.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanSystemDevices.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除多余系统文档
                    foreach (var doc in allPlanSystemDocments.ToList())
                    {
                        if (allPlatformSystemDocmentInfos.FirstOrDefault(d => d.Id == doc.Id) == null)
                        {
                            var dev = db.PlanSystemDocments.FirstOrDefault(d => d.Id == doc.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanSystemDocments.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除多余系统软件
                    foreach (var soft in allPlanSystemSoftWares.ToList())
                    {
                        if (allPlatformSystemSoftWareInfos.FirstOrDefault(d => d.Id == soft.Id) == null)
                        {
                            var dev = db.PlanSystemSoftWares.FirstOrDefault(d => d.Id == soft.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanSystemSoftWares.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除多余系统类型
                    foreach (var inerType in allPlanSystemInerTypes.ToList())
                    {
                        // Stored internal types of this plan's systems that no sent system listed
                        // again are removed or flagged. Each pass from here on works the same way.
                        // The stored row is looked up again; when plan.Status is 4 or above, only
                        // IsDelete is set to 1, otherwise the row is deleted. For example, a sent
                        // status of 3 deletes the row, while a status of 4 keeps it with IsDelete
                        // = 1.
                        if (systemTypeInfos.FirstOrDefault(d => d.Id == inerType.Id) == null)
                        {
                            var dev = db.PlanSystemInerTypes.FirstOrDefault(d => d.Id == inerType.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanSystemInerTypes.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除多余系统
                    foreach (var system in oldSystem.ToList())
                    {
                        // A stored system is kept when some sent system carries its Id.
                        if (systemInfos.FirstOrDefault(d => d.Id == system.Id) == null)
                        {
                            var dev = db.PlanProductionSystems.FirstOrDefault(d => d.Id == system.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanProductionSystems.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除多余软件
                    foreach (var soft in allPlanSoftWares.ToList())
                    {
                        // The match is by Id against the software items of all sent groups
                        // together. A software row moved into another sent group is therefore
                        // kept.
                        if (softwareInfos.FirstOrDefault(d => d.Id == soft.Id) == null)
                        {
                            var dev = db.PlanSoftWares.FirstOrDefault(d => d.Id == soft.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanSoftWares.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除多余文档
                    foreach (var doc in allPlanDocments.ToList())
                    {
                        // Stored documents are checked against the documents of all sent groups
                        // together, so a document moved between groups stays.
                        if (docmentInfos.FirstOrDefault(d => d.Id == doc.Id) == null)
                        {
                            var dev = db.PlanDocments.FirstOrDefault(d => d.Id == doc.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanDocments.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除多余设备
                    foreach (var equipment in allPlanEquipMents.ToList())
                    {
                        // Equipment rows read at the start are kept when any sent group still
                        // lists their Id.
                        if (equipmentInfos.FirstOrDefault(d => d.Id == equipment.Id) == null)
                        {
                            var dev = db.PlanEquipMents.FirstOrDefault(d => d.Id == equipment.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanEquipMents.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除多余参数
                    foreach (var parameter in allPlanParameters.ToList())
                    {
                        // Parameters are checked against every sent parameter across all groups.
                        if (parameInfos.FirstOrDefault(d => d.Id == parameter.Id) == null)
                        {
                            var dev = db.PlanParameters.FirstOrDefault(d => d.Id == parameter.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanParameters.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除年检
                    foreach (var yearly in allPlanYearlyInspectionItems.ToList())
                    {
                        // Yearly inspection items read at the start are checked against the items
                        // of all sent groups.
                        if (yearlyInfos.FirstOrDefault(d => d.Id == yearly.Id) == null)
                        {
                            var dev = db.PlanYearlyInspectionItems.FirstOrDefault(d => d.Id == yearly.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanYearlyInspectionItems.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除改装设备
                    foreach (var eq in oldChanges.ToList())
                    {
                        // The check covers both sets of change records read at the start: those
                        // under this plan's groups and those carrying this plan's id.
                        if (eqinfos.FirstOrDefault(d => d.Id == eq.Id) == null)
                        {
                            var dev = db.PlanChangeEquipments.FirstOrDefault(d => d.Id == eq.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanChangeEquipments.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除组
                    foreach (var group in oldGroups.ToList())
                    {
                        // Groups read at the start that are not sent again are looked up once
                        // more. A group that is no longer found is skipped.
                        if (groupinfos.FirstOrDefault(d => d.Id == group.Id) == null)
                        {
                            var dev = db.PlanGroups.FirstOrDefault(d => d.Id == group.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanGroups.Remove(dev);
                            }
                        }
                    }
                    //逻辑删除任务
                    foreach (var task in allPlanTasks.ToList())
                    {
                        // Tasks are checked last. Removals here and above are only marked on the
                        // context and are written by the save that follows.
                        if (taskInfos.FirstOrDefault(d => d.Id == task.Id) == null)
                        {
                            var dev = db.PlanTasks.FirstOrDefault(d => d.Id == task.Id);
                            if (dev != null)
                            {
                                if (plan.Status >= 4)
                                    dev.IsDelete = 1;
                                else
                                    db.PlanTasks.Remove(dev);
                            }
                        }
                    }
                    // This save writes every add, update, flag and removal made since the previous
                    // save. SaveChanges returns a count that is never negative, so when it returns
                    // normally the result is true, even if no row changed; a failure surfaces as
                    // an exception instead.
                    result = db.SaveChanges() >= 0;
                    // Complete lets the scope commit when it is disposed at the end of the using
                    // block, and the earlier saves in this method are committed with it.
                    tran.Complete();
                    return result;
                }
            }
            catch
            {
                // The exception is rethrown unchanged. Since Complete was not reached, disposing
                // the scope rolls back every save made in this call.
                throw;
            }
        }
    }
}
