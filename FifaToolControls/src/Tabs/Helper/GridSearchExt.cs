/*
 * Changes grid search so that a cell matches only when its whole formatted text equals the search
 * text, not when it merely contains it.
 */
using Syncfusion.UI.Xaml.Grid;
using System;

namespace Fifa_Tool.Controls.Tabs.Helper
{
    public sealed class GridSearchExt : SearchHelper
    {
        public GridSearchExt(SfDataGrid datagrid)
            : base(datagrid)
        {

        }
        protected override bool MatchSearchText(GridColumn column, object record)
        {
            // A null formatted value never matches. AllowCaseSensitiveSearch picks ordinal or
            // ordinal case-insensitive equality.
            var cellValue = Provider.GetFormattedValue(record, column.MappingName);

            if (AllowCaseSensitiveSearch)
            {
                return cellValue != null &&
                       string.Equals(cellValue.ToString(),
                           SearchText.ToString(),
                           StringComparison.Ordinal);
            }

            return cellValue != null &&
                   string.Equals(cellValue.ToString(),
                       SearchText.ToString(),
                       StringComparison.OrdinalIgnoreCase);
        }
    }
}
