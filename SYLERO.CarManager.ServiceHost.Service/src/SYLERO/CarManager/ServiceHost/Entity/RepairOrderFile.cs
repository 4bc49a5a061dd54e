/*
 * Describes one file attached to a repair order, with its name, path, size and a type.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class RepairOrderFile
    {
        public int? Type { get; set; }
        public int? RepairOrderId { get; set; }
        /// <summary>
        /// FileIcon is a byte array here but a string on ProductionTask and ProductionTaskImage.
        /// </summary>
        public byte[] FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public int? FileSize { get; set; }
        public int Id { get; set; }
    }
}
