/*
 * Entity row for a software item, holding file data (icon bytes, size, FTP path), version, type
 * and staff references, and contact fields. PROCEDURE_SelectAllSoftwares keeps rows whose nullable
 * IsDelete is not 1 and reports OperaTime as the result's Datetime.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class SoftWareInfo
    {
        public string Describe { get; set; }
        public byte[] FileIcon { get; set; }
        public int? FileSize { get; set; }
        public string FTPPath { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public string Version { get; set; }
        public int? TypeId { get; set; }
        public DateTime? OperaTime { get; set; }
        public int? StaffId { get; set; }
        public string MobilePhone { get; set; }
        public string Phone { get; set; }
        public string Maintenancer { get; set; }
        public int? IsDelete { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public int? IsOverdue { get; set; }
    }
}
