using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix enzyme model type.
    /// </summary>
    public class BestmixEnzymeModelType : NorrorelDomainSubType
    {
        /// <summary>
        /// All three model types share one image, so only DisplaySequence and the caption tell them
        /// apart in lists.
        /// </summary>
        [DefaultTranslation("Phytase")]
        [DisplaySequence(1)]
        [ImageName("EnzymeModel")]
        public static BestmixEnzymeModelType PhytaseEnzymeModel;

        /// <summary>
        /// The names of these model types are paired with the matching BestmixEnzymeType members in
        /// GetCorrespondingEnzymeModelType.
        /// </summary>
        [DefaultTranslation("NSP/Protease on ingredient")]
        [DisplaySequence(2)]
        [ImageName("EnzymeModel")]
        public static BestmixEnzymeModelType NSPProteaseIngredientEnzymeModel;

        [DefaultTranslation("NSP/Protease on composition")]
        [DisplaySequence(3)]
        [ImageName("EnzymeModel")]
        public static BestmixEnzymeModelType NSPProteaseCompoundEnzymeModel;

        /// <summary>
        /// Gets the <see cref="BestmixEnzymeModelType"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static BestmixEnzymeModelType GetByName(string name) => GetByName<BestmixEnzymeModelType>(name);

        /// <summary>
        /// Gets all <see cref="BestmixEnzymeModelType"/> instances.
        /// </summary>
        public static List<BestmixEnzymeModelType> GetAll() => GetAll<BestmixEnzymeModelType>();
    }
}
