/*
 * Runs the livestock-feeding wizard from start to finish. It first loads the ration configurations
 * and a default configuration, and fetches the customers the user may read. It then opens an empty
 * lock group and builds seven wizard pages that all share one SharedLivestockFeeding object. After
 * the dialog returns, it releases the locks and closes the configuration. The page order in the
 * list is the order the wizard presents them.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class LivestockFeedingWizardHelper
{
    private readonly ViewModelBase _ownerViewModel;

    public LivestockFeedingWizardHelper(ViewModelBase ownerViewModel)
    {
        _ownerViewModel = ownerViewModel;
    }

    public async Task<bool> ShowLivestockFeedingWizard(int? preselectedCustomerId, Ration? ration = null)
    {
        var entityLockHelper = new EntityLockHelper();
        // Every page receives this same instance, so what one page sets is seen by the later
        // pages. OpenedRation is null when no existing ration is passed in.
        var sharedState = new SharedLivestockFeeding
        {
            OpenedRation = ration,
        };

        var configurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.LivestockFeedingRations);
        var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(null, null, false);
        var defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.LivestockFeedingRations, selectedEntitiesForConfiguration, null, null);

        // Only customers with a positive id are kept; for example, entries with id 0 or -1 never
        // reach the customer page.
        var customers = (await _ownerViewModel.ApiClient.GetListObjects<ListCustomer>(ApiFilter.ForField("HasReadPermission", true.ToString())))
            .Where(c => c.Id > 0).ToList();

        // The lock group starts with no items. RationOverviewViewModel gets this same helper, so
        // locks it takes belong to this group and are released together below.
        await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.SelectingItems, [], _ownerViewModel);

        // Held in its own variable because its SelectedConfiguration is read again after the
        // wizard closes.
        var selectLivestockFeedingConfigurationViewModel = new SelectLivestockFeedingConfigurationViewModel(sharedState, configurations, selectedEntitiesForConfiguration);
        var pages = new List<IWizardExPageViewModel>
        {
            selectLivestockFeedingConfigurationViewModel,
            new SelectCustomerViewModel(sharedState, customers, preselectedCustomerId),
            new RationOverviewViewModel(sharedState, entityLockHelper),
            new LivestockFeedingSettingsViewModel(sharedState, BestmixToken.UiLabel_Settings),
            new AnimalsViewModel(sharedState),
            new CalculationViewModel(sharedState),
            new ReportPreviewViewModel(sharedState),
        };
        var s = new WizardExSettings(BestmixToken.UiLabel_LivestockFeeding, BestmixImage.LivestockFeeding,
            _ownerViewModel.UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.LivestockFeeding_Wizard_Window, 1400, 800),
            UserSettingKey.WizardProgressBarIsCollapsed);
        var c = new WizardExContext(pages, s)
        {
            CloseWizardOnSuccessFullFastFinish = false,

        };
        var result = await _ownerViewModel.DialogProvider.ShowWizardExtended(c, _ownerViewModel);
        // Runs whatever the wizard result was. Closing falls back to the default configuration
        // when the user selected none.
        await entityLockHelper.UnlockEntityGroup();
        await ConfigurationHelper.CloseConfiguration(sharedState, selectLivestockFeedingConfigurationViewModel.SelectedConfiguration ?? defaultConfiguration);
        return result;
    }
}
