/*
 * Carries to event handlers which material's constraint changed, the field name and its new value,
 * which may be null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Frontend.ViewModels.Procision.Business;

public class ConsolidatedMaterialConstraintValueChangedEventArgs(
	NorrorelTypedId materialTypedId,
	string fieldName,
	object? newValue
	)
: EventArgs
{
	public NorrorelTypedId MaterialTypedId { get; } = materialTypedId;

	public string FieldName { get; } = fieldName;

	public object? NewValue { get; } = newValue;
}
