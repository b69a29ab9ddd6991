/*
 * Holds the data a formula report is built from. ReportFormulaData gathers the analysis,
 * composition, loading sheet, allergen, claim and price sections of one report, and its price
 * getters return null whenever the current permission set does not show prices.
 * ReportFormulaMaterialAnalysis fills its rows through DomainReportHelper.FillReportComposition
 * into a temporary list, then adds them in the order returned by ApplySorting.
 * ReportFormulaMaterialEvaluation wraps each configured evaluation ingredient in a value whose
 * read-only properties forward to that ingredient, and it raises change notifications for the
 * dependent properties when the ingredient, decimals or language change. The remaining classes are
 * plain holders for project recipes and rations and for graph table parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

namespace Bestmix.Domain.Dtos.Report
{
	/// <summary>
	/// The complete report data
	/// </summary>
	public class ReportFormulaData : IReportData, IMetaModelObject
	{
		/// <summary>
		/// Calls InitializeLists so that a new object never has a null section or a null
		/// MainParameterValues.
		/// </summary>
		public ReportFormulaData()
		{
			InitializeLists();
		}

		/// <summary>
		/// Resets every section and the main parameter values. Callers that need to keep the
		/// parameter values use InitializeListsAllExceptMain instead.
		/// </summary>
		public void InitializeLists()
		{
			InitializeListsAllExceptMain();
			MainParameterValues = new ParameterValueCollection();
		}

		/// <summary>
		/// Replaces each listed section with a new empty instance, so references to the old
		/// collections no longer belong to this report. The expanded composition variants,
		/// ReportSubFormulas and ReportTotalBalancedConstraintType are not touched here, so they
		/// are null on a new object.
		/// </summary>
		public void InitializeListsAllExceptMain()
		{
			ReportRecipeAnalysis = new ReportFormulaAnalysis();
			NutrientPropertyLabelRecipeAnalysis = new ReportFormulaAnalysis();
			ReportAnalysisBasis = new ReportFormulaAnalysis();
			ReportAnalysisConcentrate = new ReportFormulaAnalysis();
			ReportCompositionBasis = new ReportFormulaComposition();
			ReportCompositionConcentrate = new ReportRationCompositionConcentrate();
			ReportRationAnalysis = new ReportRationAnalysis();
			NutrientPropertyLabelRationAnalysis = new ReportRationAnalysis();
			ReportLoadingSheet = new List<ReportLoadingSheetRow>();
			ReportMoistureSheet = new List<ReportLoadingSheetRow>();
			ReportRecipeComposition = new ReportRecipeBaseComposition();
			ReportRationComposition = new ReportRationComposition();
			ReportRecipeConsolidatedComposition = new ReportFormulaConsolidatedComposition();
			ReportCompositionDosingPlace = new ReportFormulaCompositionDosingPlace();
			ReportGeneralConstraints = new GeneralConstraintCollection();
			ReportRecipeProductionProperties = new List<RecipeProductionProperty>();
			ReportProductProductionProperties = new List<ProductProductionProperty>();
			ReportMaterialAnalysis = new ReportFormulaMaterialAnalysis();
			ReportFeedingSheetComposition = new FeedingSheetRowCollection();
			ReportMaterialEvaluation = new ReportFormulaMaterialEvaluation();
			MaterialAllergens = new ReportRecipeBaseMaterialAllergens();
			ReportRecipeClaims = new ReportFormulaClaims();
			MaterialClaims = new ReportRecipeBaseMaterialClaims();
			Allergens = new ReportFormulaAllergens();
		}

		public ReportFormulaAllergens Allergens { get; set; }
		public ReportFormulaAnalysis ReportAnalysisBasis { get; set; }
		public ReportFormulaAnalysis ReportAnalysisConcentrate { get; set; }
		public ReportFormulaComposition ReportCompositionBasis { get; set; }
		public ReportRationCompositionConcentrate ReportCompositionConcentrate { get; set; }
		public ReportRationComposition ReportRationComposition { get; set; }

		/// <summary>
		/// Builds a new collection on every read, with the recipe rows first and the ration rows
		/// after them. For example, 3 recipe rows and 2 ration rows give 5 rows. Changing the
		/// returned collection does not change either source. It is left out of JSON because its
		/// content already comes from the two serialized sections. Both sections must be non-null
		/// when it is read.
		/// </summary>
		[JsonIgnore]
		public ReportFormulaComposition ReportComposition
		{
			get
			{
				ReportFormulaComposition reportComposition = new ReportFormulaComposition();
				reportComposition.AddRange(ReportRecipeComposition);
				reportComposition.AddRange(ReportRationComposition.Select(x => x));
				return reportComposition;
			}
		}

		public ReportRecipeBaseComposition ReportRecipeComposition { get; set; }
		public ReportFormulaComposition ReportCompositionBasisExpanded { get; set; }
		public ReportRationCompositionConcentrate ReportCompositionConcentrateExpanded { get; set; }
		public ReportRationComposition ReportRationCompositionExpanded { get; set; }
		public ReportRecipeBaseComposition ReportRecipeCompositionExpanded { get; set; }
		public ReportFormulaConsolidatedComposition ReportRecipeConsolidatedComposition { get; set; }
		public ReportFormulaCompositionDosingPlace ReportCompositionDosingPlace { get; set; }
		public List<ReportLoadingSheetRow> ReportLoadingSheet { get; set; }
		public List<ReportLoadingSheetRow> ReportMoistureSheet { get; set; }
		public ReportRationAnalysis ReportRationAnalysis { get; set; }
		public ReportRationAnalysis NutrientPropertyLabelRationAnalysis { get; set; }
		public ReportFormulaAnalysis ReportRecipeAnalysis { get; set; }
		public ReportFormulaAnalysis NutrientPropertyLabelRecipeAnalysis { get; set; }
		public GeneralConstraintCollection ReportGeneralConstraints { get; set; }
		public List<RecipeProductionProperty> ReportRecipeProductionProperties { get; set; }
		public List<ProductProductionProperty> ReportProductProductionProperties { get; set; }
		public ReportFormulaMaterialAnalysis ReportMaterialAnalysis { get; set; }
		public FeedingSheetRowCollection ReportFeedingSheetComposition { get; set; }
		public ReportFormulaMaterialEvaluation ReportMaterialEvaluation { get; set; }
		public string ReportTotalBalancedConstraintType { get; set; }
		public ReportRecipeBaseMaterialAllergens MaterialAllergens { get; set; }
		public ReportFormulaClaims ReportRecipeClaims { get; set; }
		public ReportRecipeBaseMaterialClaims MaterialClaims { get; set; }
		public ParameterValueCollection MainParameterValues { get; set; }
		public List<ReportSubFormula> ReportSubFormulas { get; set; }

		/// <summary>
		/// These backing fields always store the assigned id. Only the public getters apply the
		/// price permission.
		/// </summary>
		private int? _pricelist1Id;
		private int? _pricelist2Id;
		private int? _pricelist3Id;

		public int? Pricelist1Id
		{
			// ShowPrices is checked on each read, not when the value is set. The same object can
			// therefore yield an id or null depending on the permission set current at the time it
			// is read, for example during serialization.
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (int?)null : _pricelist1Id;
			set => _pricelist1Id = value;
		}

		public int? Pricelist2Id
		{
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (int?)null : _pricelist2Id;
			set => _pricelist2Id = value;
		}

		public int? Pricelist3Id
		{
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (int?)null : _pricelist3Id;
			set => _pricelist3Id = value;
		}

		/// <summary>
		/// This flag is not gated by ShowPrices, so it stays visible even when the ids read as
		/// null.
		/// </summary>
		public bool HasPricelistAssigned { get; set; }

		public double? _totalPrice1;

		/// <summary>
		/// Gated the same way as the pricelist ids: the value is stored as set, but it reads as
		/// null while the current permission set hides prices.
		/// </summary>
		public double? TotalPrice1
		{
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : _totalPrice1;
			set => _totalPrice1 = value;
		}

		public double? _totalPrice2;

		public double? TotalPrice2
		{
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : _totalPrice2;
			set => _totalPrice2 = value;
		}

		public double? _totalPrice3;

		public double? TotalPrice3
		{
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : _totalPrice3;
			set => _totalPrice3 = value;
		}

		public double? _totalPriceOnProduct1;

		/// <summary>
		/// The per-product totals follow the same rule: stored unconditionally, returned only when
		/// ShowPrices is true.
		/// </summary>
		public double? TotalPriceOnProduct1
		{
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : _totalPriceOnProduct1;
			set => _totalPriceOnProduct1 = value;
		}

		public double? _totalPriceOnProduct2;

		public double? TotalPriceOnProduct2
		{
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : _totalPriceOnProduct2;
			set => _totalPriceOnProduct2 = value;
		}

		public double? _totalPriceOnProduct3;

		public double? TotalPriceOnProduct3
		{
			get => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : _totalPriceOnProduct3;
			set => _totalPriceOnProduct3 = value;
		}
	}

	/// <summary>
	/// A report collection of material rows, each carrying the composition fields plus analysis
	/// values.
	/// </summary>
	public class ReportFormulaMaterialAnalysis : ReportValueCollection<ReportFormulaMaterialAnalysisValue>
	{
		public ReportFormulaMaterialAnalysis()
		{
		}

		/// <summary>
		/// Fills the collection from existing values through the base constructor, with no sorting.
		/// </summary>
		public ReportFormulaMaterialAnalysis(IEnumerable<ReportFormulaMaterialAnalysisValue> blobvalues)
			: base(blobvalues)
		{
		}

		/// <summary>
		/// Delegates row creation to FillReportComposition. For the options this report does not
		/// use, it passes explicit null, zero and false values. LineNumber starts at 0 and is
		/// passed by ref, so the helper can number the rows it produces. Rows are gathered in a
		/// temporary list so that sorting runs over the complete set before anything is added to
		/// this collection.
		/// </summary>
		public ReportFormulaMaterialAnalysis(Bestmix.Domain.DomainObjects.Formulas.Formula mainFormula, NorrorelTypedId formulaTypedId, bool expanded, Bestmix.Domain.Blobs.CompositionValueCollection composition, Bestmix.Domain.Blobs.MaterialConstraintCollection materialConstraints, Bestmix.Domain.Blobs.MaterialScrapValueCollection materialScrapValues, Bestmix.Domain.Blobs.CompositionRemarkValueCollection compositionRemarks, NutrientDisplayFormatter referenceNutrientDisplayFormatter, Dictionary<int, Dictionary<NorrorelTypedId, double?>> dryMatterValues, int? dryMatterNutrientId, bool hasReportPricelistAssigned, Bestmix.Domain.NorrorelEnums.BestmixCompositionReportSortingMethod level1SortingMethod, bool isLevel1SortingAscending, Bestmix.Domain.NorrorelEnums.BestmixCompositionReportSortingMethod level2SortingMethod, bool isLevel2SortingAscending, double percentageFactor, double batchFactor, bool toBatchWeight, string displayTypeName, int reportLangugageId, int unitSystemId, string referenceExternalConstraintName, bool hasPermissionIgnoreBlockedRecipe)
		{
			List<ReportFormulaMaterialAnalysisValue> tempListReportCompositionData = new List<ReportFormulaMaterialAnalysisValue>();
			int LineNumber = 0;

			DomainReportHelper.FillReportComposition<ReportFormulaMaterialAnalysisValue>(
				mainFormula,
				formulaTypedId,
				expanded,
				composition,
				null,
				materialConstraints,
				materialScrapValues,
				compositionRemarks,
				referenceNutrientDisplayFormatter,
				dryMatterValues,
				dryMatterNutrientId,
				tempListReportCompositionData,
				percentageFactor,
				batchFactor,
				null,
				null,
				toBatchWeight,
				displayTypeName,
				hasReportPricelistAssigned,
				reportLangugageId,
				unitSystemId,
				referenceExternalConstraintName,
				hasPermissionIgnoreBlockedRecipe,
				ref LineNumber,
				null,
				0,
				0,
				false,
				false,
				false,
				null);

			// Rows are ordered by two levels: level2 only orders rows that tie on level1, and each
			// level has its own direction.
			this.AddRange(
				DomainReportHelper.ApplySorting(tempListReportCompositionData,
					level1SortingMethod,
					isLevel1SortingAscending,
					level2SortingMethod,
					isLevel2SortingAscending));
		}
	}

	/// <summary>
	/// A composition row with an analysis collection attached.
	/// </summary>
	public class ReportFormulaMaterialAnalysisValue : ReportFormulaCompositionValue
	{
		public ReportFormulaMaterialAnalysisValue()
		{
		}

		private AnalysisValueCollection _analysis;

		public AnalysisValueCollection Analysis
		{
			get => _analysis;
			set
			{
				// The static Equals also handles null on either side. Assigning the same
				// collection again raises no notification.
				if (Equals(_analysis, value))
				{
					return;
				}

				_analysis = value;
				NotifyOfPropertyChange("Analysis");
			}
		}
	}

	public class ReportFormulaMaterialEvaluation : ReportValueCollection<ReportFormulaMaterialEvaluationValue>
	{
		public ReportFormulaMaterialEvaluation()
		{
		}

		/// <summary>
		/// Creates one value for each configured ingredient, in the collection's order, and all
		/// values share the same decimals and language. The Select is lazy and AddRange enumerates
		/// it once. A null collection makes Select throw ArgumentNullException.
		/// </summary>
		public ReportFormulaMaterialEvaluation(ConfigurationMaterialEvaluationIngredientCollection configurationMaterialEvaluationIngredientCollection,
			int? numberOfDecimalsOnReport, int reportLanguageId)
		{
			// The initializer sets the properties in order: MaterialEvaluationIngredient first,
			// then the decimals, then the language. Each setter raises its own notifications.
			var evaluations = configurationMaterialEvaluationIngredientCollection.Select(x => new ReportFormulaMaterialEvaluationValue{
					MaterialEvaluationIngredient = x,
					NumberOfDecimalsOnReport = numberOfDecimalsOnReport,
					ReportLanguageId = reportLanguageId
				});

			this.AddRange(evaluations);
		}
	}

	public class ReportFormulaMaterialEvaluationValue: BlobValue
	{
		public ReportFormulaMaterialEvaluationValue()
		{
		}

		private MaterialEvaluationIngredient _materialEvaluationIngredient;
		/// <summary>
		/// The report properties below are computed on each read from this ingredient. The setter
		/// therefore notifies every one of them by name, so bound views refresh. A property added
		/// later that depends on the ingredient needs its name added here too.
		/// </summary>
		public MaterialEvaluationIngredient MaterialEvaluationIngredient
		{
			get => _materialEvaluationIngredient;
			set
			{
				if (Equals(_materialEvaluationIngredient, value))
				{
					return;
				}

				_materialEvaluationIngredient = value;
				NotifyOfPropertyChange("Material");
				NotifyOfPropertyChange("MaterialId");
				NotifyOfPropertyChange("DomainKey");
				NotifyOfPropertyChange("MaterialCode");
				NotifyOfPropertyChange("ReportMaterialDescription");
				NotifyOfPropertyChange("VisualDMMaterial");
				NotifyOfPropertyChange("IngredientPriceOnPercentDM");
				NotifyOfPropertyChange("VisualPriceAfterCorrection");
				NotifyOfPropertyChange("IngredientPriceOnDM");
				NotifyOfPropertyChange("MaterialTypeName");
				NotifyOfPropertyChange("VisualMinimum");
				NotifyOfPropertyChange("VisualMaximum");
				NotifyOfPropertyChange("VisualIngredientWeight");
				NotifyOfPropertyChange("VisualPercentageDM");
				NotifyOfPropertyChange("VisualPriceAdvantage");
				NotifyOfPropertyChange("VisualRelativePrice");
				NotifyOfPropertyChange("StorageLossVisualValue");
				NotifyOfPropertyChange("MaterialEvaluationIngredient");
			}
		}

		/// <summary>
		/// This property and the ones after it dereference MaterialEvaluationIngredient, so reading
		/// any of them before it is set throws a NullReferenceException.
		/// </summary>
		[JsonIgnore]
		public ListIngredient Material => MaterialEvaluationIngredient.Ingredient;

		/// <summary>
		/// MaterialId is the first key field, and DomainKey is built from it alone. Two values for
		/// the same ingredient therefore share a key.
		/// </summary>
		[DomainKeyField(1)]
		[JsonIgnore]
		public int MaterialId => Material.Id;
		
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(MaterialId);

		[JsonIgnore]
		public string MaterialCode => Material.Code;

		/// <summary>
		/// The text is resolved in ReportLanguageId, which is why a language change notifies this
		/// property.
		/// </summary>
		[JsonIgnore]
		public string ReportMaterialDescription => Material.Description.GetText(ReportLanguageId);

		[JsonIgnore]
		public double? VisualDMMaterial => MaterialEvaluationIngredient.VisualDMMaterial;

		/// <summary>
		/// Price-derived values read as null without ShowPrices. Non-price values such as weights,
		/// minimum and maximum pass through unchanged.
		/// </summary>
		[JsonIgnore]
		public double? IngredientPriceOnPercentDM => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : MaterialEvaluationIngredient.VisualPriceOnPercentDMAfterStorageLossCorrection;

		[JsonIgnore]
		public double? VisualPriceAfterCorrection => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : MaterialEvaluationIngredient.VisualPriceAfterStorageLossCorrection;

		[JsonIgnore]
		public double? IngredientPriceOnDM => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : MaterialEvaluationIngredient.VisualPriceOnDM;

		[JsonIgnore]
		public string MaterialTypeName => MaterialEvaluationIngredient.MaterialType.DisplayValue;

		[JsonIgnore]
		public double? VisualMinimum => MaterialEvaluationIngredient.VisualMinimum;

		[JsonIgnore]
		public double? VisualMaximum => MaterialEvaluationIngredient.VisualMaximum;

		[JsonIgnore]
		public double? VisualIngredientWeight => MaterialEvaluationIngredient.VisualIngredientWeight;

		[JsonIgnore]
		public double? VisualPercentageDM => MaterialEvaluationIngredient.VisualPercentageDM;

		[JsonIgnore]
		public double? VisualPriceAdvantage => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : MaterialEvaluationIngredient.VisualPriceAdvantage;

		[JsonIgnore]
		public double? VisualRelativePrice => !Norrorel.Framework.Security.PermissionSet.Current.ShowPrices ? (double?)null : MaterialEvaluationIngredient.VisualRelativePrice;

		/// <summary>
		/// The only property formatted with NumberOfDecimalsOnReport, so the raw storage loss keeps
		/// full precision until it is displayed.
		/// </summary>
		[JsonIgnore]
		public string StorageLossVisualValue => MaterialEvaluationIngredient.StorageLossVisualValue.FormatWithNumberOfDecimals(NumberOfDecimalsOnReport);

		private int? _numberOfDecimalsOnReport;

		/// <summary>
		/// Used to set up the correct values when generating a report. The database shold always return full precision values.
		/// </summary>
		[JsonIgnore]
		public int? NumberOfDecimalsOnReport
		{
			get => _numberOfDecimalsOnReport;
			set
			{
				if (Equals(_numberOfDecimalsOnReport, value))
				{
					return;
				}

				// StorageLossVisualValue is the only derived property that reads the decimals, so
				// it is the only one notified besides the property itself.
				_numberOfDecimalsOnReport = value;
				NotifyOfPropertyChange("StorageLossVisualValue");
				NotifyOfPropertyChange("NumberOfDecimalsOnReport");
			}
		}

		private int _reportLanguageId;

		[JsonIgnore]
		public int ReportLanguageId
		{
			get => _reportLanguageId;
			set
			{
				// The value is a non-nullable int, so a plain comparison is enough here, unlike
				// the Equals guards on the nullable and reference members.
				if (_reportLanguageId == value)
				{
					return;
				}

				_reportLanguageId = value;
				// ReportMaterialDescription is the only derived property that depends on the
				// language.
				NotifyOfPropertyChange("ReportMaterialDescription");
				NotifyOfPropertyChange("ReportLanguageId");
			}
		}
	}

	/// <summary>
	/// A plain holder of production settings for one ingredient at one site. Every property is
	/// marked JsonIgnore, so Newtonsoft serializes none of them.
	/// </summary>
	public class ReportFormulaMaterialProductionProperty
	{
		public ReportFormulaMaterialProductionProperty()
		{
		}

		[JsonIgnore]
		public IMultiLanguageTextRead Unit { get; set; }
		[JsonIgnore]
		public int IngredientId { get; set; }
		[JsonIgnore]
		public int SiteId { get; set; }
		[JsonIgnore]
		public int OriginalSiteId { get; set; }
		[JsonIgnore]
		public bool IsAvailable { get; set; }
		[JsonIgnore]
		public double? Threshold { get; set; }
		[JsonIgnore]
		public double? Capacity { get; set; }
		[JsonIgnore]
		public string RoundingFactor { get; set; }
		[JsonIgnore]
		public string Scale { get; set; }
		[JsonIgnore]
		public int? DosingOrder { get; set; }
		[JsonIgnore]
		public ListDosingPlace DosingPlace { get; set; }
		[JsonIgnore]
		public int? Bin { get; set; }
	}

	/// <summary>
	/// Report data for a project: the recipes and rations it lists, both starting as empty lists.
	/// </summary>
	public class ReportFormulaProjectData : IReportData, IMetaModelObject
	{
		public ReportFormulaProjectData()
		{
			InitializeLists();
		}

		public void InitializeLists()
		{
			ReportRecipes = new List<Recipe>();
			ReportRations = new List<Ration>();
		}

		public List<Recipe> ReportRecipes { get; set; }

		public List<Ration> ReportRations { get; set; }
	}

	public class ReportGraphTableParam : IMetaModelObject
	{
		public ReportGraphTableParam()
		{
		}

		public string Code { get; set; }

		public IMultiLanguageTextRead Description { get; set; }

		/// <summary>
		/// Initialized inline so that TableData is not null on a new object, even though the
		/// constructor is empty.
		/// </summary>
		public List<ReportGraphTableParamData> TableData { get; set; } = new List<ReportGraphTableParamData>();
	}

	public class ReportGraphTableParamData : IMetaModelObject
	{
		public ReportGraphTableParamData()
		{
		}

		/// <summary>
		/// Sets five of the seven data properties. ParameterUnit and ReferenceValue stay null, and
		/// the double value is stored into the nullable Value.
		/// </summary>
		public ReportGraphTableParamData(string parametercode, IMultiLanguageTextRead parameterDescription,
			string indexValue, int index, double value)
		{
			ParameterCode = parametercode;
			ParameterDescription = parameterDescription;
			IndexValue = indexValue;
			Index = index;
			Value = value;
		}

		public string ParameterCode { get; set; }
		public IMultiLanguageTextRead ParameterDescription { get; set; }
		public IMultiLanguageTextRead ParameterUnit { get; set; }
		public string IndexValue { get; set; }
		public int Index { get; set; }
		public double? Value { get; set; }
		public double? ReferenceValue { get; set; }

		/// <summary>
		/// Produces "Index:Code:Value". For example, index 2, code "P1" and value 88.5 give
		/// "2:P1:88.5". A null Value prints as empty, giving "2:P1:". The number is formatted with
		/// the current culture, so the decimal separator can differ.
		/// </summary>
		public override string ToString()
		{
			return $"{Index}:{ParameterCode}:{Value}";
		}
	}
}
