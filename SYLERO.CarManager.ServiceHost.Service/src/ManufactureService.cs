/*
 * Manufacturing service operations that write production tasks, problem reports with their images,
 * and production task attachments through an Entity Framework context. Each public method opens
 * its own SYLEROCarManagerEntities context, looks rows up by Id, changes them, and saves before
 * the context is disposed, so no state is shared between calls. Task changes roll status upward: a
 * production system's ProductStatus is derived from its non-deleted tasks, and the linked
 * production record's Status and CurentStatus from its non-deleted systems. Unset dates are stored
 * as 1 January 1900 rather than null or DateTime.MinValue, and the start-time checks treat that
 * date as not yet set.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ManufactureService : IManufactureService
    {
        #region 生产任务单

        /// <summary>
        /// Inserts a task, then sets its production system's ProductStatus to 1 and that system's
        /// production CurentStatus to 4. A system or production flagged IsDelete == 1 is not found
        /// and is left untouched.
        /// </summary>
        public bool AddProductionTask(ProductionTask model)
        {
           

            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Dates that were never set arrive as null or DateTime.MinValue; both become
                    // the 1900-01-01 sentinel before insert, while any real date passes through
                    // unchanged.
                    model.StartTime = model.StartTime == null || model.StartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.StartTime;
                    model.EndTime = model.EndTime == null || model.EndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndTime;
                    model.PlanStartTime = model.PlanStartTime == null || model.PlanStartTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanStartTime;
                    model.PlanEndTime = model.PlanEndTime == null || model.PlanEndTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.PlanEndTime;
                    model.AssignTime = model.AssignTime == null || model.AssignTime == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.AssignTime;
                    db.ProductionTasks.Add(model);
                    // This first save inserts the task on its own; the status updates below go in
                    // a second save, so an exception there leaves the task already stored.
                    db.SaveChanges();

                    var pSystem = db.ProductionSystems.FirstOrDefault(s => s.Id == model.ProductionSystemId && s.IsDelete != 1);
                    if (pSystem!=null)
                    {
                        pSystem.ProductStatus = 1;

                        var production = db.ProductionInfoes.FirstOrDefault(p => p.Id == pSystem.ProductionId && p.IsDelete != 1);
                        if (production!=null)
                        {
                            production.CurentStatus = 4;
                        }
                    }

                    // SaveChanges returns the number of rows written, which is never negative, so
                    // the method returns true whenever the save completes; a failure reaches the
                    // caller as an exception.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                // A bare throw rethrows the original exception with its stack trace intact; every
                // method here ends the same way.
                throw;
            }
        }

        /// <summary>
        /// Removes tasks by Id, then, for each input item, recomputes its production system's
        /// status and its production's status from what remains. Ids with no matching row are
        /// skipped.
        /// </summary>
        public bool DeleteProductionTask(List<ProductionTask> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var query = new List<ProductionTask>();

                    models.ForEach(c => 
                        {
                            var protask = db.ProductionTasks.FirstOrDefault(dbc => dbc.Id == c.Id);
                            if (protask != null)
                            {
                                query.Add(protask);
                            }
                        });

                    db.ProductionTasks.RemoveRange(query);

                    // True only if the rows deleted equal the input count, so an unknown or
                    // repeated Id makes it false. For a non-empty list this value is replaced by
                    // the save at the end of each loop pass.
                    var result = db.SaveChanges() == models.Count;

                    foreach (var model in models)
                    {

                        var productionsystem = db.ProductionSystems.FirstOrDefault(s => s.Id == model.ProductionSystemId && s.IsDelete != 1);
                        // The rollup uses the ProductionSystemId carried by the input object, not
                        // by the deleted row.
                        var pTasks = db.ProductionTasks.Where(t => t.ProductionSystemId == model.ProductionSystemId && t.IsDelete != 1);

                        // Rollup rule: if every remaining non-deleted task has status 3 or 4 the
                        // system gets 4; otherwise if every one is 2, 3 or 4 it gets 2; otherwise
                        // it keeps its value. With no tasks left both counts are 0, so the first
                        // branch wins and the system becomes 4. Example: tasks {4,3} give 4, {4,2}
                        // give 2, {1,4} leave it unchanged.
                        if (productionsystem != null && pTasks.Where(t => t.ProductStatus == 4 || t.ProductStatus == 3).Count() == pTasks.Count())
                        {
                            productionsystem.ProductStatus = 4;
                        }
                        else if (productionsystem != null && pTasks.Where(t => t.ProductStatus == 4 || t.ProductStatus == 2 || t.ProductStatus == 3).Count() == pTasks.Count())
                        {
                            productionsystem.ProductStatus = 2;

                        }

                        // Saved first because the system count below is a database query and would
                        // not see an unsaved status change.
                        db.SaveChanges();


                        if (productionsystem != null)
                        {

                            var production = db.ProductionInfoes.FirstOrDefault(p => p.Id == productionsystem.ProductionId && p.IsDelete != 1);

                            if (production != null)
                            {
                                // Open systems are the production's non-deleted systems whose
                                // status is not 4. When none remain, for example all three systems
                                // at 4, Status and CurentStatus both become 6; if any is open both
                                // become 4.
                                var pSystems = db.ProductionSystems.Where(s => s.ProductionId == production.Id
                                          && s.IsDelete != 1 && s.ProductStatus != 4);
                                var pSystemCount = pSystems.Count();

                                if (pSystems == null || pSystems.Count() == 0)
                                {
                                    production.CurentStatus = production.Status = 6;
                                }
                                else
                                {
                                    production.CurentStatus = production.Status = 4;
                                }
                            }

                        }
                        result = db.SaveChanges() >= 0;

                    }

                    return result;

                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Assigns a task to a staff member, sets its plan window and assignment time, then sets
        /// the linked production's Status and CurentStatus to 4. An Id with no task makes the first
        /// property assignment throw; an unknown staff Id only leaves the charger name empty.
        /// </summary>
        public bool AssignTasks(int productionTaskId, int staffId, DateTime startDate, DateTime endDate)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    var query = db.ProductionTasks.FirstOrDefault(d => d.Id == productionTaskId);
                    var staff = db.StaffInfoes.FirstOrDefault(s => s.Id == staffId);
                    query.ChargerId = staffId;
                    query.chargerName = staff == null ? "" : staff.Name;

                    // A start date before today's midnight is replaced by the current moment.
                    // Example: at 10:30 today, a start of yesterday becomes today 10:30, while a
                    // start of today 00:00 or later is kept as given.
                    query.PlanStartTime = startDate < new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day) ? DateTime.Now : startDate;
                    query.PlanEndTime = endDate;
                    query.AssignTime = DateTime.Now;
                    var pSystem = db.ProductionSystems.FirstOrDefault(t => t.Id == query.ProductionSystemId && t.IsDelete != 1);

                    // The production is looked up only when the task's system exists and is not
                    // deleted.
                    var production = pSystem == null ? null : db.ProductionInfoes.FirstOrDefault(p => p.Id == pSystem.ProductionId && p.IsDelete != 1);

                    if (production != null)
                    {
                        production.Status = 4;
                        production.CurentStatus = 4;
                    }

                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sets one task's ProductStatus, stamps its times according to the new status, then runs
        /// the same two-level rollup as DeleteProductionTask for the task's system and production.
        /// </summary>
        public bool ChangeTasksStatus(ResProductionTask taskInfo, ProductStatusEnum status)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    // Unlike the other system lookups, this one does not filter on IsDelete.
                    var productionsystem = db.ProductionSystems.FirstOrDefault(s => s.Id == taskInfo.ProductionSystemId);

                    var model = db.ProductionTasks.FirstOrDefault(d => d.Id == taskInfo.Id);
                    model.ProductStatus = (int)status;

                    switch (status)
                    {
                        // Start keeps an existing real start time, so restarting does not move it,
                        // and resets the end time to the sentinel. It also copies the new status
                        // to the system, which the rollup below may then overwrite.
                        case ProductStatusEnum.Start:
                            if (model.StartTime == null || model.StartTime == new DateTime(1900, 1, 1) || model.StartTime == DateTime.MinValue)
                            {
                                model.StartTime = DateTime.Now;
                            }
                            model.EndTime = new DateTime(1900, 1, 1);
                            productionsystem.ProductStatus = (int)status;
                            break;
                        // End only stamps the end time; the start time stays as it was.
                        case ProductStatusEnum.End:
                            model.EndTime = DateTime.Now;
                            break;

                        // Reject fills a missing start time as Start does and stores the reason
                        // from the request, but leaves the system status to the rollup. Any other
                        // status value changes only ProductStatus.
                        case ProductStatusEnum.Reject:
                            if (model.StartTime == null || model.StartTime == new DateTime(1900, 1, 1) || model.StartTime == DateTime.MinValue)
                            {
                                model.StartTime = DateTime.Now;
                            }
                            model.EndTime = new DateTime(1900, 1, 1);
                            model.RejectReason = taskInfo.RejectReason;
                            break;
                    }


                    // The task change must be saved first, because the rollup query below reads
                    // task statuses from the database.
                    db.SaveChanges();

                    var result = db.ProductionTasks.Where(t => t.ProductionSystemId == productionsystem.Id && t.IsDelete != 1);

                    if (result.Where(t => t.ProductStatus == 4 || t.ProductStatus == 3).Count() == result.Count())
                    {
                        productionsystem.ProductStatus = 4;
                    }
                    else if (result.Where(t => t.ProductStatus == 4 || t.ProductStatus == 2 || t.ProductStatus == 3).Count() == result.Count())
                    {
                        productionsystem.ProductStatus = 2;

                    }

                    // Saved so that the count of open systems below sees this system's new status.
                    db.SaveChanges();

                    if (productionsystem != null)
                    {

                        var production = db.ProductionInfoes.FirstOrDefault(p => p.Id == productionsystem.ProductionId && p.IsDelete != 1);

                        if (production != null)
                        {
                            var pSystems = db.ProductionSystems.Where(s => s.ProductionId == production.Id
                                      && s.IsDelete != 1 && s.ProductStatus != 4);
                            var pSystemCount = pSystems.Count();

                            if (pSystems == null || pSystems.Count() == 0)
                            {
                                production.CurentStatus = production.Status = 6;
                            }
                            else
                            {
                                production.CurentStatus = production.Status = 4;
                            }
                        }

                    }

                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region 问题反映单

        /// <summary>
        /// Stores a new problem report with status 0 and the current submission time, then adds or
        /// updates its images.
        /// </summary>
        public bool ReportedProblem(ResDispatchInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    model.Status = 0;
                    model.SubmintDate = DateTime.Now;
                    // Only DateTime.MinValue is mapped to the 1900-01-01 sentinel; any other solve
                    // date is kept.
                    model.SolveDate = model.SolveDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.SolveDate; 
                    var dispatch = ConverToDispatchInfo(model);
                    db.DispatchInfoes.Add(dispatch);
                    db.SaveChanges();

                    // The new report's Id is read from the saved entity after the save.
                    var dispathId = dispatch.Id;
                    model.DispatchImageInfos.ForEach(m => {
                        // Images are matched by Id; an Id with no row takes the insert path and is
                        // linked to the new report.
                        var image = db.DispatchImages.FirstOrDefault(dm => dm.Id == m.Id);
                        if (image == null)
                        {
                            // The incoming item also receives the new report Id, so the caller's
                            // model shows the link.
                            m.DispatchId = dispathId;
                            db.DispatchImages.Add(new DispatchImage()
                            {
                                DispatchId = dispathId,
                                Extend = m.Extend,
                                ExtendEx = m.ExtendEx,
                                FileIcon = m.FileIcon,
                                FileSize = m.FileSize,
                                ImagePath = m.ImagePath,
                                Type = m.Type,
                                UpPersonId = m.UpPersonId
                            });
                            // This return ends only the current lambda call, moving on to the next
                            // image.
                            return;
                        }
                        // An existing image is relinked to the DispatchId carried by the incoming
                        // item, not to the report just created.
                        image.DispatchId = m.DispatchId;
                        image.ImagePath = m.ImagePath;
                        image.Type = m.Type;
                        image.FileSize = m.FileSize;
                        image.FileIcon = m.FileIcon;
                        image.UpPersonId = m.UpPersonId;
                        image.ExtendEx = m.ExtendEx;
                        image.Extend = m.Extend;
                    });
                    

                    // The images go in a second save; if it throws, the report row is already
                    // stored.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes each report together with every image pointing at it, all in one save at the
        /// end. A report Id with no row still has its images removed.
        /// </summary>
        public bool DeleteProblems(List<DispatchInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
                {
                    models.ForEach(c=>
                        {
                            // Image removals are queued before their report's, and both are
                            // written by the single save below.
                            var images = db.DispatchImages.Where(dm=>dm.DispatchId == c.Id);
                            db.DispatchImages.RemoveRange(images);
                            var problem = db.DispatchInfoes.FirstOrDefault(d=>d.Id ==c.Id);
                            if (problem != null)
                            {
                                db.DispatchInfoes.Remove(problem);
                            }
                        });
                    return db.SaveChanges() >= 0;


                }
            }
            catch
            {
                throw;
            }
        }

        #endregion



		#region 生产任务附件

		/// <summary>
		/// Upserts attachment rows by Id: an unknown Id inserts the passed object itself, a known
		/// one has every file field and TaskId copied over. All changes go in one save.
		/// </summary>
		public bool AddTaskFiles(List<ProductionTaskImage> taskFiles)
		{
			try
			{
				using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
				{
					taskFiles.ForEach(m =>
					{
						var mm = db.ProductionTaskImages.FirstOrDefault(tm => tm.Id == m.Id);
						if (mm == null)
						{
							db.ProductionTaskImages.Add(m);
						}
						else
						{
							mm.ImagePath = m.ImagePath;
							mm.FileSize = m.FileSize;
							mm.FileIcon = m.FileIcon;
							mm.Extend = m.Extend;
							mm.ExtendEx = m.ExtendEx;
							mm.TaskId = m.TaskId;
							mm.Type = m.Type;
							mm.UpPersonId = m.UpPersonId;
						}
					});
					return db.SaveChanges() >= 0;

				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Deletes attachments by Id in one save; Ids with no matching row are skipped, so an empty
		/// or all-unknown list still returns true.
		/// </summary>
		public bool RemoveTaskFiles(List<ProductionTaskImage> taskFiles)
		{
			try
			{
				using (SYLEROCarManagerEntities db = new SYLEROCarManagerEntities())
				{
					taskFiles.ForEach(m =>
					{
						var mm = db.ProductionTaskImages.FirstOrDefault(tm => tm.Id == m.Id);
						if (mm != null)
						{
							db.ProductionTaskImages.Remove(mm);
						}
					});
					return db.SaveChanges() >= 0;

				}
			}
			catch
			{
				throw;
			}
		}

		#endregion


    }
}
