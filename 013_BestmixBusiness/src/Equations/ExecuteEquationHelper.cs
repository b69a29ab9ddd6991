/*
 * Builds script runtimes for equations, runs equation scripts in them, and turns script failures
 * into framework exceptions. CreateNorrorelScriptDynamicRuntime creates a runtime, registers the
 * general function sets and the reference lists the caller asks for, and returns the runtime
 * together with the equation to execute. The Add...Executor methods then register optional
 * function sets on that runtime before ExecuteEquation runs it. Execution first checks each
 * equation against the session's subscription permissions, then runs the script, then maps the
 * executor's error through TryGetEquationError. A subscription failure comes back as a failed
 * EquationResult, while every other error is thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.MyFeedPrint;
using Bestmix.Business.Helpers.CalveTix;
using Bestmix.Business.Helpers.Sustell;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Equations.Converters;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Jaldatia.EquationKeywordParser.Enums;

namespace Bestmix.Business.Equations
{
    /// <summary>
    /// The logging flag affects three things: whether editor runtimes translate ids to codes,
    /// whether nested equations translate codes back to ids, and whether error messages quote the
    /// failing script line.
    /// </summary>
    public class ExecuteEquationHelper
    {
        /// <summary>
        /// Static, so every instance shares it. Each runtime takes the entry for its equation's
        /// DomainSubTypeName, which means equations of the same subtype reuse one cache entry.
        /// </summary>
        private static readonly NorrorelScriptRuntimeCacheByEquationType ScriptRuntimeCacheByEquationType = new NorrorelScriptRuntimeCacheByEquationType();

        private readonly IBestmixSharedBusinessServices _businessServices;
        private readonly bool _isLoggingEnabled;
        /// <summary>
        /// Read once from the session in the constructor. Every subscription check in this class
        /// uses this set, including the checks for nested equations.
        /// </summary>
        private readonly Norrorel.Framework.Security.PermissionSet _permissionSet;

        public ExecuteEquationHelper(IBestmixSharedBusinessServices businessServices, bool isLoggingEnabled)
        {
            _businessServices = businessServices;
            _isLoggingEnabled = isLoggingEnabled;
            _permissionSet = _businessServices.Context.Session.PermissionSet;
        }

        /// <summary>
        /// Returns the runtime together with the equation to execute. When an editor clone is made,
        /// Item2 is that translated clone rather than the argument, so callers should run Item2.
        /// Each optional reference list is registered only when its flag or folder name asks for
        /// it. The Equations list is always registered.
        /// </summary>
        public async Task<Tuple<NorrorelScriptRuntime, Equation>> CreateNorrorelScriptDynamicRuntime(
            NorrorelDomainType domaintype, Equation equation, Equations.ScriptValueConverters.ScriptValueConverterFactory converterFactory,
            bool runsInEditor, string foldersName = null, bool addSites = false, bool addCustomers = false, bool addLookupTables = false, string overrideFoldersScriptPropertyName = null)
        {
            // The runtime takes the equation's subtype and data language, the context's
            // client-side flag and time zone, and the cached entry for that subtype.
            NorrorelScriptRuntime dr = new NorrorelScriptRuntime(
                domaintype, equation.DomainSubTypeName, _isLoggingEnabled, converterFactory,
                _businessServices.Context.RunsOnClientSide, equation.DataLanguageId, _businessServices.Context.CurrentTimeZoneId,
                ScriptRuntimeCacheByEquationType.Get(equation.DomainSubTypeName));

            // The factory receives the business services here, after it has already been handed to
            // the runtime's constructor.
            converterFactory.SharedBusinessServices = _businessServices;

            dr.AddFunctions(new NorrorelScriptFunctions());
            dr.AddFunctions(new Domain.Equations.EquationFunctions(runsInEditor));
            dr.AddFunctions(new Domain.Equations.EquationDateFunctions());
            // Nested equation calls from a script are resolved through NestedEquationGetter, which
            // checks the subscription and then loads the called equation by id.
            dr.AddFunctions(new Domain.Equations.EquationNestedExecutor(equation, NestedEquationGetter));

            IEnumerable<ListFolder> folders = null;
            IEnumerable<ListSite> sites = null;
            IEnumerable<ListCustomer> customers = null;
            IEnumerable<ListEquation> listequations = null;
            IEnumerable<ListLookupTable> lookupTables = null;

            // In the editor without logging, TranslateIdsCodes converts ids in the script to
            // codes. It works on the object returned by Clone, not on the instance passed in. With
            // logging enabled, the equation is used as given.
            if (runsInEditor && !_isLoggingEnabled)
            {
                equation = equation.Clone();
                await new EquationHelper(_businessServices).TranslateIdsCodes(equation, CodeMappingDirection.FromIdToCode);
            }

            if (foldersName != null)
            {
                // Keeps only folders whose DomainTypeName equals foldersName exactly. ToList makes
                // the filter run once, here, rather than each time the sequence is enumerated.
                folders = _businessServices.ListObjectCache.Get<ListFolder>().Where(x => x.DomainTypeName == foldersName).ToList();
            }

            if (addSites)
            {
                sites = _businessServices.ListObjectCache.Get<ListSite>();
            }
            if (addCustomers)
            {
                customers = _businessServices.ListObjectCache.Get<ListCustomer>();
            }

            if (addLookupTables)
            {
                lookupTables = _businessServices.ListObjectCache.Get<ListLookupTable>();
            }

            // Fetched regardless of the flags, because the Equations reference list is always
            // registered.
            listequations = _businessServices.ListObjectCache.Get<ListEquation>();

            if (foldersName != null)
            {
                // Scripts see the folder list under the name "Folders" unless
                // overrideFoldersScriptPropertyName supplies another name.
                dr.AddReferenceList<Domain.Scripting.Common.RefLists.Folders, ListFolder>(overrideFoldersScriptPropertyName ?? "Folders", folders?.ToList());
            }

            if (addSites)
            {
                dr.AddReferenceList<Domain.Scripting.Common.RefLists.Sites, ListSite>("Sites", sites?.ToList());
            }

            if (addCustomers)
            {
                dr.AddReferenceList<Domain.Scripting.Common.RefLists.Customers, ListCustomer>("Customers", customers?.ToList());
            }

            if (addLookupTables)
            {
                dr.AddReferenceList<Domain.Scripting.Common.RefLists.LookupTables, ListLookupTable>("LookupTables", lookupTables?.ToList());
            }

            dr.AddReferenceList<Domain.Scripting.Common.RefLists.Equations, ListEquation>("Equations", listequations?.ToList());
            
            return new Tuple<NorrorelScriptRuntime, Equation>(dr, equation);
        }

        /// <summary>
        /// Called by the runtime when a script invokes another equation. It blocks on the async
        /// cache calls through RunSync. A failed subscription check is caught inside the lambda and
        /// rethrown after RunSync returns; in that case the equation is never loaded. With logging
        /// enabled and a non-blank script, codes are translated back to ids on a clone. This is the
        /// opposite direction to the editor translation in CreateNorrorelScriptDynamicRuntime.
        /// </summary>
        private Equation NestedEquationGetter(int eqId)
        {
            Equation equation = null;
            Exception exception = null;
            AsyncHelpers.RunSync(async () => {
                ListEquation le = _businessServices.ListObjectCache.Get<ListEquation>(eqId);
                try
                {
                    if (!_permissionSet.IsPermittedBySubscription(le))
                    {
                        throw new EquationHasInvalidSubscriptionException(le.Code);
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    return;
                }
                equation = await _businessServices.DomainObjectCache.Cache<Equation>(eqId, true);
                if (_isLoggingEnabled)
                {
                    if (!string.IsNullOrWhiteSpace(equation?.EquationScript?.EquationScriptText))
                    {
                        equation = equation.Clone();
                        await new EquationHelper(_businessServices).TranslateIdsCodes(equation, CodeMappingDirection.FromCodeToId);
                    }
                }
            });
            // The exception captured in the lambda is rethrown here, on the calling thread, once
            // the synchronous wait has finished.
            if (exception != null)
            {
                throw exception;
            }

            // A missing equation, a missing script object and blank script text all end up here.
            // Each becomes a Scripting exception naming the requested id.
            if (string.IsNullOrWhiteSpace(equation?.EquationScript?.EquationScriptText))
            {
                throw new NorrorelException(NorrorelExceptionCode.Scripting, 
                    $"Error\u00A0getting\u00A0script\u00A0id:{eqId}");
            }

            return equation;
        }

        /// <summary>
        /// Registers the lookup table functions. The executor loads tables through
        /// LookupTableGetter and receives the parameter calculator, the current parameter values
        /// and the nutrient setter callback unchanged.
        /// </summary>
        public void AddEquationLookupTableExecutor(NorrorelScriptRuntime dr, ParameterValueCollection currentParameterValues, 
            Calculation.ParameterCalculator parameterCalculator, Action<int, BestmixFormulaNutrientValueType, BestmixNutrientConstraintProperty, object> setNutrientValue)
        {
            EquationLookupTableExecutor executor = new EquationLookupTableExecutor(
                LookupTableGetter, parameterCalculator, currentParameterValues, setNutrientValue
            );

            dr.AddFunctions(executor);
        }

        /// <summary>
        /// Loads the table synchronously from the domain cache and refreshes its parameter values
        /// inside the same blocking call. A null table becomes a Scripting exception naming the id.
        /// </summary>
        private LookupTable LookupTableGetter(int lookupTableId)
        {
            LookupTable lookupTable = null;
            AsyncHelpers.RunSync(async () =>
            {
                lookupTable = await _businessServices.DomainObjectCache.Cache<LookupTable>(lookupTableId, false);
                Bestmix.Business.Helpers.LookupTables.LookupTableParameterValuesHelper helper = new Bestmix.Business.Helpers.LookupTables.LookupTableParameterValuesHelper();
                helper.RefreshLookupTableParameterValues(lookupTable);
            });

            if (lookupTable == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.Scripting,
                    $"Error\u00A0getting\u00A0lookup table\u00A0id:{lookupTableId}");
            }

            return lookupTable;
        }

        /// <summary>
        /// The key must hold an integer id: if ToNullableInt yields null, .Value throws
        /// InvalidOperationException. Returns the first value the helper created, or null when it
        /// created none.
        /// </summary>
        public ParameterValue AddParameterValue(
            ParameterValueHelper parameterValueHelper, ParameterValueCollection parameterValueCollection, string key)
        {
            return parameterValueHelper.AddNewParameterValue<ParameterValue>(parameterValueCollection, key.ToNullableInt().Value).FirstOrDefault();
        }

        /// <summary>
        /// Registers the SFR web service functions. Application settings are built fresh from the
        /// context on each call, and the ingredient, nutrient map, calculator and setter are passed
        /// through unchanged.
        /// </summary>
        public void AddEquationSfrWebserviceExecutor(NorrorelScriptRuntime dr, Ingredient ingredient, Dictionary<string, int> quantitativeNutrients,
            IAnalysisCalculator analysisCalculator, Action<int, object> setNutrientValue)
        {
            EquationSfrWebserviceExecutor executor = new EquationSfrWebserviceExecutor(new ApplicationSettings(_businessServices.Context), 
                ingredient, quantitativeNutrients, analysisCalculator, setNutrientValue);

            dr.AddFunctions(executor);
        }

        /// <summary>
        /// Registers the full CalveTix executor, which needs the input-data callback, the user and
        /// the tenant. AddCalveTixExecutor below registers a variant built only from settings and
        /// permissions.
        /// </summary>
        public async Task AddCalveTixExecutorFormula(NorrorelScriptRuntime dr, bool isLoggingEnabled, bool runsInEditor, Func<CalveTixInputData> getCalveTixInputData)
        {
            int userId = _businessServices.Context.Session.LoggedInUserId;
            // The logged-in user is loaded so their per-environment CalveTix user id can be
            // passed to the executor.
            User currentUser = await _businessServices.DomainObjectCache.Cache<User>(userId, true);

            // If the session has no tenant guid, the fixed fallback "NORROREL_GUID" is passed in
            // its place.
            EquationCalveTixExecutor executor = new EquationCalveTixExecutor(_businessServices.ApplicationSettings, _businessServices.Context.Permissions,
                ((Norrorel.Framework.Session.NorrorelSessionBase)_businessServices.Context.Session).TenantGuid ?? "NORROREL_GUID", userId, new CalveTixHelper(), isLoggingEnabled, runsInEditor, getCalveTixInputData, currentUser.GetCalveTixUserId(_businessServices.ApplicationSettings.CalveTixEnvironment));

            dr.AddFunctions(executor);
        }

        /// <summary>
        /// This variant gets only settings and permissions, with no input callback, user, tenant or
        /// logging flags.
        /// </summary>
        public void AddCalveTixExecutor(NorrorelScriptRuntime dr)
        {
            dr.AddFunctions(new EquationCalveTixExecutor(_businessServices.ApplicationSettings, 
                _businessServices.Context.Permissions));
        }

        /// <summary>
        /// Full Sustell executor. Besides the formula and the input callback, it receives the
        /// context's client-side flag.
        /// </summary>
        public void AddSustellExecutor(NorrorelScriptRuntime dr, bool isLoggingEnabled, bool runsInEditor, Formula formula, Func<SustellInputData> getSustellInputData)
        {
            EquationSustellExecutor executor = new EquationSustellExecutor(_businessServices.ApplicationSettings, new SustellHelper(), isLoggingEnabled, runsInEditor,
                formula, getSustellInputData, _businessServices.Context.RunsOnClientSide);
            dr.AddFunctions(executor);
        }

        /// <summary>
        /// Settings-only Sustell variant, with no formula or input data.
        /// </summary>
        public void AddSustellExecutor(NorrorelScriptRuntime dr)
        {
            dr.AddFunctions(new EquationSustellExecutor(_businessServices.ApplicationSettings));
        }

        /// <summary>
        /// Unlike the other executors, this one receives the whole business-services object along
        /// with the ingredient, its overlay, the unit system and the nutrient setter.
        /// </summary>
        public void AddMyPublicApiExecutor(NorrorelScriptRuntime dr, Ingredient ingredient, IIngredientOverlay ingredientOverlay, ListUnitSystem unitSystem, IAnalysisCalculator analysisCalculator,
            bool isLoggingEnabled, Dictionary<string, int> quantitativeNutrients, Action<int, object> setNutrientValue)
        {
            MyPublicApiCalculateIngredientExecutor executor = new MyPublicApiCalculateIngredientExecutor(
                _businessServices, ingredient, ingredientOverlay, unitSystem, analysisCalculator, isLoggingEnabled, quantitativeNutrients, setNutrientValue);

            dr.AddFunctions(executor);
        }

        /// <summary>
        /// Full MyFeedPrint executor. The site-overlay flag and the debug callback
        /// setIngredientSiteOvlForDebug are passed through as given.
        /// </summary>
        public void AddMyFeedPrintExecutor(NorrorelScriptRuntime dr, bool isSiteOvlSelected, bool isLoggingEnabled, bool runsInEditor, Ingredient ingredient, Func<Domain.Dtos.MyFeedPrint.MyFeedPrintInputData> getMyFeedPrintInputData,
            Func<string, bool> setIngredientSiteOvlForDebug)
        {
            EquationMyFeedPrintExecutor executor = new EquationMyFeedPrintExecutor(_businessServices.ApplicationSettings, isSiteOvlSelected, new MyFeedPrintHelper(), isLoggingEnabled, runsInEditor, 
                ingredient, getMyFeedPrintInputData, setIngredientSiteOvlForDebug);
            dr.AddFunctions(executor);
        }

        /// <summary>
        /// Lightweight variant that takes only settings and the site-overlay flag.
        /// </summary>
        public void AddMyFeedPrintExecutor(NorrorelScriptRuntime dr, bool isSiteOvlSelected)
        {
            dr.AddFunctions(new EquationMyFeedPrintExecutor(_businessServices.ApplicationSettings, isSiteOvlSelected));
        }

        /// <summary>
        /// The analysis converter comes from the converters already registered on the runtime. The
        /// as cast leaves it null when that converter is missing or is not an
        /// IAnalysisValueScriptConverter. The parameter value helper is awaited before the executor
        /// is built.
        /// </summary>
        public async Task AddDairySimExecutorFormula(NorrorelScriptRuntime dr, Formula formula, Dictionary<int, Domain.DomainObjectInterfaces.INutrient> nutrientById, Func<Business.Equations.DairySim.DairySimInputData> getDairySimInputData,
            bool isLoggingEnabled)
        {
            var applicationSettings = new ApplicationSettings(_businessServices.Context);
            ParameterValueHelper parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices);
            var analysisValueConverter = dr.GetConverter(typeof(IAnalysisValueScriptConverter)) as IAnalysisValueScriptConverter;
            DairySim.EquationDairySimExecutor executor = new DairySim.EquationDairySimExecutor(applicationSettings, _businessServices.Context.Permissions,
                analysisValueConverter, parameterValueHelper, nutrientById, formula, getDairySimInputData, isLoggingEnabled);

            dr.AddFunctions(executor);
        }

        /// <summary>
        /// Lightweight DairySim variant, with no formula, converter or input callback.
        /// </summary>
        public void AddDairySimExecutor(NorrorelScriptRuntime dr)
        {
            var applicationSettings = new ApplicationSettings(_businessServices.Context);
            dr.AddFunctions(new DairySim.EquationDairySimExecutor(applicationSettings, 
                _businessServices.Context.Permissions));
        }

        /// <summary>
        /// Builds two converters: a unit converter for equationUnitSystemId and a nutrient
        /// converter for uphPredictionUnitSystemId. Either id may be null and is passed unchanged
        /// to the factory.
        /// </summary>
        public async Task AddUpHPredictionExecutorFormula(NorrorelScriptRuntime dr, Formula formula, int? equationUnitSystemId, int? uphPredictionUnitSystemId,
            Func<Business.Equations.UpHPrediction.UpHPredictionInputData> getUpHPredictionInputData, bool isLoggingEnabled)
        {
            var applicationSettings = new ApplicationSettings(_businessServices.Context);
            UnitConverter unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices, equationUnitSystemId);
            UnitConverterNutrient unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_businessServices, uphPredictionUnitSystemId);
            UpHPrediction.EquationUpHPredictionExecutor executor = new UpHPrediction.EquationUpHPredictionExecutor(_businessServices, applicationSettings, _businessServices.Context.Permissions,
                unitConverter, unitConverterNutrient, formula, getUpHPredictionInputData, isLoggingEnabled);

            dr.AddFunctions(executor);
        }

        /// <summary>
        /// Lightweight UpH prediction variant, built from settings and permissions only.
        /// </summary>
        public void AddUpHPredictionExecutor(NorrorelScriptRuntime dr)
        {
            var applicationSettings = new ApplicationSettings(_businessServices.Context);
            dr.AddFunctions(new UpHPrediction.EquationUpHPredictionExecutor(applicationSettings,
                _businessServices.Context.Permissions));
        }

        /// <summary>
        /// Wraps the single equation in a list so it passes through the same subscription check,
        /// executor setup and error mapping as the batch form.
        /// </summary>
        public EquationResult ExecuteEquation(Equation equation, NorrorelScriptRuntime dr)
        {
            return ExecuteEquation(new List<Equation> { equation}, dr);
        }

        /// <summary>
        /// Only EquationHasInvalidSubscriptionException becomes a failed result carrying the
        /// no-valid-subscription label. Script errors raised by ExecuteEquationInner propagate to
        /// the caller.
        /// </summary>
        public EquationResult ExecuteEquation(IReadOnlyCollection<Equation> equationEnumerator, NorrorelScriptRuntime dr)
        {
            try
            {
                ExecuteEquationInner(equationEnumerator, dr);

                return EquationResult.Completed();
            }
            catch (EquationHasInvalidSubscriptionException)
            {
                return EquationResult.Failed(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute);
            }
        }

        private void ExecuteEquationInner(IReadOnlyCollection<Equation> equationEnumerator, NorrorelScriptRuntime dr)
        {
            // Every equation is checked before any script runs. A single unpermitted equation
            // therefore stops the whole batch with nothing executed.
            foreach (Equation e in equationEnumerator)
            {
                if (!_permissionSet.IsPermittedBySubscription(e))
                {
                    throw new EquationHasInvalidSubscriptionException(e.Code);
                }
            }

            // One executor serves the whole batch, so every equation shares the same runtime, its
            // functions and its state. The using block disposes the executor even when an error is
            // thrown.
            using (INorrorelScriptExecutor scriptObject = _businessServices.CreateScriptExecutor())
            {
                Exception firstException = null;

                scriptObject.Initialize();

                scriptObject.Runtime = dr;

                foreach (Equation e in equationEnumerator)
                {
                    string equationScriptText = e.EquationScript.EquationScriptText;
                    // Each script run is tracked as a script dependency labelled with the
                    // equation's code.
                    using (NorrorelTracker.StartDependency(NorrorelTrackDependencyType.Script, "SCRIPT Execution of equation '" + e.Code + "'"))
                    {
                        scriptObject.Execute(e.Code, equationScriptText);
                    }
                    // The first equation error is kept; later results do not overwrite it.
                    // All equations still run before anything is thrown.
                    firstException = firstException ?? TryGetEquationError(e, scriptObject, dr, equationScriptText);
                }

                if (firstException != null)
                {
                    throw firstException;
                }
            }
        }

        /// <summary>
        /// Chooses the error to report in a fixed order. First, an exception from a nested equation
        /// stored on the runtime. Next, a script error whose text holds a hex code and a known
        /// token name, which becomes a translatable exception. Otherwise, GenerateError builds a
        /// plain message. Returns null when GenerateError finds no error text.
        /// </summary>
        private Exception TryGetEquationError(Equation equation, INorrorelScriptExecutor scriptExecutor, NorrorelScriptRuntime dr, string equationScriptText)
        {
            Exception resultException = null;
            if (dr.NestedEquationException != null)
            {
                resultException = dr.NestedEquationException;
            }
            else if (TryGenerateTranslatableError(scriptExecutor.ScriptError?.Name ?? equation.Code, scriptExecutor.ScriptError,
                ref equationScriptText, out TokenWithParameters translateToken, out NorrorelExceptionCode exceptionCode, out TokenWithParameters descriptionToken))
            {
                resultException = new NorrorelException(exceptionCode, 
                    translateToken, descriptionToken);
            }
            else
            {
                var exceptionMessage = GenerateError(scriptExecutor.ScriptError?.Name ?? equation.Code,
                    scriptExecutor.ScriptError, ref equationScriptText, out exceptionCode, out descriptionToken);
                if (exceptionMessage != null)
                {
                    resultException = new NorrorelException(exceptionCode, 
                        exceptionMessage)
                    {
                        DescriptionToken = descriptionToken
                    };
                }
            }

            return resultException;
        }


        /// <summary>
        /// Uses an executor the caller has already prepared. The result mapping is the same as in
        /// the batch overloads.
        /// </summary>
        public EquationResult ExecuteEquation(Equation equation, INorrorelScriptExecutor scriptExecutor, NorrorelScriptRuntime dr)
        {
            try
            {
                ExecuteEquationInner(equation, scriptExecutor, dr);

                return EquationResult.Completed();
            }
            catch (EquationHasInvalidSubscriptionException)
            {
                return EquationResult.Failed(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute);
            }
          
        }

        /// <summary>
        /// Same steps as the batch form for one equation, but the caller owns the executor: it is
        /// not initialized, bound to dr or disposed here. dr is consulted only for a nested
        /// equation exception.
        /// </summary>
        private void ExecuteEquationInner(Equation equation, INorrorelScriptExecutor scriptExecutor, NorrorelScriptRuntime dr)
        {
            if (!_permissionSet.IsPermittedBySubscription(equation))
            {
                throw new EquationHasInvalidSubscriptionException(equation.Code);
            }

            var equationScriptText = equation.EquationScript.EquationScriptText;
            scriptExecutor.Execute(equation.Code, equationScriptText);

            var exception = TryGetEquationError(equation, scriptExecutor, dr, equationScriptText);
            if (exception != null)
            {
                throw exception;
            }
        }

        private string GetLineInfo(int? line, ref string equationScriptText)
        {
            var lineInfo = $"{line}";
            if (_isLoggingEnabled && line != null && equationScriptText.Length > 0)
            {
                // Splitting on all three break styles counts lines correctly even when a script
                // mixes them.
                var scriptLines = equationScriptText.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                if (line >= 1 && line <= scriptLines.Length)
                {
                    lineInfo = $"{line} '{scriptLines[line.Value - 1].Trim()}'";
                }
            }

            return lineInfo;
        }

        /// <summary>
        /// Succeeds only when the error text contains "(&amp;h&lt;hex&gt;) &lt;rest&gt;" and
        /// &lt;rest&gt; is the name of a known translate token. For example, "(&amp;h1F) Abc" looks
        /// up "Abc". The match is unanchored, so the prefix may appear anywhere in the text. On
        /// success the token gets the code and the line info as parameters. On false,
        /// translateToken is null, but the other outputs are still set.
        /// </summary>
        private bool TryGenerateTranslatableError(string equationCode, NorrorelScriptError scriptError, ref string equationScriptText,
            out TokenWithParameters translateToken, out NorrorelExceptionCode exceptionCode,
            out TokenWithParameters descriptionToken)

        {
            translateToken = null;
            // The error's CodeName is mapped to an exception code. An unknown or missing name
            // falls back to Scripting.
            exceptionCode = NorrorelExceptionCode.GetByName(scriptError?.CodeName) ?? NorrorelExceptionCode.Scripting;

            descriptionToken = new TokenWithParameters(BestmixToken.ErrMsg_EquationError);

            if (scriptError != null)
            {
                var expr = "\\(&[hH][0-9a-fA-F]+\\) (.*)";
                Regex r1 = new Regex(expr);
                Match m1 = r1.Match(scriptError.Error);
                if (m1.Success)
                {
                    var token = NorrorelTranslateToken.GetByName(m1.Groups[1].Value);
                    if (token != null)
                    {
                        translateToken = new TokenWithParameters(token)
                            .WithParameter(equationCode)
                            .WithParameter(GetLineInfo(scriptError.LineNumber, ref equationScriptText));
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Builds a plain message for errors not handled as translatable. It checks in order: the
        /// SFR error marker, the SFR warning marker, a hex-prefixed known token, and then a generic
        /// formatted message. It returns null only when there is no error text at all.
        /// </summary>
        private string GenerateError(string equationCode, NorrorelScriptError error, ref string equationScriptText, out NorrorelExceptionCode exceptionCode, out TokenWithParameters descriptionToken)
        {
            exceptionCode = NorrorelExceptionCode.GetByName(error?.CodeName) ?? NorrorelExceptionCode.Scripting;

            descriptionToken = new TokenWithParameters(BestmixToken.ErrMsg_EquationError);

            var expr = "\\(&[hH][0-9a-fA-F]+\\) (.*)";
            Regex r1 = new Regex(expr);

            var errorMessage = error?.Error;

            if (errorMessage != null)
            {
                // The error marker is tested before the warning marker, so a message containing
                // both is reported as an SFR error. The marker and any hex prefixes are removed
                // from the returned text, and the description names the equation.
                if (errorMessage.Contains(EquationSfrWebserviceExecutor.SfrReturnCode.Error))
                {
                    exceptionCode = NorrorelExceptionCode.ScriptingSfrError;
                    descriptionToken = new TokenWithParameters(BestmixToken.ErrMsg_SfrEquationError).WithParameter(equationCode);
                    errorMessage = errorMessage.Replace(EquationSfrWebserviceExecutor.SfrReturnCode.Error, "");
                    errorMessage = Regex.Replace(errorMessage, "\\(&[hH][0-9a-fA-F]+\\)", ""); // remove stupid (&h2F8A)
                    return errorMessage;
                }

                if (errorMessage.Contains(EquationSfrWebserviceExecutor.SfrReturnCode.Warning))
                {
                    exceptionCode = NorrorelExceptionCode.ScriptingSfrWarnings;
                    descriptionToken = new TokenWithParameters(BestmixToken.ErrMsg_SfrEquationWarning).WithParameter(equationCode);
                    errorMessage = errorMessage.Replace(EquationSfrWebserviceExecutor.SfrReturnCode.Warning, "");
                    errorMessage = Regex.Replace(errorMessage, "\\(&[hH][0-9a-fA-F]+\\)", ""); // remove stupid (&h2F8A)
                    return errorMessage;
                }

                // When the text after the hex prefix names a known token, that name alone is
                // returned as the message.
                Match m1 = r1.Match(errorMessage);
                if (m1.Success)
                {
                    var token = NorrorelTranslateToken.GetByName(m1.Groups[1].Value);
                    if (token != null)
                    {
                        return m1.Groups[1].Value;
                    }
                }
            }

            if (errorMessage != null)
            {
                errorMessage = $"Equation code: {equationCode}, Line: {GetLineInfo(error.LineNumber, ref equationScriptText)}, Error: {errorMessage}";

                return errorMessage;
            }

            return errorMessage;
        }

    }
}
