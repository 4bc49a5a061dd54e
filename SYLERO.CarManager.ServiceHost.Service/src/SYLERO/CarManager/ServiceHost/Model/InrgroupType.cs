/*
 * Defines thirteen distinct values, 0 to 12, plus six aliases: Instrument, Doc and WJZ equal
 * Document (0), Equipment and SB equal Device (1), and RJ equals SoftWare (2).
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public enum InrgroupType
    {
        Document,
        Device,
        SoftWare,
        文档,
        设备,
        软件,
        DOCUMNET,
        EQUIPMENT,
        SOFTWARE,
        Docment,
        设置,
        DOCMENT,
        DEVICE,
        Instrument = Document,
        Equipment = Device,
        Doc = Document,
        WJZ = Document,
        RJ = SoftWare,
        SB = Device
    }
}
