/*
 * Holds the string prefixes that are placed in front of codes sent to ExESS, one prefix per kind
 * of item.
 */
namespace Bestmix.Business.Helpers.Exess.Mappers;

public class ExessCodePrefixes
{
    /// <summary>
    /// Prefix for Exess classification
    /// </summary>
    public const string IngredientPrefix = "I_";
    public const string MixtureItemPrefix = "X_";
    public const string RecipePrefix = "C_";
    public const string ProductPrefix = "P_";
}
