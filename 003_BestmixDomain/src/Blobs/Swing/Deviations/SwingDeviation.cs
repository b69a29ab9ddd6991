using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.Deviations
{
    /// <summary>
    /// The user's allowed deviation for one constraint. Lower and Upper are read according to
    /// SwingDeviationTypeName.
    /// </summary>
    public class SwingDeviation : IMetaModelObject
    {
        /// <summary>
        /// These defaults are static and mutable. Changing them at runtime changes both
        /// IsDefaultValue and CreateDefault.
        /// </summary>
        public static bool ActiveDefault = true;
        public static string SwingDeviationTypeNameDefault = SwingDeviationType.PercentualFromReference.Name;
        /// <summary>
        /// Gets or sets whether this deviation must be applied in the calculation.
        /// </summary>
        [JsonProperty("A")]
        [DatabaseField]
        public bool Active { get; set; }

        /// <summary>
        /// Gets or sets the lower value for the deviation
        /// </summary>
        [JsonProperty("L")]
        [DatabaseField]
        public double? Lower { get; set; }

        /// <summary>
        /// Gets or sets the upper value for the deviation
        /// </summary>
        [JsonProperty("U")]
        [DatabaseField]
        public double? Upper { get; set; }

        /// <summary>
        /// Gets or sets the type of value the upper and lower value reprecent.
        /// </summary>
        [JsonProperty("SDTN")]
        [DatabaseField]
        public string SwingDeviationTypeName { get; set; }

        /// <summary>
        /// A deviation counts as default when it is active, has no bounds and uses the default
        /// type. The type name comparison is case-sensitive.
        /// </summary>
        public bool IsDefaultValue()
        {
            return this.Active == ActiveDefault
                &&
                this.Lower == null
                &&
                this.Upper == null
                &&
                this.SwingDeviationTypeName == SwingDeviationTypeNameDefault;
        }

        /// <summary>
        /// The result passes IsDefaultValue as long as the static defaults are not changed in
        /// between.
        /// </summary>
        public static SwingDeviation CreateDefault()
        {
            return new SwingDeviation()
            {
                Active = ActiveDefault,
                SwingDeviationTypeName = SwingDeviationTypeNameDefault
            };
        }
    }
}
