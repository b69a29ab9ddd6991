/*
 * Sends one ingredient's nutrient analysis to an external public API through one of two
 * connectors, keyed "MyAFZ" and "MyCVB", and writes the returned values back through a callback.
 * ExecuteMyPublicApiCalculateIngredient first checks the feature permission. It then loads that
 * connector's URL, token, tenant GUID and cross reference selections into instance properties and
 * builds a map from each analysed nutrient id to its API code. It posts a request carrying the
 * ingredient, customer or overlay codes and the nutrient values, and finally maps each response
 * line back to a nutrient id, converts it to the weight base and passes it to the callback. Each
 * step reads state written by the one before it, so the calls must run in this order.
 */
#region using
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Equations;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
#endregion

namespace Bestmix.Business.Equations
{
    public class MyPublicApiCalculateIngredientExecutor : NorrorelScriptFunctionExecutor, IMyPublicApiCalculateIngredientExecutor
    {
        #region private and public members
        /// <summary>
        /// Error markers handed to PublicApiConnectionHelper; the one used is chosen from the
        /// method name just before the POST.
        /// </summary>
        public static class MyPublicApiReturnCode
        {
            public static string ErrorMyAfz { get { return "[MyAfz-Error]"; } }
            public static string ErrorMyCvb { get { return "[MyCvb-Error]"; } }
        }

        /// <summary>
        /// One line of the API response; a null Value makes ExtractIngredient skip the line.
        /// </summary>
        public class CalculatedAnalysisValue
        {
            public string NutrientCode { get; set; }
            public PublicApiDescription NutrientDescription { get; set; }
            public double? Value { get; set; }
            public string UnitCode { get; set; }
        }

        public class PublicApiDescription
        {
            public string LanguageCode { get; set; }
            public string Translation { get; set; }

            public PublicApiDescription()
            {
            }
            /// <summary>
            /// Copies the language code and text from a LocaleValue.
            /// </summary>
            public PublicApiDescription(LocaleValue localeValue)
            {
                LanguageCode = localeValue.Language.Code;
                Translation = localeValue.Text;
            }
        }

        /// <summary>
        /// Request body posted to the API; it is serialized to JSON as a whole, and
        /// NutrientSelection is left null by CreatePublicApiCalculateIngredient.
        /// </summary>
        public class PublicApiCalculateIngredient
        {
            public string IngredientCode { get; set; }
            public string IngredientCustomerCode { get; set; }
            public string SiteCode { get; set; }
            public string CustomerCode { get; set; }
            public IEnumerable<PublicApiCalculateIngredientNutrient> Nutrients { get; set; }
            public CalculateIngredientOutputType OutputType { get; set; }  = CalculateIngredientOutputType.All;
            public IEnumerable<string> NutrientSelection { get; set; } 
        }

        /// <summary>
        /// One outgoing nutrient value; Value is not nullable, so a null display value is sent as
        /// 0.
        /// </summary>
        public class PublicApiCalculateIngredientNutrient
        {
            public string NutrientCode { get; set; }
            public double Value { get; set; }
            public string UnitCode { get; set; }
        }

        public enum CalculateIngredientOutputType
        {
            All,
            Delta,
            Selection
        }
        #endregion

        /// <summary>
        /// The index order matters: index 0 is always MyAFZ and index 1 MyCVB, both for the
        /// permission check and for the choice of error marker.
        /// </summary>
        private readonly string[] ApiMethods = { "MyAFZ", "MyCVB" };
        /// <summary>
        /// Holds the key names of one connector's application settings rather than their values,
        /// plus a stored configured flag and a check that is evaluated later.
        /// </summary>
        private class MyPublicApiConnectorSettings
        {
            public MyPublicApiConnectorSettings(bool myPublicApiConnectorConfigured,
                string myPublicApiConnectorUrlName, 
                string myPublicApiConnectorApiPersonalAccessTokenName, 
                string myPublicApiConnectorApiTenantGuidName, 
                string connectorCrossReferenceTableSellectionsName,
                Func<bool> isMyPublicApiConnectorConfigured)
            {
                MyPublicApiConnectorConfigured = myPublicApiConnectorConfigured;
                MyPublicApiConnectorUrlName = myPublicApiConnectorUrlName;
                MyPublicApiConnectorApiPersonalAccessTokenName = myPublicApiConnectorApiPersonalAccessTokenName;
                MyPublicApiConnectorApiTenantGuidName = myPublicApiConnectorApiTenantGuidName;
                ConnectorCrossReferenceTableSellectionsName = connectorCrossReferenceTableSellectionsName;
                IsMyPublicApiConnectorConfigured = isMyPublicApiConnectorConfigured;
            }

