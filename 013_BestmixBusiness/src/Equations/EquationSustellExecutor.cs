/*
 * Describes a formula as a compound feed in GraphQL and sends it to a footprint API through
 * ISustellHelper, then writes the returned impact values back into the formula's parameter values.
 * The description covers composition split by origin, on-site activities, outbound transport and
 * nutrients. ExecuteSustellAPI runs a fixed sequence: a configuration check, loading and caching
 * of cross-reference tables and origin data, cross-reference checks, authorization, and then the
 * footprint call. When running in the editor, a failure sets _executionFailed and every later step
 * returns early; outside the editor a failure throws a NorrorelException instead. Cross-reference
 * dictionaries translate local ids into API codes and API result names back into local parameter
 * ids. Unit factors convert the values in both directions.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Wrappers;

using Bestmix.Business.Helpers.Sustell;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos.Sustell;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Equations
{
    /// <summary>
    /// Data loaded by GetSustellData is cached on the instance after the first run, so repeated
    /// ExecuteSustellAPI calls reuse the same cross references and origins. The formula's parameter
    /// value index is rebuilt on every run.
    /// </summary>
    public class EquationSustellExecutor : NorrorelScriptFunctionExecutor, IEquationSustellExecutor
    {
        /// <summary>
        /// Supplies the composition, parameters, animal type and analysis for the request, and its
        /// ParameterValues collection receives the footprint results.
        /// </summary>
        private readonly Bestmix.Domain.DomainObjects.Formulas.Formula _formula;
        /// <summary>
        /// Keyed by EntityId and rebuilt in GetSustellData. HandleSustellResponse also adds newly
        /// created result values to it, so later lookups in the same run see them.
        /// </summary>
        private Dictionary<int, ParameterValue> _formulaParameterValuesById;

        private List<IngredientCustomerOrigin> _customerOrigins;
        /// <summary>
        /// Origin splits keyed by ingredient and the customer of the formula that contains it;
        /// GetListOfApiIngredientUses checks this before the site table.
        /// </summary>
        private Dictionary<(int IngredientId, int CustomerId), OriginValueCollection> _customerOriginValuesDic;
        private List<IngredientSiteOrigin> _siteOrigins;
        private Dictionary<(int IngredientId, int SiteId), OriginValueCollection> _siteOriginValuesDic;

        private string _inputParameterCrossReferenceCode;
        /// <summary>
        /// Maps API input parameter names such as "feedmillLocation" or "ELECTRICITY" to local
        /// parameter ids; keys are used exactly as stored in the cross reference.
        /// </summary>
        private Dictionary<string, int?> _inputParameterRelationsDic;
        /// <summary>
        /// Same mapping for result parameters, but keys pass through NormalizeCode so impact names
        /// from the response, normalized the same way, can match.
        /// </summary>
        private Dictionary<string, int?> _resultParameterRelationsDic;
        private string _ingredientCrossReferenceCode;
        private Dictionary<int, string> _ingredientRelationsDic;
        private string _originCrossReferenceCode;
        private Dictionary<int, string> _originRelationsDic;
        private string _animalTypeCrossReferenceCode;
        private Dictionary<int, string> _animalTypeRelationsDic;
        private Dictionary<int, string> _nutrientRelationsDic;
        private Bestmix.Business.Calculation.AnalysisCalculator _analysisCalculator;

        /// <summary>
        /// Selects the footprint path in ExecuteFootPrintMethod: synchronous calculation plus a
        /// background create/update on the client, create/update only otherwise.
        /// </summary>
        private bool _runsOnClient;
        /// <summary>
        /// Invoked only while _sustellData is still null, so the supplier runs once per instance
        /// unless loading is cut short.
        /// </summary>
        Func<SustellInputData> _getSustellInputData;

        private ApplicationSettings _applicationSettings { get; }
        private bool _isLoggingEnabled { get; set; }
        /// <summary>
        /// In the editor, ThrowSustellException records a failure instead of throwing, so
        /// validation results can be shown without aborting the script.
        /// </summary>
        private bool _runsInEditor { get; set; }
        /// <summary>
        /// Checked at the start of most steps; once true, the remaining checks and the API call are
        /// skipped.
        /// </summary>
        private bool _executionFailed { get; set; }
        private Bestmix.Domain.DomainObjects.UnitSystem _sustellUnitSystem { get; set; }
        private ISustellHelper _sustellHelper { get; set; }
        /// <summary>
        /// Filled by the cross-reference checks and reported together by ThrowAggregatedWarnings;
        /// entries are only ever appended.
        /// </summary>
        private List<string> _errorMessages { get; set; }
        private SustellData _sustellData { get; set; }

        /// <summary>
        /// Sets only the settings; the helper, formula and data supplier stay unset, so
        /// ExecuteSustellAPI needs the full constructor below.
        /// </summary>
        public EquationSustellExecutor(ApplicationSettings applicationSettings)
        {
            _applicationSettings = applicationSettings;
        }

        /// <summary>
        /// getSustellInputData is stored and called lazily in GetSustellData, not here, so building
        /// the executor costs no data loading.
        /// </summary>
        public EquationSustellExecutor(ApplicationSettings applicationSettings, ISustellHelper sustellHelper, bool isLoggingEnabled, bool runsInEditor
                                        , Bestmix.Domain.DomainObjects.Formulas.Formula formula, Func<SustellInputData> getSustellInputData, bool runsOnClient) : this(applicationSettings)
        {
            _sustellHelper = sustellHelper;
            _getSustellInputData = getSustellInputData;
            _isLoggingEnabled = isLoggingEnabled;
            _runsInEditor = runsInEditor;
            _formula = formula;
            _errorMessages = new List<string>();

            _executionFailed = false;
            _runsOnClient = runsOnClient;
        }

        /// <summary>
        /// Builds an API code to local entity id lookup, skipping blank codes. Two codes that are
        /// equal after normalize make ToDictionary throw an ArgumentException. A null table yields
        /// a null dictionary.
        /// </summary>
        static Dictionary<string, int?> CreateCrossReferenceByCodeDic(CrossReferenceTable crossReferenceTable, Func<string, string> normalize = null)
        {
            if (crossReferenceTable == null) return null;
            if (normalize == null) normalize = x => x;
            return crossReferenceTable.RelationMappings
                .Where(x => !string.IsNullOrWhiteSpace(x.RelationCode))
                .ToDictionary(x => normalize(x.RelationCode ?? ""), x => (int?)x.EntityId);
        }


        /// <summary>
        /// Builds a local entity id to API code lookup; a null code becomes "". Unlike the
        /// code-keyed version, blank codes are kept, and a repeated EntityId makes ToDictionary
        /// throw.
        /// </summary>
        static Dictionary<int, string> CreateCrossReferenceByIdDic(CrossReferenceTable crossReferenceTable, Func<string, string> normalize = null)
        {
            if (crossReferenceTable == null) return null;
            if (normalize == null) normalize = x => x;
            return crossReferenceTable.RelationMappings.ToDictionary(x => x.EntityId, x => normalize(x.RelationCode ?? ""));
        }




        /// <summary>
        /// Writes to the output log only when logging was enabled at construction; used for
        /// queries, raw responses and success notes.
        /// </summary>
        void SilentLog(string msg)
        {
            if (_isLoggingEnabled)
            {
                AppendToOutputLog(msg);
            }
        }
        /// <summary>
        /// The error is logged first (unless log is false). Outside the editor, a NorrorelException
        /// carries the code prefixed to the message. In the editor it only marks the run as failed,
        /// so callers that need to stop must still return after calling it.
        /// </summary>
        void ThrowSustellException(string sustellCode, string message, bool log = true)
        {
            if (log) AppendToOutputLog(message);
            if (!_runsInEditor)
            {
                throw new NorrorelException(NorrorelExceptionCode.ScriptingSustellError, sustellCode + message);
            }
            else
            {
                _executionFailed = true;
            }
        }

        /// <summary>
        /// Joins the collected messages in order with " \n". For example, ["A missing", "B
        /// missing"] gives "A missing \nB missing". That text is raised as one warning, and the run
        /// is marked failed even when ThrowSustellException does not throw.
        /// </summary>
        void ThrowAggregatedWarnings()
        {
            if (_errorMessages.Any())
            {
                _executionFailed = true;
                ThrowSustellException(SustellCode.Warning, _errorMessages.Aggregate((x, acc) => (x + " \n" + acc)));
            }
        }

        /// <summary>
        /// Passes a null method name; _apiMethods holds a single null entry, so this is the name
        /// ExecuteMethod accepts.
        /// </summary>
        public bool ExecuteSustellAPI()
        {
            return ExecuteSustellAPI(null);
        }

        /// <summary>
        /// The order matters: GetSustellData must run before the checks because they read the
        /// dictionaries it fills. Each later step returns early once _executionFailed is set, so in
        /// the editor the first failing stage stops the rest. The result is true whenever no
        /// exception escapes, even if the run was marked failed.
        /// </summary>
        bool ExecuteSustellAPI(string method)
        {
            CheckIsSustellConfigured();
            GetSustellData();
            CheckAnimalTypeCrossReferences(method);
            CheckOriginCrossReferences(method);
            CheckInputAndFormulaCrossReferences(method);
            CheckIngredientCrossReferenceHasAllMaterials();

            ExecuteMethod(method);
            return true;
        }


        /// <summary>
        /// Input data is requested once and all cross-reference and origin lookups are built from
        /// it. Duplicate (ingredient, customer) or (ingredient, site) keys would make ToDictionary
        /// throw here.
        /// </summary>
        void GetSustellData()
        {
            if (_executionFailed) return;
            if (_sustellData == null)
            {
                var data = _getSustellInputData();
                _sustellData = data.SustellData;

                _customerOrigins = data.FormulaOrigins.CustomerOrigins;
                _customerOriginValuesDic = data.FormulaOrigins.CustomerOrigins.ToDictionary(x => ((IngredientId: x.IngredientId, CustomerId: x.CustomerId)), x => x.OriginValues);
                _siteOrigins = data.FormulaOrigins.SiteOrigins;
                _siteOriginValuesDic = data.FormulaOrigins.SiteOrigins.ToDictionary(x => (IngredientId: x.IngredientId, SiteId: x.SiteId), x => x.OriginValues);

                _inputParameterCrossReferenceCode = data.InputParameterCrossReference.Code;
                _inputParameterRelationsDic = CreateCrossReferenceByCodeDic(data.InputParameterCrossReference);
                _resultParameterRelationsDic = CreateCrossReferenceByCodeDic(data.ResultParameterCrossReference, x => (x ?? "").NormalizeCode());
                _ingredientCrossReferenceCode = data.IngredientCrossReference.Code;
                _ingredientRelationsDic = CreateCrossReferenceByIdDic(data.IngredientCrossReference);
                _originCrossReferenceCode = data.OriginCrossReference.Code;
                _originRelationsDic = CreateCrossReferenceByIdDic(data.OriginCrossReference);
                _animalTypeCrossReferenceCode = data.AnimalTypeCrossReference.Code;
                _animalTypeRelationsDic = CreateCrossReferenceByIdDic(data.AnimalTypeCrossReference);
                _nutrientRelationsDic = CreateCrossReferenceByIdDic(data.NutrientCrossReference);
                _sustellUnitSystem = data.UnitSystem;
                _analysisCalculator = data.AnalysisCalculator;
            }
            // Rebuilt outside the cache block so that parameter values changed on the formula
            // since the last run are picked up.
            _formulaParameterValuesById = _formula.ParameterValues.ToDictionary(x => x.EntityId);
        }

        /// <summary>
        /// Runs before any data loading; in the editor the failure flag set here makes
        /// GetSustellData return without calling the supplier.
        /// </summary>
        void CheckIsSustellConfigured()
        {
            if (!_applicationSettings.IsSustellConfigured)
            {
                ThrowSustellException(SustellCode.Warning, SustellCode.Msg_SustellNotConfigured);
                return;
            }
        }

        /// <summary>
        /// Reports every missing input mapping in one aggregated warning rather than stopping at
        /// the first.
        /// </summary>
        void CheckInputAndFormulaCrossReferences(string method)
        {
            if (_executionFailed) return;
            // Only parameters that are Required and eligible for the method are checked. Optional
            // ones are silently omitted from the request later when they have no value.
            foreach (var param in _onSiteActivities.Concat(_outboundTransport).Where(p => p.Required && p.EligibleForMethod(method) && !_inputParameterRelationsDic.ContainsKey(p.Parameter)))
            {
                _errorMessages.Add(SustellCode.Msg_CrossReferenceParamMissing(_inputParameterCrossReferenceCode, param.Parameter));
            }
            // The feedmill location is always required, because it is sent as its own field and
            // serves as the fallback origin for ingredients without origin data.
            if (!_inputParameterRelationsDic.ContainsKey("feedmillLocation"))
            {
                _errorMessages.Add(SustellCode.Msg_CrossReferenceParamMissing(_inputParameterCrossReferenceCode, "feedmillLocation"));
            }
            ThrowAggregatedWarnings();
        }

        /// <summary>
        /// A formula whose animal type has no API code cannot fill targetSpecies in the create
        /// mutation, so it is reported as a warning.
        /// </summary>
        void CheckAnimalTypeCrossReferences(string method)
        {
            if (_executionFailed) return;
            if (!_animalTypeRelationsDic.ContainsKey(_formula.AnimalTypeId))
            {
                _errorMessages.Add(SustellCode.Msg_CrossReferenceAnimalTypeMissing(_animalTypeCrossReferenceCode, _formula.AnimalTypeCode));
            }
            ThrowAggregatedWarnings();
        }


        void CheckOriginCrossReferences(string method)
        {
            if (_executionFailed) return;
            // Collects each distinct origin id used by any site or customer origin value and keeps
            // only those missing from the origin cross reference.
            foreach (int originId in _siteOriginValuesDic.Values.SelectMany(x => x).Select(x => x.OriginId).Concat(_customerOriginValuesDic.Values.SelectMany(x => x).Select(x => x.OriginId)).Distinct().Where(x => !_originRelationsDic.ContainsKey(x)))
            {
                // The origin code is only needed for the message; site origins are searched first,
                // then customer origins, and a null code is passed on if neither has the origin
                // object.
                var originCode = _siteOrigins.SelectMany(x => x.OriginValues).FirstOrDefault(x => x.OriginId == originId) ?.Origin?.Code;
                if (originCode == null)
                {
                    originCode = _customerOrigins.SelectMany(x => x.OriginValues).FirstOrDefault(x => x.OriginId == originId)?.Origin?.Code;
                }

                _errorMessages.Add(SustellCode.Msg_CrossReferenceOriginMissing(_originCrossReferenceCode, originCode));
            }
            ThrowAggregatedWarnings();
        }

        /// <summary>
        /// Walks all ingredients, including those in sub formulas, and reports an ingredient whose
        /// API name lookup gives null. Outside the editor the first such ingredient throws; in the
        /// editor each one is logged and the run is marked failed.
        /// </summary>
        void CheckIngredientCrossReferenceHasAllMaterials(bool withRejectedIngredients = false)
        {
            if (_executionFailed) return;

            ProcessFormula(_formula, _formula, (material, ingredientApiName, parentFormula, isConcentrateFromParentMaterial) =>
                    {
                        if (ingredientApiName == null)
                        {
                            ThrowSustellException(SustellCode.Warning, SustellCode.Msg_CrossReferenceIngredientMissing(_ingredientCrossReferenceCode, material.Material.Code));
                        }
                    }, withRejectedIngredients);
        }

        /// <summary>
        /// Visits the composition depth first and hands each ingredient, its API name, the formula
        /// that directly contains it and a concentrate flag to the callback. Non-ingredient
        /// materials are resolved as sub formulas of mainFormula and visited recursively.
        /// </summary>
        bool ProcessFormula(Bestmix.Domain.DomainObjects.Formulas.Formula mainFormula, Bestmix.Domain.DomainObjects.Formulas.Formula formula, Action<CompositionValue, string, Bestmix.Domain.DomainObjects.Formulas.Formula, bool> callback = null, bool isConcentrateFromParentMaterial = false, bool withRejectedIngredients = false, HashSet<NorrorelTypedId> uniqueFormulas = null)
        {
            // With a uniqueFormulas set, non-concentrate formulas are visited once per typed id
            // while concentrates are always visited. Callers here pass none, so every occurrence
            // is visited.
            if (uniqueFormulas == null || formula.IsConcentrate || uniqueFormulas.Add(formula.GetTypedId()))
            {
                foreach (var material in formula.Composition)
                {
                    if (material.IsIngredient)
                    {
                        // Ingredients with an absolute amount of exactly 0 are skipped unless
                        // rejected ingredients are requested; a null amount is not 0 and is still
                        // visited.
                        if (!withRejectedIngredients && material.AmountAbsolute == 0) continue;
                        var ingredientId = GetApiIngredientId(material);
                        callback?.Invoke(material, ingredientId, formula, isConcentrateFromParentMaterial);
                    }
                    else
                    {
                        // The child's concentrate flag comes only from this material's own
                        // IsConcentrate, not from the ancestors above it.
                        var subFormula = mainFormula.GetSubFormula(material.MaterialTypedId);
                        if (!ProcessFormula(mainFormula, subFormula, callback, material.IsConcentrate, withRejectedIngredients, uniqueFormulas))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Authorization must succeed before anything is sent; the method name is then matched
        /// against _apiMethods, and anything else is reported as unrecognized.
        /// </summary>
        void ExecuteMethod(string method)
        {
            if (_executionFailed) return;

            if (!_sustellHelper.Authorize(_sustellData))
            {
                ThrowSustellException(SustellCode.Error, "AuthorizationError");
                return;
            }

            AppendToOutputLog("Sustell " + method + " started");
            if (_apiMethods.Contains(method))
            {
                ExecuteFootPrintMethod(method);
                return;
            }

            ThrowSustellException(SustellCode.Error, "Unrecognized method " + method);
        }


        /// <summary>
        /// A one-element array whose only entry is null, so Contains is true only for a null method
        /// name.
        /// </summary>
        static string[] _apiMethods = new string[1];

        /// <summary>
        /// On the client, the calculate query fills the results synchronously. The create/update
        /// mutation then runs on a thread-pool task with default arguments, so its errors are not
        /// reported and the caller does not wait for it. Off the client, only the create/update
        /// path runs.
        /// </summary>
        void ExecuteFootPrintMethod(string method)
        {
            if (_runsOnClient)
            {
                ExecuteFootPrintMethodViaCalculateCompoundFeedFootprint(method);


                Task.Run(() => ExecuteFootPrintMethodViaCreateOrUpdateCompoundFeed(method));
            }
            else
            {
                ExecuteFootPrintMethodViaCreateOrUpdateCompoundFeed(method);
            }
        }

        /// <summary>
        /// Parameter names double as the resourceType values sent in onSiteActivities and as keys
        /// into the input parameter cross reference.
        /// </summary>
        private static FormulaParam[] _onSiteActivities = new FormulaParam[]
        {
            new FormulaParam("ELECTRICITY"),
            new FormulaParam("NATURAL_GAS"),
            new FormulaParam("PROPANE"),
            new FormulaParam("WATER")
        };

        /// <summary>
        /// Both entries are sent quoted inside the outboundTransport object and are also looked up
        /// by name in the input cross reference.
        /// </summary>
        private static FormulaParam[] _outboundTransport = new FormulaParam[]
        {
            new FormulaParam("distance", true),
            new FormulaParam("mode",true)
        };

        /// <summary>
        /// Creates or updates the feed, then polls getFootprint with the returned id until the
        /// status is FINISHED or the poll window runs out. Errors are thrown only when verbose is
        /// set, and the impacts are written back only when parseResults is set; the shown caller
        /// uses neither.
        /// </summary>
        void ExecuteFootPrintMethodViaCreateOrUpdateCompoundFeed(string method, bool verbose = false, bool parseResults = false)
        {
            try
            {
                var query = GetMutationForCreateFeed(method);
                if (verbose) SilentLog(query);
                var (data, errors) = _sustellHelper.CallAPI(query);
                if (!string.IsNullOrWhiteSpace(errors))
                {
                    if (verbose) ThrowSustellException(SustellCode.Error, errors);
                    return;
                }
                // Taken after the create call, so the poll window measures only the getFootprint
                // polling.
                var startTime = DateTime.Now;
                JObject jo = JObject.Parse(data);
                var creationResult = (jo["createOrUpdateCompoundFeed"])?.ToString();
                if (string.IsNullOrWhiteSpace(creationResult))
                {
                    if (verbose)
                    {
                        errors = "createOrUpdateCompoundFeed did not return an the expected data";
                        ThrowSustellException(SustellCode.Error, errors);
                    }
                    return;
                }

                jo = JObject.Parse(creationResult);
                var fodprintId = (jo["id"])?.ToString();
                if (string.IsNullOrWhiteSpace(fodprintId))
                {
                    if (verbose)
                    {
                        errors = "createOrUpdateCompoundFeed did not return an id";
                        ThrowSustellException(SustellCode.Error, errors);
                    }
                    return;
                }
                // The id from the create response identifies the feed to poll, scoped by the same
                // customer id as the mutation.
                query = GetQueryForGetFootprint(_sustellData.CustomerId, fodprintId);
                if (verbose) SilentLog(query);

                // Each pass calls getFootprint, leaves on FINISHED, otherwise sleeps one second. A
                // call with errors or a missing getFootprint does not stop the loop.
                while (true)
                {
                    (data, errors) = _sustellHelper.CallAPI(query);
                    if (string.IsNullOrWhiteSpace(errors))
                    {
                        jo = JObject.Parse(data);
                        var getFootPrint = (jo["getFootprint"])?.ToString();
                        if (getFootPrint == null)
                        {
                            if (verbose)
                            {
                                errors = "getFootprint did not return expected data";
                                ThrowSustellException(SustellCode.Error, errors);
                            }
                        }
                        else
                        {
                            jo = JObject.Parse(getFootPrint);
                            var status = (jo["status"])?.ToString();
                            if (string.Equals(status, "FINISHED", StringComparison.InvariantCultureIgnoreCase))
                            {
                                break;
                            }
                        }
                    }

                    Thread.Sleep(1000);
                    var elappsedTimeSpan = (DateTime.Now - startTime);
                    // Uses the Seconds component of the elapsed time, so the loop ends on the
                    // first pass where that component is 30 or more.
                    if (elappsedTimeSpan.Seconds >= 30) break;
                }

                // After the loop, errors and jo hold the last poll's outcome; if the window ran
                // out without FINISHED, that last response is what gets parsed.
                if (parseResults)
                {
                    TimeSpan elappsedTimeSpan = (DateTime.Now - startTime);
                    int retries = elappsedTimeSpan.Seconds;

                    if (!string.IsNullOrWhiteSpace(errors))
                    {
                        if (verbose) ThrowSustellException(SustellCode.Error, errors);
                        return;
                    }

                    if (verbose) SilentLog($"getFootprint successfully called after {retries} seconds");

                    // jo here is the getFootprint object from the last successful poll, which is
                    // why footprint is read from it directly.
                    var getData = (jo["footprint"])?.ToString();
                    if (getData == null)
                    {
                        if (verbose)
                        {
                            errors = "getFootprint did not return footprint data";
                            ThrowSustellException(SustellCode.Error, errors);
                        }

                        return;
                    }

                    jo = JObject.Parse(getData);

                    // The pattern match both checks for an array and binds it; a missing or
                    // non-array impacts value ends the method.
                    if (!(jo["impacts"] is JArray impacts))
                    {
                        if (verbose)
                        {
                            errors = "getFootprint did not return impacts data";
                            ThrowSustellException(SustellCode.Error, errors);
                        }

                        return;
                    }

                    HandleSustellResponse(impacts);


                    if (verbose)
                    {
                        SilentLog(impacts.ToString());
                        if (!_executionFailed) SilentLog("Success");
                    }
                }
            }
            catch (WebException ex)
            {
                // Outside verbose mode a WebException is dropped without logging.
                if (verbose)
                {
                    // Only reached in verbose mode. The error response body, if any, is logged (as
                    // JSON when it parses).
                    if (ex.Response != null)
                    {
                        // The error body, which may describe the failure better than the status
                        // message, is logged before the exception message is reported.
                        string responseText = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                        try
                        {
                            JObject json = JObject.Parse(responseText);
                            SilentLog(json.ToString());
                        }
                        catch (Exception)
                        {
                            SilentLog(responseText);
                        }
                    }

                    ThrowSustellException(SustellCode.Error, ex.Message);
                }
            }
            catch (Exception exception)
            {
                // Catches everything else, including a NorrorelException raised by
                // ThrowSustellException inside the try, and reports only in verbose mode.
                if (verbose)
                {
                    ThrowSustellException(SustellCode.Error, exception.Message);
                }
            }
        }

        /// <summary>
        /// Builds the create/update mutation input. Compared with the calculate query it adds
        /// externalId, year, targetSpecies and the nutritional analysis.
        /// </summary>
        string GetMutationForCreateFeed(string method)
        {
            var feedmillLocation = GetApiParamValueFromFormula("feedmillLocation");

            var data = new graphqlData();
            // The local formula id prefixed with "RC" keys the feed on the API side, so repeated
            // runs for one formula update the same feed.
            data.Add("externalId", "RC" + _formula.Id, true);
            data.Add("databaseFoundation", "GFLI", false);
            data.Add("name", _formula.Description?.ToString() ?? _formula.Code, true);
            // The current calendar year is sent unquoted as a number.
            data.Add("year", DateTime.Now.Year.ToString(), false);

            var onSiteActivities = new List<string>();
            // One object per eligible activity with a non-blank value. resourceType and amount are
            // unquoted, so the name is sent as an enum literal and the converted value as a
            // number.
            _onSiteActivities.Where(p => p.EligibleForMethod(method)).Select(p => new
            {
                Name = p.Parameter,
                Value = GetApiParamValueFromFormula(p.Parameter),
                Quoted = p.Quoted

            }).Where(param => !string.IsNullOrWhiteSpace(param.Value)).ForEach(param =>
            {
                var item = new graphqlData();
                item.Add("resourceType", param.Name, false);
                item.Add("amount", param.Value, false);
                onSiteActivities.Add(item.ToString());
            });
            data.AddRange("onSiteActivities", onSiteActivities);

            var outboundTransport = new graphqlData();
            // Eligible transport fields with values are gathered into a single object, which is
            // still sent as a one-element list.
            _outboundTransport.Where(p => p.EligibleForMethod(method))
                .Select(p => new { Name = p.Parameter, Value = GetApiParamValueFromFormula(p.Parameter), Quoted = p.Quoted })
                .Where(param => !string.IsNullOrWhiteSpace(param.Value)).ForEach(param =>
                {
                    outboundTransport.Add(param.Name, param.Value, param.Quoted);
                });
            
            data.AddRange("outboundTransport", new List<string> { outboundTransport.ToString() });
            var animalType = GetApiAnimalTypeCode(_formula.AnimalTypeId);
            // The animal type code is wrapped as a one-item list of unquoted enum values, e.g.
            // code X gives targetSpecies: [X].
            data.Add("targetSpecies", "[" + animalType + "]", false);

            data.Add("feedmillLocation", feedmillLocation, true);

            // Each list element is an already serialized input object produced by
            // GetListOfApiIngredientUses.
            var ingredients = GetListOfApiIngredientUses(_formula);
            data.AddRange("ingredientUses", ingredients);

            var nutritionalBreakdowns = GetNutritionalAnalysisData(_formula);
            data.AddRange("nutritionalAnalysisData", nutritionalBreakdowns);

            // The input object is spliced in as literal text after customerId; the response asks
            // only for externalId and id, which the polling step needs.
            string query =
    @"mutation createOrUpdateCompoundFeed {
    createOrUpdateCompoundFeed(customerId: """ + _sustellData.CustomerId + @""", input: 
" + data.ToString() + @"
)
 {
   externalId
   id
 }
}";

            return query;
        }

        /// <summary>
        /// Polls a compound feed footprint by customer and id. Lines starting with # are GraphQL
        /// comments, so only status and each impact's name, value and unit are requested.
        /// </summary>
        static string GetQueryForGetFootprint(string customerId, string id)
        {
            var query =
@"query getFootprint {
    getFootprint(customerId: """ + customerId + @""", id: """ + id +
@""", type:COMPOUND_FEED){
        status
        #processingError
        footprint {
            #reference
            impacts {
                name
                value
                unit
                #categories
                #components {
                #    name
                #    impact
                #    impactAbsolute
                #    productName
                #}
            }
        #calculatedImpact
        #createdAt
        #emissions
        #reference
        #type
        #warnings
        }
    }
}";
            return query;
        }


        /// <summary>
        /// Calculates the footprint in one synchronous query, with no stored feed and no polling,
        /// and writes the impacts straight into the formula. Every failure goes through
        /// ThrowSustellException, so the editor sees it as a failed run.
        /// </summary>
        void ExecuteFootPrintMethodViaCalculateCompoundFeedFootprint(string method)
        {
            try
            {
                string query = GetQueryForCalculateCompoundFeedFootprint(method);
                SilentLog(query);
                var (data, errors) = _sustellHelper.CallAPI(query);

                // Error text is logged raw first, then reduced to a readable message where
                // possible before being reported.
                if (!string.IsNullOrWhiteSpace(errors))
                {
                    SilentLog(errors);
                    try
                    {
                        var errors1 = errors.Trim();
                        if (errors1.StartsWith("[") && errors1.EndsWith("]"))
                        {
                            // A JSON array cannot be parsed as a JObject, so it is wrapped in an
                            // object and its first element is used. For example, [{"message":"Bad
                            // input"}] ends up reporting "Bad input".
                            errors1 = (JObject.Parse("{ \"errors\": " + errors1 + "}")["errors"] as JArray)[0].ToString();
                        }

                        // If the text is not JSON or has no message, parsing throws or returns
                        // null and the raw errors text is kept.
                        var message = (JObject.Parse(errors1)["message"])?.ToString();
                        if (!string.IsNullOrWhiteSpace(message)) errors = message;
                    }
                    catch
                    {
                        /* no need to do anything here */
                    }

                    ThrowSustellException(SustellCode.Error, errors);
                    return;
                }

                var result = data == null ? null : JObject.Parse(data);

                if (result == null)
                {
                    errors = "calculateCompoundFeedFootprint did not return expected data";
                    ThrowSustellException(SustellCode.Error, errors);
                    return;
                }

                var data2 = (result["calculateCompoundFeedFootprint"])?.ToString();
                if (data2 == null)
                {
                    errors = "calculateCompoundFeedFootprint did not return expected data";
                    ThrowSustellException(SustellCode.Error, errors);
                    return;
                }
                result = JObject.Parse(data2);
                var status = result == null ? "" : (result["status"])?.ToString();
                // There is no return after this report, so in the editor a non-FINISHED status is
                // recorded and the footprint data, if present, is still processed.
                if (!string.Equals(status, "FINISHED", StringComparison.InvariantCultureIgnoreCase))
                {
                    errors = "calculateCompoundFeedFootprint did not return status FINISHED (" + status + ")";
                    ThrowSustellException(SustellCode.Error, errors);
                }

                SilentLog("calculateCompoundFeedFootprint successfully called");

                var getData = (result["footprint"])?.ToString();
                if (getData == null)
                {
                    errors = "calculateCompoundFeedFootprint did not return footprint data";
                    ThrowSustellException(SustellCode.Error, errors);
                    return;
                }
                result = JObject.Parse(getData);
                // A missing or non-array impacts value gives null and is reported below.
                var impacts = result == null ? null : result["impacts"] as JArray;

                if (impacts == null)
                {
                    errors = "calculateCompoundFeedFootprint did not return impacts data";
                    ThrowSustellException(SustellCode.Error, errors);
                    return;
                }

                // Impacts are written back before the success note, and that note is skipped if
                // writing them back marked the run as failed.
                HandleSustellResponse(impacts);


                SilentLog(impacts.ToString());
                if (!_executionFailed) SilentLog("Success");
            }
            catch (WebException ex)
            {
                // The error response body, if any, is logged (as JSON when it parses) before the
                // exception message is reported.
                if (ex.Response != null)
                {
                    string responseText = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    try
                    {
                        JObject json = JObject.Parse(responseText);
                        SilentLog(json.ToString());
                    }
                    catch (Exception)
                    {
                        SilentLog(responseText);
                    }
                }

                ThrowSustellException(SustellCode.Error, ex.Message);
            }
            catch (Exception exception)
            {
                ThrowSustellException(SustellCode.Error, exception.Message);
            }
        }

        /// <summary>
        /// Builds the calculate query input from the same activity, transport, feedmill and
        /// ingredient sections as the mutation, but without externalId, year, targetSpecies or
        /// nutritional data.
        /// </summary>
        string GetQueryForCalculateCompoundFeedFootprint(string method)
        {
            var feedmillLocation = GetApiParamValueFromFormula("feedmillLocation");

            var data = new graphqlData();
            data.Add("databaseFoundation", "GFLI", false);
            data.Add("name", _formula.Description?.ToString() ?? _formula.Code, true);

            var onSiteActivities = new List<string>();
            _onSiteActivities.Where(p => p.EligibleForMethod(method)).Select(p => new
            {
                Name = p.Parameter,
                Value = GetApiParamValueFromFormula(p.Parameter),
                Quoted = p.Quoted

            }).Where(param => !string.IsNullOrWhiteSpace(param.Value)).ForEach(param =>
            {
                var item = new graphqlData();
                item.Add("resourceType", param.Name, false);
                item.Add("amount", param.Value, false);
                onSiteActivities.Add(item.ToString());
            });
            data.AddRange("onSiteActivities", onSiteActivities);

            var outboundTransport = new graphqlData();
            _outboundTransport.Where(p => p.EligibleForMethod(method))
                .Select(p => new { Name = p.Parameter, Value = GetApiParamValueFromFormula(p.Parameter), Quoted = p.Quoted })
                .Where(param => !string.IsNullOrWhiteSpace(param.Value)).ForEach(param =>
                {
                    outboundTransport.Add(param.Name, param.Value, param.Quoted);
                });
            data.AddRange("outboundTransport", new List<string> { outboundTransport.ToString() });

            data.Add("feedmillLocation", feedmillLocation, true);

            var ingredients = GetListOfApiIngredientUses(_formula);
            data.AddRange("ingredientUses", ingredients);

            // Besides the impacts, the query asks for the footprint's errors block; the commented
            // lines are GraphQL comments and are not requested.
            string query =
@"query calculateCompoundFeedFootprint {
    calculateCompoundFeedFootprint(customerId: """ + _sustellData.CustomerId + @""", input:
" + data.ToString() + @"
)
 {
    status
    footprint
    {
        type
        impacts
        {
            name
            value
            unit
            #categories
            #components
            #{
            #    name
            #    impact
            #    impactAbsolute
            #    productName
            #}
        }
        #warnings
        #{
        #    type
        #    key
        #    messages
        #}
        errors
        {
            type
            key
            messages
        }
    }
 }
}";

            return query;
        }

        /// <summary>
        /// Returns "" when the name has no input cross-reference mapping, so unmapped optional
        /// parameters drop out of the request.
        /// </summary>
        string GetApiParamValueFromFormula(string paramName)
        {
            var parameterId = _inputParameterRelationsDic.GetValueForKey(paramName);
            if (!parameterId.HasValue) return "";
            // When the formula has no value for the mapped parameter, the null goes to
            // GetInputParamValueWithAppliedFactor, which returns "".
            var parameterValue = !parameterId.HasValue ? null : _formulaParameterValuesById.GetValueForKey(parameterId.Value);
            return GetInputParamValueWithAppliedFactor(parameterValue);
        }

        /// <summary>
        /// Converts a stored parameter value into API units as text; value, when given, replaces
        /// the stored value. Parameters without a unit (UnitId 0) or without a value are returned
        /// as plain text or "".
        /// </summary>
        string GetInputParamValueWithAppliedFactor(ParameterValue parameterValue, double? value = null)
        {
            if (parameterValue == null) return "";

            object result = parameterValue.Value;
            if (value.HasValue) result = value;

            if (parameterValue.UnitId == 0 || result == null) return (result != null ? result.ToString() : null) ?? "";

            double factor = parameterValue.Unit.Factor ?? 1;

            var p = _sustellUnitSystem.GetParameterDecimalValue(parameterValue.EntityId);
            // A unit set for this parameter in the API unit system takes priority; otherwise, or
            // when its factor is null, the parameter's own unit factor (default 1) is used.
            double userFactor = (p == null || (p.ParameterUnitId == 0)) ? factor : p.ParameterUnit.Factor ?? factor;
            // Doubles are multiplied and formatted with the invariant culture so the decimal point
            // is always ".". For example, 2.5 with factor 1000 gives "2500".
            if (result.GetType() == typeof(double))
            {
                result = (double)result * userFactor;
                result = ((double)result).ToString(CultureInfo.InvariantCulture);
            }

            // An int becomes a double after multiplying and is formatted by ToString at the end,
            // not with the invariant culture.
            if (result.GetType() == typeof(int))
            {
                result = (int)result * userFactor;
            }
            return (result != null ? result.ToString() : null) ?? "";
        }

        /// <summary>
        /// Inverse of the input conversion: API values are divided by the same chosen factor. For
        /// example, 2500 with factor 1000 gives 2.5, and a value of null with a unit present leaves
        /// the stored value unchanged.
        /// </summary>
        object SetResultParamValueWithAppliedFactor(ParameterValue parameterValue, double? value)
        {
            if (parameterValue == null) return null;

            object result = parameterValue.Value;
            if (value.HasValue) result = value;

            if (parameterValue.UnitId == 0 || result == null) return result;

            double factor = parameterValue.Unit.Factor ?? 1;

            var p = _sustellUnitSystem.GetParameterDecimalValue(parameterValue.EntityId);
            double userFactor = (p == null || (p.ParameterUnitId == 0)) ? factor : p.ParameterUnit.Factor ?? factor;

            if (result.GetType() == typeof(double))
            {
                result = (double)result / userFactor;
            }

            if (result.GetType() == typeof(int))
            {
                result = (int)result / userFactor;
            }

            return result;
        }



        /// <summary>
        /// Turns the formula, including sub formulas, into ingredientUses entries whose quantities
        /// are per-mille shares of the top-level total amount, split by origin where origin data
        /// exists.
        /// </summary>
        List<string> GetListOfApiIngredientUses(Bestmix.Domain.DomainObjects.Formulas.Formula formula)
        {
            List<string> ingredients = new List<string>();

            // Only the top-level composition is summed, so sub formula ingredients are scaled
            // against the main formula's total.
            var amountSum = GetAmountAbsoluteSumInFormula(formula);
            // A zero total would divide by zero, so an empty list is returned instead.
            if (amountSum != 0)
            {
                var formulaOriginBom = new List<IngredientBom>();

                ProcessFormula(formula, formula, (material, ingredientApiName, parentFormula, isConcentrateFromParentMaterial) =>
                {
                    OriginValueCollection originValues = null;
                    // Customer-specific origins of the formula directly containing the ingredient
                    // take precedence; empty collections count as absent.
                    var customerOriginValues = _customerOriginValuesDic.GetValueForKey((material.Id, parentFormula.CustomerId));
                    if (customerOriginValues != null && customerOriginValues.Any())
                    {
                        originValues = customerOriginValues;
                    }

                    if (originValues == null)
                    {
                        // Site origins are the fallback when no customer origins exist for that
                        // ingredient.
                        var siteOriginValuesCollection = _siteOriginValuesDic.GetValueForKey((material.Id, parentFormula.SiteId));
                        if (siteOriginValuesCollection != null && siteOriginValuesCollection.Any())
                        {
                            originValues = siteOriginValuesCollection;
                        }
                    }

                    // An ingredient counts as concentrate if it is one itself or if the material
                    // that led into its sub formula is.
                    var concentrate = material.IsConcentrate || isConcentrateFromParentMaterial;

                    if (originValues != null)
                    {
                        foreach (var originValue in originValues)
                        {
                            var originCode = GetApiOriginCode(originValue.OriginId);
                            double proportion = originValue.Value ?? 0;
                            // For example, amount 200 of total 1000 with origin values 0.6 and 0.4
                            // gives ratios 0.12 and 0.08; a null origin value gives 0.
                            double proportionRatio = ((material.AmountAbsolute ?? 0) / amountSum) * proportion;
                            formulaOriginBom.Add(new IngredientBom(ingredientApiName, originCode, proportionRatio, concentrate));
                        }

                    }
                    else
                    {
                        double proportionRatio = ((material.AmountAbsolute ?? 0) / amountSum);

                        // Without origin data, the ingredient's origin is the formula's feedmill
                        // location parameter value.
                        var originCode = GetApiParamValueFromFormula("feedmillLocation");

                        formulaOriginBom.Add(new IngredientBom(ingredientApiName, originCode, proportionRatio, concentrate));
                    }

                });


                foreach (var bomItem in formulaOriginBom)
                {
                    double proportionRatio = bomItem.ProportionRatio;
                    // Zero and NaN ratios are dropped, so unmapped or zero-valued origin splits
                    // never appear as ingredient uses.
                    if (double.IsNaN(proportionRatio) || proportionRatio == 0) continue;

                    graphqlData parameters = new graphqlData();

                    graphqlData ingredient = new graphqlData();
                    ingredient.Add("name", bomItem.ApiName, true);
                    ingredient.Add("origin", bomItem.OriginCode, true);

                    parameters.Add("ingredient", ingredient.ToString(), false);

                    // The ratio is scaled by 1000 and rounded to 6 decimals away from zero. For
                    // example, 0.1234567891 becomes "123.456789".
                    double quantity = (proportionRatio * 1000);
                    parameters.Add("quantity", Math.Round(quantity, 6, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture), false);

                    // The name and origin together form the custom name; two entries with the same
                    // ingredient and origin from different sub formulas get the same name.
                    parameters.Add("customName", bomItem.ApiName + "_" + bomItem.OriginCode, true);

                    // An empty list is still sent so the field is present in each ingredient use.
                    parameters.AddRange("inboundTransport", new List<string>());

                    ingredients.Add(parameters.ToString());
                }
            }

            return ingredients;
        }

        /// <summary>
        /// Null amounts count as 0; nested sub formula amounts are not included.
        /// </summary>
        static Func<Bestmix.Domain.DomainObjects.Formulas.Formula, double> GetAmountAbsoluteSumInFormula = formula => formula.Composition.Select(x => x.AmountAbsolute).Aggregate(0d, (acc, x) => acc + (x ?? 0));

        /// <summary>
        /// One breakdown per mapped nutrient. Nutrients missing from the formula's analysis are
        /// sent as 0, and duplicate nutrient ids in the analysis make ToDictionary throw.
        /// </summary>
        List<string> GetNutritionalAnalysisData(Bestmix.Domain.DomainObjects.Formulas.Formula formula)
        {
            List<string> nutritionalBreakdowns = new List<string>();
            var formulaNutrientDic = formula.Analysis.ToDictionary(x => x.NutrientId, x => x);
            foreach (var kvp in _nutrientRelationsDic)
            {
                (int nutrientId, string nutrientCode) = (kvp.Key, kvp.Value);
                var value = formulaNutrientDic.GetValueForKey(nutrientId);
                // ValueOnProduct is converted by the analysis calculator into a weight-based
                // display value; a null conversion result also becomes 0.
                var convertedValue = value == null ? 0 : _analysisCalculator.ConvertValueToDisplayValueWeightBase(value.ValueOnProduct, value.NutrientId) ?? 0;
                // The unit comes from the nutrient's own display formatter in the API unit system,
                // or from the system's default analysis weight base.
                var unitCode = _sustellUnitSystem.NutrientDisplayFormatters.GetByNutrientId(nutrientId)?.WeightBaseUnit.Code ?? _sustellUnitSystem.WeightBaseForAnalysis.Code;
                nutritionalBreakdowns.Add(GetNutritionalAnalysisItem(nutrientCode, unitCode, convertedValue.ToString(CultureInfo.InvariantCulture)));
            }
            return nutritionalBreakdowns;
        }


        /// <summary>
        /// type is sent unquoted as an enum, unit quoted, and value as an unquoted number string.
        /// </summary>
        string GetNutritionalAnalysisItem(string apiNutrientCode, string unitCode, string value)
        {
            var param = new graphqlData();
            param.Add("type", apiNutrientCode, false);
            param.Add("unit", unitCode, true);
            param.Add("value", value, false);

            return param.ToString();
        }









        string GetApiAnimalTypeCode(int animalTypeId)
        {
            var animalTypeCode = _animalTypeRelationsDic.GetValueForKey(animalTypeId);
            return animalTypeCode;
        }



        /// <summary>
        /// Keyed by the composition entry's Id; the checks treat a null result as an unmapped
        /// ingredient.
        /// </summary>
        string GetApiIngredientId(CompositionValue ingredientFromFormula)
        {
            var ingredientId = _ingredientRelationsDic.GetValueForKey(ingredientFromFormula.Id);
            return ingredientId;
        }

        /// <summary>
        /// Translates a local origin id into the API origin code used in the ingredient's origin
        /// field.
        /// </summary>
        string GetApiOriginCode(int originId)
        {
            var countryCode = _originRelationsDic.GetValueForKey(originId);
            return countryCode;
        }


        /// <summary>
        /// Translates a local nutrient id into its API nutrient code via the nutrient cross
        /// reference.
        /// </summary>
        string GetNutrientData(int nutrientId)
        {
            var nutrientCode = _nutrientRelationsDic.GetValueForKey(nutrientId);
            return nutrientCode;
        }

        /// <summary>
        /// Each impact whose normalized name maps to a result parameter is converted to local units
        /// and stored on the formula. A formula without that parameter gets a new value added to
        /// both its collection and the index.
        /// </summary>
        void HandleSustellResponse(JArray impacts)
        {
            var parameterValues = _formula.ParameterValues;
            foreach (var jToken in impacts)
            {
                string name = jToken?["name"]?.Value<string>();

                if (name != null)
                {
                    // Normalizing here matches the normalized keys built in GetSustellData;
                    // impacts without a name or mapping are ignored.
                    var parameterId = _resultParameterRelationsDic.GetValueForKey(name.NormalizeCode());
                    if (parameterId.HasValue)
                    {
                        var value = jToken["value"]?.Value<double?>();
                        string sustellUnit = jToken["unit"]?.Value<string>();
                        var parameterDecimalValue = _sustellUnitSystem.GetParameterDecimalValue(parameterId.Value);

                        // The parameter's unit in the API unit system must have the code the
                        // response reports. In the editor a mismatch is only recorded, and the
                        // value is still written below.
                        if (parameterDecimalValue?.ParameterUnit?.Code != sustellUnit)
                        {
                            string strError = $"The footprint parameter \"{name}\" does not have the correct unit ({sustellUnit}) in the Sustell unit system (({parameterDecimalValue?.ParameterUnit?.Code})). Make sure the units are set up correctly to have correct footprint values.";
                            ThrowSustellException(SustellCode.Error, strError);
                        }

                        var parameterValue = _formulaParameterValuesById.GetValueForKey(parameterId.Value);
                        if (parameterValue == null)
                        {
                            // New values are added to the formula's collection and the index, so
                            // another impact mapping to the same parameter overwrites this one.
                            parameterValue = new ParameterValue() { ParameterId = parameterId.Value };
                            parameterValues.Add(parameterValue);
                            _formulaParameterValuesById.Add(parameterId.Value, parameterValue);
                        }

                        // A missing or null value in the response leaves the current stored value
                        // in place.
                        var resultValue = SetResultParamValueWithAppliedFactor(parameterValue, value);

                        parameterValue.Value = resultValue;
                    }
                }
            }
        }

        /// <summary>
        /// Builds GraphQL input-object text line by line. Trailing commas are harmless because
        /// GraphQL treats commas as ignorable.
        /// </summary>
        private class graphqlData
        {
            StringBuilder _data { get; set; } = new StringBuilder();



            /// <summary>
            /// Quoted values have backslashes escaped before quotes so neither breaks the string
            /// literal, e.g. A "B" becomes "A \"B\"". Unquoted values are inserted verbatim and
            /// must already be valid GraphQL.
            /// </summary>
            public void Add(string name, string data, bool quoted = false)
            {
                data = data ?? "";
                if (quoted) data = data.Replace("\\", "\\\\").Replace("\"", "\\\"");
                var q = quoted ? "\"" : "";
                _data.Append($"{name}: {q}{data}{q},\n");
            }

            /// <summary>
            /// Elements are appended verbatim, so each must be valid GraphQL text; an empty
            /// sequence gives "name: [],".
            /// </summary>
            public void AddRange(string name, IEnumerable<string> datas)
            {
                _data.Append($"{name}: [");
                foreach (var data in datas)
                {
                    _data.Append(data + ",");
                }
                _data.Append($"],\n");
            }

            /// <summary>
            /// Wraps the collected fields in braces so the result can be nested inside another
            /// graphqlData via Add or AddRange.
            /// </summary>
            public override string ToString()
            {
                return "{\n" + _data.ToString() + "}\n";
            }

        }
    }
}
