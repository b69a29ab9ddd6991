/*
 * Runs one equation script against a formula and records the nutrient values the script overrides
 * as supply values in the formula's analysis. ExecuteFormulaDataEquation keeps the formula in a
 * field and builds a converter factory from CreateConverterFactory, handing it this object's
 * ValueGetAction and ValueChangeAction as callbacks. It then runs the script and returns the
 * result with flags that say whether any supply value was written. While the script runs, reads go
 * through ValueGetAction, which prefers a stored supply value. Writes go through
 * ValueChangeAction, which derives the absolute, per product, per dry matter and per reference
 * views from each other and stores them through SetSupply. The formula and the flags are per call
 * state held in fields, so calls on one instance must not overlap.
 */
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Scripting.RecipeInMultiblend;
using Bestmix.Domain.Trackers.Formula;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Equations;

namespace Bestmix.Business.Equations
{

    public sealed class FormulaDataAnalysisEquationScope
    {
        private readonly Equation _equation;
        private readonly FormulaDataEquationSettings _settings;
        private readonly FormulaChangesTracker _recipeChanges;
        /// <summary>
        /// Nutrient metadata by id, read only for the ratio or sum check and the
        /// RecalculateDryMatter flag. A nutrient missing from it passes the check and is treated as
        /// needing dry matter recalculation.
        /// </summary>
        private readonly Dictionary<int, INutrient> _nutrientsById;
        private readonly ExecuteEquationHelper _executeEquationHelper;
        private readonly IBestmixSharedBusinessServices _businessServices;
        private readonly UnitConverterCoefficient _unitConverterCoefficient;
        private readonly ParameterValueHelper _parameterValueHelper;

        /// <summary>
        /// Set at the start of ExecuteFormulaDataEquation and cleared in its finally block. The
        /// callbacks dereference it with !, so they work only while that call is running.
        /// </summary>
        private FormulaData? _formula;
        /// <summary>
        /// Raised by SetSupply during the script run and copied into the result wrapper afterwards.
        /// </summary>
        private bool _changes;
        private bool _changedSupplyValues;


        public FormulaDataAnalysisEquationScope(Equation equation,
            FormulaDataEquationSettings settings,
            FormulaChangesTracker recipeChanges,
            Dictionary<int, INutrient> nutrientsById,
            IBestmixSharedBusinessServices businessServices,
            UnitConverterCoefficient unitConverterCoefficient,
            ExecuteEquationHelper executeEquationHelper,
            ParameterValueHelper parameterValueHelper)
        {
            _equation = equation;
            _settings = settings;
            _recipeChanges = recipeChanges;
            _nutrientsById = nutrientsById;
            _executeEquationHelper = executeEquationHelper;
            _businessServices = businessServices;
            _unitConverterCoefficient = unitConverterCoefficient;
            _parameterValueHelper = parameterValueHelper;
        }

        /// <summary>
        /// Runs the equation script on the given formula and returns its result together with the
        /// formula's typed id and the change flags. The runtime gets a new converter factory on
        /// every call, so script value access is routed to this formula and this scope's callbacks.
        /// </summary>
        public async Task<FormulaDataEquationResultWrapper> ExecuteFormulaDataEquation(FormulaData formula, 
            INorrorelScriptExecutor scriptExecutor, NorrorelScriptRuntime dr, Recipe formulaScriptObject)
        {

            _formula = formula;
            _changes = false;
            _changedSupplyValues = false;

            try
            {

                // The three callbacks are bound to this instance, so script reads and writes of
                // nutrient values land in _formula's analysis.
                var converterFactory = await CreateConverterFactory(_equation, _formula,
                ValueGetAction, ValueChangeAction, SetOptimizationInvalid, _parameterValueHelper, _settings.RunsInEditor);
                converterFactory.SharedBusinessServices = _businessServices;
                dr.SetConverterFactory(converterFactory);

                // Points the script's recipe object at the formula being run, so script members
                // read from this formula rather than a previous one.
                formulaScriptObject.ResetSourceObject(_formula);


                // ExecuteEquation is evaluated as a constructor argument before the initializer
                // reads _changes and _changedSupplyValues, so the flags include every write the
                // script made during this run.
                var wrapper = new FormulaDataEquationResultWrapper(
                    _executeEquationHelper.ExecuteEquation(_equation,
                    scriptExecutor, dr),
                    formula.GetTypedId())
                    {
                        Changes = _changes,
                        ChangedSupplyValues = _changedSupplyValues
                    };
                return wrapper;

            }
            finally
            {
                // Cleared even when the script throws, so no formula or flag from this run carries
                // into the next one.
                _formula = null;
                _changes = false;
                _changedSupplyValues = false;
            }

        }

