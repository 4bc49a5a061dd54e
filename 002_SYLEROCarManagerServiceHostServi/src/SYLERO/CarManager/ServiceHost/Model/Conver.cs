using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class Conver
    {
        public static ProductionDevice ConverToProductionDevice(object d)
        {
            throw new NotImplementedException();
        }
        public static void ConverToProductionSoftWare(object d)
        {
            throw new NotImplementedException();
        }
        public static ProductionDocment ConverToProductionDocment(object d)
        {
            throw new NotImplementedException();
        }
        public static void ConverToProductionSystemInfo(object s)
        {
            throw new NotImplementedException();
        }
    }
}
