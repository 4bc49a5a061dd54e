/*
 * Two private StockService mappers that build a new object from a model, copying only the listed
 * fields, so any property not listed keeps its default value.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class StockService : IStockService
    {
        /// <summary>
        /// 转换入库明细库存
        /// </summary>
        private DeviceInDetailStock ConverToDeviceInDetailStock(Material model)
        {
            // The model's DeviceInDetailStockId is stored in DeviceInStorageId; the new object's
            // own Id is not copied.
            return new DeviceInDetailStock()
            {
                DeviceInStorageId = model.DeviceInDetailStockId,
                DeviceInStockId = model.DeviceInStockId,
                DeviceId = model.DeviceId,
                Num = model.Num,
                Price = model.Price,
                Describe = model.Describe,
            };
        }

        /// <summary>
        /// 转换库存变动记录
        /// </summary>
        private DeviceInStockInfo ConverToDeviceInStockInfo(DeviceInStockInfo model)
        {
            // Returns a fresh instance of the same type that holds only these four values.
            return new DeviceInStockInfo()
            {
                DeviceInDetailStockId = model.DeviceInDetailStockId,
                DeviceInStockId = model.DeviceInStockId,
                Num = model.Num,
                Type = model.Type,
            };
        }
    }
}
