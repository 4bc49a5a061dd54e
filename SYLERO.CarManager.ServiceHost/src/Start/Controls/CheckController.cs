/*
 * Exposes acceptance-check records over Web API: adding, listing by record id, linking production
 * records, updating, deleting, confirming, paging and fetching by id. Each action validates the
 * caller's token through Session.Instance.CheckeToken, calls the one ICheckService held in
 * _checkService, and wraps the outcome in a CustomResult. A failed token check returns code
 * 100000005 with a re-login message. Service failures and null results return 100000003.
 * Exceptions caught by an action are logged through LogHelper first and then also returned as
 * 100000003.
 */
using System;
using System.Web.Http;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Service;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 验收
    /// </summary>
    public class CheckController : ApiController
    {
        /// <summary>
        /// Created inline with the concrete CheckService and shared by every action of this
        /// controller instance.
        /// </summary>
        ICheckService _checkService = new CheckService();

        /// <summary>
        /// 添加验收信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddCheckInfo(QueryParam param)
        {
            try
            {
                // Data is deserialized before the token is checked, so malformed JSON throws into
                // the catch and yields 100000003 rather than the token error.
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ResCheckInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // The service returns an int; zero or any negative value counts as failure, and a
                // positive value is handed back to the client as the result data.
                var i = _checkService.AddCheckInfo(m);
                if (i <= 0)
                    return CustomResult.Fail(100000003);

                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加验收信息时发生异常", ex);
                // The exception text itself goes back to the client as the failure message, here
                // and in the other catch blocks.
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据ProductionRecord的Id查询检测信息列表
        /// </summary>
        /// <param name="reordId"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetResCheckInfos(int reordId, string token)
        {
            try
            {
                // This is a GET action, so the token arrives as a query parameter rather than
                // inside a QueryParam body.
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                var allInfos = _checkService.GetResCheckInfos(reordId);
                // Only null is treated as failure; an empty list still returns success with no
                // items.
                if (allInfos == null) return CustomResult.Fail(100000003);

                return CustomResult.Success(allInfos, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据recordId获取验收信息列表时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 添加产品与验收的关联
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddRecordAndCheckInfo(QueryParam param)
        {
            try
            {
                // Data must hold a JSON array of ResProductionSystemRecode; a single object
                // instead of an array makes deserialization throw.
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<ResProductionSystemRecode>>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // param.pageIndex is passed through unchanged as the service's second argument,
                // and the bool result both decides success and is echoed as the data.
                var i = _checkService.AddRecordAndCheckInfo(m, param.pageIndex);
                if (!i)
                    return CustomResult.Fail(100000003);

                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改产品验收关联信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 更新验收信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyCheckInfo(QueryParam param)
        {
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ResCheckInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // The bool from the service decides the outcome; true is also returned as the
                // payload.
                var i = _checkService.ModifyCheckInfo(m);
                if (!i)
                    return CustomResult.Fail(100000003);

                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改验收信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 删除验收记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteCheckInfo(QueryParam param)
        {
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<ResCheckInfo>>(param.Data.ToString());
                var token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // Every id is checked before anything is deleted, so with ids 3 and 9 where 9 is
                // unknown the request fails naming 9 and the delete call is never reached. An
                // empty list skips this loop and goes straight to DeleteCheckInfo.
                foreach (var item in m)
                {
                    if (_checkService.GetCheckInfoById(item.Id) == null)
                        return CustomResult.Fail(100000003, $"没找到id为{item.Id}的验收记录");
                }
                var i = _checkService.DeleteCheckInfo(m);
                if (!i)
                    return CustomResult.Fail(100000003);

                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除验收记录时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 确认验收
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult SureChecked(QueryParam param)
        {
            try
            {
                // Data carries a bare integer, so a body value of "17" deserializes to id 17; a
                // non-numeric value throws into the catch.
                var id = Newtonsoft.Json.JsonConvert.DeserializeObject<int>(param.Data.ToString());
                var token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                var i = _checkService.SureChecked(id);
                if (!i)
                    return CustomResult.Fail(100000003);

                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "确认验收时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 分页获取验收信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="systemId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetCheckInfosByPage(int pageIndex, int pageSize, int systemId,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                int totalCount = 0;
                // totalCount starts at 0 and is filled by the service through the out parameter.
                var result = _checkService.GetCheckeInfoByPage(pageIndex, pageSize,systemId, out totalCount);
                if (result==null) return CustomResult.Fail(100000003);

                // result.Count() is the number of items on this page, while totalCount is the
                // service's overall count, so the client receives both alongside the requested
                // page index.
                return CustomResult.Success(pageIndex, result.Count(), totalCount, result, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询验收记录时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据Id查询
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult QueryById(int Id,string token)
        {
            if (!Session.Instance.CheckeToken(token))
                return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

            // A null result is reported as failure without a message, unlike the contract lookups
            // that name the missing key.
            var result = _checkService.QueryById(Id);
            if (result == null)
                return CustomResult.Fail(100000003);

            return CustomResult.Success(result, "");
        }
    }
}
