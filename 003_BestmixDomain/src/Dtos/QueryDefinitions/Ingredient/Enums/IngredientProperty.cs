using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

/// <summary>
/// Ingredient properties offered for filtering. All fields are declared as the base NorrorelEnum
/// type.
/// </summary>
public class IngredientProperty: NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Code")] public static NorrorelEnum Code;
    [DefaultTranslation("Description")] public static NorrorelEnum Description;
    [DefaultTranslation("Extended description")] public static NorrorelEnum ExtendedDescription;
        
    [DefaultTranslation("Folder")]
    public static NorrorelEnum Folder;
    [DefaultTranslation("Customer")] 
    public static NorrorelEnum Customer;
    public NorrorelTranslateToken TranslateToken { get; set; }
}
