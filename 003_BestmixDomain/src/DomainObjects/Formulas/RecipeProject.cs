using System;
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
	/// <summary>
	/// Recipe project.
	/// </summary>
	public sealed class RecipeProject : FormulaProject, IHasProjectType
	{
		private int _projectTemplateId;
		private bool _hasConcentrates;
		private int? _forecastListId;
		private bool? _calculateWithStock;
		private int? _stocklistId;
		private int? _stockPricelistId;
		private bool? _calculateWithContractStock;
		private int? _contractStocklistId;
		private int? _contractStockPricelistId;
		private bool? _calculateWithContract;
		private int? _transferPricelistId;
		private FormulaProjectMaterialConstraintCollection _materialConstraints;
		private FormulaProjectMaterialMarketConstraintCollection _materialMarketConstraints;
		private FormulaProjectMaterialStockConstraintCollection _materialStockConstraints;
		private FormulaProjectConsolidatedMaterialConstraintCollection _consolidatedMaterialConstraints;
		private bool? _compareWithProduction;
		private bool? _useLocalIntegerRestrictions;
		private bool? _useLocalLowerUpperLimits;
		private bool? _executeSingleBlendOptimization;
		private bool? _usePriorityRule;
		private bool? _calculateSensitivity;
		private bool? _minimumForecast;
		private string _minimumForecastActionName;
		private RecipeProjectDimension _recipeProjectDimension;
		private BlockingEntityIdWithSequenceCollection _dimensionSelections;
		private string _projectTypeName;
		private string _optimizationSolverOptions;
		private int? _siteId;
		private bool? _autoLoadConstraintsBeforeOptimization;

		/// <summary>
		/// Initializes a new instance
		/// </summary>
		public RecipeProject()
		{
			// Base formula-project setup runs before the collections are assigned, so the
			// collections set below are the ones this project keeps.
			InitializeFormulaProject();

			// Each constraint collection starts empty rather than null, so code reading a new
			// project can enumerate them without a null check.
			MaterialConstraints = new FormulaProjectMaterialConstraintCollection();
			MaterialMarketConstraints = new FormulaProjectMaterialMarketConstraintCollection();
			MaterialStockConstraints = new FormulaProjectMaterialStockConstraintCollection();
			ConsolidatedMaterialConstraints = new FormulaProjectConsolidatedMaterialConstraintCollection();
			// Dimension selections also start empty, for the same reason as the constraint
			// collections.
			DimensionSelections = new BlockingEntityIdWithSequenceCollection();
		}

		/// <summary>
		/// Gets a string code set consisting of property values used to uniquely identify an instance of this domain object type.
		/// </summary>
		[JsonIgnore]
		public override string DomainKey
		{
			get
			{
				// Two projects with the same code for the same customer produce the same domain
				// key, so the code is expected to be unique per customer.
				return CreateDomainKey(Code, CustomerId);
			}
		}

		/// <summary>
		/// Gets a string code set consisting of property values used for security schema.
		/// </summary>
		[JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				// The security key depends on the template, which is why changing
				// ProjectTemplateId raises a change notification for SecurityKey.
				return CreateSecurityKey(FolderId, CustomerId, ProjectTemplateId);
			}
		}

		/// <summary>
		/// Project template
		/// </summary>
		[ProtectedField]
		[RequiredField]
		[DatabaseField]
		[AlwaysAvailableField]
		[FieldToken("Field_Template")]
		public override int ProjectTemplateId
		{
			get
			{
				return _projectTemplateId;
			}
			set
			{
				// Setting the same template id again raises no notifications.
				if (_projectTemplateId != value)
				{
					_projectTemplateId = value;
					// Every property derived from the template id is announced here, because none
					// of them raise their own notification: the security key, both template views
					// and the TemplateId alias.
					NotifyOfPropertyChange("SecurityKey");
					NotifyOfPropertyChange("RecipeProjectTemplate");
					NotifyOfPropertyChange("FormulaProjectTemplate");
					NotifyOfPropertyChange("TemplateId");
					NotifyOfPropertyChange("ProjectTemplateId");
				}
			}
		}

		/// <summary>
		/// Project template
		/// </summary>
		[JsonIgnore][OverviewField(13, "DescriptionOrNoDescription")]
		[FieldToken("Field_Template")]
		public ListRecipeProjectTemplate RecipeProjectTemplate
		{
			get
			{
				// The template is looked up on every read and is not cached, so it always matches
				// the current ProjectTemplateId.
				return GetListObject<ListRecipeProjectTemplate>(ProjectTemplateId);
			}
		}

		/// <summary>
		/// Project template
		/// </summary>
		[JsonIgnore]
		public override IListFormulaProjectTemplate FormulaProjectTemplate
		{
			get
			{
				// Exposes the recipe template through the general formula-project interface; it is
				// the same object as RecipeProjectTemplate.
				return RecipeProjectTemplate;
			}
		}

		/// <summary>
		/// Get template typed id.
		/// </summary>
		/// <returns>The NorrorelTypedId representing the template for this project.</returns>
		public override NorrorelTypedId GetTemplateTypedId()
		{
			// The typed id always names a recipe project template, whatever the id value is.
			return NorrorelTypedId.Create(BestmixDomainType.RecipeProjectTemplate, ProjectTemplateId);
		}

		/// <summary>
		/// Gets the formula type for which the project is related to.
		/// </summary>
		[JsonIgnore]
		public override NorrorelDomainType ForFormulaType
		{
			get
			{
				return BestmixDomainType.Recipe;
			}
		}

		/// <summary>
		/// Get the project created recipes.
		///
		/// Note that this is the recipes that were calculated (and saved) in the project, and not the editted ones.
		/// </summary>
		[JsonIgnore]
		public List<Recipe> ReportRecipes
		{
			get
			{
				return ReportData.ReportRecipes;
			}
		}

		/// <summary>
		/// Gets the project created recipes.
		///
		/// Note that this is the recipes that were calculated (and saved) in the project, and not the editted ones.
		/// </summary>
		[JsonIgnore]
		public ScriptRecipeProjectRecipes ScriptRecipes
		{
			get
			{
				// Returns null when no script-formula provider is set, and also when the provider
				// returns something that is not ScriptRecipeProjectRecipes.
				return ((GetScriptFormulas != null) ? GetScriptFormulas() : null) as ScriptRecipeProjectRecipes;
			}
		}

		#region Template information

		/// <summary>
		/// ProjectTemplateId, advised to set via TemplateId for projects.
		/// </summary>
		[JsonIgnore][ProtectedField]
		public override int TemplateId
		{
			get
			{
				return ProjectTemplateId;
			}
			set
			{
				// Compares through the getter, so the check is made against ProjectTemplateId,
				// which is the value that is actually stored.
				if (TemplateId != value)
				{
					// The ProjectTemplateId setter already raises the TemplateId notification, so
					// TemplateId is announced twice on a change.
					ProjectTemplateId = value;
					NotifyOfPropertyChange("TemplateId");
				}
			}
		}
		#endregion

		/// <summary>
		/// Flag is project correction parameters include concentrates or not, this is a flag used mostly to improve calculation speed.
		/// </summary>
		public override bool HasConcentrates
		{
			get
			{
				return _hasConcentrates;
			}
			set
			{
				if (_hasConcentrates != value)
				{
					_hasConcentrates = value;
					NotifyOfPropertyChange("HasConcentrates");
				}
			}
		}

		#region Forecast information

		/// <summary>
		/// Forecast list id
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[FieldToken("Field_ForecastList")]
		public int? ForecastListId
		{
			get
			{
				return _forecastListId;
			}
			set
			{
				// Nullable comparison: going from null to a value, or from a value to null, counts
				// as a change and raises notifications.
				if (_forecastListId != value)
				{
					_forecastListId = value;
					// The list object is notified before the id, so listeners see both the id and
					// the resolved list change together.
					NotifyOfPropertyChange("ForecastList");
					NotifyOfPropertyChange("ForecastListId");
				}
			}
		}

		/// <summary>
		/// Forecast list
		/// </summary>
		[JsonIgnore]
		[FieldToken("Field_ForecastList")]
		public ListForecastList ForecastList
		{
			get
			{
				// Unlike the template lookup, this lookup passes true as a second argument, and
				// the id may be null when no forecast list is chosen.
				return GetListObject<ListForecastList>(ForecastListId, true);
			}
		}

		/// <summary>
		/// Flag indicating should stock be included in calculations.
		/// </summary>
		[DatabaseField][FieldToken("Field_CalculateWithStock")]
		public bool? CalculateWithStock
		{
			get
			{
				return _calculateWithStock;
			}
			set
			{
				// The flag has three states; null is distinct from false and setting it from null
				// to false raises a notification.
				if (_calculateWithStock != value)
				{
					_calculateWithStock = value;
					NotifyOfPropertyChange("CalculateWithStock");
				}
			}
		}

		/// <summary>
		/// Stock list id
		/// </summary>
		[DatabaseField][ProtectedField][FieldToken("Field_StockList")]
		public int? StocklistId
		{
			get
			{
				return _stocklistId;
			}
			set
			{
				if (_stocklistId != value)
				{
					_stocklistId = value;
					NotifyOfPropertyChange("Stocklist");
					NotifyOfPropertyChange("StocklistId");
				}
			}
		}

		/// <summary>
		/// Stock list
		/// </summary>
		[JsonIgnore]
		[FieldToken("Field_StockList")]
		public ListStocklist Stocklist
		{
			get
			{
				// Stock lists and contract stock lists use the same list type and differ only in
				// which id they resolve.
				return GetListObject<ListStocklist>(StocklistId, true);
			}
		}

		/// <summary>
		/// Stock pricelist id
		/// </summary>
		[ProtectedField]
		[DatabaseField]
		[FieldToken("Field_StockPricelist")]
		public int? StockPricelistId
		{
			get
			{
				return _stockPricelistId;
			}
			set
			{
				if (_stockPricelistId != value)
				{
					_stockPricelistId = value;
					NotifyOfPropertyChange("StockPricelist");
					NotifyOfPropertyChange("StockPricelistId");
				}
			}
		}

		/// <summary>
		/// Stock pricelist
		/// </summary>
		[JsonIgnore]
		[FieldToken("Field_StockPricelist")]
		public ListIngredientPricelist StockPricelist
		{
			get
			{
				return GetListObject<ListIngredientPricelist>(StockPricelistId, true);
			}
		}

		/// <summary>
		/// Flag indicating should contract stock be included in calculations.
		/// </summary>
		[DatabaseField][FieldToken("Field_CalculateWithContractStock")]
		public bool? CalculateWithContractStock
		{
			get
			{
				return _calculateWithContractStock;
			}
			set
			{
				if (_calculateWithContractStock != value)
				{
					_calculateWithContractStock = value;
					NotifyOfPropertyChange("CalculateWithContractStock");
				}
			}
		}

		/// <summary>
		/// Contract Stock list id
		/// </summary>
		[DatabaseField][ProtectedField][FieldToken("Field_ContractStockList")]
		public int? ContractStocklistId
		{
			get
			{
				return _contractStocklistId;
			}
			set
			{
				if (_contractStocklistId != value)
				{
					_contractStocklistId = value;
					NotifyOfPropertyChange("ContractStocklist");
					NotifyOfPropertyChange("ContractStocklistId");
				}
			}
		}

		/// <summary>
		/// Contract Stock list
		/// </summary>
		[JsonIgnore]
		[FieldToken("Field_ContractStockList")]
		public ListStocklist ContractStocklist
		{
			get
			{
				// Resolves a contract stock list with the same list type as the ordinary stock
				// list.
				return GetListObject<ListStocklist>(ContractStocklistId, true);
			}
		}

		/// <summary>
		/// Contract Stock pricelist id
		/// </summary>
		[ProtectedField]
		[DatabaseField]
		[FieldToken("Field_ContractStockPricelist")]
		public int? ContractStockPricelistId
		{
			get
			{
				return _contractStockPricelistId;
			}
			set
			{
				if (_contractStockPricelistId != value)
				{
					_contractStockPricelistId = value;
					NotifyOfPropertyChange("ContractStockPricelist");
					NotifyOfPropertyChange("ContractStockPricelistId");
				}
			}
		}

		/// <summary>
		/// Contract Stock pricelist
		/// </summary>
		[JsonIgnore]
		[FieldToken("Field_ContractStockPricelist")]
		public ListIngredientPricelist ContractStockPricelist
		{
			get
			{
				return GetListObject<ListIngredientPricelist>(ContractStockPricelistId, true);
			}
		}

		/// <summary>
		/// Flag indicating should contract forecast be included in calculations.
		/// </summary>
		[DatabaseField][FieldToken("Field_CalculateWithContract")]
		public bool? CalculateWithContract
		{
			get
			{
				return _calculateWithContract;
			}
			set
			{
				if (_calculateWithContract != value)
				{
					_calculateWithContract = value;
					NotifyOfPropertyChange("CalculateWithContract");
				}
			}
		}

		/// <summary>
		/// Contract Forecast Pricelist id
		/// </summary>
		[ProtectedField]
		[DatabaseField]
		[FieldToken("Field_TransferPricelist")]
		public int? TransferPricelistId
		{
			get
			{
				return _transferPricelistId;
			}
			set
			{
				if (_transferPricelistId != value)
				{
					_transferPricelistId = value;
					NotifyOfPropertyChange("TransferPricelist");
					NotifyOfPropertyChange("TransferPricelistId");
				}
			}
		}

		/// <summary>
		/// Contract Forecast Pricelist
		/// </summary>
		[JsonIgnore]
		[FieldToken("Field_TransferPricelist")]
		public ListIngredientPricelist TransferPricelist
		{
			get
			{
				// Despite the Transfer name, this is the pricelist used for the contract forecast,
				// as the summary states.
				return GetListObject<ListIngredientPricelist>(TransferPricelistId, true);
			}
		}

		#endregion

		#region Constraints information

		/// <summary>
		/// Project material constraints
		/// </summary>
		[DatabaseField][RefMapId(9)]
		public FormulaProjectMaterialConstraintCollection MaterialConstraints
		{
			get
			{
				return _materialConstraints;
			}
			set
			{
				// Equals compares collection references unless the collection type overrides it,
				// so changing the items inside a collection raises no notification here.
				if (!Equals(_materialConstraints, value))
				{
					// Assigning null is accepted, which undoes the empty collection set in the
					// constructor.
					_materialConstraints = value;
					NotifyOfPropertyChange("MaterialConstraints");
				}
			}
		}

		/// <summary>
		/// Project material market constraints
		/// </summary>
		[DatabaseField][RefMapId(65)]
		public FormulaProjectMaterialMarketConstraintCollection MaterialMarketConstraints
		{
			get
			{
				return _materialMarketConstraints;
			}
			set
			{
				if (!Equals(_materialMarketConstraints, value))
				{
					_materialMarketConstraints = value;
					NotifyOfPropertyChange("MaterialMarketConstraints");
				}
			}
		}

		/// <summary>
		/// Project material stock constraints
		/// </summary>
		[DatabaseField][RefMapId(66)]
		public FormulaProjectMaterialStockConstraintCollection MaterialStockConstraints
		{
			get
			{
				return _materialStockConstraints;
			}
			set
			{
				if (!Equals(_materialStockConstraints, value))
				{
					_materialStockConstraints = value;
					NotifyOfPropertyChange("MaterialStockConstraints");
				}
			}
		}

		/// <summary>
		/// Consolidated material constraints
		/// </summary>
		[DatabaseField][RefMapId(12)]
		public FormulaProjectConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints
		{
			get
			{
				return _consolidatedMaterialConstraints;
			}
			set
			{
				if (!Equals(_consolidatedMaterialConstraints, value))
				{
					_consolidatedMaterialConstraints = value;
					NotifyOfPropertyChange("ConsolidatedMaterialConstraints");
				}
			}
		}

		/// <summary>
		/// Flag indicating should the recipe be compared to a production recipe
		/// </summary>
		[DatabaseField][FieldToken("Field_CompareWithProduction")]
		public bool? CompareWithProduction
		{
			get
			{
				return _compareWithProduction;
			}
			set
			{
				if (_compareWithProduction != value)
				{
					_compareWithProduction = value;
					NotifyOfPropertyChange("CompareWithProduction");
				}
			}
		}

		/// <summary>
		/// Flag indicating should project level integer restrictions be used
		/// </summary>
		[DatabaseField][FieldToken("Field_UseLocalIntegerRestrictions")]
		public bool? UseLocalIntegerRestrictions
		{
			get
			{
				return _useLocalIntegerRestrictions;
			}
			set
			{
				if (_useLocalIntegerRestrictions != value)
				{
					_useLocalIntegerRestrictions = value;
					NotifyOfPropertyChange("UseLocalIntegerRestrictions");
				}
			}
		}

		/// <summary>
		/// Flag indicating should project level lower and upper limits be used
		/// </summary>
		[DatabaseField][FieldToken("Field_UseLocalLowerUpperLimits")]
		public bool? UseLocalLowerUpperLimits
		{
			get
			{
				return _useLocalLowerUpperLimits;
			}
			set
			{
				if (_useLocalLowerUpperLimits != value)
				{
					_useLocalLowerUpperLimits = value;
					NotifyOfPropertyChange("UseLocalLowerUpperLimits");
				}
			}
		}

		/// <summary>
		/// Flag indicating if should execute optimization of earlier resulting recipes.
		/// </summary>
		[DatabaseField][FieldToken("Field_ExecuteSingleblendOptimization")]
		public bool? ExecuteSingleBlendOptimization
		{
			get
			{
				return _executeSingleBlendOptimization;
			}
			set
			{
				if (_executeSingleBlendOptimization != value)
				{
					_executeSingleBlendOptimization = value;
					NotifyOfPropertyChange("ExecuteSingleBlendOptimization");
				}
			}
		}

		/// <summary>
		/// Flag indicating if priority rule is used in optimizing (currently only done in multi-recipe type projects)
		/// </summary>
		[DatabaseField][FieldToken("Field_UsePriorityRule")]
		public bool? UsePriorityRule
		{
			get
			{
				return _usePriorityRule;
			}
			set
			{
				if (_usePriorityRule != value)
				{
					_usePriorityRule = value;
					NotifyOfPropertyChange("UsePriorityRule");
				}
			}
		}

		/// <summary>
		/// Flag indicating should sensitivity analysis be calculated on this project
		/// </summary>
		[DatabaseField][FieldToken("Field_CalculateSensitivity")]
		public bool? CalculateSensitivity
		{
			get
			{
				return _calculateSensitivity;
			}
			set
			{
				if (_calculateSensitivity != value)
				{
					_calculateSensitivity = value;
					NotifyOfPropertyChange("CalculateSensitivity");
				}
			}
		}

		/// <summary>
		/// Flag indicating is minimum forecast (size that can be process) used
		/// </summary>
		[DatabaseField][FieldToken("Field_MinimumForecast")]
		public bool? MinimumForecast
		{
			get
			{
				return _minimumForecast;
			}
			set
			{
				if (_minimumForecast != value)
				{
					_minimumForecast = value;
					NotifyOfPropertyChange("MinimumForecast");
				}
			}
		}

		/// <summary>
		/// Minimum forecast action
		/// </summary>
		[DatabaseField][FieldToken("Field_MinimumForecastAction")][EnumNameField(nameof(MinimumForecastAction))]
		public string MinimumForecastActionName
		{
			get
			{
				return _minimumForecastActionName;
			}
			set
			{
				// Ordinal comparison, so a value that differs only in letter case counts as a
				// change.
				if (!string.Equals(_minimumForecastActionName, value, StringComparison.Ordinal))
				{
					_minimumForecastActionName = value;
					// MinimumForecastAction is derived from this name, so it is notified alongside
					// it.
					NotifyOfPropertyChange("MinimumForecastAction");
					NotifyOfPropertyChange("MinimumForecastActionName");
				}
			}
		}

		/// <summary>
		/// Minimum forecast action
		/// </summary>
		[JsonIgnore]
		[FieldToken("Field_MinimumForecastAction")]
		public BestmixMinimumForecastActionType MinimumForecastAction
		{
			get
			{
				// The enum value is resolved from the stored name on every read; what an unknown
				// or null name returns depends on GetByName.
				return BestmixMinimumForecastActionType.GetByName(MinimumForecastActionName);
			}
		}

		/// <summary>
		/// Project dimension.
		/// </summary>
		public RecipeProjectDimension RecipeProjectDimension
		{
			get
			{
				return _recipeProjectDimension;
			}
			set
			{
				if (!Equals(_recipeProjectDimension, value))
				{
					_recipeProjectDimension = value;
					// FormulaProjectDimension is just a view of this property, so it is notified
					// alongside it.
					NotifyOfPropertyChange("FormulaProjectDimension");
					NotifyOfPropertyChange("RecipeProjectDimension");
				}
			}
		}

		/// <summary>
		/// Project dimension.
		/// </summary>
		[JsonIgnore]
		public override FormulaProjectDimension FormulaProjectDimension
		{
			get
			{
				return RecipeProjectDimension;
			}
		}

		/// <summary>
		/// Set the formula project dimension.
		/// </summary>
		/// <param name="formulaProjectDimension">The formula project dimension.</param>
		public override void SetDimension(FormulaProjectDimension formulaProjectDimension)
		{
			// The cast throws InvalidCastException when given a dimension that is not a
			// RecipeProjectDimension; null passes the cast and clears the dimension.
			RecipeProjectDimension = (RecipeProjectDimension)formulaProjectDimension;
		}

		/// <summary>
		/// Dimension selections.
		/// </summary>
		[DatabaseField][RefMapId(149)]
		public BlockingEntityIdWithSequenceCollection DimensionSelections
		{
			get
			{
				return _dimensionSelections;
			}
			set
			{
				if (!Equals(_dimensionSelections, value))
				{
					_dimensionSelections = value;
					NotifyOfPropertyChange("DimensionSelections");
				}
			}
		}

		/// <summary>
		/// Project type name
		/// </summary>
		[DatabaseField]
		[ProtectedField]
		[RequiredField]
		[AlwaysAvailableField]
		[ReadOnlyForExistingEntity]
		[EnumNameField(nameof(ProjectType))]
		public string ProjectTypeName
		{
			get
			{
				return _projectTypeName;
			}
			set
			{
				// The project type is stored as its name. Ordinal comparison means a change in
				// letter case alone counts as a new value and raises notifications.
				if (!string.Equals(_projectTypeName, value, StringComparison.Ordinal))
				{
					_projectTypeName = value;
					// ProjectType is resolved from this name, so its notification goes out with
					// the name's.
					NotifyOfPropertyChange("ProjectType");
					NotifyOfPropertyChange("ProjectTypeName");
				}
			}
		}

		/// <summary>
		/// The type of recipe project
		/// </summary>
		[JsonIgnore]
		public BestmixFormulaProjectSpecificType ProjectType
		{
			get
			{
				return BestmixFormulaProjectSpecificType.GetByName(ProjectTypeName);
			}
		}

		/// <summary>
		/// Additional optimization solver options
		/// </summary>
		[DatabaseField][FieldToken("Field_OptimizationSolverOptions")]
		public string OptimizationSolverOptions
		{
			get
			{
				return _optimizationSolverOptions;
			}
			set
			{
				// Solver options are kept as free text; this class does not parse or check them.
				if (!string.Equals(_optimizationSolverOptions, value, StringComparison.Ordinal))
				{
					_optimizationSolverOptions = value;
					NotifyOfPropertyChange("OptimizationSolverOptions");
				}
			}
		}

		/// <summary>
		/// Project site
		/// </summary>
		[DatabaseField][ProtectedField][FieldToken("Field_Site")]
		public int? SiteId
		{
			get
			{
				return _siteId;
			}
			set
			{
				if (_siteId != value)
				{
					_siteId = value;
					NotifyOfPropertyChange("Site");
					NotifyOfPropertyChange("SiteId");
				}
			}
		}

		/// <summary>
		/// Project site
		/// </summary>
		[JsonIgnore][FieldToken("Field_Site")]
		public ListSite Site
		{
			get
			{
				// As with the other optional lists, SiteId may be null when no site is chosen.
				return GetListObject<ListSite>(SiteId, true);
			}
		}

		/// <summary>
		/// Flag indicating should all constraints be auto-loaded from the formula before the optimization.
		/// </summary>
		[DatabaseField][FieldToken("Field_AutoLoadConstraintsBeforeOptimization")]
		public bool? AutoLoadConstraintsBeforeOptimization
		{
			get
			{
				return _autoLoadConstraintsBeforeOptimization;
			}
			set
			{
				if (_autoLoadConstraintsBeforeOptimization != value)
				{
					_autoLoadConstraintsBeforeOptimization = value;
					NotifyOfPropertyChange("AutoLoadConstraintsBeforeOptimization");
				}
			}
		}

		#endregion
	}
}
