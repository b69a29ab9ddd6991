/*
 * Drives a batch-processing wizard step that edits external material constraints across many
 * recipes at once. A navigation grid lists the external constraints, and picking one filters the
 * processing rows to that constraint. If the constraint type differs from the previous pick, the
 * processing grid is rebuilt, because its columns depend on the type: integer Min/Max for Comb,
 * and otherwise a type lookup plus decimal Min, Max, LowerLimit and UpperLimit.
 * ExecuteCalculateBatchProcessingRows first replaces the FormulaTranslatedEnumHelper on the shared
 * state, then loads the rows from the server and attaches the constraint types each row allows.
 * Cell edits, the Set All menu command and the type replace dialog each turn user input into a
 * server call. OnFinish may require a reason-for-change dialog before the step completes.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Windows.Input;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common.Replace;
using Bestmix.Frontend.ViewModels.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class ChangeExternalConstraintsProcessingViewModel : BatchProcessingBaseViewModel<BatchProcessingChangeExternalConstraintsRow>
{
    /// <summary>
    /// The same object handed to the base constructor, kept under its specific interface so
    /// FormulaTranslatedEnumHelper can be read and replaced on it.
    /// </summary>
    protected readonly ChangeCompositionBatchProcessing.IFormulaChangeCompositionSharedState ChangeCompositionSharedState;
    /// <summary>
    /// Built once in the constructor and passed to GetFrameworkConstraintDataForExternalConstraints
    /// on every Min/Max or limit cell edit.
    /// </summary>
    private readonly FormulaPushPullFrameworkCacheHelper _formulaPushPullFrameworkCacheHelper;
    /// <summary>
    /// Created on the first call to CreateExternalConstraintsNavigationGridContext and reused
    /// afterwards; later refreshes only swap the ExternalConstraints list it reads from.
    /// </summary>
    private NorrorelGridContext<ListExternalConstraint> _externalNavigationContext;
    /// <summary>
    /// Backing field for TypeName. It is null until a constraint is selected, and null differs from
    /// the Comb name, so the first processing grid gets the non-Comb columns.
    /// </summary>
    private string typeName;
    private int _compositionDecimals;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// For each constraint type, the recipe ids already registered with the enum helper during the
    /// current calculation. It is rebuilt with only the Sum and Ratio keys on every
    /// RegisterFormulaTranslatedEnumHelper call.
    /// </summary>
    private Dictionary<BestmixExternalMaterialConstraintType, List<int>> RegisteredTypes;
    private List<ListExternalConstraint> _externalConstraints;
    private NorrorelFilter<BatchProcessingChangeExternalConstraintsRow> _externalConstraintFilter;

    /// <summary>
    /// Name of the selected navigation constraint's type, which decides the column set built by
    /// AddExternalConstraintsColumns; the setter ignores ordinal-equal values.
    /// </summary>
    private string TypeName
    {
        get => typeName;
        set
        {
            if (string.Equals(typeName, value, StringComparison.Ordinal)) return;
            typeName = value;
            OnPropertyChanged(nameof(TypeName));
        }
    }

    /// <summary>
    /// Number of decimals shown by the non-Comb numeric columns; set once from the user setting in
    /// the constructor.
    /// </summary>
    private int CompositionDecimals
    {
        get => _compositionDecimals;
        set
        {
            if (_compositionDecimals == value) return;
            _compositionDecimals = value;
            OnPropertyChanged(nameof(CompositionDecimals));
        }
    }

    /// <summary>
    /// CanExecute of the Set All command: needs a selection and a selected editable column that is
    /// not the Type lookup column.
    /// </summary>
    private bool CanSetAllChangeCompositionProcessing => ProcessingGridContext?.SelectedItems != null && ProcessingGridContext.SelectedColumn != null && ProcessingGridContext.SelectedColumn.IsEditable && ProcessingGridContext.SelectedColumn.Key != GridFieldKeys.FormulaCompositionGridFieldKey.Type;

    /// <summary>
    /// Items of the navigation grid, read through its DynamicItems delegate; setting it to null
    /// makes the next grid creation reload it from Configuration.
    /// </summary>
    public List<ListExternalConstraint> ExternalConstraints
    {
        get => _externalConstraints;
        set
        {
            if (Equals(_externalConstraints, value)) return;
            _externalConstraints = value;
            OnPropertyChanged(nameof(ExternalConstraints));
        }
    }

    /// <summary>
    /// Fixed filter of the processing grid, matching rows whose ExternalConstraintId equals the
    /// selected navigation constraint's Id; null until the first selection.
    /// </summary>
    public NorrorelFilter<BatchProcessingChangeExternalConstraintsRow> ExternalConstraintFilter
    {
        get => _externalConstraintFilter;
        set
        {
            if (Equals(_externalConstraintFilter, value)) return;
            _externalConstraintFilter = value;
            OnPropertyChanged(nameof(ExternalConstraintFilter));
        }
    }

    /// <summary>
    /// The user setting key for processing is stored as given, and composition decimals come from a
    /// separate user setting.
    /// </summary>
    public ChangeExternalConstraintsProcessingViewModel(ChangeCompositionBatchProcessing.IFormulaChangeCompositionSharedState sharedState, NorrorelUserSettingKey processingUserSettingKey) : base(sharedState)
    {
        ChangeCompositionSharedState = sharedState;
        ProcessingUserSettingKey = processingUserSettingKey;
        // Marks that this step has a navigation grid, whose context is supplied by
        // SetNavigationGridContext.
        HasNavigationGrid = true;
        _formulaPushPullFrameworkCacheHelper = new FormulaPushPullFrameworkCacheHelper(SharedBusinessServices);
        _applicationSettings = new ApplicationSettings(ClientContext);

        // The setting is stored as JSON; a stored "2" gives 2 decimals, and a missing setting
        // (null) falls back to 4.
        string compositionDecimalValues = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
        CompositionDecimals = compositionDecimalValues != null ? compositionDecimalValues.FromJson<int>() : 4;
    }

    /// <summary>
    /// The three server functions this step plugs into the base batch-processing workflow, for
    /// calculating rows, executing the batch and setting a single value.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => ApiFunction.CalculateBatchProcessingChangeExternalConstraintsPerRecipeRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => ApiFunction.ExecuteBatchProcessingChangeExternalMaterialConstraints;
    protected override NorrorelApiFunction SetBatchProcessingValue => ApiFunction.SetExternalMaterialConstraintValueChangeCompositionBatchProcessing;

    /// <inheritdoc />
    protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        // Only the list is cleared, so the ??= in CreateExternalConstraintsNavigationGridContext
        // reloads it, while the cached grid context itself is kept.
        if (refreshData)
        {
            ExternalConstraints = null;
        }

        return CreateExternalConstraintsNavigationGridContext();
    }

    public override async Task ExecuteCalculateBatchProcessingRows()
    {
        // Must run before the request, because it resets RegisteredTypes and replaces the helper
        // whose Token is sent in the argument and used in the lookup keys below.
        await RegisterFormulaTranslatedEnumHelper();
        CalculateBatchProcessingChangeExternalConstraintCompositionRowArg arg = new(ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);
        // The server answers with JSON that is deserialized straight into the row list; the shared
        // configuration is sent with the argument.
        List<BatchProcessingChangeExternalConstraintsRow> rows = (await ExecuteFunction(CalculateBatchProcessingRows, _sharedState.Configuration, arg)).Result.Json.FromJson<List<BatchProcessingChangeExternalConstraintsRow>>();
        // For every non-Comb row, the translated enums are registered at most once per type and
        // recipe, and AllowedTypes is then read for that recipe. For example, two Sum rows for
        // recipe 7 register only on the first row, yet both rows get AllowedTypes. Comb rows are
        // left as the server returned them.
        foreach (BatchProcessingChangeExternalConstraintsRow row in rows)
        {
            //no calculation for type comb
            if (row.ExternalConstraint.ExtraConstraintType != BestmixExternalMaterialConstraintType.Comb)
            {
                if (!RegisteredTypes[row.ExternalConstraint.ExtraConstraintType].Contains(row.RecipeId))
                {
                    ChangeCompositionSharedState.FormulaTranslatedEnumHelper.RegisterTranslatedExternalConstraintsEnums(row.ExternalConstraint.ExtraConstraintType, row.HasAbsoluteComposition, row.HasValidReferenceNutrientAndValue, row.FormulateAsConcentrate, row.RecipeId);
                    RegisteredTypes[row.ExternalConstraint.ExtraConstraintType].Add(row.RecipeId);
                }
                // The tracker key joins the helper token and the type name with an underscore, so
                // types registered under a different token are not picked up.
                row.AllowedTypes = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintTypesForBatchProcessing($"{ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token}_{row.ExternalConstraint.ExtraConstraintType.Name}", row.RecipeId);
            }
        }

        // Rows are assigned only after the loop, so the grid's DynamicItems never sees a partly
        // prepared list.
        BaseProcessingRows = rows;
        BaseProcessingRows.ForEach(x => x.SetSnapshot(false));
    }

    /// <summary>
    /// Rebuilds the per-calculation enum registry and creates a new FormulaTranslatedEnumHelper
    /// from the unit token, the display mode and the reference constraint's description.
    /// </summary>
    private async Task RegisterFormulaTranslatedEnumHelper()
    {
        RegisteredTypes = new Dictionary<BestmixExternalMaterialConstraintType, List<int>>
        {
            { BestmixExternalMaterialConstraintType.Sum, new List<int>() },
            { BestmixExternalMaterialConstraintType.Ratio, new List<int>() }
        };

        WorkingDataSet classWorkingDataSet = new WorkingDataSet(ClientContext);
        // Falls back to an empty token when the unit system or its composition unit is missing.
        string token = classWorkingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;
        // True only when the working data set's display type name equals OnBatchWeight's name.
        bool onBatchWeight = classWorkingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name;

        int? referenceConstraintId = new ApplicationSettings(ClientContext).ReferenceExternalConstraintId;
        // One API lookup filtered by Id, taking the first match; when no reference id is
        // configured, or no constraint has that id, the token is an empty string.
        string referenceComponentToken = (referenceConstraintId.HasValue ? (await ApiClient.GetListObjects<ListExternalConstraint>(ApiFilter.ForField(nameof(ListExternalConstraint.Id), referenceConstraintId.Value))).FirstOrDefault()?.DescriptionOrNoDescription : null) ?? string.Empty;

        ChangeCompositionSharedState.FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(onBatchWeight, token, referenceComponentToken);
    }

    #region External Composition Constraint Grid

    /// <summary>
    /// Returns the cached navigation grid context, creating and configuring it on first use; the
    /// constraint list is loaded lazily beforehand.
    /// </summary>
    private INorrorelGridContext CreateExternalConstraintsNavigationGridContext()
    {
        ExternalConstraints ??= Configuration.GetEntities<ListExternalConstraint>();

        if (_externalNavigationContext == null)
        {
            NorrorelDomainType listExternalConstraintType = NorrorelDomainType.GetByType<ListExternalConstraint>();
            // Checked once when the context is created, without throwing, and captured by the
            // empty-state callback below; a later change of permission is not picked up.
            bool hasReadPermissionForDomainType = Permissions.HasPermissionForGivenDomainType(listExternalConstraintType, EntityPermission.Read, throwExceptionIfNoPermission: false);

            _externalNavigationContext = new NorrorelGridContext<ListExternalConstraint>().WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured((ctx2, gridFiltersActive) =>
            {
                NorrorelGridControlEmptyStatesManager.DetermineEntityGridCurrentEmptyStateCallback(ctx2, gridFiltersActive, hasReadPermissionForDomainType);
            }));
            // The grid has a single star-width column showing each constraint's CustomDisplayValue
            // under the plural domain type token.
            _externalNavigationContext.AddFieldLabel(listExternalConstraintType.TranslateTokenPlural, x => x.CustomDisplayValue).WithWidthInStars();
            _externalNavigationContext.ShowGridLines = false;
            _externalNavigationContext.ShowIndicator = false;
            _externalNavigationContext.ShowAutoFilterRow = false;
            _externalNavigationContext.AlternateRowColor = NorrorelColor.None;
            _externalNavigationContext.IsMultiSelect = false;
            _externalNavigationContext.ShowFooter = false;
            _externalNavigationContext.ShowTotalOnFooter = false;

            // The delegate reads the property on each call, so a reloaded ExternalConstraints list
            // shows without rebuilding the context.
            _externalNavigationContext.DynamicItems = () => ExternalConstraints;
            _externalNavigationContext.SelectedItemChanged = SelectedExternalConstraintChanged;
        }

        return _externalNavigationContext;
    }

    /// <summary>
    /// Sets the filter before TypeName, then rebuilds the processing grid only when the type name
    /// changed. Moving from one Sum constraint to another only changes the filter; Sum to Comb, or
    /// even Sum to Ratio, gives a new grid.
    /// </summary>
    private Task SelectedExternalConstraintChanged(ListExternalConstraint constraint)
    {
        string oldTypeName = TypeName;
        ExternalConstraintFilter = new NorrorelFilter<BatchProcessingChangeExternalConstraintsRow>(x => x.ExternalConstraintId, constraint.Id);
        TypeName = constraint.ExtraConstraintType.Name;

        if (oldTypeName != TypeName)
        {
            // The context is replaced rather than edited, because its column set is fixed when
            // CreateProcessingGridContext builds it.
            ProcessingGridContext = null;
            ProcessingGridContext = CreateProcessingGridContext();
        }

        return Task.CompletedTask;
    }

    #endregion

    #region External Composition Constraint Processing Grid

    /// <summary>
    /// Ignores refreshData and always builds a new context from the current TypeName.
    /// </summary>
    protected override Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData) => Task.FromResult(CreateProcessingGridContext());

    /// <summary>
    /// Builds the processing grid: recipe identity columns in the first band, constraint columns
    /// for the current type in the second, rows from BaseProcessingRows filtered by the selected
    /// constraint.
    /// </summary>
    private INorrorelGridContext CreateProcessingGridContext()
    {
        NorrorelGridContext<BatchProcessingChangeExternalConstraintsRow> ctx = new();

        ctx.GridBands = [];
        // Two untitled bands that cannot be moved; the first holds the recipe columns and the
        // second the constraint columns.
        NorrorelGridBand emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        NorrorelGridBand emptyBand2 = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        // Read-only lookup over every BestmixChangeCompositionResult value, showing each row's
        // ChangeConstraintResult.
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result, x => x.ChangeConstraintResult, BestmixChangeCompositionResult.GetAll()).WithIsEditable(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Recipe.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Recipe.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Recipe.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Recipe.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Recipe.Customer.DescriptionOrNoDescription);
        // Version and status columns appear only when the application settings enable them; status
        // starts hidden.
        if (_applicationSettings.UseRecipeVersions)
        {
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.Recipe.Version);
        }
        if (_applicationSettings.UseRecipeStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Recipe.Status.DescriptionOrNoDescription).WithIsVisible(false);
        }

        // Runs before AddExternalConstraintsColumns, so only the recipe columns added so far land
        // in the first band; the constraint columns get emptyBand2 through WithBand.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);
        ctx.GridBands.Add(emptyBand);
        ctx.AddBandSeparator = true;

        AddExternalConstraintsColumns(ctx, emptyBand2);

        ctx.ShowAutoFilterRow = true;
        // Read lazily, so rows replaced by ExecuteCalculateBatchProcessingRows appear without
        // rebuilding the grid.
        ctx.DynamicItems = () => BaseProcessingRows;
        ctx.EnableCustomRowColoring = true;
        // Also read lazily, so selecting another constraint of the same type refilters this grid
        // without replacing it.
        ctx.DynamicFixedFilter = () => ExternalConstraintFilter;
        ctx.ContextMenuItems = CreateContextMenuButtons();

        return ctx;
    }

    private NorrorelMenuItemCollection CreateContextMenuButtons()
    {
        // The command's CanExecute is re-evaluated from the current selection and column, while
        // the menu button's own enable delegate always returns true.
        ICommand setAllExternalMaterialConstraintValues = CommandBuilder.CreateAsync(SetAllExternalMaterialConstraintValues, () => CanSetAllChangeCompositionProcessing);

        NorrorelMenuItemCollection contextMenuItems = new();
        contextMenuItems.Add(new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAllExternalMaterialConstraintValues, () => true, 50));

        return contextMenuItems;
    }

    /// <summary>
    /// Copies the clicked cell's value to the same field of every visible row in one server call.
    /// Only the Min, Max, LowerLimit and UpperLimit columns act; any other selected column does
    /// nothing. Comb grids also use the Min and Max tokens, so Set All works there too.
    /// </summary>
    private async Task SetAllExternalMaterialConstraintValues()
    {
        BatchProcessingChangeExternalConstraintsRow clickedRow = (BatchProcessingChangeExternalConstraintsRow)ProcessingGridContext.SelectedItem;
        // Columns are matched by their token's Name against nameof of the token members used when
        // the columns were created.
        string fieldName = ProcessingGridContext.SelectedColumn.Token.Name;

        if (fieldName is nameof(NorrorelTranslateToken.Field_Max) or nameof(NorrorelTranslateToken.Field_Min) or nameof(BestmixToken.Field_UpperLimit)
            or nameof(BestmixToken.Field_LowerLimit))
        {
            string componentPropertyName;
            double? clickedCellValue;
            switch (fieldName)
            {
                case nameof(NorrorelTranslateToken.Field_Min):
                    componentPropertyName = nameof(ExternalMaterialConstraint.VisualMinimum);
                    clickedCellValue = clickedRow.ExternalMaterialConstraint.VisualMinimum;
                    break;
                case nameof(NorrorelTranslateToken.Field_Max):
                    componentPropertyName = nameof(ExternalMaterialConstraint.VisualMaximum);
                    clickedCellValue = clickedRow.ExternalMaterialConstraint.VisualMaximum;
                    break;
                case nameof(BestmixToken.Field_LowerLimit):
                    componentPropertyName = nameof(ExternalMaterialConstraint.VisualLowerLimit);
                    clickedCellValue = clickedRow.ExternalMaterialConstraint.VisualLowerLimit;
                    break;
                case nameof(BestmixToken.Field_UpperLimit):
                    componentPropertyName = nameof(ExternalMaterialConstraint.VisualUpperLimit);
                    clickedCellValue = clickedRow.ExternalMaterialConstraint.VisualUpperLimit;
                    break;
                default:
                    // Not reachable, since the enclosing condition already limits fieldName to the
                    // four handled names.
                    throw new Exception("Unsupported fieldName");
            }

            // Visible rows reflect both the fixed constraint filter and the auto filter row, and
            // they include the clicked row.
            List<BatchProcessingChangeExternalConstraintsRow> rowsToUpdate = ProcessingGridContext.VisibleItems().OfType<BatchProcessingChangeExternalConstraintsRow>().ToList();

            // The restore mode derived from the property name decides which framework override
            // check applies to each row.
            FormulaPushPullRestoreMode restoreMode = componentPropertyName.DetermineRestoreMode();
            List<RecipeMaterialWithFrameworkValueOverwritten> values = new List<RecipeMaterialWithFrameworkValueOverwritten>();
            // Rows differ only in the override flag from IsPushPullFrameworkOverrideApplicable;
            // the value itself travels once, in procArg.
            foreach (BatchProcessingChangeExternalConstraintsRow row in rowsToUpdate)
            {
                if (FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row.ExternalMaterialConstraint, true, restoreMode))
                {
                    values.Add(new RecipeMaterialWithFrameworkValueOverwritten(row.ExternalMaterialConstraint.MaterialTypedId, row.RecipeId, true, null, null, null, null));
                }
                else
                {
                    values.Add(new RecipeMaterialWithFrameworkValueOverwritten(row.ExternalMaterialConstraint.MaterialTypedId, row.RecipeId, false, null, null, null, null));
                }
            }
            // A single request carries every row, the property name, the clicked value and the
            // current helper token.
            SetCompositionValueChangeCompositionBatchProcessingArg procArg = new SetCompositionValueChangeCompositionBatchProcessingArg(values, componentPropertyName, clickedCellValue, ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);
            await SetValueBatchProcessing(procArg);
        }
    }

    /// <summary>
    /// Adds the constraint columns for the current TypeName to emptyBand2: integer Min/Max for
    /// Comb; otherwise the type lookup and four decimal columns with restriction decorators.
    /// </summary>
    private void AddExternalConstraintsColumns(NorrorelGridContext<BatchProcessingChangeExternalConstraintsRow> ctx, NorrorelGridBand emptyBand2)
    {
        // The same expression list is passed to every decorator below: the recipe, the four visual
        // values and both framework-overwritten flags.
        Expression<Func<BatchProcessingChangeExternalConstraintsRow, object>>[] columnsToNotUpdate =
        [
            x => x.Recipe,
            x => x.ExternalMaterialConstraint.VisualMinimum,
            x => x.ExternalMaterialConstraint.VisualMaximum,
            x => x.ExternalMaterialConstraint.VisualLowerLimit,
            x => x.ExternalMaterialConstraint.VisualUpperLimit,
            x => x.ExternalMaterialConstraint.IsLimitsFrameworkValueOverwritten,
            x => x.ExternalMaterialConstraint.IsMinMaxFrameworkValueOverwritten
        ];

        // Each row offers its own AllowedTypes in the lookup; a change goes to
        // ConstraintTypeChanged, and a column replace opens ConstraintTypeReplace with the grid's
        // current selection.
        if (TypeName != BestmixExternalMaterialConstraintType.Comb.Name)
        {
            ctx.AddFieldEnumLookup(GridFieldKeys.FormulaCompositionGridFieldKey.Type, x => x.TranslatedConstraintType, x => x.AllowedTypes, null, null, selectedItemChanged: ConstraintTypeChanged).WithBand(emptyBand2)
                .OnColumnReplaceValues = x => ConstraintTypeReplace(x, ctx.SelectedItems);
        }
        // Comb constraints are edited as whole numbers through OnCombinationMinMaxEdited and
        // decorated with the combination variant, which has no limit values.
        if (TypeName == BestmixExternalMaterialConstraintType.Comb.Name)
        {
            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Min, x => x.ExternalMaterialConstraint.VisualMinimum, isEditable: true, onGridCellUserEdited: arg => OnCombinationMinMaxEdited(arg, nameof(ExternalMaterialConstraint.VisualMinimum)))
                .WithBand(emptyBand2)
                .WithDecorator<BatchProcessingChangeExternalConstraintsRow>(x => ExternalMaterialCombinationRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMinimum)),
                    columnsToNotUpdate);

            ctx.AddFieldNumericInt(NorrorelTranslateToken.Field_Max, x => x.ExternalMaterialConstraint.VisualMaximum, isEditable: true, onGridCellUserEdited: arg => OnCombinationMinMaxEdited(arg, nameof(ExternalMaterialConstraint.VisualMaximum)))
                .WithBand(emptyBand2)
                .WithDecorator<BatchProcessingChangeExternalConstraintsRow>(x => ExternalMaterialCombinationRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMaximum)),
                    columnsToNotUpdate);
        }
        // Non-Comb edits all go through SetFormulaExternalMaterialConstraintValue with the
        // property name, which picks the restore mode and overwritten flag.
        if (TypeName != BestmixExternalMaterialConstraintType.Comb.Name)
        {
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Min, x => x.ExternalMaterialConstraint.VisualMinimum, isEditable: true, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetFormulaExternalMaterialConstraintValue(nameof(ExternalMaterialConstraint.VisualMinimum), arg))
                .WithBand(emptyBand2)
                .WithDecorator<BatchProcessingChangeExternalConstraintsRow>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMinimum)), columnsToNotUpdate);

            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Max, x => x.ExternalMaterialConstraint.VisualMaximum, isEditable: true, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetFormulaExternalMaterialConstraintValue(nameof(ExternalMaterialConstraint.VisualMaximum), arg))
                .WithBand(emptyBand2)
                .WithDecorator<BatchProcessingChangeExternalConstraintsRow>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualMaximum)), columnsToNotUpdate);

            ctx.AddFieldNumeric(BestmixToken.Field_LowerLimit, x => x.ExternalMaterialConstraint.VisualLowerLimit, isEditable: true, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetFormulaExternalMaterialConstraintValue(nameof(ExternalMaterialConstraint.VisualLowerLimit), arg))
                .WithBand(emptyBand2)
                .WithDecorator<BatchProcessingChangeExternalConstraintsRow>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualLowerLimit)), columnsToNotUpdate);

            ctx.AddFieldNumeric(BestmixToken.Field_UpperLimit, x => x.ExternalMaterialConstraint.VisualUpperLimit, isEditable: true, numberOfDecimals: CompositionDecimals, onGridCellUserEdited: arg => SetFormulaExternalMaterialConstraintValue(nameof(ExternalMaterialConstraint.VisualUpperLimit), arg))
                .WithBand(emptyBand2)
                .WithDecorator<BatchProcessingChangeExternalConstraintsRow>(x => ExternalMaterialRestrictionsDecorator(x, nameof(ExternalMaterialConstraint.VisualUpperLimit)), columnsToNotUpdate);
        }

        // The band is registered after its fields are built, mirroring how emptyBand is added
        // after the recipe fields.
        ctx.GridBands.Add(emptyBand2);
    }

    /// <summary>
    /// Sets the type on the row, sends it to the server, syncs matching rows and marks the row for
    /// update.
    /// </summary>
    private async Task ConstraintTypeChanged(BatchProcessingChangeExternalConstraintsRow row, BestmixFormulaExtraMaterialConstraintType constraintType)
    {
        row.ExternalMaterialConstraint.ConstraintType = constraintType;

        SetMaterialConstraintTypeChangeCompositionBatchProcessingArg procArg = new(row.ExternalMaterialConstraint.MaterialTypedId, row.RecipeId, constraintType.Name);
        await ExecuteFunction(ApiFunction.SetConstraintTypeChangeExternalMaterialConstraintBatchProcessing, Configuration, procArg);

        // Uses the row's own material id and recipe id, so only rows with that exact pair are
        // synced.
        UpdateRows([row.ExternalMaterialConstraint.MaterialTypedId], [row.RecipeId], nameof(ExternalMaterialConstraint.ConstraintTypeName));

        // Only NoAction is promoted to Update; any other result already set on the row is kept.
        if (row.ChangeConstraintResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            row.ChangeConstraintResultName = BestmixChangeCompositionResult.Update.Name;
        }
    }

    /// <summary>
    /// Copies one field, as both visual and stored value, plus the result name onto rows matching
    /// the given ids.
    /// </summary>
    private void UpdateRows(List<NorrorelTypedId> norrorelTypedIds, List<int> recipeIds, string fieldName)
    {
        // Material and recipe ids are matched independently, so ids [A, B] with recipes [1, 2]
        // also match a row for A with recipe 2.
        IEnumerable<BatchProcessingChangeExternalConstraintsRow> rowsToUpdate = BaseProcessingRows
            .Where(x => norrorelTypedIds.Contains(x.ExternalMaterialConstraint.MaterialTypedId) && recipeIds.Contains(x.RecipeId));
        foreach (BatchProcessingChangeExternalConstraintsRow rowToUpdate in rowsToUpdate)
        {
            // The source is the first row in BaseProcessingRows with the same recipe and material;
            // when each pair occurs once, that is rowToUpdate itself.
            BatchProcessingChangeExternalConstraintsRow? row = BaseProcessingRows.FirstOrDefault(x => x.RecipeId == rowToUpdate.RecipeId && x.ExternalMaterialConstraint.MaterialTypedId == rowToUpdate.ExternalMaterialConstraint.MaterialTypedId);
            ExternalMaterialConstraint externalMaterialConstraint = row.ExternalMaterialConstraint;
            // Each visual value is copied together with its stored counterpart; ConstraintTypeName
            // has no visual twin, and any other name throws.
            switch (fieldName)
            {
                case nameof(ExternalMaterialConstraint.VisualMinimum):
                    rowToUpdate.ExternalMaterialConstraint.VisualMinimum = externalMaterialConstraint.VisualMinimum;
                    rowToUpdate.ExternalMaterialConstraint.Minimum = externalMaterialConstraint.Minimum;
                    break;
                case nameof(ExternalMaterialConstraint.VisualMaximum):
                    rowToUpdate.ExternalMaterialConstraint.VisualMaximum = externalMaterialConstraint.VisualMaximum;
                    rowToUpdate.ExternalMaterialConstraint.Maximum = externalMaterialConstraint.Maximum;
                    break;
                case nameof(ExternalMaterialConstraint.VisualLowerLimit):
                    rowToUpdate.ExternalMaterialConstraint.VisualLowerLimit = externalMaterialConstraint.VisualLowerLimit;
                    rowToUpdate.ExternalMaterialConstraint.LowerLimit = externalMaterialConstraint.LowerLimit;
                    break;
                case nameof(ExternalMaterialConstraint.VisualUpperLimit):
                    rowToUpdate.ExternalMaterialConstraint.VisualUpperLimit = externalMaterialConstraint.VisualUpperLimit;
                    rowToUpdate.ExternalMaterialConstraint.UpperLimit = externalMaterialConstraint.UpperLimit;
                    break;
                case nameof(ExternalMaterialConstraint.ConstraintTypeName):
                    rowToUpdate.ExternalMaterialConstraint.ConstraintTypeName = externalMaterialConstraint.ConstraintTypeName;
                    break;
                default:
                    throw new Exception("Unsupported fieldName");
            }

            // The result name is synced for every field, not only for the type.
            rowToUpdate.ChangeConstraintResultName = row.ChangeConstraintResultName;
        }
    }

    /// <summary>
    /// Handles a user edit of a Comb Min or Max cell: checks the push-pull framework override,
    /// fetches framework data and sends the whole-number value to the server.
    /// </summary>
    private async Task OnCombinationMinMaxEdited(RowCellValue arg, string fieldName)
    {
        // Edits on rows of another type are ignored.
        if(arg.CurrentRow is not BatchProcessingChangeExternalConstraintsRow row)
        {
            return;
        }

        // Always uses MinMax mode, since Comb rows only edit Min and Max.
        bool hasPushPullFwValueApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row.ExternalMaterialConstraint, true, FormulaPushPullRestoreMode.MinMax);
        // When the helper returns false, the edit stops here and nothing is sent; it is given the
        // row's min/max overwritten flag.
        if(!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForExternalConstraints(this, arg, row.ExternalMaterialConstraint.IsMinMaxFrameworkValueOverwritten, hasPushPullFwValueApplicable, fieldName, true))
        {
            return;
        }

        (ExternalMaterialConstraint? externalMaterialConstraint, bool isFrameworkValueOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForExternalConstraints(row.ExternalMaterialConstraint, _formulaPushPullFrameworkCacheHelper, hasPushPullFwValueApplicable, arg.CellValue, FormulaPushPullRestoreMode.MinMax);
        // Convert.ToInt32 rounds to the nearest even on ties, so 2.6 becomes 3 and 2.5 becomes 2;
        // an empty cell stays null.
        int? newValue = ((int?)(arg.CellValue != null ? Convert.ToInt32(arg.CellValue) : null));
        // The whole number is widened to double for the per-row value, and the framework
        // constraint and overwritten flag from the helper go along.
        RecipeMaterialWithFrameworkValueOverwritten changedValue = new RecipeMaterialWithFrameworkValueOverwritten(row.ExternalMaterialConstraint.MaterialTypedId, row.RecipeId, isFrameworkValueOverwritten, newValue != null ? (double)newValue : null, null, externalMaterialConstraint, null);
        SetCompositionValueChangeCompositionBatchProcessingArg procArg = new SetCompositionValueChangeCompositionBatchProcessingArg([changedValue], fieldName, newValue, ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);
        await SetValueBatchProcessing(procArg);
    }

    /// <summary>
    /// Handles a user edit of a non-Comb decimal cell; fieldName is the ExternalMaterialConstraint
    /// property that the column shows.
    /// </summary>
    private async Task SetFormulaExternalMaterialConstraintValue(string fieldName, RowCellValue arg)
    {
        if (arg.CurrentRow is not BatchProcessingChangeExternalConstraintsRow row)
        {
            return;
        }

        FormulaPushPullRestoreMode restoreMode = fieldName.DetermineRestoreMode();
        bool hasPushPullFwValueApplicable = FormulaPushPullFrameworkViewModelHelper.IsPushPullFrameworkOverrideApplicable(row.ExternalMaterialConstraint, true, restoreMode);
        // RestoreLimits uses the limits flag, MinMax the min/max flag, and AdditionalMaterial
        // counts as not overwritten; any other mode throws.
        bool isFrameworkValueOverwritten = restoreMode switch
        {
            FormulaPushPullRestoreMode.RestoreLimits => row.ExternalMaterialConstraint.IsLimitsFrameworkValueOverwritten,
            FormulaPushPullRestoreMode.MinMax => row.ExternalMaterialConstraint.IsMinMaxFrameworkValueOverwritten,
            FormulaPushPullRestoreMode.AdditionalMaterial => false,
            _ => throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context")
        };
        // When the helper returns false, the edit is abandoned before any framework lookup or
        // server call.
        if (!FormulaPushPullFrameworkViewModelHelper.HandlePushPullValueClearingForExternalConstraints(this, arg, isFrameworkValueOverwritten, hasPushPullFwValueApplicable, fieldName, true))
        {
            return;
        }
        
        (ExternalMaterialConstraint? externalMaterialConstraint, bool fIsFrameworkValueOverwritten) = await FormulaPushPullFrameworkViewModelHelper.GetFrameworkConstraintDataForExternalConstraints(row.ExternalMaterialConstraint, _formulaPushPullFrameworkCacheHelper, hasPushPullFwValueApplicable, arg.CellValue, restoreMode);
        // The same cell value is sent both as the row's value and as the request value.
        RecipeMaterialWithFrameworkValueOverwritten changedValue = new RecipeMaterialWithFrameworkValueOverwritten(row.ExternalMaterialConstraint.MaterialTypedId, row.RecipeId, fIsFrameworkValueOverwritten, (double?)arg.CellValue, null, externalMaterialConstraint, null);
        SetCompositionValueChangeCompositionBatchProcessingArg procArg = new SetCompositionValueChangeCompositionBatchProcessingArg([changedValue], fieldName, (double?)arg.CellValue, ChangeCompositionSharedState.FormulaTranslatedEnumHelper?.Token);
        await SetValueBatchProcessing(procArg);
    }
    
    #region Decorators

    /// <summary>
    /// Decorates Comb Min/Max cells: it passes no limits and uses IngredientsUsed in the slot where
    /// the non-Comb decorator passes VisualAmountOnType.
    /// </summary>
    private NorrorelGridCellDecoration ExternalMaterialCombinationRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        BatchProcessingChangeExternalConstraintsRow row = (BatchProcessingChangeExternalConstraintsRow)x.CurrentRow;
        double? visualMinimum = row.ExternalMaterialConstraint.VisualMinimum;
        double? visualMaximum = row.ExternalMaterialConstraint.VisualMaximum;
        int ingredientsUsed = row.ExternalMaterialConstraint.IngredientsUsed;
        bool isLimitsFrameworkValueOverwritten = row.ExternalMaterialConstraint.IsLimitsFrameworkValueOverwritten;
        int? limitsCommandId = row.ExternalMaterialConstraint.LimitsCommandId;
        bool isMinMaxFrameworkValueOverwritten = row.ExternalMaterialConstraint.IsMinMaxFrameworkValueOverwritten;
        int? minMaxCommandId = row.ExternalMaterialConstraint.MinMaxCommandId;
        bool hasPushPullData = row.Recipe.HasPushPullData;

        RestrictionsDecoratorArg arg = new RestrictionsDecoratorArg(fieldName, visualMinimum, visualMaximum, null, null, ingredientsUsed, row, hasPushPullData: hasPushPullData, isLimitsFrameworkValueOverwritten: isLimitsFrameworkValueOverwritten, limitsCommandId: limitsCommandId, isMinMaxFrameworkValueOverwritten: isMinMaxFrameworkValueOverwritten, minMaxCommandId: minMaxCommandId);
        return CommonGridCellDecorators.RestrictionsDecorator(arg);
    }

    /// <summary>
    /// Decorates non-Comb cells with all four visual values, the amount on type, and the push-pull
    /// flags and command ids.
    /// </summary>
    private NorrorelGridCellDecoration ExternalMaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        BatchProcessingChangeExternalConstraintsRow row = (BatchProcessingChangeExternalConstraintsRow)x.CurrentRow;
        double? visualMinimum = row.ExternalMaterialConstraint.VisualMinimum;
        double? visualMaximum = row.ExternalMaterialConstraint.VisualMaximum;
        double? visualLowerLimit = row.ExternalMaterialConstraint.VisualLowerLimit;
        double? visualUpperLimit = row.ExternalMaterialConstraint.VisualUpperLimit;
        double? visualAmountOnType = row.ExternalMaterialConstraint.VisualAmountOnType;
        bool isLimitsFrameworkValueOverwritten = row.ExternalMaterialConstraint.IsLimitsFrameworkValueOverwritten;
        int? limitsCommandId = row.ExternalMaterialConstraint.LimitsCommandId;
        bool isMinMaxFrameworkValueOverwritten = row.ExternalMaterialConstraint.IsMinMaxFrameworkValueOverwritten;
        int? minMaxCommandId = row.ExternalMaterialConstraint.MinMaxCommandId;
        bool hasPushPullData = row.Recipe.HasPushPullData;

        RestrictionsDecoratorArg arg = new RestrictionsDecoratorArg(fieldName, visualMinimum, visualMaximum,
            visualLowerLimit, visualUpperLimit, visualAmountOnType, row, hasPushPullData: hasPushPullData,
            isLimitsFrameworkValueOverwritten: isLimitsFrameworkValueOverwritten, limitsCommandId: limitsCommandId,
            isMinMaxFrameworkValueOverwritten: isMinMaxFrameworkValueOverwritten, minMaxCommandId: minMaxCommandId);

        return CommonGridCellDecorators.RestrictionsDecorator(arg);
    }

    #endregion

    #endregion

    /// <summary>
    /// Asks for a reason for change only when both audit-trail settings are on; cancelling the
    /// dialog returns false.
    /// </summary>
    public override async Task<bool> OnFinish()
    {
        if (_applicationSettings.RecipeAuditTrailAskReasonForChange && _applicationSettings.RecipeAuditTrailMaterialConstraints)
        {
            // The dialog gets the ReasonForChange value held by this view model.
            ReasonForChangeViewModel dialogActivator = new ReasonForChangeViewModel(ReasonForChange);
            bool dialogResult = await DialogProvider.ShowDialog(dialogActivator, this);
            if (!dialogResult) return false;
        }

        return true;
    }


    /// <summary>
    /// Opens the replace dialog for the Type column, offering only types every given row allows
    /// and, as targets, types every selected row allows.
    /// </summary>
    private async Task ConstraintTypeReplace(IList? rows, NorrorelObservableCollection<BatchProcessingChangeExternalConstraintsRow> selectedRows)
    {
        // Does nothing when the column passes no rows.
        if (rows != null && rows.Count > 0)
        {
            IEnumerable<BatchProcessingChangeExternalConstraintsRow> visibleRows = rows.Cast<BatchProcessingChangeExternalConstraintsRow>();

            // Union of all allowed types across the given rows, deduplicated by Name.
            List<BestmixFormulaExtraMaterialConstraintType> visibleAllowedTypes = visibleRows
                .SelectMany(x => x.AllowedTypes)
                .DistinctBy(x => x.Name)
                .ToList();

            // Keeps types every given row allows; rows allowing {P, Q} and {Q} leave only Q.
            List<BestmixFormulaExtraMaterialConstraintType> replaceOptions = visibleAllowedTypes
                .Where(constraintType => visibleRows.All(row => row.AllowedTypes.Any(x => x.Name == constraintType.Name) ) )
                .ToList();

            // Checks against the selected rows instead; with no selection, All is true and the
            // whole union is offered.
            List<BestmixFormulaExtraMaterialConstraintType> replaceWithOptions = visibleAllowedTypes
                .Where(constraintType => selectedRows.All(row => row.AllowedTypes.Any(x => x.Name == constraintType.Name)))
                .ToList();

            ReplaceCompositionTypeDialogViewModel<BestmixFormulaExtraMaterialConstraintType> newReplaceRecipesDialog = new(GridFieldKeys.FormulaCompositionGridFieldKey.Type.TranslateToken,
                async inputFields =>
                {
                    BestmixFormulaExtraMaterialConstraintType newConstraintType = inputFields.NewValue as BestmixFormulaExtraMaterialConstraintType;

                    // Outside selected-rows mode, rows that already have the new type are skipped;
                    // in selected-rows mode, the selection is used as is, and read-only rows are
                    // dropped in both cases.
                    IEnumerable<BatchProcessingChangeExternalConstraintsRow> rowsToChange = (inputFields.NorrorelReplaceRowSelection != NorrorelReplaceRowSelection.SelectedRows) ? visibleRows.Where(r => r.TranslatedConstraintType.Name != newConstraintType.Name) : selectedRows;
                    rowsToChange = rowsToChange.Where(x => !x.TypeIsReadOnly);

                    // ReplaceValueWith narrows the set to rows currently holding the old type.
                    if (inputFields.SelectedReplaceOptionName == NorrorelReplaceDialogOption.ReplaceValueWith.Name)
                    {
                        BestmixFormulaExtraMaterialConstraintType oldConstraintType = inputFields.OldValue as BestmixFormulaExtraMaterialConstraintType;
                        rowsToChange = rowsToChange.Where(r => r.TranslatedConstraintType.Name == oldConstraintType.Name);
                    }

                    // Fixes the set of rows before the awaited calls start changing their types.
                    rowsToChange = rowsToChange.ToList();
                    foreach (BatchProcessingChangeExternalConstraintsRow row in rowsToChange)
                    {
                        // Rows are sent one at a time, each awaited in turn, and each is notified
                        // so its type cell redraws.
                        await ConstraintTypeChanged(row, newConstraintType);
                        row.NotifyOfPropertyChange(nameof(BatchProcessingChangeExternalConstraintsRow.TranslatedConstraintType));
                    }
                },
                replaceOptions, replaceWithOptions, false, selectedRows.Count);

            // Shown without an owner view model, unlike the reason-for-change dialog.
            await DialogProvider.ShowDialog(newReplaceRecipesDialog, null);
        }
    }
}
