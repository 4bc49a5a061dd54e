/*
 * Contract for paged device borrowing queries: storage-in and storage-out history, borrow orders
 * for a device, and borrowed devices. Each takes pageIndex and pageSize plus filters, and hands a
 * count back through the ref parameter totle.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IBorrowService
    {
        IEnumerable<DeviceHistory> DeviceInStorageHistory(int pageIndex, int pageSize, int deviceId, int borrowPersonId, ref int totle);
        IEnumerable<OutStorageInfo> GetBorrowOrderInfosByDeviceId(int pageIndex, int pageSize, string key, int staffId, int deviceId, int RetrunStatus, ref int totle);
        IEnumerable<DeviceHistory> DeviceOutStorageHistory(int pageIndex, int pageSize, int deviceId, int borrowPersonId, ref int totle);
        IEnumerable<BorrowDeviceInfo> GetBorrowDevicesByPage(int pageIndex, int pageSize, string keyWord, int borrowPersonId, bool isShowHistory, ref int totle);
    }
}
