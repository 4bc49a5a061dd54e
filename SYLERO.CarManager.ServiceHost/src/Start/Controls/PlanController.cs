/*
 * Exposes plan records over Web API: adding, editing, deleting and status changes, several paged
 * list queries, a fully assembled single-plan read, history reads, and a call that passes a plan
 * to ChangePlatformconfigByPlanChangeEquipment. Every action first checks its token through
 * Session.Instance.CheckeToken. It then hands the work to the plan service, with the system
 * service used for SystemInfo lookups, and wraps the outcome in CustomResult. POST actions carry
 * their payload as JSON text in QueryParam.Data and parse it with Newtonsoft.Json, while GET
 * actions take plain query parameters. A rejected token returns code 100000005, and any exception
 * is logged at Error level and returned as code 100000003 with the exception message.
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
	/// Actions report failures inside the returned CustomResult body rather than by letting
	/// exceptions escape, since every action body sits in a try that catches Exception.
	/// </summary>
	public class PlanController : ApiController
	{
		/// <summary>
		/// Both services are created together with the controller instance and shared by all of its
		/// actions; they are not injected from outside.
		/// </summary>
		private IPlanService _planService = new PlanService();

		/// <summary>
		/// Used only to fill SystemInfo on platform system entries, in the single-plan read and
		/// both history reads.
		/// </summary>
		private ISystemService _systemService = new SystemService();

		[HttpPost]
		public CustomResult AddPlanInfo(QueryParam param)
		{
			try
			{
				// Data is parsed before the token is checked, so malformed JSON or a null Data
				// ends in the catch block with code 100000003 whatever the token holds.
				ResPlanInfo resPlanInfo = JsonConvert.DeserializeObject<ResPlanInfo>(param.Data.ToString());
				if (!Session.Instance.CheckeToken(param.Token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				// Plan numbers must be unique, so an existing No rejects the add before the
				// service's AddPlanInfo is called.
				if (_planService.IsHavePlanInfoOfNo(resPlanInfo.No))
				{
					return CustomResult.Fail(100000003, $"已经存在编号为{resPlanInfo.No}的计划任务书", null);
				}
				// A null result from the service counts as a failed insert and returns code
				// 100000003 with no message.
				ResPlanInfo added = _planService.AddPlanInfo(resPlanInfo);
				if (added == null)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				// The response carries the object returned by AddPlanInfo, not the parsed request
				// payload.
				return CustomResult.Success(added, string.Empty);
			}
			catch (Exception ex)
			{
				// The log entry keeps the full exception, while the caller only receives
				// ex.Message.
				LogHelper.WriteLog(LogLevelEnum.Error, "添加任务计划书时发生异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		[HttpPost]
		public CustomResult ModifyPlanInfo(QueryParam param)
		{
			try
			{
				ResPlanInfo resPlanInfo = JsonConvert.DeserializeObject<ResPlanInfo>(param.Data.ToString());
				if (!Session.Instance.CheckeToken(param.Token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				// The uniqueness check runs only when the number changes: the stored plan is
				// loaded by Id and its No is compared with the incoming one. For example, stored
				// "A1" and incoming "A1" skips the lookup, while incoming "B2" rejects the edit if
				// any plan already has "B2". If GetPlanInfoById returns null, reading No throws
				// and the catch turns it into code 100000003.
				if (!_planService.GetPlanInfoById(resPlanInfo.Id).No.Equals(resPlanInfo.No) && _planService.IsHavePlanInfoOfNo(resPlanInfo.No))
				{
					return CustomResult.Fail(100000003, $"已经存在编号为{resPlanInfo.No}的计划任务书", null);
				}
				// The service reports success as a bool; false becomes code 100000003, and true is
				// echoed back as the result data.
				bool modified = _planService.ModifyPlanInfo(resPlanInfo);
				if (!modified)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(modified, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "修改任务计划书时发生异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		[HttpPost]
		public CustomResult DeletePlanInfos(QueryParam param)
		{
			try
			{
				// Data must be a JSON array of plans; the whole list goes to the service in one
				// call, so the batch yields a single bool outcome.
				List<ResPlanInfo> plans = JsonConvert.DeserializeObject<List<ResPlanInfo>>(param.Data.ToString());
				if (!Session.Instance.CheckeToken(param.Token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				bool deleted = _planService.DeletePlanInfos(plans);
				if (!deleted)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(deleted, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "删除任务计划书时发生异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// No status rules are applied here; the parsed plan goes straight to the service, and only
		/// its bool result is checked.
		/// </summary>
		[HttpPost]
		public CustomResult ChangePlanInfoStatus(QueryParam param)
		{
			try
			{
				ResPlanInfo resPlanInfo = JsonConvert.DeserializeObject<ResPlanInfo>(param.Data.ToString());
				if (!Session.Instance.CheckeToken(param.Token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				bool changed = _planService.ChangePlanInfoStatus(resPlanInfo);
				if (!changed)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(changed, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "修改任务计划书状态时发生异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// Keyword paged list; keyWord and staffId are passed unchanged to the service, which also
		/// sets the total through the out parameter.
		/// </summary>
		[HttpGet]
		public CustomResult GetPlanInfosByPage(int pageIndex, int pageSize, string keyWord, int staffId, string token)
		{
			try
			{
				if (!Session.Instance.CheckeToken(token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				// The zero start value is never read, because an out argument must be assigned by
				// the called method before it returns.
				int totalCount = 0;
				IEnumerable<ResPlanInfo> planInfosByPage = _planService.GetPlanInfosByPage(pageIndex, pageSize, keyWord, staffId, out totalCount);
				if (planInfosByPage == null)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				// The reply carries pageIndex as given, the number of items in this page and the
				// service's total. For example, a returned page of 10 items with totalCount set to
				// 23 yields 10 and 23.
				return CustomResult.Success(pageIndex, planInfosByPage.Count(), totalCount, planInfosByPage, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "关键字分页查询任务计划书时异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// Same flow as the keyword query above, but the rows come from GetPlanInfosOfChagerByPage.
		/// </summary>
		[HttpGet]
		public CustomResult GetPlanInfosOfChagerByPage(int pageIndex, int pageSize, string keyWord, int staffId, string token)
		{
			try
			{
				if (!Session.Instance.CheckeToken(token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				int totalCount = 0;
				IEnumerable<ResPlanInfo> planInfosOfChagerByPage = _planService.GetPlanInfosOfChagerByPage(pageIndex, pageSize, keyWord, staffId, out totalCount);
				if (planInfosOfChagerByPage == null)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(pageIndex, planInfosOfChagerByPage.Count(), totalCount, planInfosOfChagerByPage, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "关键字分页查询任务计划书时异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// Takes no staffId; keyword and paging go to GetPlanInfosByPageOfApproved, and the reply
		/// has the same paged shape as the other list queries.
		/// </summary>
		[HttpGet]
		public CustomResult GetPlanInfosByPageOfApproved(int pageIndex, int pageSize, string keyword, string token)
		{
			try
			{
				if (!Session.Instance.CheckeToken(token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				int totalCount = 0;
				IEnumerable<ResPlanInfo> planInfosByPageOfApproved = _planService.GetPlanInfosByPageOfApproved(pageIndex, pageSize, keyword, out totalCount);
				if (planInfosByPageOfApproved == null)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(pageIndex, planInfosByPageOfApproved.Count(), totalCount, planInfosByPageOfApproved, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "获取所有大于审批通过小于结题的任务书时异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// Same flow as the two staffId queries above, backed by GetPlanInfosOfTaskChagerByPage.
		/// </summary>
		[HttpGet]
		public CustomResult GetPlanInfosOfTaskChagerByPage(int pageIndex, int pageSize, string keyWord, int staffId, string token)
		{
			try
			{
				if (!Session.Instance.CheckeToken(token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				int totalCount = 0;
				IEnumerable<ResPlanInfo> planInfosOfTaskChagerByPage = _planService.GetPlanInfosOfTaskChagerByPage(pageIndex, pageSize, keyWord, staffId, out totalCount);
				if (planInfosOfTaskChagerByPage == null)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(pageIndex, planInfosOfTaskChagerByPage.Count(), totalCount, planInfosOfTaskChagerByPage, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "关键字分页查询任务计划书时异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// POST overload of GetPlanInfosByPage: filter criteria arrive as a whole ResPlanInfo in
		/// Data instead of a keyword, and paging comes from QueryParam fields.
		/// </summary>
		[HttpPost]
		public CustomResult GetPlanInfosByPage(QueryParam param)
		{
			try
			{
				ResPlanInfo resPlanInfo = JsonConvert.DeserializeObject<ResPlanInfo>(param.Data.ToString());
				int pageIndex = param.pageIndex;
				int pageSize = param.pageSize;
				if (!Session.Instance.CheckeToken(param.Token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				int totalCount = 0;
				// The parsed plan is passed to the service as the filter object.
				IEnumerable<ResPlanInfo> planInfosByPage = _planService.GetPlanInfosByPage(pageIndex, pageSize, resPlanInfo, out totalCount);
				if (planInfosByPage == null)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(pageIndex, planInfosByPage.Count(), totalCount, planInfosByPage, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "高级分页查询任务计划书时异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// Builds the full plan tree in the controller: the plan, then its platform systems with
		/// their inner types and items, then its groups with the items for each group type. Each
		/// level is a separate service call per parent. For example, a plan with 3 systems of 2
		/// inner types each costs 1 plan read, 1 system list, 3 inner-type lists, up to 6 item
		/// lists and 3 SystemInfo lookups before the groups are loaded.
		/// </summary>
		[HttpGet]
		public CustomResult GetPlanInfoById(int id, string token)
		{
			try
			{
				if (!Session.Instance.CheckeToken(token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				ResPlanInfo plan = _planService.GetPlanInfoById(id);
				if (plan == null)
				{
					return CustomResult.Fail(100000003, $"没有找到Id为{id}的平台车配置信息", null);
				}
				// ToList materializes the systems, so the objects modified in the loop are the
				// same ones attached to the plan afterwards.
				List<PlatformSystemInfo> systems = _planService.GetPlanSystemInfosbyPlanId(plan.Id).ToList();
				foreach (PlatformSystemInfo system in systems)
				{
					List<PlatformSystemInerTypeInfo> innerTypes = _planService.GetPlanSystemInerTypesByPlanSystemId(system.Id).ToList();
					foreach (PlatformSystemInerTypeInfo innerType in innerTypes)
					{
						// Only the three listed InrgroupType values load a child list; any other
						// type leaves the item lists as they came from the service.
						switch (innerType.Type)
						{
						case InrgroupType.Instrument:
							innerType.PlatformSystemDocmentInfos = _planService.GetPlatformSystemDocmentInfosByInerTypeId(innerType.Id).ToList();
							break;
						case InrgroupType.Equipment:
							innerType.PlatformSystemDeviceInfos = _planService.GetPlatformSystemDeviceInfosByInerTypeId(innerType.Id).ToList();
							break;
						case InrgroupType.SoftWare:
							innerType.PlatformSystemSoftWareInfos = _planService.GetPlatformSystemSoftWareInfosByInerTypeId(innerType.Id).ToList();
							break;
						}
					}
					// ToList copies innerTypes into a new list, but its elements are the same
					// objects filled above.
					system.PlatformSystemInerTypeInfos = innerTypes.ToList();
					// One system-service lookup is made per platform system, keyed by its
					// SystemId.
					system.SystemInfo = _systemService.GetSystemInfoById(system.SystemId);
				}
				plan.PlatformSystemInfos = systems;
				// Groups are loaded after the systems. Each group gets only the list that matches
				// its PlatGroupType, and types not listed in the switch get none.
				List<PlanGroupInfo> groups = _planService.GetPlatformConfigGroupInfosByPlanId(plan.Id).ToList();
				foreach (PlanGroupInfo group in groups)
				{
					switch (group.Type)
					{
					case PlatGroupType.EquipmentConfig:
						group.PlatformEquipmentInfos = _planService.GetPlatformEquipmentInfosByGroupId(group.Id).ToList();
						break;
					case PlatGroupType.DocumentConfig:
						group.DocmentInfos = _planService.GetPlatformDocmentInfosByGroupId(group.Id).ToList();
						break;
					case PlatGroupType.ParameterConfig:
						group.PlatformParameterInfos = _planService.GetPlatformParameterInfosByGroupId(group.Id).ToList();
						break;
					case PlatGroupType.SoftWareConfig:
						group.SoftWareInfos = _planService.GetPlatformSoftWareInfosByGroupId(group.Id).ToList();
						break;
					case PlatGroupType.RepairTask:
						group.RepairEquipmentInfos = _planService.GetRepairEquipmentInfosByGrouId(group.Id).ToList();
						break;
					case PlatGroupType.InspectionTask:
						group.PlanTaskInfos = _planService.GetPlanTaskInfosByGroupId(group.Id).ToList();
						// The label comes from the parent plan's Type rather than from the task,
						// so for the three labelled plan types, every task in the group gets the
						// same text.
						group.PlanTaskInfos.ForEach(delegate(PlanTaskInfo t)
						{
							switch (plan.Type)
							{
							case PlanType.驻厂安装调试计划:
								t.TaskType = "安装任务";
								break;
							case PlanType.零公里工作计划:
								t.TaskType = "年检任务";
								break;
							// This plan type assigns no label, so TaskType keeps whatever value
							// the service loaded.
							case PlanType.则检计划:
								break;
							case PlanType.后送维修计划:
								t.TaskType = "维护任务";
								break;
							}
						});
						break;
					case PlatGroupType.YearlySpectionTask:
						group.YearlySpectionItemInfos = _planService.GetYearlySpectionItemInfosByGroupId(group.Id).ToList();
						break;
					}
				}
				plan.PlanGroupInfos = groups;
				return CustomResult.Success(plan, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "根据id获取任务书计划信息时发生异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// GET history list by keyword; it uses the same paged reply shape as the current-plan
		/// queries.
		/// </summary>
		[HttpGet]
		public CustomResult GetHistoryPlanInfosByPage(int pageIndex, int pageSize, string keyWord, string token)
		{
			try
			{
				if (!Session.Instance.CheckeToken(token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				int totalCount = 0;
				IEnumerable<ResPlanInfo> historyPlanInfosByPage = _planService.GetHistoryPlanInfosByPage(pageIndex, pageSize, keyWord, out totalCount);
				if (historyPlanInfosByPage == null)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(pageIndex, historyPlanInfosByPage.Count(), totalCount, historyPlanInfosByPage, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "关键字分页查询历史任务计划书时异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// POST overload that takes a ResPlanInfo filter in Data and paging from QueryParam,
		/// mirroring the advanced current-plan query.
		/// </summary>
		[HttpPost]
		public CustomResult GetHistoryPlanInfosByPage(QueryParam param)
		{
			try
			{
				ResPlanInfo resPlanInfo = JsonConvert.DeserializeObject<ResPlanInfo>(param.Data.ToString());
				int pageIndex = param.pageIndex;
				int pageSize = param.pageSize;
				if (!Session.Instance.CheckeToken(param.Token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				int totalCount = 0;
				IEnumerable<ResPlanInfo> historyPlanInfosByPage = _planService.GetHistoryPlanInfosByPage(pageIndex, pageSize, resPlanInfo, out totalCount);
				if (historyPlanInfosByPage == null)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(pageIndex, historyPlanInfosByPage.Count(), totalCount, historyPlanInfosByPage, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "高级分页查询历史任务计划书时异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// No child lists are loaded here; the controller only fills SystemInfo on the
		/// PlatformSystemInfos the service returned.
		/// </summary>
		[HttpGet]
		public CustomResult GetHistoryPlanInfoById(int historyPlanId, string token)
		{
			try
			{
				if (!Session.Instance.CheckeToken(token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				ResPlanInfo historyPlanInfoById = _planService.GetHistoryPlanInfoById(historyPlanId);
				if (historyPlanInfoById == null)
				{
					return CustomResult.Fail(100000003, $"没有找到Id为{historyPlanId}的平台车配置信息", null);
				}
				// If the returned plan has a null PlatformSystemInfos, this call throws and the
				// catch returns code 100000003.
				historyPlanInfoById.PlatformSystemInfos.ForEach(delegate(PlatformSystemInfo s)
				{
					s.SystemInfo = _systemService.GetSystemInfoById(s.SystemId);
				});
				return CustomResult.Success(historyPlanInfoById, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "根据id获取历史任务书计划信息时发生异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// Looks up history by the current plan's Id (planId), not by a history Id. A null result
		/// is reported with its own message instead of a bare failure.
		/// </summary>
		[HttpGet]
		public CustomResult GetNearrestHistoryPlanInfoById(int planId, string token)
		{
			try
			{
				if (!Session.Instance.CheckeToken(token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				ResPlanInfo nearrestHistoryPlanInfoById = _planService.GetNearrestHistoryPlanInfoById(planId);
				if (nearrestHistoryPlanInfoById == null)
				{
					return CustomResult.Fail(100000003, "没有历史记录", null);
				}
				nearrestHistoryPlanInfoById.PlatformSystemInfos.ForEach(delegate(PlatformSystemInfo s)
				{
					s.SystemInfo = _systemService.GetSystemInfoById(s.SystemId);
				});
				return CustomResult.Success(nearrestHistoryPlanInfoById, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "根据任务计划id获取历史任务书计划信息时发生异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}

		/// <summary>
		/// The parsed plan goes to the service unchanged; false returns code 100000003 with no
		/// message, and true is echoed back.
		/// </summary>
		[HttpPost]
		public CustomResult ChangePlatformconfigByPlanChangeEquipment(QueryParam param)
		{
			try
			{
				ResPlanInfo resPlanInfo = JsonConvert.DeserializeObject<ResPlanInfo>(param.Data.ToString());
				if (!Session.Instance.CheckeToken(param.Token))
				{
					return CustomResult.Fail(100000005, "安全验证失败，请重新登录", null);
				}
				bool changed = _planService.ChangePlatformconfigByPlanChangeEquipment(resPlanInfo);
				if (!changed)
				{
					return CustomResult.Fail(100000003, null, null);
				}
				return CustomResult.Success(changed, string.Empty);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogLevelEnum.Error, "根据计划书中所有任务变更的设备信息去更新车辆配置信息时异常", ex, null);
				return CustomResult.Fail(100000003, ex.Message, null);
			}
		}
	}
}
