/*
 * Drives the processing page of a batch wizard that changes material constraints across many
 * rations, showing the same change rows in three grids: per ration, per material, and per ration
 * and material. OnInitialized builds a view-option form, two navigation grids and the three row
 * grids. OnActivated reloads rows from the shared wizard state when that state reports pending
 * changes, then pre-selects the first navigation entry. Cell edits, constraint-type changes and
 * the Set all command first hand the change to abstract members a subclass supplies. The new
 * values are then copied onto the row with the same DomainKey in each of the three row lists, and
 * that row's NoAction/Update result is recomputed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Dtos.BatchProcessing;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;

/// <summary>
/// Subclasses supply row loading, saving and the two callbacks that push edits into the underlying
/// formulas. This base class builds the grids and keeps the three row lists consistent with each
/// other after every edit.
/// </summary>
public abstract class RationProcessingChangeCompositionViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Read once at construction from the user's function permissions. It decides whether the lower
    /// and upper limit columns are editable in all three grids.
    /// </summary>
    private readonly bool _hasFunctionManageLowerAndUpperLimits;
    /// <summary>
    /// Number of decimals shown in the four numeric limit columns of every grid. It comes from the
    /// user setting when one is stored; for example, a stored JSON value of 2 gives two decimals.
    /// </summary>
    private readonly int _compositionDecimals;
    /// <summary>
    /// Shared with the other pages of the wizard. It holds the configuration with the selected
    /// rations, the composition rows, the HasPendingChanges flag and the ChangeConstraintsFor
    /// choice, which decides which columns the grids get.
    /// </summary>
    protected readonly SharedBatchProcessingFormulaComposition _sharedState;

    public RationProcessingChangeCompositionViewModel(IFormulaChangeCompositionSharedState sharedState)
    {
        // The cast requires the concrete shared-state type; any other implementation of the
        // interface throws InvalidCastException here.
        _sharedState = (SharedBatchProcessingFormulaComposition)sharedState;

        _hasFunctionManageLowerAndUpperLimits = Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ManageLowerAndUpperLimits);

        var compositionDecimalsJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRation_CompositionDecimals.Name);
        // When the key is missing the page falls back to 4 decimals. A stored value is parsed from
        // JSON as an integer.
        _compositionDecimals = compositionDecimalsJson == null ? 4 : compositionDecimalsJson.FromJson<int>()!;

        Header = BestmixToken.UILabel_Processing;

        // The key is built from the ration domain type name, passed for both arguments. The
        // resulting setting is exposed through RationNavigationGridUserSetting.
        RationNavigationGridUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ration.Name, BestmixDomainType.Ration.Name));
    }

    public override async Task OnInitialized()
    {
        // Contexts are built only after base initialisation. The option context comes first
        // because it sets the ViewPer flags that OnActivated reads. The navigation contexts must
        // exist before any pre-selection assigns their CurrentItem and SelectedItem.
        await base.OnInitialized();
        CreateOptionViewContext();
        CreateRationNavigationGridContext();
        CreateMaterialNavigationGridContext();
        CreateViewPerRationGridContext();
        CreateViewPerMaterialGridContext();
        CreateViewPerRationAndMaterialGridContext();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();

        // Rows are reloaded only when an earlier wizard page has set HasPendingChanges. The flag
        // is cleared after loading, so coming back to this page with no new changes keeps the rows
        // and the edits already made.
        if (_sharedState.HasPendingChanges)
        {
            SelectedRations = _sharedState.Configuration.GetEntities<ListRation>();
            SelectedMaterials = _sharedState.CompositionRows;
            SelectedMaterialTypedIds = _sharedState.CompositionRows.Select(x => x.MaterialTypedId).ToList();
            // The subclass builds the row lists here, after the rations, material rows and
            // material typed ids have been taken from the shared state just above.
            await GetBatchProcessingRows();
            _sharedState.HasPendingChanges = false;
        }

        // Pre-selection runs on every activation, not only after a reload. The navigation
        // selection and the fixed filter therefore start at the first entry of the current
        // selections.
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
    /// Subclass callback that records a new constraint type name for one formula and material. The
    /// row is identified by its FormulaId and MaterialTypedId.
    /// </summary>
    protected abstract Action<int, NorrorelTypedId, string> SetMaterialConstraintType { get; }
    /// <summary>
    /// Subclass callback that receives the field name and the edited cells. It is awaited before
    /// the three row lists are synchronised.
    /// </summary>
    protected abstract Func<string, List<RowCellValue>, Task> SetFormulaMaterialValueTask { get; }

    /// <summary>
    /// Called from OnActivated once the rations, material rows and material typed ids have been set
    /// from the shared state.
    /// </summary>
    protected abstract Task GetBatchProcessingRows();
    public abstract Task<bool> Save();
    private string viewOptionName = null!;
    public string ViewOptionName
    {
        get => viewOptionName;
        set
        {
            // The ordinal comparison means that a value differing only in letter case still counts
            // as a change and raises PropertyChanged.
            if (string.Equals(viewOptionName, value, StringComparison.Ordinal)) { return; }

            viewOptionName = value;
            OnPropertyChanged(nameof(ViewOptionName));
        }
    }
    private INorrorelFormContext optionViewContext = null!;
    public INorrorelFormContext OptionViewContext
    {
        get => optionViewContext;
        set
        {
            // Like the other context and list properties below, this uses object.Equals, so
            // assigning the same instance raises no notification.
            if (Equals(optionViewContext, value)) { return; }

            optionViewContext = value;
            OnPropertyChanged(nameof(OptionViewContext));
        }
    }
    private IControlUserSetting rationNavigationGridUserSetting = null!;
    public IControlUserSetting RationNavigationGridUserSetting
    {
        get => rationNavigationGridUserSetting;
        set
        {
            if (Equals(rationNavigationGridUserSetting, value)) { return; }

            rationNavigationGridUserSetting = value;
            OnPropertyChanged(nameof(RationNavigationGridUserSetting));
        }
    }
    private NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> materialNavigationContext = null!;
    public NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow> MaterialNavigationContext
    {
        get => materialNavigationContext;
        set
        {
            if (Equals(materialNavigationContext, value)) { return; }

            materialNavigationContext = value;
            OnPropertyChanged(nameof(MaterialNavigationContext));
        }
    }
    private NorrorelGridContext<ListRation> rationNavigationContext = null!;
    public NorrorelGridContext<ListRation> RationNavigationContext
    {
        get => rationNavigationContext;
        set
        {
            if (Equals(rationNavigationContext, value)) { return; }

            rationNavigationContext = value;
            OnPropertyChanged(nameof(RationNavigationContext));
        }
    }
    private bool viewPerRation;
    public bool ViewPerRation
    {
        get => viewPerRation;
        set
        {
            if (viewPerRation == value) { return; }

            viewPerRation = value;
            OnPropertyChanged(nameof(ViewPerRation));
        }
    }
    private bool viewPerMaterial;
    public bool ViewPerMaterial
    {
        get => viewPerMaterial;
        set
        {
            if (viewPerMaterial == value) { return; }

            viewPerMaterial = value;
            OnPropertyChanged(nameof(ViewPerMaterial));
        }
    }
    private bool viewPerRationAndMaterial;
    public bool ViewPerRationAndMaterial
    {
        get => viewPerRationAndMaterial;
        set
        {
            if (viewPerRationAndMaterial == value) { return; }

            viewPerRationAndMaterial = value;
            OnPropertyChanged(nameof(ViewPerRationAndMaterial));
        }
    }
    private INorrorelGridContext viewPerRationGridContext = null!;
    public INorrorelGridContext ViewPerRationGridContext
    {
        get => viewPerRationGridContext;
        set
        {
            if (Equals(viewPerRationGridContext, value)) { return; }

            viewPerRationGridContext = value;
            // CanSetAllViewPerRation is derived from this context, so its notification is raised
            // along with the context's own notification.
            OnPropertyChanged(nameof(CanSetAllViewPerRation));
            OnPropertyChanged(nameof(ViewPerRationGridContext));
        }
    }
    /// <summary>
    /// True only with a selection, a selected column that is editable, and a column other than the
    /// constraint Type column. This gates the per-ration Set all command. SetAll has no case for
    /// the Type key and would throw on it.
    /// </summary>
    public bool CanSetAllViewPerRation => ViewPerRationGridContext?.SelectedItems != null
                                          && ViewPerRationGridContext.SelectedColumn != null
                                          && ViewPerRationGridContext.SelectedColumn.IsEditable
                                          && ViewPerRationGridContext.SelectedColumn.Key != GridFieldKeys.FormulaCompositionGridFieldKey.Type;
    private INorrorelGridContext viewPerMaterialGridContext = null!;
    public INorrorelGridContext ViewPerMaterialGridContext
    {
        get => viewPerMaterialGridContext;
        set
        {
            if (Equals(viewPerMaterialGridContext, value)) { return; }

            viewPerMaterialGridContext = value;
            OnPropertyChanged(nameof(CanSetAllViewPerMaterial));
            OnPropertyChanged(nameof(ViewPerMaterialGridContext));
        }
    }
    /// <summary>
    /// Same rule as CanSetAllViewPerRation, applied to the per-material grid's selection and
    /// column.
    /// </summary>
    public bool CanSetAllViewPerMaterial => ViewPerMaterialGridContext?.SelectedItems != null
                                            && ViewPerMaterialGridContext.SelectedColumn != null
                                            && ViewPerMaterialGridContext.SelectedColumn.IsEditable
                                            && ViewPerMaterialGridContext.SelectedColumn.Key != GridFieldKeys.FormulaCompositionGridFieldKey.Type;
    private INorrorelGridContext viewPerRationAndMaterialGridContext = null!;
    public INorrorelGridContext ViewPerRationAndMaterialGridContext
    {
        get => viewPerRationAndMaterialGridContext;
        set
        {
            if (Equals(viewPerRationAndMaterialGridContext, value)) { return; }

            viewPerRationAndMaterialGridContext = value;
            OnPropertyChanged(nameof(CanSetAllViewPerRationAndMaterial));
            OnPropertyChanged(nameof(ViewPerRationAndMaterialGridContext));
        }
    }
    /// <summary>
    /// Same rule applied to the combined grid. Its Set all command is enabled under the same
    /// conditions.
    /// </summary>
    public bool CanSetAllViewPerRationAndMaterial => ViewPerRationAndMaterialGridContext?.SelectedItems != null
                                                     && ViewPerRationAndMaterialGridContext.SelectedColumn != null
                                                     && ViewPerRationAndMaterialGridContext.SelectedColumn.IsEditable
                                                     && ViewPerRationAndMaterialGridContext.SelectedColumn.Key != GridFieldKeys.FormulaCompositionGridFieldKey.Type;
    private NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow> viewPerRationFilter = null!;
    /// <summary>
    /// Rebuilt whenever the ration navigation selection changes. The per-ration grid reads it
    /// through DynamicFixedFilter.
    /// </summary>
    public NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow> ViewPerRationFilter
    {
        get => viewPerRationFilter;
        set
        {
            if (Equals(viewPerRationFilter, value)) { return; }

            viewPerRationFilter = value;
            OnPropertyChanged(nameof(ViewPerRationFilter));
        }
    }
    private NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow> viewPerMaterialFilter = null!;
    /// <summary>
    /// Rebuilt whenever the material navigation selection changes. It combines the material id and
    /// the material type name.
    /// </summary>
    public NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow> ViewPerMaterialFilter
    {
        get => viewPerMaterialFilter;
        set
        {
            if (Equals(viewPerMaterialFilter, value)) { return; }

            viewPerMaterialFilter = value;
            OnPropertyChanged(nameof(ViewPerMaterialFilter));
        }
    }
    private NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> selectedMaterials = null!;
    public NorrorelObservableCollection<BatchProcessingChangeCompositionMaterialRow> SelectedMaterials
    {
        get => selectedMaterials;
        set
        {
            if (Equals(selectedMaterials, value)) { return; }

            selectedMaterials = value;
            OnPropertyChanged(nameof(SelectedMaterials));
        }
    }
    /// <summary>
    /// Starts as an empty list so that the grids and the ToDictionary calls in
    /// OnGridCellsUserEdited work before the first load.
    /// </summary>
    private List<BatchProcessingRationChangeCompositionPerMaterialRow> viewPerMaterialRows = [];
    public List<BatchProcessingRationChangeCompositionPerMaterialRow> ViewPerMaterialRows
    {
        get => viewPerMaterialRows;
        set
        {
            if (Equals(viewPerMaterialRows, value)) { return; }

            viewPerMaterialRows = value;
            OnPropertyChanged(nameof(ViewPerMaterialRows));
        }
    }
    private List<BatchProcessingRationChangeCompositionPerRationRow> viewPerRationRows = [];
    public List<BatchProcessingRationChangeCompositionPerRationRow> ViewPerRationRows
    {
        get => viewPerRationRows;
        set
        {
            if (Equals(viewPerRationRows, value)) { return; }

            viewPerRationRows = value;
            OnPropertyChanged(nameof(ViewPerRationRows));
        }
    }
    private List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> viewPerRationAndMaterialRows = [];
    public List<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> ViewPerRationAndMaterialRows
    {
        get => viewPerRationAndMaterialRows;
        set
        {
            if (Equals(viewPerRationAndMaterialRows, value)) { return; }

            viewPerRationAndMaterialRows = value;
            OnPropertyChanged(nameof(ViewPerRationAndMaterialRows));
        }
    }
    private List<ListRation> selectedRations = [];
    public List<ListRation> SelectedRations
    {
        get => selectedRations;
        set
        {
            if (Equals(selectedRations, value)) { return; }

            selectedRations = value;
            OnPropertyChanged(nameof(SelectedRations));
        }
    }
    private List<NorrorelTypedId> selectedMaterialTypedIds = [];
    public List<NorrorelTypedId> SelectedMaterialTypedIds
    {
        get => selectedMaterialTypedIds;
        set
        {
            if (Equals(selectedMaterialTypedIds, value)) { return; }

            selectedMaterialTypedIds = value;
            OnPropertyChanged(nameof(SelectedMaterialTypedIds));
        }
    }
    /// <summary>
    /// The go-to-finish button reuses the processing label that also serves as the page header,
    /// while the finish button itself is labelled Save.
    /// </summary>
    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;
    public bool FinishFast => false;
    /// <summary>
    /// Constant true, so this page never disables the save action on its own.
    /// </summary>
    public bool CanSave => true;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;

    #region Create Contexts

    #region OptionViewContext

    private void CreateOptionViewContext()
    {
        // The page opens in the per-material view whatever was chosen on an earlier visit. The
        // three flags are derived from the option name, so only the flag of the chosen option
        // becomes true.
        ViewOptionName = BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name;
        ViewPerRation = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRation.Name;
        ViewPerMaterial = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name;
        ViewPerRationAndMaterial = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRationAndMaterial.Name;

        var optionViewFormContext = new NorrorelFormContext<RationProcessingChangeCompositionViewModel>();
        // The lookup is bound to ViewOptionName, offers every view option and calls ViewChanged
        // when the user picks one.
        optionViewFormContext
            .AddFieldEnumLookup(BestmixToken.UILabel_ViewPer,
                x => x.ViewOptionName,
                BestmixRationBatchProcessingChangeCompositionViewOptions.GetAll(),
                ViewChanged,
                DisplayWidth.Placeholder150,
                false);

        // The form edits this view model itself, so the lookup reads and writes ViewOptionName
        // directly.
        optionViewFormContext.Entity = this;
        optionViewFormContext.LabelWidth = 100;
        OptionViewContext = optionViewFormContext;
    }

    /// <summary>
    /// Recomputes the three view flags from the chosen name and pre-selects the first navigation
    /// entry for the view that has a navigation grid. The per ration and material view has no
    /// navigation grid, so nothing is pre-selected for it.
    /// </summary>
    private Task ViewChanged(string viewOptionName)
    {
        ViewOptionName = viewOptionName;
        ViewPerRation = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRation.Name;
        ViewPerMaterial = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerMaterial.Name;
        ViewPerRationAndMaterial = ViewOptionName == BestmixRationBatchProcessingChangeCompositionViewOptions.ViewPerRationAndMaterial.Name;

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

    #region RationNavigationGridContext

    private void CreateRationNavigationGridContext()
    {
        // Navigation items come from SelectedRations through a delegate. A new list assigned in
        // OnActivated is therefore seen without rebuilding the context.
        RationNavigationContext = CommonGridContexts.CreateEntityNavigationGridContext<ListRation>(() => SelectedRations);

        // Choosing a ration narrows the per-ration grid to rows whose FormulaId equals the
        // ration's Id. With no ration selected, an empty filter is set instead.
        RationNavigationContext.SelectedItemChanged = ration =>
                                                      {
                                                          ViewPerRationFilter = ration == null ? new NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow>() : new NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow>(x => x.FormulaId, ration.Id);
                                                          return Task.CompletedTask;
                                                      };
    }

    /// <summary>
    /// Selects the first ration of the current selection, or null when there is none. It then sets
    /// the per-ration filter directly with the same rule as the SelectedItemChanged handler, so an
    /// empty selection gives an empty filter.
    /// </summary>
    private void PreSelectFirstRationInNavigation()
    {
        var ration = SelectedRations.FirstOrDefault();
        RationNavigationContext.CurrentItem = RationNavigationContext.SelectedItem = ration;
        ViewPerRationFilter = ration == null ? new NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow>() : new NorrorelFilter<BatchProcessingRationChangeCompositionPerRationRow>(x => x.FormulaId, ration.Id);
    }

    #endregion

    #region ViewPerRationGridContext
    private void CreateViewPerRationGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingRationChangeCompositionPerRationRow>();
        // The status and recipe-status switches are read from the application settings of the
        // current client context.
        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        // Two unlabelled bands that cannot be moved. The first holds the descriptive columns and
        // the second holds the editable constraint columns.
        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var inputOutputBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        // Shows each row's change result and is read only. SetAllMinMaxValues and the
        // constraint-type methods switch this result between NoAction and Update.
        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result,
                           x => x.ChangeCompositionResult,
                           BestmixChangeCompositionResult.GetAll())
           .WithIsEditable(false);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
           .WithDecorator<BatchProcessingRationChangeCompositionPerRationRow>(CompositionCodeDecorator);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
           .WithIsVisible(false);

        // A site column appears only when constraints are changed for the composition, not for the
        // consolidated composition.
        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        }

        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        // The status column is added when either the status or the recipe-status setting is on,
        // and it starts hidden.
        if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status)
               .WithIsVisible(false);
        }

        // Every field added so far is moved into the first band. This must run before the editable
        // fields are added; otherwise they would land in this band instead of inputOutputBand.
        ctx.GridFields.ForEach(x => x.Band = emptyBand);

        ctx.GridBands.Add(emptyBand);
        ctx.AddBandSeparator = true;

        // These four expressions are passed with each limit column's decorator. The decoration of
        // one cell is built from all four limit values, as MaterialRestrictionsDecorator shows.
        Expression<Func<BatchProcessingRationChangeCompositionPerRationRow, object?>>[] rmvLLUL =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit
        ];

        // For the consolidated composition, the Type column offers consolidated constraint types
        // and no Use column is added. Otherwise the grid gets the plain constraint types and a Use
        // checkbox.
        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
        {
            // Offered types are narrowed per row by comparing FilterCharacter with the Contains
            // operator against the row's PossibleConstraintTypesFilterValue.
            var includedConsolidatedConstraintTypes = new NorrorelFilter<BestmixFormulaConsolidatedMaterialConstraintType>(x => x.FilterCharacter,
                NorrorelFilterOperator.Contains);

            // The replace handler reads ctx.SelectedItems when a replace runs, not when the grid
            // is built, so it always acts on the current selection.
            ctx.AddFieldEnumLookup((GridFieldKeys.FormulaCompositionGridFieldKey)GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                    x => x.TranslatedConsolidatedConstraintType,
                    x => x.ConsolidatedConstraintTypes,
                    includedConsolidatedConstraintTypes,
                    x => x.PossibleConstraintTypesFilterValue,
                    true,
                    ConsolidatedMaterialConstraintTypeChanged,
                    false)
                .WithBand(inputOutputBand)
                .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly)
                .OnColumnReplaceValues = x => ConsolidatedConstraintTypeReplace(x, ctx.SelectedItems);
        }
        else
        {
            // The plain types are filtered on FilterCharacters, where the consolidated types use
            // FilterCharacter.
            var includedConstraintTypes = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.Contains);

            ctx.AddFieldEnumLookup((GridFieldKeys.FormulaCompositionGridFieldKey)GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                    x => x.TranslatedConstraintType,
                    x => x.ConstraintTypes,
                    includedConstraintTypes,
                    x => x.PossibleConstraintTypesFilterValue,
                    true,
                    MaterialConstraintTypeChanged,
                    false)
                .WithBand(inputOutputBand)
                .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly)
                .OnColumnReplaceValues = x => ConstraintTypeReplace(x, ctx.SelectedItems);

            // Edits to Use go through OnGridCellsUserEdited like the numeric limits do, so the
            // change reaches the subclass and the other two row lists.
            ctx.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use,
                                 x => x.Use,
                                 true,
                                 arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.Use)))
               .WithBand(inputOutputBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);
        }

        // Min and Max are editable for every user. Each cell is still locked per row whenever that
        // row's IsReadOnly is true.
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min,
            x => x.VisualMinimum,
            true, numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerRationRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max,
            x => x.VisualMaximum,
            true, numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerRationRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        // Lower and upper limits become editable only for users with the manage-limits permission.
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit,
            x => x.VisualLowerLimit,
            _hasFunctionManageLowerAndUpperLimits,
            numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerRationRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit,
            x => x.VisualUpperLimit,
            _hasFunctionManageLowerAndUpperLimits,
            numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerRationRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        ctx.GridBands.Add(inputOutputBand);

        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;

        // Rows and the fixed filter are supplied as delegates. New lists from
        // GetBatchProcessingRows and new filters from navigation are therefore picked up without
        // rebuilding the context.
        ctx.DynamicItems = (() => ViewPerRationRows);

        ctx.DynamicFixedFilter = () => ViewPerRationFilter;

        // The context menu holds a single Set all entry, enabled while CanSetAllViewPerRation is
        // true.
        ctx.ContextMenuItems = CreateContextMenu<BatchProcessingRationChangeCompositionPerRationRow>(ctx, () => CanSetAllViewPerRation);

        ViewPerRationGridContext = ctx;
    }

    /// <summary>
    /// Adds the row's image as an icon beside the code. A row without an image gets an empty
    /// decoration.
    /// </summary>
    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingRationChangeCompositionPerRationRow> compositionRow)
    {
        var decoration = new NorrorelGridCellDecoration();
        var row = compositionRow.CurrentRow;

        if (row.Image != null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(row.Image));
        }

        return decoration;
    }
    #endregion

    #region MaterialNavigationGridContext

    private void CreateMaterialNavigationGridContext()
    {
        // A plain single-select list without grid lines, indicator, filter row, footer or
        // alternate row colour. It serves only to pick the material for the per-material grid.
        MaterialNavigationContext = new NorrorelGridContext<BatchProcessingChangeCompositionMaterialRow>();

        MaterialNavigationContext.AddFieldLabel(BestmixToken.UiLabel_Materials, x => x.Material.DisplayValue)
                                 .WithDecorator<BatchProcessingChangeCompositionMaterialRow>(CompositionCodeDecorator)
                                 .WithWidthInStars();

        MaterialNavigationContext.ShowGridLines = false;
        MaterialNavigationContext.ShowIndicator = false;
        MaterialNavigationContext.ShowAutoFilterRow = false;
        MaterialNavigationContext.AlternateRowColor = NorrorelColor.None;
        MaterialNavigationContext.IsMultiSelect = false;
        MaterialNavigationContext.ShowFooter = false;
        MaterialNavigationContext.ShowTotalOnFooter = false;
        // Reads SelectedMaterials through a delegate, so the list set in OnActivated is used.
        MaterialNavigationContext.DynamicItems = (() => SelectedMaterials);

        // A row must match both MaterialId and MaterialTypeName, so two materials with equal ids
        // but different types are kept apart. With nothing selected the filter is empty.
        MaterialNavigationContext.SelectedItemChanged
            = (BatchProcessingChangeCompositionMaterialRow? material) =>
              {
                  if (material == null)
                  {
                      ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>();
                  }
                  else
                  {
                      var materialIdFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.MaterialId, material.MaterialId);
                      var materialTypeFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.MaterialTypeName, material.MaterialTypeName);
                      ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(NorrorelBooleanOperator.And, materialIdFilter, materialTypeFilter);
                  }
                  return Task.CompletedTask;
              };
    }

    /// <summary>
    /// Selects the first material, or null when there is none. It then builds the filter with the
    /// same id-and-type rule as the SelectedItemChanged handler.
    /// </summary>
    private void PreSelectFirstMaterialInNavigation()
    {
        var material = SelectedMaterials.FirstOrDefault();
        MaterialNavigationContext.CurrentItem = MaterialNavigationContext.SelectedItem = material;
        if (material == null)
        {
            ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>();
        }
        else
        {
            var materialIdFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.MaterialId, material.MaterialId);
            var materialTypeFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(x => x.MaterialTypeName, material.MaterialTypeName);
            ViewPerMaterialFilter = new NorrorelFilter<BatchProcessingRationChangeCompositionPerMaterialRow>(NorrorelBooleanOperator.And, materialIdFilter, materialTypeFilter);
        }
    }
    #endregion

    #region ViewPerMaterialGridContext

    private void CreateViewPerMaterialGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingRationChangeCompositionPerMaterialRow>();
        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var inputOutputBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result,
                           x => x.ChangeCompositionResult,
                           BestmixChangeCompositionResult.GetAll())
           .WithIsEditable(false);

        // In this view the descriptive columns come from the row's Ration rather than its
        // Material. The site and customer columns are always present here.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ration.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ration.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ration.ExtendedDescriptionText)
           .WithIsVisible(false);
        ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Ration.Site.DescriptionOrNoDescription);
        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Ration.Customer.DescriptionOrNoDescription);
        // Only UseStatuses adds the status column here, while the other two grids also accept
        // UseRecipeStatuses.
        if (applicationSettings.UseStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Ration.Status.DescriptionOrNoDescription)
               .WithIsVisible(false);
        }

        ctx.GridFields.ForEach(x => x.Band = emptyBand);

        ctx.GridBands.Add(emptyBand);
        ctx.AddBandSeparator = true;

        Expression<Func<BatchProcessingRationChangeCompositionPerMaterialRow, object?>>[] rmvLLUL =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit
        ];

        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
        {
            var includedConsolidatedConstraintTypes = new NorrorelFilter<BestmixFormulaConsolidatedMaterialConstraintType>(x => x.FilterCharacter,
                NorrorelFilterOperator.Contains);

            ctx.AddFieldEnumLookup((GridFieldKeys.FormulaCompositionGridFieldKey)GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                    x => x.TranslatedConsolidatedConstraintType,
                    x => x.ConsolidatedConstraintTypes,
                    includedConsolidatedConstraintTypes,
                    x => x.PossibleConstraintTypesFilterValue,
                    true,
                    ConsolidatedMaterialConstraintTypeChanged,
                    false)
                .WithBand(inputOutputBand)
                .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly)
                .OnColumnReplaceValues = x => ConsolidatedConstraintTypeReplace(x, ctx.SelectedItems);
        }
        else
        {

            var includedConstraintTypes = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.Contains);

            ctx.AddFieldEnumLookup((GridFieldKeys.FormulaCompositionGridFieldKey)GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                    x => x.TranslatedConstraintType,
                    x => x.ConstraintTypes,
                    includedConstraintTypes,
                    x => x.PossibleConstraintTypesFilterValue,
                    true,
                    MaterialConstraintTypeChanged,
                    false)
                .WithBand(inputOutputBand)
                .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly)
                .OnColumnReplaceValues = x => ConstraintTypeReplace(x, ctx.SelectedItems);

            ctx.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use,
                                 x => x.Use,
                                 true,
                                 arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.Use)))
               .WithBand(inputOutputBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);
        }

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min,
            x => x.VisualMinimum,
            true, numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max,
            x => x.VisualMaximum,
            true, numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit,
            x => x.VisualLowerLimit,
            _hasFunctionManageLowerAndUpperLimits,
            numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit,
            x => x.VisualUpperLimit,
            _hasFunctionManageLowerAndUpperLimits,
            numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerMaterialRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        ctx.GridBands.Add(inputOutputBand);
        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;

        // The rows and the material-driven filter are read through delegates, as in the per-ration
        // grid.
        ctx.DynamicItems = (() => ViewPerMaterialRows);

        ctx.DynamicFixedFilter = () => ViewPerMaterialFilter;

        // The single Set all entry is gated by CanSetAllViewPerMaterial.
        ctx.ContextMenuItems = CreateContextMenu<BatchProcessingRationChangeCompositionPerMaterialRow>(ctx, () => CanSetAllViewPerMaterial);

        ViewPerMaterialGridContext = ctx;
    }

    /// <summary>
    /// Overload for the material navigation rows, with the same image-icon rule as the per-ration
    /// overload.
    /// </summary>
    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingChangeCompositionMaterialRow> compositionRow)
    {
        var decoration = new NorrorelGridCellDecoration();
        var row = compositionRow.CurrentRow;

        if (row.Image != null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(row.Image));
        }

        return decoration;
    }
    #endregion

    #region ViewPerRationAndMaterialGridContext
    private void CreateViewPerRationAndMaterialGridContext()
    {
        var ctx = new NorrorelGridContext<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>();
        var applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);

        ctx.GridBands = new NorrorelObservableCollection<NorrorelGridBand>();
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };
        var inputOutputBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken) { AllowMoving = false };

        ctx.AddFieldEnumLookup(NorrorelTranslateToken.Field_Result,
                           x => x.ChangeCompositionResult,
                           BestmixChangeCompositionResult.GetAll())
           .WithIsEditable(false);

        // The ration column appears only in this grid, because no navigation filter fixes the
        // ration here.
        ctx.AddFieldLabel(BestmixToken.Field_Ration, x => x.RationInformation);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code)
           .WithDecorator<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(CompositionCodeDecorator);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionOrNoDescription);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText)
           .WithIsVisible(false);

        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.Composition.Name)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Site, x => x.Site.DescriptionOrNoDescription);
        }

        ctx.AddFieldLabel(BestmixToken.Field_Customer, x => x.Customer.DescriptionOrNoDescription);
        if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
        {
            ctx.AddFieldLabel(BestmixToken.Field_Status, x => x.Status)
               .WithIsVisible(false);
        }

        ctx.GridFields.ForEach(x => x.Band = emptyBand);

        ctx.GridBands.Add(emptyBand);
        ctx.AddBandSeparator = true;

        Expression<Func<BatchProcessingRationChangeCompositionPerRationAndMaterialRow, object?>>[] rmvLLUL =
        [
            x => x.VisualMinimum,
            x => x.VisualMaximum,
            x => x.VisualLowerLimit,
            x => x.VisualUpperLimit
        ];

        if (_sharedState.ChangeConstraintsFor == BestmixChangeConstraintsForOption.ConsolidatedComposition.Name)
        {
            var includedConsolidatedConstraintTypes = new NorrorelFilter<BestmixFormulaConsolidatedMaterialConstraintType>(x => x.FilterCharacter,
                NorrorelFilterOperator.Contains);

            ctx.AddFieldEnumLookup((GridFieldKeys.FormulaCompositionGridFieldKey)GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                    x => x.TranslatedConsolidatedConstraintType,
                    x => x.ConsolidatedConstraintTypes,
                    includedConsolidatedConstraintTypes,
                    x => x.PossibleConstraintTypesFilterValue,
                    true,
                    ConsolidatedMaterialConstraintTypeChanged,
                    false)
                .WithBand(inputOutputBand)
                .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly)
                .OnColumnReplaceValues = x => ConsolidatedConstraintTypeReplace(x, new NorrorelObservableCollection<BatchProcessingRationChangeCompositionPerRationRow>(ctx.SelectedItems));
        }
        else
        {

            var includedConstraintTypes = new NorrorelFilter<BestmixFormulaMaterialConstraintType>(x => x.FilterCharacters, NorrorelFilterOperator.Contains);

            ctx.AddFieldEnumLookup((GridFieldKeys.FormulaCompositionGridFieldKey)GridFieldKeys.FormulaCompositionGridFieldKey.Type,
                    x => x.TranslatedConstraintType,
                    x => x.ConstraintTypes,
                    includedConstraintTypes,
                    x => x.PossibleConstraintTypesFilterValue,
                    true,
                    MaterialConstraintTypeChanged,
                    false)
                .WithBand(inputOutputBand)
                .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly)
                .OnColumnReplaceValues = x => ConstraintTypeReplace(x, new NorrorelObservableCollection<BatchProcessingRationChangeCompositionPerRationRow>(ctx.SelectedItems));

            ctx.AddFieldCheckBox(GridFieldKeys.FormulaCompositionGridFieldKey.Use,
                                 x => x.Use,
                                 true,
                                 arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.Use)))
               .WithBand(inputOutputBand).WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);
        }

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Min,
            x => x.VisualMinimum,
            true, numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.Max,
            x => x.VisualMaximum,
            true, numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit,
            x => x.VisualLowerLimit,
            _hasFunctionManageLowerAndUpperLimits,
            numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);
        ctx.AddFieldNumeric(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit,
            x => x.VisualUpperLimit,
            _hasFunctionManageLowerAndUpperLimits,
            numberOfDecimals: _compositionDecimals,
            onGridCellsUserEdited:
            arg => OnGridCellsUserEdited<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(arg, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit)))
           .WithBand(inputOutputBand)
           .WithDecorator(x => MaterialRestrictionsDecorator<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(x, nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit)), rmvLLUL)
           .WithDynamicIsReadonly<BatchProcessingRationChangeCompositionPerRationRow>(x => x.IsReadOnly);

        ctx.GridBands.Add(inputOutputBand);

        ctx.ShowAutoFilterRow = true;
        ctx.EnableCustomRowColoring = true;

        // No DynamicFixedFilter is assigned, so neither navigation grid narrows this grid.
        ctx.DynamicItems = (() => ViewPerRationAndMaterialRows);

        ctx.ContextMenuItems = CreateContextMenu<BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(ctx, () => CanSetAllViewPerRationAndMaterial);

        ViewPerRationAndMaterialGridContext = ctx;
    }

    /// <summary>
    /// Overload for the combined rows, with the same image-icon rule as the other two overloads.
    /// </summary>
    private NorrorelGridCellDecoration CompositionCodeDecorator(RowCellValue<BatchProcessingRationChangeCompositionPerRationAndMaterialRow> compositionRow)
    {
        var decoration = new NorrorelGridCellDecoration();
        var row = compositionRow.CurrentRow;

        if (row.Image != null)
        {
            decoration.Icons.Add(new NorrorelGridIcon(row.Image));
        }

        return decoration;
    }
    #endregion

    #endregion

    #region Column value change

    /// <summary>
    /// First awaits the subclass so the underlying data receives the edit. It then indexes the
    /// three row lists by DomainKey and copies the edited row's limits and Use onto its counterpart
    /// in each list, updating that counterpart's result. For example, setting Min to 5 on a
    /// per-ration row with key K sets VisualMinimum to 5 on the K rows of the other two lists; the
    /// edited row's own list entry is assigned its own values.
    /// </summary>
    private async Task OnGridCellsUserEdited<TRow>(List<RowCellValue> arg, string fieldName) where TRow : OverwritableObject, IFormulaChangeCompositionRow
    {
        await SetFormulaMaterialValueTask(fieldName, arg);

        // ToDictionary throws ArgumentException on a duplicate key, so each list must hold unique
        // DomainKey values.
        var viewPerRationRowsDict = ViewPerRationRows.ToDictionary(r => r.DomainKey);
        var viewPerMaterialRowsDict = ViewPerMaterialRows.ToDictionary(r => r.DomainKey);
        var viewPerRationAndMaterialRowsDict = ViewPerRationAndMaterialRows.ToDictionary(r => r.DomainKey);

        foreach (var rowCell in arg)
        {
            // Each edited cell carries its row, and the cast requires that row to be of the grid's
            // row type TRow.
            var row = (TRow)rowCell.CurrentRow;

            SetAllMinMaxValues(viewPerRationRowsDict.GetValueForKey(row.DomainKey), row);
            SetAllMinMaxValues(viewPerMaterialRowsDict.GetValueForKey(row.DomainKey), row);
            SetAllMinMaxValues(viewPerRationAndMaterialRowsDict.GetValueForKey(row.DomainKey), row);
        }
    }

    /// <summary>
    /// Reports the new type to the subclass by formula id and material typed id. It then writes the
    /// type name and the translated type onto the row with the same DomainKey in each list.
    /// </summary>
    private Task MaterialConstraintTypeChanged<TRow>(TRow row, BestmixFormulaMaterialConstraintType constraintType)
        where TRow : OverwritableObject, IFormulaChangeCompositionRow
    {
        SetMaterialConstraintType(row.FormulaId, row.MaterialTypedId, constraintType.Name);

        // The translated type is read from the edited row, so the value that row holds is the one
        // copied to the other views.
        var translatedConstraintType = ((IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>)row).TranslatedConstraintType;

        var viewPerRationRow = ViewPerRationRows.FirstOrDefault(x => x.DomainKey == row.DomainKey);
        SetMaterialConstraintTypeCore<TRow, BatchProcessingRationChangeCompositionPerRationRow>(viewPerRationRow, constraintType.Name, translatedConstraintType);

        var viewPerMaterialRow = ViewPerMaterialRows.FirstOrDefault(x => x.DomainKey == row.DomainKey);
        SetMaterialConstraintTypeCore<TRow, BatchProcessingRationChangeCompositionPerMaterialRow>(viewPerMaterialRow, constraintType.Name, translatedConstraintType);

        var viewPerRationAndMaterialRow = ViewPerRationAndMaterialRows.FirstOrDefault(x => x.DomainKey == row.DomainKey);
        SetMaterialConstraintTypeCore<TRow, BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(viewPerRationAndMaterialRow, constraintType.Name, translatedConstraintType);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Consolidated counterpart of MaterialConstraintTypeChanged. It writes
    /// ConsolidatedConstraintTypeName and the translated consolidated type instead.
    /// </summary>
    private Task ConsolidatedMaterialConstraintTypeChanged<TRow>(TRow row, BestmixFormulaConsolidatedMaterialConstraintType constraintType)
        where TRow : OverwritableObject, IFormulaChangeCompositionRow
    {
        SetMaterialConstraintType(row.FormulaId, row.MaterialTypedId, constraintType.Name);

        var translatedConsolidatedConstraintType = ((IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>)row).TranslatedConsolidatedConstraintType;

        var viewPerRationRow = ViewPerRationRows.FirstOrDefault(x => x.DomainKey == row.DomainKey);
        SetConsolidatedMaterialConstraintTypeCore<TRow, BatchProcessingRationChangeCompositionPerRationRow>(viewPerRationRow, constraintType.Name, translatedConsolidatedConstraintType);

        var viewPerMaterialRow = ViewPerMaterialRows.FirstOrDefault(x => x.DomainKey == row.DomainKey);
        SetConsolidatedMaterialConstraintTypeCore<TRow, BatchProcessingRationChangeCompositionPerMaterialRow>(viewPerMaterialRow, constraintType.Name, translatedConsolidatedConstraintType);

        var viewPerRationAndMaterialRow = ViewPerRationAndMaterialRows.FirstOrDefault(x => x.DomainKey == row.DomainKey);
        SetConsolidatedMaterialConstraintTypeCore<TRow, BatchProcessingRationChangeCompositionPerRationAndMaterialRow>(viewPerRationAndMaterialRow, constraintType.Name, translatedConsolidatedConstraintType);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Copies the values field by field instead of replacing rows, because each list holds its own
    /// row object for the same DomainKey. The result then follows HasChanges: NoAction becomes
    /// Update when the row reports changes, and Update returns to NoAction when it reports none.
    /// Any other result is left as it is. For example, a NoAction row whose Min goes from 2 to 3
    /// becomes Update.
    /// </summary>
    internal static void SetAllMinMaxValues<TRow, Ttarget>(Ttarget? targetRow, TRow sourceRow)
        where TRow : OverwritableObject, IFormulaChangeCompositionRow where Ttarget : OverwritableObject, IFormulaChangeCompositionRow
    {
        // The generic constraints do not include the limits interface, so both rows are cast to
        // reach the four visual limits.
        var targetLimits = (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)targetRow!;
        var sourceLimits = (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)sourceRow;

        targetLimits.VisualMinimum = sourceLimits.VisualMinimum;
        targetLimits.VisualMaximum = sourceLimits.VisualMaximum;
        targetLimits.VisualLowerLimit = sourceLimits.VisualLowerLimit;
        targetLimits.VisualUpperLimit = sourceLimits.VisualUpperLimit;
        targetRow!.Use = sourceRow.Use;

        if (targetRow.HasChanges && targetRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            targetRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }
        else if (!targetRow.HasChanges && targetRow.ChangeCompositionResultName == BestmixChangeCompositionResult.Update.Name)
        {
            targetRow.ChangeCompositionResultName = BestmixChangeCompositionResult.NoAction.Name;
        }
    }

    /// <summary>
    /// Sets the plain constraint type on one row, then applies the same NoAction/Update rule as
    /// SetAllMinMaxValues.
    /// </summary>
    internal static void SetMaterialConstraintTypeCore<TRow, Ttarget>(Ttarget? targetRow, string constraintTypeName,
        BestmixFormulaMaterialConstraintType translatedConstraintType) where TRow : OverwritableObject, IFormulaChangeCompositionRow where Ttarget : OverwritableObject, IFormulaChangeCompositionRow
    {
        targetRow!.ConstraintTypeName = constraintTypeName;
        ((IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>)targetRow).TranslatedConstraintType = translatedConstraintType;

        if (targetRow.HasChanges && targetRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            targetRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }
        else if (!targetRow.HasChanges && targetRow.ChangeCompositionResultName == BestmixChangeCompositionResult.Update.Name)
        {
            targetRow.ChangeCompositionResultName = BestmixChangeCompositionResult.NoAction.Name;
        }
    }
    /// <summary>
    /// Consolidated variant. It sets the consolidated type name and translated type, then applies
    /// the same NoAction/Update rule.
    /// </summary>
    internal static void SetConsolidatedMaterialConstraintTypeCore<TRow, Ttarget>(Ttarget? targetRow, string constraintTypeName,
        BestmixFormulaConsolidatedMaterialConstraintType translatedConsolidatedConstraintType) where TRow : OverwritableObject, IFormulaChangeCompositionRow where Ttarget : OverwritableObject, IFormulaChangeCompositionRow
    {
        targetRow!.ConsolidatedConstraintTypeName = constraintTypeName;
        ((IHasTranslatedConsolidatedConstraintType<BestmixFormulaConsolidatedMaterialConstraintType>)targetRow).TranslatedConsolidatedConstraintType = translatedConsolidatedConstraintType;

        if (targetRow.HasChanges && targetRow.ChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name)
        {
            targetRow.ChangeCompositionResultName = BestmixChangeCompositionResult.Update.Name;
        }
        else if (!targetRow.HasChanges && targetRow.ChangeCompositionResultName == BestmixChangeCompositionResult.Update.Name)
        {
            targetRow.ChangeCompositionResultName = BestmixChangeCompositionResult.NoAction.Name;
        }
    }

    /// <summary>
    /// Returns early when no rows are given. Otherwise the helper receives the rows, the current
    /// selection and MaterialConstraintTypeChanged as its callback.
    /// </summary>
    private async Task ConstraintTypeReplace<TRow>(IList rows, NorrorelObservableCollection<TRow> selectedRows)
        where TRow : OverwritableObject, IFormulaChangeCompositionRow
    {
        var replaceableRows = rows.Cast<TRow>().ToList();

        if (!replaceableRows.Any())
        {
            return;
        }

        await FormulaProcessingReplaceCompositionTypeHelper.ConstraintTypeReplace(replaceableRows, selectedRows, MaterialConstraintTypeChanged);
    }

    /// <summary>
    /// Same as ConstraintTypeReplace, but it passes ConsolidatedMaterialConstraintTypeChanged as
    /// the callback.
    /// </summary>
    private async Task ConsolidatedConstraintTypeReplace<TRow>(IList rows, NorrorelObservableCollection<TRow> selectedRows)
        where TRow : OverwritableObject, IFormulaChangeCompositionRow
    {
        var replaceableRows = rows.Cast<TRow>().ToList();

        if (!replaceableRows.Any())
        {
            return;
        }

        await FormulaProcessingReplaceCompositionTypeHelper.ConsolidatedConstraintTypeReplace(replaceableRows, selectedRows, ConsolidatedMaterialConstraintTypeChanged);
    }

    /// <summary>
    /// Copies the selected row's value in the selected column to every other visible row, then runs
    /// the normal edit path for those rows. For example, with visible rows A (selected, Min 5), B
    /// and C, rows B and C get Min 5 and two cell values are sent on.
    /// </summary>
    private async Task SetAll<TRow>(INorrorelGridContext gridContext)
        where TRow : OverwritableObject, IFormulaChangeCompositionRow
    {
        // Only rows that remain visible after filtering are changed, so a navigation filter or the
        // auto-filter row limits the scope of Set all.
        var viewRows = gridContext.VisibleItems().OfType<TRow>().ToList();

        if (viewRows.IsNullOrEmpty()) { return; }

        // The selected item is the source of the value being copied.
        var selectedRow = (TRow)gridContext.SelectedItem!;
        string fieldName;
        // Maps the column key to the row property name. Any column other than Min, Max,
        // LowerLimit, UpperLimit or Use throws, which CanSetAll prevents for the Type column.
        switch (gridContext.SelectedColumn!.Key.Name)
        {
            case nameof(GridFieldKeys.FormulaCompositionGridFieldKey.Max):
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum);
                break;
            case nameof(GridFieldKeys.FormulaCompositionGridFieldKey.Min):
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum);
                break;
            case nameof(GridFieldKeys.FormulaCompositionGridFieldKey.UpperLimit):
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit);
                break;
            case nameof(GridFieldKeys.FormulaCompositionGridFieldKey.LowerLimit):
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit);
                break;
            case nameof(GridFieldKeys.FormulaCompositionGridFieldKey.Use):
                fieldName = nameof(BatchProcessingRationChangeCompositionPerRationRow.Use);
                break;
            default:
                throw new ArgumentOutOfRangeException("selectedColumnKey");
        }

        // The source row is skipped, since it already holds the value.
        var rows = viewRows.Where(r => r.DomainKey != selectedRow.DomainKey).ToList();

        var args = new List<RowCellValue>();

        foreach (var row in rows)
        {
            var selectedLimits = (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)selectedRow;
            var rowLimits = (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)row;
            object? value;
            // The value is written to the row here and is also stored in the RowCellValue.
            // OnGridCellsUserEdited then passes it to the subclass and copies it to the other
            // lists.
            switch (fieldName)
            {
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMinimum):
                    value = selectedLimits.VisualMinimum;
                    rowLimits.VisualMinimum = (double?)value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualMaximum):
                    value = selectedLimits.VisualMaximum;
                    rowLimits.VisualMaximum = (double?)value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualLowerLimit):
                    value = selectedLimits.VisualLowerLimit;
                    rowLimits.VisualLowerLimit = (double?)value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.VisualUpperLimit):
                    value = selectedLimits.VisualUpperLimit;
                    rowLimits.VisualUpperLimit = (double?)value;
                    break;
                case nameof(BatchProcessingRationChangeCompositionPerRationRow.Use):
                    value = selectedRow.Use;
                    row.Use = (bool)value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            RowCellValue arg = new(row, value);
            args.Add(arg);
        }

        // Reusing the single-edit path keeps the subclass notification, the cross-list copy and
        // the result update identical to a manual edit.
        await OnGridCellsUserEdited<TRow>(args, fieldName);
    }

    #endregion

    #region Grid methods

    /// <summary>
    /// Builds an async command with canSetAll as its can-execute check, so the menu entry follows
    /// the CanSetAll property of its grid.
    /// </summary>
    private NorrorelMenuItemCollection CreateContextMenu<TRow>(INorrorelGridContext gridContext, Func<bool> canSetAll)
        where TRow : OverwritableObject, IFormulaChangeCompositionRow
    {
        var setAll = CommandBuilder.CreateAsync(() => SetAll<TRow>(gridContext),
            canSetAll);

        NorrorelMenuItemCollection contextMenu = [new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, setAll)];

        return contextMenu;
    }

    /// <summary>
    /// Builds the restriction decoration for one cell from the row's four visual limits and the
    /// name of the field being drawn.
    /// </summary>
    private NorrorelGridCellDecoration MaterialRestrictionsDecorator<TRow>(RowCellValue x, string fieldName)
        where TRow : OverwritableObject, IFormulaChangeCompositionRow
    {
        var row = (TRow)x.CurrentRow;
        var limits = (IHasPushPullFrameworkVisualMinMaxLowerUpperLimit)row;
        var decorator = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, limits.VisualMinimum, limits.VisualMaximum, limits.VisualLowerLimit, limits.VisualUpperLimit,
            null, row));
        return decorator;
    }
    #endregion
    #region Finish

    /// <summary>
    /// Clears the page errors and reports success right away; the data itself is written by Save.
    /// </summary>
    public Task<bool> OnFinish()
    {
        Errors.Clear();

        return Task.FromResult(true);
    }

    #endregion
}
