/*
 * Starts the ration batch-processing wizards for nutrient constraints, equations and composition
 * changes (add, constrain, replace and remove materials) from the batch-processing selection view
 * model. Most wizards follow the same sequence: load a default non-working-copy configuration for
 * the selected item ids, build a ration filter that requires update permission, open an entity
 * lock group, assemble the wizard pages around one shared state object, show the wizard, and
 * release the lock group afterwards. The lock helper is passed to whichever page handles locking,
 * so pages and cleanup work on the same lock group. ShowRationChangeComposition shows no wizard
 * itself; it swaps the selection view's buttons to the four composition actions.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Builders;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition.RationComposition;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaNutrientConstraints;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Generic;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf
{
    public partial class BatchProcessingPerfWizardHelper
    {
        private async Task ShowRationChangeNutrientConstraintsWizard()
        {
            // Checks the current selection before any configuration or lock work begins, so the
            // wizard starts only from a checked set of item ids.
            ValidateSelectedItemIds();
            FormulaChangeNutrientConstraintsSharedState<Ration, ListRation> nutrientConstraintSharedState =
                new FormulaChangeNutrientConstraintsSharedState<Ration, ListRation>();

            EntityLockHelper entityLockHelper = new EntityLockHelper();
            // The lock-group task is started here but awaited only after the configuration and
            // filter are ready, so the two backend round trips overlap. It starts with an empty id
            // list, so the group begins empty and the selection page adds entities to it later.
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

            SelectedEntitiesForConfiguration selectedEntities
                = new SelectedEntitiesForConfiguration(_selectedItemIds, null, false);

            var configuration = await ConfigurationHelper
                .GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRationChangeNutrientConstraints, selectedEntities);

            nutrientConstraintSharedState.Configuration = configuration;

            var rationFilter = FilterHelper.CreateFilter<ListRation>(EntityPermission.Update, true);

            // Must finish before the pages are built, because the selection page receives the same
            // lock helper and needs the group to exist.
            await tryCreateLockGroupTask;

            // Page order is selection, then constraint choice, then processing. All three share
            // nutrientConstraintSharedState, so the rations chosen on the first page and the
            // constraints picked on the second reach the processing page through that object.
            var wizards = new List<IWizardPageViewModel>()
            {
                new SelectWithListControlPerfViewModel<ListRation>(nutrientConstraintSharedState,
                                                                     ConfigurationObjectIndex.Main,
                                                                     EntityPermission.Update, true, null, rationFilter,
                                                                     entityLockHelper: entityLockHelper),

                new SelectFormulaNutrientConstraintsToChangeViewModel<Ration, ListRation>(nutrientConstraintSharedState, false, BestmixFormulaNutrientValueType.Absolute),


                new RationChangeNutrientConstraintsProcessingViewModel(nutrientConstraintSharedState,
                                                                        UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ration.Name))
            };

            // The processing page type is named explicitly because it is the last page, and this
            // variant does not take the configuration as an argument.
            await ShowWizardWithoutConfiguration<RationChangeNutrientConstraintsProcessingViewModel>(wizards,
                                      BestmixToken.UILabel_BatchProcessingRationsChangNutrientConstraints,
                                      UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ration.Name));

            // Runs after the wizard closes on any path that reaches this point, releasing the
            // locks gathered while the wizard was open.
            await entityLockHelper.UnlockEntityGroup();
        }

        private async Task ShowRationsEquationWizard()
        {
            // Read before the wizard runs so the execution helper below gets the same queued
            // client the view model uses.
            var queuedBackendClient = _viewModelBase.QueuedBackendClient;

            EntityLockHelper entityLockHelper = new EntityLockHelper();
            // The shared wizard routine returns the state gathered by the pages. Its
            // CanStartEquationExecution flag decides whether the configured equations are run or
            // the wizard was left without starting them.
            var sharedFormulasEquationExecution
                = await ShowFormulasEquationWizard<ListRation, Ration>
                            (BestmixConfigurationComposedType.BatchProcessingRationsEquations,
                              BestmixToken.UILabel_BatchProcessingRationsEquations,
                              entityLockHelper);

            // In this branch the lock helper is handed to the execution helper instead of being
            // released here. The else branch unlocks directly because no execution takes it over.
            if (sharedFormulasEquationExecution.CanStartEquationExecution)
            {
                //execute the configuration
                var formulasEquationWizardHelper =
                    new BatchProcessing.FormulasEquationExecution.FormulasEquationWizardHelper(
                        sharedFormulasEquationExecution.Configuration,
                        queuedBackendClient, entityLockHelper);

                // The result is read as a collection of messages: any entries are written to a log
                // file the user can open, and an empty result shows the plain completion dialog.
                var result = await formulasEquationWizardHelper.StartExecutingEquation();
                if (result.Any())
                {
                    LogFileDialogHelper
                       .WriteToLogFileAndShowOpenLogFileDialog(_wizardOwner, "BatchProcessingOfEquations", result,
                                                              NorrorelTranslateToken.MsgBox_BatchProcessingEquationsWithComments);
                }
                else
                {
                    // A hideable dialog, so the user can turn off this completion notice. The
                    // message text is parameterised with the lower-cased "Rations" display value.
                    DialogProvider
                       .ShowHideableDialog(_wizardOwner,
                                            BestmixDomainType.Ration.TranslateToken,
                                            BestmixToken.UILabel_BatchProcessingOfFormulasEquationCompleted,
                                            BestmixToken.UILabel_BatchProcessingOfFormulasEquation.WithParamsToLower(BestmixTranslationType.Rations.DisplayValue));
                }
            }
            else
            {
                await entityLockHelper.UnlockEntityGroup();
            }
        }

        private Task ShowRationChangeComposition()
        {
            ValidateSelectedItemIds();
            // Each button's hasAccess always returns true, so whether an action shows up depends
            // only on the function permission passed to WithIsVisible. A user without a given
            // permission does not see that button.
            NorrorelMenuItemCollection menuItems =
            [
                new NorrorelMenuButton(BestmixToken.Button_AddMaterials,
                                    BestmixImage.Add,
                                    CommandBuilder.CreateAsync(ShowRationCompositionAddMaterialWizard),
                                    hasAccess: () => true)
                    .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_BpChangeCompositionAddMaterials)),
                new NorrorelMenuButton(BestmixToken.Button_MaterialConstraints,
                                    BestmixImage.MaterialConstraints,
                                    CommandBuilder.CreateAsync(ShowRationCompositionChangeMaterialConstraintsWizard),
                                    hasAccess: () => true)
                                     .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_BpChangeCompositionMaterialConstraints)),
                new NorrorelMenuButton(BestmixToken.Button_ReplaceMaterials,
                                    NorrorelImage.Replace,
                                    CommandBuilder.CreateAsync(ShowRationCompositionReplaceMaterialsWizard),
                                    hasAccess: () => true)
                                    .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_BpChangeCompositionReplaceMaterials)),
                new NorrorelMenuButton(BestmixToken.Button_RemoveMaterialsBatchProcessing,
                                    NorrorelImage.Delete,
                                    CommandBuilder.CreateAsync(ShowRationCompositionRemoveMaterialsWizard),
                                    hasAccess: () => true)
                                    .WithIsVisible(Permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_BpChangeCompositionRemoveMaterials))
            ];

            // Casting through object lets the generic cast compile. It throws InvalidCastException
            // at run time if _viewModelBase is not a SelectBatchProcessingViewModel<ListRation>,
            // so this menu only works from the ration selection view.
            var selectBatchProcessingViewModel = (SelectBatchProcessingViewModel<ListRation>)(object)_viewModelBase;

            selectBatchProcessingViewModel.Buttons = menuItems;

            // Replacing the buttons, setting the sub-type and refreshing happen in this order so
            // the refresh redraws the view with both the new buttons and the new sub-type.
            selectBatchProcessingViewModel
                .SetSubTypeSelection(EBatchProcessingSubType.ChangeRationComposition);
            selectBatchProcessingViewModel.Refresh();

            // All the work above is synchronous, so a completed task is returned to satisfy the
            // asynchronous command signature.
            return Task.CompletedTask;
        }

        private async Task ShowRationCompositionAddMaterialWizard()
        {
            // Nulls and false leave only the selected ids to seed the add-materials configuration.
            SelectedEntitiesForConfiguration selectedEntities
                = new SelectedEntitiesForConfiguration(_selectedItemIds, null, false);

            var configuration = await Bestmix.Frontend.ViewModels.Helpers
                                    .ConfigurationHelper
                                    .GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRationChangeCompositionAddComposition, selectedEntities);
            var rationFilter = Bestmix.Frontend.ViewModels.Helpers.FilterHelper.CreateFilter<ListRation>(EntityPermission.Update, true);

            var sharedState = new SharedBatchProcessingFormulaComposition(configuration);
            var entityLockHelper = new Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper.EntityLockHelper();
            // As in the nutrient wizard, lock-group creation overlaps with the preparation steps
            // and is awaited later.
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

            // The label and the user-setting key for the concentrates dropdown differ between the
            // add and change-constraints wizards. The stored setting keeps the user's last choice
            // for this wizard separate from the other one.
            var rationTypeDropdownLabel = BestmixToken.Field_ForConcentratesAddTo;
            var rationTypeDropdownUserSetting = UserSettingKey.BatchProcessingRationCompositionForConcentratesAddToOption;

            await tryCreateLockGroupTask;

            // Runs only after the lock group exists and fills the enum helpers on sharedState,
            // which the pages use and which are unregistered after the wizard closes.
            await SetFormulaTranslatedEnumHelper(sharedState);

            var wizards = new List<IWizardPageViewModel>()
                          {
                              new SelectWithListControlPerfViewModel<ListRation>(sharedState,
                                                                                   ConfigurationObjectIndex.Main,
                                                                                   EntityPermission.Read, true, null, rationFilter),

                              new SelectRationCompositionMaterialsToChangeViewModel(sharedState,
                                                                                      BestmixToken.UILabel_SelectTheMaterials,
                                                                                      rationTypeDropdownLabel,
                                                                                      rationTypeDropdownUserSetting,
                                                                                      entityLockHelper),
                              new RationProcessingAddMaterialsViewModel(sharedState,
                                                                         new Helpers.BatchProcessingPerf.ChangeComposition.RationComposition.BatchProcessingRationChangeCompositionHelper(_wizardOwner.SharedBusinessServices))
                          };

            await ShowWizard<RationProcessingAddMaterialsViewModel>(wizards, BestmixToken.UILabel_BatchProcessingRationsAddMaterials,
                             UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ration.Name));


            // The null-conditional calls skip helpers that were never set. Unregistering before
            // unlocking detaches the helpers as soon as the wizard closes.
            sharedState.FormulaTranslatedEnumHelper?.UnRegister();
            sharedState.FormulaTranslatedInPercentEnumHelper?.UnRegister();
            await entityLockHelper.UnlockEntityGroup();
        }


        private async Task ShowRationCompositionChangeMaterialConstraintsWizard()
        {
            SelectedEntitiesForConfiguration selectedEntities
                = new SelectedEntitiesForConfiguration(_selectedItemIds, null, false);

            var configuration = await Bestmix.Frontend.ViewModels.Helpers
                                    .ConfigurationHelper
                                    .GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRationChangeCompositionAddComposition, selectedEntities);
            var rationFilter = Bestmix.Frontend.ViewModels.Helpers.FilterHelper.CreateFilter<ListRation>(EntityPermission.Update, true);

            var sharedState = new SharedBatchProcessingFormulaComposition(configuration);
            var entityLockHelper = new Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper.EntityLockHelper();
            var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

            var rationTypeDropdownLabel = BestmixToken.Field_ForConcentratesChangeConstraintsFor;
            var rationTypeDropdownUserSetting = UserSettingKey.BatchProcessingRationCompositionForConcentratesChangeConstraintsForOption;

            // The string keys name the two possible finishing pages. Both instances are created up
            // front and share sharedState, so whichever one runs sees the selections from the
            // earlier pages.
            var finishersToTypes = new Dictionary<string, IWizardDynamicFinisher>()
                                   {
                                       { "RationProcessingChangeMaterialConstraintsViewModel",
                                           new RationProcessingChangeMaterialConstraintsViewModel(sharedState,
                                                                                                   new Helpers.BatchProcessingPerf.ChangeComposition.RationComposition.BatchProcessingRationChangeCompositionHelper(_wizardOwner.SharedBusinessServices)) },
                                       { "RationProcessingChangeConsolidatedMaterialConstraintsViewModel",
                                           new RationProcessingChangeConsolidatedMaterialConstraintsViewModel(sharedState,
                                                                                                               new Helpers.BatchProcessingPerf.ChangeComposition.RationComposition.BatchProcessingRationChangeConsolidatedCompositionHelper(_wizardOwner.SharedBusinessServices)) }
                                   };

            // The manager picks the active finisher from the dictionary; the Composition option
            // name is passed as its starting choice.
            var processingPageManager =
                new RationChangeConstraintsProcessingPageManager(finishersToTypes,
                                                                  BestmixChangeConstraintsForOption.Composition.Name);

            await tryCreateLockGroupTask;

            await SetFormulaTranslatedEnumHelper(sharedState);

            var wizards = new List<IWizardPageViewModel>()
                          {
                              new SelectWithListControlPerfViewModel<ListRation>(sharedState,
                                                                                   ConfigurationObjectIndex.Main,
                                                                                   EntityPermission.Read, true, null, rationFilter),

                              new SelectRationCompositionMaterialsToChangeViewModel(sharedState,
                                                                                     BestmixToken.UILabel_SelectTheMaterials,
                                                                                     rationTypeDropdownLabel,
                                                                                     rationTypeDropdownUserSetting,
                                                                                     entityLockHelper, true, processingPageManager),
                              processingPageManager.ActiveFinisher
                          };

            // The generic argument is the finisher interface, not a concrete page type, because
            // either finisher can be the final page.
            await ShowWizard<IWizardDynamicFinisher>(wizards, BestmixToken.UILabel_BatchProcessingRationsMaterialConstraints,
                             UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ration.Name));


            sharedState.FormulaTranslatedEnumHelper?.UnRegister();
            sharedState.FormulaTranslatedInPercentEnumHelper?.UnRegister();
            await entityLockHelper.UnlockEntityGroup();
        }

        private async Task ShowRationCompositionReplaceMaterialsWizard()
        {
            SelectedEntitiesForConfiguration selectedEntities
                = new SelectedEntitiesForConfiguration(_selectedItemIds, null, false);

            var configuration = await Bestmix.Frontend.ViewModels.Helpers
                                    .ConfigurationHelper
                                    .GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRationChangeCompositionAddComposition, selectedEntities);
            var rationFilter = Bestmix.Frontend.ViewModels.Helpers.FilterHelper.CreateFilter<ListRation>(EntityPermission.Update, true);

            var sharedState = new SharedBatchProcessingFormulaComposition(configuration);
            var entityLockHelper = new Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper.EntityLockHelper();

            // Here the lock group is awaited right away instead of overlapping with other work, so
            // it exists before the enum helpers are set and the pages are built.
            await entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new List<NorrorelTypedId>(), _viewModelBase);

            await SetFormulaTranslatedEnumHelper(sharedState);

            var wizards = new List<IWizardPageViewModel>()
                          {
                              new SelectWithListControlPerfViewModel<ListRation>(sharedState,
                                                                                   ConfigurationObjectIndex.Main,
                                                                                   EntityPermission.Update, true, null, rationFilter, entityLockHelper: entityLockHelper),
                              new SelectRationCompositionMaterialsToReplaceViewModel(sharedState, BestmixToken.UILabel_SelectTheMaterials, entityLockHelper),

                              new RationProcessingReplaceMaterialsViewModel(sharedState,
                                                                             new Helpers.BatchProcessingPerf.ChangeComposition.RationComposition.BatchProcessingRationReplaceCompositionHelper(_wizardOwner.SharedBusinessServices, sharedState))
                          };

            await ShowWizardThatFinishes(wizards, BestmixToken.UILabel_BatchProcessingRationsReplaceMaterials,
                                         UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Ration.Name));
            // Releases the lock group once the wizard has finished; the translated enum helpers
            // set earlier are not unregistered in this method.
            await entityLockHelper.UnlockEntityGroup();
        }
    }
}
