/*
 * Holds the state shared by the update-premix-ingredients wizard pages: the configuration being
 * edited, a pending-changes flag, and a start flag that the processing page sets on finish.
 */
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing.UpdatePremixIngredients;

public class SharedUpdatePremixIngredientsInfo : ISharedConfiguration, ISharedPendingChanges
{
    public Configuration Configuration { get; set; }
    public bool CanStartUpdatePremixIngredients { get; set; }
    public bool HasPendingChanges { get; set; }
}
