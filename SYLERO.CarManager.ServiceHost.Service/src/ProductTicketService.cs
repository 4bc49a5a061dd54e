/*
 * Adds, updates, deletes and pages product tickets with their task rows and system rows through
 * the SYLEROCarManagerEntities context, converting between the database entities and the Info
 * models that callers use. Each public method opens its own context and disposes it before
 * returning, so calls share no state. On the way in, a DateTime.MinValue date is stored as the
 * 1900-01-01 sentinel. On the way out, null or that sentinel becomes DateTime.MinValue again, null
 * numbers become 0 and names with no lookup match become empty strings. Adding a ticket saves the
 * ticket first, so its generated Id can be written into the child rows that are saved afterwards.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// Holds no fields, so each call works only through the context it creates.
    /// </summary>
    public class ProductTicketService : IProductTicketService
    {
        /// <summary>
        /// 新增产品工单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int AddProductTicketInfo(ProductTicketInfo model)
        {
            // res is assigned only inside the using block; the catch rethrows, so res is always
            // set whenever the return is reached.
            int res;
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // A model date of DateTime.MinValue means not set; it is stored as 1900-01-01,
                    // which the read converters turn back into DateTime.MinValue.
                    if (model.CompletionDate == DateTime.MinValue)
                    {
                        model.CompletionDate = new DateTime(1900, 1, 1);
                    }
                    ProductTicket task = ConvertToProductTicket(model);
                    ProductTicket maxtask = null;
                    // The ticket with the highest Id counts as the last one created, and its
                    // number and creation date decide the next number. Count is checked first
                    // because Max over an empty set throws.
                    var p = context.ProductTickets.Where(id => id.Id > 0);

                    if (p.Count() > 0)
                    {
                        var maxid = p.Max(id => id.Id);
                        // The full row is loaded so that its TicketNo and CreatDate can be read.
                        maxtask = context.ProductTickets.FirstOrDefault(id => id.Id == maxid);
                    }


                    // Prefix letter: J for Company 1, Y for any other value.
                    string body = "Y";
                    if (model.Company == 1)
                    {
                        body = "J";
                    }
                    DateTime lasttime = DateTime.MinValue;
                    if (maxtask != null)
                    {
                        // CreatDate is read through .Value, so the last ticket must have a
                        // creation date.
                        lasttime = maxtask.CreatDate.Value;
                    }
                    // An empty table, or a last ticket created on another day, starts a new
                    // sequence. The days are compared as short date strings in the current
                    // culture. The number is the prefix, four-digit year, two-digit month,
                    // two-digit day and 01.
                    if (maxtask == null || lasttime.ToShortDateString() != DateTime.Now.ToShortDateString())
                    {
                        string year, month, day;

                        year = DateTime.Now.Year.ToString();
                        // Months and days below 10 get a leading zero, so 3 becomes 03 and the
                        // date part always has eight digits.
                        month = DateTime.Now.Month >= 10 ? DateTime.Now.Month.ToString() : string.Format("0{0}", DateTime.Now.Month.ToString());
                        day = DateTime.Now.Day >= 10 ? DateTime.Now.Day.ToString() : string.Format("0{0}", DateTime.Now.Day.ToString());
                        task.TicketNo = string.Format("{0}{1}{2}{3}01", body, year, month, day);
                    }
                    else
                    {
                        // On the same day, the characters after the first one of the last number
                        // are parsed as a number and incremented, so a last number ending in 01
                        // gives one ending in 02. The prefix comes from the new model's Company,
                        // not from the last ticket's number.
                        string str = maxtask.TicketNo;
                        double a = 0;
                        // If the text does not parse, a stays 0 and the new number is the prefix
                        // followed by 1.
                        double.TryParse(str.Substring(1), out a);
                        task.TicketNo = body + (a + 1).ToString();
                    }

                    // This first save is needed so that the database assigns task.Id before the
                    // child rows are built.
                    context.ProductTickets.Add(task);
                    int taskid = -1;
                    if (context.SaveChanges() > 0)
                    {
                        // The new ticket's Id is read back from the saved entity; if nothing was
                        // saved, the child rows get -1 as their ticket id.
                        taskid = task.Id;
                    }
                    // The new ticket id is written into the caller's task and system models before
                    // conversion, so the caller's lists also carry it afterwards.
                    foreach (var item in model.ProductTicketTaskInfos)
                    {
                        item.ProductTicketId = taskid;
                        context.ProductTicketTasks.Add(ConvertToProductTicketTask(item));
                    }
                    foreach (var item in model.ProductTicketSystemInfos)
                    {
                        item.ProductTicketId = taskid;
                        context.ProductTicketSystems.Add(ConvertToProductTicketSystem(item));
                    }
                    // The second save stores the child rows. Its count is not checked, so the
                    // ticket id is returned even when there were no child rows to add.
                    context.SaveChanges();

                    res = taskid;
                }
            }
            catch
            {
                // The catch only rethrows, so the exception and its stack trace reach the caller
                // unchanged; the other public methods below do the same.
                throw;
            }
            return res;
        }

        /// <summary>
        /// 修改工单状态
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int ChangeStatus(ProductTicketInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Only CompletionStatus is changed. An Id with no ticket leaves taskinfo null,
                    // and the assignment then throws NullReferenceException.
                    var taskinfo = context.ProductTickets.FirstOrDefault(t => t.Id == model.Id);
                    taskinfo.CompletionStatus = model.CompletionStatus;
                    // Returns the row count reported by SaveChanges, not a ticket id.
                    return context.SaveChanges();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 删除工单
        /// </summary>
        /// <param name="models"></param>
        /// <returns></returns>
        public bool DeleteProductTicketInfos(List<ProductTicketInfo> models)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    foreach (var model in models)
                    {
                        // Ids with no matching ticket are skipped. Only ticket rows are removed
                        // here; this code does not touch the task and system rows.
                        var task = context.ProductTickets.FirstOrDefault(t => t.Id == model.Id);
                        if (task != null)
                        {
                            context.ProductTickets.Remove(task);

                        }
                    }
                    // All removals are written by one SaveChanges. The count is never negative, so
                    // the result is true whenever the save does not throw, even when nothing was
                    // deleted.
                    return context.SaveChanges() >= 0;

                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据修改id获取工单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ProductTicketInfo GetProductTicketInfoById(int id)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // A missing id leaves model null, and the conversion below then throws.
                    var model = context.ProductTickets.FirstOrDefault(t => t.Id == id);
                    // The whole staff, customer, project and system tables are loaded into memory
                    // so that the converters can look up names without further queries.
                    var staffInfos = context.StaffInfoes.ToList();
                    var customerInfos = context.CustomerInfoes.ToList();
                    var projectManagements = context.ProjectManagements.ToList();
                    var docmentInfos = context.SystemInfoes.ToList();

                    var ticketInfo = ConvertToProductTicketInfo(model, staffInfos, customerInfos, projectManagements);
                    // Tasks and systems are queried by ticket id and added to the returned model's
                    // lists. In the system table the ticket link column is named ProductTicktekId.
                    var tasks = context.ProductTicketTasks.Where(t => t.ProductTicketId == id);
                    foreach (var task in tasks)
                    {
                        var tastInfo = ConvertToProductTicketTaskInfo(task);
                        ticketInfo.ProductTicketTaskInfos.Add(tastInfo);
                    }
                    var systems = context.ProductTicketSystems.Where(s => s.ProductTicktekId == id);
                    foreach (var system in systems)
                    {
                        // The system name and model come from the SystemInfo lookup, not from the
                        // columns stored on the row.
                        var systemInfo = ConvertToProductTicketSystemInfo(system, docmentInfos);
                        ticketInfo.ProductTicketSystemInfos.Add(systemInfo);
                    }






                    return ticketInfo;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取分页的工单信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="key"></param>
        /// <param name="status"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public List<ProductTicketInfo> GetProductTicketInfoBypage(int pageIndex, int pageSize, string key, int status,List<int> CompletionStatuss, int staffId, out int totle)
        {
            try
            {
                var taskList = new List<ProductTicketInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // Rows start filtered to CompletionStatus of at least status and ordered by
                    // status descending. The ordering has to be in place before the Skip used for
                    // paging below.
                    IQueryable<ProductTicket> tasks = context.ProductTickets.Where(t => t.CompletionStatus >= status).OrderByDescending(t => t.CompletionStatus);
                    // Each listed status is excluded, and listing 0 also excludes tickets whose
                    // status is null.
                    foreach (var statu in CompletionStatuss)
                    {
                        tasks = tasks.Where(c => c.CompletionStatus != statu);
                        if (statu == 0)
                        {
                            tasks = tasks.Where(c => c.CompletionStatus != null);
                        }
                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        // The key matches any part of the ticket number, for example a day's
                        // digits.
                        tasks = tasks.Where(p => p.TicketNo.Contains(key));
                    }
                    // With a status of 0 or more, tickets must have exactly that status. A
                    // negative status leaves only the first filter, which then admits every status
                    // at or above it.
                    if (status >= 0)
                    {
                        tasks = tasks.Where(p => p.CompletionStatus == status);
                    }

                    // totle counts all matches before paging, so callers can work out the number
                    // of pages.
                    totle = tasks.Count();
                    // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and returns
                    // rows 41 to 60.
                    var pagetask = tasks.Skip(pageSize * (pageIndex - 1)).Take(pageSize);//分页查询
                    // The lookup tables are loaded in full once per request, not once per row.
                    var staffInfos = context.StaffInfoes.ToList();
                    var customerInfos = context.CustomerInfoes.ToList();
                    var projectManagements = context.ProjectManagements.ToList();
                    var docmentInfos = context.DocmentInfoes.ToList();
                    // The page query runs when it is enumerated here, while the context is still
                    // open.
                    foreach (var item in pagetask)
                    {
                        var ticketInfo = ConvertToProductTicketInfo(item, staffInfos, customerInfos, projectManagements);
                        taskList.Add(ticketInfo);
                    }
                    return taskList;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据条件，获取分页的工单信息
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="model"></param>
        /// <param name="totle"></param>
        /// <returns></returns>
        public List<ProductTicketInfo> GetProductTicketInfoBypage(int pageIndex, int pageSize, ProductTicketInfo model, out int totle)
        {
            try
            {
                var taskList = new List<ProductTicketInfo>();
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // model.CompletionStatus is used twice: as a lower bound here and, when it is
                    // not negative, as an exact match below.
                    IQueryable<ProductTicket> tasks = context.ProductTickets.Where(t => t.CompletionStatus >= model.CompletionStatus).OrderByDescending(t => t.CompletionStatus);

                    // ProjectId and CustomerId filter only when above 0, so 0 means any project or
                    // customer.
                    if (model.ProjectId > 0)
                    {
                        tasks = tasks.Where(p => p.ProjectId == model.ProjectId);
                    }
                    if (model.CustomerId > 0)
                    {
                        tasks = tasks.Where(p => p.CustomerId == model.CustomerId);
                    }
                    if (!string.IsNullOrEmpty(model.LiableIds))
                    {
                        // Matching is on whole entries of the comma list, so the id 1 does not
                        // match tickets whose list holds only 11 or 21.
                        string liableKey = "," + model.LiableIds + ",";
                        // Several ids are matched as one substring, so a model LiableIds of 1,2
                        // finds a ticket with 1,2,5 but not one with 2,1.
                        tasks = tasks.Where(p => ("," + p.LiableIds + ",").Contains(liableKey));
                    }
                    if (model.CompletionStatus >= 0)
                    {
                        tasks = tasks.Where(p => p.CompletionStatus == model.CompletionStatus);
                    }
                    // Company filters whenever it is 0 or more, so a caller must pass a negative
                    // value to include all companies. The same holds for CompletionStatus.
                    if (model.Company >= 0)
                    {
                        tasks = tasks.Where(p => p.Company == model.Company);
                    }

                    // The count is taken over every filter before paging; the page below skips
                    // pageSize times (pageIndex - 1) rows.
                    totle = tasks.Count();
                    var pagetask = tasks.Skip(pageSize * (pageIndex - 1)).Take(pageSize);//分页查询
                    var staffInfos = context.StaffInfoes.ToList();
                    var customerInfos = context.CustomerInfoes.ToList();
                    var projectManagements = context.ProjectManagements.ToList();
                    var docmentInfos = context.DocmentInfoes.ToList();
                    foreach (var item in pagetask)
                    {
                        var ticketInfo = ConvertToProductTicketInfo(item, staffInfos, customerInfos, projectManagements);
                        taskList.Add(ticketInfo);
                    }
                    return taskList;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 更新工单
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ModifyProductTicketInfo(ProductTicketInfo model)
        {
            try
            {
                using (SYLEROCarManagerEntities context = new SYLEROCarManagerEntities())
                {
                    // A missing ticket id leaves ticketinfo null, and the first assignment throws.
                    var ticketinfo = context.ProductTickets.FirstOrDefault(t => t.Id == model.Id);
                    // Every editable field is overwritten from the model, with unset dates stored
                    // as the 1900-01-01 sentinel. TicketNo and CreatDate keep their stored values.
                    ticketinfo.CompletionDate = model.CompletionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CompletionDate;
                    ticketinfo.CompletionRemark = model.CompletionRemark;
                    ticketinfo.CompletionStatus = model.CompletionStatus;
                    ticketinfo.ConfirmationId = model.ConfirmationId;
                    ticketinfo.CustomerId = model.CustomerId;
                    ticketinfo.LiableIds = model.LiableIds;
                    ticketinfo.LssuerId = model.LssuerId;
                    ticketinfo.ProjectId = model.ProjectId;
                    ticketinfo.Require = model.Require;
                    ticketinfo.ReviewerId = model.ReviewerId;
                    ticketinfo.LiableDate = model.LiableDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LiableDate;
                    ticketinfo.LssuDate = model.LssuDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LssuDate;
                    ticketinfo.TicketType = model.TicketType;
                    ticketinfo.SpecificationFile = model.SpecificationFile;
                    ticketinfo.TicketFile = model.TicketFile;
                    ticketinfo.Company = model.Company;
                    // Child rows are synced in three steps. An Id above 0 updates the stored row.
                    // An Id of 0 or less adds a new row linked to model.Id. Stored rows whose Id
                    // is absent from the model list are removed.
                    foreach (var task in model.ProductTicketTaskInfos)
                    {
                        if (task.Id > 0)
                        {
                            // An Id that matches no stored task leaves db null, and the next line
                            // throws.
                            var db = context.ProductTicketTasks.FirstOrDefault(t => t.Id == task.Id);
                            db.EndDate = task.EndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : task.EndDate;
                            // ProductTicketId is taken from the incoming task, so an updated task
                            // gets the link the caller sent, not necessarily model.Id.
                            db.ProductTicketId = task.ProductTicketId;
                            db.Remark = task.Remark;
                            db.StartDate = task.StartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : task.StartDate;
                            db.TaskContent = task.TaskContent;
                        }
                        else
                        {
                            task.ProductTicketId = model.Id;
                            context.ProductTicketTasks.Add(ConvertToProductTicketTask(task));
                        }
                    }
                    // This query reads from the database, so the tasks added above, which are not
                    // yet saved, are not in it and cannot be picked for deletion.
                    var tasks = context.ProductTicketTasks.Where(s => s.ProductTicketId == model.Id);
                    List<ProductTicketTask> deleteTasks = new List<ProductTicketTask>();
                    foreach (var task in tasks)
                    {
                        if (model.ProductTicketTaskInfos.Find(s => s.Id == task.Id) == null)
                        {
                            deleteTasks.Add(task);
                        }
                    }
                    // Removals are only marked here; the single SaveChanges at the end writes the
                    // updates, inserts and deletes together.
                    context.ProductTicketTasks.RemoveRange(deleteTasks);

                    // Systems go through the same update, add and remove steps as tasks, and an
                    // unknown positive Id throws in the same way.
                    foreach (var system in model.ProductTicketSystemInfos)
                    {
                        if (system.Id > 0)
                        {
                            var dbsystem = context.ProductTicketSystems.FirstOrDefault(s => s.Id == system.Id);
                            dbsystem.CompletedDate = system.CompletedDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : system.CompletedDate;
                            dbsystem.Num = system.Num;
                            dbsystem.ProductTicktekId = system.ProductTicketId;
                            dbsystem.Remark = system.Remark;
                            dbsystem.SystemId = system.SystemId;
                            dbsystem.SystemModel = system.SystemModel;
                            dbsystem.SystemName = system.SystemName;
                        }
                        else
                        {
                            system.ProductTicketId = model.Id;
                            context.ProductTicketSystems.Add(ConvertToProductTicketSystem(system));
                        }
                    }
                    var systems = context.ProductTicketSystems.Where(s => s.ProductTicktekId == model.Id);
                    List<ProductTicketSystem> deleteSystems = new List<ProductTicketSystem>();
                    foreach (var system in systems)
                    {
                        if (model.ProductTicketSystemInfos.Find(s => s.Id == system.Id) == null)
                        {
                            deleteSystems.Add(system);
                        }
                    }
                    context.ProductTicketSystems.RemoveRange(deleteSystems);

                    // The result is true whenever the save does not throw, even when nothing
                    // changed.
                    return context.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 数据转换
        /// </summary>
        /// <param name="model"></param>
        /// <param name="staffInfos"></param>
        /// <param name="customerInfos"></param>
        /// <param name="projectManagements"></param>
        /// <returns></returns>
        private ProductTicketInfo ConvertToProductTicketInfo(ProductTicket model, List<StaffInfo> staffInfos, List<CustomerInfo> customerInfos, List<ProjectManagement> projectManagements)
        {
            // Lookups run over the in-memory lists; an id with no match gives an empty name.
            var confirmor = staffInfos.FirstOrDefault(s => s.Id == model.ConfirmationId);
            var customer = customerInfos.FirstOrDefault(c => c.Id == model.CustomerId);
            var lssuer = staffInfos.FirstOrDefault(s => s.Id == model.LssuerId);
            var project = projectManagements.FirstOrDefault(p => p.Id == model.ProjectId);
            var reviewer = staffInfos.FirstOrDefault(s => s.Id == model.ReviewerId);
            // Null dates and dates holding the 1900-01-01 sentinel become DateTime.MinValue, and
            // null numbers become 0.
            ProductTicketInfo entity = new ProductTicketInfo()
            {
                CompletionDate = model.CompletionDate != null&model.CompletionDate!=new DateTime(1900, 1, 1) ? model.CompletionDate.Value : DateTime.MinValue,
                CompletionRemark = model.CompletionRemark,
                CompletionStatus = (int)(model.CompletionStatus != null ? model.CompletionStatus : 0),
                ConfirmationId = (int)(model.ConfirmationId != null ? model.ConfirmationId : 0),
                ConfirmationName = confirmor == null ? "" : confirmor.Name,
                CustomerId = (int)(model.CustomerId != null ? model.CustomerId : 0),
                CustomerName = customer == null ? "" : customer.Name,
                Id = model.Id,
                LssuerId = (int)(model.LssuerId != null ? model.LssuerId : 0),
                LssuerName = lssuer == null ? "" : lssuer.Name,
                ProjectId = (int)(model.ProjectId != null ? model.ProjectId : 0),
                ProjectName = project == null ? "" : project.ProjectName,
                ProjectNo = project == null ? "" : project.ProjectNo,
                Require = model.Require,
                ReviewerId = (int)(model.ReviewerId != null ? model.ReviewerId : 0),
                ReviewerName = reviewer == null ? "" : reviewer.Name,
                TicketNo = model.TicketNo,
                CreatDate = model.CreatDate != null & model.CreatDate != new DateTime(1900, 1, 1) ? model.CreatDate.Value : DateTime.MinValue,
                LiableDate = model.LiableDate != null & model.LiableDate != new DateTime(1900, 1, 1) ? model.LiableDate.Value : DateTime.MinValue,
                LssuDate = model.LssuDate != null & model.LssuDate != new DateTime(1900, 1, 1) ? model.LssuDate.Value : DateTime.MinValue,
                SpecificationFile = model.SpecificationFile,
                TicketFile = model.TicketFile,
                TicketType = (int)(model.TicketType != null ? model.TicketType : 0),
                Company = (int)(model.Company != null ? model.Company : 0),
                LiableIds = model.LiableIds
            };
            // LiableIds is a comma list of staff ids; parts that do not parse or match no staff
            // member are skipped. A null LiableIds gives no names.
            string[] ids = (model.LiableIds ?? string.Empty).Split(',');
            // Example: LiableIds 3,x,7, with staff 3 named A and staff 7 named B, gives A、B. The x
            // does not parse, and each match appends its name and a 、 separator.
            foreach (var id in ids)
            {
                int liableId = 0;
                if (int.TryParse(id, out liableId))
                {
                    var liableP = staffInfos.FirstOrDefault(s => s.Id == liableId);
                    if (liableP != null)
                    {
                        entity.LiableIdNames += liableP.Name + "、";
                    }
                }
            }
            if (!string.IsNullOrEmpty(entity.LiableIdNames))
            {
                // Trim removes the separator left after the last name.
                entity.LiableIdNames = entity.LiableIdNames.Trim('、');
            }
            return entity;

        }

        /// <summary>
        /// Reverse of ConvertToProductTicketInfo for writing. Unset dates become the 1900-01-01
        /// sentinel, except an unset CreatDate, which becomes the current time. Lookup names such
        /// as CustomerName are not stored.
        /// </summary>
        private ProductTicket ConvertToProductTicket(ProductTicketInfo model)
        {
            return new ProductTicket()
            {
                CompletionDate = model.CompletionDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CompletionDate,
                CompletionRemark = model.CompletionRemark,
                CompletionStatus = (int)model.CompletionStatus,
                ConfirmationId = (int)model.ConfirmationId,
                CustomerId = (int)model.CustomerId,
                Id = model.Id,
                LiableIds = model.LiableIds,
                LssuerId = (int)model.LssuerId,
                ProjectId = (int)model.ProjectId,
                Require = model.Require,
                ReviewerId = (int)model.ReviewerId,
                CreatDate = model.CreatDate == DateTime.MinValue ? DateTime.Now : model.CreatDate,
                LiableDate = model.LiableDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LiableDate,
                LssuDate = model.LssuDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.LssuDate,
                SpecificationFile = model.SpecificationFile,
                TicketFile = model.TicketFile,
                TicketType = (int)model.TicketType,
                Company = (int)model.Company,
            };
        }

        /// <summary>
        /// 数据转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProductTicketTaskInfo ConvertToProductTicketTaskInfo(ProductTicketTask model)
        {
            // Null or sentinel task dates become DateTime.MinValue, and a null ticket link becomes
            // 0.
            return new ProductTicketTaskInfo()
            {
                EndDate = model.EndDate != null && model.EndDate != new DateTime(1900, 1, 1) ? model.EndDate.Value : DateTime.MinValue,
                Id = model.Id,
                ProductTicketId = (int)(model.ProductTicketId != null ? model.ProductTicketId : 0),
                Remark = model.Remark,
                StartDate = model.StartDate != null && model.StartDate != new DateTime(1900, 1, 1) ? model.StartDate.Value : DateTime.MinValue,
                TaskContent = model.TaskContent,
            };
        }

        /// <summary>
        /// 数据转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProductTicketTask ConvertToProductTicketTask(ProductTicketTaskInfo model)
        {
            // Unset start and end dates are stored as 1900-01-01; Id and ProductTicketId are
            // copied as they are.
            return new ProductTicketTask()
            {
                EndDate = model.EndDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.EndDate,
                Id = model.Id,
                ProductTicketId = model.ProductTicketId,
                Remark = model.Remark,
                StartDate = model.StartDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.StartDate,
                TaskContent = model.TaskContent,
            };
        }


        /// <summary>
        /// 数据转换
        /// </summary>
        /// <param name="model"></param>
        /// <param name="systems"></param>
        /// <returns></returns>
        private ProductTicketSystemInfo ConvertToProductTicketSystemInfo(ProductTicketSystem model, List<SystemInfo> systems)
        {
            // Name and model come from the SystemInfo whose Id matches SystemId, or are empty if
            // none matches. The row's own SystemName and SystemModel columns are not read.
            var system = systems.FirstOrDefault(s => s.Id == model.SystemId);
            return new ProductTicketSystemInfo()
            {
                CompletedDate = model.CompletedDate != null && model.CompletedDate != new DateTime(1900, 1, 1) ? model.CompletedDate.Value : DateTime.MinValue,
                Id = model.Id,
                Num = (int)(model.Num != null ? model.Num : 0),
                ProductTicketId = (int)(model.ProductTicktekId != null ? model.ProductTicktekId : 0),
                Remark = model.Remark,
                SystemId = (int)(model.SystemId != null ? model.SystemId : 0),
                SystemModel = system == null ? "" : system.Model,
                SystemName = system == null ? "" : system.Name,
            };
        }

        /// <summary>
        /// 数据转换
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ProductTicketSystem ConvertToProductTicketSystem(ProductTicketSystemInfo model)
        {
            // Writes the model's SystemName and SystemModel into the row and stores an unset
            // CompletedDate as 1900-01-01.
            return new ProductTicketSystem()
            {
                CompletedDate = model.CompletedDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CompletedDate,
                Id = model.Id,
                Num = (int)model.Num,
                ProductTicktekId = (int)model.ProductTicketId,
                Remark = model.Remark,
                SystemId = (int)model.SystemId,
                SystemModel = model.SystemModel,
                SystemName = model.SystemName
            };
        }
    }
}
