/*
 * Configuration state adding flags for refreshing products, an executed entities function and a
 * changed individual selection, plus a number of versions.
 */
namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased
{
    public interface ISharedProductsConfiguration : ISharedConfiguration, ISharedPendingChanges
    {
        bool RefreshProducts { get; set; }
        bool HasExecutedEntitiesFunction { get; set; }
        int NumberOfVersions { get; set; }
        bool IndividualSelectionChanged { get; set; }
    }
}
