/*
 * Stores and reads car records in the PlatformCarInfoes table and maps them to and from the
 * ResPlatformCarInfo model. Each public method opens its own database context in a using block,
 * runs one query or change, and disposes it, so no state is shared between calls. Reads go through
 * ConverToResPlatformCarInfo, which receives the PlatformCarTypes list loaded once per call to
 * fill in each record's type name. Writes either build a new entity with ConverToPlatformCarInfo
 * or copy fields onto a row loaded in the same context. Exceptions from the context are rethrown
 * unchanged.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class PlatformCarInfoService : IPlatformCarInfoService
    {
        public bool AddPlatformCarInfo(ResPlatformCarInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    db.PlatformCarInfoes.Add(this.ConverToPlatformCarInfo(model));
                    // SaveChanges returns the number of rows written, so a successful insert of
                    // one record gives true.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool DeletePlatformCarInfo(List<ResPlatformCarInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<PlatformCarInfo> platformCarInfos = new List<PlatformCarInfo>();
                    models.ForEach(p =>
                    {
                        // An Id with no matching row is skipped.
                        PlatformCarInfo platformCarInfo = db.PlatformCarInfoes.FirstOrDefault(dbs => dbs.Id == p.Id);
                        if (platformCarInfo != null)
                        {
                            platformCarInfos.Add(platformCarInfo);
                        }
                    });
                    db.PlatformCarInfoes.RemoveRange(platformCarInfos);
                    // Returns false when nothing was removed, for example when the list is empty
                    // or no Id matched a row.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        public ResPlatformCarInfo GetPlatformCarInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    PlatformCarInfo platformcarInfo = db.PlatformCarInfoes.FirstOrDefault(p => p.Id == id);
                    // A missing Id gives null rather than an exception, so callers must check the
                    // result.
                    if (platformcarInfo == null)
                    {
                        return null;
                    }
                    // All types are loaded so the converter can look up the single record's type
                    // name in memory.
                    return this.ConverToResPlatformCarInfo(platformcarInfo, db.PlatformCarTypes.ToList());
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<ResPlatformCarInfo> GetPlatformCarInfosByPage(int pageIndex, int pageSize, string key, int typeId, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The base query takes every row with a positive Id, which is the unfiltered
                    // listing.
                    IQueryable<PlatformCarInfo> q = db.PlatformCarInfoes.Where(p => p.Id > 0);
                    if (typeId != 0)
                    {
                        // This replaces the base query rather than narrowing it, so a nonzero
                        // typeId makes the key search ignored.
                        q = db.PlatformCarInfoes.Where(d => d.TypId == typeId);
                    }
                    else if (!string.IsNullOrEmpty(key))
                    {
                        // The key is a substring match on name, abbreviation or factory name; any
                        // one matching field includes the row.
                        q = db.PlatformCarInfoes.Where(p => p.Name.Contains(key)
                        || p.Abbreviation.Contains(key) || p.FactoryName.Contains(key));
                    }

                    // The total counts every matching row before paging, so the caller can work
                    // out the number of pages.
                    totle = q.Count();
                    List<ResPlatformCarInfo> results = new List<ResPlatformCarInfo>();
                    // Types are read once per page and passed to the converter, avoiding a query
                    // per row.
                    List<PlatformCarType> platcarTypes = db.PlatformCarTypes.ToList();
                    // Pages start at 1: pageIndex 3 with pageSize 10 skips 20 rows and takes Ids
                    // ranked 21 to 30 in descending Id order, so the newest records come first.
                    q.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p =>
                    {
                        results.Add(this.ConverToResPlatformCarInfo(p, platcarTypes));
                    });
                    return results;
                }
            }
            catch
            {
                throw;
            }

        }

        public IEnumerable<ResPlatformCarInfo> GetPlatformCarInfosByPage(int pageIndex, int pageSize, ResPlatformCarInfo model, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // This overload always filters on TypeId, so a TypeId of 0 matches only rows
                    // whose TypId is 0; the later filters narrow it further.
                    IQueryable<PlatformCarInfo> q = db.PlatformCarInfoes.Where(s => s.TypId == model.TypeId);
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        // Name is an exact match here, unlike the substring search in the other
                        // overload.
                        q = q.Where(s => s.Name == model.Name);
                    }
                    if (!string.IsNullOrEmpty(model.FactoryName))
                    {
                        // FactoryName is matched against the FactoryName column.
                        q = q.Where(s => s.FactoryName == model.FactoryName);
                    }
                    // A FactoryId of 0 or less means no factory filter.
                    if (model.FactoryId > 0)
                    {
                        q = q.Where(s => s.FactoryId == model.FactoryId);
                    }
                    // Counted after all filters and before paging, giving the total for the
                    // caller's pager.
                    totle = q.Count();
                    List<ResPlatformCarInfo> results = new List<ResPlatformCarInfo>();
                    List<PlatformCarType> platcarTypes = db.PlatformCarTypes.ToList();
                    q.OrderByDescending(s => s.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList().ForEach(p =>
                    {
                        results.Add(this.ConverToResPlatformCarInfo(p, platcarTypes));
                    });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool IsHavePlatformCarInfo(string name)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {

                    // Exact name match; true when at least one row has this name.
                    return db.PlatformCarInfoes.FirstOrDefault(p => p.Name == name) != null;
                }
            }
            catch
            {
                throw;
            }

        }

        public bool ModifyPlatformCarInfo(ResPlatformCarInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    PlatformCarInfo platformCarInfo = db.PlatformCarInfoes.FirstOrDefault(p => p.Id == model.Id);
                    if (platformCarInfo == null)
                    {
                        // An unknown Id returns false and nothing is written.
                        return false;
                    }
                    platformCarInfo.FactoryId = model.FactoryId;
                    platformCarInfo.FactoryName = model.FactoryName;
                    platformCarInfo.Name = model.Name;
                    platformCarInfo.Model = model.Model;
                    platformCarInfo.Abbreviation = model.Abbreviation;
                    platformCarInfo.TypId = model.TypeId;
                    // The comparison is >= 0, so the update reports success even when the new
                    // values equal the stored ones and no row changes.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        #region Fun
        /// <summary>
        /// Builds the outgoing model; FactoryId and TypId are read with .Value, so a row with
        /// either column null throws InvalidOperationException. A TypId with no entry in
        /// platcarTypes yields an empty PlatTypeName instead of failing.
        /// </summary>
        private ResPlatformCarInfo ConverToResPlatformCarInfo(PlatformCarInfo model, List<PlatformCarType> platcarTypes)
        {
            PlatformCarType platTypes = platcarTypes.FirstOrDefault(t => t.Id == model.TypId);
            return new ResPlatformCarInfo()
            {
                FactoryId = model.FactoryId.Value,
                FactoryName = model.FactoryName,
                Id = model.Id,
                Model = model.Model,
                Name = model.Name,
                Abbreviation = model.Abbreviation,
                TypeId = model.TypId.Value,
                PlatTypeName = platTypes == null ? "" : platTypes.TypeName
            };
        }

        /// <summary>
        /// Copies every field, including Id, onto a new untracked entity that AddPlatformCarInfo
        /// then adds to the context.
        /// </summary>
        private PlatformCarInfo ConverToPlatformCarInfo(ResPlatformCarInfo model)
        {
            return new PlatformCarInfo()
            {
                FactoryId = model.FactoryId,
                FactoryName = model.FactoryName,
                Id = model.Id,
                Model = model.Model,
                Name = model.Name,
                Abbreviation = model.Abbreviation,
                TypId = model.TypeId
            };
        }
        #endregion
    }
}
