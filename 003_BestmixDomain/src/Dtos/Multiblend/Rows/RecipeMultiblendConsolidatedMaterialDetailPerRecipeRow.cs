/*
 * Holds one material's constraint, composition and consumption figures for one formula in a
 * consolidated multiblend grid, as a bindable row. A row is built by a constructor and then filled
 * through fluent setters that return the same instance. SetFormula copies the formula header,
 * SetCompositionValueWithConstraint applies the constraint and then the composition, and
 * SetPreviousSolutionCompositionValues, SetLinkedProductComposition and the Add* methods add
 * comparison and consumption data. Each property setter returns early on an unchanged value;
 * otherwise it raises change notifications for itself and for the derived properties that read it,
 * such as the read-only flags, Image and the diffs. The *Name strings are the stored and
 * serialized state, and the JsonIgnore typed wrappers are looked up from those names on every
 * read.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    public class RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow : OverwritableObjectWithListObjects, IMaterialsDetailPerRecipeRow<BestmixFormulaMaterialConstraintType>, IMultiblendRecipeRow
    {
        /// <summary>
        /// Only the second constructor gives this a dictionary. Rows made with the first
        /// constructor or the JSON constructor keep null here until a caller or a deserializer
        /// assigns one.
        /// </summary>
        private Dictionary<int, List<int>> nodeIdsByMainRecipeId;
        /// <summary>
        /// Set only by the first constructor or by deserialization. No other member of this class
        /// reads it.
        /// </summary>
        private double? visualForecastValue;
        /// <summary>
        /// Stored for callers. Nothing in this class branches on it.
        /// </summary>
        private bool isPercentual;
        /// <summary>
        /// SetMaterialConstraint reads this to choose between main-level constraint type names and
        /// recipe-level ones, so it must be set before that call.
        /// </summary>
        private bool isMainLevel;

        /// <summary>
        /// Json.NET uses this to deserialize a row. State then comes from the serialized
        /// properties, and the JsonIgnore wrappers such as ConstraintType, Image and the diffs are
        /// recomputed from those on read. DisplaySequence and Error are JsonIgnore, so they come
        /// back null.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow()
        {
        }

        /// <summary>
        /// The forecast constructor. It leaves HasMainMaterialConstraint false and does not create
        /// NodeIdsByMainRecipeId, so that property stays null for this kind of row.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow
            (
                NorrorelTypedId formulaTypedId, 
                     double? visualForecast,
                     bool isPercentual, 
                     bool isMainLevel,
                     double? factorVisualAmountAbsoluteMain)
        {
            // The assignments go through the property setters, so each one raises its
            // notifications during construction. Nothing can be subscribed yet, so these have no
            // effect.
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
            IsPercentual = isPercentual;
            IsMainLevel = isMainLevel;
            // The field already defaults to false, so this setter call returns early without
            // notifying. It only states the intended initial value.
            HasMainMaterialConstraint = false;
            VisualForecastValue = visualForecast;
            FactorVisualAmountAbsoluteMain = factorVisualAmountAbsoluteMain;
        }

        /// <summary>
        /// Unlike the forecast constructor, this one takes the main-constraint flag and always
        /// allocates an empty NodeIdsByMainRecipeId. That lets callers add entries straight away,
        /// while VisualForecastValue stays null.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow
            (
                NorrorelTypedId formulaTypedId,
                bool isPercentual,
                bool isMainLevel,
                bool hasMainMaterialConstraint,
                double? factorVisualAmountAbsoluteMain)
        {
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
            IsPercentual = isPercentual;
            IsMainLevel = isMainLevel;
            HasMainMaterialConstraint = hasMainMaterialConstraint;
            FactorVisualAmountAbsoluteMain = factorVisualAmountAbsoluteMain;
            // A fresh dictionary per row, so no two rows share node lists through this
            // constructor.
            NodeIdsByMainRecipeId = new Dictionary<int, List<int>>();
        }

        /// <summary>
        /// Turns the row into a product-only material row. Clearing the fixed and manual flags does
        /// not make it editable: setting ProductOnlyMaterial last makes IsReadonly, and every
        /// Is*Readonly flag built on it, true. FormulaTypeName is overwritten with the recipe
        /// domain type name, which also changes FormulaType, FormulaTypedId and the
        /// IsRecipe/IsProduct checks.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow SetProductOnly()
        {
            IsFixedRecipe = false;
            IsManualRecipe = false;
            // RowColor and AlternateRowColor store only the colour names. A later assignment to
            // RowColorName or AlternateRowColorName replaces these colours.
            RowColor = BestmixColor.ProductOnlyMaterial;
            AlternateRowColor = BestmixColor.ProductOnlyMaterialAlternate;
            FormulaTypeName = BestmixDomainType.Recipe.Name;
            ProductOnlyMaterial = true;
            return this;
        }

        /// <summary>
        /// The order matters. SetMaterialConstraint first sets ConstraintTypeName, and
        /// SetCompositionValue then passes ConstraintTypeName to
        /// MaterialTreeVisualAmountOnTypeHelper to compute VisualAmountOnType. Reversed,
        /// VisualAmountOnType would be based on whatever type the row held before. For a sub-level
        /// row, the constraint step can throw InvalidOperationException before any composition data
        /// is written.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow SetCompositionValueWithConstraint
            (CompositionValue compositionValue,
                              VisualAmountsMainNodeData visualAmountsMain,
                              MaterialConstraint materialConstraint,
                              string constraintTypeFilterToken)
        {
            SetMaterialConstraint(materialConstraint, constraintTypeFilterToken);
            SetCompositionValue(compositionValue, visualAmountsMain);
            return this;
        }

        /// <summary>
        /// The parameter is a nullable struct, read through .Value. On null, the previous-solution
        /// amounts keep their current values and are not cleared, so VisualAmountAbsoluteDiff and
        /// VisualAmountPercentageDiff reflect whatever was there before (null for a new row).
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow SetPreviousSolutionCompositionValues
            (PreviousSolutionFormulaComposition? previousSolutionValues)
        {
            if (previousSolutionValues != null)
            {
                VisualPreviousSolutionAmountAbsolute = previousSolutionValues.Value.VisualAmountAbsoluteMain;
                VisualPreviousSolutionAmountPercentage = previousSolutionValues.Value.VisualAmountPercentageMain;
            }
            return this;
        }

        /// <summary>
        /// Equals on a Dictionary is reference equality. Assigning a different dictionary with the
        /// same contents therefore still notifies, while adding to or removing from the current
        /// dictionary raises no notification at all.
        /// </summary>
        public Dictionary<int, List<int>> NodeIdsByMainRecipeId
        {
            get { return nodeIdsByMainRecipeId; }
            set
            {
                if (Equals(nodeIdsByMainRecipeId, value))
                {
                    return;
                }
                nodeIdsByMainRecipeId = value;
                NotifyOfPropertyChange(nameof(NodeIdsByMainRecipeId));
            }
        }

        /// <summary>
        /// Nullable.Equals treats two nulls as equal and compares present values with double
        /// equality. Null-to-null is a no-op, and any change between null and a number notifies.
        /// </summary>
        public double? VisualForecastValue
        {
            get { return visualForecastValue; }
            set
            {
                if (Nullable.Equals(visualForecastValue, value))
                {
                    return;
                }
                visualForecastValue = value;
                NotifyOfPropertyChange(nameof(VisualForecastValue));
            }
        }

        public bool IsPercentual
        {
            get { return isPercentual; }
            set
            {
                if (isPercentual == value)
                {
                    return;
                }
                isPercentual = value;
                NotifyOfPropertyChange(nameof(IsPercentual));
            }
        }

        /// <summary>
        /// Changing this after SetMaterialConstraint does not re-map ConstraintTypeName; the level
        /// only counts at the moment the constraint is applied.
        /// </summary>
        public bool IsMainLevel
        {
            get { return isMainLevel; }
            set
            {
                if (isMainLevel == value)
                {
                    return;
                }
                isMainLevel = value;
                NotifyOfPropertyChange(nameof(IsMainLevel));
            }
        }

        /// <summary>
        /// When true, SetMaterialConstraint nulls the cost fields instead of copying them from the
        /// constraint. Set it before that call, because flipping it afterwards does not restore or
        /// clear the costs.
        /// </summary>
        private bool hasMainMaterialConstraint;

        public bool HasMainMaterialConstraint
        {
            get { return hasMainMaterialConstraint; }
            set
            {
                if (hasMainMaterialConstraint == value)
                {
                    return;
                }
                hasMainMaterialConstraint = value;
                NotifyOfPropertyChange(nameof(HasMainMaterialConstraint));
            }
        }



        private bool isFixedRecipe;

        /// <summary>
        /// Besides IsReadonly and Image, EnsureConstraintOnOwnLevel reads this flag. For a
        /// sub-level row whose constraint type is Name or AbsoluteDM, SetFormula (or a direct
        /// assignment) must run before SetCompositionValueWithConstraint. Otherwise the flag is
        /// still false and the mapping throws.
        /// </summary>
        public bool IsFixedRecipe
        {
            get { return isFixedRecipe; }
            set
            {
                if (isFixedRecipe == value)
                {
                    return;
                }
                isFixedRecipe = value;
                // The list has to name every property that depends on IsReadonly, since the UI
                // learns of derived changes only through these calls. A new Is*Readonly property
                // must be added here and in the ProductOnlyMaterial setter.
                NotifyOfPropertyChange(nameof(IsReadonly));
                NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
                NotifyOfPropertyChange(nameof(IsTypeReadOnly));
                NotifyOfPropertyChange(nameof(IsMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsMaximumReadonly));
                NotifyOfPropertyChange(nameof(IsLowerLimitReadonly));
                NotifyOfPropertyChange(nameof(IsUpperLimitReadonly));
                NotifyOfPropertyChange(nameof(IsRootMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsRootMaximumReadonly));
                NotifyOfPropertyChange(nameof(IsProductionMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsCapacityReadonly));
                NotifyOfPropertyChange(nameof(IsStepValueReadonly));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsFixedRecipe));
            }
        }
        /// <summary>
        /// IsManualRecipe is not part of this. A manual recipe stays editable and differs only in
        /// its Image and in what EnsureConstraintOnOwnLevel accepts.
        /// </summary>
        public bool IsReadonly => IsFixedRecipe || ProductOnlyMaterial;
        
        private bool isActiveProduct;
        /// <summary>
        /// Read only in the product branch of Image. For recipe rows, changing it notifies Image
        /// without changing the picture.
        /// </summary>
        public bool IsActiveProduct
        {
            get { return isActiveProduct; }
            set
            {
                if (isActiveProduct == value)
                {
                    return;
                }
                isActiveProduct = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsActiveProduct));
            }
        }
        
        private bool isManualRecipe;
        /// <summary>
        /// Affects Image and the Name/AbsoluteDM branch of EnsureConstraintOnOwnLevel. It does not
        /// notify the read-only flags, because none of them read it.
        /// </summary>
        public bool IsManualRecipe
        {
            get { return isManualRecipe; }
            set
            {
                if (isManualRecipe == value)
                {
                    return;
                }
                isManualRecipe = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsManualRecipe));
            }
        }

        private bool productOnlyMaterial;
        /// <summary>
        /// It does not notify Image, which reads neither this flag nor IsReadonly.
        /// </summary>
        public bool ProductOnlyMaterial
        {
            get { return productOnlyMaterial; }
            set
            {
                if (productOnlyMaterial == value)
                {
                    return;
                }
                productOnlyMaterial = value;
                NotifyOfPropertyChange(nameof(IsReadonly));
                NotifyOfPropertyChange(nameof(IsSwingActiveReadonly));
                NotifyOfPropertyChange(nameof(IsTypeReadOnly));
                NotifyOfPropertyChange(nameof(IsMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsMaximumReadonly));
                NotifyOfPropertyChange(nameof(IsLowerLimitReadonly));
                NotifyOfPropertyChange(nameof(IsUpperLimitReadonly));
                NotifyOfPropertyChange(nameof(IsRootMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsRootMaximumReadonly));
                NotifyOfPropertyChange(nameof(IsProductionMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsCapacityReadonly));
                NotifyOfPropertyChange(nameof(IsStepValueReadonly));
                NotifyOfPropertyChange(nameof(ProductOnlyMaterial));
            }
        }

        /// <summary>
        /// Each flag combines IsReadonly with an enzyme check. The type column locks for any
        /// enzyme. Minimum, lower and upper limit, root minimum, production minimum, capacity and
        /// step value also lock for inclusion-rate enzymes. Maximum, root maximum and swing follow
        /// IsReadonly alone. Example: an enzyme whose type is not on inclusion rate, on an editable
        /// recipe, gets IsTypeReadOnly true and IsMinimumReadonly false. The EnzymeTypeName setter
        /// notifies exactly the flags that read an enzyme check, so keep both lists in step when
        /// editing these.
        /// </summary>
        public bool IsSwingActiveReadonly => IsReadonly;
        public bool IsTypeReadOnly => IsEnzyme || IsReadonly;
        public bool IsMinimumReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsMaximumReadonly => IsReadonly;
        public bool IsLowerLimitReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsUpperLimitReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsRootMinimumReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsRootMaximumReadonly => IsReadonly;
        public bool IsProductionMinimumReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsCapacityReadonly => IsReadonly || IsEnzymeOnInclusionRate;
        public bool IsStepValueReadonly => IsReadonly || IsEnzymeOnInclusionRate;


        /// <summary>
        /// Set only by the constructors or deserialization. No property in this class derives from
        /// it.
        /// </summary>
        private double? factorVisualAmountAbsoluteMain;

        public double? FactorVisualAmountAbsoluteMain
        {
            get { return factorVisualAmountAbsoluteMain; }
            set
            {
                if (Nullable.Equals(factorVisualAmountAbsoluteMain, value))
                {
                    return;
                }
                factorVisualAmountAbsoluteMain = value;
                NotifyOfPropertyChange(nameof(FactorVisualAmountAbsoluteMain));
            }
        }
        
        /// <summary>
        /// Changing the id alone alters MaterialTypedId, which is rebuilt from the name and id on
        /// every read, so it is notified here too.
        /// </summary>
        private int materialId;
        [DomainKeyField(1)]
        public int MaterialId
        {
            get { return materialId; }
            set
            {
                if (materialId == value)
                {
                    return;
                }
                materialId = value;
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialId));
            }
        }

        /// <summary>
        /// An ordinal, case-sensitive comparison, so names that differ only in case count as a
        /// change and notify. MaterialType and MaterialTypedId are recomputed from this string.
        /// </summary>
        private string materialTypeName;
        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set
            {
                if (String.Equals(materialTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                materialTypeName = value;
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// The domain type is looked up on every read rather than cached, so it always matches the
        /// current name.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Builds a new typed id on each read from the current name and id.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

        /// <summary>
        /// The formula id, set from formulaTypedId.Id by the constructors. Together with
        /// FormulaTypeName it forms FormulaTypedId.
        /// </summary>
        private int id;
        [DomainKeyField(3)]
        public int Id
        {
            get { return id; }
            set
            {
                if (id == value)
                {
                    return;
                }
                id = value;
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        /// <summary>
        /// Everything about what kind of formula this row is flows from this string: FormulaType,
        /// FormulaTypedId, IsRecipe, IsProduct and therefore Image. SetProductOnly overwrites it
        /// with the recipe type name.
        /// </summary>
        private string formulaTypeName;
        [DomainKeyField(4)]
        public string FormulaTypeName
        {
            get { return formulaTypeName; }
            set
            {
                if (String.Equals(formulaTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                formulaTypeName = value;
                NotifyOfPropertyChange(nameof(FormulaType));
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(FormulaTypedId));
                NotifyOfPropertyChange(nameof(IsRecipe));
                NotifyOfPropertyChange(nameof(IsProduct));
                NotifyOfPropertyChange(nameof(FormulaTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);
        
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, Id);
        
        /// <summary>
        /// Evaluated through DomainTypeHelper on each read, so it follows FormulaTypeName without a
        /// stored flag.
        /// </summary>
        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(FormulaTypeName);
        
        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(FormulaTypeName);

        /// <summary>
        /// Copies header data from the parent formula. parentFormula, its Model and
        /// Model.ListFormula are dereferenced without checks and must be non-null. Site, Customer
        /// and Status may be null: their descriptions then become null and SiteId becomes -1.
        /// IsFixedRecipe and IsManualRecipe are set here, which is what later constraint mapping
        /// and the read-only flags rely on.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow SetFormula(FormulaData parentFormula)
        {
            // SetCompositionValue writes EvaporationFactor again (1, or the parent factor from
            // visualAmountsMain), so whichever of the two calls runs last decides the stored
            // value.
            HasAbsoluteComposition = parentFormula.HasAbsoluteComposition;
            HasValidReferenceNutrientAndValue = parentFormula.HasValidReferenceNutrientAndValue;
            HasEvaporation = parentFormula.HasEvaporation;
            EvaporationFactor = parentFormula.EvaporationFactor;
            Code = parentFormula.Model.ListFormula.Code;
            Description = parentFormula.Model.ListFormula.DescriptionText;
            ExtendedDescription = parentFormula.Model.ListFormula.ExtendedDescriptionText;
            var site = parentFormula.Model.ListFormula.Site;
            // SiteId is a non-nullable int, so -1 stands in for a formula without a site, while
            // Site itself stays null.
            SiteId = site?.Id ?? -1;
            Site = site?.DescriptionOrNoDescription;
            Customer = parentFormula.Model.ListFormula.Customer?.DescriptionOrNoDescription;
            Version = parentFormula.Model.ListFormula.DisplayVersion;
            Status = parentFormula.Model.ListFormula.Status?.DescriptionOrNoDescription;
            IsBlocked = parentFormula.Model.ListFormula.BlockedRecipe;
            IsFixedRecipe = parentFormula.IsCompositionFixed;
            IsManualRecipe = parentFormula.IsManual;
            return this;
        }

        private bool hasAbsoluteComposition;
        public bool HasAbsoluteComposition
        {
            get { return hasAbsoluteComposition; }
            set
            {
                if (hasAbsoluteComposition == value)
                {
                    return;
                }
                hasAbsoluteComposition = value;
                NotifyOfPropertyChange(nameof(HasAbsoluteComposition));
            }
        }

        private bool hasValidReferenceNutrientAndValue;
        public bool HasValidReferenceNutrientAndValue
        {
            get { return hasValidReferenceNutrientAndValue; }
            set
            {
                if (hasValidReferenceNutrientAndValue == value)
                {
                    return;
                }
                hasValidReferenceNutrientAndValue = value;
                NotifyOfPropertyChange(nameof(HasValidReferenceNutrientAndValue));
            }
        }

        private bool hasEvaporation;
        public bool HasEvaporation
        {
            get { return hasEvaporation; }
            set
            {
                if (hasEvaporation == value)
                {
                    return;
                }
                hasEvaporation = value;
                NotifyOfPropertyChange(nameof(HasEvaporation));
            }
        }

        /// <summary>
        /// The setter uses plain == on doubles. Since NaN never equals itself, assigning NaN
        /// notifies on every call, even when NaN is already stored.
        /// </summary>
        private double evaporationFactor;
        public double EvaporationFactor
        {
            get { return evaporationFactor; }
            set
            {
                if (evaporationFactor == value)
                {
                    return;
                }
                evaporationFactor = value;
                NotifyOfPropertyChange(nameof(EvaporationFactor));
            }
        }

        /// <summary>
        /// Used with Description by ToString.
        /// </summary>
        private string code;
        public string Code
        {
            get { return code; }
            set
            {
                if (String.Equals(code, value, StringComparison.Ordinal))
                {
                    return;
                }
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
                if (String.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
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
                if (String.Equals(extendedDescription, value, StringComparison.Ordinal))
                {
                    return;
                }
                extendedDescription = value;
                NotifyOfPropertyChange(nameof(ExtendedDescription));
            }
        }

        private string customer;
        public string Customer
        {
            get { return customer; }
            set
            {
                if (String.Equals(customer, value, StringComparison.Ordinal))
                {
                    return;
                }
                customer = value;
                NotifyOfPropertyChange(nameof(Customer));
            }
        }

        /// <summary>
        /// Filled from the list formula's DisplayVersion. Nullable.Equals makes null-to-null a
        /// no-op.
        /// </summary>
        private int? version;
        public int? Version
        {
            get { return version; }
            set
            {
                if (Nullable.Equals(version, value))
                {
                    return;
                }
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
                if (String.Equals(status, value, StringComparison.Ordinal))
                {
                    return;
                }
                status = value;
                NotifyOfPropertyChange(nameof(Status));
            }
        }

        /// <summary>
        /// Blocked is checked first in both branches of Image, so setting it outranks the active,
        /// fixed and manual pictures.
        /// </summary>
        private bool isBlocked;
        public bool IsBlocked
        {
            get { return isBlocked; }
            set
            {
                if (isBlocked == value)
                {
                    return;
                }
                isBlocked = value;
                NotifyOfPropertyChange(nameof(Image));
                NotifyOfPropertyChange(nameof(IsBlocked));
            }
        }

        /// <summary>
        /// -1 after SetFormula when the formula has no site. Other values come straight from the
        /// site id.
        /// </summary>
        private int siteId;
        public int SiteId
        {
            get { return siteId; }
            set
            {
                if (siteId == value)
                {
                    return;
                }
                siteId = value;
                NotifyOfPropertyChange(nameof(SiteId));
            }
        }

        private string site;
        public string Site
        {
            get { return site; }
            set
            {
                if (String.Equals(site, value, StringComparison.Ordinal))
                {
                    return;
                }
                site = value;
                NotifyOfPropertyChange(nameof(Site));
            }
        }

        /// <summary>
        /// The picture is chosen in priority order. Product rows show BlockedProduct if blocked,
        /// else ActiveProduct or Product. Other rows show BlockedRecipe, then FixedRecipe, then
        /// RecipeManual, and otherwise the formula type's own image. Example: a recipe that is both
        /// blocked and fixed shows BlockedRecipe. Product rows never look at IsFixedRecipe or
        /// IsManualRecipe. Each input's setter notifies Image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (IsProduct)
                {
                    if (IsBlocked)
                    {
                        return BestmixImage.BlockedProduct;
                    }
                    return IsActiveProduct ? BestmixImage.ActiveProduct : BestmixImage.Product;
                }

                if (IsBlocked)
                {
                    return BestmixImage.BlockedRecipe;
                }

                if (IsFixedRecipe)
                {
                    return BestmixImage.FixedRecipe;
                }
                return IsManualRecipe ? BestmixImage.RecipeManual : FormulaType.Image;
            }
        }

        /// <summary>
        /// Two cases. Without a constraint, only the constraint type (Amount on the main level,
        /// AmountRecipe below it) and the enzyme type are defaulted, and product rows are forced to
        /// Use. Every bound, cost and the material key keep their current values. With a
        /// constraint, the key, availability, use, bounds, production and step data are copied, the
        /// costs are copied unless HasMainMaterialConstraint is set, and the type name is passed
        /// through EnsureConstraintOnOwnLevel for sub-level rows. The filter token is stored in
        /// both cases.
        /// </summary>
        public void SetMaterialConstraint(MaterialConstraint materialConstraint, string constraintTypeFilterToken)
        {
            if (materialConstraint == null)
            {
                ConstraintTypeName = IsMainLevel 
                                        ? BestmixFormulaMaterialConstraintType.Amount.Name 
                                        : BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
                EnzymeTypeName = EnzymeType.None.Name;
                // Non-product rows keep whatever Use value they already hold.
                if (IsProduct)
                {
                    Use = true; // Always true for products without constraint.
                }
            }
            else
            {
                // The material key is written only from a constraint. A row given a null
                // constraint keeps its current MaterialId and MaterialTypeName, which default to 0
                // and null.
                MaterialId = materialConstraint.Id;
                MaterialTypeName = materialConstraint.MaterialTypeName;
                // Written through ConstraintTypeName and not ConstraintType, so
                // PreviousConstraintTypeName is not updated by applying a constraint. On the main
                // level a missing type falls back to Amount. On sub levels the mapping can throw
                // before the later fields are copied, leaving the key and type fields set but the
                // rest unchanged.
                ConstraintTypeName = IsMainLevel 
                                        ? materialConstraint.ConstraintTypeName ?? BestmixFormulaMaterialConstraintType.Amount.Name
                                        : EnsureConstraintOnOwnLevel(materialConstraint.ConstraintTypeName);
                EnzymeTypeName = materialConstraint.EnzymeTypeName;
                ActualAvailable = materialConstraint.ActualAvailable;
                Use = materialConstraint.Use;
                VisualMinimum = materialConstraint.VisualMinimum;
                VisualMaximum = materialConstraint.VisualMaximum;
                VisualLowerLimit = materialConstraint.VisualLowerLimit;
                VisualUpperLimit = materialConstraint.VisualUpperLimit;
                VisualRootMinimum = materialConstraint.VisualRootMinimum;
                VisualRootMaximum = materialConstraint.VisualRootMaximum;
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
                // VisualStdCostPerUnit is written in neither branch, so it keeps whatever value
                // was assigned elsewhere.
                if (HasMainMaterialConstraint)
                {
                    VisualCostPerUnit = null;
                    VisualFrom = null;
                    VisualTill = null;
                }
                else
                {
                    VisualCostPerUnit = materialConstraint.VisualCostUnit;
                    VisualFrom = materialConstraint.VisualCostFrom;
                    VisualTill = materialConstraint.VisualCostTill;
                }

            }

            // Runs for both the null and the non-null constraint, so every call replaces the
            // filter token, even with null.
            PossibleConstraintTypesFilterValue = constraintTypeFilterToken;
        }

        /// <summary>
        /// Maps a constraint type name to its recipe-level counterpart for rows below the main
        /// level. The matching is on case-sensitive string literals. Examples: null or "Amount"
        /// gives AmountRecipe.Name, and "AmountDM" gives AmountDMRecipe.Name. "Name" and
        /// "AbsoluteDM" are kept as they are only for fixed or manual formulas; otherwise
        /// InvalidOperationException is thrown. Any other name, including names already on the
        /// recipe level, passes through unchanged.
        /// </summary>
        private string EnsureConstraintOnOwnLevel(string constraintTypeName)
        {
            return constraintTypeName switch
            {
                null => BestmixFormulaMaterialConstraintType.AmountRecipe.Name,
                "Amount" => BestmixFormulaMaterialConstraintType.AmountRecipe.Name,
                "AmountDM" => BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name,
                "AmountRef" => BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name,
                "Absolute" => BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name,
                "Name" => FormulaIsFixedOrManual() ? constraintTypeName : throw new InvalidOperationException("Cannot convert constraint types on main to types on sub recipe."),
                "AbsoluteDM" => FormulaIsFixedOrManual() ? constraintTypeName : throw new InvalidOperationException("Cannot convert constraint types on main to types on sub recipe."),
                _ => constraintTypeName
            };

            // A local function, so it reads IsFixedRecipe and IsManualRecipe at call time. It only
            // runs for the two arms that need it.
            bool FormulaIsFixedOrManual()
            {
                return IsFixedRecipe || IsManualRecipe;
            }
        }

        /// <summary>
        /// The stored name behind ConstraintType. Assigning it directly, as SetMaterialConstraint
        /// does, does not record the old name in PreviousConstraintTypeName.
        /// </summary>
        private string constraintTypeName;
        public string ConstraintTypeName
        {
            get { return constraintTypeName; }
            set
            {
                if (String.Equals(constraintTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                constraintTypeName = value;
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeName));
            }
        }
        
        /// <summary>
        /// Within this class only the ConstraintType setter writes this (besides deserialization).
        /// It therefore holds the name in effect before the last edit made through ConstraintType
        /// or TranslatedConstraintType.
        /// </summary>
        private string previousConstraintTypeName;
        public string PreviousConstraintTypeName
        {
            get { return previousConstraintTypeName; }
            set
            {
                if (String.Equals(previousConstraintTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                previousConstraintTypeName = value;
                NotifyOfPropertyChange(nameof(PreviousConstraintTypeName));
            }
        }
        
        /// <summary>
        /// The getter resolves the type from the name on every read. The setter saves the current
        /// name into PreviousConstraintTypeName before writing the new one. Example: switching from
        /// type A to type B leaves A's name there, and assigning null stores a null name while
        /// still recording the previous one. Equal values return early, so no history is written.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType
        {
            get { return BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName); }
            set
            {
                if (Equals(ConstraintType, value))
                {
                    return;
                }

                PreviousConstraintTypeName = ConstraintTypeName;
                ConstraintTypeName = value?.Name;
                
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintType));
            }
        }

        /// <summary>
        /// The getter asks the shared TranslatedEnumTracker for the translated variant, keyed by
        /// TranslatedEnumKey and the current type name. The setter routes through ConstraintType,
        /// so picking a value here also records the previous type name.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType TranslatedConstraintType
        {
            get { return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintType?.Name); }
            set
            {
                if (Equals(TranslatedConstraintType, value))
                {
                    return;
                }
                ConstraintType = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
            }
        }

        /// <summary>
        /// The translated lookup depends on this key, so a change re-notifies
        /// TranslatedConstraintType as well.
        /// </summary>
        private string translatedEnumKey;
        public string TranslatedEnumKey
        {
            get { return translatedEnumKey; }
            set
            {
                if (String.Equals(translatedEnumKey, value, StringComparison.Ordinal))
                {
                    return;
                }
                translatedEnumKey = value;
                NotifyOfPropertyChange(nameof(TranslatedConstraintType));
                NotifyOfPropertyChange(nameof(TranslatedEnumKey));
            }
        }

        /// <summary>
        /// Only written at the end of SetMaterialConstraint, from the constraintTypeFilterToken
        /// argument, or by deserialization.
        /// </summary>
        private string possibleConstraintTypesFilterValue;
        public string PossibleConstraintTypesFilterValue
        {
            get { return possibleConstraintTypesFilterValue; }
            set
            {
                if (String.Equals(possibleConstraintTypesFilterValue, value, StringComparison.Ordinal))
                {
                    return;
                }
                possibleConstraintTypesFilterValue = value;
                NotifyOfPropertyChange(nameof(PossibleConstraintTypesFilterValue));
            }
        }

        /// <summary>
        /// The getter substitutes "Unknown" for a null field, while the setter compares against the
        /// raw field. So assigning "Unknown" to a null field still counts as a change and notifies.
        /// Each notified name below reads EnzymeType, directly or through IsEnzyme or
        /// IsEnzymeOnInclusionRate.
        /// </summary>
        public string EnzymeTypeName
        {
            get { return enzymeTypeName ?? "Unknown"; }
            set
            {
                if (String.Equals(enzymeTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }
                enzymeTypeName = value;
                NotifyOfPropertyChange(nameof(EnzymeType));
                NotifyOfPropertyChange(nameof(IsEnzyme));
                NotifyOfPropertyChange(nameof(IsTypeReadOnly));
                NotifyOfPropertyChange(nameof(IsEnzymeOnInclusionRate));
                NotifyOfPropertyChange(nameof(IsMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsLowerLimitReadonly));
                NotifyOfPropertyChange(nameof(IsUpperLimitReadonly));
                NotifyOfPropertyChange(nameof(IsRootMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsProductionMinimumReadonly));
                NotifyOfPropertyChange(nameof(IsCapacityReadonly));
                NotifyOfPropertyChange(nameof(IsStepValueReadonly));
                NotifyOfPropertyChange(nameof(EnzymeTypeName));
            }
        }

        /// <summary>
        /// The backing field is declared after its property. Its null state is visible only through
        /// the "Unknown" fallback in the getter.
        /// </summary>
        private string enzymeTypeName;

        /// <summary>
        /// Looked up on every read from EnzymeTypeName, including the "Unknown" fallback when no
        /// name was set.
        /// </summary>
        [JsonIgnore]
        public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);

        /// <summary>
        /// Feeds IsTypeReadOnly only.
        /// </summary>
        [JsonIgnore]
        public bool IsEnzyme => EnzymeType.IsEnzyme(EnzymeType);

        /// <summary>
        /// Feeds the minimum, limits, root minimum, production minimum, capacity and step-value
        /// read-only flags.
        /// </summary>
        [JsonIgnore]
        public bool IsEnzymeOnInclusionRate => EnzymeType.IsEnzymeOnInclusionRate(EnzymeType);

        /// <summary>
        /// Both StatusImage and StatusTooltip branch on this flag, so both are notified along with
        /// it.
        /// </summary>
        private bool actualAvailable;
        public bool ActualAvailable
        {
            get { return actualAvailable; }
            set
            {
                if (actualAvailable == value)
                {
                    return;
                }
                actualAvailable = value;
                NotifyOfPropertyChange(nameof(StatusImage));
                NotifyOfPropertyChange(nameof(StatusTooltip));
                NotifyOfPropertyChange(nameof(ActualAvailable));
            }
        }

        /// <summary>
        /// Ok when the material is available, Cancel otherwise. The default false shows Cancel
        /// until a constraint is applied.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage StatusImage => ActualAvailable ? NorrorelImage.Ok : NorrorelImage.Cancel;

        [JsonIgnore]
        public NorrorelTranslateToken StatusTooltip => ActualAvailable ? BestmixToken.Field_Available : BestmixToken.Field_UnAvailable;

        /// <summary>
        /// Copied from the constraint when there is one. Without a constraint it is forced true for
        /// products and left alone for other rows.
        /// </summary>
        private bool use;
        public bool Use
        {
            get { return use; }
            set
            {
                if (use == value)
                {
                    return;
                }
                use = value;
                NotifyOfPropertyChange(nameof(Use));
            }
        }
        
        
        /// <summary>
        /// The Visual* bounds are plain nullable values copied by SetMaterialConstraint. This class
        /// does not check any ordering between minimum, maximum, lower and upper limits, and it
        /// derives nothing from them.
        /// </summary>
        private double? visualMinimum;
        public double? VisualMinimum
        {
            get { return visualMinimum; }
            set
            {
                if (Nullable.Equals(visualMinimum, value))
                {
                    return;
                }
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
                if (Nullable.Equals(visualMaximum, value))
                {
                    return;
                }
                visualMaximum = value;
                NotifyOfPropertyChange(nameof(VisualMaximum));
            }
        }

        private double? visualLowerLimit;
        public double? VisualLowerLimit
        {
            get { return visualLowerLimit; }
            set
            {
                if (Nullable.Equals(visualLowerLimit, value))
                {
                    return;
                }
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
                if (Nullable.Equals(visualUpperLimit, value))
                {
                    return;
                }
                visualUpperLimit = value;
                NotifyOfPropertyChange(nameof(VisualUpperLimit));
            }
        }

        private double? visualRootMinimum;
        public double? VisualRootMinimum
        {
            get { return visualRootMinimum; }
            set
            {
                if (Nullable.Equals(visualRootMinimum, value))
                {
                    return;
                }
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
                if (Nullable.Equals(visualRootMaximum, value))
                {
                    return;
                }
                visualRootMaximum = value;
                NotifyOfPropertyChange(nameof(VisualRootMaximum));
            }
        }

        /// <summary>
        /// SetMaterialConstraint copies no swing values, so SwingActive and the swing bounds hold
        /// only what callers or deserialization assign. IsSwingActiveReadonly follows IsReadonly
        /// alone.
        /// </summary>
        private bool swingActive;
        public bool SwingActive
        {
            get { return swingActive; }
            set
            {
                if (swingActive == value)
                {
                    return;
                }
                swingActive = value;
                NotifyOfPropertyChange(nameof(SwingActive));
            }
        }
        
        private double? visualSwingMinimum;

        public double? VisualSwingMinimum
        {
            get { return visualSwingMinimum; }
            set
            {
                if (Nullable.Equals(visualSwingMinimum, value))
                {
                    return;
                }
                visualSwingMinimum = value;
                NotifyOfPropertyChange(nameof(VisualSwingMinimum));
            }
        }
        
        private double? visualSwingMaximum;
        public double? VisualSwingMaximum
        {
            get { return visualSwingMaximum; }
            set
            {
                if (Nullable.Equals(visualSwingMaximum, value))
                {
                    return;
                }
                visualSwingMaximum = value;
                NotifyOfPropertyChange(nameof(VisualSwingMaximum));
            }
        }

        /// <summary>
        /// Copied from the constraint together with the flags below, which record where the
        /// production minimum came from. Nothing here reconciles the value with those flags.
        /// </summary>
        private double? visualProductionMinimum;
        public double? VisualProductionMinimum
        {
            get { return visualProductionMinimum; }
            set
            {
                if (Nullable.Equals(visualProductionMinimum, value))
                {
                    return;
                }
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
                if (Nullable.Equals(visualCapacity, value))
                {
                    return;
                }
                visualCapacity = value;
                NotifyOfPropertyChange(nameof(VisualCapacity));
            }
        }

        private bool productionMinimumFromMaterialInfo;
        public bool ProductionMinimumFromMaterialInfo
        {
            get { return productionMinimumFromMaterialInfo; }
            set
            {
                if (productionMinimumFromMaterialInfo == value)
                {
                    return;
                }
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
                if (capacityFromMaterialInfo == value)
                {
                    return;
                }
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
                if (productionMinimumFromProductionParameters == value)
                {
                    return;
                }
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
                if (capacityFromProductionParameters == value)
                {
                    return;
                }
                capacityFromProductionParameters = value;
                NotifyOfPropertyChange(nameof(CapacityFromProductionParameters));
            }
        }

        /// <summary>
        /// Copied from the constraint. The three StepValueFrom* flags are copied alongside it, and
        /// nothing here checks that at most one of them is set.
        /// </summary>
        private double? visualStepValue;
        public double? VisualStepValue
        {
            get { return visualStepValue; }
            set
            {
                if (Nullable.Equals(visualStepValue, value))
                {
                    return;
                }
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
                if (stepValueFromMaterialInfo == value)
                {
                    return;
                }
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
                if (stepValueFromProductionParameters == value)
                {
                    return;
                }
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
                if (stepValueFromLoadingSheet == value)
                {
                    return;
                }
                stepValueFromLoadingSheet = value;
                NotifyOfPropertyChange(nameof(StepValueFromLoadingSheet));
            }
        }

        /// <summary>
        /// Null whenever HasMainMaterialConstraint was true when the constraint was applied;
        /// otherwise it holds the constraint's cost unit.
        /// </summary>
        private double? visualCostPerUnit;
        public double? VisualCostPerUnit
        {
            get { return visualCostPerUnit; }
            set
            {
                if (Nullable.Equals(visualCostPerUnit, value))
                {
                    return;
                }
                visualCostPerUnit = value;
                NotifyOfPropertyChange(nameof(VisualCostPerUnit));
            }
        }

        /// <summary>
        /// No method in this class writes it, so it carries only externally assigned or
        /// deserialized values.
        /// </summary>
        private double? visualStdCostPerUnit;
        public double? VisualStdCostPerUnit
        {
            get { return visualStdCostPerUnit; }
            set
            {
                if (Nullable.Equals(visualStdCostPerUnit, value))
                {
                    return;
                }
                visualStdCostPerUnit = value;
                NotifyOfPropertyChange(nameof(VisualStdCostPerUnit));
            }
        }

        /// <summary>
        /// Copied from VisualCostFrom, or nulled together with the cost per unit and VisualTill
        /// when there is a main material constraint.
        /// </summary>
        private double? visualFrom;
        public double? VisualFrom
        {
            get { return visualFrom; }
            set
            {
                if (Nullable.Equals(visualFrom, value))
                {
                    return;
                }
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
                if (Nullable.Equals(visualTill, value))
                {
                    return;
                }
                visualTill = value;
                NotifyOfPropertyChange(nameof(VisualTill));
            }
        }

        /// <summary>
        /// With no composition value, only AmountBaseName becomes the percentage base and
        /// EvaporationFactor becomes 1. The amounts, rounded weight, AlwaysShow and DisplaySequence
        /// keep their current values. Otherwise the FE amounts and the parent evaporation factor
        /// are copied. VisualAmountOnType is computed from ConstraintTypeName, and both it and the
        /// rounded weight are sanitised so that NaN or infinity becomes null.
        /// </summary>
        private void SetCompositionValue(CompositionValue compositionValue, VisualAmountsMainNodeData visualAmountsMain)
        {
            if (compositionValue == null)
            {
                AmountBaseName = BestmixAmountBase.Percentage.Name;
                // This overrides any factor SetFormula copied from the parent formula.
                EvaporationFactor = 1d;
            }
            else
            {
                VisualAmountAbsolute = compositionValue.VisualAmountAbsoluteFE;
                VisualAmountPercentage = compositionValue.VisualAmountPercentageFE;
                EvaporationFactor = visualAmountsMain.EvaporationFactorParent;
                // Depends on ConstraintTypeName having been set by SetMaterialConstraint just
                // before, which is why the public entry point applies the constraint first.
                VisualAmountOnType 
                    = ValidateVisualValue(MaterialTreeVisualAmountOnTypeHelper.VisualAmountOnType(ConstraintTypeName, compositionValue, visualAmountsMain));
                VisualRoundedWeight = ValidateVisualValue(compositionValue.VisualRoundedWeight);
                // A missing base name falls back to the percentage base, the same default as the
                // null-composition branch.
                AmountBaseName = compositionValue.AmountBaseName ?? BestmixAmountBase.Percentage.Name;
                AlwaysShow = compositionValue.AlwaysShow;
                DisplaySequence = compositionValue.DisplaySequence;
            }
        }

        /// <summary>
        /// Replaces non-finite results with null so the grid shows an empty cell. Example: a 0/0
        /// computation giving NaN, or an overflow giving positive infinity, both return null, while
        /// 12.5 returns 12.5. Null passes through unchanged.
        /// </summary>
        private static double? ValidateVisualValue(double? visualValue)
        {
            if (visualValue != null)
            {
                if (double.IsNaN(visualValue.Value) || double.IsInfinity(visualValue.Value))
                {
                    visualValue = null;
                }
            }
            return visualValue;
        }

        /// <summary>
        /// Sums consumption across calls and ignores null inputs, unlike plain nullable addition,
        /// where null plus a number stays null. Example: adding null, 2.5, null, 1.5 to a new row
        /// yields 4.0. The first non-null value replaces the initial null instead of being added to
        /// it.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow AddConsumption(double? consumption)
        {
            if (consumption !=null)
            {
                Consumption = Consumption == null ? consumption : Consumption + consumption;
            }

            return this;
        }

        /// <summary>
        /// Same accumulation as AddConsumption but for the previous solution. A null argument
        /// leaves the running total untouched, and only non-null arguments count.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow AddPreviousConsumption(double? previousConsumption)
        {
            if (previousConsumption != null)
            {
                PreviousSolutionConsumption =
                    PreviousSolutionConsumption == null ? previousConsumption : PreviousSolutionConsumption + previousConsumption;
            }

            return this;
        }

        /// <summary>
        /// Both diffs that subtract from this are notified, since each is computed live from it.
        /// </summary>
        private double? consumption;
        public double? Consumption
        {
            get { return consumption; }
            set
            {
                if (Nullable.Equals(consumption, value))
                {
                    return;
                }
                consumption = value;
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(Consumption));
            }
        }

        /// <summary>
        /// Notifies the previous-solution diff, which is computed live.
        /// LinkedProductVisualAmountAbsoluteDiff is a stored snapshot, so it is not refreshed by
        /// changes here.
        /// </summary>
        private double? visualAmountAbsolute;
        public double? VisualAmountAbsolute
        {
            get { return visualAmountAbsolute; }
            set
            {
                if (Nullable.Equals(visualAmountAbsolute, value))
                {
                    return;
                }
                visualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteDiff));
                NotifyOfPropertyChange(nameof(VisualAmountAbsolute));
            }
        }

        /// <summary>
        /// HasCompositionValue, InComposition and Rejected all derive from this percentage, as does
        /// the previous-solution diff.
        /// </summary>
        private double? visualAmountPercentage;
        public double? VisualAmountPercentage
        {
            get { return visualAmountPercentage; }
            set
            {
                if (Nullable.Equals(visualAmountPercentage, value))
                {
                    return;
                }
                visualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(HasCompositionValue));
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(VisualAmountPercentageDiff));
                NotifyOfPropertyChange(nameof(VisualAmountPercentage));
            }
        }

        /// <summary>
        /// Holds the sanitised helper result, never NaN or infinity when written by
        /// SetCompositionValue.
        /// </summary>
        private double? visualAmountOnType;
        public double? VisualAmountOnType
        {
            get { return visualAmountOnType; }
            set
            {
                if (Nullable.Equals(visualAmountOnType, value))
                {
                    return;
                }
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
                if (Nullable.Equals(visualRoundedWeight, value))
                {
                    return;
                }
                visualRoundedWeight = value;
                NotifyOfPropertyChange(nameof(VisualRoundedWeight));
            }
        }

        private string amountBaseName;
        public string AmountBaseName
        {
            get { return amountBaseName; }
            set
            {
                if (String.Equals(amountBaseName, value, StringComparison.Ordinal))
                {
                    return;
                }
                amountBaseName = value;
                
                NotifyOfPropertyChange(nameof(AmountBase));
                NotifyOfPropertyChange(nameof(AmountBaseName));
            }
        }
        
        /// <summary>
        /// Resolved from AmountBaseName on each read. SetCompositionValue always supplies at least
        /// the percentage base name.
        /// </summary>
        [JsonIgnore]
        public BestmixAmountBase AmountBase { get { return BestmixAmountBase.GetByName(AmountBaseName); } }

        /// <summary>
        /// Overrides the composition test in both InComposition and Rejected, so both are notified.
        /// </summary>
        private bool alwaysShow;
        public bool AlwaysShow
        {
            get { return alwaysShow; }
            set
            {
                if (alwaysShow == value)
                {
                    return;
                }
                alwaysShow = value;
                NotifyOfPropertyChange(nameof(InComposition));
                NotifyOfPropertyChange(nameof(Rejected));
                NotifyOfPropertyChange(nameof(AlwaysShow));
            }
        }

        /// <summary>
        /// True only for a strictly positive percentage. Null gives false because lifted
        /// comparisons with null are false, and zero, negative values and NaN also give false.
        /// </summary>
        [JsonIgnore]
        public bool HasCompositionValue => VisualAmountPercentage > 0 && VisualAmountPercentage != null;

        /// <summary>
        /// Example: percentage 12.5 with AlwaysShow false gives true. Percentage 0 with AlwaysShow
        /// true also gives true.
        /// </summary>
        [JsonIgnore]
        public bool InComposition => HasCompositionValue || AlwaysShow;

        /// <summary>
        /// Not simply the negation of InComposition, because AlwaysShow makes both true. Example:
        /// percentage 0 with AlwaysShow true gives InComposition and Rejected both true, and
        /// percentage 12.5 with AlwaysShow false gives only InComposition.
        /// </summary>
        [JsonIgnore]
        public bool Rejected => !HasCompositionValue || AlwaysShow;
        
        /// <summary>
        /// JsonIgnore, so it is not serialized. A deserialized row has null here until
        /// SetCompositionValue runs with a composition value.
        /// </summary>
        private double? displaySequence;
        [JsonIgnore]
        public double? DisplaySequence
        {
            get { return displaySequence; }
            set
            {
                if (Nullable.Equals(displaySequence, value))
                {
                    return;
                }
                displaySequence = value;
                NotifyOfPropertyChange(nameof(DisplaySequence));
            }
        }

        /// <summary>
        /// Sums linked-product consumption with the same null handling as AddConsumption: null
        /// arguments are skipped, and the first non-null value starts the total.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow AddLinkedProductConsumption(double? linkedProductConsumption)
        {
            if (linkedProductConsumption != null)
            {
                LinkedProductConsumption = LinkedProductConsumption == null
                    ? linkedProductConsumption
                    : LinkedProductConsumption + linkedProductConsumption;
            }

            return this;
        }
        
        /// <summary>
        /// The diffs are computed once, from this row's current amounts. Call it after
        /// SetCompositionValueWithConstraint; later changes to VisualAmountAbsolute or
        /// VisualAmountPercentage do not update them. Example: own absolute 40 and linked absolute
        /// 35 store a diff of 5. If either side is null, the diff is null. A null argument changes
        /// nothing.
        /// </summary>
        public RecipeMultiblendConsolidatedMaterialDetailPerRecipeRow SetLinkedProductComposition(CompositionValue linkedProductCompositionValue)
        {
            if (linkedProductCompositionValue != null)
            {
                LinkedProductVisualAmountAbsolute = linkedProductCompositionValue.VisualAmountAbsoluteFE;
                LinkedProductVisualAmountAbsoluteDiff = VisualAmountAbsolute - LinkedProductVisualAmountAbsolute;
                LinkedProductVisualAmountPercentage = linkedProductCompositionValue.VisualAmountPercentageFE;
                LinkedProductVisualAmountPercentageDiff
                    = VisualAmountPercentage - LinkedProductVisualAmountPercentage;
            }
            return this;
        }

        private double? linkedProductVisualAmountAbsolute;
        public double? LinkedProductVisualAmountAbsolute
        {
            get { return linkedProductVisualAmountAbsolute; }
            set
            {
                if (Nullable.Equals(linkedProductVisualAmountAbsolute, value))
                {
                    return;
                }
                linkedProductVisualAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(LinkedProductVisualAmountAbsolute));
            }
        }

        /// <summary>
        /// A stored value, written only by SetLinkedProductComposition or deserialization, not
        /// recomputed on read.
        /// </summary>
        private double? linkedProductVisualAmountAbsoluteDiff;
        public double? LinkedProductVisualAmountAbsoluteDiff
        {
            get { return linkedProductVisualAmountAbsoluteDiff; }
            set
            {
                if (Nullable.Equals(linkedProductVisualAmountAbsoluteDiff, value))
                {
                    return;
                }
                linkedProductVisualAmountAbsoluteDiff = value;
                NotifyOfPropertyChange(nameof(LinkedProductVisualAmountAbsoluteDiff));
            }
        }

        private double? linkedProductVisualAmountPercentage;
        public double? LinkedProductVisualAmountPercentage
        {
            get { return linkedProductVisualAmountPercentage; }
            set
            {
                if (Nullable.Equals(linkedProductVisualAmountPercentage, value))
                {
                    return;
                }
                linkedProductVisualAmountPercentage = value;
                NotifyOfPropertyChange(nameof(LinkedProductVisualAmountPercentage));
            }
        }

        /// <summary>
        /// A stored snapshot like the absolute diff: the row's percentage minus the linked
        /// product's, fixed at the time SetLinkedProductComposition ran.
        /// </summary>
        private double? linkedProductVisualAmountPercentageDiff;
        public double? LinkedProductVisualAmountPercentageDiff
        {
            get { return linkedProductVisualAmountPercentageDiff; }
            set
            {
                if (Nullable.Equals(linkedProductVisualAmountPercentageDiff, value))
                {
                    return;
                }
                linkedProductVisualAmountPercentageDiff = value;
                NotifyOfPropertyChange(nameof(LinkedProductVisualAmountPercentageDiff));
            }
        }

        /// <summary>
        /// LinkedProductConsumptionDiff reads this live, so it is notified here and in the
        /// Consumption setter.
        /// </summary>
        private double? linkedProductConsumption;
        public double? LinkedProductConsumption
        {
            get { return linkedProductConsumption; }
            set
            {
                if (Nullable.Equals(linkedProductConsumption, value))
                {
                    return;
                }
                linkedProductConsumption = value;
                NotifyOfPropertyChange(nameof(LinkedProductConsumptionDiff));
                NotifyOfPropertyChange(nameof(LinkedProductConsumption));
            }
        }

        /// <summary>
        /// Computed on each read. Example: Consumption 10 and linked 7 give 3. A null on either
        /// side gives null rather than treating it as zero.
        /// </summary>
        [JsonIgnore]
        public double? LinkedProductConsumptionDiff => Consumption - LinkedProductConsumption;

        /// <summary>
        /// Filled by SetPreviousSolutionCompositionValues from the main absolute amount of the
        /// previous solution.
        /// </summary>
        private double? visualPreviousSolutionAmountAbsolute;
        public double? VisualPreviousSolutionAmountAbsolute
        {
            get { return visualPreviousSolutionAmountAbsolute; }
            set
            {
                if (Nullable.Equals(visualPreviousSolutionAmountAbsolute, value))
                {
                    return;
                }
                visualPreviousSolutionAmountAbsolute = value;
                NotifyOfPropertyChange(nameof(VisualAmountAbsoluteDiff));
                NotifyOfPropertyChange(nameof(VisualPreviousSolutionAmountAbsolute));
            }
        }
        
        /// <summary>
        /// Computed live, so it follows both operands. Current 50 against previous 45 gives 5, and
        /// a null on either side gives null.
        /// </summary>
        public double? VisualAmountAbsoluteDiff => VisualAmountAbsolute - VisualPreviousSolutionAmountAbsolute;

        private double? visualPreviousSolutionAmountPercentage;
        public double? VisualPreviousSolutionAmountPercentage
        {
            get { return visualPreviousSolutionAmountPercentage; }
            set
            {
                if (Nullable.Equals(visualPreviousSolutionAmountPercentage, value))
                {
                    return;
                }
                visualPreviousSolutionAmountPercentage = value;
                NotifyOfPropertyChange(nameof(VisualAmountPercentageDiff));
                NotifyOfPropertyChange(nameof(VisualPreviousSolutionAmountPercentage));
            }
        }

        /// <summary>
        /// Percentage counterpart of VisualAmountAbsoluteDiff, recomputed on each read from the
        /// current and previous percentages.
        /// </summary>
        public double? VisualAmountPercentageDiff => VisualAmountPercentage - VisualPreviousSolutionAmountPercentage;
        
        private double? previousSolutionConsumption;
        public double? PreviousSolutionConsumption
        {
            get { return previousSolutionConsumption; }
            set
            {
                if (Nullable.Equals(previousSolutionConsumption, value))
                {
                    return;
                }
                previousSolutionConsumption = value;
                NotifyOfPropertyChange(nameof(ConsumptionDiff));
                NotifyOfPropertyChange(nameof(PreviousSolutionConsumption));
            }
        }

        /// <summary>
        /// Current minus previous accumulated consumption. Both totals only grow through the Add*
        /// methods, and either being null makes the diff null.
        /// </summary>
        public double? ConsumptionDiff => Consumption - PreviousSolutionConsumption;

        /// <summary>
        /// JsonIgnore, so an error message does not survive serialization.
        /// </summary>
        private string error;
        [JsonIgnore]
        public string Error
        {
            get { return error; }
            set
            {
                if (String.Equals(error, value, StringComparison.Ordinal))
                {
                    return;
                }
                error = value;
                NotifyOfPropertyChange(nameof(Error));
            }
        }

        /// <summary>
        /// Returns null for any column name, so no per-column message comes from this row.
        /// Row-level text lives in Error.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;

        /// <summary>
        /// Stores the token's translated text as it is at call time. The stored string does not
        /// follow a later change of language.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        /// <summary>
        /// The stored colour. RowColor is resolved from this name on each read.
        /// </summary>
        private string rowColorName;
        public string RowColorName
        {
            get { return rowColorName; }
            set
            {
                if (String.Equals(rowColorName, value, StringComparison.Ordinal))
                {
                    return;
                }
                rowColorName = value;
                NotifyOfPropertyChange(nameof(RowColor));
                NotifyOfPropertyChange(nameof(RowColorName));
            }
        }
        
        /// <summary>
        /// The setter stores only the colour's name. Assigning null stores a null name, and what
        /// NorrorelColor.GetByName then returns decides the colour read back.
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get { return NorrorelColor.GetByName(RowColorName); }
            set
            {
                if (Equals(RowColor, value))
                {
                    return;
                }
                RowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(RowColor));
            }
        }

        /// <summary>
        /// Stored name behind AlternateRowColor. SetProductOnly writes it through the typed
        /// property.
        /// </summary>
        private string alternateRowColorName;
        public string AlternateRowColorName
        {
            get { return alternateRowColorName; }
            set
            {
                if (String.Equals(alternateRowColorName, value, StringComparison.Ordinal))
                {
                    return;
                }
                alternateRowColorName = value;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
                NotifyOfPropertyChange(nameof(AlternateRowColorName));
            }
        }
        
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get { return NorrorelColor.GetByName(AlternateRowColorName); }
            set
            {
                if (Equals(AlternateRowColor, value))
                {
                    return;
                }
                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange(nameof(AlternateRowColor));
            }
        }

        /// <summary>
        /// Null parts render as empty text in the interpolation. Example: Code "A1" with no
        /// description gives "A1 - ".
        /// </summary>
        public override string ToString()
        {
            return $"{Code} - {Description}";
        }
    }
}
