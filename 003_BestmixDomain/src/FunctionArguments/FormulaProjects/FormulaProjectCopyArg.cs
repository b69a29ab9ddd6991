/*
 * Argument for copying formula project data: the copied rows, typed by formula type, together with
 * the source entity id and a flag for copying formulas.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Copy;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.FormulaProjects
{
	/// <summary>
	/// TFormula must derive from Formula, and the row list is typed by the same parameter.
	/// </summary>
	public class FormulaProjectCopyArg<TFormula> : CustomFunctionArgument where TFormula : Formula
	{
		public FormulaProjectCopyArg(List<CopyMultipleRow<TFormula>> copiedEntities, int sourceEntityId, bool copyFormulas)
		{
			CopiedEntities = copiedEntities;
			SourceEntityId = sourceEntityId;
			CopyFormulas = copyFormulas;
		}

		/// <summary>
		/// The property is get-only, but it holds the caller's own list rather than a copy, so the
		/// list's contents can still change.
		/// </summary>
		public List<CopyMultipleRow<TFormula>> CopiedEntities { get; }

		public int SourceEntityId { get; set; }

		public bool CopyFormulas { get; set; }
	}
}
