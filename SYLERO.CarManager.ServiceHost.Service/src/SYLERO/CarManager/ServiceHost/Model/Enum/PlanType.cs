/*
 * Only four values exist, 0 to 3, and the rest are aliases: QHF and 安装 equal Install (0), and WHJH
 * equals 后送维修计划 (3).
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum PlanType
    {
        Install,
        驻厂安装调试计划 = Install,
        零公里工作计划,
        则检计划,
        后送维修计划,
        安装 = Install,
        维护 = 后送维修计划,
        年检 = 零公里工作计划,
        QHF = Install,
        WHJH = 后送维修计划,
        ZS = 零公里工作计划
    }
}
