using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Security;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A production order project of one grower order (1000 kg in 2 batches) on four ingredient lots with prices, under a
/// protein and a fat minimum and at most 20 % of one ingredient, optimised by lp_solve through the
/// ProductionOrderProjectOptimize executor as the client runs it (services and caches of FormulaOptimizeTests: kg,
/// euro, unit system 3, protein is nutrient 5).
/// </summary>
[Collection("NorrorelCatalogues")]
public class ProductionOrderProjectOptimizeTests : IClassFixture<DomainCatalogueFixture>
{
    const int Euro = 2, ProteinId = 5, DryMatterId = 6, FatId = 8;
    const int ProductId = 41, TemplateId = 51, OrderId = 31, ProjectId = 61;
    const int L1 = 71, L2 = 72, L3 = 73, L4 = 74, Bran = 24;

    // Lot, ingredient, protein and fat per kg, price per kg: corn, soybean meal, fish meal, bran.
    static readonly (int Lot, int Ingredient, double Protein, double Fat, double Price)[] Lots =
    [
        (L1, 21, 0.08, 0.04, 0.20),
        (L2, 22, 0.44, 0.02, 0.40),
        (L3, 23, 0.60, 0.10, 1.10),
        (L4, Bran, 0.15, 0.04, 0.18),
    ];

    static Ingredient Ingredient(int id, double protein, double fat) => new()
    {
        Id = id, Code = $"I{id}", CustomerId = -1, AnalysisBaseName = BestmixAnalysisBase.OnProduct.Name, PriceBaseName = BestmixPriceBase.OnProduct.Name,
        Analysis = new AnalysisValueCollection
        {
            new AnalysisValue { NutrientId = ProteinId, PersistedValue = protein },
            new AnalysisValue { NutrientId = FatId, PersistedValue = fat },
            new AnalysisValue { NutrientId = DryMatterId, PersistedValue = 0.88 },
        },
    };

    static Nutrient Nutrient(int id) => new() { Id = id, Code = $"N{id}", UnitId = 1, UnitTypeName = BestmixUnitType.WeightUnit.Name };

    /// <summary>
    /// The services of FormulaOptimizeTests with fat as a further nutrient, and the project's shared state as the
    /// client fills it before optimising (orders, products, templates, lots, ingredients).
    /// </summary>
    static (SharedBusinessServices, ProductionOrderProject, ProductionOrderProjectSharedState) Project(Func<int, double?> availableQuantity, double? lotMinimum = null)
    {
        var s = FormulaOptimizeTests.Services();
        var old = s.ListObjectCache;
        var lists = new FormulaOptimizeTests.Lists([.. old.Get<ListUnit>(), .. old.Get<ListUnitSystem>(), .. old.Get<ListNutrient>(), .. old.Get<ListIngredientPricelist>(),
            new ListNutrient { Id = FatId, Code = $"N{FatId}", WeightBaseUnitId = 1, UnitTypeName = BestmixUnitType.WeightUnit.Name },
            .. Lots.Select(x => new ListIngredient { Id = x.Ingredient, Code = $"I{x.Ingredient}", CustomerId = -1 })]);
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value = lists;
        var cache = (FormulaOptimizeTests.DomainObjects)s.DomainObjectCache;
        cache.AddToCache(new List<Nutrient> { Nutrient(FatId) }, true);
        var services = new SharedBusinessServices(new SharedFunctionExecutorFactory(), null, lists, s.Context, cache,
            new ClientSecurityManager((INorrorelClientContext)s.Context, lists), null);

        var state = new ProductionOrderProjectSharedState(DryMatterId, lists.Get<ListNutrient>().ToDictionary(x => x.Id), [], [])
        {
            ProjectTemplate = new ProductionOrderProjectTemplate { SortingMethodName = BestmixProductionOrderSortingMethod.Sequence.Name },
            ExternalConstraintsById = [],
            NutrientsById = cache.Cache<Nutrient>().Result.ToDictionary(x => x.Id),
        };
        foreach (var x in Lots)
            state.ProcisionFormulaCache.IngredientsById[x.Ingredient] = Ingredient(x.Ingredient, x.Protein, x.Fat);

        var product = new Product { Id = ProductId, Code = "P", CustomerId = -1, SiteId = -1, Prices = [] };
        product.InitializeFormula();
        product.EvaporationFactor = 1.0;
        state.ProductsById[ProductId] = product;
        state.ProductionOrderTemplatesById[TemplateId] = new ProductionOrderTemplate { Id = TemplateId, Code = "T", LeadingWeightName = BestmixProductionOrderLeadingWeight.IngoingWeight.Name };

        var order = new ProductionOrder
        {
            Id = OrderId, Code = "PO", ProductId = ProductId, TemplateId = TemplateId, SiteId = -1, Quantity = 1000, NrOfBatches = 2,
            DomainSubTypeName = BestmixProductionOrderSubType.MainLevelOptimization.Name,
        };
        foreach (var x in Lots)
        {
            state.LotsById[x.Lot] = new Lot
            {
                Id = x.Lot, Code = $"L{x.Lot}", LinkedMaterialTypeName = BestmixDomainType.Ingredient.Name, LinkedMaterialId = x.Ingredient,
                Price = x.Price, CurrencyId = Euro, AvailableQuantity = availableQuantity(x.Lot),
            };
            order.ProductionOrderLotConstraints.Add(new MaterialConstraint(BestmixDomainType.Lot.Name, x.Lot, false) { Use = true, Minimum = x.Lot == L1 ? lotMinimum : null });
        }
        // Bran at most 20 % of the order, an Amount fraction as the client copies a product's limit onto an order.
        order.ProductionOrderMaterialConstraints.Add(new MaterialConstraint(BestmixDomainType.Ingredient.Name, Bran, false)
            { Use = true, Maximum = 0.2, ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name });
        order.ProductionOrderNutrientConstraints.Add(new NutrientConstraint(ProteinId, BestmixFormulaNutrientValueType.OnProduct.Name) { Use = true, Minimum = 0.18 });
        order.ProductionOrderNutrientConstraints.Add(new NutrientConstraint(FatId, BestmixFormulaNutrientValueType.OnProduct.Name) { Use = true, Minimum = 0.038 });
        state.ProductionOrdersById[OrderId] = order;

        var project = new ProductionOrderProject
        {
            Id = ProjectId, Code = "PP", OptimizationTypeName = BestmixFormulaOptimizationType.LeastCost.Name,
            ProductionOrders = new ProductionOrderProjectPOCollection { new ProductionOrderProjectPO { Id = OrderId, Use = true } },
        };
        return (services, project, state);
    }

