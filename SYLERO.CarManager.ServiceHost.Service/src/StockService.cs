/*
 * Maps device in-storage receipts in both directions between the DeviceInStorage entity and the
 * InStorageInfo model, as part of the partial StockService. Entity to model looks up people and
 * the production number in the lists passed in. It takes device type names from
 * Session.Instance.AllDeviceTypes and turns null or 1900-01-01 dates into DateTime.MinValue. Each
 * material gets its position rows through ConverToPositionOfInMaterialInfo. Model to entity copies
 * the stored ids, numbers and values back, leaving out the looked-up names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using Material = SYLERO.CarManager.ServiceHost.Model.Material;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {
        #region 设备管理_设备入库

        /// <summary>
        /// 设备入库单转换为model
        /// </summary>
        /// <param name="deviceInstor"></param>
        /// <param name="staffInfos"></param>
        /// <param name="userInfos"></param>
        /// <param name="deviceTypes"></param>
        /// <returns></returns>
        private InStorageInfo ConverToInStorageInfo(DeviceInStorage deviceInstor, List<StaffInfo> staffInfos, List<UserInfo> userInfos, List<DeviceType> deviceTypes, List<Entity.PositionOfInMaterialInfo> PositionOfInMaterialInfoes, List<DeviceInfo> deviceInfos, List<ProductionInfo> productionInfos)
        {
            // Stays null when neither lookup matches, and the model then gets an empty
            // ApplicatUserName.
            StaffInfo staffInfo = null;
            // ApplicatUserId is nullable and compared with > 0, so a null or zero id falls through
            // to the staff-number lookup. For example, id 0 with number "A01" finds the user whose
            // StaffNo is "A01".
            if (deviceInstor.ApplicatUserId > 0)
            {
                staffInfo = staffInfos.FirstOrDefault(s => s.Id == deviceInstor.ApplicatUserId);
            }
            else if (deviceInstor.ApplicatUserNo != null)
            {
                var user = userInfos.FirstOrDefault(u => u.StaffNo == deviceInstor.ApplicatUserNo);
                if (user != null)
                {
                    // The new StaffInfo holds only Name, copied from PersonName, which is the one
                    // field the model reads below.
                    staffInfo = new StaffInfo {Name = user.PersonName};
                }
            }
            // The receiving person follows the same rule: InPersonId first, then InPersonNo
            // matched against userInfos.StaffNo.
            StaffInfo inStaffInfo = null;
            if (deviceInstor.InPersonId > 0)
            {
                inStaffInfo = staffInfos.FirstOrDefault(s => s.Id == deviceInstor.InPersonId);
            }
            else if (deviceInstor.InPersonNo != null)
            {
                var user = userInfos.FirstOrDefault(u => u.StaffNo == deviceInstor.InPersonNo);
                if (user != null)
                {
                    inStaffInfo = new StaffInfo {Name = user.PersonName};
                }
            }
            // The same two-step lookup is used for the stock person: StockPersonId, then
            // StockPersonNo.
            StaffInfo stockStaffInfo = null;
            if (deviceInstor.StockPersonId > 0)
            {
                stockStaffInfo = staffInfos.FirstOrDefault(s => s.Id == deviceInstor.StockPersonId);
            }
            else if (deviceInstor.StockPersonNo != null)
            {
                var user = userInfos.FirstOrDefault(u => u.StaffNo == deviceInstor.StockPersonNo);
                if (user != null)
                {
                    stockStaffInfo = new StaffInfo {Name = user.PersonName};
                }
            }
            // The production is looked up only when ProductionId is positive. Otherwise
            // ProductionNo becomes an empty string.
            ProductionInfo productionInfo = null;
            if (deviceInstor.ProductionId > 0)
            {
                productionInfo = productionInfos.FirstOrDefault(p => p.Id == deviceInstor.ProductionId);
            }

            // Each date maps both null and 1900-01-01 to DateTime.MinValue, so either one means no
            // date. Amount, TaxAmount and IsToTovoid are read with .Value, so the entity must have
            // them set or the nullable access throws InvalidOperationException. Other nullable ids
            // default to 0, and IsInput is false only for null or 0.
            var model = new InStorageInfo
            {
                Id = deviceInstor.Id,
                ApplicatDate = (deviceInstor.ApplicatDate == null || deviceInstor.ApplicatDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : deviceInstor.ApplicatDate.Value,
                ApplicatUserName = staffInfo == null ? "" : staffInfo.Name,
                ApplicatUserNo = deviceInstor.ApplicatUserNo,
                Contract = deviceInstor.Contract,
                ContractNo = deviceInstor.ContractNo,
                CreatDate = (deviceInstor.CreatDate == null || deviceInstor.CreatDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : deviceInstor.CreatDate.Value,
                DateTime = (deviceInstor.DateTime == null || deviceInstor.DateTime == new DateTime(1900, 1, 1)) ? DateTime.MinValue : deviceInstor.DateTime.Value,
                FactoryName = deviceInstor.FactoryName,
                InPersonName = inStaffInfo == null ? "" : inStaffInfo.Name,
                InPersonNo = deviceInstor.InPersonNo,
                No = deviceInstor.No,
                OrderNo = deviceInstor.OrderNo,
                OrderDate = (deviceInstor.OrderDate == null || deviceInstor.OrderDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : deviceInstor.OrderDate.Value,
                OrderName = deviceInstor.OrderName,
                PurchaseWay = deviceInstor.PurchaseWay,
                PurchaseName = deviceInstor.PurchaseName,
                PurchasePhone = deviceInstor.PurchasePhone,
                Amount = deviceInstor.Amount.Value,
                TaxAmount = deviceInstor.TaxAmount.Value,
                Statue = deviceInstor.Statue,
                StockPersonName = stockStaffInfo == null ? "" : stockStaffInfo.Name,
                StockPersonNo = deviceInstor.StockPersonNo,
                RebackeReason = deviceInstor.RebackeReason,
                IsToTovoid = deviceInstor.IsToTovoid.Value,
                Type = deviceInstor.Type != null ? deviceInstor.Type.Value: 0,
                DeviceVoucher = deviceInstor.DeviceVoucher,
                IsInput = (deviceInstor.IsInput == null) || (deviceInstor.IsInput == 0) ? false : true,
                ApplicatUserId = deviceInstor.ApplicatUserId != null ? deviceInstor.ApplicatUserId.Value : 0,
                InPersonId = deviceInstor.InPersonId != null ? deviceInstor.InPersonId.Value : 0,
                StockPersonId = deviceInstor.StockPersonId != null ? deviceInstor.StockPersonId.Value : 0,
                OutStorageId = deviceInstor.DeviceOutStorageId != null ? deviceInstor.DeviceOutStorageId.Value : 0,
                QualityDate =
                    (deviceInstor.QualityDate == null || deviceInstor.QualityDate == new DateTime(1900, 1, 1))
                        ? DateTime.MinValue
                        : deviceInstor.QualityDate.Value,
                BorrowId = deviceInstor.BorrowId != null ? deviceInstor.BorrowId.Value : 0,
                ProductionId = deviceInstor.ProductionId != null ? deviceInstor.ProductionId.Value : 0,
                ProductionNo = productionInfo == null ? "" : productionInfo.No,
                RepairId = deviceInstor.RepairId != null ? deviceInstor.RepairId.Value : 0
            };
            // Each InMaterialInfo of the entity becomes one Material in model.Materials, added in
            // iteration order.
            foreach (InMaterialInfo item in deviceInstor.InMaterialInfoes)
            {
                // The type name comes from Session.Instance.AllDeviceTypes matched on TypeId. With
                // no match, TypeName is an empty string.
                var deviceType = Session.Instance.AllDeviceTypes.FirstOrDefault(d => d.Id == item.TypeId);

                // Amount, DeviceId, Price, Num, TaxAmount and TypeId are read with .Value and must
                // be set. BackNum, QualifiedNum, FactoryId and OutMaterialId fall back to 0, and
                // IsCreatRecord is true for anything not equal to 0.
                Material material = new Material
                {
                    Amount = item.Amount.Value,
                    DeviceNo = item.DeviceNo,
                    DeviceId = item.DeviceId.Value,
                    Id = item.Id,
                    Price = item.Price.Value,
                    DeviceName = item.DeviceName,
                    ModelName = item.ModelName,
                    Num = item.Num.Value,
                    TaxAmount = item.TaxAmount.Value,
                    TypeId = item.TypeId.Value,
                    TypeName = deviceType == null ? "" : deviceType.TypeName,
                    Unit = item.Unit,
                    Describe = item.Describe,
                    InStorageId = (int) item.InStorageId,
                    BackNum = item.BackNum??0,
                    QualifiedNum = item.QualifiedNum??0,
                    FactoryId = item.FactoryId!=null?item.FactoryId.Value:0,
                    IsCreatRecord = item.IsCreatRecord == 0 ? false : true,
                    OutMaterialId = item.OutMaterialId!=null?item.OutMaterialId.Value:0,
                    ProductionSystemRecodeIds = item.ProductionSystemRecodeId
                };

                // Position rows belong to this material when InMaterialInfoId equals the
                // material's Id, so rows for other materials in the shared list are skipped.
                var pois = PositionOfInMaterialInfoes.Where(p => p.InMaterialInfoId == item.Id);
                // The device collection is turned into a List and passed to
                // ConverToPositionOfInMaterialInfo for each position row.
                var deviceInfosList = deviceInfos.ToList();
                foreach (Entity.PositionOfInMaterialInfo poi in pois)
                {
                    // Each matching position row is converted and appended to the material's 入库明细
                    // collection.
                    material.入库明细.Add(ConverToPositionOfInMaterialInfo(poi, deviceInfosList));
                }
                // The material is added only after its position rows, so the model gets it
                // complete.
                model.Materials.Add(material);
            }
            // The returned model carries every material of the entity together with its position
            // rows.
            return model;
        }

        /// <summary>
        /// 设备入库单转换为entity
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private DeviceInStorage ConverToDeviceInStorage(InStorageInfo model)
        {
            // Copies the stored fields one to one. The looked-up names (ApplicatUserName,
            // InPersonName, StockPersonName, ProductionNo) and IsInput are not written back,
            // because the entity keeps ids and numbers. Dates are copied unchanged, so a
            // DateTime.MinValue in the model reaches the entity as MinValue, not as 1900-01-01.
            DeviceInStorage deviceInStorage = new DeviceInStorage
            {
                Id = model.Id,
                Amount = model.Amount,
                ApplicatDate = model.ApplicatDate,
                ApplicatUserNo = model.ApplicatUserNo,
                Contract = model.Contract,
                TaxAmount = model.TaxAmount,
                ContractNo = model.ContractNo,
                CreatDate = model.CreatDate,
                DateTime = model.DateTime,
                FactoryName = model.FactoryName,
                InPersonNo = model.InPersonNo,
                No = model.No,
                OrderDate = model.OrderDate,
                OrderNo = model.OrderNo,
                OrderName = model.OrderName,
                PurchaseName = model.PurchaseName,
                PurchasePhone = model.PurchasePhone,
                PurchaseWay = model.PurchaseWay,
                Statue = model.Statue,
                StockPersonNo = model.StockPersonNo,
                RebackeReason = model.RebackeReason,
                IsToTovoid = model.IsToTovoid,
                Type = model.Type,
                DeviceVoucher = model.DeviceVoucher,
                ApplicatUserId = model.ApplicatUserId,
                InPersonId = model.InPersonId,
                StockPersonId = model.StockPersonId,
                DeviceOutStorageId = model.OutStorageId,
                BorrowId = model.BorrowId,
                QualityDate = model.QualityDate,
                ProductionId = model.ProductionId,
                RepairId = model.RepairId
            };
            // List.ForEach runs the lambda for each material in order and adds one InMaterialInfo
            // per material to the entity.
            model.Materials.ForEach(m =>
            {
                // Only these fields are carried over. BackNum, QualifiedNum, FactoryId,
                // IsCreatRecord and the 入库明细 position rows are not set on the entity here.
                InMaterialInfo materialInfo = new InMaterialInfo
                {
                    Amount = m.Amount,
                    TaxAmount = m.TaxAmount,
                    DeviceNo = m.DeviceNo,
                    DeviceId = m.DeviceId,
                    DeviceName = m.DeviceName,
                    Id = m.Id,
                    InStorageId = m.InStorageId,
                    ModelName = m.ModelName,
                    Num = m.Num,
                    Price = m.Price,
                    TypeId = m.TypeId,
                    Unit = m.Unit,
                    Describe = m.Describe,
                    OutMaterialId = m.OutMaterialId,
                    ProductionSystemRecodeId = m.ProductionSystemRecodeIds
                };
                // Materials are appended to InMaterialInfoes in the same order as model.Materials.
                deviceInStorage.InMaterialInfoes.Add(materialInfo);
            });
            // The entity is returned with its header fields and one material row per model
            // material.
            return deviceInStorage;
        }

        #endregion
    }
}