            public bool MyPublicApiConnectorConfigured { get; set; }
            public string MyPublicApiConnectorUrlName { get;  set; }
            public string MyPublicApiConnectorApiPersonalAccessTokenName { get;  set; }
            public string MyPublicApiConnectorApiTenantGuidName { get;  set; }
            public string ConnectorCrossReferenceTableSellectionsName { get;  set; }
            public Func<bool> IsMyPublicApiConnectorConfigured { get; set; }
        }

        #region Constructor
        /// <summary>
        /// A CustomerId of -1 marks a general ingredient, which decides whether customer or site
        /// and overlay codes are sent.
        /// </summary>
        public MyPublicApiCalculateIngredientExecutor(IBestmixSharedBusinessServices sharedBusinessServices, Ingredient ingredient, IIngredientOverlay ingredientOverlay, ListUnitSystem unitSystem, IAnalysisCalculator analysisCalculator, bool isLoggingEnabled, Dictionary<string, int> quantitativeNutrients, Action<int, object> setNutrientValue)
        {
            SharedBusinessServices = sharedBusinessServices;
            _ingredient = ingredient;
            _ingredientOverlay = ingredientOverlay;
            _analysisCalculator = analysisCalculator;
            _isGeneralIngredient = _ingredient.CustomerId == -1;
            UnitSystemFromEquation = unitSystem;
            NutrientWithCodeFromCrossReference = new Dictionary<int, (string msCode, string sitecode)>();
            _isLoggingEnabled = isLoggingEnabled;
            // Must be assigned before ApiMethodsDictionary is built, because both settings
            // factories read _applicationSettings.
            _applicationSettings = new ApplicationSettings(SharedBusinessServices.Context);
            _quantitativeNutrients = quantitativeNutrients;
            _setNutrientValue = setNutrientValue;

            // Both connector settings objects are built eagerly, so the stored configured flags
            // are read at construction time.
            ApiMethodsDictionary = new Dictionary<string, MyPublicApiConnectorSettings>()
            {
                { ApiMethods[0], GetMyAfzApiConnectorSettings() },
                { ApiMethods[1], GetMyCvbApiConnectorSettings() },
            };

            // Feature permissions are read once here; ExecuteMyPublicApiCalculateIngredient only
            // checks these cached flags.
            _canExecuteMyAfz = SharedBusinessServices.Context.Permissions.HasFeature(BestmixFeature.MyAFZ);
            _canExecuteMyCvb = SharedBusinessServices.Context.Permissions.HasFeature(BestmixFeature.MyCVB);
        }

        /// <summary>
        /// The lambda captures this and reads the URL, PAT and tenant properties when it is
        /// invoked, not when it is created, so it is only meaningful after
        /// SetPublicApiConnectorConfiguration has filled them.
        /// </summary>
        private MyPublicApiConnectorSettings GetMyCvbApiConnectorSettings()
        {
            return new MyPublicApiConnectorSettings(
                _applicationSettings.MyCvbConnectorConfigured,
                    BestmixApplicationSettingKey.MyCvbConnectorUrl.Name,
                    BestmixApplicationSettingKey.MyCvbConnectorApiPersonalAccessToken.Name,
                    BestmixApplicationSettingKey.MyCvbConnectorApiTenantGuid.Name,
                    BestmixApplicationSettingKey.MyCvbConnectorCrossReferenceTables.Name,
                    () => _applicationSettings.IsMyCvbConnectorConfigured(MyPublicApiConnectorUrl, MyPublicApiConnectorApiPAT, MyPublicApiConnectorApiTenantGuid));
        }

