/*
 * Defines a three-member enum numbered 0 to 2, starting with 需求调度.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum DispatchType
    {
        需求调度,
        需求开发,
        问题调度
    }
}
