/*
 * Provides data access for customer records. Each method opens its own SYLEROCarManagerEntities
 * context for a single operation and disposes it before returning, so no entity tracking carries
 * over between calls. After a save it judges successful, each of the add, delete and modify
 * methods reloads the whole customer table into Session.Instance.AllCustomerInfos, keeping that
 * shared cache in step with the database. The read and paging methods leave the cache alone. Every
 * catch block rethrows unchanged, so database exceptions reach the caller as they are.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using System.Collections.Generic;
using System.Linq;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public class CustomerService : ICustomerService
    {
        /// <summary>
        /// Adds one new customer and refreshes the cached customer list only when the save
        /// succeeds.
        /// </summary>
        public bool AddCustomerInfo(CustomerInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    db.CustomerInfoes.Add(model);
                    // Only exactly one written entry counts as success. Any other count returns
                    // false and skips the cache refresh, but whatever was written stays saved.
                    var result = db.SaveChanges() == 1;
                    if (result)
                    {
                        // Swaps in a freshly read list of the whole table instead of editing the
                        // cached list in place, so anyone holding the old list object keeps the
                        // old contents.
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
        /// Deletes customers matched by Id alone; the other fields of each incoming model are
        /// ignored, and Ids with no row are skipped without error.
        /// </summary>
        public bool DeleteCustomerInfo(List<CustomerInfo> models)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<CustomerInfo> customerInfos = new List<CustomerInfo>();
                    models.ForEach(c =>
                    {
                        // Runs one query per incoming model, so n models cost n round trips before
                        // the single delete.
                        var customerInfo = db.CustomerInfoes.FirstOrDefault(dbc => dbc.Id == c.Id);
                        if (customerInfo != null)
                        {
                            customerInfos.Add(customerInfo);
                        }
                    });
                    db.CustomerInfoes.RemoveRange(customerInfos);
                    // Success compares the saved count with the number of models passed in, not
                    // the number found. For example, deleting Ids 3, 7 and 9 when 9 no longer
                    // exists removes two rows, compares 2 with 3 and returns false, yet the two
                    // deletions stay committed.
                    var result = db.SaveChanges() == Enumerable.Count(models);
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

        public CustomerInfo GetCustomerInfoByNo(string no)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.CustomerInfoes.FirstOrDefault(c => c.No == no);
                }
            }
            catch
            {
                throw;
            }
        }

        public CustomerInfo GetCustomerInfoById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.CustomerInfoes.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Lists customers a page at a time, newest Id first, with a 1-based pageIndex. For
        /// example, pageIndex 3 with pageSize 20 skips 40 rows and returns rows 41 to 60. totle
        /// receives the count of all matching rows, not just the rows on this page.
        /// </summary>
        public IEnumerable<CustomerInfo> GetCustomerInfosByPage(int pageIndex, int pageSize, string key,out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // A null or empty key pages through the whole table with no filter.
                    if (string.IsNullOrEmpty(key))
                    {
                        totle = db.CustomerInfoes.Count();
                        return db.CustomerInfoes.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    else
                    {
                        // A row matches when key appears as a substring in any one of these nine
                        // text fields; Extend is not searched here, unlike in
                        // QueryCustomerInfosByPage.
                        var ss = from o in db.CustomerInfoes
                                 where (o.Address.Contains(key) ||
                                 o.Contacts.Contains(key) ||
                                 o.ExtendEx.Contains(key) ||
                                 o.MobilePhone.Contains(key) ||
                                 o.Name.Contains(key) ||
                                 o.No.Contains(key) ||
                                 o.Phone.Contains(key) ||
                                 o.QQ.Contains(key) ||
                                 o.Weixin.Contains(key)) select o;
                        // The count and the page run as two separate queries over the same filter.
                        totle = ss.Count();
                        return ss.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// True when any customer has exactly this No.
        /// </summary>
        public bool IsHaveCustomer(string no)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.CustomerInfoes.FirstOrDefault(c => c.No == no) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Overwrites every editable field of the stored row with the model's values, nulls
        /// included; Id only locates the row and is never changed. Returns false only when no row
        /// has that Id.
        /// </summary>
        public bool ModyfyCustomerInfo(CustomerInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var customer = db.CustomerInfoes.FirstOrDefault(c => c.Id == model.Id);
                    if (customer == null)
                    {
                        return false;
                    }
                    customer.No = model.No;
                    customer.Address = model.Address;
                    customer.Contacts = model.Contacts;
                    customer.Extend = model.Extend;
                    customer.ExtendEx = model.ExtendEx;
                    customer.MobilePhone = model.MobilePhone;
                    customer.Name = model.Name;
                    customer.Phone = model.Phone;
                    customer.QQ = model.QQ;
                    customer.Weixin = model.Weixin;
                    // SaveChanges never returns a negative count, so once the row exists this is
                    // true even when zero entries were written, and the cache is reloaded anyway.
                    var result = db.SaveChanges() >= 0;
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
        /// Exact-match search. Each non-empty string field of model, and Extend when it is
        /// non-zero, adds an equality filter, and all filters must hold together. A model with
        /// every string empty and Extend 0 matches every row with an Id above 0. Paging works as in
        /// GetCustomerInfosByPage.
        /// </summary>
        public IEnumerable<CustomerInfo> QueryCustomerInfosByPage(int pageIndex, int pageSize, CustomerInfo model, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Id > 0 is the base query that the optional filters below are chained onto.
                    var customerInfos = from c in db.CustomerInfoes where c.Id > 0 select c;

                    if (!string.IsNullOrEmpty(model.Address))
                    {
                        customerInfos = from c in customerInfos where c.Address == model.Address select c;
                    }
                    if (!string.IsNullOrEmpty(model.Contacts))
                    {
                        customerInfos = from c in customerInfos where c.Contacts == model.Contacts select c;
                    }
                    if (!string.IsNullOrEmpty(model.ExtendEx))
                    {
                        customerInfos = from c in customerInfos where c.ExtendEx == model.ExtendEx select c;
                    }
                    if (!string.IsNullOrEmpty(model.MobilePhone))
                    {
                        customerInfos = from c in customerInfos where c.MobilePhone == model.MobilePhone select c;
                    }
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        customerInfos = from c in customerInfos where c.Name == model.Name select c;
                    }
                    if (!string.IsNullOrEmpty(model.No))
                    {
                        customerInfos = from c in customerInfos where c.No == model.No select c;
                    }
                    if (!string.IsNullOrEmpty(model.Phone))
                    {
                        customerInfos = from c in customerInfos where c.Phone == model.Phone select c;
                    }
                    if (!string.IsNullOrEmpty(model.QQ))
                    {
                        customerInfos = from c in customerInfos where c.QQ == model.QQ select c;
                    }
                    if (!string.IsNullOrEmpty(model.Weixin))
                    {
                        customerInfos = from c in customerInfos where c.Weixin == model.Weixin select c;
                    }
                    // Extend 0 means no filter, so rows whose Extend is 0 cannot be selected on
                    // that field.
                    if (model.Extend != 0)
                    {
                        customerInfos = from c in customerInfos where c.Extend == model.Extend select c;
                    }
                    totle = customerInfos.Count();
                    return customerInfos.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the whole table straight from the database without touching the cached list.
        /// </summary>
        public IEnumerable<CustomerInfo> GetAllCustomerInfos()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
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
