/*
 * Generic request envelope carrying a token, a user id, paging values and an untyped Data payload.
 * Because Data is typed as object, receivers have to cast or deserialize it themselves.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class QueryParam
    {
        public string Token { get; set; }
        public int UserId { get; set; }
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
        public object Data { get; set; }
    }
}