        /// <summary>
        /// Same as the MyCVB factory but built from the MyAFZ keys; the lambda likewise reads the
        /// connection properties when it runs.
        /// </summary>
        private MyPublicApiConnectorSettings GetMyAfzApiConnectorSettings()
        {
            return new MyPublicApiConnectorSettings(_applicationSettings.MyAfzConnectorConfigured,
                BestmixApplicationSettingKey.MyAfzConnectorUrl.Name,
                BestmixApplicationSettingKey.MyAfzConnectorApiPersonalAccessToken.Name,
                BestmixApplicationSettingKey.MyAfzConnectorApiTenantGuid.Name,
                BestmixApplicationSettingKey.MyAfzConnectorCrossReferenceTables.Name,
                () => _applicationSettings.IsMyAfzConnectorConfigured(MyPublicApiConnectorUrl, MyPublicApiConnectorApiPAT, MyPublicApiConnectorApiTenantGuid));
        }
        #endregion

        #region private member

        /// <summary>
        /// Together with FunctionName, this names the API entity and function the ingredient is
        /// posted to.
        /// </summary>
        public const string EntityName = "Ingredients";
        public const string FunctionName = "calculate";

        private Ingredient _ingredient;
        private IIngredientOverlay _ingredientOverlay;
        private IAnalysisCalculator _analysisCalculator;

        private readonly bool _isGeneralIngredient;
        private ListUnitSystem UnitSystemFromEquation { get; set; }
        /// <summary>
        /// Keyed by nutrient id; msCode is the internal nutrient code and sitecode holds the code
        /// the API uses, taken from the nutrient cross reference table.
        /// </summary>
        private Dictionary<int, (string msCode, string sitecode)> NutrientWithCodeFromCrossReference { get; set; }

        private ApplicationSettings _applicationSettings;
        private string MyPublicApiConnectorUrl { get; set; }
        private string MyPublicApiConnectorApiPAT { get; set; }
        private string MyPublicApiConnectorApiTenantGuid { get; set; }
        private bool MyPublicApiConnectorConfigured { get; set; }

        private Dictionary<string, MyPublicApiConnectorSettings> ApiMethodsDictionary { get; set; }
        /// <summary>
        /// Filled by SetPublicApiConnectorConfiguration; its table ids drive every code and unit
        /// lookup against the cross reference tables.
        /// </summary>
        public ConnectorCrossReferenceTableSelections MyConnectorCrossReferenceTableSelections { get; set; }

        /// <summary>
        /// Only nutrients whose code is a key here are sent to the API and written back from it.
        /// </summary>
        private readonly Dictionary<string, int> _quantitativeNutrients;

        /// <summary>
        /// Receives a nutrient id and its weight base value for each value taken from the response.
        /// </summary>
        private readonly Action<int, object> _setNutrientValue;
        private readonly bool _canExecuteMyAfz;
        private readonly bool _canExecuteMyCvb;
        private readonly bool _isLoggingEnabled;

        public IBestmixSharedBusinessServices SharedBusinessServices { get; }
        #endregion

