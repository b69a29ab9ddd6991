/*
 * Opens two batch-processing wizards. The first is a formula detail wizard, generic over the list,
 * domain and template formula types. The second is a multi-push wizard for recipes linked to a
 * push/pull framework. Both start an entity lock group without awaiting it, load configuration and
 * filters meanwhile, and await the lock before building pages that share the lock helper. The
 * formula wizard releases the lock group once the wizard closes. The multi-push wizard hands that
 * release to the background job when a push can start. A private helper puts two enum translation
 * helpers on a shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Overview.OverviewObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.ChangeCompositionBatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.PushPullFrameworks;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf;

/// <summary>
/// Helper class for showing the perfance batch processing wizard.
/// It is created similar as the other helper classes, but has the responsibility
/// to assemble ViewModels and controls. That allows to code in the 
/// ViewModel and WPF itself as most as possible in the generic classes.
/// </summary>
public partial class BatchProcessingPerfWizardHelper
{
    public async Task ShowFormulaDetailWizard<TListFormula, TFormula, TListFormulaTemplate>(NorrorelTranslateToken displayToken)
        where TListFormula : class, IListFormula, IHasFolder, new()
        where TFormula : Formula
        where TListFormulaTemplate : class, IListFormulaTemplate, new()
    {
        // formula selection is needed for filling settings
        // So we have to lockentities
        EntityLockHelper entityLockHelper = new EntityLockHelper();
        // The lock task runs while configurations load below. It is awaited before the selection
        // page is built, because that page receives the same lock helper.
        var tryCreateLockGroupTask = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new(), _viewModelBase);

        NorrorelDomainType formulaDomainType = NorrorelDomainType.GetByType(typeof(TFormula));
        // The composed configuration type comes from the domain type's name, so each formula type
        // reads its own set of configurations and default.
        NorrorelEnum configurationComposedType = BestmixConfigurationComposedType.GetConfigurationComposedTypeFormulaDetail(formulaDomainType.Name);

        SelectedEntitiesForConfiguration selEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);

        List<ListConfiguration> configurations = await ConfigurationHelper.GetConfigurations(configurationComposedType);
        Configuration defaultConfiguration = await ConfigurationHelper.GetDefaultConfiguration(configurationComposedType, selEntitiesForConfiguration);
        // Selectable formulas are limited by update permission, although the selection page itself
        // is created with read permission.
        NorrorelFilter<TListFormula> formulaFilter = FilterHelper.CreateFilter<TListFormula>(EntityPermission.Update, true);

        await tryCreateLockGroupTask;

        // Insert the common pages into the wizard
        List<IWizardPageViewModel> pages =
        [
            new SelectConfigurationViewModel(_sharedState, defaultConfiguration, configurations, selEntitiesForConfiguration, UserSettingKey.CreateSelectConfigurationUserSettingKeysForBatchProcessing(formulaDomainType.Name), _wizardOwner.TabManager),
            new SelectWithListControlViewModel<TListFormula>(_sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, 
                true, filter: formulaFilter, entityLockHelper: entityLockHelper),
            new SettingsViewModel(_sharedState, BestmixToken.UILabel_SetTheActions),
            new FormulaDetailProcessingViewModel<TListFormula, TListFormulaTemplate>(_sharedState, UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(formulaDomainType.Name))
        ];

        // The processing page type is the generic argument. Awaiting the wizard keeps the locks
        // held until it closes; only then does the unlock below run.
        await _innerWizardHelper.ShowWizard<FormulaDetailProcessingViewModel<TListFormula, TListFormulaTemplate>>(pages, displayToken,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(formulaDomainType.Name), defaultConfiguration);
        // Undo locks
        await entityLockHelper.UnlockEntityGroup();
    }

    /// <summary>
    /// Sets translation helper that translated enums to related texts.
    /// </summary>
    private async Task SetFormulaTranslatedEnumHelper(IFormulaChangeCompositionSharedState sharedState)
    {
        // Composition display type and unit system are read from a working data set built on the
        // client context.
        WorkingDataSet workingDataSet = new WorkingDataSet(ClientContext);
        bool compositionDisplayTypeIsBatchWeight = workingDataSet.CompositionDisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name;
        // Falls back to an empty unit text when the unit system or its composition unit is
        // missing.
        string compositionUnit = workingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

        // The reference constraint is only queried when the application setting holds an id.
        // Otherwise the list stays null and the title below becomes empty.
        int? referenceExternalconstraintId = ApplicationSettings.ReferenceExternalConstraintId;
        var externalConstraints =
            referenceExternalconstraintId == null
                ? null
                : await ApiClient.GetListObjects<ListExternalConstraint>(ApiFilter.ForField(nameof(ListExternalConstraint.Id), referenceExternalconstraintId.Value));

        // Only the first returned constraint supplies the title. An empty or null result also
        // gives an empty title.
        string referenceConstraintTitle = externalConstraints?.FirstOrDefault()?.DescriptionOrNoDescription ?? string.Empty;
        // This helper follows the working data set's display type, so texts reflect batch weight
        // when that display type is chosen.
        sharedState.FormulaTranslatedEnumHelper = new FormulaTranslatedEnumHelper(compositionDisplayTypeIsBatchWeight, compositionUnit, referenceConstraintTitle);
        sharedState.FormulaTranslatedEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
        sharedState.FormulaTranslatedEnumHelper.RegisterTranslatedConsolidatedCompositionEnums();

        // The second helper passes false for batch weight, giving percent-based texts alongside
        // the first. Both register the same two enum groups.
        sharedState.FormulaTranslatedInPercentEnumHelper = new FormulaTranslatedEnumHelper(false, compositionUnit, referenceConstraintTitle);
        sharedState.FormulaTranslatedInPercentEnumHelper.RegisterTranslatedFormulaMaterialConstraintEnums();
        sharedState.FormulaTranslatedInPercentEnumHelper.RegisterTranslatedConsolidatedCompositionEnums();
    }


    public async Task ShowMultiPushWizard()
    {
        // Multi-push is refused while the working data set has a dimension. The method returns
        // before any lock group is created, so nothing needs unlocking.
        if (_bestmixSharedBusinessServices.WorkingDataSet.DimensionId != null)
        {
            _wizardOwner.DialogProvider.ShowMessageBox(_wizardOwner, BestmixToken.ErrMsg_MultiPushDimensionNotPossible, null, MsgBoxButton.OK, MsgBoxImage.Error);
            return;
        }
        
        EntityLockHelper entityLockHelper = new EntityLockHelper();
        // Started now and awaited once the filter and grid options are ready, so the locking
        // overlaps with loading the configuration.
        Task<LockResult> number = entityLockHelper.CreateLockGroupOrShowMdc(EntityLockActionType.BatchProcessing, new(), _viewModelBase);

        SelectedEntitiesForConfiguration selEntitiesForConfiguration = new SelectedEntitiesForConfiguration(_selectedItemIds);
        // A non-working-copy default configuration is used, and the wizard below hides the
        // configuration step, so the user cannot pick another one.
        Configuration configuration = await ConfigurationHelper.GetDefaultConfigurationNonWorkingCopy(_viewModelBase, BestmixConfigurationComposedType.BatchProcessingRecipePushFramework, selEntitiesForConfiguration);

        PushFrameworkSharedState sharedState = new PushFrameworkSharedState(configuration);

        NorrorelFilter<ListRecipe> recipeFilter = FilterHelper.CreateFilter<ListRecipe>(EntityPermission.Read);
        // Only recipes with a push/pull framework id appear, on top of read permission.
        recipeFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.PushPullFrameworkId, NorrorelFilterOperator.IsNotNull, true);

        // These columns are excluded from the recipe selection grid. A push/pull framework column
        // is added through the extra fields instead.
        NorrorelTranslateToken[] hideHeaders =
        [
            BestmixToken.Field_ReportCustomer,
            BestmixToken.Field_CompositionState,
            BestmixToken.Field_AsSubrecipe,
            BestmixToken.Field_InclusionRate
        ];

        (NorrorelGridField, int)[] extraFields =
        [
            (new NorrorelGridContext<OverviewRecipe>().AddFieldLabel(BestmixToken.Field_PushPullFramework, x => x.PushPullFrameworkDescriptionOrNoDescription), 9)
        ];

        await number;

        List<IWizardPageViewModel> pages =
        [
            new SelectFrameworkRecipesViewModel(sharedState, ConfigurationObjectIndex.Main, EntityPermission.Read, true,
                filter: recipeFilter,
                entityLockHelper: entityLockHelper,
                domainTypeDisplayTokenOverwrite: BestmixToken.UiLabel_SelectFrameworkRecipes,
            gridOptions: new SelectGridOptions()
                .WithExcludeHeaders(hideHeaders)
                .WithExtraGridFields(extraFields)),
            new MultiPushFrameworkPushViewModel(sharedState, entityLockHelper)
        ];

        // The wizard fills the shared state, and the branch below decides from that state whether
        // a push runs.
        await ShowQueuedTaskWizardThatFinishes(pages, BestmixToken.UiLabel_BatchProcessingPushFrameworkValues,
            UserSettingKey.GetOrCreateKeyForBatchProcessingWizard(BestmixDomainType.Recipe.Name), isConfigurationStepDisplayed: false);

        if (sharedState.CanStartPush)
        {
            // The unlock method goes to the job as a callback, so locks stay held while the push
            // runs in the background rather than being released here.
            Task task = FormulaPushPullFrameworkViewModelHelper.StartMultiPushJob(_viewModelBase, _wizardOwner,
                sharedState.MultiPushArg, sharedState.SelectedFrameworkRecipesById, entityLockHelper.UnlockEntityGroup);
            // The job is not awaited. It is registered with the task manager under the push title.
            ViewModelBase.ApplicationServices.TaskManager.RegisterRunningTask(BestmixToken.UiLabel_PushFrameworkValuesTitle, task);
        }
        else
        {
            // With no push started, locks are released right away.
            await entityLockHelper.UnlockEntityGroup();
        }
    }
}
