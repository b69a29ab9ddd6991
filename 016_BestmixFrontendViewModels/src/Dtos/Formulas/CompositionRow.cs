/*
 * Holds one row of a hierarchical formula composition for display and editing. A row names its
 * material by Id and MaterialTypeName and carries its CompositionValue, MaterialConstraint and
 * scrap data. Many read-only flags, amounts and descriptions are worked out on each read from
 * those fields, from TopLevelFormula and from list objects fetched through GetListObject. Stored
 * fields change only through setters that return early on an equal value and then announce a
 * change for every derived property that reads the field, so bound views query those properties
 * again. Several derived members use CompositionValue, MaterialConstraint or TopLevelFormula
 * without a null guard, so those need to be assigned before a view reads the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Norrorel.Framework.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Dtos.Formulas
{
    /// <summary>
    /// Serves as a node of a hierarchical tree list. Its place in the tree comes from
    /// HierarchicalKey and ParentHierarchicalKey, and a null parent key marks a top-level row.
    /// Row-level errors reach the view through Error and SetEntityError, and custom row colours
    /// come from RowColor and AlternateRowColor.
    /// </summary>
    public sealed class CompositionRow : Norrorel.Framework.Core.OverwritableObjectWithListObjects, IHierarchicalTreeListViewItem, INorrorelErrorInfo, IDataErrorInfo, IHasDisplaySequence, IHasCustomRowColor, IHasAutomationId, IHasDynamicNutrientValues
    {
        /// <summary>
        /// Set only by the three-argument constructor and read only by
        /// PossibleConstraintTypesFilterValue, where it is the last flag passed to the token
        /// generator. Because it is readonly, it raises no change notifications.
        /// </summary>
        private readonly bool _hasReferenceExternalConstraint;
        /// <summary>
        /// When true, IsAmountMainReadOnly and IsAmountReadOnly both become true whatever the other
        /// flags say. It is fixed at construction, so no setter has to re-notify those flags.
        /// </summary>
        private readonly bool _openedFromMultiblend;
        private int _id;
        private string _materialTypeName;
        private bool _isConcentrate;
        private NorrorelImage _image;
        private bool _isFixedMaterial;
        private bool _isProductMaterial;
        private bool _isProductOnlyMaterial;
        private bool _mergeSubRecipeRow;
        private MaterialConstraint _materialConstraint;
        private bool _isExtraConstraintDefined;
        private bool _isConsolidatedExtraConstraintDefined;
        private bool _isMainCombDefined;
        private CompositionValue _compositionValue;
        private ProductCompositionValue _productCompositionValue;
        private string _translatedEnumKey;
        private string _hierarchicalKey;
        private string _parentHierarchicalKey;
        private NorrorelTypedId _parentTypedId;
        private bool _parentIsPercentual;
        private int _parentSiteId;
        private int? _concentrateSiteId;
        private int _depthLevel;
        private bool _isPriceEditable;
        private int? _ingredientPricelistId;
        private bool _isPriceBlockedByPermissions;
        private bool _currentRowAndParentsAreAvailable;
        private int _numberOfDecimals;
        private double? _visualAnalysis;
        private double? _visualContributionAbsolute;
        private double? _visualContributionPercentage;
        private bool _isInfluencedByEnzyme;
        private string _error;
        private bool _subRecipeIsChanged;
        private bool _isSubOptimal;
        private bool _mix;
        private bool _isNewlyAdded;
        private int _newItemPosition;
        private bool _isOwnMaterial;
        /// <summary>
        /// Starts as true, so a new row reports its own-material field as read-only until a caller
        /// clears the flag.
        /// </summary>
        private bool _isOwnMaterialReadonly = true;
        private bool _evaporate;
        private bool _balance;
        private string _printOptionName;
        private NorrorelColor _rowColor;
        private NorrorelColor _alternateRowColor;
        private MaterialScrapValue _materialScrapValue;
        private string _remark;
        private double? _visualSwingMinimum;
        private double? _visualSwingMaximum;

        /// <summary>
        /// Get-only and assigned only by the three-argument constructor, so a row made with the
        /// parameterless constructor keeps it null. It is excluded from JSON, so a deserialized row
        /// also lacks it. Material, IsFixed, PossibleConstraintTypesFilterValue and
        /// MaterialMeasures call methods on it directly.
        /// </summary>
        [JsonIgnore]
        public Formula TopLevelFormula { get; }

        /// <summary>
        /// Leaves TopLevelFormula null and both readonly flags false. Members that reach into
        /// TopLevelFormula without a null check need the other constructor.
        /// </summary>
        public CompositionRow()
        {
        }

        /// <summary>
        /// Binds the row to the formula tree it is shown in and fixes the two flags that never
        /// change for the life of the row.
        /// </summary>
        public CompositionRow(Formula topLevelFormula, bool hasReferenceExternalConstraint, bool openedFromMultiblend)
        {
            TopLevelFormula = topLevelFormula;
            _hasReferenceExternalConstraint = hasReferenceExternalConstraint;
            _openedFromMultiblend = openedFromMultiblend;
        }
        
        #region Properties with side effects

        /// <summary>
        /// Id and MaterialTypeName together form the row's domain key (fields 1 and 2) and are
        /// combined into MaterialTypedId. The foreign-key attribute lists the list-object types the
        /// pair may point to, with Material as the navigation property.
        /// </summary>
        [ForeignKeyIdVariableType(nameof(MaterialTypeName), nameof(Material), NorrorelForeignKeyDeleteAction.Restrict, typeof(ListIngredient), typeof(Bestmix.Domain.ListObjects.Formulas.ListRecipe), typeof(Bestmix.Domain.ListObjects.Formulas.ListRation), typeof(Bestmix.Domain.ListObjects.Formulas.ListProduct), typeof(ListProductMaster))]
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get => _id;
            set
            {
                // The equality guard stops the long notification cascade below from firing when a
                // binding writes back an unchanged value.
                if (_id == value)
                {
                    return;
                }

                _id = value;

                // Depending on this property
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => PriceBaseName);
                NotifyOfPropertyChange(() => IsPriceOnDryMatterReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnPercentDryMatterReadOnly);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => VisualScrapValue);
                NotifyOfPropertyChange(() => AutomationId);
                NotifyOfPropertyChange(() => IsFixed);
                NotifyOfPropertyChange(() => IsManual);
                NotifyOfPropertyChange(() => IsBlocked);
                NotifyOfPropertyChange(() => VisualRoundedWeightInSubRecipe);
                NotifyOfPropertyChange(() => MaterialMeasures);
                NotifyOfPropertyChange(() => MaterialMeasuresIds);
                NotifyOfPropertyChange(() => DosingPlace);
                NotifyOfPropertyChange(() => DebugValue);

                // Related
                NotifyOfPropertyChange(() => Id);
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
                // Uses an ordinal comparison, so a change in letter case counts as a change. Two
                // null values count as equal and return early.
                if (String.Equals(_materialTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _materialTypeName = value;

                // Depending on this property
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => PriceBaseName);
                NotifyOfPropertyChange(() => IsPriceOnDryMatterReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnPercentDryMatterReadOnly);
                NotifyOfPropertyChange(() => Customer);
                NotifyOfPropertyChange(() => Site);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => VisualScrapValue);
                NotifyOfPropertyChange(() => AutomationId);
                NotifyOfPropertyChange(() => IsFixed);
                NotifyOfPropertyChange(() => IsManual);
                NotifyOfPropertyChange(() => IsBlocked);
                NotifyOfPropertyChange(() => VisualRoundedWeightInSubRecipe);
                NotifyOfPropertyChange(() => MaterialMeasures);
                NotifyOfPropertyChange(() => MaterialMeasuresIds);
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => IsIngredient);
                NotifyOfPropertyChange(() => IsMergeSubRecipeIngredient);
                NotifyOfPropertyChange(() => IsMixReadOnly);
                NotifyOfPropertyChange(() => IsConcentrateReadOnly);
                NotifyOfPropertyChange(() => DosingPlace);
                NotifyOfPropertyChange(() => PossiblePrintOptionsValue);
                NotifyOfPropertyChange(() => IsRecipeBase);
                NotifyOfPropertyChange(() => VisualRoundedWeightInMainRecipe);
                NotifyOfPropertyChange(() => IsRecipe);
                NotifyOfPropertyChange(() => IsProduct);
                NotifyOfPropertyChange(() => IsPriceReadOnly);

                // Related
                NotifyOfPropertyChange(() => MaterialTypeName);
            }
        }

        /// <summary>
        /// Built again on every read from the two key fields, so it always reflects the current Id
        /// and type name. Comparisons with ParentFormulaTypedId and lookups in TopLevelFormula use
        /// this value.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Controls which percentage the product-difference columns compare against. It also
        /// decides whether the four Reference…Concentrate getters return values or null, which is
        /// why only those six are notified.
        /// </summary>
        [JsonIgnore]
        public bool IsConcentrate
        {
            get => _isConcentrate;
            set
            {
                if (_isConcentrate == value)
                {
                    return;
                }

                _isConcentrate = value;

                // Depending on this property
                NotifyOfPropertyChange(() => ProductDiffPercent);
                NotifyOfPropertyChange(() => ProductDiffAbs);
                NotifyOfPropertyChange(() => ReferenceIngoingWeightConcentrate);
                NotifyOfPropertyChange(() => ReferenceDiffIngoingWeightConcentrate);
                NotifyOfPropertyChange(() => ReferencePercentConcentrate);
                NotifyOfPropertyChange(() => ReferenceDiffPercentConcentrate);

                // Related
                NotifyOfPropertyChange(() => IsConcentrate);
            }
        }

        /// <summary>
        /// Resolves the domain type by its registered name. AutomationId reads the Name of the
        /// result, so it needs a type name that resolves.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// The four classification flags below read only MaterialTypeName, so the MaterialTypeName
        /// setter is what re-notifies them.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(MaterialTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(MaterialTypeName);

        /// <summary>
        /// Ingredient rows resolve through the ingredient list type and Id. Any other row first
        /// looks for the material as a sub-formula included in TopLevelFormula, so a recipe used
        /// inside this formula yields its RecipeBase. Only when that lookup gives null does the row
        /// fall back to the list object for the typed id's domain type.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material
        {
            get
            {
                if (IsIngredient)
                {
                    return GetIngredientFromCache(Id);
                }

                var formulaFromIncludedFormulas = GetFormulaFromIncludedFormulas(MaterialTypedId);
                return formulaFromIncludedFormulas ?? (GetListObject(MaterialTypedId.DomainType, MaterialTypedId.Id) as IMaterial);
            }
        }

        /// <summary>
        /// Is non-null only when Material is a ListIngredient. For other rows the null never
        /// matches a price base name, which makes both dry-matter price flags read-only.
        /// </summary>
        [JsonIgnore]
        public string PriceBaseName => (Material as ListIngredient)?.PriceBaseName;

        /// <summary>
        /// Has a private setter and is assigned only by RefreshImage, so the image is not updated
        /// when the constraint or material changes until that method is called.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get => _image;
            private set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                NotifyOfPropertyChange(() => Image);
            }
        }

        public void RefreshImage()
        {
            // Combines the row's constraint, the top-level formula and the material's own image.
            // Material.Image is read without a null check, so Material must resolve before this is
            // called.
            Image = FormulaMaterialImageHelper.GetImage(MaterialConstraint, TopLevelFormula, Material.Image);
        }

        /// <summary>
        /// Applies only to recipe rows. It compares the included sub-formula's composition state
        /// name with Fixed. A recipe that TopLevelFormula does not include gives a null name and
        /// therefore false.
        /// </summary>
        [JsonIgnore]
        public bool IsFixed
        {
            get
            {
                if (IsRecipe)
                {
                    return (GetFormulaFromIncludedFormulas(MaterialTypedId))?.CompositionStateIncName == BestmixFormulaCompositionState.Fixed.Name;
                }

                return false;
            }
        }

        /// <summary>
        /// A stored flag that is separate from the computed IsFixed. It feeds almost every
        /// …ReadOnly flag, which is why its setter notifies the whole editable-column set.
        /// </summary>
        [JsonIgnore]
        public bool IsFixedMaterial
        {
            get => _isFixedMaterial;
            set
            {
                if (_isFixedMaterial == value)
                {
                    return;
                }

                _isFixedMaterial = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsFloaterReadOnly);
                NotifyOfPropertyChange(() => IsUseReadOnly);
                NotifyOfPropertyChange(() => IsConcentrateReadOnly);
                NotifyOfPropertyChange(() => IsMixReadOnly);
                NotifyOfPropertyChange(() => IsMinimumReadOnly);
                NotifyOfPropertyChange(() => IsMaximumReadOnly);
                NotifyOfPropertyChange(() => IsRootMinimumReadOnly);
                NotifyOfPropertyChange(() => IsRootMaximumReadOnly);
                NotifyOfPropertyChange(() => IsLowerLimitReadOnly);
                NotifyOfPropertyChange(() => IsUpperLimitReadOnly);
                NotifyOfPropertyChange(() => IsLimitTypeReadOnly);
                NotifyOfPropertyChange(() => IsProductionMinimumReadOnly);
                NotifyOfPropertyChange(() => IsCapacityReadOnly);
                NotifyOfPropertyChange(() => IsStepValueReadOnly);
                NotifyOfPropertyChange(() => IsAmountMainReadOnly);
                NotifyOfPropertyChange(() => IsAmountReadOnly);
                NotifyOfPropertyChange(() => IsTypeReadOnly);
                NotifyOfPropertyChange(() => IsSequenceReadOnly);
                NotifyOfPropertyChange(() => IsPrintOptionReadonly);
                NotifyOfPropertyChange(() => IsQuantityUnitAndMeasureReadOnly);
                NotifyOfPropertyChange(() => IsQuantityReadOnly);
                NotifyOfPropertyChange(() => IsScrapValueReadOnly);

                // Related
                NotifyOfPropertyChange(() => IsFixedMaterial);
            }
        }

        /// <summary>
        /// Follows the same pattern as IsFixed, but tests for the Manual composition state; rows
        /// that are not recipes are never manual.
        /// </summary>
        [JsonIgnore]
        private bool IsManual
        {
            get
            {
                if (IsRecipe)
                {
                    return (GetFormulaFromIncludedFormulas(MaterialTypedId))?.CompositionStateIncName == BestmixFormulaCompositionState.Manual.Name;
                }

                return false;
            }
        }

        /// <summary>
        /// Checks recipe-base rows, which include both recipes and products if the type helper
        /// groups them that way, by the BlockedRecipe flag of the included sub-formula. A missing
        /// sub-formula counts as not blocked.
        /// </summary>
        [JsonIgnore]
        private bool IsBlocked
        {
            get
            {
                if (IsRecipeBase)
                {
                    return GetFormulaFromIncludedFormulas(MaterialTypedId)?.BlockedRecipe ?? false;
                }

                return false;
            }
        }

        private IMaterial GetIngredientFromCache(int id)
        {
            // Ingredients are always fetched through the ingredient list type, whatever
            // MaterialTypeName says, once IsIngredient has matched.
            return GetListObject(BestmixDomainType.Ingredient.ListObjectType, id) as IMaterial;
        }

        private RecipeBase GetFormulaFromIncludedFormulas(NorrorelTypedId formulaTypedId)
        {
            // Delegates to TopLevelFormula, so it is the single point where Material, IsFixed,
            // IsManual and IsBlocked depend on the formula having been passed to the constructor.
            return TopLevelFormula.GetSubFormula(formulaTypedId);
        }

        /// <summary>
        /// Customer, Site and Version each cast Material to the matching interface and give null
        /// when Material is null or does not implement it.
        /// </summary>
        [JsonIgnore]
        public ListCustomer Customer => (Material as IHasCustomer)?.Customer;

        [JsonIgnore]
        public ListSite Site => (Material as IHasSite)?.Site;

        [JsonIgnore]
        public int? Version => (Material as IHasVersion)?.DisplayVersion;

        /// <summary>
        /// If Material has no status, for example an included sub-formula that does not implement
        /// IHasStatus, the status is read from the list object for the same typed id.
        /// </summary>
        [JsonIgnore]
        public ListStatus Status => (Material as IHasStatus)?.Status ?? (GetListObject(MaterialTypedId.DomainType, MaterialTypedId.Id) as IHasStatus)?.Status;

        /// <summary>
        /// Lets a caller refresh bound amount columns after changing values inside the existing
        /// CompositionValue. The CompositionValue setter compares the object itself and stays
        /// silent in that case.
        /// </summary>
        public void Notify(bool reference = true)
        {
            NotifyOfPropertyChange(() => VisualAmountPercentageFE);
            NotifyOfPropertyChange(() => VisualAmountPercentageDMFE);
            NotifyOfPropertyChange(() => VisualAmountPercentageRefFE);
            NotifyOfPropertyChange(() => ConstraintType);
            NotifyOfPropertyChange(() => VisualRoundedWeightInMainRecipe);
            NotifyOfPropertyChange(() => VisualRoundedWeightInSubRecipe);

            // Passing false refreshes only the row's own amounts and skips the reference and
            // previous-solution columns.
            if (!reference)
            {
                return;
            }

            NotifyOfPropertyChange(() => ReferenceVisualAmountPercentage);
            NotifyOfPropertyChange(() => DiffVisualAmountPercentage);
            NotifyOfPropertyChange(() => ReferenceVisualAmountPercentageDM);
            NotifyOfPropertyChange(() => DiffVisualAmountPercentageDM);
            NotifyOfPropertyChange(() => ReferenceVisualAmountPercentageRef);
            NotifyOfPropertyChange(() => DiffVisualAmountPercentageRef);
            NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentage);
            NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentage);
            NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentageDM);
            NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentageDM);
            NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentageRef);
            NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentageRef);
        }

        /// <summary>
        /// Locks most constraint and amount columns but not concentrate, type or print option. Its
        /// notification list is therefore shorter than the ones for IsFixedMaterial and
        /// IsProductOnlyMaterial.
        /// </summary>
        public bool IsProductMaterial
        {
            get => _isProductMaterial;
            set
            {
                if (_isProductMaterial == value)
                {
                    return;
                }

                _isProductMaterial = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsFloaterReadOnly);
                NotifyOfPropertyChange(() => IsUseReadOnly);
                NotifyOfPropertyChange(() => IsMixReadOnly);
                NotifyOfPropertyChange(() => IsMinimumReadOnly);
                NotifyOfPropertyChange(() => IsMaximumReadOnly);
                NotifyOfPropertyChange(() => IsRootMinimumReadOnly);
                NotifyOfPropertyChange(() => IsRootMaximumReadOnly);
                NotifyOfPropertyChange(() => IsLowerLimitReadOnly);
                NotifyOfPropertyChange(() => IsUpperLimitReadOnly);
                NotifyOfPropertyChange(() => IsLimitTypeReadOnly);
                NotifyOfPropertyChange(() => IsProductionMinimumReadOnly);
                NotifyOfPropertyChange(() => IsCapacityReadOnly);
                NotifyOfPropertyChange(() => IsStepValueReadOnly);
                NotifyOfPropertyChange(() => IsAmountMainReadOnly);
                NotifyOfPropertyChange(() => IsAmountReadOnly);
                NotifyOfPropertyChange(() => IsSequenceReadOnly);
                NotifyOfPropertyChange(() => IsQuantityUnitAndMeasureReadOnly);
                NotifyOfPropertyChange(() => IsQuantityReadOnly);

                // Related
                NotifyOfPropertyChange(() => IsProductMaterial);
            }
        }

        /// <summary>
        /// Besides locking the editable columns, it hides the constraint type, because
        /// ConstraintType returns null while this is true. It also makes all three price flags
        /// read-only, so its setter notifies the constraint and price members as well.
        /// </summary>
        public bool IsProductOnlyMaterial
        {
            get => _isProductOnlyMaterial;
            set
            {
                if (_isProductOnlyMaterial == value)
                {
                    return;
                }

                _isProductOnlyMaterial = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsFloaterReadOnly);
                NotifyOfPropertyChange(() => IsUseReadOnly);
                NotifyOfPropertyChange(() => IsConcentrateReadOnly);
                NotifyOfPropertyChange(() => IsMixReadOnly);
                NotifyOfPropertyChange(() => IsMinimumReadOnly);
                NotifyOfPropertyChange(() => IsMaximumReadOnly);
                NotifyOfPropertyChange(() => IsRootMinimumReadOnly);
                NotifyOfPropertyChange(() => IsRootMaximumReadOnly);
                NotifyOfPropertyChange(() => IsLowerLimitReadOnly);
                NotifyOfPropertyChange(() => IsUpperLimitReadOnly);
                NotifyOfPropertyChange(() => IsLimitTypeReadOnly);
                NotifyOfPropertyChange(() => IsProductionMinimumReadOnly);
                NotifyOfPropertyChange(() => IsCapacityReadOnly);
                NotifyOfPropertyChange(() => IsStepValueReadOnly);
                NotifyOfPropertyChange(() => IsAmountMainReadOnly);
                NotifyOfPropertyChange(() => IsAmountReadOnly);
                NotifyOfPropertyChange(() => IsTypeReadOnly);
                NotifyOfPropertyChange(() => IsSequenceReadOnly);
                NotifyOfPropertyChange(() => IsPrintOptionReadonly);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => IsMainConstraint);
                NotifyOfPropertyChange(() => TranslatedConstraintType);
                NotifyOfPropertyChange(() => IsPriceReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnDryMatterReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnPercentDryMatterReadOnly);
                NotifyOfPropertyChange(() => IsQuantityUnitAndMeasureReadOnly);
                NotifyOfPropertyChange(() => IsQuantityReadOnly);

                // Related
                NotifyOfPropertyChange(() => IsProductOnlyMaterial);
            }
        }

        /// <summary>
        /// Combined with IsIngredient, it produces IsMergeSubRecipeIngredient, which in turn locks
        /// Mix.
        /// </summary>
        public bool IsMergeSubRecipeRow
        {
            get => _mergeSubRecipeRow;
            set
            {
                if (_mergeSubRecipeRow == value)
                {
                    return;
                }

                _mergeSubRecipeRow = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsMergeSubRecipeIngredient);
                NotifyOfPropertyChange(() => IsMixReadOnly);

                // Related
                NotifyOfPropertyChange(() => IsMergeSubRecipeRow);
            }
        }

        [JsonIgnore]
        public bool IsMergeSubRecipeIngredient => IsMergeSubRecipeRow && IsIngredient;

        /// <summary>
        /// Follows ConstraintType, so it changes with CompositionValue, IsProductOnlyMaterial and
        /// the ConstraintType setter. Each of those notifies it.
        /// </summary>
        [JsonIgnore]
        public bool IsMainConstraint
        {
            get { return ConstraintType.IsMainConstraint(); }
        }

        [JsonIgnore]
        public bool IsFloaterReadOnly => IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial;

        /// <summary>
        /// Uses the same three flags as IsFloaterReadOnly, but the field stays editable when the
        /// top-level formula is a Product.
        /// </summary>
        [JsonIgnore]
        public bool IsUseReadOnly => (IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial) && TopLevelFormula is not Product;

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the site clause reads as one unit. Example: a
        /// top-level ingredient row with ConcentrateSiteId 5 and ParentSiteId 3 is read-only, and
        /// with ConcentrateSiteId null the site check drops out.
        /// </summary>
        [JsonIgnore]
        public bool IsConcentrateReadOnly => IsNotTopLevel || IsProductOnlyMaterial || IsFixedMaterial || ConcentrateSiteId.HasValue && IsIngredient && ParentSiteId != ConcentrateSiteId;

        [JsonIgnore]
        public bool IsMixReadOnly => IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial || IsMergeSubRecipeIngredient;

        /// <summary>
        /// For product materials, the minimum stays editable only when the row's constraint is a
        /// main constraint. An enzyme constraint set on inclusion rate locks it for every row.
        /// MaterialConstraint is read without a null check.
        /// </summary>
        [JsonIgnore]
        public bool IsMinimumReadOnly
        {
            get { return MaterialConstraint.IsEnzymeOnInclusionRate || (IsProductMaterial && !IsMainConstraint) || IsProductOnlyMaterial || IsFixedMaterial; }
        }

        [JsonIgnore]
        public bool IsMaximumReadOnly
        {
            // Unlike the minimum, the maximum has no enzyme-on-inclusion-rate clause, so that kind
            // of constraint leaves the maximum editable.
            get { return IsProductMaterial && !IsMainConstraint || IsProductOnlyMaterial || IsFixedMaterial; }
        }

        [JsonIgnore]
        public bool IsRootMinimumReadOnly
        {
            get { return MaterialConstraint.IsEnzymeOnInclusionRate || (IsProductMaterial && !IsMainConstraint) || IsProductOnlyMaterial || IsFixedMaterial; }
        }

        [JsonIgnore]
        public bool IsRootMaximumReadOnly
        {
            get { return IsProductMaterial && !IsMainConstraint || IsProductOnlyMaterial || IsFixedMaterial; }
        }

        [JsonIgnore]
        public bool IsLowerLimitReadOnly
        {
            get { return MaterialConstraint.IsEnzymeOnInclusionRate || (IsProductMaterial && !IsMainConstraint) || IsProductOnlyMaterial || IsFixedMaterial; }
        }

        [JsonIgnore]
        public bool IsUpperLimitReadOnly
        {
            get { return MaterialConstraint.IsEnzymeOnInclusionRate || (IsProductMaterial && !IsMainConstraint) || IsProductOnlyMaterial || IsFixedMaterial; }
        }

        [JsonIgnore]
        public bool IsLimitTypeReadOnly
        {
            get { return MaterialConstraint.IsEnzymeOnInclusionRate || (IsProductMaterial && !IsMainConstraint) || IsProductOnlyMaterial || IsFixedMaterial; }
        }

        /// <summary>
        /// These three flags lock product materials outright, with no main-constraint exception.
        /// </summary>
        [JsonIgnore]
        public bool IsProductionMinimumReadOnly => MaterialConstraint.IsEnzymeOnInclusionRate || IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial;

        [JsonIgnore]
        public bool IsCapacityReadOnly => MaterialConstraint.IsEnzymeOnInclusionRate || IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial;

        [JsonIgnore]
        public bool IsStepValueReadOnly => MaterialConstraint.IsEnzymeOnInclusionRate || IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial;

        /// <summary>
        /// The main-recipe amount stays editable on top-level rows, whereas IsAmountReadOnly below
        /// also locks every top-level row.
        /// </summary>
        [JsonIgnore]
        public bool IsAmountMainReadOnly => IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial || _openedFromMultiblend;

        [JsonIgnore]
        public bool IsAmountReadOnly => IsTopLevel || IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial || _openedFromMultiblend;

        /// <summary>
        /// Tests any enzyme constraint rather than only one on inclusion rate, and does not lock
        /// plain product materials.
        /// </summary>
        [JsonIgnore]
        public bool IsTypeReadOnly => MaterialConstraint.IsEnzyme || IsProductOnlyMaterial || IsFixedMaterial;

        [JsonIgnore]
        public bool IsSequenceReadOnly => IsProductMaterial || IsProductOnlyMaterial || IsFixedMaterial;

        [JsonIgnore]
        public bool IsPrintOptionReadonly => IsProductOnlyMaterial || IsFixedMaterial;

        /// <summary>
        /// Also mirrors the constraint's type into ConstraintType, which writes into
        /// CompositionValue. CompositionValue therefore needs to be assigned before a constraint
        /// whose type differs from the current one, unless the row is product-only.
        /// </summary>
        public MaterialConstraint MaterialConstraint
        {
            get => _materialConstraint;
            set
            {
                if (Equals(_materialConstraint, value))
                {
                    return;
                }

                _materialConstraint = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsMinimumReadOnly);
                NotifyOfPropertyChange(() => IsRootMinimumReadOnly);
                NotifyOfPropertyChange(() => IsLowerLimitReadOnly);
                NotifyOfPropertyChange(() => IsUpperLimitReadOnly);
                NotifyOfPropertyChange(() => IsLimitTypeReadOnly);
                NotifyOfPropertyChange(() => IsProductionMinimumReadOnly);
                NotifyOfPropertyChange(() => IsCapacityReadOnly);
                NotifyOfPropertyChange(() => IsStepValueReadOnly);
                NotifyOfPropertyChange(() => IsTypeReadOnly);
                NotifyOfPropertyChange(() => PossibleConstraintTypesFilterValue);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
                NotifyOfPropertyChange(() => MaterialDescription);

                // Related
                NotifyOfPropertyChange(() => MaterialConstraint);

                // Runs after the notifications and goes through the ConstraintType setter, so the
                // constraint-type flags are announced a second time only if the type actually
                // changes.
                ConstraintType = _materialConstraint.ConstraintType;
            }
        }

        /// <summary>
        /// These three flags are plain stored values with no dependent properties, so each setter
        /// notifies only itself.
        /// </summary>
        public bool IsExtraConstraintDefined
        {
            get => _isExtraConstraintDefined;
            set
            {
                if (_isExtraConstraintDefined == value)
                {
                    return;
                }

                _isExtraConstraintDefined = value;
                NotifyOfPropertyChange(() => IsExtraConstraintDefined);
            }
        }

        public bool IsConsolidatedExtraConstraintDefined
        {
            get => _isConsolidatedExtraConstraintDefined;
            set
            {
                if (_isConsolidatedExtraConstraintDefined == value)
                {
                    return;
                }

                _isConsolidatedExtraConstraintDefined = value;
                NotifyOfPropertyChange(() => IsConsolidatedExtraConstraintDefined);
            }
        }

        public bool IsMainCombDefined
        {
            get => _isMainCombDefined;
            set
            {
                if (_isMainCombDefined == value)
                {
                    return;
                }

                _isMainCombDefined = value;
                NotifyOfPropertyChange(() => IsMainCombDefined);
            }
        }

        /// <summary>
        /// Compared with Equals on the object, so changes made inside the same instance do not
        /// arrive here; Notify covers that case. Replacing the object re-announces every amount,
        /// constraint, description, quantity and sequence property that reads it.
        /// </summary>
        public CompositionValue CompositionValue
        {
            get => _compositionValue;
            set
            {
                if (Equals(_compositionValue, value))
                {
                    return;
                }

                _compositionValue = value;

                // Depending on this property
                NotifyOfPropertyChange(() => Difference);
                NotifyOfPropertyChange(() => ProductDiffPercent);
                NotifyOfPropertyChange(() => ProductDiffAbs);
                NotifyOfPropertyChange(() => DynamicNutrientValues);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => IsMainConstraint);
                NotifyOfPropertyChange(() => IsMinimumReadOnly);
                NotifyOfPropertyChange(() => IsMaximumReadOnly);
                NotifyOfPropertyChange(() => IsRootMinimumReadOnly);
                NotifyOfPropertyChange(() => IsRootMaximumReadOnly);
                NotifyOfPropertyChange(() => IsLowerLimitReadOnly);
                NotifyOfPropertyChange(() => IsUpperLimitReadOnly);
                NotifyOfPropertyChange(() => IsLimitTypeReadOnly);
                NotifyOfPropertyChange(() => TranslatedConstraintType);
                NotifyOfPropertyChange(() => VisualAmountPercentageFE);
                NotifyOfPropertyChange(() => VisualAmountAbsoluteFE);
                NotifyOfPropertyChange(() => PreviousSolutionVisualAmountAbsolute);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountAbsolute);
                NotifyOfPropertyChange(() => ReferenceVisualAmountPercentage);
                NotifyOfPropertyChange(() => DiffVisualAmountPercentage);
                NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentage);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentage);
                NotifyOfPropertyChange(() => VisualAmountPercentageDMFE);
                NotifyOfPropertyChange(() => ReferenceVisualAmountPercentageDM);
                NotifyOfPropertyChange(() => DiffVisualAmountPercentageDM);
                NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentageDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentageDM);
                NotifyOfPropertyChange(() => VisualAmountPercentageRefFE);
                NotifyOfPropertyChange(() => ReferenceVisualAmountPercentageRef);
                NotifyOfPropertyChange(() => DiffVisualAmountPercentageRef);
                NotifyOfPropertyChange(() => ReferenceIngoingWeightSubRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffIngoingWeightSubRecipe);
                NotifyOfPropertyChange(() => ReferenceIngoingWeightConcentrate);
                NotifyOfPropertyChange(() => ReferenceDiffIngoingWeightConcentrate);
                NotifyOfPropertyChange(() => ReferencePercentConcentrate);
                NotifyOfPropertyChange(() => ReferenceDiffPercentConcentrate);
                NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentageRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentageRef);
                NotifyOfPropertyChange(() => VisualRoundedWeightInMainRecipe);
                NotifyOfPropertyChange(() => VisualRoundedWeightInSubRecipe);
                NotifyOfPropertyChange(() => DebugValue);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => DisplaySequence);
                NotifyOfPropertyChange(() => IsQuantityReadOnly);
                NotifyOfPropertyChange(() => QuantityUnit);
                NotifyOfPropertyChange(() => Measure);

                // Related
                NotifyOfPropertyChange(() => CompositionValue);
            }
        }

        public double? Difference
        {
            get
            {
                // Lifted arithmetic yields null when CompositionValue or either operand is null.
                // Example: visual 12.5 and recipe 12.0 give 0.5.
                var difference = CompositionValue?.VisualAmountPercentage - CompositionValue?.RecipeAmount;
                // Hides floating-point noise. A gap within 1e-14 of zero, or a null difference
                // (treated as 0 here), returns null rather than a value near zero.
                return Math.Abs(difference ?? 0) > 1e-14 ? difference : null;
            }
        }

        public ProductCompositionValue ProductCompositionValue
        {
            get => _productCompositionValue;
            set
            {
                if (Equals(_productCompositionValue, value))
                {
                    return;
                }

                _productCompositionValue = value;

                // Depending on this property
                NotifyOfPropertyChange(() => ProductDiffPercent);
                NotifyOfPropertyChange(() => ProductDiffAbs);

                // Related
                NotifyOfPropertyChange(() => ProductCompositionValue);
            }
        }

        /// <summary>
        /// Returns null when there is no product value to compare against. Otherwise it compares
        /// the concentrate percentage for concentrate rows or the main-recipe percentage for other
        /// rows with the product's visual percentage, using the helper.
        /// </summary>
        public double? ProductDiffPercent
        {
            get
            {
                return ProductCompositionValue == null
                    ? (double?) null
                    : ProductDifferenceHelper.CalculateProductDiffPercent(IsConcentrate ? CompositionValue?.VisualAmountPercentageConcentrate : CompositionValue?.VisualAmountPercentageMainFE,
                        ProductCompositionValue.VisualAmountPercentage);
            }
        }

        public double? ProductDiffAbs
        {
            get
            {
                // Unlike ProductDiffPercent, this passes a possibly null product percentage
                // straight to the helper instead of returning null first.
                return ProductDifferenceHelper.CalculateProductDiffAbs(IsConcentrate ? CompositionValue?.VisualAmountPercentageConcentrate : CompositionValue?.VisualAmountPercentageMainFE, ProductCompositionValue?.VisualAmountPercentage);
            }
        }

        /// <summary>
        /// Stored inside CompositionValue rather than on the row. With no CompositionValue the
        /// setter drops the value but still raises a notification.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<double?> DynamicNutrientValues
        {
            get => CompositionValue?.DynamicNutrientValues;
            set
            {
                if (Equals(DynamicNutrientValues, value))
                {
                    return;
                }

                if (CompositionValue != null)
                {
                    CompositionValue.DynamicNutrientValues = value;
                }

                NotifyOfPropertyChange(() => DynamicNutrientValues);
            }
        }

        [JsonIgnore]
        public string DosingPlace
        {
            // Non-ingredient rows have no dosing place. A top-level row searches TopLevelFormula
            // itself, and that gives null if it is not a RecipeBase. A nested row searches its
            // parent sub-formula. The first dosing place whose IngredientId equals Id supplies the
            // display value.
            get
            {
                if (!IsIngredient)
                {
                    return null;
                }

                var subFormula = IsTopLevel ? TopLevelFormula as RecipeBase : TopLevelFormula.GetSubFormula(ParentFormulaTypedId);
                return subFormula?.DosingPlaces.FirstOrDefault(x => x.IngredientId == Id)?.DisplayValue;
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            // Product-only rows always show no constraint type, whatever CompositionValue holds.
            get => !IsProductOnlyMaterial ? CompositionValue?.ConstraintType : null;

            set
            {
                if (Equals(ConstraintType, value))
                {
                    return;
                }

                // For product-only rows nothing is written, yet the notifications below still
                // fire. The extra name comparison avoids writing the same name back into
                // CompositionValue.
                if (!IsProductOnlyMaterial && CompositionValue.ConstraintTypeName != value?.Name)
                {
                    CompositionValue.ConstraintTypeName = value?.Name;
                }

                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => IsMainConstraint);
                NotifyOfPropertyChange(() => IsMinimumReadOnly);
                NotifyOfPropertyChange(() => IsMaximumReadOnly);
                NotifyOfPropertyChange(() => IsRootMinimumReadOnly);
                NotifyOfPropertyChange(() => IsRootMaximumReadOnly);
                NotifyOfPropertyChange(() => IsLowerLimitReadOnly);
                NotifyOfPropertyChange(() => IsUpperLimitReadOnly);
                NotifyOfPropertyChange(() => IsLimitTypeReadOnly);
                NotifyOfPropertyChange(() => TranslatedConstraintType);
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TranslatedConstraintType
        {
            // Looks up the translated entry by TranslatedEnumKey and the current constraint type's
            // name. The setter passes the chosen value to ConstraintType, which stores it.
            get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, this.ConstraintType?.Name);
            set
            {
                if (Equals(TranslatedConstraintType, value))
                {
                    return;
                }

                this.ConstraintType = value;
                NotifyOfPropertyChange(() => TranslatedConstraintType);
            }
        }

        /// <summary>
        /// Changing the key selects a different translation set, so TranslatedConstraintType is
        /// re-announced.
        /// </summary>
        public string TranslatedEnumKey
        {
            get => _translatedEnumKey;
            set
            {
                if (String.Equals(_translatedEnumKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                _translatedEnumKey = value;

                // Depending on this property
                NotifyOfPropertyChange(() => TranslatedConstraintType);

                // Related
                NotifyOfPropertyChange(() => TranslatedEnumKey);
            }
        }

        [JsonIgnore]
        public string PossibleConstraintTypesFilterValue
        {
            // Builds the filter token from nine flags. The first is true when the parent
            // sub-formula is a concentrate or when the parent is the top-level formula itself. The
            // evaporation flags compare each factor with 1 within a tolerance of 0.00001: 0.95
            // gives true and 1.000001 gives false. subFormula and MaterialConstraint are read
            // without null checks.
            get
            {
                var subFormula = TopLevelFormula.GetSelfOrSubFormula(ParentFormulaTypedId);
                var result = FormulaMaterialConstraintHelper.GenerateToken(
                    subFormula.IsConcentrate || ParentFormulaTypedId == TopLevelFormula.GetTypedId(),
                    TopLevelFormula.HasAbsoluteComposition,
                    TopLevelFormula.HasValidReferenceNutrientAndValue,
                    subFormula.HasValidReferenceNutrientAndValue,
                    MaterialConstraint.IsEnzyme,
                    subFormula.IsConcentrate,
                    Math.Abs(TopLevelFormula.EvaporationFactor - 1) > 0.00001,
                    Math.Abs(subFormula.EvaporationFactor - 1) > 0.00001,
                    _hasReferenceExternalConstraint);
                return result;
            }
        }

        /// <summary>
        /// Identifies this node in the tree, and child rows refer to it through their
        /// ParentHierarchicalKey. Nothing else depends on it here.
        /// </summary>
        public string HierarchicalKey
        {
            get => _hierarchicalKey;
            set
            {
                if (String.Equals(_hierarchicalKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hierarchicalKey = value;
                NotifyOfPropertyChange(() => HierarchicalKey);
            }
        }

        /// <summary>
        /// Null marks a top-level row. A change can flip IsTopLevel, and with it every amount
        /// getter that returns null on top-level rows, which is why they are all notified.
        /// </summary>
        public string ParentHierarchicalKey
        {
            get => _parentHierarchicalKey;
            set
            {
                if (String.Equals(_parentHierarchicalKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                _parentHierarchicalKey = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsTopLevel);
                NotifyOfPropertyChange(() => IsAmountReadOnly);
                NotifyOfPropertyChange(() => DosingPlace);
                NotifyOfPropertyChange(() => IsNotTopLevel);
                NotifyOfPropertyChange(() => IsConcentrateReadOnly);
                NotifyOfPropertyChange(() => IsBalanceReadonly);
                NotifyOfPropertyChange(() => IsScrapValueReadOnly);
                NotifyOfPropertyChange(() => VisualAmountPercentageFE);
                NotifyOfPropertyChange(() => VisualAmountAbsoluteFE);
                NotifyOfPropertyChange(() => PreviousSolutionVisualAmountAbsolute);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountAbsolute);
                NotifyOfPropertyChange(() => ReferenceVisualAmountPercentage);
                NotifyOfPropertyChange(() => DiffVisualAmountPercentage);
                NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentage);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentage);
                NotifyOfPropertyChange(() => VisualAmountPercentageDMFE);
                NotifyOfPropertyChange(() => ReferenceVisualAmountPercentageDM);
                NotifyOfPropertyChange(() => DiffVisualAmountPercentageDM);
                NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentageDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentageDM);
                NotifyOfPropertyChange(() => VisualAmountPercentageRefFE);
                NotifyOfPropertyChange(() => ReferenceVisualAmountPercentageRef);
                NotifyOfPropertyChange(() => DiffVisualAmountPercentageRef);
                NotifyOfPropertyChange(() => ReferenceIngoingWeightSubRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffIngoingWeightSubRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionVisualAmountPercentageRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualAmountPercentageRef);
                NotifyOfPropertyChange(() => VisualRoundedWeightInSubRecipe);

                // Related
                NotifyOfPropertyChange(() => ParentHierarchicalKey);
            }
        }

        [JsonIgnore]
        public bool IsTopLevel => ParentHierarchicalKey == null;

        [JsonIgnore]
        public bool IsNotTopLevel => !IsTopLevel;

        /// <summary>
        /// The typed id of the formula this row sits in. It is compared with TopLevelFormula's
        /// typed id to tell direct children from rows inside sub-recipes, and it is used to fetch
        /// the parent sub-formula for dosing places, weights and constraint filters.
        /// </summary>
        public NorrorelTypedId ParentFormulaTypedId
        {
            get => _parentTypedId;
            set
            {
                if (_parentTypedId == value)
                {
                    return;
                }

                _parentTypedId = value;

                // Depending on this property
                NotifyOfPropertyChange(() => DosingPlace);
                NotifyOfPropertyChange(() => PossibleConstraintTypesFilterValue);
                NotifyOfPropertyChange(() => IsPriceReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnDryMatterReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnPercentDryMatterReadOnly);
                NotifyOfPropertyChange(() => VisualRoundedWeightInMainRecipe);
                NotifyOfPropertyChange(() => VisualRoundedWeightInSubRecipe);
                NotifyOfPropertyChange(() => DebugValue);
                NotifyOfPropertyChange(() => IsScrapValueReadOnly);

                // Related
                NotifyOfPropertyChange(() => ParentFormulaTypedId);
            }
        }

        /// <summary>
        /// When the parent is percentual, quantity, unit and measure are locked.
        /// </summary>
        public bool ParentIsPercentual
        {
            get => _parentIsPercentual;
            set
            {
                if (_parentIsPercentual == value)
                {
                    return;
                }

                _parentIsPercentual = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsQuantityUnitAndMeasureReadOnly);
                NotifyOfPropertyChange(() => IsQuantityReadOnly);

                // Related
                NotifyOfPropertyChange(() => ParentIsPercentual);
            }
        }

        /// <summary>
        /// Compared with ConcentrateSiteId in IsConcentrateReadOnly. A change to either site
        /// re-announces that flag only.
        /// </summary>
        public int ParentSiteId
        {
            get => _parentSiteId;
            set
            {
                if (_parentSiteId == value)
                {
                    return;
                }

                _parentSiteId = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsConcentrateReadOnly);

                // Related
                NotifyOfPropertyChange(() => ParentSiteId);
            }
        }

        public int? ConcentrateSiteId
        {
            get => _concentrateSiteId;
            set
            {
                if (_concentrateSiteId == value)
                {
                    return;
                }

                _concentrateSiteId = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsConcentrateReadOnly);

                // Related
                NotifyOfPropertyChange(() => ConcentrateSiteId);
            }
        }

        public int DepthLevel
        {
            get => _depthLevel;
            set
            {
                if (_depthLevel == value)
                {
                    return;
                }

                _depthLevel = value;
                NotifyOfPropertyChange(() => DepthLevel);
            }
        }

        /// <summary>
        /// Three inputs feed the price flags: this permission-style switch, the pricelist id and
        /// IsPriceBlockedByPermissions. Each setter re-notifies all three read-only flags.
        /// </summary>
        [JsonIgnore]
        public bool IsPriceEditable
        {
            get => _isPriceEditable;
            set
            {
                if (_isPriceEditable == value)
                {
                    return;
                }

                _isPriceEditable = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsPriceReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnDryMatterReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnPercentDryMatterReadOnly);

                // Related
                NotifyOfPropertyChange(() => IsPriceEditable);
            }
        }

        [JsonIgnore]
        public int? IngredientPricelistId
        {
            get => _ingredientPricelistId;
            set
            {
                if (_ingredientPricelistId == value)
                {
                    return;
                }

                _ingredientPricelistId = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IngredientPricelist);
                NotifyOfPropertyChange(() => IsPriceReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnDryMatterReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnPercentDryMatterReadOnly);

                // Related
                NotifyOfPropertyChange(() => IngredientPricelistId);
            }
        }

        /// <summary>
        /// Resolved from the list cache on each read. IsPriceReadOnly checks
        /// IngredientPricelistId.HasValue before touching it.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist => GetListObject<ListIngredientPricelist>(IngredientPricelistId, true);

        [JsonIgnore]
        public bool IsPriceBlockedByPermissions
        {
            get => _isPriceBlockedByPermissions;
            set
            {
                if (_isPriceBlockedByPermissions == value)
                {
                    return;
                }

                _isPriceBlockedByPermissions = value;

                // Depending on this property
                NotifyOfPropertyChange(() => IsPriceReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnDryMatterReadOnly);
                NotifyOfPropertyChange(() => IsPriceOnPercentDryMatterReadOnly);

                // Related
                NotifyOfPropertyChange(() => IsPriceBlockedByPermissions);
            }
        }

        /// <summary>
        /// Clause order matters: the HasValue check short-circuits before IngredientPricelist is
        /// dereferenced. Product rows are priced only inside a Ration top-level formula and only
        /// when their parent is not itself a product. Example: a product placed directly in a
        /// Ration stays editable by this clause, but a product nested in another product does not.
        /// </summary>
        [JsonIgnore]
        public bool IsPriceReadOnly => !IsPriceEditable ||
                                       !IngredientPricelistId.HasValue ||
                                       IngredientPricelist.BlockedBySecurity ||
                                       !IngredientPricelist.HasReadPermission ||
                                       IsProduct && (TopLevelFormula is not Ration || DomainTypeHelper.IsProduct(ParentFormulaTypedId.DomainTypeName)) ||
                                       IsPriceBlockedByPermissions ||
                                       IsProductOnlyMaterial;

        /// <summary>
        /// Editable only when the general price is editable, the price base is OnDryMatter and the
        /// row is neither a product nor product-only. The percent-dry-matter flag below follows the
        /// same rule for its own base.
        /// </summary>
        [JsonIgnore]
        public bool IsPriceOnDryMatterReadOnly => IsPriceReadOnly || PriceBaseName != BestmixPriceBase.OnDryMatter.Name || IsProduct || IsProductOnlyMaterial;

        [JsonIgnore]
        public bool IsPriceOnPercentDryMatterReadOnly => IsPriceReadOnly || PriceBaseName != BestmixPriceBase.OnPercentDryMatter.Name || IsProduct || IsProductOnlyMaterial;

        [JsonIgnore]
        public bool CurrentRowAndParentsAreAvailable
        {
            get => _currentRowAndParentsAreAvailable;
            set
            {
                if (_currentRowAndParentsAreAvailable == value)
                {
                    return;
                }

                _currentRowAndParentsAreAvailable = value;
                NotifyOfPropertyChange(() => CurrentRowAndParentsAreAvailable);
            }
        }

        /// <summary>
        /// Top-level rows show no amount; default for double? is null. The setter writes into
        /// CompositionValue directly, so it needs one assigned.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountPercentageFE
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.VisualAmountPercentageFE;
            set
            {
                if (Equals(VisualAmountPercentageFE, value))
                {
                    return;
                }
                CompositionValue.VisualAmountPercentageFE = value;
                NotifyOfPropertyChange(() => VisualAmountPercentageFE);
            }
        }

        /// <summary>
        /// Uses the same top-level rule and write-through as VisualAmountPercentageFE, but for the
        /// absolute amount.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountAbsoluteFE
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.VisualAmountAbsoluteFE;
            set
            {
                if (Equals(VisualAmountAbsoluteFE, value))
                {
                    return;
                }
                CompositionValue.VisualAmountAbsoluteFE = value;
                NotifyOfPropertyChange(() => VisualAmountAbsoluteFE);
            }
        }

        /// <summary>
        /// The read-only getters from here on pass CompositionValue values through and hide them on
        /// top-level rows. The only exception is the Reference…Concentrate group, which is gated on
        /// IsConcentrate instead.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionVisualAmountAbsolute
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.PreviousSolutionVisualAmountAbsolute;
        }

        [JsonIgnore]
        public double? PreviousSolutionDiffVisualAmountAbsolute
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.PreviousSolutionDiffVisualAmountAbsolute;
        }

        [JsonIgnore]
        public double? ReferenceVisualAmountPercentage
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.ReferenceVisualAmountPercentage;
        }

        [JsonIgnore]
        public double? DiffVisualAmountPercentage
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.DiffVisualAmountPercentage;
        }

        [JsonIgnore]
        public double? PreviousSolutionVisualAmountPercentage
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.PreviousSolutionVisualAmountPercentage;
        }

        [JsonIgnore]
        public double? PreviousSolutionDiffVisualAmountPercentage
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.PreviousSolutionDiffVisualAmountPercentage;
        }

        [JsonIgnore]
        public double? VisualAmountPercentageDMFE
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.VisualAmountPercentageDMFE;
        }

        [JsonIgnore]
        public double? ReferenceVisualAmountPercentageDM
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.ReferenceVisualAmountPercentageDM;
        }

        [JsonIgnore]
        public double? DiffVisualAmountPercentageDM
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.DiffVisualAmountPercentageDM;
        }

        [JsonIgnore]
        public double? PreviousSolutionVisualAmountPercentageDM
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.PreviousSolutionVisualAmountPercentageDM;
        }

        [JsonIgnore]
        public double? PreviousSolutionDiffVisualAmountPercentageDM
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.PreviousSolutionDiffVisualAmountPercentageDM;
        }

        [JsonIgnore]
        public double? VisualAmountPercentageRefFE
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.VisualAmountPercentageRefFE;
        }

        [JsonIgnore]
        public double? ReferenceVisualAmountPercentageRef
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.ReferenceVisualAmountPercentageRef;
        }

        [JsonIgnore]
        public double? DiffVisualAmountPercentageRef
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.DiffVisualAmountPercentageRef;
        }

        [JsonIgnore]
        public double? ReferenceIngoingWeightSubRecipe
        {
            // Maps to the CompositionValue member with "Visual" in its name.
            get => IsTopLevel
                ? default
                : CompositionValue?.ReferenceVisualIngoingWeightSubRecipe;
        }

        [JsonIgnore]
        public double? ReferenceDiffIngoingWeightSubRecipe
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.ReferenceDiffIngoingWeightSubRecipe;
        }

        [JsonIgnore]
        public double? ReferenceIngoingWeightConcentrate
        {
            // Hidden unless the row is a concentrate, whether the row is top-level or nested.
            // IsConcentrate's setter notifies these four.
            get => !IsConcentrate
                ? default
                : CompositionValue?.ReferenceVisualIngoingWeightConcentrate;
        }

        [JsonIgnore]
        public double? ReferenceDiffIngoingWeightConcentrate
        {
            get => !IsConcentrate
                ? default
                : CompositionValue?.ReferenceDiffIngoingWeightConcentrate;
        }

        [JsonIgnore]
        public double? ReferencePercentConcentrate
        {
            get => !IsConcentrate
                ? default
                : CompositionValue?.ReferenceVisualPercentConcentrate;
        }

        [JsonIgnore]
        public double? ReferenceDiffPercentConcentrate
        {
            get => !IsConcentrate
                ? default
                : CompositionValue?.ReferenceDiffPercentConcentrate;
        }

        [JsonIgnore]
        public double? PreviousSolutionVisualAmountPercentageRef
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.PreviousSolutionVisualAmountPercentageRef;
        }

        [JsonIgnore]
        public double? PreviousSolutionDiffVisualAmountPercentageRef
        {
            get => IsTopLevel
                ? default
                : CompositionValue?.PreviousSolutionDiffVisualAmountPercentageRef;
        }

        [JsonIgnore]
        public double? VisualRoundedWeightInMainRecipe
        {
            // Gives the row's weight in the main recipe in three stages. The first match wins: a
            // direct rounded weight, then a value scaled through the parent row, then the
            // main-recipe percentage times the batch weight.
            get
            {
                // A direct child of the top-level formula that has a rounded weight reports it
                // unchanged.
                if (this.ParentFormulaTypedId == this.TopLevelFormula?.GetTypedId() && this.CompositionValue?.VisualRoundedWeight != null)
                {
                    return this.CompositionValue.VisualRoundedWeight;
                }

                // Recipe-base rows skip the scaling stage and go straight to the percentage
                // fallback.
                if (!IsRecipeBase)
                {
                    if (CompositionValue?.VisualRoundedWeight != null)
                    {
                        var parentCompositionValue = TopLevelFormula?.Composition?.FirstOrDefault(c => c.MaterialTypedId == ParentFormulaTypedId);
                        var ingoingWeightAllFromThisSubrecipe = TopLevelFormula?.GetSelfOrSubFormula(ParentFormulaTypedId)?.Composition?.Sum(c => c.VisualRoundedWeight ?? 0);

                        // Skips scaling when the parent row has no rounded weight or the
                        // sub-recipe's weights sum to zero, which avoids dividing by zero.
                        // Example: 20 here, 50 for the parent in the main recipe and 200 across
                        // the sub-recipe give 20 × 50 / 200 = 5.
                        if (parentCompositionValue?.VisualRoundedWeight != null && ingoingWeightAllFromThisSubrecipe > 0)
                        {
                            return CompositionValue.VisualRoundedWeight.Value * parentCompositionValue.VisualRoundedWeight.Value / ingoingWeightAllFromThisSubrecipe.Value;
                        }
                    }
                }

                if (CompositionValue?.VisualAmountPercentageMainFE == null || TopLevelFormula?.VisualBatchWeight == null) return null;

                // Example: 2.5 percent of a batch weight of 1000 gives 25.
                return CompositionValue.VisualAmountPercentageMainFE * TopLevelFormula.VisualBatchWeight / 100;
            }

            // Whichever branch produced the value read, the setter stores the value as the row's
            // rounded weight and notifies only this property.
            set
            {
                if (!Equals(VisualRoundedWeightInMainRecipe, value))
                {
                    CompositionValue.VisualRoundedWeight = value;
                    NotifyOfPropertyChange(() => VisualRoundedWeightInMainRecipe);
                }
            }
        }

        [JsonIgnore]
        public double? VisualRoundedWeightInSubRecipe
        {
            // Gives the row's weight inside its own sub-recipe and is always null for top-level
            // rows. A stored rounded weight wins. Next comes the percentage of the parent
            // sub-formula's batch weight, for example 4 percent of 500 gives 20, and after that
            // recipe-base rows fall back to their own figures.
            get
            {
                if (IsTopLevel)
                {
                    return null;
                }

                if (CompositionValue?.VisualRoundedWeight != null)
                {
                    return CompositionValue.VisualRoundedWeight;
                }

                var subFormula = TopLevelFormula?.GetSelfOrSubFormula(ParentFormulaTypedId);
                if (subFormula?.VisualBatchWeight != null && CompositionValue?.VisualAmountPercentageFE != null)
                {
                    return CompositionValue.VisualAmountPercentageFE * subFormula.VisualBatchWeight / 100;
                }

                // For a nested sub-recipe row, its own batch weight is used first. If there is
                // none, the rounded weights of its non-recipe-base rows are summed, with nulls
                // counted as 0, so 10, null and 15 give 25.
                if (IsRecipeBase)
                {
                    var formulaFromIncludedFormulas = GetFormulaFromIncludedFormulas(MaterialTypedId);
                    if (formulaFromIncludedFormulas != null && formulaFromIncludedFormulas.VisualBatchWeight != null)
                    {
                        return formulaFromIncludedFormulas.VisualBatchWeight;
                    }

                    var subRecipeCompositionValues = formulaFromIncludedFormulas?.Composition?.Where(c => !c.IsRecipeBase).ToList();
                    if (subRecipeCompositionValues != null && subRecipeCompositionValues.Any())
                    {
                        var total = 0d;
                        foreach (var cv in subRecipeCompositionValues)
                        {
                            if (cv.VisualRoundedWeight != null)
                            {
                                total += cv.VisualRoundedWeight.Value;
                            }
                        }

                        return total;
                    }

                    return CompositionValue?.VisualRoundedWeight;
                }

                return null;
            }
        }

        /// <summary>
        /// The remaining stored fields in this region have no dependents, so each setter notifies
        /// only itself.
        /// </summary>
        public int NumberOfDecimals
        {
            get => _numberOfDecimals;
            set
            {
                if (_numberOfDecimals == value)
                {
                    return;
                }

                _numberOfDecimals = value;
                NotifyOfPropertyChange(() => NumberOfDecimals);
            }
        }

        public double? VisualAnalysis
        {
            get => _visualAnalysis;
            set
            {
                if (Equals(_visualAnalysis, value))
                {
                    return;
                }

                _visualAnalysis = value;
                NotifyOfPropertyChange(() => VisualAnalysis);
            }
        }

        public double? VisualContributionAbsolute
        {
            get => _visualContributionAbsolute;
            set
            {
                if (Equals(_visualContributionAbsolute, value))
                {
                    return;
                }

                _visualContributionAbsolute = value;
                NotifyOfPropertyChange(() => VisualContributionAbsolute);
            }
        }

        public double? VisualContributionPercentage
        {
            get => _visualContributionPercentage;
            set
            {
                if (Equals(_visualContributionPercentage, value))
                {
                    return;
                }

                _visualContributionPercentage = value;
                NotifyOfPropertyChange(() => VisualContributionPercentage);
            }
        }

        /// <summary>
        /// Only code in the same assembly can set this, while views can read and bind to it.
        /// </summary>
        public bool IsInfluencedByEnzyme
        {
            get => _isInfluencedByEnzyme;
            internal set
            {
                if (_isInfluencedByEnzyme == value)
                {
                    return;
                }

                _isInfluencedByEnzyme = value;
                NotifyOfPropertyChange(() => IsInfluencedByEnzyme);
            }
        }

        /// <summary>
        /// Combines the identity, the parent typed id and the absolute amount so a row can be told
        /// apart while debugging. Id, CompositionValue and ParentFormulaTypedId changes re-announce
        /// it.
        /// </summary>
        public string DebugValue => $"Id: {Id}, ParentFormulaId: {ParentFormulaTypedId}, Value: {CompositionValue?.AmountAbsolute}";

        public override string ToString()
        {
            // Uses the overlay description unless it is null or whitespace, then the material's
            // description. A null Material produces empty parts, because string concatenation
            // treats null as empty.
            return Material?.Code + " - " + (string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? Material?.DescriptionOrNoDescription : IngredientOverlayDescription);
        }

        [JsonIgnore]
        public string IngredientOverlayDescription => FormulaMaterialDescriptionHelper.GetIngredientOverlayDescription(this._materialConstraint, this.CompositionValue);

        /// <summary>
        /// The helper's description, built from the constraint and composition value, takes
        /// priority. Material.DescriptionText is read only when the helper gives null.
        /// </summary>
        [JsonIgnore]
        public string MaterialDescription => FormulaMaterialDescriptionHelper.GetDescription(this._materialConstraint, this.CompositionValue) ?? this.Material.DescriptionText;

        #endregion Properties with side effects

        #region IDataErrorInfo

        /// <summary>
        /// Holds the single row-level error shown through IDataErrorInfo. SetEntityError fills it
        /// with a translated message.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (String.Equals(_error, value, StringComparison.Ordinal))
                {
                    return;
                }

                _error = value;
                NotifyOfPropertyChange(() => Error);
            }
        }

        /// <summary>
        /// Reports no column-level errors, so validation messages appear only through Error.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName]
        {
            get
            {
                return null;
            }
        }

        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the translated text, not the token, so a later language change does not
            // update an existing message.
            Error = message.TokenTranslatedValue;
        }

        /// <summary>
        /// Comes from CompositionValue's integer sequence. The setter stores nothing and only
        /// re-announces the property so the view reads the sequence again.
        /// </summary>
        [JsonIgnore]
        public double? DisplaySequence
        {
            get
            {
                int? sequence = CompositionValue?.DisplaySequence;
                // The conditional turns an int? into a double?, keeping null as null and 3 as 3.0.
                return sequence == null ? (double?) null : sequence;
            }
            set
            {
                if (Equals(DisplaySequence, value))
                {
                    return;
                }

                NotifyOfPropertyChange(() => DisplaySequence);
            }
        }

        /// <summary>
        /// These stored flags and the row-position values below have no dependent properties.
        /// </summary>
        public bool SubRecipeIsChanged
        {
            get => _subRecipeIsChanged;
            set
            {
                if (_subRecipeIsChanged == value)
                {
                    return;
                }

                _subRecipeIsChanged = value;
                NotifyOfPropertyChange(() => SubRecipeIsChanged);
            }
        }

        public bool IsSubOptimal
        {
            get => _isSubOptimal;
            set
            {
                if (_isSubOptimal == value)
                {
                    return;
                }

                _isSubOptimal = value;
                NotifyOfPropertyChange(() => IsSubOptimal);
            }
        }

        public bool Mix
        {
            get => _mix;
            set
            {
                if (_mix == value)
                {
                    return;
                }

                _mix = value;
                NotifyOfPropertyChange(() => Mix);
            }
        }

        [JsonIgnore]
        public bool IsNewlyAdded
        {
            get => _isNewlyAdded;
            set
            {
                if (_isNewlyAdded == value)
                {
                    return;
                }

                _isNewlyAdded = value;
                NotifyOfPropertyChange(() => IsNewlyAdded);
            }
        }

        [JsonIgnore]
        public int NewItemPosition
        {
            get => _newItemPosition;
            set
            {
                if (_newItemPosition == value)
                {
                    return;
                }

                _newItemPosition = value;
                NotifyOfPropertyChange(() => NewItemPosition);
            }
        }

        public bool IsOwnMaterial
        {
            get => _isOwnMaterial;
            set
            {
                if (_isOwnMaterial == value)
                {
                    return;
                }

                _isOwnMaterial = value;
                NotifyOfPropertyChange(() => IsOwnMaterial);
            }
        }

        public bool IsOwnMaterialReadonly
        {
            get => _isOwnMaterialReadonly;
            set
            {
                if (_isOwnMaterialReadonly == value)
                {
                    return;
                }

                _isOwnMaterialReadonly = value;
                NotifyOfPropertyChange(() => IsOwnMaterialReadonly);
            }
        }

        public bool Evaporate
        {
            get => _evaporate;
            set
            {
                if (_evaporate == value)
                {
                    return;
                }

                _evaporate = value;
                NotifyOfPropertyChange(() => Evaporate);
            }
        }

        public bool Balance
        {
            get => _balance;
            set
            {
                if (_balance == value)
                {
                    return;
                }

                _balance = value;
                NotifyOfPropertyChange(() => Balance);
            }
        }

        /// <summary>
        /// Balance is editable only on top-level rows. ParentHierarchicalKey's setter re-announces
        /// this flag.
        /// </summary>
        public bool IsBalanceReadonly => IsNotTopLevel;

        /// <summary>
        /// With neither a unit nor a measure set, quantity is always read-only. Otherwise it
        /// follows the unit-and-measure lock. CompositionValue is read without a null check.
        /// </summary>
        [JsonIgnore]
        public bool IsQuantityReadOnly => CompositionValue.QuantityUnitId.HasValue || CompositionValue.MeasureId.HasValue ? IsQuantityUnitAndMeasureReadOnly : true;

        [JsonIgnore]
        public bool IsQuantityUnitAndMeasureReadOnly => this.ParentIsPercentual || this.IsProductMaterial || this.IsProductOnlyMaterial || this.IsFixedMaterial;

        /// <summary>
        /// Only the unit's Id is written into CompositionValue. The getter reads CompositionValue's
        /// own QuantityUnit, and Measure below works the same way.
        /// </summary>
        [JsonIgnore]
        public ListUnit QuantityUnit
        {
            get { return CompositionValue.QuantityUnit; }
            set
            {
                if (Equals(QuantityUnit, value))
                {
                    return;
                }

                CompositionValue.QuantityUnitId = value?.Id;
                NotifyOfPropertyChange(() => QuantityUnit);
            }
        }

        [JsonIgnore]
        public ListMeasure Measure
        {
            get { return CompositionValue.Measure; }
            set
            {
                if (Equals(Measure, value))
                {
                    return;
                }

                CompositionValue.MeasureId = value?.Id;
                NotifyOfPropertyChange(() => Measure);
            }
        }

        [JsonIgnore]
        public List<ListMeasure> MaterialMeasures
        {
            get
            {
                // Ingredients take their measures from the formula cache by Id. Other rows use the
                // included sub-formula if it implements IHasMeasures. The result is dereferenced,
                // so the lookup must succeed.
                var formulaRelatedData = IsIngredient
                    ? this.TopLevelFormula.FormulaRelatedData?.FormulaCache?.IngredientsById?.GetValueForKey(Id)
                    : TopLevelFormula.GetSubFormula(this.MaterialTypedId) as IHasMeasures;

                return formulaRelatedData.MeasureValues.Select(x => x.Measure).ToList();
            }
        }

        /// <summary>
        /// Recomputes MaterialMeasures on each read and keeps only the ids.
        /// </summary>
        [JsonIgnore]
        public List<int> MaterialMeasuresIds => this.MaterialMeasures.Select(x => x.Id).ToList();

        /// <summary>
        /// The name is the stored form. PrintOptionType is resolved from it on each read, and
        /// setting the type writes the name back through this setter.
        /// </summary>
        public string PrintOptionName
        {
            get => this._printOptionName;
            set
            {
                if (String.Equals(_printOptionName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._printOptionName = value;
                NotifyOfPropertyChange(() => this.PrintOptionType);
                NotifyOfPropertyChange(() => this.PrintOptionName);
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialPrintOption PrintOptionType
        {
            get { return BestmixFormulaMaterialPrintOption.GetByName(this.PrintOptionName); }
            set
            {
                if (Equals(this.PrintOptionType, value))
                {
                    return;
                }

                this.PrintOptionName = value?.Name;
                NotifyOfPropertyChange(() => this.PrintOptionType);
            }
        }

        /// <summary>
        /// Ingredients get the "X" token as the filter value for their print options. Other rows
        /// get an empty string.
        /// </summary>
        [JsonIgnore]
        public string PossiblePrintOptionsValue => IsIngredient ? "X" : "";

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return this._rowColor; }
            set
            {
                if (Equals(this._rowColor, value))
                {
                    return;
                }

                this._rowColor = value;
                NotifyOfPropertyChange(() => this.RowColor);
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return this._alternateRowColor; }
            set
            {
                if (Equals(this._alternateRowColor, value))
                {
                    return;
                }

                this._alternateRowColor = value;
                NotifyOfPropertyChange(() => this.AlternateRowColor);
            }
        }

        /// <summary>
        /// Replacing the scrap object re-announces the percentage view and the overwritten flag
        /// that both read it.
        /// </summary>
        public MaterialScrapValue MaterialScrapValue
        {
            get { return this._materialScrapValue; }
            set
            {
                if (Equals(this._materialScrapValue, value))
                {
                    return;
                }

                this._materialScrapValue = value;
                NotifyOfPropertyChange(() => this.VisualScrapValue);
                NotifyOfPropertyChange(() => this.HasOverwrittenScrapValue);
                NotifyOfPropertyChange(() => this.MaterialScrapValue);
            }
        }

        [JsonIgnore]
        public double? VisualScrapValue
        {
            // Scrap is stored as a fraction and shown as a percentage, so 0.02 shows as 2. Without
            // a persisted value, the material's own scrap is used only when the top-level formula
            // is a Recipe, and otherwise the result is null. There is no value at all while
            // MaterialScrapValue is null.
            get
            {
                if (MaterialScrapValue == null)
                {
                    return null;
                }

                var scrapValue = MaterialScrapValue.PersistedScrapValue ??
                                 (TopLevelFormula is Recipe ? (Material as IHasScrap)?.Scrap : null);

                return scrapValue * 100;
            }

            set
            {
                if (Equals(VisualScrapValue, value))
                {
                    return;
                }

                if (MaterialScrapValue != null)
                {
                    // Turns the percentage back into a fraction, so 2 is stored as 0.02. With no
                    // MaterialScrapValue the entered value is dropped, though a notification is
                    // still raised.
                    MaterialScrapValue.PersistedScrapValue = value / 100;
                }

                NotifyOfPropertyChange(() => VisualScrapValue);
            }
        }

        [JsonIgnore]
        public bool HasOverwrittenScrapValue => MaterialScrapValue?.HasOverwrittenValue ?? false;

        /// <summary>
        /// Top-level rows can always edit scrap. A nested row can edit it only when its parent is a
        /// Recipe and the row is not a fixed material.
        /// </summary>
        [JsonIgnore]
        public bool IsScrapValueReadOnly => IsNotTopLevel && (ParentFormulaTypedId.DomainTypeName != BestmixDomainType.Recipe.Name || IsFixedMaterial);

        public string Remark
        {
            get => _remark;
            set
            {
                if (string.Equals(_remark, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Trailing whitespace is removed before storing, so "mix  " is kept as "mix". The
                // equality check above runs on the untrimmed input.
                _remark = value?.TrimEnd();
                NotifyOfPropertyChange(() => Remark);
            }
        }

        /// <summary>
        /// Combines the material type's name with the material's domain key. Material types other
        /// than ingredient, recipe and product contribute an empty key.
        /// </summary>
        [JsonIgnore]
        public string AutomationId => AutomationIdHelper.GetAutomationIdForDataRow(MaterialType.Name, GetDomainKeyFromMaterial());

        [JsonIgnore]
        public double? VisualSwingMinimum
        {
            get => this._visualSwingMinimum;
            set
            {
                if (Equals(_visualSwingMinimum, value))
                {
                    return;
                }

                this._visualSwingMinimum = value;
                NotifyOfPropertyChange(() => VisualSwingMinimum);
            }
        }

        [JsonIgnore]
        public double? VisualSwingMaximum
        {
            get => this._visualSwingMaximum;
            set
            {
                if (Equals(_visualSwingMaximum, value))
                {
                    return;
                }

                this._visualSwingMaximum = value;
                NotifyOfPropertyChange(() => VisualSwingMaximum);
            }
        }

        private string GetDomainKeyFromMaterial()
        {
            if (!IsIngredient && !IsRecipe && !IsProduct)
            {
                return string.Empty;
            }

            // Material must implement IHasDomainKey for ingredient, recipe and product rows,
            // because the cast result is dereferenced without a check.
            return (Material as IHasDomainKey).DomainKey;
        }
        #endregion IDataErrorInfo
        
    }
}
