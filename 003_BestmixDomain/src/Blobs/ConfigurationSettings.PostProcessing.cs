namespace Bestmix.Domain.Blobs
{
    using System;
    using System.Collections.Generic;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.ListObjects;
    using global::Bestmix.Domain.DomainInterfaces;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds the settings that control the process of product manufacturing.
    /// </summary>
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        #region PostProcessingConfigurationMainRecipe

        /// <summary>
        /// Gets or sets a value indicating whether the post-processing configuration
        /// of the main (loaded) recipe is to be modified in the process.
        /// </summary>
        /// <value>Is used.</value>
        [JsonProperty("dcPPMR")]
        [DatabaseField]
        [FieldToken("UiLabel_PPConfigurationMainRecipe")]
        public bool DoChangePPConfigurationMainRecipe
        {
            get
            {
                return this._doChangePPConfigurationMainRecipe;
            }

            set
            {
                // The guard keeps a repeated value from raising a change notification, so views
                // and dirty tracking only react to real changes. Every setter in this class
                // follows the same pattern.
                if (this._doChangePPConfigurationMainRecipe == value)
                {
                    return;
                }

                this._doChangePPConfigurationMainRecipe = value;
                this.NotifyOfPropertyChange("DoChangePPConfigurationMainRecipe");
            }
        }

        /// <summary>
        /// Gets or sets the post-processing configuration of the main (loaded)
        /// recipe.
        /// </summary>
        /// <value>The post-processing configuration.</value>
        /// <seealso cref="DoChangePPConfigurationMainRecipe"/>
        [JsonProperty("PPCMR")]
        [FieldToken("Field_PostProcessingConfiguration")]
        [DatabaseField]
        public int? PostProcessingConfigurationMainRecipeId
        {
            get
            {
                return this._postProcessingConfigurationMainRecipeId;
            }

            set
            {
                // Nullable.Equals treats two nulls as equal, so clearing an already cleared
                // identifier raises no notification.
                if (Nullable.Equals(this._postProcessingConfigurationMainRecipeId, value))
                {
                    return;
                }

                this._postProcessingConfigurationMainRecipeId = value;
                // Both the resolved configuration and its identifier are notified, because views
                // bound to the object have no other way to learn that the identifier changed.
                this.NotifyOfPropertyChange("PostProcessingConfigurationMainRecipe");
                this.NotifyOfPropertyChange("PostProcessingConfigurationMainRecipeId");
            }
        }

        /// <summary>
        /// Only the identifier is stored and serialized, so this object is looked up again on every
        /// read instead of being cached here. It is null-safe only as far as GetListObject is.
        /// </summary>
        [JsonIgnore]
        public ListConfiguration PostProcessingConfigurationMainRecipe => GetListObject<ListConfiguration>(this.PostProcessingConfigurationMainRecipeId, true);

        #endregion

        #region PostProcessingConfigurationSubRecipe

        /// <summary>
        /// Gets or sets a value indicating whether the post-processing configuration
        /// of the sub-recipe currently being handled is to be modified in the process.
        /// </summary>
        /// <value>Is used.</value>
        [JsonProperty("dcPPSR")]
        [DatabaseField]
        [FieldToken("UiLabel_PPConfigurationSubRecipe")]
        public bool DoChangePPConfigurationSubRecipe
        {
            get
            {
                return this._doChangePPConfigurationSubRecipe;
            }

            set
            {
                if (this._doChangePPConfigurationSubRecipe == value)
                {
                    return;
                }

                this._doChangePPConfigurationSubRecipe = value;
                this.NotifyOfPropertyChange("DoChangePPConfigurationSubRecipe");
            }
        }

        /// <summary>
        /// Gets or sets the post-processing configuration of the sub-recipe currently
        /// being handled.
        /// </summary>
        /// <value>The post-processing configuration.</value>
        /// <seealso cref="DoChangePPConfigurationSubRecipe"/>
        [JsonProperty("PPCSR")]
        [FieldToken("Field_PostProcessingConfiguration")]
        [DatabaseField]
        public int? PostProcessingConfigurationSubRecipeId
        {
            get
            {
                return this._postProcessingConfigurationSubRecipeId;
            }

            set
            {
                if (Nullable.Equals(this._postProcessingConfigurationSubRecipeId, value))
                {
                    return;
                }

                this._postProcessingConfigurationSubRecipeId = value;
                this.NotifyOfPropertyChange("PostProcessingConfigurationSubRecipe");
                this.NotifyOfPropertyChange("PostProcessingConfigurationSubRecipeId");
            }
        }

        [JsonIgnore]
        public ListConfiguration PostProcessingConfigurationSubRecipe => GetListObject<ListConfiguration>(this.PostProcessingConfigurationSubRecipeId, true);

        #endregion

        #region DefaultVersion

        /// <summary>
        /// Gets or sets a value indicating whether the version of the product currently
        /// being manufactured is to be changed.
        /// </summary>
        /// <value>Default version is to be changed.</value>
        /// <remarks>If the product has previous versions then the version last used is
        /// the default version of print.</remarks>
        [JsonProperty("dcV")]
        [DatabaseField]
        [FieldToken("Field_DefaultVersion")]
        public bool DoChangeDefaultVersion
        {
            get
            {
                return this._doChangeDefaultVersion;
            }

            set
            {
                if (this._doChangeDefaultVersion == value)
                {
                    return;
                }

                this._doChangeDefaultVersion = value;
                this.NotifyOfPropertyChange("DoChangeDefaultVersion");
            }
        }

        #endregion

        #region UpdateRecalculatePrices

        /// <summary>
        /// Gets or sets a value indicating whether the prices of the product are to be
        /// recalculated in the process.
        /// </summary>
        /// <value>Is used.</value>
        [JsonProperty("RPr")]
        [DatabaseField]
        [FieldToken("Field_RecalculatePrices")]
        public bool UpdateRecalculatePrices
        {
            get
            {
                return this._updateRecalculatePrices;
            }

            set
            {
                if (this._updateRecalculatePrices == value)
                {
                    return;
                }

                this._updateRecalculatePrices = value;
                this.NotifyOfPropertyChange("UpdateRecalculatePrices");
            }
        }

        #endregion

        #region UpdateIngredientPricelist

        /// <summary>
        /// Gets or sets the update ingredient pricelist.
        /// </summary>
        /// <value>The identifier of the ingredient pricelist.</value>
        [JsonProperty("IPLi")]
        [FieldToken("Field_IngredientPricelist")]
        [DatabaseField]
        public int? UpdateIngredientPricelistId
        {
            get
            {
                return this._updateIngredientPricelistId;
            }

            set
            {
                if (Nullable.Equals(this._updateIngredientPricelistId, value))
                {
                    return;
                }

                this._updateIngredientPricelistId = value;
                this.NotifyOfPropertyChange("UpdateIngredientPricelist");
                this.NotifyOfPropertyChange("UpdateIngredientPricelistId");
            }
        }

        /// <summary>
        /// The pricelist is read through its identifier on every access, so a cleared identifier
        /// shows up here immediately.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist UpdateIngredientPricelist => GetListObject<ListIngredientPricelist>(this.UpdateIngredientPricelistId, true);

        #endregion

        #region RecursiveUpdateRecalculateRecipePrices

        /// <summary>
        /// Gets or sets a value indicating whether recipes are to be reviewed for need
        /// to update prices.
        /// </summary>
        /// <value>Review recipes for update.</value>
        /// <remarks>Recipes subordinate tp the product currently being manufactured are
        /// found and reviewed for need to update prices.</remarks>
        [JsonProperty("RRPr")]
        [DatabaseField]
        [FieldToken("Field_RecalculateRecipePrices")]
        public bool RecursiveUpdateRecalculateRecipePrices
        {
            get
            {
                return this._recursiveUpdateRecalculateRecipePrices;
            }

            set
            {
                if (this._recursiveUpdateRecalculateRecipePrices == value)
                {
                    return;
                }

                this._recursiveUpdateRecalculateRecipePrices = value;
                this.NotifyOfPropertyChange("RecursiveUpdateRecalculateRecipePrices");
            }
        }

        #endregion

        #region RecursiveUpdateRecipePricelist

        /// <summary>
        /// Gets or sets the recursive update recipe pricelist.
        /// </summary>
        /// <value>The identifier of the recipe pricelist.</value>
        [JsonProperty("RPLi")]
        [FieldToken("Field_RecipePricelist")]
        [DatabaseField]
        public int? RecursiveUpdateRecipePricelistId
        {
            get
            {
                return this._recursiveUpdateRecipePricelistId;
            }

            set
            {
                if (Nullable.Equals(this._recursiveUpdateRecipePricelistId, value))
                {
                    return;
                }

                this._recursiveUpdateRecipePricelistId = value;
                this.NotifyOfPropertyChange("RecursiveUpdateRecipePricelist");
                this.NotifyOfPropertyChange("RecursiveUpdateRecipePricelistId");
            }
        }

        [JsonIgnore]
        public ListRecipePricelist RecursiveUpdateRecipePricelist => GetListObject<ListRecipePricelist>(this.RecursiveUpdateRecipePricelistId, true);

        #endregion

        #region RecursiveUpdateRecalculatePremixIngredientPrices

        /// <summary>
        /// Gets or sets a value indicating whether recipes are to be reviewed for need
        /// to update prices of premix ingredients.
        /// </summary>
        /// <value>Review the need for update.</value>
        /// <remarks>Recipes subordinate tp the product currently being manufactured are
        /// found and reviewed for need to update prices of premix ingredients.</remarks>
        [JsonProperty("RPPr")]
        [DatabaseField]
        [FieldToken("Field_RecalculatePremixIngredientPrices")]
        public bool RecursiveUpdateRecalculatePremixIngredientPrices
        {
            get
            {
                return this._recursiveUpdateRecalculatePremixIngredientPrices;
            }

            set
            {
                if (this._recursiveUpdateRecalculatePremixIngredientPrices == value)
                {
                    return;
                }

                this._recursiveUpdateRecalculatePremixIngredientPrices = value;
                this.NotifyOfPropertyChange("RecursiveUpdateRecalculatePremixIngredientPrices");
            }
        }

        #endregion

        #region SaveIngredientPriceType

        /// <summary>
        /// Gets or sets the name of the save ingredient price type.
        /// </summary>
        /// <value>The name of the save type.</value>
        [JsonProperty("SIPr")]
        [DatabaseField]
        [EnumNameField("SaveIngredientPriceType")]
        public string SaveIngredientPriceTypeName
        {
            get
            {
                return this._saveIngredientPriceTypeName;
            }

            set
            {
                // Ordinal comparison means a value that differs only in letter case counts as a
                // change and is stored as given. The enum is then resolved from that exact text.
                if (string.Equals(this._saveIngredientPriceTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._saveIngredientPriceTypeName = value;
                // The derived enum property has no backing field of its own, so it must be
                // notified here or bound views keep showing the old type.
                this.NotifyOfPropertyChange("SaveIngredientPriceType");
                this.NotifyOfPropertyChange("SaveIngredientPriceTypeName");
            }
        }

        /// <summary>
        /// Gets the save ingredient price type.
        /// </summary>
        /// <value>The save type.</value>
        [JsonIgnore]
        public BestmixIngredientSaveAs SaveIngredientPriceType => NorrorelEnum.GetByName<BestmixIngredientSaveAs>(this.SaveIngredientPriceTypeName);

        #endregion

        #region UpdateRecalculateAnalysis

        /// <summary>
        /// Gets or sets a value indicating whether the analysis of the product is to be
        /// recalculated in the process.
        /// </summary>
        /// <value>Is used.</value>
        [JsonProperty("RAn")]
        [DatabaseField]
        [FieldToken("Field_RecalculateAnalysis")]
        public bool UpdateRecalculateAnalysis
        {
            get
            {
                return this._updateRecalculateAnalysis;
            }

            set
            {
                if (this._updateRecalculateAnalysis == value)
                {
                    return;
                }

                this._updateRecalculateAnalysis = value;
                this.NotifyOfPropertyChange("UpdateRecalculateAnalysis");
            }
        }

        #endregion

        #region SaveIngredientAnalysisType

        /// <summary>
        /// Gets or sets the name of the save ingredient analysis type.
        /// </summary>
        /// <value>The name of the save type.</value>
        [JsonProperty("SIAn")]
        [DatabaseField]
        [EnumNameField("SaveIngredientAnalysisType")]
        public string SaveIngredientAnalysisTypeName
        {
            get
            {
                return this._saveIngredientAnalysisTypeName;
            }

            set
            {
                if (string.Equals(this._saveIngredientAnalysisTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._saveIngredientAnalysisTypeName = value;
                this.NotifyOfPropertyChange("SaveIngredientAnalysisType");
                this.NotifyOfPropertyChange("SaveIngredientAnalysisTypeName");
            }
        }

        /// <summary>
        /// Gets the save ingredient analysis type.
        /// </summary>
        /// <value>The save type.</value>
        [JsonIgnore]
        public BestmixIngredientSaveAs SaveIngredientAnalysisType => NorrorelEnum.GetByName<BestmixIngredientSaveAs>(this.SaveIngredientAnalysisTypeName);

        #endregion

        #region RecursiveUpdateRefreshProducts

        /// <summary>
        /// Gets or sets a value indicating whether recipes are to be reviewed for need
        /// to refresh locked version of premix ingredient.
        /// </summary>
        /// <value>Review recipes for refresh.</value>
        /// <remarks>Recipes subordinate tp the product currently being manufactured are
        /// found and reviewed for need to refresh.</remarks>
        [JsonProperty("RRP")]
        [DatabaseField]
        [FieldToken("Field_RecalculatePremixIngredientPrices")]
        public bool RecursiveUpdateRefreshProducts
        {
            get
            {
                return this._recursiveUpdateRefreshProducts;
            }

            set
            {
                if (this._recursiveUpdateRefreshProducts == value)
                {
                    return;
                }

                this._recursiveUpdateRefreshProducts = value;
                this.NotifyOfPropertyChange("RecursiveUpdateRefreshProducts");
            }
        }

        #endregion

        #region RecursiveUpdatePostProcessingConfiguration

        /// <summary>
        /// Gets or sets the post-processing configuration.
        /// </summary>
        /// <value>The post-processing configuration.</value>
        [JsonProperty("RPPCon")]
        [FieldToken("Field_PostProcessingConfiguration")]
        [DatabaseField]
        public int? RecursiveUpdatePostProcessingConfigurationId
        {
            get
            {
                return this._recursiveUpdatePostProcessingConfigurationId;
            }

            set
            {
                if (Nullable.Equals(this._recursiveUpdatePostProcessingConfigurationId, value))
                {
                    return;
                }

                this._recursiveUpdatePostProcessingConfigurationId = value;
                this.NotifyOfPropertyChange("RecursiveUpdatePostProcessingConfiguration");
                this.NotifyOfPropertyChange("RecursiveUpdatePostProcessingConfigurationId");
            }
        }

        [JsonIgnore]
        public ListConfiguration RecursiveUpdatePostProcessingConfiguration => GetListObject<ListConfiguration>(this.RecursiveUpdatePostProcessingConfigurationId, true);

        #endregion

        #region SharedLinkedTags

        /// <summary>
        /// Gets or sets the linked tags.
        /// </summary>
        /// <value>List of linked tags.</value>
        [JsonIgnore]
        public List<ListTag> SharedLinkedTags
        {
            get
            {
                return this._sharedLinkedTags;
            }

            set
            {
                // For a List this is reference equality. Adding or removing tags in the same list
                // instance never reaches this setter and raises no notification, so assign a new
                // list to refresh bound views.
                if (Equals(this._sharedLinkedTags, value))
                {
                    return;
                }

                this._sharedLinkedTags = value;
                this.NotifyOfPropertyChange("SharedLinkedTags");
            }
        }

        #endregion

        #region PostProcessingProductActivationTypeName

        /// <summary>
        /// Gets or sets the name of the post-processing product activation type.
        /// </summary>
        /// <value>The name of the activation type.</value>
        [JsonProperty("PPPAT")]
        [DatabaseField]
        [EnumNameField("PostProcessingProductActivationType")]
        public string PostProcessingProductActivationTypeName
        {
            get
            {
                return this._postProcessingProductActivationTypeName;
            }

            set
            {
                if (string.Equals(this._postProcessingProductActivationTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._postProcessingProductActivationTypeName = value;
                this.NotifyOfPropertyChange("PostProcessingProductActivationType");
                this.NotifyOfPropertyChange("PostProcessingProductActivationTypeName");
            }
        }

        /// <summary>
        /// Gets the post-processing product activation type.
        /// </summary>
        /// <value>The activation type.</value>
        [JsonIgnore]
        public BestmixProductActivationType PostProcessingProductActivationType => BestmixProductActivationType.GetByName(this.PostProcessingProductActivationTypeName);

        #endregion

        #region PostProcessingActions

        /// <summary>
        /// Gets or sets the post-processing actions.
        /// </summary>
        /// <value>The post-processing actions.</value>
        [DatabaseField]
        [JsonProperty("PPAct")]
        public PostProcessingActionSettingCollection PostProcessingActions
        {
            get
            {
                return this._postProcessingActions;
            }

            set
            {
                // Only assigning a different collection instance notifies. Editing the existing
                // collection in place does not pass through this setter.
                if (Equals(this._postProcessingActions, value))
                {
                    return;
                }

                this._postProcessingActions = value;
                this.NotifyOfPropertyChange("PostProcessingActions");
            }
        }

        #endregion

        #region ReportConfigurationId

        /// <summary>
        /// Gets or sets the report configuration identifier.
        /// </summary>
        /// <value>The identifier of the report configuration.</value>
        [JsonProperty("PPRepC")]
        [ProtectedField]
        [FieldToken("Field_ReportConfiguration")]
        [DatabaseField]
        public int? ReportConfigurationId
        {
            get
            {
                return this._reportConfigurationId;
            }

            set
            {
                if (Nullable.Equals(this._reportConfigurationId, value))
                {
                    return;
                }

                this._reportConfigurationId = value;
                this.NotifyOfPropertyChange("ReportConfiguration");
                this.NotifyOfPropertyChange("ReportConfigurationId");
            }
        }

        [JsonIgnore]
        public ListConfiguration ReportConfiguration => GetListObject<ListConfiguration>(this.ReportConfigurationId, true);

        #endregion

        #region SaveAsIngredientTemplateId

        /// <summary>
        /// Gets or sets the save as ingredient template identifier.
        /// </summary>
        /// <value>The identifier of the ingredient template.</value>
        [JsonProperty("PPIngT")]
        [ProtectedField]
        [FieldToken("Field_Template")]
        [DatabaseField]
        public int? SaveAsIngredientTemplateId
        {
            get
            {
                return this._saveAsIngredientTemplateId;
            }

            set
            {
                if (Nullable.Equals(this._saveAsIngredientTemplateId, value))
                {
                    return;
                }

                this._saveAsIngredientTemplateId = value;
                this.NotifyOfPropertyChange("SaveAsIngredientTemplate");
                this.NotifyOfPropertyChange("SaveAsIngredientTemplateId");
            }
        }

        [JsonIgnore]
        public ListIngredientTemplate SaveAsIngredientTemplate => GetListObject<ListIngredientTemplate>(this.SaveAsIngredientTemplateId, true);

        #endregion

        #region PostProcessingAnalysisModeName

        /// <summary>
        /// Gets or sets the name of the post-processing analysis mode.
        /// </summary>
        /// <value>The name of the analysis mode.</value>
        [JsonProperty("PPAnaM")]
        [EnumNameField("PostProcessingAnalysisMode")]
        [DatabaseField]
        public string PostProcessingAnalysisModeName
        {
            get
            {
                return this._postProcessingAnalysisModeName;
            }

            set
            {
                if (string.Equals(this._postProcessingAnalysisModeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._postProcessingAnalysisModeName = value;
                this.NotifyOfPropertyChange("PostProcessingAnalysisMode");
                this.NotifyOfPropertyChange("PostProcessingAnalysisModeName");
            }
        }

        /// <summary>
        /// Gets the post-processing analysis mode.
        /// </summary>
        /// <value>The analysis mode.</value>
        [JsonIgnore]
        public BestmixIngredientSaveAs PostProcessingAnalysisMode => BestmixIngredientSaveAs.GetByName(this.PostProcessingAnalysisModeName);

        #endregion

        #region PostProcessingAnalysisSiteId

        /// <summary>
        /// Gets or sets the post-processing analysis site identifier.
        /// </summary>
        /// <value>The identifier of the analysis site.</value>
        [JsonProperty("PPAnaSId")]
        [ProtectedField]
        [FieldToken("Field_Site")]
        [DatabaseField]
        public int? PostProcessingAnalysisSiteId
        {
            get
            {
                return this._postProcessingAnalysisSiteId;
            }

            set
            {
                if (Nullable.Equals(this._postProcessingAnalysisSiteId, value))
                {
                    return;
                }

                this._postProcessingAnalysisSiteId = value;
                this.NotifyOfPropertyChange("PostProcessingAnalysisSite");
                this.NotifyOfPropertyChange("PostProcessingAnalysisSiteId");
            }
        }

        [JsonIgnore]
        public ListSite PostProcessingAnalysisSite => GetListObject<ListSite>(this.PostProcessingAnalysisSiteId, true);

        #endregion

        #region PostProcessingSavePrice

        /// <summary>
        /// Gets or sets a value indicating whether post-processing will save the price.
        /// </summary>
        /// <value>Save price after post-processing.</value>
        [JsonProperty("PPSP")]
        [DatabaseField]
        public bool PostProcessingSavePrice
        {
            get
            {
                return this._postProcessingSavePrice;
            }

            set
            {
                if (this._postProcessingSavePrice == value)
                {
                    return;
                }

                this._postProcessingSavePrice = value;
                this.NotifyOfPropertyChange("PostProcessingSavePrice");
            }
        }

        #endregion

        #region PostProcessingPriceModeName

        /// <summary>
        /// Gets or sets the name of the post-processing price mode.
        /// </summary>
        /// <value>The name of the price mode.</value>
        [JsonProperty("PPPrM")]
        [EnumNameField("PostProcessingPriceMode")]
        [DatabaseField]
        public string PostProcessingPriceModeName
        {
            get
            {
                return this._postProcessingPriceModeName;
            }

            set
            {
                if (string.Equals(this._postProcessingPriceModeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._postProcessingPriceModeName = value;
                this.NotifyOfPropertyChange("PostProcessingPriceMode");
                this.NotifyOfPropertyChange("PostProcessingPriceModeName");
            }
        }

        /// <summary>
        /// Gets the post-processing price mode.
        /// </summary>
        /// <value>The price mode.</value>
        [JsonIgnore]
        public BestmixIngredientSaveAs PostProcessingPriceMode => BestmixIngredientSaveAs.GetByName(this.PostProcessingPriceModeName);

        #endregion

        #region PostProcessingPriceSiteId

        /// <summary>
        /// Gets or sets the post-processing price site identifier.
        /// </summary>
        /// <value>The identifier of the price site.</value>
        [JsonProperty("PPPrSId")]
        [ProtectedField]
        [FieldToken("Field_Site")]
        [DatabaseField]
        public int? PostProcessingPriceSiteId
        {
            get
            {
                return this._postProcessingPriceSiteId;
            }

            set
            {
                if (Nullable.Equals(this._postProcessingPriceSiteId, value))
                {
                    return;
                }

                this._postProcessingPriceSiteId = value;
                this.NotifyOfPropertyChange("PostProcessingPriceSite");
                this.NotifyOfPropertyChange("PostProcessingPriceSiteId");
            }
        }

        [JsonIgnore]
        public ListSite PostProcessingPriceSite => GetListObject<ListSite>(this.PostProcessingPriceSiteId, true);

        #endregion

        #region PostProcessingApplySettingsForAllProducts

        /// <summary>
        /// Gets or sets a value indicating whether  settings are to be applied to all
        /// products found immediately subordinate of the manufactured product.
        /// </summary>
        /// <value>applies settings.</value>
        [JsonProperty("PPASA")]
        [DatabaseField]
        public bool PostProcessingApplySettingsForAllProducts
        {
            get
            {
                return this._postProcessingApplySettingsForAllProducts;
            }

            set
            {
                if (this._postProcessingApplySettingsForAllProducts == value)
                {
                    return;
                }

                this._postProcessingApplySettingsForAllProducts = value;
                this.NotifyOfPropertyChange("PostProcessingApplySettingsForAllProducts");
            }
        }

        #endregion

        #region PostProcessingAddRecipeLinks

        /// <summary>
        /// Gets or sets a value indicating whether links are to be added to sub-products
        /// manufactured in recursive operation.
        /// </summary>
        /// <value>Add recipe links.</value>
        [JsonProperty("PPARL")]
        [DatabaseField]
        public bool PostProcessingAddRecipeLinks
        {
            get
            {
                return this._postProcessingAddRecipeLinks;
            }

            set
            {
                if (this._postProcessingAddRecipeLinks == value)
                {
                    return;
                }

                this._postProcessingAddRecipeLinks = value;
                this.NotifyOfPropertyChange("PostProcessingAddRecipeLinks");
            }
        }

        #endregion

        #region SetValidTillDateForPreviousProductVersion

        /// <summary>
        /// Gets or sets a value indicating whether the ValidTill date is to be set in
        /// previous product version.
        /// </summary>
        /// <value>Set ValidTill date in previous version.</value>
        [JsonProperty("SVTDfPPV")]
        [DatabaseField]
        public bool SetValidTillDateForPreviousProductVersion
        {
            get
            {
                return this._setValidTillDateForPreviousProductVersion;
            }

            set
            {
                if (this._setValidTillDateForPreviousProductVersion == value)
                {
                    return;
                }

                this._setValidTillDateForPreviousProductVersion = value;
                this.NotifyOfPropertyChange("SetValidTillDateForPreviousProductVersion");
            }
        }

        #endregion

        #region PostProcessingTabSettings

        /// <summary>
        /// Gets or sets the post-processing tab settings.
        /// </summary>
        /// <value>Settings related to display of tabs during post-processing.</value>
        [DatabaseField]
        [JsonProperty("PPTS")]
        public TabSettingCollection PostProcessingTabSettings
        {
            get
            {
                return this._postProcessingTabSettings;
            }

            set
            {
                // As with the actions, changes made inside the existing tab collection raise no
                // notification from here.
                if (Equals(this._postProcessingTabSettings, value))
                {
                    return;
                }

                this._postProcessingTabSettings = value;
                this.NotifyOfPropertyChange("PostProcessingTabSettings");
            }
        }

        #endregion

        #region PostProcessingMassBatch

        /// <summary>
        /// Gets or sets a value indicating whether products found in the currently
        /// manufactured recipe element are to be saved in the mass batch.
        /// </summary>
        /// <value>Save products found in recipe in dedicated mass-batch.</value>
        [JsonProperty("PPMBRSaP")]
        [DatabaseField]
        public bool PPMBRecipeSaveProducts
        {
            get
            {
                return this._pPMBRecipeSaveProducts;
            }

            set
            {
                // The recipe and sub-recipe mass-batch flags for saving, sending and labels are
                // independent booleans. No setter here changes another flag.
                if (this._pPMBRecipeSaveProducts == value)
                {
                    return;
                }

                this._pPMBRecipeSaveProducts = value;
                this.NotifyOfPropertyChange("PPMBRecipeSaveProducts");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether products found in the sub-recipe element
        /// are to be saved in the mass batch.
        /// </summary>
        /// <value>is used.</value>
        [JsonProperty("PPMBSRSaP")]
        [DatabaseField]
        public bool PPMBSubRecipeSaveProducts
        {
            get
            {
                return this._pPMBSubRecipeSaveProducts;
            }

            set
            {
                if (this._pPMBSubRecipeSaveProducts == value)
                {
                    return;
                }

                this._pPMBSubRecipeSaveProducts = value;
                this.NotifyOfPropertyChange("PPMBSubRecipeSaveProducts");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether labels are to be generated during post-processing
        /// of the mass batch element pertaining to the recipe currently handled.
        /// </summary>
        /// <value>Generate labels.</value>
        [JsonProperty("PPMBRGL")]
        [DatabaseField]
        public bool PPMBRecipeGenerateLabels
        {
            get
            {
                return this._pPMBRecipeGenerateLabels;
            }

            set
            {
                if (this._pPMBRecipeGenerateLabels == value)
                {
                    return;
                }

                this._pPMBRecipeGenerateLabels = value;
                this.NotifyOfPropertyChange("PPMBRecipeGenerateLabels");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether labels are to be generated during post-processing
        /// of the mass batch element pertaining to sub-recipes.
        /// </summary>
        /// <value>is used.</value>
        [JsonProperty("PPMBSRGL")]
        [DatabaseField]
        public bool PPMBSubRecipeGenerateLabels
        {
            get
            {
                return this._pPMBSubRecipeGenerateLabels;
            }

            set
            {
                if (this._pPMBSubRecipeGenerateLabels == value)
                {
                    return;
                }

                this._pPMBSubRecipeGenerateLabels = value;
                this.NotifyOfPropertyChange("PPMBSubRecipeGenerateLabels");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether products found in the currently
        /// manufactured recipe element are to be sent.
        /// </summary>
        /// <value>Send products found in recipe in dedicated mass-batch.</value>
        [JsonProperty("PPMBRSeP")]
        [DatabaseField]
        public bool PPMBRecipeSendProducts
        {
            get
            {
                return this._pPMBRecipeSendProducts;
            }

            set
            {
                if (this._pPMBRecipeSendProducts == value)
                {
                    return;
                }

                this._pPMBRecipeSendProducts = value;
                this.NotifyOfPropertyChange("PPMBRecipeSendProducts");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether products found in the sub-recipe element
        /// are to be sent.
        /// </summary>
        /// <value>Is Used.</value>
        [JsonProperty("PPMBSRSeP")]
        [DatabaseField]
        public bool PPMBSubRecipeSendProducts
        {
            get
            {
                return this._pPMBSubRecipeSendProducts;
            }

            set
            {
                if (this._pPMBSubRecipeSendProducts == value)
                {
                    return;
                }

                this._pPMBSubRecipeSendProducts = value;
                this.NotifyOfPropertyChange("PPMBSubRecipeSendProducts");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether  the product is to be saved as ingredient.
        /// </summary>
        /// <value>As ingredient.</value>
        [JsonProperty("PPMBSaI")]
        [DatabaseField]
        public bool PPMBSaveAsIngredient
        {
            get
            {
                return this._pPMBSaveAsIngredient;
            }

            set
            {
                if (this._pPMBSaveAsIngredient == value)
                {
                    return;
                }

                this._pPMBSaveAsIngredient = value;
                // The flag for the main product is kept separately from the sub-recipe flag,
                // PPMBSubSaveAsIngredient, and each is notified on its own.
                this.NotifyOfPropertyChange("PPMBSaveAsIngredient");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether price is to be saved with the ingredient.
        /// </summary>
        /// <value>Save price with ingredient.</value>
        [JsonProperty("PPMBSaIP")]
        [DatabaseField]
        public bool PPMBSaveAsIngredientPrice
        {
            get
            {
                return this._pPMBSaveAsIngredientPrice;
            }

            set
            {
                if (this._pPMBSaveAsIngredientPrice == value)
                {
                    return;
                }

                this._pPMBSaveAsIngredientPrice = value;
                this.NotifyOfPropertyChange("PPMBSaveAsIngredientPrice");
            }
        }

        /// <summary>
        /// Gets or sets the pricelist to be stored with the ingredient.
        /// </summary>
        /// <value>The identifier of the pricelist.</value>
        [JsonProperty("PPMBSaiPL")]
        [ProtectedField]
        [FieldToken("Field_Pricelist")]
        [DatabaseField]
        public int? PPMBSaveAsIngredientPriceListId
        {
            get
            {
                return this._pPMBSaveAsIngredientPriceListId;
            }

            set
            {
                if (Nullable.Equals(this._pPMBSaveAsIngredientPriceListId, value))
                {
                    return;
                }

                this._pPMBSaveAsIngredientPriceListId = value;
                this.NotifyOfPropertyChange("PPMBSaveAsIngredientPriceList");
                this.NotifyOfPropertyChange("PPMBSaveAsIngredientPriceListId");
            }
        }

        /// <summary>
        /// This pricelist is resolved through its identifier on every read. It is kept
        /// independently of the flag that says whether a price is saved with the ingredient at all.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist PPMBSaveAsIngredientPriceList => GetListObject<ListIngredientPricelist>(this.PPMBSaveAsIngredientPriceListId, true);

        /// <summary>
        /// Gets or sets a value indicating whether  the sub-recipe is to be saved as ingredient.
        /// </summary>
        /// <value>As ingredient.</value>
        [JsonProperty("PPMBSSaI")]
        [DatabaseField]
        public bool PPMBSubSaveAsIngredient
        {
            get
            {
                return this._pPMBSubSaveAsIngredient;
            }

            set
            {
                if (this._pPMBSubSaveAsIngredient == value)
                {
                    return;
                }

                this._pPMBSubSaveAsIngredient = value;
                this.NotifyOfPropertyChange("PPMBSubSaveAsIngredient");
            }
        }

        #endregion
    }
}
