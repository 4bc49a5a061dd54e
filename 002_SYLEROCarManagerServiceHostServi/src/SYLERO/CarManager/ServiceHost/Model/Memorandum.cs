using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class Memorandum
    {
        public string MemorandumFiles { get; set; }
        public int Id { get; set; }
        public int Extend { get; set; }
        public string ExtendEx { get; set; }
        public string Message { get; set; }
        public int ProductionId { get; set; }
        public int? PublisherId { get; set; }
        public DateTime Time { get; set; }
        public string PublisherName { get; set; }
    }
}
