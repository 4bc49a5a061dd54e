/*
 * Builds a paged history of stock-in records for one device by joining in-storage headers to their
 * material lines and filtering by type, status and a time window. The total match count is read
 * before paging. Each row on the requested page then gets the applicant's name from the staff
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        public IEnumerable<DeviceHistory> DeviceInStorageHistory(int pageIndex, int pageSize, int deviceId, DateTime startTime, DateTime endTime, out int totle)
        {
            try
            {
                List<DeviceHistory> res = new List<DeviceHistory>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    var device = context.DeviceInfoes.FirstOrDefault(d => d.Id == deviceId);
                    // A line with DeviceId 0 is matched to the device by DeviceNo if it has one,
                    // and otherwise by model and name. Status must be 4, 6 or 7. Both time bounds
                    // are exclusive. QualifiedNum takes precedence over Num when present.
                    var query = context.DeviceInStorages.Join(context.InMaterialInfoes, d => (int?)d.Id, i => i.InStorageId, (d, i) => new { DeviceId = i.DeviceId, DeviceModel = i.ModelName, DeviceNo = i.DeviceNo, DeviceName = i.DeviceName, StorNo=d.No, ApplicatUserId=d.ApplicatUserId, ApplicatTime=d.ApplicatDate, OperTime=d.DateTime, Num = i.QualifiedNum == null ? i.Num : i.QualifiedNum, Status=d.Statue, OrderNo=d.ContractNo,type=d.Type }).Where(h => h.type != 1 && h.Status >= 4 && h.Status < 8 && h.Status != 5 && h.OperTime > startTime && h.OperTime < endTime && (h.DeviceId == 0 ? (h.DeviceNo != null ? h.DeviceNo == device.No : (h.DeviceModel == device.Model && h.DeviceName == device.Name)) : h.DeviceId == deviceId));
                    // Counting before Skip/Take gives the caller the full total for paging.
                    totle = query.Count();
                    // pageIndex is 1-based: page 2 with size 10 skips 10 rows and takes the next
                    // 10, newest first.
                    query = query.OrderByDescending(h => h.OperTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (var item in query)
                    {
                        // Each row triggers its own staff lookup. An applicant with no staff
                        // record yields an empty name.
                        var p = context.StaffInfoes.FirstOrDefault(t => t.Id == item.ApplicatUserId);
                        res.Add(new DeviceHistory
                        {
                            AplicateTime = item.ApplicatTime.Value,
                            Num = item.Num.Value,
                            OperTime = item.OperTime.Value,
                            PersonName = p == null ? "" : p.Name,
                            StoragerNo = item.StorNo,
                            OrderNo = item.OrderNo
                        });
                    }
                }
                return res;
            }
            catch
            {
                throw;
            }
        }
    }
}
