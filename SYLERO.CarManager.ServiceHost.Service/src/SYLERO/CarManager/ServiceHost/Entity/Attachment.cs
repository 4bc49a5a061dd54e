/*
 * Property bag for a file attached to a row of another table, with MasterTable as a string and
 * MasterTableKey as a nullable int, so an attachment may carry no key at all. Creation and
 * revision each keep an optional date, an optional staff id and a name string, while the file
 * itself is described by type, path, name, icon and a nullable double size.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class Attachment
    {
        public string MasterTable { get; set; }
        public int? MasterTableKey { get; set; }
        public double? FileSize { get; set; }
        public string keyId { get; set; }
        public DateTime? CreatedDate { get; set; }
        public int? CreatedByStaffId { get; set; }
        public DateTime? RevisedDate { get; set; }
        public int? RevisedByStaffId { get; set; }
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
