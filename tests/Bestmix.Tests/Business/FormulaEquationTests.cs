/*
 * Runs equation scripts on a recipe through the shared FormulaExecuteEquation function and checks
 * what they write back: the reference nutrient, nutrient constraints, analysis values and the
 * failure cases. Services builds on the FormulaOptimizeTests services, replaces the list cache
 * with one that also holds the equation's list object, caches the Equation with its script text
 * and empty full lists of related objects, and creates a new ScriptHost for each run. ScriptHost
 * wraps the FendaLin engine. Assigning its Runtime registers the runtime's exposed script objects,
 * such as Recipe, as engine extension objects, and an engine error alert becomes a
 * NorrorelScriptError. Run wraps equation 21 in an EquationContextMap and passes the simulation
 * flag on.
 */
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.UpHPredictionData;
using Bestmix.Domain.Equations;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Tests.Domain;
using FendaLin.Basic.Classic;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// An equation run on a recipe through the FormulaExecuteEquation executor, with the services of
/// FormulaOptimizeTests (kg, euro, unit system 3, nutrient 5) and the FendaLin engine stand-in.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaEquationTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>
    /// Equation 21 is the only equation cached; ids 5 and 6 are the protein and dry matter
    /// nutrients of FormulaOptimizeTests.
    /// </summary>
    const int EquationId = 21, ProteinId = 5, DryMatterId = 6;

    /// <summary>The server: only the UpH prediction data is asked for (none configured).</summary>
    sealed class Api : ICanExecuteTypedApiFunction
    {
        /// <summary>
        /// Any server call other than GetUpHPredictionData throws, so the test fails if the
        /// executor asks the server for anything else.
        /// </summary>
        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null) =>
            apiFunction == ApiFunction.GetUpHPredictionData ? Task.FromResult(FunctionResponse.Ok(new UpHPredictionData())) : throw new NotSupportedException(apiFunction.Name);
        /// <summary>
        /// The typed calls are not expected either, and they throw too.
        /// </summary>
        public Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
    }

    /// <summary>
    /// Hosts the engine as the client's executor does (011's NorrorelScriptFendaLinWpfExecutor, a
    /// WPF part this project can't reference): the runtime's exposed objects become script objects
    /// and an engine error becomes the ScriptError.
    /// </summary>
    sealed class ScriptHost : BasicNoUIObj, INorrorelScriptExecutor
    {
        NorrorelScriptRuntime _runtime;
        /// <summary>
        /// Must be assigned before Execute, which returns the runtime's output log.
        /// </summary>
        public NorrorelScriptRuntime Runtime
        {
            get => _runtime;
            set
            {
                _runtime = value;
                // Every script object receives the runtime, but only those flagged as exposed
                // become names the script can use, under their ScriptPropertyName.
                foreach (var (obj, exposed) in value.ScriptObjectInstances)
                {
                    obj.SetRuntime(value);
                    if (exposed) AddExtensionObject(obj.ScriptPropertyName, obj);
                }
                value.ScriptExecutor = this;
            }
        }
        public bool HasScriptError { get; set; }
        public NorrorelScriptError ScriptError { get; set; }
        public Exception InnerException => Error?.InnerException;
        public string Name { get; private set; }
        /// <summary>
        /// Turns the engine's Error line and description into the ScriptError, tagged with the
        /// script name that Execute stored last.
        /// </summary>
        protected override void OnErrorAlert(EventArgs e)
        {
            HasScriptError = true;
            ScriptError = new NorrorelScriptError(Name, Error.Line, null, Error.Description);
        }
        /// <summary>
        /// The name is stored before RunThis so that an error alert raised during the run carries
        /// it; the output log is returned as a new list.
        /// </summary>
        public List<NorrorelScriptLogLine> Execute(string scriptname, string code)
        {
            Name = scriptname;
            RunThis(code);
            return _runtime.OutputLog.ToList();
        }
        /// <summary>
        /// Nested scripts run on the same engine and leave Name unchanged, so their errors carry
        /// the outer script's name.
        /// </summary>
        public void ExecuteNestedScript(string scriptname, string code) => RunThis(code);
        /// <summary>
        /// Nesting level, current line and elapsed time are not tracked; they return fixed 0, 0 and
        /// null.
        /// </summary>
        public int GetNestedLevel() => 0;
        public int GetCurrentLine() => 0;
        public long? GetElapsedTime() => null;
    }

    /// <summary>
    /// Builds services for one script. The optional model name on the ListEquation lets a test
    /// place the equation outside the session's subscription.
    /// </summary>
    static SharedBusinessServices Services(string script, string modelName = null)
    {
        var s = FormulaOptimizeTests.Services();
        s.Context.WorkingDataset[BestmixWorkingDatasetKey.CurrencyId] = 2;
        // The existing list objects are changed in place: decimals per parameter are reset and
        // each nutrient's equation code is set to its Code. They are then copied into a new Lists
        // together with the ListEquation.
        var old = s.ListObjectCache;
        // As the server hands them out: decimals per parameter, nutrients with their equation code.
        foreach (var u in old.Get<ListUnitSystem>()) u.ParameterDecimalsValues = new();
        foreach (var n in old.Get<ListNutrient>()) n.EquationCode = n.Code;
        var lists = new FormulaOptimizeTests.Lists([.. old.Get<ListUnit>(), .. old.Get<ListUnitSystem>(), .. old.Get<ListNutrient>(),
            .. old.Get<ListIngredientPricelist>(), new ListEquation { Id = EquationId, Code = "EQ", ModelName = modelName }]);
        // Replaces the retriever that FormulaOptimizeTests.Services installed, so list lookups
        // also find the equation's list object.
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value = lists;

        var cache = s.DomainObjectCache;
        cache.AddToCache(new List<Equation> { new()
        {
            Id = EquationId, Code = "EQ", UnitSystemId = 3, CurrencyId = 2, DomainSubTypeName = BestmixEquationType.RecipeEquation.Name,
            EquationScript = new EquationScript { EquationScriptText = script },
        } }, false);
        // Full lists in the cache, so no GetEquationRelatedData call is needed.
        cache.AddToCache(new List<Parameter>(), true);
        cache.AddToCache(new List<AnimalType>(), true);
        cache.AddToCache(new List<Coefficient>(), true);
        cache.AddToCache(new List<RecipeTemplate>(), true);
        cache.AddToCache(new List<RationTemplate>(), true);
        // Each run gets its own ScriptHost through CreateScriptExecutor, and the security manager
        // reads the new list cache.
        return new SharedBusinessServices(new SharedFunctionExecutorFactory(), new Api(), lists, s.Context, cache,
            new ClientSecurityManager((INorrorelClientContext)s.Context, lists), null) { CreateScriptExecutor = () => new ScriptHost() };
    }

    /// <summary>
    /// Equation 21 is mapped with a null context; only the simulation flag varies, and the other
    /// two flags are fixed at false and true.
    /// </summary>
    static Task<FunctionResponse> Run(SharedBusinessServices services, Recipe recipe, bool simulation = false) =>
        services.ExecuteSharedFunction(SharedFunction.FormulaExecuteEquation, recipe, new FunctionArgument().WithJsonObject(
            new FormulaExecuteEquationArg(new EquationContextMap().AddEquationIdWithContext(EquationId, null), simulation, false, true)));

    /// <summary>
    /// Minimum protein 20, with ingredient 11 (protein 10, price 1.00) and ingredient 12 (protein
    /// 40, price 4.00); several tests read the minimum of 20 back.
    /// </summary>
    static Recipe NewRecipe() => FormulaOptimizeTests.Recipe(20, (11, 10, 1.00), (12, 40, 4.00));

    [Fact]
    public async Task TheScriptSetsTheRecipesReferenceNutrient()
    {
        var recipe = NewRecipe();

        var response = await Run(Services($"Recipe.ReferenceNutrient = {ProteinId}"), recipe);

        // The failure token is used as the assertion message, so a refused run names its reason.
        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(ProteinId, recipe.ReferenceNutrientId);
    }

    [Fact]
    public async Task TheScriptReadsAndWritesTheRecipesNutrientConstraints()
    {
        var recipe = NewRecipe();

        // The script copies the protein minimum, 20, into the protein maximum.
        var response = await Run(Services($"Recipe.AnalysisConstraintsOnProduct.Maximum(\"{ProteinId}\") = Recipe.AnalysisConstraintsOnProduct.Minimum(\"{ProteinId}\")"), recipe);

        Assert.True(response.Success, response.ReasonFailure?.Token);
        var constraint = recipe.NutrientConstraints.Single(c => c.NutrientId == ProteinId);
        Assert.Equal(20, constraint.Maximum);
        // The maximum written by the script is flagged as coming from the equation.
        Assert.True(constraint.MaximumFromEquation);
    }

    [Fact]
    public async Task TheScriptWritesAndReadsTheRecipesAnalysisOnProduct()
    {
        var recipe = NewRecipe();

        var response = await Run(Services($"Recipe.Analysis.OnProduct(\"{ProteinId}\") = 0.3\nRecipe.AnalysisConstraintsOnProduct.Maximum(\"{ProteinId}\") = Recipe.Analysis.OnProduct(\"{ProteinId}\")"), recipe);

        Assert.True(response.Success, response.ReasonFailure?.Token);
        // The write is the recipe's protein supplied by the equation; the read gives it back (kg per kg, no conversion).
        var protein = recipe.Analysis.GetByNutrientId(ProteinId);
        Assert.True(protein.SupplyFromEquation);
        Assert.Equal(0.3, protein.SupplyValueOnProduct);
        Assert.Equal(0.3, recipe.NutrientConstraints.Single(c => c.NutrientId == ProteinId).Maximum);
    }

    [Fact]
    public async Task AMissingClosingParenthesisIsAnEquationError()
    {
        var recipe = NewRecipe();

        // The script's only line lacks the closing parenthesis after the Minimum("5") argument.
        var error = await Assert.ThrowsAsync<NorrorelException>(() => Run(Services($"Recipe.AnalysisConstraintsOnProduct.Minimum(\"{ProteinId}\" = 0.2"), recipe));

        // The script is run as written and the engine names the missing ")" on its line.
        Assert.Equal(BestmixToken.ErrMsg_EquationError.Name, error.DescriptionToken.Token);
        Assert.StartsWith("Equation code: EQ, Line: 1, Error: ')'", error.Message);
        // After the error the minimum is still the recipe's 20.
        Assert.Equal(20, recipe.NutrientConstraints.Single(c => c.NutrientId == ProteinId).Minimum);
    }

    [Fact]
    public async Task ASimulationLeavesTheRecipeAsItWas()
    {
        var recipe = NewRecipe();

        // The same script as the first test, run as a simulation.
        var response = await Run(Services($"Recipe.ReferenceNutrient = {ProteinId}"), recipe, simulation: true);

        Assert.True(response.Success, response.ReasonFailure?.Token);
        // In simulation the reference nutrient is not written to the recipe.
        Assert.Null(recipe.ReferenceNutrientId);
    }

    [Fact]
    public async Task AnEquationOutsideTheSubscriptionOrAFailingScriptChangesNothing()
    {
        // The equation's model is not in the session's subscription: refused before it is loaded.
        var recipe = NewRecipe();
        // CNCPS is set as the equation's model name.
        var refused = await Run(Services($"Recipe.ReferenceNutrient = {ProteinId}", NorrorelModel.CNCPS.Name), recipe);
        Assert.False(refused.Success);
        Assert.Equal(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute.Name, refused.ReasonFailure.Token);
        Assert.Null(recipe.ReferenceNutrientId);

        // A script error stops the script at its line and reaches the caller as an equation error.
        var error = await Assert.ThrowsAsync<NorrorelException>(() => Run(Services("Recipe.Unknown = 1\nRecipe.ReferenceNutrient = 5"), recipe));
        Assert.Equal(BestmixToken.ErrMsg_EquationError.Name, error.DescriptionToken.Token);
        Assert.StartsWith("Equation code: EQ, Line: 1,", error.Message);
        Assert.Null(recipe.ReferenceNutrientId);
    }

    [Fact]
    public async Task AValueOnTheReferenceNutrientAlsoSetsTheValueOnProduct()
    {
        // Reference nutrient dry matter, per 1 kg: 0.25 protein per kg dry matter at 0.8 dry matter per kg is 0.2 per kg.
        var recipe = NewRecipe();
        // Dry matter becomes the reference nutrient, with a reference value of 1.
        recipe.ReferenceNutrientId = DryMatterId;
        recipe.ReferenceNutrientValue = 1;

        // The script first sets dry matter to 0.8 on product, then protein to 0.25 per kg of dry
        // matter.
        var response = await Run(Services($"Recipe.Analysis.OnProduct(\"{DryMatterId}\") = 0.8\nRecipe.Analysis.OnReferenceNutrient(\"{ProteinId}\") = 0.25"), recipe);

        Assert.True(response.Success, response.ReasonFailure?.Token);
        var protein = recipe.Analysis.GetByNutrientId(ProteinId);
        Assert.Equal(0.25, protein.SupplyValueOnReferenceNutrient);
        // 0.25 × 0.8 = 0.2 per kg as fed, compared to 12 decimals.
        Assert.Equal(0.2, protein.SupplyValueOnProduct!.Value, 12);
    }
}
