/*
 * Serves Web API actions for device task records. The two POST actions read a JSON list of
 * RebackDeviceInfo from QueryParam.Data, check the token, and pass the list to the service. When
 * the service reports success, they send "FF1001" through SocketServerHelper to every id keyed in
 * Session.Instance.DictionaeryIps. The two GET actions check the token and return one page of
 * results plus a total count. A failed token check returns code 100000005. Service failures and
 * caught exceptions return 100000003, and exceptions are logged with their message sent back.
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
    /// 召回设备信息控制器
    /// </summary>
    public class RebackDeviceInfoController : ApiController
    {
        /// <summary>
        /// The service is created together with the controller and is not injected, so every action
        /// of this controller uses this one concrete RebackDeviceInfoService.
        /// </summary>
        private IRebackDeviceInfoService _rebackDeviceInfoService = new RebackDeviceInfoService();
        /// <summary>
        /// 任务派发以后创建设备任务
        /// </summary>
        [HttpPost]
        public CustomResult AddRebackDeviceInfo(QueryParam param)
        {
            try
            {
                // Deserializing runs before the token check, so a malformed or missing Data
                // payload throws first and is answered with 100000003 from the catch, even when
                // the token is also invalid.
                List<RebackDeviceInfo> device = JsonConvert.DeserializeObject<List<RebackDeviceInfo>>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                bool result = _rebackDeviceInfoService.AddRebackDeviceInfo(device);
                if (!result)
                    return CustomResult.Fail(100000003);
                //发脉冲
                List<int> innerIds = Session.Instance.DictionaeryIps.Keys.ToList();
                // The keys were copied into a list, so the loop walks a snapshot of the ids taken
                // at this moment. If no ids are registered, nothing is sent and the action still
                // returns success.
                foreach (int id in innerIds)
                {
                    // An exception from one send ends the loop and goes to the catch, so the
                    // caller gets a failure although the service call already returned true.
                    SocketServerHelper.Instance.SendMessage("FF1001", id);
                }
                // The payload is the service's bool, which is always true at this point.
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加文档信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改任务派发后的设备任务
        /// </summary>
        [HttpPost]
        public CustomResult ModifyRebackDeviceInfo(QueryParam param)
        {
            try
            {
                // Same order as the add action: deserialize, check the token, call the service,
                // then send the same "FF1001" message to the registered ids.
                List<RebackDeviceInfo> device = JsonConvert.DeserializeObject<List<RebackDeviceInfo>>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                bool result = _rebackDeviceInfoService.ModifyRebackDeviceInfo(device);
                if (!result)
                    return CustomResult.Fail(100000003);
                //发脉冲
                List<int> innerIds = Session.Instance.DictionaeryIps.Keys.ToList();
                foreach (int id in innerIds)
                {
                    SocketServerHelper.Instance.SendMessage("FF1001", id);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加文档信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 任务派发中设备任务的分页查询
        /// </summary>
        [HttpGet]
        public CustomResult GetRebackDeviceInfosByPage(int pageIndex, int pageSize, int type, int fkId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int totalCount = 0;
                // totalCount is filled by the service through the out parameter. A null sequence
                // is the only result treated as failure; an empty one is returned as a successful
                // page with zero items.
                IEnumerable<RebackDeviceInfo> infos = _rebackDeviceInfoService.GetRebackDeviceInfosByPage(pageIndex, pageSize, type, fkId, out totalCount);
                if (infos == null)
                    return CustomResult.Fail(100000003);
                // The second argument is counted from the returned sequence and the third comes
                // from the service. For example, 4 items returned with a service total of 24 gives
                // pageIndex, 4, 24.
                return CustomResult.Success(pageIndex, infos.Count(), totalCount, infos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询文档信息时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }

        }


        /// <summary>
        /// 根据维修设备人员和时间来统计工作台使用次数
        /// </summary>
        [HttpGet]
        public CustomResult GetRepairStaticInfos(int pageIndex, int pageSize, int statickey, DateTime startTime, DateTime endtime, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                int totalCount = 0;
                // statickey, startTime and endtime are passed to the service unchanged. The result
                // is handled like the device task page above: null means failure, and any other
                // sequence is returned with its count and total.
                IEnumerable<RepairStaticInfo> infos = _rebackDeviceInfoService.GetRepairStaticInfos(pageIndex, pageSize, statickey, startTime, endtime, out totalCount);
                if (infos == null)
                    return CustomResult.Fail(100000003);
                return CustomResult.Success(pageIndex, infos.Count(), totalCount, infos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询文档信息时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }

        }
    }
}
