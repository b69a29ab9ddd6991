namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : DairySim - API Call
	/// Suffix       : .DairySimAPI
	/// ConnectionOn : Formula
	/// Expects      :
	/// Overwrites   :
	/// Leads to     :
	/// Description  :
	///
	/// Context?     : Requirements
	/// Variables    :
	/// </summary>
	public interface IEquationDairySimAPIExecutor
	{
		/// <summary>
		/// The boolean result reports whether the call succeeded, and it runs in the Requirements
		/// context.
		/// </summary>
		bool ExecuteDairySimAPI();
	}
}
