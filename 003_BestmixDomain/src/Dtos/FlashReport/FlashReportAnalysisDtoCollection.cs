using System.Collections.Generic;
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Dtos.FlashReport
{
    /// <summary>
    /// Represents a collection of report value objects.
    /// </summary>
    /// <seealso cref="ReportValueCollection{TReportValue}"/>
    public class FlashReportAnalysisDtoCollection : ReportValueCollection<FlashReportAnalysisDto>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlashReportAnalysisDtoCollection"/> class.
        /// </summary>
        public FlashReportAnalysisDtoCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <seealso cref="FlashReportAnalysisDtoCollection"/> class.
        /// </summary>
        /// <param name="blobvalues">The collection of values that should be blobbed.</param>
        public FlashReportAnalysisDtoCollection(IEnumerable<FlashReportAnalysisDto> blobvalues)
            : base(blobvalues)
        {
        }
    }
}
