/*
 * Runs a formula equation script against a recipe and lets the script read and overwrite nutrient
 * analysis values through "supply" overlays that sit on top of the stored values.
 * ExecuteFormulaEquation keeps the recipe, or a clone of it when simulating, in _formula. It
 * builds a ScriptValueConverterFactory whose callbacks are ValueGetAction, ValueChangeAction and
 * SetOptimizationInvalid, hooks change notifications, runs the equation and then re-visualizes the
 * recipe. The callbacks and ParameterChanged read _formula and set _changes, so they only work
 * during a run, and the finally block clears both fields. A value the script writes for one basis
 * is converted into the other bases so the overlays stay consistent.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Scripting.RecipeEquation;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Business.Equations
{
    /// <summary>
    /// Holds per-run state in _formula and _changes, so one instance should not run two equations
    /// at the same time; the other fields are set once in the constructor and only read.
    /// </summary>
    public class FormulaAnalysisEquationScope
    {
        private readonly Equation _equation;
        private readonly FormulaAnalysisEquationSettings _settings;
        private readonly ExecuteEquationHelper _executeEquationHelper;
        private readonly Dictionary<int, INutrient> _nutrientsById;
        private readonly IBestmixSharedBusinessServices _businessServices;
        private readonly UnitConverterCoefficient _unitConverterCoefficient;
        private readonly UnitConverterWeightOrVolumeOrOther _unitConverterWeightOrVolumeOrOther;
        private readonly ParameterValueHelper _parameterValueHelper;
        private readonly FormulaHelper _formulaHelper;
        private readonly FormulaVisualizeDataHelper _visualizeDataHelper;
        private readonly BatchWeightHelper _batchWeightHelper;
        /// <summary>
        /// The recipe the running script works on, which is the clone in simulation mode; it is
        /// null outside ExecuteFormulaEquation, and every callback dereferences it.
        /// </summary>
        private RecipeBase _formula;
        /// <summary>
        /// Set by ParameterChanged, SetOptimizationInvalid and every SetSupply call, and reported
        /// in the result wrapper; analysis-value and constraint notifications only mark the recipe
        /// dirty and do not set it.
        /// </summary>
        private bool _changes;

        public FormulaAnalysisEquationScope(Equation equation,
            FormulaAnalysisEquationSettings settings,
            Dictionary<int, INutrient> nutrientsById,
            IBestmixSharedBusinessServices businessServices,
            UnitConverterCoefficient unitConverterCoefficient,
            ExecuteEquationHelper executeEquationHelper,
            ParameterValueHelper parameterValueHelper,
            FormulaHelper formulaHelper,
            FormulaVisualizeDataHelper visualizeDataHelper,
            BatchWeightHelper batchWeightHelper,
            UnitConverterWeightOrVolumeOrOther unitConverterWeightOrVolumeOrOther)
        {
            _equation = equation;
            _settings = settings;
            _executeEquationHelper = executeEquationHelper;
            _nutrientsById = nutrientsById;
            _businessServices = businessServices;
            _unitConverterCoefficient = unitConverterCoefficient;
            _parameterValueHelper = parameterValueHelper;
            _formulaHelper = formulaHelper;
            _visualizeDataHelper = visualizeDataHelper;
            _batchWeightHelper = batchWeightHelper;
            _unitConverterWeightOrVolumeOrOther = unitConverterWeightOrVolumeOrOther;
        }

        /// <summary>
        /// The order is: prepare the recipe, build and install the converter factory, attach
        /// notifications, run the script, detach notifications, fix the optimization status,
        /// restore settings, then re-visualize. Notifications are detached and settings restored on
        /// both the success and the failure path before anything else happens, and the finally
        /// block always restores the composition display override on the caller's recipe.
        /// </summary>
        public async Task<FormulaAnalysisEquationResultWrapper> ExecuteFormulaEquation(RecipeBase formula, INorrorelScriptExecutor scriptExecutor, NorrorelScriptRuntime dr, Bestmix.Domain.Scripting.RecipeEquation.Recipe recipeScriptObject)
        {
            _formula = formula;
            _changes = false;

            var onlyForDefaultCompositionDisplayType = false;
            // Saved so it can be put back on both the caller's recipe and the working recipe,
            // whatever happens during the run.
            var compositionDisplayTypeNameOverride = _formula.CompositionDisplayTypeNameOverride;

            try
            {
                // Cleared before cloning, so in simulation the clone also starts with no override
                // while the script runs.
                _formula.CompositionDisplayTypeNameOverride = null;
                if (_settings.Simulation)
                {
                    // In simulation every write from the script lands on this copy, and the
                    // caller's formula only gets its override restored in the finally block.
                    _formula = NorrorelCloner.Clone(_formula);
                }

                // Any display type other than in-percent triggers the extra visualization below,
                // before the converter factory reads the analysis.
                if (_settings.CompositionDisplayTypeNameWds != BestmixCompositionDisplayType.InPercent.Name)
                {
                    onlyForDefaultCompositionDisplayType = true;
                }

                if (onlyForDefaultCompositionDisplayType)
                {
                    // (in)activate composition panel to avoid unit conversion problems
                    await _visualizeDataHelper.VisualizeAllData(_formula, _settings.OverrideCurrencyId, _settings.OverridePriceWeightUnitId, true, _settings.RecalculateTotal, true);
                }

                // The factory receives this instance's methods as callbacks, which is how script
                // reads and writes of analysis values reach ValueGetAction and ValueChangeAction.
                var converterFactory = await CreateConverterFactory(_equation, _formula, ValueGetAction, ValueChangeAction, SetOptimizationInvalid, _parameterValueHelper, _settings.RunsInEditor);
                converterFactory.SharedBusinessServices = _businessServices;

                // Must happen before ExecuteEquation so the script's value conversions go through
                // the new factory.
                dr.SetConverterFactory(converterFactory);

                var currentParameterValues = _formula.ParameterValues;
                // These callbacks mark the matching part of the formula dirty while the script
                // changes values. They are detached again after the run, also when it fails.
                currentParameterValues.ForEach(x => x.NotifyChange = ParameterChanged);

                Action analysisValueChanged = () => { _formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.AnalysisValues); };
                var currentAnalysisValues = _formula.Analysis;
                currentAnalysisValues.ForEach(x => x.NotifyAnalysisValueChange = analysisValueChanged);

                Action nutrientConstraintChanged = () => { _formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.NutrientConstraints); };
                var currentNutrientConstraints = _formula.NutrientConstraints;
                currentNutrientConstraints.ForEach(x => x.NotifyChange = nutrientConstraintChanged);

                FormulaAnalysisEquationResultWrapper equationResultWrapper;

                try
                {
                    // Points the script's recipe object at the working recipe, which is the clone
                    // when simulating, instead of the caller's instance.
                    recipeScriptObject.ResetSourceObject(_formula);
                    var equationResult = _executeEquationHelper.ExecuteEquation(_equation, scriptExecutor, dr);
                    equationResultWrapper = new FormulaAnalysisEquationResultWrapper(_formula.Id, equationResult);
                }
                catch (Exception)
                {
                    // Same detach as after a successful run, repeated here because the rethrow
                    // skips the code below.
                    currentParameterValues.ForEach(x => x.NotifyChange = null);
                    currentAnalysisValues.ForEach(x => x.NotifyAnalysisValueChange = null);
                    currentNutrientConstraints.ForEach(x => x.NotifyChange = null);

                    RestoreOriginalSettings(compositionDisplayTypeNameOverride);

                    // Re-renders the recipe so it does not stay in its pre-run visual state after
                    // a failed run; the exception is then rethrown unchanged.
                    await _visualizeDataHelper.VisualizeAllData(_formula, null, null, true, true);

                    throw;
                }

                // Callbacks are cleared before any further processing, so later visualization
                // changes do not mark the recipe dirty or set _changes.
                currentParameterValues.ForEach(x => x.NotifyChange = null);
                currentAnalysisValues.ForEach(x => x.NotifyAnalysisValueChange = null);
                currentNutrientConstraints.ForEach(x => x.NotifyChange = null);

                // Loaded is the status that this class's SetOptimizationInvalid sets when the
                // script changes a restriction, so this also catches optimizations that the script
                // invalidated.
                if (_formula.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name || _formula.OptimizationStatusName == BestmixFormulaOptimizationStatus.Loaded.Name)
                {
                    _formulaHelper.SetOptimizationInvalid(_formula, _formula.OptimizationStatus);
                }

                // Must run before the visualization below so the data is rendered with the
                // original unit system and display type.
                RestoreOriginalSettings(compositionDisplayTypeNameOverride);

                // The editor path skips re-visualization and weight calculations; the editor
                // computes display values in CreateConverterFactory instead.
                if (!_settings.RunsInEditor)
                {
                    await _visualizeDataHelper.VisualizeAllData(_formula, null, null, true, true);
                    if (_formula is IHasNetBatchWeight hasNetBatchWeight)
                    {
                        await _batchWeightHelper.VisualizeNetBatchWeight(hasNetBatchWeight);
                    }

                    if (_formula is RecipeBase hasMaterialWeightWeight)
                    {
                        var materialWeightHelper = new MaterialWeightHelper(_businessServices);
                        await materialWeightHelper.CalculateAndVisualizeMaterialWeight(hasMaterialWeightWeight);
                    }
                }

                // Log and Changes are only filled in on success; a failed run leaves the method
                // through the rethrow.
                equationResultWrapper.Log = dr.OutputLog;
                equationResultWrapper.Changes = _changes;

                return equationResultWrapper;
            }
            finally
            {
                // Clears script-only data from the working recipe, which in simulation is the
                // clone, so it does not outlive the run.
                if (_formula != null)
                {
                    _formula.GetScriptComposition = null;

                    _formula.AnalysisConstraintsAbsolute = null;
                    _formula.AnalysisConstraintsOnProduct = null;
                    _formula.AnalysisConstraintsOnDryMatter = null;
                    _formula.AnalysisConstraintsOnRef = null;
                    _formula.AnalysisConstraintsInConcentrate = null;

                    _formula.CompositionDisplayTypeNameOverride = compositionDisplayTypeNameOverride;
                }

                // The caller's instance can differ from _formula after cloning, so its override is
                // restored separately.
                if (formula != null)
                {
                    formula.CompositionDisplayTypeNameOverride = compositionDisplayTypeNameOverride;
                }

                // Resetting both fields means any late callback after the run finds no recipe
                // instead of acting on a stale one.
                _formula = null;
                _changes = false;
            }
        }

        /// <summary>
        /// Puts back the Wds unit system and composition display type from the values saved in the
        /// settings, and re-applies the saved override; it needs _formula to be non-null.
        /// </summary>
        private void RestoreOriginalSettings(string compositionDisplayTypeNameOverride)
        {
            _settings.Wds.UnitSystemId = _settings.UnitSystemIdWds;
            _settings.Wds.CompositionDisplayTypeName = _settings.CompositionDisplayTypeNameWds;

            _formula.CompositionDisplayTypeNameOverride = compositionDisplayTypeNameOverride;
        }

        /// <summary>
        /// Attached to every parameter value during a run; unlike the analysis and constraint
        /// notifications it also reports the run as having changes.
        /// </summary>
        public void ParameterChanged()
        {
            _changes = true;
            _formula.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.ParameterValues);
        }

        /// <summary>
        /// Creates an analysis value that only has the nutrient id set and appends it to the given
        /// collection; the caller gets back the same instance, so later changes to it show up in
        /// the collection.
        /// </summary>
        public AnalysisValue AddMissingAnalysisValue(IBlobValueCollection coll, int nutrientId)
        {
            var analysisValue = new AnalysisValue
            {
                NutrientId = nutrientId
            };

            coll.Add(analysisValue);

            return analysisValue;
        }

        /// <summary>
        /// Passed to the converter factory as the restriction-changed callback; setting Loaded here
        /// leads to the status check after the run, which calls the helper's
        /// SetOptimizationInvalid.
        /// </summary>
        public void SetOptimizationInvalid()
        {
            _formula.OptimizationStatus = BestmixFormulaOptimizationStatus.Loaded;
            _changes = true;
        }

        /// <summary>
        /// Used when the script reads an analysis value: if the recipe has a supply overlay for
        /// that nutrient and basis, the overlay wins. Example: the stored ValueOnProduct is 2.0 and
        /// SupplyValueOnProduct is 3.0, so the script sees 3.0; with a null overlay it sees 2.0.
        /// </summary>
        public double? ValueGetAction(int nutrientId, string propName, double? value)
        {
            double? overlayValue = null;

            // A nutrient with no analysis value, or a property name not listed below, leaves
            // overlayValue null, so the incoming value is returned unchanged.
            var av = _formula.Analysis.GetByNutrientId(nutrientId);

            if (av != null)
            {
                switch (propName)
                {
                    case nameof(AnalysisValue.ValueAbsolute):
                        overlayValue = av.SupplyValueAbsolute;
                        break;
                    case nameof(AnalysisValue.ValueOnProduct):
                        overlayValue = av.SupplyValueOnProduct;
                        break;
                    case nameof(AnalysisValue.ValueOnDryMatter):
                        overlayValue = av.SupplyValueOnDryMatter;
                        break;
                    case nameof(AnalysisValue.ValueOnReferenceNutrient):
                        overlayValue = av.SupplyValueOnReferenceNutrient;
                        break;
                    case nameof(AnalysisValue.ValueInConcentrate):
                        overlayValue = av.SupplyValueInConcentrate;
                        break;
                }
            }

            // A null overlay means "no overlay", so a script can never read null where a stored
            // value exists.
            if (overlayValue.HasValue)
            {
                value = overlayValue;
            }

            return value;
        }

        /// <summary>
        /// Maps the written property name to a value basis; an unknown name leaves constraintType
        /// null, and the overload then returns the value without writing anything.
        /// </summary>
        public double? ValueChangeAction(string propName, int nutrientId, double? value)
        {
            BestmixFormulaNutrientValueType constraintType = null;

            switch (propName)
            {
                case nameof(AnalysisValue.ValueAbsolute):
                    constraintType = BestmixFormulaNutrientValueType.Absolute;
                    break;
                case nameof(AnalysisValue.ValueOnProduct):
                    constraintType = BestmixFormulaNutrientValueType.OnProduct;
                    break;
                case nameof(AnalysisValue.ValueOnDryMatter):
                    constraintType = BestmixFormulaNutrientValueType.OnDM;
                    break;
                case nameof(AnalysisValue.ValueOnReferenceNutrient):
                    constraintType = BestmixFormulaNutrientValueType.OnRef;
                    break;
                case nameof(AnalysisValue.ValueInConcentrate):
                    constraintType = BestmixFormulaNutrientValueType.InConcentrate;
                    break;
            }

            return ValueChangeAction(constraintType, nutrientId, value);
        }

        /// <summary>
        /// Writes the script's value as the supply for the requested basis and, except for
        /// in-concentrate, derives the supply for the other bases from it. All arithmetic is on
        /// nullable doubles, so a null input or a missing dry-matter or reference value makes the
        /// derived supplies null, which clears them.
        /// </summary>
        private double? ValueChangeAction(BestmixFormulaNutrientValueType constraintType, int nutrientId, double? value)
        {

            if (constraintType != null)
            {
                double? valueAbsolute = null;
                double? valueOnProduct = null;
                double? valueOnDM = null;
                double? valueOnRef = null;

                // Without an analysis value for the nutrient nothing is written and the value goes
                // back to the script unchanged.
                var analysisValue = _formula.Analysis.GetByNutrientId(nutrientId);

                if (analysisValue != null)
                {
                    // For in-concentrate values no other basis is derived; only the requested
                    // supply value is written below.
                    if (constraintType != BestmixFormulaNutrientValueType.InConcentrate) // use value as-is if supply value is in consentrate
                    {

                        var nutrient = _nutrientsById.GetValueForKey(nutrientId);
                        if (nutrient != null)
                        {
                            // Sum and ratio nutrients are rejected before anything is written, so
                            // a failed overlay leaves no partial supplies.
                            if (nutrient.IsRatio || nutrient.IsSum)
                            {
                                throw new NotSupportedException(BestmixToken.ErrMsg_EquationOverlayNotAllowedForSumRatioNutrients.Name);
                            }
                        }

                        // Scale between on-product and absolute values; a missing base value
                        // counts as 1, which makes absolute and on-product equal.
                        var analysisBaseValue = _formula.AnalysisBaseValue ?? 1;

                        // Get the DM Value from Formula
                        var analysisValueDM = _settings.SystemNutrientDryMatterId == null || nutrient?.RecalculateDryMatter == false
                            ? null
                            : _formula.Analysis.GetByNutrientId((int) _settings.SystemNutrientDryMatterId);

                        // A recipe with an invalid reference nutrient gets no reference analysis
                        // value, so reference-based conversions produce null.
                        var analysisValueRef = _formula.HasInvalidReferenceNutrient
                            ? null
                            : _formula.Analysis.GetByNutrientId((int) _formula.ReferenceNutrientId);

                        // Values that are not changed in conversions are by convention based on the FormulaValueView.Analysis value 
                        Func<double?> getDMNutrientOnProductValue = () => analysisValueDM?.SupplyFromEquation.GetValueOrDefault() == true ? analysisValueDM?.SupplyValueOnProduct : analysisValueDM?.ValueOnProduct;
                        // Like the dry-matter getter, this uses the reference nutrient's own
                        // supply overlay only when that nutrient was supplied by the equation;
                        // otherwise it uses its stored on-product value.
                        Func<double?> getRefNutrientOnProductValue = () => analysisValueRef?.SupplyFromEquation.GetValueOrDefault() == true ? analysisValueRef?.SupplyValueOnProduct : analysisValueRef?.ValueOnProduct;
                        // Example: an on-product value of 4 with a base value of 1000 gives an
                        // absolute value of 4000.
                        Action calcAbs = () => { valueAbsolute = valueOnProduct * analysisBaseValue; };
                        // Example: an on-product value of 4 with a dry-matter on-product value of
                        // 0.8 gives 5 on dry matter. A nutrient with RecalculateDryMatter off
                        // keeps 4.
                        Action calcDM = () =>
                        {
                            valueOnDM = valueOnProduct;

                            if (nutrient == null || nutrient.RecalculateDryMatter)
                            {
                                // Update the DM Value of the Formula
                                valueOnDM /= getDMNutrientOnProductValue();
                            }
                        };
                        // Example: an on-product value of 4, a reference on-product value of 2 and
                        // a ReferenceNutrientValue of 10 give 4 / 2 * 10 = 20; without a valid
                        // reference, valueOnRef stays null.
                        Action calcRef = () =>
                        {
                            if (_formula.HasValidReferenceNutrientAndValue)
                            {
                                var valueOnProductDividedByOnRef = valueOnProduct / getRefNutrientOnProductValue();
                                valueOnRef = valueOnProductDividedByOnRef * _formula.ReferenceNutrientValue;
                            }
                        };

                        // Each branch first derives the on-product value from the input and then
                        // computes the others from it. Example: an absolute value of 500 with a
                        // base value of 100 gives 5 on product.
                        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
                        {
                            valueAbsolute = value;
                            valueOnProduct = value / analysisBaseValue;
                            calcDM();
                            calcRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
                        {
                            valueOnProduct = value;
                            calcAbs();
                            calcDM();
                            calcRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnDM)
                        {
                            // This is the reverse of calcDM: 5 on dry matter with a dry-matter
                            // on-product value of 0.8 gives 4 on product.
                            valueOnDM = value;
                            valueOnProduct = valueOnDM;
                            if (nutrient == null || nutrient.RecalculateDryMatter)
                            {
                                valueOnProduct *= getDMNutrientOnProductValue();
                            }

                            calcAbs();
                            calcRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnRef)
                        {
                            // This is the reverse of calcRef: 20 * 2 / 10 gives 4 on product. It
                            // does not check HasValidReferenceNutrientAndValue, so an invalid
                            // reference leads to null results through the null getter.
                            valueOnRef = value;
                            var valueOnProductDividedByOnRef = valueOnRef * getRefNutrientOnProductValue();
                            valueOnProduct = valueOnProductDividedByOnRef / _formula.ReferenceNutrientValue;
                            calcAbs();
                            calcDM();
                        }

                        // The requested basis is skipped here because it gets the script's
                        // original value further down, not a recomputed one.
                        if (constraintType != BestmixFormulaNutrientValueType.Absolute)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.Absolute, analysisValue, valueAbsolute);
                        }

                        if (constraintType != BestmixFormulaNutrientValueType.OnProduct)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.OnProduct, analysisValue, valueOnProduct);
                        }

                        // Dry-matter and reference supplies are only written when the system has a
                        // dry-matter nutrient or the recipe has a valid reference nutrient and
                        // value; otherwise the existing supplies on those bases are left as they
                        // are.
                        if (constraintType != BestmixFormulaNutrientValueType.OnDM && _settings.SystemNutrientDryMatterId != null)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.OnDM, analysisValue, valueOnDM);
                        }

                        if (constraintType != BestmixFormulaNutrientValueType.OnRef && _formula.HasValidReferenceNutrientAndValue)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.OnRef, analysisValue, valueOnRef);
                        }
                    }

                    // Written last, so the requested basis always keeps exactly the value the
                    // script set, including for in-concentrate.
                    value = SetSupply(constraintType, analysisValue, value);

                    // Writing null removes the overlay, so the script gets back the stored value
                    // for that basis instead of null.
                    if (!value.HasValue)
                    {
                        // Looks the analysis value up again and returns the stored, non-supply
                        // value that matches the requested basis.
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
                                case nameof(BestmixFormulaNutrientValueType.InConcentrate):
                                    value = analysisValue.ValueInConcentrate;
                                    break;
                            }
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Routes the value to the supply property that matches the basis; the returned value is
        /// the input unchanged.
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

            // Set even when no branch matched, so any call counts as a change for the result
            // wrapper.
            _changes = true;

            return value;
        }

        /// <summary>
        /// Builds the analysis and parameter calculators the script converters use; the analysis
        /// calculator uses the equation's unit system, not the settings' unit system.
        /// </summary>
        public async Task<ScriptValueConverterFactory> CreateConverterFactory(Equation equation, Formula formula, Func<int, string, double?, double?> valueGetAction, Func<string, int, double?, double?> valueChangeAction, Action changedRestriction, ParameterValueHelper parameterValueHelper, bool runsInEditor)
        {
            var analysisCalculatorEquation = await AnalysisCalculatorFactory.BuildAnalysisCalculator(formula, _businessServices, equation.UnitSystemId);
            var parameterCalculator = await ParameterCalculatorFactory.BuildParameterCalculator(formula.ParameterValues, _businessServices, parameterValueHelper);

            if (runsInEditor) // calculate based on formula view "analysis.xxx" syntax (used for analysis constraints overwritten by formula equations)
            {
                // Only in the editor are fixed nutrient expressions calculated here, so the script
                // can read analysis values that match what the formula view shows.
                var nutrientExpressionsCalculator = new NutrientExpressionsCalculator(analysisCalculatorEquation.NutrientsById);
                nutrientExpressionsCalculator.CalculateFixedExpressions(analysisCalculatorEquation);
                analysisCalculatorEquation.CalculateAnalysisDisplayValues(); // always necessary, also if expressions are not calculated (constraints overlay are only visible for variable nutrients)
            }

            // The callbacks given here are the only link between script value access and this
            // instance's overlay logic.
            return new ScriptValueConverterFactory(analysisCalculatorEquation, false, valueGetAction, valueChangeAction, changedRestriction, parameterCalculator, _unitConverterCoefficient,null, _unitConverterWeightOrVolumeOrOther);
        }
    }
}
