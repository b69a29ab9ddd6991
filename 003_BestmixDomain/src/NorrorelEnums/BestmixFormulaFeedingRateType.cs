/*
 * Names the two feeding-rate bases, weight and DM, as NorrorelEnum members. Lookup by name and
 * listing both pass to the generic helpers of the base class, so no hand-kept list needs updating.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixFormulaFeedingRateType : NorrorelEnum
    {
        public NorrorelTranslateToken TranslateToken { get; set; }

        public double? DisplaySequence { get; set; }

        [DefaultTranslation( "Weight" )]
        public static BestmixFormulaFeedingRateType Weight;

        [DefaultTranslation( "DM" )]
        public static BestmixFormulaFeedingRateType DM;

        public static BestmixFormulaFeedingRateType GetByName( string name )
        {
            return GetByName<BestmixFormulaFeedingRateType>( name );
        }

        public static List<BestmixFormulaFeedingRateType> GetAll()
        {
            return GetAll<BestmixFormulaFeedingRateType>();
        }
        
    }
}
