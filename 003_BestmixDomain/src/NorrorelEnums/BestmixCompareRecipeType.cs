/*
 * Enumerates the things a recipe comparison can target. Each has a translation and a
 * DisplaySequence from 1 to 4. Callers can take the full list, the full list minus chosen entries,
 * or Recipe alone.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Linq;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCompareRecipeType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Recipe")]
        [DisplaySequence(1)]
        public static BestmixCompareRecipeType Recipe;
        [DefaultTranslation("Product")]
        [DisplaySequence(2)]
        public static BestmixCompareRecipeType Product;
        [DefaultTranslation("Framework")]
        [DisplaySequence(3)]
        public static BestmixCompareRecipeType Framework;
        [DefaultTranslation("Dimensions")]
        [DisplaySequence(4)]
        public static BestmixCompareRecipeType Dimensions;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public BestmixCompareRecipeType()
        {
        }

        public static BestmixCompareRecipeType GetByName(string name)
        {
            return GetByName<BestmixCompareRecipeType>(name);
        }

        public static List<BestmixCompareRecipeType> GetAll()
        {
            return GetAll<BestmixCompareRecipeType>();
        }

        /// <summary>
        /// Except drops every entry found in exceptions and also removes duplicates from the base
        /// list. An empty collection returns everything, order follows the base GetAll, and a null
        /// collection makes Except throw ArgumentNullException.
        /// </summary>
        public static List<BestmixCompareRecipeType> GetAllExcept(IReadOnlyCollection<BestmixCompareRecipeType> exceptions)
        {
            return GetAll<BestmixCompareRecipeType>().Except(exceptions).ToList();
        }

        /// <summary>
        /// Builds a new one-item list on each call.
        /// </summary>
        public static List<BestmixCompareRecipeType> GetRecipe()
        {
            return [Recipe];
        }
    }
}
