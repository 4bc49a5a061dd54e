/*
 * Builds the outbound history for one device and production number. It joins out-storage headers
 * to their material lines and keeps only rows whose status and type pass the filter. It resolves
 * applicant and approver names from the session's cached staff list. Rows that share the same
 * record key are merged by adding their quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Common;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StatisticsService : IStatisticsService
    {
        public IEnumerable<DeviceHistory> GetOutDeviceStatisticsGoupByProductionNo( int deviceId, string productionNo)
        {
            try
            {
                List<DeviceHistory> deviceHistoryList = new List<DeviceHistory>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The status filter keeps only 4, 6 and 7, and type 1 is excluded. The query
                    // runs while the loop enumerates it, so it must finish inside the using block.
                    foreach (var item in db.DeviceOutStorages.Join(db.OutMaterials, d => d.Id, o => o.OutStorageId, (d, o) => new { o.DeviceId, StorNo = d.No, d.ApplicatUserNo, d.ApprovalPersonNo, ApplicatTime = d.ApplicatDate, OperTime = d.DateTime, o.Num, Status = d.Statue, d.ProjectName, productionNo = d.ProductionNo, OrderNo = o.Describe, type = d.Type }).Where(h => h.Status >= 4 && h.Status < 8&&h.Status!=5 && h.DeviceId == deviceId && h.productionNo == productionNo&&h.type!=1))
                    {
                        StaffInfo applyPerson = Session.Instance.AllStaffOInfos.FirstOrDefault(p => p.No == item.ApplicatUserNo);
                        StaffInfo approvalPerson = Session.Instance.AllStaffOInfos.FirstOrDefault(p => p.No == item.ApprovalPersonNo);
                        // The merge key leaves out DeviceId and OrderNo, so a merged entry keeps
                        // the first row's OrderNo. The lookup is a linear scan of the list built
                        // so far.
                        var si = deviceHistoryList.FirstOrDefault(h => h.AplicateTime == item.ApplicatTime && h.OperTime == item.OperTime && h.PersonName == (applyPerson == null ? "" : applyPerson.Name) && h.StoragerNo == item.StorNo && h.ProjectName == item.ProjectName && h.ApprovalPersonName == (approvalPerson == null ? "" : approvalPerson.Name));
                        if (si == null)
                        {
                            // A missing staff match becomes an empty name. A null ApplicatTime,
                            // Num or OperTime makes .Value throw InvalidOperationException.
                            deviceHistoryList.Add(new DeviceHistory() { DeviceId = item.DeviceId ==null?0:item.DeviceId.Value, AplicateTime = item.ApplicatTime.Value, Num = item.Num.Value, OperTime = item.OperTime.Value, PersonName = applyPerson == null ? "" : applyPerson.Name, StoragerNo = item.StorNo, ProjectName = item.ProjectName, OrderNo = item.OrderNo, ApprovalPersonName = approvalPerson == null ? "" : approvalPerson.Name });
                        }
                        else
                        {
                            // For example, two matching rows with Num 3 and 2 give one entry with
                            // Num 5.
                            si.Num = si.Num + item.Num.Value;
                        }
                        
                    }
                }
                return deviceHistoryList;
            }
            catch
            {
                throw;
            }
        }
    }
}
