/*
 * Extends the ProductionTaskImage entity with the uploader's name. [NotMapped] excludes this
 * derived type from database mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    [NotMapped]
    public partial class ProductionTaskImageInfo : ProductionTaskImage
    {
        public string UpPersonName { get; set; }
    }
}
