using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IStaffService
    {
        bool AddStaffInfo(StaffInfo staffInfo);
        bool IsHaveStaff(string no);
        bool DeleteStaffInfo(List<StaffInfo> staffs);
        StaffInfo GetStaffInfoByNo(string no);
        StaffInfo GetStaffInfoById(int id);
        IEnumerable<StaffInfo> GetStaffInfosByPage(int pageIndex, int pageSize, StaffInfo staff, out int totle);
        IEnumerable<StaffInfo> GetStaffInfosByPage(int pageIndex, int pageSize, string key, out int totle);
        bool ModyfyStaffInfo(StaffInfo model);
        IEnumerable<StaffInfo> GetStaffInfoByName(string name);
        IEnumerable<StaffInfo> GetAllStaffInfos();
    }
}
