/*
 * Serves purchase-plan operations over ASP.NET Web API: adding, editing, deleting and re-statusing
 * plans and their device lines, paged and filtered searches, a stored start date for purchased
 * devices, and add/delete/modify/query of device status steps. Each action checks the caller's
 * token through the shared Session.Instance before it calls the service or the config helper, and
 * wraps the outcome in a CustomResult. POST actions read a QueryParam whose Data is JSON turned
 * into a model with Json.NET, and GET actions take plain query-string values. New plans are
 * numbered by CreateLocalNo, which builds on today's highest number from the service.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web.Http;
using System.Collections.Generic;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>    采购计划任务API接口</summary>
    public class PurchasePlanController : ApiController
    {
        /// <summary>采购计划任务服务接口    /// </summary>
         IPurchasePlanService _purchasePlanService = new PurchasePlanService();

        IStockService stockService = new StockService();

        /// <summary>    添加采购单</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddPurchasePlanInfo(QueryParam param)
        {
            try
            {

                // Data is parsed before the token is checked, so missing or malformed Data throws
                // into the catch block and returns a Fail result with the exception message, not
                // NotAuth.
                var model = JsonConvert.DeserializeObject<PurchasePlanInfo>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                // A failed check returns before numbering, so an unauthenticated call never
                // reaches the service lookup inside CreateLocalNo.
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                //后台生成编号
                model.No = CreateLocalNo();

                // The generated number is today's highest plus one, so this check rejects the
                // request only when that exact number is already stored.
                if (_purchasePlanService.IsHavePurchasePlanInfoOfNo(model.No))
                {
                    return CustomResult.Fail(ResultCode.Fail, string.Format("已经存在编号为{0}的采购单了", model.No));
                }

                // A null return is the only failure signal from the service; on success the
                // returned entity, not the submitted model, is sent back to the client.
                PurchasePlanInfo entity = _purchasePlanService.AddPurchasePlanInfo(model);

                if (entity == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(entity);

            }
            catch (Exception ex)
            {
                // Any exception here, whether from parsing, numbering or the service, is logged at
                // Error level and its message goes back to the client with a Fail code.
                LogHelper.WriteLog(LogLevelEnum.Error, "添加采购计划时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>编号生成规则：CG+YYYY+MM+DD+999 </summary>
        /// <returns></returns>
        private string CreateLocalNo()
        {
            // The number is "CG" plus a four-digit year, two-digit month, two-digit day and a
            // sequence of at least three digits, restarting at 1 each day. For example, if today's
            // highest number ends in "007", the new number ends in "008", and if there is none yet
            // it ends in "001".
            int nMaxNo = 1;//购采编号

            //查询当天采购计划查后一序号
            var partCgNo = _purchasePlanService.GetPurchaseMaxNoOfToday();

            //当月
            int nMonth = DateTime.Now.Month;
            // Month and day are zero-padded to two digits so the prefix before the sequence is
            // always ten characters ("CG" 2 + year 4 + month 2 + day 2), which the Substring(10)
            // call below depends on.
            string sMonth = nMonth < 10 ? string.Format("0{0}", nMonth) : nMonth.ToString();

            //当天
            int nDay = DateTime.Now.Day;
            string sDay = nDay < 10 ? string.Format("0{0}", nDay) : nDay.ToString();

            nMaxNo = 1;
            string strCurrentNo = "";

            // A null or empty result means no plan has been numbered today, so the sequence stays
            // at 1.
            if (!string.IsNullOrEmpty(partCgNo))
            {
                // Everything after the ten-character prefix is read as the last sequence: a tail
                // of "042" gives 42, so nMaxNo becomes 43. A tail that is not numeric makes
                // int.Parse throw, and that surfaces through the caller's catch block.
                nMaxNo = int.Parse(partCgNo.Substring(10)) + 1;
            }

            // Pads the sequence to three digits: 5 becomes "005" and 43 becomes "043". Values of
            // 100 to 999 are written unchanged, and 1000 or more gives four or more digits, which
            // makes the number longer.
            strCurrentNo = nMaxNo < 10 ? string.Format("00{0}", nMaxNo) : nMaxNo < 100 ? string.Format("0{0}", nMaxNo) : nMaxNo.ToString();

            // Year, month and day all come from DateTime.Now, the server's local clock.
            return string.Format("CG{0}{1}{2}{3}", DateTime.Now.Year, sMonth, sDay, strCurrentNo);
        }


        /// <summary>    修改采购单</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyPurchasePlanInfo(QueryParam param)
        {
            try
            {
                // Data must hold a single plan. It is parsed before the token check, like in the
                // add action.
                var model = JsonConvert.DeserializeObject<PurchasePlanInfo>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                // The service's boolean is the only outcome: false maps to a Fail with no message,
                // and true is echoed back as the success payload.
                bool result = _purchasePlanService.ModifyPurchasePlanInfo(model);

                if (!result)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(result);

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改采购计划时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>删除采购单</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeletePurchasePlanInfos(QueryParam param)
        {
            try
            {
                // For this delete, Data must be a JSON array of plans, not a single object, so
                // several plans can be removed in one call.
                var lstEntitys = JsonConvert.DeserializeObject<List<PurchasePlanInfo>>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                // The second argument is true only when the request's UserId is exactly -1; any
                // other value, including 0, passes false.
                bool result = _purchasePlanService.DeletePurchasePlanInfos(lstEntitys, param.UserId == -1 ? true : false);

                if (!result)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(result);

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除采购计划时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }


        /// <summary>改变采购计划状态</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangePurchasePlanInfoStatus(QueryParam param)
        {
            try
            {
                var model = JsonConvert.DeserializeObject<PurchasePlanInfo>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                // The whole plan model from Data goes to the service unchanged; false becomes a
                // Fail with no message.
                bool result = _purchasePlanService.ChangePurchasePlanInfoStatus(model);

                if (!result)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(result);

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "改变采购计划状态时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }


        /// <summary>改变采购计划物资状态</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangePurchasePlanDeviceStatus(QueryParam param)
        {
            try
            {
                // The device-level actions parse PurchasePlanDeviceInfo rather than
                // PurchasePlanInfo, so Data must describe one device line of a plan.
                var model = JsonConvert.DeserializeObject<PurchasePlanDeviceInfo>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                bool result = _purchasePlanService.ChangePurchasePlanDeviceStatus(model);

                if (!result)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(result);

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "改变采购计划物资状态时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>改变采购计划物资内容</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyPurchasePlanDeviceInfo(QueryParam param)
        {
            try
            {
                var model = JsonConvert.DeserializeObject<PurchasePlanDeviceInfo>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                // This action and the status change above read the same model type and differ only
                // in which service method they call.
                bool result = _purchasePlanService.ModifyPurchasePlanDeviceInfo(model);

                if (!result)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(result);

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "改变采购计划物资内容时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>分页查询所有采购</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult GetPurchasePlanInfosByPage(QueryParam param)
        {
            try
            {
                // Here the parsed plan serves as a filter for the paged search. Page index, page
                // size and user id come from QueryParam itself, not from Data.
                var model = JsonConvert.DeserializeObject<PurchasePlanInfo>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                // totalCount is filled through the service's out parameter with the number of
                // matches across all pages.
                int totalCount = 0;

                var entitys = _purchasePlanService.GetPurchasePlanInfosByPage(param.pageIndex, param.pageSize, model, param.UserId, out totalCount);

                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                // The second value is the size of the returned page, while totalCount is the
                // overall match count. If the service returns 5 items out of 45 matches, the
                // result carries 5 and 45.
                return CustomResult.Success(param.pageIndex, entitys.Count(), totalCount, entitys);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "高级查询采购计划时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>分页查询所有采购</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetPurchasePlanInfosByPage(int pageIndex, int pageSize, string keyWord, int loginId, string token)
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

                // This GET overload shares the action name with the POST search above but filters
                // by a keyword string and reads login id and token from the query string.
                var entitys = _purchasePlanService.GetPurchasePlanInfosByPage(pageIndex, pageSize, keyWord, loginId, out totalCount);

                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(pageIndex, entitys.Count(), totalCount, entitys);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询采购计划时异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>分页查询所有采购物资（New）</summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyWord"></param>
        /// <param name="loginId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetPurchasePlanDeviceInfos(int pageIndex, int pageSize, string keyWord, int loginId, string token)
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

                // This is the keyword-based GET form of the device search, and the POST overload
                // below takes a PurchasePlanDeviceInfo filter instead.
                var entitys = _purchasePlanService.GetPurchasePlanDeviceInfos(pageIndex, pageSize, keyWord, loginId, out totalCount);

                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(pageIndex, entitys.Count(), totalCount, entitys);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询所有采购物资时异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>高级查询采购计划所有物资</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult GetPurchasePlanDeviceInfos(QueryParam param)
        {
            try
            {
                var model = JsonConvert.DeserializeObject<PurchasePlanDeviceInfo>(param.Data.ToString());

                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                int totalCount = 0;

                // The parsed device model is the filter; paging values and user id come from
                // QueryParam, as in the plan search.
                var entitys = _purchasePlanService.GetPurchasePlanDeviceInfos(param.pageIndex, param.pageSize, model, param.UserId, out totalCount);

                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(param.pageIndex, entitys.Count(), totalCount, entitys);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "高级查询采购计划所有物资时发生异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary> 物资管理多条件查询（New）</summary>
        /// <param name="keyword"></param>
        /// <param name="staffId"></param>
        /// <param name="minDt"></param>
        /// <param name="maxDt"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult MultiQuery(string keyword, int staffId, DateTime minDt, DateTime maxDt, string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }
                // keyword, staff id and both date bounds are passed to the service unchanged, with
                // no paging, so the whole result list is returned at once.
                var entitys = _purchasePlanService.MultiQuery(keyword, staffId, minDt, maxDt);
                if (entitys == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }

                return CustomResult.Success(entitys);
            }
            catch (Exception ex)
            {
                // Unlike most actions here, an exception is only printed to the console and
                // rethrown, so the client receives the Web API framework's error response rather
                // than a CustomResult.
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary> 根据Id查询采购计划</summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetPurchasePlanInfosbyPlanId(int id, string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                var entity = _purchasePlanService.GetPurchasePlanInfosbyPlanId(id);

                // A null result is returned as a Fail with no message, so a missing plan and a
                // failed lookup look the same to the client.
                if (entity == null)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }
                return CustomResult.Success(entity);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id查询采购计划时异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }


        /// <summary>设置已购物资开始时间</summary>
        /// <param name="StartDate"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult SetPurchaseDeviceScope(DateTime StartDate, string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }

                // The date is stored as text under the config key PurchasedDeviceStartDate.
                // ToShortDateString follows the server's current culture, so the stored format
                // depends on that setting. A false result from SetServiceConfig becomes a Fail.
                if (CommonHelper.Instance.SetServiceConfig("PurchasedDeviceStartDate", StartDate.ToShortDateString()))
                {
                    return CustomResult.Success(true);
                }
                else {
                    return CustomResult.Fail(ResultCode.Fail);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id查询采购计划时异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        /// <summary>获取已购物资开始时间</summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetPurchaseDeviceScope(string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }
                // The stored string is returned as is, without parsing it back to a date, so
                // clients get the exact text that SetPurchaseDeviceScope wrote.
                var result = CommonHelper.Instance.GetServiceConfig("PurchasedDeviceStartDate");
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id查询采购计划时异常", ex);
                return CustomResult.Fail(ResultCode.Fail, ex.Message);
            }
        }

        #region 采购物资状态步骤
        /// <summary> 添加采购计划物资状态</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddPurchasePlanDeviceStatu(QueryParam param)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }
                // In the status-step actions the token is checked before Data is parsed, so an
                // invalid token returns NotAuth even when Data is malformed.
                var model = JsonConvert.DeserializeObject<Entity.PurchasePlanDeviceStatu>(param.Data.ToString());

                int result = _purchasePlanService.AddPurchasePlanDeviceStatu(model);

                // Any result of zero or below is reported with code -1 and a message saying the
                // same step level already exists; a positive value is returned as the success
                // payload.
                if (result <= 0)
                {
                    return CustomResult.Fail(-1, "已存在相同的步骤级");
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary> 删除采购计划物资状态</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeletePurchasePlanDeviceStatu(QueryParam param)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }
                var model = JsonConvert.DeserializeObject<Entity.PurchasePlanDeviceStatu>(param.Data.ToString());
                int result = _purchasePlanService.DeletePurchasePlanDeviceStatu(model);

                // Only a negative count fails. Zero, for example when nothing matched, is still
                // returned as success with 0 as the payload.
                if (result < 0)
                {
                    return CustomResult.Fail(ResultCode.Fail);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary> 修改采购计划物资状态</summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyPurchasePlanDeviceStatu(QueryParam param)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(param.Token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }
                var model = JsonConvert.DeserializeObject<Entity.PurchasePlanDeviceStatu>(param.Data.ToString());

                bool result = _purchasePlanService.ModifyPurchasePlanDeviceStatu(model);
                if (result)
                {
                    return CustomResult.Success(result);
                }
                // A false result is reported with code -1, a message about a duplicate name or
                // level, and the false value as its payload.
                return CustomResult.Fail(-1, "已存在同名或同等级状态", result);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary> 查询采购计划物资状态</summary>
        /// <param name="key"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult QueryPurchasePlanDeviceStatu(string key, string token)
        {
            try
            {
                //安全验证
                bool checkToken = Session.Instance.CheckeToken(token);
                if (!checkToken)
                {
                    return CustomResult.Fail(ResultCode.NotAuth, "安全验证失败，请重新登录");
                }
                // The service result is returned without a null check, so even a null result is
                // reported as success.
                return CustomResult.Success(_purchasePlanService.QueryPurchasePlanDeviceStatu(key));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }
        #endregion
    }
}
