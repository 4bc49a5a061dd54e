/*
 * Storage bill type codes. Borrow is an alias equal to BorrowDeviceBills (1), and no member has
 * the value 0.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Common
{
    public enum DeviceStorageType
    {
        // 出库单类型：0 出库(CK)，1 借料(JL)，入库类的出库单不在出库列表中
        StorageIn = 2,
        BorrowDeviceBills = 1,
        Borrow = BorrowDeviceBills
    }
}
