/*
 * Script accessor for a coefficient's Value, named after the parent's field and inheriting reading
 * and writing unchanged from its base class.
 */
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using CoefficientValueBlob = Bestmix.Domain.Blobs.CoefficientValue;

namespace Bestmix.Domain.Scripting.Common.Blobs;

public sealed class CoefficientValue : NorrorelScriptBlobValue<CoefficientValues, CoefficientValueCollection, CoefficientValueBlob>
{
	public CoefficientValue(CoefficientValues parent)
		: base(parent, nameof(CoefficientValues.Value))
	{
	}
}
