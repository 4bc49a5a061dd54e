/*
 * Declares certificate operations on CertificateInfo. Single items are added and modified, and
 * lists are deleted. A list of ResProductionSystemRecode can be linked to one CertificateId. Items
 * are read by id, by reordId, or a page at a time with an out count.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface ICertificateInfoService
    {
        int AddCertificateInfo(CertificateInfo model);
        bool AddRecodAndCertificate(List<ResProductionSystemRecode> recods, int CertificateId);
        IEnumerable<CertificateInfo> GetCertificateInfos(int reordId);
        bool ModifyCertificateInfo(CertificateInfo model);
        bool DeleteCertificateInfo(List<CertificateInfo> models);
        IEnumerable<CertificateInfo> GetcertificateInfosByPage(int pageIndex, int pageSize, int systemId, out int totle);
        CertificateInfo GetCertificateInfoById(int id);
    }
}
