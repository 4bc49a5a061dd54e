/*
 * Reads a plan's production systems, their inner types and their devices from the
 * SYLEROCarManagerEntities context and turns each row into a model object. Each method opens its
 * own context, builds a LINQ query, and converts the rows with PlanService's converter methods
 * while that context is still open. Plan systems come in two forms: default ones, joined to
 * platform system records, and install ones, joined to production system records. Inner types are
 * looked up by plan system id and devices by inner type id, so a caller can go from plan to system
 * to inner type to device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class PlanService : IPlanService
    {
        /// <summary>
        /// Returns the plan's systems whose PlatformSystemId matches a
        /// PlatformProductionSystemInfoes record. The inner joins leave out any plan row without
        /// such a record, or whose platform record has no matching SystemInfoes entry, and a plan
        /// with no rows yields an empty list.
        /// </summary>
        private IEnumerable<PlatformSystemInfo> GetDefaultPlanSystemInfosbyPlanId(int planId)
        {

            try
            {
                // The queries below are deferred, so they must be enumerated inside this block;
                // only the list filled in the loop outlives the disposed context.
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSystemInfo> platformSystems =
                        new List<PlatformSystemInfo>();
                    var dplanSystems = from plan in entities.PlanProductionSystems
                                       join plat in entities.PlatformProductionSystemInfoes on plan.PlatformSystemId equals plat.Id
                                       select new { plan = plan, plat = plat };
                    int count = dplanSystems.Count();
                    var pSystems = from p in dplanSystems
                                   join s in entities.SystemInfoes on p.plat.SystemId equals s.Id
                                   where p.plan.PlanId == planId
                                   select new { p.plan, p.plat, s };
                    var itemCount = pSystems.Count();

                    if (pSystems == null)
                    { return null; }
                    // Staff and system types are loaded once, in full, and handed to the converter
                    // for every row rather than being queried per row.
                    List<StaffInfo> listStaffInfo = entities.StaffInfoes.ToList<StaffInfo>();
                    List<SystemType> listSystemType = entities.SystemTypes.ToList<SystemType>();
                    foreach (var p in pSystems)
                    {
                        PlatformSystemInfo platformSystem = ConverToPlanProductionSystem(p.plan, p.plat, p.s, listStaffInfo, listSystemType);
                        platformSystems.Add(platformSystem);
                    }
                    return platformSystems;
                }
            }
            catch
            {
                // A bare throw rethrows the same exception with its stack trace, so errors reach
                // the caller unchanged.
                throw;
            }
        }


        /// <summary>
        /// Has the same query shape as the default variant, but PlatformSystemId is matched against
        /// ProductionSystems ids, so one plan row can join differently depending on which method is
        /// called.
        /// </summary>
        private IEnumerable<PlatformSystemInfo> GetInstallPlanSystemInfosbyPlanId(int planId)
        {

            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSystemInfo> platformSystems =
                        new List<PlatformSystemInfo>();
                    var dplanSystems = from plan in entities.PlanProductionSystems
                                       join plat in entities.ProductionSystems on plan.PlatformSystemId equals plat.Id
                                       select new { plan = plan, plat = plat };
                    int count = dplanSystems.Count();
                    var pSystems = from p in dplanSystems
                                   join s in entities.SystemInfoes on p.plat.SystemId equals s.Id
                                   where p.plan.PlanId == planId
                                   select new { p.plan, p.plat, s };
                    var itemCount = pSystems.Count();

                    if (pSystems == null)
                    { return null; }
                    List<StaffInfo> listStaffInfo = entities.StaffInfoes.ToList<StaffInfo>();
                    List<SystemType> listSystemType = entities.SystemTypes.ToList<SystemType>();
                    foreach (var p in pSystems)
                    {
                        // The converter gets a new, empty PlatformProductionSystemInfo instead of
                        // the joined production system, which is used here only to reach
                        // SystemInfoes through its SystemId.
                        PlatformSystemInfo platformSystem = ConverToPlanProductionSystem(p.plan, new PlatformProductionSystemInfo(), p.s, listStaffInfo, listSystemType);
                        platformSystems.Add(platformSystem);
                    }
                    return platformSystems;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Returns every PlanSystemInerTypes row whose PlanSystemId equals the given id, each
        /// converted by CoverToPlatformSystemInerTypeInfo; an id with no rows gives an empty list.
        /// </summary>
        public IEnumerable<PlatformSystemInerTypeInfo> GetPlanSystemInerTypesByPlanSystemId(int planSystemId)
        {

            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSystemInerTypeInfo> platformInerTypes =
                        new List<PlatformSystemInerTypeInfo>();
                    var dplanSysInerTypes = entities.PlanSystemInerTypes.Where(ps => ps.PlanSystemId == planSystemId);

                    if (dplanSysInerTypes == null)
                    { return null; }

                    foreach (var p in dplanSysInerTypes)
                    {
                        PlatformSystemInerTypeInfo inertypes = CoverToPlatformSystemInerTypeInfo(p);
                        platformInerTypes.Add(inertypes);
                    }

                    return platformInerTypes;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the devices of one inner type. Plan device rows are joined to DeviceInfoes by
        /// DeviceId, so a row whose device record is missing is dropped.
        /// </summary>
        public IEnumerable<PlatformSystemDeviceInfo> GetPlatformSystemDeviceInfosByInerTypeId(int inerTypeId)
        {

            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSystemDeviceInfo> platformDevices =
                        new List<PlatformSystemDeviceInfo>();

                    var pInerTypeDevices = from pd in entities.PlanSystemDevices
                                           join d in entities.DeviceInfoes on pd.DeviceId equals d.Id
                                           select new { pd, d };

                    if (pInerTypeDevices == null)
                    { return null; }

                    // The inner type filter is composed onto the joined query before it is
                    // enumerated, so the join and the filter run together when the loop starts.
                    var planSysInerTypeDevices = pInerTypeDevices.Where(ps => ps.pd.InnerTypeId == inerTypeId);

                    foreach (var p in planSysInerTypeDevices)
                    {
                        PlatformSystemDeviceInfo pdevice = CoverToPlatformSystemDeviceInfo(p.pd, p.d);
                        platformDevices.Add(pdevice);
                    }
                    return platformDevices;
                }
            }
            catch
            {
                throw;
            }
        }

    }
}
