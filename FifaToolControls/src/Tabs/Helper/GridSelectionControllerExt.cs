using Fifa_Tool.Controls.DataSetGrid;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Fifa_Tool.Controls.Tabs.Helper
{
    public sealed class GridSelectionControllerExt : GridCellSelectionController
    {
        public GridSelectionControllerExt(SfDataGrid datagrid)
            : base(datagrid)
        {

        }

        /// <summary>
        /// Returns true only when whole rows were deleted. On false the key falls through to the
        /// default grid handling.
        /// </summary>
        bool HandleDeleteKey()
        {
            var selectedCells = DataGrid.GetSelectedCells();

            // All selected cells must be data-row cells.
            if (!selectedCells.All(c => c.IsDataRowCell))
                return false;

            // Group the selected cells by their associated data row.
            var rowGroups = selectedCells.GroupBy(c => c.RowData).ToArray();

            // All selected cells in a row must be selected, and delete is not allowed if only partial cells of the row are selected.
            if (rowGroups.Any(g => g.Count() != DataGrid.Columns.Count))
                return false;

            // The grid's source must be an ObservableCollection of DataSetRowViewModel, or this
            // cast throws.
            var sourceCollection = (ObservableCollection<DataSetRowViewModel>)DataGrid.View.SourceCollection;

            ((Syncfusion.Data.ISupportInitialize)DataGrid.View)?.BeginInit(true);

            // Each group holds every selected cell of one row, so each pass removes exactly one
            // row.
            foreach (var rowGroup in rowGroups)
            {
                // Remove the rows and adjust the DataSetRowViewModel row indices.
                DataSetRowViewModel rowData = (DataSetRowViewModel)rowGroup.Key;

                rowData.Columns.DeleteRow();

                sourceCollection.Remove(rowData);

                // Rows after the removed one have moved up by one, so their stored index drops by
                // one. For example, removing row 2 of 5 renumbers old rows 3 and 4 to 2 and 3.
                for (int rowIndex = rowData.Columns.Row; rowIndex < sourceCollection.Count; rowIndex++)
                    sourceCollection[rowIndex].Columns.AdjustRowIndex(sourceCollection[rowIndex].Columns.Row - 1);

                // Update the Dataset Row Count.
                rowData.DataSet.RowCount -= 1;
            }

            ((Syncfusion.Data.ISupportInitialize)DataGrid.View)?.EndInit();

            return true;
        }


        protected override void ProcessKeyDown(KeyEventArgs args)
        {
            bool handled = false;
            // Row deletion is only attempted in cell or mixed selection modes.
            if (args.Key == Key.Delete && DataGrid.SelectionUnit is GridSelectionUnit.Cell or GridSelectionUnit.Any)
            {
                handled = HandleDeleteKey();
            }
            // The key is marked handled only when rows were actually deleted, so the grid does not
            // act on it as well.
            if (handled)
            {
                args.Handled = true;
            }
            else
            {
                base.ProcessKeyDown(args);
            }
        }
    }
}
