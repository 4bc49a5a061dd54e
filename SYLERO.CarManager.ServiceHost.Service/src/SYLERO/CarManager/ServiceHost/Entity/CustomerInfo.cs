/*
 * Customer contact record holding a name, number, address and several contact channels as plain
 * strings; only Id is non-nullable, and Extend and ExtendEx hold an optional int and a string for
 * extra data.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class CustomerInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public string Address { get; set; }
        public string Contacts { get; set; }
        public string ExtendEx { get; set; }
        public string MobilePhone { get; set; }
        public string Phone { get; set; }
        public string QQ { get; set; }
        public string Weixin { get; set; }
        public int? Extend { get; set; }
    }
}
