/*
 * Builds the sub-recipe that a wizard creates from the template picked on an earlier page, and
 * reports whether it is complete enough to move on. The pages share one settings object. Earlier
 * pages supply TemplateId and ParentFormula, and this page writes back SubRecipe and
 * ValidateEntity. On activation it keeps the existing intermediate when nothing changed and only
 * revalidates it. Otherwise it closes the old working copy and creates a new one from the
 * template, seeding it with data from the parent formula. EvaluatePage validates the entity and
 * returns true only when it has no field errors.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.ManageSubRecipes
{
    public sealed class FormulaManageSubRecipesIntermediateViewModel : WizardPageViewModelBase
    {
        #region fields

        /// <summary>
        /// Owned by the wizard and shared between its pages; this page reads template and parent
        /// data from it and publishes the created sub-recipe and its validator into it.
        /// </summary>
        private readonly FormulaManageSubRecipesSettings _sharedState;

        /// <summary>
        /// Template id used for the last build; OnActivated compares it with the current TemplateId
        /// to decide whether to rebuild.
        /// </summary>
        private int? _templateIdPrev;
        private FormulaIntermediateViewModel<Recipe> _intermediate;
        private bool _isParametersVisible;

        #endregion fields

        #region properties

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Recipe;

        public FormulaIntermediateViewModel<Recipe> FormulaIntermediate
        {
            get => _intermediate;
            set
            {
                if (Equals(_intermediate, value))
                {
                    return;
                }

                _intermediate = value;
                OnPropertyChanged(nameof(FormulaIntermediate));
            }
        }

        public bool IsParametersVisible
        {
            get => _isParametersVisible;
            private set
            {
                if (_isParametersVisible == value)
                {
                    return;
                }

                _isParametersVisible = value;
                OnPropertyChanged(nameof(IsParametersVisible));
            }
        }

        #endregion properties

        #region constructors

        /// <summary>
        /// A null settings object throws at once, so every later member can read _sharedState
        /// without checks.
        /// </summary>
        public FormulaManageSubRecipesIntermediateViewModel(FormulaManageSubRecipesSettings sharedState)
        {
            _sharedState = sharedState ?? throw new ArgumentNullException();
            
            Header = DisplayToken;
        }

        #endregion constructors

        #region methods public

        public override async Task OnActivated()
        {
            // Both null and 0 count as "no template chosen", because a zero id cannot load a
            // template below.
            if (_sharedState.TemplateId is null or 0)
            {
                throw new InvalidOperationException("RecipeTemplate should be set before FormulaIntermediate can be shown");
            }

            // Reuse path: no pending changes and the same template as the last build, so the
            // existing intermediate is only revalidated, if one exists.
            if (!HasPendingChanges && _templateIdPrev == _sharedState.TemplateId)
            {
                if (FormulaIntermediate != null)
                {
                    await FormulaIntermediate.Validate();
                }
            }
            else
            {
                FormulaIntermediate = null;
                IsParametersVisible = false;
                _templateIdPrev = _sharedState.TemplateId;

                // A previously created sub-recipe with a non-zero WorkingCopyId still has a
                // working copy open, so it is closed before its replacement is created; a zero id
                // skips the call.
                if (_sharedState.SubRecipe is { WorkingCopyId: not 0 })
                {
                    await ApiClient.Close(_sharedState.SubRecipe);
                }

                var helper =
                    new FormulaCreateHelper<Recipe>(this);

                var parentFormula = _sharedState.ParentFormula;
                
                // Get the ingredient pricelist for the sub-recipe. If the shared state hints that we're dealing with a
                // concentrate, then we take the "ConcentrateIngredientPricelist" from the ration (if a ration is the parent)
                var ingredientPricelistId = _sharedState.IsConcentrate && parentFormula is Ration ration
                    ? ration.ConcentrateIngredientPricelistId ?? ration.IngredientPricelistId
                    : parentFormula.IngredientPricelistId;

                // The folder is inherited only from a Recipe parent whose FolderId is above
                // int.MinValue; that value and any non-recipe parent give a null folder.
                var folderId = parentFormula is Recipe { FolderId: > int.MinValue }
                    ? parentFormula.FolderId
                    : (int?) null;

                // First throws if no template matches the id.
                var recipeTemplate = (await ApiClient.GetListObjects<ListRecipeTemplate>(ApiFilter.ForField("Id", _sharedState.TemplateId!.Value))).First();

                var createParent = new CreateNewFormulaParentData
                {
                    FolderId = folderId,
                    CustomerId = parentFormula.CustomerId,
                    PricelistId = ingredientPricelistId,
                    SiteId = parentFormula.SiteId,
                    AnimalTypeId = parentFormula.AnimalTypeId,
                    VisualBatchWeight = parentFormula.VisualBatchWeight,
                    LocationCode = parentFormula.LocationCode,
                    AnimalGroupCode = parentFormula.AnimalGroupCode,
                    ModelAnimalGroupName = parentFormula.ModelAnimalGroupName,
                    Sequence = parentFormula.Sequence,
                    Memo = parentFormula.Memo,
                    ReferenceNutrientId = parentFormula.ReferenceNutrientId,
                    VisualReferenceNutrientValue = parentFormula.VisualReferenceNutrientValue,
                    ParameterValues = parentFormula.ParameterValues
                };

                FormulaIntermediate = await helper.CreateNew(
                    recipeTemplate.DomainSubType,
                    _sharedState.TemplateId,
                    _sharedState.CustomerFilter,
                    _sharedState.CustomerIsReadonly,
                    _sharedState.IsCustomerSpecific,
                    true,
                    false,
                    true,
                    createParent);
                // Publishing the entity and its Validate delegate lets the other wizard pages
                // reach the new sub-recipe through the shared state.
                _sharedState.SubRecipe = FormulaIntermediate.Entity;
                _sharedState.ValidateEntity =
                    FormulaIntermediate.Validate;
                IsParametersVisible =
                    FormulaIntermediate.IntermediateParameterGridViewModel.ParameterGridVisible;
                // Clearing the flag makes the next activation with the same template take the
                // reuse path.
                HasPendingChanges = false;
            }

            if (FormulaIntermediate?.Entity is { } iae)
            {
                iae.GenerationInProgress = false;
                if (iae.IsAutoGenerationSelected && iae.GeneratedCode == string.Empty)
                {
                    FormulaIntermediate.Entity.Code = CodeGenerationHelper.GetTemporaryCode();
                    await FormulaIntermediate.Validate();
                }
            }
        }

        /// <summary>
        /// Returns false without adding an error when no intermediate exists; otherwise the result
        /// depends only on whether FieldErrors is empty after validation.
        /// </summary>
        public override async Task<bool> EvaluatePage()
        {
            var ok = false;
            Errors.Clear();

            if (FormulaIntermediate != null)
            {
                var supportsAutogeneratedCode = FormulaIntermediate.Entity;
                // With auto generation selected and no code yet, a temporary code is filled in and
                // the entity marked as generating before validation.
                if (supportsAutogeneratedCode != null && supportsAutogeneratedCode.IsAutoGenerationSelected && supportsAutogeneratedCode.GeneratedCode.IsNullOrEmpty())
                {
                    supportsAutogeneratedCode.GenerationInProgress = true;
                    CodeGenerationHelper.FillTemporaryCode(FormulaIntermediate.Entity);
                }

                await FormulaIntermediate.Validate();
                if (!FormulaIntermediate.Entity.FieldErrors.Any())
                {
                    ok = true;
                }
                else
                {
                    // On failure the generating flag is cleared again and one generic "fill in
                    // required fields" error is added.
                    if (supportsAutogeneratedCode != null)
                    {
                        supportsAutogeneratedCode.GenerationInProgress = false;
                    }
                    Errors.Add(BestmixToken.UILabel_FillInRequiredFields);
                }
            }
            return await Task.FromResult(ok);
        }
        #endregion methods public
    }
}
