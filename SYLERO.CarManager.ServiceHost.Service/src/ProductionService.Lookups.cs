/*
 * Reads production tasks and their related platforms, software, systems, interface types and
 * history versions through Entity Framework, and turns them into service model objects. Each
 * public method opens its own SYLEROCarManagerEntities context and runs its queries inside it.
 * Most methods also load whole lookup tables, such as staff, documents, devices and software, and
 * hand them to the ConverTo helpers, so related rows are matched in memory instead of with a query
 * per row. Results are built in memory before the using block disposes the context. Each catch
 * block only rethrows, so exceptions reach the caller unchanged with their original stack trace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Data.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 生产任务服务类
    /// </summary>
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// 根据Id获取生产任务
        /// </summary>
        /// <param name="id">生产任务Id</param>
        /// <returns></returns>
        public Production GetProductionById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Looks up the task by primary key. An unknown id yields a new, empty
                    // Production rather than null, so callers cannot detect a miss by a null
                    // check.
                    var model = context.ProductionInfoes.FirstOrDefault(p => p.Id == id);
                    if (model == null)
                    {
                        return new Production();
                    }
                    // Whole tables are loaded once into lists so the conversion helpers can join
                    // against them in memory. The cost grows with table size, not with the size of
                    // this one task.
                    var projectTeamStaffs = context.ProjectTeams.ToList();
                    var staffs = context.StaffInfoes.ToList();
                    // Only systems whose IsDelete is null or 0 count as live. The filter over the
                    // navigation property runs only when the loop below enumerates it, so that
                    // loop needs the context still open.
                    var productionSystems = model.ProductionSystems.Where(s => s.IsDelete == null || s.IsDelete == 0);
                    var productionSystemRecode = context.ProductionSystemRecodes.ToList();
                    var productionDevices=context.ProductionDevices.ToList();
                    var productionSoftWares=context.ProductionSoftWares.ToList();
                    var productionDocments=context.ProductionDocments.ToList();
                    var productionTasks=context.ProductionTasks.ToList();
                    var softWareInfos=context.SoftWareInfoes.ToList();
                    var productInerTypes=context.ProductSystemInerTypes.ToList();
                    var docmentInfoes = context.DocmentInfoes.ToList();
                    var deviceInfoes = context.DeviceInfoes.ToList();
                    // ConverToProduction fills the header fields from the preloaded lists.
                    // Platform and system data are then added onto the same object.
                    var production = ConverToProduction(model, staffs, context.CustomerInfoes.ToList(), context.ProjectManagements.ToList(), docmentInfoes, context.ProductionDocments.ToList(), context.HistoryProductions.ToList());
                    // PlatformCarInfo holds a single value. When several live platforms exist,
                    // each iteration overwrites it and the last one enumerated is kept.
                    foreach (var item in model.ProductionPlatforms.Where(p => p.IsDelete == null || p.IsDelete == 0))
                    {
                        production.PlatformCarInfo = ConverToProductionPlatformInfo(item);
                    }
                    foreach (var systemItem in productionSystems)
                    {
                        // Each live system becomes a detailed entry built by
                        // ConverToProductionSystemInfoDetaile from the lists loaded above, so this
                        // loop issues no per-system lookup queries of its own.
                        production.ProductionSystemInfos.Add(ConverToProductionSystemInfoDetaile(systemItem,projectTeamStaffs,staffs,
                            productionSystemRecode,productionDevices,productionSoftWares,productionDocments,productionTasks,
                            softWareInfos,productInerTypes,docmentInfoes,deviceInfoes));
                    }
                    return production;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据生产任务Id获取生产任务平台信息
        /// </summary>
        /// <param name="productionId">生产任务Id</param>
        /// <returns>生产任务平台信息集合</returns>
        public IEnumerable<ProductionPlatformInfo> GetProductionPlatformInfosByProductionId(int productionId)
        {
            try
            {
                List<ProductionPlatformInfo> models = new List<ProductionPlatformInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Every platform row with this production id is returned, with no IsDelete
                    // filter. The list is complete before the context is disposed.
                    foreach (var item in context.ProductionPlatforms.Where(p => p.ProductionId == productionId))
                    {
                        models.Add(ConverToProductionPlatformInfo(item));
                    }
                    return models;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据生产任务Id获取生产任务软件信息
        /// </summary>
        /// <param name="productionId">生产任务Id</param>
        /// <returns>生产任务软件信息集合</returns>
        public IEnumerable<ProductionSoftWareInfo> GetProductionSoftWareInfosByProductionId(int productionId)
        {
            try
            {
                List<ProductionSoftWareInfo> models = new List<ProductionSoftWareInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Rows are selected by their InerTypeId column, which is compared with the
                    // argument. The software table is loaded once so
                    // ConverToProductionSoftWareInfo can match each row against it.
                    var productionPalatforms = context.ProductionSoftWares.Where(p => p.InerTypeId == productionId);
                    var softs=context.SoftWareInfoes.ToList();
                    foreach (var item in productionPalatforms)
                    {
                        models.Add(ConverToProductionSoftWareInfo(item,softs));
                    }
                    return models;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据生产任务Id获取生产任务系统信息
        /// </summary>
        /// <param name="productionId">生产任务Id</param>
        /// <returns>生产任务系统信息集合</returns>
        public IEnumerable<ProductionSystemInfo> GetProductionSystemInfosByProductionId(int productionId)
        {
            try
            {
                List<ProductionSystemInfo> models = new List<ProductionSystemInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // All system rows for the production, including any marked deleted, are mapped
                    // by ConverToOnlyProductionSystemInfo without the preloaded detail lists.
                    foreach (var item in context.ProductionSystems.Where(p => p.ProductionId == productionId))
                    {
                        models.Add(ConverToOnlyProductionSystemInfo(item));
                    }
                    return models;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 根据系统Id获取生产任务接口类型
        /// </summary>
        /// <param name="systemId">生产任务系统Id</param>
        /// <returns>生产任务接口类型集合</returns>
        public IEnumerable<ProductionSystemInerTypeInfo> GetProductSystemInerType(int systemId)
        {
            try
            {
                List<ProductionSystemInerTypeInfo> models = new List<ProductionSystemInerTypeInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                  // The interface types for one system are materialised first. The lookup tables
                  // below are loaded once and shared by every conversion, so the number of queries
                  // stays fixed however many types the system has.
                  var productSystemInerTypes= context.ProductSystemInerTypes.Where(t => t.ProductSystemId == systemId).ToList();
                    var productionDevices = context.ProductionDevices.ToList();
                    var productionSoftWares = context.ProductionSoftWares.ToList();
                    var productionDocments = context.ProductionDocments.ToList();
                    var productionTasks = context.ProductionTasks.ToList();
                    var softWareInfos = context.SoftWareInfoes.ToList();
                    var docmentInfoes = context.DocmentInfoes.ToList();
                    var deviceInfoes = context.DeviceInfoes.ToList();
                    var staffs = context.StaffInfoes.ToList();
                    foreach (var item in productSystemInerTypes)
                    {
                        models.Add(ConverToProductionSystemInerTypeInfo(item, productionDevices, productionSoftWares, productionDocments, productionTasks, softWareInfos, docmentInfoes, deviceInfoes, staffs));
                    }
                    return models;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 获取当前项目下的生产任务列表
        /// </summary>
        /// <param name="projectId">项目Id</param>
        /// <returns>生产任务集合</returns>
        public IEnumerable<Production> GetProductionsByProjectId(int projectId)
        {
            try
            {
                List<Production> models = new List<Production>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // IsDelete != 1 excludes deleted tasks. Each remaining task is converted with
                    // the same kind of preloaded lookups as in GetProductionById, but without
                    // platform or system detail.
                    var entitys = context.ProductionInfoes.Where(t => t.ProjectId == projectId && t.IsDelete != 1).ToList();
                    var staffs = context.StaffInfoes.ToList();
                    var customers = context.CustomerInfoes.ToList();
                    var projectManagements = context.ProjectManagements.ToList();
                    var docmentInfoes = context.DocmentInfoes.ToList();
                    var productionDocments = context.ProductionDocments.ToList();
                    var historyProductions=context.HistoryProductions.ToList();
                    foreach (var item in entitys)
                    {
                        models.Add(ConverToProduction(item, staffs, customers, projectManagements, docmentInfoes, productionDocments,historyProductions));
                    }
                }
                // The list is fully built inside the using block, so it stays usable after the
                // context is disposed.
                return models;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取生产任务历史版本列表
        /// </summary>
        /// <param name="pageIndex">索引页</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="model">生产任务对象,属性Id不能为空</param>
        /// <param name="totle">输出参数，统计符合条件的总条数</param>
        /// <returns>生产任务历史版本集合</returns>
        public IEnumerable<Production> GetHistoryProductionsByPage(int pageIndex, int pageSize, Production model, out int totle)
        {
            try
            {
                List<Production> models = new List<Production>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // The model argument must not be null, and only its Id is read. All history
                    // rows for that production are loaded, and totle is their full count before
                    // paging.
                    var entitys = context.HistoryProductions.Where(t =>t.ProductionId == model.Id).ToList();
                    totle = entitys.Count();
                    foreach (var item in entitys)
                    {
                        // Two staff queries run for each history row, so the query count grows
                        // with the history length. A missing staff row gives an empty name.
                        var approvaler = context.StaffInfoes.FirstOrDefault(s => s.Id == item.ApprovalPersonId);
                        var chargeler = context.StaffInfoes.FirstOrDefault(s => s.Id == item.ChargerId);
                        // ApprovalPersonId, ApprovalDate and ChargerId are read with .Value, so a
                        // history row with any of them null throws InvalidOperationException. A
                        // null Status maps to enum value 0, and a null ModifyContent maps to an
                        // empty string. Id is the history row's own Id.
                        models.Add(new Production() { 
                            Id=item.Id,
                            No=item.No,
                            Name=item.Name,
                            ApprovalPersonId=item.ApprovalPersonId.Value,
                            ApprovalPersonName=approvaler==null?"":approvaler.Name,
                            ApprovalDate=item.ApprovalDate.Value,
                            RebackReason=item.RebackReason,
                            ModifyContent=item.ModifyContent==null?"":item.ModifyContent,
                            ChargerId=item.ChargerId.Value,
                            ChargerName=chargeler==null?"":chargeler.Name,
                            Status=(ProjectStatusEnum)(item.Status==null?0:item.Status.Value)
                        });
                    }
                    // Paging happens in memory with no sort applied. pageIndex is 1-based:
                    // pageIndex 3 with pageSize 10 skips 20 rows and takes up to 10, while
                    // pageIndex 1 skips none.
                    return models.Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 按分页和查询条件获取登陆者关联的生产任务信息
        /// </summary>
        /// <param name="pageIndex">索引页</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="keyWord">生产任务搜索关键字</param>
        /// <param name="staffId">搜索条件</param>
        /// <param name="totle">输出参数，统计符合条件的总条数</param>
        /// <returns>生产任务集合</returns>
        public IEnumerable<Production> GetproductionsByManager(int pageIndex, int pageSize, int staffId, string keyWord, out int totle)
        {
            try
            {
                List<Production> models = new List<Production>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // The query stays an IQueryable, so the filters below are combined into one
                    // SQL statement. The conditions Id > 0 and IsDelete != 1 are always applied.
                    var productionPlatforms = context.ProductionInfoes.Where(p => p.Id > 0 && p.IsDelete != 1);
                  
                    // A staffId of 0 means no charger filter. Any other value keeps only the tasks
                    // whose ChargerId equals it.
                    if (staffId != 0)
                    {
                        productionPlatforms = productionPlatforms.Where(t => t.ChargerId == staffId);
                    }
                    if (!string.IsNullOrEmpty(keyWord))
                    {
                        // The keyword may match anywhere within Name or No.
                        productionPlatforms = productionPlatforms.Where(p => p.Name.Contains(keyWord) || p.No.Contains(keyWord));
                    }
                    // totle is counted after filtering but before paging, so it reports all
                    // matching tasks, not just the size of one page.
                    totle = productionPlatforms.Count();
                    // Tasks are sorted by Status ascending, then newest ApplicatDate first. Entity
                    // Framework needs this ordering before Skip can be applied. With pageIndex 2
                    // and pageSize 15, rows 16 to 30 of that order are returned.
                    productionPlatforms = productionPlatforms.OrderBy(p => p.Status).ThenByDescending(p => p.ApplicatDate).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    var staffs = context.StaffInfoes.ToList();
                    var customers = context.CustomerInfoes.ToList();
                    var projectManagements = context.ProjectManagements.ToList();
                    var docmentInfoes = context.DocmentInfoes.ToList();
                    var productionDocments = context.ProductionDocments.ToList();
                    var historyProductions = context.HistoryProductions.ToList();
                    // Enumerating here runs the paged query. Inside the loop, further queries run
                    // per task for its systems and per system for its details.
                    foreach (var item in productionPlatforms)
                    {
                        var _Production = ConverToProduction(item, staffs, customers, projectManagements, docmentInfoes, productionDocments, historyProductions);
                        foreach (var model in item.ProductionSystems)
                        {
                            // This C# comparison treats a null IsDelete as not deleted, so only
                            // systems marked 1 are skipped.
                            if (model.IsDelete != 1)
                            {
                                // Each live system costs one SystemInfoes query. If that row is
                                // missing, the summary gets an empty name, a null Model and No,
                                // and Id 0.
                                var system = context.SystemInfoes.FirstOrDefault(s => s.Id == model.SystemId);
                                var systemInfo = new ReSystemInfo() { Name = system == null ? "" : system.Name, Model = system == null ? null : system.Model, No = system == null ? null : system.No, Id = system == null ? 0 : system.Id };
                                // Only Id and a short system summary are set, a lighter entry than
                                // the detailed one GetProductionById builds.
                                _Production.ProductionSystemInfos.Add(new ProductionSystemInfo() { Id = model.Id, SystemInfo = systemInfo });
                            }
                        }
                        models.Add(_Production);
                    }
                }
                return models;
            }
            catch
            {
                throw;
            }
        }
    }
}
