/*
 * Keeps several NorrorelGridControl instances aligned: matching columns share one width, the total
 * width of visible left-fixed columns is kept equal across grids, and horizontal scrolling is
 * mirrored. Grids are announced with IncrementSyncedGridsCount and then handed over with Add, and
 * syncing starts only on the Add that makes both counts equal. Columns are matched by their
 * translated token text and grouped only when every grid has a match. The _isSyncing and
 * _isScrollSyncing flags are cleared during a syncing pass, so width and offset changes made by
 * the syncer itself are not synced again. Dispose detaches the columns and the scroll handlers and
 * clears the sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;

namespace Norrorel.Framework.Frontend.WpfControls.Controls;

public class NorrorelGridSyncer : IDisposable
{
    /// <summary>
    /// Grids handed over through Add; all column, fixed-width and scroll work iterates this set.
    /// </summary>
    private readonly HashSet<NorrorelGridControl> _syncedGridControls;
    /// <summary>
    /// Key is a column's translated token text; the value holds the matching column of each grid,
    /// so one width change can be copied to all of them.
    /// </summary>
    private readonly Dictionary<string, HashSet<NorrorelGridColumn>> _syncedColumnsDic;
    /// <summary>
    /// ScrollViewers found inside the grids, whose horizontal offsets are kept equal.
    /// </summary>
    private readonly HashSet<ScrollViewer> _syncedScrollViewers;

    /// <summary>
    /// Number of announced grids, compared with _initializationCount by AllGridsAreLoaded.
    /// </summary>
    private int _syncedGridCount;
    private int _initializationCount;
    /// <summary>
    /// False until the initial width equalization is done, so the Width assignments made by
    /// SetTotalFixedWidth are not treated as user resizes.
    /// </summary>
    private bool _isSyncing;
    private bool _isScrollSyncing;

    #region Constructor
    public NorrorelGridSyncer()
    {
        _syncedGridCount = 0;
        _initializationCount = 0;
        _syncedGridControls = new HashSet<NorrorelGridControl>();
        _syncedColumnsDic = new Dictionary<string, HashSet<NorrorelGridColumn>>();
        _syncedScrollViewers = new HashSet<ScrollViewer>();

        // Caps the width of a left-fixed column that becomes visible; 1.5 times this value (180 by
        // default) decides whether its width is taken from the widest other fixed column.
        MaxWidthInsertedColumn = 120;

        // These three settings are read only in OnAllGridsLoaded, so changing them after all grids
        // are loaded has no effect.
        IsColumnSyncing = true;
        IsScrollBarSyncing = true;
        ShowOnlyOneHorizontalScrollBar = false;
    }
    #endregion

    #region Properties

    public double MaxWidthInsertedColumn { get; set; }

    public bool IsColumnSyncing { get; set; }

    public bool IsScrollBarSyncing { get; set; }

    public bool ShowOnlyOneHorizontalScrollBar { get; set; }

    #endregion

    #region Methods

    public void IncrementSyncedGridsCount() => _syncedGridCount++;

    /// <summary>
    /// This uses exact equality: with 3 announced grids it turns true on the third Add and false
    /// again on a fourth.
    /// </summary>
    public bool AllGridsAreLoaded => _initializationCount == _syncedGridCount;

    /// <summary>
    /// A grid already in the set is not added twice, but the counter still rises, so adding a grid
    /// twice can make the counts match early or never.
    /// </summary>
    public void Add(NorrorelGridControl gridControl)
    {
        _syncedGridControls.Add(gridControl);
        _initializationCount++;
        if (AllGridsAreLoaded)
        {
            OnAllGridsLoaded();
        }
    }

    private void OnAllGridsLoaded()
    {
        if (IsColumnSyncing)
        {
            InitializeColumnSync();
            SetTotalFixedWidth();
            _isSyncing = true;
        }

        if (IsScrollBarSyncing)
        {
            InitScrollSync(ShowOnlyOneHorizontalScrollBar);
            _isScrollSyncing = true;
        }
    }

    /// <summary>
    /// A null token text makes AddColumnToSync skip the column, and IsMatch never matches an empty
    /// one.
    /// </summary>
    private static string SyncProperty(NorrorelGridColumn column) => column.TranslateToken.TokenTranslatedValue;

    private static bool IsMatch(NorrorelGridColumn first, NorrorelGridColumn second)
    {
        string syncFirst = SyncProperty(first);
        string syncSecond = SyncProperty(second);
        return !string.IsNullOrEmpty(syncFirst) && !string.IsNullOrEmpty(syncSecond) && string.Compare(syncFirst, syncSecond, StringComparison.InvariantCulture) == 0;
    }

    #region Column Sync

    internal void InitializeColumnSync()
    {
        if (AllGridsAreLoaded)
        {
            _syncedGridControls.
                SelectMany(x => x.Columns.OfType<NorrorelGridColumn>()).
                ForEach(AddColumnToSync);
        }
    }


    /// <summary>
    /// GridSyncer is set even on fixed columns and before all grids are loaded, so
    /// RemoveColumnFromSync still recognizes them. A column is grouped only if every grid has a
    /// match: grids A and B both with "Price" give the group {A.Price, B.Price}, but if B has no
    /// "Price" column nothing is grouped.
    /// </summary>
    internal void AddColumnToSync(NorrorelGridColumn column)
    {
        if (column == null || SyncProperty(column) == null)
        {
            return;
        }

        column.GridSyncer = this;

        // Don't sync columns while not all grids are loaded and don't sync fixed columns
        if (!AllGridsAreLoaded || column.Fixed == FixedStyle.Left)
        {
            return;
        }

        if (_syncedGridControls.All(g => g.Columns.Any(x => IsMatch(x as NorrorelGridColumn, column))))
        {
            // The key is already grouped: the column joins the set, which ignores it if it is
            // already a member.
            if (_syncedColumnsDic.TryGetValue(SyncProperty(column), out var value))
            {
                value.Add(column);
                return;
            }

            // For the first column of a key, the group is built from the first matching column of
            // each grid, so it already holds that key's column of every grid.
            value = _syncedGridControls.
                Select(g => g.Columns.First(x => IsMatch(x as NorrorelGridColumn, column))).
                OfType<NorrorelGridColumn>().
                ToHashSet();
            _syncedColumnsDic.Add(SyncProperty(column), value);
        }
    }

    /// <summary>
    /// The whole group for the key is removed, not just this column, so the matching columns of the
    /// other grids stop syncing as well.
    /// </summary>
    internal void RemoveColumnFromSync(NorrorelGridColumn column)
    {
        if (column?.GridSyncer == null)
        {
            return;
        }

        column.GridSyncer = null;

        // Fixed columns are not synced
        if (column.Fixed == FixedStyle.Left)
        {
            return;
        }

        _syncedColumnsDic.Remove(SyncProperty(column));
    }

    /// <summary>
    /// While _isSyncing is false, which is before all grids are loaded or during a pass, width
    /// changes are ignored. Clearing it here keeps the Width assignments below from coming back
    /// into this method.
    /// </summary>
    internal void ColumnWidthChanged(NorrorelGridControl gridControl, NorrorelGridColumn column)
    {
        if (_isSyncing)
        {
            _isSyncing = false;

            // Handle the left fixed columns, they all have to have the same width
            if (column.Fixed == FixedStyle.Left)
            {
                TotalFixedWidthChangedByColumnResize(gridControl);
            }
            else
            {
                SyncColumn(column);
            }
            _isSyncing = true;
        }
    }

    /// <summary>
    /// The new width is copied to every column in the group, including the source column itself.
    /// </summary>
    private void SyncColumn(NorrorelGridColumn column)
    {
        string syncProperty = SyncProperty(column);
        if (string.IsNullOrEmpty(syncProperty) || !_syncedColumnsDic.ContainsKey(syncProperty))
        {
            return;
        }

        foreach (NorrorelGridColumn syncedColumn in _syncedColumnsDic[syncProperty])
        {
            syncedColumn.Width = column.Width;
        }
    }

    #endregion

    #region Fixed Width Sync

    /// <summary>
    /// Adds up the header widths of the visible left-fixed columns; DefaultIfEmpty makes the total
    /// 0 when there are none.
    /// </summary>
    private double CalculateTotalFixedWidth(NorrorelGridControl grid) => 
        grid.Columns.Where(x => x.Visible && x.Fixed == FixedStyle.Left).Select(x => x.ActualHeaderWidth).DefaultIfEmpty().Sum();

    /// <summary>
    /// The delta is added to the current Width value; a null column is skipped, so a grid without a
    /// spacer candidate keeps its width.
    /// </summary>
    private void AdjustColumnWidth(GridColumn column, double deltaWidth)
    {
        if (column != null)
        {
            column.Width = new GridColumnWidth(column.Width.Value + deltaWidth);
        }
    }

    /// <summary>
    /// The spacer is the last visible left-fixed column that can still grow (below MaxWidth) or
    /// shrink (above MinWidth).
    /// </summary>
    private GridColumn GetSpacerColumn(NorrorelGridControl grid, bool growing)
    {
        return growing ? 
            grid.Columns.LastOrDefault(x => x.Fixed == FixedStyle.Left && x.Visible && x.ActualHeaderWidth < x.MaxWidth) : 
            grid.Columns.LastOrDefault(x => x.Fixed == FixedStyle.Left && x.Visible && x.ActualHeaderWidth > x.MinWidth);
    }

    /// <summary>
    /// Changes the size of all grids to one size for sync
    /// </summary>
    private void SetTotalFixedWidth()
    {
        // Grids are widened to match the widest one: with fixed totals of 300, 250 and 200, the
        // second grid's spacer gains 50 and the third's gains 100. Wider grids are never shrunk.
        if (AllGridsAreLoaded)
        {
            var maxWidthGridColumns = _syncedGridControls.
                Select(x => new
                {
                    Grid = x,
                    TotalFixedWidth = CalculateTotalFixedWidth(x)
                }).
                OrderByDescending(x => x.TotalFixedWidth).
                ToList();

            if (maxWidthGridColumns.Any())
            {
                double maxWidth = maxWidthGridColumns.First().TotalFixedWidth;
                foreach (var gridWidth in maxWidthGridColumns)
                {
                    if (gridWidth.TotalFixedWidth < maxWidth)
                    {
                        AdjustColumnWidth(GetSpacerColumn(gridWidth.Grid, true), maxWidth - gridWidth.TotalFixedWidth);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Changes the width of the spacing column that occurs by changing the column sizes by the user
    /// </summary>
    /// <param name="gridControl"></param>
    private void TotalFixedWidthChangedByColumnResize(NorrorelGridControl gridControl)
    {
        // Only a resize that happens while the mouse is captured inside this grid, such as a user
        // dragging a header, is passed on to the other grids.
        if (!gridControl.IsMouseCaptureWithin)
        {
            return;
        }

        // The resized grid's total becomes the target. If another grid is at 300 and the target is
        // 320, its growing spacer gains 20; at 340, a shrinking spacer is picked and loses 20. The
        // source grid is equal to itself and is skipped.
        double totalFixedWidth = CalculateTotalFixedWidth(gridControl);
        
        foreach (var grid in _syncedGridControls)
        {
            double curFixedWidth = CalculateTotalFixedWidth(grid);
            if (totalFixedWidth != curFixedWidth)
            {
                AdjustColumnWidth(GetSpacerColumn(grid, totalFixedWidth > curFixedWidth), totalFixedWidth - curFixedWidth);
            }
        }
    }

    #endregion

    #region Column Visiblity

    /// <summary>
    /// Returns false only when a left-fixed column change leaves no visible left-fixed column in
    /// the grid, and true in every other case.
    /// </summary>
    internal bool ColumnVisibilityChanged(NorrorelGridControl grid, NorrorelGridColumn column)
    {
        if (column.Fixed == FixedStyle.Left)
        {
            // When the first Fixed width column is changed the processing is now done
            if (grid.Columns.Any(x => x.Visible && x.Fixed == FixedStyle.Left))
            {
                TotalFixedWidthChangedByColumnVisibility(grid, column);
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A hidden column's width goes to the spacer, so the fixed total stays the same. The hidden
    /// column is not Visible, so it is never picked as its own spacer.
    /// </summary>
    private void TotalFixedWidthChangedByColumnVisibility(NorrorelGridControl grid, NorrorelGridColumn column)
    {
        _isSyncing = false;

        if (!column.Visible)
        {
            AdjustColumnWidth(GetSpacerColumn(grid, true), column.ActualHeaderWidth);
        }
        else
        {
            GridColumn curSpacer = grid.Columns.Where(x => x.Fixed == FixedStyle.Left && x.Visible && x != column).OrderByDescending(x => x.ActualHeaderWidth).FirstOrDefault();
            // Example with the default 120: the widest other column is 300 and the shown column
            // has a Width of 150. Then newColWidth is 120, newSpaceWidth is max(120, 180) = 180,
            // and deltaWidth is 120. The column changes by -30 to 120 and the spacer by -120 to
            // 180.
            if (curSpacer != null && curSpacer.ActualHeaderWidth > 1.5 * MaxWidthInsertedColumn)
            {
                double newColWidth = Math.Min(MaxWidthInsertedColumn, column.ActualWidth);
                double newSpaceWidth = Math.Max(MaxWidthInsertedColumn, curSpacer.ActualHeaderWidth-newColWidth);
                double deltaWidth = curSpacer.ActualHeaderWidth-newSpaceWidth;
                AdjustColumnWidth(column, deltaWidth-column.ActualWidth);
                AdjustColumnWidth(curSpacer, -deltaWidth);
            }
            else
            {
                // If the widest other column is not wide enough, the shown column is only capped
                // (a width of 200 shrinks by 80 to 120), and the other grids are then widened to
                // match.
                double newWidth = MaxWidthInsertedColumn - column.ActualHeaderWidth;
                if (newWidth < 0)
                {
                    AdjustColumnWidth(column, newWidth);
                }

                SetTotalFixedWidth();
            }
        }
        _isSyncing = true;
    }

    #endregion

    #region Scroll Bar Handling

    /// <summary>
    /// Takes the first ScrollViewer that LayoutHelper.FindElement finds in the grid and attaches
    /// the handler; a grid without one gives null.
    /// </summary>
    private ScrollViewer InitScrollViewer(NorrorelGridControl grid)
    {
        var scrollViewer = LayoutHelper.FindElement(grid, element => element is ScrollViewer) as ScrollViewer;

        if (scrollViewer != null)
        {
            scrollViewer.ScrollChanged += ScrollViewerOnScrollChanged;
        }

        return scrollViewer;
    }

    private void InitScrollSync(bool hideAllButOne)
    {
        _syncedScrollViewers.Clear();
        // Grids without a ScrollViewer give null, which is left out of the set.
        _syncedScrollViewers.AddRange(_syncedGridControls.Select(InitScrollViewer).Where(scrollViewer => scrollViewer != null));

        // Every horizontal scroll bar but the last one in the set's enumeration is hidden; the
        // hidden viewers still follow through the mirrored offsets.
        if (hideAllButOne && _syncedScrollViewers.Count > 0)
        {
            _syncedScrollViewers.Take(_syncedScrollViewers.Count - 1).ForEach(scrollViewer =>
            {
                scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            });
        }
    }

    private void ScrollViewerOnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        ScrollViewer changedScrollViewer = (ScrollViewer)sender;
        // Changes with no horizontal movement, such as vertical scrolling, are not mirrored.
        if (Math.Abs(e.HorizontalChange) < 0.0001)
        {
            return;
        }

        if (_isScrollSyncing)
        {
            _isScrollSyncing = false;

            foreach (ScrollViewer scrollBar in _syncedScrollViewers)
            {
                if (!ReferenceEquals(scrollBar, changedScrollViewer))
                {
                    // Each other viewer is moved to the changed viewer's absolute offset, not by
                    // the delta, so all viewers end at the same position.
                    scrollBar.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
            }
        }

        // The flag is set back to true after every horizontal change, even when no mirroring pass
        // ran.
        _isScrollSyncing = true;
    }

    #endregion

    #region IDisposable

    public void Dispose()
    {
        // make sure we don't get one of the NorrorelGridColumns from another grid control
        _syncedGridControls.SelectMany(grid => grid.Columns.OfType<NorrorelGridColumn>())
            .Where(column => column.GridSyncer != null)
            .ForEach(RemoveColumnFromSync);

        // Only the load counter is reset below; the announced count from IncrementSyncedGridsCount
        // and the settings stay as they are.
        _syncedGridControls.Clear();
        _syncedColumnsDic.Clear();
        _syncedScrollViewers.Where(scrollViewer => scrollViewer != null)
            .ForEach(scrollViewer => { scrollViewer.ScrollChanged -= ScrollViewerOnScrollChanged; });

        _syncedScrollViewers.Clear();
        _initializationCount = 0;
    }

    #endregion
    #endregion
}
