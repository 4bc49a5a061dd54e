/*
 * Defines three rights numbered 0 to 2, from 创建计划 to 确认闭环.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum RepairRight
    {
        创建计划,
        配置计划,
        确认闭环
    }
}
