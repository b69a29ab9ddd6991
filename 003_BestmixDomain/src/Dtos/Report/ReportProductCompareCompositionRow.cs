using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Report;

/// <summary>
/// Composition row of a product comparison. Extends the formula
/// variant with a <see cref="MaterialVersion"/>.
/// </summary>
public class ReportProductCompareCompositionRow : ReportFormulaCompareCompositionRow {

	/// <summary>
	/// Unlike the other row types, this setter raises no change notification.
	/// </summary>
	private int? _MaterialVersion;

	/// <summary>
	/// Version of the material this row refers to.
	/// </summary>
	public int? MaterialVersion {
		get { return this._MaterialVersion; }
		set { this._MaterialVersion = value; }
	}
}
