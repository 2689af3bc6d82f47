// Stand-in for Syncfusion's SfDataGrid (not served here): the grid, its view, columns, cell
// selection and search, with what the tool's grid helpers call. It draws no rows and no cells,
// so nothing is ever selected.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.Data;

namespace Syncfusion.Data
{
    public interface ISupportInitialize
    {
        /// <summary>Holds back the view's updates until <see cref="EndInit"/>.</summary>
        void BeginInit(bool keepSelection);

        void EndInit();
    }

    /// <summary>The grid's view of its source collection.</summary>
    public sealed class QueryableCollectionView(IEnumerable sourceCollection) : ISupportInitialize
    {
        public IEnumerable SourceCollection { get; } = sourceCollection;

        public void BeginInit(bool keepSelection)
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>Reads a record's property by name.</summary>
    public sealed class PropertyAccessProvider
    {
        public object? GetFormattedValue(object record, string propertyName) =>
            record.GetType().GetProperty(propertyName)?.GetValue(record);
    }
}

namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridSelectionUnit
    {
        Row,
        Cell,
        Any
    }

    public sealed class GridColumn
    {
        public string MappingName { get; set; } = string.Empty;
    }

    public sealed class GridCellInfo(object rowData, bool isDataRowCell)
    {
        public object RowData { get; } = rowData;

        public bool IsDataRowCell { get; } = isDataRowCell;
    }

    public class SfDataGrid : Control
    {
        public ObservableCollection<GridColumn> Columns { get; } = [];

        public QueryableCollectionView? View { get; set; }

        public GridSelectionUnit SelectionUnit { get; set; }

        public List<GridCellInfo> GetSelectedCells() => [];
    }

    public class GridCellSelectionController(SfDataGrid dataGrid)
    {
        protected SfDataGrid DataGrid { get; } = dataGrid;

        protected virtual void ProcessKeyDown(KeyEventArgs args)
        {
        }
    }

    public class SearchHelper
    {
        public SearchHelper(SfDataGrid dataGrid)
        {
        }

        protected PropertyAccessProvider Provider { get; } = new();

        public bool AllowCaseSensitiveSearch { get; set; }

        public string SearchText { get; set; } = string.Empty;

        /// <summary>True when the record's value in the column contains the search text.</summary>
        protected virtual bool MatchSearchText(GridColumn column, object record) =>
            Provider.GetFormattedValue(record, column.MappingName)?.ToString()?.Contains(SearchText,
                AllowCaseSensitiveSearch ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) == true;
    }
}
