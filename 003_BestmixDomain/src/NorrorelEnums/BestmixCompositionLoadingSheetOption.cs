/*
 * Declares three loading sheet option sources and offers two filtered views of them. The recipe
 * view drops FromRation and the ration view drops FromRecipe. Both start from the generic GetAll,
 * keep its order and build a new list on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCompositionLoadingSheetOption : NorrorelEnum, IHasTranslateToken
    {

        [DefaultTranslation("From default")]
        public static BestmixCompositionLoadingSheetOption FromDefault;

        [DefaultTranslation("From recipe")]
        public static BestmixCompositionLoadingSheetOption FromRecipe;
        
        [DefaultTranslation("From ration")]
        public static BestmixCompositionLoadingSheetOption FromRation;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixCompositionLoadingSheetOption GetByName(string name)
        {
            return GetByName<BestmixCompositionLoadingSheetOption>(name);
        }

        public static List<BestmixCompositionLoadingSheetOption> GetAll()
        {
            return GetAll<BestmixCompositionLoadingSheetOption>();
        }

        /// <summary>
        /// Entries are compared by Name rather than by reference, so any entry named like
        /// FromRation is dropped. For FromDefault, FromRecipe, FromRation the result is
        /// FromDefault, FromRecipe. FromRation must be assigned, or reading its Name throws.
        /// </summary>
        public static List<BestmixCompositionLoadingSheetOption> GetRecipeCompositionLoadingSheetOptions()
        {
            // remove ration from list
            return GetAll<BestmixCompositionLoadingSheetOption>().Where(x => x.Name != FromRation.Name).ToList();
        }

        /// <summary>
        /// This mirrors the recipe filter. FromRecipe must be assigned, and FromDefault,
        /// FromRecipe, FromRation yields FromDefault, FromRation.
        /// </summary>
        public static List<BestmixCompositionLoadingSheetOption> GetRationCompositionLoadingSheetOptions()
        {
            // remove recipe from list
            return GetAll<BestmixCompositionLoadingSheetOption>().Where(x => x.Name != FromRecipe.Name).ToList();
        }

    }
}
