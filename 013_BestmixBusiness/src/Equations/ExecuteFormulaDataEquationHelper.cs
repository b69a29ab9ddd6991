/*
 * Runs one equation script over a list of formulas and returns a result per formula. The static
 * builder creates the helper and makes sure parameters, animal types and coefficients are in the
 * shared domain object cache. Any type whose full list is missing is fetched in one
 * GetEquationRelatedData call. Execute checks the subscription and builds unit converters, a
 * parameter value helper, a scope and a script runtime tied to a dummy formula. It then runs the
 * script for each formula through one shared executor and stops after the first failed result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.Tracking;
using System.Linq;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations.ScriptValueConverters;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Scripting.Common.RefLists;
using Bestmix.Domain.Scripting.RecipeInMultiblend;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers;
using Bestmix.Domain.Trackers.Formula;
using Newtonsoft.Json;

namespace Bestmix.Business.Equations;

public sealed class ExecuteFormulaDataEquationHelper
{
    private readonly IBestmixSharedBusinessServices _businessServices;
    private readonly FormulaChangesTracker _recipeChanges;
    private readonly Dictionary<int, INutrient> _nutrientsById;
    /// <summary>
    /// Read once from application settings when the helper is built, then passed into the settings
    /// of every Execute call.
    /// </summary>
    private readonly int? _systemNutrientDryMatterId;

    /// <summary>
    /// Private, so instances only come from BuildExecuteFormulaDataEquationHelper, which also fills
    /// the cache before the helper is returned.
    /// </summary>
    private ExecuteFormulaDataEquationHelper(
        IBestmixSharedBusinessServices businessServices,
        FormulaChangesTracker recipeChanges,
        Dictionary<int, INutrient> nutrientsById)
    {
        _businessServices = businessServices;
        _recipeChanges = recipeChanges;
        _nutrientsById = nutrientsById;
        _systemNutrientDryMatterId = businessServices.ApplicationSettings.SystemNutrientDryMatterId;
    }

    public static async Task<ExecuteFormulaDataEquationHelper> BuildExecuteFormulaDataEquationHelper(
        IBestmixSharedBusinessServices businessServices,
        FormulaChangesTracker recipeChanges,
        Dictionary<int, INutrient> nutrientsById)
    {
        var helper = new ExecuteFormulaDataEquationHelper(businessServices, recipeChanges, nutrientsById);

        // Each flag is true when the cache lacks the full list of that type, so only those types
        // are asked for in the API call.
        var getParameters = !businessServices.DomainObjectCache.ContainsFullList(typeof(Parameter));
        var getAnimalTypes = !businessServices.DomainObjectCache.ContainsFullList(typeof(AnimalType));
        var getCoefficients = !businessServices.DomainObjectCache.ContainsFullList(typeof(Coefficient));

        EquationRelatedData relatedData = null;
        // relatedData stays null when all three lists are cached; it is only read in the branches
        // below where its flag is true.
        if (getParameters || getAnimalTypes || getCoefficients)
        {
            var argument = new EquationRelatedData()
            {
                GetNutrients = false,
                GetParameters = getParameters,
                GetAnimalTypes = getAnimalTypes,
                GetCoefficients = getCoefficients,
                GetRecipeTemplates = false,
                GetRationTemplates = false
            };

            // The API call gets an empty Recipe as its target object, and the JSON in its result
            // is deserialized into EquationRelatedData.
            relatedData =
                (await businessServices.ExecuteFunction(ApiFunction.GetEquationRelatedData,
                    new Bestmix.Domain.DomainObjects.Formulas.Recipe(), argument))
                .Result.Json.FromJson<EquationRelatedData>();
        }

        // For each type, the fetched list is added to the cache, or Cache<T>(true) is called when
        // the full list was already there.
        if (getParameters)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.Parameters, true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<Parameter>(true);
        }

        if (getAnimalTypes)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.AnimalTypes, true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<AnimalType>(true);
        }

        if (getCoefficients)
        {
            businessServices.DomainObjectCache.AddToCache(relatedData.Coefficients, true);
        }
        else
        {
            await businessServices.DomainObjectCache.Cache<Coefficient>(true);
        }

        return helper;
    }


    /// <summary>
    /// Returns the results in formula order, up to and including the first failure. With an empty
    /// formula list, the runtime is still built but the list comes back empty.
    /// </summary>
    public async Task<List<FormulaDataEquationResultWrapper>> Execute(List<FormulaData> formulas, Equation equation,
        RecipeMultiblend entity,
        bool runsInEditor, bool simulation)
    {
        ArgumentNullException.ThrowIfNull(formulas);
        ArgumentNullException.ThrowIfNull(equation);

        var results = new List<FormulaDataEquationResultWrapper>();

        var permissionSet = _businessServices.Context.Session.PermissionSet;

        // The subscription check only runs when there are formulas. A refusal returns a single
        // failed wrapper with a null second argument and runs no formula.
        if (formulas.Any())
        {
            if (!permissionSet.IsPermittedBySubscription(equation))
            {
                return new List<FormulaDataEquationResultWrapper>(1)
                {
                    new(EquationResult.Failed(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute), null)
                };
            }
        }

        // Logging needs both editor and simulation mode. It also decides whether animal types are
        // loaded and whether index maps are set below.
        var isLoggingEnabled = runsInEditor && simulation;

        var unitConverterCoefficient = await UnitConverterFactory.BuildUnitCoefficientConverter(_businessServices,
            equation.UnitSystemId);

        // Create ParameterValueHelper with Equation unit configuration
        var parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices,
            ParameterUnitOverride.CreateForEquation(equation));

        // Create EquationHelper etc.
        var equationHelper = new ExecuteEquationHelper(_businessServices, isLoggingEnabled);
        var settings = new FormulaDataEquationSettings(_systemNutrientDryMatterId, runsInEditor, simulation);

        var formulaScope = new FormulaDataAnalysisEquationScope(
            equation,
            settings,
            _recipeChanges,
            _nutrientsById,
            _businessServices,
            unitConverterCoefficient,
            equationHelper,
            parameterValueHelper);

        // Create a dummy formula for the script runtime
        var dummyFormula = new FormulaData(FormulaModel.CreateDummy(), entity);

        // The scope's value get, value change and optimization-invalid callbacks go into the
        // converters, so reads and writes made by the script reach the scope.
        var converterFactory = await formulaScope.CreateConverterFactory(
            equation,
            dummyFormula,
            formulaScope.ValueGetAction,
            formulaScope.ValueChangeAction,
            formulaScope.SetOptimizationInvalid,
            parameterValueHelper,
            runsInEditor);

        (var runtime, equation) = await equationHelper.CreateNorrorelScriptDynamicRuntime(
            BestmixDomainType.Recipe,
            equation,
            converterFactory, runsInEditor,
                    BestmixDomainType.Recipe.Name,
                    true /*includeBestmix*/, true /*includeRecipe*/, false, null);

        // Stays null unless logging is on, and in that case the AnimalTypes reference list is
        // given null.
        var animalTypes = (IEnumerable<AnimalType>) null;

        var parameters = await _businessServices.DomainObjectCache.Cache<Parameter>(false);

        if (isLoggingEnabled)
        {
            animalTypes = await _businessServices.DomainObjectCache.Cache<AnimalType>(false);

            // Maps equation codes to id strings so the runtime can index collections by code. For
            // example, a nutrient with code "ABC" and Id 12 becomes "ABC" -> "12". ToDictionary
            // throws if two entries share an EquationCode.
            var nutrients = _nutrientsById.Values
                .ToDictionary(x => x.EquationCode,
                    x => x.Id.ToString());

            var dicParameter = parameters
                .ToDictionary(x => x.EquationCode,
                    x => x.Id.ToString());

            runtime.SetIndexMapForCollectionType<AnalysisValueCollection>(nutrients);
            runtime.SetIndexMapForCollectionType<ParameterValueCollection>(dicParameter);
        }

        runtime.AddReferenceList<AnimalTypes, AnimalType>("AnimalTypes", animalTypes?.ToList());
        runtime.AddReferenceList<Nutrients, INutrient>("Nutrients", _nutrientsById.Values.ToList());

        // When the script reads a parameter key that the collection lacks, a value is added
        // through equationHelper. Its NotifyChange is hooked to the scope, so later changes to it
        // mark the parameters as changed.
        runtime.SetMissingRowAdderForCollectionType<ParameterValueCollection>((coll, key) =>
        {
            var parameterValue = equationHelper.AddParameterValue(parameterValueHelper,
                (ParameterValueCollection)coll, key);

            parameterValue.NotifyChange = () => { formulaScope.ParameterChanged(); };

            return parameterValue;
        });

        runtime.SetMissingRowAdderForCollectionType<AnalysisValueCollection>((coll, key) =>
        {
            // The key is parsed as an integer nutrient id, and a non-numeric key makes int.Parse
            // throw a FormatException.
            var nutrientId = int.Parse(key);
            return formulaScope.AddMissingAnalysisValue(coll, nutrientId);
        });

        // The script sees this Recipe object, which is bound to the dummy formula. The same object
        // is handed to the scope for every formula.
        var formulaScriptObject = runtime.AddObject<Recipe>("Recipe", dummyFormula);

        var parameterFieldLists = parameters.Where(x => x.IsFieldList);

        runtime.AddFieldListItemsReferenceList<ParameterFieldLists, Parameter>("ParameterFieldListItems", parameterFieldLists?.ToList());

        // One executor serves all formulas and is disposed when the method returns. It is
        // initialized before the runtime is assigned.
        using var scriptExecutor = _businessServices.CreateScriptExecutor();
        scriptExecutor.Initialize();

        scriptExecutor.Runtime = runtime;

        foreach (var formula in formulas)
        {
            // Each formula runs inside its own tracked dependency, which is named with the
            // equation id and the formula's typed id.
            using (NorrorelTracker.StartDependency(NorrorelTrackDependencyType.Generic,
                       $"ExecuteFormulaDataEquation with equationId {equation.Id} on Entity {formula.Model.TypedId}"))
            {
                var equResult =
                    await formulaScope.ExecuteFormulaDataEquation(formula, scriptExecutor, runtime, formulaScriptObject);

                results.Add(equResult);

                // The failed result is already in the list, so the caller sees it, and the
                // formulas after it are not run.
                if (equResult.IsFailed)
                {
                    break;
                }
            }
        }

        return results;
    }
}
