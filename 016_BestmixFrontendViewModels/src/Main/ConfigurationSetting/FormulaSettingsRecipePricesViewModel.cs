/*
 * Edits the recipe price settings of the parent's Configuration: the forecast list, whether data
 * without a dimension is shown, the selected dimensions and, with the product feature, the active
 * product price calculation. The constructor takes the parent's entity. CreateContexts then builds
 * the form, the add-dimension button and the dimension grid. OnInitialized loads
 * SelectedDimensions from the ids in Selections.ObjectCollection3. Every edit writes straight into
 * the entity and sets the parent's IsDirty. After each add or remove, the dimension ids are
 * rebuilt from SelectedDimensions so that the two stay equal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers.MultiblendPricesReport;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

/// <summary>
/// One tab of the configuration settings editor, sharing its entity with
/// ConfigurationSettingsViewModel.
/// </summary>
public class FormulaSettingsRecipePricesViewModel : EditViewModelPartBase<Configuration>, IConfigurationSettingTabViewModel
{
    /// <summary>
    /// Supplies the entity and receives the IsDirty flag after every edit made here.
    /// </summary>
    private readonly ConfigurationSettingsViewModel _parentViewModel;
    /// <summary>
    /// When this is a SharedMultiblendPricesReport, the dimension and forecast list fields are
    /// disabled.
    /// </summary>
    private readonly ISharedConfiguration _sharedState;
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Its DimensionId is used only by FillFieldsForWizard to preselect one dimension.
    /// </summary>
    private readonly WorkingDataSet _wds;

    #region Factory

    /// <summary>
    /// Does no asynchronous work; it wraps the constructor result in an already completed task.
    /// </summary>
    public static Task<FormulaSettingsRecipePricesViewModel> CreateInstance(ConfigurationSettingsViewModel parentViewModel, ISharedConfiguration sharedState,
        ApplicationSettings applicationSettings, WorkingDataSet wds)
    {
        return Task.FromResult(new FormulaSettingsRecipePricesViewModel(parentViewModel, sharedState, applicationSettings, wds));
    }
    #endregion

    public FormulaSettingsRecipePricesViewModel(ConfigurationSettingsViewModel parentViewModel, ISharedConfiguration sharedState,
        ApplicationSettings applicationSettings, WorkingDataSet wds)
    {
        _parentViewModel = parentViewModel;
        _sharedState = sharedState;
        _applicationSettings = applicationSettings;
        _wds = wds;
        
        // The same Configuration object as the parent's, so changes made here are seen by the
        // parent without copying.
        Entity = _parentViewModel.Entity;
        TabTitle = BestmixToken.Navigation_Recipe;
    }
    
    /// <summary>
    /// The form is awaited because building it fetches the forecast lists through ApiClient. The
    /// button collection and grid context come back null when dimensions are not shown, and the
    /// buttons are also null when dimensions are read-only.
    /// </summary>
    public async Task CreateContexts()
    {
        FormContext = await CreateFormContext();
        DimensionGridButtons = CreateDimensionGridButtons();
        DimensionGridContext = CreateDimensionsGridContext();
    }
    
    public override Task OnInitialized()
    {
        // Resolves the stored dimension ids to list objects through the client's list object
        // cache.
        SelectedDimensions = new NorrorelObservableCollection<ListDimension>(ApiClient.ListObjectCache.Get<ListDimension>(Entity.Selections.ObjectCollection3.EntityIds));
        return Task.CompletedTask;
    }
    
    public NorrorelTranslateToken TabTitle { get; }

    private INorrorelFormContext? _formContext;
    public INorrorelFormContext? FormContext
    {
        get => _formContext;
        private set
        {
            if (Equals(_formContext, value))
                return;

            _formContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelMenuItemCollection? _dimensionGridButtons;
    public NorrorelMenuItemCollection? DimensionGridButtons
    {
        get => _dimensionGridButtons;
        set
        {
            if (Equals(_dimensionGridButtons, value))
                return;
            _dimensionGridButtons = value;
            OnPropertyChanged();
        }
    }
    
    private NorrorelGridContext<ListDimension>? _dimensionGridContext;
    public NorrorelGridContext<ListDimension>? DimensionGridContext
    {
        get => _dimensionGridContext;
        set
        {
            if (Equals(_dimensionGridContext, value))
                return;
            _dimensionGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private NorrorelObservableCollection<ListDimension> _selectedDimensions;
    public NorrorelObservableCollection<ListDimension> SelectedDimensions
    {
        get => _selectedDimensions;
        private set
        {
            if (Equals(_selectedDimensions, value))
                return;
            _selectedDimensions = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Dimensions appear only when the feature is licensed and the application setting
    /// UseDimensions is on.
    /// </summary>
    private bool ShowDimensions => Permissions.HasFeature(BestmixFeature.Dimension) && _applicationSettings.UseDimensions;
    
    /// <summary>
    /// Dimensions are shown but read-only in the multiblend prices report.
    /// </summary>
    public bool EnableDimension => ShowDimensions && _sharedState is not SharedMultiblendPricesReport;
    
    /// <summary>
    /// The forecast list is editable only while data without a dimension is shown. For example,
    /// unticking the checkbox disables the lookup, but this check ignores whether dimensions are
    /// visible.
    /// </summary>
    public bool EnableForecastList => Entity.Settings.ShowDataWithoutDimension && _sharedState is not SharedMultiblendPricesReport;

    #region FormContext
    private async Task<NorrorelFormContext<Configuration>> CreateFormContext()
    {
        var ctx = new NorrorelFormContext<Configuration>();
        // With dimensions, the checkbox comes first and the forecast lookup is indented 25 beneath
        // it. Without dimensions, the same lookup is added with no indentation and no checkbox.
        if (ShowDimensions)
        {
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_ShowDataWithoutDimension, x => x.Settings.ShowDataWithoutDimension, OnOnlyShowDimensionDataChanged)
                .WithDynamicIsEnabled(() => EnableDimension);

            ctx.AddFieldForeignKeyLookup<Configuration, ListForecastList>(null, this, BestmixToken.Field_ForecastList, x => x.Settings.ForecastList,
                    await ApiClient.GetListObjects<ListForecastList>(), additionalOnSelectItemChanged: OnForecastListChanged)
                .WithIndentation(25)
                .WithDynamicIsEnabled(() => EnableForecastList);
        }
        else
        {
            ctx.AddFieldForeignKeyLookup<Configuration, ListForecastList>(null, this, BestmixToken.Field_ForecastList, x => x.Settings.ForecastList,
                    await ApiClient.GetListObjects<ListForecastList>(), additionalOnSelectItemChanged: OnForecastListChanged)
                .WithDynamicIsEnabled(() => EnableForecastList);
        }
        
        // No change handler is passed here, unlike the other fields.
        if (Permissions.HasFeature(BestmixFeature.UseProducts))
        {
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_CalculateActiveProductPrice, x => x.Settings.CalculateActiveProductPrice);
        }

        ctx.Entity = Entity;

        return ctx;
    }
    #endregion

    #region DimensionsGrid
    
    /// <summary>
    /// Returns null when dimensions are hidden or read-only, so no add button is offered.
    /// </summary>
    private NorrorelMenuItemCollection? CreateDimensionGridButtons()
    {
        if (!ShowDimensions)
            return null;

        if (!EnableDimension)
            return null;
        
        // Chosen dimensions reach OnDimensionsSelectedToAdd through the EntitiesSelected event.
        var dimensionModels= SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListDimension>(null, null, null);
        dimensionModels.EntitiesSelected += OnDimensionsSelectedToAdd;

        var button = NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddDimensions, dimensionModels);
        return new NorrorelMenuItemCollection{ button };
    }
    
    private NorrorelGridContext<ListDimension>? CreateDimensionsGridContext()
    {
        if (!ShowDimensions)
            return null;

        var ctx = new NorrorelGridContext<ListDimension>();
        
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
        // Hidden columns start hidden, and the per-user grid setting below keeps the user's own
        // layout.
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText).WithIsVisible(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder);
        ctx.AddFieldLabel(BestmixToken.Field_Pricelist, x => x.Pricelist.Code);
        ctx.AddFieldLabel(BestmixToken.Field_ForecastList, x => x.Forecast.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedByUserName);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOn);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.CreatedByUserName).WithIsVisible(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOn).WithIsVisible(false);
        // The Remove entry, bound to the Delete key, is offered only when dimensions are editable.
        if (EnableDimension)
            ctx.ContextMenuItems = 
            [
                new NorrorelMenuButton(NorrorelTranslateToken.Remove, NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(OnDimensionsSelectedToRemove, () => true, Key.Delete), () => true)
            ];
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Configuration_Edit_DimensionGrid);
        // The lambda reads the property each time, so the grid also sees a collection that
        // replaces the current one, as OnInitialized does.
        ctx.DynamicItems = () => SelectedDimensions;
        
        return ctx;
    }

    /// <summary>
    /// Notifying EnableForecastList makes the forecast lookup re-evaluate its dynamic enabled state
    /// right after the checkbox changes.
    /// </summary>
    private Task OnOnlyShowDimensionDataChanged(bool value)
    {
        Entity.Settings.ShowDataWithoutDimension = value;
        _parentViewModel.IsDirty = true;
        NotifyOfPropertyChange(nameof(EnableForecastList));
        return Task.CompletedTask;
    }
    
    private Task OnForecastListChanged(ListForecastList forecastList)
    {
        // A cleared lookup stores 0 as the id.
        Entity.Settings.ForecastListId = forecastList?.Id ?? 0;
        _parentViewModel.IsDirty = true;
        return Task.CompletedTask;
    }
    
    private void OnDimensionsSelectedToAdd(object? sender, EntitiesSelectedEventArgs e)
    {
        // Except drops entities already in SelectedDimensions and repeats within the selection.
        // For example, with {A, B} present and {B, C, C} chosen, only C is added.
        var selectedDimensions = e.Entities.Cast<ListDimension>()
            .Except(SelectedDimensions).ToList();
        SelectedDimensions.AddRange(selectedDimensions);
        // The ids are rebuilt from the whole collection rather than appended, so the entity always
        // mirrors SelectedDimensions exactly.
        Entity.Selections.ObjectCollection3.EntityIds.Clear();
        Entity.Selections.ObjectCollection3.EntityIds.AddRange(SelectedDimensions.Select(x => x.Id));
        _parentViewModel.IsDirty = true;
    }
    
    private Task OnDimensionsSelectedToRemove()
    {
        // Nothing changes unless the user answers Yes. The selected grid items are copied with
        // ToList, so the loop does not enumerate a collection that may change as dimensions are
        // removed.
        if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedDimensions, BestmixToken.MsgBox_RemoveSelectedDimensionsTitle, 
                buttons: MsgBoxButton.YesNo) == true)
        {
            foreach (var dim in DimensionGridContext.SelectedItems.ToList())
            {
                SelectedDimensions.Remove(dim);
            }
            Entity.Selections.ObjectCollection3.EntityIds.Clear();
            Entity.Selections.ObjectCollection3.EntityIds.AddRange(SelectedDimensions.Select(x => x.Id));
            _parentViewModel.IsDirty = true;
        }
        return Task.CompletedTask;
    }
    

    #endregion
    
    #region IConfigurationSettingTabViewModel
    
    /// <summary>
    /// For a new entity where the working data set names a dimension, the configuration is narrowed
    /// to that single dimension. The multiblend report is exempt from this when it takes its lists
    /// from the project. When dimensions are hidden, every entity, new or not, is reset to show
    /// data without a dimension and has its dimension ids cleared.
    /// </summary>
    public Task FillFieldsForWizard()
    {
        if (ShowDimensions)
        {
            if (Entity.IsNew)
            {
                if (_wds.DimensionId != null)
                    if (_sharedState is not SharedMultiblendPricesReport sharedState || !sharedState.ListSourceFromProject)
                    {
                        Entity.Settings.ShowDataWithoutDimension = false;
                        Entity.Selections.ObjectCollection3.EntityIds.Clear();
                        Entity.Selections.ObjectCollection3.EntityIds.Add((int)_wds.DimensionId);
                        _parentViewModel.IsDirty = true;
                    }
            }
        }
        else
        {
            Entity.Settings.ShowDataWithoutDimension = true;
            Entity.Selections.ObjectCollection3.EntityIds.Clear();
        }
        

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the form context is yielded; the dimension grid is not included.
    /// </summary>
    public IEnumerable<INorrorelFormContext?> GetFormContexts()
    {
        yield return FormContext;
    }
    #endregion
}
