namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Used to specify on what basis the nutrients should be converted 
    /// </summary>
    public class LayoutComponentNutrientBase : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Nutrients are converted on the basis of the whole product.
        /// </summary>
        [DefaultTranslation("On product")]
        public static LayoutComponentNutrientBase OnProduct;

        /// <summary>
        /// Each nutrient is converted on its own basis.
        /// </summary>
        [DefaultTranslation("Per nutrient")]
        public static LayoutComponentNutrientBase PerNutrient;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
