using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

/// <summary>
/// Base viewmodel for formula/raw material GHS classification tab.
/// Displays formula GHS classifications and ingredient GHS classifications in read-only grids.
/// </summary>
public abstract class FormulaGhsViewModel<TRecipeBase> : FormulaEditViewModelPartBase<TRecipeBase> where TRecipeBase : RecipeBase
{
  #region Fields

  private List<GhsClassificationRow>? ghsClassificationRows;
  private List<GhsIngredientRow>? ghsIngredientRows;
  private INorrorelFormContext? ghsHeaderContext;
  private NorrorelGridContext<GhsClassificationRow>? ghsClassificationContext;
  private NorrorelGridContext<GhsIngredientRow>? ghsIngredientsContext;
  /// <summary>
  /// Declared non-null but only assigned in OnAfterEntityOpen; OnAfterEntityRefresh reads
  /// DimensionId from it and relies on open having run first.
  /// </summary>
  private WorkingDataSet workingDataSet = null!;
  private ICommand ghsClassifyCommand = null!;

  #endregion

  #region Properties

  /// <summary>
  /// Gets a value indicating whether the user has permission to classify formulas/raw materials.
  /// </summary>
  public abstract bool HasClassifyPermission { get; }

  /// <summary>
  /// Gets the user settings control for the classification grid.
  /// </summary>
  public abstract Norrorel.Framework.UserSettings.Controls.IControlUserSetting ClassificationGridUserSetting { get; }

  /// <summary>
  /// Gets the user settings control for the ingredients grid.
  /// </summary>
  public abstract Norrorel.Framework.UserSettings.Controls.IControlUserSetting IngredientsGridUserSetting { get; }

  /// <summary>
  /// Creates the GHS header form context.
  /// </summary>
  public abstract INorrorelFormContext CreateGhsHeader();

  /// <summary>
  /// Gets the list of GHS classification rows for the formula.
  /// </summary>
  public List<GhsClassificationRow>? GhsClassificationRows
  {
    get => this.ghsClassificationRows;
    protected set
    {
      // Equals on lists compares references, so assigning a new list with the same content still
      // raises PropertyChanged, while assigning the same instance does not.
      if (Equals(this.ghsClassificationRows, value)) return;

      this.ghsClassificationRows = value;
      this.OnPropertyChanged(nameof(this.GhsClassificationRows));
    }
  }

  /// <summary>
  /// Gets the list of GHS ingredient rows for the formula.
  /// </summary>
  public List<GhsIngredientRow>? GhsIngredientRows
  {
    get => this.ghsIngredientRows;
    protected set
    {
      if (Equals(this.ghsIngredientRows, value)) return;

      this.ghsIngredientRows = value;
      this.OnPropertyChanged(nameof(this.GhsIngredientRows));
    }
  }

  /// <summary>
  /// Gets the formula header context.
  /// </summary>
  public INorrorelFormContext? GhsHeaderContext
  {
    get => this.ghsHeaderContext;
    private set
    {
      if (Equals(this.ghsHeaderContext, value)) return;

      this.ghsHeaderContext = value;
      this.OnPropertyChanged(nameof(this.GhsHeaderContext));
    }
  }

  /// <summary>
  /// Gets the classification grid context.
  /// </summary>
  public NorrorelGridContext<GhsClassificationRow>? GhsClassificationContext
  {
    get => this.ghsClassificationContext;
    private set
    {
      if (Equals(this.ghsClassificationContext, value)) return;

      this.ghsClassificationContext = value;
      this.OnPropertyChanged(nameof(this.GhsClassificationContext));
    }
  }

  /// <summary>
  /// Gets the ingredients grid context.
  /// </summary>
  public NorrorelGridContext<GhsIngredientRow>? GhsIngredientsContext
  {
    get => this.ghsIngredientsContext;
    private set
    {
      if (Equals(this.ghsIngredientsContext, value)) return;

      this.ghsIngredientsContext = value;
      this.OnPropertyChanged(nameof(this.GhsIngredientsContext));
    }
  }

  /// <summary>
  /// Gets the working data set containing the working formula/raw material entity.
  /// </summary>
  public WorkingDataSet WorkingDataSet
  {
    get => this.workingDataSet;
    set
    {
      if (Equals(this.workingDataSet, value)) return;

      this.workingDataSet = value;
      this.OnPropertyChanged(nameof(this.WorkingDataSet));
    }
  }

