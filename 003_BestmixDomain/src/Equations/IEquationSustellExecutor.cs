namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : Sustell - External API Call
	/// Suffix       : .SustellAPI
	/// ConnectionOn : Formula
	/// Expects      :
	/// Overwrites   :
	/// Leads to     :
	/// Description  :
	///
	/// Context?     : Requirements
	/// Variables    :
	/// </summary>
	public interface IEquationSustellExecutor
	{
		/// <summary>
		/// Runs in the Requirements context against the formula and returns whether the call
		/// succeeded.
		/// </summary>
		bool ExecuteSustellAPI();
	}
}
