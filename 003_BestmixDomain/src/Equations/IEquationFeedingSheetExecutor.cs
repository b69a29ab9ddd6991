namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Title        : FeedingSheet
	/// Suffix       : .FeedingSheet
	/// ConnectionOn : Formula
	/// Expects      :
	/// Overwrites   :
	/// Leads to     :
	/// Description  :
	/// </summary>
	public interface IEquationFeedingSheetExecutor
	{
		/// <summary>
		/// Call this first so that FeedingSheetNextStep starts from a fresh state.
		/// </summary>
		void FeedingSheetInitialize();
		/// <summary>
		/// The return value tells the caller whether to call again.
		/// </summary>
		bool FeedingSheetNextStep();
	}
}
