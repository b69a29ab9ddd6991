/*
 * Backs the recipe tab of the configuration settings editor, editing the `Configuration` held by
 * the parent view model: recipe sorting, composition display type, price list and forecast list
 * lookups, and a grid of selected dimensions. The constructor takes the parent's entity;
 * `OnInitialized` loads `SelectedDimensions` from the list-object cache using the ids in
 * `Selections.ObjectCollection2`; `CreateContexts` then builds the two forms, the add button and
 * the grid. Edits go through the parent's `SetSettingsEnum` and `SetSettingsForeignKey` helpers,
 * or set the parent's `IsDirty` directly. The chosen dimensions live in two places,
 * `SelectedDimensions` and the entity's id list, and every add or remove rewrites the id list from
 * the collection.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main;

namespace Bestmix.Frontend.ViewModels.Main.ConfigurationSetting;

public class FormulaSettingsMaterialConsumptionViewModel : EditViewModelPartBase<Configuration>, IConfigurationSettingTabViewModel
{
    #region fields

    /// <summary>
    /// The parent supplies the entity, the dirty flag, the `ShowRecipePrices` switch and the
    /// helpers that write enum and foreign-key settings by property name.
    /// </summary>
    private readonly ConfigurationSettingsViewModel _parentViewModel;
    private readonly ISharedConfiguration _sharedState;
    /// <summary>
    /// Only its `UseDimensions` flag is read, combined with the feature permission in
    /// `ShowDimensions`.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    /// <summary>
    /// Read in `FillFieldsForWizard` for the dimension id chosen in the wizard.
    /// </summary>
    private readonly WorkingDataSet _wds;

    #endregion fields

    #region initialization

    /// <summary>
    /// Forwards its arguments unchanged to the public constructor.
    /// </summary>
    public static FormulaSettingsMaterialConsumptionViewModel CreateInstance(ConfigurationSettingsViewModel parentViewModel,
        ISharedConfiguration sharedState,
        ApplicationSettings applicationSettings,
        WorkingDataSet wds)
    {
        return new FormulaSettingsMaterialConsumptionViewModel(parentViewModel, sharedState, applicationSettings, wds);
    }

    public FormulaSettingsMaterialConsumptionViewModel(ConfigurationSettingsViewModel parentViewModel,
        ISharedConfiguration sharedState,
        ApplicationSettings applicationSettings,
        WorkingDataSet wds)
    {
        _parentViewModel = parentViewModel;
        _sharedState = sharedState;
        _applicationSettings = applicationSettings;
        _wds = wds;

        // Set before any context is built, because every form, grid and handler below reads or
        // writes `Entity.Settings` and `Entity.Selections`.
        Entity = _parentViewModel.Entity;

        TabTitle = BestmixToken.Navigation_Recipe;
    }

    /// <summary>
    /// The two forms are awaited because the dimension form fetches its lookup lists from the API.
    /// When `ShowDimensions` is false, the buttons and grid come back null.
    /// </summary>
    public async Task CreateContexts()
    {
        FormContext = await CreateFormContext();
        DimensionFormContext = await CreateDimensionFormContext();
        DimensionGridButtons = CreateDimensionGridButtons();
        DimensionGridContext = CreateDimensionsGridContext();
    }

    public override Task OnInitialized()
    {
        // Rebuilds the collection from cached list objects matching the stored dimension ids. The
        // grid reads this collection through `DynamicItems`.
        SelectedDimensions = new NorrorelObservableCollection<ListDimension>(
            ApiClient.ListObjectCache.Get<ListDimension>(
                Entity.Selections.ObjectCollection2.EntityIds));

        return Task.CompletedTask;
    }

    #endregion initialization


    #region bound properties

    private NorrorelMenuItemCollection _dimensionGridButtons;
    public NorrorelMenuItemCollection DimensionGridButtons
    {
        get => _dimensionGridButtons;
        set
        {
            // The `Equals` guard skips the change notification when the same value is assigned
            // again; the other property setters here follow the same pattern.
            if (Equals(_dimensionGridButtons, value)) return;
            _dimensionGridButtons = value;
            OnPropertyChanged(nameof(DimensionGridButtons));
        }
    }

    private NorrorelGridContext<ListDimension> _dimensionGridContext;

    public NorrorelGridContext<ListDimension> DimensionGridContext
    {
        get => _dimensionGridContext;
        set
        {
            if (Equals(_dimensionGridContext, value)) return;
            _dimensionGridContext = value;
            OnPropertyChanged(nameof(DimensionGridContext));
        }
    }
    private NorrorelObservableCollection<ListDimension> _selectedDimensions;
    public NorrorelObservableCollection<ListDimension> SelectedDimensions
    {
        get => _selectedDimensions;
        private set
        {
            if (Equals(_selectedDimensions, value)) return;
            _selectedDimensions = value;
            OnPropertyChanged(nameof(SelectedDimensions));
        }
    }

    /// <summary>
    /// Both the dimension feature permission and the application setting must be on for any
    /// dimension field, button or grid to be created.
    /// </summary>
    private bool ShowDimensions => Permissions.HasFeature(BestmixFeature.Dimension, false) && _applicationSettings.UseDimensions;

    private INorrorelFormContext _formContext;
    public INorrorelFormContext FormContext
    {
        get => _formContext;
        private set
        {
            if (Equals(_formContext, value)) return;
            _formContext = value;
            OnPropertyChanged(nameof(FormContext));
        }
    }

    private INorrorelFormContext _dimensionFormContext;
    public INorrorelFormContext DimensionFormContext
    {
        get => _dimensionFormContext;
        private set
        {
            if (Equals(_dimensionFormContext, value)) return;
            _dimensionFormContext = value;
            OnPropertyChanged(nameof(DimensionFormContext));
        }
    }

    private NorrorelTranslateToken _tabTitle;
    public NorrorelTranslateToken TabTitle
    {
        get => _tabTitle;
        set
        {
            if (Equals(_tabTitle, value)) return;
            _tabTitle = value;
            OnPropertyChanged(nameof(TabTitle));
        }
    }

    /// <summary>
    /// Example: with dimensions enabled, choosing the `ActiveProduct` composition hides the grid,
    /// and any other composition shows it.
    /// </summary>
    public bool ShowDimensionGrid => ShowDimensions && Entity.Settings.RecipeCompositionDisplayTypeName != BestmixRecipeCompositionDisplayType.ActiveProduct.Name;

    // Forecast list and Price list lookups are enabled only if data
    // without dimension is shown
    public bool EnableForecastList => Entity.Settings.ShowDataWithoutDimension;

    /// <summary>
    /// Shares its source with `EnableForecastList`; `OnOnlyShowDimensionDataChanged` raises both
    /// notifications.
    /// </summary>
    public bool EnablePriceList => Entity.Settings.ShowDataWithoutDimension;

    #endregion bound properties


    #region private methods

    /// <summary>
    /// Builds synchronously and wraps the result in `Task.FromResult`, so `CreateContexts` can
    /// await both forms the same way.
    /// </summary>
    private Task<NorrorelFormContext<Configuration>> CreateFormContext()
    {
        var ctx = new NorrorelFormContext<Configuration>();

        var currentSortingOptions = BestmixRecipesListReportSortingMethod.GetAll();

        ctx.AddFieldLabel(BestmixToken.UiLabel_SortingOptions);
        // The selected name is stored through the parent, which is passed the name of the settings
        // property to set.
        ctx.AddFieldEnumLookup(BestmixToken.UiLabel_Level, x => x.Settings.SortingOptionsRecipesMethodName,
                currentSortingOptions, async o => { await _parentViewModel.SetSettingsEnum(o, nameof(Entity.Settings.SortingOptionsRecipesMethodName)); },
                displayWidth: DisplayWidth.Char30)
           .WithIndentation(25d);
        // Only the parent's dirty flag is raised here; the binding writes the value itself.
        ctx.AddFieldCheckBox(BestmixToken.UiLabel_Ascending, x => x.Settings.IsSortingOptionsRecipesAscending, _parentViewModel.FlagIsDirty)
           .WithIndentation(50d);


        var currentCompositionMethod = BestmixRecipeCompositionDisplayType.GetAll();

        // Routed through `SetComposition`, because choosing `ActiveProduct` also changes the
        // dimension settings.
        ctx.AddFieldEnumLookup(BestmixToken.Navigation_Composition,
            x => x.Settings.RecipeCompositionDisplayTypeName,
            currentCompositionMethod, SetComposition, displayWidth: DisplayWidth.Char30);


        ctx.Entity = Entity;

        return Task.FromResult(ctx);
    }

    private async Task<NorrorelFormContext<Configuration>> CreateDimensionFormContext()
    {
        var ctx = new NorrorelFormContext<Configuration>();
        // With dimensions, the form adds the checkbox and indents the lookups under it, with
        // dynamic visibility and enabling. Without dimensions, only the two lookups are added and
        // the forecast list has no enable condition.
        if (ShowDimensions)
        {
            // Visible only while the dimension grid is, so it is hidden for the `ActiveProduct`
            // composition.
            ctx.AddFieldCheckBox(BestmixToken.UiLabel_ShowDataWithoutDimension,
                                     x => x.Settings.ShowDataWithoutDimension,
                                     OnOnlyShowDimensionDataChanged)
                      .WithDynamicIsVisible(() => ShowDimensionGrid);
            // Shown only when the parent shows recipe prices, and editable only while data without
            // dimension is shown.
            ctx.AddFieldForeignKeyLookup(null, this,
                        BestmixToken.Field_Pricelist,
                        x => x.Settings.PriceList,
                        await ApiClient.GetListObjects<ListIngredientPricelist>(),
                        additionalOnSelectItemChanged: OnPriceListChanged)
               .WithDisplayWidth(DisplayWidth.Char60)
               .WithIndentation(25d)
               .WithDynamicIsVisible(() => _parentViewModel.ShowRecipePrices)
               .WithDynamicIsEnabled(() => EnablePriceList);
            ctx.AddFieldForeignKeyLookup(null, this,
                                BestmixToken.Field_ForecastList,
                                x => x.Settings.ForecastList,
                                await ApiClient.GetListObjects<ListForecastList>(),
                                additionalOnSelectItemChanged: OnForecastListChanged)
                        .WithDisplayWidth(DisplayWidth.Char60)
                        .WithIndentation(25d)
                        .WithDynamicIsEnabled(() => EnableForecastList);
        }
        else
        {
            // Neither lookup in this branch is tied to `ShowDataWithoutDimension`.
            ctx.AddFieldForeignKeyLookup(null, this,
                        BestmixToken.Field_Pricelist,
                        x => x.Settings.PriceList,
                        await ApiClient.GetListObjects<ListIngredientPricelist>(),
                        additionalOnSelectItemChanged: OnPriceListChanged)
               .WithDynamicIsVisible(() => _parentViewModel.ShowRecipePrices);
            ctx.AddFieldForeignKeyLookup(null, this,
                                BestmixToken.Field_ForecastList,
                                x => x.Settings.ForecastList,
                                await ApiClient.GetListObjects<ListForecastList>(),
                                additionalOnSelectItemChanged: OnForecastListChanged);
        }
        ctx.Entity = Entity;
        return ctx;
    }

    private NorrorelMenuItemCollection CreateDimensionGridButtons()
    {
        // Null means no add button; the grid builder returns null under the same condition.
        if (!ShowDimensions) { return null; }

        var dimensionSelectionFunction = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListDimension>();
        // The flyout reports the user's picks through this event, and `OnDimensionsSelectedToAdd`
        // merges them.
        dimensionSelectionFunction.EntitiesSelected += OnDimensionsSelectedToAdd;

        var addButton = NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddDimensions, dimensionSelectionFunction);

        return new NorrorelMenuItemCollection {addButton};
    }

    private NorrorelGridContext<ListDimension> CreateDimensionsGridContext()
    {
        if (!ShowDimensions) { return null; }

        var ctx = new NorrorelGridContext<ListDimension>();

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.DescriptionText);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescriptionText)
            .WithIsVisible(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Folder);

        ctx.AddFieldLabel(BestmixToken.Field_Pricelist, x => x.Pricelist.Code);
        ctx.AddFieldLabel(BestmixToken.Field_ForecastList, x => x.Forecast.Code);

        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedBy, x => x.ModifiedByUserName);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_ModifiedOn, x => x.ModifiedOn);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedBy, x => x.CreatedByUserName).WithIsVisible(false);
        ctx.AddFieldLabel(NorrorelTranslateToken.Field_CreatedOn, x => x.CreatedOn).WithIsVisible(false);

        // The remove entry can always execute; it acts on whatever rows are selected in the grid.
        ctx.ContextMenuItems = new NorrorelMenuItemCollection
        {
            new NorrorelMenuButton(NorrorelTranslateToken.Remove, NorrorelImage.Delete,
                CommandBuilder.CreateAsync(OnDimensionsSelectedToRemove, () => true), () => true)
        };

        // The grid's user setting is fetched or created under the configuration-edit
        // dimension-grid key.
        ctx.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Configuration_Edit_DimensionGrid);

        // A lambda, so the grid reads the current collection even after `OnInitialized` replaces
        // it.
        ctx.DynamicItems = () => SelectedDimensions;

        return ctx;
    }

    private Task OnOnlyShowDimensionDataChanged(bool value)
    {
        // Written directly rather than through a parent helper, so the dirty flag is set here by
        // hand.
        Entity.Settings.ShowDataWithoutDimension = value;
        _parentViewModel.IsDirty = true;

        // Notifies both enable properties so the price list and forecast list lookups re-evaluate
        // whether they are editable.
        NotifyOfPropertyChange(nameof(EnableForecastList));
        NotifyOfPropertyChange(nameof(EnablePriceList));

        return Task.CompletedTask;
    }

    private async Task OnForecastListChanged(ListForecastList forecastList)
    {
        // The parent is given the chosen list and the name of the id property to fill.
        await _parentViewModel.SetSettingsForeignKey(forecastList, nameof(Entity.Settings.ForecastListId));
    }

    private async Task OnPriceListChanged(ListIngredientPricelist ingredientPriceList)
    {
        await _parentViewModel.SetSettingsForeignKey(ingredientPriceList, nameof(Entity.Settings.PriceListId));
    }


    private void OnDimensionsSelectedToAdd(object sender, EntitiesSelectedEventArgs e)
    {
        // `Except` drops dimensions that are already selected and repeats among the picks,
        // comparing with the type's equality. Example: selected {A, B}, picked {B, C, C}: only C
        // is added.
        var entitiesToAdd = e.Entities.Cast<ListDimension>().Except(SelectedDimensions).ToList();
        SelectedDimensions.AddRange(entitiesToAdd);

        // The id list is cleared and refilled from the collection, so it matches
        // `SelectedDimensions` exactly, in order and without duplicates.
        Entity.Selections.ObjectCollection2.EntityIds.Clear();
        Entity.Selections.ObjectCollection2.EntityIds.AddRange(SelectedDimensions.Select(x => x.Id));

        _parentViewModel.IsDirty = true;
    }

    private Task OnDimensionsSelectedToRemove()
    {
        // The prompt names the dimension type in lowercase and defaults to No. Only a `true`
        // result removes anything.
        if (DialogProvider.ShowMessageBox(this,
                NorrorelTranslateToken.MsgBox_DeleteMultiConfirmation.WithParams(NorrorelDomainType.GetByName(nameof(Dimension)).TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()),
                NorrorelTranslateToken.MsgBox_DeleteEntityConfirmationTitle.WithParams(NorrorelDomainType.GetByName(nameof(Dimension)).TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization()),
                buttons: MsgBoxButton.YesNo,
                image: MsgBoxImage.Question,
                defaultButton: MsgBoxResult.No) == true)
        {
            // The selected rows are copied first, so the loop does not enumerate a collection that
            // can change as rows are removed.
            foreach (var selectedDimension in DimensionGridContext.SelectedItems.ToList())
            {
                SelectedDimensions.Remove(selectedDimension);
            }

            // Same rewrite as in the add handler, keeping the ids in step with the collection.
            Entity.Selections.ObjectCollection2.EntityIds.Clear();
            Entity.Selections.ObjectCollection2.EntityIds.AddRange(SelectedDimensions.Select(x => x.Id));

            _parentViewModel.IsDirty = true;
        }

        return Task.CompletedTask;
    }

    #endregion private methods

    #region public methods

    /// <summary>
    /// Yields only the main form; the dimension form is not included.
    /// </summary>
    public IEnumerable<INorrorelFormContext> GetFormContexts()
    {
        yield return FormContext;
    }

    /// <summary>
    /// Only the entity's id list and settings change here; `SelectedDimensions` is not touched.
    /// With dimensions on, a new entity gains the wizard's dimension id if it is missing, and the
    /// parent is marked dirty. With dimensions off, data without dimension is forced on and every
    /// dimension id is cleared, without setting the dirty flag.
    /// </summary>
    public Task FillFieldsForWizard()
    {
        if (ShowDimensions)
        {
            // Dimension coming from wizard is added to the selections
            if (Entity.IsNew)
            {
                if (_wds.DimensionId.HasValue)
                {
                    if (!Entity.Selections.ObjectCollection2.EntityIds.Contains(_wds.DimensionId.Value))
                    {
                        Entity.Selections.ObjectCollection2.EntityIds.Add(_wds.DimensionId.Value);
                        _parentViewModel.IsDirty = true;
                    }
                }
            }
        }
        else
        {
            Entity.Settings.ShowDataWithoutDimension = true;
            // Ensure dimension is empty
            Entity.Selections.ObjectCollection2.EntityIds.Clear();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// First stores the composition name through the parent. For `ActiveProduct`, it then turns on
    /// data without dimension and, if a dimension id is set, clears it through an API function.
    /// Example: `ActiveProduct` with `DimensionId` 7 results in `ShowDataWithoutDimension` true and
    /// `DimensionId` 0.
    /// </summary>
    private async Task SetComposition(string composition)
    {
        await _parentViewModel.SetSettingsEnum(composition, nameof(Entity.Settings.RecipeCompositionDisplayTypeName));

        // Set to empty dimension when the ActiveProduct view is chosen with a dimension
        if (composition == BestmixRecipeCompositionDisplayType.ActiveProduct.Name
            && !Entity.Settings.ShowDataWithoutDimension)
        {
            Entity.Settings.ShowDataWithoutDimension = true;
        }

        if (composition == BestmixRecipeCompositionDisplayType.ActiveProduct.Name
            && Entity.Settings.DimensionId != 0)
        {
            // The argument names the settings property and gives 0 as its new key.
            await ExecuteFunction(ApiFunction.SetConfigurationSettingsBlobForeignKey, Entity,
                new FunctionArgument()
                {
                    String = nameof(Entity.Settings.DimensionId), Int = 0
                });
        }

        // Notified for every composition, so the grid and the checkbox bound to
        // `ShowDimensionGrid` update their visibility.
        NotifyOfPropertyChange(nameof(ShowDimensionGrid));
    }

    #endregion public methods
}
