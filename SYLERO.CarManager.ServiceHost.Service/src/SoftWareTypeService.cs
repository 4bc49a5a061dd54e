/*
 * Manages a tree of software categories stored through the entity context, where each row's
 * ParentId points at its parent category. Every public method opens and disposes its own context,
 * so calls share no state and returned entities are detached. Deletion and re-parenting both walk
 * the subtree through the recursive GetChildrens. Deletion removes a category with all its
 * descendants, but only when none of them has software records. Modification refuses a parent that
 * would make the tree loop. Each catch block rethrows the exception unchanged.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using System;
using System.Collections.Generic;
using System.Linq;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public class SoftWareTypeService : ISoftWareTypeService
    {
        public int AddSofrtWareType(SoftWareType model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    db.SoftWareTypes.Add(model);
                    if (db.SaveChanges() > 0)
                    {
                        // Returns the key of the added row, which the save filled in.
                        return model.Id;
                    }
                    // Reached only when the save reports no affected rows; database errors arrive
                    // as exceptions instead.
                    return -1;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool DeletSofrtWareType(List<SoftWareType> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<SoftWareType> types = new List<SoftWareType>();
                    SoftWareType type = null;
                    // Collects each requested category plus its whole subtree; an id not found
                    // aborts with false before anything is removed, since SaveChanges has not run
                    // yet.
                    foreach (var softType in models)
                    {
                        type = db.SoftWareTypes.FirstOrDefault(dbc => dbc.Id == softType.Id);
                        if (type == null)
                        {
                            return false;
                        }
                        types.Add(type);
                        List<SoftWareType> softWareTypes = GetChildrens(type);
                        if (softWareTypes != null)
                        {
                            types.AddRange(softWareTypes);
                        }
                    }
                    // A category or descendant still referenced by any software record blocks the
                    // whole batch, so either the full set is deleted or nothing is.
                    foreach (var typ in types)
                    {
                        if (db.SoftWareInfoes.FirstOrDefault(s => s.TypeId == typ.Id) != null)
                        {
                            return false;
                        }
                    }

                    // GetChildrens loads its rows through a separate context, so each entity is
                    // looked up again by Id to get an instance tracked by db, which RemoveRange
                    // needs.
                    List<SoftWareType> deltets = new List<SoftWareType>();
                    types.ForEach(d =>
                    {
                        deltets.Add(db.SoftWareTypes.FirstOrDefault(dd => dd.Id == d.Id));
                    });
                    db.SoftWareTypes.RemoveRange(deltets);
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }
        public SoftWareType GetSofrtWareTypeById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.SoftWareTypes.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<SoftWareType> GetSofrtWareTypes()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // ToList runs the query while the context is still open; returning the
                    // deferred query would fail once the using block disposes the context.
                    return db.SoftWareTypes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        public bool IsHaveSofrtWareType(string typeName)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Exact match on TypeName, true when at least one category already uses the
                    // name.
                    return db.SoftWareTypes.FirstOrDefault(d => d.TypeName == typeName) != null ? true : false;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool ModifySofrtWareType(SoftWareType model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    SoftWareType softWareType = db.SoftWareTypes.FirstOrDefault(d => d.Id == model.Id);
                    if (softWareType == null)
                    {
                        return false;
                    }
                    // These assignments come before the parent check, but when that check fails
                    // the method returns without SaveChanges, so they are discarded with the
                    // context.
                    softWareType.Extend = model.Extend;
                    softWareType.ExtendEx = model.ExtendEx;
                    // ParentId may not point to the category itself or to any of its descendants.
                    List<SoftWareType> childrens = GetChildrens(softWareType);
                    // Example: with A the parent of B, moving A under B fails because B is among
                    // A's descendants; keeping the parent chain free of loops is what lets the
                    // recursion in GetChildrens end.
                    if (model.ParentId == model.Id || (childrens != null && childrens.Any(c => c.Id == model.ParentId)))
                    {
                        return false;
                    }
                    softWareType.ParentId = model.ParentId;
                    softWareType.TypeName = model.TypeName;
                    // True even when the save changes no rows, e.g. when every submitted value
                    // equals the stored one.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<SoftWareInfo> GetSoftWareInfosByTypeId(int typeId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Null fields are replaced with defaults (0, or DateTime.MinValue for
                    // OperaTime) only on the returned objects; no save follows, so the stored rows
                    // keep their nulls.
                    List<SoftWareInfo> infoes = db.SoftWareInfoes.Where(d => d.TypeId == typeId).ToList();
                    infoes.ForEach(s =>
                    {
                        s.Extend = !s.Extend.HasValue ? 0 : s.Extend;
                    });
                    infoes.ForEach(s =>
                    {
                        s.IsDelete = !s.IsDelete.HasValue ? 0 : s.IsDelete;
                        s.StaffId = !s.StaffId.HasValue ? 0 : s.StaffId;
                        s.OperaTime = !s.OperaTime.HasValue ? DateTime.MinValue : s.OperaTime;
                        s.Extend = !s.Extend.HasValue ? 0 : s.Extend;
                        s.FileSize = !s.FileSize.HasValue ? 0 : s.FileSize;
                    });
                    return infoes;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 获取子集
        /// </summary>
        private List<SoftWareType> GetChildrens(SoftWareType deviceType)
        {
            // Collects every descendant of the given category: direct children first, then each
            // child's subtree in turn. Example: if A has children B and C and B has child D, the
            // call for A yields [B, C, D]. A category with no children gives null rather than an
            // empty list, which is why every caller checks for null.
            SYLEROCarManagerEntities db = new SYLEROCarManagerEntities();
            List<SoftWareType> types = new List<SoftWareType>();

            var result = db.SoftWareTypes.Where(d => d.ParentId == deviceType.Id).ToList();
            if (result == null || result.Count <= 0)
            {
                return null;
            }
            else
            {
                types.AddRange(result);
                foreach (var item in result)
                {
                    List<SoftWareType> child = GetChildrens(item);
                    if (child != null)
                    {
                        types.AddRange(child);
                    }
                }
                return types;
            }
        }
    }
}
