using System.Collections.Generic;
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Dtos.FlashReport
{
    /// <summary>
    /// Represents a collection of report value objects.
    /// </summary>
    /// <seealso cref="ReportValueCollection{TReportValue}"/>
    public class FlashReportCompositionDtoCollection : ReportValueCollection<FlashReportCompositionDto>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FlashReportCompositionDtoCollection"/> class.
        /// </summary>
        public FlashReportCompositionDtoCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <seealso cref="FlashReportCompositionDtoCollection"/> class.
        /// </summary>
        /// <param name="blobvalues">The collection of values that should be blobbed.</param>
        public FlashReportCompositionDtoCollection(IEnumerable<FlashReportCompositionDto> blobvalues)
            : base(blobvalues)
        {
        }
    }
}
