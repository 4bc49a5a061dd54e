/*
 * Declares the production contract over three kinds of data: Production items with their history,
 * ProductionSystemInfo entries, and ResProductionSystemRecode records. Writes come as add, modify,
 * status change and list delete. Recode records also have delete, scrap and use switches, a
 * RealDelete, and lookups by ID or history ID. Most reads are paged: they take a page index and
 * size, report a count through an out int, and filter by keyword, staff, type, status or a model
 * object.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IProductionService
    {
        bool SingeProductor(ResProductionSystemRecode model);
        bool ChangeStatus(Production model);
        IEnumerable<Production> GetHistoryProductionsOfManufactureByCharger(int pageIndex, int pageSize, int staffId, int type, out int totle);
        IEnumerable<ProductionSystemInfo> GetProductionSystemInfosOfCompleted(int pageIndex, int pageSize, string keyword, out int totle);
        IEnumerable<ProductionSystemInfo> GetProductionSystemInfosOfBeingInstall(int pageIndex, int pageSize, string keyword, out int totle);
        IEnumerable<Model.Production> GetHistoryProductionDevicesOfProductor(int pageIndex, int pageSize, int staffId, out int totle);
        IEnumerable<Production> GetProductionsByPage(int pageIndex, int pageSize, string key, ProjectStatusEnum status, int staffId, out int totle);
        /// <summary>
        /// Its first, second and fourth parameter types match the string overload above, so a bare
        /// null third argument is ambiguous and needs a cast. The BeingInstall pair behaves the
        /// same way.
        /// </summary>
        IEnumerable<ProductionSystemInfo> GetProductionSystemInfosOfCompleted(int pageIndex, int pageSize, ProductionSystemInfo model, out int totle);
        IEnumerable<ProductionSystemInfo> GetProductionSystemInfosOfBeingInstall(int pageIndex, int pageSize, ProductionSystemInfo model, out int totle);
        ProductionSystemInfo GetProductionSystemInfoById(int id);
        bool ModifyProductionSystemInfo(ProductionSystemInfo model);
        bool ChangProductionSystemInfoStatus(ProductionSystemInfo model);
        bool IsproductionSystemComplete(int systemId);
        IEnumerable<Model.Production> GetproductionsOfApproved(int pageIndex, int pageSize, string keyWord, out int totle);
        Production GetNearestHistoryProduction(int productionId);
        bool DeleteHistoryProduction(List<Model.Production> models);
        Production GetHistoryProductionById(int id);
        IEnumerable<OutMaterialInfo> GetDevicesBySystemId(int systemId);
        ProductionSystemInfo ChangeProductionsystemRecodeUsed(string no, bool isUsed);
        bool DeleteProduction(List<Production> models);
        /// <summary>
        /// This overload has a different arity from the earlier one. It takes a Production model
        /// and status with no staffId, while the other takes a key string, status and staffId.
        /// </summary>
        IEnumerable<Production> GetProductionsByPage(int pageIndex, int pageSize, Production model, ProjectStatusEnum status, out int totle);
        string GetProductionNo();
        int AddProduction(Production model);
        bool IsHaveProductionByNoAndName(string no, string name);
        bool IsHaveProductionById(int id);
        bool ModifyProduction(Production model);
        /// <summary>
        /// Returns a List, not an IEnumerable, so callers get Count and indexing directly.
        /// GetAllProductionSystemRecodes further down has an identical parameter list.
        /// </summary>
        List<ResProductionSystemRecode> GetAllStockSystemRecodes(int pageIndex, int pageSize, string serialNum, List<StatueType> statuses, List< WholeProcessState> wholeProcessStates, int TypeId, int systemId, int isdelete, out int totle);
        IEnumerable<ProductionBuffer> GetProductionSystemsByCharger(int pageIndex, int pageSize, int staffId, string keyword, int type, out int totle);
        /// <summary>
        /// Its parameters are named pageIdx, pageSz and total, not pageIndex, pageSize and totle,
        /// so named arguments must use these spellings.
        /// </summary>
        List<ResProductionSystemRecode> SimpleQueryRecode(int pageIdx, int pageSz, string keyword, int status, int showHide, out int total);
        int AddProductionSystemRecode(ResProductionSystemRecode model);
        bool ModifyProductionSystemRecode(ResProductionSystemRecode model);
        /// <summary>
        /// These three take an int flag, not a bool, so any int value compiles. Nothing in the
        /// signature limits it to 0 or 1.
        /// </summary>
        bool DeleteProductionSystemRecode(int recordId, int isDelete);
        bool ScrapProductionSystemRecode(int recordId, int isScrap);
        bool UseProductionSystemRecode(int recordId, int isUsed);
        bool ChangeProductionSystemRecodeStatus(ResProductionSystemRecode model);
        bool RealDelete(ResProductionSystemRecode model);
        ResProductionSystemRecode QuerySelfByHistoryID(int ID);
        ResProductionSystemRecode QuerySelfByID(int ID);
        IEnumerable<Production> GetProductionDevicesOfProductor(int staffId);
        /// <summary>
        /// This overload adds paging, keyword and type to the staffId-only version above. It also
        /// changes the element type from Production to ProductionBuffer.
        /// </summary>
        IEnumerable<ProductionBuffer> GetProductionDevicesOfProductor(int pageIndex, int pageSize, int staffId, string keyword, int type, out int totle);
        IEnumerable<Production> GetProductionsOfManufactureByCharger(int staffId, int type);
        Model.Production GetSelfByID(int Id);
        List<ResProductionSystemRecode> GetAllProductionSystemRecodes(int pageIndex, int pageSize, string serialNum, List<StatueType> statuses, List<WholeProcessState> wholeProcessStates, int TypeId, int systemId, int isdelete, out int totle);
        Production GetProductionById(int id);
        IEnumerable<ProductionPlatformInfo> GetProductionPlatformInfosByProductionId(int productionId);
        IEnumerable<ProductionSoftWareInfo> GetProductionSoftWareInfosByProductionId(int productionId);
        IEnumerable<ProductionSystemInfo> GetProductionSystemInfosByProductionId(int productionId);
        IEnumerable<ProductionSystemInerTypeInfo> GetProductSystemInerType(int systemId);
        IEnumerable<Production> GetProductionsByProjectId(int projectId);
        IEnumerable<Production> GetHistoryProductionsByPage(int pageIndex, int pageSize, Production model, out int totle);
        IEnumerable<Production> GetproductionsByManager(int pageIndex, int pageSize, int staffId, string keyWord, out int totle);
    }
}
