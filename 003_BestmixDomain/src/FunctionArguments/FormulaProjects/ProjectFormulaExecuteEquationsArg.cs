/*
 * Names the project formulas to run an equation on, the kind of equation to run and whether prices
 * are visualized; the nested enum lists the three kinds.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.FormulaProjects
{
	public class ProjectFormulaExecuteEquationsArg : CustomFunctionArgument
	{
		/// <summary>
		/// Leaves ProjectFormulas null and EquationType at its zero value, RequirementsEquation,
		/// until the setters assign them.
		/// </summary>
		public ProjectFormulaExecuteEquationsArg()
		{
		}

		public ProjectFormulaExecuteEquationsArg(List<NorrorelTypedId> projectFormulas, FormulaEquationType equationType, bool visualizePrices = false)
		{
			ProjectFormulas = projectFormulas;
			EquationType = equationType;
			VisualizePrices = visualizePrices;
		}

		public List<NorrorelTypedId> ProjectFormulas { get; set; }

		public FormulaEquationType EquationType { get; set; }

		public bool VisualizePrices { get; set; }

		public enum FormulaEquationType
		{
			RequirementsEquation = 0,
			EvaluationEquation = 1,
			FinancialEquation = 2
		}
	}
}
