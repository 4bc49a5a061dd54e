/*
 * Manages certificate records over Web API through an ICertificateInfoService created per
 * controller instance. It adds single certificates or batches of production records, modifies,
 * deletes lists, and reads by page, by record id or by id. Write actions deserialize
 * QueryParam.Data with Json.NET, then check the token, call the service, and turn a non-positive
 * count or a false result into failure code 100000003. Most actions log exceptions through
 * LogHelper and return them as failures carrying the message; QueryById has no handler, so its
 * exceptions leave the action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Common.Helpers;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// All actions share one service field, and every path through the actions that catch
    /// exceptions ends in a CustomResult, whether the call succeeds, fails the token check, or
    /// throws.
    /// </summary>
    public class CertificateInfoController : ApiController
    {
        /// <summary>
        /// 定义合格证相关服务
        /// </summary>
        ICertificateInfoService _certificateInfoService = new CertificateInfoService();

        /// <summary>
        /// 添加合格证
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddCertificateInfo(QueryParam param)
        {
            try
            {
                // Deserialization runs before the token check, so malformed Data produces a logged
                // exception result even for a caller whose token would fail.
                CertificateInfo info = JsonConvert.DeserializeObject<CertificateInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int result = _certificateInfoService.AddCertificateInfo(info);
                // Zero counts as failure here, so the service must return a positive value for the
                // add to be reported as successful.
                if (result <= 0)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加合格证信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// Takes a JSON array of ResProductionSystemRecode objects and reports the service's
        /// boolean outcome; false becomes failure code 100000003.
        /// </summary>
        [HttpPost]
        public CustomResult AddRecodAndCertificate(QueryParam param)
        {
            try
            {
                List<ResProductionSystemRecode> infos = JsonConvert.DeserializeObject<List<ResProductionSystemRecode>>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // param.pageIndex is forwarded as the second argument alongside the records.
                bool result = _certificateInfoService.AddRecodAndCertificate(infos, param.pageIndex);
                if (result == false)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加合格证信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改合格证信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyCertificateInfo(QueryParam param)
        {
            try
            {
                CertificateInfo info = JsonConvert.DeserializeObject<CertificateInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                bool result = _certificateInfoService.ModifyCertificateInfo(info);
                if (result == false)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改合格证信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 删除合格证信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteCertificateInfo(QueryParam param)
        {
            try
            {
                // Expects a JSON array; each element's Id drives the existence check below, and
                // the whole list is then passed to the delete call.
                List<CertificateInfo> infos = JsonConvert.DeserializeObject<List<CertificateInfo>>(param.Data.ToString());
                var token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Every id must already exist before anything is deleted. The first missing id
                // returns a failure naming it, and the delete call is skipped. An empty array
                // skips the loop and goes straight to the delete call, and duplicate ids each pass
                // the check.
                foreach (var info in infos)
                {
                    var certificateInfo = _certificateInfoService.GetCertificateInfoById(info.Id);
                    if (certificateInfo == null)
                        return CustomResult.Fail(100000003, string.Format("没找到id为{0}的合格证记录", info.Id));
                }
                //删除合格证相关的数据
                bool result = _certificateInfoService.DeleteCertificateInfo(infos);
                if (result == false)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除合格证记录时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);

            }

        }
        
        /// <summary>
        /// 根据线体Id查询合格证记录
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="systemId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetCertificateInfosByPage(int pageIndex, int pageSize, int systemId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int rowsCount = 0;
                // Uses an out parameter, so the 0 assigned above is replaced by the total row
                // count the service reports.
                var result = _certificateInfoService.GetcertificateInfosByPage(pageIndex, pageSize, systemId, out rowsCount);
                if (result == null)
                    return CustomResult.Fail(100000003);
                // Reports the number of rows on this page; e.g. 3 rows returned at pageIndex 3
                // with a total of 23 gives Success(3, 3, 23, result).
                return CustomResult.Success(pageIndex, result.Count(), rowsCount, result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询合格证记录时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        
        /// <summary>
        /// 根据生产线体Id获取合格证信息
        /// </summary>
        /// <param name="reordId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetCertificateInfos(int reordId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Null from the service is treated as failure, while any non-null result is
                // returned as success.
                var result = _certificateInfoService.GetCertificateInfos(reordId);
                if (result == null)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据reordId查询合格证时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// Looks up one certificate by id and returns failure code 100000003 when none is found;
        /// unlike the other actions, exceptions here are not caught.
        /// </summary>
        [HttpGet]
        public CustomResult QueryById(int Id,string token)
        {
            if (!Session.Instance.CheckeToken(token))
                return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
            var result = _certificateInfoService.GetCertificateInfoById(Id);
            if (result == null)
                return CustomResult.Fail(100000003);
            return CustomResult.Success(result);
        }
    }
}
