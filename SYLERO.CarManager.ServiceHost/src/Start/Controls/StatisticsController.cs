/*
 * Exposes statistics queries as HTTP GET actions, each of which forwards its query parameters to
 * one IStatisticsService method and wraps the outcome in a CustomResult. Every action runs the
 * same sequence: validate the token through Session.Instance, call the service, turn a null result
 * into CustomResult.Fail(), and wrap a non-null result in CustomResult.Success. Paged actions also
 * return pageIndex, the number of rows actually returned and the total count the service reports
 * through an out or ref argument. Any exception is logged through LogHelper at ERROR level and
 * returned as a RequestFailed result carrying the exception message, so callers get a CustomResult
 * body rather than an HTTP error.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Service;
using System;
using System.Linq;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// Derives from ApiController, so each public method marked HttpGet is a GET action whose
    /// simple parameters (ints, strings, dates, bools) bind from the query string by name.
    /// </summary>
    public class StatisticsController : ApiController
    {
        /// <summary>
        /// Created directly with the concrete StatisticsService rather than injected, so each
        /// controller instance owns its own service object and every action below shares it.
        /// </summary>
        private IStatisticsService _statisticsService = new StatisticsService();
      
        /// <summary>
        /// 设备按时间统计
        /// </summary>
        [HttpGet]
        public CustomResult GetDeviceStatisticByTime(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, string keyword, string token)
        {
            try
            {
                // The token check runs before any service call, so an invalid token returns
                // RequestUnauthorized with a re-login message and no statistics are read; every
                // action in this controller repeats this check as its first step.
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                // The initial 0 is discarded, because the service must assign an out argument;
                // afterwards it holds the total number of matching rows, not the size of this
                // page.
                int totalCount =0;
                var result = _statisticsService.GetDeviceStatisticByTime(pageIndex, pageSize,startTime,endTime,keyword,out totalCount);

                // Only a null result becomes the generic Fail(); an empty collection is not null
                // and goes on to Success with a count of 0.
                if (result == null)
                    return CustomResult.Fail();

                // Count() enumerates the returned rows, so the response carries both the page's
                // size and the overall total: if the service returns 5 rows and sets totalCount to
                // 45, the client receives pageIndex, 5 and 45 with the rows.
                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                // The catch also covers the token check and the Count() enumeration, so a failure
                // at any step is logged and reported as RequestFailed with ex.Message instead of
                // propagating out of the action.
                LogHelper.WriteLog(LogLevelEnum.ERROR, "物料出入库历史统计异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 获取物料入库历史
        /// </summary>
        [HttpGet]
        public CustomResult DeviceInStorageHistory(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, int deviceId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                int totalCount = 0;
                // The service takes deviceId before the two dates, unlike the action's own
                // parameter order, so keep this ordering when editing the call.
                var result = _statisticsService.DeviceInStorageHistory(pageIndex, pageSize, deviceId, startTime, endTime, out totalCount);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                // The device id is interpolated into the log text so the failing device can be
                // identified from the log alone.
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"Id为{deviceId}的物料入库历史统计异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 物料出库历史
        /// </summary>
        [HttpGet]
        public CustomResult DeviceOutStorageHistory(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, int deviceId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                int totalCount = 0;
                // Same shape as the in-storage history action; only the service method differs,
                // again with deviceId placed before the dates.
                var result = _statisticsService.DeviceOutStorageHistory(pageIndex, pageSize, deviceId, startTime, endTime,  out totalCount);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"Id为{deviceId}的物料出库历史统计异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 查询所有合同编号
        /// </summary>
        [HttpGet]
        public CustomResult GetAllOrders(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");
              
                // Not paged: the whole list is fetched at once, so no total count is returned.
                var result = _statisticsService.GetAllOrders();

                if (result == null)
                    return CustomResult.Fail();

                // The items are modified in place before serialization, so clients see the
                // adjusted dates rather than the values the service produced.
                foreach (var item in result)
                {
                    // A missing date and the 1900-01-01 value are both replaced by
                    // DateTime.MinValue, giving clients a single marker for no date; for example a
                    // record dated 1900-01-01 is returned as 0001-01-01, while any other date
                    // passes through unchanged.
                    if (item.Concludingdate == null || item.Concludingdate == new DateTime(1900, 01, 01) || !item.Concludingdate.HasValue)
                        item.Concludingdate = DateTime.MinValue;
                }

                // The single-argument Success carries no paging metadata, matching the unpaged
                // query above.
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"获取所有合同异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 根据物料查询所有合同，项目
        /// </summary>
        [HttpGet]
        public CustomResult GetOrderAndProjectOfDeviceStatistic(int pageIndex, int pageSize, int deviceId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                var totalCount = 0;
               
                // Paged by device only; unlike the history actions there is no date range or
                // keyword filter.
                var result = _statisticsService.GetOrderAndProjectOfDeviceStatistic(pageIndex,pageSize,deviceId,out totalCount);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"根据物料查询所有项目和合同编号异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按项目统计出库物料
        /// </summary>
        [HttpGet]
        public CustomResult GetOutDeviceStatisticByProject(int pageIndex, int pageSize,string keyword, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                var totalCount = 0;

                // The keyword is forwarded unchanged, including null or empty values; any meaning
                // of an empty keyword is decided inside the service.
                var result = _statisticsService.GetOutDeviceStatisticByProject(pageIndex, pageSize, keyword,out totalCount);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"根据物料查询所有项目和合同编号异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按合同编号统计出库物料
        /// </summary>
        [HttpGet]
        public CustomResult GetOutDeviceStatisticByOrderNo(int pageIndex,int pageSize,string contractNo,int customerId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                var totalCount = 0; ;
                // The contract number and customer id are passed together, so the service filters
                // on both.
                var result = _statisticsService.GetOutDeviceStatisticByOrderNo(pageIndex, pageSize, contractNo, customerId, out totalCount);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"按照合同编号统计出库物料异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按项目统计指定物料的出库情况
        /// </summary>
        [HttpGet]
        public CustomResult GetOutDeviceStatisticsGoupByType(int deviceId, string projectNo,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                // Not paged: returns the full result for one device within one project number.
                var result = _statisticsService.GetOutDeviceStatisticsGoupByType(deviceId, projectNo);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"按照合同编号统计出库物料异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按合同编号统计出库物料
        /// </summary>
        [HttpGet]
        public CustomResult GetHistoryOutDeviceStatisticsGoupByType(int deviceId, string contractNo,int customerId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                // Calls the service's contract-grouped method even though the action is named
                // GoupByType; clients reach it by the action name, so renaming the action changes
                // its URL but not the query it runs.
                var result = _statisticsService.GetHistoryOutDeviceStatisticsGoupByContract(deviceId, contractNo,customerId);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"按照合同编号统计指定物料出库历史异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按项目任务书号或者外部项目号统计物料
        /// </summary>
        [HttpGet]
        public CustomResult GetOutDebicesStatisticByProductionNo(int pageIndex,int pageSize,string productionNo, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                var totalCount = 0;
                // This service method takes totalCount by ref rather than out, so the 0
                // initializer is required by the compiler, and it is what gets returned if the
                // service leaves the value unchanged.
                var result = _statisticsService.GetOutDebicesStatisticByProductionNo(pageIndex,pageSize,productionNo,ref totalCount);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"根据项目任务书号统计物料异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按项目任务书号统计出库物料
        /// </summary>
        [HttpGet]
        public CustomResult GetOutDeviceStatisticsGoupByProductionNo(int deviceId, string productionNo, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                // Not paged: returns the whole grouping for one device under the given production
                // number.
                var result = _statisticsService.GetOutDeviceStatisticsGoupByProductionNo(deviceId, productionNo);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"按照项目任务书号统计出库物料异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按项目统计返修情况
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairOrderStaticByProjectId(DateTime startDateTime, DateTime enDateTime, bool isWarranty, int projectId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                // The date range and warranty flag are forwarded without checks here, so a start
                // later than the end reaches the service as given.
                var result = _statisticsService.GetRepairOrderStaticByProjectId( startDateTime, enDateTime,  isWarranty, projectId);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"按照项目统计返修异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按项目产品统计返修情况
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairOrderStaticBySystemId(int projectId, int systemId, DateTime startDateTime, DateTime enDateTime, bool isWarranty, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                // Parameters are passed in the same order as the action signature, with projectId
                // and systemId ahead of the dates.
                var result = _statisticsService.GetRepairOrderStaticBySystemId(projectId, systemId, startDateTime, enDateTime, isWarranty);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"按产品统计返修异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按产品序列号统计返修情况
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairOrderStaticBySystemRecode(int projectId, int systemId, DateTime startDateTime, DateTime enDateTime, bool isWarranty,string keyword, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                // Adds a keyword filter to the same project, system, date and warranty parameters
                // used by the system-level statistics.
                var result = _statisticsService.GetRepairOrderStaticBySystemRecode(projectId, systemId, startDateTime, enDateTime, isWarranty,keyword);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"按产品序列号统计返修异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }

        /// <summary>
        /// 按年份统计产品序列号返修情况
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairOrderStaticBySystemRecodeOfYears(int projectId, int systemId, bool isWarranty, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail((int)ResultCodeEnum.RequestUnauthorized, "安全验证失败，请重新登录");

                // No date range is passed; only project, system and warranty flag reach the
                // service, which produces the per-year figures.
                var result = _statisticsService.GetRepairOrderStaticBySystemRecodeOfYears(projectId, systemId,isWarranty);

                if (result == null)
                    return CustomResult.Fail();

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                // Shares its log message with the serial-record action above, so the exception
                // details are needed to tell which of the two failed.
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"按产品序列号统计返修异常", ex);
                return CustomResult.Fail((int)ResultCodeEnum.RequestFailed, ex.Message);
            }
        }
    }
}
