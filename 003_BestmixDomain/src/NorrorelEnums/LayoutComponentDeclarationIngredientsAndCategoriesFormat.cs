/*
 * Lists the two formats for printing declaration ingredients and categories: text placed between a
 * start character and an end character, or a hierarchical table. Each choice carries its default
 * display text in a DefaultTranslation attribute.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// The format of the declaration ingredients and categories
    /// </summary>
    public class LayoutComponentDeclarationIngredientsAndCategoriesFormat : NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// The default text writes "start- and end character"; the field name drops the hyphen and
        /// the spaces.
        /// </summary>
        [DefaultTranslation("Between start- and end character")]
        public static LayoutComponentDeclarationIngredientsAndCategoriesFormat BetweenStartAndEndCharacter;

        [DefaultTranslation("Hierarchical table")]
        public static LayoutComponentDeclarationIngredientsAndCategoriesFormat HierarchicalTable;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
