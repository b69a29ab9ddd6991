/*
 * Converts production order compositions and material constraints between stored base values and
 * displayed ("visual") values, and builds the row collections for the lot, nutrient-control,
 * material and consolidated material views. Amount-type values are scaled by 100. Absolute values
 * go through the injected composition unit converter, and nutrient values through a nutrient
 * converter built for each call. Dynamic nutrient values for lots come from a walk that starts at
 * the main order and descends into included orders, reading orders, lots, products and tree data
 * from one shared state keyed by id. Material rows follow the main order's material tree, and
 * per-level state is rebuilt whenever the parent node changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;


namespace Bestmix.Business.Helpers.Procision.ProductionOrders
{
    /// <summary>
    /// Instance members need the two converters passed to the constructor. Static members work only
    /// on their arguments; some of them take an instance of this class as a parameter to reach the
    /// converters.
    /// </summary>
    public sealed class ProductionOrderCompositionHelper
    {
        /// <summary>
        /// Used only by CalculateLotVisualPrice, which hands it on to the lot visual quantity
        /// calculation.
        /// </summary>
        private readonly UnitConverter.UnitConverter _unitConverter;
        /// <summary>
        /// Converts absolute composition amounts and constraint limits between base units and the
        /// user's unit system.
        /// </summary>
        private readonly UnitConverterComposition _unitConverterComposition;

        public ProductionOrderCompositionHelper(UnitConverter.UnitConverter unitConverter, UnitConverterComposition unitConverterComposition)
        {
            _unitConverter = unitConverter;
            _unitConverterComposition = unitConverterComposition;
        }

        /// <summary>
        /// The three amount types are stored as fractions and shown as percentages, so 0.25 becomes
        /// 25. The two absolute types are converted to the unit system. A null value stays null on
        /// the percentage path. Any other type name, including null, throws
        /// NotImplementedException, so callers may only pass the constraint types listed here.
        /// </summary>
        public double? ConvertToVisual(double? value, string constraintTypeName)
        {
            if (constraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name
                || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name
                || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
            {
                return value * 100;
            }

            if (constraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name
                || constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name)
            {
                return _unitConverterComposition.ConvertValueFromBaseToUnitSystem(value);
            }

            throw new NotImplementedException("BestmixFormulaMaterialConstraintType " + constraintTypeName);
        }

        /// <summary>
        /// Reverses ConvertToVisual for the amount types, so 25 becomes 0.25. Among the absolute
        /// types only plain Absolute is converted back. AbsoluteRecipe and any other name reach the
        /// NotImplementedException.
        /// </summary>
        public double? ConvertFromVisual(double? value, string constraintTypeName)
        {
            if (constraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name
                || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name
                || constraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
            {
                return value / 100;
            }

            if (constraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
            {
                return _unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
            }

            throw new NotImplementedException("BestmixFormulaMaterialConstraintType " + constraintTypeName);
        }

        /// <summary>
        /// Always takes the absolute path. It is used for quantities and limits that are not tied
        /// to a constraint type.
        /// </summary>
        public double? ConvertToVisualAbsolute(double? value)
        {
            return ConvertToVisual(value, BestmixFormulaMaterialConstraintType.Absolute.Name);
        }

        /// <summary>
        /// Always multiplies by 100. It is used for fractions computed in this class, such as a
        /// value's share of a total.
        /// </summary>
        public double? ConvertToVisualPercentage(double? value)
        {
            return ConvertToVisual(value, BestmixFormulaMaterialConstraintType.Amount.Name);
        }

        /// <summary>
        /// Parent node 0 stands for the main order itself. The allocated quantity therefore comes
        /// from the order's own fields and not from tree node data.
        /// </summary>
        public ProductionOrderMaterialConstraintHelper CreateMaterialConstraintHelperForMainLevel(ProductionOrder mainProductionOrder, ProductionOrdersRelatedData productionOrdersRelatedData)
        {
            // The number of batches must be set, because it is read with .Value just below.
            Ensure.That(mainProductionOrder.NrOfBatches.HasValue, "Can not create helper when number of batches for production order is not set.");

            const int parentNodeId = 0;
            var numberOfBatches = mainProductionOrder.NrOfBatches.Value;
            var ingoingQuantity = mainProductionOrder.IngoingQuantity;
            // A missing visual allocated quantity becomes 0. CreateMaterialConstraintHelper then
            // falls back to the converted ingoing quantity.
            var visualAllocatedQuantity = mainProductionOrder.VisualAllocatedQuantity ?? 0.0;
            // Evaporation is never reverted at main level; only node-level callers can ask for it.
            const bool revertEvaporation = false;

            return CreateMaterialConstraintHelper(mainProductionOrder.Id, parentNodeId, numberOfBatches, ingoingQuantity, visualAllocatedQuantity, revertEvaporation, productionOrdersRelatedData);
        }

        /// <summary>
        /// Decides which visual allocated quantity the helper scales constraints with. For a nested
        /// node (parentNodeId not 0), the passed visualAllocatedQuantity is replaced by the node's
        /// stored base quantity. That quantity is optionally multiplied by the parent node's
        /// evaporation factor and then converted to display units. At main level the passed value
        /// is kept unless it is 0; in that case the ingoing quantity is converted instead. A null
        /// result on either path ends up as 0.
        /// </summary>
        public ProductionOrderMaterialConstraintHelper CreateMaterialConstraintHelper(int mainProductionOrderId, int parentNodeId, int numberOfBatches, double? ingoingQuantity, double visualAllocatedQuantity, bool revertEvaporation, ProductionOrdersRelatedData productionOrdersRelatedData)
        {
            if (parentNodeId != 0)
            {
                // Both dictionary indexers throw KeyNotFoundException when the main order or the
                // node is missing from the related data. A null allocated quantity counts as 0.
                var allocatedQuantity = productionOrdersRelatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[mainProductionOrderId][parentNodeId].AllocatedQuantity ?? 0;
                if (revertEvaporation)
                {
                    var evaporationFactor = productionOrdersRelatedData.EvaporationFactorByParentNodeIdByMainProductionOrderId[mainProductionOrderId][parentNodeId];
                    // Example: an allocated 950 base units with factor 1.05 becomes 997.5 before
                    // conversion.
                    allocatedQuantity *= evaporationFactor;
                }
                visualAllocatedQuantity = ConvertToVisualAbsolute(allocatedQuantity) ?? 0;
            }
            else if (visualAllocatedQuantity == 0)
            {
                visualAllocatedQuantity = ConvertToVisualAbsolute(ingoingQuantity) ?? 0;
            }

            return new ProductionOrderMaterialConstraintHelper(numberOfBatches, visualAllocatedQuantity);
        }

        /// <summary>
        /// Collects pairs of (lot material, owning order) for the given order and, recursively, for
        /// every order it includes through production-order material constraints. The HashSet drops
        /// duplicate pairs when the same included order is reached along more than one path. Every
        /// included order id must be present in productionOrdersById, otherwise the indexer throws.
        /// </summary>
        public static HashSet<(NorrorelTypedId materialTypedId, NorrorelTypedId parentProductionOrderTypedId)> DetermineLotAndParentProductionOrderTypedIds(ProductionOrder productionOrder, ConcurrentDictionary<int, ProductionOrder> productionOrdersById)
        {
            var lotTypedIds = new HashSet<(NorrorelTypedId, NorrorelTypedId)>();
            void DetermineLotTypedIds(ProductionOrder currentProductionOrder)
            {
                // Each lot constraint is paired with the typed id of the order that holds it, so
                // the result shows which order a lot belongs to.
                lotTypedIds.AddRange(currentProductionOrder.ProductionOrderLotConstraints.Select(x => (x.MaterialTypedId, currentProductionOrder.GetTypedId())));
                foreach (var productionOrderConstraint in currentProductionOrder.ProductionOrderMaterialConstraints.Where(x => x.IsProductionOrder))
                {
                    // For constraints flagged IsProductionOrder, the constraint's Id is used as
                    // the key of the included production order.
                    currentProductionOrder = productionOrdersById[productionOrderConstraint.Id];
                    DetermineLotTypedIds(currentProductionOrder);
                }
            }

            DetermineLotTypedIds(productionOrder);

            return lotTypedIds;
        }

        /// <summary>
        /// Sets AmountAbsolute from AmountOnBase for each composition value of the order. Only the
        /// Absolute amount base is supported.
        /// </summary>
        public static void CalculateLotAmountAbsolute(ProductionOrder entity)
        {
            CalculateLotAmountAbsoluteFromAmountOnBase(entity.ProductionOrderComposition);
        }

        /// <summary>
        /// Fills the visual absolute and percentage amounts of the order's composition from
        /// AmountAbsolute. When AmountAbsolute is not yet filled, call CalculateLotAmountAbsolute
        /// first.
        /// </summary>
        public void CalculateLotVisualAmounts(ProductionOrder entity)
        {
            CalculateLotVisualAmountsFromAmountAbsolute(entity.ProductionOrderComposition);
        }

        /// <summary>
        /// Each constraint is converted by its own type name, so every constraint must carry a type
        /// that ConvertToVisual accepts.
        /// </summary>
        private void CalculateMinMaxVisualValues(MaterialConstraintCollection productionOrderConstraints)
        {
            foreach (var materialConstraint in productionOrderConstraints)
            {
                materialConstraint.VisualMaximum = ConvertToVisual(materialConstraint.Maximum, materialConstraint.ConstraintTypeName);
                materialConstraint.VisualMinimum = ConvertToVisual(materialConstraint.Minimum, materialConstraint.ConstraintTypeName);
            }
        }

        private static void CalculateLotAmountAbsoluteFromAmountOnBase(IEnumerable<CompositionValue> composition)
        {
            foreach (var compositionValue in composition)
            {
                // Any other amount base throws partway through the loop. Values processed before
                // it have already been overwritten.
                if (compositionValue.AmountBaseName == nameof(BestmixAmountBase.Absolute))
                {
                    compositionValue.AmountAbsolute = compositionValue.AmountOnBase;
                }
                else
                {
                    throw new NotImplementedException("BestmixAmountBase " + compositionValue.AmountBaseName);
                }
            }
        }

        private void CalculateLotVisualAmountsFromAmountAbsolute(IEnumerable<CompositionValue> composition)
        {
            // The sequence is materialised once so that the total and the loop work on the same
            // items without enumerating twice.
            var compositionArray = composition as CompositionValue[] ?? composition.ToArray();
            // Null amounts count as 0 in the total, but their visual values are set to null below.
            var totalComposition = compositionArray.Sum(x => x.AmountAbsolute.GetValueOrDefault());

            foreach (var compositionValue in compositionArray)
            {
                if (compositionValue.AmountAbsolute == null)
                {
                    compositionValue.VisualAmountAbsolute = null;
                    compositionValue.VisualAmountPercentage = null;
                    compositionValue.VisualAmountPercentageMain = null;
                }
                else if (totalComposition == 0)
                {
                    // When the amounts sum to zero no share can be computed, so values that are
                    // set show 0 instead of a division by zero.
                    compositionValue.VisualAmountAbsolute = 0;
                    compositionValue.VisualAmountPercentage = 0;
                    compositionValue.VisualAmountPercentageMain = 0;
                }
                else
                {
                    compositionValue.VisualAmountAbsolute = ConvertToVisualAbsolute(compositionValue.AmountAbsolute);
                    // The share of the total is shown as a percentage: 30 out of 120 gives 0.25
                    // and then 25. The same value is stored in both percentage fields.
                    compositionValue.VisualAmountPercentageMain = compositionValue.VisualAmountPercentage = ConvertToVisualPercentage(compositionValue.AmountAbsolute / totalComposition);
                }
            }
        }

        /// <summary>
        /// Picks the nutrient selection template: the project template when the shared state is a
        /// project state, otherwise the main order's template looked up by id. It returns at once
        /// when the permitted selection has no dynamic nutrients, so no analysis is calculated in
        /// that case.
        /// </summary>
        public static async ValueTask CalculateLotsDynamicNutrientValues(IBestmixSharedBusinessServices businessServices, ProductionOrder mainProductionOrder, IProcisionSharedState sharedState)
        {
            ITemplateWithNutrientSelections template = sharedState is ProductionOrderProjectSharedState projectSharedState
                ? projectSharedState.ProjectTemplate
                : sharedState.ProductionOrderTemplatesById[mainProductionOrder.TemplateId];
            
            var dynamicNutrients = GetDynamicNutrients(
                template,
                businessServices.Context.Permissions);

            if (!dynamicNutrients.HasDynamicNutrients)
            {
                return;
            }

            await CalculateLotsDynamicNutrientValues(
                businessServices,
                mainProductionOrder,
                sharedState,
                dynamicNutrients);
        }
        
        /// <summary>
        /// Analyses for all lots are computed once for the main order and keyed by lot id. The
        /// order tree is then walked, writing one value per dynamic nutrient into each lot
        /// composition value.
        /// </summary>
        private static async ValueTask CalculateLotsDynamicNutrientValues(
            IBestmixSharedBusinessServices businessServices,
            ProductionOrder mainProductionOrder,
            IProcisionSharedState sharedState,
            DynamicNutrientIterator dynamicNutrients
            )
        {
            var product = sharedState.ProductsById[mainProductionOrder.ProductId];

            var helper = new ProductionOrderCalculateAnalysisHelper(businessServices);

            // Receives every lot in the shared state together with the cached formulas, products
            // and orders.
            var analysisValues = await helper.GetAnalysisFromConstraints(
                mainProductionOrder,
                sharedState.LotsById.Values.ToList(),
                product,
                sharedState.ProcisionFormulaCache,
                sharedState.ProductsById,
                sharedState.ProductionOrdersById
                );

            // Only analyses matching the main order are kept. If the call returns null, the
            // dictionary stays null and every lot gets null nutrient values. ToDictionary throws
            // if two matching analyses share a lot id.
            var analysesByLotId = analysisValues?
                .Where(x => x.Match(mainProductionOrder))
                .ToDictionary(
                    x => x.LotId,
                    x => x.Analysis
                );

            var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(businessServices);
            // The main order's total absolute amount is the denominator for every lot's dry matter
            // share, including lots of included orders lower in the tree.
            var totalAmountAbsolute = mainProductionOrder.ProductionOrderComposition.Sum(x => x.AmountAbsolute ?? 0);

            // We want to, even if the DryMatter is not a dynamic nutrient, have the DryMatter calculated
            // So we know what the DryMatter is of the fed production order (mainProductionorder or package)
            var nutrientIds = dynamicNutrients.NutrientIds.ToHashSet();

            if (mainProductionOrder.AllowMultilevel && mainProductionOrder.HasIncludedProductionOrders && mainProductionOrder.HasValidReferenceNutrientAndValue)
            {
                // We need to calculate the reference nutrient for multilevel blends with included production orders.
                // This is because these reference nutrient values are later used to determine the production order related constraints.
                // We only need the reference nutrient to be determined on the mainProductionOrder level, so we do not need to do it for each package but only for the mainProductionOrder.
                // Do not add to included po composition.
                nutrientIds.Add(mainProductionOrder.ReferenceNutrientId!.Value);
            }

            // The walk starts at the main order with a dry matter sum of 0. The sum it returns is
            // not used here.
            CalculateLotsDynamicNutrientValuesRecursive(
                businessServices,
                mainProductionOrder,
                sharedState,
                dynamicNutrients,
                nutrientIds,
                analysesByLotId,
                unitConverterNutrient,
                totalAmountAbsolute,
                0.0
            );
        }

        /// <summary>
        /// Processes the order's own lot composition first. Then, only when the order allows
        /// multilevel, it recurses into each order listed in its include composition. It returns
        /// the accumulated dry matter value. Every included order id must exist in
        /// ProductionOrdersById.
        /// </summary>
        private static double CalculateLotsDynamicNutrientValuesRecursive(
            IBestmixSharedBusinessServices businessServices,
            ProductionOrder productionOrder,
            IProcisionSharedState sharedState,
            DynamicNutrientIterator dynamicNutrients,
            HashSet<int> nutrientIds,
            Dictionary<int?, AnalysisValueCollection>? analysesByLotId,
            UnitConverterNutrient unitConverterNutrient,
            double totalAmountAbsolute,
            double dryMatterValue = 0.0
        )
        {
            // Calculate the sum of ML and ML-lot-Packages
            dryMatterValue += CalculateLotsDynamicNutrientValuesSingleLevel(
                businessServices,
                productionOrder.ProductionOrderLotComposition,
                sharedState,
                dynamicNutrients,
                nutrientIds,
                analysesByLotId,
                unitConverterNutrient,
                totalAmountAbsolute,
                dryMatterValue
            );

            // For the last part we calculate the nutrientvalues of all child production orders, but we only walk the tree for the parent production order
            if (!productionOrder.AllowMultilevel)
            {
                // Orders without multilevel stop after their own lots, and their included orders
                // are not visited.
                return dryMatterValue;
            }
            
            foreach (var compositionValue in productionOrder.ProductionOrderIncludeComposition)
            {
                // The include composition value's MaterialTypedId.Id is used as the included
                // order's id.
                var includedProductionOrder = sharedState.ProductionOrdersById[compositionValue.MaterialTypedId.Id];

                dryMatterValue += CalculateLotsDynamicNutrientValuesRecursive(
                    businessServices,
                    includedProductionOrder,
                    sharedState,
                    dynamicNutrients,
                    nutrientIds,
                    analysesByLotId,
                    unitConverterNutrient,
                    totalAmountAbsolute,
                    dryMatterValue
                );
            }
            
            return dryMatterValue;
        }

        /// <summary>
        /// For each lot composition value, it gathers the requested nutrient values from the lot's
        /// analysis and adds the lot's weighted dry matter to the running value. It then replaces
        /// the lot's DynamicNutrientValues with one entry per dynamic nutrient, in iterator order,
        /// so the entry positions line up with the template's nutrient columns.
        /// </summary>
        private static double CalculateLotsDynamicNutrientValuesSingleLevel(
            IBestmixSharedBusinessServices businessServices,
            CompositionValueCollection lotComposition,
            IProcisionSharedState sharedState,
            DynamicNutrientIterator dynamicNutrients,
            HashSet<int> nutrientIds,
            Dictionary<int?, AnalysisValueCollection>? analysesByLotId,
            UnitConverterNutrient unitConverterNutrient,
            double totalAmountAbsolute,
            double dryMatterValue
        )
        {
            foreach (var lotCompositionValue in lotComposition)
            {
                // Every requested nutrient starts as null, so a nutrient missing from the analysis
                // yields a null entry instead of no entry.
                var analysisValuesByNutrientId = nutrientIds.ToDictionary(x => x, _ => (double?) null);

                double? dryMatterOnProduct = null;

                var lotId = lotCompositionValue.MaterialTypedId.Id;

                if (
                    analysesByLotId != null &&
                    analysesByLotId.TryGetValue(lotId, out var analysisValueCollection)
                )
                {
                    // Dry matter can only be read when the application settings define a system
                    // dry matter nutrient. Otherwise it stays null, and there is no dry matter
                    // weighting or division for this lot.
                    if (businessServices.ApplicationSettings.SystemNutrientDryMatterId.HasValue)
                    {
                        dryMatterOnProduct = analysisValueCollection
                            .GetByNutrientId(businessServices.ApplicationSettings.SystemNutrientDryMatterId.Value)
                            ?.PersistedValue;
                    }
                    
                    foreach (var nutrientId in nutrientIds)
                    {
                        // Instead of putting all nutrient based calculations in the requested readmodel do this only for the dynamic nutrients
                        // This because we want the non dynamic nutrients to pick from the linker tables themselves.
                        var nutrientValue = analysisValueCollection.GetByNutrientId(nutrientId);

                        if (nutrientValue?.PersistedValue != null)
                        {
                            // Dynamic nutrients go through EnsureLotAnalysisBaseOnProduct, so lots
                            // analysed on dry matter contribute on-product values. Extra ids, such
                            // as the reference nutrient, take the persisted value unchanged.
                            analysisValuesByNutrientId[nutrientId] = dynamicNutrients.Contains(nutrientId) ? 
                                EnsureLotAnalysisBaseOnProduct(nutrientValue, sharedState.LotsById[lotId]) :
                                nutrientValue.PersistedValue;
                        }
                    }
                }

                // Lots with an amount of 0.000001 or less, or without dry matter, add nothing.
                // Example: dry matter 880 for a lot of 250 out of a total of 1000 adds 880 × 0.25
                // = 220.
                if (lotCompositionValue.AmountAbsolute > 0.000001 && dryMatterOnProduct != null)
                {
                    var proportion = lotCompositionValue.AmountAbsolute.Value / totalAmountAbsolute;
                    dryMatterValue += dryMatterOnProduct.Value * proportion;
                }

                // An existing collection is cleared and reused, so repeated runs replace values
                // instead of appending to them.
                EnsureEmptyDynamicNutrientValuesCollection(lotCompositionValue);

                // Only dynamic nutrients produce entries. Extra ids in nutrientIds were used only
                // to fill the dictionary.
                foreach (var nutrientId in dynamicNutrients.NutrientIds)
                {
                    var visualValue = GetVisualValueForDynamicNutrientId(
                        nutrientId,
                        analysisValuesByNutrientId,
                        dryMatterOnProduct,
                        unitConverterNutrient,
                        dynamicNutrients
                    );

                    lotCompositionValue.DynamicNutrientValues!.Add(visualValue);
                }
            }

            return dryMatterValue;
        }

        /// <summary>
        /// Lots whose analysis base is OnDryMatter take the on-product value. For any other base,
        /// the persisted value is returned as it is.
        /// </summary>
        private static double? EnsureLotAnalysisBaseOnProduct(AnalysisValue analysisValue, Lot lot)
        {
            if (lot.AnalysisBase.Name == nameof(BestmixAnalysisBase.OnDryMatter))
            {
                return analysisValue.ValueOnProduct;
            }

            return analysisValue.PersistedValue;
        }

        /// <summary>
        /// The template's nutrient selection values are filtered by the user's permissions and
        /// combined with the template's selection type.
        /// </summary>
        private static DynamicNutrientIterator GetDynamicNutrients(
            ITemplateWithNutrientSelections template,
            PermissionSet permissions
        )
        {
            return new DynamicNutrientIterator(
                DynamicNutrientIterator.FilterNutrientSelectionValues(
                    template.NutrientSelectionValues,
                    permissions
                ),
                template.NutrientSelectionType
            );
        }

        /// <summary>
        /// Guarantees an empty collection before values are added, creating one when the property
        /// is null.
        /// </summary>
        private static void EnsureEmptyDynamicNutrientValuesCollection(CompositionValue compositionValue)
        {
            if (compositionValue.DynamicNutrientValues == null)
            {
                compositionValue.DynamicNutrientValues = new ObservableCollection<double?>();
            }
            else
            {
                compositionValue.DynamicNutrientValues.Clear();
            }
        }

        /// <summary>
        /// Converts the base value to the user's weight-based unit for that nutrient. When the
        /// selection is shown on dry matter and the nutrient is flagged for recalculation, the
        /// result is divided by the lot's dry matter. Example: 12 divided by 0.88 gives about
        /// 13.64. A null value or a null dry matter gives null.
        /// </summary>
        private static double? GetVisualValueForDynamicNutrientId(
            int nutrientId,
            Dictionary<int, double?> analysisValuesByNutrientId,
            double? dryMatterValue,
            UnitConverterNutrient unitConverterNutrient,
            DynamicNutrientIterator dynamicNutrients
        )
        {
            var value = analysisValuesByNutrientId.GetValueForKey(nutrientId);
            var visualValue = unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(
                value,
                nutrientId,
                false
            );

            // Only calculate dryMatterValue on OnDryMatter
            if (dynamicNutrients.AnalysisBase.Name == BestmixAnalysisBase.OnDryMatter.Name)
            {
                if (dynamicNutrients.RecalculateDryMatter(nutrientId))
                {
                    visualValue /= dryMatterValue;
                }
            }
            
            return visualValue;
        }

        /// <summary>
        /// Builds one row per lot composition value whose lot is present in lotsById. Each value is
        /// paired with its lot constraint by DomainKey. Values without a constraint get a new
        /// Absolute constraint, so every row has one. An empty lotsById returns an empty
        /// collection. The rows are ordered by DisplaySequence.
        /// </summary>
        public static ProductionOrderLotCompositionRowCollection BuildLotComposition(
            IPermissionSet permissions,
            CompositionValueCollection productionOrderLotComposition, 
            MaterialConstraintCollection lotConstraints, 
            ProductionOrderOptimizationInfoCollection optimizationInfos,
            Dictionary<int, Lot> lotsById,
            ProductionOrderMaterialConstraintHelper materialConstraintHelper,
            double? visualAddedCost,
            bool isApprovedPO
        )
        {
            var lotRows = new List<ProductionOrderLotCompositionRow>();

            if (lotsById.Count > 0)
            {
                // ToDictionary throws when two optimization infos share an Id.
                var optimizationInfoDictionary = optimizationInfos.ToDictionary(x => x.Id);

                // This is a left join. A composition value with several constraints of the same
                // DomainKey produces several rows.
                var productionOrderLotComposition2 = (from compositionValue in productionOrderLotComposition
                    join materialConstraint in lotConstraints on compositionValue.DomainKey equals materialConstraint.DomainKey into leftJoined
                    from materialConstraint in leftJoined.DefaultIfEmpty()
                    select (
                        compositionValue,
                        materialConstraint ?? new MaterialConstraint(
                            compositionValue.MaterialTypeName,
                            compositionValue.Id,
                            compositionValue.IsConcentrate
                        )
                        {
                            ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name
                        }
                    )).ToList();
                
                foreach (var (compositionValue, materialConstraint) in productionOrderLotComposition2)
                {
                    var materialTypedId = compositionValue.MaterialTypedId;

                    // Composition values whose lot is not in lotsById are skipped without a row.
                    if (lotsById.TryGetValue(materialTypedId.Id, out var lot))
                    {
                        // The last constructor argument tells the row whether the user may read
                        // the lot. The setters then apply the batch count, the amounts and the
                        // constraint scaled by the helper.
                        var lotRow = new ProductionOrderLotCompositionRow(
                            lot,
                            visualAddedCost,
                            isApprovedPO,
                            permissions.HasDataPermission(lot, EntityPermission.Read, false, null, true)
                        )
                            .SetNumberOfBatches(materialConstraintHelper)
                            .SetCompositionValue(compositionValue)
                            .SetLotConstraint(materialConstraint, materialConstraintHelper);

                        // Ignore option propagation up the tree for correct load.
                        if (optimizationInfoDictionary.TryGetValue(materialTypedId.Id, out var optimizationInfo))
                        {
                            // The ignore flags come from the optimization info whose Id matches
                            // the lot id.
                            lotRow.IgnoreCompletePackaging = optimizationInfo.IgnoreCompletePackaging;
                            lotRow.IgnoreLotAnalysis = optimizationInfo.IgnoreLotAnalysis;
                        }

                        lotRows.Add(lotRow);
                    }
                }
            }

            return new ProductionOrderLotCompositionRowCollection(lotRows.OrderBy(lotRow => lotRow.DisplaySequence));
        }

        /// <summary>
        /// Builds a flat list of nutrient-control rows for an order and every production order
        /// below it in the main order's tree. For an include order, only the subtree under its node
        /// is used; for the main order, every non-root node is used. The starting order contributes
        /// only its lot rows. Each included order contributes a row for itself followed by its lot
        /// rows. One constraint helper, built for the starting order's level, scales every row.
        /// </summary>
        public static ProductionOrderNutrientControlLotCompositionRowCollection BuildNutrientControlLotCompositionForAllLevels(
            ProductionOrder productionOrder,
            IProcisionSharedState sharedState,
            ProductionOrderCompositionHelper compositionHelper,
            int mainProductionOrderId
        )
        {
            var tree = sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[mainProductionOrderId];
            var productionOrderDataByNodeId = sharedState.ProductionOrdersRelatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[mainProductionOrderId];
            
            IEnumerable<(NorrorelTypedId LotTypedId, NorrorelTypedId ParentProductionOrderTypedId)> data;
            ProductionOrderMaterialConstraintHelper materialConstraintHelper;
            
            if (productionOrder.IsInclude)
            {
                // An include order may sit at several nodes; the first node id is used.
                var productionOrderNodeId = tree.GetNodeIdsForTypedId(productionOrder.GetTypedId())[0];
                var productionOrderNodeData = productionOrderDataByNodeId[productionOrderNodeId];
                // Builds a node-level helper from the node's allocated quantity without reverting
                // evaporation. NrOfBatches must be set on the order.
                materialConstraintHelper = compositionHelper.CreateMaterialConstraintHelper(
                    mainProductionOrderId,
                    productionOrderNodeId,
                    productionOrder.NrOfBatches!.Value,
                    productionOrder.IngoingQuantity,
                    productionOrderNodeData.VisualAllocatedQuantity ?? 0,
                    false,
                    sharedState.ProductionOrdersRelatedData);
                data = GetIncludeDataFromTree(tree, productionOrderNodeId);
            }
            else
            {
                materialConstraintHelper = compositionHelper.CreateMaterialConstraintHelperForMainLevel(productionOrder, sharedState.ProductionOrdersRelatedData);
                data = GetIncludeDataFromTree(tree);
            }
            
            // The first tuple element holds a production order id, because GetIncludeDataFromTree
            // only yields production order nodes.
            var allLotsAndProductionOrdersConstraintRows = data
                .Select(x => new
                {
                    ProductionOrder = sharedState.ProductionOrdersById[x.LotTypedId.Id], 
                    ParentTypedId = x.ParentProductionOrderTypedId
                })
                .Prepend(
                    new
                    {
                        ProductionOrder = productionOrder, 
                        ParentTypedId = (NorrorelTypedId?) null
                    })
                .Select(x =>
                {
                    ProductionOrderNutrientControlLotCompositionRow? rowForProductionOrder;
                    
                    // Only included orders get a row of their own. Quantity per batch is the
                    // allocated quantity divided by the number of batches: 600 over 4 batches
                    // gives 150.
                    if (x.ProductionOrder.Id != productionOrder.Id)
                    {
                        rowForProductionOrder = new ProductionOrderNutrientControlLotCompositionRow(
                            x.ProductionOrder,
                            x.ProductionOrder.VisualAllocatedQuantity,
                            x.ProductionOrder.VisualAllocatedQuantity / materialConstraintHelper.NumberOfBatches,
                            x.ParentTypedId!.Id == productionOrder.Id ? null : x.ParentTypedId
                            );
                    }
                    else 
                    {
                        rowForProductionOrder = null;
                    }
                    
                    return new
                    {
                        RowForProductionOrder = rowForProductionOrder,
                        LotRows = x.ProductionOrder.ProductionOrderLotComposition
                        .GroupJoin(
                            x.ProductionOrder.ProductionOrderMaterialConstraints, 
                            y => y.DomainKey, 
                            y => y.DomainKey, 
                            (y, z) => new { CompositionValue = y, Constraints = z }
                        )
                        .SelectMany(
                            y => y.Constraints.DefaultIfEmpty(),
                            (y, z) =>
                            {
                                // The lot is looked up by the composition value's Id, and the
                                // indexer throws if the lot is not in the shared state.
                                var lot = sharedState.LotsById[y.CompositionValue.Id];
                                var compositionValue = y.CompositionValue;
                                var constraint = z ?? new MaterialConstraint(y.CompositionValue.MaterialTypeName, y.CompositionValue.Id, y.CompositionValue.IsConcentrate)
                                {
                                    ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name
                                };
                                return new { Lot = lot, CompositionValue = compositionValue, Constraint = constraint };
                            })
                        .Select(y => new ProductionOrderNutrientControlLotCompositionRow(y.Lot, y.CompositionValue, y.Constraint, materialConstraintHelper, x.ProductionOrder.GetTypedId()))
                    };
                });

            return new ProductionOrderNutrientControlLotCompositionRowCollection(
                allLotsAndProductionOrdersConstraintRows
                    .SelectMany(x => x.RowForProductionOrder == null ? x.LotRows : x.LotRows.Prepend(x.RowForProductionOrder))
                );
        }
        
        
        /// <summary>
        /// Merges rows of the same lot id across levels into one row per lot; production order rows
        /// are dropped. Allocated quantity and quantity per batch are summed. The percentage is
        /// recomputed against the given total. Descriptive fields are copied from the first row of
        /// each group.
        /// </summary>
        public static ProductionOrderNutrientControlLotCompositionRowCollection ConsolidateNutrientControlLotCompositionRows(
            ProductionOrderNutrientControlLotCompositionRowCollection lotCompositionRows,
            double? poTotalAllocatedQuantity
        )
        {
            var lotRows = lotCompositionRows
                .Where(x => x.MaterialTypeName == BestmixDomainType.Lot.Name)
                .GroupBy(x => x.Id);

            var nccrCollection = new ProductionOrderNutrientControlLotCompositionRowCollection();

            foreach (var lotRowGrouping in lotRows)
            {
                double? allocatedQuantity = null;
                double? quantityPerBatch = null;
                double? visualAmountPercentage;

                foreach (var lotRow in lotRowGrouping)
                {
                    // The first row's value is taken as it is, even when null; later nulls add 0.
                    // Example: rows with null, 40 and 60 give 100.
                    allocatedQuantity = allocatedQuantity == null
                        ? lotRow.AllocatedQuantity
                        : allocatedQuantity + (lotRow.AllocatedQuantity ?? 0);
                    
                    quantityPerBatch = quantityPerBatch == null
                        ? lotRow.QuantityPerBatch
                        : quantityPerBatch + (lotRow.QuantityPerBatch ?? 0);
                }

                // A zero total gives 0. A null total or a null allocated quantity gives null.
                // Example: 100 out of 400 gives 25.
                visualAmountPercentage = poTotalAllocatedQuantity == 0
                    ? 0
                    : (allocatedQuantity / poTotalAllocatedQuantity) * 100;

                var first = lotRowGrouping.First();
                
                var consolidatedRow = new ProductionOrderNutrientControlLotCompositionRow
                {
                    Id = lotRowGrouping.Key,
                    MaterialTypeName = BestmixDomainType.Lot.Name,
                    Code = first.Code,
                    DescriptionText = first.DescriptionText,
                    DescriptionTextOrNoDescription = first.DescriptionTextOrNoDescription,
                    ExtendedDescriptionText = first.ExtendedDescriptionText,
                    SiteDescription = first.SiteDescription,
                    VisualAmountPercentage = visualAmountPercentage,
                    AvailableQuantity = first.AvailableQuantity,
                    AllocatedQuantity = allocatedQuantity,
                    QuantityPerBatch = quantityPerBatch,
                    LinkedMaterialTypedId = first.LinkedMaterialTypedId,
                    LinkedMaterialCode = first.LinkedMaterialCode,
                    LinkedMaterialDescription = first.LinkedMaterialDescription,
                    LinkedMaterialExtendedDescription = first.LinkedMaterialExtendedDescription,
                    AlwaysShow = first.AlwaysShow,
                    HierarchicalKey = $"{BestmixDomainType.Lot.Name}:{lotRowGrouping.Key}"
                };
                
                nccrCollection.Add(consolidatedRow);
            }

            return nccrCollection;
        }
        
        /// <summary>
        /// Yields (production order, parent) typed id pairs for production order nodes. With a node
        /// id it covers the include's subtree; without one, every node except the root. Nodes of
        /// other types are skipped. The pairs are produced lazily through yield return.
        /// </summary>
        private static IEnumerable<(NorrorelTypedId LotTypedId, NorrorelTypedId ParentProductionOrderTypedId)> GetIncludeDataFromTree(MaterialTree tree, int? rootProductionOrderNodeId = null)
        {
            var childNodes = rootProductionOrderNodeId.HasValue
                ? tree.GetTreeNodesForInclude(rootProductionOrderNodeId.Value)
                : tree.TreeNodesWithoutRoot;
            
            foreach (var node in childNodes)
            {
                var typedId = tree.GetTypedIdForNodeId(node.NodeId);

                if (typedId.IsProductionOrder())
                {
                    // The parent is resolved from the node's parent node id in the same tree.
                    var parentTypedId = tree.GetTypedIdForNodeId(node.ParentNodeId);
                    yield return (typedId, parentTypedId);
                }
            }
        }
        /// <summary>
        /// Passes the lots, this instance's unit converter and the working data set to
        /// LotCalculateVisualValuesHelper.
        /// </summary>
        public void CalculateLotVisualPrice(IEnumerable<Lot> lots, WorkingDataSet wds)
        {
            LotCalculateVisualValuesHelper.CalculateVisualQuantities(lots, _unitConverter, wds);
        }

        /// <summary>
        /// Sets only the visual minimum and maximum. CalculateMaterialConstraintVisualValues also
        /// sets limits, capacity and step.
        /// </summary>
        public void CalculateLotConstraintVisualValues(MaterialConstraintCollection productionOrderConstraints)
        {
            CalculateMinMaxVisualValues(productionOrderConstraints);
        }

        /// <summary>
        /// First replaces the lot composition of the order and of each included order with a copy
        /// sorted by display sequence. When a reference external constraint is given, it computes
        /// the product's reference factor and the total reference value over ingredients linked to
        /// lots. Both feed the amount on type of AmountExternalSum rows; without a reference
        /// constraint both stay 0. Row building is then delegated.
        /// </summary>
        public ProductionOrderMaterialCompositionRowCollection BuildMaterialComposition(
            ProductionOrder productionOrder, 
            List<ProductionOrder> includedProductionOrders, 
            int mainProductionOrderId,
            IProcisionSharedState sharedState, 
            int procisionReferenceNutrientId, 
            int referenceExternalConstraintId,
            ExternalConstraint? referenceExternalConstraint,
            Dictionary<NorrorelTypedId, IMaterial> materialsByTypedId
        )
        {
            var productionOrderModels = includedProductionOrders.Prepend(productionOrder).ToList();

            foreach (var productionOrderModel in productionOrderModels)
            {
                productionOrderModel.ProductionOrderLotComposition = new CompositionValueCollection(
                    productionOrderModel.ProductionOrderLotComposition.OrderByDisplaySequence()); // This is needed in the nutrient control tab
            }

            var product = sharedState.ProductsById[productionOrder.ProductId];

            double productionOrderTotalReferenceExternalConstraintValue = 0;
            double productionOrderReferenceExternalConstraintFactor = 0;

            if (referenceExternalConstraint is not null)
            {
                // Reads whether the reference nutrient is flagged for dry matter recalculation; a
                // nutrient that is not found counts as false.
                var calculateDryMatterValuesOnOnDryMatter = sharedState.NutrientsById.GetValueForKey(procisionReferenceNutrientId)?.RecalculateDryMatter ?? false;

                productionOrderReferenceExternalConstraintFactor = ProductionOrderExternalConstraintsHelper.CalculateReferenceExternalConstraintFactor(
                    product.ExternalMaterialConstraints,
                    product.Analysis,
                    referenceExternalConstraintId,
                    procisionReferenceNutrientId,
                    product.EvaporationFactor,
                    calculateDryMatterValuesOnOnDryMatter
                );
                
                // Lots are mapped to their linked material, and only lots that have a link are
                // counted.
                var linkedMaterialTypedIdByLotId = sharedState.ProductionOrdersRelatedData.LinkedMaterialTypedIdByLotIdByMainProductionOrderId[mainProductionOrderId];
                // Example: two lots linked to the same ingredient, with 300 and 200, give one
                // entry of 500 for that ingredient. Links that are not ingredients are dropped.
                var ingredientComposition = productionOrderModels
                    .SelectMany(po => po.ProductionOrderLotComposition
                        .Where(cv => linkedMaterialTypedIdByLotId.ContainsKey(cv.Id))
                    )
                    .GroupBy(cv => linkedMaterialTypedIdByLotId[cv.Id])
                    .Where(group => group.Key.IsIngredient())
                    .Select(group => (group.Key.Id, group.Sum(cv => cv.AmountAbsolute.GetValueOrDefault())))
                    .ToList();
                
                productionOrderTotalReferenceExternalConstraintValue = CalculateTotalReferenceExternalConstraintValue(referenceExternalConstraint, ingredientComposition);
            }
            
            return AddRowsForMaterialsWithConstraints(
                    productionOrder, 
                    mainProductionOrderId, 
                    sharedState, 
                    procisionReferenceNutrientId, 
                    referenceExternalConstraint, 
                    materialsByTypedId, 
                    productionOrderTotalReferenceExternalConstraintValue,
                    productionOrderReferenceExternalConstraintFactor);
        }

        /// <summary>
        /// Builds one row per tree node: the children of the include's node for an include order,
        /// or all non-root nodes for the main order. Whenever the parent node id changes, the level
        /// state is recreated: the order at that level, its product, the constraint helper and the
        /// level percentage. The product, helper and percentage are lazy, so they are computed only
        /// when a row reads them. Every node's typed id must be in materialsByTypedId.
        /// </summary>
        private ProductionOrderMaterialCompositionRowCollection AddRowsForMaterialsWithConstraints(ProductionOrder productionOrder, int mainProductionOrderId,
            IProcisionSharedState sharedState, int procisionReferenceNutrientId, ExternalConstraint? referenceExternalConstraint, 
            Dictionary<NorrorelTypedId, IMaterial> materialsByTypedId, double productionOrderTotalReferenceExternalConstraintValue,
            double productionOrderReferenceExternalConstraintFactor
        )
        {
            // ToDictionary throws on duplicate typed ids among the added constraints.
            var productionOrderAddedMaterialConstraintByTypedId = productionOrder.ProductionOrderAddedMaterialConstraints.ToDictionary(x => x.MaterialTypedId);
            var productionOrderRows = new ProductionOrderMaterialCompositionRowCollection();

            var mainProductionOrder = sharedState.ProductionOrdersById[mainProductionOrderId];
            // The main order's number of batches must be set before rows are built.
            Ensure.That(mainProductionOrder.NrOfBatches.HasValue, "Can not build composition when number of batches for production order is not set.");
            var isApproved = mainProductionOrder.IsApproved;
            var numberOfBatches = mainProductionOrder.NrOfBatches.Value;
            var withRejectedMaterials = mainProductionOrder.WithRejectedMaterials;
            var productionOrderTreeByAllocations = sharedState.ProductionOrdersRelatedData.MaterialTreeByMainProductionOrderId[mainProductionOrderId];
            var productionOrderDataByNodeId = sharedState.ProductionOrdersRelatedData.ProductionOrderDataByNodeIdByMainProductionOrderId[mainProductionOrderId];

            var isMainLevel = false;
            
            // Store product at level
            Lazy<Product?> productAtLevelLazy = new(() => null, false);
            ProductionOrder? productionOrderAtLevel = null;
            
            Lazy<ProductionOrderMaterialConstraintHelper> materialConstraintHelperLazy = new (() => null!);
                
            var productionOrderVisualAmountPercentageOnLevelLazy = new Lazy<double?>(() => 0);
            
            var productionOrderIngoingQuantity = mainProductionOrder.IngoingQuantity;
            var productionOrderVisualIngoingQuantity = mainProductionOrder.VisualAllocatedQuantity ?? 0;
            
            // int.MinValue never matches a real parent node id, so the first node always starts a
            // new level.
            var parentLevel = int.MinValue;

            IEnumerable<NorrorelTreeNode> productionOrderTreeNodes;
            int productionOrderNodeId;
            if (productionOrder.IsInclude)
            {
                var productionOrderTypedId = productionOrder.GetTypedId();
                productionOrderNodeId = ProductionOrderMaterialTreeHelper.GetNodeIdForInclude(productionOrderTreeByAllocations, productionOrderTypedId);
                productionOrderTreeNodes = ProductionOrderMaterialTreeHelper.GetChildNodesForInclude(productionOrderTreeByAllocations, productionOrderTypedId).ToList();
            }
            else
            {
                productionOrderNodeId = 0;
                productionOrderTreeNodes = productionOrderTreeByAllocations.TreeNodesWithoutRoot.ToList();
            }
            
            // Sums the product percentages of the direct children of the order's node. This sum is
            // the denominator for each row's on-level product percentage. Children without node
            // data give null, which Sum skips.
            var productionOrderChildVisualAmountPercentageMainTotal = productionOrderTreeNodes
                .Where(x => x.ParentNodeId == productionOrderNodeId)
                .Sum(x => productionOrderDataByNodeId.GetValueForKey(x.NodeId)?.ProductVisualAmountPercentage);

            foreach (var productionOrderTreeByAllocation in productionOrderTreeNodes)
            {
                var nodeId = productionOrderTreeByAllocation.NodeId;

                if (productionOrderTreeByAllocation.ParentNodeId != parentLevel)
                {
                    // Parent 0 means the main level, where the order at that level is the main
                    // order itself.
                    isMainLevel = productionOrderTreeByAllocation.ParentNodeId == 0;
                    productionOrderAtLevel = isMainLevel ? mainProductionOrder : ProductionOrderMaterialTreeHelper.GetProductionOrderForNodeId(productionOrderTreeByAllocation.ParentNodeId, productionOrderTreeByAllocations, sharedState.ProductionOrdersById);
                    productAtLevelLazy = new (() => sharedState.ProductsById.GetValueForKey(productionOrderAtLevel.ProductId)!);
                    
                    // Each foreach iteration has its own loop variable, so the lambda builds the
                    // helper for this node's parent.
                    materialConstraintHelperLazy = new (() => CreateMaterialConstraintHelper(mainProductionOrderId, productionOrderTreeByAllocation.ParentNodeId, numberOfBatches, productionOrderIngoingQuantity, productionOrderVisualIngoingQuantity, false, sharedState.ProductionOrdersRelatedData));
                    
                    // The main level counts as 100 percent; deeper levels use the parent node's
                    // product percentage.
                    productionOrderVisualAmountPercentageOnLevelLazy = new Lazy<double?>(() => productionOrderTreeByAllocation.ParentNodeId == 0 
                        ? 100
                        : productionOrderDataByNodeId[productionOrderTreeByAllocation.ParentNodeId].ProductVisualAmountPercentage);
                    
                    // This has to be done after using the value
                    parentLevel = productionOrderTreeByAllocation.ParentNodeId;
                }

                var typedIdForNodeId = productionOrderTreeByAllocations.GetTypedIdForNodeId(nodeId);
                if (!materialsByTypedId.TryGetValue(typedIdForNodeId, out var material))
                {
                    // The message names the type and id of the material that was not found.
                    throw new KeyNotFoundException($"{typedIdForNodeId.DomainTypeName} with Id {typedIdForNodeId.Id}");
                }

                // For lots a list of lots can be present
                var lotIds = typedIdForNodeId.IsProductionOrder()
                    ? GetLotIdsForProductionOrder(typedIdForNodeId, sharedState.ProductionOrdersRelatedData)
                    : sharedState.ProductionOrdersRelatedData.LotIdsByLinkedMaterialTypedIdByProductionOrderId[productionOrderAtLevel!.Id].GetValueForKey(typedIdForNodeId);

                var lots = lotIds.IsNotNullOrEmpty() ? lotIds.Select(x => sharedState.LotsById[x]).ToList() : new List<Lot>();

                var productionOrderMaterialNodeData = productionOrderDataByNodeId.GetValueForKey(nodeId);

                var allocatedAmount = productionOrderMaterialNodeData?.AllocatedQuantity;
                var allocatedQuantity = productionOrderMaterialNodeData?.VisualAllocatedQuantity;
                var productVisualAmountAbsolute = productionOrderMaterialNodeData?.ProductVisualAmountAbsolute;
                var productVisualAmountPercentage = productionOrderMaterialNodeData?.ProductVisualAmountPercentage;
                // The product percentage is taken relative to the sum over the siblings: 20 out of
                // a total of 80 gives 25.
                var productVisualAmountPercentageOnLevel = CalculateVisualAmountPercentageOnLevel(productVisualAmountPercentage, productionOrderChildVisualAmountPercentageMainTotal);
                var productMaterialConstraint = GetProductionOrderMaterialConstraint(typedIdForNodeId, productionOrderAtLevel!, isMainLevel, productionOrderAddedMaterialConstraintByTypedId);
                var productCompositionValue = GetProductCompositionValue(typedIdForNodeId, productAtLevelLazy.Value!, withRejectedMaterials);
                var productMaterialInfo = GetProductMaterialInfo(typedIdForNodeId, productAtLevelLazy.Value);

                // Relative to the parent's percentage, 100 at main level leaves the value
                // unchanged, while 30 under a parent of 60 gives 50.
                var poVisualAmountPercentageOnLevel = CalculateVisualAmountPercentageOnLevel(productVisualAmountPercentage, productionOrderVisualAmountPercentageOnLevelLazy.Value);
                var productionOrderVisualAmountPercentage = productionOrderMaterialNodeData?.ProductionOrderVisualAmountPercentage;
                
                // Without a reference nutrient (id 0), AmountExternalSum rows show the allocated
                // base amount as a percentage of the total reference value. With one, they show
                // the order percentage divided by the factor. Every other constraint type shows
                // the order percentage.
                var amountOnTypeRatio = procisionReferenceNutrientId == 0 ?
                    CalculateVisualAmountOnTypeWithoutProcisionReferenceNutrient(allocatedAmount, productMaterialConstraint, productionOrderTotalReferenceExternalConstraintValue, productionOrderVisualAmountPercentage) :
                    CalculateVisualAmountOnTypeWithProcisionReferenceNutrient(productMaterialConstraint, productionOrderVisualAmountPercentage, productionOrderReferenceExternalConstraintFactor);
                
                double? productionOrderVisualAmountPercentageOnLevelMain = null;
                // For an include order, main percentages are rescaled against the include's own
                // main percentage so that the include counts as a whole: 10 out of 40 gives 25.
                if (productionOrder.IsInclude)
                {
                    var parentProductionOrderVisualAmountPercentageOnLevelMain = productionOrderDataByNodeId[productionOrderNodeId].ProductionOrderVisualAmountPercentageMain;
                    productionOrderVisualAmountPercentageOnLevelMain = CalculateVisualAmountPercentageOnLevel(productionOrderMaterialNodeData?.ProductionOrderVisualAmountPercentageMain, parentProductionOrderVisualAmountPercentageOnLevelMain);
                } 
                else
                {
                    productionOrderVisualAmountPercentageOnLevelMain = productionOrderMaterialNodeData?.ProductionOrderVisualAmountPercentageMain;
                }
                var previousProductionOrderVisualAmountPercentageMain = productionOrderMaterialNodeData?.PreviousProductionOrderVisualAmountPercentageMain;

                // The constraint's production minimum, capacity and step value are shown in
                // display units.
                var visualMinimum = _unitConverterComposition.ConvertValueFromBaseToUnitSystem(productMaterialConstraint.ProductionMinimum);
                var visualMaximum = _unitConverterComposition.ConvertValueFromBaseToUnitSystem(productMaterialConstraint.Capacity);
                var visualInterval = _unitConverterComposition.ConvertValueFromBaseToUnitSystem(productMaterialConstraint.StepValue);

                var hasMaterialConstraints = productionOrderAddedMaterialConstraintByTypedId.ContainsKey(typedIdForNodeId);
                
                int? materialProductionOrderId = null; 
                // A production order node displays the product of that order and keeps the order's
                // id on the row.
                if (material.MaterialTypeName == BestmixDomainType.ProductionOrder.Name)
                {
                    materialProductionOrderId = material.Id;
                    var includedProductionOrder  = (ProductionOrder)material;
                    material = sharedState.ProductsById[includedProductionOrder.ProductId];
                }

                var productionOrderMaterialCompositionRow = new ProductionOrderMaterialCompositionRow(
                    material, 
                    productionOrderTreeByAllocation, 
                    materialProductionOrderId, 
                    productionOrderAtLevel!.Id,
                    productionOrderAtLevel.ProductId, 
                    isApproved, 
                    hasMaterialConstraints
                    )
                {
                    ProductionOrderVisualAmountPercentageOnLevel = productionOrderVisualAmountPercentageOnLevelMain,
                    ProductionOrderVisualAmountOnType = amountOnTypeRatio,
                    PreviousProductionOrderVisualAmountPercentage = previousProductionOrderVisualAmountPercentageMain,
                    AllocatedLots = productionOrderDataByNodeId.GetValueForKey(nodeId)?.AllocatedLots ?? 0,
                    AllocatedQuantity = allocatedQuantity,
                    NumberOfLots = lots.Count,
                    AvailableQuantity = lots.Sum(lot => lot.VisualAvailableQuantity)
                }
                .SetNumberOfBatches(numberOfBatches)
                .SetMaterialConstraint(productMaterialConstraint, referenceExternalConstraint, visualMinimum, visualMaximum, visualInterval, productMaterialInfo, materialConstraintHelperLazy.Value)
                .SetProductCompositionValues(productVisualAmountAbsolute, productVisualAmountPercentageOnLevel, poVisualAmountPercentageOnLevel, productCompositionValue)
                ;
                
                productionOrderRows.Add(productionOrderMaterialCompositionRow);
            }

            return productionOrderRows;
        }

        /// <summary>
        /// One row per consolidated material of the order (ingredients, or products when given in
        /// the product map): the consolidated node amounts, the available quantity of the lots
        /// linked to the material and the order's consolidated constraint for it. Amounts on type
        /// follow the constraint type: absolute shows the allocated quantity, otherwise the
        /// percentage.
        /// </summary>
        public static ProductionOrderConsolidatedMaterialCompositionRowCollection BuildConsolidatedMaterialComposition(
            Dictionary<NorrorelTypedId, ProductionOrderMaterialNodeData> consolidatedNodeDataByTypedId,
            int productionOrderId,
            ConcurrentDictionary<int, ProductionOrder> productionOrdersById,
            IDictionary<int, Product> productsById,
            Dictionary<int, Lot> lotsById,
            ProductionOrdersRelatedData productionOrdersRelatedData,
            Dictionary<NorrorelTypedId, IMaterial> materialsByTypedId)
        {
            // The helper uses the order's own number of batches and allocated quantity, each 0
            // when unset.
            var productionOrder = productionOrdersById[productionOrderId];
            var materialConstraintHelper = new ProductionOrderMaterialConstraintHelper(productionOrder.NrOfBatches.GetValueOrDefault(), productionOrder.VisualAllocatedQuantity.GetValueOrDefault());
            var rows = new ProductionOrderConsolidatedMaterialCompositionRowCollection();

            foreach (var (materialTypedId, nodeData) in consolidatedNodeDataByTypedId)
            {
                // Product typed ids that are not in the materials fall back to productsById.
                // Materials found in neither are skipped.
                var material = materialsByTypedId.GetValueForKey(materialTypedId)
                    ?? (materialTypedId.IsProduct() ? productsById.GetValueForKey(materialTypedId.Id) : null);
                if (material == null)
                {
                    continue;
                }

                // The constraint is looked up by id only. When there is none, isAbsolute is false
                // and the percentage is shown.
                var materialConstraint = productionOrder.ProductionOrderConsolidatedMaterialConstraints.Find(materialTypedId.Id, false);
                var isAbsolute = materialConstraint?.ConstraintTypeName == BestmixFormulaConsolidatedMaterialConstraintType.Absolute.Name;

                var row = new ProductionOrderConsolidatedMaterialCompositionRow(material, productionOrder.IsApproved)
                {
                    AllocatedQuantity = nodeData.VisualAllocatedQuantity,
                    AvailableQuantity = lotsById.Values.Where(x => x.LinkedMaterialTypedId == materialTypedId).Sum(x => x.VisualAvailableQuantity),
                    ProductionOrderVisualAmountPercentage = nodeData.ProductionOrderVisualAmountPercentageMain,
                    ProductionOrderVisualAmountOnType = isAbsolute ? nodeData.VisualAllocatedQuantity : nodeData.ProductionOrderVisualAmountPercentageMain
                }
                .SetNumberOfBatches(materialConstraintHelper.NumberOfBatches)
                .SetConsolidatedMaterialConstraint(materialConstraint, materialConstraintHelper)
                .SetProductCompositionValues(nodeData.ProductVisualAmountPercentage, isAbsolute ? nodeData.ProductVisualAmountAbsolute : nodeData.ProductVisualAmountPercentage, false);

                rows.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// For each linked material of the order, included production orders contribute their lot
        /// ids recursively and other materials contribute their own list. A null list counts as
        /// empty. The indexer throws when the order has no entry.
        /// </summary>
        private static List<int> GetLotIdsForProductionOrder(NorrorelTypedId materialTypedId, ProductionOrdersRelatedData productionOrdersRelatedData)
        {
            return productionOrdersRelatedData.LotIdsByLinkedMaterialTypedIdByProductionOrderId[materialTypedId.Id]
                .SelectMany(x => x.Key.IsProductionOrder()
                    ? GetLotIdsForProductionOrder(x.Key, productionOrdersRelatedData)
                    : x.Value ?? new List<int>() )
                .ToList();
        }

        /// <summary>
        /// Adds lower and upper limits converted by constraint type. Production minimum, capacity
        /// and step value are always converted as absolute quantities.
        /// </summary>
        public void CalculateMaterialConstraintVisualValues(MaterialConstraintCollection productionOrderConstraints)
        {
            CalculateMinMaxVisualValues(productionOrderConstraints);
            
            foreach (var materialConstraint in productionOrderConstraints)
            {
                materialConstraint.VisualLowerLimit = ConvertToVisual(materialConstraint.LowerLimit, materialConstraint.ConstraintTypeName);
                materialConstraint.VisualUpperLimit = ConvertToVisual(materialConstraint.UpperLimit, materialConstraint.ConstraintTypeName);
                materialConstraint.VisualProductionMinimum = ConvertToVisualAbsolute(materialConstraint.ProductionMinimum);
                materialConstraint.VisualCapacity = ConvertToVisualAbsolute(materialConstraint.Capacity);
                materialConstraint.VisualStepValue = ConvertToVisualAbsolute(materialConstraint.StepValue);
            }
        }
        
        /// <summary>
        /// Example: an amount of 25 in a product total of 1000, for an ingoing quantity of 4000,
        /// gives 100 base units before conversion. A null composition value gives null.
        /// </summary>
        public double? CalculateProductVisualAmountAbsolute(CompositionValue? compositionValue, double productTotalWeight, double productionOrderIngoingQuantity)
        {
            // The relative part of the total for a given ingredient is combined with the ingoing quantity of the production order
            var productAmountAbsolute = compositionValue?.AmountAbsolute / productTotalWeight * productionOrderIngoingQuantity;
            return ConvertToVisualAbsolute(productAmountAbsolute);
        }

        /// <summary>
        /// Returns a percentage of the order's visual ingoing quantity. A null amount, or an amount
        /// or ingoing quantity below 0.000001 in size, returns 0. Example: 250 of 1000 gives 25.
        /// </summary>
        public static double? CalculateProductVisualAmountPercentage(
            double? productVisualAmountAbsolute,
            double productionOrderVisualIngoingQuantity)
        {
            if (productVisualAmountAbsolute == null || Math.Abs(productVisualAmountAbsolute.Value) < 0.000001)
            {
                return 0;
            }

            if (Math.Abs(productionOrderVisualIngoingQuantity) < 0.000001)
            {
                return 0;
            }

            return productVisualAmountAbsolute / productionOrderVisualIngoingQuantity * 100;
        }

        /// <summary>
        /// Joins the numerator constraints with the ingredient amounts by material id and sums
        /// factor times amount. Ingredients without a numerator term are ignored. Example: factors
        /// 0.5 and 2 with amounts 100 and 30 give 110.
        /// </summary>
        private static double CalculateTotalReferenceExternalConstraintValue(ExternalConstraint externalConstraint, IEnumerable<(int materialId, double amountAbsolute)> ingredientComposition)
        {
            return externalConstraint.Constraints.NumeratorConstraints
                .Join(ingredientComposition, 
                    x => x.Id, 
                    x => x.materialId, 
                    (extraConstraintValue, tuple) => (extraConstraintValue, tuple.amountAbsolute))
                .Aggregate(0.0, (acc, curr) => acc + curr.extraConstraintValue.Factor * curr.amountAbsolute);
        }

        /// <summary>
        /// Example: 55 of a total of 110 gives 50.
        /// </summary>
        private static double? CalculateVisualAmountReferenceExternalConstraintWithoutProcisionReferenceNutrient(double? absoluteAmount, double totalReferenceExternalConstraintValue) =>
            absoluteAmount / totalReferenceExternalConstraintValue * 100;

        private static double? CalculateVisualAmountReferenceExternalConstraintWithProcisionReferenceNutrient(double? visualAmountPercentage, double referenceExternalConstraintFactor) =>
            visualAmountPercentage / referenceExternalConstraintFactor; 
        
        /// <summary>
        /// Only AmountExternalSum constraints use the reference total; every other type shows the
        /// given percentage.
        /// </summary>
        private static double? CalculateVisualAmountOnTypeWithoutProcisionReferenceNutrient(
            double? absoluteAmount,
            MaterialConstraint materialConstraint,
            double totalReferenceExternalConstraintValue,
            double? productVisualAmountPercentage
            ) =>
            materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name
            ? CalculateVisualAmountReferenceExternalConstraintWithoutProcisionReferenceNutrient(absoluteAmount, totalReferenceExternalConstraintValue)
            : productVisualAmountPercentage;

        private static double? CalculateVisualAmountOnTypeWithProcisionReferenceNutrient(
            MaterialConstraint materialConstraint,
            double? visualAmountPercentage,
            double referenceExternalConstraintFactor
        ) =>
            materialConstraint.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name
            ?  CalculateVisualAmountReferenceExternalConstraintWithProcisionReferenceNutrient(visualAmountPercentage, referenceExternalConstraintFactor)
            : visualAmountPercentage;

        /// <summary>
        /// Returns the product's composition value for the material. A missing value, or a rejected
        /// one when rejected materials are excluded, is replaced by a new value, so callers never
        /// get null.
        /// </summary>
        public static CompositionValue GetProductCompositionValue(NorrorelTypedId materialTypedId, Product product, bool withRejectedMaterials)
        {
            CompositionValue? material = product.Composition.Find(materialTypedId);

            if (material == null || (!withRejectedMaterials && material.RejectedOnBase))
            {
                material = new CompositionValue(materialTypedId);
            }

            return material;
        }

        /// <summary>
        /// Looks for the order's own constraint first, then, at main level, an added constraint.
        /// Otherwise it returns a new default: Amount at main level, AmountRecipe on nested levels.
        /// The default is not stored on the order.
        /// </summary>
        private static MaterialConstraint GetProductionOrderMaterialConstraint(NorrorelTypedId materialTypedId, ProductionOrder productionOrder, bool isMainLevel, Dictionary<NorrorelTypedId, MaterialConstraint> productionOrderAddedMaterialConstraintByTypedId)
        {
            var constraint = productionOrder.ProductionOrderMaterialConstraints.Find(materialTypedId);

            if (constraint == null)
            {
                if (isMainLevel && productionOrderAddedMaterialConstraintByTypedId.TryGetValue(materialTypedId, out var productionOrderAddedMaterialConstraint))
                {
                    constraint = productionOrderAddedMaterialConstraint;
                }
                else
                {
                    constraint = new MaterialConstraint(materialTypedId)
                    {
                        ConstraintTypeName = isMainLevel ? BestmixFormulaMaterialConstraintType.Amount.Name : BestmixFormulaMaterialConstraintType.AmountRecipe.Name
                    };
                    return constraint;
                }
            }

            return constraint;
        }

        private static ConsolidatedMaterialConstraint GetProductionOrderConsolidatedMaterialConstraint(NorrorelTypedId materialTypedId, ProductionOrder productionOrder)
        {
            var constraint = productionOrder.ProductionOrderConsolidatedMaterialConstraints.Find(materialTypedId.Id);

            if (constraint == null)
            {
                constraint = new ConsolidatedMaterialConstraint(materialTypedId.DomainTypeName, materialTypedId.Id)
                {
                    ConstraintTypeName = BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.Name
                };
            }

            return constraint;
        }

        /// <summary>
        /// Returns the product's material info for the material, or a new one when the product has
        /// none.
        /// </summary>
        private static MaterialInfo GetProductMaterialInfo(NorrorelTypedId materialTypedId, Product product)
        {
            return product.MaterialInfos.Find(materialTypedId) ?? new MaterialInfo(materialTypedId);
        }

        /// <summary>
        /// Gives the value as a percentage of the parent's percentage: 15 of 60 gives 25. A null or
        /// zero parent gives 0, while a null value with a non-zero parent gives null.
        /// </summary>
        public static double? CalculateVisualAmountPercentageOnLevel(double? visualAmountPercentageMain, double? parentVisualAmountPercentageMain)
        {
            if (parentVisualAmountPercentageMain == null || parentVisualAmountPercentageMain == 0)
            {
                return 0;
            }

            return visualAmountPercentageMain / parentVisualAmountPercentageMain * 100;
        }
    }
}