        [DoesNotReturn]
        public void ParameterChanged()
        {
            throw new NotImplementedException(nameof(ParameterChanged));
        }

        /// <summary>
        /// Creates an analysis value for the nutrient with no other values set, adds it to the
        /// given collection and returns it for the caller to fill. It does not check whether the
        /// collection already holds that nutrient.
        /// </summary>
        public AnalysisValue AddMissingAnalysisValue(IBlobValueCollection coll, int nutrientId)
        {
            var av = new AnalysisValue
            {
                NutrientId = nutrientId
            };
            coll.Add(av);
            return av;
        }
        [DoesNotReturn]
        public void SetOptimizationInvalid()
        {
            throw new NotImplementedException(nameof(SetOptimizationInvalid));
        }

        /// <summary>
        /// Script read hook. It returns the formula's stored supply value for the requested view
        /// when one is set, and otherwise the value passed in. For example, a script reading
        /// ValueOnProduct 2.5 for a nutrient whose SupplyValueOnProduct is 3.0 gets 3.0. A nutrient
        /// missing from the analysis or an unknown property name returns the input unchanged.
        /// </summary>
        public double? ValueGetAction(int nutrientId, string propName, double? value)
        {
            double? currentValue = null;
            var analysisValue = _formula!.Analysis.GetByNutrientId(nutrientId);
            if (analysisValue != null)
            {
                currentValue = propName switch
                {
                    "ValueAbsolute" => analysisValue.SupplyValueAbsolute,
                    "ValueOnProduct" => analysisValue.SupplyValueOnProduct,
                    "ValueOnDryMatter" => analysisValue.SupplyValueOnDryMatter,
                    "ValueOnReferenceNutrient" => analysisValue.SupplyValueOnReferenceNutrient,
                    "ValueInConcentrate" => analysisValue.SupplyValueInConcentrate,
                    _ => null,
                };
                if (currentValue is not null)
                {
                    value = currentValue;
                }
            }
            return value;
        }
        /// <summary>
        /// Script write hook. It maps the script property name to a value type and passes the work
        /// to the private overload.
        /// </summary>
        public double? ValueChangeAction(string propName, int nutrientId, double? value)
        {
            BestmixFormulaNutrientValueType? constraintType = null;
            switch (propName)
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
            // Any other property name leaves constraintType null, and the overload then returns
            // the value without storing anything.
            return ValueChangeAction(constraintType, nutrientId, value);
        }

