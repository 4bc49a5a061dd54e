/*
 * Counts repair orders per platform system, optionally limited to one project and a submit-date
 * range, and splits them into in-warranty and out-of-warranty results. Orders are joined to their
 * system and project in one query, filtered, then read one by one. For each order, the production
 * record found by the order's serial number gives a check date, and the gap from that date to
 * submission decides which side the order falls on. Matching orders are folded into one
 * StaticRepairInfo per system, and its num counts them.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        /// <summary>
        /// A projectId of zero or less, or a DateTime.MinValue bound, means no filter on that
        /// field. isWarranty picks which side of the two-year limit is counted and drops the other
        /// side's orders, so covering both sides takes two calls.
        /// </summary>
        public IEnumerable<StaticRepairInfo> GetRepairOrderStaticBySystemId(int projectId, int systemId, DateTime startDateTime, DateTime enDateTime, bool isWarranty)
        {
            try
            {
                // Holds at most one entry per system id. Entries are created and then incremented
                // in place during the loop.
                List<StaticRepairInfo> list = new List<StaticRepairInfo>();

                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    // These are inner joins, so orders with no matching system or project row
                    // never reach the result.
                    var joinQuery = from r in entities.RepairOrders
                                    join s in entities.SystemInfoes on r.PlatformSystemId equals s.Id
                                    select new { r, s };

                    var projectJoinQuery = from rs in joinQuery
                                           join p in entities.ProjectManagements on rs.r.ProjectId equals p.Id
                                           select new { rs, p.ProjectNo, p.ProjectName };

                    // These conditions are added to the query before it runs, so the database
                    // applies them rather than memory.
                    if (projectId > 0)
                        projectJoinQuery = projectJoinQuery.Where(r => r.rs.r.ProjectId == projectId);

                    if (startDateTime != DateTime.MinValue)
                        projectJoinQuery = projectJoinQuery.Where(r => r.rs.r.SubmitDate >= startDateTime);

                    if (enDateTime != DateTime.MinValue)
                        projectJoinQuery = projectJoinQuery.Where(r => r.rs.r.SubmitDate <= enDateTime);


                    // Enumerating runs the query. Each row then runs its own production-record
                    // lookup inside the same context.
                    foreach (var item in projectJoinQuery)
                    {
                        // Grouping is by system id alone, so orders for one system from different
                        // projects share a single entry.
                        StaticRepairInfo statisticInfo = list.FirstOrDefault(r => r.SystemId == item.rs.s.Id);

                        // An order with a null SubmitDate has no repair time and is skipped. Such
                        // rows fail either date filter in SQL, so only a query without date
                        // filters can reach this.
                        if (!item.rs.r.SubmitDate.HasValue)
                            continue;
                        var subDate = item.rs.r.SubmitDate.Value;


                        // 根据序列号，获取对应的历史
                        var queryBefore = from r in entities.ProductionSystemRecordViews
                                          where r.No == item.rs.r.SerialNo
                                          select r;

                        // Only the first record with this serial number is used, and no ordering
                        // is applied to choose it.
                        ProductionSystemRecordView beforeModel = queryBefore.FirstOrDefault();

                        if (beforeModel != null && beforeModel.CheckDate != null)
                        {
                            var checkDate = beforeModel.CheckDate.Value;

                            // 如果在质保期内，则质量问题提交
                            var subTimeSpan = subDate.Subtract(checkDate);

                            // Counts leap years among the submit year and the two years before it,
                            // and adds that count to the 730-day limit. For example, a 2021-03-10
                            // submission checks 2019, 2020 and 2021 and finds only 2020, giving a
                            // limit of 731 days. A 731-day gap is then in warranty and a 732-day
                            // gap is not.
                            var days = 0;
                            for (int year = subDate.AddYears(-2).Year; year <= subDate.Year; year++)
                            {
                                // Gregorian rule: every fourth year is a leap year, except century
                                // years not divisible by 400.
                                if (year % 400 == 0 || (year % 4 == 0 && year % 100 != 0))
                                    days++;
                            }

                            // A new entry records the project, date, description and remark of the
                            // first counted order for that system. Later orders only raise num.
                            if (statisticInfo == null)
                            {
                                // The in-warranty test uses <= and the out-of-warranty test uses
                                // >, so each order falls on exactly one side.
                                if (isWarranty && (subTimeSpan.Days <= 365 * 2 + days))
                                {
                                    list.Add(new StaticRepairInfo()
                                    {
                                        SystemName = item.rs.s.Name,
                                        SystemModel = item.rs.s.Model,
                                        SystemNo = item.rs.s.No,
                                        SystemId = item.rs.s.Id,
                                        ProjectId = item.rs.r.ProjectId != null ? item.rs.r.ProjectId.Value : 0,
                                        ProjectName = item.ProjectName,
                                        ProjectNo = item.ProjectNo,
                                        IsWarranty = isWarranty,
                                        SubDateTime = item.rs.r.SubmitDate.Value,
                                        Description = item.rs.r.Description,
                                        SolutionRemark = item.rs.r.SolutionRemark,
                                        num = 1
                                    });
                                }
                                else if (!isWarranty && (subTimeSpan.Days > 365 * 2 + days))
                                {
                                    list.Add(new StaticRepairInfo()
                                    {
                                        SystemName = item.rs.s.Name,
                                        SystemModel = item.rs.s.Model,
                                        SystemNo = item.rs.s.No,
                                        SystemId = item.rs.s.Id,
                                        ProjectId = item.rs.r.ProjectId != null ? item.rs.r.ProjectId.Value : 0,
                                        ProjectName = item.ProjectName,
                                        ProjectNo = item.ProjectNo,
                                        IsWarranty = isWarranty,
                                        SubDateTime = item.rs.r.SubmitDate.Value,
                                        Description = item.rs.r.Description,
                                        SolutionRemark = item.rs.r.SolutionRemark,
                                        num = 1
                                    });
                                }
                            }
                            else
                            {
                                // Applies the same split to an existing entry. An order on the
                                // other side leaves num unchanged.
                                if (isWarranty && (subTimeSpan.Days <= 365 * 2 + days))
                                {
                                    statisticInfo.num = statisticInfo.num + 1;
                                }
                                else if (!isWarranty && (subTimeSpan.Days > 365 * 2 + days))
                                {
                                    statisticInfo.num = statisticInfo.num + 1;
                                }
                            }
                        }
                        else if(!isWarranty)
                        {
                            // 当根据序列号获取到的信息不存在时，则是出厂前问题
                            if (statisticInfo == null)
                            {
                                // Reached only for out-of-warranty calls. When isWarranty is set,
                                // orders without a record or check date are dropped entirely.
                                list.Add(new StaticRepairInfo()
                                {
                                    SystemName = item.rs.s.Name,
                                    SystemModel = item.rs.s.Model,
                                    SystemNo = item.rs.s.No,
                                    SystemId = item.rs.s.Id,
                                    ProjectId = item.rs.r.ProjectId != null ? item.rs.r.ProjectId.Value : 0,
                                    ProjectName = item.ProjectName,
                                    ProjectNo = item.ProjectNo,
                                    IsWarranty = false,
                                    SubDateTime = item.rs.r.SubmitDate.Value,
                                    Description = item.rs.r.Description,
                                    SolutionRemark = item.rs.r.SolutionRemark,
                                    num = 1
                                });
                            }
                            else
                            {
                                // Increments the entry even if it was created from an order that
                                // had a check date, since both kinds count toward the
                                // out-of-warranty total.
                                statisticInfo.num = statisticInfo.num + 1;
                            }
                        }
                    }
                }

                // Returns an empty list, never null, when no order matches.
                return list;

            }
            catch
            {
                // Rethrows with the original stack trace. The using block has already disposed the
                // context by this point.
                throw;
            }
        }
    }
}
