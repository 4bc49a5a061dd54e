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
        Instrument,
        Equipment,
        文档,
        设备,
        软件,
        Doc,
        WJZ,
        RJ,
        SB,
        DOCUMNET,
        EQUIPMENT,
        SOFTWARE,
        Docment,
        设置,
        DOCMENT,
        DEVICE
    }
}
