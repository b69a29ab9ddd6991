/*
 * Request and result shapes for fetching push-pull frameworks. The request carries only a domain
 * sub type name. The result returns the frameworks together with FrameworkRecipe rows, and each
 * row links a recipe id to a framework id.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.PushPullFrameworks;

public class GetFormulaPushPullFrameworksForRecipePushArgs : CustomFunctionArgument
{
    public string DomainSubTypeName { get; set; }
}

public class GetFormulaPushPullFrameworksForRecipePushResult
{
    public List<PushPullFramework> Frameworks { get; set; }
    /// <summary>
    /// Each entry is a full FrameworkRecipe, so its manually selected recipes travel with the id
    /// pair.
    /// </summary>
    public List<FrameworkRecipe> FrameworkRecipeIdsAndFrameworkIds { get; set; }
}

public class FrameworkRecipe
{
    public FrameworkRecipe(int recipeId, int frameworkId, EntityIdBlobCollection manualSelectedRecipes)
    {
        RecipeId = recipeId;
        FrameworkId = frameworkId;
        ManualSelectedRecipes = manualSelectedRecipes;
    }

    public int RecipeId { get; set; }
    public int FrameworkId { get; set; }
    /// <summary>
    /// The manual selection for this link is kept as an entity id blob collection.
    /// </summary>
    public EntityIdBlobCollection ManualSelectedRecipes { get; set; }
}
