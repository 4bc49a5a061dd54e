/*
 * Counts repair orders per production system, split into in-warranty and out-of-warranty repairs.
 * The method builds one filtered query that joins each order to its system and project. It then
 * walks the results and keeps one StaticRepairInfo per system id in a local list. Warranty status
 * comes from comparing an order's submit date with the check date of the production record whose
 * No matches the order's serial number, against a two-year limit widened by leap days. The
 * isWarranty flag selects which side is counted, and orders on the other side are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        /// <summary>
        /// 统计按系统ID统计项目报修单详情
        /// </summary>
        public IEnumerable<StaticRepairInfo> GetRepairOrderStaticBySystemId(int projectId,int systemId, DateTime startDateTime, DateTime enDateTime,bool isWarranty)
        {
            try
            {                
                int num = 0;
                // Holds one entry per system id; the first qualifying order of each system fills
                // the descriptive fields and later ones only raise num.
                List<Model.StaticRepairInfo> staticRepairInfolist = new List<StaticRepairInfo>();
                
                // The context is disposed at the end of the block, so the list is fully built
                // inside it before returning.
                using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
                {
                    // Inner joins with casts to int? so nullable foreign keys compare; orders
                    // whose PlatformSystemId or ProjectId is null or has no match never appear.
                    var ListInfo = from r in entity.RepairOrders
                                   join s in entity.SystemInfoes 
                                   on r.PlatformSystemId equals (int?)s.Id 
                                   join p in entity.ProjectManagements
                                   on r.ProjectId equals (int?)p.Id
                                   select new { r, s ,ProjectNo=p.ProjectNo,ProjectName=p.ProjectName};
                    // The query is still deferred, so each optional filter is composed into it
                    // before the foreach runs it; a zero or negative projectId means all projects,
                    // and one system's entry can then span projects while keeping the first
                    // order's project.
                    if (projectId > 0)
                        ListInfo = from r in ListInfo where r.r.ProjectId == projectId select r;
                    // DateTime.MinValue means no bound on that side; both bounds are inclusive.
                    if (startDateTime != DateTime.MinValue)
                        ListInfo = from r in ListInfo where r.r.SubmitDate >= startDateTime select r;
                    if (enDateTime != DateTime.MinValue)
                        ListInfo = from r in ListInfo where r.r.SubmitDate <= enDateTime select r;
                    foreach (var item in ListInfo)
                    {
                        // Looked up before the SubmitDate check, but the result is only used by
                        // orders that pass it.
                        StaticRepairInfo modelTemp = staticRepairInfolist.FirstOrDefault(s => s.SystemId == item.s.Id);
                        // An order that passes the filters with a null SubmitDate has no repair
                        // time and is skipped.
                        if (!item.r.SubmitDate.HasValue)
                            continue;
                        DateTime repairTime = item.r.SubmitDate.Value;
                        // One extra query per order, matching the production record by serial
                        // number.
                        ProductionSystemRecordView psr = entity.ProductionSystemRecordViews.FirstOrDefault(r => r.No ==item.r.SerialNo);
                        if (psr != null && psr.CheckDate != null)
                        {
                            DateTime productionTime = psr.CheckDate.Value;
                            // ts.Days is the whole-day part of the span; a check date after the
                            // submit date gives a negative value, which falls within the limit.
                            TimeSpan ts = repairTime.Subtract(productionTime);
                            int LeapYearCount = 0;
                            // Tests the repair year and the two before it with the Gregorian rule;
                            // three consecutive years hold at most one leap year, so the limit is
                            // 730 or 731 days. For example, if only the middle year is a leap
                            // year, an order submitted 731 days after the check is in warranty and
                            // one at 732 days is not.
                            for (int i = repairTime.AddYears(-2).Year; i <= repairTime.Year; i++)
                            {

                                if (((i % 400) == 0) || ((i % 4) == 0 && (i % 100) != 0))
                                    LeapYearCount++;
                            }
                            // A system not yet listed gets an entry only if this order falls on
                            // the requested side of the limit; otherwise nothing is created and a
                            // later order of the same system may create it.
                            if (modelTemp == null)
                            {
                                // Exactly reaching the limit still counts as in warranty.
                                if (isWarranty && ts.Days <= 730 + LeapYearCount)
                                {
                                    staticRepairInfolist.Add(new StaticRepairInfo()
                                    {
                                        SystemName = item.s.Name,
                                        SystemModel = item.s.Model,
                                        SystemNo = item.s.No,
                                        SystemId = item.s.Id,
                                        num = 1,
                                        ProjectId = item.r.ProjectId ?? 0 ,
                                        ProjectName=item.ProjectName,
                                        ProjectNo=item.ProjectNo,
                                        IsWarranty = isWarranty,
                                        SubDateTime = item.r.SubmitDate.Value,
                                        Description =item.r.Description,
                                        SolutionRemark = item.r.SolutionRemark
                                    });
                                }
                                else if (!isWarranty && ts.Days > 730 + LeapYearCount)
                                {
                                    staticRepairInfolist.Add(new StaticRepairInfo()
                                    {
                                        SystemName = item.s.Name,
                                        SystemModel = item.s.Model,
                                        SystemNo = item.s.No,
                                        SystemId = item.s.Id,
                                        num = 1,
                                        ProjectId = item.r.ProjectId ?? 0,
                                        ProjectName = item.ProjectName,
                                        ProjectNo = item.ProjectNo,
                                        IsWarranty = isWarranty,
                                        SubDateTime = item.r.SubmitDate.Value,
                                        Description = item.r.Description,
                                        SolutionRemark = item.r.SolutionRemark
                                    });
                                }
                            }
                            else
                            {
                                // Same split as above for a system already in the list.
                                if (isWarranty && ts.Days <= 730 + LeapYearCount)
                                {
                                    modelTemp.num += 1;
                                }
                                else if (!isWarranty && ts.Days > 730 + LeapYearCount)
                                {
                                    modelTemp.num += 1;
                                }
                                
                            }
                        }
                        else 
                        {
                            // With no production record or no check date the age is unknown, so
                            // the order counts only toward the out-of-warranty result.
                            if (modelTemp == null)
                            {
                                if (!isWarranty)
                                {
                                    // IsWarranty is written as false directly, which equals
                                    // isWarranty in this branch.
                                    staticRepairInfolist.Add(new StaticRepairInfo()
                                    {
                                        SystemName = item.s.Name,
                                        SystemModel = item.s.Model,
                                        SystemNo = item.s.No,
                                        SystemId = item.s.Id,
                                        num = 1,
                                        ProjectId = item.r.ProjectId ?? 0,
                                        ProjectName = item.ProjectName,
                                        ProjectNo = item.ProjectNo,
                                        IsWarranty = false,
                                        SubDateTime = item.r.SubmitDate.Value,
                                        Description = item.r.Description,
                                        SolutionRemark = item.r.SolutionRemark
                                    });
                                }
                            }
                            else
                            {
                                if (!isWarranty)
                                {
                                    modelTemp.num += 1;
                                }
                            }
                        }
                        
                        // Counts every order with a submit date, whichever branch ran.
                        num++;
                    }
                    
                    // Returns one entry per system with at least one counted order, or an empty
                    // list when nothing qualifies.
                    return staticRepairInfolist;
                    
                }
            }
            catch
            {
                throw;
            }

        }
    }
}
