/*
 * Manages system types over ASP.NET Web API and also serves the system lists grouped by type. Each
 * action checks the token through the Session singleton, then calls either the type service or the
 * system service. Results are wrapped in CustomResult, with QueryFail for a null, -1, false or a
 * thrown exception. After a successful add, modify or delete of a type, it sends a short text
 * message over SocketServerHelper to every connection id held as a key in
 * Session.Instance.DictionaeryIps. The message is a fixed prefix plus 01, 02 or 03 for add, modify
 * or delete. Rejected or failed writes send nothing.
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
    /// 系统类型控制器
    /// </summary>
    public class SystemTypeController : ApiController
    {
        /// <summary>
        /// Handles creating, reading, updating and deleting types. _systemService below only serves
        /// the per-type system lists.
        /// </summary>
        private ISystemTypeService _productTypeService = new SystemTypeService();
        private ISystemService _systemService = new SystemService();
        [HttpPost]
        public CustomResult AddSystemType(QueryParam param)
        {
            try
            {
                // Data is deserialized before the token check, so malformed JSON ends in the catch
                // as QueryFail.
                SystemType productType = JsonConvert.DeserializeObject<SystemType>(param.Data.ToString());
                bool result = Session.Instance.CheckeToken(param.Token);

                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // Type names must be unique, so an existing TypeName rejects the add before any
                // write.
                bool isHavePerson = _productTypeService.IsHaveProductTypeName(productType.TypeName);
                if (isHavePerson)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail, $"已经存在名称为{productType.TypeName}的系统类型了");
                }

                int id = _productTypeService.AddProductType(productType);
                // -1 from the service means the insert failed, and then no broadcast is sent.
                if (id == -1)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                // ToList copies the keys, so the loop is not enumerating the live dictionary key
                // collection, which would throw if a connection were added or removed during
                // sending. The suffix 01 marks an added type.
                foreach (int connid in Session.Instance.DictionaeryIps.Keys.ToList())
                {
                    SocketServerHelper.Instance.SendMessage(string.Format("{0}{1}", "FF13", "01"), connid);
                }
                return CustomResult.Success(id);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "添加系统类型信息时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpPost]
        public CustomResult ModifySystemType(QueryParam param)
        {
            try
            {
                SystemType productType = JsonConvert.DeserializeObject<SystemType>(param.Data.ToString());
                bool result = Session.Instance.CheckeToken(param.Token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // Unlike ModifySystemInfo, a missing record is checked explicitly here and gets
                // its own message before the name check runs.
                var oldProductType = _productTypeService.GetProductTypeById(productType.Id);
                if (oldProductType == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail, "修改的系统类型已经不存在");
                }
                // The duplicate-name check runs only when the name changes, so saving a type under
                // its unchanged name is not flagged as a duplicate of itself.
                if (oldProductType.TypeName != productType.TypeName)
                {
                    bool isHavePerson = _productTypeService.IsHaveProductTypeName(productType.TypeName);
                    if (isHavePerson)
                    {
                        return CustomResult.Fail((int)CustomResultType.QueryFail, $"已经存在名称为{productType.TypeName}的系统类型了");
                    }
                }
               
                bool modifyResult = _productTypeService.ModifyProductType(productType);
                if (!modifyResult)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                // Same broadcast as after an add, with suffix 02 for a change. It is reached only
                // when ModifyProductType returned true.
                foreach (int connid in Session.Instance.DictionaeryIps.Keys.ToList())
                {
                    SocketServerHelper.Instance.SendMessage(string.Format("{0}{1}", "FF13", "02"), connid);
                }
                return CustomResult.Success(modifyResult);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "修改系统；类型信息时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpPost]
        public CustomResult DeleteSystemType(QueryParam param)
        {
            try
            {
                List<SystemType> ProductTypes = JsonConvert.DeserializeObject<List<SystemType>>(param.Data.ToString());

                string token = param.Token;
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // All ids are checked first. The first missing id stops the batch with that id in
                // the message, before anything is deleted or broadcast.
                foreach (SystemType ProductType in ProductTypes)
                {
                    SystemType ProType = _productTypeService.GetProductTypeById(ProductType.Id);
                    if (ProType == null)
                    {
                        return CustomResult.Fail((int)CustomResultType.QueryFail, $"没找到id为{ProductType.Id}的系统类型");
                    }
                }
                bool deleteResult = _productTypeService.DeleteProductType(ProductTypes);
                if (!deleteResult)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                // The suffix 03 marks a deletion and is sent only after the delete reported
                // success.
                foreach (int connid in Session.Instance.DictionaeryIps.Keys.ToList())
                {
                    SocketServerHelper.Instance.SendMessage(string.Format("{0}{1}", "FF13", "03"), connid);
                }
                return CustomResult.Success(deleteResult);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "删除系统类型信息时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        [HttpGet]
        public CustomResult GetSystemTypes(string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // A null from the service is a failure, while an empty list is returned as
                // success.
                IEnumerable<SystemType> ProductTypes = _productTypeService.GetProductTypes();
                if (ProductTypes == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail);
                }
                return CustomResult.Success(ProductTypes);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "查询系统类型数据时异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        /// <summary>
        /// 根据系统类型ID获取系统软件列表
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetSoftWareInfosByTypeId(int typeId, string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // The type id filters system records through the system service, not the type
                // service. A null result is reported with the type id, while an empty sequence is
                // returned as success.
                IEnumerable<ReSystemInfo> reSystemInfos = _systemService.GetSoftWareInfosByTypeId(typeId);
                if (reSystemInfos == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail, $"没有找到TypeId为{typeId}的软件");
                }
                return CustomResult.Success(reSystemInfos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据TypeId获取软件时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }

        /// <summary>
        /// 根据系统类型ID获取系统列表
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        [HttpGet]
        public CustomResult GetSystemSemplInfosByTypeId(int typeId, string token)
        {
            try
            {
                bool result = Session.Instance.CheckeToken(token);
                if (!result)
                {
                    return CustomResult.Fail((int)Common.CustomResultType.NotSecurityLogin, "安全验证失败，请重新登录");
                }
                // Same flow as GetSoftWareInfosByTypeId but calls GetSystemSemplInfosByTypeId, so
                // the content of each returned ReSystemInfo is decided by that service method.
                IEnumerable<ReSystemInfo> reSystemInfos = _systemService.GetSystemSemplInfosByTypeId(typeId);
                if (reSystemInfos == null)
                {
                    return CustomResult.Fail((int)CustomResultType.QueryFail, $"没有找到TypeId为{typeId}的产品");
                }
                return CustomResult.Success(reSystemInfos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "根据TypeId获取简版产品信息时发生异常", ex);
                return CustomResult.Fail((int)CustomResultType.QueryFail, ex.Message);
            }
        }
    }
}
