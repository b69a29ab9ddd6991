/*
 * Wires DevExpress grid views to the framework's column metadata: it forwards cell edits to the
 * per-field callbacks, builds and adjusts the column, band and cell context menus, prepares
 * editors when they open, and builds the footer template. Edits go through the Changing handler
 * first, which can commit or close the editor, then through the Changed handler, which cleans up
 * the value before the edited callback sees it. AddColumnCustomizations must run before menus
 * open, because OnShowGridMenu only toggles or moves the items it finds by name
 * ("FreezeColumnLeft", "UnFreezeColumn", "ShowAutoFilterRow" and so on). The only shared state is
 * LastCellValueChangedTask, which every non-scan edit overwrites.
 */
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.ViewModelFunctions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Footer;
using Norrorel.Framework.Frontend.WpfControls.Controls.Menu;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.UserSettings;
using DevExpress.Data;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Grid.Themes;
using Microsoft.Win32;
using System.Windows.Threading;

namespace Norrorel.Framework.Frontend.WpfControls.Controls.GridControl;

/// <summary>
/// Stateless apart from LastCellValueChangedTask; every member is static and most are extension
/// methods constrained to views that are both GridDataViewBase and INorrorelGridView.
/// </summary>
public static class NorrorelGridViewHelper
{
    public const int BestFitMaxRowCount = 1000;

    /// <summary>
    /// Event-handler entry point that cannot return a Task, so it awaits the async work itself and
    /// sends any exception to ExceptionHandler. Without the try/catch, an exception escaping an
    /// async void method would be rethrown on the synchronization context instead of being handled
    /// here.
    /// </summary>
    public static async void OnCellValueChanging<TView>(this TView view, ColumnBase? column, object? row, object? oldValue, object? newValue) where TView : GridDataViewBase, INorrorelGridView
    {
        try
        {
            await OnCellValueChangingAsync(view, column, row, oldValue, newValue);
        }
        catch (Exception ex)
        {
            ExceptionHandler.Handle(ex);
        }
    }

    /// <summary>
    /// Runs before the value is stored, so the callback sees the new and old values side by side.
    /// It only acts on NorrorelGridColumn columns in a data row.
    /// </summary>
    public static async Task OnCellValueChangingAsync<TView>(TView view, ColumnBase? column, object? row, object? oldValue, object? newValue) where TView : GridDataViewBase, INorrorelGridView
    {
        // Edits on rows that are not data rows, such as group rows or special rows, are ignored
        // because there is no bound item to report.
        if (view.GridControl.IsDataRowHandle(view.FocusedRowHandle) == false)
        {
            return;
        }

        if (column is not Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn norrorelGridColumn)
        {
            return;
        }

        // A value that did not actually change raises no callback, so re-selecting the same lookup
        // value or retyping the same text is a no-op.
        if (Equals(oldValue, newValue))
        {
            return;
        }

        if (norrorelGridColumn.NorrorelGridField.OnGridCellsUserEditing != null)
        {
            // The callback always gets a one-element list here; the list shape lets the same
            // callback type also serve multi-row edits that report several cells at once.
            await norrorelGridColumn.NorrorelGridField.OnGridCellsUserEditing(
                new List<RowCellValue>() { new RowCellValue(row, newValue, oldValue) });
        }

        // Lookup selections are posted to the row and the editor is closed at once, so the chosen
        // value is stored without waiting for the user to leave the cell.
        if (norrorelGridColumn.NorrorelGridField.FieldType == NorrorelGridFieldType.LookUpEdit)
        {
            view.PostEditor();
            view.CloseEditor();
        }

        // Check and scan editors are closed without an explicit post; the value is left to the
        // grid's normal commit on close.
        if (norrorelGridColumn.NorrorelGridField.FieldType == NorrorelGridFieldType.CheckEdit ||
            norrorelGridColumn.NorrorelGridField.FieldType == NorrorelGridFieldType.ScanEdit)
        {
            view.CloseEditor();
        }

        // A SpinEditText column shows a different editor per row, so the row's own data type, read
        // through TypeBindingPath, decides whether to post immediately.
        if (norrorelGridColumn.NorrorelGridField.FieldType == NorrorelGridFieldType.SpinEditText)
        {
            // The value found at TypeBindingPath must be a boxed NorrorelDataType or null; null
            // falls back to None, which matches none of the types below, so nothing is posted.
            var dataType = (NorrorelDataType)(row.GetNestedPropValue(norrorelGridColumn.NorrorelGridField.TypeBindingPath) ?? NorrorelDataType.None);
            // Only Bool and the four list types post at once; free text and numbers keep editing
            // until the editor closes, so a half-typed value is not stored.
            if (dataType == NorrorelDataType.Bool || dataType == NorrorelDataType.TextFieldList || dataType == NorrorelDataType.NumericFieldList || dataType == NorrorelDataType.PriceFieldList || dataType == NorrorelDataType.MultiLanguageTextFieldList)
            {
                view.PostEditor();
            }
        }
    }

