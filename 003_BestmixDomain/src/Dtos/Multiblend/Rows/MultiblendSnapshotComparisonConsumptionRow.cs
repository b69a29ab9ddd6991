/*
 * Represents one material as a bindable row in a multiblend snapshot comparison, pairing facts
 * about the material with that material's list of snapshot values. The constructor copies the id,
 * type name, caller-supplied site and dimension, then derives the display fields and type flags
 * from the material in SetMaterial before attaching the values. Every setter returns early on an
 * unchanged value and otherwise raises change notifications for itself and for the computed
 * properties that read it (DomainKey, MaterialType, MaterialTypedId, Image, DataType), so bound
 * views refresh. The companion collection type holds such rows in an observable list.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class MultiblendSnapshotComparisonConsumptionRow : OverwritableObject, IMultiblendSnapshotRow, IHasDisplaySequence
    {
        #region Properties

        private int _id;
        private string _materialTypeName;
        private int _siteId;
        private int _dimensionId;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _materialSite;
        private string _materialCustomer;
        private int? _materialVersion;
        private bool _isIngredient;
        private bool _isEnzyme;
        private bool _isRecipeBase;
        private bool _isRecipe;
        private bool _isProduct;
        private bool _activeVersion;
        private string _priceBaseName;
        private bool _isFixedRecipe;
        private bool _isManualRecipe;
        private string _materialDomainKey;

        /// <summary>
        /// Used when deserializing: every field keeps its default, so SnapshotValues is null and
        /// all flags are false until the serializer assigns properties.
        /// </summary>
        [JsonConstructor]
        public MultiblendSnapshotComparisonConsumptionRow()
        {
        }

        /// <summary>
        /// The material must not be null because it is read straight away; materialValues is stored
        /// as the same list reference, not a copy.
        /// </summary>
        public MultiblendSnapshotComparisonConsumptionRow(IMaterial material, List<RecipeMultiblendSnapshotValue> materialValues, int dimensionId, int siteId)
        {
            Id = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            DimensionId = dimensionId;
            SiteId = siteId;
            SetMaterial(material);
            SnapshotValues = materialValues;
        }

        /// <summary>
        /// Rebuilt on every read from the four key fields in the order of their DomainKeyField
        /// attributes, which is why each of those four setters also notifies DomainKey.
        /// </summary>
        public string DomainKey => CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId);

        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                // Skipping equal values keeps repeated assignments from raising redundant
                // notifications.
                if (_id == value)
                    return;
                _id = value;
                // The computed properties that read Id are notified before Id itself.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // Ordinal comparison is case-sensitive, so changing only the letter case counts as
                // a change and raises notifications.
                if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
                    return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                // MaterialType and MaterialTypedId read this name directly, and Image falls back
                // to MaterialType, so all three must refresh.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        [RequiredField]
        [DomainKeyField(3)]
        [ProtectedField]
        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value)
                    return;
                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        [DomainKeyField(4)]
        [ProtectedField]
        public int DimensionId
        {
            get => _dimensionId;
            set
            {
                if (_dimensionId == value)
                    return;
                _dimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        /// <summary>
        /// Interface probes with "as" leave MaterialSite, MaterialCustomer, MaterialVersion and
        /// MaterialDomainKey null when the material lacks that capability. The direct casts require
        /// that a product is a ListProduct, an ingredient a ListIngredient and a recipe a
        /// ListRecipe; otherwise they throw InvalidCastException.
        /// </summary>
        private void SetMaterial(IMaterial material)
        {
            Code = material.Code;
            Description = material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText;
            MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            MaterialVersion = (material as IHasVersion)?.Version;
            // The flags come from the material's own type name rather than the row's
            // MaterialTypeName property, although the constructor sets the two to the same value.
            IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
            IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);
            IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);
            // The && short-circuits, so the cast runs only for products and every other material
            // gets false.
            ActiveVersion =
                IsProduct && ((Bestmix.Domain.ListObjects.Formulas.ListProduct) material).ActiveVersion;
            // Non-ingredients get a null price base name.
            PriceBaseName = IsIngredient
                ? ((Bestmix.Domain.ListObjects.ListIngredient) material).PriceBaseName
                : null;
            // A recipe whose composition state is neither Fixed nor Manual ends with both
            // IsFixedRecipe and IsManualRecipe false.
            IsFixedRecipe = IsRecipe && ((Bestmix.Domain.ListObjects.Formulas.ListRecipe) material)
                .CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
            IsManualRecipe = IsRecipe && ((Bestmix.Domain.ListObjects.Formulas.ListRecipe) material)
                .CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
            MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;
            // IsEnzyme is assigned only for ingredients; for any other material it keeps its
            // current value, which is false on a newly built row.
            if (IsIngredient)
            {
                var bestmixEnzymeType =
                    EnzymeType.EnzymeTypeFromBestmixEnzymeType(((Bestmix.Domain.ListObjects.ListIngredient) material)
                        .EnzymeType);
                // The ingredient's enzyme type is first converted with
                // EnzymeTypeFromBestmixEnzymeType, and the converted value decides the flag.
                IsEnzyme = EnzymeType.IsEnzyme(bestmixEnzymeType);
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                    return;
                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.Ordinal))
                    return;
                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.Ordinal))
                    return;
                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string MaterialSite
        {
            get => _materialSite;
            set
            {
                if (string.Equals(_materialSite, value, StringComparison.Ordinal))
                    return;
                _materialSite = value;
                NotifyOfPropertyChange(nameof(MaterialSite));
            }
        }

        public string MaterialCustomer
        {
            get => _materialCustomer;
            set
            {
                if (string.Equals(_materialCustomer, value, StringComparison.Ordinal))
                    return;
                _materialCustomer = value;
                NotifyOfPropertyChange(nameof(MaterialCustomer));
            }
        }

        public int? MaterialVersion
        {
            get => _materialVersion;
            set
            {
                // Nullable.Equals treats two nulls as equal but null and 0 as different, so
                // setting 0 over null notifies.
                if (Nullable.Equals(_materialVersion, value))
                    return;
                _materialVersion = value;
                NotifyOfPropertyChange(nameof(MaterialVersion));
            }
        }

        public bool IsIngredient
        {
            get => _isIngredient;
            set
            {
                if (_isIngredient == value)
                    return;
                _isIngredient = value;
                NotifyOfPropertyChange(nameof(IsIngredient));
            }
        }

        public bool IsEnzyme
        {
            get => _isEnzyme;
            set
            {
                if (_isEnzyme == value)
                    return;
                _isEnzyme = value;
                // Image tests IsEnzyme first, so changing it can change the icon.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsEnzyme));
            }
        }

        public bool IsRecipeBase
        {
            get => _isRecipeBase;
            set
            {
                if (_isRecipeBase == value)
                    return;
                _isRecipeBase = value;
                NotifyOfPropertyChange(nameof(IsRecipeBase));
            }
        }

        public bool IsRecipe
        {
            get => _isRecipe;
            set
            {
                if (_isRecipe == value)
                    return;
                _isRecipe = value;
                NotifyOfPropertyChange(nameof(IsRecipe));
            }
        }

        public bool IsProduct
        {
            get => _isProduct;
            set
            {
                if (_isProduct == value)
                    return;
                _isProduct = value;
                // Image branches on IsProduct and then on ActiveVersion, so both setters notify
                // Image.
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsProduct));
            }
        }

        public bool ActiveVersion
        {
            get => _activeVersion;
            set
            {
                if (_activeVersion == value)
                    return;
                _activeVersion = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ActiveVersion));
            }
        }

        public string PriceBaseName
        {
            get => _priceBaseName;
            set
            {
                if (string.Equals(_priceBaseName, value, StringComparison.Ordinal))
                    return;
                _priceBaseName = value;
                NotifyOfPropertyChange(nameof(PriceBaseName));
            }
        }

        public bool IsFixedRecipe
        {
            get => _isFixedRecipe;
            set
            {
                if (_isFixedRecipe == value)
                    return;
                _isFixedRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsFixedRecipe));
            }
        }

        public bool IsManualRecipe
        {
            get => _isManualRecipe;
            set
            {
                if (_isManualRecipe == value)
                    return;
                _isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
            }
        }

        public string MaterialDomainKey
        {
            get => _materialDomainKey;
            set
            {
                if (string.Equals(_materialDomainKey, value, StringComparison.Ordinal))
                    return;
                _materialDomainKey = value;
                NotifyOfPropertyChange(nameof(MaterialDomainKey));
            }
        }

        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (IsEnzyme)
                    return BestmixImage.Enzyme;
                if (IsProduct)
                    return ActiveVersion ? BestmixImage.ActiveProduct : BestmixImage.Product;
                if (IsFixedRecipe)
                    return BestmixImage.FixedRecipe;
                if (IsManualRecipe)
                    return BestmixImage.RecipeManual;
                return MaterialType?.Image;
            }
        }

        private List<RecipeMultiblendSnapshotValue> _snapshotValues;

        public List<RecipeMultiblendSnapshotValue> SnapshotValues
        {
            get => _snapshotValues;
            set
            {
                // For lists, Equals compares references, so assigning a new list with the same
                // contents still notifies, while editing the current list in place raises nothing.
                if (Equals(_snapshotValues, value))
                    return;
                _snapshotValues = value;
                NotifyOfPropertyChange(nameof(SnapshotValues));
            }
        }

        private bool _isTopRow;

        public bool IsTopRow
        {
            get => _isTopRow;
            set
            {
                if (_isTopRow == value)
                    return;
                _isTopRow = value;
                // DataType depends on this flag, so it is notified first.
                NotifyOfPropertyChange(nameof(DataType));
                NotifyOfPropertyChange(nameof(IsTopRow));
            }
        }

        private List<string> _customColors;

        public List<string> CustomColors
        {
            get => _customColors;
            set
            {
                if (Equals(_customColors, value))
                    return;
                _customColors = value;
                NotifyOfPropertyChange(nameof(CustomColors));
            }
        }

        private double? _displaySequence;

        public double? DisplaySequence
        {
            get => _displaySequence;
            set
            {
                if (Nullable.Equals(_displaySequence, value))
                    return;
                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }

        [JsonIgnore]
        public NorrorelDataType DataType => IsTopRow ? NorrorelDataType.Text : NorrorelDataType.Numeric;

        #endregion
    }

    /// <summary>
    /// Observable collection of consumption rows; the second constructor fills it from an existing
    /// sequence.
    /// </summary>
    public class MultiblendSnapshotComparisonConsumptionRowCollection : NorrorelObservableCollection<
        MultiblendSnapshotComparisonConsumptionRow>
    {
        public MultiblendSnapshotComparisonConsumptionRowCollection()
        {
        }

        public MultiblendSnapshotComparisonConsumptionRowCollection(
            IEnumerable<MultiblendSnapshotComparisonConsumptionRow> items)
        {
            // Items are added in the order the sequence yields them.
            AddRange(items);
        }
    }
}