  /// <summary>
  /// Gets the command to classify the formula or raw material.
  /// </summary>
  public ICommand GhsClassifyCommand
  {
    get => this.ghsClassifyCommand;
    protected set
    {
      if (Equals(this.ghsClassifyCommand, value)) return;

      this.ghsClassifyCommand = value;
      this.OnPropertyChanged(nameof(this.GhsClassifyCommand));
    }
  }

  #endregion

  #region Overrides

  /// <inheritdoc />
  public override NorrorelTranslateToken DisplayToken => BestmixToken.UiLabel_Ghs;

  #endregion

  #region Lifecycle Overrides

  /// <inheritdoc />
  public override async Task OnInitialized()
  {
    // Initialize contexts once
    await base.OnInitialized();
    // Contexts are created once at initialization, before any entity is opened, so they must not
    // capture row lists directly; they depend on the DynamicItems delegates instead.
    this.CreateGhsContexts();
  }

  /// <inheritdoc />
  protected override Task OnAfterEntityOpen()
  {
    // Initialize WorkingDataSet
    this.WorkingDataSet = new WorkingDataSet(this.ClientContext);

    // Populate data sources only when no dimension is selected
    if (!this.WorkingDataSet.DimensionId.HasValue)
    {
      // Rows are filled only here and only without a dimension; the grids read them through
      // DynamicItems, so assigning a new list is what makes them show up.
      this.GhsClassificationRows = this.MapToGhsClassificationRows(this.Entity.GhsClassifications.EntityIds);
      this.GhsIngredientRows = this.MapToGhsIngredientRows(this.Entity.GhsClassificationsPerIngredient);
    }

    return Task.CompletedTask;
  }

  /// <inheritdoc />
  protected override Task OnAfterEntityRefresh()
  {
    // Clear the rows when a dimension is selected
    if (this.WorkingDataSet.DimensionId.HasValue)
    {
      // After a refresh with a dimension selected, the rows are set to null and the grids show
      // nothing. Without a dimension, the rows are rebuilt from the refreshed entity.
      this.GhsClassificationRows = null;
      this.GhsIngredientRows = null;
    }
    else
    {
      this.GhsClassificationRows = this.MapToGhsClassificationRows(this.Entity.GhsClassifications.EntityIds);
      this.GhsIngredientRows = this.MapToGhsIngredientRows(this.Entity.GhsClassificationsPerIngredient);
    }

    return Task.CompletedTask;
  }

  #endregion

  #region Private Methods

  /// <summary>
  /// Creates all GHS contexts with dependent sources.
  /// </summary>
  private void CreateGhsContexts()
  {
    // CreateGhsHeader is abstract, so the derived class decides the header form; it runs during
    // initialization, before WorkingDataSet or Entity are set.
    this.GhsHeaderContext = this.CreateGhsHeader();
    this.GhsClassificationContext = this.CreateClassificationContext();
    this.GhsIngredientsContext = this.CreateIngredientsContext();
  }

  /// <summary>
  /// Creates the classification grid context.
  /// </summary>
  private NorrorelGridContext<GhsClassificationRow> CreateClassificationContext()
  {
    NorrorelGridContext<GhsClassificationRow> context = new NorrorelGridContext<GhsClassificationRow>();
    context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
    context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
    context.AddFieldLabel(NorrorelTranslateToken.Field_Type, x => x.Type);
    context.AddFieldLabel(BestmixToken.Field_ExessCodeText, x => x.CodeText);

    // The delegate reads the property each time it runs, so the grid sees whatever list is current
    // without the context being rebuilt after open or refresh.
    context.DynamicItems = () => this.GhsClassificationRows;
    context.UserSettings = this.ClassificationGridUserSetting;

    return context;
  }

  /// <summary>
  /// Creates the ingredients grid context.
  /// </summary>
  private NorrorelGridContext<GhsIngredientRow> CreateIngredientsContext()
  {
    NorrorelGridContext<GhsIngredientRow> context = new NorrorelGridContext<GhsIngredientRow>();
    context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
    context.AddFieldLabel(BestmixToken.Field_CustomerCode, x => x.CustomerCode);
    context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
    // The extended description column is added but hidden by default; user settings can still show
    // it.
    context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
        .WithIsVisible(false);
    context.AddFieldLabel(NorrorelTranslateToken.Field_Classification, x => x.Classification);

    // Same late binding as the classification grid: null rows after a refresh with a dimension
    // selected give an empty grid.
    context.DynamicItems = () => this.GhsIngredientRows;
    context.UserSettings = this.IngredientsGridUserSetting;

    return context;
  }

