/*
 * Plain data holder for a typed entry of a system with a Name. SystemInerTypeId and Id are
 * non-nullable, while Type, IsMixed and SystemId may be null.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistorySystemInerType
    {
        public int? Type { get; set; }
        public int? IsMixed { get; set; }
        public int? SystemId { get; set; }
        public int SystemInerTypeId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
