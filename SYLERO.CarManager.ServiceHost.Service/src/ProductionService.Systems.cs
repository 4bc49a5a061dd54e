/*
 * Lists, reads and updates production-system rows, opening a new SYLEROCarManagerEntities context
 * for each call. Both list methods convert matching rows to ProductionSystemInfo and narrow the
 * list in memory by each filter field the caller set. They then report the filtered count through
 * totle and return one page, newest Id first. The detail lookup loads many tables whole and hands
 * them to ConverToProductionSystemInfoDetaile. The update methods change one row and return
 * whether SaveChanges wrote anything, and every catch only rethrows.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        ///  获取已归档的系统信息
        /// </summary>
        public IEnumerable<ProductionSystemInfo> GetProductionSystemInfosOfCompleted(int pageIndex,int pageSize,ProductionSystemInfo model,out int totle)
        {
            try
            {
                List<ProductionSystemInfo> list = new List<ProductionSystemInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // The results are discarded. Their only effect is that staff and document
                    // entities are already loaded into this context when
                    // ConverToProductionSystemInfo runs below.
                    context.StaffInfoes.ToList();
                    context.ProductionDocments.ToList();
                    // This condition runs in the database and keeps every system whose status is
                    // at or past the archive state, so it relies on the numeric order of
                    // OperationState.
                    foreach (ProductionSystem item in context.ProductionSystems.Where(p => p.ProductStatus >= (int)OperationState.归档))
                    {
                        list.Add(ConverToProductionSystemInfo(item));
                    }
                    // Filters run on the converted list, and each applies only when set: strings
                    // must be non-empty and numbers above zero. For example, No "" with FactoryId
                    // 3 keeps just the factory-3 items.
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        list = list.FindAll(p => p.No == model.No);
                    }
                    if (model.ProductChargerId>0)
                    {
                        list = list.FindAll(p => p.ProductChargerId == model.ProductChargerId);
                    }
                    if (model.ProductStatus>0)
                    {
                        list = list.FindAll(p => p.ProductStatus == model.ProductStatus);
                    }
                    if (!string.IsNullOrEmpty(model.SystemName))
                    {
                        list = list.FindAll(p => p.SystemName == model.SystemName);
                    }
                    if (!string.IsNullOrEmpty(model.SystemNo))
                    {
                        list = list.FindAll(p => p.SystemNo == model.SystemNo);
                    }
                    if (model.TypeId>0)
                    {
                        list = list.FindAll(p => p.TypeId == model.TypeId);
                    }
                    if (model.DefinePersonId>0)
                    {
                        list = list.FindAll(p => p.DefinePersonId==model.DefinePersonId);
                    }
                    if (model.FactoryId>0)
                    {
                        list = list.FindAll(p => p.FactoryId == model.FactoryId);
                    }
                }
                // The count is taken after filtering but before paging, so the caller can work out
                // the number of pages.
                totle = list.Count();
                // pageIndex is 1-based: pageIndex 2 with pageSize 10 skips 10 and takes the next
                // 10. A pageIndex of 1 or less skips nothing. The query is deferred, but it reads
                // an in-memory list, so it still works after the context is disposed.
                return list.OrderByDescending(p => p.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 获取在装车间任务系统
        /// </summary>
        public IEnumerable<ProductionSystemInfo> GetProductionSystemInfosOfBeingInstall(int pageIndex,int pageSize,ProductionSystemInfo model,out int totle)
        {
            try
            {
                List<ProductionSystemInfo> list = new List<ProductionSystemInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    context.StaffInfoes.ToList();
                    context.ProductionDocments.ToList();
                    // Yields one row per record rather than per system. Records must have a No and
                    // IsUsed other than 是, and the system status must run from 录入车间式样书 inclusive
                    // up to 产品验收 exclusive. A system with three such records appears three times.
                    var tuple = from r in context.ProductionSystemRecodes
                                join s in context.ProductionSystems on r.ProductionSystemId equals s.Id
                                where r.No != null && s.ProductStatus >= (int)OperationState.录入车间式样书 && s.ProductStatus < (int)OperationState.产品验收&&r.IsUsed!=(int)IsUsed.是
                                select new { r, s };
                    foreach (var item in tuple)
                    {
                        var sys = ConverToProductionSystemInfo(item.s);
                        // The record's number and Id replace the system's, so the model.No filter
                        // below matches record numbers in this list.
                        sys.No = item.r.No;
                        sys.RecodId = item.r.Id;
                        list.Add(sys);
                    }
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        list = list.FindAll(p => p.No == model.No);
                    }
                    if (model.ProductChargerId > 0)
                    {
                        list = list.FindAll(p => p.ProductChargerId == model.ProductChargerId);
                    }
                    if (model.ProductStatus > 0)
                    {
                        list = list.FindAll(p => p.ProductStatus == model.ProductStatus);
                    }
                    if (!string.IsNullOrEmpty(model.SystemName))
                    {
                        list = list.FindAll(p => p.SystemName == model.SystemName);
                    }
                    if (!string.IsNullOrEmpty(model.SystemNo))
                    {
                        list = list.FindAll(p => p.SystemNo == model.SystemNo);
                    }
                    if (model.TypeId > 0)
                    {
                        list = list.FindAll(p => p.TypeId == model.TypeId);
                    }
                    if (model.DefinePersonId > 0)
                    {
                        list = list.FindAll(p => p.DefinePersonId == model.DefinePersonId);
                    }
                    if (model.FactoryId > 0)
                    {
                        list = list.FindAll(p => p.FactoryId == model.FactoryId);
                    }

                }
                // The total counts record rows, so one system with several records adds several to
                // it.
                totle = list.Count();
                // Rows from one system share its Id. Because OrderByDescending is stable, they
                // keep the order the join returned them in.
                return list.OrderByDescending(p => p.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据ID查询产品系统生产信息
        /// </summary>
        public ProductionSystemInfo GetProductionSystemInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Every one of these tables is read in full, and the converter builds the
                    // detail view from these in-memory lists rather than from further queries.
                    var staffinfos = context.StaffInfoes.ToList();
                    var docments = context.ProductionDocments.ToList();
                    var teams = context.ProjectTeams.ToList();
                    var recodes = context.ProductionSystemRecodes.ToList();
                    var devices = context.ProductionDevices.ToList();
                    var softwares = context.ProductionSoftWares.ToList();
                    var tasks = context.ProductionTasks.ToList();
                    var systemInfoes = context.SoftWareInfoes.ToList();
                    var systomittypes = context.ProductSystemInerTypes.ToList();
                    var docmentinfos = context.DocmentInfoes.ToList();
                    var deviceinfoes = context.DeviceInfoes.ToList();
                    // This is null when no system has the given Id, and it is passed on to the
                    // converter unchanged.
                    var productionSystem = context.ProductionSystems.FirstOrDefault(s => s.Id == id);
                    return ConverToProductionSystemInfoDetaile(productionSystem, teams, staffinfos, recodes, devices, softwares, docments, tasks, systemInfoes, systomittypes, docmentinfos, deviceinfoes);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改产品系统生产信息
        /// </summary>
        public bool ModifyProductionSystemInfo(ProductionSystemInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // An unknown Id returns false without saving anything.
                    var entity = context.ProductionSystems.FirstOrDefault(s => s.Id == model.Id);
                    if (entity==null)
                    {
                        return false;
                    }
                    // Only the system Id, name and number are copied. Every other field of model
                    // is ignored here, including the status, which has its own method below.
                    entity.SystemId = model.SystemId;
                    entity.SystemName = model.SystemName;
                    entity.SystemNo = model.SystemNo;
                // Returns true only when SaveChanges reports at least one written entry.
                if (context.SaveChanges() > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }
/// <summary>
/// 修改产品系统生产信息
/// </summary>
        public bool ChangProductionSystemInfoStatus(ProductionSystemInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // An unknown Id returns false, just as in ModifyProductionSystemInfo.
                    var entity = context.ProductionSystems.FirstOrDefault(s => s.Id == model.Id);
                    if (entity == null)
                    {
                        return false;
                    }
                    // Only the status is written, stored as the integer value of
                    // model.ProductStatus.
                    entity.ProductStatus = (int)model.ProductStatus;
                    if (context.SaveChanges() > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 判断当前产品是否为归档状态
        /// </summary>
		 public bool IsproductionSystemComplete(int systemId)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                // Only the exact archive status counts, unlike the archived list, which also takes
                // higher states. When no row has this Id, FirstOrDefault gives null, reading
                // ProductStatus throws, and the catch rethrows it.
                return context.ProductionSystems.FirstOrDefault(s => s.Id==systemId).ProductStatus==(int)OperationState.归档;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
