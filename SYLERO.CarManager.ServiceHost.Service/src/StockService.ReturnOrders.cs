/*
 * Reads device in-storage records that can be returned, or that match search terms, and converts
 * each into Model.InStorageInfo; it also loads one out-storage record by id. Each list method
 * opens its own SYLEROCarManagerEntities context and builds a filtered query. It sets total from
 * the count before paging, then pages with a 1-based pageIndex. The staff, user, device type,
 * position, device and production tables are read fully into memory and passed with each record to
 * ConverToInStorageInfo or ConverToOutStorageInfo. Results are built inside the using block
 * because the queries run only when enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : SYLERO.CarManager.ServiceHost.IService.IStockService
    {
        /// <summary>
        /// 根据ID获取可以归还的出库单实体
        /// </summary>
        /// <param name="loginStaffId">登录人</param>
        public IEnumerable<Model.InStorageInfo> GetReturnOrderInfos(int pageIndex, int pageSize,string key, int borrowOrderId, int loginStaffId, out int total)
        {
            try
            {
                List<Model.InStorageInfo> lists = new List<Model.InStorageInfo>();
                using (Entity.SYLEROCarManagerEntities db = new Entity.SYLEROCarManagerEntities())
                {
                    // By default only records with Type 1 are returned.
                    var storageEntity = db.DeviceInStorages.Where(s => s.Type == 1);
                    if(borrowOrderId>0){
                        // A positive borrowOrderId replaces the Type 1 filter instead of adding to
                        // it, so every record linked to that out-storage order is kept, whatever
                        // its Type.
                        storageEntity = db.DeviceInStorages.Where(s => s.DeviceOutStorageId == borrowOrderId);
                    }

                    //关联当前登录人的工号判断。
                    var staff = Common.Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == loginStaffId);
                    // The user account is matched through the session staff entry, so the login id
                    // must exist in Common.Session.Instance.AllStaffOInfos.
                    var user = db.UserInfoes.FirstOrDefault(u => u.StaffId == staff.Id);
                    // With no user account, the caller gets null rather than an empty list, and
                    // total is 0.
                    if (user==null){
                        total=0;
                        return null;
                    }
                    // A staff member is limited to their own applications unless Position is 7 or
                    // 1 or the user's Right is 1.
                    if (staff.Position != 7 && staff.Position != 1 && user.Right != 1)
                    {
                        storageEntity = storageEntity.Where(os => os.ApplicatUserId == staff.Id);
                    }
                    else
                    {
                        // These privileged users see every record with Statue above 0, plus their
                        // own records with Statue 0.
                        storageEntity = storageEntity.Where(x => x.Statue > 0 || ((x.Statue == 0 || x.Statue == 5) && x.ApplicatUserId == staff.Id));
                    }


                    if (!string.IsNullOrEmpty(key))
                    {
                        // The key matches any part of the record No, not only its start.
                        storageEntity = storageEntity.Where(x => x.No.Contains(key));
                    }

                    //分页相关
                    total = storageEntity.Count();
                    // The order is by applicant number, then newest application first. For
                    // example, pageIndex 3 with pageSize 20 skips 40 rows and takes 20.
                    storageEntity = storageEntity.OrderBy(i => i.ApplicatUserNo).ThenByDescending(i => i.ApplicatDate).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    // Whole tables are read once into memory so the conversion can look up related
                    // rows without a query per field.
                    var allStaff = db.StaffInfoes.ToList();
                    var allUsers = db.UserInfoes.ToList();
                    var allType = db.DeviceTypes.ToList();
                    var allPosition = db.PositionOfInMaterialInfoes.ToList();
                    var allDevice = db.DeviceInfoes.ToList();

                    foreach (var orderEntity in storageEntity)
                    {
                        // The production table is read again with ToList on every pass of this
                        // loop.
                        lists.Add(ConverToInStorageInfo(orderEntity, allStaff, allUsers, allType, allPosition, allDevice, db.ProductionInfoes.ToList()));
                    }
                }
                return lists;
            }
            catch
            {
                // Rethrows the original exception unchanged, so callers see the same error and
                // stack trace.
                throw;
            }
        }


        /// <summary>
        /// 根据设备获取可以归还的单子。
        /// </summary>
        public IEnumerable<Model.InStorageInfo> GetReturnOrderInfosByDeviceId(int pageIndex, int pageSize, int deviceId, int loginStaffId, out int total)
        {
            try
            {
                List<Model.InStorageInfo> lists = new List<Model.InStorageInfo>();
                using (Entity.SYLEROCarManagerEntities db = new Entity.SYLEROCarManagerEntities())
                {
                    var storageEntity = db.DeviceInStorages.Where(s => s.Type == 1);

                    var staff = Common.Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == loginStaffId);


                    // Selects the ids of Type 1 records that contain a line for the given device,
                    // belong to the logged-in staff member, and have Statue 4.
                    var orders = (from s in storageEntity
                                  join m in db.InMaterialInfoes on s.Id equals m.InStorageId
                                  where m.DeviceId==deviceId && s.ApplicatUserId==staff.Id && s.Statue==4
                                  select s.Id).AsQueryable();

                    // Joins back to the records so that full entities can be paged and converted.
                    var tempDb = (from s in storageEntity
                                  join o in orders on s.Id equals o
                                  select new {
                                     o=s
                                  }).AsQueryable();

                    //分页相关
                    total = tempDb.Count();
                    // Paging uses the same 1-based formula as the method above.
                    tempDb = tempDb.OrderBy(i => i.o.Statue).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    var allStaff = db.StaffInfoes.ToList();
                    var allUsers = db.UserInfoes.ToList();
                    var allType = db.DeviceTypes.ToList();
                    var allPosition = db.PositionOfInMaterialInfoes.ToList();
                    var allDevice = db.DeviceInfoes.ToList();
                    var allProductInfo = db.ProductionInfoes.ToList();

                    foreach (var orderEntity in tempDb)
                    {
                        lists.Add(ConverToInStorageInfo(orderEntity.o, allStaff, allUsers, allType, allPosition, allDevice, allProductInfo));
                    }
                }
                return lists;
            }
            catch
            {
                throw;
            }
        }


        public IEnumerable<Model.InStorageInfo> GetInstorageInfosByKeys(int pageIndex, int pageSize, string keywords, out int total)
        {
            try
            {
                List<Model.InStorageInfo> result = new List<Model.InStorageInfo>();
                using (Entity.SYLEROCarManagerEntities db = new Entity.SYLEROCarManagerEntities())
                {
                    // Only records whose Type is not 1 are searched here, the opposite of the two
                    // return-order queries.
                    var storageEntity = db.DeviceInStorages.Where(s => s.Type != 1);

                    // Each row pairs a record with one of its material lines, so total counts
                    // matching pairs, not distinct records.
                    var query = (from s in storageEntity
                                 join m in db.InMaterialInfoes on s.Id equals m.InStorageId
                                 where (s.Statue == 4)
                                 select new { s, m }).AsQueryable();

                    if (!string.IsNullOrEmpty(keywords))
                    {
                        // A keyword hit on the record No, or on any line's device name, device
                        // number or model name, keeps the pair.
                        query = query.Where(i => i.s.No.Contains(keywords) || i.m.DeviceName.Contains(keywords) || i.m.DeviceNo.Contains(keywords) || i.m.ModelName.Contains(keywords));
                    }

                    //分页相关
                    total = query.Count();
                    query = query.OrderBy(i => i.s.Statue).Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    var allStaff = db.StaffInfoes.ToList();
                    var allUsers = db.UserInfoes.ToList();
                    var allType = db.DeviceTypes.ToList();
                    var allPosition = db.PositionOfInMaterialInfoes.ToList();
                    var allDevice = db.DeviceInfoes.ToList();
                    var allProductInfo = db.ProductionInfoes.ToList();

                    foreach (var orderEntity in query)
                    {
                        // Only the record half of each pair is converted; the matched line is not
                        // passed on.
                        result.Add(ConverToInStorageInfo(orderEntity.s, allStaff,allUsers,allType,allPosition,allDevice,allProductInfo));
                    }
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        public Model.OutStorageInfo GetOutStorageById(int id)
        {
            try
            {
                using(Entity.SYLEROCarManagerEntities db=new Entity.SYLEROCarManagerEntities()){  
                    // If no row has this id, entity is null and is passed on to the conversion as
                    // is.
                    var entity=db.DeviceOutStorages.FirstOrDefault(u=>u.Id==id);

                    return  ConverToOutStorageInfo(entity, 
                        db.StaffInfoes.ToList(), 
                        db.UserInfoes.ToList(), 
                        db.CustomerInfoes.ToList(), 
                        db.DeviceTypes.ToList(), 
                        db.PositionOfOutMaterias.ToList(), 
                        db.DeviceInfoes.ToList(), 
                        db.DeviceOutStorageRenews.ToList());

                }
            }
            catch
            {
                throw;
            }
        }
    }
}
