/*
 * Plain data holder for a task under a system, with name, number, description, and file path, icon
 * and size.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistorySystemTask
    {
        public int Id { get; set; }
        public double? FileSize { get; set; }
        public int? Extend { get; set; }
        public int? SystemInerTypeId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// SystemTaskId and InerTypeId are non-nullable ints that default to 0, while
        /// SystemInerTypeId may be null.
        /// </summary>
        public int SystemTaskId { get; set; }
        public string ExtendEx { get; set; }
        public int InerTypeId { get; set; }
        public string No { get; set; }
        public string Describle { get; set; }
        public string FileIcon { get; set; }
        public string FilePath { get; set; }
    }
}
