/*
 * Plain data holder for one template item with Name, Content and Remark. Id, HistoryTemplateId and
 * TemplateItemId are non-nullable ints that default to 0.
 */
namespace SYLERO.CarManager.ServiceHost.Entity
{
    /// <summary>
    /// 年检模板历史项目
    /// </summary>
    public partial class HistoryYearlySpectionOfTemplateItem
    {
        public int Id { get; set; }
        public int HistoryTemplateId { get; set; }
        public int TemplateItemId { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public string Remark { get; set; }
    }
}
