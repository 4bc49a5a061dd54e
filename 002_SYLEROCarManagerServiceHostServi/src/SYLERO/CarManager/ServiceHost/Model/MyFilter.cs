using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class MyFilter
    {
        public int? ProductId { get; set; }
        public int Status { get; set; }
        public int Type { get; set; }
        public int DocumentId { get; set; }
        public int ProjectId { get; set; }
        public List<string> PrName { get; set; }
        public List<string> SysName { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public List<string> FileName { get; set; }
        public List<string> ClientIP { get; set; }
        public List<string> HostIP { get; set; }
        public List<OperationType> OperationType { get; set; }
        public DateTime? OperationTime { get; set; }
        public List<string> DocNo { get; set; }
        public List<string> UserName { get; set; }
        public List<string> ModuleName { get; set; }
    }
}
