/*
 * Lists the two allergen value properties, declaration status and calculated status, as framework
 * enum members with default display texts and a per-instance translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

public class FormulaAllergenValueProperty : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Declaration status")]
    public static FormulaAllergenValueProperty DeclarationStatus;

    [DefaultTranslation("Calculated status")]
    public static FormulaAllergenValueProperty CalculatedStatus;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
