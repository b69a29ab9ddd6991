/*
 * Runs a recipe equation script against a list of formula recipes and collects one result per
 * recipe. A static async builder first makes sure nutrients, parameters, animal types,
 * coefficients and recipe templates are in the domain object cache, fetching only the missing
 * lists in one API call. Execute then builds unit converters, a parameter value helper and
 * analysis calculator data, bundles them into a scope, compiles a script runtime for the equation
 * and registers reference lists and missing-row adders on it. Recipes then run one after another
 * through a single script executor, stopping at the first failed result, and the working data
 * set's unit system and composition display type are restored at the end.
 */
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using FormulaRecipe = Bestmix.Domain.DomainObjects.Formulas.Recipe;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Exceptions;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Scripting.Common.RefLists;
using Bestmix.Domain.Scripting.RecipeEquation;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DomainObjects = Bestmix.Domain.DomainObjects;
namespace Bestmix.Business.Equations;

/// <summary>
/// Instances are created only through BuildExecuteFormulaAnalysisEquationHelper, so the reference
/// data caches are filled before Execute runs.
/// </summary>
public class ExecuteFormulaAnalysisEquationHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    /// <summary>
    /// Read once from application settings when the helper is constructed and passed into every
    /// settings object built by Execute.
    /// </summary>
    private readonly int? _systemNutrientDryMatterId;
    /// <summary>
    /// These three helpers are recreated at the start of each Execute call and handed to the scope.
    /// </summary>
    private FormulaHelper _formulaHelper;
    private FormulaVisualizeDataHelper _visualizeDataHelper;
    private BatchWeightHelper _batchWeightHelper;
    /// <summary>
    /// Both nutrient fields are replaced on each Execute call from the analysis calculator data
    /// built for the equation's unit system.
    /// </summary>
    private IEnumerable<INutrient> _nutrients;
    private Dictionary<int, INutrient> _nutrientsById;

    private ExecuteFormulaAnalysisEquationHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
        _systemNutrientDryMatterId = businessServices.ApplicationSettings.SystemNutrientDryMatterId;
    }

    public static async Task<ExecuteFormulaAnalysisEquationHelper> BuildExecuteFormulaAnalysisEquationHelper(IBestmixSharedBusinessServices businessServices)
    {
        var formulaAnalysisEquationHelper = new ExecuteFormulaAnalysisEquationHelper(businessServices);

        // Each flag is true when the cache does not yet hold the full list of that type.
        var getNutrients = !businessServices.DomainObjectCache.ContainsFullList(typeof(Nutrient));
        var getParameters = !businessServices.DomainObjectCache.ContainsFullList(typeof(Parameter));
        var getAnimalTypes = !businessServices.DomainObjectCache.ContainsFullList(typeof(AnimalType));
        var getCoefficients = !businessServices.DomainObjectCache.ContainsFullList(typeof(Coefficient));
        var getRecipeTemplates = !businessServices.DomainObjectCache.ContainsFullList(typeof(RecipeTemplate));

        EquationRelatedData? relatedData = null;
        // A single GetEquationRelatedData request is sent only when at least one list is missing,
        // and it asks only for the missing ones; for example, if only coefficients are missing,
        // every other Get flag is false. Ration templates are never requested.
        if (getNutrients || getParameters || getAnimalTypes || getCoefficients || getRecipeTemplates)
        {
            var featureWrapper = new EquationRelatedData
            {
                GetNutrients = getNutrients,
                GetParameters = getParameters,
                GetAnimalTypes = getAnimalTypes,
                GetCoefficients = getCoefficients,
                GetRecipeTemplates = getRecipeTemplates,
                GetRationTemplates = false,
            };
            
            // The call uses a new empty FormulaRecipe, and the returned JSON is deserialized into
            // EquationRelatedData.
            relatedData = (await businessServices.ExecuteFunction(ApiFunction.GetEquationRelatedData, new FormulaRecipe(), featureWrapper))
                .Result.Json.FromJson<EquationRelatedData>();
        }

        // When a flag is true, the request above was sent, so relatedData is set; when it is
        // false, the cache's own Cache call for that type is awaited instead.
        if (getNutrients)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.Nutrients);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<Nutrient>();
        }

        if (getParameters)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.Parameters);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<Parameter>();
        }

        if (getAnimalTypes)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.AnimalTypes);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<AnimalType>();
        }

        if (getCoefficients)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.Coefficients);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<Coefficient>();
        }

        if (getRecipeTemplates)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.RecipeTemplates);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<RecipeTemplate>();
        }

        return formulaAnalysisEquationHelper;
    }

    /// <summary>
    /// Derives recalculateTotal as true if any recipe, cast to Formula, has
    /// RecalculateTotalTo100Percent set; an empty list gives false, and a recipe that is not a
    /// Formula makes the cast throw InvalidCastException.
    /// </summary>
    public async Task<List<FormulaAnalysisEquationResultWrapper>> Execute(
        List<RecipeBase> recipes,
        DomainObjects.Equation equation,
        bool runsInEditor,
        bool simulation)
    {
        return await Execute(recipes, equation, runsInEditor, simulation, recipes.Any(x => ((Formula)x).RecalculateTotalTo100Percent));
    }

    public async Task<List<FormulaAnalysisEquationResultWrapper>> Execute(
        List<RecipeBase> recipes,
        DomainObjects.Equation equation,
        bool runsInEditor,
        bool simulation,
        bool recalculateTotal)
    {
        ArgumentNullException.ThrowIfNull(recipes);
        ArgumentNullException.ThrowIfNull(equation);

        var results = new List<FormulaAnalysisEquationResultWrapper>();

        PermissionSet permissionSet = _businessServices.Context.Session.PermissionSet;
        // The subscription check runs only when there are recipes. On failure, no script runs and
        // the list holds a single failed wrapper keyed to the first recipe's Id.
        if (recipes.Any() && !permissionSet.IsPermittedBySubscription(equation))
        {
            return new List<FormulaAnalysisEquationResultWrapper>(1)
            {
                new FormulaAnalysisEquationResultWrapper(
                    recipes.First().Id,
                    EquationResult.Failed(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute))
            };
        }

        // Logging also decides whether animal types, recipe templates and index maps are loaded
        // below.
        var isLoggingEnabled = runsInEditor && simulation;

        // Both overrides stay null here and are only passed through to the settings.
        var overrideCurrencyId = default(int?);
        var overridePriceWeightUnitId = default(int?);

        var wds = new WorkingDataSet(_businessServices.Context);
        // The original unit system and composition display type are saved so the finally block can
        // put them back.
        var unitSystemIdWds = wds.UnitSystemId;
        var compositionDisplayTypeNameWds = wds.CompositionDisplayTypeName;

        _formulaHelper = new FormulaHelper(_businessServices);
        _visualizeDataHelper = new FormulaVisualizeDataHelper(_businessServices);
        _batchWeightHelper = new BatchWeightHelper(_businessServices);

        // The coefficient converter follows the equation's unit system, while the weight, volume
        // or other converter does not take one.
        var unitConverterCoefficient = await UnitConverterFactory.BuildUnitCoefficientConverter(_businessServices, equation.UnitSystemId);
        var unitConverterWeightOrVolumeOrOther = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(_businessServices);

        var unitOverride = ParameterUnitOverride.CreateForEquation(equation);
        var parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices, unitOverride);

        var scopedCalculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(_businessServices, equation.UnitSystemId);

        _nutrients = scopedCalculatorData.Nutrients;
        _nutrientsById = scopedCalculatorData.NutrientsById;

        try
        {
            var executeEquationHelper = new ExecuteEquationHelper(_businessServices, isLoggingEnabled);

            var settings = new FormulaAnalysisEquationSettings(
                _systemNutrientDryMatterId,
                overrideCurrencyId,
                overridePriceWeightUnitId,
                wds,
                unitSystemIdWds,
                compositionDisplayTypeNameWds,
                runsInEditor,
                simulation,
                recalculateTotal);

            // The scope bundles the settings and helpers and exposes the value get and change
            // actions used by the converter factory.
            var scope = new FormulaAnalysisEquationScope(equation, settings, _nutrientsById, _businessServices,
                unitConverterCoefficient, executeEquationHelper, parameterValueHelper,
                _formulaHelper, _visualizeDataHelper, _batchWeightHelper, unitConverterWeightOrVolumeOrOther);

            // This empty recipe backs both the converter factory and the script object registered
            // as Recipe; each real recipe is later passed to scope.ExecuteFormulaEquation together
            // with that script object.
            var dummyRecipe = new FormulaRecipe();
            var converterFactory = await scope.CreateConverterFactory(
                equation, dummyRecipe, scope.ValueGetAction, scope.ValueChangeAction, scope.SetOptimizationInvalid,
                parameterValueHelper, runsInEditor);

            var runtimeResult = await executeEquationHelper.CreateNorrorelScriptDynamicRuntime(
                BestmixDomainType.Recipe, equation, converterFactory, runsInEditor, BestmixDomainType.Recipe.Name);

            var norrorelScriptRuntime = runtimeResult.Item1;
            // The equation is replaced by the one the runtime factory returns, so the Id used in
            // tracking below comes from that object.
            equation = runtimeResult.Item2;

            IEnumerable<AnimalType>? animalTypes = null;
            IEnumerable<RecipeTemplate>? recipeTemplates = null;

            // Parameters are always loaded. Animal types and recipe templates stay null unless
            // logging is enabled, so those reference lists are added with null.
            var parameters = await _businessServices.DomainObjectCache.Cache<Parameter>(false);

            if (isLoggingEnabled)
            {
                animalTypes = await _businessServices.DomainObjectCache.Cache<AnimalType>(false);
                recipeTemplates = await _businessServices.DomainObjectCache.Cache<RecipeTemplate>(false);

                // Maps each equation code to its Id as a string; ToDictionary throws
                // ArgumentException if two nutrients or two parameters share an equation code.
                var nutrientsByKey = _nutrients.ToDictionary(x => x.EquationCode, x => x.Id.ToString());
                var parametersByKey = parameters.ToDictionary(x => x.EquationCode, x => x.Id.ToString());

                norrorelScriptRuntime.SetIndexMapForCollectionType<AnalysisValueCollection>(nutrientsByKey);
                norrorelScriptRuntime.SetIndexMapForCollectionType<ParameterValueCollection>(parametersByKey);
            }

            norrorelScriptRuntime.AddReferenceList<RecipeTemplates, RecipeTemplate>(nameof(RecipeTemplates), recipeTemplates?.ToList());
            norrorelScriptRuntime.AddReferenceList<AnimalTypes, AnimalType>(nameof(AnimalTypes), animalTypes?.ToList());
            norrorelScriptRuntime.AddReferenceList<Nutrients, INutrient>(nameof(Nutrients), _nutrients.ToList());

            // When a script reads a parameter key that is not in the collection, a row is added
            // through the execute helper, and its NotifyChange is wired so that later changes call
            // scope.ParameterChanged.
            norrorelScriptRuntime.SetMissingRowAdderForCollectionType<ParameterValueCollection>((coll, key) =>
            {
                var newParameterValue = executeEquationHelper.AddParameterValue(parameterValueHelper, (ParameterValueCollection)coll, key);
                newParameterValue.NotifyChange = () => scope.ParameterChanged();
                return newParameterValue;
            });

            norrorelScriptRuntime.SetMissingRowAdderForCollectionType<AnalysisValueCollection>((coll, key) =>
            {
                // Keys for analysis collections are parsed as nutrient ids, so a non-numeric key
                // throws FormatException.
                var nutrientId = int.Parse(key);
                return scope.AddMissingAnalysisValue(coll, nutrientId);
            });

            var recipeScriptObject = norrorelScriptRuntime.AddObject<Bestmix.Domain.Scripting.RecipeEquation.Recipe>("Recipe", dummyRecipe);

            // Only field-list parameters are registered, under the name ParameterFieldListItems.
            var parameterFieldLists = parameters.Where(x => x.IsFieldList);
            norrorelScriptRuntime.AddFieldListItemsReferenceList<ParameterFieldLists, Parameter>(
                "ParameterFieldListItems",
                parameterFieldLists != null ? [.. parameterFieldLists] : null);

            // One executor serves every recipe in the list and is disposed after the loop.
            using (var scriptExecutor = _businessServices.CreateScriptExecutor())
            {
                scriptExecutor.Initialize();
                scriptExecutor.Runtime = norrorelScriptRuntime;

                foreach (var recipe in recipes)
                {
                    using (NorrorelTracker.StartDependency(NorrorelTrackDependencyType.UnsetType, $"ExecuteFormulaEquation {recipe.GetType().NameWithGeneric()} on Entity {recipe} for equationId {equation.Id}"))
                    {
                        // The display type is reset to in-percent before each recipe, so each run
                        // starts from the same composition display.
                        wds.CompositionDisplayTypeName = BestmixCompositionDisplayType.InPercent.Name;

                        var result = await scope.ExecuteFormulaEquation(recipe, scriptExecutor,
                            norrorelScriptRuntime, recipeScriptObject);

                        results.Add(result);

                        // Execution stops at the first failure, so the results hold the earlier
                        // successes plus that failed entry, and later recipes get no result.
                        if (result.IsFailed)
                        {
                            break;
                        }
                    }
                }
            }
        }
        finally
        {
            // Runs on success and on exception, so the shared working data set always gets back
            // the values saved before execution.
            wds.CompositionDisplayTypeName = compositionDisplayTypeNameWds;
            wds.UnitSystemId = unitSystemIdWds;
        }

        return results;
    }
}
