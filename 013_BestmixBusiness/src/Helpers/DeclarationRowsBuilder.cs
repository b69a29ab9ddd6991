/*
 * Turns a formula tree into the rows of an ingredient list for labeling.
 * DetermineRecipeDeclarationInputRecursive walks the main formula and its included sub-formulas.
 * It scales each component by its parent's share of the whole and gathers
 * RecipeDeclarationInputDto entries keyed by DomainKey, with repeats of the same material merged
 * through AddOrConsolidateRow. HydrateDeclarationCollection then loads declaration values from the
 * ingredient master. CreateDeclarationRowsForRecipeDeclaration converts the inputs into
 * LabelingListOfIngredientDetailRow entries and merges them into the caller's existing rows, so
 * settings made on earlier rows survive. Nutrient-based values, the QUID rule, category rows,
 * non-water shares and per-product rescaling are then applied in a fixed order, and
 * CreateDeclarationConstraints turns the finished rows into solver constraints.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;

namespace Bestmix.Business.Helpers
{
    /// <summary>
    /// Holds no fields: every method works only on its arguments, and the caller's row list and
    /// dictionaries are changed in place.
    /// </summary>
    public static class DeclarationRowsBuilder
    {
        /// <summary>
        /// Runs the three stages in the order they depend on each other. The input collection must
        /// be complete before HydrateDeclarationCollection fills declarations for plain ingredient
        /// inputs, and row building reads those declarations. The walk starts at the main recipe's
        /// own typed id with a factor of 1, so top-level components get their fraction of the whole
        /// recipe. rows is updated in place; declareAs, splitCategory and quidRuleName decide how
        /// rows are grouped and valued.
        /// </summary>
        public static void HydrateDeclarationRows(
            IDeclarationMainFormula mainRecipe,
            List<LabelingListOfIngredientDetailRow> rows,
            DeclarationSet declarationSet,
            int? alternativeSetId,
            bool isUpdate,
            string declareAs,
            bool splitCategory,
            string quidRuleName,
            Dictionary<int, DeclarationIngredient> declIngredients,
            Dictionary<int, DeclarationCategory> declCategories,
            Dictionary<int, Ingredient> ingredientsById,
            bool determineMaterialParticipations = false)
        {
            // One key holds one input, which may stand for several merged occurrences of the same
            // material.
            var resultDeclarationInputsByDomainKey = new Dictionary<string, RecipeDeclarationInputDto>();
            DetermineRecipeDeclarationInputRecursive(
                mainRecipe,
                mainRecipe.GetTypedId(),
                1,
                resultDeclarationInputsByDomainKey,
                declarationSet,
                declIngredients,
                determineMaterialParticipations,
                quidRuleName);

            HydrateDeclarationCollection(resultDeclarationInputsByDomainKey, declarationSet.Id, ingredientsById);
            CreateDeclarationRowsForRecipeDeclaration(mainRecipe, rows, declarationSet, alternativeSetId, isUpdate, declareAs, splitCategory, quidRuleName, declIngredients, declCategories, resultDeclarationInputsByDomainKey, ingredientsById, determineMaterialParticipations);
        }

        /// <summary>
        /// Walks one formula level, adds an input for each ingredient occurrence to
        /// recipeDeclarationInputByDomainKey, and recurses into includes. percentageFactor is the
        /// share of the main recipe this formula stands for, and a component's share is its amount
        /// over the formula's total amount times that factor. At the top, amounts 60 and 40 with
        /// factor 1 give 0.6 and 0.4; an include at 0.4 whose components are 50 and 50 passes 0.2
        /// to each. hierarchy tracks the full path of includes, while consolidationParent tracks
        /// only includes that carry a DeclareAs setting.
        /// </summary>
        public static void DetermineRecipeDeclarationInputRecursive(
            IDeclarationMainFormula mainRecipe,
            NorrorelTypedId parentTypedId,
            double percentageFactor,
            Dictionary<string, RecipeDeclarationInputDto> recipeDeclarationInputByDomainKey,
            DeclarationSet declarationSet,
            Dictionary<int, DeclarationIngredient> declarationIngredientsById,
            bool determineMaterialParticipations,
            string quidRuleName,
            HierarchicalCompositionItem hierarchy = null,
            HierarchicalCompositionItem consolidationParent = null,
            bool forCompositionData = false,
            List<NorrorelTypedId> recursedFormulas = null,
            ReplaceDeclarationInputArgument replaceDeclarationInputArgument = null)
        {
            // The list is created on the first call and shared by every nested call. Entries are
            // never removed, so it holds every formula visited in this walk in visit order, and
            // the limit of 500 counts all visits so far, not only the current depth.
            recursedFormulas ??= [];
            recursedFormulas.Add(parentTypedId);
            if (recursedFormulas.Count > 500)
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal,
                    $"Too deep recursion (500 levels) detected in {nameof(DeclarationRowsBuilder)}.{nameof(DetermineRecipeDeclarationInputRecursive)}\n" +
                    $" Path from root to leaf: {string.Join(" -> ", recursedFormulas)} ");
            }

            // The argument object is updated in place: it gets the current declaration set here
            // and each component's key below, and AddOrConsolidateRow passes it every input that
            // is added as a new entry.
            if (replaceDeclarationInputArgument != null)
            {
                replaceDeclarationInputArgument.DeclarationSetId = declarationSet.Id;
            }

            // The typed id is resolved inside the main recipe, so every sub-formula reached must
            // be available through GetSelfOrSubFormula; the root call passes the main recipe's own
            // typed id.
            IDeclarationFormula formula = mainRecipe.GetSelfOrSubFormula(parentTypedId);

            // The total that shares are divided by depends on the QUID rule. With
            // IngoingWeightOverEvaporatedWeight it is the sum of evaporated visual percentages
            // turned into fractions, so 30 and 20 percent give 0.5; otherwise it is the sum of
            // AmountOnBase. Missing values count as 0.
            double totalCompositionAmount = quidRuleName == BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name
                ? formula.Composition.Sum(x => x.VisualAmountPercentageEvaporatedMain / 100 ?? 0)
                : formula.Composition.Sum(x => x.AmountOnBase ?? 0);

            // An empty or all-zero composition would divide by zero below. Using 1 instead leaves
            // each amount unscaled, and when every amount is 0 every share is 0 as well.
            totalCompositionAmount = totalCompositionAmount == 0 ? 1 : totalCompositionAmount;

            var compositionValues = formula.Composition.AsEnumerable();
            // When material participations are requested for a non-product formula, the loop runs
            // over the material constraints instead of the composition. A constrained material
            // with no composition entry still gets an input: a fresh CompositionValue with no
            // amount, and so a share of 0.
            if (determineMaterialParticipations && !formula.IsProduct)
            {
                compositionValues = formula.MaterialConstraints
                    .Select(x => formula.Composition.GetByDomainKey(x.DomainKey) ?? new CompositionValue(x.MaterialTypedId, x.IsConcentrate));
            }

            foreach (var compValue in compositionValues)
            {
                // Uses the same quantity as the total above, so the shares of one formula add up
                // to the factor it received.
                var currentAmount = quidRuleName == BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name
                    ? compValue.VisualAmountPercentageEvaporatedMain / 100
                    : compValue.AmountOnBase;
                var currentAverage = currentAmount ?? 0;
                // currentAverage is the raw amount with null read as 0.
                // currentAmountForCalculation is the component's share of the whole main recipe
                // and becomes the factor for any nested call.
                var currentAmountForCalculation = currentAverage / totalCompositionAmount * percentageFactor;
                // The key names this component at its place in the include path;
                // recipe-declaration settings (DeclareAs, overwritten declaration, method) are
                // looked up under it for the current declaration set.
                var recipeDeclarationCompositionValueDomainKey = GetRecipeDeclarationCompositionValueDomainKey(mainRecipe, compValue, hierarchy);
                if (replaceDeclarationInputArgument != null)
                {
                    replaceDeclarationInputArgument.CurrentRecipeDeclarationCompositionValueDomainKey = recipeDeclarationCompositionValueDomainKey;
                }
                var hasRecipeDeclarationCompositionValue = mainRecipe.RecipeDeclarationSettings
                    .TryGetRecipeDeclarationCompositionValue(declarationSet.Id,
                        recipeDeclarationCompositionValueDomainKey,
                        out RecipeDeclarationCompositionValue recipeDeclarationCompositionValue);

                // Ingredients become inputs. Includes become a single declared row or are
                // descended into. Any other material type aborts the whole walk with an exception.
                if (compValue.IsIngredient)
                {
                    // When building composition data, an ingredient that has a product mapped for
                    // its site key (ingredient id and site id joined by the framework separator)
                    // is replaced by that product's composition at the same share. Material
                    // participations are not requested for that sub-walk, and
                    // replaceDeclarationInputArgument is not passed on.
                    if (forCompositionData && mainRecipe.ProductIdByIngredientSiteKey is not null
                        && mainRecipe.ProductIdByIngredientSiteKey.TryGetValue(string.Join(Norrorel.Framework.Constants.DOMAINKEYSEPARATOR, compValue.Id, formula.SiteId), out int productId))
                    {
                        DetermineRecipeDeclarationInputRecursive(
                            mainRecipe,
                            NorrorelTypedId.Create(BestmixDomainType.Product, productId),
                            currentAmountForCalculation,
                            recipeDeclarationInputByDomainKey,
                            declarationSet,
                            declarationIngredientsById,
                            false,
                            quidRuleName,
                            hierarchy,
                            consolidationParent,
                            forCompositionData,
                            recursedFormulas);
                    }
                    else
                    {
                        var canConsolidate = true;
                        // The consolidation parent is recorded on every ingredient input;
                        // AddOrConsolidateRow only merges inputs whose consolidation parents are
                        // equal.
                        RecipeDeclarationInputDto recipeDeclarationInputDto = new() {ConsolidationParent = consolidationParent};
                        // With a settings entry, the input takes its identity from the ingredient
                        // and its behaviour from the entry. Declared as ingredient records the
                        // chosen declaration ingredient; declared as product clones the
                        // overwritten declaration values and asks for a product row of its own;
                        // any other setting only clones the overwritten declaration values.
                        if (hasRecipeDeclarationCompositionValue)
                        {
                            var ingredientAmountOnSiteConsideringRecipeDeclaration = (currentAverage / totalCompositionAmount) * percentageFactor;
                            recipeDeclarationInputDto.Id = compValue.IngredientId;
                            recipeDeclarationInputDto.MaterialTypeName = compValue.MaterialTypeName;
                            recipeDeclarationInputDto.Parent = hierarchy;
                            // Per-site amounts let a merged input still tell how much came from
                            // each site; after the update the entry is stored back under the
                            // formula's site id.
                            var infoPerSite = recipeDeclarationInputDto.IngredientInfoBySiteId.GetOrAddValueForKey(formula.SiteId, () => new RecipeDeclarationInputDto.InfoPerSite());
                            infoPerSite.IngredientAmountOnSite += currentAmountForCalculation;
                            recipeDeclarationInputDto.IngredientInfoBySiteId[formula.SiteId] = infoPerSite;

                            // No declaration is set in this branch, so
                            // HydrateDeclarationCollection later loads one from the ingredient
                            // master for the chosen method.
                            if (recipeDeclarationCompositionValue.DeclareAsName == RecipeDeclarationDeclareAs.Ingredient.Name)
                            {
                                recipeDeclarationInputDto.IsDeclaredIngredient = true;
                                recipeDeclarationInputDto.DeclareAsName = RecipeDeclarationDeclareAs.Ingredient.Name;
                                recipeDeclarationInputDto.DeclarationIngredientId = recipeDeclarationCompositionValue.DeclarationIngredientId;
                            }
                            else if (recipeDeclarationCompositionValue.DeclareAsName == RecipeDeclarationDeclareAs.Product.Name)
                            {
                                recipeDeclarationInputDto.IsIngredientDeclaredAsProduct = true;
                                // Only the CalculationOfPercentageName value "Recalculate" turns
                                // on rescaling of this product row's children in
                                // RecalculateRowsRecursive.
                                recipeDeclarationInputDto.Recalculate = recipeDeclarationCompositionValue.CalculationOfPercentageName == "Recalculate";
                                // When the cloned declaration is not empty, AddOrConsolidateRow
                                // does not merge this input, and HydrateDeclarationCollection
                                // leaves it as it is instead of loading the ingredient's own
                                // declaration.
                                recipeDeclarationInputDto.Declaration = NorrorelCloner.Clone(recipeDeclarationCompositionValue.OverwrittenDeclarationValues);
                                canConsolidate = false;
                                recipeDeclarationInputDto.DeclareAsName = RecipeDeclarationDeclareAs.Product.Name;
                                recipeDeclarationInputDto.DeclarationIngredientId = recipeDeclarationCompositionValue.DeclarationIngredientId;
                            }
                            else
                            {
                                recipeDeclarationInputDto.Declaration = NorrorelCloner.Clone(recipeDeclarationCompositionValue.OverwrittenDeclarationValues);
                            }

                            // The percentage is set rather than added because the input was
                            // created for this occurrence alone.
                            recipeDeclarationInputDto.Percentage = ingredientAmountOnSiteConsideringRecipeDeclaration;
                            // HydrateDeclarationCollection filters the ingredient's declaration
                            // values by this method id, and AddOrConsolidateRow only merges inputs
                            // with equal method ids.
                            recipeDeclarationInputDto.DeclarationMethodId = recipeDeclarationCompositionValue.DeclarationMethodId;
                        }
                        else
                        {
                            // Without a settings entry the input is a plain ingredient row marked
                            // SimpleRow. No DeclareAs, method or declaration is assigned here; its
                            // declaration is loaded from the ingredient master afterwards.
                            recipeDeclarationInputDto.Parent = hierarchy;
                            var ingredientAmountOnSiteConsideringRecipeDeclaration = currentAmountForCalculation;
                            var infoPerSite = recipeDeclarationInputDto.IngredientInfoBySiteId.GetOrAddValueForKey(formula.SiteId, () => new RecipeDeclarationInputDto.InfoPerSite());
                            infoPerSite.IngredientAmountOnSite += ingredientAmountOnSiteConsideringRecipeDeclaration;
                            recipeDeclarationInputDto.IngredientInfoBySiteId[formula.SiteId] = infoPerSite;
                            recipeDeclarationInputDto.Id = compValue.IngredientId;
                            recipeDeclarationInputDto.MaterialTypeName = compValue.MaterialTypeName;
                            recipeDeclarationInputDto.Percentage += ingredientAmountOnSiteConsideringRecipeDeclaration;
                            recipeDeclarationInputDto.SimpleRow = true;
                        }

                        // Adds the input as a new entry or folds it into a matching earlier one;
                        // replaceDeclarationInputArgument hears only about inputs added as new
                        // entries.
                        AddOrConsolidateRow(
                            recipeDeclarationInputByDomainKey,
                            recipeDeclarationInputDto,
                            canConsolidate,
                            consolidationParent,
                            replaceDeclarationInputArgument);
                    }
                }
                else if (compValue.IsInclude)
                {
                    // Returns null when the include has no settings entry; then no input exists
                    // for the include itself and only its contents are walked below.
                    var recipeDeclarationInputDto = CreateFormulaDeclarationInput(
                        mainRecipe,
                        recipeDeclarationInputByDomainKey,
                        hierarchy,
                        compValue,
                        recipeDeclarationCompositionValue,
                        declarationIngredientsById,
                        declarationSet,
                        hasRecipeDeclarationCompositionValue,
                        consolidationParent,
                        formula,
                        currentAmountForCalculation,
                        replaceDeclarationInputArgument);

                    // An include declared as an ingredient is represented by its single row, so
                    // its composition is not walked. Every other include, declared or not, is
                    // descended into with its share of the main recipe as the factor.
                    if (recipeDeclarationInputDto?.DeclareAsName == RecipeDeclarationDeclareAs.Ingredient.Name)
                    {
                        recipeDeclarationInputDto.IsFormulaDeclaredAsIngredientRow = true;
                    }
                    else
                    {
                        // The full hierarchy always gains the include, but the consolidation
                        // parent only gains it when the include has a DeclareAs setting.
                        // Ingredients inside an undeclared sub-formula can therefore merge with
                        // the same ingredient elsewhere.
                        DetermineRecipeDeclarationInputRecursive(
                            mainRecipe,
                            compValue.MaterialTypedId,
                            currentAmountForCalculation,
                            recipeDeclarationInputByDomainKey,
                            declarationSet,
                            declarationIngredientsById,
                            determineMaterialParticipations,
                            quidRuleName,
                            ExtendHierarchy(mainRecipe, formula, compValue, recipeDeclarationInputDto, hierarchy),
                            DetermineConsolidationParent(mainRecipe, formula, recipeDeclarationInputDto, compValue, consolidationParent),
                            forCompositionData,
                            recursedFormulas,
                            replaceDeclarationInputArgument);
                    }
                }
                else
                {
                    // A component that is neither an ingredient nor an include aborts the whole
                    // walk.
                    throw new NotImplementedException($"MaterialType {compValue.MaterialTypeName} is not yet supported.");
                }
            }
        }

        /// <summary>
        /// Merges an input into an earlier input for the same MaterialTypedId or adds it as a new
        /// entry. A merge needs the same declared-ingredient flag, id, DeclareAs and declaration
        /// method, no declaration on either side, and equal consolidation parents, with two null
        /// parents counting as equal. Example: sugar at 0.1 at the top level and at 0.2 inside an
        /// undeclared include both have a null consolidation parent, so a single input remains with
        /// 0.3 and with both hierarchy paths in Parents.
        /// </summary>
        private static void AddOrConsolidateRow(Dictionary<string, RecipeDeclarationInputDto> recipeDeclarationInputByDomainKey,
            RecipeDeclarationInputDto recipeDeclarationInputDto, bool canConsolidate, HierarchicalCompositionItem consolidationParent, ReplaceDeclarationInputArgument replaceDeclarationInputArgument = null)
        {
            // Candidates are found by scanning every collected input for the same MaterialTypedId;
            // the dictionary key is not used for this match.
            var conflictingRows = recipeDeclarationInputByDomainKey.Values.Where(x => x.MaterialTypedId == recipeDeclarationInputDto.MaterialTypedId).ToList();
            if (conflictingRows.IsNullOrEmpty())
            {
                // With no candidate the input is stored under its DomainKey; Add throws if that
                // key is already present.
                recipeDeclarationInputByDomainKey.Add(recipeDeclarationInputDto.DomainKey, recipeDeclarationInputDto);
                replaceDeclarationInputArgument?.ExtendDictionaryWhenNecessary(recipeDeclarationInputDto);
            }
            else
            {
                // Only the first candidate is examined: the loop either returns after a merge or
                // adds the input and breaks, so later candidates never change the result.
                foreach (var conflictingRow in conflictingRows)
                {
                    canConsolidate = conflictingRow.IsDeclaredIngredient == recipeDeclarationInputDto.IsDeclaredIngredient
                                     && conflictingRow.Id == recipeDeclarationInputDto.Id
                                     && conflictingRow.DeclareAsName == recipeDeclarationInputDto.DeclareAsName
                                     && conflictingRow.Declaration.IsNullOrEmpty() && recipeDeclarationInputDto.Declaration.IsNullOrEmpty()
                                     && conflictingRow.DeclarationMethodId == recipeDeclarationInputDto.DeclarationMethodId;

                    if (canConsolidate)
                    {
                        if (consolidationParent?.Equals(conflictingRow.ConsolidationParent) == true
                            || (consolidationParent == null && conflictingRow.ConsolidationParent == null))
                        {
                            // Percentages add up. Per-site amounts add up for sites both inputs
                            // share, and a site only the new input has is copied over.
                            conflictingRow.Percentage += recipeDeclarationInputDto.Percentage;
                            //Merge IngredientInfoBySiteId
                            foreach (var item in recipeDeclarationInputDto.IngredientInfoBySiteId)
                            {
                                if (conflictingRow.IngredientInfoBySiteId.ContainsKey(item.Key))
                                {
                                    var infoPerSite = conflictingRow.IngredientInfoBySiteId[item.Key];
                                    infoPerSite.IngredientAmountOnSite += item.Value.IngredientAmountOnSite;
                                }
                                else
                                {
                                    conflictingRow.IngredientInfoBySiteId[item.Key] = item.Value;
                                }
                            }

                            // The first merge seeds Parents with the surviving input's own Parent,
                            // and each merge appends the merged input's Parent, so
                            // SetMaterialsParticipation can credit every origin separately.
                            conflictingRow.Parents ??= [conflictingRow.Parent];
                            conflictingRow.Parents.Add(recipeDeclarationInputDto.Parent);
                            // After a successful merge, the remaining matches are not checked, so
                            // the input is never added as a separate entry as well.
                            return;
                        }
                    }

                    // Reached when the first candidate differs or sits under another consolidation
                    // parent; the input then stays a separate entry under its own DomainKey.
                    recipeDeclarationInputByDomainKey.Add(recipeDeclarationInputDto.DomainKey, recipeDeclarationInputDto);
                    replaceDeclarationInputArgument?.ExtendDictionaryWhenNecessary(recipeDeclarationInputDto);
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the declaration of each plain ingredient input that has none yet, using the
        /// ingredient master's values. Inputs that carry overwritten declaration values and inputs
        /// of other material types are left as they are. Each input receives a clone of the
        /// filtered list, not the ingredient's own list.
        /// </summary>
        public static void HydrateDeclarationCollection(Dictionary<string, RecipeDeclarationInputDto> recipeDeclarationsByDomainKey, int declarationSetId, Dictionary<int, Ingredient> ingredientsById)
        {
            var recipeDeclarations = recipeDeclarationsByDomainKey.Values.Where(x => x.MaterialTypeName == BestmixDomainType.Ingredient.Name && x.Declaration.IsNullOrEmpty());
            foreach (var recipeDeclaration in recipeDeclarations)
            {
                // Only values for this declaration set and for the input's declaration method are
                // kept; if none match, the input gets an empty list.
                recipeDeclaration.Declaration = NorrorelCloner.Clone(ingredientsById.GetValueForKey(recipeDeclaration.Id).Declaration.Where(x =>
                        x.DeclarationSetId == declarationSetId && x.DeclarationMethodId == recipeDeclaration.DeclarationMethodId)
                    .ToList());
            }
        }

        /// <summary>
        /// Builds the input for an included formula, but only when the recipe declaration settings
        /// have an entry for it; otherwise it returns null and stores nothing. The entry's
        /// DeclareAs and percentage calculation setting are copied. When DeclareAs is set, the
        /// chosen declaration ingredient's values for the set are added to the input's Declaration.
        /// The input is then added or merged through AddOrConsolidateRow.
        /// </summary>
        private static RecipeDeclarationInputDto CreateFormulaDeclarationInput(IDeclarationMainFormula mainRecipe, Dictionary<string, RecipeDeclarationInputDto> recipeDeclarationInputByDomainKey, HierarchicalCompositionItem hierarchy,
            CompositionValue compValue, RecipeDeclarationCompositionValue recipeDeclarationCompositionValue,
            Dictionary<int, DeclarationIngredient> declarationIngredientsById,
            DeclarationSet declarationSet, bool hasRecipeDeclarationCompositionValue, HierarchicalCompositionItem consolidationParent, IDeclarationFormula formula,
            double? currentAmount, ReplaceDeclarationInputArgument replaceDeclarationInputArgument = null)
        {
            RecipeDeclarationInputDto recipeDeclarationInputDto = null;
            if (hasRecipeDeclarationCompositionValue)
            {
                var canConsolidate = true;
                recipeDeclarationInputDto = new RecipeDeclarationInputDto();
                NorrorelTypedId materialTypedId = compValue.MaterialTypedId;
                // The typed id depends on context. In a product, a sub-product is named by its
                // database id, or by the composition id when that is 0. A product inside a recipe
                // goes through GetProductTypedId. Sub-recipes and production orders use the
                // sub-formula's database id. Anything else is typed as a production order or a
                // recipe after the main recipe's type.
                if (mainRecipe.IsProduct && compValue.IsProduct)
                {
                    var subProduct = mainRecipe.GetSelfOrSubFormula(compValue.MaterialTypedId);
                    var productId = subProduct.DatabaseId == 0 ? compValue.Id : subProduct.DatabaseId;
                    materialTypedId =
                        NorrorelTypedId.Create(BestmixDomainType.Product.Name, productId);
                }
                else if (compValue.IsProduct)
                {
                    materialTypedId = GetProductTypedId(mainRecipe, formula, compValue);
                    recipeDeclarationInputDto.Id = materialTypedId.Id;
                }
                else if (compValue.IsRecipe || compValue.IsProductionOrder)
                {
                    var subRecipe = mainRecipe.GetSelfOrSubFormula(compValue.MaterialTypedId);
                    materialTypedId = NorrorelTypedId.Create(compValue.IsProductionOrder ? BestmixDomainType.ProductionOrder.Name : BestmixDomainType.Recipe.Name, subRecipe.DatabaseId);
                    recipeDeclarationInputDto.Id = subRecipe.DatabaseId;
                }
                else
                {
                    materialTypedId = NorrorelTypedId.Create(mainRecipe is ProductionOrderCanOptimize ? BestmixDomainType.ProductionOrder.Name : BestmixDomainType.Recipe.Name, compValue.Id);
                    recipeDeclarationInputDto.Id = compValue.Id;
                }

                // Id and type name are finally taken from the resolved typed id, so they follow
                // whichever branch was chosen above.
                recipeDeclarationInputDto.Id = materialTypedId.Id;
                recipeDeclarationInputDto.MaterialTypeName = materialTypedId.DomainTypeName;
                recipeDeclarationInputDto.Percentage = currentAmount;
                recipeDeclarationInputDto.Parent = hierarchy;
                recipeDeclarationInputDto.ConsolidationParent = consolidationParent;
                recipeDeclarationInputDto.CalculationOfPercentageName = recipeDeclarationCompositionValue.CalculationOfPercentageName;
                recipeDeclarationInputDto.DeclareAsName = recipeDeclarationCompositionValue.DeclareAsName;
                // Without a DeclareAs value the input is still stored, but it adds no declaration
                // values and does not change how the include's contents are consolidated.
                if (recipeDeclarationInputDto.DeclareAsName.IsNotNullOrEmpty())
                {
                    recipeDeclarationInputDto.Recalculate = recipeDeclarationInputDto.CalculationOfPercentageName == "Recalculate";
                    // Declaration values are only added when a declaration ingredient dictionary
                    // was supplied, and then the entry's DeclarationIngredientId must have a
                    // value.
                    if (declarationIngredientsById.IsNotNullOrEmpty())
                    {
                        IngredientDeclarationHelper.AddDeclarationValues(
                            declarationIngredientsById.GetValueForKey(recipeDeclarationCompositionValue.DeclarationIngredientId.Value),
                            declarationSet, recipeDeclarationInputDto.Declaration);
                    }

                    canConsolidate = recipeDeclarationInputDto.DeclareAsName != RecipeDeclarationDeclareAs.Product.Name;
                    if (recipeDeclarationInputDto.DeclareAsName == RecipeDeclarationDeclareAs.Product.Name)
                    {
                        canConsolidate = false;
                        // Only declared-as-product includes record the declaration ingredient id
                        // here; ExtendHierarchy and DetermineConsolidationParent copy it onto the
                        // node built for this include.
                        recipeDeclarationInputDto.DeclarationIngredientId = recipeDeclarationCompositionValue.DeclarationIngredientId;
                    }
                }

                AddOrConsolidateRow(recipeDeclarationInputByDomainKey, recipeDeclarationInputDto, canConsolidate, consolidationParent, replaceDeclarationInputArgument);
            }

            return recipeDeclarationInputDto;
        }

        /// <summary>
        /// Builds the key under which a component's recipe-declaration settings are stored, by
        /// creating a throwaway RecipeDeclarationCompositionValue and reading its DomainKey. For
        /// included formulas the id is the sub-formula's database id, not the composition id.
        /// Inside a product, a sub-product whose database id is 0 keeps the composition id, and the
        /// type name comes from the composition's typed id. Ingredients keep their composition id.
        /// </summary>
        public static string GetRecipeDeclarationCompositionValueDomainKey(IDeclarationMainFormula mainRecipe, CompositionValue compValue,
            HierarchicalCompositionItem hierarchy)
        {
            var materialId = compValue.Id;
            if (mainRecipe.IsProduct && compValue.IsProduct)
            {
                materialId = compValue.Id;

                if (compValue.IsProduct || compValue.IsRecipe || compValue.IsProductionOrder)
                {
                    var subProduct = mainRecipe.GetSelfOrSubFormula(compValue.MaterialTypedId);
                    materialId = subProduct.DatabaseId == 0 ? compValue.Id : subProduct.DatabaseId;
                }

                return new RecipeDeclarationCompositionValue() {Id = materialId, MaterialTypeName = compValue.MaterialTypedId.DomainTypeName, Parent = hierarchy}.DomainKey;
            }

            materialId = compValue.Id;
            if (compValue.IsProduct || compValue.IsRecipe || compValue.IsProductionOrder)
            {
                materialId = mainRecipe.GetSelfOrSubFormula(compValue.MaterialTypedId).DatabaseId;
            }

            return new RecipeDeclarationCompositionValue() {Id = materialId, MaterialTypeName = compValue.MaterialTypeName, Parent = hierarchy}.DomainKey;
        }

        /// <summary>
        /// Rows below an include are consolidated per consolidation parent. An include with no
        /// input, or whose input has no DeclareAs, passes the current consolidation parent through
        /// unchanged, so its contents can merge with the same ingredient outside it. An include
        /// with a DeclareAs starts a new level, built the same way as its node in the full
        /// hierarchy.
        /// </summary>
        private static HierarchicalCompositionItem DetermineConsolidationParent(IDeclarationMainFormula mainRecipe, IDeclarationFormula formula,
            RecipeDeclarationInputDto recipeDeclarationInputDto,
            CompositionValue compValue, HierarchicalCompositionItem consolidationParent)
        {
            if (recipeDeclarationInputDto is null || !recipeDeclarationInputDto.DeclareAsName.IsNotNullOrEmpty())
            {
                return consolidationParent;
            }

            return ExtendHierarchy(mainRecipe, formula, compValue, recipeDeclarationInputDto, consolidationParent);
        }

        /// <summary>
        /// Creates the hierarchy node for one include under parentHierarchyItem, choosing the typed
        /// id as the other helpers do. Sub-products in a product use the database id, or the
        /// composition id when that is 0; products in a recipe go through GetProductTypedId;
        /// sub-recipes and production orders use the sub-formula's database id; anything else uses
        /// its own typed id. The include input's declaration ingredient id, if any, goes onto the
        /// node.
        /// </summary>
        public static HierarchicalCompositionItem ExtendHierarchy(IDeclarationMainFormula mainRecipe, IDeclarationFormula formula,
            CompositionValue currentCompositionValue, RecipeDeclarationInputDto recipeDeclarationInputDto, HierarchicalCompositionItem parentHierarchyItem = null)
        {
            HierarchicalCompositionItem hierarchicalCompositionItem;
            if (mainRecipe.IsProduct && currentCompositionValue.IsProduct)
            {
                var subProduct = mainRecipe.GetSelfOrSubFormula(currentCompositionValue.MaterialTypedId);
                var productId = subProduct.DatabaseId == 0 ? currentCompositionValue.Id : subProduct.DatabaseId;
                hierarchicalCompositionItem = new HierarchicalCompositionItem(
                    NorrorelTypedId.Create(currentCompositionValue.MaterialTypeName, productId)
                    , recipeDeclarationInputDto?.DeclarationIngredientId);
            }
            else if (currentCompositionValue.IsProduct)
            {
                hierarchicalCompositionItem = new HierarchicalCompositionItem(
                    GetProductTypedId(mainRecipe, formula, currentCompositionValue),
                    recipeDeclarationInputDto?.DeclarationIngredientId);
            }
            else if (currentCompositionValue.IsRecipe || currentCompositionValue.IsProductionOrder)
            {
                var subRecipe = mainRecipe.GetSelfOrSubFormula(currentCompositionValue.MaterialTypedId);
                hierarchicalCompositionItem = new HierarchicalCompositionItem(
                    NorrorelTypedId.Create(currentCompositionValue.MaterialTypeName, subRecipe.DatabaseId),
                    recipeDeclarationInputDto?.DeclarationIngredientId);
            }
            else
            {
                hierarchicalCompositionItem = new HierarchicalCompositionItem(
                    currentCompositionValue.MaterialTypedId,
                    recipeDeclarationInputDto?.DeclarationIngredientId);
            }

            // With a null parentHierarchyItem the node's Parent is not assigned here.
            if (parentHierarchyItem != null)
            {
                hierarchicalCompositionItem.Parent = parentHierarchyItem;
            }

            return hierarchicalCompositionItem;
        }

        /// <summary>
        /// A product component marked active in this formula's material constraints is named by its
        /// product master; any other product by the sub-formula's database id with the
        /// composition's type name. The component must have a material constraint in this formula,
        /// because IsActiveProduct is read from it.
        /// </summary>
        public static NorrorelTypedId GetProductTypedId(IDeclarationMainFormula mainRecipe, IDeclarationFormula formula, CompositionValue compositionValue)
        {
            var isActiveProduct = formula.MaterialConstraints.GetByDomainKey(compositionValue.DomainKey).IsActiveProduct;
            if (isActiveProduct)
            {
                var subProduct = mainRecipe.GetSelfOrSubFormula(compositionValue.MaterialTypedId);
                return NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, subProduct.ProductMasterId);
            }

            var subFormula = mainRecipe.GetSelfOrSubFormula(compositionValue.MaterialTypedId);
            return NorrorelTypedId.Create(compositionValue.MaterialTypeName, subFormula.DatabaseId);
        }

        /// <summary>
        /// Converts the collected inputs into label rows and merges them into existingRows in
        /// place. Rows are matched by DomainKey: a matched row gets the new values added and keeps
        /// its user settings, which are also copied onto the fresh row; unmatched rows are
        /// appended. availableRowsDict records every row produced in this pass and drives category
        /// sums, value updates and the final pruning. An unknown QUID rule name throws.
        /// </summary>
        public static void CreateDeclarationRowsForRecipeDeclaration(IDeclarationMainFormula mainRecipe, List<LabelingListOfIngredientDetailRow> existingRows,
            DeclarationSet declarationSet, int? alternativeSetId, bool isUpdate,
            string declareAs, bool splitCategory, string quidRuleName, Dictionary<int, DeclarationIngredient> declIngredients,
            Dictionary<int, DeclarationCategory> declCategories, Dictionary<string, RecipeDeclarationInputDto> recipeDeclarationInputByDomainKey,
            Dictionary<int, Ingredient> ingredientsById, bool determineMaterialParticipations)
        {
            // Declaring ingredients and categories together always places ingredients under their
            // category nodes.
            if (declareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name)
            {
                splitCategory = true;
            }

            // Processing-aid flags and allergen presence on declaration-ingredient rows are
            // rebuilt in this pass by appending and OR-ing, so values left from an earlier run are
            // cleared first.
            existingRows.Where(x => x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name).ForEach(x => x.ProcessingAidValues.Clear());
            existingRows.Where(x => x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name).ForEach(x => x.HasAllergens = false);
            // UpdateMaterialsParticipation adds into these maps, so every existing row starts this
            // pass with empty ones.
            if (determineMaterialParticipations)
            {
                foreach (var acc in existingRows)
                {
                    acc.MaterialsParticipationNonRehydrated = new ();
                    acc.MaterialsParticipationRehydrated = new ();
                    acc.MaterialsParticipationHydrateCorrection = new ();
                }
            }

            var availableRowsDict = new Dictionary<string, LabelingListOfIngredientDetailRow>();
            // Running sum of rehydrated value minus non-hydrated value over every row computed in
            // this pass. CalculateValues adds to it by reference, and the rehydrated QUID rule
            // later takes it out of the water rows.
            var amountRehydrated = new double?(0);
            if (recipeDeclarationInputByDomainKey.Any())
            {
                // Built once and kept in step with existingRows as rows are appended, so later
                // inputs merge with rows created earlier in the same pass.
                var existingRowsDict = existingRows.ToDictionary(x => x.DomainKey);
                foreach (var recipeDeclarationInput in recipeDeclarationInputByDomainKey.Values)
                {
                    // An ingredient declared as a product gets a product row named by the
                    // ingredient, shown as the chosen declaration ingredient and valued with a
                    // factor of 1. Its declaration ingredients can follow below as child rows.
                    if (recipeDeclarationInput.IsIngredientDeclaredAsProduct)
                    {
                        var row = new LabelingListOfIngredientDetailRow
                        {
                            MaterialId = recipeDeclarationInput.Id,
                            MaterialTypeName = recipeDeclarationInput.MaterialTypeName,
                            VisualMaterialId = recipeDeclarationInput.DeclarationIngredientId,
                            Parent = recipeDeclarationInput.ConsolidationParent,
                            DeclaredAsProductRow = true,
                            Recalculate = recipeDeclarationInput.Recalculate,
                        };

                        // Inputs declared as products must carry a DeclarationIngredientId; .Value
                        // is read without a check.
                        var declIngredient = declIngredients.GetValueForKey(recipeDeclarationInput.DeclarationIngredientId.Value);
                        row.HasAllergens = declIngredient.Allergens.EntityIds.Any();

                        var rehydrationFactorNA = CalculateValues(quidRuleName, ingredientsById, row, recipeDeclarationInput, 1, mainRecipe.IgnoreIngredientRehydrationFactor, ref amountRehydrated);
                        if (determineMaterialParticipations)
                        {
                            SetMaterialsParticipation(recipeDeclarationInput, row, 1, rehydrationFactorNA);
                        }

                        //This can happen when we have a formula declared as a product row and that product contains the same ingredient 2 times (e.g. chocolate & sugar)
                        availableRowsDict.TryAdd(row.DomainKey, row);

                        var existingRow = existingRowsDict.GetValueForKey(row.DomainKey);
                        // Alternative-set text and highlighting are computed only for a new row or
                        // when isUpdate is set; otherwise the existing row keeps its own. With an
                        // overlay, highlighting needs both a non-empty overlay description and the
                        // overlay's flag; with no overlay, the declaration ingredient's flag is
                        // used.
                        if (isUpdate || existingRow == null)
                        {
                            var declarationIngredientAlternativeSetOverlay = alternativeSetId.HasValue
                                ? declIngredient.AlternativeSetOverlays.GetByDomainKey(new AlternativeSetOverlaysValue() { Id = alternativeSetId.Value }.DomainKey)
                                : null;
                            row.AlternativeSetDescription = declarationIngredientAlternativeSetOverlay?.Description?.Text;
                            row.FullAllergenHighlight = declarationIngredientAlternativeSetOverlay == null
                                ? declIngredient.FullAllergenHighlight
                                : declarationIngredientAlternativeSetOverlay.Description.IsNotNullOrEmpty() && declarationIngredientAlternativeSetOverlay.FullAllergenHighlight;
                        }

                        // On a match, Value and NonHydratedValue add up on the existing row and
                        // are copied to the entry in availableRowsDict, which may be an earlier
                        // row for the same key. The fresh row takes the existing row's print,
                        // remove and target settings.
                        if (existingRow != null)
                        {
                            existingRow.Value = (existingRow.Value ?? 0) + row.Value;
                            availableRowsDict[row.DomainKey].Value = existingRow.Value;
                            existingRow.NonHydratedValue = (existingRow.NonHydratedValue ?? 0) + row.NonHydratedValue;
                            availableRowsDict[row.DomainKey].NonHydratedValue = existingRow.NonHydratedValue;
                            if (determineMaterialParticipations)
                            {
                                UpdateMaterialsParticipation(existingRow, row);
                            }

                            if (isUpdate)
                            {
                                existingRow.AlternativeSetDescription = row.AlternativeSetDescription;
                                existingRow.FullAllergenHighlight = row.FullAllergenHighlight;
                            }

                            existingRow.DeclaredAsProductRow = true;
                            existingRow.Recalculate = row.Recalculate;
                            row.PrintValue = existingRow.PrintValue;
                            row.Remove = existingRow.Remove;
                            row.TargetValue = existingRow.TargetValue;
                        }
                        else
                        {
                            // Appended to both the list and its index so a later input with the
                            // same key merges into this row.
                            existingRows.Add(row);
                            existingRowsDict.Add(row.DomainKey, row);
                        }
                    }

                    // Runs for every input flagged ShouldProcessIngredientDeclaration, including
                    // ingredients declared as products. The one exception is declareAs
                    // DeclarationIngredients, where a declared-as-product input adds only its
                    // product row.
                    if (recipeDeclarationInput.ShouldProcessIngredientDeclaration)
                    {
                        if (declareAs != LayoutComponentDeclareAs.DeclarationIngredients.Name || !recipeDeclarationInput.IsIngredientDeclaredAsProduct)
                        {
                            // Each declaration value for the current set becomes one
                            // declaration-ingredient row; a null declaration yields none.
                            foreach (var ingredientDeclaration in (recipeDeclarationInput.Declaration
                                         ?? new List<IngredientDeclarationValue>())
                                         .Where(x => x.DeclarationSetId == declarationSet.Id))
                            {
                                // Declaration percentages are of the input, so an input at 40 with
                                // a declaration value of 25 percent gives a factor of 0.25 and a
                                // row value of 10 once CalculateValues applies it.
                                var percentageFactor = (ingredientDeclaration.Percentage ?? 0) / 100;
                                var row = new LabelingListOfIngredientDetailRow
                                {
                                    MaterialId = ingredientDeclaration.DeclarationIngredientId,
                                    MaterialTypeName = BestmixDomainType.DeclarationIngredient.Name,
                                    Parent = recipeDeclarationInput.ConsolidationParent,
                                };
                                // Inputs with a zero percentage still produce rows but add no
                                // processing-aid flag and no allergen presence.
                                if (recipeDeclarationInput.Percentage != 0)
                                {
                                    row.ProcessingAidValues.Add(ingredientDeclaration.ProcessingAid);
                                    row.HasAllergens = ingredientDeclaration.Allergens.EntityIds.Any() || ingredientDeclaration.InheritedAllergens.EntityIds.Any();
                                }

                                var rehydrationFactorNA = CalculateValues(quidRuleName, ingredientsById, row, recipeDeclarationInput, percentageFactor, mainRecipe.IgnoreIngredientRehydrationFactor,
                                    ref amountRehydrated);
                                if (determineMaterialParticipations)
                                {
                                    SetMaterialsParticipation(recipeDeclarationInput, row, percentageFactor, rehydrationFactorNA);
                                }

                                // Ingredient rows go under a category node when declaring by
                                // categories, declaring both, or splitting categories in any mode
                                // other than plain ingredients. That node's parent is the product
                                // row of an ingredient declared as a product, otherwise the
                                // input's consolidation parent. Without a default category, such a
                                // product's rows sit directly under its product row.
                                if (declareAs == LayoutComponentDeclareAs.DeclarationCategories.Name || declareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name ||
                                    (declareAs != LayoutComponentDeclareAs.DeclarationIngredients.Name && splitCategory))
                                {
                                    if (ingredientDeclaration.DefaultCategoryId != null)
                                    {
                                        var declarationIngredientConsolidationParent = recipeDeclarationInput.IsIngredientDeclaredAsProduct
                                            ? new HierarchicalCompositionItem(recipeDeclarationInput.MaterialTypedId, recipeDeclarationInput.ConsolidationParent, recipeDeclarationInput.DeclarationIngredientId)
                                            : null;
                                        var declarationCategoryTypedId = NorrorelTypedId.Create(BestmixDomainType.DeclarationCategory.Name, ingredientDeclaration.DefaultCategoryId);
                                        var parent = new HierarchicalCompositionItem(declarationCategoryTypedId, declarationIngredientConsolidationParent ?? recipeDeclarationInput.ConsolidationParent, null);

                                        row.Parent = parent;
                                    }
                                    else if (recipeDeclarationInput.IsIngredientDeclaredAsProduct)
                                    {
                                        row.Parent = new HierarchicalCompositionItem(recipeDeclarationInput.MaterialTypedId, recipeDeclarationInput.ConsolidationParent,
                                            recipeDeclarationInput.DeclarationIngredientId);
                                    }

                                    // Copied even when null, so a row without a default category
                                    // is treated as uncategorized downstream.
                                    row.DeclarationCategoryId = ingredientDeclaration.DefaultCategoryId;
                                }

                                // When splitting by categories in category mode, declaration
                                // ingredients without a category are left out entirely, not even
                                // recorded as produced.
                                if (declareAs == LayoutComponentDeclareAs.DeclarationCategories.Name && splitCategory && row.DeclarationCategoryId == null)
                                {
                                    continue;
                                }

                                availableRowsDict.TryAdd(row.DomainKey, row);

                                // An unknown declaration ingredient id falls back to an empty
                                // DeclarationIngredient instead of failing.
                                var declarationIngredient = declIngredients.GetValueForKey(ingredientDeclaration.DeclarationIngredientId) ?? new DeclarationIngredient();
                                row.AllergenDisplayValue = declarationIngredient.AllergensDisplayValue;
                                var existingRow = existingRowsDict.GetValueForKey(row.DomainKey);
                                // When no row has this key yet, a single existing uncategorized
                                // row for the same material and lineage is looked up, so its user
                                // settings can move onto the newly categorized row.
                                var uncategorizedRow = existingRow ?? FindUncategorizedPredecessorForSameLineage(existingRows, row);

                                if (isUpdate || existingRow == null)
                                {
                                    var declarationIngredientAlternativeSetOverlay = alternativeSetId.HasValue
                                        ? declarationIngredient.AlternativeSetOverlays.GetByDomainKey(
                                            new AlternativeSetOverlaysValue() {Id = alternativeSetId.Value}.DomainKey)
                                        : null;
                                    row.AlternativeSetDescription = declarationIngredientAlternativeSetOverlay?.Description?.Text;
                                    row.FullAllergenHighlight = declarationIngredientAlternativeSetOverlay == null
                                        ? declarationIngredient.FullAllergenHighlight
                                        : declarationIngredientAlternativeSetOverlay.Description.IsNotNullOrEmpty() &&
                                          declarationIngredientAlternativeSetOverlay.FullAllergenHighlight;
                                }

                                // Besides adding values, a merge keeps processing-aid flags from
                                // both rows, ORs allergen presence, and unites allergen, origin
                                // and addenda ids and parameter values with those of this
                                // declaration value.
                                if (existingRow != null)
                                {
                                    existingRow.Value = (existingRow.Value ?? 0) + row.Value;
                                    availableRowsDict[row.DomainKey].Value = existingRow.Value;
                                    existingRow.NonHydratedValue = (existingRow.NonHydratedValue ?? 0) + row.NonHydratedValue;
                                    availableRowsDict[row.DomainKey].NonHydratedValue = existingRow.NonHydratedValue;
                                    if (determineMaterialParticipations)
                                    {
                                        UpdateMaterialsParticipation(existingRow, row);
                                    }

                                    existingRow.DeclarationCategoryId = row.DeclarationCategoryId;
                                    if (isUpdate)
                                    {
                                        existingRow.AlternativeSetDescription = row.AlternativeSetDescription;
                                        existingRow.FullAllergenHighlight = row.FullAllergenHighlight;
                                    }

                                    row.PrintValue = existingRow.PrintValue;
                                    row.Remove = existingRow.Remove;
                                    existingRow.ProcessingAidValues.AddRange(row.ProcessingAidValues);
                                    existingRow.HasAllergens = existingRow.HasAllergens || row.HasAllergens;
                                    // Set unions drop duplicate ids, so an allergen reached
                                    // through several inputs is listed once.
                                    existingRow.AllergenIds = ingredientDeclaration.Allergens.EntityIds.ToHashSet().Union(existingRow.AllergenIds).ToHashSet();
                                    existingRow.OriginIds = ingredientDeclaration.Origins.EntityIds.ToHashSet().Union(existingRow.OriginIds).ToHashSet();
                                    existingRow.AddendaIds = ingredientDeclaration.Addenda.EntityIds.ToHashSet().Union(existingRow.AddendaIds).ToHashSet();
                                    existingRow.ParameterDeclarationValues = MergeParameterDeclarationValues(existingRow.ParameterDeclarationValues, ingredientDeclaration.ParameterDeclarationValues);
                                }
                                else
                                {
                                    // A new categorized row inherits print, remove, split, target,
                                    // bounds and priorities from its uncategorized predecessor, if
                                    // exactly one was found.
                                    if (uncategorizedRow != null)
                                    {
                                        CopySettings(uncategorizedRow, row);
                                    }

                                    existingRow = row;
                                    existingRows.Add(existingRow);
                                    existingRowsDict.Add(existingRow.DomainKey, existingRow);
                                }
                            }
                        }
                    }
                    else if (recipeDeclarationInput.IsDeclaredIngredient)
                    {
                        // Reached only when ShouldProcessIngredientDeclaration is false: an
                        // ingredient declared as an ingredient produces one row named by the
                        // ingredient, shown as the chosen declaration ingredient and valued with a
                        // factor of 1.
                        var row = new LabelingListOfIngredientDetailRow
                        {
                            MaterialId = recipeDeclarationInput.Id,
                            MaterialTypeName = recipeDeclarationInput.MaterialTypeName,
                            VisualMaterialId = recipeDeclarationInput.DeclarationIngredientId,
                            Parent = recipeDeclarationInput.ConsolidationParent,
                        };

                        var declIngredient = declIngredients.GetValueForKey(recipeDeclarationInput.DeclarationIngredientId.Value);
                        row.HasAllergens = declIngredient.Allergens.EntityIds.Any();

                        var rehydrationFactorNA = CalculateValues(quidRuleName, ingredientsById, row, recipeDeclarationInput, 1, mainRecipe.IgnoreIngredientRehydrationFactor, ref amountRehydrated);
                        if (determineMaterialParticipations)
                        {
                            SetMaterialsParticipation(recipeDeclarationInput, row, 1, rehydrationFactorNA);
                        }

                        availableRowsDict.TryAdd(row.DomainKey, row);

                        var existingRow = existingRowsDict.GetValueForKey(row.DomainKey);
                        if (isUpdate || existingRow == null)
                        {
                            var declarationIngredientAlternativeSetOverlay = alternativeSetId.HasValue
                                ? declIngredient.AlternativeSetOverlays.GetByDomainKey(new AlternativeSetOverlaysValue() {Id = alternativeSetId.Value}.DomainKey)
                                : null;
                            row.AlternativeSetDescription = declarationIngredientAlternativeSetOverlay?.Description?.Text;
                            row.FullAllergenHighlight = declarationIngredientAlternativeSetOverlay == null
                                ? declIngredient.FullAllergenHighlight
                                : declarationIngredientAlternativeSetOverlay.Description.IsNotNullOrEmpty() && declarationIngredientAlternativeSetOverlay.FullAllergenHighlight;
                        }

                        if (existingRow != null)
                        {
                            existingRow.Value = (existingRow.Value ?? 0) + row.Value;
                            availableRowsDict[row.DomainKey].Value = existingRow.Value;
                            existingRow.NonHydratedValue = (existingRow.NonHydratedValue ?? 0) + row.NonHydratedValue;
                            availableRowsDict[row.DomainKey].NonHydratedValue = existingRow.NonHydratedValue;
                            if (determineMaterialParticipations)
                            {
                                UpdateMaterialsParticipation(existingRow, row);
                            }

                            if (isUpdate)
                            {
                                existingRow.AlternativeSetDescription = row.AlternativeSetDescription;
                                existingRow.FullAllergenHighlight = row.FullAllergenHighlight;
                            }

                            row.PrintValue = existingRow.PrintValue;
                            row.Remove = existingRow.Remove;
                        }
                        else
                        {
                            existingRows.Add(existingRow = row);
                            existingRowsDict.Add(existingRow.DomainKey, existingRow);
                        }
                    }
                    else if (recipeDeclarationInput.IsFormulaDeclaredAsProductRow)
                    {
                        // An include declared as a product row gets its own product row; its
                        // contents were walked separately and appear as rows below it.
                        var row = new LabelingListOfIngredientDetailRow
                        {
                            MaterialId = recipeDeclarationInput.Id,
                            MaterialTypeName = recipeDeclarationInput.MaterialTypeName,
                            VisualMaterialId = recipeDeclarationInput.DeclarationIngredientId,
                            Parent = recipeDeclarationInput.ConsolidationParent,
                            DeclaredAsProductRow = true,
                            Recalculate = recipeDeclarationInput.Recalculate,
                        };

                        var declarationIngredient = declIngredients.GetValueForKey(recipeDeclarationInput.DeclarationIngredientId.Value);
                        row.HasAllergens = declarationIngredient.Allergens.EntityIds.Any();

                        switch (quidRuleName)
                        {
                            case "IngoingWeightOverTotalWeight":
                            case "IngoingWeightOverEvaporatedWeight":
                            case "RehydratedWeightOverTotalRehydratedWeight":
                                // The value is the input's VisualPercentage with null, NaN and
                                // infinity read as 0. NonHydratedValue equals it because no
                                // rehydration factor applies, and the participation below uses
                                // factors of 1 for the same reason.
                                row.NonHydratedValue = row.Value = recipeDeclarationInput.VisualPercentage.IsNotNullNaNOrInfinity() ? recipeDeclarationInput.VisualPercentage : 0;
                                break;
                            default:
                                throw new NotImplementedException("QUID Rule: " + quidRuleName + " does not exist. Did you forget to add calculation in the DeclarationRowsBuilder?");
                        }

                        if (determineMaterialParticipations)
                        {
                            SetMaterialsParticipation(recipeDeclarationInput, row, 1, 1);
                        }

                        //This can happen when we have a formula declared as a product row and that product contains the same ingredient 2 times (e.g. chocolate & sugar)
                        availableRowsDict.TryAdd(row.DomainKey, row);

                        var existingRow = existingRowsDict.GetValueForKey(row.DomainKey);
                        if (isUpdate || existingRow == null)
                        {
                            var declarationIngredientAlternativeSetOverlay = alternativeSetId.HasValue
                                ? declarationIngredient.AlternativeSetOverlays.GetByDomainKey(new AlternativeSetOverlaysValue() {Id = alternativeSetId.Value}.DomainKey)
                                : null;
                            row.AlternativeSetDescription = declarationIngredientAlternativeSetOverlay?.Description?.Text;
                            row.FullAllergenHighlight = declarationIngredientAlternativeSetOverlay == null
                                ? declarationIngredient.FullAllergenHighlight
                                : declarationIngredientAlternativeSetOverlay.Description.IsNotNullOrEmpty() && declarationIngredientAlternativeSetOverlay.FullAllergenHighlight;
                        }

                        if (existingRow != null)
                        {
                            existingRow.Value = (existingRow.Value ?? 0) + row.Value;
                            availableRowsDict[row.DomainKey].Value = existingRow.Value;
                            existingRow.NonHydratedValue = (existingRow.NonHydratedValue ?? 0) + row.NonHydratedValue;
                            availableRowsDict[row.DomainKey].NonHydratedValue = existingRow.NonHydratedValue;
                            if (determineMaterialParticipations)
                            {
                                UpdateMaterialsParticipation(existingRow, row);
                            }

                            if (isUpdate)
                            {
                                existingRow.AlternativeSetDescription = row.AlternativeSetDescription;
                                existingRow.FullAllergenHighlight = row.FullAllergenHighlight;
                            }

                            existingRow.DeclaredAsProductRow = true;
                            existingRow.Recalculate = row.Recalculate;
                            row.PrintValue = existingRow.PrintValue;
                            row.Remove = existingRow.Remove;
                        }
                        else
                        {
                            existingRows.Add(existingRow = row);
                            existingRowsDict.Add(existingRow.DomainKey, existingRow);
                        }
                    }
                }
            }

            // Nutrient-based values are set before the QUID recalculation and the category sums,
            // which both read row values.
            DetermineMeatDeclarationValues(mainRecipe, existingRows, availableRowsDict, declIngredients, alternativeSetId, declarationSet.CategoryAsDefault);
            RecalculateAccordingToQuidRule(existingRows, availableRowsDict, amountRehydrated, declIngredients, quidRuleName);

            // One category row is built per category and per category node among this pass's
            // categorized rows. Members' values are summed, and the category row takes the parent
            // of their category node, so it sits where that node sits. Water holds only if every
            // member is water. Example: rows of 10 and 5 under the same category node give a
            // category row of 15.
            var groupedCategorizedRows = availableRowsDict.Values.Where(x => x.DeclarationCategoryId != null).GroupBy(x => x.DeclarationCategoryId.Value).ToList();
            if (groupedCategorizedRows.Any())
            {
                // Built again because rows were appended and removed after the first index was
                // made.
                var existingCategoryRowsDict = existingRows.ToDictionary(x => x.DomainKey);
                foreach (var groupedCategorizedRow in groupedCategorizedRows)
                {
                    foreach (var itemGroupedByParent in groupedCategorizedRow.ToList().GroupBy(x => x.Parent))
                    {
                        // Every category id found on a row must exist in declCategories; the
                        // dictionary indexer throws otherwise.
                        var declarationCategory = declCategories[groupedCategorizedRow.Key];
                        var row = new LabelingListOfIngredientDetailRow
                        {
                            MaterialId = declarationCategory.Id,
                            MaterialTypeName = BestmixDomainType.DeclarationCategory.Name,
                            DeclarationCategoryId = declarationCategory.Id,
                            Value = itemGroupedByParent.Sum(x => x.Value),
                            NonHydratedValue = itemGroupedByParent.Sum(x => x.NonHydratedValue),
                            NonWaterHydratedValue = itemGroupedByParent.Sum(x => x.NonWaterHydratedValue),
                            NonWaterValue = itemGroupedByParent.Sum(x => x.NonWaterValue),
                            Parent = itemGroupedByParent.Key.Parent,
                            ValueDerivedFromNutrient = itemGroupedByParent.Any(x => x.ValueDerivedFromNutrient),
                            Water = itemGroupedByParent.All(x => x.Water)
                        };

                        if (determineMaterialParticipations)
                        {
                            row.MaterialsParticipationNonRehydrated = new ();
                            row.MaterialsParticipationRehydrated = new ();
                            row.MaterialsParticipationHydrateCorrection = new ();
                            // The category row's participation is the sum of its members'
                            // participation, key by key.
                            itemGroupedByParent.ForEach(x => UpdateMaterialsParticipation(row, x));
                        }

                        var existingRow = existingCategoryRowsDict.GetValueForKey(row.DomainKey);
                        availableRowsDict.TryAdd(row.DomainKey, row);

                        if (isUpdate || existingRow == null)
                        {
                            var declarationCategoryAlternativeSetOverlay = alternativeSetId.HasValue
                                ? declarationCategory.AlternativeSetOverlays.GetByDomainKey(new AlternativeSetOverlaysValue() {Id = alternativeSetId.Value}.DomainKey)
                                : null;
                            row.AlternativeSetDescription = declarationCategoryAlternativeSetOverlay?.Description?.Text;
                            // A category keeps its own highlight flag, and an overlay with a
                            // description can only add to it; on ingredient rows an overlay
                            // replaces the flag instead.
                            row.FullAllergenHighlight = declarationCategory.FullAllergenHighlight
                                                        || (declarationCategoryAlternativeSetOverlay != null &&
                                                            declarationCategoryAlternativeSetOverlay.Description.IsNotNullOrEmpty() &&
                                                            declarationCategoryAlternativeSetOverlay.FullAllergenHighlight);
                        }

                        // How a category row merges depends on the QUID rule: the ingoing-weight
                        // rules only add Value, while the rehydrated rule also adds the
                        // non-hydrated and both non-water values. The existing row's print, split
                        // and remove settings are copied onto the fresh row.
                        if (existingRow != null)
                        {
                            switch (quidRuleName)
                            {
                                case "IngoingWeightOverTotalWeight":
                                case "IngoingWeightOverEvaporatedWeight":
                                    existingRow.Value = (existingRow.Value ?? 0) + row.Value;
                                    break;
                                case "RehydratedWeightOverTotalRehydratedWeight":
                                    existingRow.Value = (existingRow.Value ?? 0) + row.Value;
                                    existingRow.NonHydratedValue = (existingRow.NonHydratedValue ?? 0) + row.NonHydratedValue;
                                    existingRow.NonWaterHydratedValue = (existingRow.NonWaterHydratedValue ?? 0) + row.NonWaterHydratedValue;
                                    existingRow.NonWaterValue = (existingRow.NonWaterValue ?? 0) + row.NonWaterValue;
                                    break;
                                default:
                                    throw new NotImplementedException("QUID Rule: " + quidRuleName + " does not exist. Did you forget to add calculation in the DeclarationRowsBuilder?");
                            }

                            if (determineMaterialParticipations)
                            {
                                UpdateMaterialsParticipation(existingRow, row);
                            }

                            if (isUpdate)
                            {
                                existingRow.AlternativeSetDescription = row.AlternativeSetDescription;
                                existingRow.FullAllergenHighlight = row.FullAllergenHighlight;
                            }

                            existingRow.DeclarationCategoryId = row.DeclarationCategoryId;
                            row.PrintValue = existingRow.PrintValue;
                            row.SplitCategory = existingRow.SplitCategory;
                            row.Remove = existingRow.Remove;
                        }
                        else
                        {
                            existingRows.Add(existingRow = row);
                            existingCategoryRowsDict.Add(existingRow.DomainKey, existingRow);
                        }
                    }
                }
            }

            // Non-water shares are computed only for the rehydrated rule, and after category rows
            // exist, so parent rows can be totalled.
            if (quidRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name)
            {
                CalculateNonWaterValues(existingRows, availableRowsDict);
            }

            // Existing rows that were not produced in this pass are removed, unless a TargetValue
            // has been set on them.
            var domainKeys = availableRowsDict.Values.Select(row => row.DomainKey).ToList();
            foreach (var row in existingRows.Where(x => !domainKeys.Contains(x.DomainKey) && x.TargetValue == null).ToList())
            {
                existingRows.Remove(row);
            }

            // Rows are then filtered by the declaration mode; the loop runs over a copy because
            // rows are removed from the list.
            foreach (var row in existingRows.ToList())
            {
                if (!FilterDeclareAs(row, declareAs, splitCategory))
                {
                    existingRows.Remove(row);
                }
            }

            // Only top-level product rows start the rescaling; RecalculateRowsRecursive reaches
            // nested product rows on its own.
            foreach (var row in existingRows.Where(x => x.DeclaredAsProductRow && x.Parent == null))
            {
                RecalculateRowsRecursive(row, existingRows);
            }

            foreach (var row in existingRows)
            {
                // A row counts as a processing aid only when it has at least one flag and every
                // flag is true; no flags gives false.
                row.ProcessingAid = row.ProcessingAidValues.Any() && row.ProcessingAidValues.All(x => x);
                
                if (determineMaterialParticipations)
                {
                    // Rows created without participation maps get empty ones, so constraint
                    // building can read all three maps on every row.
                    row.MaterialsParticipationNonRehydrated ??= new ();
                    row.MaterialsParticipationRehydrated ??= new ();
                    row.MaterialsParticipationHydrateCorrection ??= new ();
                }
            }
        }

        /// <summary>
        /// Find an existing declaration row that is an ancestor of the new row, that has no declaration category.
        /// </summary>
        private static LabelingListOfIngredientDetailRow FindUncategorizedPredecessorForSameLineage(
            List<LabelingListOfIngredientDetailRow> existingRows, LabelingListOfIngredientDetailRow newRow)
        {
            // Only a row that now has a category can have an uncategorized predecessor.
            if (!newRow.DeclarationCategoryId.HasValue)
            {
                return null;
            }

            // Parents are compared after dropping a leading category node, so a row under category
            // C inside product P matches an uncategorized row placed directly under P.
            var normalizedNewParent = GetParentHierarchicalIdIgnoringLeadingCategory(newRow.Parent);
            var matchedRows = existingRows.Where(x =>
                    x.DomainKeyWithoutParent == newRow.DomainKeyWithoutParent
                    && !x.DeclarationCategoryId.HasValue
                    && GetParentHierarchicalIdIgnoringLeadingCategory(x.Parent) == normalizedNewParent)
                .ToList();

            // No match or several matches count as ambiguous, and then no settings are copied.
            if (matchedRows.Count != 1)
            {
                return null;
            }

            return matchedRows[0];
        }

        /// <summary>
        /// Returns the parent's HierarchicalId, skipping one category node at the front. A null
        /// parent, or a category node with no parent of its own, gives an empty string, so
        /// top-level rows compare equal.
        /// </summary>
        private static string GetParentHierarchicalIdIgnoringLeadingCategory(HierarchicalCompositionItem parent)
        {
            if (parent == null)
            {
                return string.Empty;
            }

            var normalizedParent = parent;
            if (normalizedParent.DomainTypeName == BestmixDomainType.DeclarationCategory.Name)
            {
                normalizedParent = normalizedParent.Parent;
            }

            return normalizedParent?.HierarchicalId ?? string.Empty;
        }

        /// <summary>
        /// Copies the settings made on an existing row onto a new one; values and computed fields
        /// are left alone. Priorities become new priority row objects, and a null list becomes an
        /// empty one.
        /// </summary>
        private static void CopySettings(LabelingListOfIngredientDetailRow source, LabelingListOfIngredientDetailRow target)
        {
            target.PrintValue = source.PrintValue;
            target.Remove = source.Remove;
            target.SplitCategory = source.SplitCategory;
            target.TargetValue = source.TargetValue;
            target.Minimum = source.Minimum;
            target.Maximum = source.Maximum;
            target.NonWaterMinimum = source.NonWaterMinimum;
            target.NonWaterMaximum = source.NonWaterMaximum;
            target.Priorities = source.Priorities?
                                    .Select(x => new LabelingListOfIngredientDetailPriorityRow {Id = x.Id, Priority = x.Priority})
                                    .ToList() ??
                                new List<LabelingListOfIngredientDetailPriorityRow>();
        }

        /// <summary>
        /// Combines two parameter value collections into a new one. All existing values come first.
        /// A new value whose ParameterId is already present contributes only list codes not already
        /// there, compared case-insensitively, so "ab" and "AB" count once; new values for other
        /// parameters are appended. Null collections count as empty.
        /// </summary>
        public static ParameterDeclarationValueCollection MergeParameterDeclarationValues(ParameterDeclarationValueCollection existingParameterDeclarationValues, ParameterDeclarationValueCollection newParameterDeclarationValues)
        {
            var result = new ParameterDeclarationValueCollection();

            foreach (var existingValue in existingParameterDeclarationValues ?? [])
            {
                result.Add(existingValue);
            }

            foreach (var newValue in newParameterDeclarationValues ?? [])
            {
                var existing = result.FirstOrDefault(x => x.ParameterId == newValue.ParameterId);
                // existingCodes also gains the codes added in this loop, so a code repeated within
                // the new value is added once.
                var existingCodes = existing?.ParameterFieldListCodes?.ToList() ?? [];

                if (existing != null)
                {
                    existing.ParameterFieldListCodes ??= [];
                    foreach (var newCode in newValue.ParameterFieldListCodes ?? [])
                    {
                        if (!existingCodes.Any(existingCode => string.Equals(newCode, existingCode, StringComparison.OrdinalIgnoreCase)))
                        {
                            existing.ParameterFieldListCodes.Add(newCode);
                            existingCodes.Add(newCode);
                        }
                    }

                    continue;
                }

                result.Add(newValue);
            }

            return result;
        }

        /// <summary>
        /// Declaration ingredients linked to a nutrient take their value from the formula's
        /// nutrient analysis instead of the composition: the supply value on product when present,
        /// else the equation value. If matching rows were produced in this pass, their values are
        /// overwritten. If they only exist from before, they are reused or recreated depending on
        /// where they sit. If none exist, a new row is created.
        /// </summary>
        private static void DetermineMeatDeclarationValues(IDeclarationMainFormula mainFormula, List<LabelingListOfIngredientDetailRow> existingRows,
            Dictionary<string, LabelingListOfIngredientDetailRow> availableRows, Dictionary<int, DeclarationIngredient> declIngredients,
            int? alternativeSetId,
            bool categoryAsDefault)
        {
            var meatDeclarationIngredients = declIngredients.Values.Where(x => x.NutrientId.HasValue);
            var nutrientIds = meatDeclarationIngredients.Select(x => x.NutrientId.GetValueOrDefault()).ToList();
            // Keyed by nutrient id, keeping only nutrients that some declaration ingredient refers
            // to; ToDictionary throws if the analysis lists one nutrient twice.
            var nutrientValues = mainFormula.Analysis.Where(x => nutrientIds.Contains(x.NutrientId)).ToDictionary(x => x.NutrientId,
                y => y.DisplaySupplyValueOnProductValue ?? y.DisplayValueOnProductEquation);
            foreach (var meatDeclarationIngredient in meatDeclarationIngredients)
            {
                var nutrientValue = nutrientValues.GetValueForKey(meatDeclarationIngredient.NutrientId.Value);
                // Ingredients whose nutrient value fails IsNonZeroNumericValue keep their
                // composition-based rows untouched.
                if (nutrientValue.IsNonZeroNumericValue())
                {
                    // Because && binds before ||, this matches declaration-ingredient rows with
                    // this id, or any row whose VisualMaterialId equals it. Both queries are
                    // deferred and run again on each use, so rows removed from existingRows drop
                    // out of later results.
                    var foundMatch = existingRows.Where(x => x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name && x.MaterialId == meatDeclarationIngredient.Id ||
                                                             x.VisualMaterialId == meatDeclarationIngredient.Id);
                    var existedInAvailableRows = availableRows.Values
                        .Where(x => x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name && x.MaterialId == meatDeclarationIngredient.Id ||
                                    x.VisualMaterialId == meatDeclarationIngredient.Id);
                    // Rows produced in this pass get their values replaced, not added, and the
                    // matching entry in availableRows is updated too.
                    if (foundMatch.Any() && existedInAvailableRows.Any())
                    {
                        foundMatch.ForEach(x =>
                        {
                            x.Value = nutrientValue;
                            x.NonHydratedValue = nutrientValue;
                            x.ValueDerivedFromNutrient = true;
                            var availableRow = availableRows.GetValueForKey(x.DomainKey);
                            availableRow.Value = nutrientValue;
                            availableRow.ValueDerivedFromNutrient = true;
                        });
                    }
                    else if (foundMatch.Count() != 0 && !existedInAvailableRows.Any())
                    {
                        // With categories as default and exactly one category, a stale row already
                        // under a top-level node for that category is reused. Stale rows placed
                        // anywhere else are dropped and recreated under that category.
                        if (categoryAsDefault && meatDeclarationIngredient.Categories.EntityIds.Count == 1)
                        {
                            var categoryId = meatDeclarationIngredient.Categories.EntityIds.First();
                            var declarationCategoryTypedId =
                                NorrorelTypedId.Create(BestmixDomainType.DeclarationCategory.Name, categoryId);
                            var parent = new HierarchicalCompositionItem(declarationCategoryTypedId, null, null);
                            if (foundMatch.First()?.Parent?.Equals(parent) != true)
                            {
                                // Remove existing DeclarationCategoryRowIfnNeeded
                                foreach (var row in foundMatch.ToList())
                                {
                                    existingRows.Remove(row);
                                }

                                CreateMeatDeclarationRows(existingRows, availableRows, alternativeSetId, categoryAsDefault, meatDeclarationIngredient, nutrientValue);
                            }
                            else
                            {
                                foundMatch.ForEach(x =>
                                {
                                    x.Value = nutrientValue;
                                    x.NonHydratedValue = nutrientValue;
                                    x.ValueDerivedFromNutrient = true;
                                    availableRows.Add(x.DomainKey, x);
                                });
                            }
                        }
                        else if (foundMatch.First().Parent != null)
                        {
                            // Without a single default category, stale rows that have any parent
                            // are dropped and recreated at the top level.
                            foreach (var row in foundMatch.ToList())
                            {
                                existingRows.Remove(row);
                            }

                            CreateMeatDeclarationRows(existingRows, availableRows, alternativeSetId, categoryAsDefault, meatDeclarationIngredient, nutrientValue);
                        }
                        else
                        {
                            // A stale top-level row is reused and recorded in availableRows, so
                            // the pruning step keeps it.
                            foundMatch.ForEach(x =>
                            {
                                x.Value = nutrientValue;
                                x.NonHydratedValue = nutrientValue;
                                x.ValueDerivedFromNutrient = true;
                                availableRows.Add(x.DomainKey, x);
                            });
                        }
                    }
                    else
                    {
                        // No existing match, so a fresh row is created.
                        CreateMeatDeclarationRows(existingRows, availableRows, alternativeSetId, categoryAsDefault, meatDeclarationIngredient, nutrientValue);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a nutrient-valued declaration-ingredient row, appends it to existingRows and
        /// records it in availableRows. With categories as default and exactly one category it goes
        /// under a top-level node for that category; otherwise it has no parent. Only Value is set,
        /// not NonHydratedValue.
        /// </summary>
        private static void CreateMeatDeclarationRows(List<LabelingListOfIngredientDetailRow> existingRows, Dictionary<string, LabelingListOfIngredientDetailRow> availableRows,
            int? alternativeSetId, bool categoryAsDefault, DeclarationIngredient meatDeclarationIngredient, double? nutrientValue)
        {
            var declarationIngredientRow = new LabelingListOfIngredientDetailRow
            {
                MaterialId = meatDeclarationIngredient.Id,
                MaterialTypeName = BestmixDomainType.DeclarationIngredient.Name,
                Value = nutrientValue,
                ValueDerivedFromNutrient = true
            };

            if (categoryAsDefault && meatDeclarationIngredient.Categories.EntityIds.Count == 1)
            {
                var categoryId = meatDeclarationIngredient.Categories.EntityIds.First();
                var declarationCategoryTypedId =
                    NorrorelTypedId.Create(BestmixDomainType.DeclarationCategory.Name, categoryId);
                declarationIngredientRow.Parent = new HierarchicalCompositionItem(declarationCategoryTypedId, null, null);
                declarationIngredientRow.DeclarationCategoryId = categoryId;
            }

            // A value of 0 records no allergen presence.
            if (declarationIngredientRow.Value != 0)
            {
                declarationIngredientRow.HasAllergens = meatDeclarationIngredient.Allergens.EntityIds.Any();
            }

            declarationIngredientRow.AllergenDisplayValue = meatDeclarationIngredient.AllergensDisplayValue;
            var declarationIngredientAlternativeSetOverlay = alternativeSetId.HasValue
                ? meatDeclarationIngredient.AlternativeSetOverlays.GetByDomainKey(
                    new AlternativeSetOverlaysValue() {Id = alternativeSetId.Value}.DomainKey)
                : null;
            declarationIngredientRow.AlternativeSetDescription = declarationIngredientAlternativeSetOverlay?.Description?.Text;
            // The ingredient's own highlight flag is kept, and an overlay with a description can
            // only add to it.
            declarationIngredientRow.FullAllergenHighlight = meatDeclarationIngredient.FullAllergenHighlight
                                                             || (declarationIngredientAlternativeSetOverlay != null
                                                                 && declarationIngredientAlternativeSetOverlay.Description.IsNotNullOrEmpty()
                                                                 && declarationIngredientAlternativeSetOverlay.FullAllergenHighlight);
            existingRows.Add(declarationIngredientRow);
            availableRows.Add(declarationIngredientRow.DomainKey, declarationIngredientRow);
        }

        /// <summary>
        /// Sets a row's value from the input's VisualPercentage times percentageFactor, with null,
        /// NaN and infinity read as 0. It returns the rehydration factor used, which callers pass
        /// to SetMaterialsParticipation. The ingoing-weight rules set Value only; the rehydrated
        /// rule also sets NonHydratedValue, applies the factor and adds the gain to
        /// amountRehydrated. Example: 20 times 0.5 with factor 3 gives NonHydratedValue 10, Value
        /// 30 and adds 20.
        /// </summary>
        private static double CalculateValues(string quidRuleName, Dictionary<int, Ingredient> ingredientsById, LabelingListOfIngredientDetailRow row,
            RecipeDeclarationInputDto recipeDeclarationInput, double percentageFactor, bool? ignoreIngredientRehydrationFactor, ref double? amountRehydrated)
        {
            var average = recipeDeclarationInput.VisualPercentage.IsNotNullNaNOrInfinity() ? recipeDeclarationInput.VisualPercentage.Value : 0;
            var result = average * percentageFactor;
            var rehydrationFactorNA = 1.0;
            switch (quidRuleName)
            {
                case "IngoingWeightOverTotalWeight":
                case "IngoingWeightOverEvaporatedWeight":
                    row.Value = result;
                    break;
                case "RehydratedWeightOverTotalRehydratedWeight":
                    // The factor is looked up only for ingredient inputs when
                    // ignoreIngredientRehydrationFactor is explicitly false; null compares unequal
                    // to false, so the factor stays 1.
                    if (recipeDeclarationInput.MaterialTypeName == BestmixDomainType.Ingredient.Name && ignoreIngredientRehydrationFactor == false)
                    {
                        rehydrationFactorNA = ingredientsById.GetValueForKey(recipeDeclarationInput.Id).FunctionalRehydrationFactorNA;
                    }

                    row.NonHydratedValue = result;
                    row.Value = result * rehydrationFactorNA;
                    amountRehydrated += row.Value - row.NonHydratedValue;

                    // Marks the row for constraint building as one whose value counts toward the
                    // rehydration total.
                    row.ParticipatesInAmountRehydrated = true;
                    break;
                default:
                    throw new NotImplementedException("QUID Rule: " + quidRuleName + " does not exist. Did you forget to add calculation in the DeclarationRowsBuilder?");
            }

            return rehydrationFactorNA;
        }

        /// <summary>
        /// Only the rehydrated rule changes values after rows are built; the ingoing-weight rules
        /// keep them as computed, and an unknown rule throws.
        /// </summary>
        private static void RecalculateAccordingToQuidRule(List<LabelingListOfIngredientDetailRow> existingRows, Dictionary<string, LabelingListOfIngredientDetailRow> availableRowsDict,
            double? amountRehydrated,
            Dictionary<int, DeclarationIngredient> declIngredients, string quidRuleName)
        {
            switch (quidRuleName)
            {
                case "IngoingWeightOverTotalWeight":
                case "IngoingWeightOverEvaporatedWeight":
                    //nothing
                    break;
                case "RehydratedWeightOverTotalRehydratedWeight":
                    RecalculateForRehydratedWeightOverTotalRehydratedWeight(existingRows, availableRowsDict, amountRehydrated, declIngredients);
                    break;
                default:
                    throw new NotImplementedException("QUID Rule: " + quidRuleName + " does not exist. Did you forget to add calculation in the DeclarationRowsBuilder?");
            }
        }

        /// <summary>
        /// Takes the weight gained by rehydration out of the water rows, so that ingredient gain
        /// and water loss balance, and then computes each non-water row's share of the non-water
        /// weight. Water flags are reset on all rows first. Without a water declaration ingredient,
        /// nothing else happens.
        /// </summary>
        private static void RecalculateForRehydratedWeightOverTotalRehydratedWeight(List<LabelingListOfIngredientDetailRow> existingRows, Dictionary<string, LabelingListOfIngredientDetailRow> availableRowsDict, double? amountRehydrated,
            Dictionary<int, DeclarationIngredient> declIngredients)
        {
            existingRows.ForEach(x => x.Water = false);
            var waterDeclarationIngredient = declIngredients.Values.FirstOrDefault(x => x.Water);
            if (waterDeclarationIngredient == null)
            {
                return;
            }

            // Water rows are declaration-ingredient rows for the water ingredient, or rows shown
            // as it.
            var waterRows = existingRows
                .Where(x => x.MaterialId == waterDeclarationIngredient.Id && x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name ||
                            x.VisualMaterialId == waterDeclarationIngredient.Id).ToList();
            double? totalWeighedValues = waterRows.Sum(x => x.Value);
            // A zero total would divide by zero; with 1 instead each row's fraction equals its own
            // value.
            if (totalWeighedValues == 0)
            {
                totalWeighedValues = 1;
            }

            foreach (var row in waterRows)
            {
                // Example: water rows of 30 and 10 with amountRehydrated 8 get fractions 0.75 and
                // 0.25 and become 24 and 8.
                double? fractionWater = row.Value / totalWeighedValues;
                row.Value = row.Value - (amountRehydrated * fractionWater);
                row.NonWaterHydratedValue = 0;
                row.Water = true;

                if (availableRowsDict.TryGetValue(row.DomainKey, out var availableRow))
                {
                    availableRow.Value = row.Value;
                    availableRow.NonWaterHydratedValue = 0;
                    availableRow.Water = true;
                }
            }

            // With water now totalling 32 in that example, a non-water row of 34 gets
            // NonWaterHydratedValue 34 / 68 * 100 = 50. Category rows are not changed here.
            totalWeighedValues = waterRows.Sum(x => x.Value);
            foreach (var row in existingRows.Where(x => x.MaterialTypeName != BestmixDomainType.DeclarationCategory.Name))
            {
                if (!row.Water)
                {
                    row.NonWaterHydratedValue = (row.Value / (100 - totalWeighedValues)) * 100;
                    if (availableRowsDict.TryGetValue(row.DomainKey, out var existingRow))
                    {
                        existingRow.NonWaterHydratedValue = row.NonWaterHydratedValue;
                    }
                }
                else
                {
                    if (availableRowsDict.TryGetValue(row.DomainKey, out var existingRow))
                    {
                        existingRow.Value = row.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Used in QUID - the values are calculated in RecalculateAccordingToQuidRule.
        /// </summary>
        private static void CalculateNonWaterValues(List<LabelingListOfIngredientDetailRow> existingRows, Dictionary<string, LabelingListOfIngredientDetailRow> availableRowsDict)
        {
            // The divisor is the non-hydrated total of top-level rows minus the non-hydrated
            // amount of all water declaration-ingredient rows. With 100 at the top and 20 of water
            // it is 80, so a row of 40 gets a non-water share of 50. Water rows get 0, and a zero
            // divisor gives 0 for every row.
            var nonWaterTotalAmount = existingRows.Where(x => x.Parent == null).Sum(x => x.NonHydratedValue);
            var nonwaterTotal = existingRows.Where(x => x.Water && x.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name).Sum(x => x.NonHydratedValue);
            var total = nonWaterTotalAmount - nonwaterTotal;
            foreach (var row in existingRows)
            {
                if (row.Water)
                {
                    row.NonWaterValue = 0;
                    if (availableRowsDict.TryGetValue(row.DomainKey, out var existingRow))
                    {
                        existingRow.NonWaterValue = 0;
                    }
                }
                else
                {
                    row.NonWaterValue = total != 0 ? (row.NonHydratedValue / total) * 100 : 0;
                    if (availableRowsDict.TryGetValue(row.DomainKey, out var existingRow))
                    {
                        existingRow.NonWaterValue = row.NonWaterValue;
                    }
                }
            }

            // Nested rows keep their own shares, while each parent row's share is then replaced by
            // the sum of its children's.
            RecalculateNonWaterValues(existingRows, availableRowsDict);
        }

        /// <summary>
        /// Sets each parent row's NonWaterValue to the sum of its direct children's values, leaving
        /// out children without one. Parents are handled deepest first, so a nested parent is
        /// totalled before its own parent adds it up. A parent row is found by material id, type
        /// and the node's own parent, with two null parents counting as equal; nodes without a
        /// matching row are skipped.
        /// </summary>
        public static void RecalculateNonWaterValues(List<LabelingListOfIngredientDetailRow> rows, Dictionary<string, LabelingListOfIngredientDetailRow> availableRowsDict)
        {
            var rowsByParent = rows.Where(r => r.Parent != null).GroupBy(r => r.Parent).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var parent in rows.Where(r => r.Parent != null).Select(r => r.Parent).Distinct().OrderByDescending(p => GetDepth(p)).ToList())
            {
                if (rowsByParent.TryGetValue(parent, out var children))
                {
                    var parentRowTotal = children.Where(c => c.NonWaterValue.HasValue).Sum(c => c.NonWaterValue.Value);
                    var parentRow = rows.FirstOrDefault(x => x.MaterialId == parent.MaterialId && x.MaterialTypeName == parent.DomainTypeName && (x.Parent?.Equals(parent.Parent) ?? false || (x.Parent == null && parent.Parent == null)));
                    if (parentRow != null)
                    {
                        parentRow.NonWaterValue = parentRowTotal;
                        if (availableRowsDict.TryGetValue(parentRow.DomainKey, out var existingRow))
                        {
                            existingRow.NonWaterValue = parentRowTotal;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts the parent links above the node; a root node or null gives 0.
        /// </summary>
        private static int GetDepth(HierarchicalCompositionItem hierarchy)
        {
            int count = 0;
            while (hierarchy?.Parent != null)
            {
                hierarchy = hierarchy.Parent;
                count++;
            }

            return count;
        }

        /// <summary>
        /// For a product row marked Recalculate, rescales its direct children to percentages of the
        /// product, saving their previous values in the Original fields, then rescales deeper rows
        /// to match. A product at 20 with a child at 5 makes that child 25. It then repeats for
        /// every child that is itself a product row, whether or not this row recalculated. The list
        /// holds all rows, and children are found by comparing their Parent with a node rebuilt
        /// from this row.
        /// </summary>
        private static void RecalculateRowsRecursive(LabelingListOfIngredientDetailRow row, List<LabelingListOfIngredientDetailRow> availableRowsDict)
        {
            var amount = row.Value;
            var nonHydratedValue = row.NonHydratedValue;
            var nonWaterHydratedValue = row.NonWaterHydratedValue;
            var nonWaterValue = row.NonWaterValue;
            var parent = new HierarchicalCompositionItem
            {
                MaterialId = row.MaterialId,
                DomainTypeName = row.MaterialTypeName,
                Parent = row.Parent,
                VisualMaterialId = row.VisualMaterialId
            };
            var matchRows = availableRowsDict.Where(x => x.Parent?.Equals(parent) ?? false);

            if (row.Recalculate)
            {
                foreach (var matchRow in matchRows)
                {
                    // A product row with Value 0 leaves its children unscaled.
                    if (amount != 0)
                    {
                        matchRow.OriginalValue = matchRow.Value;
                        matchRow.Value = (matchRow.Value / amount) * 100;
                        matchRow.OriginalNonHydratedValue = matchRow.NonHydratedValue;
                        matchRow.NonHydratedValue = (matchRow.NonHydratedValue / nonHydratedValue) * 100;
                        matchRow.OriginalNonWaterHydratedValue = matchRow.NonWaterHydratedValue;
                        matchRow.NonWaterHydratedValue = (matchRow.NonWaterHydratedValue / nonWaterHydratedValue) * 100;
                        matchRow.OriginalNonWaterValue = matchRow.NonWaterValue;
                        matchRow.NonWaterValue = (matchRow.NonWaterValue / nonWaterValue) * 100;

                        RecalculateChildRowsRecursive(matchRow, availableRowsDict);
                    }
                }
            }

            // Nested product rows are handled after this row's children were scaled, so their own
            // rescaling starts from the values just set.
            foreach (var matchRow in matchRows.Where(x => x.DeclaredAsProductRow))
            {
                RecalculateRowsRecursive(matchRow, availableRowsDict);
            }
        }

        /// <summary>
        /// Scales each child by the ratio its parent was scaled by, using the parent's saved
        /// Original values: a grandchild of 2 under a child that went from 5 to 25 becomes 10. Each
        /// child's previous values are saved before it recurses, and a parent whose original Value
        /// is 0 stops the descent.
        /// </summary>
        private static void RecalculateChildRowsRecursive(LabelingListOfIngredientDetailRow row, List<LabelingListOfIngredientDetailRow> availableRowsDict)
        {
            var amount = row.Value;
            var oldAmount = row.OriginalValue;
            var nonHydratedValue = row.NonHydratedValue;
            var oldNonHydratedValue = row.OriginalNonHydratedValue;
            var nonWaterHydratedValue = row.NonWaterHydratedValue;
            var oldNonWaterHydratedValue = row.OriginalNonWaterHydratedValue;
            var nonWaterValue = row.NonWaterValue;
            var oldNonWaterValue = row.OriginalNonWaterValue;
            var parent = new HierarchicalCompositionItem
            {
                MaterialId = row.MaterialId,
                DomainTypeName = row.MaterialTypeName,
                Parent = row.Parent,
                VisualMaterialId = row.VisualMaterialId
            };
            var matchRows = availableRowsDict.Where(x => x.Parent?.Equals(parent) ?? false);

            foreach (var matchRow in matchRows)
            {
                if (oldAmount != 0)
                {
                    matchRow.OriginalValue = matchRow.Value;
                    matchRow.Value = (matchRow.Value / oldAmount) * amount;
                    matchRow.OriginalNonHydratedValue = matchRow.NonHydratedValue;
                    matchRow.NonHydratedValue = (matchRow.NonHydratedValue / oldNonHydratedValue) * nonHydratedValue;
                    matchRow.OriginalNonWaterHydratedValue = matchRow.NonWaterHydratedValue;
                    matchRow.NonWaterHydratedValue = (matchRow.NonWaterHydratedValue / oldNonWaterHydratedValue) * nonWaterHydratedValue;
                    matchRow.OriginalNonWaterValue = matchRow.NonWaterValue;
                    matchRow.NonWaterValue = (matchRow.NonWaterValue / oldNonWaterValue) * nonWaterValue;
                    RecalculateChildRowsRecursive(matchRow, availableRowsDict);
                }
            }
        }

        /// <summary>
        /// Records how much of the input goes into this row for each origin: the percentage as it
        /// is, times the rehydration factor, and the difference. Consolidated inputs have one
        /// Parents entry per merged occurrence, so each origin gets its own key, and identical
        /// origins add up. Example: 0.25 with factor 3 gives 0.25, 0.75 and 0.5. The row's maps are
        /// replaced first, so earlier contents are lost.
        /// </summary>
        private static void SetMaterialsParticipation(RecipeDeclarationInputDto recipeDeclarationInput, LabelingListOfIngredientDetailRow row, double percentage, double rehydrationFactorNA)
        {
            row.MaterialsParticipationNonRehydrated = new ();
            row.MaterialsParticipationRehydrated = new ();
            row.MaterialsParticipationHydrateCorrection = new ();
            var parents = recipeDeclarationInput.Parents ?? [recipeDeclarationInput.Parent];
            foreach (var parent in parents)
            {
                // The key is '|' plus the parent's HierarchicalId, then '|' plus the input's typed
                // id; for a top-level input only the '|' and typed id part remains.
                var parentHash = $"{(string.IsNullOrWhiteSpace(parent?.HierarchicalId) ? "" : "|" + parent.HierarchicalId)}|{recipeDeclarationInput.MaterialTypedId}";
                row.MaterialsParticipationNonRehydrated[parentHash] = row.MaterialsParticipationNonRehydrated.GetValueForKey(parentHash) + percentage;
                row.MaterialsParticipationRehydrated[parentHash] = row.MaterialsParticipationRehydrated.GetValueForKey(parentHash) + (percentage * rehydrationFactorNA);
                row.MaterialsParticipationHydrateCorrection[parentHash] = row.MaterialsParticipationHydrateCorrection.GetValueForKey(parentHash) + (percentage * rehydrationFactorNA - percentage);
            }
        }

        /// <summary>
        /// Adds every per-origin amount of row to whatever existing already holds under the same
        /// key, in all three maps.
        /// </summary>
        private static void UpdateMaterialsParticipation(LabelingListOfIngredientDetailRow existing, LabelingListOfIngredientDetailRow row)
        {
            foreach (var kvp in row.MaterialsParticipationNonRehydrated)
            {
                existing.MaterialsParticipationNonRehydrated[kvp.Key] = existing.MaterialsParticipationNonRehydrated.GetValueForKey(kvp.Key) + kvp.Value;
            }

            foreach (var kvp in row.MaterialsParticipationRehydrated)
            {
                existing.MaterialsParticipationRehydrated[kvp.Key] = existing.MaterialsParticipationRehydrated.GetValueForKey(kvp.Key) + kvp.Value;
            }

            foreach (var kvp in row.MaterialsParticipationHydrateCorrection)
            {
                existing.MaterialsParticipationHydrateCorrection[kvp.Key] = existing.MaterialsParticipationHydrateCorrection.GetValueForKey(kvp.Key) + kvp.Value;
            }
        }

        /// <summary>
        /// Decides whether a row is shown for the declaration mode. Top-level
        /// declaration-ingredient rows show in ingredient mode, when splitting in any mode but
        /// categories, and in the combined mode without splitting. Category rows show in every mode
        /// but ingredients. Categorized ingredient rows show when splitting or in ingredient mode.
        /// Other nested rows show in the combined mode, and any remaining row shows when it has a
        /// VisualMaterialId.
        /// </summary>
        private static bool FilterDeclareAs(LabelingListOfIngredientDetailRow row, string declareAs, bool splitCategory)
        {
            var include = false;
            if (row.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name && row.Parent == null)
            {
                if (declareAs == LayoutComponentDeclareAs.DeclarationIngredients.Name || (declareAs != LayoutComponentDeclareAs.DeclarationCategories.Name && splitCategory) ||
                    (declareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name && splitCategory == false))
                {
                    include = true;
                }
            }
            else if (row.MaterialTypeName == BestmixDomainType.DeclarationCategory.Name)
            {
                if (declareAs != LayoutComponentDeclareAs.DeclarationIngredients.Name)
                {
                    include = true;
                }
            }
            else if (row.MaterialTypeName == BestmixDomainType.DeclarationIngredient.Name && row.DeclarationCategoryId.HasValue)
            {
                if (splitCategory || declareAs == LayoutComponentDeclareAs.DeclarationIngredients.Name)
                {
                    include = true;
                }
            }
            else if (declareAs == LayoutComponentDeclareAs.DeclarationIngredientsAndCategories.Name && row.Parent is not null)
            {
                include = true;
            }
            else if (row.VisualMaterialId.HasValue)
            {
                include = true;
            }

            return include;
        }

        /// <summary>
        /// Turns rows into solver constraints by left-joining them with the component's detail
        /// settings on DomainKey. A row is kept when it has a settings row, is water, or has a
        /// nonzero hydrate correction, and a row with several settings rows yields one constraint
        /// for each. Bounds come from the settings row and are null without one; priorities fall
        /// back to an empty list. The description is built lazily through a callback.
        /// </summary>
        public static List<DeclarationConstraint> CreateDeclarationConstraints(LabelingComponentSettingsIngredientDetailsValue labelingComponentSettingsIngredientDetailsValue,
            List<LabelingListOfIngredientDetailRow> rows)
        {
            var recalculateToHundred = labelingComponentSettingsIngredientDetailsValue.Details.RecalculateToHundred;
            // HierarchicalId must be unique across rows, since ToDictionary throws on duplicates.
            var rowsDic = rows.ToDictionary(x => x.HierarchicalId);
            return rows.GroupJoin(labelingComponentSettingsIngredientDetailsValue.Details.DetailRows, row => row.DomainKey, detailRow => detailRow.DomainKey,
                    (row, leftJoined) => new {row, leftJoined})
                .SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, detailRow) => new {a, detailRow})
                .Where(a => a.detailRow != null || a.a.row.Water || a.a.row.MaterialsParticipationHydrateCorrection.Values.Any(x => x != 0d))
                .Select(a => new DeclarationConstraint(
                    a.a.row.DomainKey,
                    a.a.row.Parent is not null,
                    a.a.row.MaterialsParticipationNonRehydrated,
                    a.a.row.MaterialsParticipationRehydrated,
                    a.a.row.MaterialsParticipationHydrateCorrection,
                    a.a.row.Water,
                    a.a.row.ParticipatesInAmountRehydrated,
                    a.detailRow?.Minimum,
                    a.detailRow?.Maximum,
                    a.detailRow?.NonWaterMinimum,
                    a.detailRow?.NonWaterMaximum,
                    recalculateToHundred,
                    RecalculateToHundredKey(rowsDic, a.a.row),
                    a.detailRow?.Priorities ?? new List<LabelingListOfIngredientDetailPriorityRow>(),
                    () => labelingComponentSettingsIngredientDetailsValue.GetConstraintDetailInfo() + ", " + a.detailRow?.GetConstraintDetailInfo()
                    ))
                .ToList();
        }

        /// <summary>
        /// Walks up from the row through ParentHierarchicalId until it reaches a top-level row or
        /// an ancestor marked Recalculate, and returns that row's first rehydrated participation
        /// key. A row with no parent returns its own first key. An ancestor id with no matching row
        /// gives null. The starting row's own Recalculate flag is not checked.
        /// </summary>
        private static string RecalculateToHundredKey(Dictionary<string, LabelingListOfIngredientDetailRow> rowsDic, LabelingListOfIngredientDetailRow row)
        {
            while (row.ParentHierarchicalId is var rowParentHierarchicalId && rowParentHierarchicalId != null)
            {
                row = rowsDic.GetValueForKey(rowParentHierarchicalId);
                if (row == null || row.Recalculate)
                {
                    break;
                }
            }

            return row?.MaterialsParticipationRehydrated.Keys.FirstOrDefault();
        }
    }
}
