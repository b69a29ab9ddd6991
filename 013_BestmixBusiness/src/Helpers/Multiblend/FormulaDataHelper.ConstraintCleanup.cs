/*
 * Clears reference-type and external-sum constraints on formula data, removes constraints that
 * point at materials no longer under a recipe in a main formula's material tree, and computes
 * evaporation factors. Both cleanup entry points feed one routine that works through each formula.
 * For a given type it clears the bounds of nutrient constraints, clears and retypes matching
 * material and consolidated material constraints, and deletes matching main material constraints.
 * Material trees and ingredient analysis caches are looked up per main formula in the
 * dimension-related data, keyed by the main formula's typed id. Formulas for tree nodes are
 * resolved through the shared formulasByTypedId dictionary. SetEvaporationFactor gathers
 * ingredient analysis and the dry matter nutrient id only when a recipe in the tree has an
 * evaporation-till value, then hands off to CalculateEvaporationFactor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers.Multiblend
{
    public sealed partial class FormulaDataHelper
    {
        /// <summary>
        /// Drops a cached ingredient analysis that was built from material constraints when the
        /// Enzymes feature is enabled and the main formula or any formula it includes has a phytase
        /// material constraint. When no usable cache remains, it recomputes the analysis through
        /// GetIngredientAnalysisFromComposition, whose returned list is not used here.
        /// </summary>
        public async Task EnsureIngredientCache(RecipeMultiblend recipeMultiblend, FormulaData mainFormula, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, Dictionary<int, INutrient> nutrientsById)
        {
            var ingredientsAnalysisCache = dimensionFormulaRelatedData.IngredientsCacheByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

            if (ingredientsAnalysisCache != null &&
                ingredientsAnalysisCache.FromMaterialConstraints &&
                _businessServices.Context.Permissions.HasFeature(BestmixFeature.Enzymes))
            {
                var materialTree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
                // Scans the material constraints of the main formula together with the formulas it
                // includes, as resolved from its material tree, and stops at the first phytase
                // constraint.
                var hasPhytase = GetMainWithIncludes(mainFormula, materialTree, formulasByTypedId).SelectMany(x => x.MaterialConstraints).Any(x => x.IsPhytase);

                if (hasPhytase) ingredientsAnalysisCache = null;
            }

            // Null here both when nothing was cached and when the phytase check above dropped the
            // cache.
            if (ingredientsAnalysisCache == null)
            {
                await GetIngredientAnalysisFromComposition(recipeMultiblend, mainFormula, globalFormulaRelatedData, dimensionFormulaRelatedData, formulasByTypedId, nutrientsById);
            }
        }

        /// <summary>
        /// Wraps the single formula in a list so both overloads share the same cleanup path.
        /// </summary>
        public void CleanupReferenceNutrientConstraints(FormulaData formula)
        {
            CleanupReferenceNutrientConstraints(new List<FormulaData> { formula });
        }

        public void CleanupReferenceNutrientConstraints(List<FormulaData> formulas)
        {
            // Nutrient constraints of type OnRef lose their bounds. Consolidated constraints of
            // AbsoluteRef or AmountRefMain become AmountMain. Material constraints of AbsoluteRef,
            // AmountRefRecipe or AmountRef become Amount or AmountRecipe. Main material
            // constraints of AbsoluteRef or AmountRef are removed. A null passed as a second or
            // third name is compared like any other, so it matches constraints whose type name is
            // null.
            CleanupConstraints(formulas, BestmixFormulaNutrientValueType.OnRef.Name, BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name,
                BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain.Name, null, BestmixFormulaMaterialConstraintType.AbsoluteRef.Name,
                BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name, BestmixFormulaMaterialConstraintType.AmountRef.Name, BestmixFormulaMaterialConstraintType.AbsoluteRef.Name, BestmixFormulaMaterialConstraintType.AmountRef.Name, null);
        }

        /// <summary>
        /// Applies up to four cleanups to each formula that has a Model, in this order: nutrient,
        /// consolidated material, material, main material. A null first name for a group skips that
        /// whole group, while the second and third names only add alternatives to the first.
        /// </summary>
        private void CleanupConstraints(List<FormulaData> formulas, string nutrientConstraintTypeName, string consolidatedMaterialConstraintTypeName1, string consolidatedMaterialConstraintTypeName2, string consolidatedMaterialConstraintTypeName3,
            string materialConstraintTypeName1, string materialConstraintTypeName2, string materialConstraintTypeName3, string mainMaterialConstraintTypeName1, string mainMaterialConstraintTypeName2, string mainMaterialConstraintTypeName3)
        {
            // Formulas without a Model are skipped without error.
            foreach (var formula in formulas.Where(x => x.Model != null))
            {
                if (nutrientConstraintTypeName != null)
                {
                    // The same type name is cleared in the regular, basis and concentrate nutrient
                    // constraint collections.
                    CleanupInNutrientConstraints(formula.NutrientConstraints, nutrientConstraintTypeName);

                    CleanupInNutrientConstraints(formula.BasisNutrientConstraints, nutrientConstraintTypeName);

                    CleanupInNutrientConstraints(formula.ConcentrateNutrientConstraints, nutrientConstraintTypeName);
                }

                if (consolidatedMaterialConstraintTypeName1 != null)
                {
                    CleanupInConsolidatedMaterialConstraints(formula, consolidatedMaterialConstraintTypeName1,
                        consolidatedMaterialConstraintTypeName2, consolidatedMaterialConstraintTypeName3);
                }

                if (materialConstraintTypeName1 != null)
                {
                    // IsMainFormula decides which amount type the cleared material constraints are
                    // retyped to.
                    CleanupInMaterialConstraints(formula.IsMainFormula, formula, materialConstraintTypeName1,
                        materialConstraintTypeName2, materialConstraintTypeName3);
                }

                if (mainMaterialConstraintTypeName1 != null)
                {
                    CleanupInMainMaterialConstraints(formula.IsMainFormula, formula, mainMaterialConstraintTypeName1,
                        mainMaterialConstraintTypeName2, mainMaterialConstraintTypeName3);
                }

                if (materialConstraintTypeName1 != null && formula.FormulateAsConcentrate)
                {
                    throw new NotImplementedException("Concentrate in Multiblend");
                }
            }
        }

        /// <summary>
        /// Clears every bound, limit, root value, visual value and the target of matching nutrient
        /// constraints, so the constraint no longer restricts anything. Unlike the material
        /// cleanups, it keeps the constraint's type name.
        /// </summary>
        private static void CleanupInNutrientConstraints(NutrientConstraintCollection nutrientConstraints, string constraintTypeName)
        {
            foreach (var nutrientConstraint in nutrientConstraints.Where(x => x.ConstraintTypeName == constraintTypeName))
            {
                nutrientConstraint.Minimum = nutrientConstraint.Maximum = nutrientConstraint.LowerLimit =
                    nutrientConstraint.UpperLimit = nutrientConstraint.RootMinimum = nutrientConstraint.RootMaximum =
                        nutrientConstraint.VisualMinimum = nutrientConstraint.VisualMaximum = nutrientConstraint.VisualLowerLimit =
                            nutrientConstraint.VisualUpperLimit = nutrientConstraint.VisualRootMinimum = nutrientConstraint.VisualRootMaximum =
                                nutrientConstraint.Target = null;
                // The equation-derived counterparts are reset as well, so no bound or target
                // survives in either form.
                nutrientConstraint.TargetFromEquation = nutrientConstraint.MinimumFromEquation = nutrientConstraint.MaximumFromEquation =
                    nutrientConstraint.LowerLimitFromEquation = nutrientConstraint.UpperLimitFromEquation = null;
            }
        } 

        /// <summary>
        /// Clears the bounds of consolidated material constraints that match any of the three names
        /// and retypes them to AmountMain. Target is not touched here.
        /// </summary>
        private static void CleanupInConsolidatedMaterialConstraints(FormulaData formula, string consolidatedMaterialConstraintTypeName1, string consolidatedMaterialConstraintTypeName2, string consolidatedMaterialConstraintTypeName3)
        {
            foreach (var consolidatedMaterialConstraint in formula.ConsolidatedMaterialConstraints.Where(x => x.ConstraintTypeName == consolidatedMaterialConstraintTypeName1
                                                                                        || x.ConstraintTypeName == consolidatedMaterialConstraintTypeName2
                                                                                        || x.ConstraintTypeName == consolidatedMaterialConstraintTypeName3))
            {
                consolidatedMaterialConstraint.Minimum = consolidatedMaterialConstraint.Maximum = consolidatedMaterialConstraint.LowerLimit =
                    consolidatedMaterialConstraint.UpperLimit = consolidatedMaterialConstraint.RootMinimum = consolidatedMaterialConstraint.RootMaximum =
                        consolidatedMaterialConstraint.VisualMinimum = consolidatedMaterialConstraint.VisualMaximum = consolidatedMaterialConstraint.VisualLowerLimit =
                            consolidatedMaterialConstraint.VisualUpperLimit = consolidatedMaterialConstraint.VisualRootMinimum = consolidatedMaterialConstraint.VisualRootMaximum =
                                null;

                // The new type is the same for main and non-main formulas, unlike the material
                // constraint cleanup below.
                consolidatedMaterialConstraint.ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name;
            }
        }

        /// <summary>
        /// Does the same clearing as for consolidated constraints, applied to
        /// formula.MaterialConstraints.
        /// </summary>
        private static void CleanupInMaterialConstraints(bool isMainFormula, FormulaData formula, string materialConstraintTypeName1, string materialConstraintTypeName2, string materialConstraintTypeName3)
        {
            foreach (var materialConstraint in formula.MaterialConstraints.Where(x => x.ConstraintTypeName == materialConstraintTypeName1
                                                                                        || x.ConstraintTypeName == materialConstraintTypeName2
                                                                                        || x.ConstraintTypeName == materialConstraintTypeName3))
            {
                materialConstraint.Minimum = materialConstraint.Maximum = materialConstraint.LowerLimit =
                    materialConstraint.UpperLimit = materialConstraint.RootMinimum = materialConstraint.RootMaximum =
                        materialConstraint.VisualMinimum = materialConstraint.VisualMaximum = materialConstraint.VisualLowerLimit =
                            materialConstraint.VisualUpperLimit = materialConstraint.VisualRootMinimum = materialConstraint.VisualRootMaximum =
                                null;

                // Main formulas get Amount and any other formula gets AmountRecipe. For example,
                // an AmountRef constraint in an included recipe becomes AmountRecipe with every
                // bound null.
                materialConstraint.ConstraintTypeName = isMainFormula ? BestmixFormulaMaterialConstraintType.Amount.Name : BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
            }
        }

        private static void CleanupInMainMaterialConstraints(bool isMainFormula, FormulaData formula, string mainMaterialConstraintTypeName1, string mainMaterialConstraintTypeName2, string mainMaterialConstraintTypeName3)
        {
            // ToList takes a snapshot of the matches first, because removing from
            // MainMaterialConstraints while enumerating a lazy query over it would change the
            // sequence being enumerated.
            foreach (var mainMaterialConstraint in formula.MainMaterialConstraints.Where(x => x.ConstraintTypeName == mainMaterialConstraintTypeName1 
                                                                                            || x.ConstraintTypeName == mainMaterialConstraintTypeName2
                                                                                            || x.ConstraintTypeName == mainMaterialConstraintTypeName3).ToList())
            {
                formula.MainMaterialConstraints.Remove(mainMaterialConstraint);
            }
        }

        public void CleanupReferenceExternalConstraints(FormulaData formula)
        {
            CleanupReferenceExternalConstraints(new List<FormulaData> { formula });
        }

        /// <summary>
        /// Only material constraints of type AmountExternalSum are touched: they lose their bounds
        /// and become Amount or AmountRecipe. Every other group gets a null first name and is
        /// skipped.
        /// </summary>
        public void CleanupReferenceExternalConstraints(List<FormulaData> formulas)
        {
            CleanupConstraints(formulas, null, null,
                null, null, BestmixFormulaMaterialConstraintType.AmountExternalSum.Name, null, null, null, null, null);
        }

        /// <summary>
        /// Runs the per-formula pruning for each main formula independently, each with its own
        /// material tree from dimensionFormulaRelatedData.
        /// </summary>
        public void CleanupUnusedMaterials(List<FormulaData> mainFormulas, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            foreach (var mainFormula in mainFormulas)
            {
                CleanupUnusedMaterials(mainFormula, dimensionFormulaRelatedData, formulasByTypedId);
            }
        }

        /// <summary>
        /// In every recipe formula of the main formula's material tree, removes consolidated,
        /// internal numerator and main material constraints whose domain key does not belong to a
        /// material still below that recipe in the tree. Trees not built from constraints are left
        /// untouched.
        /// </summary>
        public void CleanupUnusedMaterials(FormulaData mainFormula, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            var tree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

            if (tree.IsBuiltFromConstraints)
            {
                // Maps a parent node id to the domain keys of every constraint allowed under it.
                // That covers its direct children and, through recipe children, everything further
                // down.
                var childMaterialConstraintDomainKeyListByParentNodeId = new Dictionary<int, HashSet<string>>();

                // parentFormula and previousParentNodeId cache the last resolved parent, so
                // consecutive siblings resolve it once. int.MinValue ensures the first node always
                // resolves its parent.
                FormulaData parentFormula = null;
                var previousParentNodeId = int.MinValue;
                // Child sets are merged upward during this walk, so a recipe's set holds keys from
                // its whole subtree by the time the second loop reads it.
                foreach (var node in tree.TreeNodesWithoutRootReversed)
                {
                    var valueTypedId = tree.GetTypedIdForNodeId(node.NodeId);

                    if (node.ParentNodeId != previousParentNodeId)
                    {
                        // A parent node id of 0 selects the main formula itself. Any other parent
                        // is resolved to a formula through the tree.
                        parentFormula = node.ParentNodeId == 0 ? mainFormula : FormulaDataMaterialTreeHelper.GetFormulaForNodeId(node.ParentNodeId, tree, formulasByTypedId);
                        previousParentNodeId = node.ParentNodeId;
                    }

                    // Creates the parent's set on first use, so every parent with at least one
                    // child gets an entry.
                    var materialConstraintDomainKeys = childMaterialConstraintDomainKeyListByParentNodeId.GetOrAddValueForKey(node.ParentNodeId, 
                        () => new HashSet<string>());

                    if (valueTypedId.IsRecipeBase())
                    {
                        // Returns the set that was built for this recipe node's own children. The
                        // reversed order guarantees those children were already visited; a recipe
                        // node with no children has no set.
                        var recipeMaterialConstraintDomainKeys = childMaterialConstraintDomainKeyListByParentNodeId.GetValueForKey(node.NodeId) ?? new HashSet<string>();
                        // For example, recipe R sits under the main formula and has children A and
                        // B. R's set holds the keys of A and B, and they are copied here into the
                        // main formula's set, next to R's own key added below.
                        materialConstraintDomainKeys.AddRange(recipeMaterialConstraintDomainKeys);
                    }

                    // Each node contributes the domain key that a MaterialConstraint on its typed
                    // id would have, whatever kind of node it is.
                    materialConstraintDomainKeys.Add(new MaterialConstraint(valueTypedId).DomainKey);

                    // Under a non-main parent, the key of a MainMaterialConstraint linking this
                    // node to the parent formula is also allowed. Under the main formula only the
                    // plain key is added.
                    if (!parentFormula.IsMainFormula)
                    {
                        materialConstraintDomainKeys.Add(new MainMaterialConstraint(valueTypedId.DomainTypeName, valueTypedId.Id, false, parentFormula.Model.TypedId.DomainTypeName, parentFormula.Id).DomainKey);
                    }
                }

                // Second pass: with all sets built, each recipe node's formula keeps only
                // constraints whose key is in that node's set.
                foreach (var node in tree.TreeNodes)
                {
                    var valueTypedId = tree.GetTypedIdForNodeId(node.NodeId);
                    if (valueTypedId.IsRecipeBase())
                    {
                        var formula = formulasByTypedId.GetValueForKey(valueTypedId);
                        // A recipe with no children has no set, so the empty fallback makes every
                        // listed constraint of that formula removable.
                        var materialConstraintDomainKeys = childMaterialConstraintDomainKeyListByParentNodeId.GetValueForKey(node.NodeId) ?? new HashSet<string>();

                        // Matches are collected with ToList before RemoveRange, so the collection
                        // is not filtered and changed at the same time.
                        formula.ConsolidatedMaterialConstraints.RemoveRange(
                            formula.ConsolidatedMaterialConstraints.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList());

                        // The internal constraints themselves stay; only their numerator entries
                        // for materials outside the subtree are dropped.
                        foreach (var internalMaterialConstraint in formula.InternalMaterialConstraints)
                        {
                            internalMaterialConstraint.Constraints.NumeratorConstraints.RemoveRange(
                                internalMaterialConstraint.Constraints.NumeratorConstraints.Where(y => !materialConstraintDomainKeys.Contains(y.DomainKey)).ToList());
                        }

                        formula.MainMaterialConstraints.RemoveRange(
                            formula.MainMaterialConstraints.Where(x => !materialConstraintDomainKeys.Contains(x.DomainKey)).ToList()); 
                    }
                }
            }
        }

        /// <summary>
        /// Turns an evaporation fraction into a multiplier: 0.2 gives 1 / 0.8 = 1.25, and null is
        /// treated as 0, giving 1. In double arithmetic an evaporation of 1 yields positive
        /// infinity, not an exception.
        /// </summary>
        public static double EvaporationFactor(double? evaporation)
        {
            return 1 / (1 - (evaporation ?? 0));
        }

        /// <summary>
        /// Inverse of EvaporationFactor(double?): a factor of 1.25 gives 1 - 0.8 = 0.2, and a
        /// factor of 1 gives 0.
        /// </summary>
        public static double Evaporation(double evaporationFactor)
        {
            return 1 - (1 / evaporationFactor);
        }

        /// <summary>
        /// Divides the evaporation-till value by the dry matter value, counting a null till as 0;
        /// for example 0.9 / 0.72 = 1.25. A dry matter value of 0 yields infinity or NaN rather
        /// than an exception.
        /// </summary>
        public static double EvaporationFactor(double? evaporationTill, double dryMatterValue)
        {
            return (evaporationTill ?? 0) / dryMatterValue;
        }

        /// <summary>
        /// Returns 1 unless the formula has both the evaporation-till flag and a value.
        /// Non-products then derive the factor from that value and the supplied dry matter, while
        /// products return their stored EvaporationFactor.
        /// </summary>
        public static double EvaporationFactor(FormulaData hasEvaporation, double dryMatterValue)
        {
            if (!hasEvaporation.HasEvaporationTill || !hasEvaporation.EvaporationTill.HasValue) return 1;

            if (!hasEvaporation.IsProduct)
            {
                return EvaporationFactor(hasEvaporation.EvaporationTill, dryMatterValue);
            }

            return hasEvaporation.EvaporationFactor;
        }

        /// <summary>
        /// Picks the factor by case. Products use the stored EvaporationFactor, and non-products
        /// with an evaporation value convert it with 1 / (1 - e). Without evaporation or
        /// evaporation-till the factor is 1. With evaporation-till only, a qualifying composition's
        /// summed amounts are used, otherwise the stored factor.
        /// </summary>
        public static double EvaporationFactor(FormulaData hasEvaporation)
        {
            if (!hasEvaporation.IsProduct)
            {
                if (!hasEvaporation.HasEvaporation)
                {
                    if (!hasEvaporation.HasEvaporationTill) return 1;

                    // Qualifies only when the formula is percentual, has no absolute composition,
                    // and has a non-empty composition whose every line is on an absolute or
                    // percentage base. For example, lines of 0.6 and 0.65 sum to 1.25, and a null
                    // AmountOnBase counts as 0.
                    if (hasEvaporation.IsPercentual && !hasEvaporation.HasAbsoluteComposition && hasEvaporation.Composition.Any() && 
                        hasEvaporation.Composition.All(x => x.AmountBaseName == BestmixAmountBase.Absolute.Name || x.AmountBaseName == BestmixAmountBase.Percentage.Name))
                    {
                        return hasEvaporation.Composition.Sum(x => x.AmountOnBase ?? 0);    // simulate EvaporationFactor where ingredient level evaporation has been filled, where EvaporationTill is missing or set to the total of its compositions
                    }

                    return hasEvaporation.EvaporationFactor;
                }

                return EvaporationFactor(hasEvaporation.Evaporation);
            }

            return hasEvaporation.EvaporationFactor;
        }

        /// <summary>
        /// Builds the inputs for CalculateEvaporationFactor. Ingredient analysis and the dry matter
        /// nutrient id are fetched only when some recipe formula in the tree has evaporation-till
        /// set; otherwise both are passed on as null.
        /// </summary>
        public async Task SetEvaporationFactor(RecipeMultiblend entity, FormulaData currentFormula, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, Dictionary<int, INutrient> nutrientsById)
        {
            var tree = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(currentFormula.Model.TypedId);
            List<IngredientAnalysisValues> ingredientsAnalysisValuesList = null;
            int? dryMatterNutrientId = null;

            // Looks only at recipe nodes, resolving each to its formula through the tree, and
            // checks whether any has evaporation-till set.
            if (tree.TreeNodes.Select(treeNode => treeNode.NodeId).Where(nodeId => tree.GetTypedIdForNodeId(nodeId).IsRecipeBase()).Select(nodeId => FormulaDataMaterialTreeHelper.GetFormulaForNodeId(nodeId, tree, formulasByTypedId)).ToList().Any(formula => formula.HasEvaporationTill)) 
            {
                ingredientsAnalysisValuesList = await GetIngredientAnalysisFromComposition(entity, currentFormula, globalFormulaRelatedData, dimensionFormulaRelatedData, formulasByTypedId, nutrientsById);
            }

            // Depends on the analysis result rather than on the check above, so a null result from
            // the analysis also leaves the dry matter id null.
            if (ingredientsAnalysisValuesList != null)
            {
                dryMatterNutrientId = new ApplicationSettings(_businessServices.Context).SystemNutrientDryMatterId;
            }

            CalculateEvaporationFactor(currentFormula, tree, ingredientsAnalysisValuesList, dryMatterNutrientId, dimensionFormulaRelatedData, formulasByTypedId);
        }
    }
}
