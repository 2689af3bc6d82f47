using System.Collections.Generic;

namespace Fifa_Tool.Controls.DataSetGrid
{
    /// <summary>
    /// A table of rows, each holding one value per column.
    /// </summary>
    public sealed class DataSet
    {
        public List<object[]> Rows { get; } = [];

        public int RowCount { get; set; }
    }

    /// <summary>
    /// The values of one row of a data set.
    /// </summary>
    public sealed class DataSetRowColumns(DataSet dataSet, int row)
    {
        public int Row { get; private set; } = row;

        public void DeleteRow() => dataSet.Rows.RemoveAt(Row);

        public void AdjustRowIndex(int row) => Row = row;
    }

    /// <summary>
    /// One row of a data set as the grid shows it.
    /// </summary>
    public sealed class DataSetRowViewModel(DataSet dataSet, int row)
    {
        public DataSet DataSet { get; } = dataSet;

        public DataSetRowColumns Columns { get; } = new(dataSet, row);
    }
}
