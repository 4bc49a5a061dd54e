/*
 * Fills in missing staff Ids on device out-storage and in-storage records by matching each
 * record's stored staff numbers against the staff table, then saves everything with one call. It
 * also loads the in-storage details for a repair. Every Id field is resolved the same way. An
 * unset (null or zero) Id first takes the single non-deleted staff row with that number. If there
 * is none, it takes a deleted staff row with that number, and after that a staff row reached
 * through a user account whose StaffNo equals the number. Each method opens its own context and
 * disposes it before returning.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using SYLERO.CarManager.ServiceHost.Common;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 库存管理服务实现
    /// </summary>
    public partial class StockService : IStockService
    {
        private InvalidService _invalidService = new InvalidService();

        /// <summary>
        /// 设置员工Id
        /// </summary>
        /// <returns></returns>
        public bool SetStaffId()
        {
            try
            {
                // One context tracks every record changed in both loops, so the single SaveChanges
                // at the end persists all the assignments together. If that call fails, none of
                // them are stored.
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Records are changed while this query is being enumerated. The context tracks
                    // each change, and nothing is written until SaveChanges below.
                    foreach (var outStorage in db.DeviceOutStorages.Where(d => d.Id > 0))
                    {
                        // These four queries are only built here. They run when Count or ToList is
                        // called below, and only for Id fields that are still unset. Each one
                        // keeps the non-deleted staff rows whose No equals the matching number on
                        // the record.
                        var applyStaff = db.StaffInfoes.Where(s => s.IsDelete != 1 && s.No == outStorage.ApplicatUserNo);
                        var approvalStaff = db.StaffInfoes.Where(s => s.IsDelete != 1 && s.No == outStorage.ApprovalPersonNo);
                        var outStaff = db.StaffInfoes.Where(s => s.IsDelete != 1 && s.No == outStorage.OutPersonNo);
                        var stockStaff = db.StaffInfoes.Where(s => s.IsDelete != 1 && s.No == outStorage.StockPersonNo);

                        #region 如原人员Id不存在且编号在员工表存在则设置员工Id

                        // Only null or zero counts as unset. Any other existing Id is kept, even
                        // if it no longer matches the stored number.
                        if (outStorage.ApplicatUserId == null || outStorage.ApplicatUserId == 0)
                        {
                            // Exactly one active match is required. A number shared by two active
                            // staff rows gives Count 2 and falls through to the fallbacks, just
                            // like a number with no active row. Count and ToList each send their
                            // own query.
                            if (applyStaff.Count() == 1)
                            {
                                // Safe to index at 0 here because Count just returned 1, although
                                // ToList re-runs the query rather than reusing the count.
                                outStorage.ApplicatUserId = applyStaff.ToList()[0].Id;
                            }
                            else
                            {
                                //反审核、已重新审核申请编号
                                var oldApplyNo = db.StaffInfoes.FirstOrDefault(s => s.IsDelete == 1 && s.No == outStorage.ApplicatUserNo);
                                // Second choice: the first staff row marked deleted (IsDelete ==
                                // 1) that has the same number.
                                if (oldApplyNo != null)
                                {
                                    outStorage.ApplicatUserId = oldApplyNo.Id;
                                }
                                else //替换账号登录工号
                                {
                                    // Last choice: a user account whose StaffNo equals the
                                    // record's number. The staff row is then looked up by that
                                    // StaffNo with no deletion filter. If neither lookup finds a
                                    // row, the Id stays unset, so running this method again
                                    // retries it.
                                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffNo == outStorage.ApplicatUserNo);

                                    if (user != null)
                                    {
                                        var staff = db.StaffInfoes.FirstOrDefault(s => s.No == user.StaffNo);

                                        if (staff != null)
                                        {
                                            outStorage.ApplicatUserId = staff.Id;
                                        }
                                    }
                                }
                            }
                        }

                        // Same three-step resolution as the applicant Id, applied to the approval
                        // person number: single active match, then deleted match, then user
                        // account.
                        if (outStorage.ApprovalPersonId == null || outStorage.ApprovalPersonId == 0)
                        {
                            if (approvalStaff.Count() == 1)
                            {
                                outStorage.ApprovalPersonId = approvalStaff.ToList()[0].Id;
                            }
                            else
                            {
                                //反审核、已重新审核申请编号
                                var oldApprovalNo = db.StaffInfoes.FirstOrDefault(s => s.IsDelete == 1 && s.No == outStorage.ApprovalPersonNo);
                                if (oldApprovalNo != null)
                                {
                                    outStorage.ApprovalPersonId = oldApprovalNo.Id;
                                }
                                else //替换账号登录工号
                                {
                                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffNo == outStorage.ApprovalPersonNo);

                                    if (user != null)
                                    {
                                        var staff = db.StaffInfoes.FirstOrDefault(s => s.No == user.StaffNo);

                                        if (staff != null)
                                        {
                                            outStorage.ApprovalPersonId = staff.Id;
                                        }
                                    }
                                }
                            }
                        }

                        // Same three-step resolution, applied to the out person number.
                        if (outStorage.OutPersonId == null || outStorage.OutPersonId == 0)
                        {
                            if (outStaff.Count() == 1)
                            {
                                outStorage.OutPersonId = outStaff.ToList()[0].Id;
                            }
                            else
                            {
                                //反审核、已重新审核申请编号
                                var oldOutNo = db.StaffInfoes.FirstOrDefault(s => s.IsDelete == 1 && s.No == outStorage.OutPersonNo);
                                if (oldOutNo != null)
                                {
                                    outStorage.OutPersonId = oldOutNo.Id;
                                }
                                else //替换账号登录工号
                                {
                                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffNo == outStorage.OutPersonNo);

                                    if (user != null)
                                    {
                                        var staff = db.StaffInfoes.FirstOrDefault(s => s.No == user.StaffNo);

                                        if (staff != null)
                                        {
                                            outStorage.OutPersonId = staff.Id;
                                        }
                                    }
                                }
                            }
                        }

                        // Same three-step resolution, applied to the stock person number of the
                        // out-storage record.
                        if (outStorage.StockPersonId == null || outStorage.StockPersonId == 0)
                        {
                            if (stockStaff.Count() == 1)
                            {
                                outStorage.StockPersonId = stockStaff.ToList()[0].Id;
                            }
                            else
                            {
                                //反审核、已重新审核申请编号
                                var oldStockNo = db.StaffInfoes.FirstOrDefault(s => s.IsDelete == 1 && s.No == outStorage.StockPersonNo);
                                if (oldStockNo != null)
                                {
                                    outStorage.StockPersonId = oldStockNo.Id;
                                }
                                else //替换账号登录工号
                                {
                                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffNo == outStorage.StockPersonNo);

                                    if (user != null)
                                    {
                                        var staff = db.StaffInfoes.FirstOrDefault(s => s.No == user.StaffNo);

                                        if (staff != null)
                                        {
                                            outStorage.StockPersonId = staff.Id;
                                        }
                                    }
                                }
                            }
                        }

                        #endregion

                    }

                    // In-storage records go through the same resolution for their applicant, stock
                    // person and in person Ids. They have no approval person field, so only three
                    // staff queries are built.
                    foreach (var instorage in db.DeviceInStorages.Where(d => d.Id > 0))
                    {
                        var applyStaff = db.StaffInfoes.Where(s => s.IsDelete != 1 && s.No == instorage.ApplicatUserNo);
                        var stockStaff = db.StaffInfoes.Where(s => s.IsDelete != 1 && s.No == instorage.StockPersonNo);
                        var inStaff = db.StaffInfoes.Where(s => s.IsDelete != 1 && s.No == instorage.InPersonNo);

                        #region 如原人员Id不存在且编号在员工表存在则设置员工Id

                        // Unset applicant Id on an in-storage record: single active match, then
                        // deleted match, then user account, as for out-storage.
                        if (instorage.ApplicatUserId == null || instorage.ApplicatUserId == 0)
                        {
                            if (applyStaff.Count() == 1)
                            {
                                instorage.ApplicatUserId = applyStaff.ToList()[0].Id;
                            }
                            else
                            {
                                //反审核、已重新审核申请编号
                                var oldApplyNo = db.StaffInfoes.FirstOrDefault(s => s.IsDelete == 1 && s.No == instorage.ApplicatUserNo);
                                if (oldApplyNo != null)
                                {
                                    instorage.ApplicatUserId = oldApplyNo.Id;
                                }
                                else //替换账号登录工号
                                {
                                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffNo == instorage.ApplicatUserNo);

                                    if (user != null)
                                    {
                                        var staff = db.StaffInfoes.FirstOrDefault(s => s.No == user.StaffNo);

                                        if (staff != null)
                                        {
                                            instorage.ApplicatUserId = staff.Id;
                                        }
                                    }
                                }
                            }
                        }

                        if (instorage.StockPersonId == null || instorage.StockPersonId == 0)
                        {
                            if (stockStaff.Count() == 1)
                            {
                                instorage.StockPersonId = stockStaff.ToList()[0].Id;
                            }
                            else
                            {
                                //反审核、已重新审核申请编号
                                var oldStockNo = db.StaffInfoes.FirstOrDefault(s => s.No == instorage.StockPersonNo);
                                // Unlike the other fields, the second choice for the in-storage
                                // stock person matches staff by number alone, without the IsDelete
                                // == 1 condition. It can therefore return an active row. For
                                // example, when two active rows share the number, Count is 2 and
                                // this lookup returns the first of those two.
                                if (oldStockNo != null)
                                {
                                    instorage.StockPersonId = oldStockNo.Id;
                                }
                                else //替换账号登录工号
                                {
                                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffNo == instorage.StockPersonNo);

                                    if (user != null)
                                    {
                                        var staff = db.StaffInfoes.FirstOrDefault(s => s.No == user.StaffNo);

                                        if (staff != null)
                                        {
                                            instorage.StockPersonId = staff.Id;
                                        }
                                    }
                                }
                            }
                        }

                        // Same three-step resolution, applied to the in person number.
                        if (instorage.InPersonId == null || instorage.InPersonId == 0)
                        {
                            if (inStaff.Count() == 1)
                            {
                                instorage.InPersonId = inStaff.ToList()[0].Id;
                            }
                            else
                            {
                                //反审核、已重新审核申请编号
                                var oldInNo = db.StaffInfoes.FirstOrDefault(s => s.IsDelete == 1 && s.No == instorage.InPersonNo);
                                if (oldInNo != null)
                                {
                                    instorage.InPersonId = oldInNo.Id;
                                }
                                else //替换账号登录工号
                                {
                                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffNo == instorage.InPersonNo);

                                    if (user != null)
                                    {
                                        var staff = db.StaffInfoes.FirstOrDefault(s => s.No == user.StaffNo);

                                        if (staff != null)
                                        {
                                            instorage.InPersonId = staff.Id;
                                        }
                                    }
                                }
                            }
                        }

                        #endregion
                    }

                    // SaveChanges returns the number of rows written. Any save that completes,
                    // including one with nothing to update, therefore yields true. Failures
                    // surface as exceptions, which are rethrown below.
                    return db.SaveChanges() >= 0;
                }
            }
            catch (Exception)
            {
                // Rethrowing with a bare throw passes the original exception and stack trace to
                // the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// 根据维修id获取入库详细
        /// </summary>
        /// <param name="repairId"></param>
        /// <returns></returns>
        public List<InStorageInfo> GetInStorageInfosByRepairId(int repairId)
        {
            try
            {
                // The list is created before any query runs. A repair with no in-storage records
                // therefore returns an empty list rather than null.
                var rList = new List<InStorageInfo>();

                using (var db = new SYLEROCarManagerEntities())
                {
                    // ToList reads all matching in-storage records into memory before ForEach
                    // starts. The lookup-table queries inside the loop then run after that read
                    // has finished.
                    db.DeviceInStorages.Where(f => f.RepairId == repairId).ToList().ForEach(model =>
                    {
                        // For every record, the complete staff, user, device type, position,
                        // device and production tables are read again. They are passed together
                        // with the record to ConverToInStorageInfo. With n matching records, that
                        // means n reads of each table.
                        rList.Add(ConverToInStorageInfo(model, db.StaffInfoes.ToList(), db.UserInfoes.ToList(),
                            db.DeviceTypes.ToList(), db.PositionOfInMaterialInfoes.ToList(), db.DeviceInfoes.ToList(),db.ProductionInfoes.ToList()));
                    });
                }
                // The list is returned after the context has been disposed. Its items were all
                // converted while the context was still open.
                return rList;
            }
            catch
            {
                // Any exception from the queries or the conversion is rethrown unchanged, so no
                // partial list is returned.
                throw;
            }
        }
    }
}
