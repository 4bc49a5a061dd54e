/*
 * Two ProductionService operations over the production-system tables, each opening its own
 * SYLEROCarManagerEntities context and disposing it on exit. One lists the devices attached to a
 * production system that have not yet left the store, joining device and device-type data into
 * OutMaterialInfo rows. The other sets the used flag on a production system record found by its No
 * and saves it. It then builds a detailed ProductionSystemInfo for that record when its system's
 * ProductStatus lies in a set range.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// 按生产系统查询未出库设备
        /// </summary>
        public IEnumerable<OutMaterialInfo> GetDevicesBySystemId(int systemId)
        {
            try
            {
                List<OutMaterialInfo> outMaterialInfos = new List<OutMaterialInfo>();
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Both joins are inner joins, so a production device whose DeviceId has no
                    // DeviceInfo row, or whose device TypeId has no DeviceType row, is dropped.
                    // The first projection continues "into d", which is why later code reaches the
                    // flattened fields through d.d.
                    var temp = from d in db.ProductionDevices
                               join dev in db.DeviceInfoes on d.DeviceId equals dev.Id
                               select new
                               {
                                   d.Id,
                                   d.ParentId,
                                   DeviceId = dev.Id,
                                   DeviceName = dev.Name,
                                   DeviceNo = dev.No,
                                   ModelName = dev.Model,
                                   TypeId = dev.TypeId,
                                   Unit = dev.Unit,
                                   Describe = dev.Describe,
                                   ProductionSystemId = d.ProductSystemId,
                                   d.IsOutStore,
                                   d.Num,
                               } into d
                               join dtype in db.DeviceTypes on d.TypeId equals dtype.Id
                               select new
                               {
                                   d,
                                   dtype.TypeName
                               };
                    // A row counts as still in store when IsOutStore is 0 or null, and any other
                    // value excludes it. The filter is composed onto the join, so the foreach runs
                    // one combined query.
                    var query = from d in temp
                                where d.d.ProductionSystemId == systemId && (d.d.IsOutStore==0||d.d.IsOutStore==null)
                                select d;
                    foreach (var item in query)
                    {
                        OutMaterialInfo outMaterialInfo = new OutMaterialInfo();
                        // A null Describe becomes an empty string, while the other text fields are
                        // copied as they are, nulls included.
                        outMaterialInfo.Describe = item.d.Describe == null ? "" : item.d.Describe;
                        outMaterialInfo.DeviceId = item.d.DeviceId;
                        outMaterialInfo.DeviceName = item.d.DeviceName;
                        outMaterialInfo.DeviceNo = item.d.DeviceNo;
                        outMaterialInfo.ModelName = item.d.ModelName;
                        outMaterialInfo.TypeId = (int)item.d.TypeId;
                        outMaterialInfo.TypeName = item.TypeName;
                        outMaterialInfo.Unit = item.d.Unit;
                        outMaterialInfo.Num = (int)item.d.Num;
                        outMaterialInfo.Id = item.d.Id;
                        // A null ParentId maps to 0, so a device with no parent row gets ParentId
                        // 0.
                        outMaterialInfo.ParentId = item.d.ParentId == null ? 0 : (int)item.d.ParentId;
                        outMaterialInfos.Add(outMaterialInfo);
                    }
                    // The list is filled before the context is disposed, so callers can use it
                    // after return. It is empty when nothing matches.
                    return outMaterialInfos;
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// 修改生产系统记录是否使用
        /// </summary>
        public ProductionSystemInfo ChangeProductionsystemRecodeUsed(string no, bool isUsed)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Whole tables are read into memory here, before the update. They feed
                    // ConverToProductionSystemInfoDetaile below instead of it querying again.
                    List<StaffInfo> staffInfos = db.StaffInfoes.ToList();
                    List<ProductionDocment> productionDocments = db.ProductionDocments.ToList();
                    List<ProjectTeam> projectTeams = db.ProjectTeams.ToList();
                    List<ProductionSystemRecode> productionSystemRecodes = db.ProductionSystemRecodes.ToList();
                    List<ProductionDevice> productionDevices = db.ProductionDevices.ToList();
                    List<ProductionSoftWare> productionSoftWares = db.ProductionSoftWares.ToList();
                    List<ProductionTask> productionTasks = db.ProductionTasks.ToList();
                    List<SoftWareInfo> softWareInfos = db.SoftWareInfoes.ToList();
                    List<ProductSystemInerType> productSystemInerTypes = db.ProductSystemInerTypes.ToList();
                    List<DocmentInfo> docmentInfos = db.DocmentInfoes.ToList();
                    List<DeviceInfo> deviceInfos = db.DeviceInfoes.ToList();
                    // When no record has this No, the method returns null and saves nothing. When
                    // several share it, only the first one found is changed.
                    ProductionSystemRecode productionSystemRecode = db.ProductionSystemRecodes.FirstOrDefault(r => r.No == no);
                    if (productionSystemRecode == null)
                        return null;
                    productionSystemRecode.IsUsed = isUsed ? 1 : 0;
                    // SaveChanges returns the number of entries written, which is 0 when nothing
                    // is written.
                    int result = db.SaveChanges();
                    if (result >= 0)
                    {
                        var recodes = from r in db.ProductionSystemRecodes
                                      join s in db.ProductionSystems on r.ProductionSystemId equals s.Id
                                      select new { r, s };
                        // Only a record whose system has ProductStatus 4 through 7 yields a model.
                        // For example, status 8 returns null, although the flag change was already
                        // saved.
                        var pro = recodes.FirstOrDefault(p => p.s.ProductStatus >= 4 && p.s.ProductStatus<8 &&  p.r.No == no);
                       
                        if (pro!=null)
                        {
                            
                            ProductionSystemInfo model = ConverToProductionSystemInfoDetaile(pro.s, projectTeams, staffInfos, productionSystemRecodes, productionDevices, productionSoftWares, productionDocments, productionTasks, softWareInfos, productSystemInerTypes, docmentInfos, deviceInfos);
                            // The record's No is set on the model after conversion.
                            model.No = pro.r.No;
                            return model;
                           
                           
                        }
                        else
                            return null;

                    }
                    else
                        return null;


                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception unchanged, the same as in the method above.
                throw;
            }
        }
    }
}
