/*
 * Saves a production receipt file and, when that insert writes a row, sets both Status and
 * CurentStatus of the linked production record to 首件节点已暂存未提交.
 */
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 生产回执单相关
    /// </summary>
    public class ProductionReceiptFilesService : IProductionReceiptFilesService
    {

        /// <summary>
        /// 增加生产回执单相关
        /// </summary>
        /// <param name="model">生产回执单model</param>
        /// <returns>成功或失败</returns>
        public bool AddProductionReceiptFile(SYLERO.CarManager.ServiceHost.Entity.ProductionReceiptFile model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The receipt row is saved on its own first; the status update below runs only
                    // when that save wrote at least one row.
                    db.ProductionReceiptFiles.Add(model);
                    int result = db.SaveChanges();
                    if (result > 0)
                    {
                        ProductionInfo productionInfo = db.ProductionInfoes.FirstOrDefault(pi => pi.Id == model.ProductionId);
                        if (productionInfo != null)
                        {
                            // If no production row matches ProductionId, the status step is
                            // skipped and the receipt is still saved and reported as success.
                            productionInfo.CurentStatus = productionInfo.Status = (int)ProductionStatus.首件节点已暂存未提交;
                            db.SaveChanges();
                        }
                    }
                    // The result reflects only the receipt save; the row count of the status save
                    // is not checked.
                    return result > 0;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
