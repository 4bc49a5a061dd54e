/*
 * Stores, reads, edits and pages through contract records in the SYLEROCarManagerEntities
 * database, opening a fresh context inside each method and disposing it before returning. Adding,
 * deleting and modifying contracts reload the whole contract table into
 * Session.Instance.AllContractInfoes once the save succeeds. A concluding date of 1900-01-01 is
 * written in place of DateTime.MinValue, and that date or null is what
 * GetAllContractInfosOfNoConcluded treats as not yet concluded. Renaming a contract number also
 * rewrites the matching ContractNo on DeviceOutStorages rows in the same save.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class ContractService : IContractService
    {
        public bool AddContractInfo(ContractInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // DateTime.MinValue is swapped for the 1900-01-01 sentinel, so a default date
                    // from the caller is stored as the "not concluded" marker that
                    // GetAllContractInfosOfNoConcluded filters on.
                    if (model.Concludingdate != null && model.Concludingdate == DateTime.MinValue)
                    {
                        model.Concludingdate = new DateTime(1900, 1, 1);
                    }
                    db.ContractInfoes.Add(model);
                    // Success means SaveChanges reported exactly one written entity, the inserted
                    // contract.
                    var result = db.SaveChanges() == 1;
                    if (result)
                    {
                        // The cached list is reloaded from the same context only after a
                        // successful save, so the cache includes the new row.
                        Session.Instance.AllContractInfoes = db.ContractInfoes.ToList();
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
        /// Writes only the concluding date onto the stored row with the same Id; it returns false
        /// when no row has that Id. Unlike add, modify and delete, it does not reload
        /// Session.Instance.AllContractInfoes.
        /// </summary>
        public bool Concluding(ContractInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var contract = db.ContractInfoes.FirstOrDefault(c => c.Id == model.Id);
                    if (contract == null)
                    {
                        return false;
                    }
                    contract.Concludingdate = model.Concludingdate;
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool DeleteContractInfo(List<ContractInfo> models)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<ContractInfo> contractInfos = new List<ContractInfo>();
                    foreach (var item in models)
                    {
                        // Entries whose IsTemp equals 1 are never looked up or removed, so the
                        // expected count covers only the others: for three entries with one marked
                        // temporary, success needs SaveChanges to report 2.
                        if (item.IsTemp != 1)
                        {
                            var contract = db.ContractInfoes.FirstOrDefault(dbc => dbc.Id == item.Id);
                            contractInfos.Add(contract);
                        }
                    }
                    db.ContractInfoes.RemoveRange(contractInfos);
                    var result = db.SaveChanges() == contractInfos.Count;
                    if (result)
                    {
                        Session.Instance.AllContractInfoes = db.ContractInfoes.ToList();
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<ContractInfo> GetAllContractInfos()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // ToList runs the query while the context is still open; an unmaterialized
                    // query returned from here would be enumerated after the context is disposed.
                    return db.ContractInfoes.ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<ContractInfo> GetAllContractInfosOfNoConcluded()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Both null and the 1900-01-01 sentinel count as not concluded, matching the
                    // replacement made in AddContractInfo.
                    return db.ContractInfoes.Where(c => c.Concludingdate == null || c.Concludingdate == new DateTime(1900, 1, 1)).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        public ContractInfo GetContractInfoById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Returns null when no contract has this Id.
                    return db.ContractInfoes.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }

        public ContractInfo GetContractInfoByNo(string no)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.ContractInfoes.FirstOrDefault(c => c.No == no);
                }
            }
            catch
            {
                throw;
            }
        }

        public bool IsHaveContractInfo(string no)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    return db.ContractInfoes.FirstOrDefault(c => c.No == no) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool ModifyContractInfo(ContractInfo model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var contract = db.ContractInfoes.FirstOrDefault(c => c.Id == model.Id);
                    if (contract == null)
                    {
                        return false;
                    }
                    // This query is enumerated in the foreach below while contract.No still holds
                    // the old number; assigning the new number first would make it match nothing,
                    // and the device rows would keep the old number.
                    var dos = from d in db.DeviceOutStorages where d.ContractNo == contract.No select d;
                    foreach (var item in dos)
                    {
                        item.ContractNo = model.No;
                    }
                    contract.No = model.No;
                    contract.PartmentInCharge = model.PartmentInCharge;
                    contract.PersonInCharge = model.PersonInCharge;
                    contract.Endtime = model.Endtime;
                    contract.Name = model.Name;
                    contract.StartTime = model.StartTime;
                    contract.Type = model.Type;
                    // SaveChanges returns a non-negative count, so this is true whenever the save
                    // does not throw, including when no field changed.
                    var result = db.SaveChanges() >= 0;
                    if (result)
                    {
                        Session.Instance.AllContractInfoes = db.ContractInfoes.ToList();
                    }
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<ContractInfo> QueryContractInfosByPage(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    if (string.IsNullOrEmpty(key))
                    {
                        totle = db.ContractInfoes.Count();
                        // Pages are 1-based and ordered by Id descending: pageIndex 3 with
                        // pageSize 10 skips 20 rows and returns the 21st to 30th newest, while
                        // totle holds the count of all rows.
                        return db.ContractInfoes.OrderByDescending(c => c.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    }
                    else
                    {
                        // A row matches when the key occurs inside any one of the four text
                        // fields; totle counts these matches before paging.
                        var ss = from o in db.ContractInfoes where (o.PartmentInCharge.Contains(key) || o.PersonInCharge.Contains(key) || o.Name.Contains(key) || o.No.Contains(key)) select o;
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
    }
}
