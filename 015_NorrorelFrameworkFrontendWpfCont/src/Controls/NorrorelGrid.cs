using System.Windows;
using System.Windows.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls
{
    /// <summary>
    /// Grid whose rows and columns can also be given as one comma-separated string of grid lengths,
    /// e.g. Rows = "Auto,5,*" or Columns = "Auto,Auto,Auto,*".
    /// </summary>
    public class NorrorelGrid : Grid
    {
        private static readonly GridLengthConverter LengthConverter = new();

        public static readonly DependencyProperty RowsProperty = DependencyProperty.Register(
            nameof(Rows), typeof(string), typeof(NorrorelGrid), new PropertyMetadata(null, OnRowsChanged));

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            nameof(Columns), typeof(string), typeof(NorrorelGrid), new PropertyMetadata(null, OnColumnsChanged));

        public string Rows
        {
            get => (string)GetValue(RowsProperty);
            set => SetValue(RowsProperty, value);
        }

        public string Columns
        {
            get => (string)GetValue(ColumnsProperty);
            set => SetValue(ColumnsProperty, value);
        }

        /// <summary>
        /// Replaces all row definitions with one per length in the string.
        /// </summary>
        private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (NorrorelGrid)d;
            grid.RowDefinitions.Clear();
            foreach (var length in ParseLengths(e.NewValue as string))
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = length });
            }
        }

        /// <summary>
        /// Replaces all column definitions with one per length in the string.
        /// </summary>
        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (NorrorelGrid)d;
            grid.ColumnDefinitions.Clear();
            foreach (var length in ParseLengths(e.NewValue as string))
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
            }
        }

        private static IEnumerable<GridLength> ParseLengths(string? lengths)
        {
            if (string.IsNullOrWhiteSpace(lengths))
            {
                yield break;
            }

            foreach (var part in lengths.Split(','))
            {
                yield return (GridLength)LengthConverter.ConvertFromInvariantString(part.Trim())!;
            }
        }
    }
}
