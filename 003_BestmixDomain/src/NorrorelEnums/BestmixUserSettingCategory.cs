/*
 * Declares the domain's named user-setting categories as public static fields on a subclass of the
 * framework's category type. Each field carries one DefaultTranslationAttribute with a default
 * English display text. The class has no constructor, methods or field initializers. Any code that
 * fills these fields or reads their attributes lives outside this file. Because each field is
 * typed as the base class NorrorelUserSettingCategory, a field can hold any instance of that type,
 * including one of this subclass.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Each category is a public static field of the base type NorrorelUserSettingCategory, paired with a
/// DefaultTranslationAttribute that holds its default display name. Nothing in this class assigns
/// the fields, so each stays null until other code sets it. Callers that read a field directly must
/// not assume it already holds an instance. The field name and the attribute text are separate, so
/// renaming a field leaves its display name as it was, and editing the text leaves code that refers
/// to the field unaffected.
/// </summary>
public class BestmixUserSettingCategory : NorrorelUserSettingCategory
{
	/// <summary>
	/// C# requires attribute arguments to be compile-time constants, so this text can only be a
	/// literal. Any localized or computed name has to come from code that reads the attribute, not
	/// from here.
	/// </summary>
	[DefaultTranslationAttribute("Configuration")]
	public static NorrorelUserSettingCategory Configuration;
	
	/// <summary>
	/// The fields are declared on this subclass, so code reaches them as
	/// BestmixUserSettingCategory.ApplicationSettings. They are not reachable through the base
	/// type's name. None is readonly, so any code can replace the instance stored in a field.
	/// </summary>
	[DefaultTranslationAttribute("Application settings")]
	public static NorrorelUserSettingCategory ApplicationSettings;
	
	[DefaultTranslationAttribute("Supplier")]
	public static NorrorelUserSettingCategory Supplier;
	
	/// <summary>
	/// Ingredient, IngredientTemplate and IngredientPricelist are three independent fields. Setting
	/// or replacing one has no effect on the others.
	/// </summary>
	[DefaultTranslationAttribute("Ingredient")]
	public static NorrorelUserSettingCategory Ingredient;
	
	[DefaultTranslationAttribute("Nutrient")]
	public static NorrorelUserSettingCategory Nutrient;
	
	[DefaultTranslationAttribute("Nutrient selection table")]
	public static NorrorelUserSettingCategory NutrientSelectionTable;
	
	/// <summary>
	/// CoefficientSet and Coefficient are separate categories, each with its own text.
	/// </summary>
	[DefaultTranslationAttribute("Coefficient set")]
	public static NorrorelUserSettingCategory CoefficientSet;
	
	/// <summary>
	/// Customer, CustomerTemplate and SharedCustomer are three separate fields with three separate
	/// texts.
	/// </summary>
	[DefaultTranslationAttribute("Customer")]
	public static NorrorelUserSettingCategory Customer;

	[DefaultTranslationAttribute("Sample")]
	public static NorrorelUserSettingCategory Sample;
	
	/// <summary>
	/// C# identifiers are case-sensitive. This field and RecipePricelist spell "Pricelist" with a
	/// lowercase l, while MaterialPriceList uses an uppercase L. References must match each
	/// spelling exactly, although all three display texts read "price list".
	/// </summary>
	[DefaultTranslationAttribute("Ingredient price list")]
	public static NorrorelUserSettingCategory IngredientPricelist;
	
	[DefaultTranslationAttribute("Material price list")]
	public static NorrorelUserSettingCategory MaterialPriceList;
	
	[DefaultTranslationAttribute("Recipe price list")]
	public static NorrorelUserSettingCategory RecipePricelist;
	
	[DefaultTranslationAttribute("Selection")]
	public static NorrorelUserSettingCategory Selection; 
	
	[DefaultTranslationAttribute("External constraint")]
	public static NorrorelUserSettingCategory ExternalConstraint;
	
	[DefaultTranslationAttribute("Recipe")]
	public static NorrorelUserSettingCategory Recipe;
	
	[DefaultTranslationAttribute("Ration")]
	public static NorrorelUserSettingCategory Ration;
	
	[DefaultTranslationAttribute("Dimension")]
	public static NorrorelUserSettingCategory Dimension;

	[DefaultTranslationAttribute("Recipe template")]
	public static NorrorelUserSettingCategory RecipeTemplate;
	
	[DefaultTranslationAttribute("Ration template")]
	public static NorrorelUserSettingCategory RationTemplate;
	
	[DefaultTranslationAttribute("Site")]
	public static NorrorelUserSettingCategory Site;
	
	[DefaultTranslationAttribute("Dosing place")]
	public static NorrorelUserSettingCategory DosingPlace;

	[DefaultTranslationAttribute("Name system")]
	public static NorrorelUserSettingCategory NameSystem;

	[DefaultTranslationAttribute("Coefficient")]
	public static NorrorelUserSettingCategory Coefficient;

	[DefaultTranslationAttribute("Parameter")]
	public static NorrorelUserSettingCategory Parameter;

	[DefaultTranslationAttribute("Unit")]
	public static NorrorelUserSettingCategory Unit;
	
	[DefaultTranslationAttribute("Unit system")]
	public static NorrorelUserSettingCategory UnitSystem;
	
	/// <summary>
	/// SecurityRole and ApprovalRole are separate fields. Their texts share the word "role" but are
	/// otherwise unrelated strings.
	/// </summary>
	[DefaultTranslationAttribute("Security role")]
	public static NorrorelUserSettingCategory SecurityRole;
	
	/// <summary>
	/// AnimalType and LivestockStage are separate categories. Neither field refers to the other.
	/// </summary>
	[DefaultTranslationAttribute("Animal type")]
	public static NorrorelUserSettingCategory AnimalType;
	
	[DefaultTranslationAttribute("Equation")]
	public static NorrorelUserSettingCategory Equation;
	
	[DefaultTranslationAttribute("Equation model")]
	public static NorrorelUserSettingCategory EquationModel;
	
	[DefaultTranslationAttribute("Enzyme model")]
	public static NorrorelUserSettingCategory EnzymeModel;
	
	[DefaultTranslationAttribute("Report definition")]
	public static NorrorelUserSettingCategory ReportDefinition;
	
	[DefaultTranslationAttribute("Flash report definition")]
	public static NorrorelUserSettingCategory FlashReportDefinition;
	
	[DefaultTranslationAttribute("Deviation report")]
	public static NorrorelUserSettingCategory DeviationReport;
	
	[DefaultTranslationAttribute("Compare recipe")]
	public static NorrorelUserSettingCategory CompareRecipe;
	
	/// <summary>
	/// A static field holds one value for the whole process and is shared by every thread. Code
	/// that assigns a field while other code reads it sees whichever instance was stored last.
	/// </summary>
	[DefaultTranslationAttribute("Library")]
	public static NorrorelUserSettingCategory Library; 
	
	[DefaultTranslationAttribute("Cross reference table")]
	public static NorrorelUserSettingCategory CrossReferenceTable;
	
	[DefaultTranslationAttribute("Lookup table")]
	public static NorrorelUserSettingCategory LookupTable;
	
	/// <summary>
	/// UserSettingsProfile and UserSettingsTable are distinct fields whose texts differ only in
	/// their last word.
	/// </summary>
	[DefaultTranslationAttribute("User settings profile")]
	public static NorrorelUserSettingCategory UserSettingsProfile;
	
	[DefaultTranslationAttribute("Forecast list")]
	public static NorrorelUserSettingCategory ForecastList;
	
	/// <summary>
	/// Import and ImportExport are two separate categories. The slash in "Import/Export" is part of
	/// the literal text.
	/// </summary>
	[DefaultTranslationAttribute("Import")]
	public static NorrorelUserSettingCategory Import;
	
	/// <summary>
	/// The template categories for formula, recipe and ration projects are three fields. Each is
	/// independent of the matching project category declared further down.
	/// </summary>
	[DefaultTranslationAttribute("Formula project template")]
	public static NorrorelUserSettingCategory FormulaProjectTemplate;
	
	[DefaultTranslationAttribute("Recipe project template")]
	public static NorrorelUserSettingCategory RecipeProjectTemplate;
	
	[DefaultTranslationAttribute("Ration project template")]
	public static NorrorelUserSettingCategory RationProjectTemplate;
	
	[DefaultTranslationAttribute("Formula template")]
	public static NorrorelUserSettingCategory FormulaTemplate;
	
	[DefaultTranslationAttribute("Recipe project")]
	public static NorrorelUserSettingCategory RecipeProject;
	
	/// <summary>
	/// The field name starts with Recipe, but the text is "Multiblend project". A search of display
	/// texts for "Recipe" will not match this category.
	/// </summary>
	[DefaultTranslationAttribute("Multiblend project")]
	public static NorrorelUserSettingCategory RecipeMultiblend;
	
	[DefaultTranslationAttribute("Ration project")]
	public static NorrorelUserSettingCategory RationProject;
	
	[DefaultTranslationAttribute("Customer template")]
	public static NorrorelUserSettingCategory CustomerTemplate;
	
	[DefaultTranslationAttribute("Stock list")]
	public static NorrorelUserSettingCategory StockList;
	
	[DefaultTranslationAttribute("Snapshot")]
	public static NorrorelUserSettingCategory Snapshot;
	
	/// <summary>
	/// The text "Parametrics" is the literal default, spelled as written here.
	/// </summary>
	[DefaultTranslationAttribute("Parametrics")]
	public static NorrorelUserSettingCategory Parametrics;
	
	[DefaultTranslationAttribute("Batch processing")]
	public static NorrorelUserSettingCategory BatchProcessing;
	
	/// <summary>
	/// ListReports and ItemReports use plural texts, while most other texts here are singular.
	/// </summary>
	[DefaultTranslationAttribute("List reports")]
	public static NorrorelUserSettingCategory ListReports;
	
	[DefaultTranslationAttribute("Item reports")]
	public static NorrorelUserSettingCategory ItemReports;
	
	[DefaultTranslationAttribute("Wizard")]
	public static NorrorelUserSettingCategory Wizard;

	/// <summary>
	/// Formula, FormulaTemplate, FormulaProject and FormulaProjectTemplate are four separate
	/// fields, declared at different places in the class.
	/// </summary>
	[DefaultTranslationAttribute("Formula")]
	public static NorrorelUserSettingCategory Formula;
	
	[DefaultTranslationAttribute("Formula project")]
	public static NorrorelUserSettingCategory FormulaProject;
	
	[DefaultTranslationAttribute("Ingredient template")]
	public static NorrorelUserSettingCategory IngredientTemplate;
	
	[DefaultTranslationAttribute("Product master template")]
	public static NorrorelUserSettingCategory ProductMasterTemplate;
	
	[DefaultTranslationAttribute("Product master")]
	public static NorrorelUserSettingCategory ProductMaster;
	
	[DefaultTranslationAttribute("Product")]
	public static NorrorelUserSettingCategory Product;
	
	/// <summary>
	/// CreateProducts, CreateLabels and CreateSubRecipe carry verb phrases as text rather than the
	/// noun names used by most fields.
	/// </summary>
	[DefaultTranslationAttribute("Create products")]
	public static NorrorelUserSettingCategory CreateProducts;

	[DefaultTranslationAttribute("Create labels")]
	public static NorrorelUserSettingCategory CreateLabels;

	[DefaultTranslationAttribute("Create sub recipe")]
	public static NorrorelUserSettingCategory CreateSubRecipe;
	
	[DefaultTranslationAttribute("Shared customer")]
	public static NorrorelUserSettingCategory SharedCustomer;

	[DefaultTranslationAttribute("Import/Export")]
	public static NorrorelUserSettingCategory ImportExport;

	/// <summary>
	/// LotPackaging, LotTemplate and Lot are independent categories. Lot has no link to its
	/// template in this class.
	/// </summary>
	[DefaultTranslationAttribute("Lot packaging")]
	public static NorrorelUserSettingCategory LotPackaging;

	[DefaultTranslationAttribute("Status")]
	public static NorrorelUserSettingCategory Status;

	[DefaultTranslationAttribute("Lot template")]
	public static NorrorelUserSettingCategory LotTemplate;

	[DefaultTranslationAttribute("Production rule")]
	public static NorrorelUserSettingCategory ProductionRule;
	
	[DefaultTranslationAttribute("Production line")]
	public static NorrorelUserSettingCategory ProductionLine;

	/// <summary>
	/// Each production-order variant has its own field: template, project template, order and
	/// project.
	/// </summary>
	[DefaultTranslationAttribute("Production order template")]
	public static NorrorelUserSettingCategory ProductionOrderTemplate;

	[DefaultTranslationAttribute("Production order project template")]
	public static NorrorelUserSettingCategory ProductionOrderProjectTemplate;

	[DefaultTranslationAttribute("Lot")]
	public static NorrorelUserSettingCategory Lot;

	/// <summary>
	/// ContractTemplate and Contract are declared far apart. They are linked only by their names
	/// and texts, not by any code here.
	/// </summary>
	[DefaultTranslationAttribute("Contract template")]
	public static NorrorelUserSettingCategory ContractTemplate;

	[DefaultTranslationAttribute("Production order")]
	public static NorrorelUserSettingCategory ProductionOrder;

	[DefaultTranslationAttribute("Production order project")]
	public static NorrorelUserSettingCategory ProductionOrderProject;

	[DefaultTranslationAttribute("Lab")]
	public static NorrorelUserSettingCategory Lab;
	
	[DefaultTranslationAttribute("Origin")]
	public static NorrorelUserSettingCategory Origin;
	
	[DefaultTranslationAttribute("Communication route")]
	public static NorrorelUserSettingCategory CommunicationRoute;
	
	[DefaultTranslationAttribute("Product communication")]
	public static NorrorelUserSettingCategory ProductCommunication;
	
	/// <summary>
	/// The set categories (declaration, nutrient, allergen, claim) each have their own field,
	/// separate from the matching single-item categories such as Allergen and Claim.
	/// </summary>
	[DefaultTranslationAttribute("Declaration set")]
	public static NorrorelUserSettingCategory DeclarationSet;
	
	[DefaultTranslationAttribute("Nutrient set")]
	public static NorrorelUserSettingCategory NutrientSet;
	
	[DefaultTranslationAttribute("Allergen set")]
	public static NorrorelUserSettingCategory AllergenSet;
	
	[DefaultTranslationAttribute("Claim set")]
	public static NorrorelUserSettingCategory ClaimSet;

	[DefaultTranslationAttribute("Layout component")]
	public static NorrorelUserSettingCategory LayoutComponent;
	
	[DefaultTranslationAttribute("Label definition")]
	public static NorrorelUserSettingCategory LabelDefinition;
	
	[DefaultTranslationAttribute("Declaration category")]
	public static NorrorelUserSettingCategory DeclarationCategory;
	
	[DefaultTranslationAttribute("Allergen")]
	public static NorrorelUserSettingCategory Allergen;
	
	/// <summary>
	/// This text capitalizes "Selection Table", as does ClaimSelectionTable. NutrientSelectionTable
	/// uses "selection table" in lowercase. Each default appears with the casing written in its
	/// literal.
	/// </summary>
	[DefaultTranslationAttribute("Allergen Selection Table")]
	public static NorrorelUserSettingCategory AllergenSelectionTable;

	[DefaultTranslationAttribute("Claim")]
	public static NorrorelUserSettingCategory Claim;
	
	[DefaultTranslationAttribute("Claim Selection Table")]
	public static NorrorelUserSettingCategory ClaimSelectionTable;
	
	[DefaultTranslationAttribute("Alternative set")]
	public static NorrorelUserSettingCategory AlternativeSet;
	
	[DefaultTranslationAttribute("Analysis method")]
	public static NorrorelUserSettingCategory AnalysisMethod;

	/// <summary>
	/// NutrientToleranceTable, NutrientReferenceTable and NutrientLossTable are separate fields
	/// that share the "Nutrient" prefix in both name and text.
	/// </summary>
	[DefaultTranslationAttribute("Nutrient tolerance table")]
	public static NorrorelUserSettingCategory NutrientToleranceTable;
	
	[DefaultTranslationAttribute("Spreadsheet definition")]
	public static NorrorelUserSettingCategory SpreadsheetDefinition;
	
	[DefaultTranslationAttribute("Query definition")]
	public static NorrorelUserSettingCategory QueryDefinition;

	[DefaultTranslationAttribute("Label")]
	public static NorrorelUserSettingCategory Label;

	[DefaultTranslationAttribute("Livestock stage")]
	public static NorrorelUserSettingCategory LivestockStage;
	
	[DefaultTranslationAttribute("Storage bin")]
	public static NorrorelUserSettingCategory StorageBin;
	
	[DefaultTranslationAttribute("User settings table")]
	public static NorrorelUserSettingCategory UserSettingsTable;

	/// <summary>
	/// The default text capitalizes "Evaluation" exactly as written in this literal.
	/// </summary>
	[DefaultTranslationAttribute("Material Evaluation")]
	public static NorrorelUserSettingCategory MaterialEvaluation;

	[DefaultTranslationAttribute("Article")]
	public static NorrorelUserSettingCategory Article;

	/// <summary>
	/// This text has no spaces and matches the field name exactly, unlike most texts here.
	/// </summary>
	[DefaultTranslationAttribute("PushPullFramework")]
	public static NorrorelUserSettingCategory PushPullFramework;
	
	[DefaultTranslationAttribute("Compliance framework")]
	public static NorrorelUserSettingCategory ComplianceFramework;
	
	[DefaultTranslationAttribute("Compendium rule")]
	public static NorrorelUserSettingCategory CompendiumRule;
	
	[DefaultTranslationAttribute("Approval role")]
	public static NorrorelUserSettingCategory ApprovalRole; 
	
	/// <summary>
	/// The field is named TaskDefinition, but its default text is just "Task". Code that matches
	/// categories by text must use "Task", not the field name.
	/// </summary>
	[DefaultTranslationAttribute("Task")]
	public static NorrorelUserSettingCategory TaskDefinition; 
	
	[DefaultTranslationAttribute("Tag")]
	public static NorrorelUserSettingCategory Tag;
	
	/// <summary>
	/// Portion, Serving and Measure are three separate categories with one-word texts.
	/// </summary>
	[DefaultTranslationAttribute("Portion")]
	public static NorrorelUserSettingCategory Portion;

	[DefaultTranslationAttribute("Nutrient reference table")]
	public static NorrorelUserSettingCategory NutrientReferenceTable;
	
	[DefaultTranslationAttribute("Nutrient loss table")]
	public static NorrorelUserSettingCategory NutrientLossTable;

	[DefaultTranslationAttribute("Serving")]
	public static NorrorelUserSettingCategory Serving;
	
	[DefaultTranslationAttribute("Measure")]
	public static NorrorelUserSettingCategory Measure;

	/// <summary>
	/// Workflow, LimitType and Expression are independent fields. Nothing here orders or groups
	/// them.
	/// </summary>
	[DefaultTranslationAttribute("Workflow")]
	public static NorrorelUserSettingCategory Workflow;
	
	[DefaultTranslationAttribute("Limit type")]
	public static NorrorelUserSettingCategory LimitType;
	
	[DefaultTranslationAttribute("Expression")]
	public static NorrorelUserSettingCategory Expression;
	
	/// <summary>
	/// The packaging categories (material template, material, group, property, set) each get their
	/// own field. PackagingSet is declared after Contract, apart from the others.
	/// </summary>
	[DefaultTranslationAttribute("Packaging material template")]
	public static NorrorelUserSettingCategory PackagingMaterialTemplate;
	
	[DefaultTranslationAttribute("Packaging material")]
	public static NorrorelUserSettingCategory PackagingMaterial;
	
	[DefaultTranslationAttribute("Packaging group")]
	public static NorrorelUserSettingCategory PackagingGroup;
	
	[DefaultTranslationAttribute("Packaging property")]
	public static NorrorelUserSettingCategory PackagingProperty;
	
	[DefaultTranslationAttribute("Contract")]
	public static NorrorelUserSettingCategory Contract;
	
	[DefaultTranslationAttribute("Packaging set")]
	public static NorrorelUserSettingCategory PackagingSet;
	
	/// <summary>
	/// The last declaration, whose text, like PushPullFramework's, repeats the field name with no
	/// spaces. To add a category, declare another public static field of the base type with one
	/// DefaultTranslationAttribute. A field declared without the attribute gets no default text
	/// from this class.
	/// </summary>
	[DefaultTranslationAttribute("SyncConfiguration")]
	public static NorrorelUserSettingCategory SyncConfiguration;
}
