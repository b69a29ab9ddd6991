/*
 * Wraps one formula entity and the view model that edits it. Field edits such as total weight,
 * batch weight, density and reference nutrient value become shared-function calls sent through
 * that view model. After a save, it copies the server's ids, Ts and audit fields back onto the
 * in-memory formula, its dimension and each included sub-recipe, matching nodes by id or
 * clone-source id. The dimension save also rebuilds a pending-changes copy of each sub-recipe, so
 * that sub-recipes with no remaining difference drop out of the formula's sub-formula change list.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Frontend.ViewModels.Helpers
{
    /// <summary>
    /// Focus on visualisation and communication with the backend
    /// </summary>
    public class FormulaViewModelHelper<TFormula> where TFormula : Formula
    {
        // ========================================================================
        public TFormula Entity { get; set; }
        /// <summary>
        /// Every instance method sends its call through this view model, so it must be set before
        /// any setter runs.
        /// </summary>
        public ViewModelBase ViewModel { get; set; }
        /// <summary>
        /// Static and read from the application-wide services, so all helper instances share one
        /// settings source.
        /// </summary>
        public static IUserSettingsService UserSettingsService => ViewModelBase.ApplicationServices.UserSettingsService;
        // ========================================================================
        public FormulaViewModelHelper(TFormula entity, ViewModelBase vmb)
        {
            this.Entity = entity;
            this.ViewModel = vmb;
        }
        // ========================================================================
        public async Task<ExecutedFormulaFunctionResult> SetTotalWeight(double? arg, OptimizationType optimizationType)
        {
            // A Recipe entity reads the recipe keys and any other formula type reads the ration
            // keys. A missing or null stored value falls back to true, so automatic evaluation
            // stays on unless a setting explicitly holds false.
            bool autoEvaluate = UserSettingsService.Data.GetValueForKey(Entity is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name : UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name).FromJson<bool?>() ?? true;
            bool autoFinancial = UserSettingsService.Data.GetValueForKey(Entity is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name).FromJson<bool?>() ?? true;
            // The result's Json is deserialized into ExecutedFormulaFunctionResult and returned to
            // the caller, along with the two setting flags, a literal false and the caller's
            // optimization type.
            return (await ViewModel.ExecuteSharedFunction(SharedFunction.FormulaSetTotalWeight, Entity, new FormulaSetTotalWeightArg(arg, autoEvaluate, autoFinancial, false, optimizationType))).Result.Json.FromJson<ExecutedFormulaFunctionResult>();
        }
        // ========================================================================
        public async Task<ExecutedFormulaFunctionResult> SetTotalWeightDM(double? arg)
        {
            // Uses the same recipe/ration key choice and true default as SetTotalWeight.
            bool autoEvaluate = UserSettingsService.Data.GetValueForKey(Entity is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name : UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name).FromJson<bool?>() ?? true;
            bool autoFinancial = UserSettingsService.Data.GetValueForKey(Entity is Recipe ? UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name : UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name).FromJson<bool?>() ?? true;
            // Dry-matter weight always uses the standard optimization, whatever optimization the
            // caller uses for total weight.
            return (await ViewModel.ExecuteSharedFunction(SharedFunction.FormulaSetTotalWeightDM, Entity, new FormulaSetTotalWeightArg(arg, autoEvaluate, autoFinancial, false, OptimizationType.Standard))).Result.Json.FromJson<ExecutedFormulaFunctionResult>();
        }
        // ========================================================================
        public async Task SetBatchWeight(double? arg)
        {
            // Only the nullable number is sent, and the shared function's result is discarded.
            // SetDensity follows the same pattern.
            await ViewModel.ExecuteSharedFunction(SharedFunction.FormulaSetBatchWeight, Entity, new FunctionArgument().WithDouble(arg));
        }
        // ========================================================================
        public async Task SetDensity(double? arg)
        {
            await ViewModel.ExecuteSharedFunction(SharedFunction.FormulaSetDensity, Entity, new FunctionArgument().WithDouble(arg));
        }
        // ========================================================================
        public async Task SetReferenceNutrientValue(double? arg)
        {
            // Passing false selects SharedFunction.SetReferenceNutrientValue instead of the
            // Formula-prefixed variant that SetRecipeReferenceNutrientValue(arg) uses.
            await SetRecipeReferenceNutrientValue(arg, false);
        }
        // ========================================================================
        public async Task SetRecipeReferenceNutrientValue(double? arg)
        {
            await SetRecipeReferenceNutrientValue(arg, true);
        }
        // ========================================================================
        public async Task SetRecipeReferenceNutrientValue(double? arg, bool calculateAnalysis)
        {
            // calculateAnalysis picks the function: true gives FormulaSetReferenceNutrientValue
            // and false gives SetReferenceNutrientValue. After the call, an invalid nutrient/value
            // pair on the entity switches off min-price-per-reference-nutrient optimization, so it
            // is never left enabled without a usable reference.
            await ViewModel.ExecuteSharedFunction(
                calculateAnalysis ? SharedFunction.FormulaSetReferenceNutrientValue : SharedFunction.SetReferenceNutrientValue,
                Entity,
                new FunctionArgument().WithDouble(arg)
                );
            //--------------------------------------------------------------------
            if (Entity.HasInvalidReferenceNutrientAndValue)
                Entity.OptimizeMinPricePerRefNutr = false;
        }
        // ========================================================================
        public async Task SetReferenceNutrientValueFormatting(NorrorelFormContext<TFormula> generalParametersFormContext)
        {
            // Both form fields must exist. The `is not {} x` pattern binds each field when it is
            // non-null and returns early if either is missing.
            if (generalParametersFormContext.GetField(x => x.ReferenceNutrient) is not {} referenceNutrientField || generalParametersFormContext.GetField(x => x.VisualReferenceNutrientValue) is not {} field)
                return;

            // When the nutrient is cleared but the value field still holds a number, the entity's
            // value is cleared too, so no value stays attached to a missing nutrient.
            if (referenceNutrientField.FieldValue == null && field.FieldValue != null)
                Entity.VisualReferenceNutrientValue = null;

            // The postfix and decimal count come from the entity's reference-nutrient formatter.
            // With no formatter or unit, the null-conditional chains pass null text and null
            // decimals.
            field.PostfixToken = NorrorelTranslateToken.FromText(new[] { Entity.ReferenceNutrientDisplayFormatter?.WeightBaseUnit?.DescriptionOrNoDescription });
            field.NumberOfDecimals = Entity.ReferenceNutrientDisplayFormatter?.WeightBaseNumberOfDecimals;
            //--------------------------------------------------------------------
            if (Entity.HasInvalidReferenceNutrientAndValue)
                Entity.OptimizeMinPricePerRefNutr = false;
            //--------------------------------------------------------------------
            await Task.CompletedTask;
        }
        // ========================================================================
        public static void UpdateFormulaAfterSuccessfulSave(TFormula formula, SaveFormulaResult saveFormulaResult)
        {
            //--------------------------------------------------------------------
            formula.SubFormulaChanges.RemoveAllChanges();
            //--------------------------------------------------------------------
            var savedFormula = saveFormulaResult.SavedFormula;
            // Read up front but used only when the local formula has a FormulaDimension.
            var savedFormulaDimension = saveFormulaResult.SavedFormulaDimension;
            //--------------------------------------------------------------------
            formula.Id = savedFormula.Id;
            // The id is set first, then UpdateDomainObject copies Ts, the audit fields and, for
            // products, the tags.
            UpdateDomainObject(formula, savedFormula);

            if (formula.FormulaDimension is not null)
            {
                // The saved dimension's id overwrites the local one, which gives a newly created
                // dimension its server id.
                formula.FormulaDimension.Id = savedFormulaDimension.Id;
                UpdateDomainObject(formula.FormulaDimension, savedFormulaDimension);
            }

            // For a Recipe, the saved formula can appear inside its own included sub-recipe tree.
            // That node matches by Id, or by CloneFromId when it is a copy, and gets the main
            // saved DTO. Other sub-recipes are looked up in SavedSubRecipes, so a sub-recipe
            // cloned from 42 matches a saved DTO with Id 42. A sub-recipe with no match is left
            // unchanged.
            foreach (var subRecipe in formula.IncludedSubRecipes)
            {
                if (formula is Recipe && (savedFormula.Id == subRecipe.Id || savedFormula.Id == subRecipe.CloneFromId))
                {
                    UpdateDomainObject(subRecipe, savedFormula); /* UPDATE THE RECIPE PART OF THE TREE */
                }
                else
                {
                    SaveFormulaResult.DomainObjectDto? subRecipeFormula = saveFormulaResult.SavedSubRecipes.FirstOrDefault(dto => subRecipe.Id == dto.Id || subRecipe.CloneFromId == dto.Id);
                    if (subRecipeFormula is not null)
                        UpdateDomainObject(subRecipe, subRecipeFormula);
                }

                if (subRecipe.FormulaDimension is not null)
                {
                    // Same rule for dimensions: a recipe's node sharing the main saved dimension's
                    // id takes the main dimension DTO. All others go through the
                    // formula-id-to-dimension-id map.
                    if (formula is Recipe && savedFormulaDimension.Id == subRecipe.FormulaDimension.Id) /* UPDATE THE RECIPEDIMENSION PART OF THE TREE */
                    {
                        UpdateDomainObject(subRecipe.FormulaDimension, savedFormulaDimension);
                    }
                    else
                    {
                        // The sub-recipe's formula id is mapped to its saved dimension id, and the
                        // DTO with that id is then searched. Without a matching DTO, the dimension
                        // is left untouched.
                        int subRecipeDimensionId = saveFormulaResult.SavedSubRecipeDimensionIdsByFormulaId.GetValueForKey(subRecipe.Id);
                        var subRecipeDimensionDto = saveFormulaResult.SavedSubRecipeDimensions.FirstOrDefault(dto => dto.Id == subRecipeDimensionId);
                        if (subRecipeDimensionDto is not null)
                        {
                            // Only a new dimension (Id 0) takes the server id. An existing
                            // non-zero id is kept as is.
                            if (subRecipe.FormulaDimension.Id == 0)
                                subRecipe.FormulaDimension.Id = subRecipeDimensionId;
                            UpdateDomainObject(subRecipe.FormulaDimension, subRecipeDimensionDto);
                        }
                    }
                }
            }
            //--------------------------------------------------------------------
            void UpdateDomainObject(DomainObject domainObject, SaveFormulaResult.DomainObjectDto dto)
            {
                // Copies Ts and the created/modified audit fields from the DTO onto the domain
                // object.
                domainObject.Ts = dto.Ts;
                domainObject.ModifiedOn = dto.ModifiedOn;
                domainObject.ModifiedBy = dto.ModifiedBy;
                domainObject.CreatedOn = dto.CreatedOn;
                domainObject.CreatedBy = dto.CreatedBy;

                // Products additionally take their tags and original linked tags from the DTO.
                if (domainObject is Product product)
                {
                    product.ProductTags = dto.ProductTags;
                    product.OriginalLinkedTags = dto.OriginalLinkedTags;
                }
            }
        }
        // ========================================================================
        public static async Task UpdateFormulaDimensionsAfterSuccessfulSave(TFormula formula, TFormula pendingChanges, SaveFormulaDimensionResult saveFormulaResult)
        {
            var savedFormulaDimension = saveFormulaResult.SavedFormulaDimension;
            // The `!` requires the formula to have a dimension; callers must only use this method
            // for formulas that have one.
            formula.FormulaDimension!.Id = savedFormulaDimension.Id;
            UpdateDomainObject(formula.FormulaDimension, savedFormulaDimension);

            var subRecipeTypedIds = formula.IncludedSubRecipes.Select(x => x.GetTypedId()).ToHashSet();
            // Pending sub-recipe changes are pruned by typed id to those still included in the
            // formula, so entries for removed sub-recipes are dropped.
            pendingChanges.IncludedSubRecipes.RemoveAll(x => !subRecipeTypedIds.Contains(x.GetTypedId()));

            // Keyed by Id, so the pending sub-recipes must have distinct ids or ToDictionary
            // throws.
            var pendingChangesSubRecipeById = pendingChanges.IncludedSubRecipes.ToDictionary(x => x.Id);

            foreach (var subRecipe in formula.IncludedSubRecipes)
            {
                var pendingSubRecipeChanges = pendingChangesSubRecipeById.GetValueForKey(subRecipe.Id);
                // A sub-recipe without a pending copy gets a clone without related data, added to
                // pendingChanges. After this step each included sub-recipe has a pending
                // counterpart.
                if (pendingSubRecipeChanges is null)
                {
                    pendingSubRecipeChanges = subRecipe.CloneWithoutRelatedData<Recipe>();
                    pendingChanges.IncludedSubRecipes.Add(pendingSubRecipeChanges);
                }

                if (subRecipe.FormulaDimension is not null)
                {
                    // Uses the same matching as the formula save. After the local dimension is
                    // updated, the pending copy is refreshed against the live sub-recipe.
                    if (formula is Recipe && savedFormulaDimension.Id == subRecipe.FormulaDimension.Id /* UPDATE THE RECIPEDIMENSION PART OF THE TREE */)
                    {
                        UpdateDomainObject(subRecipe.FormulaDimension, savedFormulaDimension);
                        await UpdatePendingSubRecipeChanges(pendingSubRecipeChanges, subRecipe);
                    }
                    else
                    {
                        int subRecipeDimensionId = saveFormulaResult.SavedSubRecipeDimensionIdsByFormulaId.GetValueForKey(subRecipe.Id);
                        var subRecipeDimensionDto = saveFormulaResult.SavedSubRecipeDimensions.FirstOrDefault(dto => dto.Id == subRecipeDimensionId);
                        if (subRecipeDimensionDto is not null)
                        {
                            // As in the formula save, only an unsaved dimension (Id 0) receives
                            // the server id.
                            if (subRecipe.FormulaDimension.Id == 0)
                                subRecipe.FormulaDimension.Id = subRecipeDimensionId;
                            UpdateDomainObject(subRecipe.FormulaDimension, subRecipeDimensionDto);
                            await UpdatePendingSubRecipeChanges(pendingSubRecipeChanges, subRecipe);
                        }
                    }
                }
            }
            //--------------------------------------------------------------------
            static void UpdateDomainObject(DomainObject domainObject, FormulaSaveRecipeDimensionsResult result)
            {
                // Copies only Ts and the audit fields; unlike the formula save, no product tags
                // are touched.
                domainObject.Ts = result.Ts;
                domainObject.ModifiedOn = result.ModifiedOn;
                domainObject.ModifiedBy = result.ModifiedBy;
                domainObject.CreatedOn = result.CreatedOn;
                domainObject.CreatedBy = result.CreatedBy;
            }
            //--------------------------------------------------------------------
            async Task UpdatePendingSubRecipeChanges(Recipe pendingSubRecipeChanges, Recipe subRecipe)
            {
                // The live dimension is cloned without related data, so the pending copy does not
                // share the dimension object with the live sub-recipe.
                var formulaDimension = subRecipe.FormulaDimension!.CloneWithoutRelatedData<RecipeDimension>();

                // The full Dimension is fetched from the shared domain object cache by the clone's
                // DimensionId and attached with SetDimension.
                var dimension = await ViewModelBase.ApplicationServices.SharedBusinessServices.DomainObjectCache.Cache<Dimension>(formulaDimension.DimensionId);
                pendingSubRecipeChanges.SetDimension(formulaDimension, dimension);

                // The pending copy is diffed against the live sub-recipe. With zero differences,
                // the sub-recipe's entry is removed from SubFormulaChanges by typed id; any
                // remaining difference keeps the entry.
                var subRecipeChanges = new Norrorel.Framework.JsonDiffPatch.NorrorelJsonDiffPatcher().GetChanges(pendingSubRecipeChanges, subRecipe);
                if (subRecipeChanges.Count == 0)
                    formula.SubFormulaChanges.RemoveChange(subRecipe.GetTypedId());
            }
        }
    }
}
