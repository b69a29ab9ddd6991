/*
 * Copies cost-sensitivity results from each formula's SensitivityData onto the matching
 * constraints of the main formula and its included sub-formulas. Cost units, and material prices,
 * are converted into the working data set's currency and price-weight unit. The fields
 * _priceWeightFactor and _currencyFactor are shared state: the first is set once per call and the
 * second is reset before each formula's constraints are hydrated, so the private helpers must only
 * run inside that loop. Any matched constraint sets _calculateVisualValues, and visual sensitivity
 * is computed once for the main formula after all formulas are processed.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Helpers.Formulas;

namespace Bestmix.Business.Helpers
{
    public class FormulaHydrateSensitivityInformationHelper
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        private double? _priceWeightFactor;
        private double? _currencyFactor;
        private bool _calculateVisualValues;

        public FormulaHydrateSensitivityInformationHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }

        public async Task HydrateSensitivityInformation(Formula mainFormula)
        {
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);

            // Included sub-formulas come first and the main formula is appended last.
            var formulas = mainFormula.IncludedSubFormulas.Append(mainFormula);

            // CurrencyId.
            var currencyId = _businessServices.WorkingDataSet.CurrencyId;

            // PriceWeightId.
            // Base = tons. So just call 1.
            _priceWeightFactor = unitConverter.ConvertValueFromBaseToUnit(1D, _businessServices.WorkingDataSet.PriceWeightUnitId);

            // Cleared on every call so that a match from an earlier run cannot trigger the visual
            // calculation.
            _calculateVisualValues = false;
            foreach (var formula in formulas)
            {
                SensitivityData sensitivityInformation = formula.SensitivityData;

                // Calculate factors (currencies/priceweight).
                var currencyIdsOfSensitivityInformation = sensitivityInformation.CurrencyId;
                // Each formula's sensitivity data may use its own currency, so this factor
                // converts one unit of that currency into the working currency. Costs are
                // multiplied by it.
                _currencyFactor = unitConverter.ConvertValueFromUnitToUnit(1D, currencyIdsOfSensitivityInformation, currencyId);

                // Materials.
                HydrateMaterialsSensitivity(formula.MaterialConstraints, sensitivityInformation.SensitivityMaterials);

                // Nutrients.
                HydrateSensitivityInformation(formula.NutrientConstraints, sensitivityInformation.SensitivityNutrients);
                HydrateSensitivityInformation(formula.ConsolidatedMaterialConstraints, sensitivityInformation.SensitivityConsolidatedMaterials);
                HydrateSensitivityInformation(formula.InternalMaterialConstraints, sensitivityInformation.SensitivityInternalMaterials);
                HydrateSensitivityInformation(formula.ExternalMaterialConstraints, sensitivityInformation.SensitivityExternalMaterials);
                HydrateSensitivityInformation(formula.ConcentrateRatioConstraints, sensitivityInformation.SensitivityConcentrateRatios);

                // A formula without declaration sets skips this step.
                if (formula.DeclarationConstraintSets != null)
                {
                    foreach (var declarationSet in formula.DeclarationConstraintSets)
                    {
                        //declaration constraints
                        HydrateExtraDeclarationSensitivity(declarationSet.LabelingListOfIngredientDetailExtraConstraints,
                            sensitivityInformation.SensitivityExtraDeclarations);
                    }
                }


                // Extra Nutrients.
                HydrateSensitivityInformation(formula.BasisNutrientConstraints, sensitivityInformation.SensitivityBasisNutrients);
                HydrateSensitivityInformation(formula.ConcentrateNutrientConstraints, sensitivityInformation.SensitivityConcentrateNutrients);

                // General.
                HydrateSensitivityInformation(formula.GeneralConstraints, sensitivityInformation.SensitivityGeneral);
            }

            // Visual sensitivity is only calculated if at least one sensitivity entry matched a
            // constraint.
            if (_calculateVisualValues)
            {
                var calculateVisualValuesHelper = new FormulaCalculateVisualSensitivityHelper(_businessServices);
                await calculateVisualValuesHelper.CalculateVisualSensitivity(mainFormula);
            }
        }

        /// <summary>
        /// Sensitivity entries with no constraint of the same domain key are skipped.
        /// </summary>
        private void HydrateMaterialsSensitivity(MaterialConstraintCollection constraints, SensitivityMaterialCollection sensitivityInformation)
        {
            foreach (var sensitivityInf in sensitivityInformation)
            {
                var constraint = constraints.GetByDomainKey(sensitivityInf.DomainKey);
                if (constraint == null)
                    continue;

                this.SetCostSensitivity(sensitivityInf, constraint);

                // A missing factor counts as 1, so the price is left unconverted. For example,
                // LowerPrice 300 with a price-weight factor of 1000 and a currency factor of 2
                // gives 300 / 1000 * 2 = 0.6.
                constraint.LowerPrice = sensitivityInf.LowerPrice / (_priceWeightFactor ?? 1) * (_currencyFactor ?? 1);
                constraint.UpperPrice = sensitivityInf.UpperPrice / (_priceWeightFactor ?? 1) * (_currencyFactor ?? 1);
            }
        }

        /// <summary>
        /// Unlike the other constraint kinds, declaration constraints receive CostUnit unconverted.
        /// </summary>
        private void HydrateExtraDeclarationSensitivity(
            System.Collections.Generic.List<Bestmix.Domain.Blobs.Labels.LabelingListOfIngredientDetailExtraConstraint> constraints, 
            SensitivityExtraDeclarationCollection sensitivityInformation)
        {
            // Declaration sets without extra constraints are skipped.
            if (constraints == null)
                return;

            foreach (var sensitivityInf in sensitivityInformation)
            {
                // SingleOrDefault throws if two constraints share the same domain key.
                var constraint = constraints.SingleOrDefault(x => x.DomainKey == sensitivityInf.DomainKey);
                if (constraint == null)
                    continue;

                constraint.CostUnit = sensitivityInf.CostUnit;
                constraint.CostFrom = sensitivityInf.CostFrom;
                constraint.CostTill = sensitivityInf.CostTill;

                _calculateVisualValues = true;
            }
        }

        /// <summary>
        /// Used for every constraint kind except materials and declarations. Only CostUnit is
        /// converted, through SetCostSensitivity.
        /// </summary>
        private void HydrateSensitivityInformation<T, T1>(BlobValueCollection<T> constraints, BlobValueCollection<T1> sensitivityInformation) where T : BlobValue, Bestmix.Domain.DomainObjectInterfaces.IHasCostSensitivity, new()
            where T1 : BlobValue, Bestmix.Domain.DomainObjectInterfaces.IHasCostSensitivity, new()
        {
            foreach (var sensitivityInf in sensitivityInformation)
            {
                var constraint = constraints.GetByDomainKey(sensitivityInf.DomainKey);
                if (constraint == null)
                    continue;

                this.SetCostSensitivity(sensitivityInf, constraint);
            }
        }

        private void SetCostSensitivity<T,T1>(T1 sensitivityInf, T constraint) where T : BlobValue, Bestmix.Domain.DomainObjectInterfaces.IHasCostSensitivity where T1 : BlobValue, Bestmix.Domain.DomainObjectInterfaces.IHasCostSensitivity
        {
            // Only CostUnit is scaled by the price-weight and currency factors; CostFrom and
            // CostTill are copied as they are.
            constraint.CostUnit = sensitivityInf.CostUnit / (_priceWeightFactor ?? 1) * (_currencyFactor ?? 1);

            constraint.CostFrom = sensitivityInf.CostFrom;
            constraint.CostTill = sensitivityInf.CostTill;

            _calculateVisualValues = true;
        }
    }
}
