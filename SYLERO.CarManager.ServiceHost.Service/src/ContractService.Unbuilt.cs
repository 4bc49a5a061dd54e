/*
 * Stores, reads and updates contract records and the system rows linked to them. Each public
 * method opens its own entity context and converts between the stored ContractInfo and the
 * ResContractInfo model through the two private converters. The converters map DateTime.MinValue
 * in the model to 1900-01-01 in storage and back. After a successful write, adding, deleting and
 * modifying reload Session.Instance.AllContractInfoes with the full contract list. Every catch
 * block rethrows the exception unchanged.
 */
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Common;
using System.Collections.Generic;
using System.Linq;
using System;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class ContractService : IContractService
    {
        /// <summary>
        /// Inserts the contract first, then its system rows in a second save. The returned result
        /// reflects only the first save.
        /// </summary>
        public bool AddContractInfo(ResContractInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    if (model.Concludingdate.Equals(DateTime.MinValue))
                    {
                        model.Concludingdate = new DateTime(1900, 1, 1);
                    }
                    dbc.ContractInfoes.Add(ConvertToContractInfo(model));
                    // Success needs exactly one written row: the converted contract. The system
                    // rows are saved later and are not part of this count.
                    bool result = dbc.SaveChanges() == 1;
                    if (result)
                    {
                        // The cache is reloaded after the contract is saved but before its system
                        // rows are added.
                        Session.Instance.AllContractInfoes = dbc.ContractInfoes.ToList();
                        foreach (ContractSystemInfo system in model.ContractSystemInfos)
                        {
                            // The Max query runs on each pass and links each system row to the
                            // largest contract Id in the table at that moment.
                            system.ContractId = dbc.ContractInfoes.Max<ContractInfo, int>(c => c.Id);
                            dbc.ContractSystemInfoes.Add(system);
                        }
                        // The outcome of this save does not change the value returned.
                        dbc.SaveChanges();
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
        /// Sets the return reason and the status on a stored contract. It returns false when no
        /// contract has the model's Id, and true when the save writes any row. The concluding date
        /// is taken from the model only when the new status is 2. For example, status 3 keeps the
        /// stored date. Unlike the other writes, it does not reload the session cache.
        /// </summary>
        public bool Concluding(ResContractInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    var contract = dbc.ContractInfoes.FirstOrDefault(c => c.Id == model.Id);
                    if (contract == null)
                    {
                        return false;
                    }
                    contract.RebackResson = model.RebackResson;
                    contract.Statue = model.Statue;
                    contract.Concludingdate = model.Statue == 2 ? model.Concludingdate : contract.Concludingdate;
                    return dbc.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Each model's Id is looked up in the database, and the matching rows are removed together
        /// in one save.
        /// </summary>
        public bool DeleteContractInfo(List<ResContractInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    List<ContractInfo> ContractInfos = new List<ContractInfo>();
                    foreach (ResContractInfo model in models)
                    {
                        // Rows with IsTemp 1 are not removed, and they do not count in the result.
                        if (model.IsTemp != 1)
                        {
                            var contractInfo = dbc.ContractInfoes.FirstOrDefault(t => t.Id == model.Id);
                            ContractInfos.Add(contractInfo);
                        }
                    }
                    dbc.ContractInfoes.RemoveRange(ContractInfos);
                    // Success means the number of rows written equals the number of rows removed,
                    // and only then is the cache reloaded.
                    bool result = dbc.SaveChanges() == ContractInfos.Count;
                    if (result)
                    {
                        Session.Instance.AllContractInfoes = dbc.ContractInfoes.ToList();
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
        /// Returns every contract converted to the model, without its system rows.
        /// </summary>
        public IEnumerable<ResContractInfo> GetAllContractInfos()
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    List<ResContractInfo> resContractInfos = new List<ResContractInfo>();
                    // The rows are materialised before conversion, because
                    // ConvertToResContractInfo is a C# method that runs in memory, and the context
                    // is disposed when the using block ends.
                    List<ContractInfo> orders = dbc.ContractInfoes.ToList();
                    foreach (ContractInfo contract in orders)
                    {
                        resContractInfos.Add(ConvertToResContractInfo(contract));
                    }
                    return resContractInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same as GetAllContractInfos, but it leaves out contracts whose status is 2, the status
        /// under which Concluding records a concluding date.
        /// </summary>
        public IEnumerable<ResContractInfo> GetAllContractInfosOfNoConcluded()
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    List<ResContractInfo> resContractInfos = new List<ResContractInfo>();
                    List<ContractInfo> orders = dbc.ContractInfoes.Where(c => c.Statue != 2).ToList();
                    foreach (ContractInfo contract in orders)
                    {
                        resContractInfos.Add(ConvertToResContractInfo(contract));
                    }
                    return resContractInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The caller must pass an existing id. With no match, model is null, the conversion
        /// throws, and the catch rethrows the exception. The system rows are loaded in a separate
        /// query and attached to the result.
        /// </summary>
        public ResContractInfo GetContractInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    var model = dbc.ContractInfoes.FirstOrDefault(c=>c.Id == id);
                    var result = ConvertToResContractInfo(model);
                    result.ContractSystemInfos = dbc.ContractSystemInfoes.Where(s => s.ContractId == model.Id).ToList();
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up by contract number, with the same precondition and system-row loading as
        /// GetContractInfoById. If several contracts share a number, it uses the first row the
        /// database returns, and no ordering is given.
        /// </summary>
        public ResContractInfo GetContractInfoByNo(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    var model = dbc.ContractInfoes.FirstOrDefault(c => c.No == no);
                    var result = ConvertToResContractInfo(model);
                    result.ContractSystemInfos = dbc.ContractSystemInfoes.Where(s => s.ContractId == model.Id).ToList();
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// True when at least one contract has exactly this number.
        /// </summary>
        public bool IsHaveContractInfo(string no)
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    return dbc.ContractInfoes.FirstOrDefault(c => c.No == no) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Updates a contract's fields, carries a number change over to the device out-storage
        /// rows, and brings the contract's system rows in line with the model's list. The model's
        /// list adds, updates and deletes those rows. It returns false only when no contract has
        /// the model's Id.
        /// </summary>
        public bool ModifyContractInfo(ResContractInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    var contract = dbc.ContractInfoes.FirstOrDefault(c => c.Id == model.Id);
                    if (contract == null)
                    {
                        return false;
                    }

                      // This query must run before contract.No is overwritten below. It selects
                      // the out-storage rows by the old number so that they can be moved to the
                      // new one.
                      var list =from d in dbc.DeviceOutStorages
                                    where d.ContractNo == contract.No
                                    select d;
                    foreach(var item in list)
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
                    // SaveChanges returns a count of zero or more, so result is true whenever this
                    // save finishes without throwing. This save commits the contract fields and
                    // the out-storage renames.
                    bool result = dbc.SaveChanges() >= 0;
                    if (result)
                    {
                        Session.Instance.AllContractInfoes = dbc.ContractInfoes.ToList();
                    }
                    // An incoming row with a positive Id overwrites the stored row that has that
                    // Id. Its ContractId comes from the incoming row, not from model.Id. A row
                    // with Id 0 or less is added as a new row under model.Id.
                    foreach (ContractSystemInfo system in model.ContractSystemInfos)
                    {
                        if (system.Id > 0)
                        {
                            // A positive Id must exist in the table. Otherwise SystemInfo is null
                            // and the assignments below throw.
                            var SystemInfo = dbc.ContractSystemInfoes.FirstOrDefault(s => s.Id == system.Id);
                            SystemInfo.Num = system.Num;
                            SystemInfo.ContractId = system.ContractId;
                            SystemInfo.SystemId = system.SystemId;
                            SystemInfo.SystemModel = system.SystemModel;
                            SystemInfo.SystemName = system.SystemName;
                        }
                        else
                        {
                            system.ContractId = model.Id;
                            dbc.ContractSystemInfoes.Add(system);
                        }
                    }

                    // This query reads the saved rows, so the rows just added are not among them.
                    // Any stored row whose Id is missing from the model's list is deleted. For
                    // example, stored rows 4, 5 and 6 with incoming rows 4, 6 and a new one lead
                    // to row 5 being deleted.
                    var systems = dbc.ContractSystemInfoes.Where(s => s.ContractId == model.Id);
                    var deleteSystems = new List<ContractSystemInfo>();
                    foreach (ContractSystemInfo system in systems)
                    {
                        var cxSystem = model.ContractSystemInfos.Find(s => s.Id == system.Id);
                        if(cxSystem == null)
                        {
                            deleteSystems.Add(system);
                        }
                    }
                    dbc.ContractSystemInfoes.RemoveRange(deleteSystems);

                    // This save commits the system-row updates, additions and deletions. Its
                    // outcome does not affect the returned result.
                    dbc.SaveChanges();
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one page of contracts, with pageIndex starting at 1. It filters by key and by
        /// the status values to exclude, and sets totle to the filtered count. Rows with status -1
        /// or 1 fill a page first, sorted by status and then by Id descending. The remaining rows
        /// then fill the page's free slots in the same sort order.
        /// </summary>
        public IEnumerable<ResContractInfo> QueryContractInfosByPage(int pageIndex, int pageSize, string key, List<int> status, out int totle)
        {
            try
            {
                using (SYLEROCarManagerEntities dbc = new SYLEROCarManagerEntities())
                {
                    List<ResContractInfo> contractInfos = new List<ResContractInfo>();
                    if (string.IsNullOrEmpty(key))
                    {
                        // With no key, the query starts from all rows with a positive Id.
                        var orders = dbc.ContractInfoes.Where(c => c.Id > 0);
                        var totleAll = orders.Count();

                        foreach (var statu in status)
                        {
                            // Each listed status is excluded. The deferred query captures statu
                            // correctly because C# gives each foreach iteration its own variable.
                            orders = orders.Where(c => c.Statue != statu);
                            if (statu == 0)
                            {
                                // Excluding status 0 also drops rows whose status is null, which
                                // the conversion would show as 0.
                                orders = orders.Where(c => c.Statue != null);
                            }
                            var total = orders.Count();
                        }
                        totle = orders.Count();
                        var eOrder = from p in orders where p.Statue == 1 || p.Statue == -1 orderby p.Statue, p.Id descending select p;
                        // Skips the earlier pages counted in rows. For example, pageSize 10 on
                        // page 2 skips 10.
                        foreach (var eContract in eOrder.Skip(pageSize * (pageIndex - 1)).Take(pageSize))
                        {
                            contractInfos.Add(ConvertToResContractInfo(eContract));
                        }
                        // haveOrder is the number of slots the first group left free. With 13
                        // status 1/-1 rows, pageSize 10 and page 2, the first group gives 3 rows,
                        // so haveOrder is 7 and beginIndex stays 0.
                        int haveOrder = pageSize - contractInfos.Count;

                        int haveEOrder = eOrder.Count();
                        int beginIndex = 0;
                        // A page with no status 1/-1 rows starts past all of them. For example,
                        // pageSize 10 with 13 such rows on page 3 gives
                        // beginIndex 10 * 2 - 13 = 7.
                        if (contractInfos.Count <= 0)
                        {
                            beginIndex = pageSize * (pageIndex - 1) - haveEOrder;
                        }
                        // The second group holds every filtered row whose status is neither 1 nor
                        // -1.
                        var ordersn = from p in orders
                                          where !(p.Statue == 1 || p.Statue == -1)
                                          orderby p.Statue, p.Id descending
                                          select p;

                        foreach (var eOrders in ordersn.Skip(beginIndex).Take(haveOrder))
                        {
                            contractInfos.Add(ConvertToResContractInfo(eOrders));
                        }

                    }
                    else
                    {
                        // With a key, the search matches it as a substring of the department,
                        // person, name or number. Unlike the other branch, it has no positive-Id
                        // filter, and excluding status 0 does not also drop null statuses. The
                        // paging below works the same way.
                        var orders = dbc.ContractInfoes.Where(c => c.PartmentInCharge.Contains(key) || c.PersonInCharge.Contains(key) || c.Name.Contains(key) || c.No.Contains(key));
                        foreach (var statu in status)
                        {
                            orders = orders.Where(c => c.Statue != statu);
                        }
                        totle = orders.Count();

                        var eOrder = from p in orders where p.Statue == 1 || p.Statue == -1 orderby p.Statue, p.Id descending select p;
                        foreach (var eContract in eOrder.Skip(pageSize * (pageIndex - 1)).Take(pageSize))
                        {
                            contractInfos.Add(ConvertToResContractInfo(eContract));
                        }
                        int haveOrder = pageSize - contractInfos.Count;

                        int haveEOrder = eOrder.Count();
                        int beginIndex = 0;
                        if (contractInfos.Count <= 0)
                        {
                            beginIndex = pageSize * (pageIndex - 1) - haveEOrder;
                        }
                        var ordersn = from p in orders
                                      where !(p.Statue == 1 || p.Statue == -1)
                                      orderby p.Statue, p.Id descending
                                      select p;

                        foreach (var eOrders in ordersn.Skip(beginIndex).Take(haveOrder))
                        {
                            contractInfos.Add(ConvertToResContractInfo(eOrders));
                        }

                        
                    }
                    return contractInfos;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the model from a stored row. The 1900-01-01 dates become DateTime.MinValue, and
        /// null IsTemp, PersonInChargeId and Statue values become 0. ContractSystemInfos is not set
        /// here, and the callers that need it fill it in.
        /// </summary>
        private ResContractInfo ConvertToResContractInfo(ContractInfo contractInfo)
        {
            ResContractInfo resContract = new ResContractInfo();
            resContract.Concludingdate = ((DateTime)contractInfo.Concludingdate).Equals(new DateTime(1900,1,1)) ? DateTime.MinValue : (DateTime)contractInfo.Concludingdate;
            resContract.Endtime = ((DateTime)contractInfo.Endtime).Equals(new DateTime(1900, 1, 1)) ? DateTime.MinValue : (DateTime)contractInfo.Endtime;
            resContract.Id = contractInfo.Id;
            resContract.IsTemp = contractInfo.IsTemp == null ? 0 : (int)contractInfo.IsTemp;
            resContract.Name = contractInfo.Name;
            resContract.No = contractInfo.No;
            resContract.PartmentInCharge = contractInfo.PartmentInCharge;
            resContract.PersonInCharge = contractInfo.PersonInCharge;
            resContract.PersonInChargeId = contractInfo.PersonInChargeId == null ? 0 : (int)contractInfo.PersonInChargeId;
            resContract.StartTime = ((DateTime)contractInfo.StartTime).Equals(new DateTime(1900, 1, 1)) ? DateTime.MinValue : (DateTime)contractInfo.StartTime;
            resContract.Statue = contractInfo.Statue == null ? 0 : (int)contractInfo.Statue;
            resContract.Type = contractInfo.Type;
            resContract.RebackResson = contractInfo.RebackResson;
            return resContract;
        }

        /// <summary>
        /// Reverse mapping used for inserts, where each MinValue date is stored as 1900-01-01.
        /// RebackResson and the system rows are not copied, so a new contract starts with no return
        /// reason, and AddContractInfo saves its system rows separately.
        /// </summary>
        private ContractInfo ConvertToContractInfo(ResContractInfo contractInfo)
        {
            return new ContractInfo()
            {
                Concludingdate = contractInfo.Concludingdate.Equals(DateTime.MinValue)?new DateTime(1900,1,1):contractInfo.Concludingdate,
                Endtime = contractInfo.Endtime.Equals(DateTime.MinValue) ? new DateTime(1900, 1, 1) : contractInfo.Endtime,
                Id = contractInfo.Id,
                IsTemp = contractInfo.IsTemp,
                Name = contractInfo.Name,
                No = contractInfo.No,
                PartmentInCharge = contractInfo.PartmentInCharge,
                PersonInCharge = contractInfo.PersonInCharge,
                PersonInChargeId = contractInfo.PersonInChargeId,
                StartTime = contractInfo.StartTime.Equals(DateTime.MinValue) ? new DateTime(1900, 1, 1) : contractInfo.StartTime,
                Statue = contractInfo.Statue,
                Type = contractInfo.Type,
            };
        }
    }
}
