/*
 * Builds a per-order history of outgoing stock for one device under one contract number,
 * optionally narrowed to a single customer. Out-storage orders are joined to their material lines
 * and filtered by status and type. The rows are then walked in order, and rows sharing an order
 * number are merged into one DeviceHistory whose quantity is summed. Staff names and a linked
 * out-storage record are looked up per row on the same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.IService;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        public IEnumerable<DeviceHistory> GetHistoryOutDeviceStatisticsGoupByContract(int deviceId, string contractNo, int customerId)
        {
            try
            {
                List<DeviceHistory> list = new List<DeviceHistory>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The cast to int? lets the order's Id match the nullable OutStorageId. Being
                    // an inner join, material lines with no matching order are dropped.
                    var queryOut =
                          from d in db.DeviceOutStorages
                          join o in db.OutMaterials on (int?)d.Id equals o.OutStorageId
                          select new { o.DeviceId, StorNo = d.No, d.ApplicatUserId, d.ApprovalPersonId, ApplicatTime = d.ApplicatDate, OperTime = d.DateTime, o.Num, Status = d.Statue, d.ProjectName, d.ContractNo, OrderNo = o.Describe, o.CustomerId, o.CustomerName, type = d.Type };


                    // Only statuses 4, 6 and 7 pass, and orders of type 1 are excluded. The query
                    // stays deferred until it is enumerated.
                    var query = from h in queryOut
                                where h.Status >= 4
                                && h.Status < 8
                                && h.Status != 5
                                && h.DeviceId == deviceId
                                && h.ContractNo == contractNo
                                && h.type != 1
                                select h;

                    // A customerId of zero or less means no customer filter is applied.
                    if (customerId > 0)
                    {
                        query = from h in query
                                where h.CustomerId == customerId
                                select h;
                    }

                    foreach (var item in query)
                    {
                        // Rows are grouped by order number. For example, two lines of one order
                        // with Num 3 and 2 end up as a single entry with Num 5.
                        DeviceHistory entity = list.FirstOrDefault(p => p.StoragerNo == item.StorNo);
                        StaffInfo applicant = db.StaffInfoes.FirstOrDefault(p => p.Id == item.ApplicatUserId);
                        StaffInfo approver = db.StaffInfoes.FirstOrDefault(p => p.Id == item.ApprovalPersonId);
                        DeviceOutStorage outStroage = db.DeviceOutStorages.FirstOrDefault(p => p.No == item.StorNo);
                        // Finds an out-storage record whose OutStorageId refers to this order. Its
                        // Id and No fill OutStorageId and OutStorageNo, or 0 and "" when there is
                        // none.
                        DeviceOutStorage outStroageperent = db.DeviceOutStorages.FirstOrDefault(p => p.OutStorageId == outStroage.Id);
                        if (entity == null)
                        {
                            list.Add(new DeviceHistory
                            {
                                AplicateTime = item.ApplicatTime.Value,
                                Num = item.Num.Value,
                                OperTime = item.OperTime.Value,
                                PersonName = (applicant == null) ? "" : applicant.Name,
                                StoragerNo = item.StorNo,
                                ProjectName = item.ProjectName,
                                OrderNo = item.OrderNo,
                                ApprovalPersonName = (approver == null) ? "" : approver.Name,
                                CustomerId = (item.CustomerId.HasValue) ? item.CustomerId.Value : 0,
                                CustomerName = (item.CustomerName == null) ? "" : item.CustomerName,
                                OutStorageId = outStroageperent == null ? 0 : outStroageperent.Id,
                                OutStorageNo = outStroageperent == null ? "" : outStroageperent.No
                            });
                        }
                        else
                        {
                            // Later rows of an order only add their quantity. All other fields
                            // keep the values taken from the first row.
                            entity.Num = entity.Num + item.Num.Value;
                        }
                    }
                }
                return list;
            }
            catch
            {
                // Rethrows the exception unchanged, after the using block has disposed the
                // context.
                throw;
            }
        }
    }
}
