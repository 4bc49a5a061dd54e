/*
 * Declares two groups of delivery operations. One covers ResDeliverInfo items linked to production
 * system records, with DeliverFileInfo attachments read by productionId. The other covers
 * DeliverManagerInfo entries with add, modify, status change, list delete, lookup and two paging
 * overloads. Every paging method here reports its count through an out int.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IDeliverService
    {
        int AddDeliverInfo(ResDeliverInfo model);
        bool AddDeviceAndDeliverInfo(List<ResProductionSystemRecode> recods, int DeliverId);
        IEnumerable<ResDeliverInfo> GetResDeliverInfos(int reordId);
        bool ModifyDeliverInfo(ResDeliverInfo model);
        bool DeleteDeliverInfos(List<ResDeliverInfo> models);
        IEnumerable<ResDeliverInfo> GetDeliverInfosByPage(int pageIndex, int pageSize, int systemId, out int totle);
        /// <summary>
        /// Returns a ResDeliverInfo, not a CertificateInfo, so it reads the delivery items declared
        /// above.
        /// </summary>
        ResDeliverInfo GetCertificateInfoById(int id);
        bool SureDeliverInfo(int productionsystemId);
        bool AddResaveDeliverFiles(List<DeliverFileInfo> models);
        IEnumerable<DeliverFileInfo> GetRecveDeliverFileInfoBy(int productionId);
        int AddDeliverManagerInfo(DeliverManagerInfo model);
        bool ModifyDeliverManagerInfo(DeliverManagerInfo model);
        bool DeleteDeliverManagerInfo(List<DeliverManagerInfo> models);
        bool ChangeStatueDeliverManagerInfo(DeliverManagerInfo model);
        IEnumerable<DeliverManagerInfo> GetDeliverManagerInfosByPage(int pageIndex, int pageSize, int loginStaffId, string keyword, DateTime start, DateTime end, out int totle);
        /// <summary>
        /// The two overloads differ in shape, which picks the overload. This one takes a
        /// DeliverManagerInfo filter and puts loginStaffId before the page numbers. The other takes
        /// keyword and a start and end DateTime after them.
        /// </summary>
        IEnumerable<DeliverManagerInfo> GetDeliverManagerInfosByPage(DeliverManagerInfo model, int loginStaffId, int pageIndex, int pageSize, out int totle);
        DeliverManagerInfo GetDeliverManagerInfoById(int id);
        string GetDeliverManagerInfoOfTadys();
    }
}
