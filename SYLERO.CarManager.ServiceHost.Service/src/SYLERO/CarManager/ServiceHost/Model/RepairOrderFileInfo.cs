/*
 * Describes a file attached to a repair order, with name, path, integer size and icon bytes. Type
 * reuses RepairStatus, and RepairOrderId is nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class RepairOrderFileInfo
    {
        public RepairStatus Type { get; set; }
        public int? RepairOrderId { get; set; }
        public byte[] FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public int FileSize { get; set; }
        public int Id { get; set; }
    }
}
