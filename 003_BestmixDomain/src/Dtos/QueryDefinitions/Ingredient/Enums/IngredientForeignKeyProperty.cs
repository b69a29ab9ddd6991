using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

/// <summary>
/// Its fields are declared as the base NorrorelEnum type, not as this class.
/// </summary>
public class IngredientForeignKeyProperty : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Folder")]
    public static NorrorelEnum Folder;
    [DefaultTranslation("Customer")] 
    public static NorrorelEnum Customer;
    public NorrorelTranslateToken TranslateToken { get; set; }
}
