/*
 * Changes a plan's workflow status, deletes plans together with their child rows, and reads one
 * plan or its system info; each call opens its own SYLEROCarManagerEntities context.
 * ChangePlanInfoStatus updates the status fields and then, depending on the new status, removes
 * the plan's live production systems and groups, passes reasons on to the newest history record
 * through ModifyPlanInfo, or stamps the knot request. DeletePlanInfos walks the same two child
 * trees, production systems with their inner types and groups with their items, inside one
 * transaction. GetPlanSystemInfosbyPlanId uses GetPlanInfoById to choose between the install and
 * default readers. Every method rethrows exceptions unchanged.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IPlanService
    {
        /// <summary>
        /// Applies model.Status to the stored plan, runs the status-specific work below, and saves
        /// everything in one SaveChanges call.
        /// </summary>
        public bool ChangePlanInfoStatus(ResPlanInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // model.Id must name an existing plan, because the result is used without a
                    // null check.
                    var plan = db.PlanInfoes.FirstOrDefault(e => e.Id == model.Id);
                    plan.Status = (int)model.Status;
                    plan.KnotRebackReason = model.KnotRebackReason;
                    // CurrentStatus keeps the highest status reached. With CurrentStatus 3, a new
                    // status 2 sets Status to 2 and leaves CurrentStatus at 3, while a new status
                    // 4 sets both to 4. ApproveReback never raises CurrentStatus, except when
                    // CurrentStatus is still null, which is always filled in.
                    if (((int)model.Status >= plan.CurrentStatus && model.Status != PlanStatus.ApproveReback) || plan.CurrentStatus == null)
                    {
                        plan.CurrentStatus = (int)model.Status;
                    }

                    // Statuses without a case here get only the Status, KnotRebackReason and
                    // CurrentStatus updates above.
                    switch (model.Status)
                    {
                        case PlanStatus.ApproveOutside:
                            {
                                plan.ApproveDate = DateTime.Now;
                                plan.ApproveId = model.ApproveId;
                                // Only rows whose IsDelete is UnDelete are taken. RemoveRange only
                                // marks them, and the delete happens at the final SaveChanges, so
                                // the loop below can still query their children.
                                var productionSystems = db.PlanProductionSystems.Where(ps => ps.PlanId == model.Id && ps.IsDelete == (int)IsDeleteEnum.UnDelete);
                                db.PlanProductionSystems.RemoveRange(productionSystems);
                                foreach (var productionSystem in productionSystems)
                                {
                                    // Each inner type's devices, documents and software are
                                    // removed, whatever the inner type's own Type value.
                                    var inrgroups = db.PlanSystemInerTypes.Where(i => i.PlanSystemId == productionSystem.Id && i.IsDelete == (int)IsDeleteEnum.UnDelete);
                                    db.PlanSystemInerTypes.RemoveRange(inrgroups);
                                    foreach (var inrgroup in inrgroups)
                                    {
                                        var DevicePlatformSystemConfigs = db.PlanSystemDevices.Where(d => d.InnerTypeId == inrgroup.Id && d.IsDelete == (int)IsDeleteEnum.UnDelete);
                                        db.PlanSystemDevices.RemoveRange(DevicePlatformSystemConfigs);

                                        var docments = db.PlanSystemDocments.Where(d => d.InerTypeId == inrgroup.Id && d.IsDelete == (int)IsDeleteEnum.UnDelete);
                                        db.PlanSystemDocments.RemoveRange(docments);

                                        var planSystemSoftWares = db.PlanSystemSoftWares.Where(s => s.InerTypeId == inrgroup.Id && s.IsDelete == (int)IsDeleteEnum.UnDelete);
                                        db.PlanSystemSoftWares.RemoveRange(planSystemSoftWares);
                                    }
                                }

                                // The second tree: groups with their equipment, documents,
                                // parameters, software and yearly inspection items.
                                var groups = db.PlanGroups.Where(g => g.PlanId == model.Id && g.IsDelete == (int)IsDeleteEnum.UnDelete);
                                db.PlanGroups.RemoveRange(groups);
                                foreach (var group in groups)
                                {
                                    var equipment = db.PlanEquipMents.Where(e => e.PlanGroupId == group.Id && e.IsDelete == (int)IsDeleteEnum.UnDelete);
                                    db.PlanEquipMents.RemoveRange(equipment);

                                    var docments = db.PlanDocments.Where(d => d.PlanGroupId == group.Id && d.IsDelete == (int)IsDeleteEnum.UnDelete);
                                    db.PlanDocments.RemoveRange(docments);

                                    var parameters = db.PlanParameters.Where(d => d.PlanGorupId == group.Id && d.IsDelete == (int)IsDeleteEnum.UnDelete);
                                    db.PlanParameters.RemoveRange(parameters);

                                    var softWares = db.PlanSoftWares.Where(d => d.PlanGorupId == group.Id && d.IsDelete == (int)IsDeleteEnum.UnDelete);
                                    db.PlanSoftWares.RemoveRange(softWares);
                                    var systemItems = db.PlanYearlyInspectionItems.Where(d => d.GroupId == group.Id && d.IsDelete == (int)IsDeleteEnum.UnDelete);
                                    db.PlanYearlyInspectionItems.RemoveRange(systemItems);
                                }
                                // Resets Status to CurrentStatus. If CurrentStatus already held a
                                // higher value than the incoming status, the plan keeps that
                                // higher value as its Status.
                                plan.Status = (int)(plan.CurrentStatus);
                                // Receives the incoming model rather than the updated entity, and
                                // runs before this context has saved its changes.
                                AddHistoryPlanInfo(model);
                            }
                            break;
                        case PlanStatus.ApproveReback:
                            {
                                plan.ApproveId = model.ApproveId;
                                plan.ApproveDate = DateTime.Now;
                                // The Count and the Max below each send a separate query to the
                                // database.
                                var hPlans = db.HistoryPlanInfoes.Where(c => c.PlanId == model.Id);
                                if (hPlans.Count() > 0)
                                {
                                    // The history record with the highest Id counts as the newest
                                    // one.
                                    int maxId = hPlans.Max(c => c.Id);
                                    var planInfo = GetHistoryPlanInfoById(maxId);
                                    planInfo.Status = planInfo.Status;
                                    planInfo.RebackReason = model.RebackReason;
                                    planInfo.KnotRebackReason = model.KnotRebackReason;
                                    // These reason changes go through ModifyPlanInfo, not through
                                    // this context, so the plan row's RebackReason is left
                                    // unchanged here.
                                    ModifyPlanInfo(planInfo);
                                }
                                else
                                {
                                    // With no history recorded, the reasons are stored on the plan
                                    // row itself.
                                    plan.RebackReason = model.RebackReason;
                                    plan.KnotRebackReason = model.KnotRebackReason;
                                }
                            }
                            break;

                        // A knot request records its remark and reason and stamps the time it was
                        // requested.
                        case PlanStatus.ApplyKnot:
                            plan.ApplyKnotRemark = model.ApplyKnotRemark;
                            plan.KnotRebackReason = model.KnotRebackReason;
                            plan.KnotTime = DateTime.Now;
                            break;
                    }
                    // SaveChanges returns the number of entries written, which is never negative,
                    // so the method returns true whenever saving does not throw.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes each listed plan that is in a deletable status, together with both of its child
        /// trees, and commits all of them together or none of them.
        /// </summary>
        public bool DeletePlanInfos(List<ResPlanInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // If anything throws before Complete runs, disposing the scope rolls back
                    // every removal made for every plan in the list.
                    using (TransactionScope tran = new TransactionScope())
                    {
                        foreach (var m in models)
                        {
                            var plan = db.PlanInfoes.FirstOrDefault(p => p.Id == m.Id);
                            // Ids that match no plan are skipped without an error.
                            if (plan != null)
                            {
                                // Only plans whose Status is at or below Rebacking, or equal to
                                // ApproveReback, are deleted; the others are skipped.
                                if (plan.Status > (int)PlanStatus.Rebacking && plan.Status != (int)PlanStatus.ApproveReback)
                                {
                                    continue;
                                }
                                // Unlike ChangePlanInfoStatus, this query has no IsDelete filter,
                                // so soft-deleted rows are removed too. ToList loads the rows so
                                // that the nested lambdas iterate over lists in memory.
                                var productionSystems = db.PlanProductionSystems.Where(s => s.PlanId == plan.Id).ToList();
                                productionSystems.ForEach(s =>
                                {
                                    var inrgroups = db.PlanSystemInerTypes.Where(t => t.PlanSystemId == s.Id).ToList();
                                    inrgroups.ForEach(inerType =>
                                    {
                                        // Only the child table that matches the inner type's Type
                                        // is cleared; an inner type with any other Type has no
                                        // child rows removed here.
                                        switch ((InrgroupType)inerType.Type)
                                        {
                                            case InrgroupType.Doc:
                                                var docments = db.PlanSystemDocments.Where(d => d.InerTypeId == inerType.Id).ToList();
                                                db.PlanSystemDocments.RemoveRange(docments);
                                                break;
                                            case InrgroupType.Device:
                                                var DevicePlatformSystemConfigs = db.PlanSystemDevices.Where(d => d.InnerTypeId == inerType.Id).ToList();
                                                db.PlanSystemDevices.RemoveRange(DevicePlatformSystemConfigs);
                                                break;
                                            case InrgroupType.SoftWare:
                                                var planSystemSoftWares = db.PlanSystemSoftWares.Where(ps => ps.InerTypeId == inerType.Id).ToList();
                                                db.PlanSystemSoftWares.RemoveRange(planSystemSoftWares);
                                                break;
                                        }
                                    });
                                    // The inner types are marked for removal only after their
                                    // children have been queued.
                                    db.PlanSystemInerTypes.RemoveRange(inrgroups);
                                });
                                db.PlanProductionSystems.RemoveRange(productionSystems);

                                var groups = db.PlanGroups.Where(g => g.PlanId == plan.Id).ToList();
                                groups.ForEach(g =>
                                {
                                    // Group children are removed without an IsDelete filter, as
                                    // the production-system tree above is.
                                    var softWares = db.PlanSoftWares.Where(gs => gs.PlanGorupId == g.Id);
                                    db.PlanSoftWares.RemoveRange(softWares);

                                    var docments1 = db.PlanDocments.Where(d => d.PlanGroupId == g.Id);
                                    db.PlanDocments.RemoveRange(docments1);

                                    var equipments = db.PlanEquipMents.Where(e => e.PlanGroupId == g.Id);
                                    db.PlanEquipMents.RemoveRange(equipments);

                                    var parameters = db.PlanParameters.Where(param => param.PlanGorupId == g.Id);
                                    db.PlanParameters.RemoveRange(parameters);
                                    var systemItems = db.PlanYearlyInspectionItems.Where(param => param.GroupId == g.Id);
                                    db.PlanYearlyInspectionItems.RemoveRange(systemItems);
                                });
                                db.PlanGroups.RemoveRange(groups);
                                // The plan row is marked last, after all of its descendants.
                                db.PlanInfoes.Remove(plan);
                            }
                        }
                        // One SaveChanges call covers every plan in the list. An empty list, or
                        // one where every plan was skipped, saves 0 rows and still returns true.
                        var result = db.SaveChanges() >= 0;
                        tran.Complete();
                        return result;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null for an unknown id; otherwise builds the response model from the stored
        /// entity.
        /// </summary>
        public ResPlanInfo GetPlanInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var info = db.PlanInfoes.FirstOrDefault(p => p.Id == id);
                    if (info == null)
                    {
                        return null;
                    }
                    // Each call loads the whole staff, platform car config and project management
                    // tables into memory so the converter can look values up from them.
                    var results = ConverToResPlanInfo(info, db.StaffInfoes.ToList(), db.PlatformCarInfoConfigs.ToList(), db.ProjectManagements.ToList());
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<PlatformSystemInfo> GetPlanSystemInfosbyPlanId(int planId)
        {
            // planId must name an existing plan, since the null returned for a missing one is read
            // here without a check.
            var type = GetPlanInfoById(planId).Type;
            // Install plans use their own reader; every other plan type uses the default one.
            if (type == PlanType.Install)
            {
                return GetInstallPlanSystemInfosbyPlanId(planId);
            }
            else
            {
                return GetDefaultPlanSystemInfosbyPlanId(planId);
            }
        }
    }
}
