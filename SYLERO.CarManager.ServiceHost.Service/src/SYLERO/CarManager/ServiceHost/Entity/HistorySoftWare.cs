/*
 * Plain data holder pairing OperaString and OperaTime with a software entry's name, version,
 * description, file size, icon bytes, path, type and maintainer contacts.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class HistorySoftWare
    {
        public string OperaString { get; set; }
        public int? SoftWareId { get; set; }
        /// <summary>
        /// OperaTime is a non-nullable DateTime, so an instance built without it holds
        /// DateTime.MinValue.
        /// </summary>
        public DateTime OperaTime { get; set; }
        public int? FileSize { get; set; }
        public int Id { get; set; }
        public string Describe { get; set; }
        public string Maintenancer { get; set; }
        public string MobilePhone { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public int? TypeId { get; set; }
        public string Version { get; set; }
        public int? StaffId { get; set; }
        public byte[] FileIcon { get; set; }
        public string FTPPath { get; set; }
    }
}
