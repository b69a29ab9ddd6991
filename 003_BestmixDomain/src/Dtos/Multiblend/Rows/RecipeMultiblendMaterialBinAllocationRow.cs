/*
 * Represents one row of a multiblend material bin allocation table as a change-notifying object. A
 * row is either a material row, built from a FormulaProjectMaterial, or a summary row for the
 * number-used, minimum or maximum line, built from a row type alone. The material constructor
 * copies the key fields and then runs SetFormulaProjectMaterial, which calls SetMaterial.
 * SetMaterial fills the descriptive texts and the type flags, and those flags decide Image. Every
 * setter returns early when the value is unchanged and notifies itself plus any derived property
 * that depends on it. SummaryRelatedData holds nullable minimum, maximum and number-used values,
 * stored per integer key in a dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// RowType decides the row's role: MaterialValue rows carry material data, while NumberUsed,
    /// Minimum and Maximum rows are summaries. Computed properties are marked JsonIgnore, so only
    /// the stored fields and settable properties are serialized.
    /// </summary>
    public class RecipeMultiblendMaterialBinAllocationRow : OverwritableObjectWithListObjects, IHasDomainKey, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor, IHasAutomationId, IHasDisplaySequence
    {
        private int _id;
        private string _materialTypeName;
        private int _siteId;
        private string _siteName;
        private bool _hasFormulasForSiteFilter;
        private int? _dimensionId;

        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _materialSite;
        private string _materialCustomer;
        private int? _materialVersion;
        private string _materialStatus;

        private bool _isIngredient;
        private bool _isRecipeBase;
        private bool _isRecipe;
        private bool _isProduct;

        private bool _activeVersion;
        private string _priceBaseName;

        private bool _isFixedRecipe;
        private bool _isManualRecipe;

        private string _enzymeTypeName;
        private string _materialDomainKey;

        /// <summary>
        /// Both consumptions are nullable, and VisualProductConsumptionDiff only has a value when
        /// both are set.
        /// </summary>
        private double? _visualConsumption;
        private double? _visualProductConsumption;
        private CombConstraintFieldType _rowType;
        private List<RecipeMultiblendMaterialBinAllocationValue> _binAllocationValues;
        /// <summary>
        /// Keyed by an integer id. Only the summary constructor starts it as an empty dictionary;
        /// the other constructors leave it null.
        /// </summary>
        private Dictionary<int, SummaryRelatedData> _summaryRelatedDataById;

        private string _error;

        private string _rowColorName;
        private string _alternateRowColorName;
        private double? _displaySequence;

        /// <summary>
        /// Used for JSON deserialization. The list and the dictionary stay null unless the JSON
        /// supplies them, and RowType keeps its default enum value.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendMaterialBinAllocationRow() { }

        /// <summary>
        /// Order matters here: UseRecipeVersions and MaterialTypeName are assigned before
        /// SetFormulaProjectMaterial because SetMaterial reads both to decide MaterialVersion.
        /// BinAllocationValues and SummaryRelatedDataById are not created here and stay null until
        /// SetConsumptionsAndBinAllocations or a setter assigns them.
        /// </summary>
        public RecipeMultiblendMaterialBinAllocationRow(FormulaProjectMaterial projectMaterial, int siteId, int? dimensionId, bool useRecipeVersions)
        {
            RowType = CombConstraintFieldType.MaterialValue;
            Id = projectMaterial.Id;
            MaterialTypeName = projectMaterial.MaterialTypeName;
            SiteId = siteId;
            DimensionId = dimensionId;
            UseRecipeVersions = useRecipeVersions;

            SetFormulaProjectMaterial(projectMaterial);
        }

        /// <summary>
        /// Builds a summary row: Id stays 0 and MaterialTypeName stays null, so DomainKey is built
        /// from those defaults plus SiteId and DimensionId. Code comes from the row type, and both
        /// collections start empty so they can be filled later.
        /// </summary>
        public RecipeMultiblendMaterialBinAllocationRow(CombConstraintFieldType rowType, int siteId, int? dimensionId, double? displaySequence)
        {
            RowType = rowType;
            SiteId = siteId;
            DimensionId = dimensionId;
            // Must follow the RowType assignment. For a row type other than the three summary
            // types, Code is left null.
            SetSummaryCode(RowType);
            SummaryRelatedDataById = new Dictionary<int, SummaryRelatedData>();
            BinAllocationValues = new List<RecipeMultiblendMaterialBinAllocationValue>();
            DisplaySequence = displaySequence;
        }

        /// <summary>
        /// Builds a four-part key when a dimension is present and a three-part key otherwise. For
        /// example, DimensionId 7 adds a fourth component, while a null DimensionId leaves it out
        /// entirely rather than passing null.
        /// </summary>
        [JsonIgnore]
        public string DomainKey => DimensionId.HasValue ? CreateDomainKey(Id, MaterialTypeName, SiteId, DimensionId) : CreateDomainKey(Id, MaterialTypeName, SiteId);

        [DomainKeyField(1), ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                // The guard avoids raising change notifications when the same value is assigned
                // again. DomainKey and MaterialTypedId are notified because both are computed from
                // Id.
                if (_id == value) return;

                _id = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        [RequiredField, DomainKeyField(2), ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                // The comparison ignores case, so assigning a value that differs only in casing is
                // dropped and the old casing is kept. The same rule applies to every string setter
                // in this class.
                if (string.Equals(_materialTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                // MaterialType, Image, MaterialTypedId, AutomationId and DomainKey are all
                // computed from this name, so each one is notified.
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Resolved by name on every read. Image falls back to NorrorelImage.None when this returns
        /// null.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        [RequiredField, DomainKeyField(3), ProtectedField]
        public int SiteId
        {
            get => _siteId;
            set
            {
                if (_siteId == value) return;

                _siteId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        public string Site
        {
            get => _siteName;
            set
            {
                if (string.Equals(_siteName, value, StringComparison.OrdinalIgnoreCase)) return;

                _siteName = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }

        public bool HasFormulasForSiteFilter
        {
            get => _hasFormulasForSiteFilter;
            set
            {
                if (_hasFormulasForSiteFilter == value) return;

                _hasFormulasForSiteFilter = value;
                NotifyOfPropertyChange(nameof(HasFormulasForSiteFilter));
            }
        }

        /// <summary>
        /// Serialized under the short JSON name "Dim" instead of the property name.
        /// </summary>
        [JsonProperty("Dim")]
        [DomainKeyField(4), ProtectedField]
        public int? DimensionId
        {
            get => _dimensionId;
            set
            {
                if (_dimensionId == value) return;

                _dimensionId = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DimensionId));
            }
        }

        /// <summary>
        /// Must run after the fields it reads have been set. SetMaterial runs first because the
        /// recipe checks below read IsRecipe, which SetMaterial assigns.
        /// </summary>
        private void SetFormulaProjectMaterial(FormulaProjectMaterial projectMaterial)
        {
            SetMaterial(projectMaterial.Material);
            Description = projectMaterial.MaterialDescription;
            // The && short-circuits, so the cast to ListRecipe is only evaluated when the material
            // is a recipe. A recipe whose composition state is neither Fixed nor Manual ends up
            // with both flags false.
            IsFixedRecipe = IsRecipe && ((ListRecipe)projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
            IsManualRecipe = IsRecipe && ((ListRecipe)projectMaterial.Material).CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
            EnzymeTypeName = projectMaterial.EnzymeType.Name;
        }

        private void SetMaterial(IMaterial material)
        {
            Code = material.Code;
            ExtendedDescription = material.ExtendedDescriptionText;
            // Each optional detail is read through an interface test. The result is null when the
            // material does not implement the interface or when the nested object is null.
            MaterialSite = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            MaterialCustomer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            // A version is kept for products, and for recipes only when UseRecipeVersions is true;
            // every other case yields null. For example, a recipe with UseRecipeVersions false
            // gets null even when it has a Version. The type test uses this row's
            // MaterialTypeName, which comes from the project material, not from
            // material.MaterialTypeName.
            MaterialVersion = material is IHasVersion hasVersion && (MaterialTypeName == BestmixDomainType.Product.Name || (MaterialTypeName == BestmixDomainType.Recipe.Name && UseRecipeVersions)) ? hasVersion.Version : (int?)null;
            MaterialStatus = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;

            // The four type flags are derived from the material's own type name through
            // DomainTypeHelper. Setting them also notifies Image where it depends on them.
            IsIngredient = DomainTypeHelper.IsIngredient(material.MaterialTypeName);
            IsRecipeBase = DomainTypeHelper.IsRecipeBase(material.MaterialTypeName);
            IsRecipe = DomainTypeHelper.IsRecipe(material.MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(material.MaterialTypeName);

            // Each cast is guarded by the matching flag, so ActiveVersion is false for
            // non-products and PriceBaseName is null for non-ingredients.
            ActiveVersion = IsProduct && ((ListProduct)material).ActiveVersion;
            PriceBaseName = IsIngredient ? ((ListIngredient)material).PriceBaseName : null;

            // Feeds AutomationId together with MaterialTypeName.
            MaterialDomainKey = (material as IHasDomainKey)?.DomainKey;
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.OrdinalIgnoreCase)) return;

                _code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value, StringComparison.OrdinalIgnoreCase)) return;

                _description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (string.Equals(_extendedDescription, value, StringComparison.OrdinalIgnoreCase)) return;

                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string MaterialSite
        {
            get => _materialSite;
            set
            {
                if (string.Equals(_materialSite, value, StringComparison.OrdinalIgnoreCase)) return;

                _materialSite = value;
                NotifyOfPropertyChange(nameof(MaterialSite));
            }
        }

        public string MaterialCustomer
        {
            get => _materialCustomer;
            set
            {
                if (string.Equals(_materialCustomer, value, StringComparison.OrdinalIgnoreCase)) return;

                _materialCustomer = value;
                NotifyOfPropertyChange(nameof(MaterialCustomer));
            }
        }

        public int? MaterialVersion
        {
            get => _materialVersion;
            set
            {
                if (_materialVersion == value) return;

                _materialVersion = value;
                NotifyOfPropertyChange(nameof(MaterialVersion));
            }
        }

        public string MaterialStatus
        {
            get => _materialStatus;
            set
            {
                if (string.Equals(_materialStatus, value, StringComparison.OrdinalIgnoreCase)) return;

                _materialStatus = value;
                NotifyOfPropertyChange(nameof(MaterialStatus));
            }
        }

        /// <summary>
        /// Get-only, so it is assigned only by the material constructor. SetMaterial reads it when
        /// choosing MaterialVersion.
        /// </summary>
        public bool UseRecipeVersions { get; }

        public bool IsIngredient
        {
            get => _isIngredient;
            set
            {
                if (_isIngredient == value) return;

                _isIngredient = value;
                NotifyOfPropertyChange(nameof(IsIngredient));
            }
        }

        public bool IsRecipeBase
        {
            get => _isRecipeBase;
            set
            {
                if (_isRecipeBase == value) return;

                _isRecipeBase = value;
                NotifyOfPropertyChange(nameof(IsRecipeBase));
            }
        }

        public bool IsRecipe
        {
            get => _isRecipe;
            set
            {
                if (_isRecipe == value) return;

                _isRecipe = value;
                NotifyOfPropertyChange(nameof(IsRecipe));
            }
        }

        public bool IsProduct
        {
            get => _isProduct;
            set
            {
                if (_isProduct == value) return;

                _isProduct = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsProduct));
            }
        }

        public bool ActiveVersion
        {
            get => _activeVersion;
            set
            {
                if (_activeVersion == value) return;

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
                if (string.Equals(_priceBaseName, value, StringComparison.OrdinalIgnoreCase)) return;

                _priceBaseName = value;
                NotifyOfPropertyChange(nameof(PriceBaseName));
            }
        }

        public bool IsFixedRecipe
        {
            get => _isFixedRecipe;
            set
            {
                if (_isFixedRecipe == value) return;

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
                if (_isManualRecipe == value) return;

                _isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
            }
        }

        public string EnzymeTypeName
        {
            // When no enzyme type is stored, the getter returns "Unknown", so EnzymeType is looked
            // up under that name. The setter compares against the raw field instead of the getter.
            get => _enzymeTypeName ?? "Unknown";
            set
            {
                if (string.Equals(_enzymeTypeName, value, StringComparison.OrdinalIgnoreCase)) return;

                _enzymeTypeName = value;
                // EnzymeType, IsEnzyme and Image all derive from this name, so each one is
                // notified before the property itself.
                NotifyOfPropertyChange(nameof(EnzymeType));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(EnzymeTypeName));
            }
        }

        [JsonIgnore]
        public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);

        [JsonIgnore]
        public bool IsEnzyme => EnzymeType.IsEnzyme(EnzymeType);

        public string MaterialDomainKey
        {
            get => _materialDomainKey;
            set
            {
                if (string.Equals(_materialDomainKey, value, StringComparison.OrdinalIgnoreCase)) return;

                _materialDomainKey = value;
                NotifyOfPropertyChange(nameof(AutomationId));
                NotifyOfPropertyChange(nameof(MaterialDomainKey));
            }
        }

        /// <summary>
        /// The checks run in a fixed order of precedence: enzyme, active-version product, product,
        /// fixed recipe, manual recipe, then the material type's own image, then None. For example,
        /// an enzyme that is also an active product shows the enzyme image, and a product without
        /// an active version shows the plain product image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (IsEnzyme)
                {
                    return BestmixImage.Enzyme;
                }
                if (ActiveVersion)
                {
                    return BestmixImage.ActiveProduct;
                }
                if (IsProduct)
                {
                    return BestmixImage.Product;
                }
                if (IsFixedRecipe)
                {
                    return BestmixImage.FixedRecipe;
                }
                if (IsManualRecipe)
                {
                    return BestmixImage.RecipeManual;
                }
                return MaterialType?.Image ?? NorrorelImage.None;
            }
        }

        /// <summary>
        /// Returns the same row so the call can be chained after construction. The given list
        /// reference is stored as is, not copied.
        /// </summary>
        public RecipeMultiblendMaterialBinAllocationRow SetConsumptionsAndBinAllocations(double? visualConsumption, double? visualProductConsumption, List<RecipeMultiblendMaterialBinAllocationValue> binAllocations)
        {
            VisualConsumption = visualConsumption;
            VisualProductConsumption = visualProductConsumption;
            BinAllocationValues = binAllocations;

            return this;
        }

        public double? VisualConsumption
        {
            get => _visualConsumption;
            set
            {
                if (_visualConsumption == value) return;

                _visualConsumption = value;
                NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualConsumption));
            }
        }

        public double? VisualProductConsumption
        {
            get => _visualProductConsumption;
            set
            {
                if (_visualProductConsumption == value) return;

                _visualProductConsumption = value;
                NotifyOfPropertyChange(nameof(VisualProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualProductConsumption));
            }
        }

        /// <summary>
        /// Consumption minus product consumption when both are set. For example, 12.5 and 10.0 give
        /// 2.5, and if either is null the result is null instead of treating the missing value as
        /// 0.
        /// </summary>
        [JsonIgnore]
        public double? VisualProductConsumptionDiff =>
            VisualConsumption.HasValue && VisualProductConsumption.HasValue ?
            VisualConsumption.GetValueOrDefault() - VisualProductConsumption.GetValueOrDefault() :
            (double?)null;

        public CombConstraintFieldType RowType
        {
            get => _rowType;
            set
            {
                if (_rowType == value) return;

                _rowType = value;
                // IsMaterial and IsSummary are computed from RowType and are notified whenever it
                // changes.
                NotifyOfPropertyChange(nameof(IsMaterial));
                NotifyOfPropertyChange(nameof(IsSummary));
                NotifyOfPropertyChange(nameof(RowType));
            }
        }

        [JsonIgnore]
        public bool IsMaterial => RowType == CombConstraintFieldType.MaterialValue;

        /// <summary>
        /// Only the three summary types count here. A row type that is neither MaterialValue nor
        /// one of these three is neither a material row nor a summary row.
        /// </summary>
        [JsonIgnore]
        public bool IsSummary => RowType == CombConstraintFieldType.NumberUsed || RowType == CombConstraintFieldType.Minimum || RowType == CombConstraintFieldType.Maximum;

        public List<RecipeMultiblendMaterialBinAllocationValue> BinAllocationValues
        {
            get => _binAllocationValues;
            set
            {
                // List<T> uses reference equality, so assigning a different list with the same
                // contents still notifies. Changing items inside the current list raises no
                // notification from this setter.
                if (Equals(_binAllocationValues, value)) return;

                _binAllocationValues = value;
                NotifyOfPropertyChange(nameof(BinAllocationValues));
            }
        }

        public Dictionary<int, SummaryRelatedData> SummaryRelatedDataById
        {
            get => _summaryRelatedDataById;
            set
            {
                if (Equals(_summaryRelatedDataById, value)) return;

                _summaryRelatedDataById = value;
                NotifyOfPropertyChange(nameof(SummaryRelatedDataById));
            }
        }

        /// <summary>
        /// Gives a summary row its label through Code. Any other row type falls through the switch
        /// and leaves Code unchanged.
        /// </summary>
        private void SetSummaryCode(CombConstraintFieldType rowType)
        {
            switch (rowType)
            {
                case CombConstraintFieldType.NumberUsed:
                    Code = NorrorelTranslateToken.Field_MaterialsUsed;
                    break;
                case CombConstraintFieldType.Maximum:
                    Code = NorrorelTranslateToken.Maximum;
                    break;
                case CombConstraintFieldType.Minimum:
                    Code = NorrorelTranslateToken.Minimum;
                    break;
            }
        }

        #region Error Handling

        #region IDataErrorInfo Members

        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (string.Equals(_error, value, StringComparison.OrdinalIgnoreCase)) return;

                _error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Every column name returns null, so the row reports no per-column errors; only the
        /// row-level Error carries a message.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null!;

        #endregion IDataErrorInfo Members

        #region INorrorelErrorInfo Members

        /// <summary>
        /// Stores the translated text of the token, which goes through the Error setter and raises
        /// its notification.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message) => Error = message.TokenTranslatedValue;

        #endregion INorrorelErrorInfo Members

        #endregion Error Handling

        #region IHasCustomRowColor Members

        public string RowColorName
        {
            get => _rowColorName;
            set
            {
                if (string.Equals(_rowColorName, value, StringComparison.OrdinalIgnoreCase)) return;

                _rowColorName = value;
                NotifyOfPropertyChange(nameof(RowColor));
                NotifyOfPropertyChange(nameof(RowColorName));
            }
        }

        /// <summary>
        /// Only the color name is stored. The getter looks the color up by name on each read, and
        /// the setter stores the name, or null when given a null color.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => NorrorelColor.GetByName(RowColorName);

            set
            {
                if (Equals(RowColor, value)) return;

                RowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        /// <summary>
        /// Works the same way as RowColorName, but for the alternate color.
        /// </summary>
        public string AlternateRowColorName
        {
            get => _alternateRowColorName;
            set
            {
                if (string.Equals(_alternateRowColorName, value, StringComparison.OrdinalIgnoreCase)) return;

                _alternateRowColorName = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
                NotifyOfPropertyChange(nameof(AlternateRowColorName));
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => NorrorelColor.GetByName(AlternateRowColorName);

            set
            {
                if (Equals(AlternateRowColor, value)) return;

                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }
        #endregion IHasCustomRowColor Members

        /// <summary>
        /// Combines the typed id with Code, for example the typed id of a material followed by " -
        /// " and its code.
        /// </summary>
        public override string ToString() => $"{MaterialTypedId} - {Code}";

        #region IHasAutomationId Members

        /// <summary>
        /// Computed from MaterialTypeName and MaterialDomainKey, so the setters of both properties
        /// notify it.
        /// </summary>
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(MaterialTypeName, MaterialDomainKey);
        #endregion IHasAutomationId Members

        /// <summary>
        /// Nullable; the summary constructor receives it as a parameter and the material
        /// constructor leaves it null.
        /// </summary>
        public double? DisplaySequence
        {
            get => _displaySequence;
            set
            {
                if (_displaySequence == value) return;

                _displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }
    }

    /// <summary>
    /// Holds the three summary values for one entry of a row's SummaryRelatedDataById. Each value
    /// is nullable, so an entry can have some values set and others missing.
    /// </summary>
    public class SummaryRelatedData : OverwritableObject
    {
        private double? _minimum;
        private double? _maximum;
        private double? _number;

        /// <summary>
        /// The constructor assigns through the setters. Because every field starts as null, a null
        /// argument raises no notification, while a non-null argument notifies once.
        /// </summary>
        public SummaryRelatedData(double? minimum, double? maximum, double? numberUsed)
        {
            Minimum = minimum;
            Maximum = maximum;
            NumberUsed = numberUsed;
        }

        public double? Minimum
        {
            get => _minimum;
            set
            {
                if (_minimum == value) return;
                _minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        public double? Maximum
        {
            get => _maximum;
            set
            {
                if (_maximum == value) return;
                _maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        /// <summary>
        /// Backed by the field named _number and exposed as NumberUsed.
        /// </summary>
        public double? NumberUsed
        {
            get => _number;
            set
            {
                if (_number == value) return;
                _number = value;
                NotifyOfPropertyChange(nameof(NumberUsed));
            }
        }
    }
}
