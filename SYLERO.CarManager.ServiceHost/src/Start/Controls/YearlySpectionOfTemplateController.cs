/*
 * Exposes year-inspection template lookups, paging, saving, deletion and status changes as Web API
 * actions. Each action hands its work to the service instance held by the controller. Every action
 * follows the same shape: check the token through Session.Instance.CheckeToken, call the service,
 * turn a null, -1 or false result into CustomResult.Fail(100000003), and wrap any other result in
 * CustomResult.Success. Any exception is logged through LogHelper and returned as code 100000003
 * with the exception message, so these actions answer with a CustomResult rather than an HTTP
 * error. POST actions take their input as JSON in QueryParam.Data and deserialize it before
 * checking the token.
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
using System.Web;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    public class YearlySpectionOfTemplateController : ApiController
    {
        /// <summary>
        /// Web API creates a new controller for each request by default, so each request gets its
        /// own service instance from this initializer.
        /// </summary>
        private IYearlySpectionOfTemplateService _yearlySpectionOfTemplateService = new YearlySpectionOfTemplateService();

        /// <summary>
        /// Returns one template by id. A null from the service becomes Fail(100000003) with no
        /// message, while a failed token check returns code 100000005 with a fixed login prompt.
        /// </summary>
        [HttpGet]
        public CustomResult GetYearlySpectionOfTemplateInfoById(int id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                YearlySpectionOfTemplateInfo flowModel = _yearlySpectionOfTemplateService.GetYearlySpectionOfTemplateInfoById(id);
                if (flowModel == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(flowModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id获取年检模板数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// Same flow as the lookup above but calls the service's history lookup; only the called
        /// method and the log text differ.
        /// </summary>
        [HttpGet]
        public CustomResult getHistoyYearlySpectionOfTemplateInfo(int id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                YearlySpectionOfTemplateInfo flowModel = _yearlySpectionOfTemplateService.getHistoyYearlySpectionOfTemplateInfo(id);
                if (flowModel == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(flowModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id获取年检历史模板数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// Takes a template id rather than a record id and returns the single record the service
        /// selects. A null again maps to 100000003.
        /// </summary>
        [HttpGet]
        public CustomResult GetNearestHistoyYearlySpectionOfTemplateInfo(int yearlySpectionOfTemplateId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                YearlySpectionOfTemplateInfo flowModel = _yearlySpectionOfTemplateService.GetNearestHistoyYearlySpectionOfTemplateInfo(yearlySpectionOfTemplateId);
                if (flowModel == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(flowModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据模板Id获取年检历史模板数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// Keyword paging over GET. The service fills totalSum through the out parameter, and it is
        /// echoed back with the requested pageIndex and pageSize so the client can work out the
        /// page count; for example, totalSum 45 with pageSize 10 gives 5 pages. An empty collection
        /// still counts as success; only null fails.
        /// </summary>
        [HttpGet]
        public CustomResult GetYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, int systemId, int staffId, string key, string token)
        {
            try
            {
                int totalSum = 0;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                IEnumerable<YearlySpectionOfTemplateInfo> flowModels = _yearlySpectionOfTemplateService.GetYearlySpectionOfTemplateInfosByPage(pageIndex, pageSize,systemId,staffId, key, out totalSum);
                if (flowModels == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, pageSize, totalSum, flowModels);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页模糊查询年检模板数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// History paging limited to one template id, with the same token, null and out-parameter
        /// handling as the GET paging above.
        /// </summary>
        [HttpGet]
        public CustomResult GetHistoryYearlySpectionOfTemplateInfosByPage(int pageIndex,int pageSize,int yearlySpectionOfTemplateId,string key,string token)
        {
            try
            {
                int totalSum = 0;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                IEnumerable<YearlySpectionOfTemplateInfo> flowModels = _yearlySpectionOfTemplateService.GetHistoryYearlySpectionOfTemplateInfosByPage(pageIndex, pageSize,yearlySpectionOfTemplateId ,key, out totalSum);
                if (flowModels == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, pageSize, totalSum, flowModels);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页模糊查询历史年检模板数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// POST overload of the paging action, chosen over the GET version by HTTP verb. Its filter
        /// fields come from a YearlySpectionOfTemplateInfo deserialized from param.Data instead of
        /// a single keyword string.
        /// </summary>
        [HttpPost]
        public CustomResult GetYearlySpectionOfTemplateInfosByPage(QueryParam param)
        {
            try
            {
                // Runs before the token check, so a null or malformed Data throws here and the
                // caller gets 100000003 with the parse error even when the token is also invalid.
                YearlySpectionOfTemplateInfo paramModel= JsonConvert.DeserializeObject<YearlySpectionOfTemplateInfo>(param.Data.ToString());
                int pageIndex = param.pageIndex;
                int pageSize = param.pageSize;
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;
                IEnumerable<YearlySpectionOfTemplateInfo> flowModels = _yearlySpectionOfTemplateService.GetYearlySpectionOfTemplateInfosByPage(pageIndex, pageSize, paramModel, out total);
                if (flowModels == null)
                {
                    return CustomResult.Fail(100000003);
                }
                // Unlike the GET paging, the second argument here is the number of items actually
                // returned, not the requested page size; for example, pageSize 10 with 7 rows left
                // on the last page reports 7.
                return CustomResult.Success(pageIndex, flowModels.Count(), total, flowModels);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页精确查询年检模板数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// History counterpart of the POST paging action, with the same order of deserializing,
        /// token check and item-count reporting.
        /// </summary>
        [HttpPost]
        public CustomResult GetHistoryYearlySpectionOfTemplateInfosByPage(QueryParam param)
        {
            try
            {
                YearlySpectionOfTemplateInfo paramModel = JsonConvert.DeserializeObject<YearlySpectionOfTemplateInfo>(param.Data.ToString());
                int pageIndex = param.pageIndex;
                int pageSize = param.pageSize;
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;
                IEnumerable<YearlySpectionOfTemplateInfo> flowModels = _yearlySpectionOfTemplateService.GetHistoryYearlySpectionOfTemplateInfosByPage(pageIndex, pageSize, paramModel, out total);
                if (flowModels == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, flowModels.Count(), total, flowModels);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页精确查询历史年检模板数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// Insert or update chosen by Id: a positive Id calls Modify, while 0 or a negative Id
        /// calls Add. For example, a body with Id 12 modifies record 12, and a body with Id 0 adds
        /// a record. The service signals failure with -1, and any other int is returned as the
        /// success payload.
        /// </summary>
        [HttpPost]
        public CustomResult SaveYearlySpectionOfTemplateInfo(QueryParam param)
        {
            try
            {
                YearlySpectionOfTemplateInfo flowModel = JsonConvert.DeserializeObject<YearlySpectionOfTemplateInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int result = -1;
                if (flowModel.Id > 0)
                {
                    result = _yearlySpectionOfTemplateService.ModifyYearlySpectionOfTemplateInfo(flowModel);
                }
                else
                {
                    result = _yearlySpectionOfTemplateService.AddYearlySpectionOfTemplateInfo(flowModel);
                }
                if (result == -1)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "保存年检模板时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// Passes the whole deserialized model to the service, which decides which fields identify
        /// the record. False maps to 100000003, and true is returned as the payload.
        /// </summary>
        [HttpPost]
        public CustomResult DeleteYearlySpectionOfTemplateInfo(QueryParam param)
        {
            try
            {
                YearlySpectionOfTemplateInfo flowModel = JsonConvert.DeserializeObject<YearlySpectionOfTemplateInfo>(param.Data.ToString());
               
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool result =false;
                
                result = _yearlySpectionOfTemplateService.DeleteYearlySpectionOfTemplateInfo(flowModel);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除年检模板时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// Calls ChangeStatues only after IsHaveYearlySpectionOfTemplateOfProductionSystemId
        /// returns true for the model's SystemId. When that check is false, ChangeStatues is not
        /// called, and the caller gets 100000003, the same code as a failed status change.
        /// </summary>
        [HttpPost]
        public CustomResult ChangeStausYearlySpectionOfTemplateInfo(QueryParam param)
        {
            try
            {
                YearlySpectionOfTemplateInfo flowModel = JsonConvert.DeserializeObject<YearlySpectionOfTemplateInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool result = false;
                if(!_yearlySpectionOfTemplateService.IsHaveYearlySpectionOfTemplateOfProductionSystemId(flowModel.SystemId))
                {
                    return CustomResult.Fail(100000003);
                }
                result = _yearlySpectionOfTemplateService.ChangeStatues(flowModel);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "改变年检模板状态时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
    }
}
