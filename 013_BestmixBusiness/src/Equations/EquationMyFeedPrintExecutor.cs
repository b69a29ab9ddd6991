using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.MyFeedPrint;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.MyFeedPrint;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Equations;
using Newtonsoft.Json.Linq;
using JetBrains.Annotations;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace Bestmix.Business.Equations
{
	/// <summary>
	/// Runs the environmental-footprint request for one ingredient and writes the returned values
	/// into both the ingredient analysis and the site analysis. Outside the editor every failure is
	/// thrown as a NorrorelException. In the editor a failure only sets _executionFailed, so every
	/// later step checks that flag and returns early.
	/// </summary>
	public class EquationMyFeedPrintExecutor : NorrorelScriptFunctionExecutor, IEquationMyFeedPrintExecutor
	{
		private readonly bool _isLoggingEnabled;
		private readonly bool _runsInEditor;
		private readonly ApplicationSettings _applicationSettings;
		private readonly bool _isSiteOvlSelected;
		private readonly Ingredient _ingredient;
		private readonly Func<MyFeedPrintInputData> _getMyFeedPrintInputData;
		private readonly Func<string, bool> _setIngredientSiteOvlForDebug;
		private readonly IMyFeedPrintHelper _myFeedPrintHelper;
		private readonly List<string> _errorMessages;
		private bool _executionFailed;
		private MyFeedPrintData _myFeedPrintData;
		private Site _site;
		private AnalysisValueCollection _SiteOvlAnalysis;
		private IngredientSiteOrigin _siteOrigin;
		private string _ingredientCrossReferenceCode;
		private Dictionary<int, string> _ingredientRelationsDic;
		private string _originCrossReferenceCode;
		private Dictionary<int, string> _originRelationsDic;
		private string _siteCrossReferenceCode;
		private Dictionary<int, string> _siteRelationsDic;
		private string _inputNutrientCrossReferenceCode;
		private Dictionary<string, int?> _inputNutrientRelationsDic;
		private Dictionary<string, int?> _resultNutrientRelationsDic;
		private UnitSystem _myFeedPrintUnitSystem;
		private Dictionary<int, AnalysisValue> _ovlAnalysisValuesById;
		private Dictionary<int, AnalysisValue> _ingredientAnalysisValuesById;
		private readonly bool _canExecuteEquation;
		private MyFeedPrintQueryParameters _queryParameters;

		/// <summary>
		/// Script method to execute MyFeedPrint API calls
		/// </summary>
		/// <param name="applicationSettings">The ApplicationSetting contains only the system settings, it's used for MyFeedPrint check.</param>
		/// <param name="isSiteOvlSelected">Determines if the formula contains an ingredient with a selected site of origin.</param>
		[UsedImplicitly]
		public EquationMyFeedPrintExecutor([NotNull] ApplicationSettings applicationSettings, bool isSiteOvlSelected)
		{
			// This constructor leaves _canExecuteEquation false, so ExecuteMyFeedPrintAPI returns
			// false at once without touching the helper, the ingredient or the delegates, which
			// stay null here.
			_applicationSettings = applicationSettings;
			_isSiteOvlSelected = isSiteOvlSelected;
			// The next constructor with parameters contains the used properties in the function
			_canExecuteEquation = false;
		}

		/// <summary>
		/// Script method to execute MyFeedPrint API calls
		/// </summary>
		/// <param name="ingredient">The ingredient, to with the product equation is attached.</param>
		/// <param name="applicationSettings">The ApplicationSetting contains only the system settings, it's used for MyFeedPrint check.</param>
		/// <param name="isSiteOvlSelected">Determines if the formula contains an ingredient with a selected site of origin.</param>
		/// <param name="runsInEditor">Determines whether this function is executed in the editor or not.</param>
		/// <param name="getMyFeedPrintInputData">Function to load the input data that passed to the MyFeedPrintHelper.</param>
		/// <param name="setIngredientSiteOvlForDebug">Function to set the site for debugging purposes. The site is required for the MyFeedPrint.</param>
		/// <param name="myFeedPrintHelper">Service to load DTO for MyFeedPrintAPI call</param>
		/// <param name="isLoggingEnabled">Determines whether to log silent status messages.</param>
		public EquationMyFeedPrintExecutor(
			[NotNull] ApplicationSettings applicationSettings,
			bool isSiteOvlSelected,
			[NotNull] IMyFeedPrintHelper myFeedPrintHelper,
			bool isLoggingEnabled,
			bool runsInEditor,
			[NotNull] Ingredient ingredient,
			[NotNull] Func<MyFeedPrintInputData> getMyFeedPrintInputData,
			[NotNull] Func<string, bool> setIngredientSiteOvlForDebug
			)
			: this(applicationSettings, isSiteOvlSelected)
		{
			// Only this constructor sets up the state that ExecuteMyFeedPrintAPI needs, including
			// the error list and the failure flag.
			_canExecuteEquation = true;
			_getMyFeedPrintInputData = getMyFeedPrintInputData;
			_setIngredientSiteOvlForDebug = setIngredientSiteOvlForDebug;
			_myFeedPrintHelper = myFeedPrintHelper;
			_isLoggingEnabled = isLoggingEnabled;
			_runsInEditor = runsInEditor;
			_ingredient = ingredient;
			_errorMessages = new List<string>();
			_executionFailed = false;
		}
		
		/// <summary>
		/// Takes the passed product, the nutrient, the cross reference, the site ovl and the myfeedprint connectionString string.
		/// Calls the API with the required data and gathers the result from the API.
		/// If the response was filled successfully, than the gathered data shall be mapped to a new analysis value and returned.
		/// Otherwise it throws an exception and mentions the bad request.
		/// </summary>
		/// <param name="siteCodeForDebug">Site code, that is used only if running in the editor because dataContext.InputObject is not an Ingredient</param>
		/// <returns>True if the MyFeedPrint request was successful, otherwise False</returns>
		/// <exception cref="NorrorelException">Error occurred during MyFeedPrint API call, exception is set as innerException</exception>
		[PublicAPI]
		[return: UsedImplicitly]
		public bool ExecuteMyFeedPrintAPI([CanBeNull] string siteCodeForDebug)
		{
			// Without the full constructor the delegates and the helper are null, so nothing else
			// may run.
			if (!_canExecuteEquation)
			{
				return false;
			}

			// In the editor these checks do not throw, so the calls below still run. Each of them
			// returns early once _executionFailed is set.
			CheckIsMyFeedPrintConfigured();

			// The input data loaded by different ways on the backend and frontend 
			if (_runsInEditor)
			{
				GetMyFeedPrintData(siteCodeForDebug);
			}
			else
			{
				GetMyFeedPrintData(null);
			}

			// Each check throws or marks failure on its own, so only the first group of missing
			// mappings is reported at a time. The order also matters: the site and origin checks
			// read _site and _siteOrigin, which CheckRequiredParameters has already required to be
			// present.
			CheckRequiredParameters();
			CheckIngredientCrossReferences();
			CheckSiteCrossReferences();
			CheckOriginCrossReferences();
			CheckInputNutrientCrossReferences();

			// Returns true even when an editor run stopped early on a warning. Failure then shows
			// only in the output log.
			ExecuteMethod();

			return true;
		}

		private void CheckIsMyFeedPrintConfigured()
		{
			if (!_applicationSettings.IsMyFeedPrintConfigured)
			{
				ThrowScriptingMyFeedPrintError(MyFeedPrintCode.Warning, MyFeedPrintCode.Msg_MyFeedPrintNotConfigured);
			}

			if (!_isSiteOvlSelected)
			{
				ThrowScriptingMyFeedPrintError(MyFeedPrintCode.Warning, MyFeedPrintCode.Msg_NoSiteOvlSelected);
			}
		}

		private void GetMyFeedPrintData(string siteCodeForDebug)
		{
			if (_executionFailed)
			{
				return;
			}

			// The input data is loaded once per executor. Later calls reuse the cached cross
			// references and only rebuild the nutrient lookups below.
			if (_myFeedPrintData == null)
			{
				// A debug site is set only when a code is passed, which happens only in the
				// editor. A false return means the code did not resolve to a site.
				if (siteCodeForDebug != null && !_setIngredientSiteOvlForDebug(siteCodeForDebug))
				{
					ThrowScriptingMyFeedPrintError(MyFeedPrintCode.Warning, MyFeedPrintCode.Msg_NoSiteForDebugSelected);
				}

				var myFeedPrintInputData = _getMyFeedPrintInputData();

				// A null result stops all later steps without a message.
				if (myFeedPrintInputData == null)
				{
					_executionFailed = true;
					return;
				}

				_myFeedPrintData = myFeedPrintInputData.MyFeedPrintData;
				_site = myFeedPrintInputData.Site;
				_SiteOvlAnalysis = myFeedPrintInputData.SiteOvlAnalysis;
				_siteOrigin = myFeedPrintInputData.SiteOrigin;

				_ingredientCrossReferenceCode = myFeedPrintInputData.IngredientCrossReference.Code;
				_ingredientRelationsDic = CreateCrossReferenceByIdDic(myFeedPrintInputData.IngredientCrossReference);

				_originCrossReferenceCode = myFeedPrintInputData.OriginCrossReference.Code;
				_originRelationsDic = CreateCrossReferenceByIdDic(myFeedPrintInputData.OriginCrossReference);
				
				_siteCrossReferenceCode = myFeedPrintInputData.SiteCrossReference.Code;
				_siteRelationsDic = CreateCrossReferenceByIdDic(myFeedPrintInputData.SiteCrossReference);

				_inputNutrientCrossReferenceCode = myFeedPrintInputData.InputNutrientCrossReference.Code;
				// Input nutrients are keyed by the service's code, such as "truck_distance".
				// Ingredient, site and origin tables are keyed by entity id instead.
				_inputNutrientRelationsDic = CreateCrossReferenceByCodeDic(myFeedPrintInputData.InputNutrientCrossReference);
				_resultNutrientRelationsDic = CreateCrossReferenceByCodeDic(myFeedPrintInputData.ResultNutrientCrossReference);

				_myFeedPrintUnitSystem = myFeedPrintInputData.UnitSystem;
			}

			//Can't be done in constructor, because the site analysis is null at first
			_ovlAnalysisValuesById = _SiteOvlAnalysis?.ToDictionary(x => x.NutrientId);
			// Both lookups assume one analysis value per NutrientId. ToDictionary throws on a
			// duplicate.
			_ingredientAnalysisValuesById = _ingredient.Analysis.ToDictionary(x => x.NutrientId);
		}

		private void CheckRequiredParameters()
		{
			if (_executionFailed)
			{
				return;
			}

			if (_ingredient == null || _SiteOvlAnalysis == null || _site == null || _siteOrigin == null)
			{
				// Only the configuration message is reported here. It does not say which of the
				// four objects is missing.
				_errorMessages.Add(MyFeedPrintCode.Msg_MyFeedPrintNotConfigured);
			}

			ThrowAggregatedWarnings();
		}

		private void CheckIngredientCrossReferences() 
		{
			if (_executionFailed)
			{
				return;
			}

			// The ingredient must map to a service code, because that code becomes BestmixCode in
			// the request.
			if (!_ingredientRelationsDic.ContainsKey(_ingredient.Id))
			{
				_errorMessages.Add(MyFeedPrintCode.Msg_CrossReferenceIngredientMissing(_ingredientCrossReferenceCode, _ingredient.Code));
			}

			ThrowAggregatedWarnings();
		}

		private void CheckSiteCrossReferences() 
		{
			if (_executionFailed)
			{
				return;
			}

			if (!_siteRelationsDic.ContainsKey(_site.Id))
			{
				_errorMessages.Add(MyFeedPrintCode.Msg_CrossReferenceSiteMissing(_siteCrossReferenceCode, _site.Code));
			}

			ThrowAggregatedWarnings();
		}

		private void CheckOriginCrossReferences()
		{
			if (_executionFailed)
			{
				return;
			}

			// Check origins that are not defined in the cross reference
			foreach (var originId in _siteOrigin.OriginValues.Select(x => x.OriginId).Distinct().Where(x => !_originRelationsDic.ContainsKey(x)))
			{
				// The origin code is only used in the message and may be null if the Origin object
				// is not loaded.
				var originCode = _siteOrigin.OriginValues.FirstOrDefault(x => x.OriginId == originId)?.Origin?.Code;
				_errorMessages.Add(MyFeedPrintCode.Msg_CrossReferenceOriginMissing(_originCrossReferenceCode, originCode));
			}

			ThrowAggregatedWarnings();
		}

		private void CheckInputNutrientCrossReferences() 
		{
			if (_executionFailed)
			{
				return;
			}

			// Check nutrients that are not defined in the cross reference
			foreach (var nutrientCode in MyFeedPrintInputNutrient.InputNutrientNames)
			{
				if (!_inputNutrientRelationsDic.ContainsKey(nutrientCode))
				{
					_errorMessages.Add(MyFeedPrintCode.Msg_CrossReferenceNutrientMissing(_inputNutrientCrossReferenceCode, nutrientCode));
				}
			}

			ThrowAggregatedWarnings();
		}

		private void ExecuteMethod()
		{
			if (_executionFailed)
			{
				return;
			}

			SilentLog("MyFeedPrint started");

			try
			{
				// Distances are read only from the site analysis, not the ingredient. A missing
				// value gives null, and ApplyFactor passes that null on.
				var bargeDistanceAv = _ovlAnalysisValuesById.GetValueForKey(_inputNutrientRelationsDic["barge_distance"].Value);
				var seaShipDistanceAv = _ovlAnalysisValuesById.GetValueForKey(_inputNutrientRelationsDic["sea_ship_distance"].Value);
				var trainDistanceAv = _ovlAnalysisValuesById.GetValueForKey(_inputNutrientRelationsDic["train_distance"].Value);
				var truckDistanceAv = _ovlAnalysisValuesById.GetValueForKey(_inputNutrientRelationsDic["truck_distance"].Value);

				//Ovl first if dry matter is missing from the ingredient
				var dryMatterAv = _ovlAnalysisValuesById.GetValueForKey(_applicationSettings.SystemNutrientDryMatterId!.Value);
				dryMatterAv ??= _ingredientAnalysisValuesById.GetValueForKey(_applicationSettings.SystemNutrientDryMatterId!.Value);

				// Dry matter is rounded to a whole number after conversion, for example 88.5
				// becomes 89 and -0.5 becomes -1.
				_queryParameters = new MyFeedPrintQueryParameters()
				{
					BestmixCode = _ingredientRelationsDic.GetValueForKey(_ingredient.Id),
					DryMatter = ApplyFactor(dryMatterAv, false).Round(0, MidpointRounding.AwayFromZero),
					OriginGeographyIso2Alpha = _originRelationsDic.GetValueForKey(_siteOrigin.OriginValues.First().OriginId),
					DestinationGeographyIso2Alpha = _siteRelationsDic.GetValueForKey(_site.Id),
					BargeDistance = ApplyFactor(bargeDistanceAv, false),
					SeaShipDistance = ApplyFactor(seaShipDistanceAv, false),
					TrainDistance = ApplyFactor(trainDistanceAv, false),
					TruckDistance = ApplyFactor(truckDistanceAv, false),
				};

				// Parameters are kept in a field so a later failure can attach them to the tracked
				// exception.
				var responseData = _myFeedPrintHelper.CallAPI(_myFeedPrintData, _queryParameters);

				// A blank body is turned into an exception so that it is handled as a connector
				// error like any other failure.
				if (string.IsNullOrWhiteSpace(responseData))
				{
					throw new Exception(MyFeedPrintCode.Msg_MyFeedPrintNullOrEmptyResponse);
				}

				var obj = JObject.Parse(responseData);
				HandleResponse(obj);

				SilentLog(responseData.ToString());
				SilentLog("Success");
			}
			catch (HttpRequestException e)
			{
				// Transport errors also write their message to the silent log. Otherwise both
				// paths report the same user message with the exception as the inner exception.
				SilentLog(e.Message);
				ThrowScriptingMyFeedPrintError(MyFeedPrintCode.Error, MyFeedPrintCode.Msg_MyFeedPrintConnectorError, e);
			}
			catch (Exception e)
			{
				ThrowScriptingMyFeedPrintError(MyFeedPrintCode.Error, MyFeedPrintCode.Msg_MyFeedPrintConnectorError, e);
			}
		}

		/// <summary>
		/// Only codes listed in the result cross reference are read, and codes missing from the
		/// response are skipped. The same converted value goes to the ingredient and to the site
		/// analysis.
		/// </summary>
		private void HandleResponse(JObject responseData)
		{
			//Loop the result nutrients codes
			foreach (var resNutrientCode in _resultNutrientRelationsDic.Keys)
			{
				var jToken = responseData[resNutrientCode];

				if (jToken == null)
				{
					continue;
				}

				// A JSON null gives a null value, which is written as null, clearing any earlier
				// value.
				var val = jToken.Value<double?>();

				//Get res nutrient Id for this code from cross reference table 
				var myFeedPrintNutrientId = _resultNutrientRelationsDic.GetValueForKey(resNutrientCode);

				//Get the analysis value for the nutrient that is returned from the MyFeedPrint API
				var ingredientAnalysisValue = _ingredientAnalysisValuesById.GetValueForKey((int)myFeedPrintNutrientId!);

				//Set the result to the ingredient analysis value
				if (ingredientAnalysisValue == null)
				{
					//Add a new analysis value to the ingredient analysis collection with the result
					ingredientAnalysisValue = new AnalysisValue
					{
						NutrientId = (int)myFeedPrintNutrientId,
						UnitSystemId = _myFeedPrintUnitSystem.Id,
						Calculated = AnalysisValue.eCalculated.Yes
					};

					// The new value is added to the collection and to the lookup together, so a
					// later lookup in this run finds it instead of creating a duplicate.
					_ingredient.Analysis.Add(ingredientAnalysisValue);
					_ingredientAnalysisValuesById.Add((int)myFeedPrintNutrientId, ingredientAnalysisValue);
				}

				// The returned value is divided by the unit factor, the reverse of the input
				// conversion.
				var factoredResult = ApplyFactor(ingredientAnalysisValue, true, val);
				ingredientAnalysisValue.ValueOnProduct = factoredResult;
				ingredientAnalysisValue.CalculatedValue = factoredResult;

				//Set the ovl to the ovl analysis value
				var ovlAnalysisValue = _ovlAnalysisValuesById.GetValueForKey((int)myFeedPrintNutrientId);

				if (ovlAnalysisValue == null)
				{
					//Add a new analysis value to the site analysis collection with the result
					ovlAnalysisValue = new AnalysisValue
					{
						NutrientId = (int)myFeedPrintNutrientId,
						UnitSystemId = _myFeedPrintUnitSystem.Id,
						Calculated = AnalysisValue.eCalculated.Yes
					};

					_SiteOvlAnalysis.Add(ovlAnalysisValue);
					_ovlAnalysisValuesById.Add((int)myFeedPrintNutrientId, ovlAnalysisValue);
				}

				factoredResult = ApplyFactor(ovlAnalysisValue, true, val);
				ovlAnalysisValue.ValueOnProduct = factoredResult;
				ovlAnalysisValue.CalculatedValue = factoredResult;
			}
		}

		/// <summary>
		/// Multiplies the value (or in the absence of it the ValueOnProduct nutrient value) with WeightBaseUnit.Factor, or divides it for a result nutrient
		/// </summary>
		/// <param name="analysisValue">Contains the gathered analysis value for the input/result nutrient</param>
		/// <param name="isResultNutrient">Components of base weight are calculated automatically, only a result nutrient should be calculated</param>
		/// <param name="value">The value we want to calculate with (optional)</param>
		/// <returns>The value converted with WeightBaseUnit.Factor as nullable double</returns>
		private double? ApplyFactor(AnalysisValue analysisValue, bool isResultNutrient, double? value = null)
		{
			// Converts between the service's units and the unit the nutrient is shown in. Inputs
			// are multiplied and results divided, for example factor 1000: input 0.5 becomes 500
			// and result 500 becomes 0.5.
			if (analysisValue == null)
			{
				return null;
			}

			var result = value ?? analysisValue.ValueOnProduct;

			// A nutrient without a weight base unit, or a missing value, is returned unchanged.
			if (analysisValue.Nutrient.WeightBaseUnitId == 0 || result == null)
			{
				return result;
			}

			var nutrientDefaultFactor = analysisValue.Nutrient.WeightBaseUnit?.Factor ?? 1;

			// The unit system's formatter unit wins over the nutrient's own unit. A missing factor
			// on either falls back to 1.
			var formatter = _myFeedPrintUnitSystem.GetFormatter(analysisValue.NutrientId);
			var selectedUnitFactor = (formatter != null && formatter.WeightBaseUnitId != 0)
				? formatter.WeightBaseUnit.Factor ?? nutrientDefaultFactor
				: nutrientDefaultFactor;

			result = isResultNutrient ? result / selectedUnitFactor : result * selectedUnitFactor;

			return result;
		}
		/// <summary>
		/// Maps the service code to the entity id. Blank codes are dropped, and a duplicate code
		/// makes ToDictionary throw.
		/// </summary>
		private static Dictionary<string, int?> CreateCrossReferenceByCodeDic(CrossReferenceTable crossReferenceTable, Func<string, string> normalize = null)
		{
			if (crossReferenceTable == null)
			{
				return null;
			}

			normalize ??= x => x;

			return crossReferenceTable.RelationMappings.Where(x => !string.IsNullOrWhiteSpace(x.RelationCode)).ToDictionary(x => normalize(x.RelationCode ?? ""), x => (int?)x.EntityId);
		}

		/// <summary>
		/// Maps the entity id to the service code. A null code becomes an empty string, and a
		/// duplicate entity id makes ToDictionary throw.
		/// </summary>
		private static Dictionary<int, string> CreateCrossReferenceByIdDic(CrossReferenceTable crossReferenceTable, Func<string, string> normalize = null)
		{
			if (crossReferenceTable == null)
			{
				return null;
			}

			normalize ??= x => x;

			return crossReferenceTable.RelationMappings.ToDictionary(x => x.EntityId, x => normalize(x.RelationCode ?? ""));
		}

		private void ThrowScriptingMyFeedPrintError(string myFeedPrintCode, string message, Exception innerException = null)
		{
			// The message always goes to the output log, whether or not it is thrown afterwards.
			AppendToOutputLog(message);

			// Only real exceptions are tracked. Plain warnings are just logged.
			if (innerException != null)
			{
				var trackProperties = _queryParameters != null ? CreateTrackProperties(_queryParameters) : new NorrorelTrackProperties();
				trackProperties.Add("NorrorelExceptionCode", NorrorelExceptionCode.ScriptingMyFeedPrintError.Name);

				NorrorelTracker.TrackException(innerException, trackProperties);
			}

			if (!_runsInEditor)
			{
				throw new NorrorelException(NorrorelExceptionCode.ScriptingMyFeedPrintError, myFeedPrintCode + " " + message, innerException: innerException);
			}

			//Avoid repeated message
			_executionFailed = true;
		}

		/// <summary>
		/// All collected messages are joined into one warning, one per line, for example "a \nb".
		/// </summary>
		private void ThrowAggregatedWarnings()
		{
			if (_errorMessages.Any())
			{
				_executionFailed = true;
				ThrowScriptingMyFeedPrintError(MyFeedPrintCode.Warning, _errorMessages.Aggregate((x, acc) => x + " \n" + acc));
			}
		}

		/// <summary>
		/// Only for standalone API and CS script writing script. Ensures that the messages are not displayed to the user.
		/// </summary>
		private void SilentLog(string message)
		{
			if (_isLoggingEnabled)
			{
				AppendToOutputLog(message);
			}
		}

		/// <summary>
		/// Request values are sent as strings, so missing distances show as empty text.
		/// </summary>
		private static NorrorelTrackProperties CreateTrackProperties(MyFeedPrintQueryParameters queryParameters)
		{
			return new NorrorelTrackProperties
			{
				["JaldatiaCode"] = queryParameters.BestmixCode,
				["DryMatter"] = queryParameters.DryMatter.ToString(),
				["OriginGeographyIso2Alpha"] = queryParameters.OriginGeographyIso2Alpha.ToString(),
				["DestinationGeographyIso2Alpha"] = queryParameters.DestinationGeographyIso2Alpha.ToString(),
				["BargeDistance"] = queryParameters.BargeDistance.ToString(),
				["SeaShipDistance"] = queryParameters.SeaShipDistance.ToString(),
				["TrainDistance"] = queryParameters.TrainDistance.ToString(),
				["TruckDistance"] = queryParameters.TruckDistance.ToString(),
			};
		}
	}
}
