/*
 * Defines a four-member enum numbered 0 to 3, starting with 共享问题 and ending with 公司问题.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum DisPathType
    {
        共享问题,
        个人问题,
        部门问题,
        公司问题
    }
}
