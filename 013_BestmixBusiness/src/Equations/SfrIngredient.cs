using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Bestmix.Business.Equations
{
    /// <summary>
    /// SfrIngredient.
    /// </summary>
    [DataContract]
    public class SfrIngredient
    {
        /// <summary>
        /// Gets or sets Version.
        /// </summary>
        [DataMember(Name = "version", IsRequired = false)]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets IngredientCode.
        /// </summary>
        [DataMember(Name = "feedstuff", IsRequired = true)]
        public string IngredientCode { get; set; }

        /// <summary>
        /// Gets or sets NutrientValues.
        /// </summary>
        [DataMember(Name = "nutrients", IsRequired = false)]
        public List<NutrientValue> NutrientValues { get; set; }
    }

    /// <summary>
    /// NutrientValue.
    /// </summary>
    [DataContract]
    public class NutrientValue
    {
        /// <summary>
        /// Gets or sets NutrientCode.
        /// </summary>
        [DataMember(Name = "id", IsRequired = true)]
        public string NutrientCode { get; set; }

        /// <summary>
        /// Gets or sets Value.
        /// </summary>
        [DataMember(Name = "value", IsRequired = true)]
        public double? Value { get; set; }

        /// <summary>
        /// Gets or sets Warning.
        /// </summary>
        [DataMember(Name = "warning", IsRequired = false)]
        public string Warning { get; set; }
    }
}
