namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : Lookup Table
	/// Suffix       : .Table
	/// ConnectionOn : InputSet
	/// Expects      :
	/// Overwrites   :
	/// Leads to     :
	/// Description  :
	/// </summary>
	public interface IEquationLookupTableExecutor
	{
		/// <summary>
		/// The id selects which lookup table to run; the result reports success.
		/// </summary>
		bool ExecuteLookupTable(int id);
	}
}
