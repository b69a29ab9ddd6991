using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Filters for the deviation report lines.
    /// </summary>
    public class BestmixDeviationReportFilter : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Deviation filter <see cref="All"/>.
        /// </summary>
        [DefaultTranslation("All")]
        public static BestmixDeviationReportFilter All;

        /// <summary>
        /// Deviation filter <see cref="WithConstraints"/>.
        /// </summary>
        [DefaultTranslation("With constraints")]
        public static BestmixDeviationReportFilter WithConstraints;

        /// <summary>
        /// Deviation filter <see cref="WithValues"/>.
        /// </summary>
        [DefaultTranslation("With values")]
        public static BestmixDeviationReportFilter WithValues;

        /// <summary>
        /// Deviation filter <see cref="WithDeviation"/>.
        /// </summary>
        [DefaultTranslation("With deviation")]
        public static BestmixDeviationReportFilter WithDeviation;

        /// <summary>
        /// Translate token
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Get a <see cref="BestmixDeviationReportFilter"/> by its name.
        /// </summary>
        /// <param name="name">The name to search by.</param>
        /// <returns>The <see cref="BestmixDeviationReportFilter"/>.</returns>
        public static BestmixDeviationReportFilter GetByName(string name)
        {
            return GetByName<BestmixDeviationReportFilter>(name);
        }

        /// <summary>
        /// Gets all <see cref="BestmixDeviationReportFilter"/>s. 
        /// </summary>
        /// <returns>All <see cref="BestmixDeviationReportFilter"/>s.</returns>
        public static List<BestmixDeviationReportFilter> GetAll()
        {
            return GetAll<BestmixDeviationReportFilter>();
        }

        /// <summary>
        /// All filters except WithValues, for contexts where value filtering is not offered.
        /// </summary>
        public static List<BestmixDeviationReportFilter> GetAllNonValue()
        {
            return GetAll<BestmixDeviationReportFilter>().Where(x => x != WithValues).ToList();
        }
    }
}
