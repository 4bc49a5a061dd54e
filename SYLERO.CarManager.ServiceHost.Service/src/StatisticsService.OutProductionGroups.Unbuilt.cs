/*
 * Summarises how much of one device was issued under one production order. It joins outbound
 * storage headers to their material rows, then keeps only rows for the given device and production
 * number whose status lies between issued and disabled (excluding returned), and drops one storage
 * type. Applicant and approver names come from the in-memory staff list on Session.Instance.
 * Matching rows are merged by DeviceId, so the returned list holds at most one entry, whose
 * quantity is the sum of all matches.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Common;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {

        #region 统计函数的扩展方法

        /// <summary>
        /// 统计部门检测出库的信息按生产单分组
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="productionNo"></param>
        /// <returns></returns>
        public IEnumerable<Model.DeviceHistory> GetOutDeviceStatisticsGoupByProductionNo(int deviceId, string productionNo)
        {
            // Failures from the query, the staff lookups or the .Value reads reach the caller
            // unchanged.
            try
            {
                //实例化结果集
                var deviceHistorys = new List<Model.DeviceHistory>();
                //连接数据库
                using (var context = new Entity.SYLEROCarManagerEntities())
                {
                    //连接出库单与出库物料表
                    var deviceAndMaterials = from d in context.DeviceOutStorages
                                             join o in context.OutMaterials
                                             on d.Id equals o.OutStorageId
                                             select new
                                             {
                                                 // The projection keeps the nullable columns as they
                                                 // are. ApplicatTime, Num and OperTime are later read
                                                 // with .Value, which throws
                                                 // InvalidOperationException for a matching row where
                                                 // any of them is null. A null DeviceId is dropped by
                                                 // the filter, because it cannot equal the int
                                                 // argument.
                                                 DeviceId = o.DeviceId,
                                                 StorNo = d.No,
                                                 ApplicatUserNo = d.ApplicatUserNo,
                                                 ApprovalPersonNo = d.ApprovalPersonNo,
                                                 ApplicatTime = d.ApplicatDate,
                                                 OperTime = d.DateTime,
                                                 Num = o.Num,
                                                 Status = d.Statue,
                                                 ProjectName = d.ProjectName,
                                                 productionNo = d.ProductionNo,
                                                 OrderNo = o.Describe,
                                                 type = d.Type
                                             };
                    //过滤订单
                    var EnableStorages = deviceAndMaterials.Where(h => h.Status >= (int)DeviceStorage.DeviceStorageStatus.已出库
                                                               && h.Status < (int)DeviceStorage.DeviceStorageStatus.已停用
                                                               && h.Status != (int)DeviceStorage.DeviceStorageStatus.已归还
                                                               && h.DeviceId == deviceId
                                                               && h.productionNo == productionNo
                                                               && h.type != (int)DeviceStorage.DeviceStorageType.子公司入库
                                                               );
                    //对查询的数据进行处理
                    foreach (var item in EnableStorages)
                    {
                        //查询申请的人员和审批人
                        var aplicationPerson = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.No == item.ApplicatUserNo);
                        // These searches run in memory for every row. A staff number with no match
                        // gives an empty name rather than an error.
                        var aprovalPerson = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.No == item.ApprovalPersonNo);
                        //查询结果集
                        var deviceHistory = deviceHistorys.FirstOrDefault(d => d.DeviceId == item.DeviceId);
                        //结果集为空
                        if (deviceHistory == null)
                        {
                            //结果集赋值 出库的数量
                            deviceHistorys.Add(new DeviceHistory
                            {
                                DeviceId = item.DeviceId ?? 0,
                                AplicateTime = item.ApplicatTime.Value,
                                Num = item.Num.Value,
                                OperTime = item.OperTime.Value,
                                PersonName = aplicationPerson == null ? "" : aplicationPerson.Name,
                                StoragerNo = item.StorNo,
                                ProjectName = item.ProjectName,
                                OrderNo = item.OrderNo,
                                ApprovalPersonName = aprovalPerson == null ? "" : aprovalPerson.Name
                            });
                        }
                        else
                        {
                            //结果集不为空
                            //将结果值添加到集合中
                            deviceHistory.Num += item.Num.Value;
                        }
                    }
                    // The foreach has already read every query row into the list, so the context
                    // can be disposed here. For example, two matching rows with Num 3 and 5 give
                    // one entry with Num 8. Its times, names, storage number and order number come
                    // from whichever row was read first, and the query sets no order for that.
                    return deviceHistorys;
                }
            }
            catch
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }
        #endregion
    }
}
