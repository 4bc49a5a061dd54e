/*
 * Declares operations on three kinds of data: ResDeviceInfo items, DeviceModel and DeviceType.
 * Each kind has add, modify, list delete, lookup by id and an IsHave check by number or name.
 * Paging with a key and an out totle exists only for models and for devices, and device paging
 * also takes a typeId. Device reads by type and year, and a device count, complete the set.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IDeviceService
    {
        /// <summary>
        /// AddDeviceInfo and AddDeviceType return int, while AddDeviceModel returns only a bool.
        /// </summary>
        int AddDeviceInfo(ResDeviceInfo model);
        bool AddDeviceModel(DeviceModel model);
        int AddDeviceType(DeviceType model);
        bool DeletDeviceInfo(List<ResDeviceInfo> models);
        bool DeletDeviceModel(List<DeviceModel> models);
        bool DeletDeviceType(List<DeviceType> models);
        ResDeviceInfo GetDeviceInfoById(int id);
        ResDeviceInfo GetDeviceInfoByNo(string no);
        ResDeviceInfo GetDeviceInfoByModelAndName(string model, string name);
        DeviceModel GetDeviceModelById(int id);
        DeviceType GetDeviceTypeById(int id);
        IEnumerable<DeviceModel> GetDeviceModelsByPage(int pageIndex, int pageSize, string key, out int totle);
        IEnumerable<ResDeviceInfo> GetDevicesByPage(int pageIndex, int pageSize, string key, int typeId, out int totle);
        IEnumerable<DeviceType> GetDeviceTypes();
        bool IsHaveDeviceModel(string modelName);
        bool IsHaveDeviceType(string typeName);
        bool IsHaveDeviceInfo(string no);
        bool ModifyDeviceInfo(ResDeviceInfo model);
        bool ModifyDeviceModel(DeviceModel model);
        bool ModifyDeviceType(DeviceType model);
        IEnumerable<ResDeviceInfo> GetDeviceInfoByTypeId(int typeId);
        IEnumerable<DeviceType> GetAllDeviceTypes();
        /// <summary>
        /// DateTime is a value type, so datetime can't be null, and every caller must pass a
        /// concrete value.
        /// </summary>
        IEnumerable<ResDeviceInfo> GetDeviceInfosByYears(int typeId, DateTime datetime);
        int GetDeviceCount();
    }
}
