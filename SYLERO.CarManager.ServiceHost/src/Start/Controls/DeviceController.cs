/*
 * Serves HTTP endpoints that list, look up, add, modify and delete device types, device models and
 * devices, and return device counts and date-filtered device lists. Every action first checks the
 * caller's token through Session.Instance and only then calls IDeviceService, wrapping the outcome
 * in a CustomResult. POST actions receive a QueryParam whose Data is JSON text, deserialized into
 * the entity or a list of entities before the token check. Device add, modify and delete also look
 * up the acting staff member by UserId and write an operation log line through CommonHelper. In
 * every action an exception is logged at Fatal level and returned as an Error result carrying the
 * exception message.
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
    /// Each action returns a CustomResult instead of throwing, so clients always get a Success or a
    /// Fail with an ENUM_ErrCodeType code; TokenInvalid is used only for a failed token check and
    /// Error for everything else.
    /// </summary>
    public class DeviceController : ApiController
    {
        /// <summary>
        /// Each controller instance creates its own service objects directly; Web API builds a
        /// controller per request by default, so these are not shared across requests.
        /// </summary>
        private IDeviceService deviceService = new DeviceService();
        /// <summary>
        /// Used only by the device add, modify and delete actions, to turn param.UserId into a
        /// staff name for the operation log.
        /// </summary>
        private IStaffService staffService = new StaffService();


        /// <summary>
        /// 查询所有设备类型数据
        /// </summary>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetAllDeviceTypes(string token)
        {
            // The try wraps the token check as well, so a failure inside Session or the service
            // surfaces as an Error result rather than an HTTP fault.
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    // Returning before any service call means an invalid token never reaches the
                    // database, whatever the other arguments are.
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // A null from the service is treated as a failure, while an empty collection
                // passes through as a successful, empty list.
                IEnumerable<DeviceType> deviceTypes = deviceService.GetDeviceTypes();
                if (deviceTypes == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                return CustomResult.Success(deviceTypes);
            }
            catch (Exception ex)
            {
                // The exception is logged with its stack before its message is handed back to the
                // client in the Fail result.
                LogHelper.WriteLog(LogLevelEnum.Fatal, "询设备类型数据时异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 根据id查询设备类型
        /// </summary>
        /// <param name="id">设备类型的id</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDeviceTypeById(int id, string token)
        {
            // Same pattern as the type list: token check, single lookup, null mapped to a
            // not-found Error that names the requested id.
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                DeviceType deviceType = deviceService.GetDeviceTypeById(id);
                if (deviceType == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没有找到Id为{0}的设备类型", id));
                }
                return CustomResult.Success(deviceType);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "根据id获取设备类型时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 添加设备类型
        /// </summary>
        [HttpPost]
        public CustomResult AddDeviceType(QueryParam param)
        {
            try
            {
                // Data is turned into text and parsed before the token is checked, so a missing or
                // malformed body raises inside the try and comes back as an Error with the
                // parser's message even when the token is also bad.
                DeviceType model = JsonConvert.DeserializeObject<DeviceType>(param.Data.ToString());
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Type names must be unique: a name that already exists is rejected before any
                // insert is attempted.
                if (deviceService.IsHaveDeviceType(model.TypeName))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("已将存在名为{0}的设备类型了", model.TypeName));
                }
                // The service reports a failed insert with -1 instead of throwing; any other value
                // is the new type's id and is returned to the client as the payload.
                int typeId = deviceService.AddDeviceType(model);
                if (typeId == -1)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                return CustomResult.Success(typeId);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "添加设备类型时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 修改设备类型
        /// </summary>
        [HttpPost]
        public CustomResult ModyfyDeviceType(QueryParam param)
        {
            try
            {
                // The posted object carries the Id of the type to change along with its new
                // values.
                DeviceType model = JsonConvert.DeserializeObject<DeviceType>(param.Data.ToString());
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // The stored record is read first so the name comparison below can tell a real
                // rename from an unchanged name.
                DeviceType oldModel = deviceService.GetDeviceTypeById(model.Id);
                // The uniqueness check runs only when the name changes, so saving a type under its
                // own name does not collide with itself; for example renaming "A" to "B" fails if
                // "B" exists, while keeping "A" skips the lookup.
                if (!model.TypeName.Equals(oldModel.TypeName) && deviceService.IsHaveDeviceType(model.TypeName))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("已将存在名为\"{0}\"的设备类型了", model.TypeName));
                }
                // The service's boolean is both the failure test and, on success, the payload
                // returned to the client.
                bool isTrue = deviceService.ModifyDeviceType(model);
                if (!isTrue)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                return CustomResult.Success(isTrue);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "修改设备类型时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 删除设备类型
        /// </summary>
        [HttpPost]
        public CustomResult DeleteDeviceType(QueryParam param)
        {
            try
            {
                // Deletion is batched: Data holds a JSON array and only the Id of each element is
                // used for the existence checks.
                List<DeviceType> model = JsonConvert.DeserializeObject<List<DeviceType>>(param.Data.ToString());
                string loginToken = param.Token;
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(loginToken))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Every id is verified before anything is deleted, so one missing id aborts the
                // whole batch with nothing removed; the first missing id found is the one
                // reported. An empty array skips this loop and goes straight to the service.
                foreach (var type in model)
                {
                    if (deviceService.GetDeviceTypeById(type.Id) == null)
                    {
                        return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没找到id为{0}的设备类型", type.Id));
                    }
                }
                // A false result from the service is reported with the fixed message below,
                // whatever the service's actual reason was.
                bool isTrue = deviceService.DeletDeviceType(model);
                if (!isTrue)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, "要删除节点或子节点存在库存数据或者存在物料信息，不能删除");
                }
                return CustomResult.Success(isTrue);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "删除设备类型时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 分页查询设备型号数据
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="keyWord">关键字</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDeviceModelsByPage(int pageIndex, int pageSize, string keyWord, string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Filled by the service through the out parameter with the number of matches
                // across all pages, not just this page.
                int totalCount = 0;
                IEnumerable<DeviceModel> deviceModels = deviceService
                    .GetDeviceModelsByPage(pageIndex, pageSize, keyWord, out totalCount);
                if (deviceModels == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                // The page result carries the requested index, the row count actually returned and
                // the overall total; for example 5 rows out of 25 matches gives count 5 and total
                // 25, letting the client work out the page count.
                return CustomResult.Success(pageIndex, deviceModels.Count(), totalCount, deviceModels);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "分页查询设备型号数据时异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 根据id查询设备型号数据
        /// </summary>
        /// <param name="id">设备型号的id</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDeviceModelById(int id, string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Model lookup mirrors the type lookup: null becomes an Error that names the id.
                DeviceModel deviceModel = deviceService.GetDeviceModelById(id);
                if (deviceModel == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没有找到Id为{0}的设备型号", id));
                }
                return CustomResult.Success(deviceModel);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "根据id获取设备型号时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 添加设备型号
        /// </summary>
        [HttpPost]
        public CustomResult AddDeviceModel(QueryParam param)
        {
            try
            {
                // As with types, the body is parsed before the token is validated.
                DeviceModel model = JsonConvert.DeserializeObject<DeviceModel>(param.Data.ToString());
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Model names must be unique; a duplicate name stops the insert.
                if (deviceService.IsHaveDeviceModel(model.ModelName))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("已将存在名为{0}的设备型号了", model.ModelName));
                }
                // Unlike type insertion, the service returns only success or failure here, so the
                // client receives true rather than the new id.
                bool isTrue = deviceService.AddDeviceModel(model);
                if (!isTrue)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                return CustomResult.Success(isTrue);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "添加设备型号时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 修改设备型号
        /// </summary>
        [HttpPost]
        public CustomResult ModyfyDeviceModel(QueryParam param)
        {
            try
            {
                DeviceModel model = JsonConvert.DeserializeObject<DeviceModel>(param.Data.ToString());
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Read before the update so an unchanged name can be told apart from a rename.
                DeviceModel oldModel = deviceService.GetDeviceModelById(model.Id);
                // Only a changed name is checked against existing models, so a model keeps its own
                // name without tripping the duplicate rule.
                if (!model.ModelName.Equals(oldModel.ModelName) && deviceService.IsHaveDeviceModel(model.ModelName))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("已将存在名为{0}的设备型号了", model.ModelName));
                }
                bool isTrue = deviceService.ModifyDeviceModel(model);
                if (!isTrue)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                return CustomResult.Success(isTrue);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "修改设备型号时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 删除设备型号
        /// </summary>
        [HttpPost]
        public CustomResult DeleteDeviceModel(QueryParam param)
        {
            try
            {
                // Batch delete of models; each element's Id is all the checks below use.
                List<DeviceModel> model = JsonConvert.DeserializeObject<List<DeviceModel>>(param.Data.ToString());
                string loginToken = param.Token;
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(loginToken))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // All ids must exist before the service is asked to delete any; the first unknown
                // id ends the request.
                foreach (var m in model)
                {
                    if (deviceService.GetDeviceModelById(m.Id) == null)
                    {
                        return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没找到id为{0}的设备型号", m.Id));
                    }
                }
                // A false result returns a plain Error with no message text.
                bool isTrue = deviceService.DeletDeviceModel(model);
                if (!isTrue)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                return CustomResult.Success(isTrue);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "删除设备型号时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 分页查询设备数据
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="keyWord">关键字</param>
        /// <param name="typeId">设备类型Id，0查询全部</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDevicesByPage(int pageIndex, int pageSize, string keyWord, int typeId, string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Receives the total match count from the service, independent of pageIndex and
                // pageSize.
                int totalCount = 0;
                IEnumerable<ResDeviceInfo> resInfos = deviceService
                    .GetDevicesByPage(pageIndex, pageSize, keyWord, typeId, out totalCount);
                if (resInfos == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                // typeId was passed through to the service unchanged; the response shape matches
                // the model paging result.
                return CustomResult.Success(pageIndex, resInfos.Count(), totalCount, resInfos);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "分页查询设备数据时异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 根据编码查询设备
        /// </summary>
        /// <param name="no">设备编码</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDeviceInfoByNo(string no, string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Looks up a device by its code string; a null result becomes an Error naming that
                // code.
                ResDeviceInfo deviceInfo = deviceService.GetDeviceInfoByNo(no);
                if (deviceInfo == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没有找到编码为{0}的设备", no));
                }
                return CustomResult.Success(deviceInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "根据编码获取设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 根据型号和名称查询设备
        /// </summary>
        /// <param name="model">设备型号</param>
        /// <param name="name">设备名称</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDeviceInfoByModelAndName(string model, string name, string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Both the model and the name are handed to the service together, and the
                // not-found message echoes both values.
                ResDeviceInfo deviceInfo = deviceService.GetDeviceInfoByModelAndName(model,name);
                if (deviceInfo == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没有找到型号为{0}，名称为{1}的设备", model,name));
                }
                return CustomResult.Success(deviceInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "根据型号和名称获取设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 根据id查询设备
        /// </summary>
        /// <param name="id">设备的id</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDeviceInfoById(int id, string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // The record returned here is the same ResDeviceInfo shape used by the add
                // action's reply and by the modify action's before-image.
                ResDeviceInfo deviceInfo = deviceService.GetDeviceInfoById(id);
                if (deviceInfo == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没有找到Id为{0}的设备", id));
                }
                return CustomResult.Success(deviceInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "根据id获取设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        [HttpPost]
        public CustomResult AddDeviceInfo(QueryParam param)
        {
            try
            {
                // The posted device is parsed into ResDeviceInfo, the same type the queries
                // return.
                ResDeviceInfo model = JsonConvert.DeserializeObject<ResDeviceInfo>(param.Data.ToString());
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // The device number No must be unique; an existing number blocks the insert.
                if (deviceService.IsHaveDeviceInfo(model.No))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("已经存在编号为{0}的设备了", model.No));
                }
                // -1 is the service's failure value; any other value is the new device's id, used
                // below to read it back.
                int deviceId = deviceService.AddDeviceInfo(model);
                if (deviceId == -1)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                // A staff id that is not found still lets the log line be written, with an empty
                // name in place of the actor.
                StaffInfo staff = staffService.GetStaffInfoById(param.UserId);
                CommonHelper.Instance.WritLogs(string.Format("{0}新增了{1}（{2}）的物料", staff == null ? "" : staff.Name, model.Name, model.Model));
                // The new device is re-read by its id so the client gets the stored record rather
                // than the posted one; if that read returns null the call reports Error even
                // though the insert and its log line already happened.
                var resInfo = deviceService.GetDeviceInfoById(deviceId);
                if (resInfo == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                return CustomResult.Success(resInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "添加设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 修改设备
        /// </summary>
        [HttpPost]
        public CustomResult ModifyDeviceInfo(QueryParam param)
        {
            try
            {
                // The posted device carries its Id plus the new values, including No, Name and
                // Model.
                ResDeviceInfo model = JsonConvert.DeserializeObject<ResDeviceInfo>(param.Data.ToString());
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(param.Token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // The stored record serves two purposes: the No comparison below and the
                // before-values recorded in the operation log.
                ResDeviceInfo oldModel = deviceService.GetDeviceInfoById(model.Id);
                // Only a changed device number is checked for duplicates, so saving a device under
                // its own number passes.
                if (!model.No.Equals(oldModel.No) && deviceService.IsHaveDeviceInfo(model.No))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("已经存在编号为{0}的设备了", model.No));
                }
                bool isTrue = deviceService.ModifyDeviceInfo(model);
                if (!isTrue)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error);
                }
                // The log line is written only after a successful update and records both the old
                // and the new name and model.
                StaffInfo staff = staffService.GetStaffInfoById(param.UserId);
                CommonHelper.Instance.WritLogs(string.Format("{0}将物料:{1}（{2}）修改为:{3}({4})的物料",
                    staff == null ? "" : staff.Name, oldModel.Name, oldModel.Model, model.Name, model.Model));
                return CustomResult.Success(isTrue);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "修改设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        [HttpPost]
        public CustomResult DeleteDeviceInfo(QueryParam param)
        {
            try
            {
                // Batch delete of devices; Name and Model in each element are also used later for
                // the log lines.
                List<ResDeviceInfo> model = JsonConvert.DeserializeObject<List<ResDeviceInfo>>(param.Data.ToString());
                //token失效，重新登录
                string loginToken = param.Token;
                if (!Session.Instance.CheckeToken(loginToken))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // Every id is confirmed to exist before any deletion, so a batch with one unknown
                // id deletes nothing.
                foreach (var m in model)
                {
                    if (deviceService.GetDeviceInfoById(m.Id) == null)
                    {
                        return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没找到id为{0}的设备", m.Id));
                    }
                }
                // A false result is reported with the fixed message below, without the service's
                // actual reason.
                bool isTrue = deviceService.DeletDeviceInfo(model);
                if (!isTrue)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, "库存中存在该物料的数据，不能删除");
                }
                // The staff lookup happens once for the whole batch, after the delete has
                // succeeded.
                StaffInfo staff = staffService.GetStaffInfoById(param.UserId);
                foreach (var m in model)
                {
                    // One log line per deleted device, built from the Name and Model in the
                    // request body rather than from the stored records.
                    CommonHelper.Instance.WritLogs(string.Format("{0}删除了物料:{1}（{2}）", staff == null ? "" : staff.Name, m.Name, m.Model));
                }
                return CustomResult.Success(isTrue);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "删除设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 查询设备根据设备typeId
        /// </summary>
        /// <param name="typeId">设备type的id</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDeviceInfoByTypeId(int typeId, string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // A null result is reported as not found; an empty collection is returned as
                // success with no devices.
                IEnumerable<ResDeviceInfo> deviceInfo = deviceService.GetDeviceInfoByTypeId(typeId);
                // The not-found message names typeId even though any null from the service leads
                // here.
                if (deviceInfo == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没有找到typeId为{0}的设备", typeId));
                }
                return CustomResult.Success(deviceInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "根据typeId获取设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 查询设备根据设备typeId，只取配置的起始日期之后购入的设备
        /// </summary>
        /// <param name="typeId">设备type的id</param>
        /// <param name="token">登录后返回的token</param>
        [HttpGet]
        public CustomResult GetDeviceInfosByYears(int typeId, string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }

                // Default cutoff of six months before the current time, used only when no start
                // date is configured.
                DateTime startDate = DateTime.Now.AddMonths(-6);
                // The configured start date is kept under the key PurchasedDeviceStartDate as a
                // date string.
                string sDate = CommonHelper.Instance.GetServiceConfig("PurchasedDeviceStartDate");
                if (string.IsNullOrEmpty(sDate))
                {
                    // On the first call with no stored value the default is written back as a
                    // short date string and used for this call, time of day included. Later calls
                    // read the stored date, so the cutoff stays fixed instead of moving with the
                    // clock.
                    CommonHelper.Instance.SetServiceConfig("PurchasedDeviceStartDate", startDate.ToShortDateString());
                }
                else
                {
                    // DateTime.Parse reads the value with the current culture, the same culture
                    // ToShortDateString used when writing it; an unparseable value throws and
                    // comes back as an Error result.
                    startDate = DateTime.Parse(sDate);
                }

                // Devices of the given type bought after startDate are requested; null becomes a
                // not-found Error, an empty list is a success.
                IEnumerable<ResDeviceInfo> deviceInfo = deviceService.GetDeviceInfosByYears(typeId, startDate);
                if (deviceInfo == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, string.Format("没有找到typeId为{0}的设备", typeId));
                }
                return CustomResult.Success(deviceInfo);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "根据typeId获取设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }
        /// <summary>
        /// 获取设备总数
        /// </summary>
        [HttpGet]
        public CustomResult GetDeviceCount(string token)
        {
            try
            {
                //token失效，重新登录
                if (!Session.Instance.CheckeToken(token))
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.TokenInvalid, "安全验证失败，请重新登录");
                }
                // The count is returned as the payload without a null or range check.
                return CustomResult.Success(deviceService.GetDeviceCount());
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Fatal, "根据typeId获取设备信息时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }
    }
}
