/*
 * Converts between stock-related database entities and their service models, and records incoming
 * and outgoing storage registrations through a SYLEROCarManagerEntities context. The converters
 * fill display fields such as device name, model and number, and staff names, by matching ids
 * against a passed device list or Session.Instance.AllStaffOInfos, falling back to empty strings;
 * nullable numbers become 0. The out-storage renewal converters treat 1900-01-01 in entities and
 * DateTime.MinValue in models as "no date", mapping each way. AddInStorageInfo saves the storage
 * header first so its generated id can be stamped on each material detail, then raises stock
 * quantities and logs an In movement per material, while AddOutStorageInfo saves a single header
 * row. Both return the new id, or 0 when the first save writes nothing.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 领退库管理接口实现
    /// </summary>
    public partial class StockService : IStockService
    {
        #region 私有方法
        /// <summary>
        /// 外发物资岗位信息实体转换为外发物资岗位信息详细实体模型
        /// </summary>
        /// <param name="model">外发物资岗位信息实体</param>
        /// <param name="devices">所有物资对象</param>
        /// <returns>外发物资岗位信息详细实体模型</returns>
        private PositionOfOutMateriaInfo ConverToPositionOfOutMateria(PositionOfOutMateria model, List<DeviceInfo> devices)
        {
            // Matches on DeviceId; when no device in the list has that id, DeviceName, DeviceModel
            // and DeviceNo become empty strings rather than null, while the id and count fields
            // still carry the stored value, or 0 when it is null.
            DeviceInfo device = devices.FirstOrDefault(s => s.Id == model.DeviceId);
            return new PositionOfOutMateriaInfo()
            {
                DeviceId = model.DeviceId ?? 0,
                Extend = model.Extend ?? 0,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                OutMaterialId = model.OutMaterialId ?? 0,
                Num = model.Num ?? 0,
                PositionOfDeviceStoreId = model.PositionOfDeviceStoreId ?? 0,
                DeviceName = device == null ? "" : device.Name,
                DeviceModel=device==null?"":device.Model,
                DeviceNo=device==null?"":device.No
            };
        }
        /// <summary>
        /// 岗位物资信息Model转换为岗位物资信息Entity
        /// </summary>
        /// <param name="model">岗位物资信息Model</param>
        /// <returns>岗位物资信息Entity</returns>
        private PositionOfDeviceStore ConverToPositionOfDeviceStore(Model.PositionOfInMaterialInfo model, List<DeviceInfo> devices)
        {
            // DeviceCode is taken from the matched device's No rather than from the model, so a
            // DeviceId missing from devices yields an empty code; Id and DeviceStockId are not set
            // by this overload.
            DeviceInfo device = devices.FirstOrDefault(s => s.Id == model.DeviceId);
            return new PositionOfDeviceStore()
            {
                DeviceCode = device == null ? "" : device.No,
                DeviceId = model.DeviceId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Num = model.Num,
                Position = model.Position
            };
        }
        /// <summary>
        /// 岗位物资信息详细实体转换为岗位物资信息详细实体模型
        /// </summary>
        /// <param name="model">岗位物资信息详细实体</param>
        /// <param name="devices">所有物资对象</param>
        /// <returns>岗位物资信息详细实体模型</returns>
        private PositionOfDeviceStoreInfo ConverToPositionOfDeviceStoreInfo(PositionOfDeviceStore model, List<DeviceInfo> devices)
        {
            // Only DeviceName is looked up here; DeviceCode is copied from the stored row as it
            // is, and a null DeviceId or DeviceStockId becomes 0 in the model.
            DeviceInfo device = devices.FirstOrDefault(s => s.Id == model.DeviceId);
            return new PositionOfDeviceStoreInfo()
            {
                DeviceCode = model.DeviceCode,
                DeviceId = model.DeviceId ?? 0,
                DeviceStockId = model.DeviceStockId ?? 0,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Num = model.Num,
                Position = model.Position,
                DeviceName = device == null ? "" : device.Name,
                Id = model.Id
            };
        }
        /// <summary>
        /// 岗位物资信息Model转岗位物资信息Entity
        /// </summary>
        /// <param name="model">岗位物资信息Model</param>
        /// <returns>岗位物资信息Entity</returns>
        private PositionOfDeviceStore ConverToPositionOfDeviceStore(PositionOfDeviceStoreInfo model)
        {
            // Unlike the overload above, this one copies DeviceCode and DeviceStockId straight
            // from the model and needs no device list; Id is not copied, so the returned entity
            // keeps its default Id.
            return new PositionOfDeviceStore()
            {
                DeviceCode = model.DeviceCode,
                DeviceId = model.DeviceId,
                DeviceStockId = model.DeviceStockId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Num = model.Num,
                Position = model.Position
            };
        }

        /// <summary>
        /// 物资退库登记数据实体转换数据模型
        /// </summary>
        /// <param name="model">物资退库登记数据实体</param>
        /// <returns>物资退库登记数据模型</returns>
        private DeviceOutStorageRenewInfo ConverToDeviceOutStorageRenewInfo(DeviceOutStorageRenew model)
        {
            // Staff names come from the session's cached staff list, looked up once per role; a
            // lookup that finds no match leaves that role's name empty below.
            StaffInfo aplicatStaff = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == model.AplicatStaffId);
            StaffInfo approveStaff = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == model.ApproveStaffId);
            StaffInfo sureStaff = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == model.SureStaffId);
            // Entity dates that are null or equal 1900-01-01 both become DateTime.MinValue, e.g.
            // an unapproved row with ApproveDate 1900-01-01 yields ApproveDate MinValue; a null
            // Status becomes -1 before the cast to StatueType.
            return new DeviceOutStorageRenewInfo()
            {
                AplicatDate = model.AplicatDate == null || model.AplicatDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.AplicatDate.Value,
                AplicatStaffId = model.AplicatStaffId ?? 0,
                ApproveDate = model.ApproveDate == null || model.ApproveDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.ApproveDate.Value,
                ApproveStaffId = model.ApproveStaffId ?? 0,
                Id = model.Id,
                NewReturnDate = model.NewReturnDate == null || model.NewReturnDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.NewReturnDate.Value,
                OldReturnDate = model.OldReturnDate == null || model.OldReturnDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.OldReturnDate.Value,
                OutStorageId = model.OutStorageId ?? 0,
                Reason = model.Reason,
                RebackReason = model.RebackReason,
                AplicatStaffName = aplicatStaff == null ? "" : aplicatStaff.Name,
                ApproveStaffName = approveStaff == null ? "" : approveStaff.Name,
                Status = (StatueType)(model.Status ?? -1),
                SuerRemark = model.SuerRemark,
                SureDate = model.SureDate == null || model.SureDate == new DateTime(1900, 1, 1) ? DateTime.MinValue : model.SureDate.Value,
                SureStaffId = model.SureStaffId ?? 0,
                SureStaffName = sureStaff == null ? "" : sureStaff.Name
            };
        }
        /// <summary>
        /// 物资退库登记数据模型转换数据实体
        /// </summary>
        /// <param name="model">物资退库登记数据模型</param>
        /// <returns>物资退库登记数据实体</returns>
        private DeviceOutStorageRenew ConverToDeviceOutStorageRenew(DeviceOutStorageRenewInfo model)
        {
            // The reverse mapping turns DateTime.MinValue back into 1900-01-01, so an empty date
            // round-trips as 1900-01-01 in the entity; a fresh Guid string is set as Id on every
            // call, so model.Id is not carried over, and the staff names are not written.
            return new DeviceOutStorageRenew()
            {
                Id = Guid.NewGuid().ToString(),
                AplicatDate = model.AplicatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.AplicatDate,
                AplicatStaffId = model.AplicatStaffId,
                ApproveDate = model.ApproveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApproveDate,
                ApproveStaffId = model.ApproveStaffId,
                NewReturnDate = model.NewReturnDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.NewReturnDate,
                OldReturnDate = model.OldReturnDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.OldReturnDate,
                OutStorageId = model.OutStorageId,
                Reason = model.Reason,
                RebackReason = model.RebackReason,
                SuerRemark = model.SuerRemark,
                SureDate = model.SureDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SureDate,
                SureStaffId = model.SureStaffId
            };
        }
        #endregion

        #region Method
        /// <summary>
        /// 入库方法
        /// </summary>
        /// <param name="model">入库登记信息实体</param>
        public int AddInStorageInfo(InStorageInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // The creation time is set on the caller's model object itself before
                    // conversion, so the caller's instance also carries the timestamp afterwards.
                    model.CreatDate = DateTime.Now;
                    var inStorage = db.DeviceInStorages.Add(ConverToDeviceInStorage(model));
                    // The header is saved on its own first; if that save reports no written rows,
                    // all materials are skipped and 0 is returned.
                    if (db.SaveChanges() > 0)
                    {
                        // Materials must not be null, since ForEach on a null list throws after
                        // the header's save has already run; an empty list saves only the header
                        // and returns its id.
                        model.Materials.ForEach(s =>
                        {
                            // The new storage row's id is taken from the added entity.
                            s.DeviceInDetailStockId = inStorage.Id;
                            DeviceInDetailStock ddStock = ConverToDeviceInDetailStock(s);
                            db.DeviceInDetailStocks.Add(ddStock);
                            if (db.SaveChanges() > 0)
                            {
                                // Same rule as above: the detail id is set on ddStock by this save,
                                // and each material is saved one at a time so every detail gets
                                // its own id before the next is added.
                                // Adds this material's quantity to the existing stock row; if no
                                // row matches DeviceInStockId, FirstOrDefault yields null and this
                                // line throws.
                                db.DeviceInStocks.FirstOrDefault(d => d.Id == s.DeviceInStockId).Num += s.Num;
                                // The movement record links the new detail row to the stock row
                                // and stores the same quantity tagged as an In operation; e.g. a
                                // material with Num 5 raises its stock row's Num by 5 and logs one
                                // In record of 5.
                                DeviceInStockInfo info = new DeviceInStockInfo()
                                {
                                    DeviceInDetailStockId = ddStock.Id,
                                    DeviceInStockId = s.DeviceInStockId,
                                    Num = s.Num,
                                    Type = (int)DeviceOprationType.In
                                };
                                // This stock record and the quantity change above are written by
                                // the save for the following material or, for the last one, by the
                                // save after the loop.
                                db.DeviceInStockInfoes.Add(ConverToDeviceInStockInfo(info));
                            }
                        });
                        // This final save writes the last material's stock increase and movement
                        // record; with an empty Materials list it writes nothing.
                        db.SaveChanges();

                        // Returns the id of the storage row just added.
                        return inStorage.Id;
                    }

                    // Reached only when the header save wrote no rows, so no detail, stock or
                    // movement row has been touched.
                    return 0;
                }
            }
            catch
            {
                // The bare throw rethrows with the original stack trace, so database and lookup
                // failures reach the caller instead of being turned into a 0 result.
                throw;
            }
        }



        /// <summary>
        /// 物资外发登记
        /// </summary>
        /// <param name="model">物资外发登记信息实体</param>
        /// <returns>添加状态</returns>
        public int AddOutStorageInfo(OutStorageInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // As in the incoming case, the creation time is written onto the caller's
                    // model before it is converted to the entity.
                    model.CreatDate = DateTime.Now;
                    var outStorage = db.DeviceOutStorages.Add(ConverToDeviceOutStorage(model));
                    // Only one row is added, so this single save decides the result; this method
                    // adds no detail rows and changes no stock quantity.
                    if (db.SaveChanges() > 0)
                    {
                        // Returns the id of the outgoing-storage record just added.
                        return outStorage.Id;
                    }

                    // Reached only when the save reports no written rows.
                    return 0;
                }
            }
            catch
            {
                // Exceptions propagate unchanged to the caller, so 0 never signals an error here.
                throw;
            }
        }

        #endregion
    }
}
