namespace SYLERO.CarManager.ServiceHost.Common.Nullable
{
    /// <summary>
    /// 维修权限（用户 RepairRight 中的编号）
    /// </summary>
    public enum RepairRightEnum
    {
        容器中心,
        表检组,
        质量组
    }
}
