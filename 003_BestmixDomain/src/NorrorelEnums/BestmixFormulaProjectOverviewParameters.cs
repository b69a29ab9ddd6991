/*
 * Chooses whether the formula project overview lays its parameters out in columns or in rows, as a
 * two-value NorrorelEnum with translations. GetByName and GetAll only forward to the base generic
 * lookups and, unlike several sibling types, stay visible to editor completion.
 */
using System.Collections.Generic;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

public class BestmixFormulaProjectOverviewParameters : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Parameters in columns")]
    public static BestmixFormulaProjectOverviewParameters ParametersInColumns;

    [DefaultTranslation("Parameters in rows")]
    public static BestmixFormulaProjectOverviewParameters ParametersInRows;
    
    /// <summary>
    /// Translation handle required by IHasTranslateToken.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }

    public static BestmixFormulaProjectOverviewParameters GetByName(string name)
    {
        return GetByName<BestmixFormulaProjectOverviewParameters>(name);
    }

    public static List<BestmixFormulaProjectOverviewParameters> GetAll()
    {
        return GetAll<BestmixFormulaProjectOverviewParameters>();
    }
}
