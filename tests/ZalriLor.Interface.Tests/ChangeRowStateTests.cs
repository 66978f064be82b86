using System.Data;
using Xunit;

namespace ZalriLor.Interface.Tests
{
    public class ChangeRowStateTests
    {
        [Fact]
        public void ChangeRowState_MarksEveryRowOfEveryTableAdded()
        {
            DataSet dataSet = new DataSet();
            foreach (string name in new[] { "A", "B" })
            {
                DataTable table = dataSet.Tables.Add(name);
                table.Columns.Add("Id", typeof(int));
                table.Rows.Add(1);
                table.Rows.Add(2);
            }
            dataSet.AcceptChanges();

            DataEngine.ChangeRowState(dataSet);

            foreach (DataTable table in dataSet.Tables)
                foreach (DataRow row in table.Rows)
                    Assert.Equal(DataRowState.Added, row.RowState);
        }
    }
}
