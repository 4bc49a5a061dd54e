/*
 * Saves a production system inner type together with its devices, child devices, software,
 * documents and tasks through one Entity Framework context. Each item is inserted when no stored
 * row has the same Id; otherwise the tracked row is updated. The method first loads the stored
 * rows of each table into lists and picks the target system and the first query row. It then saves
 * the inner type, so its Id exists before the children reference it. Devices, software, documents
 * and tasks follow in that order; inserts are saved one at a time so each new Id can be read back,
 * and a final SaveChanges writes the updates to tracked rows.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// t is changed in place: its ProductionId, ProductionSystemId and Id, and the ids on its
        /// items, are overwritten here. A NullReferenceException follows if the ProductionQuerys
        /// table is empty, or if neither an IsModify 1 nor an IsModify 0 system exists.
        /// </summary>
        public void AddProductionSystemInterType(ProductionSystemInerTypeInfo t)
        {
            using (var db = new SYLEROCarManagerEntities())
            {
                int result = 0;
                var allsystemInerTypes = db.ProductSystemInerTypes.ToList();
                ProductionSystem system = db.ProductionSystems.FirstOrDefault(s => s.IsModify == 0);
                ProductionSystem modifySystem = db.ProductionSystems.FirstOrDefault(s => s.IsModify == 1);
                ProductionQuery query = db.ProductionQuerys.FirstOrDefault();

                Func<SYLERO.CarManager.ServiceHost.Entity.ProductionDevice, bool> deivicfunc = dev => dev.Id != 0;
                // Device, software, document and task matches below are looked up in these lists,
                // which hold every stored row of the tables.
                var alldbproductionDevices = db.ProductionDevices.Where(deivicfunc).ToList();

                var allproductionDevices = new List<ProductionDevice>();
                var allproductionsoftWares = new List<ProductionSoftWare>();
                var alldbproductionsoftWares = db.ProductionSoftWares.Where(softfunc => softfunc.Id != 0).ToList();

                var alldbproductiondocs = db.ProductionDocments.Where(docfunc => docfunc.Id != 0).ToList();
                var allproductiondocs = new List<ProductionDocment>();

                var alldbproductiontasks = db.ProductionTasks.Where(tasksfunc => tasksfunc.Id != 0).ToList();
                var allproductiontasks = new List<ProductionTask>();

                t.ProductionId = query.Id;
                // When both systems exist the IsModify 1 row wins; the IsModify 0 row is only the
                // fallback. The same choice is repeated for devices and tasks below.
                t.ProductionSystemId = modifySystem == null ? system.Id : modifySystem.Id;

                // A match means t describes a stored type and its fields are copied onto the
                // tracked row; otherwise a new row is added.
                Func<SYLERO.CarManager.ServiceHost.Entity.ProductSystemInerType, bool> func = type => type.Id == t.Id;
                var modifyInerType = allsystemInerTypes.FirstOrDefault(func);
                SYLERO.CarManager.ServiceHost.Entity.ProductSystemInerType inertype = null;
                if (modifyInerType == null)
                {
                    inertype = ConverToProductionSystemInerType(t);
                    db.ProductSystemInerTypes.Add(inertype);
                }
                else
                {
                    // A false or null IsMixed is stored as 0.
                    modifyInerType.IsMixed = (t.IsMixed == true ? 1 : 0);
                    modifyInerType.Extend = t.Extend;
                    modifyInerType.ExtendEx = t.ExtendEx;
                    modifyInerType.Type = (int?)t.Type;
                    modifyInerType.TypeName = t.TypeName;
                }
                // Saved before any child is handled, so a newly added type has its generated Id
                // for the InnerTypeId and InerTypeId values set below.
                db.SaveChanges();
                // The new type is the row added above, whose Id the save has set. It is used only
                // when no stored type matched t.Id.
                t.Id = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                t.ProductionDeviceInfos.ForEach(d =>
                {
                    // product is converted from d before d's ids are reassigned below. It is the
                    // copy recorded in allproductionDevices, while the row actually inserted is
                    // converted again afterwards.
                    var product = ConverToProductionDevice(d);
                    d.InnerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                    d.ProductSystemId = modifySystem == null ? system.Id : modifySystem.Id;
                    // A non-zero Extend replaces d.Id, so the item is matched against that stored
                    // device: with Extend 42 the lookup finds stored row 42 and updates it.
                    if (d.Extend != 0)
                    {
                        d.Id = d.Extend;
                    }

                    Func<SYLERO.CarManager.ServiceHost.Entity.ProductionDevice, bool> func2 = dev => dev.Id == d.Id;
                    // The lists leave out rows whose Id is 0, so an item whose Id is still 0 never
                    // matches and is always inserted.
                    var modifyDevice = alldbproductionDevices.FirstOrDefault(func2);
                    if (modifyDevice == null)
                    {
                        var addedDevice = ConverToProductionDevice(d);
                        db.ProductionDevices.Add(addedDevice);
                        // Children are only added when this save reports at least one written row.
                        if (db.SaveChanges() > 0)
                        {

                            // The parent's new Id, set by the save, becomes each child's
                            // ParentId.
                            product.Id = addedDevice.Id;

                            allproductionDevices.Add(product);

                            d.子件集.ForEach(cd =>
                            {
                                cd.ParentId = product.Id;
                                cd.InnerTypeId = d.InnerTypeId;
                                cd.StaffId = d.StaffId;
                                cd.ProductSystemId = d.ProductSystemId;
                                var deviceChild = ConverToProductionDevice(cd);
                                // Id is reset to 0 so the child is inserted as a new row whatever
                                // Id the incoming item carried.
                                deviceChild.Id = 0;
                                db.ProductionDevices.Add(deviceChild);
                                // Each child is saved on its own, which gives it its Id.
                                db.SaveChanges();

                                allproductionDevices.Add(deviceChild);
                            });
                            // Saves once more after all children; result holds the count of rows
                            // this last save wrote.
                            result = db.SaveChanges();
                        }
                    }
                    else
                    {
                        // modifyDevice is tracked by the context, so these assignments are written
                        // by a later SaveChanges rather than here. The InnerTypeId and
                        // ProductSystemId set on d above are not copied to the stored row.
                        modifyDevice.DeviceId = d.DeviceId;
                        // An unset DateTime.MinValue is written as 1 January 1900; the same rule
                        // is applied to every date in this method.
                        modifyDevice.EndTime = d.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : d.EndTime;
                        modifyDevice.Id = d.Id;
                        modifyDevice.No = d.No;
                        modifyDevice.Num = d.Num;
                        modifyDevice.StaffId = d.StaffId;
                        modifyDevice.StartTime = d.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : d.StartTime;
                        modifyDevice.ParentId = d.ParentId;

                        allproductionDevices.Add(product);
                        d.子件集.ForEach(cd =>
                        {
                            Func<SYLERO.CarManager.ServiceHost.Entity.ProductionDevice, bool> func3 = dev => dev.Id == cd.Id;
                            // Children are matched by their own Id against the stored devices; an
                            // unmatched child is inserted with the parent's inner type, staff and
                            // system.
                            var modifychild = alldbproductionDevices.FirstOrDefault(func3);
                            if (modifychild == null)
                            {
                                // New children take product.Id as ParentId, the id carried by the
                                // converted copy of d.
                                cd.ParentId = product.Id;
                                cd.InnerTypeId = d.InnerTypeId;
                                cd.StaffId = d.StaffId;
                                cd.ProductSystemId = d.ProductSystemId;
                                modifychild = ConverToProductionDevice(cd);
                                modifychild.Id = 0;
                                db.ProductionDevices.Add(modifychild);
                                db.SaveChanges();
                            }
                            else
                            {
                                modifychild.DeviceId = cd.DeviceId;
                                modifychild.EndTime = cd.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : cd.EndTime;
                                modifychild.Id = cd.Id;
                                modifychild.No = cd.No;
                                modifychild.Num = cd.Num;
                                modifychild.StaffId = cd.StaffId;
                                modifychild.StartTime = cd.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : cd.StartTime;
                                // An existing child is re-parented to d.Id, which is the stored
                                // parent's Id after any Extend substitution.
                                modifychild.ParentId = d.Id;
                            }
                            allproductionDevices.Add(modifychild);
                        });
                    }
                });
                t.ProductionSoftWareInfos.ForEach(s =>
                {
                    var sw = ConverToProductionSoftWare(s);
                    // Software follows the device rule: a non-zero Extend replaces the Id before
                    // the lookup, and an unmatched item is inserted and saved at once so its new
                    // Id can be copied into sw.
                    s.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                    if (s.Extend != 0)
                    {
                        s.Id = s.Extend;
                    }

                    Func<SYLERO.CarManager.ServiceHost.Entity.ProductionSoftWare, bool> func4 = sf => sf.Id == s.Id;
                    var modifyinsoftWares = alldbproductionsoftWares.FirstOrDefault(func4);
                    if (modifyinsoftWares == null)
                    {
                        var addedSoftWare = db.ProductionSoftWares.Add(ConverToProductionSoftWare(s));
                        db.SaveChanges();
                        sw.Id = addedSoftWare.Id;
                    }
                    else
                    {
                        modifyinsoftWares.No = s.SoftWareNo;
                        // s.SoftWareInfo must be non-null for an update; only No and SoftWareId
                        // change on the stored row.
                        modifyinsoftWares.SoftWareId = s.SoftWareInfo.Id;
                    }
                    allproductionsoftWares.Add(sw);
                });
                t.ProductionDocments.ForEach(d =>
                {
                    var doc = ConverToProductionDocment(d);
                    // Documents have no Extend substitution; they match on their own Id, and only
                    // DocmentId and No change on an update.
                    d.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;

                    Func<SYLERO.CarManager.ServiceHost.Entity.ProductionDocment, bool> func5 = dc => dc.Id == d.Id;
                    var modifydoc = alldbproductiondocs.FirstOrDefault(func5);
                    if (modifydoc == null)
                    {
                        var addedDocment = db.ProductionDocments.Add(ConverToProductionDocment(d));
                        db.SaveChanges();
                        doc.Id = addedDocment.Id;
                    }
                    else
                    {
                        modifydoc.DocmentId = d.DocmentId;
                        modifydoc.No = d.No;
                    }
                    allproductiondocs.Add(doc);
                });
                // Tasks are entity objects themselves: a new one is added as s directly, so the
                // saved Id lands on the same object held in t.ProductionTasks.
                t.ProductionTasks.ForEach(s =>
                {
                    s.InerTypeId = modifyInerType == null ? inertype.Id : modifyInerType.Id;
                    s.ProductionSystemId = modifySystem == null ? system.Id : modifySystem.Id;

                    Func<SYLERO.CarManager.ServiceHost.Entity.ProductionTask, bool> func6 = st => st.Id == s.Id;
                    var modifytask = alldbproductiontasks.FirstOrDefault(func6);
                    if (modifytask == null)
                    {
                        // Dates of a new task are normalised on s itself before the insert, so t
                        // also sees the 1 January 1900 values.
                        s.StartTime = s.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.StartTime;
                        s.EndTime = s.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.EndTime;
                        s.PlanStartTime = s.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanStartTime;
                        s.PlanEndTime = s.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanEndTime;
                        s.AssignTime = s.AssignTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.AssignTime;

                        // The save gives the new task its Id in the returned list.
                        db.ProductionTasks.Add(s);
                        db.SaveChanges();
                    }
                    else
                    {
                        // Renaming a stored task marks it as changed; a stored task whose Name is
                        // null throws here.
                        if (!modifytask.Name.Equals(s.Name))
                        {
                            modifytask.IsChangeTask = 1;//设置为更换过的任务，不可再删除
                        }
                        modifytask.ChangeStaffId = s.ChangeStaffId;
                        modifytask.ChangeStaffName = s.ChangeStaffName;
                        modifytask.ChargerId = s.ChargerId;
                        modifytask.chargerName = s.chargerName;
                        modifytask.Describle = s.Describle;
                        modifytask.EndTime = s.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.EndTime;
                        modifytask.FileSize = s.FileSize;
                        modifytask.FileIcon = s.FileIcon;
                        modifytask.FilePath = s.FilePath;
                        modifytask.Name = s.Name;
                        modifytask.No = s.No;
                        modifytask.pdfPath = s.pdfPath;
                        modifytask.PlanEndTime = s.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanEndTime;
                        modifytask.PlanStartTime = s.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.PlanStartTime;
                        modifytask.AssignTime = s.AssignTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.AssignTime;
                        modifytask.ProductStatus = s.ProductStatus;
                        modifytask.StartTime = s.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : s.StartTime;

                    }
                    allproductiontasks.Add(s);
                });
                // Writes the updates made to tracked rows above (type, devices, children,
                // software, documents, tasks) that no earlier save in this method already wrote.
                db.SaveChanges();
            }
        }  
    }
}
