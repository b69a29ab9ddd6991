/*
 * Covers five memo-bearing types: recipe project, product master, multiblend recipe, lot and
 * production order project. Each starts with a lower-case memo that is then overwritten with the
 * same words in title case.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainObjects.Procision;
using Xunit;

namespace Bestmix.Tests.Domain;

/// <summary>
/// A memo edit that only changes the letter case is an edit and is kept.
/// </summary>
[Collection("NorrorelCatalogues")]
public class FormulaProjectTests : IClassFixture<DomainCatalogueFixture>
{
    [Fact]
    public void MemoEditChangingOnlyTheLetterCaseIsKept()
    {
        // The new text differs from the old one only in case, so a setter that compared
        // case-insensitively would treat it as unchanged and keep the old text.
        var project = new RecipeProject { Memo = "check price" };
        project.Memo = "Check Price";
        Assert.Equal("Check Price", project.Memo);

        var productMaster = new ProductMaster { Memo = "check price" };
        productMaster.Memo = "Check Price";
        Assert.Equal("Check Price", productMaster.Memo);

        var multiblend = new RecipeMultiblend { Memo = "check price" };
        multiblend.Memo = "Check Price";
        Assert.Equal("Check Price", multiblend.Memo);

        var lot = new Lot { Memo = "check price" };
        lot.Memo = "Check Price";
        Assert.Equal("Check Price", lot.Memo);

        var orderProject = new ProductionOrderProject { Memo = "check price" };
        orderProject.Memo = "Check Price";
        Assert.Equal("Check Price", orderProject.Memo);
    }
}
