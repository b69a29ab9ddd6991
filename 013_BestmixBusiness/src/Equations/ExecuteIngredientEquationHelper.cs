/*
 * Runs an ingredient equation script against an ingredient, an ingredient overlay, a lot or a
 * contract, and in simulation reports old and new values side by side. DoExecute resolves the
 * underlying ingredient and the analysis it should use, clones what a simulation must not change,
 * and loads the equation. It then builds unit-aware calculators and a script runtime, registers
 * executors for lookup tables, the SFR webservice, the public API and MyFeedPrint, runs the script
 * and recalculates display values. CreateResult then builds the comparison. The fields
 * _ingredientId, _ingredientOverlay and _isSiteOvlSelected are overwritten by every DoExecute
 * call, and the MyFeedPrint callbacks and the duplicate-key trace read them afterwards.
 */
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Ingredients;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.MyFeedPrint;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.FunctionArguments.MyFeedPrint;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Scripting.Common.RefLists;
using Bestmix.Domain.Scripting.IngredientEquation;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Bestmix.Domain.DomainObjectInterfaces;
using CoefficientSet = Bestmix.Domain.DomainObjects.CoefficientSet;
using Ingredient = Bestmix.Domain.DomainObjects.Ingredient;
using Parameter = Bestmix.Domain.DomainObjects.Parameter;
using ParameterValue = Bestmix.Domain.Blobs.ParameterValue;
using ScriptIngredient = Bestmix.Domain.Scripting.IngredientEquation.Ingredient;

namespace Bestmix.Business.Equations;

public class ExecuteIngredientEquationHelper
{
	private readonly IBestmixSharedBusinessServices _sharedBusinessServices;

	/// <summary>
	/// MyFeedPrint settings are copied once in the constructor, so later changes to the application
	/// settings are not seen by this instance. GetMyFeedPrintInputData reads the id fields with
	/// .Value, so they must hold values whenever that callback runs.
	/// </summary>
	private readonly bool _isMyFeedPrintConfigured;
	private readonly int? _myFeedPrintIngredientCrossReferenceId;
	private readonly int? _myFeedPrintOriginCrossReferenceId;
	private readonly int? _myFeedPrintSiteCrossReferenceId;
	private readonly int? _myFeedPrintInputNutrientCrossReferenceId;
	private readonly int? _myFeedPrintResultNutrientCrossReferenceId;
	private readonly int? _MyFeedPrintUnitSystemId;

	/// <summary>
	/// Per-run state set in DoExecute. The MyFeedPrint callbacks read it while the script runs, and
	/// SetIngredientSiteOvlForDebug may replace _ingredientOverlay during that run.
	/// </summary>
	private int _ingredientId;
	private bool _isSiteOvlSelected;
	private IngredientOverlay _ingredientOverlay;

	public ExecuteIngredientEquationHelper(IBestmixSharedBusinessServices sharedBusinessServices)
	{
		_sharedBusinessServices = sharedBusinessServices;

		var settings = _sharedBusinessServices.ApplicationSettings;
		_isMyFeedPrintConfigured = settings.IsMyFeedPrintConfigured;
		_myFeedPrintIngredientCrossReferenceId = settings.MyFeedPrintIngredientCrossReferenceId;
		_myFeedPrintOriginCrossReferenceId = settings.MyFeedPrintOriginCrossReferenceId;
		_myFeedPrintSiteCrossReferenceId = settings.MyFeedPrintSiteCrossReferenceId;
		_myFeedPrintInputNutrientCrossReferenceId = settings.MyFeedPrintInputNutrientCrossReferenceId;
		_myFeedPrintResultNutrientCrossReferenceId = settings.MyFeedPrintResultNutrientCrossReferenceId;
		_MyFeedPrintUnitSystemId = settings.MyFeedPrintUnitSystemId;
	}

