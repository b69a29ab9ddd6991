/*
 * Builds the edit screen for an enzyme model, with grids and forms that depend on the model's
 * subtype: phytase, NSP protease per ingredient, or NSP protease per compound. After an entity
 * opens, OnAfterEntityOpened creates the activity form, the inclusion-rate grid, the subtype's
 * content grids and the diminishing-effectiveness grid, in that order. Each user edit or
 * add/remove action runs a server function on Entity and then rebuilds the grids whose columns or
 * rows may have changed. The fields _selectedStep and _perStepNutrientContentList hold the shared
 * state. The first picks the inclusion step shown by the per-ingredient grids, and the second
 * holds the rows behind the per-step grids.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.EnzymeModels;
using Bestmix.Domain.FunctionArguments.HasEnzymeInclusionRates;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Dtos.EnzymeModels;
using Bestmix.Frontend.ViewModels.Helpers;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management;

public class EnzymeModelEditViewModel : EditViewModelBase<EnzymeModel>, IHasTabIndexValidation
{
    private const int TabIndexGeneral = 0;
    private const int TabIndexEnzymes = 1;
    public bool[] TabErrors { get; } = new bool[10];
    /// <summary>
    /// Step whose per-ingredient raises the NSP ingredient grids show. It starts at 1 and is set
    /// back to 1 each time the inclusion-rate grid is rebuilt.
    /// </summary>
    private int _selectedStep = 1;
    /// <summary>
    /// Rows behind the phytase matrix, phytase cumulative and NSP compound grids. Their
    /// DynamicItems lambdas read this field on every call, so replacing the list with a new one is
    /// seen by grids that already exist.
    /// </summary>
    private List<PerStepNutrientContent> _perStepNutrientContentList;
    private int selectedTabIndex;
    public int SelectedTabIndex
    {
        get { return selectedTabIndex; }
        set
        {
            // Setting the same index again raises no change notification.
            if (selectedTabIndex == value)
            {
                return;
            }
            selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }
    /// <summary>
    /// Used by OnInitialized to choose the starting tab, and presumably bound by the view to show
    /// the enzymes tab.
    /// </summary>
    public bool IsEnzymeVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.EnzymeModelEdit_Tab_Enzyme);

    public bool IsDiminishingEffectivenessVisible => Permissions.HasFunctionPermission(BestmixFunctionPermission.EnzymeModelEdit_Tab_DiminishingEffectiveness);

    IControlUserSetting? selectionsDockUserSettings;

    public IControlUserSetting? SelectionsDockUserSettings
    {
        get { return selectionsDockUserSettings; }
        private set
        {
            if (Equals(selectionsDockUserSettings, value))
            {
                return;
            }
            selectionsDockUserSettings = value;
            OnPropertyChanged(nameof(SelectionsDockUserSettings));
        }
    }

    NorrorelFormContext<EnzymeModel> enzymeActivityFormContext;

    public NorrorelFormContext<EnzymeModel> EnzymeActivityFormContext
    {
        get
        {
            return enzymeActivityFormContext;
        }
        set
        {
            if (Equals(enzymeActivityFormContext, value))
            {
                return;
            }
            enzymeActivityFormContext = value;
            OnPropertyChanged(nameof(EnzymeActivityFormContext));
        }
    }

    NorrorelFormContext<EnzymeModel> phytateFormContext;

    public NorrorelFormContext<EnzymeModel> PhytateFormContext
    {
        get
        {
            return phytateFormContext;
        }
        set
        {
            if (Equals(phytateFormContext, value))
            {
                return;
            }
            phytateFormContext = value;
            OnPropertyChanged(nameof(PhytateFormContext));
        }
    }

    /// <summary>
    /// PhytateVisible and IsPhytase give the same result, and both are false while Entity is null.
    /// </summary>
    public bool PhytateVisible => Entity?.DomainSubTypeName == BestmixEnzymeModelType.PhytaseEnzymeModel.Name;

    public bool IsPhytase => Entity?.DomainSubTypeName == BestmixEnzymeModelType.PhytaseEnzymeModel.Name;

    public bool IsNSPIngredient => Entity?.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel.Name;

    public bool IsNSPCompound => Entity?.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseCompoundEnzymeModel.Name;

    NorrorelGridContext<EnzymeInclusionRate> inclusionRatesContext;

    public NorrorelGridContext<EnzymeInclusionRate> InclusionRatesContext
    {
        get
        {
            return inclusionRatesContext;
        }
        set
        {
            if (Equals(inclusionRatesContext, value))
            {
                return;
            }
            inclusionRatesContext = value;
            OnPropertyChanged(nameof(InclusionRatesContext));
        }
    }

    NorrorelMenuItemCollection? phytaseCumulativeButtons;

    public NorrorelMenuItemCollection? PhytaseCumulativeButtons
    {
        get
        {
            return phytaseCumulativeButtons;
        }
        set
        {
            if (Equals(phytaseCumulativeButtons, value))
            {
                return;
            }
            phytaseCumulativeButtons = value;
            OnPropertyChanged(nameof(PhytaseCumulativeButtons));
        }
    }

    NorrorelMenuItemCollection? phytaseMatrixButtons;

    public NorrorelMenuItemCollection? PhytaseMatrixButtons
    {
        get
        {
            return phytaseMatrixButtons;
        }
        set
        {
            if (Equals(phytaseMatrixButtons, value))
            {
                return;
            }
            phytaseMatrixButtons = value;
            OnPropertyChanged(nameof(PhytaseMatrixButtons));
        }
    }

    NorrorelMenuItemCollection? nSPIngredientPercentButtons;

    public NorrorelMenuItemCollection? NSPIngredientPercentButtons
    {
        get
        {
            return nSPIngredientPercentButtons;
        }
        set
        {
            if (Equals(nSPIngredientPercentButtons, value))
            {
                return;
            }
            nSPIngredientPercentButtons = value;
            OnPropertyChanged(nameof(NSPIngredientPercentButtons));
        }
    }

    NorrorelMenuItemCollection? nSPIngredientAbsoluteButtons;

    public NorrorelMenuItemCollection? NSPIngredientAbsoluteButtons
    {
        get
        {
            return nSPIngredientAbsoluteButtons;
        }
        set
        {
            if (Equals(nSPIngredientAbsoluteButtons, value))
            {
                return;
            }
            nSPIngredientAbsoluteButtons = value;
            OnPropertyChanged(nameof(NSPIngredientAbsoluteButtons));
        }
    }

    NorrorelMenuItemCollection? nSPCompoundButtons;

    public NorrorelMenuItemCollection? NSPCompoundButtons
    {
        get
        {
            return nSPCompoundButtons;
        }
        set
        {
            if (Equals(nSPCompoundButtons, value))
            {
                return;
            }
            nSPCompoundButtons = value;
            OnPropertyChanged(nameof(NSPCompoundButtons));
        }
    }

    NorrorelGridContext<EnzymeInclusionRateNutritionalRaise>? nSPIngredientContentPercentualContext;

    public NorrorelGridContext<EnzymeInclusionRateNutritionalRaise>? NSPIngredientContentPercentualContext
    {
        get
        {
            return nSPIngredientContentPercentualContext;
        }
        set
        {
            if (Equals(nSPIngredientContentPercentualContext, value))
            {
                return;
            }
            nSPIngredientContentPercentualContext = value;
            OnPropertyChanged(nameof(NSPIngredientContentPercentualContext));
        }
    }

    NorrorelGridContext<EnzymeInclusionRateNutritionalRaise>? nSPIngredientContentAbsoluteContext;

    public NorrorelGridContext<EnzymeInclusionRateNutritionalRaise>? NSPIngredientContentAbsoluteContext
    {
        get
        {
            return nSPIngredientContentAbsoluteContext;
        }
        set
        {
            if (Equals(nSPIngredientContentAbsoluteContext, value))
            {
                return;
            }
            nSPIngredientContentAbsoluteContext = value;
            OnPropertyChanged(nameof(NSPIngredientContentAbsoluteContext));
        }
    }

    NorrorelGridContext<PerStepNutrientContent>? phytaseContentMatrixContext;

    public NorrorelGridContext<PerStepNutrientContent>? PhytaseContentMatrixContext
    {
        get
        {
            return phytaseContentMatrixContext;
        }
        set
        {
            if (Equals(phytaseContentMatrixContext, value))
            {
                return;
            }
            phytaseContentMatrixContext = value;
            OnPropertyChanged(nameof(PhytaseContentMatrixContext));
        }
    }

    NorrorelGridContext<PerStepNutrientContent>? phytaseContentCumulativeContext;

    public NorrorelGridContext<PerStepNutrientContent>? PhytaseContentCumulativeContext
    {
        get
        {
            return phytaseContentCumulativeContext;
        }
        set
        {
            if (Equals(phytaseContentCumulativeContext, value))
            {
                return;
            }
            phytaseContentCumulativeContext = value;
            OnPropertyChanged(nameof(PhytaseContentCumulativeContext));
        }
    }

    NorrorelGridContext<PerStepNutrientContent> nSPCompoundContentContext;

    public NorrorelGridContext<PerStepNutrientContent> NSPCompoundContentContext
    {
        get
        {
            return nSPCompoundContentContext;
        }
        set
        {
            if (Equals(nSPCompoundContentContext, value))
            {
                return;
            }
            nSPCompoundContentContext = value;
            OnPropertyChanged(nameof(NSPCompoundContentContext));
        }
    }

    NorrorelGridContext<EnzymeDiminishingEffectivenessValue> diminishingEffectivenessContext;

    public NorrorelGridContext<EnzymeDiminishingEffectivenessValue> DiminishingEffectivenessContext
    {
        get
        {
            return diminishingEffectivenessContext;
        }
        set
        {
            if (Equals(diminishingEffectivenessContext, value))
            {
                return;
            }
            diminishingEffectivenessContext = value;
            OnPropertyChanged(nameof(DiminishingEffectivenessContext));
        }
    }

    /// <summary>
    /// Base ingredient filter on CustomerId with value -1. Both the preview-ingredient lookup and
    /// the ingredient picker AND it with the site filters.
    /// </summary>
    private readonly NorrorelFilter<ListIngredient> _filterBaseIngredients = new(x => x.CustomerId, -1);

    /// <summary>
    /// Picks the dock layout setting key from the subtype. For any subtype other than the three
    /// listed, key stays null and SelectionsDockUserSettings becomes null.
    /// </summary>
    private void SetSelectionsDockUserSettings()
    {
        NorrorelUserSettingKey? key = null;
        if (Entity?.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel.Name)
        {
            key = UserSettingKey.EnzymeModel_NSPIngredient_Edit_DockUserSettings;
        }
        else if (Entity?.DomainSubTypeName == BestmixEnzymeModelType.PhytaseEnzymeModel.Name)
        {
            key = UserSettingKey.EnzymeModel_Phytase_Edit_DockUserSettings;
        }
        else if (Entity?.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseCompoundEnzymeModel.Name)
        {
            key = UserSettingKey.EnzymeModel_NSPCompound_Edit_DockUserSettings;
        }
        SelectionsDockUserSettings = key == null ? null : UserSettingsService.Controls.GetOrCreateUserSetting(key);
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // A new entity, or a user without the enzyme-tab permission, starts on the general tab.
        // Any other case starts on the enzymes tab.
        SelectedTabIndex = IsNewlyCreatedEntity || !IsEnzymeVisible ? TabIndexGeneral : TabIndexEnzymes;
    }

    public override async Task OnAfterEntityOpened()
    {
        // Runs before the base open logic, so the dock setting already matches the entity's
        // subtype by then.
        SetSelectionsDockUserSettings();
        await base.OnAfterEntityOpened();
        await CreateEnzymeActivityFormContext();
        // Must run before CreateContentContext. It sets _selectedStep to 1, and
        // CreatePerIngredientContentContext then looks up the rate with that StepId.
        await CreateInclusionRatesContext();
        await CreateContentContext();
        CreateDiminishingEffectivenessContext();
    }

    /// <summary>
    /// Each of the three builders checks the subtype itself, so only the grids for the current
    /// subtype are built. The other two calls do nothing.
    /// </summary>
    private async Task CreateContentContext()
    {
        await CreateNSPIngredientContentContext();
        await CreatePhytaseContentContext();
        await CreateNSPCompoundContentContext();
    }


    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<EnzymeModel> formContext)
    {
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, valueBinding: e => e.DomainSubType.DisplayValue, displayWidth: DisplayWidth.Width30, onFieldUserEdited: null, onFieldUserEditing: null).WithIsReadOnly(true).WithIsOneWayBinding(true);
        // Only makes the override awaitable. The header field above is read-only and one-way, so
        // the type cannot be edited here.
        await Task.FromResult(true);
    }

    public async Task CreateEnzymeActivityFormContext()
    {
        // Both list fetches start before any await, so they run at the same time while the form is
        // being set up.
        var getAllIngredientsTask = ApiClient.GetListObjects<ListIngredient>();
        var getAllNutrientsTask = ApiClient.GetListObjects<ListNutrient>();

        NorrorelFormContext<EnzymeModel> ctx = new(this);

        var entityFilter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, _filterBaseIngredients, FilterHelper.GetIngredientSiteFilters<ListIngredient>());

        var allIngredients = await getAllIngredientsTask;
        // Changing the preview ingredient or the activity nutrient calls RefreshEnzyme. That
        // recomputes the default value and rebuilds the dependent contexts.
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_EnzymeIngredientForPreview, entity => entity.PreviewIngredient, allIngredients, entityFilter, additionalOnSelectItemChanged: async i => await RefreshEnzyme())
            .WithDisplayWidth(DisplayWidth.Width60)
            .WithCustomHandler(new SiteChangedHelper(EventAggregator, () =>
            {
                // When the site changes, the preview ingredient is cleared by setting its id to 0.
                // The second lambda gives the helper the current preview ingredient.
                Entity.PreviewIngredientId = 0;
            }, () => Entity.PreviewIngredient));

        var allNutrients = await getAllNutrientsTask;
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_EnzymeActivityNutrient, entity => entity.ActivityNutrient, allNutrients, new NorrorelFilter<ListNutrient>(x => x.IsQuantitative, true), additionalOnSelectItemChanged: async i => await RefreshEnzyme());
        var field = ctx.AddFieldNumeric(BestmixToken.Field_EnzymeDefaultValue, entity => entity.DisplayDefaultValue, displayWidth: DisplayWidth.Width15);
        // The decimal count comes from the activity nutrient's formatter. It is null while no
        // activity nutrient is chosen.
        field.NumberOfDecimals = Entity.ActivityNutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
        field.IsReadOnly = true;
        var unit = ctx.AddFieldText(BestmixToken.Field_Unit, valueBinding: x => x.ActivityNutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription, displayWidth: DisplayWidth.Width15);
        // The unit text gets a postfix token, so it reads as a unit per 1 kg of product.
        unit.PostfixToken = BestmixToken.Field_EnzymePer1kgProduct;
        unit.IsOneWayBinding = true;
        unit.IsReadOnly = true;
        ctx.DynamicEntity = () => Entity;
        EnzymeActivityFormContext = ctx;
    }

    /// <summary>
    /// Runs SetEnzymeDefaultValue and then CalculateEnzymeInclusionRateDerivates as one chain on
    /// Entity. It then rebuilds this form, the inclusion-rate grid (which resets _selectedStep to
    /// 1) and the content grids. The diminishing-effectiveness grid is not rebuilt here.
    /// </summary>
    private async Task RefreshEnzyme()
    {
         await this.ChainFunction(ApiFunction.SetEnzymeDefaultValue).ChainFunction(ApiFunction.CalculateEnzymeInclusionRateDerivates).Execute(Entity);
        await CreateEnzymeActivityFormContext();
        await CreateInclusionRatesContext();
        await CreateContentContext();

    }

    /// <summary>
    /// Only CreatePhytaseContentContext calls this, so the form exists only for phytase models. It
    /// loads the nutrient list again each time it runs.
    /// </summary>
    public async Task CreatePhytateFormContext()
    {
        NorrorelFormContext<EnzymeModel> ctx = new(this);
        var allNutrients = await ApiClient.GetListObjects<ListNutrient>();
        ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_EnzymePhytateNutrient, x => x.PhytateNutrient, allNutrients, new NorrorelFilter<ListNutrient>(x => x.IsQuantitative, true));

        // Maximum-use percentage of the phytate nutrient, shown with 2 decimals.
        var year = ctx.AddFieldNumeric(BestmixToken.Field_EnzymePhytateMaximumUse, x => x.PhytateMaximumUsePercent, DisplayWidth.Width15);
        year.NumberOfDecimals = 2;

        ctx.AddFieldCheckBox(BestmixToken.Field_IgnorePhytateInPremix, x => x.IgnorePhytateInPremix);
        ctx.DynamicEntity = () => Entity;

        PhytateFormContext = ctx;
    }

    private async Task CreateInclusionRatesContext()
    {
        // Goes back to step 1 whenever the grid is rebuilt, whichever rate ends up current.
        _selectedStep = 1;
        var ctx = new NorrorelGridContext<EnzymeInclusionRate>();
        ctx.AddFieldLabel(NorrorelTranslateToken.FromText(""), entity => entity.LessThan).IsSortable = false;
        ctx.AddFieldNumeric(BestmixToken.Field_Enzyme_GramPerTon, entity => entity.GramPerTon, isEditable: true, 2, onGridCellUserEdited: x => InclusionRateEdited(x, nameof(EnzymeInclusionRate.GramPerTon))).IsSortable = false;
        // The column header is the activity nutrient's unit text, so it changes when the activity
        // nutrient changes. Both this column and the gram-per-ton column send edits to
        // InclusionRateEdited along with their property name.
        ctx.AddFieldNumeric(NorrorelTranslateToken.FromText(Entity.ActivityNutrientDisplayFormatter?.WeightBaseUnit?.DescriptionOrNoDescription), entity => entity.VisualInclusionRate, true, 2, onGridCellUserEdited: x => InclusionRateEdited(x, nameof(EnzymeInclusionRate.VisualInclusionRate))).IsSortable = false;
        // Read-only percentage column with 4 decimals.
        ctx.AddFieldNumeric(BestmixToken.Field_Percentage, entity => entity.Percent, false, 4).IsSortable = false;

        ctx.ShowAutoFilterRow = false;
        ctx.ShowIndicator = true;
        ctx.CurrentItem = Entity.Content.EnzymeInclusionRates.FirstOrDefault();
        ctx.SelectedItem = Entity.Content.EnzymeInclusionRates.FirstOrDefault();
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EnzymeModel_Edit_InclusionRates);
        ctx.DynamicItems = () => Entity.Content.EnzymeInclusionRates;
        // Only the NSP ingredient grids depend on the selected step. The per-step grids show every
        // step as a column, so they are left as they are. A null selection keeps the previous
        // step.
        ctx.SelectedItemChanged += async (arg) =>
        {
            if (arg != null)
            {
                _selectedStep = arg.StepId;
                await CreateNSPIngredientContentContext();
            }
        };
        InclusionRatesContext = ctx;
        await Task.FromResult(true);
    }

    private void CreateDiminishingEffectivenessContext()
    {
        var ctx = new NorrorelGridContext<EnzymeDiminishingEffectivenessValue>();
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);
        ctx.AddFieldNumeric(BestmixToken.Field_NSPProteaseOnIngredient, x => x.NspProteaseOnIngredientPercent, true, 2, OnDiminishingEffectivenessEdited);
        ctx.AddFieldNumeric(BestmixToken.Field_NSPProteaseOnComposition, x => x.NspProteaseOnCompositionPercent, true, 2, OnDiminishingEffectivenessEdited);
        ctx.DynamicItems = () => Entity.DiminishingEffectiveness;
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EnzymeModel_Edit_DiminishingEffectiveness);
        ctx.ShowEditorButtonsAlways = true;
        DiminishingEffectivenessContext = ctx;
    }

    /// <summary>
    /// Negative values are turned into "no value". For example, -5 on either property becomes null,
    /// while 0 and positive values stay. A row of any other type is left unchanged.
    /// </summary>
    private Task OnDiminishingEffectivenessEdited(RowCellValue arg)
    {
        if (arg.CurrentRow is EnzymeDiminishingEffectivenessValue row)
        {
            if (row.NspProteaseOnIngredient < 0)
            {
                row.NspProteaseOnIngredient = null;
            }
            if (row.NspProteaseOnComposition < 0)
            {
                row.NspProteaseOnComposition = null;
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends a single server call. Int carries the row's StepId, String names the edited property
    /// and Double the new value, which is null when the cell is cleared. The content grids are then
    /// rebuilt, because their per-step headers show the inclusion rates.
    /// </summary>
    private async Task InclusionRateEdited(RowCellValue rowcell, string columnName)
    {
        var value = (double?)rowcell.CellValue;
        var row = (EnzymeInclusionRate)rowcell.CurrentRow;
        var args = new FunctionArgument
        {
            Int = row.StepId,
            String = columnName,
            Double = value
        };
        await ExecuteFunction(ApiFunction.SetEnzymeInclusionRate, Entity, args);
        await CreateContentContext();
        await Task.FromResult(true);
    }

    /// <summary>
    /// Builds the two add buttons and both grids, percent and absolute, for the current
    /// _selectedStep. It does nothing for other subtypes.
    /// </summary>
    private async Task CreateNSPIngredientContentContext()
    {
        if (Entity.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel.Name)
        {
            NSPIngredientPercentButtons = new NorrorelMenuItemCollection { (CreateNutrientAndIngredientPlusButton(Key.Insert)) };
            NSPIngredientAbsoluteButtons = new NorrorelMenuItemCollection { (CreateNutrientAndIngredientPlusButton(null)) };

            NSPIngredientContentPercentualContext = await CreatePerIngredientContentContext(false);
            NSPIngredientContentAbsoluteContext = await CreatePerIngredientContentContext(true);
        }
    }

    /// <summary>
    /// Builds the grid with one row per nutrient raise and one column per ingredient. The
    /// ingredient set comes from the first nutrient raise of the selected step.
    /// </summary>
    private async Task<NorrorelGridContext<EnzymeInclusionRateNutritionalRaise>> CreatePerIngredientContentContext(bool isAbsolute)
    {
        await Task.CompletedTask;
        NorrorelGridContext<EnzymeInclusionRateNutritionalRaise> ctx = new();
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);

        // First throws InvalidOperationException if no inclusion rate has StepId equal to
        // _selectedStep.
        EnzymeInclusionRate currentNutrientContent = Entity.Content.EnzymeInclusionRates.First(x => x.StepId == _selectedStep);
        var currentInclusionRate = currentNutrientContent.InclusionRate;
        var firstNutrientContent = currentNutrientContent.NutritionalRaises.FirstOrDefault();
        // With no nutrient raises, the grid gets only the three label columns and no ingredient
        // columns.
        if (firstNutrientContent != null)
        {
            var ingIds = firstNutrientContent.IngredientNutritionalRaisesFE.Select(nr => nr.IngredientId).Distinct();

            // Looks up each distinct ingredient id once in the client cache. The column headers
            // need the ingredient's code and description.
            var allIngredients = ApiClient.ListObjectCache.Get<ListIngredient>(ingIds).ToDictionary(x => x.Id);

            // All passes share one i, but each column's binding path is built from the lambda at
            // once (PropertyPath), so every column keeps the index of its own pass.
            for (int i = 0; i < firstNutrientContent.IngredientNutritionalRaisesFE.Count; i++)
            {
                // Column i reads position i of every row's IngredientNutritionalRaisesFE. Columns
                // match their headers only while each row lists its ingredients in the same order
                // as the first row.
                var ing = firstNutrientContent.IngredientNutritionalRaisesFE[i];
                var id = ing.IngredientId;
                var ingredient = allIngredients.GetValueForKey(id);
                // Example: with _selectedStep 2 and an inclusion rate of 150, the first line reads
                // "<translated Step> 2: 150", and the ingredient's code and description follow on
                // a second line.
                var headerToken = NorrorelTranslateToken.FromText($"{BestmixToken.Field_Step.TokenTranslatedValue} {_selectedStep}: {currentInclusionRate}\n{ingredient.Code} - {ingredient.DescriptionText}");
                NorrorelGridField field;
                if (isAbsolute)
                {
                  // Absolute values use each row's nutrient formatter for decimals. Percent values
                  // use a fixed 4 decimals.
                  field = ctx.AddFieldNumeric(headerToken, x => x.IngredientNutritionalRaisesFE[i].VisualAbsoluteRaise, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, rowcell => PerIngredientRaiseEdit(rowcell, id, isAbsolute));
                }
                else
                {
                  field = ctx.AddFieldNumeric(headerToken, x => x.IngredientNutritionalRaisesFE[i].VisualPercentRaise, isEditable: true, 4, onGridCellUserEdited: (rowcell) => PerIngredientRaiseEdit(rowcell, id, isAbsolute));
                }
                field.IsSortable = false;
                // The column's user setting is keyed by IngredientId, not by position, so width
                // and order stay with the ingredient when the ingredient set changes.
                field.WithHasDynamicUserSetting(nameof(EnzymeInclusionRateIngredientNutritionalRaise.IngredientId), id.ToString());
            }
        }

        ctx.ContextMenuItems = [
            new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.CreateAsync(async (o) =>
             {
                 // Delete runs the removal for every nutrient selected in this grid.
                 await PerIngredientRemoveNutrients(ctx.SelectedItems);
             }, null, Key.Delete, ModifierKeys.None, useFocusCleanerDuringCommand:true), () => HasAccessRead)];
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EnzymeModel_Edit_NutrientContent);
        // Rows come from the inclusion-rate object captured when the grid is built. That is why a
        // change of step needs a rebuild, which the inclusion-rate selection handler does.
        ctx.DynamicItems = () => currentNutrientContent.NutritionalRaises;
        return ctx;
    }

    /// <summary>
    /// Sends the nutrient, the current step, the column's ingredient, the absolute/percent flag and
    /// the new value, which may be null. No grid is rebuilt afterwards.
    /// </summary>
    private async Task PerIngredientRaiseEdit(RowCellValue rowcell, int ingredientId, bool isAbsolute)
    {
        var value = (double?)rowcell.CellValue;
        var row = (EnzymeInclusionRateNutritionalRaise)rowcell.CurrentRow;
        var arg = new SetEnzymeInclusionRateNutritionalRaiseArg(row.NutrientId, _selectedStep, ingredientId, isAbsolute, value);
        await ExecuteFunction(ApiFunction.SetEnzymePerIngredientInclusionRateNutritionalRaise, Entity, arg);
    }

    private async Task PerIngredientRemoveNutrients(NorrorelObservableCollection<EnzymeInclusionRateNutritionalRaise>? nutrientsToRemove)
    {
        // A null or empty selection returns without showing the confirmation dialog.
        if (nutrientsToRemove == null || !nutrientsToRemove.Any())
        {
            return;
        }
        var ids = nutrientsToRemove.Select(x => x.NutrientId).ToList();

        if (await RemoveNutrients(ids))
        {
            // Selections are cleared only after a confirmed removal. Both grids exist at this
            // point, because CreateNSPIngredientContentContext always assigns the pair together.
            NSPIngredientContentPercentualContext!.SelectedItems.Clear();
            NSPIngredientContentAbsoluteContext!.SelectedItems.Clear();
        }
    }

    /// <summary>
    /// Order matters here. The matrix grid is built first, and building it fills the fresh list
    /// locally. The server then computes the cumulative values and the list is filled again. Only
    /// then is the cumulative grid built from the same list.
    /// </summary>
    private async Task CreatePhytaseContentContext()
    {
        if (Entity.DomainSubTypeName == BestmixEnzymeModelType.PhytaseEnzymeModel.Name)
        {
            await CreatePhytateFormContext();
            PhytaseCumulativeButtons = new NorrorelMenuItemCollection { (CreateNutrientPlusButton(Key.Insert)) };
            PhytaseMatrixButtons = new NorrorelMenuItemCollection { (CreateNutrientPlusButton(null)) };
            _perStepNutrientContentList = [];
            PhytaseContentMatrixContext = await CreatePerStepContentContext(true);
            await CalculateAndUpdateEnzymePhytaseCumulativeValues();
            PhytaseContentCumulativeContext = await CreatePerStepContentContext(false);
        }
    }

    private async Task CalculateAndUpdateEnzymePhytaseCumulativeValues()
    {
        // Runs only for a saved phytase model. A new entity keeps the values from the local Build
        // alone.
        if (Entity.DomainSubTypeName == BestmixEnzymeModelType.PhytaseEnzymeModel.Name && Entity.IsNotNew)
        {
            await ExecuteFunction(ApiFunction.CalculateEnzymePhytaseCumulativeValues, Entity);
            CalculateEnzymePhytaseCumulativeValues();
        }
    }

    /// <summary>
    /// Fills _perStepNutrientContentList from the steps that have an inclusion rate, ordered by
    /// StepId. It returns those steps so the caller can make one column per step. Example: steps 3
    /// (150), 1 (50) and 2 (no rate) give steps 1 and 3, in that order. The NSP compound grid uses
    /// it too.
    /// </summary>
    private List<EnzymeInclusionRate> CalculateEnzymePhytaseCumulativeValues()
    {
        var incs = Entity.Content.EnzymeInclusionRates.Where(x => x.InclusionRate.HasValue).OrderBy(x => x.StepId).ToList();
        PerStepNutrientContent.Build(incs, _perStepNutrientContentList);
        return incs;
    }

    /// <summary>
    /// Starts a new row list and builds the single stored-value grid. It does nothing for other
    /// subtypes.
    /// </summary>
    private async Task CreateNSPCompoundContentContext()
    {
        if (Entity.DomainSubTypeName == BestmixEnzymeModelType.NSPProteaseCompoundEnzymeModel.Name)
        {
            NSPCompoundButtons = new NorrorelMenuItemCollection { (CreateNutrientPlusButton(Key.Insert)) };
            _perStepNutrientContentList = [];
            NSPCompoundContentContext = await CreatePerStepContentContext(true);
        }
    }

    /// <summary>
    /// isStoredValue picks the column content. True shows each step's stored VisualValue, and false
    /// shows VisualCumulativeValue. Both kinds of column can be edited.
    /// </summary>
    private async Task<NorrorelGridContext<PerStepNutrientContent>> CreatePerStepContentContext(bool isStoredValue)
    {
        var incs = CalculateEnzymePhytaseCumulativeValues();
        NorrorelGridContext<PerStepNutrientContent> ctx = new();
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        ctx.AddFieldLabel(BestmixToken.Field_Unit, x => x.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription);

        // column is the position of inc within incs, the same list handed to
        // PerStepNutrientContent.Build. Binding uses this position, while the edit callback and
        // the user setting use stepId.
        int column = -1;
        foreach (var inc in incs)
        {
            column++;
            // Declared inside the loop body, so each column's edit lambda keeps the StepId of its
            // own step.
            var stepId = inc.StepId;
            var token = NorrorelTranslateToken.FromText($"{BestmixToken.Field_Step.TokenTranslatedValue} {inc.StepId}: {inc.InclusionRate}");
            NorrorelGridField field;
            if (isStoredValue)
            {
                field = ctx.AddFieldNumeric(token, x => x.VisualValues[column].VisualValue, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, rowcell => PerStepRaiseEdit(rowcell, stepId, isStoredValue));
            }
            else
            {
                field = ctx.AddFieldNumeric(token, x => x.VisualValues[column].VisualCumulativeValue, true, x => x.NutrientDisplayFormatter.WeightBaseNumberOfDecimals, rowcell => PerStepRaiseEdit(rowcell, stepId, isStoredValue));
            }
            field.IsSortable = false;
            field.WithHasDynamicUserSetting(nameof(EnzymeInclusionRate.StepId), stepId.ToString());
        }

        ctx.ContextMenuItems = [
            new NorrorelMenuButton(BestmixToken.Button_RemoveNutrients, NorrorelImage.Delete, CommandBuilder.CreateAsync(async (o) =>
               {
                   await PerStepRemoveNutrients(ctx.SelectedItems);
               }, null, Key.Delete, ModifierKeys.None, useFocusCleanerDuringCommand: true), () => HasAccessRead)];

        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EnzymeModel_Edit_NutrientContent);
        ctx.DynamicItems = () => _perStepNutrientContentList;
        await Task.FromResult(true);
        return ctx;
    }

    private async Task PerStepRemoveNutrients(NorrorelObservableCollection<PerStepNutrientContent>? nutrientsToRemove)
    {
        // A null or empty selection returns without asking for confirmation.
        if (nutrientsToRemove == null || !nutrientsToRemove.Any())
        {
            return;
        }
        var ids = nutrientsToRemove.Select(x => x.NutrientId).ToList();

        if (await RemoveNutrients(ids))
        {
            // Null-conditional because only one subtype's per-step grids exist for a given entity.
            PhytaseContentMatrixContext?.SelectedItems.Clear();
            PhytaseContentCumulativeContext?.SelectedItems.Clear();
            NSPCompoundContentContext?.SelectedItems.Clear();

            // Nutrients are removed both from the content and from diminishing effectiveness, so
            // both kinds of grid are rebuilt. The two content builders each check the subtype.
            await CreatePhytaseContentContext();
            await CreateNSPCompoundContentContext();
            CreateDiminishingEffectivenessContext();
        }
    }

    private async Task PerStepRaiseEdit(RowCellValue rowcell, int stepId, bool isStoredValue)
    {
        var value = (double?)rowcell.CellValue;
        var row = (PerStepNutrientContent)rowcell.CurrentRow;
        var arg = new SetEnzymePerStepInclusionRateNutritionalRaiseArg(row.NutrientId, stepId, isStoredValue, value);
        await ExecuteFunction(ApiFunction.SetEnzymePerStepInclusionRateNutritionalRaise, Entity, arg);
        // Updates cumulative values after the edit. For saved phytase models this runs the server
        // calculation and fills the list again. For other subtypes or a new entity it does
        // nothing.
        await CalculateAndUpdateEnzymePhytaseCumulativeValues();
    }

    /// <summary>
    /// The plus button opens a nutrient picker that filters to quantitative nutrients.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateNutrientPlusButton(Key? shortcut)
    {
        var nutrientSelectVm = CreateNutrientSelectViewModel();
        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddNutrient, nutrientSelectVm);
    }

    /// <summary>
    /// The plus button offers both an ingredient picker and a nutrient picker.
    /// </summary>
    private NorrorelMenuFlyoutButton CreateNutrientAndIngredientPlusButton(Key? shortcut)
    {
        var nutrientSelectVm = CreateNutrientSelectViewModel();
        var ingredientSelectVm = CreateIngredientSelectViewModel();
        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddNutrient_Ingredient, ingredientSelectVm, nutrientSelectVm);
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateIngredientSelectViewModel()
    {
        var selectVm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
        // Uses the same CustomerId and site filter as the preview-ingredient lookup.
        selectVm.Filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, _filterBaseIngredients, FilterHelper.GetIngredientSiteFilters<ListIngredient>()); ;
        selectVm.ActOnAsyncNotification = true;
        selectVm.EntitiesSelected += async (object? sender, EntitiesSelectedEventArgs args) =>
        {
            // Adds the chosen ingredient ids to the nutrient content. The NSP ingredient grids are
            // then rebuilt so that new ingredient columns appear.
            await ExecuteFunction(ApiFunction.EnzymeAddIngredientsToNutrientContent, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            await CreateNSPIngredientContentContext();
        };
        return selectVm;
    }

    private ISelectModelsFromSearchableFlyoutViewModel CreateNutrientSelectViewModel()
    {
        var selectVm = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();
        selectVm.Filter = new NorrorelFilter<ListNutrient>(x => x.IsQuantitative, true);
        selectVm.EntitiesSelected += async (object? sender, EntitiesSelectedEventArgs args) =>
        {
            // The same ids go to the nutrient content and to diminishing effectiveness, keeping
            // both nutrient lists matched. The per-step and diminishing-effectiveness grids are
            // then rebuilt.
            await ExecuteFunction(ApiFunction.EnzymeAddNutrientsToNutrientContent, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            await ExecuteFunction(ApiFunction.AddNutrientsToDiminishingEffectiveness, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            await CreatePhytaseContentContext();
            await CreateNSPCompoundContentContext();
            CreateDiminishingEffectivenessContext();
        };
        return selectVm;
    }

    private async Task<bool> RemoveNutrients(List<int> nutrientIds)
    {
        // The dialog defaults to No, and a null result counts as No. On No nothing is removed and
        // false is returned, so callers keep their selections.
        var showRemove = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedNutrients, BestmixToken.MsgBox_RemoveSelectedNutrientsTitle, MsgBoxButton.YesNo, MsgBoxImage.QuestionMark, false, false, MsgBoxResult.No) ?? false;
        if (showRemove)
        {
            // Removes the nutrients from the content first and then from diminishing
            // effectiveness, the reverse of how they were added.
            await ExecuteFunction(ApiFunction.EnzymeRemoveNutrientsFromNutrientContent, Entity, new FunctionArgument().WithIntList(nutrientIds));
            await ExecuteFunction(ApiFunction.RemoveNutrientsFromDiminishingEffectiveness, Entity, new FunctionArgument().WithIntList(nutrientIds));
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only the general tab reports bound fields: the header, enzyme activity and phytate forms.
    /// Every other tab gets an empty list, so no field error is mapped to it.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        if (tabIndex == TabIndexGeneral)
        {
            return TabValidator.GetBoundFields(HeaderFormContext, EnzymeActivityFormContext, PhytateFormContext);
        }
        return [];
    }
}
