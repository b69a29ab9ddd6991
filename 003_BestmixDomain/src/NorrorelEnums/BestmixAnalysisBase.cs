/*
 * Defines the analysis base, on product or on dry matter, as a translatable, COM-visible value
 * tied to a scripting enum. Its token and helpers are hidden from editor completion.
 */
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Scripting.Common.Enums;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Links this class to the script name "AnalysisBase" and the scripting type AnalysisBase, and
/// [ComVisible(true)] exposes it to COM.
/// </summary>
[ScriptTypeName("AnalysisBase", typeof(AnalysisBase))]
[ComVisible(true)]
public class BestmixAnalysisBase : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("On product")]
    public static BestmixAnalysisBase OnProduct;
    [DefaultTranslation("On DM")]
    public static BestmixAnalysisBase OnDryMatter;

    /// <summary>
    /// [EditorBrowsable(Never)] hides this member from IntelliSense; it stays callable.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public NorrorelTranslateToken TranslateToken { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static BestmixAnalysisBase GetByName(string name)
    {
        return GetByName<BestmixAnalysisBase>(name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixAnalysisBase> GetAll()
    {
        return GetAll<BestmixAnalysisBase>();
    }
}
