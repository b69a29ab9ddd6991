// ExecuteFormulaEquation of another generation of ExecuteFormulaEquationHelper, kept here unchanged from
// ExecuteFormulaEquationHelper.ExecuteFormulaEquation.cs: it wires the script runtime with inline callbacks and shared row creators
// (ExecuteEquationHelper.EquationParameterValueRowCreatorDefaultValue/EquationAllergensCollectionRowCreatorDefaultValue/
// EquationAnalysisValueCollectionRowCreatorDefaultValue/EquationNutrientConstraintRowCreatorDefaultValue/AddRowToFeedingSheetValues/
// AddRowToIndividualAnimalFeedingValues/ParametricsValueChangeAction, ParameterValueHelper.EquationParameterValueRowCreatorDefaultValueBasedOnUnits,
// Formula.GetQuantity, NutrientConstraintCollection.GetConstraint(id, type).SetConstraintValueForType,
// AnalysisValue.ConvertSupplyDisplayValueToBaseValue, FeedingSheetNutrients.NutrientResultsById), names that exist nowhere in the
// tree. The first commit's ExecuteFormulaEquationHelper.4.cs holds the callbacks of the version that builds (ConstraintChangeAction,
// RecalculateOptimizationAction, the parameter/analysis/constraint row adders, the feeding-sheet result setters, the parametrics
// setters); ExecuteFormulaEquationHelper.ExecuteFormulaEquation.cs builds with them joined in as local functions, with the parameter order its callers use.
// This file is left out of the build.
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Interfaces;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Threads;
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations.AmountInformation;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.Equations.Sustell;
using Bestmix.Business.Equations.UpHPrediction;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.AmountCalculation;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Equations.TableParameters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Scripting.Common.RefLists;
using Bestmix.Domain.Scripting.RationEquation.CNCPS;
using Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS;
using Bestmix.Domain.Scripting.RecipePriceCalculation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Bestmix.Business.Equations
{
    public partial class ExecuteFormulaEquationHelper
    {
        /// <summary>
        /// Runs an equation script against a formula (recipe, ration or label product) and returns
        /// its result wrapper. The working data set's unit system, composition display type and the
        /// formula's display override are switched for the run and always put back afterwards, even
        /// when the script throws. Any exception is held until that restore is done and is then
        /// rethrown with its original stack trace.
        /// </summary>
        public async Task<FormulaEquationResultWrapper> ExecuteFormulaEquation(Domain.DomainObjects.Equation equation, Domain.DomainObjects.Formulas.Formula formula, bool feedingSheet = false, bool recalculateAnalysis = true, List<FeedingSheetModelIndividualAnimalResult> rationIndividualAnimalFeedingRows = null, List<Domain.Dtos.Parametrics.Parametrics> parametrics = null, bool runsInEditor = false, bool simulation = false, EquationIdContext equationIdWithEquationContext = null, bool recalculateTotal = false, List<Domain.Blobs.RationTemplate.NutrientSelectionFeedingSheetValue> nutrientSelectionFeedingSheet = null)
        {
            // A null equation gives an empty result without touching the working data set or the
            // formula.
            if (equation is null)
            {
                return new FormulaEquationResultWrapper();
            }
            
            // The null-conditional is redundant after the guard above. A label equation is run
            // against the Product domain type and exposes "Product" to the script, not "Recipe" or
            // "Ration".
            var isLabelEquation = equation?.DomainSubTypeName == BestmixEquationType.LabelEquation.Name;

            // Hint mode means the editor is running a simulation. Only then are the reference
            // lists and index maps below loaded, so that the editor can resolve codes to ids.
            var runsInHintModeLocal = runsInEditor && simulation;

            var wds = new WorkingDataSet(_businessServices.Context);
            // These values are captured before anything changes, so the finally-style restore
            // further down can put the working data set back exactly as it was.
            var unitSystemIdWds = wds.UnitSystemId.Value;
            var currencyIdWds = wds.CurrencyId.Value;
            var compositionDisplayTypeNameWds = wds.CompositionDisplayTypeName;
            var compositionDisplayTypeNameOverride = formula.CompositionDisplayTypeNameOverride;

            // Reset
            wds.CompositionDisplayTypeName = BestmixCompositionDisplayType.InPercent.Name;
            // The script always works on compositions in percent. The override is cleared here and
            // restored from compositionDisplayTypeNameOverride once the run ends.
            formula.CompositionDisplayTypeNameOverride = null;
            _formula = formula;
            var formulaHelper = new FormulaHelper(_businessServices);

            var hasOptimized = false;

            var overrideCurrencyId = equation.CurrencyId;
            int? overridePriceWeightUnitId = equation.PriceWeightUnitId;

            FormulaEquationResultWrapper result = null;
            Exception ex1 = null;

            try
            {
                var convertPrices = false;
                // This is true only when the formula has an evaluation equation and it is this
                // one.
                var isOptimizationEquation = equation.Id == _formula.EvaluationEquationId && _formula.EvaluationEquationId.HasValue;

                // In a simulation the script works on a clone, so changes made by the script do
                // not reach the caller's formula. The restore code further down then acts on the
                // clone through _formula, while the display override is restored on the original
                // formula.
                if (simulation)
                {
                    _formula = NorrorelCloner.Clone(_formula);
                }

                _formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(_businessServices, overrideCurrencyId, overridePriceWeightUnitId);

                // The prices are converted into the equation's unit system, currency and price
                // weight unit when any of them differs from the working data set. Only the unit
                // system is written back to the working data set here, and only the unit system is
                // restored at the end.
                if (unitSystemIdWds != equation.UnitSystemId || overrideCurrencyId != wds.CurrencyId || overridePriceWeightUnitId != wds.PriceWeightUnitId)
                {
                    wds.UnitSystemId = equation.UnitSystemId;
                    convertPrices = true;
                    await _formulaCalculatePricesHelper.ConvertPrices(wds, _formula, false);

                }
                // A display type other than percent means the shown prices and values were not in
                // the form the script expects, so the full recalculation below is forced.
                if (compositionDisplayTypeNameWds != BestmixCompositionDisplayType.InPercent.Name)
                {
                    convertPrices = true;
                }

                // For a real run of the formula's own evaluation equation, this stops the
                // evaluation from running again before optimizing.
                if (!simulation && isOptimizationEquation)
                {
                    _formula.ExecuteEvaluationBeforeOptimize = false;
                }
                _formulaCache = _formula.FormulaRelatedData.FormulaCache;
                
                // After a conversion, prices and visual data are recalculated in the equation's
                // units. Otherwise only the parameter unit ids are filled in for the equation's
                // unit system and currency.
                if (convertPrices)
                {
                    await new FormulaCalculatePricesHelper(_businessServices, overrideCurrencyId, overridePriceWeightUnitId).CalculatePrices(_formula, true, true, false, true, true, false);
                    await new FormulaVisualizeDataHelper(_businessServices).VisualizeAllData(_formula, overrideCurrencyId, overridePriceWeightUnitId, true, recalculateTotal, true);
                }
                else
                {
                    var parameterUnitHelper = new ParameterUnitHelper(equation.UnitSystem, _applicationSettings, equation.CurrencyId);
                    foreach (var parameterValue in _formula.ParameterValues)
                    {
                        parameterUnitHelper.FillParameterUnitId(parameterValue.Parameter, true);
                    }
                }

                // These callbacks let script writes mark the analysis as stale and bump the event
                // counter. They are detached again after the run, so later edits outside the
                // script do not trigger them.
                var parameterChanged = new Action(() => 
                {
                    recalculateAnalysis = true;
                    _formula.LastDomainEventCounter++;
                });
                _formula.ParameterValues.ForEach(x => x.NotifyChange = parameterChanged);

                var analysisValueChanged = new Action(() =>
                {
                    recalculateAnalysis = true;
                    _formula.LastDomainEventCounter++;
                });
                _formula.Analysis.ForEach(x => x.NotifyAnalysisValueChange = analysisValueChanged);

                // A change to a nutrient constraint only sets _changes, which is reported in the
                // result. It does not force the analysis to be recalculated.
                var nutrientConstraintChanged = new Action(() =>
                {
                    _changes = true;
                    _formula.LastDomainEventCounter++;
                });
                _formula.NutrientConstraints.ForEach(x => x.NotifyChange = nutrientConstraintChanged);

                var analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices, equation.UnitSystemId);

                _nutrients = analysisCalculatorData.Nutrients;
                _nutrientsById = analysisCalculatorData.NutrientsById;
                var analysisVolumeUnitId = analysisCalculatorData.UnitConverterNutrient.UnitSystem?.AnalysisVolumeUnitId;
                // This is the factor of the analysis volume unit for the equation's unit system,
                // or null when that unit system has no volume unit or the unit is not cached.
                _baseUnitVolume = analysisVolumeUnitId != null ? (analysisCalculatorData.UnitsById.GetValueForKey(analysisVolumeUnitId.Value)?.Factor) : null;

                var analysisCalculatorEquation = await AnalysisCalculatorFactory.BuildAnalysisCalculator(_formula, _businessServices, equation.UnitSystemId);

                var unitConverterCoefficient = await UnitConverterFactory.BuildUnitCoefficientConverter(_businessServices, equation.UnitSystemId);
                var unitConverterWeightOrVolumeOrOther = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(_businessServices);
                var parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices, ParameterUnitOverride.CreateForEquation(equation));
                _formula.ParameterValues.ForEach(x => parameterValueHelper.CalculateAndSetVisualValues(x));
                var parameterCalculator = await ParameterCalculatorFactory.BuildParameterCalculator(_formula.ParameterValues, _businessServices, parameterValueHelper);

                // The editor skips the analysis recalculation after the run, so the fixed
                // expressions and display values are computed up front instead.
                if (runsInEditor)
                {
                    new NutrientExpressionsCalculator(analysisCalculatorEquation.NutrientsById).CalculateFixedExpressions(analysisCalculatorEquation, true);

                    // If any of the analyse values depend on parameter values it must be redone when showing the equation-editor dialog in order to calculate values using the correct (most recent) parameter values.
                    analysisCalculatorEquation.CalculateAnalysisDisplayValues();
                }

                // The flags are cleared only after setup, so that the parameter updates above do
                // not count as changes made by the script.
                recalculateAnalysis = false;
                _changes = false;
                _changedSupplyValues = false;
                var compositionCalculator = new CompositionAnalysisCalculator(_businessServices);
                Func<int, string, double?, double?> valueGet = (id, code, quantity) => _formula.GetQuantity(analysisCalculatorEquation.GetUnitConverter(code, id), id, code, quantity);

                var customerCurrencyId = wds.CustomerCurrencyId ?? wds.SiteCurrencyId ?? wds.CurrencyId;
                var customerPriceWeightUnitId = wds.CustomerPriceWeightUnitId ?? wds.PriceWeightUnitId;

                // The result of this call is discarded. The price converter that is actually used
                // is built below with the equation's currency and price weight unit.
                await UnitConverterFactory.BuildUnitPriceConverter(_businessServices,
                    null,
                    customerCurrencyId,
                    customerPriceWeightUnitId);

                var valueConverterPricesFactory = new ScriptValueConverterFactory(analysisCalculatorEquation, false, valueGet, ValueChangeAction, SetOptimizationInvalid, parameterCalculator,
                    unitConverterCoefficient, await UnitConverterFactory.BuildUnitPriceConverter(_businessServices,
                    null,
                    overrideCurrencyId,
                    overridePriceWeightUnitId),
                 unitConverterWeightOrVolumeOrOther);

                var executeEquationHelper = new ExecuteEquationHelper(_businessServices, runsInHintModeLocal);

                var runtimeAndEquation = isLabelEquation ? 
                    await executeEquationHelper.CreateNorrorelScriptDynamicRuntime(BestmixDomainType.Product, equation, valueConverterPricesFactory, runsInEditor, BestmixDomainType.Recipe.Name,
                    true, true, false, "RecipeFolders") : 
                    await executeEquationHelper.CreateNorrorelScriptDynamicRuntime((_formula is Ration) ? BestmixDomainType.Ration : BestmixDomainType.Recipe,
                    equation, valueConverterPricesFactory, runsInEditor, _formula.GetMappedDomainType().Name, true, true, true, null);
                var dr = runtimeAndEquation.Item1;
                // The runtime factory may return a different equation instance, and all later uses
                // of equation refer to that returned one.
                equation = runtimeAndEquation.Item2;

                if (!isLabelEquation)
                {
                    // An invocation context is attached only when the caller's context names this
                    // very equation.
                    var createdInvocationChain = equationIdWithEquationContext != null && equationIdWithEquationContext.EquationId == equation.Id ? BestmixEquationContext.GetByName(equationIdWithEquationContext.ContextName) : null;
                    dr.AddFunctions(new EquationContext(createdInvocationChain));
                }

                // Lookup tables can write constraint values back to the formula through this
                // callback.
                executeEquationHelper.AddEquationLookupTableExecutor(dr, _formula.ParameterValues, parameterCalculator, (nutrientId, nutrientType, constraintType, value) => _formula.NutrientConstraints.GetConstraint(nutrientId, nutrientType).SetConstraintValueForType(constraintType, value));

                // Every external service is registered either way. When a service is not
                // configured, the parameterless overload registers it without its inputs, so
                // scripts still bind to its functions.
                if (_isSustellConfigured)
                {
                    executeEquationHelper.AddSustellExecutor(dr, runsInHintModeLocal, runsInEditor, _formula, GetSustellInputData);
                }
                else
                {
                    executeEquationHelper.AddSustellExecutor(dr);
                }

                if (_isCalveTixConfigured)
                {
                    await executeEquationHelper.AddCalveTixExecutorFormula(dr, runsInHintModeLocal, runsInEditor, GetCalveTixInputData);
                }
                else
                {
                    executeEquationHelper.AddCalveTixExecutor(dr);
                }

                if (_isDairySimConfigured)
                {
                    await executeEquationHelper.AddDairySimExecutorFormula(dr, _formula, _nutrientsById, GetDairySimInputData, runsInHintModeLocal);
                }
                else
                {
                    executeEquationHelper.AddDairySimExecutor(dr);
                }

                if (_isUpHPredictionConfigured)
                {
                    await executeEquationHelper.AddUpHPredictionExecutorFormula(dr, _formula, equation.UnitSystemId, _upHPredictionUnitSystemId, GetUpHPredictionInputData, runsInHintModeLocal);
                }
                else
                {
                    executeEquationHelper.AddUpHPredictionExecutor(dr);
                }

                // The optimizer reports its sub-optimal formulas and infeasible constraint rows
                // through this callback, and both are copied into the result.
                var equationOptimizeExecutor = new EquationOptimizeExecutor(_businessServices, _formula, (optimizedFormulas, constraintRows) => { _subOptimalFormulas = optimizedFormulas; _formulaInfeasibleConstraintRows = constraintRows; }, overrideCurrencyId, overridePriceWeightUnitId);
                dr.AddFunctions(equationOptimizeExecutor);

                ParameterValueHelper parameterValueHelperWds = null;
                UnitConverterNutrient unitSystemNutrientCalculatorWds = null;
                UnitConverterComposition unitConverterCompositionWds = null;
                var equationResultWrapper = new FormulaEquationResultWrapper();

                // Feeding sheet output is converted back to the working data set's unit system and
                // currency, not to the equation's.
                if (feedingSheet)
                {
                    equationResultWrapper.FormulaFeedingSheetResult = new List<FeedingSheetResultRow>();
                    equationResultWrapper.FormulaIndividualAnimalFeedingResult = new List<IndividualAnimalFeedingResultRow>();

                    var parameterUnitOverride = new ParameterUnitOverride { UnitSystemId = unitSystemIdWds, PriceParameterUnitId = currencyIdWds };
                    parameterValueHelperWds = await ParameterValueHelperFactory.Create(_businessServices, parameterUnitOverride);
                    unitSystemNutrientCalculatorWds = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices, unitSystemIdWds);
                    unitConverterCompositionWds = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices, unitSystemIdWds);
                }

                // A recipe price is calculated for recipes, and for products only when they are
                // post-processed or this is their evaluation equation.
                var calculatesRecipePrice = _formula is Recipe || (_formula is Product product && (product.IsPostProcessed || isOptimizationEquation));
                if (calculatesRecipePrice)
                {
                    var equationCalculateRecipePriceExecutor = new EquationCalculateRecipePriceExecutor(_businessServices, overrideCurrencyId, overridePriceWeightUnitId);
                    dr.AddFunctions(equationCalculateRecipePriceExecutor);
                    equationCalculateRecipePriceExecutor.Formula = _formula;
                }

                var ration = _formula as Ration;
                if (ration != null)
                {
                    ration.FeedingSheetNutrients = new ScriptFormulaFeedingSheetNutrients();

                    if (feedingSheet)
                    {
                        // If feedingSheet is true, nutrientSelectionFeedingSheet must be non-null.
                        // Each selected nutrient gets a result slot that is reset to zero, and a
                        // nutrient listed more than once is added only once.
                        nutrientSelectionFeedingSheet.ForEach(x =>
                        {
                            if (!ration.FeedingSheetNutrients.NutrientResultsById.ContainsKey(x.NutrientId))
                            {
                                ration.FeedingSheetNutrients.NutrientResultsById.Add(x.NutrientId, new NutrientValue());
                                ration.FeedingSheetNutrients.NutrientResultsById[x.NutrientId].InitIfNull();
                            }
                            ration.FeedingSheetNutrients.NutrientResultsById[x.NutrientId].Quantity = 0;

                        });
                    }

                    var unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices, equation.UnitSystemId);
                    var equationFeedingSheetExecutor = new EquationFeedingSheetExecutor(_businessServices, parameterCalculator, unitConverterComposition, ration, feedingSheet,
                        nutrientSelectionFeedingSheet, rationIndividualAnimalFeedingRows, ExecuteEquationHelper.AddRowToFeedingSheetValues, ExecuteEquationHelper.AddRowToIndividualAnimalFeedingValues);
                    dr.AddFunctions(equationFeedingSheetExecutor);
                }

                var animalTypes = (List<AnimalType>)null;
                var recipeTemplates = (List<RecipeTemplate>)null;
                var rationTemplates = (List<RationTemplate>)null;
                var ingredientPricelists = (IEnumerable<IngredientPricelist>)null;

                var tableParameters = await _businessServices.DomainObjectCache.Cache<Domain.DomainObjects.Parameter>();
                var tableWrapperCache = new TableParameterWrapperCache(tableParameters);
                dr.RegisterCacheObject<TableParameterWrapperCache>(tableWrapperCache);

                var relatedRecipePricelistIds = new List<int>();
                if (_formula is Recipe)
                {
                    var recipePriceRecipeIds = (await new RecipePricelistEquationHelper(_businessServices).GetRecipePricelistIdsUsedInEquation(equation, _businessServices));
                    relatedRecipePricelistIds.AddRange(recipePriceRecipeIds);
                }

                // Claim codes must be unique, or ToDictionary throws. A claim missing from the
                // collection is added on first access, and the key used for it is its id as text.
                var allClaims = (await _businessServices.DomainObjectCache.Cache<Claim>()).ToList().ToDictionary(o => o.Code, y => y.Id.ToString());
                dr.SetIndexMapForCollectionType<ClaimsCollection>(allClaims);
                dr.SetMissingRowAdderForCollectionType<ClaimsCollection>((coll, key) =>
                {
                    var id = int.Parse(key);
                    var obj = new ClaimValue
                    {
                        ClaimId = id
                    };
                    ((IList)coll).Add(obj);
                    return obj;
                });

                // Outside hint mode these lists stay null, so the reference lists below are
                // registered with null contents.
                if (runsInHintModeLocal)
                {
                    animalTypes = await _businessServices.DomainObjectCache.Cache<AnimalType>();
                    recipeTemplates = await _businessServices.DomainObjectCache.Cache<RecipeTemplate>();
                    rationTemplates = await _businessServices.DomainObjectCache.Cache<RationTemplate>();
                    ingredientPricelists = _businessServices.ListObjectCache.Get<ListIngredientPricelist>().Select(x => x.ConvertToDomainObject().Cast<IngredientPricelist>());

                    // Nutrient equation codes must be unique across all nutrients, or ToDictionary
                    // throws. The same applies to the parameter, coefficient, origin and allergen
                    // codes below.
                    var allNutrients = _nutrients.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
                    dr.SetIndexMapForCollectionType<AnalysisValueCollection>(allNutrients);
                    dr.SetIndexMapForCollectionType<ScriptFormulaIngredientOverlayCollection>(allNutrients);
                    dr.SetIndexMapForCollectionType<NutrientConstraintForSameTypeCollection>(allNutrients);
                    var allCoefficients = (await _businessServices.DomainObjectCache.Cache<Coefficient>()).ToDictionary(x => x.Code, x => x.Id.ToString());
                    dr.SetIndexMapForCollectionType<CoefficientValueCollection>(allCoefficients);

                    var allParameters = tableParameters.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
                    dr.SetIndexMapForCollectionType<ParameterValueCollection>(allParameters);
                    dr.SetIndexMapForCollectionType<ParameterValueCollection>(allParameters);

                    var allOrigins = (await _businessServices.DomainObjectCache.Cache<Domain.DomainObjects.Origin>()).ToList().ToDictionary(o => o.Code, y => y.Id.ToString());
                    dr.SetIndexMapForCollectionType<OriginValueCollection>(allOrigins);
                    
                    var allAllergens = (await _businessServices.DomainObjectCache.Cache<Allergen>()).ToList().ToDictionary(o => o.Code, y => y.Id.ToString());
                    dr.SetIndexMapForCollectionType<AllergensCollection>(allAllergens);

                    // Equation Wizard, fields and reference lists are keyed by id
                    if (isLabelEquation)
                    {
                        // Equation Wizard, Ingredient field and reference lists are keyed by id
                        var allIngredients = _businessServices.ListObjectCache.Get<ListIngredient>().ToDictionary(x => x.EquationCode, y => $"{y.Id}|{BestmixDomainType.Ingredient}|{false}");
                        dr.SetIndexMapForCollectionType<CompositionValueCollection>(allIngredients);
                    }

                    if (_formula is Recipe)
                    {
                        // Equation Wizard, Recipe Pricelist field and reference list are keyed by id
                        var allContexts = _businessServices.ListObjectCache.Get<ListRecipePricelist>(relatedRecipePricelistIds).ToDictionary(x => x.Code, x => x.Id.ToString());
                        dr.SetIndexMapForCollectionType<RecipePriceCalculationCollection>(allContexts);
                    }
                }

                if (!isLabelEquation)
                {
                    dr.AddReferenceList<RecipeTemplates, RecipeTemplate>("RecipeTemplates", recipeTemplates?.ToList());
                    dr.AddReferenceList<RationTemplates, RationTemplate>("RationTemplates", rationTemplates?.ToList());
                }

                dr.AddReferenceList<AnimalTypes, AnimalType>("AnimalTypes", animalTypes?.ToList());
                dr.AddReferenceList<Nutrients, INutrient>("Nutrients", _nutrients.ToList());

                if (calculatesRecipePrice)
                {
                    dr.AddReferenceList<IngredientPricelists, IngredientPricelist>("IngredientPricelists", ingredientPricelists?.ToList());
                }

                // Both calls register a row creator for parameter values. The second call follows
                // the first, so it decides how missing parameter rows are created, using default
                // values based on units.
                dr.SetMissingRowAdderForCollectionType<ParameterValueCollection>(ExecuteEquationHelper.EquationParameterValueRowCreatorDefaultValue);
                dr.SetMissingRowAdderForCollectionType<ParameterValueCollection>(parameterValueHelper.EquationParameterValueRowCreatorDefaultValueBasedOnUnits);
                dr.SetMissingRowAdderForCollectionType<AllergensCollection>(ExecuteEquationHelper.EquationAllergensCollectionRowCreatorDefaultValue);

                var unitSystemNutrientCalculator = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices, equation.UnitSystemId);
                var formulaData = new EquationsFormulaData
                {
                    Formula = _formula
                };

                // The script composition is read lazily through this delegate, which is cleared
                // again after the run.
                _formula.GetScriptComposition = () => formulaData.ScriptComposition;

                if (_formula is Ration)
                {
                    ((Ration)_formula).GetScriptFeedingSheetComposition = () => formulaData.ScriptFeedingSheetComposition;
                }

                dr.SetMissingRowAdderForCollectionType<AnalysisValueCollection>(ExecuteEquationHelper.EquationAnalysisValueCollectionRowCreatorDefaultValue);
                // This call sets up the per-type constraint collections that are nulled during
                // cleanup. The in-concentrate collection holds real constraints only for formulas
                // formulated as concentrate, and is empty otherwise.
                InitializeFormulaConstraintCollection();
                if (_formula.FormulateAsConcentrate)
                {
                    _formula.AnalysisConstraintsInConcentrate = _formula.NutrientConstraints.GetAllConstraintsForType(BestmixFormulaNutrientValueType.InConcentrate);
                }
                else
                {
                    _formula.AnalysisConstraintsInConcentrate = new NutrientConstraintForSameTypeCollection
                    {
                        ConstraintType = BestmixFormulaNutrientValueType.InConcentrate
                    };
                }
                dr.SetMissingRowAdderForCollectionType<NutrientConstraintForSameTypeCollection>(ExecuteEquationHelper.EquationNutrientConstraintRowCreatorDefaultValue);

                if (_formula is Ration)
                {
                    dr.AddObject<Domain.Scripting.RationEquation.Ration>("Ration", _formula);

                    // For CNCPS models, the model is opened through the API and exposed to the
                    // script as "AMTS".
                    if (equation.Model == NorrorelModel.CNCPS)
                    {
                        var openModel = new OpenEquationModelArg(BestmixEquationModelType.CNCPSEquationModel.Name, false);
                        var modelRes = await _businessServices.ExecuteFunction(ApiFunction.OpenEquationModel, new EquationModel(), openModel);

                        var amtsExecutor = new AMTSExecutor(modelRes.Result.Json.FromJson<EquationModelRowModel>().ToDomainObject(), _businessServices);

                        dr.AddObject<CNCPSWrapper>("AMTS", _formula).SetCustomValues(amtsExecutor);
                    }
                }
                else
                {
                    if (isLabelEquation)
                    {
                        dr.AddObject<Domain.Scripting.LabelEquation.Product>("Product", _formula);
                    }
                    else
                    {
                        var rpih = new RecipePricelistEquationHelper(_businessServices, _formula, relatedRecipePricelistIds);
                        var recipePriceCalculation = new Domain.Dtos.RecipePriceCalculation
                        {
                            RecipePriceValuesFetcher = rpih.RecipePriceValuesFetcher
                        };
                        dr.AddObject<ReadOnlyRecipePricelist>("RecipePricelist", recipePriceCalculation);
                        dr.AddObject<Domain.Scripting.RecipeEquation.Recipe>("Recipe", _formula);
                    }
                }

                var fieldListParameters = tableParameters.Where(x => x.IsFieldList);
                dr.AddFieldListItemsReferenceList<ParameterFieldLists, Domain.DomainObjects.Parameter>("ParameterFieldListItems", fieldListParameters?.ToList());

                // A script failure is held back until the callbacks are detached and the analysis
                // is recalculated. It is rethrown afterwards.
                Exception exception = null;

                try
                {
                    // The object 'parametrics' is not null when calling this method from FormulaOptimization/ExecuteFormulaOptimizationWithEquation
                    if (parametrics != null)
                    {
                        var parametricsHelper = new ParametricsHelper(_businessServices);
                        var parametricResults = new List<ParametricsEquationResult>();

                        var hierarchyHelper = await _formulaCalculatePricesHelper.GetHierarchyHelper();

                        var fdc = new Dictionary<int, EquationsFormulaData>();
                        fdc.Add(_formula.Id, formulaData);

                        // Each parametric variation is run in turn on the same runtime. The
                        // results for each variation are collected into parametricResults.
                        var parametricsEquationEnumerator = parametricsHelper.CreateParametricsEquationEnumerator(equation, _formula, parametrics, fdc, ExecuteEquationHelper.ParametricsValueChangeAction, recalculateCompositionAndAnalysis, SetOptimizationInvalid, parametricResults);

                        var parametricsEquationEnumerable = parametricsEquationEnumerator.ToList();

                        var eur = executeEquationHelper.ExecuteEquation(parametricsEquationEnumerable, dr);
                        equationResultWrapper.SetEquationResult(eur);
                        equationResultWrapper.ParametricsEquationResults = parametricResults;
                    }
                    else
                    {
                        var equationResult = executeEquationHelper.ExecuteEquation(equation, dr);
                        equationResultWrapper.SetEquationResult(equationResult);
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                // Reset NotifyChange
                foreach (var pv in _formula.ParameterValues)
                {
                    pv.NotifyChange = null;
                }

                // Reset NotifyAnalysisValueChange
                foreach (var av in _formula.Analysis)
                {
                    av.NotifyAnalysisValueChange = null;
                }

                foreach (var nc in _formula.NutrientConstraints)
                {
                    nc.NotifyChange = null;
                }

                // An infeasible or merely loaded optimization is marked invalid, so it is not
                // taken as a valid result after the script has run.
                if (_formula.OptimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name || _formula.OptimizationStatusName == BestmixFormulaOptimizationStatus.Loaded.Name)
                {
                    formulaHelper.SetOptimizationInvalid(_formula, _formula.OptimizationStatus);
                }

                // The analysis is recalculated when the script changed parameters or analysis
                // values. Data built for a different unit system is replaced with data for the
                // default unit system first.
                if (recalculateAnalysis && !runsInEditor)
                {
                    if (unitSystemIdWds != equation.UnitSystemId)
                    {
                        analysisCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices);
                    }

                    FormulaCalculateAnalysis(formulaHelper, compositionCalculator, analysisCalculatorData);
                }

                if (exception != null)
                {
                    ExceptionDispatchInfo.Capture(exception).Throw();
                }

                equationResultWrapper.Log = dr.OutputLog;
                equationResultWrapper.Changes = this._changes;

                equationResultWrapper.SubOptimalFormulas = this._subOptimalFormulas;
                    equationResultWrapper.FormulaInfeasibleConstraintRows = this._formulaInfeasibleConstraintRows;

                result = equationResultWrapper;
            }
            catch (Exception ex)
            {
                ex1 = ex;
            }

            // Reset
            wds.UnitSystemId = unitSystemIdWds;
            formula.CompositionDisplayTypeNameOverride = compositionDisplayTypeNameOverride;
            wds.CompositionDisplayTypeName = compositionDisplayTypeNameWds;
            
            if (_formula != null)
            {
                _formula.GetScriptComposition = null;

                _formula.AnalysisConstraintsAbsolute = null;
                _formula.AnalysisConstraintsOnProduct = null;
                _formula.AnalysisConstraintsOnDryMatter = null;
                _formula.AnalysisConstraintsOnRef = null;
                _formula.AnalysisConstraintsInConcentrate = null;

                if (_formula is Ration rationFormula)
                {
                    rationFormula.FeedingSheetNutrients = null;
                }

                if (!runsInEditor)
                {
                    // If the analysis volume units differ, the supply display values are converted
                    // back to base values using the working data set's volume factor.
                    var analysisVolumeUnitSame = wds.UnitSystem.AnalysisVolumeUnitId == equation.UnitSystem.AnalysisVolumeUnitId;
                    if (!analysisVolumeUnitSame || _changedSupplyValues)
                    {
                        if (!analysisVolumeUnitSame)
                        {
                            var baseUnitVolumeFactor = wds.UnitSystem.AnalysisVolumeUnitId != null ? _businessServices.ListObjectCache.Get<ListUnit>(wds.UnitSystem.AnalysisVolumeUnitId.Value)?.Factor : null;
                            _formula.Analysis.ForEach(x =>
                            {
                                x.ConvertSupplyDisplayValueToBaseValue(baseUnitVolumeFactor);
                            });
                        }
                        
                        // When exporting to elite feed and recalculating the formula, we have to calculate the supply values, if we have a ratio
                        // based supply control in the IRecipeBase
                        var applicationSettings = _businessServices.ApplicationSettings;
                        var ratioBasedSupplyCalculationActive = false;
                        if (_formula is Ration)
                        {
                            ratioBasedSupplyCalculationActive = applicationSettings.RationCalculateSupplySumRatio;
                        }
                        else
                        {
                            ratioBasedSupplyCalculationActive = applicationSettings.RecipeCalculateSupplySumRatio;
                        }

                        if (ratioBasedSupplyCalculationActive)
                        {
                            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(_formula, _businessServices);
                            new NutrientExpressionsCalculator(analysisCalculator.NutrientsById).CalculateSupplyFixedExpressions(analysisCalculator);
                        }
                    }

                    // Prices are converted back to the working data set's units and then
                    // recalculated. The second argument suppresses something only when this is the
                    // optimization equation.
                    await new FormulaCalculatePricesHelper(_businessServices, overrideCurrencyId, overridePriceWeightUnitId).ConvertPrices(wds, _formula, true);
                    await new FormulaCalculatePricesHelper(_businessServices).CalculatePrices(_formula, true, equation.Id != formula.OptimizationEquationId, true, true, true, false);
                    await new FormulaVisualizeDataHelper(_businessServices).VisualizeAllData(_formula, null, null, true, true);

                    // Recalculate BatchWeight if implementing IHasNetBatchWeight
                    if (_formula is IHasNetBatchWeight batchWeight)
                    {
                        await new BatchWeightHelper(_businessServices).VisualizeNetBatchWeight(batchWeight);
                    }

                    // Recalculate MaterialWeight if implementing RecipeBase
                    if (_formula is RecipeBase recipeBase)
                    {
                        await new MaterialWeightHelper(_businessServices).CalculateAndVisualizeMaterialWeight(recipeBase);
                    }
                }

                // hasOptimized is never set to true here, so this block does not run.
                if (hasOptimized && !runsInEditor)
                {
                    await new FormulaCalculateVisualSensitivityHelper(_businessServices).CalculateVisualSensitivity(_formula);

                    if (unitSystemIdWds != equation.UnitSystemId)
                    {
                        var calculator = new FormulaCalculateProductionPropertiesHelper(_businessServices, _formula, _formula);
                        await calculator.CalculateRoundedWeights((_formula as RecipeBase)?.ApplyProductionParameters, false);
                    }
                }
            }

            if (ex1 != null)
            {
                ExceptionDispatchInfo.Capture(ex1).Throw();
            }

            return result;
        }
    }
}
