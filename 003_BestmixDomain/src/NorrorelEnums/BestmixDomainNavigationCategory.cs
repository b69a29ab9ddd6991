/*
 * Lists the navigation categories as static fields on a NorrorelDomainNavigationCategory subclass,
 * each carrying only a default translation and an image name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Unlike the domain categories, these fields carry no DisplaySequence attribute, and each is
    /// typed as the framework base class rather than as this subclass.
    /// </summary>
    public class BestmixDomainNavigationCategory : NorrorelDomainNavigationCategory
    {
        /// <summary>
        /// The image names are separate keys from the translations and follow no single pattern, so
        /// neither can be derived from the other or from the field name.
        /// </summary>
        [DefaultTranslation("User management")]
        [ImageName("UserManagement")]
        public static NorrorelDomainNavigationCategory UserManagement;

        [DefaultTranslation("Nutrient management")]
        [ImageName("Nutrient")]
        public static NorrorelDomainNavigationCategory NutrientManagement;

        [DefaultTranslation("Templates")]
        [ImageName("Templates")]
        public static NorrorelDomainNavigationCategory Templates;

        [DefaultTranslation("System settings")]
        [ImageName("ApplicationSettings")]
        public static NorrorelDomainNavigationCategory SystemSettings;

        /// <summary>
        /// The image name is shorter than the field name here ("Label" for LabelManagement), as it
        /// is for several neighbours.
        /// </summary>
        [DefaultTranslation("Label management")]
        [ImageName("Label")]
        public static NorrorelDomainNavigationCategory LabelManagement;

        [DefaultTranslation("Allergen management")]
        [ImageName("Allergen")]
        public static NorrorelDomainNavigationCategory AllergenManagement;

        [DefaultTranslation("Reporting")]
        [ImageName("Reporting")]
        public static NorrorelDomainNavigationCategory Reporting;

        [DefaultTranslation("Site management")]
        [ImageName("Site")]
        public static NorrorelDomainNavigationCategory SiteManagement;

        [DefaultTranslation("Framework management")]
        [ImageName("FrameworkManagement")]
        public static NorrorelDomainNavigationCategory FrameworkManagement;

        [DefaultTranslation("Claim management")]
        [ImageName("Claim")]
        public static NorrorelDomainNavigationCategory ClaimManagement;
    }
}
