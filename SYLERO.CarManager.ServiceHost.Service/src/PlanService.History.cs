/*
 * Writes a plan and everything under it into the history tables, and reads those history plans
 * back one page at a time. AddHistoryPlanInfo walks the plan model from the top down, saving each
 * parent before its children so that the parent's generated Id can be stamped on each child, and
 * wraps every save in one transaction. The two GetHistoryPlanInfosByPage overloads follow the same
 * steps: build a filtered query, count it for the total, load the staff, car config and project
 * tables into memory, then map one ordered page with ConverToResPlanInfo.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IService.IPlanService
    {
        /// <summary>
        /// Saves a plan and all its systems, inner types, groups and group items as one unit; any
        /// failure rethrows and nothing is kept.
        /// </summary>
        public bool AddHistoryPlanInfo(ResPlanInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Every SaveChanges inside this scope commits only if Complete is reached;
                    // leaving the block early or by an exception disposes the scope without it and
                    // rolls all saves back.
                    using (TransactionScope ts = new TransactionScope())
                    {
                        // Add returns the tracked entity, whose Id is filled in by the SaveChanges
                        // on the next line and then used as HistoryPlanId for systems and groups.
                        var plan = db.HistoryPlanInfoes.Add(ConverToHistoryPlanInfo(model));
                        var result = db.SaveChanges() > 0;
                        // Returning here leaves the scope without Complete, so nothing is
                        // committed and the caller gets false.
                        if (!result)
                            return result;
                        // The snapshot goes to the history tables that GetHistoryPlanInfoById reads:
                        // systems, their inner types and children, then groups and their children.
                        model.PlatformSystemInfos.ForEach(psf => {
                            var hsystem = ConverToHistoryPlanProductionSystem(psf);
                            hsystem.HistoryPlanId = plan.Id;
                            db.HistoryPlanProductionSystems.Add(hsystem);
                            // Saved at once so that hsystem.Id holds the stored value before the
                            // inner types point at it; each inner type is saved the same way
                            // before its documents, devices and software.
                            db.SaveChanges();
                            psf.PlatformSystemInerTypeInfos.ForEach(t => {
                                var htype = CoverToHistoryPlanSystemInerType(t);
                                htype.HistoryPlanSystemId = hsystem.Id;
                                db.HistoryPlanSystemInerTypes.Add(htype);
                                db.SaveChanges();
                                // These leaf rows are only added to the context here; they reach
                                // the database with the final SaveChanges.
                                t.PlatformSystemDocmentInfos.ForEach(d => { var h = ConverToHistoryPlanSystemDocment(d); h.InerTypeId = htype.Id; db.HistoryPlanSystemDocments.Add(h); });
                                t.PlatformSystemDeviceInfos.ForEach(d => { var h = CoverToHistoryPlanSystemDevice(d); h.InnerTypeId = htype.Id; db.HistoryPlanSystemDevices.Add(h); });
                                t.PlatformSystemSoftWareInfos.ForEach(d => { var h = CoverToHistoryPlanSystemSoftWare(d); h.InerTypeId = htype.Id; db.HistoryPlanSystemSoftWares.Add(h); });
                            });
                        });
                        model.PlanGroupInfos.ForEach(pgf => {
                            var hgroup = ConverToHistoryPlanGroup(pgf);
                            hgroup.HistoryPlanId = plan.Id;
                            db.HistoryPlanGroups.Add(hgroup);
                            // The group is saved before its children so that hgroup.Id is set when
                            // equipment, documents, software, parameters, inspection items and
                            // tasks are tied to it.
                            db.SaveChanges();
                            pgf.PlatformEquipmentInfos.ForEach(e => { var h = ConverToHistoryPlanEquipMent(e); h.HistoryPlanGroupId = hgroup.Id; db.HistoryPlanEquipMents.Add(h); });
                            pgf.DocmentInfos.ForEach(e => { var h = ConverToHistoryPlanDocment(e); h.HistoryPlanGroupId = hgroup.Id; db.HistoryPlanDocments.Add(h); });
                            pgf.SoftWareInfos.ForEach(e => { var h = ConverToHistoryPlanSoftWare(e); h.HistoryPlanGorupId = hgroup.Id; db.HistoryPlanSoftWares.Add(h); });
                            pgf.PlatformParameterInfos.ForEach(e => { var h = ConverToHistoryPlanParameter(e); h.HistoryPlanGorupId = hgroup.Id; db.HistoryPlanParameters.Add(h); });
                            pgf.YearlySpectionItemInfos.ForEach(e => { var h = ConverToHistoryPlanYearlyInspectionItem(e); h.GroupId = hgroup.Id; db.HistoryPlanYearlyInspectionItems.Add(h); });
                            pgf.PlanTaskInfos.ForEach(e => {
                                var h = ConverToHistoryPlanTask(e);
                                h.GroupId = hgroup.Id;
                                db.HistoryPlanTasks.Add(h);
                                e.PlanTaskFileInfos.ForEach(f => db.HistoryPlanTaskFiles.Add(ConverToHistoryPlanTaskFile(f)));
                            });
                        });
                        // Writes every row still pending from the loops in one call; SaveChanges
                        // returns a row count, so result is true whenever this call does not
                        // throw.
                        result = db.SaveChanges() >= 0;
                        // Complete has to follow the last save; the commit itself happens when the
                        // scope is disposed.
                        ts.Complete();
                        return result;
                    }
                }
            }
            catch
            {
                // Rethrows the original exception unchanged; the using blocks still dispose the
                // scope and the context.
                throw;
            }
        }
        public IEnumerable<ResPlanInfo> GetHistoryPlanInfosByPage(int pageIndex, int pageSize, ResPlanInfo model, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities ic = new SYLEROCarManagerEntities())
                {
                    // Id > 0 gives a base query that each optional filter below narrows with AND;
                    // nothing runs against the database until Count or ToList.
                    IQueryable<HistoryPlanInfo> infos = ic.HistoryPlanInfoes.Where(cp => cp.Id > 0);
                    // A null or empty string, or an id of zero or less, means that field is not
                    // filtered.
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        infos = infos.Where(cp => cp.Name == model.Name);
                    }
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        infos = infos.Where(cp => cp.No == model.No);
                    }
                    if (model.PlatformCarConfigId > 0)
                    {
                        infos = infos.Where(cp => cp.PlatformCarConfigId == model.PlatformCarConfigId);
                    }
                    if (model.AplicationId > 0)
                    {
                        infos = infos.Where(cp => cp.AplicationId == model.AplicationId);
                    }
                    if (model.ApproveId > 0)
                    {
                        infos = infos.Where(cp => cp.ApproveId == model.ApproveId);
                    }
                    if (model.ProjectId > 0)
                    {
                        infos = infos.Where(cp => cp.ProjectId == model.ProjectId);
                    }
                    // The total counts every matching row before paging, so callers can work out
                    // how many pages exist.
                    totle = infos.Count();
                    List<ResPlanInfo> results = new List<ResPlanInfo>();
                    // Whole lookup tables are loaded once per call so that ConverToResPlanInfo can
                    // resolve names in memory for each row of the page.
                    var staffInfos = ic.StaffInfoes.ToList();
                    var platcarconfigs = ic.PlatformCarInfoConfigs.ToList();
                    var projects = ic.ProjectManagements.ToList();
                    // pageIndex starts at 1: pageIndex 3 with pageSize 10 skips 20 rows and takes
                    // rows 21 to 30, highest Id first.
                    infos.OrderByDescending(cp => cp.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p => { results.Add(ConverToResPlanInfo(p, staffInfos, platcarconfigs, projects)); });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Same paging and mapping as the overload above, but with one free-text key instead of
        /// per-field filters.
        /// </summary>
        public IEnumerable<ResPlanInfo> GetHistoryPlanInfosByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities ic = new SYLEROCarManagerEntities())
                {
                    IQueryable<HistoryPlanInfo> infos = ic.HistoryPlanInfoes.Where(cp => cp.Id > 0);
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Matches when the key appears anywhere in Name or No, so the key "A1"
                        // matches a No of "XA12".
                        infos = infos.Where(cp => cp.Name.Contains(key) || cp.No.Contains(key));
                    }
                    totle = infos.Count();
                    List<ResPlanInfo> results = new List<ResPlanInfo>();
                    var staffInfos = ic.StaffInfoes.ToList();
                    var platcarconfigs = ic.PlatformCarInfoConfigs.ToList();
                    var projects = ic.ProjectManagements.ToList();
                    // Ordering by Id descending before Skip keeps the pages stable and puts the
                    // newest history plans first.
                    infos.OrderByDescending(cp => cp.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p => { results.Add(ConverToResPlanInfo(p, staffInfos, platcarconfigs, projects)); });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
