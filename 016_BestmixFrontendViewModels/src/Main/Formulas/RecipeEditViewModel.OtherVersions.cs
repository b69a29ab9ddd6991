// Members of another generation of RecipeEditViewModel, moved here unchanged from RecipeEditViewModel.ViewModelsAndPermissions.cs
// (CustomizeGroupedButtonBar, SaveAsExistingIngredient), RecipeEditViewModel.CompareRecipeAndSaveAs.cs (SaveAsCallback and a
// multiblend forecast branch) and RecipeEditViewModel.WorkflowSteps.cs (CustomizeGroupedButtonBar, SaveAsIngredient, at the end): they are built on about twenty names that exist nowhere (SharedFormulaViewModel,
// DefaultFormulaGroupedButtonBar, ProposedIngredient, RecipeFrameworkViewModel.UpdateForecastList ...). The recipe
// toolbar is built by ButtonGroups in .CustomizeGroupedButtonBar, saving as an ingredient by SaveAsIngredient in
// .SaveAsIngredient and SaveAs in .SaveCheckAndSaveAs;
// this file is left out of the build.
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Caliburn.Micro;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Formulas.CostConstraints;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Business.SharedFunctionExecutors;
using System;
using System.Threading.Tasks;
using Norrorel.Framework.ApiClient;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Autofac;
using Jaldatia.EquationKeywordParser;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Formulas.NutrientDeviations;
using Bestmix.Frontend.ViewModels.Main.Formulas.Servings;
using Bestmix.Frontend.ViewModels.Main.Formulas.Swing;
using PermissionVersions = Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels;
using Bestmix.Domain;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Formulas;
using Bestmix.Frontend.ViewModels.CommonEventArgs.Projects;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.RecipeForecast;
using Bestmix.Frontend.ViewModels.Main.ProductMasters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel
{
    // From RecipeEditViewModel.ViewModelsAndPermissions.cs:
    /// <summary>
    /// Adds recipe-specific buttons after the base bar is built, so base groups exist before items
    /// are appended to them. Each group is first gated by a SharedFormulaViewModel capability check
    /// and then by the matching user permission.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        // Every index below uses a DefaultFormulaGroupedButtonBar key, such as ToolsGroup or
        // CreateGroup, so the base bar must already hold a group under each of those keys.
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
        
        // Tools
        if (SharedFormulaViewModel.CanUsePriceBasedMenu(Controller))
        {
            // Tools group: the price comparison button needs both the price-based menu capability,
            // which is checked against Controller rather than this, and the
            // HasFunctionPriceComparison permission.
            if (HasFunctionPriceComparison)
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.ToolsGroup].NorrorelMenuItems.Add(PriceCompareAction);
        }

        // Create
        if (SharedFormulaViewModel.CanUseSaveInDimension(this))
        {  // SaveInDimension needs to have Permisson and Dirty objects. 
            if (HasFunctionSaveInDimension)
            {
                // Both dimension actions are added together and in this order, under one
                // permission flag, so either both are shown or neither is.
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.CreateGroup].NorrorelMenuItems.Add(SaveAsDimensionAction);
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.CreateGroup].NorrorelMenuItems.Add(SaveAsDimensionToReferenceAction);
            }
        }

        // The order is reversed here: the permission flag comes first, and && skips the capability
        // check whenever HasFunctionSaveAsIngredient is false.
        if (HasFunctionSaveAsIngredient && SharedFormulaViewModel.CanUseSaveAsIngredient(this))
        { 
            buttonGroupsCollection[DefaultFormulaGroupedButtonBar.CreateGroup].NorrorelMenuItems.Add(SaveAsEntityMenu);
        }
        
        // Watcher
        if (SharedFormulaViewModel.CanUseForecast(this))
        {
            // Watcher group: the forecast button is added only when both the forecast capability
            // and its permission flag hold.
            if (HasFunctionForecast)
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.WatcherGroup].NorrorelMenuItems.Add(ForecastAction);
        }
        
        // Globalize
        if (SharedFormulaViewModel.CanUseCloud(this))
        {
            // CanShowInRecipeCloud caches the cloud check. CheckCanShowInCloud is awaited only
            // while the value is null, so later rebuilds of the bar reuse the first answer.
            if (CanShowInRecipeCloud is null) 
                CanShowInRecipeCloud = await CheckCanShowInCloud();
            
            // The (bool) cast reads the value stored just above. The export button needs both the
            // permission flag and a true answer from the cloud check.
            if (HasFunctionExportToCloud && (bool)CanShowInRecipeCloud)
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.GlobalizeGroup].NorrorelMenuItems.Add(ExportToCloudAction);
            
            // The overview report export does not depend on the cloud answer, only on the cloud
            // capability and its own permission flag.
            if (HasFunctionOverviewReport)
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.GlobalizeGroup].NorrorelMenuItems.Add(ExportAction);
        }
        
        // Print
        if (SharedFormulaViewModel.CanUsePrint(this))
        {
            if (HasFunctionDeviationReport)
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.PrintGroup].NorrorelMenuItems.Add(OpenDeviationReportDialogAction);
        }
        
        // Post process
        if ((!IsNew && Entity != null) && 
            SharedFormulaViewModel.CanUsePostProcessing(this) && 
            (HasFunctionPostProcessing || HasFunctionMultipleSitesPostProcessing))
        {
            // The settings button is turned off only when this branch runs, that is, for a saved
            // formula (not IsNew and Entity not null) with the capability and at least one of the
            // two post-processing flags.
            buttonGroupsCollection[DefaultFormulaGroupedButtonBar.PostProcessGroup].NorrorelMenuProperties.IsSettingsButton = false;
            
            // The two queue items are independent. The single-site item needs only its flag. The
            // multi-site item also needs AnyOutputParameterValueChosenForDisplay, and a null
            // OutputParameterResultsViewModel counts as false through ?? false.
            if (HasFunctionPostProcessing)
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.PostProcessGroup].NorrorelMenuItems.Add(AddToPostProcessQueueAction);
            // only enable when formula did produce outputs
            if (HasFunctionMultipleSitesPostProcessing && ((bool?)OutputParameterResultsViewModel?.AnyOutputParameterValueChosenForDisplay ?? false))
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.PostProcessGroup].NorrorelMenuItems.Add(AddToMulitPostProcessQueueAction);
        }

        if (SharedFormulaViewModel.CanUsePackaginFeature(this))
        {
            if (HasFunctionCreateLabel)
                buttonGroupsCollection[DefaultFormulaGroupedButtonBar.ToolsGroup].NorrorelMenuItems.Add(CreateLabelAction);
        }

        // This is awaited last, after every group has been filled.
        await OnChildViewModelAdded(this); // For include gird buttons                   
    }

    /// <summary>
    /// Builds a ProposedIngredient from the current Wds choices and opens an EntityEditViewModel
    /// for it. A creation callback, an after-save callback and a background offline notice are set
    /// up before the screen is activated, so all of them are in place before the user can save.
    /// </summary>
    private async Task SaveAsExistingIngredient()
    {
        // ListDimensionId falls back to -1 when Wds.DimensionId is null. The description fields
        // start empty.
        var proposedIngredient = new ProposedIngredient
        {
            ListCustomerId = Wds.ChosenListCustomerId,
            ListIngredientTypeId = Wds.ChosenListIngredientTypeId,
            ListDimensionId = Wds.DimensionId ?? -1, // Mandatory, should alrways be existing here for the Dimension must exists to create a recipe in it, only checked for cretae mode (not for save as) within new ingredient -1 can be set explicit
            Description = null,
            AdditionalDescription = null,
            ListIngredientSourceTypeGroupId = Wds.ChosenListIngredientSourceTypeGroupId
        };
        
        // delegateAction returns at once: the status check and the message run on a background
        // task that nothing awaits, and the message is shown only when the monitor reports
        // Connected.
        var delegateAction = () =>
        {
            _ = Task.Run(async () =>
            {
                var device = Controller.Launcher.GetService(Bestmix.Launcher.Shared.ApplicationService.InternetStatusMonitor) as Bestmix.Frontend.ViewModels.Services.InternetStatusMonitor;
                var isOnline = device?.Status == Bestmix.Frontend.ViewModels.Services.InternetStatus.Connected;
                // If the application settings or IngredientDataInterval are null, the text reads
                // "up to --min." instead of a number.
                if (isOnline)
                    await OnReceiveMessage(null!, $"Formula saved as ingredient done in cloud, an update on the server side may take up to {BestmixCore.GetApplicationSettings(null)?.IngredientDataInterval??"--"}min.");
            });
        };

        var createViewModel = BestmixViewModelFactory.GetViewModel<EntityEditViewModel<ProposedIngredient, ListProposedIngredient>>(proposedIngredient);
        // delegateAction is handed to NotifyWhenCreated with this view model as the first
        // argument, so the online message is tied to the creation of the ingredient.
        createViewModel.NotifyWhenCreated(this, delegateAction);

        // Runs after the ingredient screen saves. It resets the dimension, writes a Log that links
        // the formula, the proposed ingredient and the created entity, and then archives the
        // formula if the ingredient was accepted.
        createViewModel.AfterSaveAction = async () =>
        {
            
            proposedIngredient.ListDimensionId = -1; // in saveAs mode, the proposedIngredient must be in the DimensionRoot
            // The log gets three targets: the formula and the proposed ingredient are both marked
            // CreatedEntity, and the entity created by the screen is marked CreateRelation.
            var log = ApiClient.RootStore.AddNewApiModel<Log>();
            log.AddTarget(Entity, TargetActionEnum.CreatedEntity);
            log.AddTarget(proposedIngredient, TargetActionEnum.CreatedEntity);
            log.AddTarget(createViewModel.CreatedEntity, TargetActionEnum.CreateRelation);
            var request = new RequestEntity
            {
                CreateLogOnBackendCreateSaveAsAction = true
            };
            // The request entity sets CreateLogOnBackendCreateSaveAsAction, a flag that goes to
            // the backend together with the log.
            log.AddRequestEntity(request);

            await ApiClient.SaveEntityAsync<Log>(log);
            
            // Once the log is saved, its list object is removed from the create screen's cache by
            // the log's FrontendObjectGuid. Guid.Parse throws a FormatException if that string is
            // not a GUID.
            createViewModel.FrontendObjectCache.DeleteListObjectByGuid(Guid.Parse(log.FrontendObjectGuid));
            
            // Mark formula archived when IngredientSubListStatus is accepted
            if (createViewModel.CreatedEntity.ListIngredientSubListStatusId == (int)IngredientSubListStatusType.Accepted)
            {
                // The formula's list object is read first from the changed frontend objects, so
                // any pending local edits are kept. Only when nothing is found there does it fall
                // back to the API client's list cache.
                var formulaListObject = FrontendObjectCache.GetFromChangedFrontendObjects<ListFormula>(Entity.Id, true);
                if (formulaListObject == null)
                    formulaListObject = ApiClient.ListObjectCache.Get<ListFormula>(Entity.Id);

                formulaListObject.ListFormulaStatusId = (int)FormulaStatusType.ArchivedRetired;
                // The status change takes effect through a copy added to the frontend root data
                // store.
                await FrontendObjectCache.AddListObjectCopyInFrontendRootDataStore(formulaListObject);
            }
        };

        // The offline notice runs in parallel with activation. It and delegateAction test opposite
        // results of the connection status, each reading the status at its own time.
        _ = Task.Run(async () =>
        {
            var device = Controller.Launcher.GetService(Bestmix.Launcher.Shared.ApplicationService.InternetStatusMonitor) as Bestmix.Frontend.ViewModels.Services.InternetStatusMonitor;
            var isOnline = device?.Status == Bestmix.Frontend.ViewModels.Services.InternetStatus.Connected;
            if (!isOnline)
                await OnReceiveMessage(null!, "Formula saved as ingredient done locally, it is suggested to synchronize your changes with the cloud.");
        });

        // Activation comes last, so AfterSaveAction and the creation callback are already attached
        // when the screen opens.
        await this.ActivateItemAsync(createViewModel);
    }


    // From RecipeEditViewModel.CompareRecipeAndSaveAs.cs:
            if (FormulaOpenedFrom == FormulaOpenedFrom.Multiblend_MainRecipe ||
                FormulaOpenedFrom == FormulaOpenedFrom.Multiblend_SubRecipe)
            {
                // The forecast list is refreshed only for the two multiblend openings, main recipe
                // and sub recipe.
                await (FrameworkViewModel as RecipeFrameworkViewModel).UpdateForecastList();
            }


    // From RecipeEditViewModel.CompareRecipeAndSaveAs.cs:
    private static async Task SaveAsCallback(RecipeEditViewModel viewModel, bool isCustomerSpecific)
    {
        // targetRecipe starts empty and is passed as the target of the API function below.
        var targetRecipe = new Recipe();

        // Example: with isCustomerSpecific false, databaseProfileId is null and WithInt(null) is
        // passed. Otherwise the customer-specific profile id is passed.
        var databaseProfileId = isCustomerSpecific ? (int?) viewModel.Controller.CustomerSpecificDatabaseProfile.DatabaseProfileId : null;

        // Argument order is the source entity id first, then the profile id.
        await viewModel.ExecuteFunction(ApiFunction.RecipeSaveAsNewRecipe, targetRecipe,
            new FunctionArgument().WithInt(viewModel.Entity.Id).WithInt(databaseProfileId));

        // A non-negative Id is the success test. Only then are the entity and the packaging set
        // changes carried over to the new recipe.
        if (targetRecipe.Id > -1)
        {
            viewModel.Entity.SyncToTarget(targetRecipe);
            await AddPackagingSetsChangesToCopy(viewModel, targetRecipe.Id);
        }

        // The list for this domain type is refreshed whether or not a recipe was created.
        viewModel.BestmixClientGlobalContext.RefreshListForType(viewModel.DomainType);

        // For a formula opened from a backup collection, the id to show comes from ClientContext.
        // In every other case it is the new recipe's id.
        var targetVersionId = viewModel.FormulaOpenedFrom == FormulaOpenedFrom.BackupCollection
            ? ClientContext.Get<int?>(ClientContextKeys.BackupCollectionWithRecipeVersionsContainerId)
            : targetRecipe.Id;

        var wfLogTypeSaveAsRecipeVersion = await BestmixAction.RecipeSaveAsNewVersion.GetBestmixPermission().GetRequiresWorkflowLogType(viewModel.ApiClient);
        // A non-null workflow log type means that saving as a new version requires a workflow log.
        var isSaveAsNewVersion = wfLogTypeSaveAsRecipeVersion != null;

        // The edit screen is shown before any workflow log is written.
        await viewModel.ShowEditFromNotification(targetRecipe, targetVersionId, viewModel.FormulaOpenedFrom);

        if (isSaveAsNewVersion)
        {
            // A separate RecipeEditViewModel for the new recipe is resolved from Autofac. The id
            // and FormulaOpenedFrom are passed as TypedParameters, matched by type.
            var editViewModel = viewModel.AutofacContext.ResolveWithParameters<RecipeEditViewModel>(
                [new TypedParameter(typeof(int), targetRecipe.Id), new TypedParameter(typeof(FormulaOpenedFrom), viewModel.FormulaOpenedFrom)]);

            // The New_Version log is added and saved through that view model's WorkflowHelper,
            // using the log type read above.
            await editViewModel.WorkflowHelper.AddWorkflowLogAndSave(BestmixWorkflowAction.New_Version, wfLogTypeSaveAsRecipeVersion);
        }
    }

}

// From RecipeEditViewModel.WorkflowSteps.cs: its toolbar override (only the base call) and its SaveAsIngredient,
// which compete with CustomizeGroupedButtonBar in .CustomizeGroupedButtonBar and SaveAsIngredient in .SaveAsIngredient; kept here unchanged.
public partial class RecipeEditViewModel
{
    /// <summary>
    /// This override only delegates to the base bar and adds no recipe buttons.
    /// </summary>
    public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
    {
        await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
    }

    private async Task SaveAsIngredient()
    {
        // Passes both save paths, SaveAsExistingIngredient and SaveAsNewIngredient, plus the label
        // token, to the modal screen helper.
        await OpenSaveAsIngredientModalScreen(
            saveAsExistingIngredient: SaveAsExistingIngredient,
            saveAsNewIngredient: SaveAsNewIngredient,
            BestmixToken.UiLabel_SaveAsIngredient);
    }
}
