/*
 * Asks HasShowPriceFeature of the FormulaOptimizeTests services and checks its boolean answer
 * against the licence's feature list. It then strips the price feature's security level to see
 * which function permissions remain.
 */
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// HasShowPriceFeature, as the formula screens ask it before building their allowed lists
/// (FormulaIntermediateViewModel.Initialize): without the licence's price feature they remove every
/// price permission, and full function permission does not give them back.
/// </summary>
[Collection("NorrorelCatalogues")]
public class PriceFeatureTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public async Task WithoutThePriceFeatureThePricePermissionsAreRemoved()
    {
        var services = FormulaOptimizeTests.Services(); // fully authorised, licence without features
        var permissions = services.Context.Permissions;

        var response = await services.ExecuteSharedFunction(SharedFunction.HasShowPriceFeature, new Recipe(), new FunctionArgument());
        Assert.True(response.Success);
        // The call itself succeeds; only the answer is false, because the licence lists no Price
        // feature.
        Assert.False(response.Result.Bool);

        // Full authorisation grants the price permission at first, so the later false shows that
        // the removal took it away.
        Assert.True(permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices));
        permissions.RemoveAllPermissionsForGivenFeature(BestmixFeature.Price.SecurityLevel);

        Assert.False(permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ShowPrices));
        Assert.False(permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_ShowPrices));
        Assert.False(permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_ShowPrices));
        // This permission lies outside the price feature, so it stays and the removal reaches only
        // that feature's permissions.
        Assert.True(permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_PushFrameworkValues));
    }

    [Fact]
    public async Task ALicenceWithThePriceFeatureKeepsThem()
    {
        var services = FormulaOptimizeTests.Services();
        // Adding the feature's name to the licence's features is the only change here, and it
        // turns the answer true.
        services.Context.Permissions.Features.Add(BestmixFeature.Price.Name);

        var response = await services.ExecuteSharedFunction(SharedFunction.HasShowPriceFeature, new Recipe(), new FunctionArgument());

        Assert.True(response.Result.Bool);
    }
}
