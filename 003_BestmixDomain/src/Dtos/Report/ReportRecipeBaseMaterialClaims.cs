/*
 * Typed report collection of claim values. One constructor starts empty, and the other passes the
 * given values to the base collection.
 */
using System.Collections.Generic;
using Norrorel.Framework.Reporting;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportRecipeBaseMaterialClaims : ReportValueCollection<ReportRecipeBaseMaterialClaimValue>
    {
        public ReportRecipeBaseMaterialClaims()
        {
        }

        public ReportRecipeBaseMaterialClaims(IEnumerable<ReportRecipeBaseMaterialClaimValue> blobvalues) : base(blobvalues)
        {
        }
    }
}
