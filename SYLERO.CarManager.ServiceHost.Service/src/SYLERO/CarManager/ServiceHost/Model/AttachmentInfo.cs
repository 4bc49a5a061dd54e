/*
 * Describes a stored file attached to another record, which it points at by a table name
 * (MasterTable) plus a key (MasterTableKey). It also holds file details and creation and revision
 * stamps, each with a staff id and a name.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class AttachmentInfo
    {
        /// <summary>
        /// FileSize is a float here, unlike the int FileSize on the document and software rows.
        /// </summary>
        public float FileSize { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime RevisedDate { get; set; }
        public string MasterTable { get; set; }
        public int MasterTableKey { get; set; }
        /// <summary>
        /// FkeyId is a string and is separate from the int MasterTableKey.
        /// </summary>
        public string FkeyId { get; set; }
        public int CreatedByStaffId { get; set; }
        public int RevisedByStaffId { get; set; }
        public int Id { get; set; }
        public string FileType { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileIcon { get; set; }
        public string CreatedBy { get; set; }
        public string RevisedBy { get; set; }
        public string Description { get; set; }
    }
}
