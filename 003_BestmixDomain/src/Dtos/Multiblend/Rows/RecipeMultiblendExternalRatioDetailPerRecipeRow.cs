/*
 * Holds one row that pairs a formula, identified by a domain type name and an id, with one
 * external material constraint and that constraint's displayed amounts, limits, costs and
 * consumption figures. A row is usually built with the formula typed id and percentual flag, then
 * filled by SetFormula with formula metadata and by SetExternalMaterialConstraint with constraint
 * values; both return the row, so calls can chain. Each setter returns early when the value is
 * unchanged; otherwise it stores the value and notifies for itself and for every computed property
 * that reads it. Computed members such as the typed ids, the Is… flags, VisualAmountOnType, the
 * diffs and Image are derived on each read and store nothing. All read-only flags follow IsFixed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Linq;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend.Rows
{
    /// <summary>
    /// Four members carry DomainKeyField markers, numbered 1 to 4 in this order: ConstraintId,
    /// ConstraintTypeName, Id and FormulaTypeName. The row also implements IDataErrorInfo:
    /// row-level error text is held in Error, and the indexer supplies per-column errors.
    /// </summary>
    public class RecipeMultiblendExternalRatioDetailPerRecipeRow : OverwritableObjectWithListObjects, IMaterialsDetailPerRecipeRow<BestmixFormulaExtraMaterialConstraintType>, IMultiblendRecipeRow, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor
    {
        #region Properties
		/// <summary>
		/// Only the constructor and this property touch the flag. No computed member here reads it,
		/// so its setter notifies only for itself.
		/// </summary>
		private bool isPercentual;
        public bool IsPercentual
        {
            get
            {
                return this.isPercentual;
            }
            set
            {
                // The equality check returns before any notification, so assigning the same value
                // again raises nothing. Every setter here follows this pattern.
                if (this.isPercentual == value)
                {
                    return;
                }
				
                // The field is written before the notification, so a listener that reads the
                // property back sees the new value.
                this.isPercentual = value;
                this.NotifyOfPropertyChange(nameof(this.IsPercentual));
            }
        }
        private bool isFixed;
        public bool IsFixed
        {
            get
            {
                return this.isFixed;
            }
            set
            {
                if (this.isFixed == value)
                {
                    return;
                }

                this.isFixed = value;
                // Every Is…Readonly flag returns IsReadonly, which returns IsFixed, so all of them
                // must be notified here. Image is included because a fixed non-product row shows
                // the fixed-recipe image.
                this.NotifyOfPropertyChange(nameof(this.IsReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsSwingActiveReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsTypeReadOnly));
                this.NotifyOfPropertyChange(nameof(this.IsMinimumReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsMaximumReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsLowerLimitReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsUpperLimitReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsRootMinimumReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsRootMaximumReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsProductionMinimumReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsCapacityReadonly));
                this.NotifyOfPropertyChange(nameof(this.IsStepValueReadonly));
                this.NotifyOfPropertyChange(nameof(this.Image));
                this.NotifyOfPropertyChange(nameof(this.IsFixed));
            }
        }

        private bool isManual;
        public bool IsManual
        {
            get
            {
                return this.isManual;
            }
            set
            {
                if (this.isManual == value)
                {
                    return;
                }

                this.isManual = value;
                // Manual state only matters to Image on the non-product path, and only when the
                // row is neither blocked nor fixed.
                this.NotifyOfPropertyChange(nameof(this.Image));
                this.NotifyOfPropertyChange(nameof(this.IsManual));
            }
        }

        /// <summary>
        /// Single source for every column's read-only state; the per-column flags below forward to
        /// it, so changing this one line changes them all.
        /// </summary>
        public bool IsReadonly => this.IsFixed;

        /// <summary>
        /// Swing activation is also locked when neither swing bound is set. Example: not fixed,
        /// swing minimum null, swing maximum 5 gives HasSwingConstraintValue true, so the flag is
        /// false and editable; with both bounds null it is true.
        /// </summary>
        public bool IsSwingActiveReadonly => this.IsReadonly || !this.HasSwingConstraintValue;

        public bool IsTypeReadOnly => this.IsReadonly;

        public bool IsMinimumReadonly => this.IsReadonly;

        public bool IsMaximumReadonly => this.IsReadonly;

        public bool IsLowerLimitReadonly => this.IsReadonly;

        public bool IsUpperLimitReadonly => this.IsReadonly;

        public bool IsRootMinimumReadonly => this.IsReadonly;

        public bool IsRootMaximumReadonly => this.IsReadonly;

        public bool IsProductionMinimumReadonly => this.IsReadonly;

        public bool IsCapacityReadonly => this.IsReadonly;

        public bool IsStepValueReadonly => this.IsReadonly;

		private int constraintId;
        /// <summary>
        /// First domain key member. It also forms half of MaterialTypedId, so that property is
        /// notified too.
        /// </summary>
        [DomainKeyField(1)]
        public int ConstraintId
        {
            get
            {
                return this.constraintId;
            }
            set
            {
                if (this.constraintId == value)
                {
                    return;
                }
				
                this.constraintId = value;
                // MaterialTypedId is rebuilt from ConstraintTypeName and ConstraintId on each
                // read, so a change to either must announce it.
                this.NotifyOfPropertyChange(nameof(this.MaterialTypedId));
                this.NotifyOfPropertyChange(nameof(this.ConstraintId));
            }
        }
		
		private string constraintTypeName;
        [DomainKeyField(2)]
        public string ConstraintTypeName
        {
            get
            {
                return this.constraintTypeName;
            }
            set
            {
                // Ordinal comparison: case differences count as a change, and two nulls count as
                // equal, so no notification fires for them.
                if (string.Equals(this.constraintTypeName, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.constraintTypeName = value;
                // The constraint type name drives ConstraintType, TranslatedConstraintType,
                // MaterialTypedId, VisualAmountOnType and each Is… constraint flag. All of them
                // are listed so bound values refresh together.
                this.NotifyOfPropertyChange(nameof(this.ConstraintType));
                this.NotifyOfPropertyChange(nameof(this.TranslatedConstraintType));
                this.NotifyOfPropertyChange(nameof(this.MaterialTypedId));
                this.NotifyOfPropertyChange(nameof(this.IsAbsolute));
                this.NotifyOfPropertyChange(nameof(this.VisualAmountOnType));
                this.NotifyOfPropertyChange(nameof(this.IsAbsoluteDM));
                this.NotifyOfPropertyChange(nameof(this.IsAbsoluteRef));
                this.NotifyOfPropertyChange(nameof(this.IsAmountMain));
                this.NotifyOfPropertyChange(nameof(this.IsAmountDMMain));
                this.NotifyOfPropertyChange(nameof(this.IsAmountRefMain));
                this.NotifyOfPropertyChange(nameof(this.IsAmountConcentrate));
                this.NotifyOfPropertyChange(nameof(this.ConstraintTypeName));
            }
        }
		
		/// <summary>
		/// The typed constraint is looked up by name on every read and nothing is cached. The
		/// stored name stays the single source of truth, and only the name is serialized.
		/// </summary>
		[JsonIgnore]
        public BestmixFormulaExtraMaterialConstraintType ConstraintType
        {
            get
            {
                return BestmixFormulaExtraMaterialConstraintType.GetByName(this.ConstraintTypeName);
            }
            set
            {
                // The static Equals accepts null on either side, so clearing an already empty type
                // is a no-op.
                if (Equals(this.ConstraintType, value))
                {
                    return;
                }
				
                // A null value writes a null name through value?.Name. The name setter already
                // notifies for every name-derived property.
                this.ConstraintTypeName = value?.Name;
                this.NotifyOfPropertyChange(nameof(this.TranslatedConstraintType));
                this.NotifyOfPropertyChange(nameof(this.ConstraintType));
            }
        }

        [JsonIgnore]
        public BestmixFormulaExtraMaterialConstraintType TranslatedConstraintType
        {
            get
            {
                // The translation uses both TranslatedEnumKey and the current type's name, which
                // is why the TranslatedEnumKey setter notifies this property as well.
                return FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintType(this.TranslatedEnumKey, this.ConstraintType?.Name);
            }
            set
            {
                if (Equals(this.TranslatedConstraintType, value))
                {
                    return;
                }

                // Writing the translated type goes through ConstraintType, so only the underlying
                // type's name is kept. A translated instance and a plain one with the same name
                // store identical state.
                this.ConstraintType = value;
                this.NotifyOfPropertyChange(nameof(this.TranslatedConstraintType));
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(this.ConstraintTypeName, this.ConstraintId);

        /// <summary>
        /// Stored and notified only; no member shown here reads it.
        /// </summary>
        private string previousConstraintTypeName;
        public string PreviousConstraintTypeName
        {
            get
            {
                return this.previousConstraintTypeName;
            }
            set
            {
                if (string.Equals(this.previousConstraintTypeName, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.previousConstraintTypeName = value;
                this.NotifyOfPropertyChange(nameof(this.PreviousConstraintTypeName));
            }
        }

        /// <summary>
        /// Key passed to the translation helper together with the constraint type name; changing it
        /// changes TranslatedConstraintType.
        /// </summary>
        private string translatedEnumKey;
        public string TranslatedEnumKey
        {
            get
            {
                return this.translatedEnumKey;
            }
            set
            {
                if (string.Equals(this.translatedEnumKey, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.translatedEnumKey = value;
                this.NotifyOfPropertyChange(nameof(this.TranslatedConstraintType));
                this.NotifyOfPropertyChange(nameof(this.TranslatedEnumKey));
            }
        }

        /// <summary>
        /// Filled from the constraintTypeFilterToken argument of either
        /// SetExternalMaterialConstraint overload; nothing here reads it back.
        /// </summary>
        private string possibleConstraintTypesFilterValue;
        public string PossibleConstraintTypesFilterValue
        {
            get
            {
                return this.possibleConstraintTypesFilterValue;
            }
            set
            {
                if (string.Equals(this.possibleConstraintTypesFilterValue, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.possibleConstraintTypesFilterValue = value;
                this.NotifyOfPropertyChange(nameof(this.PossibleConstraintTypesFilterValue));
            }
        }

		private int id;
        /// <summary>
        /// Third key member and the id half of FormulaTypedId. The constructor fills it from the
        /// typed id's Id.
        /// </summary>
        [DomainKeyField(3)]
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                if (this.id == value)
                {
                    return;
                }
				
                this.id = value;
                // FormulaTypedId combines FormulaTypeName and Id, so it is notified from both
                // setters.
                this.NotifyOfPropertyChange(nameof(this.FormulaTypedId));
                this.NotifyOfPropertyChange(nameof(this.Id));
            }
        }
		
		private string formulaTypeName;
        /// <summary>
        /// Fourth key member. Besides the formula identity, it decides whether the row counts as
        /// recipe or product.
        /// </summary>
        [DomainKeyField(4)]
        public string FormulaTypeName
        {
            get
            {
                return this.formulaTypeName;
            }
            set
            {
                if (string.Equals(this.formulaTypeName, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.formulaTypeName = value;
                // FormulaType, Image, FormulaTypedId, IsRecipe and IsProduct are all derived from
                // this name. Image is included because IsProduct picks its branch and FormulaType
                // supplies its default image.
                this.NotifyOfPropertyChange(nameof(this.FormulaType));
                this.NotifyOfPropertyChange(nameof(this.Image));
                this.NotifyOfPropertyChange(nameof(this.FormulaTypedId));
                this.NotifyOfPropertyChange(nameof(this.IsRecipe));
                this.NotifyOfPropertyChange(nameof(this.IsProduct));
                this.NotifyOfPropertyChange(nameof(this.FormulaTypeName));
            }
        }

        [JsonIgnore]
        public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(this.FormulaTypeName);
        
        [JsonIgnore]
        public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(this.FormulaTypeName, this.Id);

        [JsonIgnore]
        public bool IsRecipe => DomainTypeHelper.IsRecipe(this.FormulaTypeName);

        [JsonIgnore]
        public bool IsProduct => DomainTypeHelper.IsProduct(this.FormulaTypeName);

        /// <summary>
        /// Parameterless constructor for JSON deserialization. Every field keeps its language
        /// default, so SiteId starts at 0 rather than the -1 that SetFormula uses for a missing
        /// site.
        /// </summary>
        [JsonConstructor]
        public RecipeMultiblendExternalRatioDetailPerRecipeRow()
        {
        }

        /// <summary>
        /// Splits the typed id into FormulaTypeName and Id through the property setters, so the
        /// same change checks and notifications apply as for later edits.
        /// </summary>
        public RecipeMultiblendExternalRatioDetailPerRecipeRow(NorrorelTypedId formulaTypedId, bool isPercentual)
        {
            this.FormulaTypeName = formulaTypedId.DomainTypeName;
            this.Id = formulaTypedId.Id;
            this.IsPercentual = isPercentual;
        }

        /// <summary>
        /// Copies formula metadata into the row and returns the same instance for chaining.
        /// formula, formula.Model and formula.Model.ListFormula are dereferenced without checks, so
        /// a null anywhere on that path throws NullReferenceException. Site, Customer and Status go
        /// through null-conditional access, so a missing one yields null instead.
        /// </summary>
        public RecipeMultiblendExternalRatioDetailPerRecipeRow SetFormula(FormulaData formula)
        {
            this.HasAbsoluteComposition = formula.HasAbsoluteComposition;
			this.HasValidReferenceNutrientAndValue = formula.HasValidReferenceNutrientAndValue;
            this.HasEvaporation = formula.HasEvaporation;
            // The formula's EvaporationFactor goes into EvaporationFactorMain; the separate
            // EvaporationFactor property is not set by this method.
            this.EvaporationFactorMain = formula.EvaporationFactor;
            this.Code = formula.Model.ListFormula.Code;
            this.Description = formula.Model.ListFormula.DescriptionText;
            this.ExtendedDescription = formula.Model.ListFormula.ExtendedDescriptionText;
            var site = formula.Model.ListFormula.Site;
            // -1 marks a missing site, so SiteId never reads as 0 after this call unless the
            // site's own Id is 0.
            this.SiteId = site?.Id ?? -1;
            this.Site = site?.DescriptionOrNoDescription;
            this.Customer = formula.Model.ListFormula.Customer?.DescriptionOrNoDescription;
            this.Version = formula.Model.ListFormula.DisplayVersion;
            this.Status = formula.Model.ListFormula.Status?.DescriptionOrNoDescription;
			this.IsBlocked = formula.Model.ListFormula.BlockedRecipe;
			// Blocked, fixed, manual and active-product state all feed Image. Each setter notifies
			// Image, so the icon settles on the final combination once this method returns.
			this.IsFixed = formula.IsCompositionFixed;
			this.IsManual = formula.IsManual;
			this.IsActiveProduct = formula.Model.IsActiveProduct;
			return this;
        }
		
		/// <summary>
		/// Copied from the formula in SetFormula; stored and notified only.
		/// </summary>
		private bool hasAbsoluteComposition;
        public bool HasAbsoluteComposition 
        {
            get
            {
                return this.hasAbsoluteComposition;
            }
            set
            {
                if (this.hasAbsoluteComposition == value)
                {
                    return;
                }
				
                this.hasAbsoluteComposition = value;
                this.NotifyOfPropertyChange(nameof(this.HasAbsoluteComposition));
            }
        }

        private bool hasValidReferenceNutrientAndValue; 
        public bool HasValidReferenceNutrientAndValue 
        {
            get
            {
                return this.hasValidReferenceNutrientAndValue;
            }
            set
            {
                if (this.hasValidReferenceNutrientAndValue == value)
                {
                    return;
                }
				
                this.hasValidReferenceNutrientAndValue = value;
                this.NotifyOfPropertyChange(nameof(this.HasValidReferenceNutrientAndValue));
            }
        }
		
		private bool hasEvaporation;
        public bool HasEvaporation
        {
            get
            {
                return this.hasEvaporation;
            }
            set
            {
                if (this.hasEvaporation == value)
                {
                    return;
                }
				
                this.hasEvaporation = value;
                this.NotifyOfPropertyChange(nameof(this.HasEvaporation));
            }
        }

		/// <summary>
		/// Holds the formula's evaporation factor as copied by SetFormula, kept apart from
		/// EvaporationFactor, which nothing in this class sets.
		/// </summary>
		private double evaporationFactorMain;
		public double EvaporationFactorMain
		{
			get
			{
				return this.evaporationFactorMain;
			}
			set
			{
				// Exact double comparison. NaN never equals itself, so assigning NaN over NaN
				// still stores it and notifies.
				if (this.evaporationFactorMain == value)
				{
					return;
				}
				
				this.evaporationFactorMain = value;
				this.NotifyOfPropertyChange(nameof(this.EvaporationFactorMain));
			}
		}

        private double evaporationFactor;
        public double EvaporationFactor
        {
            get
            {
                return this.evaporationFactor;
            }
            set
            {
                if (this.evaporationFactor == value)
                {
                    return;
                }

                this.evaporationFactor = value;
                this.NotifyOfPropertyChange(nameof(this.EvaporationFactor));
            }
        }

        /// <summary>
        /// Code and Description also form the ToString text.
        /// </summary>
        private string code;
        public string Code
        {
            get
            {
                return this.code;
            }
            set
            {
                if (string.Equals(this.code, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.code = value;
                this.NotifyOfPropertyChange(nameof(this.Code));
            }
        }
		
		private string description;
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (string.Equals(this.description, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.description = value;
                this.NotifyOfPropertyChange(nameof(this.Description));
            }
        }
		
		private string extendedDescription;
        public string ExtendedDescription
        {
            get
            {
                return this.extendedDescription;
            }
            set
            {
                if (string.Equals(this.extendedDescription, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.extendedDescription = value;
                this.NotifyOfPropertyChange(nameof(this.ExtendedDescription));
            }
        }

        private string customer;
        public string Customer
        {
            get
            {
                return this.customer;
            }
            set
            {
                if (string.Equals(this.customer, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.customer = value;
                this.NotifyOfPropertyChange(nameof(this.Customer));
            }
        }
		
		/// <summary>
		/// Lifted == on int?: two nulls are equal and null differs from any number, so setting null
		/// over null is a no-op.
		/// </summary>
		private int? version;
        public int? Version
        {
            get
            {
                return this.version;
            }
            set
            {
                if (this.version == value)
                {
                    return;
                }
				
                this.version = value;
                this.NotifyOfPropertyChange(nameof(this.Version));
            }
        }

		private string status;
        public string Status
        {
            get
            {
                return this.status;
            }
            set
            {
                if (string.Equals(this.status, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.status = value;
                this.NotifyOfPropertyChange(nameof(this.Status));
            }
        }
		
		/// <summary>
		/// Blocking takes priority in Image on both branches. A blocked row shows the
		/// blocked-recipe or blocked-product image whatever its fixed, manual or active state.
		/// </summary>
		private bool isBlocked;
        public bool IsBlocked
        {
            get
            {
                return this.isBlocked;
            }
            set
            {
                if (this.isBlocked == value)
                {
                    return;
                }
                
                this.isBlocked = value;
                this.NotifyOfPropertyChange(nameof(this.Image));
                this.NotifyOfPropertyChange(nameof(this.IsBlocked));
            }
        }

		/// <summary>
		/// Active-product state only changes Image for product rows that are not blocked.
		/// </summary>
		private bool isActiveProduct;
        public bool IsActiveProduct
        {
            get
            {
                return this.isActiveProduct;
            }
            set
            {
                if (this.isActiveProduct == value)
                {
                    return;
                }
                
                this.isActiveProduct = value;
                this.NotifyOfPropertyChange(nameof(this.Image));
                this.NotifyOfPropertyChange(nameof(this.IsActiveProduct));
            }
        }

		/// <summary>
		/// -1 after SetFormula when the formula has no site; the display name is kept separately in
		/// Site.
		/// </summary>
		private int siteId;
        public int SiteId
        {
            get
            {
                return this.siteId;
            }
            set
            {
                if (this.siteId == value)
                {
                    return;
                }
				
                this.siteId = value;
                this.NotifyOfPropertyChange(nameof(this.SiteId));
            }
        }
		
		private string site;
        public string Site
        {
            get
            {
                return this.site;
            }
            set
            {
                if (string.Equals(this.site, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.site = value;
                this.NotifyOfPropertyChange(nameof(this.Site));
            }
        }

		/// <summary>
		/// Decision tree, evaluated on every read. For non-products: blocked, then fixed, then
		/// manual, else the formula type's own image. For products: blocked, then active, else the
		/// plain product image. Example: a recipe row with IsBlocked false, IsFixed false and
		/// IsManual true yields RecipeManual.
		/// </summary>
		[JsonIgnore]
        public NorrorelImage Image
        {
            get
            {
                if (!this.IsProduct)
                {
                    if (!this.IsBlocked)
                    {
                        if (!this.IsFixed)
                        {
                            if (!this.IsManual)
                            {
                                return this.FormulaType.Image;
                            }
                            return BestmixImage.RecipeManual;
                        }
                        else
                        {
                            return BestmixImage.FixedRecipe;
                        }
                    }
                    else
                    {
                        return BestmixImage.BlockedRecipe;
                    }
                }
                else
                {
                    if (!this.IsBlocked)
                    {
                        if (!this.IsActiveProduct)
                        {
                            return BestmixImage.Product;
                        }
                        else
                        {
                            return BestmixImage.ActiveProduct;
                        }
                    }
                    else
                    {
                        return BestmixImage.BlockedProduct;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the constraint's identity, use flag, limits, amounts and costs into the row and
        /// returns the row for chaining. The type name is set before the amounts, though
        /// VisualAmountOnType is notified on each amount change anyway. Source cost members map to
        /// differently named targets: VisualCostUnit to VisualCostPerUnit, VisualCostFrom to
        /// VisualFrom, VisualCostTill to VisualTill.
        /// </summary>
        public RecipeMultiblendExternalRatioDetailPerRecipeRow SetExternalMaterialConstraint(ExternalMaterialConstraint externalMaterialConstraint, string constraintTypeFilterToken)
        {
            this.ConstraintId = externalMaterialConstraint.Id;
            this.ConstraintTypeName = externalMaterialConstraint.ConstraintTypeName;
            this.Use = externalMaterialConstraint.Use;
            this.VisualMinimum = externalMaterialConstraint.VisualMinimum;
            this.VisualMaximum = externalMaterialConstraint.VisualMaximum;
            this.VisualLowerLimit = externalMaterialConstraint.VisualLowerLimit;
            this.VisualUpperLimit = externalMaterialConstraint.VisualUpperLimit;
            this.VisualRootMinimum = externalMaterialConstraint.VisualRootMinimum;
            this.VisualRootMaximum  = externalMaterialConstraint.VisualRootMaximum;
            this.VisualAmountAbsolute = externalMaterialConstraint.VisualAmountAbsolute;
            this.VisualAmountPercentage = externalMaterialConstraint.VisualAmountPercentage;
            this.VisualAmountPercentageDM = externalMaterialConstraint.VisualAmountPercentageDM;
            this.VisualAmountPercentageRef = externalMaterialConstraint.VisualAmountPercentageRef;
            this.VisualAmountPercentageConcentrate = externalMaterialConstraint.VisualAmountPercentageConcentrate;
            this.VisualCostPerUnit = externalMaterialConstraint.VisualCostUnit;
            this.VisualStdCostPerUnit = externalMaterialConstraint.VisualStdCostPerUnit;
            this.VisualFrom = externalMaterialConstraint.VisualCostFrom;
            this.VisualTill = externalMaterialConstraint.VisualCostTill;
            this.PossibleConstraintTypesFilterValue = constraintTypeFilterToken;
            return this;
        }

        /// <summary>
        /// Same copy as the other overload, but the absolute amount comes from the amountAbsolute
        /// argument, which may be null, instead of from the constraint. VisualRootMinimum and
        /// VisualRootMaximum are not assigned here, so they keep whatever values the row already
        /// held.
        /// </summary>
        public RecipeMultiblendExternalRatioDetailPerRecipeRow SetExternalMaterialConstraint(double? amountAbsolute, ExternalMaterialConstraint externalMaterialConstraint, string constraintTypeFilterToken)
        {
            this.ConstraintId = externalMaterialConstraint.Id;
            this.ConstraintTypeName = externalMaterialConstraint.ConstraintTypeName;
            this.Use = externalMaterialConstraint.Use;
            this.VisualMinimum = externalMaterialConstraint.VisualMinimum;
            this.VisualMaximum = externalMaterialConstraint.VisualMaximum;
            this.VisualLowerLimit = externalMaterialConstraint.VisualLowerLimit;
            this.VisualUpperLimit = externalMaterialConstraint.VisualUpperLimit;
            this.VisualAmountAbsolute = amountAbsolute;
            this.VisualAmountPercentage = externalMaterialConstraint.VisualAmountPercentage;
            this.VisualAmountPercentageDM = externalMaterialConstraint.VisualAmountPercentageDM;
            this.VisualAmountPercentageRef = externalMaterialConstraint.VisualAmountPercentageRef;
            this.VisualAmountPercentageConcentrate = externalMaterialConstraint.VisualAmountPercentageConcentrate;
            this.VisualCostPerUnit = externalMaterialConstraint.VisualCostUnit;
            this.VisualStdCostPerUnit = externalMaterialConstraint.VisualStdCostPerUnit;
            this.VisualFrom = externalMaterialConstraint.VisualCostFrom;
            this.VisualTill = externalMaterialConstraint.VisualCostTill;
            this.PossibleConstraintTypesFilterValue = constraintTypeFilterToken;
            return this;
        }

        /// <summary>
        /// Copied from the constraint's Use by both SetExternalMaterialConstraint overloads; stored
        /// only.
        /// </summary>
        private bool use;
        public bool Use
        {
            get
            {
                return this.use;
            }
            set
            {
                if (this.use == value)
                {
                    return;
                }
                
                this.use = value;
                this.NotifyOfPropertyChange(nameof(this.Use));
            }
        }

		private double? visualMinimum;
        public double? VisualMinimum
        {
            get
            {
                return this.visualMinimum;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and null versus any number as
                // different, so clearing a value notifies but clearing it twice does not.
                if (Nullable.Equals(this.visualMinimum, value))
                {
                    return;
                }
				
                this.visualMinimum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualMinimum));
            }
        }
        
		private double? visualMaximum;
        public double? VisualMaximum
        {
            get
            {
                return this.visualMaximum;
            }
            set
            {
                if (Nullable.Equals(this.visualMaximum, value))
                {
                    return;
                }
				
                this.visualMaximum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualMaximum));
            }
        }
        
		private double? visualLowerLimit;
        public double? VisualLowerLimit
        {
            get
            {
                return this.visualLowerLimit;
            }
            set
            {
                if (Nullable.Equals(this.visualLowerLimit, value))
                {
                    return;
                }
				
                this.visualLowerLimit = value;
                this.NotifyOfPropertyChange(nameof(this.VisualLowerLimit));
            }
        }
        
		private double? visualUpperLimit;
        public double? VisualUpperLimit
        {
            get
            {
                return this.visualUpperLimit;
            }
            set
            {
                if (Nullable.Equals(this.visualUpperLimit, value))
                {
                    return;
                }
				
                this.visualUpperLimit = value;
                this.NotifyOfPropertyChange(nameof(this.VisualUpperLimit));
            }
        }
        
		private double? visualRootMinimum;
        public double? VisualRootMinimum
        {
            get
            {
                return this.visualRootMinimum;
            }
            set
            {
                if (Nullable.Equals(this.visualRootMinimum, value))
                {
                    return;
                }
				
                this.visualRootMinimum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualRootMinimum));
            }
        }

        private double? visualRootMaximum;
        public double? VisualRootMaximum
        {
            get
            {
                return this.visualRootMaximum;
            }
            set
            {
                if (Nullable.Equals(this.visualRootMaximum, value))
                {
                    return;
                }

                this.visualRootMaximum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualRootMaximum));
            }
        }

        /// <summary>
        /// Stored only. Whether it may be edited is exposed separately through
        /// IsSwingActiveReadonly.
        /// </summary>
        private bool swingActive;
        public bool SwingActive
        {
            get
            {
                return this.swingActive;
            }
            set
            {
                if (this.swingActive == value)
                {
                    return;
                }

                this.swingActive = value;
                this.NotifyOfPropertyChange(nameof(this.SwingActive));
            }
        }

        private double? visualSwingMinimum;
        public double? VisualSwingMinimum
        {
            get
            {
                return this.visualSwingMinimum;
            }
            set
            {
                if (Nullable.Equals(this.visualSwingMinimum, value))
                {
                    return;
                }

                this.visualSwingMinimum = value;
                // Either swing bound can flip HasSwingConstraintValue, which in turn controls
                // IsSwingActiveReadonly, so both are notified alongside the bound itself.
                this.NotifyOfPropertyChange(nameof(this.HasSwingConstraintValue));
                this.NotifyOfPropertyChange(nameof(this.IsSwingActiveReadonly));
                this.NotifyOfPropertyChange(nameof(this.VisualSwingMinimum));
            }
        }

        private double? visualSwingMaximum;
        public double? VisualSwingMaximum
        {
            get
            {
                return this.visualSwingMaximum;
            }
            set
            {
                if (Nullable.Equals(this.visualSwingMaximum, value))
                {
                    return;
                }

                this.visualSwingMaximum = value;
                this.NotifyOfPropertyChange(nameof(this.HasSwingConstraintValue));
                this.NotifyOfPropertyChange(nameof(this.IsSwingActiveReadonly));
                this.NotifyOfPropertyChange(nameof(this.VisualSwingMaximum));
            }
        }

        /// <summary>
        /// True as soon as one bound is non-null; a bound of 0 still counts as set.
        /// </summary>
        public bool HasSwingConstraintValue => this.VisualSwingMinimum != null || this.VisualSwingMaximum != null;

		/// <summary>
		/// Production minimum and capacity are not set by either SetExternalMaterialConstraint
		/// overload or by SetFormula; they are filled elsewhere through the setters.
		/// </summary>
		private double? visualProductionMinimum;
        public double? VisualProductionMinimum
        {
            get
            {
                return this.visualProductionMinimum;
            }
            set
            {
                if (Nullable.Equals(this.visualProductionMinimum, value))
                {
                    return;
                }
				
                this.visualProductionMinimum = value;
                this.NotifyOfPropertyChange(nameof(this.VisualProductionMinimum));
            }
        }
		
		private double? visualCapacity;
        public double? VisualCapacity
        {
            get
            {
                return this.visualCapacity;
            }
            set
            {
                if (Nullable.Equals(this.visualCapacity, value))
                {
                    return;
                }
				
                this.visualCapacity = value;
                this.NotifyOfPropertyChange(nameof(this.VisualCapacity));
            }
        }

        /// <summary>
        /// Source flags for the production minimum, capacity and step value. They are stored and
        /// notified only; nothing here reads them.
        /// </summary>
        private bool productionMinimumFromMaterialInfo;
        public bool ProductionMinimumFromMaterialInfo
        {
            get
            {
                return this.productionMinimumFromMaterialInfo;
            }
            set
            {
                if (this.productionMinimumFromMaterialInfo == value)
                {
                    return;
                }
				
                this.productionMinimumFromMaterialInfo = value;
                this.NotifyOfPropertyChange(nameof(this.ProductionMinimumFromMaterialInfo));
            }
        }
		
		private bool capacityFromMaterialInfo;
        public bool CapacityFromMaterialInfo
        {
            get
            {
                return this.capacityFromMaterialInfo;
            }
            set
            {
                if (this.capacityFromMaterialInfo == value)
                {
                    return;
                }
				
                this.capacityFromMaterialInfo = value;
                this.NotifyOfPropertyChange(nameof(this.CapacityFromMaterialInfo));
            }
        }
		
		private bool productionMinimumFromProductionParameters;
        public bool ProductionMinimumFromProductionParameters
        {
            get
            {
                return this.productionMinimumFromProductionParameters;
            }
            set
            {
                if (this.productionMinimumFromProductionParameters == value)
                {
                    return;
                }
				
                this.productionMinimumFromProductionParameters = value;
                this.NotifyOfPropertyChange(nameof(this.ProductionMinimumFromProductionParameters));
            }
        }
		
		private bool capacityFromProductionParameters;
        public bool CapacityFromProductionParameters
        {
            get
            {
                return this.capacityFromProductionParameters;
            }
            set
            {
                if (this.capacityFromProductionParameters == value)
                {
                    return;
                }
				
                this.capacityFromProductionParameters = value;
                this.NotifyOfPropertyChange(nameof(this.CapacityFromProductionParameters));
            }
        }
		
		/// <summary>
		/// Step value is stored only; its editability follows IsStepValueReadonly.
		/// </summary>
		private double? visualStepValue;
        public double? VisualStepValue
        {
            get
            {
                return this.visualStepValue;
            }
            set
            {
                if (Nullable.Equals(this.visualStepValue, value))
                {
                    return;
                }
				
                this.visualStepValue = value;
                this.NotifyOfPropertyChange(nameof(this.VisualStepValue));
            }
        }
		
		private bool stepValueFromMaterialInfo;
        public bool StepValueFromMaterialInfo
        {
            get
            {
                return this.stepValueFromMaterialInfo;
            }
            set
            {
                if (this.stepValueFromMaterialInfo == value)
                {
                    return;
                }
				
                this.stepValueFromMaterialInfo = value;
                this.NotifyOfPropertyChange(nameof(this.StepValueFromMaterialInfo));
            }
        }
		
		private bool stepValueFromProductionParameters;
        public bool StepValueFromProductionParameters
        {
            get
            {
                return this.stepValueFromProductionParameters;
            }
            set
            {
                if (this.stepValueFromProductionParameters == value)
                {
                    return;
                }
				
                this.stepValueFromProductionParameters = value;
                this.NotifyOfPropertyChange(nameof(this.StepValueFromProductionParameters));
            }
        }
		
		private bool stepValueFromLoadingSheet;
        public bool StepValueFromLoadingSheet
        {
            get
            {
                return this.stepValueFromLoadingSheet;
            }
            set
            {
                if (this.stepValueFromLoadingSheet == value)
                {
                    return;
                }
				
                this.stepValueFromLoadingSheet = value;
                this.NotifyOfPropertyChange(nameof(this.StepValueFromLoadingSheet));
            }
        }

        /// <summary>
        /// Filled from the constraint's VisualCostUnit.
        /// </summary>
        private double? visualCostPerUnit;
        public double? VisualCostPerUnit
        {
            get
            {
                return this.visualCostPerUnit;
            }
            set
            {
                if (Nullable.Equals(this.visualCostPerUnit, value))
                {
                    return;
                }

                this.visualCostPerUnit = value;
                this.NotifyOfPropertyChange(nameof(this.VisualCostPerUnit));
            }
        }

        private double? visualStdCostPerUnit;
        public double? VisualStdCostPerUnit
        {
            get
            {
                return this.visualStdCostPerUnit;
            }
            set
            {
                if (Nullable.Equals(this.visualStdCostPerUnit, value))
                {
                    return;
                }

                this.visualStdCostPerUnit = value;
                this.NotifyOfPropertyChange(nameof(this.VisualStdCostPerUnit));
            }
        }
        
		/// <summary>
		/// VisualFrom and VisualTill receive the constraint's VisualCostFrom and VisualCostTill.
		/// </summary>
		private double? visualFrom;
        public double? VisualFrom
        {
            get
            {
                return this.visualFrom;
            }
            set
            {
                if (Nullable.Equals(this.visualFrom, value))
                {
                    return;
                }
				
                this.visualFrom = value;
                this.NotifyOfPropertyChange(nameof(this.VisualFrom));
            }
        }
		
		private double? visualTill;
        public double? VisualTill
        {
            get
            {
                return this.visualTill;
            }
            set
            {
                if (Nullable.Equals(this.visualTill, value))
                {
                    return;
                }
				
                this.visualTill = value;
                this.NotifyOfPropertyChange(nameof(this.VisualTill));
            }
        }
        
		/// <summary>
		/// Consumption is the minuend of both LinkedProductConsumptionDiff and ConsumptionDiff, so
		/// both are notified here.
		/// </summary>
		private double? consumption;
        public double? Consumption
        {
            get
            {
                return this.consumption;
            }
            set
            {
                if (Nullable.Equals(this.consumption, value))
                {
                    return;
                }
				
                this.consumption = value;
                this.NotifyOfPropertyChange(nameof(this.LinkedProductConsumptionDiff));
                this.NotifyOfPropertyChange(nameof(this.ConsumptionDiff));
                this.NotifyOfPropertyChange(nameof(this.Consumption));
            }
        }

        private double? visualAmountAbsolute;
        public double? VisualAmountAbsolute
        {
            get
            {
                return this.visualAmountAbsolute;
            }
            set
            {
                if (Nullable.Equals(this.visualAmountAbsolute, value))
                {
                    return;
                }

                this.visualAmountAbsolute = value;
                // The absolute amount feeds VisualAmountOnType, used when the constraint type is
                // Absolute, and VisualAmountAbsoluteDiff.
                this.NotifyOfPropertyChange(nameof(this.VisualAmountOnType));
                this.NotifyOfPropertyChange(nameof(this.VisualAmountAbsoluteDiff));
                this.NotifyOfPropertyChange(nameof(this.VisualAmountAbsolute));
            }
        }

        private double? visualAmountPercentage;
        public double? VisualAmountPercentage
        {
            get
            {
                return this.visualAmountPercentage;
            }
            set
            {
                if (Nullable.Equals(this.visualAmountPercentage, value))
                {
                    return;
                }

                this.visualAmountPercentage = value;
                // The plain percentage feeds VisualAmountOnType for AmountMain rows and the
                // percentage diff.
                this.NotifyOfPropertyChange(nameof(this.VisualAmountOnType));
                this.NotifyOfPropertyChange(nameof(this.VisualAmountPercentageDiff));
                this.NotifyOfPropertyChange(nameof(this.VisualAmountPercentage));
            }
        }

        private double? visualAmountPercentageDM;
        public double? VisualAmountPercentageDM
        {
            get
            {
                return this.visualAmountPercentageDM;
            }
            set
            {
                if (Nullable.Equals(this.visualAmountPercentageDM, value))
                {
                    return;
                }

                this.visualAmountPercentageDM = value;
                // The DM, Ref and Concentrate percentages feed only VisualAmountOnType; none of
                // them has a diff property.
                this.NotifyOfPropertyChange(nameof(this.VisualAmountOnType));
                this.NotifyOfPropertyChange(nameof(this.VisualAmountPercentageDM));
            }
        }

        private double? visualAmountPercentageRef;
        public double? VisualAmountPercentageRef
        {
            get
            {
                return this.visualAmountPercentageRef;
            }
            set
            {
                if (Nullable.Equals(this.visualAmountPercentageRef, value))
                {
                    return;
                }

                this.visualAmountPercentageRef = value;
                this.NotifyOfPropertyChange(nameof(this.VisualAmountOnType));
                this.NotifyOfPropertyChange(nameof(this.VisualAmountPercentageRef));
            }
        }

        private double? visualAmountPercentageConcentrate;
        public double? VisualAmountPercentageConcentrate
        {
            get
            {
                return this.visualAmountPercentageConcentrate;
            }
            set
            {
                if (Nullable.Equals(this.visualAmountPercentageConcentrate, value))
                {
                    return;
                }

                this.visualAmountPercentageConcentrate = value;
                this.NotifyOfPropertyChange(nameof(this.VisualAmountOnType));
                this.NotifyOfPropertyChange(nameof(this.VisualAmountPercentageConcentrate));
            }
        }

        /// <summary>
        /// Picks the amount that matches the constraint type, testing in order Absolute,
        /// AmountMain, AmountDMMain, AmountRefMain, AmountConcentrate. Example: with the
        /// AmountDMMain name it returns VisualAmountPercentageDM. AbsoluteDM, AbsoluteRef, a null
        /// name or any other name fall through to null.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountOnType => (this.IsAbsolute ? this.VisualAmountAbsolute : (this.IsAmountMain ? this.VisualAmountPercentage : (this.IsAmountDMMain ? this.VisualAmountPercentageDM : (this.IsAmountRefMain ? this.VisualAmountPercentageRef : (this.IsAmountConcentrate ? this.VisualAmountPercentageConcentrate : null)))));

        /// <summary>
        /// Stored only; neither Set method fills it.
        /// </summary>
        private double? visualRoundedWeight;
        public double? VisualRoundedWeight
        {
            get
            {
                return this.visualRoundedWeight;
            }
            set
            {
                if (Nullable.Equals(this.visualRoundedWeight, value))
                {
                    return;
                }
				
                this.visualRoundedWeight = value;
                this.NotifyOfPropertyChange(nameof(this.VisualRoundedWeight));
            }
        }
        
		private string amountBaseName;
        /// <summary>
        /// Only the name is stored and serialized; AmountBase is resolved from it on each read.
        /// </summary>
        public string AmountBaseName
        {
            get
            {
                return this.amountBaseName;
            }
            set
            {
                if (string.Equals(this.amountBaseName, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.amountBaseName = value;
                this.NotifyOfPropertyChange(nameof(this.AmountBase));
                this.NotifyOfPropertyChange(nameof(this.AmountBaseName));
            }
        }

        [JsonIgnore]
        public BestmixAmountBase AmountBase => BestmixAmountBase.GetByName(this.AmountBaseName);
        
		[JsonIgnore]
        public bool IsAbsolute => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.Absolute.Name;

        [JsonIgnore]
        public bool IsAbsoluteDM => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM.Name;

        [JsonIgnore]
        public bool IsAbsoluteRef => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name;

        [JsonIgnore]
        public bool IsAmountMain => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountMain.Name;

        [JsonIgnore]
        public bool IsAmountDMMain => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountDMMain.Name;

        [JsonIgnore]
        public bool IsAmountRefMain => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name;

        [JsonIgnore]
        public bool IsAmountBasis => false;

        [JsonIgnore]
        public bool IsAmountConcentrate => this.ConstraintTypeName == BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name;

        /// <summary>
        /// Linked-product amounts and their diffs are plain stored values; unlike
        /// LinkedProductConsumptionDiff, the diffs here are assigned from outside rather than
        /// computed.
        /// </summary>
        private double? linkedProductVisualAmountAbsolute;
        public double? LinkedProductVisualAmountAbsolute
        {
            get
            {
                return this.linkedProductVisualAmountAbsolute;
            }
            set
            {
                if (Nullable.Equals(this.linkedProductVisualAmountAbsolute, value))
                {
                    return;
                }

                this.linkedProductVisualAmountAbsolute = value;
                this.NotifyOfPropertyChange(nameof(this.LinkedProductVisualAmountAbsolute));
            }
        }

        private double? linkedProductVisualAmountAbsoluteDiff;
        public double? LinkedProductVisualAmountAbsoluteDiff
        {
            get
            {
                return this.linkedProductVisualAmountAbsoluteDiff;
            }
            set
            {
                if (Nullable.Equals(this.linkedProductVisualAmountAbsoluteDiff, value))
                {
                    return;
                }
				
                this.linkedProductVisualAmountAbsoluteDiff = value;
                this.NotifyOfPropertyChange(nameof(this.LinkedProductVisualAmountAbsoluteDiff));
            }
        }

        private double? linkedProductVisualAmountPercentage;
        public double? LinkedProductVisualAmountPercentage
        {
            get
            {
                return this.linkedProductVisualAmountPercentage;
            }
            set
            {
                if (Nullable.Equals(this.linkedProductVisualAmountPercentage, value))
                {
                    return;
                }

                this.linkedProductVisualAmountPercentage = value;
                this.NotifyOfPropertyChange(nameof(this.LinkedProductVisualAmountPercentage));
            }
        }

        private double? linkedProductVisualAmountPercentageDiff;
        public double? LinkedProductVisualAmountPercentageDiff
        {
            get
            {
                return this.linkedProductVisualAmountPercentageDiff;
            }
            set
            {
                if (Nullable.Equals(this.linkedProductVisualAmountPercentageDiff, value))
                {
                    return;
                }
				
                this.linkedProductVisualAmountPercentageDiff = value;
                this.NotifyOfPropertyChange(nameof(this.LinkedProductVisualAmountPercentageDiff));
            }
        }

        /// <summary>
        /// Subtrahend of LinkedProductConsumptionDiff, which is notified from here and from the
        /// Consumption setter.
        /// </summary>
        private double? linkedProductConsumption;
        public double? LinkedProductConsumption
        {
            get
            {
                return this.linkedProductConsumption;
            }
            set
            {
                if (Nullable.Equals(this.linkedProductConsumption, value))
                {
                    return;
                }
                
                this.linkedProductConsumption = value;
				this.NotifyOfPropertyChange(nameof(this.LinkedProductConsumptionDiff));
                this.NotifyOfPropertyChange(nameof(this.LinkedProductConsumption));
            }
        }

        [JsonIgnore]
        public double? LinkedProductConsumptionDiff => this.Consumption != null && this.LinkedProductConsumption != null ? ((double?)this.Consumption.GetValueOrDefault() - this.LinkedProductConsumption.GetValueOrDefault()) : (double?)null;
		
		/// <summary>
		/// Subtrahend of ConsumptionDiff.
		/// </summary>
		private double? previousSolutionConsumption;
        public double? PreviousSolutionConsumption
        {
            get
            {
                return this.previousSolutionConsumption;
            }
            set
            {
                if (Nullable.Equals(this.previousSolutionConsumption, value))
                {
                    return;
                }
				
                this.previousSolutionConsumption = value;
				this.NotifyOfPropertyChange(nameof(this.ConsumptionDiff));
                this.NotifyOfPropertyChange(nameof(this.PreviousSolutionConsumption));
            }
        }

        [JsonIgnore]
        public double? ConsumptionDiff => this.Consumption != null && this.PreviousSolutionConsumption != null ? ((double?)this.Consumption.GetValueOrDefault() - this.PreviousSolutionConsumption.GetValueOrDefault()) : (double?)null;

		/// <summary>
		/// Subtrahend of VisualAmountAbsoluteDiff; notified together with it.
		/// </summary>
		private double? visualPreviousSolutionAmountAbsolute;
        public double? VisualPreviousSolutionAmountAbsolute
        {
            get
            {
                return this.visualPreviousSolutionAmountAbsolute;
            }
            set
            {
                if (Nullable.Equals(this.visualPreviousSolutionAmountAbsolute, value))
                {
                    return;
                }
				
                this.visualPreviousSolutionAmountAbsolute = value;
				this.NotifyOfPropertyChange(nameof(this.VisualAmountAbsoluteDiff));
                this.NotifyOfPropertyChange(nameof(this.VisualPreviousSolutionAmountAbsolute));
            }
        }

        [JsonIgnore]
        public double? VisualAmountAbsoluteDiff => this.VisualAmountAbsolute != null && this.VisualPreviousSolutionAmountAbsolute != null ? ((double?)this.VisualAmountAbsolute.GetValueOrDefault() - this.VisualPreviousSolutionAmountAbsolute.GetValueOrDefault()) : (double?)null;

        		private double? visualPreviousSolutionAmountPercentage;
        public double? VisualPreviousSolutionAmountPercentage
        {
            get
            {
                return this.visualPreviousSolutionAmountPercentage;
            }
            set
            {
                if (Nullable.Equals(this.visualPreviousSolutionAmountPercentage, value))
                {
                    return;
                }
				
                this.visualPreviousSolutionAmountPercentage = value;
				this.NotifyOfPropertyChange(nameof(this.VisualAmountPercentageDiff));
                this.NotifyOfPropertyChange(nameof(this.VisualPreviousSolutionAmountPercentage));
            }
        }

        [JsonIgnore]
        public double? VisualAmountPercentageDiff => this.VisualAmountPercentage != null && this.VisualPreviousSolutionAmountPercentage != null ? ((double?)this.VisualAmountPercentage.GetValueOrDefault() - this.VisualPreviousSolutionAmountPercentage.GetValueOrDefault()) : (double?)null;

        /// <summary>
        /// Row-level error text, set directly or through SetEntityError; it is not serialized.
        /// </summary>
        private string error;

        [JsonIgnore]
        public string Error
        {
            get
            {
                return this.error;
            }
            set
            {
                if (string.Equals(this.error, value, System.StringComparison.Ordinal))
                {
                    return;
                }
				
                this.error = value;
                this.NotifyOfPropertyChange(nameof(this.Error));
            }
        }

        [JsonIgnore]
        public string this[string columnName] => null;
        
        /// <summary>
        /// Stores only the token's translated text, so the row keeps no link to the token and the
        /// message will not follow a later language change.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            this.Error = message.TokenTranslatedValue;
        }

        /// <summary>
        /// Row colors are excluded from JSON and have to be reassigned after deserialization.
        /// </summary>
        private NorrorelColor rowColor;
		[JsonIgnore]
        public NorrorelColor RowColor
        {
            get
            {
                return this.rowColor;
            }
            set
            {
                // The static Equals accepts null on either side, so clearing an unset color is a
                // no-op.
                if (Equals(this.rowColor, value))
                {
                    return;
                }

                this.rowColor = value;
                this.NotifyOfPropertyChange(nameof(this.RowColor));
            }
        }

        private NorrorelColor alternateRowColor;
        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            get
            {
                return this.alternateRowColor;
            }
            set
            {
                if (Equals(this.alternateRowColor, value))
                {
                    return;
                }

                this.alternateRowColor = value;
                this.NotifyOfPropertyChange(nameof(this.AlternateRowColor));
            }
        }

        public override string ToString()
        {
            // string.Concat turns a null part into an empty string. Example: a null Code with
            // Description "Mix" gives " - Mix" rather than throwing.
            return string.Concat(this.Code, " - ", this.Description);
        }
        #endregion

        /// <summary>
        /// Stored only; neither SetFormula nor either SetExternalMaterialConstraint overload fills
        /// it.
        /// </summary>
        private double? visualForecastValue;
        public double? VisualForecastValue
        {
            get
            {
                return this.visualForecastValue;
            }
            set
            {
                if (Nullable.Equals(this.visualForecastValue, value))
                {
                    return;
                }

                this.visualForecastValue = value;
                this.NotifyOfPropertyChange(nameof(this.VisualForecastValue));
            }
        }
    }
}
