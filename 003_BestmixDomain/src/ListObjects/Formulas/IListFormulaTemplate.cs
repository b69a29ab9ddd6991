/*
 * List view of a formula template with code, description and subtype, holding equation ids,
 * composition view and formulation options.
 */
using System;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.ListObjects.Formulas
{
	public interface IListFormulaTemplate : IListObjectWithCodeDesc, IHasDomainSubType
	{
		/// <summary>
		/// ConstraintsParameterId and UserSettingsTableId are the only settable members; the rest
		/// are read-only.
		/// </summary>
		Nullable<Int32> ConstraintsParameterId { get; set; }

		Nullable<Int32> OptimizationEquationId { get; }

		Nullable<Int32> EvaluationEquationId { get; }

		BestmixFormulaCompositionView CompositionView { get; }

		Boolean FormulateRationsAsConcentrates { get; }

		Boolean UseProduct { get; }

		Nullable<Int32> UserSettingsTableId { get; set; }
	}
}
