/*
 * Writes a batch of cost constraint edits from the material matrix into a formula's material cost
 * constraints. The field name in the argument selects which property each entry updates, using
 * factors derived from that material's constraint type, and missing constraint entries are
 * created. Converters and helpers are built once for the whole batch. After the loop the visual
 * cost constraint values are recalculated from the stored ones, so that step must stay last.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaSetMaterialCostConstraintValue", false)]
    public sealed class FormulaSetMaterialCostConstraintValue : BestmixSharedFunctionExecutor<Recipe>
    {
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var customArgument = args.Json.FromJson<FormulaSetMaterialCostConstraintArg>();
            var fieldName = customArgument.FieldName;
            var formulaHelper = new FormulaHelper(BusinessServices);
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
            var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
            var convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(Entity);
            var wds = BusinessServices.WorkingDataSet;
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);

            // Each entry is handled on its own; factors and currency state are recomputed per
            // material.
            foreach (var materialCostConstraintValue in customArgument.MaterialCostConstraintValues)
            {
                var constraintType = ((Formula)Entity).MaterialConstraints.Find(materialCostConstraintValue.MaterialTypedId).ConstraintType;
                // These factors translate between displayed and stored values: factor100 is the
                // divisor for the deviation fields, and the visual factor scales the cost limits.
                var materialConstraintFactor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor((Formula)Entity, (Formula)Entity, constraintType, convertReferenceValueFromBase, unitConverterComposition);
                var materialConstraintFactor100 = formulaHelper.ApplyFactor100(Entity, Entity, materialConstraintFactor, constraintType.IsAbsOrDmConstraint())!.Value;
                var visualMaterialConstraintFactor = FormulaCalculateVisualSensitivityHelper.CalculateMaterialVisualCostPerUnitFactor(formulaHelper, Entity, Entity, constraintType, materialConstraintFactor);
                var materialCostConstraint = Entity.MaterialCostConstraintValues.Find(materialCostConstraintValue.MaterialTypedId);

                if (materialCostConstraint == null)
                {
                    // Wird in der Materialmatrix beim nullanlegen nicht angelegt.
                    // Daher wird es angelegt
                    materialCostConstraint = new MaterialCostConstraint(materialCostConstraintValue.MaterialTypedId.Id, materialCostConstraintValue.MaterialTypedId.DomainTypeName);
                    Entity.MaterialCostConstraintValues.Add(materialCostConstraint);
                }

                // Wird der Preis in einer andere Währung gesetzt, muss die Währung auf der Liste auch geändert werden
                var matrixCurrencyId = materialCostConstraint.CurrencyId;
                // currencyChanged compares the currency stored on the constraint before this edit
                // with the formula currency, or the working data set currency as fallback; it must
                // be taken before the switch overwrites CurrencyId.
                var baseCurrencyId = ((Formula)Entity).CurrencyId ?? wds.CurrencyId;
                var currencyChanged = matrixCurrencyId != baseCurrencyId;

                switch (fieldName)
                {
                    case nameof(materialCostConstraint.DeviationMinimum):
                        // Deviations are stored divided by factor100, e.g. an entered 5 with a
                        // factor of 2 is stored as 2.5.
                        materialCostConstraint.DeviationMinimum = materialCostConstraintValue.CostConstraintValue / materialConstraintFactor100;
                        break;
                    case nameof(materialCostConstraint.DeviationMaximum):
                        materialCostConstraint.DeviationMaximum = materialCostConstraintValue.CostConstraintValue / materialConstraintFactor100;
                        break;
                    case nameof(materialCostConstraint.MaximalCostMinimum):
                        // Care: If formula does not define a currency, we assume the user uses base currency (which is different from matrix currency),
                        // so we need to use intermediate formula currency id
                        materialCostConstraint.CurrencyId = ((Formula)Entity).CurrencyId ?? wds.CurrencyId;
                        // The entered cost times the visual factor is converted from the base unit
                        // into the price weight unit before it is stored.
                        materialCostConstraint.MaximalCostMinimum =
                            unitConverter.ConvertValueFromBaseToUnit(materialCostConstraintValue.CostConstraintValue * visualMaterialConstraintFactor, wds.PriceWeightUnitId);
                        // When the currency switched, an existing maximum is re-derived from its
                        // visual value with the same factor, so both bounds end up in the newly
                        // assigned currency.
                        if (currencyChanged && materialCostConstraint.MaximalCostMaximum.HasValue)
                            materialCostConstraint.MaximalCostMaximum =
                                unitConverter.ConvertValueFromBaseToUnit(materialCostConstraint.VisualMaximalCostMaximum * visualMaterialConstraintFactor, wds.PriceWeightUnitId);
                        break;
                    case nameof(materialCostConstraint.MaximalCostMaximum):
                        // Care: If formula does not define a currency, we assume the user uses base currency (which is different from matrix currency),
                        // so we need to use intermediate formula currency id
                        materialCostConstraint.CurrencyId = ((Formula)Entity).CurrencyId ?? wds.CurrencyId;
                        materialCostConstraint.MaximalCostMaximum =
                            unitConverter.ConvertValueFromBaseToUnit(materialCostConstraintValue.CostConstraintValue * visualMaterialConstraintFactor, wds.PriceWeightUnitId);
                        // Mirror of the minimum case: an existing minimum is re-derived so both
                        // bounds share the newly assigned currency.
                        if (currencyChanged && materialCostConstraint.MaximalCostMinimum.HasValue)
                            materialCostConstraint.MaximalCostMinimum =
                                unitConverter.ConvertValueFromBaseToUnit(materialCostConstraint.VisualMaximalCostMinimum * visualMaterialConstraintFactor, wds.PriceWeightUnitId);
                        break;
                    case nameof(materialCostConstraint.Use):
                        // Use is copied as given; any other field name changes nothing, although a
                        // missing entry has already been created.
                        materialCostConstraint.Use = materialCostConstraintValue.Use;
                        break;
                }
            }

            // Refreshes the visual values of the cost constraints from the stored values written
            // above.
            FormulaCalculateVisualMaterialCostConstraintsHelper.CalculateVisualMaterialCostConstraints(Entity, formulaHelper, unitConverterComposition, convertReferenceValueFromBase,
                formulaCalculateCompositionAmountsHelper, unitConverter, wds);


            return FunctionResponse.Ok();
        }
    }
}
