/*
 * Reads, pages, creates, modifies and deletes annual-inspection templates and their items, and
 * serves read-only history snapshots of them. Each public method opens its own context. Reads map
 * entities through the ConverTo mappers, passing in fully loaded SystemInfo and StaffInfo lists to
 * fill display names. Modify first saves a history record and history items holding the template's
 * pre-change state, then applies the change, all in one TransactionScope; add wraps the template
 * and its items the same way. Live and history templates map to the same info type, told apart by
 * IsHistory, with YearlySpectionOfTemplateId naming the owning template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Model;

namespace SYLERO.CarManager.ServiceHost.Service
{
    /// <summary>
    /// 年检模板服务：一个生产系统（SystemInfo）的年检项目；修改前的样子存为历史
    /// </summary>
    public class YearlySpectionOfTemplateService : IYearlySpectionOfTemplateService
    {
        /// <summary>
        /// 根据Id获取年检模板（含项目），没有时返回null
        /// </summary>
        public YearlySpectionOfTemplateInfo GetYearlySpectionOfTemplateInfoById(int id)
        {
            // The catch only rethrows, so exceptions reach the caller unchanged.
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // A missing template returns null before any lookup tables are loaded.
                    var template = db.YearlySpectionOfTemplates.FirstOrDefault(t => t.Id == id);
                    if (template == null)
                    {
                        return null;
                    }
                    // The converter does not set YearlySpectionItemInfos, so Add relies on the
                    // info model creating that list itself.
                    var result = ConverToYearlySpectionOfTemplateInfo(template, db.SystemInfoes.ToList(), db.StaffInfoes.ToList());
                    db.YearlySpectionOfTemplateItems.Where(i => i.TemplateId == template.Id).ToList()
                        .ForEach(i => result.YearlySpectionItemInfos.Add(ConverToYearlySpectionItemInfo(i)));
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据历史Id获取历史年检模板（含项目），没有时返回null
        /// </summary>
        public YearlySpectionOfTemplateInfo getHistoyYearlySpectionOfTemplateInfo(int id)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Looks up by the history record's own Id, not by the template Id.
                    var history = db.HistoryYearlySpectionOfTemplates.FirstOrDefault(t => t.Id == id);
                    if (history == null)
                    {
                        return null;
                    }
                    var result = ConverToYearlySpectionOfTemplateInfo(history, db.SystemInfoes.ToList(), db.StaffInfoes.ToList());
                    // Items are linked by HistoryTemplateId. The history overload sets each item's
                    // Id to the original template item's Id and puts the snapshot row's Id in
                    // HistoryId.
                    db.HistoryYearlySpectionOfTemplateItems.Where(i => i.HistoryTemplateId == history.Id).ToList()
                        .ForEach(i => result.YearlySpectionItemInfos.Add(ConverToYearlySpectionItemInfo(i)));
                    return result;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 模板最近一条历史（Id最大），没有历史时返回null
        /// </summary>
        public YearlySpectionOfTemplateInfo GetNearestHistoyYearlySpectionOfTemplateInfo(int yearlySpectionOfTemplateId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The highest history Id among the template's snapshots is taken as the most
                    // recent.
                    var history = db.HistoryYearlySpectionOfTemplates.Where(h => h.YearlySpectionOfTemplateId == yearlySpectionOfTemplateId)
                        .OrderByDescending(h => h.Id).FirstOrDefault();
                    // Calls the public getter, which opens a second context while this one is
                    // still open, so the history row is read again there, together with its items.
                    return history == null ? null : getHistoyYearlySpectionOfTemplateInfo(history.Id);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页模糊查询：systemId、staffId 大于0时筛选，关键字匹配名称
        /// </summary>
        public IEnumerable<YearlySpectionOfTemplateInfo> GetYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, int systemId, int staffId, string key, out int totalSum)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // The always-true Id > 0 filter gives an IQueryable to chain on. systemId or
                    // staffId of 0 or less applies no filter, and the applied filters are ANDed.
                    var query = db.YearlySpectionOfTemplates.Where(t => t.Id > 0);
                    if (systemId > 0)
                    {
                        query = query.Where(t => t.SystemId == systemId);
                    }
                    if (staffId > 0)
                    {
                        query = query.Where(t => t.StaffId == staffId);
                    }
                    if (!string.IsNullOrEmpty(key))
                    {
                        // Contains becomes a SQL substring match on the name.
                        query = query.Where(t => t.Name.Contains(key));
                    }
                    // The total counts the filtered rows before paging.
                    totalSum = query.Count();
                    // Lookup lists are loaded once per call and shared by every row on the page.
                    var systems = db.SystemInfoes.ToList();
                    var staffs = db.StaffInfoes.ToList();
                    // ToList runs the paged query before mapping, because the converter is a C#
                    // method that cannot be translated to SQL. pageIndex is 1-based: pageIndex 2
                    // and pageSize 15 skip 15 rows.
                    return query.OrderByDescending(t => t.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList()
                        .Select(t => ConverToYearlySpectionOfTemplateInfo(t, systems, staffs)).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页精确查询：名称非空、SystemId 和 StaffId 大于0时筛选
        /// </summary>
        public IEnumerable<YearlySpectionOfTemplateInfo> GetYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, YearlySpectionOfTemplateInfo model, out int totalSum)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var query = db.YearlySpectionOfTemplates.Where(t => t.Id > 0);
                    // Unlike the keyword overload, the name must match exactly. model must not be
                    // null, since its properties are read directly.
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        query = query.Where(t => t.Name == model.Name);
                    }
                    if (model.SystemId > 0)
                    {
                        query = query.Where(t => t.SystemId == model.SystemId);
                    }
                    if (model.StaffId > 0)
                    {
                        query = query.Where(t => t.StaffId == model.StaffId);
                    }
                    totalSum = query.Count();
                    var systems = db.SystemInfoes.ToList();
                    var staffs = db.StaffInfoes.ToList();
                    return query.OrderByDescending(t => t.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList()
                        .Select(t => ConverToYearlySpectionOfTemplateInfo(t, systems, staffs)).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页模糊查询一个模板的历史，新的在前
        /// </summary>
        public IEnumerable<YearlySpectionOfTemplateInfo> GetHistoryYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, int yearlySpectionOfTemplateId, string key, out int totalSum)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Always limited to the given template; newest snapshots come first by Id.
                    var query = db.HistoryYearlySpectionOfTemplates.Where(h => h.YearlySpectionOfTemplateId == yearlySpectionOfTemplateId);
                    if (!string.IsNullOrEmpty(key))
                    {
                        query = query.Where(h => h.Name.Contains(key));
                    }
                    totalSum = query.Count();
                    var systems = db.SystemInfoes.ToList();
                    var staffs = db.StaffInfoes.ToList();
                    return query.OrderByDescending(h => h.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList()
                        .Select(h => ConverToYearlySpectionOfTemplateInfo(h, systems, staffs)).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 分页精确查询历史：YearlySpectionOfTemplateId 大于0、名称非空时筛选
        /// </summary>
        public IEnumerable<YearlySpectionOfTemplateInfo> GetHistoryYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, YearlySpectionOfTemplateInfo model, out int totalSum)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // A template Id of 0 or less returns histories of all templates.
                    var query = db.HistoryYearlySpectionOfTemplates.Where(h => h.Id > 0);
                    if (model.YearlySpectionOfTemplateId > 0)
                    {
                        query = query.Where(h => h.YearlySpectionOfTemplateId == model.YearlySpectionOfTemplateId);
                    }
                    if (!string.IsNullOrEmpty(model.Name))
                    {
                        query = query.Where(h => h.Name == model.Name);
                    }
                    totalSum = query.Count();
                    var systems = db.SystemInfoes.ToList();
                    var staffs = db.StaffInfoes.ToList();
                    return query.OrderByDescending(h => h.Id).Skip(pageSize * (pageIndex - 1)).Take(pageSize).ToList()
                        .Select(h => ConverToYearlySpectionOfTemplateInfo(h, systems, staffs)).ToList();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 添加年检模板及其项目，返回新模板Id，失败返回-1
        /// </summary>
        public int AddYearlySpectionOfTemplateInfo(YearlySpectionOfTemplateInfo flowModel)
        {
            try
            {
                // Both SaveChanges calls run inside the scope. If Complete is not reached, through
                // the early return or an exception, disposing the scope rolls back the template
                // insert as well.
                using (var db = new SYLEROCarManagerEntities())
                using (var scope = new TransactionScope())
                {
                    // The converter does not copy CreateDate, so the creation time is always set
                    // here.
                    var template = ConverToYearlySpectionOfTemplate(flowModel);
                    template.CreateDate = DateTime.Now;
                    db.YearlySpectionOfTemplates.Add(template);
                    // The first save generates template.Id, which every item needs as its
                    // TemplateId.
                    if (db.SaveChanges() <= 0)
                    {
                        return -1;
                    }
                    // List ForEach requires a non-null item list; an empty list adds no items, and
                    // incoming item Ids are not used.
                    flowModel.YearlySpectionItemInfos.ForEach(i =>
                    {
                        var item = ConverToYearlySpectionOfTemplateItem(i);
                        item.TemplateId = template.Id;
                        db.YearlySpectionOfTemplateItems.Add(item);
                    });
                    db.SaveChanges();
                    // Commits the template and its items together.
                    scope.Complete();
                    return template.Id;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 修改年检模板：先把修改前的模板和项目存为历史，再改模板，按Id修改或添加项目，删除没有再传来的项目；返回模板Id，模板不存在返回-1
        /// </summary>
        public int ModifyYearlySpectionOfTemplateInfo(YearlySpectionOfTemplateInfo flowModel)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                using (var scope = new TransactionScope())
                {
                    // When the template is missing, -1 is returned before any history is written.
                    var template = db.YearlySpectionOfTemplates.FirstOrDefault(t => t.Id == flowModel.Id);
                    if (template == null)
                    {
                        return -1;
                    }
                    // Items are loaded once and used both for the snapshot and for matching the
                    // incoming items.
                    var items = db.YearlySpectionOfTemplateItems.Where(i => i.TemplateId == template.Id).ToList();
                    #region 历史
                    // The snapshot copies the template's current values, including Status and
                    // CreateDate, before any of them are changed.
                    var history = new HistoryYearlySpectionOfTemplate
                    {
                        YearlySpectionOfTemplateId = template.Id,
                        SystemId = template.SystemId,
                        Name = template.Name,
                        Status = template.Status,
                        StaffId = template.StaffId,
                        CreateDate = template.CreateDate,
                        Remark = template.Remark
                    };
                    db.HistoryYearlySpectionOfTemplates.Add(history);
                    // This save generates history.Id, which each history item needs as
                    // HistoryTemplateId.
                    db.SaveChanges();
                    // One history item per current item; TemplateItemId keeps the link to the live
                    // item.
                    items.ForEach(i => db.HistoryYearlySpectionOfTemplateItems.Add(new HistoryYearlySpectionOfTemplateItem
                    {
                        HistoryTemplateId = history.Id,
                        TemplateItemId = i.Id,
                        Name = i.Name,
                        Content = i.Content,
                        Remark = i.Remark
                    }));
                    #endregion
                    // Status and CreateDate are left as they are; status changes go through
                    // ChangeStatues.
                    template.SystemId = flowModel.SystemId;
                    template.Name = flowModel.Name;
                    template.StaffId = flowModel.StaffId;
                    template.Remark = flowModel.Remark;
                    // Incoming items are matched by Id against this template's items only. With
                    // existing items 5, 6 and 7 and incoming Ids 5 and 0, item 5 is updated, a new
                    // item is added, and 6 and 7 are removed.
                    foreach (var info in flowModel.YearlySpectionItemInfos)
                    {
                        var item = items.FirstOrDefault(i => i.Id == info.Id);
                        if (item == null)
                        {
                            item = ConverToYearlySpectionOfTemplateItem(info);
                            item.TemplateId = template.Id;
                            db.YearlySpectionOfTemplateItems.Add(item);
                        }
                        else
                        {
                            item.Name = info.ItemName;
                            item.Content = info.Content;
                            item.Remark = info.Remark;
                        }
                    }
                    // Removes existing items whose Id is absent from the incoming list. Items
                    // added in the loop are not in items, so they are not touched.
                    items.Where(i => flowModel.YearlySpectionItemInfos.FirstOrDefault(info => info.Id == i.Id) == null).ToList()
                        .ForEach(i => db.YearlySpectionOfTemplateItems.Remove(i));
                    // Saves the template changes, item changes and history items in one call;
                    // Complete then commits them together with the earlier history insert.
                    db.SaveChanges();
                    scope.Complete();
                    return template.Id;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 删除年检模板及其项目（历史保留），模板不存在返回false
        /// </summary>
        public bool DeleteYearlySpectionOfTemplateInfo(YearlySpectionOfTemplateInfo flowModel)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // A missing template returns false without saving.
                    var template = db.YearlySpectionOfTemplates.FirstOrDefault(t => t.Id == flowModel.Id);
                    if (template == null)
                    {
                        return false;
                    }
                    // Items are deleted together with the template; history tables are not
                    // touched, so snapshots remain after the template is gone.
                    db.YearlySpectionOfTemplateItems.RemoveRange(db.YearlySpectionOfTemplateItems.Where(i => i.TemplateId == template.Id));
                    db.YearlySpectionOfTemplates.Remove(template);
                    return db.SaveChanges() > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 该生产系统是否有年检模板
        /// </summary>
        public bool IsHaveYearlySpectionOfTemplateOfProductionSystemId(int systemId)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    // Existence check: true when at least one template uses this system.
                    return db.YearlySpectionOfTemplates.FirstOrDefault(t => t.SystemId == systemId) != null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 改变年检模板状态，模板不存在返回false
        /// </summary>
        public bool ChangeStatues(YearlySpectionOfTemplateInfo flowModel)
        {
            try
            {
                using (var db = new SYLEROCarManagerEntities())
                {
                    var template = db.YearlySpectionOfTemplates.FirstOrDefault(t => t.Id == flowModel.Id);
                    if (template == null)
                    {
                        return false;
                    }
                    // Only Status is changed.
                    template.Status = flowModel.Status;
                    // Any successful save returns true, even when the status was already that
                    // value and nothing was written.
                    return db.SaveChanges() >= 0;
                }
            }
            catch
            {
                throw;
            }
        }

        #region 转换
        /// <summary>
        /// Maps the model to a new entity without Id or CreateDate; AddYearlySpectionOfTemplateInfo
        /// sets the creation time.
        /// </summary>
        private YearlySpectionOfTemplate ConverToYearlySpectionOfTemplate(YearlySpectionOfTemplateInfo model)
        {
            return new YearlySpectionOfTemplate
            {
                SystemId = model.SystemId,
                Name = model.Name,
                Status = model.Status,
                StaffId = model.StaffId,
                Remark = model.Remark
            };
        }

        /// <summary>
        /// Maps ItemName to Name; TemplateId is left for the caller to set.
        /// </summary>
        private YearlySpectionOfTemplateItem ConverToYearlySpectionOfTemplateItem(YearlySpectionItemInfo model)
        {
            return new YearlySpectionOfTemplateItem
            {
                Name = model.ItemName,
                Content = model.Content,
                Remark = model.Remark
            };
        }

        /// <summary>
        /// Id and YearlySpectionOfTemplateId both take the template's Id, so callers read the
        /// owning template the same way for live and history records. An unknown system or staff
        /// gives empty strings, and a null CreateDate becomes DateTime.MinValue.
        /// </summary>
        private YearlySpectionOfTemplateInfo ConverToYearlySpectionOfTemplateInfo(YearlySpectionOfTemplate model, List<SystemInfo> systems, List<StaffInfo> staffs)
        {
            var system = systems.FirstOrDefault(s => s.Id == model.SystemId);
            var staff = staffs.FirstOrDefault(s => s.Id == model.StaffId);
            return new YearlySpectionOfTemplateInfo
            {
                Id = model.Id,
                YearlySpectionOfTemplateId = model.Id,
                SystemId = model.SystemId,
                SystemName = system == null ? "" : system.Name,
                SystemNo = system == null ? "" : system.No,
                Name = model.Name,
                Status = model.Status,
                StaffId = model.StaffId,
                StaffName = staff == null ? "" : staff.Name,
                CreateDate = model.CreateDate ?? DateTime.MinValue,
                Remark = model.Remark,
                IsHistory = false
            };
        }

        /// <summary>
        /// 历史：Id 是历史记录的，YearlySpectionOfTemplateId 是所属模板的
        /// </summary>
        private YearlySpectionOfTemplateInfo ConverToYearlySpectionOfTemplateInfo(HistoryYearlySpectionOfTemplate model, List<SystemInfo> systems, List<StaffInfo> staffs)
        {
            // Uses the same lookups and fallbacks as the live overload.
            var system = systems.FirstOrDefault(s => s.Id == model.SystemId);
            var staff = staffs.FirstOrDefault(s => s.Id == model.StaffId);
            return new YearlySpectionOfTemplateInfo
            {
                Id = model.Id,
                YearlySpectionOfTemplateId = model.YearlySpectionOfTemplateId,
                SystemId = model.SystemId,
                SystemName = system == null ? "" : system.Name,
                SystemNo = system == null ? "" : system.No,
                Name = model.Name,
                Status = model.Status,
                StaffId = model.StaffId,
                StaffName = staff == null ? "" : staff.Name,
                CreateDate = model.CreateDate ?? DateTime.MinValue,
                Remark = model.Remark,
                IsHistory = true
            };
        }

        /// <summary>
        /// GroupId carries the owning template's Id.
        /// </summary>
        private YearlySpectionItemInfo ConverToYearlySpectionItemInfo(YearlySpectionOfTemplateItem model)
        {
            return new YearlySpectionItemInfo
            {
                Id = model.Id,
                GroupId = model.TemplateId,
                ItemName = model.Name,
                Content = model.Content,
                Remark = model.Remark
            };
        }

        /// <summary>
        /// 历史项目：Id 是原项目的，HistoryId 是历史记录的
        /// </summary>
        private YearlySpectionItemInfo ConverToYearlySpectionItemInfo(HistoryYearlySpectionOfTemplateItem model)
        {
            // GroupId holds the history record's Id rather than a template Id.
            return new YearlySpectionItemInfo
            {
                Id = model.TemplateItemId,
                GroupId = model.HistoryTemplateId,
                ItemName = model.Name,
                Content = model.Content,
                Remark = model.Remark,
                HistoryId = model.Id
            };
        }
        #endregion
    }
}
