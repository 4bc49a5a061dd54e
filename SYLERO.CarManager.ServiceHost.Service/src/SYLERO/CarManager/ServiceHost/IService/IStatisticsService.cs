/*
 * Declares statistics reads that all return sequences. StaticRepairInfo repair summaries come by
 * project, system, system recode or per year, each with an isWarranty switch. OutDeviceStatistic
 * summaries come by production number, project, order number or device. DeviceHistory covers
 * groupings and in and out storage histories of one device. DeviceStatistic covers a time window,
 * and ContractInfo gives the full order list.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IStatisticsService
    {
        IEnumerable<StaticRepairInfo> GetRepairOrderStaticBySystemId(int projectId, int systemId, DateTime startDateTime, DateTime enDateTime, bool isWarranty);
        /// <summary>
        /// totle is ref here, while the other paged reads in this interface use out, so callers
        /// must assign it first.
        /// </summary>
        IEnumerable<OutDeviceStatistic> GetOutDebicesStatisticByProductionNo(int pageIndex, int pageSize, string productionNo, ref int totle);
        IEnumerable<DeviceHistory> GetOutDeviceStatisticsGoupByType(int deviceId, string projectNo);
        IEnumerable<DeviceHistory> GetHistoryOutDeviceStatisticsGoupByContract(int deviceId, string contractNo, int customerId);
        IEnumerable<OutDeviceStatistic> GetOrderAndProjectOfDeviceStatistic(int pageIndex, int pageSize, int deviceId, out int totle);
        IEnumerable<DeviceStatistic> GetDeviceStatisticByTime(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, string keyword, out int totle);
        IEnumerable<DeviceHistory> DeviceInStorageHistory(int pageIndex, int pageSize, int deviceId, DateTime startTime, DateTime endTime, out int totle);
        IEnumerable<DeviceHistory> GetOutDeviceStatisticsGoupByProductionNo(int deviceId, string productionNo);
        IEnumerable<DeviceHistory> DeviceOutStorageHistory(int pageIndex, int pageSize, int deviceId, DateTime startTime, DateTime endTime, out int totle);
        IEnumerable<ContractInfo> GetAllOrders();
        IEnumerable<OutDeviceStatistic> GetOutDeviceStatisticByProject(int pageIndex, int pageSize, string keyword, out int totle);
        IEnumerable<OutDeviceStatistic> GetOutDeviceStatisticByOrderNo(int pageIndex, int pageSize, string contractNo, int customerId, out int totle);
        IEnumerable<StaticRepairInfo> GetRepairOrderStaticByProjectId(DateTime startDateTime, DateTime enDateTime, bool isWarranty, int projectId);
        IEnumerable<StaticRepairInfo> GetRepairOrderStaticBySystemRecode(int projectId, int systemId, DateTime startDateTime, DateTime enDateTime, bool isWarranty, string keyword);
        /// <summary>
        /// Unlike the other repair summaries, this takes no DateTime range, only projectId,
        /// systemId and isWarranty.
        /// </summary>
        IEnumerable<StaticRepairInfo> GetRepairOrderStaticBySystemRecodeOfYears(int projectId, int systemId, bool isWarranty);
    }
}
