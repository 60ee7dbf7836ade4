namespace Domain.Core.Common
{
    /// <summary>
    /// 定义可对象服务执行的操作的类型。
    /// </summary>
    internal enum ServiceOperationType
    {
        /// <summary>
        /// 添加一个新的资源
        /// </summary>
        Add,

        /// <summary>
        /// 根据已有的资源进行更新
        /// </summary>
        Update,

        /// <summary>
        /// 打补丁基于一些资源
        /// </summary>
        Patch,

        /// <summary>
        /// 删除某些已存在的资源
        /// </summary>
        Delete
    }
}
