/*
 * Adds the publisher's name to the inherited memorandum record so a memo can be shown with who
 * posted it.
 */
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Model
{
    /// <summary>
    /// 记事，带发布人姓名
    /// </summary>
    public partial class Memorandum : MemorandumInfo
    {
        public string PublisherName { get; set; }
    }
}
