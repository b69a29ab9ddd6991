/*
 * Runs one equation script against a production order and gives the script read and write hooks
 * into the order's nutrient analysis, parameters and nutrient constraints.
 * ExecuteProductionOrderEquation holds the order in fields for the length of one run. It builds a
 * converter factory whose callbacks are this instance's ValueGetAction, ValueChangeAction and
 * SetOptimizationInvalid, and subscribes to parameter and constraint changes. It scans the script
 * and every equation it links to for the LotComposition keyword, and installs a lazily built lot
 * composition only when that keyword is found. After the script runs, the change flag, the
 * constraint dirtiness and the per-lot changed nutrients are packed into the result, and the
 * per-run fields are cleared in a finally block.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Enums;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.BatchProcessing.LotAnalysis;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Procision;
using Jaldatia.EquationKeywordParser.Helpers;
using Jaldatia.EquationKeywordParser.Interfaces;
using Jaldatia.EquationKeywordParser.KeywordParser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Equations
{
    /// <summary>
    /// Holds per-run state between the start of ExecuteProductionOrderEquation and its finally
    /// block. Every callback reads _mainProductionOrder, so the callbacks only work while an
    /// execution is in progress.
    /// </summary>
    public sealed class ProductionOrderEquationScope
    {
        private readonly Equation _equation;
        private readonly ProductionOrderEquationSettings _settings;
        /// <summary>
        /// Used to look up each nutrient's sum, ratio and dry-matter flags in ValueChangeAction,
        /// and handed to the lot composition builder.
        /// </summary>
        private readonly Dictionary<int, Nutrient> _nutrientsById;

        private readonly ExecuteEquationHelper _executeEquationHelper;
        private readonly IBestmixSharedBusinessServices _businessServices;

        private readonly UnitConverterCoefficient _unitConverterCoefficient;
        private readonly ParameterValueHelper _parameterValueHelper;

        /// <summary>
        /// Set only while ExecuteProductionOrderEquation runs and set to null in its finally block.
        /// </summary>
        private ProductionOrder _mainProductionOrder;
        /// <summary>
        /// Raised by ValueChanged and by every SetSupply call, then copied into the result's
        /// Changes.
        /// </summary>
        private bool _changes;
        /// <summary>
        /// Replaced on each run so constraint dirtiness never carries over from one execution to
        /// the next.
        /// </summary>
        private ProductionOrderChangeManagement _changeManagement;

        /// <summary>
        /// Only stores shared dependencies; no order or run state is set here.
        /// </summary>
        public ProductionOrderEquationScope(Equation equation, ProductionOrderEquationSettings settings, Dictionary<int, Nutrient> nutrientsById, IBestmixSharedBusinessServices businessServices, UnitConverterCoefficient unitConverterCoefficient, ExecuteEquationHelper executeEquationHelper, ParameterValueHelper parameterValueHelper)
        {
            _equation = equation;
            _settings = settings;
            _nutrientsById = nutrientsById;


            _executeEquationHelper = executeEquationHelper;
            _businessServices = businessServices;
            _unitConverterCoefficient = unitConverterCoefficient;
            _parameterValueHelper = parameterValueHelper;
        }

        public async Task<ProductionOrderEquationResultWrapper> ExecuteProductionOrderEquation(ProductionOrder mainProductionOrder, List<ProductionOrder> includes, Dictionary<int, Lot> lotsById, INorrorelScriptExecutor scriptExecutor, NorrorelScriptRuntime dr, Bestmix.Domain.Scripting.ProductionOrderEquation.ProductionOrder productionOrderScriptObject)
        {
            // Per-run state must be in place before the converter factory is built, because the
            // editor path of CreateConverterFactory writes VisualQuantity on _mainProductionOrder.
            _mainProductionOrder = mainProductionOrder;
            _changes = false;
            _changeManagement = new ProductionOrderChangeManagement();

            try
            {
                // The method groups bind to this instance, so converter reads and writes during
                // the script go through this run's order and flags.
                ScriptValueConverterFactory converterFactory = await CreateConverterFactory(_equation, _mainProductionOrder, ValueGetAction, ValueChangeAction, SetOptimizationInvalid, _parameterValueHelper, _settings.RunsInEditor);
                converterFactory.SharedBusinessServices = _businessServices;

                dr.SetConverterFactory(converterFactory);

                ParameterValueCollection currentParameterValues = _mainProductionOrder.ParameterValues;
                // Any parameter edit the script makes now raises _changes through ValueChanged.
                currentParameterValues.ForEach(x => x.NotifyChange = ValueChanged);

                NutrientConstraintCollection currentNutrientConstraints = _mainProductionOrder.ProductionOrderNutrientConstraints;
                // Constraint edits do not touch _changes; they mark the
                // ProductionOrderNutrientConstraints part dirty in _changeManagement instead.
                currentNutrientConstraints.ForEach(x => x.NotifyChange = NutrientConstraintChanged);

                // Exposes the OnProduct constraints to the script for this run only; the finally
                // block sets the property back to null.
                _mainProductionOrder.AnalysisConstraintsOnProduct = _mainProductionOrder.ProductionOrderNutrientConstraints.GetAllConstraintsForType(BestmixFormulaNutrientValueType.OnProduct);

                KeywordParser parser = new(_equation.ForDomainType.Name);

                string equationScriptText = _equation.EquationScript.EquationScriptText;

                // LotComposition on the ProductionOrder domain type is the only property keyword
                // searched for.
                List<EquationKeyword> scriptPropertiesKeywords = [new("LotComposition", BestmixDomainType.ProductionOrder.Name)];

                Dictionary<string, List<EquationKeywordOccurrence>> usedProprtiesOccurrences = [];

                // Fills usedProprtiesOccurrences from this script and, recursively, from every
                // equation it references.
                await GetPropertyUsedInEquation(parser, equationScriptText, scriptPropertiesKeywords, usedProprtiesOccurrences);

                Dictionary<int, HashSet<int>> changedNutrientIdsByLotId = [];

                // When the keyword is absent no lot analysis is loaded and
                // changedNutrientIdsByLotId stays empty in the result.
                if (usedProprtiesOccurrences.Keys.Any(x => x == "LotComposition"))
                {
                    await CreateScriptLotComposition(includes, lotsById, changedNutrientIdsByLotId);
                }

                // Points the reused script object at the current order before execution so the
                // script sees this run's data.
                productionOrderScriptObject.ResetSourceObject(_mainProductionOrder);

                // The equation runs synchronously inside this constructor call.
                // changedNutrientIdsByLotId is the same dictionary captured by the lot composition
                // builder, so any entries it adds during the run appear in the result.
                ProductionOrderEquationResultWrapper returnValue = new ProductionOrderEquationResultWrapper(_executeEquationHelper.ExecuteEquation(_equation, scriptExecutor, dr), _mainProductionOrder.Id, changedNutrientIdsByLotId, _changeManagement)
                {
                    Log = dr.OutputLog,
                    Changes = _changes
                };

                // Detaches the change callbacks on a normal return so later edits to these
                // collections do not reach this instance.
                currentParameterValues.ForEach(x => x.NotifyChange = null);
                currentNutrientConstraints.ForEach(x => x.NotifyChange = null);

                return returnValue;
            }
            finally
            {
                // Runs on both success and failure. Resetting _changes here does not affect the
                // result, because Changes was already copied into it.
                if (_mainProductionOrder != null)
                {
                    _mainProductionOrder.AnalysisConstraintsOnProduct = null;
                }
                _mainProductionOrder = null;
                _changes = false;
            }
        }

        /// <summary>
        /// Loads lot analyses and the parameter values of linked materials, then installs on the
        /// order a getter that builds the script lot composition on first use.
        /// </summary>
        private async Task CreateScriptLotComposition(List<ProductionOrder> includes, Dictionary<int, Lot> lotsById, Dictionary<int, HashSet<int>> changedNutrientIdsByLotId)
        {
            Dictionary<NorrorelTypedId, ParameterValueCollection> parametersByMaterialTypedId = [];

            LotAnalysisCalculator lotAnalysisCalculator = new(_businessServices);

            // Lots that already carry overlay analysis values are left out of initialisation.
            await lotAnalysisCalculator.InitializeLotsAnalysis(lotsById.Values.Where(x => !x.OverlayAnalysisValues.Any()).ToList());

            // Lots linked to ingredients supply the ingredient ids whose parameter values are
            // fetched through the domain object cache.
            IEnumerable<int> ingredientIds = lotsById.Values.Where(x => x.LinkedMaterialTypeName == BestmixDomainType.Ingredient.Name).Select(x => x.LinkedMaterialId);
            List<Ingredient> mappedIngredients = await _businessServices.DomainObjectCache.Cache<Ingredient>(ingredientIds);
            parametersByMaterialTypedId.AddRange(mappedIngredients.ToDictionary(x => x.GetTypedId(), x => x.ParameterValues));

            // Product parameter values are added only when the order does not allow multilevel
            // production.
            if (!_mainProductionOrder.AllowMultilevel)
            {
                IEnumerable<int> productIds = lotsById.Values.Where(x => x.LinkedMaterialTypeName == BestmixDomainType.Product.Name).Select(x => x.LinkedMaterialId);
                List<Product> mappedProduct = await _businessServices.DomainObjectCache.Cache<Product>(productIds);
                parametersByMaterialTypedId.AddRange(mappedProduct.ToDictionary(x => x.GetTypedId(), x => x.ParameterValues));
            }

            // Captured by the getter below so the composition is built once and reused on later
            // calls.
            ScriptProductionOrderLotComposition? scriptLotComposition = null;

            _mainProductionOrder.GetScriptLotComposition = () =>
            {
                // ValueChanged is passed so that edits made through the lot composition also raise
                // _changes.
                scriptLotComposition ??= new ProductionOrderEquationHelper(_businessServices, _mainProductionOrder, includes, _nutrientsById, lotsById, lotAnalysisCalculator, parametersByMaterialTypedId).BuildScriptLotComposition(changedNutrientIdsByLotId, ValueChanged);
                return scriptLotComposition;
            };
        }

        /// <summary>
        /// Only sets the flag; which value changed is not recorded.
        /// </summary>
        public void ValueChanged()
        {
            _changes = true;
        }

        public void NutrientConstraintChanged()
        {
            // Marks only the nutrient-constraints part of the order as changed.
            _changeManagement.Changes.MakeDirty(ProductionOrderChanges.ProductionOrderNutrientConstraints);
        }

        /// <summary>
        /// Creates an analysis value holding only the nutrient id and appends it. The collection
        /// must implement IList, or the cast throws.
        /// </summary>
        public AnalysisValue AddMissingAnalysisValue(IBlobValueCollection coll, int nutrientId)
        {
            AnalysisValue newValue = new()
            {
                NutrientId = nutrientId
            };
            ((IList)coll).Add(newValue);
            return newValue;
        }

        /// <summary>
        /// The collection must be a NutrientConstraintForSameTypeCollection, because its
        /// ConstraintType picks which order constraint is fetched or created. The new wrapper is
        /// appended, and the underlying constraint is hooked so later edits mark constraints dirty.
        /// Adding it does not mark them dirty on its own.
        /// </summary>
        public NutrientConstraintForSameType AddMissingNutrientConstraintValue(IBlobValueCollection coll, int nutrientId)
        {
            BestmixFormulaNutrientValueType constraintType = ((NutrientConstraintForSameTypeCollection)coll).ConstraintType;

            NutrientConstraint nutrientConstraint = GetNutrientConstraint(nutrientId, constraintType);

            NutrientConstraintForSameType newValue = new(nutrientConstraint);

            ((IList)coll).Add(newValue);

            nutrientConstraint.NotifyChange = NutrientConstraintChanged;

            return newValue;
        }

        /// <summary>
        /// Looks the constraint up by type name and nutrient id. If none exists, a new constraint
        /// with Use set to true is added to the order's collection, so the order gains a constraint
        /// even if no value is ever written to it.
        /// </summary>
        private NutrientConstraint GetNutrientConstraint(int nutrientId, BestmixFormulaNutrientValueType constraintType)
        {
            NutrientConstraint? nutrientConstraimt = _mainProductionOrder.ProductionOrderNutrientConstraints.GetNutrientConstraint(constraintType.Name, nutrientId);

            if (nutrientConstraimt == null)
            {
                nutrientConstraimt = new NutrientConstraint()
                {
                    ConstraintTypeName = constraintType.Name,
                    NutrientId = nutrientId,
                    Use = true
                };

                _mainProductionOrder.ProductionOrderNutrientConstraints.Add(nutrientConstraimt);
            }

            return nutrientConstraimt;
        }

        /// <summary>
        /// Passed to the converter factory as changedRestriction. It resets the order's
        /// optimization status to Loaded.
        /// </summary>
        public void SetOptimizationInvalid()
        {
            _mainProductionOrder.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
        }

        /// <summary>
        /// Returns the supply override for the requested basis when one is set; otherwise the
        /// incoming value passes through. For example, a SupplyValueOnProduct of 2.5 makes a
        /// ValueOnProduct read return 2.5 whatever value was passed in. An unknown property name or
        /// a nutrient with no analysis value also returns the incoming value.
        /// </summary>
        public double? ValueGetAction(int nutrientId, string propName, double? value)
        {
            double? absolute = null;

            AnalysisValue? analysisValue = _mainProductionOrder.Analysis.GetByNutrientId(nutrientId);

            if (analysisValue != null)
            {
                switch (propName)
                {
                    case "ValueAbsolute":
                        absolute = analysisValue.SupplyValueAbsolute;
                        break;
                    case "ValueOnProduct":
                        absolute = analysisValue.SupplyValueOnProduct;
                        break;
                    case "ValueOnDryMatter":
                        absolute = analysisValue.SupplyValueOnDryMatter;
                        break;
                    case "ValueOnReferenceNutrient":
                        absolute = analysisValue.SupplyValueOnReferenceNutrient;
                        break;
                    case "ValueInConcentrate":
                        absolute = analysisValue.SupplyValueInConcentrate;
                        break;
                }
            }

            if (absolute != null)
            {
                value = absolute;
            }

            return value;
        }

        /// <summary>
        /// Maps the script property name to a nutrient value basis. An unknown name leaves the
        /// basis null, and the overload below then returns value without writing anything.
        /// </summary>
        public double? ValueChangeAction(string propname, int nutrientId, double? value)
        {
            BestmixFormulaNutrientValueType? constraintType = null;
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
        /// Stores a script-assigned value as the supply override for its basis and derives supplies
        /// for the other bases. It returns the value stored or, when that value is null, the
        /// analysis's own value for that basis.
        /// </summary>
        private double? ValueChangeAction(BestmixFormulaNutrientValueType? constraintType, int nutrientId, double? value)
        {
            if (constraintType is not null)
            {
                double? valueAbsolute = null;
                double? valueOnProduct = null;
                double? valueOnDM = null;
                double? valueOnRef = null;

                // A nutrient without an analysis value on the order gets no writes, and value is
                // returned unchanged.
                AnalysisValue? analysisValue = _mainProductionOrder.Analysis.GetByNutrientId(nutrientId);
                if (analysisValue != null)
                {
                    // InConcentrate skips the cross-basis conversion and only has its own supply
                    // set below.
                    if (constraintType != BestmixFormulaNutrientValueType.InConcentrate)
                    {
                        Nutrient? nutrient = _nutrientsById.GetValueForKey(nutrientId);
                        

                        if (nutrient != null && (nutrient.IsRatio || nutrient.IsSum))
                        {
                            // Sum and ratio nutrients reject overrides on the absolute,
                            // on-product, dry-matter and reference bases by throwing.
                            throw new NotSupportedException(BestmixToken.ErrMsg_EquationOverlayNotAllowedForSumRatioNutrients.Name);
                        }
                        
                        // With no analysis base value the divisor is 1.0, so the absolute value
                        // and the on-product value become equal.
                        double analysisBaseValue = _mainProductionOrder.AnalysisBaseValue ?? 1.0;

                        // The dry-matter analysis is fetched only when a system dry-matter
                        // nutrient is configured and the nutrient does not opt out of dry-matter
                        // recalculation. An unknown nutrient counts as opting in.
                        AnalysisValue? analysisValueDM = _settings.SystemNutrientDryMatterId.HasValue && nutrient?.RecalculateDryMatter != false ? _mainProductionOrder.Analysis.GetByNutrientId(_settings.SystemNutrientDryMatterId.Value) : null;
                        AnalysisValue? analysisValueRef = _mainProductionOrder.ReferenceNutrientId.HasValue ? _mainProductionOrder.Analysis.GetByNutrientId(_mainProductionOrder.ReferenceNutrientId.Value) : null;

                        // These helpers read captured locals, so each branch below sets
                        // valueOnProduct before it calls them.
                        Action calculateValueAbsolute = () =>
                        {
                            valueAbsolute = valueOnProduct * analysisBaseValue;
                        };

                        // On-product divided by the dry-matter on-product value. For example, 20
                        // divided by 0.88 gives about 22.73. If no dry-matter analysis was fetched
                        // while recalculation applies, the lifted division yields null.
                        Action calculateValueOnDM = () =>
                        {
                            valueOnDM = valueOnProduct;
                            if (nutrient?.RecalculateDryMatter ?? true)
                            {
                                valueOnDM /= analysisValueDM?.ValueOnProduct;
                            }
                        };

                        // Scales on-product by the reference ratio. For example, on-product 5,
                        // reference on-product 10 and ReferenceNutrientValue 100 give 5 / 10 * 100
                        // = 50.
                        Action calculateValueOnRef = () =>
                        {
                            if (_mainProductionOrder.HasValidReferenceNutrientAndValue)
                            {
                                var actual = valueOnProduct / analysisValueRef?.ValueOnProduct;
                                valueOnRef = actual * _mainProductionOrder.ReferenceNutrientValue;
                            }
                        };


                        // For example, an absolute value of 500 with a base value of 1000 gives an
                        // on-product value of 0.5.
                        if (constraintType == BestmixFormulaNutrientValueType.Absolute)
                        {
                            valueAbsolute = value;
                            valueOnProduct = value / analysisBaseValue;
                            calculateValueOnDM();
                            calculateValueOnRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnProduct)
                        {
                            valueOnProduct = value;
                            calculateValueAbsolute();
                            calculateValueOnDM();
                            calculateValueOnRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnDM)
                        {
                            // Reverses the dry-matter division. For example, 22.73 on dry matter
                            // times 0.88 gives about 20 on product.
                            valueOnDM = value;
                            valueOnProduct = valueOnDM;
                            if (nutrient?.RecalculateDryMatter ?? true)
                            {
                                valueOnProduct *= analysisValueDM?.ValueOnProduct;
                            }
                            calculateValueAbsolute();
                            calculateValueOnRef();
                        }
                        else if (constraintType == BestmixFormulaNutrientValueType.OnRef)
                        {
                            // Reverses the reference scaling. For example, 50 * 10 / 100 gives 5
                            // on product.
                            valueOnRef = value;
                            var actual = valueOnRef * analysisValueRef?.ValueOnProduct;
                            valueOnProduct = actual / _mainProductionOrder.ReferenceNutrientValue;
                            calculateValueAbsolute();
                            calculateValueOnDM();
                        }


                        // Writes the derived supplies for every basis except the assigned one,
                        // which is written after this block. The dry-matter supply is written only
                        // when a system dry-matter nutrient exists, and the reference supply only
                        // when the order has a valid reference nutrient and value.
                        if (constraintType != BestmixFormulaNutrientValueType.Absolute)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.Absolute, analysisValue, valueAbsolute);
                        }

                        if (constraintType != BestmixFormulaNutrientValueType.OnProduct)
                        {
                            SetSupply(BestmixFormulaNutrientValueType.OnProduct, analysisValue, valueOnProduct);
                        }

                        if (constraintType != BestmixFormulaNutrientValueType.OnDM)
                        {
                            if (_settings.SystemNutrientDryMatterId.HasValue)
                            {
                                SetSupply(BestmixFormulaNutrientValueType.OnDM, analysisValue, valueOnDM);
                            }
                        }

                        if (constraintType != BestmixFormulaNutrientValueType.OnRef)
                        {
                            if (_mainProductionOrder.HasValidReferenceNutrientAndValue)
                            {
                                SetSupply(BestmixFormulaNutrientValueType.OnRef, analysisValue, valueOnRef);
                            }
                        }
                    }

                    // Stores the assigned value under its own basis. An InConcentrate value
                    // reaches this point without touching the other bases.
                    value = SetSupply(constraintType, analysisValue, value);

                    // A null assignment clears the override. The script then gets back the
                    // analysis's own value for that basis, re-read from the order, instead of
                    // null.
                    if (!value.HasValue)
                    {
                        analysisValue = _mainProductionOrder.Analysis.GetByNutrientId(nutrientId);

                        if (analysisValue != null)
                        {
                            // Compares the basis by its Name string; any other name leaves value
                            // null.
                            switch (constraintType.Name)
                            {
                                case "Absolute":
                                    value = analysisValue.ValueAbsolute;
                                    break;
                                case "OnProduct":
                                    value = analysisValue.ValueOnProduct;
                                    break;
                                case "OnDM":
                                    value = analysisValue.ValueOnDryMatter;
                                    break;
                                case "OnRef":
                                    value = analysisValue.ValueOnReferenceNutrient;
                                    break;
                                case "InConcentrate":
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
        /// Writes value to the supply property that matches the basis and returns it unchanged.
        /// _changes is raised even when the basis matches no branch or the value is the same as
        /// before.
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

            _changes = true;

            return value;
        }


        /// <summary>
        /// Builds the analysis calculator for the order in the equation's unit system and a
        /// calculator for the order's parameter values. The supplied callbacks are wired into the
        /// returned factory.
        /// </summary>
        public async Task<ScriptValueConverterFactory> CreateConverterFactory(Equation equation, ProductionOrder productionOrder, Func<int, string, double?, double?> valueGetAction, Func<string, int, double?, double?> valueChangeAction, Action changedRestriction, ParameterValueHelper parameterValueHelper, bool runsInEditor)
        {
            AnalysisCalculator analysisCalculatorEquation = await AnalysisCalculatorFactory.BuildAnalysisCalculator(productionOrder, _businessServices, equation.UnitSystemId);

            ParameterCalculator parameterCalculator = await ParameterCalculatorFactory.BuildParameterCalculator(productionOrder.ParameterValues, _businessServices, parameterValueHelper);


            // In the editor, fixed nutrient expressions and display values are computed and the
            // order's quantity is converted for display. This path writes VisualQuantity on
            // _mainProductionOrder, not on the productionOrder argument, so that field must
            // already be set.
            if (runsInEditor)
            {
                NutrientExpressionsCalculator nutrientExpressionsCalculatorEquation = new(analysisCalculatorEquation.NutrientsById);
                nutrientExpressionsCalculatorEquation.CalculateFixedExpressions(analysisCalculatorEquation);
                analysisCalculatorEquation.CalculateAnalysisDisplayValues();

                UnitConverterComposition unitConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices);

                _mainProductionOrder.VisualQuantity = unitConverter.ConvertValueFromBaseToUnitSystem(_mainProductionOrder.Quantity);
            }

            return new ScriptValueConverterFactory(analysisCalculatorEquation, false, valueGetAction, valueChangeAction, changedRestriction, parameterCalculator, _unitConverterCoefficient, null, null);
        }


        /// <summary>
        /// Adds the property keyword occurrences found in the equation text to the dictionary,
        /// keyed by each keyword's KeywordRegex. ExecuteProductionOrderEquation tests these keys
        /// for LotComposition.
        /// </summary>
        private async Task GetPropertyUsedInEquation(KeywordParser parser, string equationText, List<EquationKeyword> scriptPropertiesKeywords, Dictionary<string, List<EquationKeywordOccurrence>> usedProprtiesOccurrences)
        {
            // Comment and line-break positions are computed once and reused for both the property
            // scan and the entity scan below.
            BitArray extractedCommentPositions = parser.GetCommentPositions(equationText);
            List<int> lineBreakPositions = parser.GetLinebreakIndexPositions(equationText);

            List<EquationKeywordOccurrence> propertyUsaages = parser.GetPropertyOccurrences(equationText, scriptPropertiesKeywords, extractedCommentPositions, lineBreakPositions);

            foreach (EquationKeywordOccurrence propUsage in propertyUsaages)
            {

                // Occurrences of the same keyword from several equations collect in one list.
                if (usedProprtiesOccurrences.TryGetValue(propUsage.Keyword.KeywordRegex, out List<EquationKeywordOccurrence>? occurreneExisiting))
                {
                    occurreneExisiting.Add(propUsage);
                }
                else
                {
                    usedProprtiesOccurrences.Add(propUsage.Keyword.KeywordRegex, [propUsage]);
                }
            }

            var entities = parser.GetUsedEntitiesFromEquationWithIds(equationText, extractedCommentPositions, lineBreakPositions);

            // Only references to other equations are followed; each one is loaded from the cache
            // and scanned with the same dictionary, so the keywords of the whole reference tree
            // end up together.
            foreach ((string domainTypeName, int id) in entities.Where(x => x.Item1 == BestmixDomainType.Equation.Name))
            {
                Equation linkedEquation = await _businessServices.DomainObjectCache.Cache<Equation>(id);

                string linkedEquationText = linkedEquation.EquationScript.EquationScriptText;

                await GetPropertyUsedInEquation(parser, linkedEquationText, scriptPropertiesKeywords, usedProprtiesOccurrences);
            }
        }
    }
}
