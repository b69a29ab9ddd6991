/*
 * Converts a nutrient's value on the product into per-serving and per-day amounts and percentages
 * of the reference intake, mixing in a dilutor when the serving has one. CalculateServingWeights
 * must run first: it stores the serving unit, portion weight, dilutor weight and formula density
 * in fields. GetServingValues then reads those fields for each analysis value. The dilutor weight
 * is converted into the portion unit so that formula and dilutor weights can be added together.
 * Ratio nutrients skip all weight scaling.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Helpers.Formulas;

public class ServingCalculator
{
    /// <summary>
    /// Set by CalculateServingWeights; GetServingValues reads it without a null check.
    /// </summary>
    private ListUnit? _servingUnit;
    private double? _totalPortionWeight;
    /// <summary>
    /// Null when there is no dilutor, or when a volume serving has to become a weight and the
    /// dilutor has no density.
    /// </summary>
    private double? _dilutorWeight;
    /// <summary>
    /// Portion weight plus dilutor weight; null whenever the dilutor weight is null, because adding
    /// null to a nullable double gives null.
    /// </summary>
    public double? TotalServingWeight { get; set; }

    private readonly UnitConverterNutrient _unitSystemNutrientConverter;
    private readonly WorkingDataSet _workingDataSet;
    private readonly ListServing _serving;
    private readonly AnalysisValueCollection _dilutorAnalysis;
    private readonly double? _dilutorDensityValue;
    private double? _formulaDensityValue;
    private readonly NutrientReferenceTable? _nutrientReferenceTable;
    private readonly IBestmixSharedBusinessServices _businessServices;

    public ServingCalculator(ListServing serving, NutrientReferenceTable? nutrientReferenceTable,
        AnalysisValueCollection dilutorAnalysis,
        double? dilutorDensityValue, UnitConverterNutrient unitSystemNutrientConverter, WorkingDataSet workingDataSet,
        IBestmixSharedBusinessServices sharedBusinessServices)
    {
        _unitSystemNutrientConverter = unitSystemNutrientConverter;
        _workingDataSet = workingDataSet;
        _serving = serving;
        _dilutorAnalysis = dilutorAnalysis;
        _dilutorDensityValue = dilutorDensityValue;
        _nutrientReferenceTable = nutrientReferenceTable;
        _businessServices = sharedBusinessServices;
    }

    public async Task CalculateServingWeights(Portion portion, Formula formula)
    {
        //important we use the unit of the portion.
        //the product must be able to be made with the portion of the formula specified
        var portionUnit = portion.UseTotalWeight || portion.UseQuantityOfReferenceNutrient
            ? _workingDataSet.UnitSystem.CompositionUnit
            : portion.Unit;
        _totalPortionWeight = await PortionHelper.GetPortionWeight(_businessServices, portion, formula, portionUnit);

        if (_serving?.HasDilutor ?? false)
        {
            //make sure that the dilutor weight is in the same portion unit, because that is what we need
            //to calculate the ingredients of serving
            _dilutorWeight = GetDilutorWeight(portionUnit);
            TotalServingWeight = _totalPortionWeight + _dilutorWeight;
        }
        else
        {
            TotalServingWeight = _totalPortionWeight;
        }

        // The serving unit used in later math is the portion unit, not the serving's own unit.
        _servingUnit = portionUnit;
        _formulaDensityValue = formula.Density;
    }

    private double? GetDilutorWeight(ListUnit portionUnit)
    {
        // Density is needed only when the serving is in a volume unit and the portion is in a
        // weight unit; unit types are matched by name.
        if (_serving.Unit.UnitType.Name == BestmixUnitType.VolumeUnit.Name &&
            portionUnit.UnitType.Name == BestmixUnitType.WeightUnit.Name)
        {
            //serving is in volume, portion is in weight (portionUnit).
            if (_dilutorDensityValue != null)
            {
                return _unitSystemNutrientConverter.ConvertFromVolumeUnitToWeightUnit(_serving.WeightDilutor,
                    _serving.Unit.Id, portionUnit.Id,
                    _dilutorDensityValue.Value);
            }

            //dilutor has no density specified. 
            return null;
        }

        // In every other pairing, a plain unit conversion from the serving unit to the portion
        // unit is used.
        return _unitSystemNutrientConverter.ConvertFromUnitToUnit(_serving.WeightDilutor, _serving.UnitId,
            portionUnit.Id);
    }

    /// <summary>
    /// Computes every ServingValues figure for one analysis value, using the weights stored by
    /// CalculateServingWeights.
    /// </summary>
    public ServingValues GetServingValues(bool onVolume, AnalysisValue analysisValue, double? labelValue,
        ListUnit? nutrientSetOnWeightBaseUnit, ListUnit? nutrientSetAbsoluteUnit,
        double? productDisplayValue)
    {
        var resultServingValues = new ServingValues();

        // Unit precedence: absolute override, then weight-base override, then the formatter's
        // absolute unit; with none, all results stay null.
        var unit = nutrientSetAbsoluteUnit ?? nutrientSetOnWeightBaseUnit ??
            analysisValue.NutrientDisplayFormatter.AbsoluteUnit;

        if (unit == null)
        {
            return resultServingValues;
        }


        // A given label value wins; otherwise the supply value is used, falling back to the plain
        // display value, on volume or on product.
        var valueOnProduct = (onVolume ? labelValue ?? GetValueOnVolume(analysisValue) : labelValue ?? GetValueOnProduct(analysisValue));
        var nutrientReferenceValue =
            _nutrientReferenceTable?.NutrientReferenceValues.FirstOrDefault(x =>
                x.NutrientId == analysisValue.NutrientId);

        var nutrientSetOnUnit = nutrientSetOnWeightBaseUnit ?? (onVolume
            ? analysisValue.NutrientDisplayFormatter.VolumeBaseUnit
            : analysisValue.NutrientDisplayFormatter.WeightBaseUnit);

        // When the serving unit is a volume and the nutrient is set on a weight base, the portion
        // weight is multiplied by the formula density, which must then be non-null.
        var servingUnitWeight =
            _servingUnit.UnitType.Name == BestmixUnitType.VolumeUnit.Name &&
            nutrientSetOnUnit.UnitType.Name == BestmixUnitType.WeightUnit.Name
                ? _totalPortionWeight * _formulaDensityValue.Value
                : _totalPortionWeight;
        var servingDilutorWeight =
            _servingUnit.UnitType.Name == BestmixUnitType.VolumeUnit.Name &&
            nutrientSetOnUnit.UnitType.Name == BestmixUnitType.WeightUnit.Name && _serving.HasDilutor
                ? _dilutorWeight * _dilutorDensityValue.Value
                : _dilutorWeight;
        // A null dilutor weight counts as 0 here, but a null portion weight still makes the sum
        // null.
        var servingUnitAndDilutorWeight = servingUnitWeight + (servingDilutorWeight ?? 0);

        // The reference value is converted with a null source unit into the chosen unit, so RI
        // shares the unit of the results.
        var ri = _unitSystemNutrientConverter.ConvertFromUnitToUnit(nutrientReferenceValue?.Value,
            null,
            unit.Id);


        resultServingValues.Ri = ri;
        resultServingValues.OnProductValue = valueOnProduct;
        // A null or zero RI gives a null percentage instead of dividing by zero. Example: value 5
        // and RI 20 give 25%.
        resultServingValues.OnProductPercentageRi = ri == null || ri == 0 ? null : valueOnProduct / ri * 100;
        // A ratio does not scale with quantity, so every serving and per-day figure copies the
        // on-product value; the product-based figures stay null.
        if (analysisValue.Nutrient.IsRatio)
        {
            resultServingValues.ServingOnProductValue = resultServingValues.OnProductValue;
            resultServingValues.ServingOnProductPercentageRi = resultServingValues.OnProductPercentageRi;
            resultServingValues.PerServingValue = resultServingValues.OnProductValue;
            resultServingValues.PerServingPercentageRi = resultServingValues.OnProductPercentageRi;
            resultServingValues.PerServingWithoutDilutorValue = resultServingValues.OnProductValue;
            resultServingValues.PerServingWithoutDilutorPercentageRi = resultServingValues.OnProductPercentageRi;
            resultServingValues.PerDayValue = resultServingValues.OnProductValue;
            resultServingValues.PerDayPercentageRi = resultServingValues.OnProductPercentageRi;

            return resultServingValues;
        }

        //the mixer will have to put X kg's in his mixer. without dilutor.
        //the value of the analysis value for those X kg, is not what is actually on the product.
        //this is the original value multiplied by a factor described as:
        //factor on which the mixer will have to add the dilutor, instead of using precise the original formula portion.
        //this is because the laboratory is complaining that they always have to do the calculations,
        //for the product after the production of the product.
        if (_serving.HasDilutor)
        {
            // The diluted concentration is a weight-weighted mean. Example: formula value 10 at
            // weight 2 and dilutor value 0 at weight 2 give (20 + 0) / 4 = 5.
            var valueRelativeToFormula = _dilutorAnalysis.DisplayValueOnProduct(analysisValue.NutrientId);
            resultServingValues.ServingOnProductValue =
                (valueOnProduct * servingUnitWeight + valueRelativeToFormula * servingDilutorWeight) /
                servingUnitAndDilutorWeight;
            resultServingValues.ServingOnProductProductValue =
                (productDisplayValue * servingUnitWeight + valueRelativeToFormula * servingDilutorWeight) /
                servingUnitAndDilutorWeight;
        }
        else
        {
            //there is no dilutor so we can use the analysis value that is on the product right away
            resultServingValues.ServingOnProductValue = valueOnProduct;
            resultServingValues.ServingOnProductProductValue = productDisplayValue;
        }

        resultServingValues.ServingOnProductPercentageRi =
            ri == null || ri == 0
                ? null
                : resultServingValues.ServingOnProductValue / ri * 100;

        // Concentration is turned into an amount by dividing by the serving unit factor,
        // multiplying by the total weight, and rescaling by the result unit factor over the base
        // unit factor. With all factors 1, 5 times a weight of 4 gives 20.
        resultServingValues.PerServingValue = resultServingValues.ServingOnProductValue /
                                              _servingUnit.Factor *
                                              servingUnitAndDilutorWeight *
                                              unit.Factor / nutrientSetOnUnit.Factor;

        resultServingValues.PerServingProductValue = resultServingValues.ServingOnProductProductValue /
                                                     _servingUnit.Factor *
                                                     servingUnitAndDilutorWeight *
                                                     unit.Factor / nutrientSetOnUnit.Factor;

        resultServingValues.PerServingPercentageRi =
            ri == null || ri == 0 ? null : resultServingValues.PerServingValue / ri * 100;

        // Uses the undiluted value and the formula portion weight only, leaving the dilutor out
        // entirely.
        resultServingValues.PerServingWithoutDilutorValue = valueOnProduct / _servingUnit.Factor *
                                                            servingUnitWeight *
                                                            unit.Factor / nutrientSetOnUnit.Factor;
        resultServingValues.PerServingWithoutDilutorPercentageRi =
            ri == null || ri == 0 ? null : resultServingValues.PerServingWithoutDilutorValue / ri * 100;

        // A null ServingsPerDay counts as one serving. Example: 20 per serving at 3 servings gives
        // 60 per day.
        resultServingValues.PerDayValue = resultServingValues.PerServingValue * (_serving.ServingsPerDay ?? 1);
        resultServingValues.PerDayProductValue =
            resultServingValues.PerServingProductValue * (_serving.ServingsPerDay ?? 1);
        resultServingValues.PerDayPercentageRi =
            ri == null || ri == 0 ? null : resultServingValues.PerDayValue / ri * 100;

        return resultServingValues;
    }

    /// <summary>
    /// The supply value is preferred; otherwise DisplayValueOnProduct's Value is read directly.
    /// </summary>
    private double? GetValueOnProduct(AnalysisValue analysisValue)
    {
        return analysisValue.DisplaySupplyValueOnProduct?.Value ?? analysisValue.DisplayValueOnProduct.Value;
    }

    private double? GetValueOnVolume(AnalysisValue analysisValue)
    {
        return analysisValue.DisplaySupplyValueOnVolume?.Value ?? analysisValue.DisplayValueOnVolume.Value;
    }
}