	/// <summary>
	/// Passes the equation by id. DoExecute loads it only when the entity is not itself an
	/// Equation. Neither public overload passes isSiteOvlSelected, so it keeps its default of
	/// false.
	/// </summary>
	public async Task<EquationResultWrapper> Execute(IHasEquation entity, int? equationId, bool runsInEditor, bool simulation, bool runningInBatch = false)
	{
		return await DoExecute(entity, equationId, null, runsInEditor, simulation, runningInBatch: runningInBatch);
	}

	/// <summary>
	/// If equation is not an Equation instance, DoExecute falls back to the entity cast as
	/// Equation, and after that to no equation object at all.
	/// </summary>
	public async Task<EquationResultWrapper> Execute(IHasEquation entity, IDomainObject equation, bool runsInEditor, bool simulation, bool runningInBatch = false)
	{
		return await DoExecute(entity, null, equation, runsInEditor, simulation, runningInBatch: runningInBatch);
	}

	private async Task<EquationResultWrapper> DoExecute(
		IHasEquation entity, 
		int? equationId, 
		IDomainObject equationObj, 
		bool runsInEditor,
		bool simulation,
		bool isSiteOvlSelected = false,
		bool runningInBatch = false)
	{
		// This helper has no unit override. It refreshes the parameter visual values before the
		// run and again afterwards, whereas equationParameterValueHelper below uses the equation's
		// unit override.
		var parameterValueHelper = await ParameterValueHelperFactory.Create(_sharedBusinessServices);

		// An explicitly passed equation wins over an entity that is itself an Equation.
		var equation = (equationObj as Equation) ?? entity as Equation;
		bool isSimulationInEditor = runsInEditor && simulation;

		var ingredient = entity as Ingredient;
		var ingredientOverlay = entity as IngredientOverlay;
		_ingredientOverlay = ingredientOverlay;
		var procisionLot = entity as Lot;
		var contract = entity as Contract;

		// The value -1 means no site or customer. Only an overlay sets both. A lot sets only
		// siteId, and a contract or a plain ingredient leaves both at -1. Both values end up in
		// SetCustomValues on the script Ingredient object.
		int customerId = -1;
		int siteId = -1;
		if (ingredientOverlay != null)
		{
			// For an overlay, the script works on the base ingredient from the cache with the
			// overlay's most recent analysis attached. Last() throws when OverlayAnalysisValues is
			// empty.
			ingredient = await _sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(ingredientOverlay.IngredientId);

			ingredient.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);

			ingredient.Analysis = ingredientOverlay.OverlayAnalysisValues.Last().Analysis;

			siteId = ingredientOverlay.SiteId;
			customerId = ingredientOverlay.CustomerId;
		}
		else if (procisionLot != null)
		{
			// An ingredient lot takes its linked material, and a product lot gets a blank
			// Ingredient. Any other subtype throws before an analysis is attached.
			if (procisionLot.IsIngredient)
			{
				ingredient = await _sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(procisionLot.LinkedMaterialId);
			}
			else if (procisionLot.IsProduct)
			{
				ingredient = new Ingredient();
			}
			else
			{
				throw new NotImplementedException($"BestmixLotSubType {((IHasDomainSubType)procisionLot).DomainSubTypeName}");
			}

			ingredient.Analysis = procisionLot.OverlayAnalysisValues.Last().Analysis;
			siteId = procisionLot.SiteId ?? -1;
		}
		else if (contract != null)
		{
			ingredient = await _sharedBusinessServices.DomainObjectCache.Cache<Ingredient>(contract.IngredientId);

			ingredient.Analysis = contract.ContractOverlay.Analysis;
		}
		else if (ingredient == null && equation?.DebugEntityId != null)
		{
			var response = await _sharedBusinessServices.ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new Ingredient(),
				new FunctionArgument().WithIntList(new List<int>() { equation.DebugEntityId.Value }));

