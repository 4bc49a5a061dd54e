/*
 * Packs many status sets into one enum with heavy overlap. Each implicit member is one more than
 * the member before it, so False is 5 and ToReceiptage is 6.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Model.Enum
{
    public enum StatueType
    {
        Pick = 1,
        Create = 0,
        Back = 5,
        Quality = 2,
        Storage = 4,
        False,
        写入出库单 = 4,
        已确认 = 2,
        待确定 = 1,
        未确定 = 0,
        已退回 = 5,
        CheckOpinion = 1,
        Cancel = 5,
        ToReceiptage,
        HanderIn,
        Nopass,
        Checking = 1,
        /// <summary>
        /// This member follows Checking = 1, so 已銷毀 is 2, equal to Quality and 已确认, and Approve
        /// through SureSuccess then run 3 to 7.
        /// </summary>
        已銷毀,
        Approve,
        Reback,
        NotHandle,
        ApproveNotPass,
        SureSuccess,
        Rebacke = 5,
        // 不在计入库存的状态（4、6、7）中，列表按状态大于0取单时不含它
        Delete = -1
    }
}
