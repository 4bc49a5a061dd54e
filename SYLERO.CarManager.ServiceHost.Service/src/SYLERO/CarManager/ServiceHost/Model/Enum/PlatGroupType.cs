/*
 * Defines eighteen members numbered 0 to 17 with no aliases, so names that look alike stay
 * distinct, such as SoftWareConfig (3) and SOFTWARE (12).
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum PlatGroupType
    {
        EquipmentConfig,
        DocumentConfig,
        ParameterConfig,
        SoftWareConfig,
        RepairTask,
        InspectionTask,
        YearlySpectionTask,
        参数设置,
        装备,
        文档资料,
        软件包配置,
        OTHER,
        SOFTWARE,
        DOCMENT,
        EQUIPMENT,
        TASK,
        REPAIREQUIPMENT,
        YEARLYINSPECTION
    }
}
