/*
 * Converts outbound-stock records between the storage entities (DeviceOutStorage, OutMaterial and
 * the position rows) and the service models (OutStorageInfo, OutMaterialInfo and the position
 * infos) for StockService. ConverToOutStorageInfo takes lookup lists from the caller and resolves
 * names for people, the customer and device types from them. It turns nullable entity fields into
 * non-null defaults and sets a reminder flag from the approval date and a NotifyDays setting. It
 * then converts each material together with its position rows. ConverToDeviceOutStorage maps back
 * the other way, turning DateTime.MinValue into 1900-01-01, so the two methods agree on how a
 * missing date is stored. The position converters copy fields across; the entity-to-model one also
 * fills device name, number and model from a device list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Common.Extension;
using SYLERO.CarManager.ServiceHost.Common.Helpers;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {

        #region 转换方法
        /// <summary>
        /// 转换出库信息
        /// </summary>
        /// <param name="deviceOutstor"></param>
        /// <returns></returns>
        OutStorageInfo ConverToOutStorageInfo(DeviceOutStorage deviceOutstor, List<StaffInfo> staffInfos, List<UserInfo> userInfos, List<CustomerInfo> customers, List<DeviceType> deviceTypes,
            List<PositionOfOutMateria> positionOfOutMaterias, List<DeviceInfo> deviceInfos,List<DeviceOutStorageRenew> deviceOutStorageRenews)
        {
            #region 查找人员
            // Each person (applicant, approver, out person, stock person) is resolved the same
            // way. A positive id is looked up in staffInfos; a null id compares as not greater
            // than 0, so it falls through to the number branch. Otherwise a non-null number is
            // matched against UserInfo.StaffNo. If nothing matches, the person stays null and its
            // name becomes "" in the model below.
            StaffInfo hr_applicantPerson = null;
            if (deviceOutstor.ApplicatUserId > 0)
            {
                //从员工表中查找这个人
                hr_applicantPerson = staffInfos.FirstOrDefault(s => s.Id == deviceOutstor.ApplicatUserId);
            }
            else if (deviceOutstor.ApplicatUserNo != null)
            {
                //从用户表中查找这个人,找到了就用他的姓名
                UserInfo user = userInfos.FirstOrDefault(u => u.StaffNo == deviceOutstor.ApplicatUserNo);
                if (user != null)
                {
                    // Only Name is read from these people later, so a bare StaffInfo holding the
                    // user's PersonName is enough to stand in for a staff record.
                    hr_applicantPerson = new StaffInfo()
                    {
                        Name = user.PersonName,
                    };
                }
            }
            StaffInfo hr_approve = null;
            if (deviceOutstor.ApprovalPersonId > 0)
            {
                //从员工表中查找这个人
                hr_approve = staffInfos.FirstOrDefault(s => s.Id == deviceOutstor.ApprovalPersonId);
            }
            else if (deviceOutstor.ApprovalPersonNo != null)
            {
                //从用户表中查找这个人,找到了就用他的姓名
                UserInfo user = userInfos.FirstOrDefault(u => u.StaffNo == deviceOutstor.ApprovalPersonNo);
                if (user != null)
                {
                    hr_approve = new StaffInfo()
                    {
                        Name = user.PersonName,
                    };
                }
            }
            // An id of 0 or null with a null OutPersonNo leaves the out person unresolved, and
            // OutPersonName ends up "".
            StaffInfo hr_outPerson = null;
            if (deviceOutstor.OutPersonId > 0)
            {
                //从员工表中查找这个人
                hr_outPerson = staffInfos.FirstOrDefault(s => s.Id == deviceOutstor.OutPersonId);

            }
            else if (deviceOutstor.OutPersonNo != null)
            {
                //从用户表中查找这个人,找到了就用他的姓名
                UserInfo user = userInfos.FirstOrDefault(u => u.StaffNo == deviceOutstor.OutPersonNo);
                if (user != null)
                {
                    hr_outPerson = new StaffInfo()
                    {
                        Name = user.PersonName,
                    };
                }
            }
            StaffInfo hr_stockPerson = null;
            if (deviceOutstor.StockPersonId > 0)
            {
                //从员工表中查找这个人
                hr_stockPerson = staffInfos.FirstOrDefault(s => s.Id == deviceOutstor.StockPersonId);
            }
            else if (deviceOutstor.StockPersonNo != null)
            {
                //从用户表中查找这个人,找到了就用他的姓名
                UserInfo user = userInfos.FirstOrDefault(u => u.StaffNo == deviceOutstor.StockPersonNo);
                if (user != null)
                {
                    hr_stockPerson = new StaffInfo()
                    {
                        Name = user.PersonName,
                    };
                }
            }
            // The customer is looked up by the same id-then-number rule, but both branches search
            // the customers list, matching on Id or on No.
            CustomerInfo customerInfo = null;
            if (deviceOutstor.CustomerId > 0)
            {
                customerInfo = customers.FirstOrDefault(c => c.Id == deviceOutstor.CustomerId);
            }
            else if(deviceOutstor.CustomerNo!=null)
            {
                customerInfo = customers.FirstOrDefault(c => c.No == deviceOutstor.CustomerNo);
            }
            //查找报修记录
            var deviceRepair = deviceOutStorageRenews.FirstOrDefault(n => n.OutStorageId == deviceOutstor.Id && (n.Status == 1 || n.Status == 2));
            #endregion
            // Nullable dates that are null or equal to 1900-01-01 become DateTime.MinValue, so the
            // model uses one value for "no date". Nullable ids and counts default to 0. IsInput is
            // true for any value except 0 or null. An empty SystemRemark becomes "人工添加".
            // Conclusion, TotalAmount and IsToTovoid are read through .Value, so they must be
            // non-null. RenewInfoStatue is the status of the first renewal row for this record
            // with status 1 or 2, or -1 when there is none.
            var outModel = new OutStorageInfo()
            {
                ApplicatDate = ((deviceOutstor.ApplicatDate == null || deviceOutstor.ApplicatDate == new DateTime(1900,1,1)) ? DateTime.MinValue : deviceOutstor.ApplicatDate.Value),
                ApplicatUserName = hr_applicantPerson == null ? "" : hr_applicantPerson.Name,
                ApplicatUserNo = deviceOutstor.ApplicatUserNo,
                ApprovalDate = ((deviceOutstor.ApprovalDate == null || deviceOutstor.ApprovalDate == new DateTime(1900,1,1)) ? DateTime.MinValue : deviceOutstor.ApprovalDate.Value),
                ApprovalPersonName = hr_approve == null ? "" : hr_approve.Name,
                ApprovalPersonNo = deviceOutstor.ApprovalPersonNo,
                ReceivingAddress = deviceOutstor.ReceivingAddress,
                ChargerName = deviceOutstor.ChargerName,
                Conclusion = deviceOutstor.Conclusion.Value,
                CreatDate = ((deviceOutstor.CreatDate == null || deviceOutstor.CreatDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : deviceOutstor.CreatDate.Value),
                CustomerName = customerInfo == null ? "" : customerInfo.Name,
                CustomerNo = deviceOutstor.CustomerNo,
                ProductionNo = deviceOutstor.ProductionNo,
                DateTime = ((deviceOutstor.DateTime == null || deviceOutstor.DateTime == new DateTime(1900, 1, 1)) ? DateTime.MinValue : deviceOutstor.DateTime.Value),
                FactoryName = deviceOutstor.FctoryName,
                Id = deviceOutstor.Id,
                MoveType = deviceOutstor.MoveType,
                No = deviceOutstor.No,
                DeviceVoucher = deviceOutstor.DeviceVoucher,
                OutPersonNo = deviceOutstor.OutPersonNo,
                ContractNo = deviceOutstor.ContractNo,
                OutPersonName = hr_outPerson == null ? "" : hr_outPerson.Name,
                ProjectName = deviceOutstor.ProjectName,
                ProjectNo = deviceOutstor.ProjectNo,
                Remark = deviceOutstor.Remark,
                Statue = deviceOutstor.Statue,
                StockPersonName = hr_stockPerson == null ? "" : hr_stockPerson.Name,
                StockPersonNo = deviceOutstor.StockPersonNo,
                Contacts = deviceOutstor.Contacts,
                ContactsWay = deviceOutstor.ContactsWay,
                TotalAmount = deviceOutstor.TotalAmount.Value,
                RebackeReason = deviceOutstor.RebackeReason,
                IsToTovoid = deviceOutstor.IsToTovoid.Value,
                Type = deviceOutstor.Type == null ? 0 : deviceOutstor.Type.Value,
                IsInput = !(deviceOutstor.IsInput == 0 || deviceOutstor.IsInput == null),
                RebackDate = ((deviceOutstor.RebackDate == null || deviceOutstor.RebackDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : deviceOutstor.RebackDate.Value),
                RetrunStatus = deviceOutstor.RetrunStatus == null ? 0 : deviceOutstor.RetrunStatus.Value,
                RenewInfoStatue = (deviceRepair==null)?-1:deviceRepair.Status.Value,
                ApplicatUserId = deviceOutstor.ApplicatUserId == null ? 0 : deviceOutstor.ApplicatUserId.Value,
                ChargerId = deviceOutstor.ChargerId == null ? 0 : deviceOutstor.ChargerId.Value,
                CustomerId = deviceOutstor.CustomerId == null ? 0 : deviceOutstor.CustomerId.Value,
                FactoryId = deviceOutstor.FctoryId == null ? 0 : deviceOutstor.FctoryId.Value,
                OutPersonId = deviceOutstor.OutPersonId == null ? 0 : deviceOutstor.OutPersonId.Value,
                ProductionId = deviceOutstor.ProductionId == null ? 0 : deviceOutstor.ProductionId.Value,
                ProjectId = deviceOutstor.ProjectId == null ? 0 : deviceOutstor.ProjectId.Value,
                OutStorageId = deviceOutstor.OutStorageId == null ? 0 : deviceOutstor.OutStorageId.Value,
                SystemRemark = string.IsNullOrEmpty(deviceOutstor.SystemRemark) ? "人工添加" : deviceOutstor.SystemRemark,
            };
            //审批后临近或超过7天并且没有完成,那么就提醒
            if (outModel.Type == 1&& deviceOutstor.Statue>=2&&deviceOutstor.Statue<5)
            {
                //如果有一个通知天数设置
                string days = CommonHelper.Instance.GetServiceConfig("NotifyDays");
                // The reminder is only computed for Type 1 records whose Statue is 2, 3 or 4. If
                // NotifyDays is missing or not an integer, TryParse fails and Notify keeps
                // whatever the model's default is.
                int iday = 0;
                if(int.TryParse(days,out iday))
                {
                    // Example: approved on day D with NotifyDays set to 2, notifyDays is D+5 and
                    // the deadline is D+7. The current time is compared against ToEndDateTime of
                    // each of these dates. After the first point Notify becomes 1, and after the
                    // second it becomes 2. The overdue check runs second, so it overrides the
                    // approaching value.
                    var notifyDays = outModel.ApprovalDate.AddDays(7).AddDays(-iday);
                    var noyifyDays2 = outModel.ApprovalDate.AddDays(7);
                    //临近规定时间就提醒
                    if(DateTime.Now.CompareTo(notifyDays.ToEndDateTime())>0)
                    {
                        outModel.Notify = 1;
                    }
                    //超过规定时间
                    if(DateTime.Now.CompareTo(noyifyDays2.ToEndDateTime())>0)
                    {
                        outModel.Notify = 2;
                    }
                }
            }
            #region 出库物料转换
            // Each material needs non-null Amount, DeviceId, Num, OutStorageId, Price and TypeId,
            // because these are read through .Value. A TypeId with no match in deviceTypes gives
            // an empty TypeName. IsSystem maps 1 to true and any other value, including null, to
            // false.
            foreach (var item in deviceOutstor.OutMaterials)
            {
                //设备类型
                var deviceType = deviceTypes.FirstOrDefault(d => d.Id == item.TypeId);
                OutMaterialInfo materialInfo = new OutMaterialInfo()
                {
                    Amount = item.Amount.Value,
                    DeviceId = item.DeviceId.Value,
                    DeviceName = item.DeviceName,
                    DeviceNo = item.DeviceNo,
                    Id = item.Id,
                    ModelName = item.ModelName,
                    Num = item.Num.Value,
                    OutStorageId = item.OutStorageId.Value,
                    Price = item.Price.Value,
                    TypeId = item.TypeId.Value,
                    TypeName = deviceType==null?"":deviceType.TypeName,
                    Unit = item.Unit,
                    Describe = item.Describe,
                    CustomerId = item.CustomerId==null?0:item.CustomerId.Value,
                    CustomerName=item.CustomerName==null?"":item.CustomerName,
                    ReturnNum=item.ReturnNum==null?0:item.ReturnNum.Value,
                    IsSystem = item.IsSystem==1?true:false
                };
                //查找这个物料对应的出库位置
                var position = positionOfOutMaterias.Where(p => p.OutMaterialId == item.Id);
                // Position rows are matched by OutMaterialId against this material's Id. Each is
                // converted through the two-argument ConverToPositionOfOutMateria, which is given
                // deviceInfos. They are appended to 出库明细 in the order the list yields them.
                foreach (var pos in position)
                {
                    materialInfo.出库明细.Add(ConverToPositionOfOutMateria(pos, deviceInfos));
                }
                // Materials are added in the order of deviceOutstor.OutMaterials, so the model
                // keeps the entity's order.
                outModel.OutMaterials.Add(materialInfo);
            }
            #endregion
            return outModel;
        }
        /// <summary>
        /// 将出库model转为实体
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        DeviceOutStorage ConverToDeviceOutStorage(OutStorageInfo model)
        {
            // This is the reverse mapping: DateTime.MinValue dates are written as 1900-01-01,
            // which ConverToOutStorageInfo reads back as MinValue. The derived display fields are
            // not set here: the person and customer names, Notify, RenewInfoStatue and IsInput.
            // Nor are ApprovalPersonId and StockPersonId, so they stay at the entity's defaults.
            var deviceOutstorM = new DeviceOutStorage()
            {
                ApplicatDate = (model.ApplicatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApplicatDate),
                ApplicatUserNo = model.ApplicatUserNo,
                ApprovalDate = (model.ApprovalDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApprovalDate),
                ApprovalPersonNo = model.ApprovalPersonNo,
                ReceivingAddress = model.ReceivingAddress,
                ChargerName = model.ChargerName,
                Conclusion = model.Conclusion,
                CreatDate = (model.CreatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CreatDate),
                CustomerNo = model.CustomerNo,
                ProductionNo = model.ProductionNo,
                DateTime = (model.DateTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DateTime),
                FctoryName = model.FactoryName,
                Id = model.Id,
                MoveType = model.MoveType,
                No = model.No,
                DeviceVoucher = model.DeviceVoucher,
                OutPersonNo = model.OutPersonNo,
                ContractNo = model.ContractNo,
                ProjectName = model.ProjectName,
                ProjectNo = model.ProjectNo,
                Remark = model.Remark,
                Statue = model.Statue,
                StockPersonNo = model.StockPersonNo,
                Contacts = model.Contacts,
                ContactsWay = model.ContactsWay,
                TotalAmount = model.TotalAmount,
                RebackeReason = model.RebackeReason,
                IsToTovoid = model.IsToTovoid,
                Type = model.Type,
                RebackDate = (model.RebackDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.RebackDate),
                RetrunStatus = model.RetrunStatus,
                ApplicatUserId = model.ApplicatUserId,
                OutPersonId = model.OutPersonId,
                ProjectId = model.ProjectId,
                ProductionId = model.ProductionId,
                ChargerId = model.ChargerId,
                CustomerId = model.CustomerId,
                FctoryId = model.FactoryId,
                OutStorageId = model.OutStorageId,
                SystemRemark = model.SystemRemark,
            };
            // Materials are mapped one for one in list order, and IsSystem true becomes 1,
            // otherwise 0, the inverse of the forward mapping. TypeName, ReturnNum and the 出库明细
            // position rows are not carried into the entity.
            model.OutMaterials.ForEach(m => deviceOutstorM.OutMaterials.Add(new OutMaterial()
            {
                Amount = m.Amount,
                DeviceName = m.DeviceName,
                DeviceNo = m.DeviceNo,
                Id = m.Id,
                ModelName = m.ModelName,
                Num = m.Num,
                OutStorageId = m.OutStorageId,
                Price = m.Price,
                TypeId = m.TypeId,
                Unit = m.Unit,
                Describe = m.Describe,
                DeviceId = m.DeviceId,
                CustomerId = m.CustomerId,
                CustomerName = m.CustomerName,
                IsSystem  = m.IsSystem==true?1:0
            }));
            // The returned entity is newly built and only copies values from the model. The model
            // itself is not modified.
            return deviceOutstorM;
        }
        /// <summary>
        /// 转换入库明细单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        Entity.PositionOfInMaterialInfo ConverToPositionOfInMaterialInfo(Model.PositionOfInMaterialInfo model)
        {
            // The model-to-entity inbound position conversion is a straight field copy with no
            // device lookup. Values are assigned to the entity fields as they are.
            return new Entity.PositionOfInMaterialInfo()
            {
                DeviceId = model.DeviceId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                InMaterialInfoId = model.InMaterialInfoId,
                Num = model.Num,
                Position = model.Position,

            };
        }
        /// <summary>
        /// 转换入库记录
        /// </summary>
        /// <param name="model"></param>
        /// <param name="devices"></param>
        /// <returns></returns>
        Model.PositionOfInMaterialInfo ConverToPositionOfInMaterialInfo(Entity.PositionOfInMaterialInfo model, List<DeviceInfo> devices)
        {
            // The device is found by DeviceId. A null DeviceId never equals a device Id, so dev is
            // null in that case, and name, number and model all become "". Nullable DeviceId,
            // Extend, InMaterialInfoId and Num default to 0 in the model.
            var dev = devices.FirstOrDefault(s => s.Id == model.DeviceId);
            return new Model.PositionOfInMaterialInfo()
            {
                DeviceId = model.DeviceId == null ? 0 : model.DeviceId.Value,
                Extend = model.Extend == null ? 0 : model.Extend.Value,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                InMaterialInfoId = model.InMaterialInfoId == null ? 0 : model.InMaterialInfoId.Value,
                Num = model.Num == null ? 0 : model.Num.Value,
                Position = model.Position,
                DeviceName = dev == null ? "" : dev.Name,
                DeviceNo = dev == null ? "" : dev.No,
                ModelName = dev == null ? "" : dev.Model,
            };
        }
        /// <summary>
        /// 转换出库明细
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        PositionOfOutMateria ConverToPositionOfOutMateria(PositionOfOutMateriaInfo model)
        {
            // The model-to-entity outbound position conversion copies the device, extension, count
            // and link fields. Id is not assigned, so the new entity keeps its default Id.
            return new PositionOfOutMateria()
            {
                DeviceId = model.DeviceId,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Num = model.Num,
                OutMaterialId = model.OutMaterialId,
                PositionOfDeviceStoreId = model.PositionOfDeviceStoreId,
                
            };
        }

        #endregion
    }
}
