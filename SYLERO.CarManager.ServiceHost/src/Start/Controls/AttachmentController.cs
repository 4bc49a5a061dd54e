/*
 * Exposes attachment lookup and maintenance over Web API. Each action checks the caller's token
 * through Session.Instance before delegating to an IAttachmentService that each controller
 * instance creates for itself. Lookups take query-string values and wrap the service result in
 * CustomResult.Success. Writes take a QueryParam whose Data is turned back into text with ToString
 * and parsed by Json.NET into AttachmentInfo objects. A negative count from the service becomes a
 * failure result, while exceptions in the write actions are written to the console and rethrown
 * rather than turned into a CustomResult.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using SYLERO.CarManager.ServiceHost.Common;

using Newtonsoft.Json;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 附件API控制器
    /// </summary>
    public class AttachmentController : ApiController
    {
        /// <summary>
        /// 声明工厂服务
        /// </summary>
        IAttachmentService Iservice = new AcctachmentService();

        /// <summary>
        /// 根据主表与主表关键字获取查询相关的附件信息
        /// </summary>
        ///  应用层强制区分大小写
        /// <param name="MasterTable"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetFilesByMasterTable(string MasterTable,string FkeyId,string token)
        {
            // A failed token check returns code 100000005 before the service is touched, so the
            // query runs only for callers that pass the check.
            if (!Session.Instance.CheckeToken(token))
                return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
            // Passes the table name string through unchanged; this overload differs from
            // GetFilesByMasterTableKey only in naming the master table by string instead of by
            // integer key.
            return (CustomResult.Success(Iservice.QueryAttachmentInfos(MasterTable, FkeyId)));
        }        
        /// <summary>
        /// 根据主表与主表关键字获取查询相关的附件信息
        /// </summary>
        /// <param name="MasterTableKey"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetFilesByMasterTableKey(int MasterTableKey, string FkeyId, string token)
        {
            if (!Session.Instance.CheckeToken(token))
                return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
            // Same flow as the name-based lookup, but the integer overload of QueryAttachmentInfos
            // is chosen.
            return (CustomResult.Success(Iservice.QueryAttachmentInfos(MasterTableKey, FkeyId)));
            
        }
        /// <summary>
        /// 添加附件
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult Add(QueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Data is turned back into JSON text by ToString and parsed as a single
                // AttachmentInfo; a null Data throws here and is rethrown by the catch below.
                AttachmentInfo info = JsonConvert.DeserializeObject<AttachmentInfo>(param.Data.ToString());
                int num = Iservice.AddFiles(info);
                // Only negative counts are failures, so a service result of 0 is still reported as
                // success with 0.
                if (num < 0)
                    return CustomResult.Fail(100000003, null);
                else
                    return CustomResult.Success(num);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The bare throw keeps the original stack trace and lets the exception leave the
                // action instead of producing a CustomResult.
                throw;
            }
          
           
        }
        /// <summary>
        /// 删除附件信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>

        [HttpPost]
        public CustomResult Delete(QueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Delete expects a JSON array; a single object in Data makes this deserialization
                // throw, which reaches the rethrowing catch.
                List<AttachmentInfo> Infos = JsonConvert.DeserializeObject<List<AttachmentInfo>>(param.Data.ToString());
                int num = Iservice.Delete(Infos);
                if (num < 0)
                    return CustomResult.Fail(100000003, null);
                else
                    return CustomResult.Success(num);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }


        }
        /// <summary>
        /// 根据ID修改表相关的附加信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult Modify(QueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                // Parses a single AttachmentInfo as Add does, and the service's count goes through
                // the same negative-count failure rule.
                AttachmentInfo info = JsonConvert.DeserializeObject<AttachmentInfo>(param.Data.ToString());
                int num = Iservice.Modify(info);
                if (num < 0)
                    return CustomResult.Fail(100000003, null);
                else
                    return CustomResult.Success(num);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }

        }
    }
}
