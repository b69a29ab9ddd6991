/*
 * Defines the ingredient audit-trail sub-tabs as translatable values whose string form is their
 * translated text.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class AuditTrailIngredientSubTabs : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Analysis")]
    public static AuditTrailIngredientSubTabs Analysis;
    [DefaultTranslation("Parameters")]
    public static AuditTrailIngredientSubTabs Parameters;
    [DefaultTranslation("Production parameters")]
    public static AuditTrailIngredientSubTabs ProductionParameters;
    [DefaultTranslation("Allergens")]
    public static AuditTrailIngredientSubTabs Allergens;
    [DefaultTranslation("Claims")]
    public static AuditTrailIngredientSubTabs Claims;
    [DefaultTranslation("Declaration")]
    public static AuditTrailIngredientSubTabs Declaration;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Returns the translated token text, so display strings follow the current translation. A null
    /// TranslateToken makes this throw NullReferenceException.
    /// </summary>
    public override string ToString()
    {
        return TranslateToken.TokenTranslatedValue;
    }
}
