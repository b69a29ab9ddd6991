/*
 * Lists the ways a formula nutrient value can be expressed, each with a translation and a display
 * sequence from 1 to 7, and exposes the type to COM. A companion extension method tests for the
 * Absolute kind. FilterCharacter turns each kind into a filter token through
 * FormulaNutrientConstraintHelper, keeping reference-nutrient values apart from the rest.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

public static class BestmixFormulaNutrientValueTypeExt
{
    /// <summary>
    /// True only for Absolute, and the six other kinds give false.
    /// </summary>
    public static bool IsAbsoluteConstraint(this BestmixFormulaNutrientValueType constraintType)
    {
        return constraintType == BestmixFormulaNutrientValueType.Absolute;
    }
}

[ComVisible(true)]
public class BestmixFormulaNutrientValueType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Absolute")] [DisplaySequence(1)]
    public static BestmixFormulaNutrientValueType Absolute;
    [DefaultTranslation("On product")] [DisplaySequence(2)]
    public static BestmixFormulaNutrientValueType OnProduct;
    [DefaultTranslation("On DM")] [DisplaySequence(3)]
    public static BestmixFormulaNutrientValueType OnDM;
    [DefaultTranslation("On reference nutrient")] [DisplaySequence(4)]
    public static BestmixFormulaNutrientValueType OnRef;
    [DefaultTranslation("On volume")] [DisplaySequence(5)]
    public static BestmixFormulaNutrientValueType OnVolume;
    [DefaultTranslation("In concentrate")] [DisplaySequence(6)]
    public static BestmixFormulaNutrientValueType InConcentrate;
    [DefaultTranslation("Ingoing")] [DisplaySequence(7)]
    public static BestmixFormulaNutrientValueType Ingoing;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public NorrorelTranslateToken TranslateToken { get; set; }

    public string FilterCharacter
    {
        get
        {
            // Five kinds share the token from GenerateTokenForFilter(false), and OnRef alone gets
            // the token built with true.
            if (this == Absolute || this == OnProduct || this == OnDM || this == OnVolume || this == InConcentrate)
                return FormulaNutrientConstraintHelper.GenerateTokenForFilter(false);
            
            if (this == OnRef)
                return FormulaNutrientConstraintHelper.GenerateTokenForFilter(true);

            // Ingoing matches neither branch, so its filter token is empty rather than one from
            // the helper.
            return "";
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static BestmixFormulaNutrientValueType GetByName(string name)
    {
        return GetByName<BestmixFormulaNutrientValueType>(name);
    }

    public static List<BestmixFormulaNutrientValueType> GetAll()
    {
        return GetAll<BestmixFormulaNutrientValueType>();
    }
}
