/*
 * Wraps ADO.NET calls: fills a DataTable or DataSet from query text, runs non-query commands,
 * builds commands optionally bound to a transaction, and marks every row of a DataSet as Added.
 * Transaction state sits in AsyncLocal fields, so each async flow keeps its own connection, flag
 * and transaction. Begin stores them, Commit overwrites them from its arguments, and RollBack only
 * reads them, so it depends on an earlier Begin or Commit in the same flow.
 */
using System.Data.SqlClient;
using System.Data;
using System.Threading;

namespace ZalriLor.Interface
{
	///<summary>
	/// DataEngine 
	///</summary>	
	public class DataEngine
	{
		private static AsyncLocal<SqlTransaction>	_Transaction	= new AsyncLocal<SqlTransaction>();
		private static AsyncLocal<bool>				_UseTrans		= new AsyncLocal<bool>();

		private static AsyncLocal<SqlConnection>	_Connection		= new AsyncLocal<SqlConnection>();

        /// <summary>
        /// 读取数据库并返回数据表
        /// </summary>
        public static DataTable ReadDataToTable(SqlConnection conn, string command)
        {
            SqlCommand sqlCmd = new SqlCommand(command, conn);
            SqlDataAdapter sqlAdp = new SqlDataAdapter(sqlCmd);
            DataTable dataTable = new DataTable("Table");
            // Fill opens a closed connection itself and closes it again afterwards.
            sqlAdp.Fill(dataTable);
            return dataTable;
        }

        /// <summary>
        /// 读取数据库并返回数据集
        /// </summary>
        public static DataSet ReadDataToDataSet(SqlConnection conn, string command)
        {
            SqlCommand sqlCmd = new SqlCommand(command, conn);
            SqlDataAdapter sqlAdp = new SqlDataAdapter(sqlCmd);
            DataSet dataSet = new DataSet("DataSet");
            sqlAdp.Fill(dataSet);

            return dataSet;
        }

		///<summary> 
		/// ExecuteCommand()              
		///<summary>
        public static void ExecuteCommand(SqlConnection conn, string command)
        {
            SqlCommand sqlCmd = new SqlCommand(command, conn);
            // Unlike Fill, this needs the connection already open.
            sqlCmd.ExecuteNonQuery();
        }

		///<summary> 
		/// CreateCommand()              
		///<summary>
		public static SqlCommand CreateCommand(SqlConnection conn, string strCmdText, SqlTransaction tran, bool UseTransaction)
		{

			// An unbound command run on a connection with a pending transaction throws, so pass
			// the flag used in Begin.
			if(UseTransaction)
				return new SqlCommand(strCmdText,conn,tran);
			else
				return new SqlCommand(strCmdText,conn);
		}

		///<summary> 
		///Begin Transaction//
		///<summary>
		public static SqlTransaction Begin(SqlConnection conn, bool UseTransaction)
		{
			_Connection.Value=conn;

			_UseTrans.Value=UseTransaction;

			if(_UseTrans.Value)
			{  
				_Transaction.Value = _Connection.Value.BeginTransaction();
			}		

			// With the flag false, this returns whatever transaction this flow stored earlier, or
			// null if none.
			return _Transaction.Value;

		}

		///<summary> 
        ///Commit Transaction
		///<summary>
		public static void Commit(SqlTransaction Transaction, bool UseTransaction)
		{   
            _Transaction.Value = Transaction;
            _UseTrans.Value = UseTransaction;

			if(_UseTrans.Value)
			{  
				_Transaction.Value.Commit();
			}		
		}

		///<summary>  
		///Rollback Transaction
		///<summary>
		public static void RollBack()
		{
			// A false flag makes this a no-op.
			if(_UseTrans.Value) _Transaction.Value.Rollback();
		}

        /// <summary>
        /// 数据集数据状态修改为新增状态
        /// </summary>
        /// <param name="dataSet">数据集</param>
        public static void ChangeRowState(DataSet dataSet)
        {
            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                for (int j = 0; j < dataSet.Tables[i].Rows.Count; j++)
                {
                    // SetAdded throws unless the row is Unchanged; Added rows are inserted by a
                    // later adapter Update.
                    dataSet.Tables[i].Rows[j].SetAdded();   //Added
                }
            }
        }
	}
}
