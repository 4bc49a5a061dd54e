/*
 * Enumerates three operation states; the values follow declaration order, so 归档 is 0, 录入车间式样书 is 1
 * and 产品验收 is 2.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public enum OperationState
    {
        归档,
        录入车间式样书,
        产品验收
    }
}
