/*
 * Turns stored composition amounts of a multiblend main formula and its nested recipes into
 * absolute amounts, base amounts, display (visual) amounts, and dry matter and reference-nutrient
 * derived amounts, by walking the material tree held in formulaRelatedData under the main
 * formula's typed id. Forward walks go from parents to children and carry values down. Reversed
 * walks visit children before their recipe node, so sums gathered per parent node id are ready
 * when that recipe node is reached. CalculateVisualAmountsMain runs three passes in a fixed order:
 * absolute and percentage, then dry matter and reference absolute, then their percentages. Each
 * later pass reads the dictionaries the earlier passes filled.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend
{
    /// <summary>
    /// Holds the shared business services, a visual-values helper, and two application-setting ids
    /// read once at construction; every calculation below reads these but never changes them.
    /// </summary>
    public sealed class FormulaDataCalculateCompositionAmountsHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        private readonly FormulaDataVisualValuesHelper _visualValuesHelper;
        /// <summary>
        /// Dry matter nutrient id from the application settings; when null, no dry matter lookups
        /// happen and dry matter values stay 0 or null.
        /// </summary>
        private readonly int? _systemNutrientDryMatterId;
        /// <summary>
        /// Id of the external constraint used as the reference for the external-sum percentages;
        /// when null, CalculateVisualAmountsExternalSum returns without doing anything.
        /// </summary>
        private readonly int? _referenceExternalConstraintId;

        public FormulaDataCalculateCompositionAmountsHelper(IBestmixSharedBusinessServices businessServices, FormulaDataVisualValuesHelper visualValuesHelper = null)
        {
            // A null services argument is rejected at once, since every helper and settings lookup
            // below depends on it.
            _businessServices = businessServices ?? throw new ArgumentNullException(nameof(businessServices));
            // When no helper is passed, one is built from the same services, so both objects share
            // one context.
            _visualValuesHelper = visualValuesHelper ?? new FormulaDataVisualValuesHelper(_businessServices);

            // get globals we use
            var applicationSettings = new ApplicationSettings(_businessServices.Context);
            // Both ids are read only here, so a settings change made later is not seen by an
            // existing instance.
            _systemNutrientDryMatterId = applicationSettings.SystemNutrientDryMatterId;
            _referenceExternalConstraintId = applicationSettings.ReferenceExternalConstraintId;
        }

        /// <summary>
        /// Runs the full calculation with calculateDMAndRef false and drops the returned
        /// dictionary; only the AmountAbsolute and VisualAmountAbsolute fields of the composition
        /// values are of interest here.
        /// </summary>
        public Task CalculateAmountsAbsolute(FormulaData mainFormula, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            return CalculateAmountsAbsolute(mainFormula, false, formulaRelatedData, formulasByTypedId);
        }

        /// <summary>
        /// Main formulas are processed one after another, each awaited before the next starts, so
        /// no two calculations touch the shared formulasByTypedId at the same time.
        /// </summary>
        public async Task CalculateAmountsAbsolute(List<FormulaData> mainFormulas, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            foreach (var mainFormula in mainFormulas)
            {
                await CalculateAmountsAbsolute(mainFormula, false, formulaRelatedData, formulasByTypedId);
            }
        }

        /// <summary>
        /// Sets AmountAbsolute and VisualAmountAbsolute on every composition value in the main
        /// formula's tree. When calculateDMAndRef is true, it also returns, per parent node id (0
        /// for the main formula), the amount-weighted dry matter and reference-nutrient content of
        /// that parent's children. The walk is reversed so a recipe node's children have added into
        /// its entry before the recipe node itself is handled.
        /// </summary>
        public async Task<Dictionary<int, CalculateAmountsAbsoluteNodeData>> CalculateAmountsAbsolute(FormulaData mainFormula, bool calculateDMAndRef, 
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            // The material tree is looked up by the main formula's typed id, so trees for other
            // main formulas are never touched.
            var tree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            // The composition unit converter is loaded once per call and reused for every node.
            var unitConverterComposition = await _visualValuesHelper.GetUnitConverterComposition();

            var nodeDataByNodeId = new Dictionary<int, CalculateAmountsAbsoluteNodeData>();

            // int.MinValue is a sentinel that no real parent id matches, so the first node always
            // resolves its parent formula.
            var prevParentNodeId = int.MinValue;
            FormulaData parentFormula = null;
            // Default multiplier of 1.0 leaves amounts unchanged. Only a ration with an absolute,
            // percentual composition and a set TotalWeight scales per-unit amounts up to that
            // weight; for example, TotalWeight 2000 and AmountOnBase 0.25 give AmountAbsolute 500.
            var totalAbsolute = 1.0;
            if (mainFormula.Model.TypedId.IsRation() && mainFormula.HasAbsoluteComposition && mainFormula.IsPercentual)
            {
                if (mainFormula.TotalWeight != null)
                {
                    totalAbsolute = mainFormula.TotalWeight.Value;
                }
            }

            foreach (var treeNode in tree.TreeNodesWithoutRootReversed)
            {
                var materialTypedId = tree.GetTypedIdForNodeId(treeNode.NodeId);

                // The parent formula is resolved only when the parent id changes, so consecutive
                // siblings share one lookup; node 0 maps to the main formula itself.
                if (treeNode.ParentNodeId != prevParentNodeId)
                {
                    parentFormula = treeNode.ParentNodeId == 0 ? mainFormula : FormulaDataMaterialTreeHelper.GetFormulaForNodeId(treeNode.ParentNodeId, tree, formulasByTypedId);
                    prevParentNodeId = treeNode.ParentNodeId;
                }

                // A material with no composition value in its parent gets a fresh value marked
                // false, so the code below never works on null.
                var compositionValue = parentFormula.Composition.Find(materialTypedId) ?? new CompositionValue(materialTypedId, false);
                var materialConstraint = parentFormula.MaterialConstraints.Find(materialTypedId);
                // The constraint type name comes from the parent's material constraint for this
                // material and falls back to Amount when there is none.
                compositionValue.ConstraintTypeName = materialConstraint?.ConstraintType?.Name ?? BestmixFormulaMaterialConstraintType.Amount.Name;

                // True when the stored amount is relative to dry matter or to the reference
                // nutrient and must be divided by that content to become absolute.
                var isAbsOrDmConstraint = compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name
                                       || compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnReferenceNutrient.Name;

                // Analysis values are needed only when DM/ref totals are requested or the amount
                // base requires them, and only for a non-null, non-zero AmountOnBase; otherwise
                // dry matter and reference stay 0.
                var hasConstraint = (calculateDMAndRef || isAbsOrDmConstraint) && compositionValue.AmountOnBase != null && compositionValue.AmountOnBase != 0;

                var dryMatterValue = 0.0;
                var referenceValue = 0.0;

                // A recipe node takes the dry matter and reference sums its children added into
                // its entry earlier in the reversed walk, in place of an analysis lookup.
                if (materialTypedId.IsRecipeBase())
                {
                    var nodeData = nodeDataByNodeId.GetValueForKey(treeNode.NodeId);
                    dryMatterValue = nodeData.DryMatterValue;
                    referenceValue = nodeData.ReferenceValue;
                }
                else if (hasConstraint)
                {
                    // The analysis entry is the first one in the main formula's ingredient cache
                    // that matches this ingredient id within the parent formula.
                    var analysisValues = formulaRelatedData.IngredientsCacheByMainFormulaTypedId
                        .GetValueForKey(mainFormula.Model.TypedId).IngredientAnalysisValuesCache
                        .FirstOrDefault(x => x.Match(materialTypedId.Id, parentFormula));
                    if (analysisValues != null)
                    {
                        // A missing persisted dry matter value counts as 0, which later makes an
                        // AbsoluteOnDryMatter amount 0.
                        if (_systemNutrientDryMatterId != null)
                        {
                            var analysisDryMatter = analysisValues.Analysis.GetByNutrientId(_systemNutrientDryMatterId.Value);
                            if (analysisDryMatter != null)
                            {
                                dryMatterValue = analysisDryMatter.PersistedValue.GetValueOrDefault();
                            }
                        }

                        // The reference nutrient is always the main formula's, even for materials
                        // deep in a sub-recipe.
                        if (mainFormula.HasValidReferenceNutrientAndValue)
                        {
                            var analysisReferenceNutrient = analysisValues.Analysis.GetByNutrientId(mainFormula.ReferenceNutrientId.Value);
                            if (analysisReferenceNutrient != null)
                            {
                                referenceValue = analysisReferenceNutrient.PersistedValue.GetValueOrDefault();
                            }
                        }
                    }
                }

                // AmountAbsolute starts as the stored amount; a null AmountOnBase stays null
                // through the division and multiplication below.
                compositionValue.AmountAbsolute = compositionValue.AmountOnBase;
                
                // Amounts on dry matter or on the reference nutrient are turned into as-fed
                // amounts by dividing by that content. For example, 0.44 on dry matter with a dry
                // matter content of 0.88 gives 0.5. A zero content gives 0 so no infinite or NaN
                // amount is stored.
                if (isAbsOrDmConstraint)
                {
                    var factor = compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name
                        ? dryMatterValue
                        : referenceValue;

                    if (factor == 0)
                    {
                        compositionValue.AmountAbsolute = 0;
                    }
                    else
                    {
                        compositionValue.AmountAbsolute /= factor;
                    }
                }

                // This scaling comes after the DM/ref division, so the total weight multiplies the
                // already converted as-fed amount.
                compositionValue.AmountAbsolute *= totalAbsolute;

                // The display value is scaled by the parent formula's factor100 rule first and
                // only then converted into the user's unit system.
                compositionValue.VisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(_visualValuesHelper.ApplyFactor100(parentFormula, compositionValue.AmountAbsolute, true));

                // Adds this child's amount times its content into the parent's entry. For example,
                // children of 0.5 at DM 0.88 and 0.5 at DM 0.9 leave the parent at 0.89.
                // hasConstraint guarantees AmountAbsolute is non-null here.
                if (calculateDMAndRef && hasConstraint)
                {
                    var parentNodeData = nodeDataByNodeId.GetOrAddValueForKey(treeNode.ParentNodeId, () => new CalculateAmountsAbsoluteNodeData(0, 0));
                    parentNodeData.DryMatterValue += compositionValue.AmountAbsolute.Value * dryMatterValue;
                    parentNodeData.ReferenceValue += compositionValue.AmountAbsolute.Value * referenceValue;
                    // The updated node data is stored back under the parent id; if the node data
                    // is a value type, increments made on the local copy would otherwise be lost.
                    nodeDataByNodeId[treeNode.ParentNodeId] = parentNodeData;
                }
            }
            // Empty when calculateDMAndRef is false, because entries are only created inside the
            // block above.
            return nodeDataByNodeId;
        }

        /// <summary>
        /// Builds a text rendering of the tree showing each node's composition value. It walks
        /// forward, parents before children, and starts with the main formula as parent so
        /// top-level nodes need no lookup.
        /// </summary>
        public string FormatAmountsAbsolute(FormulaData mainFormula, MaterialTree tree, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            FormulaData parentFormula = mainFormula;
            int prevParentNodeId = 0;
            var nodeDataByNodeId = new Dictionary<int, CompositionAmountAbsoluteNodeData>();
            foreach (var treeNode in tree.TreeNodesWithoutRoot)
            {
                var materialTypedId = tree.GetTypedIdForNodeId(treeNode.NodeId);

                if (treeNode.ParentNodeId != prevParentNodeId)
                {
                    if (treeNode.ParentNodeId == 0)
                    {
                        parentFormula = mainFormula;
                    }
                    else
                    {
                        parentFormula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(treeNode.ParentNodeId, tree, formulasByTypedId);
                    }
                    prevParentNodeId = treeNode.ParentNodeId;
                }

                var compositionValue = parentFormula.Composition.Find(materialTypedId) ?? new CompositionValue(materialTypedId, false);
                // Add throws if a node id occurs twice in the tree.
                nodeDataByNodeId.Add(treeNode.NodeId, new CompositionAmountAbsoluteNodeData(compositionValue));
            }

            return MaterialTreeHelper.FormatTree(tree, nodeDataByNodeId);
        }

        /// <summary>
        /// Loads both unit converters and passes them to the synchronous overload, which can then
        /// be called repeatedly without further awaits.
        /// </summary>
        public async Task CalculateAmounts(FormulaData mainFormula, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            var unitConverterComposition = await _visualValuesHelper.GetUnitConverterComposition();
            var unitConverterNutrient = await _visualValuesHelper.GetUnitConverterNutrient();
            CalculateAmounts(mainFormula, formulaRelatedData, formulasByTypedId, unitConverterComposition, unitConverterNutrient);
        }

        /// <summary>
        /// Works back from absolute amounts to AmountOnBase, the reverse of
        /// CalculateAmountsAbsolute. Main-level nodes whose base is dry matter or the reference
        /// nutrient are the exception: they take AmountOnBase from the main visual fields the user
        /// edited.
        /// </summary>
        public void CalculateAmounts(FormulaData mainFormula, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, UnitConverterComposition unitConverterComposition,
            UnitConverterNutrient unitConverterNutrient)
        {
            // The factor100 scaling applied to one unit of an absolute constraint on the main
            // formula; dividing by it below undoes that display scaling.
            var applyFactorForAbsoluteConstraints = _visualValuesHelper.ApplyFactor100(mainFormula, 1.0, true);

            FormulaData parentFormula = mainFormula;
            // Sentinel that no real parent id matches, so the first node always runs the
            // parent-change block and sets factor and isMainLevel.
            int prevParentNodeId = int.MinValue;
            bool isMainLevel = false;
            // factor is recomputed only when a new parent is percentual with absolute composition.
            // Otherwise it is 1.0 for the new parent group.
            double factor = 1.0;

            var tree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            foreach (var treeNode in tree.TreeNodesWithoutRoot)
            {
                var materialTypedId = tree.GetTypedIdForNodeId(treeNode.NodeId);

                if (treeNode.ParentNodeId != prevParentNodeId)
                {
                    if (treeNode.ParentNodeId == 0)
                    {
                        parentFormula = mainFormula;
                    }
                    else
                    {
                        parentFormula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(treeNode.ParentNodeId, tree, formulasByTypedId);
                    }

                    // Example: a percentual parent with absolute composition totalling 2000 turns
                    // AmountAbsolute 500 into AmountOnBase 0.25. A zero total falls back to 1 to
                    // avoid dividing by zero.
                    factor = 1.0;
                    if (parentFormula.HasAbsoluteComposition && parentFormula.IsPercentual)
                    {
                        var absoluteTotal = CalculateAmountAbsoluteTotal(parentFormula);
                        factor = absoluteTotal == 0 ? 1.0 : absoluteTotal;
                    }

                    prevParentNodeId = treeNode.ParentNodeId;
                    // True only for direct children of the root node 0.
                    isMainLevel = treeNode.ParentNodeId == 0;
                }

                var compositionValue = parentFormula.Composition.Find(materialTypedId) ?? new CompositionValue(materialTypedId, false);

                // Before calculating AmountOnBase, which is an internal field. we need the following VisualAmounts to be up to date:
                // First when we calculate the "new recipe level" we update m.VisualAmountAbsolute according to the amount from the material tree
                // Second when we update "a visual field" we update the m.VisualAmounts according to the latest factor
                
                // Update the main level with whatever was entered at that level.
                // It doesn't matter for which material type, because the factor is always the same.
                if (isMainLevel && compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnDryMatter.Name)
                {
                    // The visual DM value is converted from the unit system back to base and then
                    // divided by the factor100 scaling applied at display time.
                    compositionValue.AmountOnBase = unitConverterComposition.ConvertValueFromUnitSystemToBase(compositionValue.VisualAmountAbsoluteDMMain) / applyFactorForAbsoluteConstraints;
                }
                else if (isMainLevel && compositionValue.AmountBaseName == BestmixAmountBase.AbsoluteOnReferenceNutrient.Name)
                {
                    // Converting 1.0 yields the unit factor for the main formula's reference
                    // nutrient; dividing the visual value by it reverses that conversion.
                    var refNutrientFactor = ConvertReferenceValueFromBase(mainFormula, 1.0, unitConverterNutrient);
                    compositionValue.AmountOnBase = compositionValue.VisualAmountAbsoluteRefMain / refNutrientFactor.Value;
                }
                else
                {
                    // For all other nodes, AmountOnBase is AmountAbsolute divided by the parent's
                    // total, or by 1.0 when the parent is not percentual with absolute
                    // composition.
                    compositionValue.AmountOnBase = compositionValue.AmountAbsolute / factor;
                }
            }
        }

        /// <summary>
        /// TotalWeight wins when set; otherwise the absolute amounts are summed with null counted
        /// as 0, so an empty composition gives 0.
        /// </summary>
        public static double CalculateAmountAbsoluteTotal(FormulaData formula)
        {
            return formula.TotalWeight ?? formula.Composition.Sum(compositionValue => compositionValue.AmountAbsolute.GetValueOrDefault());
        }

        /// <summary>
        /// Converts a reference-nutrient value into the unit system. The main formula's
        /// HasAbsoluteComposition picks the absolute or the weight-base conversion, and the third
        /// argument is true only for the weight-base one. Callers pass 1 to get a per-unit factor.
        /// </summary>
        public static double? ConvertReferenceValueFromBase(FormulaData mainFormula, double? value, UnitConverterNutrient unitConverterNutrient)
        {
            Func<double?, int, bool, double?> convert;
            if (mainFormula.HasAbsoluteComposition)
            {
                convert = unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute;
            }
            else
            {
                convert = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase;
            }

            if (mainFormula.ReferenceNutrientId != null)
            {
                return convert(value, mainFormula.ReferenceNutrientId.Value, !mainFormula.HasAbsoluteComposition);
            }
            // Without a reference nutrient the result is 1.0 whatever value was passed, which
            // makes it a neutral multiplier.
            return 1.0;
        }

        /// <summary>
        /// Loads both unit converters once and hands them to the private overload that does the
        /// tree walk.
        /// </summary>
        public async Task CalculateVisualAmounts(FormulaData mainFormula, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            var unitConverterComposition = await _visualValuesHelper.GetUnitConverterComposition();
            var unitConverterNutrient = await _visualValuesHelper.GetUnitConverterNutrient();
            CalculateVisualAmounts(mainFormula, formulaRelatedData, formulasByTypedId, unitConverterComposition, unitConverterNutrient);
        }

        /// <summary>
        /// For each recipe node in the tree, refreshes the visual values of its composition and of
        /// its material, main, consolidated, external and internal constraints. Ingredient nodes
        /// get no work here.
        /// </summary>
        private void CalculateVisualAmounts(FormulaData mainFormula, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, UnitConverterComposition unitConverterComposition,
            UnitConverterNutrient unitConverterNutrient)
        {
            // isMainLevel stays true only while nodes carry ParentNodeId -1. The first node with
            // another parent clears it and nothing sets it back, so main material constraints are
            // handled only for those first nodes.
            var isMainLevel = true;
            int prevParentNodeId = -1;

            var tree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            // Unlike the other walks, this one includes the root node, so the main formula's own
            // constraints are updated when the root is a recipe node.
            foreach (var treeNode in tree.TreeNodes)
            {
                var materialTypedId = tree.GetTypedIdForNodeId(treeNode.NodeId);

                if (treeNode.ParentNodeId != prevParentNodeId)
                {
                    prevParentNodeId = treeNode.ParentNodeId;
                    isMainLevel = false;
                }

                if (materialTypedId.IsRecipeBase())
                {
                    var formula = formulasByTypedId.GetValueForKey(materialTypedId);
                    // Composition visual amounts are refreshed before the constraints, using the
                    // main formula's display factor.
                    CalculateVisualAmountsFormulaAbsoluteAndPercentage(mainFormula, formula, unitConverterComposition, _visualValuesHelper);

                    foreach (var materialConstraint in formula.MaterialConstraints)
                    {
                        // The unit factor depends on the constraint type; factor100 is then
                        // applied only to absolute or DM constraints, and a null result falls back
                        // to 1.0.
                        var factor = MaterialConstraintFactor(mainFormula, formula, materialConstraint.ConstraintType, unitConverterComposition, unitConverterNutrient);
                        factor = _visualValuesHelper.ApplyFactor100(mainFormula, factor, materialConstraint.ConstraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1.0);

                        // All six bound fields use the same factor, so their ratios match the
                        // stored values.
                        materialConstraint.VisualMinimum = materialConstraint.Minimum * factor;
                        materialConstraint.VisualMaximum = materialConstraint.Maximum * factor;
                        materialConstraint.VisualLowerLimit = materialConstraint.LowerLimit * factor;
                        materialConstraint.VisualUpperLimit = materialConstraint.UpperLimit * factor;
                        materialConstraint.VisualRootMinimum = materialConstraint.RootMinimum * factor;
                        materialConstraint.VisualRootMaximum = materialConstraint.RootMaximum * factor;
                        materialConstraint.IsFloater = false;

                        // Unknown values
                        materialConstraint.VisualStepValue = null;
                        materialConstraint.VisualCapacity = null;
                        materialConstraint.VisualProductionMinimum = null;
                        materialConstraint.StepValueFromMaterialInfo = false;
                        materialConstraint.ProductionMinimumFromMaterialInfo = false;
                        materialConstraint.CapacityFromMaterialInfo = false;
                        materialConstraint.StepValueFromLoadingSheet = false;

                        // Material info is matched by the constraint's domain key; when present,
                        // its values take priority over the constraint's own.
                        var materialInfo = formula.MaterialInfos.GetByDomainKey(materialConstraint.DomainKey);
                        if (materialInfo != null)
                        {
                            materialConstraint.VisualStepValue = materialInfo.StepValue;
                            materialConstraint.StepValueFromMaterialInfo = materialConstraint.VisualStepValue != null; // can't use materialInfo.HasStepValue because this calculates a default if null
                            materialConstraint.StepValueFromProductionParameters = materialInfo.StepValueFromProductionParameters.GetValueOrDefault();
                            materialConstraint.StepValueFromLoadingSheet = materialInfo.LoadingSheetRoundingFactor != null;

                            materialConstraint.VisualProductionMinimum = materialInfo.ProductionMinimum;
                            materialConstraint.ProductionMinimumFromMaterialInfo = materialConstraint.VisualProductionMinimum != null; // can't use materialInfo.HasProductionMinimum because this calculates a default if null
                            materialConstraint.ProductionMinimumFromProductionParameters = materialInfo.ProductionMinimumFromProductionParameters.GetValueOrDefault();

                            materialConstraint.VisualCapacity = materialInfo.Capacity;
                            materialConstraint.CapacityFromMaterialInfo = materialConstraint.VisualCapacity != null; // can't use materialInfo.HasCapacity because this calculates a default if null
                            materialConstraint.CapacityFromProductionParameters = materialInfo.CapacityFromProductionParameters.GetValueOrDefault();
                        }

                        // For enzymes on inclusion rate the three visual values are blanked, while
                        // the FromMaterialInfo flags set above keep their values.
                        if (materialConstraint.IsEnzymeOnInclusionRate)
                        {
                            materialConstraint.VisualCapacity = null;
                            materialConstraint.VisualProductionMinimum = null;
                            materialConstraint.VisualStepValue = null;
                        }
                        else
                        {
                            // Falls back to the constraint's own step value, then converts;
                            // whichever source was used, the result goes through the same
                            // base-to-unit conversion.
                            if (materialConstraint.VisualStepValue == null)
                            {
                                materialConstraint.VisualStepValue = materialConstraint.StepValue;
                            }

                            materialConstraint.VisualStepValue = unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.VisualStepValue);

                            // Same fallback-then-convert order as the step value, applied to the
                            // production minimum.
                            if (materialConstraint.VisualProductionMinimum == null)
                            {
                                materialConstraint.VisualProductionMinimum = materialConstraint.ProductionMinimum;
                            }

                            materialConstraint.VisualProductionMinimum = unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.VisualProductionMinimum);

                            // Same fallback-then-convert order, applied to the capacity.
                            if (materialConstraint.VisualCapacity == null)
                            {
                                materialConstraint.VisualCapacity = materialConstraint.Capacity;
                            }

                            materialConstraint.VisualCapacity = unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.VisualCapacity);
                        }
                    }

                    if (isMainLevel)
                    {
                        // Main material constraints use the same factor rules as material
                        // constraints but have no material-info or step handling.
                        foreach (var mainMaterialConstraint in formula.MainMaterialConstraints)
                        {
                            var constraintType = mainMaterialConstraint.ConstraintType;

                            var factor = MaterialConstraintFactor(mainFormula, formula, constraintType, unitConverterComposition, unitConverterNutrient);
                            factor = _visualValuesHelper.ApplyFactor100(mainFormula, factor, constraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1.0);

                            mainMaterialConstraint.VisualMinimum = mainMaterialConstraint.Minimum * factor;
                            mainMaterialConstraint.VisualMaximum = mainMaterialConstraint.Maximum * factor;
                            mainMaterialConstraint.VisualLowerLimit = mainMaterialConstraint.LowerLimit * factor;
                            mainMaterialConstraint.VisualUpperLimit = mainMaterialConstraint.UpperLimit * factor;
                            mainMaterialConstraint.VisualRootMinimum = mainMaterialConstraint.RootMinimum * factor;
                            mainMaterialConstraint.VisualRootMaximum = mainMaterialConstraint.RootMaximum * factor;
                        }
                    }

                    // Consolidated constraints use the overload keyed on the consolidated
                    // constraint type, which has no AbsoluteRecipe case.
                    foreach (var consolidatedMaterialConstraint in formula.ConsolidatedMaterialConstraints)
                    {
                        var constraintType = consolidatedMaterialConstraint.ConstraintType;

                        var factor = MaterialConstraintFactor(mainFormula, formula, constraintType, unitConverterComposition, unitConverterNutrient);
                        factor = _visualValuesHelper.ApplyFactor100(mainFormula, factor, constraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1.0);

                        consolidatedMaterialConstraint.VisualMinimum = consolidatedMaterialConstraint.Minimum * factor;
                        consolidatedMaterialConstraint.VisualMaximum = consolidatedMaterialConstraint.Maximum * factor;
                        consolidatedMaterialConstraint.VisualLowerLimit = consolidatedMaterialConstraint.LowerLimit * factor;
                        consolidatedMaterialConstraint.VisualUpperLimit = consolidatedMaterialConstraint.UpperLimit * factor;
                        consolidatedMaterialConstraint.VisualRootMinimum = consolidatedMaterialConstraint.RootMinimum * factor;
                        consolidatedMaterialConstraint.VisualRootMaximum = consolidatedMaterialConstraint.RootMaximum * factor;
                    }

                    // For external constraints, factor100 is applied only for the external Sum
                    // type; for names other than the sum types the overload already returns 1.
                    foreach (var externalMaterialConstraint in formula.ExternalMaterialConstraints)
                    {
                        var extraConstraintTypeName = externalMaterialConstraint.ExtraConstraintTypeName;
                        var constraintType = externalMaterialConstraint.ConstraintType;
                        var factor = MaterialConstraintFactor(mainFormula, formula, extraConstraintTypeName, constraintType, unitConverterComposition, unitConverterNutrient);
                        if (externalMaterialConstraint.ExtraConstraintTypeName == BestmixExternalMaterialConstraintType.Sum.Name)
                        {
                            factor = _visualValuesHelper.ApplyFactor100(mainFormula, factor, constraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1.0);
                        }

                        externalMaterialConstraint.VisualMinimum = externalMaterialConstraint.Minimum * factor;
                        externalMaterialConstraint.VisualMaximum = externalMaterialConstraint.Maximum * factor;
                        externalMaterialConstraint.VisualLowerLimit = externalMaterialConstraint.LowerLimit * factor;
                        externalMaterialConstraint.VisualUpperLimit = externalMaterialConstraint.UpperLimit * factor;
                        externalMaterialConstraint.VisualRootMinimum = externalMaterialConstraint.RootMinimum * factor;
                        externalMaterialConstraint.VisualRootMaximum = externalMaterialConstraint.RootMaximum * factor;
                    }

                    // Internal constraints always pass through factor100, which turns the 1
                    // returned for non-sum names into whatever factor100 yields for one unit.
                    foreach (var internalMaterialConstraint in formula.InternalMaterialConstraints)
                    {
                        var extraConstraintTypeName = internalMaterialConstraint.ExtraConstraintTypeName;
                        var constraintType = internalMaterialConstraint.ConstraintType;
                        var factor = MaterialConstraintFactor(mainFormula, formula, extraConstraintTypeName, constraintType, unitConverterComposition, unitConverterNutrient);
                        factor = _visualValuesHelper.ApplyFactor100(mainFormula, factor, constraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1.0);

                        internalMaterialConstraint.VisualMinimum = internalMaterialConstraint.Minimum * factor;
                        internalMaterialConstraint.VisualMaximum = internalMaterialConstraint.Maximum * factor;
                        internalMaterialConstraint.VisualLowerLimit = internalMaterialConstraint.LowerLimit * factor;
                        internalMaterialConstraint.VisualUpperLimit = internalMaterialConstraint.UpperLimit * factor;
                        internalMaterialConstraint.VisualRootMinimum = internalMaterialConstraint.RootMinimum * factor;
                        internalMaterialConstraint.VisualRootMaximum = internalMaterialConstraint.RootMaximum * factor;
                    }

                    // The exception comes after this recipe's constraints are already updated, so
                    // those changes remain when a concentrate formula reaches this point.
                    if (mainFormula.FormulateAsConcentrate)
                    {
                        throw new NotImplementedException("Multiblend FormulateAsConcentrate");
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes VisualAmountAbsolute and VisualAmountPercentage for each composition value of
        /// one formula. The percentage is a share of the formula's absolute total, scaled by the
        /// main formula's display factor. For example, 250 of 1000 with a factor of 100 gives 25.
        /// </summary>
        public static void CalculateVisualAmountsFormulaAbsoluteAndPercentage(FormulaData mainFormula, FormulaData formula,
                    UnitConverterComposition unitConverterComposition, FormulaDataVisualValuesHelper visualValuesHelper)
        {
            var totalAbsolute = CalculateAmountAbsoluteTotal(formula);

            var compositionAmounts = formula.Composition;
            var factor = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);

            foreach (var compositionAmount in compositionAmounts)
            {
                // A value without an absolute amount gets no visual values at all, as opposed to
                // 0.
                if (compositionAmount.AmountAbsolute == null)
                {
                    compositionAmount.VisualAmountAbsolute = null;
                    compositionAmount.VisualAmountPercentage = null;
                    continue;
                }

                // A zero total gives 0 for both values, which avoids a division by zero in the
                // percentage.
                if (totalAbsolute == 0)
                {
                    compositionAmount.VisualAmountAbsolute = 0;
                    compositionAmount.VisualAmountPercentage = 0;
                    continue;
                }

                // factor100 is decided by this formula, not by the main formula, before converting
                // to the user's unit system.
                compositionAmount.VisualAmountAbsolute = unitConverterComposition.ConvertValueFromBaseToUnitSystem(
                    visualValuesHelper.ApplyFactor100(formula, compositionAmount.AmountAbsolute, true));
                compositionAmount.VisualAmountPercentage = (compositionAmount.AmountAbsolute / totalAbsolute) * factor;
            }
        }

        /// <summary>
        /// Returns the multiplier that turns a stored constraint value into its display value.
        /// AbsoluteRef uses the reference-nutrient conversion of 1. AbsoluteRecipe uses the
        /// composition conversion of 100 when both formulas are percentual, otherwise of 1. Other
        /// absolute types use the conversion of 1. Everything else uses the main formula's display
        /// factor.
        /// </summary>
        public double MaterialConstraintFactor(FormulaData mainFormula, FormulaData formula, BestmixFormulaMaterialConstraintType bestmixFormulaMaterialConstraintType, 
            UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
        {
            double factor;
            // AbsoluteRef and AbsoluteRecipe are tested before IsAbsoluteConstraint, so they keep
            // their own factors even if that test would also accept them.
            if (bestmixFormulaMaterialConstraintType.Name == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name)
            {
                factor = ConvertReferenceValueFromBase(mainFormula, 1, unitConverterNutrient).Value;
            }
            else if (bestmixFormulaMaterialConstraintType.Name == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name)
            {
                factor = mainFormula.IsPercentual && formula.IsPercentual
                    ? unitConverterComposition.ConvertValueFromBaseToUnitSystem(100).Value
                    : unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
            }
            else if (bestmixFormulaMaterialConstraintType.IsAbsoluteConstraint())
            {
                factor = unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
            }
            else
            {
                factor = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);
            }

            return factor;
        }

        /// <summary>
        /// Constraint display factor for the consolidated detail per recipe. On the main level it
        /// defers to MaterialConstraintFactor with the parent formula in both formula roles.
        /// Otherwise only AbsoluteRecipe gets a conversion factor; every other type gets a display
        /// factor.
        /// </summary>
        public double MaterialConstraintFactorFromConsolidatedDetailPerRecipe(bool isMainLevel, BestmixFormulaMaterialConstraintType constraintType,
            RecipeMultiblend recipeMultiblend, FormulaData parentFormula, List<NorrorelTypedId> mainRecipeTypedIds, RecipeMultiblendDimensionData dimensionData,
            UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient, WorkingDataSet wds)
        {
            double factor;
            if (isMainLevel)
            {
                factor = MaterialConstraintFactor(parentFormula, parentFormula, constraintType, unitConverterComposition, unitConverterNutrient);
            }
            else if (constraintType.Name == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name)
            {
                // 100 is converted only when every listed main recipe and the parent formula are
                // percentual; an empty list of main recipes counts as all percentual.
                factor = mainRecipeTypedIds.Select(typedId => dimensionData.Formulas.GetValueForKey(typedId)).All(mainRecipe => mainRecipe.IsPercentual) && parentFormula.IsPercentual
                    ? unitConverterComposition.ConvertValueFromBaseToUnitSystem(100).Value
                    : unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
            }
            else
            {
                // A display type override on the working data set takes priority over its regular
                // display type.
                var compositionDisplayTypeName = wds.CompositionDisplayTypeNameOverride ?? wds.CompositionDisplayTypeName;
                // When the batch weight comes from the multiblend, the display factor is taken
                // from the multiblend entity; otherwise it comes from the parent formula.
                factor = recipeMultiblend.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name
                    ? FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(recipeMultiblend, compositionDisplayTypeName)
                    : FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(parentFormula);
            }

            return factor;
        }

        /// <summary>
        /// Same rules as the material-constraint overload, without the AbsoluteRecipe case.
        /// </summary>
        public double MaterialConstraintFactor(FormulaData mainFormula, FormulaData formula, 
            BestmixFormulaConsolidatedMaterialConstraintType bestmixFormulaConsolidatedMaterialConstraintType,
            UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
        {
            double factor;
            if (bestmixFormulaConsolidatedMaterialConstraintType.Name == BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef.Name)
            {
                factor = ConvertReferenceValueFromBase(mainFormula, 1, unitConverterNutrient).Value;
            }
            else if (bestmixFormulaConsolidatedMaterialConstraintType.IsAbsoluteConstraint())
            {
                factor = unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
            }
            else
            {
                factor = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);
            }
            return factor;
        }

        /// <summary>
        /// Only the internal Sum, internal MainSum and external Sum names get a unit-dependent
        /// factor; any other extra constraint name is shown unscaled with factor 1.
        /// </summary>
        public double MaterialConstraintFactor(FormulaData mainFormula, FormulaData formula, string extraConstraintTypeName, BestmixFormulaExtraMaterialConstraintType extraConstraintType,
            UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
        {
            double factor;
            if (extraConstraintTypeName != BestmixInternalMaterialConstraintType.Sum.Name && extraConstraintTypeName != BestmixInternalMaterialConstraintType.MainSum.Name &&
                extraConstraintTypeName != BestmixExternalMaterialConstraintType.Sum.Name)
            {
                factor = 1;
            }
            else if (extraConstraintType.Name == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name)
            {
                factor = ConvertReferenceValueFromBase(mainFormula, 1, unitConverterNutrient).Value;
            }
            else if (extraConstraintType.IsAbsoluteConstraint())
            {
                factor = unitConverterComposition.ConvertValueFromBaseToUnitSystem(1).Value;
            }
            else
            {
                factor = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);
            }

            return factor;
        }

        /// <summary>
        /// Computes the main-level visual amounts of every tree node, relative to the whole main
        /// formula, and returns them by node id with the root under 0. A concentrate formula is
        /// rejected before any value is touched.
        /// </summary>
        public async Task<Dictionary<int, VisualAmountsMainNodeData>> CalculateVisualAmountsMain(FormulaData mainFormula, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            if (mainFormula.FormulateAsConcentrate)
            {
                throw new NotImplementedException("Multiblend FormulateAsConcentrate");
            }

            // Null when no ingredient cache exists for the main formula; the DM/ref pass then
            // finds no analyses and leaves those values 0.
            var analysisValues = formulaRelatedData.IngredientsCacheByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId)?.IngredientAnalysisValuesCache;
            var unitConverterComposition = await _visualValuesHelper.GetUnitConverterComposition();
            var unitConverterNutrient = await _visualValuesHelper.GetUnitConverterNutrient();
            var applyCompositionDisplayFactorMain = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);
            // The root starts with an evaporation factor of 1.0; sub-recipe factors multiply onto
            // it along each path.
            var visualAmountsMainByNodeId = CalculateVisualAmountsMain(mainFormula, applyCompositionDisplayFactorMain, analysisValues, formulaRelatedData, formulasByTypedId, 1.0, unitConverterComposition, unitConverterNutrient);
            return visualAmountsMainByNodeId;
        }

        private Dictionary<int, VisualAmountsMainNodeData> CalculateVisualAmountsMain(FormulaData mainFormula, double applyCompositionDisplayFactorMain,
            List<IngredientAnalysisValues> analysisValues, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, 
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, double evaporationFactor, UnitConverterComposition unitConverterComposition, UnitConverterNutrient unitConverterNutrient)
        {
            // Calculate visual amounts
            CalculateVisualAmountsAbsAndPercMain(mainFormula, applyCompositionDisplayFactorMain, formulaRelatedData, formulasByTypedId, evaporationFactor, 
                unitConverterComposition, out var visualAmountsMainByNodeId, out var nodeDataByNodeId);
            // Runs on the reversed tree and needs the node data from the first pass. It fills the
            // DM/ref absolute values in visualAmountsMainByNodeId.
            CalculateVisualAmountsAbsoluteDmAndRefMain(mainFormula, analysisValues, formulaRelatedData, formulasByTypedId, unitConverterNutrient, visualAmountsMainByNodeId, nodeDataByNodeId);
            // Must come last, because its percentages divide the DM/ref absolute values set by the
            // previous pass.
            CalculateVisualAmountsPercentageDmAndRefMain(mainFormula, applyCompositionDisplayFactorMain, formulaRelatedData, formulasByTypedId, visualAmountsMainByNodeId);

            return visualAmountsMainByNodeId;
        }

        /// <summary>
        /// First, forward pass: builds one entry per node in both dictionaries, root included. Each
        /// node's share of the main formula is derived from its parent's entry, so a parent must be
        /// visited before its children. It also tracks the reference nutrient ids along the current
        /// path.
        /// </summary>
        private void CalculateVisualAmountsAbsAndPercMain(FormulaData mainFormula, double applyCompositionDisplayFactorMain,
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, double evaporationFactor, 
            UnitConverterComposition unitConverterComposition,
            out Dictionary<int, VisualAmountsMainNodeData> visualAmountsMainByNodeId, out Dictionary<int, CalculateVisualAmountsMainNodeData> nodeDataByNodeId)
        {
            FormulaData parentFormula = mainFormula;
            int prevParentNodeId = 0;
            // Parallel stacks: referenceNutrientIds holds the parent node ids on the current path
            // from the root, and formulaReferenceNutrientIds holds each such formula's reference
            // nutrient id, with 0 for none.
            var referenceNutrientIds = new List<int> { prevParentNodeId };
            var referenceNutrientId = RegisterReferenceNutrientId(mainFormula);
            var formulaReferenceNutrientIds = new List<int> { referenceNutrientId };

            // The main formula is the whole, so its share of itself is 1.
            double? mainAmountPercentage = 1;
            double? mainAmountAbsoluteDM = mainAmountPercentage;

            double? amountAbsoluteTotal = CalculateAmountAbsoluteTotal(mainFormula);
            var amountPercentageTotal = CalculateVisualAmountPercentageTotal(mainFormula);

            // Example: absolute total 1000, visual percentages summing to 100 and display factor
            // 100 give 1000 / 100 * 100 = 1000. A zero in either total gives 0 to avoid dividing
            // by zero.
            double? mainAmountAbsolute = amountAbsoluteTotal == 0 || amountPercentageTotal == 0 ? 0 : (amountAbsoluteTotal / amountPercentageTotal) * applyCompositionDisplayFactorMain;
            var mainReferenceValue = CalculateFormulaReferenceNutrientIds(formulaReferenceNutrientIds);

            var evaporationFactorMain = evaporationFactor;
            var mainNodeDataCalculated = new VisualAmountsMainNodeData(mainAmountPercentage, mainAmountAbsolute, evaporationFactorMain, evaporationFactor);
            var mainNodeData = new CalculateVisualAmountsMainNodeData(mainAmountPercentage, amountAbsoluteTotal,
                mainAmountAbsoluteDM, mainAmountAbsolute, mainReferenceValue, evaporationFactorMain, evaporationFactor);

            visualAmountsMainByNodeId = new Dictionary<int, VisualAmountsMainNodeData> { { prevParentNodeId, mainNodeDataCalculated } };
            nodeDataByNodeId = new Dictionary<int, CalculateVisualAmountsMainNodeData> { { prevParentNodeId, mainNodeData } };

            CalculateVisualAmountsMainNodeData parentNodeData = mainNodeData;
            // Top-level children divide by the display factor passed in; children of sub-recipes
            // divide by the main formula's display factor computed afresh.
            var parentFactor = applyCompositionDisplayFactorMain;
            var materialTree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            foreach (var treeNode in materialTree.TreeNodesWithoutRoot)
            {
                var materialTypedId = materialTree.GetTypedIdForNodeId(treeNode.NodeId);

                var registered = false;
                if (treeNode.ParentNodeId != prevParentNodeId)
                {
                    if (treeNode.ParentNodeId == 0)
                    {
                        parentFormula = mainFormula;
                        parentFactor = applyCompositionDisplayFactorMain;
                    }
                    else
                    {
                        parentFormula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(treeNode.ParentNodeId, materialTree, formulasByTypedId);
                        parentFactor = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);
                    }

                    // Throws when the parent has no entry yet, which happens only if a child comes
                    // before its parent in the walk.
                    if (!nodeDataByNodeId.TryGetValue(treeNode.ParentNodeId, out parentNodeData))
                    {
                        throw new KeyNotFoundException($"{nameof(treeNode.NodeId)} {treeNode.ParentNodeId}");
                    }

                    // A parent already on the path means the walk has moved back up: entries after
                    // it are dropped. Example: path [0, 5] and parent 0 truncates to [0]. An
                    // unseen parent is pushed with its formula's reference nutrient id.
                    var referenceNutrientIndex = referenceNutrientIds.IndexOf(treeNode.ParentNodeId);
                    if (referenceNutrientIndex != -1)
                    {
                        var count = referenceNutrientIds.Count - (referenceNutrientIndex + 1);
                        referenceNutrientIds.RemoveRange(referenceNutrientIndex + 1, count);
                        formulaReferenceNutrientIds.RemoveRange(referenceNutrientIndex + 1, count);
                    }
                    else
                    {
                        referenceNutrientIds.Add(treeNode.ParentNodeId);
                        referenceNutrientId = RegisterReferenceNutrientId(parentFormula);
                        formulaReferenceNutrientIds.Add(referenceNutrientId);
                        registered = true;
                    }

                    prevParentNodeId = treeNode.ParentNodeId;
                }

                var compositionValue = parentFormula.Composition.Find(materialTypedId) ?? new CompositionValue(materialTypedId, false);

                // Example: a parent with share 0.4 of the main formula and a child at visual
                // percentage 25 with factor 100 give 0.1; times a main display factor of 100 this
                // shows as 10.
                var visualAmountPercentageMain = parentNodeData.FormulaVisualAmountPercentageMain * compositionValue.VisualAmountPercentage / parentFactor;
                var mainAmountPercentageCalculated = visualAmountPercentageMain * applyCompositionDisplayFactorMain;

                // Same chain of multiplications for the absolute amount, starting from the
                // parent's absolute amount within the main formula.
                var visualAmountAbsoluteMain = parentNodeData.FormulaVisualAmountAbsoluteMain * compositionValue.VisualAmountPercentage / parentFactor;
                var mainAmountAbsoluteCalculated = unitConverterComposition.ConvertValueFromBaseToUnitSystem(visualAmountAbsoluteMain);
                mainAmountAbsoluteCalculated = _visualValuesHelper.ApplyFactor100(mainFormula, mainAmountAbsoluteCalculated, true);

                if (materialTypedId.IsRecipeBase())
                {
                    var formula = formulasByTypedId.GetValueForKey(materialTypedId);
                    // These values become the parent data of this recipe's own children. With
                    // absolute composition the share is 1 and the total is the absolute total
                    // divided by the evaporation factor; otherwise the share is the summed amounts
                    // and the total is 1.
                    mainAmountPercentage = formula.HasAbsoluteComposition ? 1.0 : CalculateAmountAbsoluteTotal(formula);
                    amountAbsoluteTotal = formula.HasAbsoluteComposition ? CalculateAmountAbsoluteTotal(formula) / formula.EvaporationFactor : 1.0;
                    mainAmountAbsoluteDM = visualAmountPercentageMain;
                    mainAmountAbsolute = visualAmountAbsoluteMain;
                    // Evaporation factors multiply along the path; for example 1.0, then 0.95,
                    // then 0.9 give 0.855.
                    evaporationFactor = parentNodeData.EvaporationFactor * formula.EvaporationFactor;

                    // The distinct reference nutrient set of the current path is rebuilt for every
                    // sub-recipe.
                    mainReferenceValue = CalculateFormulaReferenceNutrientIds(formulaReferenceNutrientIds);

                    // Flags a sub-recipe whose amounts are non-zero but differ by more than 1e-6
                    // from the expected total: the evaporation factor for percentual formulas, 1.0
                    // otherwise. For example, a percentual recipe with evaporation 1.0 summing to
                    // 0.98 is flagged.
                    compositionValue.Not100Percent = Math.Abs(mainAmountPercentage.Value) > 0.000001 && 
                        Math.Abs(mainAmountPercentage.Value - (formula.IsPercentual ? formula.EvaporationFactor : 1.0)) > 0.000001;
                }
                else if (materialTypedId.IsIngredient())
                {
                    // Ingredients have no children, so their formula-level values are null; the
                    // evaporation factor is inherited from the parent.
                    mainAmountPercentage = null;
                    amountAbsoluteTotal = null;
                    mainAmountAbsoluteDM = null;
                    mainAmountAbsolute = null;
                    mainReferenceValue = null;
                    evaporationFactor = parentNodeData.EvaporationFactor;
                }
                else
                {
                    // Only ingredients and recipes are expected in the tree; any other domain type
                    // stops the calculation.
                    throw new NotImplementedException($"BestmixDomainType {materialTypedId.DomainTypeName}");
                }

                var visualAmountsMainCalculated = new VisualAmountsMainNodeData(mainAmountPercentageCalculated, mainAmountAbsoluteCalculated, parentNodeData.EvaporationFactor, evaporationFactor);
                var visualAmountsMain = new CalculateVisualAmountsMainNodeData(mainAmountPercentage, amountAbsoluteTotal, 
                    mainAmountAbsoluteDM, mainAmountAbsolute, mainReferenceValue, parentNodeData.EvaporationFactor, evaporationFactor);

                // Add throws on a repeated node id, so each node gets exactly one entry in both
                // dictionaries.
                visualAmountsMainByNodeId.Add(treeNode.NodeId, visualAmountsMainCalculated);
                nodeDataByNodeId.Add(treeNode.NodeId, visualAmountsMain);
            }
        }

        /// <summary>
        /// Returns 0 for a formula without a valid reference nutrient; 0 keeps the parallel stacks
        /// aligned and is filtered out later by the id &gt; 0 test.
        /// </summary>
        private static int RegisterReferenceNutrientId(FormulaData formula)
        {
            var referenceNutrientId = 0;

            if (formula.HasValidReferenceNutrientAndValue)
            {
                referenceNutrientId = formula.ReferenceNutrientId.Value;
            }

            return referenceNutrientId;
        }

        /// <summary>
        /// Example: [0, 12, 0, 12] gives [12]; a path without any reference nutrient gives null,
        /// not an empty list.
        /// </summary>
        private static List<int> CalculateFormulaReferenceNutrientIds(List<int> referenceNutrientIds)
        {
            var isNeeded = referenceNutrientIds.Where(id => id > 0).Distinct().ToList();
            if (isNeeded.Count == 0)
            {
                isNeeded = null;
            }

            return isNeeded;
        }

        /// <summary>
        /// Second pass, over the reversed tree so children come before their recipe node. It adds
        /// amount-weighted dry matter and reference contents into each parent's node data and sets
        /// the DM/ref main visual absolutes per node. It also keeps running sums per reference
        /// nutrient id, which a recipe node reads for its own reference nutrient.
        /// </summary>
        private void CalculateVisualAmountsAbsoluteDmAndRefMain(FormulaData mainFormula, List<IngredientAnalysisValues> analysisValues, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData,
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, UnitConverterNutrient unitConverterNutrient, Dictionary<int, VisualAmountsMainNodeData> visualAmountsMainByNodeId, 
            Dictionary<int, CalculateVisualAmountsMainNodeData> nodeDataByNodeId)
        {
            var materialTree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            // Running sums per reference nutrient id, kept across parent groups and trimmed or
            // extended to the current parent's nutrient set whenever the parent changes.
            var analysisValuesByNutrientId = new Dictionary<int, double?>();

            FormulaData parentFormula = null;
            int prevParentNodeId = int.MinValue;
            CalculateVisualAmountsMainNodeData parentNodeData = default;
            Dictionary<int, AnalysisValueCollection> analysisValuesByIngredientId = null;

            foreach (var treeNode in materialTree.TreeNodesWithoutRootReversed)
            {
                var materialTypedId = materialTree.GetTypedIdForNodeId(treeNode.NodeId);

                var registered = false;
                if (treeNode.ParentNodeId != prevParentNodeId)
                {
                    if (treeNode.ParentNodeId == 0)
                    {
                        parentFormula = mainFormula;
                    }
                    else
                    {
                        parentFormula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(treeNode.ParentNodeId, materialTree, formulasByTypedId);
                    }

                    if (!nodeDataByNodeId.TryGetValue(treeNode.ParentNodeId, out parentNodeData))
                    {
                        throw new KeyNotFoundException($"{nameof(treeNode.NodeId)} {treeNode.ParentNodeId}");
                    }

                    // Per parent group, the ingredient analyses that match the parent formula,
                    // keyed by ingredient id; ToDictionary throws if one ingredient appears twice
                    // for the same parent.
                    analysisValuesByIngredientId = analysisValues?.Where(x => x.Match(parentFormula)).ToDictionary(x => x.IngredientId, x => x.Analysis);

                    if (analysisValuesByNutrientId.Count > (parentNodeData.FormulaReferenceNutrientIds?.Count ?? 0))
                    {
                        var unneeded = analysisValuesByNutrientId.Keys.Except(parentNodeData.FormulaReferenceNutrientIds ?? new List<int>()).ToList(); // keys are sorted but don't need to be
                        unneeded.ForEach(id => analysisValuesByNutrientId.Remove(id));
                    }
                    else if (analysisValuesByNutrientId.Count < (parentNodeData.FormulaReferenceNutrientIds?.Count ?? 0))
                    {
                        var needed = parentNodeData.FormulaReferenceNutrientIds.Except(analysisValuesByNutrientId.Keys).ToList(); // keys are sorted but don't need to be
                        // Nutrient ids that enter the set start at 0 before their children's
                        // contributions are added.
                        needed.ForEach(id => analysisValuesByNutrientId.Add(id, 0));
                    }

                    prevParentNodeId = treeNode.ParentNodeId;
                }

                var compositionValue = parentFormula.Composition.Find(materialTypedId) ?? new CompositionValue(materialTypedId, false);
                var visualAmountsMain = GetVisualAmountsMainNodeData(treeNode.NodeId, visualAmountsMainByNodeId);

                // Per-node values for each path nutrient start at 0 and stay 0 when the ingredient
                // has no analysis value for it.
                var analysisValuesByNutrientIdCalculation = new Dictionary<int, double?>();
                
                if (parentNodeData.FormulaReferenceNutrientIds != null)
                {
                    foreach (var formulaReferenceNutrientId in parentNodeData.FormulaReferenceNutrientIds)
                    {
                        analysisValuesByNutrientIdCalculation.Add(formulaReferenceNutrientId, 0);
                    }
                }

                double? dryMatter = null, referenceValue = null, referenceValueFormula = null;
                
                // For an ingredient, dry matter, the main formula's reference content and the
                // parent formula's reference content are read from its analysis; any missing value
                // stays null.
                if (materialTypedId.IsIngredient())
                {
                    if (analysisValuesByIngredientId != null && analysisValuesByIngredientId.TryGetValue(materialTypedId.Id, out var analysis))
                    {
                        if (_systemNutrientDryMatterId != null)
                        {
                            var value = analysis.GetByNutrientId(_systemNutrientDryMatterId.Value);
                            if (value != null)
                            {
                                dryMatter = value.PersistedValue;
                            }
                        }

                        if (mainFormula.HasValidReferenceNutrientAndValue)
                        {
                            var value = analysis.GetByNutrientId(mainFormula.ReferenceNutrientId.Value);
                            if (value != null)
                            {
                                referenceValue = value.PersistedValue;
                            }
                        }

                        if (parentFormula.HasValidReferenceNutrientAndValue)
                        {
                            var value = analysis.GetByNutrientId(parentFormula.ReferenceNutrientId.Value);
                            if (value != null)
                            {
                                referenceValueFormula = value.PersistedValue;
                            }
                        }

                        if (parentNodeData.FormulaReferenceNutrientIds != null)
                        {
                            foreach (int freeNutrientId in parentNodeData.FormulaReferenceNutrientIds)
                            {
                                var value = analysis.GetByNutrientId(freeNutrientId);
                                if (value != null)
                                {
                                    var analysisValue = value.PersistedValue;
                                    if (analysisValue != null)
                                    {
                                        // Only non-null persisted values overwrite the 0 preset
                                        // for that nutrient.
                                        analysisValuesByNutrientIdCalculation[freeNutrientId] = value.PersistedValue;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (materialTypedId.IsRecipeBase())
                {
                    // A recipe node reads its own reference content from the running sums and its
                    // DM/ref main values from its entry, which its children filled earlier in this
                    // reversed walk.
                    var formula = FormulaDataMaterialTreeHelper.GetFormulaForNodeId(treeNode.NodeId, materialTree, formulasByTypedId);
                    if (formula.HasValidReferenceNutrientAndValue)
                    {
                        referenceValue = analysisValuesByNutrientId.GetValueForKey(formula.ReferenceNutrientId.Value);
                    }

                    parentNodeData.ReferenceValue = referenceValue;
                    registered = true;

                    // The recipe's own entry must exist, having been created in the first pass.
                    if (!nodeDataByNodeId.TryGetValue(treeNode.NodeId, out var childNodeData))
                    {
                        throw new KeyNotFoundException($"{nameof(treeNode.NodeId)} {treeNode.ParentNodeId}");
                    }

                    dryMatter = childNodeData.DryMatterValueMain;
                    referenceValue = childNodeData.ReferenceValueMain;
                    referenceValueFormula = childNodeData.ReferenceValue;
                }
                else
                {
                    throw new NotImplementedException("BestmixDomainType " + materialTypedId.DomainTypeName);
                }

                var amountAbsolute = compositionValue.AmountAbsolute;
                if (amountAbsolute != null && amountAbsolute != 0)
                {
                    // The weight is this child's absolute amount over the parent's absolute total.
                    // For example, 300 of 1000 gives 0.3, and a dry matter of 0.88 adds 0.264.
                    // Null or zero amounts add nothing.
                    var amountAbsoluteFactor = amountAbsolute.Value / parentNodeData.FormulaAmountsAbsoluteTotal;
                    if (dryMatter != null)
                    {
                        parentNodeData.DryMatterValueMain = parentNodeData.DryMatterValueMain.GetValueOrDefault() + dryMatter.Value * amountAbsoluteFactor;
                        registered = true;
                    }
                    if (referenceValue != null)
                    {
                        parentNodeData.ReferenceValueMain = parentNodeData.ReferenceValueMain.GetValueOrDefault() + referenceValue.Value * amountAbsoluteFactor;
                        registered = true;
                    }
                    if (referenceValueFormula != null)
                    {
                        parentNodeData.ReferenceValue = parentNodeData.ReferenceValue.GetValueOrDefault() + referenceValueFormula.Value * amountAbsoluteFactor;
                        registered = true;
                    }
                    if (parentNodeData.FormulaReferenceNutrientIds != null)
                    {
                        foreach (int referenceNutrientId in parentNodeData.FormulaReferenceNutrientIds)
                        {
                            var analysisValueCalculation = analysisValuesByNutrientIdCalculation[referenceNutrientId];
                            if (analysisValueCalculation != null)
                            {
                                // Running sums gather the weighted content of each path nutrient
                                // for the recipe node visited later in this walk.
                                analysisValuesByNutrientId[referenceNutrientId] = analysisValuesByNutrientId[referenceNutrientId] + (analysisValueCalculation.Value * amountAbsoluteFactor);
                            }
                        }
                    }
                }

                // A node without dry matter gets 0; the parent's evaporation factor is applied so
                // the value matches the main formula's basis.
                visualAmountsMain.VisualAmountAbsoluteDMMain = visualAmountsMain.VisualAmountAbsoluteMain * dryMatter.GetValueOrDefault() * parentNodeData.EvaporationFactor;

                // The reference value is converted into the unit system only when the main formula
                // has a reference nutrient.
                if (mainFormula.ReferenceNutrientId != null)
                {
                    referenceValue = ConvertReferenceValueFromBase(mainFormula, referenceValue, unitConverterNutrient);
                }

                visualAmountsMain.VisualAmountAbsoluteRefMain = visualAmountsMain.VisualAmountAbsoluteMain * referenceValue.GetValueOrDefault() * parentNodeData.EvaporationFactor;

                // The parent formula's reference nutrient is used, but the choice between absolute
                // and weight-base conversion follows the main formula.
                if (parentFormula.ReferenceNutrientId != null)
                {
                    referenceValueFormula = mainFormula.HasAbsoluteComposition
                        ? unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute(referenceValueFormula, parentFormula.ReferenceNutrientId.Value, false)
                        : unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(referenceValueFormula, parentFormula.ReferenceNutrientId.Value, true);
                }

                compositionValue.VisualAmountAbsoluteRef = visualAmountsMain.VisualAmountAbsoluteMain * referenceValueFormula.GetValueOrDefault() * parentNodeData.EvaporationFactor;

                // The node data is written back so the change is kept even if it is a copy.
                visualAmountsMainByNodeId[treeNode.NodeId] = visualAmountsMain;

                // The parent entry is written back only when this node changed it, so the
                // untouched entry is not replaced.
                if (registered)
                {
                    nodeDataByNodeId[treeNode.ParentNodeId] = parentNodeData;
                }
            }
        }

        /// <summary>
        /// Third pass: turns the DM/ref absolute main values into percentages. Main-level values
        /// are relative to the sum over the root's direct children, divided by the display factor.
        /// Example: children at 40 and 60 with factor 100 give a total of 1, so the child at 40
        /// shows 40.
        /// </summary>
        private void CalculateVisualAmountsPercentageDmAndRefMain(FormulaData mainFormula, double applyCompositionDisplayFactorMain,
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, 
            Dictionary<int, VisualAmountsMainNodeData> visualAmountsMainByNodeId)
        {
            var materialTree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            var directChildren = materialTree.GetChildNodeIdsForParent(0).Select(nodeId => GetVisualAmountsMainNodeData(nodeId, visualAmountsMainByNodeId)).ToList();
            var totalSumAbs = directChildren.Sum(x => x.VisualAmountAbsoluteDMMain.GetValueOrDefault()) / applyCompositionDisplayFactorMain;
            var totalSumRef = directChildren.Sum(x => x.VisualAmountAbsoluteRefMain.GetValueOrDefault()) / applyCompositionDisplayFactorMain;

            // Every node, root included, gets percentages relative to the main totals; a node with
            // no DM or reference value gets 0 instead of a division.
            foreach (var treeNode in materialTree.TreeNodes)
            {
                var materialTypedId = materialTree.GetTypedIdForNodeId(treeNode.NodeId);
                var visualAmountsMain = GetVisualAmountsMainNodeData(treeNode.NodeId, visualAmountsMainByNodeId);
                visualAmountsMain.VisualAmountPercentageDMMain = visualAmountsMain.VisualAmountAbsoluteDMMain.GetValueOrDefault() != 0 ? visualAmountsMain.VisualAmountAbsoluteDMMain / totalSumAbs : 0;
                visualAmountsMain.VisualAmountPercentageRefMain = visualAmountsMain.VisualAmountAbsoluteRefMain.GetValueOrDefault() != 0 ? visualAmountsMain.VisualAmountAbsoluteRefMain / totalSumRef : 0;
                visualAmountsMainByNodeId[treeNode.NodeId] = visualAmountsMain;

                // For recipe nodes the composition values also get DM and reference percentages
                // relative to the recipe's own children, not to the main formula.
                if (materialTypedId.IsRecipeBase())
                {
                    var formula = formulasByTypedId.GetValueForKey(materialTypedId);
                    var applyCompositionDisplayFactor = FormulaDataVisualValuesHelper.ApplyCompositionDisplayFactor(mainFormula);

                    var subtreeChildrenNodeIds = materialTree.GetChildNodeIdsForParent(treeNode.NodeId);
                    // The DM total of the subtree is taken over the recipe's direct children in
                    // the tree, divided by the main formula's display factor.
                    var totalSumSubtree = subtreeChildrenNodeIds.Select(nodeId => GetVisualAmountsMainNodeData(nodeId, visualAmountsMainByNodeId))
                        .ToList().Sum(x => x.VisualAmountAbsoluteDMMain.GetValueOrDefault()) / applyCompositionDisplayFactor;
                    foreach (var childNodeId in subtreeChildrenNodeIds)
                    {
                        var child = GetVisualAmountsMainNodeData(childNodeId, visualAmountsMainByNodeId);
                        var childMaterialTypedId = materialTree.GetTypedIdForNodeId(childNodeId);

                        var compositionValue = formula.Composition.Find(childMaterialTypedId);
                        if (compositionValue == null)
                        {
                            compositionValue = new CompositionValue(childMaterialTypedId, false);
                        }
                        compositionValue.VisualAmountPercentageDM = child.VisualAmountAbsoluteDMMain.GetValueOrDefault() != 0 ? child.VisualAmountAbsoluteDMMain / totalSumSubtree : 0;
                    }

                    // The reference total is summed over the formula's composition values, which
                    // the second pass gave their VisualAmountAbsoluteRef.
                    var totalSumSubtreeRef = formula.Composition.Sum(x => x.VisualAmountAbsoluteRef.GetValueOrDefault()) / applyCompositionDisplayFactor;
                    foreach (var compositionValue in formula.Composition)
                    {
                        compositionValue.VisualAmountPercentageRef = compositionValue.VisualAmountAbsoluteRef.GetValueOrDefault() != 0 ? compositionValue.VisualAmountAbsoluteRef / totalSumSubtreeRef : 0;
                    }
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException naming the node id when the node has no entry.
        /// </summary>
        private static VisualAmountsMainNodeData GetVisualAmountsMainNodeData(int treeNodeId, Dictionary<int, VisualAmountsMainNodeData> visualAmountsMainByNodeId)
        {
            if (!visualAmountsMainByNodeId.TryGetValue(treeNodeId, out var child))
            {
                throw new KeyNotFoundException($"{nameof(NorrorelTreeNode.NodeId)} {treeNodeId}");
            }

            return child;
        }

        /// <summary>
        /// Null visual percentages count as 0, so an empty composition totals 0.
        /// </summary>
        public double CalculateVisualAmountPercentageTotal(FormulaData formula)
        {
            return formula.Composition.Sum(compositionValue => compositionValue.VisualAmountPercentage.GetValueOrDefault());
        }

        /// <summary>
        /// Weighted sum of the consolidated visual percentages of the reference constraint's
        /// numerator materials at one node. For example, 20 with factor 1 and 10 with factor 0.5
        /// give 25. The node and every numerator id must have consolidated data.
        /// </summary>
        private static double CalculateTotalVisualPercentageExternalSum(int nodeId, ExternalConstraint referenceExternalConstraint, 
            Dictionary<int, Dictionary<int, VisualConsolidatedAmounts>> visualConsolidatedAmountsByIngredientIdByNodeId)
        {
            double totalAmountExternalSum = 0;

            var dataByMaterialId = visualConsolidatedAmountsByIngredientIdByNodeId.GetValueForKey(nodeId);
            foreach (var referenceExternalConstraintValue in referenceExternalConstraint.Constraints.NumeratorConstraints)
            {
                var data = dataByMaterialId.GetValueForKey(referenceExternalConstraintValue.Id);
                var amount = data.VisualAmountPercentage.GetValueOrDefault();
                totalAmountExternalSum += amount * referenceExternalConstraintValue.Factor;
            }
            return totalAmountExternalSum;
        }

        /// <summary>
        /// With a reference external constraint set and present on the main formula, every
        /// composition value of the main formula and of its included recipes gets its share, in
        /// percent, of the weighted sum of the constraint's numerator materials at that node.
        /// </summary>
        public void CalculateVisualAmountsExternalSum(RecipeMultiblend entity, FormulaData mainFormula, IDictionary<int, ExternalConstraint> externalConstraintsById,
            FormulaCache multiblendFormulaCache, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            // The reference constraint applies only if its id is configured, it exists in the
            // given constraints, and the main formula carries it as an external material
            // constraint.
            var referenceExternalConstraint = _referenceExternalConstraintId.HasValue ? externalConstraintsById.GetValueForKey(_referenceExternalConstraintId.Value) : null;
            if (referenceExternalConstraint == null || !mainFormula.ExternalMaterialConstraints.Any(x => x.Id == referenceExternalConstraint.Id))
            {
                return;
            }

            // Consolidation yields, per formula node id, the visual amounts per ingredient that
            // the numerator sum reads.
            new FormulaDataConsolidatedCompositionHelper(_businessServices).ConsolidateComposition(entity, mainFormula, multiblendFormulaCache, formulaRelatedData, formulasByTypedId,
                out var visualConsolidatedAmountsByIngredientIdByNodeId);
            // The main-level visual amounts stored in formulaRelatedData for this main formula are
            // updated in place.
            var visualAmountsMainByNodeId = formulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);
            var materialTree = formulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainFormula.Model.TypedId);

            // Node 0 is put first so the main formula's own children are handled along with every
            // recipe node's children.
            var formulaNodeIds = materialTree.TreeNodesWithoutRoot.Where(node => materialTree.GetTypedIdForNodeId(node.NodeId).IsRecipeBase()).Select(node => node.NodeId).Prepend(0);
            foreach (var formulaNodeId in formulaNodeIds)
            {
                var formula = formulaNodeId == 0 ? mainFormula : FormulaDataMaterialTreeHelper.GetFormulaForNodeId(formulaNodeId, materialTree, formulasByTypedId);
                var totalVisualPercentageExternalSum = CalculateTotalVisualPercentageExternalSum(formulaNodeId, referenceExternalConstraint, visualConsolidatedAmountsByIngredientIdByNodeId);
                foreach (var childNodeId in materialTree.GetChildNodeIdsForParent(formulaNodeId))
                {
                    var compositionValue = formula.Composition.Find(materialTree.GetTypedIdForNodeId(childNodeId));
                    // Children with no composition value in their formula get no external-sum
                    // share.
                    if (compositionValue != null)
                    {
                        SetVisualAmountsExternalSum(childNodeId, compositionValue, totalVisualPercentageExternalSum, visualAmountsMainByNodeId);
                    }
                }
            }
        }

        /// <summary>
        /// Example: a visual percentage of 10 against a numerator sum of 25 gives 10 / 25 * 100 =
        /// 40.
        /// </summary>
        private static void SetVisualAmountsExternalSum(int nodeId, CompositionValue compositionValue, double totalVisualPercentageExternalSum,
            Dictionary<int, VisualAmountsMainNodeData> visualAmountsMainByNodeId)
        {
            var visualAmountsMain = GetVisualAmountsMainNodeData(nodeId, visualAmountsMainByNodeId);
            visualAmountsMain.VisualAmountPercentageExternalSum = compositionValue.VisualAmountPercentage / totalVisualPercentageExternalSum * 100;
            visualAmountsMainByNodeId[nodeId] = visualAmountsMain;
        }

        /// <summary>
        /// Always throws; since the method is async, the exception is carried by the returned task
        /// and shows when it is awaited.
        /// </summary>
        public async Task SetVisualAmountAbsoluteMain(FormulaData mainFormula, NorrorelTypedId materialTypedId, bool isConcentrate, string fieldNameOriginal, double? value,
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            throw new NotImplementedException("SetVisualAmountAbsoluteMain in Multiblend");
        }

        /// <summary>
        /// Always throws; the exception is carried by the returned task, as for
        /// SetVisualAmountAbsoluteMain.
        /// </summary>
        public async Task SetVisualAmountPercentage(RecipeMultiblend entity, FormulaData mainFormula, NorrorelTypedId materialTypedId, 
            bool isConcentrate, string fieldNameOriginal, double? value, bool correct100Percent, IDictionary<int, ExternalConstraint> externalConstraintsById,
            RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, 
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            throw new NotImplementedException("SetVisualAmountPercentage in Multiblend");
        }

        /// <summary>
        /// Always throws; the exception is carried by the returned task, as for the other setters.
        /// </summary>
        public async Task SetVisualAmountPercentageMain(RecipeMultiblend entity, FormulaData mainFormula, NorrorelTypedId materialTypedId, bool isConcentrate, string fieldNameOriginal,
            double? value, bool correct100Percent, IDictionary<int, ExternalConstraint> externalConstraintsById, RecipeMultiblendFormulaRelatedData globalFormulaRelatedData, 
            RecipeMultiblendDimensionFormulaRelatedData formulaRelatedData, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId)
        {
            throw new NotImplementedException("SetVisualAmountPercentageMain in Multiblend");
        }

        /// <summary>
        /// Flattens only the main formula's direct composition, each entry tagged with the main
        /// formula's typed id; nested recipes are not expanded.
        /// </summary>
        public List<FlattenedCompositionValue> GetFlattenedComposition(FormulaData mainFormula)
        {
            return mainFormula.Composition.Select(x => new FlattenedCompositionValue(mainFormula.Model.TypedId, x)).ToList();
        }

        /// <summary>
        /// Scales a visual percentage to an absolute amount. For example, an absolute total of 1000
        /// and a visual total of 100 turn 25 into 250. The visual total is taken as 100 when it is
        /// zero or the formula is percentual with absolute composition. A percentual formula with a
        /// zero absolute total uses its evaporation factor as the total.
        /// </summary>
        private double? CalculateNewAmount(FormulaData mainFormula, double? value)
        {
            var totalVisualAmount = CalculateVisualAmountPercentageTotal(mainFormula);
            if (totalVisualAmount == 0 || (mainFormula.HasAbsoluteComposition && mainFormula.IsPercentual))
            {
                totalVisualAmount = 100.0;
            }

            var total = CalculateAmountAbsoluteTotal(mainFormula);
            if (mainFormula.IsPercentual && total == 0)
            {
                total = mainFormula.EvaporationFactor;
            }

            var factor = (total / totalVisualAmount); // as we go from absolute value we need to divide by (100 so that the responsiveness is not remove)
            return factor * value;
        }
    }
}
