/*
 * Defines the value types a composition can be expressed in, plus two fixed subsets: percentage
 * with ingoing weight for standard use, and percentage with weight for rations. WithParams returns
 * a parameterised copy instead of changing the shared static member. GetByName wraps the
 * framework's typed name lookup.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;

public class FormulaCompositionValueType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Percentage")]
    public static FormulaCompositionValueType Percentage;

    [DefaultTranslation("Ingoing weight")]
    public static FormulaCompositionValueType IngoingWeight;

    [DefaultTranslation("Weight")]
    public static FormulaCompositionValueType Weight;

    /// <summary>
    /// This is the only member whose default text holds a {0} placeholder, and it appears in
    /// neither subset below.
    /// </summary>
    [DefaultTranslation("{0} DM")]
    public static FormulaCompositionValueType WeightDM;

    public NorrorelTranslateToken TranslateToken { get; set; }
    public FormulaCompositionValueType WithParams(params object[] args)
    {
        // MemberwiseClone makes a shallow copy, so the static member keeps its own token and only
        // the copy receives the parameterised one.
        var newObj = (FormulaCompositionValueType)MemberwiseClone();
        newObj.TranslateToken = TranslateToken.WithParams(args);
        return newObj;
    }

    public static FormulaCompositionValueType GetByName(string name) => 
        GetByName<FormulaCompositionValueType>(name);

    public static List<FormulaCompositionValueType> GetAllStandard() =>
        [Percentage, IngoingWeight];

    public static List<FormulaCompositionValueType> GetAllForRation() =>
        [Percentage, Weight];
}
