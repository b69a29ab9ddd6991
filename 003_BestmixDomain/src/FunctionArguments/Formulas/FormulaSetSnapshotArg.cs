/*
 * Holds the options for taking a formula snapshot: whether it is the initial one, whether a user
 * triggered it, and an optional description.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaSetSnapshotArg : CustomFunctionArgument
	{
		/// <summary>
		/// Description defaults to null when omitted.
		/// </summary>
		public FormulaSetSnapshotArg(bool initialSnapshot, bool snapshotByUser, string description = null)
		{
			InitialSnapshot = initialSnapshot;
			SnapshotByUser = snapshotByUser;
			Description = description;
		}

		public bool InitialSnapshot { get; }
		public bool SnapshotByUser { get; }
		public string Description { get; }
	}
}
