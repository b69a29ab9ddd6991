namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The post processing sorting order
    /// </summary>
    public class BestmixPostProcessingSortingOrder : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines <see cref="BestmixPostProcessingSortingOrder"/> starts posting from the lowest composition level
        /// </summary>
        [DefaultTranslation("Start with lowest level")]
        public static BestmixPostProcessingSortingOrder LowestLevel;

        /// <summary>
        /// Defines <see cref="BestmixPostProcessingSortingOrder"/> starts posting from the highest composition level
        /// </summary>
        [DefaultTranslation("Start with highest level")]
        public static BestmixPostProcessingSortingOrder HighestLevel;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Returns the <see cref="BestmixPostProcessingSortingOrder"/> matching the name
        /// </summary>
        /// <param name="name">The name of the <see cref="BestmixPostProcessingSortingOrder"/></param>
        /// <returns>The <see cref="BestmixPostProcessingSortingOrder"/> matching the name</returns>
        public static BestmixPostProcessingSortingOrder GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; a name outside LowestLevel and
            // HighestLevel follows the base class behaviour.
            return GetByName<BestmixPostProcessingSortingOrder>(name);
        }

        /// <summary>
        /// Returns all <see cref="BestmixPostProcessingSortingOrder"/> items
        /// </summary>
        /// <returns>A list of all <see cref="BestmixPostProcessingSortingOrder"/></returns>
        public static List<BestmixPostProcessingSortingOrder> GetAll()
        {
            // Returns both posting orders, starting from the lowest or the highest composition
            // level, as the framework base enumerates them.
            return GetAll<BestmixPostProcessingSortingOrder>();
        }
    }
}
