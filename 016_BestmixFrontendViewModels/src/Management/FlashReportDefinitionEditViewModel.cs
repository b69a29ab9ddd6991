/*
 * Provides the edit screen for a flash report definition, which pairs a report layout designer
 * with a recipe that is used as preview data. When an entity opens, the code picks the starting
 * tab and clears a blocked preview recipe the user may not use. It then builds, in order, the
 * selection form, the report data source and the data-category form. After that, the preview
 * recipe lookup, the report language lookup, the data-category checkboxes and tab switches each
 * rebuild or adjust the same data source on the entity. PushLayoutFlag is raised around saving and
 * around data-source rebuilding, and lowered again once each finishes.
 */
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings.Controls;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.FlashReport;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.FlashReport;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.Report;
using Bestmix.Reporting.Common;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Reporting;

namespace Bestmix.Frontend.ViewModels.Management;

public class FlashReportDefinitionEditViewModel
    : EditViewModelBase<FlashReportDefinition>, IHasTabIndexValidation
{
    /// <summary>
    /// Tab positions used by SelectedTabIndex, TabChanged and GetFieldsOnTab; they must match the
    /// order of tabs in the view.
    /// </summary>
    private const int TabIndexGeneral = 0;
    private const int TabIndexLayout = 1;
    private const int TabIndexUsedEntities = 2;

    private int _selectedTabIndex;

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value) return;
            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    private ReportTypeLabel _reportTypeLabel;

    public ReportTypeLabel ReportTypeLabel
    {
        get => _reportTypeLabel;
        private set
        {
            if (_reportTypeLabel == value) return;
            _reportTypeLabel = value;
            OnPropertyChanged(nameof(ReportTypeLabel));
        }
    }

    /// <summary>
    /// Both tab-visibility properties are re-evaluated on every read, so they follow the current
    /// function permissions rather than caching them.
    /// </summary>
    public bool IsLayoutTabVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ReportDefinition_TabLayout);

    public bool IsUsedItemsTabVisible =>
        Permissions.HasFunctionPermission(BestmixFunctionPermission.ReportDefinition_TabUsedItems);

    /// <summary>
    /// Shown only outside full-screen designing and when both ReportTypeName and DomainTypeName are
    /// non-empty. With no entity, the null-conditional comparisons yield false, so the layout stays
    /// hidden.
    /// </summary>
    public bool LayoutVisible => !IsFullScreenDesigning && Entity?.ReportTypeName.IsNotNullOrEmpty() == true &&
                                 Entity?.DomainTypeName.IsNotNullOrEmpty() == true;

    private bool _isFullScreenDesigning;

    public bool IsFullScreenDesigning
    {
        get => _isFullScreenDesigning;
        set
        {
            if (_isFullScreenDesigning == value) return;
            _isFullScreenDesigning = value;
            // LayoutVisible is derived from this flag, so its change is raised here as well;
            // otherwise bindings to it would go stale.
            OnPropertyChanged(nameof(LayoutVisible));
            OnPropertyChanged(nameof(IsFullScreenDesigning));
        }
    }

    private bool _usedEntitiesVisible;

    public bool UsedEntitiesVisible
    {
        get => _usedEntitiesVisible;
        private set
        {
            if (_usedEntitiesVisible == value) return;
            _usedEntitiesVisible = value;
            OnPropertyChanged(nameof(UsedEntitiesVisible));
        }
    }

    /// <summary>
    /// Set to true while base saving or data-source rebuilding runs and back to false afterwards;
    /// listeners observe both transitions through change notification.
    /// </summary>
    private bool _pushLayoutFlag;

    public bool PushLayoutFlag
    {
        get => _pushLayoutFlag;
        set
        {
            if (_pushLayoutFlag == value) return;
            _pushLayoutFlag = value;
            OnPropertyChanged(nameof(PushLayoutFlag));
        }
    }

    private INorrorelGridContext _usedEntitiesGridContext;

    public INorrorelGridContext UsedEntitiesGridContext
    {
        get => _usedEntitiesGridContext;
        set
        {
            if (Equals(_usedEntitiesGridContext, value)) return;
            _usedEntitiesGridContext = value;
            OnPropertyChanged(nameof(UsedEntitiesGridContext));
        }
    }

    private NorrorelFormContext<FlashReportDefinition> _selectionFormContext;

    public NorrorelFormContext<FlashReportDefinition> SelectionFormContext
    {
        get => _selectionFormContext;
        private set
        {
            if (Equals(_selectionFormContext, value)) return;
            _selectionFormContext = value;
            OnPropertyChanged(nameof(SelectionFormContext));
        }
    }

    private IControlUserSetting _userSettings;

    public IControlUserSetting UserSettings
    {
        get => _userSettings;
        set
        {
            if (Equals(_userSettings, value)) return;
            _userSettings = value;
            OnPropertyChanged(nameof(UserSettings));
        }
    }

    /// <summary>
    /// Set by any data-category checkbox toggle and cleared at the end of CreateReportContext;
    /// TabChanged uses it to decide whether the Layout tab needs fresh report data.
    /// </summary>
    private bool _excludedCategoriesChanged;
    private NorrorelFormContext<FlashReportDefinition> _dataSourceCategoryFormContext;

    public NorrorelFormContext<FlashReportDefinition> DataSourceCategoryFormContext
    {
        get => _dataSourceCategoryFormContext;
        private set
        {
            if (Equals(_dataSourceCategoryFormContext, value)) return;
            _dataSourceCategoryFormContext = value;
            OnPropertyChanged(nameof(DataSourceCategoryFormContext));
        }
    }

    /// <summary>
    /// Constant true, so the data-category form is always visible even when it has no category
    /// fields.
    /// </summary>
    public bool DataSourceCategoryFormVisible => true;

    #region OnLifecycle

    public override async Task OnInitialized()
    {
        await base.OnInitialized();

        // The null-conditional chain hands the extension null when no entity or layout is loaded
        // yet.
        UsedEntitiesGridContext = (Entity?.Layout?.UsedEntities).CreateUsedEntitiesGridContext();
        UserSettings =
            UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.ReportDesigner);
    }

    /// <summary>
    /// Adds preview, full-screen and performance-wizard buttons to group 100, each gated on
    /// HasAccessRead.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);

        buttonGroupsCollection.AddToSpecificGroup(
            100,
            new NorrorelMenuButton(BestmixToken.Button_ReportPreview, NorrorelImage.PrintPreview,
                CommandBuilder.CreateAsync(Preview),
                () => HasAccessRead));
        buttonGroupsCollection.AddToSpecificGroup(
            100,
            new NorrorelMenuButton(BestmixToken.Button_EntityFullScreen,
                BestmixImage.FullScreen, CommandBuilder.CreateAsync(FullScreen), () => HasAccessRead));
        buttonGroupsCollection.AddToSpecificGroup(
            100,
            new NorrorelMenuButton(TokenExtensions.AsToken("Performance testing wizard"),
                BestmixImage.Label, CommandBuilder.CreateAsync(PerformanceTestingWizard), () => HasAccessRead));
    }

    public override async Task OnAfterEntityOpened()
    {
        // New entities, or users without the layout-tab permission, start on General (0); everyone
        // else starts on Layout (1).
        SelectedTabIndex = IsNewlyCreatedEntity || !IsLayoutTabVisible
            ? TabIndexGeneral
            : TabIndexLayout;

        await base.OnAfterEntityOpened();

        // The preview recipe check and the form contexts below read language-dependent entity
        // data; multi-language texts take the current data language themselves
        // (MultiLanguageTextExtensions.GetCurrentDataLanguageId).

        if (Entity.PreviewEntity is ListRecipe recipe)
        {
            // A blocked preview recipe is dropped by setting PreviewEntityId to null when the user
            // may not ignore blocks, so no report data is built from it below.
            if (recipe.BlockedRecipe && !Permissions.HasFunctionPermission(
                    BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                await ExecuteFunction(NorrorelApiFunction.SetForeignKey, Entity,
                    new FunctionArgument()
                        .WithString(nameof(Entity.PreviewEntityId))
                        .WithInt(null));
            }
        }

        // Order matters: the selection form sets ReportTypeLabel and may throw for unsupported
        // domain types before any report data is fetched, and the data source is built before the
        // category form that refers to its categories.
        await CreateSelectionFormContext();

        await CreateReportContext();

        CreateDataSourceCategoryFormContext();

        NotifyOfPropertyChange(() => HeaderFormContext);
    }

    public override async Task<bool> OnBeforeEntitySave()
    {
        // The flag is raised only while the base save runs and reset afterwards; the base result
        // is passed through unchanged.
        PushLayoutFlag = true;
        var result = await base.OnBeforeEntitySave();
        PushLayoutFlag = false;

        return result;
    }

    public override async Task OnAfterEntityClosed()
    {
        await base.OnAfterEntityClosed();

        // Closes a preview window left open so it does not outlive the entity it displays.
        if (_reportPreview != null)
        {
            await _reportPreview.TryCloseAsync();
        }
    }

    public override async Task OnAfterEntityRefreshed()
    {
        await base.OnAfterEntityRefreshed();

        // Re-runs the server-side reference update so used-entity data matches the refreshed
        // entity.
        await UpdateReferencesInReportDefinition();
    }

    #endregion

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<FlashReportDefinition> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        // Adds a read-only, one-way field showing the display value of the definition's sub type.
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, r => r.DomainSubType.DisplayValue, DisplayWidth.Medium)
            .WithIsReadOnly()
            .WithIsOneWayBinding();
    }

    #region CommandBar buttons

    private Task FullScreen()
    {
        // Shows the designer in its own window, then invokes the entity's UpdateDesigner callback,
        // if one is set, so the embedded designer can pick up changes.
        var viewmodel = new FlashReportDesignerFullScreenViewModel(Entity, ReportTypeLabel);
        DialogProvider.ShowWindow(viewmodel, true, this);
        Entity.UpdateDesigner?.Invoke();
        return Task.FromResult(true);
    }

    /// <summary>
    /// Holds the single open preview window; it is non-null only while that window exists.
    /// </summary>
    private ReportViewerViewModel _reportPreview;

    private Task Preview()
    {
        // Opening a second preview while one is open does nothing.
        if (_reportPreview != null) return Task.FromResult(true);

        // The callback handed to the viewer clears the field, which allows a new preview to open
        // afterwards.
        _reportPreview = new ReportViewerViewModel(Entity, false, () =>
        {
            _reportPreview = null;
        });

        DialogProvider.ShowWindow(_reportPreview, false);
        return Task.FromResult(true);
    }

    /// <summary>
    /// Rebuilds Entity.DataSource from server data for the preview entity, or replaces an existing
    /// data source with an empty one when no preview entity is chosen.
    /// </summary>
    private async Task CreateReportContext()
    {
        using var waitCursor = WaitCursor.CreateWaitCursor();
        PushLayoutFlag = true;

        var workingDataSet = new WorkingDataSet(ClientContext);
        var loggedInUser = ApiClient.ListObjectCache.Get<ListUser>(ClientContext.Session.LoggedInUserId, true);

        // All three nutrient selection tables take the working data set's table; a missing
        // forecast list becomes 0.
        var settings = new ConfigurationSettings
        {
            ReportLanguageId = Entity?.ReportLanguageId,
            AnalysisBaseName = BestmixFormulaNutrientValueType.OnProduct.Name,
            NutrientSelectionTableForFormulaId = workingDataSet.NutrientSelectionTableId,
            NutrientSelectionTableForIngredientId = workingDataSet.NutrientSelectionTableId,
            NutrientSelectionTableForProductionOrderId = workingDataSet.NutrientSelectionTableId,
            ForecastListId = workingDataSet.ForecastListId ?? 0,
            CompositionDisplayTypeName = BestmixCompositionDisplayType.InPercent.Name
        };

        if (Entity.PreviewEntityId != null)
        {
            var dataSource = new NorrorelReportDataSource(Entity?.DomainType?.Name,
                NorrorelApplication.CurrentApplication.GetListObjectCache());

            // Requests report data for just the one preview entity, passing the excluded
            // categories and the definition sub type so the server returns matching data.
            var functionResult = await ExecuteFunction(ApiFunction.GetFlashReportData, Entity,
                new GetFlashReportDataArg
                {
                    EntityIds = [Entity.PreviewEntityId.Value],
                    ExcludedDataCategories = Entity.ExcludedDataSourceCategories,
                    Settings = settings,
                    FlashReportDefinitionTypeName = Entity.DomainSubTypeName
                });

            var result =
                functionResult.Result.Json.FromJson<GetFlashReportDataResult>(FlashReportSettings
                    .SerializerSettings);

            // The first entity entry is registered under the recipe token, followed by fixed
            // entries for the working data set, the user, an empty remark and the report
            // parameters.
            dataSource.Add(BestmixDomainType.Recipe.TranslateToken, typeof(FlashReportRecipeDto),
                result.EntityReportData.First());
            dataSource.Add("Working dataset", workingDataSet);
            dataSource.Add("User info", loggedInUser);
            dataSource.Add("Remark", typeof(string), string.Empty);
            dataSource.Add("Report parameters", result.ReportParameters);

            // The report language wins; without one, the working data set's data language is used.
            dataSource.LanguageId = Entity?.ReportLanguageId ?? workingDataSet.DataLanguageId.Value;

            Entity.DataSource = dataSource;
        }
        else
        {
            // When no data source exists yet, it stays null; an existing one is replaced so stale
            // recipe data is not shown.
            if (Entity.DataSource != null)
            {
                // Assign an empty dataset
                Entity.DataSource = new NorrorelReportDataSource(Entity?.DomainType?.Name,
                    NorrorelApplication.CurrentApplication.GetListObjectCache());
            }
        }


        PushLayoutFlag = false;
        // Clearing here means the next Layout tab switch will not rebuild again unless a category
        // is toggled afterwards.
        _excludedCategoriesChanged = false;
    }
    
    /// <summary>
    /// Builds one checkbox per data category for the definition's sub type, preceded by a title;
    /// with no categories the form has no fields.
    /// </summary>
    private void CreateDataSourceCategoryFormContext()
    {
        var ctx = new NorrorelFormContext<FlashReportDefinition>(this);

        var categories = BestmixReportDataSourceCategory
            .GetCategoriesFlashReportDefinitionType(Entity.DomainSubTypeName);

        if (categories.Any())
        {
            ctx.AddFieldTitle(BestmixToken.UILabel_AdditionReportDataCategories, 220);

            foreach (var category in categories)
            {
                // The inverse checkbox reads as checked when the category is not excluded, and it
                // writes the negated value into ExcludedDataSourceCategories under the category
                // name.
                ctx.AddFieldInverseCheckBox(category.TranslateToken,
                    x => x.ExcludedDataSourceCategories[category.Name], (b) =>
                    {
                        _excludedCategoriesChanged = true;
                        return Task.CompletedTask;
                    });
            }
        }

        ctx.DynamicEntity = () => Entity;

        DataSourceCategoryFormContext = ctx;
    }

    /// <summary>
    /// Only the Recipe domain type is supported; for any other type this throws before the language
    /// lookup is added.
    /// </summary>
    private async Task CreateSelectionFormContext()
    {
        var ctx = new NorrorelFormContext<FlashReportDefinition>(this);
        
        if (Entity.DomainTypeName == nameof(BestmixDomainType.Recipe))
        {
            ReportTypeLabel = ReportTypeLabel.Recipe;

            // Lookup candidates must carry read permission, and blocked recipes are also filtered
            // out unless the user may ignore blocks.
            var recipeFilter = new NorrorelFilter<ListRecipe>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                recipeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.BlockedRecipe,
                    NorrorelFilterOperator.Equals,
                    false);
            }

            var recipes = await ApiClient.GetListObjects<ListRecipe>();

            // Picking a recipe rebuilds the report context so the designer shows that recipe's
            // data.
            ctx.AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Recipe, x => (ListRecipe)x.PreviewEntity,
                recipes, recipeFilter, null,
                l => CreateReportContext(), false, false, null, true).WithDisplayWidth(DisplayWidth.Large).WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(Image,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.ReportDefinition
                        .TranslateToken),
                    BestmixToken.UiLabel_SelectRecipeToHaveReportData, this));
        }
        else
        {
            throw new NotImplementedException($"Domain type '{Entity.DomainTypeName}' is not implemented.");
        }

        var langs = await ApiClient.GetListObjects<ListDataLanguage>();
        // Changing the report language first updates the entity and data source, and then
        // refreshes the internal preview.
        ctx.AddFieldForeignKeyLookup(null, this, BestmixToken.Field_ReportLanguage, x => x.ReportLanguage,
            langs, null, NorrorelApiFunction.Nothing, async (l) =>
            {
                await SetReportLanguage(l);
                
                await RefreshPreview();
            });

        ctx.DynamicEntity = () => Entity;

        SelectionFormContext = ctx;
    }

    /// <summary>
    /// Runs the entity's internal preview update synchronously; the awaited completed task adds no
    /// delay.
    /// </summary>
    private async Task RefreshPreview()
    {
        Entity.UpdateInternalPreview();
        await Task.FromResult(true);
    }

    /// <summary>
    /// With no entity nothing happens. A null language leaves ReportLanguageId unchanged but
    /// switches an existing data source to the working data set's data language; for example,
    /// clearing the lookup sets the data source to the working language id.
    /// </summary>
    private Task SetReportLanguage(ListDataLanguage language)
    {
        if (Entity == null) return Task.CompletedTask;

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

    private async Task PerformanceTestingWizard()
    {
        var sharedState = new SharedConfiguration();

        // Only an already saved definition preselects its own id; a new one starts with an empty
        // selection.
        var selected = new SelectedEntitiesForConfiguration(Entity.IsNotNew
            ? new List<int> { Entity.Id }
            : new List<int>(), new List<int>(), false);

        var defaultConf =
            await
                ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.ItemReportRecipes,
                    selected);

        sharedState.Configuration = defaultConf;


        // Both wizard pages share sharedState, so the recipes chosen on the first page feed the
        // report preview on the second.
        var formulaEntityPage = new SelectWithListControlPerfViewModel<ListRecipe>(
            sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true);

        var pages = new List<IWizardPageViewModel>
        {
            formulaEntityPage,
            new ReportPreviewViewModel(sharedState, Entity)
        };

        // The window setting is keyed by the report-definition type and this definition's domain
        // type, with 1400 by 800 as default size.
        var wizardSettings = new WizardSettings(BestmixToken.UILabel_ItemReportEntities, BestmixImage.Report,
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(
                    BestmixDomainType.ReportDefinition.Name,
                    Entity.DomainTypeName
                ), 1400, 800), UserSettingKey.WizardProgressBarIsCollapsed);
        var wizardContext = new WizardContext(pages, wizardSettings);

        await DialogProvider.ShowWizard(wizardContext, this);
    }

    #endregion

    #region Tabs

    /// <summary>
    /// Runs after the selected tab changes. The Layout tab rebuilds report data only for new
    /// entities or after category changes, while the Used entities tab always refreshes references
    /// and rebuilds its grid.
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
            // The flag brackets the server reference update so that the used-entity grid built
            // next reads Entity.Layout after the update has run.
            PushLayoutFlag = true;

            await UpdateReferencesInReportDefinition();
            UsedEntitiesGridContext = Entity.Layout.UsedEntities.CreateUsedEntitiesGridContext();

            PushLayoutFlag = false;
        }
    }

    private async Task UpdateReferencesInReportDefinition()
    {
        await ExecuteFunction(ApiFunction.UpdateReferencesInReportDefinition, Entity);
    }


    /// <summary>
    /// Ten slots, more than the three tabs defined here, hold per-tab error flags.
    /// </summary>
    public bool[] TabErrors { get; } = new bool[10];

    /// <summary>
    /// General maps to header-form fields and Layout to selection-form fields; Used entities and
    /// any other index have no validated fields and return an empty list.
    /// </summary>
    public List<string> GetFieldsOnTab(int tabIndex)
    {
        return tabIndex switch
        {
            TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
            TabIndexLayout => TabValidator.GetBoundFields(SelectionFormContext),
            _ => new List<string>()
        };
    }
    #endregion
}
