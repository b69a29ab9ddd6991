/*
 * Holds property names as string constants in seven internal static holders. Each constant is
 * declared with nameof of itself, so its value is its own identifier text, and each holder lists
 * its constants in alphabetical order. The same name in two holders gives the same string, so a
 * listener that compares names cannot tell which holder supplied it. As const fields, the values
 * are compiled into every use within this assembly.
 */
namespace Bestmix.Frontend.ViewModels.Overview.OverviewObjects;

// The overview rows raise their property changes with names kept in these holders; each holds
// the property names of the rows that use it.

internal static class OverviewFieldNames
{
    /// <summary>
    /// Example: nameof(Code) evaluates to "Code", so OverviewFieldNames.Code holds "Code", the same
    /// string as every other holder's Code constant.
    /// </summary>
    public const string Code = nameof(Code);
    public const string CreatedByUserName = nameof(CreatedByUserName);
    public const string CreatedOnLocalTime = nameof(CreatedOnLocalTime);
    public const string DebugValue = nameof(DebugValue);
    /// <summary>
    /// This holder has eleven names: the nine that every holder shares (Code, both creation fields,
    /// DebugValue, Description, ExtendedDescription, FolderDisplayValue and both modification
    /// fields), plus DomainSubType and SubType.
    /// </summary>
    public const string Description = nameof(Description);
    public const string DomainSubType = nameof(DomainSubType);
    public const string ExtendedDescription = nameof(ExtendedDescription);
    public const string FolderDisplayValue = nameof(FolderDisplayValue);
    /// <summary>
    /// Because each value comes from nameof, renaming a constant also changes its string. A
    /// listener still matching the old text would then stop matching.
    /// </summary>
    public const string ModifiedByUserName = nameof(ModifiedByUserName);
    public const string ModifiedOnLocalTime = nameof(ModifiedOnLocalTime);
    /// <summary>
    /// SubType appears in no other holder, while DomainSubType appears in all but PropertyKeyValue.
    /// The two are different strings and are never interchangeable.
    /// </summary>
    public const string SubType = nameof(SubType);
}

/// <summary>
/// This holder has twenty-six names. It and PropertyKeys are the only holders that carry IsPublic.
/// </summary>
internal static class OverviewPropertyNames
{
    public const string AnimalSpecies = nameof(AnimalSpecies);
    public const string Code = nameof(Code);
    public const string ConfigurationComposedType = nameof(ConfigurationComposedType);
    public const string ContractTemplateDescriptionOrNoDescription = nameof(ContractTemplateDescriptionOrNoDescription);
    public const string CreatedByUserName = nameof(CreatedByUserName);
    public const string CreatedOnLocalTime = nameof(CreatedOnLocalTime);
    /// <summary>
    /// CustomerDescriptionOrNoDescription appears in six of the seven holders; OverviewFieldNames
    /// is the one without it.
    /// </summary>
    public const string CustomerDescriptionOrNoDescription = nameof(CustomerDescriptionOrNoDescription);
    public const string DebugValue = nameof(DebugValue);
    public const string Description = nameof(Description);
    public const string DomainSubType = nameof(DomainSubType);
    public const string ExtendedDescription = nameof(ExtendedDescription);
    public const string FeedType = nameof(FeedType);
    public const string FolderDisplayValue = nameof(FolderDisplayValue);
    public const string Ingredient = nameof(Ingredient);
    public const string IsPublic = nameof(IsPublic);
    public const string ModelAnimalGroup = nameof(ModelAnimalGroup);
    public const string ModifiedByUserName = nameof(ModifiedByUserName);
    public const string ModifiedOnLocalTime = nameof(ModifiedOnLocalTime);
    public const string ProjectType = nameof(ProjectType);
    public const string RecipeProjectTemplateDescriptionOrNoDescription = nameof(RecipeProjectTemplateDescriptionOrNoDescription);
    public const string ReportCustomerDescriptionOrNoDescription = nameof(ReportCustomerDescriptionOrNoDescription);
    /// <summary>
    /// The name keeps its full OrNoDescription suffix, so its string differs from a bare
    /// StatusDescription or Status.
    /// </summary>
    public const string StatusDescriptionOrNoDescription = nameof(StatusDescriptionOrNoDescription);
    public const string UnitDescriptionOrNoDescription = nameof(UnitDescriptionOrNoDescription);
    public const string UseLevel = nameof(UseLevel);
    public const string UserSettingsTableDescriptionOrNoDescription = nameof(UserSettingsTableDescriptionOrNoDescription);
    /// <summary>
    /// VisualQuantity appears here, in Key and in OverviewPropertyKeys, with the same string in
    /// each.
    /// </summary>
    public const string VisualQuantity = nameof(VisualQuantity);
}

