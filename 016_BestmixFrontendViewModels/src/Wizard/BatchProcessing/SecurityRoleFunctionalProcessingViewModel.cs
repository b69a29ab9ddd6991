/*
 * Shows security roles and their function permissions in a batch-processing grid with two layouts,
 * chosen through a view-option dropdown. In one layout each function is a row with a checkbox
 * column per role; in the other each role is a row with a checkbox column per function.
 * SetProcessingGridContext fills the cached role and function lists from the base rows and the
 * configuration selections, then builds or reuses the grid context for the current view option. A
 * cell edit or a header checkbox sends the change through SetValueBatchProcessing and then
 * cascades it to child, parent and dependent permissions. The two layouts keep different row
 * types, so each cascade method has one overload per layout.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.ViewOptions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

/// <summary>
/// Reuses the base batch-processing view and supplies its own grid contexts, dropdown and
/// permission cascades for security roles.
/// </summary>
[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class SecurityRoleFunctionalProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingSecurityRoleRow>
{
    /// <summary>
    /// Cached grid for the functions-in-rows layout. It stays null until that layout is first
    /// shown, so the menu commands and select-all handlers must handle null. It is discarded on
    /// refresh because its role columns are fixed when it is created.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFunctionPermissionRow> _functionAsRowsProcessingGridContext;

    /// <summary>
    /// Cached grid for the functions-in-columns layout. Its function columns are fixed at creation,
    /// so it is also discarded on refresh.
    /// </summary>
    private NorrorelGridContext<BatchProcessingSecurityRoleRow> _functionAsColumnsProcessingGridContext;

    /// <summary>
    /// Rows for the columns layout. SetProcessingGridContext assigns BaseProcessingRows itself, so
    /// edits here change the same role row objects the base class holds.
    /// </summary>
    private List<BatchProcessingSecurityRoleRow> _functionInColumnsProcessingRows = [];

    /// <summary>
    /// Rows for the rows layout. CalculateFunctionsAsRows rebuilds them each time that layout is
    /// requested, with one row per entry in _FunctionPermissions.
    /// </summary>
    private List<BatchProcessingFunctionPermissionRow> _functionProcessingRows = [];

    /// <summary>
    /// Filtered function permissions from GetFunctionPermissions. They give the rows of one layout
    /// and the columns of the other; null means they must be recalculated.
    /// </summary>
    private List<FunctionPermission> _functionPermissions;

    /// <summary>
    /// Roles taken from BaseProcessingRows in the same order. Column i of the rows layout reads
    /// Values[i], which CalculateFunctionsAsRows also fills in BaseProcessingRows order, so both
    /// must come from the same row list.
    /// </summary>
    private List<ListSecurityRole> _securityRoles;

    /// <summary>
    /// The navigation grid is switched off here, which matches SetNavigationGridContext returning
    /// null.
    /// </summary>
    public SecurityRoleFunctionalProcessingViewModel(ISharedConfiguration sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
    {
        ProcessingUserSettingKey = processingUserSettingKey;
        HasNavigationGrid = false;
        ShowCustomDropDown = true;
    }
    /// <summary>
    /// API function identifiers handed to the base class for calculating rows, executing the batch
    /// and setting single permission values.
    /// </summary>
    protected override Norrorel.Framework.NorrorelEnums.NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingSecurityRoleFunctionalRows;

    protected override Norrorel.Framework.NorrorelEnums.NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingSecurityRoleFunctional;

    protected override Norrorel.Framework.NorrorelEnums.NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetFunctionPermissionValueBatchProcessing;

    public List<BatchProcessingSecurityRoleRow> FunctionInColumnsProcessingRows
    {
        get
        {
            return _functionInColumnsProcessingRows;
        }

        set
        {
            // List does not override Equals, so this is a reference check. Assigning the same list
            // instance again raises no change notification, which happens whenever
            // BaseProcessingRows is reassigned unchanged.
            if (Equals(_functionInColumnsProcessingRows, value))
            {
                return;
            }

            _functionInColumnsProcessingRows = value;
            OnPropertyChanged(nameof(FunctionInColumnsProcessingRows));
        }
    }

    public List<BatchProcessingFunctionPermissionRow> FunctionProcessingRows
    {
        get
        {
            return _functionProcessingRows;
        }

        set
        {
            // Reference comparison as above. A freshly built list from CalculateFunctionsAsRows
            // always counts as a change.
            if (Equals(_functionProcessingRows, value))
            {
                return;
            }

            _functionProcessingRows = value;
            OnPropertyChanged(nameof(FunctionProcessingRows));
        }
    }

    /// <summary>
    /// Private wrapper so that replacing the cached function list raises a property change like the
    /// public collections do.
    /// </summary>
    private List<FunctionPermission> _FunctionPermissions
    {
        get
        {
            return _functionPermissions;
        }

        set
        {
            if (Equals(_functionPermissions, value))
            {
                return;
            }

            _functionPermissions = value;
            OnPropertyChanged(nameof(_FunctionPermissions));
        }
    }

    /// <summary>
    /// Private wrapper around the cached role list with the same reference-based change check.
    /// </summary>
    private List<ListSecurityRole> _SecurityRoles
    {
        get
        {
            return _securityRoles;
        }

        set
        {
            if (Equals(_securityRoles, value))
            {
                return;
            }

            _securityRoles = value;
            OnPropertyChanged(nameof(_SecurityRoles));
        }
    }

    /// <summary>
    /// Returns no context because HasNavigationGrid is false for this model.
    /// </summary>
    protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        return null;
    }

    /// <summary>
    /// Drops caches when refreshData is true and lazily rebuilds the function and role lists. It
    /// then returns the grid for ViewOptionName, reusing a cached context when one exists. The rows
    /// layout still recalculates its rows on each call, and its DynamicItems delegate picks up the
    /// new list without a new context.
    /// </summary>
    protected override async Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
    {
        await Task.FromResult(true);

        // Both contexts are cleared together with the lists, because their columns were built from
        // the old lists and would no longer match them.
        if (refreshData)
        {
            _functionAsRowsProcessingGridContext = null;
            _functionAsColumnsProcessingGridContext = null;
            _FunctionPermissions = null;
            _SecurityRoles = null;
        }

        // GetFunctionPermissions reads the current configuration selections, so it runs only when
        // the list was cleared or never built.
        if (_FunctionPermissions == null)
        {
            GetFunctionPermissions();
        }

        if (_SecurityRoles == null)
        {
            GetSecurityRoles();
        }

        // Fresh rows are computed here from the base rows and the filtered function list.
        // CalculateFunctionsAsRows also applies the read-only locking for dependents.
        if (ViewOptionName == BatchProcessingSecurityRoleFunctionsViewOptions.FunctionsInRows.Name)
        {
            await CalculateFunctionsAsRows();

            if (_functionAsRowsProcessingGridContext == null)
            {
                _functionAsRowsProcessingGridContext = CreateFunctionAsRowsProcessingGridContext();
            }

            return _functionAsRowsProcessingGridContext;
        }

        if (ViewOptionName == BatchProcessingSecurityRoleFunctionsViewOptions.FunctionsInColumns.Name)
        {
            // The columns layout edits the base role rows directly. UpdateAllRequiredPermissions
            // then locks and clears dependents for every role before the grid is shown.
            FunctionInColumnsProcessingRows = BaseProcessingRows;
            await UpdateAllRequiredPermissions();

            if (_functionAsColumnsProcessingGridContext == null)
            {
                _functionAsColumnsProcessingGridContext = CreateFunctionAsColumnsProcessingGridContext();
            }

            return _functionAsColumnsProcessingGridContext;
        }

        // Any view option other than the two known names ends here with an exception.
        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name", null, null);
    }

    /// <summary>
    /// Builds one entry per base row in the same order, including any duplicates. Column indexes in
    /// the rows layout depend on this order.
    /// </summary>
    private void GetSecurityRoles()
    {
        _SecurityRoles = [];

        BaseProcessingRows.ForEach(x => { _SecurityRoles.Add(x.SecurityRole); });
    }

    /// <summary>
    /// Creates a FunctionPermission for each ticked custom value, so Allowed starts true for each
    /// entry. It then keeps only two kinds: names that another kept entry requires, and entries
    /// with a category, mode None, and either no domain type or a navigable one. For example, if
    /// ticked A requires ticked B and B has category None, B still stays because A names it.
    /// </summary>
    private void GetFunctionPermissions()
    {
        _FunctionPermissions = [];

        // Gebruik alleenc FunctionPermissions die zijn aangevinkt op de Security tab 
        foreach (var customValue in Configuration.Selections.CustomValueCollection.Where(x => x.Value))
        {
            _FunctionPermissions.Add(new FunctionPermission
                                     {
                                         PermissionName = customValue.TokenName,
                                         Allowed = customValue.Value,
                                     });
        }

        // Only names that appear among the ticked entries can be kept this way, because the filter
        // below runs over that same list.
        var requiredFunctions = _FunctionPermissions
            .Where(x => x.Enum.RequiresFunctionPermissionName.IsNotNullOrEmpty())
            .Select(x => x.Enum.RequiresFunctionPermissionName).ToHashSet();

        // Direkt of indirect wel beschikbaar, behalve de required functions
        _FunctionPermissions = _FunctionPermissions.Where(x =>
            requiredFunctions.Contains(x.Enum.Name) ||
            (x.Enum.PermissionCategory != FunctionPermissionCategory.None &&
             x.Enum.Mode == ApiFunctionPermissionMode.None &&
             (x.Enum.DomainType == null || Permissions.HasNavigateFeature(x.Enum.DomainType)))).ToList();
    }

    /// <summary>
    /// For each function permission, builds a row holding two parallel lists, Values and
    /// ReadOnlyList, each with one Bool cell per base role. Each cell's Id is the role's
    /// SecurityRoleId, and the cascade methods later find cells by that Id.
    /// </summary>
    private async Task CalculateFunctionsAsRows()
    {
        var functionPermissionRows = new List<BatchProcessingFunctionPermissionRow>();

        foreach (var functionPermission in _FunctionPermissions)

        {
            var functionPermissionRow = new BatchProcessingFunctionPermissionRow { FunctionPermission = functionPermission };

            foreach (var securityRole in BaseProcessingRows)
            {
                // The start value is the role's stored Allowed flag for this permission name,
                // looked up by name in the role row.
                functionPermissionRow.Values.Add(new VariableType(NorrorelDataType.Bool, securityRole.SecurityRoleId, securityRole.SecurityRole.DomainKey)
                                                 {
                                                     VisualValue = securityRole.FunctionPermissions.FirstOrDefault(x => x.PermissionName == functionPermission.PermissionName).Allowed
                                                 });

                // Every cell starts editable. UpdateAllRequiredPermissions below locks the
                // dependents of disallowed permissions.
                functionPermissionRow.ReadOnlyList.Add(new VariableType(NorrorelDataType.Bool, securityRole.SecurityRoleId, securityRole.SecurityRole.DomainKey)
                                                       {
                                                           VisualValue = false
                                                       });
            }

            functionPermissionRows.Add(functionPermissionRow);
        }

        FunctionProcessingRows = functionPermissionRows;

        // This runs after FunctionProcessingRows is assigned, because the update reads the rows
        // through that property.
        await UpdateAllRequiredPermissions();
    }

    // Van assign obv getoonde rows alle required permissions uitrekenen zodat op read-only cells worden gezet bij
    // Assign per security role, om te voorkomen dat na de actie een sync actie nodig is zoals wel bij directe grid edit
    private async Task UpdateAllRequiredPermissions()
    {
        if (ViewOptionName == BatchProcessingSecurityRoleFunctionsViewOptions.FunctionsInRows.Name)
        {
            // Cells are matched on securityRole.Id against the cell Ids that
            // CalculateFunctionsAsRows set from SecurityRoleId.
            foreach (var securityRole in _SecurityRoles)
            {
                foreach (var functionPermissionRow in FunctionProcessingRows)
                {
                    await UpdateRequiredPermissions(functionPermissionRow, securityRole.Id, false);
                }
            }
        }
        else if (ViewOptionName == BatchProcessingSecurityRoleFunctionsViewOptions.FunctionsInColumns.Name)
        {
            foreach (var functionPermission in _FunctionPermissions)
            {
                foreach (var securityRole in FunctionInColumnsProcessingRows)
                {
                    await UpdateRequiredPermissions(securityRole, functionPermission.Enum.Name, false);
                }
            }
        }
    }

    /// <summary>
    /// Builds the functions-in-rows grid: three label columns, then one checkbox column per cached
    /// role. Each role column reads and locks cells by its index into Values and ReadOnlyList. Its
    /// header checkbox runs select-all for that role only.
    /// </summary>
    private NorrorelGridContext<BatchProcessingFunctionPermissionRow> CreateFunctionAsRowsProcessingGridContext()
    {
        var context = new NorrorelGridContext<BatchProcessingFunctionPermissionRow>
                      {
                          GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
                      };

        // These row select and deselect buttons are attached only to this layout's context.
        var menuCollection = AddSelectDeselectMenuItem();

        context.AddFieldLabel(BestmixToken.Field_Item, x => x.FunctionPermission.Enum.DomainType.TranslateToken.TokenTranslatedValue).WithWidthInPixels(250);
        context.AddFieldLabel(BestmixToken.UiLabel_Security_Type, x => x.FunctionPermission.Type);
        context.AddFieldLabel(BestmixToken.UiLabel_Security_Function, x => x.FunctionPermission.Function);

        var counter = 0;

        foreach (var securityRole in _SecurityRoles)
        {
            // A per-iteration copy for the lambdas below. With the shared counter, every column
            // would read the final value, one past the last role.
            var tempCounter = counter;

            context.AddFieldCheckBox(NorrorelTranslateToken.FromText(securityRole.DisplayValue),
                                     x => x.Values[tempCounter].VisualValue,
                                     true,
                                     async x => { await FunctionInRowsValueEdited(x, securityRole.Id); })
                   .WithIsDynamic()
                   .WithShowHeaderCheckBox(true)
                   .WithHeaderCheckboxChanged(x => { FunctionInRowsValueSelectAll(x, securityRole.Id); })
                   .WithAllowMoving(false)
                   .WithDynamicIsReadonly<BatchProcessingFunctionPermissionRow>(x => (bool)x.ReadOnlyList[tempCounter].VisualValue);

            counter++;
        }

        // The delegate reads the property each time it is called, so a list rebuilt by
        // CalculateFunctionsAsRows shows up without rebuilding the context.
        context.DynamicItems = () => FunctionProcessingRows;
        context.ContextMenuItems = menuCollection;

        return context;
    }

    /// <summary>
    /// Two context-menu buttons, select row and deselect row. Each is enabled only while the rows
    /// grid has at least one selected item.
    /// </summary>
    private NorrorelMenuItemCollection AddSelectDeselectMenuItem()
    {
        List<NorrorelMenuItem> menuItems =
        [
            new NorrorelMenuButton(BestmixToken.Button_SelectRow,
                                BestmixImage.SelectRow,
                                CommandBuilder.CreateAsync(() => { return UpdateRowForIsSelected(true); }, () => { return HasItemsSelected(_functionAsRowsProcessingGridContext); }),
                                () => true),

            new NorrorelMenuButton(BestmixToken.Button_DeselectRow,
                                BestmixImage.DeselectRow,
                                CommandBuilder.CreateAsync(() => { return UpdateRowForIsSelected(false); }, () => { return HasItemsSelected(_functionAsRowsProcessingGridContext); }),
                                () => true)
        ];

        return new NorrorelMenuItemCollection(menuItems.ToArray());
    }

    /// <summary>
    /// Sets every role cell in each selected row to the same value, then sends one batch call for
    /// all those roles and functions. Unlike the checkbox paths, it does not run the child, parent
    /// or required-permission updates.
    /// </summary>
    private async Task UpdateRowForIsSelected(bool selected)
    {
        var selectedItems = _functionAsRowsProcessingGridContext?.SelectedItems;

        // The grid may not exist yet, in which case nothing happens.
        if (selectedItems == null)
        {
            return;
        }

        selectedItems.ForEach(r =>
        {
            r.Values.ForEach(y => { y.VisualValue = selected; });
        });

        // Role ids are taken from the first row only. Every row has the same Values ids in the
        // same order, and the command's enable check keeps the selection non-empty.
        var securityRoleIds = selectedItems.First().Values.Select(x => x.Id).ToList();
        var functionPermissionNames = selectedItems.Select(x => x.FunctionPermission.PermissionName).ToList();
        var arg = new SetFunctionPermissionValueBatchProcessingArg(securityRoleIds, selected, functionPermissionNames);

        await SetValueBatchProcessing(arg);
    }

    /// <summary>
    /// Treats a missing context, a null selection and an empty selection all as nothing selected.
    /// </summary>
    private static bool HasItemsSelected(INorrorelGridContext<BatchProcessingFunctionPermissionRow> context)
    {
        return context?.SelectedItems != null && context.SelectedItems.Count > 0;
    }

    /// <summary>
    /// Handler for one role column's header checkbox. It changes only rows the grid currently
    /// shows, for example after filtering. It sends one batch call for all of them, cascades
    /// children and parents per row, then reruns the full required-permission pass once rather than
    /// once per row.
    /// </summary>
    private async void FunctionInRowsValueSelectAll(bool selected, int securityRoleId)
    {
        // Either the VisibleItems delegate or its result may be null. Both cases end in the early
        // return below.
        var visibleRows = _functionAsRowsProcessingGridContext.VisibleItems?.Invoke()?.OfType<BatchProcessingFunctionPermissionRow>().ToList();

        if (visibleRows.IsNullOrEmpty())
        {
            return;
        }

        // Cells are found by role id rather than by column index, so this does not depend on the
        // column order.
        visibleRows.ForEach(r => { r.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue = selected; });

        var functionPermissionNames = visibleRows.Select(i => i.FunctionPermission.PermissionName).ToList();
        var arg = new SetFunctionPermissionValueBatchProcessingArg([securityRoleId],
            selected,
            functionPermissionNames);

        await SetValueBatchProcessing(arg);

        foreach (var permissionRow in visibleRows)
        {
            await UpdateChildAndParentPermissions(permissionRow, securityRoleId);
        }

        await UpdateAllRequiredPermissions();
    }

    /// <summary>
    /// Single-cell edit in the rows layout. It saves the new value, then fixes children and
    /// parents, then runs the recursive required update. Doing required last lets dependents see
    /// parent and child values that were just changed.
    /// </summary>
    private async Task FunctionInRowsValueEdited(RowCellValue rowCell, int securityRoleId)
    {
        var gridRow = (BatchProcessingFunctionPermissionRow)rowCell.CurrentRow;
        var selected = (bool)rowCell.CellValue;
        var arg = new SetFunctionPermissionValueBatchProcessingArg([securityRoleId], selected, [gridRow.FunctionPermission.PermissionName]);

        await SetValueBatchProcessing(arg);

        await UpdateChildAndParentPermissions(gridRow, securityRoleId);
        await UpdateRequiredPermissions(gridRow, securityRoleId);
    }

    /// <summary>
    /// Children are updated before parents. The parent check only runs for a permission whose enum
    /// names a parent.
    /// </summary>
    private async Task UpdateChildAndParentPermissions(BatchProcessingFunctionPermissionRow permissionRow, int securityRoleId)
    {
        await UpdateChildPermissions(permissionRow, securityRoleId);

        if (permissionRow.FunctionPermission.Enum.ParentFunctionPermissionName != null)
        {
            await UpdateParentPermissions(permissionRow, securityRoleId);
        }
    }

    /// <summary>
    /// Copies the edited cell's value onto children two levels deep, one list per level, and sends
    /// one batch call per level that changed. Take A with children B and C, where B has child D:
    /// the lists are [B,C], [children of B] and [children of C]. Setting A on turns B and C on,
    /// then D. A child whose required permission row is shown and off for this role is skipped.
    /// Levels below grandchildren are not reached.
    /// </summary>
    private async Task UpdateChildPermissions(BatchProcessingFunctionPermissionRow permissionRow, int securityRoleId)
    {
        var listOfListChildFunctionPermissions = new List<List<NorrorelFunctionPermission>>();
        var childFunctionPermissions = NorrorelFunctionPermission.GetChildPermissions(permissionRow.FunctionPermission.Enum);

        if (childFunctionPermissions.Any())
        {
            listOfListChildFunctionPermissions.Add(childFunctionPermissions);

            listOfListChildFunctionPermissions.AddRange(childFunctionPermissions.Select(childPermission =>
                NorrorelFunctionPermission.GetChildPermissions(childPermission)));
        }

        // The value children copy is the edited row's current cell for this role.
        var allowed = (bool)permissionRow.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue;

        foreach (var listOfListChildFunctionPermission in listOfListChildFunctionPermissions)
        {
            // Only child functions that are shown as rows are affected. Children outside the
            // filtered list are ignored.
            var functionPermissions = FunctionProcessingRows.Where(p => listOfListChildFunctionPermission.Contains(p.FunctionPermission.Enum)).ToList();
            var functionsToUpdate = new List<BatchProcessingFunctionPermissionRow>();

            foreach (var childFunction in functionPermissions)
            {
                var requiredPermissionEnum = NorrorelFunctionPermission.GetRequiredFunctionPermission(childFunction.FunctionPermission.Enum);

                if (requiredPermissionEnum != null)
                {
                    var requiredFunctionPermission = FunctionProcessingRows.FirstOrDefault(p => p.FunctionPermission.Enum.Name == requiredPermissionEnum.Name);

                    if (requiredFunctionPermission != null && !(bool)requiredFunctionPermission.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue)
                    {
                        continue;
                    }
                }

                childFunction.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue = allowed;
                functionsToUpdate.Add(childFunction);
            }

            // No call is sent for a level where every child was skipped or no child is shown.
            if (functionsToUpdate.Any())
            {
                var functionNames = functionsToUpdate.Select(p => p.FunctionPermission.PermissionName).ToList();
                var arg = new SetFunctionPermissionValueBatchProcessingArg([securityRoleId], allowed, functionNames);

                await SetValueBatchProcessing(arg);
            }
        }
    }

    /// <summary>
    /// Sets the parent's cell to whether any of the parent's children is on for this role. With
    /// children A off and B on, the parent becomes on; with both off, it becomes off. A call is
    /// sent only when the value actually changes. It then climbs to the grandparent, stopping when
    /// a parent has no row of its own.
    /// </summary>
    private async Task UpdateParentPermissions(BatchProcessingFunctionPermissionRow permissionRow, int securityRoleId)
    {
        var parentPermission = NorrorelFunctionPermission.GetByName(permissionRow
            .FunctionPermission.Enum.ParentFunctionPermissionName);

        if (parentPermission != null)
        {
            var linkedPermissions = NorrorelFunctionPermission.GetChildPermissions(parentPermission);
            var parentPermissionRow = FunctionProcessingRows.FirstOrDefault(p => p.FunctionPermission.PermissionName == parentPermission.Name);
            // The siblings are checked through the row cells, so a sibling changed earlier in the
            // same cascade is already counted.
            var functionPermission = FunctionProcessingRows.Where(p => linkedPermissions.Contains(p.FunctionPermission.Enum)).Any(p => (bool)p.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue);

            if (parentPermissionRow != null)
            {
                if ((bool)parentPermissionRow.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue != functionPermission)
                {
                    parentPermissionRow.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue = functionPermission;
                    var arg = new SetFunctionPermissionValueBatchProcessingArg([securityRoleId], functionPermission, [parentPermissionRow.FunctionPermission.PermissionName]);

                    await SetValueBatchProcessing(arg);
                }

                // Climbing goes on even when this parent did not change, so higher parents are
                // still re-checked.
                if (parentPermissionRow.FunctionPermission.Enum.ParentFunctionPermissionName != null)
                {
                    await UpdateParentPermissions(parentPermissionRow, securityRoleId);
                }
            }
        }
    }

    // Van een aangepaste functie de required permissions uitrekenen, niet gebruikte required functies zetten met een oud
    // Bestmix gedrag op de read-only. Elk aangepaste rij recursief uitrekenen om er zeker van te zijn dat de consistentie onderhouden wordt.
    private async Task UpdateRequiredPermissions(BatchProcessingFunctionPermissionRow permissionRow, int securityRoleId, bool recursive = true)
    {
        // Dependents are rows whose permission needs this one. If the edited cell is off for the
        // role, each dependent is turned off, saved and locked. If it is on, they are only
        // unlocked and keep their value. For example, if B depends on A and C on B, unchecking A
        // turns off and locks B, and recursion does the same to C. Rechecking A unlocks B, but C
        // stays locked because B is still off.
        var dependentPermissions = NorrorelFunctionPermission.GetDependentPermissions(permissionRow.FunctionPermission.Enum);
        var dependentFunctions = FunctionProcessingRows.Where(p => dependentPermissions.Contains(p.FunctionPermission.Enum)).ToList();

        foreach (var dependentFunction in dependentFunctions)
        {
            if (!(bool)permissionRow.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue)
            {
                dependentFunction.Values.FirstOrDefault(x => x.Id == securityRoleId).VisualValue = false;
                var arg = new SetFunctionPermissionValueBatchProcessingArg([securityRoleId], false, [dependentFunction.FunctionPermission.PermissionName]);

                await SetValueBatchProcessing(arg);
                // The lock is set after the save, so the cell is never locked while still showing
                // its old value.
                dependentFunction.ReadOnlyList.FirstOrDefault(x => x.Id == securityRoleId).VisualValue = true;
            }
            else
            {
                dependentFunction.ReadOnlyList.FirstOrDefault(x => x.Id == securityRoleId).VisualValue = false;
            }

            // The full pass in UpdateAllRequiredPermissions sets recursive to false because it
            // visits every row itself.
            if (recursive)
            {
                await UpdateRequiredPermissions(dependentFunction, securityRoleId);
            }
        }
    }

    // Van een aangepaste functie de required permissions uitrekenen, niet gebruikte required functies zetten met een oud
    // Bestmix gedrag op de read-only. Elk aangepaste rij recursief uitrekenen om er zeker van te zijn dat de consistentie onderhouden wordt.
    private async Task UpdateRequiredPermissions(BatchProcessingSecurityRoleRow permissionRow, string functionPermissionName, bool recursive = true)
    {
        // Same rule on one role row's own function list, found by name. Unlike the rows overload,
        // it sends a call for every dependent it visits. That call carries the dependent's value
        // and read-only flag, even when the value did not change.
        var functionPermission = permissionRow.FunctionPermissions.FirstOrDefault(x => x.PermissionName == functionPermissionName);

        if (functionPermission != null)
        {
            var dependentPermissions = NorrorelFunctionPermission.GetDependentPermissions(functionPermission.Enum);
            // Only dependents present in this role row's list are handled.
            var dependentFunctions = permissionRow.FunctionPermissions.Where(x => dependentPermissions.Contains(x.Enum)).ToList();

            foreach (var dependentFunction in dependentFunctions)
            {
                if (!functionPermission.Allowed)
                {
                    dependentFunction.Allowed = false;
                    dependentFunction.ReadOnly = true;
                }
                else
                {
                    dependentFunction.ReadOnly = false;
                }

                var arg = new SetFunctionPermissionValueBatchProcessingArg([permissionRow.SecurityRoleId], dependentFunction.Allowed, [dependentFunction.Enum.Name], dependentFunction.ReadOnly);

                await SetValueBatchProcessing(arg);

                if (recursive)
                {
                    // Recursion uses the dependent's name, so the lookup at the top finds it again
                    // in the same role row.
                    await UpdateRequiredPermissions(permissionRow, dependentFunction.PermissionName);
                }
            }
        }
    }

    /// <summary>
    /// Columns-layout counterpart. The parent step is skipped when the name is not in the row or
    /// the permission has no parent.
    /// </summary>
    private async Task UpdateChildAndParentPermissions(BatchProcessingSecurityRoleRow permissionRow, string functionPermissionName)
    {
        var functionPermission = permissionRow.FunctionPermissions.FirstOrDefault(x => x.PermissionName == functionPermissionName);
        await UpdateChildPermissions(permissionRow, functionPermissionName);

        if (functionPermission?.Enum.ParentFunctionPermissionName != null)
        {
            await UpdateParentPermissions(permissionRow, functionPermissionName);
        }
    }

    /// <summary>
    /// Same two-level child propagation as the rows overload, working on the role row's
    /// FunctionPermissions. Allowed flags are changed in place, and each changed level is sent in
    /// one call for this role.
    /// </summary>
    private async Task UpdateChildPermissions(BatchProcessingSecurityRoleRow permissionRow, string functionPermissionName)
    {
        var functionPermission = permissionRow.FunctionPermissions.FirstOrDefault(x => x.PermissionName == functionPermissionName);

        if (functionPermission != null)
        {
            var listOfListChildFunctionPermissions = new List<List<NorrorelFunctionPermission>>();
            var childFunctionPermissions = NorrorelFunctionPermission.GetChildPermissions(functionPermission.Enum);

            if (childFunctionPermissions.Any())
            {
                listOfListChildFunctionPermissions.Add(childFunctionPermissions);

                listOfListChildFunctionPermissions.AddRange(childFunctionPermissions.Select(childPermission =>
                    NorrorelFunctionPermission.GetChildPermissions(childPermission)));
            }

            // The value children copy is the edited permission's current Allowed flag in this role
            // row.
            var allowed = functionPermission.Allowed;

            foreach (var listOfListChildFunctionPermission in listOfListChildFunctionPermissions)
            {
                var functionPermissions = permissionRow.FunctionPermissions.Where(p => listOfListChildFunctionPermission.Contains(p.Enum)).ToList();
                var functionsToUpdate = new List<FunctionPermission>();

                foreach (var childFunction in functionPermissions)
                {
                    var requiredPermissionEnum = NorrorelFunctionPermission.GetRequiredFunctionPermission(childFunction.Enum);

                    if (requiredPermissionEnum != null)
                    {
                        var requiredFunctionPermission = permissionRow.FunctionPermissions.FirstOrDefault(p => p.PermissionName == requiredPermissionEnum.Name);

                        // A child whose required permission is present and not allowed in this
                        // role keeps its value.
                        if (requiredFunctionPermission != null && !requiredFunctionPermission.Allowed)
                        {
                            continue;
                        }
                    }

                    childFunction.Allowed = allowed;
                    functionsToUpdate.Add(childFunction);
                }

                if (functionsToUpdate.Any())
                {
                    var functionNames = functionsToUpdate.Select(p => p.PermissionName).ToList();
                    var arg = new SetFunctionPermissionValueBatchProcessingArg([permissionRow.SecurityRoleId], allowed, functionNames);

                    await SetValueBatchProcessing(arg);
                }
            }
        }
    }

    /// <summary>
    /// Sets the parent's Allowed flag to whether any of its children is allowed in this role row.
    /// It saves the parent only on change, then recurses upward by the parent's name until a parent
    /// is missing from the row or has no parent.
    /// </summary>
    private async Task UpdateParentPermissions(BatchProcessingSecurityRoleRow permissionRow, string functionPermissionName)
    {
        var functionPermission = permissionRow.FunctionPermissions.FirstOrDefault(x => x.PermissionName == functionPermissionName);

        if (functionPermission != null)
        {
            var parentPermission = NorrorelFunctionPermission.GetByName(functionPermission.Enum.ParentFunctionPermissionName);

            if (parentPermission != null)
            {
                var linkedPermissions = NorrorelFunctionPermission.GetChildPermissions(parentPermission);
                var parentPermissionColumn = permissionRow.FunctionPermissions.FirstOrDefault(p => p.PermissionName == parentPermission.Name);
                var functionPermissionAllowed = permissionRow.FunctionPermissions.Where(p => linkedPermissions.Contains(p.Enum)).Any(p => p.Allowed);

                if (parentPermissionColumn != null)
                {
                    if (parentPermissionColumn.Allowed != functionPermissionAllowed)
                    {
                        parentPermissionColumn.Allowed = functionPermissionAllowed;
                        var arg = new SetFunctionPermissionValueBatchProcessingArg([permissionRow.SecurityRoleId], functionPermissionAllowed, [parentPermissionColumn.PermissionName]);

                        await SetValueBatchProcessing(arg);
                    }

                    if (parentPermissionColumn.Enum.ParentFunctionPermissionName != null)
                    {
                        await UpdateParentPermissions(permissionRow, parentPermissionColumn.PermissionName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the functions-in-columns grid: code, description and a hidden extended description,
    /// then one checkbox column per cached function. The header reads "domain - type" or "domain -
    /// type - function". For example, domain Article, type Edit and no function give "Article -
    /// Edit". With no domain type the text begins with " - ".
    /// </summary>
    private NorrorelGridContext<BatchProcessingSecurityRoleRow> CreateFunctionAsColumnsProcessingGridContext()
    {
        var context = new NorrorelGridContext<BatchProcessingSecurityRoleRow>
                      {
                          GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
                      };

        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.SecurityRole.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.SecurityRole.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.SecurityRole.ExtendedDescriptionText).WithIsVisible(false);

        for (var counter = 0; counter < _FunctionPermissions.Count; counter++)
        {
            var tempCounter = counter;

            var text = $"{_FunctionPermissions[tempCounter].Enum.DomainType?.TranslateToken.TokenTranslatedValue ?? ""} - {_FunctionPermissions[tempCounter].Type + (_FunctionPermissions[tempCounter].Function == null ? "" : $" - {_FunctionPermissions[tempCounter].Function}")}";
            // Columns bind by index into each role row's FunctionPermissions, while edits and
            // select-all pass the name from _FunctionPermissions. So the binding relies on both
            // lists lining up position by position.
            context.AddFieldCheckBox(NorrorelTranslateToken.FromText(text),
                                     x => x.FunctionPermissions[tempCounter].Allowed,
                                     true,
                                     async x => { await FunctionInColumnsValueEdited(x, _FunctionPermissions[tempCounter].PermissionName); })
                .WithIsDynamic()
                .WithShowHeaderCheckBox(true)
                .WithHeaderCheckboxChanged(x => { FunctionPermissionSelectAll(x, _FunctionPermissions[tempCounter].PermissionName); })
                .WithAllowMoving(false)
                .WithDynamicIsReadonly<BatchProcessingSecurityRoleRow>(x => x.FunctionPermissions[tempCounter].ReadOnly);
        }

        // Read each time it is called, so the row list reassigned in SetProcessingGridContext
        // appears without a new context.
        context.DynamicItems = () => FunctionInColumnsProcessingRows;

        return context;
    }

    /// <summary>
    /// Handler for one function column's header checkbox. It sets that function for every visible
    /// role row and sends one batch call covering all their role ids. It then cascades children and
    /// parents per role and reruns the full required-permission pass once.
    /// </summary>
    private async void FunctionPermissionSelectAll(bool selected, string functionPermissionName)
    {
        var visibleRows = _functionAsColumnsProcessingGridContext.VisibleItems?.Invoke()?.OfType<BatchProcessingSecurityRoleRow>().ToList();

        if (visibleRows.IsNullOrEmpty())
        {
            return;
        }

        visibleRows.ForEach(r => { r.FunctionPermissions.First(x => x.PermissionName == functionPermissionName).Allowed = selected; });

        var arg = new SetFunctionPermissionValueBatchProcessingArg(visibleRows.Select(i => i.SecurityRoleId).ToList(),
            selected,
            [functionPermissionName]);

        await SetValueBatchProcessing(arg);

        foreach (var permissionRow in visibleRows)
        {
            await UpdateChildAndParentPermissions(permissionRow, functionPermissionName);
        }

        await UpdateAllRequiredPermissions();
    }

    /// <summary>
    /// Single-cell edit in the columns layout. It saves the value, updates children and parents by
    /// name, then runs the recursive required-permission update for this role row.
    /// </summary>
    private async Task FunctionInColumnsValueEdited(RowCellValue rowCell, string functionPermissionName)
    {
        var gridRow = (BatchProcessingSecurityRoleRow)rowCell.CurrentRow;
        var selected = (bool)rowCell.CellValue;
        var arg = new SetFunctionPermissionValueBatchProcessingArg([gridRow.SecurityRoleId], selected, [functionPermissionName]);

        await SetValueBatchProcessing(arg);

        await UpdateChildAndParentPermissions(gridRow, functionPermissionName);
        await UpdateRequiredPermissions(gridRow, functionPermissionName);
    }

    /// <summary>
    /// Builds the view-option dropdown and resets the view to functions-in-rows each time it is
    /// created. The dropdown is bound to ViewOptionName on this model, lists all view options, and
    /// routes changes to ViewChanged.
    /// </summary>
    public override INorrorelFormContext CreateCustomFieldViewContext()
    {
        ViewOptionName = BatchProcessingSecurityRoleFunctionsViewOptions.FunctionsInRows.Name;

        var formContext = new NorrorelFormContext<BatchProcessingBaseViewModel<BatchProcessingSecurityRoleRow>>();

        formContext.AddFieldEnumLookup(NorrorelTranslateToken.Empty,
                                       x => x.ViewOptionName,
                                       BatchProcessingSecurityRoleFunctionsViewOptions.GetAll(),
                                       ViewChanged,
                                       (DisplayWidth)300);

        formContext.Entity = this;

        // Labels in een ContentPresenter worden niet automatisch verborgen, daarom hier handmtig verbergen
        formContext.ShowLabels = false;

        return formContext;
    }

    protected override async Task ViewChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;

        // Clearing the grid first means the old layout's context is not shown while the new one is
        // built.
        ProcessingGridContext = null;

        // Pending changes in this model or in the shared state force a refresh, which drops the
        // cached lists and both contexts. Otherwise cached contexts are reused, and only the rows
        // layout recalculates its rows.
        var context = await SetProcessingGridContext(HasPendingChanges || _sharedState.HasPendingChanges);

        ProcessingGridContext = context;

        await Task.CompletedTask;
    }
}
