/*
 * Submit is 1, Pretesting 2 and Return 5, and Canel follows Return as 6.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum StorageStatuType
    {
        Submit = 1,
        Pretesting = 2,
        Return = 5,
        Canel
    }
}
