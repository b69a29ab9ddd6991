/*
 * Defines three sample filters as a framework enum with translatable labels: own samples,
 * incomplete samples and unprocessed samples. The type is marked visible to COM, and its token
 * property and typed lookups are hidden from the editor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// ComVisible(true) exposes this class to COM clients even if the assembly default hides types from
/// COM.
/// </summary>
[ComVisible(true)]
public class BestmixSampleFilter : NorrorelEnum, IHasTranslateToken
{
    #region Enum members
    [DefaultTranslation("My samples")]
    public static BestmixSampleFilter My;
    [DefaultTranslation("Incomplete samples")]
    public static BestmixSampleFilter Incomplete;
    [DefaultTranslation("Unprocessed samples")]
    public static BestmixSampleFilter Unprocessed;
    #endregion

    /// <summary>
    /// EditorBrowsable(Never) only hides the member from IntelliSense, so code can still read and
    /// set it.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static BestmixSampleFilter GetByName(string name) { return (GetByName<BestmixSampleFilter>(name)); }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static List<BestmixSampleFilter> GetAll() { return (GetAll<BestmixSampleFilter>()); }
    #endregion
}
