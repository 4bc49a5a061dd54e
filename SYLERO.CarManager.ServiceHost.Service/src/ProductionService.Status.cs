/*
 * Moves a production record between workflow stages and carries out each stage's side effects
 * inside one Entity Framework context. ChangeStatus records the requested status and raises the
 * CurentStatus high-water mark when allowed. It then branches: approval hard-deletes child rows
 * flagged IsDelete = 1, return clears those flags, and the actual-end and test stages total system
 * quantities across all productions of the ticket and may mark the ticket complete. ProgressStatue
 * applies only the caller's break flag and the same high-water rule. Each method saves once at the
 * end, so a branch's changes persist only if that SaveChanges call is reached.
 */
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Model.Enum;
using System.Data.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 任务情况服务
    /// </summary>
    public partial class ProductionService:IProductionService
    {
        /// <summary>
        /// 改变状态
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ChangeStatus(Production model)
        {

            // The catch only rethrows, so any failure reaches the caller and nothing is saved.
            // This includes an Id with no matching record, because progress is used without a null
            // check.
            try
            {
                // One context per call; every entity loaded, changed or removed below is tracked
                // by it and written by the single SaveChanges at the end.
                using (SYLEROCarManagerEntities conn = new SYLEROCarManagerEntities())
                {
                    //修改软件生产情况
                    var progress = conn.ProductionInfoes.FirstOrDefault(p => p.Id == model.Id);
                    // Status is set to the requested value first; the 批准 and 退回 branches may
                    // overwrite it again below.
                    progress.Status = (int)model.Status;
                    // CurentStatus only moves forward: it is set when empty, or when the new
                    // status is at least the stored one and is not 退回. Example: stored 3 and
                    // request 5 gives 5, request 2 keeps 3, and 退回 never raises a stored value.
                    if (!progress.CurentStatus.HasValue || ((int)model.Status >= progress.CurentStatus && model.Status != ProjectStatusEnum.退回))
                    {
                        progress.CurentStatus =(int)model.Status;
                    }
                    // Every ChangeStatus call clears the break flag; only the 退回 branch sets it
                    // back to 1.
                    progress.IsBreak = 0;
                    switch (model.Status)
                    {
                        // Dates on or before 1970-01-01 are treated as unset and replaced by the
                        // current time.
                        case ProjectStatusEnum.编写: progress.ApplicatDate =model.ApplicatDate<=new DateTime(1970,1,1)?DateTime.Now: model.ApplicatDate;
                            progress.ModifyContent = model.ModifyContent;
                            break;
                        case ProjectStatusEnum.批准:
                            // After the update at the top, CurentStatus is at least 批准 in this
                            // branch, because it was either raised to 批准 or already higher. So the
                            // purge below runs on each approval.
                            if (progress.CurentStatus >= (int)ProjectStatusEnum.批准)
                            {
                                // 平台删除标志
                                var tickPlatforms = conn.ProductionPlatforms
                                    .Where(p => p.ProductionId == model.Id && p.IsDelete == 1);
                                // Flagged rows are removed for good in this order: platforms, then
                                // for each system its inner types' devices, software, documents
                                // and tasks, then the system's records, then the flagged inner
                                // type or system itself.
                                conn.ProductionPlatforms.RemoveRange(tickPlatforms);
                                var systems = conn.ProductionSystems.Where(s => s.ProductionId == model.Id);
                                foreach (var system in systems)
                                {
                                    var inerTypes = conn.ProductSystemInerTypes.Where(i => i.ProductSystemId == system.Id);
                                    foreach (var inerType in inerTypes)
                                    {
                                        var tickDevices = conn.ProductionDevices
                                            .Where(d => d.InnerTypeId == inerType.Id && d.IsDelete == 1);
                                        conn.ProductionDevices.RemoveRange(tickDevices);
                                        var tickSoftwares = conn.ProductionSoftWares
                                            .Where(s => s.InerTypeId == inerType.Id && s.IsDelete == 1);
                                        conn.ProductionSoftWares.RemoveRange(tickSoftwares);
                                        var tickDocments = conn.ProductionDocments
                                            .Where(d => d.InerTypeId == inerType.Id && d.IsDelete == 1);
                                        conn.ProductionDocments.RemoveRange(tickDocments);
                                        var tickTasks = conn.ProductionTasks
                                            .Where(t => t.InerTypeId == inerType.Id && t.IsDelete == 1);
                                        conn.ProductionTasks.RemoveRange(tickTasks);
                                        // An inner type is removed only if it is flagged itself,
                                        // after its flagged children; its unflagged children are
                                        // left as they are.
                                        if (inerType.IsDelete == 1)
                                            conn.ProductSystemInerTypes.Remove(inerType);
                                    }
                                    var systemRecodes = conn.ProductionSystemRecodes
                                        .Where(t => t.ProductionSystemId == system.Id && t.IsDelete == 1);
                                    conn.ProductionSystemRecodes.RemoveRange(systemRecodes);
                                    if (system.IsDelete == 1)
                                        conn.ProductionSystems.Remove(system);
                                }
                            }
                            progress.ApprovalPersonId = model.ApprovalPersonId;
                            progress.ApprovalDate = DateTime.Now;
                            // If writing the history entry fails, the method returns before
                            // SaveChanges, so the purge and approval fields set above are dropped
                            // with the context.
                            if (!this.AddHistoryProduction(progress))
                            {
                                return false;
                            }
                            // Approval leaves Status at the highest stage reached rather than at
                            // 批准. Value is non-null because CurentStatus is at least 批准 here.
                            progress.Status = progress.CurentStatus.Value;
                            break;
                        case ProjectStatusEnum.退回:
                            //该对象的状态大于软件编程时 置为不删除的标志
                            if (progress.CurentStatus >= (int)ProjectStatusEnum.批准)
                            {
                                // IsBreak = 1 marks a record sent back after approval was reached.
                                // The loops below walk the same tree as the approval purge but
                                // reset each IsDelete flag to 0, so flagged rows survive instead
                                // of being deleted.
                                progress.IsBreak = 1;
                                // 平台删除标志
                                var tickPlatforms= conn.ProductionPlatforms.Where(p => p.ProductionId==model.Id && p.IsDelete == 1);
                                foreach (var platform in tickPlatforms)
                                    platform.IsDelete = 0;
                                // 系统删除标志
                                var systems = conn.ProductionSystems.Where(s => s.ProductionId == model.Id);
                                foreach (var system in systems)
                                {
                                    var inerTypes = conn.ProductSystemInerTypes.Where(i => i.ProductSystemId == system.Id);
                                    foreach (var inerType in inerTypes)
                                    {
                                        var tickDeviceses = conn.ProductionDevices
                                            .Where(d => d.InnerTypeId == inerType.Id && d.IsDelete == 1);
                                        foreach(var tickDevice in tickDeviceses)
                                            tickDevice.IsDelete = 0;
                                        var tickSoftwares = conn.ProductionSoftWares
                                            .Where(s => s.InerTypeId == inerType.Id && s.IsDelete == 1);
                                        foreach(var tickSoftware in tickSoftwares)
                                            tickSoftware.IsDelete = 0;
                                        var tickDocments = conn.ProductionDocments
                                            .Where(d => d.InerTypeId == inerType.Id && d.IsDelete == 1);
                                        foreach(var tickDocment in tickDocments)
                                            tickDocment.IsDelete = 0;
                                        var tickTasks = conn.ProductionTasks
                                            .Where(t => t.InerTypeId == inerType.Id && t.IsDelete == 1);
                                        foreach( var tickTask in tickTasks)
                                            tickTask.IsDelete = 0;
                                        if (inerType.IsDelete == 1)
                                            inerType.IsDelete = 0;
                                    }
                                    var systemRecodes = conn.ProductionSystemRecodes
                                        .Where(t => t.ProductionSystemId == system.Id && t.IsDelete == 1);
                                    foreach( var systemRecode in systemRecodes)
                                        systemRecode.IsDelete = 0;
                                    if (system.IsDelete == 1)
                                        system.IsDelete = 0;
                                }
                            }
                           
                            progress.ApprovalPersonId = model.ApprovalPersonId;
                            progress.ApprovalDate = DateTime.Now;
                            progress.RebackReason = model.RebackReason;
                            //不能用StatusEnum这个属性，应该用CurentStatus;
                            if (progress.CurentStatus > (int)ProjectStatusEnum.编写)
                            {
                                // Because 退回 never raises a stored CurentStatus, Status returns to
                                // the stored high-water stage when that stage is past 编写.
                                // Otherwise Status keeps the 退回 value set at the top.
                                progress.Status = progress.CurentStatus;
                            }
                            break;
                        case ProjectStatusEnum.实际结束时间:
                            // The actual end time is stamped now, and the ticket is then checked
                            // for completion across all of its productions, not just this one.
                            progress.RealKnotTime = DateTime.Now;
                            progress.RebackReason = model.RebackReason;
                            //记录生产情况
                            var tickProductions = conn.ProductionInfoes.Where(p => p.ProductTicketId == model.ProductTicketId);
                           
                            //  直接从生产表中取取系统的各个数量;
                            var ticketFrenquence = new List<ProductTicketSystem>();
                            // ticketFrenquence sums Number per SystemInfo.DeviceId over every
                            // production of the ticket. For example, productions with Number 2 and
                            // 3 for systems sharing a DeviceId give one entry with Num 5.
                            foreach (var tickProduction in tickProductions)
                            {
                                var systems = conn.ProductionSystems.Where(s => s.ProductionId ==tickProduction.Id);
                                foreach (var system in systems)
                                {
                                    var dbsystem = conn.SystemInfoes.FirstOrDefault(s => s.Id == system.SystemId);
                                    // A production system whose SystemInfo is missing ends the
                                    // inner loop, so the remaining systems of that production are
                                    // not counted.
                                    if (dbsystem == null)
                                        break;
                                    var ticketsystem = ticketFrenquence.Find(s => s.SystemId == dbsystem.DeviceId);
                                    if(ticketsystem==null)
                                        ticketFrenquence.Add(new ProductTicketSystem { SystemId = dbsystem.DeviceId, Num = system.Number });
                                    else
                                        ticketsystem.Num =ticketsystem.Num + system.Number;
                                }
                            }
                            //  比较任务单的
                            var ticketSystems = conn.ProductTicketSystems.Where(s => s.ProductTicktekId == model.ProductTicketId);
                            // tmpTag stays true only if every required ticket system has a tally,
                            // matched by its SystemId against the tallied DeviceId, of at least
                            // its Num. The first missing or short entry stops the check.
                            bool tmpTag = true;
                            foreach (var ticksystem in ticketSystems)
                            {
                                var fre=ticketFrenquence.FirstOrDefault(s => s.SystemId == ticksystem.SystemId);
                                if (fre == null)
                                {
                                    tmpTag = false;
                                    break;
                                }
                                if (fre.Num < ticksystem.Num)
                                {
                                    tmpTag = false;
                                    break;}
                            }
                            if(tmpTag)
                                conn.ProductTickets.FirstOrDefault(s=>s.Id==model.ProductTicketId).CompletionStatus=3;
                            break;
                        case ProjectStatusEnum.测试:
                            //记录生产情况
                            //  修改记录单情况
                            var records=conn.ProductionSystems.Where(s => s.ProductionId == model.Id);
                            // Every record under this production's systems is set to State 2,
                            // whatever state it had before.
                            foreach (var productionsystem in records)
                            {
                                var productionrecords = conn.ProductionSystemRecodes.Where(r => r.ProductionSystemId == productionsystem.Id);
                                foreach (var record in productionrecords)
                                {
                                    record.State = 2;
                                }
                            }
                            var badproductions = conn.ProductionInfoes.Where(p => p.ProductTicketId == model.ProductTicketId);
                            var badProductionSystems=new List<ProductionSystem>();
                            // Systems of all productions on the same ticket are gathered in
                            // memory, so each ticket system's quantity can be summed across them.
                            foreach(var badproduction in badproductions)
                            {
                                var badproductionsystem=conn.ProductionSystems.Where(s => s.ProductionId == badproduction.Id);
                                if(badproductionsystem!=null)
                                    badProductionSystems.AddRange( badproductionsystem);
                            }
                            var ticketSystems1 = conn.ProductTicketSystems.Where(t => t.ProductTicktekId == model.ProductTicketId);
                            // 比较该任务单下的系统
                            foreach (var ticketSystem in ticketSystems1)
                            {
                                var newnumber = badProductionSystems.Where(s => s.SystemId == ticketSystem.SystemId);
                                int number = 0;
                                foreach (var n in newnumber)
                                {
                                    // A null Number counts as 0. Example: required Num 4 with
                                    // matching rows 1, null and 3 sums to 4, so CompletedDate is
                                    // stamped.
                                    number = number + (n.Number.HasValue? (int)n.Number : 0);
                                }
                                if (ticketSystem.Num <= number)
                                    ticketSystem.CompletedDate = DateTime.Now;
                            }
                            // This lookup matches the ticket Id against ProductTicketId, as the
                            // 实际结束时间 branch does.
                            var tickets = conn.ProductTickets.FirstOrDefault(t => t.Id == model.ProductTicketId);
                            // AsEnumerable runs the ticket-system query again, and Entity
                            // Framework returns the already tracked instances, so the
                            // CompletedDate values stamped above are seen. Any ticket system still
                            // holding 1900-01-01 blocks setting CompletionStatus.
                            if (tickets != null && !ticketSystems1.AsEnumerable().Any(t => t.CompletedDate == new DateTime(1900, 1, 1)))
                                tickets.CompletionStatus = 3;
                            break;
                        default:
                            // Other statuses do no extra work; Status keeps the value set at the
                            // top.
                            progress.Status = progress.Status; break;
                    }
                    // Reports success only when at least one row was written, so a call that
                    // changes no stored value returns false.
                    return conn.SaveChanges() > 0;
                }

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改生产情况状态 只改变平台的状态,是否 删除和备注
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public bool ProgressStatue(Production model)
        {
            // Handled like ChangeStatus: exceptions are rethrown, and the record must exist.
            try
            {
                using (SYLEROCarManagerEntities conn = new SYLEROCarManagerEntities())
                {
                    //修改软件生产情况
                    var progress = conn.ProductionInfoes.FirstOrDefault(p => p.Id ==model.Id);
                    // Unlike ChangeStatus, IsBreak comes from the caller, and Status and the
                    // stage-specific fields are left untouched.
                    progress.IsBreak = model.IsBreak?1:0;
                    // The same forward-only rule for CurentStatus as in ChangeStatus.
                    if (!progress.CurentStatus.HasValue || ((int)model.Status >= progress.CurentStatus && model.Status != ProjectStatusEnum.退回))
                    {
                        progress.CurentStatus = (int)model.Status;
                    }
                    return conn.SaveChanges() > 0;
                }

            }
            catch
            {
                throw;
            }
        }
    }
}
