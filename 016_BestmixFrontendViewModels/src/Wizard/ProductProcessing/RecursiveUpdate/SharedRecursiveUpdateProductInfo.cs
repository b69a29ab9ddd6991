/*
 * State shared by the recursive update wizard pages: the edited configuration, the flag the
 * processing page sets on finish, and a pending-changes flag.
 */
using Caliburn.Micro;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.RecursiveUpdate;
public class SharedRecursiveUpdateProductInfo : ISharedConfiguration
{
    public Configuration Configuration { get; set; }
    public bool CanStartProductProcessing { get; set; }
    public bool HasPendingChanges { get; set; }
}
