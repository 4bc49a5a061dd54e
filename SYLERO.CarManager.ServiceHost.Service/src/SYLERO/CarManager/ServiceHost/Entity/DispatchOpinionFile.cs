/*
 * File attached to a dispatch opinion by the required DispatchOpinionId, holding name and path
 * strings, an optional float size and the icon as raw bytes.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DispatchOpinionFile
    {
        public int DispatchOpinionId { get; set; }
        public float? FileSize { get; set; }
        public byte[] FileIcon { get; set; }
        public int Id { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
    }
}