			ingredient = response.Result.Json.FromJson<List<Ingredient>>().FirstOrDefault();
		}

		if (ingredient == null)
		{
			return new IngredientEquationResultWrapper(EquationResult.Failed(BestmixToken.ErrMsg_EquationError));
		}

		_ingredientId = ingredient.Id;
		// The site-overlay flag is also true for every editor run, so the full MyFeedPrint
		// executor can be registered in the editor without a site overlay being present.
		_isSiteOvlSelected = ingredientOverlay is IngredientSiteOverlay || isSiteOvlSelected || runsInEditor;

		if (!ingredient.CoefficientValuesSet)
		{
			await new IngredientHelper(_sharedBusinessServices).SetIngredientCoefficientSet(ingredient);
		}

		// Analyse alle met 0 opvullen wanneer er maar bepaalde nutrienten zijn opgevuld
		var nutrientHelper = await AnalysisHelperFactory.Create(_sharedBusinessServices);
		nutrientHelper.FillMissingNutrients(ingredient.Analysis);

		// This picks the baseline that CreateResult compares against. In a batch run the clone is
		// made here, so oldIngredient stays unchanged while ingredient is not cloned again below.
		// Outside a batch both names point to the same object. In a simulation ingredient is then
		// replaced by a clone, and without simulation the script changes the original directly.
		var oldIngredient = runningInBatch ? ingredient.Clone() : ingredient;

		if (simulation)
		{
			if (!runningInBatch)
			{
				ingredient = ingredient.Clone();
			}

			if (ingredientOverlay != null)
			{
				ingredientOverlay = ingredientOverlay.Clone();
				ingredient.Analysis = ingredientOverlay.OverlayAnalysisValues.Last().Analysis;
			}
			else if (procisionLot != null)
			{
				// overlaying BLOB'S van procision lot
				procisionLot = procisionLot.Clone();
				ingredient.Analysis = procisionLot.OverlayAnalysisValues.Last().Analysis;
			}
			else if (contract != null)
			{
				contract = contract.Clone();
				ingredient.Analysis = contract.ContractOverlay.Analysis;
			}
		}

		// The equation is loaded only when neither argument supplied one. FirstOrDefault yields
		// null when the id matches nothing.
		if (equation == null && equationId != null)
		{
			var response = await _sharedBusinessServices.ExecuteFunction(NorrorelApiFunction.BatchGetByIds, new Equation(), 
				new FunctionArgument().WithIntList(new List<int>() { equationId.Value }).WithBool(true));
			equation = response.Result.Json.FromJson<List<Equation>>().FirstOrDefault();
		}

		if (!_sharedBusinessServices.Context.Permissions.IsPermittedBySubscription(equation))
		{
			// No valid subscription
			return new IngredientEquationResultWrapper(EquationResult.Failed(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute));
		}

		// The first non-null of overlay, lot, contract or ingredient becomes the analysis source.
		// Script reads and writes on analysis values therefore go to that object's analysis, which
		// at this point is the same instance as ingredient.Analysis.
		var calculator = (ingredientOverlay ?? (IHasAnalysis)procisionLot ?? contract) ?? ingredient.Cast<IHasAnalysis>();
		// The analysis calculator, the unit converter and the parameter helper all use the
		// equation's unit system. CreateResult later reports in the data set's unit system
		// instead.
		var analysisCalculatorEquation = await AnalysisCalculatorFactory.BuildAnalysisCalculator(calculator, _sharedBusinessServices, equation.UnitSystemId);
		var unitConverterEquation = await UnitConverterFactory.BuildUnitCoefficientConverter(_sharedBusinessServices, equation.UnitSystemId);
		var equationParameterValueHelper = await ParameterValueHelperFactory.Create(_sharedBusinessServices, ParameterUnitOverride.CreateForEquation(equation));
		var parameterCalculator = await ParameterCalculatorFactory.BuildParameterCalculator(ingredient.ParameterValues, _sharedBusinessServices, equationParameterValueHelper);

		// In the editor, fixed nutrient expressions and display values are computed before the
		// script runs, so the script and its log see derived values.
		if (runsInEditor)
		{
			var nec = new NutrientExpressionsCalculator(analysisCalculatorEquation.NutrientsById);
			nec.CalculateFixedExpressions(analysisCalculatorEquation, true);
			analysisCalculatorEquation.CalculateAnalysisDisplayValues();
		}

		// Converterfactory
		var converterFactory = new ScriptValueConverterFactory(analysisCalculatorEquation, true,
			null, null, null, parameterCalculator, unitConverterEquation, null, null);

		var executeEquationHelper = new ExecuteEquationHelper(_sharedBusinessServices, isSimulationInEditor);
			
		// Initialize runtime with InitializeScript
		var runtimeAndEquation = (await executeEquationHelper.CreateNorrorelScriptDynamicRuntime(BestmixDomainType.Ingredient, equation, converterFactory, runsInEditor, 
			ingredient.GetMappedDomainType().Name))!;
		var dr = runtimeAndEquation.Item1;
		equation = runtimeAndEquation.Item2;

		// Add nice things
		executeEquationHelper.AddEquationLookupTableExecutor(dr, ingredient.ParameterValues, parameterCalculator, (nutrientId, constraintType, constraintField, value) =>
		{
			if (constraintField == BestmixNutrientConstraintProperty.Value)
			{
				if (constraintType == BestmixFormulaNutrientValueType.OnProduct || constraintType == BestmixFormulaNutrientValueType.OnDM)
				{
					value = analysisCalculatorEquation.UnitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(value as double?, nutrientId, true);
					var converter = converterFactory.Get(typeof(IAnalysisValueScriptConverter)) as AnalysisValueScriptConverter;
					if (dr.IsLoggingEnabled)
					{
						var oldValue = converter.ConvertGet(new AnalysisValue() { NutrientId = nutrientId }, constraintType.Name, value as double?, null);
						dr.AppendToOutputLog($"> Analysis.{constraintType.Name.Replace("DM", "DryMatter")}(\"{analysisCalculatorEquation.NutrientsById[nutrientId].Code}\") was set to {value as double?} (oldvalue: '{oldValue}').");
					}
					converter.ConvertSet(new AnalysisValue() { NutrientId = nutrientId }, constraintType.Name, value as double?, dr.AppendToOutputLog);
				}
			}
		});

		// Maps the normalized code to the id of each quantitative nutrient, for the SFR and
		// public-API executors. When two nutrients normalize to the same code the first one is
		// kept and the duplicate is traced.
		var nutrients = CreateDictionaryWithoutDuplicateKeys(
		                    _sharedBusinessServices.ListObjectCache.Get<ListNutrient>().Where(x => x.IsQuantitative),
		                    x => x.Code.NormalizeCode(),
		                    x => x.Id);

		// Sfr: ingredients die in een sfr compositieformule gebruikt worden
		executeEquationHelper.AddEquationSfrWebserviceExecutor(dr, ingredient, nutrients, analysisCalculatorEquation, (nutrientId, value) =>
		{
			var converter = converterFactory.Get(typeof(IAnalysisValueScriptConverter)) as AnalysisValueScriptConverter;
			if (dr.IsLoggingEnabled)
			{
				var oldValue = converter.ConvertGet(new AnalysisValue() { NutrientId = nutrientId }, BestmixFormulaNutrientValueType.OnProduct.Name, value as double?, null);
				dr.AppendToOutputLog($"> Analysis.{BestmixFormulaNutrientValueType.OnProduct.Name.Replace("DM", "DryMatter")}(\"{analysisCalculatorEquation.NutrientsById[nutrientId].Code}\") was set to {value as double?} (oldvalue: '{oldValue}').");
			}
			converter.ConvertSet(new AnalysisValue() { NutrientId = nutrientId }, BestmixFormulaNutrientValueType.OnProduct.Name, value as double?, dr.AppendToOutputLog);
		});

		// PUBLIC API
		executeEquationHelper.AddMyPublicApiExecutor(dr, ingredient, ingredientOverlay, equation.UnitSystem, analysisCalculatorEquation, dr.IsLoggingEnabled, nutrients, (nutrientId, value) =>
		{
			var converter = converterFactory.Get(typeof(IAnalysisValueScriptConverter)) as AnalysisValueScriptConverter;
			if (dr.IsLoggingEnabled)
			{
				var oldValue = converter.ConvertGet(new AnalysisValue() { NutrientId = nutrientId }, BestmixFormulaNutrientValueType.OnProduct.Name, value as double?, null);
				dr.AppendToOutputLog($"> Analysis.{BestmixFormulaNutrientValueType.OnProduct.Name.Replace("DM", "DryMatter")}(\"{analysisCalculatorEquation.NutrientsById[nutrientId].Code}\") was set to {value as double?} (oldvalue: '{oldValue}').");
			}
			converter.ConvertSet(new AnalysisValue() { NutrientId = nutrientId }, BestmixFormulaNutrientValueType.OnProduct.Name, value as double?, dr.AppendToOutputLog);
		});

		// Only a configured MyFeedPrint with the site flag set gets the data loader and the debug
		// overlay setter as callbacks. Otherwise the executor is registered with the flag alone.
		if (_isMyFeedPrintConfigured && _isSiteOvlSelected)
		{
			executeEquationHelper.AddMyFeedPrintExecutor(dr, _isSiteOvlSelected, isSimulationInEditor, runsInEditor, ingredient, GetMyFeedPrintInputData, SetIngredientSiteOvlForDebug);
		}
		else
		{
			executeEquationHelper.AddMyFeedPrintExecutor(dr, _isSiteOvlSelected);
		}

		// These stay null except in an editor simulation, so the runtime then gets no coefficient
		// sets and no code-to-id index maps.
		IEnumerable<CoefficientSet> coefficientSets = null;
		Dictionary<string, string> indexMapNutrients = null;
		Dictionary<string, string> indexMapCoefficients = null;
		Dictionary<string, string> indexMapParameters = null;

		var parameters = await _sharedBusinessServices.DomainObjectCache.Cache<Parameter>();

		if (isSimulationInEditor)
		{
			coefficientSets = await _sharedBusinessServices.DomainObjectCache.Cache<CoefficientSet>();

			var nuts = await _sharedBusinessServices.DomainObjectCache.Cache<Nutrient>();
			var coeffs = await _sharedBusinessServices.DomainObjectCache.Cache<Coefficient>();

			// Derde mogelijkheid: mapping maken;
			indexMapNutrients = CreateDictionaryWithoutDuplicateKeys(nuts, x => x.EquationCode, x => x.Id.ToString(),
			                                                         "nutrients");

			indexMapCoefficients = CreateDictionaryWithoutDuplicateKeys(coeffs, x => x.EquationCode, x => x.Id.ToString(),
			                                                            "coefficients");

			indexMapParameters = CreateDictionaryWithoutDuplicateKeys(parameters, x => x.EquationCode, x => x.Id.ToString(),
			                                                          "parameters");
		}

		dr.AddReferenceList<CoefficientSets, CoefficientSet>("CoefficientSets", coefficientSets?.ToList());

		// Tweede mogelijkheid: mapping zetten voor collecties
		dr.SetIndexMapForCollectionType<AnalysisValueCollection>(indexMapNutrients);
		dr.SetIndexMapForCollectionType<CoefficientValueCollection>(indexMapCoefficients);
		dr.SetIndexMapForCollectionType<ParameterValueCollection>(indexMapParameters);
		// A missing parameter row is created through the equation-aware helper. A missing analysis
		// row takes its key as a nutrient id, so int.Parse throws for a key that is not numeric,
		// such as an unmapped code.
		dr.SetMissingRowAdderForCollectionType<ParameterValueCollection>((coll, key) =>
			executeEquationHelper.AddParameterValue(equationParameterValueHelper, (ParameterValueCollection)coll, key));
		dr.SetMissingRowAdderForCollectionType<AnalysisValueCollection>((coll, key) =>
		{
			var nutrientId = int.Parse(key);
			var item = new AnalysisValue() { NutrientId = nutrientId };
			coll.Add(item);
			return item;
		});

		// Objecten toevoegen
		dr.AddObject<ScriptIngredient>("Ingredient", ingredient).SetCustomValues(siteId, customerId);

		// ReferenceLists toevoegen
		var fieldListItems = parameters.Where(x => x.IsFieldList);
		dr.AddFieldListItemsReferenceList<ParameterFieldLists, Parameter>("ParameterFieldListItems", fieldListItems?.ToList());

		// EQUATION
		EquationResult result;
		// The script run is wrapped in a tracked dependency so its duration is recorded. The
		// result from ExecuteEquation is kept as it is, whether it succeeded or failed.
		using (var depEquation = NorrorelTracker.StartDependency(NorrorelTrackDependencyType.General, "executeEquationHelper"))
		{
			result = executeEquationHelper.ExecuteEquation(equation, dr);
		}

		// Display values are recomputed on the ingredient without a unit system, because
		// CreateResult reads the on-product and dry-matter display values.
		var analysisCalculatorNoUnits = await AnalysisCalculatorFactory.BuildAnalysisCalculator(ingredient, _sharedBusinessServices);
		analysisCalculatorNoUnits.CalculateAnalysisDisplayValues();

		// Bereken de parameters opnieuw
		ingredient.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);
		oldIngredient.ParameterValues.ForEach(parameterValueHelper.CalculateAndSetVisualValues);

		// Generenate result
		var equationResultWrapper = new IngredientEquationResultWrapper(result);

		// bij debuggen, dan klappen de lists open in DBG
		equationResultWrapper.Log = dr.OutputLog;

		// Alleen applyen wanneer wordt getoond in result..
		if (simulation)
		{
			CreateResult(oldIngredient, ingredient, oldIngredient.ParameterValues, ingredient.ParameterValues, equationResultWrapper);
		}

		return equationResultWrapper;
	}

	/// <summary>
	/// Builds the old-versus-new lists for the result wrapper. Analysis values are paired by
	/// nutrient id with an inner join, so a nutrient present on only one side is left out, and a
	/// repeated id produces one pair per match. Parameters are paired by domain key.
	/// </summary>
	private void CreateResult(
		IHasAnalysis hasAnalysisFullOriginal,
		IHasAnalysis hasAnalysisFull,
		ParameterValueCollection originalParameterValues,
		ParameterValueCollection currentParameterValues,
		IngredientEquationResultWrapper equationResultWrapper)
	{
		var data = new WorkingDataSet(_sharedBusinessServices.Context);

		// Vultal met de UnitSystemId van de data; De equation maakt niets meer uit. 
		// Kan een nutrient niet geconverteerd worden, wordt dit aan de gebruiker getoond.

		var unitSystemId = data.UnitSystemId.GetValueOrDefault();

		equationResultWrapper.AnalysisOnProduct = new List<EquationResultAnalysis>();
		equationResultWrapper.AnalysisOnDryMatter = new List<EquationResultAnalysis>();

		hasAnalysisFull.Analysis.Join(hasAnalysisFullOriginal.Analysis, analysis => analysis.NutrientId, analysisOriginal => analysisOriginal.NutrientId, (analysis, analysisOriginal) => new { analysis, analysisOriginal })
			.ForEach(x =>
			{
				var result = CalculateEquationResultAnalysis(x.analysis.NutrientId, unitSystemId, x.analysis.DisplayValueOnProduct.Value, x.analysisOriginal.DisplayValueOnProduct.Value);
				equationResultWrapper.AnalysisOnProduct.Add(result);

				result = CalculateEquationResultAnalysis(x.analysis.NutrientId, unitSystemId, x.analysis.DisplayValueOnDryMatter.Value, x.analysisOriginal.DisplayValueOnDryMatter.Value);
				equationResultWrapper.AnalysisOnDryMatter.Add(result);
			});

		equationResultWrapper.ParameterValues = new List<EquationResultParameter>();
			
		foreach (var parameterValue in currentParameterValues)
		{
			// A parameter added during the run has no original, so its previous value is null and
			// it counts as different unless its serialized value is also null.
			var originalParameterValue = originalParameterValues.GetByDomainKey(parameterValue.DomainKey);

			equationResultWrapper.ParameterValues.Add(CalculateEquationResultParameter(originalParameterValue, parameterValue));
		}
	}

	/// <summary>
	/// A parameter counts as different when its serialized visual value changed. For Numeric and
	/// Price types the numeric change is also computed. For example, a previous value of 10 and a
	/// current value of 12 give an absolute difference of 2 and 20 percent. A null side leaves both
	/// differences null. A previous value of 0 makes the percentage a double division by zero,
	/// which gives Infinity, or NaN when the difference is also 0.
	/// </summary>
	private EquationResultParameter CalculateEquationResultParameter(ParameterValue previous, ParameterValue current)
	{
		var result = new EquationResultParameter()
		{
			ParameterId = current.ParameterId,
			SerializedPreviousValue = previous?.SerializedVisualValue,
			SerializedValue = current.SerializedVisualValue,
			SerializedTargetValue = current.TargetSerializedVisualValue,
			SerializedMinimumValue = current.MinimumSerializedVisualValue,
			SerializedMaximumValue = current.MaximumSerializedVisualValue
		};

		if (result.SerializedPreviousValue != result.SerializedValue)
		{
			result.IsDifferent = true;
		}

		if (current.DataTypeName == NorrorelDataType.Numeric.Name || current.DataTypeName == NorrorelDataType.Price.Name)
		{
			result.DifferenceAbsolute = result.Value.ToNullableDouble() - result.PreviousValue.ToNullableDouble();
			result.DifferencePercent = result.DifferenceAbsolute / result.PreviousValue.ToNullableDouble() * 100;
		}

		return result;
	}

	/// <summary>
	/// Keeps the first value for each key, collects the keys that were rejected, and traces up to
	/// ten of them in sorted order as a warning; the dictionary is still returned. It is pre-sized
	/// only when the count is known without enumerating. CallerArgumentExpression supplies the
	/// source expression text unless the caller passes a label explicitly.
	/// </summary>
	private Dictionary<string, TValue> CreateDictionaryWithoutDuplicateKeys<TSource, TValue>(
		IEnumerable<TSource> source,
		Func<TSource, string> keySelector,
		Func<TSource, TValue> valueSelector,
		[CallerArgumentExpression(nameof(source))] string sourceExpression = null,
		[CallerMemberName] string callerMemberName = null)
	{
		var size = source.TryGetNonEnumeratedCount(out var count) ? count : 0;

		var items = new Dictionary<string, TValue>(size);
		var duplicates = new HashSet<string>();

		foreach (var s in source)
		{
			var key = keySelector(s);
			var value = valueSelector(s);

			if (!items.TryAdd(key, value))
			{
				duplicates.Add(key);
			}
		}

		if (duplicates.Count > 0)
		{
			var topDuplicates = string.Join(", ", duplicates.OrderBy(x => x).Take(10));

			NorrorelTracker.TrackTrace(
				NorrorelTrackCategory.Exception,
				$"Duplicate keys detected while creating dictionary from '{sourceExpression}' in {nameof(ExecuteIngredientEquationHelper)}.{callerMemberName} for ingredient {_ingredientId}. Keys: {topDuplicates}",
				severity: NorrorelTrackSeverity.Warning);
		}

		return items;
	}

	/// <summary>
	/// For example, an old value of 4 and a new value of 5 give a difference of 1 and 25 percent.
	/// An old value of 0 gives 0 percent instead of a division. A null on either side makes the
	/// difference null, and the percentage is then null too.
	/// </summary>
	private EquationResultAnalysis CalculateEquationResultAnalysis(int nutrientId, int unitSystemId, double? newValue, double? oldValue)
	{
		var result = new EquationResultAnalysis()
		{
			NutrientId = nutrientId,
			UnitSystemId = unitSystemId,
			ValueNew = newValue,
			ValueOld = oldValue,
		};

		result.DifferenceAbsolute = result.ValueNew - result.ValueOld;
		result.DifferencePercent = result.ValueOld == 0 ? 0 : result.DifferenceAbsolute / result.ValueOld * 100;

		return result;
	}

	/// <summary>
	/// Without an overlay this returns null, whether the overlay is the one set by DoExecute or one
	/// loaded by the debug setter. Otherwise it blocks on RunSync while it queries the API for the
	/// (ingredient, site) pair and loads the configured cross-reference tables, the site and the
	/// unit system. The site overlay analysis is the overlay's MergedAnalysis.
	/// </summary>
	private MyFeedPrintInputData GetMyFeedPrintInputData()
	{
		if (_ingredientOverlay == null)
		{
			return null;
		}

		var result = new MyFeedPrintInputData();
		Norrorel.Framework.Helpers.AsyncHelpers.RunSync(async () =>
		{
			var siteId = _ingredientOverlay.SiteId;

			List<Tuple<int, int>> list = new List<Tuple<int, int>> { new (_ingredientId, siteId) };
			var response = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetMyFeedPrintInputData, new Ingredient(), new GetMyFeedPrintInputDataArg(list));
			var data = response.Result.Json.FromJson<GetMyFeedPrintInputDataResult>();

			result.MyFeedPrintData = data.MyFeedPrintData;
			result.SiteOrigin = data.SiteOrigin;
			result.SiteOvlAnalysis = _ingredientOverlay.MergedAnalysis;

			result.IngredientCrossReference = await _sharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(_myFeedPrintIngredientCrossReferenceId!.Value, true);

			result.OriginCrossReference = await _sharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(_myFeedPrintOriginCrossReferenceId!.Value, true);

			result.SiteCrossReference = await _sharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(_myFeedPrintSiteCrossReferenceId!.Value, true);

			result.InputNutrientCrossReference = await _sharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(_myFeedPrintInputNutrientCrossReferenceId!.Value, true);

			result.ResultNutrientCrossReference = await _sharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(_myFeedPrintResultNutrientCrossReferenceId!.Value, true);

			result.Site = await _sharedBusinessServices.DomainObjectCache.Cache<Site>(siteId, true);

			result.UnitSystem = await _sharedBusinessServices.DomainObjectCache.Cache<UnitSystem>(_MyFeedPrintUnitSystemId!.Value, true);
		});

		return result;
	}

	/// <summary>
	/// On success this replaces _ingredientOverlay with the site overlay loaded for debugging, so a
	/// later GetMyFeedPrintInputData call uses its site and merged analysis. On failure it keeps
	/// the current overlay and returns false.
	/// </summary>
	private bool SetIngredientSiteOvlForDebug(string siteCodeForDebug)
	{
		bool isSuccess = true;

		Norrorel.Framework.Helpers.AsyncHelpers.RunSync(async () =>
		{
			var functionArguments = new FunctionArgument().WithString(siteCodeForDebug).WithInt(_ingredientId);
			var functionResponse = await _sharedBusinessServices.ExecuteFunction(ApiFunction.GetIngredientSiteOvlForDebug, new IngredientSiteOverlay(), functionArguments);
			if (!functionResponse.Success)
			{
				isSuccess = false;
				return;
			}

			_ingredientOverlay = functionResponse.Result.Json.FromJson<IngredientSiteOverlay>();
		});

		return isSuccess;
	}
}
