/*
 * Marker interface: it adds no members to the shared configuration state.
 */
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ImportExport
{
    public interface ISharedCreateCheckImport : ISharedConfiguration
    {
    }
}
