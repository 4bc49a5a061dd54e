/*
 * Sums how many units of one device have been issued out for one project, and returns a list
 * holding at most one history entry. Outbound storage records are joined to their material lines
 * and filtered by status, device, project and type. The rows are then folded one by one into that
 * entry: its dates, order number and names come from the first matching row, and later rows only
 * add their quantity.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 统计业务实现
    /// </summary>
    public partial class StatisticsService:IStatisticsService
    {
        /// <summary>
        /// 获取设备出库统计记录
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DeviceHistory> GetOutDeviceStatisticsGoupByType(int deviceId,string projectNo)
        {
            try
            {
                List<DeviceHistory> result = new List<Model.DeviceHistory>();
                using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
                {
                    // Keeps rows whose status is at least Issue and below HaveReverted, except
                    // LossHaveChecked, and whose type is not Have; the status range depends on the
                    // enum's numeric order.
                    var iqv = from d in entity.DeviceOutStorages
                              join o in entity.OutMaterials on d.Id equals o.OutStorageId
                              select new
                              {
                                  o.DeviceId,
                                  StorNo = d.No,
                                  d.ApplicatUserId,
                                  d.ApprovalPersonId,
                                  ApplicatTime = d.ApplicatDate,
                                  OperTime = d.DateTime,
                                  o.Num,
                                  Status = d.Statue,
                                  d.ProjectName,
                                  d.ProjectNo,
                                  OrderNo = o.Describe,
                                  type = d.Type
                              } into h
                              where h.Status>=(int)OutMaterialStatus.Issue&&h.Status<(int)OutMaterialStatus.HaveReverted&&h.Status != (int)OutMaterialStatus.LossHaveChecked && h.DeviceId == deviceId&&h.ProjectNo==projectNo&&h.type!=(int)OutMaterialType.Have
                              select h;

                    // The query runs against the database when it is enumerated here, inside the
                    // using block while the context is still open.
                    foreach (var item in iqv)
                    {
                        var applicatPerson = entity.StaffInfoes.FirstOrDefault(p=>p.Id==item.ApplicatUserId);
                        var approvalPerson = entity.StaffInfoes.FirstOrDefault(p => p.Id == item.ApprovalPersonId);
                        // Every row already matches deviceId, so after the first row this always
                        // finds the single existing entry.
                        var dev = result.FirstOrDefault(p => p.DeviceId == deviceId);
                        if (dev == null)
                        {
                            // Reading Value on a null ApplicatTime, Num or OperTime throws
                            // InvalidOperationException, while a missing staff record gives an
                            // empty name.
                            result.Add(new DeviceHistory()
                            {
                                DeviceId = item.DeviceId.HasValue ? item.DeviceId.Value : 0,
                                AplicateTime = item.ApplicatTime.Value,
                                Num = item.Num.Value,
                                OperTime = item.OperTime.Value,
                                PersonName = applicatPerson == null ? "" : applicatPerson.Name,
                                StoragerNo = item.StorNo,
                                ProjectName = item.ProjectName,
                                OrderNo=item.OrderNo,
                                ApprovalPersonName=approvalPerson==null?"":approvalPerson.Name
                            });
                        }
                        else
                        {
                            // For example, two rows with Num 3 and 5 give one entry with Num 8.
                            dev.Num += item.Num.Value;
                        }
                    }
                }

                // With no matching rows the list is empty.
                return result;
            }

            catch
            {
                // Exceptions are rethrown with their original stack trace.
                throw;
            }
        }
    }
}
