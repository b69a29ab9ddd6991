namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : U.P.H. - External API Call
	/// Suffix       : .UpHAPI
	/// ConnectionOn : Formula
	/// Expects      :
	/// Overwrites   :
	/// Leads to     :
	/// Description  :
	///
	/// Context?     : Requirements
	/// Variables    :
	/// </summary>
	public interface IEquationUpHExecutor
	{
		/// <summary>
		/// Connected to a formula, it reports success of the external call as a boolean.
		/// </summary>
		bool ExecuteUpHAPI();
	}
}
