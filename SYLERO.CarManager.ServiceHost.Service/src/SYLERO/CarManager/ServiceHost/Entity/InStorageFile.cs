/*
 * Plain record for a file row with path, name, icon and size text, held as auto-properties with no
 * logic.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class InStorageFile
    {
        public int? InStorageId { get; set; }
        public int Id { get; set; }
        public string FileIcon { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// FileSize is a string here, so callers format or parse sizes themselves, and no unit is
        /// fixed.
        /// </summary>
        public string FileSize { get; set; }
    }
}