    /// <summary>
    /// Holds the task started by the most recent OnCellValueChanged call, replaced on each non-scan
    /// edit, so other code can await the latest edited-callback work; earlier tasks are not kept.
    /// </summary>
    public static Task LastCellValueChangedTask = Task.CompletedTask;

    /// <summary>
    /// Synchronous entry point: it starts the async work, stores it in LastCellValueChangedTask and
    /// returns without waiting.
    /// </summary>
    public static void OnCellValueChanged<TView>(this TView view, ColumnBase? column, object row, object? oldValue, object? newValue) where TView : GridDataViewBase, INorrorelGridView
    {
        // Scan-edit columns are skipped completely here, so their OnGridCellsUserEdited callback
        // is never raised through this path and LastCellValueChangedTask keeps its previous task.
        if (column is Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn &&
            ((column as Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn)!.NorrorelGridField.FieldType == NorrorelGridFieldType.ScanEdit))
        {
            return;
        }

        LastCellValueChangedTask = HandleCellValueChangedAsync();

        // Local wrapper so the stored task never faults: any exception is passed to
        // ExceptionHandler and the task still completes normally.
        async Task HandleCellValueChangedAsync()
        {
            try
            {
                await OnCellValueChangedAsync(view, column, row, oldValue, newValue);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }
    }

    private static async Task OnCellValueChangedAsync<TView>(
        TView view,
        ColumnBase? column,
        object row,
        object? oldValue,
        object? newValue) where TView : GridDataViewBase, INorrorelGridView
    {
        // A read-only active editor means the change was not a user edit, so no callback is
        // raised; when there is no active editor the check passes and processing continues.
        if (view.ActiveEditor?.IsReadOnly ?? false)
        {
            return;
        }

        if (view.GridControl.IsDataRowHandle(view.FocusedRowHandle) == false)
        {
            return;
        }

        if (column is not Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn norrorelGridColumn)
        {
            return;
        }

        // Only the new value is sanitized; oldValue is passed through as the grid reported it.
        var sanitizedValue = SanitizeNewValue(norrorelGridColumn, newValue);

        if (norrorelGridColumn.NorrorelGridField.OnGridCellsUserEdited != null)
        {
            await norrorelGridColumn.NorrorelGridField.OnGridCellsUserEdited(new List<RowCellValue>() { new RowCellValue(row, sanitizedValue, oldValue) });
        }
    }

    /// <summary>
    /// Normalizes spin-editor values to numbers before they reach the edited callback; values from
    /// all other field types are returned unchanged.
    /// </summary>
    private static object? SanitizeNewValue(Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn column, object? newValue)
    {
        var gridField = column.NorrorelGridField;
        if (gridField.FieldType == NorrorelGridFieldType.SpinEdit)
        {
            if (gridField.IsInteger)
            {
                // The double-to-int cast truncates toward zero, so 3.7 becomes 3 and -2.9 becomes
                // -2; a null result from ToNullableDouble stays null.
                newValue = (int?)newValue.ToNullableDouble();
            }
            else
            {
                newValue = newValue.ToNullableDouble();
            }
        }

        return newValue;
    }

    /// <summary>
    /// Adjusts the DevExpress menu each time it opens: band menus get freeze items matching the
    /// band state, column and cell menus get copy, replace and field-defined items, and every menu
    /// is scaled by the current zoom.
    /// </summary>
    public static void OnShowGridMenu<TView>(this TView view, GridMenuEventArgs args) where TView : GridDataViewBase, INorrorelGridView
    {
        var menuInfo = args.MenuInfo as GridBandMenuInfo;

        // Band menu items exist only on TableView, which is why the collection is read through a
        // TableView cast and skipped for other views.
        if (menuInfo != null && args.MenuType is GridMenuType.Band)
        {
            var band = menuInfo.Band as NorrorelGridControlBand;
            var barButtonItems = (view as TableView)?.BandMenuCustomizations.OfType<BarButtonItem>().ToList();
            if (band != null && barButtonItems != null)
            {
                // SingleOrDefault requires the item names to be unique in the collection; two
                // items with the same name would throw InvalidOperationException.
                var freezeLeftAction = barButtonItems.SingleOrDefault(x => x.Name == "FreezeBandLeft");
                if (freezeLeftAction != null)
                {
                    // IsFixed is nullable: true shows only Unfreeze, false shows only Freeze, and
                    // null hides both, because "null is false" and "null ?? false" are both false.
                    freezeLeftAction.IsVisible = band.IsFixed is false;
                }

                var unFreezeAction = barButtonItems.SingleOrDefault(x => x.Name == "UnFreezeBand");
                if (unFreezeAction != null)
                {
                    unFreezeAction.IsVisible = band.IsFixed ?? false;
                }
            }
        }

        // From here on the menu must belong to a framework column with field metadata; band menus
        // on non-framework columns return after their freeze items were set above.
        Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn? column = args.MenuInfo.Column as Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn;
        if (column is null || column.NorrorelGridField is null)
        {
            return;
        }

        if (args.MenuType == GridMenuType.Column)
        {
            var barButtonItems = view.ColumnMenuCustomizations.OfType<BarButtonItem>().ToList();

            // When the grid has bands, freezing is handled per band, so both column freeze items
            // are hidden regardless of the column's state.
            if (view.GridControl.Bands.Any())
            {
                var freezeLeftColumn = barButtonItems.SingleOrDefault(x => x.Name == "FreezeColumnLeft");
                if (freezeLeftColumn != null)
                {
                    freezeLeftColumn.IsVisible = false;
                }

                var unFreezeColumn = barButtonItems.SingleOrDefault(x => x.Name == "UnFreezeColumn");
                if (unFreezeColumn != null)
                {
                    unFreezeColumn.IsVisible = false;
                }
            }
            else
            {
                var freezeLeftColumn = barButtonItems.SingleOrDefault(x => x.Name == "FreezeColumnLeft");
                if (freezeLeftColumn != null)
                {
                    freezeLeftColumn.IsVisible = column.NorrorelGridField.IsFixed is false;
                }

                var unFreezeColumn = barButtonItems.SingleOrDefault(x => x.Name == "UnFreezeColumn");
                if (unFreezeColumn != null)
                {
                    unFreezeColumn.IsVisible = column.NorrorelGridField.IsFixed ?? false;
                }

                if (view.GridControl.GridContext.EnableHideUnhideAutoFilterRow)
                {
                    var menuItems = args.MenuInfo.Menu.ItemLinks;
                    // The two auto-filter items are moved to sit directly after the SearchPanel
                    // item, Show first and Hide second; without a SearchPanel item they keep their
                    // original position.
                    var searchPanelIndex = menuItems.FindIndex(x => x.BarItemName == "SearchPanel");
                    if (searchPanelIndex != -1)
                    {
                        RepositionAutoFilterRowButton(args, "ShowAutoFilterRow", searchPanelIndex + 1);
                        RepositionAutoFilterRowButton(args, "HideAutoFilterRow", searchPanelIndex + 2);
                    }

                    // Filter should only be displayed after clicking on disable button
                    var showAutoFilterRow = barButtonItems.SingleOrDefault(x => x.Name == "ShowAutoFilterRow");
                    if (showAutoFilterRow != null)
                    {
                        // Exactly one of Show and Hide is visible at a time, chosen from
                        // GridContext.ShowAutoFilterRow; if the option is disabled both keep the
                        // hidden state set in AddColumnCustomizations.
                        showAutoFilterRow.IsVisible = view.GridControl.GridContext.ShowAutoFilterRow is false;
                    }

                    var hideAutoFilterRow = barButtonItems.SingleOrDefault(x => x.Name == "HideAutoFilterRow");
                    if (hideAutoFilterRow != null)
                    {
                        hideAutoFilterRow.IsVisible = view.GridControl.GridContext.ShowAutoFilterRow is true;
                    }
                }
            }

            // The copy item adds its own separator, so the replace item only adds one when the
            // copy item was not shown; either way the custom group starts with one separator.
            var isCopyColumnVisible = ShowCopyColumnIfNeeded(view.GridControl, column, args.Customizations);
            ShowReplaceButtonIfNeeded(view.GridControl, column, args.Customizations, !isCopyColumnVisible);
            // Field-defined menu items are filtered to those meant for columns; the same field's
            // cell-only items appear in the RowCell branch below.
            ApplyContextMenuItems(view, args, column.NorrorelGridField?.ContextMenuItems.Where(x => x.ContextMenuItemType.IsForColumn()));
        }

        if (args.MenuType == GridMenuType.RowCell)
        {
            var isCopyColumnVisible = ShowCopyColumnIfNeeded(view.GridControl, column, args.Customizations);
            ShowReplaceButtonIfNeeded(view.GridControl, column, args.Customizations, !isCopyColumnVisible);
            ApplyContextMenuItems(view, args, column.NorrorelGridField?.ContextMenuItems.Where(x => x.ContextMenuItemType.IsForCell()));
        }

        // The menu is scaled by the zoom factor divided by 100 so it matches the zoomed content it
        // opens over.
        var zoomFactor = Zoomer.GetInstance(null).ZoomFactor;
        args.MenuInfo.Menu.RenderTransform = new ScaleTransform(zoomFactor / 100, zoomFactor / 100);
    }

    /// <summary>
    /// Moves a link by removing and reinserting it; the index is taken after removal, so it counts
    /// positions among the remaining links.
    /// </summary>
    private static void RepositionAutoFilterRowButton(GridMenuEventArgs args, string buttonName, int index)
    {
        var barButtonItemLink = args.MenuInfo.Menu.ItemLinks.OfType<BarButtonItemLink>().SingleOrDefault(x => x.BarItemName == buttonName);
        if (barButtonItemLink != null)
        {
            args.MenuInfo.Menu.ItemLinks.Remove(barButtonItemLink);
            args.MenuInfo.Menu.ItemLinks.Insert(index, barButtonItemLink);
        }
    }

    private static void ApplyContextMenuItems<TView>(TView view, GridMenuEventArgs args, IEnumerable<NorrorelMenuItem>? contextMenuItems) where TView : GridDataViewBase, INorrorelGridView
    {
        // Selected items are passed as a delegate, so commands read the selection when they run
        // rather than when the menu was built.
        new NorrorelMenuControlBuilder().AddChildren(args.Customizations, contextMenuItems?.ToList(), null, () => view.GridControl.SelectedItems, ToolBarStyle.Default);
    }

    /// <summary>
    /// Adds the "ReplaceValues" button only when NorrorelGridReplaceButtonHelper allows it for this
    /// column; clicks are handled by that helper's ReplaceClicked.
    /// </summary>
    private static void ShowReplaceButtonIfNeeded(NorrorelGridControlBase gridControl, Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn column, BarManagerActionCollection barManagerActionCollection, bool addSeparator = false)
    {
        if (!NorrorelGridReplaceButtonHelper.IsReplaceShown(gridControl, column))
        {
            return;
        }

        var replaceBarButtonItem = new BarButtonItem() { Name = "ReplaceValues" };
        // Text and tooltip are bound to the translation tokens rather than copied, so they follow
        // the token values after the menu is built.
        replaceBarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_Replace.TokenTranslatedValue);
        replaceBarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_Replace.TokenTranslatedTooltip);
        replaceBarButtonItem.Glyph = NorrorelImage.Replace.ToImageSource(NorrorelImageSize.Small);
        replaceBarButtonItem.ItemClick += NorrorelGridReplaceButtonHelper.ReplaceClicked;

