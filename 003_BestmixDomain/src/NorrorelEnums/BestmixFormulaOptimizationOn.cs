/*
 * Names the three bases a formula optimization can be computed on, namely total, concentrate or
 * basis, as a translatable NorrorelEnum. GetByName and GetAll only forward to the base class's
 * generic lookups with this type, and both are hidden from editor completion.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

public class BestmixFormulaOptimizationOn : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Total")]
    public static BestmixFormulaOptimizationOn OptimizationOnTotal;
    [DefaultTranslation("Concentrate")]
    public static BestmixFormulaOptimizationOn OptimizationOnConcentrate;
    [DefaultTranslation("Basis")]
    public static BestmixFormulaOptimizationOn OptimizationOnBasis;

    /// <summary>
    /// Holds the translation handle that IHasTranslateToken requires, as a plain settable property.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static BestmixFormulaOptimizationOn GetByName(string name)
    {
        return GetByName<BestmixFormulaOptimizationOn>(name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixFormulaOptimizationOn> GetAll()
    {
        return GetAll<BestmixFormulaOptimizationOn>();
    }
}