/// <summary>
/// This holder has nineteen names, and its class name differs from OverviewPropertyNames by one
/// final letter. The two are separate classes whose shared names, such as Code, still hold equal
/// strings.
/// </summary>
internal static class OverviewPropertyName
{
    public const string AnimalTypeDescriptionOrNoDescription = nameof(AnimalTypeDescriptionOrNoDescription);
    public const string ArticleCode = nameof(ArticleCode);
    public const string ArticleDescription = nameof(ArticleDescription);
    public const string Code = nameof(Code);
    public const string CreatedByUserName = nameof(CreatedByUserName);
    public const string CreatedOnLocalTime = nameof(CreatedOnLocalTime);
    public const string CustomerDescriptionOrNoDescription = nameof(CustomerDescriptionOrNoDescription);
    public const string DebugValue = nameof(DebugValue);
    public const string Description = nameof(Description);
    public const string DomainSubType = nameof(DomainSubType);
    public const string ExtendedDescription = nameof(ExtendedDescription);
    public const string FolderDisplayValue = nameof(FolderDisplayValue);
    public const string ModifiedByUserName = nameof(ModifiedByUserName);
    public const string ModifiedOnLocalTime = nameof(ModifiedOnLocalTime);
    public const string ProductMasterTemplateDescriptionOrNoDescription = nameof(ProductMasterTemplateDescriptionOrNoDescription);
    public const string RecipeDisplayValue = nameof(RecipeDisplayValue);
    /// <summary>
    /// SiteDescriptionOrNoDescription is used here, in PropertyKeyValue and in
    /// OverviewPropertyKeys, while Key uses the shorter SiteDescription; the two strings do not
    /// match.
    /// </summary>
    public const string SiteDescriptionOrNoDescription = nameof(SiteDescriptionOrNoDescription);
    public const string StatusDescriptionOrNoDescription = nameof(StatusDescriptionOrNoDescription);
    public const string UserSettingsTableDescriptionOrNoDescription = nameof(UserSettingsTableDescriptionOrNoDescription);
}

/// <summary>
/// This holder has twenty names.
/// </summary>
internal static class PropertyKeys
{
    public const string AdvisorName = nameof(AdvisorName);
    public const string Code = nameof(Code);
    public const string CreatedByUserName = nameof(CreatedByUserName);
    public const string CreatedOnLocalTime = nameof(CreatedOnLocalTime);
    public const string CustomerDescriptionOrNoDescription = nameof(CustomerDescriptionOrNoDescription);
    public const string DebugValue = nameof(DebugValue);
    public const string Description = nameof(Description);
    public const string DomainSubType = nameof(DomainSubType);
    public const string ExtendedDescription = nameof(ExtendedDescription);
    public const string FolderDisplayValue = nameof(FolderDisplayValue);
    public const string IngredientDescriptionOrNoDescription = nameof(IngredientDescriptionOrNoDescription);
    public const string IsPublic = nameof(IsPublic);
    public const string LabDescription = nameof(LabDescription);
    public const string LabReference = nameof(LabReference);
    public const string MemoFirstLine = nameof(MemoFirstLine);
    public const string ModifiedByUserName = nameof(ModifiedByUserName);
    public const string ModifiedOnLocalTime = nameof(ModifiedOnLocalTime);
    public const string PortionDescriptionOrNoDescription = nameof(PortionDescriptionOrNoDescription);
    public const string SamplingDate = nameof(SamplingDate);
    /// <summary>
    /// PropertyKeys uses the bare Status where several holders use
    /// StatusDescriptionOrNoDescription, so a listener must match the exact string that its holder
    /// uses.
    /// </summary>
    public const string Status = nameof(Status);
}

/// <summary>
/// This holder has nineteen names and is the only one without DomainSubType.
/// </summary>
internal static class PropertyKeyValue
{
    public const string Code = nameof(Code);
    public const string CreatedByUserName = nameof(CreatedByUserName);
    public const string CreatedOnLocalTime = nameof(CreatedOnLocalTime);
    public const string CustomerDescriptionOrNoDescription = nameof(CustomerDescriptionOrNoDescription);
    public const string DebugValue = nameof(DebugValue);
    public const string Description = nameof(Description);
    public const string ExtendedDescription = nameof(ExtendedDescription);
    public const string FolderDisplayValue = nameof(FolderDisplayValue);
    public const string IsActiveProductLabel = nameof(IsActiveProductLabel);
    public const string LabelDefinitionDescriptionOrNoDescription = nameof(LabelDefinitionDescriptionOrNoDescription);
    public const string LanguageDescriptionOrNoDescription = nameof(LanguageDescriptionOrNoDescription);
    public const string ModifiedByUserName = nameof(ModifiedByUserName);
    public const string ModifiedOnLocalTime = nameof(ModifiedOnLocalTime);
    public const string ProductMaster = nameof(ProductMaster);
    public const string ProductVersion = nameof(ProductVersion);
    public const string SiteDescriptionOrNoDescription = nameof(SiteDescriptionOrNoDescription);
    public const string StatusDescriptionOrNoDescription = nameof(StatusDescriptionOrNoDescription);
    public const string UnitDescriptionOrNoDescription = nameof(UnitDescriptionOrNoDescription);
    /// <summary>
    /// Version and ProductVersion are distinct strings, and both are kept in this holder.
    /// </summary>
    public const string Version = nameof(Version);
}

