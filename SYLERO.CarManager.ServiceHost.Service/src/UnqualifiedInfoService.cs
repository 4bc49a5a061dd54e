/*
 * Reads and updates records of devices flagged as unqualified through an Entity Framework context,
 * and turns each stored row into an UnqualifiedInfo model. Each public method opens and disposes
 * its own context, so no state is kept between calls. The two paging methods left-join the records
 * to DeviceInfo, apply filters, count the matches and then take one page. They then load the
 * staff, factory, platform and device tables into memory and pass each page row to
 * ConverToUnqualifiedInfo, which looks up display names in those lists.
 * ChangeUnqualifiedInfoStatus decides which fields to write from the new status.
 */
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public class UnqualifiedInfoService : IUnqualifiedInfoService
    {
        /// <summary>
        /// Turns nullable entity fields into non-nullable model fields. A null id or count becomes
        /// 0, a missing lookup becomes "", and a null Source becomes 全部. Names such as
        /// PurechaseName come from the passed lists, matched by id, and not from the row's own name
        /// columns.
        /// </summary>
        private UnqualifiedInfo ConverToUnqualifiedInfo(DeviceOfUnqualified model, List<StaffInfo> staffInfos, List<FactoryInfo> factorys, List<PlatformCarInfoConfig> platCarConfigs, List<DeviceInfo> devices)
        {
            DeviceInfo device = null;
            FactoryInfo factory = null;
            PlatformCarInfoConfig platform = null;
            StaffInfo staff = null, inspector = null;

            // When PurechaseId is null, comparing it with an int never matches, so staff stays
            // null and PurechaseName becomes "". The same holds for the other four lookups.
            staff = staffInfos.FirstOrDefault(s => s.Id == model.PurechaseId);
            inspector = staffInfos.FirstOrDefault(s => s.Id == model.QualityInspectorId);
            device = devices.FirstOrDefault(d => d.Id == model.DeviceId);
            factory = factorys.FirstOrDefault(f => f.Id == model.FactoryId);
            platform = platCarConfigs.FirstOrDefault(p => p.Id == model.PlatformId);

            // A date that is null or equal to 1900-01-01 becomes DateTime.MinValue. The filtering
            // overload of GetUnqualifiedInfoByPages reads DateTime.MinValue as no filter, so such
            // a model can be passed back without adding a date condition.
            return new UnqualifiedInfo
            {
                CreateDateTime = (model.CreateDateTime == null || model.CreateDateTime == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.CreateDateTime.Value,
                DealDateTime = (model.DealDateTime == null || model.DealDateTime == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.DealDateTime.Value,
                DelContent = model.DelContent,
                DeviceId = model.DeviceId == null ? 0 : model.DeviceId.Value,
                FactoryId = model.FactoryId == null ? 0 : model.FactoryId.Value,
                DeviceModel = device == null ? "" : device.Model,
                DeviceName = device == null ? "" : device.Name,
                DeviceNo = device == null ? "" : device.No,
                FactoryName = factory == null ? "" : factory.FactoryName,
                InStorerageId = model.InStorerageId == null ? 0 : model.InStorerageId.Value,
                MaterialId = model.MaterialId == null ? 0 : model.MaterialId.Value,
                Num = model.Num == null ? 0 : model.Num.Value,
                PlatformId = model.PlatformId == null ? 0 : model.PlatformId.Value,
                PlatformNo = platform == null ? "" : platform.CarNo,
                PurechaseId = model.PurechaseId == null ? 0 : model.PurechaseId.Value,
                PurechaseName = staff == null ? "" : staff.Name,
                QualityDateTime = (model.QualityDateTime == null || model.QualityDateTime == new DateTime(1900, 1, 1)) ? DateTime.MinValue : model.QualityDateTime.Value,
                QualityInspectorId = model.QualityInspectorId == null ? 0 : model.QualityInspectorId.Value,
                QualityInspectorName = inspector == null ? "" : inspector.Name,
                QulityContent = model.QulityContent,
                Source = model.Source == null ? UnqualifiedSource.全部 : (UnqualifiedSource)model.Source.Value,
                Status = model.Status == null ? 0 : model.Status.Value,
                Id=model.Id
            };
        }

        /// <summary>
        /// The caller must pass the Id of an existing record, because info is used without a null
        /// check. Status and the purchase id and name are written in every case. Returns true when
        /// SaveChanges reports at least one written row.
        /// </summary>
        public bool ChangeUnqualifiedInfoStatus(UnqualifiedInfo model)
        {
            // catch { throw; } rethrows the same exception, so callers see exactly what the
            // context threw.
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var info = db.DeviceOfUnqualifieds.FirstOrDefault(s => s.Id == model.Id);
                    info.Status = model.Status;
                    info.PurechaseId = model.PurechaseId;
                    info.PurechaseName = model.PurechaseName;
                    // info.Status already holds the new value here. Status 1 stamps the quality
                    // time and copies the inspector fields. Status 2 stamps the deal time and
                    // copies DeviceId and DelContent. Any other status writes only the three
                    // common fields.
                    switch (info.Status)
                    {
                        case 1:
                            info.QualityDateTime = DateTime.Now;
                            info.QualityInspectorId = model.QualityInspectorId;
                            info.QualityInspectorName = model.QualityInspectorName;
                            info.QulityContent = model.QulityContent;
                            break;
                        case 2:
                            info.DealDateTime = DateTime.Now;
                            info.DeviceId = model.DeviceId;
                            info.DelContent = model.DelContent;
                            break;
                    }
                    return db.SaveChanges() > 0;
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Returns null when no row has this id. Otherwise it loads all four lookup tables in full
        /// to convert the single row.
        /// </summary>
        public UnqualifiedInfo GetUnqualifiedInfoById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var info = db.DeviceOfUnqualifieds.FirstOrDefault(s => s.Id == id);
                    return info == null ? null : ConverToUnqualifiedInfo(info,db.StaffInfoes.ToList(),db.FactoryInfoes.ToList(),db.PlatformCarInfoConfigs.ToList(),db.DeviceInfoes.ToList());
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// A field of model filters the results only when it holds a value. DateTime.MinValue
        /// dates, ids and Status of 0 or less, empty strings and Source 全部 add no condition. For
        /// example, a model with only FactoryId = 5 returns the records of factory 5.
        /// </summary>
        public IEnumerable<UnqualifiedInfo> GetUnqualifiedInfoByPages(int pageIndex, int pageSize, UnqualifiedInfo model, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var list = new List<UnqualifiedInfo>();
                    // The left join on DeviceId keeps records whose DeviceId is null or points at
                    // no DeviceInfo; only the device filters below leave them out.
                    var query = db.DeviceOfUnqualifieds.GroupJoin(db.DeviceInfoes, u => u.DeviceId, d => d.Id, (u, ds) => new { u, ds }).SelectMany(x => x.ds.DefaultIfEmpty(), (x, d) => new { x.u, d }).Where(d=>d.u.Id>0);
                    // Each date filter matches rows whose stored date lies between the values that
                    // ToStartDateTime and ToEndDateTime return for the model's date, with both
                    // ends included.
                    if (model.CreateDateTime != DateTime.MinValue) { var start = model.CreateDateTime.ToStartDateTime(); var end = model.CreateDateTime.ToEndDateTime(); query = query.Where(q => q.u.CreateDateTime >= start && q.u.CreateDateTime <= end); }
                    if (model.DealDateTime != DateTime.MinValue) { var start = model.DealDateTime.ToStartDateTime(); var end = model.DealDateTime.ToEndDateTime(); query = query.Where(q => q.u.DealDateTime >= start && q.u.DealDateTime <= end); }
                    if (model.QualityDateTime != DateTime.MinValue) { var start = model.QualityDateTime.ToStartDateTime(); var end = model.QualityDateTime.ToEndDateTime(); query = query.Where(q => q.u.QualityDateTime >= start && q.u.QualityDateTime <= end); }
                    if (!string.IsNullOrEmpty(model.DelContent)) query = query.Where(q => q.u.DelContent == model.DelContent);
                    if (model.DeviceId > 0) query = query.Where(q => q.u.DeviceId == model.DeviceId);
                    if (model.FactoryId > 0) query = query.Where(q => q.u.FactoryId == model.FactoryId);
                    if (model.InStorerageId > 0) query = query.Where(q => q.u.InStorerageId == model.InStorerageId);
                    if (model.MaterialId > 0) query = query.Where(q => q.u.MaterialId == model.MaterialId);
                    if (model.PlatformId > 0) query = query.Where(q => q.u.PlatformId == model.PlatformId);
                    if (model.PurechaseId > 0) query = query.Where(q => q.u.PurechaseId == model.PurechaseId);
                    if (model.QualityInspectorId > 0) query = query.Where(q => q.u.QualityInspectorId == model.QualityInspectorId);
                    // Source is stored as an int, so the enum is cast before the comparison.
                    if(model.Source!=UnqualifiedSource.全部) query = query.Where(q => q.u.Source == (int)model.Source);
                    if (model.Status > 0) query = query.Where(q => q.u.Status == model.Status);
                    if (!string.IsNullOrEmpty(model.DeviceNo)) query = query.Where(q => q.d.No == model.DeviceNo);
                    if (!string.IsNullOrEmpty(model.DeviceName)) query = query.Where(q => q.d.Name == model.DeviceName);
                    // The count runs after every filter and before Skip/Take, so totle holds all
                    // matches and not the page size.
                    totle = query.Count();
                    // pageIndex starts at 1. For example, pageIndex 3 with pageSize 20 skips 40
                    // rows and takes the next 20, newest Id first. LINQ to Entities only accepts
                    // Skip after an ordering, which is why OrderByDescending comes first.
                    query = query.OrderByDescending(c => c.u.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    // Each table is read once per call and shared by every row on the page,
                    // instead of one query per row.
                    var staffInfos = db.StaffInfoes.ToList();
                    var factorys = db.FactoryInfoes.ToList();
                    var platCarConfigs = db.PlatformCarInfoConfigs.ToList();
                    var devices = db.DeviceInfoes.ToList();
                    // Enumerating query runs the paged SQL. This needs db to be open, so it must
                    // stay inside the using block.
                    foreach (var item in query)
                    {
                        list.Add(ConverToUnqualifiedInfo(item.u, staffInfos, factorys, platCarConfigs, devices));
                    }
                    return list;
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Free-text search. When key is not empty, a row matches if key appears in any of the
        /// record's text columns or in the joined device's name, model or number. An empty or null
        /// key returns every record.
        /// </summary>
        public IEnumerable<UnqualifiedInfo> GetUnqualifiedInfoByPages(int pageIndex, int pageSize, string key, out int totle)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var list = new List<UnqualifiedInfo>();
                    // The projection reads Name, Model and No from a device that may be missing.
                    // The query runs as SQL, so these come back null for records without a device,
                    // and those records can then match only on their own columns.
                    var query = db.DeviceOfUnqualifieds.GroupJoin(db.DeviceInfoes, u => u.DeviceId, d => d.Id, (u, ds) => new { u, ds }).SelectMany(x => x.ds.DefaultIfEmpty(), (x, d) => new { x.u, d.Name, d.Model, d.No }).Where(d => d.u.Id > 0);
                    // PurechaseName and QualityInspectorName are matched against the names stored
                    // on the record, while the returned models show the names looked up from
                    // StaffInfo.
                    if(!string.IsNullOrEmpty(key)) query=query.Where(d=>d.u.DelContent.Contains(key)||d.u.PurechaseName.Contains(key)||d.u.QualityInspectorName.Contains(key)|| d.u.QulityContent.Contains(key)||d.Name.Contains(key)|| d.Model.Contains(key)|| d.No.Contains(key));
                    totle = query.Count();
                    query = query.OrderByDescending(c => c.u.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
                    var staffInfos = db.StaffInfoes.ToList();
                    var factorys = db.FactoryInfoes.ToList();
                    var platCarConfigs = db.PlatformCarInfoConfigs.ToList();
                    var devices = db.DeviceInfoes.ToList();
                    foreach (var query1 in query)
                    {
                        var item = ConverToUnqualifiedInfo(query1.u, staffInfos, factorys, platCarConfigs, devices);
                        if (query1.u.FactoryId > 0)
                        { 
                            var factory = factorys.FirstOrDefault(f => f.Id == query1.u.FactoryId);
                            // When no factory has this id, FactoryName is set to "".
                            item.FactoryName = factory == null ? "" : factory.FactoryName;
                        }
                        list.Add(item);
                    }
                    return list;
                }
            }
            catch { throw; }
        }
    }
}
