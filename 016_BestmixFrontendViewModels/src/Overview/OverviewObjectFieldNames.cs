/*
 * String constants naming overview object properties or fixed texts, kept in one place so the same
 * names can be used wherever these properties are referred to by string; most values equal their
 * constant names through nameof.
 */
namespace Bestmix.Frontend.ViewModels.Overview;

public class OverviewObjectFieldNames
{
    public const string StatusDescriptionOrNoDescription = nameof(StatusDescriptionOrNoDescription);
    public const string ModifiedOnLocalTime = nameof(ModifiedOnLocalTime);
    /// <summary>
    /// The value differs from the constant name and equals the OverviewAllergen property
    /// ModifiedByUserName; nothing in the compiler ties the two, so renaming that property means
    /// changing this string by hand. CreatedBy below works the same way with CreatedByUserName.
    /// </summary>
    public const string ModifiedBy = "ModifiedByUserName";
    public const string CreatedOnLocalTime = nameof(CreatedOnLocalTime);
    public const string CreatedBy = "CreatedByUserName";
    public const string ReportCustomerDescriptionOrNoDescription = nameof(ReportCustomerDescriptionOrNoDescription);
    public const string AnimalTypeDescriptionOrNoDescription = nameof(AnimalTypeDescriptionOrNoDescription);
    public const string RecipeDisplayValue = nameof(RecipeDisplayValue);
    public const string LivestockStageDescriptionOrNoDescription = nameof(LivestockStageDescriptionOrNoDescription);
    public const string Version = nameof(Version);
    public const string DomainSubType = nameof(DomainSubType);
    public const string CustomerDescriptionOrNoDescription = nameof(CustomerDescriptionOrNoDescription);
    public const string SiteDescriptionOrNoDescription = nameof(SiteDescriptionOrNoDescription);
    public const string FolderDisplayValue = nameof(FolderDisplayValue);
    public const string ExtendedDescription = nameof(ExtendedDescription);
    public const string Code = nameof(Code);
    public const string Description = nameof(Description);
    /// <summary>
    /// These two values hold plain text, one with a space, so unlike the constants above they match
    /// no property of the overview object shown here.
    /// </summary>
    public const string VersionInformation = "Version information";
    public const string ActiveVersion = "Default";
}
