/*
 * Exposes a single BestmixEquationContext as a script object. The boolean Is... flags each compare
 * the stored context object with one known context. Type converts between that context and the
 * EquationContextType enum in both directions, so scripts can read or replace the current context.
 */
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Scripting.Common.Enums;

namespace Bestmix.Domain.Equations
{
	public class EquationContext : NorrorelScriptFunctionExecutor
	{
		BestmixEquationContext _context;

		public EquationContext(BestmixEquationContext context)
		{
			_context = context;
			ScriptPropertyName = "EquationContext";
		}

		/// <summary>
		/// These flags compare the stored object itself with ==, whereas the Type getter matches
		/// only on its Name.
		/// </summary>
		public bool IsFinancial => _context == BestmixEquationContext.Financial;
		public bool IsRequirements => _context == BestmixEquationContext.Requirements;
		public bool IsEvaluation => _context == BestmixEquationContext.Evaluation;
		public bool IsOptimization => _context == BestmixEquationContext.Optimization;
		public bool IsFeedingSheet => _context == BestmixEquationContext.FeedingSheet;
		public bool IsUndefined => _context == BestmixEquationContext.Undefined;

		public EquationContextType Type
		{
			get
			{
				// Matches on the Name string, so a null context or a name outside the six listed
				// yields Undefined; for example, a context named "Financial" yields
				// EquationContextType.Financial.
				return _context?.Name switch
				{
					"Evaluation" => EquationContextType.Evaluation,
					"Financial" => EquationContextType.Financial,
					"Optimization" => EquationContextType.Optimization,
					"Requirements" => EquationContextType.Requirements,
					"FeedingSheet" => EquationContextType.FeedingSheet,
					"Undefined" => EquationContextType.Undefined,
					_ => EquationContextType.Undefined
				};
			}
			set
			{
				// Any enum value outside the six listed cases stores the Undefined context rather
				// than failing.
				_context = value switch
				{
					EquationContextType.Evaluation => BestmixEquationContext.Evaluation,
					EquationContextType.Financial => BestmixEquationContext.Financial,
					EquationContextType.Optimization => BestmixEquationContext.Optimization,
					EquationContextType.Requirements => BestmixEquationContext.Requirements,
					EquationContextType.FeedingSheet => BestmixEquationContext.FeedingSheet,
					EquationContextType.Undefined => BestmixEquationContext.Undefined,
					_ => BestmixEquationContext.Undefined
				};
			}
		}
	}
}
