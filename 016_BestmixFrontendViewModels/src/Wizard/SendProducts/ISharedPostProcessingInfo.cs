/*
 * Declares the shared state of the post-processing wizard, split into main recipe settings and sub
 * recipe settings. Each side has switches for saving products, saving as ingredient with a price
 * list, sending products, generating labels, generating reports with auto-print, and saving a
 * recipe price. The main side adds price and consumption reports and export of a multiblend
 * project. Recipe ids, linked tags, a follow-up task, validity dates, version information and an
 * audit reason for change complete it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects.Dtos;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.SendProducts
{
    public interface ISharedPostProcessingInfo : ISharedConfiguration
    {
        /// <summary>
        /// These collections are get-only, so callers can read the main and included recipe ids but
        /// cannot replace them through this interface; a ReadOnlyCollection also refuses Add and
        /// Remove through its own methods.
        /// </summary>
        HashSet<int> AllMainRecipeIds { get; }
        ReadOnlyCollection<int> RecipeIds { get; }
        Dictionary<int, HashSet<int>> IncludedRecipesByMainRecipeId { get; }

        bool CanStartPostProcessing { get; set; }

        DateTime? ValidFrom { get; set; }
        DateTime? ValidFromLocal { get; set; }

        /// <summary>
        /// These lists are settable, unlike the get-only collections above, and nothing here keeps
        /// them consistent with AllMainRecipeIds or IncludedRecipesByMainRecipeId.
        /// </summary>
        List<int> MainRecipeIds { get; set; }
        List<int> IncludedRecipeIdsWithoutMain { get; set; }

        List<ListTag> LinkedTags { get; set; }

        List<string> LinkedTagCodes { get; }
        /// <summary>
        /// This flag is get-only, so the implementation decides whether products are saved on the
        /// main side; pages cannot set it.
        /// </summary>
        bool MainSaveProducts { get; }

        bool MainSaveAsIngredient { get; set; }
        bool MainSaveAsIngredientPrice { get; set; }
        ListIngredientPricelist MainSaveAsIngredientPriceList { get; set; }
        /// <summary>
        /// Each price list is held twice, as an object and as an int id, and nothing here keeps the
        /// two in step.
        /// </summary>
        int MainSaveAsIngredientPriceListId { get; set; }
        string PPMBAnalysisModeName { get; set; }

        string PPMBPriceModeName { get; set; }
        bool MainSendProducts { get; set; }
        bool MainCanSendProducts { get; }

        bool MainGenerateLabels { get; set; }
        bool MainCanGenerateLabels { get; }

        Configuration MainReportConfiguration { get; set; }
        bool MainGenerateReports { get; set; }
        bool MainGeneratePricesReport { get; set; }
        Configuration MainPriceReportConfiguration { get; set; }
        bool MainGenerateConsumptionReport { get; set; }
        Configuration MainConsumptionReportConfiguration { get; set; }
        bool MainAutoPrintReport { get; set; }

        bool MainSaveRecipePrice { get; set; }
        int MainRecipePriceListId { get; set; }
        ListRecipePricelist MainRecipePriceList { get; set; }
        bool ExportMultiblendProject { get; set; }
        int ExportMultiblendProjectConfigurationId { get; set; }
        Configuration ExportMultiblendProjectConfiguration { get; set; }

        bool SubSaveProducts { get; }

        bool SubSaveAsIngredient { get; set; }
        bool SubSaveAsIngredientPrice { get; set; }
        ListIngredientPricelist SubSaveAsIngredientPriceList { get; set; }
        int SubSaveAsIngredientPriceListId { get; set; }
        string PPMBSubAnalysisModeName { get; set; }
        string PPMBSubPriceModeName { get; set; }

        bool SubSendProducts { get; set; }
        bool SubCanSendProducts { get; }

        bool SubGenerateLabels { get; set; }
        bool SubCanGenerateLabels { get; }

        Configuration SubReportConfiguration { get; set; }
        bool SubGenerateReports { get; set; }
        bool SubAutoPrintReport { get; set; }

        bool SubSaveRecipePrice { get; set; }
        int SubRecipePriceListId { get; set; }
        ListRecipePricelist SubRecipePriceList { get; set; }

        ListTaskDefinition TaskAfterPP { get; set; }

        //Fields for setting ValidTill of previous product (e.g. activating an edited version of a product)
        bool SetValidTillDateForPreviousProductVersion { get; set; }
        public string PostProcessingProductActivationTypeName { get; set; }

        MultiLanguageText VersionInformation { get; set; }

        DateTime? ValidTill { get; set; }
        DateTime? ValidTillLocal { get; set; }

        AuditTrailReasonForChange ReasonForChange { get; set; }
    }
}
