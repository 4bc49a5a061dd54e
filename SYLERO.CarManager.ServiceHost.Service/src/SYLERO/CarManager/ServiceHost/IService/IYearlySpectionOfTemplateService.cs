/*
 * Defines the service contract for YearlySpectionOfTemplateInfo records. It covers single lookups
 * by id, lookups of current and history records, and paged listings that hand back a total through
 * an out parameter. It also covers add, modify, delete and status-change operations. Each paged
 * listing comes in two overloads: one takes separate filter values and one takes a model whose
 * fields serve as the filter.
 */
using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IYearlySpectionOfTemplateService
    {
        YearlySpectionOfTemplateInfo GetYearlySpectionOfTemplateInfoById(int id);
        YearlySpectionOfTemplateInfo getHistoyYearlySpectionOfTemplateInfo(int id);
        /// <summary>
        /// Unlike the two lookups above, this one is keyed by a template id rather than a record
        /// id, and it yields one history record.
        /// </summary>
        YearlySpectionOfTemplateInfo GetNearestHistoyYearlySpectionOfTemplateInfo(int yearlySpectionOfTemplateId);
        /// <summary>
        /// Each paged overload returns one page chosen by pageIndex and pageSize, and hands back a
        /// separate total through its out parameter.
        /// </summary>
        IEnumerable<YearlySpectionOfTemplateInfo> GetYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, int systemId, int staffId, string key, out int totalSum);
        IEnumerable<YearlySpectionOfTemplateInfo> GetYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, YearlySpectionOfTemplateInfo model, out int totalSum);
        IEnumerable<YearlySpectionOfTemplateInfo> GetHistoryYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, int yearlySpectionOfTemplateId, string key, out int totalSum);
        IEnumerable<YearlySpectionOfTemplateInfo> GetHistoryYearlySpectionOfTemplateInfosByPage(int pageIndex, int pageSize, YearlySpectionOfTemplateInfo model, out int totalSum);
        int ModifyYearlySpectionOfTemplateInfo(YearlySpectionOfTemplateInfo flowModel);
        int AddYearlySpectionOfTemplateInfo(YearlySpectionOfTemplateInfo flowModel);
        bool DeleteYearlySpectionOfTemplateInfo(YearlySpectionOfTemplateInfo flowModel);
        bool IsHaveYearlySpectionOfTemplateOfProductionSystemId(int systemId);
        bool ChangeStatues(YearlySpectionOfTemplateInfo flowModel);
    }
}
