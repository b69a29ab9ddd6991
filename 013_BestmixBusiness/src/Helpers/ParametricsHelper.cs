/*
 * Converts the range values of a parametric study between stored base units and the units the user
 * sees, keeps each axis's settings consistent when its kind changes, and drives a nested sweep
 * over the Z, Y and X axes. Values the user types are turned into stored values by
 * ConvertToPersistedValue, and stored values are turned back into display values by
 * ConvertToVisualValue, once per field in VisualizeFromTillStepValues. CalculateSteps expands each
 * axis's display from, till and step values into a list. CreateParametricsEquationEnumerator walks
 * those lists and pushes each value into formulas, analyses or parameters through callbacks the
 * caller supplies. It yields the same equation for each combination and records the result
 * parameter after each one. The four converters are built on first use and then reused by later
 * calls on the same instance.
 */
using Norrorel.Framework.Backend;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Reporting;
using Microsoft.Extensions.Logging;
using CalveTix.ApiClient;
using System.Data;
using Norrorel.Framework.Core;

namespace Bestmix.Business.Helpers;

/// <summary>
/// Each instance owns its own WorkingDataSet and converter cache, so a converter built here is
/// reused only by calls on that same instance.
/// </summary>
public class ParametricsHelper
{
    private readonly IBestmixSharedBusinessServices _services;
    /// <summary>
    /// Supplies CurrencyId and PriceWeightUnitId, which the ingredient-price branches of both
    /// conversion methods read.
    /// </summary>
    private readonly WorkingDataSet _wds;

    /// <summary>
    /// These four fields stay null until the matching getter below first runs; after that the
    /// getter stores the built converter and never clears it.
    /// </summary>
    private UnitConverterWeightOrVolumeOrOther? _weightOrVolumeOrOtherConverter;
    private UnitConverterPrice? _priceConverter;
    private UnitConverterNutrient? _unitNutrientConverter;
    private Bestmix.Business.Helpers.UnitConverter.UnitConverter? _unitConverter;

    public ParametricsHelper(IBestmixSharedBusinessServices services)
    {
        _services = services;
        _wds = new WorkingDataSet(services.Context);
    }

    /// <summary>
    /// Returns the cached converter, or awaits the factory and stores the result in the field
    /// before returning it, so the factory runs at most once per instance in sequential use.
    /// </summary>
    private async Task<UnitConverterWeightOrVolumeOrOther> GetWeightOrVolumeOrOtherConverter()
        => _weightOrVolumeOrOtherConverter ?? (_weightOrVolumeOrOtherConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(_services));

