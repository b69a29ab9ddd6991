/*
 * Dialog for copying several rows selected in an overview, shown with the view of
 * SelectCopyMethodDialogViewModel. The allow flags passed to the constructor decide which buttons
 * exist, while the can flags only decide whether the two copy buttons are enabled and can be
 * changed later through notifying properties. Copy closes the dialog and hands the overview's
 * selected list objects to CopyMultipleFactory.Copy. Copy to another site starts the
 * batch-processing copy-to-sites wizard for recipes or rations.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Common
{
    /// <summary>
    /// No view of its own; it borrows the generic single-copy dialog's view.
    /// </summary>
    [UseViewFrom(typeof (SelectCopyMethodDialogViewModel<>))]
    public class SelectCopyMultipleMethodDialogViewModel<TList> : ButtonBarDialogViewModelBase where TList : class, IListObject, new()
    {
        private readonly OverviewViewModel<TList> _overviewViewModel;
        /// <summary>
        /// Title uses the plural translated name of the TList domain type.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_CopyEntity.WithParamsToLower(NorrorelDomainType.GetByType<TList>().TranslateTokenPlural.TokenTranslatedValue);

        /// <summary>
        /// Nothing in this class sets it, so it keeps its default false unless changed from
        /// outside.
        /// </summary>
        public bool ShowRadioButtonsForSelectiveCopy
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(ShowRadioButtonsForSelectiveCopy));
            }
        }

        /// <summary>
        /// Read by the to-new button's can-execute delegate.
        /// </summary>
        public bool CanCopyToNew
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(CanCopyToNew));
            }
        }

        /// <summary>
        /// Read by the customer-specific button's can-execute delegate.
        /// </summary>
        public bool CanCopyToNewCustomer
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(CanCopyToNewCustomer));
            }
        }

        /// <summary>
        /// The can flags set initial enabled state; the allow flags decide which buttons are
        /// created at all.
        /// </summary>
        public SelectCopyMultipleMethodDialogViewModel(OverviewViewModel<TList> overviewViewModel,
            bool canCopyToNew, bool canCopyToNewCustomerSpecific,  bool allowCopyToNew, bool allowCopyToNewCustomer, bool allowCopyToAnotherSite)
        {
            _overviewViewModel = overviewViewModel;

            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.CopyMethod_Dialog, 400, 200);
            Icon   = NorrorelImage.Copy;
            CanCopyToNew = canCopyToNew;
            CanCopyToNewCustomer = canCopyToNewCustomerSpecific;
            Buttons = CreateButtons(allowCopyToNew, allowCopyToNewCustomer, allowCopyToAnotherSite);
        }

        protected Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection CreateButtons(bool allowCopyToNew, bool allowCopyToNewCustomer, bool allowCopyToAnotherSite)
        {
            var amc = new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuItemCollection();
            if (allowCopyToNew)
                amc.Add(new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                    NorrorelTranslateToken.UiLabel_ToNew,
                    NorrorelImage.Copy,
                    CommandBuilder.CreateAsync(o => Copy(CopyMethod.CopyToNew)),
                    () => CanCopyToNew,
                    noHintInTooltip: true
                ));

            if (allowCopyToNewCustomer)
                amc.Add(new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                    NorrorelTranslateToken.UiLabel_ToCustomerSpecific,
                    BestmixImage.CopyToCustomerSpecific,
                    CommandBuilder.CreateAsync(o => Copy(CopyMethod.CopyToNewCustomerSpecific)),
                    () => CanCopyToNewCustomer,
                    noHintInTooltip: true
                ));

            // Always enabled once created.
            if (allowCopyToAnotherSite)
                amc.Add(new Norrorel.Framework.Frontend.Classes.Menu.NorrorelMenuButton(
                    BestmixToken.Button_CopyToSites, BestmixImage.CopyToAnotherSite,
                    CommandBuilder.CreateAsync(o => CopyToAnotherSite()),
                    () => true,
                    noHintInTooltip: true));

            return amc;
        }

        private async Task Copy(CopyMethod copyMethod)
        {
            // The dialog is closed before the copy begins.
            await TryCloseAsync();
            // The domain type comes from the overview's current SelectedItem, not from TList, and
            // that item must implement IMapsToDomainType or the cast throws.
            await CopyMultipleFactory.Copy(_overviewViewModel, _overviewViewModel.GetSelectedListObjects(true), copyMethod, ((IMapsToDomainType)_overviewViewModel.SelectedItem).GetMappedDomainType());
        }

        private async Task CopyToAnotherSite()
        {
            // The helper gets every selected item, while only SelectedItem decides which wizard
            // opens.
            var batchProcessingPerfWizardHelper = new BatchProcessingPerfWizardHelper(this, _overviewViewModel.SelectedItems.Cast<IListObject>().ToList(), _overviewViewModel);
            // When SelectedItem is neither a recipe nor a ration, no wizard opens; each lambda
            // supplies the template display value of a copied entity.
            if (_overviewViewModel.SelectedItem is ListRecipe)
            {
                await batchProcessingPerfWizardHelper.ShowFormulaCopyToSitesWizard<ListRecipe, Bestmix.Domain.DomainObjects.Formulas.Recipe>(BestmixToken.UiLabel_BatchProcessingRecipesCopyToSites, x => x.CopiedEntity.RecipeTemplate.DisplayValue);
            }
            else if (_overviewViewModel.SelectedItem is ListRation)
            {
                await batchProcessingPerfWizardHelper.ShowFormulaCopyToSitesWizard<ListRation, Bestmix.Domain.DomainObjects.Formulas.Ration>(BestmixToken.UiLabel_BatchProcessingRationsCopyToSites, x => x.CopiedEntity.RationTemplate.DisplayValue);
            }
        }
    }
}
