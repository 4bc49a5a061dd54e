/*
 * Answers borrow-related queries: paged histories of a device's borrow in-storage and out-storage
 * records, a staff member's borrow orders for one device, and the current list of borrowed devices
 * with keyword search. Each public method opens its own entity context and builds a LINQ query. It
 * sets the ref total with Count before applying Skip/Take, then maps each row to a model object,
 * resolving names from the Session.Instance cached lists or from extra per-row queries.
 * GetBorrowOrderInfosByDeviceId hands each order to ConverToOutStorageInfo, which calls
 * ConverToPositionOfOutMateria for every position row of every material line. Pages are 1-based,
 * so pageIndex 1 skips nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Model;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Holds no fields, so calls share no state apart from the Session.Instance caches read for
    /// staff, customer and device-type names.
    /// </summary>
    public class BorrowService : IBorrowService
    {
        #region 借出
        /// <summary>
        /// 转换出库实体信息
        /// </summary>
        /// <param name="deviceOutstor"></param>
        /// <returns></returns>
        private OutStorageInfo ConverToOutStorageInfo(DeviceOutStorage deviceOutstor)
        {
            // A separate context used for renew records and position rows;
            // deviceOutstor.OutMaterials is enumerated below, and the only shown caller invokes
            // this while its own context is still open.
            var entities = new SYLEROCarManagerEntities();

            // Staff names are resolved by No against the cached Session list, not the database; an
            // unmatched No gives an empty name instead of an error.
            var applicter = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.No == deviceOutstor.ApplicatUserNo);

            var approval = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.No == deviceOutstor.ApprovalPersonNo);

            var op = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.No == deviceOutstor.OutPersonNo);

            var stock = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.No == deviceOutstor.StockPersonNo);
            // The customer is matched by No in the same way, falling back to an empty name.
            var c = Session.Instance.AllCustomerInfos.FirstOrDefault(s => s.No == deviceOutstor.CustomerNo);

            // Takes the first renew record for this order whose status is UNAPPROVAL or
            // APPROVALED; records in other statuses are ignored, so RenewInfoStatue becomes 0 when
            // only such records exist.
            var renewInfo = entities.DeviceOutStorageRenews.FirstOrDefault(n => n.OutStorageId == deviceOutstor.Id && (n.Status == (int)RenewStatus.UNAPPROVAL || n.Status == (int)RenewStatus.APPROVALED));

            // ApplicatDate, ApprovalDate, Conclusion, CreatDate, DateTime, TotalAmount and
            // IsToTovoid are read with .Value, so a null in any of them throws
            // InvalidOperationException. Type, RetrunStatus and IsInput fall back to 0 or false
            // instead. RebackDate maps both null and the 1900-01-01 value to DateTime.MinValue, so
            // a stored 1900-01-01 comes out as MinValue.
            OutStorageInfo ret = new OutStorageInfo
            {
                ApplicatDate = deviceOutstor.ApplicatDate.Value,
                ApplicatUserName = applicter == null ? "" : applicter.Name,
                ApplicatUserNo = deviceOutstor.ApplicatUserNo,

                ApprovalDate = deviceOutstor.ApprovalDate.Value,
                ApprovalPersonName = approval == null ? "" : approval.Name,
                ApprovalPersonNo = deviceOutstor.ApprovalPersonNo,

                ReceivingAddress = deviceOutstor.ReceivingAddress,
                ChargerName = deviceOutstor.ChargerName,
                Conclusion = deviceOutstor.Conclusion.Value,

                CreatDate = deviceOutstor.CreatDate.Value,
                CustomerName = c == null ? "" : c.Name,
                CustomerNo = deviceOutstor.CustomerNo,
                ProductionNo = deviceOutstor.ProductionNo,
                DateTime = deviceOutstor.DateTime.Value,
                FactoryName = deviceOutstor.FctoryName,
                Id = deviceOutstor.Id,
                MoveType = deviceOutstor.MoveType,
                No = deviceOutstor.No,
                DeviceVoucher = deviceOutstor.DeviceVoucher,

                OutPersonNo = deviceOutstor.OutPersonNo,
                ContractNo = deviceOutstor.ContractNo,
                OutPersonName = op == null ? "" : op.Name,

                ProjectName = deviceOutstor.ProjectName,
                ProjectNo = deviceOutstor.ProjectNo,
                Remark = deviceOutstor.Remark,
                Statue = deviceOutstor.Statue,

                StockPersonName = stock == null ? "" : stock.Name,
                StockPersonNo = deviceOutstor.StockPersonNo,

                Contacts = deviceOutstor.Contacts,
                ContactsWay = deviceOutstor.ContactsWay,
                TotalAmount = deviceOutstor.TotalAmount.Value,
                RebackeReason = deviceOutstor.RebackeReason,
                IsToTovoid = deviceOutstor.IsToTovoid.Value,
                Type = deviceOutstor.Type == null ? 0 : deviceOutstor.Type.Value,
                IsInput = deviceOutstor.IsInput != null && deviceOutstor.IsInput != 0,
                RebackDate = deviceOutstor.RebackDate !=null && deviceOutstor.RebackDate.HasValue && deviceOutstor.RebackDate != new DateTime(1900, 1, 1) ? deviceOutstor.RebackDate.Value : DateTime.MinValue,
                RetrunStatus = deviceOutstor.RetrunStatus == null ? 0 : deviceOutstor.RetrunStatus.Value,
                RenewInfoStatue = renewInfo == null ? 0 : renewInfo.Status.Value,
                SystemRemark = deviceOutstor.SystemRemark
            };

            // Each material line of the order is mapped and then given its position records.
            foreach (var item in deviceOutstor.OutMaterials)
            {
                // The type name comes from the cached AllDeviceTypes by TypeId and is empty when
                // no type matches.
                var detail = Session.Instance.AllDeviceTypes.FirstOrDefault(d => d.Id == item.TypeId);

                // Amount, DeviceId, Num, OutStorageId, Price and TypeId must be non-null or .Value
                // throws. CustomerId and ReturnNum default to 0, and CustomerName defaults to an
                // empty string.
                var getInDetail = new OutMaterialInfo
                {
                    Amount = item.Amount.Value,
                    DeviceName = item.DeviceName,
                    DeviceId = item.DeviceId.Value,
                    DeviceNo = item.DeviceNo,
                    Id = item.Id,
                    ModelName = item.ModelName,
                    Num = item.Num.Value,
                    OutStorageId = item.OutStorageId.Value,
                    Price = item.Price.Value,
                    TypeId = item.TypeId.Value,
                    TypeName = detail == null ? "" : detail.TypeName,
                    Unit = item.Unit,
                    Describe = item.Describe,
                    CustomerId = item.CustomerId != null ? item.CustomerId.Value : 0,
                    CustomerName = item.CustomerName == null ? "" : item.CustomerName,
                    ReturnNum = item.ReturnNum != null ? item.ReturnNum.Value : 0
                };

                // Position rows are queried once per material line, and each mapping below opens
                // one more context for its device. An order with 2 lines and 3 positions on each
                // line therefore costs 2 position queries plus 6 device queries.
                foreach (var position in entities.PositionOfOutMaterias.Where(p => p.OutMaterialId == item.Id))
                {
                    // Each converted position is appended to the material's 出库明细 list in the order
                    // the query returns it.
                    getInDetail.出库明细.Add(ConverToPositionOfOutMateria(position));
                }

                ret.OutMaterials.Add(getInDetail);
            }

            return ret;
        }

        /// <summary>
        /// 将关联表实体转换为关联库存实体
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private PositionOfOutMateriaInfo ConverToPositionOfOutMateria(PositionOfOutMateria model)
        {
            // Device details come from a short-lived context of their own; a missing device leaves
            // name, model and number empty.
            DeviceInfo di = null;
            using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
            {
                di = entities.DeviceInfoes.FirstOrDefault(s => s.Id == model.DeviceId);
            }
            // Nullable ints default to 0, while ExtendEx is copied as is, null included.
            PositionOfOutMateriaInfo ret = new PositionOfOutMateriaInfo()
            {
                DeviceId = model.DeviceId == null ? 0 : model.DeviceId.Value,
                Extend = model.Extend == null ? 0 : model.Extend.Value,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                OutMaterialId = model.OutMaterialId == null ? 0 : model.OutMaterialId.Value,
                Num = model.Num == null ? 0 : model.Num.Value,
                PositionOfDeviceStoreId = model.PositionOfDeviceStoreId == null ? 0 : model.PositionOfDeviceStoreId.Value,
                DeviceName = di == null ? "" : di.Name,
                DeviceModel = di == null ? "" : di.Model,
                DeviceNo = di == null ? "" : di.No,
            };
            return ret;
        }

        /// <summary>
        /// 借出设备历史
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="deviceId"></param>
        /// <param name="borrowPersonId"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<DeviceHistory> DeviceInStorageHistory(int pageIndex, int pageSize, int deviceId, int borrowPersonId, ref int totle)
        {
            // The catch rethrows with a bare throw, so exceptions reach the caller unchanged with
            // their stack trace.
            try
            {
                var ret = new List<DeviceHistory>();
                using (var entities = new SYLEROCarManagerEntities())
                {
                    // Joins in-storage headers to their material lines and keeps rows for deviceId
                    // of the Borrow type whose status is from RETURNALL up to below 8, excluding
                    // DISCARD. Each result row is one material line, so an order with two lines
                    // for the device yields two rows.
                    var m = entities.DeviceInStorages.Join(
                        entities.InMaterialInfoes, d => d.Id, i => i.InStorageId,
                        (d, i) => new { i.DeviceId, StorNo = d.No, d.ApplicatUserId, ApplicatTime = d.ApplicatDate, OperTime = d.DateTime, Num = i.QualifiedNum, Status = d.Statue, OrderNo = d.ContractNo, d.Type, borrowPersonId = d.InPersonId }
                    ).Where(h => h.Status >= (int)StorageStatus.RETURNALL && h.Status < 8 && h.Status != (int)StorageStatus.DISCARD && h.DeviceId == deviceId && h.Type == (int)DeviceStorageType.Borrow);

                    // A borrowPersonId of 0 or less means no person filter; a positive value is
                    // compared with the header's InPersonId.
                    if (borrowPersonId > 0)
                    {
                        m = m.Where(d => d.borrowPersonId == borrowPersonId);
                    }

                    // The total is counted after all filters but before paging, so the caller can
                    // compute the page count.
                    totle = m.Count();

                    // Newest operation time comes first. With pageIndex 3 and pageSize 10, it
                    // skips 20 rows and takes 10.
                    var query = m.OrderByDescending(h => h.OperTime).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    foreach (var item in query)
                    {
                        // The applicant name is looked up with one query per row. ApplicatTime,
                        // Num and OperTime must be non-null or .Value throws.
                        var p = entities.StaffInfoes.FirstOrDefault(s => s.Id == item.ApplicatUserId);
                        ret.Add(
                            new DeviceHistory
                            {
                                AplicateTime = item.ApplicatTime.Value,
                                Num = item.Num.Value,
                                OperTime = item.OperTime.Value,
                                PersonName = p == null ? "" : p.Name,
                                StoragerNo = item.StorNo,
                                OrderNo = item.OrderNo
                            });
                    }
                }
                return ret;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取借出订单
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="key"></param>
        /// <param name="staffId"></param>
        /// <param name="deviceId"></param>
        /// <param name="RetrunStatus"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<OutStorageInfo> GetBorrowOrderInfosByDeviceId(int pageIndex, int pageSize, string key, int staffId, int deviceId, int RetrunStatus, ref int totle)
        {
            try
            {
                List<OutStorageInfo> ret = new List<OutStorageInfo>();
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    // Starts from Borrow-type out-storage orders; the ordering here is superseded
                    // by the ordering applied before paging.
                    var query = entities.DeviceOutStorages.OrderByDescending(o => o.ApplicatDate).Where(s => s.Type == (int)DeviceStorageType.Borrow);
                    // A negative RetrunStatus disables this filter. END matches exactly END,
                    // UNRETURN matches only a null status, and any other non-negative value
                    // matches statuses below END or null.
                    if (RetrunStatus >= 0) //归还状态查询
                    {
                        switch ((RetrunStatus))
                        {
                            case (int)ReturnStatus.END:
                                query = query.Where(s => s.RetrunStatus == (int)ReturnStatus.END);
                                break;
                            case (int)ReturnStatus.UNRETURN:
                                query = query.Where(s => s.RetrunStatus == null);
                                break;
                            default:
                                query = query.Where(s => s.RetrunStatus < (int)ReturnStatus.END || s.RetrunStatus == null); //未归还
                                break;
                        }
                    }
                    // The staff member is resolved by Id from the cache. An unknown staffId sets
                    // totle to 0 and returns null, not an empty list, so callers must handle null.
                    var staff = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == staffId);
                    if (staff == null)
                    {
                        totle = 0;
                        return null;
                    }

                    // Restricts orders to those submitted by this staff member, matched by No
                    // rather than Id.
                    query = query.Where(os => os.ApplicatUserNo == staff.No); //查询提交人

                    // Produces one order id per material line that carries deviceId on an order
                    // whose Statue is RETURNALL. An order with two such lines yields its id twice,
                    // so it counts twice in totle and joins twice below.
                    var c = from s in query
                            join m in entities.OutMaterials
                            on s.Id equals m.OutStorageId
                            where m.DeviceId == deviceId && s.Statue == (int)StorageStatus.RETURNALL
                            select s.Id;

                    // Counted before paging, so the total reflects every matching order line.
                    totle = c.Count();

                    // Keeps only the orders whose ids appear in c, wrapping each in an anonymous
                    // object for the ordering below.
                    var orderId = from i in query.OrderByDescending(o => o.ApplicatDate)
                                  join id in c on i.Id equals id
                                  select new { o = i };
                    // All rows share one applicant No, so the first key does not reorder them and
                    // the result is newest application first. For example, pageIndex 2 with
                    // pageSize 15 skips 15 rows.
                    var ids = (orderId).OrderBy(i => i.o.ApplicatUserNo).ThenByDescending(i => i.o.ApplicatDate).Skip((pageIndex - 1) * pageSize).Take(pageSize);

                    foreach (var item in ids)
                    {
                        // Conversion happens inside the using block, so the context is still open
                        // when the order's OutMaterials are enumerated.
                        OutStorageInfo order = this.ConverToOutStorageInfo(item.o);
                        ret.Add(order);
                    }
                }
                return ret;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 借出设备出库历史
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="deviceId"></param>
        /// <param name="borrowPersonId"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<DeviceHistory> DeviceOutStorageHistory(int pageIndex, int pageSize, int deviceId, int borrowPersonId, ref int totle)
        {
            try
            {
                var ret = new List<DeviceHistory>();
                using (var entities = new SYLEROCarManagerEntities())
                {
                    // Mirrors the in-storage history but reads out-storage headers with their
                    // OutMaterials. It also carries the approver and project name, and uses
                    // OutPersonId as the borrower.
                    var m = entities.DeviceOutStorages.Join(
                        entities.OutMaterials, d => d.Id, o => o.OutStorageId,
                        (d, o) => new { o.DeviceId, StorNo = d.No, d.ApplicatUserId, ApplicatTime = d.ApplicatDate, d.ApprovalPersonId, OperTime = d.DateTime, o.Num, Status = d.Statue, d.ProjectName, OrderNo = d.ContractNo, type = d.Type, borrowPersonId = d.OutPersonId }
                    ).Where(h => h.Status >= (int)StorageStatus.RETURNALL && h.Status < 8 && h.Status != (int)StorageStatus.DISCARD && h.DeviceId == deviceId && h.type == (int)DeviceStorageType.Borrow);

                    // A borrowPersonId of 0 or less means no person filter; a positive value is
                    // compared with OutPersonId.
                    if (borrowPersonId > 0)
                    {
                        m = m.Where(d => d.borrowPersonId == borrowPersonId);
                    }

                    // The total is taken before paging, over every matching material line.
                    totle = m.Count();

                    // Sorted by ProjectName descending, not by date, then paged 1-based.
                    var query = m.OrderByDescending(h => h.ProjectName).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    foreach (var item in query)
                    {
                        // Applicant and approver are looked up separately for each row; either one
                        // may be missing and then gets an empty name.
                        var p = entities.StaffInfoes.FirstOrDefault(s => s.Id == item.ApplicatUserId);
                        var p1 = entities.StaffInfoes.FirstOrDefault(s => s.Id == item.ApprovalPersonId);
                        ret.Add(
                            new DeviceHistory
                            {
                                AplicateTime = item.ApplicatTime.Value,
                                ApprovalPersonName = p1 == null ? "" : p1.Name,
                                Num = item.Num.Value,
                                OperTime = item.OperTime.Value,
                                PersonName = p == null ? "" : p.Name,
                                StoragerNo = item.StorNo,
                                ProjectName = item.ProjectName,
                                OrderNo = item.OrderNo
                            });
                    }
                }
                return ret;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据关键字分页查询借还设备信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyWord"></param>
        /// <param name="borrowPersonId"></param>
        /// <param name="isShowHistory"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<BorrowDeviceInfo> GetBorrowDevicesByPage(int pageIndex, int pageSize, string keyWord, int borrowPersonId, bool isShowHistory, ref int totle)
        {
            try
            {
                var ret = new List<BorrowDeviceInfo>();
                using (var entities = new SYLEROCarManagerEntities())
                {
                    // Inner-joins borrow records to device records, dropping borrow rows with no
                    // matching device. The Id > 0 condition keeps every positive-id row and gives
                    // a base query that later filters can chain onto.
                    var query1 = entities.BorrowDevices.Join(
                        entities.DeviceInfoes, b => b.DeviceId, d => d.Id,
                        (b, d) => new { b, d }
                        ).Where(bd => bd.b.Id > 0);

                    // A borrowPersonId of 0 or less lists every borrower.
                    if (borrowPersonId > 0)
                    {
                        query1 = query1.Where(b => b.b.BorrowPersonId == borrowPersonId);
                    }

                    // A null or empty keyword skips the search. Otherwise a row matches if the
                    // keyword is a substring of the device name, model or number, or of the borrow
                    // record's factory name or unit.
                    if (!string.IsNullOrEmpty(keyWord))
                    {
                        query1 = query1.Where(bd => bd.d.Name.Contains(keyWord) || bd.d.Model.Contains(keyWord) || bd.d.No.Contains(keyWord) || bd.b.FactoryName.Contains(keyWord) || bd.b.Unit.Contains(keyWord));
                    }

                    // Without history, only rows with Num above 0 remain, that is, items still
                    // out. With history, zero-count and null-count rows are included as well.
                    if (!isShowHistory)
                    {
                        query1 = query1.Where(bd => bd.b.Num > 0);
                    }

                    // Counted after filtering and before paging.
                    totle = query1.Count();

                    // Grouped by borrower ascending, then by device id descending within each
                    // borrower.
                    var query = query1.OrderBy(bd => bd.b.BorrowPersonId).ThenByDescending(bd => bd.b.DeviceId).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    foreach (var item in query)
                    {
                        // The borrower name comes from the cache, while the device type name needs
                        // one database query per row.
                        var p = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == item.b.BorrowPersonId);
                        var dt = entities.DeviceTypes.FirstOrDefault(t => t.Id == item.d.TypeId);
                        // Null BorrowPersonId, FactoryId and Num map to 0, and a missing device
                        // type maps to an empty name.
                        ret.Add(
                            new BorrowDeviceInfo
                            {
                                BorrowPersonId = item.b.BorrowPersonId == null ? 0 : item.b.BorrowPersonId.Value,
                                BorrowPersonName = p == null ? "" : p.Name,
                                DeviceId = item.d.Id,
                                DeviceModel = item.d.Model,
                                DeviceName = item.d.Name,
                                DeviceNo = item.d.No,
                                FactoryId = item.b.FactoryId == null ? 0 : item.b.FactoryId.Value,
                                FactoryName = item.b.FactoryName,
                                Id = item.b.Id,
                                Num = item.b.Num == null ? 0 : item.b.Num.Value,
                                Unit = item.b.Unit,
                                DeviceType = dt == null ? "" : dt.TypeName
                            });
                    }
                }
                return ret;
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
