/*
 * Holds one material row of a formula composition. The row records which material it is (id, type
 * name and concentrate flag), the amounts stored for it, and a large set of visual, reference and
 * previous-solution numbers that views bind to. Most visual amounts are kept in UnboundHelper
 * pairs: a committed Value and an edit copy ValueFE. Writing Value resets ValueFE, and the Diff
 * properties subtract a reference or previous-solution snapshot from the current numbers. Setters
 * return early on an unchanged value and otherwise raise notifications for themselves and the
 * computed properties that depend on them, all routed through one lazily created
 * NotificationHelper. Material, unit, measure, site and customer objects are resolved from their
 * ids on each read.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs
{
    public sealed partial class CompositionValue : BlobValue, IHasFormulaCompositionDecoration, IHasIngredientOverlayDescription, IHasDisplaySequence, IHasIsRecipeBase, IHasMaterialPriceDecoration, IHasSetMaterial, IHasMaterialTypedId, IHasMaterialTypeName, IHasId, ICanHaveDosingPlace, IHasCloneFromId, IHasIsActiveProduct, IHasProductIdAtSave, IHasDynamicNutrientValues
    {
        /// <summary>
        /// The key is built from the three members marked as DomainKeyField, in their declared
        /// order: Id, MaterialTypeName and IsConcentrate. Two rows for the same material therefore
        /// get different keys when one of them is the concentrate row. The setters of all three
        /// properties raise DomainKey for this reason.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Id, MaterialTypeName, IsConcentrate); }
        }

        /// <summary>
        /// Erstellt den Domainkey für ein Composition-Objekt
        /// </summary>
        /// <returns>Key</returns>
        public static string CreateDomainKey(int id, string materialTypeName, bool isConcentrate)
        {
            // The values are packed into an object array in key order and formatted by
            // OverwritableObject.CreateDomainKey. Because the method is static, a caller can
            // compute the key from an id, a type name and a concentrate flag without an instance.
            // It must stay in step with DomainKey, which calls it with the instance's own three
            // fields.
            return OverwritableObject.CreateDomainKey(new object[] { id, materialTypeName, isConcentrate });
        }

        /// <summary>
        /// Each helper holds one visual amount as a pair. Value is the committed number, written to
        /// JSON through the public property. ValueFE is the copy read by the FE properties and the
        /// Diff values. The paired public properties below read and write these two slots, and
        /// ResetVisualValuesFE resets every FE slot at once. The helpers are created with the
        /// instance, so no getter ever sees a null helper.
        /// </summary>
        private UnboundHelper _visualAmountAbsoluteMainHelper = new UnboundHelper();
        private UnboundHelper _visualAmountAbsoluteDMMainHelper = new UnboundHelper();
        private UnboundHelper _visualAmountAbsoluteRefMainHelper = new UnboundHelper();
        private UnboundHelper _visualAmountPercentageHelper = new UnboundHelper();
        private UnboundHelper _visualAmountAbsoluteHelper = new UnboundHelper();
        private UnboundHelper _visualAmountPercentageDMHelper = new UnboundHelper();
        private UnboundHelper _visualAmountPercentageRefHelper = new UnboundHelper();
        private UnboundHelper _visualAmountPercentageExternalSumHelper = new UnboundHelper();
        private UnboundHelper _visualAmountPercentageMainHelper = new UnboundHelper();
        private UnboundHelper _visualAmountPercentageDMMainHelper = new UnboundHelper();
        private UnboundHelper _visualAmountPercentageRefMainHelper = new UnboundHelper();

        /// <summary>
        /// Erstellt eine neue CompositionValue-Instanz
        /// </summary>
        public CompositionValue()
        {
        }

        /// <summary>
        /// Erstellt eine neue CompositionValue-Instanz
        /// </summary>
        public CompositionValue(string materialTypeName, int id, bool isConcentrate = false)
        {
            // SetMaterial goes through the Id and MaterialTypeName setters, so the key, material
            // and type notifications fire even while the object is being constructed.
            SetMaterial(id, materialTypeName);
            IsConcentrate = isConcentrate;

            // The stored amounts start at zero rather than null, and the amount base is set to the
            // percentage base. A new row therefore reads as an explicit zero percentage amount,
            // not as an amount that was never set.
            AmountAbsolute = 0;
            AmountOnBase = 0;
            AmountBaseName = BestmixAmountBase.Percentage.Name;

            // Only these three visual amounts are initialised; every other visual, reference and
            // previous-solution value keeps its default. Each Value setter also resets its FE
            // copy. Because 0 is below the tolerance used by InComposition and Rejected, a freshly
            // constructed row reads as rejected and not in composition until a Main percentage is
            // set or AlwaysShow is switched on.
            VisualAmountPercentageMain = 0;
            VisualAmountAbsolute = 0;
            VisualAmountPercentage = 0;
        }

        /// <summary>
        /// Erstellt eine neue CompositionValue-Instanz
        /// </summary>
        public CompositionValue(NorrorelTypedId materialTypedId, bool isConcentrate = false)
            : this(materialTypedId.DomainTypeName, materialTypedId.Id, isConcentrate)
        {
        }

        /// <summary>
        /// Id is assigned before MaterialTypeName, so listeners woken by the Id notifications
        /// briefly see the new id together with the old type name. Each setter skips its
        /// notifications when its value is unchanged, so calling this with the current material
        /// raises nothing.
        /// </summary>
        public void SetMaterial(int id, string materialTypeName)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
        }

        #region Id

        /// <summary>
        /// Repräsentiert die Id des Materials im Mix
        /// </summary>
        [DomainKeyField(1), ProtectedField, DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get { return _id; }
            set
            {
                // Id is a key field, so changing it makes the row a different domain entity. Every
                // property that reads Id is notified: the key, the typed id, the resolved Material
                // and everything taken from it (descriptions and sequences), and the two
                // ingredient ids. CloneFromId, when set, takes over the Material lookup, but the
                // key and typed id still use Id.
                if (_id == value) return;

                _id = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialDescription");
                NotifyOfPropertyChange("MaterialExtendedDescription");
                NotifyOfPropertyChange("MaterialSequence");
                NotifyOfPropertyChange("DisplaySequence");
                // The explicit IHasDisplaySequence implementation is announced under its fully
                // qualified interface name. Listeners bound through the interface member are
                // refreshed as well as those bound to the public DisplaySequence.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange("IngredientId");
                NotifyOfPropertyChange("DosingPlaceIngredientId");
                NotifyOfPropertyChange("Id");
            }
        }
        private int _id;
        #endregion
        
        #region CloneFromId

        /// <summary>
        /// When set, this id replaces Id for resolving Material, so the description, extended
        /// description and material sequence come from another material. The row's own Id, key and
        /// typed id are untouched. Example: with Id 3 and CloneFromId 7, Material reads material 7;
        /// setting CloneFromId back to null reads material 3 again.
        /// </summary>
        [JsonProperty("CID")]
        public int? CloneFromId
        {
            get { return _cloneFromId; }
            set
            {
                if (_cloneFromId == value) return;

                _cloneFromId = value;
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialDescription");
                NotifyOfPropertyChange("MaterialExtendedDescription");
                NotifyOfPropertyChange("MaterialSequence");
                NotifyOfPropertyChange("DisplaySequence");
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange("CloneFromId");
            }
        }
        private int? _cloneFromId;
        #endregion
        #region ProductIdAtSave

        /// <summary>
        /// Stored in the database and in JSON, but no computed property in this class reads it, so
        /// only its own notification is raised.
        /// </summary>
        [DatabaseField]
        [JsonProperty("PIDAS")]
        public int? ProductIdAtSave
        {
            get { return _productIdAtSave; }
            set
            {
                if (_productIdAtSave == value) return;

                _productIdAtSave = value;
                NotifyOfPropertyChange("ProductIdAtSave");
            }
        }
        private int? _productIdAtSave;
        #endregion

        #region MaterialTypeName

        /// <summary>
        /// Repräsentiert den Typ des verfügbaren Materials wie z.B. Recipe, Ingredient, Group ...
        /// </summary>
        [RequiredField, DomainKeyField(2), ProtectedField, DatabaseField, FieldToken("Field_MaterialType")]
        [JsonProperty("MTN")]
        [EnumNameField("MaterialType")]
        public string MaterialTypeName
        {
            get { return _materialTypeName; }
            set
            {
                // The names are compared ordinally, so a difference only in letter case still
                // counts as a change and fires the full list. MaterialType, MaterialTypedId, the
                // type tests, the material lookups and the ingredient ids are all recomputed from
                // this string on every read. The string is also a key field, which is why
                // DomainKey is raised first.
                if (String.Equals(_materialTypeName, value, StringComparison.Ordinal)) return;

                _materialTypeName = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("MaterialType");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("MaterialDescription");
                NotifyOfPropertyChange("MaterialExtendedDescription");
                NotifyOfPropertyChange("MaterialSequence");
                NotifyOfPropertyChange("DisplaySequence");
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange("MaterialTypedId");
                NotifyOfPropertyChange("IsIngredient");
                NotifyOfPropertyChange("IsLot");
                NotifyOfPropertyChange("IsRecipe");
                NotifyOfPropertyChange("IsRecipeBase");
                NotifyOfPropertyChange("IsInclude");
                NotifyOfPropertyChange("IsProduct");
                NotifyOfPropertyChange("IsHistoricalProduct");
                NotifyOfPropertyChange("IsProductMaster");
                NotifyOfPropertyChange("IsProductionOrder");
                NotifyOfPropertyChange("IngredientId");
                NotifyOfPropertyChange("DosingPlaceIngredientId");
                NotifyOfPropertyChange("MaterialTypeName");
            }
        }
        private string _materialTypeName;
        #endregion

        #region MaterialType

        /// <summary>
        /// Schließt NorrorelEnums.NorrorelDomainType auf, ob es sich hierbei um Zutat, Lot, Rezept, … handelt
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            // Parsed from MaterialTypeName on every read, never cached. What GetByName returns for
            // a null or unknown name is decided by NorrorelDomainType. Material passes this parsed
            // type to its list lookup.
            get
            {
                return NorrorelDomainType.GetByName(MaterialTypeName);
            }
        }
        #endregion

        #region MaterialTypedId

        /// <summary>
        /// Tupel aus MaterialTypeName und Id
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            // A new typed id is built on each read from the current type name and Id. Both of
            // those setters notify it, and it ignores CloneFromId.
            get
            {
                return NorrorelTypedId.Create(MaterialTypeName, Id);
            }
        }
        #endregion

        #region IsIngredient

        /// <summary>
        /// Zeigt an, ob der verfügbare Typ [MaterialTypeName] eine Zutat ist.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient
        {
            // Like most of the type tests below, this delegates the decision to DomainTypeHelper
            // using only the type name string. IngredientId and MaterialDescription instead
            // compare against the Ingredient type name directly.
            get
            {
                return DomainTypeHelper.IsIngredient(MaterialTypeName);
            }
        }
        #endregion

        #region IsLot

        /// <summary>
        /// Zeigt an, ob der verfügbare Typ [MaterialTypeName] ein Lot ist.
        /// </summary>
        [JsonIgnore]
        public bool IsLot
        {
            // Plain string equality against the Lot type name, so a null MaterialTypeName gives
            // false.
            get
            {
                return MaterialTypeName == BestmixDomainType.Lot.Name;
            }
        }
        #endregion

        #region IsRecipe

        /// <summary>
        /// Zeigt an, ob der verfügbare Typ [MaterialTypeName] ein Rezept ist.
        /// </summary>
        [JsonIgnore]
        public bool IsRecipe
        {
            get
            {
                return DomainTypeHelper.IsRecipe(MaterialTypeName);
            }
        }
        #endregion

        #region IsRecipeBase

        /// <summary>
        /// Zeigt an, ob der verfügbare Typ [MaterialTypeName] ein Rezept ist.
        /// </summary>
        [JsonIgnore]
        public bool IsRecipeBase
        {
            // IsActiveIngredientRecipeOrProduct combines this test with IsIngredient. Changing
            // what DomainTypeHelper counts as a recipe base therefore also changes which rows
            // count as active.
            get
            {
                return DomainTypeHelper.IsRecipeBase(MaterialTypeName);
            }
        }
        #endregion

        #region IsInclude

        /// <summary>
        /// Zeigt an, ob der verfügbare Typ [MaterialTypeName] ein Include ist.
        /// </summary>
        [JsonIgnore]
        public bool IsInclude
        {
            get
            {
                return DomainTypeHelper.IsInclude(MaterialTypeName);
            }
        }
        #endregion

        #region IsProduct

        /// <summary>
        /// Zeigt an, ob der verfügbare Typ [MaterialTypeName] ein Product ist.
        /// </summary>
        [JsonIgnore]
        public bool IsProduct
        {
            // IsHistoricalProduct combines this test with IsActiveProduct: a product row whose
            // IsActiveProduct flag is false counts as historical.
            get
            {
                return DomainTypeHelper.IsProduct(MaterialTypeName);
            }
        }
        #endregion

        #region IsProductMaster

        /// <summary>
        /// Zeigt an, ob der verfügbare Typ [MaterialTypeName] ein ProductMaster ist.
        /// </summary>
        [JsonIgnore]
        public bool IsProductMaster
        {
            get
            {
                return DomainTypeHelper.IsProductMaster(MaterialTypeName);
            }
        }
        #endregion

        #region IsProductionOrder

        /// <summary>
        /// Zeigt an, ob der verfügbare Typ [MaterialTypeName] ein ProductionOrder ist.
        /// </summary>
        [JsonIgnore]
        public bool IsProductionOrder
        {
            get
            {
                return DomainTypeHelper.IsProductionOrder(MaterialTypeName);
            }
        }
        #endregion

        #region Material
        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                // The list object is looked up by the type parsed from MaterialTypeName and by
                // CloneFromId when set, otherwise by Id. The result is converted with as, so an
                // object that is not an IMaterial, or no object at all, yields null. The
                // description and sequence properties built on it use ?. and read null in that
                // case.
                return GetListObject(MaterialType, CloneFromId ?? Id) as IMaterial;
            }
        }
        #endregion

        #region IsConcentrate

        /// <summary>
        /// Repräsentiert den Konzentratstatus
        /// </summary>
        [RequiredField, DomainKeyField(3), ProtectedField, JsonProperty("C"), DatabaseField, FieldToken("Field_Concentrate")]
        public bool IsConcentrate
        {
            get { return _isConcentrate; }
            set
            {
                // Besides changing the key, this flag switches the FE getters of the percentage,
                // absolute, DM and Ref amounts over to their Main counterparts. It also turns
                // every Concentrate value from null into a number. All of those properties are
                // notified so that bound views pick up the switch.
                if (_isConcentrate == value) return;

                _isConcentrate = value;
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("VisualAmountPercentageFE");
                NotifyOfPropertyChange("DiffVisualAmountPercentage");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentage");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountAbsoluteFE");
                NotifyOfPropertyChange("VisualAmountPercentageDMFE");
                NotifyOfPropertyChange("DiffVisualAmountPercentageDM");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageDM");
                NotifyOfPropertyChange("VisualAmountPercentageRefFE");
                NotifyOfPropertyChange("DiffVisualAmountPercentageRef");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageRef");
                NotifyOfPropertyChange("VisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("ReferenceDiffIngoingWeightConcentrate");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("VisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("ReferenceDiffPercentConcentrate");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("ReferenceVisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("IsConcentrate");
            }
        }
        private bool _isConcentrate;
        #endregion
        #region EvaporationFactorConcentrate

        /// <summary>
        /// Multiplies both VisualAmountPercentage and PreviousSolutionVisualAmountPercentage into
        /// the absolute concentrate amounts. Example: a percentage of 20 with a factor of 0.8 reads
        /// 16. It is compared with exact double equality, so any difference however small counts as
        /// a change. It is not marked as a database field and defaults to 0, so absolute
        /// concentrate amounts read 0 until it is set.
        /// </summary>
        [JsonProperty("EvCon")]
        public double EvaporationFactorConcentrate
        {
            get { return _evaporationFactorConcentrate; }
            set
            {
                if (_evaporationFactorConcentrate == value) return;

                _evaporationFactorConcentrate = value;
                NotifyOfPropertyChange("VisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("ReferenceDiffIngoingWeightConcentrate");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("EvaporationFactorConcentrate");
            }
        }
        private double _evaporationFactorConcentrate;

        #endregion
        #region AmountOnBase

        /// <summary>
        /// Repräsentiert den Wert der Zugabe des Verfügbaren - je nach Darstellungsart in Bezug auf kg, l, …
        /// </summary>
        [JsonProperty("V")]
        [DatabaseField, FieldToken("Value")]
        public Nullable<double> AmountOnBase
        {
            get { return _amountOnBase; }
            set
            {
                // RejectedOnBase reads this value, so it is notified as well. Setting null makes
                // RejectedOnBase true.
                if (_amountOnBase == value) return;

                _amountOnBase = value;
                NotifyOfPropertyChange("RejectedOnBase");
                NotifyOfPropertyChange("AmountOnBase");
            }
        }
        private double? _amountOnBase;
        #endregion

        #region AmountBaseName

        [JsonProperty("B")]
        [DatabaseField, EnumNameField("AmountBase")]
        public string AmountBaseName
        {
            get { return _amountBase; }
            set
            {
                // String.Equals on two strings compares ordinally, the same as the
                // MaterialTypeName setter. AmountBase is parsed from this name on each read, so it
                // is raised together with the name.
                if (String.Equals(_amountBase, value)) return;

                _amountBase = value;
                NotifyOfPropertyChange("AmountBase");
                NotifyOfPropertyChange("AmountBaseName");
            }
        }
        private string _amountBase;
        #endregion

        #region AmountBase

        /// <summary>
        /// Schließt NorrorelEnums.BestmixAmountBase auf, in Bezug auf kg, l, …
        /// </summary>
        [JsonIgnore]
        public BestmixAmountBase AmountBase
        {
            get
            {
                // Parsed on every read; the constructor sets the name to the percentage base,
                // while the parameterless constructor leaves it null.
                return BestmixAmountBase.GetByName(AmountBaseName);
            }
        }
        #endregion

        #region AmountAbsolute

        /// <summary>
        /// Written to JSON but, unlike AmountOnBase, not marked as a database field. No computed
        /// property in this class reads it.
        /// </summary>
        [JsonProperty("AmtAbs")]
        public Nullable<double> AmountAbsolute
        {
            get { return _amountAbsolut; }
            set
            {
                if (_amountAbsolut == value) return;

                _amountAbsolut = value;
                NotifyOfPropertyChange("AmountAbsolute");
            }
        }
        private double? _amountAbsolut;
        #endregion
        #region RecipeAmount
        /// <summary>
        /// Like AmountAbsolute, it is a JSON-only value with no dependents here.
        /// </summary>
        [JsonProperty("PPRA")]
        public Nullable<double> RecipeAmount
        {
            get { return _recipeAmount; }
            set
            {
                if (_recipeAmount == value) return;

                _recipeAmount = value;
                NotifyOfPropertyChange("RecipeAmount");
            }
        }
        private double? _recipeAmount;
        #endregion

        /// <summary>
        /// Sets the FE copy of all eleven helper-backed amounts to each helper's ResetValue,
        /// leaving every committed Value as it is. The public FE setters are used, so each copy
        /// that actually changes raises its own notifications and its Diff values. For a
        /// concentrate row, the percentage, absolute, DM and Ref FE setters compare against the
        /// Main FE getters, so a reset value equal to the Main value is skipped for those.
        /// </summary>
        public void ResetVisualValuesFE()
        {
            VisualAmountAbsoluteMainFE = _visualAmountAbsoluteMainHelper.ResetValue;
            VisualAmountAbsoluteDMMainFE = _visualAmountAbsoluteDMMainHelper.ResetValue;
            VisualAmountAbsoluteRefMainFE = _visualAmountAbsoluteRefMainHelper.ResetValue;
            VisualAmountPercentageFE = _visualAmountPercentageHelper.ResetValue;
            VisualAmountAbsoluteFE = _visualAmountAbsoluteHelper.ResetValue;
            VisualAmountPercentageDMFE = _visualAmountPercentageDMHelper.ResetValue;
            VisualAmountPercentageRefFE = _visualAmountPercentageRefHelper.ResetValue;
            VisualAmountPercentageExternalSumFE = _visualAmountPercentageExternalSumHelper.ResetValue;
            VisualAmountPercentageMainFE = _visualAmountPercentageMainHelper.ResetValue;
            VisualAmountPercentageDMMainFE = _visualAmountPercentageDMMainHelper.ResetValue;
            VisualAmountPercentageRefMainFE = _visualAmountPercentageRefMainHelper.ResetValue;
        }

        #region VisualAmountAbsoluteMain and FE

        [JsonProperty("VAbsMain")]
        public Nullable<double> VisualAmountAbsoluteMain
        {
            get { return _visualAmountAbsoluteMainHelper.Value; }
            set
            {
                // The guard compares through the getter, that is against the helper's committed
                // Value. After storing, the FE copy is reset through its own setter, which raises
                // the Diff and previous-solution Diff notifications. Committing a value therefore
                // also refreshes every difference shown for this column.
                if (VisualAmountAbsoluteMain == value) return;

                _visualAmountAbsoluteMainHelper.Value = value;
                VisualAmountAbsoluteMainFE = _visualAmountAbsoluteMainHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountAbsoluteMain");
            }
        }

        // entspricht Editverwendung
        [JsonIgnore]
        public Nullable<double> VisualAmountAbsoluteMainFE
        {
            // The edit copy is what DiffVisualAmountAbsoluteMain and
            // PreviousSolutionDiffVisualAmountAbsoluteMain subtract from, not the committed Value.
            // VisualAmountAbsoluteFE is also notified, because a concentrate row returns this copy
            // from that getter.
            get { return _visualAmountAbsoluteMainHelper.ValueFE; }
            set
            {
                if (VisualAmountAbsoluteMainFE == value) return;

                _visualAmountAbsoluteMainHelper.ValueFE = value;
                NotifyOfPropertyChange("VisualAmountAbsoluteFE");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("DiffVisualAmountAbsoluteMain");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteMain");
                NotifyOfPropertyChange("VisualAmountAbsoluteMainFE");
            }
        }
        #endregion
        #region VisualAmountAbsoluteDMMain and FE
        [JsonProperty("VAbsDmMain")]
        public Nullable<double> VisualAmountAbsoluteDMMain
        {
            get { return _visualAmountAbsoluteDMMainHelper.Value; }
            set
            {
                // Same pairing as the absolute Main column: storing Value resets the FE copy, and
                // the FE setter carries the Diff notifications.
                if (VisualAmountAbsoluteDMMain == value) return;

                _visualAmountAbsoluteDMMainHelper.Value = value;
                VisualAmountAbsoluteDMMainFE = _visualAmountAbsoluteDMMainHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountAbsoluteDMMain");
            }
        }

        // entspricht Editverwendung
        [JsonIgnore]
        public Nullable<double> VisualAmountAbsoluteDMMainFE
        {
            get { return _visualAmountAbsoluteDMMainHelper.ValueFE; }
            set
            {
                // Only the two DM Main absolute Diffs read this copy. No concentrate getter
                // redirects to it, so no other FE property is notified.
                if (VisualAmountAbsoluteDMMainFE == value) return;

                _visualAmountAbsoluteDMMainHelper.ValueFE = value;
                NotifyOfPropertyChange("DiffVisualAmountAbsoluteDMMain");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteDMMain");
                NotifyOfPropertyChange("VisualAmountAbsoluteDMMainFE");
            }
        }
        #endregion
        #region VisualAmountAbsoluteRefMain and FE

        [JsonProperty("VAbsRefMain")]
        public Nullable<double> VisualAmountAbsoluteRefMain
        {
            get { return _visualAmountAbsoluteRefMainHelper.Value; }
            set
            {
                // Same pairing again: the committed Value is stored and the FE copy is reset to
                // the helper's ResetValue.
                if (VisualAmountAbsoluteRefMain == value) return;

                _visualAmountAbsoluteRefMainHelper.Value = value;
                VisualAmountAbsoluteRefMainFE = _visualAmountAbsoluteRefMainHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountAbsoluteRefMain");
            }
        }

        // entspricht Editverwendung
        [JsonIgnore]
        public Nullable<double> VisualAmountAbsoluteRefMainFE
        {
            get { return _visualAmountAbsoluteRefMainHelper.ValueFE; }
            set
            {
                // Read only by the two Ref Main absolute Diffs.
                if (VisualAmountAbsoluteRefMainFE == value) return;

                _visualAmountAbsoluteRefMainHelper.ValueFE = value;
                NotifyOfPropertyChange("DiffVisualAmountAbsoluteRefMain");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteRefMain");
                NotifyOfPropertyChange("VisualAmountAbsoluteRefMainFE");
            }
        }
        #endregion

        #region VisualAmountAbsoluteRef

        /// <summary>
        /// A single stored value with no FE copy. Nothing in this class derives from it, unlike the
        /// Main absolute amounts above.
        /// </summary>
        [JsonProperty("VAbsRef")]
        public Nullable<double> VisualAmountAbsoluteRef
        {
            get { return _visualAmountAbsoluteRef; }
            set
            {
                if (_visualAmountAbsoluteRef == value) return;

                _visualAmountAbsoluteRef = value;
                NotifyOfPropertyChange("VisualAmountAbsoluteRef");
            }
        }
        private double? _visualAmountAbsoluteRef;
        #endregion
        #region VisualAmountPercentage and FE

        [JsonProperty("VPerc")]
        public Nullable<double> VisualAmountPercentage
        {
            get { return _visualAmountPercentageHelper.Value; }
            set
            {
                // VisualAmountAbsoluteConcentrate, VisualAmountPercentageConcentrate and their
                // reference and previous-solution Diffs read this committed Value, not the FE
                // copy, so all of them are notified here rather than from the FE setter.
                if (VisualAmountPercentage == value) return;

                _visualAmountPercentageHelper.Value = value;
                VisualAmountPercentageFE = _visualAmountPercentageHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("ReferenceDiffIngoingWeightConcentrate");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("ReferenceDiffPercentConcentrate");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("VisualAmountPercentage");
            }
        }

        // entspricht KD im Editmodus bzw. Gesamtergebnis im Anzeigemodus
        [JsonIgnore]
        public Nullable<double> VisualAmountPercentageFE
        {
            get
            {
                // it doesn't make sense to change the percentage amount of a concentrate due to purely subordinate role in formula
                if (IsConcentrate) return VisualAmountPercentageMainFE;
                return _visualAmountPercentageHelper.ValueFE;
            }
            set
            {
                // The guard reads the concentrate-aware getter, so on a concentrate row it
                // compares against VisualAmountPercentageMainFE. A different value is still stored
                // in this pair's own FE slot, but the getter keeps returning the Main value while
                // IsConcentrate is true. Example: a concentrate row with a Main FE of 4; setting 5
                // stores 5 yet the getter reads 4, and setting 4 stores nothing.
                if (VisualAmountPercentageFE == value) return;

                _visualAmountPercentageHelper.ValueFE = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentage");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentage");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountPercentageFE");
            }
        }
        #endregion
        #region VisualAmountAbsolute and FE

        [JsonProperty("VIPerc")]
        public Nullable<double> VisualAmountAbsolute
        {
            get { return _visualAmountAbsoluteHelper.Value; }
            set
            {
                // ReferenceDiffIngoingWeightSubRecipe and PreviousSolutionDiffVisualAmountAbsolute
                // subtract from this committed Value, so they are raised here. The FE setter
                // raises neither of them.
                if (VisualAmountAbsolute == value) return;

                _visualAmountAbsoluteHelper.Value = value;
                VisualAmountAbsoluteFE = _visualAmountAbsoluteHelper.ResetValue;
                NotifyOfPropertyChange("ReferenceDiffIngoingWeightSubRecipe");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsolute");
                NotifyOfPropertyChange("VisualAmountAbsolute");
            }
        }

        // entspricht KitoD im Editmodus bzw. Gesamtergebnis im Anzeigemodus
        [JsonIgnore]
        public Nullable<double> VisualAmountAbsoluteFE
        {
            get
            {
                // it doesn't make sense to change the absolute amount of a concentrate due to purely subordinate role in formula
                if (IsConcentrate) return VisualAmountAbsoluteMainFE;
                return _visualAmountAbsoluteHelper.ValueFE;
            }
            set
            {
                // As with VisualAmountPercentageFE, the guard reads the concentrate-aware getter.
                // A value stored on a concentrate row stays hidden behind
                // VisualAmountAbsoluteMainFE until IsConcentrate is cleared. No Diff in this class
                // reads this copy, so only VisualAmountOnType is refreshed.
                if (VisualAmountAbsoluteFE == value) return;

                _visualAmountAbsoluteHelper.ValueFE = value;
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountAbsoluteFE");
            }
        }
        #endregion
        #region VisualAmountPercentageDM and FE
        [JsonProperty("VPercDm")]
        public Nullable<double> VisualAmountPercentageDM
        {
            get { return _visualAmountPercentageDMHelper.Value; }
            set
            {
                // Only its own name is raised here; the Diffs depend on the FE copy and are
                // notified from its setter, which the reset line reaches.
                if (VisualAmountPercentageDM == value) return;

                _visualAmountPercentageDMHelper.Value = value;
                VisualAmountPercentageDMFE = _visualAmountPercentageDMHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountPercentageDM");
            }
        }

        // entspricht KD im Editmodus bzw. Gesamtergebnis im Anzeigemodus
        [JsonIgnore]
        public Nullable<double> VisualAmountPercentageDMFE
        {
            get
            {
                // it doesn't make sense to change the percentage amount of a concentrate due to purely subordinate role in formula
                if (IsConcentrate) return VisualAmountPercentageDMMainFE;
                return _visualAmountPercentageDMHelper.ValueFE;
            }
            set
            {
                // On a concentrate row the guard compares against VisualAmountPercentageDMMainFE,
                // because the getter returns that value there.
                if (VisualAmountPercentageDMFE == value) return;

                _visualAmountPercentageDMHelper.ValueFE = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentageDM");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageDM");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountPercentageDMFE");
            }
        }
        #endregion
        #region VisualAmountPercentageRef and FE

        [JsonProperty("VPercRef")]
        public Nullable<double> VisualAmountPercentageRef
        {
            get { return _visualAmountPercentageRefHelper.Value; }
            set
            {
                // Same pattern as the DM pair: the Value setter resets the copy, and the FE setter
                // raises the Diffs.
                if (VisualAmountPercentageRef == value) return;

                _visualAmountPercentageRefHelper.Value = value;
                VisualAmountPercentageRefFE = _visualAmountPercentageRefHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountPercentageRef");
            }
        }

        // entspricht KD im Editmodus bzw. Gesamtergebnis im Anzeigemodus
        [JsonIgnore]
        public Nullable<double> VisualAmountPercentageRefFE
        {
            get
            {
                // it doesn't make sense to change the percentage amount of a concentrate due to purely subordinate role in formula
                if (IsConcentrate) return VisualAmountPercentageRefMainFE;
                return _visualAmountPercentageRefHelper.ValueFE;
            }
            set
            {
                // On a concentrate row the guard compares against VisualAmountPercentageRefMainFE,
                // which the getter returns there.
                if (VisualAmountPercentageRefFE == value) return;

                _visualAmountPercentageRefHelper.ValueFE = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentageRef");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageRef");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountPercentageRefFE");
            }
        }
        #endregion
        #region VisualAmountPercentageExternalSum and FE
        [JsonProperty("VPercES")]
        public Nullable<double> VisualAmountPercentageExternalSum
        {
            get { return _visualAmountPercentageExternalSumHelper.Value; }
            set
            {
                // Storing the committed sum resets its FE copy. No Diff is defined for this pair.
                if (VisualAmountPercentageExternalSum == value) return;

                _visualAmountPercentageExternalSumHelper.Value = value;
                VisualAmountPercentageExternalSumFE = _visualAmountPercentageExternalSumHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountPercentageExternalSum");
            }
        }

        // entspricht KgvT
        [JsonIgnore]
        public Nullable<double> VisualAmountPercentageExternalSumFE
        {
            get { return _visualAmountPercentageExternalSumHelper.ValueFE; }
            set
            {
                // This copy only feeds VisualAmountOnType, and no concentrate getter redirects to
                // it.
                if (VisualAmountPercentageExternalSumFE == value) return;

                _visualAmountPercentageExternalSumHelper.ValueFE = value;
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("VisualAmountPercentageExternalSumFE");
            }
        }
        #endregion

        #region VisualAmountPercentageMain and FE

        [JsonProperty("VPercMain")]
        public Nullable<double> VisualAmountPercentageMain
        {
            get { return _visualAmountPercentageMainHelper.Value; }
            set
            {
                // InComposition, HasCompositionValue and Rejected test the committed Main
                // percentage, not the FE copy, so those three are notified here. Their tolerance
                // rule makes a value such as 0.0000005 count as no amount.
                if (VisualAmountPercentageMain == value) return;

                _visualAmountPercentageMainHelper.Value = value;
                VisualAmountPercentageMainFE = _visualAmountPercentageMainHelper.ResetValue;
                NotifyOfPropertyChange("InComposition");
                NotifyOfPropertyChange("HasCompositionValue");
                NotifyOfPropertyChange("Rejected");
                NotifyOfPropertyChange("VisualAmountPercentageMain");
            }
        }

        // entspricht KD im Editmodus bzw. Gesamtergebnis im Anzeigemodus
        [JsonIgnore]
        public Nullable<double> VisualAmountPercentageMainFE
        {
            get { return _visualAmountPercentageMainHelper.ValueFE; }
            set
            {
                // On a concentrate row VisualAmountPercentageFE returns this copy, so the plain
                // percentage FE and its two Diffs are announced along with the Main Diffs. The
                // notifications are raised whether or not the row is a concentrate.
                if (VisualAmountPercentageMainFE == value) return;

                _visualAmountPercentageMainHelper.ValueFE = value;
                NotifyOfPropertyChange("VisualAmountPercentageFE");
                NotifyOfPropertyChange("DiffVisualAmountPercentage");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentage");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("DiffVisualAmountPercentageMain");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageMain");
                NotifyOfPropertyChange("VisualAmountPercentageMainFE");
            }
        }

        #endregion
        #region VisualAmountPercentageDMMain and FE
        [JsonProperty("VPercDmMain")]
        public Nullable<double> VisualAmountPercentageDMMain
        {
            get { return _visualAmountPercentageDMMainHelper.Value; }
            set
            {
                // Committing resets the FE copy; the DM Main Diffs and the concentrate DM getter
                // depend on that copy.
                if (VisualAmountPercentageDMMain == value) return;

                _visualAmountPercentageDMMainHelper.Value = value;
                VisualAmountPercentageDMMainFE = _visualAmountPercentageDMMainHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountPercentageDMMain");
            }
        }

        // entspricht KD im Editmodus bzw. Gesamtergebnis im Anzeigemodus
        [JsonIgnore]
        public Nullable<double> VisualAmountPercentageDMMainFE
        {
            get { return _visualAmountPercentageDMMainHelper.ValueFE; }
            set
            {
                // VisualAmountPercentageDMFE returns this copy on a concentrate row, so it and its
                // Diffs are raised together with the DM Main Diffs.
                if (VisualAmountPercentageDMMainFE == value) return;

                _visualAmountPercentageDMMainHelper.ValueFE = value;
                NotifyOfPropertyChange("VisualAmountPercentageDMFE");
                NotifyOfPropertyChange("DiffVisualAmountPercentageDM");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageDM");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("DiffVisualAmountPercentageDMMain");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageDMMain");
                NotifyOfPropertyChange("VisualAmountPercentageDMMainFE");
            }
        }
        #endregion
        #region VisualAmountPercentageRefMain and FE

        [JsonProperty("VPercRefMain")]
        public Nullable<double> VisualAmountPercentageRefMain
        {
            get { return _visualAmountPercentageRefMainHelper.Value; }
            set
            {
                // Committing resets the FE copy, whose setter raises the Ref Main Diffs.
                if (VisualAmountPercentageRefMain == value) return;

                _visualAmountPercentageRefMainHelper.Value = value;
                VisualAmountPercentageRefMainFE = _visualAmountPercentageRefMainHelper.ResetValue;
                NotifyOfPropertyChange("VisualAmountPercentageRefMain");
            }
        }

        // entspricht KD im Editmodus bzw. Gesamtergebnis im Anzeigemodus
        [JsonIgnore]
        public Nullable<double> VisualAmountPercentageRefMainFE
        {
            get { return _visualAmountPercentageRefMainHelper.ValueFE; }
            set
            {
                // VisualAmountPercentageRefFE returns this copy on a concentrate row, so it and
                // its Diffs are raised too.
                if (VisualAmountPercentageRefMainFE == value) return;

                _visualAmountPercentageRefMainHelper.ValueFE = value;
                NotifyOfPropertyChange("VisualAmountPercentageRefFE");
                NotifyOfPropertyChange("DiffVisualAmountPercentageRef");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageRef");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("DiffVisualAmountPercentageRefMain");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageRefMain");
                NotifyOfPropertyChange("VisualAmountPercentageRefMainFE");
            }
        }
        #endregion
        #region VisualAmountPercentageEvaporatedMain
        /// <summary>
        /// A single stored value with no FE copy, and nothing in this class reads it.
        /// </summary>
        [JsonProperty("VPercEvMain")]
        public Nullable<double> VisualAmountPercentageEvaporatedMain
        {
            get { return _visualAmountPercentageEvaporatedMain; }
            set
            {
                if (_visualAmountPercentageEvaporatedMain == value) return;

                _visualAmountPercentageEvaporatedMain = value;
                NotifyOfPropertyChange("VisualAmountPercentageEvaporatedMain");
            }
        }
        private double? _visualAmountPercentageEvaporatedMain;
        #endregion

        #region ...Concentrate

        /// <summary>
        /// Null for every row that is not a concentrate. On a concentrate row it multiplies the
        /// committed VisualAmountPercentage by EvaporationFactorConcentrate: a percentage of 20
        /// with a factor of 0.8 reads 16, and a null percentage reads null. The setters of
        /// IsConcentrate, VisualAmountPercentage and EvaporationFactorConcentrate all notify it.
        /// </summary>
        [JsonIgnore]
        public Nullable<double> VisualAmountAbsoluteConcentrate
        {
            get { return IsConcentrate ? VisualAmountPercentage * EvaporationFactorConcentrate : null; }
        }

        /// <summary>
        /// Passes the committed percentage through on concentrate rows only, so concentrate columns
        /// read null on ordinary rows.
        /// </summary>
        [JsonIgnore]
        public Nullable<double> VisualAmountPercentageConcentrate
        {
            get { return IsConcentrate ? VisualAmountPercentage : null; }
        }

        #endregion
        #region VisualRoundedWeight
        /// <summary>
        /// A stored display value with no dependents in this class.
        /// </summary>
        [JsonProperty("VRW")]
        public Nullable<double> VisualRoundedWeight
        {
            get { return _visualRoundedWeight; }
            set
            {
                if (_visualRoundedWeight == value) return;

                _visualRoundedWeight = value;
                NotifyOfPropertyChange("VisualRoundedWeight");
            }
        }
        private double? _visualRoundedWeight;
        #endregion
        #region FeedingRate

        /// <summary>
        /// Unlike VisualFeedingRate, no Diff reads this value.
        /// </summary>
        [JsonProperty("FR")]
        public Nullable<double> FeedingRate
        {
            get { return _feedingRate; }
            set
            {
                if (_feedingRate == value) return;

                _feedingRate = value;
                NotifyOfPropertyChange("FeedingRate");
            }
        }
        private double? _feedingRate;
        #endregion
        #region VisualFeedingRate

        [JsonProperty("VFR")]
        public Nullable<double> VisualFeedingRate
        {
            get { return _visualFeedingRate; }
            set
            {
                // ReferenceDiffVisualFeedingRate and PreviousSolutionDiffVisualFeedingRate
                // subtract their snapshots from this value directly; feeding rates have no FE
                // copy.
                if (_visualFeedingRate == value) return;

                _visualFeedingRate = value;
                NotifyOfPropertyChange("ReferenceDiffVisualFeedingRate");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualFeedingRate");
                NotifyOfPropertyChange("VisualFeedingRate");
            }
        }
        private double? _visualFeedingRate;
        #endregion
        #region VisualFeedingRateDM

        [JsonProperty("VFRDM")]
        public Nullable<double> VisualFeedingRateDM
        {
            get { return _feedingVisualRateDM; }
            set
            {
                // The DM feeding rate feeds its own reference and previous-solution Diffs in the
                // same way as VisualFeedingRate.
                if (_feedingVisualRateDM == value) return;

                _feedingVisualRateDM = value;
                NotifyOfPropertyChange("ReferenceDiffVisualFeedingRateDM");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualFeedingRateDM");
                NotifyOfPropertyChange("VisualFeedingRateDM");
            }
        }
        private double? _feedingVisualRateDM;
        #endregion
        #region VisualDMMaterial
        [JsonProperty("VDMM")]
        public Nullable<double> VisualDMMaterial
        {
            get { return _visualDMMaterial; }
            set
            {
                // A stored display value; nothing here reads it.
                if (_visualDMMaterial == value) return;

                _visualDMMaterial = value;
                NotifyOfPropertyChange("VisualDMMaterial");
            }
        }
        private double? _visualDMMaterial;
        #endregion

        #region DynamicNutrientValues
        [JsonProperty("DNV")]
        public ObservableCollection<double?> DynamicNutrientValues
        {
            get { return _dynamicNutrientValues; }
            set
            {
                // Equals on two collection objects compares references here, so only assigning a
                // different collection raises DynamicNutrientValues. Adding, removing or replacing
                // items inside the current collection does not pass through this setter; such
                // changes surface only through the collection's own change events.
                if (Equals(_dynamicNutrientValues, value)) return;

                _dynamicNutrientValues = value;
                NotifyOfPropertyChange("DynamicNutrientValues");
            }
        }
        private ObservableCollection<double?> _dynamicNutrientValues;
        #endregion
        #region ReferenceAmountAbsoluteMain
        /// <summary>
        /// The Reference values hold a comparison snapshot for the row. The plain Reference amounts
        /// are database fields that nothing here derives from. The ReferenceVisual values are the
        /// ones subtracted in the Diff properties. ReplaceReferenceValues copies the whole snapshot
        /// and ClearReferenceValues nulls it.
        /// </summary>
        [JsonProperty("RefAbsMain")]
        [DatabaseField]
        public Nullable<double> ReferenceAmountAbsoluteMain
        {
            get { return _referenceAmountAbsoluteMain; }
            set
            {
                if (_referenceAmountAbsoluteMain == value) return;

                _referenceAmountAbsoluteMain = value;
                NotifyOfPropertyChange("ReferenceAmountAbsoluteMain");
            }
        }
        private double? _referenceAmountAbsoluteMain;
        #endregion
        #region ReferenceVisualAmountAbsoluteMain

        [JsonProperty("VRefAbsMain")]
        public Nullable<double> ReferenceVisualAmountAbsoluteMain
        {
            get { return _referenceVisualAmountAbsoluteMain; }
            set
            {
                // Changing the snapshot moves only DiffVisualAmountAbsoluteMain; the
                // previous-solution Diff for this column uses its own snapshot.
                if (_referenceVisualAmountAbsoluteMain == value) return;

                _referenceVisualAmountAbsoluteMain = value;
                NotifyOfPropertyChange("DiffVisualAmountAbsoluteMain");
                NotifyOfPropertyChange("ReferenceVisualAmountAbsoluteMain");
            }
        }
        private double? _referenceVisualAmountAbsoluteMain;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountAbsoluteMain
        {
            // The edit copy minus the reference snapshot, lifted over nullables. Example: an FE of
            // 120 and a reference of 100 give 20. A null on either side gives null rather than
            // being treated as zero.
            get { return VisualAmountAbsoluteMainFE - ReferenceVisualAmountAbsoluteMain; }
        }
        #endregion
        #region ReferenceAmountAbsoluteDMMain
        [JsonProperty("RefAbsDmMain")]
        [DatabaseField]
        public Nullable<double> ReferenceAmountAbsoluteDMMain
        {
            get { return _referenceAmountAbsoluteDMMain; }
            set
            {
                if (_referenceAmountAbsoluteDMMain == value) return;

                _referenceAmountAbsoluteDMMain = value;
                NotifyOfPropertyChange("ReferenceAmountAbsoluteDMMain");
            }
        }
        private double? _referenceAmountAbsoluteDMMain;
        #endregion
        #region ReferenceVisualAmountAbsoluteDMMain

        [JsonProperty("VRefAbsDmMain")]
        public Nullable<double> ReferenceVisualAmountAbsoluteDMMain
        {
            get { return _referenceVisualAmountAbsoluteDMMain; }
            set
            {
                if (_referenceVisualAmountAbsoluteDMMain == value) return;

                _referenceVisualAmountAbsoluteDMMain = value;
                // Moves only DiffVisualAmountAbsoluteDMMain.
                NotifyOfPropertyChange("DiffVisualAmountAbsoluteDMMain");
                NotifyOfPropertyChange("ReferenceVisualAmountAbsoluteDMMain");
            }
        }
        private double? _referenceVisualAmountAbsoluteDMMain;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountAbsoluteDMMain
        {
            // The same lifted subtraction for the DM Main absolute column, so a missing reference
            // shows as null.
            get { return VisualAmountAbsoluteDMMainFE - ReferenceVisualAmountAbsoluteDMMain; }
        }
        #endregion
        #region ReferenceAmountAbsoluteRefMain
        [JsonProperty("RefAbsRefMain")]
        [DatabaseField]
        public Nullable<double> ReferenceAmountAbsoluteRefMain
        {
            get { return _referenceAmountAbsoluteRefMain; }
            set
            {
                if (_referenceAmountAbsoluteRefMain == value) return;

                _referenceAmountAbsoluteRefMain = value;
                NotifyOfPropertyChange("ReferenceAmountAbsoluteRefMain");
            }
        }
        private double? _referenceAmountAbsoluteRefMain;
        #endregion
        #region ReferenceVisualAmountAbsoluteRefMain

        [JsonProperty("VRefAbsRefMain")]
        public Nullable<double> ReferenceVisualAmountAbsoluteRefMain
        {
            get { return _referenceVisualAmountAbsoluteRefMain; }
            set
            {
                if (_referenceVisualAmountAbsoluteRefMain == value) return;

                _referenceVisualAmountAbsoluteRefMain = value;
                // Moves only DiffVisualAmountAbsoluteRefMain.
                NotifyOfPropertyChange("DiffVisualAmountAbsoluteRefMain");
                NotifyOfPropertyChange("ReferenceVisualAmountAbsoluteRefMain");
            }
        }
        private double? _referenceVisualAmountAbsoluteRefMain;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountAbsoluteRefMain
        {
            // The same lifted subtraction for the Ref Main absolute column.
            get { return VisualAmountAbsoluteRefMainFE - ReferenceVisualAmountAbsoluteRefMain; }
        }
        #endregion
        #region ReferenceAmountPercentage
        /// <summary>
        /// HasReference tests this value together with ReferenceAmountAbsoluteMain, so a row counts
        /// as having a reference while either one is non-null.
        /// </summary>
        [JsonProperty("RefPerc")]
        [DatabaseField]
        public Nullable<double> ReferenceAmountPercentage
        {
            get { return _referenceAmountPercentage; }
            set
            {
                if (_referenceAmountPercentage == value) return;

                _referenceAmountPercentage = value;
                NotifyOfPropertyChange("ReferenceAmountPercentage");
            }
        }
        private double? _referenceAmountPercentage;
        #endregion
        #region ReferenceVisualAmountPercentage

        [JsonProperty("VRefPerc")]
        public Nullable<double> ReferenceVisualAmountPercentage
        {
            get { return _referenceVisualAmountPercentage; }
            set
            {
                if (_referenceVisualAmountPercentage == value) return;

                // ReferenceVisualAmountPercentageConcentrate passes this snapshot through on
                // concentrate rows, so it is notified together with the percentage Diff.
                _referenceVisualAmountPercentage = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentage");
                NotifyOfPropertyChange("ReferenceVisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("ReferenceVisualAmountPercentage");
            }
        }
        private double? _referenceVisualAmountPercentage;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountPercentage
        {
            // This uses the concentrate-aware VisualAmountPercentageFE, so on a concentrate row
            // the difference is the Main FE percentage minus this reference. Example: a
            // concentrate row with a Main FE of 4.5 and a reference of 4 reads 0.5; on an ordinary
            // row the row's own FE copy is used.
            get { return VisualAmountPercentageFE - ReferenceVisualAmountPercentage; }
        }
        #endregion
        #region ReferenceAmountPercentageDM

        /// <summary>
        /// Repräsentiert den Wert vor der Optimierung
        /// </summary>
        [JsonProperty("RefPercDm")]
        [DatabaseField]
        public Nullable<double> ReferenceAmountPercentageDM
        {
            get { return _referenceAmountPercentageDM; }
            set
            {
                if (_referenceAmountPercentageDM == value) return;

                _referenceAmountPercentageDM = value;
                NotifyOfPropertyChange("ReferenceAmountPercentageDM");
            }
        }
        private double? _referenceAmountPercentageDM;
        #endregion
        #region ReferenceVisualAmountPercentageDM
        [JsonProperty("VRefPercDm")]
        public Nullable<double> ReferenceVisualAmountPercentageDM
        {
            get { return _referenceVisualAmountPercentageDM; }
            set
            {
                if (_referenceVisualAmountPercentageDM == value) return;

                // Moves only DiffVisualAmountPercentageDM.
                _referenceVisualAmountPercentageDM = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentageDM");
                NotifyOfPropertyChange("ReferenceVisualAmountPercentageDM");
            }
        }
        private double? _referenceVisualAmountPercentageDM;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountPercentageDM
        {
            // Concentrate-aware like DiffVisualAmountPercentage: on a concentrate row the DM Main
            // FE copy is the left-hand side.
            get { return VisualAmountPercentageDMFE - ReferenceVisualAmountPercentageDM; }
        }
        #endregion
        #region ReferenceAmountPercentageRef
        [JsonProperty("RefPercRef")]
        [DatabaseField]
        public Nullable<double> ReferenceAmountPercentageRef
        {
            get { return _referenceAmountPercentageRef; }
            set
            {
                if (_referenceAmountPercentageRef == value) return;

                _referenceAmountPercentageRef = value;
                NotifyOfPropertyChange("ReferenceAmountPercentageRef");
            }
        }
        private double? _referenceAmountPercentageRef;
        #endregion
        #region ReferenceVisualAmountPercentageRef

        [JsonProperty("VRefPercRef")]
        public Nullable<double> ReferenceVisualAmountPercentageRef
        {
            get { return _referenceVisualAmountPercentageRef; }
            set
            {
                if (_referenceVisualAmountPercentageRef == value) return;

                // Moves only DiffVisualAmountPercentageRef.
                _referenceVisualAmountPercentageRef = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentageRef");
                NotifyOfPropertyChange("ReferenceVisualAmountPercentageRef");
            }
        }
        private double? _referenceVisualAmountPercentageRef;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountPercentageRef
        {
            // On a concentrate row the Ref Main FE copy is the left-hand side, because that is
            // what VisualAmountPercentageRefFE returns there.
            get { return VisualAmountPercentageRefFE - ReferenceVisualAmountPercentageRef; }
        }
        #endregion
        #region ReferenceVisualAmountPercentageMain

        [JsonProperty("VRefPercMain")]
        public Nullable<double> ReferenceVisualAmountPercentageMain
        {
            get { return _referenceVisualAmountPercentageMain; }
            set
            {
                if (_referenceVisualAmountPercentageMain == value) return;

                // Moves only DiffVisualAmountPercentageMain.
                _referenceVisualAmountPercentageMain = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentageMain");
                NotifyOfPropertyChange("ReferenceVisualAmountPercentageMain");
            }
        }
        private double? _referenceVisualAmountPercentageMain;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountPercentageMain
        {
            // Reads the Main FE copy directly, so this difference does not depend on
            // IsConcentrate.
            get { return VisualAmountPercentageMainFE - ReferenceVisualAmountPercentageMain; }
        }
        #endregion
        #region ReferenceVisualAmountPercentageDMMain

        [JsonProperty("VRefPercDmMain")]
        public Nullable<double> ReferenceVisualAmountPercentageDMMain
        {
            get { return _referenceVisualAmountPercentageDMMain; }
            set
            {
                if (_referenceVisualAmountPercentageDMMain == value) return;

                _referenceVisualAmountPercentageDMMain = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentageDMMain");
                NotifyOfPropertyChange("ReferenceVisualAmountPercentageDMMain");
            }
        }
        private double? _referenceVisualAmountPercentageDMMain;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountPercentageDMMain
        {
            // The same direct subtraction for the DM Main percentage.
            get { return VisualAmountPercentageDMMainFE - ReferenceVisualAmountPercentageDMMain; }
        }
        #endregion
        #region ReferenceVisualAmountPercentageRefMain

        [JsonProperty("VRefPercRefMain")]
        public Nullable<double> ReferenceVisualAmountPercentageRefMain
        {
            get { return _referenceVisualAmountPercentageRefMain; }
            set
            {
                if (_referenceVisualAmountPercentageRefMain == value) return;

                _referenceVisualAmountPercentageRefMain = value;
                NotifyOfPropertyChange("DiffVisualAmountPercentageRefMain");
                NotifyOfPropertyChange("ReferenceVisualAmountPercentageRefMain");
            }
        }
        private double? _referenceVisualAmountPercentageRefMain;

        [JsonIgnore]
        public Nullable<double> DiffVisualAmountPercentageRefMain
        {
            // The same direct subtraction for the Ref Main percentage.
            get { return VisualAmountPercentageRefMainFE - ReferenceVisualAmountPercentageRefMain; }
        }
        #endregion
        #region ReferenceVisualAmountPercentageConcentrate

        [JsonIgnore]
        public Nullable<double> ReferenceVisualAmountPercentageConcentrate
        {
            // Null on ordinary rows; on a concentrate row it is the plain percentage reference
            // snapshot.
            get { return IsConcentrate ? ReferenceVisualAmountPercentage : null; }
        }
        #endregion
        #region ReferenceIngoingWeightSubRecipe
        /// <summary>
        /// A database snapshot value that no Diff here reads; the visual counterpart below is the
        /// one subtracted.
        /// </summary>
        [JsonProperty("RefIWSub")]
        [DatabaseField]
        public Nullable<double> ReferenceIngoingWeightSubRecipe
        {
            get { return _referenceIngoingWeightSubRecipe; }
            set
            {
                if (_referenceIngoingWeightSubRecipe == value) return;

                _referenceIngoingWeightSubRecipe = value;
                NotifyOfPropertyChange("ReferenceIngoingWeightSubRecipe");
            }
        }
        private double? _referenceIngoingWeightSubRecipe;
        #endregion
        #region ReferenceVisualFeedingRate

        [JsonProperty("VRefFeedRate")]
        public Nullable<double> ReferenceVisualFeedingRate
        {
            get { return _referenceVisualFeedingRate; }
            set
            {
                if (_referenceVisualFeedingRate == value) return;

                _referenceVisualFeedingRate = value;
                NotifyOfPropertyChange("ReferenceDiffVisualFeedingRate");
                NotifyOfPropertyChange("ReferenceVisualFeedingRate");
            }
        }
        private double? _referenceVisualFeedingRate;

        [JsonIgnore]
        public Nullable<double> ReferenceDiffVisualFeedingRate
        {
            // Reads VisualFeedingRate directly, with no FE copy involved. Example: a rate of 2.4
            // against a reference of 2 reads 0.4 (within double rounding).
            get { return VisualFeedingRate - ReferenceVisualFeedingRate; }
        }
        #endregion
        #region ReferenceVisualFeedingRateDM

        [JsonProperty("VRefFeedRateDM")]
        public Nullable<double> ReferenceVisualFeedingRateDM
        {
            get { return _referenceVisualFeedingRateDM; }
            set
            {
                if (_referenceVisualFeedingRateDM == value) return;

                _referenceVisualFeedingRateDM = value;
                NotifyOfPropertyChange("ReferenceDiffVisualFeedingRateDM");
                NotifyOfPropertyChange("ReferenceVisualFeedingRateDM");
            }
        }
        private double? _referenceVisualFeedingRateDM;

        [JsonIgnore]
        public Nullable<double> ReferenceDiffVisualFeedingRateDM
        {
            // The same subtraction for the DM feeding rate.
            get { return VisualFeedingRateDM - ReferenceVisualFeedingRateDM; }
        }
        #endregion
        #region ReferenceIngoingWeightConcentrate
        /// <summary>
        /// A database snapshot value that nothing here derives from.
        /// </summary>
        [JsonProperty("RefIWConc")]
        [DatabaseField]
        public Nullable<double> ReferenceIngoingWeightConcentrate
        {
            get { return _referenceIngoingWeightConcentrate; }
            set
            {
                if (_referenceIngoingWeightConcentrate == value) return;

                _referenceIngoingWeightConcentrate = value;
                NotifyOfPropertyChange("ReferenceIngoingWeightConcentrate");
            }
        }
        private double? _referenceIngoingWeightConcentrate;
        #endregion
        #region ReferencePercentConcentrate
        /// <summary>
        /// A database snapshot value that nothing here derives from.
        /// </summary>
        [JsonProperty("RefPercConc")]
        [DatabaseField]
        public Nullable<double> ReferencePercentConcentrate
        {
            get { return _referencePercentConcentrate; }
            set
            {
                if (_referencePercentConcentrate == value) return;

                _referencePercentConcentrate = value;
                NotifyOfPropertyChange("ReferencePercentConcentrate");
            }
        }
        private double? _referencePercentConcentrate;
        #endregion
        #region ReferenceVisualIngoingWeightSubRecipe
        [JsonProperty("VRefIWSub")]
        public Nullable<double> ReferenceVisualIngoingWeightSubRecipe
        {
            get { return _referenceVisualIngoingWeightSubRecipe; }
            set
            {
                // ReferenceDiffIngoingWeightSubRecipe subtracts this snapshot from the committed
                // VisualAmountAbsolute.
                if (_referenceVisualIngoingWeightSubRecipe == value) return;

                _referenceVisualIngoingWeightSubRecipe = value;
                NotifyOfPropertyChange("ReferenceDiffIngoingWeightSubRecipe");
                NotifyOfPropertyChange("ReferenceVisualIngoingWeightSubRecipe");
            }
        }
        private double? _referenceVisualIngoingWeightSubRecipe;
        #endregion
        #region ReferenceVisualIngoingWeightConcentrate
        [JsonProperty("VRefIWConc")]
        public Nullable<double> ReferenceVisualIngoingWeightConcentrate
        {
            get { return _referenceVisualIngoingWeightConcentrate; }
            set
            {
                // ReferenceDiffIngoingWeightConcentrate subtracts this snapshot from
                // VisualAmountAbsoluteConcentrate.
                if (_referenceVisualIngoingWeightConcentrate == value) return;

                _referenceVisualIngoingWeightConcentrate = value;
                NotifyOfPropertyChange("ReferenceDiffIngoingWeightConcentrate");
                NotifyOfPropertyChange("ReferenceVisualIngoingWeightConcentrate");
            }
        }
        private double? _referenceVisualIngoingWeightConcentrate;
        #endregion
        #region ReferenceVisualPercentConcentrate
        [JsonProperty("VRefPercConc")]
        public Nullable<double> ReferenceVisualPercentConcentrate
        {
            get { return _referenceVisualPercentConcentrate; }
            set
            {
                // ReferenceDiffPercentConcentrate subtracts this snapshot from
                // VisualAmountPercentageConcentrate.
                if (_referenceVisualPercentConcentrate == value) return;

                _referenceVisualPercentConcentrate = value;
                NotifyOfPropertyChange("ReferenceDiffPercentConcentrate");
                NotifyOfPropertyChange("ReferenceVisualPercentConcentrate");
            }
        }
        private double? _referenceVisualPercentConcentrate;
        #endregion

        #region ...ReferenceValues

        [JsonIgnore]
        public Nullable<double> ReferenceDiffIngoingWeightSubRecipe
        {
            // Uses the committed VisualAmountAbsolute, not the FE copy, so changing only
            // VisualAmountAbsoluteFE leaves this difference as it was.
            get { return VisualAmountAbsolute - ReferenceVisualIngoingWeightSubRecipe; }
        }

        [JsonIgnore]
        public Nullable<double> ReferenceDiffIngoingWeightConcentrate
        {
            // Null on ordinary rows, because VisualAmountAbsoluteConcentrate is null there.
            // Example: a percentage of 20 with a factor of 0.8 gives 16, and a reference of 15
            // leaves 1.
            get { return VisualAmountAbsoluteConcentrate - ReferenceVisualIngoingWeightConcentrate; }
        }

        [JsonIgnore]
        public Nullable<double> ReferenceDiffPercentConcentrate
        {
            // Null on ordinary rows. On a concentrate row it is the committed percentage minus the
            // reference snapshot, for example 20 minus 18 is 2.
            get { return VisualAmountPercentageConcentrate - ReferenceVisualPercentConcentrate; }
        }

        /// <summary>
        /// Copies all twenty-three reference snapshot values from sourceValue through the public
        /// setters. Each value that differs raises its own notification and its Diff notifications.
        /// Amounts, identity and previous-solution values of this row are not touched. sourceValue
        /// must not be null, because the first read would throw a NullReferenceException.
        /// </summary>
        public void ReplaceReferenceValues(CompositionValue sourceValue)
        {
            ReferenceAmountAbsoluteMain = sourceValue.ReferenceAmountAbsoluteMain;
            ReferenceAmountAbsoluteDMMain = sourceValue.ReferenceAmountAbsoluteDMMain;
            ReferenceAmountAbsoluteRefMain = sourceValue.ReferenceAmountAbsoluteRefMain;

            ReferenceAmountPercentage = sourceValue.ReferenceAmountPercentage;
            ReferenceAmountPercentageDM = sourceValue.ReferenceAmountPercentageDM;
            ReferenceAmountPercentageRef = sourceValue.ReferenceAmountPercentageRef;

            ReferenceIngoingWeightSubRecipe = sourceValue.ReferenceIngoingWeightSubRecipe;
            ReferenceIngoingWeightConcentrate = sourceValue.ReferenceIngoingWeightConcentrate;
            ReferencePercentConcentrate = sourceValue.ReferencePercentConcentrate;

            ReferenceVisualAmountAbsoluteMain = sourceValue.ReferenceVisualAmountAbsoluteMain;
            ReferenceVisualAmountAbsoluteDMMain = sourceValue.ReferenceVisualAmountAbsoluteDMMain;
            ReferenceVisualAmountAbsoluteRefMain = sourceValue.ReferenceVisualAmountAbsoluteRefMain;

            ReferenceVisualAmountPercentageMain = sourceValue.ReferenceVisualAmountPercentageMain;
            ReferenceVisualAmountPercentage = sourceValue.ReferenceVisualAmountPercentage;
            ReferenceVisualAmountPercentageDMMain = sourceValue.ReferenceVisualAmountPercentageDMMain;
            ReferenceVisualAmountPercentageDM = sourceValue.ReferenceVisualAmountPercentageDM;
            ReferenceVisualAmountPercentageRefMain = sourceValue.ReferenceVisualAmountPercentageRefMain;
            ReferenceVisualAmountPercentageRef = sourceValue.ReferenceVisualAmountPercentageRef;

            ReferenceVisualIngoingWeightSubRecipe = sourceValue.ReferenceVisualIngoingWeightSubRecipe;
            ReferenceVisualIngoingWeightConcentrate = sourceValue.ReferenceVisualIngoingWeightConcentrate;
            ReferenceVisualPercentConcentrate = sourceValue.ReferenceVisualPercentConcentrate;

            ReferenceVisualFeedingRate = sourceValue.ReferenceVisualFeedingRate;
            ReferenceVisualFeedingRateDM = sourceValue.ReferenceVisualFeedingRateDM;
        }

        /// <summary>
        /// Nulls exactly the set that ReplaceReferenceValues copies. Afterwards every reference
        /// Diff reads null and HasReference returns false. When a reference field is added, both
        /// lists must be extended together.
        /// </summary>
        public void ClearReferenceValues()
        {
            ReferenceAmountAbsoluteMain = null;
            ReferenceAmountAbsoluteDMMain = null;
            ReferenceAmountAbsoluteRefMain = null;

            ReferenceAmountPercentage = null;
            ReferenceAmountPercentageDM = null;
            ReferenceAmountPercentageRef = null;

            ReferenceIngoingWeightSubRecipe = null;
            ReferenceIngoingWeightConcentrate = null;
            ReferencePercentConcentrate = null;

            ReferenceVisualAmountAbsoluteMain = null;
            ReferenceVisualAmountAbsoluteDMMain = null;
            ReferenceVisualAmountAbsoluteRefMain = null;

            ReferenceVisualAmountPercentageMain = null;
            ReferenceVisualAmountPercentage = null;
            ReferenceVisualAmountPercentageDMMain = null;
            ReferenceVisualAmountPercentageDM = null;
            ReferenceVisualAmountPercentageRefMain = null;
            ReferenceVisualAmountPercentageRef = null;

            ReferenceVisualIngoingWeightSubRecipe = null;
            ReferenceVisualIngoingWeightConcentrate = null;
            ReferenceVisualPercentConcentrate = null;

            ReferenceVisualFeedingRate = null;
            ReferenceVisualFeedingRateDM = null;
        }

        /// <summary>
        /// True while a reference is set on this row: setting the reference stores the reference
        /// amount and percentage, and ClearReferenceValues sets them back to null.
        /// </summary>
        public bool HasReference() => ReferenceAmountAbsoluteMain != null || ReferenceAmountPercentage != null;

        #endregion
        #region PreviousSolutionAmountAbsolute
        /// <summary>
        /// The PreviousSolution values form a second snapshot parallel to the reference set. The
        /// plain amounts are database fields, and the visual ones are subtracted in the
        /// PreviousSolutionDiff properties. ReplacePreviousSolutionValues and
        /// ClearPreviousSolutionValues handle the whole snapshot together.
        /// </summary>
        [JsonProperty("PrevSolAbs")]
        [DatabaseField]
        public Nullable<double> PreviousSolutionAmountAbsolute
        {
            get { return _previousSolutionAmountAbsolute; }
            set
            {
                if (_previousSolutionAmountAbsolute == value) return;

                _previousSolutionAmountAbsolute = value;
                NotifyOfPropertyChange("PreviousSolutionAmountAbsolute");
            }
        }
        private double? _previousSolutionAmountAbsolute;
        #endregion
        #region PreviousSolutionVisualAmountAbsolute

        [JsonProperty("VPrevSolAbs")]
        public Nullable<double> PreviousSolutionVisualAmountAbsolute
        {
            get { return _previousSolutionVisualAmountAbsolute; }
            set
            {
                if (_previousSolutionVisualAmountAbsolute == value) return;

                _previousSolutionVisualAmountAbsolute = value;
                // Moves only PreviousSolutionDiffVisualAmountAbsolute.
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsolute");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountAbsolute");
            }
        }
        private double? _previousSolutionVisualAmountAbsolute;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountAbsolute
        {
            // The committed VisualAmountAbsolute minus this snapshot, so both the
            // VisualAmountAbsolute setter and this snapshot's setter notify it.
            get { return VisualAmountAbsolute - PreviousSolutionVisualAmountAbsolute; }
        }
        #endregion
        #region PreviousSolutionVisualFeedingRate
        [JsonProperty("VPrevFeedRate")]
        public Nullable<double> PreviousSolutionVisualFeedingRate
        {
            get { return _previousSolutionVisualFeedingRate; }
            set
            {
                if (_previousSolutionVisualFeedingRate == value) return;

                _previousSolutionVisualFeedingRate = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualFeedingRate");
                NotifyOfPropertyChange("PreviousSolutionVisualFeedingRate");
            }
        }
        private double? _previousSolutionVisualFeedingRate;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualFeedingRate
        {
            // The current feeding rate minus the snapshot, with null on either side giving null.
            get { return VisualFeedingRate - PreviousSolutionVisualFeedingRate; }
        }
        #endregion
        #region PreviousSolutionVisualFeedingRateDM

        [JsonProperty("VPrevFeedRateDM")]
        public Nullable<double> PreviousSolutionVisualFeedingRateDM
        {
            get { return _previousSolutionVisualFeedingRateDM; }
            set
            {
                if (_previousSolutionVisualFeedingRateDM == value) return;

                _previousSolutionVisualFeedingRateDM = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualFeedingRateDM");
                NotifyOfPropertyChange("PreviousSolutionVisualFeedingRateDM");
            }
        }
        private double? _previousSolutionVisualFeedingRateDM;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualFeedingRateDM
        {
            // The same subtraction for the DM feeding rate.
            get { return VisualFeedingRateDM - PreviousSolutionVisualFeedingRateDM; }
        }
        #endregion
        #region PreviousSolutionAmountAbsoluteMain
        [JsonProperty("PrevSolAbsMain")]
        [DatabaseField]
        public Nullable<double> PreviousSolutionAmountAbsoluteMain
        {
            get { return _previousSolutionAmountAbsoluteMain; }
            set
            {
                if (_previousSolutionAmountAbsoluteMain == value) return;

                _previousSolutionAmountAbsoluteMain = value;
                NotifyOfPropertyChange("PreviousSolutionAmountAbsoluteMain");
            }
        }
        private double? _previousSolutionAmountAbsoluteMain;
        #endregion
        #region PreviousSolutionVisualAmountAbsoluteMain
        [JsonProperty("VPrevSolAbsMain")]
        public Nullable<double> PreviousSolutionVisualAmountAbsoluteMain
        {
            get { return _previousSolutionVisualAmountAbsoluteMain; }
            set
            {
                if (_previousSolutionVisualAmountAbsoluteMain == value) return;

                _previousSolutionVisualAmountAbsoluteMain = value;
                // Moves only PreviousSolutionDiffVisualAmountAbsoluteMain.
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteMain");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountAbsoluteMain");
            }
        }
        private double? _previousSolutionVisualAmountAbsoluteMain;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountAbsoluteMain
        {
            // Subtracts from the Main absolute edit copy, mirroring DiffVisualAmountAbsoluteMain
            // but against the previous-solution snapshot.
            get { return VisualAmountAbsoluteMainFE - PreviousSolutionVisualAmountAbsoluteMain; }
        }
        #endregion
        #region PreviousSolutionAmountAbsoluteDMMain
        [JsonProperty("PrevSolAbsDmMain")]
        [DatabaseField]
        public Nullable<double> PreviousSolutionAmountAbsoluteDMMain
        {
            get { return _previousSolutionAmountAbsoluteDMMain; }
            set
            {
                if (_previousSolutionAmountAbsoluteDMMain == value) return;

                _previousSolutionAmountAbsoluteDMMain = value;
                NotifyOfPropertyChange("PreviousSolutionAmountAbsoluteDMMain");
            }
        }
        private double? _previousSolutionAmountAbsoluteDMMain;
        #endregion
        #region PreviousSolutionVisualAmountAbsoluteDMMain
        [JsonProperty("VPrevSolAbsDmMain")]
        public Nullable<double> PreviousSolutionVisualAmountAbsoluteDMMain
        {
            get { return _previousSolutionVisualAmountAbsoluteDMMain; }
            set
            {
                if (_previousSolutionVisualAmountAbsoluteDMMain == value) return;

                _previousSolutionVisualAmountAbsoluteDMMain = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteDMMain");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountAbsoluteDMMain");
            }
        }
        private double? _previousSolutionVisualAmountAbsoluteDMMain;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountAbsoluteDMMain
        {
            // Subtracts from the DM Main absolute edit copy.
            get { return VisualAmountAbsoluteDMMainFE - PreviousSolutionVisualAmountAbsoluteDMMain; }
        }
        #endregion
        #region PreviousSolutionAmountAbsoluteRefMain
        [JsonProperty("PrevSolAbsRefMain")]
        [DatabaseField]
        public Nullable<double> PreviousSolutionAmountAbsoluteRefMain
        {
            get { return _previousSolutionAmountAbsoluteRefMain; }
            set
            {
                if (_previousSolutionAmountAbsoluteRefMain == value) return;

                _previousSolutionAmountAbsoluteRefMain = value;
                NotifyOfPropertyChange("PreviousSolutionAmountAbsoluteRefMain");
            }
        }
        private double? _previousSolutionAmountAbsoluteRefMain;
        #endregion
        #region PreviousSolutionVisualAmountAbsoluteRefMain
        [JsonProperty("VPrevSolAbsRefMain")]
        public Nullable<double> PreviousSolutionVisualAmountAbsoluteRefMain
        {
            get { return _previousSolutionVisualAmountAbsoluteRefMain; }
            set
            {
                if (_previousSolutionVisualAmountAbsoluteRefMain == value) return;

                _previousSolutionVisualAmountAbsoluteRefMain = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteRefMain");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountAbsoluteRefMain");
            }
        }
        private double? _previousSolutionVisualAmountAbsoluteRefMain;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountAbsoluteRefMain
        {
            // Subtracts from the Ref Main absolute edit copy.
            get { return VisualAmountAbsoluteRefMainFE - PreviousSolutionVisualAmountAbsoluteRefMain; }
        }
        #endregion
        #region PreviousSolutionAmountPercentage
        [JsonProperty("PrevSolPerc")]
        [DatabaseField]
        public Nullable<double> PreviousSolutionAmountPercentage
        {
            get { return _previousSolutionAmountPercentage; }
            set
            {
                if (_previousSolutionAmountPercentage == value) return;

                _previousSolutionAmountPercentage = value;
                NotifyOfPropertyChange("PreviousSolutionAmountPercentage");
            }
        }
        private double? _previousSolutionAmountPercentage;
        #endregion
        #region PreviousSolutionVisualAmountPercentage

        [JsonProperty("VPrevSolPerc")]
        public Nullable<double> PreviousSolutionVisualAmountPercentage
        {
            get { return _previousSolutionVisualAmountPercentage; }
            set
            {
                if (_previousSolutionVisualAmountPercentage == value) return;

                // This snapshot feeds the percentage Diff and, on concentrate rows, the derived
                // absolute and percentage concentrate snapshots and their Diffs, so all five are
                // notified.
                _previousSolutionVisualAmountPercentage = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentage");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageConcentrate");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountAbsoluteConcentrate");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountPercentage");
            }
        }
        private double? _previousSolutionVisualAmountPercentage;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountPercentage
        {
            // Concentrate-aware through VisualAmountPercentageFE, like DiffVisualAmountPercentage:
            // on a concentrate row the Main FE percentage is the left-hand side.
            get { return VisualAmountPercentageFE - PreviousSolutionVisualAmountPercentage; }
        }
        #endregion
        #region PreviousSolutionAmountPercentageDM

        /// <summary>
        /// Repräsentiert den Wert vor der Optimierung
        /// </summary>
        [JsonProperty("PrevSolPercDm")]
        [DatabaseField]
        public Nullable<double> PreviousSolutionAmountPercentageDM
        {
            get { return _previousSolutionAmountPercentageDM; }
            set
            {
                if (_previousSolutionAmountPercentageDM == value) return;

                _previousSolutionAmountPercentageDM = value;
                NotifyOfPropertyChange("PreviousSolutionAmountPercentageDM");
            }
        }
        private double? _previousSolutionAmountPercentageDM;
        #endregion
        #region PreviousSolutionVisualAmountPercentageDM
        [JsonProperty("VPrevSolPercDm")]
        public Nullable<double> PreviousSolutionVisualAmountPercentageDM
        {
            get { return _previousSolutionVisualAmountPercentageDM; }
            set
            {
                if (_previousSolutionVisualAmountPercentageDM == value) return;

                _previousSolutionVisualAmountPercentageDM = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageDM");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountPercentageDM");
            }
        }
        private double? _previousSolutionVisualAmountPercentageDM;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountPercentageDM
        {
            // On a concentrate row the DM Main FE copy is the left-hand side.
            get { return VisualAmountPercentageDMFE - PreviousSolutionVisualAmountPercentageDM; }
        }
        #endregion
        #region PreviousSolutionAmountPercentageRef
        [JsonProperty("PrevSolPercRef")]
        [DatabaseField]
        public Nullable<double> PreviousSolutionAmountPercentageRef
        {
            get { return _previousSolutionAmountPercentageRef; }
            set
            {
                if (_previousSolutionAmountPercentageRef == value) return;

                _previousSolutionAmountPercentageRef = value;
                NotifyOfPropertyChange("PreviousSolutionAmountPercentageRef");
            }
        }
        private double? _previousSolutionAmountPercentageRef;
        #endregion
        #region PreviousSolutionVisualAmountPercentageRef

        [JsonProperty("VPrevSolPercRef")]
        public Nullable<double> PreviousSolutionVisualAmountPercentageRef
        {
            get { return _previousSolutionVisualAmountPercentageRef; }
            set
            {
                if (_previousSolutionVisualAmountPercentageRef == value) return;

                _previousSolutionVisualAmountPercentageRef = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageRef");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountPercentageRef");
            }
        }
        private double? _previousSolutionVisualAmountPercentageRef;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountPercentageRef
        {
            // On a concentrate row the Ref Main FE copy is the left-hand side.
            get { return VisualAmountPercentageRefFE - PreviousSolutionVisualAmountPercentageRef; }
        }
        #endregion
        #region PreviousSolutionVisualAmountPercentageMain

        [JsonProperty("VPrevSolPercMain")]
        public Nullable<double> PreviousSolutionVisualAmountPercentageMain
        {
            get { return _previousSolutionVisualAmountPercentageMain; }
            set
            {
                if (_previousSolutionVisualAmountPercentageMain == value) return;

                _previousSolutionVisualAmountPercentageMain = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageMain");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountPercentageMain");
            }
        }
        private double? _previousSolutionVisualAmountPercentageMain;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountPercentageMain
        {
            // Reads the Main FE copy directly, independent of IsConcentrate.
            get { return VisualAmountPercentageMainFE - PreviousSolutionVisualAmountPercentageMain; }
        }
        #endregion
        #region PreviousSolutionVisualAmountPercentageDMMain
        [JsonProperty("VPrevSolPercDmMain")]
        public Nullable<double> PreviousSolutionVisualAmountPercentageDMMain
        {
            get { return _previousSolutionVisualAmountPercentageDMMain; }
            set
            {
                if (_previousSolutionVisualAmountPercentageDMMain == value) return;

                _previousSolutionVisualAmountPercentageDMMain = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageDMMain");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountPercentageDMMain");
            }
        }
        private double? _previousSolutionVisualAmountPercentageDMMain;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountPercentageDMMain
        {
            // The same direct subtraction for the DM Main percentage.
            get { return VisualAmountPercentageDMMainFE - PreviousSolutionVisualAmountPercentageDMMain; }
        }
        #endregion
        #region PreviousSolutionVisualAmountPercentageRefMain
        [JsonProperty("VPrevSolPercRefMain")]
        public Nullable<double> PreviousSolutionVisualAmountPercentageRefMain
        {
            get { return _previousSolutionVisualAmountPercentageRefMain; }
            set
            {
                if (_previousSolutionVisualAmountPercentageRefMain == value) return;

                _previousSolutionVisualAmountPercentageRefMain = value;
                NotifyOfPropertyChange("PreviousSolutionDiffVisualAmountPercentageRefMain");
                NotifyOfPropertyChange("PreviousSolutionVisualAmountPercentageRefMain");
            }
        }
        private double? _previousSolutionVisualAmountPercentageRefMain;

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountPercentageRefMain
        {
            // The same direct subtraction for the Ref Main percentage.
            get { return VisualAmountPercentageRefMainFE - PreviousSolutionVisualAmountPercentageRefMain; }
        }
        #endregion
        #region PreviousSolutionValues

        [JsonIgnore]
        public Nullable<double> PreviousSolutionVisualAmountPercentageConcentrate
        {
            // Null on ordinary rows; on a concentrate row it passes the previous-solution
            // percentage through.
            get { return IsConcentrate ? PreviousSolutionVisualAmountPercentage : null; }
        }

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountPercentageConcentrate
        {
            // Unlike PreviousSolutionDiffVisualAmountPercentage, which uses the FE copy, this
            // subtracts from the committed VisualAmountPercentage. Example: 20 now against 18
            // before reads 2.
            get { return IsConcentrate ? VisualAmountPercentageConcentrate - PreviousSolutionVisualAmountPercentageConcentrate : null; }
        }

        [JsonIgnore]
        public Nullable<double> PreviousSolutionVisualAmountAbsoluteConcentrate
        {
            // Applies the current EvaporationFactorConcentrate to the old percentage, so changing
            // the factor rescales this snapshot too. Example: an old percentage of 18 with a
            // factor of 0.8 reads 14.4.
            get { return IsConcentrate ? PreviousSolutionVisualAmountPercentage * EvaporationFactorConcentrate : null; }
        }

        [JsonIgnore]
        public Nullable<double> PreviousSolutionDiffVisualAmountAbsoluteConcentrate
        {
            // In the running example 16 minus 14.4 gives 1.6. Because both sides use the same
            // factor, the result equals the factor times the percentage difference.
            get { return IsConcentrate ? VisualAmountAbsoluteConcentrate - PreviousSolutionVisualAmountAbsoluteConcentrate : null; }
        }

        /// <summary>
        /// Copies all nineteen previous-solution values from source through the public setters, so
        /// each changed value raises its own and its Diff notifications. Reference values, amounts
        /// and identity stay as they are. source must not be null.
        /// </summary>
        public void ReplacePreviousSolutionValues(CompositionValue source)
        {
            PreviousSolutionAmountAbsolute = source.PreviousSolutionAmountAbsolute;
            PreviousSolutionAmountAbsoluteMain = source.PreviousSolutionAmountAbsoluteMain;
            PreviousSolutionAmountAbsoluteDMMain = source.PreviousSolutionAmountAbsoluteDMMain;
            PreviousSolutionAmountAbsoluteRefMain = source.PreviousSolutionAmountAbsoluteRefMain;

            PreviousSolutionAmountPercentage = source.PreviousSolutionAmountPercentage;
            PreviousSolutionAmountPercentageDM = source.PreviousSolutionAmountPercentageDM;
            PreviousSolutionAmountPercentageRef = source.PreviousSolutionAmountPercentageRef;

            PreviousSolutionVisualAmountAbsolute = source.PreviousSolutionVisualAmountAbsolute;
            PreviousSolutionVisualAmountAbsoluteMain = source.PreviousSolutionVisualAmountAbsoluteMain;
            PreviousSolutionVisualAmountAbsoluteDMMain = source.PreviousSolutionVisualAmountAbsoluteDMMain;
            PreviousSolutionVisualAmountAbsoluteRefMain = source.PreviousSolutionVisualAmountAbsoluteRefMain;

            PreviousSolutionVisualAmountPercentage = source.PreviousSolutionVisualAmountPercentage;
            PreviousSolutionVisualAmountPercentageDM = source.PreviousSolutionVisualAmountPercentageDM;
            PreviousSolutionVisualAmountPercentageRef = source.PreviousSolutionVisualAmountPercentageRef;
            PreviousSolutionVisualAmountPercentageMain = source.PreviousSolutionVisualAmountPercentageMain;
            PreviousSolutionVisualAmountPercentageDMMain = source.PreviousSolutionVisualAmountPercentageDMMain;
            PreviousSolutionVisualAmountPercentageRefMain = source.PreviousSolutionVisualAmountPercentageRefMain;

            PreviousSolutionVisualFeedingRate = source.PreviousSolutionVisualFeedingRate;
            PreviousSolutionVisualFeedingRateDM = source.PreviousSolutionVisualFeedingRateDM;
        }

        /// <summary>
        /// Nulls exactly the set that ReplacePreviousSolutionValues copies, which makes every
        /// PreviousSolution Diff read null. Both lists must be extended together when a field is
        /// added.
        /// </summary>
        public void ClearPreviousSolutionValues()
        {
            PreviousSolutionAmountAbsolute = null;
            PreviousSolutionAmountAbsoluteMain = null;
            PreviousSolutionAmountAbsoluteDMMain = null;
            PreviousSolutionAmountAbsoluteRefMain = null;

            PreviousSolutionAmountPercentage = null;
            PreviousSolutionAmountPercentageDM = null;
            PreviousSolutionAmountPercentageRef = null;

            PreviousSolutionVisualAmountAbsolute = null;
            PreviousSolutionVisualAmountAbsoluteMain = null;
            PreviousSolutionVisualAmountAbsoluteDMMain = null;
            PreviousSolutionVisualAmountAbsoluteRefMain = null;

            PreviousSolutionVisualAmountPercentage = null;
            PreviousSolutionVisualAmountPercentageDM = null;
            PreviousSolutionVisualAmountPercentageRef = null;
            PreviousSolutionVisualAmountPercentageMain = null;
            PreviousSolutionVisualAmountPercentageDMMain = null;
            PreviousSolutionVisualAmountPercentageRefMain = null;

            PreviousSolutionVisualFeedingRate = null;
            PreviousSolutionVisualFeedingRateDM = null;
        }
        #endregion

        #region QuantityUnitId

        /// <summary>
        /// Die Verknüpfung zur Einheit der Menge
        /// </summary>
        [JsonProperty("QUID")]
        [ProtectedField, DatabaseField]
        public Nullable<int> QuantityUnitId
        {
            get { return _quantityUnitIdField; }
            set
            {
                // QuantityUnit is resolved from this id on each read, so it is raised as well.
                if (_quantityUnitIdField == value) return;

                _quantityUnitIdField = value;
                NotifyOfPropertyChange("QuantityUnit");
                NotifyOfPropertyChange("QuantityUnitId");
            }
        }
        private int? _quantityUnitIdField;
        #endregion
        #region VisualQuantity
        [JsonProperty("VQ")]
        [DatabaseField]
        public Nullable<double> VisualQuantity
        {
            get { return _visualQuantity; }
            set
            {
                if (_visualQuantity == value) return;

                _visualQuantity = value;
                NotifyOfPropertyChange("VisualQuantity");
            }
        }
        private double? _visualQuantity;
        #endregion
        #region QuantityUnit

        [JsonIgnore]
        public ListUnit QuantityUnit
        {
            // Looked up on every read. Like the measure, site and customer lookups in this class,
            // it passes true as the second argument to GetListObject.
            get { return GetListObject<ListUnit>(QuantityUnitId, true); }
        }
        #endregion
        #region QuantityUnitName

        [JsonIgnore]
        public string QuantityUnitName
        {
            // Constant: the Unit domain type name, independent of QuantityUnitId.
            get { return BestmixDomainType.Unit.Name; }
        }
        #endregion

        #region IsValidQuantitiyForMeasure
        /// <summary>
        /// The measure value that belongs to this line's measure.
        /// </summary>
        public bool IsValidQuantitiyForMeasure(MeasureValue measureValue) => measureValue.MeasureId == MeasureId;
        #endregion
        #region MeasureId
        /// <summary>
        /// Measure resolves from this id. IsValidQuantitiyForMeasure compares a MeasureValue's
        /// MeasureId with it using ==, so a null here matches no non-null measure id.
        /// </summary>
        [JsonProperty("MID")]
        [ProtectedField, DatabaseField]
        public Nullable<int> MeasureId
        {
            get { return _measureId; }
            set
            {
                if (_measureId == value) return;

                _measureId = value;
                NotifyOfPropertyChange("Measure");
                NotifyOfPropertyChange("MeasureId");
            }
        }
        private int? _measureId;
        #endregion
        #region Measure

        [JsonIgnore]
        public ListMeasure Measure
        {
            get { return GetListObject<ListMeasure>(MeasureId, true); }
        }
        #endregion
        #region ConstraintType
        [EnumNameField("ConstraintType")]
        [JsonProperty("CTName")]
        public string ConstraintTypeName
        {
            get { return _constraintTypeName; }
            set
            {
                // Compared ordinally. VisualAmountOnType is computed from this name and the row,
                // so it is notified together with ConstraintType.
                if (String.Equals(_constraintTypeName, value, StringComparison.Ordinal)) return;

                _constraintTypeName = value;
                NotifyOfPropertyChange("ConstraintType");
                NotifyOfPropertyChange("VisualAmountOnType");
                NotifyOfPropertyChange("ConstraintTypeName");
            }
        }
        private string _constraintTypeName;

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            // Parsed on each read; what GetByName returns for a null or unknown name is decided by
            // BestmixFormulaMaterialConstraintType.
            get { return BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName); }
        }
        #endregion
        #region VisualAmountOnType
        [JsonIgnore]
        public Nullable<double> VisualAmountOnType
        {
            // Computed by VisualAmountOnTypeHelper from the constraint type name and this row on
            // every read, never cached. That is why the constraint name, IsConcentrate,
            // EvaporationFactorConcentrate and many visual and FE setters raise
            // VisualAmountOnType.
            get { return VisualAmountOnTypeHelper.VisualAmountOnType(ConstraintTypeName, this); }
        }
        #endregion
        #region Not100Percent

        /// <summary>
        /// A stored flag with no dependents in this class.
        /// </summary>
        [JsonProperty("N100Perc")]
        public bool Not100Percent
        {
            get { return _not100Percent; }
            set
            {
                if (_not100Percent == value) return;

                _not100Percent = value;
                NotifyOfPropertyChange("Not100Percent");
            }
        }
        private bool _not100Percent;
        #endregion
        #region AlwaysShow

        [JsonProperty("AS")]
        public bool AlwaysShow
        {
            get { return _alwaysShow; }
            set
            {
                // AlwaysShow forces both InComposition and Rejected to true whatever the amount,
                // so both are notified.
                if (_alwaysShow == value) return;

                _alwaysShow = value;
                NotifyOfPropertyChange("InComposition");
                NotifyOfPropertyChange("Rejected");
                NotifyOfPropertyChange("AlwaysShow");
            }
        }
        private bool _alwaysShow;
        #endregion

        #region InComposition
        [JsonIgnore]
        public bool InComposition
        {
            // && binds tighter than ||, so this reads AlwaysShow, or a Main percentage that exists
            // and whose magnitude is at least the tolerance. Example: with AlwaysShow false,
            // 0.0000005 gives false and -0.3 gives true, because the absolute value is tested.
            get { return AlwaysShow || VisualAmountPercentageMain.HasValue && (Math.Abs(VisualAmountPercentageMain.Value)) >= _tol; }
        }
        #endregion
        #region HasCompositionValue

        [JsonIgnore]
        public bool HasCompositionValue
        {
            // The same test as InComposition without the AlwaysShow override, so it reports only
            // whether a non-negligible committed Main percentage exists.
            get { return VisualAmountPercentageMain.HasValue && (Math.Abs(VisualAmountPercentageMain.Value)) >= _tol; }
        }
        #endregion
        #region Rejected
        [JsonIgnore]
        public bool Rejected
        {
            // With AlwaysShow false this is the exact opposite of HasCompositionValue: null or a
            // magnitude below 0.000001 counts as rejected. With AlwaysShow true, Rejected and
            // InComposition both read true.
            get { return AlwaysShow || (!VisualAmountPercentageMain.HasValue || (Math.Abs(VisualAmountPercentageMain.Value)) < _tol); }
        }
        #endregion
        #region RejectedOnBase
        [JsonIgnore]
        public bool RejectedOnBase
        {
            // The same tolerance test on AmountOnBase with no AlwaysShow override. A null or a
            // magnitude below 0.000001 counts as rejected, so a newly constructed row whose
            // AmountOnBase is 0 reads as rejected on base.
            get { return !AmountOnBase.HasValue || (Math.Abs(AmountOnBase.Value)) < _tol; }
        }
        #endregion
        /// <summary>
        /// The shared threshold for the zero tests: magnitudes below one millionth are treated as
        /// no amount in both directions.
        /// </summary>
        private const double _tol = 0.000001;


        #region VisualPrice
        [JsonProperty("VP")]
        public Nullable<double> VisualPrice
        {
            get { return _visualPrice; }
            set
            {
                // HasPrice depends on whether this value is present, so it is notified as well.
                if (_visualPrice == value) return;

                _visualPrice = value;
                NotifyOfPropertyChange("HasPrice");
                NotifyOfPropertyChange("VisualPrice");
            }
        }
        private double? _visualPrice;
        #endregion
        #region VisualPriceOnDM
        [JsonProperty("VPDm")]
        public Nullable<double> VisualPriceOnDM
        {
            get { return _visualPriceOnDM; }
            set
            {
                // A stored display value with no dependents here.
                if (_visualPriceOnDM == value) return;

                _visualPriceOnDM = value;
                NotifyOfPropertyChange("VisualPriceOnDM");
            }
        }
        private double? _visualPriceOnDM;
        #endregion
        #region VisualPriceOnPercentDM
        [JsonProperty("VPPercDm")]
        public Nullable<double> VisualPriceOnPercentDM
        {
            get { return _visualPriceOnPercentDM; }
            set
            {
                // A stored display value with no dependents here.
                if (_visualPriceOnPercentDM == value) return;

                _visualPriceOnPercentDM = value;
                NotifyOfPropertyChange("VisualPriceOnPercentDM");
            }
        }
        private double? _visualPriceOnPercentDM;
        #endregion
        #region IsPriceOverlay
        [JsonProperty("IsPOvl")]
        public bool IsPriceOverlay
        {
            get { return _isPriceOverlay; }
            set
            {
                // A stored flag with no dependents in this class.
                if (_isPriceOverlay == value) return;

                _isPriceOverlay = value;
                NotifyOfPropertyChange("IsPriceOverlay");
            }
        }
        private bool _isPriceOverlay;
        #endregion
        #region IsPriceDefault
        [JsonProperty("IsPDef")]
        public bool IsPriceDefault
        {
            get { return _isPriceDefault; }
            set
            {
                // A default price makes HasPrice false even when VisualPrice holds a value, so
                // HasPrice is notified as well.
                if (_isPriceDefault == value) return;

                _isPriceDefault = value;
                NotifyOfPropertyChange("HasPrice");
                NotifyOfPropertyChange("IsPriceDefault");
            }
        }
        private bool _isPriceDefault;
        #endregion
        #region HasPrice
        /// <summary>
        /// A default (fallback) price does not count as a price.
        /// </summary>
        [JsonIgnore]
        public bool HasPrice => VisualPrice.HasValue && !IsPriceDefault;
        #endregion
        #region IngredientPriceSiteId
        [JsonProperty("IngPSId")]
        public Nullable<int> IngredientPriceSiteId
        {
            get { return _ingredientPriceSiteId; }
            set
            {
                // IngredientPriceSite is resolved from this id on each read, so it is raised as
                // well.
                if (_ingredientPriceSiteId == value) return;

                _ingredientPriceSiteId = value;
                NotifyOfPropertyChange("IngredientPriceSite");
                NotifyOfPropertyChange("IngredientPriceSiteId");
            }
        }
        private int? _ingredientPriceSiteId;
        #endregion
        #region IngredientPriceCustomerId
        [JsonProperty("IngPCId")]
        public Nullable<int> IngredientPriceCustomerId
        {
            get { return _ingredientPriceCustomerId; }
            set
            {
                // IngredientPriceCustomer is resolved from this id on each read, so it is raised
                // as well.
                if (_ingredientPriceCustomerId == value) return;

                _ingredientPriceCustomerId = value;
                NotifyOfPropertyChange("IngredientPriceCustomer");
                NotifyOfPropertyChange("IngredientPriceCustomerId");
            }
        }
        private int? _ingredientPriceCustomerId;
        #endregion
        #region HasAcceptedMissingPrice
        [JsonProperty("HAMP")]
        public bool HasAcceptedMissingPrice
        {
            get { return _hasAcceptedMissingPrice; }
            set
            {
                // A stored flag; nothing in this class reads it.
                if (_hasAcceptedMissingPrice == value) return;

                _hasAcceptedMissingPrice = value;
                NotifyOfPropertyChange("HasAcceptedMissingPrice");
            }
        }
        private bool _hasAcceptedMissingPrice;
        #endregion
        #region IngredientPriceSite
        [JsonIgnore]
        public ListSite IngredientPriceSite
        {
            get { return GetListObject<ListSite>(IngredientPriceSiteId, true); }
        }
        #endregion
        #region IngredientPriceCustomer
        [JsonIgnore]
        public ListCustomer IngredientPriceCustomer
        {
            get { return GetListObject<ListCustomer>(IngredientPriceCustomerId, true); }
        }
        #endregion
        #region IsDiscountApplied

        /// <summary>
        /// A stored flag with no dependents in this class.
        /// </summary>
        public bool IsDiscountApplied
        {
            get { return _isDiscountApplied; }
            set
            {
                if (_isDiscountApplied == value) return;

                _isDiscountApplied = value;
                NotifyOfPropertyChange("IsDiscountApplied");
            }
        }
        private bool _isDiscountApplied;
        #endregion

        #region OverlayTypeName
        [JsonProperty("OVL")]
        public string OverlayTypeName
        {
            get { return _overlayTypeName; }
            set
            {
                // A stored name; nothing in this class derives from it.
                if (String.Equals(_overlayTypeName, value)) return;

                _overlayTypeName = value;
                NotifyOfPropertyChange("OverlayTypeName");
            }
        }
        private string _overlayTypeName;
        #endregion
        #region IngredientAnalysisSiteId
        [JsonProperty("IngASId")]
        public Nullable<int> IngredientAnalysisSiteId
        {
            get { return _ingredientAnalysisSiteId; }
            set
            {
                // OverlayToken and OverlayImage choose their result from the analysis site and
                // customer ids, so both are refreshed whenever either id changes.
                if (_ingredientAnalysisSiteId == value) return;

                _ingredientAnalysisSiteId = value;
                NotifyOfPropertyChange("IngredientAnalysisSite");
                NotifyOfPropertyChange("OverlayToken");
                NotifyOfPropertyChange("OverlayImage");
                NotifyOfPropertyChange("IngredientAnalysisSiteId");
            }
        }
        private int? _ingredientAnalysisSiteId;
        #endregion
        #region IngredientAnalysisCustomerId
        [JsonProperty("IngACId")]
        public Nullable<int> IngredientAnalysisCustomerId
        {
            get { return _ingredientAnalysisCustomerId; }
            set
            {
                // Same as the site id: the customer lookup, the overlay token and the overlay
                // image all depend on it.
                if (_ingredientAnalysisCustomerId == value) return;

                _ingredientAnalysisCustomerId = value;
                NotifyOfPropertyChange("IngredientAnalysisCustomer");
                NotifyOfPropertyChange("OverlayToken");
                NotifyOfPropertyChange("OverlayImage");
                NotifyOfPropertyChange("IngredientAnalysisCustomerId");
            }
        }
        private int? _ingredientAnalysisCustomerId;
        #endregion
        #region IngredientAnalysisSite
        [JsonIgnore]
        public ListSite IngredientAnalysisSite
        {
            // Resolved from the analysis site id on each read.
            get { return GetListObject<ListSite>(IngredientAnalysisSiteId, true); }
        }
        #endregion
        #region IngredientAnalysisCustomer
        [JsonIgnore]
        public ListCustomer IngredientAnalysisCustomer
        {
            // Resolved from the analysis customer id on each read.
            get { return GetListObject<ListCustomer>(IngredientAnalysisCustomerId, true); }
        }
        #endregion
        #region OverlayImage
        [JsonIgnore]
        public NorrorelImage OverlayImage
        {
            get
            {
                // The customer overlay takes precedence. With both ids set, the customer image is
                // shown; with only the site id, the site image; with neither, NorrorelImage.None.
                if (IngredientAnalysisCustomerId != null) return BestmixImage.Customer;
                if (IngredientAnalysisSiteId != null) return BestmixImage.Site;

                return NorrorelImage.None;
            }
        }
        #endregion
        #region OverlayToken
        [JsonIgnore]
        public NorrorelTranslateToken OverlayToken
        {
            get
            {
                // Uses the same precedence as OverlayImage. The customer or site is resolved, and
                // its DescriptionOrNoDescription becomes the token parameter. With neither id set
                // the result is null rather than an empty token.
                if (IngredientAnalysisCustomerId != null) return BestmixToken.Tooltip_IngredientCustomerOverlayWithParams.WithParams(new object[] { IngredientAnalysisCustomer.DescriptionOrNoDescription });
                if (IngredientAnalysisSiteId != null) return BestmixToken.Tooltip_IngredientSiteOverlayWithParams.WithParams(new object[] { IngredientAnalysisSite.DescriptionOrNoDescription });

                return null;
            }
        }
        #endregion

        #region IngredientId
        [JsonIgnore]
        public int IngredientId
        {
            // Non-ingredient rows return int.MinValue instead of their Id, so callers must test
            // for that value rather than for 0. An ingredient row returns its own Id, not
            // CloneFromId.
            get { return MaterialTypeName == BestmixDomainType.Ingredient.Name ? Id : int.MinValue; }
        }
        #endregion
        #region IngredientOverlayDescription
        [JsonProperty("OvlDesc")]
        public string IngredientOverlayDescription
        {
            get { return _ingredientOverlayDescription; }
            set
            {
                // MaterialDescription prefers this text on ingredient rows, so it is notified as
                // well.
                if (String.Equals(_ingredientOverlayDescription, value)) return;

                _ingredientOverlayDescription = value;
                NotifyOfPropertyChange("MaterialDescription");
                NotifyOfPropertyChange("IngredientOverlayDescription");
            }
        }
        private string _ingredientOverlayDescription;
        #endregion
        #region MaterialDescription
        [JsonIgnore]
        public string MaterialDescription
        {
            get
            {
                // An ingredient row shows its overlay description when that has any non-whitespace
                // text. Otherwise, and for every other type, the resolved material's
                // DescriptionText is used, or null when no material resolves.
                if (MaterialTypeName == BestmixDomainType.Ingredient.Name && !String.IsNullOrWhiteSpace(IngredientOverlayDescription)) return IngredientOverlayDescription;
                return Material?.DescriptionText;
            }
        }
        #endregion
        #region MaterialExtendedDescription
        [JsonIgnore]
        public string MaterialExtendedDescription
        {
            get
            {
                // Taken from the resolved material, so it follows CloneFromId and reads null when
                // no material resolves.
                return Material?.ExtendedDescriptionText;
            }
        }
        #endregion
        #region DosingPlaceIngredientId
        [JsonIgnore]
        public int DosingPlaceIngredientId
        {
            // The same value as IngredientId, including int.MinValue for non-ingredient rows. The
            // Id and MaterialTypeName setters notify both names.
            get { return IngredientId; }
        }
        #endregion
        #region DosingPlaceValue
        [JsonIgnore]
        public DosingPlaceValue DosingPlaceValue
        {
            get { return _dosingPlaceValue; }
            set
            {
                // Marked JsonIgnore, so the attached dosing place value is not serialized with the
                // row. A replacement is detected with Equals before it is stored.
                if (Equals(_dosingPlaceValue, value)) return;

                _dosingPlaceValue = value;
                NotifyOfPropertyChange("DosingPlaceValue");
            }
        }
        private DosingPlaceValue _dosingPlaceValue;
        #endregion
        #region SetMaterial
        public void SetMaterial(IMaterial material)
        {
            // Assigns in the same order as the id overload, Id first and then MaterialTypeName.
            // CloneFromId is left alone, so a row that has one keeps resolving Material from it.
            // The material argument must not be null.
            Id = material.Id;
            MaterialTypeName = material.MaterialTypeName;
        }
        #endregion
        #region IsHistoricalProduct
        [JsonIgnore]
        public bool IsHistoricalProduct
        {
            // Reads false for every row that is not a product, whatever IsActiveProduct holds.
            get { return IsProduct && !IsActiveProduct; }
        }
        #endregion
        #region IsActiveIngredientRecipeOrProduct
        /// <summary>
        /// Ingredients, recipes and product masters, and products that are not historical.
        /// </summary>
        [JsonIgnore]
        public bool IsActiveIngredientRecipeOrProduct => (IsIngredient || IsRecipeBase) && !IsHistoricalProduct;
        #endregion
        #region DisplaySequence

        /// <summary>
        /// Reads the row's own Sequence and falls back to the material's sequence when none is set.
        /// Example: with Sequence null and a material sequence of 5 it reads 5; with Sequence 2 it
        /// reads 2.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_Sequence")]
        public int? DisplaySequence
        {
            get { return Sequence ?? MaterialSequence; }
            set
            {
                // The guard compares against the effective value. Setting it to the material's own
                // sequence while Sequence is null stores nothing, so the row keeps following the
                // material. Setting null clears any stored Sequence and returns the row to the
                // material's sequence.
                if (DisplaySequence == value) return;

                Sequence = value;
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange("DisplaySequence");
            }
        }

        /// <summary>
        /// The interface exposes the sequence as double?. Writes are converted to int, which
        /// truncates toward zero, so 2.7 is stored as 2. Reading it back then gives 2.0.
        /// </summary>
        double? IHasDisplaySequence.DisplaySequence
        {
            get { return DisplaySequence; }
            set
            {
                if (((IHasDisplaySequence)this).DisplaySequence == value) return;

                DisplaySequence = value == null ? (int?)null : (int)value;
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
            }
        }

        /// <summary>
        /// The stored part of DisplaySequence, written to the database. Both display-sequence names
        /// are notified because DisplaySequence reads this value.
        /// </summary>
        [JsonProperty("CS")]
        [DatabaseField]
        public int? Sequence
        {
            get { return _sequence; }
            set
            {
                if (_sequence == value) return;

                _sequence = value;
                NotifyOfPropertyChange("DisplaySequence");
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange("Sequence");
            }
        }
        private int? _sequence;

        #endregion
        #region MaterialSequence

        [JsonIgnore]
        public int? MaterialSequence
        {
            // Resolved through Material, so it follows CloneFromId when that is set and reads null
            // when no material resolves.
            get { return Material?.Sequence; }
        }
        #endregion

        #region MaterialConsumption
        /// <summary>
        /// Marked JsonIgnore and not a database field, so it exists only on the in-memory instance.
        /// </summary>
        [JsonIgnore]
        public Nullable<double> MaterialConsumption
        {
            get { return _materialConsumption; }
            set
            {
                if (_materialConsumption == value) return;

                _materialConsumption = value;
                NotifyOfPropertyChange("MaterialConsumption");
            }
        }
        private double? _materialConsumption;
        #endregion

        #region _notificationHelper
        /// <summary>
        /// Backing field for the lazily created helper; it stays null until the first notification.
        /// </summary>
        private NotificationHelper _notificationHelperInstance;
        private NotificationHelper _notificationHelper
        {
            // The helper is created on the first notification, including ones raised from the
            // constructor. It is given the base class's NotifyOfPropertyChange as the call to
            // forward to. Passing base rather than this keeps the helper from looping back into
            // the override below.
            get { return _notificationHelperInstance ?? (_notificationHelperInstance = new NotificationHelper(base.NotifyOfPropertyChange)); }
        }
        #endregion

        #region IsActiveProduct
        /// <summary>
        /// IsHistoricalProduct combines this flag with IsProduct, so it is notified as well; on
        /// non-product rows the flag has no visible effect here.
        /// </summary>
        public bool IsActiveProduct
        {
            get { return _isActiveProduct; }
            set
            {
                if (_isActiveProduct == value) return;

                _isActiveProduct = value;
                NotifyOfPropertyChange("IsHistoricalProduct");
                NotifyOfPropertyChange("IsActiveProduct");
            }
        }
        private bool _isActiveProduct;
        #endregion
        /// <summary>
        /// Forwards to the same helper that every notification in this class passes through.
        /// Notifications raised between BeginUpdate and EndUpdate are therefore handled however the
        /// helper treats that state.
        /// </summary>
        public void BeginUpdate()
        {
            _notificationHelper.BeginUpdate();
        }

        /// <summary>
        /// Forwards to the helper; it is the counterpart of BeginUpdate.
        /// </summary>
        public void EndUpdate()
        {
            _notificationHelper.EndUpdate();
        }

        /// <summary>
        /// Every setter in this class calls this override, which hands the name to the helper
        /// instead of to the base. The helper then calls the base implementation it was created
        /// with.
        /// </summary>
        public override void NotifyOfPropertyChange(string propertyName = null)
        {
            _notificationHelper.NotifyOfPropertyChange(propertyName);
        }
    }
}
