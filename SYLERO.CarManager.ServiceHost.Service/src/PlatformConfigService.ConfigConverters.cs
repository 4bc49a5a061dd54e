/*
 * Converts car configuration data between the PlatformCarConfigInfo business model and the live,
 * history-snapshot and production-system entities, and finds a configuration's most recent history
 * snapshot. In the model a missing date is DateTime.MinValue, and in the entities it is stored as
 * the 1900-01-01 placeholder. Each entity-to-model converter maps both null and that placeholder
 * back to MinValue, so dates survive a round trip. Car fields come from a separately supplied
 * PlatformCarInfo. Staff names come from a passed list or a database lookup, and customer names
 * come from Session.Instance.AllCustomerInfos.
 */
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

        /// <summary>
        /// Of the history rows whose PlatformCarInfoConfigId equals platformConfigId, the one with
        /// the highest Id is taken as the nearest. For example, with rows 4, 9 and 7 it picks 9 and
        /// passes that Id to GetHistoryPlatformCarConfigInfoById. It returns null when the
        /// configuration has no history rows.
        /// </summary>
        public Model.PlatformCarConfigInfo GetNearestHistoryPlatformCarConfigInfo(int platformConfigId)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var querys = db.HistoryPlatformCarInfoConfigs.Where<HistoryPlatformCarInfoConfig>(hc => hc.PlatformCarInfoConfigId == platformConfigId);
                    // Where never returns null, so the emptiness check is what returns null here.
                    // Count runs its own query before the row is fetched.
                    if (querys == null || querys.Count<HistoryPlatformCarInfoConfig>() <= 0)
                        return null;

                    // The predicate compares each row with the largest Id in the same filtered
                    // set, so only the newest snapshot for this configuration can match.
                    HistoryPlatformCarInfoConfig model = querys.FirstOrDefault<HistoryPlatformCarInfoConfig>(q => q.Id == querys.Max<HistoryPlatformCarInfoConfig, int>(p => p.Id));
                    if (model == null)
                        return null;
                    return this.GetHistoryPlatformCarConfigInfoById(model.Id);
                }
            }
            catch
            {
                // A bare throw rethrows with the original stack trace, so callers see the
                // exception exactly as the query or lookup raised it.
                throw;
            }
        } 

        /// <summary>
        /// 车型配置业务模型转换为实体
        /// </summary>
        private PlatformCarInfoConfig ConverToPlatformCarInfoConfig(PlatformCarConfigInfo model)
        {
            // Builds a live entity from the model. Each date equal to DateTime.MinValue is written
            // as 1900-01-01, which the reverse converter maps back to MinValue. Id is copied so
            // the entity can refer to an existing row. CurrentStatus and RebackReason are not set
            // here, while the history converter below sets both.
            return new PlatformCarInfoConfig()
            {
                Bogie = model.Bogie,
                CarNo = model.CarNo,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.Id,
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
                CustomerInfoId = new int?(model.CustomerInfoId)
            };
        }

        /// <summary>
        /// 车型配置业务模型转换
        /// </summary>
        private PlatformCarConfigInfo ConverToPlatformCarInfoConfig(PlatformCarInfoConfig model, PlatformCarInfo car, List<StaffInfo> staffInfos)
        {
            // Finds the applicant in the supplied list. A null AplicationId is compared as 0, so
            // it matches only a staff member whose Id is 0. If there is no match, applicant is
            // null and the name later becomes an empty string.
            StaffInfo applicant = staffInfos.FirstOrDefault<StaffInfo>((Func<StaffInfo, bool>)(s =>
            {
                int id = s.Id;
                int? applicantId = !model.AplicationId.HasValue ? new int?(0) : model.AplicationId;
                int valueOrDefault = applicantId.GetValueOrDefault();
                return id == valueOrDefault && applicantId.HasValue;
            }));
            // Finds the approver the same way. Its result also decides the ApproveId written
            // further down, not just the name.
            StaffInfo approver = staffInfos.FirstOrDefault<StaffInfo>((Func<StaffInfo, bool>)(s =>
            {
                int id = s.Id;
                int? approverId = !model.ApproveId.HasValue ? new int?(0) : model.ApproveId;
                int valueOrDefault = approverId.GetValueOrDefault();
                return id == valueOrDefault && approverId.HasValue;
            }));
            // car must not be null. Its name, abbreviation and factory fields fill the parts of
            // the model that the configuration entity does not hold.
            PlatformCarConfigInfo info = new PlatformCarConfigInfo()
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
            DateTime? date;
            int noLastInspection;
            // A stored date counts as missing when it is null or equals the 1900-01-01
            // placeholder, and either case becomes DateTime.MinValue. The same test is repeated
            // below for production, application and approval dates.
            if (model.LastYearlyInspectionDate.HasValue)
            {
                date = model.LastYearlyInspectionDate;
                DateTime placeholder = new DateTime(1900, 1, 1);
                // noLastInspection is 1 when the stored date is null or equals the 1900-01-01
                // placeholder; both cases map to DateTime.MinValue below.
                noLastInspection = date.HasValue ? date.GetValueOrDefault() == placeholder ? 1 : 0 : 1;
            }
            else
                noLastInspection = 1;
            DateTime lastInspection;
            if (noLastInspection != 0)
                lastInspection = DateTime.MinValue;
            else
                lastInspection = model.LastYearlyInspectionDate.Value;
            info.LastYearlyInspectionDate = lastInspection;
            // MaximumSpeed and TectonicSpeed are read with .Value, so a null speed in the entity
            // throws InvalidOperationException. Both must be set before conversion.
            info.MaximumSpeed = (float)model.MaximumSpeed.Value;
            info.Model = car.Model;
            info.Name = car.Name;
            info.PlatformCarInfoId = car.Id;
            info.TectonicSpeed = (float)model.TectonicSpeed.Value;
            // A car without a type is given TypId 0 rather than null.
            info.TypId = new int?(!car.TypId.HasValue ? 0 : car.TypId.Value);
            // A null status is cast from -1, which may not be a named ProjectStatusEnum member.
            // ConverToHistoryPlatformCarInfoConfig casts it back to -1, so the value round-trips.
            info.CurrentStatus = (ProjectStatusEnum)(model.CurrentStatus.HasValue ? model.CurrentStatus.Value : -1);
            // These two lines mark the result as a live configuration rather than a snapshot. The
            // history converter instead sets the snapshot Id and IsHistory true.
            info.HistoryPlatformCarConfigInfoId = 0;
            info.IsHistory = false;
            info.Status = (ProjectStatusEnum)(model.Status.HasValue ? model.Status.Value : -1);
            int noProductionDate;
            if (model.DateOfProduction.HasValue)
            {
                date = model.DateOfProduction;
                DateTime placeholder = new DateTime(1900, 1, 1);
                noProductionDate = date.HasValue ? date.GetValueOrDefault() == placeholder ? 1 : 0 : 1;
            }
            else
                noProductionDate = 1;
            DateTime productionDate;
            if (noProductionDate == 0)
            {
                productionDate = model.DateOfProduction.Value;
            }
            else
                productionDate = DateTime.MinValue;
            info.DateOfProduction = productionDate;
            // AplicationId is taken from the entity even when no staff member matches. ApproveId,
            // on the next lines, comes from the found approver. For example, if both ids are 12
            // and no staff has Id 12, AplicationId stays 12 but ApproveId becomes 0 and both names
            // are empty.
            info.AplicationId = !model.AplicationId.HasValue ? 0 : model.AplicationId.Value;
            info.AplicationName = applicant == null ? "" : applicant.Name;
            info.ApproveId = approver == null ? 0 : approver.Id;
            info.ApproveName = approver == null ? "" : approver.Name;
            int noApplicationDate;
            if (model.ApplicationDate.HasValue)
            {
                date = model.ApplicationDate;
                DateTime placeholder = new DateTime(1900, 1, 1);
                noApplicationDate = date.HasValue ? date.GetValueOrDefault() == placeholder ? 1 : 0 : 1;
            }
            else
                noApplicationDate = 1;
            DateTime applicationDate;
            if (noApplicationDate == 0)
            {
                applicationDate = model.ApplicationDate.Value;
            }
            else
                applicationDate = DateTime.MinValue;
            info.AplictionDate = applicationDate;
            int noApproveDate;
            if (model.ApproveDate.HasValue)
            {
                date = model.ApproveDate;
                DateTime placeholder = new DateTime(1900, 1, 1);
                noApproveDate = date.HasValue ? date.GetValueOrDefault() == placeholder ? 1 : 0 : 1;
            }
            else
                noApproveDate = 1;
            DateTime approveDate;
            if (noApproveDate == 0)
            {
                approveDate = model.ApproveDate.Value;
            }
            else
                approveDate = DateTime.MinValue;
            info.ApproveDate = approveDate;
            info.CustomerInfoId = !model.CustomerInfoId.HasValue ? 0 : model.CustomerInfoId.Value;
            // The same customer search runs twice, once to test for null and once to read Name. A
            // null CustomerInfoId is compared as 0, and an unmatched id gives an empty name.
            info.CustomerName = Session.Instance.AllCustomerInfos.FirstOrDefault<CustomerInfo>((Func<CustomerInfo, bool>)(c =>
            {
                int id = c.Id;
                int? customerId = !model.CustomerInfoId.HasValue ? new int?(0) : model.CustomerInfoId;
                int valueOrDefault = customerId.GetValueOrDefault();
                return id == valueOrDefault && customerId.HasValue;
            })) == null ? "" : Session.Instance.AllCustomerInfos.FirstOrDefault<CustomerInfo>((Func<CustomerInfo, bool>)(c =>
            {
                int id = c.Id;
                int? customerId = !model.CustomerInfoId.HasValue ? new int?(0) : model.CustomerInfoId;
                int valueOrDefault = customerId.GetValueOrDefault();
                return id == valueOrDefault && customerId.HasValue;
            })).Name;
            // RebackReason is copied unchanged.
            info.RebackReason = model.RebackReason;
            return info;
        }

        /// <summary>
        /// platformCarConfigInfo转换为HistoryPlatformCarInfoConfig
        /// </summary>
        private HistoryPlatformCarInfoConfig ConverToHistoryPlatformCarInfoConfig(PlatformCarConfigInfo model)
        {
            // Builds a history snapshot entity from the model. Id takes
            // HistoryPlatformCarConfigInfoId, which is 0 for a model produced from a live
            // configuration. PlatformCarInfoConfigId takes the model's Id and links the snapshot
            // to its live configuration. Enums are stored as their int values, and MinValue dates
            // become 1900-01-01 as in the live converter.
            return new HistoryPlatformCarInfoConfig()
            {
                Bogie = model.Bogie,
                CarNo = model.CarNo,
                Extend = model.Extend,
                ExtendEx = model.ExtendEx,
                Id = model.HistoryPlatformCarConfigInfoId,
                LastYearlyInspectionDate = new DateTime?(model.LastYearlyInspectionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LastYearlyInspectionDate),
                MaximumSpeed = new float?(model.MaximumSpeed),
                PlatformCarInfoId = new int?(model.PlatformCarInfoId),
                TectonicSpeed = new float?(model.TectonicSpeed),
                PlatformCarInfoConfigId = new int?(model.Id),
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
        /// Turns a history snapshot back into a model. Staff are looked up through a new database
        /// context instead of a passed list, while customers come from the session cache. car must
        /// not be null and supplies the car fields.
        /// </summary>
        private PlatformCarConfigInfo ConverToPlatformCarConfigInfo(HistoryPlatformCarInfoConfig model, PlatformCarInfo car)
        {
            using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
            {
                // A null AplicationId or ApproveId is compared as 0, so it finds only a staff row
                // with Id 0. If nothing matches, the name later falls back to an empty string.
                StaffInfo applicant = db.StaffInfoes.FirstOrDefault<StaffInfo>(s => s.Id == (model.AplicationId == null ? 0 : model.AplicationId));
                StaffInfo approver = db.StaffInfoes.FirstOrDefault<StaffInfo>(s => s.Id == (model.ApproveId == null ? 0 : model.ApproveId));
                // Unlike the other converter, a null CustomerInfoId here matches no customer: c.Id
                // is never null, but customerId having no value still compares as 0. The customer
                // with Id 0 can match, because only id.HasValue is checked.
                CustomerInfo customer = Session.Instance.AllCustomerInfos.FirstOrDefault<CustomerInfo>((Func<CustomerInfo, bool>)(c =>
                {
                    int? id = new int?(c.Id);
                    int? customerId = model.CustomerInfoId;
                    int valueOrDefault = customerId.GetValueOrDefault();
                    return id.GetValueOrDefault() == valueOrDefault && id.HasValue;
                }));
                PlatformCarConfigInfo info = new PlatformCarConfigInfo()
                {
                    Bogie = model.Bogie,
                    CarNo = model.CarNo,
                    Extend = model.Extend,
                    ExtendEx = model.ExtendEx,
                    Abbreviation = car.Abbreviation,
                    FactoryId = car.FactoryId,
                    FactoryName = car.FactoryName
                };
                DateTime? date;
                int noLastInspection;
                if (model.LastYearlyInspectionDate.HasValue)
                {
                    date = model.LastYearlyInspectionDate;
                    DateTime placeholder = new DateTime(1900, 1, 1);
                    noLastInspection = date.HasValue ? date.GetValueOrDefault() == placeholder ? 1 : 0 : 1;
                }
                else
                    noLastInspection = 1;
                DateTime lastInspection;
                if (noLastInspection != 0)
                    lastInspection = DateTime.MinValue;
                else
                    lastInspection = model.LastYearlyInspectionDate.Value;
                info.LastYearlyInspectionDate = lastInspection;
                // As in the live converter, a null MaximumSpeed or TectonicSpeed makes .Value
                // throw.
                info.MaximumSpeed = model.MaximumSpeed.Value;
                info.Model = car.Model;
                info.Name = car.Name;
                info.PlatformCarInfoId = car.Id;
                info.TectonicSpeed = model.TectonicSpeed.Value;
                info.TypId = new int?(!car.TypId.HasValue ? 0 : car.TypId.Value);
                info.CurrentStatus = (ProjectStatusEnum)(model.CurrentStatus.HasValue ? model.CurrentStatus.Value : -1);
                // The snapshot's own Id goes into HistoryPlatformCarConfigInfoId and IsHistory is
                // set to true. When ConverToHistoryPlatformCarInfoConfig is given this model, it
                // writes that Id back as the entity Id, so the same snapshot row is addressed
                // again.
                info.HistoryPlatformCarConfigInfoId = model.Id;
                info.IsHistory = true;
                info.Status = (ProjectStatusEnum)(model.Status.HasValue ? model.Status.Value : -1);
                int liveConfigId;
                if (model.PlatformCarInfoConfigId.HasValue)
                {
                    liveConfigId = model.PlatformCarInfoConfigId.Value;
                }
                else
                    liveConfigId = 0;
                // Id, inherited from PlatformCarInfo, holds the live configuration id the snapshot
                // belongs to, or 0 if the snapshot has none.
                info.Id = liveConfigId;
                // The production, application and approval dates use the same null-or-placeholder
                // test as the last inspection date, and each becomes DateTime.MinValue when
                // missing.
                int noProductionDate;
                if (model.DateOfProduction.HasValue)
                {
                    date = model.DateOfProduction;
                    DateTime placeholder = new DateTime(1900, 1, 1);
                    noProductionDate = date.HasValue ? date.GetValueOrDefault() == placeholder ? 1 : 0 : 1;
                }
                else
                    noProductionDate = 1;
                DateTime productionDate;
                if (noProductionDate == 0)
                {
                    productionDate = model.DateOfProduction.Value;
                }
                else
                    productionDate = DateTime.MinValue;
                info.DateOfProduction = productionDate;
                int applicantId;
                if (!model.AplicationId.HasValue)
                {
                    applicantId = 0;
                }
                else
                {
                    applicantId = model.AplicationId.Value;
                }
                // As in the live converter, AplicationId is kept from the entity even when no
                // applicant is found. ApproveId below is 0 unless an approver row matched.
                info.AplicationId = applicantId;
                info.AplicationName = applicant == null ? "" : applicant.Name;
                info.ApproveId = approver == null ? 0 : approver.Id;
                info.ApproveName = approver == null ? "" : approver.Name;
                int noApplicationDate;
                if (model.ApplicationDate.HasValue)
                {
                    date = model.ApplicationDate;
                    DateTime placeholder = new DateTime(1900, 1, 1);
                    noApplicationDate = date.HasValue ? date.GetValueOrDefault() == placeholder ? 1 : 0 : 1;
                }
                else
                    noApplicationDate = 1;
                DateTime applicationDate;
                if (noApplicationDate == 0)
                {
                    applicationDate = model.ApplicationDate.Value;
                }
                else
                    applicationDate = DateTime.MinValue;
                info.AplictionDate = applicationDate;
                int noApproveDate;
                if (model.ApproveDate.HasValue)
                {
                    date = model.ApproveDate;
                    DateTime placeholder = new DateTime(1900, 1, 1);
                    noApproveDate = date.HasValue ? date.GetValueOrDefault() == placeholder ? 1 : 0 : 1;
                }
                else
                    noApproveDate = 1;
                DateTime approveDate;
                if (noApproveDate == 0)
                {
                    approveDate = model.ApproveDate.Value;
                }
                else
                    approveDate = DateTime.MinValue;
                info.ApproveDate = approveDate;
                int customerInfoId;
                if (!model.CustomerInfoId.HasValue)
                {
                    customerInfoId = 0;
                }
                else
                {
                    customerInfoId = model.CustomerInfoId.Value;
                }
                // CustomerInfoId falls back to 0 when null. The name comes from the customer found
                // earlier, or is empty when none matched.
                info.CustomerInfoId = customerInfoId;
                info.CustomerName = customer == null ? "" : customer.Name;
                return info;
            }
        }

        /// <summary>
        /// Builds a production-system entity from the model, mapping an InstallDate of
        /// DateTime.MinValue to 1900-01-01. Name is read through model.SystemInfo, so that
        /// reference must be set or the conversion throws a NullReferenceException.
        /// </summary>
        private PlatformProductionSystemInfo ConverToPlatformProductionSystemInfo(PlatformSystemInfo model)
        {
            return new PlatformProductionSystemInfo()
            {
                ProductionSystemId = new int?(model.ProductionSystemId),
                Id = model.Id,
                InStallDate = new DateTime?(model.InstallDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.InstallDate),
                InStallPersonId = new int?(model.InstallPersonId),
                InstallPersonName = model.InstallPersonName,
                Name = model.SystemInfo.Name,
                No = model.No,
                PlatformConfigInfoId = new int?(model.PlatformCarConfigId),
                SystemId = new int?(model.SystemId)
            };
        }


       
    }
}
