/*
 * Keeps a failure with the local list apart from any other error in the result of an update check.
 */
namespace net.draleto.HUpdate
{
    /// <summary>
    /// 检测更新结果
    /// </summary>
    public enum CheckUpdateStatus
    {
        NoUpdate = 0,
        HasUpdate = 1,
        LocalListError = 2,
        Error = 3
    }
}
