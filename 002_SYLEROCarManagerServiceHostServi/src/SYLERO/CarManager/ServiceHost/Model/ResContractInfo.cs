using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResContractInfo
    {
        public DateTime Concludingdate { get; set; }
        public List<ContractSystemInfo> ContractSystemInfos { get; set; }
        public int Statue { get; set; }
        public int IsTemp { get; set; }
        public DateTime Endtime { get; set; }
        public DateTime StartTime { get; set; }
        public int PersonInChargeId { get; set; }
        public int Id { get; set; }
        public string No { get; set; }
        public string PartmentInCharge { get; set; }
        public string PersonInCharge { get; set; }
        public string Name { get; set; }
        public string RebackResson { get; set; }
        public string Type { get; set; }
    }
}
