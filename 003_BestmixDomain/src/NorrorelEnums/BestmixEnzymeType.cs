/*
 * Defines four enzyme subtypes and maps three of them to a matching enzyme model type by comparing
 * names; the fourth, Cocktail, has no model counterpart.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix enzyme type.
    /// </summary>
    public class BestmixEnzymeType : NorrorelDomainSubType
    {
        [DefaultTranslation("Phytase")]
        public static BestmixEnzymeType Phytase;

        [DefaultTranslation("NSP/Protease on ingredient")]
        public static BestmixEnzymeType NSPProteaseIngredient;

        [DefaultTranslation("NSP/Protease on composition")]
        public static BestmixEnzymeType NSPProteaseCompound;

        /// <summary>
        /// Cocktail has no branch in GetCorrespondingEnzymeModelType, so calling that method on
        /// this value throws.
        /// </summary>
        [DefaultTranslation("Enzyme cocktail")]
        public static BestmixEnzymeType Cocktail;

        /// <summary>
        /// Resolves the model type by checking this instance's Name against each known field in
        /// turn and returning the first match; for example, an instance named like
        /// NSPProteaseIngredient returns NSPProteaseIngredientEnzymeModel.
        /// </summary>
        public BestmixEnzymeModelType GetCorrespondingEnzymeModelType()
        {
            // Matching is by name string, so another instance that carries the same name also
            // matches.
            if (Name == Phytase.Name)
            {
                return BestmixEnzymeModelType.PhytaseEnzymeModel;
            }

            if (Name == NSPProteaseIngredient.Name)
            {
                return BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel;
            }

            if (Name == NSPProteaseCompound.Name)
            {
                return BestmixEnzymeModelType.NSPProteaseCompoundEnzymeModel;
            }

            // Reached for Cocktail or any other unlisted name; a new enzyme type needs its own
            // branch above.
            throw new NotImplementedException("Enzyme type " + this.Name + " is not yet implemented!");
        }

        /// <summary>
        /// Gets the <see cref="BestmixEnzymeType"/> instance by name.
        /// </summary>
        /// <param name="name">The name.</param>
        public static BestmixEnzymeType GetByName(string name) => GetByName<BestmixEnzymeType>(name);

        /// <summary>
        /// Gets all <see cref="BestmixEnzymeType"/> instances.
        /// </summary>
        public static List<BestmixEnzymeType> GetAll() => GetAll<BestmixEnzymeType>();
    }
}
