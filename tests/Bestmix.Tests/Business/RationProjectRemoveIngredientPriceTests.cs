/*
 * Runs RationProjectRemoveIngredientPrice on a frontend context built from scratch: full
 * permissions, base weight and currency settings, the no-price value, and a working dataset naming
 * the unit system, currency and price unit. The list retriever override supplies the units, a site
 * tree in which site 6 has parent -1, and the ingredient. The test seeds the same general price on
 * site -1 and site 6, removes it for site -1, and expects both entries to take the no-price
 * setting.
 */
using Bestmix.Business.SharedFunctionExecutors.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.FormulaProjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Tests.Domain;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;
using Norrorel.Framework.SharedFunctions;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// A ration project whose ingredient has a price of 3.00 for all sites (-1), which site 6 inherits. With the
/// site filter on all sites the user clears that price; the configured no-price value 4.00 replaces it there
/// and in site 6.
/// </summary>
[Collection("NorrorelCatalogues")]
public class RationProjectRemoveIngredientPriceTests : IClassFixture<DomainCatalogueFixture>
{
    /// <summary>
    /// Ids only: Pricelist is used only as the project's IngredientPricelistId, and A is the one
    /// ingredient.
    /// </summary>
    const int Kg = 1, Euro = 2, UnitSystemId = 3, Pricelist = 4, Site = 6, A = 11;

    /// <summary>
    /// The context looks settings up by key name, so each setting is stored under key.Name with its
    /// data type name and raw value.
    /// </summary>
    static ApplicationSetting Setting(NorrorelApplicationSettingKey key, string type, object value) =>
        new() { Key = key.Name, DataTypeName = type, Value = value };

    static SharedBusinessServices Services()
    {
        var context = new NorrorelClientContext { Session = new NorrorelSession() };
        context.Session.PermissionInfo.PermissionSet = PermissionSet.FullyAuthorized(NorrorelDomain.Bestmix);
        // The no-price value is typed Numeric, whereas the unit ids use NumericInt; 4.0 is the
        // value the removed price must turn into.
        context.ApplicationSettings = new[]
        {
            Setting(BestmixApplicationSettingKey.BaseUnitWeight, NorrorelDataType.NumericInt.Name, Kg),
            Setting(BestmixApplicationSettingKey.BaseUnitCurrency, NorrorelDataType.NumericInt.Name, Euro),
            Setting(BestmixApplicationSettingKey.RationNoIngredientPricePrice, NorrorelDataType.Numeric.Name, 4.0),
        }.ToDictionary(x => x.Key, x => (IApplicationSetting)x);
        // The working dataset names the unit system, currency and price weight unit, matching the
        // ids in the lists below.
        context.WorkingDataset[BestmixWorkingDatasetKey.UnitSystemId] = UnitSystemId;
        context.WorkingDataset[BestmixWorkingDatasetKey.CurrencyId] = Euro;
        context.WorkingDataset[BestmixWorkingDatasetKey.PriceWeightUnitId] = Kg;
        NorrorelContext.InitializeForFrontend(context);
        // Every configuration key resolves to null.
        ConfigurationAppSettings.Initialize(_ => null);

        // Site 6 has ParentId -1, which places it under the all-sites entry whose price it
        // inherits.
        var lists = new FormulaOptimizeTests.Lists(
            new ListUnit { Id = Kg, Code = "kg", Factor = 1, IsBaseUnit = true, DomainSubTypeName = BestmixUnitType.WeightUnit.Name },
            new ListUnit { Id = Euro, Code = "EUR", Factor = 1, IsBaseUnit = true, DomainSubTypeName = BestmixUnitType.CurrencyUnit.Name },
            new ListUnitSystem { Id = UnitSystemId, Code = "SI", CompositionUnitId = Kg, WeightBaseForAnalysisUnitId = Kg, ParameterDecimalsValues = new() },
            new ListSite { Id = -1, Code = "All" }, new ListSite { Id = Site, Code = "S", ParentId = -1 },
            new ListIngredient { Id = A, Code = "A", CustomerId = -1, PriceBaseName = BestmixPriceBase.OnProduct.Name });
        OverwritableObjectWithListObjects.GetListObjectRetrieverOverride.Value = lists;

        // Registers the executors of the assembly that holds FormulaOptimize, so the factory can
        // find the function this test runs.
        SharedFunctionExecutorFactory.InitializeForAssembly(typeof(FormulaOptimize).Assembly);
        // No API is given, because removing the price should need no server call. A fresh domain
        // object cache is used.
        return new SharedBusinessServices(new SharedFunctionExecutorFactory(), null, lists, context, new FormulaOptimizeTests.DomainObjects(),
            new ClientSecurityManager(context, lists), null);
    }

    [Fact]
    public async Task RemovingThePriceForAllSitesAlsoReplacesItInTheSitesThatInheritIt()
    {
        var services = Services();
        var material = new FormulaProjectMaterial(BestmixDomainType.Ingredient.Name, A, false, null);
        foreach (var siteId in new[] { -1, Site })
        {
            // Both entries are general prices of site -1 and customer -1, so site 6 holds an
            // inherited price, not one of its own.
            material.Prices[siteId] = new FormulaProjectMaterialPrice { VisualPrice = 3, IsPriceGeneral = true, IngredientPriceSiteId = -1, IngredientPriceCustomerId = -1 };
        }

        // The change argument goes in as the pass-through object, with -1 as the site it is
        // removed from.
        var response = await services.ExecuteSharedFunction(SharedFunction.RationProjectRemoveIngredientPrice, new RationProject { IngredientPricelistId = Pricelist },
            new FunctionArgument().WithPassThroughObject(new FormulaProjectChangeIngredientPriceArg(material, -1, false, null, null)));

        Assert.True(response.Success, response.ReasonFailure?.Token);
        Assert.Equal(4, material.Prices[-1].VisualPrice);
        // Site 6 also gets 4, showing that the removal reached the site that inherited the price.
        Assert.Equal(4, material.Prices[Site].VisualPrice);
    }
}
