/*
 * Moves a chosen set of materials out of one formula into the sub-recipe passed in the argument,
 * and puts a single recipe material in their place. The source formula is either the entity or one
 * of its included sub-formulas. In replace mode the chosen materials' constraints, composition
 * rows, material infos and scrap values move across unchanged. In merge mode each chosen material
 * is itself a sub-formula, and their contents are combined, weighted by each one's share of the
 * source formula's absolute amount. Main material constraints and infos on the entity are
 * redirected or removed, the sub-recipe joins the entity's included sub-recipes, and a fixed chain
 * of helpers recalculates amounts, analysis, prices, enzymes and equations before the sub-recipe
 * is saved and given a workflow status.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Attributes;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaReplaceOrMergeMaterialsWithSubRecipe", false)]
    public class FormulaReplaceOrMergeMaterialsWithSubRecipe : BestmixSharedFunctionExecutor<Formula>
    {
        /// <summary>
        /// Entity is the formula being edited, and every change below is made on it or on the
        /// argument's sub-recipe. Returns a failed response when the sub-recipe is already included
        /// or its materials are rejected. Otherwise returns Ok, carrying whether the evaluation
        /// equation should run.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // The argument arrives as JSON in the function argument and is deserialized before any
            // check runs.
            var customArg = args.Json.FromJson<FormulaReplaceOrMergeMaterialsWithSubRecipeArg>();

            RequireCondition(customArg != null, $"{nameof(FormulaReplaceOrMergeMaterialsWithSubRecipeArg)} may not be null");

            var isMerge = customArg.IsMerge;

            RequireCondition(customArg.SubRecipe != null, $"{nameof(customArg.SubRecipe)} may not be null");
            RequireCondition(customArg.FormulaMaterialsArg != null, $"{nameof(customArg.FormulaMaterialsArg)} may not be null");

            // Each selected material carries the typed id of the formula it sits in. Collecting
            // the distinct ids lets the next two checks demand exactly one source formula: two
            // materials from the same sub-recipe give one id, while one from the main formula and
            // one from a sub-recipe give two and are rejected.
            var formulaTypedIds = customArg.FormulaMaterialsArg.Materials.Select(x => x.MaterialParentFormulaTypedId).Distinct().ToList();

            RequireCondition(formulaTypedIds.Any(), $"{nameof(FormulaReplaceOrMergeMaterialsWithSubRecipeArg.FormulaMaterialsArg)} may not be empty");
            RequireCondition(formulaTypedIds.Count == 1, "All materials must belong to the same recipe");

            // The first material's concentrate flag is used later for the new recipe material and
            // its composition row; the check below makes it hold for every selected material.
            var isConcentrate = customArg.FormulaMaterialsArg.Materials.First().IsConcentrate;

            RequireCondition(customArg.FormulaMaterialsArg.Materials.All(x => x.IsConcentrate == isConcentrate), "All selected materials must be either base or concentrate");

            // Reset composition, material constraints and material infos of the subrecipe

            customArg.SubRecipe.FormulaMaterialConstraints.Clear();
            customArg.SubRecipe.FormulaComposition.Clear();
            customArg.SubRecipe.FormulaMaterialInfos.Clear();
            customArg.SubRecipe.FormulaMainMaterialConstraints.Clear();
            customArg.SubRecipe.InternalMaterialConstraints.Clear();
            customArg.SubRecipe.ExternalMaterialConstraints.Clear();
            customArg.SubRecipe.MainMaterialInfos.Clear();
            customArg.SubRecipe.MaterialScrapValues.Clear();

            // This duplicate check runs after the sub-recipe's collections have been cleared but
            // before anything on the entity changes. It fails when an included sub-recipe has the
            // same domain key, or when the entity is itself a Recipe with that key.
            var subRecipeDomainKey = customArg.SubRecipe.DomainKey;
            if (Entity.IncludedSubRecipes.Any(x => Equals(x.DomainKey, subRecipeDomainKey))
                || Entity is Recipe && Equals(Entity.DomainKey, subRecipeDomainKey))
            {
                return FunctionResponse.Fail(BestmixToken.ErrMsg_RecipeAlreadyExists);
            }

            // Set parent recipeIds on materials with IsRecipeBase true
            customArg.FormulaMaterialsArg.Materials.Where(x => x.MaterialTypedId.IsRecipeBase()).ForEach(x =>
            {
                // For selected materials that are recipes and whose included copy has a nonzero
                // CloneFromId, the material's id is rewritten to that CloneFromId. The typed id is
                // mutated in place, so every later join, lookup and removal set sees the rewritten
                // id.
                var fc = Entity.GetSelfOrSubFormula(x.MaterialTypedId);

                if (fc.CloneFromId != 0)
                {
                    x.MaterialTypedId.Id = fc.CloneFromId;
                }
            });

            customArg.FormulaMaterialsArg.Materials.ForEach(x =>
            {
                // Same rewrite for the id of the formula each material sits in, so lookups of the
                // source formula further down also use the non-clone id.
                var fc = Entity.GetSelfOrSubFormula(x.MaterialParentFormulaTypedId);

                if (fc.CloneFromId != 0)
                {
                    x.MaterialParentFormulaTypedId.Id = fc.CloneFromId;
                }
            });

            var createRelatedRecipesHelper = CreateRelatedFormulasHelper.Create(BusinessServices);
            // Runs on the entity after both id rewrites above, so the selected materials and the
            // entity's formulas are handled together.
            createRelatedRecipesHelper.ChangeAllClonesToBase(Entity, Entity);

            // The single source formula id checked above; selfOrSubRecipe is that formula, either
            // the entity itself or one of its included sub-formulas.
            var formulaTypedId = formulaTypedIds.First();

            FormulaHelper formulaHelper = new FormulaHelper(BusinessServices);

            FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper = new(BusinessServices, formulaHelper);

            var selfOrSubRecipe = Entity.GetSelfOrSubFormula(formulaTypedId);

            var subRecipesToMerge = new List<RecipeBase>();
            if (isMerge)
            {
                // In merge mode each selected material is looked up as a sub-formula of the
                // entity. This list keeps the selection order, which drives the merge loops and
                // the first flag passed to the dosing place move.
                subRecipesToMerge = customArg.FormulaMaterialsArg.Materials.Select(recipeArg => Entity.GetSubFormula(recipeArg.MaterialTypedId)).ToList();
            }

            var materialConstraintsToAdd = new List<MaterialConstraint>();
            // A constraint matches only when both the material id and the concentrate flag equal a
            // selected material's, so base and concentrate constraints of the same material are
            // told apart.
            var materialConstraintsToRemove = selfOrSubRecipe.MaterialConstraints.Join(
                customArg.FormulaMaterialsArg.Materials,
                materialConstraint => new { MaterialTypedId = materialConstraint.MaterialTypedId, materialConstraint.IsConcentrate },
                material => new { MaterialTypedId = material.MaterialTypedId, material.IsConcentrate },
                (materialConstraint, material) => materialConstraint).ToList();

            if (isMerge)
            {
                // In merge mode the sub-recipe gets the constraints of all merged sub-recipes
                // instead of the selected recipe materials' own constraints.
                materialConstraintsToAdd = subRecipesToMerge.SelectMany(subRecipeToMerge => subRecipeToMerge.MaterialConstraints).ToList();

                // When a material is constrained in more than one merged sub-recipe, only the
                // first constraint is kept and all its limits are cleared, so neither sub-recipe's
                // limits are carried across. For example, material M limited 2 to 5 in sub-recipe
                // A and 1 to 3 in sub-recipe B ends up as one constraint with no limits.
                foreach (var constraints in materialConstraintsToAdd.GroupBy(x => x.MaterialTypedId).Where(g => g.Count() > 1))
                {
                    var first = constraints.First();
                    first.VisualRootMaximum = first.VisualRootMinimum = first.VisualUpperLimit = first.VisualLowerLimit = first.VisualMaximum = first.VisualMinimum = first.RootMaximum = first.RootMinimum = first.UpperLimit = first.LowerLimit = first.Maximum = first.Minimum = null;
                    constraints.Skip(1).ToList().ForEach(x => materialConstraintsToAdd.Remove(x));
                }
            }
            else
            {
                // In replace mode the constraints removed from the source formula are the very
                // objects added to the sub-recipe, and they are rewritten in place below.
                materialConstraintsToAdd = materialConstraintsToRemove;
            }

            // When the materials are rejected, the entity's included sub-recipes are updated
            // before returning the failure, because the clone ids were already rewritten above.
            if (!await formulaHelper.CheckValidMaterials(customArg.SubRecipe, Entity.IncludedSubFormulas, materialConstraintsToAdd))
            {
                await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(Entity, null);
                return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddMaterialsInRecipe);
            }

            ListRecipe? listRecipe = null;
            // A sub-recipe with a positive id is looked up through the list-object cache. When it
            // is found, its id is reused and both the entity and the sub-recipe are marked
            // changed; otherwise a new id comes from DetermineNewSubRecipeId.
            if (customArg.SubRecipe.Id > 0)
            {
                await BusinessServices.ListObjectCache.CacheListObjects<ListRecipe>([customArg.SubRecipe.Id]);
                listRecipe = BusinessServices.ListObjectCache.Get<ListRecipe>(customArg.SubRecipe.Id);
            }
            if (listRecipe != null)
            {
                // Set currentRecipe on dirty to save the grandChildren
                Entity.SetChangedSubFormula(listRecipe.GetTypedId());
                // Set subrecipe on changed for update
                customArg.SubRecipe.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.Changed);
            }
            var newSubRecipeId = listRecipe?.Id ?? FormulaHelper.DetermineNewSubRecipeId(Entity);

            // The new recipe material takes the smallest sequence among the moved constraints, so
            // it sits where the first of them stood: sequences 4, 7 and 9 give 4.
            var sequence = materialConstraintsToAdd.Min(x => x.Sequence);

            // The unit converter and the converted reference value are inputs to the factor
            // computed for each constraint below.
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);

            var convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(Entity);

            if (FormulaCompositionDisplayHelper.IsOnBatchWeight(Entity))
            {
                await new BatchWeightHelper(BusinessServices).VisualizeBatchWeight(customArg.SubRecipe);
            }

            if (materialConstraintsToAdd.Any())
            {
                // Recipe from picklist, criteria list and analyse grid doesn't have an Enzymetype, so we need to set an empty value to filter it from assigned constrains.
                materialConstraintsToAdd.ForEach(x => x.EnzymeTypeName = EnzymeType.Unknown.Name);

                // The ingredients cache is reset because the set of materials on the entity is
                // about to change.
                Entity.IngredientsCache = null;

                // Each moved constraint is rewritten in place and then added to the sub-recipe.
                customArg.SubRecipe.FormulaMaterialConstraints.AddRange(materialConstraintsToAdd.Select(x =>
                {
                    // The calculated subrecipe isn't concentrate, so we set all constraints to IsConcentrate false and reset the constraintTypeName if needed
                    x.IsConcentrate = false;
                    // Concentrate constraint types are mapped to their recipe counterparts, in
                    // line with IsConcentrate being forced to false just above.
                    if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountConcentrate.Name)
                    {
                        x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
                    }
                    if (x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name)
                    {
                        x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name;
                    }

                    // The constraints on calculated subrecipe are visual, but financial calculations need the raw values (without 100 factor for absolute recipes)
                    // we need to set the factor to 1 on percentual recipes
                    var factor100 = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(Entity,
                        customArg.SubRecipe,
                        x.ConstraintType,
                        convertReferenceValueFromBase,
                        unitConverterComposition
                        // we don't need WeightFactorPerGramActive for the raw constraint values
                        );

                    // The constraints on calculated subrecipe are visual, but financial calculations need the raw values (without 100 factor for absolute recipes)
                    x.Minimum = x.VisualMinimum / factor100;
                    // Each raw value is its visual value divided by the factor; for example, a
                    // factor of 100 turns a visual minimum of 25 into a raw minimum of 0.25. Null
                    // visual values stay null.
                    x.Maximum = x.VisualMaximum / factor100;
                    x.LowerLimit = x.VisualLowerLimit / factor100;
                    x.UpperLimit = x.VisualUpperLimit / factor100;
                    x.RootMinimum = x.VisualRootMinimum / factor100;
                    x.RootMaximum = x.VisualRootMaximum / factor100;

                    // Decides which main material constraint on the entity, if any, stands for
                    // this material in the new sub-recipe.
                    MainMaterialConstraint? mainMaterialConstraintOnParent = null;
                    if (isMerge)
                    {
                        // Lists the merged sub-recipes that constrain this material. A main
                        // constraint on the entity is looked up, keyed by the material and that
                        // sub-recipe, only when exactly one does. With two or more, none is looked
                        // up, and one may be created below.
                        var subRecipesWithConstraintToMerge = subRecipesToMerge.SelectMany(y => y.MaterialConstraints.Where(z => z.MaterialTypedId == x.MaterialTypedId), (formula, materialConstraint) => formula).ToList();

                        if (subRecipesWithConstraintToMerge.Count == 1)
                        {
                            mainMaterialConstraintOnParent = Entity.MainMaterialConstraints.GetByDomainKey(new MainMaterialConstraint(x.MaterialTypeName, x.Id, x.IsConcentrate, subRecipesWithConstraintToMerge.First().MaterialTypeName, subRecipesWithConstraintToMerge.First().Id).DomainKey);
                        }
                    }
                    else
                    {
                        // In replace mode there is no main constraint when the source formula is
                        // the main formula; otherwise it is looked up by the material and the
                        // source formula's typed id.
                        mainMaterialConstraintOnParent = FormulaHelper.IsMainFormula(Entity, selfOrSubRecipe)
                        ? null
                        : Entity.MainMaterialConstraints.GetByDomainKey(new MainMaterialConstraint(x.MaterialTypeName, x.Id, x.IsConcentrate, formulaTypedId.DomainTypeName, formulaTypedId.Id).DomainKey);
                    }

                    // An existing main constraint is repointed to the new sub-recipe id, which is
                    // already known even though the sub-recipe's own Id is set only later.
                    if (mainMaterialConstraintOnParent != null)
                    {
                        // SubRecipeId haven't been set yet, so we can set it on the select
                        mainMaterialConstraintOnParent.FormulaId = newSubRecipeId;
                    }
                    else if (BestmixFormulaMaterialConstraintTypeExt.IsMainConstraint(x.ConstraintType))
                    {
                        // constraints have been divided by 100 for calculation, for the constraint collection we need the 100 factor back
                        factor100 = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(Entity,
                            customArg.SubRecipe,
                            x.ConstraintType,
                            convertReferenceValueFromBase,
                            unitConverterComposition
                            );

                        // When no main constraint exists and the constraint type is a main one, a
                        // new main constraint is created on the entity from the raw values just
                        // computed, keyed to the new sub-recipe as a Recipe.
                        mainMaterialConstraintOnParent = new MainMaterialConstraint(x.MaterialTypeName, x.Id, x.IsConcentrate, BestmixDomainType.Recipe.Name, newSubRecipeId)
                        {
                            ConstraintTypeName = x.ConstraintTypeName,
                            Minimum = x.Minimum,
                            Maximum = x.Maximum,
                            LowerLimit = x.LowerLimit,
                            UpperLimit = x.UpperLimit,
                            RootMinimum = x.RootMinimum,
                            RootMaximum = x.RootMaximum
                        };

                        Entity.MainMaterialConstraints.Add(mainMaterialConstraintOnParent);
                    }

                    // Once the entity holds a main constraint for this material, every raw and
                    // visual limit on the sub-recipe's own constraint is cleared.
                    if (mainMaterialConstraintOnParent != null)
                    {
                        // set the visual values to null, because they will be calculated.
                        x.Minimum = x.Maximum = x.LowerLimit = x.UpperLimit = x.RootMinimum = x.RootMaximum = x.VisualMinimum = x.VisualMaximum = x.VisualLowerLimit = x.VisualUpperLimit = x.VisualRootMinimum = x.VisualRootMaximum = null;
                        // leave the FormulaId and Sequence, because they will be set for the right subrecipes
                    }
                    return x;
                }));

                // The first moved constraint marked as floater becomes the sub-recipe's floater,
                // carrying its id, type name and concentrate flag.
                var floaterConstraint = materialConstraintsToAdd.FirstOrDefault(x => x.IsFloater);

                if (floaterConstraint != null)
                {
                    customArg.SubRecipe.FormulaFloaterId = floaterConstraint.Id;
                    customArg.SubRecipe.FormulaFloaterTypeName = floaterConstraint.MaterialTypeName;
                    customArg.SubRecipe.FormulaFloaterIsConcentrate = floaterConstraint.IsConcentrate;
                }
            }

            // Starts from the selected materials that are recipes; their main material infos are
            // dropped below.
            var removeIncludedFormulas = new HashSet<NorrorelTypedId>(
            customArg.FormulaMaterialsArg.Materials
                .Where(x => x.MaterialTypedId.IsRecipeBase())
                .Select(x => x.MaterialTypedId)
            );

            // The list grows while it is walked, so nested recipes are visited too. Because
            // HashSet.Add returns false for an id already seen, each recipe is added once and a
            // recipe reached twice is not walked again. For example, selecting R1 that contains R2
            // that contains R3 yields the set R1, R2, R3.
            var stack = removeIncludedFormulas.ToList();
            for (int i = 0; i < stack.Count; i++)
            {
                foreach (var constraint in Entity.GetSelfOrSubFormula(stack[i]).MaterialConstraints.Where(x => x.IsRecipeBase))
                {
                    if (removeIncludedFormulas.Add(constraint.MaterialTypedId))
                    {
                        stack.Add(constraint.MaterialTypedId);
                    }
                }
            }

            // Main material infos belonging to any formula in that set are removed from the
            // entity.
            Entity.MainMaterialInfos.RemoveAll(x => removeIncludedFormulas.Contains(x.FormulaTypedId));

            var mainMaterialInfos = new List<MainMaterialInfo>();

            foreach (var material in customArg.FormulaMaterialsArg.Materials)
            {
                // The info key uses the source formula's id only when the material sits in a
                // sub-formula that isn't a concentrate. For a material on the entity itself, or in
                // a concentrate sub-formula, the formula part of the key is null.
                var formulaId = material.MaterialParentFormulaTypedId != Entity.GetTypedId() ? material.MaterialParentFormulaTypedId.Id : (int?)null;

                if (Entity.GetSelfOrSubFormula(material.MaterialParentFormulaTypedId).IsConcentrate)
                {
                    formulaId = null;
                }

                string? mainRecipeTypeName = formulaId != null ? material.MaterialParentFormulaTypedId.DomainTypeName : null;

                var domainKey = new MainMaterialInfo(material.MaterialTypedId.DomainTypeName, material.MaterialTypedId.Id, material.IsConcentrate, mainRecipeTypeName, formulaId).DomainKey;
                // Only infos that exist on the entity are collected; they are removed together
                // afterwards.
                if (Entity.MainMaterialInfos.GetByDomainKey(domainKey) is { } mainMaterialInfo)
                {
                    mainMaterialInfos.Add(mainMaterialInfo);
                }
            }

            Entity.MainMaterialInfos.RemoveRange(mainMaterialInfos);

            customArg.SubRecipe.FormulaComposition.ForEach(x => x.IsConcentrate = false);

            // The sub-recipe takes its id only now, after the constraint loop used newSubRecipeId
            // directly.
            customArg.SubRecipe.Id = newSubRecipeId;

            FormulaDimensionHelper formulaDimensionHelper = new(BusinessServices);

            // When a dimension is applied, the analysis and composition move into it and the
            // sub-recipe gets fresh empty collections. Material and nutrient constraints move too,
            // but only when the matching Use flag is set.
            await formulaDimensionHelper.ApplyFormulaDimensionFromWds(customArg.SubRecipe);

            if (customArg.SubRecipe.FormulaDimension is not null)
            {
                customArg.SubRecipe.FormulaDimension.Analysis = customArg.SubRecipe.FormulaAnalysis;
                customArg.SubRecipe.FormulaAnalysis = new AnalysisValueCollection();

                customArg.SubRecipe.FormulaDimension.Composition = customArg.SubRecipe.FormulaComposition;
                customArg.SubRecipe.FormulaComposition = new CompositionValueCollection();

                if (customArg.SubRecipe.UseDimensionMaterialConstraints)
                {
                    customArg.SubRecipe.FormulaDimension.MaterialConstraints = customArg.SubRecipe.FormulaMaterialConstraints;
                    customArg.SubRecipe.FormulaMaterialConstraints = new MaterialConstraintCollection();
                }

                if (customArg.SubRecipe.UseDimensionNutrientConstraints)
                {
                    customArg.SubRecipe.FormulaDimension.NutrientConstraints = customArg.SubRecipe.FormulaNutrientConstraints;
                    customArg.SubRecipe.FormulaNutrientConstraints = new NutrientConstraintCollection();
                }
            }

            var sharedFormulaHelper = new SharedFormulaHelper(ApplicationSettings);
            sharedFormulaHelper.CleanupReferenceNutrientConstraints(customArg.SubRecipe, false);

            // Resequences the sub-recipe's constraints after they were added with their original
            // sequences.
            formulaHelper.SetMaterialConstraintsSequence(customArg.SubRecipe);

            // The sub-recipe is added to the entity before the default constraint type is checked
            // and the recipe material is built.
            Entity.IncludedSubRecipes.Add(customArg.SubRecipe);

            var constraintType = formulaHelper.CheckDefaultConstraintTypeName(customArg.DefaultConstraintTypeName, Entity, isConcentrate, selfOrSubRecipe);

            // The replacement recipe material in the source formula is used if any moved
            // constraint was used, and it takes the smallest sequence found above.
            var materialConstraint = new MaterialConstraint(BestmixDomainType.Recipe.Name, newSubRecipeId, isConcentrate)
            {
                Use = materialConstraintsToAdd.Any(x => x.Use),
                Sequence = sequence,
                ConstraintTypeName = constraintType
            };

            // The new constraint is added before the matched ones are removed, so the source
            // formula gains the recipe material as it loses the selected materials.
            selfOrSubRecipe.MaterialConstraints.Add(materialConstraint);

            selfOrSubRecipe.MaterialConstraints.RemoveRange(materialConstraintsToRemove);

            Entity.SetChangedSubFormula(selfOrSubRecipe.GetTypedId());

            var compositionsToMerge = new List<CompositionValue>();
            // Composition rows are matched the same way as constraints, on material id plus
            // concentrate flag.
            var compositionToRemove = selfOrSubRecipe.Composition.Join(customArg.FormulaMaterialsArg.Materials,
                compositionValue => new { MaterialTypedId = compositionValue.MaterialTypedId, compositionValue.IsConcentrate },
                material => new { MaterialTypedId = material.MaterialTypedId, material.IsConcentrate },
                (compositionValue, material) => compositionValue).ToList();
            double? totalAmountAbsolute = 0;

            if (isMerge)
            {
                // isParentAbsoluteRecipe tests the argument's sub-recipe. isAbsoluteRecipe
                // requires both it and the source formula to be absolute (recipe or ration);
                // isPercentualRecipe requires the source formula to be percentual and the
                // sub-recipe absolute.
                var isParentAbsoluteRecipe = customArg.SubRecipe.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name;
                var isAbsoluteRecipe = (selfOrSubRecipe.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name
                                       || selfOrSubRecipe.DomainSubTypeName == BestmixRationSubType.AbsoluteRation.Name) && isParentAbsoluteRecipe;
                var isPercentualRecipe = (selfOrSubRecipe.DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name
                                         || selfOrSubRecipe.DomainSubTypeName == BestmixRationSubType.PercentualRation.Name) && isParentAbsoluteRecipe;
                var dosingPlacesToMove = new HashSet<int>();

                // We need to loop the materials before the main loop, so we know the total amount
                foreach (var compositionValue in selfOrSubRecipe.Composition.Where(x => x.IsRecipeBase))
                {
                    // Sums the absolute amounts of the source rows that are merged sub-recipes,
                    // treating null as 0: rows of 30 and 20 give 50.
                    if (subRecipesToMerge.FirstOrDefault(x => x.GetTypedId() == compositionValue.MaterialTypedId) != null)
                    {
                        totalAmountAbsolute = totalAmountAbsolute + (compositionValue.AmountAbsolute ?? 0);
                    }
                }

                var first = true;

                foreach (var subRecipeToMerge in subRecipesToMerge)
                {
                    var subRecipeIsAbsolute = subRecipeToMerge.DomainSubTypeName == BestmixRecipeSubType.AbsoluteRecipe.Name;

                    var weightInRecipe = selfOrSubRecipe.Composition.FirstOrDefault(x => x.MaterialTypedId == subRecipeToMerge.GetTypedId()).AmountAbsolute;

                    // Scale for merged amounts: the total when absolute, the total times 100 when
                    // percentual, otherwise 1. With a total of 50 these give 50, 5000 and 1.
                    var subRecipeAmountFactor = !isAbsoluteRecipe ? isPercentualRecipe ? totalAmountAbsolute * 100 : 1 : totalAmountAbsolute;

                    dosingPlacesToMove.Clear();
                    foreach (var compositionValue in subRecipeToMerge.Composition)
                    {
                        var visualAmountAbsolute = compositionValue.AmountAbsolute;
                        if (subRecipeIsAbsolute)
                        {
                            // For an absolute sub-recipe, the visual percentage divided by 100 is
                            // used as the material's fraction instead of its absolute amount.
                            visualAmountAbsolute = compositionValue.VisualAmountPercentage / 100;
                        }

                        // Rows are keyed by material id alone, so a material already added from an
                        // earlier sub-recipe accumulates into that row instead of getting a second
                        // one.
                        var oldCompositionValue = compositionsToMerge.SingleOrDefault(x => x.MaterialTypedId == compositionValue.MaterialTypedId);

                        // Weights the material's fraction by this sub-recipe's share of the total.
                        // Example: sub-recipe A weighs 30 of a total of 50 and holds 0.4 of
                        // material M, giving 0.4 × 0.6 = 0.24; with the absolute factor of 50 this
                        // becomes 12, the same as 0.4 × 30.
                        var percent = visualAmountAbsolute * (weightInRecipe / totalAmountAbsolute);

                        var visualWeightInMaterial = percent * subRecipeAmountFactor;

                        // A null amount, or NaN such as a zero weight over a zero total, counts as
                        // 0.
                        if (visualWeightInMaterial == null || double.IsNaN(visualWeightInMaterial.Value))
                        {
                            visualWeightInMaterial = 0;
                        }

                        if (oldCompositionValue != null)
                        {
                            oldCompositionValue.AmountAbsolute += visualWeightInMaterial;
                        }
                        else
                        {
                            var compositionToAdd = new CompositionValue(compositionValue.MaterialTypedId, compositionValue.IsConcentrate)
                            {
                                AmountBaseName = compositionValue.AmountBaseName,
                                AmountAbsolute = visualWeightInMaterial,
                                ConstraintTypeName = constraintType
                            };

                            compositionsToMerge.Add(compositionToAdd);

                            // When there are more subrecipes there are absolute and percentual added towards the recipe, because the composition of only 1 material can be saved.
                            // Only 1 of the recipes has the saved reference values because the cannot be the same with to recipes
                            if (subRecipesToMerge.Count == 1)
                            {
                                compositionToAdd.ReplaceReferenceValues(compositionValue);
                            }

                            if (compositionValue.IsIngredient)
                            {
                                // Only ingredients that got a new row are collected for moving
                                // their dosing places.
                                dosingPlacesToMove.Add(compositionValue.Id);
                            }
                        }
                    }

                    // The first flag is true only for the first merged sub-recipe.
                    DosingPlaceHelper.MoveDosingPlaces(subRecipeToMerge, customArg.SubRecipe, dosingPlacesToMove, false, first);
                    first = false;
                }
            }
            else
            {
                // In replace mode the rows moved to the sub-recipe are the rows matched for
                // removal from the source formula.
                compositionsToMerge = compositionToRemove;
                // When the subrecipe is used as is, we want to keep the DosingPlaces where they are. We need to set the WithoutDosingPlace
                // flag of the subrecipe to true and setting parentRecipe and materials to null to indicate that we want to have the dosingPlaces moved
                // when using this recipe (if configured). We're removing all other Materials as well to keep the data clean.
                if (selfOrSubRecipe is RecipeBase parent)
                {
                    var materialIds = compositionsToMerge
                        .Where(x => x.IsIngredient)
                        .Select(x => x.Id)
                        .ToHashSet();

                    DosingPlaceHelper.MoveDosingPlaces(parent, customArg.SubRecipe, materialIds, true);
                }
            }

            if (!isMerge)
            {
                // Adds up the moved rows' amounts. The seed is null, so the first row's amount
                // starts the sum and later nulls count as 0: 10, null and 5 give 15, and an empty
                // list gives null.
                totalAmountAbsolute = compositionsToMerge.Aggregate((double?)null, (sum, t) => (sum != null ? sum + (t.AmountAbsolute ?? 0) : t.AmountAbsolute));
            }

            var isParentPercentual = selfOrSubRecipe.IsPercentual;
            // The new row's amount base follows whether the source formula is percentual.
            var amountBase = (isParentPercentual ? BestmixAmountBase.Percentage : BestmixAmountBase.Absolute).Name;

            // This row stands for the whole sub-recipe in the source formula and carries the total
            // amount.
            var subRecipeCompositionValue = new CompositionValue(BestmixDomainType.Recipe.Name, newSubRecipeId, isConcentrate)
            {
                AmountAbsolute = totalAmountAbsolute,
                AmountBaseName = amountBase,
                ConstraintTypeName = constraintType
            };

            if (isMerge)
            {
                // Reference values are summed from the merged sub-recipes' rows, which are still
                // in the composition because removal happens only further down.
                MergeReferenceValues(subRecipesToMerge, selfOrSubRecipe.Composition, subRecipeCompositionValue);
            }

            selfOrSubRecipe.Composition.Add(subRecipeCompositionValue);

            // In replace mode amounts are divided by the total so they become shares: rows of 10
            // and 30 out of 40 become 0.25 and 0.75. In merge mode they were already scaled, so
            // the factor is 1. Null and zero amounts are kept as they are.
            var amountFactor = isMerge ? 1 : totalAmountAbsolute;
            customArg.SubRecipe.Composition.AddRange(compositionsToMerge.Select(x =>
            {
                // Rows in the sub-recipe are always non-concentrate and on a percentage base,
                // keeping the sequence and active-product flag of the row they come from.
                var compositionValue = new CompositionValue(x.MaterialTypeName, x.Id, false)
                {
                    AmountAbsolute = x.AmountAbsolute is null or 0 ? x.AmountAbsolute : (x.AmountAbsolute / amountFactor),
                    AmountBaseName = BestmixAmountBase.Percentage.Name,
                    Sequence = x.Sequence,
                    IsActiveProduct = x.IsActiveProduct
                };

                compositionValue.ReplaceReferenceValues(x);

                return compositionValue;
            }));

            // The moved rows leave the source formula only after their reference values have been
            // read.
            selfOrSubRecipe.Composition.RemoveRange(compositionToRemove);

            var formulaMaterialInfosToAdd = new List<MaterialInfo>();

            // Material infos are matched on material id plus concentrate flag, like constraints
            // and composition rows.
            var formulaMaterialInfosToRemove = selfOrSubRecipe.FormulaMaterialInfos.Join(customArg.FormulaMaterialsArg.Materials,
                formulaMaterialInfo => new { MaterialTypedId = formulaMaterialInfo.MaterialTypedId, formulaMaterialInfo.IsConcentrate },
                material => new { MaterialTypedId = material.MaterialTypedId, material.IsConcentrate },
                (formulaMaterialInfo, material) => formulaMaterialInfo).ToList();

            if (isMerge)
            {
                formulaMaterialInfosToAdd = subRecipesToMerge.SelectMany(
                x => x.FormulaMaterialInfos
                ).ToList();

                // Unlike constraints, a material info found in more than one merged sub-recipe is
                // dropped entirely, every copy included, rather than keeping the first.
                formulaMaterialInfosToAdd.GroupBy(x => x.MaterialTypedId).Where(g => g.Count() > 1).SelectMany(x => x).ToList().ForEach(x => formulaMaterialInfosToAdd.Remove(x));
            }
            else
            {
                formulaMaterialInfosToAdd = formulaMaterialInfosToRemove;
            }

            customArg.SubRecipe.FormulaMaterialInfos.AddRange(formulaMaterialInfosToAdd);
            selfOrSubRecipe.FormulaMaterialInfos.RemoveRange(formulaMaterialInfosToRemove);

            // Scrap values are moved only when the entity is a RecipeBase, and they are matched on
            // material id alone.
            if (Entity is RecipeBase currentRecipe)
            {
                var materialScrapToAdd = new List<MaterialScrapValue>();

                var materialScrapToRemove = selfOrSubRecipe.MaterialScrapValues.Join(customArg.FormulaMaterialsArg.Materials,
                materialScrap => new { MaterialTypedId = materialScrap.MaterialTypedId },
                material => new { MaterialTypedId = material.MaterialTypedId },
                (materialScrap, material) => materialScrap).ToList();

                if (isMerge)
                {
                    materialScrapToAdd = subRecipesToMerge.SelectMany(
                x => x.MaterialScrapValues
                ).ToList();

                    // As with infos, scrap values that appear in more than one merged sub-recipe
                    // are all dropped.
                    materialScrapToAdd.GroupBy(x => x.MaterialTypedId).Where(g => g.Count() > 1).SelectMany(x => x).ToList().ForEach(x => materialScrapToAdd.Remove(x));
                }
                else
                {
                    materialScrapToAdd = materialScrapToRemove;
                }

                customArg.SubRecipe.MaterialScrapValues.AddRange(materialScrapToAdd);
                selfOrSubRecipe.MaterialScrapValues.RemoveRange(materialScrapToRemove);
            }

            // Resequences the source formula after the recipe material was added and the selected
            // materials were removed.
            formulaHelper.SetMaterialConstraintsSequence(selfOrSubRecipe);

            // Included sub-recipes and related data are refreshed first, so the formula cache read
            // next reflects the new structure.
            await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(Entity, null);

            await formulaHelper.RefreshFormulaRelatedData(Entity, true, true);

            var formulaCache = Entity.FormulaRelatedData.FormulaCache;

            // We need to set the EvaporationFactor to 1, otherwise there are some issues with saving the recipe
            customArg.SubRecipe.EvaporationFactor = 1;

            await formulaHelper.SetEvaporationFactor(Entity, Entity, formulaCache);

            // The amount and visual amount calculations run in this order on the entity and its
            // sub-recipes, after the evaporation factor has been set.
            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);

            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, formulaCache);

            await formulaCalculateCompositionAmountsHelper.CalculateAmounts(Entity);

            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity, null);

            FormulaCalculateProductionPropertiesHelper formulaCalculateProductionPropertiesHelper
                = new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);

            // Production parameters come from the entity only when it is a RecipeBase; otherwise
            // null is passed.
            await formulaCalculateProductionPropertiesHelper.CalculateRoundedWeights(
                ((Entity as RecipeBase)?.ApplyProductionParameters), false
            );

            await formulaHelper.CalculateAnalysis(Entity, formulaCache, FormulaHelper.CalculateAnalysisMode.Needed);

            // The sub-recipe is given the entity's included sub-products and sub-recipes only for
            // the absolute amount and consolidated composition calculation, then emptied again.
            customArg.SubRecipe.IncludedSubProducts.AddRange(Entity.IncludedSubProducts);
            customArg.SubRecipe.IncludedSubRecipes.AddRange(Entity.IncludedSubRecipes);

            await formulaCalculateCompositionAmountsHelper.CalculateAmountsAbsolute(customArg.SubRecipe);
            ConsolidatedCompositionHelper.CalculateConsolidatedCompositionForRecipeOrRation(customArg.SubRecipe);

            customArg.SubRecipe.IncludedSubProducts.Clear();
            customArg.SubRecipe.IncludedSubRecipes.Clear();

            var recipeCalculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);

            // Price data is updated before prices are calculated.
            await recipeCalculatePricesHelper.UpdatePriceData(Entity);

            await recipeCalculatePricesHelper.CalculatePrices(Entity);

            await formulaHelper.ApplyProductionProperties(Entity);

            // Visual amounts are recalculated after production properties are applied, but only
            // when rounding is used as step value or the threshold as production minimum.
            if (formulaHelper.UseRoundingFactorAsStepValue(Entity, Entity)
                || formulaHelper.UseThresholdAsProductionMinimum(Entity, Entity))
            {
                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);

                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, formulaCache);

                await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity, null);
            }

            await formulaHelper.ApplyEnzymes(Entity, formulaCache);

            // The entity's optimization is marked invalid after its materials have changed.
            formulaHelper.SetOptimizationInvalid(Entity, null);

            await formulaHelper.RunEquations(Entity, customArg.AutomaticRunEvaluationEquation, customArg.AutomaticRunFinancialEquation);

            var formulaSaveIncludedSubRecipesHelper = FormulaSaveIncludedSubRecipesHelper.CreateInstance(BusinessServices, Permissions);
            // The sub-recipe is saved only after all recalculations on the entity have run.
            await formulaSaveIncludedSubRecipesHelper.SaveIncludedRecipe(Entity, customArg.SubRecipe);

            // The result reports that the evaluation equation should run only when the entity has
            // one and the argument asks for it.
            var runEvaluationEquation = Entity.EvaluationEquationId != null && customArg.AutomaticRunEvaluationEquation;

            // A sub-recipe without a workflow gets the applicable one. Its status is taken from
            // the workflow step with the lowest sequence, or from the final-step status when the
            // workflow has no steps.
            if (customArg.SubRecipe.WorkflowId == null)
            {
                var domainObjects = (await BusinessServices.DomainObjectCache.Cache<Workflow>()).ToList();
                var isEmptyAsEmpty = ApplicationSettings.QueryEmptyValues == BestmixQueryEmptyValuesAs.AsEmpty;

                var currentWorkflow = WorkflowHelper.GetApplicableWorkflow(customArg.SubRecipe, domainObjects, isEmptyAsEmpty);
                if (currentWorkflow != null)
                {
                    customArg.SubRecipe.WorkflowId = currentWorkflow.Id;
                    if (currentWorkflow.WorkflowSteps.Any())
                    {
                        customArg.SubRecipe.StatusId = currentWorkflow.WorkflowSteps.OrderBy(x => x.Sequence).FirstOrDefault().StatusId;
                    }
                    else
                    {
                        customArg.SubRecipe.StatusId = currentWorkflow.WorkflowSettings.FinalStepStatusId;
                    }
                }
            }

            // Scrap materials missing on the entity are filled in after the move.
            FormulaScrapHelper.FillMissingScrapMaterials(Entity);

            return FunctionResponse.Ok(new ExecutedFormulaFunctionResult(runEvaluationEquation));
        }

        /// <summary>
        /// Sets each reference field of the new recipe row to the sum of that field over the source
        /// formula's rows for the merged sub-recipes.
        /// </summary>
        private void MergeReferenceValues(List<RecipeBase> subRecipesToMerge, CompositionValueCollection composition, CompositionValue targetCompositionValue)
        {
            var subRecipesIds = subRecipesToMerge.Select(x => x.GetTypedId()).ToHashSet();
            var relevantComposition = composition.Where(x => subRecipesIds.Contains(x.MaterialTypedId)).ToList();

            targetCompositionValue.ReferenceAmountAbsoluteMain = Sum(relevantComposition, x => x.ReferenceAmountAbsoluteMain);
            targetCompositionValue.ReferenceAmountAbsoluteDMMain = Sum(relevantComposition, x => x.ReferenceAmountAbsoluteDMMain);
            targetCompositionValue.ReferenceAmountAbsoluteRefMain = Sum(relevantComposition, x => x.ReferenceAmountAbsoluteRefMain);

            targetCompositionValue.ReferenceAmountPercentage = Sum(relevantComposition, x => x.ReferenceAmountPercentage);
            targetCompositionValue.ReferenceAmountPercentageDM = Sum(relevantComposition, x => x.ReferenceAmountPercentageDM);
            targetCompositionValue.ReferenceAmountPercentageRef = Sum(relevantComposition, x => x.ReferenceAmountPercentageRef);

            targetCompositionValue.ReferenceIngoingWeightSubRecipe = Sum(relevantComposition, x => x.ReferenceIngoingWeightSubRecipe);
            targetCompositionValue.ReferenceIngoingWeightConcentrate = Sum(relevantComposition, x => x.ReferenceIngoingWeightConcentrate);
            targetCompositionValue.ReferencePercentConcentrate = Sum(relevantComposition, x => x.ReferencePercentConcentrate);

            targetCompositionValue.ReferenceVisualAmountAbsoluteMain = Sum(relevantComposition, x => x.ReferenceVisualAmountAbsoluteMain);
            targetCompositionValue.ReferenceVisualAmountAbsoluteDMMain = Sum(relevantComposition, x => x.ReferenceVisualAmountAbsoluteDMMain);
            targetCompositionValue.ReferenceVisualAmountAbsoluteRefMain = Sum(relevantComposition, x => x.ReferenceVisualAmountAbsoluteRefMain);

            targetCompositionValue.ReferenceVisualAmountPercentageMain = Sum(relevantComposition, x => x.ReferenceVisualAmountPercentageMain);
            targetCompositionValue.ReferenceVisualAmountPercentage = Sum(relevantComposition, x => x.ReferenceVisualAmountPercentage);
            targetCompositionValue.ReferenceVisualAmountPercentageDMMain = Sum(relevantComposition, x => x.ReferenceVisualAmountPercentageDMMain);
            targetCompositionValue.ReferenceVisualAmountPercentageDM = Sum(relevantComposition, x => x.ReferenceVisualAmountPercentageDM);
            targetCompositionValue.ReferenceVisualAmountPercentageRefMain = Sum(relevantComposition, x => x.ReferenceVisualAmountPercentageRefMain);
            targetCompositionValue.ReferenceVisualAmountPercentageRef = Sum(relevantComposition, x => x.ReferenceVisualAmountPercentageRef);

            targetCompositionValue.ReferenceVisualIngoingWeightSubRecipe = Sum(relevantComposition, x => x.ReferenceVisualIngoingWeightSubRecipe);
            targetCompositionValue.ReferenceVisualIngoingWeightConcentrate = Sum(relevantComposition, x => x.ReferenceVisualIngoingWeightConcentrate);
            targetCompositionValue.ReferenceVisualPercentConcentrate = Sum(relevantComposition, x => x.ReferenceVisualPercentConcentrate);

            targetCompositionValue.ReferenceVisualFeedingRate = Sum(relevantComposition, x => x.ReferenceVisualFeedingRate);
            targetCompositionValue.ReferenceVisualFeedingRateDM = Sum(relevantComposition, x => x.ReferenceVisualFeedingRateDM);

            // Sum skips null values and returns null when none is present: 2, null and 3 give 5,
            // while all nulls give null.
            double? Sum(IEnumerable<CompositionValue> compositionValues, Func<CompositionValue, double?> valueSelector)
            {
                double? sum = null;
                foreach (var compositionValue in compositionValues)
                {
                    var value = valueSelector(compositionValue);
                    if (value.HasValue)
                    {
                        sum = (sum ?? 0) + value.Value;
                    }
                }

                return sum;
            }
        }
    }
}
