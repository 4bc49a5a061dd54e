/*
 * Web API endpoints that save, change the status of, read one of, and page through repair-platform
 * car configuration records. Each record is keyed by a repair order or task id together with a
 * configuration type. Every action checks the session token through Session.Instance, then calls
 * the single service instance this controller creates, and wraps the outcome in CustomResult. Any
 * exception is logged and returned as code 100000003 with the exception message.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 维修平台车辆配置控制器
    /// </summary>
    public class RepairPlatformCarInfoConfigController : ApiController
    {
        /// <summary>
        /// 维修平台车辆配置数据服务接口
        /// </summary>
        IRepairPlatformCarInfoConfigService repairPlatformCarInfoConfigService = new RepairPlatformCarInfoConfigService();

        /// <summary>
        /// 保存维修车辆配置信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult SaveRepairPlatformCarInfoConfigInfo(QueryParam param)
        {
            // The payload is deserialized before the token is checked, so malformed Data throws
            // into the catch and yields 100000003 with the parser message rather than the token
            // failure 100000005.
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<RepairPlatformCarInfoConfigInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                int result = -1;

                // The (RepairOrderOrTaskId, Type) pair identifies a record, so an existing pair is
                // modified and an unknown pair is added; the lookup and the write are two separate
                // service calls.
                if (repairPlatformCarInfoConfigService.IsHave(m.RepairOrderOrTaskId, m.Type))
                {
                    result = repairPlatformCarInfoConfigService.ModifyRepairPlatformCarInfoConfigInfo(m);
                }
                else
                {
                    result = repairPlatformCarInfoConfigService.AddRepairPlatformCarInfoConfigInfo(m);
                }

                // Only a negative service result counts as failure; 0 or any positive value passes
                // and is returned as the success payload.
                if (result < 0)
                {
                    return CustomResult.Fail(100000003);
                }



                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "保存维修车辆配置信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改维修车辆配置状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangeRepairPlatformCarInfoStatus(QueryParam param)
        {
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<RepairPlatformCarInfoConfigInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // A status change applies only to an existing (id, type) pair, so a missing record
                // fails with 100000003 before ChangeStatus is ever called.
                if (!repairPlatformCarInfoConfigService.IsHave(m.RepairOrderOrTaskId, m.Type))
                {
                    return CustomResult.Fail(100000003);
                }

                var result = repairPlatformCarInfoConfigService.ChangeStatus(m);
                // ChangeStatus reports a bool; false becomes a failure and true is sent back as
                // the success payload.
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "修改维修车辆配置状态时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据维修单和类型查询
        /// </summary>
        /// <param name="repairOrderOrTaskId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetRepairPlatformCarInfoConfigInfo(int repairOrderOrTaskId, RepairPlatformCarInfoConfigType type,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                RepairPlatformCarInfoConfigInfo m = repairPlatformCarInfoConfigService.GetRepairPlatformCarInfoConfigInfo(repairOrderOrTaskId, type);
                // A null lookup means this pair has no configuration, and it is reported as a
                // failure with a message rather than as an empty success.
                if (m == null)
                {
                    return CustomResult.Fail(100000003, "该维修单没有维修车辆配置信息");
                }

                return CustomResult.Success(m);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"根据id获取维修车辆配置信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 分页查询维修端已经保存的维修车辆配置管理
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="platformConfigId"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetRepairPlatformCarInfoConfigInfosOfRepairBypage(int pageIndex, int pageSize, int platformConfigId,string token)
        {
            try {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int count = 0;
                // The service returns only the requested page in list and reports the total number
                // of matching rows through the out parameter count.
                IEnumerable<RepairPlatformCarInfoConfigInfo> list = repairPlatformCarInfoConfigService.GetRepairPlatformCarInfoConfigInfosOfRepairBypage(pageIndex, pageSize, platformConfigId,out count);

                if (list == null)
                {
                    return CustomResult.Fail(100000003);
                }

                // list.Count() is the number of rows on this page, while count is the overall
                // total, so the client gets both page size and total.
                return CustomResult.Success(pageIndex, list.Count(), count, list);

            }
            catch (Exception ex) {
                LogHelper.WriteLog(LogLevelEnum.ERROR, $"根据id获取维修车辆配置信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
    }
}
