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
/// A production order project of one order (1000 kg in 2 batches) on four ingredient lots with prices, under a
/// protein and a fat minimum, optimised by lp_solve through the ProductionOrderProjectOptimize executor as the
/// client runs it (services and caches of FormulaOptimizeTests: kg, euro, unit system 3, protein is nutrient 5).
/// </summary>
[Collection("NorrorelCatalogues")]
public class ProductionOrderProjectOptimizeTests : IClassFixture<DomainCatalogueFixture>
{
    const int Euro = 2, ProteinId = 5, DryMatterId = 6, FatId = 8;
    const int ProductId = 41, TemplateId = 51, OrderId = 31, ProjectId = 61;
    const int L1 = 71, L2 = 72, L3 = 73, L4 = 74;

    // Lot, ingredient, protein and fat per kg, price per kg.
    static readonly (int Lot, int Ingredient, double Protein, double Fat, double Price)[] Lots =
    [
        (L1, 21, 0.10, 0.00, 0.20),
        (L2, 22, 0.60, 0.00, 0.50),
        (L3, 23, 0.00, 1.00, 1.00),
        (L4, 24, 0.35, 0.05, 0.60),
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
        order.ProductionOrderNutrientConstraints.Add(new NutrientConstraint(ProteinId, BestmixFormulaNutrientValueType.OnProduct.Name) { Use = true, Minimum = 0.17 });
        order.ProductionOrderNutrientConstraints.Add(new NutrientConstraint(FatId, BestmixFormulaNutrientValueType.OnProduct.Name) { Use = true, Minimum = 0.05 });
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
    /// Per kg: L1 0.10 protein at 0.20, L2 0.60 protein at 0.50, L3 pure fat at 1.00, L4 0.35 protein and 0.05 fat
    /// at 0.60; at least 0.17 protein and 0.05 fat. Fat only comes cheaply from L3: 0.05 of it. The other 0.95 must
    /// bring 0.17 protein from L1 and L2: 0.10 x1 + 0.60 x2 = 0.17 with x1 + x2 = 0.95 gives x2 = 0.15, x1 = 0.80,
    /// at 0.16 + 0.075 + 0.05 = 0.285 per kg. The duals (1 kg 0.14, protein 0.6, fat 0.86) price L4 at
    /// 0.14 + 0.21 + 0.043 = 0.393 below its 0.60, so it stays out: 800, 150, 50 and 0 kg of the 1000 kg order.
    /// </summary>
    static void AssertOptimum(FunctionResponse response, ProductionOrderProjectSharedState state)
    {
        Assert.True(response.Success, response.ReasonFailure?.Token);
        var result = response.ResultTo<ProductionOrderProjectOptimizeResult>();
        Assert.Equal(BestmixFormulaOptimizationStatus.Optimal, result.OptimizationStatus);
        var composition = state.ProductionOrdersById[OrderId].ProductionOrderLotComposition;
        Assert.Equal([800, 150, 50, 0], new[] { L1, L2, L3, L4 }.Select(l => Math.Round(composition.SingleOrDefault(x => x.Id == l)?.AmountAbsolute ?? 0, 3)));
        Assert.Equal(285, result.TotalPrice!.Value, 6);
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
        var (services, project, state) = Project(_ => 900);
        AssertOptimum(await Optimize(services, project, state), state);

        // A negative minimum on the limited lot L1's constraint: refused.
        (services, project, state) = Project(_ => 900, lotMinimum: -10);
        var refused = await Optimize(services, project, state);
        Assert.False(refused.Success);
        Assert.Equal(BestmixToken.ErrMsg_OptimizeLimitedLotQuantityForNegativeMaterial.Name, refused.ReasonFailure.Token);
    }
}
