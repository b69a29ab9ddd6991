/*
 * A WPF tile for a grid-based dashboard. It shows content that a factory builds from a tile model,
 * styles itself for edit mode and selection, and raises events for clicks, hovering, edit, delete
 * and resizing. Dependency property callbacks rebuild the content or refresh the overlays when
 * their values change. Eight drag thumbs share snapshot and preview fields, which are filled in
 * DragStarted, updated in DragDelta and reported in DragCompleted. The control only reports the
 * new cell geometry; it never writes position or span back to the tile, so listeners must apply
 * it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Dashboard;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.WpfControls.Controls.Menu;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard
{
    /// <summary>
    /// The visual tree is built in code rather than from a template. The layers are stacked in one
    /// grid, and later children are drawn above earlier ones.
    /// </summary>
    public class NorrorelDashboardTileControl : NorrorelUserControl
    {
        /// <summary>
        /// Assigning a different tile object rebuilds the hosted content through OnTileDataChanged.
        /// </summary>
        public static readonly DependencyProperty TileDataProperty = DependencyProperty.Register(
            nameof(TileData), typeof(NorrorelDashboardTile), typeof(NorrorelDashboardTileControl),
            new PropertyMetadata(null, OnTileDataChanged));

        /// <summary>
        /// Shares OnTileDataChanged with TileData, so changing this value rebuilds the content. WPF
        /// invokes the callback only when the value actually changes, so a consumer must toggle it
        /// to force a redraw.
        /// </summary>
        public static readonly DependencyProperty RedrawNeededProperty = DependencyProperty.Register(
            nameof(RedrawNeededProperty), typeof(bool), typeof(NorrorelDashboardTileControl),
            new PropertyMetadata(false, OnTileDataChanged));

        /// <summary>
        /// Toggling this shows or hides the edit overlay and the selection border, and re-evaluates
        /// the resize handles.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register(
            nameof(IsInEditMode), typeof(bool), typeof(NorrorelDashboardTileControl),
            new PropertyMetadata(false, OnEditModeChanged));

        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            nameof(IsSelected), typeof(bool), typeof(NorrorelDashboardTileControl),
            new PropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// Builds the visual for TileData. Replacing it rebuilds the content, and content appears
        /// only when both this and TileData are set.
        /// </summary>
        public static readonly DependencyProperty TileVisualTreeFactoryProperty = DependencyProperty.Register(
            nameof(TileVisualTreeFactory), typeof(IDashboardTileVisualTreeFactory), typeof(NorrorelDashboardTileControl),
            new PropertyMetadata(null, OnTileDataChanged));

        public NorrorelDashboardTile TileData
        {
            get => (NorrorelDashboardTile)GetValue(TileDataProperty);
            set => SetValue(TileDataProperty, value);
        }

        public bool IsInEditMode
        {
            get => (bool)GetValue(IsInEditModeProperty);
            set => SetValue(IsInEditModeProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Pixel size of one dashboard cell, used to turn pointer coordinates into column and row
        /// indices while resizing. Both values default to 0, so the owner must set them before any
        /// resize is dragged.
        /// </summary>
        internal double CellWidth { get; set; }
        internal double CellHeight { get; set; }
        public IDashboardTileVisualTreeFactory TileVisualTreeFactory
        {
            get => (IDashboardTileVisualTreeFactory)GetValue(TileVisualTreeFactoryProperty);
            set => SetValue(TileVisualTreeFactoryProperty, value);
        }

        /// <summary>
        /// All three resize events carry grid coordinates (column, row and spans), not pixels.
        /// </summary>
        public event EventHandler<TileEventArgs.NorrorelDashboardTileResizeStartEventArgs> ResizeStarted;
        public event EventHandler<TileEventArgs.NorrorelDashboardTileResizePreviewEventArgs> ResizePreview;
        public event EventHandler<TileEventArgs.NorrorelDashboardTileResizeEventArgs> ResizeCompleted;
        /// <summary>
        /// Raised on every mouse enter, not on click, so hovering a tile is enough to report it as
        /// selected.
        /// </summary>
        public event EventHandler TileSelected;
        public event EventHandler TileDeleteRequested;
        public event EventHandler TileEditRequested;
        public event EventHandler TileClicked;

        /// <summary>
        /// True from DragStarted until DragCompleted. While it is set, a mouse-up is not reported
        /// as a click.
        /// </summary>
        public bool IsResizing { get; private set; }

        private Grid _mainGrid;
        private Border _tileBorder;
        private Border _editOverlay;
        private Border _selectionBorder;
        private Grid _resizeHandlesGrid;
        private ContentPresenter _tileContentPresenter;
        /// <summary>
        /// Holds the Tag of the thumb being dragged, such as "TopLeft" or "Right". DragDelta uses
        /// it to choose which edges follow the pointer.
        /// </summary>
        private string _currentResizeDirection;
        /// <summary>
        /// A snapshot of the tile geometry taken at drag start. Every DragDelta computes from these
        /// values, not from the previous preview, so results do not drift.
        /// </summary>
        private int _resizeStartColumn;
        private int _resizeStartRow;
        private int _resizeStartColumnSpan;
        private int _resizeStartRowSpan;
        /// <summary>
        /// The latest computed geometry. DragCompleted reports these values as the final result.
        /// </summary>
        private int _currentPreviewColumn;
        private int _currentPreviewRow;
        private int _currentPreviewColumnSpan;
        private int _currentPreviewRowSpan;
        /// <summary>
        /// Together with _isMouseDown, this lets MouseLeftButtonUp tell a click from a drag.
        /// </summary>
        private Point _mouseDownPoint;
        private bool _isMouseDown;

        /// <summary>
        /// The visual tree must exist before any property callback runs, because those callbacks
        /// touch the fields it assigns.
        /// </summary>
        public NorrorelDashboardTileControl()
        {
            BuildVisualTree();

            this.MouseLeftButtonDown += TileControl_MouseLeftButtonDown;
            this.MouseLeftButtonUp += TileControl_MouseLeftButtonUp;
            this.MouseEnter += TileControl_MouseEnter;
        }

        /// <summary>
        /// Order matters for stacking: content, then the edit overlay, then the selection border,
        /// then the resize handles on top, so the thumbs can receive the mouse above everything
        /// else.
        /// </summary>
        private void BuildVisualTree()
        {
            _mainGrid = new Grid();
            _tileBorder = CreateTileBorder();
            _mainGrid.Children.Add(_tileBorder);
            _editOverlay = CreateEditOverlay();
            _mainGrid.Children.Add(_editOverlay);
            _selectionBorder = CreateSelectionBorder();
            _mainGrid.Children.Add(_selectionBorder);
            _resizeHandlesGrid = CreateResizeHandles();
            _mainGrid.Children.Add(_resizeHandlesGrid);

            this.Content = _mainGrid;
        }

        /// <summary>
        /// The ContentPresenter is stored in _tileContentPresenter as a side effect of this
        /// initializer. UpdateTileContent writes into that field.
        /// </summary>
        private Border CreateTileBorder()
        {
            return new Border
            {
                BorderBrush = NorrorelColor.DashboardTileBorder.ToSolidColorBrush(),
                BorderThickness = new Thickness(0),
                Margin = new Thickness(8),
                Child = _tileContentPresenter = new ContentPresenter
                {
                    Margin = new Thickness(0),
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Visibility = Visibility.Visible
                }
            };
        }

        private Border CreateEditOverlay()
        {
            // A mini menu bar pinned to the top-right corner of the overlay.
            var miniBar = new NorrorelMiniBar
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };

            // Links the bar's visibility to IsSelected through a Boolean-to-Visibility converter,
            // so the menu shows only on the selected tile, and only while the overlay itself is
            // visible.
            miniBar.BindTo(UIElement.VisibilityProperty, () => IsSelected, BindingMode.OneWay,
                new BooleanToVisibilityConverter(), null, UpdateSourceTrigger.Default, 0, true);

            // A single "actions" button that opens a submenu with Edit and Delete. Each command
            // calls its click handler with null event args, and the handlers only raise the
            // matching event.
            miniBar.Buttons = new NorrorelMenuItemCollection
            {
                new NorrorelMenuButton(NorrorelTranslateToken.Button_Actions, NorrorelImage.Dots, null, () => true)
                {
                    Items = new NorrorelMenuItemCollection
                    {
                        new NorrorelMenuButton(NorrorelTranslateToken.Button_Edit, NorrorelImage.Edit,
                            new RelayCommand(x => EditButton_Click(this, null), null, Key.None, ModifierKeys.None, true), () => true),
                        new NorrorelMenuButton(NorrorelTranslateToken.Button_Delete, NorrorelImage.Delete,
                            new RelayCommand(x => DeleteButton_Click(this, null), null, Key.None, ModifierKeys.None, true), () => true),
                    }
                },
            };

            // The overlay starts collapsed. UpdateEditModeVisuals makes it visible in edit mode.
            return new Border
            {
                Background = NorrorelColor.Transparent.ToSolidColorBrush(),
                CornerRadius = new CornerRadius(0),
                Visibility = Visibility.Collapsed,
                Margin = new Thickness(8),
                Child = miniBar
            };
        }

        /// <summary>
        /// A translucent white frame around the tile in edit mode. UpdateSelectionVisuals makes it
        /// opaque and recolors it for the selected tile.
        /// </summary>
        private Border CreateSelectionBorder()
        {
            return new Border
            {
                BorderBrush = System.Windows.Media.Brushes.White,
                BorderThickness = new Thickness(3),
                CornerRadius = new CornerRadius(0),
                Visibility = Visibility.Collapsed,
                Margin = new Thickness(4),
                IsHitTestVisible = true,
                Opacity = 0.5
            };
        }

        /// <summary>
        /// Holds four corner thumbs and four edge thumbs. It stays collapsed unless the tile is
        /// both in edit mode and selected.
        /// </summary>
        private Grid CreateResizeHandles()
        {
            var grid = new Grid
            {
                Visibility = Visibility.Collapsed
            };

            // Rohy
            grid.Children.Add(CreateCornerThumb("TopLeft", HorizontalAlignment.Left, VerticalAlignment.Top, Cursors.SizeNWSE));
            grid.Children.Add(CreateCornerThumb("TopRight", HorizontalAlignment.Right, VerticalAlignment.Top, Cursors.SizeNESW));
            grid.Children.Add(CreateCornerThumb("BottomLeft", HorizontalAlignment.Left, VerticalAlignment.Bottom, Cursors.SizeNESW));
            grid.Children.Add(CreateCornerThumb("BottomRight", HorizontalAlignment.Right, VerticalAlignment.Bottom, Cursors.SizeNWSE));

            // Hrany
            grid.Children.Add(CreateEdgeThumb("Top", HorizontalAlignment.Stretch, VerticalAlignment.Top, Cursors.SizeNS, true));
            grid.Children.Add(CreateEdgeThumb("Bottom", HorizontalAlignment.Stretch, VerticalAlignment.Bottom, Cursors.SizeNS, true));
            grid.Children.Add(CreateEdgeThumb("Left", HorizontalAlignment.Left, VerticalAlignment.Stretch, Cursors.SizeWE, false));
            grid.Children.Add(CreateEdgeThumb("Right", HorizontalAlignment.Right, VerticalAlignment.Stretch, Cursors.SizeWE, false));

            return grid;
        }

        /// <summary>
        /// The tag passed here becomes Thumb.Tag, and DragDelta matches it by string against the
        /// switch cases, so the two spellings must agree.
        /// </summary>
        private Thumb CreateCornerThumb(string tag, HorizontalAlignment hAlign, VerticalAlignment vAlign, Cursor cursor)
        {
            var thumb = new Thumb
            {
                Width = 8,
                Height = 8,
                HorizontalAlignment = hAlign,
                VerticalAlignment = vAlign,
                Cursor = cursor,
                Tag = tag,
                Template = CreateCornerThumbTemplate()
            };

            thumb.DragStarted += Thumb_DragStarted;
            thumb.DragDelta += Thumb_DragDelta;
            thumb.DragCompleted += Thumb_DragCompleted;

            return thumb;
        }

        /// <summary>
        /// Draws the 8×8 corner thumb as a white circle outlined in the selected-tile border color.
        /// </summary>
        private ControlTemplate CreateCornerThumbTemplate()
        {
            var template = new ControlTemplate(typeof(Thumb));

            var ellipse = new FrameworkElementFactory(typeof(System.Windows.Shapes.Ellipse));
            ellipse.SetValue(System.Windows.Shapes.Ellipse.FillProperty, Brushes.White);
            ellipse.SetValue(System.Windows.Shapes.Ellipse.StrokeProperty, NorrorelColor.DashboardSelectedTileBorder.ToSolidColorBrush());
            ellipse.SetValue(System.Windows.Shapes.Ellipse.StrokeThicknessProperty, 2.0);

            template.VisualTree = ellipse;
            return template;
        }

        /// <summary>
        /// Edge thumbs are thin strips along one side. All eight thumbs share the same three drag
        /// handlers.
        /// </summary>
        private Thumb CreateEdgeThumb(string tag, HorizontalAlignment hAlign, VerticalAlignment vAlign, Cursor cursor, bool isHorizontal)
        {
            var thumb = new Thumb
            {
                HorizontalAlignment = hAlign,
                VerticalAlignment = vAlign,
                Cursor = cursor,
                Tag = tag,
                Background = Brushes.Transparent,
                Template = CreateEdgeThumbTemplate()
            };

            // A horizontal strip runs along the top or bottom edge: it gets a fixed height and
            // stretches in width, and a vertical strip is the reverse.
            if (isHorizontal)
            {
                thumb.Height = 10;
                thumb.Margin = new Thickness(20, 0, 20, 0); // Nechá rohy volné
            }
            else
            {
                thumb.Width = 10;
                thumb.Margin = new Thickness(0, 20, 0, 20);
            }

            thumb.DragStarted += Thumb_DragStarted;
            thumb.DragDelta += Thumb_DragDelta;
            thumb.DragCompleted += Thumb_DragCompleted;

            return thumb;
        }

        private ControlTemplate CreateEdgeThumbTemplate()
        {
            var template = new ControlTemplate(typeof(Thumb));
            var rectangle = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
            // Alpha 1 makes the strip practically invisible while still giving it a filled area
            // for hit testing.
            rectangle.SetValue(System.Windows.Shapes.Rectangle.FillProperty, 
                new SolidColorBrush(System.Windows.Media.Color.FromArgb(1, 255, 255, 255)));
            template.VisualTree = rectangle;
            return template;
        }

        /// <summary>
        /// Shared by the TileData, RedrawNeeded and TileVisualTreeFactory properties, so any of the
        /// three triggers a full content rebuild.
        /// </summary>
        private static void OnTileDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NorrorelDashboardTileControl control)
            {
                control.UpdateTileContent();
            }
        }

        private static void OnEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NorrorelDashboardTileControl control)
            {
                control.UpdateEditModeVisuals();
            }
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is NorrorelDashboardTileControl control)
            {
                control.UpdateSelectionVisuals();
            }
        }

        /// <summary>
        /// Needs TileVisualTreeFactory and TileData both set. If either is null the content is
        /// cleared. This runs from the TileData, factory and redraw property callbacks.
        /// </summary>
        public void UpdateTileContent()
        {
            // If either input is missing, the old visual is dropped instead of being kept stale.
            if (TileVisualTreeFactory == null || TileData == null)
            {
                _tileContentPresenter.Content = null;
                return;
            }

            _tileContentPresenter.Content = TileVisualTreeFactory.CreateTileVisualTree(TileData);
            // Clears the model's flag once the visual has been rebuilt from the current data.
            TileData.RedrawNeeded = false;
        }

        /// <summary>
        /// Sets IsSelected and then refreshes all edit and selection visuals. The full refresh also
        /// runs when the value is unchanged and the property callback does not fire.
        /// </summary>
        public void SelectTile(bool isSelected)
        {
            IsSelected = isSelected;
            UpdateEditModeVisuals();
        }

        /// <summary>
        /// Edit mode shows the overlay and the frame and uses a hand cursor. It always ends by
        /// re-evaluating the selection styling, which depends on both flags.
        /// </summary>
        private void UpdateEditModeVisuals()
        {
            if (IsInEditMode)
            {
                _editOverlay.Visibility = Visibility.Visible;
                _selectionBorder.Visibility = Visibility.Visible;
                this.Cursor = Cursors.Hand;
            }
            else
            {
                _editOverlay.Visibility = Visibility.Collapsed;
                _selectionBorder.Visibility = Visibility.Collapsed;
                this.Cursor = Cursors.Arrow;
            }

            UpdateSelectionVisuals();
        }

        /// <summary>
        /// Resize handles appear only when both flags are true. For example, a selected tile
        /// outside edit mode shows none.
        /// </summary>
        private void UpdateSelectionVisuals()
        {
            if (IsInEditMode && IsSelected)
            {
                _selectionBorder.Opacity = 1.0;
                _selectionBorder.BorderBrush = NorrorelColor.DashboardSelectedTileBorder.ToSolidColorBrush();
                _resizeHandlesGrid.Visibility = Visibility.Visible;
            }
            else
            {
                _selectionBorder.Opacity = 0.5;
                _selectionBorder.BorderBrush = Brushes.White;
                _resizeHandlesGrid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only raises TileEditRequested. Editing itself is left to subscribers.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            TileEditRequested?.Invoke(this, EventArgs.Empty);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            TileDeleteRequested?.Invoke(this, EventArgs.Empty);
        }

        private void TileControl_MouseEnter(object sender, MouseEventArgs e)
        {
            TileSelected?.Invoke(this, EventArgs.Empty);
        }

        private void TileControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Position is taken relative to this control, so the mouse-up distance is measured in
            // the same coordinates.
            _mouseDownPoint = e.GetPosition(this);
            _isMouseDown = true;
        }

        private void TileControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores a button release when the press did not start on this tile.
            if (!_isMouseDown) return;

            _isMouseDown = false;

            // For example, a press at (10,10) and a release at (13,14) give a distance of exactly
            // 5. That is not below 5, so no click is raised.
            var distance = (e.GetPosition(this) - _mouseDownPoint).Length;

            if (distance < 5 && !IsInEditMode && !IsResizing)
            {
                TileClicked?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Snapshots the tile's current cell geometry and announces the start. Without TileData,
        /// nothing is captured and IsResizing stays false, so the later deltas are ignored.
        /// </summary>
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (sender is Thumb thumb && TileData != null)
            {
                IsResizing = true;

                _currentResizeDirection = thumb.Tag as string;
                _resizeStartColumn = TileData.Column;
                _resizeStartRow = TileData.Row;
                _resizeStartColumnSpan = TileData.ColumnSpan;
                _resizeStartRowSpan = TileData.RowSpan;

                // Seeding the preview with the start values means a drag with no delta completes
                // with the geometry unchanged.
                _currentPreviewColumn = _resizeStartColumn;
                _currentPreviewRow = _resizeStartRow;
                _currentPreviewColumnSpan = _resizeStartColumnSpan;
                _currentPreviewRowSpan = _resizeStartRowSpan;

                ResizeStarted?.Invoke(this, new TileEventArgs.NorrorelDashboardTileResizeStartEventArgs
                {
                    StartColumn = _resizeStartColumn,
                    StartRow = _resizeStartRow,
                    StartColumnSpan = _resizeStartColumnSpan,
                    StartRowSpan = _resizeStartRowSpan
                });
            }

            // Marks the routed event handled so ancestors do not also react to the thumb drag.
            e.Handled = true;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Drops deltas that arrive without a valid DragStarted snapshot.
            if (!IsResizing || TileData == null || string.IsNullOrEmpty(_currentResizeDirection))
            {
                e.Handled = true;
                return;
            }

            if (!(sender is Thumb thumb))
            {
                e.Handled = true;
                return;
            }

            // Pointer coordinates are measured against the nearest ancestor Canvas. Without one
            // there is no reference frame, and the delta is ignored.
            var parentCanvas = FindParentCanvas();

            if (parentCanvas == null)
            {
                e.Handled = true;
                return;
            }

            // Uses the absolute pointer position instead of the delta's HorizontalChange and
            // VerticalChange, so the result depends only on where the pointer is now.
            Point mousePositionInCanvas = Mouse.GetPosition(parentCanvas);

            // Converts the pointer to the nearest grid line. For example, X=340 with CellWidth=100
            // gives 3.4, which rounds to 3. Math.Round rounds midpoints to even, so 250 gives 2.
            int mouseCurrentCol = (int)Math.Round(mousePositionInCanvas.X / CellWidth);
            int mouseCurrentRow = (int)Math.Round(mousePositionInCanvas.Y / CellHeight);

            // The pointer can leave the canvas at the left or top. Negative lines are clamped to
            // 0.
            mouseCurrentCol = Math.Max(0, mouseCurrentCol);
            mouseCurrentRow = Math.Max(0, mouseCurrentRow);

            int newCol = _resizeStartColumn;
            int newRow = _resizeStartRow;
            int newColSpan = _resizeStartColumnSpan;
            int newRowSpan = _resizeStartRowSpan;

            // These are exclusive end lines. A tile at column 2 with span 3 covers columns 2–4, so
            // its end line is 5.
            int startEndCol = _resizeStartColumn + _resizeStartColumnSpan;
            int startEndRow = _resizeStartRow + _resizeStartRowSpan;
            int startCol = _resizeStartColumn;
            int startRow = _resizeStartRow;

            // Sides that move toward the start (top, left) keep the opposite end fixed and cap the
            // start at end minus 1. Sides that move toward the end keep the start fixed and use a
            // span of at least 1. An unknown tag leaves the start geometry unchanged.
            switch (_currentResizeDirection)
            {
                case "TopLeft":
                    newCol = Math.Min(mouseCurrentCol, startEndCol - 1);
                    newRow = Math.Min(mouseCurrentRow, startEndRow - 1);
                    newColSpan = startEndCol - newCol;
                    newRowSpan = startEndRow - newRow;
                    break;

                case "TopRight":
                    newCol = startCol;
                    newRow = Math.Min(mouseCurrentRow, startEndRow - 1);
                    newColSpan = Math.Max(1, mouseCurrentCol - startCol);
                    newRowSpan = startEndRow - newRow;
                    break;

                // Mirrors TopRight: the left edge moves against the fixed end line, and the bottom
                // grows from the fixed start row.
                case "BottomLeft":
                    newCol = Math.Min(mouseCurrentCol, startEndCol - 1);
                    newRow = startRow;
                    newColSpan = startEndCol - newCol;
                    newRowSpan = Math.Max(1, mouseCurrentRow - startRow);
                    break;

                case "BottomRight":
                    newCol = startCol;
                    newRow = startRow;
                    newColSpan = Math.Max(1, mouseCurrentCol - startCol);
                    newRowSpan = Math.Max(1, mouseCurrentRow - startRow);
                    break;

                // Edge handles change one axis only and copy the other axis's start span
                // unchanged.
                case "Top":
                    newCol = startCol;
                    newRow = Math.Min(mouseCurrentRow, startEndRow - 1);
                    newColSpan = _resizeStartColumnSpan;
                    newRowSpan = startEndRow - newRow;
                    break;

                case "Bottom":
                    newCol = startCol;
                    newRow = startRow;
                    newColSpan = _resizeStartColumnSpan;
                    newRowSpan = Math.Max(1, mouseCurrentRow - startRow);
                    break;

                case "Left":
                    newCol = Math.Min(mouseCurrentCol, startEndCol - 1);
                    newRow = startRow;
                    newColSpan = startEndCol - newCol;
                    newRowSpan = _resizeStartRowSpan;
                    break;

                case "Right":
                    newCol = startCol;
                    newRow = startRow;
                    newColSpan = Math.Max(1, mouseCurrentCol - startCol);
                    newRowSpan = _resizeStartRowSpan;
                    break;
            }

            // Final clamps keep every reported span at least 1 and every position non-negative,
            // whatever the start values were.
            if (newColSpan < 1) newColSpan = 1;
            if (newRowSpan < 1) newRowSpan = 1;
            if (newCol < 0) newCol = 0;
            if (newRow < 0) newRow = 0;

            // Saved so DragCompleted can report exactly what was last previewed, without
            // recomputing from the pointer.
            _currentPreviewColumn = newCol;
            _currentPreviewRow = newRow;
            _currentPreviewColumnSpan = newColSpan;
            _currentPreviewRowSpan = newRowSpan;

            // Raised on every delta, even when the computed cells have not changed since the last
            // call.
            ResizePreview?.Invoke(this, new TileEventArgs.NorrorelDashboardTileResizePreviewEventArgs
            {
                NewColumn = newCol,
                NewRow = newRow,
                NewColumnSpan = newColSpan,
                NewRowSpan = newRowSpan
            });

            e.Handled = true;
        }

        /// <summary>
        /// Walks up visual parents, starting with this control's parent, and returns the first
        /// Canvas. Reaching the root returns null. It runs on every drag delta.
        /// </summary>
        private Canvas FindParentCanvas()
        {
            DependencyObject current = this;
            while (current != null)
            {
                current = VisualTreeHelper.GetParent(current);
                if (current is Canvas canvas)
                {
                    return canvas;
                }
            }
            return null;
        }

        /// <summary>
        /// The final geometry is the last preview, not a fresh calculation. If no delta arrived, it
        /// equals the start geometry.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (IsResizing && TileData != null)
            {
                ResizeCompleted?.Invoke(this, new TileEventArgs.NorrorelDashboardTileResizeEventArgs
                {
                    NewColumn = _currentPreviewColumn,
                    NewRow = _currentPreviewRow,
                    NewColumnSpan = _currentPreviewColumnSpan,
                    NewRowSpan = _currentPreviewRowSpan
                });
            }

            // Resizing state is reset even when no resize was in progress, so a stray
            // DragCompleted leaves the control idle.
            IsResizing = false;
            _currentResizeDirection = null;
            e.Handled = true;
        }
    }
}
