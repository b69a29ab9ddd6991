/*
 * Defines four translatable allergen statuses tied to a scripting enum. It gives typed lookup by
 * name, a full list, and a list limited to the statuses used for declarations.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using Bestmix.Domain.Scripting.Common.Enums;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Pairs this class with the name "AllergenStatus" and the type AllergenStatus from the scripting
/// enums.
/// </summary>
[ScriptTypeName("AllergenStatus", typeof(AllergenStatus))]
public class BestmixAllergenStatus : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Present")] 
    public static BestmixAllergenStatus Present;

    [DefaultTranslation("Cross-contamination (CC)")] 
    public static BestmixAllergenStatus CrossContamination;

    [DefaultTranslation("Absent")] 
    public static BestmixAllergenStatus Absent;

    [DefaultTranslation("Unknown")] 
    public static BestmixAllergenStatus Unknown;

    public NorrorelTranslateToken TranslateToken { get; set; }

    public static BestmixAllergenStatus GetByName(string name)
    {
        return GetByName<BestmixAllergenStatus>(name);
    }

    public static List<BestmixAllergenStatus> GetAll()
    {
        return GetAll<BestmixAllergenStatus>();
    }

    /// <summary>
    /// Builds a new list on each call holding Present, CrossContamination and Absent in that order,
    /// leaving out Unknown. It holds whatever the fields hold at call time, which is null before
    /// they are set.
    /// </summary>
    public static List<BestmixAllergenStatus> GetDeclarationStatusValues()
    {
        return new List<BestmixAllergenStatus> { Present, CrossContamination, Absent };
    }
}
