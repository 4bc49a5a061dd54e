/*
 * Creates, reads, updates and deletes certificate records in the database, opening a new database
 * context in each method so that no state carries over between calls. AddCertificateInfo saves a
 * certificate. AddRecodAndCertificate then links production system records to a certificate Id,
 * such as the one AddCertificateInfo returns. GetCertificateInfos merges the certificates linked
 * to one record with those attached to that record's production system. Database exceptions are
 * rethrown unchanged.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class CertificateInfoService:ICertificateInfoService
    {
        

        
        public int AddCertificateInfo(CertificateInfo model)
        {
            try
            {
                using(SYLEROCarManagerEntities db=new SYLEROCarManagerEntities())
                {
                    // Overwrites whatever Datetime and Extend the caller set, so every new
                    // certificate starts with the current local time and Extend 1.
                    model.Datetime = DateTime.Now;
                    model.Extend = 1;
                    db.CertificateInfoes.Add(model);
                    if(db.SaveChanges()>0)
                    {
                        // Returns the Id of the saved row, or -1 when nothing
                        // was written.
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

        public bool AddRecodAndCertificate(List<ResProductionSystemRecode> recods, int CertificateId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    foreach(var record in recods)
                    {
                        // Only the first link row for a record is reused and repointed to the new
                        // certificate, so the record is not given a second row for it.
                        var res = db.SystemRecodeDeliverOrCheckInfoes.FirstOrDefault(s => s.ProductionSystemRecordId == record.Id);
                        if (res == null)
                        {
                            
                            db.SystemRecodeDeliverOrCheckInfoes.Add(new SystemRecodeDeliverOrCheckInfo()
                            {
                                CertificateId = CertificateId,
                                ProductionSystemRecordId = record.Id
                            });
                        }
                        else
                        {
                            res.CertificateId = CertificateId;
                            res.ProductionSystemRecordId = record.Id;
                        }
                    }
                    // SaveChanges never returns a negative count, so this is true whenever the
                    // save completes, even for an empty list; failures surface only as exceptions.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<CertificateInfo> GetCertificateInfos(int reordId)
        {
            try
            {
                using(SYLEROCarManagerEntities db=new SYLEROCarManagerEntities())
                {
                    List<CertificateInfo> certificateInfo = new List<CertificateInfo>();
                    // First collects the certificates reached through this record's link rows,
                    // skipping any link whose certificate Id matches no certificate.
                    foreach(var recordcheck in db.SystemRecodeDeliverOrCheckInfoes.Where(s=>s.ProductionSystemRecordId==reordId))
                    {
                        var res = db.CertificateInfoes.FirstOrDefault(c => c.Id == recordcheck.CertificateId);
                        if (res != null)
                        {
                            certificateInfo.Add(res);
                        }
                    }

                    var systemRecord = db.ProductionSystemRecodes.FirstOrDefault(r => r.Id == reordId);
                    foreach(var productionSystem in db.ProductionSystems.Where(s=>s.Id==systemRecord.ProductionSystemId))
                    {
                        var res = db.CertificateInfoes.Where(d => d.ProductionsystemId == productionSystem.Id);
                        // Once linked certificates were found, the production system's own
                        // certificates are narrowed to those with Extend 0; with no links, all of
                        // them are added. For example, two links plus system certificates with
                        // Extend 0 and 1 give three results.
                        if (certificateInfo.Count > 0)
                            res = res.Where(d => d.Extend == 0);
                        foreach (var t in res)
                        {
                            certificateInfo .Add( t);
                        }
                    }

                    return certificateInfo;
                }
            }
            catch
            {
                throw;
            }
        }

        public bool ModifyCertificateInfo(CertificateInfo model)
        {
            try
            {
                using(SYLEROCarManagerEntities db =new SYLEROCarManagerEntities())
                {
                    // Only Extend, ExtendEx, Name, path and ProductionsystemId are copied, so
                    // Datetime keeps its stored value; an unknown Id returns false without saving.
                    var certificateInfo = db.CertificateInfoes.FirstOrDefault(c => c.Id == model.Id);
                    if (certificateInfo == null)
                        return false;
                    certificateInfo.Extend = model.Extend;
                    certificateInfo.ExtendEx = model.ExtendEx;
                    certificateInfo.Name = model.Name;
                    certificateInfo.path = model.path;
                    certificateInfo.ProductionsystemId = model.ProductionsystemId;
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }
        public bool DeleteCertificateInfo(List<CertificateInfo> models)
        {
            try
            {
                var certificateInfos = new List<CertificateInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Ids with no matching row are skipped, so the saved count falls short of
                    // models.Count() and the method returns false even though the found rows are
                    // deleted. For example, 3 models with 2 found gives 2 deletions and false.
                    models.ForEach(c=>
                    {
                        var certificate=db.CertificateInfoes.FirstOrDefault(dbc => dbc.Id == c.Id);
                        if (certificate != null)
                            certificateInfos.Add(certificate);
                    });

                    db.CertificateInfoes.RemoveRange(certificateInfos);
                    return db.SaveChanges() == models.Count();
                }
            }
            catch
            {
                throw;
            }
        }

        public IEnumerable<CertificateInfo> GetcertificateInfosByPage(int pageIndex, int pageSize, int systemId, out int totle)
        {
            try
            {
                using(SYLEROCarManagerEntities db=new SYLEROCarManagerEntities())
                {
                    // totle counts all of the system's certificates, not just the returned page.
                    totle = db.CertificateInfoes.Count(c => c.ProductionsystemId == systemId);
                    // pageIndex is 1-based: pageIndex 3 with pageSize 10 skips 20 rows and returns
                    // the next 10 by descending Id. ToList runs the query before the context is
                    // disposed.
                    return db.CertificateInfoes.Where(c => c.ProductionsystemId == systemId).OrderByDescending(c=> c.Id).Skip(pageSize*(pageIndex-1)).Take(pageSize).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        public CertificateInfo GetCertificateInfoById(int id)
        {
            try
            {
                using(SYLEROCarManagerEntities db=new SYLEROCarManagerEntities())
                {
                    // Returns null when no certificate has this Id.
                    return db.CertificateInfoes.FirstOrDefault(c => c.Id == id);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
