/*
 * Plain data holder for a platform car entry: names, factory, type, abbreviation and model. TypeId
 * is nullable while FactoryId is not, so an unset type reads as null but an unset factory reads as
 * 0.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResPlatformCarInfo
    {
        public string Name { get; set; }
        public string FactoryName { get; set; }
        public int FactoryId { get; set; }
        public int Id { get; set; }
        public int? TypeId { get; set; }
        public string Abbreviation { get; set; }
        public string PlatTypeName { get; set; }
        public string Model { get; set; }
    }
}
