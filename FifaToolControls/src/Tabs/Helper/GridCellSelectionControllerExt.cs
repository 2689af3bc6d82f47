/*
 * Extends cell selection so that Ctrl+Tab inside a grid switches its enclosing TabControl to the
 * next tab instead of reaching the grid.
 */
using Syncfusion.UI.Xaml.Grid;
using System.Windows.Input;
using System.Windows.Controls;
using WpfSharedLibrary.Utilities;

namespace Fifa_Tool.Controls.Tabs.Helper
{
    public sealed class GridCellSelectionControllerExt : GridCellSelectionController
    {
        public GridCellSelectionControllerExt(SfDataGrid datagrid)
            : base(datagrid)
        {

        }

        protected override void ProcessKeyDown(KeyEventArgs args)
        {

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (args.Key == Key.Tab)
                {
                    // When no TabControl encloses the grid, the key falls through to the base
                    // handling.
                    TabControl tabControl = DataGrid.FindParentOfType<TabControl>();
                    if (tabControl != null)
                    {
                        // Wraps to the first tab after the last: with three tabs, index 2 gives (2
                        // + 1) % 3 = 0.
                        tabControl.SelectedIndex = (tabControl.SelectedIndex + 1) % tabControl.Items.Count;
                        args.Handled = true;
                        return;
                    }
                }
            }
            // Runs for every key except a Ctrl+Tab that switched the tab, which is marked handled.
            base.ProcessKeyDown(args);
        }
    }
}
