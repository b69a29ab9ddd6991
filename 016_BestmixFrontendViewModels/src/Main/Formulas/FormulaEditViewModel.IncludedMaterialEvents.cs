/*
 * Keeps the formula being edited in step after included ingredients, materials or sub-formulas
 * change or are saved. It updates the linked product, reruns the evaluation and financial
 * equations when those are set to run automatically, and refreshes the composition, parameters,
 * extra information and charts. Recalculation is delegated to shared functions through
 * ExecuteSharedFunction, and their results feed OnAfterExecutedFormulaFunction before the
 * composition and analysis are refreshed. It also prepares the extra-information panel, decides
 * when saving and closing are allowed, warns when another source deletes the entity, and keeps the
 * constraints backup in line with saved sub-recipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Security;
using AutoMapper;
using Autofac;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Jaldatia.Shared.Environment;
using Caliburn.Micro;
using Newtonsoft.Json;
using Bestmix.Frontend.ViewModels.Helpers;
using static Bestmix.Frontend.ViewModels.Helpers.RecipeSwingHelper;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public abstract partial class FormulaEditViewModel<TFormula> : EditViewModelBase<TFormula>, ISharedFormula, IFormulaCompositionViewModelConductor<TFormula>, IFormulaEditViewModel,
        ICanBeBusy, IHasImageWithToolTip, IHasDisplayToken, IHasValidity, ITabProperties, IPinnable, IHasVisibility, ICanPopOut, IHasSubTabsOnActiveItem, IHandle<SwingUseConstraintsChanged>
        where TFormula : Formula
    {
        /// <summary>
        /// Reacts to an edit of one included ingredient. The linked product is updated first, then
        /// the product analysis is copied back, then the equations run, then the views are rebuilt.
        /// Later refreshes read values that the earlier steps produce.
        /// </summary>
        public virtual async Task OnAfterIncludedIngredientEdited(int ingredientId)
        {
            // The as-cast leaves recipe null when the entity is not a Recipe, unless the
            // concentrate branch below supplies one.
            Recipe recipe = Entity as Recipe;

            //Bij concentrates is de hele product gelijk aan het in deze rantsoen gebruikt concentrate, dus ga in dit geval dit concentrate updaten.
            if (Entity is Ration ration && ration.FormulateAsConcentrate)
            {
                // A ration formulated as a concentrate is treated as its concentrate sub-recipe,
                // the first one flagged IsConcentrate. If there is none, recipe stays null and the
                // product update below is skipped.
                recipe = ration.IncludedSubRecipes.FirstOrDefault(x => x.IsConcentrate);
            }

            //Es zit bijvoegende ingredienten in, update dan deze bijvoegende ingredient in het actieve product
            if (Entity.CanUseProduct(SharedBusinessServices.Context.Permissions) && recipe != null && LinkedActiveProduct != null)
            {
                // Passing the ingredient id limits the shared function to that ingredient on the
                // linked product. This must finish before UpdateProductAnalysis, which copies the
                // product's analysis as it stands at that moment.
                await ExecuteSharedFunction<Product>(SharedFunction.FormulaUpdateIngredient,
                   LinkedActiveProduct, new FunctionArgument().WithInt(ingredientId));

                UpdateProductAnalysis(recipe);

                // Flags the product's analysis values as changed so its change management records
                // the update.
                LinkedActiveProduct.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.AnalysisValues);
            }

            // The equations only rerun when their automatic-run setting is on; otherwise their
            // results stay as they were until run explicitly.
            if (AutomaticRunEvaluationEquation)
            {
                await ExecuteEvaluationEquation();
            }
            if (AutomaticRunFinancialEquation)
            {
                await ExecuteFinancialEquation();
            }

            FormulaChanged();

            if (FormulaCompositionViewModel != null)
            {
                // Refreshes the composition values without rebuilding the grid.
                await FormulaCompositionViewModel.BuildComposition(rebuildGrid: false);
            }

            if (FormulaParameterViewModel != null)
            {
                await FormulaParameterViewModel.RefreshParameters();
            }

            // Recalculates the averaged general min/max constraint values of the concentrate after
            // each ingredient edit, because the ration equals the concentrate here.
            if (Entity is Ration ration2 && ration2.FormulateAsConcentrate)
            { 
                //na 1 ingredient edit moet het gemiddelde min/max waarden van concentraten opnieuw berekend worden (het rantsoen is in dit geval gelijk aan het concentraat).
                await ExecuteSharedFunction<TFormula>(SharedFunction.RationCalculateGeneralConstraintValues, Entity);
            }

            RefreshExtraInformation();

            await RefreshCompositionAndAnalysis();

            await RefreshNutritionalInfoCharts();
        }

        /// <summary>
        /// Replaces the formula's product analysis with a snapshot of the linked product's
        /// analysis. If ProductData is null, the null-conditional skips both the clear and the
        /// AddRange, and LinkedActiveProduct is never read.
        /// </summary>
        protected void UpdateProductAnalysis(Formula formula)
        {
            formula.FormulaRelatedData.ProductData?.ProductAnalysis.Clear();

            // Only rows that have an absolute display value are copied, and each display value is
            // unwrapped to a plain value or null. For example, 10 product rows of which 3 lack
            // DisplayValueAbsolute yield 7 ProductAnalysisValue entries.
            formula.FormulaRelatedData.ProductData?.ProductAnalysis.AddRange(LinkedActiveProduct.Analysis.Where(y => y.DisplayValueAbsolute != null).Select(y => new ProductAnalysisValue
            {
                NutrientId = y.NutrientId,
                DisplayValueAbsolute = y.DisplayValueAbsolute?.Value,
                DisplayValueOnProduct = y.DisplayValueOnProduct?.Value,
                DisplayValueOnDryMatter = y.DisplayValueOnDryMatter?.Value,
                DisplayValueOnReferenceNutrient = y.DisplayValueOnReferenceNutrient?.Value,
                DisplayValueOnVolume = y.DisplayValueOnVolume?.Value,
                DisplaySupplyValueAbsolute = y.DisplaySupplyValueAbsolute?.Value,
                DisplaySupplyValueOnProduct = y.DisplaySupplyValueOnProduct?.Value,
                DisplaySupplyValueOnDryMatter = y.DisplaySupplyValueOnDryMatter?.Value,
                DisplaySupplyValueOnReferenceNutrient = y.DisplaySupplyValueOnReferenceNutrient?.Value,
                DisplaySupplyValueOnVolume = y.DisplaySupplyValueOnVolume?.Value,
                SupplyFromEquation = y.SupplyFromEquation
            }));
        }

        /// <summary>
        /// Passes the change on to the composition and loading-sheet views, each only when it
        /// exists.
        /// </summary>
        internal async Task OnAfterOptimizeMinPricePerRefNutrEdited()
        {
            if (FormulaCompositionViewModel != null)
            {
                await FormulaCompositionViewModel.OnAfterOptimizeMinPricePerRefNutrEdited();
            }

            if (FormulaLoadingSheetViewModel != null)
            {
                await FormulaLoadingSheetViewModel.OnAfterOptimizeMinPricePerRefNutrEdited();
            }
        }

        /// <summary>
        /// Only the loading sheet reacts to an included material edit.
        /// </summary>
        public async Task OnAfterIncludedMaterialEdited()
        {
            if (FormulaLoadingSheetViewModel != null)
            {
                await FormulaLoadingSheetViewModel?.OnAfterIncludedMaterialEdited();
            }
        }

        /// <summary>
        /// Only saved sub-formulas of type RecipeBase update the backup; other formula types are
        /// ignored.
        /// </summary>
        public async Task OnAfterIncludedFormulaSaved(Formula includedFormula)
        {
            if (includedFormula is RecipeBase includedSubRecipe)
            {
                // If the backup is still loading, the pending task is awaited and then cleared so
                // later calls use Backup directly. If both are null, nothing is updated.
                if (Backup == null && BackupTask != null)
                {
                    Backup = await BackupTask;
                    BackupTask = null;
                }

                Backup?.UpdateIncludedSubRecipesData(includedSubRecipe);
            }
        }

        /// <summary>
        /// Fills the "on top" extra-information values for the entity in this fixed order, then
        /// initializes the extra-information view model with them.
        /// </summary>
        public async Task InitializeExtraInformation()
        {
            SetPricelistExtraInformationOnTop();
            SharedFormulaHelper.FillReferenceNutrientOnTop(Entity, FormulaRelatedTemplate);
            SharedFormulaHelper.FillProductDataOnTop(Entity);
            Entity.SetAnimalTypeOnTop();
            Entity.SetVisualPricesOnTopBold();
            Entity.SetSwingOnTop();

            // Approval status is only shown for products, and only when approval roles are enabled
            // in the app settings.
            if (Entity is Product product && _appSettings.UseApprovalRoles)
            {
                product.SetApprovalStatusOnTop();
            }

            // Forecast values are skipped for recipes opened as a multiblend main recipe or
            // sub-recipe.
            if (Entity is Recipe && !FormulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe))
            {
                await SetForecastValueExtraInformationOnTop();
            }

            //Zet de nutrient extra informatie alleen in beeld als we niet in een product zitten waar het product zijn formulering volgt 
            bool showNutrientExtraInfo = !IsOpenedFromOtherEntity && Controller.ShowReference;
            // Collections are not initialized before the extra information, and reference values
            // only appear when the formula was not opened from another entity and the controller
            // shows references.
            ExtraInformationViewModel
                .Initialize(Entity, FormulaRelatedTemplate, initializeCollectionsBeforeExtraInfo: false, showReferenceValues: showNutrientExtraInfo);
        }

        /// <summary>
        /// Recalculates swing constraints for a recipe, then runs the shared update with the prices
        /// and removed prices of the given formula (both null when formula is null), copies of both
        /// included lists and the automatic-run flags. The JSON result is deserialized and
        /// processed before the refreshes.
        /// </summary>
        public virtual async Task UpdateIncludedRecipes(OverwritableCollection<Recipe> includedSubRecipes, OverwritableCollection<Product> includedSubProducts, Formula formula)
        {
            if (Entity is Recipe recipe)
            {
                RecipeSwingHelper?.CalculateConstraints(recipe);
            }

            var executedFunction = (await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaUpdateIncludedFormulas, Entity, new FormulaUpdateIncludedFormulasArg(formula?.Prices, formula?.RemovedPrices, includedSubRecipes.ToList(), includedSubProducts.ToList(), AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation))).Result.Json.FromJson<ExecutedFormulaFunctionResult>();
            await OnAfterExecutedFormulaFunction(executedFunction);

            await RefreshAfterOptimize();
            await RefreshCompositionAndAnalysis();
        }

        public virtual async Task RefreshRelatedData()
        {
            await ExecuteSharedFunction(SharedFunction.FormulaUpdateRelatedData);
            await RefreshCompositionAndAnalysis();
        }

        /// <summary>
        /// Same flow as UpdateIncludedRecipes, but with an empty recipe list and without the swing
        /// constraint step, so only included products are passed.
        /// </summary>
        public virtual async Task UpdateIncludedProducts(OverwritableCollection<Product> includedSubProducts, Formula formula)
        {
            var executedFunction = (await ExecuteSharedFunction<TFormula>(SharedFunction.FormulaUpdateIncludedFormulas, Entity, new FormulaUpdateIncludedFormulasArg(formula?.Prices, formula?.RemovedPrices, new List<Recipe>(), includedSubProducts.ToList(), AutomaticRunEvaluationEquation, AutomaticRunFinancialEquation))).Result.Json.FromJson<ExecutedFormulaFunctionResult>();
            await OnAfterExecutedFormulaFunction(executedFunction);

            await RefreshAfterOptimize();
            await RefreshCompositionAndAnalysis();
        }

        /// <summary>
        /// Refreshes the nutrient, allergen and claim controls one after another when the material
        /// composition raises its change event.
        /// </summary>
        protected async virtual void OnMaterialCompositionChanged(object sender, System.EventArgs args)
        {
            await RefreshNutrientControl();
            await RefreshAllergenControl();
            await RefreshClaimControl();
        }

        /// <summary>
        /// Imposes no extra check before saving.
        /// </summary>
        public override Task<bool> OnBeforeEntitySave()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Save-and-close skips the base close check. A plain close is recorded in _isClose before
        /// the base decides.
        /// </summary>
        public override async Task<bool> CanClose()
        {
            if (_isSaveAndClose)
            {
                return true;
            }
            else
            {
                _isClose = true;
                return await base.CanClose();
            }
        }

        /// <summary>
        /// Saving is blocked until initialization completes, while a save is running, and in
        /// dimension view.
        /// </summary>
        public override bool CanSave => base.CanSave && _isInitialized && !_inSave && !IsInDimensionView;

        /// <summary>
        /// In dimension view the base CanSave result is not required, but initialization and no
        /// running save still are.
        /// </summary>
        public bool CanSaveInDimension => (base.CanSave || IsInDimensionView) && _isInitialized && !_inSave;

        protected virtual Task<bool> ApplyEvaluationOptimizationBeforeSave() => Task.FromResult(true);

        /// <summary>
        /// Ignores notifications for other types or entities and those this client caused. Only a
        /// delete triggers a warning, naming the user who created the notification; other actions
        /// do nothing.
        /// </summary>
        public override Task HandleAsync(EntityNotification entityNotification, CancellationToken cancellationToken)
        {
            if (entityNotification.DomainObjectType != typeof(TFormula).Name || entityNotification.EntityId != Entity?.Id)
            {
                return Task.CompletedTask;
            }
            if (entityNotification.IsSelfOriginated)
            {
                return Task.CompletedTask;
            }

            if (entityNotification.Action == EntityAction.Delete)
            {
                DialogProvider.ShowMessageBox(this, NorrorelTranslateToken.MsgBox_ConcurrentDelete.WithParams(entityNotification.CreatedBy), NorrorelTranslateToken.MsgBox_ConcurrentDeleteTitle, MsgBoxButton.OK, MsgBoxImage.Warning);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only for non-product formulas that the user may update and whose prices are dirty. The
        /// typed id, dimension id (possibly null) and reason for change are passed to the API
        /// function that syncs composition remarks across dimensions.
        /// </summary>
        private void SyncRemainingRelatedDimensionsRemarkValues()
        {
            if (!Entity.IsProduct && Permissions.HasDataPermission(Entity, EntityPermission.Update) && Entity.ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.Prices))
            {
                var argument = new FunctionArgument().WithTypedId(Entity.GetTypedId()).WithInt(Entity.FormulaDimension?.Id).WithString(ReasonForChange.ReasonForChange);
                ExecuteFunction(ApiFunction.FormulaSyncDimensionCompositionRemarks, Entity, argument);
            }
        }

        /// <summary>
        /// Adopts a finished backup and clears the pending task, so OnAfterIncludedFormulaSaved
        /// does not await it again.
        /// </summary>
        private void SyncBackup(FormulaBackupConstraintsManager backup)
        {
            Backup = backup;
            BackupTask = null;
        }
    }
}
