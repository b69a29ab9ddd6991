/*
 * Extension that turns a string into a translate token through NorrorelTranslateToken.FromText.
 */
namespace Norrorel.Framework.NorrorelEnums;

public static class TokenExtensions
{
    public static NorrorelTranslateToken AsToken(this string str)
    {
        return NorrorelTranslateToken.FromText(str);
    }
}
