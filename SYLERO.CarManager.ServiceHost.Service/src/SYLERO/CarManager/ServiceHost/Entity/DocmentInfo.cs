/*
 * Document record with an FTP path, name and remark, an uploader and a type each held both by id
 * and by name, an optional int size and the icon as bytes. IsDelete and IsOverdue are nullable
 * ints, so null, zero and one can all be stored.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DocmentInfo
    {
        public int Id { get; set; }
        public byte[] FileIcon { get; set; }
        public int? FileSize { get; set; }
        public string FTPPath { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public int TypeId { get; set; }
        public int? StaffId { get; set; }
        public DateTime? UpTime { get; set; }
        public string StaffName { get; set; }
        public string TypeName { get; set; }
        public int? Extend { get; set; }
        public int? IsDelete { get; set; }
        public int? IsOverdue { get; set; }
    }
}
