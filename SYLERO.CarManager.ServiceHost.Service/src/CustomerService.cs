/*
 * Adds, deletes, edits and looks up customer records in the SYLEROCarManagerEntities database,
 * with each method creating its own context and disposing it before returning. After every
 * successful add, delete or edit the full customer table is reloaded into
 * Session.Instance.AllCustomerInfos. Two paged listings share the same 1-based, newest-Id-first
 * paging: GetCustomerInfosByPage matches a single keyword as a substring of several text fields,
 * while QueryCustomerInfosByPage requires exact equality on each field filled in the sample model.
 * Lookups by number or Id return null when nothing matches.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 客户服务类
    /// </summary>
    public class CustomerService : ICustomerService
    {
        /// <summary>
        /// 添加客户信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool AddCustomerInfo(CustomerInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The number is not checked for duplicates here; IsHaveCustomer answers
                    // whether a number is already taken.
                    db.CustomerInfoes.Add(model);
                    // Only a save that writes exactly one entity counts as success and triggers
                    // the cache reload.
                    var result = db.SaveChanges() == 1;
                    if (result)
                    {
                        // Reloading after the save keeps the cached list in step with the table,
                        // new row included.
                        Session.Instance.AllCustomerInfos = db.CustomerInfoes.ToList();
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 删除客户信息
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeleteCustomerInfo(List<CustomerInfo> models)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var customerInfos = new List<CustomerInfo>();
                    models.ForEach(c =>
                    {
                        // Each customer is fetched by Id alone, so the other fields of the passed
                        // models play no part in which rows are removed.
                        var customerInfo = db.CustomerInfoes.FirstOrDefault(dbc => dbc.Id == c.Id);
                        if (customerInfo != null)
                        {
                            customerInfos.Add(customerInfo);
                        }
                    });
                    db.CustomerInfoes.RemoveRange(customerInfos);
                    // Each looked-up row counts as one deleted entity, so success means every
                    // requested id matched a row. An id with no row is skipped.
                    var result = db.SaveChanges() == models.Count();
                    if (result)
                    {
                        Session.Instance.AllCustomerInfos = db.CustomerInfoes.ToList();
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 根据编号查客户信息
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public CustomerInfo GetCustomerInfoByNo(string no)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // If several rows share the number, whichever row the database returns first
                    // is used.
                    var customerInfo = db.CustomerInfoes.FirstOrDefault(c => c.No == no);
                    return customerInfo;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 根据ID查询客户信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public CustomerInfo GetCustomerInfoById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var customerInfo = db.CustomerInfoes.FirstOrDefault(c => c.Id == id);
                    return customerInfo;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 分页查询客户信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="key"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<CustomerInfo> GetCustomerInfosByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        totle = db.CustomerInfoes.Count();
                        // Page numbers start at 1: pageIndex 2 with pageSize 15 skips 15 rows and
                        // returns the next 15 by Id descending; totle is the full row count,
                        // independent of the page.
                        return db.CustomerInfoes.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    else
                    {
                        // The key matches when it occurs inside any of these nine text fields;
                        // Extend is not searched. The query is built once and run twice, first for
                        // the count and then for the page.
                        var custoerInfos = db.CustomerInfoes.Where(c => c.Address.Contains(key) ||
                        c.Contacts.Contains(key) ||c.ExtendEx.Contains(key) ||
                        c.MobilePhone.Contains(key) ||c.Name.Contains(key) ||
                        c.No.Contains(key) ||c.Phone.Contains(key) ||
                        c.QQ.Contains(key) ||c.Weixin.Contains(key));
                        totle = custoerInfos.Count();
                        return custoerInfos.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 是否已经有编号
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        public bool IsHaveCustomer(string no)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // True when at least one customer already uses this number.
                    return db.CustomerInfoes.FirstOrDefault(c => c.No == no) == null ? false : true;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 更改客户信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModyfyCustomerInfo(CustomerInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The row is matched by Id only; the Id itself is never changed, and the ten
                    // copied fields overwrite the stored values even when the model holds null or
                    // empty strings.
                    var customerInfo = db.CustomerInfoes.FirstOrDefault(c => c.Id == model.Id);
                    if (customerInfo == null)
                    {
                        return false;
                    }
                    else
                    {
                        customerInfo.No = model.No;
                        customerInfo.Address = model.Address;
                        customerInfo.Contacts = model.Contacts;
                        customerInfo.Extend = model.Extend;
                        customerInfo.ExtendEx = model.ExtendEx;
                        customerInfo.MobilePhone = model.MobilePhone;
                        customerInfo.Name = model.Name;
                        customerInfo.Phone = model.Phone;
                        customerInfo.QQ = model.QQ;
                        customerInfo.Weixin = model.Weixin;
                        // Any non-negative count from SaveChanges counts as success, so an edit
                        // that changes nothing still returns true and reloads the cache.
                        var result = db.SaveChanges() >= 0;
                        if (result)
                        {
                            Session.Instance.AllCustomerInfos = db.CustomerInfoes.ToList();
                        }
                        return result;
                    }
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// 根据客户信息类查询客户信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public IEnumerable<CustomerInfo> QueryCustomerInfosByPage(int pageIndex, int pageSize, CustomerInfo model, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The query starts from every row with a positive Id, and each filled field
                    // below narrows it further; nothing runs against the database until Count and
                    // ToList at the end.
                    var modelInfo = from c in db.CustomerInfoes
                                    where c.Id > 0
                                    select c;
                    #region
                    // Empty or null fields in the model are ignored, and filled ones must match
                    // exactly; a model with only Name "A" and Phone "B" set returns rows whose
                    // Name is "A" and whose Phone is "B".
                    if (!string.IsNullOrEmpty(model.Address))
                    {
                        modelInfo = from c in modelInfo
                                    where c.Address == model.Address
                                    select c;
                    }
                    if (!string.IsNullOrEmpty(model.Contacts))
                    {
                        modelInfo = from c in modelInfo
                                    where c.Contacts == model.Contacts
                                    select c;
                    }
                    if (!string.IsNullOrEmpty(model.ExtendEx))
                    {
                        modelInfo = from c in modelInfo
                                    where c.ExtendEx == model.ExtendEx
                                    select c;
                    }
                    if (!string.IsNullOrEmpty(model.MobilePhone))
                    {
                        modelInfo = from c in modelInfo
                                    where c.MobilePhone == model.MobilePhone
                                    select c;
                    }
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        modelInfo = from c in modelInfo
                                    where c.Name == model.Name
                                    select c;
                    }
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        modelInfo = from c in modelInfo
                                    where c.No == model.No
                                    select c;
                    }
                    if (!string.IsNullOrEmpty(model.Phone))
                    {
                        modelInfo = from c in modelInfo
                                    where c.Phone == model.Phone
                                    select c;
                    }
                    if (!string.IsNullOrEmpty(model.QQ))
                    {
                        modelInfo = from c in modelInfo
                                    where c.QQ == model.QQ
                                    select c;
                    }
                    if (!string.IsNullOrEmpty(model.Weixin))
                    {
                        modelInfo = from c in modelInfo
                                    where c.Weixin == model.Weixin
                                    select c;
                    }
                    // Extend equal to 0 means no filter on Extend, so customers with Extend 0
                    // cannot be picked out on that field alone.
                    if (model.Extend != 0)
                    {
                        modelInfo = from s in modelInfo
                                    where s.Extend == model.Extend
                                    select s;
                    }
                    #endregion
                    // totle is the number of rows passing every filter, computed before paging;
                    // the page itself follows the same 1-based skip of pageSize * (pageIndex - 1).
                    totle = modelInfo.Count();
                    var result = modelInfo.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 查询所有客户信息
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CustomerInfo> GetAllCustomerInfos()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The list is materialized before the context is disposed, so callers get
                    // loaded objects rather than a query bound to a closed context.
                    return db.CustomerInfoes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
