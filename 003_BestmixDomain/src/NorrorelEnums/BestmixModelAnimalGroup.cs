/*
 * Defines the fixed set of animal groups a model can target, each with a default display text, and
 * splits them into pet-food groups and feed-plan groups. GetAll(bool) picks one of the two lists.
 * The pet list is written out by hand as Dog, Puppy, Cat and Kitten. The feed-plan list is every
 * value GetAll returns minus those four, so a group added here lands in the feed-plan list unless
 * it is also added to GetAllPetfood.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Pairs this class with the scripting enum ModelAnimalGroup, given both as a name string and
    /// as a type.
    /// </summary>
    [ScriptTypeName(nameof(Scripting.Common.Enums.ModelAnimalGroup), typeof(Scripting.Common.Enums.ModelAnimalGroup))]
    public class BestmixModelAnimalGroup : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Lactating cow")]
        public static BestmixModelAnimalGroup LactatingCow;

        [DefaultTranslation("Dry cow")]
        public static BestmixModelAnimalGroup DryCow;

        [DefaultTranslation("Replacement heifer")]
        public static BestmixModelAnimalGroup ReplacementHeifer;

        [DefaultTranslation("Young calf")]
        public static BestmixModelAnimalGroup YoungCalf;

        [DefaultTranslation("Grower/Finisher")]
        public static BestmixModelAnimalGroup GrowerFinisher;

        [DefaultTranslation("Lactating beef cow")]
        public static BestmixModelAnimalGroup LactatingBeefCow;

        [DefaultTranslation("Dual purpose")]
        public static BestmixModelAnimalGroup DualPurpose;

        [DefaultTranslation("Grower/Finisher pigs")]
        public static BestmixModelAnimalGroup GrowerFinisherPigs;
        [DefaultTranslation("Gestating sows")]
        public static BestmixModelAnimalGroup GestatingSows;
        [DefaultTranslation("Lactating sows")]
        public static BestmixModelAnimalGroup LactatingSows;
        [DefaultTranslation("Starting pigs")]
        public static BestmixModelAnimalGroup StartingPigs;

        [DefaultTranslation("Broilers")]
        public static BestmixModelAnimalGroup Broilers;
        [DefaultTranslation("Layers")]
        public static BestmixModelAnimalGroup Layers;
        [DefaultTranslation("Pullets")]
        public static BestmixModelAnimalGroup Pullets;
        [DefaultTranslation("Breeders")]
        public static BestmixModelAnimalGroup Breeders;

        [DefaultTranslation("Dairy sheep")]
        public static BestmixModelAnimalGroup DairySheep;
        [DefaultTranslation("Dry ewe")]
        public static BestmixModelAnimalGroup DryEwe;
        [DefaultTranslation("Suckling ewe")]
        public static BestmixModelAnimalGroup SucklingEwe;
        [DefaultTranslation("Grower/Finisher lamb")]
        public static BestmixModelAnimalGroup GrowerFinisherLamb;
        [DefaultTranslation("Replacement ewe lamb")]
        public static BestmixModelAnimalGroup ReplacementEweLamb;
        [DefaultTranslation("Ram")]
        public static BestmixModelAnimalGroup Ram;

        [DefaultTranslation("Dairy goat")]
        public static BestmixModelAnimalGroup DairyGoat;
        [DefaultTranslation("Replacement doe")]
        public static BestmixModelAnimalGroup ReplacementDoe;
        [DefaultTranslation("Buck")]
        public static BestmixModelAnimalGroup Buck;

        [DefaultTranslation("Finisher cow")]
        public static BestmixModelAnimalGroup FinisherCow;

        [DefaultTranslation("Dog")]
        public static BestmixModelAnimalGroup Dog;
        [DefaultTranslation("Puppy")]
        public static BestmixModelAnimalGroup Puppy;
        [DefaultTranslation("Cat")]
        public static BestmixModelAnimalGroup Cat;
        [DefaultTranslation("Kitten")]
        public static BestmixModelAnimalGroup Kitten;

        #region Properties

        /// <summary>
        /// Meets IHasTranslateToken with a plain read-write property; nothing in this class assigns
        /// it.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }
        #endregion

        /// <summary>
        /// Hides the base GetByName with one that returns this type, so callers need no cast; the
        /// lookup itself is done by the generic base helper.
        /// </summary>
        public static new BestmixModelAnimalGroup GetByName(string name)
        {
            return GetByName<BestmixModelAnimalGroup>(name);

        }
        public static new List<BestmixModelAnimalGroup> GetAll()
        {
            return GetAll<BestmixModelAnimalGroup>();
        }

        /// <summary>
        /// Example: GetAll(true) returns the four pet groups, and GetAll(false) returns every other
        /// value.
        /// </summary>
        public static List<BestmixModelAnimalGroup> GetAll(bool petfood)
        {
            return petfood ? GetAllPetfood() : GetAllFeedPlan();
        }

        /// <summary>
        /// Builds a new list on each call, in the order Dog, Puppy, Cat, Kitten, so a caller can
        /// change its copy without affecting later calls.
        /// </summary>
        public static List<BestmixModelAnimalGroup> GetAllPetfood()
        {
            return new List<BestmixModelAnimalGroup> { Dog, Puppy, Cat, Kitten };
        }

        public static List<BestmixModelAnimalGroup> GetAllFeedPlan()
        {
            // GetAllPetfood runs again for each candidate inside Where, making a fresh four-item
            // list per element, and the result keeps the order of GetAll. Example: if GetAll
            // returns all 29 declared values, 25 remain.
            return GetAll<BestmixModelAnimalGroup>().Where(x => !GetAllPetfood().Contains(x)).ToList();
        }
    }
}
