/*
 * Models a product as a recipe-based domain object: mostly flat fields behind change-notifying
 * properties, plus read-only properties derived from them. Each setter first compares the new
 * value with the stored one and returns early when they match, so change notifications fire only
 * on real changes. Id-valued properties (template, recipe, dimension, product master) are resolved
 * on each read through GetListObject, and name-valued properties (price and analysis use options,
 * communication and approval status) through the matching GetByName. When a backing value changes,
 * its setter also raises notifications for every property derived from it. ConvertToListObject
 * flattens the product into a ListProduct, and MarkChildDomainObjectsAsSaved passes the product Id
 * on to its tags. Construction order matters: field initializers always run, but the ProductTags
 * collection is only created when InitializeAllFields runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public sealed class Product : RecipeBase, IHasHistoricalPriceData, IHasHistoricalPrice, IRepresentProduct, IParentDomainObject
    {
        /// <summary>
        /// Delegates to the bool constructor with true, so a default-constructed Product always
        /// goes through InitializeAllFields and starts with an empty, non-null ProductTags
        /// collection.
        /// </summary>
        public Product()
            : this(true)
        {
        }

        #region private fields

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add to AddedMaterialTypedIds
        /// without checking first.
        /// </summary>
        private List<NorrorelTypedId> addedMaterialTypedIds = new List<NorrorelTypedId>();
        private int templateId;
        private int? recipeId;
        private string useOptionName;
        private string analysisUseOption;
        private int? dimensionId;
        private int productMasterId;
        private bool forceSaveReadTable;
        private string communicationStatus;
        private MultiLanguageText reportRecipeVersionInformation;
        private int? formulaIngredientPricelistId;
        private double? totalPrice;
        private double? totalPriceOnProduct;
        private bool createdBySubstitution;
        private string ghsUfiCode;
        private bool isSelected;
        private bool isRounded;
        private bool activeVersionReadOnly;
        private bool isSubProduct;
        private bool isMainProduct;
        private SwingConstraints swingConstraints;
        private bool excludeFromSwing;
        private List<int> usedCompendiumRuleIds;
        private bool premix;
        private string approvalStatus;
        private bool overlayPriceDetermined;
        private bool overlayPriceChanged;
        /// <summary>
        /// Preconfigured as a text-typed value bound to the ApprovalStatus information-on-top
        /// property; its VisualValue stays unset until SetApprovalStatusOnTop copies the translated
        /// approval status into it.
        /// </summary>
        private ExtraInformationTypedValue approvalStatusOnTop = new ExtraInformationTypedValue
        {
            DataTypeName = NorrorelDataType.Text.Name,
            ValueDescriptionTokenName = FormulaTemplateInformationOnTopProperty.ApprovalStatus.TranslateToken.Name,
            InformationOnTopProperty = FormulaTemplateInformationOnTopProperty.ApprovalStatus,
        };
        /// <summary>
        /// No initializer here, so ApprovalRoleStatuses is null until something assigns a list.
        /// </summary>
        private List<ProductApprovalRoleStatus> approvalRoleStatuses;
        private List<ListTag> linkedTags = new List<ListTag>();
        private List<ListTag> originalLinkedTags = new List<ListTag>();
        private string labelCode;
        private int? labelLanguageId;
        private ProductTagCollection productTags;
        private ProductPackagingSetInfo packagingSetInfo = new ProductPackagingSetInfo();
        private PackagingValueCollection packagingValues = new PackagingValueCollection();
        private PackagingSetPropertyValueCollection packagingSetPropertyValues = new PackagingSetPropertyValueCollection();
        private bool setValidTillDateForPreviousProductVersion;
        /// <summary>
        /// Starts at false rather than null, so a new product reports false; null is reached only
        /// by an explicit assignment.
        /// </summary>
        private bool? ignoreIngredientRehydrationFactor = false;

        #endregion private fields

        /// <summary>
        /// Field initializers run before this body in either case, so the lists, packaging
        /// collections and approvalStatusOnTop always exist; passing false skips both the base
        /// initialization and the ProductTags allocation, leaving ProductTags null until assigned.
        /// </summary>
        public Product(bool initializeAllFields)
        {
            if (initializeAllFields)
            {
                this.InitializeAllFields();
            }
        }

        /// <summary>
        /// The base initialization runs first and ProductTags is then replaced with a new empty
        /// collection, so calling this on a populated product discards its existing tags.
        /// </summary>
        public override void InitializeAllFields()
        {
            base.InitializeAllFields();

            this.ProductTags = new ProductTagCollection();
        }

        #region OverwritableObject

        /// <summary>
        /// The key is built from folder, site, customer and animal type, so changing any one of
        /// those four ids yields a different key.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(this.FolderId, this.SiteId, this.CustomerId, this.AnimalTypeId);
        
        [JsonIgnore]
        public override string VersionDisplayValue
        {
            get
            {
                // Version 0 yields null and no version text; for example, Version 3 yields "- "
                // plus the translated version label, then " 3 " with a trailing space.
                return Version != 0 ?
                    $"- {NorrorelTranslateToken.Field_Version.TokenTranslatedValue} {this.Version} " :
                    null;
            }
        }

        [OverviewField(16)]
        [FieldToken(nameof(BestmixToken.UiLabel_Active))]
        public override bool ActiveVersion
        {
            get
            {
                return base.ActiveVersion;
            }
            set
            {
                // Returning early on an equal value means the base setter, and whatever it does on
                // change, runs only when the flag actually flips.
                if (this.ActiveVersion == value)
                {
                    return;
                }

                base.ActiveVersion = value;
            }
        }

        #endregion OverwritableObject

        #region BestmixFormula overrides

        /// <summary>
        /// Every product reports a fixed composition, whatever its subtype or contents.
        /// </summary>
        [JsonIgnore]
        public override bool HasFixedComposition => true;

        [RequiredField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Template))]
        public override int TemplateId
        {
            get => this.templateId;
            set
            {
                if (this.templateId == value)
                {
                    return;
                }

                this.templateId = value;

                // ProductMasterTemplate and FormulaTemplate are both looked up from templateId, so
                // both are notified before the property itself.
                this.NotifyOfPropertyChange(nameof(this.ProductMasterTemplate));
                this.NotifyOfPropertyChange(nameof(this.FormulaTemplate));
                this.NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Aliases ProductMasterTemplate, so both properties always return the same list object for
        /// the current TemplateId.
        /// </summary>
        [JsonIgnore]
        public override IListFormulaTemplate FormulaTemplate => this.ProductMasterTemplate;

        /// <summary>
        /// Only the PercentualRecipe subtype shows the percentual label; any other subtype name,
        /// including null, shows the absolute label.
        /// </summary>
        [JsonIgnore]
        public override string DomainSubTypeShort => this.DomainSubTypeName != BestmixRecipeSubType.PercentualRecipe.Name ? BestmixToken.UiLabel_Absolute.TokenTranslatedValue : BestmixToken.UiLabel_Percentual.TokenTranslatedValue;

        #endregion BestmixFormula overrides

        #region ProductMaster Template

        [JsonIgnore]
        [OverviewField(15, "DescriptionOrNoDescription" )]
        [FieldToken(nameof(BestmixToken.Field_Template))]
        public override ListProductMasterTemplate ProductMasterTemplate =>
            this.GetListObject<ListProductMasterTemplate>(this.TemplateId);

        public override NorrorelTypedId GetTemplateTypedId()
        {
            // Pairs the ProductMasterTemplate domain type with TemplateId, so the typed id follows
            // the template without a separate field.
            return NorrorelTypedId.Create(BestmixDomainType.ProductMasterTemplate, this.TemplateId);
        }

        #endregion ProductMaster Template

        #region Recipe

        [ProtectedField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Recipe))]
        [AlwaysAvailableField]
        public int? RecipeId
        {
            get => this.recipeId;
            set
            {
                if (this.recipeId == value)
                {
                    return;
                }

                this.recipeId = value;

                // Recipe and both report-version properties read through recipeId, so all three
                // are notified when it changes.
                this.NotifyOfPropertyChange(nameof(this.Recipe));
                this.NotifyOfPropertyChange(nameof(this.ReportRecipeVersion));
                this.NotifyOfPropertyChange(nameof(this.ReportRecipeVersionInformation));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Recipe))]
        public ListRecipe Recipe => this.GetListObject<ListRecipe>(this.RecipeId);

        #endregion Recipe

        #region UsePriceOption

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_UsePrice))]
        public string UsePriceOptionName
        {
            get => this.useOptionName;
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // null-to-null assignments notify nothing and casing differences count as changes.
                if (string.Equals(this.useOptionName, value))
                {
                    return;
                }

                this.useOptionName = value;

                this.NotifyOfPropertyChange(nameof(this.UsePriceOption));
                // HasHistoricalPrice is derived from this name, so it must be notified together
                // with UsePriceOption.
                this.NotifyOfPropertyChange(nameof(this.HasHistoricalPrice));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_UsePrice))]
        public BestmixProductMasterUseOption UsePriceOption => BestmixProductMasterUseOption.GetByName(this.UsePriceOptionName);

        [JsonIgnore]
        public override bool HasHistoricalPrice => this.UsePriceOptionName == BestmixProductMasterUseOption.Historical.Name;

        #endregion UsePriceOption

        #region UseAnalysisOption

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_UseAnalysis))]
        public override string UseAnalysisOptionName
        {
            get => this.analysisUseOption;
            set
            {
                if (string.Equals(this.analysisUseOption, value))
                {
                    return;
                }

                this.analysisUseOption = value;

                // Only UseAnalysisOption depends on this name, so unlike the price option there is
                // no second derived property to notify.
                this.NotifyOfPropertyChange(nameof(this.UseAnalysisOption));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_UseAnalysis))]
        public BestmixProductMasterUseOption UseAnalysisOption => BestmixProductMasterUseOption.GetByName(this.UseAnalysisOptionName);

        #endregion UseAnalysisOption

        #region Dimension

        [ProtectedField]
        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_Dimension))]
        public int? DimensionId
        {
            get => this.dimensionId;
            set
            {
                if (this.dimensionId == value)
                {
                    return;
                }

                this.dimensionId = value;

                // Dimension is resolved from dimensionId, so it is notified before the id property
                // itself.
                this.NotifyOfPropertyChange(nameof(this.Dimension));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_Dimension))]
        public ListDimension Dimension => this.GetListObject<ListDimension>(this.DimensionId);

        #endregion Dimension

        #region ProductMaster

        [RequiredField]
        [ProtectedField]
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_ProductMaster))]
        public override int ProductMasterId
        {
            get => this.productMasterId;
            set
            {
                if (this.productMasterId == value)
                {
                    return;
                }

                this.productMasterId = value;

                this.NotifyOfPropertyChange(nameof(this.ProductMaster));
                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Field_ProductMaster))]
        public ListProductMaster ProductMaster => this.GetListObject<ListProductMaster>(this.ProductMasterId);

        #endregion ProductMaster

        #region CommunicationStatus

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Navigation_CommunicationStatus))]
        [AlwaysAvailableField]
        [EnumNameField(nameof(CommunicationStatus))]
        public string CommunicationStatusName
        {
            get => this.communicationStatus;
            set
            {
                if (string.Equals(this.communicationStatus, value))
                {
                    return;
                }

                this.communicationStatus = value;
                // Both the typed status and its report text derive from this name; this setter
                // names itself explicitly in the final notification rather than using the
                // parameterless form.
                this.NotifyOfPropertyChange(nameof(this.CommunicationStatus));
                this.NotifyOfPropertyChange(nameof(this.ReportCommunicationStatus));
                this.NotifyOfPropertyChange(nameof(CommunicationStatusName));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Navigation_CommunicationStatus))]
        [OverviewField(22)]
        public BestmixProductCommunicationStatus CommunicationStatus => BestmixProductCommunicationStatus.GetByName(this.CommunicationStatusName);

        [JsonIgnore]
        public string ReportCommunicationStatus => this.CommunicationStatus?.DisplayValue ?? BestmixProductCommunicationStatus.NotSent.DisplayValue;

        #endregion

        #region Report recipe version

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(nameof(BestmixApplicationSettingKey.UseRecipeVersions))]
        public int? ReportRecipeVersion => this.Recipe?.DisplayVersion;

        [JsonIgnore]
        [ReportPropertyApplicationSettingKey(nameof(BestmixApplicationSettingKey.UseRecipeVersions))]
        public MultiLanguageText ReportRecipeVersionInformation => this.PostProcessingReportRecipeVersionInformation ?? new MultiLanguageText(this.Recipe?.VersionInformation);

        /// <summary>
        /// Setting this back to null makes ReportRecipeVersionInformation fall back to the
        /// recipe-derived text, which is why the setter notifies that property.
        /// </summary>
        public MultiLanguageText PostProcessingReportRecipeVersionInformation
        {
            get => this.reportRecipeVersionInformation;
            set
            {
                if (this.reportRecipeVersionInformation == value)
                {
                    return;
                }

                this.reportRecipeVersionInformation = value;

                this.NotifyOfPropertyChange(nameof(this.ReportRecipeVersionInformation));
                this.NotifyOfPropertyChange();
            }
        }

        #endregion

        #region Price

        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken(nameof(BestmixToken.Field_Pricelist))]
        public override int? FormulaIngredientPricelistId
        {
            get => this.formulaIngredientPricelistId;
            set
            {
                if (this.formulaIngredientPricelistId == value)
                {
                    return;
                }

                this.formulaIngredientPricelistId = value;

                this.NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        public double? TotalPrice
        {
            get => this.totalPrice;
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus any number as
                // different, so clearing a price raises a notification but repeating null does
                // not.
                if (Nullable.Equals(this.totalPrice, value))
                {
                    return;
                }

                this.totalPrice = value;

                this.NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        public double? TotalPriceOnProduct
        {
            get => this.totalPriceOnProduct;
            set
            {
                // Uses the same null-aware comparison as TotalPrice; only this price carries
                // AlwaysAvailableField, and only this one is copied by ConvertToListObject.
                if (Nullable.Equals(this.totalPriceOnProduct, value))
                {
                    return;
                }

                this.totalPriceOnProduct = value;

                this.NotifyOfPropertyChange();
            }
        }

        #endregion

        [DatabaseField]
        public bool CreatedBySubstitution
        {
            get => this.createdBySubstitution;
            set
            {
                if (this.createdBySubstitution == value)
                {
                    return;
                }

                this.createdBySubstitution = value;

                this.NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        public string GhsUfiCode
        {
            get => this.ghsUfiCode;
            set
            {
                if (string.Equals(this.ghsUfiCode, value))
                {
                    return;
                }

                this.ghsUfiCode = value;

                this.NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// IsSelected and the flags after it carry no DatabaseField attribute, unlike
        /// CreatedBySubstitution and GhsUfiCode above.
        /// </summary>
        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                if (this.isSelected == value)
                {
                    return;
                }

                this.isSelected = value;

                this.NotifyOfPropertyChange();
            }
        }

        public bool IsRounded
        {
            get => this.isRounded;
            set
            {
                if (this.isRounded == value)
                {
                    return;
                }

                this.isRounded = value;

                this.NotifyOfPropertyChange();
            }
        }

        public bool ActiveVersionReadOnly
        {
            get => this.activeVersionReadOnly;
            set
            {
                if (this.activeVersionReadOnly == value)
                {
                    return;
                }

                this.activeVersionReadOnly = value;

                this.NotifyOfPropertyChange();
            }
        }

        public bool IsSubProduct
        {
            get => this.isSubProduct;
            set
            {
                if (this.isSubProduct == value)
                {
                    return;
                }

                this.isSubProduct = value;

                this.NotifyOfPropertyChange();
            }
        }

        public bool IsMainProduct
        {
            get => this.isMainProduct;
            set
            {
                if (this.isMainProduct == value)
                {
                    return;
                }

                this.isMainProduct = value;

                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public NorrorelImage ProductImage => BestmixImage.Product;

        [JsonIgnore]
        public List<NorrorelTypedId> AddedMaterialTypedIds
        {
            get => this.addedMaterialTypedIds;
            set
            {
                // List does not override Equals, so this is a reference check: assigning a
                // different list with the same contents still notifies, while changing the current
                // list in place notifies nothing.
                if (Equals(this.addedMaterialTypedIds, value))
                {
                    return;
                }

                this.addedMaterialTypedIds = value;

                this.NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [RefMapIgnore]
        public override SwingConstraints SwingConstraints
        {
            get => this.swingConstraints;
            set
            {
                // The static Equals returns early for the same instance or for two nulls; any
                // other comparison depends on SwingConstraints' own Equals.
                if (Equals(this.swingConstraints, value))
                {
                    return;
                }

                this.swingConstraints = value;

                this.NotifyOfPropertyChange();
            }
        }


        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_ExcludeFromSwing))]
        public bool ExcludeFromSwing
        {
            get => this.excludeFromSwing;
            set
            {
                if (this.excludeFromSwing == value)
                {
                    return;
                }

                this.excludeFromSwing = value;

                this.NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public bool IsPostProcessed => this.Id < 0;

        /// <summary>
        /// Has no initializer, so it is null until assigned; like the other list properties, it
        /// compares by reference and ignores in-place edits.
        /// </summary>
        public List<int> UsedCompendiumRuleIds
        {
            get => this.usedCompendiumRuleIds;
            set
            {
                if (Equals(this.usedCompendiumRuleIds, value))
                {
                    return;
                }

                this.usedCompendiumRuleIds = value;

                this.NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [AlwaysAvailableField]
        public override bool Premix
        {
            get => this.premix;
            set
            {
                if (this.premix == value)
                {
                    return;
                }

                this.premix = value;

                this.NotifyOfPropertyChange();
            }
        }

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Navigation_ApprovalStatus))]
        [AlwaysAvailableField]
        [EnumNameField(nameof(ApprovalStatus))]
        public string ApprovalStatusName
        {
            get => this.approvalStatus;
            set
            {
                if (string.Equals(this.approvalStatus, value))
                {
                    return;
                }

                this.approvalStatus = value;

                // ApprovalStatusOnTop is not refreshed here; SetApprovalStatusOnTop must be called
                // after a status change for the on-top display to match.
                this.NotifyOfPropertyChange(nameof(this.ApprovalStatus));
                this.NotifyOfPropertyChange(nameof(this.ApprovalStatusName));
            }
        }

        [JsonIgnore]
        [FieldToken(nameof(BestmixToken.Navigation_ApprovalStatus))]
        public BestmixApprovalStatus ApprovalStatus => BestmixApprovalStatus.GetByName(this.ApprovalStatusName);

        /// <summary>
        /// CustomerId -1 drops the customer segment; for example, code "P1", site code "S1",
        /// customer -1 and description "Feed" give "P1_S1_Feed", and a null Site gives "P1__Feed"
        /// because null concatenates as empty.
        /// </summary>
        [JsonIgnore]
        public string DisplayProductDetails => this.Code + "_" + this.Site?.Code + (this.CustomerId == -1 ? "" : "_" + this.Customer?.Code) + "_" + this.DescriptionOrNoDescription;

        /// <summary>
        /// Same customer rule as DisplayProductDetails: with CustomerId -1 the output ends after
        /// the translated site label and site description; otherwise " - ", the customer label and
        /// the customer description are appended.
        /// </summary>
        [JsonIgnore]
        public string DisplayProductReportConfig =>
            this.Code +
            " - " +
            this.DescriptionOrNoDescription +
            " - " +
            $"{BestmixToken.Field_Site.TokenTranslatedValue} {this.Site?.DescriptionOrNoDescription}" +
            (CustomerId != -1 ? $" - {BestmixToken.Field_Customer.TokenTranslatedValue} {Customer?.DescriptionOrNoDescription}" : "");
        /// <summary>
        /// OverlayPriceDetermined and OverlayPriceChanged carry no DatabaseField attribute.
        /// </summary>
        public bool OverlayPriceDetermined
        {
            get => this.overlayPriceDetermined;
            set
            {
                if (this.overlayPriceDetermined == value)
                {
                    return;
                }

                this.overlayPriceDetermined = value;

                this.NotifyOfPropertyChange(nameof(this.OverlayPriceDetermined));
            }
        }

        public bool OverlayPriceChanged
        {
            get => this.overlayPriceChanged;
            set
            {
                if (this.overlayPriceChanged == value)
                {
                    return;
                }

                this.overlayPriceChanged = value;

                this.NotifyOfPropertyChange(nameof(this.OverlayPriceChanged));
            }
        }

        /// <summary>
        /// Builds a new ListProduct from a fixed set of fields, and the multi-language texts are
        /// converted with GetDto only when non-null. TotalPrice, tags, packaging, approval role
        /// statuses and swing data are not carried over, so a field that must appear in lists has
        /// to be added here by hand.
        /// </summary>
        public override IListObject ConvertToListObject()
        {
            return new ListProduct
            {
                Id = this.Id,
                Code = this.Code,
                Description = this.Description?.GetDto(),
                ExtendedDescription = this.ExtendedDescription?.GetDto(),
                FolderId = this.FolderId,
                CreatedBy = this.CreatedBy,
                CreatedOn = this.CreatedOn,
                ModifiedBy = this.ModifiedBy,
                ModifiedOn = this.ModifiedOn,
                DomainSubTypeName = this.DomainSubTypeName,
                CustomerId = this.CustomerId,
                ReportCustomerId = this.ReportCustomerId,
                SiteId = this.SiteId,
                Version = this.Version,
                ProductMasterId = this.ProductMasterId,
                TemplateId = this.TemplateId,
                VersionInformation = this.VersionInformation?.GetDto(),
                ActiveVersion = this.ActiveVersion,
                LocationCode = this.LocationCode,
                AnimalGroupCode = this.AnimalGroupCode,
                AnimalTypeId = this.AnimalTypeId,
                FormulaIngredientPricelistId = this.FormulaIngredientPricelistId,
                BatchWeight = this.BatchWeight,
                ReferenceNutrientId = this.ReferenceNutrientId,
                ReferenceNutrientValue = this.ReferenceNutrientValue,
                OptimizeMinPricePerRefNutr = this.OptimizeMinPricePerRefNutr,
                Premix = this.Premix,
                ModelAnimalGroupName = this.ModelAnimalGroupName,
                Sequence = this.Sequence,
                OverlayPrice = this.OverlayPrice,
                AddedCost = this.AddedCost,
                ProductionCost = this.ProductionCost,
                Margin = this.Margin,
                InclusionRate = this.InclusionRate,
                CurrencyId = this.CurrencyId,
                AutocorrectHighestAmount = this.AutocorrectHighestAmount,
                EvaporationMethodName = this.EvaporationMethodName,
                Evaporation = this.Evaporation,
                EvaporationTill = this.EvaporationTill,
                FormulaEvaporationFactor = this.EvaporationFactor,
                ValidFrom = this.ValidFrom,
                ValidTill = this.ValidTill,
                CommunicationStatusName = this.CommunicationStatusName,
                BlockedRecipe = this.BlockedRecipe,
                BlockedBySecurity = this.BlockedBySecurity,
                ArticleId = this.ArticleId,
                ApprovalStatusName = this.ApprovalStatusName,
                RecipeId = this.RecipeId,
                UsePriceOptionName = this.UsePriceOptionName,
                UseAnalysisOptionName = this.UseAnalysisOptionName,
                TotalPriceOnProduct = this.TotalPriceOnProduct,
                HasPushPullData = this.HasPushPullData,
                StatusId = this.StatusId,
                AllergenPortionId = this.AllergenPortionId,
                Scrap = this.Scrap,
            };
        }

        /// <summary>
        /// Excluded from JSON, so a deserialized product keeps the preconfigured instance from the
        /// field initializer rather than a serialized one.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ApprovalStatusOnTop
        {
            get => this.approvalStatusOnTop;
            set
            {
                if (Equals(this.approvalStatusOnTop, value))
                {
                    return;
                }

                this.approvalStatusOnTop = value;

                this.NotifyOfPropertyChange(nameof(this.ApprovalStatusOnTop));
            }
        }

        public void SetApprovalStatusOnTop()
        {
            // Changes the existing instance in place, so no ApprovalStatusOnTop change
            // notification is raised; a null ApprovalStatus sets VisualValue to null.
            this.ApprovalStatusOnTop.VisualValue = this.ApprovalStatus?.TranslateToken.TokenTranslatedValue;
        }

        [IgnoreWhenDiffPatching]
        public List<ProductApprovalRoleStatus> ApprovalRoleStatuses
        {
            get => this.approvalRoleStatuses;
            set
            {
                if (Equals(this.approvalRoleStatuses, value))
                {
                    return;
                }

                this.approvalRoleStatuses = value;

                this.NotifyOfPropertyChange(nameof(this.ApprovalRoleStatuses));
            }
        }

        /// <summary>
        /// Marked NonDatabaseField, as is LabelLanguageId; both are compared before storing, so
        /// repeated equal values notify nothing.
        /// </summary>
        [NonDatabaseField]
        public string LabelCode
        {
            get => this.labelCode;
            set
            {
                if (string.Equals(this.labelCode, value))
                {
                    return;
                }

                this.labelCode = value;

                this.NotifyOfPropertyChange(nameof(this.LabelCode));
            }
        }

        [NonDatabaseField]
        public int? LabelLanguageId
        {
            get => this.labelLanguageId;
            set
            {
                if (this.labelLanguageId == value)
                {
                    return;
                }

                this.labelLanguageId = value;

                this.NotifyOfPropertyChange(nameof(this.LabelLanguageId));
            }
        }

        /// <summary>
        /// Every Product reports true, overriding whatever the base class returns.
        /// </summary>
        [JsonIgnore]
        public override bool IsProduct => true;

        [DatabaseField]
        [RefMapIgnore]
        [RowModelIgnore]
        public ProductTagCollection ProductTags
        {
            // Null when the product was built with initializeAllFields false and
            // InitializeAllFields was never called; MarkChildDomainObjectsAsSaved allows for that
            // case.
            get => this.productTags;
            set
            {
                if (Equals(this.productTags, value))
                {
                    return;
                }

                this.productTags = value;

                this.NotifyOfPropertyChange(nameof(this.ProductTags));
            }
        }

        public List<ListTag> LinkedTags
        {
            get => this.linkedTags;
            set
            {
                if (Equals(this.linkedTags, value))
                {
                    return;
                }

                this.linkedTags = value;

                // LinkedTagCodes is derived from this list, so replacing the list notifies it too;
                // adding or removing tags in place notifies neither property.
                this.NotifyOfPropertyChange(nameof(this.LinkedTagCodes));
                this.NotifyOfPropertyChange(nameof(this.LinkedTags));
            }
        }

        [JsonIgnore]
        public List<string> LinkedTagCodes => this.LinkedTags
            .Select(x => x.Code)
            .OrderBy(x => x).ToList();

        /// <summary>
        /// Starts as its own empty list and is never updated from LinkedTags by code here; callers
        /// keep the two lists in step themselves.
        /// </summary>
        public List<ListTag> OriginalLinkedTags
        {
            get => this.originalLinkedTags;
            set
            {
                if (Equals(this.originalLinkedTags, value))
                {
                    return;
                }

                this.originalLinkedTags = value;

                this.NotifyOfPropertyChange(nameof(this.OriginalLinkedTags));
            }
        }

        public void MarkChildDomainObjectsAsSaved()
        {
            // A product constructed without full initialization has no tag collection, so there is
            // nothing to mark.
            if (this.ProductTags == null)
            {
                return;
            }

            foreach (var productTag in this.ProductTags)
            {
                // Each tag receives the product's current Id, so this must run after the product's
                // Id has been assigned on save.
                productTag.MarkAsSaved(this.Id);
            }
        }

        /// <summary>
        /// Intentionally a no-op: product tags keep whatever state they have.
        /// </summary>
        public void MarkChildDomainObjectsAsNew() { }

        /// <summary>
        /// Excluded from JSON, so this flag is lost on serialization and a deserialized product
        /// starts with false.
        /// </summary>
        [JsonIgnore]
        public bool ForceSaveReadTable
        {
            get => this.forceSaveReadTable;
            set
            {
                if (this.forceSaveReadTable == value)
                {
                    return;
                }

                this.forceSaveReadTable = value;

                this.NotifyOfPropertyChange(nameof(this.ForceSaveReadTable));
            }
        }

        /// <summary>
        /// Also excluded from JSON, so the flag lives only in the instance that set it.
        /// </summary>
        [JsonIgnore]
        public bool SetValidTillDateForPreviousProductVersion
        {
            get => this.setValidTillDateForPreviousProductVersion;
            set
            {
                if (this.setValidTillDateForPreviousProductVersion == value)
                {
                    return;
                }

                this.setValidTillDateForPreviousProductVersion = value;

                this.NotifyOfPropertyChange(nameof(this.SetValidTillDateForPreviousProductVersion));
            }
        }

        [JsonIgnore]
        [ReportDataSourceCategory("SubProducts")]
        public List<ReportSubFormula> ReportSubProducts => this.ReportData.ReportSubFormulas;

        [JsonIgnore]
        [ReportDataSourceCategory("Parameters")]
        public List<ProductProductionProperty> ReportProductProductionProperties => this.ReportData.ReportProductProductionProperties;

        [JsonIgnore]
        public override IngoingNutrientConstraintCollection IngoingNutrientConstraints => new IngoingNutrientConstraintCollection();

        [DatabaseField]
        [RefMapIgnore]
        public ProductPackagingSetInfo PackagingSetInfo
        {
            // Created by the field initializer whatever the constructor argument, so it is
            // non-null unless null is assigned explicitly.
            get => this.packagingSetInfo;
            set
            {
                if (Equals(this.packagingSetInfo, value))
                {
                    return;
                }

                this.packagingSetInfo = value;

                this.NotifyOfPropertyChange(nameof(this.PackagingSetInfo));
            }
        }

        [DatabaseField]
        [RefMapId(232)]
        public PackagingValueCollection Packaging
        {
            // The backing collection is created by its field initializer, so Packaging is non-null
            // on every new product; replacement compares by Equals, and in-place edits raise no
            // notification.
            get => this.packagingValues;
            set
            {
                if (Equals(this.packagingValues, value))
                {
                    return;
                }

                this.packagingValues = value;

                this.NotifyOfPropertyChange(nameof(this.Packaging));
            }
        }

        [DatabaseField]
        [RefMapId(235)]
        public PackagingSetPropertyValueCollection PackagingSetPropertyValues
        {
            // Follows the same pattern as Packaging: initialized by its field initializer, with
            // early return when the same collection is assigned again.
            get => this.packagingSetPropertyValues;
            set
            {
                if (Equals(this.packagingSetPropertyValues, value))
                {
                    return;
                }

                this.packagingSetPropertyValues = value;

                this.NotifyOfPropertyChange(nameof(this.PackagingSetPropertyValues));
            }
        }

        [DatabaseField]
        [FieldToken(nameof(BestmixToken.Field_IgnoreIngredientRehydrationFactor))]
        public override bool? IgnoreIngredientRehydrationFactor
        {
            get => this.ignoreIngredientRehydrationFactor;
            set
            {
                // The lifted == treats two nulls as equal, while null versus false counts as a
                // change, so moving from the initial false to null does raise a notification.
                if (this.ignoreIngredientRehydrationFactor == value)
                {
                    return;
                }

                this.ignoreIngredientRehydrationFactor = value;

                this.NotifyOfPropertyChange(nameof(this.IgnoreIngredientRehydrationFactor));
            }
        }
    }
}
