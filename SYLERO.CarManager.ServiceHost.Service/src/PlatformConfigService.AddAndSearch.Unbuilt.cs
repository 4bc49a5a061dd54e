/*
 * Stores history copies of platform configuration data and reads back history and current car
 * configuration records, each method opening and disposing its own Entity Framework context. The
 * add methods convert incoming model objects to History entities, attach them to a parent Id and
 * save; child rows get their parent Id either from the caller or from an Id read back after a
 * first save. The search and get methods filter configuration rows by status, group, car, staff or
 * name keyword, then map each row through a converter that resolves customer, car and staff names.
 * No state is kept between calls, and each catch block rethrows the exception unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Common;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 平台配置相关
    /// </summary>
    public partial class PlatformConfigService : IPlatformConfigService
    {
        #region 网络型生产系统及生产系统


        /// <summary>
        /// 添加网络型生产系统或生产系统
        /// </summary>
        /// <param name="inerType">网络型生产系统或生产系统</param>
        /// <param name="systemId">所属生产系统Id</param>
        /// <returns></returns>
        public bool AddPlatformSystemInerType(PlatformSystemInerTypeInfo inerType, int systemId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The type row is added and saved alone first, because its child rows need the
                    // database-generated Id that only exists after this save.
                    HistoryPlatformSystemInerType model = CoverToHistoryPlatformSystemInerType(inerType);
                    model.HistoryPlatformProductSystemId = systemId;
                    db.HistoryPlatformSystemInerTypes.Add(model);
                    // True when the save wrote at least one row; on false the children are never
                    // added and false is returned.
                    bool result = db.SaveChanges() > 0;
                    if (result)
                    {
                        // The new type's Id is read back from the saved entity.
                        int typeId = model.Id;
                        // Only the child list that matches the type is copied. Any other enum
                        // value adds no children, and the method still reports the saved type row.
                        switch (inerType.Type)
                        {
                            // Example: a 文档 type carrying three document infos adds three
                            // HistoryPlatformSystemDocment rows, each with HistoryInerTypeId set
                            // to the new type's Id, all saved by the second SaveChanges below.
                            case InrgroupType.文档:
                                inerType.PlatformSystemDocmentInfos.ForEach(pd =>
                                {
                                    HistoryPlatformSystemDocment newPd = ConverToHistoryPlatformSystemDocment(pd);
                                    newPd.HistoryInerTypeId = typeId;
                                    db.HistoryPlatformSystemDocments.Add(newPd);
                                });
                                break;
                            case InrgroupType.设置:
                                inerType.PlatformSystemDeviceInfos.ForEach(pd =>
                                {
                                    HistoryPlatformSystemDevice newPd = CoverToHistoryPlatformSystemDevice(pd);
                                    // The device entity spells its link property
                                    // HistoryInnerTypeId, unlike the document and software
                                    // entities, which use HistoryInerTypeId.
                                    newPd.HistoryInnerTypeId = typeId;
                                    db.HistoryPlatformSystemDevices.Add(newPd);
                                });
                                break;
                            case InrgroupType.软件:
                                inerType.PlatformSystemSoftWareInfos.ForEach(ps =>
                                {
                                    HistoryPlatformSystemSoftWare newPs = CoverToHistoryPlatformSystemSoftWare(ps);
                                    newPs.HistoryInerTypeId = typeId;
                                    db.HistoryPlatformSystemSoftWares.Add(newPs);
                                });
                                break;
                        }
                        // If the matching child list is empty, nothing is added and the result
                        // stays true, since the type row already exists.
                        db.SaveChanges();
                    }
                    // The return value reflects only the type row's save; the row count of the
                    // second save for the children is not checked.
                    return result;
                }
            }
            catch
            {
                // A bare throw rethrows with the original stack trace, so the caller sees the same
                // exception as without the try block.
                throw;
            }
        }

        #endregion

        #region 平台配置规则新建修改


        #region 添加生产系统相关参数组

        /// <summary>
        /// 添加生产系统相关参数组
        /// </summary>
        /// <param name="inerId"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public bool AddPlatformConfigGroup(int inerId, string groupName)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Reads the production system Id of type inerId; a missing type makes
                    // FirstOrDefault return null, and a null system Id makes .Value throw, so
                    // either case raises an exception here instead of returning false.
                    int productId = db.HistoryPlatformSystemInerTypes.FirstOrDefault(t => t.Id == inerId).HistoryPlatformProductSystemId.Value;
                    // If a history production system with this Id already exists, it is reused
                    // unchanged and productId keeps its value.
                    HistoryPlatformProductionSystemInfo pinfo = db.HistoryPlatformProductionSystemInfoes.FirstOrDefault(t => t.Id == productId);
                    if (pinfo == null)
                    {
                        // Otherwise the current production system with the same Id is copied into
                        // a new history row, and BaseVersion records the version that was copied.
                        PlatformProductionSystemInfo info = db.PlatformProductionSystemInfoes.FirstOrDefault(t => t.Id == productId);
                        pinfo = ConverToHistoryPlatformProductionSystemInfo(info);
                        pinfo.BaseVersion = info.Version;
                        db.HistoryPlatformProductionSystemInfoes.Add(pinfo);
                        // Saved immediately so the new history row gets its generated Id before
                        // the type is relinked to it.
                        db.SaveChanges();
                        // The new history Id is taken from the saved entity.
                        productId = pinfo.Id;
                    }

                    // The type is loaded again so it can be pointed at the history production
                    // system chosen above.
                    HistoryPlatformSystemInerType newIner = db.HistoryPlatformSystemInerTypes.FirstOrDefault(t => t.Id == inerId);
                    if (newIner != null)
                    {
                        // Example: a type whose system Id was 5 with no history row for 5 ends up
                        // pointing at the Id of the newly created history copy; if a history row 5
                        // existed, it stays at 5.
                        newIner.HistoryPlatformProductSystemId = productId;
                        db.HistoryPlatformConfigGroups.Add(new HistoryPlatformConfigGroup()
                        {
                            HistoryInerTypeId = inerId,
                            GroupName = groupName
                        });
                        // The relink and the new group row are saved in one call; true means at
                        // least one row was written.
                        return db.SaveChanges() > 0;
                    }
                    // Returns false, and adds no group, when the second lookup finds no type with
                    // inerId.
                    return false;
                }
            }
            catch
            {
                throw;
            }
        }


        #endregion

        #region 添加参数组相关参数
        /// <summary>
        /// 添加参数组相关参数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public bool AddPlatformConfigInfo(PlatformConfigGroup data, int groupId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Each of the four lists is converted, tied to groupId and added; nothing is
                    // written until the single SaveChanges at the end. The lists must be non-null,
                    // because ForEach is called on each one directly.
                    data.PlatformParameters.ForEach(p => {
                        HistoryPlatformParameter model = ConverToHistoryPlatformParameter(p);
                        model.HistoryPlatformConfigGorupId = groupId;
                        db.HistoryPlatformParameters.Add(model);
                    });
                    data.PlatformSoftWares.ForEach(p => {
                        HistoryPlatformSoftWare model = ConverToHistoryPlatformSoftWare(p);
                        model.HistoryPlatformConfigGorupId = groupId;
                        db.HistoryPlatformSoftWares.Add(model);
                    });
                    data.PlatformDocments.ForEach(p => {
                        HistoryPlatformDocment model = ConverToHistoryPlatformDocment(p);
                        model.HistoryPlatformConfigGorupId = groupId;
                        db.HistoryPlatformDocments.Add(model);
                    });
                    data.PlatformEquipments.ForEach(p => {
                        HistoryPlatformEquipment model = ConverToHistoryPlatformEquipment(p);
                        model.HistoryPlatformConfigGorupId = groupId;
                        db.HistoryPlatformEquipments.Add(model);
                    });
                    // If all four lists are empty, nothing is added, SaveChanges returns 0 and the
                    // method returns false.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #endregion
        #region 车辆配置单创建修改



        /// <summary>
        /// 查找车辆型号应的车辆配置单
        /// </summary>
        /// <param name="platformConfigId">平台配置Id</param>
        /// <param name="key">车型搜索条件</param>
        /// <returns></returns>
        public IEnumerable<PlatformCarConfigInfo> SearchPlatformCarConfigs(int platformConfigId, string key)
        {
            try
            {
                // Results are collected into a list inside the using block, so the caller gets
                // fully built objects that need no open context.
                List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The whole customer and staff tables are loaded once, so the converter can
                    // look names up in memory for every row.
                    List<CustomerInfo> customerInfos = db.CustomerInfoes.ToList();
                    List<StaffInfo> staffInfos = db.StaffInfoes.ToList();
                    // With a null or empty key, only rows in the group with ConfigStatus equal to
                    // 2 are returned; the keyword branch instead excludes only 作废, so the two
                    // branches can return different sets for the same group.
                    if (string.IsNullOrEmpty(key))
                    {
                        var querys = db.HistoryPlatformCarInfoConfigs.Where(p => p.ConfigStatus == 2 && p.HistoryPlatformConfigGorupId == platformConfigId).ToList();
                        querys.ForEach(p => {
                            results.Add(ConverToPlatformCarConfigInfo(p, customerInfos, staffInfos));
                        });
                    }
                    else
                    {
                        // Matching car types stay a database query, so the following Join
                        // is translated as a whole.
                        IQueryable<PlatformCarInfo> carInfos = db.PlatformCarInfoes.Where(t => t.PlatformCarType.Contains(key));
                        // Joins the group's history configs to cars whose PlatformCarType contains
                        // the key as a substring, matching on the car Id, and keeps each config
                        // together with its car. Example: key "A" keeps every config whose car
                        // type contains "A".
                        var querys = db.HistoryPlatformCarInfoConfigs.Join(carInfos, pi => pi.HistoryPlatformCarInfoId, p => p.Id, (pi, p) => new { c = pi, p = p })
                            .Where(p => p.c.ConfigStatus != (int)PLatformSetStatus.作废 && p.c.HistoryPlatformConfigGorupId == platformConfigId).ToList();
                        querys.ForEach(p => {
                            // This call passes the matched car entity directly to the two-argument
                            // converter overload instead of the customer and staff lists.
                            results.Add(ConverToPlatformCarConfigInfo(p.c, p.p));
                        });
                    }
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 获取所有已有的配置单(不包括新建)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<PlatformCarConfigInfo> GetAllPlatformCarConfigs()
        {
            try
            {
                List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<CustomerInfo> customerInfos = db.CustomerInfoes.ToList();
                    List<StaffInfo> staffInfos = db.StaffInfoes.ToList();
                    // Reads the current, non-history configuration table and drops rows still in
                    // 新建 status.
                    var querys = db.PlatformCarInfoConfigs.Where(p => p.ConfigStatus != (int)PLatformSetStatus.新建).ToList();
                    querys.ForEach(p => {
                        // Every row goes through the current-table converter, which takes the
                        // preloaded customer list for name lookup.
                        results.Add(ConverToPlatformCarInfoConfig(p, customerInfos, staffInfos));
                    });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 按照关键字搜索配置单车系信息
        /// </summary>
        /// <param name="carId">车型Id</param>
        /// <param name="staffId">车系Id</param>
        /// <param name="key">车型车系关键字</param>
        /// <returns>车辆配置单集合</returns>
        public IEnumerable<PlatformCarConfigInfo> SearchPlatformCarConfigsBycarType(int carId, int staffId, string key)
        {
            try
            {
                List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<StaffInfo> staffInfos = db.StaffInfoes.ToList();
                    // The query stays an IQueryable; the optional filters below are appended and
                    // everything runs as one database query at ToList. Note that the current table
                    // names its staff column StaffInfoIdId.
                    var querys = db.PlatformCarInfoConfigs.Where(p => p.ConfigStatus != (int)PLatformSetStatus.新建 && p.PlatformCarInfoId == carId);
                    // A staffId of zero or less means no staff filter is applied.
                    if (staffId > 0)
                    {
                        querys = querys.Where(p => p.StaffInfoIdId == staffId);
                    }
                    // A null or empty key means no name filter; otherwise CarConfigName must
                    // contain the key.
                    if (!string.IsNullOrEmpty(key))
                    {
                        querys = querys.Where(p => p.CarConfigName.Contains(key));
                    }
                    querys.ToList().ForEach(p => {
                        // p.PlatformCarInfo is read while the context is still open and handed to
                        // the converter overload that takes the car entity.
                        results.Add(ConverToPlatformCarInfoConfig(p, p.PlatformCarInfo, staffInfos));
                    });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }



        #endregion





        #region 历史测试


        #region 历史生产系统网络型生产系统


        /// <summary>
        /// 获取所有的历史生产系统
        /// </summary>
        /// <returns></returns>
        public IEnumerable<HistoryPlatformSystemInfo> GetAllPlatformSystemInfos()
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The history table is materialized first; db.SystemInfoes.ToList() sits
                    // inside the Select lambda, so the system table is read once per history row
                    // (10 rows mean 10 reads). The outer ToList runs all conversions before the
                    // context is disposed.
                    return db.HistoryPlatformProductionSystemInfoes.ToList().Select(p => ConverToHistoryPlatformSystemInfo(p, db.SystemInfoes.ToList())).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 通过Id来获取一个生产系统信息
        /// </summary>
        /// <param name="id">生产系统的Id</param>
        /// <returns></returns>
        public HistoryPlatformSystemInfo GetPlatformSystemInfoById(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // When no row has this Id, FirstOrDefault yields null and that null is passed
                    // to the converter as it is.
                    return ConverToHistoryPlatformSystemInfo(db.HistoryPlatformProductionSystemInfoes.FirstOrDefault(p => p.Id == id), db.SystemInfoes.ToList());
                }
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 根据生产系统ID找出所有的系统，零件，软件，备件，工装等
        /// </summary>
        /// <param name="id">生产系统的Id</param>
        /// <returns></returns>
        public IEnumerable<PlatformSystemInerTypeInfo> GetAllPlatformSystemInerType(int id)
        {
            try
            {
                List<PlatformSystemInerTypeInfo> results = new List<PlatformSystemInerTypeInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Inner join of types to SystemInfoes on the type's production system Id, with
                    // the (int?) cast letting the nullable foreign key compare with the int key;
                    // types without a matching system row are left out.
                    var model = from im in db.HistoryPlatformSystemInerTypes join info in db.SystemInfoes on im.HistoryPlatformProductSystemId equals (int?)info.Id
                                where im.HistoryPlatformProductSystemId == id
                                select new { History = im, System = info };
                    model.ToList().ForEach(item => {
                        results.Add(ConverToPlatformSystemInerTypeInfo(item.History, item.System));
                    });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion
        #region 历史平台配置规则



        /// <summary>
        /// 通过网络型生产系统或生产系统的Id查找其下的网络型生产系统和生产系统的参数组名称
        /// </summary>
        /// <param name="inerId">网络型生产系统ID或对应的生产系统Id</param>
        /// <returns></returns>

        public IEnumerable<PlatformSystemInerTypeInfo> GetHistoryPlatformSystemInerTypeById(int inerId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {

                    // The same inerId is tried in two roles: if any config group belongs to a type
                    // with this Id, that single type is returned; otherwise inerId is treated as a
                    // production system Id and all its types are returned.
                    var group = db.HistoryPlatformConfigGroups.FirstOrDefault(t => t.HistoryInerTypeId == inerId);
                    List<HistoryPlatformSystemInerType> types = new List<HistoryPlatformSystemInerType>();
                    if (group == null)//根据参数组没找到，则是生产系统
                    {
                        types = db.HistoryPlatformSystemInerTypes.Where(t => t.HistoryPlatformProductSystemId == inerId).ToList();
                    }
                    else
                    {
                        types.Add(db.HistoryPlatformSystemInerTypes.FirstOrDefault(t => t.Id == group.HistoryInerTypeId));
                    }
                    // When nothing matches, null is returned rather than an empty sequence, so
                    // callers must check for null.
                    if (types == null || types.Count == 0)
                    {
                        return null;
                    }
                    else
                    {
                        // Select is not materialized here, so each conversion runs when the caller
                        // enumerates the result, after the using block has disposed the context.
                        return types.Select(t => ConverToPlatformSystemInerTypeInfo(t, null));
                    }
                }
            }
            catch
            {
                throw;
            }


        }



        /// <summary>
        /// 通过网络型生产系统Id或生产系统Id找到其下的所有参数组
        /// </summary>
        /// <param name="inerTypeId">网络型生产系统Id或生产系统Id</param>
        /// <returns></returns>
        public IEnumerable<PlatformConfigGroup> GetPlatformConfigGroupById(int inerTypeId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The groups are materialized first; then, for each group, four separate
                    // queries load its parameters, software, documents and equipment. Example: 3
                    // groups cause 12 extra queries. The final ToList runs them all while the
                    // context is still open.
                    return db.HistoryPlatformConfigGroups.Where(t => t.HistoryInerTypeId == inerTypeId).ToList().Select(t => ConverToHistoryPlatformConfigGroup(t, db.HistoryPlatformParameters.Where(p => p.HistoryPlatformConfigGorupId == t.Id).ToList(),
                                  db.HistoryPlatformSoftWares.Where(p => p.HistoryPlatformConfigGorupId == t.Id).ToList(),
                                  db.HistoryPlatformDocments.Where(p => p.HistoryPlatformConfigGorupId == t.Id).ToList(),
                                  db.HistoryPlatformEquipments.Where(p => p.HistoryPlatformConfigGorupId == t.Id).ToList())).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion
        #region 历史车辆配置单
        /// <summary>
        /// 搜索车辆信息,对车辆的查找
        /// 只能查已提交，关闭状态
        /// </summary>
        /// <returns></returns>
        public List<PlatformCarConfigInfo> SearchHistoryPlatformCarConfigsBycarType(int carId, int staffId, string key)
        {
            try
            {
                List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<CustomerInfo> customerInfos = db.CustomerInfoes.ToList();
                    List<StaffInfo> staffInfos = db.StaffInfoes.ToList();
                    // Same filter pattern as the current-table search, applied to the history
                    // table, where the staff column is StaffInfoId; only 新建 rows are excluded, and
                    // the filters run as one query at ToList.
                    var querys = db.HistoryPlatformCarInfoConfigs.Where(p => p.ConfigStatus != (int)PLatformSetStatus.新建 && p.PlatformCarInfoId == carId);
                    if (staffId > 0)
                    {
                        querys = querys.Where(p => p.StaffInfoId == staffId);
                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        querys = querys.Where(p => p.CarConfigName.Contains(key));
                    }
                    querys.ToList().ForEach(p => {
                        results.Add(ConverToPlatformCarConfigInfo(p, customerInfos, staffInfos));
                    });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取所有已有的历史配置单(不包括新建)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<PlatformCarConfigInfo> GetAllHistoryPlatformCarConfigs()
        {
            try
            {
                List<PlatformCarConfigInfo> results = new List<PlatformCarConfigInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    List<CustomerInfo> customerInfos = db.CustomerInfoes.ToList();
                    List<StaffInfo> staffInfos = db.StaffInfoes.ToList();
                    // Returns every history configuration except rows still in 新建 status, mapped
                    // with the preloaded customer and staff lists.
                    var querys = db.HistoryPlatformCarInfoConfigs.Where(p => p.ConfigStatus != (int)PLatformSetStatus.新建).ToList();
                    querys.ForEach(p => {
                        results.Add(ConverToPlatformCarConfigInfo(p, customerInfos, staffInfos));
                    });
                    return results;
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region 添加历史车辆配置单

        /// <summary>
        /// 添加新的车辆配置单
        /// </summary>
        /// <param name="platformConfigId"></param>
        /// <param name="customer"></param>
        /// <param name="staffInfo"></param>
        /// <param name="carInfo"></param>
        /// <param name="carConfigName"></param>
        /// <returns></returns>
        public bool AddHistoryPlatformCarInfoConfig(int platformConfigId, CustomerInfo customer, StaffInfo staffInfo, PlatformCarInfo carInfo, string carConfigName)
        {
            try
            {
                // staffInfo and carInfo must be non-null, because their Ids are read directly; a
                // null customer is stored as CustomerInfoId 0. Every new row starts as 新建, so the
                // listing methods that exclude 新建 do not return it until its status changes.
                HistoryPlatformCarInfoConfig model = new HistoryPlatformCarInfoConfig()
                {
                    StaffInfoId = staffInfo.Id,
                    CreateDate = DateTime.Now,
                    CustomerInfoId = customer == null ? 0 : customer.Id,
                    CarConfigName = carConfigName,
                    HistoryPlatformConfigGorupId = platformConfigId,
                    PlatformCarInfoId = carInfo.Id,
                    ConfigStatus = (int)PLatformSetStatus.新建
                };
                // The configuration name is logged before the insert is attempted.
                Log4NetHandel.LoggerInfo("车辆信息配置中的" + carConfigName);
                // The insert runs in its own context inside InsertPlatformCarInfoConfig.
                return InsertPlatformCarInfoConfig(model);

            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region 车辆信息设备软件配置新建修改删除
        public bool InsertPlatformCarInfoConfig(HistoryPlatformCarInfoConfig data)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Adds the entity as given, with no validation; true means at least one row
                    // was written.
                    db.HistoryPlatformCarInfoConfigs.Add(data);
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 通过Id获取一个配置单的信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PlatformCarConfigInfo GetPlatformCarConfigById(int id)
        {
            try
            {
                List<StaffInfo> staffInfos = new List<StaffInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Include loads the customer in the same query; StaffInfo, StaffInfo2 and
                    // PlatformCarInfo are navigation properties that are read below while the
                    // context is still open.
                    PlatformCarInfoConfig queryInfoConfig = db.PlatformCarInfoConfigs.Include("CustomerInfo").FirstOrDefault(p => p.Id == id);
                    if (queryInfoConfig == null)
                    {
                        return null;
                    }
                    // The staff list is filled from the StaffInfo2 collection of the
                    // configuration's staff member, so a configuration with no StaffInfo throws
                    // here.
                    queryInfoConfig.StaffInfo.StaffInfo2.ToList().ForEach(t => staffInfos.Add(t));
                    return ConverToPlatformCarInfoConfig(queryInfoConfig, queryInfoConfig.PlatformCarInfo, staffInfos);
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion


        #endregion

        #region 辅助方法


        /// <summary>
        /// Maps a history configuration row to the model. Names fall back to "" when no customer
        /// matches, or when the car or staff navigation is null. PlatformId is 0 without a config
        /// group; otherwise it follows group, then type, then production system Id, cast from a
        /// nullable int. Example: a row saved with CustomerInfoId 0 gets "" unless some customer
        /// has Id 0.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.PlatformCarConfigInfo ConverToPlatformCarConfigInfo(HistoryPlatformCarInfoConfig data, List<CustomerInfo> customerInfos, List<StaffInfo> staffInfos)
        {
            return new PlatformCarConfigInfo()
            {
                CarConfigName = data.CarConfigName,
                Id = data.Id,
                CustomerName = customerInfos.FirstOrDefault(c => data.CustomerInfoId != null && c.Id == data.CustomerInfoId) == null ? "" : customerInfos.FirstOrDefault(c => data.CustomerInfoId != null && c.Id == data.CustomerInfoId).Name,
                CarName = data.PlatformCarInfo == null ? "" : data.PlatformCarInfo.PlatformCarType,
                StaffName = data.StaffInfo == null ? "" : data.StaffInfo.Name,
                CreateDate = data.CreateDate,
                ConfigStatus = data.ConfigStatus,
                CarId = data.PlatformCarInfoId,
                CustomerId = data.CustomerInfoId,
                StaffId = data.StaffInfoId,
                PlatformConfigGroupId = data.HistoryPlatformConfigGorupId,
                PlatformId = data.HistoryPlatformConfigGroup == null ? 0 : (int)data.HistoryPlatformConfigGroup.HistoryPlatformSystemInerType.HistoryPlatformProductSystemId,
            };
        }


        /// <summary>
        /// Same mapping as the history converter, applied to current-table rows; the difference is
        /// that StaffId comes from the StaffInfoIdId column.
        /// </summary>
        private SYLERO.CarManager.ServiceHost.Model.PlatformCarConfigInfo ConverToPlatformCarInfoConfig(PlatformCarInfoConfig data, List<CustomerInfo> customerInfos, List<StaffInfo> staffInfos)
        {
            return new PlatformCarConfigInfo()
            {
                CarConfigName = data.CarConfigName,
                Id = data.Id,
                CustomerName = customerInfos.FirstOrDefault(c => data.CustomerInfoId != null && c.Id == data.CustomerInfoId) == null ? "" : customerInfos.FirstOrDefault(c => data.CustomerInfoId != null && c.Id == data.CustomerInfoId).Name,
                CarName = data.PlatformCarInfo == null ? "" : data.PlatformCarInfo.PlatformCarType,
                StaffName = data.StaffInfo == null ? "" : data.StaffInfo.Name,
                CreateDate = data.CreateDate,
                ConfigStatus = data.ConfigStatus,
                CarId = data.PlatformCarInfoId,
                CustomerId = data.CustomerInfoId,
                StaffId = data.StaffInfoIdId,
                PlatformConfigGroupId = data.HistoryPlatformConfigGorupId,
                PlatformId = data.HistoryPlatformConfigGroup == null ? 0 : (int)data.HistoryPlatformConfigGroup.HistoryPlatformSystemInerType.HistoryPlatformProductSystemId,
            };
        }
        #endregion
    }
}
