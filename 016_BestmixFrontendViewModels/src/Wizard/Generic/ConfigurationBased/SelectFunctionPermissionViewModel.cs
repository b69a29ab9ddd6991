/*
 * Shows a checklist of function permissions on a wizard page and writes every tick back to the
 * matching custom values in the shared configuration. Rows are built from those custom values when
 * the page is activated with pending changes. They are filtered to navigable function permissions,
 * and any permission another row requires is added. Each tick, single or through the header box,
 * copies Allowed into the configuration and then cascades to child, parent, dependent and required
 * rows, which are synced the same way. Each such change raises the shared pending-changes flag,
 * and page evaluation demands at least one enabled custom value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

internal class SelectFunctionPermissionViewModel
    : WizardPageViewModelBase, IHasSelection
{
    /// <summary>
    /// Shared wizard state: its configuration's custom value collection is the store every row is
    /// read from and written to, and its HasPendingChanges flag is raised after each user edit.
    /// </summary>
    private readonly ISharedConfiguration _sharedState;

    private IList<FunctionPermission> _functionalPermissions;
    /// <summary>
    /// Rows shown in the grid; the list is replaced as a whole on activation, and the cascade
    /// methods search it by PermissionName or Enum to find related rows.
    /// </summary>
    public IList<FunctionPermission> FunctionalPermissions
    {
        get => _functionalPermissions;
        private set
        {
            if (Equals(_functionalPermissions, value)) return;
            _functionalPermissions = value;
            OnPropertyChanged(nameof(FunctionalPermissions));
        }
    }

    public ConfigurationObjectIndex ObjectIndex => ConfigurationObjectIndex.Custom;

    #region Constructor and Properties

    public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Functions;

    public SelectFunctionPermissionViewModel(ISharedConfiguration sharedState)
    {
        if (sharedState == null) throw new ArgumentNullException();
        _sharedState = sharedState;
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);
    }

    private INorrorelGridContext _gridContext;

    public INorrorelGridContext GridContext
    {
        get => _gridContext;
        set
        {
            if (Equals(_gridContext, value)) return;
            _gridContext = value;
            OnPropertyChanged(nameof(GridContext));
        }
    }

    #endregion

    #region Events Overrides

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The grid is built once here and gets its rows later in OnActivated through DynamicItems;
        // OnActivated dereferences GridContext, so it relies on this having run first.
        GridContext = CreateGridContext();
    }

    #endregion

    #region Methods

    private NorrorelGridContext<FunctionPermission> CreateGridContext()
    {
        var result = new NorrorelGridContext<FunctionPermission>();

        // The checkbox column is bound to Allowed; single-row edits go to
        // OnEntityIsSelectedUpdated and the header box goes to SetSelectAllFunctionalPermission,
        // so both paths sync the configuration and cascade.
        result.AddFieldCheckBox(BestmixToken.Field_Select, x => x.Allowed, true, OnEntityIsSelectedUpdated, false)
            .WithShowHeaderCheckBox(true)
            .WithHeaderCheckboxChanged(SetSelectAllFunctionalPermission);

        result.AddFieldLabel(
                BestmixToken.Field_Item,
                x =>
                    x.Enum.DomainType.TranslateToken.TokenTranslatedValue)
            .WithWidthInPixels(250);

        result.AddFieldLabel(
            BestmixToken.UiLabel_Security_Type,
            x => x.Type);

        result.AddFieldLabel(
                BestmixToken.UiLabel_Security_Function,
                x => x.Function)
            .WithWidthInStars(1);

        return result;
    }

    private void SetSelectAllFunctionalPermission(bool selected)
    {
        // Only the rows the grid currently shows are touched, so with a filter applied just that
        // subset changes.
        var functionClasses = GridContext.VisibleItems?.Invoke()
            ?.ConvertTo<IList<FunctionPermission>, List<FunctionPermission>, FunctionPermission>();
        foreach (var functionPermission in functionClasses)
        {
            functionPermission.Allowed = selected;
            FunctionalPermissionValueChanged(functionPermission);
            UpdateRelatedPermissions(functionPermission, selected);
        }

        _sharedState.HasPendingChanges = true;
    }

    private Task OnEntityIsSelectedUpdated(RowCellValue arg)
    {
        // Non-boolean cell values are ignored and leave the pending-changes flag untouched.
        if (arg.CellValue is not bool value) return Task.CompletedTask;
        var updatedFunctionPermission = (FunctionPermission)arg.CurrentRow;
        // The configuration receives the row's Allowed, while the cascade below is driven by the
        // new cell value.
        FunctionalPermissionValueChanged(updatedFunctionPermission);
        UpdateRelatedPermissions(updatedFunctionPermission, value);
        _sharedState.HasPendingChanges = true;

        return Task.CompletedTask;
    }

    private void UpdateChildPermissions(FunctionPermission permissionRow, bool value)
    {
        // Holds one list per level: the row's direct children, then one list of children for each
        // direct child, so the cascade reaches two levels down and no further.
        var childPermissions = new List<List<NorrorelFunctionPermission>>();
        var currentPermissions = NorrorelFunctionPermission.GetChildPermissions(permissionRow.Enum);
        if (currentPermissions.Any())
        {
            childPermissions.Add(currentPermissions);
            childPermissions.AddRange(
                currentPermissions.Select(childPermission =>
                    NorrorelFunctionPermission.GetChildPermissions(childPermission)));
        }

        // Example: A has children B and C, and B has child D, giving the lists [B, C], [D] and []
        // for C; ticking A sets B, C and D to true. With no children no list is added and nothing
        // changes.
        childPermissions.ForEach(listOfChildFunctionPermission =>
            FunctionalPermissions
                .Where(p =>
                    listOfChildFunctionPermission.Contains(p.Enum))
                .ForEach(x =>
                {
                    // Before a child row changes, the row of the permission it requires is
                    // switched on if it is off, for either value.
                    var requiredPermissionEnum = NorrorelFunctionPermission.GetRequiredFunctionPermission(x.Enum);
                    if (requiredPermissionEnum != null)
                    {
                        var requiredPermission = FunctionalPermissions
                            .FirstOrDefault(p => requiredPermissionEnum.Name
                                                 == p.Enum.Name);
                        if (requiredPermission is { Allowed: false })
                        {
                            requiredPermission.Allowed = true;
                            FunctionalPermissionValueChanged(requiredPermission);
                        }
                    }

                    x.Allowed = value;
                    FunctionalPermissionValueChanged(x);
                }));
    }

    /// <summary>
    /// Updates the functional permissions for the parent permission based on the current permission row.
    /// </summary>
    /// <param name="permissionRow">The current permission row.</param>
    private void UpdateParentPermissions(FunctionPermission permissionRow)
    {
        // A row without a parent ends the walk; otherwise the parent's state is recomputed and the
        // method recurses, so the change climbs to the top ancestor.
        if (permissionRow.Enum.ParentFunctionPermissionName != null)
        {
            var parentPermission =
                NorrorelFunctionPermission.GetByName(permissionRow.Enum.ParentFunctionPermissionName);
            var parentPermissionRow =
                FunctionalPermissions.FirstOrDefault(p => p.PermissionName == parentPermission.Name);
            var linkedPermissions = NorrorelFunctionPermission.GetChildPermissions(parentPermission);
            if (parentPermissionRow != null)
            {
                // The parent is on exactly when at least one of its child rows is on. Example:
                // with children B and C, unticking B while C is ticked keeps the parent on, and
                // unticking both turns it off. Children without a row don't count.
                parentPermissionRow.Allowed = FunctionalPermissions.Where(p =>
                        linkedPermissions.Contains(p.Enum))
                    .Any(p => p.Allowed);
                FunctionalPermissionValueChanged(parentPermissionRow);

                // IF parent permission has a parent permission name, update it as well
                if (parentPermissionRow.Enum.ParentFunctionPermissionName != null)
                    UpdateParentPermissions(parentPermissionRow);
            }
        }
    }

    private void UpdateRequiredPermissions(FunctionPermission permissionRow, bool value)
    {
        var currentDependentPermissions = NorrorelFunctionPermission.GetDependentPermissions(permissionRow.Enum);
        // The same filter runs once per dependent, so every dependent row, plus every
        // ProjectOptimize row when this row is ShowPrices, gets value; with no dependents nothing
        // here changes, including the ShowPrices case.
        currentDependentPermissions.ForEach(dependentPermission =>
            FunctionalPermissions
                .Where(p =>
                    currentDependentPermissions.Contains(p.Enum)
                    || (permissionRow.Enum == NorrorelFunctionPermission.ShowPrices
                        && p.Enum.ApiFunction == ApiFunction.ProjectOptimize))
                .ForEach(x =>
                {
                    x.Allowed = value;
                    FunctionalPermissionValueChanged(x);
                }));
        // The permission this row requires follows the same value, so ticking a row ticks its
        // required row and unticking it unticks that row too.
        var requiredPermission = NorrorelFunctionPermission.GetByName(permissionRow.Enum.RequiresFunctionPermissionName);
        if (requiredPermission != null)
        {
            var requiredPermissionRow =
                FunctionalPermissions.FirstOrDefault(p => p.PermissionName == requiredPermission.Name);
            if (requiredPermissionRow != null)
            {
                requiredPermissionRow.Allowed = value;
                FunctionalPermissionValueChanged(requiredPermissionRow);
            }
        }
    }

    /// <summary>
    /// Children are pushed down first, then ancestors are recomputed from the current row states,
    /// then dependent and required rows are set; a later step's write wins on any row touched
    /// twice.
    /// </summary>
    private void UpdateRelatedPermissions(FunctionPermission permissionRow, bool value)
    {
        UpdateChildPermissions(permissionRow, value);
        UpdateParentPermissions(permissionRow);
        UpdateRequiredPermissions(permissionRow, value);
    }

    /// <summary>
    /// Copies the row's Allowed into every custom value whose TokenName equals its PermissionName;
    /// rows reach the configuration only through here, so each row change is followed by a call.
    /// </summary>
    private void FunctionalPermissionValueChanged(FunctionPermission functionPermission)
    {
        _sharedState.Configuration.Selections.CustomValueCollection.Where(x
                => x.TokenName == functionPermission.PermissionName)
            .ForEach(x => x.Value = functionPermission.Allowed);
    }

    public override Task OnActivated()
    {
        if (HasPendingChanges)
        {
            // Rows are rebuilt from the configuration only when the page's pending-changes flag is
            // set; otherwise the previous rows and grid binding are kept.
            FunctionalPermissions = FetchFunctionalPermissions();
            // The delegate returns FunctionalPermissions when invoked rather than the list as it
            // is now, so the grid always gets the current property value.
            GridContext.DynamicItems = () => FunctionalPermissions;

            HasPendingChanges = false;
        }

        return Task.CompletedTask;
    }

    private List<FunctionPermission> FetchFunctionalPermissions()
    {
        // One row per custom value, copying TokenName and Value; the filters below read x.Enum
        // from these rows.
        var customValues = new List<FunctionPermission>();
        foreach (var value in _sharedState.Configuration.Selections.CustomValueCollection)
        {
            customValues.Add(new FunctionPermission
            {
                PermissionName = value.TokenName,
                Allowed = value.Value
            });
        }

        // Keeps rows with a nonzero category and mode None whose domain type is absent or has the
        // navigate feature.
        var functionItemsList = customValues.Where(x =>
                x.Enum.PermissionCategory != 0
                && x.Enum.Mode == ApiFunctionPermissionMode.None
                && (x.Enum.DomainType == null || Permissions.HasNavigateFeature(x.Enum.DomainType)))
            .ToList();

        // Both sets remove duplicate names, so a permission required by several rows is added
        // once. Example: row A requires B, and B was filtered out above; B is appended so it can
        // still be shown and ticked.
        var requiredPermissions = functionItemsList.Where(x => x.Enum.RequiresFunctionPermissionName.IsNotNullOrEmpty())
            .Select(x => x.Enum.RequiresFunctionPermissionName).ToHashSet();
        var currentPermissions = functionItemsList.Select(p => p.PermissionName).ToHashSet();

        foreach (var requiredFunction in requiredPermissions)
        {
            if (!currentPermissions.Contains(requiredFunction))
            {
                // First expects a custom value with the required name to exist; the appended row
                // copies that value's current state.
                var functionPermission =
                    _sharedState.Configuration.Selections.CustomValueCollection.First(cv => cv.TokenName == requiredFunction);
                functionItemsList.Add(new FunctionPermission
                {
                    PermissionName = functionPermission.TokenName,
                    Allowed = functionPermission.Value
                });
            }
        }

        return functionItemsList;
    }

    #endregion

    #region Evaluation

    // This page must have to check each time the user goes next to re-do the required checks
    public override async Task<bool> EvaluatePage()
    {
        Errors.Clear();
        // If you don't set at least 1 feature
        var canContinue = _sharedState.Configuration.Selections.CustomValueCollection.Any(x => x.Value);

        if (!canContinue)
        {
            Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeast1Function);
        }
        else
        {
            // Builds the rows if none exist yet, so the required-permission pass below has rows to
            // work on.
            FunctionalPermissions ??= FetchFunctionalPermissions();
            foreach (var functionalPermission in FunctionalPermissions)
            {
                // Each ticked row re-ticks its dependent and required permissions before the
                // wizard moves on; unticked rows are left alone.
                if (functionalPermission.Allowed)
                    UpdateRequiredPermissions(functionalPermission, functionalPermission.Allowed);
            }
        }

        await Task.CompletedTask;
        return canContinue;
    }

    #endregion
}
