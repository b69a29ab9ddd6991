/*
 * Provides the Forecast Lists tab for a forecast list compare configuration, editing the
 * Configuration entity it shares with the parent settings view model. CreateContexts must run
 * before GetFormContexts returns a usable form, because FormContext stays null until then. The
 * form holds a single "forecast for" lookup. When the report is opened from a recipe or ration
 * overview, the value is forced to match that overview and the field is locked. User changes are
 * passed to the parent's SetSettingsEnum rather than written here.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public class ForecastListSettingsCompareViewModel : EditViewModelPartBase<Configuration>, IConfigurationSettingTabViewModel
{
    private readonly ConfigurationSettingsViewModel _parentViewModel;
    private readonly ISharedConfiguration? _sharedState;
    private readonly ApplicationSettings _applicationSettings;
    private readonly WorkingDataSet _wds;
    public static Task<ForecastListSettingsCompareViewModel> CreateInstance(ConfigurationSettingsViewModel parentViewModel, ISharedConfiguration? sharedState, ApplicationSettings applicationSettings, WorkingDataSet wds)
    {
        return Task.FromResult(new ForecastListSettingsCompareViewModel(parentViewModel, sharedState, applicationSettings, wds));
    }
    public ForecastListSettingsCompareViewModel(ConfigurationSettingsViewModel parentViewModel, ISharedConfiguration? sharedState, ApplicationSettings applicationSettings, WorkingDataSet wds)
    {
        _parentViewModel = parentViewModel;
        _sharedState = sharedState;
        _applicationSettings = applicationSettings;
        _wds = wds;

        // The parent's entity instance is reused, so settings changed by this tab are seen by the
        // parent and by sibling tabs.
        Entity = _parentViewModel.Entity;
    }

    public NorrorelTranslateToken TabTitle => BestmixToken.Navigation_ForecastLists;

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

    public async Task CreateContexts()
    {
        FormContext = await CreateFormContext();
    }

    private async Task<NorrorelFormContext<Configuration>> CreateFormContext()
    {
        var ctx = new NorrorelFormContext<Configuration>();
        // A null shared state counts as opened from Configuration; a non-null one must be a
        // SharedForecastListCompare, or the cast throws InvalidCastException.
        var openedFrom =
            _sharedState != null
                ? ((SharedForecastListCompare)_sharedState).OpenedFrom
                : ForecastListCompareReportOpenedFrom.Configuration;

        // The forced value is written straight onto the entity, bypassing SetForecastFor and the
        // parent's SetSettingsEnum.
        if (openedFrom == ForecastListCompareReportOpenedFrom.RecipeOverview)
            Entity.Settings.ForecastForTypeName = BestmixForecastForType.Recipes.Name;
        else if (openedFrom == ForecastListCompareReportOpenedFrom.RationOverview)
            Entity.Settings.ForecastForTypeName = BestmixForecastForType.Rations.Name;

        // For example, opened from Configuration by a user with the ShowHidden feature, the field
        // is editable; the same user coming from a ration overview gets it read-only, and so does
        // a user without ShowHidden.
        var readOnly = openedFrom == ForecastListCompareReportOpenedFrom.RecipeOverview ||
                       openedFrom == ForecastListCompareReportOpenedFrom.RationOverview ||
                       !Permissions.HasFeature(BestmixFeature.ShowHidden);

        ctx.AddFieldEnumLookup(BestmixToken.UILabel_ForecastFor,
            x => x.Settings.ForecastForTypeName,
            BestmixForecastForType.GetAll(),
            SetForecastFor,
            DisplayWidth._150)
            .WithIsReadOnly(readOnly);

        ctx.Entity = Entity;
        return await Task.FromResult(ctx);
    }

    /// <summary>
    /// Yields the current FormContext, which is null if CreateContexts has not yet completed.
    /// </summary>
    public IEnumerable<INorrorelFormContext> GetFormContexts()
    {
        yield return FormContext;
    }

    /// <summary>
    /// The parent stores the value by property name, so the nameof keeps the key in step with the
    /// settings property.
    /// </summary>
    private async Task SetForecastFor(string forecastFor)
    {
        await _parentViewModel.SetSettingsEnum(forecastFor, nameof(Entity.Settings.ForecastForTypeName));
    }

    /// <summary>
    /// This tab sets no wizard defaults.
    /// </summary>
    public Task FillFieldsForWizard()
    {
        return Task.CompletedTask;
    }
}
