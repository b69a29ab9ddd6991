/*
 * Defines three ration composition material kinds (ingredient, recipe, product master) as static
 * NorrorelEnum members with default translation texts, and can copy a member into a separate
 * instance that carries its own translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums
{
    public class RationCompositionMaterialType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Ingredient")]
        public static RationCompositionMaterialType Ingredient;

        [DefaultTranslation("Recipe")]
        public static RationCompositionMaterialType Recipe;

        [DefaultTranslation("Product master")]
        public static RationCompositionMaterialType ProductMaster;


        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Builds a fresh instance with the same name and token, so reassigning TranslateToken on
        /// the copy leaves the shared static member unchanged.
        /// </summary>
        public RationCompositionMaterialType ToNonStaticCloneForTranslation()
        {
            var clone = new RationCompositionMaterialType();
            clone.InternalSetName(Name);
            clone.TranslateToken = TranslateToken;
            return clone;
        }
    }
}
