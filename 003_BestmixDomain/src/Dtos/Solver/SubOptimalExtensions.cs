namespace Bestmix.Domain.Dtos.Solver;

/// <summary>
/// Tests a <see cref="SubOptimal"/> setting for one of its flags.
/// </summary>
public static class SubOptimalExtensions
{
	/// <summary>
	/// True when every bit of the flag is set; the None flag is contained only in None.
	/// </summary>
	public static bool Contains(this SubOptimal subOptimal, SubOptimal flag)
	{
		return flag == SubOptimal.None ? subOptimal == SubOptimal.None : (subOptimal & flag) == flag;
	}
}
