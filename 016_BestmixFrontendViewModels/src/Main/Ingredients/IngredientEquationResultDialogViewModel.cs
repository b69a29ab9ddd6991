/*
 * Shows the result of an ingredient equation calculation in a dialog with three grids: analysis
 * values on product, analysis values on dry matter, and parameter values, each setting old values
 * against calculated ones and colouring the cells that differ. The constructor stores the inputs
 * and builds the OK and optional Cancel buttons, and OnInitialized does the rest inside a busy
 * scope. It builds the nutrient view filter, sets tab visibility from a user setting, picks the
 * starting tab and builds the nutrient sequencer. It then loads all nutrients and creates the grid
 * contexts and folder navigations. Each analysis grid reads its rows and its sequencer through
 * delegates, so it uses whatever the wrapper and AnalysisContextSequencer hold when it asks. A
 * folder change rebuilds that grid's fixed filter from a folder filter combined with the nutrient
 * view filter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Navigation;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.DomainObjectInterfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public class IngredientEquationResultDialogViewModel : DialogViewModelBase
{
    /// <summary>
    /// Holds TabIndexAnalysisOnProduct or TabIndexAnalysisOnDryMatter; OnInitialized picks the
    /// value.
    /// </summary>
    private int _selectedTabIndex;
    private bool _tabAnalysisOnProductVisible;
    private bool _tabAnalysisOnDryMatterVisible;
    private bool _showParameters;
    private IControlUserSetting? _analysisOnProductGridUserSettings;
    private IControlUserSetting? _analysisOnDryMatterGridUserSettings;
    private IControlUserSetting? _parameterValuesGridUserSettings;
    private IControlUserSetting? _dialogUserSettings;
    private FolderNavigationViewModel<ListNutrient>? _nutrientFolderOnProductNavigation;
    private FolderNavigationViewModel<ListNutrient>? _nutrientFolderOnDryMatterNavigation;
    private NorrorelGridContext<EquationResultAnalysis>? _analysisOnProductContext;
    private NorrorelGridContext<EquationResultAnalysis>? _analysisOnDryMatterContext;
    private NorrorelGridContext<EquationResultParameter>? _parameterValuesContext;
    private NorrorelSequencer<EquationResultAnalysis, int>? _analysisContextSequencer;

    /// <summary>
    /// Filled in OnInitialized from the API and handed to SetContexts, which gives it to both
    /// folder navigations.
    /// </summary>
    private IList<ListNutrient> _allNutrients;
    private IHasAnalysis _hasAnalysis;
    private IngredientEquationResultWrapper _equationResultWrapper;
    private ListNutrientSelectionTable? _nutrientSelectionTable;
    /// <summary>
    /// Only the name of BestmixEntityViewFilter.WithValues adds conditions to NutrientViewFilter;
    /// any other name leaves that filter without fields.
    /// </summary>
    private string _nutrientViewName;
    private NorrorelFilter<EquationResultAnalysis>? _nutrientViewFilter;
    /// <summary>
    /// Shared by both analysis grids and overwritten on every folder change, so it holds the filter
    /// of whichever grid changed folder last.
    /// </summary>
    private NorrorelFilter<EquationResultAnalysis>? _folderFilter;
    /// <summary>
    /// Backing field of the private _overrideDisplayToken property, which is what DisplayToken
    /// returns.
    /// </summary>
    private NorrorelTranslateToken? _overrideDisplayTokenValue;
    private NorrorelNavigationItemCollection? _navigationItems;

    /// <summary>
    /// Values for SelectedTabIndex: 0 is the on-product analysis tab and 1 the on-dry-matter tab.
    /// </summary>
    private const int TabIndexAnalysisOnProduct = 0;
    private const int TabIndexAnalysisOnDryMatter = 1;

    public override NorrorelImage Image => BestmixImage.Equation;

    /// <summary>
    /// Each setter below returns early when the value is unchanged, so PropertyChanged fires only
    /// on a real change; the reference-typed ones compare with Equals.
    /// </summary>
    public int SelectedTabIndex { get => _selectedTabIndex; set { if (_selectedTabIndex == value) { return; } _selectedTabIndex = value; OnPropertyChanged(nameof(SelectedTabIndex)); } }
    public bool TabAnalysisOnProductVisible { get => _tabAnalysisOnProductVisible; set { if (_tabAnalysisOnProductVisible == value) { return; } _tabAnalysisOnProductVisible = value; OnPropertyChanged(nameof(TabAnalysisOnProductVisible)); } }
    public bool TabAnalysisOnDryMatterVisible { get => _tabAnalysisOnDryMatterVisible; set { if (_tabAnalysisOnDryMatterVisible == value) { return; } _tabAnalysisOnDryMatterVisible = value; OnPropertyChanged(nameof(TabAnalysisOnDryMatterVisible)); } }
    public bool ShowParameters { get => _showParameters; set { if (_showParameters == value) { return; } _showParameters = value; OnPropertyChanged(nameof(ShowParameters)); } }
    public IControlUserSetting? AnalysisOnProductGridUserSettings { get => _analysisOnProductGridUserSettings; set { if (Equals(_analysisOnProductGridUserSettings, value)) { return; } _analysisOnProductGridUserSettings = value; OnPropertyChanged(nameof(AnalysisOnProductGridUserSettings)); } }
    public IControlUserSetting? AnalysisOnDryMatterGridUserSettings { get => _analysisOnDryMatterGridUserSettings; set { if (Equals(_analysisOnDryMatterGridUserSettings, value)) { return; } _analysisOnDryMatterGridUserSettings = value; OnPropertyChanged(nameof(AnalysisOnDryMatterGridUserSettings)); } }
    public IControlUserSetting? ParameterValuesGridUserSettings { get => _parameterValuesGridUserSettings; set { if (Equals(_parameterValuesGridUserSettings, value)) { return; } _parameterValuesGridUserSettings = value; OnPropertyChanged(nameof(ParameterValuesGridUserSettings)); } }
    public IControlUserSetting? DialogUserSettings { get => _dialogUserSettings; set { if (Equals(_dialogUserSettings, value)) { return; } _dialogUserSettings = value; OnPropertyChanged(nameof(DialogUserSettings)); } }
    public FolderNavigationViewModel<ListNutrient>? NutrientFolderOnProductNavigation { get => _nutrientFolderOnProductNavigation; set { if (Equals(_nutrientFolderOnProductNavigation, value)) { return; } _nutrientFolderOnProductNavigation = value; OnPropertyChanged(nameof(NutrientFolderOnProductNavigation)); } }
    public FolderNavigationViewModel<ListNutrient>? NutrientFolderOnDryMatterNavigation { get => _nutrientFolderOnDryMatterNavigation; set { if (Equals(_nutrientFolderOnDryMatterNavigation, value)) { return; } _nutrientFolderOnDryMatterNavigation = value; OnPropertyChanged(nameof(NutrientFolderOnDryMatterNavigation)); } }
    public NorrorelGridContext<EquationResultAnalysis>? AnalysisOnProductContext { get => _analysisOnProductContext; set { if (Equals(_analysisOnProductContext, value)) { return; } _analysisOnProductContext = value; OnPropertyChanged(nameof(AnalysisOnProductContext)); } }
    public NorrorelGridContext<EquationResultAnalysis>? AnalysisOnDryMatterContext { get => _analysisOnDryMatterContext; set { if (Equals(_analysisOnDryMatterContext, value)) { return; } _analysisOnDryMatterContext = value; OnPropertyChanged(nameof(AnalysisOnDryMatterContext)); } }
    public NorrorelGridContext<EquationResultParameter>? ParameterValuesContext { get => _parameterValuesContext; set { if (Equals(_parameterValuesContext, value)) { return; } _parameterValuesContext = value; OnPropertyChanged(nameof(ParameterValuesContext)); } }
    public NorrorelSequencer<EquationResultAnalysis, int>? AnalysisContextSequencer { get => _analysisContextSequencer; set { if (Equals(_analysisContextSequencer, value)) { return; } _analysisContextSequencer = value; OnPropertyChanged(nameof(AnalysisContextSequencer)); } }
    private NorrorelFilter<EquationResultAnalysis>? NutrientViewFilter { get => _nutrientViewFilter; set { if (Equals(_nutrientViewFilter, value)) { return; } _nutrientViewFilter = value; OnPropertyChanged(nameof(NutrientViewFilter)); } }
    private NorrorelFilter<EquationResultAnalysis>? FolderFilter { get => _folderFilter; set { if (Equals(_folderFilter, value)) { return; } _folderFilter = value; OnPropertyChanged(nameof(FolderFilter)); } }
    /// <summary>
    /// Also raises PropertyChanged for DisplayToken, because DisplayToken has no field of its own
    /// and reads this property.
    /// </summary>
    private NorrorelTranslateToken? _overrideDisplayToken { get => _overrideDisplayTokenValue; set { if (Equals(_overrideDisplayTokenValue, value)) { return; } _overrideDisplayTokenValue = value; OnPropertyChanged(nameof(DisplayToken)); OnPropertyChanged(nameof(_overrideDisplayToken)); } }
    public override NorrorelTranslateToken? DisplayToken => _overrideDisplayToken;
    public NorrorelNavigationItemCollection? NavigationItems { get => _navigationItems; private set { if (Equals(_navigationItems, value)) { return; } _navigationItems = value; OnPropertyChanged(nameof(NavigationItems)); } }

    /// <summary>
    /// ShowParameters starts as true here; OnInitialized can still turn it off for an
    /// IngredientOverlay.
    /// </summary>
    public IngredientEquationResultDialogViewModel(IHasAnalysis hasAnalysis, IngredientEquationResultWrapper equationResultWrapper, ListNutrientSelectionTable? nutrientSelectionTable, string nutrientViewName, bool withCancelButton, NorrorelTranslateToken? overrideDisplayToken)
    {
        _hasAnalysis = hasAnalysis;
        _equationResultWrapper = equationResultWrapper;
        _nutrientSelectionTable = nutrientSelectionTable;
        _nutrientViewName = nutrientViewName;
        // Set through the private property rather than the field, so the DisplayToken change
        // notification fires.
        _overrideDisplayToken = overrideDisplayToken;

        UseModernStyle = false;
        ShowParameters = true;
        // The buttons are built now, so the ConfirmOverrideToken value at construction time
        // decides the OK caption.
        CreateCustomButtons(withCancelButton);
    }

    /// <summary>
    /// Runs the main constructor first and then replaces its ShowParameters value of true with
    /// overrideShowParameters.
    /// </summary>
    public IngredientEquationResultDialogViewModel(IHasAnalysis hasAnalysis, IngredientEquationResultWrapper equationResultWrapper, ListNutrientSelectionTable? nutrientSelectionTable, string nutrientViewName, bool withCancelButton, NorrorelTranslateToken? overrideDisplayToken, bool overrideShowParameters) : this(hasAnalysis, equationResultWrapper, nutrientSelectionTable, nutrientViewName, withCancelButton, overrideDisplayToken) { ShowParameters = overrideShowParameters; }

    public override async Task OnInitialized()
    {
        // Both scopes are disposed when the block ends, including when an awaited call throws.
        using (WaitCursor.CreateWaitCursor())
        using (new BusyIndicator(this))
        {
            await base.OnInitialized();
            // A new filter is built on every initialization; without the WithValues view it has no
            // fields.
            NutrientViewFilter = new NorrorelFilter<EquationResultAnalysis>();
            if (_nutrientViewName == BestmixEntityViewFilter.WithValues.Name)
            {
                // Two not-empty conditions, the second joined with Or, so a row passes when either
                // value is filled. For example, old 3 and new empty passes, but old and new both
                // empty is filtered out.
                NutrientViewFilter.AddFilterField(NorrorelBooleanOperator.And, (x) => x.ValueNew, NorrorelFilterOperator.NotIsEmpty, true);
                NutrientViewFilter.AddFilterField(NorrorelBooleanOperator.Or, (x) => x.ValueOld, NorrorelFilterOperator.NotIsEmpty, true);
            }

            SetTabsVisibility();
            // The parameters grid is hidden for an IngredientOverlay whatever the constructor
            // asked for.
            ShowParameters = ShowParameters && _hasAnalysis is not IngredientOverlay;

            // Starts on the tab matching the analysis base and switches to the other tab if that
            // one is hidden. For example, a base of OnDryMatter gives index 1; if only on-product
            // values are shown, the index becomes 0. When both tabs are hidden, the first choice
            // stays.
            SelectedTabIndex = _hasAnalysis.AnalysisBase == BestmixAnalysisBase.OnDryMatter ? TabIndexAnalysisOnDryMatter : TabIndexAnalysisOnProduct;
            if (SelectedTabIndex == TabIndexAnalysisOnProduct && !TabAnalysisOnProductVisible) { SelectedTabIndex = TabIndexAnalysisOnDryMatter; }
            else if (SelectedTabIndex == TabIndexAnalysisOnDryMatter && !TabAnalysisOnDryMatterVisible) { SelectedTabIndex = TabIndexAnalysisOnProduct; }

            // Sets AnalysisContextSequencer before the contexts exist; the contexts read it later
            // through their DynamicSequencer delegate.
            await ApplyNutrientSelectionTable();

            // These are the grid and dialog layout settings; the grid-control settings for the
            // same grids are fetched separately in SetContexts.
            AnalysisOnProductGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_EquationResult_AnalysisOnProductGrid);
            AnalysisOnDryMatterGridUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_EquationResult_AnalysisOnDryMatterGrid);
            DialogUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_EquationResult_DialogUserSettings);

            _allNutrients = await ApiClient.GetListObjects<ListNutrient>();
            SetContexts(_allNutrients);
        }
    }

    /// <summary>
    /// Virtual so a derived dialog can decide tab visibility differently. When no value is stored
    /// for the key, the name of OnProductAndDm is used as the default.
    /// </summary>
    protected virtual void SetTabsVisibility()
    {
        string showAnalysisValueSettingValue = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
        TabAnalysisOnProductVisible = BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(showAnalysisValueSettingValue);
        TabAnalysisOnDryMatterVisible = BestmixShowAnalysisValues.ShowAnalysisValueOnDm(showAnalysisValueSettingValue);
    }

    /// <summary>
    /// Virtual so a derived dialog can build other contexts. Each DynamicItems delegate reads the
    /// wrapper's list when the grid asks, so the grids follow the lists the wrapper holds at that
    /// moment. Both folder navigations use the same nutrient list.
    /// </summary>
    protected virtual void SetContexts(IList<ListNutrient> nutrients)
    {
        AnalysisOnProductContext = CreateAnalysisContext();
        AnalysisOnProductContext.DynamicItems = () => _equationResultWrapper.AnalysisOnProduct;
        AnalysisOnProductContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_EquationResult_AnalysisOnProductGridControl);
        // The callback reaches AnalysisOnProductContext through the property when it runs, which
        // is why the context is assigned first.
        NutrientFolderOnProductNavigation = new FolderNavigationViewModel<ListNutrient>(nutrients, OnProductNutrientFolderChanged);

        AnalysisOnDryMatterContext = CreateAnalysisContext();
        AnalysisOnDryMatterContext.DynamicItems = () => _equationResultWrapper.AnalysisOnDryMatter;
        AnalysisOnDryMatterContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_EquationResult_AnalysisOnDryMatterGridControl);
        NutrientFolderOnDryMatterNavigation = new FolderNavigationViewModel<ListNutrient>(nutrients, OnDryMatterNutrientFolderChanged);

        // The parameters grid gets neither a folder navigation nor a sequencer.
        ParameterValuesContext = CreateParameterValuesContext();
        ParameterValuesContext.DynamicItems = () => _equationResultWrapper.ParameterValues;
        ParameterValuesContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Ingredient_EquationResult_ParametersGridControl);
    }

    /// <summary>
    /// OK awaits Confirm and closes with true only when Confirm returns true and a CloseDialog
    /// handler is set. Cancel calls Cancel and then closes with false. CanConfirm and CanCancel
    /// decide whether each button is enabled.
    /// </summary>
    private void CreateCustomButtons(bool withCancelButton)
    {
        ICommand okCommand = CommandBuilder.CreateAsync(async (o) => { if (await Confirm()) { if (CloseDialog != null) { await CloseDialog(true); } } }, (o) => CanConfirm);
        CustomButtons.Add(new DialogButton(ConfirmOverrideToken ?? NorrorelTranslateToken.Ok, okCommand));

        if (withCancelButton)
        {
            ICommand cancelCommand = CommandBuilder.CreateAsync(async (o) => { Cancel(); await CloseDialog(false); }, (o) => CanCancel);
            CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Cancel, cancelCommand, ButtonColorStyle.Cancel));
        }
    }

    /// <summary>
    /// Used for both analysis grids, so each gets the same columns. The extended description starts
    /// hidden, and each numeric column takes its decimal count per row from the nutrient's display
    /// formatter.
    /// </summary>
    public NorrorelGridContext<EquationResultAnalysis> CreateAnalysisContext()
    {
        NorrorelGridContext<EquationResultAnalysis> context = new NorrorelGridContext<EquationResultAnalysis>();
        context.AddFieldLabel(NorrorelTranslateToken.Field_Folder, (x) => x.Nutrient.Folder.DisplayValue);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Code, (x) => x.Nutrient.Code);
        context.AddFieldLabel(NorrorelTranslateToken.Field_Description, (x) => x.Nutrient.DescriptionText);
        context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, (x) => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        context.AddFieldLabel(BestmixToken.Field_Unit, (x) => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);
        context.AddFieldNumeric(NorrorelTranslateToken.Field_OldValue, (x) => x.ValueOld, false, (x) => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals);
        // The calculated cell is coloured by analysisValueDecorating; ValueOld and ValueNew are
        // passed along with the decorator.
        context.AddFieldNumeric(BestmixToken.Field_Calculated, (x) => x.ValueNew, false, (x) => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals)
            .WithDecorator<EquationResultAnalysis>((x) => analysisValueDecorating(x.CurrentRow), (x) => x.ValueOld, (x) => x.ValueNew);
        context.AddFieldNumeric(BestmixToken.Field_Difference, (x) => x.DifferenceAbsolute, false, (x) => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals);
        context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (x) => x.DifferencePercent, false, (x) => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals);

        // The delegate reads AnalysisContextSequencer each time it is called, so replacing the
        // sequencer needs no new context.
        context.ShowAutoFilterRow = true;
        context.DynamicSequencer = () => AnalysisContextSequencer;
        return context;
    }

    /// <summary>
    /// Always returns a decoration, left empty when the values match. Yellow means exactly one of
    /// the two values is present, or both are present and the absolute DifferenceAbsolute is above
    /// 0.00001. For example, old 2.5 and new empty gives yellow; a difference of 0.000004 gives no
    /// colour; a difference of 0.1 gives yellow.
    /// </summary>
    private NorrorelGridCellDecoration? analysisValueDecorating(EquationResultAnalysis equationResultAnalysis)
    {
        NorrorelGridCellDecoration decoration = new NorrorelGridCellDecoration();
        if (equationResultAnalysis.ValueOld.HasValue != equationResultAnalysis.ValueNew.HasValue || (equationResultAnalysis.ValueOld.HasValue && equationResultAnalysis.ValueNew.HasValue && Math.Abs(equationResultAnalysis.DifferenceAbsolute!.Value) > 0.00001)) { decoration.BackgroundColor = BestmixColor.GridCellColorYellow; }
        return decoration;
    }

    /// <summary>
    /// Both handlers send the change to the shared method, each with the grid context it belongs
    /// to.
    /// </summary>
    private void OnProductNutrientFolderChanged(NorrorelTranslateToken token, IFolder? folder, IEnumerable<int> allFoldersIds) { NutrientFolderChanged(AnalysisOnProductContext, token, folder, allFoldersIds); }

    private void OnDryMatterNutrientFolderChanged(NorrorelTranslateToken token, IFolder? folder, IEnumerable<int> allFoldersIds) { NutrientFolderChanged(AnalysisOnDryMatterContext, token, folder, allFoldersIds); }

    /// <summary>
    /// Does nothing while the given context is still null. A folder whose HierarchicalId is not -1
    /// narrows the grid to nutrients in that folder's Id. A null folder, or one with HierarchicalId
    /// -1, builds the filter from allFoldersIds instead.
    /// </summary>
    protected void NutrientFolderChanged(NorrorelGridContext<EquationResultAnalysis>? analysisContext, NorrorelTranslateToken token, IFolder? folder, IEnumerable<int> allFoldersIds)
    {
        if (analysisContext != null)
        {
            FolderFilter = folder is { HierarchicalId: not -1 } ? new NorrorelFilter<EquationResultAnalysis>(x => x.Nutrient.FolderId, new[] { folder.Id }) : new NorrorelFilter<EquationResultAnalysis>(x => x.Nutrient.FolderId, allFoldersIds, false);
            // Joins the folder filter and the nutrient view filter with And, so the WithValues
            // restriction still holds after a folder change. The result is stored per grid,
            // although FolderFilter itself is shared.
            analysisContext.FixedFilter = new NorrorelFilter<EquationResultAnalysis>(NorrorelBooleanOperator.And, FolderFilter, NutrientViewFilter);
        }
    }

    /// <summary>
    /// The old and new value columns take their editor from each row's DataType and ListValues,
    /// show booleans with checkbox images, and use the parameter's decimal count. Only the
    /// calculated column is decorated.
    /// </summary>
    private NorrorelGridContext<EquationResultParameter> CreateParameterValuesContext()
    {
        NorrorelGridContext<EquationResultParameter> context = new NorrorelGridContext<EquationResultParameter>();
        context.AddSubEntityLookupEditFields((x) => x.Parameter, null, true);
        NorrorelGridField oldParameterField = context.AddFieldVariableType("oldparamvalue", NorrorelTranslateToken.Field_OldValue, (x) => x.PreviousValue, (x) => x.DataType, (x) => x.ListValues, (x) => x.Parameter.NumberOfDecimals, 2000);
        oldParameterField.CheckboxImageTrue = NorrorelImage.Checked;
        oldParameterField.CheckboxImageFalse = NorrorelImage.Unchecked;
        NorrorelGridField newParameterField = context.AddFieldVariableType("newparamvalue", BestmixToken.Field_Calculated, (x) => x.Value, (x) => x.DataType, (x) => x.ListValues, (x) => x.Parameter.NumberOfDecimals, 2000).WithDecorator<EquationResultParameter>(parameterValueDecorating);
        newParameterField.CheckboxImageTrue = NorrorelImage.Checked;
        newParameterField.CheckboxImageFalse = NorrorelImage.Unchecked;
        context.AddFieldNumeric(BestmixToken.Field_Difference, (x) => x.DifferenceAbsolute, false, (x) => x.Parameter.NumberOfDecimals);
        context.AddFieldNumeric(BestmixToken.Field_DifferencePerc, (x) => x.DifferencePercent, false, (x) => x.Parameter.NumberOfDecimals);
        context.ShowAutoFilterRow = true;
        return context;
    }

    /// <summary>
    /// Unlike the analysis decorator, this relies on the row's IsDifferent flag and returns null,
    /// meaning no decoration, when it is false.
    /// </summary>
    private NorrorelGridCellDecoration? parameterValueDecorating(RowCellValue<EquationResultParameter> arg)
    {
        if (!arg.CurrentRow.IsDifferent) { return null; }
        return new NorrorelGridCellDecoration(BestmixColor.GridCellColorYellow);
    }

    /// <summary>
    /// With a selection table, it loads the full table by Id and takes its nutrient sequence with
    /// no animal type. If that table has no selection values, the list stays empty. Without a
    /// table, the empty collection is replaced by all sequenced nutrient Ids from
    /// NutrientSelectionTableHelper.
    /// </summary>
    private async Task ApplyNutrientSelectionTable()
    {
        int? nutrientSelectionTableId = null;
        NutrientSelectionValueCollection? nutrientSelectionValues = null;
        if (_nutrientSelectionTable != null) { nutrientSelectionTableId = _nutrientSelectionTable.Id; }
        if (nutrientSelectionTableId.HasValue)
        {
            NutrientSelectionTable nutrientSelectionTable = await ApiClient.Get<NutrientSelectionTable>(nutrientSelectionTableId.Value);
            nutrientSelectionValues = nutrientSelectionTable.NutrientSelectionValues;
        }
        else { nutrientSelectionValues = new NutrientSelectionValueCollection(); }

        List<int> visibleNutrientIds = new List<int>();
        if (nutrientSelectionValues != null) { visibleNutrientIds = nutrientSelectionValues.GetNutrientSequenceForAnimalType(null, false); }

        if (_nutrientSelectionTable == null) { visibleNutrientIds = await NutrientSelectionTableHelper.GetAllSequencedNutrientIds(false); }

        // The analysis grids order their rows by NutrientId following visibleNutrientIds.
        AnalysisContextSequencer = new NorrorelSequencer<EquationResultAnalysis, int>(x => x.NutrientId, visibleNutrientIds, null, true);
    }
}
