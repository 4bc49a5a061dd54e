/*
 * Holds one image or file attached to a task through TaskId, with the uploader id, path, icon and
 * a text Type.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class ProductionTaskImage
    {
        /// <summary>
        /// TaskId is non-nullable, so each instance carries a task key, which is 0 when unset.
        /// </summary>
        public int TaskId { get; set; }
        public int? UpPersonId { get; set; }
        public int? FileSize { get; set; }
        public int Id { get; set; }
        public string ImagePath { get; set; }
        public string FileIcon { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public string Type { get; set; }
    }
}
