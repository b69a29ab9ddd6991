/*
 * Defines three widening scopes for setting prices: ingredients, then recipes as well, then
 * products as well. The scopes form a framework enum with translatable labels.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixSetPricesFor : NorrorelEnum, IHasTranslateToken
{
    #region Enum members
    [DefaultTranslation("Ingredients")]
    public static BestmixSetPricesFor Ingredients;
    [DefaultTranslation("Ingredients and recipes")]
    public static BestmixSetPricesFor IngredientsAndRecipes;
    [DefaultTranslation("Ingredients, recipes, and products")]
    public static BestmixSetPricesFor IngredientRecipesAndProducts;

    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods
    /// <summary>
    /// Only GetAll is redeclared here with this type, so it returns the three members typed as this
    /// class.
    /// </summary>
    public static new List<BestmixSetPricesFor> GetAll() { return (GetAll<BestmixSetPricesFor>()); }
    #endregion
}
