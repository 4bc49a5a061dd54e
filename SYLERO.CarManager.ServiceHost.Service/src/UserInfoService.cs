/*
 * Provides the user account operations of the service host: login, paged and filtered user lists,
 * single lookups, create, update, password change, duplicate checks, bulk delete, and checks of
 * whether a staff member leads a team or project. Each method opens its own
 * SYLEROCarManagerEntities context in a using block, so no state is kept between calls and no call
 * order is required. Most read methods normalise the loaded user rows before returning them: a
 * null ProductRight becomes an empty string, and a null or zero StaffId is replaced through a
 * lookup in StaffInfoes. Every method rethrows any exception unchanged to its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Implements IService.IUserInfoService with the database as its only store, so every method's
    /// result reflects the rows committed at the moment of the call.
    /// </summary>
    public class UserInfoService : IService.IUserInfoService
    {
        public SYLERO.CarManager.ServiceHost.Entity.UserInfo Login(string userName, string passWord)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Matches both the user name and the password exactly inside the query, so a
                    // wrong password and an unknown user both end in a null result.
                    var user = (from ui in db.UserInfoes
                                where ui.UserName == userName && ui.PassWord == passWord
                                select ui).FirstOrDefault();
                    if (user == null)
                        return null;
                    else
                    {
                        var staff = (from st in db.StaffInfoes
                                     where st.Id == user.StaffId && st.IsDelete != 1
                                     select st).FirstOrDefault();
                        // A nonzero StaffId is kept; a null or 0 one becomes the Id of the
                        // non-deleted staff row the lookup found, or 0 if none was found. No
                        // SaveChanges follows, so only the returned object changes.
                        user.StaffId = user.StaffId == null || user.StaffId == 0 ? (staff == null ? 0 : staff.Id) : user.StaffId;
                        return user;
                    }
                   
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<SYLERO.CarManager.ServiceHost.Entity.UserInfo> GetUsersByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Only users with Right above 0 or exactly -1 are listed. Typing the variable
                    // as IEnumerable makes Count, the loop and the paging below each enumerate the
                    // query and then work in memory.
                    IEnumerable<UserInfo> user = from ui in db.UserInfoes
                               where ui.Right>0 || ui.Right == -1
                               select ui;
                    List<UserInfo> Lst;
                    if (string.IsNullOrEmpty(key))
                    {
                        // The total counts every listed user, not just the page, so the caller can
                        // work out how many pages exist.
                        totle = user.Count();
                        foreach (UserInfo l in user)
                        {
                            l.ProductRight = l.ProductRight == null ? "" : l.ProductRight;
                            l.Right = l.Right;
                            var staff = (from st in db.StaffInfoes
                                         where st.Id == l.StaffId && st.IsDelete != 1
                                         select st).FirstOrDefault();
                            l.StaffId = l.StaffId == null || l.StaffId == 0 ? (staff == null ? 0 : staff.Id) : l.StaffId;
                        }
                        // Pages are 1-based and ordered by ascending Id: pageIndex 3 with pageSize
                        // 10 skips 20 users and returns users 21 to 30. A pageIndex of 0 or less
                        // gives a skip count of 0 or below, which Enumerable.Skip treats as
                        // skipping nothing.
                        Lst = user.OrderBy(u => u.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    else
                    {
                        // Keeps users whose user name, mobile phone, person name, phone or email
                        // contains the key. Each field is null-checked first, and the match runs
                        // in memory as a case-sensitive substring test.
                        var u = user.Where(User => (User.UserName != null && User.UserName.Contains(key)) || (User.MobilePhone != null && User.MobilePhone.Contains(key)) || (User.PersonName != null && User.PersonName.Contains(key)) || (User.Phone != null && User.Phone.Contains(key)) || (User.Email != null && User.Email.Contains(key)));
                        totle = u.Count();
                        foreach (UserInfo l in u)
                        {
                            l.ProductRight = l.ProductRight == null ? "" : l.ProductRight;
                            l.Right = l.Right;
                            var staff = (from st in db.StaffInfoes
                                         where st.Id == l.StaffId && st.IsDelete != 1
                                         select st).FirstOrDefault();
                            l.StaffId = l.StaffId == null || l.StaffId == 0 ? (staff == null ? 0 : staff.Id) : l.StaffId;
                        }
                        Lst = u.OrderBy(User => User.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    return Lst;
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The fields of user act as filters, and sentinel values switch a filter off: -1 for
        /// Gender and Type, 0 for Age, null or DateTime.MinValue for BirthDay, empty for strings,
        /// and also "0" or "-1" for ProductRight and RepairRight. user must not be null.
        /// </summary>
        public IEnumerable<SYLERO.CarManager.ServiceHost.Entity.UserInfo> GetUsersByPage(int pageIndex, int pageSize, SYLERO.CarManager.ServiceHost.Entity.UserInfo user, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {

                    // Unlike the key-based overload, users stays an IQueryable here, so each Where
                    // below is added to the database query.
                    var users = from ui in db.UserInfoes
                                where ui.Right>0 || ui.Right == -1
                                select ui;

                    if (user.Gender != -1)
                        users = users.Where(u => u.Gender == user.Gender);
                    if (user.Type != -1)
                        users = users.Where(u => u.Type == user.Type);
                    // ProductRight is matched as a substring of the stored value, while UserName,
                    // Email, PersonName and the phone numbers must match exactly.
                    if (!string.IsNullOrEmpty(user.ProductRight) && user.ProductRight != "0"&&user.ProductRight!="-1")
                        users = users.Where(u => u.ProductRight.Contains(user.ProductRight));
                    if (!string.IsNullOrEmpty(user.UserName))
                        users = users.Where(u => u.UserName == user.UserName);
                    if (user.Age != 0)
                        users = users.Where(u => u.Age == user.Age);
                    if (user.BirthDay != null && user.BirthDay != DateTime.MinValue)
                        users = users.Where(u => u.BirthDay == user.BirthDay);
                    if (!string.IsNullOrEmpty(user.Email))
                        users = users.Where(u => u.Email == user.Email);
                    if (!string.IsNullOrEmpty(user.PersonName))
                        users = users.Where(u => u.PersonName == user.PersonName);
                    if (!string.IsNullOrEmpty(user.Phone))
                        users = users.Where(u => u.Phone == user.Phone);
                    if (!string.IsNullOrEmpty(user.MobilePhone))
                        users = users.Where(u => u.MobilePhone == user.MobilePhone);
                    if (!string.IsNullOrEmpty(user.RepairRight) && user.RepairRight != "0" && user.RepairRight != "-1")
                        users = users.Where(u => u.RepairRight.Contains(user.RepairRight));

                    totle = users.Count();

                    foreach (UserInfo l in users)
                    {
                        l.ProductRight = l.ProductRight == null ? "" : l.ProductRight;
                        l.Right = l.Right;
                        var staff = (from st in db.StaffInfoes
                                     where st.Id == l.StaffId && st.IsDelete != 1
                                     select st).FirstOrDefault();
                        l.StaffId = l.StaffId == null || l.StaffId == 0 ? (staff == null ? 0 : staff.Id) : l.StaffId;
                    }

                    // Same 1-based paging as the key overload, but newest Id first, and run as
                    // part of the database query.
                    return users.OrderByDescending(u => u.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                }

            }
            catch
            {
                throw;
            }
        }


        public UserInfo GetUserInfoById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var user = (from u in db.UserInfoes
                               where u.Id == id
                                select u).FirstOrDefault();
                    if (user == null)
                        return null;
                    // Applies the same ProductRight and StaffId normalisation as the list methods,
                    // so a single user looks like one taken from a page.
                    user.ProductRight = user.ProductRight == null ? "" : user.ProductRight;
                    user.Right = user.Right;
                    var staff = (from st in db.StaffInfoes
                                 where st.Id == user.StaffId && st.IsDelete != 1
                                 select st).FirstOrDefault();
                    user.StaffId = user.StaffId == null || user.StaffId == 0 ? (staff == null ? 0 : staff.Id) : user.StaffId;
                    return user;

                }
            }
            catch
            {
                throw;
            }
        }

        public bool AddUserInfo(UserInfo user)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    db.UserInfoes.Add(user);
                    // Returns true only when SaveChanges reports exactly one written row.
                    return db.SaveChanges() == 1;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Copies the editable fields onto the stored row found by Id and returns false if no row
        /// has that Id. Fields not assigned below, such as StaffNo, keep their stored values.
        /// </summary>
        public bool ModyfyUserInfo(SYLERO.CarManager.ServiceHost.Entity.UserInfo user)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var useritem = (from u in db.UserInfoes
                                    where u.Id == user.Id
                                    select u).FirstOrDefault();
                    if (useritem == null)
                        return false;
                    useritem.Age = user.Age;
                    useritem.BirthDay = user.BirthDay;
                    useritem.Email = user.Email;
                    useritem.Extend = user.Extend;
                    useritem.ExtendEx = user.ExtendEx;
                    useritem.Gender = user.Gender;
                    useritem.MobilePhone = user.MobilePhone;
                    useritem.PassWord = user.PassWord;
                    useritem.Phone = user.Phone;
                    useritem.Picture = user.Picture;
                    useritem.Right = user.Right;
                    useritem.Type = user.Type;
                    useritem.UserName = user.UserName;
                    useritem.ProductRight = user.ProductRight;
                    useritem.PersonName = user.PersonName;
                    useritem.RepairRight = user.RepairRight;
                    useritem.StaffId = user.StaffId;
                    // A StaffId that is null, 0 or negative is resolved from the non-deleted staff
                    // row whose No equals user.StaffNo. If no such row exists, the copied StaffId
                    // is saved as it is.
                    if (user.StaffId <= 0||user.StaffId==null)
                    {
                        var staff = (from s in db.StaffInfoes
                                     where s.IsDelete != 1 && s.No == user.StaffNo
                                  select s).FirstOrDefault();
                        if (staff != null)
                            useritem.StaffId = staff.Id;
                    }



                    // SaveChanges returns 0 when nothing changed, so this is true whenever saving
                    // does not throw.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }


        }
        public bool ChangePassword(SYLERO.CarManager.ServiceHost.Entity.UserInfo user)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Finds the account by user name, not by Id; if several rows share the name,
                    // only the first one returned is updated.
                    var useritem = (from u in db.UserInfoes
                                    where u.UserName == user.UserName
                                    select u).FirstOrDefault();
                    if (useritem == null)
                        return false;
                    useritem.PassWord = user.PassWord;
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns 1 when the user name is already taken, 2 when the name is free but another user
        /// already has the same non-empty StaffNo, and 0 otherwise. The name check wins when both
        /// match.
        /// </summary>
        public int IsHaveUser(UserInfo user)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var useritem = (from u in db.UserInfoes
                                    where u.UserName == user.UserName
                                    select u).FirstOrDefault();
                    if (useritem != null)
                    {
                        return 1;
                    }

                    if (!string.IsNullOrEmpty(user.StaffNo))
                    {
                        useritem = (from u in db.UserInfoes
                                    where u.StaffNo == user.StaffNo
                                    select u).FirstOrDefault();
                    }
                    if (useritem != null)
                    {
                        return 2;
                    }
                    return 0;
                }
            }
            catch
            {
                throw;
            }
        }


        public bool DeleteUserInfo(List<UserInfo> users)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<UserInfo> dbusers = new List<UserInfo>();
                    // Each input user is looked up by Id in this context. Ids with no row are
                    // skipped, so only rows that exist are removed.
                    users.ForEach(u =>
                    {
                        UserInfo item = (from dbuser in db.UserInfoes
                                where dbuser.Id == u.Id
                                         select dbuser).FirstOrDefault();
                        if (item != null)
                            dbusers.Add(item);
                    });
                    db.UserInfoes.RemoveRange(dbusers);
                    // The deletions are committed even when this returns false. For example,
                    // passing 3 users of which one no longer exists deletes 2 rows and returns
                    // false because 2 is not 3.
                    return db.SaveChanges() == users.Count();
                }
            }
            catch
            {
                throw;
            }
        }

        public bool IsProductCharger(int staffId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // True when any TeamMenbers row links this staff Id with IsCharger equal to 1.
                    return (from u in db.TeamMenbers where u.StaffId == staffId && u.IsCharger == 1 select u).FirstOrDefault() == null ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool IsProjectCharger(int staffId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Loads every ProjectManagements row and checks it in memory, because
                    // PersonInChargeId holds a comma-separated list of staff Ids.
                    foreach(var item in db.ProjectManagements)
                    {
                        foreach (var k in item.PersonInChargeId.Split(','))
	                    {
                            // Compares whole tokens as text: with PersonInChargeId "12,5", staff 5
                            // matches the token "5", while staff 1 matches no token. A token with
                            // spaces, such as " 5", does not match.
                            if(k==staffId+"")
                                return true;
	                    }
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
        /// Fills in the null or zero StaffId of every user in one pass and commits everything with
        /// a single SaveChanges. It returns true unless saving throws.
        /// </summary>
        public bool SetStaffId()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    foreach (var user in db.UserInfoes)
                    {
                        if (user.StaffId == 0 || user.StaffId==null)
                        {
                            // The first attempt needs both the staff number and the person's name
                            // to match a non-deleted staff row, and assigns it only when exactly
                            // one row matches.
                            var staff = db.StaffInfoes.Where(s => s.No == user.StaffNo && s.Name == user.PersonName&& s.IsDelete != 1);
                            if (staff.Count() == 1)
                                user.StaffId = staff.ToList()[0].Id;
                            else
                            {
                                // The fallback matches on name alone and requires IsDelete to
                                // equal 0. If this also finds zero or several rows, the user's
                                // StaffId stays unchanged.
                                staff = db.StaffInfoes.Where(s => s.Name == user.PersonName && s.IsDelete==0);
                                if (staff.Count() == 1)
                                    user.StaffId = staff.ToList()[0].Id;
                            }
                        }
                    }
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
