/*
 * Holds the state the wizard shares for recipe nutrient cost constraints: a configuration, a
 * pending-changes flag and an observable list of selected nutrient rows, all exposed as plain
 * settable properties.
 */
using System.ComponentModel;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaCostConstraints;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaCostConstraints
{
    public class RecipeChangeNutrientCostConstraintsSharedState : ISharedConfiguration, ISharedPendingChanges, INotifyPropertyChanged
    {
        public RecipeChangeNutrientCostConstraintsSharedState()
        {
        }

        /// <summary>
        /// Runs the parameterless constructor first, so the nutrient list is already created before
        /// the configuration is stored.
        /// </summary>
        public RecipeChangeNutrientCostConstraintsSharedState(Configuration configuration)
            : this()
        {
            Configuration = configuration;
        }

        public bool HasPendingChanges { get; set; }
        public Configuration Configuration { get; set; }
        /// <summary>
        /// Starts as an empty collection, so readers see an empty list rather than null until the
        /// setter replaces it.
        /// </summary>
        public NorrorelObservableCollection<BatchProcessingRecipeNutrientCostConstraintRow> SelectedNutrients { get; set; } = new NorrorelObservableCollection<BatchProcessingRecipeNutrientCostConstraintRow>();

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
