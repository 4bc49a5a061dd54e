using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionTaskInfo : ProductionTask
    {
        public List<ProductionTaskImageInfo> ProductionTaskImages { get; set; }
    }
}
