// Runs each DataEngine job once; the first argument is the connection string.
using System;
using System.Data;
using System.Data.SqlClient;
using ZalriLor.Interface;

using SqlConnection conn = new SqlConnection(args[0]);
conn.Open();
// Dropping the table first lets the example run again against the same database.
DataEngine.ExecuteCommand(conn, "DROP TABLE IF EXISTS Customer; CREATE TABLE Customer (Id INT, Name NVARCHAR(50))");

SqlTransaction tran = DataEngine.Begin(conn, true);
DataEngine.CreateCommand(conn, "INSERT INTO Customer VALUES (1, 'Ann')", tran, true).ExecuteNonQuery();
DataEngine.CreateCommand(conn, "INSERT INTO Customer VALUES (2, 'Bob')", tran, true).ExecuteNonQuery();
DataEngine.Commit(tran, true);

tran = DataEngine.Begin(conn, true);
DataEngine.CreateCommand(conn, "INSERT INTO Customer VALUES (3, 'Cid')", tran, true).ExecuteNonQuery();
// RollBack is passed no transaction; the example expects it to undo the Cid insert, so only Ann
// and Bob print below.
DataEngine.RollBack();

foreach (DataRow row in DataEngine.ReadDataToTable(conn, "SELECT Id, Name FROM Customer").Rows)
	Console.WriteLine(row["Id"] + " " + row["Name"]);

// Each SELECT in the batch becomes its own table in the returned DataSet.
DataSet dataSet = DataEngine.ReadDataToDataSet(conn, "SELECT Id FROM Customer; SELECT Name FROM Customer");
// Every row of both tables becomes Added, so each printed line shows Added as its state.
DataEngine.ChangeRowState(dataSet);
foreach (DataTable table in dataSet.Tables)
	foreach (DataRow row in table.Rows)
		Console.WriteLine(table.TableName + ": " + row[0] + " " + row.RowState);
