/*
 * Renders a grid cell's decoration as a WPF Grid. It has a border across all three columns, a
 * small triangle marker in the top-left corner and a horizontal strip of icons. The constructor
 * creates these three elements, but OnInitialized adds them, together with the column and row
 * layout. Assigning CellDecoration, from code or a binding, fires the dependency-property
 * callback, and ApplyDecoration then rebuilds the icons and recolors everything.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Shapes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Controls.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl
{
    public class NorrorelGridCellControl : Grid, INotifyPropertyChanged
    {
        private static readonly SolidColorBrush DefaultForeground = NorrorelColor.NormalText.ToSolidColorBrush();

        /// <summary>
        /// Null by default. The callback runs on every actual value change, so bindings that set
        /// the value through SetValue still reach ApplyDecoration.
        /// </summary>
        public static readonly DependencyProperty CellDecorationProperty =
            DependencyProperty.Register(nameof(CellDecoration), typeof(NorrorelGridCellDecoration), typeof(NorrorelGridCellControl),
                new PropertyMetadata(null, CellDecorationChanged));

        private static void CellDecorationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NorrorelGridCellControl)d).ApplyDecoration(e.NewValue as NorrorelGridCellDecoration);
        }

        private readonly StackPanel _iconPanel;
        private readonly Border _border;
        private readonly Polygon _triangle;

        public event PropertyChangedEventHandler? PropertyChanged;

        public NorrorelGridCellControl()
        {
            _iconPanel = new StackPanel { Orientation = Orientation.Horizontal };
            _border = new Border();

            _triangle = new Polygon();

            // Sets the attached span now, although the border only joins Children in
            // OnInitialized. Spanning columns 0 to 2 lets it outline the whole cell.
            SetColumnSpan(_border, 3);
        }

        /// <inheritdoc />
        protected override void OnInitialized(EventArgs e)
        {
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = 0 });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Child order sets z-order, so the border sits at the bottom and the icon panel on
            // top.
            Children.Add(_border);

            // Points (0,0), (7,0) and (0,7) form a right triangle with 7-unit legs, pinned to the
            // cell's top-left corner.
            _triangle.Points.Add(new Point(0, 0));
            _triangle.Points.Add(new Point(7, 0));
            _triangle.Points.Add(new Point(0, 7));

            SetColumnSpan(_triangle, 2);
            Children.Add(_triangle);

            // With no column set, the panel lands in column 0, whose Auto width grows to fit the
            // icons.
            Children.Add(_iconPanel);

            base.OnInitialized(e);
        }

        public NorrorelGridCellDecoration? CellDecoration
        {
            get { return (NorrorelGridCellDecoration?)GetValue(CellDecorationProperty); }
            set
            {
                // Skips redundant sets, so PropertyChanged only fires for real changes made
                // through this wrapper. Bindings that call SetValue directly bypass it and raise
                // no PropertyChanged.
                if (Equals(CellDecoration, value))
                {
                    return;
                }

                SetValue(CellDecorationProperty, value);
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CellDecoration)));
            }
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        private void ApplyDecoration(NorrorelGridCellDecoration? cellDecoration)
        {
            // Null becomes a default decoration, so clearing CellDecoration resets the icons,
            // colors, tooltip and border instead of leaving the old look.
            cellDecoration = cellDecoration ?? new NorrorelGridCellDecoration();

            // Icons are rebuilt from scratch each time, so reapplying a decoration never
            // duplicates them.
            _iconPanel.Children.Clear();
            // For example, two icons give a 2-unit margin, and no icons give 0 so that the empty
            // panel takes no space.
            _iconPanel.Margin = new Thickness(cellDecoration.Icons.Any() ? 2 : 0);
            foreach (NorrorelGridIcon icon in cellDecoration.Icons)
            {
                NorrorelImageControl image = icon.Image.ToImageControl(NorrorelImageSize.Normal, icon.Tooltip);

                image.Width = 12;
                image.Height = 12;


                image.Margin = new Thickness(0, 0, 4, 0);
                _iconPanel.Children.Add(image);

                if (icon.ContextMenuItems != null)
                {
                    // Only icons that carry menu items get a context menu.
                    image.ContextMenu = new NorrorelMenuControlBuilder().CreateContextMenu(icon.ContextMenuItems, null);
                }
            }

            _triangle.Stroke = cellDecoration.TriangleColor.ToSolidColorBrush();
            _triangle.Fill = cellDecoration.TriangleColor.ToSolidColorBrush();
            _triangle.ToolTip = cellDecoration.TriangleTooltip.TokenTranslatedValue;

            // Set as the inherited TextBlock foreground on the Grid, so text inside the cell picks
            // up the color.
            TextBlock.SetForeground(this, cellDecoration.TextColor.ToSolidColorBrush());
            this.Background = cellDecoration.BackgroundColor.ToSolidColorBrush(cellDecoration.BackgroundOpacity);
            this._border.BorderBrush = cellDecoration.BorderColor.ToSolidColorBrush(cellDecoration.BorderOpacity);
            // NorrorelColor.None means no border, so the thickness drops to 0 rather than drawing
            // an invisible 1-unit line.
            this._border.BorderThickness = new Thickness(cellDecoration.BorderColor == NorrorelColor.None ? 0 : 1);

            // A decoration's rich-text style goes to the cell's label the way the field's own style does.
            if (cellDecoration.RichTextStyle != null)
                foreach (NorrorelLabel label in Children.OfType<NorrorelLabel>())
                    label.TextStyleForCustomFormat = cellDecoration.RichTextStyle;
        }
    }
}