  /// <summary>
  /// Maps LIBRARY IDs to GhsClassificationRow with full metadata from cache.
  /// </summary>
  /// <param name="formulaTextIds">Library IDs from Entity.GhsClassifications.</param>
  /// <returns>List of classification rows with complete field data.</returns>
  protected List<GhsClassificationRow> MapToGhsClassificationRows(IEnumerable<int> formulaTextIds)
  {
    // The order and count of rows follow what the cache returns for these IDs; no lookup by ID is
    // done here, so unresolved IDs produce no row rather than an error.
    return this.ApiClient.ListObjectCache.Get<ListLibrary>(formulaTextIds)
        .Select(x => new GhsClassificationRow(
            code: x.Code,
            description: x.Description.GetCurrentDataLanguageText(),
            type: x.DomainSubType.TranslateToken,
            codeText: x.CodeText))
        .ToList();
  }

  /// <summary>
  /// Maps GhsClassification collection to GhsIngredientRow with full metadata from cache.
  /// </summary>
  /// <param name="ingredientTextIds">GhsClassificationCollection from Entity.GhsClassificationsPerIngredient.</param>
  /// <returns>List of ingredient rows with complete field data and classifications.</returns>
  protected List<GhsIngredientRow> MapToGhsIngredientRows(GhsClassificationCollection ingredientTextIds)
  {
    // Resolve all ingredients from cache
    List<ListIngredient> ingredients = this.ApiClient.ListObjectCache.Get<ListIngredient>(
        from x in ingredientTextIds
        select x.IngredientId);

    // Build lookup dictionary for quick ingredient access by ID
    Dictionary<int, ListIngredient> ingredientsById = ingredients.ToDictionary(x => x.Id);

    // Collect all unique Text IDs from all ingredients
    IEnumerable<int> allTextIds = (from x in ingredientTextIds
                                   from y in x.Texts.EntityIds
                                   select y).Distinct();

    // Resolve all texts from cache
    List<ListLibrary> texts = this.ApiClient.ListObjectCache.Get<ListLibrary>(allTextIds);

    // Build lookup dictionary for quick text access by ID
    Dictionary<int, ListLibrary> textsById = texts.ToDictionary(x => x.Id);

    // Build rows by combining GhsClassification + Ingredient + corresponding Texts
    return ingredientTextIds.Select(
        x =>
        {
          // Indexing throws KeyNotFoundException if the cache returned no ingredient for this ID;
          // the dictionary is built only from what the cache resolved, so every IngredientId in
          // the collection must be resolvable.
          ListIngredient ingredient = ingredientsById[x.IngredientId];
          // The description prefers the overlay text of the matching ingredient line in the
          // composition, and falls back to the ingredient's own description in the current data
          // language when no line matches or the overlay is null. The double cast assumes the
          // entity is a Formula at runtime.
          string? ingredientInFormulaText = ((Formula)(RecipeBase)this.Entity).Composition.FirstOrDefault(y => y.MaterialTypeName == BestmixDomainType.Ingredient.Name && y.MaterialTypedId.Id == x.IngredientId)?.IngredientOverlayDescription ?? ingredient.Description.GetCurrentDataLanguageText();
          string? ingredientDescription = ingredient.ExtendedDescription.GetCurrentDataLanguageText();
          // Each text contributes its CodeText, or its Code when CodeText is null or empty. A text
          // ID missing from the cache yields null, which string.Join writes as an empty entry
          // between separators.
          IEnumerable<string?> textCodes = x.Texts.EntityIds.Select(textId => string.IsNullOrEmpty(textsById.GetValueForKey(textId)?.CodeText) ? textsById.GetValueForKey(textId)?.Code : textsById.GetValueForKey(textId)?.CodeText);
          // Example: texts with CodeText "H302" and "H315" give "H302, H315". An ingredient with
          // no texts gives an empty string, and its row is dropped by the filter below.
          string? classificationCodeTexts = string.Join(", ", textCodes);

          return new GhsIngredientRow(
            code: ingredient.Code,
            customerCode: ingredient.HasCustomer ? ingredient.Customer.Code : null,
            description: ingredientInFormulaText,
            extendedDescription: ingredientDescription,
            classification: classificationCodeTexts);
        }).Where(x => x.Classification.IsNotNullOrEmpty()).ToList();
  }

  #endregion
}
