/*
 * Holds one row of a multiblend grid that pairs a formula (a product or a recipe) with one
 * external material constraint, along with that constraint's limits, amounts, costs, swing limits,
 * consumption and previous-solution values. The row is built in steps. A constructor sets the
 * formula identity, SetFormula fills the formula-side display fields and state flags,
 * SetExternalMaterialConstraint fills the constraint side, and SetMaterialSwingConstraint adds the
 * scaled swing limits. Each of these returns the same instance, so the calls can be chained. Every
 * setter ignores a value equal to the current one; otherwise it announces its own name and the
 * computed properties that read it, such as Image, VisualAmountOnType, the read-only flags and the
 * difference columns.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Wordt op dit moment gebruikt in de Multiblend.
    /// </summary>
    public class RecipeMultiblendExternalSumDetailPerRecipeRow : OverwritableObjectWithListObjects, IMaterialsDetailPerRecipeRow<BestmixFormulaExtraMaterialConstraintType>, IMultiblendRecipeRow, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor
    {

        /// <summary>
        /// Set by the two-argument constructor. Its setter announces only IsPercentual, because no
        /// computed member of this row reads it.
        /// </summary>
        private bool _isPercentual;
        /// <summary>
        /// IsPercentual
        /// </summary>
        public bool IsPercentual
        {
            get => _isPercentual;
            set
            {
                // Every setter in this class follows this pattern. It compares with the current
                // value first and returns without notification when they are equal, so assigning
                // identical data twice raises nothing the second time. Equals here is
                // object.Equals, which boxes both values and compares them by value.
                if (!Equals(_isPercentual, value))
                {
                    _isPercentual = value;
                    NotifyOfPropertyChange(() => IsPercentual);
                }
            }
        }

        private bool _isFixed;
        /// <summary>
        /// IsFixed
        /// </summary>
        public bool IsFixed
        {
            get => _isFixed;
            set
            {
                if (!Equals(_isFixed, value))
                {
                    // The change is stored before any notification, so handlers reading IsReadonly
                    // or Image already see the new state.
                    _isFixed = value;

                    // IsReadonly and every per-column read-only flag are computed from IsFixed, so
                    // each one is announced here. A flag left out of this list would keep its old
                    // value in a bound view after the formula became fixed or unfixed.
                    NotifyOfPropertyChange(() => IsReadonly);
                    NotifyOfPropertyChange(() => IsSwingActiveReadonly);
                    NotifyOfPropertyChange(() => IsTypeReadOnly);
                    NotifyOfPropertyChange(() => IsMinimumReadonly);
                    NotifyOfPropertyChange(() => IsMaximumReadonly);
                    NotifyOfPropertyChange(() => IsLowerLimitReadonly);
                    NotifyOfPropertyChange(() => IsUpperLimitReadonly);
                    NotifyOfPropertyChange(() => IsRootMinimumReadonly);
                    NotifyOfPropertyChange(() => IsRootMaximumReadonly);
                    NotifyOfPropertyChange(() => IsProductionMinimumReadonly);
                    NotifyOfPropertyChange(() => IsCapacityReadonly);
                    NotifyOfPropertyChange(() => IsStepValueReadonly);

                    // Image is announced because a recipe that is not blocked shows FixedRecipe
                    // whenever this flag is set.
                    NotifyOfPropertyChange(() => Image);
                    NotifyOfPropertyChange(() => IsFixed);
                }
            }
        }

        private bool _isManual;
        /// <summary>
        /// IsManual
        /// </summary>
        public bool IsManual
        {
            get => _isManual;
            set
            {
                if (!Equals(_isManual, value))
                {
                    _isManual = value;
                    // Image is announced because a recipe that is neither blocked nor fixed shows
                    // RecipeManual when this flag is true. For products the flag has no effect on
                    // the icon.
                    NotifyOfPropertyChange(() => Image);
                    NotifyOfPropertyChange(() => IsManual);
                }
            }
        }

        public bool IsReadonly
        {
            get
            {
                // A row counts as read-only exactly when its formula composition is fixed. Every
                // column flag below starts from this value, so changing this rule changes all of
                // them at once.
                return IsFixed;
            }
        }

        public bool IsSwingActiveReadonly
        {
            get
            {
                // Swing activity can be toggled only when the row is editable and at least one
                // swing limit exists. For example, with IsFixed false and both VisualSwingMinimum
                // and VisualSwingMaximum null, this returns true and the toggle stays locked. The
                // two swing setters announce this property for that reason.
                return IsReadonly || !HasSwingConstraintValue;
            }
        }

        public bool IsTypeReadOnly
        {
            get
            {
                // This flag and each column flag that follows return IsReadonly unchanged, so they
                // all switch together. If one of them gets its own condition, the setters of every
                // value it reads must announce it, as the IsFixed setter does now.
                return IsReadonly;
            }
        }

        public bool IsMinimumReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        public bool IsMaximumReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        public bool IsLowerLimitReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        public bool IsUpperLimitReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        public bool IsRootMinimumReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        public bool IsRootMaximumReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        public bool IsProductionMinimumReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        public bool IsCapacityReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        public bool IsStepValueReadonly
        {
            get
            {
                return IsReadonly;
            }
        }

        /// <summary>
        /// Backs ConstraintId, which carries DomainKeyField position 1. Positions 1 to 4 go to
        /// ConstraintId, ConstraintTypeName, Id and FormulaTypeName, combining the constraint with
        /// the formula it belongs to.
        /// </summary>
        private int _extraMaterialConstraintId;
        /// <summary>
        /// ConstraintId
        /// </summary>
        [DomainKeyField(1)]
        public int ConstraintId
        {
            get => _extraMaterialConstraintId;
            set
            {
                if (!Equals(_extraMaterialConstraintId, value))
                {
                    _extraMaterialConstraintId = value;
                    // MaterialTypedId is built from ConstraintTypeName and this id, so it is
                    // announced whenever either of them changes.
                    NotifyOfPropertyChange(() => MaterialTypedId);
                    NotifyOfPropertyChange(() => ConstraintId);
                }
            }
        }

        private string _constraintTypeName;
        /// <summary>
        /// ConstraintTypeName
        /// </summary>
        [DomainKeyField(2)]
        public string ConstraintTypeName
        {
            get => _constraintTypeName;
            set
            {
                // The comparison is ordinal, so a name that differs only in letter case counts as
                // a change and triggers every notification below.
                if (!string.Equals(_constraintTypeName, value, StringComparison.Ordinal))
                {
                    _constraintTypeName = value;

                    // The stored name is the only source for ConstraintType,
                    // TranslatedConstraintType, MaterialTypedId, VisualAmountOnType and all the
                    // Is… type tests, so each of them is announced after the change. A computed
                    // member that reads the name must be added to this list.
                    NotifyOfPropertyChange(() => ConstraintType);
                    NotifyOfPropertyChange(() => TranslatedConstraintType);
                    NotifyOfPropertyChange(() => MaterialTypedId);
                    NotifyOfPropertyChange(() => IsAbsolute);

                    NotifyOfPropertyChange(() => VisualAmountOnType);
                    NotifyOfPropertyChange(() => IsAbsoluteDM);
                    NotifyOfPropertyChange(() => IsAbsoluteRef);
                    NotifyOfPropertyChange(() => IsAmountMain);
                    NotifyOfPropertyChange(() => IsAmountDMMain);
                    NotifyOfPropertyChange(() => IsAmountRefMain);
                    NotifyOfPropertyChange(() => IsAmountConcentrate);
                    NotifyOfPropertyChange(() => ConstraintTypeName);
                }
            }
        }

        /// <summary>
        /// ConstraintType
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaExtraMaterialConstraintType ConstraintType
        {
            get
            {
                // Resolved through GetByName on every read, so the row keeps only the string.
                // Comparisons and serialization work on ConstraintTypeName, and this property is
                // excluded from JSON.
                return BestmixFormulaExtraMaterialConstraintType.GetByName(ConstraintTypeName);
            }
            set
            {
                // The comparison uses the type resolved from the current name. When the type
                // changes, only its Name is stored, and a null value stores a null name.
                if (!Equals(ConstraintType, value))
                {
                    ConstraintTypeName = value?.Name;
                    NotifyOfPropertyChange(() => TranslatedConstraintType);
                    NotifyOfPropertyChange(() => ConstraintType);
                }
            }
        }

        /// <summary>
        /// TranslatedConstraintType
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaExtraMaterialConstraintType TranslatedConstraintType
        {
            get
            {
                // Looks up the translated variant of the current type by the pair of
                // TranslatedEnumKey and the type name. A null ConstraintType passes a null name.
                // Because the result depends on the key as well, the TranslatedEnumKey setter
                // announces this property.
                return Bestmix.Domain.Helpers.FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintType(TranslatedEnumKey, ConstraintType?.Name);
            }
            set
            {
                if (!Equals(TranslatedConstraintType, value))
                {
                    // A translated type is stored only through ConstraintType, which keeps just
                    // its Name. A later read returns whatever the tracker maps that name and key
                    // to, which need not be the instance assigned here.
                    ConstraintType = value;
                    NotifyOfPropertyChange(() => TranslatedConstraintType);
                }
            }
        }

        /// <summary>
        /// MaterialTypedId
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId
        {
            get
            {
                // Recomputed on each read from ConstraintTypeName and ConstraintId. The setters of
                // both announce this property, so bindings follow changes to either part.
                return NorrorelTypedId.Create(ConstraintTypeName, ConstraintId);
            }
        }

        /// <summary>
        /// Kept apart from ConstraintTypeName. Changing the current constraint type does not touch
        /// it, and no computed member of this row depends on it.
        /// </summary>
        private string _previousConstraintTypeName;
        /// <summary>
        /// PreviousConstraintTypeName
        /// </summary>
        public string PreviousConstraintTypeName
        {
            get => _previousConstraintTypeName;
            set
            {
                if (!string.Equals(_previousConstraintTypeName, value, StringComparison.Ordinal))
                {
                    _previousConstraintTypeName = value;
                    NotifyOfPropertyChange(() => PreviousConstraintTypeName);
                }
            }
        }

        private string _translatedEnumKey;
        /// <summary>
        /// TranslatedEnumKey
        /// </summary>
        public string TranslatedEnumKey
        {
            get => _translatedEnumKey;
            set
            {
                if (!string.Equals(_translatedEnumKey, value, StringComparison.Ordinal))
                {
                    // A new key can map the same constraint name to a different translated type,
                    // so TranslatedConstraintType is announced along with the key itself.
                    _translatedEnumKey = value;

                    NotifyOfPropertyChange(() => TranslatedConstraintType);
                    NotifyOfPropertyChange(() => TranslatedEnumKey);
                }
            }
        }

        /// <summary>
        /// Receives the constraintTypeFilterToken argument of either SetExternalMaterialConstraint
        /// overload, the only places in this class that write it.
        /// </summary>
        private string _possibleConstraintTypesFilterValue;
        /// <summary>
        /// PossibleConstraintTypesFilterValue
        /// </summary>
        public string PossibleConstraintTypesFilterValue
        {
            get => _possibleConstraintTypesFilterValue;
            set
            {
                if (!string.Equals(_possibleConstraintTypesFilterValue, value, StringComparison.Ordinal))
                {
                    _possibleConstraintTypesFilterValue = value;
                    NotifyOfPropertyChange(() => PossibleConstraintTypesFilterValue);
                }
            }
        }

        private int _id;
        /// <summary>
        /// Id
        /// </summary>
        [DomainKeyField(3)]
        public int Id
        {
            get => _id;
            set
            {
                if (!Equals(_id, value))
                {
                    _id = value;

                    // FormulaTypedId combines FormulaTypeName with this id, so it is announced
                    // here and in the FormulaTypeName setter.
                    NotifyOfPropertyChange(() => FormulaTypedId);
                    NotifyOfPropertyChange(() => Id);
                }
            }
        }

        private string _formulaTypeName;
        /// <summary>
        /// FormulaTypeName
        /// </summary>
        [DomainKeyField(4)]
        public string FormulaTypeName
        {
            get => _formulaTypeName;
            set
            {
                if (!string.Equals(_formulaTypeName, value, StringComparison.Ordinal))
                {
                    _formulaTypeName = value;

                    // FormulaType, FormulaTypedId, IsRecipe, IsProduct and Image are all derived
                    // from this name, so each one is announced. Image depends on it twice: through
                    // IsProduct, which picks the icon branch, and through FormulaType.Image, which
                    // is the fallback for plain recipes.
                    NotifyOfPropertyChange(() => FormulaType);

                    NotifyOfPropertyChange(() => Image);

                    NotifyOfPropertyChange(() => FormulaTypedId);
                    NotifyOfPropertyChange(() => IsRecipe);
                    NotifyOfPropertyChange(() => IsProduct);
                    NotifyOfPropertyChange(() => FormulaTypeName);
                }
            }
        }

        /// <summary>
        /// FormulaType
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

        /// <summary>
        /// FormulaTypedId
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, Id);

        /// <summary>
        /// IsRecipe
        /// </summary>
        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(FormulaTypeName);

        /// <summary>
        /// IsProduct
        /// </summary>
        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(FormulaTypeName);

        /// <summary>
        /// Marked for Newtonsoft.Json so that deserialization uses this parameterless constructor
        /// and then fills the properties through their setters. Those setters raise notifications
        /// exactly as they do during normal use.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendExternalSumDetailPerRecipeRow()
        {
        }

        public RecipeMultiblendExternalSumDetailPerRecipeRow(NorrorelTypedId formulaTypedId, bool isPercentual)
        {
            // Sets only the formula identity and the percentual flag. Display data and constraint
            // values come later from SetFormula and SetExternalMaterialConstraint. Once both
            // FormulaTypeName and Id are assigned, FormulaTypedId reflects formulaTypedId.
            FormulaTypeName = formulaTypedId.DomainTypeName;
            Id = formulaTypedId.Id;
            IsPercentual = isPercentual;
        }

        public RecipeMultiblendExternalSumDetailPerRecipeRow SetFormula(FormulaData formula)
        {
            // Copies the formula-level data onto the row and returns the same instance for
            // chaining. formula, formula.Model and Model.ListFormula must be non-null; only Site,
            // Customer and Status may be missing.
            HasAbsoluteComposition = formula.HasAbsoluteComposition;
            HasValidReferenceNutrientAndValue = formula.HasValidReferenceNutrientAndValue;
            HasEvaporation = formula.HasEvaporation;
            // The formula's EvaporationFactor is stored in EvaporationFactorMain. This row's
            // separate EvaporationFactor property is not written here.
            EvaporationFactorMain = formula.EvaporationFactor;
            Code = formula.Model.ListFormula.Code;
            Description = formula.Model.ListFormula.DescriptionText;
            ExtendedDescription = formula.Model.ListFormula.ExtendedDescriptionText;
            var site = formula.Model.ListFormula.Site;
            // A formula without a site gets SiteId -1 and a null Site text, so -1 is the "no site"
            // value of this row.
            SiteId = site?.Id ?? -1;
            Site = site?.DescriptionOrNoDescription;
            // Customer and Status become null when the formula has none;
            // DescriptionOrNoDescription is read only when the object exists.
            Customer = formula.Model.ListFormula.Customer?.DescriptionOrNoDescription;
            Version = formula.Model.ListFormula.DisplayVersion;
            Status = formula.Model.ListFormula.Status?.DescriptionOrNoDescription;
            // IsBlocked, IsFixed, IsManual and IsActiveProduct each announce Image, so the icon is
            // refreshed as each flag arrives. IsFixed also flips every read-only flag of the row.
            IsBlocked = formula.Model.ListFormula.BlockedRecipe;
            IsFixed = formula.IsCompositionFixed;
            IsManual = formula.IsManual;
            IsActiveProduct = formula.Model.IsActiveProduct;
            return this;
        }

        private bool _hasAbsoluteComposition;
        /// <summary>
        /// HasAbsoluteComposition
        /// </summary>
        public bool HasAbsoluteComposition
        {
            get => _hasAbsoluteComposition;
            set
            {
                if (!Equals(_hasAbsoluteComposition, value))
                {
                    _hasAbsoluteComposition = value;
                    NotifyOfPropertyChange(() => HasAbsoluteComposition);
                }
            }
        }

        private bool _hasValidReferenceNutrientAndValue;
        /// <summary>
        /// HasValidReferenceNutrientAndValue
        /// </summary>
        public bool HasValidReferenceNutrientAndValue
        {
            get => _hasValidReferenceNutrientAndValue;
            set
            {
                if (!Equals(_hasValidReferenceNutrientAndValue, value))
                {
                    _hasValidReferenceNutrientAndValue = value;
                    NotifyOfPropertyChange(() => HasValidReferenceNutrientAndValue);
                }
            }
        }

        private bool _hasEvaporation;
        /// <summary>
        /// HasEvaporation
        /// </summary>
        public bool HasEvaporation
        {
            get => _hasEvaporation;
            set
            {
                if (!Equals(_hasEvaporation, value))
                {
                    _hasEvaporation = value;
                    NotifyOfPropertyChange(() => HasEvaporation);
                }
            }
        }

        private double _formulaEvaporationFactorMain;
        /// <summary>
        /// EvaporationFactorMain
        /// </summary>
        public double EvaporationFactorMain
        {
            get => _formulaEvaporationFactorMain;
            set
            {
                if (!Equals(_formulaEvaporationFactorMain, value))
                {
                    _formulaEvaporationFactorMain = value;
                    NotifyOfPropertyChange(() => EvaporationFactorMain);
                }
            }
        }

        /// <summary>
        /// Independent of EvaporationFactorMain. SetFormula fills only that other property, so this
        /// one keeps its default of 0 until a caller assigns it.
        /// </summary>
        private double _formulaEvaporationFactor;
        /// <summary>
        /// EvaporationFactor
        /// </summary>
        public double EvaporationFactor
        {
            get => _formulaEvaporationFactor;
            set
            {
                if (!Equals(_formulaEvaporationFactor, value))
                {
                    _formulaEvaporationFactor = value;
                    NotifyOfPropertyChange(() => EvaporationFactor);
                }
            }
        }

        private string _code;
        /// <summary>
        /// Code
        /// </summary>
        public string Code
        {
            get => _code;
            set
            {
                if (!string.Equals(_code, value, StringComparison.Ordinal))
                {
                    _code = value;
                    NotifyOfPropertyChange(() => Code);
                }
            }
        }

        private string _description;
        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                if (!string.Equals(_description, value, StringComparison.Ordinal))
                {
                    _description = value;
                    NotifyOfPropertyChange(() => Description);
                }
            }
        }

        private string _extendedDescription;
        /// <summary>
        /// ExtendedDescription
        /// </summary>
        public string ExtendedDescription
        {
            get => _extendedDescription;
            set
            {
                if (!string.Equals(_extendedDescription, value, StringComparison.Ordinal))
                {
                    _extendedDescription = value;
                    NotifyOfPropertyChange(() => ExtendedDescription);
                }
            }
        }

        private string _customer;
        /// <summary>
        /// Customer
        /// </summary>
        public string Customer
        {
            get => _customer;
            set
            {
                if (!string.Equals(_customer, value, StringComparison.Ordinal))
                {
                    _customer = value;
                    NotifyOfPropertyChange(() => Customer);
                }
            }
        }

        /// <summary>
        /// Nullable: SetFormula copies DisplayVersion into it, and null stays distinct from version
        /// 0.
        /// </summary>
        private int? _version;
        /// <summary>
        /// Version
        /// </summary>
        public int? Version
        {
            get => _version;
            set
            {
                if (!Equals(_version, value))
                {
                    _version = value;
                    NotifyOfPropertyChange(() => Version);
                }
            }
        }

        private string _status;
        /// <summary>
        /// Status
        /// </summary>
        public string Status
        {
            get => _status;
            set
            {
                if (!string.Equals(_status, value, StringComparison.Ordinal))
                {
                    _status = value;
                    NotifyOfPropertyChange(() => Status);
                }
            }
        }

        private bool _isBlocked;
        /// <summary>
        /// IsBlocked
        /// </summary>
        public bool IsBlocked
        {
            get => _isBlocked;
            set
            {
                if (!Equals(_isBlocked, value))
                {
                    _isBlocked = value;
                    // Blocked takes precedence in both branches of Image, so any change to this
                    // flag must refresh the icon for products and recipes alike.
                    NotifyOfPropertyChange(() => Image);
                    NotifyOfPropertyChange(() => IsBlocked);
                }
            }
        }

        private bool _isActiveProduct;
        /// <summary>
        /// IsActiveProduct
        /// </summary>
        public bool IsActiveProduct
        {
            get => _isActiveProduct;
            set
            {
                if (!Equals(_isActiveProduct, value))
                {
                    _isActiveProduct = value;
                    // Image consults this flag only for products, after IsBlocked. For recipes the
                    // notification fires but the icon does not change.
                    NotifyOfPropertyChange(() => Image);
                    NotifyOfPropertyChange(() => IsActiveProduct);
                }
            }
        }

        /// <summary>
        /// Holds -1 when the formula has no site; see SetFormula.
        /// </summary>
        private int _formulaSiteId;
        /// <summary>
        /// SiteId
        /// </summary>
        public int SiteId
        {
            get => _formulaSiteId;
            set
            {
                if (!Equals(_formulaSiteId, value))
                {
                    _formulaSiteId = value;
                    NotifyOfPropertyChange(() => SiteId);
                }
            }
        }

        private string _site;
        /// <summary>
        /// Site
        /// </summary>
        public string Site
        {
            get => _site;
            set
            {
                if (!string.Equals(_site, value, StringComparison.Ordinal))
                {
                    _site = value;
                    NotifyOfPropertyChange(() => Site);
                }
            }
        }

        /// <summary>
        /// Image
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                // The icon is chosen by priority. Products take the first branch: blocked, then
                // active, then plain. Every row that is not a product, recipes included, takes the
                // second branch: blocked, then fixed, then manual, then the formula type's own
                // image. For example, a recipe that is both fixed and manual shows FixedRecipe,
                // and a product that is blocked and active shows BlockedProduct.
                if (IsProduct)
                {
                    if (IsBlocked)
                    {
                        return BestmixImage.BlockedProduct;
                    }
                    else if (IsActiveProduct)
                    {
                        return BestmixImage.ActiveProduct;
                    }
                    else
                    {
                        return BestmixImage.Product;
                    }
                }
                else
                {
                    if (IsBlocked)
                    {
                        return BestmixImage.BlockedRecipe;
                    }
                    else if (IsFixed)
                    {
                        return BestmixImage.FixedRecipe;
                    }
                    else if (IsManual)
                    {
                        return BestmixImage.RecipeManual;
                    }
                    else
                    {
                        // This fallback is the only place Image reads FormulaType, so the icon
                        // follows whatever FormulaTypeName resolves to.
                        return FormulaType.Image;
                    }
                }
            }
        }

        #region IMaterialsDetailPerRecipeRow

        /// <summary>
        /// Sets ExternalMaterialConstraint
        /// </summary>
        /// <param name="externalMaterialConstraint"></param>
        /// <param name="constraintTypeFilterToken"></param>
        public RecipeMultiblendExternalSumDetailPerRecipeRow SetExternalMaterialConstraint(ExternalMaterialConstraint externalMaterialConstraint, string constraintTypeFilterToken)
        {
            // Copies the constraint's identity, type, use flag, limits, root limits, amounts in
            // every unit and cost data onto the row, then stores the filter token, and returns the
            // row for chaining. externalMaterialConstraint must be non-null. Each assignment goes
            // through a setter, so only values that actually change raise notifications.
            ConstraintId = externalMaterialConstraint.Id;
            // The type name is written before the amounts. Each amount setter then announces
            // VisualAmountOnType against the new type rather than the previous one.
            ConstraintTypeName = externalMaterialConstraint.ConstraintTypeName;
            Use = externalMaterialConstraint.Use;
            VisualMinimum = externalMaterialConstraint.VisualMinimum;
            VisualMaximum = externalMaterialConstraint.VisualMaximum;
            VisualLowerLimit = externalMaterialConstraint.VisualLowerLimit;
            VisualUpperLimit = externalMaterialConstraint.VisualUpperLimit;
            VisualRootMinimum = externalMaterialConstraint.VisualRootMinimum;
            VisualRootMaximum = externalMaterialConstraint.VisualRootMaximum;
            VisualAmountAbsolute = externalMaterialConstraint.VisualAmountAbsolute;
            VisualAmountPercentage = externalMaterialConstraint.VisualAmountPercentage;
            VisualAmountPercentageDM = externalMaterialConstraint.VisualAmountPercentageDM;
            VisualAmountPercentageRef = externalMaterialConstraint.VisualAmountPercentageRef;
            VisualAmountPercentageConcentrate = externalMaterialConstraint.VisualAmountPercentageConcentrate;

            // The cost values come from differently named source members: VisualCostUnit goes into
            // VisualCostPerUnit, VisualCostFrom into VisualFrom, and VisualCostTill into
            // VisualTill.
            VisualCostPerUnit = externalMaterialConstraint.VisualCostUnit;
            VisualStdCostPerUnit = externalMaterialConstraint.VisualStdCostPerUnit;
            VisualFrom = externalMaterialConstraint.VisualCostFrom;
            VisualTill = externalMaterialConstraint.VisualCostTill;

            PossibleConstraintTypesFilterValue = constraintTypeFilterToken;

            return this;
        }

        /// <summary>
        /// Sets ExternalMaterialConstraint
        /// </summary>
        /// <param name="amountAbsolute"></param>
        /// <param name="externalMaterialConstraint"></param>
        /// <param name="constraintTypeFilterToken"></param>
        public RecipeMultiblendExternalSumDetailPerRecipeRow SetExternalMaterialConstraint(double? amountAbsolute, ExternalMaterialConstraint externalMaterialConstraint, string constraintTypeFilterToken)
        {
            // Performs the same copy as the overload above, with two differences. The absolute
            // amount comes from amountAbsolute instead of the constraint. VisualRootMinimum and
            // VisualRootMaximum are not assigned, so they keep whatever values the row already
            // had.
            ConstraintId = externalMaterialConstraint.Id;
            ConstraintTypeName = externalMaterialConstraint.ConstraintTypeName;
            Use = externalMaterialConstraint.Use;
            VisualMinimum = externalMaterialConstraint.VisualMinimum;
            VisualMaximum = externalMaterialConstraint.VisualMaximum;
            VisualLowerLimit = externalMaterialConstraint.VisualLowerLimit;
            VisualUpperLimit = externalMaterialConstraint.VisualUpperLimit;
            // A null amountAbsolute clears the absolute amount. For an Absolute constraint, that
            // also makes VisualAmountOnType and VisualAmountAbsoluteDiff null.
            VisualAmountAbsolute = amountAbsolute;
            VisualAmountPercentage = externalMaterialConstraint.VisualAmountPercentage;
            VisualAmountPercentageDM = externalMaterialConstraint.VisualAmountPercentageDM;
            VisualAmountPercentageRef = externalMaterialConstraint.VisualAmountPercentageRef;
            VisualAmountPercentageConcentrate = externalMaterialConstraint.VisualAmountPercentageConcentrate;

            VisualCostPerUnit = externalMaterialConstraint.VisualCostUnit;
            VisualStdCostPerUnit = externalMaterialConstraint.VisualStdCostPerUnit;
            VisualFrom = externalMaterialConstraint.VisualCostFrom;
            VisualTill = externalMaterialConstraint.VisualCostTill;

            PossibleConstraintTypesFilterValue = constraintTypeFilterToken;
            return this;
        }

        private bool _use;
        /// <summary>
        /// Use
        /// </summary>
        public bool Use
        {
            get => _use;
            set
            {
                if (!Equals(_use, value))
                {
                    _use = value;
                    NotifyOfPropertyChange(() => Use);
                }
            }
        }

        /// <summary>
        /// None of the limit and amount setters consults the read-only flags. IsMinimumReadonly and
        /// its siblings are only exposed to callers and are not enforced when a value is assigned.
        /// </summary>
        private double? _visualMinimum;
        /// <summary>
        /// VisualMinimum
        /// </summary>
        public double? VisualMinimum
        {
            get => _visualMinimum;
            set
            {
                if (!Equals(_visualMinimum, value))
                {
                    _visualMinimum = value;
                    NotifyOfPropertyChange(() => VisualMinimum);
                }
            }
        }

        private double? _visualMaximum;
        /// <summary>
        /// VisualMaximum
        /// </summary>
        public double? VisualMaximum
        {
            get => _visualMaximum;
            set
            {
                if (!Equals(_visualMaximum, value))
                {
                    _visualMaximum = value;
                    NotifyOfPropertyChange(() => VisualMaximum);
                }
            }
        }

        private double? _visualLowerLimit;
        /// <summary>
        /// VisualLowerLimit
        /// </summary>
        public double? VisualLowerLimit
        {
            get => _visualLowerLimit;
            set
            {
                if (!Equals(_visualLowerLimit, value))
                {
                    _visualLowerLimit = value;
                    NotifyOfPropertyChange(() => VisualLowerLimit);
                }
            }
        }

        private double? _visualUpperLimit;
        /// <summary>
        /// VisualUpperLimit
        /// </summary>
        public double? VisualUpperLimit
        {
            get => _visualUpperLimit;
            set
            {
                if (!Equals(_visualUpperLimit, value))
                {
                    _visualUpperLimit = value;
                    NotifyOfPropertyChange(() => VisualUpperLimit);
                }
            }
        }

        private double? _visualRootMinimum;
        /// <summary>
        /// VisualRootMinimum
        /// </summary>
        public double? VisualRootMinimum
        {
            get => _visualRootMinimum;
            set
            {
                if (!Equals(_visualRootMinimum, value))
                {
                    _visualRootMinimum = value;
                    NotifyOfPropertyChange(() => VisualRootMinimum);
                }
            }
        }

        private double? _visualRootMaximum;
        /// <summary>
        /// VisualRootMaximum
        /// </summary>
        public double? VisualRootMaximum
        {
            get => _visualRootMaximum;
            set
            {
                if (!Equals(_visualRootMaximum, value))
                {
                    _visualRootMaximum = value;
                    NotifyOfPropertyChange(() => VisualRootMaximum);
                }
            }
        }

        /// <summary>
        /// Sets MaterialSwingConstraint
        /// </summary>
        /// <param name="externalMaterialSwingConstraint"></param>
        /// <param name="factorVisualSwingConstraint"></param>
        public RecipeMultiblendExternalSumDetailPerRecipeRow SetMaterialSwingConstraint(
            SwingExternalMaterialConstraint externalMaterialSwingConstraint,
            double? factorVisualSwingConstraint)
        {
            // A null constraint leaves SwingActive and both swing limits unchanged. Otherwise each
            // limit is multiplied by factorVisualSwingConstraint using nullable arithmetic: a
            // minimum of 0.02 with a factor of 100 gives 2, while a null factor makes both limits
            // null. With both limits null, HasSwingConstraintValue becomes false and
            // IsSwingActiveReadonly becomes true.
            if (externalMaterialSwingConstraint != null)
            {
                SwingActive = externalMaterialSwingConstraint.Active;
                VisualSwingMinimum = externalMaterialSwingConstraint.Minimum * factorVisualSwingConstraint;
                VisualSwingMaximum = externalMaterialSwingConstraint.Maximum * factorVisualSwingConstraint;
            }

            return this;
        }

        private bool _swingActive;
        /// <summary>
        /// SwingActive
        /// </summary>
        public bool SwingActive
        {
            get => _swingActive;
            set
            {
                if (!Equals(_swingActive, value))
                {
                    _swingActive = value;
                    NotifyOfPropertyChange(() => SwingActive);
                }
            }
        }

        private double? _visualSwingMinimum;
        /// <summary>
        /// VisualSwingMinimum
        /// </summary>
        public double? VisualSwingMinimum
        {
            get => _visualSwingMinimum;
            set
            {
                if (!Equals(_visualSwingMinimum, value))
                {
                    _visualSwingMinimum = value;
                    // HasSwingConstraintValue and IsSwingActiveReadonly read this limit, so both
                    // are announced with it. The maximum's setter does the same.
                    NotifyOfPropertyChange(() => HasSwingConstraintValue);
                    NotifyOfPropertyChange(() => IsSwingActiveReadonly);
                    NotifyOfPropertyChange(() => VisualSwingMinimum);
                }
            }
        }

        private double? _visualSwingMaximum;
        /// <summary>
        /// VisualSwingMaximum
        /// </summary>
        public double? VisualSwingMaximum
        {
            get => _visualSwingMaximum;
            set
            {
                if (!Equals(_visualSwingMaximum, value))
                {
                    _visualSwingMaximum = value;
                    NotifyOfPropertyChange(() => HasSwingConstraintValue);
                    NotifyOfPropertyChange(() => IsSwingActiveReadonly);
                    NotifyOfPropertyChange(() => VisualSwingMaximum);
                }
            }
        }

        /// <summary>
        /// HasSwingConstraintValue
        /// </summary>
        public bool HasSwingConstraintValue
        {
            get
            {
                // True when at least one swing limit is set; for example, a minimum of 2 with a
                // null maximum still counts. Only the two swing limit setters announce this
                // property.
                return VisualSwingMinimum.HasValue || VisualSwingMaximum.HasValue;
            }
        }

        private double? _visualProductionMinimum;
        /// <summary>
        /// VisualProductionMinimum
        /// </summary>
        public double? VisualProductionMinimum
        {
            get => _visualProductionMinimum;
            set
            {
                if (!Equals(_visualProductionMinimum, value))
                {
                    _visualProductionMinimum = value;
                    NotifyOfPropertyChange(() => VisualProductionMinimum);
                }
            }
        }

        private double? _visualCapacity;
        /// <summary>
        /// VisualCapacity
        /// </summary>
        public double? VisualCapacity
        {
            get => _visualCapacity;
            set
            {
                if (!Equals(_visualCapacity, value))
                {
                    _visualCapacity = value;
                    NotifyOfPropertyChange(() => VisualCapacity);
                }
            }
        }

        private bool _productionMinimumFromMaterialInfo;
        public bool ProductionMinimumFromMaterialInfo
        {
            get => _productionMinimumFromMaterialInfo;
            set
            {
                if (!Equals(_productionMinimumFromMaterialInfo, value))
                {
                    _productionMinimumFromMaterialInfo = value;
                    NotifyOfPropertyChange(() => ProductionMinimumFromMaterialInfo);
                }
            }
        }

        private bool _capacityFromMaterialInfo;
        public bool CapacityFromMaterialInfo
        {
            get => _capacityFromMaterialInfo;
            set
            {
                if (!Equals(_capacityFromMaterialInfo, value))
                {
                    _capacityFromMaterialInfo = value;
                    NotifyOfPropertyChange(() => CapacityFromMaterialInfo);
                }
            }
        }

        private bool _productionMinimumFromProductionParameters;
        public bool ProductionMinimumFromProductionParameters
        {
            get => _productionMinimumFromProductionParameters;
            set
            {
                if (!Equals(_productionMinimumFromProductionParameters, value))
                {
                    _productionMinimumFromProductionParameters = value;
                    NotifyOfPropertyChange(() => ProductionMinimumFromProductionParameters);
                }
            }
        }

        private bool _capacityFromProductionParameters;
        public bool CapacityFromProductionParameters
        {
            get => _capacityFromProductionParameters;
            set
            {
                if (!Equals(_capacityFromProductionParameters, value))
                {
                    _capacityFromProductionParameters = value;
                    NotifyOfPropertyChange(() => CapacityFromProductionParameters);
                }
            }
        }

        /// <summary>
        /// IsStepValueReadonly follows IsReadonly, as the other column flags do, but this setter
        /// accepts values regardless of that flag.
        /// </summary>
        private double? _visualStepValue;
        /// <summary>
        /// VisualStepValue
        /// </summary>
        public double? VisualStepValue
        {
            get => _visualStepValue;
            set
            {
                if (!Equals(_visualStepValue, value))
                {
                    _visualStepValue = value;
                    NotifyOfPropertyChange(() => VisualStepValue);
                }
            }
        }

        private bool _stepValueFromMaterialInfo;
        public bool StepValueFromMaterialInfo
        {
            get => _stepValueFromMaterialInfo;
            set
            {
                if (!Equals(_stepValueFromMaterialInfo, value))
                {
                    _stepValueFromMaterialInfo = value;
                    NotifyOfPropertyChange(() => StepValueFromMaterialInfo);
                }
            }
        }

        private bool _stepValueFromProductionParameters;
        public bool StepValueFromProductionParameters
        {
            get => _stepValueFromProductionParameters;
            set
            {
                if (!Equals(_stepValueFromProductionParameters, value))
                {
                    _stepValueFromProductionParameters = value;
                    NotifyOfPropertyChange(() => StepValueFromProductionParameters);
                }
            }
        }

        private bool _stepValueFromLoadingSheet;
        public bool StepValueFromLoadingSheet
        {
            get => _stepValueFromLoadingSheet;
            set
            {
                if (!Equals(_stepValueFromLoadingSheet, value))
                {
                    _stepValueFromLoadingSheet = value;
                    NotifyOfPropertyChange(() => StepValueFromLoadingSheet);
                }
            }
        }

        private double? _visualCostPerUnit;
        /// <summary>
        /// VisualCostPerUnit
        /// </summary>
        public double? VisualCostPerUnit
        {
            get => _visualCostPerUnit;
            set
            {
                if (!Equals(_visualCostPerUnit, value))
                {
                    _visualCostPerUnit = value;
                    NotifyOfPropertyChange(() => VisualCostPerUnit);
                }
            }
        }

        private double? _visualStdCostPerUnit;
        /// <summary>
        /// VisualStdCostPerUnit
        /// </summary>
        public double? VisualStdCostPerUnit
        {
            get => _visualStdCostPerUnit;
            set
            {
                if (!Equals(_visualStdCostPerUnit, value))
                {
                    _visualStdCostPerUnit = value;
                    NotifyOfPropertyChange(() => VisualStdCostPerUnit);
                }
            }
        }

        private double? _visualFrom;
        /// <summary>
        /// VisualFrom
        /// </summary>
        public double? VisualFrom
        {
            get => _visualFrom;
            set
            {
                if (!Equals(_visualFrom, value))
                {
                    _visualFrom = value;
                    NotifyOfPropertyChange(() => VisualFrom);
                }
            }
        }

        private double? _visualTill;
        /// <summary>
        /// VisualTill
        /// </summary>
        public double? VisualTill
        {
            get => _visualTill;
            set
            {
                if (!Equals(_visualTill, value))
                {
                    _visualTill = value;
                    NotifyOfPropertyChange(() => VisualTill);
                }
            }
        }

        private double? _consumption;
        /// <summary>
        /// Consumption
        /// </summary>
        public double? Consumption
        {
            get => _consumption;
            set
            {
                if (!Equals(_consumption, value))
                {
                    _consumption = value;
                    // Consumption is the left operand of both LinkedProductConsumptionDiff and
                    // ConsumptionDiff, so both are announced when it changes.
                    NotifyOfPropertyChange(() => LinkedProductConsumptionDiff);
                    NotifyOfPropertyChange(() => ConsumptionDiff);
                    NotifyOfPropertyChange(() => Consumption);
                }
            }
        }

        /// <summary>
        /// Absolute Value.
        /// </summary>
        private double? _visualAmountAbsolute;

        /// <summary>
        /// VisualAmountAbsolute
        /// </summary>
        public double? VisualAmountAbsolute
        {
            get => _visualAmountAbsolute;
            set
            {
                if (!Equals(_visualAmountAbsolute, value))
                {
                    _visualAmountAbsolute = value;
                    // This value is the type amount for Absolute rows and the left operand of
                    // VisualAmountAbsoluteDiff, so both are announced.
                    NotifyOfPropertyChange(() => VisualAmountOnType);
                    NotifyOfPropertyChange(() => VisualAmountAbsoluteDiff);
                    NotifyOfPropertyChange(() => VisualAmountAbsolute);
                }
            }
        }

        /// <summary>
        /// Percentage Value
        /// </summary>
        /// <remarks>Voor rij recept geheel</remarks>
        private double? _visualAmountPercentage;

        /// <summary>
        /// VisualAmountPercentage
        /// </summary>
        public double? VisualAmountPercentage
        {
            get => _visualAmountPercentage;
            set
            {
                if (!Equals(_visualAmountPercentage, value))
                {
                    _visualAmountPercentage = value;
                    // This value is the type amount for AmountMain rows and is compared with the
                    // previous solution in VisualAmountPercentageDiff, so both are announced.
                    NotifyOfPropertyChange(() => VisualAmountOnType);
                    NotifyOfPropertyChange(() => VisualAmountPercentageDiff);
                    NotifyOfPropertyChange(() => VisualAmountPercentage);
                }
            }
        }

        /// <summary>
        /// Percentage Dm Value
        /// </summary>
        /// <remarks>Niet op rij recept geheel</remarks>
        private double? _visualAmountPercentageDM;

        /// <summary>
        /// VisualAmountPercentageDM
        /// </summary>
        public double? VisualAmountPercentageDM
        {
            get => _visualAmountPercentageDM;
            set
            {
                if (!Equals(_visualAmountPercentageDM, value))
                {
                    _visualAmountPercentageDM = value;
                    // Only VisualAmountOnType reads this value, for AmountDMMain rows, so there is
                    // no difference column to refresh.
                    NotifyOfPropertyChange(() => VisualAmountOnType);
                    NotifyOfPropertyChange(() => VisualAmountPercentageDM);
                }
            }
        }

        /// <summary>
        /// Percentage Ref Value
        /// </summary>
        /// <remarks>Niet op rij recept geheel</remarks>
        private double? _visualAmountPercentageREF;

        /// <summary>
        /// VisualAmountPercentageRef
        /// </summary>
        public double? VisualAmountPercentageRef
        {
            get => _visualAmountPercentageREF;
            set
            {
                if (!Equals(_visualAmountPercentageREF, value))
                {
                    _visualAmountPercentageREF = value;
                    // Only VisualAmountOnType reads this value, for AmountRefMain rows, so only
                    // that property is announced.
                    NotifyOfPropertyChange(() => VisualAmountOnType);
                    NotifyOfPropertyChange(() => VisualAmountPercentageRef);
                }
            }
        }

        /// <summary>
        /// Percentage Concentrate Value
        /// </summary>
        /// <remarks>Niet op rij recept geheel</remarks>
        private double? _visualAmountPercentageConcentrate;
        /// <summary>
        /// VisualAmountPercentageConcentrate
        /// </summary>
        public double? VisualAmountPercentageConcentrate
        {
            get => _visualAmountPercentageConcentrate;
            set
            {
                if (!Equals(_visualAmountPercentageConcentrate, value))
                {
                    _visualAmountPercentageConcentrate = value;
                    // Only VisualAmountOnType reads this value, for AmountConcentrate rows, so
                    // only that property is announced.
                    NotifyOfPropertyChange(() => VisualAmountOnType);
                    NotifyOfPropertyChange(() => VisualAmountPercentageConcentrate);
                }
            }
        }

        /// <summary>
        /// VisualAmountOnType
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountOnType
        {
            get
            {
                // Picks the amount that matches the constraint type, testing Absolute, AmountMain,
                // AmountDMMain, AmountRefMain and AmountConcentrate in that order; the first match
                // wins. AbsoluteDM, AbsoluteRef and an unknown or null name fall through to null.
                // For example, a row whose ConstraintTypeName equals AmountDMMain's name, with
                // VisualAmountPercentageDM at 12.5, shows 12.5.
                if (IsAbsolute)
                {
                    return VisualAmountAbsolute;
                }
                else if (IsAmountMain)
                {
                    return VisualAmountPercentage;
                }
                else if (IsAmountDMMain)
                {
                    return VisualAmountPercentageDM;
                }
                else if (IsAmountRefMain)
                {
                    return VisualAmountPercentageRef;
                }
                else if (IsAmountConcentrate)
                {
                    return VisualAmountPercentageConcentrate;
                }

                return null;
            }
        }

        private double? _visualRoundedWeight;
        /// <summary>
        /// VisualRoundedWeight
        /// </summary>
        public double? VisualRoundedWeight
        {
            get => _visualRoundedWeight;
            set
            {
                if (!Equals(_visualRoundedWeight, value))
                {
                    _visualRoundedWeight = value;
                    NotifyOfPropertyChange(() => VisualRoundedWeight);
                }
            }
        }

        /// <summary>
        /// AmountBaseName
        /// </summary>
        private string _amountBaseName;
        /// <summary>
        /// AmountBaseName
        /// </summary>
        public string AmountBaseName
        {
            get => _amountBaseName;
            set
            {
                if (!string.Equals(_amountBaseName, value, StringComparison.Ordinal))
                {
                    _amountBaseName = value;
                    // AmountBase is resolved from this name on every read, so it is announced with
                    // it.
                    NotifyOfPropertyChange(() => AmountBase);
                    NotifyOfPropertyChange(() => AmountBaseName);
                }
            }
        }

        /// <summary>
        /// AmountBase
        /// </summary>
        [JsonIgnore]
        public BestmixAmountBase AmountBase
        {
            get
            {
                // Resolved on each read from the stored name, like ConstraintType, and left out of
                // JSON.
                return BestmixAmountBase.GetByName(AmountBaseName);
            }
        }

        /// <summary>
        /// IsAbsolute
        /// </summary>
        [JsonIgnore]
        public bool IsAbsolute
        {
            get
            {
                // object.Equals on two strings compares their characters ordinally, so the stored
                // name must match the type's Name exactly, including letter case. A null
                // ConstraintTypeName gives false against any non-null Name. The other Is… tests
                // below work the same way.
                return
                    Equals(ConstraintTypeName, BestmixFormulaExtraMaterialConstraintType.Absolute.Name);
            }
        }

        /// <summary>
        /// IsAbsoluteDM
        /// </summary>
        [JsonIgnore]
        public bool IsAbsoluteDM
        {
            get
            {
                // The ConstraintTypeName setter announces this flag, but VisualAmountOnType does
                // not consult it, so an AbsoluteDM row shows no type amount. The same holds for
                // IsAbsoluteRef below.
                return
                    Equals(ConstraintTypeName, BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name);
            }
        }

        /// <summary>
        /// IsAbsoluteRef
        /// </summary>
        [JsonIgnore]
        public bool IsAbsoluteRef
        {
            get
            {
                return
                    Equals(ConstraintTypeName, BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name);
            }
        }

        /// <summary>
        /// IsAmountMain
        /// </summary>
        [JsonIgnore]
        public bool IsAmountMain
        {
            get
            {
                return
                    Equals(ConstraintTypeName, BestmixFormulaExtraMaterialConstraintType.AmountMain.Name);
            }
        }

        /// <summary>
        /// IsAmountDMMain
        /// </summary>
        [JsonIgnore]
        public bool IsAmountDMMain
        {
            get
            {
                return
                    Equals(ConstraintTypeName, BestmixFormulaExtraMaterialConstraintType.AmountDMMain.Name);
            }
        }

        /// <summary>
        /// IsAmountRefMain
        /// </summary>
        [JsonIgnore]
        public bool IsAmountRefMain
        {
            get
            {
                return
                    Equals(ConstraintTypeName, BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name);
            }
        }

        /// <summary>
        /// IsAmountBasis
        /// </summary>
        [JsonIgnore]
        public bool IsAmountBasis
        {
            get
            {
                // Fixed at false for this row type. VisualAmountOnType has no amount-basis branch,
                // and the ConstraintTypeName setter does not announce this property.
                return false;
            }
        }

        /// <summary>
        /// IsAmountConcentrate
        /// </summary>
        [JsonIgnore]
        public bool IsAmountConcentrate
        {
            get
            {
                return
                    Equals(ConstraintTypeName, BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name);
            }
        }

        #endregion IMaterialsDetailPerRecipeRow

        #region IMultiblendRecipeRow

        private double? _linkedProductVisualAmountAbsolute;
        /// <summary>
        /// LinkedProductVisualAmountAbsolute
        /// </summary>
        public double? LinkedProductVisualAmountAbsolute
        {
            get => _linkedProductVisualAmountAbsolute;
            set
            {
                if (!Equals(_linkedProductVisualAmountAbsolute, value))
                {
                    // The linked-product amounts and their differences are stored as given. Unlike
                    // LinkedProductConsumptionDiff, none of them is computed from other values of
                    // this row.
                    _linkedProductVisualAmountAbsolute = value;
                    NotifyOfPropertyChange(() => LinkedProductVisualAmountAbsolute);
                }
            }
        }

        private double? _linkedProductVisualAmountAbsoluteDiff;
        /// <summary>
        /// LinkedProductVisualAmountAbsoluteDiff
        /// </summary>
        public double? LinkedProductVisualAmountAbsoluteDiff
        {
            get => _linkedProductVisualAmountAbsoluteDiff;
            set
            {
                if (!Equals(_linkedProductVisualAmountAbsoluteDiff, value))
                {
                    _linkedProductVisualAmountAbsoluteDiff = value;
                    NotifyOfPropertyChange(() => LinkedProductVisualAmountAbsoluteDiff);
                }
            }
        }

        private double? _linkedProductVisualAmountPercentage;
        /// <summary>
        /// LinkedProductVisualAmountPercentage
        /// </summary>
        public double? LinkedProductVisualAmountPercentage
        {
            get => _linkedProductVisualAmountPercentage;
            set
            {
                if (!Equals(_linkedProductVisualAmountPercentage, value))
                {
                    _linkedProductVisualAmountPercentage = value;
                    NotifyOfPropertyChange(() => LinkedProductVisualAmountPercentage);
                }
            }
        }

        private double? _linkedProductVisualAmountPercentageDiff;
        /// <summary>
        /// LinkedProductVisualAmountPercentageDiff
        /// </summary>
        public double? LinkedProductVisualAmountPercentageDiff
        {
            get => _linkedProductVisualAmountPercentageDiff;
            set
            {
                if (!Equals(_linkedProductVisualAmountPercentageDiff, value))
                {
                    _linkedProductVisualAmountPercentageDiff = value;
                    NotifyOfPropertyChange(() => LinkedProductVisualAmountPercentageDiff);
                }
            }
        }

        private double? _linkedProductConsumption;
        /// <summary>
        /// LinkedProductConsumption
        /// </summary>
        public double? LinkedProductConsumption
        {
            get => _linkedProductConsumption;
            set
            {
                if (!Equals(_linkedProductConsumption, value))
                {
                    _linkedProductConsumption = value;
                    // LinkedProductConsumption is the right operand of
                    // LinkedProductConsumptionDiff, so that property is announced too.
                    NotifyOfPropertyChange(() => LinkedProductConsumptionDiff);
                    NotifyOfPropertyChange(() => LinkedProductConsumption);
                }
            }
        }

        /// <summary>
        /// LinkedProductConsumptionDiff
        /// </summary>
        [JsonIgnore]
        public double? LinkedProductConsumptionDiff
        {
            get
            {
                var consumption = Consumption;
                var linkedProductConsumption = LinkedProductConsumption;

                // Each value is read once into a local. The result is null unless both exist;
                // otherwise it is this row's consumption minus the linked product's. For example,
                // 120 against 100 gives 20, and 80 against 100 gives -20.
                if (!consumption.HasValue || !linkedProductConsumption.HasValue)
                {
                    return null;
                }
                return consumption.Value - linkedProductConsumption.Value;
            }
        }

        private double? _previousSolutionConsumption;
        /// <summary>
        /// PreviousSolutionConsumption
        /// </summary>
        public double? PreviousSolutionConsumption
        {
            get => _previousSolutionConsumption;
            set
            {
                if (!Equals(_previousSolutionConsumption, value))
                {
                    _previousSolutionConsumption = value;
                    // PreviousSolutionConsumption is the right operand of ConsumptionDiff, so that
                    // property is announced with it.
                    NotifyOfPropertyChange(() => ConsumptionDiff);
                    NotifyOfPropertyChange(() => PreviousSolutionConsumption);
                }
            }
        }

        /// <summary>
        /// ConsumptionDiff
        /// </summary>
        [JsonIgnore]
        public double? ConsumptionDiff
        {
            get
            {
                var consumption = Consumption;
                var previousSolutionConsumption = PreviousSolutionConsumption;

                // A missing current or previous consumption gives null rather than being treated
                // as 0. With 50 now and 65 in the previous solution, the result is -15.
                if (!consumption.HasValue || !previousSolutionConsumption.HasValue)
                {
                    return null;
                }
                return consumption.Value - previousSolutionConsumption.Value;
            }
        }

        private double? _visualPreviousSolutionAmountAbsolute;
        /// <summary>
        /// VisualPreviousSolutionAmountAbsolute
        /// </summary>
        public double? VisualPreviousSolutionAmountAbsolute
        {
            get => _visualPreviousSolutionAmountAbsolute;
            set
            {
                if (!Equals(_visualPreviousSolutionAmountAbsolute, value))
                {
                    _visualPreviousSolutionAmountAbsolute = value;
                    // VisualAmountAbsoluteDiff subtracts this value, so it is announced whenever
                    // the previous absolute amount changes.
                    NotifyOfPropertyChange(() => VisualAmountAbsoluteDiff);
                    NotifyOfPropertyChange(() => VisualPreviousSolutionAmountAbsolute);
                }
            }
        }

        /// <summary>
        /// VisualAmountAbsoluteDiff
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountAbsoluteDiff
        {
            get
            {
                var visualAmountAbsolute = VisualAmountAbsolute;
                var visualPreviousSolutionAmountAbsolute = VisualPreviousSolutionAmountAbsolute;

                // The absolute amount change against the previous solution; for example, 1000 now
                // and 950 before gives 50. This is computed whatever the constraint type is, not
                // only for Absolute rows.
                if (!visualAmountAbsolute.HasValue || !visualPreviousSolutionAmountAbsolute.HasValue)
                {
                    return null;
                }
                return visualAmountAbsolute.Value - visualPreviousSolutionAmountAbsolute.Value;
            }
        }

        private double? _visualPreviousSolutionAmountPercentage;
        /// <summary>
        /// VisualPreviousSolutionAmountPercentage
        /// </summary>
        public double? VisualPreviousSolutionAmountPercentage
        {
            get => _visualPreviousSolutionAmountPercentage;
            set
            {
                if (!Equals(_visualPreviousSolutionAmountPercentage, value))
                {
                    _visualPreviousSolutionAmountPercentage = value;
                    // VisualAmountPercentageDiff subtracts this value, so it is announced whenever
                    // the previous percentage changes.
                    NotifyOfPropertyChange(() => VisualAmountPercentageDiff);
                    NotifyOfPropertyChange(() => VisualPreviousSolutionAmountPercentage);
                }
            }
        }

        /// <summary>
        /// VisualAmountPercentageDiff
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountPercentageDiff
        {
            get
            {
                var visualAmountPercentage = VisualAmountPercentage;
                var visualPreviousSolutionAmountPercentage = VisualPreviousSolutionAmountPercentage;

                // Null unless both percentages exist; otherwise the current minus the previous, so
                // 12.5 now against 10 before gives 2.5.
                if (!visualAmountPercentage.HasValue || !visualPreviousSolutionAmountPercentage.HasValue)
                {
                    return null;
                }
                return visualAmountPercentage.Value - visualPreviousSolutionAmountPercentage.Value;
            }
        }

        private string _error;
        /// <summary>
        /// <see cref="IDataErrorInfo" />
        /// </summary>
        [JsonIgnore]
        public string Error
        {
            get => _error;
            set
            {
                if (!string.Equals(_error, value, StringComparison.Ordinal))
                {
                    // Holds the row-level IDataErrorInfo message, normally written through
                    // SetEntityError. Because the property is excluded from JSON, an error message
                    // is not carried through serialization.
                    _error = value;
                    NotifyOfPropertyChange(() => Error);
                }
            }
        }

        /// <summary>
        /// <see cref="IDataErrorInfo" />
        /// </summary>
        [JsonIgnore]
        public string this[string columnName]
        {
            get
            {
                // Returns null for every column name, so per-cell validation reports nothing. Any
                // message for this row must go through Error.
                return null;
            }
        }

        /// <summary>
        /// SetEntityError
        /// </summary>
        /// <param name="message"></param>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            // Stores the token's translated text as the row error; message must be non-null.
            // Storing the same text again raises no notification.
            Error = message.TokenTranslatedValue;
        }

        /// <summary>
        /// Both row colors are excluded from JSON, so a deserialized row starts with default colors
        /// until they are assigned.
        /// </summary>
        private NorrorelColor _rowColor;

        /// <summary>
        /// <see cref="IHasCustomRowColor" />
        /// </summary>
        [JsonIgnore]
        public NorrorelColor RowColor
        {
            get => _rowColor;
            set
            {
                if (!Equals(_rowColor, value))
                {
                    _rowColor = value;
                    NotifyOfPropertyChange(() => RowColor);
                }
            }
        }

        private NorrorelColor _alternateRowColor;

        /// <summary>
        /// <see cref="IHasCustomRowColor" />
        /// </summary>
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get => _alternateRowColor;
            set
            {
                if (!Equals(_alternateRowColor, value))
                {
                    _alternateRowColor = value;
                    NotifyOfPropertyChange(() => AlternateRowColor);
                }
            }
        }

        public override string ToString()
        {
            // String concatenation treats a null part as empty. Code "R1" with Description "Feed"
            // gives "R1 - Feed", and a null Code gives " - Feed".
            return Code + " - " + Description;
        }

        private double? _visualForecastValue;
        /// <summary>
        /// VisualForecastValue
        /// </summary>
        public double? VisualForecastValue
        {
            get => _visualForecastValue;
            set
            {
                if (!Equals(_visualForecastValue, value))
                {
                    _visualForecastValue = value;
                    NotifyOfPropertyChange(() => VisualForecastValue);
                }
            }
        }

        #endregion IMultiblendRecipeRow
    }
}
