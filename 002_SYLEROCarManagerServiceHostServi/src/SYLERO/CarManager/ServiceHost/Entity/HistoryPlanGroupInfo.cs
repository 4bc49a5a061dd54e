using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlanGroupInfo
    {
        public int Id { get; set; }
    }
}
