/*
 * Defines two GHS versions, CLP and Canada, ordered by DisplaySequence 1 and 2, with default
 * translations and typed lookups that forward to the generic base methods.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixGhsVersion : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        [DefaultTranslation("CLP")]
        [DisplaySequence(1)]
        public static BestmixGhsVersion CLP;

        [DefaultTranslation("Canada")]
        [DisplaySequence(2)]
        public static BestmixGhsVersion Canada;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Nullable and settable; nothing in this class copies the DisplaySequence attribute values
        /// into it.
        /// </summary>
        public double? DisplaySequence { get; set; }

        public new static BestmixGhsVersion GetByName(string name)
        {
            return GetByName<BestmixGhsVersion>(name);
        }

        public new static List<BestmixGhsVersion> GetAll()
        {
            return GetAll<BestmixGhsVersion>();
        }
    }
}
