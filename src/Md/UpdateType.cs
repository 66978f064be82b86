namespace ZalriLor.Interface
{
	/// <summary>
    /// 系统供给总公司数据更新类型
	/// </summary>
	public enum UpdateType
	{
		/// <summary>
        /// 无
		/// </summary>      
		NULL                = 0,
		/// <summary>
        /// 客户
		/// </summary>
		CUSTOMER            = 1,

		/// <summary>
        /// 产品
		/// </summary>
        PRODUCT             = 2,

        /// <summary>
        /// 网批单
        /// </summary>
        INDENTBILLONNET     = 3,

        /// <summary>
        /// 销售单
        /// </summary>
        SALEBILL            = 4 ,

        /// <summary>
        /// 销售退货单
        /// </summary>
        SALERTNBILL          = 5,

        /// <summary>
        /// 销售出库单
        /// </summary>
        SALEOUTBILL         = 6,

        /// <summary>
        /// 快递单
        /// </summary>
        EXPRESSDELIVERY     = 7,

        /// <summary>
        /// 产品库存
        /// </summary>
        PRODUCTSTOCK        = 8,

        /// <summary>
        /// 单据类型
        /// </summary>
        BILLTYPE            = 9
	}
}
