/*
 * Defines the six column kinds of a side-by-side analysis view as NorrorelEnum members, each with
 * a default English caption and a display position from 1 to 6, plus typed lookups that forward to
 * the generic base methods.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixSideBySideAnalysisColumn : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Value")]
        [DisplaySequence(1)]
        public static BestmixSideBySideAnalysisColumn Value;
        [DefaultTranslation("Minimum")]
        [DisplaySequence(2)]
        public static BestmixSideBySideAnalysisColumn Minimum;
        [DefaultTranslation("Maximum")]
        [DisplaySequence(3)]
        public static BestmixSideBySideAnalysisColumn Maximum;
        [DefaultTranslation("Lower limit")]
        [DisplaySequence(4)]
        public static BestmixSideBySideAnalysisColumn LowerLimit;
        [DefaultTranslation("Upper limit")]
        [DisplaySequence(5)]
        public static BestmixSideBySideAnalysisColumn UpperLimit;
        [DefaultTranslation("Target")]
        [DisplaySequence(6)]
        public static BestmixSideBySideAnalysisColumn Target;
        /// <summary>
        /// Required by IHasTranslateToken; nothing in this class assigns it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Hidden from editor completion so callers go through the generic NorrorelEnum lookup by
        /// member name.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixSideBySideAnalysisColumn GetByName(string name)
        {
            return GetByName<BestmixSideBySideAnalysisColumn>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixSideBySideAnalysisColumn> GetAll()
        {
            // Typed wrapper over the generic base GetAll, so callers need no type argument; the
            // order of the returned members is whatever the base lookup yields.
            return GetAll<BestmixSideBySideAnalysisColumn>();
        }
    }
}
