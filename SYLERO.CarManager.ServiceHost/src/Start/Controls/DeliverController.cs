/*
 * Serves Web API actions for delivery records and delivery-management tasks. Each action takes
 * either a QueryParam whose Data holds JSON, or plain query values plus a token. Every action
 * checks the token with Session.Instance.CheckeToken, hands the work to the one IDeliverService
 * held in a field, and wraps the outcome in CustomResult: code 100000005 for a rejected token and
 * 100000003 for other failures. POST actions deserialize Data before the token check. Exceptions
 * are logged through LogHelper and returned as 100000003 with their message, except in QueryById,
 * which has no try block.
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
    /// The two GetDeliverManagerInfosByPage overloads differ by HTTP verb and inputs: GET takes
    /// query values, POST takes a QueryParam body.
    /// </summary>
    public class DeliverController : ApiController
    {
        /// <summary>
        /// Created together with the controller and shared by every action of that instance;
        /// nothing here disposes or replaces it.
        /// </summary>
        private IDeliverService _deliverService = new DeliverService();

        #region 发货信息
        /// <summary>
        /// 添加发货信息
        /// </summary>
        /// <param name="param">javascript对象</param>
        /// <returns>成功信息列表</returns>
        [HttpPost]
        public CustomResult AddDeliverInfo(QueryParam param)
        {
            // The try covers deserialization, the token check and the service call, so a malformed
            // body or a null Data ends up as a logged 100000003 failure that carries the exception
            // text.
            try
            {
                // Data is deserialized before the token is checked, so a bad body fails with
                // 100000003 even when the token is also invalid.
                var json = JsonConvert.DeserializeObject<ResDeliverInfo>(param.Data.ToString());

                var bl = Session.Instance.CheckeToken(param.Token);
                // A false token check ends the request with 100000005 before any service call, so
                // nothing is written for a rejected token.
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
               // The service returns the new delivery's id. Only a positive value counts as
               // success and is sent back as result data; 0 or a negative value gives 100000003
               // with no message.
               int deliverId= _deliverService.AddDeliverInfo(json);
                if (deliverId>0)
                {
                    return CustomResult.Success(deliverId, "");
                }
                return CustomResult.Fail(100000003, null);
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加发货信息时发生异常", e);
                // The exception message itself goes back to the caller as the failure text, after
                // it has been logged with the full exception.
                return CustomResult.Fail(100000003, e.Message);
            }
        }

        /// <summary>
        /// 修改产品和发货的关联
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddDeviceAndDeliverInfo(QueryParam param)
        {
            
            try
            {
                // The target delivery id travels in QueryParam's pageIndex field, not in Data;
                // Data carries only the list of ResProductionSystemRecode items to link to it.
                var deliverId = param.pageIndex;
                var json = JsonConvert.DeserializeObject<List<ResProductionSystemRecode>>(param.Data.ToString());

                var bl = Session.Instance.CheckeToken(param.Token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Success comes back as one bool for the whole list, and true is echoed as the
                // result data.
                bool isSuccess = _deliverService.AddDeviceAndDeliverInfo(json, deliverId);

                if (!isSuccess)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(isSuccess, "");
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改产品和发货关联信息时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }


        /// <summary>
        /// 修改发货信息
        /// </summary>
        /// <param name="param">javascript对象</param>
        /// <returns>成功信息列表</returns>
        [HttpPost]
        public CustomResult ModifyDeliverInfo(QueryParam param)
        {
            try
            {
                // Data holds a single ResDeliverInfo, the same shape AddDeliverInfo accepts.
                var json = JsonConvert.DeserializeObject<ResDeliverInfo>(param.Data.ToString());
                var bl = Session.Instance.CheckeToken(param.Token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool isSuccess = _deliverService.ModifyDeliverInfo(json);
                // Here the service answers with a bool, not an id as in AddDeliverInfo.
                if (isSuccess)
                {
                    return CustomResult.Success(isSuccess, "");
                }
                return CustomResult.Fail(100000003, null);
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改发货信息时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }


        /// <summary>
        /// 删除发货记录
        /// </summary>
        /// <param name="param">javascript对象</param>
        /// <returns>成功信息列表</returns>
        [HttpPost]
        public CustomResult DeleteDeliverInfos(QueryParam param)
        {
            try
            {
                // Data is a JSON array of ResDeliverInfo. This action reads only each item's Id
                // before it hands the whole list to the service.
                var json = JsonConvert.DeserializeObject<List<ResDeliverInfo>>(param.Data.ToString());
                var token = param.Token;
                var bl = Session.Instance.CheckeToken(token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Every id is looked up before anything is deleted. The first id with no record
                // stops the request and names that id, so a list with one unknown id deletes
                // nothing. An empty array skips the loop and goes straight to DeleteDeliverInfos.
                // A JSON null leaves json null, the foreach throws, and the catch turns that into
                // 100000003.
                foreach (var item in json)
                {
                    var model = _deliverService.GetCertificateInfoById(item.Id);
                    if (model==null)
                    {
                        return CustomResult.Fail(100000003, String.Format("没找到id为{0}的合格证记录", item.Id));
                    }
                }
                // Reached only after every id in the list was found.
                bool isSuccess = _deliverService.DeleteDeliverInfos(json);
                if (!isSuccess)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(isSuccess, "");
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除发货记录时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }

        /// <summary>
        /// 确认发货记录
        /// </summary>
        /// <param name="param">javascript对象</param>
        /// <returns>成功信息列表</returns>
        [HttpPost]
        public CustomResult SureDeliverInfo(QueryParam param)
        {
            try
            {
                // Data here is a bare JSON number, the id of the delivery record to confirm. A
                // value that is not an integer throws and is reported through the catch.
                var json = JsonConvert.DeserializeObject<int>(param.Data.ToString());
                var token = param.Token;
                var bl = Session.Instance.CheckeToken(token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool isSuccess = _deliverService.SureDeliverInfo(json);
                if (!isSuccess)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(isSuccess, "");
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "确认发货记录时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        /// <summary>
        /// 增加修改发货报告
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddResaveDeliverFiles(QueryParam param)
        {
            try
            {
                // Data is a JSON array of DeliverFileInfo sent to the service as one batch, and
                // its single bool decides the response.
                var json = JsonConvert.DeserializeObject<List<DeliverFileInfo>>(param.Data.ToString());
                var token = param.Token;
                var bl = Session.Instance.CheckeToken(token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool isSuccess = _deliverService.AddResaveDeliverFiles(json);
                if (!isSuccess)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(isSuccess, "");
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "确认发货记录时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }


        /// <summary>
        /// 根据订单ProductionId查询发货储存表记录
        /// </summary>
        /// <returns>成功信息列表</returns>
        [HttpGet]
        public CustomResult GetRecveDeliverFileInfoBy(int productionId, string token)
        {
            try
            {
                var bl = Session.Instance.CheckeToken(token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
               // Only a null list counts as failure; an empty list is returned as success with no
               // rows.
               var list = _deliverService.GetRecveDeliverFileInfoBy(productionId);
                if (list == null)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(list, "");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询发货记录时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }


        /// <summary>
        /// 分页查询发货记录
        /// </summary>
        /// <returns>成功信息列表</returns>
        [HttpGet]
        public CustomResult GetDeliverInfosByPage(int pageIndex, int pageSize,int systemId, string token)
        {
            try
            {
                var bl = Session.Instance.CheckeToken(token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // totalCount is filled through the out parameter. It goes into the paged
                // CustomResult together with pageIndex and result.Count(), which is the number of
                // rows actually returned for this page.
                var totalCount = 0;
                var result = _deliverService.GetDeliverInfosByPage(pageIndex, pageSize,systemId, out totalCount);
                if (result == null)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(pageIndex, result.Count(), totalCount, result, "");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询发货记录时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }

        /// <summary>
        /// 查询产品关联的TestCertificateInfo
        /// </summary>
        /// <param name="reordId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetResDeliverInfos(int reordId, string token)
        {
            try
            {
                var bl = Session.Instance.CheckeToken(token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // reordId is passed unchanged to GetResDeliverInfos, and a null result is the only
                // failure case.
                var result = _deliverService.GetResDeliverInfos(reordId);
                if (result == null)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(result, "");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据reordId查询发货信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }

        [HttpGet]
        public CustomResult QueryById(int Id, string token)
        {
            // This action has no try/catch, so an exception from the token check or the lookup is
            // neither logged nor turned into a CustomResult. It uses the same
            // GetCertificateInfoById lookup that DeleteDeliverInfos uses to check ids.
            var bl = Session.Instance.CheckeToken(token);
            if (!bl)
            {
                return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
            }
            var result = _deliverService.GetCertificateInfoById(Id);
            if (result == null)
            {
                return CustomResult.Fail(100000003, null);
            }
            return CustomResult.Success(result, "");
        }

        #endregion

        #region 发货管理
        /// <summary>
        /// 添加发货管理任务
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddDeliverManagerInfo(QueryParam param)
        {

            try
            {
                // Any No sent by the client is overwritten below. Because that happens after the
                // token check, a number is generated only for accepted requests.
                var json = JsonConvert.DeserializeObject<DeliverManagerInfo>(param.Data.ToString());
                var bl = Session.Instance.CheckeToken(param.Token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // CreateNo reads the existing number from the service and builds the next one. If
                // parsing that number throws, the exception lands in this method's catch and no
                // task is added.
                json.No = CreateNo();
                // The service returns an int. A positive value is sent back as result data; 0 or
                // less is treated as failure.
                int isSuccess = _deliverService.AddDeliverManagerInfo(json);
                if (isSuccess <= 0)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(isSuccess, "");
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加发货管理任务时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }

        /// <summary>
        ///修改发货管理任务
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyDeliverManagerInfo(QueryParam param)
        {

            try
            {
                var json = JsonConvert.DeserializeObject<DeliverManagerInfo>(param.Data.ToString());
                var bl = Session.Instance.CheckeToken(param.Token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                bool isSuccess = _deliverService.ModifyDeliverManagerInfo(json);
                if (!isSuccess)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(isSuccess, "");
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改发货管理任务时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }

        /// <summary>
        /// 删除发货管理任务
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteDeliverManagerInfo(QueryParam param)
        {

            try
            {
                // Data is a JSON array of DeliverManagerInfo, removed as one batch through a
                // single service call.
                var deliverManagerInfoList = JsonConvert.DeserializeObject<List<DeliverManagerInfo>>(param.Data.ToString());
                var bl = Session.Instance.CheckeToken(param.Token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                bool isSuccess = _deliverService.DeleteDeliverManagerInfo(deliverManagerInfoList);
                if (!isSuccess)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(isSuccess, "");
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除发货管理任务时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }


        /// <summary>
        ///修改发货管理任务状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangeStatueDeliverManagerInfo(QueryParam param)
        {

            try
            {
                // Data holds one DeliverManagerInfo that is passed whole to the service; this
                // action only relays the bool it returns.
                var json = JsonConvert.DeserializeObject<DeliverManagerInfo>(param.Data.ToString());
                var bl = Session.Instance.CheckeToken(param.Token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                bool isSuccess = _deliverService.ChangeStatueDeliverManagerInfo(json);
                if (!isSuccess)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(isSuccess, "");
            }
            catch (System.Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改发货管理任务状态时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }


        /// <summary>
        /// 模糊查询发货管理任务信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetDeliverManagerInfosByPage(int pageIndex, int pageSize,int loginStaffId,string keyword, string token)
        {
            try
            {
                var bl = Session.Instance.CheckeToken(token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // Both date arguments are fixed at DateTime.MinValue, so this GET overload passes
                // no caller-chosen dates. loginStaffId and keyword come straight from the query
                // string.
                var result = _deliverService.GetDeliverManagerInfosByPage(pageIndex, pageSize, loginStaffId, keyword, DateTime.MinValue, DateTime.MinValue, out totalCount);
                if (result == null)
                {
                    return CustomResult.Fail(100000003, null);
                }
                // Same paged response shape as GetDeliverInfosByPage: page index, rows on this
                // page, total and the list.
                return CustomResult.Success(pageIndex, result.Count(), totalCount, result, "");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "模糊查询发货管理任务信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }

        /// <summary>
        /// 精确查询发货管理任务信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult GetDeliverManagerInfosByPage(QueryParam param)
        {
            try
            {
                // Data is a DeliverManagerInfo used as the filter. Paging and the user id come
                // from QueryParam's own fields, not from Data.
                var json = JsonConvert.DeserializeObject<DeliverManagerInfo>(param.Data.ToString());
                var bl = Session.Instance.CheckeToken(param.Token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                var result = _deliverService.GetDeliverManagerInfosByPage(json,param.UserId, param.pageIndex, param.pageSize, out totalCount);
                if (result == null)
                {
                    return CustomResult.Fail(100000003, null);
                }
                // Unlike the GET overload, only the list is returned. totalCount is filled by the
                // service but not placed in the response, so callers of this overload get no total
                // or page information.
                return CustomResult.Success(result, "");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "精确查询发货管理任务信息时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        /// <summary>
        /// 根据Id获取发货管理任务详细
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetDeliverManagerInfoById(int id, string token)
        {
            try
            {
                var bl = Session.Instance.CheckeToken(token);
                if (!bl)
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
              // A null result is the only failure case and gives 100000003 with no message.
              var result = _deliverService.GetDeliverManagerInfoById(id);
                if (result == null)
                {
                    return CustomResult.Fail(100000003, null);
                }
                return CustomResult.Success(result, "");
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id获取发货管理任务详细时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// 获取发货管理编号
        /// </summary>
        /// <returns></returns>
        private string CreateNo()
        {
            // The string from GetDeliverManagerInfoOfTadys, when not null or empty, is taken as
            // the previous number. Null or empty starts the sequence at 1.
            var no = _deliverService.GetDeliverManagerInfoOfTadys();
            var month = DateTime.Now.Month;
            // Month and day are zero-padded to two digits, e.g. month 3 becomes "03" and day 12
            // stays "12". With a four-digit year the date part is then always eight characters.
            var nowMonth = month < 10 ? String.Format("0{0}", month) : month.ToString();
            var day = DateTime.Now.Day;
            var nowDay = day < 10 ? String.Format("0{0}", day) : day.ToString();
            int sequence = 1;
            var noStr = "";
            if (!String.IsNullOrEmpty(no))
            {
                // Characters from index 10 onward are read as the sequence, because the prefix
                // built below is "FH" (2) plus year (4), month (2) and day (2), 10 characters in
                // all. For example, a previous number ending in "007" after that prefix parses to
                // 7 and gives sequence 8. A tail that is not an integer makes Int32.Parse throw.
                sequence = Int32.Parse(no.Substring(10)) + 1;
            }
            // The sequence is padded to at least three digits: 8 becomes "008", 42 becomes "042"
            // and 100 stays "100". From 1000 on the field simply grows wider, and Substring(10)
            // still reads it back whole.
            noStr = sequence < 10 ? String.Format("00{0}", sequence) : sequence < 100 ? String.Format("0{0}", sequence) : sequence.ToString();
            // The result is "FH", then the year, the two-digit month and day, then the padded
            // sequence, so the prefix length matches the Substring(10) offset used above.
            return string.Format("FH{0}{1}{2}{3}", DateTime.Now.Year, nowMonth, nowDay, noStr);
        }

    }
}
