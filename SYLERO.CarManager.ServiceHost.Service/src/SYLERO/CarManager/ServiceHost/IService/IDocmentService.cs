/*
 * Declares DocmentInfo and DocmentType operations: add, modify, list delete and full listing.
 * DocmentInfo also has lookup by id, two paging overloads, AllDocmentInfo paging over a date
 * range, and history paging by document id.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IDocmentService
    {
        bool AddDocmentInfo(DocmentInfo model);
        bool DeleteDocmentInfos(List<DocmentInfo> models);
        IEnumerable<DocmentInfo> GetAllDocmentInfos();
        IEnumerable<DocmentInfo> GetDocmentInfosByPage(int pageIndex, int pageSize, DocmentInfo model, out int totle);
        /// <summary>
        /// This overload and the one above differ only in the type of the third argument. A bare
        /// null there is ambiguous and must be cast to string or DocmentInfo.
        /// </summary>
        IEnumerable<DocmentInfo> GetDocmentInfosByPage(int pageIndex, int pageSize, string key, out int totle);
        DocmentInfo GetDocmentInfosById(int id);
        bool ModifyDocmentInfo(DocmentInfo model);
        int AddDocmentType(DocmentType model);
        bool ModifyDocmentType(DocmentType model);
        bool DeleteDocmentTypes(List<DocmentType> models);
        IEnumerable<DocmentType> GetAllDocmentTypes();
        /// <summary>
        /// totle is ref, not out, so the caller must assign it before calling.
        /// </summary>
        IEnumerable<AllDocmentInfo> GetAllDocmentsByPage(int pageIndex, int pageSize, AllDocmentInfo model, DateTime startDate, DateTime endDate, ref int totle);
        IEnumerable<ResDocmentInfo> GetHistoryDocmentsByDocId(int pageIndex, int pageSize, int id, out int totle);
    }
}
