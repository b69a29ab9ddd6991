/*
 * Extends a formula overview screen that uses templates with two toolbar actions and checks on
 * editing. CreateGroupedButtons adds a list-report button when HasFunctionListReports is true, and
 * CreateAdditionalButtons adds a set-reference button whose visibility follows
 * HasFunctionSetReferenceOverview. Setting a reference keeps only the selected formulas the user
 * may update, locks them as a group, and shows a dialog. It then unlocks them and refreshes the
 * list if changes were applied. EditEntity refuses blocked recipes without the override
 * permission, times the base edit, and in internal scope posts a performance notification whose
 * action shows the timing log.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;
using Newtonsoft.Json.Linq;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract class
        FormulaOverviewViewModel<TListFormula, TFormula, TListFormulaTemplate> :
            HasTemplateOverviewViewModel<TListFormula, TFormula, TListFormulaTemplate>
        where TListFormula : class, IListFormula, new()
        where TFormula : Domain.DomainObjects.Formulas.Formula, new()
        where TListFormulaTemplate : class, IListFormulaTemplate, new()

    {
        protected FormulaOverviewViewModel(NorrorelTranslateToken noExistingTemplatesToken, NorrorelTranslateToken createNewToken)
            : base(noExistingTemplatesToken, createNewToken)
        {
        }

        public abstract bool HasFunctionListReports { get; }

        protected override void CreateAdditionalButtons(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // The can-execute delegate always returns true, so availability depends only on the
            // visibility flag.
            NorrorelMenuButton setReferenceButton = new NorrorelMenuButton(BestmixToken.Button_SetReference, BestmixImage.Reference,
                CommandBuilder.CreateAsync(SetReference), () => true, 90).WithIsVisible(HasFunctionSetReferenceOverview);
            
            buttonGroupsCollection.AddToSpecificGroup(30, setReferenceButton);
        }

        protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
        {
            var buttonGroupsColletion = await base.CreateGroupedButtons();
            
            if (HasFunctionListReports)
            {
                // Ctrl+D also opens the list-report dialog, but only when the button is added,
                // because the shortcut is registered on this command.
                buttonGroupsColletion.AddToSpecificGroup(40, new NorrorelMenuButton(BestmixToken.UILabel_ListReports, BestmixImage.ListReport,
                    CommandBuilder.CreateAsync(ShowListReportsDialog, null, Key.D, ModifierKeys.Control), () => true, 120));
            }


            return buttonGroupsColletion;
        }
        
        protected override Task<TFormula> CreateNewEntity(NorrorelDomainSubType subtype)
        {
            // FormulaCreateDialogViewModel<TFormula> picks the dialog that the shared helper shows
            // when it creates the new formula for this view model.
            HasTemplateOverviewViewModelHelper<TListFormula, TFormula, TListFormulaTemplate, FormulaCreateDialogViewModel<TFormula>> helper = new(this);
            return helper.CreateNewEntity(subtype);
        }

        protected abstract bool HasFunctionSetReferenceOverview { get; }

        private async Task SetReference()
        {
            // The button's can-execute always returns true, so this repeats the visibility check
            // before any locking happens.
            if (!HasFunctionSetReferenceOverview)
            {
                return;
            }

            var selectedFormulas = GetSelectedListObjects(true);
            // Selected formulas without update permission are dropped silently, and only the
            // remaining ones are locked and passed to the dialog.
            selectedFormulas = selectedFormulas.Where(x => x.HasUpdatePermission).ToList();
           
            EntityLockHelper entityLockHelper = new EntityLockHelper();
            // CancelCurrentAction ends the action before any dialog opens. Any other result
            // continues, and the same helper goes to the dialog so it works against these locks.
            var lockGroupResult = await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.SettingReference, selectedFormulas.Select(x => x.GetTypedId()).ToList(), this);
            if (lockGroupResult == LockResult.CancelCurrentAction)
            {
                return;
            }
            
            FormulaSetReferenceDialogViewModel<TListFormula> viewModel = new(entityLockHelper);
            viewModel.Initialize(selectedFormulas);
            
            var applyChanges = await DialogProvider.ShowDialog(viewModel, this);
            // Unlocking starts right after the dialog closes, whether or not changes were applied.
            // It runs alongside the refresh and is awaited at the end.
            var unlockEntityGroupTask = entityLockHelper.UnlockEntityGroup();

            if (applyChanges)
            {
                await RefreshData(true, true);
            }
            
            await unlockEntityGroupTask;
        }
        
        public override async Task EditEntity(TListFormula listObject, string entityPassword = null)
        {
            // Only ListRecipe rows are checked. Other formula list types open without the blocked
            // test.
            if (listObject is ListRecipe { BlockedRecipe: true } &&
                !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotOpenBlockedRecipe, BestmixToken.Field_BlockedRecipe);
                return;
            }

            // The timer is started with the formula code before the base edit, so the report below
            // covers the whole load.
            FormulaPerformanceTimer.Init(listObject.Code);

            await base.EditEntity(listObject, entityPassword);

            FormulaPerformanceTimer.Report("FormulaOverview-after-EditEntity");

            if (NorrorelApplication.CurrentApplication.IsInternalScope)
            {
                // ContextIdle priority delays the notification until the dispatcher has handled
                // pending work, so the opened editor is processed first.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, () => ShowPerformanceNotification(listObject));
            }
        }

        /// <summary>
        /// The notification is awaited here inside the dispatcher callback, so EditEntity does not
        /// wait for it.
        /// </summary>
        private async void ShowPerformanceNotification(TListFormula listObject)
        {
            await DialogProvider.ShowNotification("Formula performance", $"Loaded {listObject.Code} in {FormulaPerformanceTimer.GetTotalTime()} ms", NorrorelImage.ConnectionSucceeded, ShowPerformanceLog);
        }


        private Task ShowPerformanceLog()
        {
            // Log entries are joined one per line, copied to the clipboard, and then shown in a
            // message box with no owner.
            string message = string.Join("\n", FormulaPerformanceTimer.GetPerfLog());
            ClipboardProvider.SetData(message);
            DialogProvider.ShowMessageBox(null, message.AsToken(), "Entity loading log - also copied to clipboard".AsToken());
            return Task.CompletedTask;
        }

        private Task ShowListReportsDialog()
        {
            var selectedIds = GetSelectedIds(false);
            SelectListReportViewModel<TListFormula>  viewModel = new(this, selectedIds);
            return DialogProvider.ShowDialog(viewModel, this);
        }
    }
}
