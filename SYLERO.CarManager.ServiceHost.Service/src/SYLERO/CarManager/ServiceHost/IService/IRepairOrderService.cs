/*
 * Declares repair order operations: add, modify, status change and list delete of RepairOrderInfo,
 * lookup by id, and a number existence check. Orders can be paged by staff, key, status and pay,
 * by a model, or by dispatch id. It also covers deal recodes, ResRepairDeliveryInfo entries, and
 * finding or checking a production system record by its string number.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IRepairOrderService
    {
        int AddRepairOrderInfo(RepairOrderInfo model);
        bool ChangeStatus(RepairOrderInfo model);
        bool ModifyPlatformConfigByRepairOrderInfo(RepairOrderInfo model);
        bool DeleteRepairOrder(List<RepairOrderInfo> models);
        bool ModifyRepairOrderInfo(RepairOrderInfo model);
        bool IsHaveRepairOrderInfo(string no);
        /// <summary>
        /// status is a RepairStatus and pay a plain int, both value types, so neither can be passed
        /// as null or left out.
        /// </summary>
        IEnumerable<RepairOrderInfo> GetRepairOrderInfoByPage(int pageIndex, int pageSize, int staffId, string key, RepairStatus status, int pay, out int totle);
        IEnumerable<RepairOrderInfo> GetRepairOrderInfoByDispatchId(int pageIndex, int pageSize, int dispatchId, out int total);
        int OrderMaxId();
        IEnumerable<RepairOrderInfo> GetRepairOrderInfoByPage(int pageIndex, int pageSize, RepairOrderInfo model, out int totle);
        RepairOrderInfo GetRepairOrderInfoById(int id);
        IEnumerable<RepairOrderDealRecodeInfo> GetRepairOrderDealRecodeInfos(int repairOrderId);
        int AddRepairDeliveryInfo(ResRepairDeliveryInfo model);
        bool ModifyRepairDeliveryInfo(ResRepairDeliveryInfo model);
        bool DeleteRepairDeliveryInfo(ResRepairDeliveryInfo model);
        IEnumerable<ResRepairDeliveryInfo> GetRepairDeliveryInfoByRepairId(int repairId);
        ResProductionSystemRecode GetResProductionSystemRecodeByProductionSystemRecordNo(string recordNo);
        bool CheckedproductionRecordNo(string seraNo);
    }
}
