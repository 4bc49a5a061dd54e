/*
 * Plain data holder for a document with its file name, path, size and icon bytes; all int
 * properties except Id are nullable.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryPlatformDocment
    {
        public int? PlatformDocmentId { get; set; }
        public int? DocmentId { get; set; }
        public int Id { get; set; }
        public int? Extend { get; set; }
        public int? FileSize { get; set; }
        /// <summary>
        /// FileIcon holds raw bytes; FileSize is a separate int? and is not derived from it.
        /// </summary>
        public byte[] FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public int? HistoryPlatformConfigGorupId { get; set; }
        public string ExtendEx { get; set; }
    }
}
