/*
 * Drives the post-processing settings page of the multiblend wizard. It builds a form whose fields
 * bind to a shared post-processing state object, and it writes each user choice both into that
 * shared state and into the selected configuration's settings. OnInitialized loads the readable
 * report configurations and the lookup lists, then builds the form. OnActivated re-applies the
 * configuration whenever the shared state holds a different configuration object, and it decides
 * whether sub-recipe actions are shown. OnFinish fetches the full report configurations, runs the
 * shared validity function through the helper, checks required fields and may ask for a reason for
 * change; its return value and SharedState.CanStartPostProcessing decide whether post-processing
 * may start.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.SharedFunctions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using System.Collections.Generic;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Wizard.SendProducts;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Frontend.ViewModels.Dialogs;


namespace Bestmix.Frontend.ViewModels.Wizard.Multiblend
{
    /// <summary>
    /// Acts as the wizard's finishing page through OnFinish, FinishFast and the button texts, and
    /// exposes the form's field errors through FieldErrors. Most state lives in SharedState, which
    /// other wizard pages also see, so values set here carry on after this page.
    /// </summary>
    public sealed class MultiblendPostProcessingSettingsViewModel : WizardPageViewModelBase, IWizardFinisher, IHasFieldErrors
    {
        /// <summary>
        /// Supplies IsCustomerSpecific, which limits the ingredient save-as modes, and runs the
        /// validity function when the wizard finishes.
        /// </summary>
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;

        /// <summary>
        /// Lookup sources that are fetched once while the form is built; the form receives these
        /// lists at that time, so later replacements only reach the bound property, not lookups
        /// already created.
        /// </summary>
        private IList<ListRecipePricelist> _recipePriceLists;
        private IList<ListTag> _allTags;
        private IList<ListTaskDefinition> _taskDefinitions;
        private readonly Configuration _defaultConfiguration;
        /// <summary>
        /// The configuration object that was last applied to SharedState. OnActivated compares it
        /// with SharedState.Configuration by reference, so a new instance with equal content still
        /// triggers a full re-apply.
        /// </summary>
        private Configuration _selectedConfiguration;

        /// <summary>
        /// Holds only the configurations the user may read, because they are requested with the
        /// HasReadPermission filter; the id set gives fast membership tests when configured report
        /// ids are checked against what the user can see.
        /// </summary>
        private IEnumerable<ListConfiguration> _reportConfigurations;
        private HashSet<int> _reportConfigurationIds;
        /// <summary>
        /// Items currently selected in the report and export lookups. They are lightweight list
        /// objects; OnFinish loads the full Configuration for each non-null one by its id.
        /// </summary>
        private ListConfiguration _mainSelectedItemReportConfiguration;
        private ListConfiguration _subSelectedItemReportConfiguration;
        private ListConfiguration _selectedPriceReportConfiguration;
        private ListConfiguration _selectedConsumptionReportConfiguration;
        private ListConfiguration _selectedExportMultiblendConfiguration;


        /// <summary>
        /// Computed once in OnInitialized from the ShowPrices flag and the show-prices function
        /// permission; it decides whether the recipe price fields exist and forces recipe price
        /// saving off when false.
        /// </summary>
        private bool _showProductPrices;
        private ApplicationSettings _applicationSettings;

        public MultiblendPostProcessingSettingsViewModel(
            RecipeMultiblendViewModelHelper viewModelHelper,
            ISharedPostProcessingInfo sharedState,
            Configuration defaultConfiguration)
        {
            _viewModelHelper = viewModelHelper;
            // Only the shared state is checked for null; the helper and default configuration are
            // stored as given.
            SharedState = sharedState ?? throw new System.ArgumentNullException();
            _defaultConfiguration = defaultConfiguration;

            // The page header is set once here from the fixed token; later changes to HeaderToken
            // would not reach Header.
            Header = HeaderToken;
        }

        public ISharedPostProcessingInfo SharedState { get; }

        public NorrorelTranslateToken HeaderToken => BestmixToken.UiLabel_SetPostProcessingSettings;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Settings;

        /// <summary>
        /// Read only while the form is built, so a permission that changes afterwards neither adds
        /// nor removes the send-products checkboxes.
        /// </summary>
        public bool HasFunctionSendProduct
            => Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_SendProducts, false);

        public bool HasFunctionGenerateLabels
            => Permissions.HasFeature(BestmixFeature.CreateDeclaration);

        public IList<ListRecipePricelist> RecipePriceLists
        {
            get => _recipePriceLists;
            set
            {
                // Equals on two lists compares references, so assigning a new list with the same
                // items still raises the change notifications.
                if (Equals(_recipePriceLists, value))
                    return;

                _recipePriceLists = value;
                OnPropertyChanged(nameof(RecipePriceLists));
            }
        }

        public IList<ListTag> AllTags
        {
            get => _allTags;
            set
            {
                if (Equals(_allTags, value))
                    return;

                _allTags = value;
                // AllTagCodes derives from AllTags, so it is notified along with it and a bound
                // tag combo box refreshes its codes.
                OnPropertyChanged(nameof(AllTagCodes));
                OnPropertyChanged(nameof(AllTags));
            }
        }

        /// <summary>
        /// Returns null while AllTags is null; otherwise a new sorted list of tag codes on each
        /// read, e.g. tags coded "b" and "a" give ["a", "b"].
        /// </summary>
        public IList<string> AllTagCodes => AllTags?.Select(x => x.Code).OrderBy(x => x).ToList();

        public IList<ListTaskDefinition> TaskDefinitions
        {
            get => _taskDefinitions;
            set
            {
                if (Equals(_taskDefinitions, value))
                    return;

                _taskDefinitions = value;
                OnPropertyChanged(nameof(TaskDefinitions));
            }
        }

        /// <summary>
        /// Before the form context exists, each read returns a new empty collection, so errors
        /// added or removed at that point are not kept anywhere.
        /// </summary>
        public NorrorelFieldErrors FieldErrors => MultiblendPostProcessingSettingsFormContext?.FieldErrors ?? new NorrorelFieldErrors();

        public INorrorelFormContext MultiblendPostProcessingSettingsFormContext
        {
            get => _multiblendPostProcessingSettingsFormContext;
            private set
            {
                if (Equals(_multiblendPostProcessingSettingsFormContext, value))
                    return;

                _multiblendPostProcessingSettingsFormContext = value;
                // FieldErrors is read through this context, so both are notified when the context
                // is replaced.
                OnPropertyChanged(nameof(FieldErrors));
                OnPropertyChanged(nameof(MultiblendPostProcessingSettingsFormContext));
            }
        }

        /// <summary>
        /// Controls the whole sub-recipe section of the form; the setter also notifies the four
        /// composite visibility properties because each of them combines this flag with a
        /// SharedState flag.
        /// </summary>
        public bool ShowActionsForSubRecipes
        {
            get => _showActionsForSubRecipes;
            private set
            {
                if (_showActionsForSubRecipes == value)
                    return;

                _showActionsForSubRecipes = value;
                OnPropertyChanged(nameof(IsSubGenerateReportsVisible));
                OnPropertyChanged(nameof(IsSubSaveAsIngredientVisible));
                OnPropertyChanged(nameof(IsSubSaveAsIngredientPriceVisible));
                OnPropertyChanged(nameof(IsSubSaveRecipePriceVisible));
                OnPropertyChanged(nameof(ShowActionsForSubRecipes));
            }
        }

        /// <summary>
        /// Each composite is true only when the sub section is shown and its own action is on, e.g.
        /// SubGenerateReports true but ShowActionsForSubRecipes false gives false, which hides and
        /// un-requires the sub report lookup.
        /// </summary>
        public bool IsSubGenerateReportsVisible => ShowActionsForSubRecipes && SharedState.SubGenerateReports;
        public bool IsSubSaveAsIngredientVisible => ShowActionsForSubRecipes && SharedState.SubSaveAsIngredient;
        public bool IsSubSaveAsIngredientPriceVisible => ShowActionsForSubRecipes && SharedState.SubSaveAsIngredientPrice;
        public bool IsSubSaveRecipePriceVisible => ShowActionsForSubRecipes && SharedState.SubSaveRecipePrice;

        /// <summary>
        /// Set from !SharedState.MainSaveProducts when a configuration is applied, so the main
        /// send-products checkbox cannot be changed while products are not saved.
        /// </summary>
        public bool IsMainSendProductsReadOnly
        {
            get => _isMainSendProductsReadOnly;
            private set
            {
                if (_isMainSendProductsReadOnly == value)
                    return;

                _isMainSendProductsReadOnly = value;
                OnPropertyChanged(nameof(IsMainSendProductsReadOnly));
            }
        }

        public bool IsSubSendProductsReadOnly
        {
            get => _isSubSendProductsReadOnly;
            private set
            {
                if (_isSubSendProductsReadOnly == value)
                    return;

                _isSubSendProductsReadOnly = value;
                OnPropertyChanged(nameof(IsSubSendProductsReadOnly));
            }
        }

        /// <summary>
        /// The four mandatory flags come from the configuration's product settings; each setter
        /// also notifies FinishFast because that property is computed from them.
        /// </summary>
        public bool VersionInformationMandatory
        {
            get => _versionInformationMandatory;
            set
            {
                if (_versionInformationMandatory == value)
                    return;

                _versionInformationMandatory = value;
                OnPropertyChanged(nameof(FinishFast));
                OnPropertyChanged(nameof(VersionInformationMandatory));
            }
        }

        public bool ValidFromMandatory
        {
            get => _validFromMandatory;
            set
            {
                if (_validFromMandatory == value)
                    return;

                _validFromMandatory = value;
                OnPropertyChanged(nameof(FinishFast));
                OnPropertyChanged(nameof(ValidFromMandatory));
            }
        }

        public bool ValidTillMandatory
        {
            get => _validTillMandatory;
            set
            {
                if (_validTillMandatory == value)
                    return;

                _validTillMandatory = value;
                OnPropertyChanged(nameof(FinishFast));
                OnPropertyChanged(nameof(ValidTillMandatory));
            }
        }

        public bool TagsMandatory
        {
            get => _tagsMandatory;
            set
            {
                if (_tagsMandatory == value)
                    return;

                _tagsMandatory = value;
                OnPropertyChanged(nameof(FinishFast));
                OnPropertyChanged(nameof(TagsMandatory));
            }
        }

        /// <summary>
        /// Plain notifying selections for the lookups; the matching handlers also copy the id into
        /// the configuration settings and clear the field's error.
        /// </summary>
        public ListConfiguration MainSelectedItemReportConfiguration
        {
            get => _mainSelectedItemReportConfiguration;
            set
            {
                if (Equals(_mainSelectedItemReportConfiguration, value))
                    return;

                _mainSelectedItemReportConfiguration = value;
                OnPropertyChanged(nameof(MainSelectedItemReportConfiguration));
            }
        }

        public ListConfiguration SubSelectedItemReportConfiguration
        {
            get => _subSelectedItemReportConfiguration;
            set
            {
                if (Equals(_subSelectedItemReportConfiguration, value))
                    return;

                _subSelectedItemReportConfiguration = value;
                OnPropertyChanged(nameof(SubSelectedItemReportConfiguration));
            }
        }

        public ListConfiguration SelectedPriceReportConfiguration
        {
            get => _selectedPriceReportConfiguration;
            set
            {
                if (Equals(_selectedPriceReportConfiguration, value))
                    return;

                _selectedPriceReportConfiguration = value;
                OnPropertyChanged(nameof(SelectedPriceReportConfiguration));
            }
        }

        public ListConfiguration SelectedConsumptionReportConfiguration
        {
            get => _selectedConsumptionReportConfiguration;
            set
            {
                if (Equals(_selectedConsumptionReportConfiguration, value))
                    return;

                _selectedConsumptionReportConfiguration = value;
                OnPropertyChanged(nameof(SelectedConsumptionReportConfiguration));
            }
        }

        public ListConfiguration SelectedExportMultiblendConfiguration
        {
            get => _selectedExportMultiblendConfiguration;
            set
            {
                if (Equals(_selectedExportMultiblendConfiguration, value))
                    return;

                _selectedExportMultiblendConfiguration = value;
                OnPropertyChanged(nameof(SelectedExportMultiblendConfiguration));
            }
        }

        /// <summary>
        /// Must run before the first activation: it fills _showProductPrices, _reportConfigurations
        /// and _reportConfigurationIds, which ApplyNewConfiguration and the form-building code both
        /// read.
        /// </summary>
        public override async Task OnInitialized()
        {
            _showProductPrices = ShowPrices && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices, false);
            _applicationSettings = new ApplicationSettings(ApplicationServices.ClientContext);
            // The readable configurations of every composed type are loaded at once; each lookup
            // later narrows them with its own composed-type filter.
            _reportConfigurations = await ApiClient.GetListObjects<ListConfiguration>(new ApiFilter() { { "HasReadPermission", "true" } }, false);
            _reportConfigurationIds = _reportConfigurations.Select(x => x.Id).ToHashSet();

            // Valid-from starts as the current local time each time the page is initialised,
            // before the form binds to it.
            SharedState.ValidFromLocal = DateTime.Now;
            // Building the form also loads the lookup lists and reads
            // SharedState.Configuration.Settings, so a configuration must already be present in
            // the shared state here.
            MultiblendPostProcessingSettingsFormContext = await CreateMultiblendPostProcessingSettingsFormContext();
        }

        public override async Task OnActivated()
        {
            // On the first activation _selectedConfiguration is null, so any configuration in the
            // shared state is applied; afterwards it is applied only when another object instance
            // has been put there.
            if (!ReferenceEquals(SharedState.Configuration, _selectedConfiguration))
            {
                await ApplyNewConfiguration();
                // Recorded only after the apply finishes, so a failed apply leaves the old
                // reference and the next activation tries again.
                _selectedConfiguration = SharedState.Configuration;
            }

            // The sub-section visibility is recomputed only when another page has flagged pending
            // changes, and the flag is reset at the end so the work is not repeated on every
            // activation.
            if (SharedState.HasPendingChanges)
            {
                // Uses the configuration applied just above, reading the entity ids of its main
                // object collection.
                var entityIds = _selectedConfiguration.GetEntityIdCollection(Bestmix.Domain.Enums.ConfigurationObjectIndex.Main).EntityIds.ToHashSet();
                // Flattens the included-recipe ids of every main recipe into one set, regardless
                // of which main recipe included them.
                var used = SharedState.IncludedRecipesByMainRecipeId.SelectMany(x => x.Value).ToHashSet();
                // Sub actions are shown when at least one main entity is itself included by some
                // recipe, e.g. main ids {3, 7} with included ids {7, 9} share 7, so show is true;
                // with included ids {9} it stays false.
                bool show = entityIds.Any(id => used.Contains(id));
                ShowActionsForSubRecipes = show;
                // The setter notifies only when the value changes, so these explicit notifications
                // refresh the sub-section bindings even when the flag stays the same but the
                // SharedState sub flags behind the composites have changed.
                NotifyOfPropertyChange(nameof(ShowActionsForSubRecipes));
                NotifyOfPropertyChange(nameof(IsSubGenerateReportsVisible));
                NotifyOfPropertyChange(nameof(IsSubSaveAsIngredientVisible));
                NotifyOfPropertyChange(nameof(IsSubSaveAsIngredientPriceVisible));
                NotifyOfPropertyChange(nameof(IsSubSaveRecipePriceVisible));
                SharedState.HasPendingChanges = false;
            }
        }

        /// <summary>
        /// Fetches the lookup lists, forces recipe price saving off where it is not allowed, then
        /// adds fields in display order: main reports and export, main recipe actions, sub-recipe
        /// actions, actions after post-processing, then product settings. Bindings are rooted at
        /// this view model, so most paths go through SharedState.
        /// </summary>
        private async Task<INorrorelFormContext> CreateMultiblendPostProcessingSettingsFormContext()
        {
            var ctx = new NorrorelFormContext<MultiblendPostProcessingSettingsViewModel>();

            RecipePriceLists = await ApiClient.GetListObjects<ListRecipePricelist>();
            AllTags = await ApiClient.GetListObjects<ListTag>();
            TaskDefinitions = await ApiClient.GetListObjects<ListTaskDefinition>();

            // Recipe price lists are offered only where the user has update permission, because
            // prices will be written to them.
            var recipePricelistsFilter = new NorrorelFilter<ListRecipePricelist>(
                NorrorelBooleanOperator.And,
                new INorrorelFilter[]
                {
                    new NorrorelFilter<ListRecipePricelist>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equals, true)
                });

            var taskDefinitionFilter = new NorrorelFilter<ListTaskDefinition>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);

            // The four configuration filters narrow the one list of readable configurations to the
            // composed type each lookup needs: item reports, price reports, consumption reports
            // and multiblend exports.
            var itemReportFilter = new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.Equals, BestmixConfigurationComposedType.ItemReportProducts);

            var priceReportFilter = new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.Equals, BestmixConfigurationComposedType.ListReportRecipePrices);

            var consumptionReportFilter = new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.Equals, BestmixConfigurationComposedType.MultiblendProjectMaterialConsumptionReport);

            var exportMultiblendFilter = new NorrorelFilter<ListConfiguration>(x => x.ConfigurationComposedTypeName, NorrorelFilterOperator.Equals, BestmixConfigurationComposedType.ExportMultiblendProjects);

            var ingredientPricelist = await ApiClient.GetListObjects<ListIngredientPricelist>();

            var ingredientPricelistsFilter = new NorrorelFilter<ListIngredientPricelist>(
                NorrorelBooleanOperator.And,
                new INorrorelFilter[]
                {
                    new NorrorelFilter<ListRecipePricelist>(x => x.HasUpdatePermission, NorrorelFilterOperator.Equals, true)
                });

            // Two separate lists are fetched so that each enum lookup gets its own copy; the
            // customer-specific mode is removed from both unless the helper reports a
            // customer-specific context.
            var analysisModes = BestmixIngredientSaveAs.GetAll();
            var priceModes = BestmixIngredientSaveAs.GetAll();
            if (!_viewModelHelper.IsCustomerSpecific)
            {
                analysisModes.Remove(BestmixIngredientSaveAs.CustomerSpecific);
                priceModes.Remove(BestmixIngredientSaveAs.CustomerSpecific);
            }

            // Main recipe price saving is switched off and its list and save-products settings
            // cleared when prices may not be shown, or when the configured price list cannot be
            // updated, e.g. a list id is set but HasUpdatePermission is false.
            if (!_showProductPrices || (SharedState.Configuration.Settings.PPMBRecipePriceListId.HasValue && !SharedState.Configuration.Settings.PPMBRecipePriceList.HasUpdatePermission))
            {
                SharedState.MainSaveRecipePrice = false;
                SharedState.Configuration.Settings.PPMBRecipePriceListId = null;
                SharedState.Configuration.Settings.PPMBRecipeSaveProducts = false;
            }

            // Same rule for sub recipes, applied to the sub-recipe price list settings
            // independently of the main ones.
            if (!_showProductPrices || (SharedState.Configuration.Settings.PPMBSubRecipePriceListId.HasValue && !SharedState.Configuration.Settings.PPMBSubRecipePriceList.HasUpdatePermission))
            {
                SharedState.SubSaveRecipePrice = false;
                SharedState.Configuration.Settings.PPMBSubRecipePriceListId = null;
                SharedState.Configuration.Settings.PPMBSubRecipeSaveProducts = false;
            }

            // Copies the configured price lists into shared state through the same handlers the
            // lookups use, so the shared list, its numeric id and the setting's id stay consistent
            // from the start.
            await SetMainRecipePriceList(SharedState.Configuration.Settings.PPMBRecipePriceList);
            await SetSubRecipePriceList(SharedState.Configuration.Settings.PPMBSubRecipePriceList);

            // Each checkbox binds to a SharedState flag and passes a handler that writes the same
            // value into the configuration settings, so the choice is kept with the configuration.
            ctx.AddFieldCheckBox(
                BestmixToken.UILabel_GenerateRecipePricesReport,
                x => x.SharedState.MainGeneratePricesReport,
                MainGeneratePriceReportsChanged);

            // The visibility and requirement lambdas read the flag's current value rather than a
            // value fixed at build time, so this lookup appears and becomes required only while
            // the price report checkbox is ticked.
            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    BestmixToken.Field_ReportConfiguration,
                    x => x.SelectedPriceReportConfiguration,
                    _reportConfigurations,
                    priceReportFilter,
                    additionalOnSelectItemChanged: SetRecipePriceReportConfiguration)
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => SharedState.MainGeneratePricesReport)
                .WithDynamicIsVisible(() => SharedState.MainGeneratePricesReport);

            ctx.AddFieldCheckBox(
                BestmixToken.UILabel_GenerateConsumptionReport,
                x => x.SharedState.MainGenerateConsumptionReport,
                MainGenerateConsumptionReportsChanged);

            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    BestmixToken.Field_ReportConfiguration,
                    x => x.SelectedConsumptionReportConfiguration,
                    _reportConfigurations,
                    consumptionReportFilter,
                    additionalOnSelectItemChanged: SetRecipeConsumptionReportConfiguration)
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => SharedState.MainGenerateConsumptionReport)
                .WithDynamicIsVisible(() => SharedState.MainGenerateConsumptionReport);

            ctx.AddFieldCheckBox(
                BestmixToken.UiLabel_ExportMultiblendProject,
                x => x.SharedState.ExportMultiblendProject,
                ExportMultiblendChanged);

            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    BestmixToken.Field_ExportConfiguration,
                    x => x.SelectedExportMultiblendConfiguration,
                    _reportConfigurations,
                    exportMultiblendFilter,
                    additionalOnSelectItemChanged: SetExportMultiblendConfiguration)
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => SharedState.ExportMultiblendProject)
                .WithDynamicIsVisible(() => SharedState.ExportMultiblendProject);

            // The main recipe actions section starts here; unlike the sub section, it is always
            // visible.
            ctx.AddFieldLabel(BestmixToken.UILabel_ActionsForRecipes)
                .WithShowLabelAsBold();

            // Read-only and one-way, so this only displays whether products are saved and the user
            // cannot change it here.
            ctx.AddFieldCheckBox(BestmixToken.Field_SaveProducts, x => x.SharedState.MainSaveProducts)
                .WithIsReadOnly()
                .WithIsOneWayBinding();

            // The labels and send-products checkboxes are added only when the matching feature or
            // function permission exists at build time.
            if (HasFunctionGenerateLabels)
                ctx.AddFieldCheckBox(
                    PostProcessingAction.GenerateLabels.TranslateToken,
                    x => x.SharedState.MainGenerateLabels,
                    MainGenerateLabelsChanged
                );

            if (HasFunctionSendProduct)
                ctx.AddFieldCheckBox(
                    PostProcessingAction.SendProducts.TranslateToken,
                    x => x.SharedState.MainSendProducts,
                    MainSendProductsChanged
                )
                .WithDynamicIsReadOnly(() => IsMainSendProductsReadOnly);

            ctx.AddFieldCheckBox(
                BestmixToken.UILabel_GenerateProductItemReports,
                x => x.SharedState.MainGenerateReports,
                MainGenerateReportsChanged);

            // The item report lookup is required and visible only while item reports are generated
            // for main recipes.
            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    BestmixToken.Field_ReportConfiguration,
                    x => x.MainSelectedItemReportConfiguration,
                    _reportConfigurations,
                    itemReportFilter,
                    additionalOnSelectItemChanged: MainSetRecipeItemReportConfiguration)
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => SharedState.MainGenerateReports)
                .WithDynamicIsVisible(() => SharedState.MainGenerateReports);

            // Auto-print changes also copy the saved-products flag into the configuration, through
            // MainEnsureProductsAreSavedWhenPrinting.
            ctx.AddFieldCheckBox(
                    BestmixToken.Field_AutoPrintReport,
                    x => x.SharedState.MainAutoPrintReport,
                    MainAutoPrintReportChanged)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixImage.PostProcessing,
                        BestmixToken.Field_PrintReportsWhenFinishingInfo,
                        BestmixToken.Field_AutoPrintReport_Info,
                        this));

            ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_SaveAsIngredient,
                    x => x.SharedState.MainSaveAsIngredient,
                    MainSaveIngredientsChanged)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.Information,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_SaveAsIngredient),
                        BestmixToken.Tooltip_SaveAsIngredient,
                        this));

            // The analysis, price and price-mode fields below are all gated on
            // MainSaveAsIngredient, with deeper indentation marking them as part of the
            // save-as-ingredient choice.
            ctx.AddFieldLabel(BestmixToken.UILabel_Analysis)
                .WithIndentation(25d)
                .WithDynamicIsVisible(() => SharedState.MainSaveAsIngredient);

            ctx.AddFieldEnumLookup(
                    BestmixToken.Field_SaveIngredientAnalysis,
                    x => x.SharedState.PPMBAnalysisModeName,
                    analysisModes,
                    MainMBAnalysisModeChanged, DisplayWidth.Auto)
                .WithIndentation(50d)
                .WithDynamicIsVisible(() => SharedState.MainSaveAsIngredient);

            ctx.AddFieldLabel(BestmixToken.UiLabel_Prices)
                .WithIndentation(25d)
                .WithDynamicIsVisible(() => SharedState.MainSaveAsIngredient);

            ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_SavePrice,
                    x => x.SharedState.MainSaveAsIngredientPrice,
                    MainSaveAsIngredientPricesChanged)
                .WithIndentation(50d)
                .WithDynamicIsVisible(() => SharedState.MainSaveAsIngredient);

            // The price list is visible whenever saving as ingredient is on, but required only
            // when saving the ingredient price is also on.
            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    BestmixToken.Field_Pricelist,
                    x => x.SharedState.MainSaveAsIngredientPriceList,
                    ingredientPricelist,
                    ingredientPricelistsFilter,
                    additionalOnSelectItemChanged: MainSaveAsIngredientPriceListChanged)
                .WithDynamicIsRequired(() => SharedState.MainSaveAsIngredientPrice)
                .WithIndentation(50d)
                .WithDynamicIsVisible(() => SharedState.MainSaveAsIngredient);

            ctx.AddFieldEnumLookup(
                    BestmixToken.Field_SaveIngredientPrice,
                    x => x.SharedState.PPMBPriceModeName,
                    priceModes,
                    MainMBPriceModeChanged, DisplayWidth.Auto)
                .WithIndentation(50d)
                .WithDynamicIsVisible(() => SharedState.MainSaveAsIngredient);

            // Recipe price fields exist only when prices may be shown; without them the flags stay
            // false because they were forced off above.
            if (_showProductPrices)
            {
                ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_SaveProductPrice,
                    x => x.SharedState.MainSaveRecipePrice,
                    MainSaveRecipePrice);

                ctx.AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_RecipePricelist,
                        x => x.SharedState.MainRecipePriceList,
                        RecipePriceLists,
                        recipePricelistsFilter,
                        additionalOnSelectItemChanged: SetMainRecipePriceList)
                    .WithIndentation(25d)
                    .WithDynamicIsRequired(() => SharedState.MainSaveRecipePrice)
                    .WithDynamicIsVisible(() => SharedState.MainSaveRecipePrice);
            }

            // The sub-recipe section repeats the main actions with sub flags; every field is
            // hidden unless ShowActionsForSubRecipes is true.
            ctx.AddFieldLabel(BestmixToken.UILabel_ActionsForSubrecipes)
                .WithDynamicIsVisible(() => ShowActionsForSubRecipes)
                .WithShowLabelAsBold();

            ctx.AddFieldCheckBox(BestmixToken.Field_SaveProducts, x => x.SharedState.SubSaveProducts)
                .WithIsReadOnly()
                .WithIsOneWayBinding()
                .WithDynamicIsVisible(() => ShowActionsForSubRecipes);

            if (HasFunctionGenerateLabels)
                ctx.AddFieldCheckBox(
                        BestmixToken.UILabel_GenerateLabels,
                        x => x.SharedState.SubGenerateLabels,
                        SubGenerateLabelsChanged)
                    .WithDynamicIsVisible(() => ShowActionsForSubRecipes);

            if (HasFunctionSendProduct)
                ctx.AddFieldCheckBox(
                        PostProcessingAction.SendProducts.TranslateToken,
                        x => x.SharedState.SubSendProducts,
                        SubSendProductsChanged)
                    .WithDynamicIsReadOnly(() => IsSubSendProductsReadOnly)
                    .WithDynamicIsVisible(() => ShowActionsForSubRecipes);

            ctx.AddFieldCheckBox(
                    BestmixToken.UILabel_GenerateProductItemReports,
                    x => x.SharedState.SubGenerateReports,
                    SubGenerateReportsChanged)
                .WithDynamicIsVisible(() => ShowActionsForSubRecipes);

            // Required and visible follow IsSubGenerateReportsVisible, so a hidden sub section
            // never makes this lookup required.
            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    BestmixToken.Field_ReportConfiguration,
                    x => x.SubSelectedItemReportConfiguration,
                    _reportConfigurations,
                    itemReportFilter,
                    additionalOnSelectItemChanged: SubSetRecipeItemReportConfiguration)
                .WithIndentation(25d)
                .WithDynamicIsRequired(() => IsSubGenerateReportsVisible)
                .WithDynamicIsVisible(() => IsSubGenerateReportsVisible);

            ctx.AddFieldCheckBox(
                    BestmixToken.Field_AutoPrintReport,
                    x => x.SharedState.SubAutoPrintReport,
                    SubAutoPrintReportChanged)
                .WithDynamicIsVisible(() => ShowActionsForSubRecipes)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        BestmixImage.PostProcessing,
                        BestmixToken.Field_PrintReportsWhenFinishingInfo,
                        BestmixToken.Field_AutoPrintReport_Info,
                        this));

            ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_SaveAsIngredient,
                    x => x.SharedState.SubSaveAsIngredient,
                    SubSaveIngredientsChanged)
                .WithDynamicIsVisible(() => ShowActionsForSubRecipes)
                .WithInformationTokenDialogCommand(
                    FieldInformationDialogViewModel.CreateDialogCommand(
                        NorrorelImage.Information,
                        BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.UiLabel_SaveAsIngredient),
                        BestmixToken.Tooltip_SaveAsIngredient,
                        this));

            // Sub ingredient fields are gated on IsSubSaveAsIngredientVisible, which also needs
            // the sub section to be shown, unlike the main fields gated on the flag alone.
            ctx.AddFieldLabel(BestmixToken.UILabel_Analysis)
                .WithIndentation(25d)
                .WithDynamicIsVisible(() => IsSubSaveAsIngredientVisible);

            ctx.AddFieldEnumLookup(
                    BestmixToken.Field_SaveIngredientAnalysis,
                    x => x.SharedState.PPMBSubAnalysisModeName,
                    analysisModes,
                    SubMBAnalysisModeChanged, DisplayWidth.Auto)
                .WithDynamicIsVisible(() => IsSubSaveAsIngredientVisible)
                .WithIndentation(50d);

            ctx.AddFieldLabel(BestmixToken.UiLabel_Prices)
                .WithIndentation(25d)
                .WithDynamicIsVisible(() => IsSubSaveAsIngredientVisible);

            ctx.AddFieldCheckBox(
                    BestmixToken.UiLabel_SavePrice,
                    x => x.SharedState.SubSaveAsIngredientPrice,
                    SubSaveAsIngredientPricesChanged)
                .WithDynamicIsVisible(() => IsSubSaveAsIngredientVisible)
                .WithIndentation(50d);

            // Visible with save-as-ingredient, but required only while saving the sub ingredient
            // price is visible as well.
            ctx.AddFieldForeignKeyLookup(
                    null,
                    this,
                    BestmixToken.Field_Pricelist,
                    x => x.SharedState.SubSaveAsIngredientPriceList,
                    ingredientPricelist,
                    ingredientPricelistsFilter,
                    additionalOnSelectItemChanged: SubSaveAsIngredientPriceListChanged)
                .WithDynamicIsVisible(() => IsSubSaveAsIngredientVisible)
                .WithDynamicIsRequired(() => IsSubSaveAsIngredientPriceVisible)
                .WithIndentation(50d);

            ctx.AddFieldEnumLookup(
                    BestmixToken.Field_SaveIngredientPrice,
                    x => x.SharedState.PPMBSubPriceModeName,
                    priceModes,
                    SubMBPriceModeChanged, DisplayWidth.Auto)
                .WithDynamicIsVisible(() => IsSubSaveAsIngredientVisible)
                .WithIndentation(50d);

            if (_showProductPrices)
            {
                ctx.AddFieldCheckBox(
                        BestmixToken.UiLabel_SaveProductPrice,
                        x => x.SharedState.SubSaveRecipePrice,
                        SubSaveRecipePrice)
                    .WithDynamicIsVisible(() => ShowActionsForSubRecipes);

                ctx.AddFieldForeignKeyLookup(
                        null,
                        this,
                        BestmixToken.Field_RecipePricelist,
                        x => x.SharedState.SubRecipePriceList,
                        RecipePriceLists,
                        recipePricelistsFilter,
                        additionalOnSelectItemChanged: SetSubRecipePriceList)
                    .WithIndentation(25d)
                    .WithDynamicIsRequired(() => IsSubSaveRecipePriceVisible)
                    .WithDynamicIsVisible(() => IsSubSaveRecipePriceVisible);
            }

            // The remaining fields apply to the whole run, not to main or sub recipes, so none of
            // them depend on the sub-section flag.
            ctx.AddFieldLabel(BestmixToken.UILabel_ActionsAfterPostProcessing)
                .WithShowLabelAsBold();

            ctx.AddFieldForeignKeyLookup(
                null,
                this,
                BestmixDomainType.TaskDefinition.TranslateToken,
                x => x.SharedState.TaskAfterPP,
                TaskDefinitions,
                taskDefinitionFilter,
                additionalOnSelectItemChanged: SetTaskDefinition);

            ctx.AddFieldCheckBox(
                BestmixToken.UiLabel_SetValidTillDateForPreviousProductVersion,
                x => x.SharedState.SetValidTillDateForPreviousProductVersion,
                UpdateSetValidTilLDateForPreviousProductVersion);

            ctx.AddFieldLabel(BestmixToken.UiLabel_Settings)
                .WithShowLabelAsBold();

            // Lists every product activation type; the selection is written to shared state and
            // settings by SetProductActivationType.
            ctx.AddFieldEnumLookup(
                BestmixToken.Field_ActivateNewProduct,
                x => x.SharedState.PostProcessingProductActivationTypeName,
                BestmixProductActivationType.GetAll(),
                arg => SetProductActivationType(arg), DisplayWidth.Auto);

            // Version information, valid-from, valid-till and tags get fixed keys and are required
            // only while the matching mandatory flag is on.
            ctx.AddFieldMultiLanguage(
                    NorrorelTranslateToken.Field_VersionInformation,
                    x => x.SharedState.VersionInformation)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.VersionInformation)
                .WithDynamicIsRequired(() => VersionInformationMandatory);

            ctx.AddFieldDateTime(
                    BestmixToken.Field_ValidFrom,
                    x => x.SharedState.ValidFromLocal, DisplayWidth.Auto)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ValidFrom)
                .WithDynamicIsRequired(() => ValidFromMandatory);

            ctx.AddFieldDateTime(
                    BestmixToken.Field_ValidTill,
                    x => x.SharedState.ValidTillLocal, DisplayWidth.Auto)
                .WithKey(FormFieldKeys.FormulaFormFieldKey.ValidTill)
                .WithDynamicIsRequired(() => ValidTillMandatory);

            // The tags field exists only when product tags are enabled in the application
            // settings.
            if (_applicationSettings.UseProductTags)
            {
                // The tag folder comes from the user's stored setting when present, otherwise from
                // the application default.
                var folderId = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProduct_ProductTagFolderId.Name).FromJson<int?>() ?? _applicationSettings.DefaultProductTagFolderId;

                // Create permission is checked against a tag placed in that folder; when both
                // sources give no folder, folder id 0 is used.
                var hasCreateTagPermission = Permissions.HasDataPermission(new Tag { FolderId = folderId.GetValueOrDefault() }, EntityPermission.Create);

                // New tags may be created only with both the general tag create permission and the
                // folder-level one; edits are handed to the shared tag helper together with all
                // tags and the linked tags.
                ctx
                    .AddFieldTokenEditComboBox(
                        BestmixDomainType.Tag.TranslateTokenPlural,
                        x => x.SharedState.LinkedTagCodes,
                        DisplayWidth.W600,
                        itemsSource: () => AllTagCodes,
                        onFieldUserEditing: x => SharedProductTagsViewModelHelper.OnTagEdited(x, AllTags, SharedState.LinkedTags))
                    .WithAllowCreateNew(Permissions.HasPermissionForGivenDomainType(BestmixDomainType.Tag, EntityPermission.Create) && hasCreateTagPermission)
                    .WithKey(FormFieldKeys.FormulaFormFieldKey.Tags)
                    .WithDynamicIsRequired(() => TagsMandatory);
            }

            // Sets this view model as the form's entity, which is what the binding expressions are
            // evaluated against.
            ctx.Entity = this;

            return ctx;
        }

        /// <summary>
        /// Copies the new configuration's settings into shared state and loads full report
        /// configurations for the ids it references. Report ids are used only if they are among the
        /// configurations the user may read.
        /// </summary>
        private async Task ApplyNewConfiguration()
        {
            SharedState.MainSendProducts = SharedState.Configuration.Settings.PPMBRecipeSendProducts;

            if (SharedState.Configuration.Settings.RecipeReportDefinitionId.HasValue &&
                _reportConfigurationIds.Contains(SharedState.Configuration.Settings.RecipeReportDefinitionId.Value))
            {
                // The full item report configuration is fetched only when shared state does not
                // already hold one with the same id, so reapplying an unchanged id keeps the
                // current auto-print choice and selection.
                var expectedId = SharedState.MainReportConfiguration?.Id;
                if (expectedId != SharedState.Configuration.Settings.RecipeReportDefinitionId)
                {
                    int configId = SharedState.Configuration.Settings.RecipeReportDefinitionId.Value;

                    // First is safe here because the id was just found in _reportConfigurationIds,
                    // which was built from the same list.
                    MainSelectedItemReportConfiguration = _reportConfigurations.First(x => x.Id == configId);

                    // Lightweight DTO does not include the data required to show the report configuration (print options), so get the full.
                    var reportConfiguration = await ApiClient.Get<Configuration>(configId);
                    // Auto-print starts from the report configuration's own setting whenever a new
                    // item report is loaded.
                    SharedState.MainAutoPrintReport = reportConfiguration.Settings.AutoPrintReport;

                    SharedState.MainReportConfiguration = reportConfiguration;
                }
            }
            else
            {
                // A missing or unreadable item report id clears both the report and auto-print in
                // shared state.
                SharedState.MainAutoPrintReport = false;
                SharedState.MainReportConfiguration = null;
            }

            // The id's Value is read once the configuration object is present, so the object and
            // its id are expected to be set together. These lookups have no else branch; OnFinish
            // reloads all report configurations from the current selections anyway.
            if (SharedState.Configuration.Settings.RecipePricesReportConfiguration is not null && _reportConfigurationIds.Contains(SharedState.Configuration.Settings.RecipePricesReportConfigurationId.Value))
            {
                int configId = SharedState.Configuration.Settings.RecipePricesReportConfigurationId.Value;

                SelectedPriceReportConfiguration = _reportConfigurations.First(x => x.Id == configId);
                var reportConfiguration = await ApiClient.Get<Configuration>(configId);

                SharedState.MainPriceReportConfiguration = reportConfiguration;
            }

            if (SharedState.Configuration.Settings.RecipeConsumptionReportConfiguration is not null && _reportConfigurationIds.Contains(SharedState.Configuration.Settings.RecipeConsumptionReportConfigurationId.Value))
            {
                int configId = SharedState.Configuration.Settings.RecipeConsumptionReportConfigurationId.Value;

                SelectedConsumptionReportConfiguration = _reportConfigurations.First(x => x.Id == configId);
                var reportConfiguration = await ApiClient.Get<Configuration>(configId);

                SharedState.MainConsumptionReportConfiguration = reportConfiguration;
            }

            SharedState.MainGenerateLabels = SharedState.Configuration.Settings.PPMBRecipeGenerateLabels;
            SharedState.MainGenerateReports = SharedState.Configuration.Settings.PPMBRecipeGenerateReports;
            SharedState.MainGeneratePricesReport = SharedState.Configuration.Settings.PPMBRecipeGeneratePricesReport;
            SharedState.MainGenerateConsumptionReport = SharedState.Configuration.Settings.PPMBRecipeGenerateConsumptionReport;
            // Recipe price saving can only be on when prices may be shown, whatever the
            // configuration says.
            SharedState.MainSaveRecipePrice = _showProductPrices && SharedState.Configuration.Settings.PPMBSaveRecipePrice;
            SharedState.MainSaveAsIngredient = SharedState.Configuration.Settings.PPMBSaveAsIngredient;
            SharedState.MainSaveAsIngredientPrice = SharedState.Configuration.Settings.PPMBSaveAsIngredientPrice;
            SharedState.MainSaveAsIngredientPriceList = SharedState.Configuration.Settings.PPMBSaveAsIngredientPriceList;
            // A missing price list id becomes 0 in shared state, while the list object itself may
            // be null.
            SharedState.MainSaveAsIngredientPriceListId = SharedState.Configuration.Settings.PPMBSaveAsIngredientPriceListId ?? 0;
            // Runs after the flags above are copied, so the save-products setting follows the
            // auto-print state just loaded.
            MainEnsureProductsAreSavedWhenPrinting();
            // Send products stays editable only when products are saved for main recipes.
            IsMainSendProductsReadOnly = !SharedState.MainSaveProducts;

            SharedState.SubSendProducts = SharedState.Configuration.Settings.PPMBSubRecipeSendProducts;

            // Same id-match rule as for the main item report, applied to the sub recipe report and
            // auto-print.
            if (SharedState.Configuration.Settings.SubRecipeReportDefinitionId.HasValue &&
                _reportConfigurationIds.Contains(SharedState.Configuration.Settings.SubRecipeReportDefinitionId.Value))
            {
                var expectedId = SharedState.SubReportConfiguration?.Id;
                if (expectedId != SharedState.Configuration.Settings.SubRecipeReportDefinitionId)
                {
                    var configId = SharedState.Configuration.Settings.SubRecipeReportDefinitionId.Value;
                    SubSelectedItemReportConfiguration = _reportConfigurations.First(x => x.Id == configId);
                    var reportConfiguration = await ApiClient.Get<Configuration>(configId);
                    SharedState.SubAutoPrintReport = reportConfiguration.Settings.AutoPrintReport;
                    SharedState.SubReportConfiguration = reportConfiguration;
                }
            }
            else
            {
                SharedState.SubAutoPrintReport = false;
                SharedState.SubReportConfiguration = null;
            }

            SharedState.SubGenerateLabels = SharedState.Configuration.Settings.PPMBSubRecipeGenerateLabels;
            SharedState.SubGenerateReports = SharedState.Configuration.Settings.PPMBSubRecipeGenerateReports;
            SharedState.SubSaveRecipePrice = _showProductPrices && SharedState.Configuration.Settings.PPMBSaveSubRecipePrice;
            SharedState.SubSaveAsIngredient = SharedState.Configuration.Settings.PPMBSubSaveAsIngredient;
            SharedState.SubSaveAsIngredientPrice = SharedState.Configuration.Settings.PPMBSubSaveAsIngredientPrice;

            SharedState.SubSaveAsIngredientPriceList = SharedState.Configuration.Settings.PPMBSubSaveAsIngredientPriceList;
            SharedState.SubSaveAsIngredientPriceListId = SharedState.Configuration.Settings.PPMBSubSaveAsIngredientPriceListId ?? 0;
            SubEnsureProductsAreSavedWhenPrinting();
            // Mode names are normalised through GetIngredientSaveAsMode, so a missing or
            // disallowed mode becomes the general mode.
            SharedState.PPMBSubAnalysisModeName = GetIngredientSaveAsMode(SharedState.Configuration.Settings.PPMBSubAnalysisModeName);
            SharedState.PPMBSubPriceModeName = GetIngredientSaveAsMode(SharedState.Configuration.Settings.PPMBSubPriceModeName);

            SharedState.PPMBAnalysisModeName = GetIngredientSaveAsMode(SharedState.Configuration.Settings.PPMBAnalysisModeName);
            SharedState.PPMBPriceModeName = GetIngredientSaveAsMode(SharedState.Configuration.Settings.PPMBPriceModeName);

            IsSubSendProductsReadOnly = !SharedState.SubSaveProducts;

            // When the configuration names no activation type, products take the setting from the
            // product master.
            SharedState.PostProcessingProductActivationTypeName = SharedState.Configuration.Settings.PostProcessingProductActivationTypeName ?? BestmixProductActivationType.SettingFromProductMaster.Name;

            // Version information always starts empty after a configuration is applied, even if
            // the user typed text before.
            SharedState.VersionInformation = new MultiLanguageText();

            SharedState.ExportMultiblendProject = SharedState.Configuration.Settings.PPMBExportMultiblendProject;
            // Stored as 0 when the configuration has no export configuration id.
            SharedState.ExportMultiblendProjectConfigurationId = SharedState.Configuration.Settings.PPMBExportMultiblendProjectConfigurationId ?? 0;
            if (SharedState.Configuration.Settings.PPMBExportMultiblendProjectConfiguration is not null && _reportConfigurationIds.Contains(SharedState.Configuration.Settings.PPMBExportMultiblendProjectConfigurationId.Value))
            {
                int configId = SharedState.Configuration.Settings.PPMBExportMultiblendProjectConfigurationId.Value;

                SelectedExportMultiblendConfiguration = _reportConfigurations.First(x => x.Id == configId);
                var reportConfiguration = await ApiClient.Get<Configuration>(configId);

                SharedState.ExportMultiblendProjectConfiguration = reportConfiguration;
            }

            // Creates an empty collection so the lookups below can run and the configuration keeps
            // a collection to edit.
            if (SharedState.Configuration.Settings.PostProcessingMultiblendProductSettings == null)
            {
                SharedState.Configuration.Settings.PostProcessingMultiblendProductSettings = new PostProcessingMultiblendProductSettingsCollection();
            }

            // Each mandatory flag is true only if an entry for that field exists and is selected;
            // a missing entry gives false, and SingleOrDefault throws if two entries share the
            // same field.
            VersionInformationMandatory = SharedState.Configuration.Settings.PostProcessingMultiblendProductSettings.SingleOrDefault(x => x.RequiredValue == BestmixProductMandatoryFieldsMultiblend.VersionInformation)?.IsSelected ?? false;
            ValidFromMandatory = SharedState.Configuration.Settings.PostProcessingMultiblendProductSettings.SingleOrDefault(x => x.RequiredValue == BestmixProductMandatoryFieldsMultiblend.ValidFrom)?.IsSelected ?? false;
            ValidTillMandatory = SharedState.Configuration.Settings.PostProcessingMultiblendProductSettings.SingleOrDefault(x => x.RequiredValue == BestmixProductMandatoryFieldsMultiblend.ValidTill)?.IsSelected ?? false;
            TagsMandatory = SharedState.Configuration.Settings.PostProcessingMultiblendProductSettings.SingleOrDefault(x => x.RequiredValue == BestmixProductMandatoryFieldsMultiblend.Tags)?.IsSelected ?? false;
            // The task definition and previous-version setting come from the configuration as is,
            // without permission checks.
            SharedState.TaskAfterPP = SharedState.Configuration.Settings.PPMBTaskDefinition;
            SharedState.SetValidTillDateForPreviousProductVersion = SharedState.Configuration.Settings.SetValidTillDateForPreviousProductVersion;
        }

        /// <summary>
        /// Returns the general mode for null and for the customer-specific mode outside a
        /// customer-specific context, else the name unchanged; e.g. null gives General,
        /// CustomerSpecific with IsCustomerSpecific false gives General.
        /// </summary>
        private string GetIngredientSaveAsMode(string saveAsMode) =>
            saveAsMode == null || (!_viewModelHelper.IsCustomerSpecific && saveAsMode == BestmixIngredientSaveAs.CustomerSpecific.Name)
                ? BestmixIngredientSaveAs.General.Name
                : saveAsMode;

        /// <summary>
        /// Each change handler below writes the new value both to SharedState and to the matching
        /// configuration setting, keeping the two in step; they finish synchronously.
        /// </summary>
        private Task MainSendProductsChanged(bool sendProducts)
        {
            SharedState.MainSendProducts = sendProducts;
            SharedState.Configuration.Settings.PPMBRecipeSendProducts = sendProducts;
            return Task.CompletedTask;
        }

        private Task MainSaveIngredientsChanged(bool saveAsIngredient)
        {
            SharedState.MainSaveAsIngredient = saveAsIngredient;
            SharedState.Configuration.Settings.PPMBSaveAsIngredient = saveAsIngredient;
            return Task.CompletedTask;
        }

        private Task MainSaveAsIngredientPricesChanged(bool saveAsIngredientPrices)
        {
            SharedState.MainSaveAsIngredientPrice = saveAsIngredientPrices;
            SharedState.Configuration.Settings.PPMBSaveAsIngredientPrice = saveAsIngredientPrices;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Clearing the lookup passes null, which stores 0 as the id in both shared state and
        /// settings.
        /// </summary>
        private Task MainSaveAsIngredientPriceListChanged(ListIngredientPricelist pricelist)
        {
            SharedState.MainSaveAsIngredientPriceList = pricelist;
            SharedState.MainSaveAsIngredientPriceListId = pricelist?.Id ?? 0;
            SharedState.Configuration.Settings.PPMBSaveAsIngredientPriceListId = pricelist?.Id ?? 0;
            return Task.CompletedTask;
        }

        private Task MainMBPriceModeChanged(string priceMode)
        {
            SharedState.Configuration.Settings.PPMBPriceModeName = priceMode;
            SharedState.PPMBPriceModeName = priceMode;
            return Task.CompletedTask;
        }

        private Task MainMBAnalysisModeChanged(string analysisMode)
        {
            SharedState.Configuration.Settings.PPMBAnalysisModeName = analysisMode;
            SharedState.PPMBAnalysisModeName = analysisMode;
            return Task.CompletedTask;
        }

        private Task MainGenerateLabelsChanged(bool generateLabels)
        {
            SharedState.MainGenerateLabels = generateLabels;
            SharedState.Configuration.Settings.PPMBRecipeGenerateLabels = generateLabels;
            return Task.CompletedTask;
        }

        private Task MainGenerateReportsChanged(bool generateReports)
        {
            SharedState.MainGenerateReports = generateReports;
            SharedState.Configuration.Settings.PPMBRecipeGenerateReports = generateReports;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removing the field error under the property name matches the key used by
        /// ValidateReportConfigurations, so choosing a value clears the earlier required-value
        /// error.
        /// </summary>
        private Task MainSetRecipeItemReportConfiguration(ListConfiguration itemReportConfiguration)
        {
            MainSelectedItemReportConfiguration = itemReportConfiguration;
            SharedState.Configuration.Settings.RecipeReportDefinitionId = itemReportConfiguration?.Id;
            FieldErrors.RemoveError(nameof(MainSelectedItemReportConfiguration));
            return Task.CompletedTask;
        }

        private Task MainGeneratePriceReportsChanged(bool generatePriceReports)
        {
            SharedState.MainGeneratePricesReport = generatePriceReports;
            SharedState.Configuration.Settings.PPMBRecipeGeneratePricesReport = generatePriceReports;
            return Task.CompletedTask;
        }

        private Task SetRecipePriceReportConfiguration(ListConfiguration priceReportConfiguration)
        {
            SelectedPriceReportConfiguration = priceReportConfiguration;
            SharedState.Configuration.Settings.RecipePricesReportConfigurationId = priceReportConfiguration?.Id;
            FieldErrors.RemoveError(nameof(SelectedPriceReportConfiguration));
            return Task.CompletedTask;
        }

        private Task MainGenerateConsumptionReportsChanged(bool generateReports)
        {
            SharedState.MainGenerateConsumptionReport = generateReports;
            SharedState.Configuration.Settings.PPMBRecipeGenerateConsumptionReport = generateReports;
            return Task.CompletedTask;
        }

        private Task ExportMultiblendChanged(bool exportMultiblend)
        {
            SharedState.ExportMultiblendProject = exportMultiblend;
            SharedState.Configuration.Settings.PPMBExportMultiblendProject = exportMultiblend;
            return Task.CompletedTask;
        }

        private Task SetRecipeConsumptionReportConfiguration(ListConfiguration consumptionReportConfiguration)
        {
            SelectedConsumptionReportConfiguration = consumptionReportConfiguration;
            SharedState.Configuration.Settings.RecipeConsumptionReportConfigurationId = consumptionReportConfiguration?.Id;
            FieldErrors.RemoveError(nameof(SelectedConsumptionReportConfiguration));
            return Task.CompletedTask;
        }

        private Task SetExportMultiblendConfiguration(ListConfiguration exportMultiblendConfiguration)
        {
            SelectedExportMultiblendConfiguration = exportMultiblendConfiguration;
            SharedState.Configuration.Settings.PPMBExportMultiblendProjectConfigurationId = exportMultiblendConfiguration?.Id;
            FieldErrors.RemoveError(nameof(SelectedExportMultiblendConfiguration));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Auto-print is kept in shared state only; the helper then syncs the save-products
        /// setting.
        /// </summary>
        private Task MainAutoPrintReportChanged(bool autoPrintReport)
        {
            SharedState.MainAutoPrintReport = autoPrintReport;
            MainEnsureProductsAreSavedWhenPrinting();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only acts while auto-print is on: it copies the saved-products flag into the
        /// configuration, e.g. auto-print on with MainSaveProducts true sets PPMBRecipeSaveProducts
        /// to true; with auto-print off the setting is left untouched.
        /// </summary>
        private void MainEnsureProductsAreSavedWhenPrinting()
        {
            if (SharedState.MainAutoPrintReport)
                SharedState.Configuration.Settings.PPMBRecipeSaveProducts = SharedState.MainSaveProducts;
        }

        private Task MainSaveRecipePrice(bool saveRecipPrice)
        {
            SharedState.MainSaveRecipePrice = saveRecipPrice;
            SharedState.Configuration.Settings.PPMBSaveRecipePrice = saveRecipPrice;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Null clears the selection, storing id 0 in shared state and null in the settings.
        /// </summary>
        private Task SetMainRecipePriceList(ListRecipePricelist ps)
        {
            SharedState.MainRecipePriceList = ps;
            SharedState.MainRecipePriceListId = ps?.Id ?? 0;
            SharedState.Configuration.Settings.PPMBRecipePriceListId = ps?.Id;
            // The error key is the binding path used by ValidateRecipePriceList, so it has to stay
            // identical to that string.
            FieldErrors.RemoveError("SharedState.MainRecipePriceList");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns each lookup selection into a full Configuration fetched by id, or null when
        /// nothing is selected, so the validation that follows sees exactly what the user chose.
        /// </summary>
        private async Task SetSharedStateReportConfigurations()
        {
            SharedState.MainReportConfiguration = MainSelectedItemReportConfiguration != null ? await ApiClient.Get<Configuration>(MainSelectedItemReportConfiguration.Id) : null;
            SharedState.MainPriceReportConfiguration = SelectedPriceReportConfiguration != null ? await ApiClient.Get<Configuration>(SelectedPriceReportConfiguration.Id) : null;
            SharedState.MainConsumptionReportConfiguration = SelectedConsumptionReportConfiguration != null ? await ApiClient.Get<Configuration>(SelectedConsumptionReportConfiguration.Id) : null;
            SharedState.SubReportConfiguration = SubSelectedItemReportConfiguration != null ? await ApiClient.Get<Configuration>(SubSelectedItemReportConfiguration.Id) : null;
            SharedState.ExportMultiblendProjectConfiguration = SelectedExportMultiblendConfiguration != null ? await ApiClient.Get<Configuration>(SelectedExportMultiblendConfiguration.Id) : null;
        }

        private Task SubSendProductsChanged(bool sendProducts)
        {
            SharedState.SubSendProducts = sendProducts;
            SharedState.Configuration.Settings.PPMBSubRecipeSendProducts = sendProducts;
            return Task.CompletedTask;
        }

        private Task SubSaveIngredientsChanged(bool saveAsIngredient)
        {
            SharedState.SubSaveAsIngredient = saveAsIngredient;
            // IsSubSaveAsIngredientVisible is computed in this view model from SharedState, so it
            // is notified here after the flag changes.
            NotifyOfPropertyChange(nameof(IsSubSaveAsIngredientVisible));
            SharedState.Configuration.Settings.PPMBSubSaveAsIngredient = saveAsIngredient;
            return Task.CompletedTask;
        }

        private Task SubSaveAsIngredientPricesChanged(bool saveAsIngredientPrices)
        {
            SharedState.SubSaveAsIngredientPrice = saveAsIngredientPrices;
            NotifyOfPropertyChange(nameof(IsSubSaveAsIngredientPriceVisible));
            SharedState.Configuration.Settings.PPMBSubSaveAsIngredientPrice = saveAsIngredientPrices;
            return Task.CompletedTask;
        }

        private Task SubSaveAsIngredientPriceListChanged(ListIngredientPricelist pricelist)
        {
            SharedState.SubSaveAsIngredientPriceList = pricelist;
            SharedState.SubSaveAsIngredientPriceListId = pricelist?.Id ?? 0;
            SharedState.Configuration.Settings.PPMBSubSaveAsIngredientPriceListId = pricelist?.Id ?? 0;
            return Task.CompletedTask;
        }

        private Task SubMBPriceModeChanged(string priceMode)
        {
            SharedState.Configuration.Settings.PPMBSubPriceModeName = priceMode;
            SharedState.PPMBSubPriceModeName = priceMode;
            return Task.CompletedTask;
        }

        private Task SubMBAnalysisModeChanged(string analysisMode)
        {
            SharedState.Configuration.Settings.PPMBSubAnalysisModeName = analysisMode;
            SharedState.PPMBSubAnalysisModeName = analysisMode;
            return Task.CompletedTask;
        }

        private Task SubGenerateLabelsChanged(bool generateLabels)
        {
            SharedState.SubGenerateLabels = generateLabels;
            SharedState.Configuration.Settings.PPMBSubRecipeGenerateLabels = generateLabels;
            return Task.CompletedTask;
        }

        private Task SubGenerateReportsChanged(bool generateReports)
        {
            SharedState.SubGenerateReports = generateReports;
            NotifyOfPropertyChange(nameof(IsSubGenerateReportsVisible));
            SharedState.Configuration.Settings.PPMBSubRecipeGenerateReports = generateReports;
            return Task.CompletedTask;
        }

        private Task SubSetRecipeItemReportConfiguration(ListConfiguration itemReportConfiguration)
        {
            SubSelectedItemReportConfiguration = itemReportConfiguration;
            SharedState.Configuration.Settings.SubRecipeReportDefinitionId = itemReportConfiguration?.Id;
            FieldErrors.RemoveError(nameof(SubSelectedItemReportConfiguration));
            return Task.CompletedTask;
        }

        private Task SubAutoPrintReportChanged(bool autoPrintReport)
        {
            SharedState.SubAutoPrintReport = autoPrintReport;
            SubEnsureProductsAreSavedWhenPrinting();
            return Task.CompletedTask;
        }

        private void SubEnsureProductsAreSavedWhenPrinting()
        {
            if (SharedState.SubAutoPrintReport)
                SharedState.Configuration.Settings.PPMBSubRecipeSaveProducts = SharedState.SubSaveProducts;
        }


        private Task SubSaveRecipePrice(bool saveRecipPrice)
        {
            SharedState.SubSaveRecipePrice = saveRecipPrice;
            NotifyOfPropertyChange(nameof(IsSubSaveRecipePriceVisible));
            SharedState.Configuration.Settings.PPMBSaveSubRecipePrice = saveRecipPrice;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same as the main recipe price list handler, but for the sub recipe fields and error key.
        /// </summary>
        private async Task SetSubRecipePriceList(ListRecipePricelist ps)
        {
            SharedState.SubRecipePriceList = ps;
            SharedState.SubRecipePriceListId = ps?.Id ?? 0;
            SharedState.Configuration.Settings.PPMBSubRecipePriceListId = ps?.Id;
            FieldErrors.RemoveError("SharedState.SubRecipePriceList");
            await Task.CompletedTask;
        }

        /// <summary>
        /// Null clears the task, storing a null task definition id in the settings.
        /// </summary>
        private Task SetTaskDefinition(ListTaskDefinition taskDefinition)
        {
            SharedState.TaskAfterPP = taskDefinition;
            SharedState.Configuration.Settings.PPMBTaskDefinitionId = taskDefinition?.Id;
            return Task.CompletedTask;
        }

        private Task UpdateSetValidTilLDateForPreviousProductVersion(bool newValue)
        {
            SharedState.SetValidTillDateForPreviousProductVersion = newValue;
            SharedState.Configuration.Settings.SetValidTillDateForPreviousProductVersion = newValue;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes the selected activation type name to shared state and settings without checking
        /// it against the list.
        /// </summary>
        private Task SetProductActivationType(string activationTypeName)
        {
            SharedState.PostProcessingProductActivationTypeName = activationTypeName;
            SharedState.Configuration.Settings.PostProcessingProductActivationTypeName = activationTypeName;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true only if post-processing may start. The order matters: report configurations
        /// are loaded first, the validity function runs, required fields are checked, function
        /// errors are shown, local validations may clear CanStartPostProcessing, and finally a
        /// reason for change may be asked.
        /// </summary>
        public async Task<bool> OnFinish()
        {
            // Must precede validation, because ValidateReportConfigurations checks the shared
            // configurations this call sets.
            await SetSharedStateReportConfigurations();

            // Passes the main entity ids of the configuration and the included recipes per main
            // recipe to the validity check.
            var infoinPostManagerArg = new RecipeMultiblendCheckPostProcessingValidityArg(
                SharedState.Configuration.GetEntityIdCollection(Bestmix.Domain.Enums.ConfigurationObjectIndex.Main).EntityIds.ToHashSet(),
                SharedState.IncludedRecipesByMainRecipeId);

            var result = (await _viewModelHelper.ExecuteFunctionPassingSharedState(
                SharedFunction.RecipeMultiblendCheckPostProcessingValidity,
                infoinPostManagerArg)).Result.Json.FromJson<RecipeMultiblendCheckPostProcessingValidityResult>();

            // Since && binds tighter than ||, each mandatory flag pairs with its own value, e.g.
            // ValidFromMandatory true with ValidFrom null fails the check even when every other
            // field is filled.
            if (VersionInformationMandatory && SharedState.VersionInformation.Text.IsNullOrEmpty()
                || ValidFromMandatory && SharedState.ValidFrom == null
                || ValidTillMandatory && SharedState.ValidTill == null
                || TagsMandatory && SharedState.LinkedTagCodes.IsNullOrEmpty())
            {
                // Replaces earlier errors with the single fill-in-required-fields message and
                // stops before the validity result is used.
                Errors.Clear();
                Errors.Add(BestmixToken.UILabel_FillInRequiredFields);

                return false;
            }

            // Errors from the validity function block the start and are listed in a messages
            // dialog; the method still continues with the local checks.
            if (result.ErrorMessages.Any())
            {
                SharedState.CanStartPostProcessing = false;

                var dialog = new FormulaMessagesDialogViewModel(
                    result.ErrorMessages,
                    BestmixToken.PostProcessing_Messages,
                    UserSettingKey.Multiblend_PostProcessingErrors_GridControl,
                    BestmixImage.PostProcessing);

                await DialogProvider.ShowDialog(dialog, this);
            }
            else
            {
                // Only a clean validity result supplies the main recipe ids and included recipe
                // ids that post-processing works on.
                SharedState.CanStartPostProcessing = true;
                SharedState.MainRecipeIds = result.MainRecipeIds;
                SharedState.IncludedRecipeIdsWithoutMain = result.IncludedRecipeIdsWithoutMain;
            }

            // Clears old messages before the local checks, so errors shown come only from this
            // finish attempt.
            Errors.Clear();
            FieldErrors.Clear();
            // Both validations only add errors and can only set CanStartPostProcessing to false,
            // never back to true.
            ValidateReportConfigurations();
            ValidateRecipePriceList();

            // The reason-for-change dialog is shown only when some recipe is saved as an
            // ingredient and the application asks for a reason; cancelling it returns false.
            if (SharedState.MainSaveAsIngredient || SharedState.SubSaveAsIngredient)
            {
                if (_applicationSettings.IngredientAuditTrailAskReasonForChange)
                {
                    var ashViewModel = new ReasonForChangeViewModel(SharedState.ReasonForChange);
                    if (!await DialogProvider.ShowDialog(ashViewModel, this))
                    {
                        return false;
                    }
                }
            }

            // Returns the start flag, which reflects the validity result and any local validation
            // failure.
            return SharedState.CanStartPostProcessing;
        }

        public NorrorelTranslateToken GoToFinishButtonText => NorrorelTranslateToken.Button_WizardFinish;

        public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;

        /// <summary>
        /// True when a mandatory field is empty, e.g. TagsMandatory with no linked tag codes gives
        /// true; the mandatory setters notify this property when a flag changes.
        /// </summary>
        public bool FinishFast
        {
            get
            {
                if ((VersionInformationMandatory && SharedState.VersionInformation == null)
                    || (ValidFromMandatory && SharedState.ValidFrom == null)
                    || (ValidTillMandatory && SharedState.ValidTill == null)
                    || (TagsMandatory && SharedState.LinkedTagCodes.IsNullOrEmpty()))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Adds a required-value error under the lookup's property name for each enabled report or
        /// export without a loaded configuration, and blocks the start.
        /// </summary>
        private void ValidateReportConfigurations()
        {
            if (SharedState.MainGenerateReports && (SharedState.MainReportConfiguration == null))
            {
                FieldErrors.AddError(this, nameof(MainSelectedItemReportConfiguration), NorrorelTranslateToken.RequiredValue);
                SharedState.CanStartPostProcessing = false;
            }

            if (SharedState.MainGeneratePricesReport && SharedState.MainPriceReportConfiguration == null)
            {
                FieldErrors.AddError(this, nameof(SelectedPriceReportConfiguration), NorrorelTranslateToken.RequiredValue);
                SharedState.CanStartPostProcessing = false;
            }

            if (SharedState.MainGenerateConsumptionReport && SharedState.MainConsumptionReportConfiguration == null)
            {
                FieldErrors.AddError(this, nameof(SelectedConsumptionReportConfiguration), NorrorelTranslateToken.RequiredValue);
                SharedState.CanStartPostProcessing = false;
            }

            if (SharedState.SubGenerateReports && SharedState.SubReportConfiguration == null)
            {
                FieldErrors.AddError(this, nameof(SubSelectedItemReportConfiguration), NorrorelTranslateToken.RequiredValue);
                SharedState.CanStartPostProcessing = false;
            }

            if (SharedState.ExportMultiblendProject && SharedState.ExportMultiblendProjectConfiguration == null)
            {
                FieldErrors.AddError(this, nameof(SelectedExportMultiblendConfiguration), NorrorelTranslateToken.RequiredValue);
                SharedState.CanStartPostProcessing = false;
            }
        }

        private void ValidateRecipePriceList()
        {
            // A recipe price list counts as invalid when none is chosen, when the lookup list is
            // missing, or when its id is not in that list; e.g. list id 5 with loaded lists 1 and
            // 2 is invalid.
            var mainRecipePriceListInvalid = SharedState.MainRecipePriceList == null || RecipePriceLists == null || !RecipePriceLists.Any(x => x.Id == SharedState.MainRecipePriceListId);
            var subRecipePriceListInvalid = SharedState.SubRecipePriceList == null || RecipePriceLists == null || !RecipePriceLists.Any(x => x.Id == SharedState.SubRecipePriceListId);

            // The main price list only matters while main recipe price saving is on.
            var mainRecipePriceListRequired = SharedState.MainSaveRecipePrice && mainRecipePriceListInvalid;
            // A sub-recipe price list is required only while the sub section is shown and sub
            // recipe price saving is on.
            var subRecipePriceListRequired = ShowActionsForSubRecipes && SharedState.SubSaveRecipePrice && subRecipePriceListInvalid;
            // Ingredient price lists are required only when saving as ingredient and saving its
            // price are both on and no list is chosen; the sub variant also needs the sub section
            // to be shown.
            var mainIngredientPriceListRequired = SharedState.MainSaveAsIngredient && SharedState.MainSaveAsIngredientPrice && SharedState.MainSaveAsIngredientPriceList == null;
            var subIngredientPriceListRequired = ShowActionsForSubRecipes && SharedState.SubSaveAsIngredient && SharedState.SubSaveAsIngredientPrice && SharedState.SubSaveAsIngredientPriceList == null;

            bool hasError = mainRecipePriceListRequired || subRecipePriceListRequired || mainIngredientPriceListRequired || subIngredientPriceListRequired;
            if (hasError)
            {
                // One general message is added per kind of missing list, even when both main and
                // sub lack it, while field errors are added per field.
                if (mainRecipePriceListRequired || subRecipePriceListRequired)
                    Errors.Add(BestmixToken.ErrMsg_NoRecipePriceListSelected);
                if (mainIngredientPriceListRequired || subIngredientPriceListRequired)
                    Errors.Add(BestmixToken.ErrMsg_NoIngredientPriceListSelected);
                // Field error keys are the binding paths of the price list lookups, matching the
                // keys the list handlers remove.
                if (mainRecipePriceListRequired)
                    FieldErrors.AddError(this, "SharedState.MainRecipePriceList", NorrorelTranslateToken.RequiredValue);
                if (subRecipePriceListRequired)
                    FieldErrors.AddError(this, "SharedState.SubRecipePriceList", NorrorelTranslateToken.RequiredValue);
                if (mainIngredientPriceListRequired)
                    FieldErrors.AddError(this, "SharedState.MainSaveAsIngredientPriceList", NorrorelTranslateToken.RequiredValue);
                if (subIngredientPriceListRequired)
                    FieldErrors.AddError(this, "SharedState.SubSaveAsIngredientPriceList", NorrorelTranslateToken.RequiredValue);

                SharedState.CanStartPostProcessing = false;
            }
        }

        /// <summary>
        /// Backing fields for the notifying properties above; each setter raises notifications only
        /// on a real change.
        /// </summary>
        private INorrorelFormContext _multiblendPostProcessingSettingsFormContext;
        private bool _showActionsForSubRecipes;
        private bool _isMainSendProductsReadOnly;
        private bool _isSubSendProductsReadOnly;
        private bool _versionInformationMandatory;
        private bool _validFromMandatory;
        private bool _validTillMandatory;
        private bool _tagsMandatory;
        private bool _showIngredientPricelist;

        public bool ShowIngredientPricelist
        {
            get => _showIngredientPricelist;
            private set
            {
                if (_showIngredientPricelist == value)
                    return;

                _showIngredientPricelist = value;
                OnPropertyChanged(nameof(ShowIngredientPricelist));
            }
        }
    }
}
