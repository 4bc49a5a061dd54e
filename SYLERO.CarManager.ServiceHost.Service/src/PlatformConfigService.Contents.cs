/*
 * Reads a platform car configuration and the records hung beneath it, for display or further
 * processing. Each method opens its own entity context, filters child rows by a configuration id
 * or a configuration group id, and skips rows whose IsDelete is 1. Referenced rows are looked up
 * per item and handed with it to the matching ConverTo mapper. Results are copied into a List
 * before the context is disposed, so callers get finished objects rather than live queries.
 */
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 母型车配置
    /// </summary>
    public partial class PlatformConfigService : IPlatformConfigService
    {
        #region 母型车配置

        /// <summary>
        /// 根据车号获取母型车信息
        /// </summary>
        /// <param name="carNo"></param>
        /// <returns></returns>
        public PlatformCarConfigInfo GetPlatformConfigByCarNo(string carNo)
        {
            // The catch only rethrows, so any query or mapping exception reaches the caller
            // unchanged, with its original stack trace.
            try
            {
                // A fresh context per call, disposed on exit, so every query and every mapper call
                // has to finish inside this block.
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    // This is an inner join on PlatformCarInfoId = Id, so a configuration whose
                    // platform car row is missing is dropped and the method returns null. Without
                    // an OrderBy, if several configurations share the car number, the database
                    // decides which one comes first.
                    var platformConfig = entities.PlatformCarInfoConfigs.Join(entities.PlatformCarInfoes, c => c.PlatformCarInfoId, p => p.Id, (c, p) => new
                    {
                        c,
                        p
                    }).FirstOrDefault(cp => cp.c.CarNo == carNo);
                    // A null result means no joined row matched carNo.
                    if (platformConfig == null)
                        return null;

                    // The whole staff table is loaded into memory on every call and passed to the
                    // mapper alongside the configuration and platform car.
                    return ConverToPlatformCarInfoConfig(platformConfig.c, platformConfig.p, entities.StaffInfoes.ToList());
                }
            }
            catch 
            {
                throw;
            }
        }

        #endregion

        #region 生产体制

        /// <summary>
        /// 根据母型车配置ID获取生产体制信息
        /// </summary>
        /// <param name="carconfigId"></param>
        /// <returns></returns>
        public IEnumerable<PlatformSystemInfo> GetPlatformProductionSystemInfo(int carconfigId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSystemInfo> platformSystemInfo = new List<PlatformSystemInfo>();
                    // Rows with IsDelete equal to 1 count as deleted. Any other value, including
                    // 0, keeps the row.
                    var productionSystems = entities.PlatformProductionSystemInfoes.Where(e => e.PlatformConfigInfoId == carconfigId && e.IsDelete != 1);
                    // Each production-system row triggers two further single-row queries. Three
                    // matching rows therefore cost 1 + 3 × 2 = 7 database round trips.
                    foreach (var item in productionSystems)
                    {
                        // FirstOrDefault yields null when the referenced production system or
                        // system row does not exist, and that null is passed on to the mapper as
                        // is.
                        var productionSystem = entities.ProductionSystems.FirstOrDefault(p => p.Id == item.ProductionSystemId);
                        var systemInfo = entities.SystemInfoes.FirstOrDefault(s => s.Id == item.SystemId);

                        platformSystemInfo.Add(ConverToPlatformSystemInfo(item, productionSystem, systemInfo));
                    }

                    // When nothing matches, the list comes back empty rather than null.
                    return platformSystemInfo;
                }
            }
            catch 
            {
                throw;
            }
        }
        #endregion

        #region 配置组

        /// <summary>
        /// 根据母型车配置ID获取配置组信息
        /// </summary>
        /// <param name="carconfigId"></param>
        /// <returns></returns>
        public IEnumerable<PlatformConfigGroupInfo> GetPlatformConfigGroupInfos(int carconfigId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformConfigGroupInfo> platformConfigGroup = new List<PlatformConfigGroupInfo>();
                    // Groups are selected by their PlatformCarConfigId, the same configuration id
                    // that the production-system lookup above filters on.
                    foreach (var item in entities.PlatformConfigGroups.Where(e => e.PlatformCarConfigId == carconfigId && e.IsDelete != 1))
                    {
                        // The mapper receives only the group row itself, so no extra query is
                        // issued per group.
                        platformConfigGroup.Add(ConverToPlatformConfigGroupInfo(item));
                    }

                    return platformConfigGroup;
                }
            }
            catch 
            {
                throw;
            }
        }
        #endregion

        #region 车载设备

        /// <summary>
        /// 根据配置组ID获取车载设备信息
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<PlatformEquipmentInfo> GetPlatformEquipmentInfos(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformEquipmentInfo> platformEquipmentInfo = new List<PlatformEquipmentInfo>();
                    // Equipment rows are matched on the group id through PlatformConfigGorupId,
                    // and deleted rows are excluded as elsewhere.
                    foreach (var equipment in entities.PlatformEquipments.Where(e => e.PlatformConfigGorupId == groupId && e.IsDelete != 1))
                    {

                        platformEquipmentInfo.Add(ConverToPlatformEquipmentInfo(equipment));
                    }

                    return platformEquipmentInfo;
                }
            }
            catch 
            {
                throw;
            }
        }
        #endregion

        #region 资料

        /// <summary>
        /// 根据配置组ID获取资料信息
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<PlatformDocmentInfo> GetPlatformDocmentInfos(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformDocmentInfo> platformDocmentInfo = new List<PlatformDocmentInfo>();
                    foreach (var equipment in entities.PlatformDocments.Where(e => e.PlatformConfigGorupId == groupId && e.IsDelete != 1))
                    {
                        // There is one document lookup per row, giving 1 + n queries in total, and
                        // docment is null if DocmentId points at no row.
                        var docment = entities.DocmentInfoes.FirstOrDefault(d => d.Id == equipment.DocmentId);
                        platformDocmentInfo.Add(ConverToPlatformDocmentInfo(equipment, docment));
                    }

                    return platformDocmentInfo;
                }
            }
            catch 
            {
                throw;
            }
        }
        #endregion

        #region 参数

        /// <summary>
        /// 根据配置组ID获取参数信息
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<PlatformParameterInfo> GetPlatformParameterInfos(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformParameterInfo> platformParameterInfo = new List<PlatformParameterInfo>();
                    // Parameters need no related lookup, so the whole result comes from this
                    // single filtered query.
                    foreach (var item in entities.PlatformParameters.Where(e => e.PlatformConfigGorupId == groupId && e.IsDelete != 1))
                    {
                        platformParameterInfo.Add(ConverToPlatformParameterInfo(item));
                    }

                    return platformParameterInfo;
                }
            }
            catch 
            {
                throw;
            }
        }
        #endregion

        #region 软件

        /// <summary>
        /// 根据配置组ID获取软件信息
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public IEnumerable<PlatformSoftWareInfo> GetPlatformSoftWareInfos(int groupId)
        {
            try
            {
                using (SYLEROCarManagerEntities entities = new SYLEROCarManagerEntities())
                {
                    List<PlatformSoftWareInfo> platformSoftWareInfo = new List<PlatformSoftWareInfo>();
                    foreach (var software in entities.PlatformSoftWares.Where(e => e.PlatformConfigGorupId == groupId && e.IsDelete != 1))
                    {
                        // The software definition is fetched per row by SoftWareId. It may be null
                        // when no such row exists, and it is mapped together with the link row.
                        var softWareInfo = entities.SoftWareInfoes.FirstOrDefault(s => s.Id == software.SoftWareId);

                        platformSoftWareInfo.Add(ConverToPlatformSoftWareInfo(software, softWareInfo));
                    }

                    // The list is fully built before the context is disposed, which is why the
                    // result can still be enumerated after the method returns.
                    return platformSoftWareInfo;
                }
            }
            catch 
            {
                throw;
            }
        }
        #endregion
    }
}
