/*
 * Provides staff record operations over an Entity Framework context, and each method opens its own
 * SYLEROCarManagerEntities context and disposes it before returning. Deletion is soft: rows get
 * IsDelete set to 1 and stay in the table, while reads filter on IsDelete == 0. After a successful
 * add, delete or modify, the method reloads every undeleted row into
 * Session.Instance.AllStaffOInfos, so that shared list follows the database. The paging methods
 * return one page and pass the full match count back through the out parameter totle.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class StaffService : IStaffService
    {
        /// <summary>
        /// 增加一个员工信息
        /// </summary>
        /// <param name="staffInfo"></param>
        /// <returns></returns>
        public bool AddStaffInfo(StaffInfo staffInfo)
        {
            // A new context per call means no tracked entities are shared between methods.
            using (var ctx = new SYLEROCarManagerEntities())
            {
                ctx.StaffInfoes.Add(staffInfo);
                // Add queues exactly one insert, so a SaveChanges result of 1 means that single
                // row was written; any other value gives false and leaves the session list
                // untouched.
                var t = ctx.SaveChanges() == 1;
                if (t)
                {
                    // This reload runs inside the using block because the query has to execute
                    // before the context is disposed.
                    Session.Instance.AllStaffOInfos = ctx.StaffInfoes.Where(s => s.IsDelete == 0).ToList();
                }
                //SaveChanges()方法返回值为已插入数据库表的记录数  
                return t;
            }
        }
        /// <summary>
        /// 是否存在此卡号
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public bool IsHaveStaff(string no)
        {
            using (var context = new SYLEROCarManagerEntities())
            {
                // Only undeleted rows count, so a number held by a soft-deleted staff member is
                // reported as free.
                return context.StaffInfoes.FirstOrDefault(s => s.No == no&&s.IsDelete==0) != null ? true : false;
            }
        }
        /// <summary>
        /// 删除一个员工信息
        /// </summary>
        /// <param name="staffs"></param>
        /// <returns></returns>
        public bool DeleteStaffInfo(List<StaffInfo> staffs)
        {
            using (var ctx = new SYLEROCarManagerEntities())
            {
                staffs.ForEach(s =>
                {
                    // The lookup matches on Id alone, without the IsDelete filter, and only the Id
                    // of each passed-in object is read.
                    var staff = ctx.StaffInfoes.FirstOrDefault(dbs => dbs.Id == s.Id);
                    // This marks the row deleted instead of removing it, so it drops out of every
                    // IsDelete == 0 query in this class.
                    staff.IsDelete = 1;
                });
                // The result is true only when the number of rows written equals the list size.
                // For example, 3 staff with 3 rows updated gives true, and any entry that produces
                // no change lowers the count and gives false.
                var t = ctx.SaveChanges() == staffs.Count();
                if (t)
                {
                    Session.Instance.AllStaffOInfos = ctx.StaffInfoes.Where(s => s.IsDelete == 0).ToList();
                }
                //SaveChanges()方法返回值为已删除数据库表的行数  
                return t;
            }
        }
        /// <summary>
        /// 通过卡号获取指定人员信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public StaffInfo GetStaffInfoByNo(string no)
        {
            using (var ctx = new SYLEROCarManagerEntities())
            {
                // This returns null when no undeleted staff member has this number.
                return ctx.StaffInfoes.FirstOrDefault(u => u.No == no && u.IsDelete == 0);
            }
        }
        /// <summary>
        /// 通过ID获取指定人员信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public StaffInfo GetStaffInfoById(int id)
        {
            using (var ctx = new SYLEROCarManagerEntities())
            {
                // This returns null for an unknown Id or for a soft-deleted row.
                return ctx.StaffInfoes.FirstOrDefault(u => u.Id == id && u.IsDelete == 0);
            }
        }
        /// <summary>
        /// 查询出分页数据
        /// </summary>
        /// <param name="pageIndex">当前页数</param>
        /// <param name="pageSize">多少条记录</param>
        /// <param name="staff">查询条件</param>
        /// <returns></returns>
        public IEnumerable<StaffInfo> GetStaffInfosByPage(int pageIndex, int pageSize, StaffInfo staff, out int totle)
        {
            using (var ctx = new SYLEROCarManagerEntities())
            {
                // The query is composed and not yet executed, and each criterion supplied adds one
                // exact-match AND condition. A null or empty string means the field is ignored.
                var list = ctx.StaffInfoes.Where(s => s.IsDelete == 0);
                if (!string.IsNullOrEmpty(staff.Name))
                {
                    list = list.Where(s => s.Name == staff.Name);
                }
                if (!string.IsNullOrEmpty(staff.Branch))
                {
                    list = list.Where(s => s.Branch == staff.Branch);
                }
                if (!string.IsNullOrEmpty(staff.Department))
                {
                    list = list.Where(s => s.Department == staff.Department);
                }
                if (!string.IsNullOrEmpty(staff.Email))
                {
                    list = list.Where(s => s.Email == staff.Email);
                }
                if (!string.IsNullOrEmpty(staff.ExtendEx))
                {
                    list = list.Where(s => s.ExtendEx == staff.ExtendEx);
                }
                if (!string.IsNullOrEmpty(staff.MobilePhone))
                {
                    list = list.Where(s => s.MobilePhone == staff.MobilePhone);
                }
                if (!string.IsNullOrEmpty(staff.NativePlace))
                {
                    list = list.Where(s => s.NativePlace == staff.NativePlace);
                }
                if (!string.IsNullOrEmpty(staff.No))
                {
                    list = list.Where(s => s.No == staff.No);
                }
                if (!string.IsNullOrEmpty(staff.Phone))
                {
                    list = list.Where(s => s.Phone == staff.Phone);
                }
                if (!string.IsNullOrEmpty(staff.QQ))
                {
                    list = list.Where(s => s.QQ == staff.QQ);
                }
                if (!string.IsNullOrEmpty(staff.Weixin))
                {
                    list = list.Where(s => s.Weixin == staff.Weixin);
                }
                // For Age and Extend, 0 means "any", so these fields cannot be searched for the
                // value 0.
                if (staff.Age != default(int))
                {
                    list = list.Where(s => s.Age == staff.Age);
                }
                if (staff.Extend != default(int))
                {
                    list = list.Where(s => s.Extend == staff.Extend);
                }
                // Position and Gender use -1 as "any" instead of 0, so 0 stays available as a real
                // value to filter on. A caller that leaves them at 0 filters on 0.
                if (staff.Position != -1)
                {
                    list = list.Where(s => s.Position == staff.Position);
                }
                if (staff.Gender != -1)
                {
                    list = list.Where(s => s.Gender == staff.Gender);
                }
                // The default DateTime (DateTime.MinValue) means no birthday filter.
                if (staff.BirthDay != default(DateTime))
                {
                    list = list.Where(s => s.BirthDay == staff.BirthDay);
                }
                // This counts the whole filtered set in its own query before paging, so totle is
                // the number of all matches and not the size of the page.
                totle = list.Count();
                // Newest Ids come first, and pageIndex is 1-based. For example, pageIndex 3 with
                // pageSize 20 skips 40 rows and takes rows 41–60, while pageIndex 0 gives a
                // negative Skip.
                var souce = list.OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                return souce;
            }
        }

        /// <summary>
        /// 查询出分页数据
        /// </summary>
        /// <param name="pageIndex">当前页数</param>
        /// <param name="pageSize">多少条记录</param>
        /// <param name="key">查询条件</param>
        /// <returns></returns>
        public IEnumerable<StaffInfo> GetStaffInfosByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            using (var ctx = new SYLEROCarManagerEntities())
            {
                // With no key, all undeleted staff are paged. The order is by No descending, which
                // compares strings, so "9" sorts before "10".
                if (string.IsNullOrEmpty(key))
                {
                    totle = ctx.StaffInfoes.Where(s => s.IsDelete == 0).Count();
                    var souce = ctx.StaffInfoes.Where(s => s.IsDelete == 0).OrderByDescending(s => s.No).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    return souce;
                }
                // A row matches when any of the ten text columns contains key as a substring.
                // Entity Framework turns Contains into a LIKE '%key%' condition in SQL.
                var list = ctx.StaffInfoes.Where(s => s.IsDelete == 0 &&( s.Name.Contains(key) || s.MobilePhone.Contains(key) || s.Branch.Contains(key) || s.Phone.Contains(key) || s.Email.Contains(key) || s.Department.Contains(key) || s.NativePlace.Contains(key) || s.No.Contains(key) || s.QQ.Contains(key) || s.Weixin.Contains(key)));
                // Count and page run as two queries over the same filter, so totle covers every
                // match.
                totle = list.Count();
                var souce1 = list.OrderByDescending(s => s.No).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                return souce1;
            }
        }
        /// <summary>
        /// 修改一个员工信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModyfyStaffInfo(StaffInfo model)
        {
            using (var ctx = new SYLEROCarManagerEntities())
            {
                // Only undeleted staff can be modified, so an unknown or deleted Id returns false
                // with nothing saved.
                var info = ctx.StaffInfoes.FirstOrDefault(u => u.Id == model.Id && u.IsDelete == 0);
                if (info == null)
                {
                    return false;
                }
                // The linked user account is found by the staff number before it is overwritten
                // below. Moving this line after the copy would search by the new number.
                var user = ctx.UserInfoes.FirstOrDefault(u => u.StaffNo == info.No);
                // The account is linked to this staff Id only if its StaffId is unset (null or 0),
                // so an existing link is never replaced here.
                if (user != null && (user.StaffId==0||user.StaffId==null))
                {
                    user.StaffId = info.Id;
                }      

                // Every editable field is copied from model, so empty fields in model overwrite
                // the stored values and do not keep them. Id and IsDelete are not copied.
                info.No = model.No;
                info.Age = model.Age;
                info.BirthDay = model.BirthDay;
                info.Branch = model.Branch;
                info.Department = model.Department;
                info.Email = model.Email;
                info.Extend = model.Extend;
                info.ExtendEx = model.ExtendEx;
                info.Gender = model.Gender;
                info.MobilePhone = model.MobilePhone;
                info.Name = model.Name;
                info.NativePlace = model.NativePlace;
                info.Phone = model.Phone;
                info.Position = model.Position;
                info.QQ = model.QQ;
                info.Weixin = model.Weixin;
                info.SignImage = model.SignImage;
                // Any non-negative count counts as success, so an edit that changes nothing still
                // returns true and still refreshes the session list, unlike the exact-count checks
                // in AddStaffInfo and DeleteStaffInfo.
                var t = ctx.SaveChanges() >= 0;
                if (t)
                {
                    Session.Instance.AllStaffOInfos = ctx.StaffInfoes.Where(s => s.IsDelete == 0).ToList();
                }
                //SaveChanges()方法返回值为已修改数据库表的行数  
                return t;
            }
        }
        /// <summary>
        /// 通过名称模糊查询人员信息
        /// </summary>
        /// <param name="name">关键字</param>
        /// <returns></returns>
        public IEnumerable<StaffInfo> GetStaffInfoByName(string name)
        {
            using (var ctx = new SYLEROCarManagerEntities())
            {
                // This is a substring match on Name over undeleted rows only. ToList materialises
                // the results before the context closes.
                return ctx.StaffInfoes.Where(u => u.Name.Contains(name) && u.IsDelete == 0).ToList();
            }
        }
        /// <summary>
        /// 获取所有人员信息
        /// </summary>
        /// <returns></returns>
        public IEnumerable<StaffInfo> GetAllStaffInfos()
        {
            using (var ctx = new SYLEROCarManagerEntities())
            {
                // This returns the same set that the write methods place in
                // Session.Instance.AllStaffOInfos, but it is read fresh from the database.
                return ctx.StaffInfoes.Where(s => s.IsDelete == 0).ToList();
            }
        }
    }
}
