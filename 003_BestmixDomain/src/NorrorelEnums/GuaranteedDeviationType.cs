namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary> Used to specify how the deviation of a guaranteed nutrient should be calculated </summary>
    public class GuaranteedDeviationType : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Each choice is a static field of this type; the attribute supplies the text shown when
        /// no translation exists for its token.
        /// </summary>
        [DefaultTranslation("Absolute")]
        public static GuaranteedDeviationType Absolute;

        [DefaultTranslation("Percentual")]
        public static GuaranteedDeviationType Percentual;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary> Returns the GuaranteedDeviationType which has the specified name as its name. </summary>
        public static GuaranteedDeviationType GetByName(string name)
        {
            // Looks the value up by its field name, so renaming a field changes which stored names
            // resolve.
            return GetByName<GuaranteedDeviationType>(name);
        }

        /// <summary> Returns a full list of all GuaranteedDeviationTypes. </summary>
        public static List<GuaranteedDeviationType> GetAll()
        {
            // Lists every choice declared on this type.
            return GetAll<GuaranteedDeviationType>();
        }
    }
}
