using System.Collections.Generic;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.NorrorelEnums;


/// <summary>
/// Defines two translatable comparison kinds for advanced nutritional information and gives typed
/// name lookup and listing.
/// </summary>
public class BestmixAdvancedNutritionalInformationType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Nutrient")]
    public static BestmixAdvancedNutritionalInformationType NutrientComparison;
    [DefaultTranslation("Table parameter")]
    public static BestmixAdvancedNutritionalInformationType TableParameterComparison;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Delegates to the base name lookup typed to this class.
    /// </summary>
    public static BestmixAdvancedNutritionalInformationType GetByName(string name)
    {
        return GetByName<BestmixAdvancedNutritionalInformationType>(name);
    }

    public static List<BestmixAdvancedNutritionalInformationType> GetAll()
    {
        return GetAll<BestmixAdvancedNutritionalInformationType>();
    }
}
