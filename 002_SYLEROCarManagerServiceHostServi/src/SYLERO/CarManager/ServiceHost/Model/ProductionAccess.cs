using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Model
{
    public partial class ProductionAccess
    {
        public static void AddProductionDevice(ProductionDevice model, object CurrentUserModel, object id)
        {
            throw new NotImplementedException();
        }
        public static bool UpdateProductionDevice(ProductionDevice model)
        {
            throw new NotImplementedException();
        }
        public static bool StateDeviceIsAble(int id, bool state)
        {
            throw new NotImplementedException();
        }
        public static bool DeleteProductionDevice(int id)
        {
            throw new NotImplementedException();
        }
        public static void AddProductionSoftWare(ProductionSoftWare model, object id)
        {
            throw new NotImplementedException();
        }
        public static bool UpdateProductionSoftWare(ProductionSoftWare model)
        {
            throw new NotImplementedException();
        }
        public static bool DeleteProductionSoftWare(int id)
        {
            throw new NotImplementedException();
        }
        public static void AddProductionDocment(ProductionDocment model, object id)
        {
            throw new NotImplementedException();
        }
        public static bool UpdateDocment(ProductionDocment model)
        {
            throw new NotImplementedException();
        }
        public static bool DeleteDocment(int id)
        {
            throw new NotImplementedException();
        }
        public static List<ProductionDocment> GetDocments()
        {
            throw new NotImplementedException();
        }
        public static List<ProductionDevice> GetDevices()
        {
            throw new NotImplementedException();
        }
        public static List<ProductionSoftWare> GetSoftWares()
        {
            throw new NotImplementedException();
        }
        public static ProductionSoftWare GetSoftWareByID(int id)
        {
            throw new NotImplementedException();
        }
        public static ProductionDevice GetDeviceById(int id)
        {
            throw new NotImplementedException();
        }
        public static ProductionDocment GetDocmentById(int id)
        {
            throw new NotImplementedException();
        }
        public static void AddProductionTask(ProductionTask model, object id)
        {
            throw new NotImplementedException();
        }
        public static bool UpdateTask(ProductionTask model)
        {
            throw new NotImplementedException();
        }
        public static bool DeleteTask(int id)
        {
            throw new NotImplementedException();
        }
        public static List<ProductionTask> GetTasks()
        {
            throw new NotImplementedException();
        }
        public static ProductionTask GetTaskById(int id)
        {
            throw new NotImplementedException();
        }
        public static List<ProductSystemInerType> GetProductSystemInerTypesByParentId(int id)
        {
            throw new NotImplementedException();
        }
        public static ProductionSystemRecode ProductionSystemRecodeById(int id)
        {
            throw new NotImplementedException();
        }
        public static List<ProductionSystemRecode> ProductionSystemRecodeBySystemId(int id)
        {
            throw new NotImplementedException();
        }
        public static bool SaveProductionSystemRecord(ProductionSystemRecode record)
        {
            throw new NotImplementedException();
        }
        public static ProductSystemInerType EditInerType(ProductSystemInerType inertype)
        {
            throw new NotImplementedException();
        }
        public static void DeleteInerType(int typeId)
        {
            throw new NotImplementedException();
        }
        public static DocmentOutPutSettingInfo GetdocOutPut(int docId, int systemid)
        {
            throw new NotImplementedException();
        }
        public static bool UpdateDocOutPutSetting(DocmentOutPutSettingInfo data)
        {
            throw new NotImplementedException();
        }
        public static PageListClientFileOperationHistory ClientFileOperationHistoryPagingList(ClientFileOperationHistoryFilter filter)
        {
            throw new NotImplementedException();
        }
        public static PageListProductionSystemSimpleInfo ProductSystemUpdatePagingList(TreeItemFilter filter, string key, object sy, string stage, int? deviceId)
        {
            throw new NotImplementedException();
        }
    }
}
