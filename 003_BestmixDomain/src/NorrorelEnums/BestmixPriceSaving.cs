namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes BestmixPriceSaving
    /// </summary>
    public class BestmixPriceSaving : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines a Always bestmix price saving
        /// </summary>
        [DefaultTranslation("Always")]
        public static BestmixPriceSaving Always;

        /// <summary>
        /// Defines a OnRequest with default yes bestmix price saving
        /// </summary>
        [DefaultTranslation("On request (default = yes)")]
        public static BestmixPriceSaving OnRequestDefaultYes;

        /// <summary>
        /// Defines a OnRequest with default no bestmix price saving
        /// </summary>
        [DefaultTranslation("On request (default = no)")]
        public static BestmixPriceSaving OnRequestDefaultNo;

        /// <summary>
        /// Defines a Never bestmix price saving
        /// </summary>
        [DefaultTranslation("Never")]
        public static BestmixPriceSaving Never;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the BestmixPriceSaving matching the name
        /// </summary>
        /// <param name="name">The name of the BestmixPriceSaving</param>
        /// <returns>The BestmixPriceSaving matching the name</returns>
        public static BestmixPriceSaving GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; an unknown name behaves as the
            // base class defines.
            return GetByName<BestmixPriceSaving>(name);
        }

        /// <summary>
        /// Returns all BestmixPriceSaving items
        /// </summary>
        /// <returns>A list of all BestmixPriceSaving</returns>
        public static List<BestmixPriceSaving> GetAll()
        {
            // Returns all four saving modes, Always and Never included, as the framework base
            // enumerates them.
            return GetAll<BestmixPriceSaving>();
        }
    }
}
