/*
 * Converts dispatch records and production tasks between database entities and the response
 * models. ConverToResDispatchInfo fills in display names by matching ids against lists the caller
 * has already loaded, then adds the dispatch's images along with their uploader names.
 * ConverToDispatchInfo maps a response back to an entity and stores each enum as a nullable int.
 * ConverToResProductionTask sets null numeric fields to 0 and swaps unset plan dates for the
 * matching team's dates. Of the lookup lists, only the items of proTaskImages get changed.
 */
namespace SYLERO.CarManager.ServiceHost.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SYLERO.CarManager.ServiceHost.Common;
    using SYLERO.CarManager.ServiceHost.Entity;
    using SYLERO.CarManager.ServiceHost.IService;
    using SYLERO.CarManager.ServiceHost.Model;
    using SYLERO.CarManager.ServiceHost.Model.Enum;

    public partial class ManufactureService : IManufactureService
    {
        /// <summary>
        /// 转换为目标对象
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private ResDispatchInfo ConverToResDispatchInfo(DispatchInfo model, List<ProductionInfo> productionInfos, List<ProjectManagement> projects, List<ProductionTask> proTasks, List<DispatchImage> dispatchImages, List<ProductionSystem> proSystems, List<SystemInfo> systems, List<StaffInfo> staffInfos)
        {
            // Each name starts as an empty string, so a missing related record leaves that name
            // blank rather than null.
            string proTaskName = "";
            string productionname = "";
            string proname = "";
            string productionSysName = "";

            // FirstOrDefault takes the first match when ids repeat. The project is looked up only
            // when a production is found, so a missing production leaves both the production name
            // and the project name empty.
            ProductionInfo production = productionInfos.FirstOrDefault(p => p.Id == model.ProductionId);
            if (production != null)
            {
                productionname = production.Name;
                ProjectManagement project = projects.FirstOrDefault(p => p.Id == production.ProjectId);
                if (project != null)
                {
                    proname = project.ProjectName;
                }
            }


            ProductionTask proTask = proTasks.FirstOrDefault(t => t.Id == model.productionTaskId);
            if (proTask != null)
            {
                proTaskName = proTask.Name;
            }
            // Every image whose DispatchId matches is converted further down, in the order it has
            // in the list.
            List<DispatchImage> entImages = dispatchImages.Where(d => d.DispatchId == model.Id).ToList();

            // The system name takes two lookups: from the dispatch's ProductionSystemId to a
            // ProductionSystem, then from its SystemId to a SystemInfo. If either one is missing,
            // the name stays empty.
            ProductionSystem productionsystem = proSystems.FirstOrDefault(s => s.Id == model.ProductionSystemId);
            if (productionsystem != null)
            {
                var systeminfo = systems.FirstOrDefault(sys => sys.Id == productionsystem.SystemId);
                productionSysName = systeminfo == null ? "" : systeminfo.Name;
            }

            // A null SolverId matches no staff Id, so SolvingName comes out as an empty string.
            StaffInfo staff1 = staffInfos.FirstOrDefault(s => s.Id == model.SolverId);

            // The initializer below casts ProductionId, productionTaskId, StaffId, Type and Status
            // straight to int and reads SolveDate and SubmintDate with .Value. The record must have
            // all of these set. Grade, PlatformConfigId, RightType, ProductionSystemId and SolverId
            // default to 0 instead.
            StaffInfo staff2 = staffInfos.FirstOrDefault(s => s.Id == model.StaffId);

            // 返回前台对象
            ResDispatchInfo result = new ResDispatchInfo
            {
                Difficult = model.Difficult,
                Grade = (ProblemGrade)(model.Grade ?? 0),
                Id = model.Id,
                ProductionName = productionname,
                ProductionId = (int)model.ProductionId,
                PlatformconfigId = ((int?)model.PlatformConfigId) ?? 0,
                productionTaskId = (int)model.productionTaskId,
                Type = (DispatchType)(int)model.Type,
                productionTaskName = proTaskName,
                ProjectName = proname,
                SolveDate = model.SolveDate.Value,
                SolveOpinion = model.SolveOpinion,
                SolverId = model.SolverId ?? 0,
                SolvingName = staff1 == null ? "" : staff1.Name,
                StaffId = (int)model.StaffId,
                staffName = staff2 == null ? "" : staff2.Name,
                Status = (DispatchStatus)(int)model.Status,
                SubmintDate = model.SubmintDate.Value,
                Title = model.Title,
                ProductionSystemName = productionSysName,
                RightType = model.RightType ?? 0,
                ProductionSystemId = model.ProductionSystemId ?? 0
            };

            // Each image becomes a DispatchImageInfo, and the uploader's name is looked up
            // separately for each one.
            entImages.ForEach(m =>
            {
                // This lookup uses Session.Instance.AllStaffOInfos, not the staffInfos list passed
                // in.
                var staff = SYLERO.CarManager.ServiceHost.Common.Session.Instance.AllStaffOInfos.FirstOrDefault(s => s.Id == m.UpPersonId);
                DispatchImageInfo infoModel = new DispatchImageInfo()
                {
                    DispatchId = m.DispatchId,
                    Extend = m.Extend,
                    ExtendEx = m.ExtendEx,
                    FileIcon = m.FileIcon,
                    FileSize = m.FileSize,
                    Id = m.Id,
                    ImagePath = m.ImagePath,
                    Type = m.Type,
                    UpPersonId = m.UpPersonId,
                    UpPersonName = staff == null ? "" : staff.Name
                };

                var staffo = SYLERO.CarManager.ServiceHost.Entity.SYLEROCarManagerEntities.CreateEntities().StaffInfoes.FirstOrDefault(s => s.Id == m.UpPersonId);
                infoModel.UpPersonName = staffo == null ? "" : staffo.Name;
                result.DispatchImageInfos.Add(infoModel);
            });
            return result;
        }

        // 转换对象
        private DispatchInfo ConverToDispatchInfo(ResDispatchInfo model)
        {
            // This reverses ConverToResDispatchInfo by casting each enum to int?. Fields that were
            // set to 0 during that conversion come back as 0, not null. For example, a null Grade
            // becomes ProblemGrade 0 and then Grade 0.
            return new DispatchInfo()
            {
                Difficult = model.Difficult,
                Grade = (int?)model.Grade,
                Id = model.Id,
                ProductionId = (int?)model.ProductionId,
                productionTaskId = (int?)model.productionTaskId,
                SolveDate = model.SolveDate,
                SolveOpinion = model.SolveOpinion,
                SolverId = (int?)model.SolverId,
                StaffId = (int?)model.StaffId,
                Status = (int?)model.Status,
                SubmintDate = model.SubmintDate,
                Title = model.Title,
                Type = (int?)model.Type,
                RightType = model.RightType,
                PlatformConfigId = (int?)model.PlatformconfigId,
                ProductionSystemId = (int?)model.ProductionSystemId
            };
        }




        // 转换对象
        private ResProductionTask ConverToResProductionTask(ProductionTask model, List<ProjectTeam> projectTeams, List<ProductionTaskImage> proTaskImages)
        {
            // The team is the first one whose SystemId equals the task's ProductionSystemId. A
            // null ProductionSystemId matches nothing, so teamModel is null.
            ProjectTeam teamModel = projectTeams.FirstOrDefault(t => t.SystemId == model.ProductionSystemId);



            // Null numeric fields become 0. Plan times count null, 1900-01-01 and 1970-01-01 as
            // unset. An unset PlanEndTime takes the team's EndDate, or DateTime.Now when there is
            // no team or EndDate is null. PlanStartTime works the same way with StartDate.
            // AssignTime becomes DateTime.MinValue only when it is null or 1900-01-01; a
            // 1970-01-01 value is kept.
            ResProductionTask result = new ResProductionTask
                {
                    ChangeStaffId = model.ChangeStaffId == null ? 0 : model.ChangeStaffId,
                    ChangeStaffName = model.ChangeStaffName,
                    ChargerId = model.ChargerId == null ? 0 : model.ChargerId,
                    chargerName = model.chargerName,
                    Describle = model.Describle,

                    EndTime = model.EndTime,
                    Extend = model.Extend == null ? 0 : model.Extend,
                    ExtendEx = model.ExtendEx,
                    Id = model.Id,
                    InerTypeId = model.InerTypeId == null ? 0 : model.InerTypeId,
                    Name = model.Name,
                    No = model.No,
                    pdfPath = model.pdfPath,
                    PlanEndTime = (model.PlanEndTime == null || model.PlanEndTime == Convert.ToDateTime("1900-01-01") || model.PlanEndTime == Convert.ToDateTime("1970-01-01")) ? (teamModel == null ? DateTime.Now : teamModel.EndDate ?? DateTime.Now) : model.PlanEndTime,
                    PlanStartTime = (model.PlanStartTime == null || model.PlanStartTime == Convert.ToDateTime("1900-01-01") || model.PlanStartTime == Convert.ToDateTime("1970-01-01")) ? (teamModel == null ? DateTime.Now : teamModel.StartDate ?? DateTime.Now) : model.PlanStartTime,
                    ProductionSystemId = model.ProductionSystemId == null ? 0 : model.ProductionSystemId,
                    ProductStatus = model.ProductStatus == null ? 0 : model.ProductStatus,
                    StartTime = model.StartTime,
                    RejectReason=model.RejectReason,
                    FileSize=model.FileSize==null?0:model.FileSize,

                    FileIcon = model.FileIcon,
                    FilePath = model.FilePath,
                    
                    AssignTime = model.AssignTime == null ? DateTime.MinValue : model.AssignTime == Convert.ToDateTime("1900-01-01") ? DateTime.MinValue : model.AssignTime,
                    
                };


            // Where is deferred, so the filter runs when the foreach below enumerates it.
            var managementImages = proTaskImages.Where(t => t.TaskId == result.Id);
            if (managementImages != null)
            {
                foreach (var image in managementImages)
                {
                    // This sets FileSize to 0 on the image objects themselves, so the change also
                    // shows up in the proTaskImages list the caller passed in.
                    image.FileSize = image.FileSize == null ? 0 : image.FileSize;
                    // The same entity objects are added to the result, not copies of them.
                    result.ProductionTaskImages.Add(image);
                }
            }

            // The returned task holds all the images whose TaskId matches, and an empty image list
            // when none match.
            return result;
        }
    }

}
