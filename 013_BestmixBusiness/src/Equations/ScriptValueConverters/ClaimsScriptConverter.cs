/*
 * Passes claim status values through unchanged in both directions, so scripts read and write the
 * BestmixClaimStatus exactly as it is stored; the factory returns this converter for
 * IClaimsScriptConverter requests.
 */
using Norrorel.Framework.Scripting.Converters;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Business.Equations.ScriptValueConverters;

public class ClaimsScriptConverter : NorrorelScriptValueConverter<ClaimValue, BestmixClaimStatus>, IClaimsScriptConverter
{
    public override BestmixClaimStatus ConvertGet(ClaimValue row, string propname, BestmixClaimStatus propvalue, Action<string> appendToOutputLog)
    {
        return propvalue;
    }

    public override BestmixClaimStatus ConvertSet(ClaimValue row, string propname, BestmixClaimStatus propvalue, Action<string> appendToOutputLog)
    {
        return propvalue;
    }
}
