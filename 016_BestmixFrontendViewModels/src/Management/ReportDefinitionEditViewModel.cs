/*
 * Edit view model for a report definition: it builds the header, preview-selection and
 * data-source-category forms, and rebuilds the report designer's data source whenever the preview
 * objects, excluded categories or tab change. When an entity opens, the language is reset and
 * blocked recipe previews are cleared. The selection form, the report data source and the category
 * form are then built in that order, so the data source always sees the cleaned preview ids. State
 * is shared through the entity and through two flags: PushLayoutFlag is raised around save and
 * rebuild work, and _excludedCategoriesChanged is set by the category checkboxes and cleared after
 * each rebuild. At most one preview window is tracked at a time, and it is closed together with
 * the entity.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Jaldatia.Launcher.Shared;
using Bestmix.Reporting.Common;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Enums = Norrorel.Framework.Enums;

namespace Bestmix.Frontend.ViewModels.Management;


/// <summary>
/// Implements IHasTabIndexValidation through GetFieldsOnTab, which maps each tab index to the form
/// context whose bound fields are validated for that tab.
/// </summary>
public class ReportDefinitionEditViewModel : EditViewModelBase<ReportDefinition>, IHasTabIndexValidation
{
    /// <summary>
    /// Values that SelectedTabIndex takes; they are compared against it in OnAfterEntityOpened,
    /// TabChanged and GetFieldsOnTab.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexLayout = 1;
    private const int TabIndexUsedEntities = 2;
    private int _selectedTabIndex;
    /// <summary>
    /// Holds the open preview window, or null. The window's close callback resets it to null, and
    /// Preview refuses to open a second window while it is set.
    /// </summary>
    private ReportViewerViewModel _reportPreview;
    private bool _isFullScreenDesigning;
    private bool _usedEntitiesVisible;
    private bool _pushLayoutFlag;
    private INorrorelGridContext _usedEntitiesGridContext;
    private NorrorelFormContext<ReportDefinition> _selectionFormContext;
    private IControlUserSetting _userSettings;
    private NorrorelFormContext<ReportDefinition> _dataSourceCategoryFormContext;
    /// <summary>
    /// Set by any category checkbox and cleared at the end of CreateReportContext; TabChanged reads
    /// it to decide whether entering the layout tab needs a rebuild.
    /// </summary>
    private bool _excludedCategoriesChanged;
    private ReportTypeLabel _reportTypeLabel;


    /// <summary>
    /// Raises a change notification only when the index actually changes, so setting the same tab
    /// again is a no-op.
    /// </summary>
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;

        set
        {
            if (_selectedTabIndex == value)
                return;

            _selectedTabIndex = value;

            this.OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    /// <summary>
    /// Besides controlling visibility, this permission decides whether an existing entity opens on
    /// the layout tab.
    /// </summary>
    public bool IsLayoutTabVisible
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.ReportDefinition_TabLayout);
        }
    }

    public bool IsUsedItemsTabVisible
    {
        get
        {
            return Permissions.HasFunctionPermission(BestmixFunctionPermission.ReportDefinition_TabUsedItems);
        }
    }

    /// <summary>
    /// True only when not designing full screen and both ReportTypeName and DomainTypeName are
    /// non-empty. A null entity or a full-screen session gives false.
    /// </summary>
    public bool LayoutVisible
    {
        get
        {
            if (!IsFullScreenDesigning)
            {
                return Entity?.ReportTypeName?.IsNotNullOrEmpty() == true &&
                       Entity?.DomainTypeName?.IsNotNullOrEmpty() == true;
            }
            return false;
        }
    }

    public bool IsFullScreenDesigning
    {
        get => _isFullScreenDesigning;
        // LayoutVisible is derived from this value, so its notification is raised here as well.
        set
        {
            if (_isFullScreenDesigning == value)
                return;
            _isFullScreenDesigning = value;
            OnPropertyChanged(nameof(LayoutVisible));
            OnPropertyChanged(nameof(IsFullScreenDesigning));
        }
    }

    public bool UsedEntitiesVisible
    {
        get => _usedEntitiesVisible;
        private set
        {
            if (_usedEntitiesVisible == value)
                return;
            _usedEntitiesVisible = value;
            OnPropertyChanged(nameof(UsedEntitiesVisible));
        }
    }

    /// <summary>
    /// Raised to true around save, report-context rebuilds and the used-entities refresh, then
    /// lowered again; each transition raises its own change notification.
    /// </summary>
    public bool PushLayoutFlag
    {
        get => _pushLayoutFlag;
        set
        {
            if (_pushLayoutFlag == value)
                return;
            _pushLayoutFlag = value;
            OnPropertyChanged(nameof(PushLayoutFlag));
        }
    }

    /// <summary>
    /// Ten flags allocated once; the getter returns the same array every time, so callers change
    /// elements rather than replace it.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    /// <summary>
    /// Replaced in OnInitialized and whenever the used-entities tab is entered; Equals keeps
    /// notifications to real changes.
    /// </summary>
    public INorrorelGridContext UsedEntitiesGridContext
    {
        get => _usedEntitiesGridContext;
        set
        {
            if (Equals(_usedEntitiesGridContext, value))
                return;

            _usedEntitiesGridContext = value;
            OnPropertyChanged(nameof(UsedEntitiesGridContext));
        }
    }

    public NorrorelFormContext<ReportDefinition> SelectionFormContext
    {
        get => _selectionFormContext;
        private set
        {
            if (Equals(_selectionFormContext, value))
                return;
            _selectionFormContext = value;
            OnPropertyChanged(nameof(SelectionFormContext));
        }
    }

    /// <summary>
    /// Filled in OnInitialized with the setting stored under the ReportDesigner key.
    /// </summary>
    public IControlUserSetting UserSettings
    {
        get => _userSettings;
        set
        {
            if (Equals(_userSettings, value))
                return;

            _userSettings = value;
            OnPropertyChanged(nameof(UserSettings));
        }
    }

    public NorrorelFormContext<ReportDefinition> DataSourceCategoryFormContext
    {
        get => _dataSourceCategoryFormContext;
        private set
        {
            if (Equals(_dataSourceCategoryFormContext, value))
                return;

            _dataSourceCategoryFormContext = value;
            OnPropertyChanged(nameof(DataSourceCategoryFormContext));
        }
    }

    /// <summary>
    /// Always true, even when the subtype has no categories and the form holds no fields.
    /// </summary>
    public bool DataSourceCategoryFormVisible => true;

    /// <summary>
    /// The base call runs first so Entity is available. The grid is built null-safely from the
    /// layout's used entities, and the ListParameter list objects are loaded through the API client
    /// without being stored here.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        UsedEntitiesGridContext = BestmixGridContextBuilderExtensions.CreateUsedEntitiesGridContext(Entity?.Layout?.UsedEntities);
        UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.ReportDesigner);

        await ApiClient.GetListObjects<ListParameter>();
    }

    public override async Task OnAfterEntityOpened()
    {
        // A new entity, or a user without layout permission, starts on the General tab; an
        // existing entity with permission starts on Layout. This is set before the base call.
        SelectedTabIndex = !IsNewlyCreatedEntity && IsLayoutTabVisible ? TabIndexLayout : TabIndexGeneral;

        await base.OnAfterEntityOpened();

        // Overwrites any stored report language with the working data set's data language every
        // time the entity is opened.
        var ws = new WorkingDataSet(ClientContext);

        Entity.ReportLanguageId = ws.DataLanguageId.Value;

        // A blocked recipe chosen as preview is cleared through SetForeignKey with a null id
        // unless the user may ignore blocked recipes, so the rebuild below does not load it.
        var recipe = Entity.PreviewEntity as ListRecipe;
        if (recipe is {BlockedRecipe: true} && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
        {
            await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString("PreviewEntityId").WithInt(default(int?)));
        }

        // Same rule for the second (overview) preview object.
        var recipeOverview = Entity.OverviewPreviewEntity as ListRecipe;
        if (recipeOverview is {BlockedRecipe: true} && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
        {
            await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString("OverviewPreviewEntityId").WithInt(default(int?)));
        }

        // The selection form sets ReportTypeLabel and the lookups, the data source is then built
        // from the already cleaned ids, and the header is re-announced last.
        await CreateSelectionFormContext();
        await CreateReportContext();
        CreateDataSourceCategoryFormContext();
        NotifyOfPropertyChange(() => HeaderFormContext);
    }

    /// <summary>
    /// The flag is up only while the base save check runs; the base result is returned unchanged.
    /// </summary>
    public override async Task<bool> OnBeforeEntitySave()
    {
        PushLayoutFlag = true;
        var result = await base.OnBeforeEntitySave();
        PushLayoutFlag = false;
        return result;
    }

    /// <summary>
    /// Closes the preview window, if one is open, after the entity itself is closed.
    /// </summary>
    public override async Task OnAfterEntityClosed()
    {
        await base.OnAfterEntityClosed();

        if (_reportPreview != null)
        {
            await _reportPreview.TryCloseAsync();
        }
    }

    /// <summary>
    /// Rebuilds Entity.DataSource for the designer from the current preview selections, settings
    /// and excluded categories. It is called on open, after each selection change, and from
    /// TabChanged.
    /// </summary>
    private async Task CreateReportContext()
    {
        // The wait cursor stays for the whole rebuild and is released when the using block ends.
        using (var waitCursor = WaitCursor.CreateWaitCursor())
        {
            PushLayoutFlag = true;

            var workingDataSet = new WorkingDataSet(ClientContext);
            
            Configuration config = null;
            ConfigurationSettings settings;

            ReportLivestockFeedingSideLoadedData reportSideLoadedData = null;

            // A livestock feeding ration report needs both ids: the configuration is opened from
            // OverviewPreviewEntityId, its settings are taken (or fresh ones if it has none),
            // side-loaded data is gathered for the ration in PreviewEntityId, and the
            // configuration is closed again.
            if (Entity.ReportType.Name == BestmixReportDefinitionType.RationLivestockFeedingReport.Name && Entity.PreviewEntityId != null && Entity.OverviewPreviewEntityId != null)
            {
                config = await ApiClient.Open<Configuration>(Entity.OverviewPreviewEntityId.Value);
                settings = config?.Settings ?? new ConfigurationSettings();

                reportSideLoadedData = await new ReportDefinitionPreviewHelper(this).GetReportLivestockFeedingSideLoadedData(config, Entity.PreviewEntityId.Value);
                await ApiClient.Close(config);
                config = null;
            }
            else
            {
                // Every other case starts from default settings.
                settings = new ConfigurationSettings();
            }

            // These overrides apply to both branches: report language, the OnProduct analysis
            // base, and the working data set's nutrient selection table for formulas, ingredients
            // and production orders alike.
            settings.ReportLanguageId = Entity?.ReportLanguageId;
            settings.AnalysisBaseName = BestmixFormulaNutrientValueType.OnProduct.Name;
            settings.NutrientSelectionTableForFormulaId = workingDataSet.NutrientSelectionTableId;
            settings.NutrientSelectionTableForIngredientId = workingDataSet.NutrientSelectionTableId;
            settings.NutrientSelectionTableForProductionOrderId = workingDataSet.NutrientSelectionTableId;

            // Ids handed to the data source; null entries may occur, and only non-null ones count
            // as a usable preview.
            var allowedListIds = new List<int?>();
            // For product item reports the preview is a product master, resolved to its active
            // product. For example, master 12 with active product 40 yields [40]. A blocked
            // product or a missing active product shows a message and clears the preview, which
            // leaves the list empty.
            if (Entity.ReportType.Name == BestmixReportDefinitionType.ProductItemReport.Name && Entity.PreviewEntityId != null)
            {
                var recipeResult = await ExecuteFunction(ApiFunction.GetActiveProductIdByMasterId, new Product(), new FunctionArgument().WithInt(Entity.PreviewEntityId));
                var activeProductId = recipeResult.Result.Json.FromJson<int?>();
                if (activeProductId.HasValue)
                {
                    var recipeValue = ApiClient.ListObjectCache.Get<ListProduct>(activeProductId.Value);
                    if (recipeValue.BlockedRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
                    {
                        // Blocked recipe
                        DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotPreviewBlockedMaterial, BestmixToken.MsgBox_BlockedProductTitle);
                        await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString("PreviewEntityId").WithInt(default(int?)));
                    }
                    else
                    {
                        allowedListIds.Add(activeProductId);
                    }
                }
                else
                {
                    DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_ProductMasterNoActiveProduct, BestmixToken.UILabel_NoActiveProduct, MsgBoxButton.OK, MsgBoxImage.Stop);
                    await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity, new FunctionArgument().WithString("PreviewEntityId").WithInt(default(int?)));
                }
            }
            else
            {
                // Other report types add the preview id, and the overview id for overview reports,
                // only when the user may read that object.
                if (Entity.PreviewEntity?.HasReadPermission == true)
                {
                    allowedListIds.Add(Entity.PreviewEntityId);
                }

                if (Entity.IsOverviewReport && Entity.OverviewPreviewEntity?.HasReadPermission == true)
                {
                    allowedListIds.Add(Entity.OverviewPreviewEntityId);
                }
            }

            // With no non-null id the designer gets an empty data source instead of real data.
            var anyAllowedListObject = allowedListIds.Any(x => x != null);
            if (anyAllowedListObject)
            {
                // Find reference to Libraries
                var reportReferenceHelper = new ReportDefinitionReferenceHelper();
                // Used entities are recomputed from the layout XML first, so the distinct ids of
                // referenced libraries can be passed to the data source.
                Entity.Layout.UsedEntities = reportReferenceHelper.GetUsedEntities(Entity.Layout.Xml);
                var libraryIds = Entity.Layout.UsedEntities.Where(x => x.DomainTypeName == BestmixDomainType.Library.Name).Select(x => x.Id).Distinct().ToList();

                // Create datasource for reportdesigner
                var reportDefinition = Entity;
                // reportDefinition refers to the same object as Entity, so the data source lands
                // on the edited entity.
                reportDefinition.DataSource = await new FrontEndReportHelper(this).GetReportDataSource(new ReportDefinition(), Entity?.DomainType?.Name,
                    allowedListIds, Entity.IsOverviewReport, ClientContext.Session.LoggedInUserId, settings, new List<int>(), null, Entity.ExcludedDataSourceCategories, reportSideLoadedData, false, Entity.ReportType.Name,
                    usedLibraryIds: libraryIds);
            }
            else
            {
                // Empty datasource for empty reportdesigner
                if (Entity.DataSource != null)
                {
                    Entity.DataSource =
                        new Norrorel.Framework.Reporting.NorrorelReportDataSource(Entity?.DomainType?.Name,
                            NorrorelApplication.CurrentApplication.GetListObjectCache());
                }
            }

            // Marks pending category changes as applied, so TabChanged will not rebuild again for
            // them.
            PushLayoutFlag = false;
            _excludedCategoriesChanged = false;
        }
    }

    /// <summary>
    /// After a refresh the report's references are recalculated on the server.
    /// </summary>
    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();
        await UpdateReferencesInReportDefinition();
    }

    /// <summary>
    /// Entering the layout tab rebuilds the data source only for new entities or after category
    /// changes. Entering the used-entities tab recalculates references and rebuilds the grid from
    /// the entity's used entities.
    /// </summary>
    public async void TabChanged()
    {
        if (SelectedTabIndex == TabIndexLayout)
        {
            if (IsNewlyCreatedEntity || _excludedCategoriesChanged)
            {
                await CreateReportContext();
            }
        }

        if (SelectedTabIndex == TabIndexUsedEntities)
        {
            PushLayoutFlag = true;
            await UpdateReferencesInReportDefinition();
            UsedEntitiesGridContext = BestmixGridContextBuilderExtensions.CreateUsedEntitiesGridContext(Entity.Layout.UsedEntities);
            PushLayoutFlag = false;
        }
    }

    /// <summary>
    /// Adds Preview and Full screen buttons to the same group; both are enabled only with read
    /// access.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        buttonGroupsCollection.AddToSpecificGroup(100, new NorrorelMenuButton(BestmixToken.Button_ReportPreview, NorrorelImage.PrintPreview,
            CommandBuilder.CreateAsync(Preview), () => HasAccessRead));
        buttonGroupsCollection.AddToSpecificGroup(100, new NorrorelMenuButton(BestmixToken.Button_EntityFullScreen, BestmixImage.FullScreen, CommandBuilder.CreateAsync(FullScreen), () => HasAccessRead));
    }

    /// <summary>
    /// Opens the full-screen designer with the current entity and label. After ShowWindow returns,
    /// the entity's UpdateDesigner callback is invoked if one is set.
    /// </summary>
    private Task FullScreen()
    {
        var viewModel = new ReportDesignerFullScreenViewModel(Entity, ReportTypeLabel);
        DialogProvider.ShowWindow(viewModel, true, this);

        Entity.UpdateDesigner?.Invoke();

        return Task.FromResult(true);
    }

    /// <summary>
    /// Opens at most one preview window; a second click while one is open does nothing.
    /// </summary>
    private Task Preview()
    {
        if (_reportPreview != null)
            return Task.FromResult(true);

        _reportPreview = new ReportViewerViewModel(Entity, false, () => _reportPreview = null);
        DialogProvider.ShowWindow(_reportPreview);

        return Task.FromResult(true);
    }

    /// <summary>
    /// Adds a read-only, one-way Type field that shows the display value of the entity's
    /// DomainSubType.
    /// </summary>
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ReportDefinition> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.DisplayValue, displayWidth: Norrorel.Framework.Enums.DisplayWidth.W300)
            .WithIsReadOnly(true)
            .WithIsOneWayBinding(true);

    }

    /// <summary>
    /// Lists the data source categories of the entity's subtype. When there are any, it adds a
    /// title and one inverse checkbox per category, bound to that category's entry in
    /// ExcludedDataSourceCategories. Toggling only sets _excludedCategoriesChanged, so the rebuild
    /// waits until the layout tab is entered again.
    /// </summary>
    private void CreateDataSourceCategoryFormContext()
    {
        var formContext = new NorrorelFormContext<ReportDefinition>(this);
        var categories = BestmixReportDataSourceCategory.GetCategoriesReportDefinitionType(Entity.DomainSubTypeName);
        if (categories.Any())
        {
            formContext.AddFieldTitle(BestmixToken.UILabel_AdditionReportDataCategories);

            foreach (var category in categories)
            {
                formContext.AddFieldInverseCheckBox(category.TranslateToken, x => x.ExcludedDataSourceCategories[category.Name], b =>
                    {
                        _excludedCategoriesChanged = true;
                        return Task.CompletedTask;
                    }
                );
            }
        }
        
        // DynamicEntity makes the form read whatever Entity currently is rather than a captured
        // instance.
        formContext.DynamicEntity = () => Entity;
        DataSourceCategoryFormContext = formContext;
    }

    /// <summary>
    /// Set by CreateSelectionFormContext and handed to the full-screen designer.
    /// </summary>
    public ReportTypeLabel ReportTypeLabel
    {
        get => _reportTypeLabel;
        private set
        {
            if (_reportTypeLabel == value)
                return;
            _reportTypeLabel = value;
            OnPropertyChanged(nameof(ReportTypeLabel));
        }
    }

    /// <summary>
    /// Runs the server function that recalculates the references stored in the entity.
    /// </summary>
    private async Task UpdateReferencesInReportDefinition()
    {
        await ExecuteFunction(ApiFunction.UpdateReferencesInReportDefinition, Entity);
    }

    /// <summary>
    /// Chooses preview lookups by the entity's domain type. Each lookup is bound to PreviewEntity,
    /// plus a second one bound to OverviewPreviewEntity for overview reports, and every change
    /// rebuilds the report context. A domain type not listed here throws; the language lookup is
    /// added last for all handled types.
    /// </summary>
    private async Task CreateSelectionFormContext()
    {
        var formContext = new NorrorelFormContext<ReportDefinition>(this);
        if (Entity.DomainTypeName == BestmixDomainType.Ingredient.Name)
        {
            ReportTypeLabel = Entity.IsOverviewReport ? ReportTypeLabel.OverviewIngredient : ReportTypeLabel.Ingredient;
            var objects = await ApiClient.GetListObjects<ListIngredient>();
            // Ingredient lookups use site filters, and the site-changed handler resets
            // PreviewEntityId to 0.
            formContext.AddFieldForeignKeyLookup(this, this, Entity.DomainType.TranslateToken, x => (ListIngredient)x.PreviewEntity, objects, FilterHelper.GetIngredientSiteFilters<ListIngredient>(),
                    additionalOnSelectItemChanged: async l => await CreateReportContext())
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectIngredientToHaveReportData, this))
                .WithCustomHandler(new SiteChangedHelper(EventAggregator, ()=> Entity.PreviewEntityId = 0, () => (ListIngredient)Entity.PreviewEntity));

            if (Entity.IsOverviewReport)
            {
                formContext.AddFieldForeignKeyLookup(this, this, Entity.DomainType.TranslateToken, x => (ListIngredient)x.OverviewPreviewEntity, objects, FilterHelper.GetIngredientSiteFilters<ListIngredient>(),
                        additionalOnSelectItemChanged: async l => await CreateReportContext())
                    .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectIngredientToHaveReportData, this))
                    .WithCustomHandler(new SiteChangedHelper(EventAggregator, () => Entity.PreviewEntityId = 0, () => (ListIngredient)Entity.PreviewEntity));
            }
        }
        else if (Entity.DomainTypeName == BestmixDomainType.Recipe.Name)
        {
            ReportTypeLabel = Entity.IsOverviewReport ? ReportTypeLabel.OverviewRecipe : ReportTypeLabel.Recipe;

            // Only readable recipes are offered; blocked recipes are filtered out too unless the
            // user may ignore them.
            var recipeFilter = new NorrorelFilter<ListRecipe>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false))
            {
                recipeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.BlockedRecipe, NorrorelFilterOperator.Equal, false);
            }

            var recipes = await ApiClient.GetListObjects<ListRecipe>();
            // The label gets parameter "1" for the first of two lookups on overview reports and ""
            // when there is a single lookup; the second lookup uses "2".
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReportRecipe.WithParams(Entity.IsOverviewReport ? "1" : ""), x => (ListRecipe)x.PreviewEntity, recipes, recipeFilter,
                    additionalOnSelectItemChanged: async l => await CreateReportContext())
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectRecipeToHaveReportData, this));

            if (Entity.IsOverviewReport)
            {
                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReportRecipe.WithParams("2"), x => (ListRecipe)x.OverviewPreviewEntity, recipes, recipeFilter,
                        additionalOnSelectItemChanged: async l => await CreateReportContext())
                    .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectRecipeToHaveReportData, this));
            }
        }
        else if (Entity.DomainTypeName == BestmixDomainType.Ration.Name)
        {
            ReportTypeLabel = Entity.IsOverviewReport ? ReportTypeLabel.OverviewRation : ReportTypeLabel.Ration;

            var rationReadRightsFilter = new NorrorelFilter<ListRation>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
            // Livestock feeding reports add a condition that the ration's LivestockStageId is not
            // set.
            if (Entity.DomainSubTypeName == BestmixReportDefinitionType.RationLivestockFeedingReport.Name)
            {
                rationReadRightsFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.LivestockStageId, NorrorelFilterOperator.IsNotSet, true);
            }

            var rations = await ApiClient.GetListObjects<ListRation>();
            formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReportRation.WithParams(Entity.IsOverviewReport ? "1" : ""), x => (ListRation)x.PreviewEntity, rations, rationReadRightsFilter,
                    additionalOnSelectItemChanged: async l => await CreateReportContext())
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectRationToHaveReportData, this));

            if (Entity.IsOverviewReport)
            {
                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_ReportRation.WithParams("2"), x => (ListRation)x.OverviewPreviewEntity, rations, rationReadRightsFilter,
                        additionalOnSelectItemChanged: async l => await CreateReportContext())
                    .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectRationToHaveReportData, this));
            }
            else if (Entity.DomainSubTypeName == BestmixReportDefinitionType.RationLivestockFeedingReport.Name)
            {
                // Overrides the Ration label set above.
                this.ReportTypeLabel = ReportTypeLabel.OverviewLivestockFeedingRations;
                var configurationFilter = new NorrorelFilter<ListConfiguration>();
                configurationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.IsPublic, NorrorelFilterOperator.Equal, true);
                configurationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
                configurationFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.Equal, BestmixConfigurationComposedType.LivestockFeedingRations.Name);

                var configurations = await ApiClient.GetListObjects<ListConfiguration>();
                formContext.AddFieldForeignKeyLookup(this, this, BestmixToken.UiLabel_Configuration.WithParams("2"), x => (ListConfiguration)x.OverviewPreviewEntity, configurations, configurationFilter,
                        additionalOnSelectItemChanged: async l => await CreateReportContext())
                    .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                    .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectConfigurationToHaveReportData, this));
            }
        }
        else if (Entity.DomainTypeName == BestmixDomainType.RecipeProject.Name)
        {
            ReportTypeLabel = ReportTypeLabel.RecipeProject;

            var recipeProjectReadRightsFilter = new NorrorelFilter<ListRecipeProject>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
            var recipeProjects = await ApiClient.GetListObjects<ListRecipeProject>();
            formContext.AddFieldForeignKeyLookup(this, this, Entity.DomainType.TranslateToken, x => (ListRecipeProject)x.PreviewEntity, recipeProjects, recipeProjectReadRightsFilter,
                    additionalOnSelectItemChanged: async l => await CreateReportContext())
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectRecipeProjectToHaveReportData, this));
        }
        else if (Entity.DomainTypeName == BestmixDomainType.RationProject.Name)
        {
            ReportTypeLabel = ReportTypeLabel.RationProject;

            var rationProjectReadRightsFilter = new NorrorelFilter<ListRationProject>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true);
            var rationProjects = await ApiClient.GetListObjects<ListRationProject>();
            formContext.AddFieldForeignKeyLookup(this, this, Entity.DomainType.TranslateToken, x => (ListRationProject)x.PreviewEntity, rationProjects, rationProjectReadRightsFilter,
                    additionalOnSelectItemChanged: async l => await CreateReportContext())
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectRationProjectToHaveReportData, this));
        }
        else if (Entity.DomainTypeName == BestmixDomainType.Product.Name)
        {
            // Product reports pick product masters with no filter; CreateReportContext resolves
            // the chosen master to its active product.
            ReportTypeLabel = ReportTypeLabel.Product;
            var productMasters = await ApiClient.GetListObjects<ListProductMaster>();
            formContext.AddFieldForeignKeyLookup(this, this, BestmixDomainType.Product.TranslateToken, x => (ListProductMaster)x.PreviewEntity, productMasters, null,
                    additionalOnSelectItemChanged: async l => await CreateReportContext())
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectProductMasterToHaveReportData, this));
        }
        else if (Entity.DomainTypeName == BestmixDomainType.ProductionOrder.Name)
        {
            ReportTypeLabel = ReportTypeLabel.ProductionOrder;
            var productionOrders = await ApiClient.GetListObjects<ListProductionOrder>();
            // Production orders use the positional overload, passing the rebuild callback in the
            // same slot that the other lookups name additionalOnSelectItemChanged.
            formContext.AddFieldForeignKeyLookup(this, this, Entity.DomainType.TranslateToken, x => (ListProductionOrder)x.PreviewEntity, productionOrders, null, null,
                    async l => await CreateReportContext(), true, false, null, false)
                .WithDisplayWidth(Norrorel.Framework.Enums.DisplayWidth.W600)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(this.Image, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition.TranslateToken), BestmixToken.UiLabel_SelectProductionOrderItemToHaveReportData, this));
        }
        else
        {
            // Any domain type without a branch above ends here.
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, "Unhandled type : '" + Entity?.DomainTypeName + "'");
        }

        // Language
        var languages = await ApiClient.GetListObjects<ListDataLanguage>();
        // The language lookup stores the chosen language on the entity and its data source, then
        // refreshes the preview; it does not rebuild the data source.
        formContext.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ReportLanguage, x => x.ReportLanguage, languages, null, NorrorelApiFunction.Nothing,
            async l =>
            {
                await SetReportLanguage(l);
                await RefreshPreview();
            }, false, false, null, false);

        formContext.DynamicEntity = () => Entity;
        SelectionFormContext = formContext;
    }

    /// <summary>
    /// Asks the entity to redraw its internal preview; the work is synchronous.
    /// </summary>
    private async Task RefreshPreview()
    {
        Entity.UpdateInternalPreview();
        await Task.FromResult(true);
    }

    /// <summary>
    /// Does nothing without an entity. A null language leaves ReportLanguageId unchanged, but the
    /// data source then falls back to the working data set's language.
    /// </summary>
    private Task SetReportLanguage(ListDataLanguage language)
    {
        if (Entity == null)
        {
            return Task.CompletedTask;
        }

        if (language != null)
        {
            Entity.ReportLanguageId = language.Id;
        }

        if (Entity.DataSource != null)
        {
            Entity.DataSource.LanguageId = language?.Id ?? new WorkingDataSet(ClientContext).DataLanguageId.Value;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// General validates the header fields and Layout validates the selection form; every other
    /// index, including used entities, returns an empty list, so nothing is checked there.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        switch (tabIndex)
        {
            case TabIndexGeneral:
                return TabValidator.GetBoundFields(HeaderFormContext);
            case TabIndexLayout:
                return TabValidator.GetBoundFields(SelectionFormContext);
            default:
                return new List<string>();
        }
    }
}
