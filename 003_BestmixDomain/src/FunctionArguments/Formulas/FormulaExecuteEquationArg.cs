/*
 * Holds an equation context map and three flags for running an equation on a formula. The flags
 * have private setters and are fixed by the constructor.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Equations;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaExecuteEquationArg : CustomFunctionArgument
	{
		public FormulaExecuteEquationArg(EquationContextMap equationContextMap, bool simulation, bool feedingSheet, bool recalculateTotal)
		{
			EquationContextMap = equationContextMap;
			Simulation = simulation;
			FeedingSheet = feedingSheet;
			RecalculateTotal = recalculateTotal;
		}

		/// <summary>
		/// Unlike the flags, this has a public setter, so callers can swap the map after
		/// construction.
		/// </summary>
		public EquationContextMap EquationContextMap { get; set; }
		public bool Simulation { get; private set; }
		public bool FeedingSheet { get; private set; }
		public bool RecalculateTotal { get; private set; }
	}
}