/// <summary>
/// This holder has twenty-nine names.
/// </summary>
internal static class Key
{
    public const string AnalysisValues = nameof(AnalysisValues);
    public const string AvailableDateLocal = nameof(AvailableDateLocal);
    public const string Code = nameof(Code);
    public const string CreatedByUserName = nameof(CreatedByUserName);
    public const string CreatedOnLocalTime = nameof(CreatedOnLocalTime);
    public const string CustomerDescriptionOrNoDescription = nameof(CustomerDescriptionOrNoDescription);
    public const string DebugValue = nameof(DebugValue);
    public const string Description = nameof(Description);
    public const string DomainSubType = nameof(DomainSubType);
    public const string ExtendedDescription = nameof(ExtendedDescription);
    public const string ExternalReference = nameof(ExternalReference);
    public const string FolderDisplayValue = nameof(FolderDisplayValue);
    public const string IntakeDateLocal = nameof(IntakeDateLocal);
    public const string InternalReference = nameof(InternalReference);
    public const string IsArchived = nameof(IsArchived);
    public const string LinkedMaterial = nameof(LinkedMaterial);
    public const string LotTemplateDescriptionOrNoDescription = nameof(LotTemplateDescriptionOrNoDescription);
    public const string ModifiedByUserName = nameof(ModifiedByUserName);
    public const string ModifiedOnLocalTime = nameof(ModifiedOnLocalTime);
    public const string ShelflifeDateLocal = nameof(ShelflifeDateLocal);
    /// <summary>
    /// SiteDescription here has no OrNoDescription suffix, unlike the site names in the other
    /// holders that carry one.
    /// </summary>
    public const string SiteDescription = nameof(SiteDescription);
    public const string StatusDescriptionOrNoDescription = nameof(StatusDescriptionOrNoDescription);
    public const string StorageBinDescription = nameof(StorageBinDescription);
    public const string StorageBinEntity = nameof(StorageBinEntity);
    public const string StorageLocation = nameof(StorageLocation);
    public const string UnitDescriptionOrNoDescription = nameof(UnitDescriptionOrNoDescription);
    public const string VisualAllocatedQuantity = nameof(VisualAllocatedQuantity);
    public const string VisualAvailableQuantity = nameof(VisualAvailableQuantity);
    /// <summary>
    /// VisualQuantity sits beside VisualAllocatedQuantity and VisualAvailableQuantity, and all
    /// three are separate strings.
    /// </summary>
    public const string VisualQuantity = nameof(VisualQuantity);
}

/// <summary>
/// This holder has thirty names, the most of the seven. It keeps the bare Status, like
/// PropertyKeys, rather than StatusDescriptionOrNoDescription.
/// </summary>
internal static class OverviewPropertyKeys
{
    public const string Code = nameof(Code);
    public const string CommunicationRouteDescriptionOrNoDescription = nameof(CommunicationRouteDescriptionOrNoDescription);
    public const string CreatedByUserName = nameof(CreatedByUserName);
    public const string CreatedOnLocalTime = nameof(CreatedOnLocalTime);
    public const string CustomerDescriptionOrNoDescription = nameof(CustomerDescriptionOrNoDescription);
    public const string DebugValue = nameof(DebugValue);
    public const string Description = nameof(Description);
    public const string DomainSubType = nameof(DomainSubType);
    public const string ExtendedDescription = nameof(ExtendedDescription);
    public const string FolderDisplayValue = nameof(FolderDisplayValue);
    public const string InternalReference = nameof(InternalReference);
    public const string IsApproved = nameof(IsApproved);
    public const string IsArchived = nameof(IsArchived);
    public const string IsExported = nameof(IsExported);
    public const string ModifiedByUserName = nameof(ModifiedByUserName);
    public const string ModifiedOnLocalTime = nameof(ModifiedOnLocalTime);
    public const string PONumber = nameof(PONumber);
    public const string ProductCode = nameof(ProductCode);
    public const string ProductDescription = nameof(ProductDescription);
    /// <summary>
    /// ProductDescription and ProductDescriptionOrNoDescription are both declared in this one
    /// holder as two different strings.
    /// </summary>
    public const string ProductDescriptionOrNoDescription = nameof(ProductDescriptionOrNoDescription);
    public const string ProductVersion = nameof(ProductVersion);
    public const string ProductionDateLocal = nameof(ProductionDateLocal);
    public const string ProductionLineDescriptionOrNoDescription = nameof(ProductionLineDescriptionOrNoDescription);
    public const string ProductionOrderProjectTemplateDescriptionOrNoDescription = nameof(ProductionOrderProjectTemplateDescriptionOrNoDescription);
    public const string ProductionOrderTemplateDescriptionOrNoDescription = nameof(ProductionOrderTemplateDescriptionOrNoDescription);
    public const string Sequence = nameof(Sequence);
    public const string SiteDescriptionOrNoDescription = nameof(SiteDescriptionOrNoDescription);
    public const string Status = nameof(Status);
    public const string VisualIngoingQuantity = nameof(VisualIngoingQuantity);
    /// <summary>
    /// VisualQuantity ends the list, in keeping with the alphabetical order that all seven holders
    /// follow.
    /// </summary>
    public const string VisualQuantity = nameof(VisualQuantity);
}
