using Norrorel.Framework.Scripting.Compiling;
using Bestmix.Domain.Scripting.Common.Blobs;

namespace Bestmix.Domain.Scripting.RecipeEquation;

[CompileWithDynamicStubs]
public sealed class RecipeClaimCalculatedStatus : ClaimCalculatedStatusBase<ClaimStatus>
{
    public RecipeClaimCalculatedStatus(RecipeClaims parent)
        : base(parent, "CalculatedStatus")
    {
    }
}
