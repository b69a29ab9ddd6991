/*
 * Specialises the generic claims container for recipes. The two factory overrides supply
 * recipe-specific status objects, and the constructor exposes them through strongly typed public
 * fields. Registration and editor completion go through the base helpers, and completion is given
 * both status types.
 */
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Compiling;

namespace Bestmix.Domain.Scripting.RecipeEquation;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using System.ComponentModel;

[CompileWithDynamicStubs]
public sealed class RecipeClaims : ClaimsBase<ClaimStatus>
{
    public RecipeClaims()
    {
        // These casts succeed only if the base members hold objects from the two Create overrides
        // below. Each of those objects is built with this instance as its parent.
        CalculatedStatus = (RecipeClaimCalculatedStatus)base.CalculatedStatus;
        DeclarationStatus = (RecipeClaimDeclarationStatus)base.DeclarationStatus;
    }

    protected override ClaimCalculatedStatusBase<ClaimStatus> CreateCalculatedStatus()
    {
        return new RecipeClaimCalculatedStatus(this);
    }

    protected override ClaimDeclarationStatusBase<ClaimStatus> CreateDeclarationStatus()
    {
        return new RecipeClaimDeclarationStatus(this);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
    {
        RegisterScriptObjectClass<RecipeClaims>(runtime, PopulateIntellisense);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static new void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
    {
        // Both recipe status types are passed so that their members take part in the shared
        // completion routine.
        PopulateIntellisenseCore(runtime, editor, new[] { typeof(RecipeClaimCalculatedStatus), typeof(RecipeClaimDeclarationStatus) });
    }

    #region Properties

    /// <summary>
    /// These fields hide the base members of the same names and give them the recipe-specific
    /// types.
    /// </summary>
    public RecipeClaimCalculatedStatus CalculatedStatus;

    public RecipeClaimDeclarationStatus DeclarationStatus;

    #endregion
}
