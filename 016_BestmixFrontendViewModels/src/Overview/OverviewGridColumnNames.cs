/*
 * Holds column name strings for overview grids. Each is a property name followed by a suffix:
 * Text, plain Value, or TranslateTokenTokenTranslatedValue.
 */
namespace Bestmix.Frontend.ViewModels.Overview;

public static class OverviewGridColumnNames
{
    public const string UnitDescription = "UnitDescriptionText";
    /// <summary>
    /// Translated columns follow one pattern: the property name plus
    /// TranslateTokenTokenTranslatedValue. For example, UnitType becomes
    /// UnitTypeTranslateTokenTokenTranslatedValue.
    /// </summary>
    public const string ConfigurationComposedType = "ConfigurationComposedTypeTranslateTokenTokenTranslatedValue";
    public const string UnitType = "UnitTypeTranslateTokenTokenTranslatedValue";
    public const string DomainSubType = "DomainSubTypeTranslateTokenTokenTranslatedValue";
    public const string SubType = "SubTypeTranslateTokenTokenTranslatedValue";
    public const string CommunicationStatus = "CommunicationStatusTranslateTokenTokenTranslatedValue";
    public const string Status = "StatusTranslateTokenTokenTranslatedValue";
    public const string ModelAnimalGroup = "ModelAnimalGroupTranslateTokenTokenTranslatedValue";
    public const string VersionInformation = "VersionInformationText";
    public const string SiteDescription = "SiteDescriptionText";
    public const string Description = "DescriptionText";
    public const string ExtendedDescription = "ExtendedDescriptionText";
    /// <summary>
    /// Sequence is the only constant here that ends in plain Value instead of Text or the
    /// translated suffix.
    /// </summary>
    public const string Sequence = "SequenceValue";
}
