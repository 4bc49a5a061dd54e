using System;
using System.Collections.Generic;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.Model;
using SYLERO.CarManager.ServiceHost.Model.Enum;

namespace SYLERO.CarManager.ServiceHost.IService
{
    public interface IUserInfoService
    {
        SYLERO.CarManager.ServiceHost.Entity.UserInfo Login(string userName, string passWord);
        IEnumerable<SYLERO.CarManager.ServiceHost.Entity.UserInfo> GetUsersByPage(int pageIndex, int pageSize, string key, out int totle);
        IEnumerable<SYLERO.CarManager.ServiceHost.Entity.UserInfo> GetUsersByPage(int pageIndex, int pageSize, SYLERO.CarManager.ServiceHost.Entity.UserInfo user, out int totle);
        UserInfo GetUserInfoById(int id);
        bool AddUserInfo(UserInfo user);
        bool ModyfyUserInfo(SYLERO.CarManager.ServiceHost.Entity.UserInfo user);
        bool ChangePassword(SYLERO.CarManager.ServiceHost.Entity.UserInfo user);
        int IsHaveUser(UserInfo user);
        bool DeleteUserInfo(List<UserInfo> users);
        bool IsProductCharger(int staffId);
        bool IsProjectCharger(int staffId);
        bool SetStaffId();
    }
}
