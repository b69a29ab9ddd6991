/*
 * Holds the state that the livestock feeding wizard pages share: the customer, the animal
 * parameter values, the ration chosen per stage, the calculation result and the opened ration.
 * Most data properties have a matching Changed flag that tells other pages to rebuild.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using PropertyChanged;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding
{
    /// <summary>
    /// The PropertyChanged attribute makes every property setter raise change notifications, so
    /// bound views update.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SharedLivestockFeeding : SharedConfiguration, ISharedLivestockFeeding
    {
        public List<Ration> InitializedRations { get; set; }
        public Customer Customer { get; set; }
        public bool CustomerChanged { get; set; }
        /// <summary>
        /// The collections start empty, so pages can add items without checking for null.
        /// </summary>
        public NorrorelObservableCollection<RationOverviewViewModel.LivestockRationSelectionRow> LivestockRationSelection { get; set; } = new NorrorelObservableCollection<RationOverviewViewModel.LivestockRationSelectionRow>();
        public NorrorelObservableCollection<LivestockAnimalParameterValue> LivestockAnimalParameterValues { get; set; } = new NorrorelObservableCollection<LivestockAnimalParameterValue>();
        public bool AnimalsDataChanged { get; set; }
        /// <summary>
        /// Maps one int id to another, and starts empty.
        /// </summary>
        public Dictionary<int, int> LivestockStageWithRation { get; set; } = new Dictionary<int, int>();
        public bool RationOverviewDataChanged { get; set; }
        public List<IndividualAnimalFeedingResultRow> CalculationResult { get; set; }
        public bool CalculationResultChanged { get; set; }
        public Ration OpenedRation { get; set; }
    }
}
