/*
 * Records repair inspection requests for a platform car configuration and moves them through
 * approval. AddRepairPlatformCarInfoConfigInfo saves the request with status 新增, then saves its
 * system and config-group child rows, all on one context inside one TransactionScope. ChangeStatus
 * updates the request's status. Only for 审核通过 does it also link the request to the newest history
 * snapshot. It then hands a PlatformCarConfigInfo built by ConverToPlatformCarConfigInfo to
 * _platformConfigService, which modifies the live configuration and appends a history record. Each
 * method commits only when it reaches scope.Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    using System.Transactions;

    public partial class RepairPlatformCarInfoConfigService : IService.IRepairPlatformCarInfoConfigService
    {
        /// <summary>
        /// 转换成端报检数据模型
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private PlatformCarConfigInfo ConverToPlatformCarConfigInfo(RepairPlatformCarInfoConfigInfo model)
        {
            // Copies the request's fields into the live configuration model. Id is taken from
            // PlatformCarInfoConfigId, so the result identifies the configuration being repaired,
            // not the repair request itself.
            var platformCarConfigInfo = new PlatformCarConfigInfo
            {
                Abbreviation = model.Abbreviation,
                AplicationId = model.AplicationId,
                AplicationName = model.AplicationName,
                AplictionDate = model.AplictionDate,
                ApproveDate = model.ApproveDate,
                ApproveId = model.ApproveId,
                ApproveName = model.ApproveName,
                Bogie = model.Bogie,
                CarNo = model.CarNo,
                CustomerInfoId = model.CustomerInfoId,
                CustomerName = model.CustomerName,
                DateOfProduction = model.DateOfProduction,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                FactoryId = model.FactoryId,
                FactoryName = model.FactoryName,
                Id = model.PlatformCarInfoConfigId,
                LastYearlyInspectionDate = model.LastYearlyInspectionDate,
                LoginStaffId = model.LoginStaffId,
                MaximumSpeed = model.MaximumSpeed,
                Model = model.Model,
                Name = model.Name,
                PlatformCarInfoId = model.PlatformCarInfoId,
                TectonicSpeed = model.TectonicSpeed,
                TypId = model.TypId
            };

            // The system and config-group lists are appended to whatever the new object's
            // collections hold after construction, keeping the request's order.
            platformCarConfigInfo.PlatformSystemInfos.AddRange(model.PlatformSystemInfos);

            platformCarConfigInfo.PlatformConfigGorupInfos.AddRange(model.PlatformConfigGorupInfos);


            return platformCarConfigInfo;

        }

        /// <summary>
        /// 新增维修报检
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public int AddRepairPlatformCarInfoConfigInfo(RepairPlatformCarInfoConfigInfo model)
        {
            try
            {
                // The context is created before the TransactionScope, but Entity Framework opens
                // its connection when it saves, so the saves below take part in the ambient
                // transaction.
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope scope = new TransactionScope())
                    {
                        var result = false;

                        var repairPlatformCarInfoConfig = ConverToRepairPlatformCarInfoConfig(model);
                        // A new request starts in the 新增 status whatever status the caller set on
                        // the model.
                        repairPlatformCarInfoConfig.Status = (int)ProjectStatusEnum.新增;
                        db.RepairPlatformCarInfoConfigs.Add(repairPlatformCarInfoConfig);
                        result = db.SaveChanges() > 0;

                        // If the first save wrote no rows, the method returns -1 without calling
                        // Complete. The scope then rolls back on dispose, and no child rows are
                        // added.
                        if (!result)
                            return -1;

                        // The entity just added has its Id filled in by the first save, so the
                        // returned Id and the child rows refer to this request.

                        model.PlatformSystemInfos.ForEach(c => db.RepairPlatformSystemInfoConfigs.Add(new SystemConfigInfo()
                        {
                            Id = 0,
                            RepairPlatformCarInfoConfigId = repairPlatformCarInfoConfig.Id,
                            PlatformSystemInfoId = c.Id,
                            PlatformSystemInfoName = c.Name,
                            Status = (byte)ProjectStatusEnum.新增
                        }));

                        // Group rows are built the same way as the system rows: each copies the
                        // group's id and name and points at the new request. An empty list adds no
                        // rows.
                        model.PlatformConfigGorupInfos.ForEach(c => db.RepairPlatformConfigGorupInfoConfigs.Add(new ConfigGroupConfigInfo()
                        {
                            Id = 0,
                            RepairPlatformCarInfoConfigId = repairPlatformCarInfoConfig.Id,
                            PlatformConfigGroupInfoId = c.PlatformConfigGroupInfoId,
                            PlatformConfigGroupInfoName = c.PlatformConfigGroupInfoName,
                            Status = (byte)ProjectStatusEnum.新增
                        }));

                        result = db.SaveChanges() >= 0;

                        // Completing the scope commits both saves together. An exception before
                        // this point leaves the scope uncompleted, so the request and its children
                        // roll back as one.
                        scope.Complete();

                        // The caller gets the generated key of the new request; for example, a
                        // request stored as row 42 returns 42.
                        return repairPlatformCarInfoConfig.Id;
                    }
                }
            }
            catch (Exception exception)
            {
                // This rethrows the original exception with its stack trace, after the scope and
                // context have been disposed.
                throw;
            }
        }

        /// <summary>
        /// 改变状态
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ChangeStatus(RepairPlatformCarInfoConfigInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope scope = new TransactionScope())
                    {
                        /* 修改维修报检状态 */
                        var result = false;
                        // Looks the request up by model.Id, the repair request's own key, not by
                        // PlatformCarInfoConfigId, which identifies the live configuration.
                        var repairPlatformCarInfoConfig =
                            db.RepairPlatformCarInfoConfigs.FirstOrDefault(c => c.Id == model.Id);
                        // The new status is written for every value; only the approval case below
                        // does further work.
                        repairPlatformCarInfoConfig.Status = (int)model.Status;


                        result = db.SaveChanges() >= 0;

                        switch (model.Status)
                        {
                            case ProjectStatusEnum.审核通过:
                                // The converted model's Id is the live configuration's Id, which
                                // is the key the history query matches on.
                                var platformCarConfigInfo = ConverToPlatformCarConfigInfo(model);
                                /*******************保存最后一铺历史数据到维修表 start**********************/
                                var historyPlatformConfigInfos =
                                    db.HistoryPlatformCarInfoConfigs.Where(
                                        hp => hp.PlatformCarInfoConfigId == platformCarConfigInfo.Id);
                                // When earlier history exists, the request records the newest
                                // snapshot: history Ids 3, 7 and 12 give 12. This runs before
                                // AddHistoryPlatformCarConfigInfo, so the link points at the state
                                // before this approval.
                                if (historyPlatformConfigInfos.Count() > 0)
                                {
                                    // Querying by the same key returns the entity this context
                                    // already tracks, the one whose status was saved above.
                                    var repairPlatformCarConfigInfo =
                                        db.RepairPlatformCarInfoConfigs.FirstOrDefault(rp => rp.Id == model.Id);
                                    repairPlatformCarConfigInfo.HistoryPlatformCarConfigId =
                                        historyPlatformConfigInfos.Max(h => h.Id);

                                    repairPlatformCarConfigInfo.RepairApproveDate = DateTime.Now;
                                    repairPlatformCarConfigInfo.RepairApproveStaffId = model.RepairApproveStaffId;
                                    //保存相关信息
                                    db.SaveChanges();
                                }
                                /*******************保存最后一铺历史数据到维修表 end**********************/

                                //对计划产品配置报检信息表修改
                                result = _platformConfigService.ModifyPlatformConfig(platformCarConfigInfo, false);

                                //增加历史纪录
                                _platformConfigService.AddHistoryPlatformCarConfigInfo(platformCarConfigInfo);

                                break;
                            default:
                                break;

                        }

                        // For an approval, the returned value is the result of
                        // ModifyPlatformConfig; for every other status it is the result of the
                        // status save.
                        scope.Complete();

                        return result;
                    }
                }
            }
            catch (Exception exception)
            {
                throw;
            }
        }
    }
}
