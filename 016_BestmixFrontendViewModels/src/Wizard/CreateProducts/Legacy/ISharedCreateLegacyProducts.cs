/*
 * Declares the shared state for the legacy product-creation wizard pages. It holds post-processing
 * action rows, report and product master configurations, and per product master id sets for
 * sending, saving as ingredient and saving prices. It also holds a recipe price list, tags, local
 * validity dates and version information. It owns a dictionary of product master templates keyed
 * by int, with two asynchronous methods for caching and fetching templates. Configuration,
 * pending-changes, ingredient, post-processing and product-or-label members come from its base
 * interfaces.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.FunctionArguments.ProductMasters;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts.Legacy
{
    public interface ISharedCreateLegacyProducts : ISharedConfiguration, ISharedPendingChanges, ICommonCreateProductIngredients, IPostProcessRecipeBase, ICommonCreateProductOrLabels
    {
        bool IsRecipePostProcessing { get; }
        /// <summary>
        /// Returns a Task, so callers should await it before relying on anything it loads.
        /// </summary>
        Task CacheProductMasterTemplates();
        /// <summary>
        /// Fetches one template by its int id asynchronously; what comes back for an unknown id is
        /// left to the implementation.
        /// </summary>
        Task<ProductMasterTemplate> GetProductMasterTemplateCache(int templateId);

        NorrorelObservableCollection<PostProcessingActionRow> MainLevelActionRows { get; set; }

        NorrorelObservableCollection<PostProcessingActionRow> SubLevelActionRows { get; set; }

        OverwritableCollection<PostProcessingReportConfigurationRow> PostProcessingReportConfigurationRows { get; set; }

        List<Configuration> ProductMasterConfigurations { get; set; }
        List<ProductComplianceRecord> ProductComplianceRecords { get; set; }
        bool HasReportSteps { get; set; }
        bool HasLabelStep { get; set; }
        bool HasIngredientsStep { get; set; }
        HashSet<LabelProductMasterInfo> LabelProductMasterInfos { get; set; }
        HashSet<int> SendProductProductMasterIds { get; set; }
        HashSet<int> SaveAsIngredientProductMasterIds { get; set; }
        HashSet<int> SaveProductPriceProductMasterIds { get; set; }
        bool IsReportConfigurationChanged { get; set; }
        Dictionary<int, Configuration> ReportConfigurations { get; set; }
        bool PostProcessingApplySettingsForAllProducts();
        List<ProductMasterCompendiumRuleRow> UsedCompendiumRulesToSave { get; set; }
        int RecipePriceListId { get; set; }
        ListRecipePricelist RecipePriceList { get; set; }
        Dictionary<int, int> ProductMastersSequence { get; set; }
        SharedProductTagsViewModelHelper SharedProductTags { get; set; }
        Dictionary<string, bool> AddRecipeLinksPerProduct { get; set; }
        DateTime? ValidFromLocal { get; set; }
        DateTime? ValidTillLocal { get; set; }
        MultiLanguageText VersionInformation { get; set; }
        /// <summary>
        /// Each int key holds one template; the property is settable, so the whole dictionary can
        /// be replaced rather than only filled.
        /// </summary>
        Dictionary<int, ProductMasterTemplate> ProductMasterTemplates { get; set; }
    }
}
