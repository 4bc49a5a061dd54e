/*
 * Manages void orders (TovoidOrder) that cancel device in-storage and out-storage records, working
 * directly on the SYLEROCarManagerEntities context. Each public method opens its own context,
 * makes its changes and commits them with one SaveChanges call, reporting true when at least one
 * row was written. Adding or editing a void order flags the matching storage record, found by No,
 * as having a void pending. ChangeStaues applies the approval: on Through it reverses stock,
 * storage-position, production and borrow quantities, and on Reject it only marks the storage
 * record. The query methods filter and page void orders and map them to InvalidOperationMode,
 * resolving the applicant and approver names.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model.Enum;
namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Holds no fields, so calls share only the database and the in-memory staff list read through
    /// Session.Instance.
    /// </summary>
    public class InvalidService : IInvalidService
    {
        #region 新增未提交作废单
        /// <summary>
        /// The new order and the storage flag are saved together; if a type 0 or type 1 order has
        /// no storage record with the same No, the method returns false before SaveChanges and the
        /// added order is dropped with the context. Other Type values add the order without
        /// flagging anything, and no duplicate check is made here; IsHaveInvalid can be called
        /// first for that.
        /// </summary>
        public bool AddInvalid(TovoidOrder model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    db.TovoidOrders.Add(model);
                    if (model.Type != null)
                    {
                        switch (model.Type)
                        {
                            case 0:
                                // Matches on No alone and takes the first in-storage record with
                                // that number.
                                var instor = db.DeviceInStorages.FirstOrDefault(i => i.No == model.No);
                                if (instor == null) return false;
                                instor.IsToTovoid = 1;
                                break;
                            case 1:
                                var outStor = db.DeviceOutStorages.FirstOrDefault(o => o.No == model.No);
                                if (outStor == null) return false;
                                outStor.IsToTovoid = 1;
                                break;
                        }
                    }
                    // The count includes the inserted order plus the flagged storage row, so a
                    // successful type 0 or type 1 add usually writes 2 rows.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {

                // Rethrown unchanged, so callers get the original exception and stack trace.
                throw;
            }
        }
        #endregion
        #region 查询作废单是否存在对应的入库单或出库单
        /// <summary>
        /// True when any void order has exactly this type and No, whatever its status.
        /// </summary>
        public bool IsHaveInvalid(int type, string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.TovoidOrders.FirstOrDefault(t => t.Type == type && t.No == no) != null;
                }
            }
            catch
            {

                throw;
            }
        }
        #endregion
        #region 编辑未提交的作废单
        /// <summary>
        /// 编辑未提交的作废单
        /// </summary>
        public bool ModifyInvalid(TovoidOrder model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The order is found by the Type and No carried in the model, not by Id, so
                    // this method cannot change Type or No; if nothing matches, vodOrder is null
                    // and the next assignment throws NullReferenceException.
                    var vodOrder = db.TovoidOrders.FirstOrDefault(t => t.Type == model.Type && t.No == model.No);
                    // Copies every editable field from the model, including nulls, so callers must
                    // send the full record rather than only the changed fields.
                    vodOrder.AplicationDate = model.AplicationDate;
                    vodOrder.AplicationNo = model.AplicationNo;
                    vodOrder.AplicationId = model.AplicationId;
                    vodOrder.ApprovalPersonId = model.ApprovalPersonId;
                    vodOrder.ApprovalDate = model.ApprovalDate;
                    vodOrder.ApprovalPersonNo = model.ApprovalPersonNo;
                    vodOrder.Extend = model.Extend;
                    vodOrder.ExtendEx = model.ExtendEx;
                    vodOrder.Reason = model.Reason;
                    vodOrder.RebackeReson = model.RebackeReson;
                    vodOrder.Status = model.Status;
                    // Same flagging as AddInvalid; a missing storage record returns false and
                    // discards the field edits above as well.
                    if (model.Type != null)
                    {
                        switch (model.Type)
                        {
                            case 0:
                                var instor = db.DeviceInStorages.FirstOrDefault(i => i.No == model.No);
                                if (instor == null) return false;
                                instor.IsToTovoid = 1;
                                break;
                            case 1:
                                var outStor = db.DeviceOutStorages.FirstOrDefault(o => o.No == model.No);
                                if (outStor == null) return false;
                                outStor.IsToTovoid = 1;
                                break;
                        }
                    }
                    // If every copied value equals the stored one and the flag is already 1, no
                    // row can be modified and the method returns false even though nothing failed.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {

                throw;
            }
        }

        #endregion
        #region 删除未提交的作废单
        /// <summary>
        /// Deletes by Id only; ids with no stored order are skipped, and the IsToTovoid flag on the
        /// linked storage record is left as it was.
        /// </summary>
        public bool DelteInvalid(List<TovoidOrder> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<TovoidOrder> tvoidOrders = new List<TovoidOrder>();
                    // Runs one database query per item in models.
                    models.ForEach(s =>
                    {
                        var tvoidOrder = db.TovoidOrders.FirstOrDefault(dbs => dbs.Id == s.Id);
                        if (tvoidOrder != null) tvoidOrders.Add(tvoidOrder);
                    });
                    db.TovoidOrders.RemoveRange(tvoidOrders);
                    // Returns false when models is empty or none of its ids exist.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
        /// <summary>
        /// 撤消提交或退回作废单
        /// </summary>
        public bool ChangeStaues(TovoidOrder model)
        {
            // Writes the approval fields onto the stored void order, then, depending on the new
            // status, updates the linked storage record and reverses its effects, all in one
            // SaveChanges.
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var vodOrder = db.TovoidOrders.FirstOrDefault(t => t.Type == model.Type && t.No == model.No);
                    vodOrder.ApprovalDate = model.ApprovalDate;
                    vodOrder.ApprovalPersonNo = model.ApprovalPersonNo;
                    vodOrder.ApprovalPersonId = model.ApprovalPersonId;
                    vodOrder.RebackeReson = model.RebackeReson;
                    vodOrder.Status = model.Status;

                    // Statuses other than Through and Reject only update the void order's own
                    // fields and touch no storage record.
                    switch ((VoidOrderStatus)model.Status)
                    {
                        case VoidOrderStatus.Through:
                            {
                                // Types 0 and 2 both resolve to an in-storage record by No; any
                                // other type leaves storage unchanged.
                                switch (model.Type)
                                {
                                    case 0:
                                    case 2:
                                        var instor = db.DeviceInStorages.FirstOrDefault(i => i.No == model.No);
                                        if (instor == null) return false;
                                        // The storage flag takes its value from VoidOrderStauts
                                        // while the outer switch reads VoidOrderStatus; both names
                                        // are used as they stand.
                                        instor.IsToTovoid = (int)VoidOrderStauts.Through;
                                        instor.Statue = (int)StorageStatus.Invalided;
                                        // Each material line's quantity is subtracted from both
                                        // Num and OutNum of its stock row; for example Num 10 and
                                        // OutNum 10 with a line of 3 become 7 and 7.
                                        foreach (var inmater in instor.InMaterialInfoes)
                                        {
                                            var stor = db.DeviceStocks.FirstOrDefault(s => s.DeviceId == inmater.DeviceId);
                                            // A line with no stock row is skipped, and its
                                            // position entries are left untouched too.
                                            if (stor == null) continue;
                                            stor.Num = stor.Num - inmater.Num;
                                            stor.OutNum = stor.OutNum - inmater.Num;
                                            // Both queries are deferred and run only when the loop
                                            // below enumerates them.
                                            var posstors = db.PositionOfDeviceStores.Where(p => p.DeviceStockId == stor.Id);
                                            var posins = db.PositionOfInMaterialInfoes.Where(p => p.InMaterialInfoId == inmater.Id);
                                            var record = db.InMaterialInfoes.First(m => m.Id == inmater.Id);
                                            //作废单的目的是对货品的存储位置进行恢复
                                            foreach (var ips in posins)
                                            {
                                                // Positions are matched by the Position value, and
                                                // each entry's quantity is taken back out; a
                                                // position holding 5 with an entry of 2 ends at 4
                                                // minus... see example: 5 - 2 = 3. Entries with no
                                                // matching position are skipped.
                                                var posstor = posstors.FirstOrDefault(p => p.Position.Equals(ips.Position));
                                                if (posstor != null)
                                                {
                                                    posstor.Num = posstor.Num - ips.Num;
                                                }
                                            }
                                        }
                                        // Any linked production whose status is above 7 is set
                                        // back to 7; lower statuses stay as they are.
                                        if (instor.ProductionId > 0)
                                        {
                                            var production = db.ProductionInfoes.FirstOrDefault(p => p.Id == instor.ProductionId);
                                            if (production.Status > 7)
                                            {
                                                production.Status = 7;
                                            }
                                        }
                                        // For Type 1 in-storage records the person is looked up by
                                        // InPersonNo in the in-memory staff list, and each line's
                                        // quantity is added back to that person's BorrowDevices
                                        // row for the device; for example a row of 1 with a line
                                        // of 2 becomes 3.
                                        if (instor.Type == 1)
                                        {
                                            foreach (var inmater in instor.InMaterialInfoes)
                                            {
                                                var borrwer = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.No == instor.InPersonNo);
                                                var borrow = db.BorrowDevices.FirstOrDefault(s => s.DeviceId == inmater.DeviceId && s.BorrowPersonId == borrwer.Id);
                                                if (borrow != null)
                                                {
                                                    borrow.Num = borrow.Num + inmater.Num;
                                                }
                                            }
                                        }
                                        break;
                                    case 1:
                                        {
                                            // The out-storage reversal adds each line's quantity
                                            // back to stock Num only, while OutNum is left
                                            // unchanged here.
                                            var outStor = db.DeviceOutStorages.FirstOrDefault(o => o.No == model.No);
                                            if (outStor == null) return false;
                                            outStor.IsToTovoid = (int)VoidOrderStauts.Through;
                                            outStor.Statue = (int)StorageStatus.Invalided;
                                            foreach (var outmater in outStor.OutMaterials)
                                            {
                                                var stor = db.DeviceStocks.FirstOrDefault(s => s.DeviceId == outmater.DeviceId);
                                                if (stor == null) continue;
                                                stor.Num = stor.Num + outmater.Num;
                                                var posstors = db.PositionOfDeviceStores.Where(p => p.DeviceStockId == stor.Id);
                                                var posouts = db.PositionOfOutMaterias.Where(p => p.OutMaterialId == outmater.Id);
                                                //作废单的目的是对货品的存储位置进行恢复
                                                foreach (var outps in posouts)
                                                {
                                                    // Positions are matched by PositionOfDeviceStoreId
                                                    // and limited to the current stock row, so an entry
                                                    // pointing at another stock's position is skipped.
                                                    var outstor = posstors.FirstOrDefault(p => p.Id == outps.PositionOfDeviceStoreId);
                                                    if (outstor != null)
                                                    {
                                                        outstor.Num = outstor.Num + outps.Num;
                                                    }
                                                }
                                            }
                                            // Mirrors the in-storage borrow step with the opposite
                                            // sign: the person is found by OutPersonNo and each
                                            // line's quantity is subtracted from their
                                            // BorrowDevices row.
                                            if (outStor.Type == 1)
                                            {
                                                foreach (var outmater in outStor.OutMaterials)
                                                {
                                                    var borrwer = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.No == outStor.OutPersonNo);
                                                    var borrow = db.BorrowDevices.FirstOrDefault(s => s.DeviceId == outmater.DeviceId && s.BorrowPersonId == borrwer.Id);
                                                    if (borrow != null)
                                                    {
                                                        borrow.Num = borrow.Num - outmater.Num;
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                }
                            }
                            break;
                        // A rejection only marks the storage record; stock, positions and borrow
                        // counts stay as they are.
                        case VoidOrderStatus.Reject:
                            switch (model.Type)
                            {
                                case 0:
                                case 2:
                                    var instor = db.DeviceInStorages.FirstOrDefault(i => i.No == model.No);
                                    if (instor == null) return false;
                                    instor.IsToTovoid = (int)VoidOrderStauts.Reject;
                                    break;
                                case 1:
                                    var outStor = db.DeviceOutStorages.FirstOrDefault(o => o.No == model.No);
                                    if (outStor == null) return false;
                                    outStor.IsToTovoid = (int)VoidOrderStauts.Reject;
                                    break;
                            }
                            break;
                    }
                    // The void order update and every reversal are committed together; any early
                    // return false above discards all of them.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Each filter is skipped at its sentinel value: DateTime.MinValue for dates, 0 or less for
        /// ids, null or empty for No and -1 for Status and Type. Dates must match exactly, time of
        /// day included.
        /// </summary>
        public List<InvalidOperationMode> QueryInvalids(int pageIndex, int pageSize, InvalidOperationMode model, out int totle)
        {
            try
            {
                List<InvalidOperationMode> results = new List<InvalidOperationMode>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Id > 0 serves as the starting query that the optional filters are chained
                    // onto.
                    var adts = db.TovoidOrders.Where(t => t.Id > 0);
                    if (model.AplicationDate != DateTime.MinValue)
                    {
                        adts = adts.Where(t => t.AplicationDate == model.AplicationDate);
                    }
                    if (model.AplicationId > 0)
                    {
                        adts = adts.Where(t => t.AplicationId == model.AplicationId);
                    }
                    if (model.ApprovalDate != DateTime.MinValue)
                    {
                        adts = adts.Where(t => t.ApprovalDate == model.ApprovalDate);
                    }
                    if (model.ApprovalPersonId > 0)
                    {
                        adts = adts.Where(t => t.ApprovalPersonId == model.ApprovalPersonId);
                    }
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        adts = adts.Where(t => t.No == model.No);
                    }
                    if ((int)model.Status != -1)
                    {
                        adts = adts.Where(t => t.Status == (int)model.Status);
                    }
                    if (model.Type != -1)
                    {
                        adts = adts.Where(t => t.Type == model.Type);
                    }

                    // totle counts all matching orders before paging, so callers can work out the
                    // number of pages.
                    totle = adts.Count();
                    var staffInfos = db.StaffInfoes.ToList();
                    // pageIndex starts at 1: pageIndex 3 with pageSize 20 skips 40 rows and takes
                    // up to 20, newest Id first. The user list is loaded again for each row in the
                    // page.
                    adts.OrderByDescending(t => t.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(t => results.Add(ConverToInvalidOperationMode(t, staffInfos, db.UserInfoes.ToList())));
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// A positive id is looked up in the staff list; otherwise the number is matched against
        /// UserInfo.StaffNo and its PersonName is wrapped in a temporary StaffInfo. A name that
        /// cannot be resolved becomes an empty string.
        /// </summary>
        private InvalidOperationMode ConverToInvalidOperationMode(TovoidOrder model, List<StaffInfo> staffInfos, List<UserInfo> userInfos)
        {
            StaffInfo aplicationStaff = null;
            if (model.AplicationId > 0)
            {
                aplicationStaff = staffInfos.FirstOrDefault(s => s.Id == model.AplicationId);
            }
            else if (model.AplicationNo != null)
            {
                var aplicationUser = userInfos.FirstOrDefault(u => u.StaffNo == model.AplicationNo);
                if (aplicationUser != null)
                {
                    aplicationStaff = new StaffInfo { Name = aplicationUser.PersonName };
                }
            }
            StaffInfo approvalStaff = null;
            if (model.ApprovalPersonId > 0)
            {
                approvalStaff = staffInfos.FirstOrDefault(s => s.Id == model.ApprovalPersonId);
            }
            else if (model.ApprovalPersonNo != null)
            {
                var approvalPerson = userInfos.FirstOrDefault(u => u.StaffNo == model.ApprovalPersonNo);
                if (approvalPerson != null)
                {
                    approvalStaff = new StaffInfo { Name = approvalPerson.PersonName };
                }
            }
            // AplicationDate, ApprovalDate, Status and Type must be non-null, otherwise the casts
            // and Value reads throw InvalidOperationException; the null ids map to 0.
            return new InvalidOperationMode
            {
                AplicationDate = (DateTime)model.AplicationDate,
                AplicationName = aplicationStaff == null ? "" : aplicationStaff.Name,
                AplicationNo = model.AplicationNo,
                AplicationId = model.AplicationId != null ? model.AplicationId.Value : 0,
                ApprovalDate = (DateTime)model.ApprovalDate,
                ApprovalPersonName = approvalStaff == null ? "" : approvalStaff.Name,
                ApprovalPersonId = model.ApprovalPersonId != null ? model.ApprovalPersonId.Value : 0,
                ApprovalPersonNo = model.ApprovalPersonNo,
                Id = model.Id,
                No = model.No,
                Reason = model.Reason,
                RebackeReson = model.RebackeReson,
                Status = (VoidOrderStatus)model.Status.Value,
                Type = model.Type.Value
            };
        }
        /// <summary>
        /// 根据作废单Id查询作废单信息
        /// </summary>
        public InvalidOperationMode GetInvalidOperationMode(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Returns null when no order has this id; otherwise all staff and users are
                    // loaded to resolve the two names of this single order.
                    var model = db.TovoidOrders.FirstOrDefault(t => t.Id == id);
                    var staffInfos = db.StaffInfoes.ToList();
                    return model == null ? null : ConverToInvalidOperationMode(model, staffInfos, db.UserInfoes.ToList());
                }
            }
            catch
            {

                throw;
            }
        }
        /// <summary>
        /// 根据作废单类型与单据编号查询作废单实例
        /// </summary>
        public InvalidOperationMode GetInvalidOperationMode(int type, string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // With duplicate type and No pairs, the first order the database returns is
                    // used.
                    var model = db.TovoidOrders.FirstOrDefault(t => t.Type == type && t.No == no);
                    var staffInfos = db.StaffInfoes.ToList();
                    return model == null ? null : ConverToInvalidOperationMode(model, staffInfos, db.UserInfoes.ToList());
                }
            }
            catch
            {

                throw;
            }
        }
    }
}
