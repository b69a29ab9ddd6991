/*
 * Runs an equation script against an ingredient overlay and returns an
 * IngredientEquationResultWrapper with the script outcome, its output log and, on request, a
 * before/after comparison. DoExecute drives the whole flow. It checks the overlay and the
 * subscription, clones the ingredient (and the overlay too when simulating), builds the analysis,
 * unit and parameter calculators, and wires them into a script runtime. It registers executors for
 * lookup tables, the SFR web service, the public API and MyFeedPrint, then executes the equation
 * and recalculates display and visual values. The fields _ingredientOverlay, _ingredientId and
 * _isSiteOvlSelected are overwritten on every run and read later by the MyFeedPrint callback and
 * the duplicate-key trace, so one instance must not run two executions at the same time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations;
using Bestmix.Business.Equations.ScriptValueConverters;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Bestmix.Business.Helpers.BatchProcessing;
using Bestmix.Business.Helpers.Ingredients;
using Bestmix.Business.Helpers.UnitConverter;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.Dtos.MyFeedPrint;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Scripting.Common.RefLists;
using Bestmix.Business.SharedFunctionExecutors;
using Newtonsoft.Json;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.FunctionArguments.MyFeedPrint;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.TranslateTokens;
using IngredientEquation = Bestmix.Domain.Scripting.IngredientEquation;
using ParameterFieldLists = Bestmix.Domain.Scripting.Common.RefLists.ParameterFieldLists;
using Microsoft.CodeAnalysis.Text;

namespace Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis
{
  /// <summary>
  /// Holds one overlay's state between DoExecute and the callbacks it hands to the script runtime,
  /// so each instance serves a single execution at a time.
  /// </summary>
  public class ExecuteIngredientOverlayEquationHelper
  {
    /// <summary>
    /// Caps how many duplicate keys the trace message lists; the dictionary itself still drops
    /// every repeated key, however many there are.
    /// </summary>
    private const int DuplicateKeyDiagnosticsMaxKeyCount = 10;

    /// <summary>
    /// Source of caches, settings, permissions, context and API calls for every step below.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;
    /// <summary>
    /// MyFeedPrint settings are read once in the constructor. GetMyFeedPrintInputData reads each
    /// nullable id with .Value, so each id must have a value whenever that callback runs.
    /// </summary>
    private readonly bool _isMyFeedPrintConfigured;
    private readonly int? _myFeedPrintIngredientCrossReferenceId;
    private readonly int? _myFeedPrintOriginCrossReferenceId;
    private readonly int? _myFeedPrintSiteCrossReferenceId;
    private readonly int? _myFeedPrintInputNutrientCrossReferenceId;
    private readonly int? _myFeedPrintResultNutrientCrossReferenceId;
    private readonly int? _MyFeedPrintUnitSystemId;
    /// <summary>
    /// Id of the working ingredient, set during DoExecute; it is sent in the MyFeedPrint request
    /// tuple and named in duplicate-key traces.
    /// </summary>
    private int _ingredientId;

    /// <summary>
    /// True when the overlay is an IngredientSiteOverlay; it selects which MyFeedPrint executor
    /// registration is used.
    /// </summary>
    private bool _isSiteOvlSelected;

    /// <summary>
    /// Set from the caller's overlay before any simulation clone is made, so
    /// GetMyFeedPrintInputData reads SiteId and Analysis from the original overlay, not the clone.
    /// </summary>
    private IIngredientOverlay _ingredientOverlay;

    /// <summary>
    /// Copies the application settings into readonly fields, so later changes to those settings are
    /// not seen by this instance.
    /// </summary>
    public ExecuteIngredientOverlayEquationHelper(IBestmixSharedBusinessServices sharedBusinessServices)
    {
      _sharedBusinessServices = sharedBusinessServices;

      var applicationSettings = _sharedBusinessServices.ApplicationSettings;
      _isMyFeedPrintConfigured = applicationSettings.IsMyFeedPrintConfigured;
      _myFeedPrintIngredientCrossReferenceId = applicationSettings.MyFeedPrintIngredientCrossReferenceId;
      _myFeedPrintOriginCrossReferenceId = applicationSettings.MyFeedPrintOriginCrossReferenceId;
      _myFeedPrintSiteCrossReferenceId = applicationSettings.MyFeedPrintSiteCrossReferenceId;
      _myFeedPrintInputNutrientCrossReferenceId = applicationSettings.MyFeedPrintInputNutrientCrossReferenceId;
      _myFeedPrintResultNutrientCrossReferenceId = applicationSettings.MyFeedPrintResultNutrientCrossReferenceId;
      _MyFeedPrintUnitSystemId = applicationSettings.MyFeedPrintUnitSystemId;
    }

    /// <summary>
    /// Public entry point; it forwards every argument unchanged to DoExecute, which performs the
    /// full run.
    /// </summary>
    public Task<EquationResultWrapper> Execute(IIngredientOverlay entity,
                                               AnalysisValueCollection parentOverlayMergedAnalysis,
                                               Equation equation,
                                               bool simulation = false,
                                               bool runsInEditor = false,
                                               Ingredient? ingredientForEquation = null,
                                               bool includeResults = false)
    {
      return DoExecute(entity, parentOverlayMergedAnalysis, equation, simulation, runsInEditor, ingredientForEquation, includeResults);
    }

    /// <summary>
    /// Returns an empty wrapper when the overlay has no analysis values from the overlay itself;
    /// otherwise runs the script and returns the result, the log and, when simulation or
    /// includeResults is set, the comparison lists built by CreateResult.
    /// </summary>
    private async Task<EquationResultWrapper> DoExecute(IIngredientOverlay ingredientOverlay,
                                                        AnalysisValueCollection parentOverlayMergedAnalysis,
                                                        Equation? equation,
                                                        bool simulation = false,
                                                        bool runsInEditor = false,
                                                        Ingredient? ingredientForEquation = null,
                                                        bool includeResults = false)
    {
      // Do not calculate (deduce) unknown values in case of empty analysis!
      if (ingredientOverlay.Analysis.IsNullOrEmpty() ||
          !ingredientOverlay.Analysis.Any(x => x.IsNutrientComingFromOverLay))
        return new IngredientEquationResultWrapper();

      //Only log when simulating in the editor
      var isLoggingEnabled = runsInEditor && simulation;

      // Site and customer are captured from the caller's overlay before any cloning and are later
      // attached to the script's Ingredient object through SetCustomValues.
      var siteForAnalysis = ingredientOverlay.SiteId;
      var customerForAnalysis = ingredientOverlay.CustomerId;

      // These fields must be set before the executors are registered, because the MyFeedPrint
      // callback reads them when the script calls it.
      _ingredientOverlay = ingredientOverlay;
      _isSiteOvlSelected = _ingredientOverlay is IngredientSiteOverlay;

      // A caller-supplied ingredient skips the cache lookup; either way the object is cloned next.
      var ingredient = ingredientForEquation ??
                       await _sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(ingredientOverlay.IngredientId);

      // Cloning first means the Analysis assignment below lands on a separate object, not on the
      // cache entry or the caller's instance.
      ingredient = ingredient.Clone();

      // The script works on the overlay's merged analysis, so values it writes go into that
      // collection.
      ingredient.Analysis = ingredientOverlay.MergedAnalysis;

      _ingredientId = ingredient.Id;
      // Coefficient values are filled in only when the ingredient reports they are not yet set.
      if (!ingredient.CoefficientValuesSet)
      {
        var ingredienteHelper = new IngredientHelper(_sharedBusinessServices);
        await ingredienteHelper.SetIngredientCoefficientSet(ingredient);
      }

      var analysisHelper = await AnalysisHelperFactory.Create(_sharedBusinessServices);

      // A bestmix analysis MUST contain all possible key value. Not just the
      // assigned from the imported file.
      analysisHelper.FillMissingNutrients(ingredient.Analysis);

      // Without includeResults this is the same object as ingredient. When simulating, ingredient
      // is re-cloned below, so this variable still keeps the pre-script state for CreateResult.
      var originalIngredient = ingredient;

      if (includeResults)
      {
        // When results are requested, the untouched copy is cloned. This happens after
        // FillMissingNutrients and before any script runs, so it keeps the "before" state for the
        // comparison in CreateResult while the script changes the working overlay.
        originalIngredient = originalIngredient.Clone();
      }

      // After cloning, Analysis is rebound to the cloned overlay's MergedAnalysis, so the script
      // and the calculator built below both work on the clone's collection.
      if (simulation)
      {
        // Work with clones to prevent changes to originals...
        ingredient = ingredient.Clone();
        ingredientOverlay = ingredientOverlay.Clone();
        ingredient.Analysis = ingredientOverlay.MergedAnalysis;
      }

      // A failed subscription check returns before any calculator or runtime is built, and the
      // failure carries the UI token as its message.
      if (!_sharedBusinessServices.Context.Permissions.IsPermittedBySubscription(equation))
      {
        return new IngredientEquationResultWrapper(EquationResult.Failed(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute));
      }

      // The equation's UnitSystemId drives both the calculator data and the coefficient unit
      // converter below; equation is assumed non-null from here on.
      AnalysisCalculatorData analysisCalculatorData =
        await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_sharedBusinessServices, equation!.UnitSystemId);

      // Wraps the overlay being worked on, possibly the clone. Its NutrientsById and
      // UnitConverterNutrient are used by the executor callbacks further down.
      var analysisCalculatorEquation = new IngredientOverlayAnalysisCalculator(ingredientOverlay,
                                                                               parentOverlayMergedAnalysis,
                                                                               analysisCalculatorData,
                                                                               ingredientOverlay.PerBaseForAnalysisUnit);

      var unitConverterCoefficient = await UnitConverterFactory.BuildUnitCoefficientConverter(_sharedBusinessServices,
                                                                                               equation.UnitSystemId);
      // The parameter units are taken from the equation, unlike the helper created after
      // execution, which uses the default units.
      var parameterValueHelper = await ParameterValueHelperFactory.Create(_sharedBusinessServices,
                                                                          ParameterUnitOverride.CreateForEquation(
                                                                            equation));
      // Built over the working ingredient's ParameterValues, so parameter changes made by the
      // script are written into that collection.
      var parameterCalculator = await ParameterCalculatorFactory.BuildParameterCalculator(ingredient.ParameterValues,
                                                                                   _sharedBusinessServices,
                                                                                   parameterValueHelper);

      // In the editor, fixed expressions and display values are computed before the runtime is
      // created, so the script starts from calculated values.
      if (runsInEditor)
      {
        var expressionCalc = new NutrientExpressionsCalculator(analysisCalculatorEquation.NutrientsById);

        expressionCalc.CalculateFixedExpressions(analysisCalculatorEquation, true);
        analysisCalculatorEquation.CalculateAnalysisDisplayValues();
      }

      // Get and change hooks are null, and only the coefficient unit converter is supplied; the
      // price and weight/volume converters are null.
      ScriptValueConverterFactory
        converterFactory = new ScriptValueConverterFactory(analysisCalculatorEquation, true,
                                                           valueGetAction: null,
                                                           valueChangeAction: null,
                                                           changedRestriction: null,
                                                           parameterCalculator: parameterCalculator,
                                                           unitConverterCoefficient: unitConverterCoefficient,
                                                           unitConverterPrice: null,
                                                           unitConverterWeightOrVolumeOrOther: null);

      // The logging flag is true only for editor simulations and controls whether the runtime
      // collects output log lines.
      var executeEquationHelper = new ExecuteEquationHelper(_sharedBusinessServices, isLoggingEnabled);

      (NorrorelScriptRuntime norrorelScriptRuntime, Equation? finalEquation) = 
        await executeEquationHelper.CreateNorrorelScriptDynamicRuntime(BestmixDomainType.Ingredient, 
                                                                    equation, 
                                                                    converterFactory, 
                                                                    runsInEditor,
                                                                    ingredient.GetMappedDomainType().Name);

      // From here on the equation returned by runtime creation replaces the passed one, for the
      // executors and for ExecuteEquation.
      var dr = norrorelScriptRuntime;
      equation = finalEquation;

      // Lookup-table results are written back through this callback.
      executeEquationHelper.AddEquationLookupTableExecutor(dr, 
                                                           ingredient.ParameterValues, 
                                                           parameterCalculator,
                                                           (nutrientId, valueType, constraintProperty, val) =>
                                                           {
                                                             var analysis = analysisCalculatorEquation.NutrientsById[nutrientId];
                                                             // Only the Value property with an OnProduct or OnDM
                                                             // value type matches. Every other combination falls
                                                             // through the switch, and the value is dropped.
                                                             switch (constraintProperty)
                                                             {
                                                               case var _ when constraintProperty == BestmixNutrientConstraintProperty.Value && (valueType == BestmixFormulaNutrientValueType.OnProduct || valueType == BestmixFormulaNutrientValueType.OnDM):
                                                                 // The value arrives in base units and is converted
                                                                 // to the unit system's weight base before being set.
                                                                 // ConvertGet also receives this converted value.
                                                                 val = analysisCalculatorEquation.UnitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(val as double?, nutrientId, true);                                                                 
                                                                 var converter1 =
                                                                   converterFactory.Get(typeof(IAnalysisValueScriptConverter)) as AnalysisValueScriptConverter;
                                                                 // When logging, the current value is read before the
                                                                 // set, so the log line can show the old value beside
                                                                 // the new one.
                                                                 if (dr.IsLoggingEnabled)
                                                                 {
                                                                   var oldValue1 =
                                                                     converter1.ConvertGet(new AnalysisValue { NutrientId = nutrientId }, valueType.Name,
                                                                                           val as double?,
                                                                                           s => dr.AppendToOutputLog(s));
                                                                   // The DM-to-DryMatter replace changes only the log
                                                                   // text; a value type named OnDM would print as
                                                                   // OnDryMatter.
                                                                   dr.AppendToOutputLog($"> Analysis.{valueType.Name.Replace("DM", "DryMatter")}(\"{analysis.Code}\") was set to {val as double?} (oldvalue: '{oldValue1}').");

                                                                 }

                                                                 // Writes through the analysis script converter, the
                                                                 // same path the script itself uses, so any
                                                                 // conversion it applies happens here as well.
                                                                 converter1.ConvertSet(new AnalysisValue { NutrientId = nutrientId }, valueType.Name,
                                                                                       val as double?, s => dr.AppendToOutputLog(s));
                                                                 break;
                                                             }
                                                           });
      
      // Maps normalized code to id for quantitative nutrients only. Repeated codes keep the first
      // id and are reported by trace; both the SFR and public-API executors use this map.
      var nutrientIdsByCode = CreateDictionaryWithoutDuplicateKeys(_sharedBusinessServices.ListObjectCache.Get<ListNutrient>().Where(x => x.IsQuantitative), x => x.Code.NormalizeCode(), x => x.Id);

      // SFR web-service values are set as OnProduct values with no base-unit conversion, unlike
      // the lookup-table path.
      executeEquationHelper.AddEquationSfrWebserviceExecutor(dr,
                                                             ingredient,
                                                             nutrientIdsByCode,
                                                             analysisCalculatorEquation,
                                                             (nutrientId, value) =>
                                                             {
                                                               var converter =
                                                                 converterFactory.Get(typeof(IAnalysisValueScriptConverter)) as AnalysisValueScriptConverter;
                                                               if (dr.IsLoggingEnabled)
                                                               {
                                                                 var oldValue =
                                                                   converter.ConvertGet(new AnalysisValue { NutrientId = nutrientId },
                                                                                        BestmixFormulaNutrientValueType.OnProduct.Name,
                                                                                        value as double?,
                                                                                        s => dr.AppendToOutputLog(s));
                                                                 dr.AppendToOutputLog(
                                                                                      $"> Analysis.{BestmixFormulaNutrientValueType.OnProduct.Name.Replace("DM", "DryMatter")}(\"{analysisCalculatorEquation.NutrientsById[nutrientId].Code}\") was set to {value as double?} (oldvalue: '{oldValue}').");
                                                               }

                                                               converter.ConvertSet(new AnalysisValue { NutrientId = nutrientId },
                                                                                    BestmixFormulaNutrientValueType.OnProduct.Name,
                                                                                    value as double?,
                                                                                    s => dr.AppendToOutputLog(s));
                                                             });

      // Receives the overlay being worked on (the clone when simulating) and the final equation's
      // unit system. Returned values are written as OnProduct values, the same way as the SFR
      // callback.
      executeEquationHelper.AddMyPublicApiExecutor(dr, ingredient, ingredientOverlay, equation.UnitSystem, analysisCalculatorEquation,
                                                   dr.IsLoggingEnabled, nutrientIdsByCode,
                                                   (nutrientId, value) =>
                                                   {
                                                     var converter =
                                                       converterFactory.Get(typeof(IAnalysisValueScriptConverter)) as AnalysisValueScriptConverter;
                                                     if (dr.IsLoggingEnabled)
                                                     {
                                                       var oldValue =
                                                         converter.ConvertGet(new AnalysisValue { NutrientId = nutrientId },
                                                                              BestmixFormulaNutrientValueType.OnProduct.Name,
                                                                              value as double?,
                                                                              s => dr.AppendToOutputLog(s));
                                                       dr.AppendToOutputLog(
                                                                            $"> Analysis.{BestmixFormulaNutrientValueType.OnProduct.Name.Replace("DM", "DryMatter")}(\"{analysisCalculatorEquation.NutrientsById[nutrientId].Code}\") was set to {value as double?} (oldvalue: '{oldValue}').");
                                                     }

                                                     converter.ConvertSet(new AnalysisValue { NutrientId = nutrientId },
                                                                          BestmixFormulaNutrientValueType.OnProduct.Name,
                                                                          value as double?,
                                                                          s => dr.AppendToOutputLog(s));
                                                   });

      // The full MyFeedPrint executor is registered only for a configured site overlay. Input data
      // is fetched lazily through the delegate, and the filter passed accepts every item.
      if (_isMyFeedPrintConfigured && _isSiteOvlSelected)
      {
        executeEquationHelper.AddMyFeedPrintExecutor(dr, _isSiteOvlSelected, isLoggingEnabled, runsInEditor, ingredient,
                                                     () => GetMyFeedPrintInputData(), _ => true);
      }
      else
      {
        // Otherwise only the site-overlay flag is passed to the executor registration.
        executeEquationHelper.AddMyFeedPrintExecutor(dr, _isSiteOvlSelected);
      }

      // These stay null unless logging is on, so the reference list and index maps below then
      // receive null.
      IEnumerable<CoefficientSet>? coefficientSets = null;
      Dictionary<string, string>? indexMapNutrients = null;
      Dictionary<string, string>? indexMapCoefficients = null;

      Dictionary<string, string>? indexMapParameters = null;

      // Parameters are loaded in every case, because the field-list reference list needs them even
      // when logging is off.
      var parameters = await _sharedBusinessServices.DomainObjectCache.Cache<Parameter>(false);

      // When logging, code-to-id maps let the runtime address nutrients, coefficients and
      // parameters by EquationCode; ids are stored as strings.
      if (isLoggingEnabled)
      {
        coefficientSets = await _sharedBusinessServices.DomainObjectCache.Cache<CoefficientSet>(false);

        var nutrients = await _sharedBusinessServices.DomainObjectCache.Cache<Nutrient>(false);

        var coefficients = await _sharedBusinessServices.DomainObjectCache.Cache<Coefficient>(false);
        
        indexMapNutrients = CreateDictionaryWithoutDuplicateKeys(nutrients, x => x.EquationCode, x => x.Id.ToString(), "nutrients");
        
        indexMapCoefficients = CreateDictionaryWithoutDuplicateKeys(coefficients, x => x.EquationCode, x => x.Id.ToString(), "coefficients");

        indexMapParameters = CreateDictionaryWithoutDuplicateKeys(parameters, x => x.EquationCode, x => x.Id.ToString(), "parameters");
      }

      dr.AddReferenceList<Bestmix.Domain.Scripting.Common.RefLists.CoefficientSets, CoefficientSet>("CoefficientSets", coefficientSets?.ToList());

      dr.SetIndexMapForCollectionType<AnalysisValueCollection>(indexMapNutrients);
      dr.SetIndexMapForCollectionType<CoefficientValueCollection>(indexMapCoefficients);
      dr.SetIndexMapForCollectionType<ParameterValueCollection>(indexMapParameters);
      
      // A script access to an absent parameter key creates the row through AddParameterValue
      // instead of failing.
      dr.SetMissingRowAdderForCollectionType<ParameterValueCollection>((coll, key) => executeEquationHelper.AddParameterValue(parameterValueHelper, 
                                                                                                                              (ParameterValueCollection)coll, key));
      
      // The key is parsed as a nutrient id, so key "42" appends and returns a new AnalysisValue
      // with NutrientId 42. A key that is not numeric makes int.Parse throw a FormatException.
      dr.SetMissingRowAdderForCollectionType<AnalysisValueCollection>((coll, key) =>
                                                                      {
                                                                        var nutrientId = int.Parse(key);
                                                                        var av = new AnalysisValue
                                                                                 {
                                                                                   NutrientId = nutrientId
                                                                                 };
                                                                        ((IList)coll).Add(av);
                                                                        return av;
                                                                      });

      // Exposes the working ingredient to the script as Ingredient, with the site and customer
      // captured from the caller's overlay.
      dr.AddObject<IngredientEquation.Ingredient>(nameof(IngredientEquation.Ingredient), ingredient)
        .SetCustomValues(siteForAnalysis, customerForAnalysis);

      // Only parameters flagged as field lists feed the ParameterFieldListItems reference list.
      var fieldLists = parameters
                       .Where(x => x.IsFieldList);

      dr.AddFieldListItemsReferenceList<ParameterFieldLists, Parameter>("ParameterFieldListItems",
                                                                        fieldLists?.ToList());

      EquationResult equationResult;

      // The run is tracked as a custom dependency. On failure the wrapper carries only the result,
      // and the output log is not attached.
      using (NorrorelTracker.StartDependency(NorrorelTrackDependencyType.Custom, "executeEquationHelper"))
      {
        equationResult = executeEquationHelper.ExecuteEquation(equation, dr);

        if (equationResult.IsFailed)
        {
          return new IngredientEquationResultWrapper(equationResult);
        }
      }

      // Display values are recalculated from the ingredient's analysis after the script has
      // changed it.
      var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(ingredient, _sharedBusinessServices);
      analysisCalculator.CalculateAnalysisDisplayValues();

      // Visual values are computed for both the current and the original parameter sets, so
      // CreateResult compares serialized values produced the same way.
      var paramHelper = await ParameterValueHelperFactory.Create(_sharedBusinessServices);
      ingredient.ParameterValues.ForEach(paramHelper.CalculateAndSetVisualValues);
      
      originalIngredient.ParameterValues.ForEach(paramHelper.CalculateAndSetVisualValues);

      var inew = new IngredientEquationResultWrapper(equationResult) { Log = dr.OutputLog };

      // The non-short-circuit | gives the same result as || on these two bools.
      if (simulation | includeResults)
      {
        CreateResult(originalIngredient,
                     ingredient,
                     originalIngredient.ParameterValues,
                     ingredient.ParameterValues,
                     inew);
      }

      return inew;
    }

    /// <summary>
    /// Builds the comparison lists by pairing new and original analysis values on NutrientId. A
    /// nutrient present on only one side is left out, because Join is an inner join.
    /// </summary>
    private void CreateResult(IHasAnalysis hasAnalysisFullOriginal,
                              IHasAnalysis hasAnalysisFull,
                              ParameterValueCollection originalParameterValues,
                              ParameterValueCollection currentParameterValues,
                              IngredientEquationResultWrapper equationResultWrapper)
    {
      var workingDataSet = new WorkingDataSet(_sharedBusinessServices.Context);
      // The unit system comes from the working data set on the context, and falls back to 0 when
      // none is set.
      var unitSystemId = workingDataSet.UnitSystemId ?? default(int);
      equationResultWrapper.AnalysisOnProduct = new List<EquationResultAnalysis>();
      equationResultWrapper.AnalysisOnDryMatter = new List<EquationResultAnalysis>();

      hasAnalysisFull.Analysis
                     .Join(hasAnalysisFullOriginal.Analysis,
                           analysis => analysis.NutrientId,
                           analysisOriginal => analysisOriginal.NutrientId,
                           (analysis, analysisOriginal) => new { analysis, analysisOriginal })
                     .ForEach(x =>
                              {
                                // Each matched nutrient yields two entries, one on product and one
                                // on dry matter, each with its own difference.
                                var result =
                                  CalculateEquationResultAnalysis(x.analysis.NutrientId, unitSystemId, x.analysis.DisplayValueOnProduct.Value, x.analysisOriginal.DisplayValueOnProduct.Value);
                                equationResultWrapper.AnalysisOnProduct.Add(result);
                                result = CalculateEquationResultAnalysis(x.analysis.NutrientId, unitSystemId, x.analysis.DisplayValueOnDryMatter.Value, x.analysisOriginal.DisplayValueOnDryMatter.Value);
                                equationResultWrapper.AnalysisOnDryMatter.Add(result);
                              });

      equationResultWrapper.ParameterValues = new List<EquationResultParameter>();

      // Only current parameters are listed. A parameter the script added has no match by
      // DomainKey, so its previous value is null and it is marked different.
      foreach (var newValue in currentParameterValues)
      {
        equationResultWrapper.ParameterValues.Add(CalculateEquationResultParameter(originalParameterValues.GetByDomainKey(newValue.DomainKey), newValue));
      }
    }

    /// <summary>
    /// Copies the serialized visual values into the result and flags a difference by string
    /// comparison. For Numeric and Price types it also computes differences.
    /// </summary>
    private EquationResultParameter CalculateEquationResultParameter(ParameterValue? previous, ParameterValue current)
    {
      var previousValue = previous?.SerializedVisualValue;
      var currentValue = current.SerializedVisualValue;
      var targetValue = current.TargetSerializedVisualValue;
      var minValue = current.MinimumSerializedVisualValue;
      var maxValue = current.MaximumSerializedVisualValue;

      var result =
              new EquationResultParameter
                    {
                      ParameterId = current.ParameterId,
                      SerializedPreviousValue = previousValue,
                      SerializedValue = currentValue,
                      SerializedTargetValue = targetValue,
                      SerializedMinimumValue = minValue,
                      SerializedMaximumValue = maxValue
                    };

      if (result.SerializedPreviousValue != result.SerializedValue)
      {
        result.IsDifferent = true;
      }

      if (current.DataTypeName == NorrorelDataType.Numeric.Name || current.DataTypeName == NorrorelDataType.Price.Name)
      {
        // Worked example: if Value reads 12 and PreviousValue reads 10, the absolute difference is
        // 2 and the percent is 20. A null on either side makes both differences null.
        result.DifferenceAbsolute = result.Value.ToNullableDouble() - result.PreviousValue.ToNullableDouble();
        // Double division does not throw, so a previous value of 0 gives a percent of infinity, or
        // NaN when the difference is also 0.
        result.DifferencePercent = (result.DifferenceAbsolute / result.PreviousValue.ToNullableDouble()) * 100;
      }

      return result;
    }
  
    // Creates a Dictionary from the specified source, using the provided key and value selectors.
    // In case duplicate keys are encountered, only the first occurrences of these keys will be added to
    // the resulting dictionary. A tracking trace entry listing the first duplicate keys is logged.
    private Dictionary<string, TValue> CreateDictionaryWithoutDuplicateKeys<TSource, TValue>(
      IEnumerable<TSource> source,
      Func<TSource, string> keySelector,
      Func<TSource, TValue> valueSelector,
      [CallerArgumentExpression(nameof(source))] string? sourceExpression = null,
      [CallerMemberName] string? callerMemberName = null)
    {
      // Presizes the dictionary when the count is known without enumerating; the source is
      // enumerated only once, in the loop below.
      var itemsByKeys = source.TryGetNonEnumeratedCount(out var sourceCount)
                          ? new Dictionary<string, TValue>(capacity: sourceCount)
                          : new Dictionary<string, TValue>();
      
      var duplicateKeys = new HashSet<string>();
      
      foreach (var item in source)
      {
        var key = keySelector(item);
        
        // Null or empty keys are skipped silently and are not counted as duplicates.
        if (key.IsNullOrEmpty())
        {
          continue;
        }

        // TryAdd keeps the first value for a key. With keys A, B, A, C, B the dictionary holds A,
        // B and C with their first values, and the trace lists "A, B".
        if (!itemsByKeys.TryAdd(key, valueSelector(item)))
        {
          duplicateKeys.Add(key);
        }
      }

      // Only build the sorted and formatted key list when duplicates were found.
      if (duplicateKeys.Count > 0)
      {
        // Duplicates are sorted before the list is cut to the cap, so the trace names the first
        // ten in sort order.
        var duplicateKeysJoined =
          string.Join(", ", duplicateKeys.OrderBy(x => x)
                                   .Take(DuplicateKeyDiagnosticsMaxKeyCount));

        // The message names the caller's argument expression and member, captured by the caller
        // attributes, along with the current ingredient id.
        NorrorelTracker.TrackTrace(NorrorelTrackCategory.General,
                                $"Duplicate keys detected while creating dictionary from '{sourceExpression}' in {nameof(ExecuteIngredientOverlayEquationHelper)}.{callerMemberName} for ingredient {_ingredientId}. " +
                                $"Keys: {duplicateKeysJoined}");
      }

      return itemsByKeys;
    }

    /// <summary>
    /// Example: new 5 and old 4 give a difference of 1 and a percent of 25. A null on either side
    /// gives null differences, and an old value of 0 gives infinity or NaN.
    /// </summary>
    private EquationResultAnalysis CalculateEquationResultAnalysis(int nutrientId, int unitSystemId, double? newValue, double? oldValue)
    {
      var result =
        new EquationResultAnalysis
              {
                NutrientId = nutrientId, UnitSystemId = unitSystemId, ValueNew = newValue, ValueOld = oldValue
              };
      result.DifferenceAbsolute = result.ValueNew - result.ValueOld;
      result.DifferencePercent = (result.DifferenceAbsolute / result.ValueOld) * 100;
      return result;
    }

    /// <summary>
    /// Runs synchronously through RunSync because the executor takes a plain delegate. It requests
    /// data for a single (ingredient id, site id) pair and adds the site overlay's analysis and the
    /// configured cross-reference tables.
    /// </summary>
    private MyFeedPrintInputData GetMyFeedPrintInputData()
    {
      var myFeedPrintInputData = new MyFeedPrintInputData();
      Norrorel.Framework.Helpers.AsyncHelpers.RunSync(async () =>
                           {
                             var siteId = _ingredientOverlay.SiteId;

                             var parameters = new List<Tuple<int, int>>()
                                              {
                                                new Tuple<int, int>(_ingredientId, siteId)
                                              };

                             // The API function is called with a new, empty Ingredient as its
                             // target, and the JSON in its result is deserialized into
                             // GetMyFeedPrintInputDataResult.
                             var getMyFeedPrintInputDataResult = (await _sharedBusinessServices.ExecuteFunction(
                                                                                                                ApiFunction.GetMyFeedPrintInputData,
                                                                                                                new Ingredient(),
                                                                                                                new GetMyFeedPrintInputDataArg(parameters)))
                                                                 .Result
                                                                 .Json
                                                                 .FromJson<GetMyFeedPrintInputDataResult>(); //Het bevat de SiteOrigin

                             myFeedPrintInputData.MyFeedPrintData = getMyFeedPrintInputDataResult.MyFeedPrintData;
                             myFeedPrintInputData.SiteOrigin = getMyFeedPrintInputDataResult.SiteOrigin;
                             // The analysis is read from the stored overlay, which is the caller's
                             // original, not the simulation clone.
                             myFeedPrintInputData.SiteOvlAnalysis = _ingredientOverlay?.Analysis;
                             // Each cross-reference table is loaded from the cache by its
                             // configured id, which must be set here.
                             myFeedPrintInputData.IngredientCrossReference =
                               await _sharedBusinessServices.DomainObjectCache
                                                            .Cache<CrossReferenceTable>(_myFeedPrintIngredientCrossReferenceId
                                                                                       .Value);
                             myFeedPrintInputData.OriginCrossReference =
                               await _sharedBusinessServices.DomainObjectCache
                                                            .Cache<CrossReferenceTable>(_myFeedPrintOriginCrossReferenceId
                                                                                       .Value);
                             myFeedPrintInputData.SiteCrossReference =
                               await _sharedBusinessServices.DomainObjectCache
                                                            .Cache<CrossReferenceTable>(_myFeedPrintSiteCrossReferenceId
                                                                                       .Value);
                             myFeedPrintInputData.InputNutrientCrossReference =
                               await _sharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(_myFeedPrintInputNutrientCrossReferenceId.Value);
                             myFeedPrintInputData.ResultNutrientCrossReference =
                               await _sharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(_myFeedPrintResultNutrientCrossReferenceId.Value);
                             // The site is loaded by the overlay's SiteId, the same id sent in the
                             // request tuple.
                             myFeedPrintInputData.Site =
                               await _sharedBusinessServices.DomainObjectCache.Cache<Site>(siteId);
                             myFeedPrintInputData.UnitSystem =
                               await _sharedBusinessServices.DomainObjectCache.Cache<UnitSystem>(_MyFeedPrintUnitSystemId.Value);
                           });
      return myFeedPrintInputData;
    }
  }
}
