/*
 * Serves the stock-handling Web API actions for inbound orders (including the HL-prefixed
 * variant), outbound and borrow orders, stock records and storage positions, inbound attachments,
 * borrow renewal requests and a few lookups. Every public action first checks the caller's token
 * with Session.Instance.CheckeToken and returns code 100000005 with the re-login message if it
 * fails; most then parse param.Data from JSON into an entity, hand it to the shared stockService
 * and wrap the outcome in a CustomResult. New inbound and outbound orders get a dated sequential
 * number. That number is bumped until the service no longer finds it, and only then is the order
 * stored and read back. Status changes save the order, let the service apply the transition, map
 * its return code to a message and write an activity log naming the staff member involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Service;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using Newtonsoft.Json;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// 库存管理
    /// </summary>
    public partial class StockController : ApiController
    {
        /// <summary>
        /// The service is created together with the controller. Web API builds a new controller for
        /// each request, so every request works with its own StockService instance. All order and
        /// stock operations in this class go through it.
        /// </summary>
        private IStockService stockService = new StockService();
        private IUserInfoService userInfoService = new UserInfoService();

        /// <summary>
        /// 添加入库单信息
        /// </summary>
        /// <param name="warehouseInfo"></添加入库单表示类></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddInStorageOrder(QueryParam param)
        {
            try
            {
                // The body arrives as a JSON string in param.Data and is parsed before the token
                // is checked. A malformed body therefore throws, lands in the catch below and is
                // reported as 100000003 with the parser's message, not as a token failure.
                InStorageInfo inStorOrder = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());



                // A rejected token ends the request with code 100000005 before any number is
                // generated or anything is written.
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The No sent by the client is discarded. CreateLocalNo builds a fresh number from
                // the order Type and the current date. CreatDate is then stamped from the server
                // clock, so InintInStorage leaves it alone and only fills the other empty dates.
                inStorOrder.No = CreateLocalNo(inStorOrder.Type);
                inStorOrder.CreatDate = DateTime.Now;
                inStorOrder = InintInStorage(inStorOrder);

                // CreateLocalNo only proposes a number, so the loop re-checks the candidate with
                // IsHaveInStorage until no stored order has it. Each pass parses just the final
                // character and replaces it with that digit plus one, so a number ending in 007 is
                // tried next as one ending in 008.
                while (this.stockService.IsHaveInStorage(inStorOrder.No))//判断本地编号是否已经存在编号里
                {
                    string str = string.Empty;
                    str = inStorOrder.No.Substring(inStorOrder.No.Length - 1);
                    str = (int.Parse(str) + 1).ToString();
                    string newNo = inStorOrder.No.Substring(0, inStorOrder.No.Length - 1);
                    newNo += str;
                    inStorOrder.No = newNo;
                }

                // AddInStorageInfo returns the new record's id. Here 0 is the only value treated
                // as failure, and the client then gets the bare code 100000003.
                int id = this.stockService.AddInStorageInfo(inStorOrder);
                if (id == 0)
                {
                    return CustomResult.Fail(100000003);
                }
                // The stored order is read back by id, so the client receives what the service
                // persisted, including the final No settled on by the loop above, rather than the
                // object it sent.
                return CustomResult.Success(this.stockService.GetInStorageById(id));
            }
            catch (Exception ex)
            {
                // Any exception in parsing, numbering or saving is logged at ERROR level, and its
                // message is returned with code 100000003. The action itself never throws to the
                // caller.
                LogHelper.WriteLog(LogLevelEnum.ERROR, "添加入库订单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// Builds an inbound number from a two-letter prefix, the four-digit year, the two-digit
        /// month and day, and a counter of at least three digits. The counter continues from the
        /// number returned by GetInStoragesOfTadys, and starts at 1 when that is null or empty. The
        /// result is only a candidate: AddInStorageOrder still checks it against stored orders.
        /// </summary>
        private string CreateLocalNo(int type)
        {
            int index = 1;
            // The returned number is expected to use the same layout, two letters plus eight date
            // digits. That layout is what lets Substring(10) below isolate its counter.
            string maxNoToday = this.stockService.GetInStoragesOfTadys();
            int month = DateTime.Now.Month;
            // Month and day are zero-padded to two digits, so month 3 becomes "03" and day 11
            // stays "11". This keeps the date part at a fixed eight characters including the year.
            string month_str = month < 10 ? string.Format("0{0}", month) : month.ToString();
            int day = DateTime.Now.Day;
            string day_str = day < 10 ? string.Format("0{0}", day) : day.ToString();
            index = 1;
            string index_str = "";
            if (!string.IsNullOrEmpty(maxNoToday))
            {
                // Everything after the first ten characters is parsed as the counter and
                // incremented, so a suffix of "041" gives index 42. A suffix that is not a valid
                // integer throws FormatException, which AddInStorageOrder reports through its
                // catch.
                index = int.Parse(maxNoToday.Substring(10)) + 1;
            }
            // Pads to at least three digits: 7 becomes "007", 42 becomes "042", and 123 or 1000
            // are used as they are.
            index_str = index < 10 ? string.Format("00{0}", index) : index < 100 ? string.Format("0{0}", index) : index.ToString();
            // Type 1 gives the HL prefix; every other Type value, including 0, gives RK.
            if (type == 1)//如果是还料入库
            {
                return string.Format("HL{0}{1}{2}{3}", DateTime.Now.Year, month_str, day_str, index_str);
            }
            else
            {
                return string.Format("RK{0}{1}{2}{3}", DateTime.Now.Year, month_str, day_str, index_str);
            }
        }

        /// <summary>
        /// 修改入库订单信息
        /// </summary>
        /// <param name="warehouseInfo"></修改入库信息表示类></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyInStorageOrder(QueryParam param)
        {
            try
            {
                // Unlike AddInStorageOrder, this keeps the No the client supplied. Renaming an
                // order is allowed as long as the new number is unused.
                InStorageInfo inStorOrder = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Fills DateTime.MinValue dates and an early QualityDate before the update, using
                // the same normalization as when adding.
                inStorOrder = InintInStorage(inStorOrder);

                // The stored version is loaded by Id so the number comparison below can tell a
                // rename from an unchanged number.
                InStorageInfo oldOrder = this.stockService.GetInStorageById(inStorOrder.Id);
                // Only a changed number is checked for duplicates. Without the Equals test, the
                // order's own stored record would match IsHaveInStorage and every edit that kept
                // the number would be refused. Renaming to a number another order already uses
                // fails with a message naming that number.
                if (!inStorOrder.No.Equals(oldOrder.No) && this.stockService.IsHaveInStorage(inStorOrder.No))
                {
                    return CustomResult.Fail(100000003, string.Format("已经存在编号为{0}的入库单了了", inStorOrder.No));

                }
                // The bool from ModyfyInStorage is both the failure test and the success payload,
                // so a successful response always carries true.
                bool flag = this.stockService.ModyfyInStorage(inStorOrder);
                if (!flag)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(flag);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "修改入库单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 删除入库订单信息
        /// </summary>
        /// <param name="param.Data"></添加入库单Id列表></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteInStorageOrder(QueryParam param)
        {
            try
            {
                // The body is a JSON array of order objects. Only their Id values are used for the
                // existence check, and the whole list is passed on to DeleteInStorage.
                List<InStorageInfo> instorageIds = JsonConvert.DeserializeObject<List<InStorageInfo>>(param.Data.ToString());

                string token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Every id is verified before anything is deleted. One unknown id anywhere in the
                // list stops the whole request with a message naming the first missing id, and
                // DeleteInStorage is never called. An empty array skips the loop and goes straight
                // to DeleteInStorage.
                foreach (var instorageId in instorageIds)
                {
                    if (this.stockService.GetInStorageById(instorageId.Id) == null)
                    {
                        return CustomResult.Fail(100000003, string.Format("没找到id为{0}的入库单", instorageId.Id));
                    }
                }

                // A false result from DeleteInStorage is reported as the bare code 100000003.
                bool flag = this.stockService.DeleteInStorage(instorageIds);
                if (!flag)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(flag);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "删除入库单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 分页查询入库单数据
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="deviceModel"></入库单编号></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetInStorageOrdersOfCreatDateByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, int applicatId, string token)
        {

            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // The four inbound date-range pages share this body and differ only in the
                // StorDateQuerType passed to the service; this one uses
                // StorDateQuerType.CreatDate. totalCount comes back through the out parameter and
                // is passed on as the overall total.
                IEnumerable<InStorageInfo> pageList = this.stockService.GetInStoragesByPage(pageIndex, pageSize, startTime, endTime, StorDateQuerType.CreatDate, applicatId, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                // The second argument is the number of rows actually returned, not the requested
                // pageSize. A final page holding 3 rows with a pageSize of 20 reports 3. pageIndex
                // is echoed back unchanged.
                return CustomResult.Success(pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "分页查询入库单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 分页查询入库单数据
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="deviceModel"></入库单编号></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetInStorageOrdersOfApplicationDateByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, int applicatId, string token)
        {

            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // Same paging as the creation-date query, but the service filters on
                // StorDateQuerType.ApplicatDate.
                IEnumerable<InStorageInfo> pageList = this.stockService.GetInStoragesByPage(pageIndex, pageSize, startTime, endTime, StorDateQuerType.ApplicatDate, applicatId, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "分页查询入库单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 分页查询入库单数据
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="deviceModel"></入库单编号></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetInStorageOrdersOfOrderDateByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, int applicatId, string token)
        {

            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // The filter passed here is StorDateQuerType.ApprovalDate; the rest matches the
                // other date-range pages.
                IEnumerable<InStorageInfo> pageList = this.stockService.GetInStoragesByPage(pageIndex, pageSize, startTime, endTime, StorDateQuerType.ApprovalDate, applicatId, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "分页查询入库单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 分页查询入库单数据
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="deviceModel"></入库单编号></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetInStorageOrdersOfInStorDateByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, int applicatId, string token)
        {

            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // Filters on StorDateQuerType.InStorageDate; apart from that value the body is the
                // same as the creation-date query.
                IEnumerable<InStorageInfo> pageList = this.stockService.GetInStoragesByPage(pageIndex, pageSize, startTime, endTime, StorDateQuerType.InStorageDate, applicatId, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "分页查询入库单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 精确查询入库数据分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult QueryInStorageOrdersByPage(StorageQueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;

                // param.Data is replaced by a typed InStorageInfo because the whole param object,
                // not only the filter, is handed to GetInStoragesByPage. The paging values travel
                // in param itself.
                param.Data = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());

                // The second argument 0 is the only difference from QueryReturnOrdersByPage, which
                // passes 1 to the same overload.
                IEnumerable<InStorageInfo> pageList = this.stockService.GetInStoragesByPage(param, 0, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                // The response's paging values come from param.pageIndex and the actual row count
                // of this page.
                return CustomResult.Success(param.pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "精确查询员工数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 根据Id获取入库单信息
        /// </summary>
        /// <param name="Id"></入库单Id></param>
        /// <returns></返回入库单信息></returns>

        [HttpGet]
        public CustomResult GetInStorageOrderById(int id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // A null from GetInStorageById becomes a failure whose message names the requested
                // id. Any non-null order is returned as it is.
                InStorageInfo WarehouseInfo = this.stockService.GetInStorageById(id);
                if (WarehouseInfo == null)
                {
                    return CustomResult.Fail(100000003, string.Format("没有找到Id为{0}的入库单", id));
                }
                return CustomResult.Success(WarehouseInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据Id获取入库单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }



        /// <summary>
        /// 改变入库单状态
        /// </summary>
        /// <param name="inStorage"></入库单实体></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangeInStorageStaue(QueryParam param)
        {

            try
            {
                // The body carries the full order with its new Statue and the people involved. It
                // is parsed before the token check, so malformed JSON is reported as 100000003.
                InStorageInfo inStorage = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The order's fields are saved first, and the status transition is applied
                // separately by ChangeInStorageStatue. If the save fails, the transition is not
                // attempted.
                bool result = this.stockService.ModyfyInStorage(inStorage);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }

                // ChangeInStorageStatue returns an int outcome code, which the switch below maps
                // to a message.
                int changResult = this.stockService.ChangeInStorageStatue(inStorage);

                // Codes 0, 2 and 3 each fail with their own message: failure, deleted by someone
                // else, or status changed by someone else. Code 1 and every other value fall
                // through to logging and success.
                switch (changResult)
                {
                    case 0:
                        return CustomResult.Fail(100000003, "操作失败");
                    case 2:
                        return CustomResult.Fail(100000003, "操作失败，该入库单已经被他人删除");
                    case 3:
                        return CustomResult.Fail(100000003, "操作失败，该入库单状态已经被他人修改");
                    default:
                        break;
                }

                // An activity log line is written only for statuses 0, 1, 4 and 5; any other
                // status succeeds without a log entry. Statuses 0 and 1 name the applicant
                // (ApplicatUserId), and 4 and 5 name the stock person (StockPersonId).
                switch (inStorage.Statue)
                {
                    case 0:
                        // The name is looked up in Session.Instance.AllStaffOInfos. An id with no
                        // match gives null, and the log line is then written with an empty name
                        // instead of failing.
                        StaffInfo applyUser = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == inStorage.ApplicatUserId);
                        CommonHelper.Instance.WritLogs(string.Format("{0}撤回了一个入库单号为{1}的入库申请",
                            applyUser == null ? "" : applyUser.Name, inStorage.No));
                        break;
                    case 1:
                        StaffInfo submitter = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == inStorage.ApplicatUserId);
                        CommonHelper.Instance.WritLogs(string.Format("{0}提交了一个入库单号为{1}的入库申请",
                            submitter == null ? "" : submitter.Name, inStorage.No));
                        break;
                    case 4:
                        StaffInfo storeman = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == inStorage.StockPersonId);
                        CommonHelper.Instance.WritLogs(string.Format("{0}确认了一个入库单号为{1}的入库申请",
                            storeman == null ? "" : storeman.Name, inStorage.No));
                        break;
                    case 5:
                        StaffInfo rejecter = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == inStorage.StockPersonId);
                        CommonHelper.Instance.WritLogs(string.Format("{0}打回了一个入库单号为{1}的入库申请",
                            rejecter == null ? "" : rejecter.Name, inStorage.No));
                        break;
                    default:
                        break;
                }

                // The response payload is the save result from ModyfyInStorage, so it is always
                // true here. The transition code from the service is not returned.
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "改变入库单状态时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 精确查询入库数据分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult StorageQueryInStorages(StorageQueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // As in the other query actions, param.Data becomes a typed InStorageInfo because
                // the whole param is forwarded to StorGetInStoragesByPage.
                param.Data = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());
                IEnumerable<InStorageInfo> pageList = this.stockService.StorGetInStoragesByPage(param, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(param.pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "精确查询员工数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 改变入库单状态
        /// </summary>
        /// <param name="inStorage"></入库单实体></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangeIsInput(QueryParam param)
        {

            try
            {
                InStorageInfo inStorage = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The bool from ChangeIsInput is returned as a success payload whether it is true
                // or false. Only an exception produces a failure code here.
                bool result = this.stockService.ChangeIsInput(inStorage);

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "改变入库单是否录入系统数据时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据生产项目获取上次入库信息
        /// </summary>
        /// <param name="productionId"></生产项目Id></param>
        /// <returns></returns>

        [HttpGet]
        public CustomResult GetInStorageInfoByProductionId(int productionId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                IEnumerable<InStorageInfo> WarehouseInfo = this.stockService.GetInStorageInfoByProductionId(productionId);
                // A null list is a failure with the bare code; an empty list is returned as a
                // normal success.
                if (WarehouseInfo == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(WarehouseInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据生产项目获取入库单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 获取还料单
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetReturnOrderInfos(int pageIndex, int pageSize, string key, int borrowId, int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;
                // The service does the paging, filtering by the key text, borrowId and staffId.
                // total comes back through the out parameter.
                IEnumerable<InStorageInfo> orders = this.stockService.GetReturnOrderInfos(pageIndex, pageSize, key, borrowId, staffId, out total);
                // Unlike the date-range pages, the second value here is the requested pageSize,
                // not the number of rows returned.
                return CustomResult.Success(pageIndex, pageSize, total, orders);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取还料单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 获取还料单
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetReturnOrderInfosByDeviceId(int pageIndex, int pageSize, int deviceId, int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;
                // Same as GetReturnOrderInfos, but filtered by deviceId instead of a key and
                // borrowId. The result is returned without a null check.
                IEnumerable<InStorageInfo> orders = this.stockService.GetReturnOrderInfosByDeviceId(pageIndex, pageSize, deviceId, staffId, out total);
                return CustomResult.Success(pageIndex, pageSize, total, orders);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取还料单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 获取入库单
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keywords"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetInstorageInfosByKeys(int pageIndex, int pageSize, string keywords, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;
                // Keyword search over inbound orders with service-side paging. Like the
                // return-order lists, it reports the requested pageSize and does not reject a null
                // result.
                IEnumerable<InStorageInfo> orders = this.stockService.GetInstorageInfosByKeys(pageIndex, pageSize, keywords,  out total);
                return CustomResult.Success(pageIndex, pageSize, total, orders);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取还料单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 精确查询入库数据分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult QueryReturnOrdersByPage(StorageQueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;

                param.Data = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());

                // Passes 1 where QueryInStorageOrdersByPage passes 0; filtering, paging and
                // response shape are otherwise identical.
                IEnumerable<InStorageInfo> pageList = this.stockService.GetInStoragesByPage(param, 1, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(param.pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "精确查询员工数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        #region 出库单管理



        /// <summary>
        /// 添加出库订单信息
        /// </summary>
        /// <param name="OutstorageOrder"></添加出库单表示类></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddOutStorageOrder(QueryParam param)
        {
            try
            {
                // Here the body is parsed and the number built before the token is checked, so a
                // malformed body fails with 100000003.
                OutStorageInfo outStorOrder = JsonConvert.DeserializeObject<OutStorageInfo>(param.Data.ToString());
                // CreateNo uses the same layout as CreateLocalNo, but reads the highest outbound
                // number and uses the JL or CK prefix.
                outStorOrder.No = CreateNo(outStorOrder.Type);
                outStorOrder.CreatDate = DateTime.Now;
                // Only ApprovalDate and DateTime are normalized for outbound orders. A
                // DateTime.MinValue in either is replaced with the year-1900 value also used for
                // inbound dates.
                if (outStorOrder.ApprovalDate == DateTime.MinValue)
                {
                    outStorOrder.ApprovalDate = new DateTime(1900, 1, 1);
                }

                if (outStorOrder.DateTime == DateTime.MinValue)
                {
                    outStorOrder.DateTime = new DateTime(1900, 1, 1);
                }

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                //判断本地编号是否已经存在
                while (this.stockService.IsHaveOutStorage(outStorOrder.No))
                {
                    // Handles collisions the same way as for inbound orders. The last character of
                    // No is parsed, incremented and put back, and IsHaveOutStorage is asked again
                    // until it finds no order with that number.
                    string str = string.Empty;
                    str = outStorOrder.No.Substring(outStorOrder.No.Length - 1);//去掉编号的最后一位
                    str = (int.Parse(str) + 1).ToString();//顺序加一
                    string newNo = outStorOrder.No.Substring(0, outStorOrder.No.Length - 1);//去掉编号的最后一位
                    newNo += str;
                    outStorOrder.No = newNo;
                }

                // An id of 0 is the failure signal. Otherwise the stored order is read back, so
                // the response shows the final number.
                int id = this.stockService.AddOutStorageInfo(outStorOrder);
                if (id == 0)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(this.stockService.GetOutStorageById(id));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "添加出库订单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// Outbound counterpart of CreateLocalNo, built from a prefix, the year, the zero-padded
        /// month and day, and a counter padded to three digits. The counter continues from the
        /// number returned by GetOutStragesOfTadys, or starts at 1 when that is null or empty.
        /// </summary>
        private string CreateNo(int type)
        {
            int index = 1;
            string maxNoToday = this.stockService.GetOutStragesOfTadys();
            int month = DateTime.Now.Month;
            string month_str = month < 10 ? string.Format("0{0}", month) : month.ToString();
            int day = DateTime.Now.Day;
            string day_str = day < 10 ? string.Format("0{0}", day) : day.ToString();
            index = 1;
            string index_str = "";
            if (!string.IsNullOrEmpty(maxNoToday))
            {
                // Substring(10) skips the two-letter prefix and the eight date digits. A returned
                // suffix of "009" gives 10, and so "010".
                index = int.Parse(maxNoToday.Substring(10)) + 1;
            }
            index_str = index < 10 ? string.Format("00{0}", index) : index < 100 ? string.Format("0{0}", index) : index.ToString();
            // Type 1 gives JL; any other Type gives CK.
            if (type == 1)
            {
                return string.Format("JL{0}{1}{2}{3}", DateTime.Now.Year, month_str, day_str, index_str);
            }
            else
            {
                return string.Format("CK{0}{1}{2}{3}", DateTime.Now.Year, month_str, day_str, index_str);
            }
        }

        /// <summary>
        /// 修改出库订单信息
        /// </summary>
        /// <param name="OutstorageOrder"></修改出库信息表示类></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyOutStorageOrder(QueryParam param)
        {
            try
            {
                // Modifying an outbound order does no number check and no date normalization. The
                // object goes to ModyfyOutStorage exactly as parsed.
                OutStorageInfo outStorOrder = JsonConvert.DeserializeObject<OutStorageInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool flag = this.stockService.ModyfyOutStorage(outStorOrder);
                if (!flag)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(flag);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "修改出库单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 删除出库订单信息
        /// </summary>
        /// <param name="param.Data"></添加出库单Id列表></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeleteOutStorageOrder(QueryParam param)
        {
            try
            {
                List<OutStorageInfo> outstorageIds = JsonConvert.DeserializeObject<List<OutStorageInfo>>(param.Data.ToString());

                string token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // All ids are verified before the batch delete, so a single missing outbound order
                // ends the request with a message naming its id, and DeleteOutStorage is not
                // called.
                foreach (var outStorageId in outstorageIds)
                {
                    if (this.stockService.GetOutStorageById(outStorageId.Id) == null)
                    {
                        return CustomResult.Fail(100000003, string.Format("没找到id为{0}的入库单", outStorageId.Id));
                    }
                }

                bool flag = this.stockService.DeleteOutStorage(outstorageIds);
                if (!flag)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(flag);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "删除出库单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 添加补充信息
        /// </summary>
        /// <param name="outStorage"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddDeviceStockExtend(QueryParam param)
        {
            try
            {
                // The extension record is parsed as ResDeviceStockExtend and passed straight to
                // the service; the token is checked after parsing.
                ResDeviceStockExtend deviceStockExtend = JsonConvert.DeserializeObject<ResDeviceStockExtend>(param.Data.ToString());
                string token = param.Token;
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                int id = this.stockService.AddDeviceStockExtend(deviceStockExtend);
                // Here any id of 0 or below is a failure, and the new id itself is the success
                // payload.
                if (id <= 0)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(id);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "添加物料补充信息异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改补充信息
        /// </summary>
        /// <param name="outStorage"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyDeviceStockExtend(QueryParam param)
        {
            try
            {
                ResDeviceStockExtend deviceStockExtend = JsonConvert.DeserializeObject<ResDeviceStockExtend>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // ModifyDeviceStockExtend returns an int that is treated like an id: zero or
                // negative means failure, and the value is returned on success.
                int id = this.stockService.ModifyDeviceStockExtend(deviceStockExtend);


                if (id <= 0)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(id);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "修改物料补充信息异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 分页查询出库单数据
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="keyWord"></查询关键词></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetOutStorageOrdersByPage(int pageIndex, int pageSize, string keyWord, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                return CustomResult.Success(null);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "分页查询出库单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// Outbound version of the creation-date page. It takes the same parameters, filters on
        /// StorDateQuerType.CreatDate through GetOutStoragesByPage, and reports the actual row
        /// count of the page.
        /// </summary>
        [HttpGet]
        public CustomResult GetOutStorageOrdersOfCreatDateByPage(int pageIndex, int pageSize, DateTime startTime, DateTime endTime, int applicatId, string token)
        {

            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                IEnumerable<OutStorageInfo> pageList = this.stockService.GetOutStoragesByPage(pageIndex, pageSize, startTime, endTime, StorDateQuerType.CreatDate, applicatId, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "分页查询出库单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 精确查询出库数据分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult QueryOutStorageOrdersByPage(StorageQueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;

                // param.Data becomes a typed OutStorageInfo before the whole param is passed to
                // GetOutStoragesByPage with 0.
                param.Data = JsonConvert.DeserializeObject<OutStorageInfo>(param.Data.ToString());

                IEnumerable<OutStorageInfo> pageList = this.stockService.GetOutStoragesByPage(param, 0, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(param.pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "精确查询出库数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 精确查询出库数据分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult QueryBorrowNum(StorageQueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;

                param.Data = JsonConvert.DeserializeObject<OutStorageInfo>(param.Data.ToString());

                // Same as QueryOutStorageOrdersByPage, but passes 1 to GetOutStoragesByPage and
                // logs under the borrow-order wording.
                IEnumerable<OutStorageInfo> pageList = this.stockService.GetOutStoragesByPage(param, 1, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(param.pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "查询借料单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 精确查询出库数据分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetResDeviceStockExtendByInMaterialInfoId(int inMaterialInfoId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Returns every extension record for the given inMaterialInfoId as one list,
                // without paging; only a null result is a failure.
                IEnumerable<ResDeviceStockExtend> stockExtend = this.stockService.GetResDeviceStockExtendByInMaterialInfoId(inMaterialInfoId);

                if (stockExtend == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(stockExtend);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "精确查询出库数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据Id获取出库单信息
        /// </summary>
        /// <returns></returns>

        [HttpGet]
        public CustomResult GetOutStorageOrderById(int id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // A missing outbound order gives a failure whose message names the requested id.
                OutStorageInfo outStorage = this.stockService.GetOutStorageById(id);
                if (outStorage == null)
                {
                    return CustomResult.Fail(100000003, string.Format("没有找到Id为{0}的出库单", id));
                }
                return CustomResult.Success(outStorage);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据Id获取出库单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 根据No获取出库单信息
        /// </summary>
        /// <returns></returns>

        [HttpGet]
        public CustomResult GetOutStorageOrderByNo(string no, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Looks the order up by its number rather than its id; no is passed to
                // GetOutStorageByNo unchanged.
                OutStorageInfo outStorage = this.stockService.GetOutStorageByNo(no);
                if (outStorage == null)
                {
                    return CustomResult.Fail(100000003, string.Format("没有找到No为{0}的出库单", no));
                }
                return CustomResult.Success(outStorage);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据No获取出库单信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 改变出库单状态
        /// </summary>
        /// <param name="inStorage"></入库单实体></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangeOutStorageStaue(QueryParam param)
        {

            try
            {
                // The body carries the whole outbound order, including its new Statue, its
                // OutMaterials lines and the people involved.
                OutStorageInfo outStorage = JsonConvert.DeserializeObject<OutStorageInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The stored order is read before ModyfyOutStorage overwrites it. oldOutStorage
                // therefore still holds the previous Statue, which the status-5 log case below
                // depends on.
                var oldOutStorage = this.stockService.GetOutStorageById(outStorage.Id);
                bool result = this.stockService.ModyfyOutStorage(outStorage);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                // The stock check runs only for status 4 on an order whose OutStorageId is 0 or
                // below; every other transition skips it.
                if (outStorage.Statue == 4 && outStorage.OutStorageId <= 0)
                {
                    foreach (OutMaterialInfo outMaterialInfo in outStorage.OutMaterials)
                    {
                        // The quantity compared against stock is the total over all lines with the
                        // same DeviceId, so a device spread over several lines is judged by its
                        // combined quantity. For example, lines of 3 and 4 for one device give
                        // sumNum 7, which fails against a stock of 5. A repeated device is checked
                        // once per line, each time with the same total.
                        var temp = outStorage.OutMaterials.FindAll(m => m.DeviceId == outMaterialInfo.DeviceId);
                        int sumNum = 0;
                        // temp always contains at least the current line, so Count is above 1 only
                        // when the device repeats. For a single line the else branch yields the
                        // same value the sum would.
                        if (temp.Count > 1)
                        {
                            foreach (var item in temp)
                            {
                                sumNum += item.Num;
                            }
                        }
                        else
                        {
                            sumNum = outMaterialInfo.Num;
                        }

                        // A device with no stock record counts as stock 0, so any positive
                        // quantity for it fails the check.
                        var stock = this.stockService.GetStorageByDevieId(outMaterialInfo.DeviceId);
                        var num = stock == null ? 0 : stock.Num;
                        if (sumNum > num)
                        {
                            // The first device that exceeds its stock ends the request. The
                            // remaining lines are not checked, and ChangeOutStorageStatue is not
                            // called.
                            return CustomResult.Fail(100000003, "操作失败，存在出库数量大于库存的物料");
                        }
                    }
                }

                // Return codes are read as for inbound orders: 0, 2 and 3 fail with their
                // messages, and anything else continues.
                int changResult = this.stockService.ChangeOutStorageStatue(outStorage);

                switch (changResult)
                {
                    case 0:
                        return CustomResult.Fail(100000003, "操作失败");
                    case 2:
                        return CustomResult.Fail(100000003, "操作失败，该出库单已经被他人删除");
                    case 3:
                        return CustomResult.Fail(100000003, "操作失败，该出库单状态已经被他人修改");
                    default:
                        break;
                }

                // Outbound orders also log status 2, naming ApprovalPersonId. Statuses 0 and 1
                // name the applicant, 4 and 5 the stock person, and other statuses write no log.
                switch (outStorage.Statue)
                {
                    case 0:
                        StaffInfo applyUser = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == outStorage.ApplicatUserId);
                        CommonHelper.Instance.WritLogs(string.Format("{0}撤回了一个出库单号为{1}的出库申请",
                            applyUser == null ? "" : applyUser.Name, outStorage.No));
                        break;
                    case 1:
                        StaffInfo submitter = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == outStorage.ApplicatUserId);
                        CommonHelper.Instance.WritLogs(string.Format("{0}提交了一个出库单号为{1}的出库申请",
                            submitter == null ? "" : submitter.Name, outStorage.No));
                        break;
                    case 2:
                        StaffInfo checkMan = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == outStorage.ApprovalPersonId);
                        CommonHelper.Instance.WritLogs(string.Format("{0}审批通过了出库单号为{1}的出库单",
                            checkMan == null ? "" : checkMan.Name, outStorage.No));
                        break;
                    case 4:
                        StaffInfo storeman = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == outStorage.StockPersonId);
                        CommonHelper.Instance.WritLogs(string.Format("{0}审核出库了一个出库单号为{1}的出库单",
                            storeman == null ? "" : storeman.Name, outStorage.No));
                        break;
                    case 5:
                        StaffInfo rejecter = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == outStorage.StockPersonId);
                        // For a rejection (status 5), the actor depends on the status before this
                        // change. If the order was at 1, the rejecter is the ApprovalPersonId;
                        // otherwise it is the StockPersonId found above.
                        if (oldOutStorage.Statue == 1)
                        {
                            rejecter = Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == outStorage.ApprovalPersonId);
                        }
                        CommonHelper.Instance.WritLogs(string.Format("{0}打回了一个出库单号为{1}的出库单",
                            rejecter == null ? "" : rejecter.Name, outStorage.No));
                        break;
                    default:
                        break;
                }

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "改变出库单状态时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 精确查询出库数据分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult QueryAllOutStarageByStatus(StorageQueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;

                param.Data = JsonConvert.DeserializeObject<OutStorageInfo>(param.Data.ToString());

                // The service is given StatueType.Checking and an empty string alongside the
                // param; both are fixed in this action.
                IEnumerable<OutStorageInfo> pageList = this.stockService.QueryAllOutStarageByStatus(param, StatueType.Checking, "", out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(param.pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "审核人员查询出库信息数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 精确查询出库数据分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult QueryOutStorageByStatusOfStore(StorageQueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;

                param.Data = JsonConvert.DeserializeObject<OutStorageInfo>(param.Data.ToString());

                // Makes the same service call, with the same fixed arguments, as
                // QueryAllOutStarageByStatus; only the log message differs.
                IEnumerable<OutStorageInfo> pageList = this.stockService.QueryAllOutStarageByStatus(param, StatueType.Checking, "",out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(param.pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "库房人员查询出库信息数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 改变出库单状态
        /// </summary>
        /// <param name="inStorage"></入库单实体></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangeoutIsInput(QueryParam param)
        {
            try
            {
                OutStorageInfo outStorage = JsonConvert.DeserializeObject<OutStorageInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The result of ChangeOutIsInput is returned as success whether it is true or
                // false.
                bool result = this.stockService.ChangeOutIsInput(outStorage);

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "改变出库单是否录入系统数据时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 获取所有未还入库单
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="keyWord"></查询关键词></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetBorrowOrderInfos(int pageIndex, int pageSize, string keyWord, int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;
                // Passes 0 as the fourth argument. GetAllBorrowOrderInfos passes -1,
                // GetOldeBorrowOrderInfos passes 100 and GetHistoryBorrowOrderInfos passes 2, each
                // with the same paging and staffId.
                IEnumerable<OutStorageInfo> orders = this.stockService.GetBorrowOrderInfos(pageIndex, pageSize, keyWord, 0, staffId, out total);
                return CustomResult.Success(pageIndex, pageSize, total, orders);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取借料单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 获取所有未还入库单
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="keyWord"></查询关键词></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetAllBorrowOrderInfos(int pageSize, int pageIndex, string key, int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;

                // pageSize comes before pageIndex in this signature. Web API binds query
                // parameters by name, so the order does not change which value each one receives.
                IEnumerable<OutStorageInfo> orders = this.stockService.GetBorrowOrderInfos(pageIndex, pageSize, key, -1, staffId, out total);

                // Only the list is returned. total is filled by the service but not sent, so the
                // client gets no paging information.
                return CustomResult.Success(orders);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取借料单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 获取所有未还入库单 没根据人员获取可以用于抄送人员备选
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="keyWord"></查询关键词></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetOldeBorrowOrderInfos(int pageIndex, int pageSize, string keyWord, int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;

                // Passes 100 as the fourth argument and, like GetAllBorrowOrderInfos, returns just
                // the list without totals.
                IEnumerable<OutStorageInfo> orders = this.stockService.GetBorrowOrderInfos(pageIndex, pageSize, keyWord, 100, staffId, out total);

                return CustomResult.Success(orders);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取借料单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// Has no verb attribute, so Web API's naming convention maps it to GET because the name
        /// starts with Get. Whatever GetProjectTaskNos returns becomes the success payload, without
        /// a null check.
        /// </summary>
        public CustomResult GetProjectTaskNos(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                var result = this.stockService.GetProjectTaskNos();

                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取借料单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// Borrow-order history page, passing 2 as the fourth argument. Unlike the two list-only
        /// variants, it returns pageIndex, pageSize and total.
        /// </summary>
        [HttpGet]
        public CustomResult GetHistoryBorrowOrderInfos(int pageSize, int pageIndex, string key, int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int total = 0;
                IEnumerable<OutStorageInfo> orders = this.stockService.GetBorrowOrderInfos(pageIndex, pageSize, key, 2, staffId, out total);
                return CustomResult.Success(pageIndex, pageSize, total, orders);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取历史借料单时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// Reports the bool from IsHaveOutStorageOfContract for the given number as the success
        /// payload.
        /// </summary>
        [HttpGet]
        public CustomResult IsHaveOutStorageOfContract(string no, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                return CustomResult.Success(this.stockService.IsHaveOutStorageOfContract(no));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "判断是否修改合同号时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        #endregion

        #region 完善参数





        /// <summary>
        /// Changes the passed order in place and returns the same instance, so callers may use
        /// either reference. ApplicatDate, CreatDate, DateTime and OrderDate are replaced only when
        /// they equal DateTime.MinValue, which is what a date missing from the JSON parses to.
        /// </summary>
        private InStorageInfo InintInStorage(InStorageInfo inStorOrder)
        {
            if (inStorOrder.ApplicatDate == DateTime.MinValue)
            {
                inStorOrder.ApplicatDate = new DateTime(1900, 1, 1);
            }
            if (inStorOrder.CreatDate == DateTime.MinValue)
            {
                inStorOrder.CreatDate = new DateTime(1900, 1, 1);
            }
            if (inStorOrder.DateTime == DateTime.MinValue)
            {
                inStorOrder.DateTime = new DateTime(1900, 1, 1);
            }
            if (inStorOrder.OrderDate == DateTime.MinValue)
            {
                inStorOrder.OrderDate = new DateTime(1900, 1, 1);
            }
            // QualityDate uses a range test instead. Anything on or before the 1970 value,
            // including DateTime.MinValue and any 1900 value, is set to exactly that 1970 value.
            if (inStorOrder.QualityDate <= new DateTime(1970, 1, 1))
            {
                inStorOrder.QualityDate = new DateTime(1970, 1, 1);
            }

            return inStorOrder;
        }


        #endregion


        #region 库存管理





        /// <summary>
        /// 精确查询库存分页
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="condition"></查询条件></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult QueryStorageOrdersByPage(QueryParam param)
        {
            try
            {
                // The filter is a StockInfo taken from param.Data, while paging comes from
                // param.pageIndex and param.pageSize. Parsing happens before the token check.
                StockInfo storage = JsonConvert.DeserializeObject<StockInfo>(param.Data.ToString());
                int pageIndex = param.pageIndex;
                int pageSize = param.pageSize;
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;

                // Uses the GetStoragesByPage overload that takes a StockInfo filter; the GET
                // variant below uses the overload that takes deviceTypeId and keyWord.
                IEnumerable<StockInfo> pageList = this.stockService.GetStoragesByPage(pageIndex, pageSize, storage, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "精确查询库存数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 分页查询库存数据
        /// </summary>
        /// <param name="pageIndex"></当前页码></param>
        /// <param name="pageSize"></每页条数></param>
        /// <param name="deviceModel"></入库单编号></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetStorageOrdersByPage(int pageIndex, int pageSize, int deviceTypeId, string keyWord, string token)
        {

            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalCount = 0;
                // Filters stock by device type and keyword, and reports the actual row count of
                // the returned page.
                IEnumerable<StockInfo> pageList = this.stockService.GetStoragesByPage(pageIndex, pageSize, deviceTypeId, keyWord, out totalCount);

                if (pageList == null)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(pageIndex, pageList.Count(), totalCount, pageList);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "分页查询库存单数据时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据Id获取库存信息
        /// </summary>
        /// <param name="Id"></入库单Id></param>
        /// <returns></返回入库单信息></returns>

        [HttpGet]
        public CustomResult GetStorageOrderById(int id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Looks up a stock record by its own id; GetStorageOrderByDeviceId below looks it
                // up by device id instead.
                StockInfo storInfo = this.stockService.GetStorageById(id);
                if (storInfo == null)
                {
                    return CustomResult.Fail(100000003, string.Format("没有找到Id为{0}的库存信息", id));
                }
                return CustomResult.Success(storInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据Id获取库存信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 根据物料Id获取库存信息
        /// </summary>
        /// <param name="Id"></物料Id></param>
        /// <returns></返回物料单信息></returns>

        [HttpGet]
        public CustomResult GetStorageOrderByDeviceId(int deviceId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // A device without a stock record is a failure whose message names the device id.
                StockInfo StockInfo = this.stockService.GetStorageByDevieId(deviceId);
                if (StockInfo == null)
                {
                    return CustomResult.Fail(100000003, string.Format("没有找到物料Id为{0}的库存信息", deviceId));
                }
                return CustomResult.Success(StockInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据物料Id获取库存信息时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 获取所有库存不为0的物料信息
        /// </summary>
        /// <returns></返回物料单信息></returns>

        [HttpGet]
        public CustomResult GetAllStockHaveNums(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                IEnumerable<StockInfo> StockInfo = this.stockService.GetAllStockHaveNums();
                // A null list is reported with a message saying no material has stock; an empty
                // list is returned as success.
                if (StockInfo == null)
                {
                    return CustomResult.Fail(100000003, "没有任何物料有库存");
                }
                return CustomResult.Success(StockInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取盘存信息异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 添加库房
        /// </summary>
        /// <param name="param.Data"></添加入库单表示类></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddPostionOfStockInfo(QueryParam param)
        {
            try
            {
                PositionOfDeviceStoreInfo postionStore = JsonConvert.DeserializeObject<PositionOfDeviceStoreInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // A new position id of 0 or below is a failure. Otherwise the record is re-read
                // with GetPositionOfDeviceStoreInfo, so the client gets the stored version.
                int id = this.stockService.AddPostionOfStockInfo(postionStore);

                if (id <= 0)
                {
                    return CustomResult.Fail(100000003);
                }

                return CustomResult.Success(this.stockService.GetPositionOfDeviceStoreInfo(id));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "添加库房库位时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 修改库房库位
        /// </summary>
        /// <param name="param.Data"></添加入库单表示类></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyPostionOfStockInfo(QueryParam param)
        {
            try
            {
                PositionOfDeviceStoreInfo postionStore = JsonConvert.DeserializeObject<PositionOfDeviceStoreInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }


                // The service's bool decides the outcome; the position object is passed exactly as
                // parsed.
                bool result = this.stockService.ModifyPostionOfStockInfo(postionStore);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "更改库房库位时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// 删除库房库位
        /// </summary>
        /// <param name="param.Data"></添加入库单表示类></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult DeletePostionOfStockInfo(QueryParam param)
        {
            try
            {
                PositionOfDeviceStoreInfo postionStore = JsonConvert.DeserializeObject<PositionOfDeviceStoreInfo>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }


                // The whole position object, not just an id, is passed to
                // DeletePostionOfStockInfo.
                bool result = this.stockService.DeletePostionOfStockInfo(postionStore);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "删除库房库位时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 获取货物的库位
        /// </summary>
        /// <returns></返回物料单信息></returns>

        [HttpGet]
        public CustomResult GetPositionOfDeviceStoreInfosByDeviceId(int deviceId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Lists every storage position recorded for a device. A null result gives the "no
                // position" failure, while an empty list is a success.
                IEnumerable<PositionOfDeviceStoreInfo> positionOfDevice = this.stockService.GetPositionOfDeviceStoreInfosByDeviceId(deviceId);
                if (positionOfDevice == null)
                {
                    return CustomResult.Fail(100000003, "没有库位");
                }
                return CustomResult.Success(positionOfDevice);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取获取物料库位异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        #endregion


        #region 物料附件信息

        /// <summary>
        /// 获取入库单附件
        /// </summary>
        /// <param name="instorageId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetInStorageFilesByInstorageId(int instorageId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Returns the service result directly, even when it is null or empty.
                return CustomResult.Success(this.stockService.GetInStorageFilesByInstorageId(instorageId));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取入库单附件异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }
        /// <summary>
        /// 添加入库单附件信息
        /// </summary>
        /// <param name="param.Data"></添加入库单表示类></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult AddInStorageFile(QueryParam param)
        {
            try
            {
                InStorageFile stockFile = JsonConvert.DeserializeObject<InStorageFile>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // The new attachment id is the success payload; 0 or below is a failure.
                int id = this.stockService.AddInStorageFile(stockFile);

                if (id <= 0)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(id);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "添加入库单附件时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        /// <summary>
        /// 删除入库单附件
        /// </summary>
        /// <param name="param.Data"></添加入库单表示类></param>
        /// <returns></返回操作结果></returns>
        [HttpPost]
        public CustomResult DeleteInStorageFile(QueryParam param)
        {
            try
            {
                InStorageFile storageFile = JsonConvert.DeserializeObject<InStorageFile>(param.Data.ToString());

                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool result = this.stockService.DeleteInStorageFile(storageFile);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "删除入库单附件时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        #endregion


        #region 出库延期申请

        /// <summary>
        /// The token is checked before parsing here, so a bad token is rejected even when the body
        /// is malformed.
        /// </summary>
        [HttpPost]
        public CustomResult SubmitOutStorageRenewInfo(QueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                DeviceOutStorageRenewInfo storageFile = JsonConvert.DeserializeObject<DeviceOutStorageRenewInfo>(param.Data.ToString());
                // Whatever status the client sent is overwritten with StatueType.Checking, so
                // every newly submitted renewal starts in that state.
                storageFile.Status = StatueType.Checking;

                string result = this.stockService.AddOutStorageRenewInfo(storageFile);
                // The service returns a string. Null or empty means failure, and any other value
                // is passed back to the client as the payload.
                if (string.IsNullOrEmpty(result))
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "提交借料单延期申请时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        [HttpPost]
        public CustomResult ApproveOutStorageRenewInfo(QueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                DeviceOutStorageRenewInfo storageFile = JsonConvert.DeserializeObject<DeviceOutStorageRenewInfo>(param.Data.ToString());

                // The status carried in the body is applied by ChangeOutStorageRenewInfoStatus;
                // this action does not restrict which status may be set.
                bool result = this.stockService.ChangeOutStorageRenewInfoStatus(storageFile);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "审批延期申请时发生异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        [HttpGet]
        public CustomResult GetApproveOutStorageRenewInfoByOutStorageId(int outStorageId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                DeviceOutStorageRenewInfo result = this.stockService.GetApproveOutStorageRenewInfoByOutStorageId(outStorageId);
                // A null result is reported with a message saying nothing is waiting for approval,
                // not as an empty success.
                if (result == null)
                {
                    return CustomResult.Fail(100000003, "没有待审批的借料延期信息");
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据借料单Id获取借料延期审批时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        [HttpGet]
        public CustomResult GetOutStorageRenewInfoByOutStorageId(int outStorageId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Returns the renewal records for one outbound order as the service gives them,
                // without a null check.
                return CustomResult.Success(this.stockService.GetOutStorageRenewInfosByOutStorageId(outStorageId));


            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "根据借料单获取借料单延期记录时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        [HttpGet]
        public CustomResult SetNotifyDays(int days, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // The value is stored as its decimal string under the NotifyDays key. A false
                // result from SetServiceConfig becomes the bare 100000003.
                if (CommonHelper.Instance.SetServiceConfig("NotifyDays", days.ToString()))
                {
                    return CustomResult.Success(true);
                }

                return CustomResult.Fail(100000003);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "设置借料提前多少天提醒时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        [HttpGet]
        public CustomResult GetNotifyDays(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Returns whatever GetServiceConfig yields for the NotifyDays key, the same key
                // SetNotifyDays writes.
                return CustomResult.Success(CommonHelper.Instance.GetServiceConfig("NotifyDays"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.ERROR, "获取借料提前多少天提醒时异常", ex);
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        #endregion


        #region 时间轴专用
        /// <summary>
        /// Looks up an inbound order by its number; a missing order gives the bare 100000003.
        /// </summary>
        [HttpGet]
        public CustomResult GetInStorageByNo(string No, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                InStorageInfo storageinfo = this.stockService.GetInStorageByNo(No);
                if (storageinfo == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(storageinfo);
            }
            catch (Exception ex)
            {
                // Unlike most actions, an exception here is written to the console and rethrown.
                // It reaches the Web API pipeline instead of becoming a CustomResult.
                Console.WriteLine(ex);
                throw;
            }
        }

        [HttpPost]
        public CustomResult ChangedInStoragStatus(QueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                InStorageInfo inStorageInfo = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());

                // The service's bool is the only outcome; nothing is logged on failure in this
                // action.
                bool result = this.stockService.ChangedInStoragStatus(inStorageInfo);

                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                // Exceptions become a failure carrying the exception message but, unlike most
                // actions, are not written to the log.
                return CustomResult.Fail(100000003, ex.Message);
            }
        }

        /// <summary>
        /// Same shape as ChangedInStoragStatus, with the parsed body passed to
        /// ChangedOutStoragStatus and exceptions returned without logging.
        /// </summary>
        [HttpPost]
        public CustomResult ChangedOutStoragStatus(QueryParam param)
        {
            try
            {
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                InStorageInfo inStorageInfo = JsonConvert.DeserializeObject<InStorageInfo>(param.Data.ToString());

                bool result = this.stockService.ChangedOutStoragStatus(inStorageInfo);

                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception ex)
            {
                return CustomResult.Fail(100000003, ex.Message);
            }
        }


        [HttpGet]
        public CustomResult HaveRelationInStorage(int outStorageId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }

                // Returns the service's answer for outStorageId as the payload. As in
                // GetInStorageByNo, exceptions are printed to the console and rethrown.
                return CustomResult.Success(this.stockService.HaveRelationInStorage(outStorageId));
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
