/*
 * Typed report value collection of FlashReportRecipeDto items, built empty or from an existing
 * sequence handed to the base.
 */
namespace Bestmix.Domain.Dtos.FlashReport
{
    public class FlashReportRecipeDtoCollection : Norrorel.Framework.Reporting.ReportValueCollection<FlashReportRecipeDto>
    {
        public FlashReportRecipeDtoCollection()
        {
        }

        public FlashReportRecipeDtoCollection(System.Collections.Generic.IEnumerable<FlashReportRecipeDto> blobvalues) : base(blobvalues)
        {
        }
    }
}
