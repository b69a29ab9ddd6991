/*
 * Defines the print options for a formula material as a NorrorelEnum with translatable names.
 * FilterCharacter maps each option to a one-character filter token, and GetForIngredient narrows
 * the choice down to Hide alone.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

public class BestmixFormulaMaterialPrintOption : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("As ingredient")]
    public static BestmixFormulaMaterialPrintOption AsIngredient;
    [DefaultTranslation("Consolidate to higher level")]
    public static BestmixFormulaMaterialPrintOption Consolidate;
    [DefaultTranslation("Hide")]
    public static BestmixFormulaMaterialPrintOption Hide;
    
    public NorrorelTranslateToken TranslateToken { get; set; }
    /// <summary>
    /// Compares by Name, so Hide yields "X" while AsIngredient and Consolidate both yield a single
    /// space, and the result always has length one.
    /// </summary>
    public string FilterCharacter => Name == nameof(Hide) ? "X" : " ";

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static BestmixFormulaMaterialPrintOption GetByName(string name)
    {
        return GetByName<BestmixFormulaMaterialPrintOption>(name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixFormulaMaterialPrintOption> GetAll()
    {
        return GetAll<BestmixFormulaMaterialPrintOption>();
    }

    public static List<BestmixFormulaMaterialPrintOption> GetForIngredient()
    {
        // A new list on each call, holding only Hide, so a caller can modify it without affecting
        // other callers.
        return new List<BestmixFormulaMaterialPrintOption> { Hide };
    }
}
