/*
 * Defines a one-member enum whose only value, 是, is set to 1, the same number as AppDeleteEnum.是.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public enum IsUsed
    {
        是 = 1
    }
}
