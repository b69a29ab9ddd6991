/*
 * Pairs a translate-token name with a type name and shows the token's translated text as its
 * display value. The parameterless constructor leaves both null, and TranslateToken is looked up
 * by name on each read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Helpers
{
    public class ConfigurationCustomData : IHasDisplayValue
    {
        public ConfigurationCustomData()
        {
        }

        public ConfigurationCustomData(string tokenName, NorrorelEnum type)
        {
            TokenName = tokenName;
            TypeName = type.Name;
        }

        public string TypeName { get; set; }

        public string TokenName { get; set; }

        public NorrorelTranslateToken TranslateToken => NorrorelTranslateToken.GetByName(TokenName);

        public string DisplayValue => TranslateToken.TokenTranslatedValue;
    }
}