        /// <summary>
        /// Stores an override as a supply value. For absolute, per product, per dry matter and per
        /// reference nutrient it also derives and stores the other views, with the amount per
        /// product as the pivot. In concentrate sets only its own supply value.
        /// </summary>
        private double? ValueChangeAction(BestmixFormulaNutrientValueType? constraintType, int nutrientId, double? value)
        {
            if (constraintType != null)
            {
                double? valueAbsolute = null;
                double? valueOnProduct = null;
                double? valueOnDM = null;
                double? valueOnRef = null;

                var analysisValue = _formula!.Analysis.GetByNutrientId(nutrientId);
                // A nutrient with no analysis value stores nothing, and the input value is
                // returned.
                if (analysisValue != null)
                {
                    // InConcentrate skips all derivation and stores only its own supply value
                    // below.
                    if (constraintType != BestmixFormulaNutrientValueType.InConcentrate)
                    {
                        var nutrient = _nutrientsById.GetValueForKey(nutrientId);

                        if (nutrient != null)
                        {
                            // Ratio and sum nutrients cannot be overridden in any derived view.
                            // The exception message is a translation token name.
                            if (nutrient.IsRatio || nutrient.IsSum)
                            {
                                throw new NotSupportedException(BestmixToken.ErrMsg_EquationOverlayNotAllowedForSumRatioNutrients.Name);
                            }
                        }

                        // A missing base value counts as 1, so absolute and per product values
                        // then come out equal.
                        var analysisBaseValue = _formula!.AnalysisBaseValue ?? 1;
                        // The dry matter analysis value is looked up only when a system dry matter
                        // nutrient is configured and the nutrient's RecalculateDryMatter is not
                        // false. A missing nutrient or a null flag counts as true.
                        AnalysisValue? analysisValueDM = (_settings.SystemNutrientDryMatterId is { } &&
                            nutrient?.RecalculateDryMatter != false)
                            ? _formula!.Analysis.GetByNutrientId(_settings.SystemNutrientDryMatterId!.Value)
                            : null;
                        var analysisValueRef = _formula!.ReferenceNutrientId != null
                            ? _formula.Analysis.GetByNutrientId(_formula.ReferenceNutrientId!.Value)
                            : null;

                        // These lambdas capture the locals by reference, so each branch must set
                        // valueOnProduct before calling them. Any null operand makes the result
                        // null through nullable arithmetic.
                        Action calcValueAbsolute = () =>
                                valueAbsolute = valueOnProduct * analysisBaseValue;
                        Action calcValueOnDM = () =>
                                {
                                    valueOnDM = valueOnProduct;
                                    if (nutrient?.RecalculateDryMatter ?? true)
                                    {
                                        // For example, 0.05 per product with a dry matter value on
                                        // product of 0.88 gives about 0.0568 on dry matter. When
                                        // no dry matter value was found, the result is null.
                                        valueOnDM /= analysisValueDM?.ValueOnProduct;
                                    }
                                };
                        Action calcValueOnRef = () =>
                                {
                                    // Without a valid reference nutrient and value, valueOnRef
                                    // stays null and is not stored below.
                                    if (_formula!.HasValidReferenceNutrientAndValue)
                                    {
                                        valueOnRef = valueOnProduct / analysisValueRef?.ValueOnProduct * _formula.ReferenceNutrientValue;
                                    }
                                };

                        // For example, an absolute value of 50 with a base value of 1000 gives
                        // 0.05 per product, and the dry matter and reference views are derived
                        // from that.
                        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
                        {
                            valueAbsolute = value;
                            valueOnProduct = value / analysisBaseValue;
                            calcValueOnDM();
                            calcValueOnRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
                        {
                            valueOnProduct = value;
                            calcValueAbsolute();
                            calcValueOnDM();
                            calcValueOnRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnDM)
                        {
                            // The dry matter value is the inverse of calcValueOnDM. For example,
                            // 0.0568 on dry matter times 0.88 gives about 0.05 per product.
                            valueOnDM = value;
                            valueOnProduct = valueOnDM;
                            if (nutrient?.RecalculateDryMatter ?? true)
                            {
                                valueOnProduct *= analysisValueDM?.ValueOnProduct;
                            }
                            calcValueAbsolute();
                            calcValueOnRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnRef)
                        {
                            valueOnRef = value;
                            // The reference value is the inverse of calcValueOnRef. For example,
                            // 0.25 on reference times a reference on product of 0.2, divided by a
                            // reference nutrient value of 1, gives 0.05 per product.
                            valueOnProduct = valueOnRef * analysisValueRef?.ValueOnProduct / _formula!.ReferenceNutrientValue;
                            calcValueAbsolute();
                            calcValueOnDM();
                        }

                        // The derived views are stored first, and every view except the requested
                        // one is written. A null override makes every derived value null too,
                        // which clears their supply values.
                        if (constraintType != BestmixFormulaNutrientValueType.Absolute)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.Absolute, analysisValue, valueAbsolute);
                        }
                        if (constraintType != BestmixFormulaNutrientValueType.OnProduct)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.OnProduct, analysisValue, valueOnProduct);
                        }
                        // The dry matter and reference views are stored only under the same
                        // conditions that let them be calculated, so they are never written when
                        // no dry matter nutrient or valid reference exists.
                        if (constraintType != BestmixFormulaNutrientValueType.OnDM && _settings.SystemNutrientDryMatterId != null)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.OnDM, analysisValue, valueOnDM);
                        }
                        if (constraintType != BestmixFormulaNutrientValueType.OnRef && _formula!.HasValidReferenceNutrientAndValue)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.OnRef, analysisValue, valueOnRef);
                        }
                    }

                    // The requested view is stored last for every type, InConcentrate included.
                    // SetSupply returns the value it stored.
                    value = SetSupply(constraintType, analysisValue, value);
                    // Storing null clears the override, so the script gets back the calculated
                    // value of that view instead of null.
                    if (value == null)
                    {
                        analysisValue = _formula!.Analysis.GetByNutrientId(nutrientId);
                        if (analysisValue != null)
                        {
                            // The value type is matched on its Name string, so these labels must
                            // match the type's names exactly. Any other name returns null.
                            value = constraintType.Name switch
                            {
                                "Absolute" => analysisValue.ValueAbsolute,
                                "OnProduct" => analysisValue.ValueOnProduct,
                                "OnDM" => analysisValue.ValueOnDryMatter,
                                "OnRef" => analysisValue.ValueOnReferenceNutrient,
                                "InConcentrate" => analysisValue.ValueInConcentrate,
                                _ => null,
                            };
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Writes the value into the supply property matching the type, where null clears it, and
        /// returns the value unchanged.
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
            else if (constraintType == BestmixFormulaNutrientValueType.InConcentrate)
            {
                analysisValue.SupplyValueInConcentrate = value;
            }


            // Both flags are raised on every call, even when the stored value is the same as
            // before.
            _changes = _changedSupplyValues = true;
            return value;
        }

        /// <summary>
        /// Builds the script value converter factory for one formula. It wires an analysis
        /// calculator and a parameter calculator to the read, write and restriction callbacks. Both
        /// calculators are awaited before the factory is built.
        /// </summary>
        public async Task<ScriptValueConverterFactory> CreateConverterFactory(Equation equation, FormulaData formula, 
            Func<int /*nutrientId*/, string /*propName*/, double? /*value*/, double?>? valueGetAction,
            Func<string /*propName*/, int /*nutrientId*/, double? /*value*/, double?>? valueChangeAction, 
            Action? changedRestriction, ParameterValueHelper parameterValueHelper,
            bool runsInEditor)
        {
            // The formula is cast to IHasAnalysis, and its analysis is calculated in the
            // equation's unit system.
            var analysisCalculatorEquation = await AnalysisCalculatorFactory.BuildAnalysisCalculator((IHasAnalysis)formula, _businessServices, equation.UnitSystemId);
            // Parameter values come from the formula's model, resolved through the given parameter
            // value helper.
            var parameterCalculator = await ParameterCalculatorFactory.BuildParameterCalculator(formula.Model.ParameterValues, _businessServices, parameterValueHelper);

            // Recalculate expressions when running in the editor
            if (runsInEditor)
            {
                var nutrientExpressionsCalculator = new NutrientExpressionsCalculator(analysisCalculatorEquation.NutrientsById);
                nutrientExpressionsCalculator.CalculateFixedExpressions(analysisCalculatorEquation);
                analysisCalculatorEquation.CalculateAnalysisDisplayValues();
            }

            // The callbacks are passed through as given, so a null callback reaches the factory as
            // null.
            var converterFactory = new ScriptValueConverterFactory(
                analysisCalculatorEquation,
                false,
                valueGetAction, valueChangeAction, changedRestriction,
                parameterCalculator, _unitConverterCoefficient,
                null, null);

            return converterFactory;
        }
    }
}
