/*
 * Lists the sort orders for the recipes list report. These include no sort, sorting by recipe
 * code, description or extended description, two composite orders that combine recipe and site
 * codes, and a forecast order. Members carry translate tokens, and the typed lookups forward to
 * the base enum.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixRecipesListReportSortingMethod : NorrorelEnum, IHasTranslateToken
    {
        #region Variables

        /// <summary>
        /// NoSort is a member in its own right, so "no sorting" is chosen like any other value, not
        /// by a null value.
        /// </summary>
        [DefaultTranslation("No sort")]
        public static BestmixRecipesListReportSortingMethod NoSort;

        [DefaultTranslation("Recipe code")]
        public static BestmixRecipesListReportSortingMethod RecipeCode;

        [DefaultTranslation("Recipe description")]
        public static BestmixRecipesListReportSortingMethod RecipeDescription;

        [DefaultTranslation("Recipe extended description")]
        public static BestmixRecipesListReportSortingMethod RecipeExtendedDescription;

        /// <summary>
        /// The two composite members differ only in key order. Here recipe code is the primary key
        /// and site code the secondary one, and the next member reverses this.
        /// </summary>
        [DefaultTranslation("Recipe code - site code")]
        public static BestmixRecipesListReportSortingMethod RecipeCodeSiteCode;

        [DefaultTranslation("Site code - recipe code")]
        public static BestmixRecipesListReportSortingMethod SiteCodeRecipeCode;

        [DefaultTranslation("Forecast")]
        public static BestmixRecipesListReportSortingMethod Forecast;

        #endregion
        #region Properties

        /// <summary>
        /// Required by IHasTranslateToken. It holds the translated label for each sort order.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion
        #region NorrorelEnum Members

        public new static BestmixRecipesListReportSortingMethod GetByName(string name)
        {
            return (BestmixRecipesListReportSortingMethod)GetByName<BestmixRecipesListReportSortingMethod>(name);
        }

        /// <summary>
        /// Unlike the query result type, this GetAll does not sort its members by translated text.
        /// </summary>
        public static System.Collections.Generic.List<BestmixRecipesListReportSortingMethod> GetAll()
        {
            return GetAll<BestmixRecipesListReportSortingMethod>();
        }

        #endregion
    }
}
