/*
 * Describes a car model entry: name, abbreviation, model, factory id and name, and a type id.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlatformCarInfo
    {
        public int Id { get; set; }
        public string Abbreviation { get; set; }
        public string FactoryName { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Spelled TypId. FactoryName is stored alongside FactoryId, and nothing here keeps the two
        /// in step.
        /// </summary>
        public int? TypId { get; set; }
        public string ExtendEx { get; set; }
        public int? FactoryId { get; set; }
        public string Model { get; set; }
        public int? Extend { get; set; }
    }
}
