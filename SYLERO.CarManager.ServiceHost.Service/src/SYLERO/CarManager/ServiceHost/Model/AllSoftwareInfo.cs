/*
 * Mirrors AllDocmentInfo for software, with SoftwareId and SoftwareName in place of the document
 * fields.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class AllSoftwareInfo
    {
        public int ProjectId { get; set; }
        public string SoftwareName { get; set; }
        /// <summary>
        /// Type is a plain int with no enum bound to it in this class.
        /// </summary>
        public int Type { get; set; }
        public int FileSize { get; set; }
        public string ProjectName { get; set; }
        public string SystemName { get; set; }
        public int SoftwareId { get; set; }
        public byte[] FileIcon { get; set; }
        public string FilePath { get; set; }
        public DateTime Datetime { get; set; }
    }
}
