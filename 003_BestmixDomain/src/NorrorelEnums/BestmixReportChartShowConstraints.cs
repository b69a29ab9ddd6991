/*
 * Names the ways a report chart can show constraints: none, minimum and maximum, or lower and
 * upper limit. Each member carries an English default translation, and GetByName and GetAll
 * forward to the generic NorrorelEnum base lookups with this type as the argument.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixReportChartShowConstraints : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("None")]
        public static BestmixReportChartShowConstraints None;

        [DefaultTranslation("Minimum/Maximum")]
        public static BestmixReportChartShowConstraints MinimumMaximum;

        [DefaultTranslation("Lower limit/Upper limit")]
        public static BestmixReportChartShowConstraints LowerUpperLimit;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixReportChartShowConstraints GetByName(string name) => GetByName<BestmixReportChartShowConstraints>(name);

        public static List<BestmixReportChartShowConstraints> GetAll() => GetAll<BestmixReportChartShowConstraints>();
    }
}
