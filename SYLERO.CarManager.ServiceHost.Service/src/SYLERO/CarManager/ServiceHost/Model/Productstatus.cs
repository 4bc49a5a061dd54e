/*
 * Enum whose explicit values leave gaps: 等待终验 is 0, 终验完成 is 5, 等待重验 is 6 and 重验完成 is 7.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public enum Productstatus
    {
        等待终验,
        终验完成 = 5,
        等待重验,
        重验完成 = 7
    }
}
