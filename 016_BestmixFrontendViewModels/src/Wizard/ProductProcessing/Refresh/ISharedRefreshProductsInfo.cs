/*
 * Declares the shared state of the refresh-products wizard on top of the configuration. It holds
 * the active product per product master id, an ingredient price list, and post-processing and
 * report configurations. It also has boolean switches for saving, reporting, sending, labelling,
 * saving prices and using recipe target values, plus tags.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ProductProcessing.Refresh
{
    public interface ISharedRefreshProductsInfo : ISharedConfiguration
    {
        bool CanStartPostProcessing { get; set; }
        /// <summary>
        /// One ListProduct per int key; a key can appear only once.
        /// </summary>
        Dictionary<int, ListProduct> ActiveProductByProductMasterId { get; set; }
        ListIngredientPricelist IngredientPricelist { get; set; }
        Configuration PostProcessingConfiguration { get; set; }
        Configuration ReportConfiguration { get; set; }
        bool SaveProducts { get; set; }
        bool GenerateReports { get; set; }
        bool SendProducts { get; set; }
        bool GenerateLabels { get; set; }
        bool SaveProductPrice { get; set; }
        bool UseTargetValuesFromRecipe { get; set; }
        SharedProductTagsViewModelHelper SharedProductTags { get; set; }
    }
}
