using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Row object for one material in a recipe tree. It can be filled through the parameterless
    /// JSON constructor, which only assigns properties, or through the full constructor followed by
    /// the fluent Set… calls. Identity is the pair Id plus MaterialTypeName. Serialized state is
    /// kept in plain fields, and enum-like values are stored by name and resolved when read.
    /// </summary>
    [SuppressMessage(category: "ReSharper", checkId: "ClassNeverInstantiated.Global", Justification = @"Will be instantiated through DI container")]
    public sealed class RecipeMultiblendFormulaDetailCompositionRow : OverwritableObjectWithListObjects, INorrorelErrorInfo, IHierarchical, IHasCustomRowColor
    {
        /// <summary>
        /// Absolute threshold used by HasCompositionValue: a percentage whose magnitude is below
        /// 0.000001 counts as no composition value, so tiny floating-point leftovers do not mark a
        /// row as in the composition.
        /// </summary>
        private const double _tol = 1e-6;

        #region Properties

        private int recipeNodeId;

        public int RecipeNodeId
        {
            get { return recipeNodeId; }
            set
            {
                if (recipeNodeId == value) return;
                recipeNodeId = value;
                NotifyOfPropertyChange(nameof(RecipeNodeId));
            }
        }

        private double? visualForecast;

        /// <summary>
        /// Multiplier in the last step of Consumption; while it is null, Consumption and every
        /// consumption diff are null as well.
        /// </summary>
        public double? VisualForecast
        {
            get { return visualForecast; }
            set
            {
                if (visualForecast == value) return;
                visualForecast = value;
                NotifyOfPropertyChange(nameof(Consumption));
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualForecast));
            }
        }

        private bool isPercentual;

        /// <summary>
        /// Chooses which amount Consumption uses: false takes the percentage amount divided by 100,
        /// and true takes the absolute main amount scaled by FactorVisualAmountAbsoluteMain.
        /// </summary>
        public bool IsPercentual
        {
            get { return isPercentual; }
            set
            {
                if (isPercentual == value) return;
                isPercentual = value;
                NotifyOfPropertyChange(nameof(Consumption));
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(IsPercentual));
            }
        }

        private double evaporationFactorMain;

        /// <summary>
        /// Used by Consumption only when IsPercentual is false and
        /// EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation is set; otherwise a
        /// factor of 1 is used in its place.
        /// </summary>
        public double EvaporationFactorMain
        {
            get { return evaporationFactorMain; }
            set
            {
                if (evaporationFactorMain == value) return;
                evaporationFactorMain = value;
                NotifyOfPropertyChange(nameof(Consumption));
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(EvaporationFactorMain));
            }
        }

        private double evaporationFactor;

        /// <summary>
        /// Used by Consumption only when IsPercentual is true. SetCompositionValue copies it from
        /// the parent's evaporation factor, or sets it to 1 when there is no composition value, so
        /// that branch then leaves the amount unscaled.
        /// </summary>
        public double EvaporationFactor
        {
            get { return evaporationFactor; }
            set
            {
                if (evaporationFactor == value) return;
                evaporationFactor = value;
                NotifyOfPropertyChange(nameof(Consumption));
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(EvaporationFactor));
            }
        }

        private double? factorVisualAmountAbsoluteMain;

        /// <summary>
        /// Scales VisualAmountAbsoluteMain into AmountAbsoluteMain; when it is null,
        /// AmountAbsoluteMain is null, and so is Consumption in the percentual branch.
        /// </summary>
        public double? FactorVisualAmountAbsoluteMain
        {
            get { return factorVisualAmountAbsoluteMain; }
            set
            {
                if (factorVisualAmountAbsoluteMain == value) return;
                factorVisualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(AmountAbsoluteMain));
                NotifyOfPropertyChange(nameof(Consumption));
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(FactorVisualAmountAbsoluteMain));
            }
        }

        /// <summary>
        /// Computed on every read and not serialized. Example with IsPercentual false:
        /// VisualAmountPercentageMain 25 gives 0.25; with the helper flag set and
        /// EvaporationFactorMain 1.1 that is 0.275, and with VisualForecast 1000 the result is 275.
        /// Example with IsPercentual true: VisualAmountAbsoluteMain 40 times factor 0.5 is 20;
        /// EvaporationFactor 1.2 makes 24, and a forecast of 10 gives 240.
        /// </summary>
        [JsonIgnore]
        public double? Consumption
        {
            get
            {
                double? usage;
                if (!IsPercentual)
                {
                    var amount = AmountPercentageMain;
                    // The helper flag is read on each get, so changing it changes later reads of
                    // Consumption, but no change notification is raised here when it flips.
                    var evaporationFactor = EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation ? EvaporationFactorMain : 1;
                    usage = amount == null ? (double?) null : amount.Value * evaporationFactor;
                }
                else
                {
                    var amount = AmountAbsoluteMain;
                    var evaporationFactor = EvaporationFactor;
                    usage = amount == null ? (double?) null : amount.Value * evaporationFactor;
                }

                // A missing amount and a missing forecast both give null rather than zero, so the
                // diffs built from Consumption stay null too.
                return usage != null && VisualForecast != null
                    ? usage.Value * VisualForecast.Value
                    : (double?) null;
            }
        }

        private double? previousSolutionConsumption;

        /// <summary>
        /// Filled by SetPreviousSolutionValues; it only feeds ConsumptionDiff.
        /// </summary>
        public double? PreviousSolutionConsumption
        {
            get { return previousSolutionConsumption; }
            set
            {
                if (previousSolutionConsumption == value) return;
                previousSolutionConsumption = value;
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(PreviousSolutionConsumption));
            }
        }

        /// <summary>
        /// Current minus previous consumption, for example 275 − 250 = 25. It is null when either
        /// side is null and is recomputed on every read.
        /// </summary>
        [JsonIgnore]
        public double? ConsumptionDiff
        {
            get
            {
                return Consumption != null && PreviousSolutionConsumption != null
                    ? Consumption.Value - PreviousSolutionConsumption.Value
                    : (double?) null;
            }
        }

        private bool activeProductFromMaster;

        /// <summary>
        /// Affects Image only for a product row that is not an enzyme, where it picks the
        /// active-product image over the plain product image.
        /// </summary>
        public bool ActiveProductFromMaster
        {
            get { return activeProductFromMaster; }
            set
            {
                if (activeProductFromMaster == value) return;
                activeProductFromMaster = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(ActiveProductFromMaster));
            }
        }

        private bool inProduction;

        public bool InProduction
        {
            get { return inProduction; }
            set
            {
                if (inProduction == value) return;
                inProduction = value;
                NotifyOfPropertyChange(nameof(InProduction));
            }
        }

        private bool isProductMaterial;

        public bool IsProductMaterial
        {
            get { return isProductMaterial; }
            set
            {
                if (isProductMaterial == value) return;
                isProductMaterial = value;
                NotifyOfPropertyChange(nameof(IsProductMaterial));
            }
        }

        private bool isProductOnlyMaterial;

        public bool IsProductOnlyMaterial
        {
            get { return isProductOnlyMaterial; }
            set
            {
                if (isProductOnlyMaterial == value) return;
                isProductOnlyMaterial = value;
                NotifyOfPropertyChange(nameof(IsProductOnlyMaterial));
            }
        }

        private bool isMainFixed;

        /// <summary>
        /// Every readonly flag below is built on IsReadonly, so changing either fixed flag has to
        /// notify all of them as well as itself.
        /// </summary>
        public bool IsMainFixed
        {
            get { return isMainFixed; }
            set
            {
                if (isMainFixed == value) return;
                isMainFixed = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
                NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
                NotifyOfPropertyChange(nameof(IsTypeReadOnly));
                NotifyOfPropertyChange(nameof(IsMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsMaximumReadonly));
                NotifyOfPropertyChange(nameof(IsRootMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsRootMaximumReadonly));
                NotifyOfPropertyChange(nameof(IsLowerLimitReadonly));
                NotifyOfPropertyChange(nameof(IsUpperLimitReadonly));
                NotifyOfPropertyChange(nameof(IsProductionMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsCapacityReadonly));
                NotifyOfPropertyChange(nameof(IsStepValueReadonly));
                NotifyOfPropertyChange(nameof(IsMainFixed));
            }
        }

        private bool isFixed;

        /// <summary>
        /// Same notification set as IsMainFixed, because IsReadonly is true when either flag is
        /// true.
        /// </summary>
        public bool IsFixed
        {
            get { return isFixed; }
            set
            {
                if (isFixed == value) return;
                isFixed = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
                NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
                NotifyOfPropertyChange(nameof(IsTypeReadOnly));
                NotifyOfPropertyChange(nameof(IsMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsMaximumReadonly));
                NotifyOfPropertyChange(nameof(IsRootMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsRootMaximumReadonly));
                NotifyOfPropertyChange(nameof(IsLowerLimitReadonly));
                NotifyOfPropertyChange(nameof(IsUpperLimitReadonly));
                NotifyOfPropertyChange(nameof(IsProductionMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsCapacityReadonly));
                NotifyOfPropertyChange(nameof(IsStepValueReadonly));
                NotifyOfPropertyChange(nameof(IsFixed));
            }
        }

        private bool isMainLevel;

        /// <summary>
        /// Set by SetCompositionValueWithConstraint before anything reads it. It also decides
        /// whether VisualAmountAbsolute and VisualAmountPercentage are filled and whether
        /// VisualRoundedWeightInSubRecipe is computed.
        /// </summary>
        public bool IsMainLevel
        {
            get { return isMainLevel; }
            set
            {
                if (isMainLevel == value) return;
                isMainLevel = value;
                NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
                NotifyOfPropertyChange(nameof(IsMainLevel));
            }
        }

        /// <summary>
        /// Editability rules: a fixed row is fully read-only, and an enzyme on inclusion rate also
        /// locks the minimum, the root minimum, both limits, the production minimum, the capacity
        /// and the step value, but not the maximum or the root maximum.
        /// </summary>
        public bool IsReadonly => IsMainFixed || IsFixed;
        /// <summary>
        /// The swing toggle is editable only on a non-fixed main-level row that has a swing minimum
        /// or maximum. A row with neither value stays locked even on the main level.
        /// </summary>
        public bool IsSwingActiveReadonly => IsReadonly || !IsMainLevel || !HasSwingConstraintValue;
        /// <summary>
        /// Any enzyme type locks the constraint type, while the other enzyme-dependent flags react
        /// only to the inclusion-rate enzyme type.
        /// </summary>
        public bool IsTypeReadOnly => IsEnzyme || IsReadonly;
        public bool IsMinimumReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsMaximumReadonly => IsReadonly;
        public bool IsRootMinimumReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsRootMaximumReadonly => IsReadonly;
        public bool IsLowerLimitReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsUpperLimitReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsProductionMinimumReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsCapacityReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsStepValueReadonly => IsReadonly || IsEnzymeOnInclusionRate;

        private bool availabilityEnabled;

        /// <summary>
        /// Changes how ActualAvailable is shown: with availability turned off, the disabled
        /// variants of the available and unavailable images are used, and an unavailable row gets
        /// the tooltip token for use by the optimization.
        /// </summary>
        public bool AvailabilityEnabled
        {
            get { return availabilityEnabled; }
            set
            {
                if (availabilityEnabled == value) return;
                availabilityEnabled = value;
                NotifyOfPropertyChange(nameof(AvailableImage));
                NotifyOfPropertyChange(nameof(StatusTooltip));
                NotifyOfPropertyChange(nameof(AvailabilityEnabled));
            }
        }

        private bool isFixedRecipe;

        /// <summary>
        /// IsFixedRecipe and IsManualRecipe only affect Image, and only when the row is neither an
        /// enzyme nor a product; fixed recipe is checked first.
        /// </summary>
        public bool IsFixedRecipe
        {
            get { return isFixedRecipe; }
            set
            {
                if (isFixedRecipe == value) return;
                isFixedRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsFixedRecipe));
            }
        }

        private bool isManualRecipe;

        public bool IsManualRecipe
        {
            get { return isManualRecipe; }
            set
            {
                if (isManualRecipe == value) return;
                isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
            }
        }

        #endregion

        #region Constructor and initialization

        /// <summary>
        /// Used by JSON deserialization; it leaves every field at its default and relies on the
        /// serializer to assign the properties.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendFormulaDetailCompositionRow()
        {
        }

        /// <summary>
        /// Builds a row from a material and its tree node. The material and the tree node are
        /// dereferenced, so both must be non-null. Product-only rows get forced flags and colors
        /// that override the matching arguments.
        /// </summary>
        public RecipeMultiblendFormulaDetailCompositionRow(IMaterial material, NorrorelTreeNode treeNode, int recipeNodeId,
            string customerOverlayDescription, NorrorelTypedId parentFormulaTypedId,
            double? visualForecast, bool isPercentual,
            double? factorVisualAmountAbsoluteMain, bool activeProductFromMaster, bool inProduction,
            bool isProductMaterial, bool isMainFixed, bool isFixed,
            double evaporationFactorMain, bool availabilityEnabled, bool isFixedRecipe, bool isManualRecipe, bool isProductOnly)
        {
            // Id and MaterialTypeName come first because SetMaterial reads MaterialTypeName to
            // work out IsIngredient and IsProduct; in the reverse order both would be computed
            // from a null type name.
            Id = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            RecipeNodeId = recipeNodeId;
            SetHierarchical(treeNode);
            SetMaterial(material, customerOverlayDescription);
            MaterialParentFormulaTypedId = parentFormulaTypedId;

            VisualForecast = visualForecast;
            IsPercentual = isPercentual;
            FactorVisualAmountAbsoluteMain = factorVisualAmountAbsoluteMain;
            // A product-only row is always a fixed product material: IsFixed true makes IsReadonly
            // true, so every constraint field is locked, and the activeProductFromMaster,
            // inProduction, isProductMaterial, isFixed, availabilityEnabled, isFixedRecipe and
            // isManualRecipe arguments are ignored.
            if (isProductOnly)
            {
                ActiveProductFromMaster = false;
                InProduction = false;
                IsProductMaterial = true;
                IsFixed = true;
                AvailabilityEnabled = false;
                IsFixedRecipe = false;
                IsManualRecipe = false;

                // Only product-only rows get a row color; other rows set both colors to null,
                // which clears any names held before.
                RowColor = BestmixColor.ProductOnlyMaterial;
                AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
            }
            else
            {
                ActiveProductFromMaster = activeProductFromMaster;
                InProduction = inProduction;
                IsProductMaterial = isProductMaterial;
                IsFixed = isFixed;
                AvailabilityEnabled = availabilityEnabled;
                IsFixedRecipe = isFixedRecipe;
                IsManualRecipe = isManualRecipe;

                // Assigning null goes through the RowColor setter, which stores a null name.
                RowColor = null;
                AlternateRowColor = null;
            }

            // These three are set the same way in both branches, so isMainFixed still takes effect
            // on product-only rows.
            IsMainFixed = isMainFixed;
            IsProductOnlyMaterial = isProductOnly;
            EvaporationFactorMain = evaporationFactorMain;
        }

        /// <summary>
        /// Applies the constraint and composition data in a fixed order. IsMainLevel is set first
        /// because SetCompositionValue reads it, and SetMaterialConstraint runs before
        /// SetCompositionValue because VisualAmountOnType is derived from ConstraintTypeName.
        /// Returns this for chaining.
        /// </summary>
        public RecipeMultiblendFormulaDetailCompositionRow SetCompositionValueWithConstraint(
            CompositionValue compositionValue, VisualAmountsMainNodeData visualAmountsMain, bool isMainLevel,
            MaterialConstraint materialConstraint, MainMaterialConstraint mainMaterialConstraint,
            string constraintTypeFilterToken, bool? available)
        {
            IsMainLevel = isMainLevel;
            SetMaterialConstraint(materialConstraint, mainMaterialConstraint, constraintTypeFilterToken, available);
            SetCompositionValue(compositionValue, visualAmountsMain);
            return this;
        }

        /// <summary>
        /// Stores the weight this row has inside its sub-recipe; call it after the composition
        /// values are set, since the calculation reads VisualAmountPercentage and
        /// VisualRoundedWeight.
        /// </summary>
        public RecipeMultiblendFormulaDetailCompositionRow SetVisualRoundedWeightInSubRecipe(
            double? parentBatchWeight, double? ownBatchWeight,
            double? ownMembersRoundedWeightSum)
        {
            VisualRoundedWeightInSubRecipe =
                CalculateVisualRoundedWeightInSubRecipe(parentBatchWeight, ownBatchWeight, ownMembersRoundedWeightSum);
            return this;
        }

        /// <summary>
        /// Example: VisualAmountPercentage 20 and a parent batch weight of 500 give 20 × 500 / 100
        /// = 100. Without a parent weight, a recipe-base row falls back to its own batch weight,
        /// then to the sum of its members' rounded weights, then to its own VisualRoundedWeight.
        /// </summary>
        private double? CalculateVisualRoundedWeightInSubRecipe(double? parentBatchWeight, double? ownBatchWeight,
            double? ownMembersRoundedWeightSum)
        {
            // Main-level rows are not inside a sub-recipe, so they always get null here.
            if (IsMainLevel) return null;

            // The percentage path applies to any non-main row, recipe base or not, as long as both
            // values are present.
            if (parentBatchWeight != null && VisualAmountPercentage != null)
                return VisualAmountPercentage * parentBatchWeight / 100;

            if (IsRecipeBase)
            {
                if (ownBatchWeight != null) return ownBatchWeight;
                if (ownMembersRoundedWeightSum != null) return ownMembersRoundedWeightSum;
                return VisualRoundedWeight;
            }

            // A non-main row that is not a recipe base and has no parent batch weight or
            // percentage gets null.
            return null;
        }

        /// <summary>
        /// Copies swing settings only when the isMainLevel argument is true and a constraint is
        /// given; in any other case the existing swing values stay unchanged. This reads the
        /// argument, not the IsMainLevel property.
        /// </summary>
        public RecipeMultiblendFormulaDetailCompositionRow SetMaterialSwingConstraint(
            SwingMaterialConstraint materialSwingConstraint, double? factorVisualSwingConstraint, bool isMainLevel)
        {
            if (isMainLevel && materialSwingConstraint != null)
            {
                SwingActive = materialSwingConstraint.Active;
                // Example: Minimum 2 and factor 100 give 200. A null factor makes both limits
                // null, which makes HasSwingConstraintValue false and locks the swing toggle.
                VisualSwingMinimum = materialSwingConstraint.Minimum * factorVisualSwingConstraint;
                VisualSwingMaximum = materialSwingConstraint.Maximum * factorVisualSwingConstraint;
            }

            return this;
        }

        #endregion

        #region Domain properties

        private int id;

        /// <summary>
        /// First part of the row's key; changes also notify MaterialTypedId, which is built from Id
        /// and MaterialTypeName.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get { return id; }
            set
            {
                if (id == value) return;
                id = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string materialTypeName;

        /// <summary>
        /// Second part of the row's key. It drives MaterialType, MaterialTypedId, IsRecipeBase and
        /// the fallback Image, so all of those are notified when it changes.
        /// </summary>
        [DomainKeyField(2)]
        [RequiredField]
        [ProtectedField]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set
            {
                // Ordinal comparison, so a change in letter case counts as a change and raises
                // notifications.
                if (String.Equals(materialTypeName, value, StringComparison.Ordinal)) return;
                materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(IsRecipeBase));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Resolved from the name on every read.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// Copies display data from the material. Site, customer, version and status are filled
        /// only when the material implements the matching interface, and are otherwise null.
        /// </summary>
        private void SetMaterial(IMaterial material, string customerOverlayDescription)
        {
            Code = material.Code;
            // A non-null customer overlay description replaces the material's own description.
            Description = customerOverlayDescription ?? material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText;
            Site = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            Customer = (material as IHasCustomer)?.Customer?.DescriptionOrNoDescription;
            Version = ((material as IHasVersion)?.DisplayVersion);
            Status = (material as IHasStatus)?.Status?.DescriptionOrNoDescription;
            // Type flags are taken from MaterialTypeName, so the caller has to set that name
            // before calling this.
            IsIngredient = DomainTypeHelper.IsIngredient(MaterialTypeName);
            IsProduct = DomainTypeHelper.IsProduct(MaterialTypeName);
        }

        private string code;
        public string Code
        {
            get { return code; }
            set
            {
                if (String.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (String.Equals(description, value, StringComparison.Ordinal)) return;
                description = value;
                NotifyOfPropertyChange(nameof(Description));
            }
        }

        private string extendedDescription;
        public string ExtendedDescription
        {
            get { return extendedDescription; }
            set
            {
                if (String.Equals(extendedDescription, value, StringComparison.Ordinal)) return;
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        private string site;
        public string Site
        {
            get { return site; }
            set
            {
                if (String.Equals(site, value, StringComparison.Ordinal)) return;
                site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }

        private string customer;
        public string Customer
        {
            get { return customer; }
            set
            {
                if (String.Equals(customer, value, StringComparison.Ordinal)) return;
                customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        private int? version;
        public int? Version
        {
            get { return version; }
            set
            {
                if (version == value) return;
                version = value;
                NotifyOfPropertyChange(nameof(Version));
            }
        }

        private string status;
        public string Status
        {
            get { return status; }
            set
            {
                if (String.Equals(status, value, StringComparison.Ordinal)) return;
                status = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        private bool isIngredient;
        public bool IsIngredient
        {
            get { return isIngredient; }
            set
            {
                if (isIngredient == value) return;
                isIngredient = value;
                NotifyOfPropertyChange(nameof(IsIngredient));
            }
        }

        private bool isProduct;
        public bool IsProduct
        {
            get { return isProduct; }
            set
            {
                if (isProduct == value) return;
                isProduct = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsProduct));
            }
        }

        /// <summary>
        /// Used by CalculateVisualRoundedWeightInSubRecipe to decide whether the fallback weights
        /// apply.
        /// </summary>
        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

        /// <summary>
        /// Image priority: enzyme first, then product (active or plain), then fixed recipe, then
        /// manual recipe, and finally the image of the material type. An enzyme row that is also a
        /// product therefore shows the enzyme image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image =>
            IsEnzyme ? BestmixImage.Enzyme :
                IsProduct ? ActiveProductFromMaster ? BestmixImage.ActiveProduct : BestmixImage.Product :
                    IsFixedRecipe ? BestmixImage.FixedRecipe :
                        IsManualRecipe ? BestmixImage.RecipeManual :
                            MaterialType.Image;

        private NorrorelTypedId materialParentFormulaTypedId;

        public NorrorelTypedId MaterialParentFormulaTypedId
        {
            get { return materialParentFormulaTypedId; }
            set
            {
                if (materialParentFormulaTypedId == value) return;
                materialParentFormulaTypedId = value;
                NotifyOfPropertyChange(nameof(MaterialParentFormulaTypedId));
            }
        }

        #endregion

        #region Hierarchical properties

        /// <summary>
        /// Copies the node id, parent id and sibling position from the tree node; a null
        /// ParentNodeId makes the row a root in the hierarchy.
        /// </summary>
        private void SetHierarchical(NorrorelTreeNode treeNode)
        {
            HierarchicalId = treeNode.NodeId;
            ParentId = treeNode.ParentNodeId;
            SiblingPosition = treeNode.SiblingPosition;
        }

        private int hierarchicalId;

        public int HierarchicalId
        {
            get { return this.hierarchicalId; }
            set
            {
                if (this.hierarchicalId == value) return;
                this.hierarchicalId = value;
                NotifyOfPropertyChange(nameof(HierarchicalId));
            }
        }

        private int? parentId;

        public int? ParentId
        {
            get { return this.parentId; }
            set
            {
                if (this.parentId == value) return;
                this.parentId = value;
                NotifyOfPropertyChange(nameof(ParentId));
            }
        }

        private int siblingPosition;

        public int SiblingPosition
        {
            get { return this.siblingPosition; }
            set
            {
                if (this.siblingPosition == value) return;
                this.siblingPosition = value;
                NotifyOfPropertyChange(nameof(SiblingPosition));
            }
        }

        #endregion

        #region Material constraint

        /// <summary>
        /// Fills constraint fields. Bounds and the constraint type come from the main constraint
        /// when there is one, and otherwise from the row's own constraint; enzyme, usage,
        /// production, step and cost values always come from the row's own constraint.
        /// Product-material rows have no constraint type and no bounds.
        /// </summary>
        private void SetMaterialConstraint(MaterialConstraint materialConstraint,
            MainMaterialConstraint mainMaterialConstraint, string constraintTypeFilterToken, bool? available)
        {
            // Without a row constraint, no bounds or cost values are assigned, so any values
            // already on the row stay as they were.
            if (materialConstraint == null)
            {
                // Rows that are not product materials default to the Amount type when there is no
                // constraint, and to AmountRecipe when a constraint exists but gives no type name.
                ConstraintTypeName = IsProductMaterial ? null : BestmixFormulaMaterialConstraintType.Amount.Name;
                EnzymeTypeName = EnzymeType.None.Name;
                // Use is only ever switched on here; a row that is not in production keeps its
                // current Use value.
                if (InProduction) Use = true;
            }
            else
            {
                // Both constraint kinds are read through IHasMaterialConstraint, so the bounds
                // code below works with either source.
                var mainConstraint = mainMaterialConstraint ?? (IHasMaterialConstraint) materialConstraint;

                ConstraintTypeName = IsProductMaterial
                    ? null
                    : mainConstraint.ConstraintTypeName ?? BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
                VisualMinimum = IsProductMaterial ? null : mainConstraint.VisualMinimum;
                VisualMaximum = IsProductMaterial ? null : mainConstraint.VisualMaximum;
                VisualLowerLimit = IsProductMaterial ? null : mainConstraint.VisualLowerLimit;
                VisualUpperLimit = IsProductMaterial ? null : mainConstraint.VisualUpperLimit;
                VisualRootMinimum = IsProductMaterial ? null : mainConstraint.VisualRootMinimum;
                VisualRootMaximum = IsProductMaterial ? null : mainConstraint.VisualRootMaximum;

                // These fields are read from materialConstraint even when a main constraint
                // exists.
                EnzymeTypeName = materialConstraint.EnzymeTypeName;
                IsFloater = materialConstraint.IsFloater;
                Use = materialConstraint.Use;
                VisualProductionMinimum = materialConstraint.VisualProductionMinimum;
                VisualCapacity = materialConstraint.VisualCapacity;
                ProductionMinimumFromMaterialInfo = materialConstraint.ProductionMinimumFromMaterialInfo;
                CapacityFromMaterialInfo = materialConstraint.CapacityFromMaterialInfo;
                ProductionMinimumFromProductionParameters = materialConstraint.ProductionMinimumFromProductionParameters;
                CapacityFromProductionParameters = materialConstraint.CapacityFromProductionParameters;
                VisualStepValue = materialConstraint.VisualStepValue;
                StepValueFromMaterialInfo = materialConstraint.StepValueFromMaterialInfo;
                StepValueFromProductionParameters = materialConstraint.StepValueFromProductionParameters;
                StepValueFromLoadingSheet = materialConstraint.StepValueFromLoadingSheet;
                // The cost fields are copied under different names: VisualCostUnit goes to
                // VisualCostPerUnit, and VisualCostFrom and VisualCostTill go to VisualFrom and
                // VisualTill.
                VisualCostPerUnit = materialConstraint.VisualCostUnit;
                VisualStdCostPerUnit = materialConstraint.VisualStdCostPerUnit;
                VisualFrom = materialConstraint.VisualCostFrom;
                VisualTill = materialConstraint.VisualCostTill;
            }

            // These three are set whether or not a constraint was given; a null available hides
            // the availability image and tooltip.
            ActualAvailable = available;
            HasMainMaterialConstraint = mainMaterialConstraint != null;
            PossibleConstraintTypesFilterValue = constraintTypeFilterToken;
        }

        private string constraintTypeName;

        /// <summary>
        /// Stored form of ConstraintType. Setting it directly does not update
        /// PreviousConstraintTypeName; only the ConstraintType setter records the previous name.
        /// </summary>
        public string ConstraintTypeName
        {
            get { return constraintTypeName; }
            set
            {
                if (String.Equals(constraintTypeName, value, StringComparison.Ordinal)) return;
                constraintTypeName = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }

        private string previousConstraintTypeName;

        public string PreviousConstraintTypeName
        {
            get { return previousConstraintTypeName; }
            set
            {
                if (String.Equals(previousConstraintTypeName, value, StringComparison.Ordinal)) return;
                previousConstraintTypeName = value;
                NotifyOfPropertyChange(nameof(PreviousConstraintTypeName));
            }
        }

        /// <summary>
        /// Typed view over ConstraintTypeName, resolved on every read. Assigning a different value
        /// first saves the current name in PreviousConstraintTypeName; assigning null stores a null
        /// name.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            get { return BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName); }
            set
            {
                if (Equals(ConstraintType, value)) return;
                PreviousConstraintTypeName = ConstraintTypeName;
                ConstraintTypeName = value?.Name;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintType));
            }
        }

        /// <summary>
        /// Display value looked up from the translated-enum tracker using TranslatedEnumKey and the
        /// current type name. Assigning it goes through ConstraintType, so the previous type name
        /// is recorded in that case too.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TranslatedConstraintType
        {
            get
            {
                return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey,
                    ConstraintType?.Name);
            }
            set
            {
                if (Equals(TranslatedConstraintType, value)) return;
                ConstraintType = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            }
        }

        private string translatedEnumKey;

        /// <summary>
        /// Selects which translation set TranslatedConstraintType uses, so changing it notifies
        /// that property.
        /// </summary>
        public string TranslatedEnumKey
        {
            get { return translatedEnumKey; }
            set
            {
                if (String.Equals(translatedEnumKey, value, StringComparison.Ordinal)) return;
                translatedEnumKey = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        private bool hasMainMaterialConstraint;

        public bool HasMainMaterialConstraint
        {
            get { return hasMainMaterialConstraint; }
            set
            {
                if (hasMainMaterialConstraint == value) return;
                hasMainMaterialConstraint = value;
                NotifyOfPropertyChange(nameof(HasMainMaterialConstraint));
            }
        }

        private string possibleConstraintTypesFilterValue;

        public string PossibleConstraintTypesFilterValue
        {
            get { return possibleConstraintTypesFilterValue; }
            set
            {
                if (String.Equals(possibleConstraintTypesFilterValue, value, StringComparison.Ordinal)) return;
                possibleConstraintTypesFilterValue = value;
                NotifyOfPropertyChange(nameof(PossibleConstraintTypesFilterValue));
            }
        }

        private string enzymeTypeName;

        /// <summary>
        /// Every enzyme-based flag and Image depend on this name, so a change notifies all of them.
        /// </summary>
        public string EnzymeTypeName
        {
            // Reads return "Unknown" when no name was stored, but the setter compares against the
            // raw field, so assigning "Unknown" to an empty row still counts as a change.
            get { return enzymeTypeName ?? "Unknown"; }
            set
            {
                if (String.Equals(enzymeTypeName, value, StringComparison.Ordinal)) return;
                enzymeTypeName = value;
                NotifyOfPropertyChange(nameof(EnzymeType));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(IsTypeReadOnly));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsEnzymeOnInclusionRate));
                NotifyOfPropertyChange(nameof(IsMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsRootMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsLowerLimitReadonly));
                NotifyOfPropertyChange(nameof(IsUpperLimitReadonly));
                NotifyOfPropertyChange(nameof(IsProductionMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsCapacityReadonly));
                NotifyOfPropertyChange(nameof(IsStepValueReadonly));
                NotifyOfPropertyChange(nameof(EnzymeTypeName));
            }
        }

        [JsonIgnore]
        public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);

        /// <summary>
        /// IsEnzyme covers any enzyme type; IsEnzymeOnInclusionRate tests only the inclusion-rate
        /// type and drives most of the readonly flags.
        /// </summary>
        [JsonIgnore]
        public bool IsEnzyme => EnzymeType.IsEnzyme(EnzymeType);

        [JsonIgnore]
        public bool IsEnzymeOnInclusionRate => EnzymeType.IsEnzymeOnInclusionRate(EnzymeType);

        private bool isFloater;

        public bool IsFloater
        {
            get { return isFloater; }
            set
            {
                if (isFloater == value) return;
                isFloater = value;
                NotifyOfPropertyChange(nameof(IsFloater));
            }
        }

        /// <summary>
        /// Three states: null means no availability is shown, true is available and false is
        /// unavailable.
        /// </summary>
        private bool? actualAvailable;

        public bool? ActualAvailable
        {
            get { return actualAvailable; }
            set
            {
                if (actualAvailable == value) return;
                actualAvailable = value;
                NotifyOfPropertyChange(nameof(AvailableImage));
                NotifyOfPropertyChange(nameof(StatusTooltip));
                NotifyOfPropertyChange(nameof(ActualAvailable));
            }
        }

        /// <summary>
        /// Null shows no image. With availability turned off, the disabled available or unavailable
        /// images are used; with it turned on, the Ok or Cancel images are used.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage AvailableImage =>
            ActualAvailable == null
                ? NorrorelImage.None
                : !AvailabilityEnabled
                    ? (ActualAvailable.Value)
                        ? BestmixImage.AvailableDisabled
                        : BestmixImage.UnAvailableDisabled
                    : (ActualAvailable.Value)
                        ? NorrorelImage.Ok
                        : NorrorelImage.Cancel;

        /// <summary>
        /// Null gives the empty token and true gives Field_Available. False gives Field_UnAvailable
        /// when availability is turned on, and the token for use by the optimization when it is
        /// turned off.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken StatusTooltip =>
            ActualAvailable == null
                ? NorrorelTranslateToken.Empty
                : ActualAvailable.Value
                    ? BestmixToken.Field_Available
                    : AvailabilityEnabled
                        ? BestmixToken.Field_UnAvailable
                        : BestmixToken.Field_UnAvailable_UsedByOptimization;

        private bool use;

        public bool Use
        {
            get { return use; }
            set
            {
                if (use == value) return;
                use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }

        private double? visualMinimum;

        public double? VisualMinimum
        {
            get { return visualMinimum; }
            set
            {
                visualMinimum = value;
                NotifyOfPropertyChange(nameof(VisualMinimum));
            }
        }

        private double? visualMaximum;

        public double? VisualMaximum
        {
            get { return visualMaximum; }
            set
            {
                visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        private double? visualRootMinimum;

        public double? VisualRootMinimum
        {
            get { return visualRootMinimum; }
            set
            {
                visualRootMinimum = value;
                NotifyOfPropertyChange(nameof(VisualRootMinimum));
            }
        }

        private double? visualRootMaximum;

        public double? VisualRootMaximum
        {
            get { return visualRootMaximum; }
            set
            {
                visualRootMaximum = value;
                NotifyOfPropertyChange(nameof(VisualRootMaximum));
            }
        }

        private double? visualLowerLimit;

        public double? VisualLowerLimit
        {
            get { return visualLowerLimit; }
            set
            {
                visualLowerLimit = value;
                NotifyOfPropertyChange(nameof(VisualLowerLimit));
            }
        }

        private double? visualUpperLimit;

        public double? VisualUpperLimit
        {
            get { return visualUpperLimit; }
            set
            {
                visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        private bool swingActive;

        public bool SwingActive
        {
            get { return swingActive; }
            set
            {
                if (swingActive == value) return;
                swingActive = value;
                NotifyOfPropertyChange(nameof(SwingActive));
            }
        }

        private double? visualSwingMinimum;

        /// <summary>
        /// Either swing limit decides HasSwingConstraintValue, so each change also notifies
        /// IsSwingActiveReadonly.
        /// </summary>
        public double? VisualSwingMinimum
        {
            get { return visualSwingMinimum; }
            set
            {
                if (visualSwingMinimum == value) return;
                visualSwingMinimum = value;
                NotifyOfPropertyChange(nameof(HasSwingConstraintValue));
                NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
                NotifyOfPropertyChange(nameof(VisualSwingMinimum));
            }
        }

        private double? visualSwingMaximum;

        public double? VisualSwingMaximum
        {
            get { return visualSwingMaximum; }
            set
            {
                if (visualSwingMaximum == value) return;
                visualSwingMaximum = value;
                NotifyOfPropertyChange(nameof(HasSwingConstraintValue));
                NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
                NotifyOfPropertyChange(nameof(VisualSwingMaximum));
            }
        }

        /// <summary>
        /// True when at least one swing limit is set; a value of 0 still counts as set.
        /// </summary>
        public bool HasSwingConstraintValue => VisualSwingMinimum.HasValue || VisualSwingMaximum.HasValue;

        private double? visualProductionMinimum;

        public double? VisualProductionMinimum
        {
            get { return visualProductionMinimum; }
            set
            {
                if (visualProductionMinimum == value) return;
                visualProductionMinimum = value;
                NotifyOfPropertyChange(nameof(VisualProductionMinimum));
            }
        }

        private double? visualCapacity;

        public double? VisualCapacity
        {
            get { return visualCapacity; }
            set
            {
                if (visualCapacity == value) return;
                visualCapacity = value;
                NotifyOfPropertyChange(nameof(VisualCapacity));
            }
        }

        /// <summary>
        /// This and the similar FromMaterialInfo, FromProductionParameters and FromLoadingSheet
        /// flags are copied from the row constraint and feed no derived property in this class.
        /// </summary>
        private bool productionMinimumFromMaterialInfo;

        public bool ProductionMinimumFromMaterialInfo
        {
            get { return productionMinimumFromMaterialInfo; }
            set
            {
                if (productionMinimumFromMaterialInfo == value) return;
                productionMinimumFromMaterialInfo = value;
                NotifyOfPropertyChange(nameof(ProductionMinimumFromMaterialInfo));
            }
        }

        private bool capacityFromMaterialInfo;

        public bool CapacityFromMaterialInfo
        {
            get { return capacityFromMaterialInfo; }
            set
            {
                if (capacityFromMaterialInfo == value) return;
                capacityFromMaterialInfo = value;
                NotifyOfPropertyChange(nameof(CapacityFromMaterialInfo));
            }
        }

        private bool productionMinimumFromProductionParameters;

        public bool ProductionMinimumFromProductionParameters
        {
            get { return productionMinimumFromProductionParameters; }
            set
            {
                if (productionMinimumFromProductionParameters == value) return;
                productionMinimumFromProductionParameters = value;
                NotifyOfPropertyChange(nameof(ProductionMinimumFromProductionParameters));
            }
        }

        private bool capacityFromProductionParameters;

        public bool CapacityFromProductionParameters
        {
            get { return capacityFromProductionParameters; }
            set
            {
                if (capacityFromProductionParameters == value) return;
                capacityFromProductionParameters = value;
                NotifyOfPropertyChange(nameof(CapacityFromProductionParameters));
            }
        }

        private double? visualStepValue;

        public double? VisualStepValue
        {
            get { return visualStepValue; }
            set
            {
                if (visualStepValue == value) return;
                visualStepValue = value;
                NotifyOfPropertyChange(nameof(VisualStepValue));
            }
        }

        private bool stepValueFromMaterialInfo;

        public bool StepValueFromMaterialInfo
        {
            get { return stepValueFromMaterialInfo; }
            set
            {
                if (stepValueFromMaterialInfo == value) return;
                stepValueFromMaterialInfo = value;
                NotifyOfPropertyChange(nameof(StepValueFromMaterialInfo));
            }
        }

        private bool stepValueFromProductionParameters;

        public bool StepValueFromProductionParameters
        {
            get { return stepValueFromProductionParameters; }
            set
            {
                if (stepValueFromProductionParameters == value) return;
                stepValueFromProductionParameters = value;
                NotifyOfPropertyChange(nameof(StepValueFromProductionParameters));
            }
        }

        private bool stepValueFromLoadingSheet;

        public bool StepValueFromLoadingSheet
        {
            get { return stepValueFromLoadingSheet; }
            set
            {
                if (stepValueFromLoadingSheet == value) return;
                stepValueFromLoadingSheet = value;
                NotifyOfPropertyChange(nameof(StepValueFromLoadingSheet));
            }
        }

        private double? visualCostPerUnit;

        public double? VisualCostPerUnit
        {
            get { return visualCostPerUnit; }
            set
            {
                if (visualCostPerUnit == value) return;
                visualCostPerUnit = value;
                NotifyOfPropertyChange(nameof(VisualCostPerUnit));
            }
        }

        private double? visualStdCostPerUnit;

        public double? VisualStdCostPerUnit
        {
            get { return visualStdCostPerUnit; }
            set
            {
                if (visualStdCostPerUnit == value) return;
                visualStdCostPerUnit = value;
                NotifyOfPropertyChange(nameof(VisualStdCostPerUnit));
            }
        }

        private double? visualFrom;

        public double? VisualFrom
        {
            get { return visualFrom; }
            set
            {
                if (visualFrom == value) return;
                visualFrom = value;
                NotifyOfPropertyChange(nameof(VisualFrom));
            }
        }

        private double? visualTill;

        public double? VisualTill
        {
            get { return visualTill; }
            set
            {
                if (visualTill == value) return;
                visualTill = value;
                NotifyOfPropertyChange(nameof(VisualTill));
            }
        }

        #endregion

        #region Composition value

        /// <summary>
        /// Fills the amounts. Main amounts and the evaporation factor come from visualAmountsMain,
        /// while row-level amounts, the rounded weight, the amount base, the analysis overlay ids
        /// and AlwaysShow come from compositionValue.
        /// </summary>
        private void SetCompositionValue(CompositionValue compositionValue,
            VisualAmountsMainNodeData visualAmountsMain)
        {
            if (compositionValue == null)
            {
                // A row without a composition value gets zero main amounts, the percentage amount
                // base and a neutral evaporation factor of 1. Its other amount fields are left as
                // they were, and visualAmountsMain is not read.
                VisualAmountAbsoluteMain = 0;
                VisualAmountPercentageMain = 0;
                AmountBaseName = BestmixAmountBase.Percentage.Name;
                EvaporationFactor = 1;
                return;
            }

            // visualAmountsMain is dereferenced from here on, so it must be non-null whenever
            // compositionValue is non-null.
            VisualAmountAbsoluteMain = visualAmountsMain.VisualAmountAbsoluteMain;
            EvaporationFactor = visualAmountsMain.EvaporationFactorParent;

            VisualAmountPercentageMain = visualAmountsMain.VisualAmountPercentageMain;

            // Row-level amounts exist only below the main level; main-level rows clear them to
            // null.
            VisualAmountAbsolute = IsMainLevel ? (double?) null : compositionValue.VisualAmountAbsoluteFE;
            VisualAmountPercentage = IsMainLevel ? (double?) null : compositionValue.VisualAmountPercentageFE;
            // Derived from ConstraintTypeName, which SetMaterialConstraint has already filled; NaN
            // or infinite results become null.
            VisualAmountOnType =
                ValidateVisualValue(MaterialTreeVisualAmountOnTypeHelper.VisualAmountOnType(ConstraintTypeName,
                    compositionValue, visualAmountsMain));
            VisualRoundedWeight = ValidateVisualValue(compositionValue.VisualRoundedWeight);

            // A missing amount base falls back to percentage, the same default used when there is
            // no composition value.
            AmountBaseName = compositionValue.AmountBaseName ?? BestmixAmountBase.Percentage.Name;
            IngredientAnalysisCustomerId = compositionValue.IngredientAnalysisCustomerId;
            IngredientAnalysisSiteId = compositionValue.IngredientAnalysisSiteId;
            AlwaysShow = compositionValue.AlwaysShow;
        }

        /// <summary>
        /// Leaves all previous-solution values unchanged when no previous solution is given. The
        /// three values feed ConsumptionDiff and the two main-amount diffs.
        /// </summary>
        public RecipeMultiblendFormulaDetailCompositionRow SetPreviousSolutionValues(
            PreviousSolutionFormulaComposition? previousSolutionValues)
        {
            if (previousSolutionValues != null)
            {
                PreviousSolutionConsumption = previousSolutionValues.Value.VisualConsumption;
                VisualPreviousSolutionAmountAbsoluteMain = previousSolutionValues.Value.VisualAmountAbsoluteMain;
                VisualPreviousSolutionAmountPercentageMain = previousSolutionValues.Value.VisualAmountPercentageMain;
            }

            return this;
        }


        /// <summary>
        /// Turns NaN and both infinities into null so they are shown as missing rather than as
        /// numbers; for example, positive infinity returns null and 3.5 returns 3.5.
        /// </summary>
        private static double? ValidateVisualValue(double? visualValue)
        {
            if (visualValue != null && (double.IsNaN(visualValue.Value) || double.IsInfinity(visualValue.Value)))
                visualValue = null;
            return visualValue;
        }

        /// <summary>
        /// Example: VisualAmountAbsoluteMain 40 and factor 0.5 give 20; if either is null the
        /// result is null.
        /// </summary>
        private double? AmountAbsoluteMain =>
            VisualAmountAbsoluteMain != null && FactorVisualAmountAbsoluteMain != null
                ? VisualAmountAbsoluteMain * FactorVisualAmountAbsoluteMain
                : (double?) null;

        /// <summary>
        /// Converts a percentage to a fraction, for example 25 to 0.25.
        /// </summary>
        private double? AmountPercentageMain =>
            VisualAmountPercentageMain != null ? VisualAmountPercentageMain.Value / 100.0 : (double?) null;

        private double? visualAmountAbsoluteMain;

        /// <summary>
        /// Feeds AmountAbsoluteMain, Consumption, both consumption diffs and the absolute main
        /// diff, so all of them are notified. The linked-product absolute diff is a stored value
        /// and is not updated.
        /// </summary>
        public double? VisualAmountAbsoluteMain
        {
            get { return visualAmountAbsoluteMain; }
            set
            {
                if (visualAmountAbsoluteMain == value) return;
                visualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(AmountAbsoluteMain));
                NotifyOfPropertyChange(nameof(Consumption));
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDiff));
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMain));
            }
        }

        private double? visualPreviousSolutionAmountAbsoluteMain;

        public double? VisualPreviousSolutionAmountAbsoluteMain
        {
            get { return visualPreviousSolutionAmountAbsoluteMain; }
            set
            {
                if (visualPreviousSolutionAmountAbsoluteMain == value) return;
                visualPreviousSolutionAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteMainDiff));
                NotifyOfPropertyChange(nameof(VisualPreviousSolutionAmountAbsoluteMain));
            }
        }

        /// <summary>
        /// Example: 40 now and 35 in the previous solution give 5; null when either side is
        /// missing.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountAbsoluteMainDiff =>
            VisualAmountAbsoluteMain != null && VisualPreviousSolutionAmountAbsoluteMain != null
                ? VisualAmountAbsoluteMain.Value - VisualPreviousSolutionAmountAbsoluteMain.Value
                : (double?) null;

        private double? visualAmountPercentageMain;

        /// <summary>
        /// Besides the consumption chain, this value decides HasCompositionValue, and through it
        /// InComposition and Rejected.
        /// </summary>
        public double? VisualAmountPercentageMain
        {
            get { return visualAmountPercentageMain; }
            set
            {
                if (visualAmountPercentageMain == value) return;
                visualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(AmountPercentageMain));
                NotifyOfPropertyChange(nameof(Consumption));
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDiff));
                NotifyOfPropertyChange(nameof(HasCompositionValue));
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMain));
            }
        }

        private double? visualPreviousSolutionAmountPercentageMain;

        public double? VisualPreviousSolutionAmountPercentageMain
        {
            get { return visualPreviousSolutionAmountPercentageMain; }
            set
            {
                if (visualPreviousSolutionAmountPercentageMain == value) return;
                visualPreviousSolutionAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageMainDiff));
                NotifyOfPropertyChange(nameof(VisualPreviousSolutionAmountPercentageMain));
            }
        }

        /// <summary>
        /// Same rule as the absolute diff, applied to the main percentages.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountPercentageMainDiff =>
            VisualAmountPercentageMain != null && VisualPreviousSolutionAmountPercentageMain != null
                ? VisualAmountPercentageMain.Value - VisualPreviousSolutionAmountPercentageMain.Value
                : (double?) null;

        private double? visualAmountAbsolute;

        public double? VisualAmountAbsolute
        {
            get { return visualAmountAbsolute; }
            set
            {
                if (visualAmountAbsolute == value) return;
                visualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsolute));
            }
        }

        private double? visualAmountPercentage;

        public double? VisualAmountPercentage
        {
            get { return visualAmountPercentage; }
            set
            {
                if (visualAmountPercentage == value) return;
                visualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
            }
        }

        private double? visualAmountOnType;

        /// <summary>
        /// Assigned only through ValidateVisualValue in SetCompositionValue, so it never holds NaN
        /// or infinity from that path.
        /// </summary>
        public double? VisualAmountOnType
        {
            get { return visualAmountOnType; }
            set
            {
                visualAmountOnType = value;
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
            }
        }

        private double? visualRoundedWeight;

        public double? VisualRoundedWeight
        {
            get { return visualRoundedWeight; }
            set
            {
                if (visualRoundedWeight == value) return;
                visualRoundedWeight = value;
                NotifyOfPropertyChange(nameof(VisualRoundedWeightInMainRecipe));
                NotifyOfPropertyChange(nameof(VisualRoundedWeight));
            }
        }

        /// <summary>
        /// The main-recipe weight is the rounded weight itself, which is why VisualRoundedWeight
        /// notifies this property.
        /// </summary>
        [JsonIgnore]
        public double? VisualRoundedWeightInMainRecipe => VisualRoundedWeight;

        private double? visualRoundedWeightInSubRecipe;

        public double? VisualRoundedWeightInSubRecipe
        {
            get { return visualRoundedWeightInSubRecipe; }
            set
            {
                if (visualRoundedWeightInSubRecipe == value) return;
                visualRoundedWeightInSubRecipe = value;
                NotifyOfPropertyChange(nameof(VisualRoundedWeightInSubRecipe));
            }
        }

        /// <summary>
        /// The name stored for AmountBase, which is resolved on every read.
        /// </summary>
        private string amountBaseName;

        public string AmountBaseName
        {
            get { return amountBaseName; }
            set
            {
                if (String.Equals(amountBaseName, value, StringComparison.Ordinal)) return;
                amountBaseName = value;
                NotifyOfPropertyChange(nameof(AmountBase));
                NotifyOfPropertyChange(nameof(AmountBaseName));
            }
        }

        [JsonIgnore]
        public BestmixAmountBase AmountBase => BestmixAmountBase.GetByName(AmountBaseName);

        /// <summary>
        /// The customer overlay takes priority over the site overlay when both ids are set.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage OverlayImage =>
            IngredientAnalysisCustomerId != null ? BestmixImage.Customer :
                IngredientAnalysisSiteId != null ? BestmixImage.Site :
                    NorrorelImage.None;

        private int? ingredientAnalysisSiteId;

        /// <summary>
        /// Serialized under a short JSON name, so renaming the property does not change the stored
        /// JSON, but changing the attribute's name string does.
        /// </summary>
        [JsonProperty("IngASId")]
        public int? IngredientAnalysisSiteId
        {
            get { return ingredientAnalysisSiteId; }
            set
            {
                if (ingredientAnalysisSiteId == value) return;
                ingredientAnalysisSiteId = value;
                NotifyOfPropertyChange(nameof(OverlayImage));
                NotifyOfPropertyChange(nameof(IngredientAnalysisSite));
                NotifyOfPropertyChange(nameof(OverlayTooltip));
                NotifyOfPropertyChange(nameof(IngredientAnalysisSiteId));
            }
        }

        private int? ingredientAnalysisCustomerId;

        [JsonProperty("IngACId")]
        public int? IngredientAnalysisCustomerId
        {
            get { return ingredientAnalysisCustomerId; }
            set
            {
                if (ingredientAnalysisCustomerId == value) return;
                ingredientAnalysisCustomerId = value;
                NotifyOfPropertyChange(nameof(OverlayImage));
                NotifyOfPropertyChange(nameof(IngredientAnalysisCustomer));
                NotifyOfPropertyChange(nameof(OverlayTooltip));
                NotifyOfPropertyChange(nameof(IngredientAnalysisCustomerId));
            }
        }

        /// <summary>
        /// Both list objects are looked up through GetListObject on every read, from the stored
        /// ids.
        /// </summary>
        [JsonIgnore]
        public ListSite IngredientAnalysisSite =>
            GetListObject<ListSite>(IngredientAnalysisSiteId, true);

        [JsonIgnore]
        public ListCustomer IngredientAnalysisCustomer =>
            GetListObject<ListCustomer>(IngredientAnalysisCustomerId, true);

        /// <summary>
        /// Uses the same priority as OverlayImage: the customer tooltip first, then the site
        /// tooltip, and null when neither id is set.
        /// </summary>
        [JsonIgnore]
        public NorrorelTranslateToken OverlayTooltip =>
            IngredientAnalysisCustomerId != null ? BestmixToken.Tooltip_IngredientCustomerOverlayWithParams.WithParams(IngredientAnalysisCustomer.DescriptionOrNoDescription) :
                IngredientAnalysisSiteId != null ? BestmixToken.Tooltip_IngredientSiteOverlayWithParams.WithParams(IngredientAnalysisSite.DescriptionOrNoDescription) :
                    null;

        private bool alwaysShow;

        /// <summary>
        /// Forces the row into both InComposition and Rejected, so it shows under either filter.
        /// </summary>
        public bool AlwaysShow
        {
            get { return alwaysShow; }
            set
            {
                if (alwaysShow == value) return;
                alwaysShow = value;
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(AlwaysShow));
            }
        }

        /// <summary>
        /// A row appears in the composition when it has a non-negligible percentage of its own or
        /// of its linked product, or when AlwaysShow is set.
        /// </summary>
        [JsonIgnore]
        public bool InComposition => HasCompositionValue || AlwaysShow;

        /// <summary>
        /// Not the exact opposite of InComposition: with AlwaysShow set, both are true.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => !HasCompositionValue || AlwaysShow;

        /// <summary>
        /// Stores the linked product's amounts and their differences from this row. The differences
        /// are computed once at call time from the current main amounts, so this should follow
        /// SetCompositionValueWithConstraint, and later amount changes do not update them. A null
        /// composition value leaves everything unchanged, including LinkedProductConsumption.
        /// </summary>
        public RecipeMultiblendFormulaDetailCompositionRow SetLinkedProductCompositionValue(
            CompositionValue linkedProductCompositionValue,
            double? linkedProductConsumption)
        {
            if (linkedProductCompositionValue != null)
            {
                LinkedProductVisualAmountAbsoluteMain = linkedProductCompositionValue.VisualAmountAbsoluteFE;
                // Example: this row 30 and linked product 25 give a stored diff of 5.
                LinkedProductVisualAmountAbsoluteMainDiff = VisualAmountAbsoluteMain != null &&
                                                            LinkedProductVisualAmountAbsoluteMain != null
                    ? VisualAmountAbsoluteMain.Value - LinkedProductVisualAmountAbsoluteMain.Value
                    : (double?) null;
                LinkedProductVisualAmountPercentageMain = linkedProductCompositionValue.VisualAmountPercentageFE;
                LinkedProductVisualAmountPercentageMainDiff = VisualAmountPercentageMain != null &&
                                                              LinkedProductVisualAmountPercentageMain != null
                    ? VisualAmountPercentageMain.Value - LinkedProductVisualAmountPercentageMain.Value
                    : (double?) null;
                // Unlike the amount diffs, LinkedProductConsumptionDiff is computed on every read
                // from this value and Consumption.
                LinkedProductConsumption = linkedProductConsumption;
            }

            return this;
        }

        private double? linkedProductVisualAmountAbsoluteMain;

        public double? LinkedProductVisualAmountAbsoluteMain
        {
            get { return linkedProductVisualAmountAbsoluteMain; }
            set
            {
                if (linkedProductVisualAmountAbsoluteMain == value) return;
                linkedProductVisualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(LinkedProductVisualAmountAbsoluteMain));
            }
        }

        private double? linkedProductVisualAmountAbsoluteMainDiff;

        public double? LinkedProductVisualAmountAbsoluteMainDiff
        {
            get { return linkedProductVisualAmountAbsoluteMainDiff; }
            set
            {
                if (linkedProductVisualAmountAbsoluteMainDiff == value) return;
                linkedProductVisualAmountAbsoluteMainDiff = value;
                NotifyOfPropertyChange(nameof(LinkedProductVisualAmountAbsoluteMainDiff));
            }
        }

        private double? linkedProductVisualAmountPercentageMain;

        /// <summary>
        /// The linked product's percentage also counts toward HasCompositionValue, so a row with
        /// none of its own can still be in the composition.
        /// </summary>
        public double? LinkedProductVisualAmountPercentageMain
        {
            get { return linkedProductVisualAmountPercentageMain; }
            set
            {
                if (linkedProductVisualAmountPercentageMain == value) return;
                linkedProductVisualAmountPercentageMain = value;
                NotifyOfPropertyChange(nameof(HasCompositionValue));
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(LinkedProductVisualAmountPercentageMain));
            }
        }

        private double? linkedProductVisualAmountPercentageMainDiff;

        public double? LinkedProductVisualAmountPercentageMainDiff
        {
            get { return linkedProductVisualAmountPercentageMainDiff; }
            set
            {
                if (linkedProductVisualAmountPercentageMainDiff == value) return;
                linkedProductVisualAmountPercentageMainDiff = value;
                NotifyOfPropertyChange(nameof(LinkedProductVisualAmountPercentageMainDiff));
            }
        }

        private double? linkedProductConsumption;

        public double? LinkedProductConsumption
        {
            get { return linkedProductConsumption; }
            set
            {
                if (linkedProductConsumption == value) return;
                linkedProductConsumption = value;
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumption));
            }
        }

        /// <summary>
        /// Example: Consumption 275 and linked-product consumption 300 give −25; null when either
        /// side is missing.
        /// </summary>
        [JsonIgnore]
        public double? LinkedProductConsumptionDiff =>
            Consumption != null && LinkedProductConsumption != null
                ? Consumption.Value - LinkedProductConsumption.Value
                : (double?) null;

        /// <summary>
        /// Example: VisualAmountPercentageMain 0.0000005 with no linked percentage gives false,
        /// while 0.001 gives true; null counts as 0.
        /// </summary>
        [JsonIgnore]
        public bool HasCompositionValue =>
            Math.Abs(VisualAmountPercentageMain ?? 0) >= _tol || 
            Math.Abs(LinkedProductVisualAmountPercentageMain ?? 0) >= _tol;

        #endregion

        #region Error info

        private string error;

        /// <summary>
        /// Entity-level error text, set through SetEntityError and not serialized.
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get { return error; }
            set
            {
                if (string.Equals(error, value, StringComparison.Ordinal)) return;
                error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Per-column validation always returns null, so only the entity-level Error is ever
        /// reported.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text as it is when this is called; a later language change
        /// does not update it.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        #endregion

        #region Colors

        private string rowColorName;

        /// <summary>
        /// Stored form of RowColor; compares by reference equality on strings, which for strings in
        /// C# is value equality.
        /// </summary>
        public string RowColorName
        {
            get { return rowColorName; }
            set
            {
                if (rowColorName == value) return;
                rowColorName = value;
                NotifyOfPropertyChange(nameof(RowColor));
                NotifyOfPropertyChange(nameof(RowColorName));
            }
        }

        /// <summary>
        /// Stored by name so it serialises; NorrorelColor is resolved on read.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return NorrorelColor.GetByName(RowColorName); }
            set
            {
                // Equality is checked on the resolved colors, so assigning the same color again
                // does not rewrite the name.
                if (Equals(RowColor, value)) return;
                RowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        private string alternateRowColorName;

        public string AlternateRowColorName
        {
            get { return alternateRowColorName; }
            set
            {
                if (alternateRowColorName == value) return;
                alternateRowColorName = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
                NotifyOfPropertyChange(nameof(AlternateRowColorName));
            }
        }

        /// <summary>
        /// Same name-backed pattern as RowColor, used for alternating rows.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return NorrorelColor.GetByName(AlternateRowColorName); }
            set
            {
                if (Equals(AlternateRowColor, value)) return;
                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Gives the typed id followed by the material code, separated by " - ".
        /// </summary>
        public override string ToString()
        {
            return $"{MaterialTypedId} - {Code}";
        }

        #endregion
    }
}
