/*
 * Returns one page of a staff member's non-deleted production tasks, joined through production
 * system, production info and project, optionally narrowed by status and system. The matching rows
 * are read and converted in memory before counting, sorting by system id and paging.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ManufactureService : IManufactureService
    {
        public IEnumerable<ResProductionTask> GetHistoryProductionTasksByStaff(int pageIndex, int pageSize, int staffId, int systemId, ProductStatusEnum status, out int totle)
        {
            try
            {
                using (var entities = new SYLEROCarManagerEntities())
                {
                    var productionTasks = new List<ResProductionTask>();

                    // Keeps projects whose concluding date is null or differs from 1 January 1900.
                    var queryData = from t in entities.ProductionTasks
                                    join p in entities.ProductionSystems on t.ProductionSystemId equals p.Id
                                    join prop in entities.ProductionInfoes on p.ProductionId equals prop.Id
                                    join pro in entities.ProjectManagements on prop.ProjectId equals pro.Id
                                    where t.ChargerId == staffId && t.IsDelete != 1 && (pro.Concludingdate != new DateTime(1900, 1, 1) || pro.Concludingdate == null)
                                    select new { t, pro.Concludingdate };

                    // All skips the status filter, and any other value is compared with the stored
                    // integer.
                    if (status != ProductStatusEnum.All)
                    {
                        queryData = queryData.Where(t => t.t.ProductStatus == (int)status);
                    }

                    // A systemId of zero or less applies no system filter.
                    if (systemId > 0)
                    {
                        queryData = queryData.Where(s => s.t.ProductionSystemId == systemId);
                    }

                    // The team and image tables are each read in full once and passed to every
                    // conversion call.
                    var team = entities.ProjectTeams.ToList();

                    var image = entities.ProductionTaskImages.ToList();

                    foreach (var item in queryData)
                    {
                        productionTasks.Add(ConverToResProductionTask(item.t, team, image));
                    }

                    // totle counts every filtered task, not just the returned page.
                    totle = productionTasks.Count();

                    // pageIndex starts at 1, so pageIndex 2 with pageSize 10 skips 10 and takes
                    // the next 10.
                    return productionTasks.OrderBy(t => t.ProductionSystemId).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
