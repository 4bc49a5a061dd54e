/*
 * Connection settings for an FTP host, with the address, directory, user name and password as
 * strings and an optional Port that is null when not set.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class FTPHostInfo
    {
        public string Directory { get; set; }
        public string Ip { get; set; }
        public string PassWord { get; set; }
        public string UserName { get; set; }
        public int? Port { get; set; }
        public int Id { get; set; }
    }
}
