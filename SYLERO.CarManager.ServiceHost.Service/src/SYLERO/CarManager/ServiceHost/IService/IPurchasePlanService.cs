/*
 * Declares purchase plan operations at two levels: PurchasePlanInfo plans and their
 * PurchasePlanDeviceInfo devices. It also manages PurchasePlanDeviceStatu values with add, delete,
 * modify and key query. Paged reads pair a key or a model filter with loginId and report their
 * count through out totle. MultiQuery instead filters by keyword, staffId and a DateTime range.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IPurchasePlanService
    {
        PurchasePlanInfo AddPurchasePlanInfo(PurchasePlanInfo model);
        bool ChangePurchasePlanInfoStatus(PurchasePlanInfo model);
        /// <summary>
        /// Callers that omit isAdmin pass false. When the call goes through this interface, this
        /// default applies, not any default that an implementing class declares.
        /// </summary>
        bool DeletePurchasePlanInfos(List<PurchasePlanInfo> models, bool isAdmin = false);
        IEnumerable<PurchasePlanInfo> GetPurchasePlanInfosByPage(int pageIndex, int pageSize, string key, int loginId, out int totle);
        IEnumerable<PurchasePlanInfo> GetPurchasePlanInfosByPage(int pageIndex, int pageSize, PurchasePlanInfo model, int loginId, out int totle);
        string GetPurchaseMaxNoOfToday();
        IEnumerable<PurchasePlanDeviceInfo> GetPurchasePlanDeviceInfos(int pageIndex, int pageSize, string key, int loginId, out int totle);
        IEnumerable<PurchasePlanDeviceInfo> GetPurchasePlanDeviceInfos(int pageIndex, int pageSize, PurchasePlanDeviceInfo model, int loginId, out int totle);
        PurchasePlanInfo GetPurchasePlanInfosbyPlanId(int id);
        bool IsHavePurchasePlanInfoOfNo(string no);
        bool ModifyPurchasePlanInfo(PurchasePlanInfo model);
        bool ModifyPurchasePlanDeviceInfo(PurchasePlanDeviceInfo model);
        bool ChangePurchasePlanDeviceStatus(PurchasePlanDeviceInfo model);
        int AddPurchasePlanDeviceStatu(Entity.PurchasePlanDeviceStatu arg);
        int DeletePurchasePlanDeviceStatu(Entity.PurchasePlanDeviceStatu arg);
        bool ModifyPurchasePlanDeviceStatu(Entity.PurchasePlanDeviceStatu arg);
        IEnumerable<PurchasePlanDeviceStatu> QueryPurchasePlanDeviceStatu(string key);
        IEnumerable<PurchasePlanDeviceInfo> MultiQuery(string keyword, int staffId, DateTime minDt, DateTime maxDt);
    }
}
