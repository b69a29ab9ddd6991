/*
 * Read-only claim accessor that parses DeclarationStatusName into TStatus, using
 * DisplayCalculatedStatusName only when that name is null, and returns null when the chosen name
 * does not parse.
 */
using Norrorel.Framework.Scripting.Wrappers;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Scripting.Common.Blobs;

public abstract class ClaimDeclarationStatusBase<TStatus> :
	NorrorelScriptBlobReadOnlyValue<ClaimsBase<TStatus>, ClaimsCollection, ClaimValue>
	where TStatus : struct, Enum
{
	protected ClaimDeclarationStatusBase(ClaimsBase<TStatus> parent, string propertyName)
		: base(parent, propertyName)
	{
	}

	protected override object? Get(ClaimValue? claimValue) =>
		Enum.TryParse(claimValue?.DeclarationStatusName ?? claimValue?.DisplayCalculatedStatusName, out TStatus status)
			? status
			: null;
}
