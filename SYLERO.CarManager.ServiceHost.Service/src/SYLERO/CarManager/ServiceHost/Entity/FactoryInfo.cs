/*
 * Factory record with name, number, address and contact fields as strings. Type is a required int,
 * so a factory created without setting it has type 0, and Extend and ExtendEx hold optional extra
 * data.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class FactoryInfo
    {
        public int Id { get; set; }
        public string FactoryName { get; set; }
        public string FactoryNo { get; set; }
        public string Address { get; set; }
        public string Contacts { get; set; }
        public string Email { get; set; }
        public string MobilePhone { get; set; }
        public string Phone { get; set; }
        public string QQ { get; set; }
        public string Remark { get; set; }
        public string Weixin { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public int Type { get; set; }
    }
}
