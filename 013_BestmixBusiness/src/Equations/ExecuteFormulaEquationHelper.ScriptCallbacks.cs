/*
 * Builds the input data for three external calculations and supplies the callbacks a formula
 * script uses to read and write nutrient values. Each Get...InputData method blocks on its async
 * work through AsyncHelpers.RunSync. It fills its result from a service function call and from
 * cross-reference tables loaded through the domain-object cache by configured ids. The value
 * callbacks work on the analysis of _formula: reads prefer a stored supply value, and writes
 * derive the related value forms and store them through SetSupply. SetSupply raises _changes and
 * _changedSupplyValues. The two Build methods replace _formulaEquationHelper with a new helper on
 * each call.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Equations.DairySim;
using Bestmix.Business.Equations.UpHPrediction;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.DairySim;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.UpHPredictionData;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.CalveTix;
using Bestmix.Domain.FunctionArguments.Sustell;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.Equations
{
    public partial class ExecuteFormulaEquationHelper
    {
        /// <summary>
        /// Collects ingredient/customer and ingredient/site pairs over the whole formula tree and
        /// sends them to the GetCalveTixInputData function. It then combines the reply with three
        /// cached cross-reference tables and a unit system. The four configured id fields are read
        /// with .Value, so each must be set before the call or InvalidOperationException is thrown.
        /// </summary>
        private CalveTixInputData GetCalveTixInputData()
        {
            var result = new CalveTixInputData();

            // RunSync blocks until the async lambda completes, so result is fully filled before it
            // is returned.
            AsyncHelpers.RunSync(async () =>
            {
                List<Tuple<int, int>> getSiteOriginsArg = new List<Tuple<int, int>>();
                List<Tuple<int, int>> getCustomerOriginsArg = new List<Tuple<int, int>>();

                // Passing _formula as both the main and the current formula starts the walk at the
                // top level, and sub-formulas are then resolved from it.
                ProcessFormula(_formula, _formula, (material, parentFormula) =>
                {
                    // A CustomerId of -1 adds no customer pair, but every ingredient still gets a
                    // site pair. Example: ingredient 7 in a formula with customer 3 and site 5
                    // yields the customer pair (7,3) and the site pair (7,5).
                    if (parentFormula.CustomerId != -1)
                        getCustomerOriginsArg.Add(new Tuple<int, int>(material.Id, parentFormula.CustomerId));

                    getSiteOriginsArg.Add(new Tuple<int, int>(material.Id, parentFormula.SiteId));
                });

                var sustellInputDataArg = new GetSustellInputDataArg(getCustomerOriginsArg, getSiteOriginsArg);

                // A new empty Recipe is passed as the domain object, and the collected pairs
                // travel only in the JSON argument. The reply's JSON is deserialized into
                // GetCalveTixInputDataResult.
                var functionResult = await _businessServices.ExecuteFunction(ApiFunction.GetCalveTixInputData, new Recipe(), new FunctionArgument().WithJsonObject(sustellInputDataArg));
                var getInputDataResult = functionResult.Result.Json.FromJson<GetCalveTixInputDataResult>();

                result.CalveTixData = getInputDataResult.CalveTixData;
                // Only the current formula is sent. It has a single FormulaOrigins entry keyed by
                // its id, which holds the customer and site origins returned by the function.
                result.Formulas = new List<Formula>() { _formula };
                result.FormulaOrigins = new List<FormulaOrigins>(1)
                {
                    new FormulaOrigins(_formula.Id, getInputDataResult.CustomerOrigins, getInputDataResult.SiteOrigins)
                };
                result.AllOrigins = getInputDataResult.AllOrigins;

                result.RecipeRationParameterCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_calveTixRecipeRationParameterCrossReferenceId.Value);
                result.IngredientCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_calveTixIngredientCrossReferenceId.Value);
                result.ResultParameterCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_calveTixResultParameterCrossReferenceId.Value);
                result.UnitSystem = await _businessServices.DomainObjectCache.Cache<UnitSystem>(_calveTixUnitSystemId.Value);
            });

            return result;
        }

        /// <summary>
        /// Loads data from application settings and cross-reference tables from the cache. The
        /// customer, coefficient-set and nutrient tables are optional and stay unset when their id
        /// is null. The input-parameter and result-parameter ids are read with .Value and must have
        /// values.
        /// </summary>
        private DairySimInputData GetDairySimInputData()
        {
            var result = new DairySimInputData();

            AsyncHelpers.RunSync(async () =>
            {
                var applicationSettings = new ApplicationSettings(_businessServices.Context);
                // GetDairySimData is a synchronous call made inside the async lambda.
                result.DairySimData = GetDairySimDataHelper.GetDairySimData(applicationSettings, _businessServices);

                if (_dairySimCustomerCrossReferenceId != null)
                    result.CustomerCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_dairySimCustomerCrossReferenceId.Value);

                if (_dairySimCoefficientSetCrossReferenceId != null)
                    result.CoefficientSetCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_dairySimCoefficientSetCrossReferenceId.Value);

                if (_dairySimNutrientCrossReferenceId != null)
                    result.NutrientCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_dairySimNutrientCrossReferenceId.Value);

                result.InputParameterCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_dairySimInputParameterCrossReferenceId.Value);
                result.ResultParameterCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_dairySimResultParameterCrossReferenceId.Value);
            });

            return result;
        }

        /// <summary>
        /// Fetches prediction data through the GetUpHPredictionData function for the Recipe domain
        /// type, and fetches the nutrient cross-reference table from the cache. Both the
        /// cross-reference id and the library item id are read with .Value and must be set.
        /// </summary>
        private UpHPredictionInputData GetUpHPredictionInputData()
        {
            var result = new UpHPredictionInputData();

            AsyncHelpers.RunSync(async () =>
            {
                var applicationSettings = new ApplicationSettings(_businessServices.Context);

                result.UpHPredictionData = await _businessServices.ExecuteFunction<UpHPredictionData>(ApiFunction.GetUpHPredictionData, domainType: BestmixDomainType.Recipe);
                result.NutrientCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_upHPredictionNutrientCrossReferenceId.Value);
                result.LibraryItemId = _upHPredictionLibraryItemId.Value;
            });

            return result;
        }

        /// <summary>
        /// Walks the composition depth-first. Each ingredient is passed to callback together with
        /// the formula that directly contains it, so nested ingredients report their sub-formula as
        /// parent. Any other material is looked up as a sub-formula of mainFormula and walked in
        /// turn. Materials with no matching sub-formula are skipped.
        /// </summary>
        private static void ProcessFormula(Formula mainFormula, Formula formula, Action<CompositionValue, Formula> callback = null)
        {
            foreach (var material in formula.Composition)
            {
                if (material.IsIngredient)
                {
                    callback(material, formula);
                    continue;
                }

                var subFormula = mainFormula.GetSubFormula(material.MaterialTypedId);
                if (subFormula != null)
                    ProcessFormula(mainFormula, subFormula, callback);
            }
        }

        private void FormulaCalculateAnalysis(FormulaHelper formulaHelper, Bestmix.Business.Calculation.CompositionAnalysisCalculator compositionCalculator, Bestmix.Business.Calculation.AnalysisCalculatorData analysisCalculatorData)
        {
            // Delegates to FormulaHelper.CalculateAnalysis for _formula and _formulaCache in
            // Needed mode, with the three trailing flags fixed as true, false, false.
            formulaHelper.CalculateAnalysis(_formula, _formulaCache, compositionCalculator, analysisCalculatorData, FormulaHelper.CalculateAnalysisMode.Needed, true, false, false);
        }

        private async Task<ScriptFormulaComposition> BuildFormulaComposition(bool runFromEquation, UnitConverterNutrient unitSystemNutrientCalculator, Action changedAnalysis, int? overrideCurrencyId, int? overridePriceWeightUnitId)
        {
            // A new helper is built on each call, so nothing from an earlier build is carried over
            // through _formulaEquationHelper.
            _formulaEquationHelper = new FormulaEquationHelper(_businessServices, _formulaCache);
            // Nutrients are passed as a lambda, so the helper reads _nutrientsById at the moment
            // it calls the lambda, not when the helper is created.
            return await _formulaEquationHelper.BuildFormulaComposition(_formula, runFromEquation, unitSystemNutrientCalculator, () => _nutrientsById, changedAnalysis, overrideCurrencyId, overridePriceWeightUnitId);
        }

        private async Task<ScriptFormulaFeedingSheetComposition> BuildFormulaFeedingSheetComposition()
        {
            // Replaces _formulaEquationHelper in the same way as BuildFormulaComposition.
            _formulaEquationHelper = new FormulaEquationHelper(_businessServices, _formulaCache);
            return await _formulaEquationHelper.BuildFormulaFeedingSheetComposition(_formula);
        }

        /// <summary>
        /// A supply value set for the requested form overrides the analysed value the script reads.
        /// </summary>
        private double? ValueGetAction(int nutrientId, string propname, double? value)
        {
            // When the nutrient has no analysis value, every branch yields null and the script
            // receives the incoming value. Example: with SupplyValueOnProduct 12.5 and an incoming
            // 10, the script reads 12.5. If that supply value is null, it reads 10.
            var analysisValue = _formula.Analysis.GetByNutrientId(nutrientId);
            var supplyValue = propname switch
            {
                nameof(AnalysisValue.ValueAbsolute) => analysisValue?.SupplyValueAbsolute,
                nameof(AnalysisValue.ValueOnProduct) => analysisValue?.SupplyValueOnProduct,
                nameof(AnalysisValue.ValueOnDryMatter) => analysisValue?.SupplyValueOnDryMatter,
                nameof(AnalysisValue.ValueOnReferenceNutrient) => analysisValue?.SupplyValueOnReferenceNutrient,
                nameof(AnalysisValue.ValueInConcentrate) => analysisValue?.SupplyValueInConcentrate,
                _ => null
            };

            return supplyValue ?? value;
        }

        /// <summary>
        /// Maps the name of the written property to a constraint type. Any name not listed leaves
        /// constraintType null, which the overload treats as a no-op that returns value.
        /// </summary>
        private double? ValueChangeAction(string propname, int nutrientId, double? value)
        {
            BestmixFormulaNutrientValueType constraintType = null;

            switch (propname)
            {
                case "ValueAbsolute":
                    constraintType = BestmixFormulaNutrientValueType.Absolute;
                    break;
                case "ValueOnProduct":
                    constraintType = BestmixFormulaNutrientValueType.OnProduct;
                    break;
                case "ValueOnDryMatter":
                    constraintType = BestmixFormulaNutrientValueType.OnDM;
                    break;
                case "ValueOnReferenceNutrient":
                    constraintType = BestmixFormulaNutrientValueType.OnRef;
                    break;
                case "ValueInConcentrate":
                    constraintType = BestmixFormulaNutrientValueType.InConcentrate;
                    break;
            }

            return ValueChangeAction(constraintType, nutrientId, value);
        }

        /// <summary>
        /// Rewrites one supplied form of a nutrient's value and, unless that form is
        /// InConcentrate, derives and stores the other supplied forms from it. A null constraint
        /// type, or a nutrient with no analysis value, leaves everything untouched and returns the
        /// input value.
        /// </summary>
        private double? ValueChangeAction(BestmixFormulaNutrientValueType constraintType, int nutrientId, double? value)
        {
            if (constraintType != null)
            {
                double? valueAbsolute = null,
                    valueOnProduct = null,
                    valueOnDM = null,
                    valueOnRef = null,
                    valueOnVolume = null;

                // A nutrient missing from the analysis skips all writes, and the incoming value is
                // returned.
                var analysisValue = _formula.Analysis.GetByNutrientId(nutrientId);

                if (analysisValue != null)
                {
                    // InConcentrate skips the recalculation block, so only its own supply value
                    // is set further down and the other forms keep what they had.
                    if (constraintType != BestmixFormulaNutrientValueType.InConcentrate)
                    {
                        // A nutrient absent from _nutrientsById leaves nutrient null. The
                        // null-propagating checks below then treat it as needing dry-matter
                        // recalculation.
                        var nutrient = _nutrientsById.GetValueForKey(nutrientId);
                        if (nutrient != null)
                        {
                            // Sum and ratio nutrients are rejected before anything is written. The
                            // exception message is the token name.
                            if (nutrient.IsRatio || nutrient.IsSum)
                                throw new NotSupportedException(BestmixToken.ErrMsg_EquationOverlayNotAllowedForSumRatioNutrients.Name);
                        }

                        // A missing AnalysisBaseValue counts as 1, which makes Absolute equal to
                        // OnProduct. Example: with base 200, an OnProduct of 0.05 gives an
                        // Absolute of 10.
                        var analysisBaseValue = _formula.AnalysisBaseValue ?? 1;

                        AnalysisValue analysisValueDM = null, analysisValueRef = null;

                        // The dry-matter analysis value is fetched only when a system dry-matter
                        // nutrient is configured and the nutrient does not set
                        // RecalculateDryMatter to false. A null setting counts as true.
                        if (_systemNutrientDryMatterId != null)
                        {
                            if (nutrient?.RecalculateDryMatter != false)
                                analysisValueDM = _formula.Analysis.GetByNutrientId(_systemNutrientDryMatterId.Value);
                        }

                        // ReferenceNutrientId.Value is read only after the formula reports a valid
                        // reference nutrient.
                        if (!_formula.HasInvalidReferenceNutrient)
                            analysisValueRef = _formula.Analysis.GetByNutrientId(_formula.ReferenceNutrientId.Value);

                        // These lambdas read the analysed ValueOnProduct of the dry-matter and
                        // reference nutrients, not their supply values. The update actions below
                        // rely on them.
                        Func<double?> getDMNutrientOnProductValue = () => analysisValueDM?.ValueOnProduct;
                        Func<double?> getRefNutrientOnProductValue = () => analysisValueRef?.ValueOnProduct;

                        void SetValueOnVolume()
                        {
                            valueOnVolume = valueOnProduct * _formula.Density / _baseUnitVolume;
                        }

                        double? GetDMNutrientOnProductValue()
                        {
                            return analysisValueDM?.SupplyFromEquation == true
                                ? analysisValueDM.SupplyValueOnProduct
                                : analysisValueDM?.ValueOnProduct;
                        }

                        double? GetRefNutrientOnProductValue()
                        {
                            return analysisValueRef?.SupplyFromEquation == true
                                ? analysisValueRef.SupplyValueOnProduct
                                : analysisValueRef?.ValueOnProduct;
                        }

                        void SetValueAbsolute()
                        {
                            valueAbsolute = valueOnProduct * analysisBaseValue;
                        }

                        void SetValueOnDM()
                        {
                            valueOnDM = valueOnProduct;
                            if (nutrient?.RecalculateDryMatter ?? true)
                            {
                                valueOnDM /= GetDMNutrientOnProductValue();
                            }
                        }

                        void SetValueOnRef()
                        {
                            if (_formula.HasValidReferenceNutrientAndValue)
                            {
                                valueOnRef = valueOnProduct / GetRefNutrientOnProductValue() * _formula.ReferenceNutrientValue;
                            }
                        }

                        // Absolute is OnProduct times the base value. With a null OnProduct,
                        // Absolute becomes null.
                        Action updateAbsolute = () =>
                        {
                            valueAbsolute = valueOnProduct * analysisBaseValue;
                        };

                        // OnDM is OnProduct divided by the dry-matter nutrient's OnProduct, unless
                        // the nutrient opts out. Example: 0.02 / 0.88 ≈ 0.0227. A missing
                        // dry-matter value makes OnDM null through lifted arithmetic.
                        Action updateOnDM = () =>
                        {
                            if (valueOnProduct == null)
                                return;

                            valueOnDM = valueOnProduct;

                            if (nutrient?.RecalculateDryMatter ?? true)
                            {
                                valueOnDM = valueOnDM / getDMNutrientOnProductValue();
                            }
                        };

                        // OnRef is OnProduct times ReferenceNutrientValue divided by the reference
                        // nutrient's OnProduct. Example: 0.02 × 100 / 0.5 = 4.
                        Action updateOnRef = () =>
                        {
                            if (valueOnProduct == null)
                                return;

                            var refNutrientPrincipleEffect = _formula.ReferenceNutrientValue;
                            valueOnRef = (valueOnProduct * refNutrientPrincipleEffect) / getRefNutrientOnProductValue();
                        };

                        // Volume is OnProduct times Density divided by _baseUnitVolume, and null
                        // when Density is zero. Example: 0.02 × 800 / 1000 = 0.016.
                        Action updateOnVolume = () =>
                        {
                            valueOnVolume = (_formula.Density != 0 ? (valueOnProduct * _formula.Density) / _baseUnitVolume : null);
                        };

                        // Each branch first turns the written value into OnProduct and then
                        // derives the other forms from it. Example for Absolute: a value of 10
                        // with base 200 gives an OnProduct of 0.05.
                        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
                        {
                            valueAbsolute = value;
                            valueOnProduct = value / analysisBaseValue;

                            updateOnDM();
                            updateOnRef();
                            updateOnVolume();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
                        {
                            valueOnProduct = value;

                            updateAbsolute();
                            updateOnDM();
                            updateOnRef();
                            updateOnVolume();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnDM)
                        {
                            // This is the inverse of updateOnDM. Example: 0.0227 × 0.88 ≈ 0.02 on
                            // product. When the nutrient opts out, OnProduct equals OnDM.
                            valueOnDM = value;
                            valueOnProduct = valueOnDM;

                            if (nutrient?.RecalculateDryMatter ?? true)
                            {
                                valueOnProduct = valueOnProduct * getDMNutrientOnProductValue();
                            }

                            updateAbsolute();
                            updateOnRef();
                            updateOnVolume();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnRef)
                        {
                            valueOnRef = value;

                            // This is the inverse of updateOnRef. Example: 4 × 0.5 / 100 = 0.02 on
                            // product.
                            valueOnProduct = (valueOnRef * getRefNutrientOnProductValue()) / _formula.ReferenceNutrientValue;

                            updateAbsolute();
                            updateOnDM();
                            updateOnVolume();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
                        {
                            // With zero density both the volume and product values become null, so
                            // every form derived from them is null as well.
                            valueOnVolume = _formula.Density != 0 ? value : null;
                            valueOnProduct = (_formula.Density != 0 ? (valueOnVolume / _formula.Density) * _baseUnitVolume : null);

                            updateAbsolute();
                            updateOnDM();
                            updateOnRef();
                        }

                        // Every form except the written one is stored as a supply value. OnDM,
                        // OnRef and OnVolume are stored only when a dry-matter nutrient, a valid
                        // reference nutrient with a value, or a density exists. Otherwise their
                        // earlier supply values stay as they were.
                        if (constraintType != BestmixFormulaNutrientValueType.Absolute)
                            SetSupply(BestmixFormulaNutrientValueType.Absolute, analysisValue, valueAbsolute);

                        if (constraintType != BestmixFormulaNutrientValueType.OnProduct)
                            SetSupply(BestmixFormulaNutrientValueType.OnProduct, analysisValue, valueOnProduct);

                        if (constraintType != BestmixFormulaNutrientValueType.OnDM && _systemNutrientDryMatterId != null)
                            SetSupply(BestmixFormulaNutrientValueType.OnDM, analysisValue, valueOnDM);

                        if (constraintType != BestmixFormulaNutrientValueType.OnRef && _formula.HasValidReferenceNutrientAndValue)
                            SetSupply(BestmixFormulaNutrientValueType.OnRef, analysisValue, valueOnRef);

                        if (constraintType != BestmixFormulaNutrientValueType.OnVolume && _formula.Density != null)
                            SetSupply(BestmixFormulaNutrientValueType.OnVolume, analysisValue, valueOnVolume);
                    }

                    // The written form is stored last, on every path including InConcentrate.
                    // SetSupply returns the value as given.
                    value = SetSupply(constraintType, analysisValue, value);

                    // When the script cleared the value, the method re-fetches the analysis value
                    // and returns the analysed value of the same form instead of null. The stored
                    // supply value stays null.
                    if (value == null)
                    {
                        analysisValue = _formula.Analysis.GetByNutrientId(nutrientId);

                        if (analysisValue != null)
                        {
                            switch (constraintType.Name)
                            {
                                case nameof(BestmixFormulaNutrientValueType.Absolute):
                                    value = analysisValue.ValueAbsolute;
                                    break;
                                case nameof(BestmixFormulaNutrientValueType.OnProduct):
                                    value = analysisValue.ValueOnProduct;
                                    break;
                                case nameof(BestmixFormulaNutrientValueType.OnDM):
                                    value = analysisValue.ValueOnDryMatter;
                                    break;
                                case nameof(BestmixFormulaNutrientValueType.OnRef):
                                    value = analysisValue.ValueOnReferenceNutrient;
                                    break;
                                case nameof(BestmixFormulaNutrientValueType.OnVolume):
                                    value = analysisValue.ValueOnVolume;
                                    break;
                                case nameof(BestmixFormulaNutrientValueType.InConcentrate):
                                    value = analysisValue.ValueInConcentrate;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Writes value into the supply property that matches the constraint type and returns it
        /// unchanged. A type that matches no branch writes nothing, but still raises _changes and
        /// _changedSupplyValues. analysisValue must not be null.
        /// </summary>
        private double? SetSupply(BestmixFormulaNutrientValueType constraintType, AnalysisValue analysisValue, double? value)
        {
            if (constraintType == BestmixFormulaNutrientValueType.Absolute)
            {
                analysisValue.SupplyValueAbsolute = value;
            }
            else if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
            {
                analysisValue.SupplyValueOnProduct = value;
            }
            else if (constraintType == BestmixFormulaNutrientValueType.OnDM)
            {
                analysisValue.SupplyValueOnDryMatter = value;
            }
            else if (constraintType == BestmixFormulaNutrientValueType.OnRef)
            {
                analysisValue.SupplyValueOnReferenceNutrient = value;
            }
            else if (constraintType == BestmixFormulaNutrientValueType.OnVolume)
            {
                analysisValue.SupplyValueOnVolume = value;
            }
            else if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
            {
                analysisValue.SupplyValueInConcentrate = value;
            }

            _changes = _changedSupplyValues = true;

            return value;
        }

        private NutrientConstraint GetNutrientConstraint(int nutrientId, BestmixFormulaNutrientValueType constraintType)
        {
            // The lookup is by the constraint type's Name and the nutrient id.
            var constraint = _formula.NutrientConstraints.GetNutrientConstraint(constraintType.Name, nutrientId);
            if (constraint == null)
            {
                // When no constraint exists, a new one is created with Use set to true and added
                // to the formula's NutrientConstraints before it is returned.
                constraint = new NutrientConstraint()
                {
                    ConstraintTypeName = constraintType.Name,
                    NutrientId = nutrientId,
                    Use = true
                };

                _formula.NutrientConstraints.Add(constraint);
            }

            return constraint;
        }

        private void SetOptimizationInvalid()
        {
            // Resets OptimizationStatus to Loaded and raises _changes, but leaves
            // _changedSupplyValues untouched.
            _formula.OptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
            _changes = true;
        }
    }
}
