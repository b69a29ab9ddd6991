/*
 * Builds a client-side multiblend project by hand and drives RecipeMultiblendOptimize and related
 * shared functions through SharedBusinessServices.ExecuteSharedFunction. These include constraint
 * change, price and recipe saving, forecast, swing and price study. It then checks prices,
 * statuses, compositions and which edits stay pending. Services rewires static frontend context,
 * list retrieval and executor registration on every call. Project and TransferProject fill one
 * RecipeMultiblendSharedState dimension by dimension with formulas, forecasts, prices, material
 * trees and initialised models. Each test hands that state over as the FunctionArgument's
 * PassThroughObject. The nested Server answers every api function with one given response and
 * records queued jobs.
 */
using System.Reflection;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Business.SharedFunctionExecutors.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.References;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Models;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Queue;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// Two recipes of the cheap ingredient A (at most 80 %) and B in one single-dimension project, solved as one
/// multiblend model by lp_solve. The shared state is filled as RecipeMultiblendAddRecipes leaves it (formulas,
/// material trees, prices, forecast), then the executor runs as the client calls it. A shared limit on A needs
/// consumption constraints, which apply only with stock or contracts (MultiblendGold/Silver licence features)
/// or several dimensions; the user holds neither feature here, so that case runs in a multi-dimension project
/// (where R20 may also take C).
/// </summary>
[Collection("NorrorelCatalogues")]
public class MultiblendOptimizeTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>
    /// A, B and C are ingredient ids. Dimension 8 is the first dimension; LaterDimension 9 follows
    /// it only in TransferProject, where TransferPricelist 15 holds the per-step transfer prices.
    /// </summary>
    const int A = 11, B = 12, C = 13, Site = 6, Pricelist = 7, Dimension = 8, LaterDimension = 9, TransferPricelist = 15;

    /// <summary>
    /// The assembly whose shared function executors Services registers; FormulaOptimize is only
    /// used to locate it.
    /// </summary>
    static readonly Assembly Business = typeof(FormulaOptimize).Assembly;

    /// <summary>
    /// Ids written into the application settings and list objects in Services. DryMatterId is also
    /// the first argument of every RecipeMultiblendSharedState built here.
    /// </summary>
    const int Kg = 1, Euro = 2, UnitSystemId = 3, DryMatterId = 4, MoistureId = 5;

    /// <summary>
    /// Stores an id as a NumericInt application setting keyed by the enum name. This is how the
    /// context learns the base units and system nutrients.
    /// </summary>
    static ApplicationSetting Setting(NorrorelApplicationSettingKey key, int value) =>
        new() { Key = key.Name, DataTypeName = NorrorelDataType.NumericInt.Name, Value = value };

    /// <summary>The client's services for a user working in kg and euro (list and object caches as in FormulaOptimizeTests).</summary>
    static SharedBusinessServices Services(INorrorelContext context = null)
    {
        // A new client context and session on every call. Each test therefore starts from its own
        // settings even though the context is installed statically below.
        var client = new NorrorelClientContext { Session = new NorrorelSession() };
        client.ApplicationSettings = new[]
        {
            Setting(BestmixApplicationSettingKey.BaseUnitWeight, Kg), Setting(BestmixApplicationSettingKey.BaseUnitCurrency, Euro),
            Setting(BestmixApplicationSettingKey.SystemNutrientDryMatter, DryMatterId), Setting(BestmixApplicationSettingKey.SystemNutrientMoisture, MoistureId),
        }.ToDictionary(x => x.Key, x => (IApplicationSetting)x);
        // Unit system 3 (SI below) measures compositions and the weight base for analyses in kg.
        client.WorkingDataset[BestmixWorkingDatasetKey.UnitSystemId] = UnitSystemId;
        // Installs this client as the frontend context. RecipeMultiblendOptimize refuses to run
        // when handed a server context instead, as
        // TheExecutorRefusesAServerContextAndAMissingSharedState shows.
        NorrorelContext.InitializeForFrontend(client);
        ConfigurationAppSettings.Initialize(_ => null); // the client reads its app settings file here

        // The list objects contain both recipes, kg and euro as base units with factor 1, the SI
        // unit system, price list 7, site 6 and dimension 8.
        var lists = new FormulaOptimizeTests.Lists([.. Recipes,
            new ListUnit { Id = Kg, Code = "kg", Factor = 1, IsBaseUnit = true, DomainSubTypeName = BestmixUnitType.WeightUnit.Name },
            new ListUnit { Id = Euro, Code = "EUR", Factor = 1, IsBaseUnit = true, DomainSubTypeName = BestmixUnitType.CurrencyUnit.Name },
            new ListUnitSystem { Id = UnitSystemId, Code = "SI", CompositionUnitId = Kg, WeightBaseForAnalysisUnitId = Kg, ParameterDecimalsValues = [] },
            new ListIngredientPricelist { Id = Pricelist, Code = "P" }, new ListSite { Id = Site, Code = "S" }, new ListDimension { Id = Dimension, Code = "D" }]);
        // From here on, list object lookups are answered from these lists.
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value = lists;
        var cache = new FormulaOptimizeTests.DomainObjects();
        // Adds an empty ExternalConstraint list marked as the full list, so that type is cached
        // with no entries.
        cache.AddToCache(new List<ExternalConstraint>(), fullList: true);

        // Registers the executors of the business assembly before the factory below is created.
        SharedFunctionExecutorFactory.InitializeForAssembly(Business);
        // A context passed in, such as the server context of the refusal test, replaces the client
        // built above; the lists and security manager still use the client.
        return new(new SharedFunctionExecutorFactory(), null, lists, context ?? client, cache, new ClientSecurityManager(client, lists), null);
    }

    /// <summary>
    /// R10 and R20 are percentual recipes at site 6 with customer -1.
    /// </summary>
    static readonly ListRecipe[] Recipes = [.. new[] { 10, 20 }.Select(id =>
        new ListRecipe { Id = id, Code = $"R{id}", SiteId = Site, CustomerId = -1, DomainSubTypeName = BestmixRecipeSubType.PercentualRecipe.Name })];

    /// <summary>
    /// Solves with lp_solve for both solver kinds. The shared state travels as the
    /// PassThroughObject, outside the JSON, which is why the no-state test can drop it while
    /// keeping the JSON.
    /// </summary>
    static FunctionArgument Arg(RecipeMultiblendSharedState state) => new()
    {
        PassThroughObject = state,
        Json = new RecipeMultiblendOptimizeArg(SolverKind.Lpsolve, SolverKind.Lpsolve, false, false, null, false).ToJson()
    };

    /// <summary>
    /// One recipe's data row with three amount constraints. C is usable only when withC is set, A
    /// is bounded between minA and 0.8, and B has no bounds. Recipes.Single throws for any id other
    /// than 10 or 20.
    /// </summary>
    static FormulaData Formula(RecipeMultiblend entity, int recipeId, double minA, bool withC)
    {
        var constraints = new MaterialConstraintCollection
        {
            new MaterialConstraint(BestmixDomainType.Ingredient.Name, C, false) { Use = withC, ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name },
            new MaterialConstraint(BestmixDomainType.Ingredient.Name, A, false) { Use = true, Minimum = minA, Maximum = 0.8, ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name },
            new MaterialConstraint(BestmixDomainType.Ingredient.Name, B, false) { Use = true, ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name },
        };
        var row = new RecipeMultiblendRecipeDataGetRowModel { Id = recipeId, SiteId = Site, IsMainRecipe = true, MaterialConstraintsJson = constraints.ToJson() };
        return new FormulaData(FormulaModel.Build(row, Recipes.Single(x => x.Id == recipeId)), entity);
    }

    /// <summary>
    /// Defaults to a single-dimension project. With a dimension, it becomes a multi-dimension
    /// project that selects dimension 8 as sequence 1, binds the formulas to that dimension and
    /// lets R20 use C. minA becomes both recipes' lower bound on A.
    /// </summary>
    static async Task<(RecipeMultiblend entity, RecipeMultiblendSharedState state, RecipeMultiblendDimensionData data)> Project(double minA = 0, int? dimension = null)
    {
        // Price list 7 is also set on the dimension data and keys the price dictionary below.
        var entity = new RecipeMultiblend { IngredientPricelistId = Pricelist };
        if (dimension.HasValue)
        {
            entity.ProjectTypeName = BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name;
            entity.DimensionSelections.Add(new EntityIdWithSequence(BestmixDomainType.Dimension, Dimension, 1));
        }
        foreach (var id in new[] { 10, 20 })
        {
            // Both recipes are used and optimised as one multiblend; their dimension stays null in
            // the single-dimension project.
            entity.Formulas.Add(new FormulaProjectFormula(BestmixDomainType.Recipe.Name, id, dimension) { Use = true, OptimizationTypeName = BestmixMultiblendOptimizationType.Multiblend.Name });
        }

        // Site 6 is the only site. The current and first dimension are both 8, so the optimiser
        // works on the data filled below.
        var state = new RecipeMultiblendSharedState(DryMatterId, new List<ListSite> { new() { Id = Site } }, new Dictionary<int, ListNutrient>())
        {
            CurrentDimensionId = Dimension,
            FirstDimensionId = Dimension,
            ProjectTemplate = new RecipeProjectTemplate(),
            ExternalConstraintsById = new(),
            NutrientsById = new[] { DryMatterId, MoistureId }.ToDictionary(x => x, x => new Nutrient { Id = x, Code = $"N{x}", UnitId = Kg, UnitTypeName = BestmixUnitType.WeightUnit.Name }),
        };
        // The same nutrients seen through INutrient, the form InitializeRecipeModels takes.
        state.INutrientsById = state.NutrientsById.ToDictionary(x => x.Key, x => (INutrient)x.Value);

        // The tests read formulas, prices and changed prices back from this same object after the
        // shared functions have run.
        var data = await state.Dimensions.GetDimensionData(Dimension);
        data.IngredientPricelistId = Pricelist;
        data.ForecastList = new ForecastList();
        foreach (var id in new[] { 10, 20 })
        {
            var formula = Formula(entity, id, minA, withC: dimension.HasValue && id == 20);
            data.Formulas.TryAdd(formula.Model.TypedId, formula);
            // 10 kg forecast per recipe turns per-kg prices into project totals. For example, 1.20
            // per kg times 10 kg for each of two recipes is 24.00.
            data.ForecastList.ForecastValues.Add(new ForecastValue { FormulaTypeName = BestmixDomainType.Recipe.Name, FormulaId = id, Value = 10 });
        }

        // What RecipeMultiblendAddRecipes fetches for the dimension: ingredients, their prices (A 1.00, B 2.00
        // per kg; C 1.50), the material trees; then the models are initialised as the client does before optimising.
        var services = new BestmixSharedBusinessServices(Services());
        // GetOrAdd creates the site 6 and price list 7 dictionaries on first use; TransferProject
        // later indexes the site entry directly.
        var prices = data.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetOrAdd(Site, _ => new()).GetOrAdd(Pricelist, _ => new());
        foreach (var (id, price) in new[] { (A, 1.0), (B, 2.0), (C, 1.5) })
        {
            // Each ingredient has an empty analysis and customer -1; the three prices are the only
            // difference between A, B and C.
            state.GlobalFormulaRelatedData.MultiblendFormulaCache.IngredientsById[id] = new Ingredient { Id = id, Code = $"I{id}", CustomerId = -1, Analysis = [] };
            // Keyed by the ingredient's typed id, matching how material constraints and Find
            // address ingredients.
            prices[NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, id)] = new PriceData(Pricelist, Site, -1, id) { VisualPrice = price };
        }
        new RecipeMultiblendDataHelper(services, state, Dimension, data, entity).EnsureMaterialTrees([10, 20]);
        await new FormulaDataHelper(services, null).InitializeRecipeModels(entity, data.Formulas.Values, data.Formulas, state.GlobalFormulaRelatedData,
            data.DimensionFormulaRelatedData, state.ExternalConstraintsById, state.INutrientsById, false);

        return (entity, state, data);
    }

    /// <summary>
    /// The multi-dimension project with transfers on and a second dimension after the first, holding the same two
    /// recipes, forecasts and prices. The transfer price list (at the first dimension, where the client reads it)
    /// prices a dimension step at 0.10 for A, 0.20 for B and 0.30 for C.
    /// </summary>
    static async Task<(RecipeMultiblend entity, RecipeMultiblendSharedState state)> TransferProject()
    {
        // Starts from the multi-dimension project, so in dimension 8 R20 may already use C.
        var (entity, state, first) = await Project(dimension: Dimension);
        entity.CalculateWithTransfer = true;
        entity.TransferPricelistId = TransferPricelist;
        // Dimension 9 is selected as sequence 2, after dimension 8 at sequence 1.
        entity.DimensionSelections.Add(new EntityIdWithSequence(BestmixDomainType.Dimension, LaterDimension, 2));
        var later = await state.Dimensions.GetDimensionData(LaterDimension);
        later.IngredientPricelistId = Pricelist;
        later.ForecastList = new ForecastList();
        foreach (var id in new[] { 10, 20 })
        {
            // The same two recipes are added again, bound to dimension 9.
            entity.Formulas.Add(new FormulaProjectFormula(BestmixDomainType.Recipe.Name, id, LaterDimension) { Use = true, OptimizationTypeName = BestmixMultiblendOptimizationType.Multiblend.Name });
            // In dimension 9 neither recipe has a lower bound on A, and R20 may again use C.
            var formula = Formula(entity, id, 0, withC: id == 20);
            later.Formulas.TryAdd(formula.Model.TypedId, formula);
            later.ForecastList.ForecastValues.Add(new ForecastValue { FormulaTypeName = BestmixDomainType.Recipe.Name, FormulaId = id, Value = 10 });
        }

        // The first dimension's site entry. The transfer price list is added here, next to price
        // list 7.
        var prices = first.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId[Site];
        var laterPrices = later.DimensionFormulaRelatedData.PricesCacheBySiteAndPriceListId.GetOrAdd(Site, _ => new()).GetOrAdd(Pricelist, _ => new());
        foreach (var (id, transferPrice) in new[] { (A, 0.1), (B, 0.2), (C, 0.3) })
        {
            var typedId = NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, id);
            var price = prices[Pricelist][typedId];
            price.VisualPriceOnProduct = price.VisualPrice; // a transfer is priced on the price on product
            // A new PriceData built from the first dimension's price, so dimension 9 also prices A
            // at 1.00, B at 2.00 and C at 1.50.
            laterPrices[typedId] = new PriceData(price);
            // The transfer price for one dimension step, set as both the visual price and the
            // price on product.
            prices.GetOrAdd(TransferPricelist, _ => new())[typedId] = new PriceData(TransferPricelist, Site, -1, id) { VisualPrice = transferPrice, VisualPriceOnProduct = transferPrice };
        }

        var services = new BestmixSharedBusinessServices(Services());
        // Dimension 9 gets its material trees and initialised models the same way dimension 8 got
        // them in Project.
        new RecipeMultiblendDataHelper(services, state, LaterDimension, later, entity).EnsureMaterialTrees([10, 20]);
        await new FormulaDataHelper(services, null).InitializeRecipeModels(entity, later.Formulas.Values, later.Formulas, state.GlobalFormulaRelatedData,
            later.DimensionFormulaRelatedData, state.ExternalConstraintsById, state.INutrientsById, false);

        return (entity, state);
    }

    [Fact]
    public async Task TwoFormulasAreSolvedTogetherWithinTheirConstraints()
    {
        var services = Services();
        var (entity, state, data) = await Project();

        // The executor reads the shared state from Arg and writes its results back into entity,
        // state and data.
        var response = await services.ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimize, entity, Arg(state));

        // Each recipe takes as much A (1.00) as its 80 % maximum allows and fills up with B (2.00): 1.20 per kg,
        // 10 kg forecast each, 24.00 for the project; 8 kg of A per recipe.
        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(24, response.Result.Json.FromJson<RecipeMultiblendOptimizationResult>().MultiblendPrice!.Value, 6);
        // The optimisation status is set on the state for the whole project and on each of the
        // entity's formula entries.
        Assert.Equal(BestmixFormulaOptimizationStatus.Optimal, state.ProjectOptimizationStatus);
        Assert.All(entity.Formulas, x => Assert.Equal(BestmixFormulaOptimizationStatus.Optimal.Name, x.OptimizationStatusName));
        // Each formula's own multiblend price is per kg: 0.8 × 1.00 + 0.2 × 2.00 = 1.20.
        Assert.All(data.Formulas.Values, x => Assert.Equal(1.2, x.MultiblendPrice!.Value, 6));
    }

    [Fact]
    public async Task ConstraintsNoBlendCanMeetAreReportedInfeasible()
    {
        // A lower bound of 0.9 on A is above its 0.8 upper bound, so no blend can meet both
        // constraints.
        var (entity, state, _) = await Project(minA: 0.9);

        var response = await Services().ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimize, entity, Arg(state));

        // Infeasibility does not fail the call. Success stays true, and the reason arrives as a
        // token in GlobalResult.
        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(BestmixToken.ErrMsg_Multiblend_OptimizeInfeasible.Name, response.Result.Json.FromJson<RecipeMultiblendOptimizationResult>().GlobalResult.Token);
        Assert.Equal(BestmixFormulaOptimizationStatus.Infeasible, state.ProjectOptimizationStatus);
    }

    [Fact]
    public async Task TheExecutorRefusesAServerContextAndAMissingSharedState()
    {
        // A server context whose application settings come from an empty list.
        var serverContext = new NorrorelServerContext();
        serverContext.SetupApplicationSettingsCaching(() => Task.FromResult(Enumerable.Empty<IDomainObject>()));
        var (entity, state, _) = await Project();

        // Services(serverContext) makes the server context the context of the services, which the
        // executor rejects.
        var onServer = await Assert.ThrowsAsync<NorrorelException>(() =>
            Services(serverContext).ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimize, entity, Arg(state)));
        // The JSON is unchanged but the PassThroughObject is missing, so the executor has no
        // shared state to work on.
        var noState = await Assert.ThrowsAsync<NorrorelException>(() =>
            Services().ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimize, entity, new FunctionArgument { Json = Arg(state).Json }));

        Assert.Contains("client side", onServer.Message);
        Assert.Contains("RecipeMultiblendSharedState", noState.Message);
    }

    [Fact]
    public async Task AConsumptionLimitOnTheDimensionIsSharedByBothFormulas()
    {
        var services = Services();
        var (entity, state, data) = await Project(dimension: Dimension);
        var a = NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, A);
        // Optimised once before the limit is changed; this first result is not checked.
        await services.ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimize, entity, Arg(state));

        // The user limits A at the site to 12 kg in the dimension (both recipes alone would take 16 kg).
        var change = await services.ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraint, entity,
            new FunctionArgument { PassThroughObject = state, Json = new RecipeMultiblendOptimizeChangeGlobalMaterialConsumptionConstraintArg(a, false, Site, Dimension, "Maximum", 12.0).ToJson() });
        var response = await services.ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimize, entity, Arg(state));

        // A saves 1.00 per kg against B in R10 but only 0.50 against C (1.50) in R20: R10 keeps 8 kg of A (80 %),
        // R20 gets the other 4 kg (40 %) and fills up with C; 12.00 + 13.00 for the project.
        Assert.True(change.Success && response.Success, response.ReasonFailure?.Token);
        Assert.Equal(25, response.Result.Json.FromJson<RecipeMultiblendOptimizationResult>().MultiblendPrice!.Value, 6);
        // The consumption recorded on the project's constraint equals the 12 kg limit, so the
        // limit is fully used.
        Assert.Equal(12, entity.MaterialConstraints.Find(a, Site, Dimension).Consumption!.Value, 6);
        // Per recipe, ordered by recipe id, the absolute amounts of A, B and C are listed in
        // ingredient id order and rounded to six decimals.
        var shares = data.Formulas.Values.OrderBy(x => x.RecipeId).Select(f => f.Composition.OrderBy(x => x.Id).Select(x => Math.Round(x.AmountAbsolute!.Value, 6)).ToArray());
        // R20 costs 0.4 × 1.00 + 0.6 × 1.50 = 1.30 per kg, or 13.00 over 10 kg. R10 costs 1.20 per
        // kg, or 12.00.
        Assert.Equal([[0.8, 0.2, 0], [0.4, 0, 0.6]], shares.ToArray());
    }

    [Fact]
    public async Task MainLevelAmountsOfAPercentualRecipeWithAbsoluteAmountsAreSharesOfItsTotal()
    {
        var (_, _, data) = await Project();
        // R10 is kept as absolute amounts: 30 kg of A and 70 kg of B, so A is 0.3 of the recipe.
        var r10 = data.Formulas.Values.Single(x => x.RecipeId == 10);
        // R10's amounts are marked as absolute, so the helper must derive shares from them.
        r10.Model.HasAbsoluteComposition = true;
        foreach (var x in r10.Composition)
        {
            // C gets 0, so the total is 30 + 70 = 100.
            x.AmountAbsolute = x.Id == A ? 30 : x.Id == B ? 70 : 0;
        }

        await new FormulaDataCalculateCompositionAmountsHelper(new BestmixSharedBusinessServices(Services())).CalculateAmounts(r10, data.DimensionFormulaRelatedData, data.Formulas);

        // AmountOnBase is each amount over the total: 30 / 100 = 0.3 and 70 / 100 = 0.7. C is left
        // out of the check.
        Assert.Equal([0.3, 0.7], r10.Composition.Where(x => x.Id != C).OrderBy(x => x.Id).Select(x => Math.Round(x.AmountOnBase!.Value, 6)).ToArray());
    }

    /// <summary>The server: every api function gets the given answer; queued jobs are only noted.</summary>
    sealed class Server(Func<FunctionResponse> answer) : ICanExecuteTypedApiFunction, ICanExecuteQueuedFunction
    {
        /// <summary>
        /// The api function of each queued job, in call order.
        /// </summary>
        public readonly List<NorrorelApiFunction> Queued = [];
        /// <summary>
        /// The answer runs on every call, inside the method itself, so an answer that throws makes
        /// ExecuteFunction throw before any task is returned.
        /// </summary>
        public Task<FunctionResponse> ExecuteFunction(NorrorelApiFunction apiFunction, IDomainObject domainObject, FunctionArgument functionArgument = null, IProgressNotificationHandler progressHandler = null) => Task.FromResult(answer());
        public Task ExecuteTypedFunction<TArgs>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
        public Task<TResult> ExecuteTypedFunction<TArgs, TResult>(NorrorelApiFunction apiFunction, IDomainObject domainObject, TArgs functionArgument) => throw new NotSupportedException();
        public Task<Guid> ExecuteQueuedFunction(NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument) => throw new NotSupportedException();
        /// <summary>
        /// Records the function and returns the job id it was given.
        /// </summary>
        public Task<Guid> ExecuteQueuedFunction(Guid jobId, NorrorelDomainType domainType, int entityId, int workingCopyId, NorrorelApiFunction apiFunction, FunctionArgument functionArgument)
        {
            Queued.Add(apiFunction);
            return Task.FromResult(jobId);
        }

        public SharedBusinessServices Services()
        {
            // Reuses the lists, context, object cache and security manager of the outer Services.
            var s = MultiblendOptimizeTests.Services();
            // Puts this Server into the two slots the outer Services leaves null.
            return new(new SharedFunctionExecutorFactory(), this, s.ListObjectCache, s.Context, s.DomainObjectCache, s.SecurityManager, this);
        }
    }

    [Fact]
    public async Task APriceEditWhoseSaveFailsIsKeptForTheNextSave()
    {
        var (entity, state, data) = await Project();
        // The user has changed the price of A at the site to 0.90.
        var edit = new ChangedPriceData(Pricelist, Site, -1, A) { VisualPrice = 0.9 };
        data.DimensionFormulaRelatedData.ChangedPrices.Add(edit);
        var server = new Server(() => throw new HttpRequestException()); // not reachable

        await Assert.ThrowsAsync<HttpRequestException>(() =>
            server.Services().ExecuteSharedFunction(SharedFunction.RecipeMultiblendSaveIngredientPrices, entity, new FunctionArgument { PassThroughObject = state }));

        // After the exception, the same edit object is still the only changed price.
        Assert.Same(edit, Assert.Single(data.DimensionFormulaRelatedData.ChangedPrices));
    }

    [Fact]
    public async Task APriceEditTheServerRefusesIsKeptForTheNextSave()
    {
        var (entity, state, data) = await Project();
        var edit = new ChangedPriceData(Pricelist, Site, -1, A) { VisualPrice = 0.9 };
        data.DimensionFormulaRelatedData.ChangedPrices.Add(edit);
        // The price change is flagged dirty, so the check after the refusal shows the flag
        // survives it.
        state.ChangeManagement.ProjectChanges.MakeDirty(FormulaProjectChanges.IngredientPrices);
        var server = new Server(() => FunctionResponse.Fail(BestmixToken.ErrMsg_YouCannotSaveBecauseYouHaveInsufficientPermission));

        var response = await server.Services().ExecuteSharedFunction(SharedFunction.RecipeMultiblendSaveIngredientPrices, entity, new FunctionArgument { PassThroughObject = state });

        Assert.False(response.Success);
        Assert.Same(edit, Assert.Single(data.DimensionFormulaRelatedData.ChangedPrices));
        // A refused save clears neither the edit nor the dirty flag.
        Assert.True(state.ChangeManagement.ProjectChanges.IsDirty(FormulaProjectChanges.IngredientPrices));
    }

    [Fact]
    public async Task RecipesAreNotSavedWhenTheServerRefusesABatchOfThem()
    {
        var (entity, state, _) = await Project();
        // The user has changed a limit of R10.
        state.ChangeManagement.RecipeChanges.MakeDirty(10, FormulaChanges.MaterialConstraints);
        var server = new Server(() => FunctionResponse.Fail(BestmixToken.ErrMsg_YouCannotSaveBecauseYouHaveInsufficientPermission));

        var response = await server.Services().ExecuteSharedFunction(SharedFunction.RecipeMultiblendSaveRecipes, entity,
            new FunctionArgument { PassThroughObject = state, Json = new RecipeMultiblendSaveRecipesArg(false, true, false, "").ToJson() });

        Assert.False(response.Success);
        // The refusal must stop the save before any job is queued.
        Assert.Empty(server.Queued);
    }

    [Fact]
    public async Task ARecipeOfADimensionWithoutForecastListHasNoForecast()
    {
        // As RecipeMultiblendInitializeDimensionLists leaves a dimension without forecast list (not a batch project).
        var (entity, state, data) = await Project();
        // The forecast list is cleared; R10 itself is untouched.
        data.ForecastList = null;

        // Asks for the forecast of recipe id 10, passed as an int beside the state.
        var response = await Services().ExecuteSharedFunction(SharedFunction.RecipeMultiblendGetRecipeForecast, entity, new FunctionArgument { PassThroughObject = state }.WithInt(10));

        Assert.True(response.Success);
        // No forecast is a null Double, not zero.
        Assert.Null(response.Result.Double);
    }

    [Fact]
    public async Task ARecipeWithSwingReferencesButNoDeviationsInTheDimensionGetsNoSwingConstraints()
    {
        var (entity, state, data) = await Project();
        // As the server answers RecipeMultiblendGetSwingDataForOptimize: references for R10, no deviations for it.
        var swingData = new RecipeMultiblendGetSwingDataForOptimizeResult(new() { [10] = new SwingReferences() }, new() { [Dimension] = new() }, new());

        await new RecipeMultiblendSwingHelper(new BestmixSharedBusinessServices(Services()), entity).ApplyRecipeConstraints(swingData, state);

        var r10 = data.Formulas.Values.Single(x => x.Id == 10);
        // R10 is still set to use swing constraints, but with no deviations none are created.
        Assert.True(r10.SwingUseConstraints);
        Assert.Empty(r10.SwingConstraints.MaterialConstraints);
    }

    [Fact]
    public async Task ATransferToTheNextDimensionCostsOneStepOfTheTransferPrice()
    {
        var (entity, state) = await TransferProject();

        var response = await Services().ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimize, entity, Arg(state));

        // A goes from the first dimension to the next at its price there (1.00) plus one step of 0.10.
        Assert.True(response.Success, response.ReasonFailure?.Token);
        // Looks up the transfer of A at site 6 going from dimension 8 to dimension 9.
        var transfer = entity.MaterialMarketTransferConstraints.Find(NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, A), Site, Dimension, LaterDimension);
        Assert.NotNull(transfer);
        // The visual price is 1.00 + 0.10 = 1.10, and the cost is the single step of 0.10.
        Assert.Equal([1.1, 0.1], new[] { transfer.VisualPrice!.Value, transfer.Cost!.Value }.Select(x => Math.Round(x, 6)));
    }

    [Fact]
    public async Task APriceStudyWithoutAStepStopsBetweenFromAndTill()
    {
        var services = Services();
        var (entity, state, _) = await Project(dimension: Dimension);
        // ParametricsGlobalMaterialPrice takes the argument object directly rather than as JSON
        // inside a FunctionArgument.
        var arg = new RecipeMultiblendOptimizeArg(SolverKind.Lpsolve, SolverKind.Lpsolve, false, false, null, false);
        // The study runs on an already-optimised project.
        await services.ExecuteSharedFunction(SharedFunction.RecipeMultiblendOptimize, entity, Arg(state));

        // A's price from 0.50 to 3.00 with no step: each next price comes from the price range of the solution found.
        var study = await new MultiblendOptimizer(new BestmixSharedBusinessServices(services), entity, state).ParametricsGlobalMaterialPrice(
            NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, A), Site, BestmixMultiblendParametricsTarget.GlobalMarketPrice, new FromTillStep(0.5, 3, null), arg);

        // No global error token is set for the study.
        Assert.Null(study.GlobalResult);
        // At least one step lies strictly between 0.5 and 3, so the study produced a price between
        // its from and till values.
        Assert.Contains(study.RecipeMultiblendParametricsStepResults, x => x.Step is > 0.5 and < 3);
    }
}
