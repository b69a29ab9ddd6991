/*
 * Holds the post-processing choices a multiblend wizard collects, split into a main-recipe section
 * and a submitted-recipe section that mirror each other, plus start, end, save-as-ingredient and
 * versioning settings. The constructor reads two permission checks once and keeps them in fields.
 * The derived Can* properties combine those fields with the user's send and label choices, so a
 * choice only takes effect when the permission is also present. Validity dates are stored in UTC
 * and shown in local time through the paired Local properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Newtonsoft.Json;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Wizard.Multiblend
{
    public sealed class SharedPostProcessingInfo : SharedConfiguration, Wizard.SendProducts.ISharedPostProcessingInfo
    {
        /// <summary>
        /// Set once in the constructor from the permission set, so a permission change after
        /// construction does not affect MainCanSendProducts or SubCanSendProducts.
        /// </summary>
        private readonly bool _hasFunctionSendProducts;
        private readonly bool _hasFunctionGenerateLabels;

        /// <summary>
        /// The three collections are stored as references, not copied, so later changes the caller
        /// makes to them show up here too.
        /// </summary>
        public SharedPostProcessingInfo(PermissionSet permissions, HashSet<int> allMainRecipeIds, ReadOnlyCollection<int> recipeIds, Dictionary<int, HashSet<int>> includedRecipesByMainRecipeId)
        {
            _hasFunctionSendProducts = permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_SendProducts);
            _hasFunctionGenerateLabels = permissions.HasFeature(BestmixFeature.CreateDeclaration);

            AllMainRecipeIds = allMainRecipeIds;
            RecipeIds = recipeIds;
            IncludedRecipesByMainRecipeId = includedRecipesByMainRecipeId;

            // AnalysisModes and PriceModes get the same set of options from separate GetAll calls.
            AnalysisModes = BestmixIngredientSaveAs.GetAll();
            PriceModes = BestmixIngredientSaveAs.GetAll();

            // Starts with an instance rather than null, so code reading ReasonForChange gets an
            // object unless a caller later assigns null.
            ReasonForChange = new AuditTrailReasonForChange();
        }

        #region Data needed to handle operations based on individual recipes

        public HashSet<int> AllMainRecipeIds { get; }

        public ReadOnlyCollection<int> RecipeIds { get; }

        public Dictionary<int, HashSet<int>> IncludedRecipesByMainRecipeId { get; }

        #endregion

        #region Start section data

        public bool CanStartPostProcessing
        {
            get;
            set;
        }

        public DateTime? ValidFrom
        {
            get;
            set;
        }

        /// <summary>
        /// Wraps ValidFrom, which holds UTC. In a UTC+2 zone, setting 10:00 local stores 08:00 UTC,
        /// and reading it back gives 10:00 again. Null passes through in both directions.
        /// </summary>
        public DateTime? ValidFromLocal
        {
            get => ValidFrom?.ToLocalTime();
            set => ValidFrom = value?.ToUniversalTime();
        }

        #endregion

        #region Common data

        public List<int> MainRecipeIds
        {
            get;
            set;
        }

        /// <summary>
        /// List of all included recipes but without the muliblend main recipes, since they
        /// are already in MainRecipeIds
        /// </summary>
        public List<int> IncludedRecipeIdsWithoutMain
        {
            get;
            set;
        }

        public List<ListTag> LinkedTags
        {
            get;
            // Starts as an empty list, so LinkedTagCodes yields an empty list instead of failing
            // when no tags are linked.
            set;
        } = new List<ListTag>();

        /// <summary>
        /// Newtonsoft skips this property because it is rebuilt from LinkedTags, as a new list, on
        /// every read.
        /// </summary>
        [JsonIgnore]
        public List<string> LinkedTagCodes => LinkedTags.Select(x => x.Code).ToList();

        public List<BestmixIngredientSaveAs> AnalysisModes
        {
            get;
            set;
        }

        public List<BestmixIngredientSaveAs> PriceModes
        {
            get;
            set;
        }

        #endregion

        #region "Main" section data

        /// <summary>
        /// Fixed to true with no setter, so main products are always saved whatever else is chosen.
        /// </summary>
        public bool MainSaveProducts => true;

        public bool MainSendProducts
        {
            get;
            set;
        }

        /// <summary>
        /// Needs both the permission and the user's choice. If MainSendProducts is true but the
        /// user lacks the send-products function, this is false.
        /// </summary>
        public bool MainCanSendProducts => _hasFunctionSendProducts && MainSendProducts;

        public bool MainGenerateLabels
        {
            get;
            set;
        }

        /// <summary>
        /// Here the permission is the CreateDeclaration feature rather than a function permission.
        /// It is ANDed with the user's MainGenerateLabels choice in the same way.
        /// </summary>
        public bool MainCanGenerateLabels => _hasFunctionGenerateLabels && MainGenerateLabels;

        public Domain.DomainObjects.Configuration MainReportConfiguration
        {
            get;
            set;
        }

        public bool MainGenerateReports
        {
            get;
            set;
        }

        public bool MainGeneratePricesReport
        {
            get;
            set;
        }

        public Domain.DomainObjects.Configuration MainPriceReportConfiguration
        {
            get;
            set;
        }

        public bool MainGenerateConsumptionReport
        {
            get;
            set;
        }

        public Domain.DomainObjects.Configuration MainConsumptionReportConfiguration
        {
            get;
            set;
        }

        public bool MainAutoPrintReport
        {
            get;
            set;
        }

        public bool MainSaveRecipePrice
        {
            get;
            set;
        }

        public int MainRecipePriceListId
        {
            get;
            set;
        }

        public ListRecipePricelist MainRecipePriceList
        {
            get;
            set;
        }

        public bool ExportMultiblendProject
        {
            get;
            set;
        }

        public int ExportMultiblendProjectConfigurationId
        {
            get;
            set;
        }

        public Domain.DomainObjects.Configuration ExportMultiblendProjectConfiguration
        {
            get;
            set;
        }

        #endregion

        #region Submitted recipes section data

        /// <summary>
        /// Fixed to true, matching MainSaveProducts.
        /// </summary>
        public bool SubSaveProducts => true;

        public bool SubSendProducts
        {
            get;
            set;
        }

        /// <summary>
        /// Uses the same permission field as the main section, so one permission covers sending
        /// from both sections.
        /// </summary>
        public bool SubCanSendProducts => _hasFunctionSendProducts && SubSendProducts;

        public bool SubGenerateLabels
        {
            get;
            set;
        }

        public bool SubCanGenerateLabels => _hasFunctionGenerateLabels && SubGenerateLabels;

        /// <summary>
        /// Configuration for the submitted recipes' reports
        /// </summary>
        public Domain.DomainObjects.Configuration SubReportConfiguration
        {
            get;
            set;
        }

        public bool SubGenerateReports
        {
            get;
            set;
        }

        public bool SubAutoPrintReport
        {
            get;
            set;
        }

        public bool SubSaveRecipePrice
        {
            get;
            set;
        }

        public int SubRecipePriceListId
        {
            get;
            set;
        }

        public ListRecipePricelist SubRecipePriceList
        {
            get;
            set;
        }

        #endregion

        #region "End of section" data

        public ListTaskDefinition TaskAfterPP
        {
            get;
            set;
        }

        public bool SetValidTillDateForPreviousProductVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Computed, not stored: true when either section has chosen to save a recipe price.
        /// </summary>
        [AlsoNotifyFor(
            nameof(MainSaveRecipePrice),
            nameof(SubSaveRecipePrice))]
        public bool SaveRecipePrice => MainSaveRecipePrice || SubSaveRecipePrice;

        public string PostProcessingProductActivationTypeName
        {
            get;
            set;
        }

        public DateTime? ValidTill
        {
            get;
            set;
        }

        /// <summary>
        /// Same UTC storage and local display as ValidFromLocal, applied to ValidTill.
        /// </summary>
        public DateTime? ValidTillLocal
        {
            get => ValidTill?.ToLocalTime();
            set => ValidTill = value?.ToUniversalTime();
        }
        #endregion

        #region Extra properties created for convenience

        /// <summary>
        /// True if either section may generate labels. If the permission is missing, both section
        /// values are false, so this is false too.
        /// </summary>
        [AlsoNotifyFor(nameof(MainCanGenerateLabels), nameof(SubCanGenerateLabels))]
        public bool CanGenerateLabels => MainCanGenerateLabels || SubCanGenerateLabels;

        /// <summary>
        /// True if either section may send products. If the function permission is missing, this is
        /// false whatever the user chose.
        /// </summary>
        [AlsoNotifyFor(nameof(MainCanSendProducts), nameof(SubCanSendProducts))]
        public bool CanSendProducts => MainCanSendProducts || SubCanSendProducts;

        #endregion

        #region Save as ingredient data

        /// <summary>
        /// The save-as-ingredient settings come in a main set and a sub set. Each set has an
        /// analysis mode name, a price flag, a price list and its id.
        /// </summary>
        public bool MainSaveAsIngredient
        {
            get;
            set;
        }

        public string PPMBAnalysisModeName
        {
            get;
            set;
        }

        public bool MainSaveAsIngredientPrice
        {
            get;
            set;
        }

        public ListIngredientPricelist MainSaveAsIngredientPriceList
        {
            get;
            set;
        }

        public int MainSaveAsIngredientPriceListId
        {
            get;
            set;
        }

        public string PPMBPriceModeName
        {
            get;
            set;
        }

        public bool SubSaveAsIngredient
        {
            get;
            set;
        }

        public string PPMBSubAnalysisModeName
        {
            get;
            set;
        }

        public int SubSaveAsIngredientPriceListId
        {
            get;
            set;
        }

        public bool SubSaveAsIngredientPrice
        {
            get;
            set;
        }

        public ListIngredientPricelist SubSaveAsIngredientPriceList
        {
            get;
            set;
        }

        public string PPMBSubPriceModeName
        {
            get;
            set;
        }

        #endregion

        #region Versioning data

        public MultiLanguageText VersionInformation
        {
            get;
            set;
        }

        /// <summary>
        /// Assigned in the constructor and kept with the version information for the audit trail
        /// entry.
        /// </summary>
        public AuditTrailReasonForChange ReasonForChange
        {
            get;
            set;
        }

        #endregion
    }
}
