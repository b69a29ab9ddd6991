/*
 * Holds the cross-reference settings of the configuration blob. Most kinds of record (ingredient,
 * site, recipe, ration, product master, animal type, nutrient) have a cross-reference table id, an
 * expression id and a cross-reference type name stored as a string. The table-only kinds (dosing
 * place, customer, allergen, claim and the three declaration kinds) have only a table id. Each
 * stored value lives in a backing field behind a setter that ignores unchanged input and otherwise
 * raises change notifications for itself and for the properties that depend on it. The computed
 * properties turn ids into list objects through GetListObject, or compare the type name with a
 * BestmixCrossReferenceType name. They are marked JsonIgnore, so JSON holds only the ids and names
 * under short keys.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.ListObjects;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        #region external properties

        /// <summary>
        /// Id of the cross-reference table used for ingredients, written to JSON as RelIng. It is
        /// one of three inputs, with IngredientCrossReferenceTypeName and IngredientExpressionId,
        /// whose change raises a notification for IngredientCrossReferenceId.
        /// </summary>
        [JsonProperty("RelIng")]
        [FieldTokenAttribute("Field_Ingredient")]
        [DatabaseField]
        [ProtectedField]
        public int? IngredientCrossReferenceTableId
        {
            get { return _ingredientCrossReferenceTableId; }
            set
            {
                // The comparison on int? counts null as equal to null. So assigning null to an
                // unset id, or 7 over 7, returns here without any notification. Only a real
                // change, such as null to 7 or 7 to 3, stores the value and notifies.
                if (_ingredientCrossReferenceTableId == value) return;
                _ingredientCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceId)); // if this reference ID is needed outside settings
                // IngredientCrossReferenceTable is worked out from this id on every read rather
                // than stored, so its listeners must be told to fetch it again.
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceTable));
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceTableId));
            }
        }

        /// <summary>
        /// True only when the stored ingredient type name equals
        /// BestmixCrossReferenceType.Article.Name under ordinary case-sensitive string equality. It
        /// is recomputed on each read, never cached, which is why the type-name setter raises a
        /// notification for it.
        /// </summary>
        [JsonIgnore]
        public bool ApplyArticleAsIngredientCrossReference => IngredientCrossReferenceTypeName == BestmixCrossReferenceType.Article.Name;

        /// <summary>
        /// Same test against the NameSystem name. For a type name that matches neither member, both
        /// this flag and the Article flag are false.
        /// </summary>
        [JsonIgnore]
        public bool ApplyNameSystemAsIngredientCrossReference => IngredientCrossReferenceTypeName == BestmixCrossReferenceType.NameSystem.Name;


        /// <summary>
        /// Found again on each read from DosingPlaceCrossReferenceTableId through GetListObject.
        /// JsonIgnore keeps the resolved object out of JSON, leaving only the id under RelDP.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable DosingPlaceCrossReferenceTable => GetListObject<ListCrossReferenceTable>(DosingPlaceCrossReferenceTableId);

        /// <summary>
        /// Dosing place has only a table id, with no expression or type name, so its setter
        /// notifies just the resolved table and the id itself. Unlike the other table ids, it
        /// carries no FieldTokenAttribute.
        /// </summary>
        [JsonProperty("RelDP")]
        [DatabaseField]
        [ProtectedField]
        public int? DosingPlaceCrossReferenceTableId
        {
            get { return _dosingPlaceCrossReferenceTableId; }
            set
            {
                if (_dosingPlaceCrossReferenceTableId == value) return;
                _dosingPlaceCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(DosingPlaceCrossReferenceTable));
                NotifyOfPropertyChange(nameof(DosingPlaceCrossReferenceTableId));
            }
        }

        /// <summary>
        /// Holds the name of a BestmixCrossReferenceType member as a plain string, as the
        /// EnumNameField attribute marks, under JSON key IngCRTN. Both Apply flags above are
        /// computed from this string.
        /// </summary>
        [JsonProperty("IngCRTN")]
        [DatabaseField]
        [EnumNameField("BestmixCrossReferenceType")]
        public string IngredientCrossReferenceTypeName
        {
            get { return _ingredientCrossReferenceTypeName; }
            set
            {
                // The static string.Equals compares ordinally and accepts null on either side.
                // Null over null is therefore a no-op, while a case-only difference such as "A" to
                // "a" counts as a change and is stored.
                if (string.Equals(_ingredientCrossReferenceTypeName, value)) return;
                _ingredientCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceId)); // if this reference ID is needed outside settings
                NotifyOfPropertyChange(nameof(ApplyArticleAsIngredientCrossReference));
                NotifyOfPropertyChange(nameof(ApplyNameSystemAsIngredientCrossReference));
                // Example: setting the name from null to BestmixCrossReferenceType.Article.Name
                // gets past the guard, stores it and raises these four notifications, after which
                // ApplyArticleAsIngredientCrossReference reads true. Setting the same name again
                // stops at the guard and raises none.
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceTypeName));
            }
        }

        /// <summary>
        /// Id of the ListExpression used for ingredients, under key IngExp. Unlike the table ids,
        /// it has no ProtectedField or FieldTokenAttribute attributes.
        /// </summary>
        [JsonProperty("IngExp")]
        [DatabaseField]
        public int? IngredientExpressionId
        {
            get { return _ingredientExpressionId; }
            set
            {
                // Guarded like the table ids: an unchanged value, including null over null, raises
                // nothing, so dependent bindings see no spurious updates.
                if (_ingredientExpressionId == value) return;
                _ingredientExpressionId = value;
                NotifyOfPropertyChange(nameof(IngredientCrossReferenceId)); // if this reference ID is needed outside settings
                NotifyOfPropertyChange(nameof(IngredientExpression));
                NotifyOfPropertyChange(nameof(IngredientExpressionId));
            }
        }

        /// <summary>
        /// Resolved through GetListObject each time it is read, so it always reflects the current
        /// IngredientExpressionId.
        /// </summary>
        [JsonIgnore]
        public ListExpression IngredientExpression => GetListObject<ListExpression>(IngredientExpressionId);

        [JsonIgnore]
        public ListCrossReferenceTable IngredientCrossReferenceTable => GetListObject<ListCrossReferenceTable>(IngredientCrossReferenceTableId);

        /// <summary>
        /// No Apply flags are computed from the site type name, unlike the ingredient one. Its
        /// setter therefore notifies only SiteCrossReferenceId and the name itself.
        /// </summary>
        [JsonProperty("SiCRTN")]
        [DatabaseField]
        [EnumNameField("BestmixCrossReferenceType")]
        public string SiteCrossReferenceTypeName
        {
            get { return _siteCrossReferenceTypeName; }
            set
            {
                if (string.Equals(_siteCrossReferenceTypeName, value)) return;
                _siteCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(SiteCrossReferenceId)); // this id is used only internally
                NotifyOfPropertyChange(nameof(SiteCrossReferenceTypeName));   
            }
        }

        /// <summary>
        /// Expression id for sites, under key SiExp. Changing it also marks SiteCrossReferenceId as
        /// changed, as the site type name and table id do.
        /// </summary>
        [JsonProperty("SiExp")]
        [DatabaseField]
        public int? SiteExpressionId
        {
            get { return _siteExpressionId; }
            set
            {
                if (_siteExpressionId == value) return;
                _siteExpressionId = value;
                NotifyOfPropertyChange(nameof(SiteCrossReferenceId)); // if needed publicly
                NotifyOfPropertyChange(nameof(SiteExpression));
                NotifyOfPropertyChange(nameof(SiteExpressionId));
            }
        }

        [JsonIgnore]
        public  ListExpression SiteExpression => GetListObject<ListExpression>(SiteExpressionId);

        /// <summary>
        /// Site table id under key RelSite. It is the third input that raises SiteCrossReferenceId,
        /// alongside the site type name and expression id.
        /// </summary>
        [JsonProperty("RelSite")]
        [FieldTokenAttribute("Field_Site")]
        [DatabaseField]
        [ProtectedField]
        public int? SiteCrossReferenceTableId
        {
            get { return _siteCrossReferenceTableId; }
            set
            {
                if (_siteCrossReferenceTableId == value) return;
                _siteCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(SiteCrossReferenceId)); // this id is used only internally
                NotifyOfPropertyChange(nameof(SiteCrossReferenceTable));
                NotifyOfPropertyChange(nameof(SiteCrossReferenceTableId));

            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable SiteCrossReferenceTable => GetListObject<ListCrossReferenceTable>(SiteCrossReferenceTableId);

        /// <summary>
        /// Customer, like dosing place, has only a table id. Its setter notifies the resolved table
        /// and itself, and no combined cross-reference id.
        /// </summary>
        [JsonProperty("RelCust")]
        [FieldTokenAttribute("Field_Customer")]
        [DatabaseField]
        [ProtectedField]
        public int? CustomerCrossReferenceTableId
        {
            get { return _customerCrossReferenceTableId; }
            set
            {
                if (_customerCrossReferenceTableId == value) return;
                _customerCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(CustomerCrossReferenceTable));
                NotifyOfPropertyChange(nameof(CustomerCrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable CustomerCrossReferenceTable => GetListObject<ListCrossReferenceTable>(CustomerCrossReferenceTableId);

        /// <summary>
        /// Recipe type name under key RecCRTN. A change notifies RecipeCrossReferenceId and the
        /// name itself; no flag property depends on it.
        /// </summary>
        [JsonProperty("RecCRTN")]
        [DatabaseField]
        [EnumNameField("BestmixCrossReferenceType")]
        public string RecipeCrossReferenceTypeName
        {
            get { return _recipeCrossReferenceTypeName; }
            set
            {
                if (string.Equals(_recipeCrossReferenceTypeName, value)) return;
                _recipeCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(RecipeCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(RecipeCrossReferenceTypeName));
            }
        }

        /// <summary>
        /// Recipe expression id under key RecExp. It is one of the three recipe inputs, so a change
        /// raises RecipeCrossReferenceId as well as the resolved expression.
        /// </summary>
        [JsonProperty("RecExp")]
        [DatabaseField]
        public int? RecipeExpressionId
        {
            get { return _recipeExpressionId; }
            set
            {
                if (_recipeExpressionId == value) return;
                _recipeExpressionId = value;
                NotifyOfPropertyChange(nameof(RecipeCrossReferenceId));
                NotifyOfPropertyChange(nameof(RecipeExpression));
                NotifyOfPropertyChange(nameof(RecipeExpressionId));
            }
        }

        [JsonIgnore]
        public  ListExpression RecipeExpression => GetListObject<ListExpression>(RecipeExpressionId);

        /// <summary>
        /// Recipe table id under key RelRec. A change raises RecipeCrossReferenceId, the resolved
        /// RecipeCrossReferenceTable and the id itself, in that order.
        /// </summary>
        [JsonProperty("RelRec")]
        [FieldTokenAttribute("Field_Recipe")]
        [DatabaseField]
        [ProtectedField]
        public int? RecipeCrossReferenceTableId
        {
            get { return _recipeCrossReferenceTableId; }
            set
            {
                if (_recipeCrossReferenceTableId == value) return;
                _recipeCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(RecipeCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(RecipeCrossReferenceTable));
                NotifyOfPropertyChange(nameof(RecipeCrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable RecipeCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RecipeCrossReferenceTableId);

        /// <summary>
        /// Ration settings follow the same three-part pattern as recipe: the type name here, the
        /// expression id under RatExp and the table id under RelRat. Each of the three setters
        /// notifies RationCrossReferenceId.
        /// </summary>
        [JsonProperty("RatCRTN")]
        [DatabaseField]
        [EnumNameField("BestmixCrossReferenceType")]
        public string RationCrossReferenceTypeName
        {
            get { return _rationCrossReferenceTypeName; }
            set
            {
                if (string.Equals(_rationCrossReferenceTypeName, value)) return;
                _rationCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(RationCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(RationCrossReferenceTypeName));
            }
        }

        [JsonProperty("RatExp")]
        [DatabaseField]
        public int? RationExpressionId
        {
            get { return _rationExpressionId; }
            set
            {
                if (_rationExpressionId == value) return;
                _rationExpressionId = value;
                NotifyOfPropertyChange(nameof(RationCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(RationExpression));
                NotifyOfPropertyChange(nameof(RationExpressionId));
            }
        }

        /// <summary>
        /// Computed from RationExpressionId on every read, so the expression-id setter notifies it
        /// by name.
        /// </summary>
        [JsonIgnore]
        public ListExpression RationExpression => GetListObject<ListExpression>(RationExpressionId);

        [JsonProperty("RelRat")]
        [FieldTokenAttribute("Field_Ration")]
        [DatabaseField]
        [ProtectedField]
        public int? RationCrossReferenceTableId
        {
            get { return _rationCrossReferenceTableId; }
            set
            {
                if (_rationCrossReferenceTableId == value) return;
                _rationCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(RationCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(RationCrossReferenceTable));
                NotifyOfPropertyChange(nameof(RationCrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable RationCrossReferenceTable => GetListObject<ListCrossReferenceTable>(RationCrossReferenceTableId);

        /// <summary>
        /// Product master uses the same three inputs, under PMCRTN, PMExp and RelProd. Each of them
        /// notifies ProductMasterCrossReferenceId when it changes.
        /// </summary>
        [JsonProperty("PMCRTN")]
        [DatabaseField]
        [EnumNameField("BestmixCrossReferenceType")]
        public string ProductMasterCrossReferenceTypeName
        {
            get { return _productMasterCrossReferenceTypeName; }
            set
            {
                if (string.Equals(_productMasterCrossReferenceTypeName, value)) return;
                _productMasterCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(ProductMasterCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(ProductMasterCrossReferenceTypeName));
            }
        }

        [JsonProperty("PMExp")]
        [DatabaseField]
        public int? ProductMasterExpressionId
        {
            get { return _productMasterExpressionId; }
            set
            {
                if (_productMasterExpressionId == value) return;
                _productMasterExpressionId = value;
                NotifyOfPropertyChange(nameof(ProductMasterCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(ProductMasterExpression));
                NotifyOfPropertyChange(nameof(ProductMasterExpressionId));
            }
        }

        [JsonIgnore]
        public ListExpression ProductMasterExpression => GetListObject<ListExpression>(ProductMasterExpressionId);

        /// <summary>
        /// Product table id, carrying the Field_Product token. A change notifies
        /// ProductMasterCrossReferenceId and the resolved ProductMasterCrossReferenceTable.
        /// </summary>
        [JsonProperty("RelProd")]
        [FieldTokenAttribute("Field_Product")]
        [DatabaseField]
        [ProtectedField]
        public int? ProductMasterCrossReferenceTableId
        {
            get { return _productMasterCrossReferenceTableId; }
            set
            {
                if (_productMasterCrossReferenceTableId == value) return;
                _productMasterCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(ProductMasterCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(ProductMasterCrossReferenceTable));
                NotifyOfPropertyChange(nameof(ProductMasterCrossReferenceTableId));
            }
        }

        /// <summary>
        /// Unlike the ingredient flags, this is a stored bool with its own setter and is not
        /// computed from ProductMasterCrossReferenceTypeName. It changes only when assigned
        /// directly, and changing the type name does not update it. It carries no JsonProperty,
        /// JsonIgnore or DatabaseField attribute, unlike the settings around it.
        /// </summary>
        public bool ApplyArticleAsProductCrossReference
        {
            get => _applyArticleAsProductCrossReference;
            set
            {
                if (_applyArticleAsProductCrossReference == value) return;
                _applyArticleAsProductCrossReference = value;
                NotifyOfPropertyChange(nameof(ApplyArticleAsProductCrossReference));
            }
        }

        /// <summary>
        /// Computed from ProductMasterCrossReferenceTableId with GetListObject on each read and
        /// left out of JSON.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable ProductMasterCrossReferenceTable => GetListObject<ListCrossReferenceTable>(ProductMasterCrossReferenceTableId);
        
        /// <summary>
        /// Animal type settings repeat the pattern under ATCRTN, ATExp and RelAT. Every one of the
        /// three setters raises AnimalTypeCrossReferenceId.
        /// </summary>
        [JsonProperty("ATCRTN")]
        [DatabaseField]
        [EnumNameField("BestmixCrossReferenceType")]
        public string AnimalTypeCrossReferenceTypeName
        {
            get { return _animalTypeCrossReferenceTypeName; }
            set
            {
                if (string.Equals(_animalTypeCrossReferenceTypeName, value)) return;
                _animalTypeCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceTypeName));
            }
        }

        [JsonProperty("ATExp")]
        [DatabaseField]
        public int? AnimalTypeExpressionId
        {
            get { return _animalTypeExpressionId; }
            set
            {
                if (_animalTypeExpressionId == value) return;
                _animalTypeExpressionId = value;
                NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceId)); // if needed outside
                NotifyOfPropertyChange(nameof(AnimalTypeExpression));
                NotifyOfPropertyChange(nameof(AnimalTypeExpressionId));
            }
        }

        [JsonIgnore]
        public ListExpression AnimalTypeExpression => GetListObject<ListExpression>(AnimalTypeExpressionId);

        [JsonProperty("RelAT")]
        [FieldTokenAttribute("Field_AnimalType")]
        [DatabaseField]
        [ProtectedField]
        public int? AnimalTypeCrossReferenceTableId
        {
            get { return _animalTypeCrossReferenceTableId; }
            set
            {
                if (_animalTypeCrossReferenceTableId == value) return;
                _animalTypeCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceId));
                NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceTable));
                NotifyOfPropertyChange(nameof(AnimalTypeCrossReferenceTableId));
            }
        }

        /// <summary>
        /// Resolved from AnimalTypeCrossReferenceTableId on every read; that setter's notification
        /// is what tells listeners to read it again.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable AnimalTypeCrossReferenceTable => GetListObject<ListCrossReferenceTable>(AnimalTypeCrossReferenceTableId);

        /// <summary>
        /// Nutrient type name under NutCRTN. Together with NutrientExpressionId and
        /// NutrientCrossReferenceTableId, it raises NutrientCrossReferenceId on change.
        /// </summary>
        [JsonProperty("NutCRTN")]
        [DatabaseField]
        [EnumNameField("BestmixCrossReferenceType")]
        public string NutrientCrossReferenceTypeName
        {
            get { return _nutrientCrossReferenceTypeName; }
            set
            {
                if (string.Equals(_nutrientCrossReferenceTypeName, value)) return;
                _nutrientCrossReferenceTypeName = value;
                NotifyOfPropertyChange(nameof(NutrientCrossReferenceId));
                NotifyOfPropertyChange(nameof(NutrientCrossReferenceTypeName));
            }
        }

        [JsonProperty("NutExp")]
        [DatabaseField]
        public int? NutrientExpressionId
        {
            get { return _nutrientExpressionId; }
            set
            {
                if (_nutrientExpressionId == value) return;
                _nutrientExpressionId = value;
                NotifyOfPropertyChange(nameof(NutrientCrossReferenceId));
                NotifyOfPropertyChange(nameof(NutrientExpression));
                NotifyOfPropertyChange(nameof(NutrientExpressionId));
            }
        }

        [JsonIgnore]
        public ListExpression NutrientExpression => GetListObject<ListExpression>(NutrientExpressionId);

        /// <summary>
        /// Nutrient table id under RelNutr, the last kind here that also has an expression and a
        /// type name. The kinds after it have a table id only.
        /// </summary>
        [JsonProperty("RelNutr")]
        [FieldTokenAttribute("Field_Nutrient")]
        [DatabaseField]
        [ProtectedField]
        public int? NutrientCrossReferenceTableId
        {
            get { return _nutrientCrossReferenceTableId; }
            set
            {
                if (_nutrientCrossReferenceTableId == value) return;
                _nutrientCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(NutrientCrossReferenceId));
                NotifyOfPropertyChange(nameof(NutrientCrossReferenceTable));
                NotifyOfPropertyChange(nameof(NutrientCrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable NutrientCrossReferenceTable => GetListObject<ListCrossReferenceTable>(NutrientCrossReferenceTableId);

        /// <summary>
        /// Allergen has only a table id. Its setter notifies the resolved table and itself, and no
        /// combined cross-reference id.
        /// </summary>
        [JsonProperty("RelAl")]
        [FieldTokenAttribute("Field_Allergen")]
        [DatabaseField]
        [ProtectedField]
        public int? AllergenCrossReferenceTableId
        {
            get { return _allergenCrossReferenceTableId; }
            set
            {
                if (_allergenCrossReferenceTableId == value) return;
                _allergenCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(AllergenCrossReferenceTable));
                NotifyOfPropertyChange(nameof(AllergenCrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable AllergenCrossReferenceTable => GetListObject<ListCrossReferenceTable>(AllergenCrossReferenceTableId);

        /// <summary>
        /// Claim table id under RelCl follows the same table-only pattern: equality guard, store,
        /// then notify the resolved table and the id.
        /// </summary>
        [JsonProperty("RelCl")]
        [FieldTokenAttribute("Field_Claim")]
        [DatabaseField]
        [ProtectedField]
        public int? ClaimCrossReferenceTableId
        {
            get { return _claimCrossReferenceTableId; }
            set
            {
                if (_claimCrossReferenceTableId == value) return;
                _claimCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(ClaimCrossReferenceTable));
                NotifyOfPropertyChange(nameof(ClaimCrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable ClaimCrossReferenceTable => GetListObject<ListCrossReferenceTable>(ClaimCrossReferenceTableId);

        /// <summary>
        /// Declaration set table id under RelDeclSet. It is table-only, with notifications limited
        /// to the resolved table and itself.
        /// </summary>
        [JsonProperty("RelDeclSet")]
        [FieldTokenAttribute("Field_DeclarationSet")]
        [DatabaseField]
        [ProtectedField]
        public int? DeclarationSetCrossReferenceTableId
        {
            get { return _declarationSetCrossReferenceTableId; }
            set
            {
                if (_declarationSetCrossReferenceTableId == value) return;
                _declarationSetCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(DeclarationSetCrossReferenceTable));
                NotifyOfPropertyChange(nameof(DeclarationSetCrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable DeclarationSetCrossReferenceTable => GetListObject<ListCrossReferenceTable>(DeclarationSetCrossReferenceTableId);

        /// <summary>
        /// Declaration method table id, stored under JSON key RelMethSet with the
        /// Field_DeclarationMethod token. It follows the table-only pattern.
        /// </summary>
        [JsonProperty("RelMethSet")]
        [FieldTokenAttribute("Field_DeclarationMethod")]
        [DatabaseField]
        [ProtectedField]
        public int? DeclarationMethodCrossReferenceTableId
        {
            get { return _declarationMethodCrossReferenceTableId; }
            set
            {
                if (_declarationMethodCrossReferenceTableId == value) return;
                _declarationMethodCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(DeclarationMethodCrossReferenceTable));
                NotifyOfPropertyChange(nameof(DeclarationMethodCrossReferenceTableId));
            }
        }

        [JsonIgnore]
        public ListCrossReferenceTable DeclarationMethodCrossReferenceTable => GetListObject<ListCrossReferenceTable>(DeclarationMethodCrossReferenceTableId);

        /// <summary>
        /// Declaration category table id under RelDeclCateg, again table-only. An unchanged value,
        /// including null over null, raises nothing.
        /// </summary>
        [JsonProperty("RelDeclCateg")]
        [FieldTokenAttribute("Field_DeclarationCategory")]
        [DatabaseField]
        [ProtectedField]
        public int? DeclarationCategoryCrossReferenceTableId
        {
            get { return _declarationCategoryCrossReferenceTableId; }
            set
            {
                if (_declarationCategoryCrossReferenceTableId == value) return;
                _declarationCategoryCrossReferenceTableId = value;
                NotifyOfPropertyChange(nameof(DeclarationCategoryCrossReferenceTable));
                NotifyOfPropertyChange(nameof(DeclarationCategoryCrossReferenceTableId));
            }
        }

        /// <summary>
        /// Resolved through GetListObject from DeclarationCategoryCrossReferenceTableId on every
        /// read and kept out of JSON by JsonIgnore.
        /// </summary>
        [JsonIgnore]
        public ListCrossReferenceTable DeclarationCategoryCrossReferenceTable => GetListObject<ListCrossReferenceTable>(DeclarationCategoryCrossReferenceTableId);
        #endregion
    }
}
