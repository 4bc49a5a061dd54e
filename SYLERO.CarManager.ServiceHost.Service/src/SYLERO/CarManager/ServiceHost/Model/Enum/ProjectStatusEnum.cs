/*
 * Defines twenty-six values numbered 0 to 25 with no aliases, so similar names stay distinct, such
 * as Back (1) and Reback (21), or RepairComplete (9) and RepairEnd (15).
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum ProjectStatusEnum
    {
        NotCheck,
        Back,
        CheckSuccess,
        Modify,
        NotEnter,
        编写,
        批准,
        Allprojects,
        rejected,
        RepairComplete,
        我的项目,
        已驳回,
        申请中,
        新增,
        退回,
        RepairEnd,
        无效,
        Approving,
        Approved,
        AgreedAndSelfed,
        Release,
        Reback,
        Producting,
        审核通过,
        实际结束时间,
        测试
    }
}
