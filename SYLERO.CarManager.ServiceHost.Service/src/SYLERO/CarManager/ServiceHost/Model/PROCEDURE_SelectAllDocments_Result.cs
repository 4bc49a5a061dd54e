/*
 * The row shape returned by a stored procedure that lists documents. Each row has the file name,
 * path, icon bytes, size, timestamp, and the owning project and system.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class PROCEDURE_SelectAllDocments_Result
    {
        public int DocmentId { get; set; }
        public string DocmentName { get; set; }
        public string FilePath { get; set; }
        public byte[] FileIcon { get; set; }
        /// <summary>
        /// Size, time, project id and type are nullable, so a row can come back with those columns
        /// empty.
        /// </summary>
        public int? FileSize { get; set; }
        public DateTime? Datetime { get; set; }
        public int? ProjectId { get; set; }
        public string SystemName { get; set; }
        public string SystemNo { get; set; }
        public int? Type { get; set; }
    }
}
