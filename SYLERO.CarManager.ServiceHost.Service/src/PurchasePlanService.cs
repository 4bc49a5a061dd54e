/*
 * Keeps purchase plans and their device lines in the database and converts them between the Entity
 * row types and the Model info types. It also serves creation, status changes, deletion, paged and
 * filtered queries, and upkeep of the table of device status rows. Each public method opens its
 * own SYLEROCarManagerEntities context, and the private converters open another context just for
 * lookups of staff, projects and status rows. Missing dates are stored as 1900-01-01 but reach
 * callers as DateTime.MinValue, and the converters translate between the two. Queries first narrow
 * plans by the caller's staff id and position or right, then apply filters, count, order and page.
 * Multi-row writes run inside a TransactionScope that is completed only after every SaveChanges
 * has run.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using System;
using SYLERO.CarManager.ServiceHost.Model;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Common.Extension;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Service behind IPurchasePlanService; it holds no fields, so every call works only on the
    /// context it opens itself.
    /// </summary>
    public class PurchasePlanService : IService.IPurchasePlanService
    {
        /// <summary>
        /// Builds a PurchasePlanInfo from a stored plan. Applicant and approver names come from
        /// StaffInfoes and fall back to "" when no staff row matches. A null or 1900-01-01 date
        /// becomes DateTime.MinValue, a null id becomes 0, and a null Status becomes -1 before the
        /// cast to StatueType. The device list is left for the caller to fill.
        /// </summary>
        private PurchasePlanInfo ConverToPurchasePlanInfo(Entity.PurchasePlan model)
        {
            // Separate context used only for the two name lookups below, so callers can pass in
            // entities tracked by their own context.
            var db = new SYLEROCarManagerEntities();
            var application = db.StaffInfoes.FirstOrDefault(s => s.Id == model.ApplicationId);
            var approve = db.StaffInfoes.FirstOrDefault(s => s.Id == model.ApproveId);
            return new PurchasePlanInfo()
            {
                ApplicationDate = (model.ApplicationDate != new DateTime(1900, 1, 1) && model.ApplicationDate.HasValue) ? model.ApplicationDate.Value : DateTime.MinValue,
                ApplicationId = model.ApplicationId.HasValue ? model.ApplicationId.Value : 0,
                ApplicationName = application == null ? "" : application.Name,
                ApproveDate = (model.ApproveDate != new DateTime(1900, 1, 1) && model.ApproveDate.HasValue) ? model.ApproveDate.Value : DateTime.MinValue,
                ApproveId = model.ApproveId.HasValue ? model.ApproveId.Value : 0,
                ApproveName = approve == null ? "" : approve.Name,
                CreatDate = (model.CreatDate != new DateTime(1900, 1, 1) && model.CreatDate.HasValue) ? model.CreatDate.Value : DateTime.MinValue,
                Department = model.Department,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                Status = (StatueType)(model.Status.HasValue ? model.Status.Value : -1),
                RebackeResion = model.RebackeResion
            };
        }

        /// <summary>
        /// Reverse of ConverToPurchasePlanInfo for the plan header only. Any date on or before
        /// 1970-01-01 is stored as 1900-01-01, so DateTime.MinValue from a freshly read info
        /// returns to the same sentinel. RebackeResion and the device list are not carried over.
        /// </summary>
        private Entity.PurchasePlan ConverToPurchasePlan(PurchasePlanInfo model)
        {
            var db = new SYLEROCarManagerEntities();
            var application = db.StaffInfoes.FirstOrDefault(s => s.Id == model.ApplicationId);
            var approve = db.StaffInfoes.FirstOrDefault(s => s.Id == model.ApproveId);
            // Threshold for the date sentinel: for example CreatDate = DateTime.MinValue compares
            // as before it and is written as 1900-01-01.
            DateTime minDt = new DateTime(1970, 1, 1);
            return new Entity.PurchasePlan()
            {
                ApplicationDate = DateTime.Compare(model.ApplicationDate, minDt) <= 0 ? new DateTime(1900, 1, 1) : model.ApplicationDate,
                ApplicationId = model.ApplicationId,
                ApproveDate = DateTime.Compare(model.ApproveDate, minDt) <= 0 ? new DateTime(1900, 1, 1) : model.ApproveDate,
                ApproveId = model.ApproveId,
                CreatDate = DateTime.Compare(model.CreatDate, minDt) <= 0 ? new DateTime(1900, 1, 1) : model.CreatDate,
                Department = model.Department,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                Status = (int)model.Status
            };
        }

        /// <summary>
        /// Builds a device line info from a stored line plus its owning plan, which supplies
        /// PurchasePlanStatus. Project number and name come from ProjectManagements, with "" when
        /// no project matches. Null numbers become 0 or 0.00m. A null or 1900-01-01 DateOfArrival
        /// becomes DateTime.MinValue. A RealArrivalDate that is null or before 1970-01-01 is
        /// replaced with the current time.
        /// </summary>
        private PurchasePlanDeviceInfo ConverToPurchasePlanDeviceInfo(Entity.PurchasePlanDevice model, Entity.PurchasePlan plan)
        {
            var db = new SYLEROCarManagerEntities();
            var project = db.ProjectManagements.FirstOrDefault(p => p.Id == model.ProjectId);
            var application = db.StaffInfoes.FirstOrDefault(a => a.Id == model.ApplictionId);
            // Status row chosen by the line's DeviceStatus id. IsDelete is not checked here, so a
            // soft-deleted status still shows on lines that point to it.
            var status = db.PurchasePlanDeviceStatus.FirstOrDefault(s => s.Id == model.DeviceStatus);
            return new PurchasePlanDeviceInfo()
            {
                ApplictionId = model.ApplictionId.HasValue ? model.ApplictionId.Value : 0,
                ArrivalAddress = model.ArrivalAddress,
                Brand = model.Brand,
                DateOfArrival = (model.DateOfArrival.HasValue && model.DateOfArrival!= new DateTime(1900,1,1)) ? model.DateOfArrival.Value : DateTime.MinValue,
                DeviceName = model.DeviceName,
                DeviceNo = model.DeviceNo,
                DeviceType = model.DeviceType,
                DeviceTypeId = model.DeviceTypeId.HasValue ? model.DeviceTypeId.Value : 0,
                FactoryId = model.FactoryId.HasValue ? model.FactoryId.Value : 0,
                FactoryName = model.FactoryName,
                Id = model.Id,
                Model = model.Model,
                Num = model.Num.HasValue ? model.Num.Value : 0,
                PotentialSuppliers = model.PotentialSuppliers,
                PotentialSuppliersContact = model.PotentialSuppliersContact,
                PotentialSuppliersId = model.PotentialSuppliersId.HasValue ? model.PotentialSuppliersId.Value : 0,
                PotentialSuppliersPhone = model.PotentialSuppliersPhone,
                Price = model.Price.HasValue ? model.Price.Value : 0.00m,
                ProjecetName = project == null ? "" : project.ProjectName,
                ProjectId = model.ProjectId.HasValue ? model.ProjectId.Value : 0,
                ProjectNo = project == null ? "" : project.ProjectNo,
                PurchasePlanId = model.PurchasePlanId.HasValue ? model.PurchasePlanId.Value : 0,
                ReMark = model.ReMark,
                TechnicalConditions = model.TechnicalConditions,
                TotalPrice = model.TotalPrice.HasValue ? model.TotalPrice.Value : 0.00m,
                Unit = model.Unit,
                ApplictionName = model.ApplicationName,
                Status = (model.Status >= 0 && model.DeviceStatus == null) ? getPurchasePlanDeviceStatu(model.Status.Value) : status,
                PurchasePlanStatus = (StatueType)(plan.Status.HasValue ? plan.Status.Value : -1),
                ContractNo = model.ContractNo,
                OrderNo = model.OrderNo,
                RealArrivalDate = (model.RealArrivalDate >= new DateTime(1970, 1, 1)) ? model.RealArrivalDate.Value : DateTime.Now,
                Category = model.Category
            };
        }
        /// <summary>
        /// Makes an in-memory status object for an integer status code. Id is 0 and Level holds the
        /// code itself. It is never added to the context here.
        /// </summary>
        private Entity.PurchasePlanDeviceStatu getPurchasePlanDeviceStatu(int Status)
        {
            Entity.PurchasePlanDeviceStatu ps = new Entity.PurchasePlanDeviceStatu
            {
                Id = 0,
                Level = Status,
                IsDelete = 0,
                ExtendEx = string.Empty,
                Extend = 0
            };
            // Each code from -1 to 8 gets a fixed display name. Any other code leaves StatusName
            // unassigned, while Level still records the code.
            switch (Status)
            {
                case 6:
                    ps.StatusName = "取消";
                    break;
                case 0:
                    ps.StatusName = "合同归档";
                    break;
                case 4:
                    ps.StatusName = "合同谈判";
                    break;
                case 2:
                    ps.StatusName = "合同签订中";
                    break;
                case 5:
                    ps.StatusName = "起草";
                    break;
                case 3:
                    ps.StatusName = "订单生成";
                    break;
                case 7:
                    ps.StatusName = "暂停";
                    break;
                case 1:
                    ps.StatusName = "处理中";
                    break;
                case 8:
                    ps.StatusName = "招标中";
                    break;
                case -1:
                    ps.StatusName = "未处理";
                    break;
            }
            return ps;
        }

        /// <summary>
        /// Builds a new PurchasePlanDevice row from a device line info. Null or empty text fields
        /// become string.Empty. Only an exact DateTime.MinValue DateOfArrival maps to 1900-01-01. A
        /// RealArrivalDate before 1970-01-01 becomes the current time.
        /// </summary>
        private Entity.PurchasePlanDevice ConverToPurchasePlanDevice(PurchasePlanDeviceInfo model)
        {
            return new Entity.PurchasePlanDevice()
            {
                ApplictionId = model.ApplictionId,
                ArrivalAddress = model.ArrivalAddress,
                Brand = model.Brand,
                DateOfArrival = (model.DateOfArrival == DateTime.MinValue) ? new DateTime(1900, 1, 1) : model.DateOfArrival,
                DeviceName = model.DeviceName,
                DeviceNo = model.DeviceNo,
                DeviceType = model.DeviceType,
                DeviceTypeId = model.DeviceTypeId,
                FactoryId = model.FactoryId,
                FactoryName = model.FactoryName,
                Id = model.Id,
                Model = model.Model,
                Num = model.Num,
                PotentialSuppliers = model.PotentialSuppliers,
                PotentialSuppliersContact = model.PotentialSuppliersContact,
                PotentialSuppliersId = model.PotentialSuppliersId,
                PotentialSuppliersPhone = model.PotentialSuppliersPhone,
                Price = model.Price,
                ProjectId = model.ProjectId,
                PurchasePlanId = model.PurchasePlanId,
                ReMark = string.IsNullOrEmpty(model.ReMark) ? string.Empty : model.ReMark,
                TechnicalConditions = model.TechnicalConditions,
                TotalPrice = model.TotalPrice,
                Unit = model.Unit,
                ApplicationName = string.IsNullOrEmpty(model.ApplictionName) ? string.Empty : model.ApplictionName,
                ContractNo = string.IsNullOrEmpty(model.ContractNo) ? string.Empty : model.ContractNo,
                OrderNo = string.IsNullOrEmpty(model.OrderNo) ? string.Empty : model.OrderNo,
                RealArrivalDate = (model.RealArrivalDate < new DateTime(1970, 1, 1)) ? DateTime.Now : model.RealArrivalDate,
                DeviceStatus = model.Status == null ? 0 : model.Status.Id,
                Status = -1,
                Category = string.IsNullOrEmpty(model.Category) ? string.Empty : model.Category
            };
        }

        /// <summary>
        /// 添加采购计划信息
        /// </summary>
        /// <param name="model">采购计划信息</param>
        /// <returns>采购计划信息</returns>
        public PurchasePlanInfo AddPurchasePlanInfo(PurchasePlanInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // 在事务范围外转换：其中新建的上下文在范围内会另开一个连接（SQLite 同一时刻只允许一个写连接）
                    var plan = ConverToPurchasePlan(model);
                    // The plan row and every device row are saved inside this scope. Leaving it by
                    // return or exception before Complete rolls all of them back.
                    using (var te = new TransactionScope())
                    {
                        // The plan is saved before any device line so that its database-generated
                        // Id exists for PurchasePlanId below.
                        db.PurchasePlans.Add(plan);
                        int res = db.SaveChanges();
                        if (res < 0)
                        {
                            // Returns without calling Complete, so disposing the scope discards
                            // the work.
                            return null;
                        }
                        // Writes the generated key back into the caller's object, which is what
                        // the method returns.
                        model.Id = plan.Id;
                        // Each device line is matched to a catalog DeviceInfo by DeviceNo, fills
                        // any gaps in that device, and is then saved on its own so it gets its own
                        // Id.
                        model.PurchasePlanDeviceInfos.ForEach(d =>
                        {
                            var device = db.DeviceInfoes.FirstOrDefault(dev => dev.No == d.DeviceNo);
                            // Only blank catalog fields are filled. Values already set on the
                            // device are kept. The tracked change is written by the SaveChanges
                            // below.
                            if (string.IsNullOrEmpty(device.Brand))
                            {
                                device.Brand = d.Brand;
                            }
                            if (string.IsNullOrEmpty(device.MainParameter))
                            {
                                device.MainParameter = d.TechnicalConditions;
                            }
                            db.DeviceFactoryInfoes.Where(f => f.DeviceId == device.Id);
                            d.PurchasePlanId = model.Id;
                            // DbSet.Add returns the same tracked instance, whose Id is set once
                            // SaveChanges runs.
                            var planDevice = db.PurchasePlanDevices.Add(ConverToPurchasePlanDevice(d));
                            res = db.SaveChanges();
                            if (res < 0)
                            {
                                // This return exits only the lambda for this line. ForEach goes on
                                // to the next line, and the scope is still completed afterwards.
                                return;
                            }
                            d.Id = planDevice.Id;
                        });
                        // Completed only after every line has been processed, so the plan and its
                        // lines commit together.
                        te.Complete();
                        return model;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 改变采购计划信息状态
        /// </summary>
        /// <param name="model">采购计划信息</param>
        /// <returns>采购计划信息</returns>
        public bool ChangePurchasePlanInfoStatus(PurchasePlanInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Loads the plan by id and then applies side effects that depend on the
                    // requested target status.
                    var pp = db.PurchasePlans.FirstOrDefault(p => p.Id == model.Id);
                    switch (model.Status)
                    {
                        // Submission records who submitted and when.
                        case StatueType.HanderIn:
                            pp.ApplicationId = model.ApplicationId;
                            pp.ApplicationDate = DateTime.Now;
                            break;
                        // Approval and sending back both stamp the approver, the time and the
                        // reason text.
                        case StatueType.Approve:
                        case StatueType.Reback:
                            pp.ApproveDate = DateTime.Now;
                            pp.ApproveId = model.ApproveId;
                            pp.RebackeResion = model.RebackeResion;
                            break;
                        case StatueType.NotHandle:
                            // Going back to NotHandle is allowed only from HanderIn. From any
                            // other current status it returns false without saving anything.
                            if (pp.Status != (int)StatueType.HanderIn) return false;
                            break;
                        default:
                            break;
                    }
                    // Every status that gets past the switch is written, including those in the
                    // default branch, which add no other changes.
                    pp.Status = (int)model.Status;
                    // True only when at least one row was written.
                    return db.SaveChanges() > 0 ? true : false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 移除采购计划信息
        /// </summary>
        /// <param name="models">采购计划信息</param>
        /// <returns>采购计划信息</returns>
        public bool DeletePurchasePlanInfos(List<PurchasePlanInfo> models, bool isAdmin = false)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // All plans in the list are deleted inside one scope, so a failure partway
                    // through rolls back earlier deletions.
                    using (var te = new TransactionScope())
                    {
                        int result = 0;
                        foreach (var item in models)
                        {
                            var dbpp = db.PurchasePlans.FirstOrDefault(dp => dp.Id == item.Id);
                            // Unless isAdmin is set, plans with Status 1 or higher are skipped,
                            // except those with Status 5. For example Status 3 is skipped and
                            // Status 0 or 5 is deleted.
                            if (dbpp.Status >= 1 && dbpp.Status != 5 && !isAdmin)
                            {
                                continue;
                            }
                            // Device lines are removed and saved before their plan, so no saved
                            // state has lines pointing to a deleted plan.
                            var dbpdev = db.PurchasePlanDevices.Where(d => d.PurchasePlanId == item.Id);
                            db.PurchasePlanDevices.RemoveRange(dbpdev);
                            result = db.SaveChanges();
                            db.PurchasePlans.Remove(dbpp);
                            result = db.SaveChanges();
                        }
                        te.Complete();
                        // result holds only the count from the last deletion performed. If every
                        // plan was skipped it stays 0 and the method returns false.
                        return result > 0 ? true : false;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页查询采购计划信息
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="key">关键字</param>
        /// <param name="totle">总数</param>
        /// <returns>采购计划信息</returns>
        public IEnumerable<PurchasePlanInfo> GetPurchasePlanInfosByPage(int pageIndex, int pageSize, string key, int loginId, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<PurchasePlanInfo> infos = new List<PurchasePlanInfo>();
                    // Starts from every plan with a positive Id. The filters below are then
                    // composed onto this query before it runs.
                    var purchases = db.PurchasePlans.Where(p => p.Id > 0);
                    // A loginId of -1 means no restriction by user. Any other value must match a
                    // staff Id reached through a user row.
                    if (loginId != -1)
                    {
                        // Users are joined to staff on StaffId, and the staff row with Id equal to
                        // loginId supplies Position.
                        var user = db.UserInfoes.Join(db.StaffInfoes, u => u.StaffId, s => s.Id,
                            (u, s) => new { u.Right, s.Id, s.Position }).FirstOrDefault(s => s.Id == loginId);
                        // Non-admin staff see only plans they applied for.
                        if (user.Position != (int)WorkPosition.Admin)
                        {
                            purchases = purchases.Where(p => p.ApplicationId == loginId);
                        }
                        else
                        {
                            // Together with the filter below, an admin sees their own plans plus
                            // any plan whose Status is 1 or more and not 5.
                            purchases = purchases.Where(p => p.Status > 0 || p.ApplicationId == loginId);
                            if (user.Position == (int)WorkPosition.Admin)
                            {
                                purchases = purchases.Where(p => p.Status >= 1 && p.Status != 5 || p.ApplicationId == loginId);
                            }
                        }
                    }
                    // The key matches as a substring of the plan's Name, No or Department.
                    if (!string.IsNullOrEmpty(key))
                    {
                        purchases = purchases.Where(p => p.Name.Contains(key)
                            || p.No.Contains(key)
                            || p.Department.Contains(key));
                    }
                    // Counted before paging, so totle is the number of all matching plans, not the
                    // size of the page.
                    totle = purchases.Count();
                    // pageIndex starts at 1. For example page 3 with pageSize 20 skips 40 plans
                    // and takes the next 20, in ascending Status order.
                    purchases = purchases.OrderBy(p => p.Status).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (Entity.PurchasePlan puchase in purchases)
                    {
                        PurchasePlanInfo plan = ConverToPurchasePlanInfo(puchase);
                        // Each plan's device lines are loaded and converted one by one. Every
                        // conversion runs its own lookups in a separate context.
                        foreach (var pd in db.PurchasePlanDevices.Where(pd => pd.PurchasePlanId == puchase.Id))
                        {
                            PurchasePlanDeviceInfo device = ConverToPurchasePlanDeviceInfo(pd, puchase);
                            plan.PurchasePlanDeviceInfos.Add(device);
                        }
                        infos.Add(plan);
                    }
                    return infos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页查询采购计划信息
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="model">查询条件</param>
        /// <param name="totle">总数</param>
        /// <returns>采购计划信息</returns>
        public IEnumerable<PurchasePlanInfo> GetPurchasePlanInfosByPage(int pageIndex, int pageSize, PurchasePlanInfo model, int loginId, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<PurchasePlanInfo> infos = new List<PurchasePlanInfo>();
                    var purchases = db.PurchasePlans.Where(p => p.Id > 0);
                    // Here only a positive loginId applies the user restriction, whereas the
                    // keyword overload tests for -1.
                    if (loginId > 0)
                    {
                        var user = db.UserInfoes.Join(db.StaffInfoes, u => u.StaffId, s => s.Id,
                            (u, s) => new { u.Right, s.Id, s.Position }).FirstOrDefault(s => s.Id == loginId);
                        if (user.Position != (int)WorkPosition.Admin)
                        {
                            purchases = purchases.Where(p => p.ApplicationId == loginId);
                        }
                        else
                        {
                            purchases = purchases.Where(p => p.Status > 0 || p.ApplicationId == loginId);
                            if (user.Position == (int)WorkPosition.Admin)
                            {
                                purchases = purchases.Where(p => p.Status >= 1 && p.Status != 5 || p.ApplicationId == loginId);
                            }
                        }
                    }
                    // Each text filter is an exact match and applies only when the condition has a
                    // non-empty value.
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        purchases = purchases.Where(p => p.No == model.No);
                    }
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        purchases = purchases.Where(p => p.Name == model.Name);
                    }
                    if (!string.IsNullOrEmpty(model.Department))
                    {
                        purchases = purchases.Where(p => p.Department == model.Department);
                    }
                    // Id filters apply only when greater than 0, so 0 means "any".
                    if (model.ApplicationId > 0)
                    {
                        purchases = purchases.Where(p => p.ApplicationId == model.ApplicationId);
                    }
                    if (model.ApproveId > 0)
                    {
                        purchases = purchases.Where(p => p.ApproveId == model.ApproveId);
                    }
                    // A Status of -1 or lower means any status.
                    if ((int)model.Status > -1)
                    {
                        purchases = purchases.Where(p => p.Status == (int)model.Status);
                    }
                    totle = purchases.Count();
                    // Unlike the keyword overload, pages here run in descending Status order.
                    purchases = purchases.OrderByDescending(p => p.Status).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (Entity.PurchasePlan puchase in purchases)
                    {
                        PurchasePlanInfo plan = ConverToPurchasePlanInfo(puchase);
                        foreach (var pd in db.PurchasePlanDevices.Where(pd => pd.PurchasePlanId == puchase.Id))
                        {
                            PurchasePlanDeviceInfo device = ConverToPurchasePlanDeviceInfo(pd, puchase);
                            plan.PurchasePlanDeviceInfos.Add(device);
                        }
                        infos.Add(plan);
                    }
                    return infos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the highest plan number among plans created today, with any "BD" removed, as a
        /// string.
        /// </summary>
        public string GetPurchaseMaxNoOfToday()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Today's bounds come from DateTimeExtension and are applied to CreatDate on
                    // both ends.
                    var start = DateTimeExtension.ToStartDateTime(DateTime.Now);
                    var end = DateTimeExtension.ToEndDateTime(DateTime.Now);
                    // Loaded into memory so that the numbers can be rewritten before comparison.
                    var purchases = db.PurchasePlans.Where(p => p.CreatDate >= start && p.CreatDate <= end).ToList();
                    foreach (var item in purchases)
                    {
                        if (item.No.Contains("BD"))
                        {
                            // Changes only the tracked objects in memory. No SaveChanges follows,
                            // so the stored numbers stay as they are.
                            item.No = item.No.Replace("BD", "");
                        }
                    }
                    // Compares the numbers as strings, not as integers. With no plans created
                    // today, Max over strings returns null.
                    return purchases.Max(p => p.No);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页查询采购计划设备信息
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="key">关键字</param>
        /// <param name="totle">总数</param>
        /// <returns>采购计划信息</returns>
        public IEnumerable<PurchasePlanDeviceInfo> GetPurchasePlanDeviceInfos(int pageIndex, int pageSize, string key, int loginId, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<PurchasePlanDeviceInfo> deviceInfos = new List<PurchasePlanDeviceInfo>();
                    // Pairs each device line with its plan so that filtering can use both the
                    // plan's status and applicant and the line's own fields.
                    var purchases = from pd in db.PurchasePlanDevices
                                    join p in db.PurchasePlans on pd.PurchasePlanId equals p.Id
                                    where pd.Id > 0
                                    select new
                                    {
                                        pd,
                                        p
                                    };
                    if (loginId != -1)
                    {
                        // This join matches users to staff on StaffNo and staff No, unlike the
                        // plan queries, which match on StaffId.
                        var user = db.UserInfoes.Join(db.StaffInfoes, u => u.StaffNo, s => s.No,
                            (u, s) => new { u.Right, s.Id, s.Position }).FirstOrDefault(s => s.Id == loginId);
                        // Users whose Right is at or below SystemRight.Manager see only lines of
                        // plans they applied for.
                        if (user.Right <= (int)SystemRight.Manager)
                        {
                            purchases = purchases.Where(p => p.p.ApplicationId == loginId);
                        }
                        else
                        {
                            // Other users see lines of plans with Status above 0 or their own. For
                            // the Admin position this narrows to Status above 1 and not 5, or
                            // their own.
                            purchases = purchases.Where(p => p.p.Status > 0 || p.p.ApplicationId == loginId);
                            if (user.Position == (int)WorkPosition.Admin)
                            {
                                purchases = purchases.Where(p => p.p.Status > 1 && p.p.Status != 5 || p.p.ApplicationId == loginId);
                            }
                        }
                    }
                    // The key matches as a substring of any of the listed line fields.
                    if (!string.IsNullOrEmpty(key))
                    {
                        purchases = purchases.Where(p =>
                            p.pd.DeviceName.Contains(key)
                            || p.pd.DeviceNo.Contains(key)
                            || p.pd.Brand.Contains(key)
                            || p.pd.ApplicationName.Contains(key)
                            || p.pd.ArrivalAddress.Contains(key)
                            || p.pd.DeviceType.Contains(key)
                            || p.pd.FactoryName.Contains(key)
                            || p.pd.Model.Contains(key)
                            || p.pd.PotentialSuppliers.Contains(key)
                            || p.pd.TechnicalConditions.Contains(key)
                            || p.pd.Unit.Contains(key));
                    }
                    totle = purchases.Count();
                    // Ordered by the line's integer Status column, counted before paging, and
                    // paged from pageIndex 1.
                    purchases = purchases.OrderBy(p => p.pd.Status).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (var stand in purchases)
                    {
                        deviceInfos.Add(ConverToPurchasePlanDeviceInfo(stand.pd, stand.p));
                    }
                    return deviceInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页查询采购计划设备信息
        /// </summary>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="model">查询条件</param>
        /// <param name="totle">总数</param>
        /// <returns>采购计划信息</returns>
        public IEnumerable<PurchasePlanDeviceInfo> GetPurchasePlanDeviceInfos(int pageIndex, int pageSize, PurchasePlanDeviceInfo model, int loginId, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<PurchasePlanDeviceInfo> deviceInfos = new List<PurchasePlanDeviceInfo>();
                    var purchases = from pd in db.PurchasePlanDevices
                                    join p in db.PurchasePlans on pd.PurchasePlanId equals p.Id
                                    where pd.Id > 0
                                    select new
                                    {
                                        pd,
                                        p
                                    };
                    if (loginId != -1)
                    {
                        var user = db.UserInfoes.Join(db.StaffInfoes, u => u.StaffNo, s => s.No,
                            (u, s) => new { u.Right, s.Id, s.Position }).FirstOrDefault(s => s.Id == loginId);
                        if (user.Right <= (int)SystemRight.Manager)
                        {
                            purchases = purchases.Where(p => p.p.ApplicationId == loginId);
                        }
                        else
                        {
                            purchases = purchases.Where(p => p.p.Status > 0 || p.p.ApplicationId == loginId);
                            if (user.Position == (int)WorkPosition.Admin)
                            {
                                purchases = purchases.Where(p => p.p.Status > 1 && p.p.Status != 5 || p.p.ApplicationId == loginId);
                            }
                        }
                    }
                    // The filters below are exact matches on the line. Ids apply only when above 0
                    // and text only when non-empty.
                    if (model.ApplictionId > 0)
                    {
                        purchases = purchases.Where(p => p.pd.ApplictionId == model.ApplictionId);
                    }
                    if (model.DeviceTypeId > 0)
                    {
                        purchases = purchases.Where(p => p.pd.DeviceTypeId == model.DeviceTypeId);
                    }
                    if (model.FactoryId > 0)
                    {
                        purchases = purchases.Where(p => p.pd.FactoryId == model.FactoryId);
                    }
                    if (model.ProjectId > 0)
                    {
                        purchases = purchases.Where(p => p.pd.ProjectId == model.ProjectId);
                    }
                    if (model.PurchasePlanId > 0)
                    {
                        purchases = purchases.Where(p => p.pd.PurchasePlanId == model.PurchasePlanId);
                    }
                    if (!string.IsNullOrEmpty(model.ApplictionName))
                    {
                        purchases = purchases.Where(p => p.pd.ApplicationName == model.ApplictionName);
                    }
                    if (!string.IsNullOrEmpty(model.ArrivalAddress))
                    {
                        purchases = purchases.Where(p => p.pd.ArrivalAddress == model.ArrivalAddress);
                    }
                    if (!string.IsNullOrEmpty(model.Brand))
                    {
                        purchases = purchases.Where(p => p.pd.Brand == model.Brand);
                    }
                    if (!string.IsNullOrEmpty(model.DeviceName))
                    {
                        purchases = purchases.Where(p => p.pd.DeviceName == model.DeviceName);
                    }
                    if (!string.IsNullOrEmpty(model.DeviceNo))
                    {
                        purchases = purchases.Where(p => p.pd.DeviceNo == model.DeviceNo);
                    }
                    if (!string.IsNullOrEmpty(model.DeviceType))
                    {
                        purchases = purchases.Where(p => p.pd.DeviceType == model.DeviceType);
                    }
                    if (!string.IsNullOrEmpty(model.FactoryName))
                    {
                        purchases = purchases.Where(p => p.pd.FactoryName == model.FactoryName);
                    }
                    if (!string.IsNullOrEmpty(model.Model))
                    {
                        purchases = purchases.Where(p => p.pd.Model == model.Model);
                    }
                    if (!string.IsNullOrEmpty(model.Model))
                    {
                        purchases = purchases.Where(p => p.pd.Model == model.Model);
                    }
                    if (!string.IsNullOrEmpty(model.PotentialSuppliers))
                    {
                        purchases = purchases.Where(p => p.pd.PotentialSuppliers == model.PotentialSuppliers);
                    }
                    // The status filter compares the line's DeviceStatus with the id of the
                    // supplied status row.
                    if (model.Status != null)
                    {
                        purchases = purchases.Where(p => p.pd.DeviceStatus == model.Status.Id);
                    }
                    totle = purchases.Count();
                    purchases = purchases.OrderBy(p => p.pd.Status).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    foreach (var stand in purchases)
                    {
                        deviceInfos.Add(ConverToPurchasePlanDeviceInfo(stand.pd, stand.p));
                    }
                    return deviceInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 通过id查询采购计划信息
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>采购计划信息</returns>
        public PurchasePlanInfo GetPurchasePlanInfosbyPlanId(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<PurchasePlanInfo> infos = new List<PurchasePlanInfo>();
                    var pp = db.PurchasePlans.FirstOrDefault(p => p.Id == id);
                    // Returns null when no plan has this id.
                    if (pp == null) return null;
                    PurchasePlanInfo plan = ConverToPurchasePlanInfo(pp);
                    // The plan is returned with all of its device lines converted and attached.
                    foreach (var pd in db.PurchasePlanDevices.Where(pd => pd.PurchasePlanId == pp.Id))
                    {
                        PurchasePlanDeviceInfo device = ConverToPurchasePlanDeviceInfo(pd, pp);
                        plan.PurchasePlanDeviceInfos.Add(device);
                    }
                    return plan;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 是否存在该编号的计划任务
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public bool IsHavePurchasePlanInfoOfNo(string no)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (var te = new TransactionScope())
                    {
                        // True when any plan has exactly this number. The scope is never
                        // completed, which only matters for writes and this method only reads.
                        return db.PurchasePlans.FirstOrDefault(p => p.No == no) == null ? false : true;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改采购计划信息
        /// </summary>
        /// <param name="model">采购计划信息</param>
        /// <returns>修改结果</returns>
        public bool ModifyPurchasePlanInfo(PurchasePlanInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    using (var te = new TransactionScope())
                    {
                        // Only Department, Name, No and CreatDate of the plan header are replaced.
                        // Status, applicant and approver stay as they are.
                        var purchase = db.PurchasePlans.FirstOrDefault(p => p.Id == model.Id);
                        purchase.Department = model.Department;
                        purchase.Name = model.Name;
                        purchase.No = model.No;
                        purchase.CreatDate = model.CreatDate;
                        db.SaveChanges();
                        // Stored lines whose Id is absent from the incoming list are marked for
                        // removal. They are deleted by the final SaveChanges.
                        foreach (var dbpdev in db.PurchasePlanDevices.Where(p => p.PurchasePlanId == purchase.Id))
                        {
                            if (model.PurchasePlanDeviceInfos.FirstOrDefault(d => d.Id == dbpdev.Id) == null)
                            {
                                db.PurchasePlanDevices.Remove(dbpdev);
                            }
                        }
                        // An incoming line whose Id matches a stored row updates that row. Any
                        // other line, such as one with Id 0, is inserted under this plan.
                        model.PurchasePlanDeviceInfos.ForEach(d =>
                        {
                            var dev = db.PurchasePlanDevices.FirstOrDefault(pd => pd.Id == d.Id);
                            if (dev != null)
                            {
                                // ContractNo, OrderNo, RealArrivalDate and DeviceStatus are not
                                // touched here. They change only through
                                // ModifyPurchasePlanDeviceInfo and ChangePurchasePlanDeviceStatus.
                                dev.ApplictionId = d.ApplictionId;
                                dev.ArrivalAddress = d.ArrivalAddress;
                                dev.Brand = d.Brand;
                                dev.DateOfArrival = (d.DateOfArrival == DateTime.MinValue) ? new DateTime(1900, 1, 1) : d.DateOfArrival;
                                dev.DeviceName = d.DeviceName;
                                dev.DeviceNo = d.DeviceNo;
                                dev.DeviceType = d.DeviceType;
                                dev.DeviceTypeId = d.DeviceTypeId;
                                dev.FactoryId = d.FactoryId;
                                dev.FactoryName = d.FactoryName;
                                dev.Model = d.Model;
                                dev.Num = d.Num;
                                dev.PotentialSuppliers = d.PotentialSuppliers;
                                dev.PotentialSuppliersContact = d.PotentialSuppliersContact;
                                dev.PotentialSuppliersId = d.PotentialSuppliersId;
                                dev.PotentialSuppliersPhone = d.PotentialSuppliersPhone;
                                dev.Price = d.Price;
                                dev.ProjectId = d.ProjectId;
                                dev.PurchasePlanId = d.PurchasePlanId;
                                dev.ReMark = d.ReMark;
                                dev.TechnicalConditions = d.TechnicalConditions;
                                dev.TotalPrice = d.TotalPrice;
                                dev.Unit = d.Unit;
                                dev.ApplicationName = d.ApplictionName;
                                dev.Category = d.Category;
                            }
                            else
                            {
                                d.PurchasePlanId = purchase.Id;
                                db.PurchasePlanDevices.Add(ConverToPurchasePlanDevice(d));
                            }
                        });
                        // Removals, updates and inserts are written in one SaveChanges, and the
                        // scope is completed right after it.
                        int res = db.SaveChanges();
                        te.Complete();
                        return res < 0 ? false : true;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改采购计划设备信息
        /// </summary>
        /// <param name="model">采购计划信息</param>
        /// <returns>修改结果</returns>
        public bool ModifyPurchasePlanDeviceInfo(PurchasePlanDeviceInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Updates only the procurement fields of a single line: contract number, order
                    // number and actual arrival date.
                    var dev = db.PurchasePlanDevices.FirstOrDefault(p => p.Id == model.Id);
                    dev.ContractNo = model.ContractNo;
                    dev.OrderNo = model.OrderNo;
                    dev.RealArrivalDate = model.RealArrivalDate;
                    // Returns true even when nothing changed, since only a negative count gives
                    // false.
                    return db.SaveChanges() < 0 ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 改变采购计划设备的状态
        /// </summary>
        /// <param name="model">采购计划信息</param>
        /// <returns>改变结果</returns>
        public bool ChangePurchasePlanDeviceStatus(PurchasePlanDeviceInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var dev = db.PurchasePlanDevices.FirstOrDefault(p => p.Id == model.Id);
                    // Points the line at the given status row's Id.
                    dev.DeviceStatus = model.Status.Id;
                    // True only when a row was actually written.
                    return db.SaveChanges() > 0 ? true : false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 添加新的采购计划设备状态
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public int AddPurchasePlanDeviceStatu(Entity.PurchasePlanDeviceStatu arg)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // A new status is refused when a non-deleted status row already uses the same
                    // Level. Soft-deleted rows do not block it.
                    var f = db.PurchasePlanDeviceStatus.Where(p => p.Id > 0 && p.IsDelete != 1).FirstOrDefault(p => p.Level == arg.Level);
                    if (f != null)
                    {
                        return -1;
                    }
                    else
                    {
                        db.PurchasePlanDeviceStatus.Add(arg);
                        var res = db.SaveChanges();
                        if (res <= 0)
                        {
                            return -1;
                        }
                        // Returns the Id generated for the new row.
                        return arg.Id;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return -1;
            }
        }

        /// <summary>
        /// Soft-deletes a status row by setting IsDelete to 1. It returns the number of rows saved,
        /// or -1 when no row has that id. Device lines that point to the row keep its id.
        /// </summary>
        public int DeletePurchasePlanDeviceStatu(Entity.PurchasePlanDeviceStatu arg)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var f = db.PurchasePlanDeviceStatus.FirstOrDefault(p => p.Id == arg.Id);
                    if (f == null)
                    {
                        return -1;
                    }
                    else
                    {
                        f.IsDelete = 1;
                        return db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// 修改设备状态实体信息
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public bool ModifyPurchasePlanDeviceStatu(Entity.PurchasePlanDeviceStatu arg)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The row to change must exist and must not be soft-deleted.
                    var f = db.PurchasePlanDeviceStatus.FirstOrDefault(p => p.Id == arg.Id && p.IsDelete != 1);
                    // The change is refused when any other row, soft-deleted rows included,
                    // already has the same Level or StatusName.
                    var o = db.PurchasePlanDeviceStatus.Where(p => p.Id != arg.Id).FirstOrDefault(p => p.Level == arg.Level || p.StatusName == arg.StatusName);
                    if (o != null)
                    {
                        return false;
                    }
                    if (f == null)
                    {
                        return false;
                    }
                    f.StatusName = arg.StatusName;
                    // A null Level is stored as -1 and a null Extend as 0.
                    f.Level = arg.Level ?? -1;
                    f.Extend = arg.Extend ?? 0;
                    f.ExtendEx = arg.ExtendEx;
                    return db.SaveChanges() < 0 ? false : true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// 查询设备状态信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IEnumerable<PurchasePlanDeviceStatu> QueryPurchasePlanDeviceStatu(string key)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Returns only non-deleted rows with positive ids. A non-empty key narrows
                    // them by substring of StatusName.
                    var stads = db.PurchasePlanDeviceStatus.Where(k => k.Id > 0 && k.IsDelete != 1);
                    if (!string.IsNullOrEmpty(key))
                    {
                        stads = stads.Where(k => k.StatusName.Contains(key));
                    }
                    // Materialized before the context is disposed, so callers get a finished list.
                    return stads.ToList();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// 多条件基础查询
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="staffId"></param>
        /// <param name="minDt"></param>
        /// <param name="maxDt"></param>
        /// <returns></returns>
        public IEnumerable<PurchasePlanDeviceInfo> MultiQuery(string keyword, int staffId, DateTime minDt, DateTime maxDt)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var purchases = from pd in db.PurchasePlanDevices
                                    join p in db.PurchasePlans on pd.PurchasePlanId equals p.Id
                                    where pd.Id > 0
                                    select new
                                    {
                                        pd,
                                        p
                                    };
                    // A positive staffId restricts results to lines whose applicant is that staff
                    // member.
                    if (staffId > 0)
                    {
                        purchases = purchases.Where(staff => staff.pd.ApplictionId == staffId);
                    }
                    // Only lines of plans with Status above 1 are included.
                    purchases = purchases.Where(s => s.p.Status > 1);
                    DateTime calcDt = new DateTime(1970, 1, 1);
                    // The arrival-date range applies only when both bounds are on or after
                    // 1970-01-01.
                    if (DateTime.Compare(minDt, calcDt) >= 0 && DateTime.Compare(maxDt, calcDt) >= 0)
                    {
                        // A line with no DateOfArrival is compared as 1970-01-01. With minDt
                        // exactly 1970-01-01 it matches, and with any later minDt it is excluded.
                        purchases = purchases.Where(date => DateTime.Compare(date.pd.DateOfArrival ?? calcDt, minDt) >= 0
                              && DateTime.Compare(date.pd.DateOfArrival ?? calcDt, maxDt) <= 0);
                    }
                    if (!string.IsNullOrEmpty(keyword))
                    {
                        // The keyword matches as a substring of any of the listed line fields.
                        purchases = purchases.Where(search =>
                            search.pd.ApplicationName.Contains(keyword)
                            || search.pd.ArrivalAddress.Contains(keyword)
                            || search.pd.Brand.Contains(keyword)
                            || search.pd.Category.Contains(keyword)
                            || search.pd.ContractNo.Contains(keyword)
                            || search.pd.DeviceName.Contains(keyword)
                            || search.pd.DeviceNo.Contains(keyword)
                            || search.pd.FactoryName.Contains(keyword)
                            || search.pd.PotentialSuppliers.Contains(keyword)
                            || search.pd.PotentialSuppliersContact.Contains(keyword)
                            || search.pd.TechnicalConditions.Contains(keyword));
                    }
                    // Sorted by arrival date in ascending order. There is no paging and no total
                    // count.
                    purchases = purchases.OrderBy(sort => sort.pd.DateOfArrival);
                    List<PurchasePlanDeviceInfo> infoes = new List<PurchasePlanDeviceInfo>();
                    foreach (var stand in purchases)
                    {
                        infoes.Add(ConverToPurchasePlanDeviceInfo(stand.pd, stand.p));
                    }
                    return infoes;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
    }
}
