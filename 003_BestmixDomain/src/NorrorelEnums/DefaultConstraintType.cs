/*
 * Defines the constraint types offered as defaults: absolute weights and percentages of a batch,
 * each on a plain, dry-matter, reference or concentrate basis. The private GetAll feeds the public
 * subsets, which are the concentrate-specific pair, the complement without that pair, and the
 * percentual group.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

public class DefaultConstraintType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Weight")]
    public static DefaultConstraintType Absolute;
    [DefaultTranslation("Ingoing weight (IW)")]
    public static DefaultConstraintType AbsoluteIngoing;
    [DefaultTranslation("DM")]
    public static DefaultConstraintType AbsoluteDM;
    [DefaultTranslation("On ref")]
    public static DefaultConstraintType AbsoluteRef;

    [DefaultTranslation("%/batch")]
    public static DefaultConstraintType Amount;
    [DefaultTranslation("%/batch DM")]
    public static DefaultConstraintType AmountDM;
    [DefaultTranslation("%/batch ref")]
    public static DefaultConstraintType AmountRef;

    [DefaultTranslation("IW in concentrate")]
    public static DefaultConstraintType AbsoluteConcentrate;
    [DefaultTranslation("%/batch concentrate")]
    public static DefaultConstraintType AmountConcentrate;
    
    [DefaultTranslation("%/batch of external sum")]
    public static DefaultConstraintType AmountExternalSum;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Private, so outside code reaches the full list only through GetAllConcentrate.
    /// </summary>
    private static List<DefaultConstraintType> GetAll()
    {
        return GetAll<DefaultConstraintType>();
    }

    /// <summary>
    /// The concentrate set is the whole set, including AbsoluteConcentrate and AmountConcentrate.
    /// </summary>
    public static List<DefaultConstraintType> GetAllConcentrate()
    {
        return GetAll();
    }

    public static List<DefaultConstraintType> GetAllNonConcentrate()
    {
        // Removes the two types listed by GetConcentrateSpecific from the full list and keeps the
        // rest in GetAll order.
        return GetAll().Except(GetConcentrateSpecific()).ToList();
    }

    public static List<DefaultConstraintType> GetConcentrateSpecific()
    {
        return new List<DefaultConstraintType> { AbsoluteConcentrate, AmountConcentrate };
    }

    public static List<DefaultConstraintType> GetPercentualSpecific()
    {
        // AbsoluteIngoing belongs here despite its name, while AmountConcentrate, a %/batch type,
        // does not.
        return new List<DefaultConstraintType> { AbsoluteIngoing, Amount, AmountDM, AmountRef, AmountExternalSum };
    }
}
