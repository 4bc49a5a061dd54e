/*
 * Serves contract records over Web API: paged, by number, all, not-yet-concluded and by id
 * queries, plus add, modify, delete, conclude and cancel-conclude. Each action checks the token
 * with Session.Instance.CheckeToken, calls the IContractService in projectService and wraps the
 * outcome in CustomResult, using 100000005 for token failures and 100000003 for other failures and
 * caught exceptions, which are logged first. Read actions rewrite a Concludingdate that is null or
 * 1900-01-01 to DateTime.MinValue before returning, and 1900-01-01 is the value
 * CancelConcludingContractInfo stores. Each successful write sends a fixed message through
 * SocketServerHelper to every key of Session.Instance.DictionaeryIps.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using System;
using System.Linq;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    public class ContractController : ApiController
    {
        /// <summary>
        /// Despite its name this holds the contract service; every action of this controller
        /// instance uses it.
        /// </summary>
        private IContractService projectService = new ContractService();
        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyWord"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetContractInfosByPage(int pageIndex, int pageSize, string keyWord,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                int totalCount = 0;
                // totalCount starts at 0 and is filled by the service through the out parameter;
                // keyWord is passed on as given, including null.
                var contractInfos = projectService.QueryContractInfosByPage(pageIndex, pageSize, keyWord, out totalCount);
                if (contractInfos == null) return CustomResult.Fail(100000003);

                // A contract stored with 1900-01-01, as written by a cancel, and one with no date
                // both reach the client as DateTime.MinValue (0001-01-01), so clients see a single
                // value for either case.
                foreach (var item in contractInfos)
                {
                    if (item.Concludingdate == new DateTime(1900, 1, 1) || item.Concludingdate == null)
                        item.Concludingdate = DateTime.MinValue;
                }
                // contractInfos.Count() is the size of this page, while totalCount is the overall
                // count reported by the service.
                return CustomResult.Success(pageIndex, contractInfos.Count(), totalCount, contractInfos, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询合同数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据编号查询
        /// </summary>
        /// <param name="no"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetContractInfoByNo(string no, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                var contractInfo = projectService.GetContractInfoByNo(no);
                // The failure message names the requested number so the client can tell which
                // lookup missed.
                if (contractInfo == null)
                    return CustomResult.Fail(100000003, $"没有找到编码为{no}的合同");

                // Same normalization as in the list actions, applied to the single record before
                // it is returned.
                if (contractInfo.Concludingdate == new DateTime(1900, 1, 1) || contractInfo.Concludingdate == null)
                    contractInfo.Concludingdate = DateTime.MinValue;

                return CustomResult.Success(contractInfo, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据编号获取合同信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 获取所有合同信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetAllContractInfos(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                var contractInfos = projectService.GetAllContractInfos();
                // Only null is failure; an empty list passes through the loop untouched and
                // returns success.
                if (contractInfos == null) return CustomResult.Fail(100000003);

                foreach (var item in contractInfos)
                {
                    if (item.Concludingdate == new DateTime(1900, 1, 1) || item.Concludingdate == null)
                        item.Concludingdate = DateTime.MinValue;
                }
                return CustomResult.Success(contractInfos, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取所有合同信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 获取所有未结题合同信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetAllContractInfosOfNoConcluded(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                var contractInfo = projectService.GetAllContractInfosOfNoConcluded();
                if (contractInfo == null) return CustomResult.Fail(100000003);

                // Records in this list still pass through the date normalization, so a null or
                // 1900-01-01 date is returned as DateTime.MinValue.
                foreach (var item in contractInfo)
                {
                    if (item.Concludingdate == new DateTime(1900, 1, 1) || item.Concludingdate == null)
                        item.Concludingdate = DateTime.MinValue;
                }
                return CustomResult.Success(contractInfo, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取所有未结题合同信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据Id查询
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetContractInfoById(int id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                var contractInfo = projectService.GetContractInfoById(id);
                // A missing id fails with a message naming it; the date is only normalized for a
                // record that was found.
                if (contractInfo == null)
                    return CustomResult.Fail(100000003, $"没有找到Id为{id}的合同");

                if (contractInfo.Concludingdate == new DateTime(1900, 1, 1) || contractInfo.Concludingdate == null)
                    contractInfo.Concludingdate = DateTime.MinValue;

                return CustomResult.Success(contractInfo, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据id获取合同信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 添加合同
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddContractInfo(QueryParam param)
        {
            try
            {
                // Data is deserialized before the token is checked, so malformed JSON throws into
                // the catch and yields 100000003 rather than the token error.
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ContractInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // Contract numbers are kept unique: an existing No rejects the add before anything
                // is written.
                if (projectService.IsHaveContractInfo(m.No))
                    return CustomResult.Fail(100000003, $"已经存在编号为{m.No}的合同了");

                var i = projectService.AddContractInfo(m);
                if (!i)
                    return CustomResult.Fail(100000003);

                // Keys.ToList() copies the keys first, so the loop walks a fixed list even if the
                // dictionary changes while messages go out; the broadcast runs only after the add
                // has succeeded.
                foreach (var item in Session.Instance.DictionaeryIps.Keys.ToList())
                {
                    SocketServerHelper.Instance.SendMessage("FF0801", item);
                }

                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加合同信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改合同信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyContractInfo(QueryParam param)
        {
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ContractInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // The stored record is loaded so its current number can be compared with the
                // submitted one.
                var contractInfo = projectService.GetContractInfoById(m.Id);
                // The uniqueness check runs only when the number changes, so a contract may keep
                // its own number without being rejected as a duplicate.
                if (!m.No.Equals(contractInfo.No) && projectService.IsHaveContractInfo(m.No))
                    return CustomResult.Fail(100000003, $"已经存在编号为{m.No}的合同了");

                var i = projectService.ModifyContractInfo(m);
                if (!i)
                    return CustomResult.Fail(100000003);
                // Clients are notified only after ModifyContractInfo has returned true.
                foreach (var item in Session.Instance.DictionaeryIps.Keys.ToList())
                {
                    SocketServerHelper.Instance.SendMessage("FF0802", item);
                }

                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改合同信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 删除合同信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteContractInfos(QueryParam param)
        {
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<ContractInfo>>(param.Data.ToString());
                var token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // Every id is checked before the delete call, so one unknown id fails the whole
                // request, naming that id, and nothing is removed; an empty list skips straight to
                // DeleteContractInfo.
                foreach (var item in m)
                {
                    if (projectService.GetContractInfoById(item.Id) == null)
                        return CustomResult.Fail(100000003, $"没找到id为{item.Id}的合同");
                }
                var i = projectService.DeleteContractInfo(m);
                if (!i)
                    return CustomResult.Fail(100000003);

                // The delete notification is sent once per key, regardless of how many contracts
                // were removed.
                foreach (var item in Session.Instance.DictionaeryIps.Keys.ToList())
                {
                    SocketServerHelper.Instance.SendMessage("FF0803", item);
                }

                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除合同信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 合同结题
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ConcludingContractInfo(QueryParam param)
        {
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ContractInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // The conclusion date is the server's current local time, overwriting any date the
                // client sent.
                m.Concludingdate = System.DateTime.Now;
                // The same Concluding call is used by CancelConcludingContractInfo; only the date
                // set beforehand differs.
                bool i = projectService.Concluding(m);
                if (!i)
                    return CustomResult.Fail(100000003);

                foreach (var item in Session.Instance.DictionaeryIps.Keys.ToList())
                {
                    // The contract id is appended to the message, so id 42 gives "FF290142"; the
                    // cancel path sends FF2900 plus the id instead.
                    SocketServerHelper.Instance.SendMessage($"FF2901{m.Id}", item);
                }
                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "合同结题时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 取消合同结题
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult CancelConcludingContractInfo(QueryParam param)
        {
            try
            {
                var m = Newtonsoft.Json.JsonConvert.DeserializeObject<ContractInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);

                // 1900-01-01 is the value the read actions normalize to DateTime.MinValue, so a
                // cancelled contract reads back with the same date as one never concluded.
                m.Concludingdate = new System.DateTime(1900, 1, 1);
                bool i = projectService.Concluding(m);
                if (!i)
                    return CustomResult.Fail(100000003);

                foreach (var item in Session.Instance.DictionaeryIps.Keys.ToList())
                {
                    // The message carries the contract id appended to FF2900, mirroring the
                    // conclude broadcast.
                    SocketServerHelper.Instance.SendMessage($"FF2900{m.Id}", item);
                }
                return CustomResult.Success(i, "");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "合同结题时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }

        }
    }
}
