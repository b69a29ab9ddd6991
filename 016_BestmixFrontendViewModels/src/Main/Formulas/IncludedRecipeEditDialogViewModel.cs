/*
 * Edits a recipe that is included in a parent formula inside a dialog, then pushes the saved
 * changes up through every parent controller. OnViewLoaded fetches the included recipe through a
 * shared function, applies a pricelist override for rations, and takes a snapshot of the main
 * formula. Save, OnOptimizeClicked and OnBeforeEntityClosed share that snapshot and the
 * _optimizedNotSaved and _shouldUpdateCompositionGridWhenClosing flags. Closing after an optimize
 * that was not saved restores the composition and included lists from the snapshot and
 * recalculates. A successful save takes a new snapshot and clears both flags, so closing does not
 * repeat that work.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Reporting;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaEditViewModel<>))]
public class IncludedRecipeEditDialogViewModel : RecipeEditViewModel
{
    private readonly Formula _parentFormula;
    private readonly NorrorelTypedId _includedFormulaTypedId;
    /// <summary>
    /// Clone of Controller.MainFormula, taken after loading and after each successful save. Closing
    /// uses it to undo an unsaved optimization, and the report wizard reads its parameter values.
    /// </summary>
    private Formula _originalMainFormula;
    /// <summary>
    /// Set by OnOptimizeClicked and cleared by a successful Save; while true, closing restores the
    /// snapshot.
    /// </summary>
    private bool _optimizedNotSaved = false;
    private readonly int? _ingredientPricelistId;
    /// <summary>
    /// Public field that is set true only at the end of a successful Save; OnBeforeEntityClosed
    /// reads it for dialogs opened from ManageSubRecipe.
    /// </summary>
    public bool UserPressedSaveButton;
    /// <summary>
    /// Starts true and is cleared by a successful Save or by the restore branch on close; either
    /// case skips the parent refresh on close.
    /// </summary>
    private bool _shouldUpdateCompositionGridWhenClosing = true;

    public override NorrorelImage Image
    {
        get
        {
            // A fixed include takes precedence when both flags are set; a null Entity falls
            // through to the plain recipe image.
            if (Entity?.IsFixedInc ?? false) { return BestmixImage.FixedRecipe; }

            if (Entity?.IsManualInc ?? false) { return BestmixImage.RecipeManual; }

            return BestmixDomainType.Recipe.Image;
        }
    }

    public IncludedRecipeEditDialogViewModel(Formula? parentFormula, NorrorelTypedId includedFormulaTypedId, int? ingredientPricelistId, FormulaOpenedFrom formulaOpenedFrom) : base(formulaOpenedFrom)
    {
        _parentFormula = parentFormula;
        _includedFormulaTypedId = includedFormulaTypedId;
        // Window size defaults to 800 by 600 for this settings key.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.Formula_Edit_IncludedRecipe, 800, 600);
        _ingredientPricelistId = ingredientPricelistId;
    }

    public override async Task OnViewLoaded()
    {
        // Resolves the included sub formula by its typed id within the parent formula; the recipe
        // comes back in the result's PassThroughObject.
        var response = await ExecuteSharedFunction<Formula>(SharedFunction.FormulaEditIncludedSubFormula, _parentFormula,
            new FunctionArgument().WithTypedId(_includedFormulaTypedId));

        if (response.Success)
        {
            var recipeToOpen = (Recipe)response.Result.PassThroughObject;

            // The pricelist override applies only when the parent is a Ration and a pricelist id
            // was passed.
            if (_parentFormula is Ration && _ingredientPricelistId.HasValue)
            {
                recipeToOpen.IngredientPricelistIdOverride = _ingredientPricelistId;
            }

            // The backup manager is built on a background thread and kept in BackupTask; it is not
            // awaited here.
            BackupTask = Task.Run(() => new FormulaBackupConstraintsManager(recipeToOpen));
            await OpenEntity(recipeToOpen);
            // Taken after OpenEntity, so the snapshot reflects the main formula as the controller
            // holds it once opened.
            _originalMainFormula = NorrorelCloner.Clone(Controller.MainFormula);
        }
        else
        {
            DialogProvider.ShowMessageBox(this, response.ReasonFailure.ToTranslateToken(), null, MsgBoxButton.OK, MsgBoxImage.Error, false, false, MsgBoxResult.Yes);
        }
    }

    public override async Task OnOptimizeClicked()
    {
        await Controller.OptimizeIncludedRecipe();

        _optimizedNotSaved = true;
    }

    public override async Task<bool> Save()
    {
        // Captured before base.Save runs, so it reflects the edits that are being saved.
        var hadPendingChanges = await HasPendingChanges();

        // Remove sub sub formulas from included formulas of sub formulas before saving, because we have to get recursive updated formulas after saving.
        Entity.IncludedSubFormulas
              .Where(x => x.IncludedSubFormulas.Any())
              .ForEach(x =>
              {
                  x.IncludedSubRecipes.Clear();
                  x.IncludedSubProducts.Clear();
              });

        // On failure it returns before any parent update, leaving the flags and the snapshot
        // unchanged.
        var success = await base.Save();
        if (!success) { return false; }

        // Works on clones, so the syncing below leaves Entity's own collections untouched.
        var originalIncludedSubRecipes = NorrorelCloner.Clone(Entity.IncludedSubRecipes);
        var originalIncludedSubProducts = NorrorelCloner.Clone(Entity.IncludedSubProducts);

        // Custom code to update the overwritable fields after editing the included recipe
        var updatedRecipes = originalIncludedSubRecipes.Where(x => x.CloneFromId == Entity.Id).ToList();
        // if there is another instance of the included recipe in the formula, we sync the constraints
        if (updatedRecipes.Any())
        {
            foreach (var includedRecipes in updatedRecipes)
            {
                // With removeAdditionalItems false, constraints that exist only on the copy are
                // kept; only matching items are overwritten.
                includedRecipes.ConsolidatedMaterialConstraints.OverwriteFrom(Entity.ConsolidatedMaterialConstraints, removeAdditionalItems: false);
                includedRecipes.InternalMaterialConstraints.OverwriteFrom(Entity.InternalMaterialConstraints, removeAdditionalItems: false);
                includedRecipes.ExternalMaterialConstraints.OverwriteFrom(Entity.ExternalMaterialConstraints, removeAdditionalItems: false);
                includedRecipes.Scrap = Entity.Scrap;
            }
        }

        // Matches the entry with the entity's own Id, unlike the copies above that matched on
        // CloneFromId.
        var recipeToOverwrite = originalIncludedSubRecipes.FirstOrDefault(x => x.Id == Entity.Id);

        if (recipeToOverwrite != null)
        {
            // Work around for bugs found in calculation result
            recipeToOverwrite.OverwriteFrom(Entity);
            // Product data is cloned before InitializeInternalLists and reassigned afterwards, so
            // reinitializing the lists does not discard it.
            var formulaRelatedProductData = NorrorelCloner.Clone(recipeToOverwrite.FormulaRelatedData.ProductData);
            recipeToOverwrite.InitializeInternalLists();
            recipeToOverwrite.FormulaRelatedData.ProductData = formulaRelatedProductData;
        }

        // Only this first level receives the overwritten recipe; higher levels get only the lists.
        await UpdateIncludedRecipesUpperLevelsRecursive(Controller.ParentController, originalIncludedSubRecipes, originalIncludedSubProducts,
            formula: recipeToOverwrite);

        // Reset optimize status to loaded if entity is changed when opend loaded formula
        if (hadPendingChanges)
        {
            // Walks from the parent controller up through every ancestor.
            ResetOptimizationStatusToLoadedRecursive(Controller.ParentController);
        }

        await Controller.FormulaEditLockStrategy.RemoveFixedSubRecipeLocks([Entity.Id]);

        _shouldUpdateCompositionGridWhenClosing = false; // because the backup is already restored after saving, it is not needed the second time.
        _optimizedNotSaved = false;
        // A fresh snapshot, so a later close after another unsaved optimize restores to this saved
        // state.
        _originalMainFormula = NorrorelCloner.Clone(Controller.MainFormula);

        UserPressedSaveButton = true;

        return true;
    }

    /// <summary>
    /// Calls UpdateIncludedRecipes on the given controller, then recurses into its parent until a
    /// controller has none. Every level receives the same collections, but formula is passed only
    /// on the first call.
    /// </summary>
    private async Task UpdateIncludedRecipesUpperLevelsRecursive(FormulaEditController parentController, OverwritableCollection<Recipe> includedSubRecipes,
                                                                 OverwritableCollection<Product> includedSubProducts, Formula? formula = null)
    {
        await parentController.UpdateIncludedRecipes(includedSubRecipes, includedSubProducts, formula);

        // Formula is set only on the first function call, so the original entity has to be set only on the original controller, not the parent controller.
        // Recursively set included recipes are recursive set down in the 'Save' function. (the code in the save function is executed for each controller)
        if (parentController.ParentController != null)
        {
            await UpdateIncludedRecipesUpperLevelsRecursive(parentController.ParentController, includedSubRecipes, includedSubProducts);
        }
    }

    /// <summary>
    /// Sets the status to Loaded on each controller's formula, from the given one up to the top; a
    /// null argument does nothing.
    /// </summary>
    private static void ResetOptimizationStatusToLoadedRecursive(FormulaEditController parentController)
    {
        while (parentController != null)
        {
            parentController.Formula.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
            // Reset upper level
            parentController = parentController.ParentController;
        }
    }

    public override async Task OnBeforeEntityClosed()
    {
        // Finds this recipe in the parent's included list by Id and clears its nested lists; the
        // null-conditional calls tolerate its absence.
        var includedRecipeInParentFormula = _parentFormula.IncludedSubRecipes.FirstOrDefault(x => x.Id == Entity.Id);

        includedRecipeInParentFormula?.IncludedSubRecipes.Clear();
        includedRecipeInParentFormula?.IncludedSubProducts.Clear();

        // Undoes an optimize that was not saved: it restores the composition, pushes the original
        // included lists upward and recalculates the main formula.
        if (_optimizedNotSaved)
        {
            _shouldUpdateCompositionGridWhenClosing = false;
            Controller.MainFormula.Composition.OverwriteFrom(_originalMainFormula.Composition, removeAdditionalItems: false);
            await UpdateIncludedRecipesUpperLevelsRecursive(Controller.ParentController, _originalMainFormula.IncludedSubRecipes, _originalMainFormula.IncludedSubProducts);

            var calculateArg = new FormulaCalculateArg(true, Entity.RecalculateTotalTo100Percent);
            await ExecuteSharedFunction<Formula>(SharedFunction.FormulaCalculate, Controller.MainFormula, calculateArg);
        }

        // For example, a dialog opened from ManageSubRecipe and closed without saving skips the
        // refresh; the same dialog closed after a save refreshes, unless a flag was cleared.
        var openedFromManageSubRecipeWithoutSaving = FormulaOpenedFrom == FormulaOpenedFrom.ManageSubRecipe && !UserPressedSaveButton;
        // update composition when navigated from the composition grid
        if (_shouldUpdateCompositionGridWhenClosing && !openedFromManageSubRecipeWithoutSaving)
        {
            await Controller.ParentController.RefreshRelatedData();
        }

        await base.OnBeforeEntityClosed();
    }

    protected override async Task ShowReportWizard(bool isItemReport)
    {
        // Report parameters come from the main-formula snapshot rather than from the included
        // recipe.
        Entity.ReportData.MainParameterValues = _originalMainFormula.ReportParameterValues;
        await base.ShowReportWizard(isItemReport);
    }
}
