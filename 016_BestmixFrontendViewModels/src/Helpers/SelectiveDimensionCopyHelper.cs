using System.Collections.Generic;
using System.Linq.Expressions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.Dtos.Copy;

namespace Bestmix.Frontend.ViewModels.Helpers;

/// <summary>
/// Helper class for creating dimension tree views for selective copy functionality.
/// </summary>
public class SelectiveDimensionCopyHelper
{
    /// <summary>
    /// Supplies the GridContextBuilder used to create the tree context.
    /// </summary>
    private readonly ViewModelBase _viewModelBase;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectiveDimensionCopyHelper"/> class.
    /// </summary>
    /// <param name="viewModelBase">The base view model containing the grid context builder.</param>
    public SelectiveDimensionCopyHelper(ViewModelBase viewModelBase)
    {
        _viewModelBase = viewModelBase;
    }

    /// <summary>
    /// Creates a tree view context for dimension selection with checkboxes.
    /// </summary>
    /// <param name="dimensionSelectionItems">The dimension items to display in the tree.</param>
    /// <returns>An norrorel grid context configured as a tree view with checkboxes.</returns>
    public INorrorelGridContext CreateTreeViewContext(IEnumerable<DimensionSelectionItem> dimensionSelectionItems)
    {
        // The items are passed through a lambda, so the tree reads the sequence when it loads
        // rather than here. A lazily evaluated enumerable is enumerated at that point, not at this
        // call.
        var treeContext = _viewModelBase.GridContextBuilder.CreateTreeContext<DimensionSelectionItem>(
            () => dimensionSelectionItems, null, null, true);

        treeContext.ShowCheckBoxes = true;
        // Ticking a parent also ticks its children.
        treeContext.CheckBoxRecurseSelection = true;
        treeContext.HighlightItemOnHover = false;
        // Checkbox state is bound to IsSelected, so ticked dimensions are read back from the items
        // themselves.
        treeContext.CheckboxFieldName = nameof(DimensionSelectionItem.IsSelected);
        treeContext.ShowFooter = false;

        return treeContext;
    }
}
