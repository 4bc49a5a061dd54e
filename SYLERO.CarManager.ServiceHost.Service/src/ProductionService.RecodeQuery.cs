/*
 * Two read-only queries on the production service, each opening its own SYLEROCarManagerEntities
 * context and disposing it before returning. GetSelfByID loads one ProductionInfo and hands it,
 * together with full in-memory copies of several related tables, to ConverToProduction.
 * GetAllProductionSystemRecodes narrows ProductionSystemRecordView step by step into a single SQL
 * query, counts the matches, and reads one page. It then enriches each row with extra lookups for
 * system, check, delivery and repair data. Staff names come from the Session.Instance cache rather
 * than the database.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// 通过ID返回总装生产单信息
        /// </summary>
        public Model.Production GetSelfByID(int Id)
        {
            using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
            {
                // FirstOrDefault gives null when no row has this Id, and that null is still passed
                // on to ConverToProduction.
                ProductionInfo productionInfo = entity.ProductionInfoes.FirstOrDefault(i => i.Id == Id);
                // Each ToList pulls a whole table into memory on every call, so the cost grows
                // with table size rather than with the single production returned.
                return ConverToProduction(productionInfo, entity.StaffInfoes.ToList(), entity.CustomerInfoes.ToList(), entity.ProjectManagements.ToList(), entity.DocmentInfoes.ToList(), entity.ProductionDocments.ToList(), entity.HistoryProductions.ToList());
            }
        }
        #region 分系统部分
        /// <summary>
        /// 分页获取分系统记录 包括总装和系统生产记录  全部
        /// </summary>
        public List<ResProductionSystemRecode> GetAllProductionSystemRecodes(int pageIndex, int pageSize, string serialNum, List<StatueType> statuses, List<WholeProcessState> wholeProcessStates, int TypeId, int systemId, int isdelete, out int totle)
        {
            try
            {
                List<ResProductionSystemRecode> result = new List<ResProductionSystemRecode>();
                using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
                {
                    // Id > 0 only starts an IQueryable chain; every Where below adds a condition
                    // to the same SQL query, and nothing runs until Count or enumeration.
                    IQueryable<ProductionSystemRecordView> recorde = entity.ProductionSystemRecordViews.Where(r => r.Id > 0);
                    #region 状态
                    // The statuses and wholeProcessStates lists name values to exclude, and both
                    // lists must be non-null. A null Status is later shown as Nopass, so excluding
                    // Nopass also has to drop rows whose Status is null.
                    if (statuses.Contains(StatueType.Nopass))
                    {
                        recorde = recorde.Where(s => s.Status != null);
                    }
                    // Same idea for State: excluding PackageComplete also removes rows with a null
                    // State.
                    if (wholeProcessStates.Contains(WholeProcessState.PackageComplete))
                    {
                        recorde = recorde.Where(s => s.State != null);
                    }
                    // One != condition is added per listed value, and all are combined with AND.
                    // For example, statuses {A, B} keeps rows whose Status is neither A nor B; an
                    // empty list adds no status filter.
                    foreach (StatueType statue in statuses)
                    {
                        recorde = recorde.Where(s => s.Status != (int)statue);
                    }
                    foreach (WholeProcessState wholeProcessState in wholeProcessStates)
                    {
                        recorde = recorde.Where(s => s.State != (int)wholeProcessState);
                    }
                    #endregion
                    if (systemId > 0)
                    {
                        recorde = recorde.Where(s => s.SystemId == systemId);
                    }
                    // isdelete == 1 returns only deleted records; any other value returns records
                    // marked 0 or with no delete flag.
                    if (isdelete == 1)
                    {
                        recorde = recorde.Where(r => r.IsRecodeDelete == 1);
                    }
                    else
                    {
                        recorde = recorde.Where(r => r.IsRecodeDelete == 0 || r.IsRecodeDelete == null);
                    }
                    // Rows are kept only when the parent production's pStatus is at least 2; a
                    // null pStatus is dropped.
                    recorde = recorde.Where(r => r.pStatus != null && r.pStatus >= 2);

                    // The search text is a substring match on any of eight number, name, project
                    // or model columns; null or empty text skips the search.
                    if (!string.IsNullOrEmpty(serialNum))
                    {
                        recorde = recorde.Where(recode => recode.No.Contains(serialNum) || recode.SystemName.Contains(serialNum) || recode.productionName.Contains(serialNum) ||
                     recode.SystemNo.Contains(serialNum) || recode.productionNo.Contains(serialNum) || recode.ProjectName.Contains(serialNum) || recode.SystemModel.Contains(serialNum) || recode.ProjectNo.Contains(serialNum));
                    }
                    if (TypeId > 0)
                    {
                        recorde = recorde.Where(r => r.SystemTypeId == TypeId);
                    }

                    // totle is counted after all filters but before paging, so it is the total
                    // match count, not the page size.
                    totle = recorde.Count();
                    // The second OrderByDescending starts a new ordering, so pages are keyed on
                    // InerCheckDate descending, then No ascending. pageIndex is 1-based: pageIndex
                    // 3 with pageSize 20 skips 40 rows and takes rows 41 to 60.
                    recorde = recorde.OrderByDescending(r => r.SystemId).OrderByDescending(r => r.InerCheckDate).ThenBy(r => r.No).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    foreach (ProductionSystemRecordView recod in recorde)
                    {
                        SystemInfo system = null;
                        // Every row on the page triggers its own lookups here and below, so the
                        // number of queries grows with pageSize.
                        system = entity.SystemInfoes.FirstOrDefault(s => s.Id == recod.SystemId);
                        CheckInfo ncheck = null;
                        CheckInfo icheck = null;
                        // Check records hang off ProductionSystemId, so a record without one (0 or
                        // less) gets no check dates. NCheck feeds InerCheckDate and ICheck feeds
                        // CheckDate below.
                        if (recod.ProductionSystemId > 0)
                        {
                            ncheck = entity.CheckInfoes.FirstOrDefault(c => c.ProductionSystemId == recod.ProductionSystemId && c.CheckType == (int)CheckType.NCheck);
                            icheck = entity.CheckInfoes.FirstOrDefault(c => c.ProductionSystemId == recod.ProductionSystemId && c.CheckType == (int)CheckType.ICheck);
                        }
                        DeliverInfo deliver = null;
                        if (recod.ProductionSystemId > 0)
                        {
                            deliver = entity.DeliverInfoes.FirstOrDefault(d => d.ProductionSystemId == recod.ProductionSystemId);
                        }
                        // When no delivery is linked directly to the production system, the
                        // delivery is looked up through the SystemRecodeDeliverOrCheckInfo link
                        // row keyed by this record's Id.
                        if (deliver == null)
                        {
                            SystemRecodeDeliverOrCheckInfo recordchecke = entity.SystemRecodeDeliverOrCheckInfoes.FirstOrDefault(s => s.ProductionSystemRecordId == recod.Id);
                            if (recordchecke != null)
                            {
                                deliver = entity.DeliverInfoes.FirstOrDefault(d => d.Id == recordchecke.DeliverId);
                            }

                        }
                        if (recod != null)
                        {

                            StaffInfo staff = null;
                            if (recod.ChargerId > 0)
                            {
                                // The charger's name comes from the cached staff list; a ChargerId
                                // of 0 or an unknown id yields an empty name.
                                staff = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == recod.ChargerId);
                            }
                            // Missing values fall back to empty strings, 0 or DateTime.MinValue
                            // instead of null. ProjectId falls back to OutProjectId when ProjectId
                            // is 0.
                            ResProductionSystemRecode res = new ResProductionSystemRecode()
                            {
                                ChargerId = new List<int> { recod.ChargerId },
                                No = recod.No,
                                Id = recod.Id,
                                IsScrap = recod.IsScrap,
                                ProductionSystemId = recod.ProductionSystemId,
                                ProductionsystemName = recod.SystemName,
                                ProjectId = recod.ProjectId == 0 ? recod.OutProjectId : recod.ProjectId,
                                ProjectName = recod.ProjectName == null ? "" : recod.ProjectName,
                                ProjectNo = recod.ProjectNo == null ? "" : recod.ProjectNo,
                                SystemModel = recod.SystemModel != null ? recod.SystemModel : (system == null ? "" : system.Model),
                                SystemName = recod.SystemName != null ? recod.SystemName : (system == null ? "" : system.Name),
                                ProductionSystemNo = system == null ? "" : system.No,
                                InerCheckDate = recod.InerCheckDate.HasValue && recod.InerCheckDate != new DateTime(1900, 1, 1) ? recod.InerCheckDate.Value : (ncheck == null ? DateTime.MinValue : (DateTime)ncheck.CheckDate),
                                CheckDate = recod.CheckDate.HasValue && recod.CheckDate != new DateTime(1900, 1, 1) ? recod.CheckDate.Value : (icheck == null ? DateTime.MinValue : (DateTime)icheck.CheckDate),
                                DeliverDate = recod.DeliverDate.HasValue && recod.DeliverDate != new DateTime(1900, 1, 1) ? recod.DeliverDate.Value : (deliver == null ? DateTime.MinValue : (DateTime)deliver.DeliverDate),
                                ChargerName = new List<string> { staff == null ? "" : staff.Name },
                                Status = recod.Status == null ? StatueType.Nopass : (StatueType)recod.Status,
                                SelftState = recod.State,
                                Remark = recod.Remark,
                                ProductionId = recod.productionId,
                                ProductionName = recod.productionName,
                                ProductionNo = recod.productionNo,
                                SystemId = system == null ? 0 : system.Id,
                                SystemNo = system == null ? "" : system.No,
                                ProductionSystemRecodeId = recod.Id
                            };
                            // A record with no production system is treated as coming from a
                            // repair order. It is matched by serial number, and its system and
                            // project fields are replaced with the repair order's platform system
                            // and project.
                            if (res.ProductionSystemId <= 0)
                            {
                                RepairOrder repair = entity.RepairOrders.FirstOrDefault(r => r.SerialNo == res.No);
                                if (repair != null)
                                {
                                    SystemInfo systemp = entity.SystemInfoes.FirstOrDefault(s => s.Id == repair.PlatformSystemId);
                                    ProjectManagement project = entity.ProjectManagements.FirstOrDefault(p => p.Id == repair.ProjectId);
                                    // The overwrite happens only when the repair order's platform
                                    // system exists. A missing project still leaves the project
                                    // name and number empty, and a null repair ProjectId becomes
                                    // 0.
                                    if (systemp != null)
                                    {
                                        res.SystemModel = systemp.Model;
                                        res.SystemId = systemp.Id;
                                        res.SystemName = systemp.Name;
                                        res.SystemNo = systemp.No;
                                        res.ProjectId = repair.ProjectId ?? 0;
                                        res.ProjectName = project == null ? "" : project.ProjectName;
                                        res.ProjectNo = project == null ? "" : project.ProjectNo;
                                    }
                                }
                            }
                            result.Add(res);
                        }

                    }
                    // The returned list holds at most pageSize items, in the order of the sorted
                    // page.
                    return result;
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
