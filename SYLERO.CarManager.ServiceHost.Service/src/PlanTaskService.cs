/*
 * Reads and writes plan tasks, the files attached to them and equipment change records, and moves
 * the owning plan's status forward as tasks change. Each public method opens its own
 * SYLEROCarManagerEntities context, queries or changes rows, and saves before the context is
 * disposed. The private converters translate between entity rows and the model types. Rows hold
 * nullable ints, 0/1 flags and 1900-01-01 as an empty date; models hold plain values, bools, enums
 * and DateTime.MinValue. ChangeTaskStatus is the one method that coordinates other state: it
 * recomputes the plan status from all its tasks and, on one rejection status, updates a repair
 * platform config and unqualified-device records.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
	public class PlanTaskService : IService.IPlanTaskService
	{
		/// <summary>
		/// Created with each service instance and used only by ChangeTaskStatus, to find and change
		/// the whole-vehicle repair platform config of a task.
		/// </summary>
		RepairPlatformCarInfoConfigService repairPlatformCarInfoConfigService = new RepairPlatformCarInfoConfigService();
		#region 数据转换

		/// <summary>
		/// Names are resolved from lists the caller has already loaded, so no query runs per task;
		/// an unmatched id gives an empty name. A null date, or one equal to 1900-01-01, becomes
		/// DateTime.MinValue, which undoes the sentinel written on save. Int flags map to true only
		/// when they equal 1, so a stored 2 reads as false.
		/// </summary>
		private PlanTaskInfo ConvertToPlanTaskInfo(PlanTask model, List<StaffInfo> staffInfos, List<PlanInfo> planInfos)
		{
			var staffInfo = staffInfos.FirstOrDefault(s => s.Id == model.AssignPersonId);
			var planInfo = planInfos.FirstOrDefault(p => p.Id == model.PlanId);
			var info = new PlanTaskInfo
			{
				AssignDate = model.AssignDate.HasValue && model.AssignDate.Value != new DateTime(1900, 1, 1) ? model.AssignDate.Value : DateTime.MinValue,
				AssignPersonId = model.AssignPersonId ?? 0,
				ChargerId = model.ChargerId ?? 0,
				ChargerName = model.ChargerName,
				Describe = model.Describe,
				EndDate = model.EndDate.HasValue && model.EndDate.Value != new DateTime(1900, 1, 1) ? model.EndDate.Value : DateTime.MinValue,
				Extend = model.Extend ?? 0,
				ExtendEx = model.ExtendEx,
				FileIcon = model.FileIcon,
				FileName = model.FileName,
				FilePath = model.FilePath,
				FileSize = model.FileSize ?? 0.0,
				IsChangeTask = model.IsChangeTask == 1 ? true : false,
				IsDelete = model.IsDelete == 1 ? true : false,
				Name = model.Name,
				PlanEndDate = model.PlanEndDate.HasValue && model.PlanEndDate.Value != new DateTime(1900, 1, 1) ? model.PlanEndDate.Value : DateTime.MinValue,
				PlanStartDate = model.PlanStartDate.HasValue && model.PlanStartDate.Value != new DateTime(1900, 1, 1) ? model.PlanStartDate.Value : DateTime.MinValue,
				PlanId = model.PlanId ?? 0,
				RejectReason = model.RejectReason,
				Status = (ProductStatusEnum)model.Status,
				StartData = model.StartData.HasValue && model.StartData.Value != new DateTime(1900, 1, 1) ? model.StartData.Value : DateTime.MinValue,
				Id = model.Id,
				AssignPersonName = staffInfo == null ? "" : staffInfo.Name,
				PlanName = planInfo == null ? "" : planInfo.Name,
				Address = model.Address
			};
			// With no matching plan, TaskType is left unset.
			if (planInfo == null)
				return info;
			// The plan's Type is read through .Value, so a plan row with a null Type throws here.
			// A type other than the three listed leaves TaskType unset.
			switch ((PlanType)planInfo.Type.Value)
			{
				case PlanType.安装:
					info.TaskType = "安装任务";
					break;
				case PlanType.维护:
					info.TaskType = "维护任务";
					break;
				case PlanType.年检:
					info.TaskType = "年检任务";
					break;
			}
			return info;
		}

		/// <summary>
		/// Id and ExtendEx are not copied onto the new row. The bool flags are stored as 1 or 0.
		/// </summary>
		private PlanTask ConvertToPlanTask(PlanTaskInfo model)
		{
			// When a task is added, dates at or before 1900-01-01 (DateTime.MinValue included) are
			// stored as 1900-01-01. Because of that they are read back as
			// DateTime.MinValue.
			var dateTime = new DateTime(1900, 1, 1);
			return new PlanTask
			{
				AssignDate = model.AssignDate > dateTime ? model.AssignDate : dateTime,
				AssignPersonId = model.AssignPersonId,
				ChargerId = model.ChargerId,
				ChargerName = model.ChargerName,
				Describe = model.Describe,
				StartData = model.StartData > dateTime ? model.StartData : dateTime,
				EndDate = model.EndDate > dateTime ? model.EndDate : dateTime,

				FileIcon = model.FileIcon,
				FileName = model.FileName,
				FilePath = model.FilePath,
				FileSize = model.FileSize,
				IsChangeTask = model.IsChangeTask ? 1 : 0,
				IsDelete = model.IsDelete ? 1 : 0,
				Name = model.Name,
				PlanEndDate = model.PlanEndDate > dateTime ? model.PlanEndDate : dateTime,
				PlanStartDate = model.PlanStartDate > dateTime ? model.PlanStartDate : dateTime,
				RejectReason = model.RejectReason,
				Status = (int)model.Status,
				PlanId = model.PlanId,
				Extend = model.Extend,
				Address = model.Address

			};
		}

		/// <summary>
		/// Null numeric columns become 0. The uploader name comes from the preloaded staff list, or
		/// is empty when no staff member matches UpPersonId.
		/// </summary>
		private PlanTaskFileInfo ConverToPlanTaskFileInfo(PlanTaskFile model, List<StaffInfo> staffInfos)
		{
			var staffinfo = staffInfos.FirstOrDefault(s => s.Id == model.UpPersonId);
			return new PlanTaskFileInfo
			{
				FileIcon = model.FileIcon,
				FileName = model.FileName,
				FilePath = model.FilePath,
				FileSize = model.FileSize ?? .0,
				Id = model.Id,
				IsDelete = model.IsDelete ?? 0,
				PlanTaskId = model.PlanTaskId ?? 0,
				Type = model.Type ?? 0,
				UpPersonId = model.UpPersonId ?? 0,
				UpPersonName = staffinfo == null ? "" : staffinfo.Name
			};
		}

		/// <summary>
		/// Id is copied from the model as is. FileSize is cast to double before it is stored.
		/// </summary>
		private PlanTaskFile ConverToPlanTaskFile(PlanTaskFileInfo model, List<StaffInfo> staffInfos)
		{
			var staffinfo = staffInfos.FirstOrDefault(s => s.Id == model.UpPersonId);

			return new PlanTaskFile
			{
				FileIcon = model.FileIcon,
				FileName = model.FileName,
				FilePath = model.FilePath,
				FileSize = (double)model.FileSize,
				Id = model.Id,
				IsDelete = model.IsDelete,
				PlanTaskId = model.PlanTaskId,
				Type = model.Type,
				UpPersonId = model.UpPersonId,
			};
		}
		/// <summary>
		/// Several fields change name on the way to the row: FK_Id becomes DeviceId, ObjId becomes
		/// PlatDeviceId, NewObjId becomes NewDeviceId and RepairOrderId becomes PlanId. The
		/// Operation and Type enums are stored as their int values.
		/// </summary>
		private PlanChangeEquipment ConverToPlanChangeEquipment(RepairEquipmentInfo model)
		{
			return new PlanChangeEquipment
			{
				DeviceId = model.FK_Id,
				GroupId = model.GroupId,
				Id = model.Id,
				InerTypeId = model.InerTypeId,
				MainParameter = model.MainParameter,
				NewModel = model.NewModel,
				NewName = model.NewName,
				NewNo = model.NewNo,
				NewSerialNumber = model.NewSerialNumber,
				OldModel = model.OldModel,
				OldName = model.OldeName,
				OldNo = model.OldeNo,
				OldSerialNumber = model.OldSerialNumber,
				Operation = (int)model.Operation,
				PlatDeviceId = model.ObjId,
				PlatformSystemId = model.PlatSystemId,
				StaffId = model.StaffId,
				Type = (int)model.Type,
				planTaskId = model.PlanTaskId,
				PlanId = model.RepairOrderId,
				NewDeviceId = model.NewObjId,
				NewBran = model.NewBrand,
				OldBran = model.OldBrand
			};
		}

		/// <summary>
		/// RepairOrderId is filled from PlanId, so on reading it
		/// carries the stored repair order id.
		/// </summary>
		private RepairEquipmentInfo ConverToPlanChangeEquipment(PlanChangeEquipment model)
		{
			// Null ids become 0. Operation and Type are cast back from the stored ints without
			// checking that the value is defined in the enum.
			return new RepairEquipmentInfo
			{
				FK_Id = model.DeviceId ?? 0,
				GroupId = model.GroupId ?? 0,
				Id = model.Id,
				InerTypeId = model.InerTypeId ?? 0,
				MainParameter = model.MainParameter,
				NewModel = model.NewModel,
				NewName = model.NewName,
				NewNo = model.NewNo,
				NewSerialNumber = model.NewSerialNumber,
				OldModel = model.OldModel,
				OldeName = model.OldName,
				OldeNo = model.OldNo,
				OldSerialNumber = model.OldSerialNumber,
				Operation = (OperationType)model.Operation,
				StaffId = model.StaffId ?? 0,
				Type = (EquipemtType)model.Type,
				PlanTaskId = model.planTaskId ?? 0,
				ObjId = model.PlatDeviceId ?? 0,
				PlatSystemId = model.PlatformSystemId ?? 0,
				NewObjId = model.NewDeviceId ?? 0,
				NewBrand = model.NewBran,
				OldBrand = model.OldBran,
				RepairOrderId = model.PlanId ?? 0
			};

		}
		#endregion
		/// <summary>
		/// Returns false when either the plan or the task row is missing. A task still at status 0
		/// moves to 1, whatever the model says; otherwise the model's status is taken. For example,
		/// stored 0 with model 3 gives 1, and stored 2 with model 3 gives 3. AssignDate is always
		/// the current time. Only DateTime.MinValue dates are turned into the 1900-01-01 sentinel.
		/// The plan is set to status 6.
		/// </summary>
		public bool AssginTaskPerson(PlanTaskInfo model)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var plan = entity.PlanInfoes.FirstOrDefault(p => p.Id == model.PlanId);
					var task = entity.PlanTasks.FirstOrDefault(r => r.Id == model.Id);
					if (plan == null || task == null)
						return false;
					task.Status = task.Status == 0 ? 1 : (int)model.Status;
					task.Address = model.Address;
					task.ChargerId = model.ChargerId;
					task.AssignPersonId = model.AssignPersonId;
					task.AssignDate = DateTime.Now;
					task.ChargerName = model.ChargerName;
					task.Describe = model.Describe;
					task.PlanEndDate = model.PlanEndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanEndDate;
					task.PlanStartDate = model.PlanStartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanStartDate;
					task.StartData = model.StartData == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.StartData;
					task.EndDate = model.EndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndDate;
					plan.Status = plan.CurrentStatus = 6;
					// SaveChanges returns the number of entries written, which is never negative.
					// So this returns true whenever the save does not throw.
					return entity.SaveChanges() >= 0;
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Works as an upsert keyed on Id. A model whose Id matches no row is inserted through the
		/// converter. Otherwise the tracked row is overwritten field by field, using the same name
		/// mapping as ConverToPlanChangeEquipment.
		/// </summary>
		public bool SavePlanChangeEquipMent(RepairEquipmentInfo model)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var item = entity.PlanChangeEquipments.FirstOrDefault(p => p.Id == model.Id);
					if (item == null)
					{
						entity.PlanChangeEquipments.Add(ConverToPlanChangeEquipment(model));
					}
					else
					{
						item.DeviceId = model.FK_Id;
						item.GroupId = model.GroupId;
						item.Id = model.Id;
						item.InerTypeId = model.InerTypeId;
						item.MainParameter = model.MainParameter;
						item.NewModel = model.NewModel;
						item.NewName = model.NewName;
						item.NewNo = model.NewNo;
						item.NewSerialNumber = model.NewSerialNumber;
						item.OldModel = model.OldModel;
						item.OldName = model.OldeName;
						item.OldNo = model.OldeNo;
						item.OldSerialNumber = model.OldSerialNumber;
						item.Operation = (int)model.Operation;
						item.PlatDeviceId = model.ObjId;
						item.PlatformSystemId = model.PlatSystemId;
						item.StaffId = model.StaffId;
						item.Type = (int)model.Type;
						item.planTaskId = model.PlanTaskId;
						item.PlanId = model.RepairOrderId;
						item.NewDeviceId = model.NewObjId;
						item.NewBran = model.NewBrand;
						item.OldBran = model.OldBrand;
					}
					return entity.SaveChanges() >= 0;
				}
			}
			catch
			{

				throw;
			}

		}

		/// <summary>
		/// Looks up the change record by Id and removes it in a single save.
		/// </summary>
		public bool DeletePlanChangeEquipMent(int Id)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var item = entity.PlanChangeEquipments.FirstOrDefault(p => p.Id == Id);
					entity.PlanChangeEquipments.Remove(item);
					return entity.SaveChanges() >= 0;
				}
			}
			catch
			{

				throw;
			}
		}

		/// <summary>
		/// Saves in two rounds. The first writes the task's status, end date and reject reason. The
		/// second writes the plan status and any unqualified-device records.
		/// </summary>
		public bool ChangeTaskStatus(PlanTaskInfo model)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var plan = entity.PlanInfoes.FirstOrDefault(p => p.Id == model.PlanId);
					var planTask = entity.PlanTasks.FirstOrDefault(r => r.Id == model.Id);
					if (plan == null || planTask == null)
					{
						return false;
					}
					planTask.Status = (int)model.Status;
					planTask.EndDate = DateTime.Now;
					planTask.RejectReason = model.RejectReason;
					// The task change must be saved before the plan status is worked out. The
					// later PlanTasks query reads the database, not the context's pending changes,
					// so without this save the task's old status would be counted.
					bool isSave = entity.SaveChanges() >= 0;
					if (isSave)
					{
						//相应的任务也要进行相关状态的推进
						// 相关任务的调用 和 相应的进度状态的推进

						#region 平台车和仪器校准检测的维修单创建
						if (model.Status == ProductStatusEnum.仪器和平台车审核不通过)
                        {
                            // Looks up the whole-vehicle config for this task. When one exists, it
                            // records model.AssignPersonId as the repair approver and marks the
                            // config invalid through the other service.
                            var item = repairPlatformCarInfoConfigService.GetRepairPlatformCarInfoConfigInfo(planTask.Id, RepairPlatformCarInfoConfigType.整车 );
                            if (item != null)
                            {
                                item.RepairApproveStaffId = model.AssignPersonId;
                                item.Status = ProjectStatusEnum.无效;
                                repairPlatformCarInfoConfigService.ChangeStatus(item);
                            }
                            //退回项目
                            var rebackDevices = entity.RebackDevices.Where(
                                r => r.Type == 1 && r.F_KId == planTask.Id && r.IsBackToPurchase == 1);
                            // Looks at returned devices of Type 1 for this task that are flagged
                            // to go back to purchasing. Each one creates or refreshes an
                            // unqualified-device record.
                            foreach (var rebackDevice in rebackDevices)
                            {
                                // The lookup matches on task id and device id, checking records
                                // added in this context first, so each returned device has its
                                // own record.
                                var deviceId = rebackDevice.DeviceId;
                                var deviceOfUnqualified =
                                    entity.DeviceOfUnqualifieds.Local.FirstOrDefault(
                                        q => q.PlantaskId == planTask.Id && q.DeviceId == deviceId ) ??
                                    entity.DeviceOfUnqualifieds.FirstOrDefault(
                                        q => q.PlantaskId == planTask.Id && q.DeviceId == deviceId );
                                if (deviceOfUnqualified == null)
                                {
                                    // A new record starts with Source 1 and Status 1. Its deal and
                                    // quality dates hold the 1900-01-01 sentinel and its content
                                    // fields are empty.
                                    entity.DeviceOfUnqualifieds.Add( new DeviceOfUnqualified
                                    {
                                        CreateDateTime = DateTime.Now,
                                        DealDateTime =new DateTime(1900,1,1),
                                        DelContent = string.Empty,
                                        DeviceId = rebackDevice.DeviceId,
                                        FactoryId = rebackDevice.FactoryInfoId,
                                        PlantaskId = planTask.Id,
                                        Source = 1,
                                        Status = 1,
                                        Num = rebackDevice.Num,
                                        QualityDateTime = new DateTime(1900,1,1),
                                        QulityContent = string.Empty
                                    } );
                                }
                                else
                                {
                                    // An existing record keeps its status and dates; only the
                                    // factory and quantity are refreshed from the returned device.
                                    deviceOfUnqualified.FactoryId = rebackDevice.FactoryInfoId;
                                    deviceOfUnqualified.Num = rebackDevice.Num;
                                }
                            }
						}
					    #endregion
						// The plan status is derived from every task of the plan, as stored after
						// the first save.
						var planTasks = entity.PlanTasks.Where(t => t.PlanId == model.PlanId);
						// When every task is at status 3 or 4, the plan goes to 8. Otherwise it
						// goes to 5 if any task is still 0, and to 7 if none is. For example,
						// {3,4} gives 8, {0,4} gives 5 and {1,4} gives 7. With no tasks, both
						// counts are 0, so the plan goes to 8.
						if (planTasks.Count() == planTasks.Where(t => t.Status == 4 || t.Status == 3).Count())
						{
							plan.CurrentStatus = plan.Status = 8;
						}
						else
						{
							if (planTasks.FirstOrDefault(t => t.Status == 0) != null)
							{

								plan.CurrentStatus = plan.Status = 5;
							}
							else
							{
								plan.CurrentStatus = plan.Status = 7;
							}
						}

						// This save writes the plan status together with any DeviceOfUnqualified
						// rows added or changed above.
						isSave = entity.SaveChanges() >= 0;
					}
					return isSave;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Joins plan teams to their members and then to staff, keeping rows whose team belongs to
		/// planId. A staff member sitting in several teams of the plan appears once per membership.
		/// </summary>
		public IEnumerable<StaffInfo> GetGroupStaffsByPlanId(int planId)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var list = new List<StaffInfo>();
					var members = from p in entity.PlanTeams
								  join s in entity.PlanTeamMenbers on (int?)p.Id equals s.PlanTeamId
								  select new { PlanId = p.PlanId, s };
					var results = from p in entity.StaffInfoes
								  join s in members on (int?)p.Id equals s.s.StaffId
								  select new { s = p, s.PlanId };
					foreach (var item in results.Where(p => p.PlanId == planId))
					{
						list.Add(item.s);
					}
					return list;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Returns null when no task has this Id. Staff and plans are loaded in full so the
		/// converter can resolve names in memory. Files and equipment change records are then
		/// attached to the result.
		/// </summary>
		public PlanTaskInfo GetPlanTaskInfoById(int Id)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var query = entity.PlanTasks.FirstOrDefault(t => t.Id == Id);
					if (query == null)
						return null;
					var planTask = ConvertToPlanTaskInfo(query, entity.StaffInfoes.ToList(), entity.PlanInfoes.ToList());
					var files = entity.PlanTaskFiles.Where(f => f.PlanTaskId == query.Id);
					var staffInfos = entity.StaffInfoes.ToList();
					foreach (var file in files)
					{
						var model = ConverToPlanTaskFileInfo(file, staffInfos);
						// The file converter does not set PlanTaskName, so it is filled here from
						// the task row.
						model.PlanTaskName = query.Name;
						planTask.PlanTaskFileInfos.Add(model);
					}

					//绑定任务的变更申请
					var changeEquiptments = entity.PlanChangeEquipments.Where(p => p.planTaskId == Id);
					// Change records for this task are converted back to RepairEquipmentInfo, with
					// RepairOrderId taken from the stored PlanId.
					foreach (var item in changeEquiptments)
					{
						var model = ConverToPlanChangeEquipment(item);
						planTask.RepairEquipmentInfos.Add(model);
					}

					return planTask;
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// 获取当前小组中的组长
		/// </summary>
		/// <param name="planId"></param>
		/// <returns></returns>
		public IEnumerable<StaffInfo> GetStaffsOfPlanTeamCharger(int planId)
		{
			// Uses the same team, member and staff joins as GetGroupStaffsByPlanId. It keeps only
			// members whose IsCharger equals the team-leader value of ProjectMemberStatusEnum.
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var list = new List<StaffInfo>();
					var members = from p in entity.PlanTeams
								  join s in entity.PlanTeamMenbers on (int?)p.Id equals s.PlanTeamId
								  select new { PlanId = p.PlanId, s };
					var results = from p in entity.StaffInfoes
								  join s in members on (int?)p.Id equals s.s.StaffId
								  select new { s = p, s.PlanId, s.s.IsCharger };
					foreach (var item in results.Where(p => p.PlanId == planId && p.IsCharger == (int)ProjectMemberStatusEnum.组长))
					{
						list.Add(item.s);
					}
					return list;
				}

			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// True when a task row with this id exists.
		/// </summary>
		public bool IsHavePlanTaskOfId(int id)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var list = new List<StaffInfo>();
					return entity.PlanTasks.FirstOrDefault(p => p.Id == id) != null;
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// 获取对应进度下的任务
		/// </summary>
		/// <param name="pageIndex"></param>
		/// <param name="pageSize"></param>
		/// <param name="planId"></param>
		/// <param name="chargerId">小于等于0 只返回登录人为组长的任务 其他根据对应的负责人显示</param>
		/// <param name="loginId"></param>
		/// <param name="total"></param>
		/// <returns></returns>
		public IEnumerable<PlanTaskInfo> GetPlanTasksByPlanInfoId(int pageIndex, int pageSize, int planId, int chargerId, int loginId, out int total)
		{
			// Builds rows of plan, team, member and task. It keeps only rows where loginId is a
			// team member and the plan status is at least 4. A task shows up once for each
			// matching membership row of the login user.
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					total = 0;
					var results = from p in entity.PlanInfoes
								  join pt in entity.PlanTeams
									  on (int?)p.Id equals pt.PlanId
								  select new { p = p, PlanTeamId = pt.Id };
					var members = entity.PlanTeamMenbers;
					var pts = from pt in results
							  join tm in members
								  on (int?)pt.PlanTeamId equals tm.PlanTeamId
							  select new { pt.p.Status, PlanId = pt.p.Id, pt.PlanTeamId, StaffID = tm.StaffId, tm.IsCharger };


					var tasks = entity.PlanTasks;
					var ptts = from pt in pts
							   join task in tasks
								   on (int?)pt.PlanId equals task.PlanId
							   select new { p = pt, Task = task };
					var querys = from p in ptts
								 where p.p.StaffID == (int?)loginId && p.p.Status >= 4
								 select p;
					// With no charger given, only tasks from teams where the login user is leader
					// (IsCharger 1) are kept.
					if (chargerId <= 0)
					{
						querys = from q in querys
								 where q.p.IsCharger == 1
								 select q;
					}
					// A planId of 0 or less leaves tasks from every plan the user can see.
					if (planId > 0)
					{
						querys = from t in querys
								 where t.p.PlanId == planId
								 select t;
					}
					// A positive chargerId narrows the result to tasks with that charger. The
					// leader filter above is then skipped.
					if (chargerId > 0)
					{
						querys = from t in querys
								 where t.Task.ChargerId == (int?)chargerId
								 select t;
					}

					if (querys == null)
						return null;

					// The total is counted before paging, so it covers every matching row.
					total = querys.Count();
					// Rows are ordered by task status and paged with a 1-based pageIndex. For
					// example, pageIndex 3 with pageSize 10 skips 20 rows and takes 10.
					querys = (from t in querys
							  orderby t.Task.Status
							  select t).Skip(pageSize * (pageIndex - 1)).Take(pageSize);
					var list = new List<PlanTaskInfo>();
					var staffInfos = entity.StaffInfoes.ToList();
					var planInfos = entity.PlanInfoes.ToList();
					foreach (var seqitem in querys)
					{
						var query = seqitem.Task;
						var planTask = ConvertToPlanTaskInfo(query, staffInfos, planInfos);
						// Each page entry gets its files but, unlike GetPlanTaskInfoById, no
						// equipment change records.
						var files = entity.PlanTaskFiles.Where(f => f.PlanTaskId == query.Id);
						foreach (var file in files)
						{
							var model = ConverToPlanTaskFileInfo(file, staffInfos);
							model.PlanTaskName = seqitem.Task.Name;
							planTask.PlanTaskFileInfos.Add(model);
						}
						list.Add(planTask);
					}
					return list;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Converts every task of planId without attaching files or change records.
		/// </summary>
		public IEnumerable<PlanTaskInfo> GetPlanTasksDetailesByPlanId(int pageIndex, int pageSize, int planId, out int total)
		{
			total = 0;
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					total = 0;
					var querys = entity.PlanTasks.Where(t => t.PlanId == planId);
					var list = new List<PlanTaskInfo>();
					var staffInfos = entity.StaffInfoes.ToList();
					var planInfos = entity.PlanInfoes.ToList();
					foreach (var query in querys)
					{
						list.Add(ConvertToPlanTaskInfo(query, staffInfos, planInfos));
					}
					return list;
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// All files are added in one save. The staff list is loaded once and handed to each
		/// conversion.
		/// </summary>
		public bool AddTaskFiles(List<PlanTaskFileInfo> models)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var staffInfos = entity.StaffInfoes.ToList();
					foreach (var model in models)
					{
						entity.PlanTaskFiles.Add(ConverToPlanTaskFile(model, staffInfos));
					}
					return entity.SaveChanges() >= 0;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Ids with no matching file row are skipped. The removals are committed together in one
		/// save.
		/// </summary>
		public bool DeleteTaskFiles(List<PlanTaskFileInfo> models)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					foreach (var model in models)
					{
						var f = entity.PlanTaskFiles.FirstOrDefault(file => file.Id == model.Id);
						if (f != null)
						{
							entity.PlanTaskFiles.Remove(f);
						}
					}
					return entity.SaveChanges() >= 0;
				}
			}
			catch
			{

				throw;
			}
		}

		/// <summary>
		/// Returns the charger's tasks whose status is below 2, converted without files.
		/// </summary>
		public IEnumerable<PlanTaskInfo> GetMyWorkingTask(int chargerId)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					var querys = entity.PlanTasks.Where(t => t.ChargerId == chargerId && t.Status < 2);
					var list = new List<PlanTaskInfo>();
					var staffInfos = entity.StaffInfoes.ToList();
					var planInfos = entity.PlanInfoes.ToList();
					foreach (var query in querys)
					{
						list.Add(ConvertToPlanTaskInfo(query, staffInfos, planInfos));
					}
					return list;
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Unlike the other writes, this returns true only when at least one row was actually
		/// written.
		/// </summary>
		public bool AddPlanTask(PlanTaskInfo model)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					entity.PlanTasks.Add(ConvertToPlanTask(model));
					return entity.SaveChanges() > 0;
				}
			}
			catch
			{
				throw;
			}
		}


		/// <summary>
		/// Tasks whose Id matches no row are skipped, and so are their files.
		/// </summary>
		public bool DeletePlanTasks(List<PlanTaskInfo> models)
		{
			try
			{
				using (SYLEROCarManagerEntities entity = new SYLEROCarManagerEntities())
				{
					foreach (var m in models)
					{
						var plantask = entity.PlanTasks.FirstOrDefault(p => p.Id == m.Id);
						if (plantask != null)
						{
							// DeleteTaskFiles opens and saves its own context. The files listed on
							// the model are therefore committed as deleted before the task
							// removals here are saved.
							DeleteTaskFiles(m.PlanTaskFileInfos);
							entity.PlanTasks.Remove(plantask);
						}
					}

					return entity.SaveChanges() >= 0;
				}
			}
			catch
			{
				throw;
			}

		}
	}
}
