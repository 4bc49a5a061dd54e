/*
 * Builds the uniform result object. The Success factories set IsSuccess with optional data and
 * message, and the paged overload also fills PageIndex, PageSize and TotalCount. The Fail
 * factories carry an error code; on success, Code stays 0.
 */
namespace SYLERO.CarManager.ServiceHost.Common
{
    /// <summary>
    /// 接口统一返回结果
    /// </summary>
    public class CustomResult
    {
        public bool IsSuccess { get; set; }
        public int Code { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }

        public static CustomResult Success(object data = null, string message = null)
        {
            return new CustomResult { IsSuccess = true, Data = data, Message = message };
        }

        /// <summary>
        /// 分页结果
        /// </summary>
        public static CustomResult Success(int pageIndex, int pageSize, int totalCount, object data, string message = null)
        {
            return new CustomResult { IsSuccess = true, PageIndex = pageIndex, PageSize = pageSize, TotalCount = totalCount, Data = data, Message = message };
        }

        /// <summary>
        /// Defaults to CustomResultType.QueryFail, 100000003. The ResultCode overload forwards
        /// through int, so ResultCode.Fail produces the same code.
        /// </summary>
        public static CustomResult Fail(int code = (int)CustomResultType.QueryFail, string message = null, object data = null)
        {
            return new CustomResult { IsSuccess = false, Code = code, Message = message, Data = data };
        }

        public static CustomResult Fail(ResultCode code, string message = null)
        {
            return Fail((int)code, message);
        }
    }
}
