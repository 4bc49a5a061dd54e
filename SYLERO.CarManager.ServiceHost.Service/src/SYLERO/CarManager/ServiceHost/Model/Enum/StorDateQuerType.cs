/*
 * Defines five distinct codes, 0 to 4, and every other name aliases one of them; for example,
 * Storage, CompleteDateTime and BackchargeDate all equal InStorageDate (3).
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    /// <summary>
    /// 控制器与服务为同一日期所起的不同名称取同一个值
    /// </summary>
    public enum StorDateQuerType
    {
        CreatDate = 0,
        DateTime = 1,
        ApprovalDate = 2,
        InStorageDate = 3,
        CreateTime = CreatDate,
        /// <summary>
        /// This refers to ApplicatDate, which is declared further down; C# allows that, so
        /// ApplyTIme is 4.
        /// </summary>
        ApplyTIme = ApplicatDate,
        Storage = InStorageDate,
        CreateData = CreatDate,
        ApplicatDate = 4,
        CompleteDateTime = InStorageDate,
        OrderDate = ApprovalDate,
        BackchargeDate = InStorageDate
    }
}
