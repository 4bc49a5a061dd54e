/*
 * Read-only lookups for the manufacture service, each opening its own SYLEROCarManagerEntities
 * context and disposing it before returning. Two methods find the staff of a production system by
 * joining project teams to their team members, one of them keeping only members flagged as
 * charger. The other two load production tasks: one fetches a single task together with its images
 * and uploader names, the other converts every task of a system through ConverToResProductionTask.
 */
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ManufactureService : IManufactureService
    {
        /// <param name="systemId"></param>
        /// <returns></returns>
        public IEnumerable<StaffInfo> GetStaffsBySystemId(int systemId)
        {
            try
            {
                List<StaffInfo> result = new List<StaffInfo>();
                using (var entities = new SYLEROCarManagerEntities())
                {
                    // The join is only a deferred query; nothing is read until the filtered query
                    // below is enumerated.
                    var innerJoinQuery = from t in entities.ProjectTeams
                                         join m in entities.TeamMenbers on t.Id equals m.ProjectTeamId
                                         select new
                                         {
                                             SystemId = t.SystemId,
                                             StaffId = m.StaffId
                                         };
                    // The system filter is composed onto the join, so it becomes part of the same
                    // database query. A staff member who belongs to two teams of the same system
                    // yields two rows and is added twice.
                    foreach (var iteam in (from t in innerJoinQuery where t.SystemId == systemId select t))
                    {
                        // Each matching row triggers its own lookup, and a member whose staff
                        // record is missing gives null and is skipped.
                        StaffInfo staff = entities.StaffInfoes.FirstOrDefault(s => s.Id == iteam.StaffId);
                        if (staff != null)
                        {
                            result.Add(staff);
                        }
                    }
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <param name="Id"></param>
        /// <returns></returns>
        public ProductionTaskInfo GetProductionTaskInfoById(int Id)
        {
            try
            {
                ProductionTaskInfo result = new ProductionTaskInfo();
                using (var entities = new SYLEROCarManagerEntities())
                {
                    // The task is fetched first, and its images are then read separately by TaskId
                    // while the context is still open.
                    result = (ProductionTaskInfo)entities.ProductionTasks.FirstOrDefault(t => t.Id == Id);
                    foreach (var item in entities.ProductionTaskImages.Where(t => t.TaskId == Id))
                    {
                        ProductionTaskImageInfo pti = (ProductionTaskImageInfo)item;
                        StaffInfo staff = entities.StaffInfoes.FirstOrDefault(s => s.Id == item.UpPersonId);
                        // An image whose uploader id matches no staff record gets an empty name
                        // rather than null.
                        pti.UpPersonName = (staff == null) ? "" : staff.Name;
                        result.ProductionTaskImages.Add(pti);
                    }
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <param name="systemId"></param>
        /// <returns></returns>
        public IEnumerable<StaffInfo> GetStaffsOfProductionSystemCharger(int systemId)
        {
            try
            {
                List<StaffInfo> result = new List<StaffInfo>();
                using (var entities = new SYLEROCarManagerEntities())
                {
                    var innerJoinQuery = from t in entities.ProjectTeams
                                         join m in entities.TeamMenbers on t.Id equals m.ProjectTeamId
                                         select new
                                         {
                                             SystemId = t.SystemId,
                                             StaffId = m.StaffId,
                                             IsCharger = m.IsCharger
                                         };
                    // Same join and system filter as GetStaffsBySystemId, with IsCharger carried
                    // along so the check below needs no extra query.
                    foreach (var iteam in (from t in innerJoinQuery where t.SystemId == systemId select t))
                    {
                        StaffInfo staff = entities.StaffInfoes.FirstOrDefault(s => s.Id == iteam.StaffId);
                        if (staff != null)
                        {
                            // Any non-zero IsCharger value counts as a charger, so for example
                            // both 1 and 2 pass and only 0 is dropped.
                            if (iteam.IsCharger != 0)
                            {
                                result.Add(staff);
                            }
                        }
                    }
                }
                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <param name="systemId"></param>
        /// <returns></returns>
        public IEnumerable<ResProductionTask> GetResProductionTaskBySystemId(int systemId)
        {
            try
            {
                List<ResProductionTask> result = new List<ResProductionTask>();
                using (var entities = new SYLEROCarManagerEntities())
                {
                    // This stays a deferred query over tasks whose ProductionSystemId matches, and
                    // it runs when the loop below starts.
                    var productionTasks = entities.ProductionTasks.Where(t => t.ProductionSystemId == systemId);
                    // All project teams and all task images are read into memory once, before the
                    // loop, so every call to ConverToResProductionTask receives the same two full
                    // lists instead of issuing its own queries per task.
                    var pTeams = entities.ProjectTeams.ToList();
                    var productionTaskImages = entities.ProductionTaskImages.ToList();
                    foreach (var task in productionTasks)
                    {
                        result.Add(ConverToResProductionTask(task,pTeams,productionTaskImages));
                    }

                }

                // The list is built completely inside the using block, so returning it after the
                // context is disposed does not depend on the context.
                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
