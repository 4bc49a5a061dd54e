/*
 * Carries one message with its time, its publisher and production ids, and a list of attached
 * MemorandumFile entries.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class MemorandumInfo
    {
        public int ProductionId { get; set; }
        public int? PublisherId { get; set; }
        public int Id { get; set; }
        public int? Extend { get; set; }
        public string ExtendEx { get; set; }
        /// <summary>
        /// The list is not initialized, so it stays null until assigned; check for null before
        /// iterating or adding.
        /// </summary>
        public List<MemorandumFile> MemorandumFiles { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Time is non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Time { get; set; }
    }
}
