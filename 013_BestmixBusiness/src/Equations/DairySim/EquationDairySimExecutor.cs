/*
 * Sends the current formula's ration to an external DairySim service and writes the returned
 * figures back onto the formula's parameter values. ExecuteDairySimAPI drives the whole run. After
 * a feature check it loads connection data and cross-reference tables once through the supplied
 * provider, authorizes, builds a JSON request and posts it through the helper. The request holds
 * the customer, the mapped input parameters and two composition lists weighted on dry matter.
 * Collect flattens the JSON response into code-to-string pairs, and each code that maps to a
 * result parameter on the formula gets its visual value set. The cached cross-reference
 * dictionaries are shared by the loading step and every request- and result-building method, so
 * GetDairySimData must run before them.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Security;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.DairySim;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.DairySim;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json.Linq;

namespace Bestmix.Business.Equations.DairySim;

public sealed class EquationDairySimExecutor : NorrorelScriptFunctionExecutor, IEquationDairySimAPIExecutor
{
    /// <summary>
    /// This relation code is sent as its own field under comparisonPerformance rather than inside
    /// the milk block. It is also the key looked up in the input parameter mapping.
    /// </summary>
    private const string DRY_MATTER_INTAKE = "dryMatterIntake";

    private readonly ApplicationSettings _applicationSettings;
    private readonly PermissionSet _permissions;
    private readonly IAnalysisValueScriptConverter _analysisConverter;
    private readonly ParameterValueHelper _parameterValueHelper;
    /// <summary>
    /// Only analysis entries whose nutrient id is here are sent with values. Every id in the
    /// nutrient cross-reference must also be here, or the indexer in the composition builders
    /// throws KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<int, INutrient> _nutrientById;
    private readonly Formula _formula;
    private readonly Func<DairySimInputData> _getDairySimInputData;
    private readonly bool _isLoggingEnabled;
    /// <summary>
    /// Built once from the formula's parameter values and keyed by EntityId. Both reading inputs
    /// and writing results go through it, so parameters absent from the formula are neither sent
    /// nor filled.
    /// </summary>
    private readonly Dictionary<int, ParameterValue> _rationParameterValuesById;

    /// <summary>
    /// These fields stay null until GetDairySimData runs. They are filled together from one
    /// provider call and then reused.
    /// </summary>
    private DairySimData _dairySimData;
    private IDairySimHelper _dairySimHelper;
    private Dictionary<int, string> _customerRelationCodeById;
    private Dictionary<int, string> _coefficientSetRelationCodeById;
    private Dictionary<int, string> _nutrientRelationCodeById;
    private Dictionary<string, int> _inputParameterIdByRelationCode;
    private Dictionary<string, int> _resultParameterIdByRelationCode;

    /// <summary>
    /// Sets only settings and permissions and leaves every other dependency null. A run on such an
    /// executor passes the feature check and then throws the connector configuration error, because
    /// no input provider is present.
    /// </summary>
    public EquationDairySimExecutor(ApplicationSettings applicationSettings, PermissionSet permissions)
    {
        _applicationSettings = applicationSettings;
        _permissions = permissions;
    }

    public EquationDairySimExecutor(
        ApplicationSettings applicationSettings,
        PermissionSet permissions,
        IAnalysisValueScriptConverter analysisConverter,
        ParameterValueHelper parameterValueHelper,
        Dictionary<int, INutrient> nutrientById,
        Formula formula,
        Func<DairySimInputData> getDairySimInputData,
        bool isLoggingEnabled)
        : this(applicationSettings, permissions)
    {
        _analysisConverter = analysisConverter;
        _parameterValueHelper = parameterValueHelper;
        _nutrientById = nutrientById;
        _formula = formula;
        // ToDictionary throws if two parameter values share an EntityId.
        _rationParameterValuesById = _formula.ParameterValues.ToDictionary(x => x.EntityId);
        _getDairySimInputData = getDairySimInputData;
        _isLoggingEnabled = isLoggingEnabled;
    }

    /// <summary>
    /// Returns false without any outside call when the DairySim feature is absent, and true after
    /// results are applied. Configuration problems surface as a NorrorelException rather than as a
    /// false result.
    /// </summary>
    public bool ExecuteDairySimAPI()
    {
        if (!_permissions.HasFeature((NorrorelFeature)BestmixFeature.DairySim))
        {
            return false;
        }

        if (_getDairySimInputData == null)
        {
            ThrowException(BestmixToken.ErrMsg_WrongDairySimConnectorConfiguration);
        }

        // Loading must come before the configuration check, because the check reads the cached
        // DairySim data.
        GetDairySimData();
        CheckIsDairySimConfigured();

        // The token from Authorize is passed straight to Execute. The body is built only after
        // authorization succeeds.
        var token = _dairySimHelper.Authorize(_dairySimData);
        var data = GetRequestBody();
        SilentLog(data);
        var rawResult = _dairySimHelper.Execute(token, data);
        SilentLog(rawResult.ToString());
        // Keys of the flattened response are relation codes. The loop skips keys with no result
        // mapping and mappings whose parameter is not on the formula, so extra response fields
        // have no effect.
        var result = Collect(rawResult);

        foreach (var resultValue in result)
        {
            if (_resultParameterIdByRelationCode.TryGetValue(resultValue.Key, out var parameterId)
                && _rationParameterValuesById.TryGetValue(parameterId, out var targetParameterValue))
            {
                // Values arrive as the strings produced by Collect, and turning them into the
                // parameter's type is left to SetVisualValue.
                _parameterValueHelper.SetVisualValue(targetParameterValue, resultValue.Value, ParameterType.Exess);
            }
        }

        return true;
    }

    /// <summary>
    /// The outgoing body and the raw response are logged only when logging was enabled at
    /// construction; otherwise the messages are dropped.
    /// </summary>
    private void SilentLog(string msg)
    {
        if (_isLoggingEnabled)
        {
            AppendToOutputLog(msg);
        }
    }

    private void GetDairySimData()
    {
        // The provider is called at most once per executor. Later runs on the same instance reuse
        // the same data, helper and tables.
        if (_dairySimData == null)
        {
            var dairySimInputData = _getDairySimInputData();
            _dairySimData = dairySimInputData.DairySimData;
            _dairySimHelper = new DairySimHelper(
                    _dairySimData.ConnectorUrl,
                    _dairySimData.AuthenticatorUrl,
                    _dairySimData.ApiKey,
                    _dairySimData.CompanyKey);

            _customerRelationCodeById = CreateCrossReferenceRelationsDictionary(dairySimInputData.CustomerCrossReference);
            _coefficientSetRelationCodeById = CreateCrossReferenceRelationsDictionary(dairySimInputData.CoefficientSetCrossReference);
            _nutrientRelationCodeById = CreateCrossReferenceRelationsDictionary(dairySimInputData.NutrientCrossReference);
            _inputParameterIdByRelationCode = CreateParameterCrossReferenceRelationsDictionary(dairySimInputData.InputParameterCrossReference);
            _resultParameterIdByRelationCode = CreateParameterCrossReferenceRelationsDictionary(dairySimInputData.ResultParameterCrossReference);
        }
    }

    /// <summary>
    /// Maps entity id to relation code. A null table yields an empty map and entries with blank
    /// codes are skipped. Two mappings for one entity id make ToDictionary throw, and without a
    /// normalize function codes pass through unchanged.
    /// </summary>
    private static Dictionary<int, string> CreateCrossReferenceRelationsDictionary(
                CrossReferenceTable crossReferenceTable, Func<string, string> normalize = null)
    {
        if (crossReferenceTable == null)
        {
            return new Dictionary<int, string>();
        }

        normalize ??= x => x;
        return crossReferenceTable.RelationMappings
                    .Where(x => !string.IsNullOrWhiteSpace(x.RelationCode))
                    .ToDictionary(
                        x => x.EntityId,
                        x => normalize(x.RelationCode ?? ""));
    }

    /// <summary>
    /// This is the inverse of the map above, keyed by relation code with the default case-sensitive
    /// comparison. A response key must therefore match the configured code exactly, and duplicate
    /// codes make ToDictionary throw.
    /// </summary>
    private static Dictionary<string, int> CreateParameterCrossReferenceRelationsDictionary(
                CrossReferenceTable crossReferenceTable, Func<string, string> normalize = null)
    {
        if (crossReferenceTable == null)
        {
            return new Dictionary<string, int>();
        }

        normalize ??= x => x;
        return crossReferenceTable.RelationMappings
                    .Where(x => !string.IsNullOrWhiteSpace(x.RelationCode))
                    .ToDictionary(
                        x => normalize(x.RelationCode ?? ""),
                        x => x.EntityId);
    }

    /// <summary>
    /// Always throws, using the ScriptingDairySimError code. When the translated text equals the
    /// "NO PROVIDER SET" marker, the token's default text becomes the message instead.
    /// </summary>
    private static void ThrowException(NorrorelTranslateToken errorToken)
    {
        var message = errorToken.TokenTranslatedValue == "NO PROVIDER SET"
            ? errorToken.TokenDefaultValue
            : errorToken.TokenTranslatedValue;

        throw new NorrorelException(NorrorelExceptionCode.ScriptingDairySimError, message);
    }

    private void CheckIsDairySimConfigured()
    {
        if (!_applicationSettings.IsDairySimConfigured(_dairySimData))
        {
            ThrowException(BestmixToken.ErrMsg_WrongDairySimConnectorConfiguration);
        }
    }

    /// <summary>
    /// The customer is sent under its cross-referenced code when CustomerId is positive and mapped.
    /// Otherwise the customer's own code is used, which is null when no customer is loaded.
    /// </summary>
    private string GetRequestBody()
    {
        var customerCRMNumber = _formula.CustomerId > 0 && _customerRelationCodeById.TryGetValue(_formula.CustomerId, out var relationCode)
            ? relationCode
            : _formula.Customer?.Code;

        // The value comes from the ration parameter mapped to dryMatterIntake, and a list value is
        // sent as its code. When that yields null, the formula's reference total dry-matter weight
        // is used, or its default when unset.
        var dryMatterIntakeId = _inputParameterIdByRelationCode.GetValueForKey(DRY_MATTER_INTAKE);
        var dryMatterIntake = GetApiParamValue(dryMatterIntakeId);
        dryMatterIntake = dryMatterIntake is ParameterListValue l ? l.Code : dryMatterIntake;
        dryMatterIntake ??= _formula.FormulaReferenceValuesOnTop.ReferenceVisualTotalWeightDM.GetValueOrDefault();

        // The date field is today's local date in yyyy-MM-dd form.
        var requestBody = new JObject(
            new JProperty("customerCRMNumber", customerCRMNumber),
            new JProperty("user", _dairySimData.UserId),
            new JProperty("date", DateTime.Now.ToString("yyyy-MM-dd")),
            new JProperty("comparisonPerformance", new JObject(
                new JProperty("milk", new JObject(GetInputParameters())),
                new JProperty(DRY_MATTER_INTAKE, dryMatterIntake)
                )),
            new JProperty("comparisonRation", new JObject(
                new JProperty("composition", GetReferenceCompositionValues()
                ))),
            new JProperty("proposedRation", new JObject(
                new JProperty("composition", GetCompositionValues()
                )))
            );

        return requestBody.ToString();
    }

    /// <summary>
    /// Emits one property per mapped input parameter that has a value on the formula, named by its
    /// relation code. dryMatterIntake is left out because it is sent separately, and list values
    /// are sent as their code.
    /// </summary>
    private JProperty[] GetInputParameters()
    {
        return _inputParameterIdByRelationCode
            .Select(kvp => new { ParameterRelationCode = kvp.Key, EquationApiParamValue = GetApiParamValue(kvp.Value) })
            .Where(param => param.EquationApiParamValue != null && param.ParameterRelationCode != DRY_MATTER_INTAKE)
            .Select(param => new JProperty(
                    param.ParameterRelationCode, param.EquationApiParamValue is ParameterListValue l ? l.Code : param.EquationApiParamValue
                )).ToArray();
    }

    /// <summary>
    /// Returns null when no id is given or the formula has no value for that parameter. Callers
    /// treat null as "do not send" or as the cue for a fallback.
    /// </summary>
    private object GetApiParamValue(int? parameterId)
    {
        if (parameterId.HasValue && _rationParameterValuesById.TryGetValue(parameterId.Value, out var parameterValue))
        {
            return _parameterValueHelper.GetVisualValueForValue(
                parameterValue.ParameterId, parameterValue.DataType, parameterValue.Value);
        }

        return null;
    }

    /// <summary>
    /// Builds one JObject per script composition entry, in the same order, using ReferenceOnDM as
    /// the weight. GetCompositionValues builds the same shape with OnDM instead.
    /// </summary>
    private JObject[] GetReferenceCompositionValues()
    {
        var result = new JObject[_formula.ScriptComposition.Count];

        for (var i = 0; i < _formula.ScriptComposition.Count; i++)
        {
            var rawFeedData = _formula.ScriptComposition[i];
            var analysis = rawFeedData.Analysis;

            var weight = rawFeedData.ReferenceOnDM;

            // The ingredient is sent under its coefficient set's relation code when it has a
            // mapped coefficient set, otherwise under its own ingredient code.
            var coefficientSetRelationCode = rawFeedData.Ingredient.CoefficientSetId.HasValue && _coefficientSetRelationCodeById.TryGetValue(rawFeedData.Ingredient.CoefficientSetId.Value, out var normalisedCoefficientSetRelationCode)
                ? normalisedCoefficientSetRelationCode
                : rawFeedData.IngredientCode;

            // Only analysis values for known nutrients that have a dry-matter value are sent with
            // data.
            var ingredientValidNutrients = analysis
                .Where(x => _nutrientById.ContainsKey(x.Id) && x.ValueOnDryMatter.HasValue)
                .ToList();

            var ingredientValidNutrientIds = ingredientValidNutrients.Select(x => x.Id).ToHashSet();

            // Every cross-referenced nutrient missing from the valid list is later sent as 0, so
            // the full mapped set always appears. Example: mapped ids {1, 2, 3} with valid
            // analysis ids {1, 4} give 1 and 4 with their values, then 2 and 3 with 0.
            var nutrientsToAdd = _nutrientRelationCodeById.Keys
                .Except(ingredientValidNutrientIds)
                .ToList();

            var nutrientValues = new List<JObject>();

            foreach (var item in ingredientValidNutrients)
            {
                var nutrient = _nutrientById[item.Id];
                // A valid nutrient without a mapping is still sent, under its own code.
                var relationCode = _nutrientRelationCodeById.TryGetValue(nutrient.Id, out var normalized)
                    ? normalized
                    : nutrient.Code;

                var itemValue = _analysisConverter.ConvertGet(null, nameof(AnalysisValue.ValueOnDryMatter), item.ValueOnDryMatter);
                // A null, NaN or infinite converted value is replaced by 0, so each nutrient entry
                // carries a finite number.
                if (itemValue == null || itemValue.IsNaNOrInfinity())
                {
                    itemValue = 0;
                }

                var nutrientValue = new JObject(
                    new JProperty("code", relationCode),
                    new JProperty("value", itemValue)
                    );

                nutrientValues.Add(nutrientValue);
            }

            foreach (var missingNutrientId in nutrientsToAdd)
            {
                // Indexing instead of TryGetValue means a mapped nutrient id absent from the known
                // nutrients throws here.
                var nutrient = _nutrientById[missingNutrientId];
                var relationCode = _nutrientRelationCodeById.TryGetValue(nutrient.Id, out var normalized)
                    ? normalized
                    : nutrient.Code;

                double itemValue = 0;

                var nutrientValue = new JObject(
                    new JProperty("code", relationCode),
                    new JProperty("value", itemValue)
                    );

                nutrientValues.Add(nutrientValue);
            }

            var ingredient = new JProperty("ingredientCode", coefficientSetRelationCode);
            var weightProp = new JProperty("weight", weight);
            var analysisProp = new JProperty("nutrientValues", nutrientValues.ToArray());
            var ingredientJOblect = new JObject(ingredient, weightProp, analysisProp);
            result[i] = ingredientJOblect;
        }

        return result;
    }

    /// <summary>
    /// Builds the same layout as the reference list, but with OnDM as the weight, and the result is
    /// placed under proposedRation.
    /// </summary>
    private JObject[] GetCompositionValues()
    {
        var result = new JObject[_formula.ScriptComposition.Count];

        for (var i = 0; i < _formula.ScriptComposition.Count; i++)
        {
            var rawFeedData = _formula.ScriptComposition[i];
            var analysis = rawFeedData.Analysis;

            var weight = rawFeedData.OnDM;

            var coefficientSetRelationCode = rawFeedData.Ingredient.CoefficientSetId.HasValue && _coefficientSetRelationCodeById.TryGetValue(rawFeedData.Ingredient.CoefficientSetId.Value, out var normalisedCoefficientSetRelationCode)
                ? normalisedCoefficientSetRelationCode
                : rawFeedData.IngredientCode;

            var ingredientValidNutrients = analysis
                .Where(x => _nutrientById.ContainsKey(x.Id) && x.ValueOnDryMatter.HasValue)
                .ToList();

            var ingredientValidNutrientIds = ingredientValidNutrients.Select(x => x.Id).ToHashSet();

            var nutrientsToAdd = _nutrientRelationCodeById.Keys
                .Except(ingredientValidNutrientIds)
                .ToList();

            var nutrientValues = new List<JObject>();

            foreach (var item in ingredientValidNutrients)
            {
                var nutrient = _nutrientById[item.Id];
                var relationCode = _nutrientRelationCodeById.TryGetValue(nutrient.Id, out var normalized)
                    ? normalized
                    : nutrient.Code;

                var itemValue = _analysisConverter.ConvertGet(null, nameof(AnalysisValue.ValueOnDryMatter), item.ValueOnDryMatter);
                if (itemValue == null || itemValue.IsNaNOrInfinity())
                {
                    itemValue = 0;
                }

                var nutrientValue = new JObject(
                    new JProperty("code", relationCode),
                    new JProperty("value", itemValue)
                    );

                nutrientValues.Add(nutrientValue);
            }

            foreach (var missingNutrientId in nutrientsToAdd)
            {
                var nutrient = _nutrientById[missingNutrientId];
                var relationCode = _nutrientRelationCodeById.TryGetValue(nutrient.Id, out var normalized)
                    ? normalized
                    : nutrient.Code;

                double itemValue = 0;

                var nutrientValue = new JObject(
                    new JProperty("code", relationCode),
                    new JProperty("value", itemValue)
                    );

                nutrientValues.Add(nutrientValue);
            }

            var ingredient = new JProperty("ingredientCode", coefficientSetRelationCode);
            var weightProp = new JProperty("weight", weight);
            var analysisProp = new JProperty("nutrientValues", nutrientValues.ToArray());
            var ingredientJOblect = new JObject(ingredient, weightProp, analysisProp);
            result[i] = ingredientJOblect;
        }

        return result;
    }

    /// <summary>
    /// Flattens a JSON response into a map from key to string. A leaf value keeps its property
    /// name. An object with direct values collapses to its first numeric value, or else its first
    /// value, while an object without any is descended into. Later writes to a key overwrite
    /// earlier ones. Example: {"results":{"milk":{"value":31.2,"unit":"kg"}}} skips the single
    /// wrapper and yields milk = "31.2".
    /// </summary>
    private static Dictionary<string, string> Collect(JObject root)
    {
        var result = new Dictionary<string, string>();

        // This recursive worker writes into the shared result dictionary. Tokens that are neither
        // values, objects nor arrays are ignored.
        void ProcessProperty(string key, JToken token)
        {
            if (token is JValue val)
            {
                result[key] = val.ToString();
                return;
            }

            if (token is JObject obj)
            {
                // Check if this object has any direct JValue children
                var directValueChildren = obj.Properties()
                    .Select(p => p.Value)
                    .OfType<JValue>()
                    .ToList();

                // Once an object has a direct value, its nested objects and arrays are not
                // visited.
                if (directValueChildren.Any())
                {
                    // If object has direct value children, take the first numeric value
                    var firstValidValue = directValueChildren.FirstOrDefault(v =>
                        v.Type == JTokenType.Integer || v.Type == JTokenType.Float);

                    if (firstValidValue != null)
                    {
                        result[key] = firstValidValue.ToString();
                    }
                    else
                    {
                        // If no valid value found, take the first one
                        result[key] = directValueChildren.First().ToString();
                    }
                }
                else
                {
                    // No direct values, process nested structures
                    foreach (var nestedProp in obj.Properties())
                    {
                        ProcessProperty(nestedProp.Name, nestedProp.Value);
                    }
                }
                return;
            }

            if (token is JArray arr)
            {
                // Each item writes to the same key, so in a value array the last item wins: [1, 2,
                // 3] leaves "3".
                foreach (var item in arr)
                {
                    // Handle array items
                    if (item is JValue itemVal)
                    {
                        result[key] = itemVal.ToString();
                    }
                    else if (item is JObject itemObj)
                    {
                        // Object items within arrays: take the first numeric value, otherwise process nested structures
                        var firstValidValue = itemObj.Properties()
                            .Select(p => p.Value)
                            .OfType<JValue>()
                            .ToList()
                            .FirstOrDefault(v =>
                                v.Type == JTokenType.Integer || v.Type == JTokenType.Float);

                        if (firstValidValue != null)
                        {
                            result[key] = firstValidValue.ToString();
                        }
                        else
                        {
                            foreach (var nestedProp in itemObj.Properties())
                            {
                                ProcessProperty(nestedProp.Name, nestedProp.Value);
                            }
                        }
                    }
                    else
                    {
                        // Nested arrays and other items are processed recursively under the same
                        // key.
                        ProcessProperty(key, item);
                    }
                }
                return;
            }
        }

        // Special case: if root has only one property, start processing from there
        var rootProperties = root.Properties();
        // A root with a single object property is treated as a wrapper, and its children become
        // the top-level keys. A single non-object property is processed as it is.
        if (rootProperties.Count() == 1)
        {
            var singleProp = rootProperties.First();
            if (singleProp.Value is JObject)
            {
                // Skip the wrapper object and process its children
                rootProperties = (singleProp.Value as JObject).Properties();
            }
        }

        // Root property names, or the wrapper's child names, become the result keys.
        foreach (var prop in rootProperties)
        {
            ProcessProperty(prop.Name, prop.Value);
        }

        return result;
    }
}
