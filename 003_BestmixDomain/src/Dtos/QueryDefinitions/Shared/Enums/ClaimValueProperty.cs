/*
 * Lists the claim value properties that can be filtered on, each with default display text. Two
 * helpers return the subset and order offered for formulas and for ingredients.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class ClaimValueProperty : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Declaration status")]
        public static ClaimValueProperty DeclarationStatus;

        [DefaultTranslation("Calculated status")]
        public static ClaimValueProperty CalculatedStatus;

        [DefaultTranslation("Status")]
        public static ClaimValueProperty Status;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Formulas get declaration status first and calculated status second, and Status is not
        /// offered.
        /// </summary>
        public static List<ClaimValueProperty> GetAllInOrderForFormula()
        {
            return new List<ClaimValueProperty>
            {
                DeclarationStatus,
                CalculatedStatus
            };
        }
        /// <summary>
        /// Ingredients get Status first and calculated status second, and declaration status is
        /// left out. Each call builds a new list.
        /// </summary>
        public static List<ClaimValueProperty> GetAllInOrderForIngredient()
        {
            return new List<ClaimValueProperty>
            {
                Status,
                CalculatedStatus
            };
        }
    }
}
