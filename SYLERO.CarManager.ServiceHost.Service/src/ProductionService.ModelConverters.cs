/*
 * Turns stored production entities, both current and history rows, into the Model objects that
 * ProductionService returns, plus one converter that builds a history inner-type row from a
 * current one. Columns read with .Value must be non-null, or the converter throws
 * InvalidOperationException; other optional columns fall back to 0, "" or a fixed date. The
 * current-production and current-software converters look up related rows in lists the caller has
 * already loaded. The history converters open their own SYLEROCarManagerEntities context and query
 * it. Several converters also overwrite null fields on the entities they look up, so those shared
 * objects change in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
        /// <summary>
        /// Builds a history snapshot of an inner type row. Id and ProductInerTypId both receive the
        /// source row's Id, so the snapshot keeps a reference back to the row it was copied from.
        /// </summary>
        private HistoryProductSystemInerType ConverToHistoryProductSystemInerType(ProductSystemInerType model)
        {
            return new HistoryProductSystemInerType
                {
                    Extend = model.Extend,
                    ExtendEx = model.ExtendEx,
                    Id = model.Id,
                    ProductionId = model.ProductionId,
                    ProductSystemId = model.ProductSystemId,
                    TypeName = model.TypeName,
                    Type = model.Type,
                    ProductInerTypId = model.Id
                };
        }

        /// <summary>
        /// Resolves display names by matching ids against the preloaded lists, so the method itself
        /// makes no database calls. An id with no matching row gives an empty name rather than an
        /// error. The attached documents are the document rows reached through the
        /// production-document link rows for this production.
        /// </summary>
        Model.Production ConverToProduction(ProductionInfo model,List<StaffInfo> staffInfos,List<CustomerInfo> customers,
            List<ProjectManagement> projects,List<DocmentInfo> docmentInfos,
            List<ProductionDocment> prodocments,List<Entity.HistoryProduction> historuProductions)
        {
            StaffInfo applicatInfo = staffInfos.FirstOrDefault(s => s.Id == model.ApplicatId);
            StaffInfo approvalInfo = staffInfos.FirstOrDefault(s => s.Id == model.ApprovalPersonId);
            // Counts the history rows that belong to this production; for example, three history
            // rows whose ProductionId equals model.Id give HistoryCount 3.
            int count = historuProductions.Count(h => h.ProductionId ==model.Id);
            StaffInfo chargerInfo = staffInfos.FirstOrDefault(s=>s.Id==model.ChargerId);
            CustomerInfo customerInfo = customers.FirstOrDefault(c => c.Id == model.CustomerId);
            ProjectManagement projectInfo = projects.FirstOrDefault(p => p.Id == model.ProjectId);
            List<DocmentInfo> curentDoc = new List<DocmentInfo>();
            // This is an inner join on document id, so a document with no link row is dropped. A
            // document linked twice to this production is added twice. The cast with ?? 0 turns a
            // link without a ProductionId into 0, so such a link matches only a production whose
            // Id is 0.
            foreach (var r in docmentInfos.Join(prodocments,d=>d.Id,u=>u.DocmentId,(d,u)=>new { d=d,u=u})
                .Where(a=>((int?)a.u.ProductionId??0)==model.Id))
            {
                // Writes 0 into a null Extend on the DocmentInfo object from the caller's list, so
                // the change shows in every other use of that list, not just in this result.
                r.d.Extend = (r.d.Extend == null) ? 0 : r.d.Extend;
                curentDoc.Add(r.d);
            }
            // The dates, the applicant, approver, charger, customer and project ids, and Status
            // are read with .Value, so a row missing any of them throws. Optional dates fall back
            // to DateTime.MinValue and optional numbers to 0. IsSoftware and IsBreak are true only
            // for the stored value 1, and IsHistory is fixed to false.
            return new Model.Production
                {
                    ApplicatDate = model.ApplicatDate.Value,
                    ApplicatId = model.ApplicatId.Value,
                    ApplicatName = applicatInfo == null ? "" : applicatInfo.Name,
                    ApprovalDate = model.ApprovalDate.Value,
                    ApprovalPersonId = model.ApprovalPersonId.Value,
                    ApprovalPersonName = approvalInfo == null ? "" : approvalInfo.Name,
                    ChargerId = model.ChargerId.Value,
                    ChargerName = chargerInfo==null?"":chargerInfo.Name,
                    CreateTime = model.CreateTime.Value,
                    CustomerId = model.CustomerId.Value,
                    CustomerName = customerInfo == null ? "" : customerInfo.Name,
                    Id = model.Id,
                    Name = model.Name,
                    No = model.No,
                    ProjectId = model.ProjectId.Value,
                    ProjectName = projectInfo == null ? "" : projectInfo.ProjectName,
                    Status = (Model.Enum.ProjectStatusEnum)model.Status.Value,
                    DelayLastCheckDate = model.DelayLastCheckDate.Value,
                    DelayLastProdutDate = model.DelayLastProdutDate.Value,
                    Extend = (model.Extend.HasValue) ? model.Extend.Value:0,
                    ExtendEx = (model.ExtendEx==null)?"":model.ExtendEx,
                    LastCheckDate = model.LastCheckDate.Value,
                    LastProductDate = model.LastProductDate.Value,
                    PlanManufactureDate = model.PlanManufactureDate.Value,
                    RealManuFactureDate = model.RealManuFactureDate.Value,
                    ProductionKnotTime = model.ProductionKnotTime.HasValue?model.ProductionKnotTime.Value:DateTime.MinValue,
                    RebackReason = model.RebackReason,
                    ModifyContent = (model.ModifyContent == null) ? "" : model.ModifyContent,
                    HistoryCount = count,
                    IsHistory = false,
                    CurentStatus = (model.CurentStatus.HasValue)? (Model.Enum.ProjectStatusEnum)model.CurentStatus.Value : 0,
                    RealKnotTime = (model.RealKnotTime.HasValue)?model.RealKnotTime.Value:DateTime.MinValue,
                    VersionDate =(model.VersionDate.HasValue)? model.VersionDate.Value:DateTime.MinValue,
                    IsSoftware = (model.IsSoftware==1)?true:false,
                    IsBreak=(model.IsBreak==1)?true:false,
                    ApplicateKnotTime = (model.ApplicateKnotTime.HasValue) ? model.ApplicateKnotTime.Value : DateTime.MinValue,
                    OrderFilePath=model.OrderFilePath,
                    OrderNo=model.OrderNo,
                    ProductTicketId =(model.ProductTicketId.HasValue)?model.ProductTicketId.Value:0,
                    DocmentInfos = curentDoc
                };
        }
        /// <summary>
        /// Converts a history row for display. Unlike the overload above, it fetches names with its
        /// own database queries, five per call. IsHistory is true, and ProductionId points back to
        /// the live production. HistoryCount, CurentStatus, VersionDate, IsSoftware, IsBreak and
        /// DocmentInfos are not assigned here.
        /// </summary>
        Model.Production ConverToProduction(HistoryProduction model)
        {
            // A new context is created on each call and is not wrapped in a using block.
            var entities = new SYLEROCarManagerEntities();
            StaffInfo applicatInfo = entities.StaffInfoes.FirstOrDefault(s => s.Id == model.ApplicatId);
            StaffInfo approvalInfo = entities.StaffInfoes.FirstOrDefault(s => s.Id == model.ApprovalPersonId);
            StaffInfo chargerInfo = entities.StaffInfoes.FirstOrDefault(s=>s.Id==model.ChargerId);
            CustomerInfo customerInfo = entities.CustomerInfoes.FirstOrDefault(c => c.Id == model.CustomerId);
            ProjectManagement projectInfo = entities.ProjectManagements.FirstOrDefault(p => p.Id == model.ProjectId);
            // The defaults here differ from the current-row converter. A missing
            // ProductionKnotTime becomes 1900-01-01 instead of DateTime.MinValue. A missing Status
            // becomes the enum value -1. RebackReason is defaulted to "". RealKnotTime and
            // ApplicateKnotTime are always DateTime.MinValue, whatever the row holds.
            return new Model.Production
            {
                ApplicatDate = model.ApplicatDate.Value,
                ApplicatId = model.ApplicatId.Value,
                ApplicatName = applicatInfo == null ? "" : applicatInfo.Name,
                ApprovalDate = model.ApprovalDate.Value,
                ApprovalPersonId = model.ApprovalPersonId.Value,
                ApprovalPersonName = approvalInfo == null ? "" : approvalInfo.Name,
                ChargerId = model.ChargerId.Value,
                ChargerName = chargerInfo == null ? "" : chargerInfo.Name,
                CreateTime = model.CreateTime.Value,
                CustomerId = model.CustomerId.Value,
                CustomerName = customerInfo == null ? "" : customerInfo.Name,
                Id = model.Id,
                Name = model.Name,
                No = model.No,
                ProjectId = model.ProjectId.Value,
                ProjectName = projectInfo == null ? "" : projectInfo.ProjectName,
                DelayLastCheckDate = model.DelayLastCheckDate.Value,
                DelayLastProdutDate = model.DelayLastProdutDate.Value,
                Extend = (model.Extend.HasValue) ? model.Extend.Value : 0,
                ExtendEx = (model.ExtendEx == null) ? "" : model.ExtendEx,
                LastCheckDate = model.LastCheckDate.Value,
                LastProductDate = model.LastProductDate.Value,
                PlanManufactureDate = model.PlanManufactureDate.Value,
                RealManuFactureDate = model.RealManuFactureDate.Value,
                ProductionKnotTime = model.ProductionKnotTime.HasValue ? model.ProductionKnotTime.Value : new DateTime(1900, 1, 1),
                RebackReason = (model.RebackReason == null) ? "" : model.RebackReason,
                ModifyContent = (model.ModifyContent == null) ? "" : model.ModifyContent,
                IsHistory = true,
                ProductionId = model.ProductionId,
                Status=(model.Status.HasValue)?(Model.Enum.ProjectStatusEnum)model.Status.Value:(Model.Enum.ProjectStatusEnum)(-1),
                RealKnotTime = DateTime.MinValue,
                ApplicateKnotTime = DateTime.MinValue,
                OrderFilePath = model.OrderFilePath,
                OrderNo=model.OrderNo,
                ProductTicketId=(model.ProductTicketId.HasValue)?model.ProductTicketId.Value:0
            };
        }

        /// <summary>
        /// PurchaseDate, RepairDay and FactoryId are read with .Value and must be present. A
        /// missing PlatformCarInfoId maps to 0. ProductionId is filled from the platform row's own
        /// Id.
        /// </summary>
        Model.ProductionPlatformInfo ConverToProductionPlatformInfo(ProductionPlatform model)
        {
            return new Model.ProductionPlatformInfo
            {
                MobilePhone = model.MobilePhone,
                Phone = model.Phone,
                Contacts = model.Contacts,
                Id = model.Id,
                No = model.No,
                PurchaseDate = model.PurchaseDate.Value,
                RepairDay = model.RepairDay.Value,
                Abbreviation = model.Abbreviation,
                FactoryId = model.FactoryId.Value,
                FactoryName = model.FactoryName,
                Model = model.Model,
                Name = model.Name,
                ProductionId = model.Id,
                PlatformCarInfId=(model.PlatformCarInfoId.HasValue)?model.PlatformCarInfoId.Value:0
            };
        }
        /// <summary>
        /// Same mapping as the current-platform overload, with the same required fields, except
        /// that PlatformCarInfId is not assigned.
        /// </summary>
        Model.ProductionPlatformInfo ConverToProductionPlatformInfo(HistoryProductionPlatform model)
        {
            return new Model.ProductionPlatformInfo
            {
                MobilePhone = model.MobilePhone,
                Phone = model.Phone,
                Contacts = model.Contacts,
                Id = model.Id,
                No = model.No,
                PurchaseDate = model.PurchaseDate.Value,
                RepairDay = model.RepairDay.Value,
                Abbreviation = model.Abbreviation,
                FactoryId = model.FactoryId.Value,
                FactoryName = model.FactoryName,
                Model = model.Model,
                Name = model.Name,
                ProductionId = model.Id
            };
        }
        /// <summary>
        /// InerTypeId and SoftWareId are required. The matching SoftWareInfo is taken from the
        /// caller's preloaded list, and SoftWareInfo stays null when no row has that id.
        /// </summary>
        Model.ProductionSoftWareInfo ConverToProductionSoftWareInfo(ProductionSoftWare model,List<SoftWareInfo> softWareInfos)
        {
            var result = new Model.ProductionSoftWareInfo
            {
                Id = model.Id,
                InerTypeId=model.InerTypeId.Value,
                SoftWareId=model.SoftWareId.Value,
                SoftWareNo=model.No,
                Extend=(model.Extend.HasValue)?model.Extend.Value:0
            };
            // SoftWareId was already read with .Value above, so by this point it is known to be
            // non-null and the comparison is a plain id match.
            result.SoftWareInfo = softWareInfos.FirstOrDefault(s => s.Id == model.SoftWareId);
            // Replaces nulls on the shared SoftWareInfo entity with 0 or DateTime.MinValue.
            // Because the object comes from the caller's list, every later reader of that list
            // sees the normalized values too.
            if (result.SoftWareInfo != null)
            {
                result.SoftWareInfo.IsDelete = (result.SoftWareInfo.IsDelete == null) ? 0 : result.SoftWareInfo.IsDelete;
                result.SoftWareInfo.StaffId = (result.SoftWareInfo.StaffId == null) ? 0 : result.SoftWareInfo.StaffId;
                result.SoftWareInfo.OperaTime = (result.SoftWareInfo.OperaTime == null) ? DateTime.MinValue : result.SoftWareInfo.OperaTime;
                result.SoftWareInfo.Extend = (result.SoftWareInfo.Extend == null) ? 0 : result.SoftWareInfo.Extend;
                result.SoftWareInfo.FileSize = (result.SoftWareInfo.FileSize == null) ? 0 : result.SoftWareInfo.FileSize;
            }
            return result;
        }
        /// <summary>
        /// Extend on the result holds the history row's ProductionSoftWareId, or 0 when it is
        /// absent, rather than an Extend column.
        /// </summary>
        Model.ProductionSoftWareInfo ConverToProductionSoftWareInfo(HistoryProductionSoftWare model)
        {
            var result = new Model.ProductionSoftWareInfo
            {
                Id = model.Id,
                InerTypeId=model.InerTypeId.Value,
                SoftWareId=model.SoftWareId.Value,
                SoftWareNo=model.No,
                Extend=(model.ProductionSoftWareId.HasValue)?model.ProductionSoftWareId.Value:0
            };
            // The context lives only for this single lookup and is disposed at the end of the
            // using block. The SoftWareInfo it returns stays attached to the result after
            // disposal.
            using (var entities = new SYLEROCarManagerEntities())
            {
                result.SoftWareInfo = entities.SoftWareInfoes.FirstOrDefault(s => s.Id == model.SoftWareId);
                // Applies the same null-to-default normalization as the current-software overload,
                // this time on the freshly queried entity.
                if (result.SoftWareInfo != null)
                {
                    result.SoftWareInfo.IsDelete = (result.SoftWareInfo.IsDelete == null) ? 0 : result.SoftWareInfo.IsDelete;
                    result.SoftWareInfo.StaffId = (result.SoftWareInfo.StaffId == null) ? 0 : result.SoftWareInfo.StaffId;
                    result.SoftWareInfo.OperaTime = (result.SoftWareInfo.OperaTime == null) ? DateTime.MinValue : result.SoftWareInfo.OperaTime;
                    result.SoftWareInfo.Extend = (result.SoftWareInfo.Extend == null) ? 0 : result.SoftWareInfo.Extend;
                    result.SoftWareInfo.FileSize = (result.SoftWareInfo.FileSize == null) ? 0 : result.SoftWareInfo.FileSize;
                }
            }
            return result;
        }
        /// <summary>
        /// ProductionId and SystemId are read with .Value and must be present. Every other column
        /// falls back: a missing ProductStatus becomes the enum value 0, missing ids and Number
        /// become 0, and missing strings become "".
        /// </summary>
        Model.ProductionSystemInfo ConverToProductionSystemInfo(ProductionSystem model)
        {
            return new Model.ProductionSystemInfo
                {
                    Id = model.Id,
                    ProductionId = model.ProductionId.Value,
                    SystemId = model.SystemId.Value,
                    ProductStatus = (model.ProductStatus.HasValue) ? (Model.Enum.ProductStatusEnum)model.ProductStatus.Value : 0,
                    DefinePersonId = (model.DefinePersonId.HasValue)?model.DefinePersonId.Value:0,
                    DefinePersonName = (model.DefinePersonName == null) ? "" : model.DefinePersonName,
                    FactoryId = (model.FactoryId.HasValue)?model.FactoryId.Value:0,
                    FactoryName =  (model.FactoryName == null) ? "" : model.FactoryName,
                    No =  (model.No == null) ? "" : model.No,
                    SystemName =  (model.SystemName == null) ? "" : model.SystemName,
                    SystemNo =  (model.SystemNo == null) ? "" : model.SystemNo,
                    TypeId = (model.TypeId.HasValue)?model.TypeId.Value:0,
                    TypeName =  (model.TypeName == null) ? "" : model.TypeName,
                    Number = (model.Number.HasValue)?model.Number.Value:0
                };
        }
    }
}
