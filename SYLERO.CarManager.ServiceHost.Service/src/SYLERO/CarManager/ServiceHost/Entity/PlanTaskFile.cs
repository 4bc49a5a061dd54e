/*
 * One file uploaded against a PlanTask, with uploader id, type, path, name, icon text and size.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class PlanTaskFile
    {
        public int? PlanTaskId { get; set; }
        /// <summary>
        /// A double-typed size that matches PlanTask.FileSize, not the int sizes used elsewhere.
        /// </summary>
        public double? FileSize { get; set; }
        public int? IsDelete { get; set; }
        public int? Type { get; set; }
        public int? UpPersonId { get; set; }
        public int Id { get; set; }
        public string FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
