/*
 * Plain data holder for a template row. Among its value-type properties only CreateDate is
 * nullable; Name and Remark are strings.
 */
using System;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    /// <summary>
    /// 年检模板历史：模板修改前的样子
    /// </summary>
    public partial class HistoryYearlySpectionOfTemplate
    {
        public int Id { get; set; }
        /// <summary>
        /// YearlySpectionOfTemplateId is non-nullable, so a row built without it carries 0.
        /// </summary>
        public int YearlySpectionOfTemplateId { get; set; }
        public int SystemId { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public int StaffId { get; set; }
        public DateTime? CreateDate { get; set; }
        public string Remark { get; set; }
    }
}
