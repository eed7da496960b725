namespace quaravel.IntegratedMarketing.Core.Service
{
    /// <summary>
    /// 开始运行子系统状态枚举
    /// <pr>Create Date: 2013-5-30 </pr>
    /// <pr>Modify Date: 2013-5-30 </pr> 
    /// </summary>
    public enum StartSubStatusEnum
    {
        /// <summary>
        /// No explicit values: OK is 0 and the rest follow declaration order, so reordering changes
        /// their numbers.
        /// </summary>
        OK,
        FileCannotFind,
        StartTimeOut,
        RepeatRun,
        Error
    }

}
