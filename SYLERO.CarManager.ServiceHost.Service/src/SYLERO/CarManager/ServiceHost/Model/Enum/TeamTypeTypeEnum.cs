/*
 * Defines two values: 总装班组 is 0 and 生产班组 is 1.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum TeamTypeTypeEnum
    {
        总装班组,
        生产班组
    }
}
