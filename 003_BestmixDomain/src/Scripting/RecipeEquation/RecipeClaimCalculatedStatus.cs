/*
 * Binds the generic calculated claim status to a recipe's claims, passing the parent and the fixed
 * name "CalculatedStatus" to the base class.
 */
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeEquation;

[CompileWithDynamicStubs]
public sealed class RecipeClaimCalculatedStatus : ClaimCalculatedStatusBase<ClaimStatus>
{
    public RecipeClaimCalculatedStatus(RecipeClaims parent)
        : base(parent, "CalculatedStatus")
    {
    }
}
