namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes the different filters for materials on production orders
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductionOrderFilterMaterials : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines to filter on all materials
        /// </summary>
        [DefaultTranslation("All")]
        public static BestmixProductionOrderFilterMaterials All;

        /// <summary>
        /// Defines to filter on the available materials
        /// </summary>
        [DefaultTranslation("Available")]
        public static BestmixProductionOrderFilterMaterials Available;

        /// <summary>
        /// Defines to filter for the materials in the composition
        /// </summary>
        [DefaultTranslation("In composition")]
        public static BestmixProductionOrderFilterMaterials InComposition;

        /// <summary>
        /// Defines to filter for all rejected materials
        /// </summary>
        [DefaultTranslation("Rejected")]
        public static BestmixProductionOrderFilterMaterials Rejected;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Get the BestmixProductionOrderFilterMaterials by name
        /// </summary>
        /// <param name="name">Name of the BestmixProductionOrderFilterMaterials</param>
        /// <returns>The instance of the specific enum type.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionOrderFilterMaterials GetByName(string name)
        {
            // Hidden from IntelliSense yet still public; lookup is delegated to the framework
            // base.
            return GetByName<BestmixProductionOrderFilterMaterials>(name);
        }

        /// <summary>
        /// Gets all BestmixProductionOrderFilterMaterials
        /// </summary>
        /// <returns>A list of BestmixProductionOrderFilterMaterials</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderFilterMaterials> GetAll()
        {
            // Returns the All, Available, InComposition and Rejected filters as the framework base
            // enumerates them.
            return GetAll<BestmixProductionOrderFilterMaterials>();
        }
    }
}
