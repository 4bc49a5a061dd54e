/*
 * Returns one page of production-system records that have no delivery manager set, along with the
 * total match count through an out parameter. The method builds one filtered LINQ-to-Entities
 * query over ProductionSystemRecordViews, counts it, and then reads one ordered page. For each row
 * on that page it runs separate lookups for the system, check and delivery data. It also takes the
 * charger from the staff list in Session. Rows with no production system get their system and
 * project details from a repair order whose serial number matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IService.IProductionService
    {
        #region public List<ResProductionSystemRecode> GetAllStockSystemRecodes(int pageIndex, int pageSize, string serialNum, List<StatueType> statuses, List<WholeProcessState> wholeProcessStates, int TypeId, int systemId, int isdelete, out int totle)
        public List<ResProductionSystemRecode> GetAllStockSystemRecodes(int pageIndex, int pageSize, string serialNum, List<StatueType> statuses,List< WholeProcessState> wholeProcessStates, int TypeId, int systemId, int isdelete, out int totle)
        {
            try
            {
                List<ResProductionSystemRecode> list = new List<ResProductionSystemRecode>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Only rows with a positive Id and a DeliverManagerId that is null or not
                    // positive are included. Both status lists must be non-null, because Contains
                    // is called on them directly.
                    var query = context.ProductionSystemRecordViews.Where(r => r.Id > 0 && (r.DeliverManagerId == null || r.DeliverManagerId <= 0));
                    // The status list holds statuses to exclude, not to include. When
                    // StatueType.False is listed, rows with a null Status are dropped as well.
                    if (statuses.Contains(StatueType.False))
                    {
                        query = query.Where(s => s.Status != null);
                    }
                    if (wholeProcessStates.Contains(WholeProcessState.False))
                    {
                        query = query.Where(s => s.State != null);
                    }
                    // Each listed status adds its own "not equal" filter. For example, excluding 2
                    // and 5 keeps only rows whose Status is neither 2 nor 5.
                    foreach (var statue in statuses)
                    {
                        query = query.Where(s => s.Status != (int)statue);
                    }
                    foreach (var wholeProcessState in wholeProcessStates)
                    {
                        query = query.Where(s => s.State != (int)wholeProcessState);
                    }
                    if (systemId > 0)
                    {
                        query = query.Where(s => s.SystemId == systemId);
                    }
                    // An isdelete value of 1 returns only deleted records. Any other value returns
                    // records whose delete flag is 0 or null.
                    if (isdelete == 1)
                    {
                        query = query.Where(r => r.IsRecodeDelete == 1);
                    }
                    else
                    {
                        query = query.Where(r => r.IsRecodeDelete == 0 || r.IsRecodeDelete == null);
                    }
                    // Only records whose pStatus is 2 or higher are kept.
                    var realQuery = query.Where(r => r.pStatus != null && r.pStatus >= 2);
                    if (!string.IsNullOrEmpty(serialNum))
                    {
                        // The search text matches when it appears as a substring in any of eight
                        // number, name or model columns.
                        realQuery = realQuery.Where(recode => recode.No.Contains(serialNum) || recode.SystemName.Contains(serialNum) || recode.productionName.Contains(serialNum) || recode.SystemNo.Contains(serialNum) || recode.productionNo.Contains(serialNum) || recode.ProjectName.Contains(serialNum) || recode.SystemModel.Contains(serialNum) || recode.ProjectNo.Contains(serialNum));
                    }
                    if (TypeId > 0)
                    {
                        realQuery = realQuery.Where(r => r.SystemTypeId == TypeId);
                    }
                    // The total is counted after all filters are applied but before paging, so it
                    // reports every match and not just the current page.
                    totle = realQuery.Count();
                    // pageIndex starts at 1. With pageIndex 3 and pageSize 20, the query skips 40
                    // rows and returns rows 41 to 60, sorted by ProjectId and then SystemId, both
                    // in descending order.
                    foreach (var recod in realQuery.OrderByDescending(r => r.ProjectId).ThenByDescending(r => r.SystemId).Skip(pageSize * (pageIndex - 1)).Take(pageSize))
                    {
                        // Each row on the page runs its own lookup queries, so the number of
                        // database calls grows with pageSize.
                        var system = context.SystemInfoes.FirstOrDefault(s => s.Id == recod.SystemId);
                        CheckInfo checkInfo = null;
                        CheckInfo checkInfo2 = null;
                        if (recod.ProductionSystemId > 0)
                        {
                            // CheckType 1 supplies the fallback for InerCheckDate. CheckType 3
                            // supplies the fallback for CheckDate.
                            checkInfo = context.CheckInfoes.FirstOrDefault(c => c.ProductionSystemId == recod.ProductionSystemId && c.CheckType == 1);
                            checkInfo2 = context.CheckInfoes.FirstOrDefault(c => c.ProductionSystemId == recod.ProductionSystemId && c.CheckType == 3);

                        }
                        DeliverInfo deliverInfo = null;
                        if (recod.ProductionSystemId > 0)
                        {
                            deliverInfo = context.DeliverInfoes.FirstOrDefault(d => d.ProductionSystemId == recod.ProductionSystemId);
                        }
                        if (recod != null)
                        {
                            // The charger is looked up in the in-memory staff list held by
                            // Session, not in the database.
                            var charger = (recod.ChargerId > 0) ? Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == recod.ChargerId) : null;
                            // A date field uses the record's own value unless that value is null
                            // or 1900-01-01. In that case it falls back to the matching check or
                            // delivery info, and then to DateTime.MinValue. ProjectId falls back
                            // to OutProjectId when ProjectId is null or 0. A null Status maps to
                            // StatueType.False.
                            ResProductionSystemRecode result = new ResProductionSystemRecode
                            {
                                ChargerId = new List<int> { recod.ChargerId == null ? 0 : recod.ChargerId },
                                No = recod.No,
                                Id = recod.Id,
                                IsScrap = recod.IsScrap,
                                ProductionSystemId = recod.ProductionSystemId == null ? 0 : recod.ProductionSystemId,
                                ProductionsystemName = recod.SystemName,
                                ProjectId = (recod.ProjectId == null ? 0 : recod.ProjectId) == 0 ? (recod.OutProjectId == null ? 0 : recod.OutProjectId) : recod.ProjectId,
                                ProjectName = recod.ProjectName == null ? "" : recod.ProjectName,
                                ProjectNo = recod.ProjectNo == null ? "" : recod.ProjectNo,
                                SystemModel = system == null ? "" : system.Model,
                                SystemName = system == null ? "" : system.Name,
                                ProductionSystemNo = system == null ? "" : system.No,
                                InerCheckDate = (recod.InerCheckDate.HasValue && recod.InerCheckDate != new DateTime(1900, 1, 1)) ? recod.InerCheckDate.Value : ((checkInfo != null) ? checkInfo.CheckDate.Value : DateTime.MinValue),
                                CheckDate = (recod.CheckDate.HasValue && recod.CheckDate != new DateTime(1900, 1, 1)) ? recod.CheckDate.Value : ((checkInfo2 != null) ? checkInfo2.CheckDate.Value : DateTime.MinValue),
                                DeliverDate = (recod.DeliverDate.HasValue && recod.DeliverDate != new DateTime(1900, 1, 1)) ? recod.DeliverDate.Value : ((deliverInfo != null) ? deliverInfo.DeliverDate.Value : DateTime.MinValue),
                                ChargerName = new List<string> { charger == null ? "" : charger.Name },
                                Status = recod.Status == null ? StatueType.False : (StatueType)recod.Status,
                                SelftState = recod.State,
                                Remark = recod.Remark == null ? "" : recod.Remark,
                                ProductionId = recod.productionId == null ? 0 : recod.productionId,
                                ProductionName = recod.productionName,
                                ProductionNo = recod.productionNo,
                            };
                            // Records not linked to a production system are matched to a repair
                            // order by serial number.
                            if (result.ProductionSystemId <= 0)
                            {
                                var repair = context.RepairOrders.FirstOrDefault(r => r.SerialNo == result.No);
                                if (repair != null)
                                {
                                    var system2 = context.SystemInfoes.FirstOrDefault(s => s.Id == repair.PlatformSystemId);
                                    var project = context.ProjectManagements.FirstOrDefault(p => p.Id == repair.ProjectId);
                                    // The system and project fields are replaced only when the
                                    // repair order's platform system exists. A missing project
                                    // leaves the name and number empty.
                                    if (system2 != null)
                                    {
                                        result.SystemModel = system2.Model;
                                        result.SystemId = system2.Id;
                                        result.SystemName = system2.Name;
                                        result.SystemNo = system2.No;
                                        result.ProjectId = repair.ProjectId == null ? 0 : repair.ProjectId.Value;
                                        result.ProjectName = project == null ? "" : project.ProjectName;
                                        result.ProjectNo = project == null ? "" : project.ProjectNo;
                                    }
                                }
                            }
                            list.Add(result);
                        }
                    }
                    return list;
                }
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged, so the original stack trace is kept.
                throw;
            }
        }
        #endregion
    }
}