        #region public methods
        /// <summary>
        /// Runs the whole exchange synchronously and returns true on every path; a denied
        /// permission, a bad configuration or an empty response only shows up in the log.
        /// </summary>
        public bool ExecuteMyPublicApiCalculateIngredient(string method)
        {
            // The call needs both a method name that matches exactly and the matching feature
            // permission; any other string is treated as having no permission.
            if ((method == ApiMethods[0] && _canExecuteMyAfz) || (method == ApiMethods[1] && _canExecuteMyCvb))
            {
                AppendToOutputLog("ExecuteMyPublicApiCalculateIngredient(" + method + ")");
                // RunSync blocks until the asynchronous settings load has finished, because the
                // configured flag checked next is written there.
                AsyncHelpers.RunSync(async () => await SetPublicApiConnectorConfiguration(method));
                if (MyPublicApiConnectorConfigured)
                {
                    var timer = System.Diagnostics.Stopwatch.StartNew();

                    List<CalculatedAnalysisValue> publicApiResponse = null;
                    AsyncHelpers.RunSync(async () =>
                    {
                        SilentLog("=> Begin");
                        //Get ApiNutrientCode per MsNutrientCode in Ingredient.Analysis that is also present in the CrossReferenceTable
                        await GetCrossReferenceCodePerNutrient();
                        var publicApiIngredientToPost = await CreatePublicApiIngredient();
                        var error = method.Contains(ApiMethods[0]) ? MyPublicApiReturnCode.ErrorMyAfz : MyPublicApiReturnCode.ErrorMyCvb;
                        // DefaultValueHandling.Include makes properties holding default values,
                        // such as OutputType All (0), appear in the JSON instead of being left
                        // out.
                        publicApiResponse = await PostToPublicApi(publicApiIngredientToPost.ToJson(new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Include }), error);
                        // A null or empty response skips extraction, so no nutrient values are
                        // set.
                        if (!publicApiResponse.IsNullOrEmpty())
                        {
                            //Extract from the publicApiResponse the analysis values per nutrient and calculate (convert) the api nutrient values back to their corresponding ms values
                            await ExtractIngredient(publicApiResponse);
                        }
                    });
                    timer.Stop();
                    // When the elapsed time is under 2 ms, ticks are added to the log line for
                    // finer resolution; for example, 1 ms is shown with its tick count and 5 ms
                    // without.
                    SilentLog(
                        $"=> End : total elapsed time = {timer.ElapsedMilliseconds} ms" +
                        (timer.ElapsedMilliseconds < 2
                            ? $"  (ticks:{timer.ElapsedTicks})"
                            : "")
                    );
                }
                else
                {
                    SilentLog("> " + method + "-connector is not correctly configured.");
                }
            }
            else
            {
                SilentLog("> no permission to " + method);
            }
            return true;
        }
        #endregion

        #region private methods

        /// <summary>
        /// For a method name not in ApiMethods nothing changes, so MyPublicApiConnectorConfigured
        /// keeps its previous value (false on a new instance).
        /// </summary>
        private async Task SetPublicApiConnectorConfiguration(string method)
        {
            if (ApiMethods.Contains(method))
            {
                var myApplicationSettings = ApiMethodsDictionary[method];
                MyPublicApiConnectorUrl = (string)_applicationSettings.ApplicationSettingsByKey[myApplicationSettings.MyPublicApiConnectorUrlName].Value;
                // The PAT is looked up among the ordinary settings first; if it is absent there,
                // the secure settings are fetched and indexed by the same key name.
                if (!_applicationSettings.ApplicationSettingsByKey.TryGetValue(myApplicationSettings.MyPublicApiConnectorApiPersonalAccessTokenName, out var myPublicApiConnectorApiPersonalAccessToken))
                {
                    // ToDictionary followed by the indexer throws if the secure settings repeat a
                    // key or lack the PAT key.
                    MyPublicApiConnectorApiPAT = (string)(await SharedBusinessServices.ExecuteFunction<List<ListApplicationSetting>>(NorrorelApiFunction.GetSecureApplicationSettings, null, BestmixDomainType.ApplicationSetting)).ToDictionary(x => x.Key, y => (object)y.Value)[myApplicationSettings.MyPublicApiConnectorApiPersonalAccessTokenName];
                }
                else
                {
                    MyPublicApiConnectorApiPAT = (string)myPublicApiConnectorApiPersonalAccessToken.Value;
                }

                MyPublicApiConnectorApiTenantGuid = (string)_applicationSettings.ApplicationSettingsByKey[myApplicationSettings.MyPublicApiConnectorApiTenantGuidName].Value;
                MyConnectorCrossReferenceTableSelections = (ConnectorCrossReferenceTableSelections)_applicationSettings.ApplicationSettingsByKey[myApplicationSettings.ConnectorCrossReferenceTableSellectionsName].Value;

                // The || short-circuits: if the stored flag is already true, the check lambda that
                // reads the properties set above is not run.
                MyPublicApiConnectorConfigured = myApplicationSettings.MyPublicApiConnectorConfigured || myApplicationSettings.IsMyPublicApiConnectorConfigured();
            }
        }

