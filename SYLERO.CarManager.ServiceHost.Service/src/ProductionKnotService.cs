/*
 * Stores production-knot records through the SYLEROCarManagerEntities Entity Framework context,
 * and every public method opens and disposes its own context. Adding a knot or changing its status
 * also rewrites Status and CurentStatus on the parent ProductionInfo in a second save. Reads turn
 * entities into Model.ProductionKnot with ConverToProductionKnot, which takes staff and production
 * names from lists loaded in advance. Writes go through ConverToProductionKnotInfo or copy fields
 * directly. A stored date of 1900-01-01 marks an empty date and is read back as DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Entity;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 生产节点Service
    /// </summary>
    public class ProductionKnotService : IProductionKnotService
    {
        /// <summary>
        /// 增加生产节点
        /// </summary>
        /// <param name="model">生产节点模型</param>
        /// <returns>成功或失败</returns>
        public bool AddProductionKnotInfo(Model.ProductionKnot model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The knot and the production status are saved in two separate SaveChanges
                    // calls, so a failure in the second leaves the knot saved with the old
                    // production status.
                    db.ProductionKnotInfoes.Add(ConverToProductionKnotInfo(model));
                    // SaveChanges returns the number of entries written, so a single Add gives 1
                    // on success. Only then is the parent production looked up and updated.
                    int result = db.SaveChanges();
                    if (result > 0)
                    {
                        // If no production row matches model.ProductionId, the inserted knot stays
                        // and the method still returns true.
                        ProductionInfo productionInfo = db.ProductionInfoes.FirstOrDefault(p => p.Id == model.ProductionId);
                        if (productionInfo != null)
                        {
                            // CurentStatus and Status are always set together to the same value.
                            productionInfo.CurentStatus = productionInfo.Status = (int)ProductionStatus.节点计划已暂存未提交;
                            // The count from this second save is ignored, so the return value
                            // reflects only the knot insert.
                            db.SaveChanges();
                        }
                    }
                    return result > 0;
                }
            }
            catch
            {
                // A bare throw rethrows with the original stack trace, so callers see database
                // exceptions exactly as they were raised. The other methods use the same pattern.
                throw;
            }
        }

        /// <summary>
        /// 改变生产节点状态
        /// </summary>
        /// <param name="model">生产节点模型</param>
        /// <returns>成功或失败</returns>
        public bool ChageKnotStatus(ProductionKnot model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Only model.Id is used to find the row. Status, RebackResson and ProductionId
                    // are then read from the model.
                    ProductionKnotInfo info = db.ProductionKnotInfoes.FirstOrDefault(p => p.Id == model.Id);
                    if (info == null)
                    {
                        return false;
                    }
                    info.Status = model.Status;
                    // ApprovedDate is stamped on every status change, including non-approval
                    // changes.
                    info.ApprovedDate = DateTime.Now;
                    // The model's RebackResson always overwrites the stored one, so passing null
                    // clears an earlier reason.
                    info.RebackResson = model.RebackResson;
                    // ApprovedDate was just given a new timestamp, so the row is normally marked
                    // modified and a successful save returns 1.
                    int result = db.SaveChanges();
                    if (result > 0)
                    {
                        // The parent is found by the ProductionId passed in the model, not by the
                        // ProductionId stored on the knot row.
                        ProductionInfo productionInfo = db.ProductionInfoes.FirstOrDefault(p => p.Id == model.ProductionId);
                        if (productionInfo != null)
                        {
                            // Only 审核通过 sets RealKnotTime. Every other status moves the production
                            // item to 首件节点已暂存未提交.
                            if (info.Status == (int)ApprovedStatus.审核通过)
                            {
                                productionInfo.RealKnotTime = DateTime.Now;
                                productionInfo.CurentStatus = productionInfo.Status = (int)ProductionStatus.首件节点已审核通过;
                            }
                            else
                            {
                                productionInfo.CurentStatus = productionInfo.Status = (int)ProductionStatus.首件节点已暂存未提交;
                            }
                            db.SaveChanges();
                        }
                    }
                    return result > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 删除生产节点
        /// </summary>
        /// <param name="models">生产节点模型集合</param>
        /// <returns>成功或失败</returns>
        public bool DeleteProductionKnotInfo(List<Model.ProductionKnot> models)
        {
            try
            {
                // Matching entities are gathered first so that a single RemoveRange and a single
                // SaveChanges delete them together.
                List<ProductionKnotInfo> infos = new List<ProductionKnotInfo>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Ids that are not found are skipped. If none are found, nothing is removed
                    // and the method returns false.
                    foreach (Model.ProductionKnot item in models)
                    {
                        // Each id is looked up with its own query against the same context.
                        ProductionKnotInfo info = db.ProductionKnotInfoes.FirstOrDefault(p => p.Id == item.Id);
                        if (info != null)
                        {
                            infos.Add(info);
                        }
                    }
                    db.ProductionKnotInfoes.RemoveRange(infos);
                    // An empty models list gives zero deletions and therefore false. One or more
                    // rows removed gives true.
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获取生产节点，按生产组件获取
        /// </summary>
        /// <param name="productionId">生产组件Id</param>
        /// <returns></returns>
        public IEnumerable<Model.ProductionKnot> GetProductionKnotsByProductionId(int productionId)
        {
            try
            {
                List<Model.ProductionKnot> films = new List<Model.ProductionKnot>();
                using (var db = new SYLEROCarManagerEntities())
                {
                    // This query is deferred and runs when the foreach enumerates it, while the
                    // context is still open.
                    var query = db.ProductionKnotInfoes.Where(p => p.ProductionId == productionId);
                    // The whole staff and production tables are loaded into memory here.
                    // ConverToProductionKnot then resolves names by in-memory lookups instead of
                    // one query per knot.
                    List<StaffInfo> staffInfos = db.StaffInfoes.ToList();
                    List<ProductionInfo> productionInfos = db.ProductionInfoes.ToList();
                    foreach (var item in query)
                    {
                        films.Add(ConverToProductionKnot(item, staffInfos, productionInfos));
                    }
                    // The list is fully built before the context is disposed, so callers never
                    // enumerate a live query. A production with no knots gives an empty list.
                    return films;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改生产节点
        /// </summary>
        /// <param name="model">生产节点模型</param>
        /// <returns>成功或失败</returns>
        public bool ModifyProductionKnotInfo(Model.ProductionKnot model)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    ProductionKnotInfo info = db.ProductionKnotInfoes.FirstOrDefault(p => p.Id == model.Id);
                    if (info == null)
                    {
                        return false;
                    }
                    // Every field except Id is overwritten from the model. Changing ProductionId
                    // here moves the knot without touching either production's status, unlike the
                    // add and status-change paths.
                    info.AplicationId = model.AplicationId;
                    info.ApproveId = model.ApproveId;
                    info.KnotResson = model.KnotResson;
                    info.ProductionId = model.ProductionId;
                    info.RebackResson = model.RebackResson;
                    info.Status = model.Status;
                    // A null or MinValue date is stored as 1900-01-01. ConverToProductionKnot maps
                    // that value back to MinValue, so the two stay symmetric.
                    info.CreatDate = model.CreatDate == null || model.CreatDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.CreatDate;
                    // For example, an ApprovedDate of DateTime.MinValue is stored as 1900-01-01
                    // and later read back by ConverToProductionKnot as MinValue again.
                    info.ApprovedDate = model.ApprovedDate == null || model.ApprovedDate == DateTime.MinValue ? new DateTime(1900, 1, 1) : model.ApprovedDate;
                    // ">= 0" makes a successful save with no changed values count as success. Only
                    // a missing row or an exception gives false.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a model built from the entity. A missing applicant, approver or production
        /// leaves the matching name empty, and a null ApproveId becomes 0. A stored 1900-01-01, or
        /// a null date, becomes DateTime.MinValue.
        /// </summary>
        private Model.ProductionKnot ConverToProductionKnot(ProductionKnotInfo model, List<StaffInfo> staffInfos, List<ProductionInfo> productionInfos)
        {
            StaffInfo aplicationStaff = staffInfos.FirstOrDefault(s => s.Id == model.AplicationId);
            StaffInfo appovedStaff = staffInfos.FirstOrDefault(s => s.Id == model.ApproveId);
            ProductionInfo productionInfo = productionInfos.FirstOrDefault(p => p.Id == model.ProductionId);
            return new Model.ProductionKnot()
            {
                AplicationId = model.AplicationId,
                AplicationName = aplicationStaff == null ? "" : aplicationStaff.Name,
                ApproveId = model.ApproveId ?? 0,
                ApproveName = appovedStaff == null ? "" : appovedStaff.Name,
                Id = model.Id,
                KnotResson = model.KnotResson,
                ProductionId = model.ProductionId,
                RebackResson = model.RebackResson,
                Status = model.Status,
                ProductionName = productionInfo == null ? "" : productionInfo.Name,
                ApprovedDate = model.ApprovedDate.HasValue && model.ApprovedDate.Value != new DateTime(1900, 1, 1) ? model.ApprovedDate.Value : DateTime.MinValue,
                CreatDate = model.CreatDate.HasValue && model.CreatDate.Value != new DateTime(1900, 1, 1) ? model.CreatDate.Value : DateTime.MinValue
            };
        }

        /// <summary>
        /// Builds the entity for insertion and ignores the model's dates. CreatDate takes the
        /// current time and ApprovedDate takes 1900-01-01, which reads back as MinValue until
        /// ChageKnotStatus stamps a real date.
        /// </summary>
        private ProductionKnotInfo ConverToProductionKnotInfo(ProductionKnot model)
        {
            return new ProductionKnotInfo()
            {
                AplicationId = model.AplicationId,
                ApproveId = model.ApproveId,
                Id = model.Id,
                KnotResson = model.KnotResson,
                ProductionId = model.ProductionId,
                RebackResson = model.RebackResson,
                Status = model.Status,
                CreatDate = DateTime.Now,
                ApprovedDate = new DateTime(1900, 1, 1)
            };
        }
    }
}
