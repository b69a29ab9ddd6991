/*
 * Lays out dashboard tiles on a canvas of fixed 110-pixel cells and, in edit mode, lets the user
 * add, select, drag and resize them. Setting a dashboard context links this control's tile
 * collection, edit flag, animation flag and user settings to the matching context members. Each
 * tile change runs the context's permission processing and then UpdateVisuals, which works out the
 * grid size, the panel size, the grid lines and the cached tile controls, in that order. A drag
 * goes from mouse-down (pending), past a 5-pixel threshold (dragging, with preview and
 * auto-scroll), to mouse-up (commit if the cell is free). Resizes come as events from the tile
 * controls and pass the same placement check, and the tile list is stored as JSON through the user
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Dashboard;
using Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard.TileEventArgs;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.Dashboard;

public partial class NorrorelDashboardPanelControl : NorrorelUserControl, ISupportsUserSettings
{
    // Constants for tile dimensions
    public const int TileWidthInPixels = 110;
    public const int TileHeightInPixels = 110;
    /// <summary>
    /// Changing this property runs DashboardContextChanged, which links the other dashboard
    /// properties of this control to the new context.
    /// </summary>
    public static readonly DependencyProperty DashboardContextProperty =
        DependencyProperty.Register(nameof(DashboardContext), typeof(NorrorelDashboardContext),
            typeof(NorrorelDashboardPanelControl), new PropertyMetadata(null, DashboardContextChanged));
    /// <summary>
    /// Kept private and filled from the context's Tiles; its change callback moves the
    /// CollectionChanged subscription to the new collection.
    /// </summary>
    public static readonly DependencyProperty TilesProperty =
        DependencyProperty.Register(nameof(Tiles), typeof(NorrorelDashboardTileCollection),
            typeof(NorrorelDashboardPanelControl), new PropertyMetadata(null, OnTilesChanged));

    /// <summary>
    /// Child order sets the drawing order: grid lines, add-button canvas, tile controls (inserted
    /// just before the resize preview), resize preview, drop indicator, drag preview.
    /// </summary>
    private readonly Canvas _mainCanvas;
    private readonly Canvas _gridLinesCanvas;
    private readonly Canvas _addButtonsCanvas;
    /// <summary>
    /// Only one add button exists; PositionAddButton moves it to whichever empty cell the mouse is
    /// over.
    /// </summary>
    private readonly NorrorelDashBoardAddNewTileButton _addButton;
    public NorrorelDashboardContext DashboardContext
    {
        get => (NorrorelDashboardContext)GetValue(DashboardContextProperty);
        set => SetValue(DashboardContextProperty, value);
    }
    /// <summary>
    /// Any new value that is not a context, such as null, returns early and leaves the existing
    /// links as they are.
    /// </summary>
    private static void DashboardContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (NorrorelDashboardPanelControl)d;

        if (e.NewValue is not NorrorelDashboardContext context)
        {
            return;
        }

        // The Tiles link is what makes a tile collection on the context reach OnTilesChanged and
        // so the screen.
        control.BindTo(TilesProperty, () => context.Tiles);
        control.BindTo(IsInEditModeProperty, () => context.IsInEditMode);
        control.BindTo(UseTileAnimationProperty, () => context.UseTileAnimation);
        control.BindTo(UserSettingsProperty, () => context.UserSettings);
    }

    private NorrorelDashboardTileCollection Tiles
    {
        get => (NorrorelDashboardTileCollection)GetValue(TilesProperty);
        set => SetValue(TilesProperty, value);
    }
    /// <summary>
    /// The old collection is unhooked before the new one is hooked, so only the current
    /// collection's changes cause redraws.
    /// </summary>
    private static void OnTilesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelDashboardPanelControl control)
        {
            if (e.OldValue is NorrorelDashboardTileCollection oldTiles)
            {
                oldTiles.CollectionChanged -= control.Tiles_CollectionChanged;
            }

            if (e.NewValue is NorrorelDashboardTileCollection newTiles)
            {
                newTiles.CollectionChanged += control.Tiles_CollectionChanged;
            }

            // Here the context's whole tile list is processed, not just added items, because the
            // entire collection has been replaced.
            control.DashboardContext.ProcessTilesAndPermissions(control.DashboardContext.Tiles);
            control.UpdateVisuals();
        }
    }
    /// <summary>
    /// Only the added items go to permission processing. For a pure removal NewItems is null, so
    /// null is passed and the redraw still removes the stale control.
    /// </summary>
    private void Tiles_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        this.DashboardContext.ProcessTilesAndPermissions(e.NewItems?.Cast<NorrorelDashboardTile>());
        UpdateVisuals();
    }
    /// <summary>
    /// Defaults to false, so a fresh panel shows the compact auto-sized grid with no grid lines or
    /// add button.
    /// </summary>
    public static readonly DependencyProperty IsInEditModeProperty =
        DependencyProperty.Register(nameof(IsInEditMode), typeof(bool),
            typeof(NorrorelDashboardPanelControl), new PropertyMetadata(false, OnEditModeChanged));

    /// <summary>
    /// Private and set through the link to the context, so edit mode is controlled from the context
    /// and not from outside this control.
    /// </summary>
    private bool IsInEditMode
    {
        get =>(bool) GetValue(IsInEditModeProperty);
        set => SetValue(IsInEditModeProperty, value);
    }

    /// <summary>
    /// Every pixel position in this control is a grid index multiplied by these sizes, e.g. column
    /// 3 begins at 330 pixels.
    /// </summary>
    private readonly double _cellWidth = TileWidthInPixels;
    private readonly double _cellHeight = TileHeightInPixels;

    // Edit mode extended area
    private readonly int _editModeColumns = 50;
    /// <summary>
    /// With 110-pixel cells the edit area is 5500 by 4400 pixels. CanPlaceTile and
    /// UpdateDragPosition use these limits whatever the mode.
    /// </summary>
    private readonly int _editModeRows = 40;

    // Auto mode based on tiles
    private int _autoColumns = 1;
    /// <summary>
    /// Recomputed by CalculateAutoGridSize on each UpdateVisuals; 1 by 1 is the size for no tiles.
    /// </summary>
    private int _autoRows = 1;

    // Current grid size (changes based on edit mode)
    private int CurrentColumns => IsInEditMode ? _editModeColumns : _autoColumns;
    /// <summary>
    /// Switching edit mode changes both values at once, so UpdatePanelSize and UpdateGridLines must
    /// run again after each switch.
    /// </summary>
    private int CurrentRows => IsInEditMode ? _editModeRows : _autoRows;

    /// <summary>
    /// Keyed by TileId so RefreshTiles can reuse a control for the same tile and detect tiles that
    /// left the collection.
    /// </summary>
    private readonly Dictionary<Guid, NorrorelDashboardTileControl> _tileControls = new();

    // Visual elements
    private readonly Border _dropIndicator;
    /// <summary>
    /// Follows the mouse freely during a drag, while the drop indicator snaps to the target cell.
    /// </summary>
    private readonly Border _dragPreview;
    private readonly TextBlock _dragPreviewText;
    private readonly Border _resizePreview;

    // Drag and drop state
    private NorrorelDashboardTileControl? _selectedTile;
    /// <summary>
    /// Not null from a mouse-down on a tile until mouse-up or CancelDrag; the mouse handlers treat
    /// null as "no drag in progress".
    /// </summary>
    private NorrorelDashboardTile? _draggingTile;

    private NorrorelDashboardTileControl? _draggingTileControl;
    /// <summary>
    /// Stored in canvas coordinates, the same space that DashboardPanel_MouseMove measures its
    /// delta in.
    /// </summary>
    private Point _dragStartPoint;
    /// <summary>
    /// Keeps the preview under the same point of the tile that was grabbed, rather than snapping
    /// its corner to the cursor.
    /// </summary>
    private Point _dragStartTileOffset;
    /// <summary>
    /// _dragPending is set on mouse-down and turns into _isDragging only once the mouse has moved
    /// more than 5 pixels.
    /// </summary>
    private bool _isDragging;
    private bool _dragPending;
    private bool _isValidDropPosition;
    /// <summary>
    /// The clamped cell the tile would drop into; mouse-up applies it only if _isValidDropPosition
    /// is true.
    /// </summary>
    private int _currentTargetColumn;
    private int _currentTargetRow;

    // Resize preview state
    private bool _isValidResizePosition;

    // Brushes for drop indicator feedback
    private static readonly Brush ValidDropBackground = NorrorelColor.DashboardValidDropBackground.ToSolidColorBrush();
    /// <summary>
    /// Static, so these brushes are shared by every panel and both preview borders.
    /// </summary>
    private static readonly Brush ValidDropBorder = NorrorelColor.DashboardValidDropBorder.ToSolidColorBrush();
    private static readonly Brush InvalidDropBackground = NorrorelColor.DashboardInvalidDropBackground.ToSolidColorBrush();
    private static readonly Brush InvalidDropBorder = NorrorelColor.DashboardInvalidDropBorder.ToSolidColorBrush();

    // Auto-scroll state
    private DispatcherTimer? _autoScrollTimer;
    private const double AutoScrollMargin = 50;
    /// <summary>
    /// Within 50 pixels of a viewport edge the view scrolls 15 pixels per timer tick.
    /// </summary>
    private const double AutoScrollSpeed = 15;
    private double _scrollDirectionX;
    private double _scrollDirectionY;
    /// <summary>
    /// Kept in screen coordinates so the timer can turn it back into panel coordinates after the
    /// content has scrolled under a still mouse.
    /// </summary>
    private Point _lastMouseScreenPos;

    // Re-entrancy guard to prevent UpdateVisuals -> PropertyChanged -> UpdateVisuals loops
    private bool _isUpdatingvisuals;
    /// <summary>
    /// Builds the whole visual tree in code. The order of the Children.Add calls sets which overlay
    /// draws above which.
    /// </summary>
    public NorrorelDashboardPanelControl()
    {
        // A transparent brush, unlike a null one, still takes hit tests, so the panel gets mouse
        // events over empty space.
        Background = Brushes.Transparent;
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        Loaded += DashboardPanel_Loaded;
        Unloaded += DashboardPanel_Unloaded;
        MouseMove += DashboardPanel_MouseMove;
        MouseLeftButtonUp += DashboardPanel_MouseLeftButtonUp;

        // The transparent background makes empty cells hit the canvas itself, which
        // DashboardPanel_MouseMove checks for before moving the add button.
        _mainCanvas = new Canvas
        {
            Background = NorrorelColor.Transparent.ToSolidColorBrush(),
            UseLayoutRounding = true,
            // No ClipToBounds - panel is auto-sized to content
        };

        // Not hit-testable, so the dashed lines never catch clicks meant for tiles or the add
        // button.
        _gridLinesCanvas = new Canvas
        {
            Opacity = 0.3,
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed
        };
        _mainCanvas.Children.Add(_gridLinesCanvas);
        
        _addButtonsCanvas = new Canvas
        {
            Visibility = Visibility.Collapsed
        };
        // Sized to exactly one cell; its AddTileRequested event carries the grid position set by
        // PositionAddButton.
        _addButton = new NorrorelDashBoardAddNewTileButton(TileWidthInPixels, TileHeightInPixels);
        _addButton.AddTileRequested += AddButton_AddTileRequested;
        _addButtonsCanvas.Children.Add(_addButton);
        _mainCanvas.Children.Add(_addButtonsCanvas);

        // Hidden until a tile control raises ResizeStarted, and not hit-testable so the resize
        // gesture keeps reaching the tile.
        _resizePreview = new Border
        {
            Background = ValidDropBackground,
            BorderBrush = ValidDropBorder,
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(4),
            Visibility = Visibility.Collapsed,
            IsHitTestVisible = false
        };
        _mainCanvas.Children.Add(_resizePreview);

        _dropIndicator = new Border
        {
            Background = ValidDropBackground,
            BorderBrush = ValidDropBorder,
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(4),
            Visibility = Visibility.Collapsed,
            IsHitTestVisible = false
        };
        _mainCanvas.Children.Add(_dropIndicator);

        // Semi-transparent so the grid and the drop indicator stay visible under the dragged
        // preview.
        _dragPreview = new Border
        {
            Background = NorrorelColor.DashboardDragPreviewBackground.ToSolidColorBrush(),
            BorderBrush = NorrorelColor.DashboardDragPreviewBorder.ToSolidColorBrush(),
            BorderThickness = new Thickness(2),
            CornerRadius = new CornerRadius(4),
            Visibility = Visibility.Collapsed,
            IsHitTestVisible = false,
            Opacity = 0.7
        };
        _dragPreviewText = new TextBlock
        {
            Foreground = Brushes.White,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8)
        };
        _dragPreview.Child = _dragPreviewText;
        _mainCanvas.Children.Add(_dragPreview);

        Content = _mainCanvas;
    }
    /// <summary>
    /// Runs the first full layout once the control is in the tree, in case the properties were set
    /// before loading.
    /// </summary>
    private void DashboardPanel_Loaded(object sender, RoutedEventArgs e)
    {
        UpdateVisuals();
    }

    /// <summary>
    /// The order matters: the auto grid size must be known before the panel is sized, and tiles are
    /// placed last on the finished grid.
    /// </summary>
    private void UpdateVisuals()
    {
        if (_isUpdatingvisuals)
        {
            return;
        }

        // The finally block clears the guard even when a step throws, e.g. CreateTileControl with
        // no factory, so later updates are not blocked.
        try
        {
            _isUpdatingvisuals = true;
            CalculateAutoGridSize();
            UpdatePanelSize();
            UpdateGridLines();
            RefreshTiles();
        }
        finally
        {
            _isUpdatingvisuals = false;
        }
    }
    /// <summary>
    /// Toggles the edit overlays and redraws with the new grid size, then passes the flag to each
    /// tile control.
    /// </summary>
    private static void OnEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelDashboardPanelControl control)
        {
            var isEditMode = (bool)e.NewValue;
            control._gridLinesCanvas.Visibility = isEditMode ? Visibility.Visible : Visibility.Collapsed;
            control._addButtonsCanvas.Visibility = isEditMode ? Visibility.Visible : Visibility.Collapsed;
            control.UpdateVisuals();

            // Notify existing tile controls
            foreach (var tileControl in control._tileControls.Values)
            {
                tileControl.IsInEditMode = isEditMode;
            }

            // Deselect tile when exiting edit mode
            if (!isEditMode)
            { 
                // Leaving edit mode clears the selection here and on every control, so no tile
                // stays highlighted in view mode.
                control._selectedTile = null;
                
                foreach (var tileControl in control._tileControls.Values)
                {
                    tileControl.IsSelected = false;
                }
                // Called only when edit mode ends, so the settings object sees the layout as
                // finished editing.
                control.UserSettings?.RefreshUserSetting(null);
            }
        }
    }
    /// <summary>
    /// Callback for layout properties; it redraws everything through UpdateVisuals and its
    /// re-entrancy guard.
    /// </summary>
    private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is NorrorelDashboardPanelControl control)
        {
            control.UpdateVisuals();
        }
    }

    // Edit mode area for extended grid space
    public static readonly DependencyProperty EditModeColumnsProperty =
        DependencyProperty.Register(nameof(_editModeColumns), typeof(int), typeof(NorrorelDashboardPanelControl),
            new PropertyMetadata(8, OnLayoutPropertyChanged));
    /// <summary>
    /// Read by UpdateTilePosition on each placement and set through the link to the context; it has
    /// no change callback, so a change shows on the next placement.
    /// </summary>
    public static readonly DependencyProperty UseTileAnimationProperty =
        DependencyProperty.Register(nameof(UseTileAnimation), typeof(bool), typeof(NorrorelDashboardPanelControl),
            new PropertyMetadata(false));
    private bool UseTileAnimation
    {
        get => (bool)GetValue(UseTileAnimationProperty);
        set => SetValue(UseTileAnimationProperty, value);
    }
    /// <summary>
    /// Must be set before the first tile control is built; CreateTileControl throws
    /// InvalidOperationException otherwise.
    /// </summary>
    public IDashboardTileVisualTreeFactory TileVisualTreeFactory
    {
        get => (IDashboardTileVisualTreeFactory)GetValue(TileVisualTreeFactoryProperty);
        set => SetValue(TileVisualTreeFactoryProperty, value);
    }
    public static readonly DependencyProperty TileVisualTreeFactoryProperty =
        DependencyProperty.Register(nameof(TileVisualTreeFactory), typeof(IDashboardTileVisualTreeFactory), typeof(NorrorelDashboardPanelControl),
            new PropertyMetadata(null));
    #region Grid and Size Calculation
    /// <summary>
    /// Sizes the view-mode grid to the furthest tile edges. Example: tiles at column 0 span 2 and
    /// at column 3 span 1, row 1 span 2 give 4 columns and 3 rows, 440 by 330 pixels.
    /// </summary>
    private void CalculateAutoGridSize()
    {
        // A missing or empty collection still yields a 1 by 1 grid, so the panel never collapses
        // to zero size.
        if (Tiles == null || Tiles.Count == 0)
        {
            _autoColumns = 1;
            _autoRows = 1;
            return;
        }

        // Find the maximum extent of all tiles
        var maxColumn = 0;
        var maxRow = 0;

        foreach (var tile in Tiles)
        {
            var tileRightEdge = tile.Column + tile.ColumnSpan;
            var tileBottomEdge = tile.Row + tile.RowSpan;

            if (tileRightEdge > maxColumn)
            {
                maxColumn = tileRightEdge;
            }
            if (tileBottomEdge > maxRow)
            {
                maxRow = tileBottomEdge;
            }
        }

        // Auto grid size is just enough to contain all tiles
        _autoColumns = Math.Max(1, maxColumn);
        // Math.Max keeps at least one column and row even if every tile has zero span.
        _autoRows = Math.Max(1, maxRow);
    }
    /// <summary>
    /// Sets both the canvas and the control, since a Canvas does not size itself to its children.
    /// </summary>
    private void UpdatePanelSize()
    {
        // Size is based on CurrentColumns/CurrentRows (auto or edit mode)
        var panelWidth = CurrentColumns * _cellWidth;
        var panelHeight = CurrentRows * _cellHeight;

        _mainCanvas.Width = panelWidth;
        _mainCanvas.Height = panelHeight;
        Width = panelWidth;
        Height = panelHeight;
    }
    /// <summary>
    /// Rebuilds all lines on each call; in edit mode that is 51 vertical and 41 horizontal lines,
    /// one more than the cell count on each axis.
    /// </summary>
    private void UpdateGridLines()
    {
        _gridLinesCanvas.Children.Clear();

        if (!IsInEditMode)
        {
            return;
        }

        // One brush and one dash pattern are shared by every line drawn in this pass.
        var gridLineBrush = NorrorelColor.DashboardGridLines.ToSolidColorBrush();
        var gridLineDash = new DoubleCollection { 4, 4 }; // 4px on, 4px off

        // Vertical lines - based on expanded grid when in edit mode
        var totalCols = CurrentColumns;
        var totalRows = CurrentRows;

        for (var i = 0; i <= totalCols; i++)
        {
            var line = new Line
            {
                X1 = i * _cellWidth,
                Y1 = 0,
                X2 = i * _cellWidth,
                Y2 = totalRows * _cellHeight,
                Stroke = gridLineBrush,
                StrokeThickness = 1,
                StrokeDashArray = gridLineDash
            };
            _gridLinesCanvas.Children.Add(line);
        }

        // Horizontal lines - based on expanded grid when in edit mode
        for (var j = 0; j <= totalRows; j++)
        {
            var line = new Line
            {
                X1 = 0,
                Y1 = j * _cellHeight,
                X2 = totalCols * _cellWidth,
                Y2 = j * _cellHeight,
                Stroke = gridLineBrush,
                StrokeThickness = 1,
                StrokeDashArray = gridLineDash
            };
            _gridLinesCanvas.Children.Add(line);
        }
    }

    #endregion

    /// <summary>
    /// Snaps the add button to the cell under the mouse by flooring: X 250 gives 250 / 110 = 2.27,
    /// so column 2 at left 220.
    /// </summary>
    private void PositionAddButton(Point currentPosition)
    {
        var targetColumn = (int)Math.Floor(currentPosition.X / _cellWidth);
        var targetRow = (int)Math.Floor(currentPosition.Y / _cellHeight);
        Canvas.SetLeft(_addButton, targetColumn * _cellWidth);
        Canvas.SetTop(_addButton, targetRow * _cellHeight);
        _addButton.GridColumn = targetColumn;
        _addButton.GridRow = targetRow;

        // Over an occupied cell the button is hidden, so it can only offer new tiles on free
        // cells.
        if (IsTilePresentOnPosition(targetColumn, targetRow))
        {
            _addButton.Visibility = Visibility.Collapsed;
        }
        else
        {
            _addButton.Visibility = Visibility.Visible;
        }
    }
    /// <summary>
    /// The panel does not create tiles itself; the context handles the request, and a tile added to
    /// the collection comes back through Tiles_CollectionChanged.
    /// </summary>
    private void AddButton_AddTileRequested(object? sender, AddNewDashboardTileEventArgs e)
    {
        DashboardContext.OnTileNewAdded.Invoke(e.Position);
    }
    /// <summary>
    /// Brings the cached tile controls in line with the collection: drops controls of removed
    /// tiles, creates missing ones and repositions all.
    /// </summary>
    private void RefreshTiles()
    {
        IfDebug.WriteLine("RefreshTiles started");

        if (Tiles == null)
        {
            return;
        }

        // Remove controls of tiles that are no longer present
        foreach (var removedTileId in _tileControls.Keys.Where(id => !Tiles.Any(t => t.TileId == id)).ToList())
        {
            // The keys were copied with ToList first, because removing from the dictionary while
            // enumerating its Keys would throw.
            _mainCanvas.Children.Remove(_tileControls[removedTileId]);
            _tileControls.Remove(removedTileId);
        }

        // Add new tile controls and update existing ones
        foreach (var tile in Tiles)
        {
            // An existing control is reused, so only its position and size change and a running
            // animation can move it smoothly.
            if (!_tileControls.TryGetValue(tile.TileId, out var tileControl))
            {
                tileControl = CreateTileControl(tile);
                _tileControls[tile.TileId] = tileControl;
                // Inserting at the resize preview's index keeps new tiles above the grid lines and
                // add button but below every preview overlay.
                _mainCanvas.Children.Insert(_mainCanvas.Children.IndexOf(_resizePreview), tileControl);
            }

            // Every tile is repositioned on each refresh, so changes to Column, Row or span values
            // show after the next UpdateVisuals.
            UpdateTilePosition(tileControl, tile);
        }

        IfDebug.WriteLine("RefreshTiles done");
    }

    /// <summary>
    /// Builds a tile control for one tile using the panel's current factory, cell size and edit
    /// flag, and hooks its events to this panel's handlers.
    /// </summary>
    private NorrorelDashboardTileControl CreateTileControl(NorrorelDashboardTile tile)
    {

        if (TileVisualTreeFactory == null)
        {
            throw new InvalidOperationException("TileVisualTreeFactory must be set before creating tile controls.");
        }

        var tileControl = new NorrorelDashboardTileControl()
        {
            TileVisualTreeFactory = TileVisualTreeFactory,
            TileData = tile,
            IsInEditMode = IsInEditMode,
            CellWidth = _cellWidth,
            CellHeight = _cellHeight
        };
        // One-way, so setting RedrawNeeded on the tile reaches the control but nothing flows back
        // into the tile.
        tileControl.BindTo(NorrorelDashboardTileControl.RedrawNeededProperty, () => tile.RedrawNeeded, BindingMode.OneWay);
        tileControl.ResizeStarted += TileControl_ResizeStarted;
        tileControl.ResizePreview += TileControl_ResizePreview;
        tileControl.ResizeCompleted += TileControl_ResizeCompleted;
        tileControl.TileSelected += TileControl_TileSelected;
        tileControl.TileDeleteRequested += TileControl_TileDeleteRequested;
        tileControl.TileEditRequested += TileControl_TileEditRequested;
        tileControl.TileClicked += TileControl_TileClicked;
        tileControl.MouseLeftButtonDown += TileControl_MouseLeftButtonDown;
        return tileControl;
    }
    /// <summary>
    /// Only forwards to the context; the control disappears once the tile leaves the collection and
    /// RefreshTiles runs.
    /// </summary>
    private void TileControl_TileDeleteRequested(object? sender, EventArgs e)
    {
        if (sender is NorrorelDashboardTileControl tileControl && tileControl.TileData != null)
        {
            DashboardContext.OnTileDeleted.Invoke(tileControl.TileData);
        }
    }
    /// <summary>
    /// Editing is left to the context's callback; the panel redraws through its usual paths.
    /// </summary>
    private void TileControl_TileEditRequested(object? sender, EventArgs e)
    {
        if (sender is NorrorelDashboardTileControl tileControl && tileControl.TileData != null)
        {
            DashboardContext.OnTileEdited.Invoke(tileControl.TileData);
        }
    }
    /// <summary>
    /// The tile's own ClickAction runs first and synchronously, then the context's click callback
    /// is awaited.
    /// </summary>
    private async void TileControl_TileClicked(object? sender, EventArgs e)
    {
        if (sender is NorrorelDashboardTileControl tileControl && tileControl.TileData != null)
        {
            // 1. Invoke click action
            tileControl.TileData.ClickAction?.Invoke(tileControl.TileData, null);
            // 2. Invoke dashboard context click action
            await DashboardContext.OnTileClicked.Invoke(tileControl.TileData);
        }
    }
    /// <summary>
    /// Turns grid values into pixels, e.g. column 2, row 1, span 2 by 1 gives left 220, top 110,
    /// width 220, height 110.
    /// </summary>
    private void UpdateTilePosition(NorrorelDashboardTileControl control, NorrorelDashboardTile tile)
    {
        var left = tile.Column * _cellWidth;
        var top = tile.Row * _cellHeight;
        var width = tile.ColumnSpan * _cellWidth;
        var height = tile.RowSpan * _cellHeight;
        control.CellWidth = _cellWidth;
        control.CellHeight = _cellHeight;

        if (UseTileAnimation)
        {
            // Each of the four properties gets its own 300 ms ease-out animation towards the
            // target, starting from the value on screen.
            var duration = new Duration(TimeSpan.FromMilliseconds(300));
            var easing = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            control.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(left, duration) { EasingFunction = easing });
            control.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(top, duration) { EasingFunction = easing });
            control.BeginAnimation(WidthProperty, new DoubleAnimation(width, duration) { EasingFunction = easing });
            control.BeginAnimation(HeightProperty, new DoubleAnimation(height, duration) { EasingFunction = easing });
        }
        else
        {
            // Stop any running animations before setting direct properties
            control.BeginAnimation(Canvas.LeftProperty, null);
            control.BeginAnimation(Canvas.TopProperty, null);
            control.BeginAnimation(WidthProperty, null);
            control.BeginAnimation(HeightProperty, null);
            // Clearing the animations first is required because an animated value overrides a
            // local value, so these setters would otherwise have no visible effect.
            Canvas.SetLeft(control, left);
            Canvas.SetTop(control, top);
            control.Width = width;
            control.Height = height;
        }
    }

    #region Placement logic

    /// <summary>
    /// Checks a proposed extent against the edit-area bounds and every other tile. Example: column
    /// 48 with span 3 reaches 51, which is past 50, so it fails.
    /// </summary>
    private bool CanPlaceTile(NorrorelDashboardTile tileToPlace, int column, int row, int columnSpan, int rowSpan)
    {
        if (Tiles == null)
        {
            return false;
        }

        // Check bounds - use expanded grid in edit mode
        var totalCols = _editModeColumns;
        var totalRows = _editModeRows;

        if (column < 0 || row < 0 || column + columnSpan > totalCols || row + rowSpan > totalRows)
        {
            return false;
        }

        // Check overlap with other tiles
        foreach (var existingTile in Tiles)
        {
            // The tile being placed is skipped by reference, so a move or resize may overlap the
            // cells it covers now.
            if (existingTile == tileToPlace)
            {
                continue;
            }

            if (OverlapsWithTile(column, row, columnSpan, rowSpan, existingTile))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Treats extents as half-open ranges, so tiles that only touch do not overlap: columns 2 to 3
    /// (span 2) and a tile at column 4 give 2 + 2 &lt;= 4, no overlap.
    /// </summary>
    private bool OverlapsWithTile(int col1, int row1, int colSpan1, int rowSpan1, NorrorelDashboardTile tile)
    {
        return !(col1 >= tile.Column + tile.ColumnSpan ||
                 col1 + colSpan1 <= tile.Column ||
                 row1 >= tile.Row + tile.RowSpan ||
                 row1 + rowSpan1 <= tile.Row);
    }

    /// <summary>
    /// A one-cell overlap test against every tile; it is true if any tile covers that cell.
    /// </summary>
    private bool IsTilePresentOnPosition(int col, int row)
    {
        if (Tiles == null)
        {
            return false;
        }

        foreach (var tile in Tiles)
        {
            if (OverlapsWithTile(col, row, 1, 1, tile))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    /// <summary>
    /// Outside edit mode selection events are ignored, so view-mode clicks never highlight a tile.
    /// </summary>
    private void TileControl_TileSelected(object? sender, EventArgs e)
    {
        if (sender is NorrorelDashboardTileControl tileControl && IsInEditMode)
        {
            SelectTile(tileControl);
        }
    }

    /// <summary>
    /// Clears the old highlight before setting the new one; passing null only clears.
    /// </summary>
    private void SelectTile(NorrorelDashboardTileControl? control)
    {
        _selectedTile?.SelectTile(isSelected: false);
        _selectedTile = control;
        _selectedTile?.SelectTile(isSelected: true);
    }
    #region Drag and Drop

    /// <summary>
    /// Records a possible drag without starting it; the drag begins only after the 5-pixel
    /// threshold in DashboardPanel_MouseMove.
    /// </summary>
    private void TileControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is NorrorelDashboardTileControl tileControl && IsInEditMode && tileControl.TileData != null)
        {
            // Don't initiate drag if we're resizing
            if (tileControl.IsResizing)
            {
                return;
            }

            _dragStartPoint = e.GetPosition(_mainCanvas);
            _draggingTile = tileControl.TileData;
            _draggingTileControl = tileControl;

            // Calculate offset from tile's top-left corner to where user clicked
            var tileLeft = Canvas.GetLeft(tileControl);
            var tileTop = Canvas.GetTop(tileControl);
            // Example: a click at (250, 130) on a tile whose corner is at (220, 110) gives an
            // offset of (30, 20).
            _dragStartTileOffset = new Point(_dragStartPoint.X - tileLeft, _dragStartPoint.Y - tileTop);

            // Select the tile here
            this.SelectTile(tileControl);

            _dragPending = true;
            // Capturing on the panel sends later move and button-up events to its handlers even
            // when the mouse leaves the tile or the panel.
            CaptureMouse();
            // Marking the event handled stops it from bubbling to parent elements.
            e.Handled = true;
        }
    }
    /// <summary>
    /// Moves the add button over empty space, and for a pending or active drag advances the drag
    /// state and the preview.
    /// </summary>
    private void DashboardPanel_MouseMove(object sender, MouseEventArgs e)
    {
        var position = e.GetPosition(_mainCanvas);
        var mouseOver = Mouse.DirectlyOver;

        // DirectlyOver is the canvas only over empty space, since tiles and the button sit on top;
        // the button does not move while a drag is pending or active.
        if (_draggingTile == null &&  mouseOver == _mainCanvas)
        {
            PositionAddButton(position);
        }

        // Cancel if resize started after mouse down
        if (_draggingTileControl != null && _draggingTileControl.IsResizing)
        {
            CancelDrag();
            return;
        }

        // A move without the left button pressed does nothing to the drag state, which stays until
        // the button-up handler or CancelDrag clears it.
        if (_draggingTile == null || e.LeftButton != MouseButtonState.Pressed)
        {
            return;
        }

        var delta = position - _dragStartPoint;

        // Check if drag threshold is met
        if (_dragPending)
        {
            // Either axis is enough: a delta of (3, 6) starts the drag, (4, 4) does not.
            if (Math.Abs(delta.X) > 5 || Math.Abs(delta.Y) > 5)
            {
                // Double-check we're not resizing
                if (_draggingTileControl is { IsResizing: true })
                {
                    CancelDrag();
                    return;
                }
                _dragPending = false;
                _isDragging = true;

                // Setup drag preview
                _dragPreviewText.Text = this._draggingTile.DisplayValue;
                // The preview takes the tile's full span in pixels, e.g. span 2 by 1 gives 220 by
                // 110.
                _dragPreview.Width = _draggingTile.ColumnSpan * _cellWidth;
                _dragPreview.Height = _draggingTile.RowSpan * _cellHeight;
                _dragPreview.Visibility = Visibility.Visible;

                // Fade the original tile
                if (_tileControls.TryGetValue(_draggingTile.TileId, out var tileControl))
                {
                    tileControl.Opacity = 0.3;
                }

                // Bring preview to front
                Panel.SetZIndex(_dragPreview, 1000);
                Panel.SetZIndex(_dropIndicator, 999);

                // Start auto-scroll timer
                StartAutoScrollTimer();
            }
        }

        if (_isDragging)
        {
            // Store mouse screen position for continuous auto-scroll
            _lastMouseScreenPos = this.PointToScreen(e.GetPosition(this));

            UpdateDragPosition(position);
            UpdateAutoScrollDirection();
        }
    }
    /// <summary>
    /// Sets a scroll step per axis from how close the mouse is to the viewport edges. With an
    /// 800-pixel viewport, X 770 (past 750) gives +15 and X 30 gives -15; corners scroll on both
    /// axes.
    /// </summary>
    private void UpdateAutoScrollDirection()
    {
        var scrollViewer = FindParentScrollViewer();
        if (scrollViewer == null)
        {
            _scrollDirectionX = 0;
            _scrollDirectionY = 0;
            return;
        }

        // Get mouse position relative to scroll viewer
        var mousePositionInScrollViewer = Mouse.GetPosition(scrollViewer);
        var viewportWidth = scrollViewer.ViewportWidth;
        var viewportHeight = scrollViewer.ViewportHeight;

        // Calculate scroll direction based on proximity to edges
        _scrollDirectionX = 0;
        _scrollDirectionY = 0;

        // Horizontal
        if (mousePositionInScrollViewer.X < AutoScrollMargin)
        {
            _scrollDirectionX = -AutoScrollSpeed;
        }
        else if (mousePositionInScrollViewer.X > viewportWidth - AutoScrollMargin)
        {
            _scrollDirectionX = AutoScrollSpeed;
        }

        // Vertical
        if (mousePositionInScrollViewer.Y < AutoScrollMargin)
        {
            _scrollDirectionY = -AutoScrollSpeed;
        }
        else if (mousePositionInScrollViewer.Y > viewportHeight - AutoScrollMargin)
        {
            _scrollDirectionY = AutoScrollSpeed;
        }
    }

    /// <summary>
    /// Moves the preview with the mouse and snaps the target to the nearest cell: left 170 gives
    /// 170 / 110 = 1.55, rounded to column 2.
    /// </summary>
    private void UpdateDragPosition(Point canvasPosition)
    {
        if (_draggingTile == null)
        {
            return;
        }

        var previewLeft = canvasPosition.X - _dragStartTileOffset.X;
        var previewTop = canvasPosition.Y - _dragStartTileOffset.Y;

        Canvas.SetLeft(_dragPreview, previewLeft);
        Canvas.SetTop(_dragPreview, previewTop);

        // Calculate grid position - allow dropping in expanded area
        var gridColumn = (int)Math.Round(previewLeft / _cellWidth);
        var gridRow = (int)Math.Round(previewTop / _cellHeight);

        // Allow dropping outside main grid area (in edit mode expanded space)
        gridColumn = Math.Max(0, Math.Min(gridColumn, this._editModeColumns - _draggingTile.ColumnSpan));
        gridRow = Math.Max(0, Math.Min(gridRow, this._editModeRows - _draggingTile.RowSpan));

        // After clamping, a 2-wide tile can go no further than column 48, so CanPlaceTile can then
        // fail only through an overlap.
        _currentTargetColumn = gridColumn;
        _currentTargetRow = gridRow;

        // Check if position is valid
        _isValidDropPosition = CanPlaceTile(_draggingTile, gridColumn, gridRow,
            _draggingTile.ColumnSpan, _draggingTile.RowSpan);

        // Show drop indicator
        UpdateDropIndicator(gridColumn, gridRow, _draggingTile.ColumnSpan, _draggingTile.RowSpan, _isValidDropPosition);
    }

    /// <summary>
    /// Undoes everything a pending or active drag set up: timer, opacity, mouse capture, overlays
    /// and all drag fields.
    /// </summary>
    private void CancelDrag()
    {
            StopAutoScrollTimer();
            // Restore original tile
            if (_draggingTileControl != null)
            {
                _draggingTileControl.Opacity = 1;
            }

            ReleaseMouseCapture();
            _dragPreview.Visibility = Visibility.Collapsed;
            _dropIndicator.Visibility = Visibility.Collapsed;
            _isDragging = false;
            _dragPending = false;
            _draggingTile = null;
            _draggingTileControl = null;
            _isValidDropPosition = false;
    }
    /// <summary>
    /// Ends a drag. A move is applied only if the drag passed the threshold and the target was
    /// valid; a plain click only clears the state and keeps the selection made on mouse-down.
    /// </summary>
    private void DashboardPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_draggingTile == null)
        {
            return;
        }
        StopAutoScrollTimer();
        ReleaseMouseCapture();

        // Restore opacity
        if (_tileControls.TryGetValue(_draggingTile.TileId, out var tileControl))
        {
            tileControl.Opacity = 1;
        }

        if (_isDragging)
        {
            if (_isValidDropPosition)
            {
                // Only the tile's Column and Row change here, and the control is moved directly,
                // without a full UpdateVisuals.
                _draggingTile.Column = _currentTargetColumn;
                _draggingTile.Row = _currentTargetRow;

                // Update tile position
                if (_tileControls.TryGetValue(_draggingTile.TileId, out var control))
                {
                    this.UpdateTilePosition(control, _draggingTile);
                }
            }
            // Hide drag preview and indicator
            _dragPreview.Visibility = Visibility.Collapsed;
            _dropIndicator.Visibility = Visibility.Collapsed;
            _isDragging = false;
        }
        _dragPending = false;
        _draggingTile = null;
        _draggingTileControl = null;
        _isValidDropPosition = false;
    }

    /// <summary>
    /// Shows the target cell in green or red brushes depending on whether CanPlaceTile accepted it.
    /// </summary>
    private void UpdateDropIndicator(int column, int row, int columnSpan, int rowSpan, bool isValid)
    {
        _dropIndicator.Visibility = Visibility.Visible;
        Canvas.SetLeft(_dropIndicator, column * _cellWidth);
        Canvas.SetTop(_dropIndicator, row * _cellHeight);
        _dropIndicator.Width = columnSpan * _cellWidth;
        _dropIndicator.Height = rowSpan * _cellHeight;

        if (isValid)
        {
            _dropIndicator.Background = ValidDropBackground;
            _dropIndicator.BorderBrush = ValidDropBorder;
        }
        else
        {
            _dropIndicator.Background = InvalidDropBackground;
            _dropIndicator.BorderBrush = InvalidDropBorder;
        }
    }

    #endregion
    #region Auto-scroll

    /// <summary>
    /// The timer is created once and reused by later drags, so its Tick handler is attached only
    /// one time.
    /// </summary>
    private void StartAutoScrollTimer()
    {
        if (_autoScrollTimer == null)
        {
            // Render priority with a 5 ms interval lets ticks run about as often as the dispatcher
            // allows during a drag.
            _autoScrollTimer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromMilliseconds(5)
            };
            _autoScrollTimer.Tick += AutoScrollTimer_Tick;
        }
        _autoScrollTimer.Start();
    }

    private void StopAutoScrollTimer()
    {
        _autoScrollTimer?.Stop();
    }

    /// <summary>
    /// Scrolls the enclosing ScrollViewer in the direction set from the mouse position and moves
    /// the drag preview along, so the drag continues while the mouse rests near an edge.
    /// </summary>
    private void AutoScrollTimer_Tick(object? sender, EventArgs e)
    {
        // Ticks do nothing unless a drag is active and the mouse is inside one of the edge
        // margins.
        if (!_isDragging || (_scrollDirectionX == 0 && _scrollDirectionY == 0))
        {
            return;
        }

        var scrollViewer = FindParentScrollViewer();
        if (scrollViewer == null)
        {
            return;
        }

        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + _scrollDirectionX);
        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + _scrollDirectionY);
        // Scrolling moves the canvas under a still mouse and raises no MouseMove, so the drag
        // target is recalculated from the stored screen point.
        UpdateDragPosition(this.PointFromScreen(_lastMouseScreenPos));
    }

    /// <summary>
    /// Walks up the visual parents and returns the nearest ScrollViewer, or null if there is none,
    /// in which case auto-scroll stays off.
    /// </summary>
    private ScrollViewer? FindParentScrollViewer()
    {
        DependencyObject element = this;
        while (element != null)
        {
            element = VisualTreeHelper.GetParent(element);
            if (element is ScrollViewer scrollViewer)
            {
                return scrollViewer;
            }
        }
        return null;
    }
    #endregion
    #region Resize handling

    /// <summary>
    /// Shows the resize preview at the tile's starting extent and fades the tile, so the user sees
    /// old and proposed sizes together.
    /// </summary>
    private void TileControl_ResizeStarted(object? sender, NorrorelDashboardTileResizeStartEventArgs e)
    {
        if (sender is NorrorelDashboardTileControl tileControl)
        {
            // The start extent is the tile's current placement, so it begins as valid.
            _isValidResizePosition = true;

            // Position resize preview at start location
            _resizePreview.Visibility = Visibility.Visible;

            // Bring resize preview to front of original tile
            Panel.SetZIndex(_resizePreview, 998);

            // Initial position
            this.UpdateResizePreview(e.StartColumn, e.StartRow,e.StartColumnSpan, 
                e.StartRowSpan, true);

            // Fade the original tile
            tileControl.Opacity = 0.3;
        }
    }

    /// <summary>
    /// Checks each proposed extent against bounds and the other tiles and colours the preview to
    /// match.
    /// </summary>
    private void TileControl_ResizePreview(object? sender, NorrorelDashboardTileResizePreviewEventArgs e)
    {
        if (sender is NorrorelDashboardTileControl tileControl && tileControl.TileData != null)
        {
            // Check if resize position is valid
            this._isValidResizePosition = this.CanPlaceTile(tileControl.TileData,
                e.NewColumn, e.NewRow, e.NewColumnSpan, e.NewRowSpan);

            // Update preview position
            this.UpdateResizePreview(e.NewColumn, e.NewRow, 
                e.NewColumnSpan, e.NewRowSpan, _isValidResizePosition);
        }
    }

    /// <summary>
    /// Checks placement again rather than trusting _isValidResizePosition; an invalid result leaves
    /// the tile's values unchanged.
    /// </summary>
    private void TileControl_ResizeCompleted(object? sender, NorrorelDashboardTileResizeEventArgs e)
    {
        if (sender is NorrorelDashboardTileControl tileControl && tileControl.TileData != null)
        {
            var tile = tileControl.TileData;

            // Hide preview
            _resizePreview.Visibility = Visibility.Collapsed;

            // Restore tile opacity
            tileControl.Opacity = 1;

            // Only apply if valid
            if (CanPlaceTile(tile, e.NewColumn, e.NewRow, e.NewColumnSpan, e.NewRowSpan))
            {
                tile.Column = e.NewColumn;
                tile.Row = e.NewRow;
                tile.ColumnSpan = e.NewColumnSpan;
                tile.RowSpan = e.NewRowSpan;
            }

            // Update position (will move back if invalid)
            UpdateTilePosition(tileControl, tile);
            // Refreshes the tile's content after its size may have changed.
            tileControl.UpdateTileContent();
            _isValidResizePosition = false;
        }
    }
    /// <summary>
    /// Same snapping as the drop indicator: grid values times cell size, with green or red brushes.
    /// </summary>
    private void UpdateResizePreview(int column,
        int row, int columnSpan, int rowSpan, bool isValid)
    {
        Canvas.SetLeft(_resizePreview, column * _cellWidth);
        Canvas.SetTop(_resizePreview, row * _cellHeight);
        _resizePreview.Width = columnSpan * _cellWidth;
        _resizePreview.Height = rowSpan * _cellHeight;

        // Update brushes based on validity
        if (isValid)
        {
            _resizePreview.Background = ValidDropBackground;
            _resizePreview.BorderBrush = ValidDropBorder;
        }
        else
        {
            _resizePreview.Background = InvalidDropBackground;
            _resizePreview.BorderBrush = InvalidDropBorder;
        }
    }
    #endregion

    /// <summary>
    /// Leaving the visual tree unregisters from the settings object, so an unloaded panel stops
    /// taking part in it.
    /// </summary>
    private void DashboardPanel_Unloaded(object sender, RoutedEventArgs e)
    {
        // Unregister from the binding without resetting the UserControl to its default DataContext
        this.UserSettings?.Unregister(this, false);
    }

    #region UserSetting
    /// <summary>
    /// Serialises the context's tiles as JSON; it depends on DashboardContext being set.
    /// </summary>
    public string ReadUserSettingsFromControl()
    {
        return DashboardContext.Tiles.ToJson();
    }

    /// <summary>
    /// Settings that deserialise to null are ignored. Otherwise the new collection goes to the
    /// context and reaches this control through the link made in DashboardContextChanged.
    /// </summary>
    public void ApplyUserSettingsToControl(string settings)
    {
        var tiles = settings.FromJson<NorrorelDashboardTileCollection>();
        if (tiles != null)
        {
            DashboardContext.Tiles = tiles;
        }
    }

    public IControlUserSetting? UserSettings
    {
        get => (IControlUserSetting?)GetValue(UserSettingsProperty);
        set => SetValue(UserSettingsProperty, value);
    }

    /// <summary>
    /// The change callback moves this panel's registration from the old settings object to the new
    /// one.
    /// </summary>
    public static readonly DependencyProperty UserSettingsProperty =
        DependencyProperty.Register(nameof(UserSettings), typeof(IControlUserSetting), typeof(NorrorelDashboardPanelControl), new PropertyMetadata(null, OnUserSettingsChanged));

    /// <summary>
    /// Unregisters from the old object before registering with the new, so the panel is never
    /// registered with both; here true is passed, unlike the false in the Unloaded handler.
    /// </summary>
    private static void OnUserSettingsChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
    {
        // Unregister from the old setting and register with the new one
        (e.OldValue as IControlUserSetting)?.Unregister((NorrorelDashboardPanelControl)s, true);
        (e.NewValue as IControlUserSetting)?.Register((NorrorelDashboardPanelControl)s);
    }
    #endregion
}
