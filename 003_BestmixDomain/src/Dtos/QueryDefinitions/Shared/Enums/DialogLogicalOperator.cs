/*
 * AND/OR operator used in dialogs, with display texts, that converts to and from
 * FilterLogicalOperator by matching member names.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class DialogLogicalOperator : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("AND (all)")]
        public static DialogLogicalOperator And;
        [DefaultTranslation("OR (at least one)")]
        public static DialogLogicalOperator Or;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Matches on this instance's Name, so the value named And maps to
        /// FilterLogicalOperator.And. Any other name throws ArgumentOutOfRangeException.
        /// </summary>
        public FilterLogicalOperator ToFilterLogicalOperator()
        {
            return this.Name switch
            {
                nameof(And) => FilterLogicalOperator.And,
                nameof(Or) => FilterLogicalOperator.Or,
                _ => throw new ArgumentOutOfRangeException(),
            };
        }

        /// <summary>
        /// Reverse of ToFilterLogicalOperator, also matched on Name, so FilterLogicalOperator.Or
        /// yields Or. An unmatched name throws, and a null argument fails when Name is read.
        /// </summary>
        public static DialogLogicalOperator FromFilterLogicalOperator(FilterLogicalOperator filterLogicalOperator) =>
            filterLogicalOperator.Name switch
            {
                nameof(FilterLogicalOperator.And) => And,
                nameof(FilterLogicalOperator.Or) => Or,
                _ => throw new ArgumentOutOfRangeException()
            };
    }
}
