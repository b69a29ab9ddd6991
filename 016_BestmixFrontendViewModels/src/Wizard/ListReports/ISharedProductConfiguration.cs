/*
 * Declares the same four product flags as ISharedProductsConfiguration, but neither interface
 * inherits the other, so each must be implemented separately.
 */
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
namespace Bestmix.Frontend.ViewModels.Wizard.ListReports
{
    public interface ISharedProductConfiguration : ISharedConfiguration
    {
        bool RefreshProducts { get; set; }
        bool HasExecutedEntitiesFunction { get; set; }

        int NumberOfVersions { get; set; }
        bool IndividualSelectionChanged { get; set; }
    }
}
