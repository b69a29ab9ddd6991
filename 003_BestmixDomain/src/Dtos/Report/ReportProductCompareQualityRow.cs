using Bestmix.Domain.Blobs;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Report;

/// <summary>
/// Quality row of a product comparison. Extends the formula
/// variant with the end-product value, target, swing limits, historical value and
/// alternative-site value.
/// </summary>
public class ReportProductCompareQualityRow : ReportFormulaCompareQualityRow {
	/// <summary>
	/// Nutrient value on the end product.
	/// </summary>
	public double? ValueOnEndProduct { get; set; }

	/// <summary>
	/// Target value for the nutrient on the end product.
	/// </summary>
	public double? TargetOnEndProduct { get; set; }

	/// <summary>
	/// Lower swing limit.
	/// </summary>
	public double? SwingMin { get; set; }

	/// <summary>
	/// Upper swing limit.
	/// </summary>
	public double? SwingMax { get; set; }

	/// <summary>
	/// Historical nutrient value for comparison.
	/// </summary>
	public double? HistoricalValue { get; set; }

	/// <summary>
	/// Nutrient value at the alternative site.
	/// </summary>
	public double? AlternativeSiteValue { get; set; }
}
