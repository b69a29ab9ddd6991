using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : Final Optimization
	/// ConnectionOn : Formula
	/// Suffix       : .Optimize
	/// Expects      :
	/// Overwrites   :
	/// Leads to     :
	/// Description  : Optimization equation
	///
	/// Context?     : Optimization,
	/// </summary>
	public interface IEquationOptimizeExecutor
	{
		/// <summary>
		/// Returns the solver outcome as a status rather than a boolean, so callers can tell the
		/// kinds of result apart.
		/// </summary>
		BestmixFormulaOptimizationStatus Optimize();
	}
}
