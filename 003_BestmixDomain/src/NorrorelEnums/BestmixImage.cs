/*
 * Declares a sealed subclass of NorrorelImage whose only members are public static fields typed as
 * the base NorrorelImage, one per named image entry. Two of the entries carry a DefaultTranslation
 * attribute. The class has no constructor, initializers or methods, so it holds no logic: nothing
 * in it creates an instance or assigns a field, and each entry stays null until code outside this
 * class stores a value in it. Callers pick an entry by naming its static field, and any code that
 * walks the class's fields by reflection sees the names and attributes exactly as declared here.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Sealed catalogue of icon entries, each exposed as a public static field typed as the base
/// NorrorelImage. Further entries can only be added here, not in a subclass.
/// </summary>
public sealed class BestmixImage : NorrorelImage
{
    #region Enums
    /// <summary>
    /// Each field here is one static slot shared across the process rather than per instance.
    /// Because its type is NorrorelImage and not BestmixImage, the slot accepts an instance of the
    /// base class or of any of its subclasses. Reading a field before anything has assigned it
    /// returns null, so a caller that dereferences an entry depends on it having been set first.
    /// </summary>
    public static NorrorelImage AnimalType;
    public static NorrorelImage Coefficient;
    public static NorrorelImage CoefficientSet;
    public static NorrorelImage CommunicationRoute;
    public static NorrorelImage Configuration;
    public static NorrorelImage Suppliers;
    public static NorrorelImage CrossReferenceTable;
    public static NorrorelImage Customer;
    public static NorrorelImage CustomerTemplate;
    public static NorrorelImage Dimension;
    public static NorrorelImage DimensionFilter;
    public static NorrorelImage EnzymeModel;
    public static NorrorelImage Equation;
    public static NorrorelImage ExternalConstraint;
    /// <summary>
    /// Field names are compiled into the type, so renaming an entry such as this breaks every
    /// caller that refers to it by name and changes what reflection over the class's fields
    /// reports. A newly declared entry likewise shows up to such reflection as soon as it exists,
    /// still holding null until assigned.
    /// </summary>
    public static NorrorelImage SaveActiveProductCompositionToRecipe;
    public static NorrorelImage ForecastList;
    public static NorrorelImage Ingredient;
    public static NorrorelImage IngredientPriceList;
    public static NorrorelImage PackagingPriceList;
    public static NorrorelImage RecipePricelist;
    public static NorrorelImage Nutrient;
    public static NorrorelImage NutrientSelectionTable;
    public static NorrorelImage NutrientToleranceTable;
    public static NorrorelImage Parameter;
    public static NorrorelImage Recipe;
    public static NorrorelImage Ration;
    public static NorrorelImage RationTemplate;
    public static NorrorelImage RecipeTemplate;
    public static NorrorelImage RecipeProjectTemplate;
    public static NorrorelImage RationProjectTemplate;
    public static NorrorelImage RecipeProject;
    public static NorrorelImage RecipeMultiblend;
    public static NorrorelImage RationProject;
    public static NorrorelImage ReportDefinition;
    public static NorrorelImage Sample;
    public static NorrorelImage Selection;
    public static NorrorelImage Site;
    public static NorrorelImage Stock;
    public static NorrorelImage UnitSystem;
    public static NorrorelImage UserSettingsProfile;
    public static NorrorelImage ProductMasterTemplate;
    public static NorrorelImage ProductMaster;
    public static NorrorelImage Product;
    public static NorrorelImage PushPullFramework;
    public static NorrorelImage ActiveProduct;
    public static NorrorelImage Library;
    public static NorrorelImage Unit;
    public static NorrorelImage IngredientTemplate;
    public static NorrorelImage LotPackaging;
    public static NorrorelImage Status;
    public static NorrorelImage ProductionRule;
    public static NorrorelImage LotTemplate;
    public static NorrorelImage ProductionLine;
    public static NorrorelImage ProductionOrderTemplate;
    public static NorrorelImage IngredientLot;
    public static NorrorelImage ProductionOrder;
    /// <summary>
    /// The DefaultTranslation attribute attaches a default text string to this single field, with
    /// its second and third arguments passed as null. As metadata it changes nothing at run time
    /// unless some code reads it through reflection, and entries without the attribute simply carry
    /// no such text.
    /// </summary>
    [DefaultTranslation("Production order project", null, null)]
    public static NorrorelImage ProductionOrderProject;
    public static NorrorelImage ProductionOrderProjectTemplate;
    public static NorrorelImage Lab;
    public static NorrorelImage Origin;
    public static NorrorelImage SiteFilter;
    public static NorrorelImage PreviousSolution;
    public static NorrorelImage ReactivateProduct;
    public static NorrorelImage DeclarationSet;
    public static NorrorelImage IngredientAllergenValues;
    /// <summary>
    /// Label_Old and Label are two independent fields, and the suffix creates no link between them:
    /// assigning or replacing one leaves the other unchanged, and code that wants either must name
    /// it explicitly. The underscore is part of the identifier and has to be written as declared.
    /// </summary>
    public static NorrorelImage Label_Old;
    public static NorrorelImage Label;
    public static NorrorelImage Allergen;
    public static NorrorelImage AllergenSelectionTable;
    public static NorrorelImage Claim;
    public static NorrorelImage ClaimSelectionTable;
    public static NorrorelImage AlternativeSet;
    public static NorrorelImage NutrientSet;
    public static NorrorelImage AllergenSet;
    public static NorrorelImage ClaimSet;
    public static NorrorelImage AnalysisMethod;
    public static NorrorelImage LayoutComponent;
    public static NorrorelImage LabelDefinition;
    public static NorrorelImage WhatsNew;
    public static NorrorelImage Documentation;
    public static NorrorelImage QueryDefinition;
    public static NorrorelImage LivestockStage;
    public static NorrorelImage StorageBin;
    public static NorrorelImage DosingPlace;
    public static NorrorelImage NameSystem;
    public static NorrorelImage UserSettingsTable;
    public static NorrorelImage Article;
    public static NorrorelImage Form;
    public static NorrorelImage ComplianceFramework;
    public static NorrorelImage CompendiumRules;
    public static NorrorelImage ApprovalRoles;
    public static NorrorelImage Price;
    public static NorrorelImage Report;
    public static NorrorelImage ItemReportsRecipe;
    public static NorrorelImage OverviewReports;
    public static NorrorelImage NutrientDeviationReport;
    public static NorrorelImage MaterialConsumption;
    public static NorrorelImage IngredientAnalysisValues;
    public static NorrorelImage CompareReport;
    public static NorrorelImage DeviationReport;
    public static NorrorelImage ProductGroup;
    public static NorrorelImage CombinedWidget;
    public static NorrorelImage Tag;
    public static NorrorelImage Serving;
    public static NorrorelImage NutrientReferenceTable;
    public static NorrorelImage NutrientLossTable;
    public static NorrorelImage Measure;
    public static NorrorelImage Workflow;
    public static NorrorelImage Constraints;
    public static NorrorelImage Expression;
    public static NorrorelImage Packaging;
    public static NorrorelImage PackagingMaterial;
    public static NorrorelImage PackagingMaterialTemplate;
    public static NorrorelImage PackagingGroup;
    public static NorrorelImage PackagingProperty;
    public static NorrorelImage Approve;
    public static NorrorelImage Unapprove;
    public static NorrorelImage Reject;
    /// <summary>
    /// Paired entries such as Approve and Unapprove or Archive and Unarchive are not tied together
    /// by the code; each needs its own value. Nothing in this class depends on the order of
    /// declaration, so moving an entry changes nothing a caller reaches through the field name.
    /// </summary>
    public static NorrorelImage Archive;
    public static NorrorelImage Unarchive;
    public static NorrorelImage ApplicationSettings;
    public static NorrorelImage Composition;
    public static NorrorelImage CustomerAnalysis;
    public static NorrorelImage CustomerPrice;
    public static NorrorelImage MainApplication;
    public static NorrorelImage ManagementApplication;
    public static NorrorelImage ProductionParameters;
    public static NorrorelImage ProjectEquation;
    public static NorrorelImage SiteAnalysis;
    public static NorrorelImage SitePrice;
    public static NorrorelImage SyntaxCheck;
    public static NorrorelImage Process;
    public static NorrorelImage LoadCustomerValues;
    public static NorrorelImage Optimize;
    public static NorrorelImage OptimizeWarning;
    public static NorrorelImage OptimizeCostConstraint;
    public static NorrorelImage OptimizeRoot;
    public static NorrorelImage CalculateSensitivity;
    public static NorrorelImage NutrientControl;
    public static NorrorelImage AllergenControl;
    public static NorrorelImage ClaimControl;
    public static NorrorelImage ConsolidatedComposition;
    public static NorrorelImage ResetPassword;
    public static NorrorelImage ValueDown;
    public static NorrorelImage ValueUpRed;
    public static NorrorelImage LoadingSheet;
    public static NorrorelImage Snapshot;
    public static NorrorelImage CompareSnapshot;
    public static NorrorelImage Reference;
    public static NorrorelImage RestoreReference;
    public static NorrorelImage ResetReference;
    public static NorrorelImage ShowReference;
    public static NorrorelImage HideReference;
    public static NorrorelImage SyncSettings;
    public static NorrorelImage Enzyme;
    public static NorrorelImage SideBySide;
    public static NorrorelImage GeneralConstraints;
    public static NorrorelImage GlobalReporting;
    public static NorrorelImage Connectors;
    public static NorrorelImage PriceComparison;
    public static NorrorelImage InputParameter;
    public static NorrorelImage ResultParameter;
    public static NorrorelImage PopOutResultParameters;
    public static NorrorelImage EvaluationParametrics;
    public static NorrorelImage OptimizationParametrics;
    public static NorrorelImage ValidityChecks;
    public static NorrorelImage FixedRecipe;
    public static NorrorelImage RecipeManual;
    /// <summary>
    /// No plain Settings field is declared in this class, so this inverted entry has no matching
    /// base entry here, unlike DropdownArrow and DropdownArrow_Inverted further down, which are
    /// both declared in this class.
    /// </summary>
    public static NorrorelImage Settings_Inverted;
    public static NorrorelImage Round;
    public static NorrorelImage Database;
    public static NorrorelImage LoadUserSettings;
    public static NorrorelImage SaveUserSettings;
    public static NorrorelImage DeleteUserSettings;
    public static NorrorelImage UpdateRecipe;
    /// <summary>
    /// The number is only part of the identifier; nothing derives a value from it. No
    /// GroupedViewOne is declared here, and an index cannot select among these entries without code
    /// that maps each number to its field.
    /// </summary>
    public static NorrorelImage GroupedViewTwo;
    public static NorrorelImage GroupedViewThree;
    public static NorrorelImage TabbedViewThree;
    public static NorrorelImage ViewTMR;
    public static NorrorelImage BatchProcessing;
    public static NorrorelImage SelectRow;
    public static NorrorelImage SelectColumn;
    public static NorrorelImage DeselectRow;
    public static NorrorelImage DeselectColumn;
    public static NorrorelImage AvailableDisabled;
    public static NorrorelImage PartiallyAvailableStatusDisabled;
    public static NorrorelImage UnAvailableDisabled;
    public static NorrorelImage DropdownArrow;
    public static NorrorelImage DropdownArrow_Inverted;
    public static NorrorelImage User_Inverted;
    public static NorrorelImage SaveRecipeAsIngredient;
    public static NorrorelImage SaveProductAsIngredient;
    public static NorrorelImage SaveProductionOrderAsLot;
    public static NorrorelImage ItemReportsPO;
    public static NorrorelImage ListReport;
    public static NorrorelImage PostProcessing;
    public static NorrorelImage PostProcessingSite;
    /// <summary>
    /// Like Label_Old, these _Old entries are separate fields declared beside PostProcessing and
    /// PostProcessingSite, so each of the four has to be set on its own and none falls back to
    /// another.
    /// </summary>
    public static NorrorelImage PostProcessing_Old;
    public static NorrorelImage PostProcessingSite_Old;
    public static NorrorelImage ShareCustomer;
    public static NorrorelImage About;
    public static NorrorelImage CascadeDelete;
    /// <summary>
    /// The Import and Export entries form parallel name families but are not matched one to one.
    /// For example, ImportSample and ImportLot have no Export counterpart here, and ExportRations
    /// has no ImportRations, while ImportRationTemplate and ExportRationTemplate both exist. Code
    /// that pairs entries by swapping the prefix must handle a missing partner.
    /// </summary>
    public static NorrorelImage ImportIngredientPriceLists;
    public static NorrorelImage ImportReportDefinitions;
    public static NorrorelImage ImportEquations;
    public static NorrorelImage ImportSample;
    public static NorrorelImage ImportIngredients;
    public static NorrorelImage ImportLot;
    public static NorrorelImage ImportProductionOrder;
    public static NorrorelImage ImportStockList;
    public static NorrorelImage ImportForecastList;
    public static NorrorelImage ImportCoefficientSets;
    public static NorrorelImage ImportRecipe;
    public static NorrorelImage ImportProduct;
    public static NorrorelImage ImportRationTemplate;
    public static NorrorelImage ImportCompendiumRule;
    public static NorrorelImage ImportContract;
    public static NorrorelImage ExportRations;
    public static NorrorelImage ExportIngredients;
    public static NorrorelImage ExportContracts;
    public static NorrorelImage ExportRationProjects;
    public static NorrorelImage ExportRecipeProjects;
    public static NorrorelImage ExportReportDefinitions;
    public static NorrorelImage ExportRecipes;
    public static NorrorelImage ExportRecipePriceList;
    public static NorrorelImage ExportEquations;
    public static NorrorelImage ExportCoefficientSets;
    public static NorrorelImage ExportCompendiumRules;
    public static NorrorelImage ExportProduct;
    /// <summary>
    /// This is the only entry in the Export family that carries a DefaultTranslation attribute. Its
    /// attribute text is read as written and stays independent of the identifier, so renaming the
    /// field leaves the text unchanged, and editing the text leaves the field name unchanged.
    /// </summary>
    [DefaultTranslation("Export production order", null, null)]
    public static NorrorelImage ExportProductionOrders;
    public static NorrorelImage ExportIngredientPriceLists;
    public static NorrorelImage ExportRationTemplate;
    public static NorrorelImage FunctionalAuthorization;
    public static NorrorelImage DataAuthorization;
    public static NorrorelImage AdditionalNutritionalInformation;
    public static NorrorelImage LineChart;
    public static NorrorelImage SplineChart;
    public static NorrorelImage BarChart;
    public static NorrorelImage BarChartHorizontal;
    public static NorrorelImage Loading;
    public static NorrorelImage Lock;
    public static NorrorelImage CollapseAll;
    public static NorrorelImage ExpandAll;
    public static NorrorelImage Asterisk;
    public static NorrorelImage CopyToCustomerSpecific;
    public static NorrorelImage Procision;
    public static NorrorelImage UserManagement;
    public static NorrorelImage Templates;
    public static NorrorelImage AvailableFor;
    public static NorrorelImage ResetOverlay;
    public static NorrorelImage SiteOrigin;
    public static NorrorelImage CustomerOrigin;
    public static NorrorelImage MergeToExisting;
    public static NorrorelImage MergeToNew;
    public static NorrorelImage AddedMaterial;
    /// <summary>
    /// Seven separate fields numbered One to Seven in their names stand in place of an array. Code
    /// choosing one by a number must map it to the field itself; for example, 3 maps to
    /// ViewCompositionThree. Supporting an eighth view means declaring a new field, and its slot
    /// stays null until assigned.
    /// </summary>
    public static NorrorelImage ViewCompositionOne;
    public static NorrorelImage ViewCompositionTwo;
    public static NorrorelImage ViewCompositionThree;
    public static NorrorelImage ViewCompositionFour;
    public static NorrorelImage ViewCompositionFive;
    public static NorrorelImage ViewCompositionSix;
    public static NorrorelImage ViewCompositionSeven;
    public static NorrorelImage AddExtraMaterials;
    public static NorrorelImage BlockedRecipe;
    public static NorrorelImage BlockedProduct;
    public static NorrorelImage LoadResults;
    public static NorrorelImage LoadConstraints;
    public static NorrorelImage CalveTix;
    public static NorrorelImage CalveTixUser;
    public static NorrorelImage CreateCustomerSpecific;
    public static NorrorelImage MergeToCustomerSpecific;
    public static NorrorelImage Reporting;
    public static NorrorelImage MultiUserDataControl;
    public static NorrorelImage CustomerPortal;
    public static NorrorelImage OnPremise;
    public static NorrorelImage FullScreen;
    public static NorrorelImage RefreshUserPermissions;
    public static NorrorelImage CopyToRation;
    /// <summary>
    /// Short names such as Up and Down share one static scope with every other entry, so each
    /// identifier must be unique within this class, and a second Up would not compile. If the base
    /// class also declares a static member with the same name, this declaration hides it, and
    /// BestmixImage.Up then resolves to the field here.
    /// </summary>
    public static NorrorelImage Up;
    public static NorrorelImage Down;
    public static NorrorelImage ChangeComposition;
    public static NorrorelImage Add;
    public static NorrorelImage UpdateExisting;
    public static NorrorelImage FindIngredient;
    public static NorrorelImage Plus_Black;
    public static NorrorelImage ImportCalveTix;
    public static NorrorelImage AnalysisLayoutControl;
    public static NorrorelImage CompositionLayoutControl;
    public static NorrorelImage AllergenLayoutControl;
    public static NorrorelImage ClaimLayoutControl;
    public static NorrorelImage ServingLayoutControl;
    public static NorrorelImage TextLayoutControl;
    public static NorrorelImage ConditionalTextLayoutControl;
    public static NorrorelImage CombinationLayoutControl;
    public static NorrorelImage MaterialConstraints;
    public static NorrorelImage BarcodeProduct;
    public static NorrorelImage NutrientConstraints;
    public static NorrorelImage FindRecipe;
    public static NorrorelImage UsedInRecipe;
    public static NorrorelImage LivestockFeeding;
    public static NorrorelImage FindProduct;
    public static NorrorelImage InfoLightBlue;
    public static NorrorelImage ImportTranslations;
    public static NorrorelImage ExportTranslations;
    public static NorrorelImage CalculatePrice;
    public static NorrorelImage RecursiveUpdate;
    public static NorrorelImage IngredientLinkedToProduct;
    public static NorrorelImage ItemReportsLotOverview;
    public static NorrorelImage CopyToAnotherSite;
    public static NorrorelImage MaterialEvaluation;
    public static NorrorelImage ImportFromExess;
    public static NorrorelImage GhsLayoutControl;
    public static NorrorelImage GhsPictogram;
    public static NorrorelImage ValueUpDown;
    public static NorrorelImage CodeSetting;
    /// <summary>
    /// Library and the Library_ entries below are unrelated fields to the compiler. The shared
    /// prefix groups them only by name, so removing or reassigning Library does not affect
    /// Library_Label, Library_MultilineText, Library_MultilineText_Formatted or Library_Image.
    /// </summary>
    public static NorrorelImage Library_Label;
    public static NorrorelImage Library_MultilineText;
    public static NorrorelImage Library_MultilineText_Formatted;
    public static NorrorelImage Library_Image;
    public static NorrorelImage PushRecipe;
    public static NorrorelImage PullRecipe;
    /// <summary>
    /// FrameworkValue and LocalOverwrittenValue are declared next to each other but hold
    /// independent values. Code that shows one or the other must choose the field itself, because
    /// nothing in this class picks between them.
    /// </summary>
    public static NorrorelImage FrameworkValue;
    public static NorrorelImage LocalOverwrittenValue;
    public static NorrorelImage FrameworkManagement;
    public static NorrorelImage RemoveFramework;
    public static NorrorelImage AdjustToBatch;
    public static NorrorelImage CompendiumLayoutControl;
    public static NorrorelImage RecipeVersion;
    public static NorrorelImage Edited;
    public static NorrorelImage CopyToDimension;
    public static NorrorelImage PushIngredient;
    public static NorrorelImage RestoreSnapshot;
    public static NorrorelImage FindRation;
    public static NorrorelImage SidepaneClosed;
    public static NorrorelImage SidepaneOpen;
    public static NorrorelImage CompareForecastList;
    public static NorrorelImage SavePriceAsNutrient;
    public static NorrorelImage AddToSub;
    public static NorrorelImage Discount;
    public static NorrorelImage Material;
    public static NorrorelImage CostConstraint;
    public static NorrorelImage Contract;
    public static NorrorelImage ContractTemplate;
    public static NorrorelImage SaveInDimension;
    public static NorrorelImage Gauge;
    public static NorrorelImage PieChart;
    public static NorrorelImage PackagingLayoutControl;
    /// <summary>
    /// New entries go before the endregion directive, like this last one. The region only folds
    /// source in editors and has no effect on the compiled class, so an entry declared outside it
    /// behaves the same as one declared inside.
    /// </summary>
    public static NorrorelImage AI_Sparkles;
    #endregion
}
