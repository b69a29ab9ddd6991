/*
 * Represents one row of a feeding sheet: a material given by Id plus MaterialTypeName, with
 * display flags, visual bounds, a constraint type and report settings. The row keeps no material
 * object of its own. Material is resolved again on every read: ingredients come from the base
 * class list-object lookup, and every other type comes from the GetSubFormula delegate. Image,
 * Customer, Status, Site, Version and the descriptions are all computed from that material and the
 * flags, so each setter raises change notifications for every computed property that depends on
 * it. The constraint type is stored only as a name, and its typed, translated and report forms are
 * derived from that name. For a row that is not an ingredient, GetSubFormula must be assigned
 * before Material or anything built on it is read.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FeedingSheetRow : OverwritableObjectWithListObjects, IMetaModelObject, IHasTranslatedConstraintType<BestmixFormulaMaterialConstraintType>
    {
        #region fields
        private int _id;
        private string _materialTypeName;
        private bool _isConcentrate;
        private bool _isEnzyme;
        private bool _isActiveProduct;
        private bool _isFixed;
        private bool _isManual;
        private bool _isBlocked;
        /// <summary>
        /// Resolver that turns a typed id into a recipe; Material uses it for every row whose type
        /// name is not the ingredient type.
        /// </summary>
        private Func<NorrorelTypedId, RecipeBase> _getSubFormula;
        private bool _balance;
        private bool _robotFeeding;
        private double? _visualMinimum;
        private double? _visualMaximum;
        private string _constraintTypeName;
        /// <summary>
        /// Passed to the translated enum tracker together with the constraint name when
        /// TranslatedConstraintType is read.
        /// </summary>
        private string _translatedEnumKey;
        private double? _visualAmountOnType;
        private string _ingredientOverlayDescription;
        /// <summary>
        /// These four report settings feed only ReportConstraintType, and ReportUnitSystem for the
        /// unit system id.
        /// </summary>
        private int _reportLanguageId;
        private string _reportReferenceExternalConstraintName;
        private bool _reportToBatchWeight;
        private int _reportUnitSystemId;
        #endregion

        #region constructors
        public FeedingSheetRow()
        {
        }

        /// <summary>
        /// Assigns through the property setters, so a change notification fires for each value that
        /// differs from its default. IsFixed, IsManual, IsBlocked, RobotFeeding, TranslatedEnumKey,
        /// the overlay description, the report settings and GetSubFormula keep their defaults.
        /// </summary>
        public FeedingSheetRow(int id, string materialTypeName,
            bool isConcentrate, bool isEnzyme, bool isActiveProduct, bool balance, double? visualMinimum, double? visualMaximum, string constraintTypeName, double? visualAmountOnType)
        {
            Id = id;
            MaterialTypeName = materialTypeName;
            IsConcentrate = isConcentrate;
            Balance = balance;
            VisualMinimum = visualMinimum;
            VisualMaximum = visualMaximum;
            ConstraintTypeName = constraintTypeName;
            VisualAmountOnType = visualAmountOnType;
            IsEnzyme = isEnzyme;
            IsActiveProduct = isActiveProduct;
        }
        #endregion

        #region properties
        [DomainKeyField(1), ProtectedField]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                // An unchanged value returns early so no notifications are raised; the other
                // setters follow the same pattern.
                if (_id == value) return;
                _id = value;
                // Id is half of the material key, so every property derived from the resolved
                // material is notified. MaterialType and the Is* checks depend only on the type
                // name and are left out here.
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => ReportMaterial);
                NotifyOfPropertyChange(() => Id);
            }
        }

        [RequiredField]
        [DomainKeyField(2), ProtectedField]
        public string MaterialTypeName
        {
            get
            {
                return _materialTypeName;
            }
            set
            {
                // The type name also decides MaterialType and the ingredient, recipe-base, recipe
                // and product checks, so those are notified on top of the material-derived set
                // that Id raises.
                if (string.Equals(_materialTypeName, value, StringComparison.Ordinal)) return;
                _materialTypeName = value;
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => ReportMaterial);
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => IsIngredient);
                NotifyOfPropertyChange(() => IsRecipeBase);
                NotifyOfPropertyChange(() => IsRecipe);
                NotifyOfPropertyChange(() => IsProduct);
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }

        [RequiredField]
        [DomainKeyField(3), ProtectedField]
        public bool IsConcentrate
        {
            get
            {
                return _isConcentrate;
            }
            set
            {
                if (_isConcentrate == value) return;
                _isConcentrate = value;
                NotifyOfPropertyChange(() => IsConcentrate);
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get
            {
                // Rebuilt on each read; it is the key handed to GetSubFormula.
                return NorrorelTypedId.Create(MaterialTypeName, Id);
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType
        {
            get
            {
                return NorrorelDomainType.GetByName(MaterialTypeName);
            }
        }

        /// <summary>
        /// Bepaalt of deze rij een ingredient is
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient
        {
            get
            {
                return DomainTypeHelper.IsIngredient(MaterialTypeName);
            }
        }

        [JsonIgnore]
        public bool IsRecipeBase
        {
            get
            {
                return DomainTypeHelper.IsRecipeBase(MaterialTypeName);
            }
        }

        [JsonIgnore]
        public bool IsRecipe
        {
            get
            {
                return DomainTypeHelper.IsRecipe(MaterialTypeName);
            }
        }

        [JsonIgnore]
        public bool IsProduct
        {
            get
            {
                return DomainTypeHelper.IsProduct(MaterialTypeName);
            }
        }

        /// <summary>
        /// IsEnzyme also feeds Image and IsReadOnly, so both are notified.
        /// </summary>
        public bool IsEnzyme
        {
            get
            {
                return _isEnzyme;
            }
            set
            {
                if (_isEnzyme == value) return;
                _isEnzyme = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => IsEnzyme);
            }
        }

        public bool IsActiveProduct
        {
            get
            {
                return _isActiveProduct;
            }
            set
            {
                if (_isActiveProduct == value) return;
                _isActiveProduct = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsActiveProduct);
            }
        }

        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                // Nothing is stored here; every read of Material and of the properties built on it
                // repeats the lookup or the delegate call.
                return GetMaterialFromCache();
            }
        }

        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // The first matching case wins: enzyme, then blocked product, then active product,
                // then blocked, then fixed, then manual, and only then the material's own image,
                // which is null when no material resolves. For example, a product row that is both
                // blocked and active shows BlockedProduct, while a non-product row that is blocked
                // and fixed shows BlockedRecipe.
                return IsEnzyme ? BestmixImage.Enzyme : (IsProduct && IsBlocked) ? BestmixImage.BlockedProduct : IsActiveProduct ? (NorrorelImage) BestmixImage.ActiveProduct : IsBlocked ? BestmixImage.BlockedRecipe : IsFixed ? BestmixImage.FixedRecipe : IsManual ? BestmixImage.RecipeManual: Material?.Image;
            }
        }

        public bool IsFixed
        {
            get
            {
                return _isFixed;
            }
            set
            {
                if (_isFixed == value) return;
                _isFixed = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(()=>IsFixed);
            }
        }

        public bool IsManual
        {
            get
            {
                return _isManual;
            }
            set
            {
                if (_isManual == value) return;
                _isManual = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsManual);
            }
        }

        public bool IsBlocked
        {
            get
            {
                return _isBlocked;
            }
            set
            {
                if (_isBlocked == value) return;
                _isBlocked = value;
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => IsBlocked);
            }
        }

        [JsonIgnore]
        public Func<NorrorelTypedId,RecipeBase> GetSubFormula
        {
            get
            {
                return _getSubFormula;
            }
            set
            {
                // Delegate equality compares target and method, so assigning the same method on
                // the same target again raises nothing.
                if (Equals(_getSubFormula, value)) return;
                _getSubFormula = value;
                // A new resolver can return a different material, so everything derived from
                // Material is notified. MaterialTypedId does not depend on the delegate and is not
                // notified.
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => Image);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => ReportMaterial);
                NotifyOfPropertyChange(() => GetSubFormula);
            }
        }

        private IMaterial GetMaterialFromCache()
        {
            // The string comparison is by value. The `as` cast yields null when the list object
            // found for Id is not an IMaterial.
            if (MaterialTypeName == BestmixDomainType.Ingredient.Name)
            {
                return (GetListObject(BestmixDomainType.Ingredient.ListObjectType, Id) as IMaterial);
            }
            else
            {
                // Recipes, products and every other non-ingredient type are resolved through the
                // delegate, keyed by type name and Id.
                var subFormula = GetSubFormula(MaterialTypedId);
                return subFormula;
            }
        }

        [JsonIgnore]
        public ListCustomer Customer
        {
            get
            {
                // Each of these four properties casts Material to an optional interface and yields
                // null when Material is null or lacks that interface.
                return (this.Material as IHasCustomer)?.Customer;
            }
        }

        [JsonIgnore]
        public string Status
        {
            get
            {
                // DescriptionOrNoDescription is used, so a null result comes only from a missing
                // material, interface or status.
                return (this.Material as IHasStatus)?.Status?.DescriptionOrNoDescription;
            }
        }

        [JsonIgnore]
        public ListSite Site
        {
            get
            {
                return (this.Material as IHasSite)?.Site;
            }
        }

        [JsonIgnore]
        public int? Version
        {
            get
            {
                return (this.Material as IHasVersion)?.DisplayVersion;
            }
        }

        public bool Balance
        {
            get
            {
                return _balance;
            }
            set
            {
                // Balance drives both read-only flags, so both are notified with it.
                if (_balance == value) return;
                _balance = value;
                NotifyOfPropertyChange(() => RobotFeedingIsReadOnly);
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => Balance);
            }
        }

        [JsonIgnore]
        public bool RobotFeedingIsReadOnly
        {
            // Robot feeding can be edited only on balance rows.
            get { return !Balance; }
        }

        public bool RobotFeeding
        {
            get
            {
                return _robotFeeding;
            }
            set
            {
                if (_robotFeeding == value) return;
                _robotFeeding = value;
                NotifyOfPropertyChange(() => RobotFeeding);
            }
        }

        public bool IsReadOnly
        {
            // Examples: with Balance true and not an enzyme the row is editable; with Balance true
            // on an enzyme it is read-only; with Balance false it is read-only whatever IsEnzyme
            // is.
            get { return !Balance || IsEnzyme; }
        }

        public double? VisualMinimum
        {
            get
            {
                return _visualMinimum;
            }
            set
            {
                // Comparing nullable doubles treats two nulls as equal, so a change to or from
                // null is notified and null to null is not.
                if (_visualMinimum == value) return;
                _visualMinimum = value;
                NotifyOfPropertyChange(() => VisualMinimum);
            }
        }

        public double? VisualMaximum
        {
            get
            {
                return _visualMaximum;
            }
            set
            {
                if (_visualMaximum == value) return;
                _visualMaximum = value;
                NotifyOfPropertyChange(() => VisualMaximum);
            }
        }

        public string ConstraintTypeName
        {
            get
            {
                return _constraintTypeName;
            }
            set
            {
                if (string.Equals(_constraintTypeName, value)) return;
                _constraintTypeName = value;
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => TranslatedConstraintType);
                NotifyOfPropertyChange(() => ReportConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeName);
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            get
            {
                // A null name falls back to AmountRecipe, so a row with no stored name reads as
                // AmountRecipe.
                return ConstraintTypeName != null ? BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName) : BestmixFormulaMaterialConstraintType.AmountRecipe;
            }
            set
            {
                // The comparison uses the derived value. Setting AmountRecipe while the name is
                // null therefore returns early and leaves the stored name null. Setting null
                // stores a null name, which then reads back as AmountRecipe.
                if (Equals(ConstraintType, value)) return;
                ConstraintTypeName = value?.Name ;
                NotifyOfPropertyChange(() => TranslatedConstraintType);
                NotifyOfPropertyChange(() => ReportConstraintType);
                NotifyOfPropertyChange(() => ConstraintType);
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TranslatedConstraintType
        {
            get
            {
                // The tracker looks up the translation by the row's key and the current constraint
                // name. It is asked again on every read, which is why changes to
                // ConstraintTypeName and TranslatedEnumKey notify this property.
                return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFeedingSheetMaterialConstraintType(TranslatedEnumKey, ConstraintType?.Name);
            }
            set
            {
                if (Equals(TranslatedConstraintType, value)) return;
                // Only the constraint's name is kept; the translated instance itself is not stored
                // and is derived again on the next read.
                ConstraintType = value;
                NotifyOfPropertyChange(() => TranslatedConstraintType);
            }
        }

        [JsonIgnore]
        public string TranslatedEnumKey
        {
            get
            {
                return _translatedEnumKey;
            }
            set
            {
                if (string.Equals(_translatedEnumKey, value)) return;
                _translatedEnumKey = value;
                NotifyOfPropertyChange(() => TranslatedConstraintType);
                NotifyOfPropertyChange(() => TranslatedEnumKey);
            }
        }

        public double? VisualAmountOnType
        {
            get
            {
                return _visualAmountOnType;
            }
            set
            {
                if (_visualAmountOnType == value) return;
                _visualAmountOnType = value;
                NotifyOfPropertyChange(() => VisualAmountOnType);
            }
        }
        #endregion

        public override string ToString()
        {
            // Builds "code - description", and a non-blank overlay description wins over the
            // material's description for any material type. With no material, string concatenation
            // treats the nulls as empty, so the result is " - " followed by the overlay, if there
            // is one.
            return (Material as IHasCode)?.Code + " - " + ( string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? (Material as IHasDescription)?.DescriptionOrNoDescription : IngredientOverlayDescription);
        }

        /// <summary>
        /// Serialized under the short JSON name, so JSON written earlier with that name stops
        /// mapping if the attribute is changed.
        /// </summary>
        [JsonProperty("OvlDesc")]
        public string IngredientOverlayDescription
        {
            get
            {
                return _ingredientOverlayDescription;
            }
            set
            {
                if (string.Equals(_ingredientOverlayDescription, value)) return;
                _ingredientOverlayDescription = value;
                // The overlay text feeds MaterialDescription and ReportMaterial, so both are
                // notified.
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => ReportMaterial);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
            }
        }

        [JsonIgnore]
        public string MaterialDescription
        {
            get
            {
                // Unlike ToString, the overlay is used only on ingredient rows and only when it is
                // not blank. Otherwise the material's DescriptionText is returned, which is null
                // when no material resolves.
                return (MaterialTypeName == BestmixDomainType.Ingredient.Name && !string.IsNullOrWhiteSpace(IngredientOverlayDescription)) ? IngredientOverlayDescription : (Material as IHasDescription)?.DescriptionText;
            }
        }

        public int ReportLanguageId
        {
            get
            {
                return _reportLanguageId;
            }
            set
            {
                if (_reportLanguageId == value) return;
                _reportLanguageId = value;
                // Each report setting is an input to ReportConstraintType, so each one notifies
                // it.
                NotifyOfPropertyChange(() => ReportConstraintType);
                NotifyOfPropertyChange(() => ReportLanguageId);
            }
        }

        public string ReportReferenceExternalConstraintName
        {
            get
            {
                return _reportReferenceExternalConstraintName;
            }
            set
            {
                if (string.Equals(_reportReferenceExternalConstraintName, value)) return;
                _reportReferenceExternalConstraintName = value;
                NotifyOfPropertyChange(() => ReportConstraintType);
                NotifyOfPropertyChange(() => ReportReferenceExternalConstraintName);
            }
        }

        public bool ReportToBatchWeight
        {
            get
            {
                return _reportToBatchWeight;
            }
            set
            {
                if (_reportToBatchWeight == value) return;
                _reportToBatchWeight = value;
                NotifyOfPropertyChange(() => ReportConstraintType);
                NotifyOfPropertyChange(() => ReportToBatchWeight);
            }
        }

        public int ReportUnitSystemId
        {
            get
            {
                return _reportUnitSystemId;
            }
            set
            {
                if (_reportUnitSystemId == value) return;
                _reportUnitSystemId = value;
                // The id change also changes the resolved ReportUnitSystem, which is itself an
                // input to ReportConstraintType.
                NotifyOfPropertyChange(() => ReportUnitSystem);
                NotifyOfPropertyChange(() => ReportConstraintType);
                NotifyOfPropertyChange(() => ReportUnitSystemId);
            }
        }

        [JsonIgnore]
        public ListUnitSystem ReportUnitSystem
        {
            get
            {
                // An id of 0 means no unit system, and null is returned without a lookup.
                return this.ReportUnitSystemId == 0 ? null :  GetListObject<ListUnitSystem>(this.ReportUnitSystemId, true);
            }
        }

        [JsonIgnore]
        public ReportMaterial ReportMaterial
        {
            get
            {
                // A new ReportMaterial is built on each read, so two reads never return the same
                // instance.
                return new ReportMaterial { Material = this.Material, IngredientOverlayDescription = this.IngredientOverlayDescription };
            }
        }

        public string ReportConstraintType
        {
            get
            {
                // Combines the constraint type with the report settings on every read; nothing is
                // cached.
                return DomainReportHelper.TranslateFormulaMaterialConstraintType(ReportToBatchWeight, false, ConstraintType, ReportReferenceExternalConstraintName, ReportUnitSystem, ReportLanguageId);
            }
        }
    }
}
