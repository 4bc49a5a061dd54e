/*
 * Reads production plans and their saved history versions, and deletes history versions, through
 * the SYLEROCarManagerEntities context. Each method opens its own context and disposes it before
 * returning, and each catch rethrows the exception unchanged. GetproductionsOfApproved pages
 * through plans with a status of 2 or more that are not flagged deleted, converts each with
 * ConverToProduction and attaches its non-deleted systems. GetNearestHistoryProduction finds the
 * highest history Id for a plan and hands it to GetHistoryProductionById, which rebuilds a
 * Production from that history row, its platform and its systems. DeleteHistoryProduction removes
 * history rows and their child rows, saving them all in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System.Transactions;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService:IProductionService
    {


        /// <summary>
        /// 获取所有已审核生产方案
        /// </summary>
        public IEnumerable<Model.Production> GetproductionsOfApproved(int pageIndex, int pageSize, string keyWord, out int totle)
        {
            try
            {
                List<Model.Production> productions = new List<Model.Production>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    //获取当前记录
                    var data = db.ProductionInfoes.Where(p => p.Status >=2&&p.IsDelete!=1);
                    // A null or empty keyword applies no name filter, so every approved,
                    // non-deleted plan matches.
                    if (!string.IsNullOrEmpty(keyWord))
                    {
                        data = data.Where(p => p.Name.Contains(keyWord));
                    }
                    // The total is counted before paging, so it covers all matching plans, not
                    // just the returned page.
                    totle = data.Count();
                    // pageIndex is 1-based: with pageIndex 3 and pageSize 10, 20 rows are skipped
                    // and 10 taken. Rows are ordered by status, then by newest application date
                    // first.
                    data = data.OrderBy(p => p.Status).ThenByDescending(p => p.ApplicatDate).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // These lookup tables are each loaded in full, once per call, and passed to
                    // ConverToProduction for every plan on the page.
                    var staffs = db.StaffInfoes.ToList();
                    var customers = db.CustomerInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var documents = db.DocmentInfoes.ToList();
                    var documents1 = db.ProductionDocments.ToList();
                    var historys = db.HistoryProductions.ToList();
                    foreach (var item in data)
                    {
                        var data1 = ConverToProduction(item,staffs,customers,projects,documents,documents1,historys);
                        foreach (var itemP in item.ProductionSystems)
                        {
                            // An IsDelete value of 1 marks a removed system, which is left out of
                            // the result.
                            if (itemP.IsDelete != 1)
                            {
                                // One query is issued for each system that is kept.
                                var system = db.SystemInfoes.FirstOrDefault(s => s.Id == itemP.SystemId);
                                // A missing system record gives an entry with an empty name.
                                ReSystemInfo data2 = system == null ? new ReSystemInfo { Name = "" } : new ReSystemInfo { Name = system.Name, Model = system.Model, No = system.No,Id=system.Id };
                                data1.ProductionSystemInfos.Add(new ProductionSystemInfo { Id = itemP.Id, SystemInfo = data2 });
                            }
                        }
                        productions.Add(data1);
                    }
                }
                return productions;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 获取最近的一次方案
        /// </summary>
        public Production GetNearestHistoryProduction(int productionId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The highest history Id stands for the newest saved version. With no history
                    // rows for the plan, null is returned.
                    var time = db.HistoryProductions.Where(p => p.ProductionId == productionId).Max(p => (int?)p.Id);
                    if (time == null)
                    {
                        return null;
                    }
                    // The nested call opens its own context while this one is still open.
                    return GetHistoryProductionById(time.Value);
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 删除生产版本（可以批量删除）
        /// </summary>
        /// <param name="models">生产方案history表中的记录</param>
        public bool DeleteHistoryProduction(List<Model.Production> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    using (TransactionScope trans = new TransactionScope())
                    {
                        // Each model's Id is a history production Id. The Ids of its systems and
                        // inner types refer to the history system and history inner type rows.
                        models.ForEach(p =>
                        {
                            //方案历史记录
                            var history = db.HistoryProductions.FirstOrDefault(r => r.Id == p.Id);
                            // Children are removed before their parents: the platforms first; then
                            // for each inner type its devices, software, documents and tasks; then
                            // the inner types, the system and finally the history row.
                            db.HistoryProductionPlatforms.RemoveRange(history.HistoryProductionPlatforms);
                            foreach (var system in p.ProductionSystemInfos)
                            {
                                var historySys = db.HistoryProductionSystems.FirstOrDefault(s => s.Id == system.Id);
                                foreach (var type in system.ProductionSystemInerTypeInfos)
                                {
                                    var soft = db.HistoryProductionSoftWares.Where(s => s.InerTypeId == type.Id);
                                    var q = db.HistoryProductSystemInerTypes.FirstOrDefault(t => t.Id == type.Id);
                                    var doc = db.HistoryProductionDocments.Where(d => d.InerTypeId == type.Id);
                                    var task = db.HistoryProductionTasks.Where(t => t.InerTypeId == type.Id);
                                    //删除子级
                                    db.HistoryProductionDevices.RemoveRange(q.HistoryProductionDevices);
                                    db.HistoryProductionSoftWares.RemoveRange(soft);
                                    db.HistoryProductionDocments.RemoveRange(doc);
                                    db.HistoryProductionTasks.RemoveRange(task);
                                }
                                db.HistoryProductSystemInerTypes.RemoveRange(historySys.HistoryProductSystemInerTypes);
                                db.HistoryProductionSystems.Remove(historySys);
                            }
                            db.HistoryProductions.Remove(history);
                        });
                        // Every removal from every model is written by this single SaveChanges
                        // inside the scope. An exception before Complete leaves the scope
                        // uncommitted, so nothing is kept.
                        int res = db.SaveChanges();
                        trans.Complete();
                        // True when at least one row was deleted.
                        return res > 0;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        


        /// <summary>
        /// 根据Id获取生产方案历史记录
        /// </summary>
        public Production GetHistoryProductionById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    HistoryProduction h = db.HistoryProductions.FirstOrDefault(p => p.Id == id);
                    var data = ConverToProduction(h);
                    // Each platform row overwrites PlatformCarInfo, so with several rows the last
                    // one enumerated is kept.
                    foreach (var item in h.HistoryProductionPlatforms)
                    {
                        data.PlatformCarInfo = ConverToProductionPlatformInfo(item);
                    }
                    foreach (var item in h.HistoryProductionSystems)
                    {
                        // Systems are added in the order the navigation collection yields them.
                        data.ProductionSystemInfos.Add(ConverToProductionSystemInfo(item));
                    }
                    return data;
                }
            }
            catch
            {
                throw;
            }
        }


    }
}
