/*
 * Declares a framework-enum type with a single value that carries no default translation
 * attribute.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums
{
    public class FeatureToggleType : NorrorelEnum
    {
        public static FeatureToggleType GetListProductsFromTheReadTable;
    }
}
