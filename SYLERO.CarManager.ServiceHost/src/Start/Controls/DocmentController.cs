/*
 * Exposes document and document-type maintenance as Web API actions. Each action checks the
 * caller's token through the shared Session singleton, delegates the work to one document service,
 * and wraps the outcome in a CustomResult. Code 100000005 marks a rejected token and 100000003
 * marks any other failure. After a successful add, modify or delete, the action sends a fixed
 * command string to every client key held in Session.Instance.DictionaeryIps through the
 * SocketServerHelper singleton. Read actions only query and page, and they send nothing. Any
 * exception is logged and returned as a failure carrying the exception message, so no action lets
 * an exception escape to the framework.
 */
namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    using Common;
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
    /// <summary>
    /// 提供文档信息服务接口
    /// </summary>
    public class DocmentController : ApiController
    {
        #region 成员
        /// <summary>
        /// Built inline with the controller rather than passed in, so every action on a given
        /// controller instance calls this same DocmentService object.
        /// </summary>
        private IDocmentService _docmentService = new DocmentService();
        #endregion

        #region 文档信息服务
        /// <summary>
        /// 添加文档信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddDocmentInfo(QueryParam param)
        {
            try
            {
                // Data is turned back into JSON text and parsed again into a DocmentInfo. If Data
                // is null, or its text is not a valid DocmentInfo, the exception is caught below
                // and the caller gets 100000003, not the token error.
                var docmentInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<DocmentInfo>(param.Data.ToString());

                // The token is checked only after parsing succeeds. A request with both a bad
                // token and bad data therefore fails with 100000003 rather than 100000005.
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // The service reports success as a bool. Only true leads to the broadcast and the
                // success response.
                var result = _docmentService.AddDocmentInfo(docmentInfo);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                else
                {
                    // The keys are copied to a list first, so the loop works on a snapshot and is
                    // not tied to the live dictionary while messages are sent. With no clients
                    // registered, nothing is sent and the success result is still returned.
                    foreach (var id in Session.Instance.DictionaeryIps.Keys.ToList())
                    {
                        // Each write action sends its own fixed command string. This one is sent
                        // only after a document is added.
                        var request = "FF1001";
                        SocketServerHelper.Instance.SendMessage(request, id);
                    }
                }

                // result is always true at this point, because false returned earlier.
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                // The exception message is passed back to the caller as well as written to the
                // log.
                LogHelper.WriteLog(LogLevelEnum.Error, "添加文档信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 修改文档信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyDocmentInfo(QueryParam param)
        {
            try
            {
                // Parses the same way as AddDocmentInfo, with the same failure codes for bad data
                // and bad tokens.
                var docmentInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<DocmentInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Whatever the service does with the parsed object decides success. This
                // controller does not check that the document exists before modifying it.
                var result = _docmentService.ModifyDocmentInfo(docmentInfo);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                else
                {
                    foreach (var id in Session.Instance.DictionaeryIps.Keys.ToList())
                    {
                        // Sent to every client only after a successful modify.
                        var request = "FF1002";
                        SocketServerHelper.Instance.SendMessage(request, id);
                    }
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改文档信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 删除文档信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteDocmentInfos(QueryParam param)
        {
            try
            {
                // Data must hold a JSON array of documents. A JSON null deserializes to null, the
                // foreach below then throws, and the caller gets 100000003.
                var docmentInfos = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DocmentInfo>>(param.Data.ToString());
                var token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Every id is looked up before anything is deleted. The first id with no matching
                // document ends the request with an error naming that id, so the service never
                // receives a partly valid list. An empty array skips this loop and goes straight
                // to the service.
                foreach (var docmentInfo in docmentInfos)
                {
                    var entity = _docmentService.GetDocmentInfosById(docmentInfo.Id);
                    if (entity == null)
                    {
                        return CustomResult.Fail(100000003, $"没找到Id为{docmentInfo.Id}的文档");
                    }
                }

                // The whole validated list goes to the service in one call, and its single bool
                // decides the response.
                var result = _docmentService.DeleteDocmentInfos(docmentInfos);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                else
                {
                    foreach (var id in Session.Instance.DictionaeryIps.Keys.ToList())
                    {
                        // Sent only after a successful delete.
                        var request = "FF1003";
                        SocketServerHelper.Instance.SendMessage(request, id);
                    }
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除文档信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 分页查询文档信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetDocmentInfosByPage(int pageIndex, int pageSize, string keyWord, string token)
        {
            try
            {
                // Query parameters arrive on the query string, so the token is checked first and
                // nothing needs to be parsed.
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                int totalCount = 0;
                // The service fills totalCount with the total number of matches across all pages,
                // and returns only the requested page.
                var result = _docmentService.GetDocmentInfosByPage(pageIndex, pageSize, keyWord, out totalCount);
                // A null list counts as failure. An empty list still succeeds, with a count of
                // zero.
                if (result == null)
                {
                    return CustomResult.Fail(100000003);
                }
                // The response carries the page index, the row count of this page and the overall
                // total. For example, if the service returns 3 rows for page 3 out of 23 matches,
                // the response holds 3, 3, 23 and the rows.
                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询文档信息时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 根据条件分页查询文档信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult GetDocmentInfosByPage(QueryParam param)
        {
            try
            {
                // Overload of the GET paging action. Here the filter is a DocmentInfo parsed from
                // Data, and paging values come from the QueryParam body.
                var condition = Newtonsoft.Json.JsonConvert.DeserializeObject<DocmentInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // The DocmentInfo condition picks the service overload that filters on its fields
                // instead of a keyword.
                var result = _docmentService.GetDocmentInfosByPage(param.pageIndex, param.pageSize, condition, out totalCount);
                if (result == null)
                {
                    return CustomResult.Fail(100000003);
                }
                // Like the GET form, it reports the row count of the returned page next to the
                // overall total.
                return CustomResult.Success(param.pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改文档信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 查询所有文档信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetAllDocmentInfos(string token)
        {
            try
            {
                // Only the token guards this full, unpaged listing.
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Returns every document in one response, with no paging.
                var result = _docmentService.GetAllDocmentInfos();
                if (result == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "查询所有文档信息时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        #endregion

        #region 文档分类服务
        /// <summary>
        /// 添加文档类型
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddDocmentType(QueryParam param)
        {
            try
            {
                // Parses a DocmentType. Parse failures are caught and returned as 100000003.
                var docmentType = Newtonsoft.Json.JsonConvert.DeserializeObject<DocmentType>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                var result = _docmentService.AddDocmentType(docmentType);
                // Adding a type returns an int, and -1 is the only value treated as failure. Any
                // other value goes out as the success data and triggers the broadcast.
                if (result == -1)
                {
                    return CustomResult.Fail(100000003);
                }
                else
                {
                    foreach (var id in Session.Instance.DictionaeryIps.Keys.ToList())
                    {
                        // Type changes use their own set of command strings, separate from the
                        // document ones above.
                        var request = "FF0F01";
                        SocketServerHelper.Instance.SendMessage(request, id);
                    }
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加文档类型时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 修改文档类型
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyDocmentType(QueryParam param)
        {
            try
            {
                var docmentType = Newtonsoft.Json.JsonConvert.DeserializeObject<DocmentType>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Unlike AddDocmentType, this call returns a bool, so false is the failure signal.
                var result = _docmentService.ModifyDocmentType(docmentType);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                else
                {
                    foreach (var id in Session.Instance.DictionaeryIps.Keys.ToList())
                    {
                        var request = "FF0F02";
                        SocketServerHelper.Instance.SendMessage(request, id);
                    }
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改文档类型时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 删除文档类型
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteDocmentTypes(QueryParam param)
        {
            try
            {
                // Data must be a JSON array of types. A JSON null causes an exception inside the
                // service call or earlier, which is caught and reported as 100000003.
                var docmentTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<List<DocmentType>>(param.Data.ToString());
                var token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Unlike DeleteDocmentInfos, no existence check is made for each item here. The
                // service alone decides whether the batch deletion succeeds.
                var result = _docmentService.DeleteDocmentTypes(docmentTypes);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                else
                {
                    foreach (var id in Session.Instance.DictionaeryIps.Keys.ToList())
                    {
                        // Sent to every client only after the service reports a successful delete.
                        var request = "FF0F03";
                        SocketServerHelper.Instance.SendMessage(request, id);
                    }
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除文档类型时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 查询所有文档分类
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetAllDocmentTypes(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Returns every document type at once, and only a null result counts as failure.
                var result = _docmentService.GetAllDocmentTypes();
                if (result == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询文档类型时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        #endregion

        #region 查询方法
        /// <summary>
        /// 根据文档Id分页查询历史文档信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="id">文档Id</param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetHistoryDocmentsByDocId(int pageIndex, int pageSize, int id, string token)
        {
            try
            {
                // Every parameter, including the document id, comes from the query string.
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // The id chooses which document's history is paged. totalCount receives the total
                // number of history entries for that id.
                var result = _docmentService.GetHistoryDocmentsByDocId(pageIndex, pageSize, id, out totalCount);
                if (result == null)
                {
                    return CustomResult.Fail(100000003);
                }
                // As with the other paged reads, the response carries this page's row count
                // together with the overall total.
                return CustomResult.Success(pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据文档Id分页查询文档历史信息时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 根据存储过程分页查询文档信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult GetAllDocmentsByPage(StorageQueryParam param)
        {
            try
            {
                // The condition is an AllDocmentInfo rather than a DocmentInfo. The date range
                // comes from StorageQueryParam itself, not from Data.
                var condition =JsonConvert.DeserializeObject<AllDocmentInfo>(param.Data.ToString());
                var token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // This service method takes totalCount by ref rather than out. The start and end
                // dates are passed alongside the condition and the paging values.
                var result = _docmentService.GetAllDocmentsByPage(param.pageIndex, param.pageSize,condition,param.StartDate,param.EndDate,ref totalCount);
                if (result == null)
                {
                    return CustomResult.Fail(100000003);
                }
                // Only a null result from the service is a failure. An empty page succeeds with a
                // count of zero and the total reported by the service.
                return CustomResult.Success(param.pageIndex, result.Count(), totalCount, result);
            }
            catch (Exception ex)
            {
                // Failures here return 100000003 with the exception message, the same as every
                // other action.
                LogHelper.WriteLog(LogLevelEnum.Error, "根据存储过程获取所有文档信息时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        #endregion
    }
}
