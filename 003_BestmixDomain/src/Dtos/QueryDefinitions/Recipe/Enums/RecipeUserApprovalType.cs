/*
 * Enumerates whose approval a recipe query targets: the current user, labelled "Me", or a chosen
 * set of specific users. Each value also has a settable TranslateToken.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;

public class RecipeUserApprovalType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Me")]
    public static RecipeUserApprovalType CurrentUser;

    [DefaultTranslation("Specific users")]
    public static RecipeUserApprovalType SpecificUsers;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
