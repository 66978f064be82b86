using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace ZalriLor.Interface.Tests
{
    /// <summary>
    /// DataEngine's database jobs against the stand-in; one class, as DataEngine keeps its transaction in static fields.
    /// </summary>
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
        public void ExecuteCommand_WritesRowsThatReadDataToTableReadsBack()
        {
            DataEngine.ExecuteCommand(_Connection, "CREATE TABLE Customer (Id INT, Name NVARCHAR(50)); "
                + "INSERT INTO Customer VALUES (1, '张三'); INSERT INTO Customer VALUES (2, NULL)");

            DataTable table = DataEngine.ReadDataToTable(_Connection, "SELECT Id, Name FROM Customer ORDER BY Id");

            Assert.Equal("Table", table.TableName);
            Assert.Equal(2, table.Rows.Count);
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

            Assert.Equal(1, DataEngine.ReadDataToTable(_Connection, "SELECT Id FROM Product").Rows.Count);
        }

        [Fact]
        public void RollBack_AfterAFailedStatement_KeepsNoRow()
        {
            DataEngine.ExecuteCommand(_Connection, "CREATE TABLE SaleBill (Id INT)");

            SqlTransaction tran = DataEngine.Begin(_Connection, true);
            DataEngine.CreateCommand(_Connection, "INSERT INTO SaleBill VALUES (1)", tran, true).ExecuteNonQuery();
            Assert.Throws<SqlException>(() =>
                DataEngine.CreateCommand(_Connection, "INSERT INTO SaleBill VALUES (2, 3)", tran, true).ExecuteNonQuery());
            DataEngine.RollBack();

            Assert.Equal(0, DataEngine.ReadDataToTable(_Connection, "SELECT Id FROM SaleBill").Rows.Count);
        }
    }
}
