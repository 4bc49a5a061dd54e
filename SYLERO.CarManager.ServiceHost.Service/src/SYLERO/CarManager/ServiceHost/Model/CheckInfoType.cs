/*
 * Defines a two-value enum with 内部验收 as 0 and 最终验收 as 1.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public enum CheckInfoType
    {
        内部验收,
        最终验收
    }
}
