/*
 * Declares the WCF service contract for stock handling: in-storage and out-storage records, stock
 * entries, storage positions, out-storage renewals, in-storage files and acceptance materials.
 * Each member marked OperationContract becomes a remote operation, and out parameters such as
 * totle or total travel back to the client in the reply together with the return value.
 * StockService implements the contract; its out-storage lookups build OutStorageInfo objects from
 * database entities.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace SYLERO.CarManager.ServiceHost.IService
{
    /// <summary>
    /// Namespace sets the XML namespace carried by the contract's messages and metadata, so clients
    /// built from that metadata depend on this exact string and must be regenerated if it changes.
    /// </summary>
    [ServiceContract(Namespace = "SYLERO.CarManager.ServiceHost.IService")]
    public interface IStockService
    {
        /// <summary>
        /// Implemented as every out-storage record whose DeliverManagerId equals the argument, each
        /// converted to OutStorageInfo; an id with no records gives an empty sequence.
        /// </summary>
        [OperationContract]
        IEnumerable<OutStorageInfo> GetOutStorageInfosbyDeliverManagerId(int deliverManagerId);


        /// <summary>
        /// Implemented as the first record whose No equals the argument exactly; the argument is
        /// not trimmed or stripped of any prefix before the comparison.
        /// </summary>
        [OperationContract]
        OutStorageInfo GetOutStorageByNo(string no);

        /// <summary>
        /// Implemented as the highest out-storage number among records created within today's
        /// window, with "DB" removed, or null when none was created today.
        /// </summary>
        [OperationContract]
        String GetOutStragesOfTadys();

        /// <summary>
        /// 获取仓库信息分页
        /// </summary>
        [OperationContract]
        IEnumerable<OutStorageInfo> GetOutStoragesByPage(StorageQueryParam param, int type, out int totle);

    

        [OperationContract]
        IEnumerable<InStorageInfo> StorGetInStoragesByPage(StorageQueryParam param, out int totle);
        [OperationContract]
        int AddDeviceStockExtend(ResDeviceStockExtend model);
        [OperationContract]
        int ModifyDeviceStockExtend(ResDeviceStockExtend model);
        [OperationContract]
        IEnumerable<ResDeviceStockExtend> GetResDeviceStockExtendByInMaterialInfoId(int inMaterialInfoId);
        [OperationContract]
        InStorageInfo GetInStorageById(int id);
        [OperationContract]
        InStorageInfo GetInStorageByNo(string no);
        [OperationContract]
        bool SetStaffId();
        [OperationContract]
        List<InStorageInfo> GetInStorageInfosByRepairId(int repairId);
        [OperationContract]
        StockInfo GetStorageById(int id);
        [OperationContract]
        StockInfo GetStorageByDevieId(int deviceId);
        /// <summary>
        /// Unlike the StorageQueryParam overload, this one takes the page, the date range, the
        /// StorDateQuerType and a staff id as separate arguments; both report their count through
        /// totle.
        /// </summary>
        [OperationContract]
        IEnumerable<OutStorageInfo> GetOutStoragesByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, StorDateQuerType type, int staffId, out int totle);
        [OperationContract]
        IEnumerable<OutStorageInfo> GetBorrowOrderInfos(int pageIndex, int pageSize, string key, int RetrunStatus, int staffId, out int totle);
        [OperationContract]
        IEnumerable<string> GetProjectTaskNos();
        /// <summary>
        /// Same shape as the out-storage page query, a StorageQueryParam plus an int type with the
        /// count in totle, but over in-storage records.
        /// </summary>
        [OperationContract]
        IEnumerable<InStorageInfo> GetInStoragesByPage(StorageQueryParam param, int type, out int totle);
        [OperationContract]
        string GetInStoragesOfTadys();
        [OperationContract]
        IEnumerable<InStorageInfo> GetInStoragesByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, StorDateQuerType type, int staffId, out int totle);
        [OperationContract]
        bool CheckedStock();
        [OperationContract]
        string AddOutStorageRenewInfo(DeviceOutStorageRenewInfo renewInfo);
        [OperationContract]
        bool ChangeOutStorageRenewInfoStatus(DeviceOutStorageRenewInfo renewInfo);
        [OperationContract]
        IEnumerable<DeviceOutStorageRenewInfo> GetOutStorageRenewInfosByOutStorageId(int outStorageId);
        [OperationContract]
        DeviceOutStorageRenewInfo GetApproveOutStorageRenewInfoByOutStorageId(int outStorageId);
        [OperationContract]
        DeviceOutStorageRenewInfo GetSubmitOutStorageRenewInfo(int outStorageId);
        [OperationContract]
        bool ChangedInStoragStatus(InStorageInfo model);
        [OperationContract]
        bool ChangedOutStoragStatus(InStorageInfo model);
        [OperationContract]
        bool HaveRelationInStorage(int outStorageId);
        [OperationContract]
        IEnumerable<StockInfo> GetStoragesByPage(int pageIndex, int pageSize, StockInfo model, out int totle);
        /// <summary>
        /// Two overloads share this name: one takes a StockInfo as its criteria, the other a device
        /// type id and a key string.
        /// </summary>
        [OperationContract]
        IEnumerable<StockInfo> GetStoragesByPage(int pageIndex, int pageSize, int deviceTypeId, string key, out int totle);
        [OperationContract]
        int AddInStorageInfo(InStorageInfo model);
        [OperationContract]
        int AddOutStorageInfo(OutStorageInfo model);
        [OperationContract]
        int ChangeInStorageStatue(InStorageInfo instorage);
        [OperationContract]
        IEnumerable<object> GetErroeStock();
        [OperationContract]
        bool CorrectErroeStock();
        [OperationContract]
        bool SetDeviceID();
        [OperationContract]
        IEnumerable<StockInfo> GetAllStockHaveNums();
        [OperationContract]
        int AddPostionOfStockInfo(PositionOfDeviceStoreInfo model);
        [OperationContract]
        bool ModifyPostionOfStockInfo(PositionOfDeviceStoreInfo model);
        [OperationContract]
        bool DeletePostionOfStockInfo(PositionOfDeviceStoreInfo model);
        [OperationContract]
        PositionOfDeviceStoreInfo GetPositionOfDeviceStoreInfo(int id);
        [OperationContract]
        IEnumerable<InStorageFile> GetInStorageFilesByInstorageId(int instorageId);
        [OperationContract]
        int AddInStorageFile(InStorageFile model);
        [OperationContract]
        bool DeleteInStorageFile(InStorageFile model);
        [OperationContract]
        bool ChangeIsInput(InStorageInfo instorage);
        [OperationContract]
        IEnumerable<InStorageInfo> GetInStorageInfoByProductionId(int productionId);
        [OperationContract]
        int ChangeOutStorageStatue(OutStorageInfo model);
        [OperationContract]
        bool ChangeOutIsInput(OutStorageInfo outstorage);
        [OperationContract]
        bool DeleteInStorage(List<InStorageInfo> inStors);
        [OperationContract]
        bool DeleteOutStorage(List<OutStorageInfo> models);
        /// <summary>
        /// Combines a StorageQueryParam with a StatueType start status and a filters string, and
        /// reports its count through totle.
        /// </summary>
        [OperationContract]
        IEnumerable<OutStorageInfo> QueryAllOutStarageByStatus(StorageQueryParam param, StatueType startStatus, string filters, out int totle);
        /// <summary>
        /// This operation and the next two name Model.InStorageInfo with its namespace and return
        /// their count through an out parameter named total rather than totle.
        /// </summary>
        [OperationContract]
        IEnumerable<Model.InStorageInfo> GetReturnOrderInfos(int pageIndex, int pageSize, string key, int borrowOrderId, int loginStaffId, out int total);
        [OperationContract]
        IEnumerable<Model.InStorageInfo> GetReturnOrderInfosByDeviceId(int pageIndex, int pageSize, int deviceId, int loginStaffId, out int total);
        [OperationContract]
        IEnumerable<Model.InStorageInfo> GetInstorageInfosByKeys(int pageIndex, int pageSize, string keywords, out int total);
        [OperationContract]
        Model.OutStorageInfo GetOutStorageById(int id);
        [OperationContract]
        IEnumerable<PositionOfDeviceStoreInfo> GetPositionOfDeviceStoreInfosByDeviceId(int deviceId);
        [OperationContract]
        bool IsHaveInStorage(string no);
        [OperationContract]
        bool IsHaveOutStorage(string no);
        [OperationContract]
        bool ModyfyInStorage(InStorageInfo model);
        [OperationContract]
        bool ModyfyOutStorage(OutStorageInfo model);
        [OperationContract]
        bool IsHaveOutStorageOfContract(string no);
        [OperationContract]
        bool EditStockInfo(StockInfo model);
        [OperationContract]
        bool DeleteStockById(int id);
        /// <summary>
        /// searchConditions is a List&lt;object&gt;, so the runtime type of each element has to be
        /// one the contract's serializer can handle.
        /// </summary>
        [OperationContract]
        IEnumerable<Material> GetAcceptancePlanDeviceInfosPages(List<object> searchConditions, int pageIndex, int pageSize, out int total);
        [OperationContract]
        Material GetAcceptanceEntityById(int acceptanceDeviceId);
    }
}
