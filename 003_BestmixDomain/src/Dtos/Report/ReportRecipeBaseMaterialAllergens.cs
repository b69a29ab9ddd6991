using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// Used to report the Recipe Material allergens
    /// </summary>
    public class ReportRecipeBaseMaterialAllergens: ReportValueCollection<ReportRecipeBaseMaterialAllergenValue>
    {

        /// <summary>
        /// Create an empty instance
        /// </summary>
        public ReportRecipeBaseMaterialAllergens()
        {
        }

        /// <summary>
        /// Use specified base values
        /// </summary>
        /// <param name="blobvalues">List of <see cref="ReportRecipeBaseMaterialAllergenValue"/> objects</param>
        public ReportRecipeBaseMaterialAllergens(IEnumerable<ReportRecipeBaseMaterialAllergenValue> blobvalues)
            : base(blobvalues)
        {
        }
    }
}
