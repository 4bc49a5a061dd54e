/*
 * Query envelope that pairs an untyped payload and a token with paging numbers and date and status
 * filters.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class StorageQueryParam
    {
        /// <summary>
        /// Typed as object, so receivers must cast or convert it to the shape they expect.
        /// </summary>
        public object Data { get; set; }
        public string Token { get; set; }
        public string LimitDate { get; set; }
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Unlike the list members of the other holders, this has no initializer, so it is null
        /// unless a caller assigns it.
        /// </summary>
        public List<StatueType> QuerStatyps { get; set; }
        public StorDateQuerType StorDateQuerType { get; set; }
    }
}
