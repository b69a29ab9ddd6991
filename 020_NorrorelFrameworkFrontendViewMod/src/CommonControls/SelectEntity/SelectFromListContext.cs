using System.Collections.Generic;
using Norrorel.Framework.Frontend.Classes.Grid;

namespace Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;

/// <summary>
/// Options for one picker. Every member is optional, and a null context is treated like one with
/// all defaults.
/// </summary>
public class SelectFromListContext<T>
{
    /// <summary>
    /// Custom items are used when no items are added to the respective ListObject from code.
    /// Items from code have preference ({Select}EntityViewModelFactory).
    /// </summary>
    public IEnumerable<T> CustomItems { get; set; }

    /// <summary>
    /// When CustomListContext != null the CustomListContext is used 
    /// when the selection control is initialized ({Select}EntityViewModelFactory).
    /// 
    /// It is then necessary to use an ItemsInvalidator to trigger reloading the list
    /// based on user actions in the CustomListContext.
    /// </summary>
    public INorrorelGridContext<T> CustomContext { get; set; }

    /// <summary>
    /// Used by the overview picker; the list picker receives the whole context instead.
    /// </summary>
    public SelectGridOptions GridOptions { get; set; }

    /// <summary>
    /// If a CustomContext is used an Invalidator has to be set.
    /// </summary>
    public NorrorelGridContextItemsInvalidator<T> ItemsInvalidator { get; set; }

    public bool HideFolderNavigationPane { get; set; }

    public bool HideSelectedItemsPane { get; set; }
}
