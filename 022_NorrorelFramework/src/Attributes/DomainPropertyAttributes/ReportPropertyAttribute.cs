using System;
using System.Collections.Generic;
using System.Linq;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    public class ReportPropertyAttribute : Attribute
    {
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
            Custom = 16
        }

        public string ReportPropertyName { get; set; }
        public ShowReportProperty ShowProperty { get; set; }
        /// <summary>
        /// Empty means no restriction to particular domain types.
        /// </summary>
        public List<string> OnlyForDomainTypeNames { get; }

        public ReportPropertyAttribute(string reportPropertyName, ShowReportProperty showReportProperty = ShowReportProperty.AllAreas,
                                       params string[] onlyForDomainTypeNames)
        {
            ReportPropertyName = reportPropertyName;
            ShowProperty = showReportProperty;
            // Null given explicitly for the params array throws here.
            OnlyForDomainTypeNames = onlyForDomainTypeNames.ToList();
        }

        public ReportPropertyAttribute(string reportPropertyName, ShowReportProperty showReportProperty = ShowReportProperty.AllAreas)
        {
            ReportPropertyName = reportPropertyName;
            ShowProperty = showReportProperty;
            OnlyForDomainTypeNames = new List<string>();
        }
    }
}
