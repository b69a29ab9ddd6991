/*
 * Holds a formula price for comparison, returning null on read unless current permissions show
 * prices.
 */
using Norrorel.Framework.Security;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaComparePricesRow : ReportFormulaCompareRow
    {
        double? _price;
        public double? Price { get => PermissionSet.Current.ShowPrices ? _price : null; set => _price = value; }
    }
}
