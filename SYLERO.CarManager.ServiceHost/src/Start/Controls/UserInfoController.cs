/*
 * Exposes login over GET and always answers with a CustomResult. A wrong login, or any exception
 * after it is logged, becomes a failure with the Error code rather than an HTTP error.
 */
using SYLERO.CarManager.ServiceHost.Common;
using SYLERO.CarManager.ServiceHost.Common.Helpers;
using SYLERO.CarManager.ServiceHost.Entity;
using SYLERO.CarManager.ServiceHost.IService;
using SYLERO.CarManager.ServiceHost.Service;
using System;
using System.Web.Http;

namespace SYLERO.CarManager.ServiceHost.Start.Controls
{
    public class UserInfoController : ApiController
    {
        private IUserInfoService userInfoService = new UserInfoService();

        /// <summary>
        /// 登录，成功后返回令牌与用户信息
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="passWord">密码</param>
        [HttpGet]
        public CustomResult Login(string userName, string passWord)
        {
            try
            {
                UserInfo user = userInfoService.Login(userName, passWord);
                if (user == null)
                {
                    return CustomResult.Fail((int)ENUM_ErrCodeType.Error, "用户名或密码错误");
                }
                // A token is issued only once the user has been found, so a failed login adds
                // nothing to Session.
                return CustomResult.Success(new { Token = Session.Instance.AddToken(user), User = user });
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogLevelEnum.Error, "登录时发生异常", ex);
                return CustomResult.Fail((int)ENUM_ErrCodeType.Error, ex.Message);
            }
        }
    }
}
