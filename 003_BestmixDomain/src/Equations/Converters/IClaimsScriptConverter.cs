using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Scripting.Interfaces;

namespace Bestmix.Domain.Equations.Converters;

/// <summary>
/// Converts claim statuses between the stored value and the value a script reads or writes.
/// </summary>
public interface IClaimsScriptConverter : INorrorelScriptValueConverter<ClaimValue, BestmixClaimStatus>
{
}
