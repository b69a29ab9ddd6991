/*
 * Builds a lookup grid context over a list of enum entries supplied by the caller, shown in one
 * star-width column of their display text.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Frontend.Classes.Grid
{
    public class AutoRowFilterNorrorelEnumOptions
    {
        public static INorrorelGridContext CreateOptionsGridContext(List<NorrorelEnum> tokens)
        {
            var result = new NorrorelGridContext<NorrorelEnum>();
            result.
                AddFieldLabel(NorrorelTranslateToken.Value, x => x.DisplayValue).
                WithWidthInStars(1);

            result.Items = tokens;

            result.LookupDisplayMember = nameof(NorrorelEnum.DisplayValue);
            // DisplayValue serves as both display and value member, so the lookup's selected value
            // is the display text rather than the entry itself.
            result.LookupValueMember = nameof(NorrorelEnum.DisplayValue);
            result.ApplyDefaultsForLookUp(true); //must be done on all gridContexts

            return result;
        }
    }
}
