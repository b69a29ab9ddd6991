/*
 * List view of a formula that combines IMaterial and IListMaterial with template, composition,
 * evaporation, version and status fields; Version is required, while TemplateId and DisplayVersion
 * may be null.
 */
using System;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.ListObjects.Formulas
{
	public interface IListFormula : IMaterial, IListMaterial
	{
		Nullable<Int32> TemplateId { get; }
		Boolean FormulateAsConcentrate { get; }
		Boolean HasAbsoluteComposition { get; }
		Boolean IsPercentual { get; }
		String EvaporationMethodName { get; }
		Nullable<Double> Evaporation { get; }
		Int32 Version { get; }
		Nullable<Int32> DisplayVersion { get; }
		String DomainSubTypeName { get; }
		ListStatus Status { get; }
	}
}
