/*
 * List view of a formula project template with code and description, typed by
 * BestmixFormulaProjectType; BatchWeight is settable, while EquationId is read-only.
 */
using System;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.ListObjects.Formulas
{
	public interface IListFormulaProjectTemplate : IListObjectWithCodeDesc, IHasDomainSubType<BestmixFormulaProjectType>
	{
		Nullable<Double> BatchWeight { get; set; }
		Nullable<Int32> EquationId { get; }
	}
}
