/*
 * Names the post-processing choices after copying to sites: no copy, or copy the recipes. Besides
 * the typed GetByName and GetAll wrappers, ExecuteCopy decides from a choice name whether the copy
 * runs.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixCopySitesPostProcessingType : NorrorelEnum, IHasTranslateToken
    {
        #region instances

        [DefaultTranslation("No copy")]
        public static BestmixCopySitesPostProcessingType NoCopy;

        [DefaultTranslation("Recipes")]
        public static BestmixCopySitesPostProcessingType Recipes;

        #endregion

        #region properties

        public NorrorelTranslateToken TranslateToken { get; set; }

        #endregion

        #region functions
        /// <summary>
        /// Gets the instance with the given name.
        /// </summary>
        public static new BestmixCopySitesPostProcessingType GetByName(string name)
        {
            return GetByName<BestmixCopySitesPostProcessingType>(name);
        } // GetByName

        /// <summary>
        /// Gets all instances of this NorrorelEnum as a list.
        /// </summary>
        public static new List<BestmixCopySitesPostProcessingType> GetAll()
        {
            return GetAll<BestmixCopySitesPostProcessingType>();
        } // GetAll

        /// <summary>
        /// Takes the name string rather than an instance, so a caller passes a name such as
        /// Recipes.Name.
        /// </summary>
        public static bool ExecuteCopy(string copyTypeName)
        {

            // Only "Recipes" returns true. "NoCopy", null, a differently cased name or any unknown
            // name returns false, so a new copying option has no effect until it gets a case here.
            switch(copyTypeName)
            {
                case "NoCopy":
                    return false;

                case "Recipes":
                    return true;

                default:
                    return false;
            }
        } // ExecuteCopy

        #endregion
    } // BestmixCopySitesPostProcessingType
}
