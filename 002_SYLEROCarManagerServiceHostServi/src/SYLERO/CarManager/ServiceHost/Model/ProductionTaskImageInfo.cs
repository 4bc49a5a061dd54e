using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionTaskImageInfo : ProductionTaskImage
    {
        public string UpPersonName { get; set; }
    }
}
