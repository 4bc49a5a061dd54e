/*
 * Holds only an integer Id. Because the class is partial, other declarations may add members.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductionQuery
    {
        public int Id { get; set; }
    }
}
