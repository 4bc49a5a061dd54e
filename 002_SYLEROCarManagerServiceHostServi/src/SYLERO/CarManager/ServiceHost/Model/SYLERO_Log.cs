using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class SYLERO_Log
    {
        public DateTime OperateTime { get; set; }
        public string OperateType { get; set; }
        public int? ProductionSystemId { get; set; }
        public int UserId { get; set; }
        public string Name { get; set; }
        public string OperateInfo { get; set; }
    }
}
