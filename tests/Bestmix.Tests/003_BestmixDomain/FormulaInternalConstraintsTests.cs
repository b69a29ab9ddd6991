using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using Xunit;

namespace Bestmix.Tests.Domain;

// The batch change-composition of rations fills the rations' internal constraints before the replace
// step walks Constraints.NumeratorConstraints of each one. A stored constraint can come back without
// its material part ("C": null) or without one side of it ("Num": null).
[Collection("NorrorelCatalogues")]
public class FormulaInternalConstraintsTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void FillFormulaInternalConstraintsWithEmptyMaterial_GivesEveryConstraintEmptyMaterialLists_AndKeepsStoredMaterials()
    {
        const string stored = "[{\"Id\":1,\"C\":null},{\"Id\":2,\"C\":{\"Num\":null,\"Denom\":[{\"Id\":5,\"MTN\":\"Ingredient\",\"F\":2.0}]}}]";
        var ration = new Ration
        {
            FormulaInternalMaterialConstraints = JsonConvert.DeserializeObject<InternalMaterialConstraintCollection>(stored)
        };
        Assert.Null(ration.FormulaInternalMaterialConstraints[0].Constraints);
        Assert.Null(ration.FormulaInternalMaterialConstraints[1].Constraints.NumeratorConstraints);

        ration.FillFormulaInternalConstraintsWithEmptyMaterial();

        var first = ration.FormulaInternalMaterialConstraints[0].Constraints;
        Assert.Empty(first.NumeratorConstraints);
        Assert.Empty(first.DenominatorConstraints);
        var second = ration.FormulaInternalMaterialConstraints[1].Constraints;
        Assert.Empty(second.NumeratorConstraints);
        Assert.Equal(5, Assert.Single(second.DenominatorConstraints).Id);
    }
}
