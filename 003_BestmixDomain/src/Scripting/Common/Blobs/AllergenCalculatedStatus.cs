/*
 * Exposes an allergen's calculated status to scripts as an AllergenStatus that scripts can read
 * and write, with the status written by an equation taking precedence over the stored one.
 */
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using AllergenValueBlob = Bestmix.Domain.Blobs.AllergenValue;

namespace Bestmix.Domain.Scripting.Common.Blobs;

public sealed class AllergenCalculatedStatus :
	NorrorelScriptBlobValue<Allergens, AllergensCollection, AllergenValueBlob>
{
	public AllergenCalculatedStatus(Allergens parent)
		: base(parent, nameof(Allergens.CalculatedStatus))
	{
	}

	protected override object? Get(AllergenValueBlob? allergenValue) =>
		Enum.TryParse(allergenValue?.CalculatedStatusNameFromEquation, out AllergenStatus equationCalculatedStatus)
			? equationCalculatedStatus
			: Enum.TryParse(allergenValue?.StatusName, out AllergenStatus status)
				? status
				: null;

	/// <summary>
	/// Writing null clears the equation's status name, so the next Get falls back to StatusName.
	/// </summary>
	protected override void Set(AllergenValueBlob? allergenValue, object? value) =>
		allergenValue.CalculatedStatusNameFromEquation = value?.ToString();
}
