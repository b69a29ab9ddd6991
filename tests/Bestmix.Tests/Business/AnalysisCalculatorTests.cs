using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Tests.Domain;
using Xunit;

namespace Bestmix.Tests.Business;

/// <summary>
/// Display values of a premix's analysis, worked out by the AnalysisCalculator with the services of
/// FormulaOptimizeTests (kg, protein nutrient 5).
/// </summary>
[Collection("NorrorelCatalogues")]
public class AnalysisCalculatorTests : IClassFixture<DomainCatalogueFixture>
{
    const int ProteinId = 5;

    static async Task<AnalysisValue> Protein(bool onEndProduct)
    {
        var services = FormulaOptimizeTests.Services();
        services.ListObjectCache.Get<ListNutrient>(ProteinId).RecalculateInEndProduct = true;
        // 20 kg protein in a base of 1000 kg; the premix is 4 % of the end product.
        var premix = new HasAnalysis(BestmixAnalysisBase.OnProduct, false, 1000, null, null, null, null,
            new AnalysisValueCollection { new AnalysisValue { NutrientId = ProteinId, PersistedValue = 20 } })
        { InclusionRate = 0.04, CalculateAnalysisOnEndProduct = onEndProduct };
        (await AnalysisCalculatorFactory.BuildAnalysisCalculator(premix, new BestmixSharedBusinessServices(services))).CalculateAnalysisDisplayValues();
        return premix.Analysis.GetByNutrientId(ProteinId);
    }

    [Fact]
    public async Task OnTheEndProductThePremixsAbsoluteValueIsScaledLikeItsValueOnProduct()
    {
        var premix = await Protein(false);
        var endProduct = await Protein(true);

        Assert.Equal(premix.DisplayValueOnProduct.Value!.Value * 0.04, endProduct.DisplayValueOnProduct.Value!.Value, 9);
        Assert.Equal(premix.DisplayValueAbsolute.Value!.Value * 0.04, endProduct.DisplayValueAbsolute.Value!.Value, 9);
    }
}
