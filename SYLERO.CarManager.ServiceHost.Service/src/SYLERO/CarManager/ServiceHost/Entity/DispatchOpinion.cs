/*
 * Opinion text on a dispatch with an optional submit time and nullable links to the dispatch, the
 * initiator, a reply and a parent, any of which may be absent.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class DispatchOpinion
    {
        public int? DispatchInfoId { get; set; }
        public int? InitiatorId { get; set; }
        public int? ReplyId { get; set; }
        public int? ParentId { get; set; }
        public DateTime? SubmitTime { get; set; }
        public int Id { get; set; }
        public string OpinionContent { get; set; }
    }
}
