/*
 * Runs the processing page of a batch wizard that edits analysis overlay values per site for a set
 * of ingredients and nutrients, and saves them on finish. When the page is activated and the
 * shared state reports pending changes, it reloads the chosen sites, nutrients and ingredients
 * from the shared configuration, fetches two row sets through the shared helper and rebuilds three
 * processing grids. A "view per" lookup picks Site, Nutrient or Ingredient; that choice swaps both
 * the navigation grid and the processing grid, and the item picked in the navigation grid becomes
 * a fixed filter on the processing grid. Cell edits and the reset command go through the helper,
 * and the returned values are copied back into the rows already held, so both row sets stay in
 * step. Every edit or reset sets ValuesChanged on the shared state.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Enums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IHasEquationPreview;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

public class IngredientSiteOverlayAnalysisProcessingViewModel : WizardPageViewModelBase, IWizardFinisher, ICanSave
{
    /// <summary>
    /// Built from the client context in the constructor; its UseStatuses flag decides whether the
    /// per-site and per-nutrient grids get a hidden Status column.
    /// </summary>
    private readonly ApplicationSettings _applicationSettings;
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Processing;
    
    /// <summary>
    /// State shared with the other wizard pages: the configuration holding the selections, the
    /// pending-changes and values-changed flags, and the helper that loads, edits, resets and saves
    /// overlay values.
    /// </summary>
    private SharedBatchProcessingIngredientSiteAnalysis SharedState { get; }
    private BatchProcessingIngredientSiteOverlayAnalysisHelper BatchProcessingIngredientOverlayAnalysisHelper => SharedState.BatchProcessingIngredientOverlayAnalysisHelper;
    /// <summary>
    /// Unit system of the working data set; the per-site grid asks it for each nutrient's weight
    /// base unit to build that nutrient's band title.
    /// </summary>
    private ListUnitSystem WdsUnitSystem { get; }

    private IControlUserSetting processingUserSetting;
    public IControlUserSetting ProcessingUserSetting
    {
        get => processingUserSetting;
        set
        {
            if (Equals(processingUserSetting, value)) return;
            processingUserSetting = value;
            OnPropertyChanged();
        }
    }

    private INorrorelFormContext optionViewContext;
    public INorrorelFormContext OptionViewContext
    {
        get => optionViewContext;
        set
        {
            if (Equals(optionViewContext, value)) return;
            optionViewContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext navigationGridContext;
    public INorrorelGridContext NavigationGridContext
    {
        get => navigationGridContext;
        set
        {
            if (Equals(navigationGridContext, value)) return;
            navigationGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private INorrorelGridContext processingGridContext;
    public INorrorelGridContext ProcessingGridContext
    {
        get => processingGridContext;
        set
        {
            if (Equals(processingGridContext, value)) return;
            processingGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The three choices of the view-per lookup, in order Site, Nutrient, Ingredient; the first one
    /// becomes the starting view.
    /// </summary>
    private List<NorrorelDomainType> optionViewDomainTypes;
    public List<NorrorelDomainType> OptionViewDomainTypes
    {
        get => optionViewDomainTypes;
        set
        {
            if (Equals(optionViewDomainTypes, value)) return;
            optionViewDomainTypes = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Selected view; the switches in this class match it against "Site", "Nutrient" and
    /// "Ingredient", and any other value leaves the navigation and processing grids null.
    /// </summary>
    private string viewOptionName;
    public string ViewOptionName
    {
        get => viewOptionName;
        set
        {
            if (string.Equals(viewOptionName, value, StringComparison.Ordinal)) return;
            viewOptionName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Read only when a processing grid is built, so changing it later does not add or remove value
    /// columns until that grid is rebuilt.
    /// </summary>
    private bool visibleColumnOnProduct;
    public bool VisibleColumnOnProduct
    {
        get => visibleColumnOnProduct;
        set
        {
            if (visibleColumnOnProduct == value) return;
            visibleColumnOnProduct = value;
            OnPropertyChanged();
        }
    }
    
    private bool visibleColumnOnDm;
    public bool VisibleColumnOnDm
    {
        get => visibleColumnOnDm;
        set
        {
            if (visibleColumnOnDm == value) return;
            visibleColumnOnDm = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Bound to ResetOverlays in the constructor.
    /// </summary>
    private ICommand resetOverlaysCommand;
    public ICommand ResetOverlaysCommand
    {
        get => resetOverlaysCommand;
        set
        {
            if (Equals(resetOverlaysCommand, value)) return;
            resetOverlaysCommand = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Navigation grids for the three views; they are created once in OnInitialized and only
    /// swapped in and out of NavigationGridContext.
    /// </summary>
    private NorrorelGridContext<ListSite> SiteNavigationGridContext
    {
        get => siteNavigationGridContext;
        set
        {
            if (Equals(siteNavigationGridContext, value)) return;
            siteNavigationGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<ListNutrient> NutrientNavigationGridContext
    {
        get => nutrientNavigationGridContext;
        set
        {
            if (Equals(nutrientNavigationGridContext, value)) return;
            nutrientNavigationGridContext = value;
            OnPropertyChanged();
        }
    }

    private NorrorelGridContext<ListIngredient> IngredientNavigationGridContext
    {
        get => ingredientNavigationGridContext;
        set
        {
            if (Equals(ingredientNavigationGridContext, value)) return;
            ingredientNavigationGridContext = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Entities chosen earlier in the wizard and read from the configuration on activation; they
    /// fill the navigation grids and set the bands of the processing grids.
    /// </summary>
    public List<ListSite> SelectedSites
    {
        get => selectedSites;
        set
        {
            if (Equals(selectedSites, value)) return;
            selectedSites = value;
            OnPropertyChanged();
        }
    }

    public List<ListNutrient> SelectedNutrients
    {
        get => selectedNutrients;
        set
        {
            if (Equals(selectedNutrients, value)) return;
            selectedNutrients = value;
            OnPropertyChanged();
        }
    }

    public List<ListIngredient> SelectedIngredients
    {
        get => selectedIngredients;
        set
        {
            if (Equals(selectedIngredients, value)) return;
            selectedIngredients = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Fixed filters of the three processing grids, each limited to the one id picked in its
    /// navigation grid; an empty filter is used when nothing is picked.
    /// </summary>
    public NorrorelFilter<SiteAnalysisOverlayByNutrientRow> SiteFilter
    {
        get => siteFilter;
        set
        {
            if (Equals(siteFilter, value)) return;
            siteFilter = value;
            OnPropertyChanged();
        }
    }
    
    public NorrorelFilter<SiteAnalysisOverlayRow> NutrientFilter
    {
        get => nutrientFilter;
        set
        {
            if (Equals(nutrientFilter, value)) return;
            nutrientFilter = value;
            OnPropertyChanged();
        }
    }
    
    public NorrorelFilter<SiteAnalysisOverlayRow> IngredientFilter
    {
        get => ingredientFilter;
        set
        {
            if (Equals(ingredientFilter, value)) return;
            ingredientFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Processing grids for the three views; they are rebuilt on activation when pending changes
    /// exist, and only the one for the current view is exposed through ProcessingGridContext.
    /// </summary>
    private NorrorelGridContext<SiteAnalysisOverlayByNutrientRow> ViewPerSiteGridContext
    {
        get => viewPerSiteGridContext;
        set
        {
            if (Equals(viewPerSiteGridContext, value)) return;
            viewPerSiteGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private NorrorelGridContext<AnalysisOverlayRow> ViewPerNutrientGridContext
    {
        get => viewPerNutrientGridContext;
        set
        {
            if (Equals(viewPerNutrientGridContext, value)) return;
            viewPerNutrientGridContext = value;
            OnPropertyChanged();
        }
    }
    
    private NorrorelGridContext<AnalysisOverlayRow> ViewPerIngredientGridContext
    {
        get => viewPerIngredientGridContext;
        set
        {
            if (Equals(viewPerIngredientGridContext, value)) return;
            viewPerIngredientGridContext = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Rows read by the per-nutrient and per-ingredient grids, and updated by edits and resets
    /// through their DomainKey.
    /// </summary>
    public List<AnalysisOverlayRow> ValuesBySiteRows
    {
        get => valuesBySiteRows;
        set
        {
            if (Equals(valuesBySiteRows, value)) return;
            valuesBySiteRows = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Rows read by the per-site grid, one per row returned by the helper, each holding overlay
    /// values keyed by nutrient id.
    /// </summary>
    public List<SiteAnalysisOverlayByNutrientRow> ValuesByNutrientRows
    {
        get => valuesByNutrientRows;
        set
        {
            if (Equals(valuesByNutrientRows, value)) return;
            valuesByNutrientRows = value;
            OnPropertyChanged();
        }
    }


    /// <summary>
    /// Sets up only what does not need the page to be initialized: settings, the view-per choices,
    /// the column flags, the unit system and the reset command.
    /// </summary>
    public IngredientSiteOverlayAnalysisProcessingViewModel(SharedBatchProcessingIngredientSiteAnalysis sharedState)
    {
        _applicationSettings = new ApplicationSettings(this.ClientContext);
        SharedState = sharedState;
        UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Nutrient.Name, BestmixOverlayType.Site.Name);
        
        OptionViewDomainTypes = new List<NorrorelDomainType>
        {
            BestmixDomainType.Site,
            BestmixDomainType.Nutrient,
            BestmixDomainType.Ingredient
        };

        // When the user has no stored setting, values are shown both on product and on dry matter;
        // the two flags below are derived from that one stored name.
        var showAnalysisValueOn = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsIngredient_ShowAnalysisValuesName.Name) ?? BestmixShowAnalysisValues.OnProductAndDm.Name;
        VisibleColumnOnProduct = BestmixShowAnalysisValues.ShowAnalysisValueOnProduct(showAnalysisValueOn);
        VisibleColumnOnDm = BestmixShowAnalysisValues.ShowAnalysisValueOnDm(showAnalysisValueOn);

        // The working data set is used here only to take its unit system.
        var wds = new WorkingDataSet(this.ClientContext);
        WdsUnitSystem = wds.UnitSystem;
        ResetOverlaysCommand = CommandBuilder.Create(ResetOverlays);
    }

    /// <summary>
    /// Grids that depend only on the view choice are made here; the processing grids wait for
    /// OnActivated because their columns depend on the selections.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // Must run first: it sets ViewOptionName, which SetNavigationGridContext switches on.
        CreateOptionViewContext();
        CreateSiteNavigationGridContext();
        CreateNutrientNavigationGridContext();
        CreateIngredientNavigationGridContext();
        // Needs the three navigation contexts above to exist, otherwise a null context would be
        // published.
        SetNavigationGridContext();
    }

    /// <summary>
    /// Reloads only when earlier pages marked the shared state as changed; otherwise the grids and
    /// any edits made on this page are kept as they are.
    /// </summary>
    public override async Task OnActivated()
    {
        await base.OnActivated();
        if (SharedState.HasPendingChanges)
        {
            // Sites, nutrients and ingredients come from configuration slots Index3, Index2 and
            // Main.
            SelectedSites = this.SharedState.Configuration.GetEntities<ListSite>(ConfigurationObjectIndex.Index3);
            SelectedNutrients = this.SharedState.Configuration.GetEntities<ListNutrient>(ConfigurationObjectIndex.Index2);
            SelectedIngredients = this.SharedState.Configuration.GetEntities<ListIngredient>(ConfigurationObjectIndex.Main);
            // Runs after the selections are loaded, because it picks the first entry of the list
            // for the current view and filters on its id.
            PreSelectFirstNavigationItem();
            await GetBatchProcessingRows();
            // Cleared after the rows are loaded so a return to this page without new changes skips
            // the reload; ValuesChanged is set because the rows were just replaced.
            SharedState.HasPendingChanges = false;
            SharedState.ValuesChanged = true;
            // Rebuilt after the selections change because each grid makes one band per selected
            // nutrient or site; they read rows and filters through delegates, so building them
            // after the fetch is enough.
            CreateViewPerSiteGridContext();
            CreateViewPerNutrientGridContext();
            CreateViewPerIngredientGridContext();
            SetProcessingGridContext();
        }
    }

    /// <summary>
    /// When the wizard also has an equation preview page, this page counts as valid only once
    /// pending changes have been loaded by OnActivated; otherwise the base rule applies.
    /// </summary>
    public override async Task<bool> EvaluatePage()
    {
        if (Wizard.HasPage<IngredientEquationPreviewViewModel>())
            return !SharedState.HasPendingChanges;
        
        return await base.EvaluatePage();
    }
    
    /// <summary>
    /// The helper returns both row sets for the current configuration.
    /// </summary>
    private async Task GetBatchProcessingRows()
    {
        var (batchProcessingByNutrientRows, batchProcessingBySiteRows) = await BatchProcessingIngredientOverlayAnalysisHelper.GetIngredientOverlayAnalysisRows(SharedState.Configuration);
        // The existing list instances are cleared and refilled rather than replaced, so the grid
        // delegates read the same lists and no PropertyChanged is raised for these two properties.
        this.ValuesByNutrientRows.Clear();
        this.ValuesBySiteRows.Clear();
        this.ValuesByNutrientRows.AddRange(batchProcessingByNutrientRows);
        this.ValuesBySiteRows.AddRange(batchProcessingBySiteRows);
    }

    /// <summary>
    /// Asks for confirmation, lets the helper reset the overlays, then copies the reset values into
    /// the rows already held instead of reloading them.
    /// </summary>
    private void ResetOverlays()
    {
        try
        {
            // A null or false result (No or a closed dialog) ends the method without any change.
            var result = this.DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ResetOverlaysOfAllNutrients, BestmixToken.UILabel_ResetOverlays, MsgBoxButton.YesNo, MsgBoxImage.Question);
            if (!result.GetValueOrDefault())
                return;
            
            // Both the wait cursor and the busy indicator are disposed when the method returns.
            using var _ = WaitCursor.CreateWaitCursor();
            using var __ = new BusyIndicator(this);
            
            // The helper returns reset rows in both shapes; the second one matches
            // ValuesBySiteRows and the first matches ValuesByNutrientRows.
            var (resetValuesBySiteByNutrientRows, resetValuesByNutrientBySiteRows) = BatchProcessingIngredientOverlayAnalysisHelper.BatchResetOverlays();
            SharedState.ValuesChanged = true;

            // ToDictionary needs each DomainKey to be unique in its list; a duplicate throws
            // ArgumentException, which the NorrorelException handler below does not catch.
            var rowsLookup = this.ValuesBySiteRows.ToDictionary(r => r.DomainKey);
            var rowsByNutrientLookup = this.ValuesByNutrientRows.ToDictionary(r => r.DomainKey);

            // For each reset row, only overlay entries that already exist in the held row are
            // updated; the five copied fields are the two values, the persisted flag and the two
            // overlay modes.
            foreach (var resetValuesRow in resetValuesByNutrientBySiteRows)
            {
                var currentRow = rowsLookup.GetValueForKey(resetValuesRow.DomainKey);
                foreach (var (overlayEntityId, newValues) in resetValuesRow.OverlaysByOverlayEntityId)
                {
                    var currentValue = currentRow.OverlaysByOverlayEntityId.GetValueForKey(overlayEntityId);
                    if (currentValue == null)
                        continue;
                    currentValue.CurrentValueOnProduct = newValues.CurrentValueOnProduct;
                    currentValue.CurrentValueOnDryMatter = newValues.CurrentValueOnDryMatter;
                    currentValue.HasPersistedValue = newValues.HasPersistedValue;
                    currentValue.OverlayModeOnProduct = newValues.OverlayModeOnProduct;
                    currentValue.OverlayModeOnDryMatter = newValues.OverlayModeOnDryMatter;
                }
            }
            
            // Same copy for the per-site rows; reset rows whose DomainKey is not held are skipped.
            foreach (var resetValuesRow in resetValuesBySiteByNutrientRows)
            {
                var currentRow = rowsByNutrientLookup.GetValueForKey(resetValuesRow.DomainKey);
                if (currentRow == null)
                    continue;

                foreach (var (nutrientId, newValues) in resetValuesRow.OverlaysByNutrientId)
                {
                    var currentValue = currentRow.OverlaysByNutrientId.GetValueForKey(nutrientId);
                    if (currentValue == null)
                        continue;
                    currentValue.CurrentValueOnProduct = newValues.CurrentValueOnProduct;
                    currentValue.CurrentValueOnDryMatter = newValues.CurrentValueOnDryMatter;
                    currentValue.HasPersistedValue = newValues.HasPersistedValue;
                    currentValue.OverlayModeOnProduct = newValues.OverlayModeOnProduct;
                    currentValue.OverlayModeOnDryMatter = newValues.OverlayModeOnDryMatter;
                }
            }
            
            // Only rows of the grid on screen are told that their overlay dictionary changed, so
            // that grid redraws values and colours; the other grid reads the updated objects when
            // it is shown.
            switch (ViewOptionName)
            {
                case nameof(BestmixDomainType.Site):
                    this.ValuesByNutrientRows.ForEach(r => r.NotifyOfPropertyChange(nameof(SiteAnalysisOverlayByNutrientRow.OverlaysByNutrientId)));
                    break;
                
                case nameof(BestmixDomainType.Nutrient):
                case nameof(BestmixDomainType.Ingredient):
                    this.ValuesBySiteRows.ForEach(r => r.NotifyOfPropertyChange(nameof(SiteAnalysisOverlayRow.OverlaysBySiteId)));
                    break;
            }

        }
        catch (NorrorelException e)
        {
            // Only NorrorelException is handled here; any other exception leaves the method.
            ExceptionHandler.Handle(e);
        }
    }
    
    /// <summary>
    /// Starts on the first view-per choice, Site, and builds a form with one lookup that calls
    /// ViewChanged when the user picks another view; empty input is not allowed.
    /// </summary>
    private void CreateOptionViewContext()
    {
        this.ViewOptionName = this.OptionViewDomainTypes.First().Name;
        var formContext = new NorrorelFormContext2<IngredientSiteOverlayAnalysisProcessingViewModel>(this);
        formContext.AddFieldEnumLookup(BestmixToken.UILabel_ViewPer, x => x.ViewOptionName, OptionViewDomainTypes, ViewChanged, displayWidth: DisplayWidth.Width300, allowNullInput: false);
        formContext.LabelWidth = 100;
        this.OptionViewContext = formContext;
    }

    /// <summary>
    /// Order matters: the new name must be set before both grids are swapped, and the first
    /// navigation item is picked last, once the matching navigation grid is in place.
    /// </summary>
    private Task ViewChanged(string viewOptionName)
    {
        this.ViewOptionName = viewOptionName;
        this.SetNavigationGridContext();
        this.SetProcessingGridContext();
        this.PreSelectFirstNavigationItem();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Selects the first entity of the current view and sets that view's filter to it. Example:
    /// SelectedSites holding ids 7 and 9 gives SiteFilter on SiteId in [7]; an empty list gives an
    /// empty filter and no selection.
    /// </summary>
    private void PreSelectFirstNavigationItem()
    {
        switch (ViewOptionName)
        {
            case nameof(BestmixDomainType.Site):
                var firstSite = SelectedSites.FirstOrDefault();
                SiteNavigationGridContext.CurrentItem = SiteNavigationGridContext.SelectedItem = firstSite;
                // The filter is set here and not left to SelectedItemChanged, so the processing
                // grid is filtered however the grid reacts to setting SelectedItem in code.
                SiteFilter = firstSite == null
                    ? new NorrorelFilter<SiteAnalysisOverlayByNutrientRow>()
                    : new NorrorelFilter<SiteAnalysisOverlayByNutrientRow>(x => x.SiteId, [firstSite.Id]);
                break;
            
            case nameof(BestmixDomainType.Nutrient):
                var firstNutrient = SelectedNutrients.FirstOrDefault();
                NutrientNavigationGridContext.CurrentItem = NutrientNavigationGridContext.SelectedItem = firstNutrient;
                NutrientFilter = firstNutrient == null 
                    ? new NorrorelFilter<SiteAnalysisOverlayRow>() 
                    : new NorrorelFilter<SiteAnalysisOverlayRow>(x => x.NutrientId, [firstNutrient.Id]);
                break;
            
            case nameof(BestmixDomainType.Ingredient):
                var firstIgredient = SelectedIngredients.FirstOrDefault();
                IngredientNavigationGridContext.CurrentItem = IngredientNavigationGridContext.SelectedItem = firstIgredient;
                IngredientFilter = firstIgredient == null 
                    ? new NorrorelFilter<SiteAnalysisOverlayRow>() 
                    : new NorrorelFilter<SiteAnalysisOverlayRow>(x => x.IngredientId, [firstIgredient.Id]);
                break;
        }
    }

    /// <summary>
    /// Setting null first means a PropertyChanged is raised even when the same context is set
    /// again, since the setter ignores equal values.
    /// </summary>
    private void SetNavigationGridContext()
    {
        NavigationGridContext = null;
        switch (ViewOptionName)
        {
            case nameof(BestmixDomainType.Site):
                NavigationGridContext = this.SiteNavigationGridContext;
                break;
            
            case nameof(BestmixDomainType.Nutrient):
                NavigationGridContext = this.NutrientNavigationGridContext;
                break;    
            
            case nameof(BestmixDomainType.Ingredient):
                NavigationGridContext = this.IngredientNavigationGridContext;
                break;       
        }
    }

    /// <summary>
    /// The items delegate reads SelectedSites each time, so the list loaded in OnActivated is shown
    /// without rebuilding this grid.
    /// </summary>
    private void CreateSiteNavigationGridContext()
    {
        this.SiteNavigationGridContext = CommonGridContexts.CreateEntityNavigationGridContext(() => this.SelectedSites);
        // Picking a site replaces SiteFilter with a filter on that one site id; the per-site grid
        // reads it through DynamicFixedFilter.
        this.SiteNavigationGridContext.SelectedItemChanged = site =>
        {
            this.SiteFilter = new NorrorelFilter<SiteAnalysisOverlayByNutrientRow>(x => x.SiteId, [site.Id]);
            return Task.CompletedTask;
        };
    }
    
    private void CreateNutrientNavigationGridContext()
    {
        // Same pattern for nutrients, built with the unit-aware navigation grid; picking one
        // replaces NutrientFilter.
        this.NutrientNavigationGridContext = CommonGridContexts.CreateEntityWithUnitNavigationGridContext(() => this.SelectedNutrients);
        this.NutrientNavigationGridContext.SelectedItemChanged = nutrient =>
        {
            this.NutrientFilter = new NorrorelFilter<SiteAnalysisOverlayRow>(x => x.NutrientId, [nutrient.Id]);
            return Task.CompletedTask;
        };
    }

    private void CreateIngredientNavigationGridContext()
    {
        // Same pattern for ingredients; picking one replaces IngredientFilter.
        this.IngredientNavigationGridContext = CommonGridContexts.CreateEntityNavigationGridContext(() => this.SelectedIngredients);
        this.IngredientNavigationGridContext.SelectedItemChanged = ingredient =>
        {
            this.IngredientFilter = new NorrorelFilter<SiteAnalysisOverlayRow>(x => x.IngredientId, [ingredient.Id]);
            return Task.CompletedTask;
        };
    }
    
    /// <summary>
    /// Null first for the same reason as in SetNavigationGridContext; before OnActivated has built
    /// the grids, the selected one is still null.
    /// </summary>
    private void SetProcessingGridContext()
    {
        this.ProcessingGridContext = null;
        switch (ViewOptionName)
        {
            case nameof(BestmixDomainType.Site):
                this.ProcessingGridContext = ViewPerSiteGridContext;
                break;
            
            case nameof(BestmixDomainType.Nutrient):
                this.ProcessingGridContext = ViewPerNutrientGridContext;
                break;    
            
            case nameof(BestmixDomainType.Ingredient):
                this.ProcessingGridContext = ViewPerIngredientGridContext;
                break;       
        }
    }

    /// <summary>
    /// Builds the grid with one row per ingredient: fixed ingredient label columns, then one band
    /// per selected nutrient holding its on-product and on-dry-matter value columns.
    /// </summary>
    private void CreateViewPerSiteGridContext()
    {
        var gridContext = new NorrorelGridContext<SiteAnalysisOverlayByNutrientRow>();
        gridContext.GridBands = [];
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        // Status column only when the application uses statuses, and then hidden by default.
        if (_applicationSettings.UseStatuses)
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsVisible(false);
        // The label columns share one fixed band with an empty title that cannot be moved, so they
        // stay left of the nutrient bands.
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(false).WithIsFixed(true);
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);

        // The bands follow the order of SelectedNutrients, and each band holds zero, one or two
        // columns depending on the two visibility flags.
        foreach (var nutrient in SelectedNutrients)
        {
            // Each lambda below captures this nutrientId, so every column reads and writes the
            // overlay of its own nutrient.
            var nutrientId = nutrient.Id;
            // Band title joins the nutrient code, its description and the weight base unit from
            // the working data set's unit system, separated by " - ".
            var nutrientText = $"{nutrient.Code} - {nutrient.DescriptionOrNoDescription} - {WdsUnitSystem.GetFormatter(nutrient.Id).WeightBaseUnit.DescriptionOrNoDescription}";
            var bandNutrient = new NorrorelGridBand(NorrorelTranslateToken.FromText(nutrientText)).WithAllowMoving(false).WithIsDynamic(true);
            gridContext.GridBands.Add(bandNutrient);
            if (VisibleColumnOnProduct)
            {
                // Value, read-only flag and decimals all come from the row's overlay for this
                // nutrient; edits go to ValueEditedFromViewPerSite with the on-product base, and
                // the cell colour reflects that overlay's on-product mode. An automation id looks
                // like OverlaysByNutrientId.CODE.CurrentValueOnProduct.
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct,
                        x => x.OverlaysByNutrientId[nutrientId].CurrentValueOnProduct,
                        x => x.OverlaysByNutrientId[nutrientId].IsReadonly,
                        x => x.OverlaysByNutrientId[nutrientId].NumberOfDecimals,
                        x => ValueEditedFromViewPerSite(x, BestmixAnalysisBase.OnProduct.Name, nutrientId))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithBand(bandNutrient) 
                    .WithDecorator<SiteAnalysisOverlayByNutrientRow>(x => ValueDecorator(x.CurrentRow.OverlaysByNutrientId[nutrientId], BestmixAnalysisBase.OnProduct.Name))
                    .WithAutomationId($"{nameof(SiteAnalysisOverlayByNutrientRow.OverlaysByNutrientId)}.{nutrient.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnProduct)}");
            }
            if (VisibleColumnOnDm)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter,
                        x => x.OverlaysByNutrientId[nutrientId].CurrentValueOnDryMatter,
                        x => x.OverlaysByNutrientId[nutrientId].IsReadonly,
                        x => x.OverlaysByNutrientId[nutrientId].NumberOfDecimals,
                        x => ValueEditedFromViewPerSite(x, BestmixAnalysisBase.OnDryMatter.Name, nutrientId))
                    .WithIsSortable(false)
                    .WithAllowMoving(false)
                    .WithBand(bandNutrient) 
                    .WithDecorator<SiteAnalysisOverlayByNutrientRow>(x => ValueDecorator(x.CurrentRow.OverlaysByNutrientId[nutrientId], BestmixAnalysisBase.OnDryMatter.Name))
                    .WithAutomationId($"{nameof(SiteAnalysisOverlayByNutrientRow.OverlaysByNutrientId)}.{nutrient.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnDryMatter)}");
            }
        }

        // Rows come from ValuesByNutrientRows and are limited to the current site through
        // SiteFilter; both are read through delegates at display time.
        gridContext.ShowAutoFilterRow = true;
        gridContext.DynamicItems = () => this.ValuesByNutrientRows;
        gridContext.DynamicFixedFilter = () => SiteFilter;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlay_BatchProcessing_AnalysisPerOverlay_Grid);
        this.ViewPerSiteGridContext = gridContext;
    }

    /// <summary>
    /// Handles edits in the per-site grid, where a column fixes the nutrient and each row is one
    /// ingredient at one site, then merges the helper's results into both row sets.
    /// </summary>
    private Task ValueEditedFromViewPerSite(List<RowCellValue> listRowCell, string analysisBaseName, int nutrientId)
    {
        // Ingredient ids of the edited rows, used below to restrict both lookups to rows that can
        // have changed.
        var ingredientIds = listRowCell.Select(x => ((SiteAnalysisOverlayByNutrientRow)x.CurrentRow).IngredientId).ToList();
        // One arg per edited cell, each holding one value for this column's nutrient; cells are
        // not grouped by ingredient here, unlike in ValueEdited.
        var ingredientIdValueArgs = listRowCell.Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
        {
            IngredientId = ((SiteAnalysisOverlayByNutrientRow)x.CurrentRow).IngredientId, 
            ValueArgs =
            [
                new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg
                {
                    NutrientId = nutrientId,
                    EditValue = (double?)x.CellValue
                }
            ]
        }).ToList();
        
        // The site id is taken from the first edited cell's row, so listRowCell must hold at least
        // one cell; First throws on an empty list.
        var (valuesBySiteByNutrientRows, valuesByNutrientBySiteRows) = BatchProcessingIngredientOverlayAnalysisHelper.SetBatchNutrientValueForIngredientSiteOverlay(
            new SetIngredientAnalysisValuesBatchProcessingArg(
                ((SiteAnalysisOverlayByNutrientRow)listRowCell.First().CurrentRow).SiteId, 
                analysisBaseName, 
                ingredientIdValueArgs)
        );

        // Lookups hold only rows of the edited ingredients; ToDictionary throws if a DomainKey
        // occurs twice among them.
        var rowsLookup = this.ValuesBySiteRows.Where(r => ingredientIds.Contains(r.IngredientId)).ToDictionary(r => r.DomainKey);
        var rowsByNutrientLookup = this.ValuesByNutrientRows.Where(r => ingredientIds.Contains(r.IngredientId)).ToDictionary(r => r.DomainKey);

        // For each returned row, the five overlay fields are copied into the held value objects
        // first, then OverwriteFrom updates the held row itself.
        foreach (var valuesRow in valuesByNutrientBySiteRows)
        {
            var currentRow = rowsLookup.GetValueForKey(valuesRow.DomainKey);
            foreach (var (overlayEntityId, newValues) in valuesRow.OverlaysByOverlayEntityId)
            {
                var currentNutrientValue = currentRow.OverlaysByOverlayEntityId.GetValueForKey(overlayEntityId);
                currentNutrientValue.CurrentValueOnProduct = newValues.CurrentValueOnProduct;
                currentNutrientValue.CurrentValueOnDryMatter = newValues.CurrentValueOnDryMatter;
                currentNutrientValue.HasPersistedValue = newValues.HasPersistedValue;
                currentNutrientValue.OverlayModeOnProduct = newValues.OverlayModeOnProduct;
                currentNutrientValue.OverlayModeOnDryMatter = newValues.OverlayModeOnDryMatter;
            }
            // Runs after the per-entry copy, on the same held row object.
            currentRow.OverwriteFrom(valuesRow);
        }
            
        // Same merge for the per-site rows, matched by DomainKey and then by nutrient id.
        foreach (var valuesRow in valuesBySiteByNutrientRows)
        {
            var currentRow = rowsByNutrientLookup.GetValueForKey(valuesRow.DomainKey);
            foreach (var (nutrientId2, newValues) in valuesRow.OverlaysByNutrientId)
            {
                var currentNutrientValue = currentRow.OverlaysByNutrientId.GetValueForKey(nutrientId2);
                currentNutrientValue.CurrentValueOnProduct = newValues.CurrentValueOnProduct;
                currentNutrientValue.CurrentValueOnDryMatter = newValues.CurrentValueOnDryMatter;
                currentNutrientValue.HasPersistedValue = newValues.HasPersistedValue;
                currentNutrientValue.OverlayModeOnProduct = newValues.OverlayModeOnProduct;
                currentNutrientValue.OverlayModeOnDryMatter = newValues.OverlayModeOnDryMatter;
            }
            currentRow.OverwriteFrom(valuesRow);
        }
            
        // Tells the shared state that overlay values differ from what was loaded.
        SharedState.ValuesChanged = true;
        return Task.CompletedTask;
    }

    
    /// <summary>
    /// Handles edits in the per-nutrient and per-ingredient grids, where a column fixes the site
    /// and each row is one ingredient and nutrient pair.
    /// </summary>
    private Task ValueEdited(List<RowCellValue> listRowCell, string analysisBaseName, int siteId)
    {
        var ingredientIds = listRowCell.Select(x => ((AnalysisOverlayRow)(SiteAnalysisOverlayRow)x.CurrentRow).IngredientId).ToList();
        // Cells are grouped by ingredient, each with one value per edited nutrient. Example: cells
        // for ingredient 3 with nutrients 10 and 11 and ingredient 5 with nutrient 10 give two
        // args, 3 with [10, 11] and 5 with [10].
        var ingredientIdValueArgs = listRowCell
            .GroupBy(x => ((AnalysisOverlayRow)(SiteAnalysisOverlayRow)x.CurrentRow).IngredientId)
            .Select(group => new SetIngredientAnalysisValuesBatchProcessingArg.IngredientIdValueArg
            {
                IngredientId = ((AnalysisOverlayRow)(SiteAnalysisOverlayRow)group.First().CurrentRow).IngredientId, 
                ValueArgs = group.Select(x => new SetIngredientAnalysisValuesBatchProcessingArg.ValueArg
                    {
                        NutrientId = ((AnalysisOverlayRow)(SiteAnalysisOverlayRow)x.CurrentRow).NutrientId,
                        EditValue = (double?)x.CellValue
                    }).ToList()
            }).ToList();
        
        // The site comes from the edited column, so one call covers all edited cells of that site
        // band.
        var (valuesBySiteByNutrientRows, valuesByNutrientBySiteRows) = BatchProcessingIngredientOverlayAnalysisHelper.SetBatchNutrientValueForIngredientSiteOverlay(
            new SetIngredientAnalysisValuesBatchProcessingArg(
                siteId, 
                analysisBaseName, 
                ingredientIdValueArgs)
        );

        var rowsLookup = this.ValuesBySiteRows.Where(r => ingredientIds.Contains(r.IngredientId)).ToDictionary(r => r.DomainKey);
        var rowsByNutrientLookup = this.ValuesByNutrientRows.Where(r => ingredientIds.Contains(r.IngredientId)).ToDictionary(r => r.DomainKey);

        // Here the returned rows are merged with OverwriteFrom only, without copying overlay
        // entries one by one.
        foreach (var valuesRow in valuesByNutrientBySiteRows)
            rowsLookup.GetValueForKey(valuesRow.DomainKey).OverwriteFrom(valuesRow);
            
        foreach (var valuesRow in valuesBySiteByNutrientRows)
            rowsByNutrientLookup.GetValueForKey(valuesRow.DomainKey).OverwriteFrom(valuesRow);
            
        
        SharedState.ValuesChanged = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Colours a value cell by its overlay mode for the given base: yellow when the Overlay flag is
    /// set, dark orange when only Inherited is set, and no background otherwise. The Overlay flag
    /// is checked first, so it wins when both are set.
    /// </summary>
    private NorrorelGridCellDecoration ValueDecorator(AnalysisOverlayValue overlayValue, string analysisBaseName)
    {
        var decoration = new NorrorelGridCellDecoration();
        // Any base name other than the on-product name selects the dry-matter mode.
        var overlayMode = analysisBaseName == BestmixAnalysisBase.OnProduct.Name ? overlayValue.OverlayModeOnProduct : overlayValue.OverlayModeOnDryMatter;
        if (overlayMode.HasFlag(AnalysisOverlayMode.Overlay))
            decoration.BackgroundColor = BestmixColor.GridCellColorYellow;
        else if (overlayMode.HasFlag(AnalysisOverlayMode.Inherited))
            decoration.BackgroundColor = BestmixColor.GridCellColorDarkOrange;
        return decoration;
    }
    
    /// <summary>
    /// Builds the grid with one row per ingredient for the nutrient picked in navigation:
    /// ingredient label columns in a fixed band, then one band per selected site with its value
    /// columns.
    /// </summary>
    private void CreateViewPerNutrientGridContext()
    {
        var gridContext = new NorrorelGridContext<AnalysisOverlayRow>();
        gridContext.GridBands = [];
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Ingredient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Ingredient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Ingredient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Ingredient.Folder.DisplayValue);
        if (_applicationSettings.UseStatuses)
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.Ingredient.Status.DescriptionOrNoDescription).WithIsVisible(false);
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(false).WithIsFixed(true);
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        
        // Bands follow the order of SelectedSites; siteId is copied per iteration so each column's
        // lambdas use their own site.
        foreach (var site in SelectedSites)
        {
            var siteId = site.Id;
            var siteText = $"{site.Code} - {site.DescriptionOrNoDescription}";
            var bandSite = new NorrorelGridBand(NorrorelTranslateToken.FromText(siteText)).WithAllowMoving(false).WithIsDynamic(true);
            gridContext.GridBands.Add(bandSite);
            if (VisibleColumnOnProduct)
            {
                // Values and read-only flags come from the row's overlay for this site, decimals
                // from the row, and edits go to ValueEdited with this site id.
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct,
                        x => x.OverlaysByOverlayEntityId[siteId].CurrentValueOnProduct,
                        x => x.OverlaysByOverlayEntityId[siteId].IsReadonly,
                        x => x.NumberOfDecimals,
                        x => ValueEdited(x, BestmixAnalysisBase.OnProduct.Name, siteId))
                    .WithBand(bandSite) 
                    .WithDecorator<SiteAnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysBySiteId[siteId], BestmixAnalysisBase.OnProduct.Name))
                    .WithAutomationId($"{nameof(SiteAnalysisOverlayRow.OverlaysBySiteId)}.{site.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnProduct)}");
            }
            if (visibleColumnOnDm)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter,
                        x => x.OverlaysByOverlayEntityId[siteId].CurrentValueOnDryMatter,
                        x => x.OverlaysByOverlayEntityId[siteId].IsReadonly,
                        x => x.NumberOfDecimals,
                        x => ValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, siteId))
                    .WithBand(bandSite) 
                    .WithDecorator<SiteAnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysBySiteId[siteId], BestmixAnalysisBase.OnDryMatter.Name))
                    .WithAutomationId($"{nameof(SiteAnalysisOverlayRow.OverlaysBySiteId)}.{site.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnDryMatter)}");
            }
        }

        gridContext.ShowAutoFilterRow = true;
        gridContext.DynamicItems = () => this.ValuesBySiteRows;
        // Rows come from ValuesBySiteRows, limited to the picked nutrient through NutrientFilter.
        gridContext.DynamicFixedFilter = () => NutrientFilter;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlay_BatchProcessing_AnalysisPerNutrient_Grid);
        this.ViewPerNutrientGridContext = gridContext;
    }
    
    
    /// <summary>
    /// Builds the grid for the ingredient picked in navigation: rows are its nutrients with
    /// nutrient labels and unit in a fixed band, then the same per-site value bands as the
    /// per-nutrient grid.
    /// </summary>
    private void CreateViewPerIngredientGridContext()
    {
        var gridContext = new NorrorelGridContext<AnalysisOverlayRow>();
        gridContext.GridBands = [];
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.Nutrient.Folder.DisplayValue);
        // Unit column taken from the row, since each row here is a different nutrient.
        gridContext.AddFieldLabel(BestmixToken.Field_Unit, x => x.WeightBaseUnitDescription);
        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(false).WithIsFixed(true);
        gridContext.GridFields.ForEach(x => x.Band = emptyBand);
        gridContext.GridBands.Add(emptyBand);
        
        foreach (var site in SelectedSites)
        {
            var siteId = site.Id;
            var siteText = $"{site.Code} - {site.DescriptionOrNoDescription}";
            var bandSite = new NorrorelGridBand(NorrorelTranslateToken.FromText(siteText)).WithAllowMoving(false).WithIsDynamic(true);
            gridContext.GridBands.Add(bandSite);
            if (VisibleColumnOnProduct)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnProduct,
                        x => x.OverlaysByOverlayEntityId[siteId].CurrentValueOnProduct,
                        x => x.OverlaysByOverlayEntityId[siteId].IsReadonly,
                        x => x.NumberOfDecimals,
                        x => ValueEdited(x, BestmixAnalysisBase.OnProduct.Name, siteId))
                    .WithBand(bandSite) 
                    .WithDecorator<SiteAnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysBySiteId[siteId], BestmixAnalysisBase.OnProduct.Name))
                    .WithAutomationId($"{nameof(SiteAnalysisOverlayRow.OverlaysBySiteId)}.{site.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnProduct)}");
            }
            if (visibleColumnOnDm)
            {
                gridContext.AddFieldNumeric(BestmixToken.Field_ValueOnDryMatter,
                        x => x.OverlaysByOverlayEntityId[siteId].CurrentValueOnDryMatter,
                        x => x.OverlaysByOverlayEntityId[siteId].IsReadonly,
                        x => x.NumberOfDecimals,
                        x => ValueEdited(x, BestmixAnalysisBase.OnDryMatter.Name, siteId))
                    .WithBand(bandSite) 
                    .WithDecorator<SiteAnalysisOverlayRow>(x => ValueDecorator(x.CurrentRow.OverlaysBySiteId[siteId], BestmixAnalysisBase.OnDryMatter.Name))
                    .WithAutomationId($"{nameof(SiteAnalysisOverlayRow.OverlaysBySiteId)}.{site.Code}.{nameof(AnalysisOverlayValue.CurrentValueOnDryMatter)}");
            }
        }

        gridContext.ShowAutoFilterRow = true;
        gridContext.DynamicItems = () => this.ValuesBySiteRows;
        // Same rows as the per-nutrient grid, limited to the picked ingredient through
        // IngredientFilter.
        gridContext.DynamicFixedFilter = () => IngredientFilter;
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.IngredientOverlay_BatchProcessing_AnalysisPerIngredient_Grid);
        this.ViewPerIngredientGridContext = gridContext;
    }
    
    /// <summary>
    /// Finishing the wizard saves the changes and passes on the helper's result.
    /// </summary>
    public Task<bool> OnFinish()
    {
        return Save();
    }

    public NorrorelTranslateToken GoToFinishButtonText => BestmixToken.UILabel_Processing; 
    
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Save;

    /// <summary>
    /// Finish is not offered as a shortcut; the wizard reaches it through this page's own flow.
    /// </summary>
    public bool FinishFast => false;
    
    /// <summary>
    /// Saving is allowed at any time; whether anything changed is left to the helper.
    /// </summary>
    public bool CanSave => true;

    /// <summary>
    /// Start empty, so GetBatchProcessingRows can clear them and the grids can read them before the
    /// first load.
    /// </summary>
    private List<SiteAnalysisOverlayByNutrientRow> valuesByNutrientRows = [];
    private List<AnalysisOverlayRow> valuesBySiteRows = [];
    
    /// <summary>
    /// Empty filters until a navigation item is picked.
    /// </summary>
    private NorrorelFilter<SiteAnalysisOverlayByNutrientRow> siteFilter = new();
    private NorrorelFilter<SiteAnalysisOverlayRow> nutrientFilter = new();
    private NorrorelFilter<SiteAnalysisOverlayRow> ingredientFilter = new();

    /// <summary>
    /// Empty lists until OnActivated loads them, so PreSelectFirstNavigationItem and the grid
    /// builders do not meet null.
    /// </summary>
    private List<ListSite> selectedSites = [];
    private List<ListNutrient> selectedNutrients = [];
    private List<ListIngredient> selectedIngredients = [];

    /// <summary>
    /// Backing fields of the navigation grid properties; null until OnInitialized creates them.
    /// </summary>
    private NorrorelGridContext<ListSite> siteNavigationGridContext;
    private NorrorelGridContext<ListNutrient> nutrientNavigationGridContext;
    private NorrorelGridContext<ListIngredient> ingredientNavigationGridContext;

    /// <summary>
    /// Backing fields of the processing grid properties; null until OnActivated first finds pending
    /// changes.
    /// </summary>
    private NorrorelGridContext<SiteAnalysisOverlayByNutrientRow> viewPerSiteGridContext;
    private NorrorelGridContext<AnalysisOverlayRow> viewPerNutrientGridContext;
    private NorrorelGridContext<AnalysisOverlayRow> viewPerIngredientGridContext;


    /// <summary>
    /// Passes this view model and the shared configuration to the helper, which does the saving and
    /// returns whether it succeeded.
    /// </summary>
    public async Task<bool> Save()
    {
        return await BatchProcessingIngredientOverlayAnalysisHelper.SaveChanges(this, SharedState.Configuration);
    }
}
