/*
 * Adds DbSet properties to the partial context for yearly inspection templates, their items, and
 * the history versions of both, so they can be queried through the same context and connection.
 */
using System.Data.Entity;

namespace SYLERO.CarManager.ServiceHost.Entity
{
    public partial class SYLEROCarManagerEntities
    {
        public virtual DbSet<YearlySpectionOfTemplate> YearlySpectionOfTemplates { get; set; }
        public virtual DbSet<YearlySpectionOfTemplateItem> YearlySpectionOfTemplateItems { get; set; }
        public virtual DbSet<HistoryYearlySpectionOfTemplate> HistoryYearlySpectionOfTemplates { get; set; }
        public virtual DbSet<HistoryYearlySpectionOfTemplateItem> HistoryYearlySpectionOfTemplateItems { get; set; }
    }
}
