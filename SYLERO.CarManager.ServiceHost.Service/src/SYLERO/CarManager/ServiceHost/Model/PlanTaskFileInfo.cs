/*
 * A file attached to a plan task, with size, type, uploader, storage path, icon and a history id.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PlanTaskFileInfo
    {
        /// <summary>
        /// A double, unlike the int? sizes in the document and software models, so copying between
        /// them needs an explicit conversion.
        /// </summary>
        public double FileSize { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// IsDelete is an int? here, not a bool, so the flag can also be null.
        /// </summary>
        public int? IsDelete { get; set; }
        public int? PlanTaskId { get; set; }
        public int? Type { get; set; }
        public int? UpPersonId { get; set; }
        public string UpPersonName { get; set; }
        public string PlanTaskName { get; set; }
        public string FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public int HistoryId { get; set; }
    }
}
