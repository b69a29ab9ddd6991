/*
 * Holds the import, export and item-report settings of the configuration object, plus the lookup
 * that tells import/export code which cross reference applies to each list type. Most properties
 * keep a nullable id or a name string, raise change notifications in their setter, and pair with a
 * computed, JSON-ignored property that turns the id into a list object through GetListObject.
 * GetCorrespondingCrossReferenceData and ShouldSkipSetCode choose their answer from the simple
 * class name of the given list type. For eight list types, private resolver properties pick an
 * expression id, a table id or a name-system id based on a stored cross reference type name.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Multiblend;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        /// <summary>
        /// Serialized under the short JSON key "SV2N" rather than the property name, so renaming
        /// the property keeps stored data readable but changing the key does not. The static
        /// string.Equals compares ordinally and treats two nulls as equal, so setting null over
        /// null, or the same text again, raises no notification, while "abc" to "ABC" does.
        /// </summary>
        [JsonProperty("SV2N"), DatabaseField]
        public string SelectViaOption2Name
        {
            get => _selectViaOption2Name;
            set
            {
                if (string.Equals(_selectViaOption2Name, value))
                    return;
                _selectViaOption2Name = value;
                NotifyOfPropertyChange(nameof(SelectViaOption2Name));
            }
        }

        /// <summary>
        /// Same pattern as option 2 under key "SV3N": an early return on an ordinally equal value,
        /// otherwise store and notify.
        /// </summary>
        [JsonProperty("SV3N"), DatabaseField]
        public string SelectViaOption3Name
        {
            get => _selectViaOption3Name;
            set
            {
                if (string.Equals(_selectViaOption3Name, value))
                    return;
                _selectViaOption3Name = value;
                NotifyOfPropertyChange(nameof(SelectViaOption3Name));
            }
        }

        /// <summary>
        /// Same pattern under key "SV4N"; only the name string is kept here, with no lookup of a
        /// related object.
        /// </summary>
        [JsonProperty("SV4N"), DatabaseField]
        public string SelectViaOption4Name
        {
            get => _selectViaOption4Name;
            set
            {
                if (string.Equals(_selectViaOption4Name, value))
                    return;
                _selectViaOption4Name = value;
                NotifyOfPropertyChange(nameof(SelectViaOption4Name));
            }
        }

        /// <summary>
        /// Same pattern under key "SV5N".
        /// </summary>
        [JsonProperty("SV5N"), DatabaseField]
        public string SelectViaOption5Name
        {
            get => _selectViaOption5Name;
            set
            {
                if (string.Equals(_selectViaOption5Name, value))
                    return;
                _selectViaOption5Name = value;
                NotifyOfPropertyChange(nameof(SelectViaOption5Name));
            }
        }

        /// <summary>
        /// Nullable id equality treats null == null as equal and null == 5 as unequal, so clearing
        /// an already empty id is a no-op. The derived RecipeSelection is notified before the id so
        /// bindings to the resolved object refresh along with the raw id.
        /// </summary>
        [JsonProperty("RECSId"), DatabaseField, FieldToken("Field_Selection")]
        public int? RecipeSelectionId
        {
            get => _recipeSelectionId;
            set
            {
                if (_recipeSelectionId == value)
                    return;
                _recipeSelectionId = value;
                NotifyOfPropertyChange(nameof(RecipeSelection));
                NotifyOfPropertyChange(nameof(RecipeSelectionId));
            }
        }

        /// <summary>
        /// Not cached: each read calls GetListObject with the current id, so a changed id is
        /// reflected right away. Only the id is serialized; this resolved object is excluded from
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public ListSelection RecipeSelection => this.GetListObject<ListSelection>(RecipeSelectionId, true);

        /// <summary>
        /// Same id-plus-resolved-object pattern as RecipeSelectionId, but resolving to a
        /// ListQueryDefinition.
        /// </summary>
        [JsonProperty("RECQDId"), DatabaseField, FieldToken("Field_QueryDefinition")]
        public int? RecipeQueryDefinitionId
        {
            get => _recipeQueryDefinitionId;
            set
            {
                if (_recipeQueryDefinitionId == value)
                    return;
                _recipeQueryDefinitionId = value;
                NotifyOfPropertyChange(nameof(RecipeQueryDefinition));
                NotifyOfPropertyChange(nameof(RecipeQueryDefinitionId));
            }
        }

        [JsonIgnore]
        public ListQueryDefinition RecipeQueryDefinition => this.GetListObject<ListQueryDefinition>(RecipeQueryDefinitionId, true);

        /// <summary>
        /// Ration counterpart of RecipeSelectionId; its setter notifies RationSelection and then
        /// the id.
        /// </summary>
        [JsonProperty("RATSId"), DatabaseField, FieldToken("Field_Selection")]
        public int? RationSelectionId
        {
            get => _rationSelectionId;
            set
            {
                if (_rationSelectionId == value)
                    return;
                _rationSelectionId = value;
                NotifyOfPropertyChange(nameof(RationSelection));
                NotifyOfPropertyChange(nameof(RationSelectionId));
            }
        }

        [JsonIgnore]
        public ListSelection RationSelection => this.GetListObject<ListSelection>(RationSelectionId, true);

        /// <summary>
        /// Ration counterpart of RecipeQueryDefinitionId.
        /// </summary>
        [JsonProperty("RATQDId"), DatabaseField, FieldToken("Field_QueryDefinition")]
        public int? RationQueryDefinitionId
        {
            get => _rationQueryDefinitionId;
            set
            {
                if (_rationQueryDefinitionId == value)
                    return;
                _rationQueryDefinitionId = value;
                NotifyOfPropertyChange(nameof(RationQueryDefinition));
                NotifyOfPropertyChange(nameof(RationQueryDefinitionId));
            }
        }

        [JsonIgnore]
        public ListQueryDefinition RationQueryDefinition => this.GetListObject<ListQueryDefinition>(RationQueryDefinitionId, true);

        /// <summary>
        /// Ingredient counterpart of the selection id; it notifies IngredientSelection before
        /// IngredientSelectionId.
        /// </summary>
        [JsonProperty("INGSId"), DatabaseField, FieldToken("Field_Selection")]
        public int? IngredientSelectionId
        {
            get => _ingredientSelectionId;
            set
            {
                if (_ingredientSelectionId == value)
                    return;
                _ingredientSelectionId = value;
                NotifyOfPropertyChange(nameof(IngredientSelection));
                NotifyOfPropertyChange(nameof(IngredientSelectionId));
            }
        }

        [JsonIgnore]
        public ListSelection IngredientSelection => this.GetListObject<ListSelection>(IngredientSelectionId, true);

        /// <summary>
        /// Ingredient counterpart of the query definition id.
        /// </summary>
        [JsonProperty("INGQDId"), DatabaseField, FieldToken("Field_QueryDefinition")]
        public int? IngredientQueryDefinitionId
        {
            get => _ingredientQueryDefinitionId;
            set
            {
                if (_ingredientQueryDefinitionId == value)
                    return;
                _ingredientQueryDefinitionId = value;
                NotifyOfPropertyChange(nameof(IngredientQueryDefinition));
                NotifyOfPropertyChange(nameof(IngredientQueryDefinitionId));
            }
        }

        [JsonIgnore]
        public ListQueryDefinition IngredientQueryDefinition => this.GetListObject<ListQueryDefinition>(IngredientQueryDefinitionId, true);

        /// <summary>
        /// No range check is applied: null, zero or negative values are stored as given and left
        /// for the consumer to interpret.
        /// </summary>
        [JsonProperty("NMRV"), DatabaseField]
        public int? NumberOfMostRecentVersions
        {
            get => _numberOfMostRecentVersions;
            set
            {
                if (_numberOfMostRecentVersions == value)
                    return;
                _numberOfMostRecentVersions = value;
                NotifyOfPropertyChange(nameof(NumberOfMostRecentVersions));
            }
        }

        /// <summary>
        /// The print value is stored as its name string; EnumNameField ties this string to the
        /// typed ItemReportIngredientsPrintValue property, which is notified first so both views
        /// refresh together.
        /// </summary>
        [JsonProperty("IPVN"), DatabaseField, EnumNameField(nameof(ItemReportIngredientsPrintValue))]
        public string ItemReportIngredientsPrintValueName
        {
            get => _itemReportIngredientsPrintValueName;
            set
            {
                if (string.Equals(_itemReportIngredientsPrintValueName, value))
                    return;
                _itemReportIngredientsPrintValueName = value;
                NotifyOfPropertyChange(nameof(ItemReportIngredientsPrintValue));
                NotifyOfPropertyChange(nameof(ItemReportIngredientsPrintValueName));
            }
        }

        /// <summary>
        /// Recomputed from the stored name through GetByName on every read, so the stored string is
        /// the single source of truth.
        /// </summary>
        [JsonIgnore]
        public BestmixItemReportIngredientPrintValues ItemReportIngredientsPrintValue => BestmixItemReportIngredientPrintValues.GetByName(ItemReportIngredientsPrintValueName);

        /// <summary>
        /// The derived property notified here is ItemReportIngredientsSiteList, which resolves a
        /// single ListSite despite its name.
        /// </summary>
        [JsonProperty("IRIS"), DatabaseField, FieldToken("UiLabel_Site")]
        public int? ItemReportIngredientsSiteId
        {
            get => _itemReportIngredientsSiteId;
            set
            {
                if (_itemReportIngredientsSiteId == value)
                    return;
                _itemReportIngredientsSiteId = value;
                NotifyOfPropertyChange(nameof(ItemReportIngredientsSiteList));
                NotifyOfPropertyChange(nameof(ItemReportIngredientsSiteId));
            }
        }

        [JsonIgnore]
        public ListSite ItemReportIngredientsSiteList => this.GetListObject<ListSite>(ItemReportIngredientsSiteId, true);

        /// <summary>
        /// Mirrors the site id above but resolves a ListCustomer through
        /// ItemReportIngredientsCustomerList.
        /// </summary>
        [JsonProperty("IRIC"), DatabaseField, FieldToken("UILabel_Customer")]
        public int? ItemReportIngredientsCustomerId
        {
            get => _itemReportIngredientsCustomerId;
            set
            {
                if (_itemReportIngredientsCustomerId == value)
                    return;
                _itemReportIngredientsCustomerId = value;
                NotifyOfPropertyChange(nameof(ItemReportIngredientsCustomerList));
                NotifyOfPropertyChange(nameof(ItemReportIngredientsCustomerId));
            }
        }

        [JsonIgnore]
        public ListCustomer ItemReportIngredientsCustomerList => this.GetListObject<ListCustomer>(ItemReportIngredientsCustomerId, true);

        /// <summary>
        /// Marked ProtectedField, unlike most ids in this part. This site id is separate from the
        /// site cross reference resolved by SiteCrossReferenceId further down.
        /// </summary>
        [JsonProperty("Sid"), DatabaseField, ProtectedField, FieldToken("Field_Site")]
        public int? SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                    return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(Site));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        /// <summary>
        /// Resolves SiteId on each read.
        /// </summary>
        [JsonIgnore]
        public ListSite Site => this.GetListObject<ListSite>(SiteId, true);

        /// <summary>
        /// Plain bool with the usual equality guard; it has no derived property to notify.
        /// </summary>
        [JsonProperty("IWithRef"), DatabaseField]
        public bool OnlyImportExportWithReferences
        {
            get => _onlyImportExportWithReferences;
            set
            {
                if (_onlyImportExportWithReferences == value)
                    return;
                _onlyImportExportWithReferences = value;
                NotifyOfPropertyChange(nameof(OnlyImportExportWithReferences));
            }
        }

        /// <summary>
        /// Carries no JsonProperty or DatabaseField attribute, unlike the other ids here. Its
        /// setter also notifies IngredientCrossReferenceId, because that resolver returns this
        /// value when the ingredient cross reference type is NameSystem.
        /// </summary>
        public int? CurrentNameSystemId
        {
            get => _currentNameSystemId;
            set
            {
                if (_currentNameSystemId == value) return;
                _currentNameSystemId = value;
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceId));
                NotifyOfPropertyChange(nameof(CurrentNameSystemId));
            }
        }

        /// <summary>
        /// Matches on Type.Name, the simple class name without namespace, so a subclass of
        /// ListIngredient gets false. A null type throws NullReferenceException when Name is read.
        /// Ingredient and product master answers come from the two ApplyArticleAs flags; every
        /// other type yields false.
        /// </summary>
        public bool ShouldSkipSetCode(Type listObjectType)
        {
            return listObjectType.Name switch
            {
                nameof(ListIngredient) => ApplyArticleAsIngredientCrossReference,
                nameof(ListProductMaster) => ApplyArticleAsProductCrossReference,
                _ => false
            };
        }

        /// <summary>
        /// Returns the cross reference type name and id for a list type, found by its simple class
        /// name. For ingredient, site, recipe, ration, product master, animal type, nutrient and
        /// parameter, a null configured type name falls back to CrossReferenceTable.Name and the id
        /// comes from a private resolver. All other listed types always get
        /// CrossReferenceTable.Name with their table id. Example: ListRecipe with
        /// RecipeCrossReferenceTypeName set to Expression.Name gives (Expression.Name,
        /// RecipeExpressionId). An unlisted type hits the default arm and returns (null, null).
        /// ListRecipeMultiblend maps to MultiblendProjectCrossReferenceTableId.
        /// </summary>
        public (string TableName, int? TableId) GetCorrespondingCrossReferenceData(Type listObjectType)
        {
            return listObjectType.Name switch
            {
                nameof(ListIngredientPricelist) => (BestmixCrossReferenceType.CrossReferenceTable.Name, IngredientPricelistCrossReferenceTableId),
                nameof(ListIngredient) => (IngredientCrossReferenceTypeName ?? BestmixCrossReferenceType.CrossReferenceTable.Name, IngredientCrossReferenceId),
                nameof(ListDosingPlace) => (BestmixCrossReferenceType.CrossReferenceTable.Name, DosingPlaceCrossReferenceTableId),
                nameof(ListSite) => (SiteCrossReferenceTypeName ?? BestmixCrossReferenceType.CrossReferenceTable.Name, SiteCrossReferenceId),
                nameof(ListCustomer) => (BestmixCrossReferenceType.CrossReferenceTable.Name, CustomerCrossReferenceTableId),
                nameof(ListRecipe) => (RecipeCrossReferenceTypeName ?? BestmixCrossReferenceType.CrossReferenceTable.Name, RecipeCrossReferenceId),
                nameof(ListRation) => (RationCrossReferenceTypeName ?? BestmixCrossReferenceType.CrossReferenceTable.Name, RationCrossReferenceId),
                nameof(ListProductMaster) => (ProductMasterCrossReferenceTypeName ?? BestmixCrossReferenceType.CrossReferenceTable.Name, ProductMasterCrossReferenceId),
                nameof(ListAnimalType) => (AnimalTypeCrossReferenceTypeName ?? BestmixCrossReferenceType.CrossReferenceTable.Name, AnimalTypeCrossReferenceId),
                nameof(ListNutrient) => (NutrientCrossReferenceTypeName ?? BestmixCrossReferenceType.CrossReferenceTable.Name, NutrientCrossReferenceId),
                nameof(ListAllergen) => (BestmixCrossReferenceType.CrossReferenceTable.Name, AllergenCrossReferenceTableId),
                nameof(ListClaim) => (BestmixCrossReferenceType.CrossReferenceTable.Name, ClaimCrossReferenceTableId),
                nameof(ListDeclarationSet) => (BestmixCrossReferenceType.CrossReferenceTable.Name, DeclarationSetCrossReferenceTableId),
                nameof(ListDeclarationMethod) => (BestmixCrossReferenceType.CrossReferenceTable.Name, DeclarationMethodCrossReferenceTableId),
                nameof(ListDeclarationCategory) => (BestmixCrossReferenceType.CrossReferenceTable.Name, DeclarationCategoryCrossReferenceTableId),
                nameof(ListDeclarationIngredient) => (BestmixCrossReferenceType.CrossReferenceTable.Name, DeclarationIngredientCrossReferenceTableId),
                nameof(ListOrigin) => (BestmixCrossReferenceType.CrossReferenceTable.Name, OriginCrossReferenceTableId),
                nameof(ListReportDefinition) => (BestmixCrossReferenceType.CrossReferenceTable.Name, ReportDefinitionCrossReferenceTableId),
                nameof(ListParameter) => (ParameterCrossReferenceTypeName ?? BestmixCrossReferenceType.CrossReferenceTable.Name, ParameterCrossReferenceId),
                nameof(ListDataLanguage) => (BestmixCrossReferenceType.CrossReferenceTable.Name, DataLanguageCrossReferenceTableId),
                nameof(ListIngredientTemplate) => (BestmixCrossReferenceType.CrossReferenceTable.Name, IngredientTemplateCrossReferenceTableId),
                nameof(ListLibrary) => (BestmixCrossReferenceType.CrossReferenceTable.Name, LibraryCrossReferenceTableId),
                nameof(ListEquation) => (BestmixCrossReferenceType.CrossReferenceTable.Name, EquationCrossReferenceTableId),
                nameof(ListUnit) => (BestmixCrossReferenceType.CrossReferenceTable.Name, UnitCrossReferenceTableId),
                nameof(ListCoefficient) => (BestmixCrossReferenceType.CrossReferenceTable.Name, CoefficientCrossReferenceTableId),
                nameof(ListCoefficientSet) => (BestmixCrossReferenceType.CrossReferenceTable.Name, CoefficientSetCrossReferenceTableId),
                nameof(ListLookupTable) => (BestmixCrossReferenceType.CrossReferenceTable.Name, LookupTableCrossReferenceTableId),
                nameof(ListUnitSystem) => (BestmixCrossReferenceType.CrossReferenceTable.Name, UnitSystemCrossReferenceTableId),
                nameof(ListSample) => (BestmixCrossReferenceType.CrossReferenceTable.Name, SampleCrossReferenceTableId),
                nameof(ListLab) => (BestmixCrossReferenceType.CrossReferenceTable.Name, LabCrossReferenceTableId),
                nameof(ListStatus) => (BestmixCrossReferenceType.CrossReferenceTable.Name, StatusCrossReferenceTableId),
                nameof(ListLotPackaging) => (BestmixCrossReferenceType.CrossReferenceTable.Name, LotPackagingCrossReferenceTableId),
                nameof(ListProductionLine) => (BestmixCrossReferenceType.CrossReferenceTable.Name, ProductionLineCrossReferenceTableId),
                nameof(ListForecastList) => (BestmixCrossReferenceType.CrossReferenceTable.Name, ForecastListCrossReferenceTableId),
                nameof(ListStocklist) => (BestmixCrossReferenceType.CrossReferenceTable.Name, StockListCrossReferenceTableId),
                nameof(ListDimension) => (BestmixCrossReferenceType.CrossReferenceTable.Name, DimensionCrossReferenceTableId),
                nameof(ListRecipeTemplate) => (BestmixCrossReferenceType.CrossReferenceTable.Name, RecipeTemplateCrossReferenceTableId),
                nameof(ListRationTemplate) => (BestmixCrossReferenceType.CrossReferenceTable.Name, RationTemplateCrossReferenceTableId),
                nameof(ListRecipeProjectTemplate) => (BestmixCrossReferenceType.CrossReferenceTable.Name, RecipeProjectTemplateCrossReferenceTableId),
                nameof(ListRationProjectTemplate) => (BestmixCrossReferenceType.CrossReferenceTable.Name, RationProjectTemplateCrossReferenceTableId),
                nameof(ListRecipeProject) => (BestmixCrossReferenceType.CrossReferenceTable.Name, RecipeProjectCrossReferenceTableId),
                nameof(ListRationProject) => (BestmixCrossReferenceType.CrossReferenceTable.Name, RationProjectCrossReferenceTableId),
                nameof(ListRecipePricelist) => (BestmixCrossReferenceType.CrossReferenceTable.Name, RecipePricelistCrossReferenceTableId),
                nameof(ListRecipeMultiblend) => (BestmixCrossReferenceType.CrossReferenceTable.Name, MultiblendProjectCrossReferenceTableId),
                _ => default
            };
        }

        /// <summary>
        /// Two-way choice: only an exact ordinal match with Expression.Name selects the expression
        /// id. Null or any other name, such as CrossReferenceTable.Name, selects the table id,
        /// which matches the fallback name used in GetCorrespondingCrossReferenceData.
        /// </summary>
        private int? SiteCrossReferenceId => SiteCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name
            ? SiteExpressionId
            : SiteCrossReferenceTableId;

        /// <summary>
        /// Same expression-or-table choice for recipes.
        /// </summary>
        private int? RecipeCrossReferenceId => RecipeCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name
            ? RecipeExpressionId
            : RecipeCrossReferenceTableId;

        /// <summary>
        /// Same expression-or-table choice for rations.
        /// </summary>
        private int? RationCrossReferenceId => RationCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name
            ? RationExpressionId
            : RationCrossReferenceTableId;

        /// <summary>
        /// Compares the type name with the member names taken through nameof, not with the .Name
        /// values used by the other resolvers. NameSystem returns CurrentNameSystemId, and Article
        /// returns null, so no id is passed on. A null or unknown name fails every constant pattern
        /// and falls to the discard arm, the table id.
        /// </summary>
        private int? IngredientCrossReferenceId => IngredientCrossReferenceTypeName switch
        {
            nameof(BestmixCrossReferenceType.CrossReferenceTable) => IngredientCrossReferenceTableId,
            nameof(BestmixCrossReferenceType.Expression) => IngredientExpressionId,
            nameof(BestmixCrossReferenceType.NameSystem) => CurrentNameSystemId,
            nameof(BestmixCrossReferenceType.Article) => null,
            _ => IngredientCrossReferenceTableId
        };

        /// <summary>
        /// Like the ingredient resolver but with no NameSystem arm, so a NameSystem type name falls
        /// through to the table id; Article still yields null.
        /// </summary>
        private int? ProductMasterCrossReferenceId => ProductMasterCrossReferenceTypeName switch
        {
            nameof(BestmixCrossReferenceType.CrossReferenceTable) => ProductMasterCrossReferenceTableId,
            nameof(BestmixCrossReferenceType.Expression) => ProductMasterExpressionId,
            nameof(BestmixCrossReferenceType.Article) => null,
            _ => ProductMasterCrossReferenceTableId
        };

        /// <summary>
        /// Same expression-or-table choice for animal types.
        /// </summary>
        private int? AnimalTypeCrossReferenceId => AnimalTypeCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name
            ? AnimalTypeExpressionId
            : AnimalTypeCrossReferenceTableId;

        /// <summary>
        /// Same expression-or-table choice for nutrients.
        /// </summary>
        private int? NutrientCrossReferenceId => NutrientCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name
            ? NutrientExpressionId
            : NutrientCrossReferenceTableId;

        /// <summary>
        /// Same expression-or-table choice for parameters.
        /// </summary>
        private int? ParameterCrossReferenceId => ParameterCrossReferenceTypeName == BestmixCrossReferenceType.Expression.Name
            ? ParameterExpressionId
            : ParameterCrossReferenceTableId;

        /// <summary>
        /// object.Equals on a HashSet compares references, so assigning a new set with the same
        /// contents still notifies, while adding to or removing from the current set in place
        /// raises nothing.
        /// </summary>
        [JsonIgnore] public HashSet<string> AllowExportWithoutPermissionAndLogTypes
        {
            get => _allowExportWithoutPermissionAndLogTypes;
            set
            {
                if (Equals(_allowExportWithoutPermissionAndLogTypes, value)) return;
                _allowExportWithoutPermissionAndLogTypes = value;
                NotifyOfPropertyChange(nameof(AllowExportWithoutPermissionAndLogTypes));
            }
        }

        /// <summary>
        /// Looks up the name in the set with the set's own comparer. If the set has never been
        /// assigned and is null, this throws NullReferenceException; a null type name returns false
        /// unless null was added.
        /// </summary>
        public bool AllowExportWithoutPermissionAndLogging(string domainObjectTypeName)
            => AllowExportWithoutPermissionAndLogTypes.Contains(domainObjectTypeName);

        /// <summary>
        /// Read by GetCorrespondingCrossReferenceData for ListIngredientPricelist, which always
        /// pairs it with CrossReferenceTable.Name. It is marked ProtectedField and notifies the
        /// resolved table before the id.
        /// </summary>
        [JsonProperty("RelIP"), DatabaseField, FieldToken("Field_Pricelist"), ProtectedField]
        public int? IngredientPricelistCrossReferenceTableId
        {
            get => _ingredientPricelistCrossReferenceTableId;
            set
            {
                if (_ingredientPricelistCrossReferenceTableId == value)
                    return;
                _ingredientPricelistCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(IngredientPricelistCrossReferenceTable));
                NotifyOfPropertyChange(nameof(IngredientPricelistCrossReferenceTableId));
            }
        }

        /// <summary>
        /// Resolves the stored id to a ListCrossReferenceTable on each read; it is excluded from
        /// JSON like the other derived objects.
        /// </summary>
        [JsonIgnore] public ListCrossReferenceTable IngredientPricelistCrossReferenceTable =>
            this.GetListObject<ListCrossReferenceTable>(IngredientPricelistCrossReferenceTableId, true);
    }
}
