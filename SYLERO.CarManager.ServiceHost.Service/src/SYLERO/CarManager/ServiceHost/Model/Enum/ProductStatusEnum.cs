/*
 * Defines ten values, 0 to 9. All (0) and all (1) differ only in case but are separate values.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum ProductStatusEnum
    {
        All,
        all,
        NotInitiated,
        Producting,
        仪器和平台车审核不通过,
        Start,
        End,
        Reject,
        TableId,
        Type
    }
}
