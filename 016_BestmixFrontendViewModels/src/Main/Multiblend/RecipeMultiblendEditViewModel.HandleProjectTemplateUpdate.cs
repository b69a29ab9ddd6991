/*
 * Rebuilds the multiblend project edit screen from its project template. It first checks site read
 * access and later checks for blocked recipes, closing the view and stopping if either check
 * fails. In between it applies the template and the dimension, reinitialises project data, lists
 * and the header form, and keeps copies of the constraint collections. It then sets up locks,
 * shared state and the validator, adds recipes through a shared function when formulas exist, and
 * finally restores the tab, the site and dimension filters, and the nutrient selection table.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Controls;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Caliburn.Micro;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Autofac;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend;

public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>, IHasRelatedData
{
    private async Task HandleProjectTemplateUpdate()
    {
        // Only a site that is set and lacks read permission blocks the project; a null site passes
        // through.
        if (Entity.Site != null && !Entity.Site.HasReadPermission)
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_NoAccessPermissionOnSelectedSiteMultiblend,
                BestmixToken.MsgBox_MultiblendSingleSiteProjectErrorTitle,
                MsgBoxButton.Ok,
                MsgBoxImage.Error);

            // Returning after the close skips all remaining initialisation for a project the user
            // cannot read.
            await TryCloseAsync(null, true);
            return;
        }

        // The template data is read once, and its ProjectTemplate is reused by
        // SyncEntityWithTemplate further down.
        var templateData = GetProjectRelatedData();
        _viewModelHelper.ApplyProjectTemplate(templateData.ProjectTemplate);

        if (Entity.IsMultiDimension)
        {
            // Multi-dimension projects rebuild the dimension sequence first, so the
            // FirstDimensionId taken on the next line reflects the template just applied.
            await OnDimensionSequenceForProjectChanged();
            
            _viewModelHelper.CurrentDimensionId = _viewModelHelper.FirstDimensionId;
        }
        else
        {
            // The entity's dimension is used first, then Wds's, then 0. For example, a null
            // Entity.DimensionId and a Wds.DimensionId of 5 set both the first and the current
            // dimension to 5.
            _viewModelHelper.FirstDimensionId = _viewModelHelper.CurrentDimensionId = (Entity.DimensionId ?? Wds.DimensionId ?? 0);
        }
        
        await InitializeProject();
        // The checkpoint is reset after InitializeProject and before the template sync and the
        // list setup.
        ApiClient.ResetPendingChangesCheckpoint(Entity);
        
        SyncEntityWithTemplate(templateData.ProjectTemplate);

        await SolutionAvailabilityChanged(false);

        // The entity refresh runs only when the extra information view model already exists.
        if (FormulaMultiblendExtraInformationViewModel != null)
        {
            await _viewModelHelper.OnAfterEntityRefresh();
            await FormulaMultiblendExtraInformationViewModel.AfterEntityRefresh();
        }

        CanLoadResults = true;

        await InitializeLists();

        // The four constraint and overlay collections are stored in the _database fields at this
        // point, after InitializeLists.
        _databaseGlobalMaterialConstraints = NorrorelCloner.Clone(Entity.MaterialConstraints);
        _databaseGlobalInternalMaterialConstraints = NorrorelCloner.Clone(Entity.InternalMaterialConstraints);
        _databaseGlobalExternalMaterialConstraints = NorrorelCloner.Clone(Entity.ExternalMaterialConstraints);
        _databaseMaterialAvailabilityOverlays = NorrorelCloner.Clone(Entity.MaterialAvailabilityOverlays);
        
        // Users without the ignore permission cannot open a project in which any formula is a
        // blocked recipe. The cast assumes every Formula is a ListRecipe.
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) &&
            Entity.Formulas.Any(x => ((ListRecipe)x.Formula).BlockedRecipe))
        {
            DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_CannotOpenProjectWithBlockedRecipes,
                BestmixDomainType.RecipeMultiblend.TranslateToken,
                MsgBoxButton.Ok,
                MsgBoxImage.Error);

            await TryCloseAsync(null, true);
            return;
        }
        
        var formlyFormSettings = GetFormFieldTemplateSettings();
        
        HeaderFormContext.ApplyTemplateSettings(formlyFormSettings);
        // Validity is calculated only after the template settings have shaped the header form.
        HeaderFormContext.CalculateValidity(true);

        AddFormulaMultiblendEditViewModelParts();

        FormulaMultiblendExtraInformationViewModel.Initialize(
            Entity,
            _viewModelHelper.ProjectTemplate, true,
            false);

        // Stale formulas are cleared, null-safely, before the compare-with-production setting is
        // reapplied.
        FormulaMultiblendFormulasViewModel?.Formulas?.Clear();
        OnAfterCompareWithProductionChanged(Entity.CompareWithProduction);

        // The lock mode feeds the shared state configuration, and the validator is created only
        // after that configuration.
        var lockMode = DetermineEntityLockMode();
        await ConfigureSharedState(lockMode);

        Validator = await CreateValidator();
        
        await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendInitializeSharedState);

        _lockViewModelHelper.CreateLockGroupAndShowMudcOnConflictingLocks();

        // With formulas present, recipes are added through the shared function and conflicting
        // locks are checked afterwards. Without formulas, only the shared state initialisation is
        // awaited.
        if (Entity.Formulas.Any())
        {
            var response =
                await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction
                    .RecipeMultiblendAddRecipes);
            
            // Swing constraints count as loaded only when the project calculates with them and the
            // add succeeded.
            if (Entity.CalculateWithSwingConstraints && response.Success)
            {
                _swingConstraintsLoaded = true;
            }

            _lockViewModelHelper.ShowMudcAndForceCloseOnConflictingLocks();
        }
        else
        {
            await _viewModelHelper.AwaitSharedStateInitialization();
        }

        await ShowInitialTab();
        
        await RepopulateSitesForFilter();
        await SiteFilterUpdated(SelectedSiteForFilter);
        await RepopulateDimensionsForFilter();

        if (IsMultiDimensionType && DimensionsForFilter.Any())
        {
            // The second dimension is preferred whenever there is more than one. For example, with
            // three dimensions, index 1 is selected.
            var dimensionToSelect = DimensionsForFilter.Count > 1
                ? DimensionsForFilter[1]
                : DimensionsForFilter[0];

            await DimensionFilterSelected(dimensionToSelect);
        }
        else
        {
            // Other cases fall back to the current dimension set earlier in this method.
            await DimensionIdSelected(_viewModelHelper.CurrentDimensionId);
        }

        // The stored user setting key, together with the tables the template allows, determines
        // which nutrient selection table is selected and then applied.
        _analysisNstKey = _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_AnalysisNutrientSelectionTable);
        var possibleNutrientSelectionTables =
            NutrientSelectionTableHelper.GetPossibleNutrientSelectionTables(
                (IHasNutrientSelectionTableSelection)_viewModelHelper.ProjectTemplate);
        
        ListNutrientSelectionTable nutrientSelectionTableModelToSelect =
            await NutrientSelectionTableHelper.GetSelectedNutrientSelectionTable(
                this,
                possibleNutrientSelectionTables,
                _analysisNstKey);

        await OnAfterNutrientSelectionTableSelected(nutrientSelectionTableModelToSelect);
    }
}
