/*
 * Sequenced entity wrapper with a flag marking the property-label serving.
 */
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.Servings;

public class ServingWithSequence : EntityWithSequence
{
	public bool ServingPropertyLabel { get; set; }
}