        /// <summary>
        /// A new connection helper is built per call from the current URL, PAT and error marker, so
        /// those must be set beforehand.
        /// </summary>
        private async Task<List<CalculatedAnalysisValue>> PostToPublicApi(string publicAipIngredientRequest, string errorFromPublicApi)
        {
            var timer = System.Diagnostics.Stopwatch.StartNew();
            var connectionHelper = new PublicApiConnectionHelper(MyPublicApiConnectorUrl, MyPublicApiConnectorApiPAT, errorFromPublicApi);
            // The tenant GUID is passed with each POST to the Ingredients/calculate function, and
            // the response is deserialized into CalculatedAnalysisValue lines.
            var response = await connectionHelper.PostToPublicApi<List<CalculatedAnalysisValue>>(EntityName, FunctionName, MyPublicApiConnectorApiTenantGuid, publicAipIngredientRequest);
            timer.Stop();
            SilentLog(
                $"POST to PublicApi action : total elapsed time = {timer.ElapsedMilliseconds} ms" +
                (timer.ElapsedMilliseconds < 2
                    ? $"  (ticks:{timer.ElapsedTicks})"
                    : "")
            );
            return response;
        }

        private async Task<PublicApiCalculateIngredient> CreatePublicApiIngredient()
        {
            // The request header is built first, then AddNutrientsValuesToIngredient replaces its
            // empty Nutrients list.
            var publicApiIngredient = await CreatePublicApiCalculateIngredient();
            await AddNutrientsValuesToIngredient(publicApiIngredient);
            return publicApiIngredient;
        }

        private async Task<PublicApiCalculateIngredient> CreatePublicApiCalculateIngredient()
        {
            // Each code is taken from the matching cross reference table when one is selected and
            // has a mapping, otherwise from the internal code.
            string ingredientCode = await GetApiIngredientCode();
            string IngredientCustomerCode = await GetApiIngredientCustomerCode();
            string siteCode = await GetApiSiteCode();
            string customerCode = await GetApiCustomerOverlayCode();

            var publicApiIngredient = new PublicApiCalculateIngredient
            {
                IngredientCode = ingredientCode,
                IngredientCustomerCode = IngredientCustomerCode,
                SiteCode = siteCode,
                CustomerCode = customerCode,
                OutputType = CalculateIngredientOutputType.All,
                Nutrients = new List<PublicApiCalculateIngredientNutrient>()
            };

            return publicApiIngredient;
        }

        /// <summary>
        /// The unit cross reference table is loaded once and reused for every nutrient in the loop.
        /// </summary>
        private async Task AddNutrientsValuesToIngredient(PublicApiCalculateIngredient publicApiIngredient)
        {
            var unitCrossReference = await GetUnitCrossReferenceTable();
            var publicApiIngredientNutrients = new List<PublicApiCalculateIngredientNutrient>();

            foreach (var nutrientAnalysisValue in _ingredient.Analysis)
            {
                // GetNutrientCode returns null for nutrients that got no API code, so those are
                // left out of the request.
                var nutrientCode = GetNutrientCode(nutrientAnalysisValue.NutrientId);
                if (nutrientCode != null && _quantitativeNutrients.ContainsKey(nutrientAnalysisValue.NutrientCode.NormalizeCode()))
                {
                    // Missing, NaN, infinite and zero values are skipped; for example, a nutrient
                    // with ValueOnProduct 0 is not sent at all.
                    if (nutrientAnalysisValue.ValueOnProduct.HasValue && !nutrientAnalysisValue.ValueOnProduct.Value.IsNaNOrInfinity() && nutrientAnalysisValue.ValueOnProduct.Value != 0)
                    {
                        // The stored value is converted to its display value on the weight base
                        // before sending, and the unit code sent matches that weight base unit.
                        var displayValue = _analysisCalculator.ConvertValueToDisplayValueWeightBase(nutrientAnalysisValue.ValueOnProduct, nutrientAnalysisValue.NutrientId);
                        var unitCode = await GetApiUnitCode(nutrientAnalysisValue.NutrientId, unitCrossReference);
                        publicApiIngredientNutrients.Add(new PublicApiCalculateIngredientNutrient {NutrientCode = nutrientCode, Value = displayValue.GetValueOrDefault(), UnitCode = unitCode});
                    }
                }
            }

            publicApiIngredient.Nutrients = publicApiIngredientNutrients;
        }

