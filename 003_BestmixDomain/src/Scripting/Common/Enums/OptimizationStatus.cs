namespace Bestmix.Domain.Scripting.Common.Enums
{
	/// <summary>
	/// Numbered from 1; 0 is not a valid status.
	/// </summary>
	public enum OptimizationStatus
	{
		Loaded = 1,
		Suboptimal = 2,
		Optimal = 3,
		Infeasible = 4,
		// Names the business layer uses for these members (aliases of the members above) and its further kinds.
		Successful = Optimal,
	}
}
