/*
 * Declares the two stock sub-types, ordinary stock and contract stock, as domain sub-types with
 * default captions, plus typed name and list lookups that are hidden from editor completion and
 * forward to the generic base methods.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixStockSubType : NorrorelDomainSubType
    {
        [DefaultTranslation("Stock")]
        public static BestmixStockSubType Stock;
		
		[DefaultTranslation("Contract stock")]
		public static BestmixStockSubType Contract;
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixStockSubType GetByName(string name)
        {
            return GetByName<BestmixStockSubType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixStockSubType> GetAll()
        {
            return GetAll<BestmixStockSubType>();
        }
    }
}
