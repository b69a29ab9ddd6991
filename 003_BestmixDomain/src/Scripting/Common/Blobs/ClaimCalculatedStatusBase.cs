/*
 * Abstract writable claim-status accessor over ClaimsCollection that adds nothing to its base, so
 * each subclass chooses the property name and the status enum.
 */
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Scripting.RecipeEquation;

namespace Bestmix.Domain.Scripting.Common.Blobs;

public abstract class ClaimCalculatedStatusBase<TStatus> :
	NorrorelScriptBlobValue<ClaimsBase<TStatus>, ClaimsCollection, ClaimValue>
	where TStatus : struct, Enum
{
	protected ClaimCalculatedStatusBase(ClaimsBase<TStatus> parent, string propertyName)
		: base(parent, propertyName)
	{
	}
}
