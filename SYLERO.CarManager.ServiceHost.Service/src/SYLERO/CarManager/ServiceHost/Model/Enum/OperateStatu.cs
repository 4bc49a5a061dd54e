/*
 * Defines result codes Faild 0, Succeed 1, NotExistObject 2 and StatueOutard 3, whose declaration
 * order differs from their value order.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum OperateStatu
    {
        NotExistObject = 2,
        StatueOutard = 3,
        Succeed = 1,
        Faild = 0
    }
}
