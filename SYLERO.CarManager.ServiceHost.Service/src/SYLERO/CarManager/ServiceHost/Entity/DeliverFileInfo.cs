/*
 * File row tied to a delivery by the required DeliverId; unlike the string icons in other records,
 * FileIcon here is a byte array, and FileSize is a non-nullable float.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DeliverFileInfo
    {
        public float FileSize { get; set; }
        public int Type { get; set; }
        public int DeliverId { get; set; }
        public byte[] FileIcon { get; set; }
        public string Name { get; set; }
        public string FilePath { get; set; }
        public int Id { get; set; }
    }
}
