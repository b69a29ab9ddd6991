using System.Collections.Generic;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Scripting.Wrappers;
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Security;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Helpers.UpHPrediction;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.UpHPredictionData;
using Bestmix.Domain.Equations;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Business.Equations.UpHPrediction
{
    /// <summary>
    /// Equation UpH prediction executor.
    /// </summary>
    public sealed class EquationUpHPredictionExecutor : NorrorelScriptFunctionExecutor, IEquationUpHExecutor
    {
        #region Private Fields

        /// <summary>
        /// Shared business services.
        /// </summary>
        private readonly IBestmixSharedBusinessServices _businessServices;

        /// <summary>
        /// Formula.
        /// </summary>
        private readonly Formula _formula;

        /// <summary>
        /// Function that delivers all data that is needed to execute UpH Prediction.
        /// </summary>
        private readonly Func<UpHPredictionInputData> _getUpHPredictionInputData;

        /// <summary>
        /// Application settings.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;

        /// <summary>
        /// Permission set.
        /// </summary>
        private readonly PermissionSet _permissions;

        /// <summary>
        /// Logging enabled.
        /// </summary>
        private readonly bool _isLoggingEnabled;

        /// <summary>
        /// Unit converter.
        /// </summary>
        private readonly UnitConverter _unitConverter;

        /// <summary>
        /// Unit converter nutrient.
        /// </summary>
        private readonly UnitConverterNutrient _unitConverterNutrient;
        
        /// <summary>
        /// A value set of UpH data retrieved from the database.
        /// </summary>
        private UpHPredictionData _upHPredictionData;

        /// <summary>
        /// UpHPredictionHelper.
        /// </summary>
        private IUpHPredictionHelper _upHPredictionHelper;
        #endregion

        #region Computed constants

        /// <summary>
        /// Nutrients calculated from bag analysis.
        /// Array elements correspond to parameters of the model.
        /// </summary>
        private static readonly HashSet<string> s_nutrients = new HashSet<string>()
                        {
                            "Mg",
                            "Ca",
                            "Na",
                            "P",
                            "Cl",
                            "Met",
                            "K",
                            "Cys",
                            "S"
                        };

        /// <summary>
        /// Nutrients calculated from minmax external constraints.
        /// Array elements correspond to parameters of the model.
        /// </summary>
        private static readonly HashSet<string> s_externalConstraintsFinal = new HashSet<string>()
                        {
                            "Phos75_final",
                            "Calca_final",
                            "GluCorn_final"
                        };

        /// <summary>
        /// External constraints.
        /// Must be always 1.
        /// Array elements correspond to parameters of the model.
        /// </summary>
        private static readonly HashSet<string> s_externalConstraintsNan = new HashSet<string>()
                        {
                            "Phos75_nan",
                            "Calca_nan",
                            "GluCorn_nan"
                        };
        #endregion

        /// <summary>
        /// Cross reference nutrient relations from external nutrient code to internal nutrient ID.
        /// </summary>
        private Dictionary<string, int> _nutrientRelationCodeById;

        /// <summary>
        /// Library value ID from userData to be set..
        /// </summary>
        private int _libraryItemId;

        /// <summary>
        /// Initializes a new instance of the <see cref="EquationUpHPredictionExecutor"/> class.
        /// </summary>
        /// <param name="applicationSettings">Application settings.</param>
        /// <param name="permissions">Permissions.</param>
        public EquationUpHPredictionExecutor(ApplicationSettings applicationSettings, PermissionSet permissions)
        {
            _applicationSettings = applicationSettings;
            _permissions = permissions;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EquationUpHPredictionExecutor"/> class.
        /// </summary>
        /// <param name="businessServices">Shared business services.</param>
        /// <param name="applicationSettings">Application settings.</param>
        /// <param name="permissions">Permissions.</param>
        /// <param name="unitConverter">Unit converter.</param>
        /// <param name="unitConverterNutrient">Unit converter.</param>
        /// <param name="formula">Formula.</param>
        /// <param name="getUpHPredictionInputData">Function that provides values to UpH prediction.</param>
        /// <param name="isLoggingEnabled">Switch for logging.</param>
        public EquationUpHPredictionExecutor(
            IBestmixSharedBusinessServices businessServices,
            ApplicationSettings applicationSettings,
            PermissionSet permissions,
            UnitConverter unitConverter,
            UnitConverterNutrient unitConverterNutrient,
            Formula formula,
            Func<UpHPredictionInputData> getUpHPredictionInputData,
            bool isLoggingEnabled
            ) : this(applicationSettings, permissions)
        {
            _businessServices = businessServices;
            _unitConverter = unitConverter;
            _unitConverterNutrient = unitConverterNutrient;
            _formula = formula;
            _getUpHPredictionInputData = getUpHPredictionInputData;
            _isLoggingEnabled = isLoggingEnabled;
        }

        /// <summary>
        /// Execute function ExecuteUpHAPI
        /// Developer command to be used in equations
        /// let b_result = ExecuteUpHAPI() "ob_result".
        /// </summary>
        /// <returns>True.</returns>
        public bool ExecuteUpHAPI()
        {
            // A saved product (Id above zero) or a user without the UpH feature gets false without
            // any call to the service.
            if (_formula is {IsProduct: true, Id: > 0 } || !_permissions.HasFeature(BestmixFeature.UpHPrediction, false))
            {
                return false;
            }

            if (_getUpHPredictionInputData == null)
            {
                ThrowException(BestmixToken.ErrMsg_WrongUpHPredictionConnectorConfiguration);
            }

            // The input data is fetched before the configuration check, since the check needs
            // _upHPredictionData.
            GetUpHPredictionData();
            CheckIsUpHPredictionConfigured();

            var requestParameters = GetRequestParameters();

            var requestBody = GetRequestBody(requestParameters);

            SilentLog(requestBody);

            // The timestamp is taken before the service call, so the stored date marks when the
            // request was sent.
            var predictionDateTime = DateTime.Now;

            var responseBody = _upHPredictionHelper.Execute(requestBody);

            //logging the response body for debugging purposes
            SilentLog(responseBody.ToString());
            // Only the first prediction is used, because the body always sends a single record.
            var prediction = ExtractPredictions(responseBody)[0];

            var libraryValue = GetLibraryValue(
                prediction,
                predictionDateTime,
                _businessServices.Context.Session!.Username,
                requestParameters);

            // Setting the result for the library item
            var libraryItemValue = _formula.LibraryValues.FirstOrDefault(x => x.LibraryId == _libraryItemId);
            // When the formula has no library value for the configured library id, the prediction
            // is simply not stored.
            libraryItemValue?.TextContent.SetText(_businessServices.Context.CurrentDataLanguageId, libraryValue);

            return true;
        }

        /// <summary>
        /// Performs logging if the user set up.
        /// </summary>
        /// <param name="msg">Message.</param>
        private void SilentLog(string msg)
        {
            if (_isLoggingEnabled)
            {
                AppendToOutputLog(msg);
            }
        }

        /// <summary>
        /// Fetches Uph Prediction Data from database.
        /// </summary>
        private void GetUpHPredictionData()
        {
            // The input delegate runs only once per executor, and later calls reuse the cached
            // helper, mapping and library id.
            if (_upHPredictionData == null)
            {
                var upHPredictionInputData = _getUpHPredictionInputData.Invoke();

                _upHPredictionData = upHPredictionInputData.UpHPredictionData;
                _upHPredictionHelper = new UpHPredictionHelper(_upHPredictionData.ConnectorUrl, _upHPredictionData.ApiKey);
                _nutrientRelationCodeById = CreateCrossReferenceRelationsDictionary(upHPredictionInputData.NutrientCrossReference);
                _libraryItemId = upHPredictionInputData.LibraryItemId;
            }
        }

        /// <summary>
        /// Creates the cross reference relations dictionary.
        /// </summary>
        private static Dictionary<string, int> CreateCrossReferenceRelationsDictionary(
            CrossReferenceTable crossReferenceTable,
            Func<string, string> normalize = null)
        {
            // A missing cross-reference table gives an empty map, so no nutrients are sent, but
            // the constraint values still are.
            if (crossReferenceTable == null)
            {
                return new Dictionary<string, int>();
            }

            if (normalize == null)
            {
                normalize = x => x;
            }

            // Blank relation codes are skipped. A duplicate code makes ToDictionary throw. The
            // normalize delegate is not applied to the keys.
            return crossReferenceTable.RelationMappings
                .Where(x => !string.IsNullOrWhiteSpace(x.RelationCode))
                .ToDictionary(x => x.RelationCode, x => x.EntityId);
        }

        /// <summary>
        /// Throws exception with a specified message.
        /// </summary>
        /// <param name="errorToken">Exception token.</param>
        private static void ThrowException(NorrorelTranslateToken errorToken)
        {
            // The default text is used when no translation provider is set.
            var message = errorToken.TokenTranslatedValue == "NO PROVIDER SET"
                ? errorToken.TokenDefaultValue
                : errorToken.TokenTranslatedValue;
            throw new NorrorelException(NorrorelExceptionCode.ScriptingUpHPredictionError, message);
        }

        /// <summary>
        /// Checks if uph connector is configured in Norrorel Setup and if XRef is not null in data method.
        /// </summary>
        private void CheckIsUpHPredictionConfigured()
        {
            if (!_applicationSettings.IsUpHPredictionConfigured(_upHPredictionData))
            {
                ThrowException(BestmixToken.ErrMsg_WrongUpHPredictionConnectorConfiguration);
            }
        }

        /// <summary>
        /// Gets the request parameters for a prediction.
        /// </summary>
        private List<KeyValuePair<string, double?>> GetRequestParameters()
        {
            // Building a request dictionary:
            var requestParameters = new List<KeyValuePair<string, double?>>();
            var unitSystem = _unitConverterNutrient.UnitSystem;
            var unitSystemComponent = _unitConverter.UnitSystem;

            foreach (var nutrient in s_nutrients)
            {
                // Nutrients with no cross-reference entry are left out of the request entirely,
                // whereas mapped nutrients with no analysis value are sent as 0.
                if (_nutrientRelationCodeById.TryGetValue(nutrient, out var nutrientId))
                {
                    var value = _formula.Analysis.GetByNutrientId(nutrientId)?.PersistedValue;
                    var nutrientValue = value == null
                        ? 0
                        : _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(_formula.Analysis.GetByNutrientId(nutrientId)?.PersistedValue, nutrientId, true);
                    requestParameters.Add(new KeyValuePair<string, double?>(nutrient, nutrientValue));
                }
            }

            foreach (var externalConstraintCode in s_externalConstraintsFinal)
            {
                var externalMaterialConstraint = _formula.ExternalMaterialConstraints.FirstOrDefault(
                    x => x.Code == externalConstraintCode &&
                         x.ExternalConstraint.ExtraConstraintType.Name == BestmixExternalMaterialConstraintType.Sum.Name);
                // A missing Sum constraint or a null amount is sent as 0. Otherwise the amount is
                // converted from the component unit system into the nutrient unit system's
                // composition unit.
                var valueExternalMaterialConstraint = externalMaterialConstraint?.VisualAmountAbsolute is not null
                    ? _unitConverter.ConvertFromUnitToUnit(externalMaterialConstraint.VisualAmountAbsolute, unitSystemComponent.CompositionUnitId, unitSystem.CompositionUnitId)
                    : 0;
                requestParameters.Add(new KeyValuePair<string, double?>(externalConstraintCode, valueExternalMaterialConstraint));
            }

            foreach (var externalConstraintCode in s_externalConstraintsNan)
            {
                // Every nan flag is always sent as 1, as the model expects.
                requestParameters.Add(new KeyValuePair<string, double?>(externalConstraintCode, 1));
            }

            return requestParameters;
        }

        /// <summary>
        /// Build the request body from the dictionary.
        /// </summary>
        private static string GetRequestBody(List<KeyValuePair<string, double?>> requestParameters)
        {
            // Example body: {"dataframe_records":[{"Mg":0.2,...,"Calca_nan":1}]}, a list holding a
            // single record.
            var properties = new System.Collections.Generic.List<JProperty>();

            foreach (var keyValuePair in requestParameters)
            {
                var jProperty = new JProperty(keyValuePair.Key, keyValuePair.Value);
                properties.Add(jProperty);
            }

            var objCore = new JObject(properties);

            var dataFrameRecords = new System.Collections.Generic.List<JObject> { objCore };

            var dataFrameProperty = new JProperty("dataframe_records", dataFrameRecords);
            var parentObj = new JObject(dataFrameProperty);
            return parentObj.ToString();
        }

        /// <summary>
        /// Extracts predictions JObject.
        /// </summary>
        private static double[] ExtractPredictions(JObject response)
        {
            // A response without "predictions" makes the cast give null, which then throws on
            // ToObject.
            return ((JArray)response["predictions"])!.ToObject<double[]>();
        }

        /// <summary>
        /// Gets the library value as non-html formatted.
        /// </summary>
        private static string GetLibraryValue(double prediction, DateTime dateTime, string user, List<KeyValuePair<string, double?>> requestParameters)
        {
            var format = BestmixToken.MsgBox_UpHPredictionApiLibraryResult.TokenTranslatedValue == "NO PROVIDER SET"
                ? BestmixToken.MsgBox_UpHPredictionApiLibraryResult.TokenDefaultValue
                : BestmixToken.MsgBox_UpHPredictionApiLibraryResult.TokenTranslatedValue;

            var stringBuilder = new StringBuilder();
            // The format receives {0} the prediction, {1} the timestamp and {2} the user name,
            // followed by one "key = value" line for each request parameter.
            stringBuilder.AppendLine(string.Format(format, prediction, dateTime, user));
            foreach (var parameter in requestParameters)
            {
                stringBuilder.AppendLine($"{parameter.Key} = {parameter.Value}");
            }

            return stringBuilder.ToString();
        }
    }
}
