/*
 * Defines whether analysis values are shown on product, on dry matter, or both. Two helpers turn a
 * stored option name into the on-product and on-dry-matter display flags.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

public class BestmixShowAnalysisValues : NorrorelEnum, IHasTranslateToken
{
    #region Enum members
    [DefaultTranslation("On product")]
    public static BestmixShowAnalysisValues OnProduct;
    [DefaultTranslation("On DM")]
    public static BestmixShowAnalysisValues OnDm;

    [DefaultTranslation("On product / On DM")]
    public static BestmixShowAnalysisValues OnProductAndDm;
    #endregion

    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static BestmixShowAnalysisValues GetByName(string name) { return (GetByName<BestmixShowAnalysisValues>(name)); }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static List<BestmixShowAnalysisValues> GetAll() { return (GetAll<BestmixShowAnalysisValues>()); }
    #endregion

    /// <summary>
    /// True for OnProduct or OnProductAndDm. For example, the OnProductAndDm name makes both
    /// helpers true, the OnDm name makes this one false, and an unknown name makes both false.
    /// </summary>
    public static bool ShowAnalysisValueOnProduct(string name)
    {
        return name == OnProductAndDm.Name || name == OnProduct.Name;
    }

    /// <summary>
    /// Mirrors the helper above for dry matter: true for OnDm or OnProductAndDm.
    /// </summary>
    public static bool ShowAnalysisValueOnDm(string name)
    {
        return name == OnProductAndDm.Name || name == OnDm.Name;
    }
}
