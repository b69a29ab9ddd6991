/*
 * Holds one bindable row of multiblend material consumption data that pairs a material with a
 * recipe or product, and derives its consumption and its differences to a linked product and to a
 * previous solution. The constructor fills the formula key, node, forecast and scale factor.
 * Chained setters then fill the rest, each returning the same instance: SetFormula,
 * SetCompositionValueWithConstraint, SetMaterialSwingConstraint, SetLinkedProductCompositionValue
 * and SetProductOnly. Each stored value sits behind a setter that raises change notifications for
 * itself and for every computed property that reads it, so Consumption, the lock flags and Image
 * refresh when their inputs change. Computed members carry JsonIgnore and are rebuilt from stored
 * names.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.Dtos.Multiblend.PreviousSolution;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

#region ReSharper Disable

// ReSharper disable VirtualMemberCallInConstructor
// ReSharper disable InheritdocConsiderUsage
// ReSharper disable PartialMethodWithSinglePart
// ReSharper disable PartialTypeWithSinglePart
// ReSharper disable RedundantOverriddenMember
// ReSharper disable ClassNeverInstantiated.Local
// ReSharper disable UnusedMethodReturnValue.Local
// ReSharper disable AccessToDisposedClosure
// ReSharper disable SuggestVarOrType_Elsewhere
// ReSharper disable HeapView.ObjectAllocation.Evident

#endregion

#region Suppressions

// ReSharper disable RedundantExtendsListEntry
// ReSharper disable SuggestVarOrType_BuiltInTypes
// ReSharper disable SuggestVarOrType_SimpleTypes

#endregion

public class RecipeMultiblendMaterialConsumptionDetailPerRecipeRow : OverwritableObjectWithListObjects, IMaterialsDetailPerRecipeRow<BestmixFormulaMaterialConstraintType>, IMultiblendRecipeRow, INorrorelErrorInfo, IDataErrorInfo, IHasCustomRowColor
{
	#region Data
		/// <summary>
		/// Backing fields for the properties below. Code assigns them through their properties so
		/// notifications fire. The setters compare old and new values first, so an unchanged
		/// assignment raises nothing.
		/// </summary>
		private int nodeId;
		/// <summary>
		/// Stored and notified on its own. Consumption reads visualForecast, not this field, so
		/// setting it changes no computed column.
		/// </summary>
		private double? visualForecastValue;
		private bool isPercentual;
		private bool isFixedRecipe;
		private bool isManualRecipe;
		private bool productOnlyMaterial;
		private double? factorVisualAmountAbsoluteMain;
		private int materialId;
		private string materialTypeName;
		private int id;
		private string formulaTypeName;
		private bool hasAbsoluteComposition;
		private bool hasValidReferenceNutrientAndValue;
		private bool hasEvaporation;
		/// <summary>
		/// evaporationFactorMain comes from the main formula in SetFormula. evaporationFactor comes
		/// from the parent node in SetCompositionValue and falls back to 1 when there is no
		/// composition value. Consumption uses one or the other depending on IsPercentual.
		/// </summary>
		private double evaporationFactorMain;
		private double evaporationFactor;
		private string code;
		private string description;
		private string extendedDescription;
		private string customer;
		private int? version;
		private string status;
		private bool isBlocked;
		private bool isActiveProduct;
		private int siteId;
		private string site;
		private string constraintTypeName;
		private string previousConstraintTypeName;
		private string translatedEnumKey;
		private string possibleConstraintTypesFilterValue;
		private string enzymeTypeName;
		private bool actualAvailable;
		private bool use;
		private double? visualMinimum;
		private double? visualMaximum;
		private double? visualLowerLimit;
		private double? visualUpperLimit;
		private double? visualRootMinimum;
		private double? visualRootMaximum;
		private bool swingActive;
		private double? visualSwingMinimum;
		private double? visualSwingMaximum;
		private double? visualProductionMinimum;
		private double? visualCapacity;
		private bool productionMinimumFromMaterialInfo;
		private bool capacityFromMaterialInfo;
		private bool productionMinimumFromProductionParameters;
		private bool capacityFromProductionParameters;
		private double? visualStepValue;
		private bool stepValueFromMaterialInfo;
		private bool stepValueFromProductionParameters;
		private bool stepValueFromLoadingSheet;
		private double? visualCostPerUnit;
		private double? visualStdCostPerUnit;
		private double? visualFrom;
		private double? visualTill;
		private double? visualAmountAbsolute;
		private double? visualAmountPercentage;
		private double? visualAmountOnType;
		private double? visualRoundedWeight;
		private string amountBaseName;
		private bool alwaysShow;
		private double? displaySequence;
		private double? linkedProductVisualAmountAbsolute;
		private double? linkedProductVisualAmountAbsoluteDiff;
		private double? linkedProductVisualAmountPercentage;
		private double? linkedProductVisualAmountPercentageDiff;
		private double? linkedProductConsumption;
		private double? previousSolutionConsumption;
		private double? visualPreviousSolutionAmountAbsolute;
		private double? visualPreviousSolutionAmountPercentage;
		/// <summary>
		/// Entity-level message exposed through IDataErrorInfo.Error; the column indexer never
		/// supplies per-column messages.
		/// </summary>
		private string error;
		private string rowColorName;
		private string alternateRowColorName;
		private double? visualForecast;
	#endregion Data

	#region Construction and Destruction
		/// <summary>
		/// Newtonsoft.Json uses this empty constructor and then assigns the serialized properties
		/// through their setters, so notifications fire during deserialization. JsonIgnore members
		/// are recomputed from the stored names rather than read from the payload.
		/// </summary>
		[JsonConstructor]
		public RecipeMultiblendMaterialConsumptionDetailPerRecipeRow()
		{

		}

		/// <summary>
		/// Seeds the row key and those Consumption inputs that come from the surrounding node.
		/// Every other value stays at its default until the chained setters run.
		/// </summary>
		public RecipeMultiblendMaterialConsumptionDetailPerRecipeRow(NorrorelTypedId formulaTypedId, int nodeId, double? visualForecast, bool isPercentual, double? factorVisualAmountAbsoluteMain)
		{
			// FormulaTypeName is set here, before any Set call, because IsProduct and Image derive
			// from it. SetMaterialConstraint reads IsProduct when no constraint is given.
			FormulaTypeName            		   = formulaTypedId.DomainTypeName;
			Id            				   		   = formulaTypedId.Id;
			NodeId                                 = nodeId;
			IsPercentual                           = isPercentual;
			VisualForecast                         = visualForecast;
			FactorVisualAmountAbsoluteMain = factorVisualAmountAbsoluteMain;
		}

		/// <summary>
		/// SetMaterialConstraint must run first. SetCompositionValue passes ConstraintTypeName to
		/// MaterialTreeVisualAmountOnTypeHelper when it computes VisualAmountOnType, so swapping
		/// the calls would base the on-type amount on a stale or empty constraint type.
		/// Previous-solution values do not depend on either call and are applied last.
		/// </summary>
		public RecipeMultiblendMaterialConsumptionDetailPerRecipeRow SetCompositionValueWithConstraint(CompositionValue? compositionValue, VisualAmountsMainNodeData visualAmountsMain, MaterialConstraint materialConstraint, string constraintTypeFilterToken, PreviousSolutionFormulaComposition? previousSolutionVisualValues = null)
		{
			SetMaterialConstraint(           materialConstraint  : materialConstraint, constraintTypeFilterToken: constraintTypeFilterToken);
			SetCompositionValue(			compositionValue	:compositionValue, visualAmountsMain: visualAmountsMain);
			SetPreviousSolutionValues(      previousSolutionVisualValues);
			return this;
		}

		/// <summary>
		/// Clearing the fixed and manual flags leaves ProductOnlyMaterial as the only reason for
		/// IsReadonly to hold. Switching FormulaTypeName to the recipe type name makes IsRecipe,
		/// IsProduct and Image re-evaluate against that name. The product-only colours are stored
		/// as names through the RowColor setters.
		/// </summary>
		public RecipeMultiblendMaterialConsumptionDetailPerRecipeRow SetProductOnly()
		{
			IsFixedRecipe               = false;
			IsManualRecipe              = false;
			RowColor                    = BestmixColor.ProductOnlyMaterial;
			AlternateRowColor           = BestmixColor.ProductOnlyMaterialAlternate;
			FormulaTypeName             = BestmixDomainType.Recipe.Name;
			ProductOnlyMaterial         = true;
			return this;
		}

		#endregion Construction and Destruction

		#region FormulaMaterialConsumption

		public int NodeId
		{
			get => nodeId;
			set => this.SetAndNotifyIfChanged("NodeId", ref nodeId, value);
		}

		public double? VisualForecastValue
		{
			get => visualForecastValue;
			set => this.SetAndNotifyIfChanged("VisualForecastValue", ref visualForecastValue, value);
		}

		/// <summary>
		/// Chooses which branch of GetVisualConsumption applies, so the setter re-announces
		/// Consumption and both differences that subtract from it.
		/// </summary>
		public bool IsPercentual
		{
			get => isPercentual;
			set
			{
				if (isPercentual == value)
					return;
				isPercentual = value;
				this.NotifyOfPropertyChange("Consumption");
				this.NotifyOfPropertyChange("LinkedProductConsumptionDiff");
				this.NotifyOfPropertyChange("ConsumptionDiff");
				this.NotifyOfPropertyChange("IsPercentual");
			}
		}

		/// <summary>
		/// IsReadonly and Image both read this flag, so every lock flag built on IsReadonly is
		/// re-announced along with Image.
		/// </summary>
		public bool IsFixedRecipe
		{
			get => isFixedRecipe;
			set
			{
				if (isFixedRecipe == value)
					return;
				isFixedRecipe = value;
				this.NotifyOfPropertyChange("IsReadonly");
				this.NotifyOfPropertyChange("IsSwingActiveReadonly");
				this.NotifyOfPropertyChange("IsTypeReadOnly");
				this.NotifyOfPropertyChange("IsMinimumReadonly");
				this.NotifyOfPropertyChange("IsMaximumReadonly");
				this.NotifyOfPropertyChange("IsLowerLimitReadonly");
				this.NotifyOfPropertyChange("IsUpperLimitReadonly");
				this.NotifyOfPropertyChange("IsRootMinimumReadonly");
				this.NotifyOfPropertyChange("IsRootMaximumReadonly");
				this.NotifyOfPropertyChange("IsProductionMinimumReadonly");
				this.NotifyOfPropertyChange("IsCapacityReadonly");
				this.NotifyOfPropertyChange("IsStepValueReadonly");
				this.NotifyOfPropertyChange("Image");
				this.NotifyOfPropertyChange("IsFixedRecipe");
			}
		}

		/// <summary>
		/// Apart from its own binding, only Image reads this flag, in the recipe branch after the
		/// blocked and fixed checks.
		/// </summary>
		public bool IsManualRecipe
		{
			get => isManualRecipe;
			set
			{
				if (isManualRecipe == value)
					return;
				isManualRecipe = value;
				this.NotifyOfPropertyChange("Image");
				this.NotifyOfPropertyChange("IsManualRecipe");
			}
		}

		/// <summary>
		/// Re-announces the same lock flags as IsFixedRecipe but not Image, which does not read
		/// this flag.
		/// </summary>
		public bool ProductOnlyMaterial
		{
			get => productOnlyMaterial;
			set
			{
				if (productOnlyMaterial == value)
					return;
				productOnlyMaterial = value;
				this.NotifyOfPropertyChange("IsReadonly");
				this.NotifyOfPropertyChange("IsSwingActiveReadonly");
				this.NotifyOfPropertyChange("IsTypeReadOnly");
				this.NotifyOfPropertyChange("IsMinimumReadonly");
				this.NotifyOfPropertyChange("IsMaximumReadonly");
				this.NotifyOfPropertyChange("IsLowerLimitReadonly");
				this.NotifyOfPropertyChange("IsUpperLimitReadonly");
				this.NotifyOfPropertyChange("IsRootMinimumReadonly");
				this.NotifyOfPropertyChange("IsRootMaximumReadonly");
				this.NotifyOfPropertyChange("IsProductionMinimumReadonly");
				this.NotifyOfPropertyChange("IsCapacityReadonly");
				this.NotifyOfPropertyChange("IsStepValueReadonly");
				this.NotifyOfPropertyChange("ProductOnlyMaterial");
			}
		}

		/// <summary>
		/// Root of all per-column lock flags: a fixed recipe or a product-only material locks every
		/// column below. The other flags add enzyme checks. For example, on an unlocked row whose
		/// enzyme type is on inclusion rate, Maximum and RootMaximum stay editable while Minimum,
		/// both limits, RootMinimum, production minimum, capacity and step value are locked.
		/// </summary>
		public bool IsReadonly => IsFixedRecipe || ProductOnlyMaterial;

		/// <summary>
		/// Swing activation is editable only while a swing minimum or maximum exists. With both
		/// null it stays locked even on an otherwise editable row.
		/// </summary>
		public bool IsSwingActiveReadonly => IsReadonly || !HasSwingConstraintValue;

		/// <summary>
		/// Enzyme rows cannot change their constraint type, whether or not the enzyme works on
		/// inclusion rate.
		/// </summary>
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
		/// Multiplied into Consumption. A null factor makes Consumption, ConsumptionDiff and
		/// LinkedProductConsumptionDiff null.
		/// </summary>
		public double? FactorVisualAmountAbsoluteMain
		{
			get => factorVisualAmountAbsoluteMain;
			set
			{
				if (Nullable.Equals(factorVisualAmountAbsoluteMain, value))
					return;
				factorVisualAmountAbsoluteMain = value;
				this.NotifyOfPropertyChange("Consumption");
				this.NotifyOfPropertyChange("LinkedProductConsumptionDiff");
				this.NotifyOfPropertyChange("ConsumptionDiff");
				this.NotifyOfPropertyChange("FactorVisualAmountAbsoluteMain");
			}
		}
		#endregion FormulaMaterialConsumption

		#region FormulaOrProductLookUp

		/// <summary>
		/// MaterialId, MaterialTypeName, Id and FormulaTypeName carry DomainKeyField positions 1 to
		/// 4. Changing either half of a typed id re-announces the matching composed typed id.
		/// </summary>
		[DomainKeyField(1)]
		public int MaterialId
		{
			get => materialId;
			set
			{
				if (materialId == value)
					return;
				materialId = value;
				this.NotifyOfPropertyChange("MaterialTypedId");
				this.NotifyOfPropertyChange("MaterialId");
			}
		}

		[DomainKeyField(2)]
		public string MaterialTypeName
		{
			get => materialTypeName;
			set
			{
				if (string.Equals(materialTypeName, value, StringComparison.Ordinal))
					return;
				materialTypeName = value;
				this.NotifyOfPropertyChange("MaterialType");
				this.NotifyOfPropertyChange("MaterialTypedId");
				this.NotifyOfPropertyChange("MaterialTypeName");
			}
		}

		/// <summary>
		/// Resolved by name on every read rather than cached, so it always matches the current
		/// MaterialTypeName.
		/// </summary>
		[JsonIgnore]
		public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

		[JsonIgnore]
		public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, MaterialId);

		[DomainKeyField(3)]
		public int Id
		{
			get => id;
			set
			{
				if (id == value)
					return;
				id = value;
				this.NotifyOfPropertyChange("FormulaTypedId");
				this.NotifyOfPropertyChange("Id");
			}
		}
		
		/// <summary>
		/// Re-announces every member derived from the type name: FormulaType, Image,
		/// FormulaTypedId, IsRecipe and IsProduct.
		/// </summary>
		[DomainKeyField(4)]
		public string FormulaTypeName
		{
			get => formulaTypeName;
			set
			{
				if (string.Equals(formulaTypeName, value, StringComparison.Ordinal))
					return;
				formulaTypeName = value;
				this.NotifyOfPropertyChange("FormulaType");
				this.NotifyOfPropertyChange("Image");
				this.NotifyOfPropertyChange("FormulaTypedId");
				this.NotifyOfPropertyChange("IsRecipe");
				this.NotifyOfPropertyChange("IsProduct");
				this.NotifyOfPropertyChange("FormulaTypeName");
			}
		}

		[JsonIgnore]
		public NorrorelDomainType FormulaType => NorrorelDomainType.GetByName(FormulaTypeName);

		[JsonIgnore]
		public NorrorelTypedId FormulaTypedId => NorrorelTypedId.Create(FormulaTypeName, Id);

		/// <summary>
		/// IsRecipe and IsProduct are evaluated by DomainTypeHelper against the current
		/// FormulaTypeName on each read.
		/// </summary>
		[JsonIgnore]
		public bool IsRecipe => DomainTypeHelper.IsRecipe(FormulaTypeName);

		[JsonIgnore]
		public bool IsProduct => DomainTypeHelper.IsProduct(FormulaTypeName);

		#endregion FormulaOrProductLookUp
		
		#region FormulaData
		/// <summary>
		/// Copies header data and status flags from the given formula data and returns the same
		/// row. mainFormula, its Model and Model.ListFormula are dereferenced directly, whereas
		/// Site, Customer and Status are null-checked.
		/// </summary>
		public RecipeMultiblendMaterialConsumptionDetailPerRecipeRow SetFormula(FormulaData mainFormula)
        {
            HasAbsoluteComposition		   = mainFormula.HasAbsoluteComposition;
            HasValidReferenceNutrientAndValue = mainFormula.HasValidReferenceNutrientAndValue;
            HasEvaporation				   = mainFormula.HasEvaporation;
            EvaporationFactorMain		   = mainFormula.EvaporationFactor;
            Code						   = mainFormula.Model.ListFormula.Code;
            Description					   = mainFormula.Model.ListFormula.DescriptionText;
            ExtendedDescription			   = mainFormula.Model.ListFormula.ExtendedDescriptionText;
            var site		        = mainFormula.Model.ListFormula.Site;
            // A missing site yields SiteId -1 and a null Site text, so -1 marks a row without a
            // site.
            SiteId			        = ((ListObject)site)?.Id 					?? -1;
            Site							= site?.DescriptionOrNoDescription;
            Customer						= mainFormula.Model.ListFormula.Customer?.DescriptionOrNoDescription;
            Version 						= mainFormula.Model.ListFormula.DisplayVersion;
            Status							= mainFormula.Model.ListFormula.Status?.DescriptionOrNoDescription;
            IsBlocked					   = mainFormula.Model.ListFormula.BlockedRecipe;
            // The row is fixed only when this is the main formula and its composition is fixed.
            // Manual requires the model's main-recipe flag together with IsManual. Both flags feed
            // Image, and IsFixedRecipe also feeds IsReadonly.
            IsFixedRecipe				   = mainFormula.IsMainFormula && mainFormula.IsCompositionFixed;
            IsManualRecipe				   = mainFormula.Model.IsMainRecipe && mainFormula.IsManual;
            IsActiveProduct			       = mainFormula.Model.IsActiveProduct;
            return this;
        }

		public bool HasAbsoluteComposition
		{
			get => hasAbsoluteComposition;
			set => this.SetAndNotifyIfChanged("HasAbsoluteComposition", ref hasAbsoluteComposition, value);
		}

		public bool HasValidReferenceNutrientAndValue
		{
			get => hasValidReferenceNutrientAndValue;
			set => this.SetAndNotifyIfChanged("HasValidReferenceNutrientAndValue", ref hasValidReferenceNutrientAndValue, value);
		}

		public bool HasEvaporation
		{
			get => hasEvaporation;
			set => this.SetAndNotifyIfChanged("HasEvaporation", ref hasEvaporation, value);
		}

		/// <summary>
		/// Compared with plain ==, so reassigning the same factor raises nothing. The
		/// non-percentual branch of Consumption uses this factor only when
		/// EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation is set.
		/// </summary>
		public double EvaporationFactorMain
		{
			get => evaporationFactorMain;
			set
			{
				if (evaporationFactorMain == value)
					return;
				evaporationFactorMain = value;
				this.NotifyOfPropertyChange("Consumption");
				this.NotifyOfPropertyChange("LinkedProductConsumptionDiff");
				this.NotifyOfPropertyChange("ConsumptionDiff");
				this.NotifyOfPropertyChange("EvaporationFactorMain");
			}
		}

		/// <summary>
		/// Parent-node factor used by the percentual branch of Consumption. SetCompositionValue
		/// resets it to 1 when there is no composition value.
		/// </summary>
		public double EvaporationFactor
		{
			get => evaporationFactor;
			set
			{
				if (evaporationFactor == value)
					return;
				evaporationFactor = value;
				this.NotifyOfPropertyChange("Consumption");
				this.NotifyOfPropertyChange("LinkedProductConsumptionDiff");
				this.NotifyOfPropertyChange("ConsumptionDiff");
				this.NotifyOfPropertyChange("EvaporationFactor");
			}
		}
		
		#region IHasCodeExtendedDescriptionSite

		public string Code
		{
			get => code;
			set => this.SetAndNotifyIfChanged("Code", ref code, value);
		}

		public string Description
		{
			get => description;
			set => this.SetAndNotifyIfChanged("Description", ref description, value);
		}

		public string ExtendedDescription
		{
			get => extendedDescription;
			set => this.SetAndNotifyIfChanged("ExtendedDescription", ref extendedDescription, value);
		}

		public string Customer
		{
			get => customer;
			set => this.SetAndNotifyIfChanged("Customer", ref customer, value);
		}

		public int? Version
		{
			get => version;
			set => this.SetAndNotifyIfChanged("Version", ref version, value);
		}

		public string Status
		{
			get => status;
			set => this.SetAndNotifyIfChanged("Status", ref status, value);
		}
		
		/// <summary>
		/// Blocked takes precedence in both branches of Image, so a change here re-announces it.
		/// </summary>
		public bool IsBlocked
		{
			get => isBlocked;
			set
			{
				if (isBlocked == value)
					return;
				isBlocked = value;
				this.NotifyOfPropertyChange("Image");
				this.NotifyOfPropertyChange("IsBlocked");
			}
		}

		/// <summary>
		/// Only the product branch of Image reads this flag.
		/// </summary>
		public bool IsActiveProduct
		{
			get => isActiveProduct;
			set
			{
				if (isActiveProduct == value)
					return;
				isActiveProduct = value;
				this.NotifyOfPropertyChange("Image");
				this.NotifyOfPropertyChange("IsActiveProduct");
			}
		}

		public int SiteId
		{
			get => siteId;
			set => this.SetAndNotifyIfChanged("SiteId", ref siteId, value);
		}

		public string Site
		{
			get => site;
			set => this.SetAndNotifyIfChanged("Site", ref site, value);
		}
		#endregion IHasCodeExtendedDescriptionSite

		/// <summary>
		/// In both branches the blocked image comes first. For non-products the order is blocked,
		/// fixed, manual, then the formula type's own image, so a blocked fixed recipe shows the
		/// blocked image. For products the order is blocked, active, then the plain product image.
		/// </summary>
		[JsonIgnore]
		public NorrorelImage Image
		{
			get
			{
				if (!IsProduct)
					return IsBlocked
						   ? BestmixImage.BlockedRecipe
						   : IsFixedRecipe
							         ? BestmixImage.FixedRecipe
							         : IsManualRecipe
								           ? BestmixImage.RecipeManual
								           : FormulaType.Image;
				return IsBlocked 
						   ? BestmixImage.BlockedProduct
						   : IsActiveProduct
							         ? BestmixImage.ActiveProduct
							         : BestmixImage.Product;
			}
		}
		#endregion FormulaData
		#region FormulaMaterialConstraint
		/// <summary>Sets the material constraint.</summary>
		/// <param name="materialConstraint">set constraint to material.</param>
		private void SetMaterialConstraint(MaterialConstraint? materialConstraint, string constraintTypeFilterToken)
		{
			// Without a constraint the row defaults to the Amount constraint type and no enzyme.
			// Use is forced true only for products and left unchanged for other rows. Limits,
			// capacities and costs keep whatever values they already had.
			if (materialConstraint == null)
			{
				ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
				EnzymeTypeName     = EnzymeType.None.Name;

				if (IsProduct)
					Use = true;
			}
			else
			{
				MaterialId						      = materialConstraint.Id;
				MaterialTypeName						 = materialConstraint.MaterialTypeName;
				// A constraint without a type name falls back to AmountRecipe, unlike the Amount
				// default used when no constraint exists at all.
				ConstraintTypeName						  = materialConstraint.ConstraintTypeName ?? BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
				EnzymeTypeName							 = materialConstraint.EnzymeTypeName;
				ActualAvailable							  = materialConstraint.ActualAvailable;
				Use										 = materialConstraint.Use;
				VisualMinimum							  = materialConstraint.VisualMinimum;
				VisualMaximum							  = materialConstraint.VisualMaximum;
				VisualLowerLimit						  = materialConstraint.VisualLowerLimit;
				VisualUpperLimit						  = materialConstraint.VisualUpperLimit;
				VisualRootMinimum						  = materialConstraint.VisualRootMinimum;
				VisualRootMaximum						  = materialConstraint.VisualRootMaximum;
				VisualProductionMinimum					  = materialConstraint.VisualProductionMinimum;
				VisualCapacity							  = materialConstraint.VisualCapacity;
				ProductionMinimumFromMaterialInfo		  = materialConstraint.ProductionMinimumFromMaterialInfo;
				CapacityFromMaterialInfo				  = materialConstraint.CapacityFromMaterialInfo;
				ProductionMinimumFromProductionParameters = materialConstraint.ProductionMinimumFromProductionParameters;
				CapacityFromProductionParameters		  = materialConstraint.CapacityFromProductionParameters;
				VisualStepValue							  = materialConstraint.VisualStepValue;
				StepValueFromMaterialInfo				  = materialConstraint.StepValueFromMaterialInfo;
				StepValueFromProductionParameters		  = materialConstraint.StepValueFromProductionParameters;
				StepValueFromLoadingSheet				  = materialConstraint.StepValueFromLoadingSheet;
				// The cost columns map from differently named source members: VisualCostUnit,
				// VisualCostFrom and VisualCostTill.
				VisualCostPerUnit						  = materialConstraint.VisualCostUnit;
				VisualStdCostPerUnit					  = materialConstraint.VisualStdCostPerUnit;
				VisualFrom								  = materialConstraint.VisualCostFrom;
				VisualTill								  = materialConstraint.VisualCostTill;
			}

			// Assigned in both branches, so the filter token always reflects the latest call.
			PossibleConstraintTypesFilterValue = constraintTypeFilterToken;
		}
		
		/// <summary>
		/// Scales the swing bounds with lifted nullable multiplication: minimum 2 and factor 10
		/// give 20, and a null bound or null factor gives null. A null constraint leaves
		/// SwingActive and both bounds unchanged. Setting a bound re-announces
		/// HasSwingConstraintValue and IsSwingActiveReadonly.
		/// </summary>
		public RecipeMultiblendMaterialConsumptionDetailPerRecipeRow SetMaterialSwingConstraint(SwingMaterialConstraint? materialSwingConstraint, double? factorVisualSwingConstraint)
		{
			if (materialSwingConstraint != null)
			{
				SwingActive			= materialSwingConstraint.Active;
				VisualSwingMinimum 	= materialSwingConstraint.Minimum * factorVisualSwingConstraint;
				VisualSwingMaximum 	= materialSwingConstraint.Maximum * factorVisualSwingConstraint;
			}
			return this;
		}

		/// <summary>
		/// Writing the name directly leaves PreviousConstraintTypeName untouched; only the
		/// ConstraintType setter records the old name.
		/// </summary>
		public string ConstraintTypeName
		{
			get => constraintTypeName;
			set
			{
				if (string.Equals(constraintTypeName, value, StringComparison.Ordinal))
					return;
				constraintTypeName = value;
				this.NotifyOfPropertyChange("ConstraintType");
				this.NotifyOfPropertyChange("TranslatedConstraintType");
				this.NotifyOfPropertyChange("ConstraintTypeName");
			}
		}

		public string PreviousConstraintTypeName
		{
			get => previousConstraintTypeName;
			set => this.SetAndNotifyIfChanged("PreviousConstraintTypeName", ref previousConstraintTypeName, value);
		}

		/// <summary>
		/// Looked up by name on each read. The setter stores the old name in
		/// PreviousConstraintTypeName before switching, so a change from Amount to another type
		/// leaves Amount there. Assigning null clears ConstraintTypeName.
		/// </summary>
		[JsonIgnore]
		public BestmixFormulaMaterialConstraintType ConstraintType
		{
			get => BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);
			set
			{
				if (Equals(ConstraintType, value))
					return;
				PreviousConstraintTypeName = ConstraintTypeName;
				ConstraintTypeName         = value?.Name;
				this.NotifyOfPropertyChange("TranslatedConstraintType");
				this.NotifyOfPropertyChange("ConstraintType");
			}
		}

		[JsonIgnore]
		public BestmixFormulaMaterialConstraintType TranslatedConstraintType
		{
			// Resolved through the shared translated-enum tracker from TranslatedEnumKey and the
			// current type name. The setter goes through ConstraintType, so edits made in the
			// translated column also record PreviousConstraintTypeName.
			get => FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(TranslatedEnumKey, ConstraintType?.Name);
			set
			{
				if (Equals(TranslatedConstraintType, value))
					return;
				ConstraintType = value;
				this.NotifyOfPropertyChange("TranslatedConstraintType");
			}
		}

		/// <summary>
		/// The translated lookup depends on this key, so changing it re-announces
		/// TranslatedConstraintType.
		/// </summary>
		public string TranslatedEnumKey
		{
			get => translatedEnumKey;
			set
			{
				if (string.Equals(translatedEnumKey, value, StringComparison.Ordinal))
					return;
				translatedEnumKey = value;
				this.NotifyOfPropertyChange("TranslatedConstraintType");
				this.NotifyOfPropertyChange("TranslatedEnumKey");
			}
		}

		public string PossibleConstraintTypesFilterValue
		{
			get => possibleConstraintTypesFilterValue;
			set => this.SetAndNotifyIfChanged("PossibleConstraintTypesFilterValue", ref possibleConstraintTypesFilterValue, value);
		}
		
		public string EnzymeTypeName
		{
			// A null name reads as "Unknown", so EnzymeType, IsEnzyme and IsEnzymeOnInclusionRate
			// receive that name rather than null.
			get => enzymeTypeName ?? "Unknown";
			set
			{
				if (string.Equals(enzymeTypeName, value, StringComparison.Ordinal))
					return;
				// Re-announces the enzyme flags and every lock flag that reads IsEnzyme or
				// IsEnzymeOnInclusionRate. IsMaximumReadonly and IsRootMaximumReadonly read
				// neither and are left out.
				enzymeTypeName = value;
				this.NotifyOfPropertyChange("EnzymeType");
				this.NotifyOfPropertyChange("IsEnzyme");
				this.NotifyOfPropertyChange("IsTypeReadOnly");
				this.NotifyOfPropertyChange("IsEnzymeOnInclusionRate");
				this.NotifyOfPropertyChange("IsMinimumReadonly");
				this.NotifyOfPropertyChange("IsLowerLimitReadonly");
				this.NotifyOfPropertyChange("IsUpperLimitReadonly");
				this.NotifyOfPropertyChange("IsRootMinimumReadonly");
				this.NotifyOfPropertyChange("IsProductionMinimumReadonly");
				this.NotifyOfPropertyChange("IsCapacityReadonly");
				this.NotifyOfPropertyChange("IsStepValueReadonly");
				this.NotifyOfPropertyChange("EnzymeTypeName");
			}
		}

		[JsonIgnore]
		public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);

		[JsonIgnore]
		public bool IsEnzyme => EnzymeType.IsEnzyme(EnzymeType);

		[JsonIgnore]
		public bool IsEnzymeOnInclusionRate => EnzymeType.IsEnzymeOnInclusionRate(EnzymeType);

		/// <summary>
		/// StatusImage and StatusTooltip both follow this flag, so the setter re-announces them.
		/// </summary>
		public bool ActualAvailable
		{
			get => actualAvailable;
			set
			{
				if (actualAvailable == value)
					return;
				actualAvailable = value;
				this.NotifyOfPropertyChange("StatusImage");
				this.NotifyOfPropertyChange("StatusTooltip");
				this.NotifyOfPropertyChange("ActualAvailable");
			}
		}
        
		/// <summary>
		/// An available material shows the Ok image with the available tooltip; otherwise it shows
		/// Cancel with the unavailable tooltip.
		/// </summary>
		[JsonIgnore]
		public NorrorelImage   StatusImage   => ActualAvailable ? NorrorelImage.Ok                : NorrorelImage.Cancel;

		[JsonIgnore]
		public NorrorelTranslateToken StatusTooltip => ActualAvailable ? BestmixToken.Field_Available : BestmixToken.Field_UnAvailable;


		public bool Use
		{
			get => use;
			set => this.SetAndNotifyIfChanged("Use", ref use, value);
		}

		public double? VisualMinimum
		{
			get => visualMinimum;
			set => this.SetAndNotifyIfChanged("VisualMinimum", ref visualMinimum, value);
		}

		public double? VisualMaximum
		{
			get => visualMaximum;
			set => this.SetAndNotifyIfChanged("VisualMaximum", ref visualMaximum, value);
		}

		public double? VisualLowerLimit
		{
			get => visualLowerLimit;
			set => this.SetAndNotifyIfChanged("VisualLowerLimit", ref visualLowerLimit, value);
		}

		public double? VisualUpperLimit
		{
			get => visualUpperLimit;
			set => this.SetAndNotifyIfChanged("VisualUpperLimit", ref visualUpperLimit, value);
		}

		public double? VisualRootMinimum
		{
			get => visualRootMinimum;
			set => this.SetAndNotifyIfChanged("VisualRootMinimum", ref visualRootMinimum, value);
		}

		public double? VisualRootMaximum
		{
			get => visualRootMaximum;
			set => this.SetAndNotifyIfChanged("VisualRootMaximum", ref visualRootMaximum, value);
		}
		#region Swing

		public bool SwingActive
		{
			get => swingActive;
			set => this.SetAndNotifyIfChanged("SwingActive", ref swingActive, value);
		}

		/// <summary>
		/// Changing either swing bound can change whether swing activation is editable, so both
		/// bound setters re-announce the dependent flags.
		/// </summary>
		public double? VisualSwingMinimum
		{
			get => visualSwingMinimum;
			set
			{
				if (Nullable.Equals(visualSwingMinimum, value))
					return;
				visualSwingMinimum = value;
				this.NotifyOfPropertyChange("HasSwingConstraintValue");
				this.NotifyOfPropertyChange("IsSwingActiveReadonly");
				this.NotifyOfPropertyChange("VisualSwingMinimum");
			}
		}

		public double? VisualSwingMaximum
		{
			get => visualSwingMaximum;
			set
			{
				if (Nullable.Equals(visualSwingMaximum, value))
					return;
				visualSwingMaximum = value;
				this.NotifyOfPropertyChange("HasSwingConstraintValue");
				this.NotifyOfPropertyChange("IsSwingActiveReadonly");
				this.NotifyOfPropertyChange("VisualSwingMaximum");
			}
		}

		/// <summary>
		/// Either bound is enough: minimum null and maximum 5 gives true, and both null gives
		/// false.
		/// </summary>
		public bool HasSwingConstraintValue => VisualSwingMinimum.HasValue || VisualSwingMaximum.HasValue;

		#endregion Swing
		#region Capacity
		public double? VisualProductionMinimum
		{
			get => visualProductionMinimum;
			set => this.SetAndNotifyIfChanged("VisualProductionMinimum", ref visualProductionMinimum, value);
		}

		public double? VisualCapacity
		{
			get => visualCapacity;
			set => this.SetAndNotifyIfChanged("VisualCapacity", ref visualCapacity, value);
		}

		public bool ProductionMinimumFromMaterialInfo
		{
			get => productionMinimumFromMaterialInfo;
			set => this.SetAndNotifyIfChanged("ProductionMinimumFromMaterialInfo", ref productionMinimumFromMaterialInfo, value);
		}

		public bool CapacityFromMaterialInfo
		{
			get => capacityFromMaterialInfo;
			set => this.SetAndNotifyIfChanged("CapacityFromMaterialInfo", ref capacityFromMaterialInfo, value);
		}

		public bool ProductionMinimumFromProductionParameters
		{
			get => productionMinimumFromProductionParameters;
			set => this.SetAndNotifyIfChanged("ProductionMinimumFromProductionParameters", ref productionMinimumFromProductionParameters, value);
		}

		public bool CapacityFromProductionParameters
		{
			get => capacityFromProductionParameters;
			set => this.SetAndNotifyIfChanged("CapacityFromProductionParameters", ref capacityFromProductionParameters, value);
		}

		public double? VisualStepValue
		{
			get => visualStepValue;
			set => this.SetAndNotifyIfChanged("VisualStepValue", ref visualStepValue, value);
		}

		public bool StepValueFromMaterialInfo
		{
			get => stepValueFromMaterialInfo;
			set => this.SetAndNotifyIfChanged("StepValueFromMaterialInfo", ref stepValueFromMaterialInfo, value);
		}

		public bool StepValueFromProductionParameters
		{
			get => stepValueFromProductionParameters;
			set => this.SetAndNotifyIfChanged("StepValueFromProductionParameters", ref stepValueFromProductionParameters, value);
		}

		public bool StepValueFromLoadingSheet
		{
			get => stepValueFromLoadingSheet;
			set => this.SetAndNotifyIfChanged("StepValueFromLoadingSheet", ref stepValueFromLoadingSheet, value);
		}

		#endregion
		#region CostVisual

		public double? VisualCostPerUnit
		{
			get => visualCostPerUnit;
			set => this.SetAndNotifyIfChanged("VisualCostPerUnit", ref visualCostPerUnit, value);
		}

		public double? VisualStdCostPerUnit
		{
			get => visualStdCostPerUnit;
			set => this.SetAndNotifyIfChanged("VisualStdCostPerUnit", ref visualStdCostPerUnit, value);
		}

		public double? VisualFrom
		{
			get => visualFrom;
			set => this.SetAndNotifyIfChanged("VisualFrom", ref visualFrom, value);
		}

		public double? VisualTill
		{
			get => visualTill;
			set => this.SetAndNotifyIfChanged("VisualTill", ref visualTill, value);
		}

		#endregion CostVisual

		#endregion FormulaMaterialConstrain
		#region FormulaMaterialComposition	
		/// <summary>
		/// Without a composition value, only the amount base is reset to percentage and
		/// EvaporationFactor to 1, so the percentual branch of Consumption then uses the absolute
		/// amount unscaled by evaporation. Amounts, on-type value, rounded weight, AlwaysShow and
		/// sequence keep their earlier values.
		/// </summary>
		private void SetCompositionValue(CompositionValue? compositionValue, VisualAmountsMainNodeData visualAmountsMain)
		{
			if (compositionValue == null)
			{
				AmountBaseName        = BestmixAmountBase.Percentage.Name;
				EvaporationFactor     = 1;
				return;
			}

			// The absolute and percentage amounts and the parent evaporation factor come from the
			// node data, not from the composition value. Only the on-type amount and the rounded
			// weight pass through ValidateVisualValue.
			VisualAmountAbsolute   = visualAmountsMain.VisualAmountAbsoluteMain;
			VisualAmountPercentage = visualAmountsMain.VisualAmountPercentageMain;
			EvaporationFactor      = visualAmountsMain.EvaporationFactorParent;
			// Uses ConstraintTypeName, so SetMaterialConstraint must have run before this point.
			VisualAmountOnType     = ValidateVisualValue(MaterialTreeVisualAmountOnTypeHelper.VisualAmountOnType(ConstraintTypeName, compositionValue, visualAmountsMain));
			VisualRoundedWeight    = ValidateVisualValue(compositionValue.VisualRoundedWeight);
			// A composition value without an amount base name falls back to percentage, the same
			// default as the no-value case.
			AmountBaseName         = compositionValue.AmountBaseName ?? BestmixAmountBase.Percentage.Name;
			AlwaysShow             = compositionValue.AlwaysShow;
			DisplaySequence        = compositionValue.DisplaySequence;
		}

		/// <summary>
		/// Turns NaN and positive or negative infinity into null so such results show as empty.
		/// Finite values and null pass unchanged; for example 0.0/0.0 becomes null while 12.5 stays
		/// 12.5.
		/// </summary>
		private static double? ValidateVisualValue(double? visualValue)
		{
			if (visualValue.HasValue)
			{
				if (double.IsNaN(visualValue.Value) || double.IsInfinity(visualValue.Value))
				{
					visualValue = null;
				}
			}

			return visualValue;
		}

		/// <summary>
		/// Delegates to GetVisualConsumption, whose nullable arithmetic yields null when any input
		/// it uses is null. Percentual rows multiply the absolute amount by EvaporationFactor: 10 ×
		/// 0.9 × factor 2 × forecast 100 = 1800. Other rows multiply the percentage by
		/// EvaporationFactorMain when the helper flag is set, else by 1: 5 × 1.1 × 2 × 100 = 1100.
		/// </summary>
		[JsonIgnore]
		public double? Consumption
			=> GetVisualConsumption(IsPercentual, EvaporationFactorMain, EvaporationFactor, VisualAmountAbsolute, VisualAmountPercentage, FactorVisualAmountAbsoluteMain, VisualForecast);
		
		///<summary>Calculates and returns the consumption of a recipe element.</summary>
		/// <param name="isPercentual">True to base the consumption on the absolute amount and the evaporation factor; false to base it on the percentage.</param>
		/// <param name="evaporationFactor">Evaporation quantity.</param>
		/// <param name="visualAmountAbsoluteMain">amount (kg)</param>
		/// <param name="visualAmountPercentageMain">Percentage of a material in the mix</param>
		/// <param name="visualForecast">Orders for the mix or product</param>
		public static double? GetVisualConsumption(bool isPercentual, double evaporationFactorMain, double evaporationFactor, double? visualAmountAbsoluteMain, double? visualAmountPercentageMain, double? factorVisualAmountAbsoluteMain, double? visualForecast)
			=> 
			  ((isPercentual)
					   ? (visualAmountAbsoluteMain * evaporationFactor)
					   : (visualAmountPercentageMain * (EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation ? evaporationFactorMain : 1)))
			  * factorVisualAmountAbsoluteMain
			  * visualForecast;


		/// <summary>
		/// Re-announces Consumption, both consumption differences and VisualAmountAbsoluteDiff,
		/// which all read this value.
		/// </summary>
		public double? VisualAmountAbsolute
		{
			get => visualAmountAbsolute;
			set
			{
				if (Nullable.Equals(visualAmountAbsolute, value))
					return;
				visualAmountAbsolute = value;
				this.NotifyOfPropertyChange("Consumption");
				this.NotifyOfPropertyChange("LinkedProductConsumptionDiff");
				this.NotifyOfPropertyChange("ConsumptionDiff");
				this.NotifyOfPropertyChange("VisualAmountAbsoluteDiff");
				this.NotifyOfPropertyChange("VisualAmountAbsolute");
			}
		}

		/// <summary>
		/// Besides the consumption values, this drives HasCompositionValue, InComposition, Rejected
		/// and VisualAmountPercentageDiff, so all of them are re-announced.
		/// </summary>
		public double? VisualAmountPercentage
		{
			get => visualAmountPercentage;
			set
			{
				if (Nullable.Equals(visualAmountPercentage, value))
					return;
				visualAmountPercentage = value;
				this.NotifyOfPropertyChange("Consumption");
				this.NotifyOfPropertyChange("LinkedProductConsumptionDiff");
				this.NotifyOfPropertyChange("ConsumptionDiff");
				this.NotifyOfPropertyChange("HasCompositionValue");
				this.NotifyOfPropertyChange("InComposition");
				this.NotifyOfPropertyChange("Rejected");
				this.NotifyOfPropertyChange("VisualAmountPercentageDiff");
				this.NotifyOfPropertyChange("VisualAmountPercentage");
			}
		}

		public double? VisualAmountOnType
		{
			get => visualAmountOnType;
			set => this.SetAndNotifyIfChanged("VisualAmountOnType", ref visualAmountOnType, value);
		}

		public double? VisualRoundedWeight
		{
			get => visualRoundedWeight;
			set => this.SetAndNotifyIfChanged("VisualRoundedWeight", ref visualRoundedWeight, value);
		}

		/// <summary>
		/// AmountBase is looked up from this name on each read, so the setter re-announces it.
		/// </summary>
		public string AmountBaseName
		{
			get => amountBaseName;
			set
			{
				if (string.Equals(amountBaseName, value, StringComparison.Ordinal))
					return;
				amountBaseName = value;
				this.NotifyOfPropertyChange("AmountBase");
				this.NotifyOfPropertyChange("AmountBaseName");
			}
		}

		[JsonIgnore]
		public BestmixAmountBase AmountBase => BestmixAmountBase.GetByName(AmountBaseName);

		/// <summary>
		/// InComposition and Rejected both read this flag, so the setter re-announces them.
		/// </summary>
		public bool AlwaysShow
		{
			get => alwaysShow;
			set
			{
				if (alwaysShow == value)
					return;
				alwaysShow = value;
				this.NotifyOfPropertyChange("InComposition");
				this.NotifyOfPropertyChange("Rejected");
				this.NotifyOfPropertyChange("AlwaysShow");
			}
		}

		/// <summary>
		/// True only for a percentage above zero; null, zero and negative values all count as no
		/// composition value.
		/// </summary>
		[JsonIgnore]
		public bool HasCompositionValue => VisualAmountPercentage is > 0;

		/// <summary>
		/// With AlwaysShow set, a row is both InComposition and Rejected. Otherwise exactly one
		/// holds: a percentage of 0 gives InComposition false and Rejected true, while 3 gives true
		/// and false.
		/// </summary>
		[JsonIgnore]
		public bool InComposition => HasCompositionValue || AlwaysShow;

		[JsonIgnore]
		public bool Rejected => ! HasCompositionValue || AlwaysShow;

		/// <summary>
		/// Unlike most stored values this is not serialized, so a deserialized row has a null
		/// DisplaySequence until SetCompositionValue assigns it again.
		/// </summary>
		[JsonIgnore]
		public double? DisplaySequence
		{
			get => displaySequence;
			set => this.SetAndNotifyIfChanged("DisplaySequence", ref displaySequence, value);
		}

		/// <summary>
		/// Both amount differences are computed once, here, from the current VisualAmountAbsolute
		/// and VisualAmountPercentage, so this call must come after
		/// SetCompositionValueWithConstraint. For example, own 12 and linked 10 store 2, and a null
		/// on either side stores null. A null composition value leaves every linked field
		/// unchanged, even the passed consumption.
		/// </summary>
		public RecipeMultiblendMaterialConsumptionDetailPerRecipeRow SetLinkedProductCompositionValue(CompositionValue? linkedProductCompositionValue, double? linkedProductConsumption)
		{
			if (linkedProductCompositionValue != null)
			{
				LinkedProductVisualAmountAbsolute		  = linkedProductCompositionValue.VisualAmountAbsoluteFE;
				// Stored as a snapshot that does not follow later amount edits, whereas
				// LinkedProductConsumptionDiff is computed on every read.
				LinkedProductVisualAmountAbsoluteDiff     = VisualAmountAbsolute - LinkedProductVisualAmountAbsolute;
				LinkedProductVisualAmountPercentage		  = linkedProductCompositionValue.VisualAmountPercentageFE;
				LinkedProductVisualAmountPercentageDiff   = VisualAmountPercentage - LinkedProductVisualAmountPercentage;
				LinkedProductConsumption		          = linkedProductConsumption;
			}

			return this;
		}

		public double? LinkedProductVisualAmountAbsolute
		{
			get => linkedProductVisualAmountAbsolute;
			set => this.SetAndNotifyIfChanged("LinkedProductVisualAmountAbsolute", ref linkedProductVisualAmountAbsolute, value);
		}

		public double? LinkedProductVisualAmountAbsoluteDiff
		{
			get => linkedProductVisualAmountAbsoluteDiff;
			set => this.SetAndNotifyIfChanged("LinkedProductVisualAmountAbsoluteDiff", ref linkedProductVisualAmountAbsoluteDiff, value);
		}

		public double? LinkedProductVisualAmountPercentage
		{
			get => linkedProductVisualAmountPercentage;
			set => this.SetAndNotifyIfChanged("LinkedProductVisualAmountPercentage", ref linkedProductVisualAmountPercentage, value);
		}

		public double? LinkedProductVisualAmountPercentageDiff
		{
			get => linkedProductVisualAmountPercentageDiff;
			set => this.SetAndNotifyIfChanged("LinkedProductVisualAmountPercentageDiff", ref linkedProductVisualAmountPercentageDiff, value);
		}

		public double? LinkedProductConsumption
		{
			get => linkedProductConsumption;
			set
			{
				if (Nullable.Equals(linkedProductConsumption, value))
					return;
				linkedProductConsumption = value;
				this.NotifyOfPropertyChange("LinkedProductConsumptionDiff");
				this.NotifyOfPropertyChange("LinkedProductConsumption");
			}
		}

		/// <summary>
		/// Recomputed on read: consumption 1800 against a linked consumption of 1600 gives 200, and
		/// a null on either side gives null.
		/// </summary>
		[JsonIgnore]
		public double? LinkedProductConsumptionDiff => Consumption - LinkedProductConsumption;
		#endregion	
		#region PreviousSolutionService
		/// <summary>
		/// The argument is a nullable struct read through Value. Null leaves all three
		/// previous-solution fields as they were.
		/// </summary>
		private void SetPreviousSolutionValues(PreviousSolutionFormulaComposition? previousSolutionVisualValues)
		{
			if (previousSolutionVisualValues != null)
			{
			  PreviousSolutionConsumption			  = previousSolutionVisualValues.Value.VisualConsumption;
			  VisualPreviousSolutionAmountAbsolute	  = previousSolutionVisualValues.Value.VisualAmountAbsoluteMain;
			  VisualPreviousSolutionAmountPercentage  = previousSolutionVisualValues.Value.VisualAmountPercentageMain;
			}
		}
		/// <summary>
		/// ConsumptionDiff reads this value, so the setter re-announces it.
		/// </summary>
		public double? PreviousSolutionConsumption
		{
			get => previousSolutionConsumption;
			set
			{
				if (Nullable.Equals(previousSolutionConsumption, value))
					return;
				previousSolutionConsumption = value;
				this.NotifyOfPropertyChange("ConsumptionDiff");
				this.NotifyOfPropertyChange("PreviousSolutionConsumption");
			}
		}

		/// <summary>
		/// Current minus previous consumption: 1800 against 1500 gives 300. Without
		/// previous-solution values the result is null.
		/// </summary>
		[JsonIgnore]
		public double? ConsumptionDiff => Consumption - PreviousSolutionConsumption;

		public double? VisualPreviousSolutionAmountAbsolute
		{
			get => visualPreviousSolutionAmountAbsolute;
			set
			{
				if (Nullable.Equals(visualPreviousSolutionAmountAbsolute, value))
					return;
				visualPreviousSolutionAmountAbsolute = value;
				this.NotifyOfPropertyChange("VisualAmountAbsoluteDiff");
				this.NotifyOfPropertyChange("VisualPreviousSolutionAmountAbsolute");
			}
		}

		/// <summary>
		/// Live difference of absolute amounts, null unless both sides have values; 12 against 9
		/// gives 3.
		/// </summary>
		[JsonIgnore]
		public double? VisualAmountAbsoluteDiff => VisualAmountAbsolute - VisualPreviousSolutionAmountAbsolute;

		public double? VisualPreviousSolutionAmountPercentage
		{
			get => visualPreviousSolutionAmountPercentage;
			set
			{
				if (Nullable.Equals(visualPreviousSolutionAmountPercentage, value))
					return;
				visualPreviousSolutionAmountPercentage = value;
				this.NotifyOfPropertyChange("VisualAmountPercentageDiff");
				this.NotifyOfPropertyChange("VisualPreviousSolutionAmountPercentage");
			}
		}

		/// <summary>
		/// Live difference of percentages, null unless both sides have values; 4.5 against 5 gives
		/// -0.5.
		/// </summary>
		[JsonIgnore]
		public double? VisualAmountPercentageDiff => VisualAmountPercentage - VisualPreviousSolutionAmountPercentage;
		#endregion

		#region IDataErrorInfo

		/// <summary>
		/// Not serialized. The column indexer below returns null for every column name, so this
		/// entity-level text is the only error the row reports through IDataErrorInfo.
		/// </summary>
		[JsonIgnore]
		public string Error
		{
			get => error;
			set => this.SetAndNotifyIfChanged("Error", ref error, value);
		}
		/// <summary>Gets the <see cref="System.String" /> with the specified column name.</summary>
		[JsonIgnore]
		public string this[string columnName] => null;

		/// <summary>
		///     Sets the entity error.
		/// </summary>
		/// <param name="message">
		///     The message.
		/// </param>
		public void SetEntityError(NorrorelTranslateToken message)
		{
			// Stores the token's translated text as a plain string at the time of the call.
			Error = message.TokenTranslatedValue;
		}

		#endregion IDataErrorInfo
		
		#region IHasCustomRowColor
		/// <summary>
		/// Colours persist as names. RowColor resolves the name through NorrorelColor.GetByName on
		/// every read, and assigning null clears the name.
		/// </summary>
		public string RowColorName
		{
			get => rowColorName;
			set
			{
				if (string.Equals(rowColorName, value, StringComparison.Ordinal))
					return;
				rowColorName = value;
				this.NotifyOfPropertyChange("RowColor");
				this.NotifyOfPropertyChange("RowColorName");
			}
		}

		[JsonIgnore]
		public NorrorelColor RowColor
		{
			get => NorrorelColor.GetByName(RowColorName);
			set
			{
				if (Equals(RowColor, value))
					return;
				RowColorName = value?.Name;
				this.NotifyOfPropertyChange("RowColor");
			}
		}

		/// <summary>
		/// Same name-backed scheme as RowColorName, used for the alternate row colour that
		/// SetProductOnly assigns.
		/// </summary>
		public string AlternateRowColorName
		{
			get => alternateRowColorName;
			set
			{
				if (string.Equals(alternateRowColorName, value, StringComparison.Ordinal))
					return;
				alternateRowColorName = value;
				this.NotifyOfPropertyChange("AlternateRowColor");
				this.NotifyOfPropertyChange("AlternateRowColorName");
			}
		}

		[JsonIgnore]
		public NorrorelColor AlternateRowColor
		{
			get => NorrorelColor.GetByName(AlternateRowColorName);
			set
			{
				if (Equals(AlternateRowColor, value))
					return;
				AlternateRowColorName = value?.Name;
				this.NotifyOfPropertyChange("AlternateRowColor");
			}
		}

		#endregion IHasCustomRowColor

		/// <summary>
		/// A null Code or Description concatenates as empty text, so code A1 without a description
		/// gives "A1 - ".
		/// </summary>
		public override string ToString() => Code + " - " + Description;

		/// <summary>
		/// Applied as the last multiplier in Consumption, so the setter re-announces Consumption
		/// and both differences that read it.
		/// </summary>
		public double? VisualForecast
		{
			get => visualForecast;
			set
			{
				if (Nullable.Equals(visualForecast, value))
					return;
				visualForecast = value;
				this.NotifyOfPropertyChange("Consumption");
				this.NotifyOfPropertyChange("LinkedProductConsumptionDiff");
				this.NotifyOfPropertyChange("ConsumptionDiff");
				this.NotifyOfPropertyChange("VisualForecast");
			}
		}
	}