        private async Task<string> GetApiIngredientCode()
        {
            // With no ingredient table selected, or no mapping for this ingredient id, the
            // ingredient's own Code is sent.
            var ingredientCrossReferenceTable = MyConnectorCrossReferenceTableSelections?.IngredientCrossReferenceId != null
                ? await SharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(MyConnectorCrossReferenceTableSelections.IngredientCrossReferenceId.Value)
                : null;

            var ingredientCrossReferenceCode = ingredientCrossReferenceTable?.RelationMappings?.FirstOrDefault(x => x.EntityId == _ingredient.Id)?.RelationCode
                 ?? _ingredient.Code;

            return ingredientCrossReferenceCode;
        }

        private async Task<string> GetApiIngredientCustomerCode()
        {
            // General ingredients send no ingredient customer code; site and customer overlay
            // codes are sent instead.
            if (_isGeneralIngredient)
                return null;

            var customerCrossReferenceTable = MyConnectorCrossReferenceTableSelections?.CustomerCrossReferenceId != null
                ? await SharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(MyConnectorCrossReferenceTableSelections.CustomerCrossReferenceId.Value)
                : null;

            var ingredientCustomerCrossReferenceCode = customerCrossReferenceTable?.RelationMappings?.FirstOrDefault(x => x.EntityId == _ingredient.Customer.Id)?.RelationCode
                 ?? _ingredient.Customer.Code;

            return ingredientCustomerCrossReferenceCode;
        }
        private async Task<string> GetApiSiteCode()
        {
            // Only general ingredients send a site code, and only when an overlay exists whose
            // SiteId is not -1.
            if (!_isGeneralIngredient)
                return null;

            var siteOverlay = _ingredientOverlay != null && _ingredientOverlay.SiteId != -1
                ? _ingredientOverlay
                : null;

            if (siteOverlay == null)
                return null;

            var siteCrossReferenceTable = MyConnectorCrossReferenceTableSelections?.SiteCrossReferenceId != null
                ? await SharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(MyConnectorCrossReferenceTableSelections.SiteCrossReferenceId.Value)
                : null;

            var siteCrossReferenceCode = siteCrossReferenceTable?.RelationMappings?.FirstOrDefault(x => x.EntityId == siteOverlay.Site.Id)?.RelationCode
                 ?? siteOverlay.Site.Code;

            return siteCrossReferenceCode;
        }
        private async Task<string> GetApiCustomerOverlayCode()
        {
            // Only general ingredients send an overlay customer code, and only when the overlay's
            // CustomerId is not -1; the customer cross reference table is shared with
            // GetApiIngredientCustomerCode.
            if (!_isGeneralIngredient)
                return null;

            var customerOverlay = _ingredientOverlay != null && _ingredientOverlay.CustomerId != -1
                ? _ingredientOverlay
                : null;

            if (customerOverlay == null)
                return null;

            var customerCrossReferenceTable = MyConnectorCrossReferenceTableSelections?.CustomerCrossReferenceId != null
                ? await SharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(MyConnectorCrossReferenceTableSelections.CustomerCrossReferenceId.Value)
                : null;

            var customerCrossReferenceCode = customerCrossReferenceTable?.RelationMappings?.FirstOrDefault(x => x.EntityId == customerOverlay.Customer.Id)?.RelationCode
                 ?? customerOverlay.Customer.Code;

            return customerCrossReferenceCode;
        }

        /// <summary>
        /// FirstOrDefault on the dictionary yields a default pair whose tuple fields are both null,
        /// so an id with no entry returns null.
        /// </summary>
        private string GetNutrientCode(int nutrientId) => NutrientWithCodeFromCrossReference.FirstOrDefault(x => x.Key == nutrientId).Value.sitecode ??
                 NutrientWithCodeFromCrossReference.FirstOrDefault(x => x.Key == nutrientId).Value.msCode;

        private async Task GetCrossReferenceCodePerNutrient()
        {
            // With no nutrient table selected, each nutrient's own code serves as its API code.
            var nutrientCrossReferenceTable = MyConnectorCrossReferenceTableSelections?.NutrientCrossReferenceId != null
                ? await SharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(MyConnectorCrossReferenceTableSelections.NutrientCrossReferenceId.Value)
                : null;

            foreach (var nutrientAnalysisValue in _ingredient.Analysis)
            {
                // With a table selected, nutrients without a mapping get a null RelationCode and
                // are not added, so they are neither sent nor read back.
                var apiNutrientCode = nutrientCrossReferenceTable != null
                    ? nutrientCrossReferenceTable.RelationMappings.FirstOrDefault(x => x.EntityId == nutrientAnalysisValue.NutrientId)?.RelationCode
                    : nutrientAnalysisValue.NutrientCode;
                if (apiNutrientCode != null)
                {
                    // Add throws on a key already present, so this map is meant to be filled only
                    // once per instance.
                    NutrientWithCodeFromCrossReference.Add(nutrientAnalysisValue.NutrientId, (nutrientAnalysisValue.NutrientCode, apiNutrientCode));
                }
            }
        }

