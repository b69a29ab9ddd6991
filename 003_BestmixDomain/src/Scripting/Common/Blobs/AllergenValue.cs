/*
 * Script accessor for an allergen's Value, named after the parent's field and inheriting reading
 * and writing unchanged from its base class.
 */
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using AllergenValueBlob = Bestmix.Domain.Blobs.AllergenValue;

namespace Bestmix.Domain.Scripting.Common.Blobs;

public sealed class AllergenValue : NorrorelScriptBlobValue<Allergens, AllergensCollection, AllergenValueBlob>
{
	public AllergenValue(Allergens parent)
		: base(parent, nameof(Allergens.Value))
	{
	}
}
