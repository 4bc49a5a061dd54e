/*
 * Entity row for a staff member with number, organization, contact and personal fields. Unlike
 * SoftWareInfo, IsDelete, Age, Position, Gender and BirthDay are non-nullable, and Age is stored
 * on its own rather than derived from BirthDay here.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class StaffInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string No { get; set; }
        public int IsDelete { get; set; }
        public string Branch { get; set; }
        public string Department { get; set; }
        public string Email { get; set; }
        public string ExtendEx { get; set; }
        public string MobilePhone { get; set; }
        public string NativePlace { get; set; }
        public string Phone { get; set; }
        public string QQ { get; set; }
        public string Weixin { get; set; }
        public int Age { get; set; }
        public int? Extend { get; set; }
        public int Position { get; set; }
        public int Gender { get; set; }
        public DateTime BirthDay { get; set; }
        public string SignImage { get; set; }
    }
}
