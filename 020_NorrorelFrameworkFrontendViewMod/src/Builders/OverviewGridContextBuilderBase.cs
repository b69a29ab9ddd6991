/*
 * Builds a grid context for a list of TOverview rows in steps. BuildContext must run first,
 * because every other method writes to Context. It creates the context with an auto-filter row,
 * immediate row repositioning, and totals and selection shown on the footer. Derived classes
 * supply the columns through AddFields, and the multi-select variant adds a 60-pixel selection
 * checkbox column before them. The setter methods wire in items, user settings, selection,
 * double-click, drop, drag and context-menu callbacks, and GetContext returns the finished
 * context.
 */
using System.Collections;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.UserSettings.Controls;

namespace Norrorel.Framework.Frontend.ViewModels.Builders;

public abstract class OverviewGridContextBuilderBase<TOverview> : IOverviewGridContextBuilder
{
    /// <summary>
    /// Null until BuildContext runs, and every other member dereferences it.
    /// </summary>
    protected NorrorelGridContext<TOverview> Context;

    public abstract void AddFields();

    public virtual void BuildContext()
    {
        Context = new NorrorelGridContext<TOverview>()
        {
            ShowAutoFilterRow = true,
            ImmediateUpdateRowPosition = true,
            ShowTotalOnFooter = true,
            ShowSelectedOnFooter = true
        };
    }

    public virtual void AddFieldsForSingleSelectView()
    {
        AddFields();
    }

    public virtual void AddFieldsForMultiSelectView(Func<RowCellValue, Task> selectCheckBoxChanged, System.Action<bool> selectHeaderCheckBoxChanged)
    {
        // The checkbox field is added before the derived fields.
        AddSelectCheckBox(selectCheckBoxChanged, selectHeaderCheckBoxChanged);
        AddFields();
    }

    protected void AddSelectCheckBox(Func<RowCellValue, Task> selectCellChecked, System.Action<bool> selectHeaderChecked)
    {
        // The binding path built from nameof is SelectionValue.IsSelected, so rows in multi-select
        // views need that nested property.
        Context.AddFieldCheckBox(
                NorrorelEnums.NorrorelTranslateToken.Select,
                nameof(ISelectCheckBox.SelectionValue) + "." + nameof(ISelectCheckBoxValue.IsSelected),
                true,
                selectCellChecked,
                false,
                null,
                null,
                null,
                0)
            .WithWidthInPixels(60)
            .WithShowHeaderCheckBox()
            .WithHeaderCheckboxChanged(selectHeaderChecked);
    }

    public void AddDebugField()
    {
        Context.AddFieldText(
            NorrorelEnums.NorrorelTranslateToken.Field_Debug, 
            nameof(IDebug.DebugValue), 
            false);
    }

    public void SetItems(IEnumerable items)
    {
        // The cast throws InvalidCastException if the sequence is not an IEnumerable of TOverview.
        Context.Items = (IEnumerable<TOverview>)items;
    }

    public void SetUserSettings(IControlUserSetting userSettings)
    {
        Context.UserSettings = userSettings;
    }

    public void SetSelectedItemChanged(Func<object?, Task> selectedItemChanged)
    {
        Context.SelectedItemChanged = x => selectedItemChanged(x);
    }

    public void SetSelectedItemsChanged(Func<object?, Task> selectedItemsChanged)
    {
        Context.SelectedItemsChanged = selectedItemsChanged;
    }

    public void SetRowDoubleClicked(Func<object?, Task> rowDoubleClicked)
    {
        Context.RowDoubleClicked = x => rowDoubleClicked(x);
    }

    public void SetItemsDropped(Func<Task> itemsDropped)
    {
        // The four drop arguments are discarded, so the callback learns only that a drop happened,
        // not what was dropped.
        Context.ItemsDropped = (list, arg3, arg4, arg5) => itemsDropped();
    }

    public void SetContextMenuItems(NorrorelMenuItemCollection menuItemsCollection)
    {
        Context.ContextMenuItems = menuItemsCollection;
    }

    public void EnabledDragAndDrop(Func<Task<bool>> canDragItems)
    {
        // Switches the grid to drag mode and stores the supplied check for whether items may be
        // dragged.
        Context.DragDropMode = NorrorelGridDragDropMode.Drag;
        Context.CanDragItems = canDragItems;
    }

    public INorrorelGridContext GetContext()
    {
        return Context;
    }
}
