/*
 * Serves paged borrowing queries for materials over Web API, backed by an IBorrowService that each
 * controller instance creates. Every action checks the token first, then calls a service method
 * that fills a row total through a ref parameter. Most actions pack the page index, item count,
 * total and rows into CustomResult.Success. Exceptions are logged through LogHelper at error level
 * and returned as failure code 100000003 carrying the exception message, so callers get a result
 * object instead of an HTTP error.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;


namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 借库API控制器
    /// </summary>
    public class BorrowController : ApiController
    {
        /// <summary>
        /// 声明借库服务
        /// </summary>
        IBorrowService _borrowService = new BorrowService();
        /// <summary>
        /// 返回带分页的物料库存记录
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetBorrowDevicesByPage(int pageIndex, int pageSize, string keyWord, int borrowPersonId, bool isShowHistory, string token)
        {
            try
            {
                ////安全验证
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Seeded with 0 because a ref argument must be assigned; the service can overwrite
                // it with the total of matching rows across all pages.
                int rowsCount = 0;
                var devicesInfos = _borrowService.GetBorrowDevicesByPage(
                    pageIndex, pageSize, keyWord, borrowPersonId, isShowHistory, ref rowsCount);
                // A null list from the service is treated as a query failure, distinct from an
                // empty page, which still succeeds.
                if (devicesInfos == null)
                    return CustomResult.Fail(100000003);
                // The second value is the number of rows actually returned, not the requested page
                // size; e.g. if the service returns 5 devices for pageIndex 4 and sets rowsCount
                // to 35, the result is Success(4, 5, 35, devices).
                return (CustomResult.Success(pageIndex, devicesInfos.Count(), rowsCount, devicesInfos));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询借库数量时异常", ex);
                return (CustomResult.Fail(100000003, ex.Message));
            }

        }

        /// <summary>
        /// 获取当前物料相关的借料单
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetBorrowOrderInfosByDeviceId(int pageIndex, int pageSize, string keyWord, int staffId, int deviceId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int rowsCount = 0;
                // The service result goes out through the single-argument Success, so rowsCount is
                // filled but not included in the response, and a null result is passed through as
                // a success.
                return (CustomResult.Success(_borrowService.GetBorrowOrderInfosByDeviceId(
                    pageIndex, pageSize, keyWord, staffId, deviceId, 0, ref rowsCount)));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取借料单时发生异常", ex);
                return (CustomResult.Fail(100000003, ex.Message));
            }
        }
        /// <summary>
        /// 获取当前物料相关的历史借料单
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetHistoryBorrowOrderInfosByDeviceId(int pageIndex, int pageSize, string key, int staffId, int deviceId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int rowsCount = 0;
                // Calls the same service method as GetBorrowOrderInfosByDeviceId, differing in the
                // literal 2 passed before rowsCount instead of 0.
                var result = _borrowService.GetBorrowOrderInfosByDeviceId(
                    pageIndex, pageSize, key, staffId, deviceId, 2, ref rowsCount);
                // Unlike the other paged actions, the second value here is the requested pageSize
                // rather than the count of returned rows.
                return (CustomResult.Success(pageIndex, pageSize, rowsCount, result));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取历史借料单时发生异常", ex);
                return (CustomResult.Fail(100000003, ex.Message));
            }
        }
        /// <summary>
        /// 查询特定设备的还料历史记录
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">条数</param>
        /// <param name="deviceId">设备Id</param>
        /// <param name="borrowPersonId">借料人Id</param>
        /// <param name="token">token</param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult DeviceInStorageHistory(
            int pageIndex, int pageSize, int deviceId, int borrowPersonId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                //查询数据结果返回总记录数
                int rowCount = 0;
                //获取当前物料出入库历史记录，并返回记录条数
                var history = _borrowService.DeviceInStorageHistory(
                    pageIndex, pageSize, deviceId, borrowPersonId, ref rowCount);

                // Null maps to failure, whereas an empty history still returns success with a
                // count of 0.
                if (history == null)
                    return CustomResult.Fail(100000003);
                else
                    return CustomResult.Success(pageIndex, history.Count(), rowCount, history);
            }
            catch (Exception ex)
            {
                // The device id is formatted into the log message so the log records which
                // material's history query failed.
                LogHelper.WriteLog(LogLevelEnum.Error,
                    string.Format("Id为{0}的物料还库历史统计异常", deviceId),
                     ex);
                return (CustomResult.Fail(100000003, ex.Message));
            }
        }
        /// <summary>
        /// 查询特定设备的借料历史记录
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">条数</param>
        /// <param name="deviceId">设备Id</param>
        /// <param name="borrowPersonId">借料人Id</param>
        /// <param name="token">token</param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult DeviceOutStorageHistory(
            int pageIndex, int pageSize, int deviceId, int borrowPersonId, string token)
        {
            // Same sequence as DeviceInStorageHistory: token check, ref-filled total, null check,
            // then the paged result; only the service method and the log text differ.
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                //查询数据结果返回总记录数
                int rowCount = 0;
                //获取当前物料出入库历史记录，并返回记录条数
                var history = _borrowService.DeviceOutStorageHistory(
                    pageIndex, pageSize, deviceId, borrowPersonId, ref rowCount);

                if (history == null)
                    return CustomResult.Fail(100000003);
                else
                    return CustomResult.Success(pageIndex, history.Count(), rowCount, history);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error,
                    string.Format("Id为{0}的物料借库历史统计异常", deviceId),
                     ex);
                return (CustomResult.Fail(100000003, ex.Message));
            }
        }
    }
}
