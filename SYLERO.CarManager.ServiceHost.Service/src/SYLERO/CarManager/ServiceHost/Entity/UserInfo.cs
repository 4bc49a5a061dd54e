/*
 * Entity row for a login account: UserName, PassWord, an int Right with string RepairRight and
 * ProductRight, an optional StaffId and StaffNo link, and personal and contact fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class UserInfo
    {
        public string StaffNo { get; set; }
        public string RepairRight { get; set; }
        public string PersonName { get; set; }
        public int? StaffId { get; set; }
        public int Right { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string ProductRight { get; set; }
        public int Id { get; set; }
        public string MobilePhone { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public int Gender { get; set; }
        public int Type { get; set; }
        public int Age { get; set; }
        public DateTime? BirthDay { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public string Picture { get; set; }
    }
}
