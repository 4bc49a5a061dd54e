/*
 * Contract record whose StartTime and Endtime are required DateTime values while Concludingdate is
 * optional. IsTemp is a nullable int rather than a bool, and Type, No and Name are free strings.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ContractInfo
    {
        public string No { get; set; }
        public int Id { get; set; }
        public DateTime? Concludingdate { get; set; }
        public int? IsTemp { get; set; }
        public string PartmentInCharge { get; set; }
        public string PersonInCharge { get; set; }
        public DateTime Endtime { get; set; }
        public string Name { get; set; }
        public DateTime StartTime { get; set; }
        public string Type { get; set; }
    }
}
