/*
 * Serves HTTP endpoints for product BOM records, the system entries under each product and the
 * unit records of those systems. Each request goes to a product service, and the outcome is
 * wrapped in a CustomResult. Every action first validates the caller's token through the shared
 * Session instance and then makes one or more service calls; most actions turn a null, false or
 * non-positive result into failure code 100000003. POST actions parse QueryParam.Data as JSON
 * before the token check, while GET actions take plain query-string values. Each action catches
 * its own exceptions, records them through LogHelper or the console, and returns a failure result
 * instead of an HTTP error. RebakToProducingByMaster is the only action that chains the product
 * service with the manufacture service, moving a product and everything beneath it back into
 * production.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using SYLERO.CarManager.ServiceHost.Service;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    /// <summary>
    /// Each public method is an action. Its verb attribute decides whether a request arrives as a
    /// GET with query-string arguments or as a POST whose body binds to QueryParam. The services
    /// are held in instance fields at the bottom of the class, so each controller instance works
    /// with its own set of service objects.
    /// </summary>
    public class ProductionController:ApiController
    {
        /// <summary>
        /// Adds a BOM record only when no stored record has both the same No and the same Name; a
        /// record that shares just one of the two is accepted. On success the response carries the
        /// record read back by its new id rather than the posted object, so the client sees the row
        /// as stored.
        /// </summary>
        [HttpPost]
        #region 添加Bom表信息
        /// <summary>
        /// 添加Bom表信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult AddProductionInfo(Model.QueryParam param)
        {
            try
            {
                // The body is parsed before the token is checked, so malformed JSON ends in the
                // catch block with code 100000003 even when the token is also bad.
                var m = JsonConvert.DeserializeObject<Production>(param.Data.ToString());
                // A rejected token returns code 100000005 with a message asking the user to log in
                // again; the same check and reply open every action in this class.
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The duplicate rule needs both fields to match. With No "P01" and Name "Axle"
                // already stored, posting "P01" with "Axle" fails here, while "P01" with "Frame"
                // passes on to AddProduction.
                if (_productionService.IsHaveProductionByNoAndName(m.No,m.Name))
                {
                    return CustomResult.Fail(100000003, string.Format("已经存在编号为{0}且名称为{1}的Bom表了", m.No, m.Name));
                }
                // The service reports the new row's id, and an id of 0 or less counts as failure
                // with no message text.
                int id=_productionService.AddProduction(m);
                if (id <= 0) {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(_productionService.GetProductionById(id));

            }
            catch (Exception e)
            {
                // The exception is logged with a fixed description, and its message is also
                // returned to the client alongside code 100000003.
                LogHelper.WriteLog(LogLevelEnum.Error, "添加Bom表信息时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns one BOM record by id. A null lookup becomes code 100000003 with no message,
        /// while an exception becomes the same code carrying the exception text.
        /// </summary>
        [HttpGet]
        #region 根据Id查询产品信息
        /// <summary>
        /// 根据Id查询产品信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public CustomResult GetProductionById(int id,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                Production production = _productionService.GetProductionById(id);
                if (production == null) {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(production);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据Id查询产品信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Updates a BOM record after making sure the edit does not make its No and Name pair
        /// collide with another record. The response body is the bool from the service, not the
        /// updated record.
        /// </summary>
        [HttpPost]
        #region 修改Bom表信息
        /// <summary>
        /// 修改Bom表信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult ModifyProductionInfo(Model.QueryParam param)
        {
            try
            {
                Production m = JsonConvert.DeserializeObject<Production>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The stored version is loaded to compare keys. If the lookup yields null for the
                // posted Id, reading mOld.No throws, and the catch returns code 100000003 with the
                // exception message.
                Production mOld = _productionService.GetProductionById(m.Id);
                // The duplicate check runs only when No or Name has changed, because otherwise the
                // record would find itself and block its own save. For example, with stored No
                // "A1" and Name "Pump", posting the same pair skips the check, while posting Name
                // "Valve" checks whether ("A1","Valve") already exists.
                if ((mOld.No != m.No || mOld.Name!=m.Name) && _productionService.IsHaveProductionByNoAndName(m.No,m.Name))
                {
                    return CustomResult.Fail(100000003, string.Format("已经存在编号为{0}且名称为{1}的Bom表了", m.No, m.Name));
                }
                // The whole posted object is handed to the service, so every field the client
                // sends, not only No and Name, is what gets saved.
                bool result = _productionService.ModifyProduction(m);
                if (!result) {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改Bom表信息时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Changes a BOM record's status. Existence is checked by Id alone, and the posted object
        /// rather than a reloaded copy goes to ChangeStatus, so the status fields the client sends
        /// are exactly what the service receives.
        /// </summary>
        [HttpPost]
        #region  修改产品信息状态
        /// <summary>
        /// 修改Bom表信息状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult ChangeProductionInfo(Model.QueryParam param)
        {
            try
            {
                Production m = JsonConvert.DeserializeObject<Production>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                if (!_productionService.IsHaveProductionById(m.Id))
                {
                    return CustomResult.Fail(100000003, string.Format("不存在Id为{0}的Bom表了", m.Id));
                }
                bool result = _productionService.ChangeStatus(m);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "改变Bom表信息状态时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Deletes a batch of BOM records sent as a JSON array. Every Id is verified first and the
        /// first missing one aborts the request, so DeleteProduction is called only when all ids
        /// were found.
        /// </summary>
        [HttpPost]
        #region 删除产品信息
        /// <summary>
        /// 删除产品信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult DeleteProductionInfo(Model.QueryParam param)
        {
            try
            {
                var productions = JsonConvert.DeserializeObject<List< Production>>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // An empty array skips this loop and reaches DeleteProduction with an empty list;
                // the response then depends only on the bool the service returns.
                foreach (Production m in productions)
                {
                    if (_productionService.GetProductionById(m.Id) == null)
                    {
                        return CustomResult.Fail(100000003, string.Format("没找到id为{0}的Bom表", m.Id));
                    }
                }
                // The whole list goes to the service in one call, so the response carries a single
                // bool and does not report success or failure per record.
                bool result = _productionService.DeleteProduction(productions);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除Bom表信息时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Keyword paging over BOM records, restricted to ProjectStatusEnum.Approving and the given
        /// staffId. This action and the two GET actions after it are identical except for the
        /// status value they pass.
        /// </summary>
        [HttpGet]
        #region 分页查询Bom表信息
      
        public CustomResult GetProductionsByPage(int pageIndex,int pageSize,string keyWord,int staffId,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The service fills totalNum through the out parameter with the full match count,
                // while the returned page may hold fewer rows.
                int totalNum = 0;
                var productions = _productionService.GetProductionsByPage(pageIndex, pageSize, keyWord, ProjectStatusEnum.Approving, staffId, out totalNum);
                if (productions==null) {
                    return CustomResult.Fail(100000003);
                }
                // The second argument is the number of rows actually on this page, not the
                // requested pageSize. With 45 matches and pageSize 20, the last page reports 5
                // here and 45 as the total.
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询Bom表数据时异常", e);
                return CustomResult.Fail(100000003,e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Same keyword paging as GetProductionsByPage, but restricted to
        /// ProjectStatusEnum.Approved.
        /// </summary>
        [HttpGet]
        #region 分页查询经理名下产品信息
      
        public CustomResult GetProductionsOfManagerByPage(int pageIndex,int pageSize,string keyWord,int staffId,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                // Only the status argument differs from the Approving search; keyword, staffId and
                // paging are passed through unchanged.
                var productions = _productionService.GetProductionsByPage(pageIndex, pageSize, keyWord, ProjectStatusEnum.Approved, staffId, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询Bom表数据时异常", e);
                return CustomResult.Fail(100000003,e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Same keyword paging as GetProductionsByPage, but restricted to
        /// ProjectStatusEnum.AgreedAndSelfed.
        /// </summary>
        [HttpGet]
        #region 分页查询产品信息
      
        public CustomResult GetProductionsOfAgreedAndSelfsByPage(int pageIndex,int pageSize,string keyWord,int staffId,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetProductionsByPage(pageIndex, pageSize, keyWord, ProjectStatusEnum.AgreedAndSelfed, staffId, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页查询Bom表数据时异常", e);
                return CustomResult.Fail(100000003,e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Lists the software entries linked to one product. Only a null from the service fails; an
        /// empty list is returned as a success with no items.
        /// </summary>
        [HttpGet]
        #region 获取产品软件列表信息
        /// <summary>
        /// 获取产品软件列表信息
        /// </summary>
        /// <param name="productionId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public CustomResult GetProductionSoftWareInfosByProductionId(int productionId,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                var softWares = _productionService.GetProductionSoftWareInfosByProductionId(productionId);
                if (softWares == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(softWares);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据产品Id获取软件列表时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion


        /// <summary>
        /// Lists the platform car entries of one product, with the same rule: null fails and an
        /// empty list succeeds.
        /// </summary>
        [HttpGet]
        #region 获取产品平台车列表信息
        /// <summary>
        /// 获取产品平台车列表信息
        /// </summary>
        /// <param name="productionId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public CustomResult GetProductionPlatformInfosByProductionId(int productionId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                var platformCars = _productionService.GetProductionPlatformInfosByProductionId(productionId);
                if (platformCars == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(platformCars);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据产品Id获取平台车列表时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Lists the system entries of one product by product id. Only a null result is treated as
        /// failure.
        /// </summary>
        [HttpGet]
        #region 获取产品系统信息
        /// <summary>
        /// 获取产品系统信息
        /// </summary>
        /// <param name="productionId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public CustomResult GetProductionSystemInfosByProductionId(int productionId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                var systemInfos = _productionService.GetProductionSystemInfosByProductionId(productionId);
                if (systemInfos == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(systemInfos);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据产品Id获取平台车列表时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion


        /// <summary>
        /// Returns the type information for one system, looked up by system id rather than product
        /// id.
        /// </summary>
        [HttpGet]
        #region 获取产品系统所有的类型信息
        /// <summary>
        /// 获取产品系统所有的类型信息
        /// </summary>
        /// <param name="systemId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public CustomResult GetProductSystemInerTypeBySystemId(int systemId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                var systemInfos = _productionService.GetProductSystemInerType(systemId);
                if (systemInfos == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(systemInfos);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据产品Id获取平台车列表时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Paged search that uses a Production object parsed from Data as the filter instead of a
        /// keyword; the paging values come from the QueryParam fields. It uses the Approving status
        /// like GetProductionsByPage, and the next two POST searches repeat it for Approved and
        /// AgreedAndSelfed.
        /// </summary>
        [HttpPost]
        #region 精准查询Bom表信息
        /// <summary>
        /// 精准查询Bom表信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult QueryProductionsByPage(Model.QueryParam param)
        {
            try
            {
                Production m = JsonConvert.DeserializeObject<Production>(param.Data.ToString());
                int pageIndex = param.pageIndex;
                int pageSize = param.pageSize;
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                // This service overload takes the filter object and no separate staffId argument.
                var productions = _productionService.GetProductionsByPage(pageIndex, pageSize, m, ProjectStatusEnum.Approving, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页精确查询Bom表数据时异常", e);
                return CustomResult.Fail(100000003,e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Returns the string the service produces as the current largest product number. There is
        /// no null or empty check, so any value the service returns, including null, is sent as a
        /// success.
        /// </summary>
        [HttpGet]
        #region 查询产品最大编号

        public CustomResult GetProductionNo(string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                string no = _productionService.GetProductionNo();
                return CustomResult.Success(no);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取产品当天最大编号时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Filter-object paging like QueryProductionsByPage, restricted to
        /// ProjectStatusEnum.Approved.
        /// </summary>
        [HttpPost]
        #region 精准分页查询经历名下产品信息
        /// <summary>
        /// 精准完成
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult QueryProductionsOfManagerByPage(Model.QueryParam param)
        {
            try
            {
                Production m = JsonConvert.DeserializeObject<Production>(param.Data.ToString());
                int pageIndex = param.pageIndex;
                int pageSize = param.pageSize;
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                // Paging values come from QueryParam.pageIndex and pageSize, not from query-string
                // arguments.
                var productions = _productionService.GetProductionsByPage(pageIndex, pageSize, m,ProjectStatusEnum.Approved, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页精确查询Bom表数据时异常", e);
                return CustomResult.Fail(100000003,e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Filter-object paging like QueryProductionsByPage, restricted to
        /// ProjectStatusEnum.AgreedAndSelfed.
        /// </summary>
        [HttpPost]
        #region 精准分页查询产品信息
        /// <summary>
        /// 精准分页查询产品信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult QueryProductionsOfAgreedAndSelfsByPage(Model.QueryParam param)
        {
            try
            {
                Production m = JsonConvert.DeserializeObject<Production>(param.Data.ToString());
                int pageIndex = param.pageIndex;
                int pageSize = param.pageSize;
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetProductionsByPage(pageIndex, pageSize, m, ProjectStatusEnum.AgreedAndSelfed, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页精确查询Bom表数据时异常", e);
                return CustomResult.Fail(100000003,e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Lists every product of one project without paging; only a null result fails.
        /// </summary>
        [HttpGet]
        #region  根据项目Id查询产品信息
        /// <summary>
        /// 根据ProjectId查询产品信息
        /// </summary>
        /// <param name="projectId"></param>
        /// <returns></returns>
        public CustomResult GetProductionsByProjectId(int projectId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                IEnumerable<Production> productions = _productionService.GetProductionsByProjectId(projectId);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(productions);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据项目Id查询产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Paged search over product history records, filtered by the posted Production object.
        /// Unlike the other filter-object searches, no status value is passed to the service.
        /// </summary>
        [HttpPost]
        #region  分页查询历史信息产品信息
        /// <summary>
        /// 分页查询历史信息产品信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult QueryHistoryProductionsByPage(Model.QueryParam param)
        {
            try
            {
                Production production = JsonConvert.DeserializeObject<Production>(param.Data.ToString());
                int pageIndex = param.pageIndex;
                int pageSize = param.pageSize;
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetHistoryProductionsByPage(pageIndex, pageSize, production,out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "分页精确查询历史产品Bom表数据时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns the single history record the service chooses as nearest for a product; a null
        /// result becomes code 100000003.
        /// </summary>
        [HttpGet]
        #region  根据产品Id查询最近历史记录信息
        /// <summary>
        /// 根据产品Id查询最近历史记录信息
        /// </summary>
        /// <param name="productionId"></param>
        /// <returns></returns>
        public CustomResult GetNearestHistoryProduction(int productionId,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                Production production = _productionService.GetNearestHistoryProduction(productionId);
                if (production == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(production);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据产品Id查询最近历史记录信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Looks up one history record by its own id, not by product id. DeleteHistoryProduction
        /// uses the same lookup to check that each id exists.
        /// </summary>
        [HttpGet]
        #region 根据Id查询历史产品信息
        /// <summary>
        /// 根据Id查询历史产品信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public CustomResult GetHistoryProductionById(int id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                Production production = _productionService.GetHistoryProductionById(id);
                if (production == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(production);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据产品Id查询历史记录信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Batch delete for history records. It follows the verify-all-then-delete pattern of
        /// DeleteProductionInfo but checks the ids against the history lookup, so a live product id
        /// that has no history row aborts the request.
        /// </summary>
        [HttpPost]
        #region 删除历史产品信息
        /// <summary>
        /// 删除历史产品信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult DeleteHistoryProduction(Model.QueryParam param)
        {
            try
            {
                var productions = JsonConvert.DeserializeObject<List<Production>>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                foreach (Production m in productions)
                {
                    // The first missing id returns immediately with that id in the message, and
                    // later ids are not checked.
                    if (_productionService.GetHistoryProductionById(m.Id) == null)
                    {
                        return CustomResult.Fail(100000003, string.Format("没找到id为{0}的历史产品Bom表", m.Id));
                    }
                }
                bool result = _productionService.DeleteHistoryProduction(productions);
                if (!result) {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除历史产品Bom表信息时发生异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Lists the products linked to a production charger, passing a fixed 0 as the service's
        /// second argument.
        /// </summary>
        [HttpGet]
        #region 获取生产负责人下关联产品信息
        /// <summary>
        /// 获取生产负责人下关联产品信息
        /// </summary>
        /// <param name="staffId"></param>
        /// <returns></returns>
        public CustomResult GetProductionsOfManufactureByCharger(int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The 0 is fixed here, so clients cannot choose a different value for this
                // argument.
                var productions = _productionService.GetProductionsOfManufactureByCharger(staffId, 0);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(productions);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取生产负责人名下产品信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion


        /// <summary>
        /// Paged variant of the charger listing. It also passes a fixed 0 before the out count and
        /// reports the rows on this page plus the total.
        /// </summary>
        [HttpGet]
        #region 分页获取生产负责人下未结关联产品信息
        /// <summary>
        /// 分页获取生产负责人下未结关联产品信息
        /// </summary>
        /// <param name="staffId"></param>
        /// <returns></returns>
        public CustomResult GetHistoryProductionsOfManufactureByCharger(int pageIndex,int pageSize,int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetHistoryProductionsOfManufactureByCharger(pageIndex, pageSize, staffId, 0,out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取生产负责人名下产品信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Lists items linked to one producer by staffId. A second GET action with the same name
        /// also takes pageIndex, pageSize and keyword, and Web API chooses between the two by the
        /// query-string parameters the request supplies, so a request carrying only staffId and
        /// token reaches this one.
        /// </summary>
        [HttpGet]
        #region 获取生产者下关联产品信息
        /// <summary>
        /// 获取生产者下关联产品信息
        /// </summary>
        /// <param name="staffId"></param>
        /// <returns></returns>
        public CustomResult GetProductionDevicesOfProductor(int staffId,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                var productions = _productionService.GetProductionDevicesOfProductor(staffId);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(productions);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取生产人名下产品信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Paged listing of a producer's closed items; the response reports the rows on this page
        /// and the total from the service.
        /// </summary>
        [HttpGet]
        #region 获取生产人名下已结项产品信息
        /// <summary>
        /// 获取生产人名下已结项产品信息
        /// </summary>
        /// <param name="staffId"></param>
        /// <returns></returns>
        public CustomResult GetHistoryProductionDevicesOfProductor(int pageIndex,int pageSize,int staffId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetHistoryProductionDevicesOfProductor(pageIndex,pageSize,staffId,out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取生产人名下结项产品信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Paged keyword search over the products under a manager. The service call takes staffId
        /// before keyword, which is the reverse of the order used by GetProductionsByPage.
        /// </summary>
        [HttpGet]
        #region 获取项目经理名下产品信息
        /// <summary>
        /// 获取项目经理名下产品信息
        /// </summary>
        /// <param name="staffId"></param>
        /// <returns></returns>
        public CustomResult GetproductionsByManager(int pageIndex,int pageSize,int staffId,string keyWord, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetproductionsByManager(pageIndex, pageSize,staffId, keyWord, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取项目经理名下产品信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion


        /// <summary>
        /// Paged keyword search over approved products with no staff filter; the response reports
        /// the rows on this page and the total.
        /// </summary>
        [HttpGet]
        #region 获取审批通过产品信息
        /// <summary>
        /// 获取审批通过产品信息
        /// </summary>
        /// <param name="keyWord"></param>
        /// <returns></returns>
        public CustomResult GetproductionsOfApproved(int pageIndex, int pageSize, string keyWord, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetproductionsOfApproved(pageIndex, pageSize, keyWord, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, productions.Count(), totalNum, productions);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取审批通过产品信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Keyword paging of completed systems. Unlike the product searches, the response carries
        /// only the list, without the pageIndex and total that those searches return.
        /// </summary>
        [HttpGet]
        #region 获取已经完成系统
        /// <summary>
        /// 获取已经完成系统
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyWord"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public CustomResult GetProductionSystemInfosOfCompleted(int pageIndex, int pageSize, string keyWord, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                // totalNum is filled here, but only the systems list goes into the result.
                var systems = _productionService.GetProductionSystemInfosOfCompleted(pageIndex,pageSize,keyWord,out totalNum);
                if (systems == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(systems);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取已经完成系统时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Keyword paging of systems waiting for installation; like the completed-systems search,
        /// it returns only the list.
        /// </summary>
        [HttpGet]
        #region 模糊获取待安装系统
        /// <summary>
        /// 模糊获取待安装系统
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="keyWord"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public CustomResult GetProductionSystemInfosOfBeingInstall(int pageIndex,int pageSize,string keyWord, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var systems = _productionService.GetProductionSystemInfosOfBeingInstall(pageIndex, pageSize, keyWord, out totalNum);
                if (systems == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(systems);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "模糊获取待安装系统时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// POST counterpart of the completed-systems keyword search, sharing its name; Web API
        /// tells the two apart by verb. The filter is a ProductionSystemInfo parsed from Data, and
        /// the paging values come from QueryParam.
        /// </summary>
        [HttpPost]
        #region 精准分页获取已经完成系统时异常
        /// <summary>
        /// 精准分页获取已经完成系统时异常
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult GetProductionSystemInfosOfCompleted(QueryParam param)
        {
            try
            {
                ProductionSystemInfo info = JsonConvert.DeserializeObject<ProductionSystemInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var systems = _productionService.GetProductionSystemInfosOfCompleted(param.pageIndex,param.pageSize,info, out totalNum);
                if (systems == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(systems);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取已经完成系统时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// POST counterpart of the waiting-for-installation search. It takes a ProductionSystemInfo
        /// filter from Data and returns only the list.
        /// </summary>
        [HttpPost]
        #region 获取待安装系统
        /// <summary>
        /// 获取待安装系统
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult GetProductionSystemInfosOfBeingInstall(QueryParam param)
        {
            try
            {
                ProductionSystemInfo info = JsonConvert.DeserializeObject<ProductionSystemInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var systems = _productionService.GetProductionSystemInfosOfBeingInstall(param.pageIndex, param.pageSize, info, out totalNum);
                if (systems == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(systems);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取待安装系统时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Asks the service whether a system's production is complete and returns that answer
        /// unchecked as the success payload, so a negative answer still arrives as a success.
        /// </summary>
        [HttpGet]
        #region 判断系统是否生产完成
        /// <summary>
        /// 判断系统是否生产完成
        /// </summary>
        /// <returns></returns>
        public CustomResult IsproductionSystemComplete(int systemId,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                return CustomResult.Success(_productionService.IsproductionSystemComplete(systemId));
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "判断系统是否生产完成异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion


        /// <summary>
        /// Returns the service's material list for one system without a null check, so a null from
        /// the service is sent as a success with a null payload.
        /// </summary>
        [HttpGet]
        #region 根据生产产品Id获取所有未出库材料信息
        /// <summary>
        ///  根据生产产品Id获取所有未出库材料信息
        /// </summary>
        /// <returns></returns>
        public CustomResult GetDevicesBySystemId(int systemId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                return CustomResult.Success(_productionService.GetDevicesBySystemId(systemId));
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据生产产品Id获取所有未出库材料信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns one system entry by id, also without a null check, so a missing entry appears as
        /// a success with a null payload.
        /// </summary>
        [HttpGet]
        #region 根据生产产品Id获取产品信息
        /// <summary>
        ///  根据生产产品Id获取产品信息
        /// </summary>
        /// <returns></returns>
        public CustomResult GetProductionSystemInfoById(int systemId, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                return CustomResult.Success(_productionService.GetProductionSystemInfoById(systemId));
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据生产产品Id获取产品信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Sets the used flag of a unit record identified by its No string rather than its Id. It
        /// is a GET that changes stored data, and the service's result is returned as success
        /// without being checked.
        /// </summary>
        [HttpGet]
        #region 修改产品安装状态
        /// <summary>
        /// 修改产品安装状态
        /// </summary>
        /// <returns></returns>
        public CustomResult ChangeProductionsystemRecodeUsed(string no,bool isUsed,string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                return CustomResult.Success(_productionService.ChangeProductionsystemRecodeUsed(no, isUsed));
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改产品安装状态时信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Looks up one unit record by Id; a null result becomes code 100000003, and anything else
        /// is returned as a success.
        /// </summary>
        [HttpGet]
        #region 根据Id获取产品信息
        /// <summary>
        /// 根据Id获取产品信息
        /// </summary>
        /// <returns></returns>
        public CustomResult GetSelfByID(int Id, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                var record = _productionService.GetSelfByID(Id);
                if (record != null)
                {
                    return CustomResult.Success(record);
                }
                else {
                    return CustomResult.Fail(100000003);
                }
                
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改产品安装状态时信息异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Paged search over unit records. The filter fields No, QueryStatuses, WholeProcessStates,
        /// SystemTypeId and SystemId come from a ResProductionSystemRecode parsed from Data, and a
        /// fixed 0 fills the last filter position before the out count.
        /// GetAlldeleteProductionSystemRecodes calls the same service method with 1 in that
        /// position.
        /// </summary>
        [HttpPost]
        #region 维护产品分页查询
        /// <summary>
        /// 维护产品分页查询
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult GetAllProductionSystemRecodes(QueryParam param) {
            try
            {
                // Only the filter fields are read from this object; its other properties play no
                // part in the search.
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var records = _productionService.GetAllProductionSystemRecodes(param.pageIndex,param.pageSize,queryEntity.No,queryEntity.QueryStatuses,queryEntity.WholeProcessStates,queryEntity.SystemTypeId,queryEntity.SystemId,0,out totalNum);
                if (records == null)
                {
                    return CustomResult.Fail(100000003);
                }
                // This response reports the requested pageSize, not the number of rows returned.
                // With pageSize 20 and 7 rows on the last page it still says 20, unlike the
                // product searches that pass productions.Count().
                return CustomResult.Success(param.pageIndex,param.pageSize,totalNum,records);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取维护产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion


        #region 修改生产产品Bom信息
        /// <summary>
        /// 修改生产产品Bom信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ModifyProductionSystemInfo(Model.QueryParam param)
        {
            // Saves edits to one system entry. No call assigns totalNum here, so a successful
            // response carries pageIndex and pageSize from the request, a total of 0 and the bool
            // result.
            try
            {
                ProductionSystemInfo m = JsonConvert.DeserializeObject<ProductionSystemInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                // The service result is a bool, and false becomes code 100000003 with no message.
                var result = _productionService.ModifyProductionSystemInfo(m);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(param.pageIndex, param.pageSize, totalNum, result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改生产产品时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        #region 修改生产产品状态
        /// <summary>
        /// 修改生产产品状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangProductionSystemInfoStatus(Model.QueryParam param)
        {
            // Saves a system entry's status from the posted object, and RebakToProducingByMaster
            // reuses the same service method for each system it resets. The success response has
            // the same shape as ModifyProductionSystemInfo, with a total of 0.
            try
            {
                ProductionSystemInfo m = JsonConvert.DeserializeObject<ProductionSystemInfo>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var result = _productionService.ChangProductionSystemInfoStatus(m);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(param.pageIndex, param.pageSize, totalNum, result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改生产产品状态时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Paged search over stock records. It uses the same filter fields and fixed 0 as
        /// GetAllProductionSystemRecodes but calls GetAllStockSystemRecodes on the service, and the
        /// response also reports the requested pageSize.
        /// </summary>
        [HttpPost]
        #region 备货产品分页查询
        /// <summary>
        /// 备货产品分页查询
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult GetAllStockSystemRecodes(QueryParam param)
        {
            try
            {
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var records = _productionService.GetAllStockSystemRecodes(param.pageIndex,param.pageSize,queryEntity.No,queryEntity.QueryStatuses,queryEntity.WholeProcessStates,queryEntity.SystemTypeId,queryEntity.SystemId,0,out totalNum);
                if (records == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(param.pageIndex, param.pageSize, totalNum, records);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取备货产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Keyword paging of unit records, with status and showHide passed straight through to the
        /// service as integers. The paging parameters are named pageIdx and pageSz, so clients must
        /// send those names in the query string for Web API to bind them.
        /// </summary>
        [HttpGet]
        public CustomResult SimpleQueryRecode(int pageIdx, int pageSz, string keyword,  int status, int showHide, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var records = _productionService.SimpleQueryRecode(pageIdx,pageSz,keyword, status, showHide, out totalNum);
                if (records == null)
                {
                    return CustomResult.Fail(100000003);
                }
                // Like the other unit-record searches, this reports the requested page size rather
                // than the number of rows returned.
                return CustomResult.Success(pageIdx, pageSz, totalNum, records);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取已经删除的维护产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }

        /// <summary>
        /// Lists unit records with 1 in the last filter position, the same value
        /// DeleteProductionSystemRecode passes to the service. Any posted No and QueryStatuses are
        /// ignored, while WholeProcessStates, SystemTypeId and SystemId still filter.
        /// </summary>
        [HttpPost]
        #region 维护产品已删除分页查询
        /// <summary>
        /// 维护产品分页查询
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult GetAlldeleteProductionSystemRecodes(QueryParam param)
        {
            try
            {
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                // An empty string replaces No and a new empty StatueType list replaces
                // QueryStatuses, so those two filters always start blank in this search.
                var records = _productionService.GetAllProductionSystemRecodes(param.pageIndex, param.pageSize,string.Empty,new List< StatueType>(),queryEntity.WholeProcessStates, queryEntity.SystemTypeId,queryEntity.SystemId, 1, out totalNum);
                if (records == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(param.pageIndex, param.pageSize, totalNum, records);

            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "获取已经删除的维护产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Adds a unit record and returns only its new id; an id of 0 or less is treated as
        /// failure. No duplicate check runs here, unlike AddProductionInfo.
        /// </summary>
        [HttpPost]
        #region 添加产品信息
        /// <summary>
        /// 添加产品信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult AddProductionSystemRecode(Model.QueryParam param)
        {
            try
            {
                // The posted object goes to the service whole, so every field the client sends is
                // part of the insert.
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int id = _productionService.AddProductionSystemRecode(queryEntity);
                if (id <= 0)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(id);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Saves the posted unit record as a whole and returns only the bool from the service.
        /// </summary>
        [HttpPost]
        #region 修改产品信息
        /// <summary>
        /// 修改产品信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult ModifyProductionSystemRecode(Model.QueryParam param)
        {
            try
            {
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool result = _productionService.ModifyProductionSystemRecode(queryEntity);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Only Id is read from the posted object. The action calls DeleteProductionSystemRecode
        /// with 1, while ReCorverProductionSystemRecode calls the same method with 0.
        /// </summary>
        [HttpPost]
        #region 删除产品信息
        /// <summary>
        /// 删除产品信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult DeleteProductionSystemRecode(Model.QueryParam param)
        {
            try
            {
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // The existing comment marks 1 as the deleted state; the recover action writes 0
                // through the same call.
                bool result = _productionService.DeleteProductionSystemRecode(queryEntity.Id,1);//已删除
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Calls the delete service method with 0 for the posted Id. Records listed by
        /// GetAlldeleteProductionSystemRecodes are the ones to pass here.
        /// </summary>
        [HttpPost]
        #region 恢复已删除产品
        /// <summary>
        /// 恢复已删除产品
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult ReCorverProductionSystemRecode(Model.QueryParam param)
        {
            try
            {
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool result = _productionService.DeleteProductionSystemRecode(queryEntity.Id,0);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "恢复产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Passes the posted IsScrap value through with the Id rather than a fixed value, so the
        /// request body decides what scrap state is written.
        /// </summary>
        [HttpPost]
        #region 报废产品
        /// <summary>
        /// 报废产品
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult ScrapProductionSystemRecode(Model.QueryParam param)
        {
            try
            {
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool result = _productionService.ScrapProductionSystemRecode(queryEntity.Id, queryEntity.IsScrap);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除产品信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion
        /// <summary>
        /// Marks a unit record as used by passing a fixed 1 with its Id; no action in this class
        /// passes any other value to UseProductionSystemRecode.
        /// </summary>
        [HttpPost]
        #region 设置产品已经使用
        /// <summary>
        /// 设置产品已经使用
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CustomResult UseProductionSystemRecode(Model.QueryParam param)
        {
            try
            {
                ResProductionSystemRecode queryEntity = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool result = _productionService.UseProductionSystemRecode(queryEntity.Id, 1);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "设置产品已经使用时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion

        #region 修改产品状态
        /// <summary>
        /// 修改产品状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult ChangeProductionSystemRecodeStatus(Model.QueryParam param)
        {
            // Saves a unit record's status from the posted object. RebakToProducingByMaster calls
            // the same service method for every unit record after setting SelftState to 1.
            try
            {
                ResProductionSystemRecode m = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                bool result = _productionService.ChangeProductionSystemRecodeStatus(m);
                if (!result)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(result);
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改产品状态信息时异常", e);
                return CustomResult.Fail(100000003, e.Message);
            }
        }
        #endregion
        #region 物理删除
        /// <summary>
        /// 物理删除
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult RealDelete(Model.QueryParam param)
        {
            // Hands the whole posted record to the service's RealDelete and returns its result as
            // success without checking it. Here and in the actions below, exceptions are written
            // to the console instead of LogHelper, and the failure carries code 100000003 without
            // the exception message.
            try
            {
                ResProductionSystemRecode m = JsonConvert.DeserializeObject<ResProductionSystemRecode>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                var result = _productionService.RealDelete(m);
                return CustomResult.Success(result);
            }
            catch (Exception e)
            {
                // Console output is the only record of this exception, and the client receives
                // just the code.
                System.Console.WriteLine(e);
                return CustomResult.Fail(100000003);
            }
        }
        #endregion


        /// <summary>
        /// Returns the unit record tied to a history id; a null result becomes code 100000003.
        /// </summary>
        [HttpGet]
        #region 根据历史产品Id查询对应的系统信息
        /// <summary>
        /// 根据历史产品Id查询对应的系统信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public CustomResult QuerySelfByHistoryID(int ID, string token)
        {
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                ResProductionSystemRecode record = _productionService.QuerySelfByHistoryID(ID);
                if (record == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(record);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return CustomResult.Fail(100000003);
            }
        }
        #endregion

        #region 根据Id查询对应的系统信息
        /// <summary>
        /// 根据Id查询对应的系统信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult QuerySelfByID(int ID, string token)
        {
            // Returns a unit record by its own Id, using the same null-to-failure rule as
            // QuerySelfByHistoryID.
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                ResProductionSystemRecode record = _productionService.QuerySelfByID(ID);
                if (record == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(record);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return CustomResult.Fail(100000003);
            }
        }
        #endregion

        #region 根据生产负责人查询对应的系统信息
        /// <summary>
        /// 根据生产负责人查询对应的系统信息
        /// </summary>
        /// <param name="staffId"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetProductionSystemsByCharger(int pageIndex,int pageSize,int staffId,string keyword, string token)
        {
            // Paged keyword search of the systems under a production charger, with a fixed 0 in
            // the service's last filter position. Like the unit-record searches, it reports the
            // requested pageSize rather than the row count.
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetProductionSystemsByCharger(pageIndex,pageSize, staffId, keyword,0, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, pageSize, totalNum,productions);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return CustomResult.Fail(100000003);
            }
        }
        #endregion

        #region 生产人查询对应的系统信息
        /// <summary>
        /// 生产人查询对应的系统信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetProductionDevicesOfProductor(int pageIndex, int pageSize,int staffId,string keyword,  string token)
        {
            // Paged overload of GetProductionDevicesOfProductor. Web API selects it when
            // pageIndex, pageSize and keyword are present in the query string, and it passes a
            // fixed 0 before the out count.
            try
            {
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                int totalNum = 0;
                var productions = _productionService.GetProductionDevicesOfProductor(pageIndex, pageSize, staffId, keyword, 0, out totalNum);
                if (productions == null)
                {
                    return CustomResult.Fail(100000003);
                }
                return CustomResult.Success(pageIndex, pageSize, totalNum, productions);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return CustomResult.Fail(100000003);
            }
        }
        #endregion


        #region 人员分配
        /// <summary>
        /// 人员分配
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult SingeProductor(Model.QueryParam param)
        {
            // Assigns producers to a batch of unit records by calling SingeProductor once per
            // entry. The service's return values are not checked, so the response is success(true)
            // whenever nothing throws.
            try
            {
                // The JSON must be an array, because a single object fails to deserialize into the
                // list and ends in the catch.
                List<ResProductionSystemRecode> queryEntitys = JsonConvert.DeserializeObject<List<ResProductionSystemRecode>>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Each entry is a separate service call. If one throws partway through, the
                // entries before it have already been processed even though the client receives a
                // failure.
                foreach (ResProductionSystemRecode queryEntity in queryEntitys)
                {
                    _productionService.SingeProductor(queryEntity);
                }
                return CustomResult.Success(true);

            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return CustomResult.Fail(100000003);
            }
        }
        #endregion

        #region 所有产品返回生产中
        /// <summary>
        /// 所有产品返回生产
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public CustomResult RebakToProducingByMaster(Model.QueryParam param)
        {
            // Puts a product and everything under it back into production. The product's Status
            // and CurentStatus become Producting, each of its system entries gets ProductStatus
            // Producting, each unit record under those entries gets SelftState 1, and each
            // manufacture task of each system is switched to Producting.
            try
            {
                // Only the Id of this parsed object is used, because the next step replaces it
                // with the stored product.
                Production m = JsonConvert.DeserializeObject<Production>(param.Data.ToString());
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail(100000005, "安全验证失败，请重新登录");
                }
                // Replacing m with the stored copy discards the other posted fields and gives the
                // loop below the ProductionSystemInfos collection as loaded by the service. If the
                // lookup yields null, the next line throws and the request ends in the catch.
                m = _productionService.GetProductionById(m.Id);
                m.Status =  ProjectStatusEnum.Producting;
                m.CurentStatus = ProjectStatusEnum.Producting;
                // The save calls here and below are separate and their return values are ignored.
                // An exception midway leaves the earlier changes applied while the response
                // reports failure.
                _productionService.ChangeStatus(m);
                foreach (ProductionSystemInfo info in m.ProductionSystemInfos)
                {
                    info.ProductStatus =  ProductStatusEnum.Producting;
                    _productionService.ChangProductionSystemInfoStatus(info);

                    // Unit records come from the collection loaded with the product and are not
                    // queried again, so only the records in that collection get SelftState 1.
                    foreach (ResProductionSystemRecode recode in info.ProductionSystemRecodes)
                    {
                        recode.SelftState = 1;
                        _productionService.ChangeProductionSystemRecodeStatus(recode);
                    }
                    // Tasks, by contrast, are fetched from the manufacture service by system id,
                    // one query per system entry.
                    foreach (ResProductionTask task in _manufactureService.GetResProductionTaskBySystemId(info.Id)) {
                        _manufactureService.ChangeTasksStatus(task, ProductStatusEnum.Producting);
                    }
                }
                return CustomResult.Success(true);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                return CustomResult.Fail(100000003);
            }
        }
        #endregion

        
        /// <summary>
        /// Every action in the class works through this instance. It is created along with the
        /// controller rather than supplied from outside.
        /// </summary>
        IProductionService _productionService = new ProductionService();
        IPlatformConfigService _platformConfigService = new PlatformConfigService();
        IStockService _stockService = new StockService();
        IInvalidService _invalidService = new InvalidService();
        /// <summary>
        /// Used only by RebakToProducingByMaster, to fetch a system's tasks and change their
        /// status.
        /// </summary>
        IManufactureService _manufactureService = new ManufactureService();
    }
}
