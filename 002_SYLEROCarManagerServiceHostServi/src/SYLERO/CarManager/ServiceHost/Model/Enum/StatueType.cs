using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum StatueType
    {
        Pick,
        Create,
        Back,
        Quality,
        Storage,
        False,
        写入出库单,
        已确认,
        待确定,
        未确定,
        已退回,
        CheckOpinion,
        Cancel,
        ToReceiptage,
        HanderIn,
        Nopass,
        Checking,
        已銷毀,
        Approve,
        Reback,
        NotHandle,
        ApproveNotPass,
        SureSuccess,
        Rebacke,
        Delete
    }
}
