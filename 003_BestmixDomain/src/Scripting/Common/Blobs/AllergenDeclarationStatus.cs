using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using AllergenValueBlob = Bestmix.Domain.Blobs.AllergenValue;

namespace Bestmix.Domain.Scripting.Common.Blobs;

/// <summary>
/// Read-only script view of an allergen's declared status.
/// </summary>
public sealed class AllergenDeclarationStatus :
	NorrorelScriptBlobReadOnlyValue<Allergens, AllergensCollection, AllergenValueBlob>
{
	public AllergenDeclarationStatus(Allergens parent)
		: base(parent, nameof(Allergens.DeclarationStatus))
	{
	}

	/// <summary>
	/// Get the status for the wildcard allergen base on the value of the declaration override if exist,
	/// else <see cref="AllergenValueBlob.DisplayCalculatedStatusName"/>  returned
	/// </summary>
	protected override object? Get(AllergenValueBlob? allergenValue) =>
		Enum.TryParse(allergenValue?.DeclarationStatusName ?? allergenValue?.DisplayCalculatedStatusName, out AllergenStatus status)
			? status
			: null;
}
