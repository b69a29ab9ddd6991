/*
 * Observable collection of AnalysisRow items, which can start empty or be filled from an existing
 * sequence through AddRange in one step.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas;

public class AnalysisRowCollection : NorrorelObservableCollection<AnalysisRow>
{
	public AnalysisRowCollection()
	{
	}

	public AnalysisRowCollection(IEnumerable<AnalysisRow> items)
	{
		AddRange(items);
	}
}
