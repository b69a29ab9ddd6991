namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Describes the different ingredient communication statuses.
    /// </summary>
    public class BestmixProductCommunicationStatus : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Defines a sent bestmix ingredient communication status.
        /// </summary>
        [DefaultTranslation("Sent")]
        public static BestmixProductCommunicationStatus Sent;

        /// <summary>
        /// Defines a not sent bestmix ingredient communication status.
        /// </summary>
        [DefaultTranslation("Not sent")]
        public static BestmixProductCommunicationStatus NotSent;

        /// <summary>
        /// Defines a partially sent bestmix ingredient communication status.
        /// </summary>
        [DefaultTranslation("Partially sent")]
        public static BestmixProductCommunicationStatus PartiallySent;

        /// <summary>
        /// Defines the all bestmix ingredient communication status.
        /// </summary>
        [DefaultTranslation("All")]
        public static BestmixProductCommunicationStatus All;

        /// <summary>
        /// Gets or sets the translate token.
        /// </summary>
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Get the BestmixProductCommunicationStatus matching enum type name.
        /// </summary>
        /// <param name="name">Name of the BestmixProductCommunicationStatus item.</param>
        /// <returns>The specific enum type.</returns>
        public static BestmixProductCommunicationStatus GetByName(string name)
        {
            // Lookup by name is delegated to the framework base; an unknown name behaves as the
            // base class defines.
            return GetByName<BestmixProductCommunicationStatus>(name);
        }

        /// <summary>
        /// Gets all BestmixProductCommunicationStatus.
        /// </summary>
        /// <returns>A list of BestmixProductCommunicationStatus.</returns>
        public static List<BestmixProductCommunicationStatus> GetAll()
        {
            // This includes All, which is a filter choice rather than a real communication status.
            return GetAll<BestmixProductCommunicationStatus>();
        }

        /// <summary>
        /// Gets the not sent and sent BestmixProductCommunicationStatus.
        /// </summary>
        /// <returns>A list of BestmixProductCommunicationStatus.</returns>
        public static List<BestmixProductCommunicationStatus> GetProductCommunicationFilter()
        {
            // Only NotSent and Sent are listed, so this filter offers neither PartiallySent nor
            // All; a new list is built on each call.
            return new List<BestmixProductCommunicationStatus>()
            {
                NotSent,
                Sent
            };
        }

        /// <summary>
        /// Gets the not sent, partially sent and sent BestmixProductCommunicationStatus.
        /// </summary>
        /// <returns>A list of BestmixProductCommunicationStatus.</returns>
        public static List<BestmixProductCommunicationStatus> GetProductFilter()
        {
            // The three real statuses in order NotSent, PartiallySent, Sent; All is left out.
            return new List<BestmixProductCommunicationStatus>()
            {
                NotSent,
                PartiallySent,
                Sent
            };
        }

        /// <summary>
        /// Gets the not sent and partially sent BestmixProductCommunicationStatus.
        /// </summary>
        /// <returns>A list of BestmixProductCommunicationStatus.</returns>
        public static List<BestmixProductCommunicationStatus> GetNonSent()
        {
            // Everything not fully sent, so partially sent items count as not yet sent.
            return new List<BestmixProductCommunicationStatus>()
            {
                NotSent,
                PartiallySent              
            };
        }
    }
}
