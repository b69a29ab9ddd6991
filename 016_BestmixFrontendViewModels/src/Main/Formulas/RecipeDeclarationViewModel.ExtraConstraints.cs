/*
 * Holds the recipe declaration screen's grid and view-mode state, and manages the extra-constraint
 * information rows of the list-of-ingredients details grid. Three dummy rows with negative
 * material ids hold per-priority cells for a blank line, the minimum difference percentage and the
 * cost unit. CreateRowsWithExtraConstraints fills those cells from the selected blob entry's extra
 * constraints or, when there are none, creates constraints for the given priority ids. Adding or
 * removing a priority keeps the blob's ExtraConstraints list and the minimum-difference cell in
 * step, and editing that cell writes back to the blob, clears the cost unit and resets the
 * optimization status to Loaded. ApplyDefaultRemove separately resets the Remove flag of
 * ingredient, category and composition rows to their defaults.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Jaldatia.EquationKeywordParser;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
  public partial class RecipeDeclarationViewModel : FormulaDeclarationViewModelBase<Recipe>
  {
    #region Properties

    /// <summary>
    /// Backing field for the user-setting key that stores the chosen view mode; like the other
    /// setters here, it raises a change notification only when the new value differs.
    /// </summary>
    private NorrorelUserSettingKey _viewModeUserSettingsKey;
    protected NorrorelUserSettingKey ViewModeUserSettingsKey
    {
      get => _viewModeUserSettingsKey;
      set
      {
        if (Equals(_viewModeUserSettingsKey, value)) { return; }
        _viewModeUserSettingsKey = value;
        OnPropertyChanged(() => ViewModeUserSettingsKey);
      }
    }

    /// <summary>
    /// Null when the parent view model is not a RecipeEditViewModel, because the cast uses as.
    /// </summary>
    public RecipeEditViewModel RecipeEditViewModel => ParentViewModel as RecipeEditViewModel;

    /// <summary>
    /// Resolved through the user-settings service on every read instead of being stored in a field.
    /// </summary>
    public IControlUserSetting RecipeDeclarationViewUserSettings => UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Recipe_RecipeDeclarationView);

    private INorrorelGridContext _declarationSetGridContext;
    public INorrorelGridContext DeclarationSetGridContext
    {
      get => _declarationSetGridContext;
      private set
      {
        if (Equals(_declarationSetGridContext, value)) { return; }
        _declarationSetGridContext = value;
        OnPropertyChanged(() => DeclarationSetGridContext);
      }
    }

    private INorrorelFormContext _selectDeclarationViewModeFormContext;
    public INorrorelFormContext SelectDeclarationViewModeFormContext 
    {
      get => _selectDeclarationViewModeFormContext;
      private set
      {
        if (Equals(_selectDeclarationViewModeFormContext, value)) { return; }
        _selectDeclarationViewModeFormContext = value;
        OnPropertyChanged(() => SelectDeclarationViewModeFormContext);
      }
    }

    private string _viewModeName;
    public string ViewModeName 
    {
      get => _viewModeName;
      set
      {
        // Ordinal comparison, so a name that differs only in case still counts as a change and
        // raises the notification.
        if (string.Equals(_viewModeName, value, StringComparison.Ordinal)) { return; }
        _viewModeName = value;
        OnPropertyChanged(() => ViewModeName);
      } 
    }

    private NorrorelGridContext<RecipeDeclarationConsolidatedCompositionRow> _consolidatedDeclarationCompositionGridContext;
    public NorrorelGridContext<RecipeDeclarationConsolidatedCompositionRow> ConsolidatedDeclarationCompositionGridContext
    {
      get => _consolidatedDeclarationCompositionGridContext;
      private set
      {
        if (Equals(_consolidatedDeclarationCompositionGridContext, value)) { return; }
        _consolidatedDeclarationCompositionGridContext = value;
        OnPropertyChanged(() => ConsolidatedDeclarationCompositionGridContext);
      }
    }

    private IList<RecipeDeclarationConsolidatedCompositionRow> _consolidatedCompositionRows;
    public IList<RecipeDeclarationConsolidatedCompositionRow> ConsolidatedCompositionRows
    {
      get => _consolidatedCompositionRows;
      private set
      {
        if (Equals(_consolidatedCompositionRows, value)) { return; }
        _consolidatedCompositionRows = value;
        OnPropertyChanged(() => ConsolidatedCompositionRows);
      }
    }

    private bool _showConsolidatedView;
    public bool ShowConsolidatedView 
    {
      get => _showConsolidatedView;
      set
      {
        if (_showConsolidatedView == value) { return; }
        _showConsolidatedView = value;
        OnPropertyChanged(() => ShowConsolidatedView);
      }
    }

    /// <summary>
    /// True only when Entity exists and its IncludedSubFormulas is neither null nor empty; a null
    /// Entity gives false instead of throwing.
    /// </summary>
    public bool IsMultiLevelFormula => Entity?.IncludedSubFormulas.IsNotNullOrEmpty() == true;

    //same code as ConsolidatedDeclarationCompositionGridContext
    private NorrorelGridContext<RecipeDeclarationCompositionValue> _declarationCompositionGridContext;
    public NorrorelGridContext<RecipeDeclarationCompositionValue> DeclarationCompositionGridContext
    {
      get => _declarationCompositionGridContext;
      private set
      {
        if (Equals(_declarationCompositionGridContext, value)) { return; }
        _declarationCompositionGridContext = value;
        OnPropertyChanged(() => DeclarationCompositionGridContext);
      }
    }

    /// <summary>
    /// A new filter object is built on each read; it keeps only composition values whose IsHidden
    /// is false.
    /// </summary>
    public INorrorelFilter DeclarationCompositionFilter => new NorrorelFilter<RecipeDeclarationCompositionValue>(x => x.IsHidden, NorrorelFilterOperator.EqualTo, false);
    #endregion Properties

    #region Methodes

    /// <summary>
    /// Resets Remove on rows to its default in three passes: declaration ingredient rows, category
    /// rows, then composition rows. Each changed row goes through OnRemoveEdited so the normal edit
    /// handling runs, after which HasSetRemove is cleared and the grid is told Remove changed.
    /// </summary>
    private void ApplyDefaultRemove(IReadOnlyCollection<ListOfIngredientDetailRow> rows)
    {
      foreach (var row in rows.Where(x => x.IsDeclarationIngredientRow && !x.CompositionRow))
      {
        var declarationIngredient = SelectedDeclarationIngredients.GetValueForKey(row.MaterialId);
        // FirstOrDefault gives null when the ingredient has no overlay for the selected labeling
        // component's alternative set; that null is passed on to GetRemoveValue as is.
        var alternativeSetOverlaysValue = declarationIngredient.AlternativeSetOverlays.FirstOrDefault(x => x.Id == SelectedLabelingComponent.AlternativeSetId);
        row.Remove = GetRemoveValue(row, declarationIngredient, alternativeSetOverlaysValue);

        OnRemoveEdited(new RowCellValue(row, row.Remove));
        // Cleared after OnRemoveEdited has run, so whatever that handler leaves in HasSetRemove is
        // overwritten during these default resets.
        row.HasSetRemove = false;
        row.NotifyOfPropertyChange(() => row.Remove);
      }

      // Category rows copy Remove straight from their declaration category; rows without a
      // DeclarationCategoryId are skipped by this pass.
      foreach (var row in rows.Where(x => !x.IsDeclarationIngredientRow && !x.CompositionRow && x.DeclarationCategoryId.HasValue))
      {
        var declarationCategory = SelectedDeclarationCategories.GetValueForKey(row.DeclarationCategoryId.Value);
        row.Remove = declarationCategory.Remove;

        OnRemoveEdited(new RowCellValue(row, row.Remove));
        row.HasSetRemove = false;
        row.NotifyOfPropertyChange(() => row.Remove);
      }

      //row.Remove ivm piramide wordt niet gezet, daarom onderstaande code loopen we nu ook voor alle composition rows.
      foreach (var row in rows.Where(x => x.CompositionRow))
      {
        // Composition rows use the two-argument GetRemoveValue, with no alternative-set overlay.
        row.Remove = GetRemoveValue(row, SelectedDeclarationIngredients.GetValueForKey(row.MaterialId));

        OnRemoveEdited(new RowCellValue(row, row.Remove));
        row.HasSetRemove = false;
        row.NotifyOfPropertyChange(() => row.Remove);
      }
    }

    /// <summary>
    /// Refreshes the declaration after optimization only when the view is active and the settings
    /// and details are visible; otherwise nothing happens here.
    /// </summary>
    public override async Task OnAfterOptimize()
    {
      if (IsActive && SettingsAndDetailsVisible)
      {
        await RefreshDeclaration();
      }
    }

    /// <summary>
    /// Extra-constraint information rows cannot be split into categories and are read-only
    /// children, so only their per-priority cells take edits.
    /// </summary>
    private void SetExtraConstraintRowsReadOnly()
    {
      ListOfIngredientDetailRows.Where(x => x.IsExtraConstraintInformationRow).ForEach(x =>
      {
        x.DisableSplitCategory = true;
        x.IsReadOnlyChild = true;
      });
    }

    /// <summary>
    /// Returns a new set of three extra-constraint rows filled for the given details entry.
    /// Constraints are sorted by descending PriorityId, so priority cells are added to each row in
    /// that order.
    /// </summary>
    private List<ListOfIngredientDetailRow> CreateRowsWithExtraConstraints(LabelingListOfIngredientsDetails currentLabelingListOfIngredientDetails, HashSet<int> priorityIds)
    {
      var extraConstraints = currentLabelingListOfIngredientDetails.ExtraConstraints.OrderByDescending(x => x.PriorityId).ToList();
      //dummy voor extraConstraint informatie
      var extraConstraintDetailRows = CreateDummyExtraConstraintDetailRows();

      //er kunnen nog priorities zijn die worden toegekend aan een data veld, en deze priorities kunnen nog niet extraConstraints hebben (komt o.a. voor bij materialen wijzigen)
      //dus voor existing priorities met data sets maar nog geen set extraConstraint, maken we een extra constraint aan omdat deze later wordt gebruikt in RefreshDetails
      if (extraConstraints.Any())
      {
        CreateRowsForExistingExtraConstraints(extraConstraints, extraConstraintDetailRows);
      }
      else
      {
        CreateRowsForExistingPriorities(currentLabelingListOfIngredientDetails, priorityIds, extraConstraints, extraConstraintDetailRows);
      }

      return extraConstraintDetailRows;
    }

    /// <summary>
    /// For each constraint, every dummy row gets a read-only numeric cell with 4 decimals for that
    /// priority. The minimum-difference cell is then made editable and shows
    /// VisualMinimumDifferencePerc, the cost-unit cell shows VisualCostUnit read-only, and the
    /// blank row's cell stays empty.
    /// </summary>
    private void CreateRowsForExistingExtraConstraints(List<LabelingListOfIngredientDetailExtraConstraint> extraConstraints, List<ListOfIngredientDetailRow> extraConstraintDetailRows)
    {
      foreach (var extraConstraint in extraConstraints)
      {
        foreach (var extraConstraintRow in extraConstraintDetailRows)
        {
          extraConstraintRow.Priorities.Add(extraConstraint.PriorityId, new PriorityData { DataType = NorrorelDataType.Numeric, NumberOfDecimals = 4, IsReadOnly = true });

          if (extraConstraintRow.ExtraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue)
          {
            extraConstraintRow.Priorities[extraConstraint.PriorityId].IsReadOnly = false;

            // A missing minimum difference is written back as 0 on the constraint itself, so the
            // blob and the grid cell hold the same value.
            extraConstraint.VisualMinimumDifferencePerc ??= 0;

            extraConstraintRow.Priorities[extraConstraint.PriorityId].Value = extraConstraint.VisualMinimumDifferencePerc;
          }
          else if (extraConstraintRow.ExtraConstraintTypeName == BestmixToken.Field_CostUnit.TokenDefaultValue)
          {
            extraConstraintRow.Priorities[extraConstraint.PriorityId].Value = extraConstraint.VisualCostUnit;
          }
        }
      }
    }

    private void CreateRowsForExistingPriorities(LabelingListOfIngredientsDetails currentLabelingListOfIngredientDetails, HashSet<int> priorityIds, List<LabelingListOfIngredientDetailExtraConstraint> extraConstraints, List<ListOfIngredientDetailRow> extraConstraintDetailRows)
    {
      // With no priority ids there is nothing to create, and the blob is left unchanged.
      if (!priorityIds.Any())
      {
        return;
      }
      var applicationSettings = new ApplicationSettings(SharedBusinessServices.Context);
      // New constraints built here start at the application setting, as in
      // AddDefaultExtraConstraintForPriority.
      var minimumDifferencePerc = applicationSettings.VisualRecipeMinimumDifferencePerc;

      foreach (var priorityId in priorityIds)
      {
        // extraConstraints is the list built in CreateRowsWithExtraConstraints, separate from the
        // blob's own list, so the new constraints reach the blob only through the AddRange at the
        // end.
        extraConstraints.Add(new LabelingListOfIngredientDetailExtraConstraint
        {
          PriorityId = priorityId,
          VisualMinimumDifferencePerc = minimumDifferencePerc
        });

        // The minimum-difference row is found by its description text; only this row gets a cell
        // per priority here, so the cost-unit and blank rows have no entry for these priorities.
        var extraConstraintRow = extraConstraintDetailRows.First(x => x.AlternativeSetDescription == (string)BestmixToken.Field_MinimumDifferencePerc);
        extraConstraintRow.Priorities.Add(priorityId, new PriorityData { DataType = NorrorelDataType.Numeric, NumberOfDecimals = 4, IsReadOnly = true });
        // Added as read-only and then switched to editable, matching how
        // CreateRowsForExistingExtraConstraints sets up the minimum-difference cell.
        extraConstraintRow.Priorities[priorityId].IsReadOnly = false;
        extraConstraintRow.Priorities[priorityId].Value = minimumDifferencePerc;
      }

      currentLabelingListOfIngredientDetails.ExtraConstraints.AddRange(extraConstraints);
    }

    //edit van datagridveld extraConstraintDetailRows
    private void EditExtraConstraint(RowCellValue arg, ListOfIngredientDetailRow listOfIngredientRow, int priorityId)
    {
      // A cell value that is not a double becomes null here, which
      // SetVisualMinimumDifferencePercValue then stores as 0.
      var value = arg.CellValue as double?;
      var extraConstraintTypeName = listOfIngredientRow.ExtraConstraintTypeName;
      var currentLabelingListOfIngredientDetails = GetDetailsSelectedRowFromBlob();
      var extraConstraint = currentLabelingListOfIngredientDetails.ExtraConstraints.FirstOrDefault(x => x.PriorityId == priorityId);

      //een selectie is gemaakt in de prioriteitsGrid
      if (extraConstraint != null && extraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue)
      {
        extraConstraint.VisualMinimumDifferencePerc = SetVisualMinimumDifferencePercValue(priorityId, value);
        // The cost unit is cleared both on the constraint and in the cost-unit row's cell for this
        // priority; First throws if the grid holds no cost-unit information row.
        extraConstraint.CostUnit = null;
        ListOfIngredientDetailRows.First(x => x.IsExtraConstraintInformationRow && x.ExtraConstraintTypeName == BestmixToken.Field_CostUnit.TokenDefaultValue).Priorities[priorityId].Value = null;

        // Sets the formula's optimization status to Loaded and flags LastOptimized as changed in
        // change management.
        Entity.OptimizationStatusName = BestmixFormulaOptimizationStatus.Loaded.Name;
        Entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.LastOptimized);
      }
    }

    // A cleared minimum difference is stored as 0 and written back to the grid row, so the blob
    // and the grid show the same value.
    private double? SetVisualMinimumDifferencePercValue(int priorityId, double? value)
    {
      // For example, clearing the cell passes null, so 0 is written to the grid cell and returned;
      // an entry of 2.5 is written and returned unchanged.
      var minimumDifferencePerc = value ?? 0;
      ListOfIngredientDetailRows.First(x => x.IsExtraConstraintInformationRow && x.ExtraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue).Priorities[priorityId].Value = minimumDifferencePerc;
      return minimumDifferencePerc;
    }

    //Formula details
    //verwijder extraConstraint informatie bij aanvraag remove prioriteit (prioriteitGridRows)
    private void RemoveExtraConstraintsForPriority(int priorityId)
    {
      var currentLabelingListOfIngredientDetails = GetDetailsSelectedRowFromBlob();

      //geen detailregel gebruikt de priority die wordt verwijderd nog
      if (!currentLabelingListOfIngredientDetails.DetailRows.SelectMany(x => x.Priorities).Select(x => x.Id).ToHashSet().Any(x => x == priorityId))
      {
        SetExtraConstraintsReadOnly(priorityId, true);
        currentLabelingListOfIngredientDetails.ExtraConstraints.RemoveAll(x => x.PriorityId == priorityId);
      }
    }

    //Formula Details
    //voeg een default PrioriteitsData toe voor de extra constraint tabel (bij aanvraag nieuwe prioriteit)
    private void AddDefaultExtraConstraintForPriority(int priorityId)
    {
      var currentLabelingListOfIngredientDetails = GetDetailsSelectedRowFromBlob();
      var extraConstraint = currentLabelingListOfIngredientDetails.ExtraConstraints.FirstOrDefault(x => x.PriorityId == priorityId);

      //nieuwe extraConstraints kunnen worden aangemaakt door het maken van een nieuwe prio
      if (extraConstraint == null)
      {
        var applicationSettings = new ApplicationSettings(SharedBusinessServices.Context);
        var minimumDifferencePerc = applicationSettings.VisualRecipeMinimumDifferencePerc;
        //minimumDifferencePerc update prio row op extra constraint informatie row

        ListOfIngredientDetailRows.First(x => x.IsExtraConstraintInformationRow && x.ExtraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue).Priorities[priorityId].Value = minimumDifferencePerc;
        SetExtraConstraintsReadOnly(priorityId, false);

        extraConstraint = new LabelingListOfIngredientDetailExtraConstraint { PriorityId = priorityId };
        currentLabelingListOfIngredientDetails.ExtraConstraints.Add(extraConstraint);
        extraConstraint.VisualMinimumDifferencePerc = minimumDifferencePerc;
      }
    }

    //Formula Details
    private void SetExtraConstraintsReadOnly(int priorityId, bool isReadOnly)
    {
      var priorityDatasWithMinimumDifferencePercExtraConstraintTypeNames = ListOfIngredientDetailRows
                 .Where(x => x.IsExtraConstraintInformationRow && x.ExtraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue)
                 .SelectMany(rows => rows.Priorities, (_, priorityData) => priorityData)
                 .ToDictionary(x => x.Key, x => x.Value);
      if (priorityDatasWithMinimumDifferencePercExtraConstraintTypeNames.TryGetValue(priorityId, out var priorityData))
      {
        priorityData.IsReadOnly = isReadOnly;
        if (isReadOnly)
        {
          priorityData.Value = null;
        }
      }
    }

    //Formula details
    private void AddExtraConstraintDetailRows()
    {
      //het tonen van de FormulaDetailsTabelItems is afhankelijk van 2 categoryTypes => CategoryTypeNames.Disposable/CategoryTypeNames.RawMaterial
      if (!ListOfIngredientDetailRows.Any(x => x.IsExtraConstraintInformationRow))
      {
        ListOfIngredientDetailRows.AddRange(CreateDummyExtraConstraintDetailRows());
        SetExtraConstraintRowsReadOnly();
      }

      AddDefaultDataPriorityRows();
    }

    //Formula Details 
    private void AddDefaultDataPriorityRows()
    {
      foreach (var row in ListOfIngredientDetailRows.Where(x => x.Remove != true))
      {
        row.Priorities.Add(_maxPriorityId, row.IsExtraConstraintInformationRow
                ? new PriorityData { DataType = NorrorelDataType.Numeric, NumberOfDecimals = 4, IsReadOnly = true }
                : new PriorityData { DataType = NorrorelDataType.NumericInt, NumberOfDecimals = 0, IsReadOnly = false, ReferencedRow = row });
      }
    }

    /// <summary>
    /// Builds the three extra-constraint rows in a fixed order: a row from a token whose translated
    /// text is empty, then minimum difference percentage, then cost unit. Each row gets a distinct
    /// negative key counting up from int.MinValue, used as both HierarchicalKey and MaterialId, and
    /// DisplaySequence follows the same counter; for example, the cost-unit row gets MaterialId
    /// int.MinValue + 2 and DisplaySequence 2.
    /// </summary>
    private List<ListOfIngredientDetailRow> CreateDummyExtraConstraintDetailRows()
    {
      var counterDummyRow = 0;

      var extraConstraintDetailRows = new List<ListOfIngredientDetailRow>();
      List<NorrorelTranslateToken> factors = [
                //missingValue
                new BestmixToken { TokenTranslatedValue = string.Empty },
        BestmixToken.Field_MinimumDifferencePerc,
        BestmixToken.Field_CostUnit
      ];

      foreach (var factor in factors)
      {
        extraConstraintDetailRows.Add(new ListOfIngredientDetailRow
        {
          ParentHierarchicalKey = null,
          HierarchicalKey = (int.MinValue + counterDummyRow).ToString(),
          MaterialId = int.MinValue + counterDummyRow,
          MaterialTypeName = string.Empty,
          AlternativeSetDescription = factor.TokenTranslatedValue,
          IsExtraConstraintInformationRow = true,
          ExtraConstraintTypeName = factor.TokenDefaultValue ?? string.Empty,
          DisplaySequence = counterDummyRow
        });

        counterDummyRow++;
      }
      return extraConstraintDetailRows;
    }
    #endregion Methodes
  }
}
