/*
 * Tests DataEngine against a SQL server process that the TdsServer fixture starts once for the
 * whole class through IClassFixture. Each test gets a fresh DataEngineTests instance, so the
 * constructor opens a new connection per test and Dispose closes it, while the database file and
 * its tables last until the fixture is disposed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ZalriLor.Interface.Tests
{
	/// <summary>
	/// Starts the SQL Server stand-in, stubs/tds_server.py, on a free loopback port.
	/// </summary>
	public class TdsServer : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates the empty file; its path goes to the script as the database file
		/// and is deleted in Dispose.
		/// </summary>
		private readonly string _DbFile = Path.GetTempFileName();
		private readonly Process _Process;
		public readonly string ConnectionString;

		public TdsServer()
		{
			// Binding to port 0 lets the OS pick a free loopback port; the listener stops at once
			// so the script can bind that port itself.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			string script = Path.Combine(AppContext.BaseDirectory, "tds_server.py");
			_Process = Process.Start("python3", new[] { script, port.ToString(), _DbFile });
			ConnectionString = "Data Source=127.0.0.1," + port + ";User ID=sa;Password=sa";
			// Polls until the script accepts a connection: attempts 0 to 99 sleep 100 ms on
			// failure, and the exception filter lets the 101st failure propagate, so startup gives
			// up after about 10 seconds.
			for (int i = 0; ; i++)
			{
				try { using (new TcpClient("127.0.0.1", port)) return; }
				catch (SocketException) when (i < 100) { Thread.Sleep(100); }
			}
		}

		public void Dispose()
		{
			_Process.Kill();
			File.Delete(_DbFile);
		}
	}

	public class DataEngineTests : IClassFixture<TdsServer>, IDisposable
	{
		private readonly SqlConnection _Connection;

		public DataEngineTests(TdsServer server)
		{
			_Connection = new SqlConnection(server.ConnectionString);
			_Connection.Open();
		}

		public void Dispose()
		{
			_Connection.Dispose();
		}

		[Fact]
		public void ChangeRowState_MarksEveryRowOfEveryTableAdded()
		{
			DataSet dataSet = new DataSet();
			dataSet.Tables.Add("A").Columns.Add("Id");
			dataSet.Tables.Add("B").Columns.Add("Id");
			dataSet.Tables[0].Rows.Add(1);
			dataSet.Tables[1].Rows.Add(2);
			// AcceptChanges turns the rows from Added to Unchanged, so the asserts show that
			// ChangeRowState set the state, not Rows.Add.
			dataSet.AcceptChanges();

			DataEngine.ChangeRowState(dataSet);

			Assert.Equal(DataRowState.Added, dataSet.Tables[0].Rows[0].RowState);
			Assert.Equal(DataRowState.Added, dataSet.Tables[1].Rows[0].RowState);
		}

		[Fact]
		public void ExecuteCommand_WritesRowsThatReadDataToTableReadsBack()
		{
			// Tables outlive each test in the shared fixture, so every test creates a table under
			// its own name.
			DataEngine.ExecuteCommand(_Connection, "CREATE TABLE Customer (Id INT, Name NVARCHAR(50)); "
				+ "INSERT INTO Customer VALUES (1, '张三'); INSERT INTO Customer VALUES (2, NULL)");

			DataTable table = DataEngine.ReadDataToTable(_Connection, "SELECT Id, Name FROM Customer ORDER BY Id");

			Assert.Equal("Table", table.TableName);
			Assert.Equal(2, table.Rows.Count);
			// Assert.Equal binds T to object here, and a boxed int never equals a boxed long, so
			// 1L pins Id to come back as Int64.
			Assert.Equal(1L, table.Rows[0]["Id"]);
			Assert.Equal("张三", table.Rows[0]["Name"]);
			Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
		}

		[Fact]
		public void ReadDataToDataSet_GivesOneTablePerSelect()
		{
			DataSet dataSet = DataEngine.ReadDataToDataSet(_Connection, "SELECT 1 AS A; SELECT 'x' AS B");

			Assert.Equal("DataSet", dataSet.DataSetName);
			Assert.Equal(2, dataSet.Tables.Count);
			Assert.Equal("x", dataSet.Tables[1].Rows[0]["B"]);
		}

		[Fact]
		public void Commit_KeepsTheRowWrittenInTheTransaction()
		{
			DataEngine.ExecuteCommand(_Connection, "CREATE TABLE Product (Id INT)");

			SqlTransaction tran = DataEngine.Begin(_Connection, true);
			DataEngine.CreateCommand(_Connection, "INSERT INTO Product VALUES (1)", tran, true).ExecuteNonQuery();
			DataEngine.Commit(tran, true);

			Assert.Single(DataEngine.ReadDataToTable(_Connection, "SELECT Id FROM Product").Rows);
		}

		[Fact]
		public void RollBack_AfterAFailedStatement_KeepsNoRow()
		{
			DataEngine.ExecuteCommand(_Connection, "CREATE TABLE SaleBill (Id INT)");

			SqlTransaction tran = DataEngine.Begin(_Connection, true);
			DataEngine.CreateCommand(_Connection, "INSERT INTO SaleBill VALUES (1)", tran, true).ExecuteNonQuery();
			// The other thread's Begin is joined before the failing insert, and the test still
			// expects the parameterless RollBack to undo tran on this thread.
			Thread other = new Thread(() => DataEngine.Begin(new SqlConnection(), false));
			other.Start();
			other.Join();
			Assert.Throws<SqlException>(() =>
				DataEngine.CreateCommand(_Connection, "INSERT INTO SaleBill VALUES (2, 3)", tran, true).ExecuteNonQuery());
			DataEngine.RollBack();

			Assert.Empty(DataEngine.ReadDataToTable(_Connection, "SELECT Id FROM SaleBill").Rows);
		}
	}
}
