/*
 * Manages a tree of system types linked through ParentId. Each method opens and disposes its own
 * context and rethrows any error unchanged. Deletion gathers each requested type with all its
 * descendants via the recursive GetChildrens. It removes them together only if no system record
 * references any of them. Modification updates the name and extension fields but leaves ParentId
 * as stored.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class SystemTypeService : ISystemTypeService
    {
        public int AddProductType(SystemType model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    db.SystemTypes.Add(model);
                    if (db.SaveChanges() > 0)
                    {
                        // Returns the key of the inserted row, which the save filled in.
                        return model.Id;
                    }
                    // Returned when the save reports no affected rows.
                    return -1;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool DeleteProductType(List<SystemType> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<SystemType> types = new List<SystemType>();
                    SystemType type = null;
                    foreach (var systemType in models)
                    {
                        // A requested Id that no longer exists aborts with false; nothing is
                        // removed because SaveChanges has not run.
                        type = db.SystemTypes.FirstOrDefault(dbc => dbc.Id == systemType.Id);
                        if (type == null)
                        {
                            return false;
                        }
                         types.Add(type);
                        List<SystemType> systemTypes = GetChildrens(type);
                        if (systemTypes != null)
                        {
                            types.AddRange(systemTypes);
                        }
                    }
                    // Checked only after the full set is gathered, so one referenced type anywhere
                    // in any requested subtree cancels the whole deletion.
                    foreach (var typ in types)
                    {
                        if (db.SystemInfoes.FirstOrDefault(d => d.TypeId == typ.Id) != null)
                        {
                            return false;
                        }
                    }
                    
                    // Re-fetches each collected type through db, because the descendants came from
                    // a separate context in GetChildrens and RemoveRange needs entities tracked by
                    // this one.
                    List<SystemType> deltets = new List<SystemType>();
                    types.ForEach(d =>
                    {
                        deltets.Add(db.SystemTypes.FirstOrDefault(dd => dd.Id == d.Id));
                    });
                    db.SystemTypes.RemoveRange(deltets);
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        public SystemType GetProductTypeById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.SystemTypes.FirstOrDefault(p => p.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<SystemType> GetProductTypes()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Materialized before the using block disposes the context.
                    return db.SystemTypes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        public bool IsHaveProductTypeName(string name)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Exact name match; true if any existing type has that name.
                    return db.SystemTypes.FirstOrDefault(p => p.TypeName == name) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool ModifyProductType(SystemType model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    SystemType type = db.SystemTypes.FirstOrDefault(p => p.Id == model.Id);
                    if (type == null)
                    {
                        return false;
                    }
                    type.Extend = model.Extend;
                    type.ExtendEx = model.ExtendEx;
                    // ParentId from the model is not copied, so this method cannot move a type
                    // under another parent.
                    type.TypeName = model.TypeName;
                    // True only when the save reports at least one affected row.
                    return db.SaveChanges() > 0;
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
        private List<SystemType> GetChildrens(SystemType deviceType) 
        {
            // Each call opens a new context, queries the direct children, then recurses into every
            // child, so the result lists all descendants with each level's children before their
            // own subtrees. Example: for A with children B and C, where C has child E, the result
            // is [B, C, E]. No children yields null instead of an empty list, and callers check
            // for it.
            SYLEROCarManagerEntities db = new SYLEROCarManagerEntities();
            List<SystemType> types = new List<SystemType>();

            var result = db.SystemTypes.Where(d=>d.ParentId==deviceType.Id).ToList();
            if (result == null||result.Count<=0)
            {
                return null;
            }
            else
            {
                types.AddRange(result);
                foreach (var item in result)
                {
                    List<SystemType> child = GetChildrens(item);
                    if (child !=null)
                    {
                        types.AddRange(child);
                    }
                }
                return types;
            }
        }
    }
}
