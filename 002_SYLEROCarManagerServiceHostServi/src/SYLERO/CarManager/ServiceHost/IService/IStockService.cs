using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace SYLERO.CarManager.ServiceHost.IService
{
    /// <summary>
    /// WCF contract namespace; clients generated against it must keep the same value.
    /// </summary>
    [ServiceContract(Namespace = "SYLERO.CarManager.ServiceHost.IService")]
    public interface IStockService
    {
        /// <summary>
        /// Returns every outbound record whose DeliverManagerId matches; an unknown id yields an
        /// empty list.
        /// </summary>
        [OperationContract]
        IEnumerable<OutStorageInfo> GetOutStorageInfosbyDeliverManagerId(int deliverManagerId);


        /// <summary>
        /// Looks up by exact record number; the first match is taken if several share it.
        /// </summary>
        [OperationContract]
        OutStorageInfo GetOutStorageByNo(string no);

        [OperationContract]
        String GetOutStragesOfTadys();

        /// <summary>
        /// 获取仓库信息分页
        /// </summary>
        [OperationContract]
        IEnumerable<OutStorageInfo> GetOutStoragesByPage(StorageQueryParam param, int type, out int totle);

    }
}
