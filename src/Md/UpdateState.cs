namespace ZalriLor.Interface
{
	/// <summary>
    /// 更新状态
	/// </summary>
	public enum UpdateState
	{
		/// <summary>
        /// 新增
		/// </summary>
		NEW=0,
		
		/// <summary>
        /// 修改
		/// </summary>
		MODIFY=1,

		/// <summary>
        /// 删除
		/// </summary>
        DELETE = 2,

        /// <summary>
        /// 审核
        /// </summary>
        AUDIT = 3,

        /// <summary>
        /// 撤销审核
        /// </summary>
        REFUSE = 4,

        /// <summary>
        /// 反审核
        /// </summary>
        UNAUDIT = 5,
	}
}
