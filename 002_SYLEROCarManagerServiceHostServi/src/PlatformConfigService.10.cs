using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Common;
 



namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : IService.IPlatformConfigService
    {

        public Model.PlatformCarConfigInfo GetNearestHistoryPlatformCarConfigInfo(int platformConfigId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var querys = db.HistoryPlatformCarInfoConfigs.Where<HistoryPlatformCarInfoConfig>(hc => hc.PlatformCarInfoConfigId == platformConfigId);
                    // Returns null when the configuration has no history rows at all. Callers must
                    // handle null as "no snapshot" as well as a missing match.
                    if (querys == null || querys.Count<HistoryPlatformCarInfoConfig>() <= 0)
                        return null;

                    // Picks the snapshot with the largest Id, so "nearest" means the most recently
                    // inserted row, not the one with the latest date. The inner Max runs against
                    // the same filtered query, so the rule only holds while Ids keep increasing.
                    HistoryPlatformCarInfoConfig model = querys.FirstOrDefault<HistoryPlatformCarInfoConfig>(q => q.Id == querys.Max<HistoryPlatformCarInfoConfig, int>(p => p.Id));
                    if (model == null)
                        return null;
                    // The result is loaded again by Id through the history lookup, so it goes
                    // through the same history conversion as a direct fetch by Id.
                    return this.GetHistoryPlatformCarConfigInfoById(model.Id);
                }
            }
            catch
            {
                // A bare rethrow keeps the original stack trace; the try/catch adds no handling of
                // its own.
                throw;
            }
        } 

        /// <summary>
        /// 车型配置业务模型转换为实体
        /// </summary>
        private PlatformCarInfoConfig ConverToPlatformCarInfoConfig(PlatformCarConfigInfo model)
        {
            // Write direction: DateTime.MinValue on the model is stored as 1900-01-01. The read
            // converters turn 1900-01-01 back into MinValue, so an unset date survives a round
            // trip, but a real 1900-01-01 date comes back as unset.
            return new PlatformCarInfoConfig()
            {
                Bogie = model.Bogie,
                CarNo = model.CarNo,
                Extend = ((PlatformCarInfo)model).Extend,
                ExtendEx = ((PlatformCarInfo)model).ExtendEx,
                Id = ((PlatformCarInfo)model).Id,
                LastYearlyInspectionDate = new DateTime?(model.LastYearlyInspectionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastYearlyInspectionDate),
                MaximumSpeed = new float?(model.MaximumSpeed),
                PlatformCarInfoId = new int?(model.PlatformCarInfoId),
                TectonicSpeed = new float?(model.TectonicSpeed),
                DateOfProduction = new DateTime?(model.DateOfProduction == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DateOfProduction),
                AplicationId = new int?(model.AplicationId),
                ApplicationDate = new DateTime?(model.AplictionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.AplictionDate),
                ApproveId = new int?(model.ApproveId),
                ApproveDate = new DateTime?(model.ApproveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApproveDate),
                Status = new int?((int)model.Status),
                CustomerInfoId = new int?((int)model.CustomerInfoId)
            };
        }

        /// <summary>
        /// 车型配置业务模型转换
        /// </summary>
        private PlatformCarConfigInfo ConverToPlatformCarInfoConfig(PlatformCarInfoConfig model, PlatformCarInfo car, List<StaffInfo> staffInfos)
        {
            // Matches the applicant by AplicationId. A null id becomes 0, so the applicant is
            // found only if a staff row with Id 0 exists; otherwise the name stays empty.
            StaffInfo staff = staffInfos.FirstOrDefault<StaffInfo>((Func<StaffInfo, bool>)(s =>
            {
                int id = s.Id;
                int? nullable = !model.AplicationId.HasValue ? new int?(0) : model.AplicationId;
                int valueOrDefault = nullable.GetValueOrDefault();
                return id == valueOrDefault && nullable.HasValue;
            }));
            // Same rule for the approver: a null ApproveId is treated as 0.
            StaffInfo staffInfo2 = staffInfos.FirstOrDefault<StaffInfo>((Func<StaffInfo, bool>)(s =>
            {
                int id = s.Id;
                int? nullable = !model.ApproveId.HasValue ? new int?(0) : model.ApproveId;
                int valueOrDefault = nullable.GetValueOrDefault();
                return id == valueOrDefault && nullable.HasValue;
            }));
            PlatformCarConfigInfo model1 = new PlatformCarConfigInfo()
            {
                Bogie = model.Bogie,
                CarNo = model.CarNo,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
                Abbreviation = car.Abbreviation,
                FactoryId = car.FactoryId,
                FactoryName = car.FactoryName
            };
            DateTime? nullable1;
            int num1;
            if (model.LastYearlyInspectionDate.HasValue)
            {
                nullable1 = model.LastYearlyInspectionDate;
                DateTime dateTime = new DateTime(1900, 1, 1);
                // num1 is 1 when the stored date is null or equals the 1900-01-01 placeholder;
                // both cases map to DateTime.MinValue below.
                num1 = nullable1.HasValue ? nullable1.GetValueOrDefault() == dateTime ? 1 : 0 : 1;
            }
            else
                num1 = 1;
            DateTime dateTime1;
            if (num1 != 0)
                dateTime1 = DateTime.MinValue;
            else
                dateTime1 = model.LastYearlyInspectionDate.Value;
            model1.LastYearlyInspectionDate = dateTime1;
            // MaximumSpeed and TectonicSpeed are read with .Value, so a null speed in the row
            // throws InvalidOperationException instead of defaulting.
            model1.MaximumSpeed = (float)model.MaximumSpeed.Value;
            ((PlatformCarInfo)model1).Model = car.Model;
            ((PlatformCarInfo)model1).Name = car.Name;
            model1.PlatformCarInfoId = car.Id;
            model1.TectonicSpeed = (float)model.TectonicSpeed.Value;
            ((PlatformCarInfo)model1).TypId = new int?(!car.TypId.HasValue ? 0 : car.TypId.Value);
            // A null status becomes -1 cast to ProjectStatusEnum, which may not be a named member;
            // code that switches on the enum has to allow for it.
            model1.CurrentStatus = (ProjectStatusEnum)(model.CurrentStatus.HasValue ? model.CurrentStatus.Value : -1);
            // A current configuration has no snapshot id. IsHistory false marks it as the live
            // record.
            model1.HistoryPlatformCarConfigInfoId = 0;
            model1.IsHistory = false;
            model1.Status = (ProjectStatusEnum)(model.Status.HasValue ? model.Status.Value : -1);
            int num2;
            if (model.DateOfProduction.HasValue)
            {
                nullable1 = model.DateOfProduction;
                DateTime dateTime = new DateTime(1900, 1, 1);
                num2 = nullable1.HasValue ? nullable1.GetValueOrDefault() == dateTime ? 1 : 0 : 1;
            }
            else
                num2 = 1;
            DateTime dateTime2;
            if (num2 == 0)
            {
                Nullable<DateTime> nullable4 = model.DateOfProduction;
                dateTime2 = nullable4.Value;
            }
            else
                dateTime2 = DateTime.MinValue;
            model1.DateOfProduction = dateTime2;
            model1.AplicationId = !model.AplicationId.HasValue ? 0 : model.AplicationId.Value;
            // A missing staff row gives an empty name rather than null.
            model1.AplicationName = staff == null ? "" : staff.Name;
            // ApproveId is taken from the matched staff row, so it becomes 0 when no staff row
            // matches, even if the stored ApproveId is non-zero. AplicationId above keeps the
            // stored value.
            model1.ApproveId = staffInfo2 == null ? 0 : staffInfo2.Id;
            model1.ApproveName = staffInfo2 == null ? "" : staffInfo2.Name;
            int num3;
            if (model.ApplicationDate.HasValue)
            {
                nullable1 = model.ApplicationDate;
                DateTime dateTime = new DateTime(1900, 1, 1);
                num3 = nullable1.HasValue ? nullable1.GetValueOrDefault() == dateTime ? 1 : 0 : 1;
            }
            else
                num3 = 1;
            DateTime dateTime3;
            if (num3 == 0)
            {
                Nullable<DateTime> nullable4 = model.ApplicationDate;
                dateTime3 = nullable4.Value;
            }
            else
                dateTime3 = DateTime.MinValue;
            model1.AplictionDate = dateTime3;
            int num4;
            if (model.ApproveDate.HasValue)
            {
                nullable1 = model.ApproveDate;
                DateTime dateTime = new DateTime(1900, 1, 1);
                num4 = nullable1.HasValue ? nullable1.GetValueOrDefault() == dateTime ? 1 : 0 : 1;
            }
            else
                num4 = 1;
            DateTime dateTime4;
            if (num4 == 0)
            {
                Nullable<DateTime> nullable4 = model.ApproveDate;
                dateTime4 = nullable4.Value;
            }
            else
                dateTime4 = DateTime.MinValue;
            model1.ApproveDate = dateTime4;
            model1.CustomerInfoId = !model.CustomerInfoId.HasValue ? 0 : model.CustomerInfoId.Value;
            // The customer lookup runs twice over the in-memory Session list: once to test for
            // null and once to read Name. A null CustomerInfoId is treated as 0, as with staff.
            model1.CustomerName = (object)Session.Instance.AllCustomerInfos.FirstOrDefault<CustomerInfo>((Func<CustomerInfo, bool>)(c =>
            {
                int id = c.Id;
                int? nullable = !model.CustomerInfoId.HasValue ? new int?(0) : model.CustomerInfoId;
                int valueOrDefault = nullable.GetValueOrDefault();
                return id == valueOrDefault && nullable.HasValue;
            })) == null ? "" : Session.Instance.AllCustomerInfos.FirstOrDefault<CustomerInfo>((Func<CustomerInfo, bool>)(c =>
            {
                int id = c.Id;
                int? nullable = !model.CustomerInfoId.HasValue ? new int?(0) : model.CustomerInfoId;
                int valueOrDefault = nullable.GetValueOrDefault();
                return id == valueOrDefault && nullable.HasValue;
            })).Name;
            model1.RebackReason = model.RebackReason;
            return model1;
        }

        /// <summary>
        /// platformCarConfigInfo转换为HistoryPlatformCarInfoConfig
        /// </summary>
        private HistoryPlatformCarInfoConfig ConverToHistoryPlatformCarInfoConfig(PlatformCarConfigInfo model)
        {
            // Id is the snapshot id. 0 normally means a new snapshot row; the live configuration
            // id goes to PlatformCarInfoConfigId.
            return new HistoryPlatformCarInfoConfig()
            {
                Bogie = model.Bogie,
                CarNo = model.CarNo,
                Extend = ((PlatformCarInfo)model).Extend,
                ExtendEx = ((PlatformCarInfo)model).ExtendEx,
                Id = model.HistoryPlatformCarConfigInfoId,
                LastYearlyInspectionDate = new DateTime?(model.LastYearlyInspectionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastYearlyInspectionDate),
                MaximumSpeed = new float?(model.MaximumSpeed),
                PlatformCarInfoId = new int?(model.PlatformCarInfoId),
                TectonicSpeed = new float?(model.TectonicSpeed),
                PlatformCarInfoConfigId = new int?(((PlatformCarInfo)model).Id),
                CurrentStatus = new int?((int)model.CurrentStatus),
                Status = new int?((int)model.Status),
                DateOfProduction = new DateTime?(model.DateOfProduction == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.DateOfProduction),
                AplicationId = new int?(model.AplicationId),
                ApplicationDate = new DateTime?(model.AplictionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.AplictionDate),
                ApproveId = new int?(model.ApproveId),
                ApproveDate = new DateTime?(model.ApproveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApproveDate),
                CustomerInfoId = new int?(model.CustomerInfoId),
                RebackReason = model.RebackReason
            };
        }

        /// <summary>
        /// History read direction. Here the snapshot's own Id goes to
        /// HistoryPlatformCarConfigInfoId and the live configuration id goes to Id, the reverse of
        /// ConverToHistoryPlatformCarInfoConfig.
        /// </summary>
        private PlatformCarConfigInfo ConverToPlatformCarConfigInfo(HistoryPlatformCarInfoConfig model, PlatformCarInfo car)
        {
            // Opens its own context for the staff lookups, so each call to this method makes
            // database round trips.
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                // These comparisons are translated to SQL by Entity Framework. A null AplicationId
                // compares against 0, as in the in-memory version.
                StaffInfo staff = db.StaffInfoes.FirstOrDefault<StaffInfo>(s => s.Id == (model.AplicationId == null ? 0 : model.AplicationId));
                StaffInfo staffInfo2 = db.StaffInfoes.FirstOrDefault<StaffInfo>(s => s.Id == (model.ApproveId == null ? 0 : model.ApproveId));
                // Unlike the other converter, a null CustomerInfoId here matches no customer: c.Id
                // is never null, but nullable2 having no value still compares as 0. The customer
                // with Id 0 can match, because only nullable3.HasValue is checked.
                CustomerInfo customerInfo1 = Session.Instance.AllCustomerInfos.FirstOrDefault<CustomerInfo>((Func<CustomerInfo, bool>)(c =>
                {
                    int? nullable3 = new int?(c.Id);
                    int? nullable2 = model.CustomerInfoId;
                    int valueOrDefault = nullable2.GetValueOrDefault();
                    return nullable3.GetValueOrDefault() == valueOrDefault && nullable3.HasValue;
                }));
                PlatformCarConfigInfo model1 = new PlatformCarConfigInfo()
                {
                    Bogie = model.Bogie,
                    CarNo = model.CarNo,
                    Extend = model.Extend,
                    ExtendEx = model.ExtendEx,
                    Abbreviation = car.Abbreviation,
                    FactoryId = car.FactoryId,
                    FactoryName = car.FactoryName
                };
                DateTime? nullable1;
                int num1;
                if (model.LastYearlyInspectionDate.HasValue)
                {
                    nullable1 = model.LastYearlyInspectionDate;
                    DateTime dateTime = new DateTime(1900, 1, 1);
                    num1 = nullable1.HasValue ? nullable1.GetValueOrDefault() == dateTime ? 1 : 0 : 1;
                }
                else
                    num1 = 1;
                DateTime dateTime1;
                if (num1 != 0)
                    dateTime1 = DateTime.MinValue;
                else
                    dateTime1 = model.LastYearlyInspectionDate.Value;
                model1.LastYearlyInspectionDate = dateTime1;
                // Same as the live converter: null speeds throw.
                model1.MaximumSpeed = (float)model.MaximumSpeed.Value;
                ((PlatformCarInfo)model1).Model = car.Model;
                ((PlatformCarInfo)model1).Name = car.Name;
                model1.PlatformCarInfoId = car.Id;
                model1.TectonicSpeed = (float)model.TectonicSpeed.Value;
                ((PlatformCarInfo)model1).TypId = new int?(!car.TypId.HasValue ? 0 : car.TypId.Value);
                model1.CurrentStatus = (ProjectStatusEnum)(model.CurrentStatus.HasValue ? model.CurrentStatus.Value : -1);
                model1.HistoryPlatformCarConfigInfoId = model.Id;
                // Marks the result as a snapshot so callers can tell it from the live record.
                model1.IsHistory = true;
                model1.Status = (ProjectStatusEnum)(model.Status.HasValue ? model.Status.Value : -1);
                // car1 is the same object as model1, viewed as the base type so the base Id can be
                // set.
                PlatformCarInfo car1 = model1;
                int num2;
                if (model.PlatformCarInfoConfigId.HasValue)
                {
                    int? platformCarInfoConfigId = model.PlatformCarInfoConfigId;
                    num2 = platformCarInfoConfigId.Value;
                }
                else
                    num2 = 0;
                // Id holds the live configuration id the snapshot belongs to, or 0 if the snapshot
                // has none.
                car1.Id = num2;
                int num3;
                if (model.DateOfProduction.HasValue)
                {
                    nullable1 = model.DateOfProduction;
                    DateTime dateTime = new DateTime(1900, 1, 1);
                    num3 = nullable1.HasValue ? nullable1.GetValueOrDefault() == dateTime ? 1 : 0 : 1;
                }
                else
                    num3 = 1;
                DateTime dateTime2;
                if (num3 == 0)
                {
                    Nullable<DateTime> nullable4 = model.DateOfProduction;
                    dateTime2 = nullable4.Value;
                }
                else
                    dateTime2 = DateTime.MinValue;
                model1.DateOfProduction = dateTime2;
                PlatformCarConfigInfo carConfigInfo = model1;
                int valueOrDefault1;
                if (!model.AplicationId.HasValue)
                {
                    valueOrDefault1 = 0;
                }
                else
                {
                    int? aplicationId = model.AplicationId;
                    valueOrDefault1 = aplicationId.Value;
                }
                carConfigInfo.AplicationId = valueOrDefault1;
                model1.AplicationName = staff == null ? "" : staff.Name;
                // ApproveId comes from the matched staff row, so an approver missing from
                // StaffInfoes gives 0.
                model1.ApproveId = staffInfo2 == null ? 0 : staffInfo2.Id;
                model1.ApproveName = staffInfo2 == null ? "" : staffInfo2.Name;
                int num4;
                if (model.ApplicationDate.HasValue)
                {
                    nullable1 = model.ApplicationDate;
                    DateTime dateTime = new DateTime(1900, 1, 1);
                    num4 = nullable1.HasValue ? nullable1.GetValueOrDefault() == dateTime ? 1 : 0 : 1;
                }
                else
                    num4 = 1;
                DateTime dateTime3;
                if (num4 == 0)
                {
                    Nullable<DateTime> nullable4 = model.ApplicationDate;
                    dateTime3 = nullable4.Value;
                }
                else
                    dateTime3 = DateTime.MinValue;
                model1.AplictionDate = dateTime3;
                int num5;
                if (model.ApproveDate.HasValue)
                {
                    nullable1 = model.ApproveDate;
                    DateTime dateTime = new DateTime(1900, 1, 1);
                    num5 = nullable1.HasValue ? nullable1.GetValueOrDefault() == dateTime ? 1 : 0 : 1;
                }
                else
                    num5 = 1;
                DateTime dateTime4;
                if (num5 == 0)
                {
                    Nullable<DateTime> nullable4 = model.ApproveDate;
                    dateTime4 = nullable4.Value;
                }
                else
                    dateTime4 = DateTime.MinValue;
                model1.ApproveDate = dateTime4;
                PlatformCarConfigInfo carConfigInfo1 = model1;
                int num6;
                if (!model.CustomerInfoId.HasValue)
                {
                    num6 = 0;
                }
                else
                {
                    int? customerInfoId = model.CustomerInfoId;
                    num6 = customerInfoId.Value;
                }
                carConfigInfo1.CustomerInfoId = num6;
                // A customer not found in the Session cache gives an empty name; the cache is not
                // refreshed from the database.
                model1.CustomerName = customerInfo1 == null ? "" : customerInfo1.Name;
                return model1;
            }
        }

        /// <summary>
        /// The install date uses the same MinValue to 1900-01-01 placeholder rule as the
        /// configuration dates. Name reads SystemInfo.Name, so SystemInfo must be set on the model.
        /// </summary>
        private PlatformProductionSystemInfo ConverToPlatformProductionSystemInfo(PlatformSystemInfo model)
        {
            return new PlatformProductionSystemInfo()
            {
                ProductionSystemId = new int?(model.ProductionSystemId),
                Id = ((Model.ProductionSystemInfo)model).Id,
                InStallDate = new DateTime?(model.InstallDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.InstallDate),
                InStallPersonId = new int?(model.InstallPersonId),
                InstallPersonName = model.InstallPersonName,
                Name = ((Model.ProductionSystemInfo)model).SystemInfo.Name,
                No = ((Model.ProductionSystemInfo)model).No,
                PlatformConfigInfoId = new int?(model.PlatformCarConfigId),
                SystemId = new int?(((Model.ProductionSystemInfo)model).SystemId)
            };
        }


       
    }
}
