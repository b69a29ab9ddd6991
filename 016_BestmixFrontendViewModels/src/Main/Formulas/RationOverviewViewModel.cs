/*
 * Runs the ration list overview and its extra ribbon actions. Permission and feature checks in the
 * boolean properties decide which extra buttons CreateGroupedButtons adds on top of the base
 * groups. Opening a ration in edit or view mode first loads its template through the API by
 * template id, then hands it to a view model factory. The buttons launch the find-rations wizard,
 * batch processing, the livestock feeding wizard and the item report wizard. While a report wizard
 * is running, the private flag keeps the item report command from opening another one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Query;
using DomainTypes = Bestmix.Domain.DomainTypes;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class RationOverviewViewModel
        : FormulaOverviewViewModel<ListRation, Ration, ListRationTemplate>
    {
        /// <summary>
        /// Default size passed in for the find wizard's window setting.
        /// </summary>
        private const int FindWizardWidth = 1200;
        private const int FindWizardHeight = 600;
        /// <summary>
        /// True while ShowReportWizard is awaiting its helper; the item report command's
        /// can-execute check reads it, so the button and Ctrl+R stay disabled until the wizard
        /// returns.
        /// </summary>
        private bool _hasReportWizardOpen;

        /// <summary>
        /// Both the batch processing feature and the ration batch processing function permission
        /// are required; either alone hides the button.
        /// </summary>
        public bool HasAccessBatchProcessing
        {
            get
            {
                return Permissions.HasFeature(BestmixFeature.BatchProcessing) && 
                       Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_BatchProcessing);
            }
        }

        public bool HasFunctionItemReport
        {
            get
            {
                return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ItemReport);
            }
        }

        public override bool HasFunctionListReports
        {
            get
            {
                return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ListReport);
            }
        }

        public override bool AllowCopyToAnotherSite
        {
            get
            {
                return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_BpCopyToSites);
            }
        }

        /// <summary>
        /// Needs the livestock feeding function permission and also the feed feature.
        /// </summary>
        public bool HasFunctionLivestock
        {
            get
            {
                return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_LivestockFeeding) &&
                       Permissions.HasFeature(BestmixFeature.Feed);
            }
        }

        public bool HasFunctionFindRations
        {
            get
            {
                return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_FindRations);
            }
        }

        public RationOverviewViewModel()
            : base(BestmixToken.MsgBox_NoExistingRationTemplates, BestmixToken.UiLabel_CreateNewRation)
        {
        }

        /// <summary>
        /// Accessing .Value throws when the row has no TemplateId; the null-forgiving operator only
        /// silences the compiler warning.
        /// </summary>
        protected override Task<IEditViewModel> CreateEditViewModel(ListRation forListObject)
        {
            return CreateEditViewModel(forListObject.TemplateId!.Value);
        }

        /// <summary>
        /// Calls the API with the template id as the integer argument and deserializes the JSON
        /// result into a RationTemplateRowModel. It converts that model to a domain template and
        /// lets the factory build an edit view model bound to this overview's TabManager.
        /// </summary>
        protected override async Task<IEditViewModel> CreateEditViewModel(int templateId)
        {
            var templateRowModel = await ApiClient.ExecuteFunction(
                ApiFunction.GetRationTemplateRowModelById,
                new RationTemplate(),
                new FunctionArgument { Int = templateId }
            );
            var template = templateRowModel.Result.Json.FromJson<RationTemplateRowModel>().ToDomainObject();

            var formulaEditViewModelFactory = new FormulaEditViewModelFactory();
            return formulaEditViewModelFactory.CreateRationEditViewModelOpenedFromOverview(template, TabManager);
        }

        protected override Task<IEditViewModel> CreateViewModeViewModel(ListRation forListObject)
        {
            return CreateViewModeViewModel(forListObject.TemplateId!.Value);
        }

        /// <summary>
        /// Loads the template the same way as CreateEditViewModel and differs only in asking the
        /// factory for a view-mode view model.
        /// </summary>
        protected override async Task<IEditViewModel> CreateViewModeViewModel(int templateId)
        {
            var templateRowModel = await ApiClient.ExecuteFunction(
                ApiFunction.GetRationTemplateRowModelById,
                new RationTemplate(),
                new FunctionArgument { Int = templateId }
            );
            var template = templateRowModel.Result.Json.FromJson<RationTemplateRowModel>().ToDomainObject();

            var formulaEditViewModelFactory = new FormulaEditViewModelFactory();
            return formulaEditViewModelFactory.CreateRationViewModeViewModelOpenedFromOverview(template, TabManager);
        }

        /// <summary>
        /// The cast throws if the base hands over any view model other than a RationEditViewModel.
        /// </summary>
        protected override void OnBeforeOpeningNewlyCreatedEntity(IEditViewModel vm)
        {
            ((RationEditViewModel)vm).FromNewIntermediate = true;
        }

        /// <summary>
        /// False when nothing is selected, the row has no template, or the template's read
        /// permission is false or null.
        /// </summary>
        public override bool HasAccessReadOnTemplate => ((ListRation) SelectedItem)?.RationTemplate?.HasReadPermission == true;

        public override bool IsViewModeButtonVisible => true;

        protected override NorrorelImage EntityImage => BestmixImage.Ration;

        /// <summary>
        /// Filters the templates by Create permission on the Ration domain type, keyed by
        /// TemplateId and taking permissions from the list. Only one permission version name is
        /// accepted: Customer when isCustomerSpecific is true, otherwise General.
        /// </summary>
        protected override List<ListRationTemplate> FilterTemplatesOnCreatePermission(
            List<ListRationTemplate> templates, bool isCustomerSpecific = false)
        {
            var hasCustomerPermissionVersion = isCustomerSpecific
                ? new HashSet<string>
                    { PermissionVersions.HasCustomerPermissionVersion.Customer.Name }
                : new HashSet<string>
                    { PermissionVersions.HasCustomerPermissionVersion.General.Name };
            return Permissions.FilterForGivenDomainTypeSecurityProperty(
                templates,
                DomainTypes.BestmixDomainType.Ration,
                nameof(Ration.TemplateId),
                EntityPermission.Create,
                hasCustomerPermissionVersion,
                takePermissionFromList: true);
        }

        /// <summary>
        /// Each button is added only when its permission property is true at the time the groups
        /// are built. For example, a user with both batch processing and livestock rights gets two
        /// buttons in group 30, with priorities 100 and 101.
        /// </summary>
        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            var groupedMenuItems = await base.CreateGroupedButtons();

            if (HasFunctionFindRations)
            {
                groupedMenuItems.AddToSpecificGroup(20, new NorrorelMenuButton(
                    BestmixToken.Uilabel_FindRations,
                    BestmixImage.FindRation,
                    CommandBuilder.CreateAsync(ShowFindRationsWizard),
                    () => true,
                    priority: 81));
            }

            if (HasAccessBatchProcessing)
            {
                groupedMenuItems.AddToSpecificGroup(30, new NorrorelMenuButton(
                    BestmixToken.Ribbon_Page_BatchProcessing,
                    BestmixImage.BatchProcessing,
                    CommandBuilder.Create(BatchProcessing),
                    () => true,
                    priority: 100));
            }

            if (HasFunctionLivestock)
            {
                groupedMenuItems.AddToSpecificGroup(30, new NorrorelMenuButton(
                    BestmixToken.Button_LivestockFeeding,
                    BestmixImage.LivestockFeeding,
                    CommandBuilder.CreateAsync(ShowLivestockFeedingWizard),
                    () => true,
                    priority: 101));
            }

            if (HasFunctionItemReport)
            {
                // Only this command has a real can-execute check and a Ctrl+R shortcut; all the
                // others use a condition that is always true.
                groupedMenuItems.AddToSpecificGroup(40, new NorrorelMenuButton(
                    BestmixToken.UILabel_ItemReport,
                    BestmixImage.Report,
                    CommandBuilder.CreateAsync(() => ShowReportWizard(true), () => !_hasReportWizardOpen,
                        Key.R, ModifierKeys.Control),
                    () => true,
                    priority: 110));
            }
                    
            return groupedMenuItems;
        }
        
        /// <summary>
        /// One SharedQueryDefinition instance goes to the select, edit and result pages, so all
        /// three pages work on the same query. The pages run in list order: select, then edit, then
        /// results. The selection plugin is built from the result page, and the save plugin from
        /// the select page.
        /// </summary>
        private async Task ShowFindRationsWizard()
        {
            var queryDefinitionType = BestmixQueryDefinitionType.RationQueryDefinition;
            var queryDefinition = new SharedQueryDefinition();

            // The initial selection settings are keyed by the ration query definition name.
            var initSettings = UserSettingKey.GetOrCreateSelectConfigurationUserSettingKeysForQueryDefinitionFind(
                BestmixQueryDefinitionType.RationQueryDefinition.Name);

            var selectQueryDefinition = new SelectQueryDefinitionViewModel(queryDefinition, this, queryDefinitionType, initSettings);
            var resultViewModel = new FindRationResultViewModel(queryDefinition);

            var wizardPages = new List<IWizardPageViewModel>
            {
                selectQueryDefinition,
                new EditQueryViewModel(queryDefinition, queryDefinitionType),
                resultViewModel
            };

            var selectionPlugin = new SaveSelectionPlugin(resultViewModel, queryDefinitionType, 1);
            var savePlugin = new SaveQueryDefinitionPlugin(selectQueryDefinition, queryDefinitionType, 2);

            const double width = FindWizardWidth;

            // The window size comes from the WizardFindEntity user setting, with 1200 by 600
            // passed in as the size.
            var wizardSettings = new WizardSettings(
                BestmixToken.Uilabel_FindRations,
                BestmixImage.FindRation,
                UserSettingsService.Controls.GetOrCreateUserSettingForWindow(
                    UserSettingKey.WizardFindEntity, width, FindWizardHeight),
                UserSettingKey.WizardProgressBarIsCollapsed);
            var wizardContext = new WizardContext(wizardPages, new List<IWizardPlugin> { selectionPlugin, savePlugin }, wizardSettings);
            await DialogProvider.ShowWizard(wizardContext, this, true);
        }

        /// <summary>
        /// The wizard starts at the selected ration's customer. It starts with no customer when the
        /// selection is not a ListRation or its CustomerId is -1: CustomerId 42 passes 42, and -1
        /// passes null.
        /// </summary>
        private async Task ShowLivestockFeedingWizard()
        {
            var wizardHelper = new LivestockFeedingWizardHelper(this);
            int? customerIdStart = null;
            if (SelectedItem is ListRation listRation)
            {
                customerIdStart = listRation.CustomerId == -1 ? null : listRation.CustomerId;
            }

            await wizardHelper.ShowLivestockFeedingWizard(customerIdStart);
        }

        /// <summary>
        /// The dialog receives only the items returned by GetSelectedItemsWithUpdatePermission, so
        /// selected rows that fail that check are left out.
        /// </summary>
        private void BatchProcessing()
        {
            var vm = new SelectBatchProcessingViewModel<ListRation>(GetSelectedItemsWithUpdatePermission(), this);
            DialogProvider.ShowDialog(vm, this);
        }

        /// <summary>
        /// Public and shared by item and list reports. isItemReport chooses which selected ids are
        /// collected and is passed on to the helper. The flag is set before the helper runs and
        /// cleared only after its wizard task completes.
        /// </summary>
        public async Task ShowReportWizard(bool isItemReport)
        {
            _hasReportWizardOpen = true;
            var selectedIds = GetSelectedIds(isItemReport);

            var reportWizardHelper = new ReportWizardHelper<Ration, ListRation>(this, isItemReport, this);
            await reportWizardHelper.ShowReportWizard(selectedEntityItems: selectedIds);
            
            _hasReportWizardOpen = false;
        }

        /// <summary>
        /// Gates the base class's set-reference feature on the ration set-reference function
        /// permission.
        /// </summary>
        protected override bool HasFunctionSetReferenceOverview
        {
            get
            {
                return Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_SetReferenceRations);
            }
        }
    }
}
