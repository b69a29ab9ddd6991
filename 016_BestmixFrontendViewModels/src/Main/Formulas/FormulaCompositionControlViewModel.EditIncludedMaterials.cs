/*
 * Decides whether rows dragged within a formula's composition grid may be dropped, and opens
 * dialogs for editing the recipes, products and ingredients included in that formula. Drop checks
 * combine flags on the dragged and target rows, a blocked-recipe permission, the context the
 * formula was opened from and, when assigned ingredients and site filtering are both on, a match
 * between the sites of ingredients and their destination. Editing sends a row to the
 * recipe/product path or the ingredient path. After an edit the composition is rebuilt,
 * calculations rerun and the controller refreshes its dependent screens. The permission properties
 * decide whether editing the selected row is offered.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Controller;
using DevExpress.Mvvm.UI.Interactivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity,
        Caliburn.Micro.IHandle<RecipeSwingHelper.SwingConstraintsChanged>,
        Caliburn.Micro.IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>,
        INorrorelGridPasteContentHandler
        where TFormula : Formula
    {
        #region Methods

        /// <summary>
        /// Refuses the drop unless the target row exists, no dragged or target row is product-only,
        /// the target is neither fixed nor a blocked recipe (unless blocked recipes may be
        /// ignored), the multiblend rule holds and the site check passes.
        /// </summary>
        private async Task<bool> CompositionDropping(IList<object> items, CompositionRow value, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            // Nothing here is asynchronous; awaiting a completed task only lets the method keep
            // its async signature.
            await Task.CompletedTask;

            // Rows dragged from another grid, or from a grid showing a formula with a different
            // Id, are refused.
            if (sourceDataContext is not FormulaCompositionControlViewModel<TFormula> source || source.Formula.Id != Formula.Id)
                return false;

            // For a formula opened as a multiblend main or sub recipe, the target must be
            // top-level. If the target is not an ingredient, the mode also may not be
            // IntoTargetItemBefore or IntoTargetItemAfter. Outside multiblend this clause is
            // always true.
            return value is not null
                   && !items.Cast<CompositionRow>().Any(x => x.IsProductOnlyMaterial)
                   && !value.IsProductOnlyMaterial
                   && (!value.IsRecipeBase || !((RecipeBase)value.Material).BlockedRecipe || Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
                   && (_formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.Multiblend_MainRecipe, FormulaOpenedFrom.Multiblend_SubRecipe) || (value.IsTopLevel && (value.IsIngredient || (mode != DragDropTargetMode.IntoTargetItemBefore && mode != DragDropTargetMode.IntoTargetItemAfter))))
                   && !value.IsFixedMaterial
                   && CanDropIngredientBasedOnSite(items, value, mode, sourceDataContext, isSelfOriginated);
        }

        /// <summary>
        /// Only the ingredient rows among the dragged items are checked, and only when both
        /// settings are on. Dragging no ingredients, using a mode not matched below, or a nested
        /// group whose sub-formula is not found all end in true.
        /// </summary>
        private bool CanDropIngredientBasedOnSite(IList<object> items, CompositionRow targetRow, DragDropTargetMode mode, object sourceDataContext, bool isSelfOriginated)
        {
            var sourceRows = items.OfType<CompositionRow>();

            if (ApplicationSettings.UseAssignedIngredients && FilterHelper.HasFilterOnSiteFeature())
            {
                if (sourceRows.Any(x => x.IsIngredient))
                {
                    // Every dragged ingredient must resolve to one site. Ingredients from sites 3
                    // and 5 form two groups and are refused. Rows whose site cannot be resolved
                    // all share the key -1.
                    var groups = sourceRows.Where(x => x.IsIngredient).GroupBy(x => GetMaterialSiteId(x));

                    if (groups.Count() != 1)
                        return false;

                    var sourceMaterialOrigin = groups.First().Key;

                    // Inserting next to an item compares against the site of the target row
                    // itself.
                    if (mode == DragDropTargetMode.IntoTargetItemBefore || mode == DragDropTargetMode.IntoTargetItemAfter)
                        return sourceMaterialOrigin == GetMaterialSiteId(targetRow);

                    if (mode == DragDropTargetMode.IntoGroup)
                    {
                        // Dropping into a top-level group compares against the formula's site, or
                        // the concentrate recipe's site for a concentrate row.
                        if (targetRow.IsTopLevel)
                        {
                            var targetMaterialOrigin = GetTopLevelMaterialSiteId(targetRow);

                            return sourceMaterialOrigin == targetMaterialOrigin;
                        }
                        else
                        {
                            // A nested group belongs to the sub-formula named by the row's parent
                            // id. If that lookup returns null, control falls through and the drop
                            // is allowed.
                            var targetSubFormula = Formula.GetSubFormula(targetRow.ParentFormulaTypedId);

                            if (targetSubFormula is not null)
                                return sourceMaterialOrigin == targetSubFormula.SiteId;
                        }
                    }

                    // Adding to the end of the composition requires the formula's own site.
                    if (mode == DragDropTargetMode.Add)
                        return sourceMaterialOrigin == Formula.SiteId;
                }
            }

            return true;
        }
        /// <summary>
        /// A top-level ingredient takes its site from the formula or concentrate recipe. An
        /// ingredient nested under a recipe takes the site of that sub-formula. A recipe row
        /// reports its material's SiteId when the material carries one. Every other case returns
        /// -1.
        /// </summary>
        private int GetMaterialSiteId(CompositionRow compositionRow)
        {
            if (compositionRow.IsIngredient)
            {
                if (compositionRow.IsTopLevel)
                    return GetTopLevelMaterialSiteId(compositionRow);

                if (compositionRow.ParentFormulaTypedId.IsRecipe())
                {
                    var subFormula = Formula.GetSubFormula(compositionRow.ParentFormulaTypedId);

                    if (subFormula is not null)
                        return subFormula.SiteId;
                }
            }

            if (compositionRow.IsRecipe)
            {
                if (compositionRow.Material is IHasSiteId sheIsHere)
                    return sheIsHere.SiteId;
            }

            return -1;
        }
        /// <summary>
        /// A concentrate row uses the concentrate recipe's site when the formula has one; any other
        /// row uses the formula's site.
        /// </summary>
        private int GetTopLevelMaterialSiteId(CompositionRow compositionRow)
        {
            if (compositionRow.IsConcentrate && Formula.ConcentrateRecipe is not null)
                return Formula.ConcentrateRecipe.SiteId;

            return Formula.SiteId;
        }

        /// <summary>
        /// Dispatches a recipe-based row to the formula dialog and an ingredient row to the
        /// ingredient dialog. The steps after the dispatch run whether or not a dialog was shown or
        /// confirmed.
        /// </summary>
        private async Task EditIncludedMaterial(CompositionRow ctxSelectedItem)
        {
            if (ctxSelectedItem is null)
                return;

            if (ctxSelectedItem.IsRecipeBase)
                await EditIncludedFormula(ctxSelectedItem);
            else if (ctxSelectedItem.IsIngredient)
                await EditIncludedIngredient(ctxSelectedItem);


            // The controller is told about the edit only when a composition view model exists and
            // the formula was not opened from a project usage, product or sub-recipe create/merge
            // context.
            if (_formulaOpenedFrom.IsNoneOf(FormulaOpenedFrom.UsageInProject, 
                                            FormulaOpenedFrom.CreateProduct,
                                            FormulaOpenedFrom.Product,
                                            FormulaOpenedFrom.CreateSubRecipe,
                                            FormulaOpenedFrom.MergeSubRecipe)
                && FormulaCompositionViewModel is not null)
            {
                await Controller.OnAfterIncludedMaterialEdited();
            }
            // Clears the row's newly-added marker and refreshes its image and the price comparison
            // screen, even when neither edit path applied.
            ResetNewStateForNewlyAddedMaterial(ctxSelectedItem);
            ctxSelectedItem.NotifyOfPropertyChange(() => ctxSelectedItem.Image);
            Controller.RefreshPriceComparisonScreen();
        }

        /// <summary>
        /// Checked by material type. An ingredient needs update rights on the formula, the
        /// ingredient and its template. A recipe needs rights on the recipe and its template. A
        /// product also needs an active product constraint. Any other material, or no selection,
        /// gives false.
        /// </summary>
        public bool HasAccessEditMaterial
        {
            get
            {
                if (CompositionContext?.SelectedItem?.Material is ListIngredient ingredient)
                    return Permissions.HasDataPermission(Formula, EntityPermission.Update)
                           && Permissions.HasDataPermission(ingredient, EntityPermission.Update)
                           && Permissions.HasDataPermission(ingredient.IngredientTemplate, EntityPermission.Update);

                if (CompositionContext?.SelectedItem?.Material is ListRecipe listRecipe)
                    return Permissions.HasDataPermission(listRecipe, EntityPermission.Update)
                           && Permissions.HasDataPermission(listRecipe.RecipeTemplate, EntityPermission.Update);

                if (CompositionContext?.SelectedItem?.Material is Recipe recipe)
                    return Permissions.HasDataPermission(recipe, EntityPermission.Update)
                           && Permissions.HasDataPermission(recipe.RecipeTemplate, EntityPermission.Update);

                if (CompositionContext?.SelectedItem?.Material is Product product)
                    return product is not null
                           && CompositionContext.SelectedItem.MaterialConstraint.IsActiveProduct
                           && Permissions.HasDataPermission(product, EntityPermission.Update)
                           && Permissions.HasDataPermission(product.FormulaTemplate, EntityPermission.Update);

                return false;
            }
        }

        /// <summary>
        /// Allowed only for a selected ingredient whose own customer id is -1, with update rights
        /// on the formula, the ingredient and its template. The result is then the create
        /// permission on whichever overlay fits the containing formula.
        /// </summary>
        public bool HasAccessEditIngredientOverlay
        {
            get
            {
                var compositionContextSelectedItem = CompositionContext?.SelectedItem;

                var ingredientItem = CompositionContext?.SelectedItem?.Material as ListIngredient;
                if (ingredientItem == null)
                    return false;

                if (!(ingredientItem.Customer.Id == -1
                    && Permissions.HasDataPermission(Formula, EntityPermission.Update)
                    && Permissions.HasDataPermission(ingredientItem, EntityPermission.Update)
                    && Permissions.HasDataPermission(ingredientItem.IngredientTemplate, EntityPermission.Update)))
                    return false;

                // The containing formula is the formula itself or the sub-formula named by the
                // row's parent id; its site and customer fill in the candidate overlay.
                var parentFormula = Formula.GetSelfOrSubFormula(CompositionContext?.SelectedItem?.ParentFormulaTypedId);

                // When the row and the containing formula both have customer id -1, a site overlay
                // for the containing formula's site is tested.
                if (compositionContextSelectedItem.Customer.Id == -1 && parentFormula.CustomerId == -1)
                {
                    var standardOverlay = new IngredientSiteOverlay
                    {
                        IngredientId = ingredientItem.Id,
                        SiteId = parentFormula.SiteId,
                        CustomerId = -1,
                    };
                    return Permissions.HasDataPermission(standardOverlay, EntityPermission.Create);
                }

                // Otherwise a customer overlay for the containing formula's customer is tested; a
                // row with any other customer id gives false.
                if (compositionContextSelectedItem.Customer.Id == -1)
                {
                    var customerOverlay = new IngredientCustomerOverlay
                    {
                        IngredientId = ingredientItem.Id,
                        SiteId = -1,
                        CustomerId = parentFormula.CustomerId,
                    };
                    return Permissions.HasDataPermission(customerOverlay, EntityPermission.Create);
                }
                return false;
            }
        }

        /// <summary>
        /// Opens the included recipe or product in its own edit dialog, then rebuilds the
        /// composition and, for recipe-based formulas, recalculates allergens and claims. The
        /// method returns early without rights, in product or sub-recipe create/merge contexts, and
        /// for rows that are neither recipes nor active products.
        /// </summary>
        private async Task EditIncludedFormula(CompositionRow ctxSelectedItem)
        {
            if (ctxSelectedItem == null || !HasAccessEditMaterial || _formulaOpenedFrom.IsAnyOf(FormulaOpenedFrom.CreateProduct, FormulaOpenedFrom.Product, FormulaOpenedFrom.CreateSubRecipe, FormulaOpenedFrom.MergeSubRecipe))
                return;

            if (!ctxSelectedItem.MaterialTypeName.IsRecipe() && !ctxSelectedItem.MaterialConstraint.IsActiveProduct)
                return;

            // A blocked recipe opens only with the ignore-blocked permission; otherwise an error
            // message box is shown and nothing is edited.
            if (ctxSelectedItem.Material is RecipeBase subFormulaRecipebase && subFormulaRecipebase.BlockedRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe))
            {
                DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_CannotOpenBlockedMaterial,
                                              BestmixToken.MsgBox_BlockedMaterialTitle, MsgBoxButton.OK,
                                              MsgBoxImage.Error, false, false, MsgBoxResult.OK);
                return;
            }

            var materialTypedId = NorrorelTypedId.Create(ctxSelectedItem.Material.MaterialTypeName, ctxSelectedItem.Material.Id);
            var subFormula = Formula.GetSelfOrSubFormula(materialTypedId);

            // A recipe-based id below zero is replaced by the sub-formula's clone source, so id -4
            // with CloneFromId 17 opens 17. The sub-formula itself is still looked up with -4.
            if (materialTypedId.IsRecipeBase() && materialTypedId.Id < 0 && subFormula.CloneFromId != 0)
                materialTypedId.Id = subFormula.CloneFromId;

            var viewModelFactory = new FormulaEditViewModelFactory();
            // Products are edited with their product master template; the composition is only told
            // of the save when the dialog returns true.
            if (materialTypedId.IsProduct())
            {
                var productMasterTemplate = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<ProductMasterTemplate>(subFormula.TemplateId);

                var dlg = viewModelFactory.CreateIncludedProductEditDialogViewModel((FormulaEditController)Controller, productMasterTemplate, Formula, materialTypedId, TabManager);
                var parentViewModel = FormulaCompositionViewModel.FormulaEditViewModel;

                if (await DialogProvider.ShowWindow(dlg, owner: parentViewModel))
                {
                    await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterIncludedFormulaSaved(subFormula);
                }
            }
            else
            {
                // Recipes are edited with their recipe template and the sub-formula's ingredient
                // price list. A confirmed dialog also triggers a formula calculation.
                var recipeTemplate = await ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<RecipeTemplate>(subFormula.TemplateId);

                var dialog = viewModelFactory.CreateIncludedRecipeEditDialogViewModelOpenedFromFormula((FormulaEditController)Controller, recipeTemplate, Formula, materialTypedId, subFormula.IngredientPricelistId, FormulaCompositionViewModel.FormulaEditViewModel.TabManager);
                var parentViewModel = FormulaCompositionViewModel.FormulaEditViewModel;

                if (await DialogProvider.ShowWindow(dialog, owner: parentViewModel))
                {
                    await FormulaCompositionViewModel.FormulaEditViewModel.OnAfterIncludedFormulaSaved(subFormula);
                    await ExecuteSharedFunction(SharedFunction.FormulaCalculate, Formula, new FormulaCalculateArg(false, true));
                }
                // Lock cleanup runs whether the recipe dialog was confirmed or cancelled.
                if (EntityLockHelper.ShouldLockEntities(Formula, Permissions, IsViewMode))
                    await Controller.FormulaEditLockStrategy.RemoveUnneededLocks();
            }

            // Rebuilding and notifying every row happens after either branch, confirmed or not, so
            // the grid shows the current sub-formula data.
            await BuildComposition();
            Composition.ForEach(x => x.Notify());
            // Ingredient rows whose parent is the edited material also refresh DosingPlace, which
            // can depend on that parent.
            Composition.Where(x => x.ParentFormulaTypedId == ctxSelectedItem.MaterialTypedId && x.IsIngredient)
                .ForEach(x => x.NotifyOfPropertyChange(() => x.DosingPlace)
                );

            // Only recipe-based formulas recalculate allergens and claims, refresh their controls
            // and mark both change areas dirty so they are saved.
            if (Formula is RecipeBase)
            {
                await ExecuteSharedFunction(SharedFunction.FormulaCalculateAllergensAndClaims, Formula);
                Controller.RefreshAllergensAndClaims();               
                await Controller.InvalidateAllergenControl();
                await Controller.InvalidateClaimControl();
                Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Allergens);
                Formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Claims);
            }
        }

        /// <summary>
        /// Only rows whose type name is the ingredient type and that pass HasAccessEditMaterial
        /// open the dialog. The ingredient id and the constraint's overlay description are passed
        /// in, and the view mode is carried over.
        /// </summary>
        private async Task EditIncludedIngredient(CompositionRow ctxSelectedItem)
        {
            if (ctxSelectedItem?.MaterialTypeName != BestmixDomainType.Ingredient.Name)
                return;

            if (!HasAccessEditMaterial)
                return;

            var dlg = new IncludedIngredientEditDialogViewModel(Formula, ctxSelectedItem.Material.Id, ctxSelectedItem.MaterialConstraint?.IngredientOverlayDescription)
            {
                IsViewMode = IsViewMode,
            };

            var parentViewModel = FormulaCompositionViewModel.FormulaEditViewModel;
            await DialogProvider.ShowWindow(dlg, owner: parentViewModel);
            // Follow-up work runs only when the dialog reports a changed ingredient or updated
            // production parameters. A dialog closed without changes leaves the composition
            // untouched.
            if (dlg.IsIngredientChanged || dlg.HasUpdatedProductionParameters)
                await AfterIncludedIngredientEdited(ctxSelectedItem.Material.Id);
        }
        #endregion
    }
}
