/*
 * Holds the state shared across the material cost constraint wizard steps: the configuration that
 * selects recipes, the chosen material rows, a pending-changes flag and customer ids. The
 * PropertyChanged attribute weaves change notification into every property setter, so bindings
 * react when a property is reassigned.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints
{
    [AddINotifyPropertyChangedInterface]
    public class RecipeChangeMaterialCostConstraintsSharedState : ISharedConfiguration, ISharedPendingChanges
    {
        public RecipeChangeMaterialCostConstraintsSharedState()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor so the list initializers run before
        /// Configuration is set.
        /// </summary>
        public RecipeChangeMaterialCostConstraintsSharedState(Configuration configuration) : this()
        {
            Configuration = configuration;
        }

        public bool HasPendingChanges
        {
            get;
            set;
        }

        public Configuration Configuration
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as an empty list, so readers need not check for null unless it is reassigned.
        /// </summary>
        public List<int> CustomerIdsFromSelectedFormula
        {
            get;
            set;
        } = new List<int>();

        /// <summary>
        /// Holds the same row type the material helper returns, so its active-product values can be
        /// merged back by id and type name.
        /// </summary>
        public NorrorelObservableCollection<BatchProcessingRecipeMaterialCostConstraintRow> SelectedMaterials
        {
            get;
            set;
        } = new NorrorelObservableCollection<BatchProcessingRecipeMaterialCostConstraintRow>();
    }
}
