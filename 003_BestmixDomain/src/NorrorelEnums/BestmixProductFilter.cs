namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes the different filters for ingredients
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductFilter : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines a all versions
        /// </summary>
        [DefaultTranslation("All")]
        public static BestmixProductFilter AllVersions;

        /// <summary>
        /// Defines a active versions
        /// </summary>
        [DefaultTranslation("Active")]
        public static BestmixProductFilter ActiveVersions;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Get the BestmixProductFilter by name
        /// </summary>
        /// <param name="name">Name of the BestmixProductFilter</param>
        /// <returns>The instance of the specific enum type.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductFilter GetByName(string name)
        {
            // Hidden from IntelliSense yet still public; lookup is delegated to the framework
            // base.
            return GetByName<BestmixProductFilter>(name);
        }

        /// <summary>
        /// Gets all BestmixProductFilter
        /// </summary>
        /// <returns>A list of BestmixProductFilter</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductFilter> GetAll()
        {
            // Returns the all-versions and active-versions filters as the framework base
            // enumerates them.
            return GetAll<BestmixProductFilter>();
        }
    }
}
