/*
 * Builds one row of a hierarchical deviation view over a recipe composition, with change
 * notification on every property. The main constructor copies the row's tree position, material
 * identity and displayed amounts from a tree node and a composition value. It then picks the
 * constraint bounds and computes an absolute and a percentual deviation for each of three bound
 * pairs: min/max, lower/upper limit and swing. Setters skip unchanged values, and they also notify
 * the derived read-only properties (Image, MaterialType, MaterialTypedId,
 * TranslatedConstraintType) that depend on them. After construction,
 * SetFrameworkMaterialConstraint can replace one bound pair and recompute its deviations, and
 * ClearMaterialConstraint blanks every bound and deviation. The Has* predicates and FindAllParents
 * only read that state.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.Formulas.Deviation
{
    /// <summary>
    /// Besides the row data, the class holds tree links (HierarchicalId, ParentId, SiblingPosition)
    /// and two row colours, which are stored as given.
    /// </summary>
    public class DeviationRecipeCompositionRow : OverwritableObject, IHierarchical, IHasCustomRowColor
    {
        private int _nodeId;
        private bool _isMainLevel;
        /// <summary>
        /// Backs HierarchicalId; the constructor fills it with the same value as _nodeId.
        /// </summary>
        private int _hierachicalId;
        private int? _parentId;
        private int _siblingPosition;
        private int _id;
        private string _materialTypeName;
        private string _code;
        private string _description;
        private string _extendedDescription;
        private string _site;
        private string _customer;
        private int? _version;
        private string _status;
        private bool _isIngredient;
        private bool _isProduct;
        private bool _isEnzyme;
        private bool _activeProductFromMaster;
        private bool _isFixedRecipe;
        private bool _isManualRecipe;
        private double? _visualAmountAbsoluteMain;
        private double? _visualAmountPercentageMain;
        /// <summary>
        /// Stays null for main-level rows, because the constructor only copies the FE percentage
        /// below the top level.
        /// </summary>
        private double? _visualAmountPercentageFE;
        private double? _visualAmountOnType;
        private double? _roundedBatch;
        private string _constraintTypeName;
        /// <summary>
        /// Paired with _constraintTypeName to look up the translated constraint type text.
        /// </summary>
        private string? _translatedEnumKey;
        private double? _minimum;
        private double? _maximum;
        private double? _lowerLimit;
        private double? _upperLimit;
        private double? _swingMinimum;
        private double? _swingMaximum;
        private double? _absoluteDeviationMinMax;
        private double? _percentualDeviationMinMax;
        private double? _absoluteDeviationLowerUpper;
        private double? _percentualDeviationLowerUpper;
        private double? _absoluteDeviationSwing;
        private double? _percentualDeviationSwing;
        /// <summary>
        /// Neither this flag nor _isConstraintParentShown is set or read anywhere else in this
        /// class; they only pass through their properties.
        /// </summary>
        private bool _isDeviationParentShown;
        private bool _isConstraintParentShown;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;

        /// <summary>
        /// Leaves every field at its default (zero ids, false flags, null strings and amounts) so a
        /// JSON deserializer can fill the row through the property setters.
        /// </summary>
        [JsonConstructor]
        public DeviationRecipeCompositionRow()
        {
        }

        /// <summary>
        /// The order of steps matters: identity and MaterialTypeName must be set before
        /// SetMaterial, and every amount and bound must be set before the deviations at the end are
        /// computed from them.
        /// </summary>
        public DeviationRecipeCompositionRow(
            NorrorelTreeNode treeNode,
            CompositionValue compositionValue,
            MaterialConstraint? sourceMaterialConstraint,
            MainMaterialConstraint? mainMaterialConstraint,
            MaterialConstraint? materialConstraint,
            SwingMaterialConstraint? swingMaterialConstraint,
            bool useRecipeVersions,
            string translatedToken)
        {

            NodeId = treeNode.NodeId;
            // A row whose node has ParentNodeId 0 counts as top level; for example, a node with
            // parent 7 gives IsMainLevel false.
            IsMainLevel = treeNode.ParentNodeId == 0;

            var material = compositionValue.Material;

            Id = material.Id;
            MaterialTypeName = material.MaterialTypeName;

            // After this call HierarchicalId equals NodeId, and ParentId receives the node's
            // ParentNodeId, including the 0 of a top-level node.
            SetHierarchical(treeNode);
            // Must run after MaterialTypeName is assigned, because SetMaterial classifies the
            // material by reading MaterialTypeName.
            SetMaterial(material, useRecipeVersions);

            // The description comes from the helper using the source constraint and the
            // composition value, not from the material's own text; sourceMaterialConstraint is
            // used only here.
            Description =
                FormulaMaterialDescriptionHelper.GetDescription(
                    sourceMaterialConstraint, compositionValue);
            RoundedBatch = compositionValue.VisualRoundedWeight;

            VisualAmountOnType = compositionValue.VisualAmountOnType;
            VisualAmountAbsoluteMain =
                compositionValue.VisualAmountAbsoluteMain;
            VisualAmountPercentageMain =
                compositionValue.VisualAmountPercentageMain;
            // Main-level rows get null here, so the FE percentage column is empty for them.
            VisualAmountPercentageFE =
                !IsMainLevel
                    ? compositionValue.VisualAmountPercentageFE
                    : null;

            ConstraintTypeName = compositionValue.ConstraintTypeName;

            // The main constraint wins when both are given. The cast lets ?? combine two different
            // constraint types through their shared interface. When both are null, all four bounds
            // below become null.
            var sourceMaterialConstraint1 =
                (IHasMaterialConstraint?)mainMaterialConstraint ?? materialConstraint;

            Minimum =
                sourceMaterialConstraint1?.VisualMinimum;
            Maximum =
                sourceMaterialConstraint1?.VisualMaximum;
            LowerLimit =
                sourceMaterialConstraint1?.VisualLowerLimit;
            UpperLimit =
                sourceMaterialConstraint1?.VisualUpperLimit;

            // Swing bounds come from the plain Minimum and Maximum of the swing constraint, not
            // from Visual* values like the bounds above.
            SwingMinimum = swingMaterialConstraint?.Minimum;
            SwingMaximum = swingMaterialConstraint?.Maximum;

            // The && short-circuits, so the ListRecipe cast is only reached when IsRecipe is true.
            // A recipe value is therefore expected to carry a ListRecipe, otherwise the cast
            // throws InvalidCastException.
            IsFixedRecipe =
                compositionValue.IsRecipe &&
                ((ListRecipe)compositionValue.Material).CompositionStateIncName ==
                BestmixFormulaCompositionState.Fixed.Name;

            // This is the same pattern as IsFixedRecipe, but compared against the Manual state
            // name.
            IsManualRecipe =
                compositionValue.IsRecipe &&
                ((ListRecipe)compositionValue.Material).CompositionStateIncName ==
                BestmixFormulaCompositionState.Manual.Name;

            IsProduct = compositionValue.IsProduct;
            // Only the plain material constraint supplies the enzyme flag; a null constraint, or
            // only a main constraint, gives false.
            IsEnzyme =
                materialConstraint?.IsEnzyme ?? false;

            // The ListProduct cast is reached only for a product that is not historical. For
            // example, a historical product yields false without the cast being evaluated.
            ActiveProductFromMaster =
                compositionValue.IsProduct &&
                !compositionValue.IsHistoricalProduct &&
                ((ListProduct)compositionValue.Material).ActiveVersion;

            // Together with ConstraintTypeName set above, this key determines
            // TranslatedConstraintType.
            TranslatedEnumKey = translatedToken;

            // The six deviations run last because they read VisualAmountOnType and the bounds
            // assigned above. The last argument chooses which value lands in the absolute property
            // (false) and which in the percentual one (true).
            AbsoluteDeviationMinMax =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType, Minimum, Maximum, false);

            PercentualDeviationMinMax =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType, Minimum, Maximum, true);

            AbsoluteDeviationLowerUpper =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType, LowerLimit, UpperLimit, false);

            PercentualDeviationLowerUpper =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType, LowerLimit, UpperLimit, true);

            AbsoluteDeviationSwing =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType, SwingMinimum, SwingMaximum, false);

            PercentualDeviationSwing =
                DeviationReportHelper.CalculateDeviation(
                    VisualAmountOnType, SwingMinimum, SwingMaximum, true);
        }

        /// <summary>
        /// Like every setter here, an equal value returns early, so no change notification is
        /// raised.
        /// </summary>
        public int NodeId
        {
            get => _nodeId;
            set
            {
                if (_nodeId == value)
                    return;

                _nodeId = value;
                NotifyOfPropertyChange(nameof(NodeId));
            }
        }

        public bool IsMainLevel
        {
            get => _isMainLevel;
            set
            {
                if (value == _isMainLevel)
                    return;

                _isMainLevel = value;
                NotifyOfPropertyChange(nameof(IsMainLevel));
            }
        }

        /// <summary>
        /// Copies the tree links only; NodeId itself is set separately by the constructor.
        /// </summary>
        private void SetHierarchical(NorrorelTreeNode treeNode)
        {
            HierarchicalId = treeNode.NodeId;
            ParentId = treeNode.ParentNodeId;
            SiblingPosition = treeNode.SiblingPosition;
        }

        public int HierarchicalId
        {
            get => _hierachicalId;
            set
            {
                if (_hierachicalId == value)
                {
                    return;
                }

                _hierachicalId = value;
                NotifyOfPropertyChange(nameof(HierarchicalId));
            }
        }

        public int? ParentId
        {
            get => _parentId;
            set
            {
                if (_parentId == value)
                {
                    return;
                }

                _parentId = value;
                NotifyOfPropertyChange(nameof(ParentId));
            }
        }
        
        public int SiblingPosition
        {
            get => _siblingPosition;
            set
            {
                if (_siblingPosition == value)
                {
                    return;
                }

                _siblingPosition = value;
                NotifyOfPropertyChange(nameof(SiblingPosition));
            }
        }

        /// <summary>
        /// Id and MaterialTypeName together form the domain key, Id being the first part.
        /// MaterialTypedId is notified because it is built from Id.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;

                _id = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        /// <summary>
        /// The comparison is ordinal, so a change in letter case alone counts as a change.
        /// MaterialType, Image and MaterialTypedId are notified because all three are computed from
        /// this name.
        /// </summary>
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Resolved again on every read through GetByName, and not serialized because it is derived
        /// from MaterialTypeName.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType =>
            NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Combines the type name and Id; ToString also uses this value.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId =>
            NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Site, Customer and Status become null when the material lacks the matching interface or
        /// the referenced object is null.
        /// </summary>
        private void SetMaterial(IMaterial material, bool useRecipeVersions)
        {
            Code = material.Code;
            ExtendedDescription = material.ExtendedDescriptionText;
            Site = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            Customer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            Status = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;

            // For a non-product without recipe versions, Version keeps its current value, which is
            // null for a freshly constructed row.
            if (DomainTypeHelper.IsProduct(MaterialTypeName) || useRecipeVersions)
            {
                Version = (material as IHasVersion)?.DisplayVersion;
            }

            // Set last, and classified by MaterialTypeName rather than by the material object
            // itself.
            IsIngredient = DomainTypeHelper.IsIngredient(MaterialTypeName);
        }

        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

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
                {
                    return;
                }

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
                {
                    return;
                }

                _extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        public string Site
        {
            get => _site;
            set
            {
                if (string.Equals(_site, value, StringComparison.Ordinal))
                {
                    return;
                }

                _site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }
        public string Customer
        {
            get => _customer;
            set
            {
                if (string.Equals(_customer, value, StringComparison.Ordinal))
                {
                    return;
                }

                _customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        /// <summary>
        /// Compared with lifted int? equality, so null to null is no change, while null to 1
        /// notifies.
        /// </summary>
        public int? Version
        {
            get => _version;
            set
            {
                if (_version == value)
                {
                    return;
                }

                _version = value;
                NotifyOfPropertyChange(nameof(Version));
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                {
                    return;
                }

                _status = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        public bool IsIngredient
        {
            get => _isIngredient;
            set
            {
                if (_isIngredient == value)
                {
                    return;
                }

                _isIngredient = value;
                NotifyOfPropertyChange(nameof(IsIngredient));
            }
        }

        public bool IsProduct
        {
            get => _isProduct;
            set
            {
                if (_isProduct == value)
                {
                    return;
                }

                _isProduct = value;
                NotifyOfPropertyChange(nameof(IsProduct));
            }
        }
        
        /// <summary>
        /// Image is also notified because it checks IsEnzyme first; the next three flags do the
        /// same for their own branches.
        /// </summary>
        public bool IsEnzyme
        {
            get => _isEnzyme;
            set
            {
                if (_isEnzyme == value)
                {
                    return;
                }

                _isEnzyme = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsEnzyme));
            }
        }

        public bool ActiveProductFromMaster
        {
            get => _activeProductFromMaster;
            set
            {
                if (_activeProductFromMaster == value)
                {
                    return;
                }

                _activeProductFromMaster = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ActiveProductFromMaster));
            }
        }
        
        public bool IsFixedRecipe
        {
            get => _isFixedRecipe;
            set
            {
                if (_isFixedRecipe == value)
                {
                    return;
                }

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
                {
                    return;
                }

                _isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
            }
        }

        /// <summary>
        /// The first true flag decides the image, in this order: enzyme, active product, fixed
        /// recipe, manual recipe. For example, a row that is both an enzyme and a fixed recipe
        /// shows the Enzyme image. With no flag set, the material type's image is used.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (IsEnzyme)
                    return BestmixImage.Enzyme;

                if (ActiveProductFromMaster)
                    return BestmixImage.ActiveProduct;

                if (IsFixedRecipe)
                    return BestmixImage.FixedRecipe;

                if (IsManualRecipe)
                    return BestmixImage.RecipeManual;

                return MaterialType.Image;
            }
        }

        /// <summary>
        /// Nullable.Equals treats two nulls as equal, so clearing an already empty amount raises no
        /// notification; the same holds for every double? property below.
        /// </summary>
        public double? VisualAmountAbsoluteMain
        {
            get => _visualAmountAbsoluteMain;
            set
            {
                if (Nullable.Equals(_visualAmountAbsoluteMain, value))
                    return;

                _visualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMain));
            }
        }

        public double? VisualAmountPercentageMain
        {
            get => _visualAmountPercentageMain;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageMain, value))
                    return;

                _visualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMain));
            }
        }

        public double? VisualAmountPercentageFE
        {
            get => _visualAmountPercentageFE;
            set
            {
                if (Nullable.Equals(_visualAmountPercentageFE, value))
                    return;

                _visualAmountPercentageFE = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageFE));
            }
        }
        
        /// <summary>
        /// Every deviation in this class is measured against this amount. Setting it does not
        /// recompute the deviation properties, which are only calculated in the constructor and in
        /// SetFrameworkMaterialConstraint.
        /// </summary>
        public double? VisualAmountOnType
        {
            get => _visualAmountOnType;
            set
            {
                if (Nullable.Equals(_visualAmountOnType, value))
                    return;

                _visualAmountOnType = value;
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
            }
        }

        /// <summary>
        /// Filled from the composition value's VisualRoundedWeight.
        /// </summary>
        public double? RoundedBatch
        {
            get => _roundedBatch;
            set
            {
                if (Nullable.Equals(_roundedBatch, value))
                    return;

                _roundedBatch = value;
                NotifyOfPropertyChange(nameof(RoundedBatch));
            }
        }

        /// <summary>
        /// Serialized under the short key "CTName". A change also notifies ConstraintType and
        /// TranslatedConstraintType, which are both derived from this name.
        /// </summary>
        [EnumNameField(nameof(ConstraintType))]
        [JsonProperty("CTName")]
        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                if (string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _constraintTypeName = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        /// <summary>
        /// Looked up from the name on each read; not serialized.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType =>
            BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);

        /// <summary>
        /// Looks up the translation by key and constraint type name; the ?. yields null when the
        /// tracker returns no entry.
        /// </summary>
        [JsonIgnore]
        public string? TranslatedConstraintType =>
            FormulaTranslatedEnumHelper.TranslatedEnumTracker.
                GetTranslatedFormulaMaterialConstraintType(
                    TranslatedEnumKey, ConstraintTypeName)?.DisplayValue;

        /// <summary>
        /// TranslatedConstraintType is notified too, since it depends on this key.
        /// </summary>
        public string? TranslatedEnumKey
        {
            get => _translatedEnumKey;
            set
            {
                if (string.Equals(_translatedEnumKey, value, StringComparison.Ordinal))
                    return;

                _translatedEnumKey = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        /// <summary>
        /// Setting a bound directly does not recompute its deviation; only the constructor and
        /// SetFrameworkMaterialConstraint do that.
        /// </summary>
        public double? Minimum
        {
            get => _minimum;
            set
            {
                if (Nullable.Equals(_minimum, value))
                    return;

                _minimum = value;
                NotifyOfPropertyChange(nameof(Minimum));
            }
        }

        public double? Maximum
        {
            get => _maximum;
            set
            {
                if (Nullable.Equals(_maximum, value))
                    return;

                _maximum = value;
                NotifyOfPropertyChange(nameof(Maximum));
            }
        }

        public double? LowerLimit
        {
            get => _lowerLimit;
            set
            {
                if (Nullable.Equals(_lowerLimit, value))
                    return;

                _lowerLimit = value;
                NotifyOfPropertyChange(nameof(LowerLimit));
            }
        }

        public double? UpperLimit
        {
            get => _upperLimit;
            set
            {
                if (Nullable.Equals(_upperLimit, value))
                    return;

                _upperLimit = value;
                NotifyOfPropertyChange(nameof(UpperLimit));
            }
        }

        /// <summary>
        /// Swing bounds are only set by the constructor or by a direct assignment;
        /// SetFrameworkMaterialConstraint never changes them.
        /// </summary>
        public double? SwingMinimum
        {
            get => _swingMinimum;
            set
            {
                if (Nullable.Equals(_swingMinimum, value))
                    return;

                _swingMinimum = value;
                NotifyOfPropertyChange(nameof(SwingMinimum));
            }
        }

        public double? SwingMaximum
        {
            get => _swingMaximum;
            set
            {
                if (Nullable.Equals(_swingMaximum, value))
                    return;

                _swingMaximum = value;
                NotifyOfPropertyChange(nameof(SwingMaximum));
            }
        }

        /// <summary>
        /// Produces the typed id, then " - ", then the code.
        /// </summary>
        public override string ToString() =>
            $"{MaterialTypedId} - {Code}";

        /// <summary>
        /// Holds the result of CalculateDeviation with the percentual flag false; it stays null
        /// after ClearMaterialConstraint.
        /// </summary>
        public double? AbsoluteDeviationMinMax
        {
            get => _absoluteDeviationMinMax;
            set
            {
                if (Nullable.Equals(_absoluteDeviationMinMax, value))
                    return;

                _absoluteDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationMinMax));
            }
        }

        /// <summary>
        /// Holds the percentual counterpart of the min/max deviation, computed from the same amount
        /// and bounds.
        /// </summary>
        public double? PercentualDeviationMinMax
        {
            get => _percentualDeviationMinMax;
            set
            {
                if (Nullable.Equals(_percentualDeviationMinMax, value))
                    return;

                _percentualDeviationMinMax = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationMinMax));
            }
        }

        public double? AbsoluteDeviationLowerUpper
        {
            get => _absoluteDeviationLowerUpper;
            set
            {
                if (Nullable.Equals(_absoluteDeviationLowerUpper, value))
                    return;

                _absoluteDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationLowerUpper));
            }
        }

        public double? PercentualDeviationLowerUpper
        {
            get => _percentualDeviationLowerUpper;
            set
            {
                if (Nullable.Equals(_percentualDeviationLowerUpper, value))
                    return;

                _percentualDeviationLowerUpper = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationLowerUpper));
            }
        }

        /// <summary>
        /// The swing pair is computed only in the constructor; SetFrameworkMaterialConstraint never
        /// recomputes it.
        /// </summary>
        public double? AbsoluteDeviationSwing
        {
            get => _absoluteDeviationSwing;
            set
            {
                if (Nullable.Equals(_absoluteDeviationSwing, value))
                    return;

                _absoluteDeviationSwing = value;
                NotifyOfPropertyChange(nameof(AbsoluteDeviationSwing));
            }
        }

        public double? PercentualDeviationSwing
        {
            get => _percentualDeviationSwing;
            set
            {
                if (Nullable.Equals(_percentualDeviationSwing, value))
                    return;

                _percentualDeviationSwing = value;
                NotifyOfPropertyChange(nameof(PercentualDeviationSwing));
            }
        }

        public bool IsDeviationParentShown
        {
            get => _isDeviationParentShown;
            set
            {
                if (_isDeviationParentShown == value)
                    return;

                _isDeviationParentShown = value;
                NotifyOfPropertyChange(nameof(IsDeviationParentShown));
            }
        }

        public bool IsConstraintParentShown
        {
            get => _isConstraintParentShown;
            set
            {
                if (_isConstraintParentShown == value)
                    return;

                _isConstraintParentShown = value;
                NotifyOfPropertyChange(nameof(IsConstraintParentShown));
            }
        }
        
        /// <summary>
        /// Uses the static object Equals, so a null on either side is compared without throwing.
        /// </summary>
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                if (Equals(_rowColor, value))
                    return;

                _rowColor = value;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (Equals(_alternateRowColor, value))
                    return;

                _alternateRowColor = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        /// <summary>
        /// Only the RestoreMinMax and RestoreLowerUpper modes change the row; any other mode leaves
        /// it untouched. The framework constraint's plain bounds are scaled by factor, so Minimum 2
        /// and Maximum 5 with factor 100 become 200 and 500. After that, only the matching
        /// deviation pair is recomputed against the current VisualAmountOnType.
        /// </summary>
        public void SetFrameworkMaterialConstraint(
            MaterialConstraint frameworkNutrientConstraint,
            FormulaPushPullRestoreMode formulaPushPullRestoreMode,
            double factor)
        {
            if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreMinMax)
            {
                // Assigning through the properties raises change notifications before the
                // deviations are recomputed from the new values.
                Minimum =
                    frameworkNutrientConstraint.Minimum * factor;
                Maximum =
                    frameworkNutrientConstraint.Maximum * factor;

                AbsoluteDeviationMinMax =
                    DeviationReportHelper.CalculateDeviation(
                        VisualAmountOnType, Minimum, Maximum, false);

                PercentualDeviationMinMax =
                    DeviationReportHelper.CalculateDeviation(
                        VisualAmountOnType, Minimum, Maximum, true);

                // Returns here so the RestoreMinMax mode touches only the min/max pair.
                return;
            }

            // The lower and upper limits are scaled the same way, and only their own deviation
            // pair is refreshed.
            if (formulaPushPullRestoreMode == FormulaPushPullRestoreMode.RestoreLowerUpper)
            {
                LowerLimit =
                    frameworkNutrientConstraint.LowerLimit * factor;
                UpperLimit =
                    frameworkNutrientConstraint.UpperLimit * factor;

                AbsoluteDeviationLowerUpper =
                    DeviationReportHelper.CalculateDeviation(
                        VisualAmountOnType, LowerLimit, UpperLimit, false);

                PercentualDeviationLowerUpper =
                    DeviationReportHelper.CalculateDeviation(
                        VisualAmountOnType, LowerLimit, UpperLimit, true);
            }
        }

        /// <summary>
        /// Blanks every bound and deviation but keeps amounts, flags and ConstraintTypeName.
        /// Afterwards every Has* predicate returns false.
        /// </summary>
        public void ClearMaterialConstraint()
        {
            Minimum = null;
            Maximum = null;
            LowerLimit = null;
            UpperLimit = null;
            SwingMinimum = null;
            SwingMaximum = null;

            AbsoluteDeviationMinMax = null;
            PercentualDeviationMinMax = null;
            AbsoluteDeviationLowerUpper = null;
            PercentualDeviationLowerUpper = null;
            AbsoluteDeviationSwing = null;
            PercentualDeviationSwing = null;
        }

        /// <summary>
        /// True only when visible, a deviation was computed, and at least one bound exists. A row
        /// with only a Maximum and a computed deviation qualifies, while isVisible false
        /// short-circuits to false.
        /// </summary>
        public bool HasMinMaxDeviation(bool isVisible) =>
            isVisible &&
            AbsoluteDeviationMinMax != null && (Minimum != null || Maximum != null);

        /// <summary>
        /// Applies the same rule to the lower and upper limit pair.
        /// </summary>
        public bool HasLowerUpperLimitDeviation(bool isVisible) =>
            isVisible &&
            AbsoluteDeviationLowerUpper != null && (LowerLimit != null || UpperLimit != null);
        
        /// <summary>
        /// Applies the same rule to the swing pair.
        /// </summary>
        public bool HasSwingMinMaxDeviation(bool isVisible) =>
            isVisible &&
            AbsoluteDeviationSwing != null && (SwingMaximum != null || SwingMinimum != null);

        /// <summary>
        /// Unlike the deviation checks above, this one needs only a bound, not a computed
        /// deviation.
        /// </summary>
        public bool HasMinMaxConstraint(bool isVisible) =>
            isVisible &&
            (Minimum != null ||
             Maximum != null);
        
        public bool HasLowerUpperLimitConstraint(bool isVisible) =>
            isVisible &&
            (LowerLimit != null ||
             UpperLimit != null);

        public bool HasSwingMinMaxConstraint(bool isVisible) =>
            isVisible &&
            (SwingMaximum != null ||
             SwingMinimum != null);

        /// <summary>
        /// First finds the row in rows with this row's NodeId, which may be a different instance,
        /// then follows ParentId upward. Parents are returned nearest first and the top last. For
        /// example, with rows 5→3, 3→1 and 1→0, and no row having NodeId 0, asking from row 5
        /// returns rows 3 and 1. If NodeId is absent from rows, the list is empty. Parent links
        /// must not form a cycle, because the walk would never end.
        /// </summary>
        public List<DeviationRecipeCompositionRow> FindAllParents(DeviationRecipeCompositionRowCollection rows)
        {
            List<DeviationRecipeCompositionRow> parents = new List<DeviationRecipeCompositionRow>();
            var currentNode = rows.FirstOrDefault(row => row.NodeId == NodeId);

            while (currentNode != null && currentNode.ParentId.HasValue)
            {
                // Each step scans rows linearly, matching NodeId against the current ParentId.
                var parent = rows.FirstOrDefault(row => row.NodeId == currentNode.ParentId.Value);
                // A missing parent ends the walk. This is also how a top-level row stops when no
                // row has NodeId 0.
                if (parent == null) break;

                parents.Add(parent);
                currentNode = parent;
            }

            return parents;
        }
    }
}
