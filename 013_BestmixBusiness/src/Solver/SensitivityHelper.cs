/*
 * Copies solver sensitivity results into the SensitivityData of the main formula and of its
 * included formulas. The constructor builds a lookup of those formulas, but only when the main
 * entity has sensitivity data, and reads the currency and price-weight factor from the working
 * data set. InitSensitivityData prepares each formula's data. Each Set method then asks the
 * optimizer for one kind of sensitivity, routes every result to its formula by typed id, finds or
 * creates the matching entry by domain key, and writes cost ranges scaled by the price-weight
 * factor. Results for formulas missing from the lookup are dropped.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Optimization.Solvers;
using System.Linq;

namespace Bestmix.Business.Solver
{
    /// <summary>
    /// Holds the optimizer, model and solution for one solve, so each instance serves one
    /// optimisation run.
    /// </summary>
    public class SensitivityHelper
    {

        private Optimizer _optimizer;
        private SolverModel _model;
        private SolverSolution _solverSolution;
        private int? _mappedDimensionId;

        private ICanOptimize _mainEntity;
        private double _costFactor;
        /// <summary>
        /// Stays null when the main entity has no SensitivityData; GetFormula then finds nothing,
        /// and every Set method still queries the optimizer but writes nothing.
        /// </summary>
        private Dictionary<NorrorelTypedId, ICanOptimize>? _formulasDic;

        private int? _currencyId;
        /// <summary>
        /// Stays 0 in the null-sensitivity case; this does no harm, because no cost value is
        /// written then.
        /// </summary>
        private double _priceWeightFactor;
        /// <summary>
        /// With-constraints for the main entity and mapped dimension, fetched once here and
        /// filtered by concrete type in each Set method.
        /// </summary>
        private List<WithConstraint> _withConstraints;

        public SensitivityHelper(
            IBestmixSharedBusinessServices businessServices,
            Optimizer optimizer, SolverModel model, SolverSolution solverSolution, int? mappedDimensionId, ICanOptimize mainEntity, double costFactor, double? priceWeightFactor = null)
        {
            _optimizer = optimizer;
            _model = model;
            _solverSolution = solverSolution;
            _mappedDimensionId = mappedDimensionId;
            _mainEntity = mainEntity;
            _costFactor = costFactor;

            var mainEntityTypedId = mainEntity.GetTypedId();

            _withConstraints = model.WithConstraintForMainEntity(mainEntityTypedId, mappedDimensionId);

            if (mainEntity.SensitivityData != null)
            {
                // ToDictionary throws on two includes with the same typed id, and the Add below
                // throws if the main entity's id is already among its includes.
                _formulasDic = mainEntity.Includes.ToDictionary(x => x.GetTypedId());
                _formulasDic.Add(mainEntityTypedId, mainEntity);

                var ws = businessServices.WorkingDataSet;
                _currencyId = ws.CurrencyId;
                // Without an explicit factor, it uses the base-unit value of one price-weight
                // unit; .Value throws if the converter returns no value.
                _priceWeightFactor = priceWeightFactor ?? optimizer.UnitConverter.ConvertValueFromUnitToBase(1, ws.PriceWeightUnitId, false).Value;
            }
        }

        /// <summary>
        /// Each formula gets the currency id captured in the constructor; the Set methods only add
        /// or update entries, so anything left by Initialize stays in place.
        /// </summary>
        public void InitSensitivityData()
        {
            if (_formulasDic != null)
                _formulasDic.Values.ForEach(x => InitSensitivityData(x.SensitivityData));
        }

        /// <summary>
        /// Formulas whose own SensitivityData is null are skipped, not created.
        /// </summary>
        private void InitSensitivityData(SensitivityData? sensitivityData)
        {
            if (sensitivityData != null)
            {
                sensitivityData.Initialize();
                sensitivityData.CurrencyId = _currencyId;
            }
        }

        private void SetCostSensitivity(IHasCostSensitivity sensitivity, IHasCostSensitivity restrictionSensitivity)
        {
            // Only the per-unit cost is rescaled; for example, with a factor of 1000, a CostUnit
            // of 50 becomes 0.05. CostFrom and CostTill are copied unchanged. A factor of 0 gives
            // an infinite or NaN result, not an exception.
            sensitivity.CostUnit = restrictionSensitivity.CostUnit / _priceWeightFactor;
            sensitivity.CostFrom = restrictionSensitivity.CostFrom;
            sensitivity.CostTill = restrictionSensitivity.CostTill;
        }

        /// <summary>
        /// Returns false both when there is no lookup and when the id belongs to a formula outside
        /// the main entity and its includes.
        /// </summary>
        private bool GetFormula(NorrorelTypedId formulaTypedId, out ICanOptimize? formula)
        {
            if (_formulasDic == null)
            {
                formula = null;
                return false;
            }
            return _formulasDic.TryGetValue(formulaTypedId, out formula);
        }

        public void SetMaterialsSensitivity(bool calculateObjectiveRanges = true)
        {
            // calculateObjectiveRanges is passed through to the optimizer and decides whether it
            // works out objective ranges for the materials.
            var materialsSensitivity = _optimizer.GetMaterialsSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, calculateObjectiveRanges);

            foreach (var sensitivity in materialsSensitivity)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var sensitivityMaterialConstraint = sensitivity.MaterialConstraint;

                    // Product constraints are re-keyed to the product master of the matching
                    // formula, so the entry is found or created under the product master's domain
                    // key; the concentrate flag is kept.
                    if (sensitivityMaterialConstraint.MaterialTypeName == BestmixDomainType.Product.Name)
                    {
                        var mainFormula = _mainEntity.GetSelfOrInclude(sensitivityMaterialConstraint.MaterialTypedId);
                        sensitivityMaterialConstraint = new MaterialConstraint(NorrorelTypedId.Create(BestmixDomainType.ProductMaster, mainFormula.ProductMasterId), sensitivityMaterialConstraint.IsConcentrate);
                    }

                    var sensitivityMaterial = formula.SensitivityData!.SensitivityMaterials.GetByDomainKey(sensitivityMaterialConstraint.DomainKey);
                    if (sensitivityMaterial == null)
                    {
                        formula.SensitivityData.SensitivityMaterials.Add(sensitivityMaterial = new SensitivityMaterial(sensitivityMaterialConstraint.Id, sensitivityMaterialConstraint.MaterialTypeName, sensitivityMaterialConstraint.IsConcentrate));
                    }
                    // Costs and prices come from the optimizer's original constraint, not the
                    // re-keyed one.
                    SetCostSensitivity(sensitivityMaterial, sensitivity.MaterialConstraint);
                    // Prices are divided by the price-weight factor like CostUnit, while
                    // NewPercentage below is copied from FromValue without scaling.
                    sensitivityMaterial.LowerPrice = sensitivity.MaterialConstraint.LowerPrice / _priceWeightFactor;
                    sensitivityMaterial.UpperPrice = sensitivity.MaterialConstraint.UpperPrice / _priceWeightFactor;
                    sensitivityMaterial.NewPercentage = sensitivity.MaterialConstraint.FromValue;
                }
        }

        public void SetGeneralConstraintSensitivity()
        {
            // The selector tells the optimizer which constraint list on each formula holds the
            // restrictions for this category.
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<GeneralWithConstraint>(), f => f.GeneralConstraints);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    // The cast throws InvalidCastException if the optimizer returns a restriction
                    // of another type for this category.
                    var restriction = (GeneralConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityGeneral.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        formula.SensitivityData.SensitivityGeneral.Add(sen = new SensitivityGeneral(restriction.GeneralConstraintTypeName));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }
        public void SetConsolidatedMaterialSensitivity()
        {
            // Same find-or-create pattern as the general constraints, applied to consolidated
            // material constraints and their collection.
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<ConsolidatedMaterialWithConstraint>(), f => f.ConsolidatedMaterialConstraints);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var restriction = (ConsolidatedMaterialConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityConsolidatedMaterials.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        // A new entry keeps the constraint's id, material type name and
                        // concentrate flag.
                        formula.SensitivityData.SensitivityConsolidatedMaterials.Add(sen = new SensitivityConsolidatedMaterial(restriction.Id, restriction.MaterialTypeName, restriction.IsConcentrate));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }

        public void SetInternalMaterialConstraintSensitivity()
        {
            // Internal material restrictions get entries keyed by the constraint's subtype name
            // and id.
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<InternalMaterialWithConstraint>(), f => f.InternalMaterialConstraints);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var restriction = (InternalMaterialConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityInternalMaterials.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        formula.SensitivityData.SensitivityInternalMaterials.Add(sen = new SensitivityInternalMaterial(restriction.DomainSubTypeName, restriction.Id));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }

        public void SetExternalMaterialConstraintSensitivity()
        {
            // External material entries are created from the constraint id alone.
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<ExternalMaterialWithConstraint>(), f => f.ExternalMaterialConstraints);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var restriction = (ExternalMaterialConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityExternalMaterials.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        formula.SensitivityData.SensitivityExternalMaterials.Add(sen = new SensitivityExternalMaterial(restriction.Id));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }

        public void SetNutrientConstraintSensitivity()
        {
            // Total nutrient constraints, basis nutrient constraints and concentrate nutrient
            // constraints all use NutrientConstraint and SensitivityNutrient, but each kind writes
            // to its own collection.
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<NutrientWithTotalConstraint>(), f => f.NutrientConstraints);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var restriction = (NutrientConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityNutrients.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        formula.SensitivityData.SensitivityNutrients.Add(sen = new SensitivityNutrient(restriction.ConstraintTypeName, restriction.Id));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }

        public void SetBasisNutrientConstraintSensitivity()
        {
            // The basis variant reads BasisNutrientConstraints and fills
            // SensitivityBasisNutrients.
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<NutrientWithBasisConstraint>(), f => f.BasisNutrientConstraints);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var restriction = (NutrientConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityBasisNutrients.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        formula.SensitivityData.SensitivityBasisNutrients.Add(sen = new SensitivityNutrient(restriction.ConstraintTypeName, restriction.Id));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }


        public void SetConcentrateNutrientConstraintSensitivity()
        {
            // The concentrate variant reads ConcentrateNutrientConstraints and fills
            // SensitivityConcentrateNutrients.
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<NutrientWithConcentrateConstraint>(), f => f.ConcentrateNutrientConstraints);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var restriction = (NutrientConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityConcentrateNutrients.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        formula.SensitivityData.SensitivityConcentrateNutrients.Add(sen = new SensitivityNutrient(restriction.ConstraintTypeName, restriction.Id));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }

        public void SetConcentrateRatioConstraintSensitivity()
        {
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<ConcentrateRatioWithConstraint>(), f => f.ConcentrateRatioConstraints);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var restriction = (ConcentrateRatioConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityConcentrateRatios.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        // A ratio entry also records the numerator and denominator nutrient ids,
                        // so it can be matched to the nutrients it relates.
                        formula.SensitivityData.SensitivityConcentrateRatios.Add(sen = new SensitivityConcentrateRatio(restriction.ConstraintTypeName, restriction.Id, restriction.NumeratorNutrientId, restriction.DenominatorNutrientId));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }

        public void SetDeclarationPrioritySensitivity()
        {
            var sens = _optimizer.GetRestrictionSensitivity(_model, _mappedDimensionId, _mainEntity, _solverSolution, _costFactor, _withConstraints.OfType<DeclarationPriorityWithConstraint>(),
                f => f == _mainEntity ? f.DeclarationConstraintSets?.SelectMany(x => x.LabelingListOfIngredientDetailExtraConstraints) ?? null : null);

            foreach (var sensitivity in sens)
                if (GetFormula(sensitivity.FormulaTypedId, out ICanOptimize? formula))
                {
                    var restriction = (LabelingListOfIngredientDetailExtraConstraint)sensitivity.Restriction;
                    var sen = formula.SensitivityData!.SensitivityExtraDeclarations.GetByDomainKey(restriction.DomainKey);
                    if (sen == null)
                    {
                        // Extra-declaration entries are created from the constraint's priority id
                        // alone.
                        formula.SensitivityData.SensitivityExtraDeclarations.Add(sen = new SensitivityExtraDeclaration(restriction.PriorityId));
                    }
                    SetCostSensitivity(sen, restriction);
                }
        }
    }
}
