/*
 * Web API endpoints for software records, covering paged and single reads, add, modify, batch
 * delete, a paged history per software id, and a paged query across all software with a date
 * range. Each action validates the session token through Session.Instance before it uses the
 * controller's service instance, and it returns a CustomResult. Any exception is logged and
 * returned as code 100000003 with its message. After a successful add, modify or delete, a short
 * message goes through SocketServerHelper to every key of Session.Instance.DictionaeryIps, and its
 * last two characters tell which change happened. The paged reads replace null IsDelete and Extend
 * with 0 before returning rows.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 软件控制器
    /// </summary>
    public class SoftWareController : ApiController
    {
        /// <summary>
        /// 软件数据服务接口
        /// </summary>
        ISoftWareService softWareService = new SoftWareService();

        /// <summary>
        /// 分页查询软件数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyWord"></param>
        /// <param name="typeId"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetSoftWaresByPage(int pageIndex, int pageSize, string keyWord, int typeId,string token)
        {
            try {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int count = 0;
                // The service returns just the requested page and writes the total number of
                // matches for keyWord and typeId into count through the out parameter.
                IEnumerable<ResSoftWareInfo> list = softWareService.GetSoftWareInfosByPage(pageIndex, pageSize, keyWord, typeId, out count);

                if (list == null)
                {
                    return CustomResult.Fail(100000003);
                }

                // Each returned row gets 0 in place of a null IsDelete or Extend, so clients
                // receive a number for these fields on every row.
                foreach (var item in list)
                {
                    item.IsDelete = item.IsDelete == null ? 0 : item.IsDelete;
                    item.Extend = item.Extend == null ? 0 : item.Extend;
                }

                // list.Count() is the size of this page and count is the overall total; both are
                // passed to Success along with pageIndex.
                return CustomResult.Success(pageIndex, list.Count(), count, list);

            }
            catch (Exception ex) {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "分页查询软件数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据id查询软件信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetSoftWareById(int id,string token)
        {
            try {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                ResSoftWareInfo info = softWareService.GetSoftWareInfoById(id);
                // A null result means no software has this id, and the reply names the id instead
                // of returning an empty success.
                if (info == null)
                {
                    return CustomResult.Fail(100000003,$"没有找到Id为{id}的软件");
                }

                return CustomResult.Success(info);
            }
            catch (Exception ex) { LogHelper.WriteLog(LogLevelEnum.ERROR, $"根据id获取软件信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 添加软件信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddSoftWare(QueryParam param)
        {
            try {

                // Data is parsed before the token check, so a malformed payload lands in the catch
                // and returns 100000003 rather than the token failure 100000005.
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ResSoftWareInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Name plus Version must be unique, so an add whose pair already exists is
                // rejected before anything is written and no socket message is sent.
                if (softWareService.IsHaveSoftWareInfo(m.Name,m.Version))
                {
                    return CustomResult.Fail(100000003, $"已经存在姓名为{m.Name},版本为{m.Version}的软件了");
                }

                bool result = softWareService.AddSoftWareInfo(m);

                // A false result from the service stops here, so clients are notified only after a
                // successful write.
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }

                //向司机端发送socket协议
                var lstKeys = Session.Instance.DictionaeryIps.Keys.ToList();


                // The keys are first copied into a list, so the loop walks a snapshot and is not
                // disturbed if the shared dictionary changes while messages are sent.
                foreach (var ipKey in lstKeys)
                {
                    // The message is the fixed prefix FF0E followed by 01 for an add. Modify sends
                    // 02 and delete sends 03, and each dictionary key is passed as the target.
                    SocketServerHelper.Instance.SendMessage(string.Format("{0}{1}", "FF0E", "01"), ipKey);
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex) {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"添加软件信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改软件信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModyfySoftWare(QueryParam param)
        {
            try {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ResSoftWareInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // The stored record is loaded for comparison. The Name and Version uniqueness
                // check runs only when one of them changes, so saving a record under its own name
                // and version is not rejected as a duplicate of itself.
                var usInfo = softWareService.GetSoftWareInfoById(m.Id); 

                if (m.Name != usInfo.Name || m.Version != usInfo.Version)
                {
                    if (softWareService.IsHaveSoftWareInfo(m.Name, m.Version))
                    {
                        return CustomResult.Fail(100000003, $"已经存在姓名为{m.Name},版本为{m.Version}的软件了");
                    }
                }

                // A false result returns a failure before any socket message is sent.
                bool result = softWareService.ModifySoftWareInfo(m);

                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }

                //向司机端发送socket协议
                var lstKeys = Session.Instance.DictionaeryIps.Keys.ToList();


                foreach (var ipKey in lstKeys)
                {
                    // The suffix 02 marks a modification for the receiving side.
                    SocketServerHelper.Instance.SendMessage(string.Format("{0}{1}", "FF0E", "02"), ipKey);
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex) {

                LogHelper.WriteLog(LogLevelEnum.ERROR, $"修改软件信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 删除软件信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteSoftWare(QueryParam param)
        {
            try {
                // Data holds a JSON array here, so several records can be deleted in one request.
                var lstModel = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ResSoftWareInfo>>(param.Data.ToString());

                string token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Every id is checked before anything is deleted, and the first missing one aborts
                // the request. For ids [3, 9] where 9 does not exist, the reply names 9 and
                // DeleteSoftWareInfo is never called, so record 3 stays.
                foreach (var item in lstModel)
                {
                    if (softWareService.GetSoftWareInfoById(item.Id) == null)
                    {
                        return CustomResult.Fail(100000003, $"没找到id为{item.Id}的软件");
                    }
                }

                // The whole list goes to the service in one call, which reports a single bool for
                // the batch.
                bool result = softWareService.DeleteSoftWareInfo(lstModel);

                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }


                //向司机端发送socket协议
                var lstKeys = Session.Instance.DictionaeryIps.Keys.ToList();


                foreach (var ipKey in lstKeys)
                {
                    // The suffix 03 marks a deletion for the receiving side.
                    SocketServerHelper.Instance.SendMessage(string.Format("{0}{1}", "FF0E", "03"), ipKey);
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex) {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"删除软件信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }



        /// <summary>
        /// 分页查询软件历史数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetHistorySoftWareInfosBysoftId(int pageIndex, int pageSize, int id,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int count = 0;
                // The history rows belong to the software with this id, paged like the main list,
                // with the total returned through count.
                IEnumerable<ResSoftWareInfo> list = softWareService.GetHistorySoftWareInfosBysoftId(pageIndex, pageSize, id, out count);

                if (list == null)
                {
                    return CustomResult.Fail(100000003);
                }

                // The same null-to-0 normalisation of IsDelete and Extend is applied to the
                // history rows as to the main list.
                foreach (var item in list)
                {
                    item.IsDelete = item.IsDelete == null ? 0 : item.IsDelete;
                    item.Extend = item.Extend == null ? 0 : item.Extend;
                }

                return CustomResult.Success(pageIndex, list.Count(), count, list);

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据软件信息分页查询软件历史数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 分页查询所有软件数据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult GetAllSoftwareInfosByPage(StorageQueryParam param)
        {
            try
            {
                // Data becomes an AllSoftwareInfo used as the filter object, while paging and the
                // StartDate/EndDate range come from StorageQueryParam itself.
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<AllSoftwareInfo>(param.Data.ToString());

                string token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                if (string.IsNullOrEmpty(param.LimitDate))
                {
                    param.LimitDate = "0";
                }

                int count = 0;
                // Unlike the other paged calls, the total comes back through a ref parameter, so
                // the service receives count starting at 0 and overwrites it.
                IEnumerable<AllSoftwareInfo> list = softWareService.GetAllSoftwareInfosByPage(param.pageIndex, param.pageSize, m,param.StartDate,param.EndDate,ref count);

                if (list == null)
                {
                    return CustomResult.Fail(100000003);
                }

                // The page number echoed back is param.pageIndex, paired with this page's row
                // count and the total from the service.
                return CustomResult.Success(param.pageIndex, list.Count(), count, list);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"根据存储过程获取所有软件信息时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

    }
}
