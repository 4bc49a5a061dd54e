/*
 * Deletes production records together with their dependent rows, and reads records back either as
 * a filtered page or as the day's largest number. DeleteProduction stages removals on one context
 * for each record and its dependents: platforms, systems, inner types, and the devices, software,
 * documents and tasks tied to each inner type. It then saves once inside a transaction scope.
 * GetProductionsByPage narrows a base query by the caller's filters, counts the result, and fills
 * one page from two status groups, converting each row with lookup lists loaded once. Every method
 * opens and disposes its own context.
 */
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 生产服务
    /// </summary>
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// 删除业务数据
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeleteProduction(List<Production> models)
        {
            try
            {
                // The context only tracks removals until SaveChanges, so every record in models is
                // staged here and written in a single call.
                using (var db = new SYLEROCarManagerEntities())
                {
                    // SaveChanges runs inside this scope, so if anything throws before Complete,
                    // disposing the scope rolls back deletes already sent and the records go all
                    // or none.
                    using (var tran = new TransactionScope())
                    {
                        models.ForEach(p =>
                        {
                            // Matches on Id only; the rest of the incoming model is ignored.
                            var entity = db.ProductionInfoes.FirstOrDefault(r => r.Id == p.Id);
                            var systems = db.ProductionSystems.Where(s => s.ProductionId == entity.Id);

                            // Dependents are staged before the rows they point to: platforms here,
                            // then for each inner type its devices by navigation, and its
                            // software, documents and tasks queried by InerTypeId.
                            db.ProductionPlatforms.RemoveRange(entity.ProductionPlatforms);
                            foreach (var system in entity.ProductionSystems)
                            {
                                foreach (var type in system.ProductSystemInerTypes)
                                {
                                    var softwares = db.ProductionSoftWares.Where(s => s.InerTypeId == type.Id);
                                    db.ProductionDevices.RemoveRange(type.ProductionDevices);
                                    db.ProductionSoftWares.RemoveRange(softwares);

                                    var doments = db.ProductionDocments.Where(d => d.InerTypeId == type.Id);
                                    db.ProductionDocments.RemoveRange(doments);

                                    var tasks = db.ProductionTasks.Where(d => d.InerTypeId == type.Id);
                                    db.ProductionTasks.RemoveRange(tasks);
                                }
                                // Inner types are removed only after their own dependents were
                                // staged in the loop above.
                                db.ProductSystemInerTypes.RemoveRange(system.ProductSystemInerTypes);
                            }
                            // Systems and then the record itself go last, after everything that
                            // references them.
                            db.ProductionSystems.RemoveRange(entity.ProductionSystems);
                            db.ProductionInfoes.Remove(entity);
                        });

                        var rs = db.SaveChanges();
                        // Complete is reached only if SaveChanges returned without throwing.
                        tran.Complete();
                        // rs counts the entries written, so deleting any row at all yields true.
                        return rs > 0;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model"></param>
        /// <param name="status"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<Production> GetProductionsByPage(int pageIndex, int pageSize, Production model, ProjectStatusEnum status, out int totle)
        {
            try
            {
                var dazs = new List<Production>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    //待我处理的项目
                    var datas = db.ProductionInfoes.Where(p => ((p.Status >= (int)status || p.ApplicatId == model.Extend) && p.IsDelete != (int)AppDeleteEnum.是));
                    //我的项目 过滤条件
                    if (status == ProjectStatusEnum.我的项目)
                    {
                        // For 我的项目 the applicant test stands on its own, so rows that passed the
                        // base filter only by status drop out.
                        datas = datas.Where(p => p.ApplicatId == model.Extend);
                    }

                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        datas = datas.Where(p => p.Name == model.Name);
                    }
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        datas = datas.Where(p => p.No == model.No);
                    }
                    // Both -1 and 0 mean no filter for these id fields; any other value must match
                    // exactly.
                    if (model.ApplicatId != -1 && model.ApplicatId != 0)
                    {
                        datas = datas.Where(p => p.ApplicatId == model.ApplicatId);
                    }
                    if (model.ApprovalPersonId != -1 && model.ApprovalPersonId != 0)
                    {
                        datas = datas.Where(p => p.ApprovalPersonId == model.ApprovalPersonId);
                    }
                    if (model.ChargerId != -1 && model.ChargerId != 0)
                    {
                        datas = datas.Where(p => p.ChargerId == model.ChargerId);
                    }
                    if (model.CustomerId != -1 && model.CustomerId != 0)
                    {
                        datas = datas.Where(p => p.CustomerId == model.CustomerId);
                    }
                    if (model.ProjectId != -1 && model.ProjectId != 0)
                    {
                        datas = datas.Where(p => p.ProjectId == model.ProjectId);
                    }
                    // A negative Status on the model switches the status filter off.
                    if ((int)model.Status >= 0)
                    {
                        datas = datas.Where(p => p.Status == (int)model.Status);
                    }
                    // DateTime.MinValue marks an unset date; a set date must equal the stored
                    // value exactly, time part included.
                    if (model.ApplicatDate != DateTime.MinValue)
                    {
                        datas = datas.Where(p => p.ApplicatDate == model.ApplicatDate);
                    }
                    if (model.ApprovalDate != DateTime.MinValue)
                    {
                        datas = datas.Where(p => p.ApprovalDate == model.ApprovalDate);
                    }
                    if (model.CreateTime != DateTime.MinValue)
                    {
                        datas = datas.Where(p => p.CreateTime == model.CreateTime);
                    }

                    // The total counts every filtered record in both groups.
                    totle = datas.Count();


                    // Rejected and pending records come first, then the rest; one page spans both
                    // groups and returns at most pageSize items.
                    var count1 = datas.Count(p => p.Status == (int)ProjectStatusEnum.已驳回 || p.Status == (int)ProjectStatusEnum.申请中);
                    // pageIndex is 1-based: with pageSize 10 and 13 rejected or pending records,
                    // page 1 takes 10 of them, and page 2 skips 10 and gets the remaining 3.
                    var datas1 = datas.Where(p => p.Status == (int)ProjectStatusEnum.已驳回 || p.Status == (int)ProjectStatusEnum.申请中)
                        .OrderBy(p => p.Status).ThenByDescending(p => p.ApplicatDate)
                        .Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    // These tables are loaded whole into memory once and handed to every
                    // ConverToProduction call below.
                    var staffs = db.StaffInfoes.ToList();
                    var customers = db.CustomerInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var documents = db.DocmentInfoes.ToList();
                    var productionDocument = db.ProductionDocments.ToList();
                    var historys = db.HistoryProductions.ToList();
                    // Enumerating runs the paged query here, while the context is still open.
                    foreach (var pro in datas1)
                    {
                        dazs.Add(ConverToProduction(pro, staffs, customers, projects, documents, productionDocument, historys));
                    }
                    // Continuing the example, page 2 skips max(0, 10 - 13) = 0 here and takes 10 -
                    // 3 = 7. Page 3 gets none from the first group, skips 20 - 13 = 7 and takes
                    // 10.
                    foreach (var pro in datas.Where(p => p.Status != (int)ProjectStatusEnum.已驳回 && p.Status != (int)ProjectStatusEnum.申请中).
                        OrderBy(p => p.Status).ThenByDescending(p => p.ApplicatDate)
                        .Skip(Math.Max(0, pageSize * (pageIndex - 1) - count1)).Take(Math.Max(0, pageSize - dazs.Count)))
                    {
                        dazs.Add(ConverToProduction(pro, staffs, customers, projects, documents, productionDocument, historys));
                    }
                    // A filled list is returned because the context is disposed on leaving the
                    // using block.
                    return dazs;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 查找最大生生产编号
        /// </summary>
        /// <returns></returns>
        public string GetProductionNo()
        {
            try
            {
                var productions = new List<Production>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The window runs from the start to the end of the current local day as given
                    // by the date extensions.
                    var start = DateTime.Now.ToStartDateTime();
                    var endtime = DateTime.Now.ToEndDateTime();
                    var data = db.ProductionInfoes.Where(p => p.CreateTime >= start && p.CreateTime <= endtime);
                    // Max compares No as strings, so numbers need a fixed width: "P10" ranks below
                    // "P9".
                    return data == null ? "" : data.Max(p => p.No);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
