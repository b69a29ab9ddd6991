/*
 * Sets up and runs formula equations, and gathers the input data for the Sustell integration. The
 * static builder fetches CalveTix and UpH Prediction data and reduces them to configuration flags.
 * It then constructs the helper and makes sure the domain object cache holds full lists of six
 * types, fetching any missing ones in a single request. The per-equation Execute runs one equation
 * under _globalLock with dependency tracking. The map-based Execute checks subscriptions, loads
 * the equations, runs them in order through that per-equation overload and then sets ingredient
 * overlays. GetSustellInputData reads the current _formula, so it relies on that field being set
 * first.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.DairySim;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.CalveTix;
using Bestmix.Business.Helpers.UpHPrediction;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.RationTemplate;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.DairySim;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.CalveTix;
using Bestmix.Domain.Dtos.UpHPredictionData;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Equations;
using Bestmix.Domain.FunctionArguments.Sustell;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Equations;

public partial class ExecuteFormulaEquationHelper
{
    /// <summary>
    /// Used for function calls, caches and session permissions; the constructor also reads all
    /// integration settings from it.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly ApplicationSettings _applicationSettings;

    
    /// <summary>
    /// Formula currently being processed; GetSustellInputData walks it and reads its Id, so it must
    /// be non-null when that method runs.
    /// </summary>
    private Formula _formula;
    /// <summary>
    /// Dry matter nutrient id, copied once from the application settings in the constructor.
    /// </summary>
    private int? _systemNutrientDryMatterId;
    private IEnumerable<INutrient> _nutrients;
    private Dictionary<int, INutrient> _nutrientsById;
    private bool _changes = false;

    private bool _changedSupplyValues = false;


    private FormulaEquationHelper _formulaEquationHelper;
    private FormulaCalculatePricesHelper _formulaCalculatePricesHelper;
    private FormulaCache _formulaCache;
    private List<NorrorelTypedId> _subOptimalFormulas;
    private List<FormulaInfeasibleConstraintRow> _formulaInfeasibleConstraintRows;

    private double? _baseUnitVolume;

    //  Sustell
    private readonly int? _sustellInputParameterCrossReferenceId;
    /// <summary>
    /// The Sustell ids are read with .Value in GetSustellInputData, so a null id there throws
    /// InvalidOperationException.
    /// </summary>
    private readonly int? _sustellIngredientCrossReferenceId;
    private readonly int? _sustellResultParameterCrossReferenceId;
    private readonly int? _sustellAnimalTypeCrossReferenceId;
    private readonly int? _sustellOriginCrossReferenceId;
    private readonly int? _sustellNutrientCrossReferenceId;
    private readonly int? _sustellUnitSystemId;
    /// <summary>
    /// Taken directly from ApplicationSettings.IsSustellConfigured, unlike the CalveTix and UpH
    /// flags, which the builder computes and passes in.
    /// </summary>
    private readonly bool _isSustellConfigured;

    //  CalveTix
    private readonly int? _calveTixRecipeRationParameterCrossReferenceId;
    private readonly int? _calveTixIngredientCrossReferenceId;
    private readonly int? _calveTixResultParameterCrossReferenceId;
    private readonly int? _calveTixUnitSystemId;
    /// <summary>
    /// Computed by the builder against CalveTix data that is empty when no CalveTix environment is
    /// set.
    /// </summary>
    private readonly bool _isCalveTixConfigured;

    // DairySim
    private readonly int? _dairySimCustomerCrossReferenceId;
    private readonly int? _dairySimCoefficientSetCrossReferenceId;
    private readonly int? _dairySimNutrientCrossReferenceId;
    private readonly int? _dairySimInputParameterCrossReferenceId;
    private readonly int? _dairySimResultParameterCrossReferenceId;
    /// <summary>
    /// Computed in the constructor from DairySim data that is fetched there and not kept.
    /// </summary>
    private readonly bool _isDairySimConfigured;

    //	UpH Prediction
    private readonly int? _upHPredictionNutrientCrossReferenceId;
    private readonly int? _upHPredictionLibraryItemId;
    private readonly int? _upHPredictionUnitSystemId;
    /// <summary>
    /// Passed in by the builder, which fetches the UpH data on every build.
    /// </summary>
    private readonly bool _isUpHPredictionConfigured;

    /// <summary>
    /// Only way to get an instance, since the constructor is private. Fetches integration data,
    /// creates the helper, then fills the domain object cache before returning it, so the cache
    /// work completes before the caller gets the helper.
    /// </summary>
    public static async Task<ExecuteFormulaEquationHelper> BuildExecuteFormulaEquationHelper(IBestmixSharedBusinessServices businessServices)
    {
        CalveTixData calveTixData;
        // Without a CalveTix environment setting no data is requested and an empty
        // CalveTixData is used, so the configuration check below runs against empty data.
        if(string.IsNullOrEmpty(businessServices.ApplicationSettings.CalveTixEnvironment))
        {
            calveTixData = new CalveTixData();
        }
        else
        {
            calveTixData = await businessServices.ExecuteFunction<CalveTixData> (ApiFunction.GetCalveTixData, null, Domain.DomainTypes.BestmixDomainType.Recipe);
        }
        // Requested on every build, with no environment check like the one CalveTix has.
        var upHPredictionData = await businessServices.ExecuteFunction<UpHPredictionData> (ApiFunction.GetUpHPredictionData, null, Domain.DomainTypes.BestmixDomainType.Recipe);

        // Only the settings needed without a project or dairy cattle are required here.
        var isCalveTixConfigured = businessServices.ApplicationSettings.IsCalveTixConfigured(calveTixData, project: false, dairyCattle: false);
        var isUpHPredictionConfigured = businessServices.ApplicationSettings.IsUpHPredictionConfigured(upHPredictionData);
        var executeFormulaEquationHelper = new ExecuteFormulaEquationHelper(businessServices, 
                                                                            isCalveTixConfigured, 
                                                                            isUpHPredictionConfigured);


        // Each flag is true when the cache lacks the full list of that type; together they decide
        // what the single related-data request below asks for.
        var getNutrients = !businessServices.DomainObjectCache.ContainsFullList(typeof(Nutrient));
        var getParameters = !businessServices.DomainObjectCache.ContainsFullList(typeof(Parameter));
        var getAnimalTypes = !businessServices.DomainObjectCache.ContainsFullList(typeof(AnimalType));
        var getCoefficients = !businessServices.DomainObjectCache.ContainsFullList(typeof(Coefficient));
        var getRecipeTemplates = !businessServices.DomainObjectCache.ContainsFullList(typeof(RecipeTemplate));
        var getRationTemplates = !businessServices.DomainObjectCache.ContainsFullList(typeof(RationTemplate));

        // Stays null when all six lists are already cached; each branch below reads it only when
        // its own flag is true, and that case implies it was fetched.
        EquationRelatedData relatedData = null;
        if (getNutrients || getParameters || getAnimalTypes || getCoefficients || getRecipeTemplates || getRationTemplates)
        {
            var arg = new EquationRelatedData()
            {
                GetNutrients = getNutrients,
                GetParameters = getParameters, 
                GetAnimalTypes = getAnimalTypes,
                GetCoefficients = getCoefficients,
                GetRecipeTemplates = getRecipeTemplates,
                GetRationTemplates = getRationTemplates
            };

            // The argument asks only for what is missing. For example, if only nutrients and
            // coefficients are absent, one call returns just those two lists and the other four
            // come from the cache calls below.
            var jsonEquationRelatedData = (await businessServices.ExecuteFunction(ApiFunction.GetEquationRelatedData, new Recipe(), arg)).Result.Json;
            
             relatedData = jsonEquationRelatedData.FromJson<EquationRelatedData>();
        }

        // This fetched-or-cached choice repeats for all six types: a fetched list is stored as the
        // full list, otherwise Cache<T>(true) is awaited for the type.
        if (getNutrients)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.Nutrients, fullList: true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<Nutrient>(true);
        }

        if (getParameters)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.Parameters, fullList: true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<Parameter>(true);
        }

        if (getAnimalTypes)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.AnimalTypes, fullList: true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<AnimalType>(true);
        }

        if (getCoefficients)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.Coefficients, fullList: true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<Coefficient>(true);
        }

        if (getRecipeTemplates)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.RecipeTemplates, fullList: true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<RecipeTemplate>(true);
        }

        if (getRationTemplates)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.RationTemplates, fullList: true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<RationTemplate>(true);
        }

        // Returned only after all six types have been handled.
        return executeFormulaEquationHelper;
    }

    /// <summary>
    /// Copies the integration settings once. CalveTix and UpH Prediction arrive as flags because
    /// their data is fetched asynchronously in the builder; DairySim data is obtained synchronously
    /// here.
    /// </summary>
    private ExecuteFormulaEquationHelper(IBestmixSharedBusinessServices businessServices, 
                                         bool isCalveTixConfigured,
                                         bool isUpHPredictionConfigured)
    {
        _businessServices = businessServices;
        _applicationSettings = businessServices.ApplicationSettings;
        _systemNutrientDryMatterId = _applicationSettings.SystemNutrientDryMatterId;

        //	Sustell
        _sustellInputParameterCrossReferenceId = _applicationSettings.SustellInputParameterCrossReferenceId;
        _sustellIngredientCrossReferenceId = _applicationSettings.SustellIngredientCrossReferenceId;
        _sustellResultParameterCrossReferenceId = _applicationSettings.SustellResultParameterCrossReferenceId;
        _sustellAnimalTypeCrossReferenceId = _applicationSettings.SustellAnimalTypeCrossReferenceId;
        _sustellOriginCrossReferenceId = _applicationSettings.SustellOriginCrossReferenceId;
        _sustellNutrientCrossReferenceId = _applicationSettings.SustellNutrientCrossReferenceId;
        _sustellUnitSystemId = _applicationSettings.SustellUnitSystemId;
        _isSustellConfigured = _applicationSettings.IsSustellConfigured;

        //	CalveTix
        _calveTixRecipeRationParameterCrossReferenceId	=	_applicationSettings.CalveTixRecipeRationParameterCrossReferenceId;
		_calveTixIngredientCrossReferenceId				=	_applicationSettings.CalveTixIngredientCrossReferenceId;
		_calveTixResultParameterCrossReferenceId			=	_applicationSettings.CalveTixResultParameterCrossReferenceId;
		_calveTixUnitSystemId							=	_applicationSettings.CalveTixUnitSystemId;
		_isCalveTixConfigured							=	isCalveTixConfigured;

		//	DairySim
		_dairySimCustomerCrossReferenceId					=	_applicationSettings.DairySimCustomerCrossReferenceId;
		_dairySimCoefficientSetCrossReferenceId				=	_applicationSettings.DairySimCoefficientSetCrossReferenceId;
		_dairySimNutrientCrossReferenceId					=	_applicationSettings.DairySimNutrientCrossReferenceId;
		_dairySimInputParameterCrossReferenceId				=	_applicationSettings.DairySimInputParameterCrossReferenceId;
        _dairySimResultParameterCrossReferenceId            =   _applicationSettings.DairySimResultParameterCrossReferenceId;
        // Obtained synchronously inside the constructor; the data only feeds the configuration
        // flag below.
        var dairySimData                                    =   GetDairySimDataHelper.GetDairySimData(_applicationSettings, _businessServices);
        _isDairySimConfigured                               =   _applicationSettings.IsDairySimConfigured(dairySimData);
       
		//	UpH Prediction
		_upHPredictionNutrientCrossReferenceId				=	_applicationSettings.UpHPredictionNutrientCrossReferenceId;
		_upHPredictionLibraryItemId							=	_applicationSettings.UpHPredictionLibraryItemId;
		_upHPredictionUnitSystemId							=	_applicationSettings.UpHPredictionUnitSystemId;
		_isUpHPredictionConfigured							=	isUpHPredictionConfigured;
    }

    public async Task<FormulaEquationResultWrapper> Execute(Formula formula, Equation equation, bool runsInEditor, bool simulation, bool feedingSheet, NutrientSelectionFeedingSheetValueCollection nutrientSelectionFeedingSheet, bool recalculateTotal, List<RationIndividualAnimalFeedingRow> rationIndividualAnimalFeedingRows = null, Parametrics parametrics = null, EquationIdContext equationIdWithEquationContext = null)
    {        
        // Serializes executions on this instance; Release sits in finally so the lock is freed
        // even when the calculation throws.
        await _globalLock.WaitAsync();
        try
        {
            // The tracker is disposed when the try block ends, so the tracked span covers the
            // whole calculation, with the formula and equation id in its name.
            using var track = NorrorelTracker.StartDependency(NorrorelTrackDependencyType.Bestmix_Calculation, $"ExecuteFormulaEquation {formula.GetType().NameWithGeneric()} on Entity {formula} for equationId {equation.Id}");
            return await ExecuteFormulaEquation(formula, equation, runsInEditor, simulation, feedingSheet, nutrientSelectionFeedingSheet, recalculateTotal, rationIndividualAnimalFeedingRows, parametrics, equationIdWithEquationContext);
        }
        finally
        {
            _globalLock.Release();
        }
    }

    /// <summary>
    /// Runs every equation in the map against one formula and returns the wrapper of the last one
    /// executed.
    /// </summary>
    public async Task<FormulaEquationResultWrapper> Execute(Formula formula, EquationContextMap equationContextMap, bool simulation, bool feedingSheet, bool recalculateTotal)
    {
        FormulaEquationResultWrapper formulaEquationResultWrapper = null;
        var equationIds = equationContextMap.EquationIds;

        var permissionSet = _businessServices.Context.Session.PermissionSet;
        // If any requested equation fails the subscription check, none run and a failed result
        // carrying the no-subscription token is returned.
        if (_businessServices.ListObjectCache.Get<ListEquation>(equationIds).Any(x => !permissionSet.IsPermittedBySubscription(x)))
        {
            return new FormulaEquationResultWrapper(EquationResult.Failed(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute));
        }

        // All equations are loaded through the cache in one call before any of them runs.
        var equations = await GetEquationsAndCache(equationIds);

        NutrientSelectionFeedingSheetValueCollection nutrientSelectionFeedingSheet = null;
        // Only a Ration supplies a feeding-sheet nutrient selection, taken from its template; for
        // any other formula it stays null.
        if (formula is Ration ration)
        {
            nutrientSelectionFeedingSheet = (await _businessServices.DomainObjectCache.Cache<RationTemplate>(ration.TemplateId)).NutrientSelectionFeedingSheet;
        }

        // Equations run one after another in the map's order, each taking the lock separately,
        // with runsInEditor false and no feeding rows or parametrics. Each iteration overwrites
        // the wrapper, so only the last result survives; an empty map returns null.
        foreach (var equationIdWithEquationContext in equationContextMap.EquationIdsWithEquationContexts)
        {
            // First throws if a context names an equation id that was not among the loaded
            // equations.
            var equation = equations.First(x => x.Id == equationIdWithEquationContext.EquationId);
            formulaEquationResultWrapper = await Execute(formula, equation, false, simulation, feedingSheet, nutrientSelectionFeedingSheet, recalculateTotal, null, null, equationIdWithEquationContext);
        }

        // Overlays are set once, after all equations have changed the formula.
        var formulaHelper = new FormulaHelper(_businessServices);
        formulaHelper.SetIngredientOverlays(formula);

        return formulaEquationResultWrapper;
    }

    /// <summary>
    /// The ids are passed in a single Cache call, so the equations are loaded in one request.
    /// </summary>
    private async Task<List<Equation>> GetEquationsAndCache(List<int> equationIds)
    {
        return await _businessServices.DomainObjectCache.Cache<Equation>(equationIds, true);
    }

    /// <summary>
    /// Creates an analysis value for the nutrient, appends it to the collection and returns it so
    /// the caller can fill it. The cast requires the collection to implement IList, otherwise
    /// InvalidCastException is thrown.
    /// </summary>
    private static AnalysisValue AddMissingAnalysisValue(IBlobValueCollection coll, int nutrientId)
    {
        var analysisValue = new AnalysisValue()
        {
            NutrientId = nutrientId
        };
        ((IList)coll).Add(analysisValue);
        return analysisValue;
    }

    /// <summary>
    /// Assembles everything a Sustell calculation needs for _formula. The asynchronous loading is
    /// run to completion through AsyncHelpers.RunSync, so the caller gets a filled object back
    /// synchronously.
    /// </summary>
    private SustellInputData GetSustellInputData()
    {
        var sustellInputData = new SustellInputData();
        AsyncHelpers.RunSync(async () =>
        {
            var getSiteOriginsArg = new List<Tuple<int, int>>();
            var getCustomerOriginsArg = new List<Tuple<int, int>>();
            // The callback runs per material with its parent formula. A site pair is always added,
            // a customer pair only when CustomerId is not -1. For example, material 12 in a
            // formula with customer -1 and site 3 adds only (12, 3) to the site list.
            ProcessFormula(_formula, _formula, (material, parentFormula) =>
            {
                if (parentFormula.CustomerId != -1)
                {
                    getCustomerOriginsArg.Add(new Tuple<int, int>(material.Id, parentFormula.CustomerId));
                }
                getSiteOriginsArg.Add(new Tuple<int, int>(material.Id, parentFormula.SiteId));
            });

            var arg = new GetSustellInputDataArg(getCustomerOriginsArg, getSiteOriginsArg);
            // One function call returns the Sustell data together with the customer and site
            // origins resolved from both pair lists.
            var jsonSustellInputData = (await _businessServices.ExecuteFunction(ApiFunction.GetSustellInputData, new Recipe(), new FunctionArgument().WithJsonObject(arg))).Result.Json;
            var result = jsonSustellInputData.FromJson<GetSustellInputDataResult>();

            sustellInputData.SustellData = result.SustellData;
            sustellInputData.FormulaOrigins = new FormulaOrigins(_formula.Id, result.CustomerOrigins, result.SiteOrigins);
            // Each cross-reference table is loaded from the cache by its configured id, in
            // sequence.
            sustellInputData.InputParameterCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_sustellInputParameterCrossReferenceId.Value, true);
            sustellInputData.IngredientCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_sustellIngredientCrossReferenceId.Value, true);
            sustellInputData.ResultParameterCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_sustellResultParameterCrossReferenceId.Value, true);
            sustellInputData.AnimalTypeCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_sustellAnimalTypeCrossReferenceId.Value, true);
            sustellInputData.OriginCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_sustellOriginCrossReferenceId.Value, true);
            sustellInputData.NutrientCrossReference = await _businessServices.DomainObjectCache.Cache<CrossReferenceTable>(_sustellNutrientCrossReferenceId.Value, true);
            sustellInputData.UnitSystem = await _businessServices.DomainObjectCache.Cache<UnitSystem>(_sustellUnitSystemId.Value, true);
            // Must run after the unit system is loaded, because the calculator is built for the
            // formula in that unit system's Id.
            sustellInputData.AnalysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(_formula, _businessServices, sustellInputData.UnitSystem.Id);
        });
        return sustellInputData;
    }
}
