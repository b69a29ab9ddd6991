namespace Bestmix.Domain.Scripting.RecipeProjectEquation;

/// <summary>
/// The deconstruction the recipe-project Recipe wrapper names in its script class attribute. Only the attribute
/// names it; nothing reads a member of it.
/// </summary>
public sealed class RecipeProjectRecipeDeconstruction
{
}
