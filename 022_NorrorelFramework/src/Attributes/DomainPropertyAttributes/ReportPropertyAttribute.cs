/*
 * Attribute naming a report property, the areas it shows in as flags, and an optional list of
 * domain type names it is limited to.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    public class ReportPropertyAttribute : Attribute
    {
        /// <summary>
        /// Only bits 1 and 2 are areas, and many names alias them: IsRow, NORMAL and InFieldList
        /// are all 1, and AllAreas is 3.
        /// </summary>
        [Flags]
        public enum ShowReportProperty
        {
            None = 0,
            InFieldList = 1,
            InSmartTag = 2,
            AllAreas = InFieldList | InSmartTag,
            IsRow = InFieldList,
            IsColumn = InSmartTag,
            IsRowOrColumn = AllAreas,
            NORMAL = InFieldList,
            UNITS = InSmartTag,
            // Values the callers use that no member above means; AllAreas leaves it out.
            AdminOrHigher = 4,
            OnProductLevel = 8,
            Custom = 16,
            // The names the domain's report properties give; the readers (field list, smart tags) ask
            // only for InFieldList/InSmartTag, so each of them shows its property in both areas.
            ShowReport = AllAreas,
            ValueAndReport = AllAreas,
            ReportValue = AllAreas,
            EndProductOnly = AllAreas,
            AnalyseOnly = AllAreas,
            Any = AllAreas,
            Both = AllAreas,
            Always = AllAreas,
            NAME = AllAreas,
            CodeAndDesc = AllAreas,
            Detailed = AllAreas,
            ForAllLib = AllAreas,
            LookUp = AllAreas,
            OnlyDescription = AllAreas,
            OnlyValue = AllAreas,
            TreeTable = AllAreas,
            WhenDimensionPresented = AllAreas,
            YesTableOnly = AllAreas
        }

        public string ReportPropertyName { get; set; }
        public ShowReportProperty ShowProperty { get; set; }
        public List<string> OnlyForDomainTypeNames { get; }

        /// <summary>
        /// Chosen only when dimension names follow, because a call with just a name and an area
        /// binds to the non-params overload below. A null array makes ToList throw
        /// ArgumentNullException.
        /// </summary>
        public ReportPropertyAttribute(string reportPropertyName, ShowReportProperty showInLayout = ShowReportProperty.AllAreas,
                                       params string[] dimensionNames)
        {
            ReportPropertyName = reportPropertyName;
            ShowProperty = showInLayout;
            OnlyForDomainTypeNames = dimensionNames.ToList();
        }

        /// <summary>
        /// Gives an empty list rather than null, so OnlyForDomainTypeNames can always be
        /// enumerated.
        /// </summary>
        public ReportPropertyAttribute(string reportPropertyName, ShowReportProperty showInLayout = ShowReportProperty.AllAreas)
        {
            ReportPropertyName = reportPropertyName;
            ShowProperty = showInLayout;
            OnlyForDomainTypeNames = new List<string>();
        }
    }
}
