using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Common
{
    public enum DeviceStorage
    {
        DeviceStorageStatus,
        DeviceStorageType,
        已出库,
        已停用,
        已归还,
        子公司入库
    }
}
