/*
 * Keeps device stock and renewal records in step with the in-storage and out-storage documents.
 * Each public method opens its own entity context and saves before it returns. The stock check
 * recomputes every stock row's Num as inbound material minus outbound material. It counts only
 * documents whose Statue is 4, 6, 7, -2 or -3. Renewal records move through numeric statuses:
 * creation stores 1, and the lookups search for 1 alone or for 1 and 2. Confirming a renewal
 * writes the requested return date onto the linked out-storage document, and the remaining methods
 * set a document's Statue directly or test for a linked in-storage document in status 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {
        /// <summary>
        /// 核对库存和物料数量是否一致，不一致则更改库存
        /// </summary>
        public bool CheckedStock()
        {
            // The catch block rethrows unchanged, so callers see the original exception and stack
            // trace; the other try blocks below follow the same pattern.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Each stock row is corrected in memory, and all corrections go to the
                    // database in the single SaveChanges at the end.
                    foreach (var stock in db.DeviceStocks)
                    {

                        // These queries are rebuilt for each stock row and run only when
                        // enumerated below; the DeviceId filter captures the current stock's
                        // DeviceId.
                        var inMaterias = from inStorage in db.DeviceInStorages
                                         join imMateria in db.InMaterialInfoes on inStorage.Id equals imMateria.InStorageId
                                         select new { Statue = inStorage.Statue, imMateria };
                        // The same Statue set filters inbound and outbound documents, so both
                        // sides of the difference cover the same document states.
                        inMaterias = inMaterias.Where(s => s.Statue == 4
                                                        || s.Statue == 6
                                                        || s.Statue == 7
                                                        || s.Statue == -2
                                                        || s.Statue == -3);
                        inMaterias = inMaterias.Where(s => s.imMateria.DeviceId == stock.DeviceId);

                        var outMaterias = from outStorage in db.DeviceOutStorages
                                          join outMateria in db.OutMaterials on outStorage.Id equals outMateria.OutStorageId
                                          select new { Statue = outStorage.Statue, outMateria };
                        outMaterias = outMaterias.Where(s => s.Statue == 4
                                                        || s.Statue == 6
                                                        || s.Statue == 7
                                                        || s.Statue == -2
                                                        || s.Statue == -3);
                        outMaterias = outMaterias.Where(s => s.outMateria.DeviceId == stock.DeviceId);

                        int inNum = 0;
                        int outNum = 0;
                        foreach (var materia in inMaterias)
                        {
                            // QualifiedNum is used when present, otherwise Num. Example: a row
                            // with Num 10 and no QualifiedNum plus a row with Num 5 and
                            // QualifiedNum 4 give inNum 14.
                            inNum += materia.imMateria.QualifiedNum == null ? (int)materia.imMateria.Num : (int)materia.imMateria.QualifiedNum;
                        }

                        foreach (var materia in outMaterias)
                        {
                            outNum += (int)materia.outMateria.Num;
                        }

                        // Continuing the example, outbound rows totalling 3 give num 11; a stored
                        // Num of 12 is logged and replaced by 11.
                        int num = inNum - outNum;
                        if (stock.Num != num)
                        {
                            LogHelper.WriteLog(LogLevelEnum.Info, string.Format("物料Id{0}的库存由{1}变为{2}", stock.DeviceId, stock.Num, num));
                            stock.Num = num;
                        }
                    }
                    // Returns false when no stock row needed changing, because SaveChanges then
                    // reports zero rows written.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 新增出库返还信息
        /// </summary>
        /// <param name="renewInfo"></param>
        /// <returns></returns>
        public string AddOutStorageRenewInfo(DeviceOutStorageRenewInfo renewInfo)
        {
            try
            {
                using (var entis = new SYLEROCarManagerEntities())
                {
                    var model = this.ConverToDeviceOutStorageRenew(renewInfo);
                    // New records start at status 1, the value GetSubmitOutStorageRenewInfo
                    // searches for.
                    model.Status = 1;
                    entis.DeviceOutStorageRenews.Add(model);
                    // Returns the saved record's Id, or an empty string when SaveChanges wrote no
                    // rows.
                    return entis.SaveChanges() > 0 ? model.Id : "";
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改出库返还信息状态
        /// </summary>
        /// <param name="renewInfo"></param>
        /// <returns></returns>
        public bool ChangeOutStorageRenewInfoStatus(DeviceOutStorageRenewInfo renewInfo)
        {
            try
            {
                using (var entis = new SYLEROCarManagerEntities())
                {
                    // The record is found by renewInfo.Id, and the status enum is stored as its
                    // integer value.
                    var model = entis.DeviceOutStorageRenews.FirstOrDefault(n => n.Id == renewInfo.Id);
                    model.Status = (int)renewInfo.Status;
                    // Only rejection and confirmation fill extra fields; any other status just
                    // stores the new value.
                    switch (renewInfo.Status)
                    {
                        //审批拒绝
                        case StatueType.ApproveNotPass:
                            model.RebackReason = renewInfo.RebackReason;
                            model.ApproveDate = DateTime.Now;
                            model.ApproveStaffId = renewInfo.ApproveStaffId;
                            break;
                        //确认完成
                        case StatueType.SureSuccess:
                            model.SuerRemark = renewInfo.SuerRemark;
                            model.SureDate = DateTime.Now;
                            model.SureStaffId = renewInfo.SureStaffId;
                            // The stored old return date is kept, and the new one is the
                            // requested NewReturnDate that the issue record below receives.
                            model.NewReturnDate = renewInfo.NewReturnDate;
                            // This save writes the confirmed renewal before the out-storage
                            // document is loaded; the final SaveChanges below writes the
                            // out-storage changes.
                            entis.SaveChanges();
                            //更改出库信息
                            var outStorage = entis.DeviceOutStorages.FirstOrDefault(o => o.Id == renewInfo.OutStorageId);
                            if (outStorage != null)
                            {
                                // Any material line on this document with ReturnNum above zero
                                // counts as still awaiting return, and then ApprovalDate is left
                                // as it was.
                                var outMaterial = entis.OutMaterials.FirstOrDefault(m => m.OutStorageId == outStorage.Id && m.ReturnNum > 0);
                                if (outMaterial == null)
                                {
                                    //无待返还物料时更新确认时间
                                    outStorage.ApprovalDate = DateTime.Now;
                                }
                                // The return date moves to the confirmed new date whether or not
                                // materials are still awaiting return.
                                outStorage.RebackDate = renewInfo.NewReturnDate;
                            }

                            break;
                        default:
                            break;
                    }
                    // SaveChanges returns a non-negative row count, so this is true whenever no
                    // exception occurs, even when nothing changed.
                    return entis.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 通过出库Id查找所有续借记录
        /// </summary>
        /// <param name="outStorageId"></param>
        /// <returns></returns>
        public IEnumerable<DeviceOutStorageRenewInfo> GetOutStorageRenewInfosByOutStorageId(int outStorageId)
        {
            try
            {
                using (var entis = new SYLEROCarManagerEntities())
                {
                    List<DeviceOutStorageRenewInfo> list = new List<DeviceOutStorageRenewInfo>();
                    // Conversion runs while the context is still open; when no record matches, the
                    // result is an empty list.
                    foreach (var model in entis.DeviceOutStorageRenews.Where(n => n.OutStorageId == outStorageId))
                    {
                        list.Add(this.ConverToDeviceOutStorageRenewInfo(model));
                    }
                    return list;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 通过出库Id查找审批或申请中的续借记录
        /// </summary>
        /// <param name="outStorageId"></param>
        /// <returns></returns>
        public DeviceOutStorageRenewInfo GetApproveOutStorageRenewInfoByOutStorageId(int outStorageId)
        {
            try
            {
                using (var entis = new SYLEROCarManagerEntities())
                {
                    // Takes the first record in status 1 or 2; when none matches, null is passed
                    // to the converter.
                    var model = entis.DeviceOutStorageRenews.FirstOrDefault(n => n.OutStorageId == outStorageId && (n.Status == 1 || n.Status == 2));
                    return this.ConverToDeviceOutStorageRenewInfo(model);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 通过出库Id查找提交状态的续借信息
        /// </summary>
        /// <param name="outStorageId"></param>
        /// <returns></returns>
        public DeviceOutStorageRenewInfo GetSubmitOutStorageRenewInfo(int outStorageId)
        {
            try
            {
                using (var entis = new SYLEROCarManagerEntities())
                {
                    // Matches only status 1, the value AddOutStorageRenewInfo assigns on creation.
                    var model = entis.DeviceOutStorageRenews.FirstOrDefault(n => n.OutStorageId == outStorageId && n.Status == 1);
                    return this.ConverToDeviceOutStorageRenewInfo(model);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 改变状态（入库单）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ChangedInStoragStatus(InStorageInfo model)
        {
            using (var entis = new SYLEROCarManagerEntities())
            {
                var inStorage = entis.DeviceInStorages.FirstOrDefault(i => i.Id == model.Id);
                // A missing document returns false without saving; otherwise the result is true
                // unless saving throws.
                if (inStorage == null)
                {
                    return false;
                }
                inStorage.Statue = model.Statue;
                return entis.SaveChanges() >= 0;
            }
        }

        /// <summary>
        /// 改变状态（出库单）
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ChangedOutStoragStatus(InStorageInfo model)
        {
            using (var entis = new SYLEROCarManagerEntities())
            {
                // Only Id and Statue are read from the passed InStorageInfo, and they are applied
                // to the out-storage document with that Id.
                var outStorage = entis.DeviceOutStorages.FirstOrDefault(i => i.Id == model.Id);
                if (outStorage == null)
                {
                    return false;
                }
                outStorage.Statue = model.Statue;
                return entis.SaveChanges() >= 0;
            }
        }

        /// <summary>
        /// 检查出库单和入库单的关联
        /// </summary>
        /// <param name="outStorageId"></param>
        /// <returns></returns>
        public bool HaveRelationInStorage(int outStorageId)
        {
            try
            {
                using (var entis = new SYLEROCarManagerEntities())
                {
                    // Matches in-storage documents of Type 1 that point at this out-storage
                    // document and have Statue 1, 2 or 3. Statue 0 or below, and 4 or above, do
                    // not count.
                    var inStorage = entis.DeviceInStorages.FirstOrDefault(s => s.Type == 1 && s.DeviceOutStorageId == outStorageId && s.Statue > 0 && s.Statue < 4);
                    return inStorage != null;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
