namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : SFR - Webservice
	/// Suffix       : .SFR
	/// ConnectionOn : Formula
	/// Expects      :
	/// Overwrites   :
	/// Leads to     :
	/// Description  :
	///
	/// Context?     :
	/// </summary>
	public interface IEquationSfrWebserviceExecutor
	{
		/// <summary>
		/// By default zero values are kept; pass true to leave them out.
		/// </summary>
		bool ExecuteSFRWebservice(bool removeZeroValues = false);
	}
}
