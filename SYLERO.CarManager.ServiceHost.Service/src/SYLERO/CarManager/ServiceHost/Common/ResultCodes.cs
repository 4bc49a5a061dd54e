/*
 * Four enums name the same two numbers, so casting between them through int keeps the meaning, as
 * CustomResult does with ResultCode.
 */
namespace SYLERO.CarManager.ServiceHost.Common
{
    /// <summary>
    /// 错误码：100000005 安全验证失败，100000003 操作失败
    /// </summary>
    public enum ENUM_ErrCodeType
    {
        Error = 100000003,
        TokenInvalid = 100000005
    }

    public enum CustomResultType
    {
        QueryFail = 100000003,
        NotSecurityLogin = 100000005
    }

    public enum ResultCode
    {
        Fail = 100000003,
        NotAuth = 100000005
    }

    public enum ResultCodeEnum
    {
        RequestFailed = 100000003,
        RequestUnauthorized = 100000005
    }
}
