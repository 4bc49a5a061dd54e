/*
 * Handles dispatch records for the manufacturing service. One method records a resolution on a
 * dispatch and adds or updates its attached images. Four methods query dispatch records under
 * different filters and turn each one into a response model. Every method opens its own entity
 * context and disposes it before returning. The query methods load the production, project, task,
 * image, production-system, system and staff tables into lists once per call, then pass these
 * lists to ConverToResDispatchInfo for every dispatch.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ManufactureService : IManufactureService
    {
        #region 排产单
        /// <summary>
        /// Loads the dispatch by Id and overwrites its grade, status, solver, opinion and solve
        /// date. It then adds or updates each supplied image and saves everything with a single
        /// SaveChanges call. It returns true when at least one row was written.
        /// </summary>
        public bool SolveProblem(ResDispatchInfo model)
        {
            // The catch block only rethrows, so any database or lookup exception reaches the
            // caller unchanged, with its stack trace kept.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The entity is tracked by the context, so the assignments below are written
                    // as an update when SaveChanges runs.
                    var dispatch = db.DispatchInfoes.FirstOrDefault(d => d.Id == model.Id);
                    // Grade and Status arrive as enum values and are stored as their integer
                    // values.
                    dispatch.Grade = (int)model.Grade;
                    dispatch.Status = (int)model.Status;
                    dispatch.SolverId = model.SolverId;
                    dispatch.SolveOpinion = model.SolveOpinion;
                    // The solve date comes from the server's local clock, not from the request.
                    dispatch.SolveDate = DateTime.Now;
                    model.DispatchImageInfos.ForEach(m => {
                        // Images are matched by Id. An incoming image whose Id matches no existing
                        // row, for example 0, is inserted as a new row.
                        var oImage = db.DispatchImages.FirstOrDefault(dm => dm.Id == m.Id);
                        if (oImage == null)
                        {
                            // A new image is linked to the Id of the loaded dispatch, not to the
                            // DispatchId sent in the image model.
                            db.DispatchImages.Add(new DispatchImage()
                            {
                                DispatchId = dispatch.Id,
                                Extend = m.Extend,
                                ExtendEx = m.ExtendEx,
                                FileIcon = m.FileIcon,
                                FileSize = m.FileSize,
                                ImagePath = m.ImagePath,
                                Type = m.Type,
                                UpPersonId = m.UpPersonId,
                            });
                        }
                        else
                        {
                            // An existing image takes its DispatchId from the request, so it can
                            // be moved to another dispatch. Extend and ExtendEx are not changed on
                            // this path.
                            oImage.DispatchId = m.DispatchId;
                            oImage.ImagePath = m.ImagePath;

                            oImage.FileIcon = m.FileIcon;
                            oImage.FileSize = m.FileSize;
                            oImage.Type = m.Type;
                            oImage.UpPersonId = m.UpPersonId;
                        }
                    });
                    // The scalar changes, the new images and the image updates are all committed
                    // by this one call.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据提交人、生产单号、任务号查询排产单
        /// </summary>
        /// <param name="staffId"></param>
        /// <param name="produtionId"></param>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public IEnumerable<ResDispatchInfo> GetDispatchInfosbySubmintId(int staffId, int produtionId, int taskId)
        {
            try
            {
                List<ResDispatchInfo> dispatchInfos = new List<ResDispatchInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // 多条件动态查询排产单
                    var dispatchs = db.DispatchInfoes.Where(d => d.StaffId == staffId && d.Type == 0);
                    // A production or task id of zero or less means no filter. Each Where is
                    // composed into the same SQL query.
                    if (produtionId > 0)
                    {
                        dispatchs = dispatchs.Where(d => d.ProductionId == produtionId);
                    }
                    if (taskId > 0)
                    {
                        dispatchs = dispatchs.Where(d => d.productionTaskId == taskId);
                    }

                    // The whole lookup tables are read into memory once, so the per-dispatch
                    // conversion below needs no further queries.
                    var productions = db.ProductionInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var tasks = db.ProductionTasks.ToList();
                    var images = db.DispatchImages.ToList();
                    var productionSystems = db.ProductionSystems.ToList();
                    var systems = db.SystemInfoes.ToList();
                    var staffs = db.StaffInfoes.ToList();
                    // Enumerating here runs the deferred query, so the loop must stay inside the
                    // using block while the context is open.
                    foreach (var dispatch in dispatchs)
                    {
                        dispatchInfos.Add(ConverToResDispatchInfo(dispatch, productions, projects,
                        tasks, images, productionSystems, systems, staffs));

                    }
                }
                // The list is already filled, so the caller can use it after the context has been
                // disposed.
                return dispatchInfos;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取状态值小于2的排产单
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ResDispatchInfo> GetDispatchingInfosbySupervisor()
        {
            try
            {
                List<ResDispatchInfo> dispatchInfos = new List<ResDispatchInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Only the status filter is applied here. Unlike the other queries, dispatches
                    // of every Type are returned.
                    var dispatchs = db.DispatchInfoes.Where(d => d.Status < 2);
                    var productions = db.ProductionInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var tasks = db.ProductionTasks.ToList();
                    var images = db.DispatchImages.ToList();
                    var productionSystems = db.ProductionSystems.ToList();
                    var systems = db.SystemInfoes.ToList();
                    var staffs = db.StaffInfoes.ToList();
                    foreach (var dispatch in dispatchs)
                    {
                        dispatchInfos.Add(ConverToResDispatchInfo(dispatch, productions, projects,
                           tasks, images, productionSystems, systems, staffs));
                    }
                }
                return dispatchInfos;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据主管人员工号获取排产单
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ResDispatchInfo> GetDispatchingInfosbySolverId(int staffId)
        {
            try
            {
                List<ResDispatchInfo> dispatchInfos = new List<ResDispatchInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The join keeps dispatches whose production is led by the given charger and
                    // that have Status 0 and Type 0. The production part is used only for
                    // filtering.
                    var dl = from p in db.ProductionInfoes
                             join d in db.DispatchInfoes on p.Id equals d.ProductionId
                             where p.ChargerId == staffId && d.Status == 0 && d.Type == 0
                             select new
                             {
                                 p,
                                 d
                             };                    
                    var productions = db.ProductionInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var tasks = db.ProductionTasks.ToList();
                    var images = db.DispatchImages.ToList();
                    var productionSystems = db.ProductionSystems.ToList();
                    var systems = db.SystemInfoes.ToList();
                    var staffs = db.StaffInfoes.ToList();
                    // The joined query runs against the database when this loop enumerates it.
                    foreach (var item in dl)
                    {
                        dispatchInfos.Add(ConverToResDispatchInfo(item.d, productions, projects,
                           tasks, images, productionSystems, systems, staffs));
                    }
                }
                return dispatchInfos;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 查询排产单分页数据列表
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="productionId"></param>
        /// <param name="taskId"></param>
        /// <param name="staffId"></param>
        /// <param name="status"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<ResDispatchInfo> GetDispatchInfos(int pageIndex, int pageSize, int productionId, int taskId, int staffId, Model.Enum.DispatchStatus status, out int totle)
        {
            try
            {
                List<ResDispatchInfo> dispatchInfos = new List<ResDispatchInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // An out parameter must be assigned before the method returns, so it is set
                    // here before any filtering.
                    totle = 0;
                    var surface = db.DispatchInfoes;
                    var productionSurface = db.ProductionInfoes;
                    // The join exposes the production's ChargerId so that staffId can filter on
                    // the person in charge. Only Type 0 dispatches are included.
                    var dl = from d in surface
                             join p in productionSurface on d.ProductionId equals p.Id                                 
                             where d.Type == 0
                             select new
                             {
                                 ChargerId = p.ChargerId,
                                 d,
                             };
                    // This filter is still applied in SQL because dl remains a query at this
                    // point.
                    if (staffId > 0)
                    {
                        dl = dl.Where(q => q.ChargerId == staffId);
                    }
                    var result = new List<DispatchInfo>();
                    // Enumerating loads every remaining dispatch into memory. The production, task
                    // and status filters below then run in LINQ to Objects.
                    foreach (var item in dl)
                    {
                        result.Add(item.d);
                    }
                    if (productionId > 0)
                    {
                        result = result.Where(d => d.ProductionId == productionId).ToList();
                    }
                    if (taskId > 0)
                    {
                        result = result.Where(d => d.productionTaskId == taskId).ToList();
                    }
                    // FullStatus means no status filter. Any other value keeps only the dispatches
                    // whose stored Status equals that enum's integer value.
                    if (status != Model.Enum.DispatchStatus.FullStatus)
                    {
                        result = result.Where(d => d.Status == (int)status).ToList();
                    }
                    // The total is counted after all filters but before paging, so it gives the
                    // size of the whole result set.
                    totle = result.Count();
                    // Pages start at 1. For example, pageIndex 3 with pageSize 10 skips 20 records
                    // and returns records 21 to 30, sorted by Status in descending order. A
                    // pageIndex of 0 gives a negative skip count, which Skip treats as zero.
                    var trs = result.OrderByDescending(d => d.Status).Skip((pageIndex - 1) * pageSize).Take(pageSize);
                    var productions = db.ProductionInfoes.ToList();
                    var projects = db.ProjectManagements.ToList();
                    var tasks = db.ProductionTasks.ToList();
                    var images = db.DispatchImages.ToList();
                    var productionSystems = db.ProductionSystems.ToList();
                    var systems = db.SystemInfoes.ToList();
                    var staffs = db.StaffInfoes.ToList();
                    // Only the records on the current page are converted. The lookup tables are
                    // still loaded in full.
                    foreach (var dispatch in trs)
                    {
                        dispatchInfos.Add(ConverToResDispatchInfo(dispatch, productions, projects,
                           tasks, images, productionSystems, systems, staffs));
                    }
                }
                return dispatchInfos;
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
