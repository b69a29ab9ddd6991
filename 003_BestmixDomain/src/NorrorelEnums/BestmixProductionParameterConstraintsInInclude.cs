/*
 * Chooses how constraints are computed inside included sub production orders. The two choices are
 * the batch weight of the main production order or the product batch weight of the sub order.
 * GetByName and GetAll are hidden from IntelliSense and forward to the base type's generic
 * lookups; TranslateToken stays browsable.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Select the method to calculate constraints in include (sub production orders)
    /// </summary>
    public class BestmixProductionParameterConstraintsInInclude : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The field name MainPONetQuantity is worded differently from its translation; code refers
        /// to the field by that name.
        /// </summary>
        [DefaultTranslation("Use batch weight of main PO")]
        public static BestmixProductionParameterConstraintsInInclude MainPONetQuantity;

        /// <summary>
        /// The default translation string ends in a space inside the quotes, so that space is part
        /// of the text as declared.
        /// </summary>
        [DefaultTranslation("Use product batch weight of sub PO ")]
        public static BestmixProductionParameterConstraintsInInclude InclPOProductBatchWeight;

        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionParameterConstraintsInInclude GetByName(string name)
        {
            return GetByName<BestmixProductionParameterConstraintsInInclude>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionParameterConstraintsInInclude> GetAll()
        {
            return GetAll<BestmixProductionParameterConstraintsInInclude>();
        }
    }
}
