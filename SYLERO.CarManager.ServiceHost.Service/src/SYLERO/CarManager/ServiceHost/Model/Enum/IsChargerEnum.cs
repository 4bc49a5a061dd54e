/*
 * Defines an enum whose only named member equals 1, so its default value 0 has no name.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum IsChargerEnum
    {
        是 = 1
    }
}
