/*
 * Checks the tab key sets for the two optimization scopes and the property a form field key stands
 * for, using the catalogues filled by the shared fixture.
 */
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.NorrorelEnums.TabKeys;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// The production order screen takes its tabs and form fields from these keys.
/// </summary>
[Collection("NorrorelCatalogues")]
public class ProductionOrderKeysTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void MainLevelOptimizationShowsNoConsolidatedTab()
    {
        var tabs = ProductionOrderTabKey.GetAllForMainLevelOptimization();

        // The main-level set holds four tabs; the consolidated external constraints tab appears
        // only in the all-levels set.
        Assert.Equal(4, tabs.Count);
        Assert.DoesNotContain(ProductionOrderTabKey.ConsolidatedExternalConstraints, tabs);
        Assert.Contains(ProductionOrderTabKey.ConsolidatedExternalConstraints, ProductionOrderTabKey.GetAllForAllLevelsOptimization());
    }

    [Fact]
    public void DurationFieldRepresentsTheOrdersDuration()
    {
        Assert.Equal("Duration", ProductionOrderFormFieldKey.Duration.RepresentsProperty.PropertyName);
    }
}
