/*
 * Two-value enum whose members take the implicit values 0 and 1 in declaration order, so
 * reordering them changes the numbers they compare or store as.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public enum Status
    {
        等待发运,
        完成
    }
}
