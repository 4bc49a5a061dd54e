/*
 * Serves stock-in documents over ASP.NET Web API: saving, deleting and fetching a stock-in record,
 * paged lists of accepted devices and of stock-in documents, and a paged in/out log per material
 * number. Each action checks the token through the shared Session.Instance, then calls either the
 * stock service or the stock management service held in the two fields, and wraps the result in a
 * CustomResult. Exceptions are logged at Error level and returned as a Fail result carrying the
 * exception message.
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
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 入库API控制器
    /// </summary>
    public partial class StockController : ApiController
    {
        /// <summary>设备入库单服务接口</summary>
        private IStockService _stockService = new StockService();

        /// <summary>设备入库服务接口</summary>
        private IStockManagementService _stockManageService = new StockManagementService();

        /// <summary>添加设备入库单</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult EditStockInfo(QueryParam param)
        {
            try
            {
                // Data is parsed before the token check, so malformed JSON ends in the catch block
                // with a Fail result rather than NotAuth.
                var model = JsonConvert.DeserializeObject<StockInfo>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                // The service returns only a boolean. On success the response carries model.Id as
                // it stands after the service call, and that is the only identifier the client
                // receives.
                if (_stockService.EditStockInfo(model))
                {
                    return CustomResult.Success(model.Id);
                }
                return CustomResult.Fail(ResultCode.Fail);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加入库单时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary> 根据Id删除入库单</summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult DeleteStockById(int id, string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                // The service's boolean decides the result: false becomes a Fail with no message,
                // and true is echoed back as the payload.
                bool result = _stockService.DeleteStockById(id);
                if (!result)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除入库单时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>根据Id查询入库单</summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetStockById(int id, string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                var entity = _stockService.GetStorageById(id);
                // A null entity is returned as a Fail with no message, so a missing record and a
                // failed query look the same to the client.
                if (entity == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(entity);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据编号查询入库单时异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>查询所有已验收设备及入库信息</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult GetAcceptancePlanDeviceInfosPages(QueryParam param)
        {
            try
            {
                List<Object> searchConditionDic = null;
                // Data is optional here. When it is null, the service gets a null condition list;
                // otherwise Data must be a JSON array, whose elements stay untyped objects.
                if (param.Data != null)
                {
                    searchConditionDic = JsonConvert.DeserializeObject<List<object>>(param.Data.ToString());
                }
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                int totalCount = 0;
                var entitys = _stockService.GetAcceptancePlanDeviceInfosPages(searchConditionDic, param.pageIndex, param.pageSize, out totalCount);
                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }
                // Both the item count and the message text use the size of the returned page, not
                // totalCount. The sequence is turned into a list separately for each of the two
                // uses.
                return CustomResult.Success(param.pageIndex, entitys.ToList().Count, totalCount, entitys, string.Format("共查询 {0} 条记录", entitys.ToList().Count));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询采购计划时异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>根据ID查询物资已验收信息（包括入库等）</summary>
        /// <param name="acceptanceDeviceId"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetAcceptancEntityById(int acceptanceDeviceId, string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                var entitys = _stockService.GetAcceptanceEntityById(acceptanceDeviceId);
                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(entitys);
            }
            catch (Exception ex)
            {
                // The log text includes the requested id, which ties a failure to one
                // accepted-device record.
                LogHelper.WriteLog(LogLevelEnum.Error, string.Format("根据ID查询物资已验收信息时异常，已验收ID为{0}", acceptanceDeviceId), ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>供应商入库单分页查询</summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyWord"></param>
        /// <param name="loginId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetStockInfosByPage(int pageIndex, int pageSize, string keyWord, int loginId, string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                int totalCount = 0;
                // Paging values and keyword go to the stock service with a literal 0 as its third
                // argument.
                var entitys = _stockService.GetStoragesByPage(pageIndex, pageSize, 0, keyWord, out totalCount);
                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }
                // As above, the count in both the result and the message is the size of this page,
                // while totalCount is the overall match count.
                return CustomResult.Success(pageIndex, entitys.Count(), totalCount, entitys, string.Format("共查询 {0} 条记录", entitys.Count()));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询入库单时异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>根据材料编号分页查询该物资进出库日志，入库ID，出库ID可以判断该物资</summary>
        /// <param name="materielNo">材料编号</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="pageSize">分页大小</param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetStockMaterielOpLogByPage(string materielNo, int pageIndex, int pageSize, string token, int loginId)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                int totalCount = 0;
                // This is the only action that uses the stock management service, and it passes
                // loginId as the last argument, after the out parameter for the total.
                var entitys = _stockManageService.GetStockMaterielOpLogByPage(materielNo, pageIndex, pageSize, out totalCount, loginId);
                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }
                // The second value is the size of the returned page, and totalCount is the number
                // of log entries across all pages.
                return CustomResult.Success(pageIndex, entitys.Count(), totalCount, entitys);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据材料编号分页查询该物资进出库日志，入库ID，出库ID可以判断该物资", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }
    }
}
