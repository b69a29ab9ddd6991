/*
 * Drives one page of a production order approval wizard, where the user chooses which actions
 * (approve, generate report, export) apply to the production order held in the shared state. The
 * constructor builds a single action row and seeds its report and export flags from function
 * permissions and configuration settings, copying them into the shared state. OnInitialized adds a
 * report preview page when reporting is already chosen, then builds the grid. Later edits to the
 * report checkbox add or remove that page, and the HasReportStep flag in the shared state stops
 * this page from registering a second copy. EvaluatePage checks the configuration behind any
 * chosen report or export before the wizard may move on.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Wizard.ApproveProductionOrder
{
    public sealed class ActionsViewModel : WizardExPageViewModelBase
    {
        private NorrorelGridContext<ApprovePoActionRow> actionsGridContext;
        private NorrorelObservableCollection<ApprovePoActionRow> actionRows = new NorrorelObservableCollection<ApprovePoActionRow>();
        /// <summary>
        /// Re-evaluated on every access rather than cached, so the constructor, OnInitialized and
        /// grid building each query the permission again.
        /// </summary>
        private bool HasFunctionItemReport => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.ProductionOrderFunction_ItemReport, false);

        private bool HasFunctionExport => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.ProductionOrderFunction_Export, false);

        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Button_Actions;
        public NorrorelTranslateToken ProductionOrdersToken => BestmixDomainType.ProductionOrder.TranslateTokenPlural;
        public ISharedApproveProductionOrder SharedState { get; }

        public NorrorelGridContext<ApprovePoActionRow> ActionsGridContext { get => actionsGridContext; set { if (Equals(actionsGridContext, value)) return; actionsGridContext= value; OnPropertyChanged(); } }

        public NorrorelObservableCollection<ApprovePoActionRow> ActionRows { get => actionRows; set { if (Equals(actionRows, value)) return; actionRows = value; OnPropertyChanged(); } }

        public ActionsViewModel(ISharedApproveProductionOrder sharedState)
        {
            SharedState = sharedState;
            Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(DisplayToken);

            // The grid only ever holds this one row, for the order carried in the shared state.
            var actionRow = new ApprovePoActionRow(SharedState.ProductionOrder);
            // With no configuration, Report and Export keep their default false on the row, and
            // the shared state's values are left as they were.
            if(sharedState.Configuration is not null)
            {
                // The chained assignment gives the row and the shared state the same value, which
                // needs both the permission and the setting: a permitted user whose setting is off
                // gets false.
                SharedState.Report = actionRow.Report = HasFunctionItemReport && sharedState.Configuration.Settings.ApprovePoGenerateReport;

                SharedState.Export = actionRow.Export = HasFunctionExport && sharedState.Configuration.Settings.ApprovePoExport;
            }

            ActionRows.Add(actionRow);
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The shared HasReportStep flag keeps the preview page from being registered twice
            // when reporting was already set up.
            if (HasFunctionItemReport && !SharedState.HasReportStep && ActionRows.Any(r => r.Report))
            {
                SharedState.HasReportStep = true;

                await Wizard.RegisterPage(new ReportPreviewViewModel(SharedState), 1);
            }

            // The grid is built after any page registration, so the columns reflect the same
            // permission checks.
            CreateActionsGridContext();
        }

        public override async Task<bool> EvaluatePage()
        {
            await Task.CompletedTask;

            // Cleared first so that messages from an earlier evaluation do not block the page once
            // the problem is resolved.
            Errors.Clear();

            if (ActionRows.Any(r => r.Report))
            {
                // A missing configuration id gets its own message. Otherwise, a disabled setting
                // or a lack of read permission produces a message naming the configuration's code
                // and description.
                if (SharedState.Configuration?.Settings?.ApprovePoItemReportConfigurationId is null)
                {
                    Errors.Add(BestmixToken.UILabel_NoReportConfiguration);
                }
                else if (SharedState.Configuration?.Settings?.ApprovePoGenerateReport != true || !SharedState.Configuration.Settings.ApprovePoItemReportConfiguration.HasReadPermission)
                {
                    Errors.Add(BestmixToken.UILabel_ProblemWithTheReportConfiguration.WithParamsToLower(SharedState.Configuration?.Settings.ApprovePoItemReportConfiguration.Code, SharedState.Configuration?.Settings.ApprovePoItemReportConfiguration.DescriptionOrNoDescription));
                }
            }

            // Export uses one message for all three causes: a missing id, a disabled setting, or
            // no read permission.
            if (ActionRows.Any(r => r.Export) &&
                (SharedState.Configuration?.Settings?.ExportProductionOrdersConfigurationId is null || SharedState.Configuration?.Settings?.ApprovePoExport != true || !SharedState.Configuration.Settings.ExportProductionOrdersConfiguration.HasReadPermission))
            {
                Errors.Add(BestmixToken.UILabel_NoExportConfiguration);
            }

            // The page passes only when neither check added an error.
            return Errors.Any() == false;
        }

        private void CreateActionsGridContext()
        {
            var context = new NorrorelGridContext<ApprovePoActionRow>();

            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.ProductionOrder.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.ProductionOrder.DescriptionText);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ProductionOrder.ExtendedDescriptionText).WithIsVisible(false);

            context.AddFieldLabel(BestmixToken.Field_ProductCode, x => x.ProductionOrder.ProductCode);
            context.AddFieldLabel(BestmixToken.Field_ProductDescription, x => x.ProductionOrder.ProductMaster.DescriptionOrNoDescription);
            context.AddFieldLabel(BestmixToken.Field_ProductSite, x => x.ProductionOrder.SiteDescription);
            context.AddFieldLabel(BestmixToken.Field_ProductCustomer, x => x.ProductionOrder.CustomerDescription).WithIsVisible(false);

            // The approve column is always shown, while the report and export columns below depend
            // on function permissions.
            context.AddFieldCheckBox(BestmixToken.Field_Approve, x=>x.Approve,false);
            if (HasFunctionItemReport)
            {
                // OnGenerateReportEdited keeps SharedState.Report and the report preview page in
                // step with this checkbox.
                context.AddFieldCheckBox(BestmixToken.Field_GenerateReport, x => x.Report, true, OnGenerateReportEdited, false);
            }
            if (HasFunctionExport)
            {
                context.AddFieldCheckBox(BestmixToken.Field_Export, x => x.Export, true, OnExportEdited, false);
            }

            // The grid gets the same collection instance, so it edits the rows the validation
            // reads.
            context.Items = ActionRows;

            // Grid layout settings are stored under a key specific to this wizard grid and are
            // cast to the control setting interface.
            context.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(Bestmix.Domain.NorrorelEnums.UserSettingKey.ApprovePo_Wizard_Actions_Grid);

            ActionsGridContext = context;

        }

        /// <summary>
        /// Copies the edited value into SharedState.Export. No wizard page depends on it, so
        /// nothing is registered. A cell value that is not a bool would make the cast throw.
        /// </summary>
        private Task OnExportEdited(RowCellValue arg)
        {
            var isChecked = (bool)arg.CellValue;
            SharedState.Export = isChecked;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checking the box registers the preview page if it is absent, and unchecking it
        /// unregisters the page if present. For example, checking then unchecking adds the page and
        /// then removes it, leaving HasReportStep false.
        /// </summary>
        private async Task OnGenerateReportEdited(RowCellValue arg)
        {
            var isChecked = (bool)arg.CellValue;
            SharedState.Report = isChecked;

            if (isChecked && !SharedState.HasReportStep)
            {
                SharedState.HasReportStep = true;

                await Wizard.RegisterPage(new ReportPreviewViewModel(SharedState), 1);
            }
            else if (!isChecked && SharedState.HasReportStep)
            {
                SharedState.HasReportStep = false;
                await Wizard.UnregisterPage<ReportPreviewViewModel>();
            }
        }

        /// <summary>
        /// One selectable set of actions for a production order. Each setter raises PropertyChanged
        /// only when the value actually changes.
        /// </summary>
        public class ApprovePoActionRow : INotifyPropertyChanged
        {
            /// <summary>
            /// Approve starts checked, while Report and Export start false until the page
            /// constructor sets them.
            /// </summary>
            private bool approve = true;
            private bool report;
            private bool export;
            public ApprovePoActionRow(ProductionOrder productionOrder)
            {
                this.ProductionOrder = productionOrder;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public ProductionOrder ProductionOrder { get; }
            public bool Approve { get => approve; set { if (approve == value) { return; } approve = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Approve))); } }

            public bool Report { get => report; set { if (report == value) { return; } report = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Report))); } }

            public bool Export { get => export; set { if (export == value) { return; } export = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Export))); } }
        }
    }
}
