/*
 * Counts repair orders on one side of the warranty line, in three groupings that share one private
 * worker. Each public method picks the filters and passes a sameGroup predicate: same project,
 * same serial number, or same submit year. GetRepairOrderStatic joins orders to their system and
 * project, applies the optional filters in the database, then walks the orders oldest first in
 * memory. It drops orders with no submit date or on the other warranty side, and merges each
 * remaining order into the first row that sameGroup matches. IsWarranty decides the side of each
 * order with an extra query for its production record and a day count from that record's check
 * date.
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
        /// 按项目统计返修单（每个项目一条）
        /// </summary>
        public IEnumerable<StaticRepairInfo> GetRepairOrderStaticByProjectId(DateTime startDateTime, DateTime enDateTime, bool isWarranty, int projectId)
        {
            // systemId 0 and a null keyword leave only the project and date filters. Grouping by
            // ProjectId means projectId 0 gives one row per project, and a positive id gives at
            // most one row.
            return GetRepairOrderStatic(projectId, 0, startDateTime, enDateTime, isWarranty, null, (a, b) => a.ProjectId == b.ProjectId);
        }

        /// <summary>
        /// 按产品序列号统计返修单（每个序列号一条）
        /// </summary>
        public IEnumerable<StaticRepairInfo> GetRepairOrderStaticBySystemRecode(int projectId, int systemId, DateTime startDateTime, DateTime enDateTime, bool isWarranty, string keyword)
        {
            // Grouping by serial number gives one row per product unit; the keyword narrows the
            // orders by a substring of the serial number.
            return GetRepairOrderStatic(projectId, systemId, startDateTime, enDateTime, isWarranty, keyword, (a, b) => a.SerialNo == b.SerialNo);
        }

        /// <summary>
        /// 按年份统计产品返修单（每年一条，SubDateTime为该年第一单的提交日期）
        /// </summary>
        public IEnumerable<StaticRepairInfo> GetRepairOrderStaticBySystemRecodeOfYears(int projectId, int systemId, bool isWarranty)
        {
            // Both dates are DateTime.MinValue, which the worker reads as no date limit, so every
            // year with matching orders gets a row. Orders are visited oldest first, so each row
            // keeps the details of that year's earliest order.
            return GetRepairOrderStatic(projectId, systemId, DateTime.MinValue, DateTime.MinValue, isWarranty, null, (a, b) => a.SubDateTime.Year == b.SubDateTime.Year);
        }

        /// <summary>
        /// 返修单统计：过滤同GetRepairOrderStaticBySystemId，质保期内外的判断也相同；sameGroup相同的单合计数量
        /// </summary>
        private IEnumerable<StaticRepairInfo> GetRepairOrderStatic(int projectId, int systemId, DateTime startDateTime, DateTime enDateTime, bool isWarranty, string keyword, Func<StaticRepairInfo, StaticRepairInfo, bool> sameGroup)
        {
            // The bare throw rethrows unchanged; the try/catch adds no handling.
            try
            {
                // Rows appear in the order their groups are first seen; each row is the group's
                // first order, with num holding the size of the group.
                List<StaticRepairInfo> list = new List<StaticRepairInfo>();
                using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
                {
                    // Inner joins, so an order whose PlatformSystemId or ProjectId is null, or
                    // points at no row, is left out of every count.
                    var ListInfo = from r in entity.RepairOrders
                                   join s in entity.SystemInfoes
                                   on r.PlatformSystemId equals (int?)s.Id
                                   join p in entity.ProjectManagements
                                   on r.ProjectId equals (int?)p.Id
                                   select new { r, s, ProjectNo = p.ProjectNo, ProjectName = p.ProjectName };
                    // 项目、产品Id为0或负数时不过滤；DateTime.MinValue表示不限日期
                    if (projectId > 0)
                        ListInfo = ListInfo.Where(r => r.r.ProjectId == projectId);
                    // systemId filters on PlatformSystemId, the same column the system join uses.
                    if (systemId > 0)
                        ListInfo = ListInfo.Where(r => r.r.PlatformSystemId == systemId);
                    // Both bounds are inclusive, so an order submitted exactly at startDateTime or
                    // at enDateTime is counted.
                    if (startDateTime != DateTime.MinValue)
                        ListInfo = ListInfo.Where(r => r.r.SubmitDate >= startDateTime);
                    // If enDateTime has no time part, orders later on that same day fail the <=
                    // bound.
                    if (enDateTime != DateTime.MinValue)
                        ListInfo = ListInfo.Where(r => r.r.SubmitDate <= enDateTime);
                    // Substring match on the serial number, run inside the database query.
                    if (!string.IsNullOrEmpty(keyword))
                        ListInfo = ListInfo.Where(r => r.r.SerialNo.Contains(keyword));
                    // Sorting by submit date before loading makes each group's first order its
                    // earliest one, and that order sets the row's SubDateTime, Description and
                    // SolutionRemark.
                    foreach (var item in ListInfo.OrderBy(r => r.r.SubmitDate).ToList())
                    {
                        // Orders with no submit date are skipped before IsWarranty runs, because
                        // IsWarranty reads SubmitDate.Value. The warranty check issues one more
                        // query per order, so it runs in memory rather than in the database
                        // filter.
                        if (!item.r.SubmitDate.HasValue || IsWarranty(entity, item.r) != isWarranty)
                            continue;
                        // Each candidate row starts with num 1 and is either added as a new group
                        // or used only for the comparison.
                        var info = new StaticRepairInfo()
                        {
                            SystemName = item.s.Name,
                            SystemModel = item.s.Model,
                            SystemNo = item.s.No,
                            SystemId = item.s.Id,
                            SerialNo = item.r.SerialNo,
                            num = 1,
                            ProjectId = item.r.ProjectId ?? 0,
                            ProjectName = item.ProjectName,
                            ProjectNo = item.ProjectNo,
                            IsWarranty = isWarranty,
                            SubDateTime = item.r.SubmitDate.Value,
                            Description = item.r.Description,
                            SolutionRemark = item.r.SolutionRemark
                        };
                        // Linear search that compares each existing row to the candidate with the
                        // caller's predicate. Under serial grouping, two orders for the same unit
                        // give one row with num 2.
                        var modelTemp = list.FirstOrDefault(m => sameGroup(m, info));
                        if (modelTemp == null)
                            list.Add(info);
                        else
                            modelTemp.num += 1;
                    }
                }
                // The list is built inside the using block, so it outlives the disposed context.
                return list;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 是否在质保期内：出厂检验日期起730天加上提交年份及前两年中的闰年数；无出厂记录或检验日期的为出厂前问题，不在质保期内
        /// </summary>
        private static bool IsWarranty(SYLEROCarManagerEntities entity, RepairOrder order)
        {
            // The caller has already checked that SubmitDate has a value.
            DateTime repairTime = order.SubmitDate.Value;
            string serialNo = order.SerialNo;
            // The production record is matched by its No against the order's serial number. If
            // several records share a number, FirstOrDefault returns whichever one the database
            // gives first.
            ProductionSystemRecordView psr = entity.ProductionSystemRecordViews.FirstOrDefault(r => r.No == serialNo);
            // With no record or no check date, the order counts as outside warranty.
            if (psr == null || psr.CheckDate == null)
                return false;
            // Counts leap years among the submit year and the two years before it. For a submit
            // year Y it checks Y-2, Y-1 and Y; if only Y-1 is a leap year, the limit becomes 731
            // days.
            int LeapYearCount = 0;
            // AddYears(-2).Year is always the submit year minus two, so the loop covers exactly
            // three years.
            for (int i = repairTime.AddYears(-2).Year; i <= repairTime.Year; i++)
            {
                // Gregorian rule: a year divisible by 400, or divisible by 4 but not by 100.
                if (((i % 400) == 0) || ((i % 4) == 0 && (i % 100) != 0))
                    LeapYearCount++;
            }
            // TimeSpan.Days is the whole-day part, so 731 days and some hours counts as 731 and
            // passes only when the limit is at least 731. A submit date earlier than the check
            // date gives a negative span, which counts as inside warranty.
            return repairTime.Subtract(psr.CheckDate.Value).Days <= 730 + LeapYearCount;
        }
    }
}