        if (addSeparator)
        {
            barManagerActionCollection.Add(new InsertAction() { Element = new BarItemSeparator() });
        }

        barManagerActionCollection.Add(new InsertAction() { Element = replaceBarButtonItem });
    }

    /// <summary>
    /// Returns true only when a copy target exists and the split button was added; the caller uses
    /// this to decide whether another separator is needed.
    /// </summary>
    private static bool ShowCopyColumnIfNeeded(NorrorelGridControlBase gridControl, Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn column, BarManagerActionCollection barManagerActionCollection)
    {
        var copyFromField = column.NorrorelGridField;
        // The helper returns the target fields; an empty list means no copy button, no separator
        // and a false result.
        var copyToFields = NorrorelGridCopyColumnToHelper.IsCopyColumnShown(gridControl, column, copyFromField);
        if (copyToFields.Count != 0)
        {
            var commandBuilder = new CommandBuilder();
            // The button and its popup are built inside the FocusCleaner scope, which is disposed
            // when the block ends, right after the items are inserted.
            using (new UiThreadInvoker().FocusCleaner)
            {
                var barSplitButtonItem = new BarSplitButtonItem() { Name = "CopyColumn" };
                // ActAsDropDown makes a click on the button open the target list instead of
                // running an action of its own.
                barSplitButtonItem.ActAsDropDown = true;
                barSplitButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_CopyColumnTo.TokenTranslatedValue);
                barSplitButtonItem.Glyph = NorrorelImage.Copy.ToImageSource(NorrorelImageSize.Small);
                barSplitButtonItem.IsVisible = true;

                var popupMenu = new PopupMenu();
                var copyColumnContextMenuItems = new NorrorelMenuItemCollection();

                foreach (var pasteToField in copyToFields)
                {
                    // A target inside a band with a non-empty title is labelled "band - field",
                    // for example "Prices - Net"; otherwise only the field title is used.
                    var pasteToFieldName = pasteToField.Band is not null && pasteToField.Band.Token.TokenTranslatedValue.IsNullOrEmpty() is false
                                        ? pasteToField.Band.Token.TokenTranslatedValue + " - " + pasteToField.Token.TokenTranslatedValue
                                        : pasteToField.Token.TokenTranslatedValue;

                    // Each target gets its own async command that copies from the clicked column
                    // into that target over the grid's VisibleItems, so rows hidden by filtering
                    // are taken from the VisibleItems list at click time.
                    var relayCommand = commandBuilder.CreateAsync((_) => new NorrorelGridCopyColumnHelper().CopyColumn(copyFromField, pasteToField, gridControl.VisibleItems)) as RelayCommand;
                    // The command name is the translated "copy to" text followed by the target
                    // label; the cast assumes CreateAsync returns a RelayCommand.
                    relayCommand!.Name = NorrorelTranslateToken.GridControl_CopyColumnTo.TokenTranslatedValue + " " + pasteToFieldName;

                    // The can-execute delegate always returns true, so every listed target stays
                    // enabled.
                    copyColumnContextMenuItems.Add(new NorrorelMenuButton(pasteToFieldName.AsToken(), pasteToField.HeaderImage, relayCommand, () => true));
                }

                new NorrorelMenuControlBuilder().AddChildren(popupMenu.Items, copyColumnContextMenuItems, "CopyColumn", null, ToolBarStyle.Default);
                barSplitButtonItem.PopupControl = popupMenu;

                barManagerActionCollection.Add(new InsertAction() { Element = new BarItemSeparator() });
                barManagerActionCollection.Add(new InsertAction() { Element = barSplitButtonItem });
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs after an editor opens; the work is queued on the view's dispatcher so it happens once
    /// the editor is in place rather than inside the event.
    /// </summary>
    public static void OnEditorShown(GridDataViewBase view, IBaseEdit editor)
    {
        if (view == null || editor == null)
        {
            return;
        }

        view.Dispatcher.InvokeAsync(async () =>
        {
            // Only on the row whose handle equals this fixed value, the text is selected after a
            // 100 ms wait so the first keystroke replaces the content.
            if (view.FocusedRowHandle == -2147483645)
            {
                await Task.Delay(100);
                editor.SelectAll();
            }

            // ActiveEditor is read again when the queued work runs, so the popup opens only if a
            // lookup editor is still active at that moment.
            if (view.ActiveEditor is LookUpEdit lookUpEdit)
            {
                lookUpEdit.ShowPopup();
            }
        });
    }

    /// <summary>
    /// Builds the custom column and band menu items once per view: the early return on a non-empty
    /// collection keeps repeated calls from adding duplicates.
    /// </summary>
    public static void AddColumnCustomizations<TView>(this TView view) where TView : GridDataViewBase, INorrorelGridView
    {
        if (view.ColumnMenuCustomizations.Any() is true)
        {
            return;
        }

        var resetBarButtonItem = new BarButtonItem() { Name = "Reset" };
        resetBarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_ResetLayout.TokenTranslatedValue);
        resetBarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_ResetLayout.TokenTranslatedTooltip);
        resetBarButtonItem.Glyph = NorrorelImage.ResetData.ToImageSource(NorrorelImageSize.Small);
        // Reset restores the grid's initial layout through its user settings; with no grid or no
        // settings the click does nothing.
        resetBarButtonItem.ItemClick += (_, _) => view.GridControl?.UserSettings?.ResetInitialSettingsToControl(view.GridControl);
        view.ColumnMenuCustomizations.Add(resetBarButtonItem);

        var printPreiewBarButtonItem = new BarButtonItem() { Name = "PrintPreview" };
        printPreiewBarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_PrintPreview.TokenTranslatedValue);
        printPreiewBarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_PrintPreview.TokenTranslatedTooltip);
        printPreiewBarButtonItem.Glyph = NorrorelImage.PrintPreview.ToImageSource(NorrorelImageSize.Small);
        printPreiewBarButtonItem.ItemClick += (_, _) => view.ShowPrintPreview(view.GridControl);
        view.ColumnMenuCustomizations.Add(printPreiewBarButtonItem);

        var exportToXlsBarButtonItem = new BarButtonItem() { Name = "ExportXLS" };
        exportToXlsBarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_ExportToExcel.TokenTranslatedValue);
        exportToXlsBarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_ExportToExcel.TokenTranslatedTooltip);
        exportToXlsBarButtonItem.Glyph = NorrorelImage.SpreadsheetDefinition.ToImageSource(NorrorelImageSize.Small);
        exportToXlsBarButtonItem.ItemClick += (_, _) =>
        {
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel files|*.xlsx";
            // Nothing is exported when the dialog is cancelled.
            if (saveFileDialog.ShowDialog() is true)
            {
                // With more than one selected row only the selection is exported; with zero or one
                // selected row the whole grid is exported.
                view.PrintSelectedRowsOnly = view.GridControl.SelectedItems.Count > 1;
                view.GridControl.ExportToXlsx(saveFileDialog.FileName, new NorrorelExcelExportOptions());
            }
        };

        view.ColumnMenuCustomizations.Add(exportToXlsBarButtonItem);

        var exportToOpenXlsBarButtonItem = new BarButtonItem() { Name = "OpenXLS" };
        exportToOpenXlsBarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_OpenInExcel.TokenTranslatedValue);
        exportToOpenXlsBarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_OpenInExcel.TokenTranslatedTooltip);
        exportToOpenXlsBarButtonItem.Glyph = NorrorelImage.SpreadsheetDefinition.ToImageSource(NorrorelImageSize.Small);
        exportToOpenXlsBarButtonItem.ItemClick += (_, _) =>
        {
            // A new GUID per click gives each export its own file in the temp folder, which is
            // then opened with the default program for .xlsx.
            var tempFileName = $"{Path.GetTempPath()}{Guid.NewGuid().ToString()}.xlsx";
            view.PrintSelectedRowsOnly = view.GridControl.SelectedItems.Count > 1;
            view.GridControl.ExportToXlsx(tempFileName, new NorrorelExcelExportOptions());
            NorrorelProcess.Start(tempFileName);
        };

        view.ColumnMenuCustomizations.Add(exportToOpenXlsBarButtonItem);

        var freezeLeftColumnBarButtonItem = new BarButtonItem() { Name = "FreezeColumnLeft" };
        freezeLeftColumnBarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_FreezeLeftColumn.TokenTranslatedValue);
        freezeLeftColumnBarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_FreezeLeftColumn.TokenTranslatedTooltip);
        freezeLeftColumnBarButtonItem.ItemClick += (sender, _) =>
        {
            // The clicked column comes from the menu item's DataContext; if neither menu-info type
            // matches, index 0 is used.
            var visibleIndex = 0;
            if ((sender as BarButtonItem)?.DataContext is GridColumnMenuInfo gridColumnMenuInfo)
            {
                visibleIndex = gridColumnMenuInfo.Column?.VisibleIndex ?? 0;
            }
            else if ((sender as BarButtonItem)?.DataContext is TreeListColumnMenuInfo treeListMenuInfo)
            {
                visibleIndex = ((GridMenuInfo)treeListMenuInfo).Column?.VisibleIndex ?? 0;
            }

            foreach (var column in view.GridControl.Columns.OrderBy(x => x.VisibleIndex))
            {
                // Every framework column at or left of the clicked one is fixed, for example
                // clicking the column at index 2 fixes those at 0, 1 and 2; the field's IsFixed is
                // set too so the menu state in OnShowGridMenu matches.
                if (column.VisibleIndex <= visibleIndex)
                {
                    if (column is not Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn)
                    {
                        continue;
                    }

                    (column as Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn)!.SetValue(Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn.IsFixedProperty, true);
                    var norrorelColumn = column as Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn;
                    if (norrorelColumn?.NorrorelGridField != null)
                    {
                        norrorelColumn.NorrorelGridField.IsFixed = true;
                    }
                }
            }
        };
        view.ColumnMenuCustomizations.Add(freezeLeftColumnBarButtonItem);

        var freezeLeftColumnBarButtonItemUnfreeze = new BarButtonItem() { Name = "UnFreezeColumn" };
        freezeLeftColumnBarButtonItemUnfreeze.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_UnFreezeColumn.TokenTranslatedValue);
        freezeLeftColumnBarButtonItemUnfreeze.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_UnFreezeColumn.TokenTranslatedTooltip);
        freezeLeftColumnBarButtonItemUnfreeze.ItemClick += (_, _) =>
        {
            // Unfreeze ignores which column was clicked and clears the fixed state on every
            // framework column and its field, from the rightmost visible index down.
            foreach (var column in view.GridControl.Columns.OrderByDescending(x => x.VisibleIndex))
            {
                var norrorelColumn = column as Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn;
                norrorelColumn?.SetValue(Norrorel.Framework.Frontend.WpfControls.Controls.GridControlPerf.Column.NorrorelGridColumn.IsFixedProperty, false);
                if (norrorelColumn?.NorrorelGridField != null)
                {
                    norrorelColumn.NorrorelGridField.IsFixed = false;
                }
            }
        };
        view.ColumnMenuCustomizations.Add(freezeLeftColumnBarButtonItemUnfreeze);

        var showAutoFilterRowBarButtonItem = new BarButtonItem() { Name = "ShowAutoFilterRow" };
        showAutoFilterRowBarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_ShowAutoFilterRow.TokenTranslatedValue);
        showAutoFilterRowBarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_ShowAutoFilterRow.TokenTranslatedTooltip);
        showAutoFilterRowBarButtonItem.ItemClick += (a, b) => view.GridControl.GridContext.ShowAutoFilterRow = true;
        // Both auto-filter items start hidden; OnShowGridMenu makes one visible only when the grid
        // context enables hiding and unhiding the filter row.
        showAutoFilterRowBarButtonItem.IsVisible = false;
        view.ColumnMenuCustomizations.Add(showAutoFilterRowBarButtonItem);

        var hideAutoFilterRowBarButtonItem = new BarButtonItem() { Name = "HideAutoFilterRow" };
        hideAutoFilterRowBarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_HideAutoFilterRow.TokenTranslatedValue);
        hideAutoFilterRowBarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_HideAutoFilterRow.TokenTranslatedTooltip);
        hideAutoFilterRowBarButtonItem.ItemClick += (a, b) =>
        {
            // Filters are cleared before the row is hidden so no filter stays active without a
            // visible place to change it.
            view.GridControl.ClearFilters();
            view.GridControl.GridContext.ShowAutoFilterRow = false;
        };
        hideAutoFilterRowBarButtonItem.IsVisible = false;
        view.ColumnMenuCustomizations.Add(hideAutoFilterRowBarButtonItem);

        // Band items are added only for TableView, the only view type here that exposes
        // BandMenuCustomizations.
        if (view is TableView tableView)
        {
            var freezeLeftBandbarButtonItem = new BarButtonItem() { Name = "FreezeBandLeft" };
            freezeLeftBandbarButtonItem.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_FreezeLeftBand.TokenTranslatedValue);
            freezeLeftBandbarButtonItem.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_FreezeLeftBand.TokenTranslatedTooltip);
            freezeLeftBandbarButtonItem.ItemClick += (sender, _) =>
            {
                int visibleIndex = 0;
                if ((sender as BarButtonItem)?.DataContext is GridBandMenuInfo gridBandMenuInfo)
                {
                    visibleIndex = gridBandMenuInfo.Band?.VisibleIndex ?? 0;
                }

                // Fixes every framework band at or left of the clicked band; a band menu with no
                // band info falls back to index 0.
                foreach (var column in view.GridControl.Bands.OrderBy(x => x.VisibleIndex))
                {
                    if (column.VisibleIndex <= visibleIndex)
                    {
                        (column as NorrorelGridControlBand)?.SetValue(NorrorelGridControlBand.IsFixedProperty, true);
                    }
                }
            };
            tableView.BandMenuCustomizations.Add(freezeLeftBandbarButtonItem);

            var freezeLeftBandbarButtonItemUnfreeze = new BarButtonItem() { Name = "UnFreezeBand" };
            freezeLeftBandbarButtonItemUnfreeze.BindTo(BarItem.ContentProperty, () => NorrorelTranslateToken.GridControl_UnFreezeBand.TokenTranslatedValue);
            freezeLeftBandbarButtonItemUnfreeze.BindTo(FrameworkContentElement.ToolTipProperty, () => NorrorelTranslateToken.GridControl_UnFreezeBand.TokenTranslatedTooltip);
            freezeLeftBandbarButtonItemUnfreeze.ItemClick += (sender, _) =>
            {
                int visibleIndex = 0;
                if ((sender as BarButtonItem)?.DataContext is GridBandMenuInfo gridBandMenuInfo)
                {
                    visibleIndex = gridBandMenuInfo.Band?.VisibleIndex ?? 0;
                }

                // Unlike column unfreeze, only bands at or left of the clicked band are unfixed;
                // bands to its right keep their state.
                foreach (var column in view.GridControl.Bands.OrderByDescending(x => x.VisibleIndex))
                {
                    if (column.VisibleIndex <= visibleIndex)
                    {
                        (column as NorrorelGridControlBand)?.SetValue(NorrorelGridControlBand.IsFixedProperty, false);
                    }
                }
            };
            tableView.BandMenuCustomizations.Add(freezeLeftBandbarButtonItemUnfreeze);
        }
    }

    /// <summary>
    /// Builds a footer template whose NorrorelGridFooter is bound to the grid's counts, footer
    /// content, data context and footer visibility, so it updates as the grid changes.
    /// </summary>
    public static DataTemplate CreateFooterTemplate(NorrorelGridControl gridControl)
    {
        var factory = new FrameworkElementFactory(typeof(NorrorelGridFooter));
        // Count bindings are one-way because the footer only displays them; FooterContent uses the
        // binding's default mode.
        factory.SetBinding(NorrorelGridFooter.TotalItemsProperty, new Binding() { Source = gridControl, Path = new PropertyPath(nameof(gridControl.TotalRowCount)), Mode = BindingMode.OneWay });
        factory.SetBinding(NorrorelGridFooter.VisibleItemsProperty, new Binding() { Source = gridControl, Path = new PropertyPath(nameof(gridControl.VisibleRowCount)), Mode = BindingMode.OneWay });
        factory.SetBinding(NorrorelGridFooter.SelectedItemsProperty, new Binding() { Source = gridControl, Path = new PropertyPath(nameof(gridControl.SelectedItemCount)), Mode = BindingMode.OneWay });
        factory.SetBinding(NorrorelGridFooter.FooterContentProperty, new Binding() { Source = gridControl, Path = new PropertyPath(nameof(gridControl.FooterContent)) });
        // The "." path binds the footer to the grid control itself rather than to one of its
        // properties.
        factory.SetBinding(NorrorelGridFooter.ParentGridControlProperty, new Binding() { Source = gridControl, Path = new PropertyPath(".") });
        factory.SetBinding(FrameworkElement.DataContextProperty, new Binding() { Source = gridControl, Path = new PropertyPath(nameof(gridControl.DataContext)) });
        // IsFooterVisible is converted to a Visibility value so the footer can be hidden through
        // the grid property.
        factory.SetBinding(UIElement.VisibilityProperty, new Binding() { Source = gridControl, Path = new PropertyPath(nameof(gridControl.IsFooterVisible)), Converter = new ConvertBoolToVisibility() });
        // A resource reference rather than a fixed template, so the footer takes the theme's
        // total-summary panel template and follows later theme changes.
        factory.SetResourceReference(Control.TemplateProperty, new TotalSummaryThemeKeyExtension() { ResourceKey = TotalSummaryThemeKeys.PanelTemplate });
        return new DataTemplate(typeof(ContentControl))
        {
            VisualTree = factory
        };
    }

    /// <summary>
    /// Succeeds only when the source is a view whose active editor is a numeric NorrorelTextBox.
    /// Otherwise the out value is null.
    /// </summary>
    public static bool TryGetNumericTextBox(this object? source, out NorrorelTextBox? norrorelTextBox)
    {
        if (source is DataViewBase view)
        {
            // Non-numeric text boxes, other editors and views without an active editor all fall
            // through to the failure path.
            if (view.ActiveEditor is NorrorelTextBox activeTextBox && activeTextBox.IsNumeric)
            {
                norrorelTextBox = activeTextBox;
                return true;
            }
        }
        norrorelTextBox = null;
        return false;
    }
}
