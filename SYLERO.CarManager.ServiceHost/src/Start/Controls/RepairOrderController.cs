/*
 * Serves Web API actions for repair orders, their handling records and their delivery records, and
 * sends each call to one IRepairOrderService. POST actions read QueryParam.Data as JSON into a
 * RepairOrderInfo, a list of them, or a ResRepairDeliveryInfo, then check QueryParam.Token before
 * calling the service. GET actions take the token and filters from the query string. Every action
 * returns a CustomResult. A failed token check gives 100000005. Each action decides for itself
 * which service result counts as failure, and any exception is logged and answered with 100000003
 * and its message.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 维修单控制器
    /// </summary>
    public class RepairOrderController : ApiController
    {
        /// <summary>
        /// One concrete service instance is created with the controller and shared by all of its
        /// actions.
        /// </summary>
        private IRepairOrderService _repairOrderService = new RepairOrderService();

        /// <summary>
        /// 添加一个新的维修单
        /// </summary>
        [HttpPost]
        public CustomResult AddRepairOrderInfo(QueryParam param)
        {
            try
            {

                // Deserializing happens before the token check. If Data holds JSON null, info is
                // null and the next info.No access throws, which the catch turns into 100000003.
                RepairOrderInfo info = JsonConvert.DeserializeObject<RepairOrderInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Adding is refused when the service already reports an order with this No. The
                // message names the number, for example an existing No "A12" gives a failure text
                // containing A12.
                if (_repairOrderService.IsHaveRepairOrderInfo(info.No))
                {
                    return CustomResult.Fail(100000003, $"已经存在编号为{info.No}的维修单");
                }
                int result = _repairOrderService.AddRepairOrderInfo(info);
                // Any result of zero or below counts as failure. A positive value is returned to
                // the client unchanged.
                if (result <= 0)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加维修单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改维修单信息
        /// </summary>
        [HttpPost]
        public CustomResult ModifyRepairOrderInfo(QueryParam param)
        {
            try
            {
                RepairOrderInfo info = JsonConvert.DeserializeObject<RepairOrderInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // The whole deserialized order goes to the service, and the service decides which
                // fields it updates.
                bool result = _repairOrderService.ModifyRepairOrderInfo(info);
                if (!result)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改维修单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 删除相应的维修单
        /// </summary>
        [HttpPost]
        public CustomResult DeleteRepairOrders(QueryParam param)
        {
            try
            {
                // Data must be a JSON array. All deserialized orders go to the service in one
                // call, and a single false result fails the request.
                List<RepairOrderInfo> infos = JsonConvert.DeserializeObject<List<RepairOrderInfo>>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                bool result = _repairOrderService.DeleteRepairOrder(infos);
                if (!result)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除维修单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 改变维修单状态信息
        /// </summary>
        [HttpPost]
        public CustomResult ChangeStatus(QueryParam param)
        {
            try
            {
                RepairOrderInfo info = JsonConvert.DeserializeObject<RepairOrderInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // The full order object goes to the service, which decides which of its fields
                // drive the status change. The log text in the catch below is the one the delete
                // action uses.
                bool result = _repairOrderService.ChangeStatus(info);
                if (!result)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除维修单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 用出厂信息中的参数更新车辆的配置
        /// </summary>
        [HttpPost]
        public CustomResult ModifyPlatformConfigByRepairOrderInfo(QueryParam param)
        {
            try
            {

                RepairOrderInfo info = JsonConvert.DeserializeObject<RepairOrderInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // The service receives the order and reports only success or failure; no other
                // data is returned to the caller.
                bool result = _repairOrderService.ModifyPlatformConfigByRepairOrderInfo(info);
                if (!result)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "用维修设备更新车辆配置时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据关键字查询维修单，分页
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairOrderInfoByPage(int pageIndex, int pageSize, int staffId, string keyWord, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int totalCount = 0;
                // RepairStatus.None and -1 are fixed here for the two remaining filters, so
                // callers of this endpoint can only filter by staffId and keyWord. The page is
                // built from the service's sequence and total as in the other paged actions.
                IEnumerable<RepairOrderInfo> infos = _repairOrderService.GetRepairOrderInfoByPage(pageIndex, pageSize, staffId, keyWord, Model.Enum.RepairStatus.None, -1, out totalCount);
                if (infos == null)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(pageIndex, infos.Count(), totalCount, infos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询维修单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据设备任务Id查询创建的维修单列表,分页
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairOrderInfoByDispatchId(int pageIndex, int pageSize, int dispatchId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int totalCount = 0;
                // Only dispatchId narrows the query. A null sequence is a failure, and an empty
                // one is a successful page with zero items.
                IEnumerable<RepairOrderInfo> infos = _repairOrderService.GetRepairOrderInfoByDispatchId(pageIndex, pageSize, dispatchId, out totalCount);
                if (infos == null)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(pageIndex, infos.Count(), totalCount, infos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据问题分页查询维修单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// Takes filters as a RepairOrderInfo in Data, with paging fields carried directly on
        /// QueryParam, and uses the service overload that accepts the whole filter object.
        /// </summary>
        [HttpPost]
        public CustomResult QueryRepairOrderInfoByPage(QueryParam param)
        {

            try
            {
                RepairOrderInfo info = JsonConvert.DeserializeObject<RepairOrderInfo>(param.Data.ToString());
                // Page number and size come from QueryParam itself, not from the JSON in Data.
                int pageIndex = param.pageIndex;
                int pageSize = param.pageSize;
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int totalCount = 0;
                IEnumerable<RepairOrderInfo> infos = _repairOrderService.GetRepairOrderInfoByPage(pageIndex, pageSize, info, out totalCount);
                if (infos == null)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(pageIndex, infos.Count(), totalCount, infos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页精确查询维修单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据维修单Id查询维修单
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairOrderInfoById(int id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // A null order is answered with 100000003 and no message, the same code used for
                // other service failures and exceptions.
                RepairOrderInfo info = _repairOrderService.GetRepairOrderInfoById(id);
                if (info == null)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(info);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id查询维修单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据维修单Id查询维修单处理记录
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairOrderDealRecodeInfos(int repairOrderId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Only null is a failure here. An empty sequence is returned as a success with an
                // empty list, unlike the delivery lookup further down.
                IEnumerable<RepairOrderDealRecodeInfo> infos = _repairOrderService.GetRepairOrderDealRecodeInfos(repairOrderId);
                if (infos == null)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(infos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据维修单Id获取处理信息记录时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 获取最大的维修单Id
        /// </summary>
        [HttpGet]
        public CustomResult OrderMaxId(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // The service value is returned as it is, with no check that marks any value as
                // failure.
                return CustomResult.Success(_repairOrderService.OrderMaxId());
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取最大维修单Id时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        //--******************维修交货**********************--//

        /// <summary>
        /// 添加维修单交货信息
        /// </summary>
        [HttpPost]
        public CustomResult AddRepairDeliveryInfo(QueryParam param)
        {
            try
            {
                // The same deserialize-then-check order is used by all three delivery write
                // actions.
                ResRepairDeliveryInfo info = JsonConvert.DeserializeObject<ResRepairDeliveryInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Only -1 is treated as failure. 0 or other negative values are returned as
                // success, unlike AddRepairOrderInfo, which rejects anything at or below zero.
                int result = _repairOrderService.AddRepairDeliveryInfo(info);
                if (result == -1)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加维修单交货信息失败", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改维修单交货信息
        /// </summary>
        [HttpPost]
        public CustomResult ModifyRepairDeliveryInfo(QueryParam param)
        {
            try
            {
                ResRepairDeliveryInfo info = JsonConvert.DeserializeObject<ResRepairDeliveryInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // The service's bool decides the outcome, and true is echoed back as the payload.
                bool result = _repairOrderService.ModifyRepairDeliveryInfo(info);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改维修单交货信息失败", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 删除维修单交货信息
        /// </summary>
        [HttpPost]
        public CustomResult DeleteRepairDeliveryInfo(QueryParam param)
        {
            try
            {
                ResRepairDeliveryInfo info = JsonConvert.DeserializeObject<ResRepairDeliveryInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // The whole delivery object goes to the service, and the service decides which of
                // its fields identify the record to delete.
                bool result = _repairOrderService.DeleteRepairDeliveryInfo(info);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除维修单交货信息失败", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据维修Id获取维修单交货记录
        /// </summary>
        [HttpGet]
        public CustomResult GetResRepairDeliveryInfoByRepairId(int repairId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // No null check is made before Count(). A null sequence makes LINQ throw
                // ArgumentNullException, which the catch reports with 100000003 and the exception
                // message.
                IEnumerable<ResRepairDeliveryInfo> infos = _repairOrderService.GetRepairDeliveryInfoByRepairId(repairId);
                // An empty result counts as a failure here. For example, a repairId with no
                // delivery records returns 100000003, not an empty list.
                if (infos.Count() == 0)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(infos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据维修Id获取维修交货记录", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        [HttpGet]
        public CustomResult GetResProductionSystemRecodeByProductionSystemRecordNo(string recordNo, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Whatever the service returns, including null, is wrapped as a success. Only a
                // failed token check or an exception produces a failure.
                return CustomResult.Success(_repairOrderService.GetResProductionSystemRecodeByProductionSystemRecordNo(recordNo));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据出厂编号获取产品信息异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        [HttpGet]
        public CustomResult CheckedproductionRecordNo(string recordNo, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // The service's answer for recordNo is passed back as the success payload without
                // interpretation. Only a failed token check or an exception produces a failure.
                return CustomResult.Success(_repairOrderService.CheckedproductionRecordNo(recordNo));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "判断序列号的产品是否存在时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
    }
}
