/*
 * Binds the generic declaration claim status to a recipe's claims, passing the parent and the
 * fixed name "DeclarationStatus" to the base class.
 */
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeEquation;

[CompileWithDynamicStubs]
public sealed class RecipeClaimDeclarationStatus : ClaimDeclarationStatusBase<ClaimStatus>
{
    public RecipeClaimDeclarationStatus(RecipeClaims parent)
        : base(parent, "DeclarationStatus")
    {
    }
}
