/*
 * Holds one recipe's row in a batch label-assignment selection and works out whether a label
 * setting can be assigned to it. The second constructor takes its code, descriptions, site and
 * customer from one of three sources: only the label setting value when there is an error, an
 * existing product master looked up by id, or a new product master object. Each setter raises
 * change notifications for the computed properties that read it. ToolTip and Image turn those
 * values into one status, checked in a fixed order. Existing label settings are given default
 * values first, so the duplicate check compares complete values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingAssignLabelSelectionRow : OverwritableObjectWithListObjects, IComparable, IHasExtraLanguages, IHasServings
    {
        public BatchProcessingAssignLabelSelectionRow()
        {
        }

        /// <summary>
        /// The branches are checked in order, and Error wins. An error row copies only code,
        /// description, site and customer from labelSettingValue. A row with no new product master
        /// must carry dto.ProductMasterId; otherwise the new product master supplies the values.
        /// The label definition, sets, languages and servings are copied in every case.
        /// </summary>
        public BatchProcessingAssignLabelSelectionRow(BatchProcessingAssignLabelSelectionDto dto, RecipeLabelSettingsValue labelSettingValue, Dictionary<int, LabelDefinition> labelDefinitionsById)
        {
            RecipeId = dto.RecipeId;
            NewProductMaster = dto.NewProductMaster;
            Error = dto.Error;
            ProductMasterStatus = dto.ProductMasterStatus;

            if (Error != null)
            {
                // A helper object only for error
                Code = labelSettingValue.Code;
                Description = labelSettingValue.Description;
                SiteId = labelSettingValue.SiteId;
                CustomerId = labelSettingValue.CustomerId;
            }
            else if (NewProductMaster == null)
            {
                // This must be assigned before InitializeExistingLabelSettings and the lookups
                // below, because ProductMaster resolves from ProductMasterId. If it were set
                // later, ProductMaster?.Code would be null there. If dto.ProductMasterId is null,
                // .Value throws InvalidOperationException.
                ProductMasterId = dto.ProductMasterId!.Value;

                if (dto.RecipeLabelSettingsJson.IsNotNullOrEmpty())
                {
                    // This fills blank Code, SiteId and CustomerId on the dto's values in place,
                    // taking them from ProductMaster (false selects the existing master). The
                    // filled collection is then stored, so LabelSettingExists compares against
                    // complete values.
                    InitializeExistingLabelSettings(dto.RecipeLabelSettingsJson, false);
                    ExistingLabelSettingsValues = dto.RecipeLabelSettingsJson;
                }

                // ?? only tests for null, so an empty-string code from the label setting is kept
                // rather than replaced by the product master's code.
                Code = labelSettingValue.Code ?? ProductMaster?.Code;
                // The label setting's description is used only when it is non-null and not empty;
                // otherwise a new MultiLanguageText is built from the product master description.
                // ProductMasterDescription is kept separately so OverrideDescription can compare
                // the two.
                Description = (labelSettingValue.Description != null) && !labelSettingValue.Description.IsEmpty() ? labelSettingValue.Description : new MultiLanguageText(ProductMaster?.Description);
                ProductMasterDescription = new MultiLanguageText(ProductMaster?.Description);
                ExtendedDescription = (labelSettingValue.ExtendedDescription != null) && !labelSettingValue.ExtendedDescription.IsEmpty() ? labelSettingValue.ExtendedDescription : new MultiLanguageText(ProductMaster?.ExtendedDescription);
                ProductMasterExtendedDescription = new MultiLanguageText(ProductMaster?.ExtendedDescription);
                SiteId = labelSettingValue.SiteId ?? ProductMaster?.SiteId;
                CustomerId = labelSettingValue.CustomerId ?? ProductMaster?.CustomerId;
            }
            else if (NewProductMaster != null)
            {
                // The same Description and ExtendedDescription instances of the new product master
                // are assigned to both the row value and the product-master value.
                Code = NewProductMaster.Code;
                Description = NewProductMaster.Description;
                ProductMasterDescription = NewProductMaster.Description;
                ExtendedDescription = NewProductMaster.ExtendedDescription;
                ProductMasterExtendedDescription = NewProductMaster.ExtendedDescription;
                SiteId = NewProductMaster.SiteId;
                CustomerId = NewProductMaster.CustomerId;

                // true makes InitializeExistingLabelSettings take its defaults from
                // NewProductMaster instead of the looked-up ProductMaster.
                if (NewProductMaster.RecipeLabelSettings.IsNotNullOrEmpty())
                {
                    InitializeExistingLabelSettings(NewProductMaster.RecipeLabelSettings, true);
                    ExistingLabelSettingsValues = NewProductMaster.RecipeLabelSettings;
                }
            }

            // Set label setting value on screen etc.
            FolderId = labelSettingValue.FolderId;
            // This is assigned before the dictionary lookup below, so TryGetValue uses the label
            // setting's definition id.
            LabelDefinitionId = labelSettingValue.LabelDefinitionId;
            DeclarationSetId = labelSettingValue.DeclarationSetId;
            AlternativeSetId = labelSettingValue.AlternativeSetId;
            Language1Id = labelSettingValue.Language1Id;
            ExtraLanguageIds = labelSettingValue.ExtraLanguageIds;
            ServingIds = labelSettingValue.ServingIds;

            // If the id is not in the dictionary, both LabelDefinition set ids stay null. Display
            // values then come only from the explicit set ids, and GetToolTip reports
            // RequiredValue when DeclarationSetId is also null.
            if (labelDefinitionsById.TryGetValue(LabelDefinitionId, out var labelDefinition))
            {
                LabelDefinitionDeclarationSetId = labelDefinition.DeclarationSetId;
                LabelDefinitionAlternativeSetId = labelDefinition.AlternativeSetId;
            }

            // When true, DisplayAlternativeSetId no longer falls back to the label definition's
            // alternative set.
            AlternativeSetIsCleared = labelSettingValue.AlternativeSetIsCleared;
        }

        #region Properties

        /// <summary>
        /// The string.Equals guard suppresses notifications when the value is unchanged. Code feeds
        /// DomainKey, ToolTip, Image and LabelSettingExists, so those are re-raised before Code
        /// itself.
        /// </summary>
        public string? Code
        {
            get => code;

            set
            {
                if (string.Equals(code, value))
                {
                    return;
                }

                code = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(LabelSettingExists));
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public MultiLanguageText? Description
        {
            get => description;

            set
            {
                if (description == value)
                {
                    return;
                }

                description = value;

                // OverrideDescription compares this value with ProductMasterDescription, so it is
                // re-raised here and in that setter.
                NotifyOfPropertyChange(nameof(OverrideDescription));
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public MultiLanguageText? ExtendedDescription
        {
            get => extendedDescription;

            set
            {
                if (extendedDescription == value)
                {
                    return;
                }

                extendedDescription = value;

                NotifyOfPropertyChange(nameof(OverrideExtendedDescription));
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public MultiLanguageText? ProductMasterDescription
        {
            get => productMasterDescription;

            set
            {
                if (productMasterDescription == value)
                {
                    return;
                }

                productMasterDescription = value;

                NotifyOfPropertyChange(nameof(OverrideDescription));
                NotifyOfPropertyChange(nameof(ProductMasterDescription));
            }
        }

        [JsonIgnore]
        public bool OverrideDescription
        {
            // If ProductMasterDescription is null, ?. yields null, and null == false is false. A
            // row without a product-master description therefore never reports an override.
            get => ProductMasterDescription?.Equals(Description) == false;
        }

        public MultiLanguageText? ProductMasterExtendedDescription
        {
            get => productMasterExtendedDescription;

            set
            {
                if (productMasterExtendedDescription == value)
                {
                    return;
                }

                productMasterExtendedDescription = value;

                NotifyOfPropertyChange(nameof(OverrideExtendedDescription));
                NotifyOfPropertyChange(nameof(ProductMasterExtendedDescription));
            }
        }

        [JsonIgnore]
        public bool OverrideExtendedDescription
        {
            // Same rule as OverrideDescription: a null ProductMasterExtendedDescription gives
            // false.
            get => ProductMasterExtendedDescription?.Equals(ExtendedDescription) == false;
        }

        public int RecipeId
        {
            get => recipeId;

            set
            {
                if (recipeId == value)
                {
                    return;
                }

                recipeId = value;

                NotifyOfPropertyChange(nameof(Recipe));
                NotifyOfPropertyChange(nameof(RecipeId));
            }
        }

        [JsonIgnore]
        public ListRecipe Recipe
        {
            // Recipe is resolved from RecipeId on each read and not stored, so it follows RecipeId
            // changes.
            get => GetListObject<ListRecipe>(RecipeId)!;
        }

        public int? ProductMasterId
        {
            get => productMasterId;

            set
            {
                if (productMasterId == value)
                {
                    return;
                }

                productMasterId = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(ProductMaster));
                NotifyOfPropertyChange(nameof(ProductMasterToDisplay));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ProductMasterId));
            }
        }

        [JsonIgnore]
        public ListProductMaster? ProductMaster
        {
            // The product master is re-resolved from ProductMasterId on every read. GetToolTip and
            // the constructor's defaults depend on this.
            get => GetListObject<ListProductMaster>(ProductMasterId);
        }

        public ProductMaster? NewProductMaster
        {
            get => newProductMaster;

            set
            {
                if (Equals(newProductMaster, value))
                {
                    return;
                }

                newProductMaster = value;

                NotifyOfPropertyChange(nameof(ProductMasterToDisplay));
                NotifyOfPropertyChange(nameof(NewProductMaster));
            }
        }

        [JsonIgnore]
        public ListProductMaster? ProductMasterToDisplay
        {
            get
            {
                // A new product master takes precedence over the looked-up one. It is converted on
                // every read, and the cast throws InvalidCastException if the conversion returns
                // another type.
                if (NewProductMaster == null)
                {
                    return ProductMaster;
                }

                return (ListProductMaster)NewProductMaster.ConvertToListObject();
            }
        }

        /// <summary>
        /// GetToolTip checks update permission on ProductMaster only when this is ExistingLink.
        /// </summary>
        public ProductMasterStatus ProductMasterStatus
        {
            get => productMasterStatus;

            set
            {
                if (productMasterStatus == value)
                {
                    return;
                }

                productMasterStatus = value;

                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ProductMasterStatus));
            }
        }

        /// <summary>
        /// Only replacing the collection raises notifications. Changing its items in place does not
        /// refresh LabelSettingExists, ToolTip or Image.
        /// </summary>
        public RecipeLabelSettingsValueCollection ExistingLabelSettingsValues
        {
            get => existingLabelSettingsValues;

            set
            {
                if (Equals(existingLabelSettingsValues, value))
                {
                    return;
                }

                existingLabelSettingsValues = value;

                NotifyOfPropertyChange(nameof(LabelSettingExists));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ExistingLabelSettingsValues));
            }
        }


        /// <summary>
        /// Site is part of DomainKey, the duplicate check and the required-value check, hence the
        /// wide set of notifications.
        /// </summary>
        public int? SiteId
        {
            get => siteId;

            set
            {
                if (siteId == value)
                {
                    return;
                }

                siteId = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(LabelSettingExists));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [JsonIgnore]
        public ListSite? Site
        {
            get => GetListObject<ListSite>(SiteId);
        }

        public int? CustomerId
        {
            get => customerId;

            set
            {
                if (customerId == value)
                {
                    return;
                }

                customerId = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Customer));
                NotifyOfPropertyChange(nameof(LabelSettingExists));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(CustomerId));
            }
        }

        [JsonIgnore]
        public ListCustomer? Customer
        {
            get => GetListObject<ListCustomer>(CustomerId);
        }

        public int FolderId
        {
            get => folderId;

            set
            {
                if (folderId == value)
                {
                    return;
                }

                folderId = value;

                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(FolderId));
            }
        }

        [JsonIgnore]
        public ListFolder? Folder
        {
            get => GetListObject<ListFolder>(FolderId);
        }

        public int LabelDefinitionId
        {
            get => labelDefinitionId;

            set
            {
                if (labelDefinitionId == value)
                {
                    return;
                }

                labelDefinitionId = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(LabelDefinition));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(LabelSettingExists));
                NotifyOfPropertyChange(nameof(LabelDefinitionId));
            }
        }

        [JsonIgnore]
        public ListLabelDefinition? LabelDefinition
        {
            get => GetListObject<ListLabelDefinition>(LabelDefinitionId);
        }

        /// <summary>
        /// An explicit declaration set id. When null, DisplayDeclarationSetId falls back to
        /// LabelDefinitionDeclarationSetId.
        /// </summary>
        public int? DeclarationSetId
        {
            get => declarationSetId;

            set
            {
                if (declarationSetId == value)
                {
                    return;
                }

                declarationSetId = value;

                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange(nameof(DisplayDeclarationSetId));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(DisplayDeclarationSet));
                NotifyOfPropertyChange(nameof(OverrideDeclarationSet));
                NotifyOfPropertyChange(nameof(DeclarationSetId));
            }
        }

        /// <summary>
        /// The label definition's own declaration set, copied in the constructor. It is the
        /// baseline that OverrideDeclarationSet compares against.
        /// </summary>
        public int? LabelDefinitionDeclarationSetId
        {
            get => labelDefinitionDeclarationSetId;

            set
            {
                if (labelDefinitionDeclarationSetId == value)
                {
                    return;
                }

                labelDefinitionDeclarationSetId = value;

                NotifyOfPropertyChange(nameof(DisplayDeclarationSetId));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(DisplayDeclarationSet));
                NotifyOfPropertyChange(nameof(OverrideDeclarationSet));
                NotifyOfPropertyChange(nameof(LabelDefinitionDeclarationSetId));
            }
        }

        [JsonIgnore]
        public ListDeclarationSet? DeclarationSet
        {
            get => GetListObject<ListDeclarationSet>(DeclarationSetId);
        }

        [JsonIgnore]
        public ListAlternativeSet? AlternativeSet
        {
            get => GetListObject<ListAlternativeSet>(AlternativeSetId);
        }

        /// <summary>
        /// Unlike DeclarationSetId, this raises no ToolTip or Image change, because GetToolTip does
        /// not read the alternative set.
        /// </summary>
        public int? AlternativeSetId
        {
            get => alternativeSetId;

            set
            {
                if (alternativeSetId == value)
                {
                    return;
                }

                alternativeSetId = value;

                NotifyOfPropertyChange(nameof(AlternativeSet));
                NotifyOfPropertyChange(nameof(DisplayAlternativeSetId));
                NotifyOfPropertyChange(nameof(DisplayAlternativeSet));
                NotifyOfPropertyChange(nameof(OverrideAlternativeSet));
                NotifyOfPropertyChange(nameof(AlternativeSetId));
            }
        }

        /// <summary>
        /// The label definition's own alternative set. It is the fallback for
        /// DisplayAlternativeSetId and the baseline for OverrideAlternativeSet.
        /// </summary>
        public int? LabelDefinitionAlternativeSetId
        {
            get => labelDefinitionAlternativeSetId;

            set
            {
                if (labelDefinitionAlternativeSetId == value)
                {
                    return;
                }

                labelDefinitionAlternativeSetId = value;

                NotifyOfPropertyChange(nameof(DisplayAlternativeSetId));
                NotifyOfPropertyChange(nameof(DisplayAlternativeSet));
                NotifyOfPropertyChange(nameof(OverrideAlternativeSet));
                NotifyOfPropertyChange(nameof(LabelDefinitionAlternativeSetId));
            }
        }

        [JsonIgnore]
        public List<ListAlternativeSet> AlternativeSets
        {
            get => alternativeSets;

            set
            {
                if (Equals(alternativeSets, value))
                {
                    return;
                }

                alternativeSets = value;

                NotifyOfPropertyChange(nameof(AlternativeSets));
            }
        }

        public int Language1Id
        {
            get => language1Id;

            set
            {
                if (language1Id == value)
                {
                    return;
                }

                language1Id = value;

                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Language1));
                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(LabelSettingExists));
                NotifyOfPropertyChange(nameof(Language1Id));
            }
        }

        [JsonIgnore]
        public ListDataLanguage? Language1
        {
            get => GetListObject<ListDataLanguage>(Language1Id);
        }

        [JsonIgnore]
        public string ExtraLanguagesDisplayValue
        {
            // Each extra language shows as DescriptionOrNoDescription, joined with ", ". No extra
            // languages give an empty string.
            get => string.Join(", ", ExtraLanguages.Select(x => x.DescriptionOrNoDescription));
        }

        public EntityIdBlobCollection ExtraLanguageIds
        {
            get => extraLanguageIds;

            set
            {
                if (Equals(extraLanguageIds, value))
                {
                    return;
                }

                extraLanguageIds = value;

                NotifyOfPropertyChange(nameof(ExtraLanguages));
                NotifyOfPropertyChange(nameof(ExtraLanguagesDisplayValue));
                NotifyOfPropertyChange(nameof(ExtraLanguageIds));
            }
        }

        [JsonIgnore]
        public List<ListDataLanguage> ExtraLanguages
        {
            // A new list is built on each read, so changing the returned list does not change
            // ExtraLanguageIds. Cast throws if an item is not a ListDataLanguage.
            get => new List<ListDataLanguage>(ExtraLanguageIds.ListObjects!.Cast<ListDataLanguage>());
        }

        [JsonIgnore]
        public string ServingsDisplayValue
        {
            // Servings are shown by Code, joined with ", ".
            get => string.Join(", ", Servings.Select(x => x.Code));
        }

        public BlockingEntityIdBlobCollection ServingIds
        {
            get => servingIds;

            set
            {
                if (Equals(servingIds, value))
                {
                    return;
                }

                servingIds = value;

                NotifyOfPropertyChange(nameof(Servings));
                NotifyOfPropertyChange(nameof(ServingsDisplayValue));
                NotifyOfPropertyChange(nameof(ServingIds));
            }
        }

        [JsonIgnore]
        public List<ListServing> Servings
        {
            // When ServingIds.ListObjects is null this returns an empty list, so
            // ServingsDisplayValue is then an empty string.
            get => ServingIds.ListObjects?.Cast<ListServing>().ToList() ?? new List<ListServing>();
        }

        public TokenWithParameters? Error
        {
            get => error;

            set
            {
                if (Equals(error, value))
                {
                    return;
                }

                error = value;

                NotifyOfPropertyChange(nameof(ToolTip));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        [JsonIgnore]
        public NorrorelTranslateToken ToolTip
        {
            // Computed on each read and not cached; the setters' notifications only tell bindings
            // to read it again.
            get => GetToolTip();
        }

        [JsonIgnore]
        public NorrorelImage Image
        {
            // Only a token whose Name matches Ok gives the Ok image. Errors, permission, duplicate
            // and required-value tokens all give Cancel.
            get => ToolTip.Name == NorrorelTranslateToken.Ok.Name ? NorrorelImage.Ok : NorrorelImage.Cancel;
        }

        /// <summary>
        /// Check if there is an existing label setting with the same code, language, site, customer and label definition.
        /// </summary>
        [JsonIgnore]
        public bool LabelSettingExists
        {
            // Only these five fields decide a duplicate; descriptions, folder and sets are
            // ignored. Null equals null for each field. For example, Code "A", SiteId 1,
            // CustomerId null matches an existing value with the same definition and language,
            // "A", 1 and a null customer. That existing value's customer is filled from the
            // product master first, if that master's CustomerId is not null.
            get => ExistingLabelSettingsValues.Any(x => x.Code == Code && x.SiteId == SiteId && x.CustomerId == CustomerId && x.LabelDefinitionId == LabelDefinitionId && x.Language1Id == Language1Id);
        }

        [JsonIgnore]
        public int? DisplayDeclarationSetId
        {
            // For example, DeclarationSetId null with a label definition set of 7 gives 7, while
            // DeclarationSetId 3 gives 3.
            get => DeclarationSetId ?? LabelDefinitionDeclarationSetId;
        }

        [JsonIgnore]
        public ListDeclarationSet? DisplayDeclarationSet
        {
            get => GetListObject<ListDeclarationSet>(DisplayDeclarationSetId);
        }

        [JsonIgnore]
        public int? DisplayAlternativeSetId
        {
            // An explicit id always wins. With no id and AlternativeSetIsCleared true the result
            // is null, even if the label definition has set 5. With the flag false it falls back
            // to 5.
            get => AlternativeSetId ?? (AlternativeSetIsCleared ? null : LabelDefinitionAlternativeSetId);
        }

        [JsonIgnore]
        public ListAlternativeSet? DisplayAlternativeSet
        {
            get => GetListObject<ListAlternativeSet>(DisplayAlternativeSetId);
        }

        public bool AlternativeSetIsCleared
        {
            get => alternativeSetIsCleared;

            set
            {
                if (alternativeSetIsCleared == value)
                {
                    return;
                }

                alternativeSetIsCleared = value;

                NotifyOfPropertyChange(nameof(DisplayAlternativeSetId));
                NotifyOfPropertyChange(nameof(DisplayAlternativeSet));
                NotifyOfPropertyChange(nameof(OverrideAlternativeSet));
                NotifyOfPropertyChange(nameof(AlternativeSetIsCleared));
            }
        }

        [JsonIgnore]
        public bool OverrideDeclarationSet
        {
            // This is true only when an explicit DeclarationSetId differs from the label
            // definition's. An explicit 7 with a default of 7 gives false, because the display id
            // equals the baseline.
            get => DisplayDeclarationSetId != LabelDefinitionDeclarationSetId;
        }

        [JsonIgnore]
        public bool OverrideAlternativeSet
        {
            // Clearing counts as an override when the label definition has a set: cleared with a
            // default of 5 gives null != 5, so true. Cleared with no default gives null == null,
            // so false.
            get => DisplayAlternativeSetId != LabelDefinitionAlternativeSetId;
        }

        #endregion Properties

        #region Interface

        /// <summary>
        /// Rows sort by RecipeId only, so two rows for the same recipe compare as 0. A null or any
        /// other type fails the pattern match and throws.
        /// </summary>
        public int CompareTo(object? obj)
        {
            if (obj is BatchProcessingAssignLabelSelectionRow toCompare)
            {
                return RecipeId.CompareTo(toCompare.RecipeId);
            }

            throw new NorrorelException(NorrorelExceptionCode.ApiFunction, $"Comparison between {nameof(BatchProcessingAssignLabelSelectionRow)} and an unknown type of object is not possible");
        }

        /// <summary>
        /// Built from these six values; each of their setters raises DomainKey.
        /// </summary>
        public string DomainKey => CreateDomainKey(Code, SiteId, CustomerId, LabelDefinitionId, Language1Id, ProductMasterId);

        #endregion Interface

        private string? code;
        private MultiLanguageText? description;
        private MultiLanguageText? extendedDescription;
        private MultiLanguageText? productMasterDescription;
        private MultiLanguageText? productMasterExtendedDescription;
        private int recipeId;
        private int? productMasterId;
        private ProductMaster? newProductMaster;
        private ProductMasterStatus productMasterStatus;
        /// <summary>
        /// These start as empty collections, so LabelSettingExists, Servings and the display values
        /// work on error rows and parameterless construction. The constructor replaces the language
        /// and serving collections with the label setting's.
        /// </summary>
        private RecipeLabelSettingsValueCollection existingLabelSettingsValues = new RecipeLabelSettingsValueCollection();
        private int? siteId;
        private int? customerId;
        private int folderId;
        private int labelDefinitionId;
        private int? declarationSetId;
        private int? labelDefinitionDeclarationSetId;
        private List<ListAlternativeSet> alternativeSets = new List<ListAlternativeSet>();
        private int? alternativeSetId;
        private int? labelDefinitionAlternativeSetId;
        private int language1Id;
        private EntityIdBlobCollection extraLanguageIds = new EntityIdBlobCollection(DomainTypes.BestmixDomainType.DataLanguage);
        private BlockingEntityIdBlobCollection servingIds = new BlockingEntityIdBlobCollection(DomainTypes.BestmixDomainType.Serving);
        private TokenWithParameters? error;
        private bool alternativeSetIsCleared;

        /// <summary>
        /// Only the first failing check is reported, in this order: error, missing update right,
        /// duplicate setting, missing required value, then Ok. For ExistingLink, ProductMaster must
        /// resolve, or reading HasUpdatePermission throws NullReferenceException.
        /// </summary>
        private NorrorelTranslateToken GetToolTip()
        {
            if (Error != null)
            {
                return Error.ToTranslateToken();
            }
            else if (ProductMasterStatus == ProductMasterStatus.ExistingLink && !ProductMaster!.HasUpdatePermission)
            {
                return BestmixToken.Tooltip_NoUpdateRightsOn.WithParamsToLower(BestmixToken.Field_ProductMaster);
            }
            else if (LabelSettingExists)
            {
                return NorrorelTranslateToken.NotUnique;
            }
            else if (Code.IsNullOrWhiteSpace() == true || SiteId == null || FolderId == default || LabelDefinitionId == default || DisplayDeclarationSetId == null || Language1Id == default)
            {
                return NorrorelTranslateToken.RequiredValue;
            }
            else
            {
                return NorrorelTranslateToken.Ok;
            }
        }

        /// <summary>
        /// This changes the given values in place and fills only fields that are blank (Code) or
        /// null (SiteId, CustomerId). For example, an existing value with Code "" and SiteId 4 gets
        /// the product master's Code and keeps 4. ProductMasterId or NewProductMaster must already
        /// be set before the call, otherwise the defaults resolve to null.
        /// </summary>
        private void InitializeExistingLabelSettings(RecipeLabelSettingsValueCollection existingLabelSettings, bool isNewProductMaster)
        {
            // Set default values if not given so that the DomainKey is correct
            foreach (var value in existingLabelSettings)
            {
                if (string.IsNullOrWhiteSpace(value.Code))
                {
                    value.Code = isNewProductMaster ? NewProductMaster?.Code : ProductMaster?.Code;
                }

                if (value.SiteId == null)
                {
                    value.SiteId = isNewProductMaster ? NewProductMaster?.SiteId : ProductMaster?.SiteId;
                }

                if (value.CustomerId == null)
                {
                    value.CustomerId = isNewProductMaster ? NewProductMaster?.CustomerId : ProductMaster?.CustomerId;
                }
            }
        }
    }
}
