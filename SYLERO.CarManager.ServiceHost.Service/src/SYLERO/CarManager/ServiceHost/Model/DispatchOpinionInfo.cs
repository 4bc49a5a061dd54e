/*
 * Holds one comment in a dispatch thread: its author, the person replied to, the submit time, the
 * text and the attached files.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class DispatchOpinionInfo
    {
        /// <summary>
        /// Unlike the lists on DeliverManagerInfo, this list has no initialiser and stays null
        /// until it is assigned.
        /// </summary>
        public List<DeliverFileInfo> DeliverFileInfos { get; set; }
        public DateTime SubmitTime { get; set; }
        public int? DispatchInfoId { get; set; }
        public int? InitiatorId { get; set; }
        public string InitiatorName { get; set; }
        public int? ParentId { get; set; }
        public int? ReplyId { get; set; }
        public string ReplyName { get; set; }
        public int Id { get; set; }
        public string OpinionContent { get; set; }
    }
}
