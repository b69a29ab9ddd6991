using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework;
using Norrorel.Framework.Security;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

/// <summary>
/// Price row of a product comparison. Extends the formula
/// variant with a historical price.
/// </summary>
public class ReportProductComparePriceRow : ReportFormulaComparePricesRow {

    /// <summary>
    /// Historical price for comparison. Only returned when the calling user has
    /// show-prices permission.
    /// </summary>
	private double? _historicalPrice;
	/// <summary>
	/// The stored historical price is masked on read for users without show-prices permission; the
	/// setter raises no change notification.
	/// </summary>
	public double? HistoricalPrice {
		get { return PermissionSet.Current.ShowPrices ? this._historicalPrice : null; }
		set { this._historicalPrice = value; }
	}
}
