/*
 * Returns one page of production systems that have a production task charged to the given staff
 * member, each row carrying its system, production and project details. The rows come from one
 * composed database query that joins production systems to system info, production and project,
 * restricts them to the staff member's task systems, and can narrow them by keyword. The total is
 * counted before paging. Each paged row is then converted to a full production using lookup lists
 * loaded up front from the same context.
 */
namespace SYLERO.CarManager.ServiceHost.Service
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Transactions;
	using SYLERO.CarManager.ServiceHost.Common;
	using SYLERO.CarManager.ServiceHost.IService;
	using SYLERO.CarManager.ServiceHost.Model;
	using SYLERO.CarManager.ServiceHost.Model.Enum;

	public partial class ProductionService : IProductionService
	{
		public IEnumerable<ProductionBuffer> GetProductionDevicesOfProductor(int pageIndex, int pageSize, int staffId, string keyword, int type, out int totle)
		{
			// Assigned first so the out parameter has a value even when the query throws.
			totle = 0;
			try
			{
				using (var db = new Entity.SYLEROCarManagerEntities())
				{
					List<ProductionBuffer> productionList = new List<ProductionBuffer>();
					// Distinct stops a system with several tasks for the same charger from
					// producing duplicate rows in the join below.
					var taskSystemIds = db.ProductionTasks.Where(t => t.ChargerId == staffId).Select(t => t.ProductionSystemId).Distinct();

					var productionSystemQuery = db.ProductionSystems.Join(db.SystemInfoes, ps => ps.SystemId, s => s.Id,
																		  (ps, s) => new { SystemName = s.Name, SystemNo = s.No, ProductionSystemId = ps.Id, ProductionId = ps.ProductionId });

					var query = productionSystemQuery.Join(db.ProductionInfoes, s => s.ProductionId, p => p.Id, (s, p) => new { s.SystemName, s.SystemNo, s.ProductionSystemId, p.ProjectId, p.IsDelete, ProductionName = p.Name, ProductionNo = p.No, productionId = p.Id, Production = p, p.Status });

					var query1 = query.Join(db.ProjectManagements, ps => ps.ProjectId, pro => pro.Id, (ps, pro) => new { ps.SystemName, ps.SystemNo, ps.productionId, ps.ProductionSystemId, ps.ProjectId, ps.ProductionName, ps.ProductionNo, pro.ProjectName, pro.ProjectNo, ps.Production, ps.Status, ps.IsDelete })
									  .Join(taskSystemIds, p => p.ProductionSystemId, t => t, (p, t) => new { p.SystemName, p.SystemNo, p.productionId, p.ProductionSystemId, p.ProjectId, p.ProductionName, p.ProductionNo, p.ProjectName, p.ProjectNo, p.Production, p.Status, p.IsDelete })
									  .Where(p => p.IsDelete != 1 && p.Status > 2);

					// Whole tables are read into memory once so converting each page row needs no
					// further database queries.
					var userList = db.StaffInfoes.ToList();
					var customerList = db.CustomerInfoes.ToList();
					var projectList = db.ProjectManagements.ToList();
					var docmentList = db.DocmentInfoes.ToList();
					var producttDocList = db.ProductionDocments.ToList();
					var hisproducList = db.HistoryProductions.ToList();

					if (!string.IsNullOrEmpty(keyword))
					{
						// Matches the keyword as a substring of any of six name or number fields.
						query1 = query1.Where(s => s.ProductionName.Contains(keyword) || s.SystemName.Contains(keyword) || s.ProductionNo.Contains(keyword) || s.SystemNo.Contains(keyword) || s.ProjectName.Contains(keyword) || s.ProjectNo.Contains(keyword));
					}

					// Counted after the keyword filter but before paging, so it is the total over
					// all pages.
					totle = query1.Count();
					// Skip and Take need a stable order in LINQ to Entities; rows that share a
					// production are ordered by ProductionSystemId so they keep a fixed order
					// between pages.
					query1 = query1.OrderByDescending(s => s.productionId).ThenByDescending(s => s.ProductionSystemId).Skip((pageIndex - 1) * pageSize).Take(pageSize);

					// The paged query runs against the database here, when it is first enumerated.
					foreach (var item in query1)
					{
						Production production = ConverToProduction(item.Production, userList, customerList, projectList, docmentList, producttDocList, hisproducList);
						// A production without a project gets ProjectID 0.
						productionList.Add(new ProductionBuffer
						{
							ProjectID = item.ProjectId ?? 0,
							ProjectName = item.ProjectName,
							ProductID = item.productionId,
							ProductNo = item.ProductionNo,
							ProductName = item.ProductionName,
							SystemID = item.ProductionSystemId,
							SystemName = item.SystemName,
							Production = production,
							SystemNo = item.SystemNo,
							Status = (ProjectStatusEnum)(item.Status ?? -1)
						});
					}
					return productionList;
				}
			}
			catch (Exception exp)
			{
				// The exception is written to the console and rethrown unchanged, so callers still
				// receive it.
				Console.WriteLine(exp);
				throw;
			}
		}
	}
}