    private async Task<UnitConverterPrice> GetPriceConverter()
        => _priceConverter ?? (_priceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_services));

    private async Task<Bestmix.Business.Helpers.UnitConverter.UnitConverter> GetUnitConverter()
        => _unitConverter ?? (_unitConverter = await UnitConverterFactory.BuildUnitConverter(_services));

    private async Task<UnitConverterNutrient> GetUnitNutrientConverter()
        => _unitNutrientConverter ?? (_unitNutrientConverter = await UnitConverterFactory.BuildUnitNutrientConverter(_services));

    /// <summary>
    /// The method picks a conversion from the axis kind and the ingredient-by mode. It returns null
    /// when no branch matches: the kind is unknown, the needed parameterId or nutrientId is
    /// missing, or a parameter's unit type is neither weight, volume, other nor currency. A null
    /// visualValue is passed on to the converters; in the price branch it simply stays null through
    /// the multiplications.
    /// </summary>
    public async Task<double?> ConvertToPersistedValue(double? visualValue, string parametricsByName, string parametricsIngredientBy, int? parameterId = null, int? nutrientId = null)
    {
        double? persistedValue = null;
        if (parametricsByName == BestmixDomainType.Parameter.Name && parameterId.HasValue)
        {
            var parameter = _services.ListObjectCache.Get<ListParameter>(parameterId.Value);
            (await ParameterUnitHelperFactory.Create(_services)).FillParameterUnitId(parameter, true);
            if (parameter.UnitTypeName == BestmixUnitType.WeightUnit.Name
                || parameter.UnitTypeName == BestmixUnitType.VolumeUnit.Name
                || parameter.UnitTypeName == BestmixUnitType.OtherUnit.Name)
            {
                var converter = await GetWeightOrVolumeOrOtherConverter();
                persistedValue = converter.ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(visualValue, parameter);
            }
            else if (parameter.UnitTypeName == BestmixUnitType.CurrencyUnit.Name)
            {
                var converter = await GetPriceConverter();
                persistedValue = converter.ConvertValueFromUnitSystemToBase(visualValue, parameter, null, true);
            }
        }
        else if (parametricsByName == BestmixDomainType.Ingredient.Name && parametricsIngredientBy == BestmixParametricsIngredientBy.Price.Name)
        {
            var converter = await GetUnitConverter();
            // The price is first scaled by the base value of one currency unit and then divided by
            // the base value of one price-weight unit. For example, if one currency unit is 2 in
            // base and one weight unit is 1000 in base, a visual 5 becomes 5 × 2 / 1000 = 0.01.
            var curInOrg = converter.ConvertValueFromUnitToBase(1, _wds.CurrencyId);
            persistedValue = visualValue * curInOrg;
            var weightInOrg = 1 / converter.ConvertValueFromUnitToBase(1, _wds.PriceWeightUnitId);
            persistedValue *= weightInOrg;
        }
        else if (parametricsByName == BestmixDomainType.Ingredient.Name && parametricsIngredientBy == BestmixParametricsIngredientBy.Nutrient.Name && nutrientId.HasValue)
        {
            // A nutrient value is converted using the nutrient's own unit, looked up from
            // nutrientId, rather than a parameter.
            var converter = await GetUnitNutrientConverter();
            persistedValue = converter.ConvertValueFromUnitSystemWeightBaseToBase(visualValue, nutrientId.Value);
        }
        return persistedValue;
    }

    /// <summary>
    /// This method mirrors ConvertToPersistedValue with the inverse converter calls. It has the
    /// same branch order and returns null in the same unmatched cases, so a value that goes to
    /// storage and back through both methods uses matching conversions.
    /// </summary>
    public async Task<double?> ConvertToVisualValue(double? persistedValue, string parametricsByName, string parametricsIngredientBy, int? parameterId = null, int? nutrientId = null)
    {
        double? visualValue = null;
        if (parametricsByName == BestmixDomainType.Parameter.Name && parameterId.HasValue)
        {
            var parameter = _services.ListObjectCache.Get<ListParameter>(parameterId.Value);
            (await ParameterUnitHelperFactory.Create(_services)).FillParameterUnitId(parameter, true);
            if (parameter.UnitTypeName == BestmixUnitType.WeightUnit.Name
                || parameter.UnitTypeName == BestmixUnitType.VolumeUnit.Name
                || parameter.UnitTypeName == BestmixUnitType.OtherUnit.Name)
            {
                var converter = await GetWeightOrVolumeOrOtherConverter();
                visualValue = converter.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(persistedValue, parameter);
            }
            else if (parameter.UnitTypeName == BestmixUnitType.CurrencyUnit.Name)
            {
                var converter = await GetPriceConverter();
                visualValue = converter.ConvertValueFromBaseToUnitSystem(persistedValue, parameter, null, true);
            }
        }
        else if (parametricsByName == BestmixDomainType.Ingredient.Name && parametricsIngredientBy == BestmixParametricsIngredientBy.Price.Name)
        {
            var converter = await GetUnitConverter();
            // Here both factors come from base-to-unit calls, which reverses the price scaling.
            // With the factors from the persisted example, a stored 0.01 comes back as about 5.
            var curInOrg = converter.ConvertValueFromBaseToUnit(1, _wds.CurrencyId);
            visualValue = persistedValue * curInOrg;
            var weightInOrg = 1 / converter.ConvertValueFromBaseToUnit(1, _wds.PriceWeightUnitId);
            visualValue *= weightInOrg;
        }
        else if (parametricsByName == BestmixDomainType.Ingredient.Name && parametricsIngredientBy == BestmixParametricsIngredientBy.Nutrient.Name && nutrientId.HasValue)
        {
            var converter = await GetUnitNutrientConverter();
            visualValue = converter.ConvertValueFromBaseToUnitSystemWeightBase(persistedValue, nutrientId.Value);
        }
        return visualValue;
    }

    /// <summary>
    /// Fills all nine display fields from their stored counterparts. Each axis converts with its
    /// own kind, ingredient-by mode, parameter and nutrient, so axes with different units stay
    /// independent. The calls are awaited one after another and share the converters built on first
    /// use.
    /// </summary>
    public async Task VisualizeFromTillStepValues(Parametrics entity)
    {
        entity.VisualFromYaxis = await ConvertToVisualValue(entity.FromYaxis, entity.ParametricsByDomainTypeNameYaxis, entity.ParametricsIngredientByNameYaxis, entity.ParameterIdYaxis, entity.NutrientIdYaxis);
        entity.VisualTillYaxis = await ConvertToVisualValue(entity.TillYaxis, entity.ParametricsByDomainTypeNameYaxis, entity.ParametricsIngredientByNameYaxis, entity.ParameterIdYaxis, entity.NutrientIdYaxis);
        entity.VisualStepYaxis = await ConvertToVisualValue(entity.StepYaxis, entity.ParametricsByDomainTypeNameYaxis, entity.ParametricsIngredientByNameYaxis, entity.ParameterIdYaxis, entity.NutrientIdYaxis);
        entity.VisualFromXaxis = await ConvertToVisualValue(entity.FromXaxis, entity.ParametricsByDomainTypeNameXaxis, entity.ParametricsIngredientByNameXaxis, entity.ParameterIdXaxis, entity.NutrientIdXaxis);
        entity.VisualTillXaxis = await ConvertToVisualValue(entity.TillXaxis, entity.ParametricsByDomainTypeNameXaxis, entity.ParametricsIngredientByNameXaxis, entity.ParameterIdXaxis, entity.NutrientIdXaxis);
        entity.VisualStepXaxis = await ConvertToVisualValue(entity.StepXaxis, entity.ParametricsByDomainTypeNameXaxis, entity.ParametricsIngredientByNameXaxis, entity.ParameterIdXaxis, entity.NutrientIdXaxis);
        entity.VisualFromZaxis = await ConvertToVisualValue(entity.FromZaxis, entity.ParametricsByDomainTypeNameZaxis, entity.ParametricsIngredientByNameZaxis, entity.ParameterIdZaxis, entity.NutrientIdZaxis);
        entity.VisualTillZaxis = await ConvertToVisualValue(entity.TillZaxis, entity.ParametricsByDomainTypeNameZaxis, entity.ParametricsIngredientByNameZaxis, entity.ParameterIdZaxis, entity.NutrientIdZaxis);
        entity.VisualStepZaxis = await ConvertToVisualValue(entity.StepZaxis, entity.ParametricsByDomainTypeNameZaxis, entity.ParametricsIngredientByNameZaxis, entity.ParameterIdZaxis, entity.NutrientIdZaxis);
    }

    /// <summary>
    /// Changing an axis's kind makes its earlier ingredient, nutrient and parameter choices
    /// meaningless, so all three are cleared. When the new kind is Parameter, the ingredient-by
    /// mode is set to Price. If the axis matches none of the three, nothing is cleared, and
    /// ResetFromTillStepValues also does nothing for it.
    /// </summary>
    public void SetDefaultsAfterParametricsByDomainTypeChanged(Parametrics entity, BestmixParametricsAxis axis)
    {
        if (axis.Name == BestmixParametricsAxis.Yaxis.Name)
        {
            entity.IngredientIdYaxis = null;
            entity.NutrientIdYaxis = null;
            entity.ParameterIdYaxis = null;
            // This test reads the kind that is already set on the entity, so the caller must
            // assign the new kind before calling this method.
            if (entity.ParametricsByDomainTypeNameYaxis == BestmixDomainType.Parameter.Name)
            {
                entity.ParametricsIngredientByNameYaxis = BestmixParametricsIngredientBy.Price.Name;
            }
        }
        else if (axis.Name == BestmixParametricsAxis.Xaxis.Name)
        {
            entity.IngredientIdXaxis = null;
            entity.NutrientIdXaxis = null;
            entity.ParameterIdXaxis = null;
            if (entity.ParametricsByDomainTypeNameXaxis == BestmixDomainType.Parameter.Name)
            {
                entity.ParametricsIngredientByNameXaxis = BestmixParametricsIngredientBy.Price.Name;
            }
        }
        else if (axis.Name == BestmixParametricsAxis.Zaxis.Name)
        {
            entity.IngredientIdZaxis = null;
            entity.NutrientIdZaxis = null;
            entity.ParameterIdZaxis = null;
            if (entity.ParametricsByDomainTypeNameZaxis == BestmixDomainType.Parameter.Name)
            {
                entity.ParametricsIngredientByNameZaxis = BestmixParametricsIngredientBy.Price.Name;
            }
        }

        // Old ranges were entered in the previous kind's units, so they are dropped for every
        // matched axis.
        ResetFromTillStepValues(entity, axis);
    }

    /// <summary>
    /// Only a switch to Price clears the nutrient. A switch to Nutrient keeps the chosen
    /// ingredient, because both modes refer to an ingredient. The range is reset in either case.
    /// </summary>
    public void SetDefaultsAfterParametricsIngredientByChanged(Parametrics entity, BestmixParametricsAxis axis)
    {
        if (axis.Name == BestmixParametricsAxis.Yaxis.Name && entity.ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Price.Name)
        {
            entity.NutrientIdYaxis = null;
        }
        else if (axis.Name == BestmixParametricsAxis.Xaxis.Name && entity.ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Price.Name)
        {
            entity.NutrientIdXaxis = null;
        }
        else if (axis.Name == BestmixParametricsAxis.Zaxis.Name && entity.ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Price.Name)
        {
            entity.NutrientIdZaxis = null;
        }

        ResetFromTillStepValues(entity, axis);
    }

    /// <summary>
    /// Clears the stored and the display values together, so that neither set is left holding
    /// numbers for the other's old meaning.
    /// </summary>
    public void ResetFromTillStepValues(Parametrics entity, BestmixParametricsAxis axis)
    {
        if (axis.Name == BestmixParametricsAxis.Yaxis.Name)
        {
            entity.FromYaxis = null;
            entity.TillYaxis = null;
            entity.StepYaxis = null;
            entity.VisualFromYaxis = null;
            entity.VisualTillYaxis = null;
            entity.VisualStepYaxis = null;
        }
        else if (axis.Name == BestmixParametricsAxis.Xaxis.Name)
        {
            entity.FromXaxis = null;
            entity.TillXaxis = null;
            entity.StepXaxis = null;
            entity.VisualFromXaxis = null;
            entity.VisualTillXaxis = null;
            entity.VisualStepXaxis = null;
        }
        else if (axis.Name == BestmixParametricsAxis.Zaxis.Name)
        {
            entity.FromZaxis = null;
            entity.TillZaxis = null;
            entity.StepZaxis = null;
            entity.VisualFromZaxis = null;
            entity.VisualTillZaxis = null;
            entity.VisualStepZaxis = null;
        }
    }

    /// <summary>
    /// The steps are built from the display values, so the list is in the user's units. The start
    /// value is always added, even when it is null. Examples: from 1, step 0.5, till 2 gives [1,
    /// 1.5, 2]; from 10, step −5, till 0 gives [10, 5, 0]. With a null or zero step, or a first
    /// step already past till, only [start] is returned. An unknown axis name gives [null].
    /// </summary>
    public List<double?> CalculateSteps(Parametrics parametrics, string axisName)
    {
        var list = new List<double?>();
        double? start = null;
        double? step = null;
        double? to = null;
        if (axisName == BestmixParametricsAxis.Yaxis.Name)
        {
            start = parametrics.VisualFromYaxis;
            step = parametrics.VisualStepYaxis;
            to = parametrics.VisualTillYaxis;
        }
        else if (axisName == BestmixParametricsAxis.Xaxis.Name)
        {
            start = parametrics.VisualFromXaxis;
            step = parametrics.VisualStepXaxis;
            to = parametrics.VisualTillXaxis;
        }
        else if (axisName == BestmixParametricsAxis.Zaxis.Name)
        {
            start = parametrics.VisualFromZaxis;
            step = parametrics.VisualStepZaxis;
            to = parametrics.VisualTillZaxis;
        }
        list.Add(start);
        // The start is advanced once before the direction checks, so the loops below only add
        // values after the first one.
        start = AddStep(start, step);
        // Lifted comparisons with a null operand are false, so a null step, start or till skips
        // both loops.
        if (step > 0 && start <= to)
        {
            // The step is added in decimal arithmetic, so fractional steps such as 0.1 reach the
            // till value exactly instead of overshooting it.
            while (start <= to)
            {
                list.Add(start);
                start = AddStep(start, step);
            }
        }
        else if (step < 0 && start >= to)
        {
            while (start >= to)
            {
                list.Add(start);
                start = AddStep(start, step);
            }
        }
        return list;
    }

    /// <summary>
    /// The value is null when either input is null. Converting a double to decimal throws
    /// OverflowException for NaN, infinity, or magnitudes outside decimal's range.
    /// </summary>
    private static double? AddStep(double? value, double? step)
        => value.HasValue && step.HasValue ? (double)((decimal)value.Value + (decimal)step.Value) : null;

    /// <summary>
    /// This is a lazy iterator, so nothing runs until the result is enumerated. It yields the same
    /// equation object |Z| × |Y| × |X| times, and at least once, because every step list has at
    /// least one entry. Before each yield, the current X value is applied, along with the Y and Z
    /// values set by the outer loops. After the consumer resumes, the result is captured. A
    /// ParametricsEquationResult is added to parametricsResults only after all of its Y rows are
    /// done, so stopping enumeration early leaves the current Z result out.
    /// </summary>
    public IEnumerable<Equation> CreateParametricsEquationEnumerator(Equation equation, IHasParameterValues entity, Parametrics parametrics, Dictionary<int, EquationsFormulaData> formulaDatas, Action<ListIngredient, int, BestmixAnalysisBase, double?> setAnalysisValue, Action<Formula, Formula, int, double?> setIngredientPrice, Action<int, double?> setParameterValue, List<ParametricsEquationResult> parametricsResults)
    {
        var mainFormulas = formulaDatas.Select(x => x.Value.Formula).ToList();
        // CalculateSteps reads only its parametrics argument, so this separate instance produces
        // the same lists this one would.
        var helper = new ParametricsHelper(_services);
        var zValuesList = helper.CalculateSteps(parametrics, BestmixParametricsAxis.Zaxis.Name);
        var yValuesList = helper.CalculateSteps(parametrics, BestmixParametricsAxis.Yaxis.Name);
        var xValuesList = helper.CalculateSteps(parametrics, BestmixParametricsAxis.Xaxis.Name);
        ParameterValue? resultParameterValue = null;
        // The formula maps are built once, outside the loops, and reused for every step value.
        var mainFormulasAndSubFormulasForIngredientZaxis = GetFormulasForIngredientId(mainFormulas, parametrics.IngredientIdZaxis);
        var mainFormulasAndSubFormulasForIngredientYaxis = GetFormulasForIngredientId(mainFormulas, parametrics.IngredientIdYaxis);
        var mainFormulasAndSubFormulasForIngredientXaxis = GetFormulasForIngredientId(mainFormulas, parametrics.IngredientIdXaxis);
        foreach (var zValue in zValuesList)
        {
            var parametricsResult = new ParametricsEquationResult(zValue);
            // A null axis value, as produced for an unset axis, applies nothing, but the inner
            // loops still run once for it.
            if (zValue.HasValue)
            {
                // The branch order gives an ingredient price priority over a nutrient, and a
                // nutrient priority over a parameter, when several IDs are set on the axis.
                if (parametrics.IngredientIdZaxis.HasValue && parametrics.ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Price.Name)
                {
                    foreach (var mainFormulaAndSubFormulas in mainFormulasAndSubFormulasForIngredientZaxis)
                    {
                        foreach (var formula in mainFormulaAndSubFormulas.Value)
                        {
                            // Each formula receives the axis value minus its own VisualAddedCost.
                            // For example, an axis value of 300 and an added cost of 20 set a
                            // price of 280, and a formula without added cost gets 300.
                            var price = zValue;
                            if (formula.VisualAddedCost.HasValue)
                            {
                                price = zValue - formula.VisualAddedCost;
                            }
                            setIngredientPrice(mainFormulaAndSubFormulas.Key, formula, parametrics.IngredientIdZaxis!.Value, price);
                        }
                        // The script composition of each main formula gets the full axis value,
                        // without the added cost subtracted. This runs even when that main
                        // formula's list of priced formulas is empty.
                        var scriptFormulaData = formulaDatas[mainFormulaAndSubFormulas.Key.Id];
                        scriptFormulaData.ScriptComposition.ForEach(x => { if (x.Ingredient.Id == parametrics.IngredientIdZaxis!.Value) x.Price = zValue; });
                    }
                }
                else if (parametrics.NutrientIdZaxis.HasValue && parametrics.ParametricsIngredientByNameZaxis == BestmixParametricsIngredientBy.Nutrient.Name)
                {
                    setAnalysisValue(parametrics.IngredientZaxis!, parametrics.NutrientIdZaxis.Value, parametrics.AnalysisBaseZaxis, zValue);
                }
                else if (parametrics.ParameterIdZaxis.HasValue)
                {
                    setParameterValue(parametrics.ParameterIdZaxis.Value, zValue);
                }
            }
            foreach (var yValue in yValuesList)
            {
                // One row is made for each Y value, and it collects one cell for each X value.
                var parametricsResultRow = new ParametricsEquationResultRow(yValue);
                if (yValue.HasValue)
                {
                    if (parametrics.IngredientIdYaxis.HasValue && parametrics.ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Price.Name)
                    {
                        foreach (var mainFormulaAndSubFormulas in mainFormulasAndSubFormulasForIngredientYaxis)
                        {
                            foreach (var formula in mainFormulaAndSubFormulas.Value)
                            {
                                var price = yValue;
                                if (formula.VisualAddedCost.HasValue)
                                {
                                    price = yValue - formula.VisualAddedCost;
                                }
                                setIngredientPrice(mainFormulaAndSubFormulas.Key, formula, parametrics.IngredientIdYaxis!.Value, price);
                            }
                            formulaDatas[mainFormulaAndSubFormulas.Key.Id].ScriptComposition.ForEach(x => { if (x.Ingredient.Id == parametrics.IngredientIdYaxis!.Value) x.Price = yValue; });
                        }
                    }
                    else if (parametrics.NutrientIdYaxis.HasValue && parametrics.ParametricsIngredientByNameYaxis == BestmixParametricsIngredientBy.Nutrient.Name)
                    {
                        setAnalysisValue(parametrics.IngredientYaxis!, parametrics.NutrientIdYaxis.Value, parametrics.AnalysisBaseYaxis, yValue);
                    }
                    else if (parametrics.ParameterIdYaxis.HasValue)
                    {
                        setParameterValue(parametrics.ParameterIdYaxis.Value, yValue);
                    }
                }
                foreach (var xValue in xValuesList)
                {
                    if (xValue.HasValue)
                    {
                        if (parametrics.IngredientIdXaxis.HasValue && parametrics.ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Price.Name)
                        {
                            foreach (var mainFormulaAndSubFormulas in mainFormulasAndSubFormulasForIngredientXaxis)
                            {
                                foreach (var formula in mainFormulaAndSubFormulas.Value)
                                {
                                    var price = xValue;
                                    if (formula.VisualAddedCost.HasValue)
                                    {
                                        price = xValue - formula.VisualAddedCost;
                                    }
                                    setIngredientPrice(mainFormulaAndSubFormulas.Key, formula, parametrics.IngredientIdXaxis!.Value, price);
                                }
                                formulaDatas[mainFormulaAndSubFormulas.Key.Id].ScriptComposition.ForEach(x => { if (x.Ingredient.Id == parametrics.IngredientIdXaxis!.Value) x.Price = xValue; });
                            }
                        }
                        else if (parametrics.NutrientIdXaxis.HasValue && parametrics.ParametricsIngredientByNameXaxis == BestmixParametricsIngredientBy.Nutrient.Name)
                        {
                            setAnalysisValue(parametrics.IngredientXaxis!, parametrics.NutrientIdXaxis.Value, parametrics.AnalysisBaseXaxis, xValue);
                        }
                        else if (parametrics.ParameterIdXaxis.HasValue)
                        {
                            setParameterValue(parametrics.ParameterIdXaxis.Value, xValue);
                        }
                    }
                    // The equation is handed out before the result is read, so any change the
                    // consumer makes to entity's parameter values before resuming is what gets
                    // recorded.
                    yield return equation;
                    if (resultParameterValue == null)
                    {
                        // The result parameter value is looked up only once, after the first
                        // yield, and then reused. SingleOrDefault throws if more than one value
                        // has that ParameterId.
                        resultParameterValue = entity.ParameterValues.SingleOrDefault(x => x.ParameterId == parametrics.ResultParameterId);
                    }
                    // A clone is stored in each cell, so later passes, which change the same
                    // ParameterValue object, do not alter cells already recorded.
                    parametricsResultRow.CellValues.Add(new ParametricsEquationResultCell(resultParameterValue.Clone(), xValue));
                }
                // The row is added only after its X loop finishes, so it holds one cell for each X
                // value.
                parametricsResult.ParametricsEquationResultRowCollection.Add(parametricsResultRow);
            }
            parametricsResults.Add(parametricsResult);
        }
    }

    /// <summary>
    /// For each main formula, returns the main formula and its included sub-formulas that contain
    /// the ingredient in their composition and have an ingredient price list. Every main formula
    /// gets an entry, even if its list is empty. Dictionary.Add throws if the same Formula object
    /// appears twice in mainFormulas.
    /// </summary>
    private Dictionary<Formula, List<Formula>> GetFormulasForIngredientId(List<Formula> mainFormulas, int? ingredientId)
    {
        if (!ingredientId.HasValue)
        {
            // With no ingredient chosen, the empty map means the price loops in the enumerator do
            // nothing for this axis.
            return [];
        }
        var dict = new Dictionary<Formula, List<Formula>>();
        foreach (var mainFormula in mainFormulas)
        {
            var subFormulas = new List<Formula>();
            // The typed ID is compared with each composition line's MaterialTypedId, so only lines
            // of the Ingredient domain type with this ID match.
            if (mainFormula.Composition.Any(x => x.MaterialTypedId == NorrorelTypedId.Create(BestmixDomainType.Ingredient, ingredientId)))
            {
                if (mainFormula.IngredientPricelistId.HasValue)
                {
                    subFormulas.Add(mainFormula);
                }
            }
            // Sub-formulas are checked even when the main formula itself does not qualify, so a
            // main formula can map to a list of only its sub-formulas.
            foreach (Formula subFormula in mainFormula.IncludedSubFormulas)
            {
                if (subFormula.Composition.Any(x => x.MaterialTypedId == NorrorelTypedId.Create(BestmixDomainType.Ingredient, ingredientId)))
                {
                    if (subFormula.IngredientPricelistId.HasValue)
                    {
                        subFormulas.Add(subFormula);
                    }
                }
            }
            dict.Add(mainFormula, subFormulas);
        }
        return dict;
    }
}
