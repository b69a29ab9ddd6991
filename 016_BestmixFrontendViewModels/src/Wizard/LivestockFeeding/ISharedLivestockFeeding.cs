/*
 * Declares the shared state of the livestock feeding wizard: initialized rations, the customer,
 * ration selection rows, animal parameter values, an int-to-int stage map, calculation results and
 * the opened ration. The customer, animal data, ration overview and calculation result each have a
 * separate settable changed flag. Nothing here ties a flag to its data, so code that changes the
 * data must also set the matching flag.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.LivestockFeeding
{
    public interface ISharedLivestockFeeding : ISharedConfiguration
    {
        List<Ration> InitializedRations { get; set; }
        Customer Customer { get; set; }
        bool CustomerChanged { get; set; }
        NorrorelObservableCollection<RationOverviewViewModel.LivestockRationSelectionRow> LivestockRationSelection { get; set; }
        NorrorelObservableCollection<LivestockAnimalParameterValue> LivestockAnimalParameterValues { get; set; }
        bool AnimalsDataChanged { get; set; }
        /// <summary>
        /// Each int key maps to exactly one int value; assigning an existing key through the
        /// indexer overwrites it.
        /// </summary>
        Dictionary<int, int> LivestockStageWithRation { get; set; }
        bool RationOverviewDataChanged { get; set; }
        List<IndividualAnimalFeedingResultRow> CalculationResult { get; set; }
        bool CalculationResultChanged { get; set; }
        Ration OpenedRation { get; set; }
    }
}
