/*
 * Runs the ingredient overview screen on top of the template-based overview, adding
 * permission-gated buttons for finding ingredients, batch processing, item reports and list
 * reports, and limiting the listed ingredients by site. CreateAdditionalButtons adds each button
 * only when its permission is present; batch processing also needs its feature. Each button's
 * command opens a dialog or wizard built from the current selection. The overview filter ANDs the
 * base filter with the ingredient site filters. After initialization and after every entity fetch,
 * IngredientSiteAvailabilityHelper sets the ingredient flags used for filtering.
 * HasReportWizardOpen is true while the item report wizard runs, and it makes both report commands
 * unable to execute.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Bestmix.Frontend.ViewModels.Wizard.Query;
using System.Windows.Input;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
    public class IngredientOverviewViewModel :
        HasTemplateOverviewViewModel<ListIngredient, Ingredient, ListIngredientTemplate>
    {
        /// <summary>
        /// These values are passed as the width and height to GetOrCreateUserSettingForWindow when
        /// the find-ingredients wizard window setting is built.
        /// </summary>
        private const int FindIngredientsWizardWidth = 1200;
        private const int FindIngredientsWizardHeight = 600;
        
        private bool hasReportWizardOpen = false;
        public bool HasReportWizardOpen
        {
            get => hasReportWizardOpen;
            set
            {
                // Returning early on an unchanged value means PropertyChanged is raised only on a
                // real change.
                if (hasReportWizardOpen == value)
                    return;

                hasReportWizardOpen = value;
                // The item-report and list-report commands read this flag in their can-execute
                // checks.
                OnPropertyChanged(nameof(HasReportWizardOpen));
            }
        }

        /// <summary>
        /// This is true only when the selection is a ListIngredient whose template is set and
        /// readable. A null selection, another item type or a missing template makes the
        /// null-conditional chain yield null, which is not equal to true.
        /// </summary>
        public override bool HasAccessReadOnTemplate => (SelectedItem as ListIngredient)?.IngredientTemplate?.HasReadPermission == true;

        public bool HasFunctionFindIngredients =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_FindIngredients, false);
        /// <summary>
        /// Both the BatchProcessing feature and the function permission are required. If either one
        /// is missing, CreateAdditionalButtons adds no batch button.
        /// </summary>
        public bool HasAccessBatchProcessing =>
            Permissions.HasFeature(BestmixFeature.BatchProcessing, false) &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BatchProcessing, false);

        public bool HasFunctionItemReport =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_ItemReport, false);

        public bool HasFunctionListReport =>
            Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_ListReport, false);

        protected override NorrorelImage EntityImage => BestmixImage.Ingredient;

        public IngredientOverviewViewModel() : base(
            BestmixToken.MsgBox_NoExistingIngredientTemplates,
            BestmixToken.MsgBox_CreateNewIngredientTitle)
        {

        }

        /// <summary>
        /// The base initialization runs first, and then the site flags used for filtering are set
        /// on this view model.
        /// </summary>
        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            await IngredientSiteAvailabilityHelper.SetIngredientFlagsForFiltering(this);
        }

        /// <summary>
        /// This keeps only the templates whose TemplateId grants Create for ingredients. The check
        /// uses a single permission version: Customer when isCustomerSpecific is true, otherwise
        /// General.
        /// </summary>
        protected override List<ListIngredientTemplate> FilterTemplatesOnCreatePermission(
            List<ListIngredientTemplate> templates,
            bool isCustomerSpecific = false)
        {
            return Permissions
                .FilterForGivenDomainTypeSecurityProperty(
                    templates,
                    BestmixDomainType.Ingredient,
                    nameof(ListIngredient.TemplateId),
                    EntityPermission.Create,
                    isCustomerSpecific ? new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.Customer.Name } : new HashSet<string> { PermissionVersions.HasCustomerPermissionVersion.General.Name },
                    takePermissionFromList: true);
        }

        protected override void CreateAdditionalButtons(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // The find button goes into group 20 with priority 81. The other buttons use the
            // framework's Processing and Reports groups with priorities 100, 110 and 120.
            const int findIngredientsButtonPriority = 81;
            const int findIngredientsGroup = 20;
            if (HasFunctionFindIngredients)
            {
                buttonGroupsCollection.AddToSpecificGroup(findIngredientsGroup,
                    new NorrorelMenuButton(
                        BestmixToken.Uilabel_FindIngredients,
                        BestmixImage.FindIngredient,
                        CommandBuilder.CreateAsync(ShowFindIngredientsWizard),
                        () => true,
                        priority: findIngredientsButtonPriority));
            }

            if (HasAccessBatchProcessing)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.OverviewButtonGroupPriority.Processing,
                    new NorrorelMenuButton(
                        BestmixToken.Ribbon_Page_BatchProcessing,
                        BestmixImage.BatchProcessing,
                        CommandBuilder.Create(BatchProcessing),
                        () => true,
                        priority: 100));
            }
            
            // The item report opens ShowReportWizard(true) and has Ctrl+R as its shortcut. Its
            // can-execute check returns false while HasReportWizardOpen is set, so a second report
            // wizard cannot be started from here while one runs.
            if (HasFunctionItemReport)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.OverviewButtonGroupPriority.Reports,
                    new NorrorelMenuButton(
                        BestmixToken.UILabel_ItemReport,
                        BestmixImage.Report,
                        CommandBuilder.CreateAsync(() => ShowReportWizard(true),
                                () => !HasReportWizardOpen,
                                key: Key.R,
                                modifier: ModifierKeys.Control),
                        () => true,
                        priority: 110));
            }
            
            // The list report calls ListReports with Ctrl+L and uses the same open-wizard guard.
            // ListReports itself does not set HasReportWizardOpen.
            if (HasFunctionListReport)
            {
                buttonGroupsCollection.AddToSpecificGroup((int)NorrorelMenuItemCollection.OverviewButtonGroupPriority.Reports,
                    new NorrorelMenuButton(
                        BestmixToken.UILabel_ListReports,
                        BestmixImage.ListReport,
                        CommandBuilder.Create(ListReports,
                            () => !HasReportWizardOpen,
                            key: Key.L,
                            modifier: ModifierKeys.Control),
                        () => true,
                        priority: 120));
            }
        }

        public override bool IsViewModeButtonVisible => true;

        /// <summary>
        /// Creation is delegated to the shared template helper, which is typed with
        /// IngredientCreateDialogViewModel and given this overview as its context.
        /// </summary>
        protected override async Task<Ingredient> CreateNewEntity(NorrorelDomainSubType subtype)
        {
            var helper = new HasTemplateOverviewViewModelHelper
                <ListIngredient, Ingredient, ListIngredientTemplate, IngredientCreateDialogViewModel>(
                this);

            return await helper.CreateNewEntity(subtype);
        }

        private void ListReports()
        {

            var selectedIngredientIds = GetSelectedIds();

            // The list-report dialog receives this overview and the selected ids, and
            // DialogProvider shows it with this view model as its owner.
            var reportWizard = new SelectListReportViewModel<ListIngredient>(this, selectedIngredientIds);

            DialogProvider.ShowDialog(reportWizard, this);

        }

        private void BatchProcessing()
        {
            // Only the selected ingredients the user may update are handed to batch processing.
            var selectedIngredients = GetSelectedItemsWithUpdatePermission();

            var batchProcessingViewModel = new SelectBatchProcessingViewModel<ListIngredient>(selectedIngredients, this);

            DialogProvider.ShowDialog(batchProcessingViewModel, this);

        }

        public async Task ShowReportWizard(bool isItemReport)
        {
            // The flag is raised before the wizard is built and cleared only after the awaited
            // wizard call finishes. This keeps the report commands disabled for the whole time the
            // wizard is shown.
            HasReportWizardOpen = true;
            // The shared configuration starts with an empty string and a null, plus the site and
            // customer ids of the current working data set.
            var sharedConfiguration = new SharedIngredientItemReportsConfiguration(
                string.Empty,
                null,
                WorkingDataSet.SiteId,
                WorkingDataSet.CustomerId);

            var selectedIngredientIds = GetSelectedIds(isItemReport);
            var helper = new ReportWizardHelper<Ingredient, ListIngredient>(
                this,
                sharedConfiguration,
                isItemReport,
                wizardOwner: this);

            // These are the same site filters that CreateOverviewFilter applies, so the entities
            // the report wizard offers match the site restriction of the list.
            var siteFilters = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
            
            await helper.ShowReportWizard(selectedEntityItems: selectedIngredientIds, reportEntityFilter: siteFilters);
            HasReportWizardOpen = false;
        }

        private async Task ShowFindIngredientsWizard()
        {
            // All three wizard pages share one SharedQueryDefinition: select a query definition,
            // edit the query, then show the found ingredients.
            var queryDefinitionType = BestmixQueryDefinitionType.IngredientQueryDefinition;
            var sharedQueryDefinition = new SharedQueryDefinition();
            // The select-configuration setting keys are derived from the ingredient query
            // definition type's name.
            ISelectConfigurationUserSettingKeys userSettingKeys = UserSettingKey.GetOrCreateSelectConfigurationUserSettingKeysForQueryDefinitionFind(
                BestmixQueryDefinitionType.IngredientQueryDefinition.Name);

            var selectQueryDefinitionViewModel = new SelectQueryDefinitionViewModel(sharedQueryDefinition, this, queryDefinitionType, userSettingKeys);
            var findIngredientResultViewModel = new FindIngredientResultViewModel(sharedQueryDefinition);

            var pages = new List<IWizardPageViewModel>
            {
                selectQueryDefinitionViewModel,
                new EditQueryViewModel(sharedQueryDefinition, queryDefinitionType),
                findIngredientResultViewModel
            };

            // Each plugin is bound to a page: saving the selection to the result page and saving
            // the query definition to the select page. They get the numbers 1 and 2.
            var queryPlugin = new SaveSelectionPlugin(findIngredientResultViewModel, queryDefinitionType, 1);
            var queryDefinitionPlugin = new SaveQueryDefinitionPlugin(selectQueryDefinitionViewModel, queryDefinitionType, 2);

            var plugins = new List<IWizardPlugin>
            {
                queryPlugin, queryDefinitionPlugin
            };

            // The window size is stored under WizardFindEntity with 1200 x 600 as the given size.
            // The progress bar's collapsed state has its own setting key.
            var wizardSettings = new WizardSettings(
                BestmixToken.Uilabel_FindIngredients,
                BestmixImage.FindIngredient,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.WizardFindEntity,
                    FindIngredientsWizardWidth,
                    FindIngredientsWizardHeight),
                UserSettingKey.WizardProgressBarIsCollapsed);

            var wizardContext = new WizardContext(pages, plugins, wizardSettings);

            // The call is awaited, so this method completes only when ShowWizard returns.
            await DialogProvider.ShowWizard(wizardContext, this, true);
        }

        protected override INorrorelFilter CreateOverviewFilter()
        {
            // Both filters are joined with And, so an ingredient is listed only if it passes the
            // base filter and the site filter.
            var filters = new List<INorrorelFilter>();

            var baseFilter = base.CreateOverviewFilter();
            filters.Add(baseFilter);
            var filterBySite = FilterHelper.GetIngredientSiteFilters<ListIngredient>();

            filters.Add(filterBySite);

            return new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, filters.ToArray());
        }

        protected override async Task<IList<ListIngredient>> GetEntities(bool forceRefetch)
        {
            // The base fetch runs first. The site flags are then refreshed on every fetch,
            // including forced refetches, and the fetched list is returned unchanged.
            var entities = await base.GetEntities(forceRefetch);

            await IngredientSiteAvailabilityHelper.SetIngredientFlagsForFiltering(this);

            return entities;
        }
    }
}
