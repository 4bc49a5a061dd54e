/*
 * Reads and writes factory records through the SYLEROCarManagerEntities context, which each method
 * creates in a using block and disposes when it returns, so nothing tracked carries over between
 * calls. The add, delete and modify paths reload the whole table into
 * Session.Instance.AllFactoryInfos after their changes, which keeps that shared list in step with
 * writes made through this class. The paging methods order by Id descending, skip pageSize *
 * (pageIndex - 1) rows and pass the filtered total back through the out parameter. Every catch
 * block rethrows, so exceptions reach the caller unchanged.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 工厂业务
    /// </summary>
    public class FactoryService : IService.IFactoryService
    {
        /// <summary>
        /// 添加工厂数据
        /// </summary>
        /// <param name="model">工厂数据实体</param>
        public int AddFactoryInfo(FactoryInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    db.FactoryInfoes.Add(model);
                    // SaveChanges returns the number of entries written. Only a count of exactly 1
                    // counts as success. Any other count returns 0 and skips the cache reload.
                    if (db.SaveChanges() == 1)
                    {
                        // The cache is replaced with a fresh list of every row, not patched with
                        // the new one.
                        Session.Instance.AllFactoryInfos = db.FactoryInfoes.ToList();
                        // Returns the Id of the row just added.
                        return model.Id;
                    }
                    return 0;
                }
            }
            catch
            {
                // A bare throw rethrows the same exception with its original stack trace. No
                // method in this class handles errors itself.
                throw;
            }
        }

        /// <summary>
        /// 批量删除工厂数据
        /// </summary>
        /// <param name="models">工厂数据实体</param>
        public bool DeleteFactoryInfo(List<FactoryInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Matches are gathered first so that all removals go to the database in one
                    // SaveChanges call.
                    List<FactoryInfo> factoryInfos = new List<FactoryInfo>();
                    models.ForEach(f =>
                    {
                        // An id with no matching row is skipped, which leaves fewer deletes than
                        // models.Count(). Each id costs one database round trip.
                        FactoryInfo factoryInfo = db.FactoryInfoes.FirstOrDefault(dbf => dbf.Id == f.Id);
                        if (factoryInfo != null)
                        {
                            factoryInfos.Add(factoryInfo);
                        }
                    });
                    // If two models share an id, FirstOrDefault hands back the same tracked
                    // instance twice. The row is then deleted only once.
                    db.FactoryInfoes.RemoveRange(factoryInfos);
                    int count = db.SaveChanges();
                    // The cache is reloaded whatever the outcome, because any deletes that
                    // succeeded are already committed.
                    Session.Instance.AllFactoryInfos = db.FactoryInfoes.ToList();
                    // With 3 models where one id has no row, count is 2 and the method returns
                    // false, but those 2 rows stay deleted. An empty list gives 0 == 0 and returns
                    // true.
                    return count == models.Count();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据编号获取工厂信息
        /// </summary>
        /// <param name="no">工厂编号</param>
        public FactoryInfo GetFactoryInfoByNo(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Returns null when no row has this number, and only the first row if several
                    // do.
                    return db.FactoryInfoes.FirstOrDefault(f => f.FactoryNo == no);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据工厂ID获取工厂信息
        /// </summary>
        /// <param name="id">工厂ID</param>
        public FactoryInfo GetFactoryInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    return db.FactoryInfoes.FirstOrDefault(f => f.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页获取工厂信息
        /// </summary>
        /// <param name="pageIndex">起始页</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="key">关键字</param>
        /// <param name="totle">总个数</param>
        public IEnumerable<FactoryInfo> GetFactoryInfosByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // A null or empty key pages over the whole table, with the total being every
                    // row.
                    if (string.IsNullOrEmpty(key))
                    {
                        totle = db.FactoryInfoes.Count();
                        // With pageIndex 3 and pageSize 10, the query skips 20 rows and returns
                        // the 21st to 30th newest by Id.
                        return db.FactoryInfoes.OrderByDescending(f => f.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    else
                    {
                        // Contains is a substring match on any of the ten columns, so a key found
                        // in the remark alone still selects the row.
                        var factoryInfos = db.FactoryInfoes.Where(f => f.FactoryName.Contains(key)
                                                                    || f.Address.Contains(key)
                                                                    || f.Contacts.Contains(key)
                                                                    || f.Email.Contains(key)
                                                                    || f.FactoryNo.Contains(key)
                                                                    || f.MobilePhone.Contains(key)
                                                                    || f.Phone.Contains(key)
                                                                    || f.QQ.Contains(key)
                                                                    || f.Remark.Contains(key)
                                                                    || f.Weixin.Contains(key));
                        // The count and the page are two separate queries, so rows changed between
                        // them can make the total disagree with the page.
                        totle = factoryInfos.Count();
                        return factoryInfos.OrderByDescending(f => f.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据名称获取工厂信息
        /// </summary>
        /// <param name="Name">工厂名</param>
        public FactoryInfo GetFactoryInfoByName(string Name)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // This is an exact match, and the first hit is returned if names repeat.
                    return db.FactoryInfoes.FirstOrDefault(c => c.FactoryName == Name);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据工厂编号验证是否有该厂商
        /// </summary>
        public bool IsHaveFactory(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // This loads a full row just to test whether one exists. The answer matches
                    // GetFactoryInfoByNo(no) != null.
                    return db.FactoryInfoes.FirstOrDefault(s => s.FactoryNo == no) != null ? true : false;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改工厂数据
        /// </summary>
        /// <param name="model">工厂数据实体</param>
        public bool ModyfyFactoryInfo(FactoryInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // An unknown Id returns false without saving or touching the cache.
                    var factory = db.FactoryInfoes.FirstOrDefault(u => u.Id == model.Id);
                    if (factory == null)
                    {
                        return false;
                    }
                    else
                    {
                        // Every editable field is copied over, including null or empty ones, so
                        // the caller must send the complete record. Id is not copied.
                        factory.FactoryNo = model.FactoryNo;
                        factory.Address = model.Address;
                        factory.Contacts = model.Contacts;
                        factory.Email = model.Email;
                        factory.Extend = model.Extend;
                        factory.ExtendEx = model.ExtendEx;
                        factory.FactoryName = model.FactoryName;
                        factory.MobilePhone = model.MobilePhone;
                        factory.Phone = model.Phone;
                        factory.QQ = model.QQ;
                        factory.Remark = model.Remark;
                        factory.Type = model.Type;
                        factory.Weixin = model.Weixin;

                        // The cache is reloaded before SaveChanges runs, so it is filled while the
                        // edits are still pending in this context.
                        Session.Instance.AllFactoryInfos = db.FactoryInfoes.ToList();

                        // SaveChanges never returns a negative count, so this is true whenever the
                        // save completes, even when no value changed and 0 rows were written.
                        return db.SaveChanges() >= 0;
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据对象条件分页查询厂家信息
        /// </summary>
        /// <param name="pageIndex">起始页</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="model">条件对象</param>
        /// <param name="totle">总个数</param>
        public IEnumerable<FactoryInfo> QueryFactoryInfosByPage(int pageIndex, int pageSize, FactoryInfo model, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The Id > 0 condition gives a query that the optional filters below narrow
                    // with AND. Each filter is an exact match and applies only when its model
                    // field is set.
                    var Infos = db.FactoryInfoes.Where(f => f.Id > 0);
                    // Null or empty strings in the model mean "no condition" for that column. They
                    // are never used to search for blank values.
                    if (!string.IsNullOrEmpty(model.Address))
                    {
                        Infos = Infos.Where(f => f.Address == model.Address);
                    }

                    if (!string.IsNullOrEmpty(model.Contacts))
                    {
                        Infos = Infos.Where(f => f.Contacts == model.Contacts);
                    }

                    if (!string.IsNullOrEmpty(model.Email))
                    {
                        Infos = Infos.Where(f => f.Email == model.Email);
                    }

                    if (!string.IsNullOrEmpty(model.ExtendEx))
                    {
                        Infos = Infos.Where(f => f.ExtendEx == model.ExtendEx);
                    }

                    if (!string.IsNullOrEmpty(model.FactoryName))
                    {
                        Infos = Infos.Where(f => f.FactoryName == model.FactoryName);
                    }

                    if (!string.IsNullOrEmpty(model.FactoryNo))
                    {
                        Infos = Infos.Where(f => f.FactoryNo == model.FactoryNo);
                    }

                    if (!string.IsNullOrEmpty(model.MobilePhone))
                    {
                        Infos = Infos.Where(f => f.MobilePhone == model.MobilePhone);
                    }

                    if (!string.IsNullOrEmpty(model.Phone))
                    {
                        Infos = Infos.Where(f => f.Phone == model.Phone);
                    }
                    if (!string.IsNullOrEmpty(model.QQ))
                    {
                        Infos = Infos.Where(f => f.QQ == model.QQ);
                    }
                    if (!string.IsNullOrEmpty(model.Remark))
                    {
                        Infos = Infos.Where(f => f.Remark == model.Remark);
                    }
                    if (!string.IsNullOrEmpty(model.Weixin))
                    {
                        Infos = Infos.Where(f => f.Weixin == model.Weixin);
                    }
                    // An Extend of null or 0 leaves the column unfiltered.
                    if (model.Extend != null && model.Extend != 0)
                    {
                        Infos = Infos.Where(s => s.Extend == model.Extend);
                    }
                    // -1 is the only Type value that means "any type". Any other value, including
                    // a default 0, restricts rows to that Type. For example, FactoryName "A" with
                    // Type 2 returns only rows named exactly "A" whose Type is 2.
                    if (model.Type != -1)
                    {
                        Infos = Infos.Where(s => s.Type == model.Type);
                    }
                    // The total counts all filtered rows before paging, so it can exceed pageSize.
                    totle = Infos.Count();

                    return Infos.OrderByDescending(f => f.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();

                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取全部厂家信息
        /// </summary>
        public IEnumerable<FactoryInfo> GetAllFactoryInfos()
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The whole table is read on every call. The result is the same list the write
                    // methods store in Session.Instance.AllFactoryInfos.
                    return db.FactoryInfoes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
