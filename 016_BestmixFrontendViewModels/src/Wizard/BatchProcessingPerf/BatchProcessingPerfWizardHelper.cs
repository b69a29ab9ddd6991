/*
 * Builds the batch-processing menu buttons for lots and recipes and opens the wizards or dialog
 * behind them. The constructor stores the selection and the owning view models. It creates one
 * shared configuration object and an inner BatchProcessingWizardHelper, which handles the lot
 * detail wizard. Each wizard method loads the configurations for its composed type, builds an
 * ordered list of pages that all share that configuration object, and passes them to ShowWizard or
 * ShowWizardThatFinishes. Resetting overlays works differently: it uses a selection dialog
 * followed by one direct API function call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Norrorel.Framework.UserSettings;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Procision.Lots;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.LotAnalysis;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf
{
    public partial class BatchProcessingPerfWizardHelper
    {
        /// <summary>
        /// Created once per helper and passed to every page of every wizard this helper opens, so
        /// the pages exchange the chosen configuration, selections and settings through this single
        /// instance.
        /// </summary>
        private ISharedConfiguration _sharedState;

        private ViewModelBase _viewModelBase;
        /// <summary>
        /// Ids projected from the selected items at construction; null when no item list was given.
        /// They seed the SelectedEntitiesForConfiguration of each wizard.
        /// </summary>
        private IList<int> _selectedItemIds;
        private IList<IListObject> _selectedItems;
        private int? _selectedFolderId;
        private ViewModelBase _wizardOwner;


        /// <summary>
        /// The shared business services are only created when viewModelBase is not null, and the
        /// copy-to-dimensions wizard reads them, so that wizard needs a non-null viewModelBase. The
        /// reset-overlay ids and the queued backend client are only forwarded to the inner helper.
        /// </summary>
        public BatchProcessingPerfWizardHelper(ViewModelBase viewModelBase, IList<IListObject> selectedItems, ViewModelBase wizardOwner, IList<int> selectedItemIdsForResetOverlays = null, IQueuedBackendClient queuedBackendClient = null, int? selectedFolderId = null)
        {
            this._viewModelBase = viewModelBase;
            this._selectedItems = selectedItems;
            this._selectedItemIds = selectedItems?.Select(x => x.Id).ToList();
            this._selectedFolderId = selectedFolderId;
            this._wizardOwner = wizardOwner;
            this._sharedState = new SharedConfiguration();

            if (viewModelBase != null)
            {
                this._bestmixSharedBusinessServices = new BestmixSharedBusinessServices(viewModelBase.SharedBusinessServices);
            }
            this._innerWizardHelper = new BatchProcessingWizardHelper(viewModelBase, selectedItems, wizardOwner, selectedItemIdsForResetOverlays, queuedBackendClient);
        }

        /// <summary>
        /// Read through the static ViewModelBase.ApplicationServices, not through _viewModelBase;
        /// yields null when no application services are set.
        /// </summary>
        private INorrorelClientContext ClientContext => ViewModelBase.ApplicationServices?.ClientContext;

        /// <summary>
        /// Falls back to PermissionSet.Unauthorized so the permission properties below still
        /// produce a result when no client context exists.
        /// </summary>
        private PermissionSet Permissions => ClientContext?.Permissions ?? PermissionSet.Unauthorized;

        private INorrorelApiClient ApiClient => NorrorelApplication.CurrentApplication.ApiClient;

        private ICommandBuilder CommandBuilder => ViewModelBase.Builders?.CommandBuilder;

        private IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices?.UserSettingsService;

        private IDialogProvider DialogProvider => ViewModelBase.ApplicationServices?.DialogProvider;

        /// <summary>
        /// A new ApplicationSettings is built on every access from the current client context.
        /// </summary>
        private ApplicationSettings ApplicationSettings => new ApplicationSettings(ClientContext);


        private readonly int _copyToDimensionIndex = 5;

        private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;

        /// <summary>
        /// Each permission property is evaluated anew on every read, so a permission change is
        /// picked up the next time the buttons are built.
        /// </summary>
        public bool HasFunctionLotBatchProcessingDetail { get { bool x = Permissions.HasFunctionPermission(BestmixFunctionPermission.LotFunction_BpDetail); return x; } }
        public bool HasFunctionLotBatchProcessingAnalysis { get { bool x = Permissions.HasFunctionPermission(BestmixFunctionPermission.LotFunction_BpAnalysis); return x; } }
        public bool HasFunctionLotResetOverlays { get { bool x = Permissions.HasFunctionPermission(BestmixFunctionPermission.LotFunction_ResetOverlays); return x; } }


        /// <summary>
        /// Adds only the buttons whose function permission is held, in the order detail, analysis,
        /// reset overlays. With no permissions the returned collection is empty.
        /// </summary>
        public NorrorelMenuItemCollection GetLotBatchProcessingButtons()
        {
            NorrorelMenuItemCollection list = new NorrorelMenuItemCollection();

            if (HasFunctionLotBatchProcessingDetail)
            {
                // The detail wizard is delegated to the inner BatchProcessingWizardHelper; the
                // other two buttons run wizards on this helper.
                list.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Detail, BestmixImage.IngredientLot, CommandBuilder.CreateAsync(_innerWizardHelper.ShowLotDetailWizardAsync)));
            }
            if (HasFunctionLotBatchProcessingAnalysis)
            {
                list.Add(new NorrorelMenuButton(BestmixToken.UILabel_Analysis, BestmixImage.Nutrient, CommandBuilder.CreateAsync(ShowLotAnalysisWizardAsync)));
            }
            if (HasFunctionLotResetOverlays)
            {
                list.Add(new NorrorelMenuButton(BestmixToken.UILabel_ResetOverlays, BestmixImage.ResetOverlay, CommandBuilder.CreateAsync(ShowLotResetOverlayWizardAsync)));
            }
            return list;
        }




        /// <summary>
        /// Opens the five-page lot analysis wizard. When the wizard succeeds and the owner is a lot
        /// overview, it refreshes that overview's analysis columns for the processed lots.
        /// </summary>
        public async Task ShowLotAnalysisWizardAsync()
        {
            List<ListConfiguration> configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingLotsAnalysis);
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(this._selectedItemIds);
            // Uses the non-working-copy default configuration and passes _viewModelBase, unlike
            // the copy-to-dimensions wizard, which calls GetDefaultConfiguration.
            Domain.DomainObjects.Configuration configuration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingLotsAnalysis, selectedEntitiesForConfiguration);
            var filter = FilterHelper.CreateFilter<ListLot>(EntityPermission.Read, false);


            // Kept in a local variable so its ProcessingRowsPerLot can still be read after the
            // wizard has closed.
            LotAnalysisProcessingPerfViewModel processingPage = new LotAnalysisProcessingPerfViewModel(this._sharedState);

            // Page order: configuration choice, lots bound to ConfigurationObjectIndex.Main,
            // nutrients bound to Index2, settings, processing. The index ties each list page to
            // its slot in the shared configuration.
            var pages = new List<IWizardPageViewModel>
                {
                    new SelectConfigurationPerfViewModel(this._sharedState, configuration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Lot.Name, BestmixDomainType.Nutrient.Name,null), this._wizardOwner.TabManager, null),
                    new SelectWithListControlPerfViewModel<ListLot>(this._sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, filter, null),
                    new SelectWithListControlPerfViewModel<ListNutrient>(this._sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, null, null, null),
                    new ConfigurationSettingsPerfViewModel(this._sharedState, BestmixToken.UILabel_SetTheSettings, null),
                    processingPage
                };

            // The owner is captured before the wizard is awaited, and this reference is used for
            // the grid refresh afterwards.
            var owner = this._wizardOwner;
            bool success = await this.ShowWizard<LotAnalysisProcessingPerfViewModel>(pages, BestmixConfigurationComposedType.BatchProcessingLotsAnalysis.DisplayToken, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Lot.Name, BestmixDomainType.Nutrient.Name));

            // reselect analysed lots
            var i = processingPage.ProcessingRowsPerLot.Select(x => x.LotId).ToList();

            // The refresh runs only when the wizard reports success and the owner is a
            // LotOverviewViewModel. The ids are not deduplicated: rows for lots 7, 7 and 9 give
            // [7, 7, 9].
            if (success)
            {
                // hydrate grid on overview page when on lot overview view model (we came from lot overview page)
                var v = owner as LotOverviewViewModel;
                if (v != null)
                {
                    await v.HydrateAnalysisColumnDataForLots(i);
                }
            }
        }


        /// <summary>
        /// Expects _wizardOwner to be a LotOverviewViewModel. Its selection is preselected only
        /// when at least two items are selected; with one selected lot the dialog starts with an
        /// empty preselection.
        /// </summary>
        public async Task ShowLotResetOverlayWizardAsync()
        {
            List<int> preselectedIds = (_wizardOwner as LotOverviewViewModel).SelectedItems != null && (_wizardOwner as LotOverviewViewModel).SelectedItems.Count >= 2 ?
                                                new List<int>((_wizardOwner as LotOverviewViewModel).SelectedItems.Select(x => x.Id)) : new List<int>();

            var selectionDialog = new ResetOverlaysWithSelectFromListDialogViewModel<ListLot>(preselectedIds, BestmixToken.MsgBox_ResetOverlaysWarning, false, new List<BestmixResetOverlaysType>());

            // The calling view model is closed before the dialog opens. For this reason the
            // completion message below is owned by _wizardOwner.
            await _viewModelBase.TryCloseAsync();

            // A false result, such as a cancelled dialog, ends the method without any API call.
            var selectionResult = await DialogProvider.ShowDialog(selectionDialog, null);

            if (selectionResult)
            {
                IEnumerable<int> ids = selectionDialog.SelectedItems.Select(x => x.Id);

                // One call resets all chosen lots: the domain object id is passed as 0, and the
                // ids travel as an int list argument. The completion message is shown only after
                // this await returns.
                await ApiClient.ExecuteFunction(ApiFunction.LotsResetOverlays, BestmixDomainType.Lot, 0, new FunctionArgument().WithIntList(ids));

                DialogProvider.ShowHideableDialog(_wizardOwner, BestmixDomainType.Lot.TranslateToken, BestmixToken.MsgBox_ResetOverlaysFinished, BestmixToken.Button_ResetOverlays, MsgBoxButton.Ok, MsgBoxImage.Information);
            }
        }

        /// <summary>
        /// The button is always created, and the recipe copy-to-dimensions permission controls only
        /// its visibility.
        /// </summary>
        internal NorrorelMenuButton GetCopyToDimensionButton()
        {
            return new NorrorelMenuButton(BestmixToken.UiLabel_CopyDimensions, BestmixImage.CopyToDimension, CommandBuilder.CreateAsync(ShowCopyToDimensionsWizard))
                    .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_BpCopyToDimensions));
        }

        /// <summary>
        /// Opens the recipe copy-to-dimensions wizard. ShowWizardThatFinishes is awaited and
        /// nothing runs after it.
        /// </summary>
        private async Task ShowCopyToDimensionsWizard()
        {

            List<ListConfiguration> configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingRecipesCopyToDimensions);
            SelectedEntitiesForConfiguration selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(this._selectedItemIds);
            Domain.DomainObjects.Configuration configuration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingRecipesCopyToDimensions, selectedEntitiesForConfiguration);

            var filter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read, true);
            // When the working data set has a dimension, the recipe list is restricted to recipes
            // with a non-null PushPullFrameworkId.
            if (this._bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, "PushPullFrameworkId", NorrorelFilterOperator.IsNotNull, true);
            }
            // The three conditions are joined with Or, so a dimension is offered when at least one
            // of the three flags is not true. A dimension with all three set to true is excluded;
            // one with only the parameter flag off is included.
            NorrorelFilter<ListDimension> dimFilter = new NorrorelFilter<ListDimension>();
            dimFilter.AddFilterField(NorrorelBooleanOperator.Or, nameof(ListDimension.UseDimensionAnalysisConstraints), NorrorelFilterOperator.NotEq, true);
            dimFilter.AddFilterField(NorrorelBooleanOperator.Or, nameof(ListDimension.UseDimensionCompositionConstraints), NorrorelFilterOperator.NotEq, true);
            dimFilter.AddFilterField(NorrorelBooleanOperator.Or, nameof(ListDimension.UseDimensionParameters), NorrorelFilterOperator.NotEq, true);

            // Recipes fill the Main slot and target dimensions fill Index2. The settings page
            // shows the copy restriction label, and the last page performs the copy.
            var pages = new List<IWizardPageViewModel>
                {
                    new SelectConfigurationPerfViewModel(this._sharedState, configuration, configurations, selectedEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Recipe.Name, BestmixDomainType.Dimension.Name, null), this._wizardOwner.TabManager, null),
                    new SelectWithListControlPerfViewModel<ListRecipe>(this._sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true, null, filter, null, null, true),
                    new SelectWithListControlPerfViewModel<ListDimension>(this._sharedState, ConfigurationObjectIndex.Index2, EntityPermission.Read, true, null, dimFilter, null, null, true, false, null, null, false, false, BestmixToken.UiLabel_SelectDimensionsToCopyRecipesTo),
                    new ConfigurationSettingsPerfViewModel(this._sharedState, BestmixToken.UiLabel_Settings, null, BestmixToken.UiLabel_CopyToDimensionRestriction),
                    new CopyToDimensionsProcessingViewModel(this._sharedState, BestmixToken.UILabel_Processing)
                };
            await this.ShowWizardThatFinishes(pages, BestmixConfigurationComposedType.BatchProcessingRecipesCopyToDimensions.DisplayToken, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name, BestmixDomainType.Dimension.Name));
        }


        /// <summary>
        /// Receives the same view models, selection, reset-overlay ids and client in the
        /// constructor, and runs the lot detail wizard.
        /// </summary>
        private readonly BatchProcessingWizardHelper _innerWizardHelper;
    }
}
