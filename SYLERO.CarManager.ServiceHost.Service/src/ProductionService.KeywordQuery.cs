/*
 * Returns one page of a staff member's projects matching a key, with status-1 and rejected
 * projects first and the rest of each page filled from the other projects. One filtered,
 * team-joined query is counted for the total, then split into two ordered groups that are paged
 * separately so pages join without gaps or overlap. Related tables are loaded whole once and
 * passed to ConverToProduction for each row.
 */
using System.Collections.Generic;
using System.Linq;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Common;
using System;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.Service
{
    public partial class ProductionService : IProductionService
    {
       /// <summary>
       /// 根据项目状态获取相应状态项目
       /// </summary>
        public IEnumerable<Production> GetProductionsByPage(int pageIndex, int pageSize,string key,ProjectStatusEnum status
            , int staffId,out int totle)
        {
            try
            {
               
                var prdList = new List<Production>();

                // The queries are deferred, so the context must stay open until both loops have
                // enumerated them.
                using (var manage = new SYLEROCarManagerEntities())
                {
                    //过滤掉已经删除的
                    var query = manage.ProductionInfoes.Where(p => (p.Status >= (int)status || p.ApplicatId == staffId) && p.IsDelete!=1);

                    // Pairs each project id with every member of its team, so a project with no
                    // team or no members never reaches the result.
                    var prdandStaff = from t in manage.ProjectTeams
                                      join n in manage.TeamMenbers on t.Id equals n.ProjectTeamId
                                      select new { t.ProductionId, n.StaffId };

                    // In the all-projects view with a real staff id, only projects whose team
                    // includes that staff member remain.
                    if (status == ProjectStatusEnum.Allprojects && staffId > 0)
                    {
                        prdandStaff = prdandStaff.Where(n => n.StaffId == staffId);
                    }

                    // Distinct stops a project with several team members from appearing once per
                    // member after the join.
                    var currentteam = prdandStaff.Select(t => t.ProductionId).Distinct();
                   
                   
                    var  queryp1=from p in query
                                join t in currentteam on p.Id equals t
                                select new { p };

                   

                    //权限判读
                    if (status == ProjectStatusEnum.Allprojects && staffId > 0)
                    {
                        // Projects with status 0 or rejected are kept only for their applicant,
                        // while any other status above zero is kept for every team member.
                        queryp1 = queryp1.Where(p => (p.p.Status == 0 || p.p.Status == (int)ProjectStatusEnum.rejected) && p.p.ApplicatId == staffId
                            || (p.p.Status > 0 && p.p.Status != (int)ProjectStatusEnum.rejected));
                    }

                    if (!string.IsNullOrEmpty(key))
                    {
                        queryp1 = queryp1.Where(p => p.p.Name.Contains(key) || p.p.No.Contains(key));

                    }
                    

                 
                    // The total counts every match in both groups before paging, so callers can
                    // work out the page count.
                    totle = queryp1.Count();
                    
                    // Status-1 and rejected projects form the first group, which comes ahead of
                    // all others.
                    var prdList1 = queryp1.Where(p => p.p.Status == 1 || p.p.Status == (int)ProjectStatusEnum.rejected)
                        .OrderBy(p => p.p.Status)
                        .ThenByDescending(p => p.p.ApplicatDate);

                    //分页
                    var querypp = prdList1.Skip(pageSize * (pageIndex - 1)).Take(pageSize);

                    // Whole tables are read into memory once so ConverToProduction can look up
                    // related rows without a query per project.
                    var staffs = manage.StaffInfoes.ToList();

                    var customer = manage.CustomerInfoes.ToList();

                    var prjmong = manage.ProjectManagements.ToList();

                    var docmentinfo = manage.DocmentInfoes.ToList();

                    var documnet2 = manage.ProductionDocments.ToList();

                    var history = manage.HistoryProductions.ToList();

                    foreach (var p in querypp)
                    {

                        prdList.Add(ConverToProduction(p.p, staffs, customer, prjmong, docmentinfo, documnet2, history));
                    }

                    // Slots left on this page after the first group, for example pageSize 10 with
                    // 3 first-group rows leaves 7.
                    var remindler = pageSize-  prdList.Count();//补取剩余的项目

                    var totalpageremednder = prdList1.Count() % pageSize;

                    // Skip offset into the other projects; none while this page still holds
                    // status-1 or rejected projects.
                    var reminds = 0; 


                    if (prdList.Count <= 0)
                    {
                        // A page with no status-1 or rejected projects comes after all of them.
                        // Example: pageSize 10, 23 such projects, page 4 gives 10*3 -
                        // 23 = 7 skipped.
                        reminds = pageSize * (pageIndex - 1) - prdList1.Count();
                    }


                   
                    //补取项目
                    var query2 = from p in queryp1
                                 where !(p.p.Status == 1 || p.p.Status == (int)ProjectStatusEnum.rejected)
                                 orderby p.p.Status, p.p.ApplicatDate descending
                                 select p;

                    // With pageSize 10 and 23 first-group projects, page 3 holds 3 of them, so
                    // reminds stays 0 and the first 7 others fill it; page 4 then starts at the
                    // eighth.
                    var remindquery = query2.Skip(reminds).Take(remindler);

                    foreach (var p in remindquery)
                    {
                        prdList.Add(ConverToProduction(p.p, staffs, customer, prjmong, docmentinfo, documnet2, history));
                    }





                    // Holds at most pageSize projects, first-group ones before the others.
                    return prdList;
                }

            }
            catch
            {
                throw;
            }


        }
    }
}
