/*
 * Holds the price-list, recipe and lot-transfer options of a configuration settings blob as
 * nullable ids, flags, dates and one option name, each written to JSON under a short key. Every
 * stored setter returns early when the new value equals the current one. Otherwise it writes the
 * backing field and raises change notifications by name: first for the resolved property that
 * depends on it, where one exists, then for itself. Resolved properties are left out of JSON and
 * are rebuilt on every read, from the stored id through GetListObject or from the stored name
 * through GetByName. The lot-transfer part pairs Do-prefixed flags with Change-prefixed targets,
 * and three dates also have a separate Local companion.
 */
using System;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class ConfigurationSettings : BlobObject, IImportExportOptions
    {
        #region Price list

        /// <summary>
        /// The JSON key "PL2" is what gets written, not the property name. Renaming the property
        /// keeps existing JSON readable, but changing the key would leave JSON written under "PL2"
        /// unmatched, and this property would not be filled on read.
        /// </summary>
        [JsonProperty("PL2")]
        [ProtectedField]
        [FieldToken("Field_Pricelist2")]
        [DatabaseField]
        /// <summary>
        /// Pricelist 2
        /// </summary>
        public int? PriceList2Id
        {
            // Null is a valid stored value here; PriceList2 then passes a null id on to
            // GetListObject.
            get { return this._priceList2Id; }
            set
            {
                // For int? the == operator is lifted: null equals null, and null never equals a
                // number. Setting 7 when the field already holds 7 stops here with no
                // notification; going from null to 7 carries on.
                if (this._priceList2Id == value)
                    return;
                // The field is assigned before the notifications so that listeners reading
                // PriceList2 or PriceList2Id in response already see the new id.
                this._priceList2Id = value;
                // PriceList2 is computed from PriceList2Id, so its name must be raised as well.
                // Raising only the id would leave anything bound to the resolved list object
                // showing the previous price list.
                NotifyOfPropertyChange("PriceList2");
                NotifyOfPropertyChange("PriceList2Id");
            }
        }
        /// <summary>
        /// JsonIgnore keeps the resolved object out of the serialized blob, so only the id under
        /// "PL2" is stored and the object is rebuilt from it.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// Pricelist 2
        /// </summary>
        public ListIngredientPricelist PriceList2
        {
            get
            {
                // The lookup runs on every read and nothing in this class keeps the result, so the
                // first read after the id changes already returns the new list object.
                return GetListObject<ListIngredientPricelist>(this.PriceList2Id, true);
            }
        }

        /// <summary>
        /// Same pattern as PriceList2Id, stored under the key "PL3". The two ids are independent
        /// and may hold the same value.
        /// </summary>
        [JsonProperty("PL3")]
        [ProtectedField]
        [FieldToken("Field_Pricelist3")]
        [DatabaseField]
        /// <summary>
        /// Pricelist 3
        /// </summary>
        public int? PriceList3Id
        {
            get { return this._priceList3Id; }
            set
            {
                // An unchanged value, including null to null, stops here and raises nothing.
                if (this._priceList3Id == value)
                    return;
                this._priceList3Id = value;
                // The name strings must match the property names exactly. A listener keyed on
                // "PriceList3" is refreshed only because of this string.
                NotifyOfPropertyChange("PriceList3");
                NotifyOfPropertyChange("PriceList3Id");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Pricelist 3
        /// </summary>
        public ListIngredientPricelist PriceList3
        {
            get
            {
                // Reads PriceList3Id at call time, so the result follows the id's latest value.
                return GetListObject<ListIngredientPricelist>(this.PriceList3Id, true);
            }
        }

        /// <summary>
        /// The key "PLC" and the field token use different wording from the property name. Only the
        /// property names matter for the notification strings below.
        /// </summary>
        [JsonProperty("PLC")]
        [ProtectedField]
        [FieldToken("Field_ConcentrateIngredientPricelist")]
        [DatabaseField]
        /// <summary>
        /// Pricelist concentrate
        /// </summary>
        public int? IngredientPriceListConcentrateId
        {
            get { return this._ingredientPriceListConcentrateId; }
            set
            {
                // Same lifted nullable comparison as the other id setters: equal values, or two
                // nulls, raise nothing.
                if (this._ingredientPriceListConcentrateId == value)
                    return;
                this._ingredientPriceListConcentrateId = value;
                // The resolved name is raised first and the id second, matching the order used by
                // every two-name setter in this class.
                NotifyOfPropertyChange("IngredientPriceListConcentrate");
                NotifyOfPropertyChange("IngredientPriceListConcentrateId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Pricelist concentrate
        /// </summary>
        public ListIngredientPricelist IngredientPriceListConcentrate
        {
            get
            {
                // Resolves to the same list type as PriceList2 and PriceList3; the three differ
                // only in which stored id they read.
                return GetListObject<ListIngredientPricelist>(this.IngredientPriceListConcentrateId, true);
            }
        }

        #endregion Price list

        #region Recipe

        /// <summary>
        /// This option is stored by name rather than by id, and the read-only BatchWeightOption
        /// turns that name into a BestmixBatchWeightOptions value.
        /// </summary>
        [JsonProperty("BWOn")]
        [DatabaseField]
        [FieldToken("UiLabel_BatchWeightOptions")]
        [EnumNameField("BatchWeightOption")]
        /// <summary>
        /// BatchWeight option by name
        /// </summary>
        public string BatchWeightOptionName
        {
            // Returns the raw stored string, which may be null.
            get { return this._batchWeightOptionName; }
            set
            {
                // Ordinal comparison is case-sensitive and culture-independent. Changing "abc" to
                // "ABC" counts as a change and raises both notifications, while two nulls compare
                // equal and stop here.
                if (string.Equals(this._batchWeightOptionName, value, System.StringComparison.Ordinal))
                    return;
                this._batchWeightOptionName = value;
                // BatchWeightOption has no setter, so this name is the only way to change it.
                // Raising its name here prompts bound views to run the lookup again.
                NotifyOfPropertyChange("BatchWeightOption");
                NotifyOfPropertyChange("BatchWeightOptionName");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// BatchWeight option
        /// </summary>
        public BestmixBatchWeightOptions BatchWeightOption
        {
            get
            {
                // The option is looked up by name on each read. What comes back for a null or
                // unknown name is decided by GetByName.
                return BestmixBatchWeightOptions.GetByName(this.BatchWeightOptionName);
            }
        }

        /// <summary>
        /// Stored under "AST" and resolved into a ListAllergenSelectionTable by
        /// AllergenSelectionTable.
        /// </summary>
        [JsonProperty("AST")]
        [ProtectedField]
        [FieldToken("Field_AllergenSelectionTable")]
        [DatabaseField]
        /// <summary>
        /// AllergenSelectionTable id
        /// </summary>
        public int? AllergenSelectionTableId
        {
            get { return this._allergenSelectionTableId; }
            set
            {
                // A repeated assignment of the same id raises no notification.
                if (this._allergenSelectionTableId == value)
                    return;
                this._allergenSelectionTableId = value;
                NotifyOfPropertyChange("AllergenSelectionTable");
                NotifyOfPropertyChange("AllergenSelectionTableId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// AllergenSelectionTable
        /// </summary>
        public ListAllergenSelectionTable AllergenSelectionTable
        {
            get
            {
                // Passes the nullable id straight through; nothing here checks that the id exists.
                return GetListObject<ListAllergenSelectionTable>(this.AllergenSelectionTableId, true);
            }
        }

        /// <summary>
        /// Shares the field token "Field_AllergenSelectionTable" with AllergenSelectionTableId but
        /// has its own key "ASTr". The two ids are therefore stored and changed separately.
        /// </summary>
        [JsonProperty("ASTr")]
        [ProtectedField]
        [FieldToken("Field_AllergenSelectionTable")]
        [DatabaseField]
        /// <summary>
        /// AllergenSelectionTableRecipe id
        /// </summary>
        public int? AllergenSelectionTableForRecipeId
        {
            get { return this._allergenSelectionTableForRecipeId; }
            set
            {
                // Equality check as in every id setter; only a real change reaches the
                // notifications.
                if (this._allergenSelectionTableForRecipeId == value)
                    return;
                this._allergenSelectionTableForRecipeId = value;
                // The resolved property is named AllergenSelectionTableRecipe, not
                // AllergenSelectionTableForRecipe. This string follows the property's actual name,
                // which differs from the id's name.
                NotifyOfPropertyChange("AllergenSelectionTableRecipe");
                NotifyOfPropertyChange("AllergenSelectionTableForRecipeId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// AllergenSelectionTableRecipe id
        /// </summary>
        public ListAllergenSelectionTable AllergenSelectionTableRecipe
        {
            get
            {
                // Same list type as AllergenSelectionTable; only the id it reads differs.
                return GetListObject<ListAllergenSelectionTable>(this.AllergenSelectionTableForRecipeId, true);
            }
        }

        /// <summary>
        /// Stored under "CST" and resolved into a ListClaimSelectionTable by ClaimSelectionTable.
        /// </summary>
        [JsonProperty("CST")]
        [ProtectedField]
        [FieldToken("Field_ClaimSelectionTable")]
        [DatabaseField]
        /// <summary>
        /// OptinalClaimSelectionTable id
        /// </summary>
        public int? ClaimSelectionTableId
        {
            get { return this._claimSelectionTableId; }
            set
            {
                // Lifted int? comparison: null to null or 3 to 3 stops here; any other pair
                // continues.
                if (this._claimSelectionTableId == value)
                    return;
                this._claimSelectionTableId = value;
                NotifyOfPropertyChange("ClaimSelectionTable");
                NotifyOfPropertyChange("ClaimSelectionTableId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// OptinalClaimSelectionTable id
        /// </summary>
        public ListClaimSelectionTable ClaimSelectionTable
        {
            get
            {
                // Resolved on each read from the current ClaimSelectionTableId.
                return GetListObject<ListClaimSelectionTable>(this.ClaimSelectionTableId, true);
            }
        }

        /// <summary>
        /// Shares the token "Field_ClaimSelectionTable" with ClaimSelectionTableId, while the key
        /// "MCST" keeps the two apart in JSON.
        /// </summary>
        [JsonProperty("MCST")]
        [ProtectedField]
        [FieldToken("Field_ClaimSelectionTable")]
        [DatabaseField]
        /// <summary>
        /// Material optinalClaimSelectionTable id
        /// </summary>
        public int? MaterialClaimSelectionTableId
        {
            get { return this._materialClaimSelectionTableId; }
            set
            {
                // Unchanged values raise nothing, so bindings are not refreshed without cause.
                if (this._materialClaimSelectionTableId == value)
                    return;
                this._materialClaimSelectionTableId = value;
                NotifyOfPropertyChange("MaterialClaimSelectionTable");
                // Both names are raised so that MaterialClaimSelectionTable and its id stay in
                // step for listeners.
                NotifyOfPropertyChange("MaterialClaimSelectionTableId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Material optinalClaimSelectionTable id
        /// </summary>
        public ListClaimSelectionTable MaterialClaimSelectionTable
        {
            get
            {
                // Same list type as ClaimSelectionTable, read from the material id instead.
                return GetListObject<ListClaimSelectionTable>(this.MaterialClaimSelectionTableId, true);
            }
        }

        /// <summary>
        /// A plain flag with no resolved companion, so its setter raises only its own name.
        /// </summary>
        [JsonProperty("xIEq")]
        [DatabaseField]
        [FieldToken("Field_ExecuteIngredientEquationWhenSavingValues")]
        /// <summary>
        /// Save recipe lines -> Calculate/Execute variable equations
        /// </summary>
        public bool ExecuteIngredientEquation
        {
            get { return this._executeIngredientEquation; }
            set
            {
                // Bool equality: assigning true when the flag is already true raises nothing,
                // while toggling it raises one notification.
                if (this._executeIngredientEquation == value)
                    return;
                this._executeIngredientEquation = value;
                NotifyOfPropertyChange("ExecuteIngredientEquation");
            }
        }

        /// <summary>
        /// Another standalone flag, stored under "SEP", with a single notification on change.
        /// </summary>
        [JsonProperty("SEP")]
        [DatabaseField]
        [FieldToken("Field_ShowPreview")]
        /// <summary>
        /// Recipe line -> Show values in preview
        /// </summary>
        public bool ShowEquationPreview
        {
            get { return this._showEquationPreview; }
            set
            {
                // Only a real change from false to true, or true to false, gets past this check.
                if (this._showEquationPreview == value)
                    return;
                this._showEquationPreview = value;
                NotifyOfPropertyChange("ShowEquationPreview");
            }
        }

        /// <summary>
        /// Stored under "IEq" and resolved into a ListEquation by IngredientEquation.
        /// </summary>
        [JsonProperty("IEq")]
        [ProtectedField]
        [FieldToken("Field_Equation")]
        [DatabaseField]
        /// <summary>
        /// Variable Equation id
        /// </summary>
        public int? IngredientEquationId
        {
            get { return this._ingredientEquationId; }
            set
            {
                // Setting the same equation id again leaves the field alone and raises no
                // notification.
                if (this._ingredientEquationId == value)
                    return;
                this._ingredientEquationId = value;
                NotifyOfPropertyChange("IngredientEquation");
                NotifyOfPropertyChange("IngredientEquationId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Variable Equation id
        /// </summary>
        public ListEquation IngredientEquation
        {
            get
            {
                // Rebuilt from IngredientEquationId on each read; a cleared id is passed on as
                // null.
                return GetListObject<ListEquation>(this.IngredientEquationId, true);
            }
        }

        /// <summary>
        /// Unlike its neighbours, this id carries only a JSON key, with no DatabaseField or
        /// FieldToken attribute. It also has no resolved ListEquation property, so its setter
        /// raises only its own name.
        /// </summary>
        [JsonProperty("AIEq")]
        /// <summary>
        /// Alternative Variable Equation
        /// </summary>
        public int? AlternativeIngredientEquationId
        {
            get { return this._alternativeIngredientEquationId; }
            set
            {
                // Same lifted comparison as the other nullable ids.
                if (this._alternativeIngredientEquationId == value)
                    return;
                this._alternativeIngredientEquationId = value;
                // A single notification is enough here because no other property in this class is
                // derived from this id.
                NotifyOfPropertyChange("AlternativeIngredientEquationId");
            }
        }

        /// <summary>
        /// Shares the token "Field_Equation" with IngredientEquationId and
        /// RecipePriceCalculationEquationId. Unlike IngredientEquationId, it has no ProtectedField
        /// attribute. Its key "EvEq" keeps it separate in JSON.
        /// </summary>
        [JsonProperty("EvEq")]
        [FieldToken("Field_Equation")]
        [DatabaseField]
        /// <summary>
        /// Evaluation Equation
        /// </summary>
        public int? EvaluationEquationId
        {
            get { return this._evaluationEquationId; }
            set
            {
                if (this._evaluationEquationId == value)
                    return;
                this._evaluationEquationId = value;
                // The resolved EvaluationEquation is raised first so that readers of it pick up
                // the new id.
                NotifyOfPropertyChange("EvaluationEquation");
                NotifyOfPropertyChange("EvaluationEquationId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Evaluation Equation
        /// </summary>
        public ListEquation EvaluationEquation
        {
            get
            {
                // Resolves through the same ListEquation lookup as IngredientEquation, using a
                // different stored id.
                return GetListObject<ListEquation>(this.EvaluationEquationId, true);
            }
        }

        /// <summary>
        /// Stored under "RpcEq". Like EvaluationEquationId, it has DatabaseField but no
        /// ProtectedField.
        /// </summary>
        [JsonProperty("RpcEq")]
        [FieldToken("Field_Equation")]
        [DatabaseField]
        /// <summary>
        /// Recipe price calculation equation
        /// </summary>
        public int? RecipePriceCalculationEquationId
        {
            get { return this._recipePriceCalculationEquationId; }
            set
            {
                // Equal values, including two nulls, stop here.
                if (this._recipePriceCalculationEquationId == value)
                    return;
                this._recipePriceCalculationEquationId = value;
                NotifyOfPropertyChange("RecipePriceCalculationEquation");
                NotifyOfPropertyChange("RecipePriceCalculationEquationId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Recipe price calculation equation
        /// </summary>
        public ListEquation RecipePriceCalculationEquation
        {
            get
            {
                // The price calculation equation is read from the current id on each access.
                return GetListObject<ListEquation>(this.RecipePriceCalculationEquationId, true);
            }
        }

        #endregion Recipe

        #region LotTransfer

        /// <summary>
        /// The first lot-transfer flag. The Do-prefixed flags are stored as plain booleans,
        /// separate from the Change-prefixed values that sit beside them.
        /// </summary>
        [JsonProperty("dcAT")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeAnimalType")]
        /// <summary>
        /// Change animal type when TransferIn (save)
        /// </summary>
        public bool DoChangeAnimalType
        {
            get { return this._doChangeAnimalType; }
            set
            {
                // Toggling raises one notification; assigning the current value raises none.
                if (this._doChangeAnimalType == value)
                    return;
                this._doChangeAnimalType = value;
                NotifyOfPropertyChange("DoChangeAnimalType");
            }
        }

        /// <summary>
        /// Flag stored under "dcR". Its target is held in ChangeResponsibleId further down.
        /// </summary>
        [JsonProperty("dcR")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeResponsible")]
        /// <summary>
        /// Change responsible when TransferIn (save)
        /// </summary>
        public bool DoChangeResponsible
        {
            get { return this._doChangeResponsible; }
            set
            {
                // Only a real toggle raises a notification.
                if (this._doChangeResponsible == value)
                    return;
                this._doChangeResponsible = value;
                NotifyOfPropertyChange("DoChangeResponsible");
            }
        }

        /// <summary>
        /// Flag stored under "dcSt". Its target is held in ChangeStatusId.
        /// </summary>
        [JsonProperty("dcSt")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeStatus")]
        /// <summary>
        /// Change status when Transfer in (save)
        /// </summary>
        public bool DoChangeStatus
        {
            get { return this._doChangeStatus; }
            set
            {
                if (this._doChangeStatus == value)
                    return;
                this._doChangeStatus = value;
                NotifyOfPropertyChange("DoChangeStatus");
            }
        }

        /// <summary>
        /// Flag stored under "dcCu". Its target is held in ChangeCustomerId.
        /// </summary>
        [JsonProperty("dcCu")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeCustomer")]
        /// <summary>
        /// Change customer when Transfer in (save)
        /// </summary>
        public bool DoChangeCustomer
        {
            get { return this._doChangeCustomer; }
            set
            {
                if (this._doChangeCustomer == value)
                    return;
                this._doChangeCustomer = value;
                NotifyOfPropertyChange("DoChangeCustomer");
            }
        }

        /// <summary>
        /// Flag stored under "dcLId". Its target date is held in ChangeIntakeDate and
        /// ChangeIntakeDateLocal.
        /// </summary>
        [JsonProperty("dcLId")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeLotIntakeDate")]
        /// <summary>
        /// Change intake date when TransferIn (save)
        /// </summary>
        public bool DoChangeIntakeDate
        {
            get { return this._doChangeIntakeDate; }
            set
            {
                if (this._doChangeIntakeDate == value)
                    return;
                this._doChangeIntakeDate = value;
                NotifyOfPropertyChange("DoChangeIntakeDate");
            }
        }

        /// <summary>
        /// A nullable date stored under "cLId". It is the only one of the pair with DatabaseField,
        /// and no resolved property depends on it.
        /// </summary>
        [JsonProperty("cLId")]
        [FieldToken("Field_IntakeDate")]
        [DatabaseField]
        /// <summary>
        /// Change intake date
        /// </summary>
        public DateTime? ChangeIntakeDate
        {
            get { return this._changeIntakeDate; }
            set
            {
                // DateTime equality compares ticks only and ignores Kind. Assigning a value with
                // the same ticks but a different Kind stops here, and the field keeps the old
                // Kind. Null against a date is always a change.
                if (this._changeIntakeDate == value)
                    return;
                this._changeIntakeDate = value;
                NotifyOfPropertyChange("ChangeIntakeDate");
            }
        }
        /// <summary>
        /// The Local companion uses key "cLIdL" and has no DatabaseField attribute. Each setter
        /// notifies only its own name, so changing one date never raises a notification for the
        /// other.
        /// </summary>
        [JsonProperty("cLIdL")]
        [FieldToken("Field_IntakeDate")]
        /// <summary>
        /// Change intake date
        /// </summary>
        public DateTime? ChangeIntakeDateLocal
        {
            get { return this._changeIntakeDateLocal; }
            set
            {
                // Same tick-only comparison as ChangeIntakeDate; the two fields are not kept in
                // step by this code.
                if (this._changeIntakeDateLocal == value)
                    return;
                this._changeIntakeDateLocal = value;
                NotifyOfPropertyChange("ChangeIntakeDateLocal");
            }
        }

        /// <summary>
        /// Flag stored under "dcLAd". Its target dates are ChangeAvailableDate and
        /// ChangeAvailableDateLocal.
        /// </summary>
        [JsonProperty("dcLAd")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeLotAvailableDate")]
        /// <summary>
        /// Change available date when TransferIn (save)
        /// </summary>
        public bool DoChangeAvailableDate
        {
            get { return this._doChangeAvailableDate; }
            set
            {
                if (this._doChangeAvailableDate == value)
                    return;
                this._doChangeAvailableDate = value;
                NotifyOfPropertyChange("DoChangeAvailableDate");
            }
        }

        /// <summary>
        /// Stored under "cLAd" with DatabaseField, while its Local companion is not marked that
        /// way.
        /// </summary>
        [JsonProperty("cLAd")]
        [FieldToken("Field_AvailableDate")]
        [DatabaseField]
        /// <summary>
        /// Change available date
        /// </summary>
        public DateTime? ChangeAvailableDate
        {
            get { return this._changeAvailableDate; }
            set
            {
                // A DateTime? with equal ticks counts as unchanged whatever its Kind, so no
                // notification is raised.
                if (this._changeAvailableDate == value)
                    return;
                this._changeAvailableDate = value;
                NotifyOfPropertyChange("ChangeAvailableDate");
            }
        }
        /// <summary>
        /// Key "cLAdL". It is set and notified independently of ChangeAvailableDate.
        /// </summary>
        [JsonProperty("cLAdL")]
        [FieldToken("Field_AvailableDate")]
        /// <summary>
        /// Change available date
        /// </summary>
        public DateTime? ChangeAvailableDateLocal
        {
            get { return this._changeAvailableDateLocal; }
            set
            {
                if (this._changeAvailableDateLocal == value)
                    return;
                this._changeAvailableDateLocal = value;
                NotifyOfPropertyChange("ChangeAvailableDateLocal");
            }
        }

        /// <summary>
        /// Flag stored under "dcLSLd". Its target dates are ChangeShelfLifeDate and
        /// ChangeShelfLifeDateLocal.
        /// </summary>
        [JsonProperty("dcLSLd")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeLotShelfLifeDate")]
        /// <summary>
        /// Change shelf life date when TransferIn (save)
        /// </summary>
        public bool DoChangeShelfLifeDate
        {
            get { return this._doChangeShelfLifeDate; }
            set
            {
                if (this._doChangeShelfLifeDate == value)
                    return;
                this._doChangeShelfLifeDate = value;
                NotifyOfPropertyChange("DoChangeShelfLifeDate");
            }
        }

        /// <summary>
        /// Stored under "cLSLd". It follows the same single-notification pattern as the other
        /// target dates.
        /// </summary>
        [JsonProperty("cLSLd")]
        [FieldToken("Field_ShelflifeDate")]
        [DatabaseField]
        /// <summary>
        /// Change shelf life date
        /// </summary>
        public DateTime? ChangeShelfLifeDate
        {
            get { return this._changeShelfLifeDate; }
            set
            {
                // Tick-based equality: an unchanged instant raises nothing, and clearing to null
                // raises one notification.
                if (this._changeShelfLifeDate == value)
                    return;
                this._changeShelfLifeDate = value;
                NotifyOfPropertyChange("ChangeShelfLifeDate");
            }
        }
        /// <summary>
        /// Key "cLSLdL". Like the other Local dates, it lacks DatabaseField and notifies only
        /// itself.
        /// </summary>
        [JsonProperty("cLSLdL")]
        [FieldToken("Field_ShelflifeDate")]
        /// <summary>
        /// Change shelf life date
        /// </summary>
        public DateTime? ChangeShelfLifeDateLocal
        {
            get { return this._changeShelfLifeDateLocal; }
            set
            {
                if (this._changeShelfLifeDateLocal == value)
                    return;
                this._changeShelfLifeDateLocal = value;
                NotifyOfPropertyChange("ChangeShelfLifeDateLocal");
            }
        }

        /// <summary>
        /// Target animal type, stored under "cAT". Its resolved ChangeAnimalType is declared
        /// further down, after ChangeResponsibleId.
        /// </summary>
        [JsonProperty("cAT")]
        [ProtectedField]
        [FieldToken("Field_AnimalType")]
        [DatabaseField]
        /// <summary>
        /// AnimalType to change to
        /// </summary>
        public int? ChangeAnimalTypeId
        {
            get { return this._changeAnimalTypeId; }
            set
            {
                // Lifted nullable comparison; equal ids raise nothing.
                if (this._changeAnimalTypeId == value)
                    return;
                this._changeAnimalTypeId = value;
                // Raises "ChangeAnimalType" so that bindings to the resolved ListAnimalType
                // re-read it with the new id.
                NotifyOfPropertyChange("ChangeAnimalType");
                NotifyOfPropertyChange("ChangeAnimalTypeId");
            }
        }

        /// <summary>
        /// Target responsible user, stored under "cR" and resolved into a ListUser by
        /// ChangeResponsible.
        /// </summary>
        [JsonProperty("cR")]
        [ProtectedField]
        [FieldToken("Field_Responsible")]
        [DatabaseField]
        /// <summary>
        /// Responsible user to chage to
        /// </summary>
        public int? ChangeResponsibleId
        {
            get { return this._changeResponsibleId; }
            set
            {
                if (this._changeResponsibleId == value)
                    return;
                this._changeResponsibleId = value;
                // Both names are raised, resolved first, as in the other two-name setters.
                NotifyOfPropertyChange("ChangeResponsible");
                NotifyOfPropertyChange("ChangeResponsibleId");
            }
        }

        [JsonIgnore]
        /// <summary>
        /// AnimalType to change to
        /// </summary>
        public ListAnimalType ChangeAnimalType
        {
            get
            {
                // Rebuilt from ChangeAnimalTypeId on each read.
                return GetListObject<ListAnimalType>(this.ChangeAnimalTypeId, true);
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Responsible user to change to
        /// </summary>
        public ListUser ChangeResponsible
        {
            get
            {
                // Resolves the user list object from the current ChangeResponsibleId.
                return GetListObject<ListUser>(this.ChangeResponsibleId, true);
            }
        }

        /// <summary>
        /// Target status, stored under "cSt", paired with the DoChangeStatus flag.
        /// </summary>
        [JsonProperty("cSt")]
        [ProtectedField]
        [FieldToken("Field_Status")]
        [DatabaseField]
        /// <summary>
        /// Status to change to
        /// </summary>
        public int? ChangeStatusId
        {
            get { return this._changeStatusId; }
            set
            {
                // Assigning the current status id again stops here.
                if (this._changeStatusId == value)
                    return;
                this._changeStatusId = value;
                NotifyOfPropertyChange("ChangeStatus");
                NotifyOfPropertyChange("ChangeStatusId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Status to change to
        /// </summary>
        public ListStatus ChangeStatus
        {
            get
            {
                // Resolved into ListStatus on each read; a null id is passed through unchanged.
                return GetListObject<ListStatus>(this.ChangeStatusId, true);
            }
        }

        /// <summary>
        /// A flag with DatabaseField but no FieldToken, stored under "cATUP". It raises a single
        /// notification.
        /// </summary>
        [JsonProperty("cATUP")]
        [DatabaseField]
        /// <summary>
        /// Update products when Transfer in
        /// </summary>
        public bool ChangeAnimalTypeUpdateProducts
        {
            get { return this._changeAnimalTypeUpdateProducts; }
            set
            {
                // Only a real toggle passes this check.
                if (this._changeAnimalTypeUpdateProducts == value)
                    return;
                this._changeAnimalTypeUpdateProducts = value;
                NotifyOfPropertyChange("ChangeAnimalTypeUpdateProducts");
            }
        }

        /// <summary>
        /// Flag stored under "dcS". Its target is ChangeSiteId.
        /// </summary>
        [JsonProperty("dcS")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeSite")]
        /// <summary>
        /// Change Site when Transfer in (save)
        /// </summary>
        public bool DoChangeSite
        {
            get { return this._doChangeSite; }
            set
            {
                if (this._doChangeSite == value)
                    return;
                this._doChangeSite = value;
                NotifyOfPropertyChange("DoChangeSite");
            }
        }

        /// <summary>
        /// Target site, stored under "cS" and resolved into a ListSite by ChangeSite.
        /// </summary>
        [JsonProperty("cS")]
        [ProtectedField]
        [FieldToken("Field_Site")]
        [DatabaseField]
        /// <summary>
        /// Site to change to
        /// </summary>
        public int? ChangeSiteId
        {
            get { return this._changeSiteId; }
            set
            {
                // Equal site ids, including null to null, stop here.
                if (this._changeSiteId == value)
                    return;
                this._changeSiteId = value;
                NotifyOfPropertyChange("ChangeSite");
                NotifyOfPropertyChange("ChangeSiteId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Site to change to
        /// </summary>
        public ListSite ChangeSite
        {
            get
            {
                // Rebuilt from ChangeSiteId each time it is read.
                return GetListObject<ListSite>(this.ChangeSiteId, true);
            }
        }

        /// <summary>
        /// Target customer, stored under "cC", paired with the DoChangeCustomer flag.
        /// </summary>
        [JsonProperty("cC")]
        [ProtectedField]
        [FieldToken("Field_Customer")]
        [DatabaseField]
        /// <summary>
        /// Customer to change to
        /// </summary>
        public int? ChangeCustomerId
        {
            get { return this._changeCustomerId; }
            set
            {
                // Lifted comparison as for the other ids; only a real change raises notifications.
                if (this._changeCustomerId == value)
                    return;
                this._changeCustomerId = value;
                NotifyOfPropertyChange("ChangeCustomer");
                NotifyOfPropertyChange("ChangeCustomerId");
            }
        }
        [JsonIgnore]
        /// <summary>
        /// Customer to change to
        /// </summary>
        public ListCustomer ChangeCustomer
        {
            get
            {
                // Resolves ListCustomer from the current ChangeCustomerId on every access.
                return GetListObject<ListCustomer>(this.ChangeCustomerId, true);
            }
        }

        /// <summary>
        /// Like ChangeAnimalTypeUpdateProducts, it has DatabaseField but no FieldToken. It is
        /// stored under "cSUP".
        /// </summary>
        [JsonProperty("cSUP")]
        [DatabaseField]
        /// <summary>
        /// Update products when Transfer in
        /// </summary>
        public bool ChangeSiteUpdateProducts
        {
            get { return this._changeSiteUpdateProducts; }
            set
            {
                if (this._changeSiteUpdateProducts == value)
                    return;
                this._changeSiteUpdateProducts = value;
                NotifyOfPropertyChange("ChangeSiteUpdateProducts");
            }
        }

        /// <summary>
        /// A standalone flag like DoChangeEvaporationMethod below; it has no Change-prefixed id
        /// beside it, so it raises one notification.
        /// </summary>
        [JsonProperty("dcT")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeTemplate")]
        /// <summary>
        /// Change template when Transfer in (save)
        /// </summary>
        public bool DoChangeTemplate
        {
            get { return this._doChangeTemplate; }
            set
            {
                if (this._doChangeTemplate == value)
                    return;
                this._doChangeTemplate = value;
                NotifyOfPropertyChange("DoChangeTemplate");
            }
        }

        /// <summary>
        /// The last lot-transfer flag, stored under "dcEM", with the same early return on an
        /// unchanged value.
        /// </summary>
        [JsonProperty("dcEM")]
        [DatabaseField]
        [FieldToken("UiLabel_ChangeEvaporationMethod")]
        /// <summary>
        /// Change Evaporation method when Transfer in (save)
        /// </summary>
        public bool DoChangeEvaporationMethod
        {
            get { return this._doChangeEvaporationMethod; }
            set
            {
                if (this._doChangeEvaporationMethod == value)
                    return;
                this._doChangeEvaporationMethod = value;
                NotifyOfPropertyChange("DoChangeEvaporationMethod");
            }
        }

        #endregion LotTransfer
    }
}
