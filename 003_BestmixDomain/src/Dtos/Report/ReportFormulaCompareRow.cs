/*
 * Shared base of the comparison row types, linking each row to a formula.
 */
namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaCompareRow
    {
        public int FormulaId { get; set; }
    }
}
