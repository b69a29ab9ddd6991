namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes the view of the production order composition.
    /// </summary>
    public class BestmixProductionOrderCompositionView : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines the composition is per material view.
        /// </summary>
        [DefaultTranslation("Per material")]
        public static BestmixProductionOrderCompositionView PerMaterial;

        /// <summary>
        /// Defines the composition is per lot view.
        /// </summary>
        [DefaultTranslation("Per lot")]
        public static BestmixProductionOrderCompositionView PerLot;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; } = null;

        /// <summary>
        /// Get the BestmixProductionOrderCompositionView by name.
        /// </summary>
        /// <param name="name">Name of the BestmixProductionOrderCompositionView.</param>
        /// <returns>The specific enum type.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionOrderCompositionView GetByName(string name)
        {
            // Hidden from IntelliSense yet still public; lookup is delegated to the framework
            // base.
            return GetByName<BestmixProductionOrderCompositionView>(name);
        }

        /// <summary>
        /// Gets all BestmixProductionOrderCompositionView.
        /// </summary>
        /// <returns>A list of BestmixProductionOrderCompositionView.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderCompositionView> GetAll()
        {
            // Returns the per material and per lot views as the framework base enumerates them.
            return GetAll<BestmixProductionOrderCompositionView>();
        }
    }
}
