/*
 * Entity row for one template item, linked to its template through TemplateId and carrying Name,
 * Content and Remark texts.
 */
namespace SYLERO.CarManager.ServiceHost.Entity
{
    /// <summary>
    /// 年检模板项目
    /// </summary>
    public partial class YearlySpectionOfTemplateItem
    {
        public int Id { get; set; }
        public int TemplateId { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public string Remark { get; set; }
    }
}
