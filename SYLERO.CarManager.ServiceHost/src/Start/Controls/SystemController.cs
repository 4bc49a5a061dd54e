/*
 * Serves system-information records over ASP.NET Web API. Each action first checks the caller's
 * token against the shared Session singleton, then calls the one ISystemService this controller
 * holds and wraps the outcome in a CustomResult. Reads take GET query parameters. Writes take a
 * QueryParam whose Data holds JSON, which Newtonsoft turns into one ReSystemInfo or a list of
 * them. A null from the service, a -1 id or a false flag becomes a QueryFail result. Any exception
 * inside an action is logged and returned as QueryFail carrying the exception message, so it does
 * not escape the action.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 系统控制器
    /// </summary>
    public class SystemController : ApiController
    {
        /// <summary>
        /// Web API builds a controller for each request by default, so each request gets a new
        /// service object from this initializer.
        /// </summary>
        private ISystemService _systemService = new SystemService();
     
        /// <summary>
        /// Returns the full list without paging. A null from the service counts as a failed query,
        /// while an empty sequence is still a success.
        /// </summary>
        [HttpGet]
        public CustomResult GetAllSystemInfos(string token)
        {
            try
            {
                // The token is checked before any data is read, so an unauthenticated caller gets
                // NotSecurityLogin and no query runs.
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                IEnumerable<ReSystemInfo> ReSysteminfos = _systemService.GetAllSystemInfos();
                if (ReSysteminfos == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(ReSysteminfos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "GetAllSystemInfos() Error", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        /// <summary>
        /// Paged query filtered by keyword, type id and staff id. The service fills count through
        /// its out parameter. The reply packs the page index, the number of rows actually returned
        /// and that count. For example, if the service returns 3 rows with count 23, the result
        /// carries pageIndex, 3 and 23.
        /// </summary>
        [HttpGet]
        public CustomResult GetSystemInfosByPage(int pageIndex, int pageSize, string keyWord, int typeId, int staffId, string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                int count = 0;
                IEnumerable<ReSystemInfo> ReSystemInfos = _systemService.GetSystemInfosByPage(pageIndex, pageSize, keyWord, typeId, staffId, out count);
                if (ReSystemInfos == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(pageIndex, ReSystemInfos.Count(), count, ReSystemInfos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询系统数据时异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        /// <summary>
        /// Same flow as GetSystemInfosByPage except that it calls GetSystemInfosByPageOfManager, so
        /// any difference in the rows returned comes from that service method.
        /// </summary>
        [HttpGet]
        public CustomResult GetSystemInfosByPageOfManager(int pageIndex, int pageSize, string keyWord, int typeId, int staffId, string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                int count = 0;
                IEnumerable<ReSystemInfo> ReSystemInfos = _systemService.GetSystemInfosByPageOfManager(pageIndex, pageSize, keyWord, typeId, staffId, out count);
                if (ReSystemInfos == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(pageIndex, ReSystemInfos.Count(), count, ReSystemInfos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询系统数据时异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpGet]
        public CustomResult GetSystemInfoById(int id,string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                ReSystemInfo reSystemInfo = _systemService.GetSystemInfoById(id);
                if (reSystemInfo == null)
                {
                    // A missing record is reported with the requested id in the message, unlike
                    // the other null cases here, which return QueryFail with no text.
                    return CustomResult.Fail((int)CustomResultType.QueryFail,$"没有找到Id为{id}的系统");
                }
                return CustomResult.Success(reSystemInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据id获取系统信息时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpPost]
        public CustomResult AddSystemInfo(QueryParam param)
        {
            try
            {
                // The JSON in param.Data is deserialized before the token is checked, so malformed
                // data throws and comes back as QueryFail even when the token would also have
                // failed.
                ReSystemInfo ReSystemInfo = JsonConvert.DeserializeObject<ReSystemInfo>(param.Data.ToString());
                bool result = Session.Instance.CheckeToken(param.Token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // Record numbers (No) must be unique, so an existing No rejects the add before
                // anything is written.
                bool isHaveSystemInfos = _systemService.IsHaveSystemInfoNo(ReSystemInfo.No);
                if (isHaveSystemInfos)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail, $"已经存在编号为{ReSystemInfo.No}的系统了");
                }
                int id = _systemService.AddSystemInfo(ReSystemInfo);
                // The service reports a failed insert with -1. Any other value is returned to the
                // client as the new id.
                if (id == -1)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(id);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加系统信息时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpPost]
        public CustomResult ModifySystemInfo(QueryParam param)
        {
            try
            {
                ReSystemInfo ReSystemInfo = JsonConvert.DeserializeObject<ReSystemInfo>(param.Data.ToString());
                bool result = Session.Instance.CheckeToken(param.Token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // The uniqueness check runs only when No has changed, so saving a record with its
                // own unchanged No is not rejected as a duplicate of itself. If the lookup for
                // this Id yields null, reading .No throws and the catch returns QueryFail with the
                // exception message.
                if (_systemService.GetSystemInfoById(ReSystemInfo.Id).No!= ReSystemInfo.No)
                {
                    bool ishaveproduct = _systemService.IsHaveSystemInfoNo(ReSystemInfo.No);
                    if (ishaveproduct)
                    {
                        return CustomResult.Fail((int)CustomResultType.QueryFail, $"已经存在编号为{ReSystemInfo.No}的系统了");
                    }
                }
                bool modifyResult = _systemService.ModifySystemInfo(ReSystemInfo);
                if (!modifyResult)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(modifyResult);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改系统信息时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpPost]
        public CustomResult DeleteSystemInfo(QueryParam param)
        {
            try
            {
                // The body is a JSON array, so one request can delete several records.
                List<ReSystemInfo> reProductInfos = JsonConvert.DeserializeObject<List<ReSystemInfo>>(param.Data.ToString());
                string token = param.Token;
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }

                // Every id is looked up before the delete call, so one missing id stops the whole
                // batch here with its id in the message. An empty array passes this loop and goes
                // straight to DeletSystemInfo.
                foreach (ReSystemInfo ReProductInfo in reProductInfos)
                {
                    ReSystemInfo reSystemInfo = _systemService.GetSystemInfoById(ReProductInfo.Id);
                    if (reSystemInfo == null)
                    {
                        return CustomResult.Fail((int)CustomResultType.QueryFail, $"没找到id为{ReProductInfo.Id}的系统");
                    }
                }
                bool deleteResult = _systemService.DeletSystemInfo(reProductInfos);
                if (!deleteResult)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(deleteResult);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除系统信息时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpPost]
        public CustomResult ChangSystemStatus(QueryParam param)
        {
            try
            {
                // Unlike the add and modify actions, this one checks the token before
                // deserializing Data. It also makes no existence or uniqueness check before
                // calling the service.
                bool result = Session.Instance.CheckeToken(param.Token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                ReSystemInfo productInfo = JsonConvert.DeserializeObject<ReSystemInfo>(param.Data.ToString());
                bool modifyResult = _systemService.ChangSystemStatus(productInfo);
                if (!modifyResult)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(modifyResult);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改系统状态时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        /// <summary>
        /// 获取系统历史变更数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="key"></param>
        /// <param name="systemId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetHistorySystemInfosBySystemId(int pageIndex, int pageSize, string key, int systemId, string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                int totalcount = 0;
                // Pages through the change history of one system. totalcount comes back through
                // the out parameter and is returned with the page index and this page's row count,
                // as in GetSystemInfosByPage.
                IEnumerable<ReSystemInfo> reSystemInfos = _systemService.GetHistorySystemInfoBySystemId(pageIndex, pageSize, key, systemId, out totalcount);
                if (reSystemInfos == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(pageIndex, reSystemInfos.Count(), totalcount, reSystemInfos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据产品Id获取历史产品信息列表时异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        /// <summary>
        /// 获取最近的一次系统变更信息
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetNearHistorySystemInfo(int systemId, string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // A null from the service becomes QueryFail with no message text.
                ReSystemInfo reSystemInfo = _systemService.GetNearHistorySystemInfo(systemId);
                if (reSystemInfo == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(reSystemInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询系统数据时异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpGet]
        public CustomResult GetHistorySystemInfoById(int id, string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // Looks up one history entry by its own id, not by system id. A null yields
                // QueryFail with no message.
                ReSystemInfo reSystemInfo = _systemService.GetHistorySystemInfoById(id);
                if (reSystemInfo == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(reSystemInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id获取历史产品详情时异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        /// <summary>
        /// Reassigns the define person of a batch of records to param.UserId. The action has no
        /// verb attribute and its name starts with no HTTP verb, so the Web API convention makes it
        /// a POST action.
        /// </summary>
        public CustomResult ChangeDefinePerson(QueryParam param)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(param.Token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                List<ReSystemInfo> ReSystemInfos = JsonConvert.DeserializeObject<List<ReSystemInfo>>(param.Data.ToString());
                int count = _systemService.ChangeDefinePerson(ReSystemInfos,param.UserId);
                // The service returns the number of records it changed. Zero or less is a failure,
                // and then no log lines are written.
                if (count <= 0)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                // Writes one text log line for each submitted record, whatever count the service
                // returned.
                foreach (var i in ReSystemInfos)
                {
                    // The staff member whose Id equals param.pageIndex gives the name at the start
                    // of the line, or an empty string when none matches. The new name comes from
                    // the staff member matching param.UserId. The previous name is
                    // i.DefinePersonName as the client sent it.
                    var oldDefintePerson = Session.Instance.AllStaffOInfos.FirstOrDefault(s=>s.Id==param.pageIndex);
                    var curDefinteperons = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == param.UserId);
                    CommonHelper.Instance.WritLogs($"{ (oldDefintePerson == null ? "" : oldDefintePerson.Name) }将产品编号为{i.No}的产品的产品经理由{i.DefinePersonName}变更为{curDefinteperons.Name}");
                }
                return CustomResult.Success(count);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "变更产品经理时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }
    }
}
