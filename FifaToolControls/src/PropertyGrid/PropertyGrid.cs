using System.Linq;
using System.Windows.Controls;

namespace Fifa_Tool.Controls.PropertyGrid
{
    /// <summary>
    /// Lists the name and value of each public property of the selected object.
    /// </summary>
    public sealed class PropertyGrid : ItemsControl
    {
        public object SelectedObject
        {
            get;
            set
            {
                field = value;
                ItemsSource = value?.GetType().GetProperties()
                    .Where(property => property.GetIndexParameters().Length == 0)
                    .Select(property => $"{property.Name}: {property.GetValue(value)}")
                    .ToList();
            }
        }
    }
}
