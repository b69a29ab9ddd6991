using System;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Formulas
{
  /// <summary>
  /// Handles visual material cost constraint calculations for recipe formulas.
  /// </summary>
  public sealed class FormulaCalculateVisualMaterialCostConstraintsHelper
  {
    private readonly IBestmixSharedBusinessServices _businessServices;

    /// <summary>
    /// Initializes a new instance of the <see cref="FormulaCalculateVisualMaterialCostConstraintsHelper"/> class.
    /// </summary>
    /// <param name="businessServices">Business services.</param>
    public FormulaCalculateVisualMaterialCostConstraintsHelper(IBestmixSharedBusinessServices businessServices)
    {
      _businessServices = businessServices;
    }

    /// <summary>
    /// Ensures the currency of modified material cost constraints matches the working dataset currency.
    /// </summary>
    /// <param name="formula">The formula to update</param>
    /// <param name="priceWeightUnitConverter">The unit converter for price/weight units</param>
    public void EnsureCurrencyFromWorkingDataset(Formula formula, UnitConverter.UnitConverter priceWeightUnitConverter)
    {
      // Only recipes carry material cost constraints. Other formulas, and recipes without
      // constraints, are left unchanged.
      if (formula is not Recipe recipe || recipe.MaterialCostConstraintValues.IsNullOrEmpty())
      {
        return;
      }

      EnsureCurrencyFromWorkingDataset(recipe.MaterialCostConstraintValues, priceWeightUnitConverter, _businessServices.WorkingDataSet.CurrencyId);
    }

    /// <summary>
    /// Ensures the currency of modified material cost constraints matches the working dataset currency.
    /// </summary>
    /// <param name="formulaData">The formula data to update</param>
    /// <param name="priceWeightUnitConverter">The unit converter for price/weight units</param>
    public void EnsureCurrencyFromWorkingDataset(FormulaData formulaData, UnitConverter.UnitConverter priceWeightUnitConverter)
    {
      // Same rule as the Formula overload: only recipe data with at least one cost constraint is
      // converted.
      if (!formulaData.IsRecipe || formulaData.MaterialCostConstraints.IsNullOrEmpty())
      {
        return;
      }

      EnsureCurrencyFromWorkingDataset(formulaData.MaterialCostConstraints, priceWeightUnitConverter, _businessServices.WorkingDataSet.CurrencyId);
    }

    /// <summary>
    /// Converts in place. Only constraints whose currency differs from the working dataset are
    /// touched, and a null working dataset currency counts as differing from any set currency.
    /// </summary>
    private static void EnsureCurrencyFromWorkingDataset(MaterialCostConstraintCollection materialCostConstraints, UnitConverter.UnitConverter priceWeightUnitConverter, int? wdsCurrencyId)
    {
      foreach (MaterialCostConstraint materialCostConstraint in materialCostConstraints)
      {
        // If the currency of the material cost constraint does not match the WDS → convert the minimum and maximum values to the WDS currency.
        if (materialCostConstraint.CurrencyId != wdsCurrencyId)
        {
          // Each bound is converted on its own: the stored currency goes into the base value, then
          // the base value goes out in the working dataset currency. CurrencyId must still hold
          // the old currency until both bounds are converted, so it is only reassigned on the last
          // step.
          double? baseValueMin = priceWeightUnitConverter.ConvertValueFromUnitToBase(materialCostConstraint.MaximalCostMinimum, materialCostConstraint.CurrencyId);
          materialCostConstraint.MaximalCostMinimum = priceWeightUnitConverter.ConvertValueFromBaseToUnit(baseValueMin, wdsCurrencyId);
          double? baseValueMax = priceWeightUnitConverter.ConvertValueFromUnitToBase(materialCostConstraint.MaximalCostMaximum, materialCostConstraint.CurrencyId);
          materialCostConstraint.MaximalCostMaximum = priceWeightUnitConverter.ConvertValueFromBaseToUnit(baseValueMax, wdsCurrencyId);
          // Once CurrencyId matches the working dataset, later calls skip this constraint, so
          // running the method again does not convert the values twice.
          materialCostConstraint.CurrencyId = wdsCurrencyId;
        }
      }
    }

    /// <summary>
    /// Calculates the visual material cost constraints.
    /// At some places we need the non Reference-% values to display the LP - E-Papper cockpit screenshot (e. g. in the result editor and in the sensitivity, when it is displayed in the "Scenarios for recipe" area).
    /// These values will be calculated and stored separately.
    /// </summary>
    /// <param name="formula">The formula</param>
    /// <param name="unitConverterPriceWeight">Unit converter</param>
    public async Task CalculateVisualMaterialCostConstraints(Formula formula, UnitConverter.UnitConverter unitConverterPriceWeight)
    {
      if (formula is not Recipe recipe || recipe.MaterialCostConstraintValues.IsNullOrEmpty())
      {
        return;
      }

      FormulaHelper formulaHelper = new(_businessServices);
      FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper = new(_businessServices, formulaHelper);

      // The composition converter and the reference conversion are built once and shared by every
      // constraint in the loop below.
      UnitConverterComposition unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

      Func<double?, double?> convertReferenceValueFromBase = await formulaCalculateCompositionAmountsHelper.ConvertReferenceValueFromBase(recipe);
      var wds = _businessServices.WorkingDataSet;

      CalculateVisualMaterialCostConstraints(recipe, formulaHelper, unitConverterComposition, convertReferenceValueFromBase, formulaCalculateCompositionAmountsHelper, unitConverterPriceWeight, wds);
    }

    /// <summary>
    /// Writes the Visual* fields of every cost constraint whose material has a matching material
    /// constraint in the recipe. Constraints without a match keep their previous visual values.
    /// </summary>
    public static void CalculateVisualMaterialCostConstraints(Recipe recipe, FormulaHelper formulaHelper, UnitConverterComposition unitConverterComposition, Func<double?, double?> convertReferenceValueFromBase, FormulaCalculateCompositionAmountsHelper formulaCalculateCompositionAmountsHelper, UnitConverter.UnitConverter priceWeightUnitConverter, WorkingDataSet wds)
    {
      foreach (MaterialCostConstraint materialCostConstraint in recipe.MaterialCostConstraintValues)
      {
        MaterialConstraint? materialConstraint = recipe.MaterialConstraints.Find(materialCostConstraint.MaterialTypedId);
        if (materialConstraint != null)
        {
          // The recipe is passed as both arguments, so the factor is derived from this recipe's
          // own reference amount and constraint type.
          double materialConstraintFactor = formulaCalculateCompositionAmountsHelper.MaterialConstraintFactor(recipe, recipe, materialConstraint.ConstraintType, convertReferenceValueFromBase, unitConverterComposition);

          // Absolute and dry-matter constraints are flagged separately, so the factor-100 scaling
          // can treat them differently. .Value throws if the helper returns null.
          double visualDeviationFactor = formulaHelper.ApplyFactor100(recipe, recipe, materialConstraintFactor, materialConstraint.ConstraintType.IsAbsOrDmConstraint()).Value;
          double visualFactorCostPerUnitFactor = FormulaCalculateVisualSensitivityHelper.CalculateMaterialVisualCostPerUnitFactor(formulaHelper, recipe, recipe, materialConstraint.ConstraintType, materialConstraintFactor);

          // Deviations are scaled linearly. For example, a deviation minimum of 2 with a factor of
          // 0.5 is shown as 1. A null deviation stays null.
          materialCostConstraint.VisualDeviationMinimum = materialCostConstraint.DeviationMinimum * visualDeviationFactor;
          materialCostConstraint.VisualDeviationMaximum = materialCostConstraint.DeviationMaximum * visualDeviationFactor;

          // The maximum cost is first brought into base price/weight units from the working
          // dataset unit, then divided by the cost-per-unit factor. For example, a base value of
          // 10 with a factor of 4 is shown as 2.5. If the factor is zero, the double division
          // produces infinity or NaN rather than throwing.
          double? visualMaximalCostMinimum = priceWeightUnitConverter.ConvertValueFromUnitToBase(materialCostConstraint.MaximalCostMinimum, wds.PriceWeightUnitId);
          materialCostConstraint.VisualMaximalCostMinimum = visualMaximalCostMinimum / visualFactorCostPerUnitFactor;
          double? visualMaximalCostMaximum = priceWeightUnitConverter.ConvertValueFromUnitToBase(materialCostConstraint.MaximalCostMaximum, wds.PriceWeightUnitId);
          materialCostConstraint.VisualMaximalCostMaximum = visualMaximalCostMaximum / visualFactorCostPerUnitFactor;
        }
      }
    }
  }
}
