/*
 * Builds the full response model for one historical plan snapshot, read from the database by its
 * id, and returns null when no such snapshot exists. It loads the history plan row and converts
 * it. It then attaches production systems, whose inner-type nodes are filled with documents,
 * software or devices. Last, it attaches plan groups with their equipment, documents, software,
 * parameters, replacement equipment, yearly inspection items and tasks. Every query runs inside
 * one context that lives for the whole call, so each lazy query is enumerated before the method
 * returns, and converter helpers shape each entity into its model type.
 */
using System;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService:IPlanService
    {


        #region 计划/方案写入数据库
        /// <summary>
        /// 根据历史计划ID获取计划状态信息
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public Model.ResPlanInfo GetHistoryPlanInfoById(int Id)
        {
            // The catch only rethrows with throw;, so any exception from the database or the
            // converters reaches the caller with its original stack trace.
            try
            {
                // One context serves every query below, and it is disposed when the using block
                // ends, after the whole tree has been built.
                using (var dbcontext = new SYLEROCarManagerEntities())
                {
                    // Finds the snapshot whose Id matches, and FirstOrDefault yields null when no
                    // row has this Id.
                    var query = dbcontext.HistoryPlanInfoes.FirstOrDefault(cp => cp.Id == Id);
                    if (query == null)
                    {
                        // A missing snapshot is reported as null rather than as an exception, so
                        // callers have to check the result for null.
                        return null;
                    }
                    // The top-level plan model is created from the snapshot plus full in-memory
                    // lists of staff, platform car configurations and project managements, which
                    // are passed to the converter.
                    var planInfo = ConverToResPlanInfo(query, dbcontext.StaffInfoes.ToList(),dbcontext.PlatformCarInfoConfigs.ToList(),dbcontext.ProjectManagements.ToList());
                    // These whole tables are read into memory once here and handed to the
                    // converters inside the loops below as lookup lists.
                    var Staffs = dbcontext.StaffInfoes.ToList();
                    var Systems = dbcontext.SystemTypes.ToList();
                    var softs = dbcontext.SoftWareTypes.ToList();
                    var plans = dbcontext.PlanInfoes.ToList();
                    // The stored numeric Type is cast to PlanType, and only QHF takes the first
                    // branch. Every other value, including numbers with no named member, uses the
                    // default branch.
                    switch ((PlanType)query.Type)
                    {
                        case Model.Enum.PlanType.QHF:
                            {

                                // For QHF plans the history system rows are joined to
                                // ProductionSystems. Because this is an inner join, a row whose
                                // PlatformSystemId matches no production system is left out.
                                var queryPlanSystem = from plan in dbcontext.HistoryPlanProductionSystems
                                                      join plat in dbcontext.ProductionSystems
                                                          on plan.PlatformSystemId equals plat.Id
                                                      select new { plan = plan, plat = plat };
                                // A second inner join reaches SystemInfoes through the joined
                                // row's SystemId, so each result carries the history row, its
                                // production system and its system info.
                                var CarSystem = from p in queryPlanSystem
                                                join s in dbcontext.SystemInfoes
                                                  on p.plat.SystemId equals s.Id
                                                select new { plan = p.plan, plat = p.plat, s = s };

                                // The filter on HistoryPlanId is composed into the query before it
                                // is enumerated, so only this snapshot's systems are read.
                                foreach (var item in CarSystem.Where(p => p.plan.HistoryPlanId == query.Id))
                                {
                                    // In this branch the converter gets a new empty
                                    // PlatformProductionSystemInfo instead of the joined
                                    // production system row.
                                    var planSystem = ConverToPlanProductionSystem(item.plan, new PlatformProductionSystemInfo(), item.s, Staffs,Systems);
                                    // Inner types are matched by the history system row's Id, not
                                    // by the production system's Id.
                                    var typeQuery = dbcontext.HistoryPlanSystemInerTypes.Where(t => t.HistoryPlanSystemId == item.plan.Id);
                                    foreach (var type in typeQuery)
                                    {
                                        var plattype = CoverToPlatformSystemInerTypeInfo(type);
                                        // The inner type's Type picks which child collection is
                                        // filled. A value other than WJZ, RJ or SB matches no
                                        // case, and the inner type is still added below with empty
                                        // children.
                                        switch ((InrgroupType)plattype.Type)
                                        {
                                            case InrgroupType.WJZ:
                                                // WJZ inner types collect documents: history
                                                // document links are joined to DocmentInfoes, then
                                                // narrowed to this inner type by InerTypeId.
                                                var queryPlanSystemDocment= from pd in dbcontext.HistoryPlanSystemDocments
                                                          join d in dbcontext.DocmentInfoes
                                                          on pd.DocmentId equals d.Id
                                                          select new { pd = pd, d = d };
                                                foreach (var pd in queryPlanSystemDocment.Where(e=>e.pd.InerTypeId==type.Id))
                                                {

                                                    var doc = CoverToPlatformSystemDocmentInfo(pd.pd, pd.d);
                                                    plattype.PlatformSystemDocmentInfos.Add(doc);
                                                }
                                                //类型下的所有文件
                                                break;
                                            case InrgroupType.RJ:
                                                // RJ inner types collect software the same way, by
                                                // joining history software links to SoftWareInfoes
                                                // and filtering on InerTypeId.
                                                var queryPlanSystemSoftWare = from ps in dbcontext.HistoryPlanSystemSoftWares
                                                                              join s in dbcontext.SoftWareInfoes
                                                                              on ps.SoftWareId equals s.Id
                                                                              select new { ps=ps, s=s };
                                                foreach (var ps in queryPlanSystemSoftWare.Where(e=>e.ps.InerTypeId==type.Id))
                                                {
                                                    var sd = CoverToPlatformSystemSoftWareInfo(ps.ps, ps.s);
                                                    plattype.PlatformSystemSoftWareInfos.Add(sd);
                                                }
                                                break;
                                            case   InrgroupType.SB:
                                                // SB inner types collect devices, and here the link
                                                // column is InnerTypeId, spelled differently from
                                                // the document and software tables.
                                                var queryPlanSystemDevice = from pd in dbcontext.HistoryPlanSystemDevices
                                                                            join d in dbcontext.DeviceInfoes
                                                                            on pd.DeviceId equals d.Id
                                                                            select new { pd = pd, d = d };
                                                foreach (var pd in queryPlanSystemDevice.Where(e=>e.pd.InnerTypeId==type.Id))
                                                {
                                                    var d = CoverToPlatformSystemDeviceInfo(pd.pd, pd.d);
                                                    plattype.PlatformSystemDeviceInfos.Add(d);
                                                }
                                                break;
                                        }
                                        // The inner type is added after its children are filled,
                                        // whichever case matched.
                                        planSystem.PlatformSystemInerTypeInfos.Add(plattype);
                                    }
                                    // Each converted system is appended to the plan in the order
                                    // the query returns them.
                                    planInfo.PlatformSystemInfos.Add(planSystem);
                                }
                            }
                            break;
                        // All non-QHF plans join against PlatformProductionSystemInfoes instead of
                        // ProductionSystems.
                        default:
                            {

                                var queryPlanSystem = from plan in dbcontext.HistoryPlanProductionSystems
                                                      join plat in dbcontext.PlatformProductionSystemInfoes
                                                       on plan.PlatformSystemId equals plat.Id
                                                      select new { plan = plan, plat = plat };
                                var CarSystem = from p in queryPlanSystem
                                                join s in dbcontext.SystemInfoes
                                                  on p.plat.SystemId equals s.Id
                                                select new { plan = p.plan, plat = p.plat, s = s };

                                foreach (var item in CarSystem.Where(p => p.plan.HistoryPlanId == query.Id))
                                {
                                    // Unlike the QHF branch, this branch passes the platform
                                    // system row from the join to the converter.
                                    var planSystem = ConverToPlanProductionSystem(item.plan, item.plat, item.s,Staffs,  Systems);
                                    // From here on, the inner-type handling matches the QHF branch
                                    // step for step.
                                    var typeQuery = dbcontext.HistoryPlanSystemInerTypes.Where(t => t.HistoryPlanSystemId == item.plan.Id);
                                    foreach (var type in typeQuery)
                                    {
                                       var plattype= CoverToPlatformSystemInerTypeInfo(type);
                                        switch ((InrgroupType)plattype.Type)
                                        {
                                            case InrgroupType.WJZ:
                                                var queryPlanSystemDocment = from pd in dbcontext.HistoryPlanSystemDocments
                                                                             join d in dbcontext.DocmentInfoes
                                                                             on pd.DocmentId equals d.Id
                                                                             select new { pd = pd, d = d };
                                                foreach (var pd in queryPlanSystemDocment.Where(e=>e.pd.InerTypeId==type.Id))
                                                {

                                                    var doc = CoverToPlatformSystemDocmentInfo(pd.pd, pd.d);
                                                    plattype.PlatformSystemDocmentInfos.Add(doc);
                                                }
                                                //类型下的所有文件
                                                break;
                                            case InrgroupType.RJ:
                                                var queryPlanSystemSoftWare = from ps in dbcontext.HistoryPlanSystemSoftWares
                                                                              join s in dbcontext.SoftWareInfoes
                                                                              on ps.SoftWareId equals s.Id
                                                                              select new { ps = ps, s = s };
                                                foreach (var ps in queryPlanSystemSoftWare.Where(e=>e.ps.InerTypeId==type.Id))
                                                {
                                                    var sd = CoverToPlatformSystemSoftWareInfo(ps.ps, ps.s);
                                                    plattype.PlatformSystemSoftWareInfos.Add(sd);
                                                }
                                                break;
                                            case InrgroupType.SB:
                                                var queryPlanSystemDevice = from pd in dbcontext.HistoryPlanSystemDevices
                                                                            join d in dbcontext.DeviceInfoes
                                                                            on pd.DeviceId equals d.Id
                                                                            select new { pd = pd, d = d };
                                                foreach (var pd in queryPlanSystemDevice.Where(e=>e.pd.InnerTypeId==type.Id))
                                                {
                                                    var d = CoverToPlatformSystemDeviceInfo(pd.pd, pd.d);
                                                    plattype.PlatformSystemDeviceInfos.Add(d);
                                                }
                                                break;
                                        }
                                        planSystem.PlatformSystemInerTypeInfos.Add(plattype);
                                    }
                                    planInfo.PlatformSystemInfos.Add(planSystem);
                                }
                            }
                            break;
                    }

                    // Groups are read for every plan type, after the systems, by matching
                    // HistoryPlanId to the snapshot's Id.
                    var queryGroup = dbcontext.HistoryPlanGroups.Where(g => g.HistoryPlanId == query.Id);
                    foreach (var group in queryGroup)
                    {
                        var platformGroupInfo = ConverToPlanGroup(group);
                        // Every group gets the snapshot's PlanId. When the snapshot has no PlanId,
                        // the null becomes 0, so each of its groups carries PlanId 0.
                        platformGroupInfo.PlanId = query.PlanId ?? 0;
                        var queryGroupEquipment=dbcontext.HistoryPlanEquipMents.Where(e=>e.HistoryPlanGroupId==group.Id);
                        foreach (var equipment in queryGroupEquipment)
                        {
                            var platformEquipment = ConverToPlatformEquipmentInfo(equipment);
                            platformGroupInfo.PlatformEquipmentInfos.Add(platformEquipment);
                        }
                        var queryGroupDocment = dbcontext.HistoryPlanDocments.Where(e => e.HistoryPlanGroupId == group.Id);
                        foreach (var plandoc in queryGroupDocment)
                        {
                            // Each linked document is fetched by its DocmentId. FirstOrDefault
                            // gives null when no document row has that id, and that value is
                            // passed on to the converter as it is.
                            var docment = dbcontext.DocmentInfoes.FirstOrDefault(d => d.Id == plandoc.DocmentId);
                            platformGroupInfo.DocmentInfos.Add(ConverToPlatformDocmentInfo(plandoc, docment));
                        }
                        // Software links and parameters are filtered by HistoryPlanGorupId,
                        // spelled as the tables spell the column.
                        var queryGroupSoft = dbcontext.HistoryPlanSoftWares.Where(e => e.HistoryPlanGorupId == group.Id);
                        foreach (var plansoft in queryGroupSoft)
                        {
                            // Software is looked up per link in the same way as documents, and the
                            // converter also receives the full software type list loaded earlier.
                            var soft = dbcontext.SoftWareInfoes.FirstOrDefault(s => s.Id == plansoft.SoftWareId);
                            platformGroupInfo.SoftWareInfos.Add(ConverToPlatformSoftWareInfo(plansoft, soft, softs));
                        }
                        var queryParameter = dbcontext.HistoryPlanParameters.Where(e => e.HistoryPlanGorupId == group.Id);
                        foreach (var parameter in queryParameter)
                        {
                            platformGroupInfo.PlatformParameterInfos.Add(ConverToPlatformParameterInfo(parameter));
                        }
                        // Replacement equipment uses HistoryGroupId as its link column, while the
                        // yearly inspection items and tasks below use GroupId.
                        var queryChangeEquipment = dbcontext.HistoryPlanChangeEquipments.Where(e => e.HistoryGroupId == group.Id);
                        foreach (var equipment in queryChangeEquipment)
                        {
                            platformGroupInfo.RepairEquipmentInfos.Add(ConverToRepairEquipmentInfo(equipment));
                        }
                        var queryYearlyInspectionItems = dbcontext.HistoryPlanYearlyInspectionItems.Where(y => y.GroupId == group.Id);
                        foreach (var yies in queryYearlyInspectionItems)
                        {
                            platformGroupInfo.YearlySpectionItemInfos.Add(ConverToYearlySpectionItemInfo(yies));
                        }
                        var queryPlanTask = dbcontext.HistoryPlanTasks.Where(y => y.GroupId == group.Id);
                        foreach (var plantasks in queryPlanTask)
                        {
                            // Tasks are converted with the staff list and the live plan list
                            // loaded earlier.
                            var task = ConverToPlanTaskInfo(plantasks, Staffs, plans);
                            // The task label depends on the converted plan's Type: QHF gives 安装任务
                            // (installation task), WHJH gives 维护任务 (maintenance task) and ZS gives
                            // 年检任务 (annual inspection task). Any other type leaves TaskType as the
                            // converter set it.
                            switch (planInfo.Type)
                            {
                                case Model.Enum.PlanType.QHF:
                                    task.TaskType = "安装任务";
                                    break;
                                case Model.Enum.PlanType.WHJH:
                                    task.TaskType = "维护任务";
                                    break;
                                case Model.Enum.PlanType.ZS:
                                    task.TaskType = "年检任务";
                                    break;
                            }
                            // Task files are matched against PlanTaskId using the Id the converter
                            // placed on the task.
                            var taskorders = dbcontext.HistoryPlanTaskFiles.Where(t => t.PlanTaskId == task.Id);
                            foreach (var order in taskorders)
                            {
                                var item = ConverToPlanTaskFileInfo(order, Staffs);
                                // Each file is stamped with the name of the task that owns it.
                                item.PlanTaskName = task.Name;
                                task.PlanTaskFileInfos.Add(item);
                            }
                            platformGroupInfo.PlanTaskInfos.Add(task);
                        }
                        // A group is appended only after all seven of its child collections are
                        // filled.
                        planInfo.PlanGroupInfos.Add(platformGroupInfo);
                    }
                    // The model is fully built before this return, and the context is disposed
                    // right after it.
                    return planInfo;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
