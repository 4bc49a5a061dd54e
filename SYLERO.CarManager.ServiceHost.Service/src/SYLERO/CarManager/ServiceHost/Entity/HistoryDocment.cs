/*
 * History row that carries document fields (path, name, remark, size, type id and icon) together
 * with a required ProductionDocId and UpTime, an optional DocmentId and staff id, and OperaString
 * text.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistoryDocment
    {
        public int ProductionDocId { get; set; }
        public string OperaString { get; set; }
        public int? DocmentId { get; set; }
        public DateTime UpTime { get; set; }
        public int? FileSize { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public int? StaffId { get; set; }
        public int TypeId { get; set; }
        public string FTPPath { get; set; }
        public byte[] FileIcon { get; set; }
        public int Id { get; set; }
    }
}
