using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public static class NorrorelGridHelper
    {
        /// <summary>
        /// Value of the selected column's binding path on the selected row; null when no row or
        /// column is selected or a step of the path is null.
        /// </summary>
        public static object GetSelectedCellValue(this INorrorelGridContext gridContext)
        {
            var value = gridContext?.SelectedItem;
            var path = gridContext?.SelectedColumn?.FieldBindingPath;
            if (value == null || string.IsNullOrEmpty(path))
                return null;
            foreach (var propertyName in path.Split('.'))
            {
                value = value.GetPropertyValue(propertyName);
                if (value == null)
                    return null;
            }
            return value;
        }
    }
}
