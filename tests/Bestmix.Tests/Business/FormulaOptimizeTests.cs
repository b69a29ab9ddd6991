using Bestmix.Business.SharedFunctionExecutors.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Tests.Domain;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A recipe of three ingredients under one nutrient constraint, optimised by lp_solve through the
/// FormulaOptimize executor as the client runs it.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaOptimizeTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>The client's list cache, holding the given list objects by type.</summary>
    internal sealed class Lists(params IListObject[] items) : IListObjectCache
    {
        public IEnumerable<IListObject> Get(Type t) => items.Where(x => x.GetType() == t);
        public IEnumerable<T> Get<T>() where T : class, IListObject => items.OfType<T>();
        public T Get<T>(int id) where T : class, IListObject => items.OfType<T>().FirstOrDefault(x => x.Id == id);
        public IListObject Get(Type t, int id, bool createBlockBySecurityIfNotFound = true) => Get(t).FirstOrDefault(x => x.Id == id);
        public T Get<T>(string domainKey) where T : class, IListObject => items.OfType<T>().FirstOrDefault(x => x.DomainKey == domainKey);
        public List<T> Get<T>(IEnumerable<int> ids) where T : class, IListObject => items.OfType<T>().Where(x => ids.Contains(x.Id)).ToList();
        public IListObject Get(Type t, string domainKey) => Get(t).FirstOrDefault(x => x.DomainKey == domainKey);
        public IList<IListObject> Get(Type t, IEnumerable<int> ids) => Get(t).Where(x => ids.Contains(x.Id)).ToList();
        public Task CacheListObjects(Type type, IEnumerable<int> ids) => Task.CompletedTask;
        public Task CacheListObjects<T>(IEnumerable<int> ids) where T : class, IListObject => Task.CompletedTask;
        public Task CacheListObjects(Type type) => Task.CompletedTask;
        public Task CacheListObjects<T>() where T : class, IListObject => Task.CompletedTask;
        public Task AddToCache<T>(T listObject) where T : IListObject => throw new NotSupportedException();
        public Task AddToCache(Type type, IListObject listObject) => throw new NotSupportedException();
        public Task AddToCache<T>(IEnumerable<T> listObjects) where T : IListObject => throw new NotSupportedException();
        public Task AddToCache(Type type, IEnumerable<IListObject> listObjects) => throw new NotSupportedException();
    }

    /// <summary>The client's domain-object cache, filled with full lists.</summary>
    internal sealed class DomainObjects : ISharedDomainObjectCache
    {
        readonly Dictionary<Type, List<IDomainObject>> _byType = [];
        public void AddToCache<T>(T domainObject) where T : IDomainObject => AddToCache([domainObject], false);
        public void AddToCache<T>(IEnumerable<T> domainObjects) where T : IDomainObject => AddToCache(domainObjects, false);
        public void AddToCache<T>(IEnumerable<T> domainObjects, bool fullList) where T : IDomainObject =>
            _byType[typeof(T)] = [.. (_byType.GetValueOrDefault(typeof(T)) ?? []).Concat(domainObjects.Cast<IDomainObject>())];
        public Task<T> Cache<T>(int id, bool shouldFetchLatestVersion = false) where T : class, IDomainObject, new() =>
            Task.FromResult(All<T>().FirstOrDefault(x => x.Id == id));
        public Task<List<T>> Cache<T>(IEnumerable<int> ids, bool shouldFetchLatestVersion = false) where T : class, IDomainObject, new() =>
            Task.FromResult(All<T>().Where(x => ids.Contains(x.Id)).ToList());
        public Task<List<T>> Cache<T>(bool shouldFetchLatestVersion = false) where T : class, IDomainObject, new() => Task.FromResult(All<T>().ToList());
        public bool ContainsFullList(Type type) => _byType.ContainsKey(type);
        IEnumerable<T> All<T>() => (_byType.GetValueOrDefault(typeof(T)) ?? []).Cast<T>();
    }

    const int Kg = 1, Euro = 2, UnitSystemId = 3, PricelistId = 4, ProteinId = 5, DryMatterId = 6, MoistureId = 7;
    const int A = 11, B = 12, C = 13;

    static ApplicationSetting Setting(NorrorelApplicationSettingKey key, int value) =>
        new() { Key = key.Name, DataTypeName = NorrorelDataType.NumericInt.Name, Value = value };

    /// <summary>
    /// The services as the client builds them, for a fully authorised user working in kg and euro.
    /// </summary>
    internal static SharedBusinessServices Services()
    {
        var context = new NorrorelClientContext { Session = new NorrorelSession() };
        context.Session.PermissionInfo.PermissionSet = PermissionSet.FullyAuthorized(NorrorelDomain.Bestmix);
        context.ApplicationSettings = new[]
        {
            Setting(BestmixApplicationSettingKey.BaseUnitWeight, Kg), Setting(BestmixApplicationSettingKey.BaseUnitCurrency, Euro),
            Setting(BestmixApplicationSettingKey.SystemNutrientDryMatter, DryMatterId), Setting(BestmixApplicationSettingKey.SystemNutrientMoisture, MoistureId),
        }.ToDictionary(x => x.Key, x => (IApplicationSetting)x);
        context.WorkingDataset[BestmixWorkingDatasetKey.UnitSystemId] = UnitSystemId;
        context.WorkingDataset[BestmixWorkingDatasetKey.CurrencyId] = Euro;
        context.WorkingDataset[BestmixWorkingDatasetKey.PriceWeightUnitId] = Kg;
        NorrorelContext.InitializeForFrontend(context);
        ConfigurationAppSettings.Initialize(_ => null); // the client reads its app settings file here

        var lists = new Lists(
            new ListUnit { Id = Kg, Code = "kg", Factor = 1, IsBaseUnit = true, DomainSubTypeName = BestmixUnitType.WeightUnit.Name },
            new ListUnit { Id = Euro, Code = "EUR", Factor = 1, IsBaseUnit = true, DomainSubTypeName = BestmixUnitType.CurrencyUnit.Name },
            new ListUnitSystem { Id = UnitSystemId, Code = "SI", CompositionUnitId = Kg, WeightBaseForAnalysisUnitId = Kg, ParameterDecimalsValues = new() },
            ListNutrient(ProteinId), ListNutrient(DryMatterId), ListNutrient(MoistureId),
            new ListIngredientPricelist { Id = PricelistId, Code = "P" });
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value = lists;

        var cache = new DomainObjects();
        cache.AddToCache(new List<Nutrient> { Nutrient(ProteinId), Nutrient(DryMatterId), Nutrient(MoistureId) }, fullList: true);
        cache.AddToCache(new List<ExternalConstraint>(), fullList: true);

        SharedFunctionExecutorFactory.InitializeForAssembly(typeof(FormulaOptimize).Assembly);
        return new SharedBusinessServices(new SharedFunctionExecutorFactory(), null, lists, context, cache,
            new ClientSecurityManager(context, lists), null);
    }

    // Nutrient contents are given in kg per kg.
    static ListNutrient ListNutrient(int id) => new() { Id = id, Code = $"N{id}", WeightBaseUnitId = Kg, UnitTypeName = BestmixUnitType.WeightUnit.Name };
    static Nutrient Nutrient(int id) => new() { Id = id, Code = $"N{id}", UnitId = Kg, UnitTypeName = BestmixUnitType.WeightUnit.Name };

    static Ingredient Ingredient(int id, double protein) => new()
    {
        Id = id, Code = $"I{id}", CustomerId = -1, AnalysisBaseName = BestmixAnalysisBase.OnProduct.Name, PriceBaseName = BestmixPriceBase.OnProduct.Name,
        Analysis = new AnalysisValueCollection
        {
            new AnalysisValue { NutrientId = ProteinId, PersistedValue = protein },
            new AnalysisValue { NutrientId = DryMatterId, PersistedValue = 0.88 },
            new AnalysisValue { NutrientId = MoistureId, PersistedValue = 0.12 },
        },
    };

    /// <summary>
    /// A percentual recipe of the given ingredients (id, protein per kg, price per kg) on one price
    /// list, with a minimum protein content.
    /// </summary>
    internal static Recipe Recipe(double minimumProtein, params (int Id, double Protein, double? Price)[] rows)
    {
        var ingredients = rows.Select(x => Ingredient(x.Id, x.Protein)).ToList();
        var recipe = new Recipe
        {
            Id = 1, Code = "R", CustomerId = -1, SiteId = -1,
            DomainSubTypeName = BestmixRecipeSubType.PercentualRecipe.Name,
            IngredientPricelistIdOverride = PricelistId, Prices = [],
        };
        recipe.InitializeFormula();
        recipe.EvaporationFactor = 1.0; // as the client's initialisation leaves a recipe without evaporation
        foreach (var (ingredient, price) in ingredients.Zip(rows.Select(x => x.Price)))
        {
            recipe.MaterialConstraints.Add(new MaterialConstraint(BestmixDomainType.Ingredient.Name, ingredient.Id, false) { Use = true });
            recipe.Prices.Add(new PriceData(PricelistId, -1, -1, price, null, null, ingredient, -1));
        }
        recipe.NutrientConstraints.Add(new NutrientConstraint(ProteinId, BestmixFormulaNutrientValueType.OnProduct.Name) { Use = true, Minimum = minimumProtein });
        recipe.FormulaRelatedData = new FormulaRelatedData
        {
            FormulaCache = new FormulaCache(ingredients.ToDictionary(x => x.Id), [], [], null, []),
        };
        return recipe;
    }

    static Task<FunctionResponse> Optimize(Recipe recipe) =>
        Services().ExecuteSharedFunction(SharedFunction.FormulaOptimize, recipe,
            new FunctionArgument { Json = new FormulaOptimizeArg(SubOptimal.None, false, false, false, false, false, null, null).ToJson() });

    [Fact]
    public async Task TheCheapestBlendMeetingTheProteinMinimumIsWrittenIntoTheComposition()
    {
        // Protein per kg A 0.10, B 0.40, C 0.20; price per kg A 1.00, B 4.00, C 2.50; at least 0.20 protein.
        // A with B: 0.10a + 0.40b >= 0.20, a + b = 1 gives b >= 1/3, price 1 + 3b: 2.00 at a = 2/3, b = 1/3.
        // C alone meets 0.20 at 2.50 and any C with A costs more per unit protein gained than B,
        // so the optimum is 2/3 A and 1/3 B without C, at 2.00 per kg.
        var recipe = Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, 4.00), (C, 0.20, 2.50));

        var response = await Optimize(recipe);

        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(BestmixFormulaOptimizationStatus.Optimal.Name, recipe.OptimizationStatusName);
        Assert.Equal([0.666667, 0.333333, 0], recipe.Composition.OrderBy(x => x.Id).Select(x => Math.Round(x.AmountAbsolute!.Value, 6)));
        // The shares on screen (evaporation factor 1: no evaporation) and the price per kg.
        Assert.Equal(66.666667, recipe.Composition.Single(x => x.Id == A).VisualAmountPercentage!.Value, 6);
        Assert.Equal(2.00, recipe.VisualTotalPriceOnProduct!.Value, 6);
    }

    [Fact]
    public async Task AProteinMinimumNoIngredientReachesIsReportedInfeasible()
    {
        var recipe = Recipe(0.50, (A, 0.10, 1.00), (B, 0.40, 4.00));

        var response = await Optimize(recipe);

        // Infeasible is an answer, not a failure: the token travels in the result.
        Assert.True(response.Success);
        Assert.Equal(BestmixFormulaOptimizationStatus.Infeasible.Name, recipe.OptimizationStatusName);
        Assert.Equal(BestmixToken.ErrMsg_OptimizeInfeasible.Name, response.ResultTo<FormulaOptimizeResult>().ErrorToken.Token);
    }

    [Fact]
    public async Task WithoutPriceListOrWithAFixedCompositionTheRecipeIsRefused()
    {
        var recipe = Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, 4.00));
        recipe.IngredientPricelistIdOverride = null;
        var fixedRecipe = Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, 4.00));
        fixedRecipe.CompositionStateName = BestmixFormulaCompositionState.Fixed.Name;

        var noPricelist = await Optimize(recipe);
        var fixedComposition = await Optimize(fixedRecipe);

        Assert.Equal(BestmixToken.ErrMsg_OptimizeNoPricelist.Name, noPricelist.ReasonFailure.Token);
        Assert.Equal(BestmixToken.ErrMsg_OptimizeForFixedNotAllowed.Name, fixedComposition.ReasonFailure.Token);
        Assert.All([recipe, fixedRecipe], x => Assert.Equal(BestmixFormulaOptimizationStatus.Infeasible.Name, x.OptimizationStatusName));
    }

    [Fact]
    public async Task AnIngredientWithoutPriceEntersAtNoCost()
    {
        // A column without price stays out of the objective, so B alone (0.40 protein) costs nothing.
        var recipe = Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, null), (C, 0.20, 2.50));

        var response = await Optimize(recipe);

        Assert.True(response.Success);
        Assert.Equal(BestmixFormulaOptimizationStatus.Optimal.Name, recipe.OptimizationStatusName);
        Assert.Equal([0, 1, 0], recipe.Composition.OrderBy(x => x.Id).Select(x => Math.Round(x.AmountAbsolute!.Value, 6)));
        Assert.Equal(0, recipe.VisualTotalPriceOnProduct);
    }

    [Fact]
    public async Task AMaterialTheOptimizerMayNotUseGetsNoColumnThoughItIsUsed()
    {
        // B is used but marked unavailable: the overlay filter leaves it out, so only A and C remain.
        // 0.10a + 0.20c >= 0.20 with a + c = 1 needs c = 1: C alone at 2.50 per kg (with B it was 2.00).
        var recipe = Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, 4.00), (C, 0.20, 2.50));
        recipe.MaterialConstraints.Single(x => x.Id == B).UserAvailable = false;

        var response = await Optimize(recipe);

        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(BestmixFormulaOptimizationStatus.Optimal.Name, recipe.OptimizationStatusName);
        // B got no column, so its amount is not written.
        Assert.Equal([0, null, 1], recipe.Composition.OrderBy(x => x.Id).Select(x => x.AmountAbsolute is { } amount ? Math.Round(amount, 6) : (double?)null));
        Assert.Equal(2.50, recipe.VisualTotalPriceOnProduct!.Value, 6);
    }

    [Fact]
    public async Task AnIncludedSubRecipeIsOptimizedWithTheMainRecipeAndItsAmountsWritten()
    {
        // The main recipe chooses between A (0.10 protein, 1.00 per kg) and sub-recipe 2, which is
        // B alone (0.40 protein, 4.00 per kg), under at least 0.20 protein: as with A and B above,
        // 2/3 A and 1/3 sub-recipe at 2.00 per kg, and the sub-recipe is all B.
        var recipe = Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, 4.00));
        var sub = new Recipe { Id = 2, Code = "S", CustomerId = -1, SiteId = -1, DomainSubTypeName = BestmixRecipeSubType.PercentualRecipe.Name, IngredientPricelistIdOverride = PricelistId };
        sub.InitializeFormula();
        sub.EvaporationFactor = 1.0;
        sub.MaterialConstraints.Add(recipe.MaterialConstraints.Single(x => x.Id == B));
        recipe.MaterialConstraints.Remove(recipe.MaterialConstraints.Single(x => x.Id == B));
        recipe.MaterialConstraints.Add(new MaterialConstraint(BestmixDomainType.Recipe.Name, sub.Id, false) { Use = true });
        recipe.IncludedSubRecipes = [sub];

        var response = await Optimize(recipe);

        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(BestmixFormulaOptimizationStatus.Optimal.Name, recipe.OptimizationStatusName);
        Assert.Equal(0.666667, recipe.Composition.Single(x => x.Id == A).AmountAbsolute!.Value, 6);
        Assert.Equal(0.333333, recipe.Composition.Single(x => x.Id == sub.Id && x.MaterialTypeName == nameof(Recipe)).AmountAbsolute!.Value, 6);
        Assert.Equal(1, sub.Composition.Single(x => x.Id == B).AmountAbsolute!.Value, 6);
        Assert.Equal(2.00, recipe.VisualTotalPriceOnProduct!.Value, 6);
    }

    [Fact]
    public async Task AGeneralConstraintOfARationNotFormulatedAsConcentrateBindsTheBlend()
    {
        // A percentual ration of A, B and C as above, with C at 0.50 dry matter (A and B 0.88) and at most 0.80 dry
        // matter in total: 0.88 (1 - c) + 0.50 c <= 0.80 gives c >= 0.08 / 0.38 = 0.210526; the protein minimum on
        // the rest, 0.10a + 0.40b >= 0.20 - 0.042105 with a + b = 0.789474, gives b = 0.263158 and a = 0.526316.
        var recipe = Recipe(0.20, (A, 0.10, 1.00), (B, 0.40, 4.00), (C, 0.20, 2.50));
        recipe.FormulaRelatedData.FormulaCache.IngredientsById[C].Analysis.Single(x => x.NutrientId == DryMatterId).PersistedValue = 0.50;
        var ration = new Ration { Id = 1, Code = "R", CustomerId = -1, SiteId = -1, DomainSubTypeName = BestmixRationSubType.PercentualRation.Name,
            IngredientPricelistIdOverride = PricelistId, Prices = recipe.Prices };
        ration.InitializeFormula();
        ration.EvaporationFactor = 1.0;
        recipe.MaterialConstraints.ForEach(ration.MaterialConstraints.Add);
        recipe.NutrientConstraints.ForEach(ration.NutrientConstraints.Add);
        ration.FormulaRelatedData = recipe.FormulaRelatedData;
        ration.GeneralConstraints.Add(new GeneralConstraint(BestmixFormulaGeneralConstraintType.DMPercentageTotal.Name) { Use = true, Maximum = 0.80 });

        var response = await Services().ExecuteSharedFunction(SharedFunction.FormulaOptimize, ration,
            new FunctionArgument { Json = new FormulaOptimizeArg(SubOptimal.None, false, false, false, false, false, null, null).ToJson() });

        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(BestmixFormulaOptimizationStatus.Optimal.Name, ration.OptimizationStatusName);
        Assert.Equal([0.526316, 0.263158, 0.210526], ration.Composition.OrderBy(x => x.Id).Select(x => Math.Round(x.AmountAbsolute!.Value, 6)));
    }
}
