/*
 * Declares the state that the product-creation wizard pages read and write in common. It gathers a
 * material tree with sets of participating recipe and product node ids, main and sub level
 * post-processing action rows, report and product master configurations, and per product master id
 * sets for sending, saving as ingredient and saving prices. It also holds a recipe price list,
 * tags, validity dates and version information. Configuration, pending-changes, ingredient,
 * post-processing and product-or-label members come from its base interfaces.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.PostProcessing;
using Bestmix.Domain.Dtos.ProductMasters;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.PostProcessing;
using Bestmix.Frontend.ViewModels.Wizard.CreateLabels;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.Frontend.ViewModels.Wizard.ProductProcessing;
using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts
{
    public interface ISharedCreateProducts : ISharedConfiguration, ISharedPendingChanges, ICommonCreateProductIngredients, IPostProcessRecipeBase, ICommonCreateProductOrLabels
    {
        /// <summary>
        /// Both flags are get-only here, so pages can read them but only the implementing class
        /// decides their value.
        /// </summary>
        bool IsRecipePostProcessing { get; }
        bool IsMultipleSitesPostProcessing { get; }

        MaterialTree MaterialTree { get; set; }
        /// <summary>
        /// A HashSet keeps each node id once, so adding an id twice has no effect and membership
        /// checks stay constant time.
        /// </summary>
        HashSet<int> ParticipatingRecipeNodeIds { get; set; }
        HashSet<int> ParticipatingProductNodeIds { get; set; }

        NorrorelObservableCollection<PostProcessingActionRow> MainLevelActionRows { get; set; }

        NorrorelObservableCollection<PostProcessingActionRow> SubLevelActionRows { get; set; }

        bool IsEntityReadonly { get; }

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
        /// <summary>
        /// Keyed by int, so each key holds a single int value; writing the same key through the
        /// indexer replaces the earlier value.
        /// </summary>
        Dictionary<int, int> ProductMastersSequence { get; set; }
        SharedProductTagsViewModelHelper SharedProductTags { get; set; }
        Dictionary<string, bool> AddRecipeLinksPerProduct { get; set; }
        /// <summary>
        /// Nullable dates: null means no date is set; the local and non-local properties are
        /// separate, and nothing here keeps them in step.
        /// </summary>
        DateTime? ValidFromLocal { get; set; }
        DateTime? ValidTillLocal { get; set; }
        DateTime? ValidFrom { get; set; }
        DateTime? ValidTill { get; set; }
        bool SetValidTillDateForPreviousProductVersion { get; set; }
        MultiLanguageText VersionInformation { get; set; }
    }
}
