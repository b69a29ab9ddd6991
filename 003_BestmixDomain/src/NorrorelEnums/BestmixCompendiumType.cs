/*
 * Defines nine compendium categories as static fields of a NorrorelEnum subclass, each tagged with
 * a DefaultTranslation text, plus the settable TranslateToken property that goes with
 * IHasTranslateToken. The two static methods pass this class as the type argument to the generic
 * base GetByName and GetAll, so callers get typed values without casting.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    ///     Bestmix Ingredient Compendium type
    /// </summary>
    public class BestmixCompendiumType : NorrorelEnum, IHasTranslateToken
    {

        /// <summary>
        /// These fields have no initializer here, so each reads as null until something assigns it.
        /// </summary>
        [DefaultTranslation("Caution")]
        public static BestmixCompendiumType Caution;

        [DefaultTranslation("Claim")]
        public static BestmixCompendiumType Claim;

        [DefaultTranslation("Directions")]
        public static BestmixCompendiumType Directions;

        [DefaultTranslation("EPA Additives")]
        public static BestmixCompendiumType EpaAdditives;


        [DefaultTranslation("Indication")]
        public static BestmixCompendiumType Indication;


        [DefaultTranslation("Limitation")]
        public static BestmixCompendiumType Limitation;

        [DefaultTranslation("Note")]
        public static BestmixCompendiumType Note;

        [DefaultTranslation("VFD Caution")]
        public static BestmixCompendiumType VfdCaution;

        [DefaultTranslation("Warning")]
        public static BestmixCompendiumType Warning;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public static BestmixCompendiumType GetByName(string name)
        {
            return GetByName<BestmixCompendiumType>(name);
        }

        public static List<BestmixCompendiumType> GetAll()
        {
            return GetAll<BestmixCompendiumType>();
        }
    }
}
