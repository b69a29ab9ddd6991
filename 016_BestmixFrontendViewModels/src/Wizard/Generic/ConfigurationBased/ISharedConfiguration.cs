/*
 * Shared wizard state holding one Configuration plus the inherited pending-changes flag.
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased
{
    public interface ISharedConfiguration : ISharedPendingChanges
    {
        Configuration Configuration { get; set; }
    }
}
