/*
 * Sets one nutrient's manual analysis value on a formula and keeps the related values consistent.
 * Execute converts the entered display value to a base value and finds or creates the nutrient's
 * analysis entry. Dry matter and moisture then go through SetSystemNutrientAnalysisValue; any
 * other nutrient goes straight to SetAnalysisValue, which fills the absolute, on-product,
 * on-dry-matter, on-reference and on-volume fields from whichever one was entered. Finally the
 * supply and fixed expressions are recalculated, and the ids of the nutrients they touched are
 * returned.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetManualAnalysisValue", false)]
    public class FormulaSetManualAnalysisValue : BestmixSharedFunctionExecutor<Formula>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            FormulaSetManualAnalysisValueArg setManualAnalysisArgs = args.Json.FromJson<FormulaSetManualAnalysisValueArg>();
            // Fails the call when the JSON yields no argument, before any calculator data is
            // loaded.
            RequireCondition(setManualAnalysisArgs != null, "FormulaSetManualAnalysisValueArg argument must be provided");

            var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(BusinessServices);
            var nutrientExpressionsCalculator = new NutrientExpressionsCalculator(analysisCalculatorData.NutrientsById);
            var analysisCalculator = new AnalysisCalculator(Entity, analysisCalculatorData, Entity.PerBaseForAnalysisUnit);

            var nutrientId = setManualAnalysisArgs.NutrientId;
            var systemNutrientDryMatterId = BusinessServices.ApplicationSettings.SystemNutrientDryMatterId;
            var systemNutrientMoistureId = BusinessServices.ApplicationSettings.SystemNutrientMoistureId;
            var constraintTypeName = setManualAnalysisArgs.ConstraintTypeName;
            var value = setManualAnalysisArgs.NewValue;
            // The entered value is in display form for the chosen constraint type;
            // SetAnalysisValue only ever receives this converted base value.
            var value2Base = analysisCalculator.ConvertDisplayValueToValue(value, nutrientId, constraintTypeName);

            // The entry is created on demand, so setting a value for a nutrient without analysis
            // data adds it to Entity.Analysis.
            if (!Entity.Analysis.TryGetByNutrientId(nutrientId, out var analysisValue))
            {
                // wenn noch nicht vorhanden, dann erstellen

                analysisValue = new AnalysisValue { NutrientId = nutrientId };
                Entity.Analysis.Add(analysisValue);
            }

            // Dry matter and moisture are complementary, so changing one also updates the
            // counterpart and every dependent on-dry-matter value; a null setting id makes the
            // comparison false, and the nutrient takes the normal path.
            if (nutrientId == systemNutrientDryMatterId || nutrientId == systemNutrientMoistureId)
            {
                SetSystemNutrientAnalysisValue(analysisValue, constraintTypeName, value2Base, systemNutrientDryMatterId, systemNutrientMoistureId, analysisCalculatorData);
            }
            else
            {
                SetAnalysisValue(analysisValue, constraintTypeName, value2Base, systemNutrientDryMatterId, analysisCalculatorData);
            }

            // Recalculation runs only after the stored values have changed, because the
            // expressions read them; the fixed-expression nutrient ids are then added so the
            // caller learns of every value that moved.
            var calculatedNutrients = analysisCalculator.CalculateSupplyExpressions(nutrientId, false, false);
            var calculatedFixedNutrients = nutrientExpressionsCalculator.CalculateSupplyFixedExpressions(analysisCalculator);
            analysisCalculator.CalculateAnalysisDisplayValues();

            calculatedFixedNutrients.Keys.ForEach(nutrientId => calculatedNutrients.Add(nutrientId));


            return FunctionResponse.Ok(calculatedNutrients);
        }
        #region Private methods

        /// <summary>
        /// Order matters here: the edited nutrient is written first, then its counterpart is
        /// derived from the new on-product share, and only then are the other nutrients re-applied,
        /// because their on-dry-matter values divide by the dry matter entry's current on-product
        /// share.
        /// </summary>
        private void SetSystemNutrientAnalysisValue(AnalysisValue analysisValue, string constraintTypeName, double? value, int? systemNutrientDryMatterId, int? systemNutrientMoistureId,
            AnalysisCalculatorData analysisCalculatorData)
        {
            // 18.02.2026 03-6796826851
            // Beim Änderung der Trockenmasse oder Feuchte wird beim Änderung der DM und Feuchte das gegengesetze Wert gerechnet
            SetAnalysisValue(analysisValue, constraintTypeName, value, systemNutrientDryMatterId, analysisCalculatorData);
            // Picks moisture when dry matter was edited and dry matter otherwise; .Value requires
            // both setting ids to be present.
            var systemNutrientId = analysisValue.NutrientId == systemNutrientDryMatterId ? systemNutrientMoistureId.Value : systemNutrientDryMatterId.Value;
            if (!Entity.Analysis.TryGetByNutrientId(systemNutrientId, out var systemNutrientValue))
            {
                // wenn noch nicht vorhanden, dann erstellen

                systemNutrientValue = new AnalysisValue { NutrientId = systemNutrientId };
                Entity.Analysis.Add(systemNutrientValue);
            }

            var systemNutrientConstraintTypeName = BestmixFormulaNutrientValueType.OnProduct.Name;
            // The two shares add up to one on product, e.g. dry matter 0.88 gives moisture 0.12; a
            // null on-product value yields null.
            var systemNutrientValue2Base = 1 - analysisValue.SupplyValueOnProduct;

            SetAnalysisValue(systemNutrientValue, systemNutrientConstraintTypeName, systemNutrientValue2Base, systemNutrientDryMatterId, analysisCalculatorData);


            // Re-applies each quantitative non-system nutrient with its unchanged on-product
            // value, so its on-dry-matter, absolute, reference and volume values follow the new
            // dry matter.
            Entity.Analysis.Where(a => a.Nutrient.IsQuantitative && !a.Nutrient.IsSystemNutrient).ForEach(l =>
                SetAnalysisValue(l, BestmixFormulaNutrientValueType.OnProduct.Name, l.SupplyValueOnProduct, systemNutrientDryMatterId, analysisCalculatorData)
            );
        }

        /// <summary>
        /// Stores the value under the given constraint type and derives the other representations,
        /// keeping the entered one as given; through nullable arithmetic a missing factor makes a
        /// derived value null rather than failing.
        /// </summary>
        private void SetAnalysisValue(AnalysisValue analysisValue, string constraintTypeName, double? value, int? systemNutrientDryMatterId, AnalysisCalculatorData analysisCalculatorData)
        {
            var nutrient = analysisValue.Nutrient;
            var analysisBaseValue = Entity.AnalysisBaseValue ?? 1.0;
            // The dry matter entry is used only when a dry matter id is configured and the
            // nutrient does not opt out of dry matter recalculation; a null nutrient still gets
            // the lookup.
            var analysisValueDM = systemNutrientDryMatterId.HasValue
                ? nutrient?.RecalculateDryMatter == false ? null : Entity.Analysis.GetByNutrientId(systemNutrientDryMatterId.Value)
                : null;
            var analysisValueRef = Entity.HasInvalidReferenceNutrient ? null : Entity.Analysis.GetByNutrientId(Entity.ReferenceNutrientId!.Value);
            var baseUnitVolumeId = analysisCalculatorData.UnitConverterNutrient.UnitSystem?.AnalysisVolumeUnitId;
            // Null when the unit system has no analysis volume unit, which turns every on-volume
            // conversion into null.
            var baseUnitVolume = baseUnitVolumeId == null ? null : analysisCalculatorData.UnitsById.GetValueForKey(baseUnitVolumeId.Value)?.Factor;

            var calculateValues2Base = (Action)(() =>
            {
                analysisValue.SupplyValueAbsolute = analysisValue.SupplyValueOnProduct * analysisBaseValue;
            });

            var calculateValuesFromSupplyValue = (Action)(() =>
            {
                analysisValue.SupplyValueOnDryMatter = analysisValue.SupplyValueOnProduct;
                if (nutrient?.RecalculateDryMatter ?? true)
                {
                    // don't recalculate DM only if nutrient is marked as NoRecalculateDryMatter
                    if (nutrient?.IsSystemNutrient == false) // System nutrients are calculated after this action is called
                    {
                        // Example: 0.2 on product with dry matter at 0.8 gives 0.25 on dry matter;
                        // a null or system nutrient keeps on-dry-matter equal to on-product.
                        analysisValue.SupplyValueOnDryMatter /= analysisValueDM?.SupplyValueOnProduct;
                    }
                }
            });

            var calculateValuesFromReferenceNutrient = (Action)(() =>
            {
                if (Entity.HasValidReferenceNutrientAndValue)
                {
                    // E.g. 0.02 / 0.2 with a reference value of 100 gives 10; without a valid
                    // reference this field keeps its previous value.
                    analysisValue.SupplyValueOnReferenceNutrient = (analysisValue.SupplyValueOnProduct / analysisValueRef?.SupplyValueOnProduct) * Entity.ReferenceNutrientValue;
                }
            });

            var calculateValuesFromDensity = (Action)(() =>
            {
                analysisValue.SupplyValueOnVolume = (analysisValue.SupplyValueOnProduct * Entity.Density) / baseUnitVolume;
            });

            // Cleared first so that a constraint type matching no branch leaves no stale absolute
            // value.
            analysisValue.SupplyValueAbsolute = null;
            if (constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
            {
                analysisValue.SupplyValueAbsolute = value;
                // Example: with an analysis base of 1000, an absolute 50 gives 0.05 on product;
                // the absolute is the input here, so calculateValues2Base is skipped.
                analysisValue.SupplyValueOnProduct = value / analysisBaseValue;

                calculateValuesFromSupplyValue();
                calculateValuesFromReferenceNutrient();
                calculateValuesFromDensity();
            }
            else if (constraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
            {
                analysisValue.SupplyValueOnProduct = value;

                calculateValues2Base();
                calculateValuesFromSupplyValue();
                calculateValuesFromReferenceNutrient();
                calculateValuesFromDensity();
            }
            else if (constraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name)
            {
                analysisValue.SupplyValueOnDryMatter = value;
                // Multiplies by the dry matter share, the inverse of
                // calculateValuesFromSupplyValue, which is not called, so the entered
                // on-dry-matter value is kept.
                analysisValue.SupplyValueOnProduct =
                    analysisValue.SupplyValueOnDryMatter;
                if (nutrient?.RecalculateDryMatter ?? true)
                {
                    // don't recalculate DM only if nutrient is marked as NoRecalculateDryMatter
                    if (nutrient?.IsSystemNutrient == false) // System nutrients are calculated after this action is called
                    {
                        analysisValue.SupplyValueOnProduct *= analysisValueDM?.SupplyValueOnProduct;
                    }
                }

                calculateValues2Base();
                calculateValuesFromReferenceNutrient();
                calculateValuesFromDensity();
            }
            else if (constraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
            {
                // With no or zero density, the volume and on-product values become null;
                // calculateValuesFromDensity is skipped so the entered volume value is not
                // overwritten.
                analysisValue.SupplyValueOnVolume = Entity.Density.GetValueOrDefault() != 0 ? value : null;
                analysisValue.SupplyValueOnProduct =
                    Entity.Density.GetValueOrDefault() != 0 ? (analysisValue.SupplyValueOnVolume / Entity.Density) * baseUnitVolume : null;

                calculateValues2Base();
                calculateValuesFromSupplyValue();
                calculateValuesFromReferenceNutrient();
            }
        }

        #endregion
    }
}
