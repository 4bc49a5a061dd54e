/*
 * File record keyed to a check record through the non-nullable CheckInfoId; FileSize is a nullable
 * double, while FilePath, Name and FileIcon are strings.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class CheckFileInfo
    {
        public double? FileSize { get; set; }
        public int CheckInfoId { get; set; }
        public int Id { get; set; }
        public string FilePath { get; set; }
        public string Name { get; set; }
        public string FileIcon { get; set; }
    }
}
