/*
 * Entity row with an int Type, a Version string, a Description and an UpdatePath.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class VersionInfo
    {
        public int Type { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string UpdatePath { get; set; }
        public int Id { get; set; }
    }
}
