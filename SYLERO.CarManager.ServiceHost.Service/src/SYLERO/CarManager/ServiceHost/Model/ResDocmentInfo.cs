/*
 * Plain data holder for a document entry: size, upload time, FTP path, uploader and type, as
 * auto-properties with no behaviour. IsDelete and Extend are ints, not bools, so the values they
 * hold are whatever callers store.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ResDocmentInfo
    {
        public int? FileSize { get; set; }
        public bool IsHistory { get; set; }
        public int Extend { get; set; }
        public int IsDelete { get; set; }
        public string OperaString { get; set; }
        public DateTime UpTime { get; set; }
        public string FTPPath { get; set; }
        public string Name { get; set; }
        public int? StaffId { get; set; }
        public string Remark { get; set; }
        public string StaffName { get; set; }
        public int TypeId { get; set; }
        /// <summary>
        /// Raw icon bytes; null until a caller assigns them.
        /// </summary>
        public byte[] FileIcon { get; set; }
        public string TypeName { get; set; }
        public int Id { get; set; }
    }
}
