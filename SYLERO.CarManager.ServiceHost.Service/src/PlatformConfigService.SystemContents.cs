/*
 * Reads a platform system's subtypes, and the devices, documents and software linked to one
 * subtype, turning each entity row into a model object through the CoverTo helpers. Each method
 * opens its own entity context and fills a list before the context is disposed. The status-change
 * method loads one platform car configuration and sets its status. On release it removes every row
 * already flagged deleted under that configuration, records a history copy and marks the current
 * status; on reback it hands the newest history record to ModifyPlatformConfig. One SaveChanges at
 * the end commits all of this together.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : IService.IPlatformConfigService
    {
        #region 获取平台系统配置

        /// <summary>
        /// 获取平台系统所有细类信息
        /// </summary>
        /// <param name="platSystemId">平台系统ID</param>
        public IEnumerable<PlatformSystemInerTypeInfo> GetPlatformSystemInerTypeInfo(int platSystemId)
        {
            try
            {
                // The context lives only inside this using block, so the query must be fully
                // enumerated here; a lazy query returned to the caller would fail once the context
                // is disposed.
                using (SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities ctx = new Entity.SYLEROCarManagerEntities())
                {
                    // Building a concrete list forces the database read before disposal; an id
                    // with no subtypes yields an empty list, not null.
                    List<PlatformSystemInerTypeInfo> lstResult = new List<PlatformSystemInerTypeInfo>();
                    // As with the device, document and software lists, subtypes marked deleted are
                    // filtered out here.
                    foreach (PlatformSystemInerType pd in ctx.PlatformSystemInerTypes.Where(e => e.PlatformProductSystemId == platSystemId && e.IsDelete != (int)FlagEnum.Yes))
                    {
                        lstResult.Add(CoverToPlatformSystemInerTypeInfo(pd));
                    }
                    return lstResult;
                }
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the data-access error unchanged.
                throw;
            }
        }

        /// <summary>
        /// 通过平台系统配置细类ID获取平台系统配置设备信息
        /// </summary>
        /// <param name="inerTypeId">平台系统配置细类ID</param>
        /// <returns>平台系统配置设备信息</returns> 
        public IEnumerable<PlatformSystemDeviceInfo> GetPlatformSystemDevices(int inerTypeId)
        {
            try
            {
                using (SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities ctx = new Entity.SYLEROCarManagerEntities())
                {
                    List<PlatformSystemDeviceInfo> lstResult = new List<PlatformSystemDeviceInfo>();
                    // Join is an inner join, so a link row whose DeviceId matches no DeviceInfo
                    // row is left out of the result. Only the link row's InnerTypeId and delete
                    // flag are tested, not any field of the device itself.
                    foreach (var pd in ctx.PlatformSystemDevices.Join(ctx.DeviceInfoes, pd => pd.DeviceId, d => d.Id, (pd, d) => new { pd, d }).Where(e => e.pd.InnerTypeId == inerTypeId && e.pd.IsDelete != (int)FlagEnum.Yes))
                    {
                        lstResult.Add(CoverToPlatformSystemDeviceInfo(pd.pd, pd.d));
                    }
                    return lstResult;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 通过平台系统配置细类ID获取平台系统配置文档信息
        /// </summary>
        /// <param name="inerTypeId">平台系统配置细类ID</param>
        /// <returns>平台系统配置文档信息</returns>  
        public IEnumerable<PlatformSystemDocmentInfo> GetPlatformSystemDocments(int inerTypeId)
        {
            try
            {
                using (SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities ctx = new Entity.SYLEROCarManagerEntities())
                {
                    List<PlatformSystemDocmentInfo> lstResult = new List<PlatformSystemDocmentInfo>();
                    // Same pattern as the device lookup, but the document link table names its
                    // subtype column InerTypeId rather than InnerTypeId.
                    foreach (var pd in ctx.PlatformSystemDocments.Join(ctx.DocmentInfoes, pd => pd.DocmentId, d => d.Id, (pd, d) => new { pd, d }).Where(e => e.pd.InerTypeId == inerTypeId && e.pd.IsDelete != (int)FlagEnum.Yes))
                    {
                        lstResult.Add(CoverToPlatformSystemDocmentInfo(pd.pd, pd.d));
                    }
                    return lstResult;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// 通过平台系统配置细类ID获取平台系统配置软件信息
        /// </summary>
        /// <param name="inerType">平台系统配置细类ID</param>
        /// <returns>平台系统配置软件信息</returns> 
        public IEnumerable<PlatformSystemSoftWareInfo> GetPlatformSystemSoftWareInfos(int inerType)
        {
            try
            {
                using (SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities ctx = new Entity.SYLEROCarManagerEntities())
                {
                    List<PlatformSystemSoftWareInfo> lstResult = new List<PlatformSystemSoftWareInfo>();
                    // Software links are joined to SoftWareInfoes by SoftWareId and filtered on
                    // the link row's InerTypeId and delete flag, as with documents.
                    foreach (var pd in ctx.PlatformSystemSoftWares.Join(ctx.SoftWareInfoes, ps => ps.SoftWareId, s => s.Id, (ps, s) => new { ps, s }).Where(e => e.ps.InerTypeId == inerType && e.ps.IsDelete != (int)FlagEnum.Yes))
                    {
                        lstResult.Add(CoverToPlatformSystemSoftWareInfo(pd.ps, pd.s));
                    }
                    return lstResult;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// 改变平台配置状态
        /// </summary>
        /// <param name="model">平台配置信息</param>
        /// <returns>操作结果</returns>
        public bool ChangePlatformCarConfigInfoStatus(PlatformCarConfigInfo model)
        {
            try
            {
                using (SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities ctx = new Entity.SYLEROCarManagerEntities())
                {
                    // If no row has model.Id, entity is null and the next line throws a
                    // NullReferenceException, which the catch rethrows.
                    PlatformCarInfoConfig entity = ctx.PlatformCarInfoConfigs.FirstOrDefault(e => e.Id == model.Id);
                    // The status is set for every value of model.Status. Values other than Release
                    // and Reback match no case below, so only this status change is saved.
                    entity.Status = (int)(model.Status);
                    switch (model.Status)
                    {
                        case ProjectStatusEnum.Release:
                            entity.ApproveId = model.ApproveId;
                            entity.ApproveDate = DateTime.Now;
                            //1.Delete Platform Production System Infos
                            var systems = ctx.PlatformProductionSystemInfoes.Where(g => g.PlatformConfigInfoId == model.Id && g.IsDelete == (int)FlagEnum.Yes);
                            // RemoveRange only marks the rows on the context; nothing is deleted
                            // until SaveChanges at the end.
                            ctx.PlatformProductionSystemInfoes.RemoveRange(systems);

                            // systems is a deferred query, so this loop re-runs it against the
                            // database; RemoveRange has only marked the rows for deletion, so the
                            // same rows are still returned and their subtypes can be found.
                            foreach (var system in systems)
                            {
                                // Example: a system with Id 7 gives the subtypes whose
                                // PlatformProductSystemId is 7 and that are flagged deleted. The
                                // foreach below re-runs this deferred query, as with systems.
                                var inerTypes = ctx.PlatformSystemInerTypes.Where(t => t.PlatformProductSystemId == system.Id && t.IsDelete == (int)FlagEnum.Yes);
                                //2. Delete Platform System Inner Types
                                ctx.PlatformSystemInerTypes.RemoveRange(inerTypes);
                                // Each flagged subtype's devices, documents and software are
                                // removed only when they are flagged deleted as well; live child
                                // rows of a deleted subtype are not touched here.
                                foreach (var type in inerTypes)
                                {
                                    //3. Delete Platform System Devices
                                    var devices = ctx.PlatformSystemDevices.Where(s => s.InnerTypeId == type.Id && s.IsDelete == (int)FlagEnum.Yes);
                                    ctx.PlatformSystemDevices.RemoveRange(devices);
                                    //4. Delete Platform System Docments
                                    var docments = ctx.PlatformSystemDocments.Where(d => d.InerTypeId == type.Id && d.IsDelete == (int)FlagEnum.Yes);
                                    ctx.PlatformSystemDocments.RemoveRange(docments);
                                    //5. Delete Platform System SoftWares
                                    var softWares = ctx.PlatformSystemSoftWares.Where(s => s.InerTypeId == type.Id && s.IsDelete == (int)FlagEnum.Yes);
                                    ctx.PlatformSystemSoftWares.RemoveRange(softWares);
                                }
                            }
                            //6. Delete Platform Config Groups
                            var groups = ctx.PlatformConfigGroups.Where(g => g.PlatformCarConfigId == model.Id && g.IsDelete == (int)FlagEnum.Yes);
                            ctx.PlatformConfigGroups.RemoveRange(groups);
                            // The group removal follows the system removal: groups are marked
                            // first, then the deferred query is re-run to find each group's
                            // children.
                            foreach (var group in groups)
                            {
                                //7. Delete Platform Equipments
                                var equipments = ctx.PlatformEquipments.Where(e => e.PlatformConfigGorupId == group.Id && e.IsDelete == (int)FlagEnum.Yes);
                                ctx.PlatformEquipments.RemoveRange(equipments);
                                //8. Delete Platform Docments
                                var groupDocments = ctx.PlatformDocments.Where(d => d.PlatformConfigGorupId == group.Id && d.IsDelete == (int)FlagEnum.Yes);
                                ctx.PlatformDocments.RemoveRange(groupDocments);
                                //9. Delete Platform Parameters
                                var parameters = ctx.PlatformParameters.Where(d => d.PlatformConfigGorupId == group.Id && d.IsDelete == (int)FlagEnum.Yes);
                                ctx.PlatformParameters.RemoveRange(parameters);
                                //10. Delete Platform SoftWares
                                var groupSoftWares = ctx.PlatformSoftWares.Where(d => d.PlatformConfigGorupId == group.Id && d.IsDelete == (int)FlagEnum.Yes);
                                ctx.PlatformSoftWares.RemoveRange(groupSoftWares);
                            }
                            //Save History configinfo
                            if (!AddHistoryPlatformCarConfigInfo(model))
                            {
                                return false;
                            }
                            // CurrentStatus takes the Release value only after the history record
                            // was added, so a failed history save leaves it unchanged.
                            entity.CurrentStatus = entity.Status.Value;
                            break;
                        case ProjectStatusEnum.Reback:
                            entity.ApproveId = model.ApproveId;
                            entity.ApproveDate = DateTime.Now;
                            entity.RebackReason = model.RebackReason;
                            var history = ctx.HistoryPlatformCarInfoConfigs.Where(c => c.PlatformCarInfoConfigId == model.Id);
                            // Count and then Max send two separate queries. The highest history Id
                            // is treated as the newest snapshot of this configuration.
                            if (history.Count() > 0)
                            {
                                var historyid = history.Max(c => c.Id);
                                var platformconfig = this.GetHistoryPlatformCarConfigInfoById(historyid);
                                // The restored configuration's Status is set from its
                                // CurrentStatus, the status recorded when that history snapshot
                                // was taken.
                                platformconfig.Status = platformconfig.CurrentStatus;
                                platformconfig.RebackReason = model.RebackReason;
                                this.ModifyPlatformConfig(platformconfig, true);
                                // If platformconfig.Id equals model.Id, Entity Framework returns
                                // the entity already tracked by this context, so this assignment
                                // overwrites the Reback status set earlier with the restored one.
                                var config = ctx.PlatformCarInfoConfigs.FirstOrDefault(c => c.Id == platformconfig.Id);
                                if (config != null)
                                {
                                    config.Status = (int)platformconfig.Status;
                                }
                            }
                            break;
                    }
                    // SaveChanges returns the number of state entries written, which is never
                    // negative. So this is true whenever it does not throw, even when nothing
                    // changed.
                    return ctx.SaveChanges() >= 0;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from SaveChanges, reaches the caller as the original
                // exception rather than as a false result.
                throw;
            }
        }
    }
}
