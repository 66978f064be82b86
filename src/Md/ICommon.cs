using System;
using System.Data;

namespace ZalriLor.Interface
{
    /// <summary>
    /// Exchanges DataSets identified by a Guid: SendData and SendDataProduct pass one with its
    /// update type and state, GetData returns one, and Initialize takes one for an update type.
    /// </summary>
    public interface ICommon
    {
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="ObjID">唯一标识</param>
        /// <param name="type">更新类型</param>
        /// <param name="status">更新状态</param>
        /// <param name="dataSet">数据集</param>
        /// <returns>bool</returns>
        bool SendData(Guid ObjID, UpdateType type, UpdateState status, DataSet dataSet);

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="ObjID">唯一标识</param>
        /// <param name="type">更新类型</param>
        /// <param name="status">更新状态</param>
        /// <param name="dataSetProduct">服装数据集</param>
        /// <returns>bool</returns>
        bool SendDataProduct(Guid ObjID, UpdateType type, UpdateState status, DataSet dataSetProduct);

        /// <summary>
        /// 获取数据对象
        /// </summary>
        /// <param name="IndentBillOnNetID">网批单编号</param>
        /// <returns>DataSet</returns>
        DataSet GetData(Guid IndentBillOnNetID);

        /// <summary>
        /// 获取下载数据
        /// </summary>
        /// <returns>bool</returns>
        bool Initialize(UpdateType type, DataSet dataSet);
	}
}
