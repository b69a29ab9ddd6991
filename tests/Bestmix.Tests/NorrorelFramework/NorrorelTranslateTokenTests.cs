/*
 * Checks that WithParams formats a null argument as empty text. Filling "Edit {0}{1}" with
 * "recipe" and null must give "Edit recipe".
 */
using Norrorel.Framework.NorrorelEnums;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

public class NorrorelTranslateTokenTests
{
    [Fact]
    public void WithParams_NullArgument_FormatsAsEmptyText()
    {
        var token = NorrorelTranslateToken.FromText("Edit {0}{1}").WithParams("recipe", null);

        Assert.Equal("Edit recipe", token.TokenTranslatedValue);
    }
}
