/*
 * Serves paged queries over device outbound orders and maps stock rows into transfer models. The
 * query narrows the outbound table by a minimum status, by excluded statuses and by whichever
 * fields of the caller's sample record are filled. It then counts the matches, loads them, and
 * copies onto each loaded row the status of any extension record in one of two statuses. Each page
 * lists priority rows first, grouped by status, and fills the free slots with the remaining rows
 * in date order, so the paging offsets are computed across both lists. Stock conversion opens its
 * own context for each call to fetch type and device details.
 */
namespace SYLERO.CarManager.ServiceHost.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Transactions;
    using SYLERO.CarManager.ServiceHost.Entity;
    using SYLERO.CarManager.ServiceHost.IService;
    using SYLERO.CarManager.ServiceHost.Model;
    using SYLERO.CarManager.ServiceHost.Model.Enum;

    /// <summary>
    /// Wcf 设备出库服务
    /// </summary>
    public partial class StockService : IStockService
    {
        /// <summary>
        /// 根据状态查询，设备单据出库信息列表
        /// </summary>
        /// <param name="param">查询参数</param>
        /// <param name="startStatus">状态</param>
        /// <param name="totle">总数</param>
        /// <returns>设备出库数据列表</returns>
        public IEnumerable<OutStorageInfo> QueryAllOutStarageByStatus(StorageQueryParam param, StatueType startStatus,string filters, out int totle)
        {
            try
            {
                List<OutStorageInfo> result = new List<OutStorageInfo>();
                totle = 0;
                // The sample record travels in param.Data; when Data is null or not an
                // OutStorageInfo, the method returns an empty list with totle 0 and never opens a
                // context. A null param throws here.
                OutStorageInfo queryModel = param.Data as OutStorageInfo;
                if (queryModel == null)
                {
                    return new List<OutStorageInfo>();
                }
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    var chunks = from s in context.DeviceOutStorages where s.Statue >= (int)startStatus select s;
                    // Each listed status is removed from the result. A null QuerStatyps makes the
                    // foreach throw. Each iteration captures its own status variable, so every
                    // Where filter keeps its own value.
                    foreach (StatueType status in param.QuerStatyps)
                    {
                        chunks = chunks.Where(s => s.Statue != (int)status);
                    }
                    // Each filter below applies only when the sample field is set: ids must be
                    // above 0 and strings non-empty. Filters are combined with AND, and strings
                    // must match exactly.
                    if (queryModel.ApplicatUserId > 0)
                    {
                        chunks = chunks.Where(s => s.ApplicatUserId == queryModel.ApplicatUserId);
                    }
                    if (!string.IsNullOrEmpty(queryModel.FactoryName))
                    {
                        chunks = chunks.Where(s => s.FctoryName == queryModel.FactoryName);
                    }
                    if (!string.IsNullOrEmpty(queryModel.ProjectNo))
                    {
                        chunks = chunks.Where(s => s.ProjectNo == queryModel.ProjectNo);
                    }
                    if (!string.IsNullOrEmpty(queryModel.MoveType))
                    {
                        chunks = chunks.Where(s => s.MoveType == queryModel.MoveType);
                    }
                    if (!string.IsNullOrEmpty(queryModel.No))
                    {
                        chunks = chunks.Where(s => s.No ==queryModel.No);
                    }
                    if (queryModel.ApprovalPersonId > 0)
                    {
                        chunks = chunks.Where(s => s.ApprovalPersonId == queryModel.ApprovalPersonId);
                    }
                    if (!string.IsNullOrEmpty(queryModel.ChargerName))
                    {
                        chunks = chunks.Where(s => s.ChargerName == queryModel.ChargerName);
                    }
                    if (!string.IsNullOrEmpty(queryModel.Contacts))
                    {
                        chunks = chunks.Where(s => s.Contacts == queryModel.Contacts);
                    }
                    if (!string.IsNullOrEmpty(queryModel.ContactsWay))
                    {
                        chunks = chunks.Where(s => s.ContactsWay == queryModel.ContactsWay);
                    }
                    if (!string.IsNullOrEmpty(queryModel.CustomerNo))
                    {
                        chunks = chunks.Where(s => s.CustomerNo == queryModel.CustomerNo);
                    }
                    if (!string.IsNullOrEmpty(queryModel.DeviceVoucher))
                    {
                        chunks = chunks.Where(s => s.DeviceVoucher == queryModel.DeviceVoucher);
                    }
                    if (!string.IsNullOrEmpty(queryModel.OutPersonNo))
                    {
                        chunks = chunks.Where(s => s.OutPersonNo == queryModel.OutPersonNo);
                    }
                    if (!string.IsNullOrEmpty(queryModel.ContractNo))
                    {
                        chunks = chunks.Where(s => s.ContractNo == queryModel.ContractNo);
                    }
                    if (queryModel.ProductionId > 0)
                    {
                        chunks = chunks.Where(s => s.ProductionId == queryModel.ProductionId);
                    }
                    if (!string.IsNullOrEmpty(queryModel.ReceivingAddress))
                    {
                        chunks = chunks.Where(s => s.ReceivingAddress == queryModel.ReceivingAddress);
                    }
                    if (!string.IsNullOrEmpty(queryModel.Remark))
                    {
                        chunks = chunks.Where(s => s.Remark == queryModel.Remark);
                    }
                    if (queryModel.StockPersonId > 0)
                    {
                        chunks = chunks.Where(s => s.StockPersonId == queryModel.StockPersonId);
                    }
                    // The date filter applies only when both bounds are set, and both bounds are
                    // exclusive. A row created exactly at StartDate or EndDate is left out.
                    if (param.StartDate != DateTime.MinValue && param.EndDate != DateTime.MinValue)
                    {
                        chunks = chunks.Where(s => param.StartDate < s.CreatDate && s.CreatDate < param.EndDate);
                    }
                    // A sample status of -1 means no status filter. -3 and -2 filter on the void
                    // flag instead of the status. 4 matches statuses 4, 6 and 7. Any other value
                    // must match exactly.
                    if (queryModel.Statue != -1)
                    {
                        switch (queryModel.Statue)
                        {
                            case -3: chunks = chunks.Where(s => s.IsToTovoid == (int?)ToToVoid.Voided);  break;
                            case -2: chunks = chunks.Where(s => s.IsToTovoid == (int?)ToToVoid.ToToVoid);  break;
                            case 4: chunks = chunks.Where(s => s.Statue >= 4 && s.Statue <= 7 && s.Statue != 5);break;
                            default: chunks = chunks.Where(s => s.Statue == queryModel.Statue); break;
                        }
                    }
                    // The total is a separate count query over the full filtered set, run before
                    // paging. It includes rows of every group.
                    totle = chunks.Count();
                    /**
                     *先取出数据 在做处理 
                     */ 
                    List<DeviceOutStorage>  temp=chunks.ToList();
                    /*根据查询如果是查询曾经出库 在出库展期表中查询出来*/ 
                    foreach(var renew in context.DeviceOutStorageRenews.Where(r=>r.Status==(int?)Extend.Statue||r.Status==(int?)Extend.Agree))
                    {
                        var order = temp.FirstOrDefault(o=>o.Id==renew.OutStorageId);
                        if(order!=null)
                        {
                            order.Extend=renew.Status;
                        }
                    }

                     // The order used here fixes which priority rows fall on each page. It is
                     // newest application first, then status ascending.
                     var priorityRows = from s in temp
                                        where s.Statue == (int?)StatueType.CheckOpinion ||
                                              s.Statue == (int?)StatueType.Cancel ||
                                              s.IsToTovoid == (int?)ToToVoid.ToToVoid ||
                                              s.Extend == (int?)Extend.Agree||
                                              s.Extend == (int?)Extend.Statue||
                                              s.Statue == (int?)StatueType.ToReceiptage
                                        orderby s.ApplicatDate descending, s.Statue ascending
                                        select s;
                     // pageIndex is 1-based. Page n covers priority rows pageSize*(n-1) up to
                     // pageSize*n-1. A past-the-end page yields an empty list.
                     var priorityPage = priorityRows.Skip(param.pageSize * (param.pageIndex - 1)).Take(param.pageSize).ToList();
                    // Whole lookup tables are loaded once into memory and passed to every
                    // conversion call below.
                    List<StaffInfo> staffInfos = context.StaffInfoes.ToList();
                    List<UserInfo> users = context.UserInfoes.ToList();
                    List<CustomerInfo> customers = context.CustomerInfoes.ToList();
                    List<DeviceType> deviceTypes = context.DeviceTypes.ToList();
                    List<PositionOfOutMateria> positions = context.PositionOfOutMaterias.ToList();
                    List<DeviceInfo> deviceInfos = context.DeviceInfoes.ToList();
                    List<DeviceOutStorageRenew> renews = context.DeviceOutStorageRenews.ToList();
                    // The result is built in a fixed group order: status 1 or Extend 2, then
                    // to-be-voided, then status 5, extension or to-receipt. A row that matches
                    // more than one group is added only in the first of them.
                    foreach (DeviceOutStorage row in from s in priorityPage where s.Statue == 1 || s.Extend == (int?)Extend.Agree orderby s.Statue ascending select s)
                    {
                        result.Add(ConverToOutStorageInfo(row, staffInfos, users, customers, deviceTypes, positions, deviceInfos, renews));
                    }
                    foreach (DeviceOutStorage row in priorityPage.Where(s => s.IsToTovoid == (int?)ToToVoid.ToToVoid && s.Statue != 1 && s.Extend != (int?)Extend.Agree))
                    {
                        result.Add(ConverToOutStorageInfo(row, staffInfos, users, customers, deviceTypes, positions, deviceInfos, renews));
                    }
                    // Only this group is re-sorted by date. The first group is sorted by status
                    // alone, and OrderBy is stable, so its rows keep the date order of the
                    // priority page within each status.
                    foreach (DeviceOutStorage row in (from s in priorityPage where (s.Statue == 5 || s.Extend == (int?)Extend.Statue || s.Statue == (int?)StatueType.ToReceiptage) && s.Statue != 1 && s.Extend != (int?)Extend.Agree && s.IsToTovoid != (int?)ToToVoid.ToToVoid orderby s.ApplicatDate descending, s.Statue ascending select s))
                    {
                        result.Add(ConverToOutStorageInfo(row, staffInfos, users, customers, deviceTypes, positions, deviceInfos, renews));
                    }
                    // The tail list fills only the slots the priority rows left free on this page.
                    // Example: pageSize 10 with 3 priority rows gives count 7.
                    int count=param.pageSize-result.Count();
                    // pageSize must be positive, because 0 makes this modulo throw
                    // DivideByZeroException. surplus is the number of priority rows on the last
                    // page that holds any.
                    int surplus = priorityRows.Count() % param.pageSize;//余数
                    // skip is the offset into the tail list, counted from the first page that
                    // holds no priority rows. For example, with pageSize 10 and 23 priority rows,
                    // page 3 has 3 priority rows, so count is 7 and skip = 20 - 20 = 0. The tail
                    // rows 0 to 6 fill that page.
                    int skip = param.pageSize * (param.pageIndex - 1) - (priorityRows.Count() - surplus);
                    // On a page with no priority rows, the surplus slots already used on the
                    // shared page are subtracted. Continuing the example, page 4 gets skip = 30 -
                    // 20 - 3 = 7 and take 10, so the tail resumes at row 7.
                    if (result.Count <= 0)
                    {
                        skip -= surplus;
                    }
                    // Pages that are still fully taken by priority rows give a negative skip.
                    // Clamping it to 0 is harmless because take is 0 there.
                    if (skip <0)
                    {
                        skip = 0;
                    }
                    int take = count;
                    // The tail holds rows that fall in none of the priority groups. It uses the
                    // same newest-first, status-ascending order, applied in memory.
                    List<DeviceOutStorage> tempLast = (temp.Where(s=>s.Statue != 1&& s.Statue != 5 && s.IsToTovoid != (int?)ToToVoid.ToToVoid && s.Extend != (int?)Extend.Statue && s.Extend != (int?)Extend.Agree&&s.Statue!=(int?)StatueType.ToReceiptage)//前排除的情况
                        .ToList().OrderByDescending(s => s.ApplicatDate).ThenBy(s => s.Statue)).Skip(skip).Take(take).ToList();
                    foreach (DeviceOutStorage last in tempLast)
                    {
                        result.Add(ConverToOutStorageInfo(last, staffInfos, users, customers, deviceTypes, positions, deviceInfos, renews));
                    }
                }
                // The page has at most pageSize rows, because take only fills what the priority
                // groups left over.
                return result;
            }
            catch
            {
                // The catch rethrows the same exception with its original stack trace.
                throw;
            }
        }


        /// <summary>
        /// 转换设备库存信息
        /// </summary>
        /// <param name="deviceStock">库存信息</param>
        /// <returns>设备库存信息</returns>
        private StockInfo ConvertToStockInfo(DeviceStock deviceStock)
        {
            // Each call opens its own context and runs two lookups, so converting many stock rows
            // costs two queries per row.
            DeviceType dType = null;
            DeviceInfo deviceInfo = null;
            using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
            {
                // When a lookup finds no row, the type name, unit, description and brand fall back
                // to empty strings.
                dType = context.DeviceTypes.FirstOrDefault(d => d.Id == deviceStock.TypeId);
                deviceInfo = context.DeviceInfoes.FirstOrDefault(d => d.Id == deviceStock.DeviceId);
            }
            // Null counts and ids become 0 instead of throwing on the cast.
            return new StockInfo()
            {
                DeviceId = deviceStock.DeviceId == null ? 0 : (int)deviceStock.DeviceId,
                DeviceCode = deviceStock.DeviceCode,
                DeviceName = deviceStock.DeviceName,
                FactoryName = deviceStock.FactoryName,
                Id = deviceStock.Id,
                InNum = deviceStock.InNum == null ? 0 : (int)deviceStock.InNum,
                InventoryNum = deviceStock.InventoryNum == null ? 0 : (int)deviceStock.InventoryNum,
                ModelName = deviceStock.ModelName,
                Num = deviceStock.Num == null ? 0 : (int)deviceStock.Num,
                OutNum = deviceStock.OutNum == null ? 0 : (int)deviceStock.OutNum,
                TypeId = deviceStock.TypeId == null ? 0 : (int)deviceStock.TypeId,
                TypeName = dType == null ? "" : dType.TypeName,
                Unit = deviceInfo == null ? "" : deviceInfo.Unit,
                Describe = deviceInfo == null ? "" : deviceInfo.Describe,
                Brand = deviceInfo == null ? "" : deviceInfo.Brand
            };
        }
    }
}
