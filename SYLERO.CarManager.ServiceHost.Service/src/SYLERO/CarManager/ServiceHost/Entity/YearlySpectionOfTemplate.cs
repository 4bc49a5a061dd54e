/*
 * Entity row for a yearly inspection template that references a SystemId and a StaffId, with an
 * int Status, a nullable CreateDate and a Remark.
 */
using System;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    /// <summary>
    /// 年检模板：某一生产系统的年检项目
    /// </summary>
    public partial class YearlySpectionOfTemplate
    {
        public int Id { get; set; }
        public int SystemId { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public int StaffId { get; set; }
        public DateTime? CreateDate { get; set; }
        public string Remark { get; set; }
    }
}
