/*
 * Builds a device's outbound history for one contract. Out-storage headers are joined to their
 * material lines, then filtered by status, device, contract and, optionally, customer. Lines that
 * share a storage number are merged into one DeviceHistory whose Num is their summed quantity.
 * Staff names and a linked out-storage record are looked up for each row using the same context.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using MyEntity = SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        public IEnumerable<DeviceHistory> GetHistoryOutDeviceStatisticsGoupByContract(int deviceId, string contractNo, int customerId)
        {
            try
            {
                var list = new List<DeviceHistory>();
                // The context is disposed when this block ends, but the list is filled inside it
                // and holds only plain values, so returning it afterwards works.
                using (var context = new MyEntity.SYLEROCarManagerEntities())
                {
                    // The status filter keeps 4, 6 and 7, since values must be at least 4, below 8
                    // and not 5, and it drops rows whose header Type is 1.
                    var query = context.DeviceOutStorages.Join(context.OutMaterials,
                        d => d.Id,
                        o => o.OutStorageId,
                        (d, o) =>
                        new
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
                            ContractNo = d.ContractNo,
                            OrderNo = o.Describe,
                            CustomerId = o.CustomerId,
                            CustomerName = o.CustomerName,
                            type = d.Type,
                        }).Where(h=>h.Status >= 4 && h.Status<8 && h.Status !=5 && h.DeviceId == deviceId && h.ContractNo==contractNo && h.type != 1);
                    // A customerId of zero or less leaves the query unfiltered by customer.
                    if (customerId >0)
                    {
                        query = query.Where(h => h.CustomerId == customerId);
                    }
                    // Each row of the joined query triggers four further lookups in this loop.
                    foreach (var item in query)
                    {
                        var user = context.StaffInfoes.FirstOrDefault(p => p.Id == item.ApplicatUserId);
                        var user2 = context.StaffInfoes.FirstOrDefault(p => p.Id == item.ApprovalPersonId);
                        // Rows are merged in memory by StorNo. For example, two lines with Num 3
                        // and 2 under the same number become one entry with Num 5.
                        var history = list.FirstOrDefault(h => h.StoragerNo == item.StorNo);
                        var storage = context.DeviceOutStorages.FirstOrDefault(d => d.No == item.StorNo);
                        // Finds an out-storage record whose OutStorageId refers back to this
                        // storage; without one, the entry gets Id 0 and an empty number.
                        var outstorage = context.DeviceOutStorages.FirstOrDefault(d => d.OutStorageId == storage.Id);
                        if (history == null)
                        {
                            // All fields except Num come from the first row seen for a storage
                            // number.
                            list.Add(new DeviceHistory
                            {
                                AplicateTime = item.ApplicatTime.Value,
                                Num = item.Num.Value,
                                OperTime = item.OperTime.Value,
                                PersonName = user == null ? "" : user.Name,
                                StoragerNo = item.StorNo,
                                ProjectName = item.ProjectName,
                                OrderNo = item.OrderNo,
                                ApprovalPersonName = user2 == null ? "" : user2.Name,
                                CustomerId = item.CustomerId.HasValue ? item.CustomerId.Value : 0,
                                CustomerName = item.CustomerName == null ? "" : item.CustomerName,
                                OutStorageId = outstorage == null ? 0 : outstorage.Id,
                                OutStorageNo = outstorage == null ? "" : outstorage.No
                            });
                        }
                        else
                        {
                            history.Num += item.Num.Value;
                        }

                    }
                }


                return list;
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
