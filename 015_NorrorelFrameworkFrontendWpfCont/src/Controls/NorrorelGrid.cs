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

        public static readonly DependencyProperty AutoLayoutProperty = DependencyProperty.Register(
            nameof(AutoLayout), typeof(AutoLayoutMode), typeof(NorrorelGrid),
            new FrameworkPropertyMetadata(AutoLayoutMode.Auto, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// With Auto, children that set no Grid.Row or Grid.Column of their own are placed in
        /// order into the cells, row by row from the left; None leaves every child where its
        /// Grid.Row and Grid.Column put it.
        /// </summary>
        public AutoLayoutMode AutoLayout
        {
            get => (AutoLayoutMode)GetValue(AutoLayoutProperty);
            set => SetValue(AutoLayoutProperty, value);
        }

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

        protected override Size MeasureOverride(Size constraint)
        {
            if (AutoLayout == AutoLayoutMode.Auto)
            {
                var columnCount = Math.Max(1, ColumnDefinitions.Count);
                var index = 0;
                foreach (UIElement child in InternalChildren)
                {
                    if (child == null || IsPlacedExplicitly(child))
                    {
                        continue;
                    }

                    // SetCurrentValue keeps the child's own value source, so the child is placed
                    // again on the next pass and stays in order when children are added or removed.
                    child.SetCurrentValue(ColumnProperty, index % columnCount);
                    child.SetCurrentValue(RowProperty, index / columnCount);
                    index++;
                }
            }

            return base.MeasureOverride(constraint);
        }

        private static bool IsPlacedExplicitly(UIElement child)
        {
            return DependencyPropertyHelper.GetValueSource(child, ColumnProperty).BaseValueSource != BaseValueSource.Default ||
                   DependencyPropertyHelper.GetValueSource(child, RowProperty).BaseValueSource != BaseValueSource.Default;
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

    /// <summary>
    /// How a NorrorelGrid places its children.
    /// </summary>
    public enum AutoLayoutMode
    {
        Auto,
        None
    }
}
