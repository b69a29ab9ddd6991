/*
 * Coefficient set overview that adds a batch-processing button when the user has both the function
 * permission and the batch-processing feature. The button opens a four-page wizard: configuration
 * choice, coefficient sets the user may update, coefficients the user may read, and the processing
 * step. Every page gets the same SharedConfiguration instance, which carries selections from one
 * page to the next. The selected rows seed both the default configuration and the wizard helper.
 */
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.CoefficientSet;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Main;

[UseViewFromAttribute(typeof(OverviewViewModel<ListCoefficientSet>))]
public class CoefficientSetOverviewViewModel : BestmixOverviewViewModel<ListCoefficientSet>
{
    /// <summary>
    /// Used both to load the configurations and as the wizard title token.
    /// </summary>
    public NorrorelEnum ConfigurationComposedType => BestmixConfigurationComposedType.BatchProcessingCoefficientSetsCoeficientValues;

    public bool HasAccessBatchProcessingButton => Permissions.HasFunctionPermission(BestmixFunctionPermission.CoefficientSetFunction_BatchProcessingCoefficientValues)
                                                  && Permissions.HasFeature(BestmixFeature.BatchProcessing);

    protected override async Task<NorrorelMenuItemGroupCollection> CreateGroupedButtons()
    {
        var groupedButtons = await base.CreateGroupedButtons();

        if (HasAccessBatchProcessingButton)
        {
            // Placed in menu group 30 with a can-execute that always returns true, so access is
            // settled only by the permission check above when the menu is built.
            groupedButtons.AddToSpecificGroup(30,
                new NorrorelMenuButton(
                    BestmixToken.Button_CoefficentSet_BatchProcessing,
                    BestmixImage.BatchProcessing,
                    CommandBuilder.CreateAsync(ShowBatchProcessingCoefficientValuesWizard), () => true)
            );
        }

        return groupedButtons;
    }

    private async Task ShowBatchProcessingCoefficientValuesWizard()
    {
        // Only selected rows the user may update seed the wizard; if none are returned the id list
        // stays null.
        var selectedItems = GetSelectedItemsWithUpdatePermission();
        var selectedItemIds = selectedItems?.Select(x => x.Id).ToList();

        // One shared state object passed to every page so each page sees earlier selections.
        var sharedState = new SharedConfiguration();

        var configurations = await ConfigurationHelper.GetConfigurations(ConfigurationComposedType);
        var selectedEntities = new SelectedEntitiesForConfiguration(selectedItemIds, null);
        // The default configuration is pre-filled with the selected ids.
        var configuration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(this, ConfigurationComposedType, selectedEntities, null, null);

        var permission = EntityPermission.Update;
        // Limits the coefficient set list to update permission, matching the permission handed to
        // that page.
        var filter = FilterHelper.CreateFilter<ListCoefficientSet>(permission);

        // Coefficient sets go into the Main configuration slot and coefficients into Index2, the
        // latter needing only read permission.
        var pages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationPerfViewModel(sharedState, configuration, configurations, selectedEntities, 
                    UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.CoefficientSet.Name, BestmixDomainType.Coefficient.Name), TabManager),
                new SelectWithListControlPerfViewModel<ListCoefficientSet>(sharedState,
                    ConfigurationObjectIndex.Main, permission, true, null, filter),
                new SelectWithListControlPerfViewModel<ListCoefficient>(sharedState,
                    ConfigurationObjectIndex.Index2, EntityPermission.Read, true),
                new CoefficientSetProcessingViewModel(sharedState)
            };

        // The helper receives the original selection and this overview; the processing page type
        // is given as the generic argument.
        var bathProcessingPerfWizardHelper = new BatchProcessingPerfWizardHelper(null, selectedItems, this);
        await bathProcessingPerfWizardHelper.ShowWizard<CoefficientSetProcessingViewModel>(pages, ConfigurationComposedType.DisplayToken,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.CoefficientSet.Name, BestmixDomainType.Coefficient.Name));
    }
}
