/*
 * Lists three material constraint kinds as a COM-visible NorrorelEnum: a plain percentage, a
 * percentage within a sub recipe, or a percentage of an external sum. Lookups by name and the full
 * list both forward to the base generic methods, and they are hidden from editor completion, as is
 * the translation token.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

[ComVisible(true)]
public class DratavikVisualMaterialConstraintType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("%")]
    public static DratavikVisualMaterialConstraintType Amount;
    [DefaultTranslation("% in sub recipe")]
    public static DratavikVisualMaterialConstraintType AmountRecipe;
    [DefaultTranslation("% of external sum")]
    public static DratavikVisualMaterialConstraintType AmountExternalSum;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Resolves an option by its field name; behaviour for an unknown name follows the base
    /// NorrorelEnum lookup.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static DratavikVisualMaterialConstraintType GetByName(string name)
    {
        return GetByName<DratavikVisualMaterialConstraintType>(name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<DratavikVisualMaterialConstraintType> GetAll()
    {
        // Delegates to the base GetAll with this type, and this class adds no filtering.
        return GetAll<DratavikVisualMaterialConstraintType>();
    }
}
