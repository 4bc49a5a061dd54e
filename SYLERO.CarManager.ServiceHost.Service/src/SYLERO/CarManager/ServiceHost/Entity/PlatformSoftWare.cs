/*
 * A software item under a platform config group: name, version, description, file path, icon text
 * and an int? size.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlatformSoftWare
    {
        public int? PlatformConfigGorupId { get; set; }
        public int? FileSize { get; set; }
        public int? IsDelete { get; set; }
        public int Id { get; set; }
        public int? SoftWareId { get; set; }
        public int? Extend { get; set; }
        public string Describe { get; set; }
        /// <summary>
        /// FileIcon is a string here but a byte array on PlatformDocment and PlatformParameter, so
        /// converting between them needs an explicit encoding.
        /// </summary>
        public string FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string Version { get; set; }
        public string ExtendEx { get; set; }
    }
}
