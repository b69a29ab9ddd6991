using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;
using PropertyChanged;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Refresh
{
    /// <summary>
    /// Shared state between the different steps of the refresh product process
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class SharedRefreshProductsInfo : SharedConfiguration, ISharedRefreshProductsInfo
    {
        public SharedRefreshProductsInfo()
        {
            // The dictionary is created empty here so steps can add to it without a null check;
            // the key is a product master id, so each master holds at most one active product.
            ActiveProductByProductMasterId = new Dictionary<int, ListProduct>();
            // Created once per wizard run so the tag choice survives moving back and forth between
            // pages.
            SharedProductTags = new SharedProductTagsViewModelHelper();
        }

        /// <summary>
        /// Set by a later step to signal the wizard may begin post-processing; it starts false.
        /// </summary>
        public bool CanStartPostProcessing { get; set; }

        /// <summary>
        /// Replacing this dictionary via the setter drops every entry gathered by earlier steps.
        /// </summary>
        public Dictionary<int, ListProduct> ActiveProductByProductMasterId { get; set; }
        public ListIngredientPricelist IngredientPricelist { get; set; }
        public Configuration PostProcessingConfiguration { get; set; }
        public Configuration ReportConfiguration { get; set; }
        public bool SaveProducts { get; set; }
        public bool GenerateReports { get; set; }
        public bool SendProducts { get; set; }
        public bool GenerateLabels { get; set; }
        public bool UseTargetValuesFromRecipe { get; set; }
        public bool SaveProductPrice { get; set; }
        /// <summary>
        /// An helper to save the state of the selection of products tags that should be remove on products (in the page SelectProductTagsViewModel)
        /// It keep the state between the different wizard steps in order to restore the choice if the user go back in the pages.
        /// </summary>
        public SharedProductTagsViewModelHelper SharedProductTags
        {
            get; set;
        }

    }
}
