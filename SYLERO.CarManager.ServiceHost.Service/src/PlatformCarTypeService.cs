/*
 * Manages a tree of car types in PlatformCarTypes, where each type points to its parent through
 * ParentId, and lists the car records filed under a type. Each public method uses its own
 * short-lived context, and GetChildrens walks the tree recursively to collect every descendant of
 * a type. Deletion uses that walk to remove a type along with its whole subtree, and only when no
 * car record refers to any of them. Modification uses it to keep a type from becoming its own
 * ancestor. Entities are returned as the context loaded them.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class PlatformCarTypeService : IPlatformCarTypeService
    {
        public int AddPlatformCarType(PlatformCarType model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    db.PlatformCarTypes.Add(model);

                    // Returns the new row's key on success and -1 when nothing was written.
                    if (db.SaveChanges() > 0)
                    {
                        // The context fills in the new row's Id on the model after the insert.
                        return model.Id;
                    }

                    return -1;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Every listed type is removed together with all its descendants, or none are: the method
        /// returns false before saving when any Id is unknown or any collected type still has car
        /// records.
        /// </summary>
        public bool DeletPlatformCarType(List<PlatformCarType> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    List<PlatformCarType> deviceTypes = new List<PlatformCarType>();
                    PlatformCarType deviceType = null;
                    foreach (var platType in models)
                    {
                        deviceType = db.PlatformCarTypes.FirstOrDefault(dbc => dbc.Id == platType.Id);
                        if (deviceType == null)
                        {
                            // One unknown Id aborts the whole request before anything is removed.
                            return false;
                        }
                        deviceTypes.Add(deviceType);
                        // With types A, B under A and C under B, deleting A collects A, B and C.
                        var childrens = GetChildrens(deviceType);
                        if (childrens != null)
                        {
                            deviceTypes.AddRange(childrens);
                        }

                    }

                    // A car record pointing at any type in the subtree blocks the delete, so
                    // records never point to a removed type.
                    foreach (var typ in deviceTypes)
                    {
                        var dd = db.PlatformCarInfoes.FirstOrDefault(d => d.TypId == typ.Id);
                        if (dd != null)
                        {
                            return false;
                        }
                    }

                    // GetChildrens loads its entities through a separate context, so each type is
                    // looked up again here to get the instance this context tracks before
                    // RemoveRange.
                    List<PlatformCarType> deltets = new List<PlatformCarType>();
                    deviceTypes.ForEach(d =>
                    {
                        deltets.Add(db.PlatformCarTypes.FirstOrDefault(dd => dd.Id == d.Id));
                    });
                    db.PlatformCarTypes.RemoveRange(deltets);
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        public PlatformCarType GetPlatformCarTypeById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.PlatformCarTypes.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<PlatformCarType> GetPlatformCarTypes()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.PlatformCarTypes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        public bool IsHavePlatformCarType(string typeName)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.PlatformCarTypes.FirstOrDefault(d => d.TypeName == typeName) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Only TypeName and ParentId wait on the cycle check; Extend and ExtendEx are set first
        /// but are lost with the context when the check fails.
        /// </summary>
        public bool ModifyPlatformCarType(PlatformCarType model)
        {
            try
            {

                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    PlatformCarType deviceType = db.PlatformCarTypes.FirstOrDefault(d => d.Id == model.Id);

                    if (deviceType == null)
                    {
                        return false;
                    }
                    deviceType.Extend = model.Extend;
                    deviceType.ExtendEx = model.ExtendEx;
                    var childrens = GetChildrens(deviceType);
                    // Rejects a parent that is the type itself or one of its descendants;
                    // otherwise the tree would form a loop and GetChildrens would recurse forever.
                    if (model.ParentId == deviceType.Id || (childrens != null && childrens.Any(c => c.Id == model.ParentId)))
                    {
                        return false;
                    }
                    deviceType.ParentId = model.ParentId;
                    deviceType.TypeName = model.TypeName;
                    // The >= 0 test reports success even when the values were already stored.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }


        public IEnumerable<PlatformCarInfo> GetPlatformCarInfoByTypeId(int typeId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.PlatformCarInfoes.Where(c => c.TypId == typeId).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取子类型
        /// </summary>
        private List<PlatformCarType> GetChildrens(PlatformCarType deviceType)
        {
            // Each recursive call opens its own context, separate from the caller's.
            SYLEROCarManagerEntities db = new SYLEROCarManagerEntities();

            List<PlatformCarType> resDeviceTypes = new List<PlatformCarType>();
            List<PlatformCarType> childrens = db.PlatformCarTypes.Where(d => d.ParentId == deviceType.Id).ToList();
            // No children gives null rather than an empty list, which is why every caller checks
            // for null.
            if (childrens == null || childrens.Count <= 0)
            {
                return null;
            }

            resDeviceTypes.AddRange(childrens);
            // Direct children come first, then each child's subtree in turn: A with children B and
            // D, and C under B, gives B, D, C.
            foreach (var children in childrens)
            {
                var subchildrens = GetChildrens(children);
                if (subchildrens != null)
                {
                    resDeviceTypes.AddRange(subchildrens);
                }

            }

            return resDeviceTypes;


        }
    }
}
