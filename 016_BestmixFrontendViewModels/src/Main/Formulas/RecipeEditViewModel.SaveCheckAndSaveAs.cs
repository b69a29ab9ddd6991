using Norrorel.Framework.Core;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.ListObjects;
using Autofac;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Wizard.Copy;
using Bestmix.Frontend.ViewModels.Wizard.SaveAsIngredient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
{
    /// <summary>
    /// Executes the save check.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> ExecuteSaveCheck()
    {
        // Codes are updated before SavedDomainKey is taken, so the stored key reflects the updated
        // entity.
        await UpdateCodes();
        SavedDomainKey = Entity.DomainKey;

        // Pending parameter values are applied first so the save includes them.
        if (this.FormulaParameterViewModel is not null)
            await this.FormulaParameterViewModel.ExecuteSetValueTaskIfNeeded();

        this.FormulaCompositionViewModel?.FormulaTotalCompositionControl?.Composition.CleanupDeclarationComposition(this.Entity);
        // The audit session must have started before anything is persisted.
        await _startAuditSessionTask;
        // Snapshot taken before the base save so its Id can later preselect the current version in
        // the refreshed version combo.
        ListRecipe currentVersion = this.Entity.ConvertToListObject() as ListRecipe;
        // Captured before the base save, because saving assigns dimension ids, so afterwards an id
        // of 0 can no longer show that the recipe or a sub-recipe was new.
        bool isNewBaseRecipeWithSubRecipes = Entity.RecipeDimension?.Id == 0 || Entity.IncludedSubRecipes.Any(sub => sub.RecipeDimension?.Id == 0);

        // Every later step runs only when this returns true, except the lock block, which relies
        // on the dimension id having become non-zero.
        bool saved = await base.Save();

        if (saved && ShouldShowRecipeVersionControl)
        {
            List<ComboFormItem> recipeVersions = RecipeVersionsSwitchState
                .GetComboItems()
                .Select(x =>
                {
                    return x;
                }
                ).ToList();
            // The version list is rebuilt after saving so it holds the version just written.
            await RecipeVersionsComboFormContext.SetItems(recipeVersions, currentVersion!.Id);
        }
        // Pull commands count as committed once the save succeeds, so the list is emptied to keep
        // them from being sent again.
        if (saved && Entity.UncommittedPullCommandIds.IsNotNullOrEmpty())
            this.Entity.UncommittedPullCommandIds.Clear();
        // Lock all recipe dimensions (current + sub-recipes) after save, so they
        // are locked for editing even if the user just saved a newly created active IPP.
        if (isNewBaseRecipeWithSubRecipes && (Entity.RecipeDimension?.Id ?? 0) != 0)
        {
            // The recipe's own id comes first, then its sub-recipes; ids of 0 or below are dropped
            // because unsaved records cannot be locked.
            var allRecipeIds = new[] { Entity.GetTypedId() }
                .Concat(Entity.GetSubRecipeIdsToLock())
                .Where(x => x.Id > 0)
                .ToList();

            // Dimensions are hydrated before the locks are requested.
            new EntityLockHelper().HydrateRecipeDimensionsToLock(Entity, allRecipeIds);

            await Controller.FormulaEditLockStrategy.AddLocksToGroupOrShowMdc(
                EntityLockActionType.EditingRecipe,
                allRecipeIds,
                this);
        }

        // Packaging sets are saved only after the recipe save has succeeded.
        if (saved && FormulaPackagingSetsViewModel is RecipePackagingSetsViewModel recipeKitPackagingSetsViewModel)
            await recipeKitPackagingSetsViewModel.Save();
        return saved;
    }

    /// <summary>
    /// Saves as.
    /// </summary>
    /// <param name="isCustomerSpecific">if set to <c>true</c> [is customer specific].</param>
    /// <returns></returns>
    public virtual async Task SaveAs(bool isCustomerSpecific)
    {
        (bool save, FormulaSaveDialogArg dialogArg) = await CheckEntityChanges(showConstraints: Entity.IncludedSubRecipes.Any(), showReasonForChange: true);
        // Stops when the change check or its dialog declines saving.
        if (!save)
            return;

        // Included sub-recipes are saved and the composition is cleaned before copying, so the
        // copy starts from the persisted state.
        await ExecuteSharedFunction(SharedFunction.FormulaSaveIncludedSubRecipes);
        this.FormulaCompositionViewModel?.FormulaTotalCompositionControl?.Composition.CleanupDeclarationComposition(this.Entity);

        // #2596 Work: When Saving As, new PackagingSets will be added
        bool constraintsChanged = this.Entity.ChangeManagement.ConstraintsChanged;

        var factory = new FormulaEditViewModelFactory();



        // Amounts are recalculated so the copy carries current values.
        await ExecuteSharedFunction(SharedFunction.FormulaCalculateAmounts);
        var result = await CopyFactory.Copy(this, this.Entity, isCustomerSpecific);

        // No recipe comes back when the copy is not completed, and then nothing else changes.
        if (result is not Recipe newRecipe)
        {
            return;
        }

        // The replacement view model is built from the template fetched for the copy.
        var replacementRecipe = await ApiClient.Get<RecipeTemplate>(newRecipe.TemplateId);
        var newRecipeEditViewModel = factory.CreateRecipeEditViewModelOpenedFromOverview(replacementRecipe, this.TabManager);

        if (constraintsChanged) //If the constraints changed in the original recipe, also take this into account for the replacement recipe
        {
            // The constraint backup is cloned so that edits in the copy do not change this tab's
            // backup.
            newRecipeEditViewModel.Backup = this.Backup.Clone<FormulaBackupConstraintsManager>(); //New FormulaBackupManager should contain FormulaBackupConstraintsManager
        }

        if (newRecipe != null)
        {
            // The copy is closed before its packaging set changes are added and this tab is
            // refreshed.
            await ApiClient.Close(newRecipe);
            await AddPackagingSetsChangesToCopy(this, newRecipe.Id);
            await this.RefreshData(false);
            // We need to set the TabManager in the View or it will lead to a null error when CloseTab is called (required to 
            // get the right parameters for in the call to controller.ReopenEntity which will find the parent entity)
            newRecipeEditViewModel.TabManager = this.TabManager;
            // This tab is closed before the copy opens, so only one tab of the pair stays open.
            await this.TabManager.CloseTab(this);
            await newRecipeEditViewModel.TabManager.OpenTab(newRecipeEditViewModel, newRecipeEditViewModel.DomainType, newRecipe.Id);
            await newRecipeEditViewModel.OpenEntity(newRecipe.Id);


            if (constraintsChanged)
            {
                // Dirty flags are read from the original and written onto the copy after it opens,
                // because opening may clear them.
                var changesFlags = this.Entity.ChangeManagement.FormulaChanges.GetDirty(); //check changes in the original recipe
                newRecipeEditViewModel.Entity.ChangeManagement.FormulaChanges.MakeDirty(changesFlags); //re-set them after opening the new recipe in case they got cleared somewhere
                newRecipeEditViewModel.IsSavedAsState = true;
            }
        }
    }
}
