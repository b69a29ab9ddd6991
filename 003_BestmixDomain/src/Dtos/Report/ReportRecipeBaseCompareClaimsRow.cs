
namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// compare row in formula compare rapport, for claims
    /// </summary>
    public class ReportRecipeBaseCompareClaimsRow : ReportFormulaCompareRow
    {
        /// <summary>
        /// associated claim id
        /// </summary>
        public int ClaimId { get; set; }

        /// <summary>
        /// calculated status
        /// </summary>
        public string CalculatedStatus { get; set; }

        /// <summary>
        /// declaration status
        /// </summary>
        public string DeclarationStatus { get; set; }
    }
}
