/*
 * AddProduction stores a new production record under an existing product ticket, along with an
 * optional platform car row and any system rows. All three run inside one TransactionScope, so
 * they commit together or not at all. The record number is built from the ticket's number and the
 * count of records already filed under that ticket. The record is saved first so that its
 * database-generated Id can be copied onto the child rows before they are added.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Data;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        public int AddProduction(Model.Production model)
        {
            using (var db = new SYLEROCarManagerEntities())
            {
                try
                {
                    using (var transaction = new TransactionScope())
                    {

                        int result = -1;
                        model.CreateTime = DateTime.Now;
                       
                        model.ApplicatDate = new DateTime(1900, 1, 1);
                        model.ApprovalDate = new DateTime(1900, 1, 1);

                        var productions = db.ProductionInfoes.Where(p => p.ProductTicketId == model.ProductTicketId);
                        var eh = db.ProductTickets.FirstOrDefault(t=>t.Id== model.ProductTicketId);
                        // An unknown ticket returns -1 before anything is added, and the scope
                        // closes without Complete, so nothing is committed.
                        if (eh == null)
                        {
                            return -1;
                        }
                        // The count query runs here, so the first record under a ticket gets the
                        // suffix "01".
                        var code = productions.Count()+1;
                        if (code == 1) {
                            model.No= string.Format("{0}01",eh.TicketNo);
                        } else {
                            // The suffix is the count of existing entries under the ticket plus one, padded
                            // to two digits: 6 existing gives TicketNo + "07", and 11 gives
                            // TicketNo + "12".
                            model.No = string.Format("{0}{1}", eh.TicketNo, code < 10 ? string.Format("0{0}",code.ToString()) : code.ToString());
                        }
                        

                        //添加生产信息
                        var production = db.ProductionInfoes.Add(ConverToProductionInfo(model));
                        // Saving here makes the database assign production.Id, which the platform
                        // and system rows below need as their ProductionId.
                        result = db.SaveChanges();

                        //添加平台车信息
                        if (model.PlatformCarInfo != null)
                        {
                            model.PlatformCarInfo.ProductionId = production.Id;
                            db.ProductionPlatforms.Add(ConverToProductionPlatform(model.PlatformCarInfo));
                            result = db.SaveChanges();
                        }

                        // ProductionSystemInfos must be non-null, since ForEach is called on it
                        // directly.
                        model.ProductionSystemInfos.ForEach(delegate (ProductionSystemInfo s)
                        {
                            //添加生产系统信息
                            s.ProductionId = production.Id;
                            db.ProductionSystems.Add(ConverToProductionSystem(s));

                        });
                        // The row count from this save is not stored, so result still holds the
                        // count from the last save above.
                        db.SaveChanges();


                        // A positive row count is replaced by the new record's Id, which is what
                        // callers receive on success.
                        if (result > 0)
                        {
                            result = production.Id;
                        }

                        // Without Complete, disposing the scope rolls back every save above.
                        transaction.Complete();

                        return result;
                    }
                }
                catch (Exception)
                {
                    
                    // Rethrowing lets the exception leave the scope without Complete, so the whole
                    // insert rolls back.
                    throw;
                }
               
            }
        }
    }
}
