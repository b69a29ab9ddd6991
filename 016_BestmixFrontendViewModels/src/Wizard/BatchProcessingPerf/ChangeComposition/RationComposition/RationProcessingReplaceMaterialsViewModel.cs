/*
 * Lets the user review and edit the composition rows that a helper builds for a set of rations and
 * chosen replacement materials, and then save them. On activation it reads the rations and
 * material rows from the shared wizard state and gets three row lists from the helper. A
 * per-ration grid is narrowed by a ration navigation grid, a per-material grid is narrowed by a
 * material navigation grid, and a per-ration-and-material grid shows every row. Rows for one
 * ration and material share a DomainKey across the three lists, so each edit handler finds the
 * twin rows by key and copies the change into them. Edits also go to the helper, and Save hands it
 * the per-ration rows.
 */
using System.Collections;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// View model for the processing replace ingredients wizard page.
/// </summary>
public class RationProcessingReplaceMaterialsViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Cast to the concrete shared-state class because its pending-change flag, configuration,
    /// composition rows and enum helpers are read later. An explicit cast throws
    /// InvalidCastException if a different IFormulaChangeCompositionSharedState implementation is
    /// passed in.
    /// </summary>
    private readonly SharedBatchProcessingFormulaComposition _sharedState;
    /// <summary>
    /// Number of decimals shown in the four limit columns of all three grids. It is read while the
    /// grid contexts are built, so it must be assigned before the Create...GridContext calls in the
    /// constructor.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// The LowerLimit and UpperLimit columns receive this flag in the argument where Min and Max
    /// pass true. The grid builders read it, so it must also be set before any grid context is
    /// created.
    /// </summary>
    private readonly bool _hasFunctionManageLowerAndUpperLimits;

    /// <summary>
    /// Initializes a new instance of the <see cref="RationProcessingReplaceMaterialsViewModel"/> class.
    /// </summary>
    /// <param name="sharedState">The shared state for the wizard.</param>
    public RationProcessingReplaceMaterialsViewModel(IFormulaChangeCompositionSharedState sharedState, BatchProcessingRationReplaceCompositionHelper batchProcessingFormulaReplaceCompositionHelper)
    {
        Header = BestmixToken.UILabel_Processing;
        _sharedState = (SharedBatchProcessingFormulaComposition)sharedState;
        // The permission is checked once, when this view model is built, and kept in a readonly
        // field for the lifetime of the page.
        _hasFunctionManageLowerAndUpperLimits = Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);
        // The setting key is built from the ration domain type name, which is passed as both
        // arguments.
        RationNavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(
                UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ration.Name,
                    BestmixDomainType.Ration.Name));
        // When no value is stored for the key, the null-conditional chain yields null and the page
        // falls back to 4 decimals. A stored 2 gives two decimals in every Min, Max, LowerLimit
        // and UpperLimit column.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        BatchProcessingFormulaReplaceCompositionHelper = batchProcessingFormulaReplaceCompositionHelper;
        // Order matters here. The option context sets ViewOptionName and the three view flags
        // first. The navigation contexts must exist before anything preselects in them. Each grid
        // context then captures the decimals and the permission flag that were assigned above.
        CreateOptionViewContext();
        CreateRationNavigationGridContext();
        
        CreateMaterialNavigationGridContext();
        CreateViewPerRationGridContext();
        CreateViewPerMaterialGridContext();
        CreateViewPerRationAndMaterialGridContext();
    }

    /// <inheritdoc />
    public override async Task OnActivated()
    {
        // The base activation runs before any rows are loaded or any navigation item is selected.
        await base.OnActivated();
        // Rows are rebuilt only when an earlier wizard page has flagged changes. Returning to this
        // page without such a flag keeps the current rows, including any edits already made here.
        if (_sharedState.HasPendingChanges)
        {
            // These assignments must come before GetBatchProcessingRows, because that method reads
            // SelectedRations and SelectedMaterialTypedIds.
            SelectedRations = _sharedState.Configuration.GetEntities<ListRation>();
            SelectedMaterials = _sharedState.CompositionRows;
            // Only the typed ids go to the helper, one per composition row, in the same order as
            // CompositionRows.
            SelectedMaterialTypedIds = _sharedState.CompositionRows.Select(x => x.MaterialTypedId).ToList();

            await GetBatchProcessingRows();
            // The flag is cleared only after the fetch completes. If GetBatchProcessingRows
            // throws, the flag stays set and the next activation tries the load again.
            _sharedState.HasPendingChanges = false;
        }

        // Preselection runs on every activation, so the per-ration or per-material grid always
        // opens on the first item of its navigation list. The combined view has no navigation grid
        // and needs none.
        if (ViewPerRation)
        {
            PreSelectFirstRationInNavigation();
        }

        if (ViewPerMaterial)
        {
            PreSelectFirstMaterialInNavigation();
        }
    }

    /// <summary>
    /// Supplies the three row lists, receives value and constraint-type edits as they happen, and
    /// performs the final save.
    /// </summary>
    private BatchProcessingRationReplaceCompositionHelper BatchProcessingFormulaReplaceCompositionHelper { get; }

    #region Option view

    private void CreateOptionViewContext()
    {
        // Set the initial view option
        ViewOptionName = BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name; // Set default value, ViewChanged will set the correct filter value.
        // Each flag is true only when ViewOptionName equals the name of its own option, so at most
        // one is true as long as the option names differ.
        ViewPerRation = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRation.Name;
        ViewPerMaterial = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name;
        ViewPerRationAndMaterial =
            ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRationAndMaterial.Name;

        // The form is bound to this view model itself (Entity is set to this), so the lookup reads
        // and writes ViewOptionName. Its change callback goes through ViewChanged, so the flags
        // and navigation follow the new choice.
        var optionViewContext = new NorrorelFormContext<RationProcessingReplaceMaterialsViewModel>();
        optionViewContext.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer,
            x => x.ViewOptionName,
            BestmixRationBatchProcessingChangeCompositionViewOptions.GetAll(),
            viewOptionName => ViewChanged(viewOptionName), displayWidth: DisplayWidth.w150);
        optionViewContext.Entity = this;
        optionViewContext.LabelWidth = 100;

        OptionViewContext = optionViewContext;
    }

    /// <summary>
    /// Recomputes the three view flags from the chosen option and preselects the first item of the
    /// matching navigation grid, which also resets that view's filter. The per-ration-and-material
    /// grid has no fixed filter, so choosing it needs no further step. The method returns a
    /// completed task because the lookup callback expects a Task, and nothing here is asynchronous.
    /// </summary>
    private Task ViewChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        ViewPerRation = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRation.Name;
        ViewPerMaterial =
            ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name;
        ViewPerRationAndMaterial =
            ViewOptionName ==
            BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRationAndMaterial.Name;

        if (ViewPerRation)
        {
            PreSelectFirstRationInNavigation();
        }

        if (ViewPerMaterial)
        {
            PreSelectFirstMaterialInNavigation();
        }

        return Task.CompletedTask;
    }

    #endregion

    #region Ration navigation

    private void CreateRationNavigationGridContext()
    {
        // The navigation grid reads SelectedRations through a lambda, so a newly assigned list is
        // shown without rebuilding the context.
        RationNavigationContext =
            CommonGridContexts.CreateEntityNavigationGridContext<ListRation>(() => SelectedRations);
        // Picking a ration shows only the rows whose FormulaId equals that ration's id. The filter
        // is replaced, not combined, so only one ration is shown at a time. With no ration
        // selected, an empty filter is set instead.
        RationNavigationContext.SelectedItemChanged = ration =>
        {
            ViewPerRationFilter = ration == null ? new NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow>() : new NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow>(x => x.FormulaId, ration.Id);
            return Task.CompletedTask;
        };
    }

    private void PreSelectFirstRationInNavigation()
    {
        // FirstOrDefault yields null when no rations are selected. In that case nothing is
        // selected and the per-ration filter becomes an empty filter.
        var ration = SelectedRations.FirstOrDefault();
        // This must be executed with this special syntax, because otherwise the SelectedItemChanged event of the navigation context will not replace the grid list as it is handled in the viewmodel!
        RationNavigationContext.CurrentItem = RationNavigationContext.SelectedItem = ration;
        // The filter is also set directly here, with the same FormulaId rule used by the
        // SelectedItemChanged handler. Keep the two rules alike when changing either one.
        ViewPerRationFilter = ration == null
            ? new NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow>()
            : new NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow>(
                x => x.FormulaId, ration.Id);
    }

    #endregion

    #region View per ration

    /// <summary>
    /// Builds the per-ration grid over ViewPerRationRows, narrowed by ViewPerRationFilter.
    /// Read-only identification columns go in a first band. The take-over flag, the constraint
    /// type, Use and the four limit columns go in a second band, which is separated from the first.
    /// </summary>
    private void CreateViewPerRationGridContext()
    {
        var formulaCompositionGridContext = new NorrorelGridContext<BatchProcessingRationChangeCompositionPerRationRow>();
        // The application settings decide below whether a hidden Status column is added.
        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        formulaCompositionGridContext.GridBands = [];
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var takeOverAmountBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        // The Result column shows each row's change outcome and is never editable. The edit
        // handlers change it, moving NoAction to Update or swapping it with the alternate name.
        formulaCompositionGridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll()).WithIsEditable(false);
        // The Code cell uses the image decorator. Its row type is given explicitly because two
        // CompositionCodeDecorator overloads exist.
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code).WithDecorator<BatchProcessingRationChangeCompositionPerMaterialRow>(CompositionCodeDecorator);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        // The Status column appears when either statuses or recipe statuses are switched on, and
        // it starts hidden.
        if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
        {
            formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
        }

        // This runs when only the identification columns exist, so just those land in emptyBand.
        // Moving it below the editable columns would put every column into the first band.
        formulaCompositionGridContext.GridFields.ForEach(x => x.Band = emptyBand);
        formulaCompositionGridContext.GridBands.Add(emptyBand);
        formulaCompositionGridContext.AddBandSeparator = true;

        // These four expressions are given to every limit column's decorator. The decorator reads
        // all four values of a row, so the look of one cell can depend on the other three.
        Expression<Func<BatchProcessingRationChangeCompositionPerRationRow, object>>[] compositionFields =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit
        ];

        // An Equal filter on the constraint type's FilterCharacters. The Type lookup below uses it
        // together with each row's PossibleConstraintTypesFilterValue.
        var filterByCharactersFilter =
            new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters,
                NorrorelFilterOperator.Equal);

        // TakeOverAmountChanged copies this checkbox to the twin rows in the other views and swaps
        // their result names. Like every column in this band, it becomes read-only on rows whose
        // IsTargetNotValid is true.
        formulaCompositionGridContext.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, x => x.TakeOverAmount, true, TakeOverAmountChanged).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsTargetNotValid);
        // A choice in a single cell goes to MaterialConstraintTypeChanged. A column-wide replace
        // goes to ConstraintTypeReplace, together with a copy of the grid's selection taken at the
        // moment of the replace.
        formulaCompositionGridContext
            .AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                x => x.TranslatedConstraintType, x => x.ConstraintTypes, filterByCharactersFilter,
                x => x.PossibleConstraintTypesFilterValue,
                isEditable: true, MaterialConstraintTypeChanged).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsTargetNotValid)
            .OnColumnReplaceValues = x => ConstraintTypeReplace(x, [.. formulaCompositionGridContext.SelectedItems]);

        // Editable columns:
        formulaCompositionGridContext.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use, x => x.Use, true, arg => OnGridCellsUserEdited(arg, "Use")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsTargetNotValid);
        // Each limit column passes its own property name to OnGridCellsUserEdited. The helper
        // receives that name along with the edited cells, so it has to stay equal to the bound
        // property's name.
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min, x => x.VisualMinimum, true, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualMinimum")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedRationRestrictionsDecorator(x, "VisualMinimum"), compositionFields);
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max, x => x.VisualMaximum, true, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualMaximum")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedRationRestrictionsDecorator(x, "VisualMaximum"), compositionFields);
        // The limit columns take the permission flag in the argument where Min and Max pass true.
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit, x => x.VisualLowerLimit, _hasFunctionManageLowerAndUpperLimits, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualLowerLimit")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedRationRestrictionsDecorator(x, "VisualLowerLimit"), compositionFields);
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit, x => x.VisualUpperLimit, _hasFunctionManageLowerAndUpperLimits, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualUpperLimit")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedRationRestrictionsDecorator(x, "VisualUpperLimit"), compositionFields);
        formulaCompositionGridContext.GridBands.Add(takeOverAmountBand);

        formulaCompositionGridContext.ShowAutoFilterRow = true;
        formulaCompositionGridContext.EnableCustomRowColoring = true;
        // The grid reads both lambdas instead of keeping their values, so a later assignment to
        // ViewPerRationRows or ViewPerRationFilter changes what the grid shows.
        formulaCompositionGridContext.DynamicItems = () => ViewPerRationRows;
        formulaCompositionGridContext.DynamicFixedFilter = () => ViewPerRationFilter;

        // The context menu holds a single Set all button.
        formulaCompositionGridContext.ContextMenuItems = CreateViewPerRationContextMenu();

        ViewPerRationGridContext = formulaCompositionGridContext;
    }

    private NorrorelMenuItemCollection CreateViewPerRationContextMenu()
    {
        // The command's can-execute check is CanSetAllViewPerRation. The button's own lambda
        // always returns true.
        var setAllCommand = CommandBuilder.CreateAsync(SetAllViewPerRation, () => CanSetAllViewPerRation);
        var menuItems = new NorrorelMenuItemCollection();
        menuItems.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAllCommand, () => true, false));
        return menuItems;
    }

    /// <summary>
    /// Copies the selected cell's value into the same column of every other visible row. For
    /// example, with three visible rows and a selected Max of 12.5, the two other rows get
    /// VisualMaximum 12.5, and two RowCellValue entries go to OnGridCellsUserEdited. The selected
    /// row is not in that list because it already holds the value.
    /// </summary>
    private async Task SetAllViewPerRation()
    {
        // Only the grid's visible items are considered. When there are none, the command ends
        // without any change.
        var visibleRows = ViewPerRationGridContext.VisibleItems().OfType<BatchProcessingRationChangeCompositionPerRationRow>().ToList();
        if (visibleRows.IsNullOrEmpty())
        {
            return;
        }

        // The selected item is cast to a per-ration row, and the key of the selected column
        // decides which property is copied.
        var selectedRow = (BatchProcessingRationChangeCompositionPerRationRow)ViewPerRationGridContext.SelectedItem;
        var selectedColumn = ViewPerRationGridContext.SelectedColumn.Key;
        string fieldName = null;
        var value = new double?();

        // Column keys map to the four limit properties. Any other column, such as Use, leaves
        // fieldName null, and the method returns without touching a row.
        switch (selectedColumn.Name)
        {
            case "Max":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum);
                value = selectedRow.VisualMaximum;
                break;
            case "Min":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum);
                value = selectedRow.VisualMinimum;
                break;
            case "UpperLimit":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit);
                value = selectedRow.VisualUpperLimit;
                break;
            case "LowerLimit":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit);
                value = selectedRow.VisualLowerLimit;
                break;
        }

        if (fieldName == null)
        {
            return;
        }

        // The selected row is left out by comparing DomainKey values.
        var otherRows = visibleRows.Where(r => r.DomainKey != selectedRow.DomainKey).ToList();
        var gridCellsUserEdited = new List<RowCellValue>();
        foreach (var row in otherRows)
        {
            switch (fieldName)
            {
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum):
                    row.VisualMinimum = value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum):
                    row.VisualMaximum = value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit):
                    row.VisualLowerLimit = value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit):
                    row.VisualUpperLimit = value;
                    break;
            }

            gridCellsUserEdited.Add(new RowCellValue(row, value));
        }

        // This is the same path a manual cell edit takes, so the helper and the twin rows in the
        // other views are updated for all changed rows in one call.
        await OnGridCellsUserEdited(gridCellsUserEdited, fieldName);
    }

    /// <summary>
    /// Adds the material's image as an icon on the Code cell. A row without an image gets an empty
    /// decoration.
    /// </summary>
    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingRationChangeCompositionPerMaterialRow> compositionRow)
    {
        var decoration = new NorrorelGridCellDecoration();
        var materialRow = compositionRow.CurrentRow;
        if (materialRow.Image != null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(materialRow.Image));
        }

        return decoration;
    }

    /// <summary>
    /// Passes the row's four limit values, together with the name of the field being decorated, to
    /// the shared restrictions decorator.
    /// </summary>
    private NorrorelGridCellDecoration ConsolidatedRationRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        var currentRow = (BatchProcessingRationChangeCompositionPerRationRow)x.CurrentRow;
        var visualMinimum = currentRow.VisualMinimum;
        var visualMaximum = currentRow.VisualMaximum;
        var visualLowerLimit = currentRow.VisualLowerLimit;
        var visualUpperLimit = currentRow.VisualUpperLimit;
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
            visualMinimum,
            visualMaximum, visualLowerLimit,
            visualUpperLimit,
            null, currentRow));
    }


    #endregion

    #region View per material

    /// <summary>
    /// Builds the per-material grid over ViewPerMaterialRows, narrowed by ViewPerMaterialFilter
    /// from the material navigation. Its identification columns come from the row's Ration instead
    /// of its Material.
    /// </summary>
    private void CreateViewPerMaterialGridContext()
    {
        var formulaCompositionGridContext = new NorrorelGridContext<BatchProcessingRationChangeCompositionPerMaterialRow>();
        formulaCompositionGridContext.GridBands = [];
        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var takeOverAmountBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        formulaCompositionGridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll()).WithIsEditable(false);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ration.Code);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ration.DescriptionOrNoDescription);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ration.ExtendedDescriptionText).WithIsVisible(false);
        formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Ration.Site.DescriptionOrNoDescription);
        formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ration.Customer.DescriptionOrNoDescription);
        // Only UseStatuses is checked here, while the per-ration and combined grids also accept
        // UseRecipeStatuses.
        if (applicationSettings.UseStatuses)
        {
            formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ration.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        // As in the per-ration grid, this runs before the editable columns are added, so only the
        // identification columns go to emptyBand.
        formulaCompositionGridContext.GridFields.ForEach(x => x.Band = emptyBand);
        formulaCompositionGridContext.GridBands.Add(emptyBand);
        formulaCompositionGridContext.AddBandSeparator = true;

        // Every limit column's decorator receives all four expressions, because the decorator
        // reads all four values of the row.
        Expression<Func<BatchProcessingRationChangeCompositionPerMaterialRow, object>>[] compositionFields =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit
        ];
        var filterByCharactersFilter =
            new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters,
                NorrorelFilterOperator.Equal);

        // This checkbox is mirrored to the per-ration and combined twins by TakeOverAmountChanged,
        // and is read-only where IsTargetNotValid is true.
        formulaCompositionGridContext.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, x => x.TakeOverAmount, true, TakeOverAmountChanged).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.IsTargetNotValid);
        // A single-cell type change goes to the per-material overload of
        // MaterialConstraintTypeChanged. A column replace goes to the per-material overload of
        // ConstraintTypeReplace, with a copy of the current selection.
        formulaCompositionGridContext.AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type, x => x.TranslatedConstraintType, x => x.ConstraintTypes, filterByCharactersFilter, x => x.PossibleConstraintTypesFilterValue, isEditable: true, MaterialConstraintTypeChanged).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.IsTargetNotValid).OnColumnReplaceValues = x => ConstraintTypeReplace(x, [.. formulaCompositionGridContext.SelectedItems]);

        formulaCompositionGridContext.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use, x => x.Use, true, arg => OnGridCellsUserEdited(arg, "Use")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.IsTargetNotValid);
        // Each limit column passes its property name to OnGridCellsUserEdited, which forwards that
        // name to the helper with the edited cells.
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min, x => x.VisualMinimum, true, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualMinimum")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedMaterialRestrictionsDecorator(x, "VisualMinimum"), compositionFields);
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max, x => x.VisualMaximum, true, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualMaximum")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedMaterialRestrictionsDecorator(x, "VisualMaximum"), compositionFields);
        // The limit columns take the permission flag in the argument where Min and Max pass true.
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit, x => x.VisualLowerLimit, _hasFunctionManageLowerAndUpperLimits, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualLowerLimit")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedMaterialRestrictionsDecorator(x, "VisualLowerLimit"), compositionFields);
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit, x => x.VisualUpperLimit, _hasFunctionManageLowerAndUpperLimits, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualUpperLimit")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedMaterialRestrictionsDecorator(x, "VisualUpperLimit"), compositionFields);
        formulaCompositionGridContext.GridBands.Add(takeOverAmountBand);

        formulaCompositionGridContext.ShowAutoFilterRow = true;
        formulaCompositionGridContext.EnableCustomRowColoring = true;
        // Both lambdas are read by the grid, so assigning new rows or a new filter is picked up
        // without rebuilding the context.
        formulaCompositionGridContext.DynamicItems = () => ViewPerMaterialRows;
        formulaCompositionGridContext.DynamicFixedFilter = () => ViewPerMaterialFilter;

        formulaCompositionGridContext.ContextMenuItems = CreateViewPerMaterialContextMenu();

        ViewPerMaterialGridContext = formulaCompositionGridContext;
    }

    /// <summary>
    /// Works like SetAllViewPerRation on the per-material grid. The BusyIndicator is declared with
    /// using, so it covers the whole method and is disposed on every return, including the early
    /// ones.
    /// </summary>
    private async Task SetAllViewPerMaterial()
    {
        using var busy = new BusyIndicator(this, ViewPerMaterialGridContext);
        var visibleRows = ViewPerMaterialGridContext.VisibleItems().OfType<BatchProcessingRationChangeCompositionPerMaterialRow>().ToList();
        if (visibleRows.IsNullOrEmpty())
        {
            return;
        }

        // The selected item is cast to a per-material row, and its value in the selected column
        // becomes the value for all the others.
        var selectedRow = (BatchProcessingRationChangeCompositionPerMaterialRow)ViewPerMaterialGridContext.SelectedItem;
        var selectedColumn = ViewPerMaterialGridContext.SelectedColumn.Key;
        string fieldName = null;
        double? value = null;

        // Only the four limit columns map to a field. Any other column leaves fieldName null and
        // ends the method.
        switch (selectedColumn.Name)
        {
            case "Max":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerMaterialRow.VisualMaximum);
                value = selectedRow.VisualMaximum;
                break;
            case "Min":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerMaterialRow.VisualMinimum);
                value = selectedRow.VisualMinimum;
                break;
            case "UpperLimit":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerMaterialRow.VisualUpperLimit);
                value = selectedRow.VisualUpperLimit;
                break;
            case "LowerLimit":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerMaterialRow.VisualLowerLimit);
                value = selectedRow.VisualLowerLimit;
                break;
        }

        if (fieldName == null)
        {
            return;
        }

        // The selected row is skipped by DomainKey because it already holds the value.
        var otherRows = visibleRows.Where(r => r.DomainKey != selectedRow.DomainKey).ToList();
        var gridCellsUserEdited = new List<RowCellValue>();
        foreach (var row in otherRows)
        {
            switch (fieldName)
            {
                case nameof(BatchProcessingRationChangeCompositionPerMaterialRow.VisualMinimum):
                    row.VisualMinimum = value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerMaterialRow.VisualMaximum):
                    row.VisualMaximum = value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerMaterialRow.VisualLowerLimit):
                    row.VisualLowerLimit = value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerMaterialRow.VisualUpperLimit):
                    row.VisualUpperLimit = value;
                    break;
            }

            gridCellsUserEdited.Add(new RowCellValue(row, value));
        }

        // The changed rows go through the same handler as manual edits, which notifies the helper
        // and updates the per-ration and combined twins.
        await OnGridCellsUserEdited(gridCellsUserEdited, fieldName);
    }

    private NorrorelMenuItemCollection CreateViewPerMaterialContextMenu()
    {
        // The can-execute check is CanSetAllViewPerMaterial, and the button's own lambda always
        // returns true.
        var setAllCommand = CommandBuilder.CreateAsync(SetAllViewPerMaterial, () => CanSetAllViewPerMaterial);
        var menuItems = new NorrorelMenuItemCollection();
        menuItems.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAllCommand, () => true, false));
        return menuItems;
    }

    private NorrorelGridCellDecoration ConsolidatedMaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        // Collects the row's four limit values for the shared restrictions decorator, along with
        // the name of the field being decorated.
        var currentRow = (BatchProcessingRationChangeCompositionPerMaterialRow)x.CurrentRow;
        var visualMinimum = currentRow.VisualMinimum;
        var visualMaximum = currentRow.VisualMaximum;
        var visualLowerLimit = currentRow.VisualLowerLimit;
        var visualUpperLimit = currentRow.VisualUpperLimit;
        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
            visualMinimum,
            visualMaximum, visualLowerLimit,
            visualUpperLimit,
            null, currentRow));
    }

    #endregion

    #region Material navigation

    /// <summary>
    /// Builds the list of replacement materials: one stretched column showing
    /// ReplaceWithDisplayValue, single selection, and no grid lines, indicator, filter row or
    /// footer.
    /// </summary>
    private void CreateMaterialNavigationGridContext()
    {
        MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();
        MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_ReplaceWithMaterials, x => x.ReplaceWithDisplayValue)
            .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator)
            .WithWidthInStars();
        MaterialNavigationContext.ShowGridLines = false;
        MaterialNavigationContext.ShowIndicator = false;
        MaterialNavigationContext.ShowAutoFilterRow = false;
        MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
        MaterialNavigationContext.IsMultiSelect = false;
        MaterialNavigationContext.ShowFooter = false;
        MaterialNavigationContext.ShowTotalOnFooter = false;
        // Reads SelectedMaterials through a lambda, so the list assigned on activation is what the
        // grid shows.
        MaterialNavigationContext.DynamicItems = () => SelectedMaterials;
        MaterialNavigationContext.SelectedItemChanged = material =>
        {
            // With no material selected, the per-material grid gets an empty filter.
            if (material == null)
            {
                ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>();
                return Task.CompletedTask;
            }

            // For example, a row whose ReplaceByMaterialTypeName is the product master type
            // filters on MaterialId equal to ReplaceWithProductId and MaterialTypeName equal to
            // the product type name. Any other type filters on ReplaceWithMaterialId and keeps its
            // own type name.
            var currentMaterialId = material.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                ? material.ReplaceWithProductId
                : material.ReplaceWithMaterialId;
            var currentMaterialTypeName = material.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                ? BestmixDomainType.Product.Name
                : material.ReplaceByMaterialTypeName;
            var materialIdFilter =
                new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(x =>
                        x.MaterialId, currentMaterialId);
            var typeNameFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(x =>
                    x.MaterialTypeName,
                currentMaterialTypeName);
            // Both parts must match (And), so rows of a different material type that happen to
            // share the same id are not shown.
            ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(
                NorrorelBooleanOperator.And, [materialIdFilter, typeNameFilter]);
            return Task.CompletedTask;
        };
    }

    private void PreSelectFirstMaterialInNavigation()
    {
        // FirstOrDefault yields null for an empty list, which selects nothing and sets an empty
        // filter.
        var material = SelectedMaterials.FirstOrDefault();
        // This must be executed with this special syntax, because otherwise the SelectedItemChanged event of the navigation context will not replace the grid list as it is handled in the viewmodel!
        MaterialNavigationContext.CurrentItem = MaterialNavigationContext.SelectedItem = material;
        // This repeats the product-master rule of the SelectedItemChanged handler. Keep both in
        // step when either one changes.
        ViewPerMaterialFilter = material == null
            ? new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>()
            : new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(
                NorrorelBooleanOperator.And,
                [
                    new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.MaterialId,
                        material.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                            ? material.ReplaceWithProductId
                            : material.ReplaceWithMaterialId),
                    new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.MaterialTypeName,
                        material.ReplaceByMaterialTypeName == BestmixDomainType.ProductMaster.Name
                            ? BestmixDomainType.Product.Name
                            : material.ReplaceByMaterialTypeName)
                ]);
    }

    /// <summary>
    /// Decorates the navigation column with the replacement material's image. A row without
    /// ReplaceWithImage gets an empty decoration.
    /// </summary>
    public NorrorelGridCellDecoration CompositionCodeDecorator(
        RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        var decoration = new NorrorelGridCellDecoration();
        var materialRow = compositionRow.CurrentRow;
        if (materialRow.ReplaceWithImage != null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(materialRow.ReplaceWithImage));
        }

        return decoration;
    }
    #endregion

    #region View per ration and material

    /// <summary>
    /// Builds the combined grid over ViewPerRationAndMaterialRows. It adds a ration information
    /// column next to the material columns and sets no fixed filter, so it always lists every row.
    /// </summary>
    private void CreateViewPerRationAndMaterialGridContext()
    {
        var formulaCompositionGridContext =
            new NorrorelGridContext<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>();
        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
        formulaCompositionGridContext.GridBands = [];
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var takeOverAmountBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        formulaCompositionGridContext.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeCompositionResult, BestmixChangeCompositionResult.GetAll()).WithIsEditable(false);
        formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Ration, x => x.RationInformation);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code).WithDecorator<BatchProcessingRationChangeCompositionPerMaterialRow>(CompositionCodeDecorator);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        formulaCompositionGridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Version);
        // The hidden Status column is added when either statuses or recipe statuses are switched
        // on.
        if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
        {
            formulaCompositionGridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Status).WithIsVisible(false);
        }

        // This runs while only the identification columns exist, so just those go into emptyBand.
        formulaCompositionGridContext.GridFields.ForEach(x => x.Band = emptyBand);
        formulaCompositionGridContext.GridBands.Add(emptyBand);
        formulaCompositionGridContext.AddBandSeparator = true;

        Expression<Func<BatchProcessingRationChangeCompositionPerRationAndMaterialRow, object>>[] compositionFields =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit
        ];

        var filterByCharactersFilter =
            new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters,
                NorrorelFilterOperator.Equal);

        // The take-over flag is mirrored to the per-ration and per-material twins, and is
        // read-only where IsTargetNotValid is true.
        formulaCompositionGridContext.AddFieldCheckBox(BestmixToken.UILabel_TakeOverAmount, x => x.TakeOverAmount, true, TakeOverAmountChanged).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x => x.IsTargetNotValid);
        // Type changes go to MaterialConstraintTypeChanged, and column replaces go to
        // ConstraintTypeReplace with a copy of the current selection.
        formulaCompositionGridContext
            .AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                x => x.TranslatedConstraintType, x => x.ConstraintTypes, filterByCharactersFilter,
                x => x.PossibleConstraintTypesFilterValue,
                isEditable: true, MaterialConstraintTypeChanged).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x => x.IsTargetNotValid)
            .OnColumnReplaceValues = x => ConstraintTypeReplace(x, [.. formulaCompositionGridContext.SelectedItems]);

        // Editable columns:
        formulaCompositionGridContext.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use, x => x.Use, true, arg => OnGridCellsUserEdited(arg, "Use")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x => x.IsTargetNotValid);
        // Each limit column hands its property name and the edited cells to OnGridCellsUserEdited,
        // which forwards them to the helper and copies the values to the twin rows.
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min, x => x.VisualMinimum, true, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualMinimum")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedRationAndMaterialRestrictionsDecorator(x, "VisualMinimum"), compositionFields);
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max, x => x.VisualMaximum, true, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualMaximum")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedRationAndMaterialRestrictionsDecorator(x, "VisualMaximum"), compositionFields);
        // The limit columns take the permission flag in the argument where Min and Max pass true.
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit, x => x.VisualLowerLimit, _hasFunctionManageLowerAndUpperLimits, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualLowerLimit")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedRationAndMaterialRestrictionsDecorator(x, "VisualLowerLimit"), compositionFields);
        formulaCompositionGridContext.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit, x => x.VisualUpperLimit, _hasFunctionManageLowerAndUpperLimits, _compositionDecimals, arg => OnGridCellsUserEdited(arg, "VisualUpperLimit")).WithBand(takeOverAmountBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x => x.IsTargetNotValid).WithDecorator(x => ConsolidatedRationAndMaterialRestrictionsDecorator(x, "VisualUpperLimit"), compositionFields);
        formulaCompositionGridContext.GridBands.Add(takeOverAmountBand);

        formulaCompositionGridContext.ShowAutoFilterRow = true;
        formulaCompositionGridContext.EnableCustomRowColoring = true;
        // No DynamicFixedFilter is set, so only the auto-filter row narrows this grid.
        formulaCompositionGridContext.DynamicItems = () => ViewPerRationAndMaterialRows;

        formulaCompositionGridContext.ContextMenuItems = CreateViewPerRationAndMaterialContextMenu();

        ViewPerRationAndMaterialGridContext = formulaCompositionGridContext;
    }

    private NorrorelMenuItemCollection CreateViewPerRationAndMaterialContextMenu()
    {
        // The can-execute check is CanSetAllViewPerRationAndMaterial, and the button's own lambda
        // always returns true.
        var setAllCommand = CommandBuilder.CreateAsync(SetAllViewPerRationAndMaterial, () => CanSetAllViewPerRationAndMaterial);
        var menuItems = new NorrorelMenuItemCollection();
        menuItems.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAllCommand, () => true, false));
        return menuItems;
    }

    /// <summary>
    /// Besides the four limit columns, this also copies the Use column. For example, if the
    /// selected row's Use is true, every other visible row gets Use true, and the changed rows go
    /// through OnGridCellsUserEdited under the field name Use.
    /// </summary>
    private async Task SetAllViewPerRationAndMaterial()
    {
        // OfType keeps only the items that are per-ration rows. Any other item is dropped before
        // values are copied, and an empty result ends the method.
        var visibleRows = ViewPerRationAndMaterialGridContext.VisibleItems().OfType<BatchProcessingRationChangeCompositionPerRationRow>().ToList();
        if (visibleRows.IsNullOrEmpty())
        {
            return;
        }

        var selectedRow = (BatchProcessingRationChangeCompositionPerRationRow)ViewPerRationAndMaterialGridContext.SelectedItem;
        var selectedColumn = ViewPerRationAndMaterialGridContext.SelectedColumn.Key;
        string fieldName = null;
        // Held as object because the value is a double? for the limit columns and a bool for Use.
        // It is cast back for each field below.
        object value = null;

        switch (selectedColumn.Name)
        {
            case "Max":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum);
                value = selectedRow.VisualMaximum;
                break;
            case "Min":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum);
                value = selectedRow.VisualMinimum;
                break;
            case "UpperLimit":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit);
                value = selectedRow.VisualUpperLimit;
                break;
            case "LowerLimit":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit);
                value = selectedRow.VisualLowerLimit;
                break;
            case "Use":
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.Use);
                value = selectedRow.Use;
                break;
        }

        if (fieldName == null)
        {
            return;
        }

        var otherRows = visibleRows.Where(r => r.DomainKey != selectedRow.DomainKey).ToList();
        var gridCellsUserEdited = new List<RowCellValue>();
        foreach (var row in otherRows)
        {
            switch (fieldName)
            {
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum):
                    // The cast back to double? matches the value taken from one of the four limit
                    // properties.
                    row.VisualMinimum = (double?)value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum):
                    row.VisualMaximum = (double?)value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit):
                    row.VisualLowerLimit = (double?)value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit):
                    row.VisualUpperLimit = (double?)value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.Use):
                    // Unboxes the bool read from the selected row's Use.
                    row.Use = (bool)value;
                    break;
            }

            // Each entry carries the row and the boxed value that was copied into it.
            gridCellsUserEdited.Add(new RowCellValue(row, value));
        }

        await OnGridCellsUserEdited(gridCellsUserEdited, fieldName);
    }

    private NorrorelGridCellDecoration ConsolidatedRationAndMaterialRestrictionsDecorator(RowCellValue x,
        string fieldName)
    {
        // Collects the combined row's four limit values for the shared restrictions decorator,
        // along with the name of the field being decorated.
        var currentRow = (BatchProcessingRationChangeCompositionPerRationAndMaterialRow)x.CurrentRow;
        var visualMinimum = currentRow.VisualMinimum;
        var visualMaximum = currentRow.VisualMaximum;
        var visualLowerLimit = currentRow.VisualLowerLimit;
        var visualUpperLimit = currentRow.VisualUpperLimit;

        return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName,
            visualMinimum,
            visualMaximum, visualLowerLimit,
            visualUpperLimit,
            null, currentRow));
    }

    #endregion

    #region Common Grid cell edit actions

    /// <summary>
    /// Central handler for value edits from every grid and from Set all. It first awaits the helper
    /// with the field name and the edited cells. Then, for each edited row, it finds the twins in
    /// the other two lists by DomainKey, moves their result from NoAction to Update, and copies the
    /// four limit values. For example, if per-ration row K gets Min 2, the per-material and
    /// combined rows K also get VisualMinimum 2.
    /// </summary>
    private async Task OnGridCellsUserEdited(List<RowCellValue> arg, string fieldName)
    {
        await BatchProcessingFormulaReplaceCompositionHelper.SetFormulaMaterialValueTask(fieldName, arg);
        // ToDictionary throws ArgumentException if two rows in one list share a DomainKey, so each
        // list must hold unique keys.
        var perRationRows =
            ViewPerRationRows.ToDictionary(r => r.DomainKey);
        var perMaterialRows =
            ViewPerMaterialRows.ToDictionary(r => r.DomainKey);
        var perRationAndMaterialRows = ViewPerRationAndMaterialRows.ToDictionary(r => r.DomainKey);

        foreach (var rowCellValue in arg)
        {
            // The pattern cases are tested from top to bottom, and the first matching row type is
            // used.
            switch (rowCellValue.CurrentRow)
            {
                case BatchProcessingRationChangeCompositionPerRationAndMaterialRow perRationAndMaterialRow:
                {
                    // Only NoAction is promoted to Update. Any other result on a row is kept as it
                    // is.
                    if (perRationAndMaterialRow.ChangeCompositionResultName ==
                        BestmixChangeCompositionResult.NoAction.Name)
                    {
                        perRationAndMaterialRow.ChangeCompositionResultName =
                            BestmixChangeCompositionResult.Update.Name;
                    }
                    var recipeRow = perRationRows.GetValueForKey(perRationAndMaterialRow.DomainKey);
                    if (recipeRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                    {
                        recipeRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    }
                    var materialRow = perMaterialRows.GetValueForKey(perRationAndMaterialRow.DomainKey);
                    if (materialRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                    {
                        materialRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    }
                    // All four limits are copied, not only the edited field, so twin rows end up
                    // with identical limits. Use and the other fields are not copied by this loop.
                    recipeRow.VisualMinimum = perRationAndMaterialRow.VisualMinimum;
                    recipeRow.VisualMaximum = perRationAndMaterialRow.VisualMaximum;
                    recipeRow.VisualLowerLimit = perRationAndMaterialRow.VisualLowerLimit;
                    recipeRow.VisualUpperLimit = perRationAndMaterialRow.VisualUpperLimit;
                    materialRow.VisualMinimum = perRationAndMaterialRow.VisualMinimum;
                    materialRow.VisualMaximum = perRationAndMaterialRow.VisualMaximum;
                    materialRow.VisualLowerLimit = perRationAndMaterialRow.VisualLowerLimit;
                    materialRow.VisualUpperLimit = perRationAndMaterialRow.VisualUpperLimit;
                    break;
                }
                case BatchProcessingRationChangeCompositionPerRationRow perRationRow:
                {
                    if (perRationRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                    {
                        perRationRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    }
                    // The twin in the per-material list is found by the edited per-ration row's
                    // DomainKey.
                    var materialRow = perMaterialRows.GetValueForKey(perRationRow.DomainKey);
                    if (materialRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                    {
                        materialRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    }
                    var compositionRow = perRationAndMaterialRows.GetValueForKey(perRationRow.DomainKey);
                    if (compositionRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                    {
                        compositionRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    }

                    materialRow.VisualMinimum = perRationRow.VisualMinimum;
                    materialRow.VisualMaximum = perRationRow.VisualMaximum;
                    materialRow.VisualLowerLimit = perRationRow.VisualLowerLimit;
                    materialRow.VisualUpperLimit = perRationRow.VisualUpperLimit;
                    compositionRow.VisualMinimum = perRationRow.VisualMinimum;
                    compositionRow.VisualMaximum = perRationRow.VisualMaximum;
                    compositionRow.VisualLowerLimit = perRationRow.VisualLowerLimit;
                    compositionRow.VisualUpperLimit = perRationRow.VisualUpperLimit;
                    break;
                }
                case BatchProcessingRationChangeCompositionPerMaterialRow perMaterialRow:
                {
                    if (perMaterialRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                    {
                        perMaterialRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    }
                    // The per-ration twin is found by the per-material row's DomainKey, and the
                    // combined twin is found the same way below.
                    var recipeRow = perRationRows.GetValueForKey(perMaterialRow.DomainKey);
                    if (recipeRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                    {
                        recipeRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    }
                    var compositionRow = perRationAndMaterialRows.GetValueForKey(perMaterialRow.DomainKey);
                    if (compositionRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
                    {
                        compositionRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
                    }

                    recipeRow.VisualMinimum = perMaterialRow.VisualMinimum;
                    recipeRow.VisualMaximum = perMaterialRow.VisualMaximum;
                    recipeRow.VisualLowerLimit = perMaterialRow.VisualLowerLimit;
                    recipeRow.VisualUpperLimit = perMaterialRow.VisualUpperLimit;
                    compositionRow.VisualMinimum = perMaterialRow.VisualMinimum;
                    compositionRow.VisualMaximum = perMaterialRow.VisualMaximum;
                    compositionRow.VisualLowerLimit = perMaterialRow.VisualLowerLimit;
                    compositionRow.VisualUpperLimit = perMaterialRow.VisualUpperLimit;
                    break;
                }
            }
        }
    }

    #endregion

    #region Classes

    /// <summary>
    /// Backing fields for the three grid contexts, exposed through the interface type.
    /// </summary>
    private Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext _viewPerRationGridContext;
    private Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext _viewPerMaterialGridContext;
    private Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext _viewPerRationAndMaterialGridContext;

    #endregion  

    #region Properties


    /// <summary>
    /// Uses an ordinal comparison, so setting the same name again raises no change notification.
    /// </summary>
    public string ViewOptionName
    {
        get => _viewOptionName;
        set
        {
            if (string.Equals(_viewOptionName, value, StringComparison.Ordinal))
            {
                return;
            }

            _viewOptionName = value;
            OnPropertyChanged(nameof(ViewOptionName));
        }
    }

    /// <summary>
    /// The setter skips notification when the same context instance is assigned again.
    /// </summary>
    public INorrorelFormContext OptionViewContext
    {
        get => _optionViewContext;
        set
        {
            if (Equals(_optionViewContext, value))
            {
                return;
            }

            _optionViewContext = value;
            OnPropertyChanged(nameof(OptionViewContext));
        }
    }


    /// <summary>
    /// List&lt;T&gt; does not override Equals, so this compares references. Assigning a new list
    /// raises PropertyChanged, but changing items in the current list does not.
    /// </summary>
    public List<BatchProcessingRationChangeCompositionPerMaterialRow> ViewPerMaterialRows
    {
        get => _viewPerMaterialRows;
        set
        {
            if (Equals(_viewPerMaterialRows, value))
            {
                return;
            }

            _viewPerMaterialRows = value;
            OnPropertyChanged(nameof(ViewPerMaterialRows));
        }
    }

    /// <summary>
    /// Like the other row lists, only a new list instance triggers a notification. Save passes this
    /// list to the helper.
    /// </summary>
    public List<BatchProcessingRationChangeCompositionPerRationRow> ViewPerRationRows
    {
        get => _viewPerRationRows;
        set
        {
            if (Equals(_viewPerRationRows, value))
            {
                return;
            }

            _viewPerRationRows = value;
            OnPropertyChanged(nameof(ViewPerRationRows));
        }
    }

    /// <summary>
    /// Only a new list instance raises PropertyChanged, because the comparison is by reference.
    /// </summary>
    public List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> ViewPerRationAndMaterialRows
    {
        get => _viewPerRationAndMaterialRows;
        set
        {
            if (Equals(_viewPerRationAndMaterialRows, value))
            {
                return;
            }

            _viewPerRationAndMaterialRows = value;
            OnPropertyChanged(nameof(ViewPerRationAndMaterialRows));
        }
    }

    /// <summary>
    /// Each ration navigation change assigns a freshly built filter, which the per-ration grid
    /// reads through DynamicFixedFilter.
    /// </summary>
    public NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow> ViewPerRationFilter
    {
        get => _viewPerRationFilter;
        set
        {
            if (Equals(_viewPerRationFilter, value))
            {
                return;
            }

            _viewPerRationFilter = value;
            OnPropertyChanged(nameof(ViewPerRationFilter));
        }
    }

    /// <summary>
    /// Each material navigation change assigns a new filter, either empty or id plus type, which
    /// the per-material grid reads through DynamicFixedFilter.
    /// </summary>
    public NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow> ViewPerMaterialFilter
    {
        get => _viewPerMaterialFilter;

        set
        {
            if (Equals(_viewPerMaterialFilter, value))
            {
                return;
            }

            _viewPerMaterialFilter = value;
            OnPropertyChanged(nameof(ViewPerMaterialFilter));
        }
    }

    /// <summary>
    /// Holds the user setting that the constructor fetches for the ration navigation grid.
    /// </summary>
    public IControlUserSetting RationNavigationGridUserSetting
    {
        get => _rationNavigationGridUserSetting;
        set
        {
            if (Equals(_rationNavigationGridUserSetting, value))
            {
                return;
            }

            _rationNavigationGridUserSetting = value;
            OnPropertyChanged(nameof(RationNavigationGridUserSetting));
        }
    }

    /// <summary>
    /// The material navigation grid, created once in the constructor. Its selection drives
    /// ViewPerMaterialFilter.
    /// </summary>
    public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> MaterialNavigationContext
    {
        get => _materialNavigationContext;
        set
        {
            if (Equals(_materialNavigationContext, value))
            {
                return;
            }

            _materialNavigationContext = value;
            OnPropertyChanged(nameof(MaterialNavigationContext));
        }
    }

    /// <summary>
    /// The ration navigation grid, created once in the constructor. Its selection drives
    /// ViewPerRationFilter.
    /// </summary>
    public NorrorelGridContext<ListRation> RationNavigationContext
    {
        get => _rationNavigationContext;
        set
        {
            if (Equals(_rationNavigationContext, value))
            {
                return;
            }

            _rationNavigationContext = value;
            OnPropertyChanged(nameof(RationNavigationContext));
        }
    }

    /// <summary>
    /// Set together with the other two flags in CreateOptionViewContext and ViewChanged.
    /// </summary>
    public bool ViewPerRation
    {
        get => _viewPerRation;
        set
        {
            if (_viewPerRation == value)
            {
                return;
            }

            _viewPerRation = value;
            OnPropertyChanged(nameof(ViewPerRation));
        }
    }

    public bool ViewPerMaterial
    {
        get => _viewPerMaterial;
        set
        {
            if (_viewPerMaterial == value)
            {
                return;
            }

            _viewPerMaterial = value;
            OnPropertyChanged(nameof(ViewPerMaterial));
        }
    }

    public bool ViewPerRationAndMaterial
    {
        get => _viewPerRationAndMaterial;
        set
        {
            if (_viewPerRationAndMaterial == value)
            {
                return;
            }

            _viewPerRationAndMaterial = value;
            OnPropertyChanged(nameof(ViewPerRationAndMaterial));
        }
    }

    /// <summary>
    /// CanSetAllViewPerRation reads this context, so a change notification for it is raised as
    /// well.
    /// </summary>
    public Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext ViewPerRationGridContext
    {
        get => _viewPerRationGridContext;
        set
        {
            if (Equals(_viewPerRationGridContext, value))
            {
                return;
            }

            _viewPerRationGridContext = value;
            OnPropertyChanged(nameof(CanSetAllViewPerRation));
            OnPropertyChanged(nameof(ViewPerRationGridContext));
        }
    }

    /// <summary>
    /// A new context also raises a notification for CanSetAllViewPerMaterial, which depends on it.
    /// </summary>
    public Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext ViewPerMaterialGridContext
    {
        get => _viewPerMaterialGridContext;
        set
        {
            if (Equals(_viewPerMaterialGridContext, value))
            {
                return;
            }

            _viewPerMaterialGridContext = value;
            OnPropertyChanged(nameof(CanSetAllViewPerMaterial));
            OnPropertyChanged(nameof(ViewPerMaterialGridContext));
        }
    }

    /// <summary>
    /// A new context also raises a notification for CanSetAllViewPerRationAndMaterial, which
    /// depends on it.
    /// </summary>
    public Norrorel.Framework.Frontend.Classes.Grid.INorrorelGridContext ViewPerRationAndMaterialGridContext
    {
        get => _viewPerRationAndMaterialGridContext;
        set
        {
            if (Equals(_viewPerRationAndMaterialGridContext, value))
            {
                return;
            }

            _viewPerRationAndMaterialGridContext = value;
            OnPropertyChanged(nameof(CanSetAllViewPerRationAndMaterial));
            OnPropertyChanged(nameof(ViewPerRationAndMaterialGridContext));
        }
    }

    /// <summary>
    /// Returns false until the per-ration grid has a SelectedItems collection and a selected
    /// column. After that it is true only for an editable column other than Type, because type
    /// changes across rows go through ConstraintTypeReplace.
    /// </summary>
    public bool CanSetAllViewPerRation
    {
        get
        {
            if (ViewPerRationGridContext?.SelectedItems == null)
            {
                return false;
            }

            if (ViewPerRationGridContext.SelectedColumn == null)
            {
                return false;
            }

            return ViewPerRationGridContext.SelectedColumn.IsEditable && ViewPerRationGridContext.SelectedColumn.Key !=
                GridFieldKeys.FormulaCompositionGridFieldKey.Type;
        }
    }

    /// <summary>
    /// Same rule for the per-material grid: there must be a selection and a selected column, and
    /// the column must be editable and not Type.
    /// </summary>
    public bool CanSetAllViewPerMaterial
    {
        get
        {
            if (ViewPerMaterialGridContext?.SelectedItems == null)
            {
                return false;
            }

            if (ViewPerMaterialGridContext.SelectedColumn == null)
            {
                return false;
            }

            return ViewPerMaterialGridContext.SelectedColumn.IsEditable && ViewPerMaterialGridContext.SelectedColumn.Key !=
                GridFieldKeys.FormulaCompositionGridFieldKey.Type;
        }
    }

    /// <summary>
    /// Same rule for the combined grid. Here the Use column also passes, because
    /// SetAllViewPerRationAndMaterial handles it.
    /// </summary>
    public bool CanSetAllViewPerRationAndMaterial
    {
        get
        {
            if (ViewPerRationAndMaterialGridContext?.SelectedItems == null)
            {
                return false;
            }

            if (ViewPerRationAndMaterialGridContext.SelectedColumn == null)
            {
                return false;
            }

            return ViewPerRationAndMaterialGridContext.SelectedColumn.IsEditable && ViewPerRationAndMaterialGridContext.SelectedColumn.Key !=
                GridFieldKeys.FormulaCompositionGridFieldKey.Type;
        }
    }

    /// <inheritdoc />
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    /// <summary>
    /// Backing field for OptionViewContext, assigned once by CreateOptionViewContext.
    /// </summary>
    private INorrorelFormContext _optionViewContext;

    private NorrorelGridContext<ListRation> _rationNavigationContext;

    private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> _materialNavigationContext;

    /// <summary>
    /// Stays null until CreateOptionViewContext sets the default option name.
    /// </summary>
    private string _viewOptionName;

    private bool _viewPerRation;
    private bool _viewPerMaterial;
    private bool _viewPerRationAndMaterial;

    private IControlUserSetting _rationNavigationGridUserSetting;
    /// <summary>
    /// The row lists start empty, so the edit handlers can build their dictionaries before the
    /// first load.
    /// </summary>
    private List<BatchProcessingRationChangeCompositionPerRationRow> _viewPerRationRows = [];
    private List<BatchProcessingRationChangeCompositionPerMaterialRow> _viewPerMaterialRows = [];
    private List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> _viewPerRationAndMaterialRows = [];
    /// <summary>
    /// The two filters stay null until a navigation selection or a preselection assigns them.
    /// </summary>
    private NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow> _viewPerRationFilter;
    private NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow> _viewPerMaterialFilter;

    #endregion

    #region Helpers

    #region Per material

    /// <summary>
    /// Cast throws InvalidCastException if any item is not a per-ration row. An empty list returns
    /// at once. The MaterialConstraintTypeChanged group passed to the helper resolves to the
    /// overload for this row type.
    /// </summary>
    private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<BatchProcessingRationChangeCompositionPerRationRow> selectedRows)
    {
        var selectedRationAndMaterialRows = rows.Cast<BatchProcessingRationChangeCompositionPerRationRow>().ToList();
        if (!selectedRationAndMaterialRows.Any())
        {
            return;
        }
        await FormulaProcessingReplaceCompositionTypeHelper.ConstraintTypeReplace(selectedRationAndMaterialRows, selectedRows, MaterialConstraintTypeChanged);
    }


    /// <summary>
    /// Per-material counterpart. The rows are cast to per-material rows, and the matching
    /// MaterialConstraintTypeChanged overload is handed to the helper.
    /// </summary>
    private async Task ConstraintTypeReplace(IList rows, NorrorelObservableCollection<BatchProcessingRationChangeCompositionPerMaterialRow> selectedRows)
    {
        var selectedMaterialRows = rows.Cast<BatchProcessingRationChangeCompositionPerMaterialRow>().ToList();
        if (!selectedMaterialRows.Any())
        {
            return;
        }
        await FormulaProcessingReplaceCompositionTypeHelper.ConstraintTypeReplace(selectedMaterialRows, selectedRows, MaterialConstraintTypeChanged);
    }

    /// <summary>
    /// A single helper call returns the three lists, which are deconstructed in the order per
    /// material, per ration, and per ration and material. Each assignment raises PropertyChanged.
    /// The concentrate type is looked up by the name stored in the shared state.
    /// </summary>
    private async Task GetBatchProcessingRows()
    {
        (ViewPerMaterialRows, ViewPerRationRows,ViewPerRationAndMaterialRows) = await BatchProcessingFormulaReplaceCompositionHelper.GetRationCompositionRows
        (
            SelectedMaterialTypedIds,
            SelectedRations,
            BestmixConcentratedRationType.GetByName(_sharedState.ConcentrateRationCompositionType), 
            _sharedState.FormulaTranslatedEnumHelper,
            _sharedState.FormulaTranslatedInPercentEnumHelper);
    }
    
    /// <summary>
    /// The rations chosen earlier in the wizard. They are assigned from the shared configuration on
    /// activation and listed by the ration navigation grid.
    /// </summary>
    public List<ListRation> SelectedRations
    {
        get => _selectedRations;
        set
        {
            if (Equals(_selectedRations, value))
            {
                return;
            }

            _selectedRations = value;
            OnPropertyChanged(nameof(SelectedRations));
        }
    }

    /// <summary>
    /// The chosen material rows, taken from the shared state on activation. They feed the material
    /// navigation grid.
    /// </summary>
    public NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> SelectedMaterials
    {
        get => _selectedMaterials;
        set
        {
            if (Equals(_selectedMaterials, value))
            {
                return;
            }

            _selectedMaterials = value;
            OnPropertyChanged(nameof(SelectedMaterials));
        }
    }

    
    /// <summary>
    /// The typed ids of the chosen material rows, which are passed to the helper when the rows are
    /// built.
    /// </summary>
    private List<NorrorelTypedId> SelectedMaterialTypedIds
    {
        get => _selectedMaterialTypedIds;
        set
        {
            if (Equals(_selectedMaterialTypedIds, value))
            {
                return;
            }

            _selectedMaterialTypedIds = value;
            OnPropertyChanged(nameof(SelectedMaterialTypedIds));
        }
    }

    /// <summary>
    /// Starts null and is assigned from the shared state's composition rows on activation.
    /// </summary>
    private NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> _selectedMaterials;

    private List<ListRation> _selectedRations = [];

    private List<NorrorelTypedId> _selectedMaterialTypedIds = [];
    
    
    
    /// <summary>
    /// Copies the edited row's TakeOverAmount into its twins in the other two views, then swaps the
    /// result name with the alternate result name on all three. For example, if a row pair holds
    /// Update and NoAction, ticking the box gives NoAction and Update, and unticking it brings
    /// Update back.
    /// </summary>
    public async Task TakeOverAmountChanged(RowCellValue rowCellArg)
    {
        // These dictionaries are built fresh on every call, so they reflect the current row lists.
        var materialRows = ViewPerMaterialRows.ToDictionary(x => x.DomainKey);
        var recipeRows = ViewPerRationRows.ToDictionary(x => x.DomainKey);
        var perRationAndMaterialRows = ViewPerRationAndMaterialRows.ToDictionary(x => x.DomainKey);
        switch (rowCellArg.CurrentRow)
        {
            case BatchProcessingRationChangeCompositionPerRationAndMaterialRow x:
            {
                // The indexer throws KeyNotFoundException if a twin with this DomainKey is missing
                // from any list.
                var perRationRow =  recipeRows[x.DomainKey];
                var perMaterialRow = materialRows[x.DomainKey];
                var perRationAndMaterialRow = perRationAndMaterialRows[x.DomainKey];
                perRationRow.TakeOverAmount = x.TakeOverAmount;
                perMaterialRow.TakeOverAmount = x.TakeOverAmount;
                await ChangeResultName(perRationRow, perMaterialRow, perRationAndMaterialRow);
                break;
            }
            
            case BatchProcessingRationChangeCompositionPerRationRow recipeRow:
            {
                var materialRow = materialRows[recipeRow.DomainKey];
                var perRationAndMaterialRow = perRationAndMaterialRows[recipeRow.DomainKey];
                var perRationRow = recipeRows[recipeRow.DomainKey];
                materialRow.TakeOverAmount = recipeRow.TakeOverAmount;
                perRationAndMaterialRow.TakeOverAmount = recipeRow.TakeOverAmount;
                await ChangeResultName(perRationRow, materialRow, perRationAndMaterialRow);
                break;
            }
            case BatchProcessingRationChangeCompositionPerMaterialRow materialRow:
            {
                var recipeRow = recipeRows[materialRow.DomainKey];
                var perRationAndMaterialRow = perRationAndMaterialRows[materialRow.DomainKey];
                var perMaterialRow = materialRows[materialRow.DomainKey];
                recipeRow.TakeOverAmount = materialRow.TakeOverAmount;
                // This copies the value just written to recipeRow from the material row, so all
                // three rows end with the same flag.
                perRationAndMaterialRow.TakeOverAmount = recipeRow.TakeOverAmount;
                await ChangeResultName(recipeRow, perMaterialRow, perRationAndMaterialRow);
                break;
            }
        }
    }

    /// <summary>
    /// Swaps ChangeCompositionResultName and AlternateChangeCompositionResultName on each of the
    /// three rows with a tuple assignment. Calling it twice restores the original names.
    /// </summary>
    private async Task ChangeResultName(BatchProcessingRationChangeCompositionPerRationRow recipeRow,
        BatchProcessingRationChangeCompositionPerMaterialRow materialRow,
        BatchProcessingRationChangeCompositionPerRationAndMaterialRow rationAndMaterialRow)
    {
        (recipeRow.ChangeCompositionResultName,recipeRow.AlternateChangeCompositionResultName)
            = (recipeRow.AlternateChangeCompositionResultName, recipeRow.ChangeCompositionResultName);
        
        (materialRow.ChangeCompositionResultName,materialRow.AlternateChangeCompositionResultName)
            = (materialRow.AlternateChangeCompositionResultName, materialRow.ChangeCompositionResultName);
        
        (rationAndMaterialRow.ChangeCompositionResultName,rationAndMaterialRow.AlternateChangeCompositionResultName)
            = (rationAndMaterialRow.AlternateChangeCompositionResultName, rationAndMaterialRow.ChangeCompositionResultName);
        
        // Completes synchronously, because nothing here awaits real work.
        await Task.CompletedTask;
    }

    #endregion

    #region Common

    /// <summary>
    /// Per-ration handler for a new constraint type. It stores the type name on the row, tells the
    /// helper (keyed by FormulaId and MaterialTypedId), copies TranslatedConstraintType to the
    /// twins once the name is set, and promotes NoAction to Update on all three rows.
    /// </summary>
    private Task MaterialConstraintTypeChanged(BatchProcessingRationChangeCompositionPerRationRow row, BestmixFormulaMaterialConstraintType constraintType)
    {
        row.ConstraintTypeName = constraintType.Name;
        BatchProcessingFormulaReplaceCompositionHelper.SetMaterialConstraintType(row.FormulaId, row.MaterialTypedId, constraintType.Name);

        // The per-material twin is found by DomainKey, and the combined twin is found the same way
        // below.
        var perMaterialRows = ViewPerMaterialRows.ToDictionary(x => x.DomainKey);
        var materialRow = perMaterialRows.GetValueForKey(row.DomainKey);
        materialRow.TranslatedConstraintType = row.TranslatedConstraintType;
        
        var perRationAndMaterialRows = ViewPerRationAndMaterialRows.ToDictionary(x => x.DomainKey);
        var rationAndMaterialRow = perRationAndMaterialRows.GetValueForKey(row.DomainKey);
        rationAndMaterialRow.TranslatedConstraintType = row.TranslatedConstraintType;
        
        if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        if (materialRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            materialRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }
        if (rationAndMaterialRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            rationAndMaterialRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Per-material counterpart. It also stores the type on the row, tells the helper, and copies
    /// TranslatedConstraintType to the per-ration and combined twins.
    /// </summary>
    private Task MaterialConstraintTypeChanged(BatchProcessingRationChangeCompositionPerMaterialRow row, BestmixFormulaMaterialConstraintType constraintType)
    {
        row.ConstraintTypeName = constraintType.Name;
        BatchProcessingFormulaReplaceCompositionHelper.SetMaterialConstraintType(row.FormulaId, row.MaterialTypedId, constraintType.Name);

        var perRationRows = ViewPerRationRows.ToDictionary(x => x.DomainKey);
        var perRationRow = perRationRows.GetValueForKey(row.DomainKey);
        perRationRow.TranslatedConstraintType = row.TranslatedConstraintType;

        var perRationAndMaterialRows = ViewPerRationAndMaterialRows.ToDictionary(x => x.DomainKey);
        var perRationAndMaterialRow = perRationAndMaterialRows.GetValueForKey(row.DomainKey);
        perRationAndMaterialRow.TranslatedConstraintType = row.TranslatedConstraintType;

        // Before promoting, this overload saves NoAction into
        // AlternateChangeCompositionResultName, so a later ChangeResultName swap on this row
        // brings NoAction back.
        if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            row.AlternateChangeCompositionResultName = row.ChangeCompositionResultName;
            row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        if (perRationRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            perRationRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        if (perRationAndMaterialRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            perRationAndMaterialRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Combined-view counterpart. It stores the type, tells the helper, copies
    /// TranslatedConstraintType to both twins, and promotes NoAction to Update on all three rows.
    /// </summary>
    private Task MaterialConstraintTypeChanged(BatchProcessingRationChangeCompositionPerRationAndMaterialRow row, BestmixFormulaMaterialConstraintType constraintType)
    {
        row.ConstraintTypeName = constraintType.Name;
        BatchProcessingFormulaReplaceCompositionHelper.SetMaterialConstraintType(row.FormulaId, row.MaterialTypedId,
            constraintType.Name);

        var perRationRows = ViewPerRationRows.ToDictionary(x => x.DomainKey);
        var perRationRow = perRationRows.GetValueForKey(row.DomainKey);
        perRationRow.TranslatedConstraintType = row.TranslatedConstraintType;

        var perMaterialRows = ViewPerMaterialRows.ToDictionary(x => x.DomainKey);
        var perMaterialRow = perMaterialRows.GetValueForKey(row.DomainKey);
        perMaterialRow.TranslatedConstraintType = row.TranslatedConstraintType;

        if (row.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            row.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        if (perRationRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            perRationRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        if (perMaterialRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            perMaterialRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }

        return Task.CompletedTask;
    }
    #endregion
    #endregion

    #region ICanSave implementation

    /// <summary>
    /// Finishing the wizard from this page saves, and returns whatever result the helper reports.
    /// </summary>
    public Task<bool> OnFinish()
    {
        return Save();
    }

    /// <summary>
    /// The label of the button that leads to this page, and the label of the finish button that
    /// triggers the save.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    /// <summary>
    /// When false, the finish step is not offered as a shortcut.
    /// </summary>
    public bool FinishFast => false;

    /// <summary>
    /// Only the per-ration rows are passed. The edit handlers copy limits, TakeOverAmount and
    /// result names into those rows from whichever view was edited, and value edits and constraint
    /// types have already reached the helper as they were made.
    /// </summary>
    public async Task<bool> Save()
    {
        return await BatchProcessingFormulaReplaceCompositionHelper.SaveChanges(ViewPerRationRows);
    }

    /// <summary>
    /// Always true, so saving does not depend on the state of the grids.
    /// </summary>
    public bool CanSave => true;

    #endregion
}
