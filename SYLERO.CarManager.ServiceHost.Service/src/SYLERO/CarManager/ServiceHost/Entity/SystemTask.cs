/*
 * Entity row for a task file attached through InerTypeId. FileSize is a nullable double and
 * FileIcon a string, unlike SoftWareInfo's nullable int size and byte array icon.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class SystemTask
    {
        public double? FileSize { get; set; }
        public int? InerTypeId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public string Describle { get; set; }
        public string No { get; set; }
        public string FileIcon { get; set; }
        public string FilePath { get; set; }
    }
}
