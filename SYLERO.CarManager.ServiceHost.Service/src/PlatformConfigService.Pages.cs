/*
 * Pages through platform car configuration records, each joined to its platform car, and tells
 * whether a car number already has a configuration. Both paging overloads build a single query
 * over the joined pairs and narrow it step by step. Each takes a staff id: if it is greater than
 * zero, that staff member's repair rights limit which records they see. Each returns the filtered
 * total through the out parameter and one page, newest Id first, converted with the full staff
 * list. Every call opens and disposes its own entity context.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : IPlatformConfigService
    {
        /// <summary>
        /// Filters by exact field matches from model. Zero ids and null or empty strings leave
        /// their filter off, and all active filters are combined with AND.
        /// </summary>
        public IEnumerable<PlatformCarConfigInfo> GetPlatformConfigsByPage(int pageIndex, int pageSize, PlatformCarConfigInfo model, out int totle)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    // Inner join on PlatformCarInfoId, so a configuration whose platform car row
                    // is missing never appears. The Id > 0 condition gives the later Where calls a
                    // query to build on.
                    var cars = context.PlatformCarInfoConfigs.Join(context.PlatformCarInfoes, c => c.PlatformCarInfoId, p => p.Id, (c, p) => new { c, p }).Where(cp => cp.c.Id > 0);
                    if (model.LoginStaffId > 0)
                    {
                        // Links the login staff member to a user through the staff number to read
                        // that user's RepairRight string.
                        var user = context.UserInfoes.Join(context.StaffInfoes, u => u.StaffNo, s => s.No, (u, s) => new { u.RepairRight, s.Id }).FirstOrDefault(s => s.Id == model.LoginStaffId);
                        // A plain substring test on the rights string: for example "3,1" contains
                        // "1" and passes, while "3,4" fails.
                        if (user.RepairRight.Contains(0.ToString()) || user.RepairRight.Contains(1.ToString()) || user.RepairRight.Contains(2.ToString()))
                        {
                            // Staff with those rights see their own applications plus any record
                            // whose Status is above zero; other staff see only their own.
                            cars = cars.Where(p => p.c.AplicationId == model.LoginStaffId || p.c.Status > 0);
                        }
                        else
                        {
                            cars = cars.Where(p => p.c.AplicationId == model.LoginStaffId);
                        }
                    }
                    // Text filters here use exact equality, unlike the substring search in the
                    // keyword overload.
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        cars = cars.Where(cp => cp.p.Name == model.Name);
                    }
                    if (!string.IsNullOrEmpty(model.FactoryName))
                    {
                        // FactoryName is compared against the FactoryName column.
                        cars = cars.Where(cp => cp.p.FactoryName == model.FactoryName);
                    }
                    if (model.FactoryId > 0)
                    {
                        cars = cars.Where(cp => cp.p.FactoryId == model.FactoryId);
                    }
                    if (!string.IsNullOrEmpty(model.Abbreviation))
                    {
                        cars = cars.Where(cp => cp.p.Abbreviation == model.Abbreviation);
                    }
                    if (!string.IsNullOrEmpty(model.Bogie))
                    {
                        cars = cars.Where(cp => cp.c.Bogie == model.Bogie);
                    }
                    if (!string.IsNullOrEmpty(model.CarNo))
                    {
                        cars = cars.Where(cp => cp.c.CarNo == model.CarNo);
                    }
                    if (!string.IsNullOrEmpty(model.Model))
                    {
                        cars = cars.Where(cp => cp.p.Model == model.Model);
                    }
                    if (model.TypId > 0)
                    {
                        cars = cars.Where(cp => cp.p.TypId == model.TypId);
                    }
                    // The total is counted after every filter but before paging, so callers can
                    // work out the page count. This is its own database query.
                    totle = cars.Count();
                    List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                    // The whole staff table is loaded once, so converting each row needs no
                    // further lookup.
                    List<StaffInfo> staffInfo = context.StaffInfoes.ToList();
                    // pageIndex starts at 1: with pageIndex 3 and pageSize 20 the query skips 40
                    // rows and takes 20, giving the 41st to 60th newest rows.
                    cars.OrderByDescending(cp => cp.c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p =>
                    {
                        results.Add(ConverToPlatformCarInfoConfig(p.c, p.p, staffInfo));
                    });
                    return results;
                }
            }
            catch
            {
                // Rethrows unchanged and keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Keyword overload: carId picks a single platform car, and staffId applies the same rights
        /// rule as the model overload.
        /// </summary>
        public IEnumerable<PlatformCarConfigInfo> GetPlatformConfigsByPage(int pageIndex, int pageSize, string key, int carId, int staffId, out int totle)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    var cars = context.PlatformCarInfoConfigs.Join(context.PlatformCarInfoes, c => c.PlatformCarInfoId, p => p.Id, (c, p) => new { c, p }).Where(cp => cp.c.Id > 0);
                    if (carId > 0)
                    {
                        cars = cars.Where(d => d.p.Id == carId);
                    }
                    if (staffId > 0)
                    {
                        var user = context.UserInfoes.Join(context.StaffInfoes, u => u.StaffNo, s => s.No, (u, s) => new { u.RepairRight, s.Id }).FirstOrDefault(s => s.Id == staffId);
                        if (user.RepairRight.Contains(0.ToString()) || user.RepairRight.Contains(1.ToString()) || user.RepairRight.Contains(2.ToString()))
                        {
                            cars = cars.Where(p => p.c.AplicationId == staffId || p.c.Status > 0);
                        }
                        else
                        {
                            cars = cars.Where(p => p.c.AplicationId == staffId);
                        }
                    }
                    // A record matches if the key is a substring of any of six text columns, four
                    // from the car and two from the configuration.
                    if (!string.IsNullOrEmpty(key))
                    {
                        cars = cars.Where(cp => cp.p.Name.Contains(key) || cp.p.Abbreviation.Contains(key) || cp.p.FactoryName.Contains(key) || cp.p.Model.Contains(key)
                                || cp.c.Bogie.Contains(key) || cp.c.CarNo.Contains(key));
                    }
                    totle = cars.Count();
                    List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                    List<StaffInfo> staffInfos = context.StaffInfoes.ToList();
                    cars.OrderByDescending(cp => cp.c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p =>
                    {
                        results.Add(ConverToPlatformCarInfoConfig(p.c, p.p, staffInfos));
                    });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns true when at least one configuration has exactly this car number.
        /// </summary>
        public bool IsHavePlatformConfig(string carno)
        {
            try
            {
                using (var context = new SYLEROCarManagerEntities())
                {
                    return context.PlatformCarInfoConfigs.FirstOrDefault(c => c.CarNo == carno) != null;
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
