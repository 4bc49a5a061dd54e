/*
 * Image row for a dispatch: DispatchId is optional while UpPersonId is required, and FileSize is
 * kept as a string rather than a number, alongside the path, icon and type strings.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DispatchImage
    {
        public int UpPersonId { get; set; }
        public int? DispatchId { get; set; }
        public int Id { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        public string FileIcon { get; set; }
        public string FileSize { get; set; }
        public string ImagePath { get; set; }
        public string Type { get; set; }
    }
}
