/*
 * Converts live and history platform production-system records into the PlatformSystemInfo view
 * model for PlatformConfigService. Each overload copies install data from the record, takes the
 * production status from the ProductionSystem and the system fields from the SystemInfo. It then
 * looks up display names for the defining staff member, the factory and the system type in a new
 * entity context. Missing references and null values become 0, empty strings or DateTime.MinValue
 * instead of nulls.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Data.Entity;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlatformConfigService : IPlatformConfigService
    {
        /// <summary>
        /// Live-record overload: it accepts a null productionSystem or system and puts 0 or "" in
        /// every field that the missing object would supply.
        /// </summary>
        private PlatformSystemInfo ConverToPlatformSystemInfo(PlatformProductionSystemInfo model, ProductionSystem productionSystem, SystemInfo system)
        {
            // Each call opens its own context, so converting a list runs up to three lookup
            // queries for each item.
            SYLEROCarManagerEntities db = new SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities();

            // With no system, both lookups search for Id 0, so the names come out as "" unless a
            // row with that key exists.
            var defencePerson = db.StaffInfoes.FirstOrDefault(s => s.Id == (system == null ? 0 : system.DefinePersonId));
            var factory = db.FactoryInfoes.FirstOrDefault(s => s.Id == (system == null ? 0 : system.FactoryId));

            SystemType type = null;
            // The type lookup runs only when a system is given, so TypeName stays "" otherwise.
            if (system != null)
            {
                var typeId = system == null ? 0 : system.TypeId;
                type = db.SystemTypes.FirstOrDefault(t => t.Id == typeId);
            }

            // A stored install date of 1 Jan 1900 counts as null, so InStallDate = 1900-01-01
            // gives InstallDate = DateTime.MinValue. ProductStatus has two fallbacks: no
            // productionSystem gives 0, and a productionSystem with a null status gives
            // (ProductStatusEnum)0xFFFFFF.
            return new PlatformSystemInfo
            {
                DefinePersonId = (system == null || system.DefinePersonId == null) ? 0 : (int)system.DefinePersonId,
                DefinePersonName = defencePerson == null ? "" : defencePerson.Name,
                FactoryId = system == null ? 0 : system.FactoryId,
                FactoryName = factory == null ? "" : factory.FactoryName,
                Id = model.Id,
                InstallDate = (model.InStallDate == null || model.InStallDate == new DateTime(1900, 1, 1)) ? DateTime.MinValue : (DateTime)model.InStallDate,
                InstallPersonId = model.InStallPersonId == null ? 0 : (int)model.InStallPersonId,
                InstallPersonName = model.InstallPersonName,
                No = model.No,
                PlatformCarConfigId = model.PlatformConfigInfoId == null ? 0 : (int)model.PlatformConfigInfoId,
                ProductionSystemId = productionSystem == null ? 0 : productionSystem.Id,
                ProductStatus = productionSystem == null ?(ProductStatusEnum)0:(productionSystem.ProductStatus == null ? (ProductStatusEnum)0xFFFFFF : (ProductStatusEnum)productionSystem.ProductStatus),
                SystemId = system == null ? 0 : system.Id,
                SystemName = system == null ? "" : system.Name,
                SystemNo = system == null ? "" : system.No,
                TypeId = system == null ? 0 : system.TypeId,
                TypeName = type == null ? "" : type.TypeName
            };
        }

        /// <summary>
        /// History overload: the returned Id is the linked live record's id (0 if there is none),
        /// and the history row's own Id goes to HistoryPlatformSystemInfoId. IsHistory is set to
        /// true, and the config id comes from HistoryPlatformConfigInfoId.
        /// </summary>
        private PlatformSystemInfo ConverToPlatformSystemInfo(HistoryPlatformProductionSystemInfo model, ProductionSystem productionSystem, SystemInfo system)
        {
            SYLEROCarManagerEntities db = new SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities();

            // Unlike the live overload, this one reads system and productionSystem without null
            // checks, so callers must pass both.
            var defencePerson = db.StaffInfoes.FirstOrDefault(s => s.Id == system.DefinePersonId);
            var factory = db.FactoryInfoes.FirstOrDefault(s => s.Id == system.FactoryId);

            SystemType type = null;

            if (system != null)
            {
                type = db.SystemTypes.FirstOrDefault(t => t.Id == system.TypeId);
            }
            

            // Install date and status handling matches the live overload, except that
            // ProductStatus has no 0 fallback for a missing productionSystem.
            return new PlatformSystemInfo
            {
                
                DefinePersonId = system.DefinePersonId == null?0:(int)system.DefinePersonId,
                DefinePersonName = defencePerson == null ? "" : defencePerson.Name,
                FactoryId = system.FactoryId,
                FactoryName = factory == null ? "" : factory.FactoryName,
                InstallDate = (model.InStallDate == null || model.InStallDate == new DateTime(1900,1,1)) ? DateTime.MinValue : (DateTime)model.InStallDate,
                InstallPersonId = model.InStallPersonId == null ? 0 : (int)model.InStallPersonId,
                InstallPersonName = model.InstallPersonName,
                No = model.No,
                PlatformCarConfigId = model.HistoryPlatformConfigInfoId == null ? 0 : (int)model.HistoryPlatformConfigInfoId,
                ProductionSystemId = productionSystem.Id,
                ProductStatus = productionSystem.ProductStatus == null ? (ProductStatusEnum)0xFFFFFF : (ProductStatusEnum)productionSystem.ProductStatus,
                SystemId = system == null ? 0 : system.Id,
                SystemName = system == null ? "" : system.Name,
                SystemNo = system == null ? "" : system.No,
                TypeId = system == null ? 0 : system.TypeId,
                TypeName = type == null ? "" : type.TypeName,
                HistoryPlatformSystemInfoId = model.Id,
                IsHistory = true,
                Id = model.PlatformProductionSystemInfoId == null ? 0 : (int)model.PlatformProductionSystemInfoId
            };
        }
    }
}
