/*
 * Builds the ingredient batch processing menu and runs two of its wizards here: ingredient detail
 * and update premix ingredients. Each menu button is always created, and its visibility comes from
 * feature and function permissions. Some commands open wizards defined in this class, and the rest
 * go to `_innerWizardHelper`. The detail wizard builds its pages on the class-wide `_sharedState`
 * and the current `_selectedItemIds`. The premix wizard creates its own shared state and limits
 * the ingredient list to those with product sources. Once that wizard closes, it enqueues a
 * backend job, waits for it, and then shows either a log file dialog or an information dialog.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.UpdatePremixIngredients;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientDetail;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf
{
    /// <summary>
    /// Helper class that provides the menu for, and manages the performance-optimized batch processing wizard flows
    /// for ingredients, recipes and premixes.
    /// </summary>
    public partial class BatchProcessingPerfWizardHelper
    {
        /// <summary>
        /// Returns the ingredient batch processing menu buttons, filtered by user permissions and
        /// whether sites/customers batch processing features are enabled.
        /// </summary>
        public NorrorelMenuItemCollection GetIngredientBatchProcessingButtons()
        {
            // Hidden buttons are still added to the collection. Visibility is set per button with
            // WithIsVisible, so the collection always holds eleven items.
            var buttons = new NorrorelMenuItemCollection();

            buttons.Add(new NorrorelMenuButton(BestmixToken.Batchprocessing_IngredientBaseAnalysis, BestmixImage.Nutrient, CommandBuilder.CreateAsync(ShowIngredientBaseAnalysisWizard)).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpBaseAnalysis)));
            // Site buttons need both the ManageSites feature and the function permission. Customer
            // buttons, such as the next one, need only the function permission.
            buttons.Add(new NorrorelMenuButton(BestmixToken.BatchProcessing_IngredientSiteOverlayAnalysis, BestmixImage.SiteAnalysis, CommandBuilder.CreateAsync(ShowIngredientSiteAnalysisWizard)).WithIsVisible(Permissions.HasFeature(BestmixFeature.ManageSites) && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpSiteAnalysis)));
            buttons.Add(new NorrorelMenuButton(BestmixToken.BatchProcessing_IngredientCustomerOverlayAnalysis, BestmixImage.CustomerAnalysis, CommandBuilder.CreateAsync(ShowIngredientCustomerAnalysisWizard)).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpCustomerAnalysis)));
            // The pricelist wizards take no argument, so this lambda ignores the command parameter
            // `o` and forwards the call to `_innerWizardHelper`.
            buttons.Add(new NorrorelMenuButton(BestmixToken.Batchprocessing_IngredientPricelistBasePrices, BestmixImage.IngredientPriceList, CommandBuilder.CreateAsync(o => _innerWizardHelper.ShowIngredientPricelistBasePricesWizard())).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpBasePrices)));
            buttons.Add(new NorrorelMenuButton(BestmixToken.Batchprocessing_IngredientPricelistSitePrices, BestmixImage.SitePrice, CommandBuilder.CreateAsync(o => _innerWizardHelper.ShowIngredientPricelistSitePricesWizard())).WithIsVisible(Permissions.HasFeature(BestmixFeature.ManageSites) && Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpSitePrices)));
            buttons.Add(new NorrorelMenuButton(BestmixToken.Batchprocessing_IngredientPricelistCustomerPrices, BestmixImage.CustomerPrice, CommandBuilder.CreateAsync(o => _innerWizardHelper.ShowIngredientPricelistCustomerPricesWizard())).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpCustomerPrices)));
            // The parameter and production parameter wizards are passed as method groups, so the
            // command invokes them directly.
            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_ParameterValues, BestmixImage.Parameter, CommandBuilder.CreateAsync(_innerWizardHelper.ShowIngredientParameterWizard)).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpParameter)));
            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_ProductionParameters, BestmixImage.ProductionParameters, CommandBuilder.CreateAsync(_innerWizardHelper.ShowIngredientProductionParametersWizard)).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpProdParameters)));
            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Detail, BestmixImage.Ingredient, CommandBuilder.CreateAsync(ShowIngredientDetailWizard)).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpDetail)));
            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_UpdatePremixIngredients, BestmixImage.IngredientLinkedToProduct, CommandBuilder.CreateAsync(ShowIngredientUpdatePremixIngredientsWizard)).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpUpdatePremixIngredients)));
            buttons.Add(new NorrorelMenuButton(BestmixToken.UiLabel_Allergens, BestmixImage.Allergen, CommandBuilder.CreateAsync(ShowIngredientAllergensWizard)).WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.IngredientFunction_BpAllergens)));
            return buttons;
        }

        // ── Ingredient detail ─────────────────────────────────────────────────────────────────────

        /// <summary>
        /// Shows the ingredient detail batch processing wizard.
        /// </summary>
        private async Task ShowIngredientDetailWizard()
        {
            // Loads every stored configuration of the ingredient detail composed type, which the
            // first page offers for selection.
            var wizardConfigurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsDetail);
            // Wraps the current selection `_selectedItemIds` with a null second argument. The
            // default configuration is then resolved against these ids.
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds, null);
            // Unlike the premix flow, this uses the non-working-copy variant and passes
            // `_viewModelBase`.
            var defaultWizardConfiguration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingIngredientsDetail, selectedEntitiesForConfiguration);

            // Limits the selectable list to ingredients the user holds Update permission on,
            // because the detail wizard modifies them.
            var filter = FilterHelper.CreateFilter<ListIngredient>(Norrorel.Framework.Enums.EntityPermission.Update);

            // All four pages share `_sharedState`, so a choice made on one page is visible to the
            // pages after it. The select-configuration page keys its user settings by the
            // Ingredient and Nutrient domain names.
            List<IWizardPageViewModel> wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationPerfViewModel(_sharedState,
                                                       defaultWizardConfiguration,
                                                       wizardConfigurations,
                                                       selectedEntitiesForConfiguration,
                                                       UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Ingredient.Name,
                                                                                                                                  BestmixDomainType.Nutrient.Name),
                                                       _wizardOwner.TabManager),
                new SelectWithListControlPerfViewModel<ListIngredient>(_sharedState, ConfigurationObjectIndex.Main, Norrorel.Framework.Enums.EntityPermission.Update, true, filter: filter),
                new ConfigurationSettingsPerfViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
                new IngredientDetailProcessingViewModel(_sharedState)
            };

            // The generic argument is the processing page type. The title token and the
            // ingredient-scoped settings key identify this wizard.
            await this.ShowWizard<IngredientDetailProcessingViewModel>(wizardPages, BestmixToken.UiLabel_BatchProcessingIngredientsDetail, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name));
        }

        // ── Ingredient update premix ingredients ──────────────────────────────────────────────────

        /// <summary>
        /// Shows the "Update Premix Ingredients" batch processing wizard.
        /// </summary>
        private async Task ShowIngredientUpdatePremixIngredientsWizard()
        {
            // The wizard opens only when no update is reported as running. It returns without
            // showing anything otherwise.
            if (IsUpdatePremixIngredientsInProgress())
            {
                return;
            }
            // A fresh shared state is used instead of `_sharedState`. This means
            // CanStartUpdatePremixIngredients and the settings from an earlier run cannot carry
            // over, and this object is read again after the wizard closes.
            var sharedState = new SharedUpdatePremixIngredientsInfo();

            var wizardConfigurations = await ConfigurationHelper.GetConfigurations(BestmixConfigurationComposedType.BatchProcessingIngredientsUpdatePremixIngredients);
            // An empty id list is passed, so the default configuration is not tied to the current
            // selection.
            var selectedEntitiesForConfiguration = new SelectedEntitiesForConfiguration(new List<int>(), null);
            var defaultWizardConfiguration = await ConfigurationHelper.GetDefaultConfiguration(BestmixConfigurationComposedType.BatchProcessingIngredientsUpdatePremixIngredients, selectedEntitiesForConfiguration);

            // Asks the backend, with an empty Ingredient as argument, for the ids of ingredients
            // that have product sources. The JSON reply is deserialized into an id sequence.
            IEnumerable<int> productSourceIds = (await _viewModelBase.ExecuteFunction(ApiFunction.GetIngredientIdsThatHaveProductSources, new Ingredient(), null)).Result.Json.FromJson<IEnumerable<int>>();
            // Starts from a Read-permission filter, because this flow only reads the chosen
            // ingredients and passes their ids to a backend job.
            var filter = FilterHelper.CreateFilter<ListIngredient>(Norrorel.Framework.Enums.EntityPermission.Read);
            var productSourceFilter = new NorrorelFilter<ListIngredient>();
            // Adds an id-match condition on the product source ids returned above.
            productSourceFilter.AddFilterOrFields(x => x.Id, productSourceIds, true, true);
            // The two filters are combined with AND. For example, if readable ids are {1,2,3} and
            // product source ids are {2,3,4}, the list shows only 2 and 3.
            filter = new NorrorelFilter<ListIngredient>(NorrorelBooleanOperator.And, filter, productSourceFilter);

            // The settings and processing pages are premix-specific and share the local
            // `sharedState`, not `_sharedState`.
            List<IWizardPageViewModel> wizardPages = new List<IWizardPageViewModel>
            {
                new SelectConfigurationPerfViewModel(sharedState,
                                                       defaultWizardConfiguration,
                                                       wizardConfigurations,
                                                       selectedEntitiesForConfiguration,
                                                       UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(BestmixDomainType.Ingredient.Name,
                                                                                                                                  null,
                                                                                                                                  null,
                                                                                                                                  BestmixConfigurationCustomType.PremixIngredients.Name),
                                                       _wizardOwner.TabManager),
                new SelectWithListControlPerfViewModel<ListIngredient>(sharedState, ConfigurationObjectIndex.Main, Norrorel.Framework.Enums.EntityPermission.Read, true, filter: filter),
                new UpdatePremixIngredientsSettingsViewModel(sharedState),
                new UpdatePremixIngredientsProcessingViewModel(sharedState)
            };

            // The wizard only collects choices. The actual update runs after this await returns,
            // and only if the pages marked the state as startable.
            await ShowQueuedTaskWizardThatFinishes(wizardPages, BestmixToken.UiLabel_BatchProcessingIngredientsUpdatePremix, UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ingredient.Name, BestmixConfigurationCustomType.PremixIngredients.Name));
            if (sharedState.CanStartUpdatePremixIngredients)
            {
                // Waits for the whole backend job, so the dialogs below reflect its final outcome.
                var result = await StartIngredientUpdatePremixIngredients(sharedState);
                if (result.EntityCreationLog.AnyLoggedEvents())
                {
                    // The job's log is copied into a new EntityCreationLog through
                    // CombineCreationLogs before it is written to a file and offered for opening.
                    EntityCreationLog combinedLog = new EntityCreationLog();
                    combinedLog.CombineCreationLogs(result.EntityCreationLog);
                    await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(_viewModelBase, combinedLog, _viewModelBase.SharedBusinessServices, BestmixToken.UILabel_UpdatePremixIngredientsSucceededWithComments);
                }
                else
                {
                    // When nothing was logged, a hideable information dialog with an OK button
                    // confirms success instead.
                    DialogProvider.ShowHideableDialog(_wizardOwner, BestmixDomainType.Ingredient.TranslateToken,
                                                                    BestmixToken.UILabel_UpdatePremixIngredientsSucceededTitle,
                                                                    BestmixToken.UiLabel_UpdatePremixIngredients,
                                                                    buttons: MsgBoxButton.OK, image: MsgBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Returns a constant false, so the guard in the wizard method never stops it.
        /// </summary>
        private bool IsUpdatePremixIngredientsInProgress()
        {
            return false;
        }

        /// <summary>
        /// Starts the update premix ingredient process in the backend.
        /// </summary>
        public async Task<ExecuteIngredientUpdatePremixIngredientsResult> StartIngredientUpdatePremixIngredients(SharedUpdatePremixIngredientsInfo sharedState)
        {
            // Requires Configuration, its Selections and its Settings to be set by the wizard
            // pages. The entity ids of ObjectCollection1 are copied to a list, and the
            // recalculation flags, type names and pricelist id come from Settings.
            var arg = new ExecuteIngredientUpdatePremixIngredientsArg(sharedState.Configuration.Selections.ObjectCollection1.EntityIds.ToList(),
                                                                      sharedState.Configuration.Settings.UpdateRecalculateAnalysis,
                                                                      sharedState.Configuration.Settings.SaveIngredientAnalysisTypeName,
                                                                      sharedState.Configuration.Settings.UpdateRecalculatePrices,
                                                                      sharedState.Configuration.Settings.UpdateIngredientPricelistId,
                                                                      sharedState.Configuration.Settings.SaveIngredientPriceTypeName);
            // The function is enqueued on the queued backend client under the Configuration domain
            // type. It returns a job handle rather than a result.
            var updatePremixIngredientsJob = await _wizardOwner.QueuedBackendClient.EnqueueFunction(BestmixDomainType.Configuration, ApiFunction.ExecuteIngredientUpdatePremixIngredients, arg);

            // The job's task must finish before GetResult is called, so the result read below is
            // the completed one.
            await updatePremixIngredientsJob.Task;
            return await updatePremixIngredientsJob.GetResult<ExecuteIngredientUpdatePremixIngredientsResult>();
        }
    }
}
