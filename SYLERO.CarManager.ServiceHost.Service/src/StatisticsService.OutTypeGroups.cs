/*
 * Summarises outbound shipments of one device within one project, one entry per order number.
 * Outbound storage records are joined with their material lines, filtered by status, device,
 * project and type, then each row gets applicant and approver names looked up. Rows sharing an
 * order number are merged by summing their quantities.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 统计服务
    /// </summary>
    public partial class StatisticsService : IStatisticsService
    {
        /// <summary>
        /// 获取设备出库按类型统计情况
        /// </summary>
        /// <param name="projectNo">项目编号</param>
        /// <returns></returns>
        public IEnumerable<Model.DeviceHistory> GetOutDeviceStatisticsGoupByType(int deviceId, string projectNo)
        {
            try
            {
                List<DeviceHistory> result = new List<DeviceHistory>();

                // The context is disposed at the end of this block, so every query and lookup must
                // run inside it.
                using (Entity.SYLEROCarManagerEntities context = new Entity.SYLEROCarManagerEntities())
                {

                    // The query is deferred and only runs when the foreach enumerates it.
                    var temps = from d in context.DeviceOutStorages
                                join o in context.OutMaterials on d.Id equals o.OutStorageId
                                select new
                                {
                                    DeviceId = o.DeviceId,
                                    StorNo = d.No,
                                    ApplicatUserId = d.ApplicatUserId,
                                    ApprovalPersonId = d.ApprovalPersonId,
                                    ApplicatTime = d.ApplicatDate,
                                    OperTime = d.DateTime,
                                    Num = o.Num,
                                    Status = d.Statue,
                                    ProjectName = d.ProjectName,
                                    ProjectNo = d.ProjectNo,
                                    OrderNo = o.Describe,
                                    type = d.Type
                                };//获取所有设备出库关联数据

                    // Only statuses 4, 6 and 7 pass, and type 1 is excluded.
                    foreach (var item in temps.Where(p => p.Status >= 4 && p.Status < 8 && p.Status != 5 && p.DeviceId == deviceId && p.ProjectNo == projectNo && p.type != 1))
                    {
                        // Each row costs two separate staff lookups; a missing staff record later
                        // yields an empty name.
                        StaffInfo applicat = context.StaffInfoes.FirstOrDefault(p => p.Id == item.ApplicatUserId);
                        StaffInfo approval = context.StaffInfoes.FirstOrDefault(p => p.Id == item.ApprovalPersonId);

                        // Rows are grouped by OrderNo, which comes from the material line's
                        // Describe field.
                        DeviceHistory temp = result.FirstOrDefault(p => p.OrderNo == item.OrderNo);
                        if (temp == null)
                        {
                            // The first row seen for an order fixes its times, names and storage
                            // number. A null ApplicatTime, Num or OperTime makes Value throw,
                            // while a null DeviceId becomes 0.
                            result.Add(new DeviceHistory
                            {
                                DeviceId = item.DeviceId ?? 0,
                                AplicateTime = item.ApplicatTime.Value,
                                Num = item.Num.Value,
                                OperTime = item.OperTime.Value,
                                PersonName = applicat == null ? "" : applicat.Name,
                                StoragerNo = item.StorNo,
                                ProjectName = item.ProjectName,
                                OrderNo = item.OrderNo,
                                ApprovalPersonName = approval == null ? "" : approval.Name
                            });
                        }
                        else
                        {
                            // Later rows only add quantity, so rows of 3 and 2 for one order give
                            // Num 5.
                            temp.Num = temp.Num + item.Num.Value;
                        }
                    }

                }

                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
