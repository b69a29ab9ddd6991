/*
 * Defines two ways of expressing a sample nutrient value, on the product as is or on dry matter,
 * as a COM-visible framework enum. Each member carries a translatable label and a display order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

[ComVisible(true)]
public class BestmixSampleNutrientValueType : NorrorelEnum, IHasTranslateToken
{
    #region Enum members
    /// <summary>
    /// DisplaySequence places OnProduct first and OnDM second wherever members are shown in display
    /// order.
    /// </summary>
    [DefaultTranslation("On product")]
    [DisplaySequence(1)]
    public static BestmixSampleNutrientValueType OnProduct;
    [DefaultTranslation("On DM")]
    [DisplaySequence(2)]
    public static BestmixSampleNutrientValueType OnDM;
    #endregion

    [EditorBrowsable(EditorBrowsableState.Never)]
    public NorrorelTranslateToken TranslateToken { get; set; }

    #region Get methods
    /// <summary>
    /// This typed lookup delegates to the base generic GetByName with this class as the type
    /// argument, and is hidden from the editor.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static BestmixSampleNutrientValueType GetByName(string name) { return (GetByName<BestmixSampleNutrientValueType>(name)); }
    [EditorBrowsable(EditorBrowsableState.Never)]
    public new static List<BestmixSampleNutrientValueType> GetAll() { return (GetAll<BestmixSampleNutrientValueType>()); }
    #endregion
}
