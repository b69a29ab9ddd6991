/*
 * Checks GridValueReplaceLogicHelper.Replace with the ReplaceValueWith option, passed by its name.
 * The constructor fills the option enum for every test instance, so the Name is set before each
 * test reads it.
 */
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

// The replace options are a framework enum, filled once per process as at program start.
[Collection("NorrorelCatalogues")]
public class GridValueReplaceLogicHelperTests
{
    public GridValueReplaceLogicHelperTests()
    {
        NorrorelEnumInitializer.InitEnum<NorrorelReplaceDialogOption, NorrorelReplaceDialogOption>("Framework");
    }

    [Fact]
    public void ReplaceValueWith_EmptyOldAndNewText_LeavesFilledCellsAlone()
    {
        var option = NorrorelReplaceDialogOption.ReplaceValueWith.Name;

        // With empty old and new text, a filled cell keeps its value.
        Assert.Equal("Wheat", GridValueReplaceLogicHelper.Replace("Wheat", option, "", ""));
    }

    [Fact]
    public void ReplaceValueWith_ObjectCell_MatchesAnEqualValueInAnotherBox()
    {
        var option = NorrorelReplaceDialogOption.ReplaceValueWith.Name;
        // Two separately boxed ints, so the match must compare the values, not the references.
        object cell = 5;
        object oldValue = 5;

        // The cell equals the old value, so the new value 7 comes back.
        Assert.Equal(7, GridValueReplaceLogicHelper.Replace(cell, option, (object)7, oldValue));
    }
}
