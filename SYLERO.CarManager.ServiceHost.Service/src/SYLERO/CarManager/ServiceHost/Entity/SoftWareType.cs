/*
 * Entity row for a software type: a type name, a non-nullable ParentId, and the Extend and
 * ExtendEx fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class SoftWareType
    {
        public int Id { get; set; }
        public string TypeName { get; set; }
        public int ParentId { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
    }
}