    static Task<FunctionResponse> Optimize(SharedBusinessServices services, ProductionOrderProject project, ProductionOrderProjectSharedState state) =>
        services.ExecuteSharedFunction(SharedFunction.ProductionOrderProjectOptimize, project, new FunctionArgument
        {
            Json = new ProductionOrderProjectOptimizeArg(SolverKind.Lpsolve, false, [], SubOptimal.None).ToJson(),
            PassThroughObject = state,
        });

    /// <summary>
    /// Per kg (protein, fat, price): corn 0.08, 0.04, 0.20; soybean meal 0.44, 0.02, 0.40; fish meal 0.60, 0.10, 1.10;
    /// bran 0.15, 0.04, 0.18; at least 0.18 protein and 0.038 fat, bran at most 0.2. Bran, the cheapest, goes in to
    /// its limit: 200 kg. The other 800 kg bring 180 - 30 = 150 protein and 38 - 8 = 30 fat: 0.08 c + 0.44 s + 0.60 f =
    /// 150, 0.04 c + 0.02 s + 0.10 f = 30, c + s + f = 800 give c = 575, s = 193.75, f = 31.25, at 115 + 77.5 +
    /// 34.375 + 36 = 262.875. Without the prices the solver stops at a corner without bran; without the bran limit
    /// binding the lot it takes 896.97 kg of bran.
    /// </summary>
    static void AssertOptimum(FunctionResponse response, ProductionOrderProjectSharedState state)
    {
        Assert.True(response.Success, response.ReasonFailure?.Token);
        var result = response.ResultTo<ProductionOrderProjectOptimizeResult>();
        Assert.Equal(BestmixFormulaOptimizationStatus.Optimal, result.OptimizationStatus);
        var composition = state.ProductionOrdersById[OrderId].ProductionOrderLotComposition;
        Assert.Equal([575, 193.75, 31.25, 200], new[] { L1, L2, L3, L4 }.Select(l => Math.Round(composition.SingleOrDefault(x => x.Id == l)?.AmountAbsolute ?? 0, 3)));
        Assert.Equal(262.875, result.TotalPrice!.Value, 6);
    }

    [Fact]
    public async Task AnOrderOnUnlimitedIngredientLotsIsOptimised()
    {
        var (services, project, state) = Project(_ => null);

        AssertOptimum(await Optimize(services, project, state), state);
    }

    [Fact]
    public async Task ALimitedLotIsRefusedOnlyUnderANegativeConstraint()
    {
        // Stock on every lot (none binding): optimised as without.
        var (services, project, state) = Project(_ => 5000);
        AssertOptimum(await Optimize(services, project, state), state);

        // A negative minimum on the limited lot L1's constraint: refused.
        (services, project, state) = Project(_ => 5000, lotMinimum: -10);
        var refused = await Optimize(services, project, state);
        Assert.False(refused.Success);
        Assert.Equal(BestmixToken.ErrMsg_OptimizeLimitedLotQuantityForNegativeMaterial.Name, refused.ReasonFailure.Token);
    }

    [Fact]
    public async Task AnOrderAddedAfterTheDataWasLoadedIsLoadedBeforeTheNextOptimisation()
    {
        var (services, project, state) = Project(_ => null);
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value =
            new FormulaOptimizeTests.Lists(new ListProductionOrder { Id = OrderId }, new ListProductionOrder { Id = 32 });
        // As ProductionOrderProjectEnsureDataForOptimize leaves the project once its data is loaded: not yet
        // optimised, so the screen does not count it synced.
        state.ChangeManagement.ProjectPhase.ClearDirty(ProductionOrderProjectPhase.InverseCalculationInitialized);
        Assert.True(state.ChangeManagement.ProjectPhase.IsDirty(ProductionOrderProjectPhase.Synced));

        var added = await services.ExecuteSharedFunction(SharedFunction.ProductionOrderProjectAddProductionOrders, project,
            new FunctionArgument().WithIntList(new[] { 32 }).WithPassThroughObject(state));

        // The next optimisation loads the added order first (else the optimiser finds it in no shared state).
        Assert.True(added.Success);
        Assert.True(state.ChangeManagement.ProjectPhase.IsDirty(ProductionOrderProjectPhase.InverseCalculationInitialized));
    }
}
