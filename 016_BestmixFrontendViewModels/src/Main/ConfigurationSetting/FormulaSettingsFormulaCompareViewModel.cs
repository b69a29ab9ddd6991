/*
 * Provides the Recipe or Ration tab for the recipe and ration compare configurations, editing the
 * entity shared with the parent settings view model. For a ration compare without dimension
 * access, CreateInstance returns null instead of a view model. For a recipe compare, the form has
 * a composition lookup, a dimension lookup and a recalculation checkbox, and the composition
 * decides which of the last two is visible. For a ration compare, only the dimension lookup
 * appears. Composition changes go through the parent, clear settings for the field that becomes
 * hidden, and raise change notifications for the visibility properties.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public class FormulaSettingsFormulaCompareViewModel : EditViewModelPartBase<Configuration>, IConfigurationSettingTabViewModel
{
    private readonly ConfigurationSettingsViewModel _parentViewModel;
    private readonly ISharedConfiguration? _sharedState;
    private readonly ApplicationSettings _applicationSettings;
    private readonly WorkingDataSet _wds;

    /// <summary>
    /// A null result means the tab should not be shown, as decided by ShouldBeVisible.
    /// </summary>
    public static Task<FormulaSettingsFormulaCompareViewModel?> CreateInstance(ConfigurationSettingsViewModel parentViewModel, ISharedConfiguration? sharedState, ApplicationSettings applicationSettings, WorkingDataSet wds)
    {
        var vm = new FormulaSettingsFormulaCompareViewModel(parentViewModel, sharedState, applicationSettings, wds);
        if (!vm.ShouldBeVisible())
            return Task.FromResult<FormulaSettingsFormulaCompareViewModel?>(null);
        return Task.FromResult<FormulaSettingsFormulaCompareViewModel?>(vm);
    }
    public FormulaSettingsFormulaCompareViewModel(ConfigurationSettingsViewModel parentViewModel, ISharedConfiguration? sharedState, ApplicationSettings applicationSettings, WorkingDataSet wds)
    {
        _parentViewModel = parentViewModel;
        _sharedState = sharedState;
        _applicationSettings = applicationSettings;
        _wds = wds;

        Entity = _parentViewModel.Entity;
        // Every composed type other than ration compare gets the Recipe title.
        TabTitle = Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRationCompare.Name ? BestmixToken.Navigation_Ration : BestmixToken.Navigation_Recipe;
    }

    private NorrorelTranslateToken _tabTitle;
    public NorrorelTranslateToken TabTitle
    {
        get => _tabTitle;
        set
        {
            if (Equals(_tabTitle, value)) return;

            _tabTitle = value;
            OnPropertyChanged();
        }
    }
    private INorrorelFormContext? _formContext;
    public INorrorelFormContext? FormContext
    {
        get => _formContext;
        private set
        {
            if (Equals(_formContext, value)) return;

            _formContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// ShowDimension and ShowRecalculateAnalysisValues test for different display types, so at most
    /// one of them is true at a time.
    /// </summary>
    public bool ShowDimension => Entity.Settings.RecipeCompositionDisplayTypeName == BestmixRecipeCompositionDisplayType.Recipe.Name;
    public bool ShowRecalculateAnalysisValues => Entity.Settings.RecipeCompositionDisplayTypeName == BestmixRecipeCompositionDisplayType.ActiveProduct.Name;

    public async Task CreateContexts()
    {
        FormContext = await CreateFormContext();
    }

    private bool ShouldBeVisible()
    {
        // A recipe compare is always visible; a ration compare needs both the Dimension feature
        // and UseDimensions turned on.
        return Entity.ConfigurationComposedTypeName != BestmixConfigurationComposedType.ListReportRationCompare.Name || HasAccessToDimensions;
    }

    private async Task<NorrorelFormContext<Configuration>> CreateFormContext()
    {
        var ctx = new NorrorelFormContext<Configuration>();

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeCompare.Name)
        {
            ctx.AddFieldEnumLookup(BestmixToken.Navigation_Composition,
                x => x.Settings.RecipeCompositionDisplayTypeName,
                BestmixRecipeCompositionDisplayType.GetValidateForRecipeCompare(),
                SetComposition,
                DisplayWidth._150);
        }

        if (HasAccessToDimensions)
        {
            // The dimension list is fetched from the API each time the form context is built.
            var dimensionField = ctx.AddFieldForeignKeyLookup(null,
                    this,
                    BestmixToken.Field_Dimension,
                    x => x.Settings.Dimension,
                    await ApiClient.GetListObjects<ListDimension>(),
                    null,
                    null,
                    o => _parentViewModel.SetSettingsForeignKey(o, "DimensionId"),
                    false);
            // Only a recipe compare makes the dimension field depend on the composition; for a
            // ration compare it stays visible.
            if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeCompare.Name)
                dimensionField.WithDynamicIsVisible(() => ShowDimension);
        }

        if (Entity.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ListReportRecipeCompare.Name)
        {
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_RecalculateAnalysisValues,
                x => x.Settings.DoRecalculateAnalysisValues).WithDynamicIsVisible(() => ShowRecalculateAnalysisValues);
        }

        ctx.Entity = Entity;
        return ctx;
    }

    public IEnumerable<INorrorelFormContext> GetFormContexts()
    {
        yield return FormContext;
    }

    public async Task FillFieldsForWizard()
    {
        // Pre-fills only new entities, and only when the user has dimension access and the working
        // data set has a dimension.
        if (HasAccessToDimensions && Entity.IsNew)
        {
            if (_wds.DimensionId != null)
            {
                // Applies when the shared state is not a SharedMultiblendPricesReport (null
                // included), or is one whose ListSourceFromProject is false.
                if (_sharedState is SharedMultiblendPricesReport { ListSourceFromProject: false } ||
                    _sharedState is not SharedMultiblendPricesReport)
                {
                    await _parentViewModel.SetSettingsForeignKey(_wds.Dimension, nameof(Entity.Settings.DimensionId));
                }
            }
        }
    }

    private async Task SetComposition(string composition)
    {
        await _parentViewModel.SetSettingsEnum(composition, nameof(Entity.Settings.RecipeCompositionDisplayTypeName));
        // Switching to ActiveProduct hides the dimension field, so a set dimension is reset to 0
        // through the API function. Switching to Recipe hides the checkbox, so recalculation is
        // switched off.
        if (composition == BestmixRecipeCompositionDisplayType.ActiveProduct.Name && Entity.Settings.DimensionId != 0)
            await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity, new() { String = nameof(Entity.Settings.DimensionId), Int = 0 });
        else if (composition == BestmixRecipeCompositionDisplayType.Recipe.Name)
            Entity.Settings.DoRecalculateAnalysisValues = false;
        // Raising both notifications lets the visibility bound to ShowDimension and
        // ShowRecalculateAnalysisValues update after the composition changes.
        NotifyOfPropertyChange(nameof(ShowDimension));
        NotifyOfPropertyChange(nameof(ShowRecalculateAnalysisValues));
    }


    /// <summary>
    /// Both the Dimension feature permission and the UseDimensions application setting are needed.
    /// </summary>
    private bool HasAccessToDimensions => Permissions!.HasFeature(BestmixFeature.Dimension) && _applicationSettings.UseDimensions;
}