        private Task<string> GetApiUnitCode(int nutrientId, CrossReferenceTable unitCrossReferenceTable)
        {
            // The unit is the weight base unit of the nutrient's formatter in the equation's unit
            // system; its code is swapped for the cross reference code when one is mapped.
            var unitFromUnitSystem = UnitSystemFromEquation.GetFormatter(nutrientId).WeightBaseUnit;
            var unitCode = unitCrossReferenceTable?.RelationMappings?.FirstOrDefault(x => x.EntityId == unitFromUnitSystem.Id)?.RelationCode ?? unitFromUnitSystem.Code;
            return Task.FromResult(unitCode);
        }

        private async Task<CrossReferenceTable> GetUnitCrossReferenceTable()
        {
            var unitCrossReferenceTable = MyConnectorCrossReferenceTableSelections?.UnitCrossReferenceId != null
                ? await SharedBusinessServices.DomainObjectCache.Cache<CrossReferenceTable>(MyConnectorCrossReferenceTableSelections.UnitCrossReferenceId.Value)
                : null;
            return unitCrossReferenceTable;
        }

        private async Task ExtractIngredient(List<CalculatedAnalysisValue> publicApiIngredientResponse)
        {
            var unitCrossReferenceTable = await GetUnitCrossReferenceTable();
            // The converter targets the equation's unit system, the same one used for the unit
            // codes in the request.
            var unitConverter = await UnitConverterFactory.BuildUnitNutrientConverter(SharedBusinessServices, UnitSystemFromEquation.Id);
            foreach (var calculatedAnalysisValue in publicApiIngredientResponse)
            {
                // Response lines are matched by API code against the tuple's sitecode field; when
                // several nutrients share one API code, the first matching entry is used.
                var nutrientKeyValue = NutrientWithCodeFromCrossReference.FirstOrDefault(x => x.Value.sitecode == calculatedAnalysisValue.NutrientCode);
                var nutrientId = nutrientKeyValue.Key;
                // A default pair has key 0, so key 0 is treated as no match and the line is
                // skipped.
                if (nutrientId != default(int))
                {
                    if (calculatedAnalysisValue.Value.HasValue)
                    {
                        // The upper-cased internal code is the key checked in
                        // _quantitativeNutrients, so only those nutrients are written.
                        var nutrientCodeInUpperCase = nutrientKeyValue.Value.msCode.ToUpperInvariant();
                        if (_quantitativeNutrients.ContainsKey(nutrientCodeInUpperCase))
                        {
                            // The response unit code is mapped back to a unit id; without a unit
                            // table or a mapping, the value is passed on unconverted.
                            var unitId = unitCrossReferenceTable?.RelationMappings.FirstOrDefault(x => x.RelationCode == calculatedAnalysisValue.UnitCode)?.EntityId;
                            //convert value to weight base and set nutrient value
                            var nutrientWeightBaseValue = unitId != null
                                ? unitConverter.ConvertValueFromUnitToNutrientUnitSystemWeightBase(calculatedAnalysisValue.Value, unitId.Value, nutrientId, _ingredient.PerBaseForAnalysisUnit)
                                : calculatedAnalysisValue.Value;
                            // The null-conditional call means that without a callback the values
                            // are computed but not written anywhere.
                            _setNutrientValue?.Invoke(nutrientId, nutrientWeightBaseValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes to the output log only when logging is enabled; the entry line in
        /// ExecuteMyPublicApiCalculateIngredient is logged either way.
        /// </summary>
        private void SilentLog(string msg)
        {
            if (_isLoggingEnabled) AppendToOutputLog(msg);
        }
        #endregion
    }
}
