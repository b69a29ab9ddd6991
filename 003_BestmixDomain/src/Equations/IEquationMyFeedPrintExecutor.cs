namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title          : MyFeedPrint Generation
	/// Suffix         : .MyFeedPrintPDFGenerator
	/// ConnectionOn   : MySite
	/// </summary>
	public interface IEquationMyFeedPrintExecutor
	{
		/// <summary>
		/// The site code parameter is named for debugging use only.
		/// </summary>
		bool ExecuteMyFeedPrintAPI(string siteCodeForDebug);
	}
}
