using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using Material = SYLERO.CarManager.ServiceHost.Model.Material;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 已验收物资：质检时写入了合格数量的入库物资
    /// </summary>
    public partial class StockService : IStockService
    {
        /// <summary>
        /// 分页查询所有已验收物资及其入库明细，每个查询条件须出现在入库单号、物资编号、名称或型号中
        /// </summary>
        public IEnumerable<Material> GetAcceptancePlanDeviceInfosPages(List<object> searchConditions, int pageIndex, int pageSize, out int total)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var query = from m in db.InMaterialInfoes
                                join s in db.DeviceInStorages on m.InStorageId equals (int?)s.Id
                                where m.QualifiedNum != null
                                select new { m, s };
                    if (searchConditions != null)
                    {
                        foreach (var condition in searchConditions)
                        {
                            string key = condition == null ? "" : condition.ToString();
                            if (!string.IsNullOrEmpty(key))
                            {
                                query = query.Where(q => q.s.No.Contains(key) || q.m.DeviceNo.Contains(key) || q.m.DeviceName.Contains(key) || q.m.ModelName.Contains(key));
                            }
                        }
                    }
                    total = query.Count();
                    var page = query.OrderByDescending(q => q.m.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList();
                    return ConverToAcceptanceMaterials(db, page.Select(q => q.s).Distinct().ToList(), page.Select(q => q.m.Id).ToList());
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据入库物资Id获取已验收物资及其入库明细，未验收或不存在时为null
        /// </summary>
        public Material GetAcceptanceEntityById(int acceptanceDeviceId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var material = db.InMaterialInfoes.FirstOrDefault(m => m.Id == acceptanceDeviceId && m.QualifiedNum != null);
                    if (material == null)
                    {
                        return null;
                    }
                    var inStorages = db.DeviceInStorages.Where(s => s.Id == material.InStorageId).ToList();
                    return ConverToAcceptanceMaterials(db, inStorages, new List<int> { acceptanceDeviceId }).FirstOrDefault();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 按入库单转换后取出指定Id的物资，顺序同materialIds
        /// </summary>
        private List<Material> ConverToAcceptanceMaterials(SYLEROCarManagerEntities db, List<DeviceInStorage> inStorages, List<int> materialIds)
        {
            var staffs = db.StaffInfoes.ToList();
            var users = db.UserInfoes.ToList();
            var types = db.DeviceTypes.ToList();
            var positions = db.PositionOfInMaterialInfoes.ToList();
            var devices = db.DeviceInfoes.ToList();
            var productions = db.ProductionInfoes.ToList();
            var materials = inStorages.SelectMany(s => ConverToInStorageInfo(s, staffs, users, types, positions, devices, productions).Materials).ToList();
            return materialIds.Select(id => materials.First(m => m.Id == id)).ToList();
        }
    }
}
